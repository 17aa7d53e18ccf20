/*
 * Records a match to a demo file and plays it back, and also handles a few court events: faults,
 * hand calls, messages and sounds. WriteState and ReadState store the match setup and each
 * player's data once, in the same field order, between a version byte and a closing marker. Each
 * recorded frame is written by WriteFrame. On playback, ReadFrame must come first, because it
 * takes the input words, the flag bytes and the early blocks. ApplyFrame then takes the rest of
 * that frame. Flags2, ExpectedSeat, Seed, Result and LeftPlayerId carry each frame's events
 * between these calls. When this court is paused, QueueMessage and RequestSpawn pass their calls
 * to the main court.
 */
using UnityEngine;

internal partial class CCourt
{
	internal void ReportSweetSpot()
	{
		// CounterBuffer[0] holds the player index here, and CounterBuffer[2] the value written as
		// the HUD entry below.
		PlayerController player = Players[CounterBuffer[0]];
		// Only runs when the ShowErrorsEntry setting is on, a HUD value is present (not -1) and
		// the phase is not bju.
		if (CGameTe.ShowErrorsEntry.cmf() && CounterBuffer[2] != -1 && Phase != MatchPhase.bju)
		{
			player.ShowSideModels();
			player.LeftFootShadow.Advance();
			player.RightFootShadow.Advance();
			// Writes the diagnostics to the "Intern" config section: the time, the HUD value, and
			// the player's Physics scaled by the camera projection.
			ConfigStore.Config.eni("Intern", "TimeSweetSpot", ConfigStore.y);
			ConfigStore.Config.eni("Intern", "HudSweetSpot", CounterBuffer[2]);
			ConfigStore.Config.eni("Intern", "SweetSpotSide", (double)(player.Physics * CameraRig.Projection));
		}
	}

	internal void RecordFault()
	{
		// The low bit of the player index picks the team slot, so players 0 and 2 share slot 0 and
		// players 1 and 3 share slot 1.
		int side = CounterBuffer[0] & 1;
		PlayerController player = Players[CounterBuffer[0]];
		CGameTe.ShowInfoBoard("Fault");
		// The fault kind in CounterBuffer[1] picks the stat: kind 6 updates Values[9], and kind 5
		// touches no slot value. Any other kind updates a slot chosen by the player's play state,
		// may record a strike, and starts AimBias.
		if (CounterBuffer[1] == 6)
		{
			PlayerSlots[CurrentPlayer][side].Values[9] = Fixed.ddg(PlayerSlots[CurrentPlayer][side].Values[9]);
		}
		else if (CounterBuffer[1] != 5)
		{
			if (player.playState == ClassKind.eta)
			{
				PlayerSlots[CurrentPlayer][side].Values[12] = Fixed.ddg(PlayerSlots[CurrentPlayer][side].Values[12]);
			}
			else if (player.playState == ClassKind.etc || player.playState == ClassKind.etb)
			{
				PlayerSlots[CurrentPlayer][side].Values[11] = Fixed.ddg(PlayerSlots[CurrentPlayer][side].Values[11]);
			}
			if (Ball2.SpinPhase == 2 && CallIndex != 0)
			{
				// The strike source is offset by BounceFrame from 5.
				Players[ActiveIndex].RecordStrike((HitSource)(5 + BounceFrame), ref Ball2.State, SessionRecord.Outcome.Quaternary, true);
			}
			// AimBias is set from MatchTimer only when Fixed.ddc rejects its current value, so a
			// running AimBias is not restarted.
			if (!Fixed.ddc(AimBias))
			{
				AimBias = Fixed.ddk(CGameTe.MatchTimer, 500);
			}
		}
		// Runs for every fault kind, including 5 and 6.
		player.Profile.Stats[CounterBuffer[1]][2]++;
	}

	internal bool CanCallHand()
	{
		// A call already under way (CallKind > 0) blocks a new one.
		if (CallKind > 0)
		{
			return false;
		}
		// Checks the hitter's team first. Its fault count must reach 3 plus ActiveSideCount and be
		// strictly above the other team's count. For example, with ActiveSideCount 0 and counts 3
		// against 1, the team qualifies; with 3 against 3, neither block is entered.
		if (FaultCounts[LastHitPlayer & 1] >= 3 + ActiveSideCount && FaultCounts[LastHitPlayer & 1] > FaultCounts[LastBounceSide & 1])
		{
			if (ActiveSideCount != 0)
			{
				// With active sides, one stop flag applies when that team's ReturnBlock has
				// reached the last fade frame.
				if (ReturnBlock[LastHitPlayer & 1] == FadeFrames - 1 && HasFlag(global::ReplayStopFlags.bsl))
				{
					return true;
				}
				if (HasFlag(global::ReplayStopFlags.bsj))
				{
					return true;
				}
			}
			if (BallTrail == AnnouncementType.bpp && HasFlag(global::ReplayStopFlags.bsl))
			{
				return true;
			}
			if (BallTrail == AnnouncementType.bpo && HasFlag(global::ReplayStopFlags.bsj))
			{
				return true;
			}
			if (HasFlag(global::ReplayStopFlags.bsi))
			{
				return true;
			}
		}
		// Same test as above, mirrored for the team of the last bounce. Only one of the two blocks
		// can pass, because each needs its count strictly higher.
		if (FaultCounts[LastBounceSide & 1] >= 3 + ActiveSideCount && FaultCounts[LastBounceSide & 1] > FaultCounts[LastHitPlayer & 1])
		{
			if (ActiveSideCount != 0)
			{
				if (ReturnBlock[LastBounceSide & 1] == FadeFrames - 1 && HasFlag(global::ReplayStopFlags.bsl))
				{
					return true;
				}
				if (HasFlag(global::ReplayStopFlags.bsj))
				{
					return true;
				}
			}
			if (BallTrail == AnnouncementType.bpk && HasFlag(global::ReplayStopFlags.bsl))
			{
				return true;
			}
			if (BallTrail == AnnouncementType.bpb && HasFlag(global::ReplayStopFlags.bsj))
			{
				return true;
			}
			if (HasFlag(global::ReplayStopFlags.bsh))
			{
				return true;
			}
		}
		// The checks below do not depend on fault counts.
		if (IsServeReady() && HasFlag(global::ReplayStopFlags.bsk))
		{
			return true;
		}
		if (ActiveSideCount != 0)
		{
			if (HasFlag(global::ReplayStopFlags.bsm))
			{
				return true;
			}
		}
		else if (FaultCounts[0] == 3 && FaultCounts[1] == 3 && HasFlag(global::ReplayStopFlags.bsn))
		{
			return true;
		}
		return false;
	}

	internal void ResyncPlayback(int a = 0)
	{
		// Reseeds the shared generator from a, so playback and recording draw the same numbers
		// after a resync.
		GameSettings.m_Random.efe((uint)a, 613566701u, 858993401u);
		// The serve kind depends on the phase and on ActionMode being below avg.
		if (Phase == MatchPhase.bju && ActionMode < global::ActionKind.avg)
		{
			CurrentServeKind = ServeKind.dpf;
		}
		else
		{
			CurrentServeKind = ServeKind.dpg;
		}
		StartRally(true, false);
		ConfigStore.Config.eni("NW_Intern", "TimeResync", ConfigStore.y);
		// Keeping a in LeftPlayerId makes the next WriteFrame set flag ob and write this value.
		// ReadFrame then calls this method again with it.
		LeftPlayerId = a;
		ExtraSeconds -= BaseDelay;
		MatchState2.imr++;
		// Only players with a nonzero role are reset, on this court and on the replay court at the
		// same index.
		for (int i = 0; i < Players.Length; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != 0)
			{
				player.FootState.Reset5();
				CGameTe.ReplayCourt.Players[i].FootState.Reset5();
			}
		}
		ResetPlayerBounds(true);
	}

	internal bool WriteState(FileUtil a)
	{
		// Format version. ReadState accepts files from version 0 to this one and skips fields
		// newer than the file.
		a.eko(7);
		a.ekg((short)CourtIndex);
		a.ekg((short)Stadium.StadiumId);
		a.ekp((sbyte)Flags);
		a.ekp((sbyte)DoubleFaults);
		a.ekp((sbyte)Scoreboard);
		a.ekp((sbyte)Aces);
		a.ekp((sbyte)Rank);
		a.ekp((sbyte)Map);
		a.ekk(IsBallInPlay);
		a.ekp((sbyte)FadeFrames);
		a.ekn(PlayerController.SweetSpotMin);
		a.ekn(PlayerController.SweetSpotMax);
		a.ekp((sbyte)Handicap);
		a.ekn(PlayerController.ServeThreshold);
		a.ekp((sbyte)Mode3);
		a.ekn(BaseSpeed);
		a.ekn(Ball2.Friction);
		a.ekn(Ball2.RollingDrag);
		a.ekk(Ball2.GrassMode);
		a.ekn(Ball2.DeltaEnergy);
		a.ekn(CourtZone03);
		a.ekn(CourtZone04);
		a.ekn(CounterBalance);
		a.ekn(CourtZone19);
		// Two zero placeholders. ReadState reads and discards them to stay aligned.
		a.ekp(0);
		a.ekp(0);
		a.ekn(Ball2.FrictionCoefficient);
		a.ekn(Ball2.ShotMaxSpeed);
		a.ekn(Ball2.Planner.CoefA);
		a.ekn(Ball2.Planner.CoefB);
		a.ekn(Ball2.Planner.CoefC);
		a.ekn(Ball2.Planner.CoefD);
		// The loop counts (43 skill curves, 42 attribute pairs, 38 modifiers, 2×18 outfit entries)
		// must match the loops in ReadState exactly. Any difference shifts every later field.
		for (int i = 0; i < 43; i++)
		{
			a.ekn(PlayerController.SkillCurves[i]);
		}
		a.eko((byte)Ball);
		a.ekn(CourtZone15);
		a.ekn(CourtZone16);
		a.ekn(CourtZone17);
		a.ekn(CourtZone18);
		a.eko((byte)LastAction);
		a.ekp((sbyte)LastHitPlayer);
		a.ekp((sbyte)LastBounceSide);
		// Stored as a bool. ReadState loads it into IsNetHit, which later decides whether the sync
		// byte and the point timing are read.
		a.ekk(MatchState2.ieg == MatchState2.EStatus.imc);
		a.ekp((sbyte)MatchState2.vt);
		a.ekn(PlayerController.SweetSpotBonus);
		a.ekn(PlayerController.SpeedBonus);
		a.ekk(IsRanked);
		a.ekn(PlayerController.ReturnDelay);
		a.ekn(PlayerController.ExtraBonus);
		a.ekk(IsEnabled);
		a.ekn(PlayerController.VolleyBallDiff);
		a.ekn(PlayerController.StressLowering);
		a.ekn(PlayerController.SurfaceLowering);
		a.eki(RandomState);
		a.ekn(CourtZone06);
		a.ekn(PlayerController.StepScale);
		a.ekf(Stadium.ExtraScale);
		a.ekj(Stadium.RandomSeed);
		a.ekk(IsSoundOn);
		a.ekk(IsTrialMode);
		// A null ScreenLabel is written as empty. ReadState turns an empty label back into null.
		a.ekr(ScreenLabel ?? string.Empty);
		for (int j = 0; j < PlayerNames.Length; j++)
		{
			a.ekr(PlayerNames[j]);
			a.ekr(PlayerInitials[j]);
		}
		a.ekr(Author);
		a.ekr(Description);
		a.ekr(MapName);
		a.ekn(CourtZone21);
		a.ekg((short)CoachState.PlayerState.PlayerStats.GetStatsVersion());
		a.ekg((short)CPlayerBnk.GetFormatVersion());
		// Every one of the four players writes its role byte. The full block follows only when the
		// role is nonzero, so the reader must see the same roles to stay aligned.
		for (int k = 0; k < 4; k++)
		{
			PlayerController player = Players[k];
			a.ekp((sbyte)player.Profile.Soul);
			if (player.Profile.Soul != 0)
			{
				player.Profile.SaveStats(a);
				player.Bank.Save(a, true);
				for (int l = 0; l < 42; l++)
				{
					a.ekn(player.Attributes[l]);
					a.ekn(player.BaseAttributes[l]);
				}
				for (int m = 0; m < 38; m++)
				{
					a.ekn(player.Modifiers[m]);
				}
				for (int n = 0; n < 2; n++)
				{
					for (int slot = 0; slot < 18; slot++)
					{
						a.ekg((short)player.OutfitSlots[n][slot]);
						a.ekg((short)player.OutfitColors[n][slot]);
					}
				}
				a.eko((byte)player.StateIndex);
				a.ekn(player.Boost);
				a.ekn(player.DefenseStat);
				a.ekn(player.LevelFactor);
				a.ekn(player.Form);
				a.ekn(player.LockTime);
				a.ekn(player.eaa);
				a.ekn(player.RunSpeed);
				a.ekn(player.SideSpeed);
				a.ekk(player.AbilityUsed);
				a.ekn(player.dzy);
			}
		}
		// Closing marker. ReadState checks it to detect a stream that drifted out of step.
		a.eki(4660);
		return true;
	}

	internal int ReadState(FileUtil a)
	{
		// Fields are gated by version. For example, a version 4 file has no BaseSpeed, CourtZone19
		// or MapName, but it does have outfit colors and the stats and bank versions.
		int version = a.ejx();
		if (version >= 1)
		{
			CourtIndex = a.ejp();
		}
		int stadiumId = a.ejp();
		if (version < 1)
		{
			// Files before version 1 have no separate court index, so the stadium id is used for
			// it.
			CourtIndex = stadiumId;
		}
		Flags = a.ejy();
		DoubleFaults = a.ejy();
		Scoreboard = (Difficulty2)a.ejy();
		Aces = a.ejy();
		Rank = a.ejy();
		Map = (ArcadeMode)a.ejy();
		IsBallInPlay = a.ejt();
		FadeFrames = a.ejy();
		PlayerController.SweetSpotMin = a.ejw();
		PlayerController.SweetSpotMax = a.ejw();
		Handicap = a.ejy();
		PlayerController.ServeThreshold = a.ejw();
		Mode3 = (GameMode)a.ejy();
		if (version >= 6)
		{
			BaseSpeed = a.ejw();
		}
		Ball2.Friction = a.ejw();
		Ball2.RollingDrag = a.ejw();
		Ball2.GrassMode = a.ejt();
		Ball2.DeltaEnergy = a.ejw();
		CourtZone03 = a.ejw();
		CourtZone04 = a.ejw();
		CounterBalance = a.ejw();
		if (version >= 5)
		{
			CourtZone19 = a.ejw();
		}
		// Discards the two placeholder bytes that WriteState writes.
		a.ejy();
		a.ejy();
		Ball2.FrictionCoefficient = a.ejw();
		Ball2.ShotMaxSpeed = a.ejw();
		Ball2.Planner.CoefA = a.ejw();
		Ball2.Planner.CoefB = a.ejw();
		Ball2.Planner.CoefC = a.ejw();
		Ball2.Planner.CoefD = a.ejw();
		for (int i = 0; i < 43; i++)
		{
			PlayerController.SkillCurves[i] = a.ejw();
		}
		Ball = (CourtFlags)a.ejx();
		CourtZone15 = a.ejw();
		CourtZone16 = a.ejw();
		CourtZone17 = a.ejw();
		CourtZone18 = a.ejw();
		LastAction = (ActionKind)a.ejy();
		LastHitPlayer = a.ejy();
		LastBounceSide = a.ejy();
		IsNetHit = a.ejt();
		MatchState2.vt = a.ejy();
		PlayerController.SweetSpotBonus = a.ejw();
		PlayerController.SpeedBonus = a.ejw();
		IsRanked = a.ejt();
		PlayerController.ReturnDelay = a.ejw();
		PlayerController.ExtraBonus = a.ejw();
		IsArmed = a.ejt();
		PlayerController.VolleyBallDiff = a.ejw();
		// When Fixed.ddc rejects the loaded value, a default built from 100 is used instead.
		if (!Fixed.ddc(PlayerController.VolleyBallDiff))
		{
			PlayerController.VolleyBallDiff = FixedFactory.dey(100);
		}
		PlayerController.StressLowering = a.ejw();
		PlayerController.SurfaceLowering = a.ejw();
		RandomState = a.ejr();
		CourtZone06 = a.ejw();
		PlayerController.StepScale = a.ejw();
		Stadium.ExtraScale = a.ejo();
		Stadium.RandomSeed = a.ejs();
		// Defaults for files before version 2, which store neither version number.
		int statsVersion = 1;
		int bankVersion = 4;
		if (version >= 2)
		{
			IsSoundOn = a.ejt();
			IsTrialMode = a.ejt();
			ScreenLabel = a.ejz();
			if (ScreenLabel.Length == 0)
			{
				ScreenLabel = null;
			}
			for (int j = 0; j < PlayerNames.Length; j++)
			{
				PlayerNames[j] = a.ejz();
				PlayerInitials[j] = a.ejz();
			}
			if (version >= 3)
			{
				Author = a.ejz();
				Description = a.ejz();
				if (version >= 6)
				{
					MapName = a.ejz();
					if (version >= 7)
					{
						CourtZone21 = a.ejw();
					}
					else
					{
						// Version 6 files have no CourtZone21, so it gets a random value built
						// from a float scaled by 100.
						CourtZone21 = FixedFactory.dey((int)(TournamentScheduler.RandomFloat() * 100f));
					}
				}
			}
			statsVersion = a.ejp();
			bankVersion = a.ejp();
		}
		else
		{
			// Files before version 2 have no labels or names, so these are cleared.
			IsTrialMode = false;
			PlayerNames[0] = null;
			ScreenLabel = null;
			Author = null;
		}
		for (int k = 0; k < 4; k++)
		{
			PlayerController player = Players[k];
			player.Profile.Soul = (PlayerRole)a.ejy();
			if (player.Profile.Soul != 0)
			{
				player.Profile.Load(a, statsVersion);
				player.Bank.Load(a, bankVersion, true);
				for (int l = 0; l < 42; l++)
				{
					player.Attributes[l] = a.ejw();
					player.BaseAttributes[l] = a.ejw();
					// Attributes ends up equal to BaseAttributes. The value read first only keeps
					// the stream in step.
					player.Attributes[l] = player.BaseAttributes[l];
				}
				for (int m = 0; m < 38; m++)
				{
					player.Modifiers[m] = a.ejw();
				}
				for (int n = 0; n < 2; n++)
				{
					for (int slot = 0; slot < 18; slot++)
					{
						player.OutfitSlots[n][slot] = a.ejp();
						// Files before version 4 have no color entries: slot 0 gets 100 and every
						// other slot gets 0.
						player.OutfitColors[n][slot] = ((version < 4) ? ((slot == 0) ? 100 : 0) : a.ejp());
					}
				}
				player.StateIndex = a.ejx();
				player.Boost = a.ejw();
				player.DefenseStat = a.ejw();
				player.LevelFactor = a.ejw();
				player.Form = a.ejw();
				player.LockTime = a.ejw();
				player.eaa = a.ejw();
				player.RunSpeed = a.ejw();
				player.SideSpeed = a.ejw();
				player.AbilityUsed = a.ejt();
				if (version >= 2)
				{
					player.dzy = a.ejw();
				}
			}
		}
		if (version < 2)
		{
			// Old files have no sound flag, so it is derived from both bank tour numbers not being
			// -1.
			IsSoundOn = Players[0].Bank.TourNum != -1 && Players[1].Bank.TourNum != -1;
		}
		// A wrong marker is only logged; loading still finishes.
		if (a.ejr() != 4660)
		{
			UnityEngine.Debug.LogError("Error: .dmo header corrupted!\n");
		}
		IsDemoMode = true;
		// Returns the stadium id read from the file, not CourtIndex.
		return stadiumId;
	}

	internal void WriteFrame(bool a = false)
	{
		FileUtil pDemoFile = GameSettings.m_pDemoFile;
		int score = 0;
		CourtOptions options = (CourtOptions)0;
		// Each pending event sets its own flag. The flag decides which optional block follows the
		// input words, in the order ReadFrame and ApplyFrame read them.
		if (LeftPlayerId != -1)
		{
			options |= CourtOptions.ob;
		}
		if (FaultCount != -1)
		{
			// A FaultCount of 0 sets og and any other value sets oh. ApplyFrame maps these to
			// FinishMatch(1) and FinishMatch(0).
			options = ((FaultCount != 0) ? (options | CourtOptions.oh) : (options | CourtOptions.og));
		}
		if (Result != 0)
		{
			options |= CourtOptions.oj;
		}
		if (CanStrike || IsCrowdCheering)
		{
			options |= CourtOptions.oi;
		}
		if (Seed != 0)
		{
			// A pending team point also writes the counters block (od) and the level bytes (ok).
			options |= CourtOptions.od;
			options |= CourtOptions.ok;
		}
		if (a)
		{
			options |= CourtOptions.ol;
		}
		if (IsCrowdCheering)
		{
			options |= CourtOptions.om;
		}
		if (ActivePlayerIndex != -1)
		{
			options |= CourtOptions.on;
		}
		if (AliveMask != 0)
		{
			options |= CourtOptions.oo;
		}
		// IsFlipped is cleared as it is consumed, so its block is written once.
		if (IsFlipped)
		{
			IsFlipped = false;
			options |= CourtOptions.op;
		}
		// Score 3 tells the reader that flag bytes follow the input words.
		if ((ushort)options != 0)
		{
			score = 3;
		}
		if (Seed != 0)
		{
			if (score != 0)
			{
				// With flags present, the team goes into oe (Seed 1) or of (Seed 2), and ReadFrame
				// turns these back into ExpectedSeat 1 or 2.
				options |= ((Seed == 2) ? CourtOptions.of : CourtOptions.oe);
			}
			else
			{
				score = Seed;
			}
		}
		bool isFirst = true;
		for (int i = 0; i < 4; i++)
		{
			NetworkMatchSession.PackedPlayerInput buttonInfo = default(NetworkMatchSession.PackedPlayerInput);
			PlayerController player = Players[i];
			// One packed input is written per player with role fdp. Player 3 is forced when none
			// came before, so each frame has at least one word to carry the score. ReadFrame uses
			// the same test, so the roles must match.
			if (player.Profile.Soul == PlayerRole.fdp || (i == 3 && isFirst))
			{
				buttonInfo.Angle = player.PhaseCount;
				buttonInfo.Stroke = player.PhaseTarget;
				buttonInfo.Button = player.ActionCost;
				if (isFirst)
				{
					buttonInfo.Score = score;
					isFirst = false;
				}
				else
				{
					buttonInfo.Score = 0;
				}
				pDemoFile.ekh(buttonInfo.Data);
			}
		}
		if ((ushort)options != 0)
		{
			// If any bit above the low byte is set, oc is added and a second byte is written. The
			// reader tests oc in the low byte before reading the high one.
			if (((ushort)options & 0xFF00u) != 0L)
			{
				options |= CourtOptions.oc;
			}
			pDemoFile.ekp((sbyte)(ushort)options);
			if ((options & CourtOptions.oc) != 0)
			{
				pDemoFile.ekp((sbyte)((ushort)options >> 8));
			}
		}
		if ((options & CourtOptions.on) != 0)
		{
			pDemoFile.ekp((sbyte)ActivePlayerIndex);
			pDemoFile.ekn(Players[ActivePlayerIndex].eaa);
		}
		if ((options & CourtOptions.oo) != 0)
		{
			pDemoFile.ekp((sbyte)AliveMask);
			for (int j = 0; j < 4; j++)
			{
				if ((AliveMask & (1 << j)) != 0)
				{
					PlayerController player = Players[j];
					pDemoFile.ekl(player.StateMask);
					for (int l = 0; l < 2; l++)
					{
						for (int m = 0; m < 18; m++)
						{
							// The mask bit for each outfit entry is offset by BitsPerRow per row.
							// Entry 17 also writes two XP boost settings.
							if ((player.StateMask & (1 << m + l * BitsPerRow)) != 0L)
							{
								pDemoFile.ekp((sbyte)player.OutfitSlots[l][m]);
								if (m == 17)
								{
									pDemoFile.ekp((sbyte)player.SettingsSection.emc("XpBoostCost", 0, true));
									pDemoFile.ekp((sbyte)player.SettingsSection.emc("XpBoostNbPoint", 0, true));
								}
							}
						}
					}
				}
			}
		}
		// This block writes main court player values, not this court's.
		if ((options & CourtOptions.op) != 0)
		{
			for (int n = 0; n < 4; n++)
			{
				PlayerController mainPlayer = CGameTe.MainCourt.Players[n];
				if (mainPlayer.Profile.Soul != 0)
				{
					pDemoFile.ekn(mainPlayer.Boost);
					pDemoFile.ekn(mainPlayer.DefenseStat);
					if (mainPlayer.Profile.Soul == PlayerRole.fdp)
					{
						pDemoFile.eko((byte)mainPlayer.Profile.AutoPos);
						pDemoFile.ekp(mainPlayer.Profile.Level);
					}
				}
			}
		}
		if ((options & CourtOptions.ob) != 0)
		{
			pDemoFile.eki(LeftPlayerId);
		}
		if ((options & CourtOptions.om) != 0)
		{
			pDemoFile.ekn(Ball2.PositionX);
			pDemoFile.ekn(Ball2.CourtMode);
			pDemoFile.ekn(Ball2.Depth);
			for (int p = 0; p < 4; p++)
			{
				PlayerController player = Players[p];
				if (player.Profile.Soul != 0)
				{
					pDemoFile.ekn(player.PosX);
					pDemoFile.ekn(player.PosY);
					pDemoFile.ekn(player.PosD);
				}
			}
		}
		if ((options & CourtOptions.oi) != 0)
		{
			for (int p = 0; p < 4; p++)
			{
				PlayerController player = Players[p];
				if (player.Profile.Soul != 0 && player.Profile.Tiredness)
				{
					pDemoFile.ekn(player.Stamina);
					pDemoFile.ekn(player.Charge);
				}
			}
		}
		if ((options & CourtOptions.od) != 0)
		{
			for (int p = 0; p < 4; p++)
			{
				PlayerController player = Players[p];
				if (player.Profile.Soul != 0)
				{
					for (int c = 0; c < 4; c++)
					{
						pDemoFile.eki(player.Counters[c]);
					}
					for (int o = 0; o < 2; o++)
					{
						pDemoFile.eki(player.Offsets[o]);
						pDemoFile.eki(player.SavedOffsets[o]);
					}
					if ((options & CourtOptions.ok) != 0)
					{
						pDemoFile.ekp(player.Profile.Level);
					}
				}
			}
		}
		if (Result != 0)
		{
			pDemoFile.ekg((short)Result);
		}
		if (MatchState2.ieg == MatchState2.EStatus.imc && (options & CourtOptions.ok) != 0)
		{
			// The sync ratio is scaled to a byte. ApplyFrame reads and discards it under IsNetHit,
			// which ReadState loaded from this same status test.
			pDemoFile.ekp((sbyte)(255.99f * NetworkMatchSession.ComputeSyncRatio()));
		}
		// The seed block is skipped on a resync frame. It carries the counters, the facings, the
		// timer, the point timing and the three generator words, so playback can check and restore
		// them.
		if ((options & CourtOptions.ob) == 0 && Seed != 0)
		{
			for (int v = 0; v < 7; v++)
			{
				pDemoFile.eki(CounterBuffer[v]);
			}
			for (int p = 0; p < 4; p++)
			{
				PlayerController player = Players[p];
				if (player.Profile.Soul != 0)
				{
					pDemoFile.ekp((sbyte)player.CurrentFacing);
				}
			}
			pDemoFile.ekn(CGameTe.MatchTimer);
			pDemoFile.eki(SeedTick);
			if (MatchState2.ieg == MatchState2.EStatus.imc)
			{
				pDemoFile.eki(NextPointTime);
			}
			pDemoFile.eki((int)GameSettings.m_Random.iwf);
			pDemoFile.eki((int)GameSettings.m_Random.iwg);
			pDemoFile.eki((int)GameSettings.m_Random.iwh);
			if ((int)CGameTe.AutoRecordMode >= 2)
			{
				pDemoFile.ehk();
			}
		}
		// Clears the one-shot events so that each is recorded in a single frame.
		Result = global::CourtFlags.oz;
		LeftPlayerId = -1;
		Seed = 0;
		CanStrike = false;
		// Not run for the end marker frame (a true).
		if (FaultCount != -1 && !a)
		{
			GameSettings.m_pCurrent.cno();
		}
	}

	internal void EndDemo()
	{
		Debug.LogFormat("--- Demo '{0}' ended ---", GameSettings.m_DemoName);
		// With no call active, only Localizer.hwy is set. Otherwise the match is finished unless
		// the phase is bju or bjv.
		if (CallIndex == 0)
		{
			Localizer.hwy = true;
		}
		else if (Phase != MatchPhase.bju && Phase != MatchPhase.bjv)
		{
			FinishMatch(1, true);
		}
		GameSettings.m_DemoMode = DemoMode.f;
	}

	internal bool ReadFrame()
	{
		FileUtil pDemoFile = GameSettings.m_pDemoFile;
		int score = 0;
		// At the end of the data, a streaming demo shows the waiting entry and returns false to
		// try again later. A non-streaming demo ends.
		if (pDemoFile.ejg() >= pDemoFile.ejf())
		{
			if (GameSettings.m_DemoStreaming == StreamingMode.aev)
			{
				CGameTe.DmoWaitingEntry.cmh(1.0);
			}
			else
			{
				EndDemo();
			}
			return false;
		}
		CGameTe.DmoWaitingEntry.cmh(0.0);
		bool isFirst = true;
		for (int i = 0; i < 4; i++)
		{
			NetworkMatchSession.PackedPlayerInput buttonInfo = default(NetworkMatchSession.PackedPlayerInput);
			PlayerController player = Players[i];
			if (player.Profile.Soul == PlayerRole.fdp || (i == 3 && isFirst))
			{
				buttonInfo.Data = pDemoFile.ejq();
				if (player.Profile.Soul == PlayerRole.fdp)
				{
					// Replayed inputs are applied to the player and mirrored to the "InGame_p1" to
					// "InGame_p4" config sections as joystick values.
					buttonInfo.GetVector(out player.CarryPower, out player.Cooldown);
					player.ActionCost = buttonInfo.Button;
					CTooIni.CSection section = ConfigStore.Config.emr("InGame_p" + (i + 1), false, true);
					if (section != null)
					{
						section.emg("JoyX", player.CarryPower.dde().ToString("0.0"), ConfigStore.Config);
						section.emg("JoyY", (player.Cooldown * player.Physics).dde().ToString("0.0"), ConfigStore.Config);
						section.emh("JoyFire", player.ActionCost, ConfigStore.Config);
					}
				}
				if (isFirst)
				{
					score = buttonInfo.Score;
					isFirst = false;
				}
			}
		}
		ExpectedSeat = 0;
		bool strategyRead = false;
		// Score 3 means flag bytes follow. Any other score is taken directly as the scoring team
		// (0 for none).
		if (score == 3)
		{
			Flags2 = (CourtOptions)(pDemoFile.ejy() & 0xFF);
			if ((Flags2 & CourtOptions.oc) != 0)
			{
				Flags2 = (CourtOptions)((ushort)Flags2 | (pDemoFile.ejy() << 8));
			}
			// The end marker frame written by WriteFrame(true) stops playback here.
			if ((Flags2 & CourtOptions.ol) != 0)
			{
				EndDemo();
				return false;
			}
			if ((Flags2 & CourtOptions.on) != 0)
			{
				int playerIndex = pDemoFile.ejy();
				Players[playerIndex].eaa = pDemoFile.ejw();
			}
			if ((Flags2 & CourtOptions.oo) != 0)
			{
				int mask = pDemoFile.ejy();
				strategyRead = true;
				for (int j = 0; j < 4; j++)
				{
					PlayerController player = Players[j];
					if ((mask & (1 << j)) != 0)
					{
						// For each player in the mask, a set bit takes a rating from the file and
						// a clear bit keeps the player's current outfit slot. XP settings follow
						// entry 17, as WriteFrame writes them.
						long bits = pDemoFile.eju();
						for (int k = 0; k < 2; k++)
						{
							for (int l = 0; l < 18; l++)
							{
								if ((bits & (1 << l)) != 0L)
								{
									RatingTable[k][l] = pDemoFile.ejy();
									if (l == 17)
									{
										player.SettingsSection.emh("XpBoostCost", pDemoFile.ejy(), ConfigStore.Config);
										player.SettingsSection.emh("XpBoostNbPoint", pDemoFile.ejy(), ConfigStore.Config);
									}
								}
								else
								{
									RatingTable[k][l] = player.OutfitSlots[k][l];
								}
							}
						}
						player.ApplyStrategy(RatingTable, false);
					}
					else
					{
						// A player outside the mask falls back to its default strategy.
						player.ApplyStrategy(null, true);
					}
				}
			}
			if ((Flags2 & CourtOptions.op) != 0)
			{
				for (int m = 0; m < 4; m++)
				{
					PlayerController mainPlayer = CGameTe.MainCourt.Players[m];
					if (mainPlayer.Profile.Soul != 0)
					{
						mainPlayer.Boost = pDemoFile.ejw();
						mainPlayer.DefenseStat = pDemoFile.ejw();
						if (mainPlayer.Profile.Soul == PlayerRole.fdp)
						{
							mainPlayer.Profile.AutoPos = (AutoPosition)pDemoFile.ejx();
							mainPlayer.Profile.Level = pDemoFile.ejy();
							mainPlayer.UpdateLevelPhase();
						}
					}
				}
			}
			if ((Flags2 & CourtOptions.ob) != 0)
			{
				// Reruns the recorded resync with its seed and clears any pending score.
				ResyncPlayback(pDemoFile.ejr());
				NetworkMatchSession.PendingScore = (Seed = 0);
			}
			else if ((Flags2 & CourtOptions.oe) != 0)
			{
				ExpectedSeat = 1;
			}
			else if ((Flags2 & CourtOptions.of) != 0)
			{
				ExpectedSeat = 2;
			}
		}
		else
		{
			ExpectedSeat = score;
			Flags2 = (CourtOptions)0;
		}
		// Without an outfit block, every active player gets its default strategy.
		if (!strategyRead)
		{
			for (int n = 0; n < 4; n++)
			{
				PlayerController player = Players[n];
				if (player.Profile.Soul != 0)
				{
					player.ApplyStrategy(null, true);
				}
			}
		}
		if (IsNetHit)
		{
			ScoreTicks++;
			if (ExpectedSeat != 0)
			{
				CAssert.Check(CGameTe.DemoIsOldBuild || ScoreTicks == MatchState2.vt + 1);
				CAssert.Check(CGameTe.DemoIsOldBuild || ExpectedSeat == NetworkMatchSession.PendingScore, "Desync detected : wrong Team scoring");
				// Awards the point to team ExpectedSeat − 1, so seat 1 is team 0.
				AwardPoint(ExpectedSeat - 1, false);
			}
			// GoalCount counts down from LobCount, which ApplyFrame sets. When it reaches zero,
			// each active player's Stamina and Charge are reset to the byte-range values kept in
			// ChargeMin and ChargeMax.
			if (GoalCount > 0)
			{
				GoalCount--;
				if (GoalCount == 0)
				{
					for (int p = 0; p < 4; p++)
					{
						PlayerController player = Players[p];
						if (player.Profile.Soul != 0)
						{
							player.Stamina = player.ChargeMin;
							player.Charge = player.ChargeMax;
						}
					}
				}
			}
		}
		return true;
	}

	internal static Fixed ToByteRange(Fixed a)
	{
		// Its result is stored in ChargeMin and ChargeMax, and ReadFrame later copies it back into
		// Stamina and Charge.
		return Fixed.dek(new Fixed(Fixed.ddb(Fixed.ddi(Fixed.dei(FixedMath.dbk(a), 255), FixedFactory.hiq))), 255);
	}

	internal void ApplyFrame(bool a = false)
	{
		FileUtil pDemoFile = GameSettings.m_pDemoFile;
		if ((Flags2 & CourtOptions.om) != 0)
		{
			// The three ball values are always read to keep the stream aligned, but they are
			// applied only when ActionMode is at least avk.
			if (ActionMode < global::ActionKind.avk)
			{
				pDemoFile.eju();
				pDemoFile.eju();
				pDemoFile.eju();
			}
			else
			{
				SyncValue(pDemoFile.eju(), ref Ball2.State.x);
				SyncValue(pDemoFile.eju(), ref Ball2.State.y);
				SyncValue(pDemoFile.eju(), ref Ball2.State.d);
			}
			for (int i = 0; i < 4; i++)
			{
				PlayerController player = Players[i];
				if (player.Profile.Soul != 0)
				{
					SyncValue(pDemoFile.eju(), ref player.Anchor2.x);
					SyncValue(pDemoFile.eju(), ref player.Anchor2.y);
					SyncValue(pDemoFile.eju(), ref player.Anchor2.d);
				}
			}
		}
		if ((Flags2 & CourtOptions.oi) != 0)
		{
			for (int j = 0; j < 4; j++)
			{
				PlayerController player = Players[j];
				// With IsNetHit the values are set directly and their byte-range copies are kept.
				// Otherwise they go through SyncValue with a forced overwrite.
				if (player.Profile.Soul != 0 && player.Profile.Tiredness)
				{
					if (IsNetHit)
					{
						player.Stamina = pDemoFile.ejw();
						player.Charge = pDemoFile.ejw();
						player.ChargeMin = ToByteRange(player.Stamina);
						player.ChargeMax = ToByteRange(player.Charge);
					}
					else
					{
						SyncValue(pDemoFile.eju(), ref player.Stamina, true);
						SyncValue(pDemoFile.eju(), ref player.Charge, true);
					}
				}
			}
			GoalCount = LobCount;
		}
		if ((Flags2 & CourtOptions.od) != 0)
		{
			for (int k = 0; k < 4; k++)
			{
				PlayerController player = Players[k];
				if (player.Profile.Soul != 0)
				{
					for (int l = 0; l < 4; l++)
					{
						player.Counters[l] = pDemoFile.ejr();
					}
					for (int m = 0; m < 2; m++)
					{
						player.Offsets[m] = pDemoFile.ejr();
						player.SavedOffsets[m] = pDemoFile.ejr();
					}
					// The level byte is read only when ok is set, and a mismatch only raises an
					// assertion when ExpectedSlot is -1.
					if ((Flags2 & CourtOptions.ok) != 0 && pDemoFile.ejy() != player.Profile.Level && ExpectedSlot == -1)
					{
						CAssert.Check(false);
					}
				}
			}
		}
		if ((Flags2 & CourtOptions.oj) != 0)
		{
			Result = (CourtFlags)pDemoFile.ejp();
		}
		if (IsNetHit && (Flags2 & CourtOptions.ok) != 0)
		{
			// Discards the sync byte.
			pDemoFile.ejy();
		}
		if ((Flags2 & CourtOptions.og) != 0)
		{
			FinishMatch(1, true);
		}
		else if ((Flags2 & CourtOptions.oh) != 0)
		{
			FinishMatch(0, true);
		}
		if (Result != 0)
		{
			string text = null;
			// Maps the recorded result to a mode name that ApplyCheatCode then uses. The combined
			// bpe|bpf case sets no name. Result is cleared afterwards either way.
			switch (Result)
			{
			default:
				CAssert.Check(false);
				break;
			case global::CourtFlags.bpe:
				text = "mtall";
				break;
			case global::CourtFlags.bpf:
				text = "mtrun";
				break;
			case global::CourtFlags.bpe | global::CourtFlags.bpf:
				break;
			case global::CourtFlags.bpg:
				text = "mtwin";
				break;
			case global::CourtFlags.bph:
				text = "mtbozo";
				break;
			case global::CourtFlags.bpi:
				text = "mtkil";
				break;
			}
			if (text != null)
			{
				ModeName = text;
				ApplyCheatCode(true);
			}
			Result = global::CourtFlags.oz;
		}
		if (ExpectedSeat != 0)
		{
			for (int n = 0; n < 7; n++)
			{
				CounterBuffer[n] = pDemoFile.ejr();
			}
			for (int p = 0; p < 4; p++)
			{
				PlayerController player = Players[p];
				if (player.Profile.Soul != 0)
				{
					AnimId facing = (AnimId)pDemoFile.ejy();
					CAssert.Check(CGameTe.DemoIsOldBuild || player.CurrentFacing == facing);
					// The recorded facing is clamped to 0–49 before use.
					player.CurrentFacing = (AnimId)Mathf.Clamp((int)facing, 0, 49);
				}
			}
			bool isResync = false;
			CAssert.Check(CGameTe.DemoIsOldBuild || ExpectedSeat == Seed || Seed == -1);
			// A seat different from Seed means the live game did not score this point itself. The
			// checks are then skipped, and the point is started from the file.
			if (ExpectedSeat != Seed)
			{
				isResync = true;
			}
			Fixed timer = new Fixed(pDemoFile.eju());
			int seedTick = pDemoFile.ejr();
			CAssert.Check(isResync || CGameTe.DemoIsOldBuild || (Fixed.ddq(CGameTe.MatchTimer, timer) && SeedTick == seedTick));
			CGameTe.MatchTimer = timer;
			SeedTick = seedTick;
			if (ExpectedSeat != Seed)
			{
				StartPoint(ExpectedSeat - 1, true);
			}
			if (IsNetHit)
			{
				NetworkMatchSession.PendingScore = 0;
				ScoreTicks = 0;
				int nextPointTime = pDemoFile.ejr();
				CAssert.Check(CGameTe.DemoIsOldBuild || nextPointTime == NextPointTime);
				NextPointTime = nextPointTime;
			}
			uint randomA = (uint)pDemoFile.ejr();
			uint randomB = (uint)pDemoFile.ejr();
			uint randomC = (uint)pDemoFile.ejr();
			CAssert.Check(isResync || CGameTe.DemoIsOldBuild || (GameSettings.m_Random.iwf == randomA && GameSettings.m_Random.iwg == randomB && GameSettings.m_Random.iwh == randomC));
			// The generator words are always overwritten with the file's values, so later random
			// draws follow the recording.
			GameSettings.m_Random.iwf = randomA;
			GameSettings.m_Random.iwg = randomB;
			GameSettings.m_Random.iwh = randomC;
		}
		else if (ExpectedSeat != Seed && !a)
		{
			Seed = -1;
			while (ReadFrame())
			{
				ApplyFrame(a: true);
				if (ExpectedSeat != 0)
				{
					break;
				}
			}
		}
		// The pending team is consumed each frame.
		Seed = 0;
	}

	internal void SyncValue(long a, ref Fixed b, bool c = false)
	{
		// Bit 2 of CameraPreset checks the raw value against the file. Bit 1, or c, overwrites it.
		// For example, preset 3 does both, and preset 0 changes the value only when c is true.
		if ((CameraPreset & 2) != 0)
		{
			CAssert.Check(a == b.bbv);
		}
		if ((CameraPreset & 1) != 0 || c)
		{
			b.bbv = a;
		}
	}

	internal void SetPendingTeam(int a)
	{
		// Stores the team one higher, so team 0 becomes Seed 1 and team 1 becomes Seed 2. Seed 0
		// means no point is pending.
		Seed = a + 1;
	}

	internal void QueueMessage(string a, int b, int c)
	{
		if (IsPaused)
		{
			CGameTe.MainCourt.QueueMessage(a, b, c);
		}
		else if (!Fixed.def(CourtZone13, 0))
		{
			CourtZone13 = Fixed.ddk(CGameTe.MatchTimer, 90);
			ElapsedFrames = b;
			MessageY = c;
		}
	}

	internal HitResult RequestSpawn(int a, bool b, HitResult c, int d = -10000, bool e = true, int f = 0, int g = -1, float h = 1f)
	{
		LinkedPair pair;
		if (IsPaused)
		{
			if (a != -1)
			{
				PlayerController player = Players[a];
				// A diving player gets no forwarded request when b is true and the player is
				// grounded, or when b is false and GuessedFrames is nonzero.
				if (player.IsDiving)
				{
					if (b)
					{
						if (!player.IsAirborne)
						{
							return HitResult.bhx;
						}
					}
					else if (player.GuessedFrames != 0)
					{
						return HitResult.bhx;
					}
				}
			}
			return CGameTe.MainCourt.RequestSpawn(a, b, c, d, e, f, g, h);
		}
		pair = null;
		if (CGameTe.ReplayCourt.IsPaused)
		{
			int call = (IsChallengeOpen ? CGameTe.ReplayCourt.CallKind : CallKind);
			// Uses two slots per call, taken from the shot buffers (a == -1) or from the player's
			// pairs, indexed by the call masked with FrameMask. bhx marks a free slot.
			LinkedPair[] buffer = ((a == -1) ? ShotBuffers[call & FrameMask] : Players[a].LinkedPairs[call & FrameMask]);
			int slot = 0;
			for (; slot < 2; slot++)
			{
				LinkedPair entry = buffer[slot];
				if (entry.First == HitResult.bhx)
				{
					entry.First = c;
					pair = entry;
					break;
				}
				// A slot already holding c means the sound played before. It is only logged to the
				// replay system outside an open challenge, and nothing plays.
				if (entry.First == c)
				{
					if (!IsChallengeOpen)
					{
						CGameTe.ReplaySystem.RecordInput(entry.Last, d, entry.Count, h);
					}
					return HitResult.bhx;
				}
			}
			CAssert.Check(slot < 2);
		}
		c = CGameTe.PlaySound(c, d, e, f, g, h, null, -1);
		// The claimed slot keeps the played result and sound id, so a repeat request can find it.
		if (pair != null)
		{
			pair.Last = c;
			pair.Count = CGameTe.LastSoundId;
		}
		return c;
	}
}
