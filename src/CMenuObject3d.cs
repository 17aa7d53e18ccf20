using UnityEngine;

// A part of the 3-D scene that a menu shows (the character sheet's player and its camera): it stays
// enabled while a menu calls SetVisible every frame, and turns itself off, with the camera on its
// object, the first frame that no menu did.
internal class CMenuObject3d : MonoBehaviour
{
	private int m_Frame = -1;

	internal void SetVisible()
	{
		this.m_Frame = Time.frameCount;
		if (!this.enabled)
		{
			this.enabled = true;
		}
	}

	private void LateUpdate()
	{
		// Menus draw after LateUpdate, so the mark of the frame before is the latest one.
		if (this.m_Frame < Time.frameCount - 1)
		{
			this.enabled = false;
		}
	}

	private void OnEnable()
	{
		this.SetCamera(true);
	}

	private void OnDisable()
	{
		this.SetCamera(false);
	}

	private void SetCamera(bool on)
	{
		Camera camera = this.GetComponent<Camera>();
		if (camera != null)
		{
			camera.enabled = on;
		}
	}
}
