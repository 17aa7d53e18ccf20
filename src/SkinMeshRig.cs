/*
 * Wraps a spawned model's transform hierarchy as an array of BoneEntry, with the instance root at
 * index 0 and its descendants after it in depth-first order. Setup builds the entries, links each
 * to its parent entry by name and finds firstSkinBoneIndex. Most per-bone passes cover only
 * indices 1 to firstSkinBoneIndex − 1, so they do nothing while it is -1. Each entry's
 * CInterpolation keeps previous and current poses for frame interpolation, plus start and end
 * snapshots for blending. The rig methods pair a base-class step such as CaptureTarget, Advance or
 * Interpolate with the same step on each bone. Scale settings accumulate in scaleMultiplier and
 * reach the transforms only through ApplyBoneScales.
 */
using System;
using UnityEngine;

internal class SkinMeshRig : CInterpolableObject3D
{
	internal class BoneEntry
	{
		internal class CInterpolation
		{
			internal UnityEngine.Vector3 previousPosition;

			internal UnityEngine.Vector3 currentPosition;

			internal bool isActive = true;

			internal UnityEngine.Vector3 startPosition;

			internal UnityEngine.Vector3 endPosition;

			internal UnityEngine.Quaternion previousRotation;

			internal UnityEngine.Quaternion currentRotation;

			internal UnityEngine.Quaternion startRotation;

			internal UnityEngine.Quaternion endRotation;

			/// <summary>
			/// Position is kept in local space but rotation in world space, and every method here
			/// reads and writes them in that same pairing.
			/// </summary>
			internal void RecordState(UnityEngine.Transform transform)
			{
				currentPosition = transform.localPosition;
				currentRotation = transform.rotation;
			}

			internal void CaptureStart(UnityEngine.Transform transform)
			{
				if (isActive)
				{
					startPosition = transform.localPosition;
					startRotation = transform.rotation;
				}
			}

			internal void CaptureEnd(UnityEngine.Transform transform)
			{
				if (isActive)
				{
					endPosition = transform.localPosition;
					endRotation = transform.rotation;
				}
			}

			internal void RestoreEnd(UnityEngine.Transform transform)
			{
				if (isActive)
				{
					transform.localPosition = endPosition;
					transform.rotation = endRotation;
				}
			}

			internal void ShiftToCurrent()
			{
				previousPosition = currentPosition;
				previousRotation = currentRotation;
			}

			/// <summary>
			/// Moves current into previous before sampling, so after each call previous and current
			/// hold the last two samples.
			/// </summary>
			internal void Advance(UnityEngine.Transform transform)
			{
				ShiftToCurrent();
				RecordState(transform);
			}

			internal void Interpolate(UnityEngine.Transform transform, float t)
			{
				// Unclamped: a t of 1.5 extrapolates half a step past current. Unlike the capture
				// methods, this ignores isActive.
				transform.localPosition = UnityEngine.Vector3.LerpUnclamped(previousPosition, currentPosition, t);
				transform.rotation = UnityEngine.Quaternion.LerpUnclamped(previousRotation, currentRotation, t);
			}

			internal void BlendToCurrent(UnityEngine.Transform transform, float t)
			{
				if (isActive)
				{
					// A t of 0 snaps back to the start snapshot, and a t of 1 leaves the bone's
					// current pose.
					transform.localPosition = UnityEngine.Vector3.LerpUnclamped(startPosition, transform.localPosition, t);
					transform.rotation = UnityEngine.Quaternion.LerpUnclamped(startRotation, transform.rotation, t);
				}
			}
		}

		internal UnityEngine.Transform bone;

		internal bool inheritsParentScale;

		internal bool scalesPosition;

		internal UnityEngine.Vector3 initialScale;

		internal UnityEngine.Vector3 baseScale;

		/// <summary>
		/// -1 means no axis is exempt, since the axis loops only run 0 to 2.
		/// </summary>
		internal int lockedAxis = -1;

		internal float scaleMultiplier;

		internal float scaleFactor;

		internal UnityEngine.Material[] materials;

		internal bool[] materialFlags;

		internal BoneEntry parentBone;

		internal CInterpolation interpolation;

		internal bool startsHidden;

		/// <summary>
		/// Only materials read from a Renderer are destroyed in DestroyMaterials. With
		/// MaterialMode.Shared these are shared assets and are left alone.
		/// </summary>
		internal bool ownsMaterials;

		public override string ToString()
		{
			if (!(bone != null))
			{
				return "--null--";
			}
			return bone.name;
		}

		internal BoneEntry(UnityEngine.Transform transform, CObject3D.MaterialMode materialMode, bool interpolate)
		{
			bone = transform;
			baseScale = (initialScale = transform.localScale);
			scaleMultiplier = (scaleFactor = 1f);
			if (materialMode != CObject3D.MaterialMode.None)
			{
				UnityEngine.Renderer component = transform.GetComponent<UnityEngine.Renderer>();
				if (component != null)
				{
					// Instance mode reads Renderer.materials, which gives this renderer its own
					// copies; Shared reads the shared assets.
					materials = ((materialMode == CObject3D.MaterialMode.Instance) ? component.materials : component.sharedMaterials);
					ownsMaterials = materialMode == CObject3D.MaterialMode.Instance;
				}
				if (materials != null)
				{
					materialFlags = new bool[materials.Length];
				}
			}
			UnityEngine.Renderer component2 = bone.GetComponent<UnityEngine.Renderer>();
			// True only for an object active on its own whose Renderer is missing or disabled.
			startsHidden = ((component2 == null || !component2.enabled) && bone.gameObject.activeSelf);
			if (interpolate)
			{
				interpolation = new CInterpolation();
				// Setup tags the descendants of head bones as it goes, and depth-first order means
				// they are tagged before their own entry is built, so those entries start
				// inactive.
				if (transform.tag == UnanimatedTag)
				{
					interpolation.isActive = false;
				}
			}
		}

		internal void DestroyMaterials()
		{
			// The transform link is dropped for every entry, but materials are destroyed only when
			// owned.
			bone = null;
			if (ownsMaterials && materials != null)
			{
				for (int i = 0; i < materials.Length; i++)
				{
					UnityEngine.Object.Destroy(materials[i]);
				}
				materials = null;
			}
			ownsMaterials = false;
		}

		internal void ApplyScale()
		{
			// Example: baseScale (1,1,1), scaleMultiplier 2, scaleFactor 1.5, parent inheriting
			// with scaleFactor 3, lockedAxis 1: the factor is 0.5 and the scale becomes (1,2,1).
			UnityEngine.Vector3 vector = baseScale * scaleMultiplier;
			float num = scaleFactor;
			if (parentBone != null)
			{
				if (parentBone.inheritsParentScale)
				{
					num /= parentBone.scaleFactor;
				}
				// Divides the local offset by the parent's factor on every axis except the
				// parent's locked one.
				if (scalesPosition)
				{
					UnityEngine.Vector3 localPosition = bone.localPosition;
					for (int i = 0; i < 3; i++)
					{
						if (i != parentBone.lockedAxis)
						{
							localPosition[i] /= parentBone.scaleFactor;
						}
					}
					bone.localPosition = localPosition;
				}
			}
			for (int j = 0; j < 3; j++)
			{
				if (j != lockedAxis)
				{
					vector[j] *= num;
				}
			}
			bone.localScale = vector;
		}
	}

	internal BoneEntry[] bones;

	internal int firstSkinBoneIndex;

	internal CPlayerDesc playerDesc;

	internal bool isLocked;

	private const string UnanimatedTag = "Unanimated";

	internal float Scale = 1f;

	internal override void Dispose()
	{
		if (bones != null)
		{
			for (int i = 0; i < bones.Length; i++)
			{
				bones[i].DestroyMaterials();
			}
			bones = null;
		}
		Scale = 1f;
		firstSkinBoneIndex = 0;
		base.Dispose();
	}

	internal void Setup(string modelName, CObject3D.MaterialMode materialMode = CObject3D.MaterialMode.None, bool interpolate = false, bool spawnFlag = false, bool warnIfMissing = false)
	{
		Spawn(modelName, CObject3D.MaterialMode.None, spawnFlag);
		// Passing true includes inactive children, and the instance's own transform comes first,
		// which is why index 0 is the root everywhere.
		Transform[] componentsInChildren = Instance.GetComponentsInChildren<Transform>(true);
		bones = new BoneEntry[componentsInChildren.Length];
		bool flag = true;
		firstSkinBoneIndex = -1;
		playerDesc = Instance.GetComponent<CPlayerDesc>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Transform transform = componentsInChildren[i];
			bones[i] = new BoneEntry(transform, materialMode, interpolate);
			if (interpolate && transform.name.ToLowerInvariant().Contains("head"))
			{
				TagDescendants(transform);
			}
		}
		// Starts at 1 because the root's parent lies outside the rig. FindBone also skips index 0,
		// so direct children of the root get a null parentBone.
		for (int j = 1; j < componentsInChildren.Length; j++)
		{
			BoneEntry entry = bones[j];
			if (!(entry.bone.parent != null))
			{
				continue;
			}
			entry.parentBone = FindBone(entry.bone.parent.name);
			// With a CPlayerDesc marker bone, the scan stops at that bone, and later entries keep
			// a null parentBone.
			if ((bool)playerDesc && playerDesc.m_1stBoneToNotRecord != null)
			{
				if (entry.bone == playerDesc.m_1stBoneToNotRecord)
				{
					firstSkinBoneIndex = j;
					break;
				}
			}
			else if (entry.parentBone == null && firstSkinBoneIndex < 0 && entry.bone.GetComponent<SkinnedMeshRenderer>() != null)
			{
				// Reached for an entry without a parent entry that has a SkinnedMeshRenderer; the
				// first such entry is skipped and the second becomes the boundary.
				if (flag)
				{
					flag = false;
				}
				else
				{
					firstSkinBoneIndex = j;
					break;
				}
			}
		}
		if (firstSkinBoneIndex == -1 && warnIfMissing)
		{
			Debug.LogWarningFormat("1stSkinMesh not found for Player with Model {0}", modelName);
		}
	}

	internal void RecordPose()
	{
		CaptureTarget();
		// Needs entries built with interpolate true; otherwise interpolation is null.
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.RecordState(entry.bone);
		}
	}

	internal void TagDescendants(Transform parent)
	{
		// The recursion tags the whole subtree but not the given transform itself.
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			TagDescendants(child);
			child.tag = UnanimatedTag;
		}
	}

	/// <summary>
	/// Applies tags set after Setup, which the BoneEntry constructor could not see.
	/// </summary>
	internal void DisableUnanimatedBones()
	{
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			if (entry.bone.tag == UnanimatedTag)
			{
				entry.interpolation.isActive = false;
			}
		}
	}

	internal void CaptureStartA()
	{
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.CaptureStart(entry.bone);
		}
	}

	internal void CaptureStartB()
	{
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.CaptureEnd(entry.bone);
		}
	}

	internal void RestoreEndB()
	{
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.RestoreEnd(entry.bone);
		}
	}

	internal void ShiftPoses()
	{
		CopyTargetToStart();
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			bones[i].interpolation.ShiftToCurrent();
		}
	}

	internal void AdvanceAndRecord()
	{
		Advance();
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.Advance(entry.bone);
		}
	}

	internal bool InterpolatePose(float t, float speed = 1f)
	{
		// When the base step reports false, no bone is touched and false is returned.
		if (Interpolate(t, speed))
		{
			for (int i = 1; i < firstSkinBoneIndex; i++)
			{
				BoneEntry entry = bones[i];
				entry.interpolation.Interpolate(entry.bone, t);
			}
			return true;
		}
		return false;
	}

	internal void BlendUnanimated(float t)
	{
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			BoneEntry entry = bones[i];
			entry.interpolation.BlendToCurrent(entry.bone, t);
		}
	}

	/// <summary>
	/// Case-insensitive; the first match from index 1 wins, so duplicate names resolve to the
	/// earliest in hierarchy order and the root is never returned.
	/// </summary>
	internal BoneEntry FindBone(string name, bool warn = false)
	{
		for (int i = 1; i < bones.Length; i++)
		{
			BoneEntry entry = bones[i];
			if (string.Equals(entry.bone.name, name, StringComparison.OrdinalIgnoreCase))
			{
				return entry;
			}
		}
		if (warn)
		{
			Debug.LogWarningFormat("Warning: Can't find bone '{0}'", name);
		}
		return null;
	}

	/// <summary>
	/// Same search as FindBone, returning -1 when nothing matches.
	/// </summary>
	internal int FindBoneIndex(string name)
	{
		for (int i = 1; i < bones.Length; i++)
		{
			if (string.Equals(bones[i].bone.name, name, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	internal void SetBonesActive(string name, bool active, bool matchAll = false)
	{
		for (int i = 1; i < bones.Length; i++)
		{
			Transform bone = bones[i].bone;
			// With matchAll, every bone for which ConfigStore.eci(bone name, name, 0) is true is
			// switched; without it, only the first case-insensitive exact match is switched and
			// the loop stops.
			if ((!matchAll || !ConfigStore.eci(bone.name, name, 0)) && (matchAll || !string.Equals(bone.name, name, StringComparison.OrdinalIgnoreCase)))
			{
				continue;
			}
			bone.gameObject.SetActive(active);
			if (!matchAll)
			{
				break;
			}
		}
	}

	internal void SetBoneScale(string name, float scale, bool multiply)
	{
		BoneEntry entry = FindBone(name);
		if (entry != null)
		{
			// Multiplying compounds, so two calls with 2 give 4. Nothing changes on screen until
			// ApplyBoneScales runs, and an unknown name is ignored.
			if (multiply)
			{
				entry.scaleMultiplier *= scale;
			}
			else
			{
				entry.scaleMultiplier = scale;
			}
		}
	}

	internal static float GetBoneScale(BoneEntry entry)
	{
		return entry.scaleMultiplier;
	}

	internal void ApplyBoneScales()
	{
		// Covers only bones below firstSkinBoneIndex, the range in which Setup assigned
		// parentBone.
		for (int i = 1; i < firstSkinBoneIndex; i++)
		{
			bones[i].ApplyScale();
		}
	}

	internal void SetLayerByName(string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		SetLayer(layer);
	}

	internal void SetLayer(int layer)
	{
		// Starts at 0, so the root takes the layer too.
		for (int i = 0; i < bones.Length; i++)
		{
			bones[i].bone.gameObject.layer = layer;
		}
	}

	internal void ReserveName(string name)
	{
	}

	internal void SetProbeUsage(UnityEngine.Rendering.LightProbeUsage lightProbeUsage, UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage)
	{
		for (int i = 0; i < bones.Length; i++)
		{
			Renderer component = bones[i].bone.GetComponent<Renderer>();
			if (component != null)
			{
				component.lightProbeUsage = lightProbeUsage;
				component.reflectionProbeUsage = reflectionProbeUsage;
			}
		}
	}
}
