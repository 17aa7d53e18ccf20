// Stand-in for Unity's Mesh, MeshFilter and CombineInstance: keeps vertex data, indices and blend shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only triangles and quads exist in this stub, while Unity's MeshTopology also has Lines,
	/// LineStrip and Points.
	/// </summary>
	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
	}

	public struct CombineInstance
	{
		public Mesh mesh;

		public int subMeshIndex;

		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		private class SubMesh
		{
			public int[] indices = new int[0];

			public MeshTopology topology;
		}

		private class BlendShapeFrame
		{
			public float weight;

			public Vector3[] deltaVertices;

			public Vector3[] deltaNormals;

			public Vector3[] deltaTangents;
		}

		private class BlendShape
		{
			public string name;

			public List<BlendShapeFrame> frames = new List<BlendShapeFrame>();
		}

		private Vector3[] m_Vertices = new Vector3[0];

		private Vector3[] m_Normals = new Vector3[0];

		private Vector4[] m_Tangents = new Vector4[0];

		private Vector2[] m_Uv = new Vector2[0];

		private BoneWeight[] m_BoneWeights = new BoneWeight[0];

		private Matrix4x4[] m_Bindposes = new Matrix4x4[0];

		private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };

		private List<BlendShape> m_BlendShapes = new List<BlendShape>();

		private int[] m_Triangles;

		public Bounds bounds { get; private set; }

		// The arrays are copied in and out, as in Unity, so a caller's array never aliases the mesh.
		public Vector3[] vertices
		{
			get { return (Vector3[])this.m_Vertices.Clone(); }
			set { this.m_Vertices = Mesh.Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])this.m_Normals.Clone(); }
			set { this.m_Normals = Mesh.Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])this.m_Tangents.Clone(); }
			set { this.m_Tangents = Mesh.Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])this.m_Uv.Clone(); }
			set { this.m_Uv = Mesh.Copy(value); }
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])this.m_BoneWeights.Clone(); }
			set { this.m_BoneWeights = Mesh.Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return (Matrix4x4[])this.m_Bindposes.Clone(); }
			set { this.m_Bindposes = Mesh.Copy(value); }
		}

		public int vertexCount
		{
			get { return this.m_Vertices.Length; }
		}

		public int subMeshCount
		{
			get { return this.m_SubMeshes.Count; }
		}

		// Every sub-mesh as triangles (quads are split in two), one after the other.
		public int[] triangles
		{
			get { return (int[])this.Triangles.Clone(); }
			// Unity rejects triangles that point past the vertex array; this stub stores any
			// indices without a check.
			set
			{
				this.m_SubMeshes = new List<SubMesh> { new SubMesh() };
				this.SetIndices(value, MeshTopology.Triangles, 0);
			}
		}

		public int blendShapeCount
		{
			get { return this.m_BlendShapes.Count; }
		}

		/// <summary>
		/// A sub-mesh index at or past the count adds empty sub-meshes here, while Unity throws
		/// unless subMeshCount was raised first; indices are also not checked against the vertex
		/// count, as Unity checks them.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			while (this.m_SubMeshes.Count <= submesh)
			{
				this.m_SubMeshes.Add(new SubMesh());
			}
			this.m_SubMeshes[submesh].indices = Mesh.Copy(indices);
			this.m_SubMeshes[submesh].topology = topology;
			this.m_Triangles = null;
			this.RecalculateBounds();
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])this.m_SubMeshes[submesh].indices.Clone();
		}

		public MeshTopology GetTopology(int submesh)
		{
			return this.m_SubMeshes[submesh].topology;
		}

		private void RecalculateBounds()
		{
			if (this.m_Vertices.Length == 0)
			{
				this.bounds = default(Bounds);
				return;
			}
			Vector3 min = this.m_Vertices[0];
			Vector3 max = min;
			foreach (Vector3 v in this.m_Vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			this.bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex gets the area-weighted sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[this.m_Vertices.Length];
			int[] tris = this.Triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 v0 = this.m_Vertices[tris[i]];
				Vector3 face = Vector3.Cross(this.m_Vertices[tris[i + 1]] - v0, this.m_Vertices[tris[i + 2]] - v0);
				for (int k = 0; k < 3; k++)
				{
					normals[tris[i + k]] += face;
				}
			}
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = normals[i].normalized;
			}
			this.m_Normals = normals;
		}

		// Tangents along the u direction of the uv map, made orthogonal to the normals; w gives the
		// handedness of the binormal.
		public void RecalculateTangents()
		{
			int count = this.m_Vertices.Length;
			if (this.m_Uv.Length != count || this.m_Normals.Length != count)
			{
				return;
			}
			Vector3[] tan = new Vector3[count];
			Vector3[] bin = new Vector3[count];
			int[] tris = this.Triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				Vector3 e1 = this.m_Vertices[b] - this.m_Vertices[a];
				Vector3 e2 = this.m_Vertices[c] - this.m_Vertices[a];
				float s1 = this.m_Uv[b].x - this.m_Uv[a].x, t1 = this.m_Uv[b].y - this.m_Uv[a].y;
				float s2 = this.m_Uv[c].x - this.m_Uv[a].x, t2 = this.m_Uv[c].y - this.m_Uv[a].y;
				float det = s1 * t2 - s2 * t1;
				float r = det == 0f ? 0f : 1f / det;
				Vector3 sdir = (e1 * t2 - e2 * t1) * r;
				Vector3 tdir = (e2 * s1 - e1 * s2) * r;
				tan[a] += sdir;
				tan[b] += sdir;
				tan[c] += sdir;
				bin[a] += tdir;
				bin[b] += tdir;
				bin[c] += tdir;
			}
			Vector4[] tangents = new Vector4[count];
			for (int i = 0; i < count; i++)
			{
				Vector3 n = this.m_Normals[i];
				Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
				float w = Vector3.Dot(Vector3.Cross(n, tan[i]), bin[i]) < 0f ? -1f : 1f;
				tangents[i] = new Vector4(t.x, t.y, t.z, w);
			}
			this.m_Tangents = tangents;
		}

		// Replaces this mesh by the given meshes, each moved by its matrix, in one sub-mesh.
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int> indices = new List<int>();
			bool hasNormals = true, hasUv = true;
			MeshTopology topology = MeshTopology.Triangles;
			for (int i = 0; i < combine.Length; i++)
			{
				Mesh mesh = combine[i].mesh;
				if (mesh == null)
				{
					continue;
				}
				int offset = vertices.Count;
				Matrix4x4 m = combine[i].transform;
				foreach (Vector3 v in mesh.m_Vertices)
				{
					vertices.Add(m.MultiplyPoint3x4(v));
				}
				hasNormals &= mesh.m_Normals.Length == mesh.m_Vertices.Length;
				if (hasNormals)
				{
					foreach (Vector3 n in mesh.m_Normals)
					{
						normals.Add(m.MultiplyVector(n).normalized);
					}
				}
				hasUv &= mesh.m_Uv.Length == mesh.m_Vertices.Length;
				if (hasUv)
				{
					uv.AddRange(mesh.m_Uv);
				}
				SubMesh subMesh = mesh.m_SubMeshes[combine[i].subMeshIndex];
				topology = subMesh.topology;
				foreach (int index in subMesh.indices)
				{
					indices.Add(index + offset);
				}
			}
			this.m_Vertices = vertices.ToArray();
			this.m_Normals = hasNormals ? normals.ToArray() : new Vector3[0];
			this.m_Uv = hasUv ? uv.ToArray() : new Vector2[0];
			// Tangents are dropped in this stub's combine, while Unity transforms and keeps them.
			this.m_Tangents = new Vector4[0];
			this.m_BoneWeights = new BoneWeight[0];
			this.m_Bindposes = new Matrix4x4[0];
			this.m_BlendShapes.Clear();
			this.m_SubMeshes = new List<SubMesh> { new SubMesh() };
			this.SetIndices(indices.ToArray(), topology, 0);
		}

		public string GetBlendShapeName(int shapeIndex)
		{
			return this.m_BlendShapes[shapeIndex].name;
		}

		public int GetBlendShapeFrameCount(int shapeIndex)
		{
			return this.m_BlendShapes[shapeIndex].frames.Count;
		}

		public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
		{
			return this.m_BlendShapes[shapeIndex].frames[frameIndex].weight;
		}

		public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			// Unity throws when a given array's length differs from the vertex count; this stub
			// skips null arrays and copies only as many deltas as the shorter array holds.
			BlendShapeFrame frame = this.m_BlendShapes[shapeIndex].frames[frameIndex];
			Mesh.CopyInto(frame.deltaVertices, deltaVertices);
			Mesh.CopyInto(frame.deltaNormals, deltaNormals);
			Mesh.CopyInto(frame.deltaTangents, deltaTangents);
		}

		// Adds a frame to the shape of that name, or a new shape after the others.
		public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			// Unity throws when a frame's weight is not above the shape's last one or a delta
			// array's length differs from the vertex count; this stub accepts any weight and
			// length, storing null arrays as empty ones.
			BlendShape shape = this.m_BlendShapes.Find(s => s.name == shapeName);
			if (shape == null)
			{
				shape = new BlendShape { name = shapeName };
				this.m_BlendShapes.Add(shape);
			}
			shape.frames.Add(new BlendShapeFrame
			{
				weight = frameWeight,
				deltaVertices = Mesh.Copy(deltaVertices),
				deltaNormals = Mesh.Copy(deltaNormals),
				deltaTangents = Mesh.Copy(deltaTangents),
			});
		}

		// The blend shape offsets of each vertex at the given shape weights (0-100, as on a
		// SkinnedMeshRenderer): between two frames the deltas are blended, below the first frame
		// they are scaled from zero.
		internal void AddBlendShapeDeltas(IList<float> weights, Vector3[] vertices, Vector3[] normals)
		{
			for (int s = 0; s < this.m_BlendShapes.Count && s < weights.Count; s++)
			{
				List<BlendShapeFrame> frames = this.m_BlendShapes[s].frames;
				float w = weights[s];
				if (w == 0f || frames.Count == 0)
				{
					continue;
				}
				int upper = frames.FindIndex(f => f.weight >= w);
				if (upper < 0)
				{
					upper = frames.Count - 1;
				}
				BlendShapeFrame hi = frames[upper];
				BlendShapeFrame lo = upper > 0 ? frames[upper - 1] : null;
				float loWeight = lo != null ? lo.weight : 0f;
				float t = hi.weight == loWeight ? 1f : (w - loWeight) / (hi.weight - loWeight);
				Mesh.Blend(vertices, lo?.deltaVertices, hi.deltaVertices, t);
				Mesh.Blend(normals, lo?.deltaNormals, hi.deltaNormals, t);
			}
		}

		// The mesh's own arrays, for reading only (no copy).
		internal Vector3[] Vertices
		{
			get { return this.m_Vertices; }
		}

		internal int[] Triangles
		{
			get
			{
				if (this.m_Triangles == null)
				{
					List<int> result = new List<int>();
					foreach (SubMesh subMesh in this.m_SubMeshes)
					{
						result.AddRange(Mesh.Triangulate(subMesh));
					}
					this.m_Triangles = result.ToArray();
				}
				return this.m_Triangles;
			}
		}

		internal Mesh CloneMesh()
		{
			Mesh copy = new Mesh();
			copy.CopyFrom(this);
			copy.name = this.name;
			return copy;
		}

		// A copy of the vertex data with the given positions and normals and no skinning, for baking.
		internal Mesh CopyWith(Vector3[] vertices, Vector3[] normals)
		{
			Mesh copy = this.CloneMesh();
			copy.m_Vertices = vertices;
			copy.m_Normals = normals;
			copy.m_BlendShapes.Clear();
			copy.m_BoneWeights = new BoneWeight[0];
			copy.m_Bindposes = new Matrix4x4[0];
			copy.RecalculateBounds();
			return copy;
		}

		// The arrays are shared (the mesh never changes one in place); the lists are copied.
		internal void CopyFrom(Mesh source)
		{
			this.m_Vertices = source.m_Vertices;
			this.m_Normals = source.m_Normals;
			this.m_Tangents = source.m_Tangents;
			this.m_Uv = source.m_Uv;
			this.m_BoneWeights = source.m_BoneWeights;
			this.m_Bindposes = source.m_Bindposes;
			this.m_SubMeshes = source.m_SubMeshes.ConvertAll(s => new SubMesh { indices = s.indices, topology = s.topology });
			this.m_Triangles = null;
			this.m_BlendShapes = source.m_BlendShapes.ConvertAll(b => new BlendShape { name = b.name, frames = new List<BlendShapeFrame>(b.frames) });
			this.bounds = source.bounds;
		}

		private static void Blend(Vector3[] target, Vector3[] lo, Vector3[] hi, float t)
		{
			if (hi == null)
			{
				return;
			}
			for (int i = 0; i < target.Length && i < hi.Length; i++)
			{
				Vector3 from = lo != null ? lo[i] : Vector3.zero;
				target[i] += from + (hi[i] - from) * t;
			}
		}

		private static int[] Triangulate(SubMesh subMesh)
		{
			if (subMesh.topology != MeshTopology.Quads)
			{
				return subMesh.indices;
			}
			int[] quads = subMesh.indices;
			int[] result = new int[quads.Length / 4 * 6];
			for (int q = 0, t = 0; q + 3 < quads.Length; q += 4, t += 6)
			{
				result[t] = quads[q];
				result[t + 1] = quads[q + 1];
				result[t + 2] = quads[q + 2];
				result[t + 3] = quads[q];
				result[t + 4] = quads[q + 2];
				result[t + 5] = quads[q + 3];
			}
			return result;
		}

		private static T[] Copy<T>(T[] source)
		{
			return source == null ? new T[0] : (T[])source.Clone();
		}

		private static void CopyInto(Vector3[] source, Vector3[] target)
		{
			if (source != null && target != null)
			{
				Array.Copy(source, target, Math.Min(source.Length, target.Length));
			}
		}
	}

	public class MeshFilter : Component
	{
		private bool m_OwnsMesh;

		public Mesh sharedMesh { get; set; }

		// Reading mesh gives this filter its own copy of the shared mesh, the first time, as in Unity.
		public Mesh mesh
		{
			get
			{
				// With no shared mesh this stub gives null and still marks the filter as owning
				// its mesh, while Unity creates and assigns a new mesh.
				if (!this.m_OwnsMesh && this.sharedMesh != null)
				{
					Mesh copy = this.sharedMesh.CloneMesh();
					copy.name = this.sharedMesh.name + " Instance";
					this.sharedMesh = copy;
				}
				this.m_OwnsMesh = true;
				return this.sharedMesh;
			}
			set
			{
				this.sharedMesh = value;
				this.m_OwnsMesh = true;
			}
		}
	}
}
