/*
 * Groups three display objects with a material, a position, an aiming mode and size values.
 * Release disposes each object that is present and nulls it, so a second call does nothing.
 */
using UnityEngine;

internal class ObjectSet
{
	internal CObject3D Body;

	internal CObject3D Center;

	internal CObject3D Arrow;

	internal Material Material;

	internal FixedVector Position;

	internal AimMode Aiming;

	internal int Index;

	internal float StrikeY;

	internal float Radius;

	internal void Release()
	{
		if (Body != null)
		{
			Body.Dispose();
			Body = null;
		}
		if (Center != null)
		{
			Center.Dispose();
			Center = null;
		}
		if (Arrow != null)
		{
			Arrow.Dispose();
			Arrow = null;
		}
	}
}
