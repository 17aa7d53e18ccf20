// Stand-in for Unity's renderers: they keep materials, meshes and settings; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[0];

		private bool m_OwnsMaterials;

		public bool enabled { get; set; } = true;

		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

		// Would be drawn: enabled on an active object (there is no camera culling here).
		public bool isVisible
		{
			get { return this.enabled && this.gameObject != null && this.gameObject.activeInHierarchy; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])this.m_Materials.Clone(); }
			set { this.m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material sharedMaterial
		{
			get { return this.m_Materials.Length > 0 ? this.m_Materials[0] : null; }
			set
			{
				if (this.m_Materials.Length == 0)
				{
					this.m_Materials = new Material[1];
				}
				else
				{
					this.m_Materials = (Material[])this.m_Materials.Clone();
				}
				this.m_Materials[0] = value;
			}
		}

		// Reading materials gives this renderer its own copies of the shared ones, the first time, as in Unity.
		public Material[] materials
		{
			get
			{
				this.OwnMaterials();
				return this.sharedMaterials;
			}
			set
			{
				this.sharedMaterials = value;
				this.m_OwnsMaterials = true;
			}
		}

		public Material material
		{
			get
			{
				this.OwnMaterials();
				return this.sharedMaterial;
			}
			set
			{
				this.sharedMaterial = value;
				this.m_OwnsMaterials = true;
			}
		}

		private void OwnMaterials()
		{
			if (!this.m_OwnsMaterials)
			{
				this.m_Materials = Array.ConvertAll(this.m_Materials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
				this.m_OwnsMaterials = true;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private float[] m_BlendShapeWeights = new float[0];

		public Mesh sharedMesh { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];

		public Transform rootBone { get; set; }

		public float GetBlendShapeWeight(int index)
		{
			return index < this.m_BlendShapeWeights.Length ? this.m_BlendShapeWeights[index] : 0f;
		}

		// A new array each time, so that a copy made by Instantiate never shares the weights.
		public void SetBlendShapeWeight(int index, float value)
		{
			float[] weights = new float[Math.Max(index + 1, this.m_BlendShapeWeights.Length)];
			Array.Copy(this.m_BlendShapeWeights, weights, this.m_BlendShapeWeights.Length);
			weights[index] = value;
			this.m_BlendShapeWeights = weights;
		}

		// The shared mesh as it would be drawn now: blend shapes applied, skinned by the bones'
		// current places when it has bind poses, in the renderer's space (without its scale).
		public void BakeMesh(Mesh mesh)
		{
			Mesh source = this.sharedMesh;
			if (source == null)
			{
				return;
			}
			Vector3[] vertices = source.vertices;
			Vector3[] normals = source.normals;
			source.AddBlendShapeDeltas(this.m_BlendShapeWeights, vertices, normals);
			BoneWeight[] weights = source.boneWeights;
			Matrix4x4[] bindposes = source.bindposes;
			Transform[] bones = this.bones;
			if (weights.Length == vertices.Length && bindposes.Length > 0 && bones.Length >= bindposes.Length)
			{
				Matrix4x4 toLocal = Matrix4x4.TRS(this.transform.position, this.transform.rotation, Vector3.one).inverse;
				Matrix4x4[] skin = new Matrix4x4[bindposes.Length];
				for (int i = 0; i < skin.Length; i++)
				{
					skin[i] = bones[i] != null ? toLocal * bones[i].localToWorldMatrix * bindposes[i] : toLocal;
				}
				for (int v = 0; v < vertices.Length; v++)
				{
					BoneWeight w = weights[v];
					Vector3 p = vertices[v];
					vertices[v] = skin[w.boneIndex0].MultiplyPoint3x4(p) * w.weight0 + skin[w.boneIndex1].MultiplyPoint3x4(p) * w.weight1
						+ skin[w.boneIndex2].MultiplyPoint3x4(p) * w.weight2 + skin[w.boneIndex3].MultiplyPoint3x4(p) * w.weight3;
					if (v < normals.Length)
					{
						Vector3 n = normals[v];
						normals[v] = (skin[w.boneIndex0].MultiplyVector(n) * w.weight0 + skin[w.boneIndex1].MultiplyVector(n) * w.weight1
							+ skin[w.boneIndex2].MultiplyVector(n) * w.weight2 + skin[w.boneIndex3].MultiplyVector(n) * w.weight3).normalized;
					}
				}
			}
			mesh.CopyFrom(source.CopyWith(vertices, normals));
		}
	}
}
