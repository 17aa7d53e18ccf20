/*
 * Builds a fresh match on the court from several sources: the shared ConfigStore.Config, the
 * current World Tour tournament, the court's Court.Ini, and each player's profile. InitializeMatch
 * clears the court first. It then loads the rules, players and court physics, resets every scoring
 * and statistics field, and may resume a saved match. Finally it places players, starts the first
 * rally and opens the HUD menus. The helpers below are called only from that sequence. Config is
 * both read and written, and the Intern keys set here (NbSet, Team1, DavisMatch) are left for
 * other code. In demo playback most config reads are skipped, so those fields keep the values they
 * already hold.
 */
using UnityEngine;

internal partial class CCourt
{
	/// <summary>
	/// Nearly every branch in InitializeMatch tests this. While a demo plays back, the skipped
	/// assignments leave the court's existing field values in place.
	/// </summary>
	private static bool IsDemoPlayback
	{
		get { return GameSettings.m_DemoMode == DemoMode.Playback; }
	}

	/// <summary>
	/// Online matches skip the local Game and TrainingClub tuning keys and use fixed constants
	/// instead.
	/// </summary>
	private static bool IsNetworkMatch
	{
		get { return MatchState2.Status == MatchState2.EStatus.Online; }
	}

	/// <summary>
	/// section names the config section holding the match rules, and it is kept in AudioBank. When
	/// keepSettings is true, CounterBalance is not rescaled and training skills are not normalized.
	/// </summary>
	internal void InitializeMatch(string section, bool keepSettings)
	{
		// Unload is called before any field is assigned here, so the setup below runs on top of
		// whatever Unload leaves.
		Unload(false);
		CameraMode = CameraMode2.FirstServe;
		IsFirstFrame = false;
		Phase = MatchPhase.Setup;
		if (!IsDemoPlayback)
		{
			// IsSoundOn is true only while a World Tour state is active. The tour is then forced
			// to the Qualifier entry and IsTrialMode follows IsSingleCountry; outside a tour both
			// flags are false. IsSoundOn later gates the tour-only paths: stress level, RealNbSet,
			// crowd scale and ApplyTourCoaching.
			IsSoundOn = CGame.WorldTour.CurrentState != 0;
			IsTrialMode = false;
			if (IsSoundOn)
			{
				CGame.WorldTour.CurrentState = TournamentScheduler.EntryType.Qualifier;
				IsTrialMode = CGame.WorldTour.IsSingleCountry;
			}
		}
		// The tournament is picked by the WT_Intern TrnNum index, which defaults to 0. When the
		// tour has no tournament list it is null, and Author and Description then fall back to the
		// stadium's names.
		TournamentScheduler.TournamentInfo tournament = CGame.WorldTour.Tournaments != null
			? CGame.WorldTour.Tournaments[ConfigStore.Config.GetInt("WT_Intern", "TrnNum", 0, true)]
			: null;
		if (!IsDemoPlayback)
		{
			Author = tournament?.ChairUmpireName;
			Description = tournament?.LineJudgeChairName;
		}
		if (Author == null)
		{
			Author = Stadium.GetChairUmpireName();
		}
		if (Description == null)
		{
			Description = Stadium.GetLineJudgeChairName();
		}
		// Publishes IsTrialMode under the DavisMatch key for anything reading the config later.
		ConfigStore.Config.SetBool("Intern", "DavisMatch", IsTrialMode);
		// A network guest and demo playback skip this call, so Flags, FadeFrames and the
		// sweet-spot values keep what they already hold.
		if ((!IsNetworkMatch || MatchState2.IsHost) && !IsDemoPlayback)
		{
			LoadMatchRules(section);
		}
		for (int i = 0; i < CloseRange; i++)
		{
			PlayerController.PlayerSlots[i] = Fixed.FromFloat(TournamentScheduler.FatigueScale[i]);
		}
		HideIndicator = ConfigStore.Config.GetBool("Game", "HideDangerZone", false);

		if (!IsDemoPlayback)
		{
			// Decimal tuning values come from config strings; the string default is used when the
			// key is absent.
			PlayerController.SpeedBonus = new Fixed(ConfigStore.Config.GetString("WT_Static", "WtaServeSpeed", "0.77"));
			Handicap = ConfigStore.Config.GetInt("Intern", "GameType", 1, true);
			IsRanked = ConfigStore.Config.GetBool(section, "WhiteOutfit", false);
			RandomState = ConfigStore.Config.GetInt("WT_ScoreSimu", "StressMinDiff", 1, true);
			CourtZone06 = IsSoundOn ? Fixed.FromFloat(CGame.WorldTour.StressLevel) : FixedFactory.Zero;
			PlayerController.StepScale = new Fixed(ConfigStore.Config.GetString("Game", "CoachingMalusX", "0.66"));
			BaseSpeed = FixedFactory.One;
			if (IsSoundOn)
			{
				// BaseSpeed is scaled by RealNbSet divided by FadeFrames, where FadeFrames was
				// read from the section's NbSet. For example, NbSet 3 and RealNbSet 5 give 5/3,
				// about 1.667. Equal values leave BaseSpeed at One.
				int realSetCount = ConfigStore.Config.GetInt(section, "RealNbSet", FadeFrames, true);
				if (realSetCount != FadeFrames)
				{
					BaseSpeed = Fixed.DivideInt(FixedFactory.FromInt(realSetCount), FadeFrames);
				}
			}
		}
		else
		{
			// Playback forces GameType to 0 in the config rather than reading it.
			ConfigStore.Config.SetNumber("Intern", "GameType", 0.0);
		}

		CameraPreset = ConfigStore.Config.GetInt("Record", "AllowDebug", 1, true);
		IsCrowdCheering = ConfigStore.Config.GetBool("Record", "RecordDebugInfo", false);
		IsDebugLogging = ConfigStore.Config.GetBool("Game", "ExtraDebug", false);
		VolleyCount = 0;
		GoalCount = 0;
		CallKind = 0;
		foreach (LinkedPair[] buffers in ShotBuffers)
		{
			foreach (LinkedPair buffer in buffers)
			{
				buffer.Clear();
			}
		}
		CGameTe.InfoSEntry.SetValue(-1.0);
		BallHeight = -1f;
		// BallSpeed is floored at 1, so a zero or negative config value cannot drive it below 1.
		BallDepth = ConfigStore.Config.GetFloat("Menu", "HudI_ShowTime", 2500f);
		BallSpeed = Mathf.Max(1f, ConfigStore.Config.GetFloat("Menu", "HudI_AppearTime", 400f));
		ClockEnabled = ConfigStore.Config.GetBool("Game", "BlinkTime", true);
		AudioBank = section;
		if (!IsDemoPlayback)
		{
			CourtZone21 = CGameTe.RandomHb();
		}
		LoadUmpireAnnouncement(true);
		// -1 is the default; only the network branch may change it to 0, 1 or 2.
		SliceCount = -1;

		// hasHuman is only computed on the local path. For network matches it stays false, so the
		// later tour-trial set override cannot fire.
		bool hasHuman = false;
		if (!IsNetworkMatch)
		{
			ConfigStore.Config.SetNumber("NW_Intern", "Trial", 0.0);
			for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
			{
				LoadPlayer(i, false, -1);
				if (Players[i].Profile.Soul == PlayerRole.Human)
				{
					hasHuman = true;
				}
			}
			// When a trial copy is unregistered and not playing back, this forces court index 7.
			// It applies outside the tour, or inside it when a human is playing.
			if (GameSettings.m_Trial && (!IsSoundOn || hasHuman) && !ConfigStore.IsRegistered && !IsDemoPlayback)
			{
				CourtIndex = 7;
			}
			if (!IsDemoPlayback)
			{
				PlayerController.ServeThreshold = new Fixed(ConfigStore.Config.GetString("Game", "MinAiServiceTime", "1.5"));
				// Both AI slowdown values are negated, and the server one is also divided by 100.
				// For example, AiSlowerServer "5" gives an ExtraBonus of -0.05.
				PlayerController.ReturnDelay = Fixed.Negate(new Fixed(ConfigStore.Config.GetString("Game", "AiSlowerReturner", "0")));
				PlayerController.ExtraBonus = Fixed.DivideInt(Fixed.Negate(new Fixed(ConfigStore.Config.GetString("Game", "AiSlowerServer", "0"))), 100);
				// Inside a tour Mode3 is forced to 0, which later skips NormalizeTrainingSkills.
				Mode3 = (GameMode)(IsSoundOn ? 0 : ConfigStore.Config.GetInt("TrainingClub", "SkillMode", 0, true));
				LastAction = (ActionKind)ConfigStore.Config.GetInt("TrainingClub", "Feminize", 1, true);
				CounterBalance = new Fixed(ConfigStore.Config.GetString("Game", "SpeedConversion", "0.50"));
			}
		}
		else
		{
			// Network matches use constants (a 25% serve threshold and no AI delay or bonus)
			// instead of the local Game keys.
			PlayerController.ServeThreshold = FixedFactory.FromPercent(25);
			PlayerController.ReturnDelay = Fixed.FromInt(0);
			PlayerController.ExtraBonus = Fixed.FromInt(0);
			ConfigStore.Config.SetBool("NW_Intern", "Trial", NetworkMatchSession.IsOfflineMode);
			if (!keepSettings)
			{
				// Reinterprets the integer part of CounterBalance as a percentage. A stored 50
				// becomes 0.50, while a stored 0.5 truncates to 0; that zero is later replaced by
				// 50% before the court scaling.
				CounterBalance = FixedFactory.FromPercent(Fixed.ToInt(CounterBalance));
			}
			// A Feminize value of 2 maps to 1, and any other value maps to 0.
			LastAction = (ActionKind)(ConfigStore.Config.GetInt("TrainingClub", "Feminize", 0, true) == 2 ? 1 : 0);
			// With HideOppHelper on, the host gets 0 and the guest gets 2 or 1, depending on
			// IsFlagSet.
			if (ConfigStore.Config.GetBool("Network", "HideOppHelper", false))
			{
				if (IsFlagSet())
				{
					SliceCount = MatchState2.IsHost ? 0 : 2;
				}
				else
				{
					SliceCount = MatchState2.IsHost ? 0 : 1;
				}
			}
			ArrayUtil.Clear<int>(PlayerScores);
			if (NetworkMatchSession.IsPeerTrial && GameSettings.m_Trial)
			{
				CourtIndex = 7;
				FadeFrames = 1;
			}
			for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
			{
				PlayerController player = Players[i];
				// Clamps the 42 attributes to 0..100 and modifier 33 to 155..215, so a peer's
				// profile cannot exceed those ranges.
				for (int k = 0; k < 42; k++)
				{
					player.Attributes[k] = FixedMath.Clamp(player.Attributes[k], FixedFactory.Zero, Fixed.FromInt(100));
				}
				player.Modifiers[33] = FixedMath.Clamp(player.Modifiers[33], Fixed.FromInt(155), Fixed.FromInt(215));
				player.Bank.JuniorNbDay = 0;
			}
			Mode3 = (GameMode)ConfigStore.Config.GetInt("NW_Intern", "SkillMode", 0, true);
		}
		// Runs for every slot after either branch has loaded or clamped the players.
		for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
		{
			Players[i].InitInGameState();
		}
		// A tour match that has a human in a trial copy is forced to a single set.
		if (!IsDemoPlayback && IsSoundOn && hasHuman && GameSettings.m_Trial)
		{
			FadeFrames = 1;
		}
		// Both values derive from FadeFrames. With 3, NbSet becomes 5 and HomeIndex 4; with 1,
		// they become 1 and 0.
		ConfigStore.Config.SetNumber("Intern", "NbSet", FadeFrames * 2 - 1);
		HomeIndex = FadeFrames * 2 - 2;
		// Normalization needs a nonzero Mode3, so tour matches, which force Mode3 to 0, never
		// reach it.
		if (Mode3 != 0 && !keepSettings && !IsDemoPlayback)
		{
			NormalizeTrainingSkills();
		}

		// The court folder chosen by CourtIndex supplies Court.Ini, which drives the physics and
		// sound settings below.
		TextureFolder = CourtFolderPath(CourtIndex);
		Debug.LogFormat("\tInitializing Court '{0}'\n", new object[] { TextureFolder });
		CourtSettings = new IniFile(TextureFolder + "Court.Ini", true, false);
		Ball2.HeightLimitB.Set(1);
		CameraRig.Projection.Set(1);
		// Resets the first 18 actors.
		for (int i = 0; i < 18; i++)
		{
			Actors[i].Reset();
		}
		// Chained assignments give the main camera and both court cameras the same zoom of 1 and
		// zero shift.
		CGameTe.MainCamera.Zoom = CGameTe.CourtCameras[0].Zoom = CGameTe.CourtCameras[1].Zoom = 1f;
		CGameTe.MainCamera.ShiftX = CGameTe.CourtCameras[0].ShiftX = CGameTe.CourtCameras[1].ShiftX = 0f;
		CGameTe.MainCamera.ShiftY = CGameTe.CourtCameras[0].ShiftY = CGameTe.CourtCameras[1].ShiftY = 0f;
		// Forces the main camera's z offset to be negative whatever sign it had.
		CGameTe.MainCamera.CameraOffset.z = -Mathf.Abs(CGameTe.MainCamera.CameraOffset.z);
		CGameTe.MainCamera.CameraEulerRadians.y = 0f;
		// Physics Type is shifted down by one and floored at 0. The default 3 gives surface 2, and
		// a Type of 0 or 1 both give 0.
		Court surface = (Court)Mathf.Max(0, CourtSettings.GetInt("Physics", "Type", 3, true) - 1);
		if (!IsDemoPlayback)
		{
			Ball2.LoadSettings(CourtSettings, false);
			CourtZone03 = new Fixed(CourtSettings.GetString("Physics", "SurfaceSpeed", "0"));
			CourtZone04 = new Fixed(CourtSettings.GetString("Physics", "HiDeceleration", "0.65"));
			if (!keepSettings)
			{
				// A zero CounterBalance becomes 50%. It is then multiplied by the court's
				// SpeedConversion clamped to 0.75..1.15, so 0.5 with a court value of 1.2 gives
				// 0.5 × 1.15 = 0.575.
				if (!Fixed.IsNonZero(CounterBalance))
				{
					CounterBalance = FixedFactory.FromPercent(50);
				}
				CounterBalance = Fixed.Multiply(CounterBalance, FixedMath.Clamp(new Fixed(CourtSettings.GetString("Physics", "SpeedConversion", "1")), FixedFactory.FromPercent(75), FixedFactory.FromPercent(115)));
			}
			// Fills 43 factors from the surface speed and converts each into a fixed-point skill
			// curve entry.
			float[] factors = new float[43];
			CGame.WorldTour.ApplyCourtFactor(factors, CourtZone03.ToFloat());
			for (int i = 0; i < 43; i++)
			{
				PlayerController.SkillCurves[i] = Fixed.FromFloat(factors[i]);
			}
			// LoadedPaths is built only while it is null and then reused by later calls. It always
			// has 5 entries, and missing ones repeat the last part: "4.5 4.5 5.25" gives 4.5, 4.5,
			// 5.25, 5.25, 5.25. An empty setting uses "5.25" for all five.
			if (LoadedPaths == null)
			{
				string slidingSpeeds = ConfigStore.Config.GetString("Game", "SlidingSpeed", "4.5 4.5 5.25");
				if (string.IsNullOrEmpty(slidingSpeeds))
				{
					slidingSpeeds = "5.25";
				}
				string[] parts = ConfigStore.Split(slidingSpeeds, ' ');
				LoadedPaths = new string[5];
				for (int i = 0; i < LoadedPaths.Length; i++)
				{
					LoadedPaths[i] = parts[Mathf.Min(parts.Length - 1, i)];
				}
			}
			// The court's own SlidingSpeed wins. Otherwise the LoadedPaths entry for this surface
			// is used, with the index capped at 4, and the result is scaled by SlidingSpeedX.
			CourtZone19 = Fixed.Multiply(
				new Fixed(CourtSettings.GetString("Physics", "SlidingSpeed", LoadedPaths[Mathf.Min(LoadedPaths.Length - 1, (int)surface)])),
				new Fixed(ConfigStore.Config.GetString("Game", "SlidingSpeedX", "1")));
		}
		else
		{
			// Playback still loads the ball settings, passing true instead of false.
			Ball2.LoadSettings(CourtSettings, true);
		}

		string globalSound = CourtSettings.GetString("Sound", "Global", (string)null);
		BackgroundName = CourtSettings.GetString("Sound", "Hit", globalSound);
		Label = CourtSettings.GetString("Sound", "Serve", globalSound);
		CourtName = CourtSettings.GetString("Sound", "Bounce", globalSound);
		FileName = CourtSettings.GetString("Sound", "Skid", globalSound);
		// The index is capped at the last SurfaceNames entry, so an unknown surface reuses the
		// last name.
		string surfaceName = SurfaceNames[Mathf.Min(SurfaceNames.Length - 1, (int)surface)];
		if (CourtName == null)
		{
			CourtName = "Bounce_" + surfaceName;
		}
		if (FileName == null)
		{
			FileName = "Skid_" + surfaceName;
		}
		else if (FileName.ToLowerInvariant() == "<none>")
		{
			FileName = null;
		}

		// Maps a surface speed of -1..1 onto 0..4. The whole part goes to PrevRound, offset by 37,
		// and the remainder stays in CourtZone09; a remainder under 0.20 in size snaps to zero.
		// For example, 0.3 gives 2.6, then 2.6 + 0.49 gives 3, leaving -0.4 and PrevRound 40. A
		// speed of 0 gives 2, remainder 0 and PrevRound 39.
		CourtZone09 = Fixed.MultiplyInt(Fixed.DivideInt(Fixed.AddInt(CourtZone03, 1), 2), 4);
		PrevRound = Mathf.Clamp(Fixed.ToInt(Fixed.Add(CourtZone09, FixedFactory.FromPercent(49))), 0, 4);
		CourtZone09 = Fixed.SubtractInt(CourtZone09, PrevRound);
		PrevRound += 37;
		if (Fixed.LessThan(FixedMath.Abs(CourtZone09), FixedFactory.FromPercent(20)))
		{
			CourtZone09 = Fixed.FromInt(0);
		}
		ModeName = string.Empty;
		IsReady = ConfigStore.Config.GetBool("Game", "SwapChairUmpire", true);
		if (!IsDemoPlayback)
		{
			if (!IsNetworkMatch)
			{
				// Local matches read the tie-break points from config, keep only the persistent
				// flag bits and add FastRun when enabled.
				Aces = ConfigStore.Config.GetInt("Game", "NbTieBreakPoint", 7, true);
				Rank = ConfigStore.Config.GetInt("Game", "NbMasterTbPoint", CloseRange, true);
				Ball &= global::CourtFlags.PersistentMask;
				if (ConfigStore.Config.GetBool("Game", "FastRun", false))
				{
					Ball |= global::CourtFlags.FastRun;
				}
			}
			else
			{
				// Network matches use constant tie-break and sweet-spot values, which override
				// whatever LoadMatchRules read.
				Aces = 7;
				Rank = CloseRange;
				Ball = global::CourtFlags.None;
				PlayerController.SweetSpotMin = FixedFactory.FromPercent(DefaultAlpha);
				PlayerController.SweetSpotMax = FixedFactory.FromPercent(5);
				PlayerController.SweetSpotBonus = FixedFactory.FromPercent(125);
				PlayerController.VolleyBallDiff = FixedFactory.FromPercent(100);
				PlayerController.StressLowering = Fixed.FromInt(1);
				PlayerController.SurfaceLowering = Fixed.FromInt(1);
			}
			CourtZone15 = new Fixed(ConfigStore.Config.GetString("MtRun", "Acceleration", "1.75"));
			CourtZone16 = new Fixed(ConfigStore.Config.GetString("MtRun", "MaxSpeed", "2"));
			CourtZone17 = new Fixed(ConfigStore.Config.GetString("MtRun", "AiAcceleration", "1"));
			CourtZone18 = new Fixed(ConfigStore.Config.GetString("MtRun", "AiMaxSpeed", "1"));
			if (IsSoundOn)
			{
				// The crowd scale follows the tour's Margin, capped at 0.99. Outside the tour it
				// is 0.3 plus 0.3 × RandomFloat.
				Stadium.ExtraScale = Mathf.Min(0.99f, CGame.WorldTour.Margin);
			}
			else
			{
				Stadium.ExtraScale = 0.3f + TournamentScheduler.RandomFloat() * 0.3f;
			}
		}
		// A nonzero Handicap makes CallIndex 1, and StartRally later receives it as a flag.
		CallIndex = Handicap != 0 ? 1 : 0;
		Crowd = BallState.Waiting;
		CurrentServeKind = ServeKind.First;
		if (!IsDemoPlayback)
		{
			// Bit 3 of a random value from 0 to 15 picks side 0 or 1, and LastHitPlayer is always
			// the other side.
			LastBounceSide = (CGameTe.RandomInt(16) & 8) != 0 ? 0 : 1;
			LastHitPlayer = LastBounceSide ^ 1;
		}

		ActiveSideCount = 0;
		CurrentPlayer = 0;
		FaultCounts[1] = 0;
		FaultCounts[0] = 0;
		VolleyRunCount = 0;
		ClearStatRows(PlayerSlots);
		ArrayUtil.ClearJagged<int>(PointHistory);
		// Game history uses -1 to mark slots with no entry, unlike the zero-cleared arrays around
		// it.
		ArrayUtil.Fill<int>(GameHistory, -1);
		ArrayUtil.Clear<int>(SetTimes);
		ArrayUtil.Clear<int>(TimeBonus);
		FaultCount = -1;
		SeedTick = 0;
		HitCount = 0;
		DeuceCount = 0;
		HistoryDepth = 0;
		ClearStatRows(CourtZones);
		foreach (CourtBehaviour stats in LeftZones)
		{
			stats.ClearStats();
		}
		foreach (CourtBehaviour stats in BaseStats)
		{
			stats.ClearStats();
		}
		ReturnBlock[1] = 0;
		ReturnBlock[0] = 0;
		ResetPlayerBounds(false);
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			player.Peak = player.PeakHold = Fixed.FromInt(0);
			// Physics becomes -1 for even slots and +1 for odd slots. It is later the sign of each
			// player's Y position, so the two sides start at opposite ends.
			player.Physics.Set((i & 1) == 0 ? -1 : 1);
			player.Reset(true);
			player.Actor.Reset();
			player.Profile.Dist[0] = 0;
			player.Profile.Ace[0] = 0;
			for (int k = 0; k < 7; k++)
			{
				player.Profile.Stats[k][0] = 0;
				player.Profile.Stats[k][2] = 0;
				player.Profile.Stats[k][4] = 0;
			}
			// Boost and DefenseStat are snapshotted here, before the network and AI scaling
			// further down changes them.
			player.SavedBoost = player.Boost;
			player.SavedDefense = player.DefenseStat;
			player.SpeedEntry.SetValue(2.0);
		}
		Effects.Set(1);
		Ball2.ShotSpeed.x = Ball2.ShotSpeed.y = Ball2.ShotSpeed.z = Fixed.FromInt(0);
		UpdateScoreboard(null);
		LeftTeam = HitResult.None;
		GamesPlayed = 1;
		ShadowTrail = AnnouncementType.None;
		RallyFrames = 0;
		BounceCount = 0;
		ExtraSeconds = 0;
		NextPointTime = 0;

		// The phase stays Starting unless a saved match loads and supplies its own.
		MatchPhase phase = MatchPhase.Starting;
		// A tour match resumes only when the WT_Sav InMatch flag is set and the section is
		// WorldTour, compared without regard to case. A training match resumes when a local
		// Handicap-1 game finds TcMatch set to -2.
		bool resumeTourMatch = ConfigStore.Config.GetBool("WT_Sav", "InMatch", false) && section.Equals("WorldTour", System.StringComparison.OrdinalIgnoreCase);
		bool resumeTraining = !IsNetworkMatch && !IsDemoPlayback && Handicap == 1 && ConfigStore.Config.GetInt("Intern", "TcMatch", -1, false) == -2;
		if (!IsDemoPlayback)
		{
			// Outside playback IsArmed is cleared here, so only a demo playback can take the
			// LoadMatch branch below.
			IsArmed = false;
		}
		if (!resumeTourMatch)
		{
			// The stadium seed is zeroed unless a tour match is resuming.
			Stadium.RandomSeed = 0u;
		}
		if (IsArmed || resumeTourMatch || resumeTraining)
		{
			// FadeFrames is saved before the file loads and restored after them, so the set count
			// chosen here wins over any value a loaded match file brings.
			int setCount = FadeFrames;
			if (IsArmed)
			{
				CGame.WorldTour.LoadMatch(GameSettings.m_pDemoFile, GameSettings.m_DemoName, false);
				IsArmed = false;
				IsEnabled = IsFirstFrame = true;
			}
			else
			{
				if (resumeTraining)
				{
					IsEnabled = CGame.WorldTour.LoadMatchFile("TrainingClub", false);
				}
				else
				{
					// The InMatch flag is cleared before loading, so a later call will not try to
					// resume again even if this load fails.
					ConfigStore.Config.SetNumber("WT_Sav", "InMatch", 0.0);
					IsEnabled = CGame.WorldTour.LoadMatchFile("LastLoaded.match", true);
				}
				FadeFrames = setCount;
			}
			if (IsEnabled)
			{
				// Adds both sides' entries from PointHistory rows 0 through CurrentPlayer to
				// GamesPlayed. For example, with CurrentPlayer 1 and rows [6,4] and [3,2],
				// GamesPlayed becomes 1 + 15 = 16.
				for (int i = 0; i < Mathf.Min(CurrentPlayer + 1, PointHistory.Length); i++)
				{
					for (int k = 0; k < 2; k++)
					{
						GamesPlayed += PointHistory[i][k];
					}
				}
				PrepareAnnouncement(FaultCounts[0] == 0 && FaultCounts[1] == 0);
				phase = Phase;
				// A restored player with a zero ServeTempo trips the assertion and then gets
				// DefaultServeTempo.
				for (int i = 0; i < 4; i++)
				{
					PlayerController player = Players[i];
					CAssert.Check(Fixed.IsNonZero(player.ServeTempo), "");
					if (!Fixed.IsNonZero(player.ServeTempo))
					{
						player.ServeTempo = PlayerController.DefaultServeTempo;
					}
				}
			}
		}
		else
		{
			IsEnabled = false;
		}
		if (!IsEnabled)
		{
			BallTrail = AnnouncementType.None;
		}

		int humanIndex = -1;
		ExpectedSlot = ConfigStore.Config.GetInt("Record", "ForcePreview", -1, true);
		GameSettings.m_NbPlayer = 2;
		// A Flags value of exactly 4 is widened to 7, which turns on both doubles bits. Bit 0
		// makes side 0 doubles with slot 2 active, and bit 1 does the same for side 1 with slot 3.
		// An unset bit removes that slot.
		if (Flags == 4)
		{
			Flags |= 3;
		}
		if ((Flags & 1) != 0)
		{
			FlagsPerPlayer[0] = true;
			GameSettings.m_NbPlayer = 4;
		}
		else
		{
			Players[2].Profile.Soul = PlayerRole.None;
			FlagsPerPlayer[0] = false;
		}
		if ((Flags & 2) != 0)
		{
			FlagsPerPlayer[1] = true;
			GameSettings.m_NbPlayer = 4;
		}
		else
		{
			Players[3].Profile.Soul = PlayerRole.None;
			FlagsPerPlayer[1] = false;
		}
		if (!IsDemoPlayback)
		{
			for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
			{
				PlayerController player = Players[i];
				if (player.Profile.Soul != PlayerRole.None)
				{
					player.RefreshRivalState();
				}
			}
		}

		// Names are rebuilt unless a demo is playing back with names already present, and trial
		// mode skips both sides. A singles side uses the display name, with initials cut to 5
		// characters. A doubles side joins both names with " / " and uses BuildTeamInitials.
		if (!IsDemoPlayback || PlayerNames[0] == null)
		{
			for (int side = 0; side < 2; side++)
			{
				if (IsTrialMode)
				{
					continue;
				}
				if (!FlagsPerPlayer[side])
				{
					PlayerNames[side] = PlayerInitials[side] = Players[side].Bank.DisplayName;
					if (PlayerInitials[side].Length > 5)
					{
						PlayerInitials[side] = PlayerInitials[side].Substring(0, 5);
					}
				}
				else
				{
					PlayerNames[side] = Players[side].Bank.DisplayName + " / " + Players[side + 2].Bank.DisplayName;
					PlayerInitials[side] = BuildTeamInitials(side);
				}
			}
		}
		for (int side = 0; side < 2; side++)
		{
			// Side 0 writes Team1 and Team1s, and side 1 writes Team2 and Team2s.
			ConfigStore.Config.SetString("Intern", side != 0 ? "Team2" : "Team1", PlayerNames[side]);
			ConfigStore.Config.SetString("Intern", side != 0 ? "Team2s" : "Team1s", PlayerInitials[side]);
		}

		// NoPauseInCPUvsCPU works in three ways: 0 always sets IsInitialized; 1 sets it only when
		// one of the four slots is human; any other value leaves it false. When it is false
		// outside playback, ServeThreshold becomes -1.
		int pauseRule = ConfigStore.Config.GetInt("Game", "NoPauseInCPUvsCPU", 1, true);
		if (pauseRule != 0)
		{
			IsInitialized = false;
			if (pauseRule == 1)
			{
				for (int i = 0; i < 4; i++)
				{
					if (Players[i].Profile.Soul == PlayerRole.Human)
					{
						IsInitialized = true;
					}
				}
			}
			if (!IsDemoPlayback && !IsInitialized)
			{
				PlayerController.ServeThreshold = Fixed.FromInt(-1);
			}
		}
		else
		{
			IsInitialized = true;
		}
		// The app keeps running in the background for network matches and whenever IsInitialized
		// is false.
		Application.runInBackground = !IsInitialized || IsNetworkMatch;

		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			player.SettingsSection.emh("Soul", (double)(byte)player.Profile.Soul, ConfigStore.Config);
			if (player.Profile.Soul == PlayerRole.None)
			{
				if (player.Instance != null)
				{
					player.Instance.SetActive(false);
				}
				continue;
			}
			if (player.Profile.Soul == PlayerRole.Human)
			{
				// Humans store their input index from PlayerInputMap when that map exists, and
				// their slot index otherwise.
				player.SettingsSection.emh("InputIndex", CGameTe.PlayerInputMap != null ? CGameTe.PlayerInputMap[i] : i, ConfigStore.Config);
			}
			player.RecomputeSimulation();
			player.UpdateCoachingDisplay();
			// Y is ±1220 by side. X is DefaultAlpha × Physics for a doubles side and 0 otherwise,
			// negated for slots 2 and 3. So doubles partners on side 0 start at -DefaultAlpha and
			// +DefaultAlpha.
			player.Anchor.y = player.PosY = Fixed.FromInt(1220 * player.Physics);
			player.PosD = Fixed.FromInt(0);
			player.PosX = Fixed.FromInt(FlagsPerPlayer[i & 1] ? DefaultAlpha * player.Physics : 0);
			if ((i & 2) != 0)
			{
				player.PosX = Fixed.Negate(player.PosX);
			}
			player.Anchor.x = player.PosX;
			player.SavedBoost = player.Boost;
			player.SavedDefense = player.DefenseStat;
			if (IsNetworkMatch)
			{
				// Network boost and defense come from the factor tables indexed by Map. A human's
				// level is capped at SpeedIndex + 1, so a Preview of 0 allows at most level 1.
				player.Boost = ForehandFactors[(int)Map];
				player.DefenseStat = BackhandFactors[(int)Map];
				player.Profile.Tiredness = IsBallInPlay;
				if (player.Profile.Soul == PlayerRole.Human)
				{
					if (!IsDemoPlayback)
					{
						player.Profile.Level = (sbyte)Mathf.Min(SpeedIndex + 1, (int)player.Profile.Level);
					}
					if (Mode3 != 0)
					{
						player.Profile.AutoPos = AutoPosition.Full;
					}
				}
			}
			else if (humanIndex == -1 && player.Profile.Soul == PlayerRole.Human && Fixed.NotEqualsInt(player.Boost, 1))
			{
				humanIndex = i;
			}
			// During playback a ForcePreview other than -1 overrides each human's level.
			if (IsDemoPlayback && ExpectedSlot != -1 && player.Profile.Soul == PlayerRole.Human)
			{
				player.Profile.Level = (sbyte)ExpectedSlot;
			}
			player.UpdateLevelPhase();
			if (!IsDemoPlayback && player.Profile.Soul == PlayerRole.Computer)
			{
				// Computer players are scaled after UpdateLevelPhase, and only outside playback.
				player.Boost = Fixed.Multiply(player.Boost, PlayerController.AiBoostScale);
				player.DefenseStat = Fixed.Multiply(player.DefenseStat, PlayerController.AiDefenseScale);
			}
		}
		if (!IsDemoPlayback && humanIndex != -1 && !IsSoundOn)
		{
			SyncPlayerPositions(humanIndex);
		}
		// Phase returns to Setup here; a resumed phase survives only in the local phase variable.
		Phase = MatchPhase.Setup;
		IsOnline = IsNetworkMatch || IsNetHit;
		if (IsSoundOn && !IsDemoPlayback)
		{
			ApplyTourCoaching();
		}

		// The four 3D objects are created once, while CourtMarker is null, and later calls reuse
		// them.
		if (CourtMarker == null)
		{
			CourtMarker = new CObject3D("DangerZone", CObject3D.MaterialMode.Instance, false);
			LeftMarker = new CObject3D("BallTrace", CObject3D.MaterialMode.Shared, false);
			Banner = new CObject3D("BallPreview", CObject3D.MaterialMode.Shared, false);
			Banner.SetActive(false);
			BallObject = new CObject3D("BallShadow", CObject3D.MaterialMode.Shared, false);
			BallObject.SetActive(false);
		}
		RefreshDangerTexture();
		Stadium.ChangeMode(CGameTe.GetTrialStadium(), true);
		ResetPlayers();
		// Online play uses MatchState2's frame delay, and that delay also turns camera smoothing
		// off when it is nonzero.
		LobCount = IsOnline ? MatchState2.FrameDelay : 0;
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != PlayerRole.None)
			{
				player.RecalculateSkills(false, false);
			}
		}
		ReportScore();
		// CourtZone04 is floored at CloseRange percent before the first rally starts.
		CourtZone04 = FixedMath.Max(FixedFactory.FromPercent(CloseRange), CourtZone04);
		StartRally(CallIndex != 0, true);
		WriteStatistics(false);
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != PlayerRole.None)
			{
				player.UpdateViewAngle(-1, false);
				// A zero-time animator update, then recording and shifting the pose, puts each
				// active player in a settled first pose.
				player.Animator.Update(0f);
				player.RecordPose();
				player.ShiftPoses();
			}
		}
		PublishMatchStatus();
		OptionsMenu = null;
		// A GameSettings.m_Menu value of -2 skips opening the HUD menus.
		if ((int)GameSettings.m_Menu != -2)
		{
			OpenMatchMenus(tournament);
		}

		CGameTe.ResetAimingView();
		AimController.Aiming = AimMode.Off;
		AimController.Index = 0;
		LeftPlayerId = -1;
		Result = global::CourtFlags.None;
		Seed = 0;
		BaseX = 0;
		CourtZone13 = CourtZone11 = Fixed.FromInt(0);
		MatchState2.ResyncCount = 0;
		CanStrike = false;
		CourtZone12 = Fixed.FromInt(0);
		ElapsedSeconds = 0f;
		ZoomLevel = TournamentScheduler.RandomFloat();
		ActivePlayerIndex = -1;
		IsHintShown = false;
		PlayerController.ActiveBody.Speed = PlayerController.PlayerRight.Speed = Fixed.FromInt(0);
		CGameTe.StrikeCountEntry.SetValue(0.0);
		ConfigStore.Config.SetNumber("StatTeam1Set5", "Score", 0.0);
		ConfigStore.Config.SetNumber("StatTeam2Set5", "Score", 0.0);
		GameSettings.m_Random.Restart();
		// A resumed match that was already over is finished at once. Side 0 wins only with a
		// strictly larger ReturnBlock, so a tie goes to side 1. The second argument is true when
		// FaultCount is not -1.
		if (phase == MatchPhase.MatchOver || phase == MatchPhase.MatchAbandoned)
		{
			FinishMatch(ReturnBlock[0] > ReturnBlock[1] ? 0 : 1, FaultCount != -1);
			BallHeight = -1f;
		}
		DirectionSign = 1f;
		CGameTe.MainCamera.Update(1f, true);
		// Visibility is applied when the LOD setting is below 5 or the stadium is not in
		// Exhibition mode.
		if (CGameTe.LodEntry.GetInt() < 5 || Stadium.Mode4 != MatchType.Exhibition)
		{
			ApplyVisibility(NoneCode, false);
		}
		if ((int)CGameTe.ShadowQuality < 4)
		{
			ApplyShadowQuality(-1);
		}
		IsDemoMode = false;
		IsCameraSmoothed = !IsNetworkMatch || LobCount == 0;
		Commentary.ResetCooldowns();
	}

	private void LoadMatchRules(string section)
	{
		// Network matches read PlayerCfg from NW_Intern; local matches read it from the given
		// section.
		Flags = ConfigStore.Config.GetInt(IsNetworkMatch ? "NW_Intern" : section, "PlayerCfg", 0, true);
		DoubleFaults = ConfigStore.Config.GetInt(section, "GamesPerSet", 6, true);
		Scoreboard = (Difficulty2)(byte)ConfigStore.Config.GetInt(section, "TieInLastSet", 0, true);
		Map = (ArcadeMode)ConfigStore.Config.GetInt("Network", "Arcade", 0, true);
		SpeedIndex = ConfigStore.Config.GetInt("Network", "Preview", 0, true);
		IsBallInPlay = ConfigStore.Config.GetBool("Network", "Tiredness", false);
		// A local trial copy outside the tour plays one set; otherwise NbSet from the section is
		// used, defaulting to 1.
		if (GameSettings.m_Trial && !IsNetworkMatch && !IsSoundOn)
		{
			FadeFrames = 1;
		}
		else
		{
			FadeFrames = ConfigStore.Config.GetInt(section, "NbSet", 1, true);
		}
		// Each sweet-spot value is clamped between a small positive floor and 100, so a config
		// value of 250 becomes 100.
		PlayerController.SweetSpotMin = FixedMath.Clamp(new Fixed(ConfigStore.Config.GetString("Game", "SweetSpotRadius", "2.5")), FixedFactory.OneHundredth, FixedFactory.FromPercent(10000));
		PlayerController.SweetSpotMax = FixedMath.Clamp(new Fixed(ConfigStore.Config.GetString("Game", "SweetSpotScale", "0.05")), FixedFactory.FromPerMille(1), FixedFactory.FromPercent(10000));
		PlayerController.SweetSpotBonus = FixedMath.Clamp(new Fixed(ConfigStore.Config.GetString("Game", "L33tSweetScale", "1.25")), FixedFactory.OneHundredth, FixedFactory.FromPercent(10000));
		PlayerController.VolleyBallDiff = FixedMath.Clamp(new Fixed(ConfigStore.Config.GetString("Game", "BallDiffVolley", "1")), FixedFactory.OneHundredth, FixedFactory.FromPercent(10000));
		PlayerController.StressLowering = new Fixed(ConfigStore.Config.GetString("WT_ScoreSimu", "StressLowering", "1"));
		PlayerController.SurfaceLowering = new Fixed(ConfigStore.Config.GetString("WT_ScoreSimu", "SurfaceLowering", "0.2"));
	}

	private static void ClearStatRows(CourtBehaviour[][] rows)
	{
		foreach (CourtBehaviour[] row in rows)
		{
			foreach (CourtBehaviour stats in row)
			{
				stats.ClearStats();
			}
		}
	}

	/// <summary>
	/// Rebalances every player's skills so the counted skills reach a fixed target: 80 each, or
	/// ComputeCurve(80) for curved ones. Too high a total is cut in proportion to each skill's
	/// value, and too low a total is raised in proportion to each skill's remaining headroom. The
	/// results are then rescaled to a floor plus a fraction, some skills are fixed or mirrored,
	/// talents are normalized, and BaseAttributes receives the result.
	/// </summary>
	private void NormalizeTrainingSkills()
	{
		Fixed skillCap = Fixed.FromInt(100);
		Fixed averageTarget = Fixed.FromInt(80);
		for (int i = 0; i < Players.Length; i++)
		{
			PlayerController player = Players[i];
			Fixed[] skills = player.Attributes;
			do
			{
				Fixed total = FixedFactory.Zero;
				Fixed target = FixedFactory.Zero;
				Fixed headroom = FixedFactory.Zero;
				Fixed curvedTarget = ComputeCurve(averageTarget);
				Fixed curvedCap = ComputeCurve(Fixed.FromInt(100));
				Fixed keyValue = FixedFactory.Zero;
				Fixed keyLimit = FixedFactory.Zero;
				// Skill 6 is capped at 100 first. When it was capped it takes no share of the
				// change, and its value is removed from the total or its headroom from the pool.
				bool keyCapped = Fixed.GreaterThan(skills[6], skillCap);
				if (keyCapped)
				{
					skills[6] = skillCap;
				}
				for (int k = 0; k < 42; k++)
				{
					if (CPlayerBnk.SkillCategories[k] <= 0)
					{
						continue;
					}
					Fixed value = skills[k];
					Fixed limit;
					if (CPlayerBnk.SkillCategories[k] == 2)
					{
						value = ComputeCurve(value);
						target = Fixed.Add(target, curvedTarget);
						limit = curvedCap;
					}
					else
					{
						target = Fixed.Add(target, averageTarget);
						limit = Fixed.FromInt(100);
					}
					if (k == 6)
					{
						keyValue = value;
						keyLimit = limit;
					}
					total = Fixed.Add(total, value);
					headroom = Fixed.Add(headroom, Fixed.Subtract(limit, value));
				}
				// Inside the do-while, continue jumps straight to the loop condition, leaving the
				// skills untouched when the total already equals the target.
				if (!Fixed.NotEqual(target, total))
				{
					continue;
				}
				Fixed gap = FixedMath.Abs(Fixed.Subtract(total, target));
				bool lower = Fixed.LessThan(target, total);
				if (lower)
				{
					if (keyCapped)
					{
						total = Fixed.Subtract(total, keyValue);
					}
				}
				else if (keyCapped)
				{
					headroom = Fixed.Subtract(headroom, Fixed.Subtract(keyLimit, keyValue));
				}
				for (int k = 0; k < 42; k++)
				{
					if (CPlayerBnk.SkillCategories[k] <= 0 || (k == 6 && keyCapped))
					{
						continue;
					}
					bool curved = CPlayerBnk.SkillCategories[k] == 2;
					Fixed raw = skills[k];
					Fixed value = curved ? ComputeCurve(raw) : raw;
					Fixed limit = curved ? curvedCap : Fixed.FromInt(100);
					if (lower)
					{
						// Cuts are proportional to value. Skills of 100 and 80 against a target of
						// 160 have a gap of 20, so the cuts are 11.1 and 8.9, leaving 88.9 and
						// 71.1.
						Fixed cut = Fixed.Divide(Fixed.Multiply(gap, value), total);
						if (curved)
						{
							// Curved skills lose the cut through up to three ShotThresholds
							// segments. Each segment above its threshold absorbs (raw − threshold)
							// × slope curved units, and whatever is left carries into the next
							// segment.
							for (int step = 0; step < 3; step++)
							{
								int threshold = ShotThresholds[step][0];
								int slope = ShotThresholds[step][1];
								if (!Fixed.GreaterThanInt(raw, threshold))
								{
									continue;
								}
								Fixed span = Fixed.MultiplyInt(Fixed.SubtractInt(raw, threshold), slope);
								if (Fixed.LessThan(cut, span))
								{
									raw = Fixed.Subtract(raw, Fixed.DivideInt(cut, slope));
									break;
								}
								cut = Fixed.Subtract(cut, span);
								raw = Fixed.FromInt(threshold);
							}
						}
						else
						{
							raw = Fixed.Subtract(raw, cut);
						}
					}
					else
					{
						// Raises are proportional to headroom. Skills of 60 and 80 have headroom
						// 40 and 20; with a gap of 20 they gain 13.3 and 6.7, reaching 73.3 and
						// 86.7.
						Fixed boost = Fixed.Divide(Fixed.Multiply(gap, Fixed.Subtract(limit, value)), headroom);
						if (curved)
						{
							for (int step = 0; step < 3; step++)
							{
								bool lastStep = step >= 2;
								if (!lastStep && !Fixed.LessOrEqualInt(raw, ShotThresholds[1 - step][0]))
								{
									continue;
								}
								// Curved skills gain boost divided by the segment's slope. When
								// this passes the segment threshold, the excess is converted back
								// into curved units and carried into the next segment.
								raw = Fixed.Add(raw, Fixed.DivideInt(boost, ShotThresholds[2 - step][1]));
								if (lastStep || Fixed.LessOrEqualInt(raw, ShotThresholds[1 - step][0]))
								{
									break;
								}
								boost = Fixed.MultiplyInt(Fixed.SubtractInt(raw, ShotThresholds[1 - step][0]), ShotThresholds[2 - step][1]);
								raw = Fixed.FromInt(ShotThresholds[1 - step][0]);
							}
						}
						else
						{
							raw = Fixed.Add(raw, boost);
						}
					}
					skills[k] = raw;
				}
				total = Fixed.FromInt(0);
				for (int k = 0; k < 42; k++)
				{
					if (CPlayerBnk.SkillCategories[k] > 0)
					{
						Fixed value = skills[k];
						if (CPlayerBnk.SkillCategories[k] == 2)
						{
							value = ComputeCurve(value);
						}
						total = Fixed.Add(total, value);
					}
				}
				// After redistribution the recomputed total must lie within 1 of the target.
				CAssert.Check(Fixed.LessOrEqualInt(FixedMath.Abs(Fixed.Subtract(target, total)), 1), "");
			}
			while (Fixed.GreaterThan(skills[6], Fixed.Add(skillCap, FixedFactory.FromPercent(CloseRange))));

			for (int k = 0; k < 42; k++)
			{
				// The rescale covers counted skills plus skill 9 and skills 27..34, even when
				// those are not counted.
				if (CPlayerBnk.SkillCategories[k] <= 0 && k != 9 && (k < 27 || k > 34))
				{
					continue;
				}
				bool balanced = Mode3 == GameMode.Balanced;
				// Balanced mode maps a skill s to 30 + 0.6s, so 80 becomes 78. Other modes use
				// floor + 0.5s, with the floor depending on the skill kind, so 80 with the default
				// floor of 25 becomes 65.
				Fixed scaled = Fixed.Multiply(Fixed.IntTimes(balanced ? 60 : 50, skills[k]), FixedFactory.OneHundredth);
				int floor;
				if (balanced)
				{
					floor = 30;
				}
				else
				{
					switch ((SkillKind)k)
					{
						case SkillKind.ServePower:
						case SkillKind.ServeAccuracy:
						case SkillKind.ServeSpin:
						case SkillKind.VolleyPower:
						case SkillKind.VolleyAccuracy:
						case SkillKind.VolleySpin:
							floor = 20;
							break;
						case SkillKind.Speed:
						case SkillKind.Acceleration:
						case SkillKind.Stamina:
							floor = BaseDelay;
							break;
						default:
							floor = 25;
							break;
					}
				}
				skills[k] = Fixed.IntPlus(floor, scaled);
			}
			if (IsNetworkMatch)
			{
				for (int k = 37; k <= 41; k++)
				{
					skills[k] = Fixed.FromInt(100);
				}
			}
			// Skills 24 and 25 are always set to 100, and network matches also set 37..41 to 100.
			skills[25] = skills[24] = Fixed.FromInt(100);
			if (player.Profile.Soul == PlayerRole.Human)
			{
				// Humans get skills 9 and 11 set to the mean of skills 1 and 4, and several other
				// skills copied from fixed source skills.
				Fixed mean = Fixed.DivideInt(Fixed.Add(skills[1], skills[4]), 2);
				skills[9] = mean;
				skills[11] = mean;
				skills[22] = skills[21];
				skills[23] = skills[20];
				skills[27] = skills[19];
				skills[29] = skills[28];
				skills[30] = skills[20];
				skills[FrameMask] = skills[28];
				skills[BitsPerRow] = skills[20];
				skills[33] = skills[28];
				skills[34] = skills[20];
				skills[36] = skills[17];
			}
			NormalizeTalents(player);
			for (int k = 0; k < 42; k++)
			{
				player.BaseAttributes[k] = skills[k];
			}
		}
	}

	/// <summary>
	/// Zeroes the forbidden talents. Each secondary talent is then rounded to whole levels using
	/// its FacialBlendshapeIds entry as a weight, until two levels in total are reached, and every
	/// talent after that is zeroed. If the list runs out below two, talents that are zero and have
	/// weight 1 are set to 100 until the total reaches two.
	/// </summary>
	private static void NormalizeTalents(PlayerController player)
	{
		Fixed[] talents = player.Modifiers;
		for (int k = 0; k < TournamentScheduler.ForbiddenTalents.Length; k++)
		{
			talents[(int)TournamentScheduler.ForbiddenTalents[k]] = Fixed.FromInt(0);
		}
		int talentCount = 0;
		int next = 0;
		for (; next < TournamentScheduler.SecondaryTalents.Length; next++)
		{
			int index = (int)TournamentScheduler.SecondaryTalents[next];
			int weight = TournamentScheduler.FacialBlendshapeIds[index];
			// Level is talent × weight / 100, rounded by adding 0.5 and truncating. A talent of 30
			// with weight 2 gives 1.1, so level 1, and is stored back as 50.
			int level = Fixed.Add(Fixed.Multiply(Fixed.MultiplyInt(talents[index], weight), FixedFactory.OneHundredth), FixedFactory.Half).Truncate();
			talents[index] = Fixed.DivideInt(FixedFactory.FromInt(100 * level), weight);
			talentCount += level;
			if (talentCount >= 2)
			{
				// When this talent pushes the running count past 2, its stored value is lowered by
				// the excess levels. A count going from 1 to 3 removes 100/weight, leaving this
				// talent at one level.
				if (talentCount > 2)
				{
					talents[index] = Fixed.Subtract(talents[index], Fixed.DivideInt(FixedFactory.FromInt(100 * (talentCount - 2)), weight));
				}
				next++;
				break;
			}
		}
		if (next < TournamentScheduler.SecondaryTalents.Length)
		{
			for (; next < TournamentScheduler.SecondaryTalents.Length; next++)
			{
				talents[(int)TournamentScheduler.SecondaryTalents[next]] = Fixed.FromInt(0);
			}
		}
		else if (talentCount < 2)
		{
			for (int k = 0; k < TournamentScheduler.SecondaryTalents.Length; k++)
			{
				int index = (int)TournamentScheduler.SecondaryTalents[k];
				if (Fixed.EqualsInt(talents[index], 0) && TournamentScheduler.FacialBlendshapeIds[index] == 1)
				{
					talents[index] = Fixed.FromInt(100);
					talentCount++;
					if (talentCount >= 2)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds initials such as "Bbb/Ddd" from the last word of each partner's Name, up to 3
	/// characters, for slots side and side + 2. The display name is used instead when fewer than
	/// two characters follow the last inner space. A name without spaces contributes its first
	/// three characters.
	/// </summary>
	private string BuildTeamInitials(int side)
	{
		string initials = string.Empty;
		for (int member = 0; member < 2; member++)
		{
			string name = Players[side + member * 2].Bank.Name;
			int space = LastInnerSpace(name);
			if (name.Length - space < 3)
			{
				name = Players[side + member * 2].Bank.DisplayName;
				space = LastInnerSpace(name);
			}
			initials += name.Substring(space + 1, Mathf.Min(name.Length - (space + 1), 3));
			if (member == 0)
			{
				initials += "/";
			}
		}
		return initials;
	}

	/// <summary>
	/// Returns the index of the last space before the final character, or -1 when there is none. A
	/// trailing space is ignored, so "A B " returns 1.
	/// </summary>
	private static int LastInnerSpace(string name)
	{
		int space = -1;
		for (int k = 0; k < name.Length - 1; k++)
		{
			if (name[k] == ' ')
			{
				space = k;
			}
		}
		return space;
	}

	/// <summary>
	/// Derives a rank and style rating for each side and gives qualifying computer tour players a
	/// confidence bonus against much weaker opponents. Slots 0 and 1 set their side's values, and
	/// slots 2 and 3 are averaged into them afterwards. This relies on the ascending loop order,
	/// and the rank average uses integer division.
	/// </summary>
	private void ApplyTourCoaching()
	{
		int[] teamRank = new int[2];
		Fixed[] teamRating = new Fixed[] { Fixed.FromInt(0), Fixed.FromInt(0) };
		for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul == PlayerRole.None)
			{
				continue;
			}
			player.UpdateCourtFactors();
			if (i >= 2)
			{
				teamRank[i & 1] = (player.Bank.Rank + teamRank[i & 1]) / 2;
				teamRating[i & 1] = Fixed.DivideInt(Fixed.Add(player.StyleScore, teamRating[i & 1]), 2);
			}
			else
			{
				teamRank[i] = player.Bank.Rank;
				teamRating[i] = player.StyleScore;
			}
		}
		for (int i = 0; i < GameSettings.m_MaxPlayers; i++)
		{
			PlayerController player = Players[i];
			if (player.Profile.Soul != PlayerRole.Computer || player.Bank.TourNum == -1 || player.IsExempt)
			{
				continue;
			}
			int opponent = (i & 1) ^ 1;
			// The first tier needs the opponent's rank to exceed own rank × 3 + 100, plus a style
			// score above 130% of the opponent's rating. With own rank 10 the threshold is 130, so
			// an opponent ranked 200 qualifies. Form above 95% then gives 50, and above 85% gives
			// 75.
			if (teamRank[opponent] > player.Bank.Rank * 3 + 100 && Fixed.GreaterThan(player.StyleScore, Fixed.Multiply(teamRating[opponent], FixedFactory.FromPercent(130))))
			{
				if (Fixed.GreaterThan(player.Form, FixedFactory.FromPercent(95)))
				{
					player.SetCoachingBonus(AbilityKind.Confidence, 50);
				}
				else if (Fixed.GreaterThan(player.Form, FixedFactory.FromPercent(85)))
				{
					player.SetCoachingBonus(AbilityKind.Confidence, 75);
				}
			}
			else if (teamRank[opponent] > player.Bank.Rank * 2 + 50 && Fixed.GreaterThan(player.Form, FixedFactory.FromPercent(95)) && Fixed.GreaterThan(player.StyleScore, Fixed.Multiply(teamRating[opponent], FixedFactory.FromPercent(120))))
			{
				player.SetCoachingBonus(AbilityKind.Confidence, 75);
			}
		}
	}

	private void OpenMatchMenus(TournamentScheduler.TournamentInfo tournament)
	{
		// Each found HUD menu is briefly made current while its OnEnter runs, and the previous
		// current menu is restored afterwards.
		CMenu previousMenu = Localizer.CurrentMenu;
		MainMenu = Localizer.FindMenu("Hud");
		if (!object.ReferenceEquals(MainMenu, null))
		{
			Localizer.CurrentMenu = MainMenu;
			MainMenu.OnEnter(false);
		}
		PauseMenu = Localizer.FindMenu("HudAbove");
		if (!object.ReferenceEquals(PauseMenu, null))
		{
			Localizer.CurrentMenu = PauseMenu;
			PauseMenu.OnEnter(false);
		}
		Menu = Localizer.FindMenu("InGameAnnounce");
		// The two Intern Fx entries are created once and reused by later calls.
		if (object.ReferenceEquals(SetCountEntry, null))
		{
			SetCountEntry = GameSettings.CreateEntry("Intern", "FxNum", -2f);
			ConfigEntry = GameSettings.CreateEntry("Intern", "FxSubNum", -2f);
		}
		Localizer.CurrentMenu = previousMenu;
		if (!IsDemoPlayback || ScreenLabel == null)
		{
			// In a tour, the tournament's CustomHud is used when it is non-empty and the
			// category's otherwise; outside a tour it comes from Menu CustomHud.
			if (CGame.WorldTour.CurrentState != 0)
			{
				TournamentScheduler.CategoryInfo category = CGame.WorldTour.Categories[(int)tournament.Category];
				CGameTe.MainCourt.ScreenLabel = tournament.CustomHud.Length > 0 ? tournament.CustomHud : category.CustomHud;
			}
			else
			{
				ScreenLabel = ConfigStore.Config.GetString("Menu", "CustomHud", (string)null);
			}
		}
		// When a custom HUD menu is found and entered, it stays the current menu after this method
		// returns.
		if (ScreenLabel != null)
		{
			OptionsMenu = Localizer.FindMenu(ScreenLabel);
			if (!object.ReferenceEquals(OptionsMenu, null))
			{
				Localizer.CurrentMenu = OptionsMenu;
				OptionsMenu.OnEnter(false);
			}
		}
	}
}
