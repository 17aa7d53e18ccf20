/*
 * Overlays a second animated copy of a player's skeleton onto that player. The constructor spawns
 * the model and gives its animator an override controller. Bind must run before UpdateLayer: it
 * pairs each overlay bone with the player bone of the same name and picks out the entries matching
 * the player's AnimContext, PalmBone and PartnerChest. Each UpdateLayer call advances the fade
 * state and blends overlay rotations into the player by blendWeight. It then puts the upper arm
 * and clavicle back, eases the palm, copies the racket position and blends the root position.
 */
using UnityEngine;

internal class CSkinMeshLayer : SkinMeshRig
{
	internal enum LayerState
	{
		Idle = 0,
		FadingIn = 1,
		Held = 2,
		FadingOut = 3
	}

	internal readonly CAnimator animator;

	internal readonly AnimatorOverrideController overrideController;

	internal readonly string layerName;

	internal BoneEntry[] baseBones;

	internal PlayerController sourceLayer;

	internal BoneEntry racketBone;

	internal BoneEntry handBone;

	internal BoneEntry otherBone;

	internal LayerState currentState;

	internal float blendWeight;

	internal float swingScale;

	internal CSkinMeshLayer(string modelName, CObject3D.MaterialMode materialMode = CObject3D.MaterialMode.None)
	{
		Setup(modelName, materialMode);
		layerName = modelName;
		animator = new CAnimator(Instance);
		// The override controller wraps the model's own controller and then replaces it, so clips
		// can be swapped through overrideController while the state machine stays the same.
		overrideController = new AnimatorOverrideController(animator.AnimatorComponent.runtimeAnimatorController);
		animator.AnimatorComponent.runtimeAnimatorController = overrideController;
		ResetLayer();
	}

	internal void ResetLayer()
	{
		blendWeight = 0f;
		currentState = LayerState.Idle;
		animator.CurrentKind = (animator.PreviousKind = (AnimId)(-1));
		swingScale = 1f;
	}

	internal void Bind(PlayerController player)
	{
		if (baseBones == null)
		{
			baseBones = new BoneEntry[bones.Length];
		}
		Instance.name = player.Instance.name + "." + layerName;
		sourceLayer = player;
		racketBone = (handBone = null);
		animator.AnimatorComponent.avatar = player.Animator.AnimatorComponent.avatar;
		for (int i = 0; i < bones.Length; i++)
		{
			BoneEntry entry = bones[i];
			string name = entry.bone.name;
			baseBones[i] = null;
			// Index 0 is the instance's own transform, renamed just above, so it can't be found by
			// name and is paired with the player's root by position instead.
			if (i == 0)
			{
				BoneEntry rootEntry = player.bones[0];
				baseBones[i] = rootEntry;
				entry.bone.localScale = rootEntry.bone.localScale;
			}
			else
			{
				// Case-sensitive exact match; the first player bone with that name wins, and its
				// scale is copied so the overlay has the player's proportions.
				for (int j = 0; j < player.bones.Length; j++)
				{
					BoneEntry candidate = player.bones[j];
					if (candidate.bone.name == name)
					{
						baseBones[i] = candidate;
						entry.bone.localScale = candidate.bone.localScale;
						break;
					}
				}
			}
			if (baseBones[i] == player.AnimContext)
			{
				racketBone = entry;
			}
			else if (baseBones[i] == player.PalmBone)
			{
				handBone = entry;
			}
			else if (baseBones[i] == player.PartnerChest)
			{
				otherBone = entry;
			}
			// Unmatched entries stay null and are skipped by the blend loop in UpdateLayer.
			if (baseBones[i] == null)
			{
				Debug.LogWarningFormat("CSkinMeshLayer : Can't fint base bone for {0}-{1}\n", Instance.name, name);
			}
		}
		if (racketBone == null)
		{
			Debug.LogWarningFormat("Can't find Racket Bone in {0}", layerName);
		}
	}

	internal void SetState(LayerState state)
	{
		currentState = state;
	}

	internal void UpdateLayer(bool skipPose = false)
	{
		switch (currentState)
		{
		case LayerState.Idle:
			return;
		case LayerState.FadingIn:
			// Rising by deltaTime/0.075 per frame, the fade takes 0.075 seconds: at 60 fps each
			// frame adds about 0.22, so Held comes on the fifth frame.
			blendWeight += Time.deltaTime / 0.075f;
			if (blendWeight >= 1f)
			{
				blendWeight = 1f;
				currentState = LayerState.Held;
			}
			break;
		case LayerState.FadingOut:
			blendWeight -= Time.deltaTime / 0.075f;
			if (blendWeight <= 0f)
			{
				ResetLayer();
				return;
			}
			break;
		}
		if (skipPose)
		{
			return;
		}
		// The upper arm and clavicle world transforms and the palm's local rotation are saved
		// before the loop overwrites bones; the arm ones are put back after it and the palm is
		// re-blended from its saved value.
		Vector3 position = sourceLayer.UpperArmBone.bone.position;
		Vector3 position2 = sourceLayer.ClavicleBone.bone.position;
		Quaternion rotation = sourceLayer.UpperArmBone.bone.rotation;
		Quaternion rotation2 = sourceLayer.ClavicleBone.bone.rotation;
		Quaternion localRotation = sourceLayer.PalmBone.bone.localRotation;
		for (int i = 1; i < bones.Length; i++)
		{
			BoneEntry baseBone = baseBones[i];
			if (baseBone != null)
			{
				baseBone.bone.localRotation = Quaternion.Lerp(baseBone.bone.localRotation, bones[i].bone.localRotation, blendWeight);
			}
		}
		if (Fixed.ddc(sourceLayer.Heading))
		{
			// Wraps the 12-bit heading into -2048..2047. The swing scale starts shrinking past
			// |1024| and reaches 0.25 at |2048|. Example: heading 1536 gives 0.5, so a scale of
			// 0.625 times MomentumScale.
			int num = sourceLayer.Heading.dcm() & 0xFFF;
			if (num >= 2048)
			{
				num -= 4096;
			}
			int num2 = Mathf.Abs(num);
			float num3 = Mathf.Min(1f, (float)num2 / 1024f);
			num3 = Mathf.Max(0f, (num3 - 0.5f) * 2f);
			swingScale = Mathf.Lerp(1f, 0.25f, num3) * sourceLayer.MomentumScale;
		}
		// The palm moves at most a quarter of the way toward the overlay hand, scaled further by
		// swingScale; with blendWeight 1 and swingScale 0.625 the weight is about 0.156.
		sourceLayer.PalmBone.bone.localRotation = Quaternion.Lerp(localRotation, handBone.bone.localRotation, blendWeight * swingScale * 0.25f);
		// Each call raises swingScale by four times m_SecondByFrame, capped at 1, so a scale cut
		// by the heading check recovers over later frames.
		swingScale = Mathf.Min(1f, swingScale + GameSettings.m_SecondByFrame * 4f);
		sourceLayer.UpperArmBone.bone.position = position;
		sourceLayer.ClavicleBone.bone.position = position2;
		sourceLayer.UpperArmBone.bone.rotation = rotation;
		sourceLayer.ClavicleBone.bone.rotation = rotation2;
		if (racketBone != null)
		{
			sourceLayer.AnimContext.bone.localPosition = racketBone.bone.localPosition;
		}
		BoneEntry baseRoot = baseBones[1];
		BoneEntry layerRoot = bones[1];
		Vector3 localPosition = baseRoot.bone.localPosition;
		Vector3 localPosition2 = layerRoot.bone.localPosition;
		float value = localPosition2.y;
		// Height follows the overlay only when CurrentKind is at least 59 or the overlay root is higher,
		// so a blend never lowers the player.
		if ((int)sourceLayer.Actor.CurrentKind >= 59 || value > localPosition.y)
		{
			localPosition.y = Mathf.Lerp(localPosition.y, localPosition2.y, blendWeight);
		}
		if (sourceLayer.AnimTimer != -125)
		{
			// The horizontal blend fades as AnimTimer grows: with m_SecondByFrame 1/60 and
			// AnimTimer 5 the factor is 1 − 5/60·6 = 0.5, and from 10 on it is 0.
			float t = blendWeight * Mathf.Clamp01(1f - (float)sourceLayer.AnimTimer * GameSettings.m_SecondByFrame * 6f);
			localPosition.x = Mathf.Lerp(localPosition.x, localPosition2.x, t);
			localPosition.z = Mathf.Lerp(localPosition.z, localPosition2.z, t);
		}
		else
		{
			localPosition.x = Mathf.Lerp(localPosition.x, localPosition2.x, blendWeight);
			localPosition.z = Mathf.Lerp(localPosition.z, localPosition2.z, blendWeight);
		}
		baseRoot.bone.localPosition = localPosition;
	}
}
