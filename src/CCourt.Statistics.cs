/*
 * Plays hit sounds, records player stat events and serve results, writes set and match statistics
 * into ConfigStore, appends an HTML match log with a two-column score table, and drives paired
 * actor animations and the shot trajectory marker. QueueEvent fills CounterBuffer with the last
 * event (player slot, stat, target, kind, extras, flag); QueueDefaultEvent, RecordServeResult and
 * UpdateTrajectoryMarker read it back later. PlayerSlots holds one entry per set in indices 0 to 4
 * and match totals in index 5. WriteStatistics rebuilds those totals, and WriteMatchLog passes
 * index 5 to WriteScoreTable, which uses WriteStatCell and AppendTableCell to emit each row.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class CCourt {

	/// <summary>
	/// Picks a speed factor, lets an open Menu replace the action and label, swaps mirrored action
	/// pairs depending on the side, then plays the result through CGameTe.PlaySound and returns
	/// what PlaySound returns.
	/// </summary>
	internal HitResult ResolveAction (HitResult action, string label = null)
	{
		float speedFactor = 1.0f;

		// Because && binds tighter than ||, this tests two separate inclusive ranges, bet..bei and
		// boq..bos. Only those actions use SpeedFactor; every other action plays at 1.0.
		if (action >= HitResult.bet && action <= HitResult.bei || action >= HitResult.boq && action <= HitResult.bos) {
			speedFactor = SpeedFactor;
		}

		if ((object) Menu != null) {
			// The menu receives the action shifted by this offset, and the chosen value is shifted
			// back. For example, action value 10 is sent as 7, and a returned 7 maps back to 10.
			int offset = -3;

			Menu.hlk.dfj(0, (int) (action + offset));
			Menu.hlk.dfk(1, label ?? "-1");

			// Both entries are set to -2 before the menu opens. If SetCountEntry still reads
			// negative afterwards, the action and label passed in are kept.
			SetCountEntry.cmh(-2);
			ConfigEntry.cmh(-2);

			Menu.OnEnter(false);

			int chosen = SetCountEntry.cme();

			if (chosen >= 0) {
				action = (HitResult) (chosen - offset);
				string chosenLabel = ConfigEntry.cmg();
				// "-1" is the same placeholder sent in for a null label, so getting it back leaves
				// the label unchanged.
				if (chosenLabel != "-1") {
					label = chosenLabel;
				}
			}
		}

		// The parity of LastBounceSide selects the rule. On even sides the Forced overlay swaps
		// three pairs (bjc/bjd, bje/bjf, bjg/bjh). On odd sides the Volley overlay swaps only
		// bja/bjb. These swaps run after the menu, so a menu choice is swapped too.
		if ((LastBounceSide & 1) == 0) {
			if ((CurrentOverlay & CourtFlags2.Forced) != 0) {
				switch (action) {
					case HitResult.bjc: action = HitResult.bjd; break;
					case HitResult.bjd: action = HitResult.bjc; break;
					case HitResult.bje: action = HitResult.bjf; break;
					case HitResult.bjf: action = HitResult.bje; break;
					case HitResult.bjg: action = HitResult.bjh; break;
					case HitResult.bjh: action = HitResult.bjg; break;
				}
			}
		} else {
			if ((CurrentOverlay & CourtFlags2.Volley) != 0) {
				switch (action) {
					case HitResult.bja: action = HitResult.bjb; break;
					case HitResult.bjb: action = HitResult.bja; break;
				}
			}
		}

		return CGameTe.PlaySound (action, 0, true, 0 , -1, speedFactor, label, -1);
	}

	/// <summary>
	/// Records a stat event. With a player, it overwrites all seven CounterBuffer entries, stamps
	/// the player's Tick with the match timer, and sets CourtZone01 from the ball's shot speed.
	/// With a null player, the buffer keeps the previous event, so count goes to that earlier
	/// player and stat.
	/// </summary>
	internal void QueueEvent (PlayerController player, int stat, PhaseKind kind, int target = -1, int count = 1, int extra1 = 0, int extra2 = 0, bool flag = false)
	{
		if (player != null) {
			CounterBuffer[0] = player.CourtSlot;
			CounterBuffer[1] = stat;
			CounterBuffer[2] = target;
			CounterBuffer[3] = (int) kind;
			CounterBuffer[4] = extra1;
			CounterBuffer[5] = extra2;
			CounterBuffer[6] = flag ? 1 : 0;
			// The current shot speed is combined with the fixed constant 36 through Fixed.ddo and
			// kept in CourtZone01.
			CourtZone01 = Fixed.ddo (Ball2.ShotSpeed.crh(), FixedFactory.dfa (36));

			player.Tick = CGameTe.MatchTimer;
		}

		// Update stats
		//
		Players[CounterBuffer[0]].Profile.Stats[CounterBuffer[1]] [0]+= count;
		// CourtZone14 is stamped on every call, even with a null player.
		CourtZone14 = CGameTe.MatchTimer;
	}

	internal void QueueDefaultEvent ()
	{
		// With no player and count -1, this takes one back from column 0 of the stat named by the
		// last buffered event.
		QueueEvent (null, 0, PhaseKind.oz, -1, -1, 0, 0, false);
	}

	/// <summary>
	/// Rebuilds match totals from the five per-set slots and exports every set. It writes serve
	/// side, times, score strings, ELO data and per-player state into ConfigStore. When
	/// updateHistory is set, it also refreshes a weighted history of per-call stat changes in
	/// CourtZones and LeftZones.
	/// </summary>
	internal void WriteStatistics (bool updateHistory = false)
	{
		PlayerSlots[5][0].ClearStats();
		PlayerSlots[5][1].ClearStats();

		for (int set = 0; set < 5; set++) {
			for (int team = 0; team < 2; team++) {
				for (int stat = 0; stat < 35; stat++) {
					// Stat 5 keeps the largest per-set value instead of a sum. All other 34 stats
					// are added up over the five sets with Fixed.ddi.
					if (stat == 5) {
						PlayerSlots[5][team].Values[stat] = FixedMath.Max(PlayerSlots[5][team].Values[stat], PlayerSlots[set][team].Values[stat]);
					} else {
						PlayerSlots[5][team].Values[stat] = Fixed.ddi(PlayerSlots[5][team].Values[stat], PlayerSlots[set][team].Values[stat]);
					}
				}
			}

			string section;

			// 0x31 plus set yields the characters '1' to '5', so sections run from StatTeam1Set1
			// to StatTeam1Set5.
			section = "StatTeam1Set" + ((char) (0x31+set)).ToString();
			PlayerSlots[set][0].ExportStats (section, PlayerSlots[set][1]);

			section = "StatTeam2Set" + ((char) (0x31+set)).ToString();
			PlayerSlots[set][1].ExportStats (section, PlayerSlots[set][0]);
		}

		// Select serve in current set
		//
		ConfigStore.Config.eni ("Intern", "CurrentSet", CurrentPlayer+1);
		// Exactly one team gets 0 and the other gets -1. Odd LastBounceSide gives team 1 -1 and
		// team 2 0; even gives the reverse.
		ConfigStore.Config.eni ("StatTeam1Set0", "Serv", (LastBounceSide&1) != 0 ? -1 : 0);
		ConfigStore.Config.eni ("StatTeam2Set0", "Serv", (LastBounceSide&1) != 0 ? 0 : -1);

		// Updt game time
		//
		if (Phase != MatchPhase.bju && Phase != MatchPhase.bjv) {
			// During phases bju and bjv this block is skipped, so stored times and bonuses keep
			// their earlier values. Otherwise the set time uses the timer measured from SeedTick,
			// and slot 5 uses the whole timer.
			SetTimes[CurrentPlayer] = Fixed.dek (Fixed.ddl (CGameTe.MatchTimer, SeedTick), DistanceScale).dcm ();
			SetTimes[5] = Fixed.dek (CGameTe.MatchTimer, DistanceScale).dcm ();

			// The set's bonus is ExtraSeconds less HitCount, while the match bonus in slot 5 is
			// ExtraSeconds itself.
			TimeBonus[CurrentPlayer] = ExtraSeconds - HitCount;
			TimeBonus[5] = ExtraSeconds;
		}

		// Totals are exported only after the set loop, so slot 5 already holds the summed values.
		PlayerSlots[5][0].ExportStats("StatTeam1Set0", PlayerSlots[5][1]);
		PlayerSlots[5][1].ExportStats("StatTeam2Set0", PlayerSlots[5][0]);

		string fullScore = string.Empty;

		// CurrentPlayer is used as the zero-based index of the current set, so only sets already
		// started are written.
		for (int set = 0; set < CurrentPlayer + 1; set++) {
			string section, text;

			section = Localizer.dlr ("StatTeam1Set" + ((char) (0x31+set)).ToString());

			// The parenthesised number comes from the first team whose GameHistory entry is not
			// -1. For example, points 7 and 6 with team 1 holding 5 give "7/6(5)".
			if (GameHistory[set][0] != -1) {
				text = string.Format ("{0:D}/{1:D}({2:D})", PointHistory[set][0], PointHistory[set][1], GameHistory[set][0]);
			} else if (GameHistory[set][1] != -1) {
				text = string.Format ("{0:D}/{1:D}({2:D})", PointHistory[set][0], PointHistory[set][1], GameHistory[set][1]);
			} else {
				text = string.Format ("{0:D}/{1:D}", PointHistory[set][0], PointHistory[set][1]);
			}

			if (set != 0) {
				fullScore += " ";
			}
			fullScore += text;

			ConfigStore.Config.enf (section, "PrScore", text);

			int seconds = SetTimes[set];
			// The time bonus is added only when SimulMatchTimeEntry reports true.
			if (CGameTe.SimulMatchTimeEntry.cmf()) {
				seconds += TimeBonus[set];
			}

			// For example, 3725 seconds is formatted as "1:02'05".
			text = string.Format ("{0:D}:{1:D2}'{2:D2}", seconds/3600, seconds/60 % 60, seconds % 60);
			ConfigStore.Config.enf (section, "PrTime", text);
			ConfigStore.Config.eni (section, "PrTimeMin", seconds/60);

			for (int team = 0; team < 2; team++) {
				ConfigStore.Config.eni (section, "Score", PointHistory[set][team]);

				// small score
				//
				if (set == CurrentPlayer && team == FaultCount) {
					// Only the current set's team whose index equals FaultCount gets the retired
					// text. A FaultCount of -1 matches neither team.
					ConfigStore.Config.enf (section, "ScoreSmall", Localizer.dlq ("EOM_Retired", true));
				} else if (GameHistory[set][team] != -1) {
					ConfigStore.Config.eni (section, "ScoreSmall", GameHistory[set][team]);
				} else {
					ConfigStore.Config.eni (section, "ScoreSmall", -1);
				}

				// After team 0 is written, section switches to the team-2 name for the same set,
				// so the second pass writes the same keys there.
				if (team == 0) {
					section = Localizer.dlr ("StatTeam2Set" + ((char) (0x31+set)).ToString());
				}
			}
		}

		// ELO level & rank
		//
		for (int team = 0; team < 2; team++) {
			string section = Localizer.dlr ("StatTeam" + ((char) (0x31+team)).ToString());
			// The XOR picks the OnlineRanking values for team 0 when ima is false and for team 1
			// when ima is true. The other team reads the NW_Intern "Other" values.
			ConfigStore.Config.eni (section, "EloLevel", team != 0 ^ MatchState2.ima ? ConfigStore.Config.enb ("OnlineRanking", "Level", 0, true) : ConfigStore.Config.enb ("NW_Intern", "OtherLevel", 0, true));
			ConfigStore.Config.eni (section, "Elo", team != 0 ^ MatchState2.ima ? ConfigStore.Config.enb ("OnlineRanking", "Elo", 0, true) : ConfigStore.Config.enb ("NW_Intern", "OtherELO", 0, true));
			ConfigStore.Config.enf (section, "EloNbGame", team != 0 ^ MatchState2.ima ? ConfigStore.Config.emz ("OnlineRanking", "NbGame", string.Empty) : ConfigStore.Config.emz ("NW_Intern", "OtherNbGameELO", string.Empty));
			ConfigStore.Config.eni (section, "NbSet", ReturnBlock[team]);
		}

		// This overwrites the set-0 PrScore with every set joined by spaces, for example "6/4
		// 7/6(5)".
		ConfigStore.Config.enf ("StatTeam1Set0", "PrScore", fullScore);

		int totalSeconds = SetTimes[5];
		if (CGameTe.SimulMatchTimeEntry.cmf()) {
			totalSeconds += TimeBonus[5];
		}

		string totalTime = string.Format ("{0:D}:{1:D2}'{2:D2}", totalSeconds/3600, totalSeconds/60 % 60, totalSeconds % 60);
		ConfigStore.Config.enf ("StatTeam1Set0", "PrTime", totalTime);

		ConfigStore.Config.eni ("StatTeam1Set0", "GiveUp", FaultCount);

		int statPlayers = 0;
		// Only players whose Soul is not eth are saved. They are numbered consecutively as
		// InGame_p1, InGame_p2 and so on, so gaps in the four seats are closed.
		for (int index = 0; index < 4; index++) {
			if (Players[index].Profile.Soul != PlayerRole.eth) {
				string section = "InGame_p" + ((char) (48+1+statPlayers)).ToString();
				Players[index].SaveTournamentState (Localizer.dlr (section), SurfaceType.faf, true);
				statPlayers++;
			}
		}

		ConfigStore.Config.eni ("Intern", "NbStatPlayer", statPlayers);
		ConfigStore.Config.enf ("Intern", "SectionMode", "InGame");

		// Stats in 2/3D
		//
		if (updateHistory) {
			int games = PointHistory[CurrentPlayer][0] + PointHistory[CurrentPlayer][1];

			// The history holds at most 8 entries.
			HistoryDepth = Mathf.Min (HistoryDepth+1, 8);

			// This shifts entries up one place from the top down (7 from 6, down to 1 from 0), so
			// no entry is overwritten before it is copied. Entry 0 is then refilled below.
			for (int depth = 0; depth < 7; depth++) {
				for (int team = 0; team < 2; team++) {
					CourtZones[8 - depth - 1][team] = CourtZones[8 - depth - 2][team];
				}
			}

			for (int team = 0; team < 2; team++) {
				Fixed weightSum = Fixed.dda (0);
				LeftZones[team].ClearStats();

				// When the score sum is 1, entry 0 is a copy of the set's stats. Otherwise entry 0
				// combines a set's stats with BaseStats through Fixed.ddj, using the previous set
				// when the sum is 0. If there is no previous set, every team's entry 0 is cleared.
				if (games != 1) {
					int set = CurrentPlayer;
					if (games == 0) {
						set--;
					}

					if (set >= 0) {
						for (int stat = 0; stat < 35; stat++) {
							CourtZones[0][team].Values[stat] = Fixed.ddj (PlayerSlots[set][team].Values[stat], BaseStats[team].Values[stat]);
						}
					} else {
						for (int entry = 0; entry < CourtZones[0].Length; entry++) {
							CourtZones[0][entry].ClearStats();
						}
					}
				} else {
					CourtZones [0] [team].CopyStatsFrom (PlayerSlots [CurrentPlayer] [team]);
				}

				// BaseStats stores this set's values so the next call can compare against them.
				BaseStats[team].CopyStatsFrom(PlayerSlots[CurrentPlayer][team]);

				for (int depth = 0; depth < HistoryDepth; depth++) {
					// Newer entries weigh more, 16 for depth 0 down to 9 for depth 7. For example,
					// a depth of 3 sums weights 16, 15 and 14 to 45, and each accumulated value is
					// then passed through Fixed.ddp with that sum.
					Fixed weight = Fixed.dda (16 - depth);

					for (int stat = 0; stat < 35; stat++) {
						LeftZones [team].Values [stat] = Fixed.ddi (LeftZones [team].Values [stat], Fixed.ddo (CourtZones [depth] [team].Values [stat], weight));
					}

					weightSum = Fixed.ddi(weightSum, weight);
				}

				for (int stat = 0; stat < 35; stat++) {
					LeftZones [team].Values [stat] = Fixed.ddp(LeftZones [team].Values [stat], weightSum);
				}
			}
		}
	}

	/// <summary>
	/// Works on the player and stat from the last QueueEvent and acts only when ShotMode is 0. It
	/// counts a result in column 4, may report achievements, and updates value 8 for an ace or
	/// value 10 otherwise.
	/// </summary>
	internal void RecordServeResult (int side)
	{
		PlayerController player = Players[CounterBuffer[0]];
		CoachState.PlayerState.PlayerStats stats = player.Profile;

		if (Ball2.ShotMode == 0) {
			int team = player.CourtSlot & 1;

			CAssert.Check (team == side, "");

			// Stats
			//
			stats.Stats[CounterBuffer[1]] [4]++;

			// The first_misfortune achievement needs both the event flag and stat 0.
			if (CounterBuffer[6] != 0 && CounterBuffer[1] == 0) {
				player.ReportAchievementStat (EAchievementStat.first_misfortune);
			}

			// Stats 5 and 6 with playState etd count as an ace. The early return skips the value
			// 10 update that every other case reaches.
			if (CounterBuffer[1] == 5 || CounterBuffer[1] == 6) {
				if (player.playState == ClassKind.etd) {
					player.ReportAchievementStat (EAchievementStat.ace);
					stats.Ace[0]++;

					PlayerSlots[CurrentPlayer][team].Values[8] = Fixed.ddg(PlayerSlots[CurrentPlayer][team].Values[8]);

					player.RecordStrike ((HitSource) (5+BounceFrame), ref Ball2.State, SessionRecord.Outcome.Tertiary, true);
					return;
				}
			}

			PlayerSlots[CurrentPlayer][team].Values[10] = Fixed.ddg(PlayerSlots[CurrentPlayer][team].Values[10]);
		}
	}

	/// <summary>
	/// Folds each counted player's current stat columns into their running columns and saves the
	/// result. Nothing is saved when AudioBank is empty or in demo modes brw and brx.
	/// </summary>
	internal void AccumulatePlayerStats ()
	{
		// Menu stats
		//
		if (AudioBank.Length == 0 ||  GameSettings.m_DemoMode == DemoMode.brw || GameSettings.m_DemoMode == DemoMode.brx) {
			return;
		}

		// Update player menu stats
		//
		for (int index = 0; index < GameSettings.m_MaxPlayers; index++) {
			PlayerController player = Players[index];

			if (player.Profile.Soul != PlayerRole.eth) {
				int slot = index;
				bool remote = false;

				// When TrialSecondsLeft is not -1, only some seats are saved and remote is set for
				// them. With flag bit 2 set and ima false, only seat 2 is kept, as slot 0. With
				// ima true, seats 0 and 1 are kept. Without that bit, ima false keeps seats 1 and
				// 3 as slots 0 and 2, and ima true keeps seats 0 and 2.
				if (CGameTe.TrialSecondsLeft != -1) {
					if ((Flags & (1 << 2)) != 0) {
						if ((index != 2) ^ MatchState2.ima) {
							continue;
						}

						if (MatchState2.ima) {
							if (index >= 2) {
								break;
							}
						} else {
							slot -= 2;
						}

						remote = true;
					} else {
						if (((index + (MatchState2.ima ? 1 : 0)) & 1) == 0) {
							continue;
						}
						slot -= (MatchState2.ima ? 0 : 1);
						remote = true;
					}
				}

				CoachState.PlayerState.PlayerStats stats = player.Profile;

				// Copy stats
				//
				stats.Dist[1] += stats.Dist[0]/DistanceScale + 1;
				stats.Ace[1] += stats.Ace[0];

				for (int kind = 0; kind < 7; kind++) {
					stats.Stats[kind][1] += stats.Stats[kind][0];
					stats.Stats[kind][3] += stats.Stats[kind][2];
					stats.Stats[kind][5] += stats.Stats[kind][4];
				}

				string section = AudioBank + "_p";

				// With IsSoundOn, only human tour seats are saved, into their tour state, under a
				// section numbered from Morale plus 1. Otherwise the player is saved under its
				// slot number.
				if (IsSoundOn) {
					if (CGame.WorldTour.IsHumanSeat (player.Bank.TourNum)) {
						Competitor competitor = CGame.WorldTour.GetPlayer (player.Bank.TourNum);
						CoachState.PlayerState state = CGame.WorldTour.GetZoneCell (competitor);

						ArrayUtil.ckn<int> (state.Settings.Stats, stats.Stats, 0);
						ArrayUtil.ckn<int> (state.Settings.Dist, stats.Dist, 0);
						ArrayUtil.ckn<int> (state.Settings.Ace, stats.Ace, 0);

						section += ((char)(0x31 + competitor.Morale)).ToString();
						state.Settings.SaveSettings (Localizer.dlr (section), SurfaceType.fag, true);
					}
				} else {
					section += ((char)(48+1+slot)).ToString();
					Fixed boost = player.Boost;
					Fixed defense = player.DefenseStat;

					// SavedBoost and SavedDefense are swapped in only for the save. The live
					// values are restored right after, so play state is unchanged.
					player.Boost = player.SavedBoost;
					player.DefenseStat = player.SavedDefense;
					player.SaveTournamentState (Localizer.dlr (section), SurfaceType.fag, remote);

					player.Boost = boost;
					player.DefenseStat = defense;
				}
			}
		}
	}

	/// <summary>
	/// Writes the text read from path into file. If nothing is read, the file is left without a
	/// header and only a warning is logged.
	/// </summary>
	internal static void WriteLogHeader (FileUtil file, string path = "Ini/MatchLog-Header.html")
	{
		string header = FileUtil.ehb (path, false);

		if (header != null) {
			file.ekr (header);
		} else {
			Debug.LogWarningFormat ("Can't find '{0}'", path);
		}
	}

	/// <summary>
	/// Appends one match entry to the HTML match log. Winner names come first, then set scores from
	/// the winner's side, round, court, times, timestamp and the score table. It keeps the footer
	/// at the end of the file. Outside a tour, once the file reaches MaxFileSize, it starts a
	/// linked next file.
	/// </summary>
	internal void WriteMatchLog (DemoMode mode)
	{
		CsvHandle file = null;

		// Team 0 wins only when its ReturnBlock equals FadeFrames; in every other case team 1
		// wins.
		int winner = ReturnBlock[0] == FadeFrames ? 0 : 1;
		int loser = winner ^ 1;

		bool isTour = CGame.WorldTour.CurrentState != el.ebl;

		// A match with no points in the first set, still in that set, is not logged.
		if (PointHistory[0][0] + PointHistory[0][1] + CurrentPlayer == 0) {
			return;
		}

		if (mode == DemoMode.brw || mode == DemoMode.brx) {
			if (!ConfigStore.Config.ena ("Record", "LogMatch", false)) {
				return;
			}
		}

		// Get filename
		//
		int tableId = (int) ConfigStore.dzg ();

		int fileIndex;
		string fileName = CGameTe.BuildMatchLogName (isTour, out fileIndex, false);

		// MatchLog has 1Mb max size
		//
		file = FileUtil.ehm (fileName, FileAccess.ReadWrite);
		if ((object) file == null) {
			file = FileUtil.eie (fileName, true);
			if ((object) file == null) {
				Debug.LogWarningFormat ("Warning: can't create MatchLog '{0}'\n", fileName);
				return;
			}

			WriteLogHeader (file);
		} else {
			((FileUtil) file).ejd (-Mathf.Min((int) ((FileUtil) file).ejf(), HtmlFooter.Length), SeekOrigin.End);
		}

		// tableId also becomes the id of the table written by WriteScoreTable, so this checkbox
		// can target it.
		AppendLog (file, "<p><input type=\"checkbox\" onClick=\"SetVis(this, '{0}')\">", tableId);

		// Title info
		//
		if (isTour) {
			bool doubles = FlagsPerPlayer[0];
			int category = ConfigStore.Config.enb ("WT_Intern", "TrnCat", 0, true);
			TournamentScheduler.CategoryInfo info = CGame.WorldTour.Categories [category];

			for (int side = 0; side < 2; side++) {
				// side ^ winner puts the winner at side 0, followed by "ResultDefeated" and then
				// the loser.
				int index = side ^ winner;
				PlayerController player = Players [index];

				int rank = CGame.WorldTour.GetPlayer (player.Bank.TourNum).Compet [doubles ? 1 : 0].Rank [(int) (sbyte) info.Tour] [0].Pos + 1;
				if (FlagsPerPlayer [index]) {
					int partnerRank = CGame.WorldTour.GetPlayer (Players [index + 2].Bank.TourNum).Compet [doubles ? 1 : 0].Rank [(int) (sbyte) info.Tour] [0].Pos + 1;

					AppendLog (file, "{0} ({1}) & {2} ({3}) ", player.Bank.Name, rank, Players [index + 2].Bank.Name, partnerRank);
				} else if (player.Profile.Soul == PlayerRole.fdq) {
					if (Fixed.deg (player.Form, 0) && ConfigStore.Config.ena ("WT_FormOfDay", "Active", false)) {
						Fixed level = Fixed.deu (player.Profile.Level, player.LevelFactor);
						Fixed fraction = Fixed.ddl (level, Fixed.ddb (level));

						// The level digit is the character '6' minus the level. For example, level
						// 2 gives "Level04".
						string levelKey = "Level0" + ((char) ('6' - Fixed.ddb (level))).ToString ();
						AppendLog (file, "{0} (#{1} - {2}-{3} {4:0.0}%) ", player.Bank.Name, rank,
						    Localizer.dlq (levelKey, true), CloseRange - Fixed.ddb (Fixed.ddi (Fixed.dei (fraction, CloseRange), FixedFactory.dey (50))), player.Form.dde () * 100.0f);
					} else {
						string levelKey = "Level0" + ((char) ('6' - player.Profile.Level)).ToString ();

						// The sub-level is rounded to the nearest whole step and counted back from
						// CloseRange. For example, with CloseRange 10 and SubLevel 0.34, this
						// prints 7.
						AppendLog (file, "{0} ({1} - {2}-{3}) ", player.Bank.Name, rank,
						    Localizer.dlq (levelKey, true), CloseRange-(int)(player.Profile.SubLevel * CloseRange + 0.5f));
					}
				} else {
					if (Fixed.deg (player.Form, 0) && ConfigStore.Config.ena ("WT_FormOfDay", "Active", false)) {
						AppendLog (file, "{0} ({1} - {2:0.0}%) ", player.Bank.Name, rank, player.Form.dde () * 100.0f);
					} else {
						AppendLog (file, "{0} ({1}) ", player.Bank.Name, rank);
					}
				}

				if (side == 0) {
					AppendLog (file, "{0} ", Localizer.dlq ("ResultDefeated", true));
				}
			}
		} else {
			for (int side = 0; side < 2; side++) {
				int index = side ^ winner;
				PlayerController player = Players [index];

				if (FlagsPerPlayer [index]) {
					AppendLog (file, "{0} & {1} ", player.Bank.Name, Players [index + 2].Bank.Name);
				} else if (IsOnline && GameSettings.m_DemoMode != DemoMode.brw && GameSettings.m_DemoMode != DemoMode.brx) { // Network
					// Level & elo
					//
					int elo = (index != 0 ^ MatchState2.ima) ? ConfigStore.Config.enb ("OnlineRanking", "Elo", 0, true) : ConfigStore.Config.enb ("NW_Intern", "OtherELO", 0, true);
					int eloChange = ConfigStore.Config.enb ("NW_Intern", (index != 0) ? "EloChangeT2" : "EloChangeT1", 0, true);

					// The format shows the sign, as +12, -5 or 0.
					AppendLog (file, "{0} (ELO: {1} {2:+#;-#;0} ; Crc = {3}) ", player.Bank.Name, elo, eloChange, player.ComputeSkillChecksum());
				} else {
					if (player.Profile.Soul == PlayerRole.fdq) {
						string levelKey = "Level0" + ((char) ('6' - player.Profile.Level)).ToString ();

						AppendLog (file, "{0} ({1}-{2}) ", player.Bank.Name, Localizer.dlq (levelKey, true),
						    CloseRange - Fixed.ddb (Fixed.ddi (Fixed.dei (player.LevelFactor, CloseRange), FixedFactory.dey (50))));
					} else {
						AppendLog (file, "{0} ", player.Bank.Name);
					}
				}

				if (side == 0) {
					AppendLog (file, "{0} ", Localizer.dlq ("ResultDefeated", true));
				}
			}
		}

		// Set info
		//
		AppendLog (file, ":");

		for (int set = 0; set < CurrentPlayer + 1; set++) {
			if (GameHistory[set][winner] != -1) {
				AppendLog (file, " {0}/{1}({2})", PointHistory[set][winner], PointHistory[set][loser], GameHistory[set][winner]);
			} else if (GameHistory[set][loser] != -1) {
				AppendLog (file, " {0}/{1}({2})", PointHistory[set][winner], PointHistory[set][loser], GameHistory[set][loser]);
			} else {
				AppendLog (file, " {0}/{1}", PointHistory[set][winner], PointHistory[set][loser]);
			}
		}

		// Retired
		//
		if (FaultCount != -1) {
			AppendLog (file, "{0}", Localizer.dlq ("DB_Retired", true));
		}

		// Tournament info
		//
		if (isTour) {
			int round = ConfigStore.Config.enb ("WT_Intern", "Round", -1, true);
			// Round 0 is treated as 1, and the key adds 2. So round 1 gives "Round03", and a
			// missing round (-1) gives "Round01".
			if (round == 0) {
				round = 1;
			}

			string roundKey = string.Format ("Round{0:D2}", round+2);
			AppendLog (file, " - {0} - {1}",
			    Localizer.dlq (roundKey, true), ConfigStore.Config.emz ("WT_Intern", "TrnName", "NoName"));
		}

		// End info
		//
		string text = string.Format ("Court{0:D2}", (!GameSettings.m_Trial && (GameSettings.m_pCurrent as CGameTe).m_LoadTour) ? CGame.WorldTour.IdMap[Mathf.Min (519, CourtIndex)] : CourtIndex);
		AppendLog (file, " - {0}", Localizer.dlq (text, true));

		// The first pass writes the plain total time; the second adds TimeBonus[5] and writes it
		// in parentheses.
		for (int pass = 0; pass < 2; pass++) {
			int seconds = SetTimes [5];
			if (pass != 0) {
				seconds += TimeBonus[5];
			}

			text = string.Format ("{0:D}:{1:D2}'{2:D2}", seconds/3600, seconds/60 % 60, seconds % 60);
			if (pass != 0) {
				AppendLog (file, " ({0})", text);
			} else {
				AppendLog (file, " - {0}", text);
			}
		}

		DateTime now = DateTime.Now;
		AppendLog (file, " - {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute);

		if (isTour) {
			AppendLog (file, " ({0} ; {1} {2})", CGame.WorldTour.Calendar.GetYear(), Localizer.dlq ("Week", true), CGame.WorldTour.Calendar.Week);
		}

		if (IsOnline) {
			AppendLog (file, " [Online]");
		}

		AppendLog (file, "</p>\n");

		// Report details
		//
		WriteScoreTable (file, tableId, PlayerSlots[5][winner], PlayerSlots[5][loser]);

		AppendLog (file, "<hr>\n");

		// The current file gets a "Next" link, and the new file, numbered one higher, gets a
		// header, a "Previous" link back and its own footer before it is closed.
		if (!isTour && ((FileUtil) file).ejf () >= MaxFileSize) {
			text = string.Format ("MatchLog - TrainingClub.{0:D3}.html", fileIndex+1);
			AppendLog (file, "<p></p>"+"<p><a href=\"{0}\">{1}</a></p>", text, Localizer.dlq ("Next", true));

			fileName = GameSettings.GetMatchLogPath (text, null);

			CsvHandle next = FileUtil.eie (fileName, true);

			WriteLogHeader (next);

			text = string.Format ("MatchLog - TrainingClub.{0:D3}.html", fileIndex);
			AppendLog (next, "<p><a href=\"{0}\">{1}</a></p>"+"<p></p>", text, Localizer.dlq ("Previous", true));

			AppendLog (next, "<hr>\n");
			AppendLog (next, HtmlFooter);
			((FileUtil) next).Close();
		}

		AppendLog (file, HtmlFooter);
		((FileUtil) file).Close();
	}

	internal void AppendLog (CsvHandle file, string format, params object[] Params)
	{
		string text = string.Format(format, Params);
		((FileUtil) file).ekr (text);
	}

	/// <summary>
	/// Writes the stat layout as an HTML table whose cells are split into two halves. The left
	/// column takes the first half of LayoutCells and the right column the rest. Each cell is
	/// written as the winner's value, the label and the loser's value.
	/// </summary>
	internal void WriteScoreTable (CsvHandle file, int tableId, CourtBehaviour first, CourtBehaviour second)
	{
		// Table settings
		//
		string lowValue = string.Format("{0:D}", 5);
		string highValue = string.Format("{0:D}", 8);

		AppendLog (file, "<table id=\"{0}\">", tableId);

		// These two unit labels are stored in fields that WriteStatCell reads for speed cells.
		DefaultLocale = Localizer.dlq ("MphKmh02", true);
		CurrentSceneName = Localizer.dlq ("MphKmh01", true);

		// Count columns
		//
		int count = 0;
		for (int entry = 0; entry < LayoutCells.Length; entry++) {
			count++;
		}

		int rows;

		// For example, 7 cells give 4 rows. In row 3 the right index would be 7, so that cell and
		// its spacer are skipped.
		rows = (count+1) / 2;
		for (int row = 0; row < rows; row++) {
			AppendLog (file, "<tr>");

			for (int column = 0; column < 2; column++) {
				if (column != 0) {
					if (row+rows >= count) {
						break;
					}
					AppendLog (file, "<td>&nbsp;</td>\n");
				}

				CourtCell cell = LayoutCells [column != 0 ? row+rows : row];
				// This alternates like a chequerboard: row 0 gives 0 then 1, and row 1 gives 1
				// then 0. Adding 2 sets bit 1 for label cells.
				int style = ((row*2)+column+1) >> 1 & 1;

				if (cell.Mode == CourtCell.CellKind.Length) {
					AppendTableCell (file, style, string.Empty);

					// A Length cell is written between two blank cells. Its values come from first
					// when first.Values[34] passes Fixed.ddc, otherwise from second.
					if (Fixed.ddc (first.Values[34])) {
						WriteStatCell (file, style+2, cell, first, second);
					} else {
						WriteStatCell (file, style+2, cell, second, first);
					}

					AppendTableCell (file, style, string.Empty);
					continue;
				}

				WriteStatCell (file, style, cell, first, second);

				// The sign of Num is ignored here. Labels for brh, bri and brj are used as format
				// strings that receive "5", both "5" and "8", or "8".
				if (Mathf.Abs ((int) cell.Num) >= (int) CellNumber.brh && Mathf.Abs ((int) cell.Num) <= (int) CellNumber.brj) {
					string label = Localizer.dlq (cell.Name, true);
					switch ((CellNumber) Mathf.Abs ((int) cell.Num)) {
						case CellNumber.brh: AppendTableCell (file, style+2, label, lowValue); break;
						case CellNumber.bri: AppendTableCell (file, style+2, label, lowValue, highValue); break;
						case CellNumber.brj: AppendTableCell (file, style+2, label, highValue); break;
					}
				} else {
					AppendTableCell (file, style+2, Localizer.dlq (cell.Name, true));
				}

				WriteStatCell (file, style, cell, second, first);
			}

			AppendLog (file, "</tr>\n");
		}
		AppendLog (file, "</table>");
	}

	/// <summary>
	/// style bit 0 picks the "2" class suffix and bit 1 picks c over d. So 0, 1, 2 and 3 give d1,
	/// d2, c1 and c2. format is always passed through string.Format, so braces in a label are read
	/// as placeholders.
	/// </summary>
	internal void AppendTableCell (CsvHandle file, int style, string format, params object[] Params)
	{
		string text = string.Format(format, Params);

		file.eli ("<td class=\"");
		if ((style & 1) != 0) {
			if ((style & 2) != 0) {
				file.eli ("c2\">");
			} else {
				file.eli ("d2\">");
			}
		} else {
			if ((style & 2) != 0) {
				file.eli ("c1\">");
			} else {
				file.eli ("d1\">");
			}
		}

		file.eli(text);
		file.eli ("</td>\n");
	}

	internal void WriteStatCell (CsvHandle file, int style, CourtCell cell, CourtBehaviour own, CourtBehaviour other)
	{
		if (cell.Mode == CourtCell.CellKind.Percent) {
			float value, total;

			// A negative Num gives own's share of that stat across both sides.
			if (cell.Num < 0) {
				value = own.Values[-(int) cell.Num].dde ();
				total = own.Values[-(int) cell.Num].dde () + other.Values[-(int) cell.Num].dde ();
			} else if (cell.Other < 0) {
				// When Other is negative, played is the other side's values 0, 3 and 9. The value
				// is played minus the other side's values 1 and 4.
				Fixed sum = Fixed.ddi (Fixed.ddi (other.Values[0], other.Values[3]), other.Values[9]);
				int played = sum.dcm ();

				sum = Fixed.ddi (other.Values[1], other.Values[4]);
				int missed = sum.dcm ();

				value = played - missed;
				total = played;
			} else {
				value = own.Values[(int) cell.Num].dde();
				total = own.Values[(int) cell.Other].dde();

				if (cell.Num == CellNumber.bqn && cell.Other == CellNumber.bqm) {
					total += own.Values[9].dde ();
				}
			}

			AppendTableCell (file, style, own.FormatPercent (value, total));
			return;
		}

		if (cell.Mode == CourtCell.CellKind.Length) {
			// When own.Values[Other] fails Fixed.ddc, the result is 0. The result is printed as
			// whole and remainder parts of CloseRange; for example, 57 with CloseRange 10 prints
			// "5.7".
			int tenths = Fixed.ddc (own.Values[(int) cell.Other]) ?
				Fixed.ddb (Fixed.ddp (Fixed.ddi (Fixed.dei (own.Values[(int) cell.Num], CloseRange), Fixed.ddn (other.Values[(int) cell.Other], 1)), own.Values[(int) cell.Other])) : 0;

			AppendTableCell (file, style, Localizer.dlq (cell.Name, true), tenths/CloseRange + "." + tenths % CloseRange);
			return;
		}

		float amount;
		if (cell.Mode == CourtCell.CellKind.Average) {
			amount = Fixed.ddc (own.Values[(int) cell.Other]) ? Fixed.ddp (own.Values[(int) cell.Num], own.Values[(int) cell.Other]).dde () : 0;
		} else {
			amount = own.Values[(int) cell.Num].dde ();
		}

		if (cell.Speed) {
			if (CGameTe.MphEntry.cmf ()) {
				// The amount is converted from km/h to mph and rounded to the nearest whole
				// number. For example, 200 gives 124.
				AppendTableCell (file, style, "{0} {1}", (int) (amount*0.621f + 0.5f), DefaultLocale);
			} else {
				AppendTableCell (file, style, "{0} {1}", (int) (amount+0.5f), CurrentSceneName);
			}
		} else {
			// The number text is itself used as a format string, with one empty argument.
			string text = amount.ToString ("g");
			AppendTableCell (file, style, text, string.Empty);
		}
	}

	/// <summary>
	/// Swaps bns and bkx and returns every other animation unchanged.
	/// </summary>
	internal static AnimId GetOppositeSide (AnimId anim)
	{
		switch (anim) {
			case AnimId.bns: return AnimId.bkx;
			case AnimId.bkx: return AnimId.bns;
			default: return anim;
		}
	}

	/// <summary>
	/// Starts anim on a slot and, when mirror is set, on the partner slot five places later. Slots
	/// bml to bmn send their partner the opposite-side animation. The nested call passes false, so
	/// mirroring goes only one level deep.
	/// </summary>
	internal void StartAnimation (ActorSlot slot, AnimId anim, bool mirror = true)
	{
		AnimState state = Actors [(int) slot];

		CAssert.Check (anim >= AnimId.bfd, "");

		// Opposite character
		//
		if (mirror) {
			if (slot >= ActorSlot.bml && slot <= ActorSlot.bmn) {
				// Team 1
				ActorSlot opposite = (ActorSlot)(slot+5);
				StartAnimation (opposite, GetOppositeSide(anim), false);
			} else {
				StartAnimation ((ActorSlot)(slot+5), anim, false);
			}
		}

		bool dead = false;

		// bkw is played as bnp and marked dead, so it bypasses the wait below.
		if (anim == AnimId.bkw) {
			anim = AnimId.bnp;
			dead = true;
		}

		// These four slots use the animation five places later, which holds the leg-swapped
		// variant.
		if (slot == ActorSlot.bom || slot == ActorSlot.bon || slot == ActorSlot.bor || slot == ActorSlot.bos) {
			// Left/Right leg inversion
			anim += 5;
		}

		// The clip is the one currently playing, not the requested one, because the checks below
		// test whether it has finished.
		CAnim3D clip = AnimClips[AnimState.ToIndex (state.CurrentKind)];

		// A clock past the clip's frame count is pulled back to it, and turned negative when
		// Fixed.ded holds for the clip speed.
		if (state.CurrentKind != AnimId.bhx && Fixed.ddv (FixedMath.dbi (state.Clock), clip.ClipFrames)) {
			state.Clock = clip.ClipFrames;

			if (Fixed.ded (clip.Speed, 0)) {
				state.Clock = Fixed.dei (state.Clock, -1);
			}
		}

		// Still playing, wait
		//
		if (state.CurrentKind != AnimId.bhx && !dead && Fixed.ddx (FixedMath.dbi (state.Clock), clip.ClipFrames)) {
			// While the clip runs, a different request is queued with an anchor time from 0.30 of
			// ConfigStore.dzd. A repeat of the same animation is dropped.
			if (state.CurrentKind != anim) {
				state.QueuedKind = anim;
				state.AnchorTime = Fixed.dcu(ConfigStore.dzd ()*0.30f);
			}

			return;
		}

		if (dead) {
			Fixed frames = Fixed.ddj (AnimClips[AnimState.ToIndex(anim)].ClipFrames, FixedFactory.dfa (1));
			// A dead animation starts from a position built from its clip's frame count and 1,
			// instead of from the blend time.
			state.StartAnim (anim, false, Fixed.ddf(frames), AnimId.bjy);
			return;
		}

		if (state.CurrentKind != anim) {
			state.StartAnim (anim, false, Fixed.dcu(ConfigStore.dzd () * 0.30f), AnimId.bjy);
		}
	}

	/// <summary>
	/// Places and shows the flat marker between the first bounce and the player's target frame. It
	/// is widened by the player's FarLeft and FarRight reach. It does nothing when the marker is
	/// already shown, the ball has bounced, no bounce is known, or the bounce is on the wrong side.
	/// </summary>
	internal void UpdateTrajectoryMarker (PlayerController player)
	{
		// No marker
		if (CourtMarker.Instance.activeSelf
			|| Ball2.BounceCount != 0
			|| Ball2.BounceSteps[0] == -1 || Ball2.BounceStepIndex[1] == -1) {
			return;
		}

		if (IsPaused && !Players[CounterBuffer[0]].Fast) {
			return;
		}

		if (!CGameTe.ReplaySystem.IsRecording && HideIndicator
			|| (SliceCount != -1 && Players[SliceCount].Physics * Ball2.HeightLimitA < 0)) {
			return;
		}

		Vector3 start = FixedFactory.dff (ref Ball2.GetStep(Ball2.BounceSteps[0], false, false).Pos);
		// A product below zero means the bounce and the player have opposite y signs.
		if (start.y*player.PosY.dde() < 0) {
			// Wrong side, out
			return;
		}

		// Any target ?
		//
		int target = player.FindTargetFrame(false, -1);
		if (target == -1) {
			return;
		}

		//
		// Marker
		//
		Vector3 end = FixedFactory.dff (ref Ball2.GetStep(target, false, false).Pos);

		// Both ends are moved to the same height, so the direction and length lie in the court
		// plane.
		start.z = end.z = AngleFactorLow;
		Vector3 direction = end - start;
		float length = direction.magnitude;
		if (length > 0) {
			direction /= length;
		}

		// normal is direction turned a quarter turn in the plane. Its sign flips with Physics so
		// each team offsets toward its own side.
		Vector3 normal = new Vector3 (direction.y, -direction.x, 0);
		float left = player.FarLeft.dde ();
		float right = player.FarRight.dde ();

		if (player.Physics < 0) {
			// Team 1
			start -= normal*right;
			end -= normal*left;
		} else {
			// Team 2
			start += normal*left;
			end += normal*right;
		}

		start = (start + end) * 0.5F;

		CourtMarker.SetPosition (start);
		// Width is the reach span right minus left, and depth is the bounce-to-target distance.
		// The yaw converts atan2 radians to degrees.
		CourtMarker.Transform.localScale = new Vector3 (right-left, 1.0f, length);
		CourtMarker.Transform.localEulerAngles = new Vector3 (0, Mathf.Atan2 (direction.x, direction.y)*57.29578f, 0);

		CourtMarker.Instance.SetActive(true);
	}

	internal void HideTrajectoryMarker ()
	{
		CourtMarker.Instance.SetActive(false);
	}

	// Update animations
	//
	internal void UpdateFrame (float deltaTime)
	{
		// Does nothing while recording, in replay modes above bhb, or for a negative deltaTime.
		if (CGameTe.ReplaySystem.IsRecording
			|| CGameTe.CurrentReplayMode > cb.bhb
			|| deltaTime < 0) {
			return;
		}

		int index;

		// Elapsed time is turned into frames. For example, 0.033 s at about 0.0167 s per frame is
		// about 2 frames.
		float frames = deltaTime / GameSettings.m_SecondByFrame;

		if (Fixed.ded (CGameTe.MatchTimer, BaseX)) {
			UpdateTrackedPlayers (GamesRight*frames);
		} else {
			UpdateTrackedPlayers (0);
		}

		Fixed step = Fixed.dcu (frames);

		for (index = 0; index < 10; index++) {
			ActorSlot slot = ActorSlot.bml + index;
			AnimState state = Actors[(int) slot];

			if (state.CurrentKind != AnimId.bhx) {
				// When a clip reports dnz, the leg-swapped variant is mapped back by subtracting
				// 5. Unless it is bnq or bnp, bkw is started, which StartAnimation plays as the
				// dead bnp.
				if (state.AdvanceBy (AnimClips, step, AnimId.bkw) == ActResult.dnz) {
					AnimId kind = state.CurrentKind;
					if (kind > AnimId.bnr) {
						kind -= 5;
					}

					if (kind != AnimId.bnq && kind != AnimId.bnp) {
						StartAnimation (slot, AnimId.bkw, false);
					}
				}
			}
		}

		// The replay court advances only when this court is not paused, the replay court is
		// paused, and no recording is running.
		if (!IsPaused && CGameTe.ReplayCourt.IsPaused && !CGameTe.ReplaySystem.IsRecording) {
			CGameTe.ReplayCourt.UpdateFrame (deltaTime);
		}
	}
}
