/*
 * Layers a procedural reach and lean onto an animated character and feeds the results into a
 * FinalIK full-body solver. UpdateFootIk first decides whether the pass applies to the current
 * animation and ball situation. It then snaps chosen bones to poses blended by
 * FootState.Stiffness, builds a target from the ball position, and bends and turns bone chains
 * toward it. Finally it adds offsets to the left effector, the body effector and a bend
 * constraint, then hands the right effector to ApplyBlendedOffset. Results are cached in FootState
 * so that held frames (isHolding) reuse them instead of recomputing. UpdateToeContacts separately
 * pins toes to a floor height and fades them out on release.
 */
using System;
using UnityEngine;

internal partial class PlayerController : SkinMeshRig {
	/// <summary>
	/// Picks a bone's local position and rotation from the clip's smoothing table. Index 0 is the
	/// base, index 1 the target for negative Stiffness and index 2 for positive. Unflagged clips
	/// use the base only. Stiffness of exactly -1 or 1 copies the extreme entry. Any other value
	/// lerps from the base by its magnitude, so -0.5 lands halfway toward index 1. Stiffness 0
	/// takes the positive branch with t = 0, which yields the base. Values past ±1 extrapolate
	/// because the lerp is unclamped.
	/// </summary>
	internal void ApplyLimbPose(Bone2 bone, CAnim3D anim) {
		CAnim3D.IkSmoothing baseSettings = anim.SmoothSettings[0];
		UnityEngine.Transform boneTransform = GetBone(bone);
		if (!anim.IsFlagged) {
			boneTransform.localPosition = baseSettings.Segments[(int)bone].Position;
			boneTransform.localRotation = baseSettings.Segments[(int)bone].Rotation;
		} else if (FootState.Stiffness < 0f) {
			CAnim3D.IkSmoothing lowSettings = anim.SmoothSettings[1];
			if (FootState.Stiffness == -1f) {
				boneTransform.localPosition = lowSettings.Segments[(int)bone].Position;
				boneTransform.localRotation = lowSettings.Segments[(int)bone].Rotation;
			} else {
				boneTransform.localPosition = UnityEngine.Vector3.LerpUnclamped(baseSettings.Segments[(int)bone].Position, lowSettings.Segments[(int)bone].Position, 0f - FootState.Stiffness);
				boneTransform.localRotation = UnityEngine.Quaternion.LerpUnclamped(baseSettings.Segments[(int)bone].Rotation, lowSettings.Segments[(int)bone].Rotation, 0f - FootState.Stiffness);
			}
		} else {
			CAnim3D.IkSmoothing highSettings = anim.SmoothSettings[2];
			if (FootState.Stiffness == 1f) {
				boneTransform.localPosition = highSettings.Segments[(int)bone].Position;
				boneTransform.localRotation = highSettings.Segments[(int)bone].Rotation;
			} else {
				boneTransform.localPosition = UnityEngine.Vector3.LerpUnclamped(baseSettings.Segments[(int)bone].Position, highSettings.Segments[(int)bone].Position, FootState.Stiffness);
				boneTransform.localRotation = UnityEngine.Quaternion.LerpUnclamped(baseSettings.Segments[(int)bone].Rotation, highSettings.Segments[(int)bone].Rotation, FootState.Stiffness);
			}
		}
	}

	/// <summary>
	/// Position-only form of ApplyLimbPose with the same table selection. UpdateFootIk sets the
	/// rotations of these bones separately, under a different condition.
	/// </summary>
	internal void ApplyLimbPosition(Bone2 bone, CAnim3D anim) {
		if (!anim.IsFlagged) {
			GetBone(bone).localPosition = anim.SmoothSettings[0].Segments[(int)bone].Position;
			return;
		}
		if (FootState.Stiffness < 0f) {
			CAnim3D.IkSmoothing settings = anim.SmoothSettings[1];
			GetBone(bone).localPosition = ((FootState.Stiffness == -1f) ? settings.Segments[(int)bone].Position : UnityEngine.Vector3.LerpUnclamped(anim.SmoothSettings[0].Segments[(int)bone].Position, settings.Segments[(int)bone].Position, 0f - FootState.Stiffness));
		} else {
			CAnim3D.IkSmoothing settings = anim.SmoothSettings[2];
			GetBone(bone).localPosition = ((FootState.Stiffness == 1f) ? settings.Segments[(int)bone].Position : UnityEngine.Vector3.LerpUnclamped(anim.SmoothSettings[0].Segments[(int)bone].Position, settings.Segments[(int)bone].Position, FootState.Stiffness));
		}
	}

	/// <summary>
	/// Rotation-only form of ApplyLimbPose with the same selection. UpdateFootIk skips it on held
	/// frames, so the rotations stay where they were left.
	/// </summary>
	internal void ApplyLimbRotation(Bone2 bone, CAnim3D anim) {
		if (!anim.IsFlagged) {
			GetBone(bone).localRotation = anim.SmoothSettings[0].Segments[(int)bone].Rotation;
			return;
		}
		if (FootState.Stiffness < 0f) {
			CAnim3D.IkSmoothing settings = anim.SmoothSettings[1];
			GetBone(bone).localRotation = ((FootState.Stiffness == -1f) ? settings.Segments[(int)bone].Rotation : UnityEngine.Quaternion.LerpUnclamped(anim.SmoothSettings[0].Segments[(int)bone].Rotation, settings.Segments[(int)bone].Rotation, 0f - FootState.Stiffness));
		} else {
			CAnim3D.IkSmoothing settings = anim.SmoothSettings[2];
			GetBone(bone).localRotation = ((FootState.Stiffness == 1f) ? settings.Segments[(int)bone].Rotation : UnityEngine.Quaternion.LerpUnclamped(anim.SmoothSettings[0].Segments[(int)bone].Rotation, settings.Segments[(int)bone].Rotation, FootState.Stiffness));
		}
	}

	/// <summary>
	/// Weight4 fades the whole reach by how far the new target lies from FootState.Velocity, which
	/// still holds the previous call's clamped target because it is rewritten later in
	/// UpdateFootIk. With scale 1, a distance of 0.25 or less gives 1, 0.725 gives 0.5, and 1.2 or
	/// more gives 0.
	/// </summary>
	internal void UpdateLean(UnityEngine.Vector3 target, float scale) {
		UnityEngine.Vector3 delta = target - FootState.Velocity;
		FootState.Weight4 = 1f - UnityEngine.Mathf.Clamp01((delta.magnitude - 0.25f * scale) / (0.95000005f * scale));
	}

	internal bool UpdateFootIk() {
		// currentAnim stays as played for reading clip curves, while anim may be remapped by
		// NormalizeMode further down.
		AnimId currentAnim = GetCurrentAnim();
		AnimId anim = currentAnim;
		bool isNeutral = anim == AnimId.bmv;
		if (!isNeutral) {
			// These animations switch the pass off. Reset5 clears FootState and false tells the
			// caller nothing was applied.
			if (Mode == 0 || anim == AnimId.bhx || (int)anim >= HalfRange || anim == AnimId.bkc) {
				FootState.Reset5();
				return false;
			}
		} else {
			// Clearing IsLooping for bmv keeps isHolding false, so the neutral pose is always
			// rebuilt.
			FootState.IsLooping = false;
		}
		BallPhysics ball = Court.Ball2;
		// When AnimTimer equals NoCooldown and the ball conditions hold, the pass aborts if the
		// stored Revision from the last call lies outside -3..3.
		if (AnimTimer == NoCooldown && ball.HeightLimitA == Physics && (Fixed.ddx(ball.CourtMode * Physics, Fixed.ddj(PosY * Physics, Fixed.deh(40, Scale2))) || (!FootState.IsLooping && Fixed.ddw(ball.CourtMode * Physics, Fixed.ddi(PosY * Physics, Fixed.deh(BodyRadius, Scale2)))))) {
			int revision = FootState.Revision;
			int maxRevision = 3;
			if (revision < -maxRevision || revision > maxRevision) {
				FootState.Reset5();
				return false;
			}
		}
		// A second abort: when Revision equals NoCooldown and AnimTimer is above -6, any timer
		// below 6, or a reversed state, resets and bails. For example, AnimTimer 3 aborts while 10
		// continues.
		if (FootState.Revision == NoCooldown && Fixed.ded(Fixed.ddj(ball.CourtMode, ball.TrailSamples[0].Pos.y) * Physics, 0) && AnimTimer > -6) {
			int timer = AnimTimer;
			int minTimer = 6;
			if (timer < minTimer || FootState.IsReversed) {
				FootState.Reset5();
				return false;
			}
		}
		if (!isNeutral) {
			anim = NormalizeMode(anim);
		}
		bool isSideShot = anim == AnimId.bkd || anim == AnimId.ble;
		bool isLowShot = anim == AnimId.bka || anim == AnimId.bkb;
		CAnim3D currentClip = Animations[(int)currentAnim];
		CAnim3D targetClip = Animations[(int)anim];
		// A clip without a smoothing table cannot be posed. Returning here leaves FootState
		// untouched, unlike the resets above.
		if (targetClip.SmoothSettings == null) {
			return false;
		}
		// The checks near the top read this value on the next call.
		FootState.Revision = AnimTimer;
		// On first activation AnimStateCurrent is set to bhx, which anim can never be here, so the
		// pose block below is forced to run.
		if (!FootState.IsActive) {
			FootState.IsActive = true;
			FootState.IsLooping = false;
			AnimStateCurrent = AnimId.bhx;
		}
		// The pose and position set runs only when the normalized animation changes or Stiffness
		// drifts from the last applied value, which is cached in Friction. Otherwise these bones
		// keep their earlier values.
		if (anim != AnimStateCurrent || !UnityEngine.Mathf.Approximately(FootState.Stiffness, FootState.Friction)) {
			AnimStateCurrent = anim;
			FootState.Friction = FootState.Stiffness;
			ApplyLimbPose(Bone2.Kind4, targetClip);
			ApplyLimbPosition(Bone2.Kind1, targetClip);
			ApplyLimbPosition(Bone2.Kind2, targetClip);
			ApplyLimbPosition(Bone2.Kind3, targetClip);
			ApplyLimbPosition(Bone2.Kind5, targetClip);
			ApplyLimbPose(Bone2.Kind6, targetClip);
			ApplyLimbPosition(Bone2.Kind7, targetClip);
		}
		// Holding means the timer has run out while the previous call marked a loop. Held frames
		// reuse the cached target, damping and Scale instead of sampling again.
		bool isHolding = AnimTimer <= 0 && FootState.IsLooping;
		if (!isHolding) {
			ApplyLimbPose(Bone2.Kind0, targetClip);
			ApplyLimbRotation(Bone2.Kind1, targetClip);
			ApplyLimbRotation(Bone2.Kind2, targetClip);
			ApplyLimbRotation(Bone2.Kind3, targetClip);
			ApplyLimbRotation(Bone2.Kind5, targetClip);
		}
		// The neutral animation only gets its pose and head offset, not the reach and body
		// offsets.
		if (isNeutral) {
			ApplyHeadOffset();
			return true;
		}
		// While the replay system is recording, this slot's snapshot replaces the live ball and
		// position queries below.
		ReplayRecorder.StateSnapshot snapshot = CGameTe.ReplaySystem.StateEntries[CourtSlot];
		bool isIdle;
		if (!isHolding) {
			isIdle = (AnimTimer == NoCooldown || AnimTimer <= 0);
			if (!isIdle) {
				// Pitch holds the predicted contact time, elapsed seconds plus the remaining
				// frames. For example, AnimTimer 4 with 1/60 s per frame adds about 0.067 s.
				FootState.Pitch = Court.ElapsedSeconds + UnityEngine.Mathf.Max(0, AnimTimer) * GameSettings.m_SecondByFrame;
				if (ball.BallState != BallPhysics.BallState2.Bounced) {
					// After a bounce the previous prediction is kept and no new one is taken.
					FootState.Position = CObject3D.ToUnityVector(CGameTe.ReplaySystem.IsRecording ? snapshot.PosA : ball.GetStep(AnimTimer, true, true).Pos);
				}
			} else if (ball.BallState != BallPhysics.BallState2.Bounced && ball.StepOffsetCounter < 2) {
				FootState.Position = CObject3D.ToUnityVector(ball.State);
				FootState.Pitch = Court.ElapsedSeconds;
			}
		} else {
			isIdle = false;
		}
		// baseBlend keeps this first weight because blend is reassigned several times further
		// down.
		float blend = ComputeBlendWeight(0.1f, 1f, false, -1f);
		float turnBlend = ComputeBlendWeight(0.1f, 1f, false, currentClip.GetIkParam(CurveKind.End, isHolding));
		float baseBlend = blend;
		UnityEngine.Transform pelvis = SelectDefaultAction().bone;
		// The partner-driven adjustments run only while the skin layer's animator is active and
		// IsHandRight is false. The head's world rotation is saved so the chain rotation below
		// does not move it.
		if (SkinLayer.animator.CurrentKind != AnimId.bhx && !IsHandRight) {
			UnityEngine.Quaternion headRotation = GetBone(Bone2.Kind5).rotation;
			if (!isHolding) {
				UnityEngine.Vector3 handPosition = HandBone.bone.position;
				// Kind0 is placed between a rest point (FootState.Offset in the hand's parent
				// space) and the real hand. handBlend = max(0, (blend - 0.75) * 4) maps blend 0.75
				// to 0, 0.875 to 0.5 and 1 to 1.
				if (SkinLayer.swingScale < 1f) {
					UnityEngine.Vector3 restPosition = HandBone.parentBone.bone.TransformPoint(FootState.Offset);
					float handBlend = UnityEngine.Mathf.Max(0f, (blend - 0.75f) * 4f);
					restPosition = UnityEngine.Vector3.Lerp(restPosition, handPosition, handBlend);
					GetBone(Bone2.Kind0).localPosition = Transform.InverseTransformPoint(restPosition);
					UnityEngine.Quaternion handRotation = UnityEngine.Quaternion.Lerp(Transform.rotation * FootState.Rotation, HandBone.bone.rotation, handBlend);
					GetBone(Bone2.Kind0).localRotation = UnityEngine.Quaternion.Inverse(Transform.rotation) * handRotation;
				}
				else {
					GetBone(Bone2.Kind0).localPosition = Transform.InverseTransformPoint(handPosition);
					GetBone(Bone2.Kind0).localRotation = UnityEngine.Quaternion.Inverse(Transform.rotation) * HandBone.bone.rotation;
				}
			}
			// Feet are spread only when both animators play the same kind.
			if (Animator.CurrentKind == SkinLayer.animator.CurrentKind) {
				PushFeetAwayFromPartner();
			}
			RotateChainTowardPartner(isHolding);
			if (!isHolding) {
				// Restoring the saved world rotation undoes any rotation the chain step left on
				// Kind5.
				GetBone(Bone2.Kind5).rotation = headRotation;
			}
		}
		RootMotion.FinalIK.IKEffector effector = GetLeftEffector();
		float scale = Scale2.dde();
		// Negated heading in degrees, used for the yaw turn below and the forward clamp further
		// on.
		float heading = Heading.dde() * -0.087890625f;
		UnityEngine.Vector3 rootPosition = Transform.position;
		UnityEngine.Vector3 target = UnityEngine.Vector3.zero;
		if (ball.BallState == BallPhysics.BallState2.Bounced) {
			// Min caps the timer at 1 once the ball has bounced.
			FootState.Timer = UnityEngine.Mathf.Min(1f, FootState.Timer + 0.25f / GameSettings.m_SecondByFrame);
		}
		if (!isHolding) {
			target = FootState.Position;
			// Recording takes bounds and Roll from the snapshot, while live play computes offsets
			// without the recording flag and derives Roll from CursorPose.
			if (CGameTe.ReplaySystem.IsRecording) {
				if (!isIdle) {
					ForwardBound = snapshot.PosC;
					BackwardBound = snapshot.PosD;
					ComputeOffsets(Heading, out FootState.Turn, out FootState.Lean, true, AnimId.bkz, Side.None);
				}
				FootState.Roll = UnityEngine.Mathf.Sqrt((float)snapshot.Extra);
			} else {
				if (!isIdle) {
					ComputeOffsets(Heading, out FootState.Turn, out FootState.Lean, false, AnimId.bkz, Side.None);
				}
				FootState.Roll = FixedFactory.dff(ref CursorPose).magnitude;
			}
			// A non-negative Gravity.y shifts the target by Gravity relative to Anchor2.
			// Otherwise, when more than two timer frames remain, the target is shifted by a
			// GetPosition result relative to Anchor2, or by snapshot.PosB when recording.
			if (FootState.Gravity.y >= 0f) {
				target -= FootState.Gravity - CObject3D.ToUnityVector(Anchor2);
			} else if (AnimTimer > 2) {
				FixedVector position;
				if (CGameTe.ReplaySystem.IsRecording) {
					position = snapshot.PosB;
				} else {
					GetPosition(out position, Fixed.deh(AnimTimer - 1, CGameTe.FrameTimeMs), false);
				}
				target -= CObject3D.ToUnityVector(FixedVector.cqz(position, Anchor2));
			}
			// When none of these holds, Weight4 keeps its value from an earlier call.
			if (AnimTimer >= 0 || (ball.BallState != BallPhysics.BallState2.Bounced && ball.StepOffsetCounter < 2) || Mode == AnimState2.ery) {
				UpdateLean(target, scale);
			}
			// The slide bends spine and chest bones first, so the Kind7 positions read below come
			// from the bent pose.
			ApplyFootSlide(isHolding, target, scale);
			UnityEngine.Quaternion turn = UnityEngine.Quaternion.Euler(0f, -heading, 0f);
			// The yaw is applied to Kind5 scaled by turnBlend (identity at 0), and the pelvis is
			// eased toward Kind5's new rotation by the same weight.
			GetBone(Bone2.Kind5).rotation = UnityEngine.Quaternion.Lerp(UnityEngine.Quaternion.identity, turn, turnBlend) * GetBone(Bone2.Kind5).rotation;
			pelvis.rotation = UnityEngine.Quaternion.Lerp(pelvis.rotation, GetBone(Bone2.Kind5).rotation, turnBlend);
			FootState.Scale = FootState.Position - GetBone(Bone2.Kind7).position;
			// For side shots the pelvis chain tilts about the right axis by 0.75 of the angle
			// (radians to degrees) between the horizontal miss and the reach length. Damping is
			// stored so held frames can reapply the same tilt.
			if (isSideShot) {
				UnityEngine.Vector3 reach = GetBone(Bone2.Kind7).position - GetBone(Bone2.Kind5).position;
				reach.z = 0f;
				FootState.Damping = 0.75f * UnityEngine.Mathf.Atan2(FootState.Scale.x, reach.magnitude) * 57.295776f;
				RotateBones(pelvis, FootState.Damping, turnBlend, UnityEngine.Vector3.right);
			} else if (FootState.Scale.y > 0f || FootState.Scale.y < -0.4f * scale) {
				UnityEngine.Vector3 reach = GetBone(Bone2.Kind7).position - GetBone(Bone2.Kind5).position;
				reach.y = 0f;
				float pitch = UnityEngine.Mathf.Atan2((!(FootState.Scale.y > 0f)) ? (FootState.Scale.y - (-0.4f * scale)) : FootState.Scale.y, reach.magnitude) * 57.295776f;
				FootState.Damping = ((FootState.Scale.y > 0f || pitch > -25f) ? (pitch * 0.75f) : (-18.75f + pitch - -25f));
				RotateBones(pelvis, FootState.Damping, turnBlend, UnityEngine.Vector3.up);
			} else {
				FootState.Damping = 0f;
			}
			// Velocity becomes the clamped target: y at least 0.2 and z within [root.z -
			// 0.4*scale, root.z + 0.5*scale].
			FootState.Velocity.x = target.x;
			FootState.Velocity.y = UnityEngine.Mathf.Max(0.2f, target.y);
			FootState.Velocity.z = UnityEngine.Mathf.Clamp(target.z, rootPosition.z - 0.4f * scale, rootPosition.z + 0.5f * scale);
			// Outside side shots, x is pushed to at least 0.6*scale from the body on its own side.
			// With scale 1 and root x at 0, a target of 0.2 becomes 0.6 and -0.1 becomes -0.6. A
			// target exactly at the root goes to the negative side.
			if (!isSideShot) {
				float minGap = 0.6f * scale;
				float gap = FootState.Velocity.x - Transform.position.x;
				if (FootState.Velocity.x > Transform.position.x) {
					if (gap < minGap) {
						FootState.Velocity.x += minGap - gap;
					}
				} else if (gap > 0f - minGap) {
					FootState.Velocity.x += 0f - minGap - gap;
				}
			}
			// This bound from PosX and the Lean/Turn limits runs after the minimum gap, so it wins
			// when the two conflict.
			if (FootState.Velocity.x > Transform.position.x) {
				FootState.Velocity.x = UnityEngine.Mathf.Min((Fixed.ddi(PosX, FootState.Lean).dde() - 17f) * 0.01f, FootState.Velocity.x);
			} else {
				FootState.Velocity.x = UnityEngine.Mathf.Max((Fixed.ddj(PosX, FootState.Turn).dde() + 17f) * 0.01f, FootState.Velocity.x);
			}
			// Scale is recomputed against the clamped target. The offset and body code below and
			// ComputeTargetOffset all read this vector.
			FootState.Scale = FootState.Velocity - GetBone(Bone2.Kind7).position;
			FootState.Yaw = UnityEngine.Mathf.Abs(FootState.Velocity.x - Transform.position.x);
			// When a loop starts, the root and the swap bone positions are snapshotted. Held
			// frames use them in ApplyFootSlide and in ComputeTargetOffset's drift.
			if (AnimTimer == NoCooldown || (FootState.IsReversed && AnimTimer <= 0)) {
				FootState.IsLooping = true;
				FootState.Acceleration = rootPosition;
				FootState.Heading = SelectSwapAction().bone.position;
			} else {
				FootState.IsLooping = false;
			}
		} else {
			// On held frames the cached Position, Damping and Scale are reapplied, and
			// ApplyFootSlide uses its stored drop.
			target = FootState.Position;
			ApplyFootSlide(isHolding, target, scale);
			if (FootState.Damping != 0f) {
				if (isSideShot) {
					RotateBones(pelvis, FootState.Damping, turnBlend, UnityEngine.Vector3.right);
				} else if (FootState.Scale.y > 0f || FootState.Scale.y < -0.4f * scale) {
					RotateBones(pelvis, FootState.Damping, turnBlend, UnityEngine.Vector3.up);
				}
			}
		}
		float angle = 0f;
		UnityEngine.Vector3 offset;
		UnityEngine.Vector3 bodyWeights;
		// Clips with a non-zero IkMethod just weight Scale per axis by their curves: x and z by
		// the middle curve, y by the start curve.
		if (currentClip.IkMethod != 0) {
			offset = FootState.Scale;
			blend = ComputeBlendWeight(0.1f, 1f, false, currentClip.GetIkParam(CurveKind.Middle, isHolding));
			float heightBlend = ComputeBlendWeight(0.1f, 1f, false, currentClip.GetIkParam(CurveKind.Start, isHolding));
			bodyWeights = new UnityEngine.Vector3(blend, heightBlend, blend);
			offset = UnityEngine.Vector3.Scale(offset, bodyWeights);
		} else {
			UnityEngine.Vector3 delta = FootState.Scale;
			if (IsShotAllowed(anim)) {
				// The forward reach is capped at maxDelta, which stays at 0.4*scale up to
				// |heading| 90 and rises to 1.5 at 180 because Lerp clamps its t. The comparison
				// is made after multiplying by Physics.
				float maxDelta = UnityEngine.Mathf.Lerp(0.4f * scale, 1.5f, (UnityEngine.Mathf.Abs(heading) - 90f) / 90f);
				if (delta.z * +Physics > maxDelta) {
					delta.z = maxDelta * +Physics;
				}
			}
			UnityEngine.Vector3 headOffset = GetBone(Bone2.Kind5).position - rootPosition;
			UnityEngine.Vector3 headTarget = headOffset + delta;
			headTarget.y = (headOffset.y = 0f);
			float minBlend = 0.15f;
			blend = ComputeBlendWeight(minBlend, 1f, true, currentClip.GetIkParam(CurveKind.Middle, isHolding));
			// The angle is the signed horizontal turn from the head offset to the head target,
			// converted to radians and faded by blend and Weight4.
			angle = FixedMath.dck(headOffset, headTarget, UnityEngine.Vector3.up) * blend * FootState.Weight4 * ((float)Math.PI / 180f);
			UnityEngine.Vector3 rotated = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 effectorOffset = effector.bone.position - rootPosition;
			float reachBlend = isHolding ? ComputeBlendWeight(0.1f, 1f, true, -1f) : ComputeBlendWeight(minBlend, 1.5f, true, -1f);
			float minX = UnityEngine.Mathf.Max(0.1f, UnityEngine.Mathf.Abs(headOffset.x));
			// radialScale compares the target distance with a reference that moves from the larger
			// of the effector and head distances toward the head distance as reachBlend*Weight4
			// rises. lateralScale does the same on x with a floor of 0.1 to avoid tiny divisors.
			// Depth takes the smaller ratio, and a smaller radial ratio pulls lateral toward their
			// mean. For example, radial 0.8 and lateral 1.2 give depth 0.8 and lateral 1.0.
			float radialScale = UnityEngine.Mathf.Sqrt(headTarget.sqrMagnitude / UnityEngine.Mathf.Lerp(UnityEngine.Mathf.Max(effectorOffset.sqrMagnitude, headOffset.sqrMagnitude), headOffset.sqrMagnitude, reachBlend * FootState.Weight4));
			float lateralScale = UnityEngine.Mathf.Abs(headTarget.x) / UnityEngine.Mathf.Lerp(UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(effectorOffset.x), minX), minX, reachBlend * FootState.Weight4);
			float depthScale = UnityEngine.Mathf.Min(radialScale, lateralScale);
			if (radialScale < lateralScale) {
				lateralScale = (radialScale + lateralScale) * 0.5f;
			}
			// Rotates the effector's offset about the vertical axis by angle, then stretches x and
			// z toward their scales by blend.
			rotated.x = UnityEngine.Mathf.Cos(angle) * effectorOffset.x + UnityEngine.Mathf.Sin(angle) * effectorOffset.z;
			rotated.z = (0f - UnityEngine.Mathf.Sin(angle)) * effectorOffset.x + UnityEngine.Mathf.Cos(angle) * effectorOffset.z;
			rotated.x *= UnityEngine.Mathf.Lerp(1f, lateralScale, blend);
			rotated.z *= UnityEngine.Mathf.Lerp(1f, depthScale, blend);
			// When holding, half of any forward overshoot past the head target is pulled back.
			if (isHolding) {
				UnityEngine.Vector3 forward = Transform.forward;
				float overshoot = UnityEngine.Vector3.Dot(forward, rotated - headTarget);
				overshoot *= reachBlend;
				if (overshoot > 0f) {
					rotated -= forward * overshoot * 0.5f;
				}
			}
			// Low shots allow a smaller minimum vertical blend, 0.25 instead of 0.5.
			minBlend = (isLowShot ? 0.25f : 0.5f);
			blend = ComputeBlendWeight(minBlend, 1f, true, currentClip.GetIkParam(CurveKind.Start, isHolding));
			rotated.y = effectorOffset.y + FootState.Scale.y * blend;
			offset = rotated - effectorOffset;
			// Under this heading condition, forward reach points are damped. On the opposite side
			// from the head target, y and z shrink by turnFactor. On the same side and steeper
			// than 45 degrees, they shrink by a falloff from 1 at 45 to 0 at 90. For example, 60
			// degrees gives 0.667, which with turnFactor 0.5 becomes 0.833.
			if (Fixed.ded(FixedMath.dbi(Fixed.ddl(Heading, 1024)), FullTurn)) {
				UnityEngine.Vector3 reachPoint = effector.bone.position + offset - rootPosition;
				if (reachPoint.z * +Physics > 0f) {
					float turnFactor = Fixed.ddl(FixedMath.dbi(Heading), 512).dde() / 512f;
					if (reachPoint.x * headTarget.x <= 0f) {
						offset.y *= 1f - turnFactor;
						offset.z *= 1f - turnFactor;
					} else {
						float reachAngle = UnityEngine.Mathf.Atan2(UnityEngine.Mathf.Abs(reachPoint.z), UnityEngine.Mathf.Abs(reachPoint.x)) * 57.295776f;
						if (reachAngle > 45f) {
							float falloff = (90f - reachAngle) / 45f;
							falloff = UnityEngine.Mathf.Lerp(1f, falloff, turnFactor);
							offset.y *= falloff;
							offset.z *= falloff;
						}
					}
				}
			}
		}
		// Limits x so the impact bone does not cross Velocity.x on the side chosen by the ball
		// against PosX. The correction only shrinks the offset toward zero and never flips its
		// sign. When holding, it is scaled by blend.
		float reachX = ImpactBone.bone.position.x + offset.x;
		if (Fixed.ddx(ball.PositionX, PosX)) {
			if (reachX < FootState.Velocity.x && offset.x < 0f) {
				float factor = isHolding ? blend : 1f;
				offset.x = UnityEngine.Mathf.Min(0f, offset.x + (FootState.Velocity.x - reachX) * factor);
			}
		} else if (reachX > FootState.Velocity.x && offset.x > 0f) {
			float factor = isHolding ? blend : 1f;
			offset.x = UnityEngine.Mathf.Max(0f, offset.x - (reachX - FootState.Velocity.x) * factor);
		}
		// The whole offset fades with Weight4. Using += keeps other contributions already added to
		// the effector.
		offset *= FootState.Weight4;
		effector.positionOffset += offset;
		RootMotion.FinalIK.IKConstraintBend bendConstraint = GetRightChain().bendConstraint;
		// The bend constraint engages only for AnimStateCurrent 0 with a downward offset. With
		// baseBlend 1, Scale.y -0.25 and Yaw 0.6 the weight is 0.25, and it fades to 0 as Yaw
		// reaches 0.75. The bend points against the sign of Scale.x.
		if (AnimStateCurrent == 0 && offset.y < 0f) {
			bendConstraint.weight = baseBlend * 0.5f * UnityEngine.Mathf.Min(1f, FootState.Scale.y / -0.5f) * UnityEngine.Mathf.Clamp01(1f - (FootState.Yaw - 0.6f) / 0.15f);
			bendConstraint.direction = new UnityEngine.Vector3((FootState.Scale.x > 0f) ? (-1f) : 1f, -4f, 0f);
		} else {
			bendConstraint.weight = 0f;
		}
		blend = ComputeBlendWeight(0.25f, 1f, false, -1f);
		// Per-axis body weights, with height sharing 0.5 when AnimStateCurrent is 0.
		bodyWeights = new UnityEngine.Vector3(0.5f, 0.7f, 0.25f);
		if (AnimStateCurrent == 0) {
			bodyWeights.y = 0.5f;
		}
		bodyWeights.x *= blend;
		bodyWeights.z *= blend;
		// A high target eases height weight toward 0.25, fully by Scale.y 0.4. A low target
		// enables heel planting and, below -0.1, eases toward a crouch value, fully by -0.65. For
		// example, -0.375 is halfway.
		if (FootState.Scale.y > 0.1f) {
			bodyWeights.y = UnityEngine.Mathf.Lerp(bodyWeights.y, 0.25f, UnityEngine.Mathf.Min(1f, (FootState.Scale.y - 0.1f) / 0.3f));
		} else if (FootState.Scale.y < 0f) {
			HeelPlanter.m_Ignore = false;
			if (FootState.Scale.y < -0.1f) {
				float crouchHeight = (AnimStateCurrent == 0) ? 0.3f : ((AnimStateCurrent != AnimId.bjz) ? 0.45f : 0.25f);
				bodyWeights.y = UnityEngine.Mathf.Lerp(bodyWeights.y, crouchHeight, UnityEngine.Mathf.Min(1f, (FootState.Scale.y - -0.1f) / -0.54999995f));
			}
		}
		blend = ComputeBlendWeight(0.6f, 1.5f, false, -1f);
		bodyWeights.y *= blend;
		bodyWeights *= FootState.Weight4;
		UnityEngine.Vector3 bodyScale = bodyWeights;
		// Variable-speed animations cut the body offset toward 0.1 as Roll exceeds DefaultScale. x
		// and z are further scaled by 0.35, or ramp to 1 as the transition value rises from 0.25
		// to 0.5.
		if (IsVariableSpeedAnim(Animator.CurrentKind) || (IsVariableSpeedAnim(Animator.PreviousKind) && Fixed.ddx(Fixed.ddj(Court.GetSwingOffset(), Animator.TransitionStart), FixedFactory.hiq))) {
			float defaultScale = DefaultScale.dde();
			float speedFactor = UnityEngine.Mathf.Clamp01((FootState.Roll - defaultScale) / (1f + defaultScale));
			bodyScale *= UnityEngine.Mathf.Lerp(1f, 0.1f, speedFactor);
			speedFactor = (IsVariableSpeedAnim(Animator.CurrentKind) ? 0.35f : UnityEngine.Mathf.Lerp(0.35f, 1f, (Fixed.ddj(Court.GetSwingOffset(), Animator.TransitionStart).dde() - 0.25f) / 0.25f));
			bodyScale.x *= speedFactor;
			bodyScale.z *= speedFactor;
		}
		UnityEngine.Vector3 armTarget = FootState.Scale;
		// SpeedFactor, the Kind7 height change caused by the spine bend in ApplyFootSlide, lifts
		// the vertical target.
		armTarget.y += FootState.SpeedFactor;
		UnityEngine.Vector3 bodyOffset = UnityEngine.Vector3.Scale(bodyScale, armTarget);
		bodyOffset.x = FixedMath.dal(bodyOffset.x, offset.x, 0.5f, 0f);
		bodyOffset.z = FixedMath.dal(bodyOffset.z, offset.z, 0.4f, 0f);
		bodyOffset.y = FixedMath.dal(bodyOffset.y, offset.y + FootState.SpeedFactor * bodyScale.y * 0.5f, 0.6f, 0f);
		FullBodyIk.solver.GetEffector(RootMotion.FinalIK.FullBodyBipedEffector.Body).positionOffset += bodyOffset;
		// Part of the body offset is kept in Pivot, which ComputeTargetOffset adds to every
		// right-hand result.
		FootState.Pivot = UnityEngine.Vector3.Scale(bodyOffset, new UnityEngine.Vector3(0.2f, 0.7f, 0.2f));
		// The right effector is placed last, weighted by the body weights computed above.
		ApplyBlendedOffset(true, bodyWeights);
		return true;
	}

	/// <summary>
	/// Builds a side axis from the hand's rotation relative to its rest (Transform.rotation *
	/// FootState.Rotation), flattened to the ground plane. Each foot must stay 0.2 out on its own
	/// side, left negative, with the correction full at foot height 0.15*scale and gone by
	/// 0.45*scale. For example, a left foot at -0.1 is pushed out to -0.2.
	/// </summary>
	internal void PushFeetAwayFromPartner() {
		UnityEngine.Vector3 side = Transform.right;
		UnityEngine.Vector3 pivot = HandBone.parentBone.bone.position;
		side = HandBone.bone.rotation * UnityEngine.Quaternion.Inverse(Transform.rotation * FootState.Rotation) * side;
		side.y = 0f;
		side.Normalize();
		for (int i = 0; i < 2; i++) {
			RootMotion.FinalIK.IKEffector effector = FullBodyIk.solver.GetEffector((i == 0) ? RootMotion.FinalIK.FullBodyBipedEffector.LeftFoot : RootMotion.FinalIK.FullBodyBipedEffector.RightFoot);
			UnityEngine.Vector3 footPosition = effector.bone.transform.position;
			float direction = (i == 0) ? (-1f) : 1f;
			float distance = UnityEngine.Vector3.Dot(footPosition - pivot, side);
			if (distance * direction < 0.2f) {
				float scale = Scale2.dde();
				float heightFactor = 1f - UnityEngine.Mathf.Clamp01((footPosition.y - 0.15f * scale) / (0.29999998f * scale));
				effector.positionOffset -= side * (distance - 0.2f * direction) * heightFactor;
			}
		}
	}

	/// <summary>
	/// A 20-degree dead zone applies. When not holding, Kind0 turns by the excess up to 70 degrees,
	/// so a 50-degree gap turns it 30. The blended angle then drives three chain bones from
	/// PartnerChest upward, each taking about a third of the excess.
	/// </summary>
	internal void RotateChainTowardPartner(bool holding) {
		UnityEngine.Quaternion chestRotation = PartnerChest.bone.rotation;
		UnityEngine.Quaternion partnerRotation = SkinLayer.otherBone.bone.rotation;
		float angle = UnityEngine.Quaternion.Angle(chestRotation, partnerRotation);
		if (angle > 20f) {
			float step;
			if (!holding) {
				step = UnityEngine.Mathf.Min(angle - 20f, 70f);
				partnerRotation = UnityEngine.Quaternion.RotateTowards(chestRotation, partnerRotation, step);
				UnityEngine.Quaternion delta = partnerRotation * UnityEngine.Quaternion.Inverse(chestRotation);
				GetBone(Bone2.Kind0).rotation = delta * GetBone(Bone2.Kind0).rotation;
			}
			step = angle * ComputeBlendWeight(0.33f, 1.25f, false, -1f);
			if (step > 20f) {
				step = UnityEngine.Mathf.Min(step - 20f, 70f);
				partnerRotation = UnityEngine.Quaternion.RotateTowards(chestRotation, partnerRotation, step);
				UnityEngine.Quaternion chainDelta = partnerRotation * UnityEngine.Quaternion.Inverse(chestRotation);
				BoneEntry entry = PartnerChest;
				chainDelta = UnityEngine.Quaternion.Lerp(UnityEngine.Quaternion.identity, chainDelta, 0.33333334f);
				for (int i = 0; i < 3; i++) {
					entry.bone.rotation = chainDelta * entry.bone.rotation;
					entry = entry.parentBone;
				}
			}
		}
	}

	/// <summary>
	/// Bends the spine and chest sideways when the target x passes the body limit (Lean or Turn) by
	/// more than 0.05*scale. drop is zero or negative and widens the overshoot for low targets.
	/// With scale 1, an overshoot of 0.25 gives 9 degrees, 3 per bone. Holding reuses the stored
	/// drop and root x and bends only the chest.
	/// </summary>
	internal void ApplyFootSlide(bool holding, UnityEngine.Vector3 target, float scale) {
		float threshold = 0.05f * scale;
		float angleRate = 45f / scale;
		float dropRate = 2f / scale;
		float drop;
		if (holding) {
			drop = FootState.Elapsed;
		} else {
			drop = UnityEngine.Mathf.Min(0f, target.y - GetBone(Bone2.Kind7).position.y + 0.05f);
			FootState.Elapsed = drop;
			FootState.SpeedFactor = 0f;
		}
		float bodyAngle = 0f;
		float chestAngle = 0f;
		float chestBlend = ComputeBlendWeight(0.5f, 1.25f, false, -1f) * FootState.Weight4;
		float rootX = holding ? FootState.Acceleration.x : (PosX.dde() * 0.01f);
		if (target.x > rootX) {
			float overshoot = target.x - (rootX + FootState.Lean.dde() * 0.01f) - drop * dropRate;
			if (overshoot < threshold) {
				return;
			}
			bodyAngle = UnityEngine.Mathf.Min(45f, (overshoot - threshold) * angleRate);
			chestAngle = UnityEngine.Mathf.Min(45f, (overshoot - threshold) * chestBlend * angleRate);
		} else {
			float undershoot = target.x - (rootX - FootState.Turn.dde() * 0.01f) + drop * dropRate;
			if (undershoot > 0f - threshold) {
				return;
			}
			bodyAngle = UnityEngine.Mathf.Max(-45f, (undershoot + threshold) * angleRate);
			chestAngle = UnityEngine.Mathf.Max(-45f, (undershoot + threshold) * chestBlend * angleRate);
		}
		BoneEntry entry = PartnerChest;
		if (!holding) {
			// SpeedFactor records the vertical shift of Kind7 caused by the spine bend. It stays 0
			// after an early return, and held frames keep the earlier value.
			FootState.SpeedFactor = GetBone(Bone2.Kind7).position.y;
			UnityEngine.Quaternion bend = UnityEngine.Quaternion.AngleAxis(bodyAngle / 3f, new UnityEngine.Vector3(0f, 0f, -1f));
			for (int i = 0; i < 3; i++) {
				GetBone((Bone2)(1 + i)).rotation = bend * GetBone((Bone2)(1 + i)).rotation;
			}
			FootState.SpeedFactor = GetBone(Bone2.Kind7).position.y - FootState.SpeedFactor;
		}
		UnityEngine.Quaternion chestBend = UnityEngine.Quaternion.AngleAxis(chestAngle / 3f, new UnityEngine.Vector3(0f, 0f, -1f));
		for (int i = 0; i < 3; i++) {
			entry.bone.rotation = chestBend * entry.bone.rotation;
			entry = entry.parentBone;
		}
	}

	internal bool ApplyIdleOffsets() {
		return ApplyBlendedOffset(false, UnityEngine.Vector3.one);
	}

	/// <summary>
	/// Returns false when no animation plays, and prefers the skin layer's animator when it is
	/// active. Near a boundary between position kinds the two targets cross-fade over 0.0667 of
	/// normalized time. At the boundary t is 0.5, and a full window away t reaches 1, where the
	/// current target is used alone.
	/// </summary>
	internal bool ApplyBlendedOffset(bool useScale, UnityEngine.Vector3 weights) {
		if (Animator.CurrentKind < 0) {
			return false;
		}
		CAnimator animator = (SkinLayer.animator.CurrentKind != AnimId.bhx) ? SkinLayer.animator : Animator;
		RootMotion.FinalIK.IKEffector effector = GetRightEffector();
		RootMotion.FinalIK.FBIKChain chain = GetLeftChain();
		float time = animator.GetNormalizedTime(false);
		CAnim3D.StrikePosition position = Animations[(int)animator.CurrentKind].FindPosition(time, out var previous, out var next);
		SyncFollowerTransform();
		UnityEngine.Vector3 offset;
		if (position.Kind != 0 && next != null && next.Kind != CAnim3D.StrikePosition.PositionKind.Stable && time > position.TimeLimit - 0.06666667f) {
			UnityEngine.Vector3 current = ComputeTargetOffset(position, useScale, weights, true);
			UnityEngine.Vector3 upcoming = ComputeTargetOffset(next, useScale, weights, false);
			float span = (previous != null && previous.TimeLimit < position.TimeLimit) ? (position.TimeLimit - previous.TimeLimit) : position.TimeLimit;
			offset = ((!(span > 0f)) ? current : UnityEngine.Vector3.Lerp(upcoming, current, 0.5f + 0.5f * (position.TimeLimit - time) / UnityEngine.Mathf.Min(span, 0.06666667f)));
		} else if (position.Kind == 0 && previous != null && previous.Kind != CAnim3D.StrikePosition.PositionKind.Stable && time < previous.TimeLimit + 0.06666667f) {
			UnityEngine.Vector3 current = ComputeTargetOffset(position, useScale, weights, true);
			UnityEngine.Vector3 prior = ComputeTargetOffset(previous, useScale, weights, false);
			float span = (!(previous.TimeLimit < position.TimeLimit)) ? position.TimeLimit : (position.TimeLimit - previous.TimeLimit);
			offset = ((!(span > 0f)) ? current : UnityEngine.Vector3.Lerp(prior, current, 0.5f + 0.5f * (time - previous.TimeLimit) / UnityEngine.Mathf.Min(span, 0.06666667f)));
		} else {
			offset = ComputeTargetOffset(position, useScale, weights, true);
		}
		// This flag makes ComputeTargetOffset return zero, so the follower is aligned to the
		// anchor directly, and the offset can still come from the blend with a neighbour.
		if (position.R2ohPrefix) {
			UnityEngine.Transform follower = SelectThrowAction().bone;
			UnityEngine.Transform anchor = SelectCrouchAction().bone;
			follower.rotation = anchor.rotation * UnityEngine.Quaternion.Inverse(AnchorNode.bone.localRotation);
			follower.position += anchor.position + offset - GetNodeForPhase(position).bone.position;
		}
		effector.positionOffset += offset;
		// Non-default kinds let the chain pull and reach fully, while the default kind keeps them
		// minimal.
		if (position.Kind != 0) {
			chain.pull = 1f;
			chain.reach = 1f;
		} else {
			chain.pull = 0f;
			chain.reach = 0.1f;
		}
		return !FixedMath.dch(effector.positionOffset, UnityEngine.Vector3.zero);
	}

	/// <summary>
	/// Sweet maps to ImpactBone and Alt to MidNode. Every other kind, including the default, maps
	/// to AnchorNode.
	/// </summary>
	internal BoneEntry GetNodeForPhase(CAnim3D.StrikePosition position) {
		return position.Kind switch {
			CAnim3D.StrikePosition.PositionKind.Sweet => ImpactBone, 
			CAnim3D.StrikePosition.PositionKind.Alt => MidNode, 
			_ => AnchorNode, 
		};
	}

	/// <summary>
	/// Stable latches BodyDelta once through HasMoved, which is not cleared here, and returns it
	/// plus Pivot. Other non-default kinds aim the phase node plus the left effector's accumulated
	/// offset, pushed 0.05*scale along the impact bone's forward or by HandOffset, and return it
	/// relative to the crouch handle. The default kind returns the weighted Scale plus Pivot.
	/// </summary>
	internal UnityEngine.Vector3 ComputeTargetOffset(CAnim3D.StrikePosition position, bool useScale, UnityEngine.Vector3 weights, bool updateMapping = true) {
		if (position.R2ohPrefix) {
			return UnityEngine.Vector3.zero;
		}
		if (position.Kind == CAnim3D.StrikePosition.PositionKind.Stable) {
			if (!HasMoved) {
				SavedPosition = BodyDelta;
				HasMoved = true;
			}
			IkStarted = true;
			return SavedPosition + FootState.Pivot;
		}
		if (position.Kind != 0) {
			BoneEntry handle = SelectCrouchAction();
			BoneEntry node = GetNodeForPhase(position);
			RootMotion.FinalIK.IKEffector effector = GetLeftEffector();
			UnityEngine.Vector3 target = node.bone.position + effector.positionOffset;
			if (position.Kind == CAnim3D.StrikePosition.PositionKind.Sweet || Animator.CurrentKind == AnimId.bmv || (Animator.CurrentKind == AnimId.bkc && Animator.GetNormalizedTime(true) < 0.5f)) {
				UnityEngine.Vector3 forward = ImpactBone.bone.forward;
				// Flips the impact bone's forward so it faces the swap bone's parent.
				if (UnityEngine.Vector3.Dot(forward, SelectSwapAction().bone.parent.position - ImpactBone.bone.position) < 0f) {
					forward = -forward;
				}
				target += forward * 0.05f * Scale2.dde();
			} else if (position.Kind != CAnim3D.StrikePosition.PositionKind.Alt) {
				target += position.HandOffset * SelectThrowAction().bone.up;
			}
			return target - handle.bone.position;
		}
		if (!useScale) {
			return FootState.Pivot;
		}
		weights.x *= 0.75f;
		weights.z *= 0.75f;
		weights.y *= 0.5f;
		UnityEngine.Vector3 offset = UnityEngine.Vector3.Scale(FootState.Scale, weights);
		// Drift pulls toward the position snapshotted at loop start, with its length capped at
		// 0.25. Only calls with updateMapping set change maintainRotationWeight, so neighbour
		// evaluations leave it alone.
		if (Animator.CurrentKind == AnimId.bna && FootState.IsLooping) {
			UnityEngine.Vector3 drift = FootState.Heading - SelectSwapAction().bone.position;
			if (drift.sqrMagnitude > FixedMath.czx(0.25f)) {
				drift *= 0.25f / drift.magnitude;
			}
			offset += drift * ComputeFadeWeight(0.6f, 1f);
			if (updateMapping) {
				GetLimbMapping().maintainRotationWeight = 0f;
			}
		}
		else if (updateMapping) {
			GetLimbMapping().maintainRotationWeight = 1f;
		}
		return offset + FootState.Pivot;
	}

	/// <summary>
	/// For each layer the foot's first child is treated as the toe. Index 0 uses the left foot and
	/// any other index the right. Returns true if any foot was adjusted.
	/// </summary>
	internal bool UpdateToeContacts() {
		if (HeelPlanter.legs[0] is null) {
			return false;
		}
		bool result = false;
		for (int i = 0; i < ColorLayers.Length; i++) {
			BodyPartRenderer contact = ColorLayers[i];
			RootMotion.FinalIK.IKEffector effector = FullBodyIk.solver.GetEffector((i == 0) ? RootMotion.FinalIK.FullBodyBipedEffector.LeftFoot : RootMotion.FinalIK.FullBodyBipedEffector.RightFoot);
			UnityEngine.Transform toe = effector.bone.GetChild(0);
			// The floor sits 0.015 above the leg's toe height.
			float floor = HeelPlanter.legs[i].toeHeight + 0.015f;
			if (toe.position.y < floor) {
				// The first touch latches the contact point. It then slides toward the toe by
				// slide*0.2, where slide is 1 at the floor and 0 at 0.04 below, and its height is
				// pinned to the floor.
				if (!contact.IsGrounded) {
					contact.IsGrounded = true;
					contact.Normal = toe.position;
				}
				float slide = UnityEngine.Mathf.Max(0f, 1f - (floor - toe.position.y) / 0.04f);
				contact.Normal = UnityEngine.Vector3.Lerp(contact.Normal, toe.position, slide * 0.2f);
				contact.Normal.y = floor;
				effector.positionOffset += contact.Normal - toe.position;
				contact.Height = 1f;
				result = true;
			} else if (contact.Height > 0f) {
				contact.IsGrounded = false;
				contact.Height = UnityEngine.Mathf.Max(0f, contact.Height - GameSettings.m_SecondByFrame * 20f);
				effector.positionOffset += (contact.Normal - toe.position) * contact.Height;
				result = true;
			}
		}
		return result;
	}
}
