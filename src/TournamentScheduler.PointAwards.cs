/*
 * Handles the season rollover and the awarding of ranking points and prize gains to players.
 * AdvanceSeason works out which player slots are active for a year from each bank's career dates.
 * It rebuilds ActiveIndices, ActiveCount and JuniorCount, opens messages for human players and
 * breaks partnerships that no longer hold. SimulateTournament iterates the ActiveIndices list that
 * AdvanceSeason builds. It refills each active bank's weekly Gear history from stored rank tables,
 * then replays every tournament draw and calls AwardPoints for each loser and each final winner.
 * AwardPoints records the stage reached, the points and the gain into one week's MatchState, and
 * ResetPlayer returns a slot to its defaults.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	internal void AdvanceSeason(MatchStage stage = MatchStage.Opening, int rankLimit = -1)
	{
		int index;
		// The Final stage works on year StartYear - 1, and the other stages on StartYear +
		// StartOffset; for example, StartYear 2000 with StartOffset 3 gives 2003.
		int yearOffset = (stage == MatchStage.Final) ? -1 : this.Calendar.StartOffset;
		int previousActive = this.ActiveCount;
		int activeBefore = this.ActiveCount;
		int year = this.Calendar.StartYear + yearOffset;
		bool newYear = false;
		// Late reloads the tournament and player data and resets every slot; activity is then
		// decided only by BestRank against rankLimit, with no career-date checks.
		if (stage == MatchStage.Late)
		{
			this.LoadTournament(ConfigStore.Config.ena("WT_Static", "WTA", false), true, false, 2);
			this.LoadPlayers(null, GameEvent.Completed, false);
			this.ResetAllPlayers();
		}
		else
		{
			// Once the calendar has reached week 52, and StartOffset is still below MaxYear2, the
			// year moves forward by one and newYear records that.
			if (this.Calendar.Week >= 52 && this.Calendar.StartOffset < TournamentScheduler.MaxYear2)
			{
				year++;
				newYear = true;
			}
			if (stage == MatchStage.Opening)
			{
				CAssert.Check(this.Calendar.Week >= 52, "");
				this.RunYearlyCycle(false);
				this.FillChecksumRange(year, this.Calendar.StartYear, 1, this.GroupSeeds[this.TourIndex], true, -1);
			}
			this.JuniorCount = 0;
			CPlayerBnk mainPlayer = this.GetBankAt(0, -1);
			// Years remaining in the main player's career: career start plus career length minus
			// year. For example, 2000 + 10 - 2010 gives 0, which takes the end-of-career branch
			// below.
			int yearsLeft = mainPlayer.BirthAndCareerDates[4] + mainPlayer.BirthAndCareerDates[5] - year;
			ConfigStore.Config.eni("WT_Intern", "NbYearLeft", (double)yearsLeft);
			if (yearsLeft != 0)
			{
				if (stage == MatchStage.Opening && (!global::GameSettings.m_pDevMode.cmf() || global::GameSettings.m_DevModeTest == 0))
				{
					ConfigStore.Config.eng("WT_Intern", "MainPlayerOldAge", mainPlayer.GetAge(false) + 1 >= this.OldAgeEnd);
					this.OpenMenu(MessageKind.Skill30, -1, -1, (int)mainPlayer.TourNum, yearsLeft, 0f, false);
				}
			}
			else if (stage == MatchStage.Opening)
			{
				ConfigStore.Config.eng("WT_Sav", "GameOver", mainPlayer.BirthAndCareerDates[5] >= TournamentScheduler.MaxYear2);
				this.OpenMenu((this.GameMode3 == GameMode2.Season) ? MessageKind.Skill34 : MessageKind.Skill35, -1, -1, (int)mainPlayer.TourNum, (mainPlayer.BirthAndCareerDates[5] < TournamentScheduler.MaxYear2) ? 1f : 0f, 0f, false);
				if (ConfigStore.Config.ena("WT_Sav", "GameOver", true))
				{
					// On game over the method returns here, so ActiveIndices and the active flags
					// keep their previous values.
					this.Calendar.IsLeap = true;
					if (this.GameMode3 == GameMode2.Season)
					{
						this.GameMode3 = GameMode2.Career;
					}
					return;
				}
				// Without game over, every bank in the first PlayerCount2 slots gets one extra
				// career year. In Season mode the rank entry for that new year is then either the
				// -2 marker or a value recomputed from the player's zone cell.
				for (int playerSlot = 0; playerSlot < this.PlayerCount2; playerSlot++)
				{
					CPlayerBnk bank = this.GetBankAt(playerSlot, -1);
					bank.BirthAndCareerDates[5]++;
					if (this.GameMode3 == GameMode2.Season)
					{
						this.OpenMenu(MessageKind.Skill36, -1, -1, (int)bank.TourNum, playerSlot, 0f, false);
						if (ConfigStore.Config.ena("WT_Intern", "KeepSameStrength", true))
						{
							// The index BirthAndCareerDates[5] - 1 is the year that was just added
							// by the increment above.
							bank.RankPerYear[bank.BirthAndCareerDates[5] - 1] = -2f;
						}
						else
						{
							Competitor competitor = this.GetPlayerAt(playerSlot, -1);
							CoachState.PlayerState zone = this.GetZoneCell(competitor);
							bank.RankPerYear[bank.BirthAndCareerDates[5] - 1] = zone.FormScore = bank.GetRankInYearOffset(zone.ExtraRounds);
							bank.ResetRank();
							bank.ComputeSkills(-3, zone.FormScore);
						}
					}
				}
			}
			else
			{
				// The main player's career ends at year (yearsLeft is 0), so taking one off year
				// keeps them inside the year < endYear window tested below.
				year--;
			}
		}
		// ActiveCount is rebuilt from zero by the loop below, which fills ActiveIndices as it
		// goes.
		this.ActiveCount = 0;
		this.ResetShuffledIds();
		int freeSlots = 0;
		int yearOffCount = 0;
		// Slots are walked from the highest index down, so ActiveIndices lists larger player
		// indices first.
		for (index = ((stage == MatchStage.Late) ? this.ActivePlayerCount : this.PlayerCount3) - 1; index >= 0; index--)
		{
			CPlayerBnk bank = this.GetPlayerBank(index);
			Competitor competitor = this.GetPlayer(index);
			bool wasActive = competitor.Active;
			if (stage == MatchStage.Late)
			{
				competitor.Active = (bank.BestRank <= rankLimit);
			}
			else
			{
				// A career start of 0 marks an empty slot. It is counted toward freeSlots and
				// skipped, so its Active flag is left unchanged.
				if (bank.BirthAndCareerDates[4] == 0)
				{
					freeSlots++;
					continue;
				}
				int startYear = (int)bank.GetCareerStartYear();
				if (stage == MatchStage.Final)
				{
					startYear--;
				}
				int endYear = competitor.HasFlag(Competitor.PlayerFlags.Reserved) ? (bank.BirthAndCareerDates[4] - 4 + 4) : (bank.BirthAndCareerDates[4] + bank.BirthAndCareerDates[5]);
				// A player is active for years in [startYear, endYear). For example, startYear
				// 2001 with dates 2000 + 5 gives endYear 2005, so the player is active from 2001
				// to 2004.
				competitor.Active = (year < endYear && year >= startYear);
				// In the Final stage, a player in the last career year whose rank entry for that
				// year holds -3 is forced to be inactive.
				if (stage == MatchStage.Final && year - bank.BirthAndCareerDates[4] == bank.BirthAndCareerDates[5] - 1 && bank.RankPerYear[bank.BirthAndCareerDates[5] - 1] == -3f)
				{
					CAssert.Check(false, "");
					competitor.Active = false;
				}
			}
			if (competitor.Active)
			{
				// A player who has just become active, having been inactive before, gets a ranking
				// update.
				if (stage != MatchStage.Late && !wasActive)
				{
					this.UpdatePlayerRanking(bank, true, -1);
				}
				if (newYear && stage == MatchStage.Opening && !competitor.Active && year == bank.BirthAndCareerDates[4])
				{
					for (int rankKind = 0; rankKind < 2; rankKind++)
					{
						for (int compet = 0; compet < 2; compet++)
						{
							for (int column = 0; column < 2; column++)
							{
								competitor.Compet[compet].Rank[rankKind][column].Pos = -1;
							}
						}
					}
				}
				// SpareCounter stores the player's position in ActiveIndices. Inactive slots get
				// -2 or -1 instead.
				this.ActiveIndices[this.ActiveCount] = (short)index;
				bank.SpareCounter = this.ActiveCount++;
				competitor.LastYear = (year == bank.BirthAndCareerDates[4] + bank.BirthAndCareerDates[5] - 1);
				if (stage != MatchStage.Late)
				{
					// Both junior states are captured before UpdateAgeStatus so that a change from
					// junior to senior can be detected and reported.
					bool wasJuniorOnly = bank.IsJuniorOnly();
					bool wasJunior = bank.IsJunior();
					bank.UpdateAgeStatus(year);
					if (stage == MatchStage.Opening && competitor.Human && wasJuniorOnly && !bank.IsJuniorOnly())
					{
						this.OpenMenu(MessageKind.Skill42, -1, -1, (int)competitor.TourNum, 1f, 0f, false);
					}
					if (wasJunior && !bank.IsJunior() && competitor.Human)
					{
						this.ClearLeagueTournaments(competitor);
					}
				}
				if (bank.IsJunior())
				{
					this.JuniorCount++;
				}
				if (stage == MatchStage.Late)
				{
					bank.Rank = bank.BestRank;
				}
				// In the final career year, a current Rank worse than that year's rank sets
				// ConditionLevel below 1. For example, yearRank 5 with Rank 15 gives (10/20)
				// raised to LastYearRankExponent.
				if (competitor.LastYear)
				{
					int yearRank = (int)bank.GetYearRank(year - bank.BirthAndCareerDates[4] - 1, false, true);
					if (bank.Rank > yearRank)
					{
						bank.ConditionLevel = Mathf.Pow((yearRank + 5f) / (bank.Rank + 5f), LastYearRankExponent);
					}
				}
				// A Rank of -1 marks a year off: the player stays in ActiveIndices but is
				// suspended and counted in yearOffCount.
				competitor.Suspended = (bank.Rank == -1);
				if (competitor.Suspended)
				{
					yearOffCount++;
				}
				if (!competitor.Human && stage != MatchStage.Final)
				{
					bank.ResetPotential(false);
				}
			}
			else
			{
				competitor.Suspended = true;
				// In the Opening stage, partnership cleanup is deferred by marking SpareCounter
				// with -2. The split messages below can then still see the inactive partner linked
				// before the links are cleared.
				if (stage == MatchStage.Opening)
				{
					bank.SpareCounter = -2;
					if (competitor.Human && competitor.Morale != 0)
					{
						this.OpenMenu(MessageKind.Skill32, -1, -1, index, 2f, 0f, false);
					}
				}
				else
				{
					bank.SpareCounter = -1;
					if (stage != MatchStage.Late)
					{
						// In the other stages, links are dropped at once in both slots, but only
						// when the partner is not human.
						for (int slot = 0; slot < 2; slot++)
						{
							if (competitor.Partner[slot] != -1)
							{
								Competitor partner = this.GetPlayer((int)competitor.Partner[slot]);
								// Partnerships are symmetric: the partner's entry in the same slot
								// must point back to this index.
								CAssert.Check(partner.Partner[slot] == (short)index, "");
								if (!partner.Human)
								{
									partner.Partner[slot] = -1;
									competitor.Partner[slot] = -1;
								}
							}
						}
					}
				}
			}
		}
		Debug.Log("==========================================================\n");
		if (stage != MatchStage.Late)
		{
			Debug.LogFormat("\tNbFreePlayerSlot = {0} ; m_FreePlayerSlotsAll[m_Wind] = {1}\n", new object[]
			{
				freeSlots,
				this.FreePlayerSlots[this.TourIndex]
			});
			// The number of empty slots counted here must match the stored free-slot count for the
			// current tour.
			CAssert.Check(freeSlots == this.FreePlayerSlots[this.TourIndex], "");
		}
		if (stage != MatchStage.Late)
		{
			// Juniors are recounted through ActiveIndices to check the running JuniorCount kept in
			// the main loop.
			int juniorTotal = 0;
			for (index = 0; index < this.ActiveCount; index++)
			{
				int playerIndex = (int)this.ActiveIndices[index];
				CAssert.Check(playerIndex != -1, "");
				if (this.GetPlayerBank(playerIndex).IsJunior())
				{
					juniorTotal++;
				}
			}
			CAssert.Check(juniorTotal == this.JuniorCount, "");
		}
		if (stage == MatchStage.Late)
		{
			// The seeding key is 10000 - BestRank, so a better (smaller) rank gives a larger key;
			// for example, BestRank 3 gives 9997. Every active player is also made non-human here.
			for (index = 0; index < this.ActiveCount; index++)
			{
				int playerIndex = (int)this.ActiveIndices[index];
				Competitor competitor = this.GetPlayer(playerIndex);
				CPlayerBnk bank = this.GetPlayerBank(playerIndex);
				RankEntry entry = competitor.Compet[0].Rank[0][0];
				competitor.Human = false;
				entry.TotalPoint = (ushort)(10000 - bank.BestRank);
				entry.TotalBonus = (ushort)bank.BirthAndCareerDates[4];
				entry.Group3 = 0;
				this.SetSeedCell(TourLevel.Seeded, index, 0, 0, playerIndex);
			}
			this.SortSeeds(TourLevel.Seeded, 0, 0, null);
			for (index = 0; index < this.ActiveCount; index++)
			{
				// After sorting, Order takes the sorted position and Pos the zero-based best
				// rank.
				int playerIndex = this.RankTables[0][index].Counts[0][0][0];
				Competitor competitor = this.GetPlayer(playerIndex);
				CPlayerBnk bank = this.GetPlayerBank(playerIndex);
				RankEntry entry = competitor.Compet[0].Rank[0][0];
				entry.Order = (short)index;
				entry.Pos = (short)(bank.BestRank - 1);
				// After sorting, TotalPoint is reused for junior years plus career start, and
				// Delta adds career length minus one to it.
				entry.TotalPoint = (ushort)(bank.GetJuniorYears() + bank.BirthAndCareerDates[4]);
				entry.Delta = (short)(entry.TotalPoint + bank.BirthAndCareerDates[5] - 1);
				entry.Group3 = (byte)(this.FirstYears[this.TourIndex] - (bank.BirthAndCareerDates[2] + 14));
			}
			ConfigStore.Config.eni("WT_Intern", "NbPlayersActive", (double)this.ActiveCount);
		}
		else if (stage != MatchStage.Final)
		{
			// Doubles partnerships (Partner slot 1) are dissolved with a message when the partner
			// is inactive (code 0). They are also dissolved when exactly one of the pair is
			// junior, with code 2 if the partner is the junior and 1 otherwise.
			for (index = 0; index < this.PlayerCount2; index++)
			{
				Competitor competitor = this.GetPlayerAt(index, -1);
				if (competitor.Partner[1] != -1)
				{
					Competitor partner = this.GetPlayer((int)competitor.Partner[1]);
					CPlayerBnk bank = this.GetBankAt(index, -1);
					CPlayerBnk partnerBank = this.GetPlayerBank((int)competitor.Partner[1]);
					bool split = true;
					if (!partner.Active)
					{
						this.OpenMenu(MessageKind.Skill31, -1, -1, (int)competitor.TourNum, 0f, 0f, false);
					}
					else if (partnerBank.Junior ^ bank.Junior)
					{
						this.OpenMenu(MessageKind.Skill31, -1, -1, (int)competitor.TourNum, partnerBank.Junior ? 2f : 1f, 0f, false);
					}
					else
					{
						split = false;
					}
					if (split)
					{
						this.MergeEntryFlags((int)competitor.TourNum, -1);
						if (partner.Human)
						{
							this.MergeEntryFlags((int)partner.TourNum, -1);
						}
						partner.Partner[1] = -1;
						competitor.Partner[1] = -1;
					}
				}
			}
			if (stage == MatchStage.Opening)
			{
				// These are the deferred Opening cleanups marked -2 above; both partner slots are
				// now cleared whether or not the partner is human.
				for (index = this.PlayerCount3 - 1; index >= 0; index--)
				{
					CPlayerBnk bank = this.GetPlayerBank(index);
					Competitor competitor = this.GetPlayer(index);
					if (bank.SpareCounter == -2)
					{
						bank.SpareCounter = -1;
						for (int slot = 0; slot < 2; slot++)
						{
							if (competitor.Partner[slot] != -1)
							{
								Competitor partner = this.GetPlayer((int)competitor.Partner[slot]);
								CAssert.Check(partner.Partner[slot] == (short)index, "");
								partner.Partner[slot] = -1;
								competitor.Partner[slot] = -1;
							}
						}
					}
				}
			}
			// New active players mean pending state is reset. The comparison uses the count from
			// before the rebuild.
			if (this.ActiveCount > activeBefore)
			{
				this.ResetPending();
			}
		}
		// A change in the number of active players during Opening reruns the season with
		// RankPhase.None.
		if (stage == MatchStage.Opening && previousActive != this.ActiveCount)
		{
			this.RunSeason(RankPhase.None);
		}
		Debug.LogFormat("\tNb Active Players in Year {0:D} = {1:D} ; NbJunior = {2:D} ; NbPlayerYearOff = {3}\n", new object[]
		{
			year,
			this.ActiveCount,
			this.JuniorCount,
			yearOffCount
		});
	}

	internal void ResetAllPlayers()
	{
		// Only the first PlayerCount3 slots are reset. CachedWeekKey is the value that
		// CountRankedPlayers compares with the current year before it reuses RankedCount.
		for (int i = 0; i < this.PlayerCount3; i++)
		{
			this.ResetPlayer(i, false);
		}
		this.CachedWeekKey = -1;
	}

	internal void ResetPlayer(int index, bool keepSlot = false)
	{
		Competitor competitor = this.GetPlayer(index);
		CPlayerBnk bank = this.GetPlayerBank(index);
		// Restores one slot's competitor and bank to starting values, with TourNum equal to the
		// slot index and no partners.
		competitor.Rating = -1;
		ArrayUtil.FillArray<short>(competitor.Partner, -1, -1);
		competitor.TourNum = (short)index;
		competitor.Flags = 0;
		competitor.Fatigue = -1;
		competitor.Energy = 0f;
		competitor.NbTrainingHour = 0;
		competitor.Form = 0;
		competitor.InCoachCenter = true;
		competitor.Reserved = 0;
		competitor.Rating = -1;
		// Reserved was set to 0 just above, so the location always comes from the origin of
		// Teams[0].
		competitor.CurrentLocation = (short)this.Teams[(int)competitor.Reserved].Origin;
		competitor.InCoachCenter = true;
		competitor.TrainingSurface = 3;
		// TrainingLoad is drawn below ChanceIndexHigh and then made negative with a 20% chance.
		competitor.TrainingLoad = (sbyte)RandomIntBelow(ChanceIndexHigh);
		if (RandomFloat() < 0.2f)
		{
			competitor.TrainingLoad = (sbyte)(-competitor.TrainingLoad);
		}
		for (int compet = 0; compet < 2; compet++)
		{
			Competition competition = competitor.Compet[compet];
			competition.Flags = 0;
			competition.Age = 0;
			competition.Category2 = 0;
			ArrayUtil.FillSignedArray<sbyte>(competition.Stages, -1);
			for (int i = 0; i < competition.Stats.Length; i++)
			{
				foreach (CompetRound round in competition.Stats[i])
				{
					round.Reset();
				}
			}
			competition.Seed = -1;
			competition.LostRound = (competition.StartRound = -1);
			// Both competitions have 52 weekly Gear states, and each one is cleared with an unset
			// Seed.
			for (int week = 0; week < 52; week++)
			{
				bank.Gear[compet][week].Reset();
				bank.Gear[compet][week].Seed = -1;
			}
			competitor.BestRank[compet] = -1;
		}
		// Career length goes back to the value stored in BirthAndCareerDates[6].
		bank.BirthAndCareerDates[5] = bank.BirthAndCareerDates[6];
		bank.ResetRank();
		// Slots at or above ActivePlayerCount are emptied unless keepSlot is set. A career start
		// of 0 is what AdvanceSeason counts as a free slot.
		if (index >= this.ActivePlayerCount && !keepSlot)
		{
			bank.BirthAndCareerDates[4] = 0;
			bank.BirthAndCareerDates[5] = 0;
			bank.Name = string.Empty;
		}
	}

	internal int CountRankedPlayers()
	{
		// Counts the players whose career end falls after StartYear and no later than the current
		// year, and lists their indices in CachedSelection from the highest index down.
		int currentYear = this.Calendar.GetYear();
		if (currentYear == this.CachedWeekKey)
		{
			return this.RankedCount;
		}
		int startYear = this.Calendar.StartYear;
		int previousCount = this.RankedCount;
		this.RankedCount = 0;
		this.CachedSelection = new short[this.PlayerCount3];
		ArrayUtil.FillArray<short>(this.CachedSelection, -1, -1);
		for (int i = this.PlayerCount3 - 1; i >= 0; i--)
		{
			CPlayerBnk bank = this.GetPlayerBank(i);
			int endYear = (int)(bank.BirthAndCareerDates[4] + bank.BirthAndCareerDates[5]);
			// For example, with StartYear 2000 and current year 2005, a bank with dates 1995 + 8
			// (end 2003) is included.
			if (endYear > startYear && endYear <= currentYear)
			{
				this.CachedSelection[this.RankedCount++] = (short)i;
			}
		}
		this.DeckOrder = -1;
		// More retired players than at the previous count trigger ResetPending.
		if (this.RankedCount > previousCount)
		{
			this.ResetPending();
		}
		return this.RankedCount;
	}

	internal void MarkTeamWinners(int year, bool secondBracket)
	{
		// Clears every country's Winner flag, then sets it for the country of each winner in the
		// bracket's last round.
		Bracket2 bracket = this.Brackets[secondBracket ? 1 : 0];
		for (int i = 0; i < CountryCount; i++)
		{
			this.Countries[i].Winner = false;
		}
		// The match count of the last round is the difference between the last two Rounds offsets.
		int count = bracket.Rounds[bracket.NbRound] - bracket.Rounds[bracket.NbRound - 1];
		// Years from StartOffset onward read the live bracket and its teams; earlier years read
		// the stored MatchTree and Indexes for that year.
		Match2[] matches = (year >= this.Calendar.StartOffset) ? bracket.Match : bracket.MatchTree[year];
		for (int j = 0; j < count; j++)
		{
			Match2 match = matches[j + bracket.Rounds[bracket.NbRound - 1]];
			if (match.Winner != -1)
			{
				int player = (int)match.Player[(int)match.Winner];
				int country = (year >= this.Calendar.StartOffset) ? ((int)bracket.Team[player].Country) : ((int)bracket.Indexes[year][player]);
				this.Countries[country].Winner = true;
			}
		}
	}

	internal void SimulateTournament()
	{
		CoachState team = this.Teams[this.CurrentTeamIndex];
		// Week 0 of both Gear sides is saved for the current team's players, because the rebuild
		// below overwrites it. It is restored at the end after a one-week shift.
		MatchState[][] savedWeeks = global::ArrayFactory.CreateFeCellGrid(9, 2);
		for (int i = 0; i < team.PlayerCount; i++)
		{
			CPlayerBnk bank = this.GetBankAt(i, -1);
			for (int side = 0; side < 2; side++)
			{
				savedWeeks[i][side].CopyFrom(bank.Gear[side][0]);
			}
		}
		// Holds rank positions that fall outside the 52 Gear slots: 2 levels x ActiveCount x 2
		// sides x 4 passes. For example, ActiveCount 10, level 1, active 3, side 1 and pass 2 give
		// index 80 + 28 + 2 = 110.
		short[] positions = new short[this.ActiveCount * 16];
		ArrayUtil.FillArray<short>(positions, -1, -1);
		for (int active = 0; active < this.ActiveCount; active++)
		{
			int playerIndex = (int)this.ActiveIndices[active];
			CAssert.Check(playerIndex != -1, "");
			CPlayerBnk bank = this.GetPlayerBank(playerIndex);
			ArrayUtil.ClearArray<BankSnapshot>(PairBuffer);
			int loadedYear = -1;
			for (int side = 0; side < 2; side++)
			{
				bank.Gear[side][0].Reset();
			}
			// Pass 0 reads last year's weeks from the current week to 51, and pass 3 reads this
			// year's weeks before the current week. Passes 1 and 2 store single positions for the
			// weeks one and two before the current week.
			for (int pass = 0; pass < 4; pass++)
			{
				if (pass >= 1 && pass <= 2)
				{
					int year = this.Calendar.StartOffset - 1;
					int week = this.Calendar.Week - pass;
					if (week < 0)
					{
						year--;
						week += 52;
						if (loadedYear != year)
						{
							for (int level = 0; level < 2; level++)
							{
								if (year >= 0)
								{
									PairBuffer[level] = this.FindRankTable(playerIndex, (TourLevel)level, year);
								}
								else
								{
									PairBuffer[level] = null;
								}
							}
							loadedYear = year;
						}
					}
					for (int level = 0; level < 2; level++)
					{
						if (PairBuffer[level] != null)
						{
							for (int side = 0; side < 2; side++)
							{
								positions[level * this.ActiveCount * 8 + (active * 2 + side) * 4 + pass] = PairBuffer[level].Groups[week][side][0].Pos;
							}
						}
					}
				}
				else
				{
					int year = this.Calendar.StartOffset - 1 + ((pass != 0) ? 1 : 0);
					if (year >= 0)
					{
						for (int level = 0; level < 2; level++)
						{
							PairBuffer[level] = this.FindRankTable(playerIndex, (TourLevel)level, year);
						}
						if (PairBuffer[0] != null || PairBuffer[1] != null)
						{
							int firstWeek;
							int lastWeek;
							if (pass == 0)
							{
								firstWeek = this.Calendar.Week;
								lastWeek = 51;
							}
							else
							{
								firstWeek = 0;
								lastWeek = this.Calendar.Week - 1;
							}
							int week = firstWeek;
							int target = lastWeek;
							// week moves forward while target moves back, so each Gear slot holds
							// the data from that many weeks ago. For example, with Week 10, pass 3
							// maps week 9 to slot 1 and week 0 to slot 10. Pass 0 maps week 51 to
							// slot 11 and sends week 10 to positions column 0.
							while (week <= lastWeek)
							{
								for (int side = 0; side < 2; side++)
								{
									MatchState state = bank.Gear[side][(target + 1) % 52];
									state.Reset();
									if (target + 1 >= 52)
									{
										for (int level = 0; level < 2; level++)
										{
											if (PairBuffer[level] != null)
											{
												positions[level * this.ActiveCount * 8 + (active * 2 + side) * 4] = PairBuffer[level].Groups[week][side][0].Pos;
											}
										}
									}
									else
									{
										for (int column = 0; column < 2; column++)
										{
											for (int level = 0; level < 2; level++)
											{
												if (PairBuffer[level] != null)
												{
													state.Pos[level][column] = PairBuffer[level].Groups[week][side][column].Pos;
												}
											}
										}
									}
								}
								week++;
								target--;
							}
						}
					}
				}
			}
		}
		// Every tournament is replayed twice: phase selects DrawSeeds[phase] and, for country
		// cups, Brackets[phase].
		for (int phase = 0; phase < 2; phase++)
		{
			int carriedWeek = -1;
			int weekIndex = 0;
			for (int tournament = 0; tournament < this.TournamentCount; tournament++)
			{
				TournamentInfo info = this.SetCurrentEntry(tournament);
				bool drawn = false;
				CategoryInfo category = this.Categories[(int)info.Category];
				for (int side = 0; side < 2; side++)
				{
					bool skip;
					if (category.LevelInfo == CategoryKind.CountryCup)
					{
						skip = !(phase == 0 || this.Brackets[0].NbRound - info.DavisRound <= this.Categories[(int)info.Category].Qualif[0].NbRound);
					}
					else
					{
						skip = (phase != 0 && category.Qualif[side].Draw == 0) || (phase == 0 && info.NbRound[side] == 0);
					}
					if (skip)
					{
						continue;
					}
					drawn = true;
					int year = this.Calendar.StartOffset;
					int startWeek = info.Week + ((phase != 0 && category.LevelInfo != CategoryKind.CountryCup) ? -1 : (info.DrawSeeds[phase] - 1));
					// If the draw starts on or after the current week, the latest edition is the
					// one from the previous year.
					if (startWeek >= this.Calendar.Week)
					{
						year--;
					}
					if (carriedWeek == -1)
					{
						// weekIndex is how many weeks back the start lies. For example, Week 10
						// with startWeek 5 gives a raw 56 before FixedMath.WrapIndex applies 52.
						weekIndex = FixedMath.WrapIndex(52 - startWeek + this.Calendar.Week - 1, 52);
					}
					else
					{
						weekIndex = carriedWeek;
						year--;
					}
					if (year >= 0 && info.IsActiveYear(year + this.Calendar.StartYear))
					{
						Fixture fixture = this.BuildDraw(tournament, side, phase != 0, year, 0, false);
						int firstRound = 0;
						// Double elimination: first-round entrants missing from the main round
						// record stage 10, which sets no ranking points. Entrants found there are
						// marked active, and the round loop then starts at the main round (Draw 8
						// gives round 3).
						if (category.LevelInfo == CategoryKind.DoubleElimination)
						{
							int firstCount = fixture.Rounds[1] - fixture.Rounds[0];
							int mainRound = info.Draw[side] / 2 - 1;
							int mainCount = fixture.Rounds[mainRound + 1] - fixture.Rounds[mainRound];
							for (int entrant = 0; entrant < firstCount * 2; entrant++)
							{
								int player = fixture.Match[entrant >> 1].Player[entrant & 1];
								int found;
								for (found = 0; found < mainCount * 2; found++)
								{
									if (player == fixture.Match[fixture.Rounds[mainRound] + (found >> 1)].Player[found & 1])
									{
										break;
									}
								}
								if (found == mainCount * 2)
								{
									this.AwardPoints(player, weekIndex, year, fixture, 10, false, false);
								}
								else
								{
									this.GetPlayerBank(player).IsActive = true;
								}
							}
							firstRound = mainRound;
						}
						for (int round = firstRound; round < fixture.NbRound; round++)
						{
							int matchCount = fixture.Rounds[round + 1] - fixture.Rounds[round];
							int loserRound = round;
							int winnerRound = round + 1;
							// Country cups halve the matches on side 0 and place the result by
							// bracket depth minus DavisRound. Team winners are marked before
							// round-1 points so that AwardPoints can lower the stage for winning
							// countries.
							if (category.LevelInfo == CategoryKind.CountryCup)
							{
								if (side == 0)
								{
									matchCount >>= 1;
								}
								if (phase != 0)
								{
									loserRound = this.Brackets[phase].NbRound - info.DavisRound + (this.Brackets[0].NbRound - this.Brackets[phase].NbRound);
								}
								else
								{
									loserRound = this.Brackets[0].NbRound - info.DavisRound;
								}
								winnerRound = loserRound;
								if (loserRound == 1)
								{
									this.MarkTeamWinners(year, phase != 0);
								}
							}
							for (int m = 0; m < matchCount; m++)
							{
								Match2 match = fixture.Match[fixture.Rounds[round] + m];
								if (match.Winner >= 0)
								{
									int winner = match.Player[(int)match.Winner];
									int loser = match.Player[match.Winner ^ 1];
									// A negative winner is a bye slot, and its opponent must be
									// empty as well; a negative Winner index means the match has
									// no result yet.
									if (winner < 0)
									{
										CAssert.Check(loser < 0, "");
									}
									else
									{
										CPlayerBnk winnerBank = this.GetPlayerBank(winner);
										if (loser >= 0)
										{
											CPlayerBnk loserBank = this.GetPlayerBank(loser);
											winnerBank.IsActive = true;
											// A first-round loser, or a first-round winner by
											// walkover, is flagged inactive. AwardPoints then
											// scores it as having reached stage NbRound.
											if (round == 0)
											{
												loserBank.IsActive = false;
											}
											bool award = true;
											// Consolation draws give no loser points in the
											// second-to-last round or in match 1 of the last
											// round. That match instead awards the winner
											// loserRound and the loser loserRound - 1.
											if (category.LevelInfo == CategoryKind.Consolation)
											{
												if ((round == fixture.NbRound - 1 && m == 1) || round == fixture.NbRound - 2)
												{
													award = false;
												}
											}
											if (award)
											{
												this.AwardPoints(loser, weekIndex, year, fixture, loserRound, false, false);
											}
										}
										else if (round == 0)
										{
											winnerBank.IsActive = false;
										}
										if (round == fixture.NbRound - 1)
										{
											if (category.LevelInfo == CategoryKind.Consolation && m == 1)
											{
												this.AwardPoints(winner, weekIndex, year, fixture, loserRound, false, false);
												this.AwardPoints(loser, weekIndex, year, fixture, loserRound - 1, false, false);
											}
											else
											{
												this.AwardPoints(winner, weekIndex, year, fixture, winnerRound, false, false);
											}
										}
									}
								}
							}
						}
						// Forced-rank categories mark players whose position, read 1 + DrawSeeds
						// weeks further back, is inside SeedRanks. Their Seed is set with the
						// placeholder LostRound 11, which AwardPoints treats as replaceable.
						if (phase == 0 && category.ForcedRank && weekIndex < 52)
						{
							for (int active = 0; active < this.ActiveCount; active++)
							{
								int playerIndex = (int)this.ActiveIndices[active];
								CPlayerBnk bank = this.GetPlayerBank(playerIndex);
								MatchState state = bank.Gear[side][weekIndex];
								int offset = 1 + info.DrawSeeds[phase];
								// Past slot 51 the position comes from the positions buffer. For
								// example, weekIndex 50 with offset 4 gives 54, so the value is
								// read from pass column 2.
								int position = (weekIndex + offset < 52) ? ((int)bank.Gear[side][weekIndex + offset].Pos[(int)(sbyte)category.Tour][0]) : ((int)positions[(sbyte)category.Tour * this.ActiveCount * 8 + (active * 2 + side) * 4 + (weekIndex + offset - 52)]);
								if (position != -1)
								{
									if (position < info.SeedRanks[side] || category.LevelInfo == CategoryKind.DoubleElimination)
									{
										if (category.LevelInfo != CategoryKind.DoubleElimination || state.Seed == fixture.BnkNum)
										{
											state.Set(category.GetSurfaceKind());
											if (state.Seed == -1)
											{
												state.Seed = fixture.BnkNum;
												state.LostRound = 11;
											}
										}
									}
								}
							}
						}
					}
				}
				// A drawn phase-1 tournament in the last two weeks is replayed one year earlier
				// with weekIndex 52 or 53. AwardPoints then skips that week's state but can still
				// add qualifying points DrawSeeds[0] weeks earlier.
				if (drawn && weekIndex <= 1 && phase != 0)
				{
					tournament--;
					carriedWeek = 52 + weekIndex;
				}
				else
				{
					carriedWeek = -1;
				}
			}
		}
		for (int i = 0; i < team.PlayerCount; i++)
		{
			for (int side = 0; side < 2; side++)
			{
				if (this.GetPlayerAt(i, -1).Compet[side].IsJunior)
				{
					CPlayerBnk bank = this.GetBankAt(i, -1);
					// The Gear objects are rotated by one week, with slot 51's object moving to 0.
					// Slot 0 then receives the saved copy, so junior competitions keep their
					// original current week.
					MatchState last = bank.Gear[side][51];
					for (int week = 51; week > 0; week--)
					{
						bank.Gear[side][week] = bank.Gear[side][week - 1];
					}
					bank.Gear[side][0] = last;
					bank.Gear[side][0].CopyFrom(savedWeeks[i][side]);
				}
			}
		}
	}

	internal void AwardPoints(int player, int week, int year, Fixture fixture, int round, bool shared = false, bool forced = false)
	{
		TournamentInfo info = this.SetCurrentEntry((int)fixture.BnkNum);
		CategoryInfo category = this.Categories[(int)info.Category];
		int partner = -1;
		int entrySlot = 0;
		// Seeded doubles and double-elimination draws look up the player's first-round slot to
		// find the partner. A slot that lists the player as partner makes the match player the
		// partner.
		if (fixture.Seeded == 1 || category.LevelInfo == CategoryKind.DoubleElimination)
		{
			int slot;
			for (slot = 0; slot < fixture.Rounds[1] * 2; slot++)
			{
				if (fixture.Match[slot >> 1].Player[slot & 1] == player || fixture.Partner[slot] == player)
				{
					entrySlot = slot;
					break;
				}
			}
			CAssert.Check(slot < fixture.Rounds[1] * 2, "");
			partner = (fixture.Partner[entrySlot] == player) ? ((int)fixture.Match[entrySlot >> 1].Player[entrySlot & 1]) : ((int)fixture.Partner[entrySlot]);
		}
		// Doubles (Seeded 1) run a second pass for the partner, unless the award is shared or no
		// partner was found. The partner takes the player's IsActive value.
		for (int pass = 0; pass < fixture.Seeded + 1; pass++)
		{
			if (pass == 1)
			{
				if (shared || partner == -1)
				{
					break;
				}
				ConfigStore.SwapValues<int>(ref partner, ref player);
				this.GetPlayerBank(player).IsActive = this.GetPlayerBank(partner).IsActive;
			}
			if (this.GetPlayer(player).Active || shared)
			{
				// The stage counts rounds from the end. For example, NbRound 5 with a loss in
				// round 2 gives stage 3; stage 10 is kept as is.
				int stage = (round == 10) ? round : (fixture.NbRound - round);
				if (category.LevelInfo == CategoryKind.CountryCup)
				{
					stage = round;
					if (round == 1 && this.Countries[(int)this.GetPlayerBank(player).Country].Winner)
					{
						stage--;
					}
				}
				Competitor competitor = this.GetPlayer(player);
				CPlayerBnk bank = this.GetPlayerBank(player);
				bool alreadyHeld = false;
				MatchState state = shared ? this.WeekMatchStates[Mathf.Min(51, week)] : bank.Gear[fixture.Seeded][Mathf.Min(51, week)];
				// Exemption removes only the prize gain. It applies to juniors and to retired-zone
				// humans, either by age or while year * 100 + week stays within ExtraCash (year 3,
				// week 20 gives 320).
				bool exempt = bank.IsJunior();
				if (competitor.Human && !exempt)
				{
					CoachState.PlayerState zone = this.GetZoneCell(competitor);
					if (zone.Category == TourLevel.Retired)
					{
						if (zone.ExtraCash == 0)
						{
							if (this.Calendar.StartYear + year <= bank.BirthAndCareerDates[2] + 18)
							{
								exempt = true;
							}
						}
						else if (year * 100 + info.Week <= zone.ExtraCash)
						{
							exempt = true;
						}
					}
				}
				if (forced)
				{
					state.Set((MatchState.MatchFlags)128);
				}
				if (week < 52)
				{
					// A week already holding another tournament's real result is kept as it is. A
					// LostRound 11 placeholder is replaced, and its surface flag is cleared.
					alreadyHeld = (state.Seed != -1 && state.LostRound != 11);
					if (state.Seed == fixture.BnkNum)
					{
						alreadyHeld = false;
					}
					if (!alreadyHeld)
					{
						if (state.Seed != -1 && state.LostRound == 11)
						{
							state.ClearFlag(category.GetSurfaceKind());
						}
						state.Seed = fixture.BnkNum;
						state.LostRound = (sbyte)stage;
						state.Partner = (short)partner;
						if (fixture.Qualif)
						{
							state.Set((MatchState.MatchFlags)1);
						}
					}
				}
				int reachedStage = stage;
				// A player flagged inactive who did not reach stage 0 or 10 is scored at stage
				// NbRound, which reads SetRanks column 7.
				if (category.LevelInfo != CategoryKind.CountryCup && !bank.IsActive && stage != 0 && stage != 10)
				{
					stage = fixture.NbRound;
				}
				if (stage != 10)
				{
					for (int kind = 0; kind < 2; kind++)
					{
						for (int column = 0; column < 2; column++)
						{
							int points;
							if (stage == fixture.NbRound)
							{
								points = category.SetRanks[kind][column][fixture.Qualif ? 1 : 0][7];
							}
							else
							{
								points = category.SetRanks[kind][column][fixture.Qualif ? 1 : 0][stage];
								if (state.HasFlag(MatchState.MatchFlags.Pinned))
								{
									// Pinned weeks scale the points to 75% (100 becomes 75) before
									// RoundUpMagnitude is applied.
									points = (short)RoundUpMagnitude(Mathf.RoundToInt(points * 0.75f), 3, 5);
								}
							}
							if (week < 52)
							{
								if (!alreadyHeld)
								{
									state.Points[kind][column] = (short)points;
								}
								else if (category.LevelInfo != CategoryKind.CountryCup && fixture.Qualif && stage != 0)
								{
									state.Kinds[kind][column] += (sbyte)points;
								}
							}
							// A qualifying stage-0 finish also credits the same tournament's week
							// DrawSeeds[0] earlier. It goes to Points when the current week is out
							// of range or holds another tournament, and to Kinds otherwise.
							if (category.LevelInfo != CategoryKind.CountryCup && fixture.Qualif && stage == 0 && week >= info.DrawSeeds[0])
							{
								int earlierWeek = week - info.DrawSeeds[0];
								if (earlierWeek < 52)
								{
									MatchState earlier = shared ? this.WeekMatchStates[earlierWeek] : bank.Gear[fixture.Seeded][earlierWeek];
									if (earlier.Seed == fixture.BnkNum)
									{
										if (week >= 52 || state.Seed != fixture.BnkNum)
										{
											earlier.Points[kind][column] += (short)points;
										}
										else
										{
											earlier.Kinds[kind][column] = (sbyte)points;
										}
									}
								}
							}
						}
					}
					if (shared && stage == 0 && !fixture.Qualif)
					{
						this.QualifGroups[(int)(sbyte)category.Tour][fixture.Seeded].StatFlags[(int)(sbyte)category.TypeRank]++;
					}
				}
				if (week < 52)
				{
					int gain = 0;
					if (fixture.Qualif)
					{
						gain = (reachedStage >= 0) ? ((int)info.StageGains[reachedStage]) : 0;
					}
					else if (category.LevelInfo == CategoryKind.DoubleElimination)
					{
						int seed = (int)fixture.Seed[entrySlot];
						DrawEntry entry = info.SetScores[fixture.Seeded][seed];
						if (reachedStage < info.NbRound[fixture.Seeded])
						{
							gain = (int)info.Gain[reachedStage];
						}
						// Double elimination adds Gain[NbRound] for each set won plus Gain[NbRound
						// + 1]; for example, NbRound 4 with two sets won gives Gain[4] * 2 +
						// Gain[5].
						gain += (int)(info.Gain[(int)info.NbRound[fixture.Seeded]] * entry.WinnerSets + info.Gain[info.NbRound[fixture.Seeded] + 1]);
						for (int kind = 0; kind < 2; kind++)
						{
							for (int column = 0; column < 2; column++)
							{
								state.Points[kind][column] += (short)(category.SetRanks[kind][column][0][3] * entry.WinnerSets);
								state.Points[kind][column] += (short)(category.SetRanks[kind][column][0][7] * entry.LoserSets);
							}
						}
					}
					else
					{
						gain = (int)info.Gain[reachedStage];
					}
					if (!exempt)
					{
						// The SurfaceCode multipliers and the 0.2 doubles factor are applied in
						// turn, each truncated by the int cast. For example, 1000 under the 1.5
						// code becomes 1500, then 300 for doubles.
						if (info.SurfaceCode == 8364U)
						{
							gain = (int)((float)gain * 1.2f);
						}
						else if (info.SurfaceCode == 163U)
						{
							gain = (int)((float)gain * 1.5f);
						}
						if (fixture.Seeded == 1)
						{
							gain = (int)((float)gain * 0.2f);
						}
						if (shared)
						{
							this.QualifGroups[(int)(sbyte)category.Tour][fixture.Seeded].Gain += gain;
						}
						if (!alreadyHeld)
						{
							state.Gain += gain;
						}
					}
				}
			}
		}
	}
}
