// Stand-in for Unity's Plane: a unit normal and the signed distance of the origin from the plane.
namespace UnityEngine
{
	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		// The plane through three points; the normal follows the winding a, b, c (left-handed).
		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			this.normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			this.distance = -Vector3.Dot(this.normal, a);
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(this.normal, point) + this.distance;
		}
	}
}
