using System;
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;

// Component of the player model that keeps the heels and toes on the floor: it records, for each
// foot of the model's full-body IK, the toe bone and the toe's rest height above the model's root,
// which PlayerController keeps the toes above. While m_Ignore is set the feet are left alone.
public class PlantHeels : MonoBehaviour
{
	[Serializable]
	public class Leg
	{
		public Transform toe;

		public float toeHeight;
	}

	// Set up one frame after start (through DelayedStart) rather than at once.
	public bool m_DelayStart = true;

	public bool m_Ignore;

	public Leg[] legs = new Leg[2];

	private float m_Scale = 1f;

	private void Start()
	{
		if (!this.m_DelayStart)
		{
			this.Setup();
		}
	}

	internal IEnumerator DelayedStart()
	{
		yield return null;
		this.Setup();
	}

	// Rescales the recorded toe heights to the model's new scale; with force they are measured
	// again instead.
	internal void ScalingUpdated(bool force, float scale)
	{
		if (force || this.legs[0] == null)
		{
			this.m_Scale = scale;
			this.Setup();
			return;
		}
		foreach (Leg leg in this.legs)
		{
			leg.toeHeight *= scale / this.m_Scale;
		}
		this.m_Scale = scale;
	}

	private void Setup()
	{
		FullBodyBipedIK ik = this.GetComponent<FullBodyBipedIK>();
		if (ik == null)
		{
			return;
		}
		for (int i = 0; i < this.legs.Length; i++)
		{
			IKEffector foot = ik.solver.GetEffector((i == 0) ? FullBodyBipedEffector.LeftFoot : FullBodyBipedEffector.RightFoot);
			if (foot.bone == null || foot.bone.childCount == 0)
			{
				this.legs[0] = null;
				return;
			}
			Transform toe = foot.bone.GetChild(0);
			this.legs[i] = new Leg { toe = toe, toeHeight = toe.position.y - this.transform.position.y };
		}
	}
}
