/*
 * Blends a transform's local position, rotation and scale from a start snapshot to a target
 * snapshot. Advance makes the old target the new start and captures the current transform as the
 * new target, so each Advance begins a blend that ends where the transform is now.
 */
using UnityEngine;

internal class CInterpolableObject3D : CObject3D
{
	internal Vector3 TargetPosition = Vector3.zero;

	internal Vector3 StartScale = Vector3.one;

	internal Vector3 TargetScale = Vector3.one;

	internal Vector3 StartPosition;

	internal Quaternion TargetRotation = Quaternion.identity;

	internal Quaternion StartRotation;

	internal CInterpolableObject3D()
	{
	}

	internal CInterpolableObject3D(string name, MaterialMode mode = MaterialMode.None)
	{
		Spawn(name, mode);
	}

	internal void CaptureStart()
	{
		if (Transform != null)
		{
			StartPosition = Transform.localPosition;
			StartRotation = Transform.localRotation;
			StartScale = Transform.localScale;
		}
	}

	internal void CaptureTarget()
	{
		if (Transform != null)
		{
			TargetPosition = Transform.localPosition;
			TargetRotation = Transform.localRotation;
			TargetScale = Transform.localScale;
		}
	}

	internal void SetStart(Vector3 position, Quaternion rotation)
	{
		StartPosition = position;
		StartRotation = rotation;
	}

	internal void CopyTargetToStart()
	{
		StartPosition = TargetPosition;
		StartRotation = TargetRotation;
		StartScale = TargetScale;
	}

	internal void SetTarget(Vector3 position, Quaternion rotation)
	{
		TargetPosition = position;
		TargetRotation = rotation;
	}

	internal void Advance()
	{
		CopyTargetToStart();
		CaptureTarget();
	}

	internal bool Interpolate(float progress, float maxDistance = 1f)
	{
		Vector3 vector = TargetPosition - StartPosition;
		// Snaps to the target and returns false when progress reaches 1 or the squared distance
		// reaches the czx of maxDistance, so a jump that large is not blended.
		if (Vector3.Dot(vector, vector) >= FixedMath.czx(maxDistance) || progress >= 1f)
		{
			Transform.localPosition = TargetPosition;
			Transform.localRotation = TargetRotation;
			Transform.localScale = TargetScale;
			return false;
		}
		// This matches a linear blend: progress 0.25 places the object three quarters of the gap
		// back from the target.
		Transform.localPosition = TargetPosition - vector * (1f - progress);
		Transform.localRotation = Quaternion.Lerp(StartRotation, TargetRotation, progress);
		Transform.localScale = Vector3.Lerp(StartScale, TargetScale, progress);
		return true;
	}
}
