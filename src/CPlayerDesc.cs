/*
 * Manages a character's body and outfit meshes. At run time it links child renderers' blendshapes
 * to named weights and culls body polygons hidden by the outfits that are currently active. A set
 * of context-menu editor tools builds the baked data that runtime culling reads. BakeColliders
 * bakes posed colliders, ComputeVisibility stores per-vertex outfit visibility bits, and
 * CalculateRustines stores extra triangles. Other tools push layered outfit blendshapes apart, add
 * back faces, reshape skin weights and decimate meshes for LOD. They share FindDuplicates, which
 * merges vertices that sit at the same spot, and an EdgeLink adjacency table kept by AddEdges,
 * RemoveEdge and CompactEdges. SetOwner must run before any named blendshape write, because it
 * allocates m_BlendShapeList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CPlayerDesc : MonoBehaviour
{
	/// <summary>
	/// Base is -1, so the three real slots fall on 0..2. Arrays sized by Count, such as m_Backup
	/// and m_ShapeName, are indexed by slot, and ApplyShapeSet rotates through the slots modulo
	/// Count.
	/// </summary>
	public enum ShapeSlot
	{
		Base = -1,
		Muscular,
		Skinny,
		Fat,

		Count
	}

	/// <summary>
	/// Cached result of resolving one requested name in SetBlendshapeByName, keyed by that raw name
	/// in m_BlendshapeConversion.
	/// </summary>
	internal class BlendshapeMapping
	{
		internal string MappedName;       // Formatted with m_FormatBlendshapeName
		/// <summary>
		/// Starts at 1. It becomes -1 for names written with ".-", and each matching ini entry
		/// multiplies into it.
		/// </summary>
		internal float Scale = 1f;        // Multiplier
	};

	/// <summary>
	/// One instance per child renderer that has blendshapes and is not the body; SetOwner builds
	/// them. It keeps each shape's name normalized for substring matching and records which shapes
	/// were ever written, so ReportUnusedShapes can list the others.
	/// </summary>
	internal class BlendShapeBinding
	{
		internal SkinnedMeshRenderer Renderer;
		internal string[] ShapeNames;
		internal bool[] ShapeUsed;

		internal BlendShapeBinding(SkinnedMeshRenderer renderer, CPlayerDesc.CRenameBlendshape[] renames)
		{
			Renderer = renderer;
			var mesh = renderer.sharedMesh;
			ShapeNames = new string[mesh.blendShapeCount];
			ShapeUsed = new bool[ShapeNames.Length];
			for (var i = 0; i < ShapeNames.Length; ++i)
			{
				var shapeName = mesh.GetBlendShapeName(i);
				// Renames are plain substring replacements on the raw mesh name, applied in array
				// order before normalization, so a later entry sees the output of earlier ones.
				for (int j = 0; j < renames.Length; ++j)
				{
					shapeName = shapeName.Replace(renames[j].m_From, renames[j].m_To);
				}
				ShapeNames[i] = CPlayerDesc.NormalizeBlendshapeName(shapeName);
			}
		}

		/// <summary>
		/// The name must already be normalized, as SetBlendshapeValue does. Matching is by
		/// substring, so one name can drive several shapes: "blink" hits both "eyeblinkleft" and
		/// "eyeblinkright". A renderer whose own GameObject is inactive is skipped unless bForceSet
		/// is true.
		/// </summary>
		internal void ApplyNamedWeight(string name, float value, bool bForceSet)
		{
			if (!bForceSet && !Renderer.gameObject.activeSelf)
				return;

			for (int i = 0; i < ShapeNames.Length; ++i)
			{
				if (ShapeNames[i].Contains(name))
				{
					ShapeUsed[i] = true;
					Renderer.SetBlendShapeWeight(i, value);
				}
			}
		}

		/// <summary>
		/// Logs every shape never written while the renderer is active in the hierarchy. A trailing
		/// "left" is stripped first, so "armfatleft" is checked as "armfat" and, like any name
		/// ending in fat, skinny or muscular, is never reported.
		/// </summary>
		internal void ReportUnusedShapes()
		{
			if (!Renderer.gameObject.activeInHierarchy)
				return;

			for (var i = 0; i < ShapeNames.Length; ++i)
			{
				if (ShapeUsed[i])
					continue;

				var name = ShapeNames[i];
				if (name.EndsWith("left"))
					name = name.Substring(0, name.Length - "left".Length);
				if (name.EndsWith("fat") || name.EndsWith("skinny") || name.EndsWith("muscular"))
					continue;

				UnityEngine.Debug.LogFormat("Info: Blendshape 'Go: {0} / Num : {1} / Name: {2} (original = {3})' not used\n", Renderer.gameObject.name, i, ShapeNames[i], Renderer.sharedMesh.GetBlendShapeName(i));
			}
		}
	}

	/// <summary>
	/// Per-renderer data for layering outfits over each other. It holds the Z order, the three
	/// body-shape indices, a baked mesh per slot used as collider geometry, and a copy of the slot
	/// frames that FixBlendshapeOverlapping edits and RebuildLayeredMesh writes back.
	/// </summary>
	[Serializable]
	public class CBlendShape
	{
		public SkinnedMeshRenderer m_Renderer;
		public Mesh m_OriginalMesh;

		/// <summary>
		/// Blendshape indices in the renderer's mesh, with -1 for a missing shape. SetRawWeight and
		/// SetShapeWeight ignore negative values, and the layering pass skips slots whose index is
		/// negative.
		/// </summary>
		public int m_MuscularIndex;
		public int m_SkinnyIndex;
		public int m_FatIndex;

		/// <summary>
		/// Baked, posed copies of the mesh per slot. A null entry means GetOrBakeCollider will bake
		/// it on next request, and RebuildLayeredMesh nulls the slots whose deltas changed.
		/// </summary>
		public Mesh m_MeshMuscular;
		public Mesh m_MeshSkinny;
		public Mesh m_MeshFat;

		public Mesh m_MeshNormal;

		[Tooltip("order the outfit depth ; 0 or less = mesh is ignored ; then the bigger = more on top ; eg: body should be 1")]
		public int m_Z;
		public bool m_Enabled = true;
		/// <summary>
		/// Transform whose collider, and every descendant's collider, marks a region that
		/// IsPointExcluded reports; the layering pass neither moves vertices in it nor uses hits in
		/// it.
		/// </summary>
		public Transform m_Exclude;

		/// <summary>
		/// Snapshot of one shape's frames taken from the original mesh. ChangeCount counts vertex
		/// edits since the last RebuildLayeredMesh, which logs and resets it.
		/// </summary>
		public class ShapeBackup
		{
			public string ShapeName;
			public BackupFrame[] Frames;
			public int ChangeCount;

			public class BackupFrame
			{
				public Vector3[] DeltaVertices;
				public Vector3[] DeltaNormals;
				public Vector3[] DeltaTangents;
				public float Weight;

				/// <summary>
				/// GetBlendShapeFrameVertices fills caller arrays, so all three are sized to the
				/// mesh vertex count before the call.
				/// </summary>
				public BackupFrame(Mesh mesh, int index, int frame = 0)
				{
					DeltaVertices = new Vector3[mesh.vertexCount];
					DeltaNormals = new Vector3[mesh.vertexCount];
					DeltaTangents = new Vector3[mesh.vertexCount];

					Weight = mesh.GetBlendShapeFrameWeight(index, frame);
					mesh.GetBlendShapeFrameVertices(index, frame, DeltaVertices, DeltaNormals, DeltaTangents);
				}
			}

			/// <summary>
			/// A negative index leaves ShapeName and Frames null. RebuildLayeredMesh only reads a
			/// backup when a real shape index matched its slot, so those nulls are never reached
			/// there.
			/// </summary>
			public void LoadFromMesh(Mesh mesh, int index)
			{
				if (index >= 0)
				{
					ShapeName = mesh.GetBlendShapeName(index);
					var frameCount = mesh.GetBlendShapeFrameCount(index);
					Frames = new BackupFrame[frameCount];
					for (var i = 0; i < frameCount; ++i)
					{
						Frames[i] = new BackupFrame(mesh, index, i);
					}
				}
			}
		};

		/// <summary>
		/// Indexed by slot (0..2); BackupShapes fills it from m_OriginalMesh.
		/// </summary>
		internal ShapeBackup[] m_Backup;

		/// <summary>
		/// Active and collider-enabled states saved by FixBlendshapeOverlapping before it forces
		/// them on, then put back at its end.
		/// </summary>
		internal bool m_WasActive;
		internal bool m_ColliderWasEnable;

		// These contains, for each vertex, it's most closest neighbor (eg: vtx => map[vtx])
		internal int[] m_Merged;			// If vtx is duplicated (but forward), map[vtx] = the 1st duplicate index
		internal int[] m_NbDuplicate;       // number of duplicate (to help detect when both sides are mapped, in which case we need to use the average normal)
		/// <summary>
		/// True for representative vertices that have an edge used by only one polygon, an open
		/// border. The layering pass never moves these.
		/// </summary>
		internal bool[] m_VertexOnEdge;
		internal Vector3[] m_BaseVertices;  // Only used to correct the BaseShape

		/// <summary>
		/// Built lazily from the renderer's shared mesh at the first lookup, keyed by FormatName.
		/// Nothing resets it, so it keeps the shape order of the mesh seen at that time.
		/// </summary>
		private Dictionary<string, int> m_FormattedNameToBlendshapeIndex;
		/// <summary>
		/// Raw names already warned about, so each missing name warns only once per object.
		/// </summary>
		private HashSet<string> m_MissingShape;

		public override string ToString()
		{
			if (m_Renderer != null)
				return m_Renderer.name;
			return "<unassigned>";
		}

		/// <summary>
		/// Base and any other value fall through to the fat index, which ApplyShapeSet relies on to
		/// reset the set.
		/// </summary>
		internal int GetShapeIndex(ShapeSlot shape)
		{
			switch (shape)
			{
				case CPlayerDesc.ShapeSlot.Muscular:return m_MuscularIndex;
				case CPlayerDesc.ShapeSlot.Skinny:return m_SkinnyIndex;
				case CPlayerDesc.ShapeSlot.Fat:
				default: return m_FatIndex;
			}
		}

		/// <summary>
		/// Sets one slot to value and the other two to 0 by rotating modulo Count. For Skinny (1):
		/// Skinny gets value, (1+1)%3 = 2 (Fat) gets 0, and (1+2)%3 = 0 (Muscular) gets 0. Base
		/// recurses as Fat at 0, which zeroes all three.
		/// </summary>
		internal void ApplyShapeSet(ShapeSlot shape, float value = 100f)
		{
			if (shape == ShapeSlot.Base)
				ApplyShapeSet(ShapeSlot.Fat, 0f);
			else
			{
				SetRawWeight(GetShapeIndex(shape), value);
				SetRawWeight(GetShapeIndex((ShapeSlot)(((int)shape + 1) % (int)ShapeSlot.Count)), 0);
				SetRawWeight(GetShapeIndex((ShapeSlot)(((int)shape + 2) % (int)ShapeSlot.Count)), 0);
			}
		}
		internal void SetRawWeight(int index, float value)
		{
			if (index >= 0)
				m_Renderer.SetBlendShapeWeight(index, value);
		}

		/// <summary>
		/// Makes sure a base-shape collider mesh exists and records it in m_MeshNormal. The first
		/// call captures the renderer's mesh as m_OriginalMesh. When m_MeshNormal is already set,
		/// the renderer's GameObject is expected to carry a MeshCollider. When there is no
		/// collider, one is added and baked with the root transform reset. If a collider exists but
		/// m_MeshNormal is null, its current mesh is adopted as-is.
		/// </summary>
		internal void UpdateCollider(CPlayerDesc owner)
		{
			var coll = m_Renderer.gameObject.GetComponent<MeshCollider>();
			if (m_OriginalMesh == null)
				m_OriginalMesh = m_Renderer.sharedMesh;

			if(m_MeshNormal != null)
			{
				coll.sharedMesh = m_MeshNormal;
			}
			else
			{
				if (coll == null)
				{
					// Returns the previous root scale, which is put back once the bake is done.
					var scale = owner.ResetRootTransform();

					coll = m_Renderer.gameObject.AddComponent<MeshCollider>();
					var mesh = m_Renderer.sharedMesh;
					// The renderer is switched to the original, unlayered mesh only for the bake,
					// so the collider reflects unedited geometry; the layered mesh is reassigned
					// right after.
					m_Renderer.sharedMesh = m_OriginalMesh;
					coll.sharedMesh = owner.GetOrBakeMesh(m_Renderer.gameObject, true);
					m_Renderer.sharedMesh = mesh;

					owner.transform.localScale = scale;
				}

				m_MeshNormal = coll.sharedMesh;
			}
		}

		/// <summary>
		/// Reads from m_OriginalMesh, so UpdateCollider must have run first to capture it, as
		/// FixBlendshapeOverlapping does.
		/// </summary>
		internal void BackupShapes()
		{
			m_Backup = ArrayUtil.InitArray<ShapeBackup>((int)ShapeSlot.Count, true);

			for (var shape = ShapeSlot.Muscular; shape < ShapeSlot.Count; ++shape)
			{
				m_Backup[(int)shape].LoadFromMesh(m_OriginalMesh, GetShapeIndex(shape));
			}
		}


		/// <summary>
		/// Returns the renderer's MeshCollider carrying the baked mesh for a slot, baking and
		/// caching that mesh when the slot is empty. Baking leaves the renderer posed in that slot
		/// (weight 100, others 0) and, for rigged renderers, leaves its local transform at
		/// identity. Each bake is saved as "Baked_&lt;original mesh name&gt;" plus "_&lt;Shape&gt;"
		/// for non-Base slots.
		/// </summary>
		internal MeshCollider GetOrBakeCollider(ShapeSlot shape, CPlayerDesc desc)
		{
			var coll = m_Renderer.gameObject.GetComponent<MeshCollider>();
			if (coll == null)
			{
				coll = m_Renderer.gameObject.AddComponent<MeshCollider>();
			}

			Mesh mesh;

			switch (shape)
			{
				case CPlayerDesc.ShapeSlot.Muscular:
					mesh = m_MeshMuscular;
					break;
				case CPlayerDesc.ShapeSlot.Skinny:
					mesh = m_MeshSkinny;
					break;
				case CPlayerDesc.ShapeSlot.Fat:
					mesh = m_MeshFat;
					break;
				default:
					mesh = m_MeshNormal;
					break;
			}

			if (mesh == null)
			{
				// For Base this zeroes all three shape weights, so the bake is the neutral pose.
				ApplyShapeSet(shape);

				var scale = desc.ResetRootTransform();

				// Root Not Null => have bones/rigged
				if (m_Renderer.rootBone != null)
				{
					// A rigged renderer's own local offset is cleared so the bake lines up with
					// the reset root; this transform is not put back afterwards.
					var myTransform = m_Renderer.transform;
					myTransform.localPosition = Vector3.zero;
					myTransform.localScale = Vector3.one;
					myTransform.localRotation = Quaternion.identity;
				}

				mesh = new Mesh();
				m_Renderer.BakeMesh(mesh);

				desc.transform.localScale = scale;

				var name = desc.m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + "Baked_" + m_OriginalMesh.name;
				if (shape != CPlayerDesc.ShapeSlot.Base)
					name += "_" + m_ShapeName[(int)shape];
				mesh.Save(name);

				switch (shape)
				{
					case CPlayerDesc.ShapeSlot.Muscular:
						m_MeshMuscular = mesh;
						break;
					case CPlayerDesc.ShapeSlot.Skinny:
						m_MeshSkinny = mesh;
						break;
					case CPlayerDesc.ShapeSlot.Fat:
						m_MeshFat = mesh;
						break;
					default:
						m_MeshNormal = mesh;
						break;
				}
			}

			coll.sharedMesh = mesh;
			return coll;
		}

		/// <summary>
		/// Gives the ratio between mesh units and baked units. It takes vertex 0 of the renderer's
		/// current mesh and the vertex farthest from it, then divides their distance by the
		/// distance between the same two vertices in the baked base mesh. Example: 1.8 in the mesh
		/// and 0.018 when baked gives a scale of 100. Both meshes must share vertex order and have
		/// at least one vertex.
		/// </summary>
		public float ComputeInternalScale(CPlayerDesc owner)
		{
			var scale = 1f;

			int farthest = -1;
			// So load the base mesh and get the 2 vertices farthest away from each other to have the ratio of the size in that axis
			GetOrBakeCollider(CPlayerDesc.ShapeSlot.Base, owner);
			var mesh = m_Renderer.sharedMesh;
			// Starting at -1 makes vertex 0 itself (distance 0) the first pick, so farthest always
			// ends as a valid index on a non-empty mesh.
			float maxDist = -1.0f;
			var v0 = mesh.vertices[0];

			for (var v = 0; v < mesh.vertexCount; ++v)
			{
				var distSquared = (mesh.vertices[v] - v0).sqrMagnitude;
				if (distSquared > maxDist)
				{
					maxDist = distSquared;
					farthest = v;
				}
			}

			// m_MeshNormal is guaranteed by the GetOrBakeCollider call above when it was null.
			var distWhenBaked = (m_MeshNormal.vertices[farthest] - m_MeshNormal.vertices[0]).magnitude;
			scale = Mathf.Sqrt(maxDist) / distWhenBaked;

			Debug.LogFormat("Internal Scale for {0} is {1:0.000} when calculated from Base Mesh\n", this, scale);
			return scale;
		}

		/// <summary>
		/// Builds a new mesh from m_OriginalMesh and appends frames for every shape in the original
		/// index order. The three slot shapes come from the edited backups and all others from the
		/// original frames. The result becomes the renderer's mesh and is saved under a "Layered_"
		/// name.
		/// </summary>
		public void RebuildLayeredMesh(CPlayerDesc owner)
		{
			var blendedMesh = m_OriginalMesh.Dup(null, false);

			// Base vertex offsets computed by FixBlendshapeOverlapping are used once and then
			// cleared, so a later rebuild without new offsets uses the original positions.
			if(m_BaseVertices != null)
			{
				blendedMesh.vertices = m_BaseVertices;
				m_BaseVertices = null;
			}

			// Scratch buffers reused for every non-slot shape frame.
			var tmpDelVtx = new Vector3[m_OriginalMesh.vertexCount];
			var tmpDelNrm = new Vector3[m_OriginalMesh.vertexCount];
			var tmpDelTan = new Vector3[m_OriginalMesh.vertexCount];

			for (var s = 0; s < m_OriginalMesh.blendShapeCount; ++s)
			{
				var frameProcessed = false;
				for (var shape = ShapeSlot.Muscular; shape < ShapeSlot.Count; ++shape )
				{
					if (GetShapeIndex(shape) == s)
					{
						frameProcessed = true;
						var backup = m_Backup[(int)shape];
						for(var f = 0; f < backup.Frames.Length;++f)
						{
							var fdata = backup.Frames[f];
							blendedMesh.AddBlendShapeFrame(backup.ShapeName, fdata.Weight, fdata.DeltaVertices, fdata.DeltaNormals, fdata.DeltaTangents);
						}

						// A changed slot's baked mesh is dropped so the next GetOrBakeCollider
						// rebakes it with the edited deltas.
						if(backup.ChangeCount > 0)
						{
							switch (shape)
							{
								case CPlayerDesc.ShapeSlot.Muscular:
									m_MeshMuscular = null;
									break;
								case CPlayerDesc.ShapeSlot.Skinny:
									m_MeshSkinny = null;
									break;
								case CPlayerDesc.ShapeSlot.Fat:
									m_MeshFat = null;
									break;
							}

							Debug.LogFormat("{0}-{1} got {2} total changes\n", m_Renderer.name, CPlayerDesc.m_ShapeName[(int)shape], backup.ChangeCount);
							backup.ChangeCount = 0;
						}
						// Stops at the first slot whose index equals s, so if two slots share an
						// index only the earlier slot's backup is written.
						break;
					}
				}

				if(!frameProcessed)
				{
					var name = m_OriginalMesh.GetBlendShapeName(s);
					for (var f = 0; f < m_OriginalMesh.GetBlendShapeFrameCount(s); ++f)
					{
						var weight = m_OriginalMesh.GetBlendShapeFrameWeight(s, f);
						m_OriginalMesh.GetBlendShapeFrameVertices(s, f, tmpDelVtx, tmpDelNrm, tmpDelTan);
						blendedMesh.AddBlendShapeFrame(name, weight, tmpDelVtx, tmpDelNrm, tmpDelTan);
					}
				}
			}

			m_Renderer.sharedMesh = blendedMesh;

			var fullName = owner.m_SaveMeshPath.MakeSureThereIsNoTrailingSepator();
			// Keeps the prefix from doubling: "Shirt" saves as "Layered_Shirt", and
			// "Layered_Shirt" keeps its name.
			if (m_OriginalMesh.name.StartsWith("Layered_") == false)
				fullName += "Layered_";
			fullName += m_OriginalMesh.name;

            Debug.LogFormat("Saving Duplicated Mesh '{0}' (from Original Mesh '{1}')\n", fullName, m_OriginalMesh.name);
            blendedMesh.Save(fullName);
		}

		/// <summary>
		/// Lowercases and strips underscores, for example "Eye_Blink_L" becomes "eyeblinkl".
		/// </summary>
		internal string FormatName(string name)
		{
			return ConfigStore.RemoveChars(name.ToLowerInvariant(), k_CharRemovedByFormating);
		}

		/// <summary>
		/// Looks up a shape index by formatted name, returning -1 when it is absent. Dictionary.Add
		/// throws if two shape names format the same, such as "Eye_Blink" and "EyeBlink".
		/// </summary>
		internal int FindBlendshapeIndex(string name, string fromName, bool warnIfMissing)
		{
			int index;

            if(m_FormattedNameToBlendshapeIndex == null)
            {
				var mesh = m_Renderer.sharedMesh;
				m_FormattedNameToBlendshapeIndex = new Dictionary<string, int>(mesh.blendShapeCount);
				for (int i = 0; i < mesh.blendShapeCount; ++i)
				{
					var s = mesh.GetBlendShapeName(i);
					m_FormattedNameToBlendshapeIndex.Add(FormatName(s), i);
				}
			}

			if (m_FormattedNameToBlendshapeIndex.TryGetValue(FormatName(name), out index))
				return index;

			// fromName only appears in the warning text, to show which request led here.
			if (warnIfMissing)
			{
				if (m_MissingShape == null)
					m_MissingShape = new HashSet<string>();

				if (m_MissingShape.Contains(name) == false)
				{
					m_MissingShape.Add(name);
					Debug.LogWarningFormat("Can't find blendshape {0} in {1} (from base name = {2})\n", name, m_Renderer.name, fromName);
				}
			}

			return -1;
		}

		internal void SetShapeWeight(ShapeSlot shape, float value)
		{
			var index = GetShapeIndex(shape);
			if (index >= 0)
				m_Renderer.SetBlendShapeWeight(index, value);
		}

		internal void SetNamedWeight(string name, float value, string fromName, bool warnIfNotFound)
		{
			var index = FindBlendshapeIndex(name, fromName, warnIfNotFound);
			if (index >= 0)
				m_Renderer.SetBlendShapeWeight(index, value);
		}

		internal float GetShapeWeightValue(ShapeSlot shape)
		{
			return m_Renderer.GetBlendShapeWeight(GetShapeIndex(shape));
		}

		/// <summary>
		/// Recursive over the zone and all its descendants. A point counts as excluded when a
		/// collider's ClosestPoint is near the point itself, which holds for points inside or on
		/// that collider.
		/// </summary>
		internal bool IsPointExcluded(Vector3 world, Transform zone = null)
		{
			if (zone == null)
				zone = m_Exclude;

			if(zone != null)
			{
				var col = zone.GetComponent<Collider>();
				if (col != null && FixedMath.IsNear(col.ClosestPoint(world), world))
					return true;

				for (int i = 0; i < zone.childCount; ++i)
				{
					if (IsPointExcluded(world, zone.GetChild(i)))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only underscores are removed by FormatName.
		/// </summary>
		static char[] k_CharRemovedByFormating = new char[] { '_'};
	}

	/// <summary>
	/// One outfit. Its array index o owns bit 1 &lt;&lt; o in the short visibility masks, so those
	/// masks hold sixteen outfits. ComputeVisibility reads m_ExpandStep and m_ExpandLimitY, and
	/// RebuildBodyMesh reads m_Layer.
	/// </summary>
	[Serializable]
	public class COutfit
	{
		public GameObject m_Go;
		public int m_ExpandStep;

		[Tooltip("0: no limit ; > 0: only if Y is above ExpandLimitY ; < 0: only if Y is below -ExpandLimitY")]
		public float m_ExpandLimitY;
		[Tooltip("Allows 2 outfit parts to be treated separately, so if they are polygons visible between them, but no vertex, they won't get hidden")]
		public int m_Layer;
	}

	/// <summary>
	/// m_BaseMesh keeps the renderer's mesh from before ComputeDoubleSided, so
	/// RestoreToDoubleSideMeshes can put it back.
	/// </summary>
	[Serializable]
	public class CToDoubleSide
	{
		public SkinnedMeshRenderer m_SkinRenderer;
		public Mesh m_BaseMesh;
	}

	/// <summary>
	/// m_Detail is the fraction of the original polygon count at which CreateLod stops removing
	/// vertices. m_ScaleBoneWeightBonus scales the extra cost given to vertices between two
	/// preserved joints.
	/// </summary>
	[Serializable]
	public class CToLod
	{
		public SkinnedMeshRenderer m_SkinRenderer;
		public Mesh m_BaseMesh;

		public bool m_RecalculateNormals = true;
		public float m_ScaleBoneWeightBonus = 1f;

		[Range(0, 1)]
		public float m_Detail = 0.5f;
	}

	/// <summary>
	/// m_Index is resolved each run by FindBoneIndex and is not serialized; -1 means the bone is
	/// not in the renderer.
	/// </summary>
	[Serializable]
	public class CBoneDesc
	{
		public Transform m_Transform;
		public float m_MinWeight;

        [NonSerialized]
		public int m_Index;
    }

    /// <summary>
    /// Settings for one bone in SmoothRig. m_NbStep rings of spreading, each losing m_DeltaWeight,
    /// stopping below m_MinWeight. Neighbors carrying a blocking bone above its own m_MinWeight do
    /// not pass weight on.
    /// </summary>
    [Serializable]
	public class CBoneToSmooth
	{
		public Transform m_Transform;
		public float m_MinWeight;
		public float m_DeltaWeight;
		
		public int m_NbStep;
		public Vector3 m_SmoothingPropagation;

		public CPlayerDesc.CBoneDesc[] m_BlockingBone;

		[NonSerialized]
		public int m_Index;
	}

	[Serializable]
	public class CSmoothRigging
	{
		public SkinnedMeshRenderer m_SkinRenderer;
		public CPlayerDesc.CBoneToSmooth[] m_Bones;
		public Mesh m_BaseMesh;
	}

	/// <summary>
	/// In FixRig, a vertex below this bone has its weight w changed to max(0, (w -
	/// m_DecreaseWeight) * m_MultiplyWeight).
	/// </summary>
	[Serializable]
	public class CBoneToFixRig
	{
		public Transform m_Transform;
		public float m_DecreaseWeight;
		public float m_MultiplyWeight = 0.5f;

		[NonSerialized]
		public int m_Index;
	}

	[Serializable]
	public class CFixRigging
	{
		public SkinnedMeshRenderer m_SkinRenderer;
		public CPlayerDesc.CBoneToFixRig[] m_Bones;
		public Mesh m_BaseMesh;
	}

	/// <summary>
	/// m_From starting with '.' is a suffix rule, ending with '.' a prefix rule, and anything else
	/// a substring rule in SetBlendshapeByName; BlendShapeBinding uses plain replacement only.
	/// </summary>
	[Serializable]
	public class CRenameBlendshape
	{
		public string m_From;
		public string m_To;
	};

	/// <summary>
	/// Filled by AutoPopulateFacialBlendshapes: the name part before the first dot, and the entries
	/// after it.
	/// </summary>
	[Serializable]
	public class CFacialBlendshape
	{
		public string m_Name;
		public string[] m_Entry;
	}

	/// <summary>
	/// One adjacency entry of a vertex row. Vertex is the neighbor's representative index, or -1
	/// for a free slot. NeighborCount is how many polygons use the edge, with 1 meaning an open
	/// border. NeighborSlots keeps the start of up to two such polygons. Rows are read up to their
	/// first free slot, which is why loops break on Vertex &lt; 0.
	/// </summary>
	public class EdgeLink
	{
		public int NeighborCount;
		public int Vertex = -1;
		public int[] NeighborSlots = new int[2];

		/// <summary>
		/// Only Vertex and NeighborCount move; NeighborSlots stays with its position in the row.
		/// </summary>
		public void CopyFrom(EdgeLink other)
		{
			Vertex = other.Vertex;
			NeighborCount = other.NeighborCount;
		}

		public void Reset()
		{
			Vertex = -1;
			NeighborCount = 0;
		}
	}

	/// <summary>
	/// Queue entry for a LOD candidate vertex. Neighbors holds its ring in walk order from
	/// NeighborBuffer, and RemoveVertex fans new triangles from Neighbors[0].
	/// </summary>
	internal class VertexNode : ListNode
	{
		internal float Cost;
		internal int VertexIndex;
		internal int[] Neighbors;

		internal VertexNode(int vertex, float cost, int[] neighbors, int count)
		{
			VertexIndex = vertex;
			Cost = cost;
			Neighbors = new int[count];
			Array.Copy(neighbors, Neighbors, count);
		}

		internal void SetNeighbors(int[] neighbors, int count)
		{
			if (count != Neighbors.Length)
				Neighbors = new int[count];
			Array.Copy(neighbors, Neighbors, count);
		}
	}

	/// <summary>
	/// State of one decimation run over a single-submesh mesh. Indices and EdgeTable are edited in
	/// place as vertices are removed, and the rest are scratch buffers sized once. IsNeighbor and
	/// Visited must be all false between calls to ComputeVertexCost. CostQueue is kept sorted by
	/// ascending cost, and Points maps each vertex to its queued node.
	/// </summary>
	internal class LodBuilder
	{
		private GameObject Root;
		internal Vector3[] Vertices;
		internal Vector3[] Normals;
		internal Vector3[] FaceNormals;
		internal BoneWeight[] BoneWeights;
		internal EdgeLink[][] EdgeTable;
		internal bool[] IsNeighbor;
		internal bool[] Visited;
		internal int[] NeighborBuffer;
		internal int[] DuplicateCounts;
		internal int[] Indices;
		internal int[] DuplicateMap;
		internal int[] TriStart;
		internal int[] TriVertices;
		internal int[] NewFace;
		internal int PolySize;
		internal int ConnectingCount;
		internal int IsolatedCount;
		internal int IntricateCount;
		internal int RemovedCount;
		internal int CreatedCount;
		internal VertexNode[] Points;
		internal CommentList CostQueue;
		internal float[] JointWeights;
		internal CToLod LodSettings;

		internal LodBuilder(GameObject go, Mesh mesh, SkinnedMeshRenderer renderer, CPlayerDesc desc, CToLod settings)
		{
			Root = go;
			Vertices = mesh.vertices;
			Normals = mesh.normals;
			PolySize = CPlayerDesc.GetPolySize(mesh);
			Indices = mesh.GetIndices(0);
			BoneWeights = mesh.boneWeights;
			LodSettings = settings;
			DuplicateMap = CPlayerDesc.FindDuplicates(Vertices, out DuplicateCounts, true, mesh.name);
			IsNeighbor = new bool[Vertices.Length];
			Visited = new bool[Vertices.Length];
			Points = new VertexNode[Vertices.Length];
			CostQueue = new CommentList();
			// Rows hold up to 36 neighbors. NeighborBuffer takes a full ring, and a fan over n
			// neighbors creates n - 2 triangles, so TriStart is sized 34.
			EdgeTable = CPlayerDesc.BuildEdgeTable(go, Vertices, Indices, PolySize, DuplicateMap, 36);
			NeighborBuffer = new int[EdgeTable[0].Length];
			TriStart = new int[EdgeTable[0].Length - 2];
			TriVertices = new int[TriStart.Length * PolySize];
			NewFace = new int[PolySize];
			FaceNormals = new Vector3[Indices.Length / PolySize];
			for (int f = 0; f < FaceNormals.Length; ++f)
			{
				FaceNormals[f] = CPlayerDesc.ComputeTriangleNormal(Vertices, Indices, f * PolySize);
			}

			// A skinned mesh gets JointWeights per bone. Each bone that is in m_JointToPreserve or
			// below one is set to 1, and all others stay 0. A mesh without bone weights leaves
			// JointWeights null, which turns off the joint bonus in ComputeVertexCost.
			if (BoneWeights.Length != 0)
			{
				var bones = renderer.bones;
				JointWeights = new float[bones.Length];
				for (int j = 0; j < desc.m_JointToPreserve.Length; ++j)
				{
					foreach (var child in desc.m_JointToPreserve[j].GetComponentsInChildren<Transform>())
					{
						for (int b = 0; b < bones.Length; ++b)
						{
							if (bones[b] == child)
							{
								JointWeights[b] = 1f;
								break;
							}
						}
					}
				}
				return;
			}

			JointWeights = null;
		}

		/// <summary>
		/// Decides whether a vertex can be removed and how costly that would be; on success the
		/// ordered ring is left in NeighborBuffer. Only vertices with no duplicate qualify, so
		/// seams are kept. The ring must form a single chain or loop of at least 3 vertices, with
		/// no ring vertex touching more than two others. Cost is the mean, over fan triangles, of
		/// the vertex's distance to the triangle plane divided by the fourth root of twice that
		/// triangle's area.
		/// </summary>
		internal bool ComputeVertexCost(int vertex, out float cost, out int nbNeighbor)
		{
			cost = 0f;
			nbNeighbor = 0;
			// The first test rejects copies, the second rejects a representative that has copies.
			if (DuplicateMap[vertex] != vertex || DuplicateCounts[DuplicateMap[vertex]] > 0)
				return false;

			var links = EdgeTable[DuplicateMap[vertex]];
			int start = -1;
			for (int l = 0; l < links.Length; ++l)
			{
				var link = links[l];
				if (link.Vertex < 0)
					break;
				CAssert.Check(!IsNeighbor[link.Vertex], "IsNeighbor is already set ?!");
				IsNeighbor[link.Vertex] = true;
				nbNeighbor++;
				if (start < 0)
					start = link.Vertex;
			}

			bool removable = true;
			for (int l = 0; l < links.Length; ++l)
			{
				var link = links[l];
				if (link.Vertex < 0)
					break;
				int nbShared = 0;
				foreach (var other in EdgeTable[link.Vertex])
				{
					if (other.Vertex < 0)
						break;
					if (IsNeighbor[other.Vertex])
						nbShared++;
				}
				// A ring neighbor seeing only one other ring vertex is an end of an open chain,
				// which happens at a mesh border. Starting the walk there lets it cover the whole
				// chain. More than two means the ring is not a simple path.
				if (nbShared == 1)
					start = link.Vertex;
				else if (nbShared > 2)
				{
					removable = false;
					IntricateCount++;
					break;
				}
			}

			// Stays 0 when no walk ran, which sends cleanup to the branch that clears flags
			// through the links.
			int nbTraced = 0;
			if (removable)
			{
				if (nbNeighbor >= 3)
				{
					nbTraced = CountRegion(start);
					if (nbTraced < nbNeighbor)
					{
						ConnectingCount++;
						removable = false;
					}
				}
				else
				{
					IsolatedCount++;
					removable = false;
				}
			}

			// After a full walk, NeighborBuffer lists exactly the ring. Otherwise the links list
			// every ring vertex, and both flags are cleared from them, including Visited marks
			// left by a partial walk.
			if (nbTraced == nbNeighbor)
			{
				for (int n = 0; n < nbNeighbor; ++n)
				{
					int neighbor = NeighborBuffer[n];
					CAssert.Check(IsNeighbor[neighbor] & Visited[neighbor], "Neighbor already cleared ?!");
					IsNeighbor[neighbor] = Visited[neighbor] = false;
				}
			}
			else
			{
				for (int l = 0; l < links.Length; ++l)
				{
					var link = links[l];
					if (link.Vertex < 0)
						break;
					IsNeighbor[link.Vertex] = Visited[link.Vertex] = false;
				}
			}

			if (!removable)
				return false;

			// Fan from the first ring vertex. With 5 neighbors the triangles are (0,1,2), (0,2,3)
			// and (0,3,4), which is 5 - 2 = 3.
			int nbTri = nbNeighbor - 2;
			var pos = Vertices[vertex];
			for (int t = 0; t < nbTri; ++t)
			{
				var p0 = Vertices[NeighborBuffer[0]];
				var p1 = Vertices[NeighborBuffer[t + 1]];
				var p2 = Vertices[NeighborBuffer[t + 2]];
				var plane = new Plane(p0, p1, p2);
				// The cross product's length is twice the triangle area. Example: a distance of
				// 0.01 with a cross length of 16 (16^0.25 = 2) adds 0.005.
				cost += Mathf.Abs(plane.GetDistanceToPoint(pos)) / Mathf.Pow(Vector3.Cross(p1 - p0, p2 - p0).magnitude, 0.25f);
			}
			cost /= nbTri;

			if (JointWeights != null)
			{
				var bw = BoneWeights[vertex];
				// Only vertices split between two dominant bones receive the bonus, and
				// jointFactor is 1 only when both bones are preserved. Example: weights 0.5 and
				// 0.45 give (0.15 + 0.10) = 0.25 before the two scale factors.
				if (bw.weight0 + bw.weight1 > 0.8f && bw.weight0 > 0.35f && bw.weight1 > 0.35f && bw.weight2 < 0.1f)
				{
					float jointFactor = JointWeights[bw.boneIndex0] * JointWeights[bw.boneIndex1];
					cost += (bw.weight0 - 0.35f + bw.weight1 - 0.35f) * jointFactor * LodSettings.m_ScaleBoneWeightBonus * 0.7692308f;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts ring vertices reachable from vertex, writing them into NeighborBuffer in visit
		/// order.
		/// </summary>
		internal int CountRegion(int vertex)
		{
			int count = 0;
			TraceNeighbor2(vertex, ref count);
			return count;
		}

		/// <summary>
		/// Depth-first walk limited to vertices flagged IsNeighbor. Each ring vertex has at most
		/// two ring neighbors once ComputeVertexCost accepts it, so the visit order follows the
		/// ring. The walk logs an error and stops once count exceeds the buffer length.
		/// </summary>
		internal void TraceNeighbor2(int vertex, ref int count)
		{
			if (count > NeighborBuffer.Length)
			{
				Debug.LogErrorFormat("Too much recursion in TraceNeighbor() !\n");
				return;
			}

			Visited[vertex] = true;
			NeighborBuffer[count++] = vertex;
			foreach (var link in EdgeTable[DuplicateMap[vertex]])
			{
				if (link.Vertex < 0)
					break;
				if (IsNeighbor[link.Vertex] && !Visited[link.Vertex])
					TraceNeighbor2(link.Vertex, ref count);
			}
		}

		/// <summary>
		/// Removes one vertex and re-triangulates its hole. The first n - 2 triangles around it, in
		/// index order, are rewritten in place as the new fan. The remaining old ones are marked -1
		/// for CompactIndices. The edge table is then updated, and each neighbor's cost is
		/// recomputed and requeued, or left out if it is no longer removable.
		/// </summary>
		internal void RemoveVertex(VertexNode node)
		{
			CostQueue.Remove(node);
			int nbNeighbor = node.Neighbors.Length;
			int nbNewTri = nbNeighbor - 2;
			int polyStart = -PolySize;
			CAssert.Check(PolySize == 3, "");
			Debug.LogFormat("Removing Vertex #{0} at {1} ; will create {2} new triangles\n", node.VertexIndex, Root.transform.TransformPoint(Vertices[node.VertexIndex]), nbNewTri);

			int nbTri = 0;
			while (true)
			{
				// FindEdgeIndex gives a polygon number, so multiplying gives its start; -1 becomes
				// -PolySize and ends the loop. Starting from -PolySize makes the first search
				// begin at 0.
				polyStart = CPlayerDesc.FindEdgeIndex(Indices, node.VertexIndex, PolySize, polyStart + PolySize) * PolySize;
				if (polyStart < 0)
					break;
				int dst = nbTri * PolySize;
				TriStart[nbTri++] = polyStart;
				for (int k = 0; k < PolySize; ++k)
				{
					TriVertices[dst++] = DuplicateMap[Indices[polyStart + k]];
				}
			}

			// Each new face takes its winding from an old triangle sharing one of its edges. The
			// same direction is kept, and the opposite direction swaps the first two corners.
			// Example: an old triangle with edge a→b and a new face (b, a, c) has a→b reversed, so
			// it becomes (a, b, c).
			for (int t = 0; t < nbNewTri; ++t)
			{
				NewFace[0] = node.Neighbors[0];
				NewFace[1] = node.Neighbors[t + 1];
				NewFace[2] = node.Neighbors[t + 2];

				bool found = false;
				for (int tri = 0; tri < nbTri && !found; ++tri)
				{
					int start = tri * PolySize;
					for (int k = 0; k < PolySize && !found; ++k)
					{
						for (int m = 0; m < PolySize; ++m)
						{
							if (TriVertices[start + k] != NewFace[m])
								continue;

							int next = start + (k + 1) % PolySize;
							int following = NewFace[(m + 1) % PolySize];
							if (TriVertices[next] == following)
							{
								found = true;
								break;
							}

							next = start + (k > 0 ? k - 1 : PolySize - 1);
							if (TriVertices[next] == following)
							{
								found = true;
								ConfigStore.Swap(ref NewFace[0], ref NewFace[1]);
								break;
							}
						}
					}
				}

				if (!found)
					Debug.LogWarningFormat("Couldn't found an existing poly matching any Edge in the following new poly\n");

				// The old edges are removed before the indices are overwritten, because RemoveEdge
				// reads the triangle's current corners.
				polyStart = TriStart[t];
				CPlayerDesc.RemoveEdge(EdgeTable, Indices, DuplicateMap, polyStart, PolySize);
				CAssert.Check(polyStart >= 0, "");
				Indices[polyStart] = NewFace[0];
				Indices[polyStart + 1] = NewFace[1];
				Indices[polyStart + 2] = NewFace[2];
				FaceNormals[polyStart / PolySize] = CPlayerDesc.ComputeTriangleNormal(Vertices, Indices, polyStart);
				Debug.LogFormat("x{0}x => {1} - {2} - {3}\n", node.VertexIndex, NewFace[0], NewFace[1], NewFace[2]);
				RemovedCount++;
				CreatedCount++;
			}

			// polyStart now holds the last rewritten triangle. TriStart was gathered in ascending
			// order, so every old triangle still referencing the vertex lies after it.
			while (true)
			{
				polyStart = CPlayerDesc.FindEdgeIndex(Indices, node.VertexIndex, PolySize, polyStart + PolySize) * PolySize;
				if (polyStart < 0)
					break;
				CPlayerDesc.RemoveEdge(EdgeTable, Indices, DuplicateMap, polyStart, PolySize);
				Indices[polyStart] = Indices[polyStart + 1] = Indices[polyStart + 2] = -1;
				RemovedCount++;
			}

			// RemoveEdge leaves free slots inside rows, and loops stop at the first free slot, so
			// the neighbor rows are packed before new edges are added.
			for (int n = 0; n < node.Neighbors.Length; ++n)
			{
				CPlayerDesc.CompactEdges(EdgeTable, node.Neighbors[n]);
			}

			for (int t = 0; t < nbNewTri; ++t)
			{
				CPlayerDesc.AddEdges(EdgeTable, Indices, DuplicateMap, TriStart[t], PolySize, Root.name);
			}

			for (int n = 0; n < node.Neighbors.Length; ++n)
			{
				int neighbor = node.Neighbors[n];
				var neighborNode = Points[neighbor];
				if (neighborNode != null)
				{
					CostQueue.Remove(neighborNode);
					if (ComputeVertexCost(neighbor, out neighborNode.Cost, out nbNeighbor))
					{
						neighborNode.SetNeighbors(NeighborBuffer, nbNeighbor);
						EnqueueVertex(neighborNode);
					}
				}
			}
		}

		/// <summary>
		/// The output size is the original size minus net removed polygons. Example: 1000 indices,
		/// 10 removed and 6 created gives 1000 - 4 × 3 = 988. Deleted polygons are recognized by a
		/// negative first index.
		/// </summary>
		internal int[] CompactIndices()
		{
			var result = new int[Indices.Length - (RemovedCount - CreatedCount) * PolySize];
			int src = 0;
			int dst = 0;
			while (dst < result.Length)
			{
				while (Indices[src] < 0)
					src += PolySize;
				for (int k = 0; k < PolySize; ++k)
				{
					result[dst++] = Indices[src++];
				}
			}
			Indices = result;
			return Indices;
		}

		/// <summary>
		/// Sorted insert by a linear scan. A node goes before the first strictly higher cost, so
		/// equal costs keep arrival order and m_First is always the cheapest.
		/// </summary>
		internal void EnqueueVertex(VertexNode node)
		{
			CAssert.Check(Points[node.VertexIndex] == null || Points[node.VertexIndex].VertexIndex == node.VertexIndex, "");
			Points[node.VertexIndex] = node;
			if (CostQueue.m_First != null)
			{
				var current = CostQueue.m_First as VertexNode;
				while (true)
				{
					if (node.Cost < current.Cost)
					{
						CostQueue.InsertBefore(node, current);
						return;
					}
					var next = current.m_Next as VertexNode;
					if (next == null)
					{
						CostQueue.InsertAfter(node, current);
						return;
					}
					current = next;
				}
			}
			CostQueue.Add(node);
		}
	}


	/// <summary>
	/// The body mesh that RebuildBodyMesh culls and that the visibility, double-sided and rustine
	/// tools test against.
	/// </summary>
	public GameObject m_Body;
	[Tooltip("List of outfits hiding the body")]
	public COutfit[] m_Outfit;
	public CToDoubleSide[] m_ToDoubleSide;
	/// <summary>
	/// Bones whose subtree LodBuilder marks as preserved joints.
	/// </summary>
	public Transform[] m_JointToPreserve;
	public CPlayerDesc.CToLod[] m_ToLod;

	public CSmoothRigging[] m_SmoothRigging;
	public CFixRigging[] m_FixRigging;
	/// <summary>
	/// Index 0 is the only entry used by SetBlendshapeByName and GetShapeWeight.
	/// </summary>
	[Tooltip("List of elements having the Fat/Muscu/Skinny Blendshapes")]
	public CBlendShape[] m_BlendShape;

	public Transform m_1stBoneToNotRecord;
	/// <summary>
	/// When true, FixBlendshapeOverlapping leaves inactive layers alone instead of activating them
	/// for the pass.
	/// </summary>
	public bool m_LayerOnlyVisible = false;

	public CRenameBlendshape[] m_RenameBlendshape;
	[Tooltip("To rename blendshapes of the affiliate elements (eg: eyelashes, eyes; etc.) to match the name on the body blendshapes")]
	public CRenameBlendshape[] m_RenameAffiliatedBlendshape;

	/// <summary>
	/// Composite format string applied in SetBlendshapeByName, with {0} the part before the first
	/// dot and {1} the part after it.
	/// </summary>
	public string m_FormatBlendshapeName;
	/// <summary>
	/// Never cleared, so a name's mapping, including ini scale, is fixed after its first use.
	/// </summary>
	Dictionary<string, BlendshapeMapping> m_BlendshapeConversion = new Dictionary<string, BlendshapeMapping>();

	/// <summary>
	/// These three settings drive the layering rays in FixBlendshapeOverlapping. A hit under layer
	/// is accepted only when its normal lies within m_MaxAngleFromUnderLayer of the vertex normal.
	/// </summary>
	public float m_MaxCheckDistanceInsideOtherLayer = 0.1f;
	public float m_MinDistanceFromUnderLayer = 0.005f;
	[Tooltip("Ignore the under layer if the found polys is not enough in the same direction than the cloth vertex (eg: thick edges on end of shirt's sleeves) ")]
	public float m_MaxAngleFromUnderLayer = 60f;
	public ShapeSlot m_SetShapeAfterLayering = ShapeSlot.Base;

	/// <summary>
	/// Visibility rays start m_MaxDistanceFromBody out from a body vertex and may reach
	/// m_MaxClothDistanceIntoBody inside it.
	/// </summary>
	public float m_MaxDistanceFromBody = 0.05f;
	public float m_MaxClothDistanceIntoBody = 0.02f;
	[Tooltip("To check if the cloth's normals hit the front & back of the body (set it to 0 to not use anymore, as it doesn't work well for the general case)")]
	public float m_MaxDepthDistance = 2f;

	[Tooltip("Each vertex will propagate his visibility along the edges, <m_ExpandStep> times")]
	public int m_ExpandStep;

	[Tooltip("If ExpandMin[axis] == ExpandMax[axis], then no limit, else if m_ExpandMin[axis] < m_ExpandMax[axis], only expand within the range, else m_ExpandMin[axis] > m_ExpandMax[axis] and expand only outside the range")]
	public Vector3 m_ExpandMin;
	[Tooltip("If ExpandMin[axis] == ExpandMax[axis], then no limit, else if m_ExpandMin[axis] < m_ExpandMax[axis], only expand within the range, else m_ExpandMin[axis] > m_ExpandMax[axis] and expand only outside the range")]
	public Vector3 m_ExpandMax;
	public float m_SideAngle = 45f;
	public string m_SaveMeshPath;
	public Mesh m_BaseMesh;
	/// <summary>
	/// Extra meshes whose triangles CalculateRustines remaps onto nearby body vertices and stores
	/// in m_RustinePolys.
	/// </summary>
	public GameObject[] m_Rustine = new GameObject[0];
	public float m_RustineWarningDistance = 0.02f;

	public bool m_ShowGizmo;
	public float m_GizmoNormalRadius = 0.005f;
	public float m_GizmoNormalLength = 0.05f;

	public bool m_KeepColliderMesh;

	public float m_DoubleSidedAngle = 70f;
	public float m_DoubleSidedAngleVertical = 70f;
	public float m_DoubleSideMaxDistanceFromBody = 0.35f;
	public int m_DoubleSidedMaxStepFromEdge = -1;
	

	internal PlayerController m_Owner;
	public CFacialBlendshape[] m_FacialBlendshape;
	internal BlendShapeBinding[] m_BlendShapeList;

	[SerializeField]
	private short[] m_VertexVisibilityFlag;
	[SerializeField]
	private short[] m_RustinePolys;
	/// <summary>
	/// Body indices captured at the first run-time rebuild, because the renderer holds a culled
	/// mesh afterwards.
	/// </summary>
	private int[] m_IndicesBak;
	/// <summary>
	/// Mask of active outfits at the last rebuild; RebuildBodyMesh(true) returns early while the
	/// mask is unchanged.
	/// </summary>
	private short m_PreviousFullVisibilityFlag;

    private void Start()
    {
        // Culling runs here only when GameSettings.m_pCurrent is null. The last mask starts at 0,
        // so if no outfit is active at that point the rebuild returns without changing the mesh.
        if(GameSettings.m_pCurrent == null)
        {
			RebuildBodyMesh(true);
        }
    }

    void OnDisable()
	{
		if (m_Owner != null)
		{
			m_Owner.SyncCourtMarkers();
		}
	}

	void OnApplicationQuit()
	{
		if (m_BlendShapeList != null)
		{
			for (int i = 0; i < m_BlendShapeList.Length; ++i)
			{
				m_BlendShapeList[i].ReportUnusedShapes();
			}
		}
	}

	internal void ApplyShapeWeight(ShapeSlot shape, float value)
	{
		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			m_BlendShape[i].SetShapeWeight(shape, value);
		}
	}

	/// <summary>
	/// Resolves a raw "Category.Entry" name once and caches the result. The steps are the inversion
	/// marker, the ini multiplier, the rename rules, and then the format string. The value then
	/// goes to the first CBlendShape by exact index, scaled, and to every affiliated binding by
	/// substring, unscaled.
	/// </summary>
	internal void SetBlendshapeByName(string name, float value, bool bForceSet)
	{
		BlendshapeMapping found;
		if(m_BlendshapeConversion.TryGetValue(name, out found) == false)
		{
			var currentName = name;
			found = new BlendshapeMapping();

			// Example: "Mouth.-Smile" becomes "Mouth.Smile" with Scale -1.
			if (currentName.Contains(".-"))
			{
				found.Scale = -1f;
				currentName = currentName.Replace(".-", ".");
			}

			// GameSys.ini
			// [MaleSkinny]
			//  Eyes.Shape000 = 0.4
			// => get value from .ini
			var category = currentName.Split('.');
			// The first pass reads ConfigStore.Config and the second reads its m_Next, only when
			// the section was found and has m_HasFallback set, so a match in both multiplies
			// twice. A missing section warns and stops. Reading category[1] requires the name to
			// contain a dot.
			for(int trial = 0; trial < 2;++trial)
			{
				var iniSection = (trial == 0 ? ConfigStore.Config : ConfigStore.Config.m_Next).FindSection(category[0], false, false);
				if (iniSection != null)
				{
					var iniEntry = iniSection.m_Entries;
					while(iniEntry != null)
					{
						if(iniEntry.m_Key == category[1])
						{
							// Example: section [Eyes] with "Blink = Wide" and "xWide = 0.5" turns
							// a request for "Eyes.Blink" into Scale 0.5; a missing x-key
							// multiplies by 1.
							found.Scale *= iniSection.GetAsFloat("x" + iniEntry.m_Value, 1f);
							break;
						}

						iniEntry = iniEntry.m_Next as IniFile.CEntry;
					}

					if (iniSection.m_HasFallback)
						continue;
				}
				else
				{
					Debug.LogWarningFormat("Warning: can't find the section '{0}' in GameSys.ini for the Blendshape '{1}'\n", category[0], name);
				}
				break;
			}

			// Rules with an empty m_To are skipped. A suffix rule applies once and ends the loop:
			// ".L" → ".Left" turns "Brow.L" into "Brow.Left". A prefix rule "Eyes." → "Eye." turns
			// "Eyes.Blink" into "Eye.Blink" and continues.
			if (m_RenameBlendshape != null)
			{
				for (int i = 0; i < m_RenameBlendshape.Length; ++i)
				{
					if (m_RenameBlendshape[i].m_To.Length > 0)
					{
						if (m_RenameBlendshape[i].m_From[0] == '.')
						{
							if (currentName.EndsWith(m_RenameBlendshape[i].m_From))
							{
								currentName = currentName.Substring(0, currentName.Length - m_RenameBlendshape[i].m_From.Length) + m_RenameBlendshape[i].m_To;
								break;
							}
						}
						else if (m_RenameBlendshape[i].m_From[m_RenameBlendshape[i].m_From.Length - 1] == '.')
						{
							if (currentName.StartsWith(m_RenameBlendshape[i].m_From))
								currentName = m_RenameBlendshape[i].m_To + currentName.Substring(m_RenameBlendshape[i].m_From.Length);
						}
						else
						{
							currentName = currentName.Replace(m_RenameBlendshape[i].m_From, m_RenameBlendshape[i].m_To);
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(m_FormatBlendshapeName))
			{
				category = currentName.Split('.');
				// A name without a dot uses its only part for both arguments, since Min(1, 0) is
				// 0. Example: "{0}_{1}" with "Eye.Blink" gives "Eye_Blink".
				currentName = string.Format(m_FormatBlendshapeName, category[0], category[Mathf.Min(1, category.Length - 1)]);
			}

			found.MappedName = currentName;

			m_BlendshapeConversion.Add(name, found);
		}

		// An inverted mapping ignores a value of zero, so neither the body nor the affiliated
		// renderers are written.
		if (found.Scale < 0 && value == 0f)
			return;

		// bForceSet also serves as the warn-if-missing flag for the body lookup.
		m_BlendShape[0].SetNamedWeight(found.MappedName, value * found.Scale, name, bForceSet);
		SetBlendshapeValue(found.MappedName, value, false);
	}

	internal float GetShapeWeight(ShapeSlot shape)
	{
		if (m_BlendShape.Length > 0)
			return m_BlendShape[0].GetShapeWeightValue(shape);

		return 0f;
	}

	/// <summary>
	/// Two passes over child renderers, inactive ones included: the first counts the non-body
	/// renderers with blendshapes and sizes m_BlendShapeList, the second fills it.
	/// </summary>
	internal void SetOwner(PlayerController owner)
	{
		var renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		m_Owner = owner;
		for (int pass = 0; pass < 2; ++pass)
		{
			int count = 0;
			for (int i = 0; i < renderers.Length; ++i)
			{
				var renderer = renderers[i];
				if (renderer.gameObject != m_Body && renderer.sharedMesh != null && renderer.sharedMesh.blendShapeCount > 0)
				{
					if (pass == 1)
						m_BlendShapeList[count] = new BlendShapeBinding(renderer, m_RenameAffiliatedBlendshape);
					count++;
				}
			}

			if (pass == 0)
				m_BlendShapeList = new BlendShapeBinding[count];
		}
	}

	/// <summary>
	/// Example: "Face_LOD1.Eye_Blink_L" becomes "Face.Eye_Blink_L", then "Eye_Blink_L", then
	/// "eyeblinkl".
	/// </summary>
	internal static string NormalizeBlendshapeName(string name)
	{
		name = name.Replace("_LOD1", string.Empty);
		int dot = name.IndexOf('.');
		if (dot >= 0)
			name = name.Substring(dot + 1);
		return name.Replace("_", string.Empty).ToLowerInvariant();
	}

	internal void SetBlendshapeFlag(string name, bool on, bool bForceSet = true)
	{
		SetBlendshapeValue(name, on ? 100f : 0f, bForceSet);
	}

	internal void SetBlendshapeValue(string name, float value, bool bForceSet = false)
	{
		name = NormalizeBlendshapeName(name);
		for (int i = 0; i < m_BlendShapeList.Length; ++i)
		{
			m_BlendShapeList[i].ApplyNamedWeight(name, value, bForceSet);
		}
	}

	/// <summary>
	/// Moves outfit layers apart so a higher Z never sinks into a lower one. The forward pass
	/// pushes each layer outward off all lower layers. The reverse pass pulls lower layers inward
	/// under higher ones. Each shape slot is solved on its own baked mesh. Slot frame deltas are
	/// stored relative to the Base offsets, which are written into the layer's base vertices.
	/// </summary>
	[ContextMenu("Fix Blendshape Overlapping")]
	private void FixBlendshapeOverlapping()
	{
		int minZ = 0;
		int maxZ = 0;
		Debug.Log("================== FixBlendshapeOverlapping started ========================\n=== Need to Call BakeColliders() 1st as it's assumed the current colliders are from the Base meshes ===\n");
		RestoreBlendshapeMeshes();
		RaycastHit hit;

		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			var blend = m_BlendShape[i];
			if (!blend.m_Enabled)
				continue;

			if (i == 0)
			{
				minZ = maxZ = blend.m_Z;
			}
			else
			{
				minZ = Mathf.Min(minZ, blend.m_Z);
				maxZ = Mathf.Max(maxZ, blend.m_Z);
			}

			// Only layers with Z above 0 take part. Each gets its base collider, a snapshot of its
			// slot frames, and, unless m_LayerOnlyVisible, is forced active.
			if (blend.m_Z > 0)
			{
				blend.UpdateCollider(this);
				blend.BackupShapes();
				if (!m_LayerOnlyVisible)
				{
					blend.m_WasActive = blend.m_Renderer.gameObject.activeSelf;
					blend.m_Renderer.gameObject.SetActive(true);
				}
			}
		}

		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			var blend = m_BlendShape[i];
			if (!blend.m_Enabled || blend.m_Z <= 0 || blend.m_Z > maxZ || !blend.m_Renderer.gameObject.activeInHierarchy)
				continue;

			var coll = blend.GetOrBakeCollider(ShapeSlot.Base, this);
			blend.m_ColliderWasEnable = coll.enabled;
			coll.enabled = true;
			if (blend.m_OriginalMesh == null)
				blend.m_OriginalMesh = blend.m_Renderer.sharedMesh;

			var vertices = coll.sharedMesh.vertices;
			// The duplicate map is built from the base baked mesh and reused for every slot's
			// baked mesh, which relies on the same vertex count and order.
			blend.m_Merged = FindDuplicates(vertices, out blend.m_NbDuplicate, true, coll.sharedMesh.name);
			blend.m_VertexOnEdge = new bool[blend.m_Merged.Length];
			var edges = BuildEdgeTable(blend.m_Renderer.gameObject, vertices, coll.sharedMesh.GetIndices(0), GetPolySize(coll.sharedMesh), blend.m_Merged, 18);
			for (int v = 0; v < vertices.Length; ++v)
			{
				if (blend.m_Merged[v] != v)
					continue;

				foreach (var link in edges[blend.m_Merged[v]])
				{
					if (link.Vertex < 0)
						break;
					// An edge used by one polygon marks a border vertex, which the ray pass then
					// leaves unmoved.
					if (link.NeighborCount == 1)
					{
						blend.m_VertexOnEdge[v] = true;
						break;
					}
				}
			}

			if (blend.m_Exclude != null && !blend.m_Exclude.gameObject.activeInHierarchy)
				Debug.LogWarningFormat("Exclude GO '{0}' should be active else the exclude zone detection won't work for '{1}'\n", blend.m_Exclude.name, blend.m_Renderer.name);
		}

		// With the defaults: 0.1 + 0.005 = 0.105, and cos 60° = 0.5.
		float maxRayDist = m_MaxCheckDistanceInsideOtherLayer + m_MinDistanceFromUnderLayer;
		float minDot = Mathf.Cos(m_MaxAngleFromUnderLayer * Mathf.Deg2Rad);
		// Example: Z values 1..3 make minZ 2. Forward handles Z 2 then 3, since the lowest layer
		// has nothing below it. Reverse maps z = 2, 3 to maxZ - 1 - (z - minZ) = 2, 1, since the
		// top layer has nothing above it.
		minZ = Mathf.Max(1, minZ) + 1;

		for (int pass = 0; pass < 2; ++pass)
		{
			bool reverse = pass == 1;
			float sign = reverse ? -1f : 1f;
			for (int z = minZ; z <= maxZ; ++z)
			{
				int currentZ = reverse ? maxZ - 1 - (z - minZ) : z;
				for (int i = 0; i < m_BlendShape.Length; ++i)
				{
					var blend = m_BlendShape[i];
					if (!blend.m_Enabled || blend.m_Z != currentZ || !blend.m_Renderer.gameObject.activeInHierarchy)
						continue;

					bool changed = false;
					// Also bakes the base collider if needed; it converts world offsets back into
					// mesh units.
					float internalScale = blend.ComputeInternalScale(this);
					Vector3[] baseDeltas = null;
					int baseNbChange = 0;
					var rendererTransform = blend.m_Renderer.transform;

					// Base is handled first so baseDeltas exists before any slot subtracts it.
					for (var shape = ShapeSlot.Base; shape < ShapeSlot.Count; ++shape)
					{
						if (shape >= ShapeSlot.Muscular && blend.GetShapeIndex(shape) < 0)
							continue;

						var shapeColl = blend.GetOrBakeCollider(shape, this);
						var backup = shape >= ShapeSlot.Muscular ? blend.m_Backup[(int)shape] : null;
						var vertices = shapeColl.sharedMesh.vertices;
						var normals = shapeColl.sharedMesh.normals;
						var worldPos = new Vector3[vertices.Length];
						var worldNormal = new Vector3[vertices.Length];
						var deltas = new Vector3[vertices.Length];
						if (backup == null)
							baseDeltas = deltas;

						// Normals of seam copies are summed into their representative, then
						// divided by 1 + copies, so a seam vertex moves along one averaged normal.
						for (int v = 0; v < vertices.Length; ++v)
						{
							int merged = blend.m_Merged[v];
							if (merged != v)
								normals[merged] += normals[v];
						}

						for (int v = 0; v < vertices.Length; ++v)
						{
							int nbDuplicate = blend.m_NbDuplicate[v];
							if (nbDuplicate > 0)
								normals[v] /= 1 + nbDuplicate;
						}

						// Only representatives get world data; copies follow their representative
						// through m_Merged.
						for (int v = 0; v < vertices.Length; ++v)
						{
							if (blend.m_Merged[v] == v)
							{
								worldPos[v] = rendererTransform.TransformPoint(vertices[v]);
								worldNormal[v] = rendererTransform.TransformDirection(normals[v]).normalized;
							}
						}

						if (backup != null)
						{
							int frameCount = backup.Frames.Length;
							// A frame count other than 1 logs an error. Zero frames skip the slot,
							// and more frames still only edit frame 0.
							if (frameCount != 1)
							{
								Debug.LogErrorFormat("{0}-{1} has {2} frame(s) instead of 1\n", blend.m_Renderer.name, m_ShapeName[(int)shape], frameCount);
								if (frameCount == 0)
									continue;
							}
						}

						for (int j = 0; j < m_BlendShape.Length; ++j)
						{
							var other = m_BlendShape[j];
							if (!other.m_Enabled || !other.m_Renderer.gameObject.activeInHierarchy || other.m_Z <= 0)
								continue;
							// Forward compares only against lower layers and reverse only against
							// higher ones.
							if (!reverse && other.m_Z >= blend.m_Z)
								continue;
							if (reverse && other.m_Z <= blend.m_Z)
								continue;

							var otherShape = shape;
							// A layer without this slot is tested with its base mesh instead.
							if (shape >= ShapeSlot.Muscular && other.GetShapeIndex(shape) < 0)
								otherShape = ShapeSlot.Base;

							var otherColl = other.GetOrBakeCollider(otherShape, this);
							int nbChange = 0;
							for (int v = 0; v < vertices.Length; ++v)
							{
								if (blend.m_Merged[v] != v || blend.m_VertexOnEdge[v])
									continue;

								// Offsets from earlier layers are already included, so several
								// layers add up.
								var pos = worldPos[v] + deltas[v];
								if (blend.IsPointExcluded(pos) || other.IsPointExcluded(pos))
									continue;

								// Forward casts from m_MaxCheckDistanceInsideOtherLayer outside
								// the vertex and reverse from m_MinDistanceFromUnderLayer outside,
								// both along -normal and limited to maxRayDist.
								var offset = reverse ? m_MinDistanceFromUnderLayer * worldNormal[v] : m_MaxCheckDistanceInsideOtherLayer * worldNormal[v];
								if (!otherColl.Raycast(new Ray(pos + offset, -worldNormal[v]), out hit, maxRayDist) || hit.distance > maxRayDist)
									continue;
								if (blend.IsPointExcluded(hit.point) || other.IsPointExcluded(hit.point))
									continue;

								float dot = Vector3.Dot(worldNormal[v], hit.normal);
								CAssert.Check(dot > 0.0001f, "FixBlendshapeOverlapping: Normals are 90° apart or more!");
								if (dot > minDot)
								{
									changed = true;
									if (backup != null)
										backup.ChangeCount++;
									else
										baseNbChange++;
									nbChange++;
									// The vertex is moved to the hit, plus
									// m_MinDistanceFromUnderLayer along its normal divided by dot,
									// outward in forward and inward in reverse. A slanted hit with
									// dot 0.5 gets twice that distance.
									deltas[v] += hit.point - pos + sign * m_MinDistanceFromUnderLayer * worldNormal[v] / dot;
									CAssert.Check(dot >= 0f, "FixBlendshapeOverlapping: delta is in the back of the vertex ?!?");
								}
							}

							if (nbChange > 0)
								Debug.LogFormat("{0}-{1} got {2} changes from {3} !\n", blend, shape >= ShapeSlot.Muscular ? m_ShapeName[(int)shape] : "Base", nbChange, other);
						}

						// Each vertex takes the slot offset minus the Base offset in mesh units.
						// Example: Base moved it 2 mm and Skinny 5 mm, so the Skinny frame gains 3
						// mm times internalScale.
						if (backup != null && (backup.ChangeCount > 0 || baseNbChange > 0))
						{
							for (int v = 0; v < vertices.Length; ++v)
							{
								int merged = blend.m_Merged[v];
								backup.Frames[0].DeltaVertices[v] += rendererTransform.InverseTransformVector((deltas[merged] - baseDeltas[merged]) * internalScale);
								// A vertex moved only by Base still counts as a change for this
								// slot.
								if (deltas[merged].sqrMagnitude == 0f && baseDeltas[merged].sqrMagnitude > 0f)
									backup.ChangeCount++;
							}

							// Keeps ChangeCount positive so RebuildLayeredMesh drops this slot's
							// cached bake.
							if (backup.ChangeCount == 0)
							{
								Debug.LogWarning("Warning: No change detected from BaseNbChange ?!");
								backup.ChangeCount++;
							}
						}
					}

					if (changed)
					{
						// Base offsets go into the original vertices. m_MeshNormal is cleared so
						// the base collider is rebaked from the rebuilt mesh.
						if (baseNbChange > 0)
						{
							var baseVertices = blend.m_OriginalMesh.vertices;
							for (int v = 0; v < baseVertices.Length; ++v)
							{
								baseVertices[v] += rendererTransform.InverseTransformVector(baseDeltas[blend.m_Merged[v]] * internalScale);
							}
							blend.m_BaseVertices = baseVertices;
							blend.m_MeshNormal = null;
						}

						// Nulls changed slot meshes, so layers handled later in the same pass
						// collide against this layer's updated shapes.
						blend.RebuildLayeredMesh(this);

						if (baseNbChange > 0)
						{
							var baseColl = blend.GetOrBakeCollider(ShapeSlot.Base, this);
							blend.m_MeshNormal = baseColl.sharedMesh;
						}
					}
				}
			}
		}

		// Restores each layer to its final pose and states. Only the top Z keeps its collider
		// enabled regardless of its earlier state.
		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			var blend = m_BlendShape[i];
			if (!blend.m_Enabled || blend.m_Z <= 0 || !blend.m_Renderer.gameObject.activeInHierarchy)
				continue;

			blend.UpdateCollider(this);
			blend.ApplyShapeSet(m_SetShapeAfterLayering, 100f);
			if (blend.m_Z < maxZ)
				blend.m_Renderer.gameObject.GetComponent<MeshCollider>().enabled = blend.m_ColliderWasEnable;
			if (!m_LayerOnlyVisible)
				blend.m_Renderer.gameObject.SetActive(blend.m_WasActive);
		}
	}

	/// <summary>
	/// Same ratio as CBlendShape.ComputeInternalScale, but for any mesh and its baked copy; FixRig
	/// uses it.
	/// </summary>
	public float ComputeInternalScale(Mesh mesh, Mesh bakedMesh)
	{
		var scale = 1f;
		int farthest = -1;
		float maxDist = -1f;
		var v0 = mesh.vertices[0];

		for (var v = 0; v < mesh.vertexCount; ++v)
		{
			var distSquared = (mesh.vertices[v] - v0).sqrMagnitude;
			if (distSquared > maxDist)
			{
				maxDist = distSquared;
				farthest = v;
			}
		}

		var distWhenBaked = (bakedMesh.vertices[farthest] - bakedMesh.vertices[0]).magnitude;
		scale = Mathf.Sqrt(maxDist) / distWhenBaked;

		Debug.LogFormat("Internal Scale for {0} is {1:0.000} when calculated from Base Mesh\n", mesh.name, scale);
		return scale;
	}

	/// <summary>
	/// Puts each layer back on its original mesh and drops all cached bakes. It rebakes the base
	/// collider, then applies m_SetShapeAfterLayering to every entry.
	/// </summary>
	[ContextMenu("Restore Blendshape Meshes")]
	private void RestoreBlendshapeMeshes()
	{
		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			var blend = m_BlendShape[i];
			if (blend.m_OriginalMesh != null)
			{
				blend.m_Renderer.sharedMesh = blend.m_OriginalMesh;
				blend.m_MeshNormal = null;
				blend.m_MeshFat = blend.m_MeshMuscular = blend.m_MeshSkinny = null;
				blend.ApplyShapeSet(ShapeSlot.Base, 100f);
				blend.GetOrBakeCollider(ShapeSlot.Base, this);
			}
			blend.ApplyShapeSet(m_SetShapeAfterLayering, 100f);
		}
	}

	[ContextMenu("Set All Body Blendshapes")]
	private void SetAllBodyBlendshapes()
	{
		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			m_BlendShape[i].ApplyShapeSet(m_SetShapeAfterLayering, 100f);
		}
	}

	/// <summary>
	/// Without bake, returns the collider mesh if there is one, else the renderer's shared mesh,
	/// else null. With bake, bakes the current pose and saves it as "Baked_&lt;name&gt;"; a
	/// GameObject without a SkinnedMeshRenderer gives null.
	/// </summary>
	private Mesh GetOrBakeMesh(GameObject go, bool bake = false)
	{
		if (!bake)
		{
			var coll = go.GetComponent<MeshCollider>();
			if (coll != null)
				return coll.sharedMesh;
		}

		var skin = go.GetComponent<SkinnedMeshRenderer>();
		if (!bake || skin == null)
			return skin != null ? skin.sharedMesh : null;

		var mesh = new Mesh();
		skin.BakeMesh(mesh);
		mesh.Save(m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + "Baked_" + (skin.sharedMesh != null ? skin.sharedMesh.name : go.name));
		return mesh;
	}

	/// <summary>
	/// Every topology other than quads is treated as triangles.
	/// </summary>
	private static int GetPolySize(Mesh mesh, int subMesh = 0)
	{
		if (mesh.GetTopology(subMesh) != MeshTopology.Quads)
			return 3;
		return 4;
	}

	/// <summary>
	/// Resets the root scale and returns the old one, so callers can put it back. The body's local
	/// position, rotation and scale stay reset.
	/// </summary>
	internal Vector3 ResetRootTransform()
	{
		var scale = transform.localScale;
		transform.localScale = Vector3.one;
		m_Body.transform.localPosition = Vector3.zero;
		m_Body.transform.localScale = Vector3.one;
		m_Body.transform.localRotation = Quaternion.identity;
		return scale;
	}

	/// <summary>
	/// Bakes the body and each outfit in the Base shape, with the root and outfit transforms reset,
	/// into MeshColliders that the other tools read. Outfit transforms are left at identity.
	/// </summary>
	[ContextMenu("Bake Colliders")]
	private void BakeColliders()
	{
		var scale = ResetRootTransform();
		Debug.LogWarning("Little Warning: be sure that all intermediate GameObjects in the Hierarchy have a scale of 0 and a position of (0, 0, 0), else the colliders will be mispositioned and mis-sized");

		for (int i = 0; i < m_BlendShape.Length; ++i)
		{
			m_BlendShape[i].ApplyShapeSet(ShapeSlot.Base, 100f);
		}

		var bodyColl = m_Body.GetComponent<MeshCollider>();
		if (bodyColl == null)
			bodyColl = m_Body.AddComponent<MeshCollider>();
		bodyColl.sharedMesh = GetOrBakeMesh(m_Body, true);

		for (int i = 0; i < m_Outfit.Length; ++i)
		{
			var go = m_Outfit[i].m_Go;
			var coll = go.GetComponent<MeshCollider>();
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
			if (coll == null)
				coll = go.AddComponent<MeshCollider>();
			coll.sharedMesh = GetOrBakeMesh(go, true);
		}

		transform.localScale = scale;
	}

	/// <summary>
	/// Computes m_VertexVisibilityFlag. For each body vertex and outfit it casts a straight ray
	/// and, when blocked, four tilted rays; any miss makes the vertex visible for that outfit.
	/// Side-only visibility is kept only within two rings of straight visibility, then each outfit
	/// grows its visible set by its own m_ExpandStep.
	/// </summary>
	[ContextMenu("Compute Visibility")]
	private void ComputeVisibility()
	{
		// Clearing these makes the next RebuildBodyMesh(true) run and capture the indices again.
		m_PreviousFullVisibilityFlag = 0;
		m_IndicesBak = null;
		// Uses the body collider mesh from BakeColliders when present, else the skinned mesh.
		var mesh = GetOrBakeMesh(m_Body);
		var vertices = mesh.vertices;
		var normals = mesh.normals;
		var indices = mesh.GetIndices(0);
		int polySize = GetPolySize(mesh);
		var directVisible = new short[vertices.Length];
		m_VertexVisibilityFlag = new short[vertices.Length];
		var colliders = new Collider[m_Outfit.Length];
		var hadCollider = new bool[m_Outfit.Length];
		var wasActive = new bool[m_Outfit.Length];
		RaycastHit hit;

		for (int o = 0; o < m_Outfit.Length; ++o)
		{
			hadCollider[o] = true;
			var go = m_Outfit[o].m_Go;
			var coll = go.GetComponent<Collider>();
			if (coll == null)
			{
				var meshColl = go.AddComponent<MeshCollider>();
				meshColl.sharedMesh = GetOrBakeMesh(go);
				coll = meshColl;
				hadCollider[o] = false;
			}
			colliders[o] = coll;
			colliders[o].enabled = true;
			wasActive[o] = go.activeSelf;
			go.SetActive(true);
		}

		var visibleCount = new int[m_Outfit.Length];
		var bodyTransform = m_Body.transform;
		float maxRayDist = m_MaxDistanceFromBody + m_MaxClothDistanceIntoBody;
		float maxDepthRayDist = m_MaxDepthDistance + m_MaxClothDistanceIntoBody;
		var depthDir = new Vector3(0f, 0f, 1f);
		var depthOffset = depthDir * m_MaxDepthDistance;
		var worldPos = new Vector3[vertices.Length];
		for (int v = 0; v < vertices.Length; ++v)
		{
			worldPos[v] = bodyTransform.TransformPoint(vertices[v]);
		}

		var sideAxis = Vector3.zero;
		// Example: tan 45° × 0.05 = 0.05 start distance for tilted rays; the 85° cap keeps the
		// tangent finite.
		float sideDist = Mathf.Tan(Mathf.Min(85f, m_SideAngle) * Mathf.Deg2Rad) * m_MaxDistanceFromBody;
		float maxSideRayDist = sideDist + m_MaxClothDistanceIntoBody;

		for (int v = 0; v < vertices.Length; ++v)
		{
			var pos = worldPos[v];
			var normal = bodyTransform.TransformDirection(normals[v]).normalized;
			for (int o = 0; o < m_Outfit.Length; ++o)
			{
				// When the outfit is hit both in front and behind along Z within
				// m_MaxDepthDistance, the vertex is treated as enclosed and gets no bit; a
				// distance of 0 turns this test off.
				if (m_MaxDepthDistance != 0f
					&& colliders[o].Raycast(new Ray(pos + depthOffset, -depthDir), out hit, maxDepthRayDist) && hit.distance <= maxDepthRayDist
					&& colliders[o].Raycast(new Ray(pos - depthOffset, depthDir), out hit, maxDepthRayDist) && hit.distance <= maxDepthRayDist)
					continue;

				bool visible = !colliders[o].Raycast(new Ray(pos + normal * m_MaxDistanceFromBody, -normal), out hit, maxRayDist) || hit.distance > maxRayDist;
				if (!visible)
				{
					for (int side = 0; side < 4; ++side)
					{
						Quaternion rotation;
						switch (side)
						{
							case 0:
								rotation = Quaternion.AngleAxis(m_SideAngle, Vector3.up);
								break;
							case 1:
								rotation = Quaternion.AngleAxis(-m_SideAngle, Vector3.up);
								break;
							case 2:
								// Case 2 computes sideAxis and case 3 reuses it, so the four cases
								// must run in order.
								sideAxis = Vector3.Cross(normal, Vector3.up);
								rotation = Quaternion.AngleAxis(m_SideAngle, sideAxis);
								break;
							default:
								rotation = Quaternion.AngleAxis(-m_SideAngle, sideAxis);
								break;
						}

						var dir = rotation * normal;
						if (!colliders[o].Raycast(new Ray(pos + dir * sideDist, -dir), out hit, maxSideRayDist) || hit.distance > maxSideRayDist)
						{
							visible = true;
							break;
						}
					}
				}
				else
				{
					// Only straight-ray visibility feeds directVisible, which limits the side-only
					// results below.
					directVisible[v] |= (short)(1 << o);
				}

				if (visible)
				{
					m_VertexVisibilityFlag[v] |= (short)(1 << o);
					visibleCount[o]++;
				}
			}
		}

		var expanded = new short[m_VertexVisibilityFlag.Length];
		for (int o = 0; o < m_Outfit.Length; ++o)
		{
			var outfit = m_Outfit[o];
			short bit = (short)(1 << o);
			for (int pass = 0; pass < 2; ++pass)
			{
				var flags = pass == 0 ? directVisible : m_VertexVisibilityFlag;
				int nbStep = pass == 0 ? 2 : outfit.m_ExpandStep;
				for (int step = 0; step < nbStep; ++step)
				{
					int nbPoly = 0;
					// Each step starts from the current flags; every polygon with a flagged corner
					// then flags all of its corners.
					ArrayUtil.Copy(expanded, flags, 0);
					for (int p = 0; p < indices.Length; p += polySize)
					{
						for (int k = 0; k < polySize; ++k)
						{
							int idx = indices[p + k];
							if ((flags[idx] & bit) == 0)
								continue;
							// Example: ExpandLimitY 0.5 spreads only from vertices with world y ≥
							// 0.5, and -0.5 only from y ≤ 0.5.
							if (outfit.m_ExpandLimitY < 0f && worldPos[idx].y > -outfit.m_ExpandLimitY)
								continue;
							if (outfit.m_ExpandLimitY > 0f && worldPos[idx].y < outfit.m_ExpandLimitY)
								continue;

							for (int m = 0; m < polySize; ++m)
							{
								expanded[indices[p + m]] |= bit;
							}
							nbPoly++;
							break;
						}
					}

					// After the swap, flags holds the grown set and expanded is reused as scratch;
					// the serialized field is reassigned because the arrays may have traded
					// places.
					ConfigStore.Swap(ref expanded, ref flags);
					if (pass == 1)
					{
						Debug.LogFormat("{0}#{1}: {2} more polys\n", outfit.m_Go.name, step, nbPoly);
						m_VertexVisibilityFlag = flags;
					}
					else if (step == nbStep - 1)
					{
						for (int v = 0; v < vertices.Length; ++v)
						{
							// After the last pass-0 step, side-only visibility is cleared wherever the
							// grown direct set does not reach. A vertex seen only from a glancing
							// angle stays visible only within 2 rings of a vertex seen head-on.
							if ((m_VertexVisibilityFlag[v] & bit) != 0 && (flags[v] & bit) == 0)
								m_VertexVisibilityFlag[v] ^= bit;
						}
					}
				}
			}
		}

		for (int o = 0; o < m_Outfit.Length; ++o)
		{
			Debug.LogFormat("{0} hides {1} vertices\n", m_Outfit[o].m_Go.name, vertices.Length - visibleCount[o]);
			// A collider added here is destroyed unless m_KeepColliderMesh is set. A collider that
			// was already there is disabled.
			if (!hadCollider[o] && !m_KeepColliderMesh)
				Destroy(colliders[o]);
			else
				colliders[o].enabled = false;
			m_Outfit[o].m_Go.SetActive(wasActive[o]);
		}

		// Example: three outfits give 0b111 = 7, meaning a vertex visible under all of them.
		short allVisible = (short)((1 << m_Outfit.Length) - 1);
		int nbVisible = 0;
		for (int v = 0; v < vertices.Length; ++v)
		{
			if (m_VertexVisibilityFlag[v] == allVisible)
				nbVisible++;
		}

		Debug.LogFormat("Processed {0} with {1} vertices & {2} faces ; Total Invisible Vertices = {3}\n", name, vertices.Length, indices.Length / polySize, vertices.Length - nbVisible);
		Debug.LogWarning("Note: m_VertexVisibilityFlag is reloaded from the Prefab on Play ! So need to Apply-To-Prefab before clicking play !\n");
	}

	/// <summary>
	/// Adds reversed copies of polygons whose back side can be seen. For each target vertex, 17 ×
	/// 17 directions around the inverted normal are tested. A direction counts when the body is not
	/// in front of it or right behind it, and the target's own collider is not hit on either side.
	/// Vertices can then be limited to a number of edge steps from a border.
	/// </summary>
	[ContextMenu("Compute Double Sided")]
	private void ComputeDoubleSided()
	{
		var bodyColl = m_Body.GetComponent<MeshCollider>();
		RaycastHit hit;
		var sideAxis = Vector3.zero;
		// Example: 70° gives tan 70° × 0.35, about 0.96, as the ray start distance; the 88° cap
		// keeps the tangent finite.
		float rayStart = Mathf.Tan(Mathf.Min(88f, Mathf.Max(m_DoubleSidedAngle, m_DoubleSidedAngleVertical)) * Mathf.Deg2Rad) * m_DoubleSideMaxDistanceFromBody;
		float maxRayDist = rayStart + m_MaxClothDistanceIntoBody;
		bool bodyWasActive = bodyColl.gameObject.activeSelf;
		bool bodyCollWasEnabled = bodyColl.enabled;
		bodyColl.gameObject.SetActive(true);
		bodyColl.enabled = true;
		float selfRayStart = 10f;
		float selfRayDist = selfRayStart;

		for (int i = 0; i < m_ToDoubleSide.Length; ++i)
		{
			var toDouble = m_ToDoubleSide[i];
			var go = toDouble.m_SkinRenderer.gameObject;
			if (toDouble.m_BaseMesh == null)
				toDouble.m_BaseMesh = toDouble.m_SkinRenderer.sharedMesh;

			var coll = go.GetComponent<MeshCollider>();
			var collMesh = coll != null ? coll.sharedMesh : null;
			if (collMesh == null)
			{
				Debug.LogErrorFormat("No collider assigned to '{0}' ! Need to bake colliders ?\n", go.name);
				continue;
			}

			var vertices = collMesh.vertices;
			var normals = collMesh.normals;
			var indices = collMesh.GetIndices(0);
			int polySize = GetPolySize(collMesh);
			var visibleBack = new bool[vertices.Length];
			int nbVisible = 0;
			bool collGoWasActive = coll.gameObject.activeSelf;
			bool collWasEnabled = coll.enabled;
			coll.gameObject.SetActive(true);
			coll.enabled = true;
			var goTransform = go.transform;

			for (int v = 0; v < vertices.Length; ++v)
			{
				var pos = goTransform.TransformPoint(vertices[v]);
				var back = goTransform.TransformDirection(-normals[v]).normalized;
				sideAxis = Vector3.Cross(back, Vector3.up);
				var start = pos + back * 0.003f;
				bool visible = false;
				for (int vert = 0; vert < 17; ++vert)
				{
					// vert / 16 runs 0..1 in 17 steps, so for 70° the directions are spaced 8.75°
					// apart from -70° to +70°.
					var vertDir = Quaternion.AngleAxis(Mathf.Lerp(-m_DoubleSidedAngleVertical, m_DoubleSidedAngleVertical, vert / 16f), sideAxis) * back;
					for (int hor = 0; hor < 17; ++hor)
					{
						var dir = Quaternion.AngleAxis(Mathf.Lerp(-m_DoubleSidedAngle, m_DoubleSidedAngle, hor / 16f), Vector3.up) * vertDir;
						visible = !bodyColl.Raycast(new Ray(pos + dir * rayStart, -dir), out hit, rayStart) || hit.distance > rayStart;
						bool blocked = bodyColl.Raycast(new Ray(pos - dir * m_MaxClothDistanceIntoBody, dir), out hit, maxRayDist) && hit.distance <= maxRayDist;
						visible &= !blocked;
						blocked = coll.Raycast(new Ray(start + dir * selfRayStart, -dir), out hit, selfRayDist) && hit.distance <= selfRayDist;
						visible &= !blocked;
						blocked = coll.Raycast(new Ray(start, dir), out hit, selfRayDist) && hit.distance <= selfRayDist;
						visible &= !blocked;
						if (visible)
							break;
					}
					if (visible)
						break;
				}

				if (visible)
				{
					visibleBack[v] = true;
					nbVisible++;
				}
			}

			coll.gameObject.SetActive(collGoWasActive);
			coll.enabled = collWasEnabled;

			// Step 0 gives border vertices (a link used by one polygon) the value 0, and step n
			// gives n + 1 to vertices next to a vertex set at step n. Vertices still at -1 after
			// m_DoubleSidedMaxStepFromEdge steps lose their back visibility.
			if (m_DoubleSidedMaxStepFromEdge >= 0)
			{
				var merged = FindDuplicates(vertices);
				var edges = BuildEdgeTable(go, vertices, indices, polySize, merged, 18);
				var stepFromEdge = new int[vertices.Length];
				var previousStep = new int[vertices.Length];
				ArrayUtil.Fill(stepFromEdge, -1, -1);
				for (int step = 0; step <= m_DoubleSidedMaxStepFromEdge; ++step)
				{
					ArrayUtil.Copy(previousStep, stepFromEdge, 0);
					for (int v = 0; v < vertices.Length; ++v)
					{
						if (stepFromEdge[v] >= 0)
							continue;

						var links = edges[merged[v]];
						// -2 means no candidate yet, and -1 is a border vertex, which becomes step
						// 0.
						int best = -2;
						for (int l = 0; l < links.Length; ++l)
						{
							var link = links[l];
							if (link.Vertex < 0)
								break;
							if (step == 0 && link.NeighborCount == 1)
							{
								best = -1;
								break;
							}
							int neighborStep = previousStep[link.Vertex];
							if (neighborStep >= 0 && (best < 0 || neighborStep < best))
								best = neighborStep;
						}

						if (best >= -1)
							stepFromEdge[v] = best + 1;
					}
				}

				int nbRemoved = 0;
				for (int v = 0; v < vertices.Length; ++v)
				{
					if (stepFromEdge[v] < 0 && visibleBack[v])
					{
						visibleBack[v] = false;
						nbRemoved++;
					}
				}
				Debug.LogFormat("Removed {0} vertices from {1} because they were too far away from the edges\n", nbRemoved, go.name);
			}

			int[] newIndices = null;
			// Pass 0 counts added polygons and copies the old indices; pass 1 appends each polygon
			// that has a visible corner with its winding reversed, so (a, b, c) becomes (c, b, a).
			for (int pass = 0; pass < 2; ++pass)
			{
				int count = indices.Length;
				for (int p = 0; p < indices.Length; p += polySize)
				{
					for (int k = 0; k < polySize; ++k)
					{
						if (!visibleBack[indices[p + k]])
							continue;

						if (pass == 1)
						{
							for (int m = 0; m < polySize; ++m)
							{
								newIndices[count + m] = indices[p + polySize - 1 - m];
							}
						}
						count += polySize;
						break;
					}
				}

				if (pass == 0)
				{
					newIndices = new int[count];
					Array.Copy(indices, newIndices, indices.Length);
					Debug.LogFormat("{0} got {1} visible vertices from the backside (out of {2}), and got {3} new faces from a base of {4}\n", go.name, nbVisible, vertices.Length, (count - indices.Length) / polySize, indices.Length / polySize);
				}
			}

			toDouble.m_SkinRenderer.sharedMesh = toDouble.m_BaseMesh.Dup(newIndices, true);
			toDouble.m_SkinRenderer.sharedMesh.Save(m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + "DoubleSided_" + go.name);
		}

		bodyColl.gameObject.SetActive(bodyWasActive);
		bodyColl.enabled = bodyCollWasEnabled;
	}

	[ContextMenu("Restore ToDoubleSide Meshes")]
	private void RestoreToDoubleSideMeshes()
	{
		for (int i = 0; i < m_ToDoubleSide.Length; ++i)
		{
			var toDouble = m_ToDoubleSide[i];
			if (toDouble.m_BaseMesh != null)
			{
				toDouble.m_SkinRenderer.sharedMesh = toDouble.m_BaseMesh;
				toDouble.m_BaseMesh = null;
			}

			var coll = toDouble.m_SkinRenderer.gameObject.GetComponent<MeshCollider>();
			if (coll != null)
				coll.sharedMesh = null;
		}
	}

	private static int[] FindDuplicates(Vector3[] vertices)
	{
		int[] nbDuplicate;
		return FindDuplicates(vertices, out nbDuplicate, false, null);
	}

	/// <summary>
	/// Maps each vertex to the lowest-index vertex within 3e-05 of it, comparing squared distances.
	/// Each vertex links only the first later match, and chains resolve because a vertex is mapped
	/// before it is visited. Example: 0, 4 and 9 at one spot give map[4] = 0 and map[9] = map[4] =
	/// 0, and with counting, 2 copies for vertex 0.
	/// </summary>
	private static int[] FindDuplicates(Vector3[] vertices, out int[] nbDuplicate, bool countDuplicates, string logName = null)
	{
		var map = new int[vertices.Length];
		nbDuplicate = countDuplicates ? new int[vertices.Length] : null;
		ArrayUtil.Fill(map, -1, -1);
		float threshold = FixedMath.Sqr(3e-05f);
		int nbFound = 0;
		for (int v = 0; v < vertices.Length; ++v)
		{
			if (map[v] < 0)
				map[v] = v;

			var pos = vertices[v];
			for (int w = v + 1; w < vertices.Length; ++w)
			{
				if ((vertices[w] - pos).sqrMagnitude < threshold)
				{
					map[w] = map[v];
					if (countDuplicates)
						nbDuplicate[map[v]]++;
					nbFound++;
					break;
				}
			}
		}

		if (logName != null)
			Debug.LogFormat("{0} has {1} duplicates\n", logName, nbFound);
		return map;
	}

	/// <summary>
	/// Rows are indexed by vertex number, but only representative rows get entries, since every
	/// edge goes through the merge map. maxEdges is the row capacity.
	/// </summary>
	internal static EdgeLink[][] BuildEdgeTable(GameObject go, Vector3[] vertices, int[] indices, int polySize, int[] merged = null, int maxEdges = 18)
	{
		if (merged == null)
			merged = FindDuplicates(vertices);

		var edges = ArrayUtil.CreateJagged<EdgeLink>(vertices.Length, maxEdges, false);
		for (int p = 0; p < indices.Length; p += polySize)
		{
			AddEdges(edges, indices, merged, p, polySize, go.name);
		}
		return edges;
	}

	/// <summary>
	/// Adds both directions of each polygon edge. A pair already present increments its count and
	/// records the polygon in the first two slots; otherwise the first free slot is claimed. A full
	/// row logs an error and drops the edge.
	/// </summary>
	internal static void AddEdges(EdgeLink[][] edges, int[] indices, int[] merged, int polyStart, int polySize, string name)
	{
		for (int k = 0; k < polySize; ++k)
		{
			int from = merged[indices[polyStart + k]];
			int to = merged[indices[polyStart + (k + 1) % polySize]];
			for (int dir = 0; dir < 2; ++dir)
			{
				var links = edges[from];
				int l = 0;
				for (; l < links.Length; ++l)
				{
					var link = links[l];
					if (link.Vertex < 0)
						link.Vertex = to;
					if (link.Vertex == to)
					{
						if (link.NeighborCount < link.NeighborSlots.Length)
							link.NeighborSlots[link.NeighborCount] = polyStart;
						link.NeighborCount++;
						break;
					}
				}

				if (l == links.Length)
					Debug.LogErrorFormat("Too many edges (Max = {0}) on Vertex #{1} for '{2}'", links.Length, from, name);

				ConfigStore.Swap(ref from, ref to);
			}
		}
	}

	/// <summary>
	/// Uses only the first three corners, so for a quad it is the normal of its first triangle.
	/// </summary>
	internal static Vector3 ComputeTriangleNormal(Vector3[] vertices, int[] indices, int polyStart)
	{
		var p0 = vertices[indices[polyStart]];
		var p1 = vertices[indices[polyStart + 1]];
		var p2 = vertices[indices[polyStart + 2]];
		return Vector3.Cross((p1 - p0).normalized, (p2 - p0).normalized).normalized;
	}

	[ContextMenu("Update Body Mesh")]
	private void UpdateBodyMesh()
	{
		RebuildBodyMesh(false);
	}

	/// <summary>
	/// Culls body polygons for the set of active outfits. A polygon is kept if any corner is
	/// visible under every active outfit. When active outfits use more than one layer, a polygon is
	/// also kept if its corners together cover every active bit and the outfits hiding it come from
	/// different layers. Rustine triangles are appended, and blendshapes are copied in order.
	/// </summary>
	internal void RebuildBodyMesh(bool onlyIfChanged = true)
	{
		short visibilityFlag = 0;
		int minLayer = 0;
		int maxLayer = 0;
		for (int o = 0; o < m_Outfit.Length; ++o)
		{
			var outfit = m_Outfit[o];
			if (outfit.m_Go.activeSelf)
			{
				visibilityFlag |= (short)(1 << o);
				minLayer = Mathf.Min(minLayer, outfit.m_Layer);
				maxLayer = Mathf.Max(maxLayer, outfit.m_Layer);
			}
		}

		if (onlyIfChanged && visibilityFlag == m_PreviousFullVisibilityFlag)
			return;

		m_PreviousFullVisibilityFlag = visibilityFlag;
		var skin = m_Body.GetComponent<SkinnedMeshRenderer>();
		var mesh = skin.sharedMesh;
		int count = 0;
		// With onlyIfChanged the saved original indices are used, since the renderer may already
		// hold a culled mesh. Without it, the renderer's current mesh is read.
		var indices = !onlyIfChanged || m_IndicesBak == null ? mesh.GetIndices(0) : m_IndicesBak;
		var newIndices = new int[indices.Length + m_RustinePolys.Length];
		int polySize = GetPolySize(mesh);
		if (onlyIfChanged && m_IndicesBak == null)
			m_IndicesBak = indices;

		var vertexFlag = m_VertexVisibilityFlag;
		// Grows full visibility by m_ExpandStep rings; a grown vertex gets exactly the active
		// mask. Step 0 reads the serialized flags, and step 1 allocates a second buffer so the
		// serialized array is never written.
		if (m_ExpandStep > 0)
		{
			var previousFlag = m_VertexVisibilityFlag;
			vertexFlag = new short[m_VertexVisibilityFlag.Length];
			bool useRange = !FixedMath.IsNear(m_ExpandMin, m_ExpandMax);
			var vertices = useRange ? mesh.vertices : null;
			for (int step = 0; step < m_ExpandStep; ++step)
			{
				if (step == 1)
				{
					previousFlag = vertexFlag;
					vertexFlag = new short[m_VertexVisibilityFlag.Length];
				}
				else if (step > 1)
				{
					ConfigStore.Swap(ref vertexFlag, ref previousFlag);
				}

				ArrayUtil.Copy(vertexFlag, previousFlag, 0);
				for (int p = 0; p < indices.Length; p += polySize)
				{
					for (int k = 0; k < polySize; ++k)
					{
						int idx = indices[p + k];
						if ((previousFlag[idx] & visibilityFlag) != visibilityFlag)
							continue;

						if (useRange)
						{
							int axis = 0;
							for (; axis < 3; ++axis)
							{
								if (Mathf.Approximately(m_ExpandMin[axis], m_ExpandMax[axis]))
									continue;
								float coord = vertices[idx][axis];
								// An axis with equal bounds is ignored. When min < max a vertex
								// outside the range stops spreading, and when min > max a vertex
								// inside does. Example: y bounds 0.2..1.0 reject a vertex at y =
								// 1.3. Coordinates are in mesh space.
								if ((coord > Mathf.Min(m_ExpandMin[axis], m_ExpandMax[axis]) && coord < Mathf.Max(m_ExpandMin[axis], m_ExpandMax[axis])) ^ (m_ExpandMin[axis] < m_ExpandMax[axis]))
									break;
							}
							if (axis < 3)
								continue;
						}

						for (int m = 0; m < polySize; ++m)
						{
							vertexFlag[indices[p + m]] = visibilityFlag;
						}
						break;
					}
				}
			}
		}

		for (int p = 0; p < indices.Length; p += polySize)
		{
			bool keep = false;
			int anyFlag = 0;
			int allFlag = -1;
			for (int k = 0; k < polySize; ++k)
			{
				int flag = vertexFlag[indices[p + k]] & visibilityFlag;
				if (flag == visibilityFlag)
				{
					keep = true;
					break;
				}
				anyFlag |= flag;
				allFlag &= flag;
			}

			// Example: A (layer 0) and B (layer 1) active, mask 0b11, corners 01, 10 and 01. No
			// corner is 11, the union is 11, the intersection is 00, and A and B differ in layer,
			// so the polygon is kept. With both on layer 0 it would be dropped.
			if (!keep && minLayer != maxLayer && anyFlag == visibilityFlag)
			{
				int layer = -1;
				for (int o = 0; o < m_Outfit.Length; ++o)
				{
					int bit = 1 << o;
					if ((visibilityFlag & bit) != 0 && (allFlag & bit) == 0)
					{
						var outfit = m_Outfit[o];
						if (layer < 0)
							layer = outfit.m_Layer;
						else if (layer != outfit.m_Layer)
						{
							keep = true;
							break;
						}
					}
				}
			}

			if (keep)
			{
				for (int k = 0; k < polySize; ++k)
				{
					newIndices[count++] = indices[p + k];
				}
			}
		}

		// Rustine indices refer to body vertices, so no vertices are added.
		for (int r = 0; r < m_RustinePolys.Length; ++r)
		{
			newIndices[count++] = m_RustinePolys[r];
		}

		Array.Resize(ref newIndices, count);
		var culledMesh = new Mesh
		{
			vertices = mesh.vertices,
			boneWeights = mesh.boneWeights,
			uv = mesh.uv,
			tangents = mesh.tangents,
			normals = mesh.normals,
			bindposes = mesh.bindposes
		};
		culledMesh.SetIndices(newIndices, mesh.GetTopology(0), 0);

		// Shapes are copied in their original order, so blendshape indices stay valid on the
		// culled mesh.
		if (mesh.blendShapeCount > 0)
		{
			var deltaVertices = new Vector3[mesh.vertexCount];
			var deltaNormals = new Vector3[mesh.vertexCount];
			var deltaTangents = new Vector3[mesh.vertexCount];
			for (int s = 0; s < mesh.blendShapeCount; ++s)
			{
				var shapeName = mesh.GetBlendShapeName(s);
				int frameCount = mesh.GetBlendShapeFrameCount(s);
				for (int f = 0; f < frameCount; ++f)
				{
					float weight = mesh.GetBlendShapeFrameWeight(s, f);
					mesh.GetBlendShapeFrameVertices(s, f, deltaVertices, deltaNormals, deltaTangents);
					culledMesh.AddBlendShapeFrame(shapeName, weight, deltaVertices, deltaNormals, deltaTangents);
				}
			}
		}

		if (m_BaseMesh == null)
			m_BaseMesh = skin.sharedMesh;
		skin.sharedMesh = culledMesh;

		if (!onlyIfChanged)
			culledMesh.Save(m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + name + "_Culled");
	}

	[ContextMenu("Restore Body Mesh")]
	private void RestoreBodyMesh()
	{
		if (m_BaseMesh != null)
			m_Body.GetComponent<SkinnedMeshRenderer>().sharedMesh = m_BaseMesh;
	}

	/// <summary>
	/// Pass 0 counts the rustine indices and sizes m_RustinePolys. Pass 1 maps each rustine vertex
	/// to its nearest vertex of the baked body and writes the triangles as body indices. Stored as
	/// short, so the body indices used must stay within 32767.
	/// </summary>
	[ContextMenu("Calculate Rustines")]
	private void CalculateRustines()
	{
		var bodySkin = m_Body.GetComponent<SkinnedMeshRenderer>();
		var bakedBody = new Mesh();
		bodySkin.BakeMesh(bakedBody);
		var bodyVertices = bakedBody.vertices;
		float warningDist = FixedMath.Sqr(m_RustineWarningDistance);

		for (int pass = 0; pass < 2; ++pass)
		{
			int count = 0;
			for (int r = 0; r < m_Rustine.Length; ++r)
			{
				Mesh rustineMesh = null;
				var go = m_Rustine[r];
				var rustineSkin = go.GetComponent<SkinnedMeshRenderer>();
				int nbIndices;
				bool isBaked = false;
				if (rustineSkin != null)
				{
					nbIndices = rustineSkin.sharedMesh.triangles.Length;
					if (pass != 0)
					{
						rustineMesh = new Mesh();
						rustineSkin.BakeMesh(rustineMesh);
						isBaked = true;
					}
				}
				else
				{
					rustineMesh = go.GetComponent<MeshFilter>().sharedMesh;
					nbIndices = rustineMesh.triangles.Length;
				}

				if (pass == 0)
				{
					count += nbIndices;
					Debug.LogFormat("{0} triangles in {1}\n", nbIndices / 3, go.name);
					continue;
				}

				var rustineVertices = rustineMesh.vertices;
				var closest = new int[rustineVertices.Length];
				var rustineTransform = go.transform;
				Debug.LogFormat("{0} vertices in {1}\n", rustineVertices.Length, go.name);
				for (int v = 0; v < rustineVertices.Length; ++v)
				{
					// A skinned rustine is baked and used as-is; a static one is moved to world
					// space and shifted by the root's local position.
					var pos = isBaked ? rustineVertices[v] : rustineTransform.TransformPoint(rustineVertices[v]) - transform.localPosition;
					int best = -1;
					float bestDist = 0f;
					for (int b = 0; b < bodyVertices.Length; ++b)
					{
						float dist = (pos - bodyVertices[b]).sqrMagnitude;
						if (best < 0 || dist < bestDist)
						{
							best = b;
							bestDist = dist;
						}
					}

					closest[v] = best;
					if (bestDist > warningDist)
						Debug.LogWarningFormat("Vertex {0} of {1} closest match is {2:0.000}m away\n", v, go.name, Mathf.Sqrt(bestDist));
				}

				var triangles = rustineMesh.triangles;
				for (int t = 0; t < nbIndices; ++t)
				{
					m_RustinePolys[count++] = (short)closest[triangles[t]];
				}

				// Only the temporary baked copy is destroyed; a static rustine's mesh is a shared
				// asset and is left alone.
				if (rustineSkin != null)
					DestroyImmediate(rustineMesh);
			}

			if (pass == 0)
				m_RustinePolys = new short[count];
		}

		Debug.LogWarning("Rustines done ! Apply to the prefab else the changes will be lost on play (coz of fucking stupid Unity)\n");
		DestroyImmediate(bakedBody);
	}

	/// <summary>
	/// Groups the body's non-"Body" blendshape names, sorted case-insensitively, by their part
	/// before the first dot, and logs ini text. Pass 0 counts sections and allocates
	/// m_FacialBlendshape. Pass 1 names sections, sizes their entry arrays and writes
	/// [FacialSections]. Pass 2 fills entries and writes one section per group.
	/// </summary>
	[ContextMenu("Auto Populate Facial Blendshapes")]
	private void AutoPopulateFacialBlendshapes()
	{
		var mesh = GetOrBakeMesh(m_Body);
		int count = 0;
		for (int s = 0; s < mesh.blendShapeCount; ++s)
		{
			if (!ConfigStore.HasPrefix(mesh.GetBlendShapeName(s), "Body", 0))
				count++;
		}

		var names = new string[count];
		count = 0;
		for (int s = 0; s < mesh.blendShapeCount; ++s)
		{
			var shapeName = mesh.GetBlendShapeName(s);
			if (!ConfigStore.HasPrefix(shapeName, "Body", 0))
				names[count++] = shapeName;
		}

		Array.Sort(names, new Comparison<string>(CompareNames));
		var sb = new CStringBuilder();
		for (int pass = 0; pass < 3; ++pass)
		{
			string section = null;
			int nbSection = 0;
			int nbEntry = 0;
			for (int i = 0; i < count; ++i)
			{
				var category = names[i];
				int dot = category.IndexOf('.');
				if (dot >= 0)
					category = category.Substring(0, dot);
				if (i == 0)
					section = category;

				if (!string.Equals(category, section, StringComparison.OrdinalIgnoreCase))
				{
					if (pass == 1)
					{
						if (nbSection == 0)
							sb += "[FacialSections]\n";
						sb += nbSection + "\t=\t" + section + "\n";
						m_FacialBlendshape[nbSection].m_Name = section;
						m_FacialBlendshape[nbSection].m_Entry = new string[nbEntry];
					}
					section = category;
					nbSection++;
					nbEntry = 0;
				}

				if (pass == 2)
				{
					if (nbEntry == 0)
						sb += "\n\n[" + section + "]\n";
					// A name without a dot has dot -1, so the whole name becomes the entry.
					string entry = m_FacialBlendshape[nbSection].m_Entry[nbEntry] = names[i].Substring(dot + 1);
					sb += "\t=\t" + entry + "\n";
				}
				nbEntry++;
			}

			if (pass == 1)
			{
				sb += nbSection + "\t=\t" + section + "\n";
				m_FacialBlendshape[nbSection].m_Name = section;
				m_FacialBlendshape[nbSection].m_Entry = new string[nbEntry];
			}
			// Counts the group still open when the loop ends. Example: "Brow.Up", "Brow.Down",
			// "Eye.Blink" reach 1 at the switch to Eye and 2 here.
			nbSection++;

			if (pass == 0)
				m_FacialBlendshape = ArrayUtil.InitArray<CFacialBlendshape>(nbSection, true);
		}

		Debug.Log(sb);
	}

	public static int CompareNames(string a, string b)
	{
		return string.Compare(a, b, true);
	}

	[ContextMenu("List All Blendshapes")]
	private void ListAllBlendshapes()
	{
		var renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		int total = 0;
		for (int i = 0; i < renderers.Length; ++i)
		{
			var renderer = renderers[i];
			var mesh = renderer.sharedMesh;
			if (mesh != null && mesh.blendShapeCount > 0)
			{
				Debug.LogFormat("{0}-{1} => {2} blendshapes\n", i, renderer.name, mesh.blendShapeCount);
				total += mesh.blendShapeCount;
				for (int s = 0; s < mesh.blendShapeCount; ++s)
				{
					Debug.LogFormat("\t{0} -> {1}\n", s, mesh.GetBlendShapeName(s));
				}
			}
		}
		Debug.LogFormat("NbTotalBlendshapes = {0}\n", total);
	}

	/// <summary>
	/// Spreads a bone's weight outward one ring per step. Each vertex takes the highest neighbor
	/// weight for the bone minus m_DeltaWeight, ignoring neighbors held by a blocking bone. A value
	/// of at least m_MinWeight that beats the current one is written and the other slots
	/// renormalized. Example: a neighbor at 0.8 with delta 0.2 raises a vertex from 0 to 0.6.
	/// </summary>
	[ContextMenu("Smooth Rig")]
	private void SmoothRig()
	{
		for (int i = 0; i < m_SmoothRigging.Length; ++i)
		{
			var smooth = m_SmoothRigging[i];
			int nbChange = 0;
			int nbBlock = 0;
			if (smooth.m_BaseMesh == null)
				smooth.m_BaseMesh = smooth.m_SkinRenderer.sharedMesh;

			var mesh = smooth.m_BaseMesh;
			var weights = new BoneWeight[mesh.boneWeights.Length];
			var newWeights = new BoneWeight[mesh.boneWeights.Length];
			var go = smooth.m_SkinRenderer.gameObject;
			var vertices = mesh.vertices;
			int polySize = GetPolySize(mesh);
			var indices = mesh.GetIndices(0);
			int[] nbDuplicate;
			var merged = FindDuplicates(vertices, out nbDuplicate, true, mesh.name);
			var edges = BuildEdgeTable(go, vertices, indices, polySize, merged, 36);
			Array.Copy(mesh.boneWeights, weights, weights.Length);
			Array.Copy(weights, newWeights, weights.Length);

			for (int b = 0; b < smooth.m_Bones.Length; ++b)
			{
				var bone = smooth.m_Bones[b];
				bone.m_Index = FindBoneIndex(smooth.m_SkinRenderer, bone.m_Transform);
				if (bone.m_Index < 0)
					continue;

				for (int k = 0; k < bone.m_BlockingBone.Length; ++k)
				{
					var blocking = bone.m_BlockingBone[k];
					blocking.m_Index = FindBoneIndex(smooth.m_SkinRenderer, blocking.m_Transform);
				}

				for (int step = 0; step < bone.m_NbStep; ++step)
				{
					for (int v = 0; v < vertices.Length; ++v)
					{
						// Seam copies use their representative's row, and neighbor weights are
						// read from representatives.
						int mergedIndex = merged[v];
						float target = 0f;
						for (int e = 0; e < edges[mergedIndex].Length; ++e)
						{
							int neighbor = edges[mergedIndex][e].Vertex;
							if (neighbor < 0)
								break;

							var neighborWeight = weights[neighbor];
							float weight = 0f;
							bool blocked = false;
							for (int s = 0; s < 4; ++s)
							{
								int boneIndex = GetBoneIndex(ref neighborWeight, s);
								if (boneIndex == bone.m_Index)
								{
									weight = GetBoneWeight(ref neighborWeight, s);
								}
								else
								{
									for (int k = 0; k < bone.m_BlockingBone.Length; ++k)
									{
										// A neighbor is blocked when any of its slots holds a
										// blocking bone above that bone's m_MinWeight; it then
										// only counts toward nbBlock.
										if (bone.m_BlockingBone[k].m_Index == boneIndex && GetBoneWeight(ref neighborWeight, s) > bone.m_BlockingBone[k].m_MinWeight)
										{
											blocked = true;
											break;
										}
									}
								}
							}

							if (weight > 0f)
							{
								if (!blocked)
									target = Mathf.Max(target, weight - bone.m_DeltaWeight);
								else
									nbBlock++;
							}
						}

						if (target < bone.m_MinWeight)
							continue;

						int slot = -1;
						int lowestSlot = -1;
						float current = 0f;
						float lowest = 1f;
						var vertexWeight = newWeights[v];
						for (int s = 0; s < 4; ++s)
						{
							int boneIndex = GetBoneIndex(ref vertexWeight, s);
							float weight = GetBoneWeight(ref vertexWeight, s);
							if (boneIndex == bone.m_Index)
							{
								current = weight;
								slot = s;
							}
							else if (weight == 0f && slot < 0)
							{
								slot = s;
							}

							if (lowestSlot < 0 || weight < lowest)
							{
								lowestSlot = s;
								lowest = weight;
							}
						}

						if (slot < 0)
							slot = lowestSlot;

						if (slot >= 0 && target > current)
						{
							SetBoneWeight(ref newWeights[v], bone.m_Index, slot, target, true);
							nbChange++;
						}
					}

					// Neighbors are read from weights while newWeights changes, so each step
					// spreads exactly one ring.
					Array.Copy(newWeights, weights, weights.Length);
				}
			}

			if (nbChange > 0)
			{
				smooth.m_SkinRenderer.sharedMesh = smooth.m_BaseMesh.Dup(null, true);
				smooth.m_SkinRenderer.sharedMesh.boneWeights = weights;
				if (!Application.isPlaying)
					smooth.m_SkinRenderer.sharedMesh.Save(m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + "SmoothRig_" + go.name);
			}

			Debug.LogFormat("{0} - {1} change(s) ; {2} block(s)\n", smooth.m_SkinRenderer.name, nbChange, nbBlock);
		}
	}

	/// <summary>
	/// Linear search of the renderer's bones; returns -1 with a warning when absent.
	/// </summary>
	private int FindBoneIndex(SkinnedMeshRenderer renderer, Transform bone)
	{
		for (int i = 0; i < renderer.bones.Length; ++i)
		{
			if (renderer.bones[i] == bone)
				return i;
		}

		Debug.LogWarningFormat("Warning: cannot find bone '{0}' in '{1}\n'", bone.name, renderer.name);
		return -1;
	}

	private int GetBoneIndex(ref BoneWeight boneWeight, int slot)
	{
		switch (slot)
		{
			case 0: return boneWeight.boneIndex0;
			case 1: return boneWeight.boneIndex1;
			case 2: return boneWeight.boneIndex2;
			case 3: return boneWeight.boneIndex3;
			default:
				Debug.LogErrorFormat("Requested bone index {0} !\n", slot);
				return -1;
		}
	}

	private float GetBoneWeight(ref BoneWeight boneWeight, int slot)
	{
		switch (slot)
		{
			case 0: return boneWeight.weight0;
			case 1: return boneWeight.weight1;
			case 2: return boneWeight.weight2;
			case 3: return boneWeight.weight3;
			default:
				Debug.LogErrorFormat("Requested bone weight {0} !\n", slot);
				return 0f;
		}
	}

	/// <summary>
	/// With normalize, the other slots are scaled by (1 - weight) / others so the total is 1.
	/// Example: others 0.5 and 0.3, new weight 0.6, gives 0.25 and 0.15. When the others sum to 0
	/// they are left as is.
	/// </summary>
	private void SetBoneWeight(ref BoneWeight boneWeight, int boneIndex, int slot, float weight, bool normalize = true)
	{
		if (normalize)
		{
			float others = 0f;
			for (int s = 0; s < 4; ++s)
			{
				if (s != slot)
					others += GetBoneWeight(ref boneWeight, s);
			}

			if (others > 0f)
			{
				for (int s = 0; s < 4; ++s)
				{
					if (s != slot)
						SetBoneWeight(ref boneWeight, GetBoneIndex(ref boneWeight, s), s, GetBoneWeight(ref boneWeight, s) * (1f - weight) / others, false);
				}
			}
		}

		switch (slot)
		{
			case 0:
				boneWeight.weight0 = weight;
				boneWeight.boneIndex0 = boneIndex;
				return;
			case 1:
				boneWeight.weight1 = weight;
				boneWeight.boneIndex1 = boneIndex;
				return;
			case 2:
				boneWeight.weight2 = weight;
				boneWeight.boneIndex2 = boneIndex;
				return;
			case 3:
				boneWeight.weight3 = weight;
				boneWeight.boneIndex3 = boneIndex;
				return;
			default:
				Debug.LogErrorFormat("Requested to set bone weight {0} !\n", slot);
				return;
		}
	}

	[ContextMenu("Restore SmoothRig Meshes")]
	private void RestoreSmoothRigMeshes()
	{
		for (int i = 0; i < m_SmoothRigging.Length; ++i)
		{
			var smooth = m_SmoothRigging[i];
			if (smooth.m_BaseMesh != null)
			{
				smooth.m_SkinRenderer.sharedMesh = smooth.m_BaseMesh;
				smooth.m_BaseMesh = null;
			}
		}
	}

	[ContextMenu("Fix Rig")]
	private void FixRig()
	{
		var root = transform;
		for (int i = 0; i < m_FixRigging.Length; ++i)
		{
			var fix = m_FixRigging[i];
			if (fix.m_BaseMesh == null)
				fix.m_BaseMesh = fix.m_SkinRenderer.sharedMesh;

			var mesh = fix.m_BaseMesh;
			var weights = mesh.boneWeights;
			var go = fix.m_SkinRenderer.gameObject;
			var vertices = mesh.vertices;
			int nbFix = 0;
			var coll = fix.m_SkinRenderer.GetComponent<MeshCollider>();
			if (coll == null || coll.sharedMesh == null)
			{
				Debug.LogWarningFormat("No MeshCollider on {0} (or it doesn't have a mesh assigned)\n", fix.m_SkinRenderer);
				continue;
			}

			// The collider mesh is the baked copy, so BakeColliders must have run first.
			float internalScale = ComputeInternalScale(mesh, coll.sharedMesh);
			for (int b = 0; b < fix.m_Bones.Length; ++b)
			{
				var bone = fix.m_Bones[b];
				bone.m_Index = FindBoneIndex(fix.m_SkinRenderer, bone.m_Transform);
				if (bone.m_Index < 0)
					continue;

				for (int v = 0; v < vertices.Length; ++v)
				{
					if (root.TransformPoint(vertices[v] / internalScale).y >= bone.m_Transform.position.y)
						continue;

					for (int s = 0; s < 4; ++s)
					{
						if (GetBoneIndex(ref weights[v], s) != bone.m_Index)
							continue;

						float weight = GetBoneWeight(ref weights[v], s);
						// Example: w 0.6, decrease 0.1, multiply 0.5 gives 0.25, and the other
						// slots are scaled to share 0.75.
						weight = Mathf.Max(0f, (weight - bone.m_DecreaseWeight) * bone.m_MultiplyWeight);
						if (weight > 0f)
						{
							SetBoneWeight(ref weights[v], bone.m_Index, s, weight, true);
						}
						else
						{
							for (int k = s; k < 3; ++k)
							{
								SetBoneWeight(ref weights[v], GetBoneIndex(ref weights[v], k + 1), k, GetBoneWeight(ref weights[v], k + 1), false);
							}
							SetBoneWeight(ref weights[v], 0, 3, 0f, true);
						}
						nbFix++;
						// Only the first slot holding the bone is changed.
						break;
					}
				}
			}

			if (nbFix > 0)
			{
				fix.m_SkinRenderer.sharedMesh = fix.m_BaseMesh.Dup(null, true);
				fix.m_SkinRenderer.sharedMesh.boneWeights = weights;
				if (!Application.isPlaying)
					fix.m_SkinRenderer.sharedMesh.Save(m_SaveMeshPath.MakeSureThereIsNoTrailingSepator() + "FixRig_" + go.name);
			}

			Debug.LogFormat("{0} - {1} fixes (InternalScale = {2})\n", fix.m_SkinRenderer.name, nbFix, internalScale);
		}
	}

	[ContextMenu("Restore FixRig Meshes")]
	private void RestoreFixRigMeshes()
	{
		for (int i = 0; i < m_FixRigging.Length; ++i)
		{
			var fix = m_FixRigging[i];
			if (fix.m_BaseMesh != null)
			{
				fix.m_SkinRenderer.sharedMesh = fix.m_BaseMesh;
				fix.m_BaseMesh = null;
			}
		}
	}

	[ContextMenu("Create LOD")]
	private void CreateLod()
	{
		for (int i = 0; i < m_ToLod.Length; ++i)
		{
			var lod = m_ToLod[i];
			var go = lod.m_SkinRenderer.gameObject;
			if (lod.m_BaseMesh == null)
				lod.m_BaseMesh = lod.m_SkinRenderer.sharedMesh;

			var mesh = lod.m_BaseMesh.Dup(null, true);
			if (mesh == null)
			{
				Debug.LogErrorFormat("No mesh assigned SkinRenderer on '{0}' !\n", go.name);
				continue;
			}
			if (mesh.subMeshCount > 1)
			{
				Debug.LogWarningFormat("SkinRenderer's mesh on '{0}' has more than 1 submesh ( = {1} ) !\n", go.name, mesh.subMeshCount);
				continue;
			}

			var builder = new LodBuilder(go, mesh, lod.m_SkinRenderer, this, lod);
			int nbVertices = builder.Vertices.Length;
			for (int v = 0; v < nbVertices; ++v)
			{
				float cost;
				int nbNeighbor;
				if (builder.ComputeVertexCost(v, out cost, out nbNeighbor))
					builder.EnqueueVertex(new VertexNode(v, cost, builder.NeighborBuffer, nbNeighbor));
			}

			Debug.LogWarningFormat("{0} has {1} connecting vertices, {2} isolated vertices, and {3} intricate vertices\n", mesh.name, builder.ConnectingCount, builder.IsolatedCount, builder.IntricateCount);

			int basePolyCount = builder.Indices.Length / builder.PolySize;
			int polyCount;
			// Limits the loop to the vertex count minus 6 removals.
			for (int r = 0; r < builder.Vertices.Length - 6; ++r)
			{
				// Example: 1000 base polygons, 300 removed and 100 created give 800, a ratio of
				// 0.8 that continues above m_Detail 0.5.
				polyCount = basePolyCount - (builder.RemovedCount - builder.CreatedCount);
				if ((float)polyCount / basePolyCount <= lod.m_Detail)
					break;

				var node = builder.CostQueue.m_First as VertexNode;
				if (node == null)
					break;

				builder.RemoveVertex(node);
			}

			Debug.LogFormat("Removed {0} polys ; Created {1} polys\n", builder.RemovedCount, builder.CreatedCount);
			mesh.triangles = builder.CompactIndices();
			polyCount = builder.Indices.Length / builder.PolySize;
			Debug.LogFormat("Polycount decreased from {0} to {1} ( = -{2:0.0}%)\n", basePolyCount, polyCount, 100f * (1f - (float)polyCount / basePolyCount));

			if (lod.m_RecalculateNormals)
			{
				mesh.RecalculateNormals();
				mesh.RecalculateTangents();
			}

			lod.m_SkinRenderer.sharedMesh = mesh;
		}
	}

	/// <summary>
	/// Returns the polygon number of the first index at or after start equal to vertex, or -1.
	/// Start should be a polygon start.
	/// </summary>
	internal static int FindEdgeIndex(int[] indices, int vertex, int polySize, int start = 0)
	{
		for (int i = start; i < indices.Length; ++i)
		{
			if (indices[i] == vertex)
				return i / polySize;
		}
		return -1;
	}

	/// <summary>
	/// Removes both directions of each polygon edge: the polygon is taken out of the slot list, the
	/// count drops, and a count of 0 frees the entry. The freed entry leaves a hole mid-row, which
	/// CompactEdges must close before rows are read again.
	/// </summary>
	internal static void RemoveEdge(EdgeLink[][] edges, int[] indices, int[] merged, int polyStart, int polySize)
	{
		for (int k = 0; k < polySize; ++k)
		{
			int from = merged[indices[polyStart + k]];
			int to = merged[indices[polyStart + (k + 1) % polySize]];
			for (int dir = 0; dir < 2; ++dir)
			{
				var links = edges[from];
				int l = 0;
				for (; l < links.Length; ++l)
				{
					var link = links[l];
					if (link.Vertex < 0 || link.Vertex != to)
						continue;

					int nbSlot = Mathf.Min(link.NeighborSlots.Length, link.NeighborCount);
					for (int s = 0; s < nbSlot - 1; ++s)
					{
						if (link.NeighborSlots[s] == polyStart)
						{
							for (int m = s; m < nbSlot - 1; ++m)
							{
								link.NeighborSlots[m] = link.NeighborSlots[m + 1];
							}
							break;
						}
					}

					link.NeighborCount--;
					if (link.NeighborCount <= 0)
						link.Vertex = -1;
					break;
				}

				if (l == links.Length)
					Debug.LogErrorFormat("Couldn't find edge from point #{0} to point #{1}\n", from, to);

				ConfigStore.Swap(ref from, ref to);
			}
		}
	}

	/// <summary>
	/// Packs a row's live entries to the front in order. Example: [5, -1, 7, -1] becomes [5, 7, -1,
	/// -1].
	/// </summary>
	private static void CompactEdges(EdgeLink[][] edges, int vertex)
	{
		var links = edges[vertex];
		int write = 0;
		for (int read = 0; read < links.Length; ++read)
		{
			var link = links[read];
			int target = link.Vertex;
			if (write < read)
			{
				links[write].CopyFrom(link);
				link.Reset();
			}
			if (target >= 0)
				write++;
		}
	}

	[ContextMenu("Restore LOD Mesh")]
	private void RestoreLodMesh()
	{
		for (int i = 0; i < m_ToLod.Length; ++i)
		{
			var lod = m_ToLod[i];
			if (lod.m_BaseMesh != null)
			{
				lod.m_SkinRenderer.sharedMesh = lod.m_BaseMesh;
				lod.m_BaseMesh = null;
			}
		}
	}

	/// <summary>
	/// Indexed by slot 0..2, so its order must match ShapeSlot.
	/// </summary>
	private static string[] m_ShapeName = new string[] { "Muscular", "Skinny", "Fat" };
}
