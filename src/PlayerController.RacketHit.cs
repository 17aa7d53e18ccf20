/*
 * Resolves one racket swing for this player. It decides whether the swing connects, fills
 * ActiveBody through BuildShotParams, and places, scales, rotates and colours the two foot-shadow
 * markers from that state. Unless the call is a preview, it then reworks the ball's shot vector
 * and landing point in one of three branches, posts the hit to the court, and writes speed
 * telemetry and config entries. Finally it resets the swing and rally state of this player, its
 * partner and the receiving side. The order matters: markers and simulations read the state
 * BuildShotParams fills, and ResetTrajectory runs only after the shot vector has been changed.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// With bHit true the call is a preview pass: collision is not resolved, and the method returns
	/// right after the markers are refreshed and ActionCost and Cooldown are restored.
	/// </summary>
	internal void Racket(bool bHit = false)
	{
		// On the preview pass ResolveCollision is skipped, so result keeps this esv value for the
		// rest of the method.
		MoveResult result = MoveResult.esv;
		BallPhysics ball = Court.Ball2;
		// On a real swing, a zero collision result means no contact, and nothing below runs.
		if (!bHit && (result = ResolveCollision()) == 0)
		{
			return;
		}
		// An esy result becomes esw when AnimState allows a shot and the ball is on its second
		// bounce, so the later esy branch is not taken for such a ball.
		if (IsShotAllowed(AnimState) && result == MoveResult.esy && ball.IsSecondBounce())
		{
			result = MoveResult.esw;
		}
		// Both values are saved here because the preview pass puts them back just before it
		// returns.
		Fixed savedCooldown = Cooldown;
		int savedCost = ActionCost;
		int hitDelay = 0;
		// Computed before the ball is touched, so it reflects the ball as it arrived. It is always
		// false while Court.CallIndex is zero; a dead ball skips event posting, effects and
		// partner resets further down.
		bool isDeadBall = Court.CallIndex != 0 && (ball.BounceCount >= 2 || (int)ball.ShotMode >= 2);
		IsStopping = false;
		PlayerState state = ActiveBody;
		// The ActionIds value is 1 for the preview pass and 0 for a real swing.
		BuildShotParams(state, (ActionIds)(bHit ? 1 : 0));
		if (!bHit)
		{
			// These Last* values are captured only on real swings; they feed the gameplay log and
			// the dev-mode StrikeDiff and StrikeSpot entries.
			LastAngle = state.Confidence.dde();
			LastHeight = state.Accuracy.dde();
			LastSpin = state.Spin.dde();
			LastDistance = 0f;
			LastDelta = state.Agility.dde();
			// Only fdq roles pick a shot here and only fdp roles call Calculate below; every other
			// role keeps hitDelay at 0.
			if (Profile.Soul == PlayerRole.fdq)
			{
				hitDelay = ChooseShot(state, false);
			}
		}
		if (Profile.Soul == PlayerRole.fdp)
		{
			hitDelay = Calculate(state);
		}
		// Visibility is read before the markers move, so a preview over already visible markers
		// can begin its transition from the previous target.
		bool markersVisible = LeftFootShadow.Instance.activeSelf;
		if (markersVisible)
		{
			LeftFootShadow.CopyTargetToStart();
			RightFootShadow.CopyTargetToStart();
		}
		// Width is doubled and both axes get a 1.02 margin; the right marker reuses this vector
		// with only its z taken from ivs.
		Vector3 markerScale = new Vector3(FixedMath.dbi(state.Snapshot.ivp).dde() * 2f * 1.02f, 1f, FixedMath.dbi(state.Snapshot.ivq).dde() * 1.02f);
		LeftFootShadow.Transform.localScale = markerScale;
		markerScale.z = FixedMath.dbi(state.Snapshot.ivs).dde() * 1.02f;
		RightFootShadow.Transform.localScale = markerScale;
		// Landing coordinates are scaled by 0.01 into local space and raised 0.4 above the ground.
		Vector3 markerPosition = new Vector3(state.LandingX.dde(), 0.4f, state.LandingY.dde()) * 0.01f;
		LeftFootShadow.Transform.localPosition = markerPosition;
		RightFootShadow.Transform.localPosition = markerPosition;
		// 2048 Luck units map to 180 degrees, so 1024 gives -90; the left marker is turned a
		// further 180 degrees.
		float markerAngle = -state.Luck.dde() * 180f / 2048f;
		LeftFootShadow.Transform.localEulerAngles = new Vector3(0f, 180f + markerAngle, 0f);
		RightFootShadow.Transform.localEulerAngles = new Vector3(0f, markerAngle, 0f);
		Color markerColor = default(Color);
		// Colour choice has three cases: the deg test on Power uses HeatColors[2] outright, the
		// ddv test blends by heat, and otherwise HeatColors[0] is used.
		if (Fixed.deg(state.Power, 0))
		{
			for (int i = 0; i < 3; i++)
			{
				markerColor[i] = HeatColors[2][i];
			}
		}
		else if (Fixed.ddv(state.Accuracy, state.Nerve))
		{
			// The ratio is remapped from 0..1 to 0.25..0.75. For example, a ratio of 0.5 gives
			// 0.5, which takes the upper half with factor 0 and so yields exactly HeatColors[1]; a
			// ratio of 0 gives 0.25, doubled to 0.5, halfway between HeatColors[0] and
			// HeatColors[1].
			float heat = FixedFactory.dfi(Fixed.ddj(state.Accuracy, state.Nerve)) / (state.Nerve.dde() * 3f);
			heat = heat * 0.5f + 0.25f;
			if (heat < 0.5f)
			{
				heat *= 2f;
				for (int i = 0; i < 3; i++)
				{
					markerColor[i] = Mathf.Lerp(HeatColors[0][i], HeatColors[1][i], heat);
				}
			}
			else
			{
				heat = (heat - 0.5f) * 2f;
				for (int i = 0; i < 3; i++)
				{
					markerColor[i] = Mathf.Lerp(HeatColors[1][i], HeatColors[2][i], heat);
				}
			}
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				markerColor[i] = HeatColors[0][i];
			}
		}
		// Only the RGB channels were copied, so alpha is forced to opaque.
		markerColor.a = 1f;
		LeftFootShadow.Material.color = RightFootShadow.Material.color = markerColor;
		if (bHit || Profile.Soul == PlayerRole.fdp && Profile.Level >= 5)
		{
			ShowSideModels();
		}
		// For a preview over visible markers the start was already copied before the new transform
		// was set; every other case copies it here, after the transform.
		if (!markersVisible || !bHit)
		{
			LeftFootShadow.CopyTargetToStart();
			RightFootShadow.CopyTargetToStart();
		}
		// Both markers record the transform just applied as their new target.
		LeftFootShadow.CaptureTarget();
		RightFootShadow.CaptureTarget();
		// The preview pass ends here, leaving ball and court untouched by the code below.
		if (bHit)
		{
			ActionCost = savedCost;
			Cooldown = savedCooldown;
			return;
		}
		// fdp roles mark the court as serving, except while paused without Fast.
		if (Profile.Soul == PlayerRole.fdp && (!Court.IsPaused || Fast))
		{
			Court.IsServing = true;
		}
		Aim = Fixed.ddk(CGameTe.MatchTimer, hitDelay);
		// A reminder hint: strikes with zero ActionCost that pass the Instinct test are counted,
		// and on the second one "InGamePressButton" is shown and the count restarts. Any nonzero
		// ActionCost clears the count. NeedsReset is cleared, so this check runs once until it is
		// set again.
		if (NeedsReset && ball.BounceCount != 0 && MatchState2.ieg != MatchState2.EStatus.eno && GameSettings.m_DemoMode != DemoMode.Playback && CGameTe.StrikeNeedButtonEntry.cmf())
		{
			if (ActionCost != 0)
			{
				IdleCount = 0;
			}
			else if (Fixed.ddx(state.Instinct, FixedFactory.dey(FrictionDamp)))
			{
				IdleCount++;
				if (IdleCount >= 2)
				{
					CGameTe.ShowHudMessage("InGamePressButton", 0f);
					IdleCount = 0;
				}
			}
			NeedsReset = false;
		}
		// eta is the default class; the reach test and the special-result branches below may
		// replace it with etc or etb.
		ClassKind hitClass = ClassKind.eta;
		// The original landing point is kept so the hazard retry and several branches can restore
		// it.
		Fixed startX = state.LandingX;
		Fixed startY = state.LandingY;
		Fixed power = Fixed.dda(0);
		BallPhysics.SurfaceProfile profile = new BallPhysics.SurfaceProfile();
		state.IsCaptain = false;
		if (state.Hand == 0 && Fixed.ddc(state.Pressure) && !Fixed.ddc(state.Form) && FixedMath.dbl(Fixed.ddj(state.LandingX, PosX), Fixed.ddj(ball.PositionX, PosX)))
		{
			state.IsCaptain = true;
		}
		// The loop simulates the shot and stops on any exit test or when CheckHazards on the
		// landing point returns false. Otherwise the action is switched to oz, the landing point
		// restored and a fallback power derived, capped by ShortRange, before simulating again.
		while (true)
		{
			profile = Simulate(state, state.Speed, state.Form, state.Pressure, DataMode.dmj);
			if (state.Equipment == PhaseKind.oz || (int)result >= 2 || Fixed.deg(state.Power, 0) || Fixed.deg(FixedMath.dbi(state.LandingY), 1189))
			{
				break;
			}
			FixedVector target = new FixedVector(state.LandingX, state.LandingY, Fixed.dda(0));
			if (!ball.CheckHazards(ref target, false, true))
			{
				break;
			}
			SetAction(state, state.Equipment, FrictionDamp);
			// With Equipment set to oz, the first exit test applies on the next pass.
			state.Equipment = PhaseKind.oz;
			state.LandingX = startX;
			state.LandingY = startY;
			power = FixedMath.Min(FixedFactory.dey(ShortRange), Fixed.ddi(Fixed.deh(3, Fixed.ddl(Fixed.dek(FixedMath.dbi(state.LandingY), 1189), 1)), FixedFactory.dey(ShortRange)));
		}
		// power starts at dda(0) and changes only in the retry step, so Power is overwritten only
		// after a retry and only if the ddc test passes.
		if (Fixed.ddc(power))
		{
			state.Power = power;
		}
		if (Fixed.ddx(state.Agility, FixedFactory.dey(40)))
		{
			Fixed reach = Fixed.dei(Fixed.ddo(BaseX, FixedMath.Max(FixedFactory.him, Fixed.ddj(state.Durability, FixedFactory.dey(BlendMedium)))), FrictionDamp);
			FixedVector offset = FixedVector.cqz(Anchor2, CurrentState);
			Fixed distance = offset.cri();
			offset = FixedVector.cqz(Anchor2, OutputState);
			if (Fixed.ddw(FixedMath.Max(distance, offset.cri()), FixedMath.dbn(reach)))
			{
				hitClass = ClassKind.etc;
			}
		}
		// Three cases follow: special results (value 2 or more), shots where the deg test on Power
		// passes, and ordinary shots shaped by speed and spin.
		if ((int)result >= 2)
		{
			if (result == MoveResult.esy)
			{
				// The landing X is shifted by BaseSpeed, with the sign picked by the sign test on
				// ShotStart.x against the player's X; the simulation then runs with scaled Form
				// and Pressure in dmh mode.
				state.LandingX = Fixed.ddk(startX, BaseSpeed * (Fixed.def(Fixed.ddj(ball.ShotStart.x, PosX), 0) ? 1 : -1));
				state.LandingY = startY;
				profile = Simulate(state, state.Speed, Fixed.ddo(state.Form, FixedFactory.dey(HalfRange)), Fixed.ddo(state.Pressure, FixedFactory.dey(HalfRange)), DataMode.dmh);
				Fixed depth = FixedMath.Min(FixedFactory.hin, Fixed.dek(FixedMath.dbi(PosY), 1189));
				ball.ShotSpeed.d = Fixed.ddj(ball.ShotSpeed.d, Fixed.ddi(Fixed.dek(Fixed.ddk(Fixed.dei(FixedMath.dbi(ball.ShotSpeed.y), BlendMedium), 600), 1500), Fixed.dei(Fixed.del(1, depth), FrictionDamp)));
				hitClass = ClassKind.etc;
			}
			else
			{
				// Other special results get a landing point from the player's position plus a
				// RandomHb term, and they mark the hit as etb, which later sets the other player's
				// playState to etd.
				state.LandingX = Fixed.ddi(PosX, Fixed.dei(Fixed.dem(400, Fixed.dei(FixedMath.dbs(state.Speed), HalfRange)), Fixed.def(Fixed.ddj(ball.ShotStart.x, PosX), 0) ? 1 : -1));
				state.LandingY = Fixed.ddi(PosY, Fixed.ddo(Fixed.ddj(CGameTe.RandomHb(), FixedFactory.dey(HalfRange)), Fixed.dem(MaxSpeed, Fixed.dei(state.Speed, 4))));
				profile = Simulate(state, Fixed.ddo(state.Speed, FixedFactory.dey(40)), Fixed.ddo(state.Form, FixedFactory.dey(AnimOffset)), Fixed.ddo(state.Pressure, FixedFactory.dey(AnimOffset)), DataMode.dmi);
				hitClass = ClassKind.etb;
			}
		}
		else if (Fixed.deg(state.Power, 0))
		{
			// Sub-cases are chosen by thresholds on the shot's y speed (1800) and the player's Y
			// (350, 500, 1189).
			if (Fixed.def(FixedMath.dbi(ball.ShotSpeed.y), 1800) && Fixed.def(FixedMath.dbi(PosY), 350))
			{
				if (Fixed.deg(ball.ShotSpeed.d, 100) && Fixed.ddv(Fixed.ddp(ball.ShotSpeed.d, FixedMath.dbi(ball.ShotSpeed.y)), FixedFactory.dey(33)) && Fixed.def(FixedMath.dbi(PosY), 500))
				{
					ball.ShotSpeed.y = Fixed.ddp(ball.ShotSpeed.y, Fixed.ddi(state.Power, FixedFactory.dey(MaxSpeed)));
					ball.ShotSpeed.d = Fixed.ddi(ball.ShotSpeed.d, Fixed.dei(Fixed.ddk(state.Power, 2), HalfRange));
				}
				else if (Fixed.ded(FixedMath.dbi(PosY), 1189) && ActionCost != 0)
				{
					state.LandingX = startX;
					state.LandingY = startY;
					profile = Simulate(state, state.Speed, state.Form, state.Pressure, DataMode.dmh);
					ball.ShotSpeed.d = Fixed.ddj(ball.ShotSpeed.d, Fixed.dek(Fixed.ddo(Fixed.dem(20, Fixed.deh(ShortRange, FixedMath.dbs(state.Power))), Fixed.ddk(Fixed.ddo(FixedMath.dbi(ball.ShotSpeed.y), FixedFactory.dey(66)), 600)), 1500));
				}
				else
				{
					// A lob: landing Y comes from 1214 adjusted by Power, and landing X is
					// recomputed from the start point and the ball's PositionX and CourtMode;
					// Precision is set to 2.
					Fixed lobY = Fixed.ddf(Fixed.dem(1214, Fixed.dei(state.Power, 20))) * Physics;
					state.LandingX = Fixed.ddi(Fixed.ddp(Fixed.ddo(Fixed.ddj(startX, ball.PositionX), Fixed.ddj(lobY, ball.CourtMode)), Fixed.ddj(startY, ball.CourtMode)), ball.PositionX);
					state.LandingY = lobY;
					state.Precision = Fixed.dda(2);
					profile = Simulate(state, state.Speed, state.Form, state.Pressure, DataMode.dmj);
				}
				// LastDistance is set here only for the log; other branches set it from the
				// velocity or leave it at 0.
				LastDistance = state.Power.dde();
			}
			else if (Fixed.ded(FixedMath.dbi(PosY), 500) || (Fixed.ded(FixedMath.dbi(PosY), 715) && ball.BounceCount == 0 || Fixed.ded(FixedMath.dbi(state.LandingY), 500)))
			{
				if (Fixed.ded(FixedMath.dbi(state.LandingY), 500) && Fixed.def(ball.ShotSpeed.d, 200))
				{
					ball.ShotSpeed.d = Fixed.ddj(ball.ShotSpeed.d, Fixed.del(350, Fixed.dej(200, Fixed.ddk(state.Power, 1))));
					ball.ShotSpeed.y = Fixed.ddo(ball.ShotSpeed.y, Fixed.ddj(FixedFactory.dey(BaseSpeed), Fixed.ddp(FixedFactory.dey(80), Fixed.ddk(state.Power, 1))));
				}
				else if (Fixed.ddx(ball.Depth, Fixed.ddi(CCourt.CourtNetOffset, Fixed.ddo(FixedMath.dbi(PosY), FixedFactory.dey(ShortRange)))))
				{
					ball.ShotSpeed.d = Fixed.ddf(Fixed.dek(Fixed.ddo(FixedMath.Max(Fixed.ddl(ball.Depth, 60), Fixed.ddi(Fixed.ddj(Fixed.ddo(ball.Depth, FixedFactory.dey(235)), Fixed.ddi(CCourt.CourtNetOffset, Fixed.ddo(FixedMath.dbi(PosY), FixedFactory.dey(ShortRange)))), Fixed.deh(20, FixedMath.dbs(state.Power)))), Fixed.ddk(FixedMath.dbi(ball.ShotSpeed.y), 500)), 1500));
				}
				else
				{
					// Landing Y comes from 1219 adjusted by Power; when startY passes the ddc
					// test, X is rescaled by the new Y against startY.
					state.LandingY = Fixed.ddf(Fixed.dem(1219, Fixed.dei(FixedMath.dbs(state.Power), 125))) * Physics;
					if (Fixed.ddc(startY))
					{
						state.LandingX = Fixed.ddo(state.LandingX, Fixed.ddp(state.LandingY, startY));
					}
					state.Precision = Fixed.dda(100);
					profile = Simulate(state, FixedMath.Max(Fixed.dda(75), state.Speed), state.Form, state.Pressure, DataMode.dmj);
				}
			}
			else
			{
				state.LandingY = Fixed.ddf(Fixed.dem(1289, Fixed.dei(FixedMath.dbs(state.Power), 200))) * Physics;
				// Hands dme and dmf pull the deeper landing point back by HalfRange times Physics.
				if (state.Hand == DataMode.dme || state.Hand == DataMode.dmf)
				{
					state.LandingY = Fixed.ddl(state.LandingY, HalfRange * Physics);
				}
				if (Fixed.ddc(startY))
				{
					state.LandingX = Fixed.ddo(state.LandingX, Fixed.ddp(state.LandingY, startY));
				}
				state.Precision = Fixed.dda(100);
				profile = Simulate(state, FixedMath.Min(Fixed.dda(110), Fixed.ddo(state.Speed, FixedFactory.dey(120))), state.Form, state.Pressure, DataMode.dmj);
			}
		}
		else
		{
			// Ordinary shot: when targetSpeed passes the ddx test against Spin, the excess bends
			// the shot vector toward a side direction built from the up vector and the shot
			// direction.
			Fixed speed = Fixed.ddo(ball.ShotSpeed.crh(), FixedFactory.dfa(36));
			Fixed targetSpeed = ComputeTargetSpeed(state, speed);
			if (Fixed.ddx(targetSpeed, state.Spin))
			{
				Fixed excess = Fixed.ddj(state.Spin, targetSpeed);
				FixedVector velocity = FixedVector.crd(FixedVector.cra(ball.PrevState), Fixed.ddi(FixedFactory.dey(ShortRange), Fixed.ddo(FixedFactory.dey(90), FixedMath.dbs(Fixed.ddp(excess, state.Spin)))));
				FixedVector up = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(1));
				FixedVector direction = ball.ShotSpeed;
				direction.crj();
				FixedVector side = FixedVector.crg(up, direction);
				side = FixedVector.crg(side, direction);
				Fixed velocityLength = velocity.crh();
				excess = Fixed.ddp(FixedVector.crf(velocity, side), velocityLength);
				velocity = FixedVector.cqz(FixedVector.crd(velocity, FixedFactory.dey(HalfRange)), FixedVector.crd(FixedVector.crd(side, excess), Fixed.dda(2)));
				// The speed cap is 135 for dol kits and 160 otherwise; it is added to the incoming
				// speed.
				Fixed maxSpeed = Fixed.ddo(speed, state.Kit == HitKind.dol ? FixedFactory.dey(135) : FixedFactory.dey(160));
				// Depending on the vertical component, the vector is either rescaled by a factor
				// from the excess or combined with the computed velocity.
				if (Fixed.def(ball.ShotSpeed.d, 0))
				{
					speed = ball.ShotSpeed.crh();
					excess = Fixed.ddn(Fixed.ddk(FixedMath.dbi(excess), 1), 1);
					excess = Fixed.ddp(Fixed.ddo(velocityLength, excess), speed);
					if (state.Hand == DataMode.dmd)
					{
						excess = Fixed.ddo(FixedMath.dbs(excess), FixedFactory.dey(22));
					}
					ball.ShotSpeed = FixedVector.crd(ball.ShotSpeed, Fixed.dem(1, excess));
				}
				else
				{
					ball.ShotSpeed = FixedVector.cqy(ball.ShotSpeed, velocity);
				}
				speed = Fixed.ddo(ball.ShotSpeed.crh(), FixedFactory.dfa(36));
				// When the new speed passes the cap test, the vector is rescaled by maxSpeed over
				// speed.
				if (Fixed.ddw(speed, maxSpeed))
				{
					ball.ShotSpeed = FixedVector.crd(ball.ShotSpeed, Fixed.ddp(maxSpeed, speed));
				}
				// The velocity length, multiplied by 3.6 and divided by 100, is kept for the log.
				LastDistance = velocity.crh().dde() * 3.6f / 100f;
			}
			// Receiver reaction scoring. Eight checks can each add one point and two can subtract
			// one, so the score ranges from -2 to 8. Online play needs 5 points and offline play
			// 4; for example, offline, four passing increments and no decrement are enough.
			if (Court.CallIndex != 0 && !ball.IsSecondBounce())
			{
				// state.Age indexes the receiving player.
				PlayerController receiver = Court.Players[state.Age];
				Fixed limit = Fixed.ddp(FixedMath.dbi(receiver.CursorPose.x), receiver.GetEffectiveLimit());
				bool forcedShot = state.IsRetired || state.Hand == DataMode.dmd || state.Kit == HitKind.dom || Action == PhaseKind.doq || Action == PhaseKind.dor;
				FixedVector spawn;
				// (CourtSlot & 1) ^ 1 selects the other side's flag; for example, slot 2 reads
				// index 1.
				Fixed lineMark = Court.FlagsPerPlayer[(CourtSlot & 1) ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep;
				// ComputeTarget must run before state.Mood is read below.
				ComputeTarget(state);
				receiver.ComputeSpawnPosition(out spawn, true);
				Fixed reach = Fixed.ddp(FixedMath.dbi(state.Mood.x), lineMark);
				Fixed gap = FixedMath.dbi(Fixed.ddj(state.Mood.x, spawn.x));
				int score = 0;
				if (Fixed.ddw(state.Instinct, FixedFactory.dey(FrictionDamp)))
				{
					score++;
				}
				if (Fixed.ddw(state.Instinct, Fixed.ddi(FixedFactory.dey(ArmAngle), Court.IsOnline ? FixedFactory.dey(ShortRange) : Fixed.dda(0))))
				{
					score++;
				}
				if (forcedShot)
				{
					score++;
				}
				if (Fixed.ddw(FixedMath.dbi(PosX), Fixed.ddo(lineMark, FixedFactory.dey(90))))
				{
					score++;
				}
				if (Fixed.ddw(limit, Fixed.ddi(FixedFactory.dey(20), Court.IsOnline ? FixedFactory.dey(35) : Fixed.dda(0))))
				{
					score++;
				}
				if (Fixed.def(gap, 600))
				{
					score++;
				}
				if (Fixed.def(gap, 450))
				{
					score++;
				}
				if (Fixed.ded(gap, 350))
				{
					score--;
				}
				if (Fixed.ded(FixedMath.dbi(PosY), 1189) && ball.BounceCount != 0)
				{
					score++;
				}
				if (Fixed.ddu(state.Pressure, 0) && Fixed.ddt(state.Form, 0))
				{
					score--;
				}
				Fixed roll = CGameTe.RandomHb();
				if (score >= (Court.IsOnline ? 5 : 4))
				{
					reach = Fixed.ddo(reach, Fixed.ddi(FixedMath.Max(state.Instinct, limit), FixedFactory.dey(20)));
					reach = Fixed.ddo(reach, FixedMath.Max(FixedFactory.dey(80), Fixed.dek(gap, 400)));
					if (forcedShot)
					{
						if (!Court.IsOnline)
						{
							reach = Fixed.ddo(reach, FixedFactory.dey(125));
						}
					}
					else
					{
						reach = Fixed.ddo(reach, FixedFactory.dey(60));
					}
					// Court.ElapsedTicks is raised by state.Experience at the end of this method,
					// so this term shifts as strikes add up.
					reach = Fixed.ddo(reach, FixedMath.dbj(Fixed.dda(Court.ElapsedTicks / 100), FixedFactory.dey(HalfRange), FixedFactory.dey(BaseSpeed)));
					// Only when both the reach test and the random roll pass does the court get a
					// new CourtZone11 time and WindZ set to 1.
					if (Fixed.ddw(reach, FixedFactory.dey(20)) && Fixed.ddx(roll, reach))
					{
						Court.CourtZone11 = Fixed.ddi(Fixed.ddk(CGameTe.MatchTimer, 125), Fixed.ddp(Fixed.deh(BaseSpeed, roll), reach));
						Court.WindZ = 1f;
					}
				}
			}
		}
		// The stance bias is applied to copies of Form and Pressure, so the state values stay
		// unchanged for the code below.
		if (state.Hand == DataMode.dmd)
		{
			Fixed form = state.Form;
			Fixed pressure = state.Pressure;
			ApplyStanceBias(ref pressure, ref form, state.Inventory);
			ball.PlanShot(Fixed.dda(0), Fixed.ddo(Fixed.ddf(pressure), Modifiers[FrictionDamp]), true, Effect2.bbp);
		}
		if (!isDeadBall)
		{
			// Quality is -1 for fdq roles; otherwise it is 0, 1 or 2 by testing Confidence against
			// 5 and then 60 times SweetSpotScale.
			int quality = Profile.Soul == PlayerRole.fdq ? -1 : Fixed.ddx(state.Confidence, Fixed.deh(5, state.SweetSpotScale)) ? 0 : Fixed.ddx(state.Confidence, Fixed.deh(60, state.SweetSpotScale)) ? 1 : 2;
			if (hitClass == ClassKind.etb)
			{
				Court.Players[Court.CounterBuffer[0]].playState = ClassKind.etd;
			}
			playState = hitClass;
			Court.QueueEvent(this, GetBoneRigIndex(state.Coach), Action, quality, 1, Fixed.dei(BaseSpeed2, 1000).dcm(), PosY.dcm(), state.IsBenched);
			IsTurning = ball.BounceCount == 0;
			ball.ResetTrajectory(true);
		}
		else
		{
			// A dead ball gets no event; its trajectory is reset in the other mode and its bounce
			// count advanced.
			ball.ResetTrajectory(false);
			ball.BounceCount++;
		}
		// Stored as the log's Wanted field.
		SavedWidth = state.Speed.dde();
		if (CGameTe.ShowStrikeSpeedEntry.cmf())
		{
			if (CGameTe.MphEntry.cmf())
			{
				// The conversion uses 0.621 and rounds by adding 0.5; for example, 150 km/h gives
				// 93.15 + 0.5, shown as 93.
				CGameTe.ShowInfoBoardRaw("{0} mph", new object[] { (int)(Court.CourtZone01.dde() * 0.621f + 0.5f) });
			}
			else
			{
				CGameTe.ShowInfoBoardRaw("{0} km/h", new object[] { (int)(Court.CourtZone01.dde() + 0.5f) });
			}
		}
		if (!Court.IsPaused)
		{
			float strikeSpeed = Mathf.Round(Court.CourtZone01.dde() * (CGameTe.MphEntry.cmf() ? 0.621f : 1f));
			CGameTe.StrikeSpeedEntry.cmh((double)strikeSpeed);
			Config.cmh((double)strikeSpeed);
			// Written only while not paused; StrikeSpin is always written, while the other Strike*
			// entries need dev mode.
			IniFile.CSection section = ConfigStore.Config.emr(Config.SectionName, true, true);
			section.emh("StrikeSpin", (double)Fixed.ddb(Court.Ball2.ShotTarget.crh()), ConfigStore.Config);
			if (GameSettings.m_pDevMode.cmf())
			{
				section.emh("StrikeHeight", (double)Fixed.ddb(Court.Ball2.ShotStart.d), ConfigStore.Config);
				// StrikeY is reported relative to 1189.
				section.emh("StrikeY", (double)(Fixed.ddb(FixedMath.dbi(Court.Ball2.ShotStart.y)) - 1189), ConfigStore.Config);
				section.emh("StrikeDiff", (double)(int)(LastHeight * 100f), ConfigStore.Config);
				section.emh("StrikeSpot", (double)(int)(LastAngle * 100f), ConfigStore.Config);
				section.emh("StrikeID", (double)ActionIndex, ConfigStore.Config);
				section.emg("StrikeName", StateNames[(int)Action], ConfigStore.Config);
				section.emh("Precision", (double)Fixed.ddb(Fixed.dei(state.Agility, 100)), ConfigStore.Config);
				// When the ddu test on ShotDrift fails, "--" is written instead of a number.
				if (Fixed.ddu(ShotDrift, 0))
				{
					section.emh("DeltaPrecision", (double)Fixed.ddb(Fixed.dei(Fixed.ddj(state.Agility, ShotDrift), 100)), ConfigStore.Config);
				}
				else
				{
					section.emg("DeltaPrecision", "--", ConfigStore.Config);
				}
			}
		}
		// Cursor drift applies only when ActionState is 0 and the spawn position passes the y
		// test; the drift grows with Spin and the shot's y speed.
		if (ActionState == 0)
		{
			FixedVector spawnPosition;
			ComputeSpawnPosition(out spawnPosition, false);
			if (Fixed.def(FixedMath.dbi(spawnPosition.y), BaseSpeed))
			{
				Fixed spinBoost = Fixed.ddo(state.Spin, FixedFactory.dey(2778));
				Fixed drift = FixedMath.Max(FixedFactory.him, Fixed.dek(Fixed.ddj(Fixed.ddl(FixedMath.dbi(ball.ShotSpeed.y), 1000), Fixed.ddo(spinBoost, FixedFactory.dey(160))), 2000));
				drift = Fixed.ddi(Fixed.ddi(Fixed.ddo(FixedMath.dbs(drift), FixedFactory.dey(125)), Fixed.ddo(FixedMath.dbi(ball.ShotSpeed.y), FixedFactory.dfb(60))), FixedFactory.dey(100)) * Physics;
				if (state.Kit == HitKind.dom)
				{
					drift = Fixed.ddn(drift, 1);
				}
				CursorPose.y = Fixed.ddj(CursorPose.y, drift);
			}
		}
		// Retired shots reduce Cost by Timing, can trigger the marker and dust effect, and apply
		// the dpi effect only on a live ball; other live shots apply dph instead.
		if (state.IsRetired)
		{
			// The marker and dust effect also need the court to be unpaused, and Timer stamps when
			// they started.
			Cost = Fixed.ddj(Cost, Fixed.deh(1, state.Timing));
			if (Profile.fem && Fixed.ddc(LockOffset) || !Profile.fem && Fixed.ded(Cost, 1))
			{
				if (!Court.IsPaused)
				{
					Marker.SetGlPosition(ball.ShotStart);
					Marker.SetActive(active: true);
					DustEffect.Clear();
					DustEffect.Play();
					Timer = CGameTe.MatchTimer;
				}
			}
			if (!isDeadBall)
			{
				ApplyShotEffectValue(EffectKind.dpi, Fixed.ddo(state.Timing, Fixed.dem(1, Fixed.ddn(state.Focus, 1))));
			}
		}
		else if (!isDeadBall)
		{
			// The dph value starts at 1, gains an Accuracy term for fsg style (plus MaxSpeed when
			// ActionCost is 3 and Kit is 0), then a Form term.
			Fixed effect = Fixed.dda(1);
			if (IsStyle(PlayStyle.fsg))
			{
				effect = Fixed.ddi(effect, Fixed.ddo(FixedFactory.dey(35), FixedMath.dbs(state.Accuracy)));
				if (ActionCost == 3 && state.Kit == 0)
				{
					effect = Fixed.ddi(effect, FixedFactory.dey(MaxSpeed));
				}
			}
			effect = Fixed.ddi(effect, Fixed.ddn(FixedMath.Max(FixedFactory.him, Fixed.dek(Fixed.ddj(state.Form, Fixed.deh(90, FixedFactory.dey(HalfRange))), ArmAngle)), 1));
			ApplyShotEffectValue(EffectKind.dph, Fixed.ddi(effect, Fixed.ddn(state.Focus, 2)));
		}
		// spawned is true unless RequestSpawn returns bhx; the position argument is the ball's X
		// divided by 16.
		bool spawned = Court.RequestSpawn(CourtSlot, true, (HitResult)20000, (int)(ball.PositionX.dde() / 16f), true, 0, -1, 1f) != HitResult.bhx;
		if (CommandName != null && spawned && Bank.GruntFrequency > 0 && state.Kit != HitKind.dol && (int)Action < 6)
		{
			// Higher Bank.GruntFrequency levels speak on more shots: 3 always, 2 on late or specific actions,
			// 1 only on forced ones.
			if (Bank.GruntFrequency == 3 || (Bank.GruntFrequency == 2 && (Fixed.ddw(state.Instinct, FixedFactory.dey(FrictionDamp)) || Action == 0 || Action == PhaseKind.dor)) || (Bank.GruntFrequency >= 1 && (state.IsRetired || Action == PhaseKind.doq || Action == PhaseKind.dor)))
			{
				// The message position is the player's X divided by 16.
				Court.QueueMessage(CommandName, (int)(PosX.dde() / 16f), CourtSlot);
			}
		}
		// On a live ball, fdq players recompute their anchor, and in doubles the partner is sent
		// back to idle.
		if (!isDeadBall)
		{
			if (Profile.Soul == PlayerRole.fdq)
			{
				ComputeSpawnPosition(out Anchor, true);
				ResetState();
			}
			if (Court.FlagsPerPlayer[CourtSlot & 1])
			{
				// CourtSlot ^ 2 pairs slots 0 and 2, and 1 and 3.
				PlayerController partner = Court.Players[CourtSlot ^ 2];
				partner.CurrentAttack = PhaseKind.oz;
				partner.AnimState = AnimId.bhx;
				partner.Coach = null;
				partner.EnterIdle(false);
				if (partner.Mode == AnimState2.ery)
				{
					partner.Mode = AnimState2.erz;
				}
				if (Profile.Soul == PlayerRole.fdp)
				{
					// When the player is close to the center line, an fdp anchor goes to FullTurn
					// or -256 according to the partner's side; otherwise it follows the player's
					// X.
					if (Fixed.ded(FixedMath.dbi(PosX), 100))
					{
						Anchor.x = Fixed.dda(Fixed.ded(partner.PosX, 0) ? FullTurn : -256);
					}
					else
					{
						Anchor.x = PosX;
					}
				}
				if (Profile.Soul == PlayerRole.fdq && partner.Profile.Soul == PlayerRole.fdp)
				{
					Anchor.x = Fixed.dda(Fixed.ded(partner.PosX, 0) ? FullTurn : -256);
				}
				else if (partner.Profile.Soul == PlayerRole.fdq)
				{
					partner.ComputeSpawnPosition(out partner.Anchor, true);
					partner.ComputeStageOffset(AnimEvent.eoj);
				}
			}
		}
		// The format string has 48 placeholders. Named constants serve as indices, so the fields
		// line up only while ShortRange is 10, BodyRadius 13, BlendMedium 15, AnchorIndex 17,
		// AnimOffset 25, FrictionDamp 30 and ArmAngle 45.
		if (GameSettings.m_pCurrent.m_LogGameplay >= 20 && !Court.IsPaused)
		{
			PlayerController first = Court.Players[0];
			PlayerController second = Court.Players[1];
			PlayerController opponent = Court.Players[CourtSlot ^ 1];
			float firstSpeed = first.CursorPose.crh().dde() * 3.6f;
			float secondSpeed = second.CursorPose.crh().dde() * 3.6f;
			string format = "==> Hit by {46}\nSpin: {0:f}; Preci: {1:f3}; BallDif: {2:f3}; Sweet: {3:f3} ; Court Frame : {47}\nSpeedIn: {4:f}; OoC: {5:f1}; Serve: {6:g}\nSsId: {7:D}-{8} ; Speed: {9,2:f0} / {10,2:f0} ; Wz: {11:f}\nWanted: {12:f}; Got: {13:f}; Extra: {14:f1} / {15:f1}\nMaxAcc/Spd: {16:f2} / {17,2:f1} ; {18:f2} / {19,2:f1}\nAx: {20:f}; Ay: {21:f}; Tx: {22:f}; Ty: {23:f}\nPx: {24:f2}; Py: {25:f2}; PrepTime: {26:f2}\nGx: {27:f2}; Gy: {28:f2}; Gs: {29:D}\noPx: {30:f}; oPy: {31:f}; oGx: {32:f}; oGy: {33:f}\nBall: {34:f2} {35:f2} {36:f2} - {37:f2} {38:f2} {39:f2}\nRacket: {40:f1} {41:f1}; Anim: {42:D} - {43:f1}; Scale: {44:f2}\nCurveTopDist: {45}";
			object[] args = new object[48];
			args[0] = LastGap;
			args[1] = LastDelta;
			args[2] = LastHeight;
			args[3] = LastAngle;
			args[4] = LastSpin;
			args[5] = LastDistance;
			args[6] = ResultStage;
			args[7] = ActionIndex;
			args[8] = StateNames[(int)CurrentAttack];
			args[9] = firstSpeed;
			args[ShortRange] = secondSpeed;
			args[11] = first.BaseAngleC.dde();
			args[12] = SavedWidth;
			args[BodyRadius] = Court.CourtZone01.dde();
			args[14] = LastStepX;
			args[BlendMedium] = LastStepY;
			args[16] = first.PeakHold.dde();
			args[AnchorIndex] = first.Peak.dde();
			args[18] = second.PeakHold.dde();
			args[19] = second.Peak.dde();
			args[20] = LastStartX;
			args[21] = LastStartY;
			args[22] = state.LandingX.dde();
			args[23] = state.LandingY.dde();
			args[24] = PosX.dde();
			args[AnimOffset] = PosY.dde();
			args[26] = BaseSpeed2.dde();
			args[27] = Anchor.x.dde();
			args[28] = Anchor.y.dde();
			args[29] = SegIndex;
			args[FrictionDamp] = opponent.PosX.dde();
			args[31] = opponent.PosY.dde();
			args[32] = opponent.Anchor.x.dde();
			args[33] = opponent.Anchor.y.dde();
			args[34] = ball.PositionX.dde();
			args[35] = ball.CourtMode.dde();
			args[36] = ball.Depth.dde();
			args[37] = ball.TrailSamples[0].Pos.x.dde();
			args[38] = ball.TrailSamples[0].Pos.y.dde();
			args[39] = ball.TrailSamples[0].Pos.d.dde();
			args[40] = ForwardBound.dde();
			args[41] = BackwardBound.dde();
			args[42] = state.Coach;
			args[43] = GetFrontPose(state.Coach).x.dde() * +Physics;
			args[44] = Scale2.dde();
			args[ArmAngle] = profile.Damping;
			args[46] = CourtSlot;
			args[47] = Court.CallKind;
			Debug.LogFormat(format, args);
		}
		// Starting at state.Age & 1 and stepping by 2 visits both slots on the receiver's side;
		// for example, Age 3 visits slots 1 and 3.
		for (int slot = state.Age & 1; slot < 4; slot += 2)
		{
			PlayerController teammate = Court.Players[slot];
			if (!isDeadBall)
			{
				teammate.ResetState();
			}
			teammate.HideSideModels(false);
			teammate.ResetToInitial();
		}
		for (int slot = 0; slot < 4; slot++)
		{
			PlayerController player = Court.Players[slot];
			player.ShotLift = Fixed.ddi(player.PosY, Fixed.dei(player.CursorPose.y, HalfRange));
			// RetryCount belongs to this controller, so the chained assignment zeroes it on each
			// of the four passes.
			player.BlockCount = RetryCount = 0;
		}
		// CurrentAttack keeps the action just played before Action is cleared to oz.
		BaseAngleA = BaseAngleC = BaseAngleB = Fixed.dda(0);
		Court.HideTrajectoryMarker();
		AnimState = AnimId.bhx;
		CurrentAttack = Action;
		Action = PhaseKind.oz;
		BaseSpeed2 = Fixed.dda(0);
		Coach = null;
		ComboState = BounceType.est;
		ComboDone = false;
		Elevation = BackWallX;
		Court.ElapsedTicks += state.Experience;
		// When the receiver is not fdp, state.Age is moved to this player if it is fdp, or to its
		// doubles partner if that partner is fdp.
		if (Court.Players[state.Age].Profile.Soul != PlayerRole.fdp)
		{
			if (Profile.Soul == PlayerRole.fdp)
			{
				state.Age = CourtSlot;
			}
			else if (Court.FlagsPerPlayer[CourtSlot & 1] && Court.Players[CourtSlot ^ 2].Profile.Soul == PlayerRole.fdp)
			{
				state.Age = CourtSlot ^ 2;
			}
		}
		int partnerSlot = state.Age ^ 2;
		// The ball starts rolling when the receiver, or its doubles partner with the ball landing
		// in the dbm relation to PosY, is an fdp of level 3 or more.
		if (Court.Players[state.Age].Profile.Level >= 3 && Court.Players[state.Age].Profile.Soul == PlayerRole.fdp || Court.FlagsPerPlayer[state.Age & 1] && Court.Players[partnerSlot].Profile.Soul == PlayerRole.fdp && Court.Players[partnerSlot].Profile.Level >= 3 && FixedMath.dbm(state.LandingY, PosY))
		{
			if (!Court.IsPaused || Fast || Profile.Soul != PlayerRole.fdp)
			{
				ball.StartRoll(true);
			}
		}
		if (!isDeadBall && MatchState2.ieg == MatchState2.EStatus.eno && !Court.IsPaused)
		{
			NetworkMatchSession.AddPendingScore(2);
		}
		ReplayInputFrame(true);
		// This is re-evaluated after the dead-ball bounce increment, so it uses the updated count;
		// SpinPhase counts the strikes that pass and is published just after.
		if (Court.CallIndex == 0 || (ball.BounceCount < 2 && (int)ball.ShotMode < 2))
		{
			Court.ActionMode = global::ActionKind.bkv;
			ball.SpinPhase++;
		}
		CGameTe.StrikeCountEntry.cmh((double)ball.SpinPhase);
	}
}
