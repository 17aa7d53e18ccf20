/*
 * Script-callable handlers that read and change career state for the coach at
 * Teams[CurrentTeamIndex] and publish it into named ConfigStore.Config sections. Most take
 * positional arguments from a ScriptCall and either write keys into a section or return a value
 * through the call. The per-player PlayerState comes from GetZoneCell. A player's Morale value
 * serves as its index in PlayerStates and as its bit in the slot masks TravelWith and PayFor, so
 * RecruitPlayer and SwapPlayerSlots must keep arrays and bits in step. ScoreWeights, RankRows and
 * DropEntries are fields shared across calls. ComputeHumanRank with the Coach kind clears
 * ScoreWeights so that a later Combined call rebuilds the combined table, and InitTalentTables
 * must run before WriteTalentInfo.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	internal void RecruitPlayer(ScriptHost.ScriptCall call)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		int playerNum = call.Args.GetInt(0);
		Competitor player = GetPlayer(playerNum);
		// Only human players can be removed from a coach; in builds where the assertion does not
		// stop execution, the early return leaves all state unchanged.
		CAssert.Check(player.Human);
		if (!player.Human)
		{
			return;
		}
		CoachState.PlayerState state = GetZoneCell(player);
		// A second argument of 0 means dismissal, which can also lower the coach's
		// StartReputation. Example: reputation 50, Value 100 and Cash 0 give factor 0.375 and a
		// multiplier of 0.875. Cash of -40000 scales factor by max(0, 1 - 1^1.25) = 0, so the
		// multiplier falls to its floor of 0.8.
		if (call.Args.GetInt(1) == 0)
		{
			coach.RoundOffset++;
			CloseContract(playerNum, CareerResult.Dismissed);
			float reputation = GetCompetitionReputation(player);
			if (reputation < state.Value || state.Cash < 0)
			{
				float factor = reputation / state.Value * 0.75f;
				if (state.Cash < 0)
				{
					factor *= Mathf.Max(0f, 1f - Mathf.Pow((0f - (float)state.Cash) / 40000f, 1.25f));
				}
				// With negative cash but high reputation the factor can reach 1 or more, and then
				// StartReputation is left as it is.
				if (factor < 1f)
				{
					coach.StartReputation *= 0.8f + 0.2f * factor;
				}
			}
		}
		if (!player.InCoachCenter)
		{
			int other;
			// Searches for another player, skipping the leaving one at index Morale, who shares
			// the leaving player's SlotIndex. If none is found, other ends equal to PlayerCount.
			for (other = 0; other < coach.PlayerCount && (other == player.Morale || coach.PlayerStates[other].SlotIndex != state.SlotIndex); other++)
			{
			}
			// When no other player shares the slot and it is the selected one, slot 30 and
			// SelectedSlot are both cleared.
			if (other == coach.PlayerCount && coach.SelectedSlot == state.SlotIndex)
			{
				coach.Slots[30].SlotIndex = -1;
				coach.SelectedSlot = -1;
			}
			for (int j = 0; j < 30; j++)
			{
				CoachState.Slot slot = coach.Slots[j];
				if (slot.Num == -1 || slot.SlotIndex != state.SlotIndex)
				{
					continue;
				}
				// With no remaining player on that SlotIndex the slot is detached. Otherwise the
				// remaining player becomes its only traveller and is added to the payers.
				if (other == coach.PlayerCount)
				{
					slot.SlotIndex = -1;
					slot.TravelWith = 0;
					continue;
				}
				slot.TravelWith = (short)(1 << other);
				slot.PayFor |= (short)(1 << other);
			}
		}
		// Removes bit Morale from every used slot's masks and shifts the higher bits down one
		// place, so the bits still match PlayerStates once it is compacted below. Example: Morale
		// 1 and mask 1011b give low part 1b and high part 1000b>>1 = 100b, for a result of 101b.
		for (int k = 0; k < 30; k++)
		{
			CoachState.Slot slot2 = coach.Slots[k];
			int lowMask = ((player.Morale != 0) ? ((1 << player.Morale) - 1) : 0);
			int highMask = ~((1 << player.Morale + 1) - 1);
			if (slot2.Num != -1)
			{
				slot2.TravelWith = (short)((slot2.TravelWith & lowMask) + ((slot2.TravelWith & highMask) >> 1));
				slot2.PayFor = (short)((slot2.PayFor & lowMask) + ((slot2.PayFor & highMask) >> 1));
				// A slot must keep at least one payer, so an emptied PayFor falls back to bit 0.
				if (slot2.PayFor == 0)
				{
					slot2.PayFor = 1;
				}
			}
		}
		// Closes the gap in PlayerStates by moving each later entry down one, then decrements each
		// moved player's Morale to match its new index. The assertion checks that the player sat
		// at index l before the move.
		for (int l = player.Morale + 1; l < coach.PlayerCount; l++)
		{
			ConfigStore.Swap(ref coach.PlayerStates[l - 1], ref coach.PlayerStates[l]);
			Competitor moved = GetPlayer(coach.PlayerStates[l - 1].TourNum);
			CAssert.Check(moved.Human && moved.Morale == l);
			moved.Morale--;
		}
		coach.PlayerCount--;
		player.Human = false;
		player.Promoted = true;
		// Picks a board from the 16 Agendas: the first with Index 0, or otherwise the one with the
		// smallest Index.
		int oldest = -1;
		int m;
		for (m = 0; m < 16; m++)
		{
			if (Agendas[m].Index == 0)
			{
				oldest = m;
				break;
			}
			if (oldest == -1 || Agendas[m].Index < Agendas[oldest].Index)
			{
				oldest = m;
			}
		}
		BoardDisplay board = Agendas[oldest];
		// An occupied board is taken over, so its previous player loses the Promoted flag.
		if (board.Index != 0)
		{
			GetPlayer(board.TourNum).Promoted = false;
		}
		board.TourNum = (short)playerNum;
		board.Index = 52;
		ArrayUtil.Copy(board.Skill, GetPlayerBank(playerNum).Skill);
		ArrayUtil.Copy(board.SkillGain, state.Ratings);
		board.Bias = state.Reach;
		board.Scale = state.Weight;
		// The decremented count is stored under WT_Intern/NbPlayer and the world tour is saved
		// after that, so the saved data includes this change.
		PlayerCount2--;
		ConfigStore.Config.SetNumber("WT_Intern", "NbPlayer", PlayerCount2);
		SaveWorldTour("WorldTour", true, -1);
	}

	internal void WriteNbPlayers(ScriptHost.ScriptCall call)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		// ActiveSlot is also the upper bound that WriteTourResult accepts for a goal index.
		call.Args.ReturnNumber(coach.ActiveSlot);
	}

	internal void WriteTourResult(ScriptHost.ScriptCall call)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		int goalIndex = call.Args.GetInt(0);
		string sectionName = call.Args.GetString(1);
		IniFile.CSection section = ConfigStore.Config.GetSection(sectionName);
		// The unsigned cast rejects negative indices in the same test as the upper bound; for
		// example, -1 becomes a very large uint.
		if ((uint)goalIndex >= coach.ActiveSlot)
		{
			return;
		}
		CoachState.CoachGoal goal = coach.Goals[goalIndex];
		CPlayerBnk bank = GetPlayerBank(goal.GoalScore);
		section.SetString("Name", bank.Name, ConfigStore.Config);
		section.SetString("Country", Countries[bank.Country].Country2, ConfigStore.Config);
		section.SetNumber("TourNum", goal.GoalScore, ConfigStore.Config);
		// Weeks are stored as a running count from Calendar.StartYear with 52 per year. Example:
		// Week 105 gives StartYear + 2 and week 2. Ranks are stored 0-based and written 1-based.
		section.SetNumber("StartYear", goal.Progress.Week / 52 + Calendar.StartYear, ConfigStore.Config);
		section.SetNumber("StartWeek", goal.Progress.Week % 52 + 1, ConfigStore.Config);
		section.SetNumber("StartRankSingle", goal.Progress.Rank[0] + 1, ConfigStore.Config);
		section.SetNumber("StartRankDouble", goal.Progress.Rank[1] + 1, ConfigStore.Config);
		section.SetBool("Junior", goal.Junior, ConfigStore.Config);
		// An ongoing goal has no end record, so the end date is written as -1 and the end ranks
		// come from the player's live positions, using rank table 1 for juniors and 0 otherwise.
		if (goal.Result == CareerResult.Ongoing)
		{
			section.SetNumber("EndYear", -1.0, ConfigStore.Config);
			section.SetNumber("EndWeek", -1.0, ConfigStore.Config);
			Competitor player = GetPlayer(goal.GoalScore);
			section.SetNumber("EndRankSingle", player.Compet[0].Rank[goal.Junior ? 1 : 0][0].Pos + 1, ConfigStore.Config);
			section.SetNumber("EndRankDouble", player.Compet[1].Rank[goal.Junior ? 1 : 0][0].Pos + 1, ConfigStore.Config);
		}
		else
		{
			section.SetNumber("EndYear", goal.End.Week / 52 + Calendar.StartYear, ConfigStore.Config);
			section.SetNumber("EndWeek", goal.End.Week % 52 + 1, ConfigStore.Config);
			section.SetNumber("EndRankSingle", goal.End.Rank[0] + 1, ConfigStore.Config);
			section.SetNumber("EndRankDouble", goal.End.Rank[1] + 1, ConfigStore.Config);
		}
		section.SetNumber("CoachGoalRank", goal.GoalRank, ConfigStore.Config);
		section.SetNumber("CoachGoalType", (double)goal.GoalType, ConfigStore.Config);
		section.SetNumber("CoachComission", goal.PercentForCoach, ConfigStore.Config);
		section.SetNumber("Result", (double)(byte)goal.Result, ConfigStore.Config);
		section.SetNumber("Compet", goal.GoalCompet, ConfigStore.Config);
	}

	internal void SwapPlayerSlots(ScriptHost.ScriptCall call)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		int firstNum = call.Args.GetInt(0);
		int secondNum = call.Args.GetInt(1);
		Competitor first = GetPlayerAt(firstNum, -1);
		Competitor second = GetPlayerAt(secondNum, -1);
		// Swaps the two PlayerStates entries found through each player's Morale, then exchanges
		// the Morale values so each player still points at its own state.
		ConfigStore.Swap(ref coach.PlayerStates[first.Morale], ref coach.PlayerStates[second.Morale]);
		byte morale = first.Morale;
		first.Morale = second.Morale;
		second.Morale = morale;
		int firstBit = 1 << firstNum;
		int secondBit = 1 << secondNum;
		for (int i = 0; i < 31; i++)
		{
			CoachState.Slot slot = coach.Slots[i];
			if (slot.Num != -1)
			{
				// The first bit is saved before it is overwritten, so both bits can be exchanged
				// in place. Without it the second bit would receive the already-changed value. All
				// 31 slots are processed, including slot 30.
				int hadFirst = slot.PayFor & firstBit;
				if ((slot.PayFor & secondBit) != 0)
				{
					slot.PayFor = (short)(slot.PayFor | firstBit);
				}
				else
				{
					slot.PayFor = (short)(slot.PayFor & ~firstBit);
				}
				if (hadFirst != 0)
				{
					slot.PayFor = (short)(slot.PayFor | secondBit);
				}
				else
				{
					slot.PayFor = (short)(slot.PayFor & ~secondBit);
				}
				hadFirst = slot.TravelWith & firstBit;
				if ((slot.TravelWith & secondBit) != 0)
				{
					slot.TravelWith = (short)(slot.TravelWith | firstBit);
				}
				else
				{
					slot.TravelWith = (short)(slot.TravelWith & ~firstBit);
				}
				if (hadFirst != 0)
				{
					slot.TravelWith = (short)(slot.TravelWith | secondBit);
				}
				else
				{
					slot.TravelWith = (short)(slot.TravelWith & ~secondBit);
				}
			}
		}
	}

	internal void GrantPlayerTalent(ScriptHost.ScriptCall call)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		int skill = call.Args.GetInt(0);
		int cost = call.Args.GetInt(1);
		// The skill must not already be owned, and after the cost is deducted StartCash is
		// expected to stay non-negative. The game options are reapplied after the skill mask
		// changes.
		CAssert.Check(!coach.HasSkill((CoachSkill)skill));
		coach.SkillMask |= 1 << skill;
		coach.StartCash -= cost;
		CAssert.Check(coach.StartCash >= 0);
		CGame.GameOptions.ApplyEquipmentState();
	}

	internal int ComputeScore(ScoreKind kind, int competIndex)
	{
		CoachState coach = Teams[CurrentTeamIndex];
		// Every score is for the player returned by GetPlayerAt(0, -1), with round stats from
		// Stats[0][1] of the chosen competition.
		Competitor player = GetPlayerAt(0, -1);
		CoachState.PlayerState state = GetZoneCell(player);
		CompetRound round = player.Compet[competIndex].Stats[0][1];
		switch (kind)
		{
		case ScoreKind.Coach:
			return Mathf.RoundToInt(coach.Fatigue);
		case ScoreKind.Titles:
		{
			int titles = 0;
			// Titles adds the StatFlags counts of every category index below the one
			// ClassifyCategory returns for the main tour.
			for (int j = 0; j < (sbyte)ClassifyCategory(TourLevel.Main); j++)
			{
				titles += round.StatFlags[j];
			}
			return titles;
		}
		case ScoreKind.RecordA:
			// The record kinds read column 2 of RoundStats, which WriteStreaks publishes as the
			// cumulative value.
			return state.RoundStats[0, competIndex, 2, 18];
		case ScoreKind.TopTitles:
			return round.StatFlags[0];
		case ScoreKind.RecordB:
			return state.RoundStats[0, competIndex, 2, 19];
		case ScoreKind.Combined:
		{
			int total = 0;
			// Combined adds every kind from Titles to RecordB, each multiplied by ScoreWeights at
			// its enum value and truncated to int before adding. The weights must already be
			// loaded by ComputeHumanRank.
			for (ScoreKind part = ScoreKind.Titles; part <= ScoreKind.RecordB; part++)
			{
				total += (int)((float)ComputeScore(part, competIndex) * ScoreWeights[(int)part]);
			}
			return total;
		}
		default:
			return 0;
		}
	}

	internal void ComputeHumanRank(ScriptHost.ScriptCall call)
	{
		string[] sections = (IsActive ? AltSectionNames : SectionNames);
		string sectionName = call.Args.GetString(0);
		int competIndex = 0;
		ScoreKind kind = (ScoreKind)call.Args.GetInt(1);
		int entryCount = call.Args.GetInt(2);
		if (kind == ScoreKind.Coach)
		{
			// Clearing the weights here sets ScoreWeights[0] to 0, which triggers the rebuild
			// below the next time Combined is requested.
			ArrayUtil.Clear(ScoreWeights);
		}
		if (kind == ScoreKind.Combined && ScoreWeights[0] == 0f)
		{
			string[] names = new string[101];
			int[] scores = new int[100];
			int count = 0;
			for (int i = 0; i < 6; i++)
			{
				// Loads six weights from sections[5], one key per SectionNames entry, with a
				// default of 1.
				ScoreWeights[i] = ConfigStore.Config.GetFloat(sections[5], SectionNames[i], 1f);
			}
			int maxPlayers = ConfigStore.Config.GetInt(sections[5], "EOG_NbPlayer", 25, true);
			for (int j = 1; j <= 4 && count < 100; j++)
			{
				for (int k = 0; k < maxPlayers; k++)
				{
					// Each name from sections 1 to 4 is read into names[count]. Empty or
					// already-seen names (compared case-insensitively) leave count unchanged, so
					// the next read overwrites that slot.
					string key = "n" + (k + 1).ToString("D2");
					names[count] = ConfigStore.Config.GetString(sections[j], key);
					if (names[count].Length == 0)
					{
						continue;
					}
					int other;
					for (other = 0; other < count && !names[other].Equals(names[count], StringComparison.OrdinalIgnoreCase); other++)
					{
					}
					if (other < count)
					{
						continue;
					}
					key = "s" + (k + 1).ToString("D2");
					// A name's combined score is its weighted score in its own section plus its
					// weighted score at the first matching entry in each of the other three
					// sections.
					float score = (float)ConfigStore.Config.GetInt(sections[j], key, 0, true) * ScoreWeights[j];
					for (other = 1; other <= 4; other++)
					{
						if (other == j)
						{
							continue;
						}
						for (int l = 0; l < maxPlayers; l++)
						{
							key = "n" + (l + 1).ToString("D2");
							if (names[count].Equals(ConfigStore.Config.GetString(sections[other], key), StringComparison.OrdinalIgnoreCase))
							{
								key = "s" + (l + 1).ToString("D2");
								score += (float)ConfigStore.Config.GetInt(sections[other], key, 0, true) * ScoreWeights[other];
								break;
							}
						}
					}
					scores[count] = (int)score;
					if (++count >= 100)
					{
						break;
					}
				}
			}
			// Exchange sort into descending score order; names move with their scores.
			for (int m = 0; m < count; m++)
			{
				for (int n = m + 1; n < count; n++)
				{
					if (scores[m] < scores[n])
					{
						ConfigStore.Swap(ref scores[m], ref scores[n]);
						ConfigStore.Swap(ref names[m], ref names[n]);
					}
				}
			}
			// Only the best maxPlayers names are written back, after sections[5] is cleared, as
			// n01/s01 onward.
			count = Mathf.Min(count, maxPlayers);
			ConfigStore.Config.ClearSection(sections[5], true, true);
			for (int entry = 0; entry < count; entry++)
			{
				string entryKey = "n" + (entry + 1).ToString("D2");
				ConfigStore.Config.SetString(sections[5], Localizer.Intern(entryKey), names[entry]);
				entryKey = "s" + (entry + 1).ToString("D2");
				ConfigStore.Config.SetNumber(sections[5], Localizer.Intern(entryKey), scores[entry]);
			}
		}
		int humanScore = ComputeScore(kind, competIndex);
		int rank;
		// Walks upward from entry entryCount-1 and stops at the first stored score above the
		// human's, which gives the human's position. Example: entryCount 5, s04 = 10, s03 = 30,
		// human 20 gives rank 3. If no score is higher, the rank is 0.
		for (rank = entryCount - 1; rank > 0; rank--)
		{
			string scoreKey = "s" + rank.ToString("D2");
			if (ConfigStore.Config.GetInt(sections[(int)kind], scoreKey, 0, true) > humanScore)
			{
				break;
			}
		}
		ConfigStore.Config.SetNumber(sectionName, "HumanRank", rank);
	}

	internal void WriteRankEntry(ScriptHost.ScriptCall call)
	{
		string[] sections = (IsActive ? AltSectionNames : SectionNames);
		string sectionName = call.Args.GetString(0);
		int entry = call.Args.GetInt(1);
		ScoreKind kind = (ScoreKind)call.Args.GetInt(2);
		int humanEntry = call.Args.GetInt(3);
		if (entry == humanEntry)
		{
			CoachState coach = Teams[CurrentTeamIndex];
			CPlayerBnk bank = GetBankAt(0, -1);
			ConfigStore.Config.SetString(sectionName, "Name", (kind == ScoreKind.Coach) ? coach.CoachName : bank.Name);
			ConfigStore.Config.SetNumber(sectionName, "Score", ComputeScore(kind, 0));
			// For the Coach kind the human row shows the coach name, with the player's name under
			// Players.
			if (kind == ScoreKind.Coach)
			{
				ConfigStore.Config.SetString(sectionName, "Players", bank.Name);
				return;
			}
		}
		else
		{
			// The human occupies index humanEntry, so later entries read the stored entry one
			// before. With humanEntry 3, entry 4 reads s04 and entry 2 reads s03.
			if (entry > humanEntry)
			{
				entry--;
			}
			string key = "s" + (entry + 1).ToString("D2");
			ConfigStore.Config.SetNumber(sectionName, "Score", ConfigStore.Config.GetInt(sections[(int)kind], key, 0, true));
			key = "n" + (entry + 1).ToString("D2");
			ConfigStore.Config.SetString(sectionName, "Name", ConfigStore.Config.GetString(sections[(int)kind], key));
			if (kind == ScoreKind.Coach)
			{
				key = "p" + (entry + 1).ToString("D2");
				ConfigStore.Config.SetString(sectionName, "Players", ConfigStore.Config.GetString(sections[(int)kind], key));
			}
		}
	}

	internal void WriteStreaks(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		int stat = call.Args.GetInt(1);
		int competIndex = call.Args.GetInt(2);
		// The tour is clamped to 0 or 1. Columns 0, 1 and 2 of RoundStats hold the current, best
		// and cumulative values.
		TourLevel tour = (TourLevel)(sbyte)Mathf.Clamp(call.Args.GetInt(3), 0, 1);
		string sectionName = call.Args.GetString(4);
		CoachState.PlayerState state = GetZoneCell(GetPlayer(playerNum));
		ConfigStore.Config.SetNumber(sectionName, "CurrentStreak", state.RoundStats[(int)tour, competIndex, 0, stat]);
		ConfigStore.Config.SetNumber(sectionName, "BestStreak", state.RoundStats[(int)tour, competIndex, 1, stat]);
		ConfigStore.Config.SetNumber(sectionName, "Cumulative", state.RoundStats[(int)tour, competIndex, 2, stat]);
	}

	internal void WriteWeekResults(ScriptHost.ScriptCall call)
	{
		bool outside = call.Args.GetBool(0);
		int kind = call.Args.GetInt(1);
		int mode = call.Args.GetInt(2);
		TourLevel tour = (TourLevel)(sbyte)Mathf.Clamp(call.Args.GetInt(3), 0, 1);
		string sectionName = call.Args.GetString(4);
		int week = Calendar.Week;
		int year = Calendar.StartOffset + Calendar.StartYear;
		// Week 0 or 1 is mapped to week 53 of the previous year before tournaments are matched.
		if (week <= 1)
		{
			week = 53;
			year--;
		}
		int resultCount = 0;
		for (int i = 0; i < TournamentCount; i++)
		{
			TournamentInfo tournament = SetCurrentEntry(i);
			if (tournament.Week + tournament.DrawSeeds[0] != week || !tournament.IsActiveYear(year))
			{
				continue;
			}
			CategoryInfo category = Categories[tournament.Category];
			// The comparison result (TypeRank below the main-tour threshold) must differ from
			// outside. So outside = false keeps lower category ranks and outside = true keeps the
			// rest. Country cups and other tours are excluded.
			if (category.LevelInfo != CategoryKind.CountryCup && (sbyte)category.TypeRank < (sbyte)ClassifyCategory(TourLevel.Main) != outside && category.Tour == tour)
			{
				Fixture fixture = BuildDraw(i, mode, false, Calendar.StartOffset, 0, true);
				if (fixture.NbRound <= 0)
				{
					continue;
				}
				// Result sections are numbered WeekResult00 onward, counting only tournaments
				// whose draw has rounds. The total is written as NbResult.
				string resultSection = "WeekResult" + resultCount.ToString("D2");
				ConfigStore.Config.ClearSection(resultSection, true, true);
				resultCount++;
				Match2 final = fixture.Match[fixture.Rounds[fixture.NbRound - 1]];
				ConfigStore.Config.SetNumber(resultSection, "TrnBnkNum", i);
				ConfigStore.Config.SetString(resultSection, "TrnName", tournament.Name);
				int winnerSide;
				int loserSide;
				if (final.Winner == 0)
				{
					winnerSide = 0;
					loserSide = 1;
				}
				else
				{
					winnerSide = 1;
					loserSide = 0;
				}
				// A negative player number marks a bye. The bank lookup is clamped to 0, and the
				// name is replaced by the DrawBye text.
				CPlayerBnk winner = GetPlayerBank(UnityEngine.Mathf.Max(0, final.Player[winnerSide]));
				CPlayerBnk loser = GetPlayerBank(UnityEngine.Mathf.Max(0, final.Player[loserSide]));
				if (final.Player[winnerSide] >= 0)
				{
					ConfigStore.Config.SetString(resultSection, "Winner", (mode == 0) ? winner.DisplayName : winner.ShortName);
				}
				else
				{
					ConfigStore.Config.SetString(resultSection, "Winner", Localizer2.GetText("DrawBye"));
				}
				if (final.Player[loserSide] >= 0)
				{
					ConfigStore.Config.SetString(resultSection, "Loser", (mode == 0) ? loser.DisplayName : loser.ShortName);
				}
				else
				{
					ConfigStore.Config.SetString(resultSection, "Loser", Localizer2.GetText("DrawBye"));
				}
				ConfigStore.Config.SetNumber(resultSection, "WinnerNum", winner.TourNum);
				ConfigStore.Config.SetNumber(resultSection, "LoserNum", loser.TourNum);
				// Mode 1 also writes each side's partner number, with -1 meaning none; a name is
				// written only when a partner exists.
				if (mode == 1)
				{
					int winnerPartner = fixture.FindPartner(winner.TourNum);
					int loserPartner = fixture.FindPartner(loser.TourNum);
					ConfigStore.Config.SetNumber(resultSection, "WinnerNumP", winnerPartner);
					ConfigStore.Config.SetNumber(resultSection, "LoserNumP", loserPartner);
					if (winnerPartner != -1)
					{
						ConfigStore.Config.SetString(resultSection, "WinnerP", GetPlayerBank(winnerPartner).ShortName);
					}
					if (loserPartner != -1)
					{
						ConfigStore.Config.SetString(resultSection, "LoserP", GetPlayerBank(loserPartner).ShortName);
					}
				}
				ConfigStore.Config.SetString(resultSection, "Score", FormatScore(final, true));
			}
		}
		ConfigStore.Config.SetNumber(sectionName, "NbResult", resultCount);
		// Rises start at (-1, 0) and drops at (-1, 0), so only positive changes can enter the rise
		// list and only negative changes the drop list.
		for (int j = 0; j < 4; j++)
		{
			RankRows[j][0] = (DropEntries[j][0] = -1);
			RankRows[j][1] = (DropEntries[j][1] = 0);
		}
		for (int k = 0; k < ActiveCount; k++)
		{
			// Ranking lists end at the first -1 entry.
			int playerNum = RankTables[0][k].Counts[(int)tour][mode][kind];
			int change = 0;
			if (playerNum == -1)
			{
				break;
			}
			if (mode == 1 && kind == 1)
			{
				Pairing pairing = Pairings[(int)tour][playerNum];
				// Outside the given filter, entries whose position and position-plus-Delta are
				// both 100 or more are skipped. With outside set, only those entries are kept.
				if ((k >= 100 && k + pairing.Delta >= 100) ^ outside)
				{
					continue;
				}
				if (pairing.FirstPlayer != -1)
				{
					change = pairing.Delta;
				}
			}
			else
			{
				Competitor player = GetPlayer(playerNum);
				if (kind == 1)
				{
					if (k >= 100 ^ outside)
					{
						continue;
					}
				}
				else if ((k >= 100 && k + player.Compet[mode].Rank[(int)tour][kind].Delta >= 100) ^ outside)
				{
					continue;
				}
				change = player.Compet[mode].Rank[(int)tour][kind].Delta;
			}
			// Changes of 0 and the value 9999 are not listed.
			if (change == 0 || change == 9999)
			{
				continue;
			}
			// Inserts the change into the four-entry list kept in descending order, shifting lower
			// entries down and dropping the last. Example: rises 5, 3, 0, 0 and change 4 give 5,
			// 4, 3, 0.
			for (int l = 0; l < 4; l++)
			{
				if (change > RankRows[l][1])
				{
					for (int shift = 3; shift > l; shift--)
					{
						RankRows[shift][0] = RankRows[shift - 1][0];
						RankRows[shift][1] = RankRows[shift - 1][1];
					}
					RankRows[l][0] = playerNum;
					RankRows[l][1] = change;
					break;
				}
			}
			// Same insertion for drops, kept from most negative upward.
			for (int m = 0; m < 4; m++)
			{
				if (change < DropEntries[m][1])
				{
					for (int shift2 = 3; shift2 > m; shift2--)
					{
						DropEntries[shift2][0] = DropEntries[shift2 - 1][0];
						DropEntries[shift2][1] = DropEntries[shift2 - 1][1];
					}
					DropEntries[m][0] = playerNum;
					DropEntries[m][1] = change;
					break;
				}
			}
		}
		for (int n = 0; n < 4; n++)
		{
			string riseKey = "Rise" + n.ToString("D2");
			string dropKey = "Drop" + n.ToString("D2");
			ConfigStore.Config.SetNumber(sectionName, Localizer.Intern(riseKey), RankRows[n][0]);
			ConfigStore.Config.SetNumber(sectionName, Localizer.Intern(dropKey), DropEntries[n][0]);
		}
	}

	internal void WriteCompetRank(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		int yearIndex = call.Args.GetInt(1);
		int competIndex = call.Args.GetInt(2);
		string sectionName = call.Args.GetString(3);
		TourLevel tour = (TourLevel)(sbyte)Mathf.Clamp(call.Args.GetInt(4), -1, 1);
		Competitor player = GetPlayer(playerNum);
		CoachState.PlayerState state = GetZoneCell(player);
		CoachState coach = Teams[player.Reserved];
		IniFile.CSection section = ConfigStore.Config.GetSection(sectionName);
		// A year after the current one has no data; Rank -1 and Tour 0 are written.
		if (yearIndex > Calendar.StartOffset)
		{
			section.SetNumber("Rank", -1.0, ConfigStore.Config);
			section.SetNumber("Tour", 0.0, ConfigStore.Config);
			return;
		}
		if (yearIndex == Calendar.StartOffset)
		{
			// For the current year, an Any or Junior request becomes the tour that matches the
			// player's junior status.
			if (tour == TourLevel.Any || tour == TourLevel.Junior)
			{
				tour = ((!GetPlayerBank(playerNum).IsJunior()) ? TourLevel.Main : TourLevel.Junior);
			}
			int titles = 0;
			CompetRound round = player.Compet[competIndex].Stats[(int)tour][0];
			Competition compet = player.Compet[competIndex];
			for (int i = 0; i < (sbyte)ClassifyCategory(tour); i++)
			{
				titles += round.StatFlags[i];
			}
			section.SetNumber("Rank", compet.Rank[(int)tour][0].Pos, ConfigStore.Config);
			section.SetString("Prize", ConfigStore.FormatMoney(compet.Stats[(int)tour][0].Gain), ConfigStore.Config);
			section.SetString("Cash", ConfigStore.FormatMoney(state.Cash), ConfigStore.Config);
			section.SetNumber("NbMainTitle", titles, ConfigStore.Config);
			section.SetNumber("CoachScore", Math.Floor(coach.Fatigue), ConfigStore.Config);
			section.SetNumber("CoachCash", coach.StartCash, ConfigStore.Config);
		}
		else
		{
			// For past years, Any resolves to Junior only when a junior rank (column 4) exists and
			// is lower than the main rank (column 0).
			if (tour == TourLevel.Any)
			{
				tour = ((state.RankHistory[yearIndex][competIndex][4] >= 0 && state.RankHistory[yearIndex][competIndex][4] < state.RankHistory[yearIndex][competIndex][0]) ? TourLevel.Junior : TourLevel.Main);
			}
			else if (tour == TourLevel.Junior && state.RankHistory[yearIndex][competIndex][4] < 0)
			{
				tour = TourLevel.Main;
			}
			// RankHistory columns used: 0 main rank, 1 prize, 2 cash, 3 main titles, 4 junior
			// rank, 5 junior titles.
			int titleColumn;
			int rankColumn;
			if (tour == TourLevel.Main)
			{
				titleColumn = 3;
				rankColumn = 0;
			}
			else
			{
				titleColumn = 5;
				rankColumn = 4;
			}
			int prize = state.RankHistory[yearIndex][competIndex][1];
			int titles2 = state.RankHistory[yearIndex][competIndex][titleColumn];
			// No prize and no rank means no record for that year: Rank -1 is written and the
			// method returns without writing Tour.
			if (prize == 0 && state.RankHistory[yearIndex][competIndex][rankColumn] < 0)
			{
				section.SetNumber("Rank", -1.0, ConfigStore.Config);
				return;
			}
			// Prize and titles are treated as running totals and turned into one year's values by
			// subtracting the previous year. Example: 300 minus 200 gives 100.
			if (yearIndex != 0)
			{
				prize -= state.RankHistory[yearIndex - 1][competIndex][1];
				titles2 -= state.RankHistory[yearIndex - 1][competIndex][titleColumn];
			}
			section.SetNumber("Rank", state.RankHistory[yearIndex][competIndex][rankColumn], ConfigStore.Config);
			section.SetString("Prize", ConfigStore.FormatMoney(prize), ConfigStore.Config);
			section.SetString("Cash", ConfigStore.FormatMoney(state.RankHistory[yearIndex][competIndex][2]), ConfigStore.Config);
			section.SetNumber("NbMainTitle", titles2, ConfigStore.Config);
			section.SetNumber("CoachScore", coach.Scores[yearIndex][0], ConfigStore.Config);
			section.SetNumber("CoachCash", coach.Scores[yearIndex][1], ConfigStore.Config);
		}
		section.SetNumber("Tour", (int)(sbyte)tour, ConfigStore.Config);
	}

	internal void WritePalmares(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		int competIndex = call.Args.GetInt(1);
		string sectionName = call.Args.GetString(2);
		Competitor player = GetPlayer(playerNum);
		CoachState.PlayerState state = (player.Human ? GetZoneCell(player) : null);
		int totalTitles = 0;
		MatchState[][] history = null;
		if (!player.Human)
		{
			// For non-human players the history is rebuilt for each year; the weeks are reversed,
			// so WeekMatchStates[j] ends at week 51 - j.
			history = ArrayUtil.CreateJagged<MatchState>(Calendar.StartOffset + 1, 52);
			for (int i = 0; i <= Calendar.StartOffset; i++)
			{
				RefreshSeats(playerNum, i, competIndex);
				for (int j = 0; j < history[i].Length; j++)
				{
					history[i][52 - j - 1].CopyFrom(WeekMatchStates[j]);
				}
			}
		}
		// k is the tour index, 0 then 1, and selects the Palmares or PalmaresJ keys.
		for (int k = 0; k < 2; k++)
		{
			string label = null;
			for (TypeRankKind rankKind = TypeRankKind.Local; rankKind < TypeRankKind.Exhibition; rankKind = (TypeRankKind)(sbyte)(rankKind + 1))
			{
				int tournamentsWon = 0;
				int titles = 0;
				string list = string.Empty;
				for (int l = 0; l < TournamentCount; l++)
				{
					TournamentInfo tournament = SetCurrentEntry(l);
					CategoryInfo category = Categories[tournament.Category];
					if (category.TypeRank != rankKind || (sbyte)category.Tour != k || category.Rules == null)
					{
						continue;
					}
					// Country cup tournaments count only for the round that is the last round of
					// Brackets[0].
					if (category.LevelInfo == CategoryKind.CountryCup && tournament.DavisRound != Brackets[0].NbRound - 1)
					{
						continue;
					}
					label = category.Rules.GetLabel();
					if (k == 1 && category.Rules.Key == "GrandSlam")
					{
						label = label + " (" + Localizer.Translate("JuniorTag") + ")";
					}
					int wins = 0;
					int week = tournament.Week + tournament.DrawSeeds[0] - 2;
					for (int m = 0; m < Calendar.StartOffset + 1; m++)
					{
						// Human players keep one flat array of weeks, indexed week + year * 52.
						// Non-human players use the rebuilt per-year history.
						MatchState match = (player.Human ? state.Matches[competIndex][week + m * 52] : history[m][week]);
						// A title is a match state for this tournament with LostRound 0 and
						// without the Ready flag.
						if (match.Seed != l || match.LostRound != 0 || match.HasFlag(MatchState.MatchFlags.Ready))
						{
							continue;
						}
						if (wins == 0)
						{
							if (tournamentsWon != 0)
							{
								list += ", ";
							}
							// Builds text like "Name (05, 07)", using two-digit years, with
							// tournaments separated by commas.
							list += $"{tournament.Name} ({(Calendar.StartYear + m) % 100:D2}";
							tournamentsWon++;
						}
						else
						{
							list += $", {(Calendar.StartYear + m) % 100:D2}";
						}
						wins++;
						titles++;
					}
					if (wins != 0)
					{
						list += ")";
					}
				}
				string key = $"{((k != 1) ? "Palmares" : "PalmaresJ")}{(int)rankKind:D2}";
				// NbXX receives the number of wins, while NbTotalTitle adds the number of distinct
				// tournaments won. A rank kind with no titles writes -1. The label under _n comes
				// from the last matching tournament.
				if (tournamentsWon != 0)
				{
					ConfigStore.Config.SetString(sectionName, Localizer.Intern(key), list);
					ConfigStore.Config.SetNumber(sectionName, "Nb" + key, titles);
					totalTitles += tournamentsWon;
				}
				else
				{
					ConfigStore.Config.SetNumber(sectionName, Localizer.Intern(key), -1.0);
				}
				key += "_n";
				ConfigStore.Config.SetString(sectionName, Localizer.Intern(key), label);
			}
		}
		ConfigStore.Config.SetNumber(sectionName, "NbTotalTitle", totalTitles);
	}

	internal void InitTalentTables()
	{
		if (TalentDescValues == null)
		{
			// Two description values per talent for 18 talents, read by WriteTalentInfo at
			// talent*2 and talent*2+1.
			TalentDescValues = new float[36]
			{
				0f, 0f, 0f, 0f, 2.5f, 1.25f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
				0f, 0f, 0f, 0f, 0f, 0f, 20f, 100f, 20f, 0f, 15f, 0f, HumanCashBonus, BaseWage, 5f, 0f,
				10f, 100f, 25f, 0f
			};
			CAssert.Check(TalentDescValues.Length == 36);
			CAssert.Check(FacialBlendshapeIds.Length == 18);
			CAssert.Check(TalentNames.Length == 18);
			// Flag arrays mark the talents listed in ForbiddenTalents and SecondaryTalents.
			ForbiddenOnlineFlags = new bool[18];
			LimbSet[] talents = ForbiddenTalents;
			foreach (LimbSet talent in talents)
			{
				ForbiddenOnlineFlags[(int)talent] = true;
			}
			IsBlocked = new bool[18];
			talents = SecondaryTalents;
			foreach (LimbSet talent2 in talents)
			{
				IsBlocked[(int)talent2] = true;
			}
		}
	}

	internal void WriteTalentInfo(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		int talent = call.Args.GetInt(1);
		string sectionName = call.Args.GetString(2);
		IniFile.CSection section = ConfigStore.Config.GetSection(sectionName, true, true);
		section.SetNumber("MaxStar", FacialBlendshapeIds[talent], ConfigStore.Config);
		if (playerNum >= 0)
		{
			CPlayerBnk bank = GetPlayerBank(playerNum);
			// Talent is stored as a percentage and shown as stars. Example: 60 with a maximum of 5
			// gives 3. A negative playerNum skips this value.
			section.SetNumber("NbStar", bank.Talent[talent] * FacialBlendshapeIds[talent] / 100f, ConfigStore.Config);
		}
		string talentName = TalentNames[talent];
		// The name is returned through the call when it has an output; otherwise it is set as host
		// text.
		if (call.Args.Host.Output != null)
		{
			call.Args.ReturnString(talentName, -1, false);
		}
		else
		{
			call.Args.Host.SetText(talentName);
		}
		section.SetNumber("TalentDescNum1", TalentDescValues[talent * 2], ConfigStore.Config);
		section.SetNumber("TalentDescNum2", TalentDescValues[talent * 2 + 1], ConfigStore.Config);
		section.SetBool("ForbiddenOnline", ForbiddenOnlineFlags[talent], ConfigStore.Config);
	}

	internal void SetPlayerTalent(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		int talentIndex = call.Args.GetInt(1);
		int value = call.Args.GetInt(2);
		CPlayerBnk bank = GetPlayerBank(playerNum);
		LimbSet talent = (LimbSet)talentIndex;
		if (talent == LimbSet.StartRank)
		{
			// A non-positive value stores 30000 as StartRank.
			bank.StartRank = ((value > 0) ? ((short)value) : ((short)30000));
		}
		else if (talentIndex < 18)
		{
			// This is the inverse of the star conversion: 3 stars of 5 become 60. Indices from 18
			// upward are stored unscaled.
			bank.Talent[talentIndex] = (float)value * 100f / (float)FacialBlendshapeIds[talentIndex];
		}
		else
		{
			bank.Talent[talentIndex] = value;
		}
	}

	internal void EnrollPlayer(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		bool junior = call.Args.GetDouble(1) != 0.0;
		CPlayerBnk bank = GetPlayerBank(playerNum);
		bool flag = ((call.Args.Count > 2) ? call.Args.GetBool(2) : false);
		// Juniors always use 14 years; otherwise the fourth argument or DefaultCoachLevel is used.
		// BirthAndCareerDates[2] is set to entry 4 minus that amount.
		int years = (junior ? 14 : ((call.Args.Count > 3) ? call.Args.GetInt(3) : DefaultCoachLevel));
		bank.BirthAndCareerDates[2] = (short)(bank.BirthAndCareerDates[4] - years);
		SetCurHumanPlayerOptionsByPlayerOptions(playerNum, junior, flag);
		// Age status is recomputed for the current year, StartYear + StartOffset.
		bank.UpdateAgeStatus(Calendar.StartYear + Calendar.StartOffset);
	}

	internal void SetPlayerCountry(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		// The country is looked up by its medium code, with "unknown" as the fallback.
		GetPlayerBank(playerNum).Country = (short)FindCountryIndex(call.Args.GetString(1), CountryCode.Medium, "unknown");
	}

	internal void SetPlayerName(ScriptHost.ScriptCall call)
	{
		int playerNum = call.Args.GetInt(0);
		CPlayerBnk bank = GetPlayerBank(playerNum);
		bank.Name = call.Args.GetString(1);
		bank.RefreshNames(true);
	}

	internal void WritePlayerStat(ScriptHost.ScriptCall call)
	{
		int month = call.Args.GetInt(0);
		// Months are 1-based, so month 1 reads DaysPerMonth[0].
		call.Args.ReturnNumber(DaysPerMonth[month - 1]);
	}
}
