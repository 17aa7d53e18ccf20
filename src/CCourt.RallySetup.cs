/*
 * Prepares the court for each rally. It picks the umpire announcement clip, swaps the danger-zone
 * texture, resets rally state, and places players either for a scripted warmup shot or for a
 * serve. It also nudges player handicaps from rank, style-score and score gaps. StartRally calls
 * PrepareServe when CallIndex is nonzero, and PrepareServe calls UpdateRanking, which feeds
 * AdjustPlayerSpeed. The four-slot Players array is indexed so that i & 1 is the court side and i
 * ^ 2 is the partner, and FaultCounts, PointHistory, BounceFrame, ActiveIndex and ActivePlayer are
 * shared across these methods.
 */
using System;
using UnityEngine;

// コート
internal partial class CCourt
{
	internal void LoadUmpireAnnouncement(bool isAgain = false)
	{
		// "AnnLang" is read first from the "Sound" section; "0" or an empty value counts as unset
		// and falls back to the AudioBank section.
		string key = "Sound";
		string text = ConfigStore.Config.GetString(key, "AnnLang", "0");
		if (text == "0" || text.Length == 0)
		{
			key = AudioBank;
			text = ConfigStore.Config.GetString(key, "AnnLang", "0");
		}
		if (text == "0" || text.Length == 0)
		{
			// In attract demo mode an already chosen MapName is kept; otherwise a clip is picked
			// from the game language.
			if (GameSettings.m_DemoMode != DemoMode.Attract || MapName.Length <= 0)
			{
				string language = GameSettings.GetLanguage();
				// French maps to FR, German to DE, and any other language to EN.
				if (language.Equals("Français", StringComparison.OrdinalIgnoreCase))
				{
					text = "FR";
				}
				else if (language.Equals("Deutsch", StringComparison.OrdinalIgnoreCase))
				{
					text = "DE";
				}
				else
				{
					text = "EN";
				}
				// CourtZone21 serves as the random fraction that selects the clip.
				PickUmpireClip(text, CourtZone21);
			}
		}
		else
		{
			string umpire = ConfigStore.Config.GetString(key, "AnnUmpire", "0");
			// An "AnnUmpire" of "0" means any umpire of that language, picked at random.
			if (umpire == "0")
			{
				PickUmpireClip(text, CourtZone21);
			}
			else
			{
				// For EN, a named umpire is searched among the UmpireUS_ files. If the loop runs
				// out with i equal to the count, the name is treated as UK, so umpire "X" absent
				// from the US list yields MapName "UmpireUK_X".
				if (text == "EN")
				{
					Localizer.AnimationTable h = Localizer.FindFiles("Sounds/UmpireUS_", null);
					int i = 0;
					while (i < h.Count())
					{
						if (h.Items[i].Name == umpire)
						{
							text = "US";
							break;
						}
						i++;
					}
					if (i == h.Count())
					{
						text = "UK";
					}
				}
				MapName = "Umpire" + text + "_" + umpire;
			}
		}
		// The overlay is cleared first, then set from the commentator ini of the chosen clip.
		// ServerReturner takes priority over ServerReturnerAd, and with no match it stays default.
		CurrentOverlay = default(CourtFlags2);
		if (MapName.Length > 0)
		{
			IniFile iniFile = CommentatorPool.Get(MapName);
			if (iniFile.IsIniStrongMatch("Umpire", "ServerReturner", false))
			{
				CurrentOverlay = CourtFlags2.Forced;
			}
			else if (iniFile.IsIniStrongMatch("Umpire", "ServerReturnerAd", false))
			{
				CurrentOverlay = CourtFlags2.Volley;
			}
		}
		// isAgain stops a repeated call from copying state between this court and the replay court
		// a second time during prediction.
		if (MatchState2.Status == MatchState2.EStatus.Prediction && !isAgain)
		{
			PredictionCopyExtensions.CopyCourt(CGameTe.ReplayCourt, this);
		}
	}

	/// <summary>
	/// random is scaled by the file count and converted to an int index.
	/// </summary>
	internal void PickUmpireClip(string lang, Fixed random)
	{
		if (lang != "EN")
		{
			lang = "Umpire" + lang + "_";
			Localizer.AnimationTable h = Localizer.FindFiles("Sounds/" + lang, null);
			if (h.Count() > 0)
			{
				Fixed r = Fixed.MulInt(random, h.Count());
				int num = r.ToInt();
				MapName = lang + h.Items[num].Name;
				return;
			}
			// With no files for the language, MapName is cleared so the caller skips the overlay
			// lookup.
			Debug.LogWarningFormat("Warning: lang {0} for Umpire doesn't exist !\n", lang);
			MapName = string.Empty;
			return;
		}
		else
		{
			// The US and UK pools act as one list, US first. With 3 US and 2 UK files and random
			// 0.8, the index is 4, which is at least 3, so UK item 1 is picked.
			Localizer.AnimationTable h = Localizer.FindFiles("Sounds/UmpireUS_", null);
			Localizer.AnimationTable h2 = Localizer.FindFiles("Sounds/UmpireUK_", null);
			int num2 = h.Count() + h2.Count();
			Fixed r = Fixed.MulInt(random, num2);
			int num = r.ToInt();
			if (num >= h.Count())
			{
				MapName = "UmpireUK_" + h2.Items[num - h.Count()].Name;
				return;
			}
			MapName = "UmpireUS_" + h.Items[num].Name;
			return;
		}
	}

	internal void RefreshDangerTexture()
	{
		// Without a court marker there is nothing to texture.
		if (CourtMarker == null)
		{
			return;
		}
		int num = ConfigStore.Config.GetInt("Game", "DangerZone", 0, true);
		// Config value n selects texture "DangerZone" + (n + 1), so 0 loads DangerZone1.
		string text = string.Concat("DangerZone", num + 1);
		bool flag = false;
		// The load is skipped when the current texture already carries that name; the name
		// assigned below makes this check work next time.
		if (BackdropTexture == null || BackdropTexture.name != text)
		{
			Texture2D texture2D = FileUtil.LoadTexture("Models/Textures/" + text, ref flag, true, true, true, true);
			if (texture2D != null)
			{
				// The old texture is freed only after a successful load, using its ownership flag,
				// and the new flag from LoadTexture is stored for the next free.
				ConfigStore.Free<Texture2D>(ref BackdropTexture, IsBackdropOwned);
				CourtMarker.Material.mainTexture = texture2D;
				texture2D.name = text;
				BackdropTexture = texture2D;
				IsBackdropOwned = flag;
			}
		}
	}

	/// <summary>
	/// Sets the "_ColorScale" shader float on the object's material.
	/// </summary>
	internal static void SetColorScale(CObject3D obj, float a)
	{
		obj.Material.SetFloat("_ColorScale", a);
	}

	internal void StartRally(bool isFirst = true, bool isDoubleCourtReset = false)
	{
		// A double-court reset zeroes BackdropIndex before isFirst increments it, so both together
		// leave it at 1.
		if (isDoubleCourtReset)
		{
			BackdropIndex = 0;
		}
		if (isFirst)
		{
			BackdropIndex++;
		}
		// Effects is normalized to +1 or -1, with zero counting as +1. Even slots get the opposite
		// sign of odd slots, putting the two sides at opposite ends.
		Effects.Set(Effects.Value >= 0 ? 1 : -1);
		for (int i = 0; i < 4; i++)
		{
			Players[i].Physics.Set((i & 1) == 0 ? -Effects : +Effects);
		}
		IsEvenFrame = false;
		PendingState = default(HitResult);
		ExpectedSeat = 0;
		CanStrike = true;
		BallInPlay = true;
		ActiveSeat = -1;
		BallOut = false;
		AimBias = Fixed.FromInt(0);
		Dropped = false;
		CounterBuffer[2] = -1;
		CourtZone01 = Fixed.FromInt(0);
		IsServing = false;
		CourtZone20 = Fixed.DivInt(CGameTe.MatchTimer, DistanceScale);
		ElapsedSeconds = 0f;
		HideTrajectoryMarker();
		ActionMode = global::ActionKind.Rally;
		GameSettings.m_pCurrent.SetPause(false, 1);
		CallKind = 0;
		Fixed value = Fixed.FromInt(FaultCounts[0] + FaultCounts[1]);
		// Base rally speed is 1.25 times BaseSpeed. Once total faults n exceed 4, it is scaled by
		// 4 * (sqrt(n) - sqrt(n - 1)), which shrinks as n grows: n = 5 gives about 0.94, n = 9
		// about 0.69.
		CourtZone07 = Fixed.Mul(FixedFactory.Permille(1250), BaseSpeed);
		if (Fixed.GreaterThanInt(value, 4))
		{
			CourtZone07 = Fixed.Mul(CourtZone07, Fixed.MulInt(Fixed.Sub(FixedMath.Sqrt(value), FixedMath.Sqrt(Fixed.SubInt(value, 1))), 4));
		}
		CGameTe.ShowInfoBoard(FaultMessages[CallIndex], Array.Empty<object>());
		// A one-time ball-control multiplier depends on the serve kind: 1.25 for FirstGame before
		// any point, 0.40 for Single (which is promoted to Match first), and 2.0 for the default
		// kind at a clean start.
		if (CurrentServeKind != ServeKind.None)
		{
			Fixed value2 = Fixed.FromInt(1);
			if (CurrentServeKind == ServeKind.FirstGame)
			{
				if (PointHistory[CurrentPlayer][0] + PointHistory[CurrentPlayer][1] == 0)
				{
					value2 = FixedFactory.Percent(125);
				}
			}
			else if (CurrentServeKind == ServeKind.Single)
			{
				CurrentServeKind = ServeKind.Match;
				value2 = FixedFactory.Percent(40);
			}
			else if (CurrentServeKind == default(ServeKind) && FaultCounts[0] + FaultCounts[1] == 0 && BounceFrame == 0 && (Ball2.BallState == 0 || ActionMode == global::ActionKind.Rally))
			{
				value2 = FixedFactory.Percent(200);
			}
			for (int j = 0; j < 4; j++)
			{
				if (Players[j].Profile.Soul != PlayerRole.None)
				{
					Players[j].UpdateBallControl(CurrentServeKind, value2);
				}
			}
			// Clearing the serve kind makes the multiplier apply only once.
			CurrentServeKind = ServeKind.None;
		}
		Ball2.Reset();
		if (isFirst)
		{
			if (CallIndex != 0)
			{
				// ActiveSideCount is stored minus 4; UpdateRanking adds the 4 back as its fault
				// threshold.
				if (DoubleFaults == 0 && ActiveSideCount == 0)
				{
					if (CurrentPlayer == HomeIndex && Scoreboard == Difficulty2.Final)
					{
						ActiveSideCount = Rank - 4;
						CallIndex = 3;
					}
					else
					{
						ActiveSideCount = Aces - 4;
						CallIndex = 2;
					}
					NetCount = LastBounceSide;
					PrevNextTurn = LastHitPlayer;
				}
				Phase = MatchPhase.Serve;
				ElapsedTicks = 0;
				PrepareServe(true);
			}
			else
			{
				// With CallIndex 0, a scripted warmup shot is played instead of a serve.
				for (int k = 0; k < 4; k++)
				{
					Players[k].Reset(false);
				}
				// Slot 0 hits unless slot 0 is human or slot 1 is CPU, in which case slot 1 hits.
				int num = ((Players[0].Profile.Soul != PlayerRole.Human && Players[1].Profile.Soul != PlayerRole.Cpu) ? 0 : 1);
				PlayerController player = Players[num];
				CGameTe.ReplaySystem.Reset();
				// The hitter stands at depth 1300 on its side, and at x = 256 toward its side when
				// that side's flag is set, otherwise at x = 0.
				player.PosY = player.Anchor.y = Fixed.FromInt(1300 * player.Physics);
				player.PosX = player.Anchor.x = Fixed.FromInt(FlagsPerPlayer[num] ? 256 * player.Physics : 0);
				// The ball starts at the player's front-pose x offset, 50 units nearer y = 0, at
				// height 120.
				Ball2.Launch(Fixed.Add(player.PosX, player.GetFrontPose(AnimId.Default).x * player.Physics), Fixed.SubInt(player.PosY, 50 * player.Physics), Fixed.FromInt(120), false);
				Phase = MatchPhase.Warmup;
				player.Mode = AnimState2.Practice;
				player.Actor.StartAnim(Fixed.IsNonZero(player.Modifiers[BitsPerRow]) ? AnimId.WarmupAlt : AnimId.Warmup, false, Fixed.Negate(player.Animations[0].Infos[0]), AnimId.Default);
				player.SyncAnimators(false);
				player.Animator.Update(0f);
				player.FootState.Weight4 = 0f;
				player.FootState.Position = CObject3D.ToUnityVector(Ball2.ShotStart);
				Ball2.HeightLimitA.Set(-player.Physics);
				QueueEvent(player, 0, PhaseKind.Start, -1, 1, 0, 0, false);
				player.CurrentYaw = player.CurrentRoll = 0f;
				// num2 is the side opposite the hitter; both of its slots are reset after the shot
				// is simulated.
				int num2 = num & 1 ^ 1;
				PlayerState state = PlayerController.ActiveBody;
				player.BuildShotParams(state, ActionIds.Warmup);
				// The target x mirrors the hitter's x when the flag of the side derived from the
				// sign is set. For example, Physics +1 gives index 0, and the target depth is
				// -914.5.
				state.Discipline = FlagsPerPlayer[(1 - +player.Physics) / 2] ? Fixed.Negate(player.PosX) : FixedFactory.Zero;
				state.Endurance = Fixed.ScaleInt(-1829 * player.Physics, FixedFactory.Half);
				state.Precision = Fixed.FromInt(100);
				state.Speed = Fixed.FromInt(95);
				state.Potential = 1;
				// Jitter moves the target x by up to 50 either way and the depth by up to 100,
				// both signed by the hitter's side.
				state.Discipline = Fixed.Add(state.Discipline, Fixed.MulInt(Fixed.Sub(CGameTe.RandomHb(), FixedFactory.Half), 100) * player.Physics);
				state.Endurance = Fixed.Add(state.Endurance, Fixed.MulInt(CGameTe.RandomHb(), 100) * player.Physics);
				state.Precision = FixedFactory.Half;
				state.Speed = Fixed.AddToInt(90, Fixed.MulInt(CGameTe.RandomHb(), CloseRange));
				player.Simulate(state, state.Speed, Fixed.FromInt(CloseRange), Fixed.FromInt(0), DataMode.Normal);
				Ball2.ResetTrajectory(true);
				Players[num2].ResetState();
				Players[num2 + 2].ResetState();
				// The bounce sound uses the ball x divided by 16 and rounded.
				CGameTe.PlaySound(HitResult.BallBounce, Fixed.RoundToInt(Fixed.DivInt(Ball2.PositionX, 16)), true, 0, -1, 1f, null, -1);
				Ball2.SpinPhase = 1;
			}
			// In warmup, or on bounce frame 0, BaseDelay plus the pending BounceCount is added and
			// BounceCount is cleared; a nonzero BounceFrame adds 5 more, so both can apply in
			// warmup.
			if (CallIndex == 0 || BounceFrame == 0)
			{
				ExtraSeconds += BaseDelay + BounceCount;
				BounceCount = 0;
			}
			if (BounceFrame != 0)
			{
				ExtraSeconds += 5;
			}
		}
		else
		{
			for (int l = 0; l < 4; l++)
			{
				Players[l].Reset(true);
			}
			// Rallies that are not first wait for the match timer modulo 500.
			NextPointTime = Fixed.ModInt(CGameTe.MatchTimer, 500).ToInt();
			Phase = MatchPhase.Waiting;
			Ball2.ResetBall();
			Ball2.PrevState.x = Ball2.PrevState.y = Ball2.PrevState.d = Fixed.FromInt(0);
		}
		int num3;
		// Slots 0 to 4 restart their bkw animation, except that warmup skips slots 1 and 4. Slot 4
		// becomes 9 when the ActiveIndex player has positive Physics.
		for (num3 = 0; num3 < 5; num3++)
		{
			if (CallIndex == 0)
			{
				switch (num3)
				{
				case 1:
				case 4:
					continue;
				}
			}
			if (num3 == 4)
			{
				ActorSlot slot = (ActorSlot)(num3 + (Players[ActiveIndex].Physics > 0 ? 5 : 0));
				StartAnimation(slot, AnimId.bkw, false);
			}
			else
			{
				StartAnimation((ActorSlot)num3, AnimId.bkw, true);
			}
		}
		LeftTeam = HitResult.Idle;
		// Frame timing is reset after the forced collection, so timing restarts after that pause.
		System.GC.Collect();
		GameSettings.ResetFrameTiming();
	}

	internal Fixed GetSwingOffset()
	{
		// CourtZone20 is set in StartRally from the match timer, and CourtZone12 is zeroed in
		// PrepareServe.
		return Fixed.Add(CourtZone20, CourtZone12);
	}

	internal void UpdateRanking(bool force)
	{
		bool flag = true;
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != PlayerRole.None)
			{
				player.UpdateCourtFactors();
				if (player.Bank.TourNum == -1)
				{
					flag = false;
				}
				if (i >= 2)
				{
					// Slots 2 and 3 average into their side's rank and score with integer
					// division, so ranks 10 and 15 give 12.
					Ranks[i & 1] = (Ranks[i & 1] + player.Bank.Rank) / 2;
					Scores[i & 1] = Fixed.DivInt(Fixed.Add(Scores[i & 1], player.StyleScore), 2);
				}
				else
				{
					Ranks[i] = player.Bank.Rank;
					Scores[i] = player.StyleScore;
				}
			}
		}
		// The rank gap counts only when every active player has a tour number and sound is on;
		// otherwise it is 0 and the style malus step is skipped.
		int rankDiff = (flag && IsSoundOn) ? (Ranks[0] - Ranks[1]) : 0;
		if (Mathf.Abs(rankDiff) >= CloseRange && !IsDemoMode)
		{
			int num = ((rankDiff < 0) ? 1 : 0);
			// Players on the side opposite num are checked; a side whose ReturnBlock is below
			// num's is left alone.
			for (int j = num ^ 1; j < 4; j += 2)
			{
				PlayerController player2 = Players[j];
				if (player2.Profile.Soul == PlayerRole.None || ReturnBlock[j & 1] < ReturnBlock[num])
				{
					continue;
				}
				Fixed a = Fixed.Sub(player2.StyleScore, Scores[num]);
				if (Fixed.ExceedsInt(a, RandomState))
				{
					Fixed b = Fixed.DivInt(player2.Attributes[29], CloseRange);
					Fixed b2 = Fixed.Mul(a, PlayerController.SpeedFactor);
					Fixed a2 = CGameTe.RandomHb();
					// r^b is mapped into the range 0.25 to 1 for r from 0 to 1, so a larger
					// attribute 29 keeps the factor nearer 0.25.
					a2 = Fixed.Add(Fixed.Mul(FixedMath.Pow(a2, b), FixedFactory.Percent(75)), FixedFactory.Percent(25));
					if (Fixed.IsNonZero(player2.StyleMalus))
					{
						Fixed b3 = Fixed.Div(Fixed.Mul(a2, b2), player2.StyleScore);
						// An existing malus moves 25% toward the new value only when forced or
						// when the new value is lower.
						if (force || Fixed.LessThan(b3, player2.StyleMalus))
						{
							player2.StyleMalus = FixedMath.Lerp(player2.StyleMalus, b3, FixedFactory.Percent(25));
						}
					}
					else
					{
						player2.StyleMalus = Fixed.Div(Fixed.Mul(a2, b2), player2.StyleScore);
					}
					player2.slopeAngle += player2.StyleMalus.ToFloat() * CrowdCapacity;
				}
				else
				{
					player2.StyleMalus = Fixed.FromInt(0);
				}
			}
		}
		int num2 = LastBounceSide & 1;
		int num3 = LastHitPlayer & 1;
		if (ActiveSideCount != 0)
		{
			// Threshold example: with ActiveSideCount 2 the threshold is 6. FaultCounts[num2] = 5
			// against 3 boosts side num3 by 30%, and only the first matching rule applies.
			int num4 = ActiveSideCount + 4;
			if (FaultCounts[num2] >= num4 - 1 && FaultCounts[num2] > FaultCounts[num3])
			{
				AdjustPlayerSpeed(num3, FixedFactory.Percent(30));
				return;
			}
			if (FaultCounts[num3] >= num4 - 1 && FaultCounts[num3] > FaultCounts[num2])
			{
				AdjustPlayerSpeed(num2, FixedFactory.Percent(BaseDelay));
				return;
			}
			if (FaultCounts[num2] >= num4 + 2 && FaultCounts[num2] == FaultCounts[num3])
			{
				AdjustPlayerSpeed(num2, FixedFactory.Percent(8));
				return;
			}
		}
		else
		{
			// For the home player, a PointHistory lead of at least 6 triggers an adjustment. The
			// ReturnBlock adjustment also runs, and neither returns, so a gap rule below can add a
			// second adjustment.
			if (CurrentPlayer == HomeIndex)
			{
				if (PointHistory[CurrentPlayer][num2] >= 6 && PointHistory[CurrentPlayer][num2] > PointHistory[CurrentPlayer][num3])
				{
					AdjustPlayerSpeed(num3, FixedFactory.Percent(40));
				}
				else if (PointHistory[CurrentPlayer][num3] >= 6 && PointHistory[CurrentPlayer][num3] > PointHistory[CurrentPlayer][num2])
				{
					AdjustPlayerSpeed(num2, FixedFactory.Percent(20));
				}
			}
			else if (ReturnBlock[num2] < ReturnBlock[num3])
			{
				AdjustPlayerSpeed(num2, FixedFactory.Percent(CloseRange));
			}
			Fixed ratio;
			if (PointHistory[CurrentPlayer][num2] >= PointHistory[CurrentPlayer][num3] + 1 && PointHistory[CurrentPlayer][num2] <= PointHistory[CurrentPlayer][num3] + 2)
			{
				// The score ratio is inverted when below 1, so its log is never negative; Epsilon
				// keeps a zero score from dividing by zero. Scores 1 and 2 give a ratio of 2
				// either way round.
				ratio = Fixed.Div(FixedMath.Max(FixedFactory.Epsilon, Scores[0]), FixedMath.Max(FixedFactory.Epsilon, Scores[1]));
				ratio = (Fixed.GreaterOrEqualInt(ratio, 1) ? ratio : Fixed.DivFromInt(1, ratio));
				ratio = FixedMath.Log(ratio);
				AdjustPlayerSpeed(num3, Fixed.Mul(FixedFactory.Percent(BaseDelay), ratio));
				return;
			}
			if (PointHistory[CurrentPlayer][num2] <= PointHistory[CurrentPlayer][num3] - 2 && PointHistory[CurrentPlayer][num2] >= PointHistory[CurrentPlayer][num3] - 3)
			{
				ratio = Fixed.Div(FixedMath.Max(FixedFactory.Epsilon, Scores[0]), FixedMath.Max(FixedFactory.Epsilon, Scores[1]));
				ratio = (Fixed.GreaterOrEqualInt(ratio, 1) ? ratio : Fixed.DivFromInt(1, ratio));
				ratio = FixedMath.Log(ratio);
				AdjustPlayerSpeed(num2, Fixed.Mul(FixedFactory.Percent(CloseRange), ratio));
				return;
			}
			if (PointHistory[CurrentPlayer][num2] == PointHistory[CurrentPlayer][num3] - 1 && PointHistory[CurrentPlayer][num3] >= 5 && CurrentPlayer != HomeIndex)
			{
				AdjustPlayerSpeed(num2, FixedFactory.Percent(5));
			}
		}
	}

	internal void AdjustPlayerSpeed(int side, Fixed amount)
	{
		// Both slots of the side are visited: side, then side + 2.
		for (int i = side; i < 4; i += 2)
		{
			PlayerController player = Players[i];
			// Empty slots are skipped, and humans are skipped when CGame.TeEnabled is set.
			if (player.Profile.Soul != PlayerRole.None && (!CGame.TeEnabled || player.Profile.Soul != PlayerRole.Human))
			{
				// Example: amount 0.30, base 0.10 and scale 1 add 0.20. A handicap of 0.70 is then
				// capped at 0.75, while slopeAngle still grows by 100 times the full 0.20.
				Fixed value = FixedMath.Max(FixedFactory.Zero, Fixed.Mul(Fixed.Sub(amount, player.HandicapBase), player.HandicapScale));
				player.Handicap = FixedMath.Min(FixedFactory.Percent(75), Fixed.Add(player.Handicap, value));
				player.slopeAngle += 100f * value.ToFloat();
			}
		}
	}

	internal void UpdateLandingSpot(bool partner = false)
	{
		PlayerController player = Players[partner ? (ActivePlayer ^ 2) : ActivePlayer];
		if (player.Profile.Soul == PlayerRole.Cpu)
		{
			return;
		}
		Fixed value = Fixed.FromInt(partner ? BallRadius : ((player.Profile.Soul == PlayerRole.Cpu) ? 1289 : 840));
		// Depth is the absolute PosY clamped between the lower bound and 1689, so PosY -500
		// becomes 840 for a non-partner.
		Fixed p = FixedMath.Clamp(FixedMath.Abs(player.PosY), value, FixedFactory.FromUnits(1689));
		if (!partner)
		{
			// Stored per bounce frame; PrepareServe later reads SavedOffsets[BounceFrame] to place
			// the receiver's partner.
			player.Offsets[BounceFrame] = p.ToInt();
			if (FlagsPerPlayer[player.CourtSlot & 1])
			{
				// When the player's side has its flag set, the partner's spot is updated too.
				UpdateLandingSpot(true);
				return;
			}
		}
		else
		{
			player.SavedOffsets[BounceFrame] = p.ToInt();
		}
	}

	internal void PrepareServe(bool isNewGame = true)
	{
		HideTrajectoryMarker();
		ActionMode = global::ActionKind.Serve;
		CallKind = 0;
		if (isNewGame)
		{
			// A pending resume replay mode is applied once and then cleared.
			if (CGameTe.ResumeReplayMode != default(Effect))
			{
				CGameTe.SetReplayMode(CGameTe.ResumeReplayMode);
				CGameTe.ResumeReplayMode = Effect.Cleared;
			}
			BounceFrame = 0;
			// The server is LastBounceSide when that side's flag is set, otherwise its side bit.
			if (FlagsPerPlayer[LastBounceSide & 1])
			{
				ActiveIndex = LastBounceSide;
			}
			else
			{
				ActiveIndex = LastBounceSide & 1;
			}
			if (FlagsPerPlayer[LastHitPlayer & 1])
			{
				// Receiver example: LastHitPlayer 1 and HeightLimitB 1 give (1 + 0) & 3 = 1, which
				// is then XORed with PlayerScores[1].
				ActivePlayer = ((LastHitPlayer + (1 - (+Ball2.HeightLimitB))) & 3) ^ PlayerScores[LastHitPlayer & 1];
				PlayerController first = Players[ActivePlayer];
				PlayerController second = Players[ActivePlayer ^ 2];
				// Near the start of a match with no faults and a human in the receiving pair, the
				// intro mode replaces Serve and stores that human's name for display.
				if ((PointHistory[CurrentPlayer][0] + PointHistory[CurrentPlayer][1] <= 1) && (FaultCounts[0] + FaultCounts[1] == 0) && ((first.Profile.Soul == PlayerRole.Human) || (second.Profile.Soul == PlayerRole.Human)))
				{
					ConfigStore.Config.SetString("Intern", "IGM_Param1", ((first.Profile.Soul == PlayerRole.Human) ? first : second).Bank.Name);
					NextPointTime = Fixed.ModInt(CGameTe.MatchTimer, 10000).ToInt();
					ActionMode = global::ActionKind.Intro;
				}
			}
			else
			{
				ActivePlayer = LastHitPlayer & 1;
			}
			Players[ActivePlayer].AnimTimer = -125;
			if (FaultCounts[0] == 0 && FaultCounts[1] == 0)
			{
				AutoSwing = false;
				PrepareAnnouncement(true);
			}
			ElapsedSeconds = 0f;
		}
		PlayerController server = Players[ActiveIndex];
		PlayerController receiver = Players[ActivePlayer];
		ElapsedTicks = 0;
		AimController.Aiming = AimMode.Off;
		Ball2.ResetBall();
		Ball2.HeightLimitA.Set(0);
		Ball2.Reset();
		IsRallyActive = false;
		for (int i = 0; i < 4; i++)
		{
			Players[i].Reset(true);
		}
		// isNewGame forces the malus blend in UpdateRanking.
		UpdateRanking(isNewGame);
		for (int j = 0; j < 4; j++)
		{
			PlayerController player = Players[j];
			if (player.Profile.Soul != PlayerRole.None)
			{
				player.RecomputeSimulation();
			}
		}
		CGameTe.ShowInfoBoard(CourtNames[BounceFrame], Array.Empty<object>());
		if (server.Profile.Soul == PlayerRole.Human)
		{
			// A human server's x comes from Counters[HeightLimitB + 1 + BounceFrame]; HeightLimitB
			// 1 with BounceFrame 0 reads Counters[2], which defaults to -100.
			server.PosX = Fixed.FromInt(server.Counters[+Ball2.HeightLimitB + 1 + BounceFrame] * server.Physics);
		}
		else
		{
			server.PosX = Fixed.FromInt((FlagsPerPlayer[ActiveIndex & 1] ? (-175) : (-100)) * server.Physics * Ball2.HeightLimitB);
		}
		server.Anchor.x = Ball2.ShotStart.x = server.PosX;
		// The server, its anchor and the shot start share one position, so the ball starts at the
		// server.
		server.Anchor.y = Ball2.ShotStart.y = server.PosY = Fixed.FromInt(1189 * server.Physics);
		if (FlagsPerPlayer[ActiveIndex & 1])
		{
			PlayerController serverPartner = Players[ActiveIndex ^ 2];
			serverPartner.Anchor.x = serverPartner.PosX = Fixed.FromInt(OpponentStartX * serverPartner.Physics * Ball2.HeightLimitB);
			serverPartner.Anchor.y = serverPartner.PosY = Fixed.FromInt(380 * serverPartner.Physics);
		}
		// The receiver is placed relative to the server's final position, so the server must be
		// placed first.
		receiver.PosY = receiver.ComputeOutputY(server);
		receiver.PosX = receiver.ComputeOutputX(server, false);
		if (FlagsPerPlayer[ActivePlayer & 1])
		{
			PlayerController receiverPartner = Players[ActivePlayer ^ 2];
			receiverPartner.Anchor.x = receiverPartner.PosX = Fixed.FromInt(200 * receiverPartner.Physics * Ball2.HeightLimitB);
			receiverPartner.Anchor.y = receiverPartner.PosY = Fixed.FromInt(receiverPartner.SavedOffsets[BounceFrame] * receiverPartner.Physics);
		}
		CourtZone12 = Fixed.FromInt(0);
		server.Mode = AnimState2.Serve;
		receiver.Actor.StartAnim(AnimId.ReceiveReady, false, default(Fixed), AnimId.Default);
		if (IsOnline)
		{
			server.Actor.StartAnim(AnimId.ServeOnline, false, Fixed.Negate(server.Animations[51].Infos[1]), AnimId.Default);
		}
		else
		{
			server.Actor.StartAnim(AnimId.ServeReady, false, default(Fixed), AnimId.Default);
		}
		for (int k = 0; k < 4; k++)
		{
			PlayerController player2 = Players[k];
			if (player2.Profile.Soul != PlayerRole.None)
			{
				player2.UpdateAimRotation(-1, false);
				player2.DeferOrStart(true);
			}
		}
		// A paused court also pauses playback.
		if (IsPaused)
		{
			IsPlaybackPaused = true;
		}
	}

	internal void UpdateScoreboard(PlayerController player = null)
	{
		// Shot speed is scaled by 0.036 into the km/h value; mph uses the factor 0.621 and rounds
		// by adding 0.5 and truncating, so 150 km/h shows 93 mph.
		CourtZone02 = Fixed.Mul(Ball2.ShotSpeed.Magnitude(), FixedFactory.Permille(36));
		CGameTe.SpeedMphEntry.SetValue((int)(CourtZone02.ToFloat() * 0.621f + 0.5f));
		CGameTe.SpeedKmhEntry.SetValue((int)(CourtZone02.ToFloat() + 0.5f));
		if (player != null)
		{
			// The player's value follows the units checkbox, using mph when it is checked.
			player.Config.SetValue(Mathf.Round(CourtZone02.ToFloat() * (CGameTe.MphEntry.IsChecked() ? 0.621f : 1f)));
		}
	}

	internal void ResetPlayerBounds(bool reset = false)
	{
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			// Default bounds: Counters 0 and 1 are 100, Counters 2 and 3 are -100, Offsets are
			// 1439 and 1314, and SavedOffsets are 590; UpdateLandingSpot overwrites Offsets later.
			player.Counters[0] = (player.Counters[1] = 100);
			player.Counters[2] = (player.Counters[3] = -100);
			for (int j = 0; j < 2; j++)
			{
				player.Offsets[j] = 1439 - j * 125;
				player.SavedOffsets[j] = 590;
			}
		}
	}

	internal void UpdateHumanPlayers(bool record)
	{
		if (LobCount == 0)
		{
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != PlayerRole.Human)
			{
				continue;
			}
			player.RecordInputFrame(record);
			// The human at ActiveIndex, outside replay and later modes, gets min(CloseRange,
			// LobCount). Others get (LobCount * 75 - 66) / 100 - 2, clamped to 0..BaseDelay, so
			// LobCount 10 gives 4.
			player.Delay = (ActiveIndex == player.CourtSlot && ActionMode < global::ActionKind.Replay) ? Mathf.Min(CloseRange, LobCount) : Mathf.Clamp((LobCount * 75 - 66) / 100 - 2, 0, BaseDelay);
			if (Ball2.IsSecondBounce() && player.CourtSlot == ActivePlayer)
			{
				// On a second bounce the receiver's delay is halved, rounding up, so 5 becomes 3.
				player.Delay = player.Delay + 1 >> 1;
			}
		}
	}
}
