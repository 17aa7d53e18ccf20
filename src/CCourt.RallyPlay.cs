/*
 * Runs one rally frame on the court and the switch to the next point. Rally advances Ball2, then,
 * for sides whose FlagsPerPlayer entry is set, decides right after a serve which of two partners
 * plays the ball and moves the other player's anchor. It then adjusts partner anchors, checks
 * whether receivers can still reach the next bounce, updates all four players, updates the camera
 * rig and calls StartPoint once the ball's state ends the rally. StartPoint picks the winning
 * team, schedules NextPointTime, then either awards a point or records the serve result before
 * resetting players and the info board.
 */
using System;
using UnityEngine;

internal partial class CCourt
{
	internal void Rally()
	{
		this.Ball2.AdvanceFrame();
		// Players at serverIndex and serverIndex + 2 are treated as partners, so serverIndex must
		// be 0 or 1 for both Players and FlagsPerPlayer lookups to stay in range.
		int serverIndex = this.GetServerIndex();
		// HasServed is cleared inside this block, so the partner choice runs once per serve, and
		// only after the first bounce step exists (not -1).
		if (this.FlagsPerPlayer[serverIndex] && this.HasServed && this.Ball2.BounceSteps[0] != -1 && this.Phase == MatchPhase.bjr && (int)this.ActionMode >= 7)
		{
			int firstIndex = serverIndex;
			int secondIndex = serverIndex + 2;
			// dzi receives both indices by reference; first and second are then read from the
			// indices as dzi leaves them.
			if (this.Players[secondIndex].Profile.Soul == PlayerRole.fdp && this.Players[firstIndex].Profile.Soul == PlayerRole.fdq)
			{
				ConfigStore.dzi<int>(ref firstIndex, ref secondIndex);
			}
			PlayerController first = this.Players[firstIndex];
			PlayerController second = this.Players[secondIndex];
			CAssert.Check(FixedMath.dbm(first.PosX, second.PosX) || (first.CourtSlot & 1) == 0 || Fixed.ded(FixedMath.dbi(first.PosY), 1189) || Fixed.ded(FixedMath.dbi(second.PosY), 1189), "");
			this.HasServed = false;
			// When second has role fdp, no partner choice is made and both players keep their
			// current anchors.
			if (second.Profile.Soul != PlayerRole.fdp)
			{
				bool highBounce = Fixed.def(this.Ball2.GetStep(this.Ball2.BounceStepIndex[0], false, false).Pos.d, 275);
				Fixed slope = Fixed.ddp(Fixed.ddj(this.Ball2.RollStart.x, this.Ball2.ShotStart.x), Fixed.ddj(this.Ball2.RollStart.y, this.Ball2.ShotStart.y));
				// When highBounce holds, both intercepts use the same Y value built from 640 *
				// first.Physics; otherwise each player's own PosY is used.
				Fixed firstInterceptX = Fixed.ddi(Fixed.ddo(Fixed.ddj(highBounce ? FixedFactory.dew(640 * first.Physics) : first.PosY, this.Ball2.ShotStart.y), slope), this.Ball2.ShotStart.x);
				Fixed secondInterceptX = Fixed.ddi(Fixed.ddo(Fixed.ddj(highBounce ? FixedFactory.dew(640 * first.Physics) : second.PosY, this.Ball2.ShotStart.y), slope), this.Ball2.ShotStart.x);
				bool firstInReach = FixedMath.dbl(firstInterceptX, first.PosX);
				bool secondInReach = FixedMath.dbl(secondInterceptX, second.PosX);
				// Mode First means no choice was made, and the assignment below does nothing for
				// it.
				CCourt.CourtMode mode = CCourt.CourtMode.First;
				bool bothBehindLine = Fixed.deg(FixedMath.dbi(first.PosY), 640) && Fixed.deg(FixedMath.dbi(second.PosY), 640);
				bool bothInsideLine = Fixed.ded(FixedMath.dbi(first.PosY), 640) && Fixed.ded(FixedMath.dbi(second.PosY), 640);
				// If the players are split, one passing each line test, mode stays First and
				// neither anchor changes.
				if (bothBehindLine || bothInsideLine)
				{
					// Aim point is RollStart pushed along RollSpeed, scaled by 3 through ddn, with
					// z set to 0.
					FixedVector aimPoint = new FixedVector(Fixed.ddi(this.Ball2.RollStart.x, Fixed.ddn(this.Ball2.RollSpeed.x, 3)), Fixed.ddi(this.Ball2.RollStart.y, Fixed.ddn(this.Ball2.RollSpeed.y, 3)), Fixed.dda(0));
					// Reach decides first: only second in reach gives Third or Fourth, only first
					// in reach gives Second, and both or neither leave First for the tie-breaks
					// below.
					if (secondInReach)
					{
						if (!firstInReach)
						{
							if (bothBehindLine && FixedMath.dbm(aimPoint.x, second.PosX))
							{
								mode = CCourt.CourtMode.Third;
							}
							else
							{
								mode = CCourt.CourtMode.Fourth;
							}
						}
					}
					else if (firstInReach)
					{
						mode = CCourt.CourtMode.Second;
					}
					if (mode == CCourt.CourtMode.First)
					{
						if (bothBehindLine)
						{
							if (FixedMath.dbl(aimPoint.x, second.PosX))
							{
								if (FixedMath.dbm(aimPoint.x, first.PosX))
								{
									mode = CCourt.CourtMode.Fourth;
								}
							}
							else if (FixedMath.dbl(aimPoint.x, first.PosX))
							{
								mode = CCourt.CourtMode.Second;
							}
						}
						// Inside the line the intercept gaps decide; the player whose gap wins ddx
						// takes the ball. Otherwise the distances from aimPoint to each Anchor2
						// decide.
						if (bothInsideLine)
						{
							Fixed firstGap = FixedMath.dbi(Fixed.ddj(firstInterceptX, first.PosX));
							Fixed secondGap = FixedMath.dbi(Fixed.ddj(secondInterceptX, second.PosX));
							if (Fixed.ddx(firstGap, secondGap))
							{
								mode = CCourt.CourtMode.Second;
							}
							else
							{
								mode = CCourt.CourtMode.Fourth;
							}
						}
						else if (mode == CCourt.CourtMode.First)
						{
							Fixed firstDistance = FixedVector.cqz(aimPoint, first.Anchor2).crh();
							Fixed secondDistance = FixedVector.cqz(aimPoint, second.Anchor2).crh();
							if (Fixed.ddx(firstDistance, secondDistance))
							{
								mode = CCourt.CourtMode.Second;
							}
							else
							{
								mode = CCourt.CourtMode.Fourth;
							}
						}
					}
				}
				// Third and Fourth hand the ball to the second player, so the first one steps back. The
				// Second branch below is the mirror case.
				if (mode == CCourt.CourtMode.Third || mode == CCourt.CourtMode.Fourth)
				{
					// Third only moves first when its role is fdq; Fourth always sends it to idle.
					if (first.Profile.Soul == PlayerRole.fdq || mode == CCourt.CourtMode.Fourth)
					{
						first.EnterIdle(false);
						if (first.Profile.Soul == PlayerRole.fdq)
						{
							// Anchor side comes from an XOR: with ded(second.PosX, 0) true and
							// secondInReach true the XOR is false, giving +256.
							first.Anchor.x = Fixed.dda((Fixed.ded(second.PosX, 0) ^ secondInReach) ? -256 : 256);
							if ((second.ControlFlags & ShotFlags.esb) == ShotFlags.po)
							{
								second.Anchor.x = Fixed.ddf(first.Anchor.x);
							}
							// Two RandomHb draws are taken: one builds a bias from the style
							// tables, the other is compared with a threshold from ShotSpeed.y,
							// FarDistance and CloseRange; a pass moves the anchor to 540 *
							// Physics.
							if (Fixed.def(FixedMath.dbi(first.Anchor.y), 640))
							{
								Fixed bias = Fixed.dem(PlayerController.ForceScales[(int)first.Bank.Style], Fixed.deh(PlayerController.ForceOffsets[(int)first.Bank.Style], CGameTe.RandomHb()));
								if (Fixed.ddx(CGameTe.RandomHb(), Fixed.dej(CCourt.DistanceScale, Fixed.ddi(Fixed.ddk(FixedMath.dbi(this.Ball2.ShotSpeed.y), CCourt.FarDistance), Fixed.dei(bias, CCourt.CloseRange)))))
								{
									first.Anchor.y = Fixed.dda(540 * first.Physics);
								}
							}
						}
					}
				}
				else if (mode != CCourt.CourtMode.First)
				{
					second.EnterIdle(false);
					second.Anchor.x = Fixed.dda((Fixed.ded(first.PosX, 0) ^ firstInReach) ? -256 : 256);
					if ((first.ControlFlags & ShotFlags.esb) == ShotFlags.po)
					{
						first.Anchor.x = Fixed.ddf(second.Anchor.x);
					}
					if (Fixed.def(FixedMath.dbi(second.Anchor.y), 640))
					{
						Fixed bias = Fixed.dem(PlayerController.ForceScales[(int)second.Bank.Style], Fixed.deh(PlayerController.ForceOffsets[(int)second.Bank.Style], CGameTe.RandomHb()));
						if (Fixed.ddx(CGameTe.RandomHb(), Fixed.dej(CCourt.DistanceScale, Fixed.ddi(Fixed.ddk(FixedMath.dbi(this.Ball2.ShotSpeed.y), CCourt.FarDistance), Fixed.dei(bias, CCourt.CloseRange)))))
						{
							// The Y anchor here is scaled by first.Physics, not second's.
							second.Anchor.y = Fixed.dda(540 * first.Physics);
						}
					}
				}
			}
		}
		// Each side with its flag set is checked again every frame, with the same index order
		// through dzi as above.
		for (int i = 0; i < 2; i++)
		{
			if (this.FlagsPerPlayer[i])
			{
				int leaderIndex = i;
				int partnerIndex = i + 2;
				if (this.Players[partnerIndex].Profile.Soul == PlayerRole.fdp && this.Players[leaderIndex].Profile.Soul == PlayerRole.fdq)
				{
					ConfigStore.dzi<int>(ref leaderIndex, ref partnerIndex);
				}
				PlayerController leader = this.Players[leaderIndex];
				PlayerController partner = this.Players[partnerIndex];
				// Only an fdp leader with an fdq partner that is not in mode ery, and passes the
				// ddw distance test against three times PrevState.y, gets its anchor moved.
				if (leader.Profile.Soul == PlayerRole.fdp && partner.Profile.Soul == PlayerRole.fdq && partner.Mode != AnimState2.ery && Fixed.ddw(FixedMath.dbi(Fixed.ddj(partner.PosY, this.Ball2.CourtMode)), Fixed.ddn(FixedMath.dbi(this.Ball2.PrevState.y), 3)))
				{
					bool moved = false;
					if (Fixed.ddx(leader.PosY * leader.Physics, Fixed.ddl(this.Ball2.CourtMode * leader.Physics, 100)) && Fixed.ddx(leader.CursorPose.y * leader.Physics, FixedFactory.dey(CCourt.DefaultAlpha)))
					{
						if (this.Ball2.BounceSteps[0] != -1 && this.Ball2.BounceCount == 0 && FixedMath.dbm(partner.Anchor.x, this.Ball2.RollStart.x) && (partner.AnimTimer == -125 || Fixed.dee(partner.ComputedSpeed, 0)))
						{
							// Partner goes to +256 or -256 by the sign test on RollStart.x, only
							// before any bounce and while its timer is -125 or its speed passes
							// dee.
							partner.Anchor.x = Fixed.dda(Fixed.deg(this.Ball2.RollStart.x, 0) ? 256 : -256);
							moved = true;
						}
					}
					else
					{
						// Mirrored checks: leader past +64 or -64 in X, with cursor, cost or carry
						// power pointing the same way, pushes the partner to the opposite side.
						if (Fixed.def(leader.PosX, 64) && Fixed.deg(leader.CursorPose.x, 0) && (leader.ActionCost != 0 || Fixed.deg(leader.CarryPower, 0)) && Fixed.def(partner.Anchor.x, 0))
						{
							partner.Anchor.x = Fixed.dda(-256);
							moved = true;
						}
						else if (Fixed.ded(leader.PosX, -64) && Fixed.dee(leader.CursorPose.x, 0) && (leader.ActionCost != 0 || Fixed.dee(leader.CarryPower, 0)) && Fixed.ded(partner.Anchor.x, 0))
						{
							partner.Anchor.x = Fixed.dda(256);
							moved = true;
						}
					}
					// After a move, esb is cleared or set from HeightLimitA, the bounce state and
					// the product of the new anchor X with RollStart.x; AnimTimer -125 lets the
					// test at the move above pass again on later frames.
					if (moved)
					{
						if (this.Ball2.HeightLimitA * partner.Physics > 0 && this.Ball2.BounceSteps[0] != -1 && this.Ball2.BounceCount == 0 && Fixed.deg(Fixed.ddo(partner.Anchor.x, this.Ball2.RollStart.x), 0))
						{
							partner.ControlFlags &= ~ShotFlags.esb;
						}
						else
						{
							partner.ControlFlags |= ShotFlags.esb;
						}
						partner.AnimTimer = -125;
					}
				}
			}
		}
		// Edge limit adds ActiveLineMark only when HeightLimitA is nonzero and the server's side
		// flag is set; every other case adds BaseStep.
		int edgeLimit = CCourt.CourtCenterOffset.dcm();
		if (+this.Ball2.HeightLimitA != 0)
		{
			if (this.FlagsPerPlayer[serverIndex])
			{
				edgeLimit += Fixed.ddb(CCourt.ActiveLineMark);
			}
			else
			{
				edgeLimit += Fixed.ddb(CCourt.BaseStep);
			}
		}
		else
		{
			edgeLimit += Fixed.ddb(CCourt.BaseStep);
		}
		// Once the ball has bounced, bounce slot 0 is used, otherwise slot 1.
		int stepSlot = (this.Ball2.BounceCount != 0) ? 0 : 1;
		if (this.CallIndex != 0 && this.ActionMode == global::ActionKind.bkv && this.Ball2.BounceSteps[stepSlot] != -1 && this.LeftTeam == HitResult.bhx && (this.Ball2.BounceCount != 0 || (((Fixed.def(FixedMath.dbi(this.Ball2.CourtMode), 1189) && Fixed.def(Fixed.ddo(this.Ball2.CourtMode, this.Ball2.PrevState.y), 0)) || (Fixed.def(FixedMath.dbi(this.Ball2.PositionX), edgeLimit) && Fixed.def(Fixed.ddo(this.Ball2.PositionX, this.Ball2.PrevState.x), 0))) && Fixed.def(this.Ball2.Depth, 40))))
		{
			Fixed arrivalTime = Fixed.ddj(Fixed.deh(this.Ball2.BounceSteps[stepSlot], CGameTe.FrameTimeMs), this.Ball2.StepClock);
			FixedVector landing = this.Ball2.GetStep(this.Ball2.BounceSteps[stepSlot], false, false).Pos;
			int reached = 0;
			// Receivers are checked in order serverIndex, then serverIndex + 2 for doubles; the
			// loop stops at the first one for whom either ddv test holds.
			while (reached < (this.FlagsPerPlayer[serverIndex] ? 2 : 1))
			{
				PlayerController receiver = this.Players[serverIndex + reached * 2];
				if (Fixed.ddv(Fixed.ddk(receiver.PosY * receiver.Physics, CCourt.BallRadius), this.Ball2.CourtMode * receiver.Physics))
				{
					break;
				}
				FixedVector spawn;
				FixedVector landingPoint = new FixedVector(landing.x, landing.y, Fixed.dda(0));
				receiver.ComputeSpawnPosition(out spawn, false);
				Fixed approach;
				if (Fixed.ddv(receiver.SolveApproachTime(ref landingPoint, arrivalTime, ref spawn, out approach, PlayerController.Direction2.Lowest), FixedFactory.dey(-75)))
				{
					break;
				}
				reached++;
			}
			// Applause fires only when no receiver stopped the loop, so reached equals one for a
			// single side or two for doubles.
			if (reached == ((!this.FlagsPerPlayer[serverIndex]) ? 1 : 2))
			{
				this.Applause();
			}
		}
		for (int j = 0; j < 4; j++)
		{
			// On even frames players are updated as 3, 2, 1, 0; on other frames as 0, 1, 2, 3.
			PlayerController player = this.Players[(!this.IsEvenFrame) ? j : (4 - j - 1)];
			if (player.Profile.Soul != PlayerRole.po)
			{
				if (player.Profile.Soul == PlayerRole.fdp)
				{
					// fdp players with a nonzero ActionCost take input; the rest clear esb and esc
					// and run UpdateMovement with MoveFlags.be.
					if (player.ActionCost != 0)
					{
						player.UpdateInput(true);
					}
					else
					{
						player.ControlFlags &= ~(ShotFlags.esb | ShotFlags.esc);
						// Combo state resets once the ddj difference of MatchTimer and EffectTime
						// passes OpponentStartX; base angles stay as they are in mode ery.
						if (Fixed.def(Fixed.ddj(CGameTe.MatchTimer, player.EffectTime), CCourt.OpponentStartX))
						{
							player.ComboState = BounceType.est;
							player.ComboDone = false;
							if (player.Mode != AnimState2.ery)
							{
								player.BaseAngleA = (player.BaseAngleB = (player.BaseAngleC = Fixed.dda(0)));
							}
						}
						player.UpdateMovement(MoveFlags.be, false, 0);
					}
					player.UpdateSwingVariant();
				}
				else
				{
					player.UpdateMovement();
				}
				player.Racket(false);
			}
		}
		// Camera rig is updated after every player has moved this frame.
		this.UpdateCameraRig();
		// Rally ends in phase bjr when ShotMode is 3 or more, the ball bounced twice with a
		// nonzero CallIndex, or it is rolling; Launch runs CheckHazards on State first.
		if (this.Phase == MatchPhase.bjr && ((int)this.Ball2.ShotMode >= 3 || (this.Ball2.BounceCount >= 2 && this.CallIndex != 0) || this.Ball2.IsRollingOnCourt()))
		{
			if (this.Ball2.ShotMode == GameMode2.Launch)
			{
				this.Ball2.CheckHazards(ref this.Ball2.State, true, true);
			}
			this.StartPoint(-1, true);
		}
	}

	/// <summary>
	/// A team of -1 means the winner is worked out here; force reschedules NextPointTime even when
	/// already scoring.
	/// </summary>
	internal void StartPoint(int team = -1, bool force = true)
	{
		// Recover is reset before ShotMode is read below, so such a ball is judged as Normal.
		if (this.Ball2.ShotMode == GameMode2.Recover)
		{
			this.Ball2.ShotMode = GameMode2.Normal;
		}
		int winner;
		if (team != -1)
		{
			winner = team;
		}
		else if ((this.Ball & global::CourtFlags.bpe) != global::CourtFlags.po)
		{
			winner = 0;
		}
		else
		{
			PlayerController server = this.Players[this.CounterBuffer[0]];
			if (this.Ball2.ShotMode != GameMode2.po)
			{
				// Side comes from the server's CourtSlot bit 0: slot 3 gives side 1, so a ShotMode
				// other than po gives winner 0, and po gives winner 1.
				winner = (server.CourtSlot & 1 ^ 1);
			}
			else
			{
				winner = (server.CourtSlot & 1);
			}
		}
		// Captured before Phase becomes bjw, so the animation restart below runs only on the first
		// entry into scoring.
		bool wasScoring = this.Phase == MatchPhase.bjw;
		if (force || this.Phase != MatchPhase.bjw || Fixed.ddz(this.NextPointTime, CGameTe.MatchTimer))
		{
			// Delay grows by 500, 1000 or 1500 for LeftTeam values bih, bii and bij, and the
			// result is written to config under Intern.
			this.NextPointTime = Fixed.ddk(CGameTe.MatchTimer, CCourt.FarDistance).dcm();
			if (this.LeftTeam == HitResult.bih)
			{
				this.NextPointTime += 500;
			}
			else if (this.LeftTeam == HitResult.bii)
			{
				this.NextPointTime += 1000;
			}
			else if (this.LeftTeam == HitResult.bij)
			{
				this.NextPointTime += 1500;
			}
			ConfigStore.Config.eni("Intern", "NextPointTime", (double)this.NextPointTime);
		}
		this.Phase = MatchPhase.bjw;
		if (this.CallIndex == 0)
		{
			CGameTe.SetReplayMode(Effect.bsa);
		}
		this.Applause();
		// Integer division by 320 turns ElapsedTicks into the commentary argument; three fresh
		// RandomHb values are passed.
		Commentary.TryCommentate(this.ElapsedTicks / 320, CGameTe.RandomHb(), CGameTe.RandomHb(), CGameTe.RandomHb());
		if (this.CallIndex != 0)
		{
			this.AwardPoint(winner, force);
		}
		else
		{
			this.RecordServeResult(winner);
			this.SetPendingTeam(winner);
			this.CurrentServeKind = ServeKind.dpc;
			if (GameSettings.m_DemoMode == DemoMode.qo)
			{
				// In demo mode a winner other than ExpectedSeat - 1 returns here, after Phase is
				// already bjw but before ActionMode and players are reset.
				CAssert.Check(this.ExpectedSeat == winner + 1, "");
				if (this.ExpectedSeat != winner + 1)
				{
					return;
				}
			}
			this.ActiveSeat = winner;
			if (this.Crowd != BallState.bms)
			{
				this.ChangeEnds();
			}
		}
		this.ActionMode = global::ActionKind.bkv;
		if (this.CallIndex == 0)
		{
			// Players are repositioned only when CallIndex is 0.
			for (int i = 0; i < 4; i++)
			{
				PlayerController player = this.Players[i];
				if (!this.FlagsPerPlayer[i & 1])
				{
					player.Anchor.x = Fixed.dda(0);
				}
				else
				{
					int partnerIndex = i ^ 2;
					if (this.Players[partnerIndex].Profile.Soul == PlayerRole.fdp)
					{
						// An fdp partner at index i ^ 2 sends this player to the side opposite the
						// partner's X.
						player.Anchor.x = Fixed.dda(Fixed.ded(this.Players[partnerIndex].PosX, 0) ? 256 : -256);
					}
					else
					{
						// Indices 0 and 1 give 1 - 0 = +256 * Physics; indices 2 and 3 give 1 - 2
						// = -256 * Physics.
						player.Anchor.x = Fixed.dda((1 - (i & 2)) * 256 * player.Physics);
					}
				}
				player.Anchor.y = Fixed.dda(1300 * player.Physics);
				player.EnterIdle(false);
				player.ForwardBound = (player.BackwardBound = Fixed.dda(50));
			}
		}
		for (int j = 0; j < 4; j++)
		{
			PlayerController player = this.Players[j];
			if (player.Profile.Soul != PlayerRole.po)
			{
				// StateCount counts down once per point; at zero the XP boost and its saved
				// XpBoostChoice setting are both cleared.
				if (player.StateCount > 0)
				{
					int remaining = player.StateCount - 1;
					player.StateCount = remaining;
					if (remaining == 0)
					{
						player.XpBoostBase = Fixed.dda(0);
						player.SettingsSection.emh("XpBoostChoice", 0.0, ConfigStore.Config);
					}
				}
				if (Fixed.def(player.BackSpeed, 0))
				{
					// BackSpeed shrinks by HitMargin each point but never below him.
					player.BackSpeed = FixedMath.Max(FixedFactory.him, Fixed.ddj(player.BackSpeed, PlayerController.HitMargin));
				}
			}
		}
		// Deuce board needs a nonzero DeuceCount, both fault counts at 3 and no active side;
		// otherwise CallIndex indexes FaultMessages and must stay within that array.
		if (this.DeuceCount != 0 && this.FaultCounts[0] == 3 && this.FaultCounts[1] == 3 && this.ActiveSideCount == 0)
		{
			CGameTe.ShowInfoBoard("Deuce#", new object[]
			{
				this.DeuceCount
			});
		}
		else
		{
			CGameTe.ShowInfoBoard(CCourt.FaultMessages[this.CallIndex], Array.Empty<object>());
		}
		if (!wasScoring)
		{
			// All five actor slots restart animation bnq unless already running it.
			for (int k = 0; k < 5; k++)
			{
				ActorSlot slot = (ActorSlot)k;
				if (this.Actors[(int)slot].CurrentKind != AnimId.bnq)
				{
					this.StartAnimation(slot, AnimId.bnq, true);
				}
			}
		}
	}

	internal PlayerController GetPartner()
	{
		// Side comes from the server's index bit 0: CounterBuffer[0] of 2 gives side 0, opponent
		// index 1, and for an oz attack with side 1 flagged, index 3.
		int side = this.CounterBuffer[0] & 1;
		PlayerController opponent = this.Players[side ^ 1];
		if (opponent.CurrentAttack == PhaseKind.oz && this.FlagsPerPlayer[side ^ 1])
		{
			return this.Players[(side ^ 1) + 2];
		}
		return opponent;
	}

	internal PhaseKind GetServeDirection()
	{
		// Server in playState etb takes its direction from GetPartner's CurrentAttack; otherwise
		// CounterBuffer[3] is cast to PhaseKind.
		if (this.Players[this.CounterBuffer[0]].playState == ClassKind.etb)
		{
			return this.GetPartner().CurrentAttack;
		}
		return (PhaseKind)this.CounterBuffer[3];
	}
}
