/*
 * Advances a tour season day by day and settles what each competitor earns and loses. DoRound
 * drives the calendar: it raises the day and every competitor's Form counter, closes the week from
 * day 8 (news, tournament picks through ResolveTournament, ProcessWeek), then plays bracket
 * fixtures through PlayRound, and ends each day with PrepareRoundPlayers and UpdateRest.
 * ActiveSchedule's RoundIndex, Count and TrnNum act as a resume cursor, so DoRound can return
 * mid-day and pick up again on the next call. CanPlayNextMatch and ResetMatchState wrap DoRound
 * and the pending Alert, ApplyMatchResult records finished entries in the bank's Gear history and
 * pays gains, and ApplyTraining and ApplyAgeDecay scale skills by the days counted in Form.
 */
using System;
using UnityEngine;

partial class TournamentScheduler
{
	/// <summary>
	/// Age 14 maps to the first RankBands entry. Younger ages clamp to it and older ages clamp to
	/// the last one, so age 17 picks index 3 when the table has at least four entries.
	/// </summary>
	internal int GetRankBand(CPlayerBnk bank)
	{
		return RankBands[UnityEngine.Mathf.Clamp(bank.GetAge(false) - 14, 0, RankBands.Length - 1)];
	}

	/// <summary>
	/// Returns true when the caller may go on to the next match. A pending Alert is shown and
	/// cleared instead of playing; otherwise DoRound runs, and a Down bracket or a newly raised
	/// Alert stops the flow. In dev mode below the test year offset, it returns true whatever the
	/// result.
	/// </summary>
	internal bool CanPlayNextMatch()
	{
		// On the alert path, result stays None, so outside dev mode that path ends at the
		// WT_NotPlayed menu and returns false.
		DayResult result = DayResult.None;
		if (Alert.Mode != 0)
		{
			OpenMenu(MessageKind.Skill37, -1, Alert.Compet, Alert.Index, (int)Alert.Mode, 0f, false);
			// Mode is cleared before the tournament is simulated so the check above does not
			// reopen the same alert on the next call.
			Alert.Mode = ModeKind.None;
			SimulateTournamentToWorldTourGames(Direction.Backward);
		}
		else
		{
			result = DoRound(false);
			if (Bracket == Bracket4.Down)
			{
				return false;
			}
			// An alert raised during the round ends the call. The not-played menu is added only
			// when the round produced no result.
			if (Alert.Mode != 0)
			{
				if (result == 0)
				{
					OpenTopMenu("WT_NotPlayed", false);
				}
				return false;
			}
		}
		// Reload is requested on every path that reaches here, before the result is judged.
		CGame.ForceReload = true;
		if (GameSettings.m_pDevMode.IsEnabled() && Calendar.StartOffset < GameSettings.m_DevModeTest)
		{
			return true;
		}
		if (result == 0)
		{
			OpenTopMenu("WT_NotPlayed", false);
			return false;
		}
		// Cool comes back when DoRound stopped on the BoardDraw menu or PlayRound returned Cool,
		// so no next match is started.
		if (result == DayResult.Cool)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reports a Down bracket as an error and clears IsLoaded2, then shows and clears any pending
	/// Alert like CanPlayNextMatch does, but with true as the last OpenMenu argument. After that it
	/// backs out of the current menu unless that menu is WT_NextMatch.
	/// </summary>
	internal void ResetMatchState()
	{
		if (Bracket == Bracket4.Down)
		{
			Debug.LogError("Bug #741");
			IsLoaded2 = false;
			GameSettings.m_pCurrent.ReportError(ErrorCode.InvalidBracket);
		}
		if (Alert.Mode != 0)
		{
			OpenMenu(MessageKind.Skill37, -1, Alert.Compet, Alert.Index, (int)Alert.Mode, 0f, true);
			Alert.Mode = ModeKind.None;
			SimulateTournamentToWorldTourGames(Direction.Backward);
			// Menu names are compared ignoring case, and a null CurrentMenu skips MenuBack.
			if (Localizer.CurrentMenu != null && !Localizer.CurrentMenu.Name.Equals("WT_NextMatch", StringComparison.OrdinalIgnoreCase))
			{
				Localizer.MenuBack(false, true);
			}
		}

	}

	/// <summary>
	/// Turns the days since the last training session into age decay and training hours. restDays
	/// starts at 7 and is cut to the week before the earliest breakthrough week of any entered
	/// competition, then reduced by the days already gone this week. For example, a breakthrough
	/// week of 5 gives 4, and on DayOfWeek 2 that becomes max(4-2+1, 0) = 3.
	/// </summary>
	internal void ApplyTraining(Competitor competitor)
	{
		CPlayerBnk bank = GetPlayerBank(competitor.TourNum);
		CoachState.PlayerState state = GetZoneCell(competitor);
		int restDays = 7;
		for (int i = 0; i < 2; ++i)
		{
			if (competitor.Compet[i].StartRound != -1)
			{
				restDays = UnityEngine.Mathf.Min(restDays, FindBreakthroughWeek(competitor.Compet[i].StartRound, i) - 1);
			}
		}
		// This is an absolute day count: Humidity is the day of the year set by DoRound, plus 364
		// days per StartOffset year. Week 3, day 2 in offset year 1 gives 16 + 364 = 380.
		int today = Calendar.Humidity + Calendar.StartOffset * 52 * 7;
		restDays = UnityEngine.Mathf.Max(restDays - Calendar.DayOfWeek + 1, 0);
		today += restDays;
		// elapsed is the gap between the planned day and the stored SessionCount, and the check
		// expects it to be positive.
		int elapsed = today - state.Settings.SessionCount;
		CAssert.Check(elapsed > 0, "");
		if (elapsed < 127)
		{
			// Below 127 days, elapsed is raised to at least Form plus restDays. The following
			// check expects exactly that sum or a span past 127.
			elapsed = UnityEngine.Mathf.Max(elapsed, competitor.Form + restDays);
		}
		CAssert.Check(elapsed == competitor.Form + restDays || elapsed > 127, "");
		ArrayUtil.Copy(SkillBuffer, bank.Skill, 0);
		// Form is an sbyte, so one decay call covers at most 127 days and longer gaps are split.
		// For example, elapsed 300 runs two 127-day chunks and then 46.
		while (elapsed > 127)
		{
			competitor.Form = 127;
			if (GameMode3 == 0)
			{
				ApplyAgeDecay(competitor.TourNum);
			}
			elapsed -= 127;
		}
		competitor.Form = (sbyte)elapsed;
		if (GameMode3 == 0)
		{
			ApplyAgeDecay(competitor.TourNum);
		}
		// Form becomes minus restDays, which offsets the days already counted here against the
		// daily ++Form in DoRound.
		competitor.Form = (sbyte)-restDays;
		// NbTrainingDay first holds the raw day gap used for the hour cap. It is replaced below by
		// the days the capped hours need.
		ModifierState.NbTrainingDay = today - state.Settings.SessionCount;
		state.Settings.SessionCount = today;
		// Factor is read per difficulty with a default of 1.5 and clamped to 0.1..100.
		ModifierState.Factor = UnityEngine.Mathf.Clamp(ConfigStore.Config.GetFloat("WT_Training", DifficultyCfgKeys[Calendar.Difficulty], 1.5f), 0.1f, 100f);
		// The hours are six per day, capped by skill 35 divided by Factor. For example, 3 days
		// with skill 12 and factor 1.5 give min(18, 8) = 8.
		ModifierState.NbTrainingHour = UnityEngine.Mathf.Min(ModifierState.NbTrainingDay * 6, bank.Skill[35] / ModifierState.Factor);
		// Given the clamp, the else branch runs only when Factor is exactly 1. Any other factor
		// stores an h:mm string, rounding to whole minutes and splitting them by MinutesPerHour.
		if (ModifierState.Factor > 1f || ModifierState.Factor % 1f != 0f)
		{
			int minutes = UnityEngine.Mathf.FloorToInt(ModifierState.NbTrainingHour * 60f + 0.5f);
			ModifierState.Notes = string.Format("{0:D}:{1:D2}", minutes / MinutesPerHour, minutes % MinutesPerHour);
			ConfigStore.Config.SetString("WT_Intern", "NbTrainingHour", ModifierState.Notes);
		}
		else
		{
			ModifierState.Notes = string.Empty;
			ConfigStore.Config.SetNumber("WT_Intern", "NbTrainingHour", (double)ModifierState.NbTrainingHour);
		}
		// Days are rounded up from hours/6 with 0.01 slack, so 12 hours gives 2 days and 12.1
		// hours gives 3.
		ModifierState.NbTrainingDay = UnityEngine.Mathf.Ceil(ModifierState.NbTrainingHour / 6.0f - 0.01f);
		if (GameMode3 == 0)
		{
			ConfigStore.Config.SetNumber("WT_Intern", "NbTrainingDay", (double)ModifierState.NbTrainingDay);
			OpenMenu(MessageKind.Skill14, -1, -1, competitor.TourNum, 0f, 0f, false);
			// The resource key is SaveKeyPrefix, then "_p", then a character counted up from '1'
			// by Morale, so Morale 0 loads the "_p1" resource.
			string key = SaveKeyPrefix + "_p" + (char)('1' + competitor.Morale);
			bank.Load(Localizer.GetResource(key), true);
		}
	}

	/// <summary>
	/// A Gear entry counts as playable only when it has a tournament seed, carries the Ready flag,
	/// has LostRound 0, and its tournament's category is not Tie.
	/// </summary>
	internal bool HasPlayableSlot(MatchState state)
	{
		if (state.Seed == -1)
		{
			return false;
		}
		TournamentInfo info = SetCurrentEntry(state.Seed);
		CategoryInfo category = Categories[info.Category];
		return state.HasFlag(MatchState.MatchFlags.Ready) && state.LostRound == 0 && !(category.LevelInfo == CategoryKind.Tie);
	}

	/// <summary>
	/// Returns the tournament the competitor is tied to, or -1. It checks in this order: still
	/// competing or an entered bracket already under way returns Rating; with checkPlayable, a
	/// playable singles or doubles Gear slot returns Rating; pending stage entries return Rating
	/// unless expired; finally humans scan their planned calendar.
	/// </summary>
	internal int ResolveTournament(Competitor competitor, bool checkPlayable = false, bool skipCurrentWeek = false)
	{
		if (CanStillCompete(competitor, false))
		{
			CAssert.Check(competitor.Rating != -1, "");
			return competitor.Rating;
		}
		for (int i = 0; i < 2; ++i)
		{
			Competition compet = competitor.Compet[i];
			if (compet.StartRound != -1 && Brackets2[compet.StartRound][i].Round != 0)
			{
				return competitor.Rating;
			}
		}
		CPlayerBnk bank = GetPlayerBank(competitor.TourNum);
		MatchState single = bank.Gear[0][0];
		MatchState doubles = bank.Gear[1][0];
		if (checkPlayable)
		{
			if (HasPlayableSlot(single))
			{
				CAssert.Check(competitor.Rating != -1, "");
				return competitor.Rating;
			}
			if (HasPlayableSlot(doubles))
			{
				CAssert.Check(competitor.Rating != -1, "");
				return competitor.Rating;
			}
		}
		for (int i = 0; i < 2; ++i)
		{
			for (int j = 0; j < 2; ++j)
			{
				if (competitor.Compet[j].Stages[i][0] != -1)
				{
					CAssert.Check(competitor.Rating != -1, "");
					bool expired = false;
					if (competitor.Rating != -1)
					{
						TournamentInfo info = SetCurrentEntry(competitor.Rating);
						// A stage entry expires once the tournament's week plus DrawSeeds[0] is at
						// or before the current week.
						if (info.Week + info.DrawSeeds[0] <= Calendar.Week)
						{
							expired = true;
						}
					}
					else
					{
						expired = true;
					}
					if (expired)
					{
						// Expiry clears both stage rows of that competition, its StartRound and
						// Rating, so the caller gets -1.
						competitor.Compet[j].Stages[0][0] = competitor.Compet[j].Stages[1][0] = -1;
						competitor.Compet[j].StartRound = -1;
						competitor.Rating = -1;
					}
					return competitor.Rating;
				}
			}
		}
		if (competitor.Human)
		{
			CoachState.PlayerState state = GetZoneCell(competitor);
			for (int offset = 0; offset < 52; ++offset)
			{
				// Weeks wrap within 1..52. At week 50, offsets 0..51 visit 50, 51, 52, 1, …, 49,
				// so the current week comes first unless skipCurrentWeek is set.
				int week = (Calendar.Week + offset - 1) % 52 + 1;
				if (skipCurrentWeek && week == Calendar.Week)
				{
					continue;
				}
				CoachState.PlayerState.TournamentEntry entry = state.Tournaments[week];
				if (entry.Tournament != -1)
				{
					// With checkPlayable, a planned entry is taken only if it differs from the
					// seed already in the matching singles or doubles Gear slot. Without
					// checkPlayable, the first planned entry found is returned.
					if ((entry.Tournament != single.Seed && entry.Single) || (entry.Tournament != doubles.Seed && entry.Double) || !checkPlayable)
					{
						return entry.Tournament;
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Runs days until a return, staged by ActiveSchedule.RoundIndex: 0 is the calendar step, 1
	/// follows it, 2 is the draw and training check, and 3 plays brackets. It returns None to stop,
	/// Cool when a menu or PlayRound asks to wait, and Warm at day 7 with unfinished fixtures.
	/// simulateOnly skips the week advance, the tournament picks and the autosave.
	/// </summary>
	internal DayResult DoRound(bool simulateOnly = false)
	{
		bool viewCpuMatch = ConfigStore.Config.GetBool("CpuMatch", "View", false);
		IsLoaded2 = true;
		Debug.LogFormat("\tDoRound: week {0:D}, day {1:D}, year {2:D}\n", Calendar.Week, Calendar.DayOfWeek, Calendar.StartYear + Calendar.StartOffset);
		while (true)
		{
			bool stop = false;
			if (ActiveSchedule.RoundIndex == 0)
			{
				// DayOfWeek counts past 7 up to 9, and days 8 and above close the week. Day 4 runs
				// the pending pairing of each competitor whose zone cell is flagged CanPlay,
				// clearing that flag first.
				if (Calendar.DayOfWeek < 9)
				{
					++Calendar.DayOfWeek;
					if (Calendar.DayOfWeek == 4)
					{
						for (int i = 0; i < PlayerCount2; ++i)
						{
							int tourNum = FindTourNumber(i, -1);
							Competitor competitor = GetPlayer(tourNum);
							CoachState.PlayerState state = GetZoneCell(competitor);
							if (state.CanPlay)
							{
								int kind = (competitor.Compet[0].StartRound != -1) ? 0 : 1;
								Fixture fixture = Brackets2[competitor.Compet[kind].StartRound][kind];
								CAssert.Check(fixture.BnkNum == competitor.Rating, "");
								state.CanPlay = false;
								ProcessPairing(tourNum, fixture, kind, true, false);
							}
						}
					}
				}
				// Form grows by one per day up to day 8. ApplyTraining and ApplyAgeDecay read it
				// as a day count.
				if (Calendar.DayOfWeek <= 8)
				{
					for (int i = 0; i < PlayerCount2; ++i)
					{
						++GetPlayerAt(i, -1).Form;
					}
				}
				if (Calendar.DayOfWeek >= 8)
				{
					// IsFinal ensures AdvanceWeek and the news run once per week close, even if
					// DoRound returns and is called again while DayOfWeek is still 8 or more. It
					// is cleared when the new week starts.
					if (!simulateOnly && Calendar.DayOfWeek == 8 && !ActiveSchedule.IsFinal)
					{
						IsLoaded2 = false;
						AdvanceWeek();
						IsLoaded2 = true;
						ActiveSchedule.IsFinal = true;
						bool playedLastWeek = ConfigStore.Config.GetBool("WT_Sav", "HumanPlayed", false);
						int showNews = ConfigStore.Config.GetInt("Game", "ShowWeeklyNews", 0, true);
						// ShowWeeklyNews 1 always shows the news, 2 shows it only after a human
						// played last week, and 3 only when none did. Other values show nothing.
						if (showNews == 1 || (showNews == 2 && playedLastWeek) || (showNews == 3 && !playedLastWeek))
						{
							OpenMenu(MessageKind.Skill38, -1, -1, -1, 0f, 0f, false);
						}
					}
					// When IsLeap is set, the day is not reset to 1 and ProcessWeek does not run.
					if (!Calendar.IsLeap)
					{
						if (!simulateOnly)
						{
							for (int i = 0; i < PlayerCount2; ++i)
							{
								// Every player is resolved first, so ScratchIds holds all results
								// before any menu opens.
								ScratchIds[i] = ResolveTournament(GetPlayerAt(i, -1), true, false);
							}
							for (int i = 0; i < PlayerCount2; ++i)
							{
								// A player with no tournament triggers a save and the Skill39
								// menu. If that still leaves none, DoRound returns None before the
								// week is reset.
								if (ScratchIds[i] == -1)
								{
									SaveWorldTour("WorldTour", true, -1);
									OpenMenu(MessageKind.Skill39, -1, -1, i, 0f, 0f, false);
									if (ResolveTournament(GetPlayerAt(i, -1), true, false) == -1)
									{
										return DayResult.None;
									}
								}
								TryReserveBankSlot(i, true);
							}
						}
						// The new week starts at day 1, and ProcessWeek runs with IsLoaded2
						// cleared, as AdvanceWeek did.
						Calendar.DayOfWeek = 1;
						ActiveSchedule.IsFinal = false;
						IsLoaded2 = false;
						ProcessWeek(Calendar.Week);
						IsLoaded2 = true;
					}
					for (int i = 0; i < PlayerCount2; ++i)
					{
						int tourNum = FindTourNumber(i, -1);
						Competitor competitor = GetPlayer(tourNum);
						if (competitor.Rating != -1)
						{
							TournamentInfo info = SetCurrentEntry(competitor.Rating);
							CategoryInfo category = Categories[info.Category];
							// This applies after the tournament's week to a non-Tie event with
							// DrawSeeds[0] above 1, when the competitor is out and has no later
							// round. It tries a singles wildcard, then a doubles wildcard, then a
							// fresh qualifier plan followed by a pairing.
							if (Calendar.Week > info.Week && category.LevelInfo != CategoryKind.Tie && info.DrawSeeds[0] > 1 && !CanStillCompete(competitor, false) && !HasLaterRound(tourNum, Calendar.Week + 1))
							{
								if (competitor.Compet[0].LostRound == -1 || !TryWildcardEntry(tourNum, 0, competitor.Compet[0].LostRound))
								{
									if (competitor.Compet[1].LostRound == -1 || !TryWildcardEntry(tourNum, 1, competitor.Compet[1].LostRound))
									{
										PlanQualifiers(tourNum, -1, -1, false, true);
										int kind = (competitor.Compet[0].StartRound != -1) ? 0 : 1;
										Fixture fixture = Brackets2[competitor.Compet[kind].StartRound][kind];
										CAssert.Check(fixture.BnkNum == competitor.Rating, "");
										ProcessPairing(tourNum, fixture, kind, false, false);
									}
								}
							}
						}
					}
					// With CpuMatch viewing on, the loop stops after each week close. Otherwise it
					// stops only on the saved GameOver flag.
					if (viewCpuMatch)
					{
						stop = true;
					}
					else
					{
						stop = ConfigStore.Config.GetBool("WT_Sav", "GameOver", false);
					}
				}
				Calendar.Humidity = (Calendar.Week - 1) * 7 + Calendar.DayOfWeek;
				SettleHotels();
				// Day 0 is stored as 7 in the config.
				ConfigStore.Config.SetNumber("WT_Intern", "Day", (double)(Calendar.DayOfWeek != 0 ? Calendar.DayOfWeek : 7));
			}
			if (ActiveSchedule.RoundIndex <= 1)
			{
				ActiveSchedule.RoundIndex = 1;
			}
			// A pending break stops before any play when BreakAfterPlane is set. BreakPending is
			// cleared only when play goes on.
			if (stop || (BreakPending && ConfigStore.Config.GetBool("WT_Static", "BreakAfterPlane", false)))
			{
				return DayResult.None;
			}
			BreakPending = false;
			// With HumanPlayed set, pass 1 runs and then pass 0; otherwise only pass 0 runs.
			// PlayRound is told whether this is pass 1.
			for (int pass = ActiveSchedule.HumanPlayed ? 1 : 0; pass >= 0; --pass)
			{
				// On pass 0, each competitor with an entry and Compet[0].IsDoubles clear gets that
				// flag set and ApplyTraining run. If HumanPlayed is still set at that point, it is
				// cleared and None is returned first.
				if (ActiveSchedule.RoundIndex <= 2 && pass == 0)
				{
					ActiveSchedule.RoundIndex = 2;
					for (int i = 0; i < PlayerCount2; ++i)
					{
						Competitor competitor = GetPlayerAt(i, -1);
						if (competitor.Compet[0].StartRound != -1 || competitor.Compet[1].StartRound != -1)
						{
							if (!competitor.Compet[0].IsDoubles)
							{
								if (ActiveSchedule.HumanPlayed)
								{
									ActiveSchedule.HumanPlayed = false;
									return DayResult.None;
								}
								bool isCup = false;
								bool shown = false;
								competitor.Compet[0].IsDoubles = true;
								// The BoardDraw menu is skipped only when all of these hold: the
								// competitor has no singles start, the partner is a human seat
								// with Morale not above theirs, and the partner has no singles
								// start. Tie categories also skip it.
								if (competitor.Compet[0].StartRound != -1 || !IsHumanSeat(competitor.Partner[0]) || competitor.Morale < GetPlayer(competitor.Partner[0]).Morale || GetPlayer(competitor.Partner[0]).Compet[0].StartRound != -1)
								{
									if (competitor.Rating != -1)
									{
										TournamentInfo info = SetCurrentEntry(competitor.Rating);
										isCup = Categories[info.Category].LevelInfo == CategoryKind.Tie;
									}
									if (!isCup)
									{
										CMenu menu = OpenTopMenu("BoardDraw", true);
										if (menu != null)
										{
											menu.Params.SetValue(1, FindTourNumber(i, -1) + 1);
											menu.Params.SetValue(2, 1);
											shown = true;
										}
									}
								}
								ApplyTraining(competitor);
								// Training is applied before returning. Because IsDoubles was set
								// earlier, a resumed call passes over this competitor.
								if (!isCup && shown)
								{
									return DayResult.Cool;
								}
							}
						}
						ActiveSchedule.RoundIndex = 1;
					}
				}
				ActiveSchedule.RoundIndex = 3;
				// Count walks bracket kinds 0 and 1, and TrnNum walks the slots. Both live in
				// ActiveSchedule, so a return resumes at the same fixture, and TrnNum restarts at
				// 0 when Count advances.
				for (; ActiveSchedule.Count < 2; ActiveSchedule.Count++, ActiveSchedule.TrnNum = 0)
				{
					for (; ActiveSchedule.TrnNum < MaxSlots; ActiveSchedule.TrnNum++)
					{
						if (Brackets2[ActiveSchedule.TrnNum][ActiveSchedule.Count].BnkNum != -1)
						{
							switch (PlayRound(ActiveSchedule.TrnNum, ActiveSchedule.Count, pass != 0))
							{
								case DayResult.Cool:
									return DayResult.Cool;
								// Mild on pass 1 rewinds the day and resets the cursor so the
								// whole day is replayed from the calendar step. On either pass,
								// HumanPlayed is cleared and None is returned.
								case DayResult.Mild:
									if (pass != 0)
									{
										--Calendar.DayOfWeek;
										ActiveSchedule.RoundIndex = 0;
										ActiveSchedule.Count = ActiveSchedule.TrnNum = 0;
									}
									ActiveSchedule.HumanPlayed = false;
									return DayResult.None;
							}
						}
					}
				}
				// The cursor is reset after each pass so the next pass or day starts at the first
				// stage.
				ActiveSchedule.Count = 0;
				ActiveSchedule.RoundIndex = 0;
			}
			PrepareRoundPlayers();
			// allDone turns false when any competitor has an entered fixture whose Round is still
			// 0.
			bool allDone = true;
			for (int i = 0; i < PlayerCount2; ++i)
			{
				Competitor competitor = GetPlayerAt(i, -1);
				for (int j = 0; j < 2; ++j)
				{
					Competition compet = competitor.Compet[j];
					if (compet.StartRound != -1 && Brackets2[(int)compet.StartRound][j].Round == 0)
					{
						allDone = false;
					}
				}
			}
			// Without HumanPlayed, allDone is forced false, so the day-7 checks below treat the
			// day as unfinished.
			CAssert.Check(ActiveSchedule.HumanPlayed || allDone, "");
			if (!ActiveSchedule.HumanPlayed)
			{
				allDone = false;
			}
			bool humanPlayedToday = ActiveSchedule.HumanPlayed;
			// On day 7, HumanPlayed is saved for the next week close's news choice and then
			// cleared.
			if (Calendar.DayOfWeek == 7 && (!allDone || viewCpuMatch))
			{
				ConfigStore.Config.SetBool("WT_Sav", "HumanPlayed", ActiveSchedule.HumanPlayed);
				ActiveSchedule.HumanPlayed = false;
			}
			if (Calendar.DayOfWeek == 7 && ((humanPlayedToday && !allDone) || viewCpuMatch))
			{
				if (!simulateOnly)
				{
					if (ConfigStore.Config.GetBool("Game", "AutoWeeklySave", true) || Bracket == Bracket4.Down)
					{
						// The autosave rotates Phase through 0, 1, 2, so Phase 2 wraps to slot 0
						// and the file becomes "Tour" plus AchievementBaseId plus the slot.
						Calendar.Phase = (byte)((Calendar.Phase + 1) % 3);
						int slot = Calendar.Phase;
						string fileName = "Tour" + (AchievementBaseId + slot) + ".sav";
						SaveWorld(fileName, SaveKind.Zero);
					}
				}
				return DayResult.None;
			}
			// DayByDay mode returns after each day.
			if (ConfigStore.Config.GetBool("WT_Static", "DayByDay", false))
			{
				return DayResult.None;
			}
			// Warm marks day 7 with fixtures left. Other cases loop into the next day.
			if (Calendar.DayOfWeek == 7 && !allDone)
			{
				return DayResult.Warm;
			}
		}
	}

	/// <summary>
	/// For each active player, a CPU competitor with no Rating and no Fatigue choice picks Fatigue
	/// as the strongest of skills 37..41 and then recovers. Next, rest is updated for anyone still
	/// competing or for humans flagged CanPlay. Idle injured humans with zero NbTrainingHour
	/// recover instead and lose the injury flag.
	/// </summary>
	internal void PrepareRoundPlayers()
	{
		SettleFlights();
		for (int i = 0; i < ActiveCount; ++i)
		{
			int tourNum = ActiveIndices[i];
			CAssert.Check(tourNum != -1, "");
			Competitor competitor = GetPlayer(tourNum);
			CPlayerBnk bank = GetPlayerBank(tourNum);
			if (!competitor.Human)
			{
				if (competitor.Rating == -1 && competitor.Fatigue == -1)
				{
					for (int skill = 37; skill <= 41; ++skill)
					{
						// Ties go to the style's skill. For example, skills 37..41 of 5, 8, 8, 3,
						// 8 with the style skill 41 give 38, then 41.
						if (competitor.Fatigue == -1 || bank.Skill[skill] > bank.Skill[competitor.Fatigue])
						{
							competitor.Fatigue = (sbyte)skill;
						}
						else if (bank.Skill[skill] == bank.Skill[competitor.Fatigue] && skill == (int)StyleTable[(byte)bank.Style])
						{
							competitor.Fatigue = (sbyte)skill;
						}
					}
				}
				RecoverPlayer(bank, false, true);
			}
			if (CanStillCompete(competitor, false))
			{
				UpdateRest(competitor.TourNum, true);
			}
			else if (competitor.Human)
			{
				CoachState.PlayerState state = GetZoneCell(competitor);
				if (state.CanPlay)
				{
					UpdateRest(competitor.TourNum, true);
				}
				else if (state.HasInjury && competitor.NbTrainingHour == 0)
				{
					RecoverPlayer(bank, true, true);
					state.HasInjury = false;
				}
			}
		}
		ByeCount = 0;
	}

	/// <summary>
	/// rest is 6 minus Confidence. A negative value gains 1 and is then floored at 0, and the whole
	/// part (with 0.1 slack) is added to NbTrainingHour. Confidence 2.5 adds 3, and Confidence 6.5
	/// adds 0.
	/// </summary>
	internal void UpdateRest(int tourNum, bool recover = true)
	{
		Competitor competitor = GetPlayer(tourNum);
		float rest;
		// A human seat with Confidence set moves SessionCount up to today's absolute day, so
		// ApplyTraining's elapsed span starts no earlier than today.
		if (competitor.Confidence != 0f && IsHumanSeat(tourNum))
		{
			CoachState.PlayerState state = GetZoneCell(competitor);
			state.Settings.SessionCount = UnityEngine.Mathf.Max(state.Settings.SessionCount, Calendar.Humidity + Calendar.StartOffset * 52 * 7);
		}
		rest = 6 - competitor.Confidence;
		competitor.Confidence = 0f;
		if (rest < 0f)
		{
			++rest;
		}
		if (rest < 0f)
		{
			rest = 0f;
		}
		if (IsHumanSeat(tourNum))
		{
			CPlayerBnk bank = GetPlayerBank(tourNum);
			CoachState.PlayerState state = GetZoneCell(competitor);
			// A human seat recovers only if it is already flagged HasInjury with zero
			// NbTrainingHour. The flag is then set either way.
			if (recover && competitor.NbTrainingHour == 0 && state.HasInjury)
			{
				RecoverPlayer(bank, false, true);
			}
			state.HasInjury = true;
		}
		competitor.NbTrainingHour += (sbyte)UnityEngine.Mathf.FloorToInt(rest + 0.1f);
	}

	/// <summary>
	/// Tie categories hand off to ResolveRoundResults. A Walkover category, once NbMatch*2 reaches
	/// the draw size and exactly Draw/2-1 rounds remain, ranks each draw half by record, moves the
	/// top two of each half on and eliminates the rest. It returns true only in those two cases.
	/// </summary>
	internal bool ProcessDrawStage(int trnNum, int kind)
	{
		Fixture fixture = Brackets2[trnNum][kind];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[info.Category];
		if (category.LevelInfo == CategoryKind.Tie)
		{
			return ResolveRoundResults(trnNum, kind);
		}
		else if (category.LevelInfo == CategoryKind.Walkover)
		{
			if (fixture.NbMatch * 2 >= info.Draw[kind])
			{
				if (fixture.NbRound - fixture.Round == info.Draw[kind] / 2 - 1)
				{
					for (int i = 0; i < info.Draw[kind]; ++i)
					{
						DrawBuffer[i] = fixture.GetPlayer(i);
					}
					for (int i = 0; i < 2; ++i)
					{
						// The halves split the draw size: with a draw of 8, half 0 covers
						// positions 0..3 and half 1 covers 4..7.
						int first = (i != 0) ? info.Draw[kind] >> 1 : 0;
						int last = (i != 0) ? info.Draw[kind] : (info.Draw[kind] >> 1);
						for (int j = first; j < last - 1; ++j)
						{
							for (int k = j + 1; k < last; ++k)
							{
								int seedA = GetPlayer(DrawBuffer[j]).Compet[kind].Seed;
								int seedB = GetPlayer(DrawBuffer[k]).Compet[kind].Seed;
								DrawEntry entryA = info.SetScores[kind][seedA];
								DrawEntry entryB = info.SetScores[kind][seedB];
								// The order puts more WinnerSets first, then fewer LoserPoints,
								// then more WinnerPoints, sorted by pairwise swaps within the
								// half.
								if (entryB.WinnerSets > entryA.WinnerSets || (entryB.WinnerSets == entryA.WinnerSets && (entryB.LoserPoints < entryA.LoserPoints || (entryB.LoserPoints == entryA.LoserPoints && entryB.WinnerPoints > entryA.WinnerPoints))))
								{
									ConfigStore.Swap(ref DrawBuffer[j], ref DrawBuffer[k]);
								}
							}
						}
						// From base 2*Rounds[…], the top of half 0 goes to base and its runner-up
						// to base+3. The top of half 1 goes to base+2 and its runner-up to base+1.
						int baseSlot = fixture.Rounds[fixture.NbRound - fixture.Round] * 2;
						SeedGrid[0, 0] = baseSlot + i;
						SeedGrid[0, 1] = DrawBuffer[i + first];
						SeedGrid[1, 0] = baseSlot + 3 - i;
						SeedGrid[1, 1] = DrawBuffer[1 - i + first];
						for (int j = 0; j < 2; ++j)
						{
							fixture.SetPlayer(SeedGrid[j, 0], SeedGrid[j, 1]);
							// Round is raised by one only while the Skill0 notice opens for a
							// human seat or human doubles partner, then restored.
							++fixture.Round;
							if (IsHumanSeat(SeedGrid[j, 1]))
							{
								OpenMenu(MessageKind.Skill0, trnNum, kind, SeedGrid[j, 1], 0f, 0f, false);
							}
							else if (kind == 1 && IsHumanSeat(GetPlayer(SeedGrid[j, 1]).Partner[0]))
							{
								OpenMenu(MessageKind.Skill0, trnNum, kind, GetPlayer(SeedGrid[j, 1]).Partner[0], 0f, 0f, false);
							}
							--fixture.Round;
						}
						// Places three and beyond in each half are eliminated with code 10. Human
						// seats also clear four achievement stats, one of them chosen by court as
						// 12 + court.
						for (int j = first + 2; j < last; ++j)
						{
							EliminatePlayer(DrawBuffer[j], kind, 10, false, false, false);
							if (IsHumanSeat(DrawBuffer[j]))
							{
								Competitor competitor = GetPlayer(DrawBuffer[j]);
								int court = (int)info.GetCourt();
								ClearAchievementStat(competitor, AchievementStat.WinStreak, category.Tour, kind);
								ClearAchievementStat(competitor, AchievementStat.MatchStreak, category.Tour, kind);
								ClearAchievementStat(competitor, (AchievementStat)(12 + court), category.Tour, kind);
								ClearAchievementStat(competitor, AchievementStat.SetStreak, category.Tour, kind);
							}
						}
					}
					return true;
				}
			}
			else
			{
				CAssert.Check(fixture.Round <= 2, "");
			}
		}
		return false;
	}

	/// <summary>
	/// Closes out both competitions of a competitor. The kind j with j^1 == skipKind is only
	/// checked for blocking, so skipKind 0 leaves doubles, 1 leaves singles, and the default 2
	/// processes both. It returns true when neither kind is blocked, after clearing Rating when it
	/// matches a finished tournament or the competitor is CPU; otherwise it returns whether a
	/// qualification happened.
	/// </summary>
	internal bool ApplyMatchResult(int tourNum, bool force = false, int skipKind = 2)
	{
		Competitor competitor = GetPlayer(tourNum);
		CPlayerBnk bank = GetPlayerBank(tourNum);
		bool qualified = false;
		ArrayUtil.Clear(PlayedFlags);
		ArrayUtil.Clear(BlockedFlags);
		ArrayUtil.Fill(PairedIds, -1, -1);
		for (int j = 0; j < 2; ++j)
		{
			Competition compet = competitor.Compet[j];
			// Max keeps the index valid when StartRound is -1. Every branch that reads the fixture
			// checks StartRound first.
			Fixture fixture = Brackets2[UnityEngine.Mathf.Max(0, compet.StartRound)][j];
			if (skipKind == (j ^ 1))
			{
				if (compet.StartRound != -1 && fixture.Round == 0)
				{
					TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
					CategoryInfo category = Categories[info.Category];
					if (fixture.Qualif && compet.LostRound == 0 && category.LevelInfo != CategoryKind.Tie)
					{
						BlockedFlags[j] = true;
					}
				}
				else if (compet.StartRound != -1 || compet.IsSuspended)
				{
					CAssert.Check(compet.StartRound == -1 || fixture.Round != 0, "");
					BlockedFlags[j] = true;
				}
			}
			else
			{
				// compet.IsJunior marks that slot 0 was already written. Once set, later calls
				// skip the rotation and merge into slot 0 below.
				PlayedFlags[j] = compet.IsJunior;
				if (!force || compet.StartRound != -1)
				{
					if (!compet.IsJunior)
					{
						// The history rotates so slot i takes i-1 and the old slot 51 becomes slot
						// 0, which is then overwritten from PlaceholderPlayer.
						MatchState oldest = bank.Gear[j][51];
						for (int i = 51; i > 0; --i)
						{
							bank.Gear[j][i] = bank.Gear[j][i - 1];
						}
						bank.Gear[j][0] = oldest;
					}
					PlaceholderPlayer.Reset();
					PlaceholderPlayer.LostRound = compet.LostRound;
					PlaceholderPlayer.Partner = competitor.Partner[0];
					if (compet.HasFlag(Competition.CompetitionFlag.Locked2))
					{
						PlaceholderPlayer.Set(MatchState.MatchFlags.Pinned);
					}
					if (compet.StartRound != -1 && (fixture.Round == 0 || force))
					{
						TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
						CategoryInfo category = Categories[info.Category];
						// A doubles player who retired without a lost round takes the partner's
						// LostRound.
						if (compet.LostRound == -1 && compet.IsRetired && j == 1 && competitor.Partner[0] != -1)
						{
							Debug.LogWarning("Doubles Player won a match but didn't get a lost round!");
							PlaceholderPlayer.LostRound = compet.LostRound = GetPlayer(competitor.Partner[0]).Compet[j].LostRound;
						}
						if (compet.LostRound == -1)
						{
							compet.IsRetired = false;
						}
						if (fixture.Qualif)
						{
							PlaceholderPlayer.Set(MatchState.MatchFlags.Ready);
							if (compet.LostRound == 0 && category.LevelInfo != CategoryKind.Tie)
							{
								BlockedFlags[j] = true;
								qualified = true;
							}
						}
						PlaceholderPlayer.Seed = fixture.BnkNum;
						PairedIds[j] = fixture.BnkNum;
						CAssert.Check(fixture.BnkNum != -1, "");
						// A competitor not retired, without the title (0) and without code 10, is
						// set to NbRound, which selects SetRanks column 7 below.
						if (!compet.IsRetired && compet.LostRound != 0 && compet.LostRound != 10)
						{
							compet.LostRound = fixture.NbRound;
						}
						if (compet.LostRound != 10)
						{
							for (int k = 0; k < 2; ++k)
							{
								for (int l = 0; l < 2; ++l)
								{
									if (compet.LostRound == fixture.NbRound)
									{
										PlaceholderPlayer.Points[k][l] = category.SetRanks[k][l][fixture.Qualif ? 1 : 0][7];
									}
									else
									{
										PlaceholderPlayer.Points[k][l] = category.SetRanks[k][l][fixture.Qualif ? 1 : 0][compet.LostRound];
										if (compet.HasFlag(Competition.CompetitionFlag.Locked2))
										{
											PlaceholderPlayer.Points[k][l] = (short)RoundUpMagnitude(UnityEngine.Mathf.RoundToInt(PlaceholderPlayer.Points[k][l] * 0.75f), 3, 5);
										}
									}
									PlaceholderPlayer.Kinds[k][l] = 0;
									// For an active competition, stored Stages are added to the
									// points (only outside qualifying). Otherwise Kinds are copied
									// from the Gear entry DrawSeeds[0] back when it is Ready.
									// Stages are reset to -1 in all cases.
									if (compet.IsActive)
									{
										if (compet.Stages[k][l] != -1)
										{
											CAssert.Check(!fixture.Qualif, "");
											PlaceholderPlayer.Points[k][l] += compet.Stages[k][l];
										}
										else if (!PlayedFlags[j] && bank.Gear[j][info.DrawSeeds[0]].HasFlag(MatchState.MatchFlags.Ready))
										{
											PlaceholderPlayer.Kinds[k][l] = (sbyte)bank.Gear[j][info.DrawSeeds[0]].Points[k][l];
										}
									}
									compet.Stages[k][l] = -1;
								}
							}
							// A main-draw title adds Reputation. For humans it completes the goal
							// when Ranking is set, Discipline is 1, the goal competition matches,
							// the category rank is within the goal rank, and the tour is 0 or the
							// goal tour is Any.
							if (compet.LostRound == 0 && !fixture.Qualif)
							{
								compet.Reputation += category.SetRanks[0][0][0][0] * category.TopBonus * ReputationWeights[8];
								if (competitor.Human)
								{
									CoachState.PlayerState state = GetZoneCell(competitor);
									if (state.Ranking != 0 && competitor.Discipline == 1 && state.GoalCompet == j && (sbyte)category.TypeRank <= (sbyte)state.GoalRank)
									{
										if ((sbyte)category.Tour == 0 || state.GoalTour == TourLevel.Any)
										{
											state.GoalDone = true;
										}
									}
								}
							}
						}
						if (fixture.Qualif)
						{
							CAssert.Check(PlaceholderPlayer.LostRound >= 0 && PlaceholderPlayer.LostRound < info.StageGains.Length, "Wrong lost round (Q)");
							PlaceholderPlayer.Gain = PlaceholderPlayer.LostRound >= 0 ? info.StageGains[PlaceholderPlayer.LostRound] : 0;
						}
						else if (category.LevelInfo == CategoryKind.Walkover)
						{
							if (compet.Seed >= 0)
							{
								DrawEntry entry = info.SetScores[j][compet.Seed];
								if (compet.LostRound < info.NbRound[j])
								{
									PlaceholderPlayer.Gain = info.Gain[compet.LostRound];
								}
								// Walkover pay adds a bonus per set won and an extra step. With
								// NbRound 3, LostRound 1 and WinnerSets 2, it is Gain[1] +
								// 2*Gain[3] + Gain[4]. Points also rise by SetRanks column 3 per
								// set won and column 7 per set lost.
								PlaceholderPlayer.Gain += info.Gain[info.NbRound[j]] * entry.WinnerSets + info.Gain[info.NbRound[j] + 1];
								for (int k = 0; k < 2; ++k)
								{
									for (int l = 0; l < 2; ++l)
									{
										PlaceholderPlayer.Points[k][l] += (short)(category.SetRanks[k][l][0][3] * entry.WinnerSets);
										PlaceholderPlayer.Points[k][l] += (short)(category.SetRanks[k][l][0][7] * entry.LoserSets);
									}
								}
							}
						}
						else
						{
							CAssert.Check(PlaceholderPlayer.LostRound >= 0, "No lost round");
							PlaceholderPlayer.Gain = PlaceholderPlayer.LostRound >= 0 ? info.Gain[PlaceholderPlayer.LostRound] : 0;
						}
						// SurfaceCode 8364 scales gain by 1.2 and 163 by 1.5, doubles then keep a
						// fifth, and juniors get 0. For example, 1000 at code 163 in doubles gives
						// 1500, then 300.
						if (info.SurfaceCode == 8364)
						{
							PlaceholderPlayer.Gain = (int)( PlaceholderPlayer.Gain * 1.2f );
                        }
                        else if (info.SurfaceCode == 163)
						{
							PlaceholderPlayer.Gain = (int)( PlaceholderPlayer.Gain * 1.5f );
                        }
                        if (j == 1)
						{
							PlaceholderPlayer.Gain = (int)(PlaceholderPlayer.Gain * 0.2f);
						}
						if (bank.IsJunior())
						{
							PlaceholderPlayer.Gain = 0;
						}
						// The gain is added to both Stats rows of the tour, and a main-draw title
						// also bumps the TypeRank counter.
						for (int i = 0; i < 2; ++i)
						{
							compet.Stats[(sbyte)category.Tour][i].Gain += PlaceholderPlayer.Gain;
							if (compet.LostRound == 0 && !fixture.Qualif)
							{
								compet.Stats[(sbyte)category.Tour][i].StatFlags[(sbyte)category.TypeRank] += 1;
							}
						}
						if (!bank.IsJunior())
						{
							DistributeIncome(competitor, PlaceholderPlayer.Gain, info.Category, fixture.Qualif);
						}
						bool wasDoubles = competitor.Compet[0].IsDoubles;
						compet.Flags = 0;
						compet.StartRound = -1;
						compet.LostRound = -1;
						// The competition entry is reset. Compet[0].IsDoubles keeps its value
						// unless this call qualified, which clears it.
						competitor.Compet[0].IsDoubles = qualified ? false : wasDoubles;
					}
					else
					{
						if (compet.StartRound != -1 || compet.IsSuspended)
						{
							CAssert.Check(compet.StartRound == -1 || fixture.Round != 0, "");
							BlockedFlags[j] = true;
						}
						PlaceholderPlayer.Seed = -1;
						PlaceholderPlayer.Gain = 0;
					}
					// An unforced doubles pass with neither kind blocked clears
					// Compet[0].IsDoubles, which lets DoRound's draw check run again for this
					// competitor.
					if (!force && j == 1 && !BlockedFlags[j] && !BlockedFlags[j ^ 1])
					{
						competitor.Compet[0].IsDoubles = false;
					}
					// Scans this kind's slots for a forced-rank tournament that the earlier Gear
					// position admits. It sets the surface flag, and if no seed is set yet, the
					// placeholder becomes that entry with LostRound 11.
					for (int i = 0; i < MaxSlots; ++i)
					{
						Fixture slot = Brackets2[i][j];
						if (slot.BnkNum != -1)
						{
							if (slot.Round == 0 || force)
							{
								if (!slot.Qualif)
								{
									TournamentInfo slotInfo = SetCurrentEntry(slot.BnkNum);
									CategoryInfo slotCategory = Categories[slotInfo.Category];
									if (slotCategory.LevelInfo != CategoryKind.Walkover || PlaceholderPlayer.Seed == slot.BnkNum)
									{
										int pos = bank.Gear[j][1 + slotInfo.DrawSeeds[0]].Pos[(sbyte)slotCategory.Tour][0];
										if (slotCategory.ForcedRank)
										{
											if ((pos < slotInfo.SeedRanks[j] && pos != -1) || slotCategory.LevelInfo == CategoryKind.Walkover)
											{
												PlaceholderPlayer.Set(slotCategory.GetSurfaceKind());
												if (PlaceholderPlayer.Seed != -1)
												{
													break;
												}
												PlaceholderPlayer.Seed = slot.BnkNum;
												PlaceholderPlayer.LostRound = 11;
												break;
											}
										}
									}
								}
							}
						}
					}
					compet.IsJunior = true;
					// The placeholder replaces slot 0 on the first write or when slot 0 is empty.
					// Otherwise a Ready placeholder's points go to Stages when the kind is
					// blocked, or are added to slot 0.
					if (!PlayedFlags[j] || bank.Gear[j][0].Seed == -1)
					{
						bank.Gear[j][0].CopyFrom(PlaceholderPlayer);
					}
					else if (PlaceholderPlayer.HasFlag(MatchState.MatchFlags.Ready))
					{
						for (int i = 0; i < 2; ++i)
						{
							for (int k = 0; k < 2; ++k)
							{
								if (BlockedFlags[j])
								{
									compet.Stages[i][k] = (sbyte)PlaceholderPlayer.Points[i][k];
								}
								else
								{
									bank.Gear[j][0].Points[i][k] += PlaceholderPlayer.Points[i][k];
								}
							}
						}
					}
				}
			}
		}
		if (!BlockedFlags[0] && !BlockedFlags[1])
		{
			if (competitor.Rating == PairedIds[0] || competitor.Rating == PairedIds[1])
			{
				CAssert.Check(PairedIds[0] == -1 || PairedIds[0] == competitor.Rating || PlayedFlags[1], "");
				CAssert.Check(PairedIds[1] == -1 || PairedIds[1] == competitor.Rating || PlayedFlags[0], "");
				competitor.Rating = -1;
			}
			else if (!competitor.Human)
			{
				competitor.Rating = -1;
			}
			return true;
		}
		return qualified;
	}

	/// <summary>
	/// Computes the same gain as ApplyMatchResult without the Walkover set bonus. For Walkover,
	/// lostRound is capped at NbRound, so lostRound 5 with NbRound 3 pays Gain[3] before the
	/// surface and doubles scaling.
	/// </summary>
	internal int GetMatchGain(TournamentInfo info, bool qualif, int kind, int lostRound)
	{
		CategoryInfo category = Categories[info.Category];
		int gain;
		if (qualif)
		{
			CAssert.Check(lostRound >= 0 && lostRound < info.StageGains.Length, "Wrong lost round (Q)");
			gain = lostRound >= 0 ? info.StageGains[lostRound] : 0;
		}
		else if (category.LevelInfo == CategoryKind.Walkover)
		{
			if (lostRound < info.NbRound[kind])
			{
				gain = info.Gain[lostRound];
			}
			else
			{
				gain = info.Gain[info.NbRound[kind]];
			}
		}
		else
		{
			CAssert.Check(lostRound >= 0, "No lost round");
			gain = lostRound >= 0 ? info.Gain[lostRound] : 0;
		}
		if (info.SurfaceCode == 8364)
		{
			gain = (int)(gain * 1.2f);
        }
        else if (info.SurfaceCode == 163)
		{
			gain = (int)(gain * 1.5f);
        }
        if (kind == 1)
		{
			gain = (int)(gain * 0.2f);
		}
		return gain;
	}

	/// <summary>
	/// Decays skills by the Form days. The daily factor comes from config (default 0.999) with its
	/// loss enlarged by Talent[2]/4000, so 0.999 with talent 2000 becomes 0.9985. Each skill's
	/// SkillAgeGroup selects the base, mental or physical factor (group 0 is untouched), and Form
	/// returns to 0 so the days are not applied twice.
	/// </summary>
	internal void ApplyAgeDecay(int tourNum)
	{
		Competitor competitor = GetPlayer(tourNum);
		CPlayerBnk bank = GetPlayerBank(tourNum);
		float decay = ConfigStore.Config.GetFloat("WT_Training", AgeDifficultyNames[Calendar.Difficulty], 0.999f);
		decay = 1f - (1f - decay) * (1f + bank.Talent[2] / 4000f);
		CAssert.Check(competitor.Form >= 0, "");
		AgeDecayFactors[0] = UnityEngine.Mathf.Pow(decay, (float)competitor.Form);
		// The mental factor sits halfway to 1, and fatigue moves it closer. Decay 0.998 gives
		// 0.999, and with FatigueLevel 1 and SlowMentalDrop 0.5 it becomes 0.9995.
		float mentalDecay = (1f + decay) * 0.5f;
		if (bank.FatigueLevel != 0f)
		{
			mentalDecay += (1f - mentalDecay) * bank.FatigueLevel * ConfigStore.Config.GetFloat("WT_OldAge", "SlowMentalDrop", 0.5f);
		}
		AgeDecayFactors[1] = UnityEngine.Mathf.Pow(mentalDecay, (float)competitor.Form);
		// The physical factor drops below the base by FatigueLevel times AgeDecayRate.
		float physicalDecay = decay - bank.FatigueLevel * AgeDecayRate;
		AgeDecayFactors[2] = UnityEngine.Mathf.Pow(physicalDecay, (float)competitor.Form);
		for (int i = 0; i < 42; ++i)
		{
			if (SkillAgeGroup[i] != 0)
			{
				bank.Skill[i] = bank.Skill[i] * AgeDecayFactors[SkillAgeGroup[i] - 1];
			}
		}
		competitor.Form = 0;
	}
}
