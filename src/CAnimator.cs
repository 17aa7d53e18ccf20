/*
 * Wraps the Unity Animator on a root object and records the current kind, the previous kind and
 * when a change began. Every call into the Animator is skipped while the root is inactive, but the
 * kind bookkeeping still updates, so the recorded kind keeps following requests.
 */
using UnityEngine;

internal class CAnimator
{
	internal Animator AnimatorComponent;

	internal Fixed LastUpdateTime;

	internal Fixed TransitionStart;

	internal AnimId CurrentKind = AnimId.bhx;

	internal AnimId PreviousKind = AnimId.bhx;

	internal GameObject Root;

	internal CAnimator(GameObject root)
	{
		Set(root);
	}

	internal void Set(GameObject root)
	{
		Root = root;
		AnimatorComponent = root.GetComponent<Animator>();
		// Layer 0 must be named "Base".
		CAssert.Check(AnimatorComponent != null && AnimatorComponent.GetLayerName(0) == "Base");
	}

	internal void PlayFixed(AnimId kind, float time = 0f, int layer = 0)
	{
		// A hard play forgets the previous kind.
		PreviousKind = AnimId.bhx;
		CurrentKind = kind;
		LastUpdateTime = CGameTe.MatchTimer;
		if (Root.activeSelf)
		{
			// This kind is played by the state name "T-Pose" instead of through AnimHashes.
			if (kind == AnimId.bkz)
			{
				AnimatorComponent.PlayInFixedTime("T-Pose", layer, time);
			}
			else
			{
				AnimatorComponent.PlayInFixedTime(PlayerController.AnimHashes[(int)kind], layer, time);
			}
		}
	}

	internal void Update(float deltaTime = 0f)
	{
		if (Root.activeSelf)
		{
			AnimatorComponent.Update(deltaTime);
		}
	}

	internal void PlayNow(AnimId kind, float normalizedTime = 0f, int layer = 0)
	{
		CurrentKind = kind;
		if (Root.activeSelf)
		{
			AnimatorComponent.Play(PlayerController.AnimHashes[(int)kind], layer, normalizedTime);
		}
	}

	internal void Play(AnimId kind, float time = 0f, bool crossFade = true, int layer = 0, float maxFade = 9999f)
	{
		if (!crossFade)
		{
			PlayFixed(kind, time, layer);
			return;
		}
		LastUpdateTime = CGameTe.MatchTimer;
		bool longFade;
		// Only a change of kind records PreviousKind and TransitionStart. Replaying the same kind
		// uses the long 0.15 s fade only when starting at time 0.001 or less, and otherwise 0.075
		// s; both are capped by maxFade.
		if (kind != CurrentKind)
		{
			PreviousKind = CurrentKind;
			TransitionStart = CGameTe.MainCourt.GetSwingOffset();
			CurrentKind = kind;
			longFade = true;
		}
		else
		{
			longFade = time <= 0.001f;
		}
		if (Root.activeSelf)
		{
			float value = Mathf.Min(maxFade, longFade ? 0.15f : 0.075f);
			AnimatorComponent.CrossFadeInFixedTime(PlayerController.AnimHashes[(int)kind], value, layer, time);
		}
	}

	internal void CrossFadeTo(CAnim3D[] anims, AnimId kind, float normalizedTime = 0f, AnimId baseKind = AnimId.bjy, bool crossFade = true, int layer = 0)
	{
		// Slot 0 of anims belongs to baseKind, so kind must lie at or after it.
		float clipLength = anims[(int)(kind - baseKind)].ClipLength;
		if (!crossFade)
		{
			PlayNow(kind, normalizedTime, layer);
			return;
		}
		bool longFade;
		if (kind != CurrentKind)
		{
			PreviousKind = CurrentKind;
			TransitionStart = CGameTe.MainCourt.GetSwingOffset();
			CurrentKind = kind;
			longFade = true;
		}
		else
		{
			longFade = normalizedTime * clipLength <= 0.001f;
		}
		if (Root.activeSelf)
		{
			// Fade times are divided by the clip length because CrossFade works in normalized
			// time. For a 1.5 s clip, 0.15 s becomes 0.1.
			AnimatorComponent.CrossFade(PlayerController.AnimHashes[(int)kind], (longFade ? 0.15f : 0.075f) / clipLength, layer, normalizedTime);
		}
	}

	internal float GetNormalizedTime(bool normalized = false)
	{
		return GetStateTime(CurrentKind, normalized);
	}

	internal float GetStateTime(AnimId kind, bool normalized = false)
	{
		if (!Root.activeSelf || (int)kind < 0)
		{
			return 0f;
		}
		// During a transition the next state is preferred. If its hash does not belong to kind,
		// the current state is checked instead.
		AnimatorStateInfo animatorStateInfo = ((!AnimatorComponent.IsInTransition(0)) ? AnimatorComponent.GetCurrentAnimatorStateInfo(0) : AnimatorComponent.GetNextAnimatorStateInfo(0));
		if (animatorStateInfo.fullPathHash != PlayerController.BaseLegHashes[0][(int)kind])
		{
			animatorStateInfo = AnimatorComponent.GetCurrentAnimatorStateInfo(0);
		}
		if (animatorStateInfo.fullPathHash == PlayerController.BaseLegHashes[0][(int)kind])
		{
			if (normalized)
			{
				return animatorStateInfo.normalizedTime;
			}
			// Converts to seconds by multiplying normalized time by length, speed and speed
			// multiplier.
			return animatorStateInfo.normalizedTime * animatorStateInfo.length * animatorStateInfo.speed * animatorStateInfo.speedMultiplier;
		}
		// -1 means neither state is kind, while 0 is returned for an inactive root or a negative
		// kind.
		return -1f;
	}

	internal bool IsTransitioning()
	{
		return AnimatorComponent.IsInTransition(0);
	}

	internal void SetSpeed(float value, AnimId kind = AnimId.bhx)
	{
		if (Root.activeSelf)
		{
			// bhx selects the shared speed parameter, and any other kind selects its own.
			AnimatorComponent.SetFloat((kind != AnimId.bhx) ? PlayerController.SpeedHashes[(int)kind] : PlayerController.SpeedParamHash, value);
		}
	}

	internal void SetBlend(float value)
	{
		if (Root.activeSelf)
		{
			AnimatorComponent.SetFloat(PlayerController.HeightParamHash, value);
		}
	}
}
