/*
 * Moves and classifies a scene object. ApplyDoublesOffset shifts it along x while
 * CGameTe.MainCourt.Flags is nonzero, GetSideSign and GetLodLevel report its side and a level, and
 * Awake picks a rendering level from its position when none is set.
 */
using UnityEngine;

public class DoublesNet : MonoBehaviour
{
	internal void ApplyDoublesOffset()
	{
		if (this.m_DoublesNetScaleX != 0f)
		{
			// The sentinel makes the first call record the starting x, so each call offsets from
			// that value instead of adding up: x 2 with scale 1 gives 3.37 while Flags is set, and
			// 2 again once it clears.
			if (this.DefaultX == -1234567f)
			{
				this.DefaultX = base.transform.position.x;
			}
			Vector3 position = base.transform.position;
			position.x = this.DefaultX;
			if (CGameTe.MainCourt.Flags != 0)
			{
				float offset = 1.37f * this.m_DoublesNetScaleX;
				// A positive scale flips sign when the first child lies at negative world x,
				// giving -1.37 for scale 1.
				if (this.m_DoublesNetScaleX > 0f && base.transform.childCount > 0 && base.transform.GetChild(0).position.x < 0f)
				{
					offset *= -1f;
				}
				position.x += offset;
			}
			base.transform.position = position;
		}
	}

	/// <summary>
	/// Auto treats z within 12 of 0 as neither side, while Baseline uses Mathf.Sign, which gives 1
	/// at z = 0.
	/// </summary>
	public float GetSideSign()
	{
		NetPlacement pos = this.m_Pos;
		if (pos == NetPlacement.Auto)
		{
			float limit = 12f;
			if (base.transform.position.z > limit)
			{
				return 1f;
			}
			if (base.transform.position.z < -limit)
			{
				return -1f;
			}
			return 0f;
		}
		else
		{
			if (pos != NetPlacement.Center)
			{
				return Mathf.Sign(base.transform.position.z);
			}
			return 0f;
		}
	}

	/// <summary>
	/// Levels 1 and 2 both give 2 before the bias, and levels from 3 up cap at 3; level 0 gives 1
	/// plus m_ShadowLodBias.
	/// </summary>
	public int GetLodLevel(int level)
	{
		if (level > 1)
		{
			level--;
		}
		return Mathf.Min(2, level) + this.m_ShadowLodBias + 1;
	}

	public DoublesNet()
	{
	}

	/// <summary>
	/// Within 6 of x = 0, the object gets Low when z is within 11 of 0 and Max beyond that; farther
	/// out along x it gets High.
	/// </summary>
	private void Awake()
	{
		if (this.m_Rendering == NetRendering.Unset)
		{
			Vector3 position = base.transform.position;
			if (Mathf.Abs(position.x) < 6f)
			{
				this.m_Rendering = ((Mathf.Abs(position.z) < 11f) ? NetRendering.Low : NetRendering.Max);
				return;
			}
			this.m_Rendering = NetRendering.High;
		}
	}

	public NetPlacement m_Pos;

	public NetRendering m_Rendering;

	public int m_ShadowLodBias;

	[Tooltip("If doubles match, then push the GameObject on X by 1.37m x m_DoublesNetScaleX")]
	public float m_DoublesNetScaleX;

	private const float UnsetValue = -1234567f;

	internal float DefaultX = -1234567f;

	public enum NetPlacement
	{
		Auto,
		Baseline,
		Center
	}

	public enum NetRendering
	{
		Unset,
		Low,
		High,
		Max
	}
}
