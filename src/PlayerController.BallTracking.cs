/*
 * Decides how a player moves toward and swings at the ball by reading the ball's recorded path of
 * steps. AdvanceAlongTrack searches that path for the segment whose height brackets the player's
 * target height. When the result is usable, it runs a trial of the player's movement step by step,
 * then restores the player's saved state and writes SegIndex, AnimTimer, BackRange, Anchor,
 * AnimState and ControlFlags. TryEnterStage and TryFollowLine read AnimTimer and the same ball
 * step to decide whether to commit to action stage 1 or 2, and AdvanceAlongTrack itself calls
 * TryFollowLine after its trial. BackRange carries one call's result into the next call's
 * fallback.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	internal void AdvanceAlongTrack(bool a)
	{
		BallPhysics ball = Court.Ball2;
		// Below ActionMode 7 only the active player is tracked; the early return leaves AtFinish,
		// BackRange and AnimTimer as they were.
		if ((int)Court.ActionMode < 7 && this.CourtSlot != Court.ActivePlayer)
		{
			return;
		}
		if (this.Profile.Level >= 4)
		{
			Court.UpdateTrajectoryMarker(this);
		}
		int index;
		int step;
		// Carries last call's range one step closer, for example BackRange 6 gives 5; NoCooldown
		// stays as it is, and the value is only used as the fallback at the break inside the trial
		// loop.
		int previousRange = (this.BackRange != NoCooldown) ? (this.BackRange - 1) : this.BackRange;
		Fixed targetY = Fixed.ddj(this.PosY, Fixed.deh(40, this.Scale2) * this.Physics);
		// These resets happen before the short-path return, so a path with fewer than two steps
		// leaves BackRange and AnimTimer both at NoCooldown.
		this.AtFinish = false;
		this.BackRange = NoCooldown;
		if (ball.StepCount < 2 || ball.IsFirstFrame)
		{
			this.AnimTimer = NoCooldown;
			return;
		}
		// A SegIndex outside 1..StepCount-1 restarts the search at 1 going forward; otherwise the
		// direction comes from comparing targetY with the current step's height.
		if (this.SegIndex <= 0 || this.SegIndex >= ball.StepCount)
		{
			this.SegIndex = 1;
			step = 1;
		}
		else if (Fixed.ddv(targetY * this.Physics, ball.GetStep(this.SegIndex, false, false).Pos.y * this.Physics))
		{
			step = 1;
		}
		else
		{
			step = -1;
			if (this.SegIndex == ball.StepCount - 1 && this.SegIndex > 0)
			{
				this.SegIndex--;
			}
		}
		bool clamped = false;
		bool reachedEnd = false;
		index = this.SegIndex;
		// Walks index by step until targetY's dcm() level lies between the levels of steps
		// SegIndex-1 and SegIndex. Hitting either end sets reachedEnd. Going backward below
		// StepOffsetCounter either gives up with index -1 or clamps to StepOffsetCounter and sets
		// clamped, which the trial uses later.
		while (true)
		{
			if (step > 0)
			{
				if (index >= ball.StepCount - 1)
				{
					reachedEnd = true;
					break;
				}
			}
			else
			{
				if (index <= 0)
				{
					reachedEnd = true;
					break;
				}
				if (index < ball.StepOffsetCounter)
				{
					if (Fixed.ddw(ball.CourtMode * this.Physics, Fixed.ddk(Fixed.ddo(Fixed.ddk(this.PosY * this.Physics, BodyRadius), this.Scale2), HalfRange)))
					{
						index = -1;
						reachedEnd = true;
						break;
					}
					this.SegIndex = (index = ball.StepOffsetCounter);
					clamped = true;
					break;
				}
			}
			this.SegIndex = index;
			int targetLevel = (targetY * this.Physics).dcm();
			if (targetLevel >= (ball.GetStep(this.SegIndex - 1, false, false).Pos.y * this.Physics).dcm() && targetLevel <= (ball.GetStep(this.SegIndex, false, false).Pos.y * this.Physics).dcm())
			{
				break;
			}
			index += step;
		}
		FixedVector landing = ball.GetStep(this.SegIndex, false, false).Pos;
		FixedVector spawn;
		this.ComputeSpawnPosition(out spawn, false);
		Fixed spawnX = Fixed.ded(FixedMath.dbi(spawn.x), HalfRange) ? FixedFactory.him : spawn.x;
		// An index left at either end of the path always blocks; otherwise blocking needs the side
		// flag, zero ActionCost and the dbm test against spawnX.
		bool blocked = index >= ball.StepCount - 1 || index <= 0 || (Court.FlagsPerPlayer[this.CourtSlot & 1] && this.ActionCost == 0 && FixedMath.dbm(landing.x, spawnX));
		bool needsAnim = true;
		this.FootState.IsReversed = false;
		if (Court.IsCameraSmoothed)
		{
			this.FootState.Gravity.y = -1f;
		}
		// One-based count of steps from StepOffsetCounter: SegIndex 12 with an offset of 10 gives
		// 3.
		this.CurrentStep = blocked ? NoCooldown : (this.SegIndex - ball.StepOffsetCounter + 1);
		this.BlockCount = (this.RetryCount = 0);
		// The trial runs only for an unblocked landing, and only when the actor kind is below 50
		// or one of the two frame-time tests passes.
		if (!blocked && ((int)this.Actor.CurrentKind < 50 || (this.AnimState != AnimId.bhx && Fixed.ddy(Fixed.deh(this.SegIndex - ball.StepOffsetCounter, CGameTe.FrameTimeMs), Fixed.ddi(this.Animations[(int)this.AnimState].Infos[0], Fixed.ded(this.CursorPose.y * this.Physics, 0) ? FixedFactory.dey(20) : FixedFactory.him))) || (this.CurrentStep >= 0 && Fixed.ddy(Fixed.deh(this.CurrentStep, CGameTe.FrameTimeMs), FixedFactory.dey(20)))))
		{
			bool insideReach = false;
			bool pastBehind = false;
			bool pastAhead = false;
			bool needsShift = false;
			bool aboveLine = reachedEnd;
			Fixed reachMin;
			Fixed reachMax;
			Fixed startOffset = Fixed.ddj(landing.x, this.PosX);
			Fixed lastOffset = startOffset;
			// Snapshot of everything the trial may change through UpdateMovement; these values are
			// put back after the loop. ForwardBound and BackwardBound are restored only for a
			// blocked result in Mode 0, and Anchor is never restored.
			int savedCost = this.ActionCost;
			Fixed savedX = this.PosX;
			Fixed savedY = this.PosY;
			Fixed savedCarry = this.CarryPower;
			Fixed savedCooldown = this.Cooldown;
			Fixed lastY = this.PosY;
			Fixed savedForward = this.ForwardBound;
			Fixed savedBackward = this.BackwardBound;
			FixedVector trajectory;
			FixedVector savedCursor = this.CursorPose;
			int lastStep = this.SegIndex - ball.StepOffsetCounter;
			int startSeg = this.SegIndex;
			int savedStep = this.CurrentStep;
			if (this.ActionCost != 0)
			{
				this.CarryPower = Fixed.dda(0);
			}
			// lastStep is adjusted inside the loop whenever SegIndex shifts, so the loop's end
			// moves with the target segment.
			for (int i = 0; i <= lastStep; i++)
			{
				BallPhysics.PathStep pathStep = ball.GetStep(ball.StepOffsetCounter + i, false, false);
				FixedVector stepPos = pathStep.Pos;
				bool reachable = true;
				Fixed carry = (this.ActionCost == 0) ? this.CarryPower : this.CursorPose.x;
				bool wasAbove = aboveLine;
				this.FootState.IsReversed = false;
				needsShift = false;
				this.ComputeTrajectory(out trajectory, false, Fixed.deh(i, CGameTe.FrameTimeMs));
				if (Fixed.def(this.CursorPose.y * this.Physics, 0))
				{
					if (Fixed.ded(FixedMath.dbi(trajectory.y), 1589))
					{
						reachable = false;
					}
				}
				else if (Fixed.ddw(FixedMath.dbi(trajectory.y), FixedMath.dbi(stepPos.y)))
				{
					reachable = false;
				}
				if (reachable && i > 0 && this.ActionCost == 0)
				{
					this.Cooldown = Fixed.dda(0);
				}
				// On the final step the rally animation is chosen here, and needsAnim is cleared
				// so it is not chosen again after the trial. With zero cost, the anchor x is taken
				// from the saved start x rather than Anchor2's own x.
				if (i >= lastStep)
				{
					needsAnim = false;
					FixedVector anchor = this.Anchor2;
					if (this.ActionCost == 0)
					{
						anchor.x = savedX;
					}
					this.AnimState = this.SelectRallyAnim(ref stepPos, ref anchor);
				}
				this.ComputeOffsets(this.Heading, out reachMin, out reachMax, false, this.AnimState, Side.None);
				// pastBehind and pastAhead are tested against both the start x and the current
				// trial x. If the ball ends up on both sides, CarryPower is zeroed. insideReach is
				// only set when the previous step was not above the line.
				if (this.Mode == AnimState2.ery || ((int)this.Mode == 0 && this.AnimState != AnimId.bhx))
				{
					if (Fixed.ddx(stepPos.x, Fixed.ddj(savedX, reachMin)))
					{
						pastBehind = true;
					}
					else if (Fixed.ddw(stepPos.x, Fixed.ddi(savedX, reachMax)))
					{
						pastAhead = true;
					}
					else if (!wasAbove)
					{
						insideReach = true;
					}
					if (Fixed.ddx(stepPos.x, Fixed.ddj(this.PosX, reachMin)))
					{
						this.FootState.IsReversed = true;
						if (Fixed.ded(carry, 0) || Fixed.def(pathStep.Speed.x, 0))
						{
							needsShift = true;
						}
						pastBehind = true;
						if (pastAhead)
						{
							this.CarryPower = Fixed.dda(0);
						}
					}
					else if (Fixed.ddw(stepPos.x, Fixed.ddi(this.PosX, reachMax)))
					{
						this.FootState.IsReversed = true;
						if (Fixed.def(carry, 0) || Fixed.ded(pathStep.Speed.x, 0))
						{
							needsShift = true;
						}
						pastAhead = true;
						if (pastBehind)
						{
							this.CarryPower = Fixed.dda(0);
						}
					}
					else if (!wasAbove)
					{
						insideReach = true;
						if (i > 0)
						{
							this.CarryPower = Fixed.dda(0);
						}
					}
				}
				if (Fixed.dds(startOffset, lastOffset) < 0L)
				{
					this.CarryPower = Fixed.dda(0);
				}
				bool belowElevation = Fixed.ddw(stepPos.d, this.Elevation);
				// On the final step, with feet not reversed, the trial stops before moving if the
				// step is not past Elevation and the previous step was not above the line.
				if (!this.FootState.IsReversed && i == lastStep && !belowElevation && !wasAbove)
				{
					break;
				}
				MoveFlags moveFlags = MoveFlags.esk;
				if (this.ActionCost != 0)
				{
					moveFlags |= MoveFlags.esf;
				}
				// UpdateMovement is primed with lastStep+1, and CurrentStep then copies whatever
				// AnimTimer holds after the call.
				this.AnimTimer = lastStep + 1;
				this.UpdateMovement(moveFlags, this.ActionCost != 0, i + 1);
				this.CurrentStep = this.AnimTimer;
				Fixed deltaY = Fixed.ddj(this.PosY, lastY);
				bool closing = Fixed.ddw(FixedMath.dbi(Fixed.ddj(landing.x, this.PosX)), FixedMath.dbi(lastOffset)) && (this.ActionCost != 0 || Fixed.ddx(FixedMath.dbi(this.CursorPose.x), Fixed.ddj(this.BaseX, FixedFactory.hiq)));
				aboveLine = Fixed.ddw(stepPos.y * this.Physics, Fixed.ddk(Fixed.ddi(this.PosY * this.Physics, Fixed.deh(BodyRadius, this.Scale2)), 12));
				if (closing)
				{
					needsShift = false;
				}
				// Ends the trial once the vertical change or the closing test allows it, subject
				// to the elevation, cost and cooldown conditions, and only if the previous step
				// was above the line or the feet reversed without a pending shift.
				if ((Fixed.ded(FixedMath.dbi(deltaY), 1) || (Fixed.ded(deltaY * this.Physics, 0) && wasAbove) || closing) && (!belowElevation || wasAbove) && (this.ActionCost != 0 || Fixed.ddt(this.Cooldown, 0)) && (wasAbove || (this.FootState.IsReversed && !needsShift)))
				{
					// Falls back to the previous call's range and rebuilds SegIndex as the inverse
					// of the CurrentStep formula: previousRange 5 with an offset of 10 gives
					// SegIndex 14.
					if ((this.FootState.IsReversed || wasAbove) && previousRange != NoCooldown && Fixed.ddv(ball.CourtMode * this.Physics, savedY * this.Physics))
					{
						savedStep = (this.AnimTimer = previousRange);
						this.SegIndex = this.AnimTimer + ball.StepOffsetCounter - 1;
					}
					else if (wasAbove)
					{
						this.AnimTimer--;
					}
					if (this.FootState.IsReversed && clamped)
					{
						blocked = true;
					}
					break;
				}
				lastOffset = Fixed.ddj(landing.x, this.PosX);
				targetY = Fixed.ddi(targetY, deltaY);
				int prevSeg = this.SegIndex;
				// Moves the target segment one step while keeping lastStep in step with it.
				// Running into StepCount-2 or 0 stops the trial as blocked.
				if (needsShift)
				{
					if (ball.StepOffsetCounter + i >= this.SegIndex)
					{
						if (this.SegIndex >= ball.StepCount - 2)
						{
							blocked = true;
							break;
						}
						this.SegIndex++;
						lastStep++;
					}
				}
				else if (Fixed.ded(deltaY * this.Physics, 0))
				{
					if (!this.FootState.IsReversed && i == lastStep - 1)
					{
						break;
					}
					if ((targetY * this.Physics).dcm() < (ball.GetStep(this.SegIndex - 1, false, false).Pos.y * this.Physics).dcm())
					{
						if (this.SegIndex <= 0)
						{
							blocked = true;
							break;
						}
						this.SegIndex--;
						lastStep--;
					}
				}
				else if ((targetY * this.Physics).dcm() > (ball.GetStep(this.SegIndex, false, false).Pos.y * this.Physics).dcm())
				{
					if (this.SegIndex >= ball.StepCount - 2)
					{
						blocked = true;
						break;
					}
					this.SegIndex++;
					lastStep++;
				}
				else if (belowElevation && i == lastStep)
				{
					this.SegIndex++;
					lastStep++;
				}
				if (this.SegIndex != prevSeg)
				{
					// The anchor follows the new segment, raised by the same offset that targetY
					// was built from at the start of the method.
					this.Anchor = ball.GetStep(this.SegIndex, false, false).Pos;
					this.Anchor.y = Fixed.ddi(this.Anchor.y, Fixed.deh(40, this.Scale2) * this.Physics);
				}
				lastY = this.PosY;
			}
			if (Court.IsCameraSmoothed)
			{
				this.FootState.Gravity = CObject3D.ToUnityVector(this.Anchor2);
			}
			this.ActionCost = savedCost;
			this.PosX = savedX;
			this.PosY = savedY;
			this.CarryPower = savedCarry;
			this.Cooldown = savedCooldown;
			this.CursorPose = savedCursor;
			this.CurrentStep = savedStep;
			// A reversed stance that is not above the line gets a chance to reach the ball through
			// TryFollowLine. That call uses the AnimTimer left by the trial and the restored
			// position; if it succeeds, the result is unblocked.
			if (this.FootState.IsReversed)
			{
				aboveLine = Fixed.ddw(ball.CourtMode * this.Physics, Fixed.ddk(Fixed.ddi(this.PosY * this.Physics, Fixed.deh(BodyRadius, this.Scale2)), 12));
				if (!aboveLine && this.TryFollowLine(needsShift))
				{
					blocked = false;
				}
			}
			if (this.Mode == AnimState2.ery)
			{
				blocked = false;
			}
			else if ((insideReach || (pastBehind && pastAhead)) && (this.ControlFlags & ShotFlags.esd) == 0)
			{
				blocked = false;
			}
			else if (!blocked && this.SegIndex != startSeg)
			{
				blocked = Court.FlagsPerPlayer[this.CourtSlot & 1] && this.ActionCost == 0 && FixedMath.dbm(ball.GetStep(this.SegIndex, false, false).Pos.x, spawnX);
			}
			// A blocked result falls back to AnimId.bhx. Otherwise BlockCount is set from CallKind
			// plus AnimTimer minus 1.
			if (blocked)
			{
				this.AnimState = AnimId.bhx;
				if ((int)this.Mode == 0)
				{
					this.ForwardBound = savedForward;
					this.BackwardBound = savedBackward;
				}
			}
			else
			{
				this.BlockCount = Court.CallKind + this.AnimTimer - 1;
			}
		}
		FixedVector finalPos = ball.GetStep(this.SegIndex, false, false).Pos;
		// Frame time of step SegIndex+1 measured against the ball's StepClock; the solver at the
		// give-up test may replace it.
		Fixed approach = Fixed.ddj(Fixed.deh(this.SegIndex + 1, CGameTe.FrameTimeMs), ball.StepClock);
		Fixed limit = FixedFactory.dey(-10);
		// In this case the approach limit is widened from -10 to -50.
		if (Fixed.ded(finalPos.d, 200) && Fixed.ded(FixedMath.dbi(this.PosY), 700))
		{
			limit = FixedFactory.dey(-50);
		}
		FixedVector approachTarget = new FixedVector(finalPos.x, finalPos.y, Fixed.dda(0));
		if (Fixed.ddw(this.PosX, Fixed.ddj(finalPos.x, this.BackMin)))
		{
			approachTarget.x = Fixed.ddj(approachTarget.x, this.BackMin);
		}
		else if (Fixed.ddx(this.PosX, Fixed.ddj(finalPos.x, this.BackMax)))
		{
			approachTarget.x = Fixed.ddj(approachTarget.x, this.BackMax);
		}
		else
		{
			approachTarget.x = this.PosX;
		}
		// One-based range from StepOffsetCounter, or NoCooldown when the search ran off an end of
		// the path.
		int range = reachedEnd ? NoCooldown : (this.SegIndex - ball.StepOffsetCounter + 1);
		Fixed unusedTime;
		// Short-circuit evaluation means SolveApproachTime runs only when the earlier clauses
		// pass; otherwise approach keeps the value computed above when it is used for Anchor.x.
		if (((int)this.ActionState == 0 || range < 0) && (blocked || (Fixed.deg(FixedMath.dbi(Fixed.ddj(this.PosX, finalPos.x)), 175) && (int)this.Actor.CurrentKind >= 50 && Fixed.ddx(approach = this.SolveApproachTime(ref approachTarget, approach, ref spawn, out unusedTime, Direction2.Lowest), limit))))
		{
			this.AnimTimer = NoCooldown;
			this.Anchor.x = Fixed.ddx(approach, FixedFactory.dey(-25)) ? finalPos.x : this.PosX;
			if (!blocked)
			{
				// BackRange survives only for an unblocked give-up, so the next call can fall back
				// to it.
				this.BackRange = this.SegIndex - ball.StepOffsetCounter + 1;
			}
			this.AnimState = AnimId.bhx;
			this.Anchor.y = this.PosY;
			this.Anchor.d = Fixed.dda(ShortRange);
			return;
		}
		if (needsAnim)
		{
			FixedVector segmentPos = ball.GetStep(this.SegIndex, false, false).Pos;
			this.AnimState = this.SelectRallyAnim(ref segmentPos, ref this.Anchor2);
		}
		// The esd flag is set before the test, so this block does not run again while the flag
		// stays set. It needs no bounce yet, a recorded first bounce step and a nonzero CallIndex.
		if ((this.ControlFlags & ShotFlags.esd) == 0 && ball.BounceCount == 0 && ball.BounceSteps[0] != -1 && Court.CallIndex != 0)
		{
			this.ControlFlags |= ShotFlags.esd;
			Fixed lineStep = Court.FlagsPerPlayer[Court.GetServerIndex()] ? CCourt.ActiveLineMark : CCourt.BaseStep;
			Fixed sideGap = Fixed.ddj(Fixed.ddj(FixedMath.dbi(ball.RollStart.x), lineStep), CCourt.CourtCenterOffset);
			Fixed depthGap = Fixed.ddj(Fixed.ddl(FixedMath.dbi(ball.RollStart.y), 1189), CCourt.CourtCenterOffset);
			int styleOffset;
			if (Fixed.ddw(this.PosY * this.Physics, ball.RollStart.y * this.Physics))
			{
				// The style offset table depends on which side of the roll start's y the player
				// stands.
				styleOffset = StyleOffsetA[(int)this.Bank.Style];
			}
			else
			{
				styleOffset = StyleOffsetB[(int)this.Bank.Style];
			}
			if ((Fixed.def(sideGap, 0) && (Fixed.def(sideGap, 80) || CGameTe.RandomInt(Fixed.ddk(Fixed.dek(sideGap, 5), styleOffset).dcm()) != 0)) || (Fixed.def(depthGap, 0) && (Fixed.def(depthGap, 160) || CGameTe.RandomInt(Fixed.ddk(Fixed.dek(depthGap, ShortRange), styleOffset).dcm()) != 0)))
			{
				ball.ShotMode = GameMode2.bbg;
				if ((int)this.Mode != 0)
				{
					this.Actor.StartAnim((AnimId)50, true, default(Fixed), AnimId.bjy);
					this.Mode = AnimState2.oz;
				}
			}
		}
		// BackRange and AnimTimer both take range, and BackRange becomes the next call's
		// previousRange.
		this.BackRange = (this.AnimTimer = range);
		this.Anchor = finalPos;
		this.Anchor.y = Fixed.ddi(this.Anchor.y, Fixed.deh(40, this.Scale2) * this.Physics);
		if (Fixed.ddw(this.Anchor.d, Fixed.ddo(this.Elevation, FixedFactory.dey(125))))
		{
			this.AtFinish = true;
		}
		// A negative range, or AtFinish with zero cost, cancels movement: the anchor goes back to
		// the player's position with depth ShortRange.
		if (this.AnimTimer < 0 || (this.AtFinish && this.ActionCost == 0))
		{
			this.AnimTimer = NoCooldown;
			this.Anchor.x = this.PosX;
			this.Anchor.y = this.PosY;
			this.Anchor.d = Fixed.dda(ShortRange);
		}
		// Only paths that reach the end set esb; the early returns skip it.
		this.ControlFlags |= ShotFlags.esb;
	}

	/// <summary>
	/// Returns true only when it starts action stage 1. While an action is already running, it may
	/// drop back to ActionKind.None with ForceHold set, but it still returns false. It requires a
	/// positive AnimTimer and the current kind bna, read from AuxSettings unless that is bhx. It
	/// then checks cursor size, bounce order, wall limit and cursor direction, and a spawn time
	/// window. Finally it picks a forehand or backhand and commits only if the front-pose contact x
	/// lies between the spawn positions from the two ComputeSpawnPosition calls and the animation
	/// length fits the timing.
	/// </summary>
	internal bool TryEnterStage()
	{
		if ((int)this.ActionState != 0)
		{
			if (this.IsHandRight && (this.Mode == AnimState2.erz || Court.Ball2.HeightLimitA * this.Physics < 0 || !IsUpAnim(this.Actor.CurrentKind)))
			{
				this.ActionState = ActionKind.None;
				this.ForceHold = true;
			}
			return false;
		}
		if (this.AnimTimer <= 0 || ((this.AuxSettings.CurrentKind != AnimId.bhx) ? this.AuxSettings : this.Actor).CurrentKind != AnimId.bna)
		{
			return false;
		}
		Fixed reach = Court.CourtZone19;
		if (Fixed.ddc(this.Bonus))
		{
			reach = Fixed.ddj(reach, FixedFactory.dey(65));
		}
		if (Fixed.ddx(this.CursorPose.cri(), FixedMath.dbn(Fixed.ddo(reach, this.Scale2))))
		{
			return false;
		}
		BallPhysics ball = Court.Ball2;
		if (ball.BounceCount <= 0 && ball.StepOffsetCounter + this.AnimTimer <= ball.BounceSteps[0])
		{
			return false;
		}
		FixedVector pos = ball.GetStep(this.AnimTimer, true, true).Pos;
		if (Fixed.ddv(pos.d, this.GetWallLimit(0)) || Fixed.dds(this.CursorPose.x, Fixed.ddj(pos.x, this.PosX)) < 0L)
		{
			return false;
		}
		FixedVector spawn;
		Fixed spawnTime = this.ComputeSpawnPosition(out spawn, false);
		// The window's bounds are latestFrame and AnimTimer+3 frames. For AnimTimer 10,
		// latestFrame is 7 for fdq or a nonzero cost, and 11 otherwise.
		int latestFrame = (this.Profile.Soul == PlayerRole.fdq || this.ActionCost != 0) ? (this.AnimTimer - 3) : (this.AnimTimer + 3 - 2);
		if (Fixed.ddx(spawnTime, Fixed.deh(latestFrame, CGameTe.FrameTimeMs)) || Fixed.ddw(spawnTime, Fixed.deh(this.AnimTimer + 3, CGameTe.FrameTimeMs)))
		{
			return false;
		}
		Fixed spawnGap = Fixed.ddj(pos.x, spawn.x);
		bool right = this.IsAltShotInput();
		AnimId anim;
		Fixed heading;
		// The ball's side picks a forehand (11 plus modifier 32) or a backhand (14 plus modifier
		// 31). The alternate shot input overrides these with blh or blk. The heading is offset by
		// 1024 times the FrictionDamp modifier, with ddk on one side and ddl on the other.
		if (Fixed.ded(Fixed.dei(Fixed.ddj(pos.x, this.PosX) * this.Physics, this.Modifiers[FrictionDamp].dcm()), 0))
		{
			AnimId forehand = (AnimId)(11 + this.Modifiers[32].dcm());
			anim = right ? AnimId.blh : forehand;
			heading = Fixed.ddk(this.Heading, 1024 * this.Modifiers[FrictionDamp].dcm());
		}
		else
		{
			AnimId backhand = (AnimId)(14 + this.Modifiers[31].dcm());
			anim = (right || (this.Profile.Soul == PlayerRole.fdp && backhand == AnimId.blj && Fixed.ddw(FixedMath.dbi(this.GetBackPose(backhand).x), FixedMath.dbi(spawnGap)) && Fixed.ddw(spawnTime, Fixed.deh(this.AnimTimer, CGameTe.FrameTimeMs)))) ? AnimId.blk : backhand;
			heading = Fixed.ddl(this.Heading, 1024 * this.Modifiers[FrictionDamp].dcm());
		}
		Fixed contactX = Fixed.ddj(pos.x, this.GetFrontPose(anim).x * this.Physics);
		FixedVector finalSpawn;
		this.ComputeSpawnPosition(out finalSpawn, true);
		// The XOR of two raw longs is negative exactly when their signs differ, so this tests that
		// the contact x lies between the two spawn x values.
		if ((Fixed.ddj(finalSpawn.x, contactX).bbv ^ Fixed.ddj(spawn.x, contactX).bbv) < 0L && Fixed.ddv(this.Animations[(int)anim].Infos[0], Fixed.deh(this.AnimTimer, CGameTe.FrameTimeMs)) && Fixed.ddx(this.Animations[(int)anim].Infos[0], Fixed.ddk(Fixed.deh(this.AnimTimer, CGameTe.FrameTimeMs), 9)))
		{
			this.ActionState = (this.NextStage = (ActionKind)1);
			this.BlendTarget = Fixed.dek(heading, 2);
			this.MoveToZone(anim, true);
			this.ForceHold = false;
			this.HasRacket = true;
			this.TurnLatched = true;
			this.PathLatched = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns whether ActionState is Down while an action is running or AnimTimer is at most
	/// ShortRange. Otherwise it returns true only after committing to stage 2. For fdp players,
	/// HeightLimitA must equal PrevContext; with zero cost, a must also be true, subject to the
	/// CarryPower test. The reach needed, which depends on the time left before arrival and the
	/// profile's height limit, must fit the back pose. Committing can also lay a path segment that
	/// shifts the player toward the ball.
	/// </summary>
	internal bool TryFollowLine(bool a = false)
	{
		if ((int)this.ActionState != 0 || this.AnimTimer <= ShortRange)
		{
			return this.ActionState == ActionKind.Down;
		}
		BallPhysics ball = Court.Ball2;
		if (this.Profile.Soul == PlayerRole.fdp && (this.PrevContext != ball.HeightLimitA || (this.ActionCost == 0 && (!a || Fixed.ddt(this.CarryPower, 0)))))
		{
			return false;
		}
		FixedVector pos = ball.GetStep(this.AnimTimer, true, true).Pos;
		bool movingAway = Fixed.dds(this.CursorPose.x, Fixed.ddj(pos.x, this.PosX)) < 0L;
		if (Fixed.ddw(FixedMath.dbi(this.CursorPose.x), FixedFactory.dey(HalfRange)) && movingAway)
		{
			return false;
		}
		if (Fixed.ddw(this.CursorPose.cri(), FixedMath.dbn(Fixed.ddo(MinSpeed, this.Scale2))))
		{
			return false;
		}
		if (ball.BounceCount <= 0 && ball.StepOffsetCounter + this.AnimTimer <= ball.BounceSteps[0])
		{
			return false;
		}
		// Shot types up to 3 use the AnchorIndex animation; others use animation 20.
		bool forehand = (int)GetShotType(this.AnimState) <= 3;
		AnimId anim = (AnimId)(forehand ? AnchorIndex : 20);
		Fixed frameTime = Fixed.deh(this.AnimTimer, CGameTe.FrameTimeMs);
		if (Fixed.ddv(frameTime, this.Animations[(int)anim].Infos[0]))
		{
			return false;
		}
		FixedVector trajectory;
		Fixed arrival;
		// The arrival check applies only when frameTime is near the animation's first info value,
		// within one frame time of it.
		if (Fixed.ddw(frameTime, Fixed.ddj(this.Animations[(int)anim].Infos[0], CGameTe.FrameTimeMs)))
		{
			arrival = this.ComputeSpawnPosition(out trajectory, true);
			if (Fixed.ddx(arrival, frameTime))
			{
				return false;
			}
		}
		Fixed skill = FixedMath.dbw(FixedFactory.dey(225), Fixed.dda(3), this.GetLimbOffset(SkillKind.fsm, false));
		bool toRight = Fixed.ddx(pos.x, this.PosX);
		arrival = this.ComputeTrajectory(out trajectory, true, frameTime);
		Fixed gap = FixedMath.dbi(Fixed.ddj(pos.x, trajectory.x));
		Fixed needed = Fixed.ddj(gap, Fixed.dei(Fixed.ddo(FixedMath.Max(FixedFactory.him, Fixed.ddj(frameTime, arrival)), BodyHeightsLimit[(int)this.Profile.AutoPos]), 100));
		Fixed reach = FixedMath.dbi(this.GetBackPose(this.AnimState).x);
		if (Fixed.ddx(needed, reach))
		{
			return false;
		}
		// The margin added to the back pose reach is 75 for a nonzero cost or fdq, and ShortRange
		// otherwise.
		int margin = (this.ActionCost != 0 || this.Profile.Soul == PlayerRole.fdq) ? 75 : ShortRange;
		Fixed travel = Fixed.ddo(Fixed.deh(1100, skill), CGameTe.FrameTimeMs);
		Fixed excess = Fixed.ddj(FixedMath.dbi(Fixed.ddj(pos.x, this.PosX)), travel);
		if (Fixed.ddx(excess, Fixed.ddi(FixedMath.dbi(this.GetBackPose(anim).x), Fixed.deh(margin, this.Scale2))))
		{
			this.ActionState = (this.NextStage = (ActionKind)2);
			this.MoveToZone(anim, true);
			excess = Fixed.ddj(gap, FixedMath.dbi(this.GetFrontPose(anim).x));
			excess = Fixed.ddl(excess, ShortRange);
			if (Fixed.def(excess, 0))
			{
				this.ComputeTrajectory(out trajectory, true, frameTime);
				Fixed covered = FixedMath.dbi(Fixed.ddj(trajectory.x, this.PosX));
				if (movingAway || Fixed.ddw(travel, covered))
				{
					if (!movingAway)
					{
						travel = Fixed.ddj(travel, covered);
					}
					// Covers the last ShortRange frames up to AnimTimer. The x shift is the
					// smaller of travel and excess, with its sign opposite to toRight. Travel is
					// reduced by the distance the trajectory already covers unless the ball is
					// moving away.
					this.PathSegments.Set(this.AnimTimer - ShortRange, this.AnimTimer, new FixedVector(Fixed.dei(FixedMath.Min(travel, excess), toRight ? -1 : 1), FixedFactory.him, FixedFactory.him));
				}
			}
			Fixed heading = this.Heading;
			if (((this.AuxSettings.CurrentKind != AnimId.bhx) ? this.AuxSettings : this.Actor).CurrentKind == AnimId.bna)
			{
				heading = Fixed.ddk(heading, (forehand ? 1024 : -1024) * this.Modifiers[FrictionDamp].dcm());
			}
			// The heading is turned only while the current kind is bna, then passed through dbj
			// with -512 and 512.
			this.BlendTarget = FixedMath.dbj(heading, Fixed.dda(-512), Fixed.dda(512));
			this.ForceHold = false;
			this.HasRacket = true;
			this.TurnLatched = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only when every bit of b is set in a, so an empty b always matches.
	/// </summary>
	internal static bool HasFlag(MoveFlags a, MoveFlags b)
	{
		return (a & b) == b;
	}
}
