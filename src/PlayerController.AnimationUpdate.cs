/*
 * Drives a player's animation on each update. UpdateAnimation advances two animation states, Actor
 * and AuxSettings, and counts AnimTimer down to decide when a planned stroke starts. It then
 * steers Heading and picks movement clips from CursorPose, and SyncAnimators pushes the result
 * into the main Animator and the SkinLayer animator. Throughout, bhx is the "nothing playing"
 * marker, and a kind plus AnimOffset is its special form, used only when that clip HasSpeed.
 * Fields such as Mode, AnimState, AnimTimer, Heading and ForceHold carry decisions from one step
 * or call to the next, so the order of steps inside UpdateAnimation matters.
 */
using System;

internal partial class PlayerController : SkinMeshRig {
	internal void UpdateAnimation() {
		AnimId anim = AnimId.bhx;
		// The lead player is this court's active player while ActionMode is below 3. This decides
		// the resting kind (52 versus HalfRange) and whether bmx may stay queued.
		bool isLeadPlayer = CourtSlot == Court.ActivePlayer && (int)Court.ActionMode < 3;
		// IdleUnit keeps a copy of Actor from before this update. AuxSettings is seeded from it
		// when the secondary state switches on with nothing playing.
		IdleUnit.CopyFrom(Actor);
		DeferOrStart(false);
		// Actor is advanced here only while Mode is nonzero or it plays bmt, bmw or bmx. When
		// AuxSettings mirrors the same kind, it is advanced first so both stay in step.
		if (Mode != 0 || Actor.CurrentKind == AnimId.bmt || Actor.CurrentKind == AnimId.bmw || Actor.CurrentKind == AnimId.bmx) {
			if (AuxSettings.CurrentKind == Actor.CurrentKind) {
				AuxSettings.Advance(Animations);
			}
			// Only the lead player may keep bmx queued; for anyone else it is replaced by bhx
			// before Actor advances.
			if (!isLeadPlayer && Actor.QueuedKind == AnimId.bmx) {
				Actor.QueuedKind = AnimId.bhx;
			}
			// Only the dnz and doa results are handled; any other result leaves Mode and AnimTimer
			// as they are.
			switch (Actor.Advance(Animations)) {
			case ActResult.dnz:
				// On dnz the clock is reset from ClipFrames. The ddf form is used when the clip's
				// Speed passes the deg test against zero.
				if (Fixed.deg(Animations[(int)Actor.CurrentKind].Speed, 0)) {
					Actor.Clock = Fixed.ddj(Animations[(int)Actor.CurrentKind].ClipFrames, FixedFactory.his);
				} else {
					Actor.Clock = Fixed.ddf(Fixed.ddj(Animations[(int)Actor.CurrentKind].ClipFrames, FixedFactory.his));
				}
				// The clip then falls back to the resting kind, 52 for the lead player and
				// HalfRange otherwise, and Mode returns to oz.
				Actor.StartAnim((AnimId)(isLeadPlayer ? 52 : HalfRange), true, default(Fixed), AnimId.bjy);
				Mode = AnimState2.oz;
				// The lead player re-queues bmx only when a fresh RandomHb value passes the ddx
				// test against HalfRange; otherwise the queue is cleared to bhx.
				if (isLeadPlayer && Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(HalfRange))) {
					Actor.QueuedKind = AnimId.bmx;
				} else {
					Actor.QueuedKind = AnimId.bhx;
				}
				// A negative AnimTimer is parked at NoCooldown. That stops the countdown below and
				// disables the stroke trigger.
				if (AnimTimer < 0) {
					AnimTimer = NoCooldown;
				}
				break;
			// On doa Mode returns to oz unless Actor is playing bmv.
			case ActResult.doa:
				if (Actor.CurrentKind != AnimId.bmv) {
					Mode = AnimState2.oz;
				}
				if (AnimTimer < 0) {
					AnimTimer = NoCooldown;
				}
				break;
			}
		}
		// A bmt clip in AuxSettings is cleared to bhx once it reports dnz, even when Actor did not
		// run above.
		if (AuxSettings.CurrentKind == AnimId.bmt && AuxSettings.Advance(Animations) == ActResult.dnz) {
			AuxSettings.CurrentKind = AnimId.bhx;
		}
		// AnimTimer and CurrentStep count down together while the countdown is live. Example: at
		// -3 the next call gives -4, which is below -3, so both jump to NoCooldown; the timer can
		// run at most three calls past zero.
		if (AnimTimer != NoCooldown) {
			AnimTimer--;
			if (AnimTimer < -3) {
				AnimTimer = (CurrentStep = NoCooldown);
			} else {
				CurrentStep--;
			}
		}
		BallPhysics ball = Court.Ball2;
		// While IsFatigued, the reaction window is TargetFps shifted right by one; for example, 60
		// becomes 30.
		int reactFrames = IsFatigued ? CGameTe.TargetFps >> 1 : CGameTe.TargetFps;
		// The stroke trigger needs a live countdown and Mode not already ery. Physics and the
		// ball's HeightLimitA must also share a sign, so that their product is positive.
		if (AnimTimer != NoCooldown && Mode != AnimState2.ery && Physics * ball.HeightLimitA > 0) {
			// It proceeds when the esb flag is set and AnimTimer is inside the reaction window, or
			// at any time for the fdp role.
			if ((ControlFlags & ShotFlags.esb) != 0 && AnimTimer <= reactFrames || Profile.Soul == PlayerRole.fdp) {
				// A ball that has hit the ground abandons the stroke through EnterIdle.
				if (ball.HitGround) {
					EnterIdle(false);
				} else if (Profile.Soul == PlayerRole.fdp || AnimState == AnimId.bhx) {
					// This branch is entered for fdp or when AnimState is bhx. The assertion
					// requires that an fdq player never reaches it with AnimState still bhx.
					CAssert.Check(!(Profile.Soul == PlayerRole.fdq), "");
					if (AnimState == AnimId.bhx) {
						FixedVector aimPoint;
						// With nothing planned, the trajectory is projected for a time built from
						// AnimTimer - 1 and FrameTimeMs. SelectRallyAnim's choice is then stored
						// in both AnimState and anim, and that call also sets ForwardBound and
						// BackwardBound.
						ComputeTrajectory(out aimPoint, false, Fixed.deh(AnimTimer - 1, CGameTe.FrameTimeMs));
						AnimState = (anim = SelectRallyAnim(ref Anchor, ref aimPoint));
					} else {
						anim = AnimState;
					}
				} else {
					// Otherwise a coached player may call TryApplyAction early. This happens when
					// the larger of the clip's Infos[0] and the FrictionDamp-based time passes ddv
					// against the countdown time.
					if (Coach != null && Fixed.ddv(FixedMath.Max(Animations[(int)AnimState].Infos[0], Fixed.deh(FrictionDamp, CGameTe.FrameTimeMs)), Fixed.deh(AnimTimer, CGameTe.FrameTimeMs))) {
						TryApplyAction(false);
					}
					anim = AnimState;
				}
				// Launch waits until the chosen clip's Infos[0] passes ddv against the time built
				// from AnimTimer and FrameTimeMs.
				if (AnimTimer != NoCooldown && anim != AnimId.bhx && Fixed.ddv(Animations[(int)anim].Infos[0], Fixed.deh(AnimTimer, CGameTe.FrameTimeMs))) {
					// It also needs a ball with fewer than two bounces and ShotMode 0, unless
					// Court.CallIndex is 0.
					if (ball.BounceCount < 2 && ball.ShotMode == 0 || Court.CallIndex == 0) {
						// For kinds that normalize to bkd, a ball outside the swing zone switches
						// the plan to ble with ForehandOffset; ble is offset by AnimOffset when
						// the original kind was at or above AnimOffset. Inside the zone BackWallX
						// is used, and every other kind uses the HeadingLimit-and-105 value.
						if (NormalizeMode(anim) == AnimId.bkd) {
							// The ball's x comes from Anchor when the esb flag is set, and from
							// the live ball otherwise.
							Fixed ballX = (ControlFlags & ShotFlags.esb) != 0 ? Anchor.x : ball.PositionX;
							if (IsOutsideSwingZone(ballX, ball.CourtMode, PosX, AnimId.bhx)) {
								AnimState = AnimId.ble;
								Elevation = ForehandOffset;
								if ((int)anim >= AnimOffset) {
									AnimState = (AnimId)((int)AnimState + AnimOffset);
								}
								anim = AnimState;
							} else {
								Elevation = BackWallX;
							}
						} else {
							Elevation = Fixed.ddo(HeadingLimit, FixedFactory.dey(105));
						}
						// The start time comes from Infos[0] and the countdown time and is passed
						// in its ddf form. CurrentFacing, Mode ery, the cleared queue and the
						// reset fatigue then mark the stroke as running.
						Fixed startTime = Fixed.ddj(Animations[(int)anim].Infos[0], Fixed.deh(AnimTimer, CGameTe.FrameTimeMs));
						CurrentFacing = anim;
						Actor.StartAnim(anim, true, Fixed.ddf(startTime), AnimId.bjy);
						Mode = AnimState2.ery;
						Actor.QueuedKind = AnimId.bhx;
						IsFatigued = false;
					}
				}
			}
		}
		// previousHeading is read before any steering. The turn limits and PrevTargetAngle below
		// are measured against it.
		Fixed previousHeading = Heading;
		PendingSteer = Fixed.dda(0);
		// turning chooses what Heading blends toward: BlendTarget at 128, or him at BlendRate. An
		// Up stage keeps turning only while no action is set and Actor plays an up kind; otherwise
		// the stage is dropped.
		bool turning = ActionState != 0;
		if (NextStage != 0) {
			if (NextStage == ActionKind.Up) {
				if (ActionState == 0 && IsUpAnim(Actor.CurrentKind)) {
					turning = true;
				} else {
					NextStage = ActionKind.None;
				}
			} else if (NextStage == ActionKind.Down) {
				// A Down stage ends, with ForceHold set, once neither Actor nor AnimState is a
				// down kind. While one still is, turning stays on, and ActionState is cleared
				// early (also setting ForceHold) once Actor.Clock passes ddw against the
				// Infos[0]-and-60 value.
				if (!IsDownAnim(Actor.CurrentKind) && !IsDownAnim(AnimState)) {
					ActionState = NextStage = 0;
					turning = false;
					ForceHold = true;
				} else {
					turning = true;
					if (ActionState != 0 && Fixed.ddw(Actor.Clock, Fixed.ddi(Animations[(int)Actor.CurrentKind].Infos[0], FixedFactory.dey(60)))) {
						ActionState = ActionKind.None;
						ForceHold = true;
					}
				}
			}
		}
		Heading = (turning ? FixedMath.dcd(Heading, BlendTarget, Fixed.dda(128)) : FixedMath.dcd(Heading, FixedFactory.him, Fixed.dda(BlendRate)));
		bool locked = false;
		// Kinds 59 and up lock movement logic: always while Mode is nonzero, otherwise when
		// Actor.Advance returns 0 or the clip loops. AuxSettings is advanced first when it mirrors
		// the kind.
		if ((int)Actor.CurrentKind >= 59) {
			if (Mode != 0) {
				locked = true;
			} else {
				if (AuxSettings.CurrentKind == Actor.CurrentKind && AuxSettings.Advance(Animations) == ActResult.dnz) {
					AuxSettings.CurrentKind = AnimId.bhx;
				}
				if (Actor.Advance(Animations) == 0 || Animations[(int)Actor.CurrentKind].Looping) {
					locked = true;
				}
			}
			// For kinds 67 and up, once the dbi of PosY passes dee against MaxSpeed,
			// previousHeading moves by 34 and PosY by 2 per call. Max and Min clamp them to
			// -1024..1024 and -250..MaxSpeed, and Heading takes the stepped value.
			if ((int)Actor.CurrentKind >= 67 && Fixed.dee(FixedMath.dbi(PosY), MaxSpeed)) {
				if (Fixed.ded(previousHeading, 0)) {
					previousHeading = FixedMath.Max(Fixed.dda(-1024), Fixed.ddl(previousHeading, 34));
				} else {
					previousHeading = FixedMath.Min(Fixed.dda(1024), Fixed.ddk(previousHeading, 34));
				}
				if (Fixed.ded(PosY, 0)) {
					PosY = FixedMath.Max(Fixed.dda(-250), Fixed.ddl(PosY, 2));
				} else {
					PosY = FixedMath.Min(Fixed.dda(MaxSpeed), Fixed.ddk(PosY, 2));
				}
				Heading = previousHeading;
			}
		}
		// cursorLength from CursorPose.crh() gates AuxSettings here and later sizes the clip step.
		Fixed cursorLength = CursorPose.crh();
		Fixed cursorThreshold = GetCursorThreshold();
		// AuxSettings becomes the moving state only if all of these hold: Actor is locked or Mode
		// is nonzero, cursorLength passes ddw against GetCursorThreshold, Actor is not on bkc, and
		// no action is set.
		bool useAux = (locked || Mode != 0) && (Fixed.ddw(cursorLength, cursorThreshold) && Actor.CurrentKind != AnimId.bkc) && ActionState == ActionKind.None;
		if (useAux) {
			// An empty AuxSettings is seeded from the IdleUnit snapshot. If aux was already
			// running and Actor is free again, Actor restarts the aux clip at a time built from
			// AuxSettings.Clock and Speed, is marked Running, and is advanced once.
			if (AuxSettings.CurrentKind == AnimId.bhx) {
				AuxSettings.CopyFrom(IdleUnit);
			} else if (!locked && Mode == 0) {
				Fixed auxTime = Fixed.ddj(AuxSettings.Clock, Fixed.ddo(CGameTe.FrameTimeMs, Animations[(int)Actor.CurrentKind].Speed));
				Actor.Running = true;
				Actor.StartAnim(AuxSettings.CurrentKind, true, Fixed.ddf(auxTime), AnimId.bjy);
				Actor.Advance(Animations);
			}
		} else if (AuxSettings.CurrentKind != AnimId.bhx) {
			// When aux is not wanted but still holds a clip, it follows Actor's kind and clock
			// while Actor is busy. Once Actor is free, Actor takes over the aux state, aux is
			// cleared, and both get the court's swing offset as ChangeTime.
			if (Mode != 0 || locked) {
				if (AuxSettings.CurrentKind != Actor.CurrentKind) {
					AuxSettings.StartAnim(Actor.CurrentKind, true, Fixed.ddf(Actor.Clock), AnimId.bjy);
				}
			} else {
				Actor.CopyFrom(AuxSettings);
				AuxSettings.CurrentKind = AnimId.bhx;
				Fixed swingOffset = Court.GetSwingOffset();
				AuxSettings.ChangeTime = swingOffset;
				Actor.ChangeTime = swingOffset;
			}
		}
		// Momentum2 grows with FrameTimeMs while aux shadows a busy Actor. While aux drives
		// movement it is rebuilt from Momentum2 capped by Min at HalfRange and held at least at
		// him by Max; otherwise it is zero.
		if ((Mode != 0 || locked) && AuxSettings.CurrentKind != AnimId.bhx) {
			Momentum2 = Fixed.ddi(Momentum2, CGameTe.FrameTimeMs);
		} else if (useAux) {
			Momentum2 = FixedMath.Max(FixedFactory.him, Fixed.ddj(FixedMath.Min(FixedFactory.dey(HalfRange), Momentum2), CGameTe.FrameTimeMs));
		} else {
			Momentum2 = Fixed.dda(0);
		}
		// active is the state that movement writes to for the rest of this update.
		AnimState active = useAux ? AuxSettings : Actor;
		// Movement runs only when Actor is free with Mode oz, or when AuxSettings drives it.
		if ((!locked && Mode == AnimState2.oz) || useAux) {
			int steerMode = 0;
			// An axis whose clip is already playing (bmy/bmz for x, bna/bnb for y) uses the
			// FrictionDamp limit instead of ArmAngle.
			Fixed sideLimit = ((active.CurrentKind == AnimId.bmy || active.CurrentKind == AnimId.bmz) ? FixedFactory.dey(FrictionDamp) : FixedFactory.dey(ArmAngle));
			Fixed depthLimit = ((active.CurrentKind == AnimId.bna || active.CurrentKind == AnimId.bnb) ? FixedFactory.dey(FrictionDamp) : FixedFactory.dey(ArmAngle));
			Fixed turnThreshold = GetTurnThreshold(Heading);
			// Any pick equal to the resting kind means no movement clip. An active bmx stays the
			// lead player's resting kind.
			AnimId idleAnim = (AnimId)(isLeadPlayer ? 52 : HalfRange);
			if (isLeadPlayer && active.CurrentKind == AnimId.bmx) {
				idleAnim = AnimId.bmx;
			}
			anim = idleAnim;
			Fixed depthWeight = Fixed.dda(1);
			// depthWeight becomes 75 when CursorPose.y times Physics passes def against zero.
			// sideBias is 1 while an x clip runs past its limit and -1 for a y clip; both feed the
			// x-versus-y test below.
			if (Fixed.def(CursorPose.y * Physics, 0)) {
				depthWeight = FixedFactory.dey(75);
			}
			Fixed sideBias = Fixed.dda(0);
			if ((active.CurrentKind == AnimId.bmy || active.CurrentKind == AnimId.bmz) && Fixed.ddv(FixedMath.dbi(CursorPose.x), sideLimit)) {
				sideBias = Fixed.dda(1);
			} else if ((active.CurrentKind == AnimId.bna || active.CurrentKind == AnimId.bnb) && Fixed.ddv(FixedMath.dbi(CursorPose.y), depthLimit)) {
				sideBias = Fixed.dda(-1);
			}
			// These flags mark the side of a running stroke (Mode ery) or of a stroke an fdq
			// player has planned before the first bounce point. IsHandLeft clears both.
			bool forehandSwing;
			bool backSwing;
			if (IsHandLeft) {
				forehandSwing = (backSwing = false);
			} else if (Mode == AnimState2.ery) {
				backSwing = GetBoneRig(Actor.CurrentKind) == 0 || Actor.CurrentKind == AnimId.bka || Actor.CurrentKind == AnimId.bkd;
				forehandSwing = GetBoneRig(Actor.CurrentKind) == Limb.bjz || Actor.CurrentKind == AnimId.bkb || Actor.CurrentKind == AnimId.ble;
			} else if (Profile.Soul == PlayerRole.fdq && Mode == 0 && AnimState != AnimId.bhx && ball.BounceSteps[0] != -1 && Fixed.ddx(Anchor.y * Physics, ball.GetStep(ball.BounceSteps[0], false, false).Pos.y * Physics)) {
				forehandSwing = AnimState == AnimId.bkb || AnimState == AnimId.ble;
				backSwing = AnimState == AnimId.bka || AnimState == AnimId.bkd;
			} else {
				forehandSwing = (backSwing = false);
			}
			// This branch takes y-dominant input, or input with y past depthLimit during a stroke,
			// and computes reach and side.
			if (Fixed.ddx(Fixed.ddo(FixedMath.dbi(CursorPose.y), depthWeight), Fixed.ddi(FixedMath.dbi(CursorPose.x), sideBias)) || ((forehandSwing || backSwing) && Fixed.ddw(CursorPose.y * Physics, depthLimit))) {
				Fixed reach = GetReachThreshold(active.CurrentKind);
				Fixed side = Fixed.ddo(CursorPose.x * Physics, Modifiers[FrictionDamp]);
				// reach is recomputed only while the dbi of PosY fails ded against 790. It is zero
				// late in the rally when PosY passes the second-bounce test, otherwise a base
				// value combined with the Anchor-to-Anchor2 distance. fdq players use fixed values
				// once StepCount reaches 2.
				if (!Fixed.ded(FixedMath.dbi(PosY), 790)) {
					if (ball.HeightLimitA * Physics > 0 && ball.BounceCount < 2) {
						if ((int)Court.ActionMode >= 5 && ball.BounceSteps[1] != -1 && Fixed.ddw(PosY * Physics, Fixed.ddk(ball.GetStep(ball.BounceSteps[1], false, false).Pos.y * Physics, HalfRange))) {
							reach = Fixed.dda(0);
						} else {
							reach = ((active.CurrentKind == AnimId.bna) ? Fixed.dda(3) : FixedFactory.dey(400));
							Fixed anchorDistance = FixedVector.cqz(Anchor, Anchor2).crh();
							reach = Fixed.ddj(reach, Fixed.ddo(FixedMath.Max(FixedFactory.him, Fixed.ddl(Fixed.ddo(anchorDistance, FixedFactory.hio), 2)), FixedFactory.dey(BaseSpeed)));
						}
					} else if (Profile.Soul == PlayerRole.fdq) {
						if ((int)StepCount >= 2) {
							reach = ((active.CurrentKind == AnimId.bna) ? FixedFactory.dey(475) : FixedFactory.dey(550));
						} else {
							reach = ((active.CurrentKind == AnimId.bna) ? FixedFactory.dey(450) : Fixed.dda(5));
							reach = Fixed.ddj(reach, Fixed.ddo(FixedMath.Max(FixedFactory.him, Fixed.ddj(Fixed.ddo(FixedVector.cqz(Anchor, Anchor2).crh(), FixedFactory.hio), FixedFactory.dey(BaseSpeed))), FixedFactory.dey(BaseSpeed)));
						}
					}
				}
				// During a stroke, side is rebuilt from CursorPose.y and passed through dei with
				// -1 for a backswing. steerMode records -1 for forehand and -2 for backswing.
				if ((forehandSwing || backSwing) && Fixed.ddw(CursorPose.y * Physics, depthLimit)) {
					side = Fixed.ddo(Fixed.ddf(CursorPose.y) * Physics, Modifiers[FrictionDamp]);
					if (backSwing) {
						side = Fixed.dei(side, -1);
						steerMode = -2;
					} else {
						steerMode = -1;
					}
				} else if (useAux) {
					// While aux drives movement, a forehand or a bla clip zeroes reach for one
					// sign of side.
					if (forehandSwing) {
						if (Fixed.def(side, 0)) {
							reach = Fixed.dda(0);
						}
					} else if (Actor.CurrentKind == AnimId.bla && Fixed.ded(side, 0)) {
						reach = Fixed.dda(0);
					}
				}
				// bna is chosen when the cursor passes ddw against reach with Scale2 and one of
				// three holds: the cursor points along the Anchor offset, an fdp player sees
				// HeadingLimitA times Physics below zero, or the phase is bjw. During a stroke,
				// the stroke-side Anchor test against -5 must also pass, and steerMode 1 then
				// allows turning.
				if (Fixed.ddw(CursorPose.crh(), Fixed.ddo(reach, Scale2))
					&& (Fixed.ddv(Fixed.ddo(CursorPose.x, FixedMath.dbv(Fixed.ddj(Anchor.x, PosX))), Fixed.ddf(FixedFactory.hiq)) || (Profile.Soul == PlayerRole.fdp && ball.HeightLimitA * Physics < 0) || Court.Phase == MatchPhase.bjw)
					&& (!backSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(Anchor.x, PosX) * Physics, Modifiers[FrictionDamp]), -5))
					&& (!forehandSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(PosX, Anchor.x) * Physics, Modifiers[FrictionDamp]), -5))) {
					anim = AnimId.bna;
					steerMode = 1;
				} else if (Fixed.ddy(side, Fixed.ddf(sideLimit))) {
					anim = AnimId.bmz;
				} else if (Fixed.ddv(side, sideLimit)) {
					anim = AnimId.bmy;
				}
			} else if (Fixed.ddx(CursorPose.y * Physics, Fixed.ddf(depthLimit))) {
				anim = AnimId.bna;
			} else if (Actor.CurrentKind == AnimId.bna
				&& (!backSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(Anchor.x, PosX) * Physics, Modifiers[FrictionDamp]), -5))
				&& (!forehandSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(PosX, Anchor.x) * Physics, Modifiers[FrictionDamp]), -5))
				&& Fixed.def(FixedMath.dbi(Fixed.ddj(Anchor.x, PosX)), 35) && Fixed.def(FixedMath.dbi(Fixed.ddj(Anchor.y, PosY)), 35)
				&& (Fixed.def(FixedMath.dbi(CursorPose.x), 5) || Fixed.def(FixedMath.dbi(CursorPose.y), 5))) {
				// An x-dominant cursor still continues a running bna clip with steerMode -3 when
				// three tests pass: the player is within 35 of Anchor on both axes, one cursor
				// axis passes def against 5, and the stroke-side tests hold.
				anim = AnimId.bna;
				steerMode = -3;
			} else if (Fixed.ddw(CursorPose.y * Physics, depthLimit)) {
				// A y move the other way becomes bna with steerMode -3 when these all pass: Actor
				// is at HalfRange or above, the position test, SpinPhase above 1, the first
				// bounce's d test, and the stroke-side tests. Otherwise it is bnb.
				if ((int)Actor.CurrentKind >= HalfRange
					&& (Fixed.ded(FixedMath.dbi(PosY), 1189) || Fixed.def(Fixed.ddj(ball.CourtMode, PosY) * Physics, 100))
					&& ball.SpinPhase > 1 && ball.BounceStepIndex[0] != -1 && Fixed.ddw(ball.GetStep(ball.BounceStepIndex[0], false, false).Pos.d, HeadingLimit)
					&& (!backSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(Anchor.x, PosX) * Physics, Modifiers[FrictionDamp]), -5))
					&& (!forehandSwing || Fixed.ded(Fixed.ddo(Fixed.ddj(PosX, Anchor.x) * Physics, Modifiers[FrictionDamp]), -5))) {
					anim = AnimId.bna;
					steerMode = -3;
				} else {
					anim = AnimId.bnb;
				}
			}
			// A new kind restarts active from the default time; the clip is then advanced by a
			// step built with ddp from cursorLength and 240 with Scale2.
			if (anim != idleAnim) {
				if (active.CurrentKind != anim) {
					active.StartAnim(anim, true, default(Fixed), AnimId.bjy);
				}
				Fixed step = Fixed.ddp(cursorLength, Fixed.ddo(FixedFactory.dey(240), Scale2));
				// On dnz the clock is wrapped by one ClipFrames, with the operation chosen by the
				// Speed test.
				if (active.AdvanceBy(Animations, step, AnimId.bjy) == ActResult.dnz) {
					if (Fixed.deg(Animations[(int)active.CurrentKind].Speed, 0)) {
						active.Clock = Fixed.ddj(active.Clock, Animations[(int)active.CurrentKind].ClipFrames);
					} else {
						active.Clock = Fixed.ddi(active.Clock, Animations[(int)active.CurrentKind].ClipFrames);
					}
				}
				// Heading is aimed from the Physics-signed cursor through dbt, 2048 and hir. This
				// needs steering to be requested or the y component to pass turnThreshold, and
				// either bna or a negative steerMode.
				if ((steerMode != 0 || Fixed.ddv(FixedMath.dbi(CursorPose.y), turnThreshold)) && (anim == AnimId.bna || steerMode < 0)) {
					Heading = Fixed.ddp(Fixed.dei(FixedMath.dbt(Physics * CursorPose.x, Fixed.ddf(CursorPose.y) * Physics), 2048), FixedFactory.hir);
					// Modes -1 and -2 turn by 1024 in opposite ways, plus 4096 when the sideways
					// cursor is on the far side. Mode -3 folds by 4096 toward the target x, which
					// is Anchor.x during a countdown and the first bounce's x otherwise, using the
					// same margin formula as IsOutsideSwingZone.
					if (steerMode == -1) {
						Heading = Fixed.ddj(Heading, Fixed.deh(1024, Modifiers[FrictionDamp]));
						if (Fixed.dee(Fixed.ddo(CursorPose.x * Physics, Modifiers[FrictionDamp]), 0)) {
							Heading = Fixed.ddi(Heading, Fixed.deh(4096, Modifiers[FrictionDamp]));
						}
					} else if (steerMode == -2) {
						Heading = Fixed.ddi(Heading, Fixed.deh(1024, Modifiers[FrictionDamp]));
						if (Fixed.deg(Fixed.ddo(CursorPose.x * Physics, Modifiers[FrictionDamp]), 0)) {
							Heading = Fixed.ddj(Heading, Fixed.deh(4096, Modifiers[FrictionDamp]));
						}
					} else if (steerMode == -3) {
						Fixed targetX = Fixed.dda(0);
						if (AnimTimer != NoCooldown) {
							targetX = Anchor.x;
						} else if (ball.BounceStepIndex[0] != -1) {
							targetX = ball.GetStep(ball.BounceStepIndex[0], false, false).Pos.x;
						}
						Fixed margin = Fixed.dem(40, Fixed.dek(FixedMath.dbi(Fixed.ddj(PosY, ball.CourtMode)), 8));
						if (Fixed.ddx(Fixed.ddj(targetX, PosX) * Physics, Fixed.ddo(margin, Modifiers[FrictionDamp]))) {
							if (Fixed.ddv(Heading, Fixed.dem(2047, Fixed.dek(previousHeading, 16)))) {
								Heading = Fixed.ddl(Heading, 4096);
							}
						} else if (Fixed.ddy(Heading, Fixed.dem(-2047, Fixed.dek(previousHeading, 16)))) {
							Heading = Fixed.ddk(Heading, 4096);
						}
					}
					// One 4096 step at either end brings Heading back into the band between -4096
					// and 4096, and steerMode 1 marks that steering took place.
					if (Fixed.dee(Heading, -4096)) {
						Heading = Fixed.ddk(Heading, 4096);
					} else if (Fixed.deg(Heading, 4096)) {
						Heading = Fixed.ddl(Heading, 4096);
					}
					steerMode = 1;
				}
				// PendingSteer keeps the full target, while Max and Min let Heading move at most
				// HalfRange from previousHeading per call.
				if (steerMode != 0) {
					PendingSteer = Heading;
					if (Fixed.ddx(Heading, previousHeading)) {
						Heading = FixedMath.Max(Fixed.ddl(previousHeading, HalfRange), Heading);
					} else if (Fixed.ddw(Heading, previousHeading)) {
						Heading = FixedMath.Min(Fixed.ddk(previousHeading, HalfRange), Heading);
					}
				}
			} else if (active.CurrentKind != idleAnim) {
				// Back at rest, aux copies Actor's kind and clock, which keeps the later hand-back
				// aligned; Actor restarts the resting clip.
				if (useAux) {
					active.StartAnim(Actor.CurrentKind, true, Fixed.ddf(Actor.Clock), AnimId.bjy);
				} else {
					active.StartAnim(idleAnim, true, default(Fixed), AnimId.bjy);
				}
			}
		}
		UpdateAimRotation(-1, false);
		// Outside a pause, or on the last rally shot, replays zero the yaw and roll while live
		// play stores previousHeading.
		if (!Court.IsPaused || Court.IsLastRallyShot) {
			if (CGameTe.CurrentReplayMode != 0) {
				CurrentYaw = (CurrentRoll = 0f);
			} else {
				PrevTargetAngle = previousHeading;
			}
		}
		if (Court.IsCameraSmoothed) {
			SyncAnimators(false);
		}
	}

	/// <summary>
	/// Non-bna kinds get the 425-based reach; bna gets DefaultScale.
	/// </summary>
	internal Fixed GetReachThreshold(AnimId anim) {
		if (anim != AnimId.bna) {
			return FixedFactory.dey(425);
		}
		return DefaultScale;
	}

	/// <summary>
	/// Only Mode erz raises the threshold, built from the ball's StepClock through dei with 6 and
	/// del with 4, with Max keeping it at 1 or more.
	/// </summary>
	internal Fixed GetCursorThreshold() {
		if (Mode != AnimState2.erz) {
			return Fixed.dda(1);
		}
		return FixedMath.Max(Fixed.dda(1), Fixed.del(4, Fixed.dei(Court.Ball2.StepClock, 6)));
	}

	/// <summary>
	/// The normalized anim only chooses the margin: -25 for blc, bky, bjz, bkb and ble, else the
	/// 40, 8 and PosY-to-ballY formula. The result is true when the offset test passes with the
	/// heading passing def against -1024, or whenever the heading passes def against 1024.
	/// </summary>
	internal bool IsOutsideSwingZone(Fixed ballX, Fixed ballY, Fixed playerX, AnimId anim = AnimId.bhx) {
		anim = NormalizeMode(anim);
		Fixed margin = (anim == AnimId.blc || anim == AnimId.bky || anim == AnimId.bjz || anim == AnimId.bkb || anim == AnimId.ble) ? Fixed.dda(-25) : Fixed.dem(40, Fixed.dek(FixedMath.dbi(Fixed.ddj(PosY, ballY)), 8));
		return ((Fixed.ddw(Fixed.ddo(Fixed.ddj(ballX, playerX) * Physics, Modifiers[FrictionDamp]), Fixed.ddo(margin, Scale2)) && Fixed.def(Fixed.ddo(Heading, Modifiers[FrictionDamp]), -1024)) || Fixed.def(Fixed.ddo(Heading, Modifiers[FrictionDamp]), 1024));
	}

	/// <summary>
	/// Headings that pass ddu against zero get hin; all others get 190.
	/// </summary>
	internal static Fixed GetTurnThreshold(Fixed heading) {
		if (!Fixed.ddu(heading, 0)) {
			return FixedFactory.dey(190);
		}
		return FixedFactory.hin;
	}

	/// <summary>
	/// Speed-scaled kinds are 54 to 57 plus bmt; SyncAnimators sets their speed from Length rather
	/// than resyncing by time.
	/// </summary>
	internal static bool IsSpeedScaledAnim(AnimId anim) {
		return ((int)anim >= 54 && (int)anim <= 57) || anim == AnimId.bmt;
	}

	/// <summary>
	/// The main Animator follows Actor while AuxSettings is bhx and AuxSettings otherwise, with
	/// Actor then on SkinLayer. Bit 0 of played marks the Actor-side clip as replayed and bit 1 the
	/// AuxSettings side.
	/// </summary>
	internal void SyncAnimators(bool skipRecord = false) {
		int played = 0;
		if (!skipRecord) {
			// Unless skipRecord is set, the state is first recorded into the replay entry for this
			// CourtSlot.
			CGameTe.ReplaySystem.StateEntries[CourtSlot].Set(this);
		}
		PendingPlay pending;
		int playedFlag;
		if (AuxSettings.CurrentKind == AnimId.bhx) {
			pending = Actor.Pending;
			playedFlag = 1;
			// A layer that is neither state 0 nor fading out starts fading out, replaying the
			// animator's current clip at the animator's time plus one frame.
			if (SkinLayer.currentState != 0 && SkinLayer.currentState != CSkinMeshLayer.LayerState.FadingOut) {
				SkinLayer.SetState(CSkinMeshLayer.LayerState.FadingOut);
				float layerTime = Animator.GetNormalizedTime(false);
				// A negative time becomes a point 0.0001 before the clip's length.
				if (layerTime < 0f) {
					layerTime = Animations[(int)Animator.CurrentKind].ClipLength - 0.0001f;
				} else {
					layerTime += GameSettings.m_SecondByFrame;
				}
				SkinLayer.animator.Play(Animator.CurrentKind, layerTime, true, 0, 9999f);
				if (IsSpeedScaledAnim(Animator.CurrentKind)) {
					SkinLayer.animator.SetSpeed(pending.Length, Animator.CurrentKind);
				}
			}
		} else {
			PendingPlay layerPending = Actor.Pending;
			// Switching aux on fades the layer in with a fixed-time play of the current clip,
			// followed by Update(0).
			if (SkinLayer.currentState != CSkinMeshLayer.LayerState.FadingIn && SkinLayer.currentState != CSkinMeshLayer.LayerState.Held) {
				SkinLayer.SetState(CSkinMeshLayer.LayerState.FadingIn);
				float layerTime = Animator.GetNormalizedTime(false);
				if (layerTime < 0f) {
					layerTime = Animations[(int)Animator.CurrentKind].ClipLength - 0.0001f;
				}
				SkinLayer.animator.PlayFixed(Animator.CurrentKind, layerTime, 0);
				SkinLayer.animator.Update(0f);
			}
			if (layerPending.PendingKind != AnimId.bhx) {
				float drift = 10f;
				float startTime = UnityEngine.Mathf.Max(0f, layerPending.Delay);
				// drift starts at 10, so a kind change, which skips the time check, counts as
				// large. A replay needs a changed kind or an offset over a quarter frame, and
				// crossfade snapping needs more than 1.25 frames. Example: with a 0.02 s frame,
				// 0.01 s replays unsnapped, while 0.03 s can snap.
				if (layerPending.PendingKind != SkinLayer.animator.CurrentKind || (drift = UnityEngine.Mathf.Abs(startTime - GameSettings.m_SecondByFrame - SkinLayer.animator.GetNormalizedTime(false))) > GameSettings.m_SecondByFrame * 0.25f) {
					bool snap = drift > GameSettings.m_SecondByFrame * 1.25f ? layerPending.UseCrossFade : false;
					// Kinds below HalfRange with AnimTimer of 0 or more blend over the remaining
					// countdown; for example, AnimTimer 6 gives six frame durations. Other kinds
					// pass 9999.
					float blendTime = ((int)layerPending.PendingKind < HalfRange && AnimTimer >= 0) ? AnimTimer * GameSettings.m_SecondByFrame : 9999f;
					SkinLayer.animator.Play(layerPending.PendingKind, startTime, snap, 0, blendTime);
					played |= 1;
				}
				layerPending.PendingKind = AnimId.bhx;
			}
			if (IsSpeedScaledAnim(SkinLayer.animator.CurrentKind)) {
				SkinLayer.animator.SetSpeed(layerPending.Length, SkinLayer.animator.CurrentKind);
			}
			pending = AuxSettings.Pending;
			playedFlag = 2;
		}
		if (pending.PendingKind != AnimId.bhx) {
			float drift = 10f;
			float baseTime = Animations[(int)pending.PendingKind].BaseFrameTime;
			// Delay plus BaseFrameTime is wrapped by the clip length before comparing. A
			// speed-scaled kind that is already current skips the time check and is never resynced
			// by time.
			if (pending.PendingKind != Animator.CurrentKind || (!IsSpeedScaledAnim(Animator.CurrentKind) && (drift = UnityEngine.Mathf.Abs((pending.Delay + baseTime) % Animations[(int)pending.PendingKind].ClipLength - GameSettings.m_SecondByFrame - Animator.GetNormalizedTime(false))) > GameSettings.m_SecondByFrame * 0.25f)) {
				// Returning to the kind played just before (HalfRange or above) resumes from its
				// stored state time. The time since the animator's last update, scaled by 0.001,
				// is added to it.
				if ((int)pending.PendingKind >= HalfRange && pending.PendingKind == Animator.PreviousKind && pending.PendingKind != Animator.CurrentKind) {
					float stateTime = Animator.GetStateTime(pending.PendingKind, false);
					if (stateTime != -1f) {
						pending.Delay = stateTime + 0.001f * Fixed.ddj(CGameTe.MatchTimer, Animator.LastUpdateTime).dde();
					}
				}
				// Past 1.25 frames snap comes from UseCrossFade; for IsHandRight it is whether
				// Delay is before the Infos[0]-and-hiq mark. Without ForceHold any snap is
				// cancelled.
				bool snap;
				if (drift > GameSettings.m_SecondByFrame * 1.25f) {
					snap = pending.UseCrossFade;
				} else if (IsHandRight) {
					snap = (pending.Delay < Fixed.ddo(Animations[(int)pending.PendingKind].Infos[0], FixedFactory.hiq).dde());
				} else {
					snap = false;
				}
				if (!ForceHold) {
					snap = false;
				}
				float blendTime = ((int)pending.PendingKind < HalfRange && AnimTimer >= 0) ? AnimTimer * GameSettings.m_SecondByFrame : 9999f;
				Animator.Play(pending.PendingKind, pending.Delay + baseTime, snap, 0, blendTime);
				played |= playedFlag;
			}
			pending.PendingKind = AnimId.bhx;
		}
		// Speed-scaled kinds get pending.Length as speed even when nothing was replayed.
		if (IsSpeedScaledAnim(Animator.CurrentKind)) {
			Animator.SetSpeed(pending.Length, Animator.CurrentKind);
		}
		// In status id, Actor (i = 0) and AuxSettings (i = 1) below HalfRange whose bit in played
		// is clear get a final resync. The XOR sends Actor to Animator and AuxSettings to
		// SkinLayer while aux is idle, and swaps the pair otherwise.
		if (MatchState2.ieg == MatchState2.EStatus.id) {
			for (int i = 0; i < 2; i++) {
				AnimState state = ((i == 0) ? Actor : AuxSettings);
				if (state.CurrentKind != AnimId.bhx && (int)state.CurrentKind < HalfRange && (played & 1 << i) == 0) {
					CAnimator target = (((i == 0) ^ !(AuxSettings.CurrentKind == AnimId.bhx)) ? Animator : SkinLayer.animator);
					float time = state.Clock.dde();
					float diff;
					if ((diff = UnityEngine.Mathf.Abs(time - GameSettings.m_SecondByFrame - target.GetNormalizedTime(false))) > GameSettings.m_SecondByFrame * 0.25f) {
						target.Play(state.CurrentKind, time, diff > GameSettings.m_SecondByFrame * 1.25f, 0, 9999f);
					}
				}
			}
		}
	}

	/// <summary>
	/// fdq reads the alt input from Action being dot. Other roles need ActionCost 2 with Cooldown
	/// times Physics passing deg, or ActionCost 0 with BaseAngleB passing def and BaseAngleC
	/// failing ddc.
	/// </summary>
	internal bool IsAltShotInput() {
		if (Profile.Soul == PlayerRole.fdq) {
			return Action == PhaseKind.dot;
		}
		return (ActionCost == 2 && Fixed.deg(Cooldown * Physics, 0)) || (ActionCost == 0 && Fixed.def(BaseAngleB, 0) && !Fixed.ddc(BaseAngleC));
	}

	/// <summary>
	/// This needs ActionCost 3 and Cooldown passing ddt against zero.
	/// </summary>
	internal bool IsSpecialShotInput() {
		return ActionCost == 3 && Fixed.ddt(Cooldown, 0);
	}

	/// <summary>
	/// The kind is chosen by ActionState, and the bounds are set alongside it; the assertion checks
	/// that the kind is below AnimOffset before any special offset.
	/// </summary>
	internal AnimId SelectRallyAnim(ref FixedVector anchor, ref FixedVector aim) {
		BallPhysics ball = Court.Ball2;
		bool altShot = IsAltShotInput();
		bool crossSide = false;
		AnimId anim;
		switch (ActionState) {
		case ActionKind.None:
		default: {
			// When anchor.d passes ddw against HeadingLimit and SpinPhase is above 1, bkd is
			// forced with both bounds at 75.
			if (Fixed.ddw(anchor.d, HeadingLimit) && ball.SpinPhase > 1) {
				anim = AnimId.bkd;
				ForwardBound = Fixed.dda(75);
				BackwardBound = Fixed.dda(75);
			} else {
				bool aimAhead = Fixed.ddx(aim.x, anchor.x);
				// The side is the XOR of the aim.x test and the sign of Physics times
				// Modifiers[FrictionDamp]. One side gives bky or 3 plus Modifiers[31]; the other
				// gives blb or Modifiers[32] and sets crossSide.
				if (aimAhead ^ Fixed.ded(Physics * Modifiers[FrictionDamp], 0)) {
					if (altShot) {
						anim = AnimId.bky;
					} else {
						anim = (AnimId)(3 + Modifiers[31].dcm());
					}
				} else {
					crossSide = true;
					if (altShot) {
						anim = AnimId.blb;
					} else {
						anim = (AnimId)Modifiers[32].dcm();
					}
				}
				// The side chosen by the aim.x test gets FrictionDamp, and the other gets the dbi
				// of the back pose's x.
				if (aimAhead) {
					ForwardBound = Fixed.dda(FrictionDamp);
					BackwardBound = FixedMath.dbi(GetBackPose(anim).x);
				} else {
					ForwardBound = FixedMath.dbi(GetBackPose(anim).x);
					BackwardBound = Fixed.dda(FrictionDamp);
				}
			}
			break;
		}
		// For Up, blf or blg becomes blh on alt input, and blh returns to 11 plus Modifiers[32]
		// without it. bli becomes blk on alt input, and blk returns to bli only when Modifiers[31]
		// fails ddc.
		case ActionKind.Up:
			anim = ((Mode == AnimState2.ery) ? Actor.CurrentKind : AnimState);
			switch (NormalizeMode(anim)) {
			case AnimId.blf:
			case AnimId.blg:
				if (altShot) {
					anim = AnimId.blh;
				}
				break;
			case AnimId.blh:
				if (!altShot) {
					anim = (AnimId)(11 + Modifiers[32].dcm());
				}
				break;
			case AnimId.bli:
				if (altShot) {
					anim = AnimId.blk;
				}
				break;
			case AnimId.blk:
				if (!altShot && !Fixed.ddc(Modifiers[31])) {
					anim = AnimId.bli;
				}
				break;
			}
			break;
		case ActionKind.Down:
			anim = ((AnimState == AnimId.bhx) ? Actor.CurrentKind : AnimState);
			break;
		}
		Fixed margin = Fixed.deh(40, Scale2);
		// Before the first bounce and with no action, an aim.y test replaces the kind with 9 when
		// crossSide is set, else with ShortRange, with HalfRange bounds. The test is against
		// RollStart.y with the 40-and-Scale2 margin, or against 640 when there is no bounce step;
		// bkd is left alone.
		if (ball.BounceCount == 0 && ActionState == 0 && ((ball.BounceSteps[0] != -1 && Fixed.ddx(Fixed.ddj(aim.y * Physics, margin), ball.RollStart.y * Physics)) || (ball.BounceSteps[0] == -1 && Fixed.ded(FixedMath.dbi(aim.y), 640))) && anim != AnimId.bkd) {
			anim = (AnimId)(crossSide ? 9 : ShortRange);
			if (Fixed.ddx(aim.x, anchor.x)) {
				ForwardBound = Fixed.dda(HalfRange);
				BackwardBound = FixedMath.dbi(GetBackPose(anim).x);
			} else {
				ForwardBound = FixedMath.dbi(GetBackPose(anim).x);
				BackwardBound = Fixed.dda(HalfRange);
			}
		}
		CAssert.Check(((int)anim < AnimOffset), "SetRallyAnim got wrong anim");
		// The special form is returned only when the clip at kind plus AnimOffset HasSpeed.
		if (IsSpecialShotInput() && (int)anim < AnimOffset && Animations[(int)anim + AnimOffset].HasSpeed()) {
			return (AnimId)((int)anim + AnimOffset);
		}
		return anim;
	}

	/// <summary>
	/// bkd gets 75 for both bounds. Limbs 0 and bjz put FrictionDamp on the side set by the sign
	/// test, with limb 0 flipping it, and other limbs use HalfRange, with bka flipping it. The
	/// other bound is the dbi of the back pose's x.
	/// </summary>
	internal void SetSwingBounds(AnimId anim) {
		Limb limb = GetBoneRig(anim);
		if (limb == Limb.bkd) {
			ForwardBound = Fixed.dda(75);
			BackwardBound = Fixed.dda(75);
			return;
		}
		if (limb == 0 || limb == Limb.bjz) {
			if (Fixed.def(Fixed.deh((limb == 0 ? -1 : 1) * Physics, Modifiers[FrictionDamp]), 0)) {
				ForwardBound = Fixed.dda(FrictionDamp);
				BackwardBound = FixedMath.dbi(GetBackPose(anim).x);
				return;
			}
			ForwardBound = FixedMath.dbi(GetBackPose(anim).x);
			BackwardBound = Fixed.dda(FrictionDamp);
			return;
		}
		if (Fixed.def(Fixed.deh((limb == Limb.bka ? -1 : 1) * Physics, Modifiers[FrictionDamp]), 0)) {
			ForwardBound = Fixed.dda(HalfRange);
			BackwardBound = FixedMath.dbi(GetBackPose(anim).x);
			return;
		}
		ForwardBound = FixedMath.dbi(GetBackPose(anim).x);
		BackwardBound = Fixed.dda(HalfRange);
	}

	/// <summary>
	/// Up kinds are 11 to 16 after NormalizeMode.
	/// </summary>
	internal static bool IsUpAnim(AnimId anim) {
		AnimId normalized = NormalizeMode(anim);
		return (int)normalized >= 11 && (int)normalized <= 16;
	}

	/// <summary>
	/// Down kinds run from AnchorIndex to 22 after NormalizeMode.
	/// </summary>
	internal static bool IsDownAnim(AnimId anim) {
		AnimId normalized = NormalizeMode(anim);
		return (int)normalized >= AnchorIndex && (int)normalized <= 22;
	}

	/// <summary>
	/// These are the speed-scaled kinds 54 to 57, without bmt.
	/// </summary>
	internal static bool IsVariableSpeedAnim(AnimId anim) {
		return (int)anim >= 54 && (int)anim <= 57;
	}

	/// <summary>
	/// The planned stroke starts only when the position test against the ball's CourtMode fails and
	/// the countdown is live. IsHandRight players also need an up kind planned, and Actor must be
	/// below HalfRange, not already on the plan, with something planned.
	/// </summary>
	internal void TriggerPlannedSwing() {
		if (Fixed.ddx(Fixed.ddk(PosY * Physics, FrictionDamp), Court.Ball2.CourtMode * Physics) || AnimTimer == NoCooldown || (IsHandRight && !IsUpAnim(AnimState))) {
			return;
		}
		if ((int)Actor.CurrentKind >= HalfRange) {
			return;
		}
		if (Actor.CurrentKind == AnimState) {
			return;
		}
		if (AnimState == AnimId.bhx) {
			return;
		}
		// LastInputCode is reset and Elevation follows the same rule as the trigger in
		// UpdateAnimation.
		AnimId planned = AnimState;
		LastInputCode = -1;
		AnimId normalized = NormalizeMode(planned);
		if (normalized == AnimId.ble) {
			Elevation = ForehandOffset;
		} else if (normalized == AnimId.bkd) {
			Elevation = BackWallX;
		} else {
			Elevation = Fixed.ddo(HeadingLimit, FixedFactory.dey(105));
		}
		// MoveToZone is tried first, and Actor starts the clip directly only when it returns
		// false. ForceHold, set for an IsHandRight player already in an up kind, later allows
		// SyncAnimators to snap.
		if (MoveToZone(planned, false)) {
			if (IsHandRight && IsUpAnim(Actor.CurrentKind)) {
				ForceHold = true;
			}
		} else {
			Actor.StartAnim(planned, true, default(Fixed), AnimId.bjy);
		}
	}

	/// <summary>
	/// The pose tables repeat every 25 kinds through the unsigned modulo; for example, kind 27
	/// reads entry 2.
	/// </summary>
	internal FixedVector GetFrontPose(AnimId anim) {
		return FrontPoses[(int)((uint)anim % 25u)];
	}

	internal FixedVector GetBackPose(AnimId anim) {
		return BackPoses[(int)((uint)anim % 25u)];
	}

	internal FixedVector GetReturnPose(AnimId anim) {
		return ReturnPoses[(int)((uint)anim % 25u)];
	}

	/// <summary>
	/// Switches a running stroke (Mode ery, not IsHandRight) between its plain and alt forms, or
	/// into its special form, through MoveToZone.
	/// </summary>
	internal void UpdateSwingVariant() {
		AnimId next = AnimId.bhx;
		if (Mode != AnimState2.ery || IsHandRight) {
			return;
		}
		bool altShot;
		bool special;
		// While LobCount is nonzero and AnimTimer is below Delay, the input comes from a Schedules
		// slot with the same tests as the live input. The index wraps with & 31; for example,
		// CallKind 5, AnimTimer 2 and Delay 10 give -3 & 31 = 29.
		if (Court.LobCount != 0 && AnimTimer < Delay) {
			AnimSlot slot = Schedules[(Court.CallKind + AnimTimer - Delay) & 31];
			altShot = ((slot.Fire == 2 && Fixed.deg(slot.Current * Physics, 0)) || (slot.Fire == 0 && Fixed.def(slot.Previous, 0) && !Fixed.ddc(slot.Default)));
			special = (slot.Fire == 3 && Fixed.ddt(slot.Current, 0));
		} else {
			altShot = IsAltShotInput();
			special = IsSpecialShotInput();
		}
		AnimId baseAnim = Actor.CurrentKind;
		bool mirrored;
		// Kinds from AnimOffset up to HalfRange are reduced to their base kind and flagged as
		// mirrored.
		if ((int)baseAnim >= AnimOffset && (int)baseAnim < HalfRange) {
			baseAnim = (AnimId)((int)baseAnim - AnimOffset);
			mirrored = true;
		} else {
			mirrored = false;
		}
		// With alt input, 0 or bla moves to blb, and bjz or blc to bky. Without it, blb and bky
		// return to the modifier-chosen kinds that SelectRallyAnim uses.
		if (altShot) {
			if (baseAnim != AnimId.blb && baseAnim != AnimId.bky) {
				if (baseAnim == 0 || baseAnim == AnimId.bla) {
					next = AnimId.blb;
				} else if (baseAnim == AnimId.bjz || baseAnim == AnimId.blc) {
					next = AnimId.bky;
				}
			}
		} else if (baseAnim == AnimId.blb) {
			next = (AnimId)Modifiers[32].dcm();
		} else if (baseAnim == AnimId.bky) {
			next = (AnimId)(3 + Modifiers[31].dcm());
		}
		// If nothing changed, this reduces to special and not mirrored: a plain stroke whose
		// special clip HasSpeed is re-entered in its special form.
		if (next == AnimId.bhx && (mirrored ^ special) && special && (int)baseAnim >= 0 && (int)baseAnim < AnimOffset && Animations[(int)baseAnim + AnimOffset].HasSpeed()) {
			next = baseAnim;
		}
		if (next != AnimId.bhx) {
			// The offset is applied only when that special clip HasSpeed, and MoveToZone is then
			// called with true.
			if (special && Animations[(int)next + AnimOffset].HasSpeed()) {
				next = (AnimId)((int)next + AnimOffset);
			}
			MoveToZone(next, true);
		}
	}
}
