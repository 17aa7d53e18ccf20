internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Keeps Anchor.x in step with the active pose. The old pose's GetFrontPose x times Physics
	/// goes through Fixed.ddi and the new pose's through Fixed.ddj, so a pose switch moves the
	/// anchor by the difference between the two. Returns true only on the restart path, which needs
	/// mode ct.ery and Fixed.ddv holding between the clip's Infos[0] and AnimTimer converted with
	/// FrameTimeMs. Every other call returns false.
	/// </summary>
	internal bool MoveToZone(global::AnimId rPlayer, bool bAction = true)
	{
		if (Mode == ct.ery && Fixed.ddv(Animations[(int)rPlayer].Infos[0], Fixed.deh(AnimTimer, global::CGameTe.FrameTimeMs)))
		{
			// The restart offset uses the same Infos[0] and the time one frame earlier (AnimTimer
			// - 1), combined with FixedFactory.hio and passed through Fixed.ddf into StartAnim.
			Fixed val = Fixed.ddi(Fixed.ddj(Animations[(int)rPlayer].Infos[0], Fixed.deh(AnimTimer - 1, global::CGameTe.FrameTimeMs)), FixedFactory.hio);
			Actor.StartAnim(rPlayer, true, Fixed.ddf(val), global::AnimId.bjy);
			// On this path the offset taken out is CurrentFacing's, not AnimState's as on the
			// other path. SetSwingBounds runs after it is taken out and before the new one goes
			// in.
			ref Fixed reference = ref Anchor.x;
			reference = Fixed.ddi(reference, GetFrontPose(CurrentFacing).x * Physics);
			if (bAction)
			{
				SetSwingBounds(rPlayer);
			}
			ref Fixed reference2 = ref Anchor.x;
			reference2 = Fixed.ddj(reference2, GetFrontPose(rPlayer).x * Physics);
			// Both CurrentFacing and AnimState become rPlayer, so the next call takes out this
			// pose's offset.
			CurrentFacing = (AnimState = rPlayer);
			return true;
		}
		// ResetState sets AnimState to bhx. In that state no earlier offset is taken out and only
		// the new one is applied.
		if (AnimState != global::AnimId.bhx)
		{
			ref Fixed reference3 = ref Anchor.x;
			reference3 = Fixed.ddi(reference3, GetFrontPose(AnimState).x * Physics);
		}
		ref Fixed reference4 = ref Anchor.x;
		reference4 = Fixed.ddj(reference4, GetFrontPose(rPlayer).x * Physics);
		AnimState = rPlayer;
		// Leaving mode ct.ery switches to ct.oz. Unless the actor's current clip is
		// variable-speed, the actor restarts on AuxSettings.CurrentKind, or on clip 58 when that
		// is bhx.
		if (Mode == ct.ery)
		{
			Mode = ct.oz;
			if (!IsVariableSpeedAnim(Actor.CurrentKind))
			{
				Actor.StartAnim((global::AnimId)((AuxSettings.CurrentKind != global::AnimId.bhx) ? ((int)AuxSettings.CurrentKind) : 58), true, default(Fixed), global::AnimId.bjy);
			}
		}
		if (bAction)
		{
			SetSwingBounds(rPlayer);
		}
		return false;
	}

	internal void UpdateBodyLean(bool bWire = false)
	{
		SpineBone.bone.localPosition = HandDirection;
		ChestBone.bone.localPosition = HandUp;
		// TurnLatched is consumed once: CaptureStartA runs and LatchTime is stamped from
		// MatchTimer and FrameTimeMs. UpdateFrame later measures its blend fraction from this
		// LatchTime.
		if (TurnLatched)
		{
			CaptureStartA();
			TurnLatched = false;
			LatchTime = Fixed.ddj(global::CGameTe.MatchTimer, global::CGameTe.FrameTimeMs);
		}
		// UpdateFrame sets IsLocked after CaptureStartB and BlendUnanimated. RestoreEndB pairs
		// with that call here, and clearing the flag makes it run once per blended frame.
		if (IsLocked)
		{
			RestoreEndB();
			IsLocked = false;
		}
		// Stops in any mode other than ct.ery, or when AnimTimer equals NoCooldown, the value
		// EnterIdle sets. Either way FootState.Stiffness and both animator blends are left as they
		// were.
		if (Mode != ct.ery || AnimTimer == NoCooldown)
		{
			return;
		}
		CAnim3D cAnim3D = Animations[(int)Actor.CurrentKind];
		if (cAnim3D.IsFlagged)
		{
			// While the second ball is Bounced, Stiffness keeps its previous value, and that old
			// value is still pushed to both animators below.
			if (Court.Ball2.BallState != global::BallPhysics.BallState2.Bounced)
			{
				// During replay recording the height comes from this slot's replay entry
				// (Side.Left). Otherwise it comes from the ball's predicted step at AnimTimer
				// (Side.None).
				float y = global::CObject3D.ToUnityVector(GetTargetPosition(global::CGameTe.ReplaySystem.IsRecording ? Side.Left : Side.None)).y;
				float kc = cAnim3D.SmoothSettings[0].Target;
				// Heights below SmoothSettings[0].Target use the negated SmoothSettings[1] curve;
				// heights at or above it use SmoothSettings[2]. Each side yields 0 when the clip
				// lacks the matching strike flag; for example, a y under the target with
				// HasLowStrike false gives 0.
				FootState.Stiffness = ((y < kc) ? ((!cAnim3D.HasLowStrike) ? 0f : (0f - cAnim3D.SmoothSettings[1].Evaluate(y, kc))) : ((!cAnim3D.HasHighStrike) ? 0f : cAnim3D.SmoothSettings[2].Evaluate(y, kc)));
			}
		}
		else
		{
			FootState.Stiffness = 0f;
		}
		// The same value drives the main Animator and the skin layer's animator, keeping the two
		// in step.
		Animator.SetBlend(FootState.Stiffness);
		SkinLayer.animator.SetBlend(FootState.Stiffness);
	}

	/// <summary>
	/// Side.Right returns the ball's current state and Side.Left this slot's replay entry. Any
	/// other value, Side.None included, falls through to the ball's predicted step at AnimTimer.
	/// </summary>
	internal FixedVector GetTargetPosition(Side location)
	{
		switch (location)
		{
		case Side.Right:
			return Court.Ball2.State;
		case Side.Left:
			return global::CGameTe.ReplaySystem.StateEntries[CourtSlot].PosA;
		}
		return Court.Ball2.GetStep(AnimTimer, true, true).Pos;
	}

	/// <summary>
	/// ResetRacketScale and SyncFollowerTransform run on every call. The pose work between them is
	/// skipped while the replay system records without player changes.
	/// </summary>
	internal void UpdateFrame(bool bUpdateVisual = true)
	{
		ResetRacketScale();
		if (!(global::CGameTe.ReplaySystem.IsRecording && !global::CGameTe.ReplaySystem.HasPlayerChanges))
		{
			ApplyMirrorPose();
			if (HasRacket)
			{
				// num is the time since LatchTime, taken from MatchTimer and LatchTime, put
				// through Fixed.dek with BaseSpeed, and read as a float.
				float num = Fixed.dek(Fixed.ddj(global::CGameTe.MatchTimer, LatchTime), BaseSpeed).dde();
				// Below 1, the unanimated blend runs at that fraction and IsLocked makes the next
				// UpdateBodyLean call RestoreEndB. At 1 or more the racket phase ends and
				// ForceHold is set instead.
				if (num < 1f)
				{
					CaptureStartB();
					BlendUnanimated(num);
					IsLocked = true;
				}
				else
				{
					HasRacket = false;
					ForceHold = true;
				}
			}
			if (bUpdateVisual)
			{
				UpdateIkSolver();
			}
		}
		SyncFollowerTransform();
	}

	/// <summary>
	/// Copies world position and rotation, not local values, from the bone SelectThrowAction picks,
	/// so ShoulderBone matches it whatever its parent is.
	/// </summary>
	internal void SyncFollowerTransform()
	{
		if (ShoulderBone != null)
		{
			SkinMeshRig.BoneEntry entry = SelectThrowAction();
			ShoulderBone.bone.position = entry.bone.position;
			ShoulderBone.bone.rotation = entry.bone.rotation;
		}
	}

	internal void ShowSideModels()
	{
		LeftFootShadow.Instance.SetActive(true);
		RightFootShadow.Instance.SetActive(true);
	}

	internal void HideSideModels(bool bForce = false)
	{
		// Shadows are hidden only when Profile.Soul is nonzero or bForce is set. ShowSideModels
		// has no such condition.
		if ((byte)Profile.Soul != 0 || bForce)
		{
			LeftFootShadow.Instance.SetActive(false);
			RightFootShadow.Instance.SetActive(false);
		}
	}

	internal void UpdateMarkerPosition(bool bShadowOnly = false)
	{
		// InterpolatePose runs on every call, shadow-only ones included.
		InterpolatePose(global::CGameTe.InterpolationAlpha, 0.5f);
		// Only at ShadowQuality 0 is the shadow object moved. It takes bones[1]'s world x and z at
		// height 0.005, plus the player's local rotation.
		if (!bShadowOnly && (int)global::CGameTe.ShadowQuality == 0)
		{
			UnityEngine.Vector3 position = bones[1].bone.position;
			position.y = 0.005f;
			ShadowObject.Transform.localPosition = position;
			ShadowObject.Transform.localRotation = Transform.localRotation;
		}
	}

	internal void DeferOrStart(bool bLater = false)
	{
		// Nothing happens unless the court camera is smoothed. In that case bLater sets eaj
		// instead of calling ShiftPoses right away.
		if (Court.IsCameraSmoothed)
		{
			if (bLater)
			{
				eaj = true;
			}
			else
			{
				ShiftPoses();
			}
		}
	}

	internal void UpdateAimRotation(int iOrientation = -1, bool force = false)
	{
		// force bypasses the smoothed-camera check, and UpdateViewAngle always passes true.
		if (!Court.IsCameraSmoothed && !force)
		{
			return;
		}
		// Height comes from PosD and depth from PosY. When bph is set in Court.Ball the height
		// rises by 15 before the 0.01 scale, which is 0.15 in scene units.
		float num = PosD.dde();
		if ((Court.Ball & global::CourtFlags.bph) != 0)
		{
			num += 15f;
		}
		Transform.localPosition = new UnityEngine.Vector3(PosX.dde(), num, PosY.dde()) * 0.01f;
		if (Court.IsLastRallyShot && Court.IsCameraLocked && Profile.Soul == PlayerRole.fdp && IsDiving)
		{
			// Blends toward the pivot over ten steps of GuessedFrames, ending at 0.2 with an action and 0.15
			// without.
			float num2 = UnityEngine.Mathf.Lerp(1f, (ActionCost != 0) ? 0.2f : 0.15f, UnityEngine.Mathf.Min(1f, (float)GuessedFrames / 10f));
			// At GuessedFrames 0 the fraction is 1 and the position stays put. At 5 frames with an
			// action the fraction is 0.6, placing the player 60% of the way from Pivot to the
			// computed spot.
			Transform.localPosition = UnityEngine.Vector3.Lerp(Pivot, Transform.localPosition, num2);
		}
		// MomentumScale saturates at 1 once Momentum2 reaches 0.15; a value of 0.075 gives 0.5.
		MomentumScale = UnityEngine.Mathf.Min(1f, Momentum2.dde() / 0.15f);
		// Heading uses 4096 units per turn, since 0.087890625 is 360/4096. Without an explicit
		// iOrientation the angle is 1024*(1+Physics.Value) minus Heading; with Physics.Value 1 and
		// Heading 0 that is 2048 units, or 180 degrees.
		float num3 = ((iOrientation != -1) ? iOrientation : (1024 * (1 + Physics.Value) - Heading.dde()));
		Transform.localEulerAngles = new UnityEngine.Vector3(0f, num3 * 0.087890625f, 0f);
	}

	internal void UpdateViewAngle(int iOrientation = -1, bool bfadeIn = false)
	{
		// A nonzero replay mode always forces UpdateAimRotation. Outside replays, bfadeIn switches
		// to pose interpolation instead.
		if (global::CGameTe.CurrentReplayMode != 0)
		{
			UpdateAimRotation(iOrientation, true);
		}
		else if (bfadeIn)
		{
			if (Court.IsLastRallyShot && Court.IsPlaybackPaused)
			{
				DeferOrStart();
			}
			bfadeIn = InterpolatePose(global::CGameTe.InterpolationAlpha, 0.5f);
		}
		else
		{
			UpdateAimRotation(iOrientation, true);
		}
	}

	/// <summary>
	/// Fills ActionCost, CarryPower and Cooldown for the frame from one of three sources. The first
	/// attached input uses the mouse, a paused replay in status acz borrows the replay court's
	/// player, and other devices use buttons and sticks. Dead zones and ComputeAim then apply, and
	/// for the active slot the last action can be held or replayed for a time window.
	/// </summary>
	internal void ProcessInput(global::CTooInterface pbInput)
	{
		// Every axis contribution is multiplied by this sign, so axis input follows the camera
		// side reported by GetFacingDirection.
		int num = GetFacingDirection();
		Interface = pbInput;
		if (pbInput == GameSettings.m_pAttachedInput[0])
		{
			// Precedence groups this as b12 | (bBody << 1) | (b14 * 3). If GetDown returns 0 or 1,
			// button 12 alone gives 1, BodyRadius alone gives 2, and 14 gives 3 whatever else is
			// held.
			ActionCost = pbInput.GetDown(12, false) | pbInput.GetDown(BodyRadius, false) << 1 | pbInput.GetDown(14, false) * 3;
			if (!global::CGameTe.MouseAimEntry.cmf())
			{
				float num2 = GameSettings.m_MouseSens * 5f * (float)num;
				// Halving before adding the new delta makes older mouse motion fade; a steady
				// delta d settles at 2d.
				BlendWeight *= 0.5f;
				BlendSpeed *= 0.5f;
				BlendWeight += (pbInput.GetAxis(3) - pbInput.GetAxis(2)) * num2;
				BlendSpeed += (pbInput.GetAxis(0) - pbInput.GetAxis(1)) * num2;
				// Vertical motion under 2.5 is zeroed. Either value must exceed 3 in magnitude to
				// produce output, mapped as value/5 clamped to ±1: BlendWeight 4 gives 0.8, 7
				// gives 1, and 2.8 gives FixedFactory.him.
				if (UnityEngine.Mathf.Abs(BlendSpeed) < 2.5f)
				{
					BlendSpeed = 0f;
				}
				CarryPower = ((UnityEngine.Mathf.Abs(BlendWeight) > 3f) ? Fixed.dcu(UnityEngine.Mathf.Clamp(BlendWeight / 5f, -1f, 1f)) : FixedFactory.him);
				Cooldown = ((UnityEngine.Mathf.Abs(BlendSpeed) > 3f) ? Fixed.dcu(UnityEngine.Mathf.Clamp(BlendSpeed / 5f, -1f, 1f)) : FixedFactory.him);
			}
			else if (MatchState2.ieg == MatchState2.EStatus.acz && global::CGameTe.ReplayCourt.IsPaused)
			{
				// The replay copy of this slot does the aim work, because ApplyAimInput reads and
				// writes that player's own state. Its ActionCost, CarryPower and Cooldown are
				// saved first, and our ActionCost is lent to it for the mode choice. The results
				// are copied here and its three values restored.
				PlayerController replayPlayer = global::CGameTe.ReplayCourt.Players[CourtSlot];
				int num3 = replayPlayer.ActionCost;
				Fixed hbVal = replayPlayer.CarryPower;
				Fixed val = replayPlayer.Cooldown;
				replayPlayer.ActionCost = ActionCost;
				replayPlayer.ApplyAimInput(pbInput, Fixed.dda(num), Court.AimController);
				CarryPower = replayPlayer.CarryPower;
				Cooldown = replayPlayer.Cooldown;
				replayPlayer.CarryPower = hbVal;
				replayPlayer.Cooldown = val;
				replayPlayer.ActionCost = num3;
			}
			else
			{
				ApplyAimInput(pbInput, Fixed.dda(num), Court.AimController);
			}
		}
		else
		{
			// Non-mouse devices start from the sticks: axes 3 minus 2 go to CarryPower and axes 1
			// minus 0 to Cooldown, each times the facing sign.
			ActionCost = 0;
			CarryPower = Fixed.dcu((pbInput.GetAxis(3) - pbInput.GetAxis(2)) * (float)num);
			Cooldown = Fixed.dcu((pbInput.GetAxis(1) - pbInput.GetAxis(0)) * (float)num);
			// flag needs an active seat plus one of two things. Either action mode is bkv in phase
			// bjw (or with a nonzero call index and a Hazard shot), or the phase is bju.
			bool flag = Court.ActiveSeat != -1 && ((Court.ActionMode == global::ActionKind.bkv && (Court.Phase == global::MatchPhase.bjw || (Court.CallIndex != 0 && Court.Ball2.ShotMode == global::GameMode2.Hazard))) || Court.Phase == global::MatchPhase.bju);
			if (flag)
			{
				// The first pressed of buttons 8 to 11 wins and sets ActionCost 4 with a single
				// axis at ±Physics. Button 8 gives +CarryPower, 9 gives +Cooldown, 10 gives
				// −CarryPower and 11 gives −Cooldown.
				for (int i = 0; i < 4; i++)
				{
					if (pbInput.GetDown(8 + i, false) > 0)
					{
						ActionCost = 4;
						Cooldown = Fixed.dda(0);
						CarryPower = Fixed.dda(0);
						switch (i)
						{
						case 0:
							CarryPower = Fixed.dda(1 * Physics);
							break;
						case 1:
							Cooldown = Fixed.dda(1 * Physics);
							break;
						case 2:
							CarryPower = Fixed.dda(-1 * Physics);
							break;
						case 3:
							Cooldown = Fixed.dda(-1 * Physics);
							break;
						}
						break;
					}
				}
			}
			if (ActionCost == 0)
			{
				int num4 = +Physics;
				// At most two passes do work. Only a pass with flag2 set continues after finding
				// nothing, and flag2 can hold only when j is 0.
				for (int j = 0; j < ConfigStore.dzl(IsMirrored) + 1; j++)
				{
					// flag2 selects the three buttons from 23 for the active slot's first pass
					// while ActionMode is below bkv; otherwise the nine buttons from 12 are used.
					bool flag2 = Court.ActionMode < global::ActionKind.bkv && CourtSlot == Court.ActiveIndex && j == 0;
					int num5 = -1;
					int num6 = 999;
					int num7 = (flag2 ? 3 : 9);
					int num8 = (flag2 ? 23 : 12);
					for (int k = 0; k < num7; k++)
					{
						// A pressed button with hbl false is taken at once. Among those with hbl
						// set, the smallest hbi wins, and an equal hbi keeps the earlier button.
						if (pbInput.GetDown(num8 + k, true) > 0)
						{
							global::ButtonState button = pbInput.InputStates[num8 + k];
							if (!button.hbl)
							{
								num5 = k;
								break;
							}
							if (num5 < 0 || button.hbi < num6)
							{
								num5 = k;
								num6 = button.hbi;
							}
						}
					}
					if (num5 >= 0)
					{
						global::ControlInput cf = ShotInputs[num5];
						// In flag2 mode the button index gives ActionCost 1 to 3, and Cooldown
						// comes from axes 22 and 21. Otherwise ShotInputs maps the button to its
						// own ActionCost and an axis scaled by Physics.
						if (flag2)
						{
							Cooldown = Fixed.dei(Fixed.dcu(pbInput.GetAxis(22) - pbInput.GetAxis(21)), num);
							ActionCost = num5 + 1;
						}
						else
						{
							Cooldown = Fixed.dda((0f - cf.Axe) * (float)num4);
							Cooldown = Fixed.dda((0f - cf.Axe) * (float)num4);
							ActionCost = cf.Button;
						}
						break;
					}
					if (!flag2)
					{
						break;
					}
				}
				// Outside flag mode, any of buttons 8 to 11 still gives ActionCost 1 when nothing
				// else was chosen.
				if (ActionCost == 0 && !flag)
				{
					for (int l = 0; l < 4; l++)
					{
						if (pbInput.GetDown(8 + l, false) > 0)
						{
							ActionCost = 1;
						}
					}
				}
			}
		}
		float spread;
		// With an action, dead zones apply per axis and spread is 0. Without one, the raw axes go
		// to ComputeAim with the device's AimSpread. LastStepX and LastStepY record the values
		// before ComputeAim changes them.
		if (ActionCost != 0)
		{
			if (FixedMath.dbi(CarryPower).dde() < pbInput.DeadZone)
			{
				CarryPower = Fixed.dda(0);
			}
			if (FixedMath.dbi(Cooldown).dde() < pbInput.DeadZone)
			{
				Cooldown = Fixed.dda(0);
			}
			spread = 0f;
			LastStepX = CarryPower.dde();
			LastStepY = Cooldown.dde();
		}
		else
		{
			spread = pbInput.AimSpread;
			LastStepX = CarryPower.dde();
			LastStepY = Cooldown.dde();
		}
		NetworkMatchSession.PackedPlayerInput.ComputeAim(ref CarryPower, ref Cooldown, spread, out PhaseCount, out PhaseTarget, ref StrideTime, ref TurnSpeed);
		// The hold logic below applies only to the active slot in phase 0 while ActionMode is
		// below bkv.
		if (Court.Phase != 0 || Court.ActionMode >= global::ActionKind.bkv || CourtSlot != Court.ActiveIndex)
		{
			return;
		}
		if (ActionCost == 0)
		{
			// With no action this frame, a stored PhaseTime keeps being reported with its saved
			// axes while Fixed.ddx holds for MatchTimer against AimX offset by 750. AimX is
			// stamped on the first idle frame. Once the test fails, both stamps and PhaseTime
			// clear.
			if (PhaseTime == 0)
			{
				return;
			}
			if (!Fixed.ddc(AimX))
			{
				AimX = global::CGameTe.MatchTimer;
			}
			if (Fixed.ddx(global::CGameTe.MatchTimer, Fixed.ddk(AimX, 750)))
			{
				ActionCost = PhaseTime;
				CarryPower = TurnAccel;
				Cooldown = TurnDamping;
			}
			else
			{
				AimX = (AimY = Fixed.dda(0));
				PhaseTime = 0;
			}
		}
		else if (ActionCost != PhaseTime)
		{
			// A new action replaces the stored one at once unless the stored one is 3. Action 3 is
			// held the same way for a window of MaxSpeed from AimY, after which the new action is
			// stored. For example, with 3 stored, an input of 1 keeps reporting 3 during the
			// window.
			if (PhaseTime != 3)
			{
				PhaseTime = ActionCost;
				TurnAccel = CarryPower;
				TurnDamping = Cooldown;
				return;
			}
			if (!Fixed.ddc(AimY))
			{
				AimY = global::CGameTe.MatchTimer;
			}
			if (Fixed.ddx(global::CGameTe.MatchTimer, Fixed.ddk(AimY, MaxSpeed)))
			{
				ActionCost = PhaseTime;
				CarryPower = TurnAccel;
				Cooldown = TurnDamping;
			}
			else
			{
				AimY = (AimX = Fixed.dda(0));
				PhaseTime = ActionCost;
			}
		}
	}

	internal void ApplyAimInput(global::CTooInterface pbInput, Fixed rVisualSpeed, ObjectSet visualMouse)
	{
		// The aim cursor runs in one of three modes, and its movement becomes CarryPower and
		// Cooldown. dpl applies while a menu is open, dpo while an action, button 12 or
		// BlendMedium is pressed, and dpp otherwise.
		AimMode mode = (GameSettings.m_Menu != 0) ? AimMode.dpl : ((ActionCost != 0 || pbInput.GetDown(12, false) != 0 || pbInput.GetDown(BlendMedium, false) != 0) ? AimMode.dpo : AimMode.dpp);
		// Mode-entry work runs only on a change: leaving dpl shows the body and entering dpo
		// starts from Anchor2. Entering dpp recentres x and d, sets y to (-1829 * Physics) >> 1
		// and clears StrikeY. The shift rounds down, so Physics 1 gives -915 and Physics -1 gives
		// 914.
		if (mode != visualMouse.Aiming)
		{
			if (mode == AimMode.dpl)
			{
				visualMouse.Body.SetActive(false);
			}
			else
			{
				if (visualMouse.Aiming == AimMode.dpl)
				{
					visualMouse.Body.SetActive(true);
				}
				if (mode == AimMode.dpo)
				{
					visualMouse.Position = Anchor2;
				}
				else
				{
					visualMouse.Position.x = (visualMouse.Position.d = Fixed.dda(0));
					visualMouse.Position.y = Fixed.dda((-1829 * Physics) >> 1);
					visualMouse.StrikeY = 0f;
				}
			}
			visualMouse.Aiming = mode;
		}
		// Only the active slot in phase 0 in dpp mode gets a radius, from the ball's HeightLimitB
		// times Physics. Its y is also forced to -640 * Physics on each call.
		if (mode == AimMode.dpp && Court.Phase == 0 && CourtSlot == Court.ActiveIndex)
		{
			visualMouse.Radius = Court.Ball2.HeightLimitB * Physics;
			visualMouse.Position.y = Fixed.dda(-640 * Physics);
		}
		else
		{
			visualMouse.Radius = 0f;
		}
		float num = GameSettings.m_MouseSens * 5f;
		// Horizontal mouse motion moves x by sensitivity times 5 with rVisualSpeed, and the result
		// is always clamped to -900..900.
		visualMouse.Position.x = FixedMath.dbj(Fixed.ddi(visualMouse.Position.x, Fixed.ddo(Fixed.dcu((pbInput.GetAxis(3) - pbInput.GetAxis(2)) * num), rVisualSpeed)), Fixed.dda(-900), Fixed.dda(900));
		Fixed val = Fixed.ddf(Fixed.dcu((pbInput.GetAxis(0) - pbInput.GetAxis(1)) * num));
		if (mode == AimMode.dpo)
		{
			global::OverviewCamera aay = global::CGameTe.MainCamera;
			// fPositionX is the projected screen x before y moves. It is used below to measure the
			// sideways screen shift caused by the y move.
			Court.ProjectToScreen(aay, visualMouse.Position.x.dde(), visualMouse.Position.y.dde(), visualMouse.Position.d.dde(), out var fPositionX, out var _);
			visualMouse.Position.y = Fixed.ddi(visualMouse.Position.y, Fixed.ddo(Fixed.dei(val, 2), rVisualSpeed));
			// y times Physics is held between BaseSpeed and 1800. The bound is written back times
			// Physics, so the sign follows the side.
			if (Fixed.ded(visualMouse.Position.y * Physics, BaseSpeed))
			{
				visualMouse.Position.y = Fixed.dda(BaseSpeed * Physics);
			}
			if (Fixed.def(visualMouse.Position.y * Physics, 1800))
			{
				visualMouse.Position.y = Fixed.dda(1800 * Physics);
			}
			// With the camera mode value under 5 and vertical motion present, x shifts by the
			// screen-x difference before and after the y move. That difference is scaled by the
			// camera's sensor, zoom, aspect and 2.4, then x is clamped again.
			if (global::CGameTe.CameraModeEntry.cmc() < 5.0 && Fixed.ddu(FixedMath.dbi(val), 0))
			{
				float scale = Court.ProjectToScreen(aay, visualMouse.Position.x.dde(), visualMouse.Position.y.dde(), visualMouse.Position.d.dde(), out var fPositionVZ, out var _);
				visualMouse.Position.x = FixedMath.dbj(Fixed.ddi(visualMouse.Position.x, Fixed.dcu((fPositionX - fPositionVZ) * scale / (aay.SensorScale * aay.Zoom * 2.4f * aay.Aspect))), Fixed.dda(-900), Fixed.dda(900));
			}
			// When TryAdvanceMove accepts the cursor position, both axes are zeroed and the rest
			// is skipped.
			if (TryAdvanceMove(visualMouse.Position, true, 0))
			{
				CarryPower = (Cooldown = Fixed.dda(0));
				return;
			}
		}
		else
		{
			CarryPower = Fixed.dda(0);
			// Index is a counter between -5 and 5 that paces steps of CarryPower against
			// BaseAngleA. A step goes out only when Index's sign allows it, Index walks one unit
			// toward 0 per call, and the opposite condition resets it to ±5. The negative-x branch
			// mirrors this with the signs swapped.
			if (Fixed.def(visualMouse.Position.x, 0))
			{
				if (Fixed.ddy(BaseAngleA, visualMouse.Position.x) || visualMouse.Index < 0)
				{
					if (visualMouse.Index <= 0)
					{
						CarryPower = Fixed.dda(1);
						if (Fixed.ddv(BaseAngleA, visualMouse.Position.x))
						{
							if (visualMouse.Index != 0)
							{
								visualMouse.Index++;
							}
						}
						else
						{
							visualMouse.Index = -5;
						}
					}
					else
					{
						visualMouse.Index--;
					}
				}
				else
				{
					visualMouse.Index = 5;
				}
			}
			else if (Fixed.ded(visualMouse.Position.x, 0))
			{
				if (Fixed.ddv(BaseAngleA, visualMouse.Position.x) || visualMouse.Index > 0)
				{
					if (visualMouse.Index >= 0)
					{
						CarryPower = Fixed.dda(-1);
						if (Fixed.ddy(BaseAngleA, visualMouse.Position.x))
						{
							if (visualMouse.Index != 0)
							{
								visualMouse.Index--;
							}
						}
						else
						{
							visualMouse.Index = 5;
						}
					}
					else
					{
						visualMouse.Index++;
					}
				}
				else
				{
					visualMouse.Index = -5;
				}
			}
			val = Fixed.ddo(val, rVisualSpeed);
			// Vertical motion accumulates at half scale into StrikeY within ±150. Cooldown is -1
			// above SwingSpeed, +1 below -75 and 0 between; for example, StrikeY 100 with
			// SwingSpeed 75 gives -1.
			visualMouse.StrikeY = UnityEngine.Mathf.Clamp(visualMouse.StrikeY + val.dde() * 0.5f, -150f, 150f);
			Cooldown = Fixed.dda((visualMouse.StrikeY > (float)SwingSpeed) ? (-1) : ((visualMouse.StrikeY < -75f) ? 1 : 0));
		}
	}

	internal int GetFacingDirection()
	{
		// Only 1 or -1 is returned, and ProcessInput multiplies every axis by it.
		int result = 1;
		if (Court.CameraMode == global::CCourt.CameraMode2.SecondServe)
		{
			if (MatchState2.ieg == MatchState2.EStatus.acz && Court.CameraMode == global::CCourt.CameraMode2.Finished)
			{
				if (global::CGameTe.MainCamera.CameraOffset.z > 0f)
				{
					result = -1;
				}
				if (Court.IsFlagSet() && (CourtSlot & 1) != 0)
				{
					result *= -1;
				}
			}
			else if (Physics > 0)
			{
				result = -1;
			}
		}
		else if (global::CGameTe.MainCamera.CameraOffset.z > 0f)
		{
			// Outside SecondServe, the sign is -1 whenever the main camera's offset z is positive.
			result = -1;
		}
		return result;
	}

	internal void RecordInputFrame(bool bMaster = false)
	{
		// Schedules works as a 32-slot ring because the index is masked with 0x1F; CallKind 33
		// with ConfigStore.dzl of 0 writes slot 1.
		AnimSlot aj3 = Schedules[(Court.CallKind + ConfigStore.dzl(bMaster)) & 0x1F];
		aj3.Fire = (sbyte)ActionCost;
		aj3.Start = CarryPower;
		aj3.Current = Cooldown;
		aj3.Target = BaseAngleA;
		aj3.Previous = BaseAngleB;
		aj3.Default = BaseAngleC;
	}

	internal void ReplayInputFrame(bool bRedo = false)
	{
		// Reads back a frame stored by RecordInputFrame: Delay slots behind CallKind normally, or
		// one ahead when redoing. A Delay of 0 does nothing, and a redo needs a nonzero LobCount
		// and role fdp.
		if (Delay == 0 || (bRedo && (Court.LobCount == 0 || Profile.Soul != PlayerRole.fdp)))
		{
			return;
		}
		int num = Court.CallKind;
		if (!bRedo)
		{
			num -= Delay;
		}
		else
		{
			num++;
		}
		// The mask also wraps negative indices, so CallKind 2 with Delay 5 reads slot 29.
		AnimSlot aj3 = Schedules[num & 0x1F];
		ActionCost = aj3.Fire;
		CarryPower = aj3.Start;
		Cooldown = aj3.Current;
		BaseAngleA = aj3.Target;
		BaseAngleB = aj3.Previous;
		BaseAngleC = aj3.Default;
	}

	internal bool IsLocallyControlled()
	{
		// True for the fdp player on the primary input who is not diving. In a qualifier it is
		// also true for an fdq player whose tour entry is human. The ReportAchievement methods
		// count only in these cases.
		if ((Profile.Soul == PlayerRole.fdp && Interface == GameSettings.m_pInput[0] && !IsDiving) || (global::CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier && Profile.Soul == PlayerRole.fdq && Bank.TourNum != -1 && global::CGame.WorldTour.GetPlayer(Bank.TourNum).Human))
		{
			return true;
		}
		return false;
	}

	internal void ReportAchievementStat(global::EAchievementStat rAchievementStat)
	{
		if (IsLocallyControlled())
		{
			AchievementTracker.dyf(rAchievementStat, 1, true);
		}
	}

	internal void ReportAchievementStatValue(global::EAchievementStat rAchievementStat, float rvAmmount)
	{
		if (IsLocallyControlled())
		{
			AchievementTracker.AddValue(rAchievementStat, rvAmmount, true);
		}
	}

	internal void ReportAchievement(global::EAchievement rAchievement)
	{
		if (IsLocallyControlled())
		{
			AchievementTracker.dxx(rAchievement);
		}
	}

	internal static void RenderAtPosition(ClipSelector g, ref FixedVector position, Fixed rvYaw)
	{
		g.SetRotation(position, FixedMath.dca(Fixed.ddf(rvYaw)), FixedMath.dcb(Fixed.ddf(rvYaw)));
	}

	internal void QueueZoneChange(global::AnimId nPlayer)
	{
		// Acts only while AnimTimer equals NoCooldown, as it does after EnterIdle. In a nonzero
		// Mode the clip is queued with blending; otherwise it starts now. Anchor is then
		// recomputed through ComputeSpawnPosition with force set.
		if (AnimTimer != NoCooldown)
		{
			return;
		}
		if (Mode != 0)
		{
			Actor.QueuedKind = nPlayer;
			Actor.QueuedBlend = true;
		}
		else
		{
			Actor.StartAnim(nPlayer, true, default(Fixed), global::AnimId.bjy);
		}
		ControlFlags |= ShotFlags.esb;
		ComputeSpawnPosition(out Anchor, true);
	}

	internal void ResetState()
	{
		ControlFlags = ShotFlags.esa;
		SegIndex = -1;
		// With AnimState at bhx, the next MoveToZone applies a pose offset without taking one out.
		AnimState = global::AnimId.bhx;
	}

	internal void EnterIdle(bool bResetPos = false)
	{
		ControlFlags |= ShotFlags.esb;
		// NoCooldown makes UpdateBodyLean return early and lets QueueZoneChange act. bResetPos
		// snaps Anchor to the current PosX and PosY.
		AnimTimer = NoCooldown;
		reachDistance = Fixed.dda(0);
		if (bResetPos)
		{
			Anchor.x = PosX;
			Anchor.y = PosY;
		}
	}

	internal void ComputeMovementSpeed()
	{
		// SwingTime starts from the style's ShotCooldowns entry and is reworked in turn by several
		// inputs. These are the opponent's attribute 18 (skipped when the opponent's
		// FlagsPerPlayer entry is set), a factor when the opponent's Feminize() and Profile.Female
		// both hold, Court.CourtZone03, and the boh coaching bonus. ApplyStrategy calls this when
		// the boh slot changes.
		SwingTime = Fixed.dda(ShotCooldowns[(int)(byte)Bank.Style]);
		PlayerController opponent = Court.Players[(CourtSlot & 1) ^ 1];
		if (!Court.FlagsPerPlayer[(CourtSlot & 1) ^ 1])
		{
			Fixed val = opponent.Attributes[18];
			if (Fixed.ded(SwingTime, 225))
			{
				SwingTime = FixedMath.dbw(SwingTime, Fixed.dda(300), Fixed.ddo(Fixed.dek(FixedMath.Max(FixedFactory.him, Fixed.ddl(val, 35)), 55), FixedFactory.dey(60)));
			}
			else
			{
				SwingTime = Fixed.ddi(SwingTime, Fixed.dek(Fixed.deh(HalfRange, val), 90));
			}
		}
		if (opponent.Feminize() && opponent.Profile.Female)
		{
			SwingTime = Fixed.ddo(SwingTime, FixedFactory.dey(66));
		}
		SwingTime = Fixed.ddo(SwingTime, FixedMath.dbw(FixedFactory.hin, FixedFactory.dey(40), Fixed.dek(Fixed.ddk(Court.CourtZone03, 1), 2)));
		SwingTime = FixedMath.dbx(SwingTime, Fixed.dda(-150), FixedFactory.dew(611), Fixed.deh(GetCoachingBonus(AbilityKind.boh), FixedFactory.hio));
	}

	internal bool IsOpponentSide()
	{
		// Only the low bits are compared: slot 3 with side 0 gives 1 against 0, so true, while
		// slot 2 with side 0 gives false.
		return (Court.LastBounceSide & 1) != (CourtSlot & 1);
	}

	internal void ApplyEnergySaving()
	{
		// The Lerp factor is 2 × (bonus − HalfRange) × 0.01, and Mathf.Lerp clamps it to 0..1. A
		// bonus at or below HalfRange gives MatchWeightTable[0,1]; HalfRange + 50 or more gives 1.
		float num = UnityEngine.Mathf.Sqrt(ComputeMaxEnergy().dde()) * UnityEngine.Mathf.Lerp(TournamentScheduler.MatchWeightTable[0, 1], 1f, 2f * (GetCoachingBonus(AbilityKind.fok) - HalfRange) * 0.01f);
		SettingsSection.emh("EnergySaving", (double)num, ConfigStore.Config);
		// EnergySaving is saved even when the bonus is 100; that case only skips the attribute
		// rework.
		if (GetCoachingBonus(AbilityKind.fok) == 100)
		{
			return;
		}
		Fixed num2 = Fixed.deh(2, Fixed.del(1, Fixed.deh(GetCoachingBonus(AbilityKind.fok), FixedFactory.hio)));
		// Each PrimaryJoints entry names an attribute index. Its new value comes from the
		// BonusAttributes value, the smaller of that and HalfRange, num2 and the StrokeTimes entry
		// at the same position. StrokeTimes must therefore be at least as long as PrimaryJoints.
		for (int i = 0; i < PrimaryJoints.Length; i++)
		{
			int num3 = (int)PrimaryJoints[i];
			Fixed val = BonusAttributes[num3];
			Fixed val2 = FixedMath.Min(Fixed.dda(HalfRange), val);
			Attributes[num3] = Fixed.ddj(val, Fixed.ddo(Fixed.ddo(val2, num2), StrokeTimes[i]));
		}
	}

	internal void ExportStrategy(string rsName)
	{
		// Builds an "F … P …" string of OutfitEntries values, skipping the fpa slot. A non-empty
		// name also stores the values in OutfitColors and saves the string to the config under
		// configName and on Bank. The clipboard copy and log happen either way.
		string text = string.Empty;
		bool num = !string.IsNullOrEmpty(rsName);
		for (int i = 0; i < 2; i++)
		{
			text += ((i == 0) ? "F" : " P");
			for (int j = 0; j < 18; j++)
			{
				AbilityKind ei = (AbilityKind)j;
				if (ei == AbilityKind.fpa)
				{
					continue;
				}
				int num2 = OutfitEntries[i][j].cme();
				text = text + " " + num2;
				if (num)
				{
					OutfitColors[i][j] = num2;
				}
			}
		}
		if (num)
		{
			ConfigStore.Config.enf(configName, rsName, text);
			Bank.Strategy = text;
		}
		UnityEngine.GUIUtility.systemCopyBuffer = "Strategy\t\t=\t" + text;
		UnityEngine.Debug.Log(text);
	}

	internal void ImportStrategy(string rsStrategy, bool rbSetGlobalArray = true)
	{
		// ArrayUtil.ckh runs on every slot array before parsing, so it takes effect even when the
		// string is then rejected. Text after '=' is used, which lets the clipboard form produced
		// by ExportStrategy be passed back in.
		for (int i = 0; i < OutfitSlots.Length; i++)
		{
			global::ArrayUtil.ckh<int>(OutfitSlots[i]);
			global::ArrayUtil.ckh<int>(OutfitColors[i]);
		}
		if (rsStrategy.IndexOf('=') >= 0)
		{
			rsStrategy = ConfigStore.ebg(rsStrategy, '=')[1];
		}
		// An empty string or "-1" stops after that step. A first character other than F or P logs
		// a warning and stops.
		if (string.IsNullOrEmpty(rsStrategy) || rsStrategy == "-1")
		{
			return;
		}
		int num = 0;
		char c = rsStrategy[0];
		int num2;
		switch (c)
		{
		case 'F':
			num2 = 0;
			break;
		case 'P':
			num2 = 1;
			break;
		default:
			UnityEngine.Debug.LogWarningFormat("Warning: Strategy '{0}' for player '{1}' should start by F or P\n", new object[2] { rsStrategy, Bank.Name });
			return;
		}
		// F or P anywhere switches section and restarts at position 0. Any other non-space
		// character starts a number that ConfigStore.ebw reads while advancing k past it.
		for (int k = 1; k < rsStrategy.Length; k++)
		{
			if (rsStrategy[k] == ' ')
			{
				continue;
			}
			c = rsStrategy[k];
			switch (c)
			{
			case 'F':
				num2 = 0;
				num = 0;
				break;
			case 'P':
				num2 = 1;
				num = 0;
				break;
			default:
			{
				// Each section holds 18 values; the 19th logs one warning, and later extras are
				// counted but ignored. OutfitSlots always receives the parsed value.
				// rbSetGlobalArray chooses whether OutfitColors or the OutfitEntries setting also
				// gets it.
				if (num < 18)
				{
					int num3 = (OutfitSlots[num2][num] = ConfigStore.ebw(rsStrategy, ref k));
					if (rbSetGlobalArray)
					{
						OutfitColors[num2][num] = num3;
					}
					else
					{
						OutfitEntries[num2][num].cmh(num3);
					}
				}
				else if (num == 18)
				{
					UnityEngine.Debug.LogWarningFormat("Warning: too many values in {0} section of Strategy '{1}' for player '{2}' (Max = {3})\n", (num2 == 0) ? "F" : "P", rsStrategy, Bank.Name, 18);
				}
				num++;
				break;
			}
			}
		}
	}

	internal bool IsActiveHuman()
	{
		if (global::CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier)
		{
			return Profile.Soul == PlayerRole.fdq && Bank.TourNum != -1 && global::CGame.WorldTour.GetPlayer(Bank.TourNum).Human;
		}
		return (byte)Profile.Soul != 0;
	}

	internal bool ApplyStrategy(int[][] iArray = null, bool rbSkipSetStrategy = false)
	{
		// Applies slot values from iArray onto OutfitSlots, by default from a snapshot of
		// OutfitEntries taken into RandomRoll, running per-slot side effects. Returns true when
		// any change was marked in StateMask. With rbSkipSetStrategy and no array, only the
		// WalkSpeed and ability-timeout pass runs.
		StateMask = 0L;
		if (iArray == null && !rbSkipSetStrategy)
		{
			iArray = RandomRoll;
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 18; j++)
				{
					RandomRoll[i][j] = OutfitEntries[i][j].cme();
				}
			}
		}
		bool result = false;
		Fixed val = WalkSpeed;
		WalkSpeed = SideSpeed;
		for (int k = 0; k < 2; k++)
		{
			for (int l = 0; l < 18; l++)
			{
				if (iArray != null && iArray[k][l] != OutfitSlots[k][l])
				{
					bool flag = true;
					OutfitSlots[k][l] = iArray[k][l];
					switch ((AbilityKind)l)
					{
					case AbilityKind.boh:
						ComputeMovementSpeed();
						break;
					case AbilityKind.foq:
						// foq changes recompute ComputeOutputY and then ComputeOutputX on the
						// receiving player. This happens only during a call, with ActionMode below
						// bkv and this slot as ActivePlayer.
						if (Court.CallIndex != 0 && Court.ActionMode < global::ActionKind.bkv && CourtSlot == Court.ActivePlayer)
						{
							PlayerController receiver = Court.Players[Court.ActiveIndex];
							ComputeOutputY(receiver);
							ComputeOutputX(receiver, true);
						}
						break;
					case AbilityKind.fok:
						ApplyEnergySaving();
						break;
					case AbilityKind.fpa:
						// fpa is one-shot. A nonzero value sets XpBoostBase, resets the
						// OutfitEntries setting to 0, adjusts attribute 35 by XpBoostCost with
						// FixedFactory.him as the minimum, and records the choice; in RecordDemo
						// mode the slot goes back to 0. A zero value sets no mask bit.
						if (OutfitSlots[k][l] != 0)
						{
							CAssert.Check(Fixed.ddt(XpBoostBase, 0), "");
							XpBoostBase = Fixed.dej(OutfitSlots[k][l], RunSpeed);
							OutfitEntries[k][l].cmh(0.0);
							Attributes[35] = FixedMath.Max(FixedFactory.him, Fixed.ddl(Attributes[35], SettingsSection.emc("XpBoostCost", 0, true)));
							StateCount = SettingsSection.emc("XpBoostNbPoint", 0, true);
							SettingsSection.emh("XpBoostChoice", (double)OutfitSlots[k][l], ConfigStore.Config);
							if (GameSettings.m_DemoMode == global::DemoMode.RecordDemo)
							{
								OutfitSlots[k][l] = 0;
							}
							result = true;
						}
						else
						{
							flag = false;
						}
						break;
					}
					if (flag)
					{
						// The + binds before <<, so bits sit at l + k × 32; section 1 slot 3 sets
						// bit 35.
						StateMask |= 1L << l + k * 32;
						// Moving to another slot while an ability is active applies HitThreshold
						// to BackSpeed first. The new ability and its start time, GroundLevel, are
						// recorded after that.
						if (AbilityActive && l != (int)Ability)
						{
							BackSpeed = Fixed.ddi(BackSpeed, HitThreshold);
						}
						Ability = (AbilityKind)l;
						GroundLevel = global::CGameTe.MatchTimer;
						AbilityActive = true;
					}
				}
				// Slots 0 and 17 are left out of WalkSpeed. WalkSpeed starts from SideSpeed and
				// gathers every other slot's distance from OutfitColors, scaled by StepScale.
				if (l != 0 && l != 17)
				{
					WalkSpeed = Fixed.ddi(WalkSpeed, Fixed.ddo(Fixed.deh(UnityEngine.Mathf.Abs(OutfitSlots[k][l] - OutfitColors[k][l]), FixedFactory.hio), StepScale));
				}
			}
		}
		// An active ability lapses by Fixed.ddw of MatchTimer against GroundLevel offset by 1500,
		// and HitThreshold is then applied to BackSpeed.
		if (AbilityActive && Fixed.ddw(global::CGameTe.MatchTimer, Fixed.ddk(GroundLevel, 1500)))
		{
			BackSpeed = Fixed.ddi(BackSpeed, HitThreshold);
			AbilityActive = false;
		}
		WalkSpeed = Fixed.ddi(WalkSpeed, BackSpeed);
		// HeightEntry is updated, capped at 15, only when Fixed.ddr holds between the new
		// WalkSpeed and the value before the call. That case also forces RecalculateSkills.
		if (Fixed.ddr(WalkSpeed, val))
		{
			HeightEntry.cmh(UnityEngine.Mathf.Min(WalkSpeed.dde(), 15f));
			result = true;
		}
		if (result)
		{
			RecalculateSkills(true, false);
		}
		return StateMask != 0;
	}

	internal Fixed ComputeMaxSpeed()
	{
		// After a second bounce, the style's BounceHeights entry is used with bounds -150 and 500
		// and the for bonus. Otherwise it uses -200 and 350 with the fol bonus.
		if (Court.Ball2.IsSecondBounce())
		{
			Fixed val = Fixed.deh(GetCoachingBonus(AbilityKind.@for), FixedFactory.hio);
			return FixedMath.dbx(Fixed.dda(BounceHeights[(int)(byte)Bank.Style]), Fixed.dda(-150), Fixed.dda(500), val);
		}
		return FixedMath.dbx(Fixed.dda(BounceHeights[(int)(byte)Bank.Style]), Fixed.dda(-200), Fixed.dda(350), Fixed.deh(GetCoachingBonus(AbilityKind.fol), FixedFactory.hio));
	}

	internal Fixed ComputeGuardPosition(PlayerController rPlayer)
	{
		Fixed val = Fixed.deh(GetCoachingBonus(AbilityKind.fon), FixedFactory.hio);
		return FixedMath.dbx(rPlayer.AimDepth, Fixed.dei(rPlayer.Modifiers[FrictionDamp], 5), Fixed.dei(Fixed.ddf(rPlayer.Modifiers[FrictionDamp]), 5), Fixed.ddo(val, FixedMath.dbi(val)));
	}

	internal bool IsSpecialMoveActive()
	{
		return Action == PhaseKind.be || Action == PhaseKind.doo || Action == PhaseKind.dot || Action == PhaseKind.don;
	}

	internal Fixed ClampToRange(Fixed low, Fixed high)
	{
		return FixedMath.dbw(low, high, LevelFactor);
	}

	internal Fixed InterpolateByLevel(Fixed[] Stat)
	{
		// Stat needs at least Profile.Level + 2 entries, since the entries at Level and Level + 1
		// are both read and ClampToRange mixes them by LevelFactor.
		return ClampToRange(Stat[(int)Profile.Level], Stat[Profile.Level + 1]);
	}

	internal void GetPosition(out FixedVector position, Fixed radius, bool useHueImpact = true)
	{
		// A radius passing Fixed.dee against 0 gives the current position at depth 0. The fdp role
		// or the esc flag uses ComputeTrajectory; any other player solves an approach from Anchor
		// toward the spawn position.
		if (Fixed.dee(radius, 0))
		{
			position.x = PosX;
			position.y = PosY;
			position.d = Fixed.dda(0);
			return;
		}
		if (Profile.Soul == PlayerRole.fdp || (ControlFlags & ShotFlags.esc) != 0)
		{
			ComputeTrajectory(out position, useHueImpact, radius);
			return;
		}
		ComputeSpawnPosition(out var position2, false);
		position = new FixedVector(Anchor.x, Anchor.y, Fixed.dda(0));
		SolveApproachTime(ref position, radius, ref position2, out var _, Direction2.Low);
	}

	internal Fixed ComputeSpawnPosition(out FixedVector position, bool force = false)
	{
		// Passes NoCooldown as the distance, which ComputeTrajectory tests before capping its
		// frame count.
		return ComputeTrajectory(out position, force, Fixed.dda(NoCooldown));
	}

	internal Fixed ComputeTrajectory(out FixedVector position, bool force, Fixed PredictorMaxDist)
	{
		// Projects Anchor2 along CursorPose. num2 is a frame count from CursorPose's speed against
		// rv and the per-frame value val. num4 is the triangular number num3 × (num3 + 1) / 2 (4
		// frames give 10), pairing the per-frame value with speed over those frames. val2 is built
		// from num2 and FrameTimeMs, with one more FrameTimeMs when Fixed.ddw holds for speed
		// against rv.
		Fixed val;
		Fixed rv;
		if (!force)
		{
			GetBounds(out var rvSpeed, out var rvLimit);
			ComputeLimits(rvLimit, out var _, out val);
			rv = Fixed.dem(1, Fixed.ddo(rvSpeed, FixedFactory.dey(HalfRange)));
		}
		else
		{
			// force skips GetBounds and ComputeLimits and uses the fixed values 7 and 1.
			val = Fixed.dda(7);
			rv = Fixed.dda(1);
		}
		position = Anchor2;
		val = Fixed.ddo(val, global::CGameTe.FrameTimeMs);
		int num = Fixed.ddp(PredictorMaxDist, global::CGameTe.FrameTimeMs).dcm();
		FixedVector q = CursorPose;
		Fixed speed = q.crj();
		int num2 = FixedMath.dbu(Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(speed, rv)), val));
		Fixed val2 = Fixed.deh(num2, global::CGameTe.FrameTimeMs);
		int num3 = Fixed.def(PredictorMaxDist, NoCooldown) ? UnityEngine.Mathf.Min(num2, num) : num2;
		int num4 = num3 * (num3 + 1) >> 1;
		position = FixedVector.cqy(position, FixedVector.crd(FixedVector.crd(FixedVector.crd(q, FixedMath.Max(FixedFactory.him, Fixed.ddj(Fixed.deh(num3, speed), Fixed.dei(val, num4)))), global::CGameTe.FrameTimeMs), Fixed.dda(100)));
		if (Fixed.ddw(speed, rv))
		{
			val2 = Fixed.ddi(val2, global::CGameTe.FrameTimeMs);
			if (!force && num3 >= num2)
			{
				position = FixedVector.cqz(position, FixedVector.crd(FixedVector.crd(FixedVector.crd(q, rv), global::CGameTe.FrameTimeMs), Fixed.dda(100)));
			}
		}
		return val2;
	}

	internal void ComputeStageOffset(AnimEvent pDrawBackGroundPos)
	{
		// Momentum comes from the level-interpolated ServeSpeeds scaled by the event factor val2,
		// then combined with the offset val and an attribute-22 term; reachDistance is cleared.
		// Unlisted events keep factor 1 and take an offset only when Fixed.ded holds for
		// FixedMath.dbi of Anchor.y against 500.
		Fixed val = Fixed.dda(0);
		Fixed val2 = Fixed.dda(1);
		switch (pDrawBackGroundPos)
		{
		default:
			if (Fixed.ded(FixedMath.dbi(Anchor.y), 500))
			{
				val = Fixed.ddo(Fixed.deh(ComboCounts[(int)(byte)Bank.Style], Fixed.deu(Profile.Level, LevelFactor)), global::CGameTe.FrameTimeMs);
			}
			break;
		case AnimEvent.eoh:
			val2 = FixedFactory.dey(75);
			val = FixedFactory.dfa(-25);
			break;
		case AnimEvent.eoj:
			val2 = FixedFactory.dey(125);
			break;
		case AnimEvent.eoi:
		case AnimEvent.eol:
			val2 = FixedFactory.dey(HalfRange);
			break;
		case AnimEvent.eok:
		{
			val2 = FixedFactory.dey(HalfRange);
			Fixed val3 = GetLimbOffset(SkillKind.fsd, false);
			Fixed val4 = Fixed.dei(Fixed.ddj(val3, FixedFactory.dey(HalfRange)), 2);
			val4 = (Fixed.ded(val4, 0) ? Fixed.dej(4, Fixed.dem(4, Fixed.ddo(val4, FixedFactory.dey(MaxSpeed)))) : Fixed.del(1, Fixed.ddo(val4, FixedFactory.dey(75))));
			// eok draws from CGameTe.RandomHb, so unlike the other cases its result can differ
			// between calls.
			val = Fixed.ddi(val, Fixed.ddi(Fixed.ddj(FixedMath.dbw(FixedFactory.dfa(-60), FixedFactory.dfa(0), FixedMath.dbr(global::CGameTe.RandomHb(), val4)), FixedFactory.dfa(BaseSpeed)), Fixed.ddo(val3, FixedFactory.dfa(FrictionDamp))));
			val = Fixed.ddi(val, ReturnDelay);
			break;
		}
		}
		Momentum = Fixed.ddo(InterpolateByLevel(ServeSpeeds), val2);
		Momentum = Fixed.ddj(Momentum, val);
		Momentum = Fixed.ddi(Momentum, Fixed.ddo(Fixed.ddi(Fixed.ddo(Fixed.del(1, Fixed.ddo(Attributes[22], FixedFactory.hio)), FixedFactory.dey(5)), Fixed.ddo(global::CGameTe.FrameTimeMs, FixedFactory.dey(HalfRange))), val2));
		reachDistance = Fixed.dda(0);
	}
}
