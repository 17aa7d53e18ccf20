// Stand-in for Unity's colliders: a plain ray cast against the collider's own mesh (no physics scene).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// A disabled collider is hit by nothing; the base collider has no shape.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return this.enabled && this.RaycastShape(ray, ref hitInfo, maxDistance);
		}

		internal virtual bool RaycastShape(Ray ray, ref RaycastHit hitInfo, float maxDistance)
		{
			return false;
		}

		// The point of the collider nearest to position: position itself when it is inside; a
		// collider without a shape leaves it where it is.
		public virtual Vector3 ClosestPoint(Vector3 position)
		{
			return position;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		// The nearest front face of the mesh (placed by the transform) that the ray meets within maxDistance.
		internal override bool RaycastShape(Ray ray, ref RaycastHit hitInfo, float maxDistance)
		{
			if (this.sharedMesh == null)
			{
				return false;
			}
			Matrix4x4 toWorld = this.transform.localToWorldMatrix;
			Matrix4x4 toLocal = toWorld.inverse;
			Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin);
			Vector3 direction = toLocal.MultiplyVector(ray.direction);
			Vector3[] vertices = this.sharedMesh.Vertices;
			int[] triangles = this.sharedMesh.Triangles;
			bool hit = false;
			float best = maxDistance;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 v0 = vertices[triangles[i]];
				Vector3 e1 = vertices[triangles[i + 1]] - v0;
				Vector3 e2 = vertices[triangles[i + 2]] - v0;
				Vector3 normal = Vector3.Cross(e1, e2);
				if (Vector3.Dot(normal, direction) >= 0f)
				{
					continue;
				}
				// Möller-Trumbore: the ray parameter t and the barycentric u, v of the crossing.
				Vector3 p = Vector3.Cross(direction, e2);
				float det = Vector3.Dot(e1, p);
				if (det == 0f)
				{
					continue;
				}
				Vector3 s = origin - v0;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f)
				{
					continue;
				}
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(direction, q) / det;
				if (v < 0f || u + v > 1f)
				{
					continue;
				}
				float t = Vector3.Dot(e2, q) / det;
				if (t < 0f)
				{
					continue;
				}
				Vector3 point = toWorld.MultiplyPoint3x4(origin + direction * t);
				float distance = (point - ray.origin).magnitude;
				if (distance <= best)
				{
					best = distance;
					hit = true;
					hitInfo.point = point;
					hitInfo.distance = distance;
					// Normals go to world space by the transpose of the inverse.
					hitInfo.normal = new Vector3(
						toLocal.m00 * normal.x + toLocal.m10 * normal.y + toLocal.m20 * normal.z,
						toLocal.m01 * normal.x + toLocal.m11 * normal.y + toLocal.m21 * normal.z,
						toLocal.m02 * normal.x + toLocal.m12 * normal.y + toLocal.m22 * normal.z).normalized;
				}
			}
			return hit;
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			if (this.sharedMesh == null)
			{
				return position;
			}
			Matrix4x4 toWorld = this.transform.localToWorldMatrix;
			Vector3 p = toWorld.inverse.MultiplyPoint3x4(position);
			Vector3[] vertices = this.sharedMesh.Vertices;
			int[] triangles = this.sharedMesh.Triangles;
			// Inside when a ray along +x crosses the surface an odd number of times.
			int crossings = 0;
			Vector3 best = p;
			float bestDistance = float.MaxValue;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				if (MeshCollider.CrossesAlongX(p, a, b, c))
				{
					crossings++;
				}
				Vector3 q = MeshCollider.ClosestOnTriangle(p, a, b, c);
				float d = (q - p).sqrMagnitude;
				if (d < bestDistance)
				{
					bestDistance = d;
					best = q;
				}
			}
			return crossings % 2 == 1 ? position : toWorld.MultiplyPoint3x4(best);
		}

		private static bool CrossesAlongX(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			// Where the triangle's plane meets the line through p along x, then whether that point
			// is ahead of p and inside the triangle (projected on y, z).
			float d1 = (b.y - a.y) * (c.z - a.z) - (b.z - a.z) * (c.y - a.y);
			if (d1 == 0f)
			{
				return false;
			}
			float s = ((p.y - a.y) * (c.z - a.z) - (p.z - a.z) * (c.y - a.y)) / d1;
			float t = ((b.y - a.y) * (p.z - a.z) - (b.z - a.z) * (p.y - a.y)) / d1;
			if (s < 0f || t < 0f || s + t > 1f)
			{
				return false;
			}
			return a.x + s * (b.x - a.x) + t * (c.x - a.x) > p.x;
		}

		// The nearest point of triangle abc to p, by the region of the triangle that p faces.
		private static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
			{
				return a;
			}
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
			{
				return b;
			}
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				return a + ab * (d1 / (d1 - d3));
			}
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
			{
				return c;
			}
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				return a + ac * (d2 / (d2 - d6));
			}
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
			{
				return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
			}
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}
	}
}
