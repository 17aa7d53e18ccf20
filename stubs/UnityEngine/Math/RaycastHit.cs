// Stand-in for Unity's RaycastHit: where a ray met a collider (filled in by the collider that was hit).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }
	}
}
