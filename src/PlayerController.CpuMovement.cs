/*
 * Plans and steers a CPU-controlled player toward a target in fixed-point arithmetic, and decides
 * each frame whether it keeps moving or stops. UpdateMovement is the per-frame driver. It clears
 * CarryPower and Cooldown, asks TryAdvanceMove about moving toward Anchor, and adjusts Anchor,
 * ControlFlags and StepCount from ball, partner and opponent state. It then hands the chosen
 * MoveFlags to the UpdateMovement(flags, bool, int) overload. TryAdvanceMove can call
 * SolveApproachTime and set PathLatched. RecalculatePath consumes that latch: it replays future
 * frames through TryAdvanceMove and the overload with a growing step offset, restores the fields
 * it saved, and leaves AnimTimer and BlockCount set from the replay.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
		/// <summary>
		/// Picks StepCount and, on the moving path, writes CarryPower and Cooldown as the steering
		/// pair and returns false. It returns true when StepCount ends as esl or esn, or when the
		/// timing gate holds the move back; that path does not write the steering pair here.
		/// RecalculatePath passes stepBack = i + 1 so simulated frame i sees fewer remaining steps.
		/// </summary>
		internal bool TryAdvanceMove(FixedVector target, bool force = false, int stepBack = 0)
	{
		// AnimTimer is used when PathLatched is set or when AnimTimer equals NoCooldown, so an
		// unknown timer carries NoCooldown through; otherwise CurrentStep is used.
		int steps = (this.PathLatched || this.AnimTimer == NoCooldown) ? this.AnimTimer : this.CurrentStep;
		// Example: steps 10 with stepBack 3 gives 7, which is the count remaining at that
		// simulated frame.
		steps -= stepBack;
		FixedVector trajectory;
		// The trajectory horizon is steps - 1 frame times, floored at one frame: steps 5 gives 4
		// frames and steps 1 gives 1. An unknown count is passed as new Fixed(NoCooldown).
		this.ComputeTrajectory(out trajectory, !force, (steps != NoCooldown) ? Fixed.deh(Mathf.Max(1, steps - 1), CGameTe.FrameTimeMs) : new Fixed(NoCooldown));
		// Only the live frame (stepBack 0), unforced and with a known step count, may latch a
		// replan. Simulated frames from RecalculatePath never set PathLatched.
		if (stepBack == 0 && !force && steps != NoCooldown)
		{
			FixedVector spawn;
			this.ComputeSpawnPosition(out spawn, false);
			Fixed approachSpeed;
			// Direction2.Lowest is neither Low nor Medium, so SolveApproachTime skips its braking
			// and target-shortening branches and leaves target unchanged here. TryMove runs only
			// when the returned time passes the dee test against 0.
			if (Fixed.dee(this.SolveApproachTime(ref target, Fixed.deh(steps - 1, CGameTe.FrameTimeMs), ref spawn, out approachSpeed, PlayerController.Direction2.Lowest), 0) && this.TryMove())
			{
				this.PathLatched = true;
			}
		}
		Fixed cursorLength = this.CursorPose.crh();
		Fixed distance = FixedVector.cqz(target, trajectory).crh();
		Fixed range = Fixed.dda(ShortRange);
		Fixed lowerBound;
		Fixed upperBound;
		this.GetBounds(out lowerBound, out upperBound);
		// The ShortRange threshold is rescaled through Fixed.dei with 2 when the cursor length
		// passes the ddy test against the base-offset lower bound from GetBounds.
		if (Fixed.ddy(cursorLength, this.ApplyBaseOffset(lowerBound)))
		{
			range = Fixed.dei(range, 2);
		}
		// Far from the target, or with IsHandLeft set, StepCount becomes esl or esn. That choice
		// depends on both CursorPose axes against the per-AutoPos tables, so (int)Profile.AutoPos
		// must index both BodyHeightsLimit and AnchorOffsets.
		if (Fixed.ddx(distance, range) || this.IsHandLeft)
		{
			this.StepCount = ((Fixed.ddy(FixedMath.dbi(this.CursorPose.x), BodyHeightsLimit[(int)this.Profile.AutoPos]) && Fixed.ddy(FixedMath.dbi(this.CursorPose.y), AnchorOffsets[(int)this.Profile.AutoPos])) ? Counter.esl : Counter.esn);
		}
		else if (this.IsHandRight)
		{
			this.StepCount = Counter.eso;
		}
		else if (this.StepCount != Counter.esl || Fixed.ddv(distance, Fixed.deh(ShortRange, FixedFactory.dey(MaxSpeed))))
		{
			this.StepCount = Counter.esm;
			// Even in the esm case, a known step count combined with the crf test between
			// trajectory-to-target and Anchor2-to-target switches StepCount to eso.
			if (steps != NoCooldown && Fixed.ded(FixedVector.crf(FixedVector.cqz(trajectory, target), FixedVector.cqz(this.Anchor2, target)), 0))
			{
				this.StepCount = Counter.eso;
			}
		}
		// Delay starts at the FrictionDamp value. It is overridden in order: first by Actor kind
		// bkc (20 or 5 by Anchor.y), then by a vertical gap above 350 (7 for blb and bky, else
		// BlendMedium), then by a small target.y (AnimOffset).
		Fixed delay = FixedFactory.dey(FrictionDamp);
		if (this.Actor.CurrentKind == AnimId.bkc)
		{
			delay = ((Fixed.deg(FixedMath.dbi(this.Anchor.y), 1189) ? FixedFactory.dey(20) : FixedFactory.dey(5)));
		}
		else if (Fixed.def(FixedMath.dbi(Fixed.ddj(target.y, trajectory.y)), 350))
		{
			if (this.Actor.CurrentKind == AnimId.blb || this.Actor.CurrentKind == AnimId.bky)
			{
				delay = FixedFactory.dey(7);
			}
			else
			{
				delay = FixedFactory.dey(BlendMedium);
			}
		}
		else if (Fixed.ded(FixedMath.dbi(target.y), 600))
		{
			delay = FixedFactory.dey(AnimOffset);
		}
		// Steering is produced only outside esl and esn, and only when forced, not in Mode erz, or
		// when the MatchTimer-minus-Tick test against the delay passes. In Mode erz an unforced
		// move therefore waits on that timer.
		if (this.StepCount != Counter.esl && this.StepCount != Counter.esn && (force || this.Mode != AnimState2.erz || Fixed.ddw(Fixed.ddj(CGameTe.MatchTimer, this.Tick), Fixed.dei(delay, 1000))))
		{
			// reachDistance acts as a countdown advanced by one frame time on live frames only.
			// Simulated frames must not consume it.
			if (Fixed.def(this.reachDistance, 0) && stepBack == 0)
			{
				this.reachDistance = Fixed.ddj(this.reachDistance, CGameTe.FrameTimeMs);
				if (Fixed.def(this.reachDistance, 0))
				{
					// While the countdown still runs, target.y is pinned to PosY unless
					// CounterBuffer[3] is 8 or 5 and the Physics-scaled gap test fails. This holds
					// the player on its current depth.
					if (!(Court.CounterBuffer[3] == 8 || Court.CounterBuffer[3] == 5) || Fixed.ded(Fixed.ddj(this.PosY, target.y) * this.Physics, 200))
					{
						target.y = this.PosY;
					}
				}
				else
				{
					// When the countdown expires it is rearmed to FixedFactory.him if ChooseAction
					// returns true, else to FixedFactory.dfa(1).
					this.reachDistance = ((this.ChooseAction() ? FixedFactory.him : FixedFactory.dfa(1)));
					// The restart requires Mode ery, a known step count, (int)CurrentKind below
					// HalfRange and AnimState other than bhx. AnimState must index Animations, and
					// the start offset comes from Infos[0] combined with steps - 1 frame times.
					if (this.Mode == AnimState2.ery && steps != NoCooldown && (int)this.Actor.CurrentKind < HalfRange && this.AnimState != AnimId.bhx)
					{
						Fixed elapsed = Fixed.ddj(this.Animations[(int)this.AnimState].Infos[0], Fixed.deh(steps - 1, CGameTe.FrameTimeMs));
						this.Actor.StartAnim(this.AnimState, true, Fixed.ddf(elapsed), AnimId.bjy);
					}
				}
			}
			// CarryPower takes the x difference and Cooldown the ddf of the y difference between
			// target and trajectory, so the two fields carry the steering direction.
			this.CarryPower = Fixed.ddj(target.x, trajectory.x);
			this.Cooldown = Fixed.ddf(Fixed.ddj(target.y, trajectory.y));
			// Unforced moves zero any component whose dbi value passes the ded test against 5,
			// which drops tiny corrections on one axis.
			if (!force)
			{
				if (Fixed.ded(FixedMath.dbi(this.CarryPower), 5))
				{
					this.CarryPower = Fixed.dda(0);
				}
				if (Fixed.ded(FixedMath.dbi(this.Cooldown), 5))
				{
					this.Cooldown = Fixed.dda(0);
				}
			}
			// When either component passes ddc, both go through ddp with one shared length built
			// from both, so they are scaled together.
			if (Fixed.ddc(this.CarryPower) || Fixed.ddc(this.Cooldown))
			{
				Fixed length = Fixed.ddn(FixedMath.dbs(Fixed.ddi(FixedMath.dbn(this.CarryPower), FixedMath.dbn(this.Cooldown))), 1);
				this.CarryPower = Fixed.ddp(this.CarryPower, length);
				this.Cooldown = Fixed.ddp(this.Cooldown, length);
			}
			return false;
		}
		return true;
	}

		/// <summary>
		/// Per-frame movement for a CPU player. Branches on ShotFlags.esc and on the sign of
		/// Physics times ball.HeightLimitA to choose Anchor, ControlFlags, StepCount and steering.
		/// It always calls the overload, then runs the serve-commit and slide checks.
		/// </summary>
		internal void UpdateMovement()
	{
		MoveFlags moveFlags = MoveFlags.be;
		BallPhysics ball = Court.Ball2;
		// Steering is cleared first, so only the branches below or TryAdvanceMove leave nonzero
		// CarryPower or Cooldown for the overload call.
		this.CarryPower = (this.Cooldown = Fixed.dda(0));
		this.ActionCost = 0;
		if ((this.ControlFlags & ShotFlags.esc) == ShotFlags.be)
		{
			// A true result means no steering this frame. While esb is set, BaseSpeed2 still
			// accumulates frame time with Floor, and StepCount esl turns on MoveFlags.esf and
			// ActionCost 1 for the overload call.
			if (this.TryAdvanceMove(new FixedVector(this.Anchor.x, this.Anchor.y, Fixed.dda(0)), false, 0))
			{
				if ((this.ControlFlags & ShotFlags.esb) != ShotFlags.be)
				{
					this.BaseSpeed2 = Fixed.ddi(this.BaseSpeed2, Fixed.ddo(CGameTe.FrameTimeMs, this.Floor));
				}
				if (this.StepCount == Counter.esl)
				{
					moveFlags = MoveFlags.esf;
					this.ActionCost = 1;
				}
			}
			else if (Mathf.Abs(Fixed.ddb(this.PosY)) > 1114 && this.StepCount != Counter.eso && !Court.FlagsPerPlayer[this.CourtSlot + 1 & 1] && (Fixed.ddx(FixedMath.dbi(this.PosX), Fixed.ddo(CCourt.BaseStep, FixedFactory.dey(75))) || (Fixed.ddw(this.CursorPose.crh(), Fixed.ddn(this.BaseX, 1)) && FixedMath.dbm(this.PosX, this.CursorPose.x))))
			{
				// A negative product means the signs of Physics and ball.HeightLimitA differ. Only
				// then is the opponent's AnimTimer checked.
				if (this.Physics * ball.HeightLimitA < 0)
				{
					PlayerController opponent = Court.Players[this.CourtSlot + 1 & 1];
					Fixed threshold = FixedFactory.dey(20);
					threshold = Fixed.ddi(threshold, Fixed.ddi(Fixed.ddo(Fixed.ddj(FixedFactory.dey(65), Court.CourtZone04), FixedFactory.dey(AnimOffset)), Fixed.ddo(Fixed.ddj(FixedFactory.dey(HalfRange), Court.CounterBalance), FixedFactory.dey(HalfRange))));
					// When the opponent's known timer, in frame time, passes the ddx test against
					// threshold, steering is dropped and StepCount set to esn, so the player halts
					// instead of chasing.
					if (opponent.AnimTimer != NoCooldown && Fixed.ddx(Fixed.deh(opponent.AnimTimer, CGameTe.FrameTimeMs), threshold))
					{
						this.CarryPower = (this.Cooldown = Fixed.dda(0));
						this.StepCount = Counter.esn;
					}
				}
				else if ((this.ControlFlags & ShotFlags.esb) == ShotFlags.be)
				{
					this.CarryPower = (this.Cooldown = Fixed.dda(0));
				}
			}
		}
		else if (Court.FlagsPerPlayer[this.CourtSlot & 1] && Fixed.ddy(this.CursorPose.crh(), FixedFactory.dey(90)) && this.Mode != AnimState2.erz)
		{
			if (Fixed.ddw(ball.CourtMode * this.Physics, Fixed.ddk(this.PosY * this.Physics, BaseSpeed)) || this.Physics * ball.HeightLimitA < 0)
			{
				// CourtSlot ^ 2 pairs slots 0 with 2 and 1 with 3.
				PlayerController partner = Court.Players[this.CourtSlot ^ 2];
				FixedVector spawn;
				this.ComputeSpawnPosition(out spawn, false);
				// Anchor.x goes to FullTurn or -256 by the sign test on the partner's Anchor.x,
				// then through ddn by 1 when spawn.x times partner.PosX passes deg.
				this.Anchor.x = Fixed.dda((Fixed.ded(partner.Anchor.x, 0) ? FullTurn : -256));
				if (Fixed.deg(Fixed.ddo(spawn.x, partner.PosX), 0))
				{
					this.Anchor.x = Fixed.ddn(this.Anchor.x, 1);
				}
				// esb is cleared and set again only for a negative ball product. Otherwise esa is
				// cleared and Anchor may snap to the current position.
				this.ControlFlags &= ~ShotFlags.esb;
				if (this.Physics * ball.HeightLimitA < 0)
				{
					this.ControlFlags |= ShotFlags.esb;
				}
				else
				{
					if (Fixed.ded(Fixed.ddo(spawn.x, partner.PosX), 0))
					{
						this.Anchor.x = this.PosX;
						this.Anchor.y = this.PosY;
					}
					this.ControlFlags &= ~ShotFlags.esa;
				}
			}
		}
		// The overload runs on every path. Its boolean argument is true only when the esl branch
		// above set MoveFlags.esf.
		this.UpdateMovement(moveFlags, moveFlags == MoveFlags.esf, 0);
		if (ball.HeightLimitA * this.Physics < 0)
		{
			if ((this.ControlFlags & ShotFlags.esb) == ShotFlags.be)
			{
				// -1 in BounceSteps[0] means no bounce step is recorded, so PlanPosition is
				// skipped.
				if (ball.BounceSteps[0] != -1)
				{
					this.PlanPosition();
				}
			}
			else if (this.CurrentAttack == PhaseKind.dos && ball.ShotMode == GameMode2.bbf)
			{
				Fixed netLimit = Fixed.dda(989);
				if (Fixed.ddw(FixedMath.dbi(this.Anchor.y), netLimit) && ball.BounceCount > 0 && Fixed.ded(ball.PrevState.d, 0))
				{
					int slot;
					// Scans the opposing slots: CourtSlot 0 checks 1 and 3, slot 1 checks 0 and 2,
					// slot 2 checks only 3, and slot 3 checks only 2.
					for (slot = this.CourtSlot ^ 1; slot < 4; slot += 2)
					{
						PlayerController other = Court.Players[slot];
						if (other.AnimTimer != NoCooldown && Fixed.ddz(other.AnimTimer, Fixed.dek(ball.Depth, 4)))
						{
							break;
						}
					}
					// slot reaching 4 means no opponent broke out, so Anchor.y is set to netLimit
					// on this player's Physics side.
					if (slot >= 4)
					{
						this.Anchor.y = netLimit * this.Physics;
					}
				}
			}
		}
		else if ((this.ControlFlags & ShotFlags.esb) == ShotFlags.be)
		{
			// Momentum counts down by frame time. A random draw against Momentum's ratio to frame
			// time can zero it early.
			this.Momentum = Fixed.ddj(this.Momentum, CGameTe.FrameTimeMs);
			if (Fixed.def(this.Momentum, 0) && Fixed.ddx(this.Momentum, CGameTe.FrameTimeMs) && Fixed.ddw(CGameTe.RandomHb(), Fixed.ddp(this.Momentum, CGameTe.FrameTimeMs)))
			{
				this.Momentum = Fixed.dda(0);
			}
			// On expiry the stage offset is chosen by |PosY| against 640, and Reference copies
			// Anchor before ChooseAction may commit.
			if (Fixed.dee(this.Momentum, 0))
			{
				if (Fixed.def(FixedMath.dbi(this.PosY), 640))
				{
					this.ComputeStageOffset(AnimEvent.eog);
				}
				else
				{
					this.ComputeStageOffset(AnimEvent.eoh);
				}
				this.Reference = this.Anchor;
				if (this.ChooseAction() && (this.ControlFlags & ShotFlags.esb) == ShotFlags.be)
				{
					this.BaseSpeed2 = Fixed.dda(0);
					this.ControlFlags |= ShotFlags.esb;
					// minSpeed interpolates between -15 and FixedFactory.him, using a factor
					// derived from the fok coaching bonus.
					Fixed minSpeed = FixedMath.dbw(FixedFactory.dey(-15), FixedFactory.him, Fixed.deh(2, Fixed.del(1, Fixed.deh(this.GetCoachingBonus(AbilityKind.fok), FixedFactory.hio))));
					// Coach null short-circuits, so IsFacingTarget is evaluated only with a coach
					// present.
					if (Fixed.ddx(this.ComputedSpeed, minSpeed) && Fixed.def(FixedMath.dbi(this.PosY), 939) && Fixed.def(FixedMath.dbi(this.Anchor.y), 939) && (this.Coach == null || !this.IsFacingTarget(this.Anchor.x, this.Coach.Pos.x, this.ComputedOffset)))
					{
						this.EnterIdle(false);
						// Anchor is overwritten by the spawn position, and the 75-threshold draw
						// below may then add a jitter toward ball.RollStart.x when the jitter
						// passes deg against 40.
						this.ComputeSpawnPosition(out this.Anchor, true);
						if (Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(75)))
						{
							Fixed jitter = Fixed.ddj(Court.Ball2.RollStart.x, this.Anchor.x);
							jitter = Fixed.ddo(Fixed.ddo(FixedMath.dbv(jitter), FixedMath.dbj(Fixed.ddl(FixedMath.dbi(jitter), 100), FixedFactory.him, Fixed.dda(125))), CGameTe.RandomHb());
							if (Fixed.deg(FixedMath.dbi(jitter), 40))
							{
								this.Anchor.x = Fixed.ddi(this.Anchor.x, jitter);
							}
						}
					}
					// reachDistance is built from Attributes 27, 31, 32 and 22, shot target x,
					// shot start y and PosY, and StepClock. A known AnimTimer caps it with its
					// frame time scaled by 80. Attributes needs at least 33 entries.
					if (Fixed.ddx(this.Anchor.d, this.HeadingLimit))
					{
						Fixed bonus = Fixed.ddo(Fixed.ddo(Fixed.dek(Fixed.ddi(Fixed.ddi(Fixed.ddi(this.Attributes[27], this.Attributes[31]), this.Attributes[32]), this.Attributes[22]), 4), FixedFactory.hio), FixedFactory.dey(100));
						this.reachDistance = Fixed.dej(1, Fixed.ddi(FixedFactory.dey(225), bonus));
						this.reachDistance = Fixed.ddo(this.reachDistance, FixedMath.dbw(FixedFactory.hin, FixedFactory.dey(70), Fixed.dek(FixedMath.Max(FixedFactory.him, Fixed.ddl(FixedMath.dbi(ball.ShotTarget.x), 35)), 55)));
						this.reachDistance = Fixed.ddo(this.reachDistance, Fixed.dek(Fixed.ddi(FixedMath.Min(FixedFactory.dew(1189), FixedMath.dbi(ball.ShotStart.y)), FixedMath.Min(FixedFactory.dew(1189), FixedMath.dbi(this.PosY))), 2378));
						this.reachDistance = Fixed.ddj(this.reachDistance, ball.StepClock);
						if (this.AnimTimer != NoCooldown)
						{
							this.reachDistance = FixedMath.Min(this.reachDistance, Fixed.ddo(Fixed.deh(this.AnimTimer, CGameTe.FrameTimeMs), FixedFactory.dey(80)));
						}
					}
					// Committing sets StepCount esm and Court.HasServed regardless of the idle and
					// reach branches.
					this.StepCount = Counter.esm;
					Court.HasServed = true;
				}
			}
		}
		// esd is set at the start of the block, so later frames skip it while the flag stays set.
		// It also needs no bounce yet, a recorded bounce step, a nonzero CallIndex, a positive
		// ball product and ActionMode of 4 or more.
		if ((this.ControlFlags & ShotFlags.esd) == ShotFlags.be && ball.BounceCount == 0 && ball.BounceSteps[0] != -1 && Court.CallIndex != 0L && ball.HeightLimitA * this.Physics > 0 && (int)Court.ActionMode >= 4)
		{
			this.ControlFlags |= ShotFlags.esd;
			Fixed sideOffset;
			if (Court.FlagsPerPlayer[this.CourtSlot & 1])
			{
				sideOffset = CCourt.ActiveLineMark;
			}
			else
			{
				sideOffset = CCourt.BaseStep;
			}
			Fixed marginX = Fixed.ddj(Fixed.ddj(FixedMath.dbi(Court.Ball2.RollStart.x), sideOffset), CCourt.CourtCenterOffset);
			Fixed marginY = Fixed.ddj(Fixed.ddl(FixedMath.dbi(Court.Ball2.RollStart.y), 1189), CCourt.CourtCenterOffset);
			Fixed tolerance;
			// A player beyond the roll start on its own side uses HitWindows with the HalfRange
			// factor. Otherwise HitWindowsAlt with 75 is used. Bank.Style must index the chosen
			// table.
			if (Fixed.ddw(this.PosY * this.Physics, ball.RollStart.y * this.Physics))
			{
				tolerance = Fixed.ddl(Fixed.deh(HitWindows[(int)this.Bank.Style], FixedFactory.dey(HalfRange)), 2);
			}
			else
			{
				tolerance = Fixed.deh(HitWindowsAlt[(int)this.Bank.Style], FixedFactory.dey(75));
			}
			// Each margin is combined with tolerance through ddi or ddj, depending on its sign
			// test against 0.
			if (Fixed.def(marginX, 0))
			{
				marginX = Fixed.ddi(marginX, tolerance);
			}
			else
			{
				marginX = Fixed.ddj(marginX, tolerance);
			}
			if (Fixed.def(marginY, 0))
			{
				marginY = Fixed.ddi(marginY, tolerance);
			}
			else
			{
				marginY = Fixed.ddj(marginY, tolerance);
			}
			// Either axis can trigger a slide on a random draw. The draw's bound adds the margin
			// scaled by 4 for x or by 2 for y, and the margin must pass the def test against -12.
			if ((Fixed.def(marginX, -12) && Fixed.ddx(CGameTe.RandomHb(), Fixed.ddi(FixedFactory.dey(HalfRange), Fixed.ddo(marginX, FixedFactory.dey(4))))) || (Fixed.def(marginY, -12) && Fixed.ddx(CGameTe.RandomHb(), Fixed.ddi(FixedFactory.dey(HalfRange), Fixed.ddo(marginY, FixedFactory.dey(2))))))
			{
				Court.Ball2.ShotMode = GameMode2.bbg;
				this.IsSliding = true;
				// Idle and the jitter apply only for a small |Anchor.y| or a margin past 75 on x
				// or 125 on y.
				if (Fixed.ded(FixedMath.dbi(this.Anchor.y), 600) || Fixed.def(marginX, 75) || Fixed.def(marginY, 125))
				{
					this.EnterIdle(true);
					if (Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(75)))
					{
						Fixed jitter = Fixed.ddj(Court.Ball2.RollStart.x, this.Anchor.x);
						jitter = Fixed.ddo(Fixed.ddo(FixedMath.dbv(jitter), FixedMath.dbj(Fixed.ddl(FixedMath.dbi(jitter), 100), FixedFactory.him, Fixed.dda(125))), CGameTe.RandomHb());
						if (Fixed.deg(FixedMath.dbi(jitter), 40))
						{
							this.Anchor.x = Fixed.ddi(this.Anchor.x, jitter);
						}
					}
					// The HalfRange animation starts once per entry into Mode oz, which keeps
					// repeated slide frames from restarting it.
					if (this.Mode != AnimState2.oz)
					{
						this.Actor.StartAnim((AnimId)HalfRange, true, default(Fixed), AnimId.bjy);
						this.Mode = AnimState2.oz;
					}
				}
			}
		}
	}

		/// <summary>
		/// Returns false whenever offset fails the MinSpeed check. Otherwise it compares the
		/// from–to gap with GetBackPose(side).x plus a Scale2 term.
		/// </summary>
		internal bool IsFacingTarget(Fixed from, Fixed to, Fixed offset)
	{
		// Offsets passing the ddw test against MinSpeed skip the pose lookup.
		if (Fixed.ddw(offset, MinSpeed))
		{
			return false;
		}
		// The XOR flips the side when exactly one test flips: the from/to ordering, or the sign of
		// Physics times Modifiers[FrictionDamp].
		AnimId side = (Fixed.ddx(from, to) ^ Fixed.def(this.Physics * this.Modifiers[FrictionDamp], 0)) ? AnimId.bhx : AnimId.bif;
		return Fixed.ddx(FixedMath.dbi(Fixed.ddj(to, from)), Fixed.ddi(FixedMath.dbi(this.GetBackPose(side).x), Fixed.deh(75, this.Scale2)));
	}

		/// <summary>
		/// Replans a latched path by simulating frames and picking the frame where the ball falls
		/// within reach. It returns false when nothing was latched or the plan cannot run.
		/// Otherwise it restores the mutated movement fields, updates BlockCount when a stop was
		/// chosen, and calls MoveToZone on a change.
		/// </summary>
		internal bool RecalculatePath()
	{
		// The latch is consumed here, so each latch set in TryAdvanceMove yields at most one
		// replan.
		if (!this.PathLatched)
		{
			return false;
		}
		this.PathLatched = false;
		BallPhysics ball = Court.Ball2;
		if (this.AnimTimer == NoCooldown || ball.HitGround || ball.BallState == BallPhysics.BallState2.Bounced)
		{
			this.PathLatched = false;
			return false;
		}
		// Example for SegIndex: StepOffsetCounter 100 and AnimTimer 5 give 104, and AnimTimer 0
		// gives 100.
		this.CurrentStep = this.AnimTimer;
		this.BlockCount = this.RetryCount;
		this.SegIndex = ball.StepOffsetCounter + Mathf.Max(0, this.AnimTimer - 1);
		bool isRunning = ConfigStore.Clock.edt();
		double startTime = ConfigStore.Clock.edu();
		Fixed leftReach = Fixed.dda(0);
		Fixed rightReach = Fixed.dda(0);
		// The simulation below moves the player through the overload, so these fields are saved
		// and restored afterwards. Anchor, AnimTimer, BlockCount, SegIndex and FootState are not
		// restored.
		int savedCost = this.ActionCost;
		Fixed savedX = this.PosX;
		Fixed savedY = this.PosY;
		Fixed savedCarry = this.CarryPower;
		Fixed savedCooldown = this.Cooldown;
		Fixed savedHeading = this.Heading;
		Fixed savedSteer = this.PendingSteer;
		FixedVector savedCursor = this.CursorPose;
		int lastStep = this.SegIndex - ball.StepOffsetCounter;
		int fallbackStep = -1;
		Counter savedCount = this.StepCount;
		AnimId savedAnim = this.AnimState;
		bool cancelled = false;
		// lastHeading holds the Heading that leftReach and rightReach were last computed for, so
		// ComputeOffsets runs only when the ddr test against it passes.
		Fixed lastHeading = Fixed.dda(-1000000);
		// AuxSettings supplies the kind unless its CurrentKind is bhx, in which case Actor's kind
		// is used.
		Fixed turnThreshold = FixedMath.dbn(this.GetReachThreshold(((this.AuxSettings.CurrentKind != AnimId.bhx) ? this.AuxSettings : this.Actor).CurrentKind));
		AnimId stance = NormalizeMode(this.AnimState);
		bool wideStance = stance == AnimId.bkd || stance == AnimId.ble;
		// 10000 stands in as the bound when no bounce step applies. Example: BounceSteps[1] = 130
		// with StepOffsetCounter 100 gives 30, and maxStep is then Min(30, CurrentStep +
		// FrictionDamp).
		int bounceStep = 10000;
		if (Court.IsCameraSmoothed)
		{
			this.FootState.Gravity.y = -1f;
		}
		if (ball.BounceCount == 0)
		{
			if (ball.BounceSteps[1] != -1)
			{
				bounceStep = ball.BounceSteps[1] - ball.StepOffsetCounter;
			}
		}
		else if (ball.BounceSteps[0] != -1)
		{
			bounceStep = ball.BounceSteps[0] - ball.StepOffsetCounter;
		}
		int maxStep = Mathf.Min(bounceStep, this.CurrentStep + FrictionDamp);
		Fixed depthLimit = (stance == AnimId.ble) ? this.ForehandOffset : ((stance == AnimId.bkd) ? this.BackWallX : Fixed.ddo(this.HeadingLimit, FixedFactory.dey(105)));
		// lastStep grows at the end of the body, so the horizon extends until SegIndex nears
		// ball.StepCount - 2 or the maxStep test breaks out.
		for (int i = 0; i <= lastStep; i++)
		{
			FixedVector ballPos = ball.GetStep(ball.StepOffsetCounter + i, false, false).Pos;
			// stepBack is i + 1, so each simulated frame plans with its own remaining count.
			bool canStop = this.TryAdvanceMove(new FixedVector(this.Anchor.x, this.Anchor.y, Fixed.dda(0)), false, i + 1);
			bool inReach = false;
			this.FootState.IsReversed = false;
			Fixed cursorAngle = this.CursorPose.cri();
			if (this.IsHandLeft)
			{
				this.PendingSteer = this.BlendTarget;
				this.Heading = FixedMath.dcd(this.Heading, this.PendingSteer, Fixed.dda(HalfRange));
			}
			else if (Fixed.ddv(cursorAngle, turnThreshold))
			{
				this.PendingSteer = Fixed.ddp(Fixed.dei(FixedMath.dbt(this.Physics * this.CursorPose.x, Fixed.ddf(this.CursorPose.y) * this.Physics), 2048), FixedFactory.hir);
				this.Heading = FixedMath.dcd(this.Heading, this.PendingSteer, Fixed.dda(HalfRange));
			}
			else
			{
				this.PendingSteer = Fixed.dda(0);
				this.Heading = FixedMath.dcd(this.Heading, this.PendingSteer, Fixed.dda(BlendRate));
			}
			// ComputeOffsets refreshes leftReach and rightReach for the heading reached after
			// steering on this frame.
			if (Fixed.ddr(this.Heading, lastHeading))
			{
				this.ComputeOffsets(this.Heading, out leftReach, out rightReach, false, this.AnimState, PlayerController.Side.None);
				lastHeading = this.Heading;
			}
			bool ahead = Fixed.ddw(ballPos.y * this.Physics, Fixed.ddk(Fixed.ddi(this.PosY * this.Physics, Fixed.deh(BodyRadius, this.Scale2)), 12));
			bool behind = Fixed.ddx(ballPos.y * this.Physics, Fixed.ddj(this.PosY * this.Physics, Fixed.deh(40, this.Scale2)));
			bool beyondDepth = Fixed.ddw(ballPos.d, depthLimit);
			// A stop is considered only when the ball is neither beyond depthLimit, ahead, nor
			// behind, and only once CallKind + i reaches BlockCount.
			if (!beyondDepth && !ahead && !behind && Court.CallKind + i >= this.BlockCount)
			{
				canStop = true;
				// In Mode ery, or oz with AnimState other than bhx, the ball must lie within the
				// lateral reach and the forward and backward bounds. Outside the reach,
				// FootState.IsReversed is set.
				if (this.Mode == AnimState2.ery || (this.Mode == AnimState2.oz && this.AnimState != AnimId.bhx))
				{
					if (Fixed.ddx(ballPos.x, Fixed.ddj(this.PosX, leftReach)))
					{
						canStop = false;
						this.FootState.IsReversed = true;
					}
					else if (Fixed.ddw(ballPos.x, Fixed.ddi(this.PosX, rightReach)))
					{
						canStop = false;
						this.FootState.IsReversed = true;
					}
					else
					{
						inReach = true;
						if (Fixed.ddx(ballPos.x, Fixed.ddj(this.PosX, this.ForwardBound)) || Fixed.ddw(ballPos.x, Fixed.ddi(this.PosX, this.BackwardBound)))
						{
							canStop = false;
						}
					}
				}
				if (canStop)
				{
					// Stopping at frame i stores i + 1 steps: i = 0 gives AnimTimer 1.
					this.AnimTimer = i + 1;
					cancelled = true;
					break;
				}
			}
			// fallbackStep keeps the first in-reach frame at or after BlockCount. Beyond-depth
			// frames qualify only for the bkd and ble stances.
			if ((fallbackStep < 0 && i >= this.BlockCount && (!beyondDepth || wideStance)) && inReach && !ahead && !behind)
			{
				fallbackStep = i;
			}
			// At the horizon, SegIndex advances and lastStep grows by one, unless the ball has two
			// or fewer steps left.
			if (i == lastStep)
			{
				this.SegIndex++;
				if (this.SegIndex >= ball.StepCount - 2)
				{
					break;
				}
				lastStep++;
			}
			MoveFlags flags = MoveFlags.esk;
			if (this.StepCount == Counter.esl)
			{
				flags |= MoveFlags.esf;
			}
			// With BackdropIndex 8 or more, AnimTimer tracks lastStep during the replay.
			if (Court.BackdropIndex >= 8)
			{
				this.AnimTimer = lastStep;
			}
			this.UpdateMovement(flags, this.StepCount == Counter.esl, i + 1);
			// The replay ends once the ball passes the anchor line or maxStep is reached. With a
			// fallback, AnimTimer becomes fallbackStep + 1. Without one, AnimTimer becomes i only
			// when the ball was ahead.
			if (Fixed.ddw(ballPos.y * this.Physics, Fixed.ddk(Fixed.ddi(this.Anchor.y * this.Physics, Fixed.deh(BodyRadius, this.Scale2)), 12)) || i >= maxStep)
			{
				if (fallbackStep < 0)
				{
					if (ahead)
					{
						this.AnimTimer = i - 1 + 1;
					}
					break;
				}
				this.AnimTimer = fallbackStep + 1;
				cancelled = true;
				break;
			}
		}
		if (Court.IsCameraSmoothed)
		{
			this.FootState.Gravity = CObject3D.ToUnityVector(this.Anchor2);
		}
		// newAnim is read before AnimState is restored, so a stance change made by the simulation
		// can still be detected below.
		AnimId newAnim = this.AnimState;
		this.ActionCost = savedCost;
		this.PosX = savedX;
		this.PosY = savedY;
		this.CarryPower = savedCarry;
		this.Cooldown = savedCooldown;
		this.CursorPose = savedCursor;
		this.StepCount = savedCount;
		this.Heading = savedHeading;
		this.PendingSteer = savedSteer;
		this.AnimState = savedAnim;
		LastLoadTime += ConfigStore.Clock.edu() - startTime;
		LoadCount++;
		if (isRunning)
		{
			ConfigStore.Clock.Stop();
		}
		// Example: CallKind 50 with AnimTimer 4 sets BlockCount to 53.
		if (cancelled)
		{
			this.BlockCount = Court.CallKind + this.AnimTimer - 1;
		}
		// CurrentStep equals the entry AnimTimer, so MoveToZone runs only when the replay changed
		// the stance or the step count.
		if (newAnim != this.AnimState || this.AnimTimer != this.CurrentStep)
		{
			this.MoveToZone(newAnim, false);
		}
		return true;
	}

		/// <summary>
		/// Estimates the time to reach target, weighed against budget. It adds a lateral
		/// correction, a facing penalty and the travel through the seven TuningSets segments.
		/// Medium mode adds braking searches, and Low mode shortens target by ref and switches to
		/// High when the budget runs out. speed reports the final speed after speedPenalty.
		/// </summary>
		internal Fixed SolveApproachTime(ref FixedVector target, Fixed budget, ref FixedVector origin, out Fixed speed, PlayerController.Direction2 mode = PlayerController.Direction2.Lowest)
	{
		int index;
		FixedVector fromOrigin = FixedVector.cqz(origin, this.Anchor2);
		FixedVector toTarget = FixedVector.cqz(target, this.Anchor2);
		// The d component is dropped, so planning is planar.
		toTarget.d = Fixed.dda(0);
		speed = Fixed.dda(0);
		Fixed remaining = toTarget.crj();
		Fixed projection = FixedVector.crf(fromOrigin, toTarget);
		Fixed elapsed = Fixed.dda(0);
		Fixed timeScale = Fixed.dda(1);
		FixedVector projected = FixedVector.crd(toTarget, projection);
		Fixed lowerBound;
		Fixed upperBound;
		this.GetBounds(out lowerBound, out upperBound);
		Fixed baseLimit = this.ApplyBaseOffset(lowerBound);
		// When Profile.fem is set, timeScale adds a ShortRange term scaled by LockOffset against
		// LockAngle.
		if (this.Profile.fem)
		{
			timeScale = Fixed.ddi(timeScale, Fixed.ddo(FixedFactory.dey(ShortRange), Fixed.ddj(this.LockOffset, this.LockAngle)));
		}
		// The first branch handles the projection test on origin against target and starts elapsed
		// from an Acceleration-based term. The second branch consumes lateral offset through the
		// segments and credits its time to elapsed.
		if (Fixed.dee(projection, 0))
		{
			toTarget = FixedVector.cqz(target, origin);
			toTarget.d = Fixed.dda(0);
			Fixed crossLength = projected.crh();
			elapsed = Fixed.ddo(FixedMath.dbs(Fixed.ddp(Fixed.deh(2, crossLength), Fixed.deh(100, this.tuning.Acceleration))), timeScale);
			remaining = toTarget.crj();
		}
		else
		{
			Fixed lateral = FixedVector.crd(toTarget, FixedVector.crf(this.CursorPose, toTarget)).crh();
			FixedVector shift = FixedVector.cqz(fromOrigin, projected);
			toTarget = FixedVector.cqz(target, FixedVector.cqy(this.Anchor2, shift));
			toTarget.d = Fixed.dda(0);
			remaining = toTarget.crj();
			Fixed accumTime = Fixed.dda(0);
			// Whole segments are consumed while their Momentum does not exceed the remaining
			// lateral amount. index below 7 means a partial segment is then solved in closed form,
			// and the checks expect valid results except in segment 6.
			for (index = 0; index < 7; index++)
			{
				PlayerController.AiTuning segment = TuningSets[index];
				if (Fixed.ddw(segment.Momentum, lateral))
				{
					break;
				}
				lateral = Fixed.ddj(lateral, segment.Momentum);
				accumTime = Fixed.ddi(accumTime, segment.Time);
				remaining = Fixed.ddi(remaining, segment.Dist);
			}
			if (index < 7)
			{
				PlayerController.AiTuning lastSegment = TuningSets[index];
				Fixed discriminant = Fixed.ddi(FixedMath.dbn(lastSegment.Slip), Fixed.ddo(Fixed.deh(2, lastSegment.Wear), lateral));
				CAssert.Check(Fixed.def(discriminant, 0) || index == 6, "");
				Fixed partialTime = Fixed.ddp(Fixed.ddi(Fixed.ddf(lastSegment.Slip), FixedMath.dbs(FixedMath.Max(FixedFactory.him, discriminant))), lastSegment.Wear);
				CAssert.Check((Fixed.deg(partialTime, 0) && Fixed.ddy(partialTime, lastSegment.Time)) || index == 6, "");
				accumTime = Fixed.ddi(accumTime, partialTime);
				remaining = Fixed.ddi(remaining, lastSegment.ComputeSlope(partialTime));
			}
			elapsed = Fixed.ddj(elapsed, Fixed.ddo(accumTime, timeScale));
		}
		Fixed minLimit;
		Fixed maxLimit;
		this.ComputeLimits(upperBound, out minLimit, out maxLimit);
		FixedVector cursorProjection = FixedVector.crd(toTarget, FixedVector.crf(this.CursorPose, toTarget));
		Fixed halfLimit = Fixed.dei(baseLimit, 2);
		Fixed cursorLength = cursorProjection.crh();
		Fixed speedPenalty = Fixed.dda(0);
		Fixed turnPenalty = Fixed.dda(0);
		// The facing penalty applies only when the cursor projection passes the ddx test against
		// half of baseLimit.
		if (Fixed.ddx(cursorLength, halfLimit))
		{
			// Example: Physics.Value 1 gives 2048 plus ddb(Heading), and -1 gives 0 plus
			// ddb(Heading).
			int angle = 1024 * (1 + this.Physics.Value) + Fixed.ddb(this.Heading);
			Fixed sin = Fixed.ddf(FixedFactory.Sin(angle));
			Fixed cos = FixedFactory.dex(angle);
			Fixed facing = Fixed.del(1, Fixed.ddi(Fixed.ddo(sin, toTarget.x), Fixed.ddo(cos, toTarget.y)));
			Fixed weight = FixedMath.Min(Fixed.del(1, Fixed.ddp(cursorLength, halfLimit)), Fixed.dek(remaining, MaxSpeed));
			Fixed curve = Fixed.ddo(FixedMath.dbn(facing), facing);
			speedPenalty = Fixed.ddo(Fixed.ddo(curve, weight), baseLimit);
			curve = Fixed.ddo(curve, facing);
			curve = Fixed.dek(Fixed.ddl(curve, 1), BlendMedium);
			turnPenalty = Fixed.ddo(Fixed.ddo(FixedFactory.dey(BlendMedium), curve), weight);
			elapsed = Fixed.ddi(elapsed, turnPenalty);
		}
		bool finished = false;
		for (index = 0; index < 7; index++)
		{
			PlayerController.AiTuning segment = TuningSets[index];
			Fixed segTime;
			Fixed segStart = remaining;
			// A segment that covers the remaining distance is evaluated exactly and ends the walk.
			// Otherwise its full Time and Dist are consumed and speed is set to Resistance plus
			// Momentum.
			if (Fixed.ddy(remaining, segment.Dist))
			{
				segTime = segment.Evaluate(Fixed.ddf(remaining));
				finished = true;
				speed = segment.ComputeDrag(segTime);
				remaining = Fixed.dda(0);
			}
			else
			{
				segTime = segment.Time;
				remaining = Fixed.ddj(remaining, segment.Dist);
				speed = Fixed.ddi(segment.Resistance, segment.Momentum);
			}
			if (mode == PlayerController.Direction2.Medium)
			{
				Fixed brakeDistance = Fixed.dek(Fixed.deh(100, FixedMath.dbn(speed)), 14);
				Fixed slack = Fixed.ddj(budget, Fixed.ddi(elapsed, Fixed.ddo(segTime, timeScale)));
				if (Fixed.ddv(brakeDistance, Fixed.ddl(remaining, 5)) && Fixed.def(slack, 0))
				{
					Fixed remainingBefore = remaining;
					Fixed segTimeBefore = segTime;
					Fixed stopTime;
					// Up to six halvings of the low..high range on segTime search for the point
					// where the braking distance matches what remains. The loop exits early when
					// the error passes neither the upper test against 5 nor the lower test against
					// -5.
					if (Fixed.ddv(brakeDistance, Fixed.ddk(remaining, 5)))
					{
						Fixed low = Fixed.dda(0);
						Fixed high = segTime;
						int iteration = 0;
						for (; iteration < 6; iteration++)
						{
							segTime = Fixed.ddn(Fixed.ddi(low, high), 1);
							remaining = Fixed.ddj(segStart, segment.ComputeSlope(segTime));
							speed = segment.ComputeDrag(segTime);
							Fixed error = Fixed.ddj(Fixed.dek(Fixed.deh(100, FixedMath.dbn(speed)), 14), remaining);
							if (Fixed.def(error, 5))
							{
								high = segTime;
							}
							else
							{
								if (!Fixed.ded(error, -5))
								{
									break;
								}
								low = segTime;
							}
						}
						CAssert.Check(iteration < 6, "");
					}
					finished = true;
					stopTime = Fixed.dek(Fixed.ddl(speed, 1), 7);
					// When the braked stop overruns the budget, the search first tries a
					// closed-form fit in the next segment and otherwise searches segTime across
					// the segment boundary. TuningSets[index + 1] exists only for index below 6.
					if (Fixed.ded(Fixed.ddj(budget, Fixed.ddi(elapsed, Fixed.ddo(Fixed.ddi(segTime, stopTime), timeScale))), 0))
					{
						Fixed low = segTime;
						Fixed high = Fixed.ddj(budget, elapsed);
						Fixed overshoot = FixedFactory.him;
						int iteration;
						PlayerController.AiTuning next = (index < 6) ? TuningSets[index + 1] : null;
						bool needSearch = true;
						if (Fixed.ddw(high, segment.Time) && next != null)
						{
							Fixed nextTime = next.Evaluate(Fixed.ddf(remainingBefore));
							if (Fixed.ddv(Fixed.ddi(nextTime, segment.Time), high))
							{
								segTime = Fixed.ddi(nextTime, segment.Time);
								speed = next.ComputeDrag(nextTime);
								remaining = Fixed.dda(0);
								needSearch = false;
							}
						}
						if (needSearch)
						{
							for (iteration = 0; iteration < 6; iteration++)
							{
								segTime = Fixed.ddn(Fixed.ddi(low, high), 1);
								if (Fixed.ddw(segTime, segment.Time) && next != null)
								{
									Fixed nextOffset = Fixed.ddj(segTime, segment.Time);
									remaining = Fixed.ddj(segStart, Fixed.ddi(segment.Dist, next.ComputeSlope(nextOffset)));
									speed = next.ComputeDrag(nextOffset);
								}
								else
								{
									remaining = Fixed.ddj(segStart, segment.ComputeSlope(segTime));
									speed = segment.ComputeDrag(segTime);
								}
								Fixed spare = FixedMath.Max(FixedFactory.him, Fixed.ddj(budget, Fixed.ddi(elapsed, Fixed.ddo(segTime, timeScale))));
								overshoot = Fixed.ddj(remaining, Fixed.deh(100, Fixed.ddj(Fixed.ddo(speed, spare), Fixed.dek(Fixed.deh(7, FixedMath.dbn(spare)), 2))));
								speed = Fixed.ddj(speed, Fixed.deh(7, spare));
								if (Fixed.ded(overshoot, -5))
								{
									high = segTime;
								}
								else
								{
									if (!Fixed.def(overshoot, 5))
									{
										break;
									}
									low = segTime;
								}
							}
							// Without convergence, segTime is extended by overshoot over speed
							// only when the distance, overshoot and speed tests all pass.
							if (iteration == 6)
							{
								if (Fixed.def(remainingBefore, 0) && Fixed.def(overshoot, ShortRange) && Fixed.def(speed, 0))
								{
									segTime = Fixed.ddi(segTime, Fixed.ddp(overshoot, speed));
								}
								else
								{
									CAssert.Check(iteration < 6 || Fixed.ded(overshoot, ShortRange) || Fixed.def(remainingBefore, 0), "");
								}
							}
						}
					}
					else
					{
						// When budget remains, the lag test decides whether a four-step search
						// refines segTime against maxLimit or speed is simply zeroed.
						Fixed lag = Fixed.ddi(Fixed.ddj(elapsed, turnPenalty), Fixed.ddo(segTime, timeScale));
						if (Fixed.ded(lag, 0) && Fixed.ded(Fixed.ddo(lag, speed), -10))
						{
							Fixed low = segTime;
							Fixed high = segTimeBefore;
							int iteration = 0;
							for (; iteration < 4; iteration++)
							{
								segTime = Fixed.ddn(Fixed.ddi(low, high), 1);
								remaining = Fixed.ddj(Fixed.ddk(segStart, ShortRange), segment.ComputeSlope(segTime));
								speed = segment.ComputeDrag(segTime);
								Fixed error = Fixed.ddj(Fixed.ddp(Fixed.deh(100, FixedMath.dbn(FixedMath.Max(FixedFactory.him, Fixed.ddl(speed, 1)))), Fixed.deh(2, maxLimit)), remaining);
								if (Fixed.def(error, 5))
								{
									high = segTime;
								}
								else
								{
									if (!Fixed.ded(error, -5))
									{
										break;
									}
									low = segTime;
								}
							}
							CAssert.Check(iteration < 4, "");
							Fixed lagAfter = Fixed.ddi(Fixed.ddj(elapsed, turnPenalty), Fixed.ddo(segTime, timeScale));
							Fixed catchUp = Fixed.ddp(Fixed.ddl(speed, 1), maxLimit);
							if (Fixed.ded(lagAfter, 0))
							{
								Fixed probeTime = Fixed.ddi(segTime, lagAfter);
								speed = segment.ComputeDrag(probeTime);
								if (Fixed.def(speed, 1) && Fixed.ddx(elapsed, FixedFactory.dey(-4)))
								{
									segTime = Fixed.ddi(segTime, catchUp);
									segTime = Fixed.ddi(segTime, Fixed.ddo(Fixed.ddj(catchUp, elapsed), FixedFactory.dey(HalfRange)));
								}
								else
								{
									segTime = Fixed.ddi(segTime, Fixed.deh(-2, elapsed));
								}
							}
							else
							{
								speed = Fixed.dda(0);
								segTime = Fixed.ddj(segTime, Fixed.ddp(Fixed.ddo(catchUp, lag), Fixed.ddj(lagAfter, lag)));
							}
							if (Fixed.ddx(speed, baseLimit))
							{
								segTime = Fixed.ddj(segTime, Fixed.ddo(FixedMath.Min(Fixed.dek(budget, 2), FixedFactory.dey(ShortRange)), Fixed.del(1, Fixed.ddp(FixedMath.dbi(Fixed.ddj(speed, Fixed.dek(baseLimit, 2))), Fixed.dek(baseLimit, 2)))));
							}
						}
						else
						{
							speed = Fixed.dda(0);
						}
					}
				}
				else
				{
					speed = Fixed.dda(0);
				}
			}
			elapsed = Fixed.ddi(elapsed, Fixed.ddo(segTime, timeScale));
			// In Low mode, overrunning the budget pulls target back along toTarget by the distance
			// for the overrun time. mode becomes High, so this happens once.
			if (mode == PlayerController.Direction2.Low && Fixed.ddw(elapsed, budget))
			{
				Fixed overTime = Fixed.ddj(segTime, Fixed.ddj(elapsed, budget));
				Fixed excess = Fixed.ddj(segment.ComputeSlope(segTime), segment.ComputeSlope(overTime));
				target = FixedVector.cqz(target, FixedVector.crd(toTarget, excess));
				mode = PlayerController.Direction2.High;
			}
			if (finished)
			{
				break;
			}
		}
		// All seven segments were used without finishing, so the rest is covered at
		// GetEffectiveLimit. Medium mode applies braking and Low mode trims target using
		// TuningSets[6].
		if (index == 7)
		{
			speed = this.GetEffectiveLimit();
			if (mode == PlayerController.Direction2.Medium)
			{
				Fixed finalBrake = Fixed.dek(Fixed.deh(100, FixedMath.dbn(speed)), 14);
				remaining = Fixed.ddj(remaining, finalBrake);
				Fixed brakeTime = Fixed.ddp(remaining, Fixed.dei(speed, 100));
				Fixed stopLag = Fixed.dek(Fixed.ddl(speed, 1), 7);
				Fixed leftover = Fixed.ddj(budget, Fixed.ddi(Fixed.ddi(elapsed, brakeTime), Fixed.ddo(stopLag, timeScale)));
				if (Fixed.ded(leftover, 0))
				{
					elapsed = Fixed.ddj(elapsed, leftover);
					speed = Fixed.deh(-7, leftover);
				}
				else
				{
					if (Fixed.def(speed, 1))
					{
						elapsed = Fixed.ddj(elapsed, Fixed.ddo(timeScale, Fixed.dek(FixedFactory.dey(ShortRange), 1)));
					}
					speed = Fixed.dda(0);
				}
				elapsed = Fixed.ddi(elapsed, brakeTime);
			}
			else
			{
				Fixed tailTime = Fixed.ddp(remaining, Fixed.dei(speed, 100));
				elapsed = Fixed.ddi(elapsed, tailTime);
				if (mode == PlayerController.Direction2.Low && Fixed.ddw(elapsed, budget))
				{
					PlayerController.AiTuning tail = TuningSets[6];
					Fixed extra;
					Fixed beforeTail = Fixed.ddj(elapsed, tailTime);
					if (Fixed.ddv(budget, beforeTail))
					{
						extra = Fixed.ddo(Fixed.dei(this.BaseX, 100), Fixed.ddj(elapsed, budget));
					}
					else
					{
						Fixed tailOffset = Fixed.ddj(tail.Time, Fixed.ddj(beforeTail, budget));
						extra = Fixed.ddo(Fixed.dei(this.BaseX, 100), tailTime);
						extra = Fixed.ddi(extra, Fixed.ddj(tail.Dist, tail.ComputeSlope(tailOffset)));
					}
					target = FixedVector.cqz(target, FixedVector.crd(toTarget, extra));
				}
			}
		}
		// elapsed is floored by a term from the cursor offset and maxLimit, and speed is reduced
		// by speedPenalty with a floor of FixedFactory.him.
		Fixed offsetLength = FixedVector.cqz(this.CursorPose, cursorProjection).crh();
		Fixed minTime = FixedMath.Max(FixedFactory.him, Fixed.ddp(Fixed.ddl(offsetLength, 1), Fixed.deh(2, maxLimit)));
		elapsed = FixedMath.Max(elapsed, Fixed.dei(minTime, 3));
		speed = FixedMath.Max(FixedFactory.him, Fixed.ddj(speed, speedPenalty));
		return Fixed.ddj(budget, elapsed);
	}
}
