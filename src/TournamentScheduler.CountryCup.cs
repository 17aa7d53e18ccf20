/*
 * Builds and runs a two-tier team cup between countries, with a main bracket in Brackets[0] and a
 * qualifying bracket in Brackets[1]. MakeDavisCup drives it. At the start of a cup it fills both
 * brackets with countries, either from configured lists and the rankings or from the last cup's
 * results, and calls AssignDrawSlots to seed and randomly place the teams. For each round it picks
 * two players per team, sets host and ground through ChooseGround, and writes the matches into the
 * fixture. SelectBestCandidates ranks a country's computer players, and AssignCountry moves a
 * player into a country that lacks one. SaveTournamentRecord stores one result row in a player's
 * zone cell.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Writes one seven-value row into the competitor's SetStats, indexed by level, category and
	/// event kind. The row holds the season year (StartOffset + StartYear), the current week, then
	/// opponent, score, result, round and extra, each cast to short. Optional arguments stay -1
	/// when omitted. A later call with the same level, category and kind overwrites the row.
	/// </summary>
	internal void SaveTournamentRecord(Competitor competitor, TourLevel level, int category, MatchEventKind kind, int result, int opponent = -1, int score = -1, int round = -1, int extra = -1)
	{
		CoachState.PlayerState state = GetZoneCell(competitor);
		state.SetStats[(sbyte)level, category, (int)kind, 0] = (short)(Calendar.StartOffset + Calendar.StartYear);
		state.SetStats[(sbyte)level, category, (int)kind, 1] = (short)Calendar.Week;
		state.SetStats[(sbyte)level, category, (int)kind, 2] = (short)opponent;
		state.SetStats[(sbyte)level, category, (int)kind, 3] = (short)score;
		state.SetStats[(sbyte)level, category, (int)kind, 4] = (short)result;
		state.SetStats[(sbyte)level, category, (int)kind, 5] = (short)round;
		state.SetStats[(sbyte)level, category, (int)kind, 6] = (short)extra;
	}

	/// <summary>
	/// Places a draw's entries into bracket slots. Seeds are values below Phase &gt;&gt; nbRound
	/// and keep their own slot. In the main draw nbRound is 1, so with Phase 16 the values 0..7 are
	/// seeds. Every other entry goes to a random empty slot. In qualifying, each seed's
	/// neighbouring slots are filled with -2 byes, and the unseeded values are then renumbered to
	/// follow the seeds.
	/// </summary>
	internal void AssignDrawSlots(Fixture fixture)
	{
		int slot;
		Bracket2 bracket = Brackets[fixture.Qualif ? 1u : 0u];
		int nbRound = (fixture.Qualif ? bracket.NbRound : 1);
		foreach (Match2 match in bracket.Match)
		{
			match.Clear();
		}
		// freeSlots counts the empty slots left for unseeded entries. The final assert expects
		// exactly Phase / 2 of them to be used.
		int freeSlots = bracket.Phase >> 1;
		SetMatchPlayers(bracket.Phase, bracket.Phase >> 1, fixture.Match, 0, 0, false, 0);
		for (slot = 0; slot < bracket.Phase; slot++)
		{
			int seed = fixture.GetPlayer(slot);
			if (seed > -1 && seed < bracket.Phase >> nbRound)
			{
				bracket.Match[slot >> 1].Player[slot & 1] = (short)seed;
				bracket.Team[seed].Seed = (sbyte)(seed + 1);
				if (!fixture.Qualif)
				{
					continue;
				}
				// In qualifying, a seed on an even slot blocks the slots after it and a seed on an
				// odd slot blocks those before it. 2^(nbRound−1) − 1 slots are marked -2 in both
				// the fixture and the bracket. Example: nbRound 3 gives three byes, so the seed
				// and its byes fill four slots.
				int step = (((slot & 1) == 0) ? 1 : (-1));
				int offset = step;
				for (int remaining = (1 << nbRound - 1) - 1; remaining > 0; remaining--)
				{
					fixture.SetPlayer(slot + offset, -2);
					bracket.Match[slot + offset >> 1].Player[slot + offset & 1] = -2;
					offset += step;
				}
			}
			else
			{
				// The main draw requires every slot to hold a player.
				CAssert.Check(fixture.Qualif || seed > -1, "");
			}
		}
		for (slot = 0; slot < bracket.Phase; slot++)
		{
			int player = fixture.GetPlayer(slot);
			if ((player > -1 && player < bracket.Phase >> nbRound) || player == -2)
			{
				continue;
			}
			// Draws pick in 1..freeSlots and walks the slots, counting only empty ones (-1), until
			// the pick-th is found. Example: with freeSlots 3 and pick 2, the entry lands in the
			// second empty slot from the start.
			int pick = RandomIntBelow(freeSlots) + 1;
			int target;
			for (target = 0; target < bracket.Phase && pick > 0; target++)
			{
				if (bracket.Match[target >> 1].Player[target & 1] == -1 && --pick == 0)
				{
					bracket.Match[target >> 1].Player[target & 1] = (short)player;
					freeSlots--;
					break;
				}
			}
			// Reaching Phase means no empty slot was found.
			CAssert.Check(target < bracket.Phase, "");
		}
		CAssert.Check(freeSlots == 0, "");
		if (!fixture.Qualif)
		{
			return;
		}
		// Renumbers the unseeded qualifying values to consecutive numbers from Phase >> NbRound,
		// in ascending order of their old values. Each pass takes the smallest value not below the
		// threshold, then raises the threshold past it. Example with seeds 0..7: old values 12, 19
		// and 30 become 8, 9 and 10. Values already renumbered sit below the threshold, so they
		// are not picked again.
		int threshold = bracket.Phase >> bracket.NbRound;
		for (int i = 0; i < bracket.Phase >> 1; i++)
		{
			int bestSlot = -1;
			int bestValue = -1;
			for (int j = 0; j < bracket.Phase; j++)
			{
				int value = bracket.Match[j >> 1].Player[j & 1];
				if (value >= threshold && (bestSlot == -1 || value < bestValue))
				{
					bestSlot = j;
					bestValue = value;
				}
			}
			CAssert.Check(bestSlot != -1, "");
			threshold = bestValue + 1;
			bracket.Match[bestSlot >> 1].Player[bestSlot & 1] = (short)((bracket.Phase >> bracket.NbRound) + i);
		}
	}

	/// <summary>
	/// Collects up to count active players, best score first, into candidates and scores; a lower
	/// score is better, and unused positions stay -1. It skips humans when excludeHumans is set,
	/// players with no tour level, and, when country is not -1, players of other countries. found
	/// counts only entries written into an empty position, and the result compares it with count.
	/// </summary>
	internal bool SelectBestCandidates(TourLevel level, int discipline, int count, int[] candidates, int[] scores, int country, bool excludeHumans)
	{
		int found = 0;
		ArrayUtil.Fill(candidates, -1, -1);
		for (int i = 0; i < ActiveCount; i++)
		{
			int index = ActiveIndices[i];
			if ((IsHumanSeat(index) && excludeHumans) || GetPlayerBank(index).GetTourLevel() == TourLevel.None || (country != -1 && GetPlayerBank(index).Country != country))
			{
				continue;
			}
			// The score starts as the player's rank for the current season. A scheduled conflict
			// sets it to 3000 and a negative rank to 2000, so both fall behind ranked, free
			// players.
			int score = (int)GetPlayerBank(index).GetYearRank(Calendar.StartOffset + Calendar.StartYear, false, true);
			if (HasScheduledConflict(index, false, true))
			{
				score = 3000;
			}
			if (score < 0)
			{
				score = 2000;
			}
			// Applies a penalty when the single/double balance does not suit the discipline: for
			// discipline 1 when balance is at most 0.25, otherwise when it is above 0.25. The
			// score is doubled, a constant is added, and then up to 15 points (discipline 1) or 45
			// points, scaled by how far |balance| exceeds 0.25. Example: discipline 0, rank 50,
			// balance 1.0 gives 100 + 15 + 45 = 160.
			float balance = GetPlayerBank(index).GetSingleDouble(-2);
			if ((balance > 0.25f) ^ (discipline == 1))
			{
				if (discipline == 1)
				{
					score = (int)((float)(score * 2 + 20) + Mathf.Max(0f, Mathf.Abs(balance) - 0.25f) / 0.75f * 15f);
				}
				else
				{
					score = (int)((float)(score * 2 + 15) + Mathf.Max(0f, Mathf.Abs(balance) - 0.25f) / 0.75f * 45f);
				}
			}
			// Inserts into the sorted list. The first empty position takes the player; otherwise
			// the player goes before the first entry with a higher score, shifting the rest right
			// and dropping the last. On equal scores the earlier player stays ahead.
			for (int j = 0; j < count; j++)
			{
				if (candidates[j] == -1)
				{
					candidates[j] = index;
					scores[j] = score;
					found++;
					break;
				}
				if (score < scores[j])
				{
					Array.Copy(candidates, j, candidates, j + 1, count - j - 1);
					Array.Copy(scores, j, scores, j + 1, count - j - 1);
					candidates[j] = index;
					scores[j] = score;
					break;
				}
			}
		}
		return found >= count;
	}

	/// <summary>
	/// Runs only when the given player's country has no players according to CountCountryPlayers.
	/// It then moves a computer player into that country, choosing one whose country has its
	/// Indoor2 flag clear; MakeDavisCup sets that flag for countries placed in the draw. The choice
	/// is kept in that player's zone cell (state.Phase) and reused until the chosen player is
	/// inactive. With noSearch no new player is sought, but a stored one is still moved.
	/// </summary>
	internal void AssignCountry(int index, bool noSearch)
	{
		CPlayerBnk bank = GetBankAt(index, -1);
		int countryPlayers = CountCountryPlayers(bank.Country, false, true);
		if (countryPlayers >= 1)
		{
			return;
		}
		CoachState.PlayerState state = GetZoneCell(GetPlayer(bank.TourNum));
		if (state.Phase != -1 && !GetPlayer(state.Phase).Active)
		{
			state.Phase = -1;
		}
		if (state.Phase == -1 && !noSearch)
		{
			int best = -1;
			for (int i = 0; i < ActiveCount; i++)
			{
				index = ActiveIndices[i];
				if (!IsHumanSeat(index))
				{
					CPlayerBnk candidate = GetPlayerBank(index);
					CPlayerBnk current = GetPlayerBank(best);
					// A later eligible player replaces the current best when its
					// BirthAndCareerDates[4] + [5] sum is at least as large and its BestRank is
					// either larger than the current one's or above 250.
					if (!Countries[candidate.Country].Indoor2 && (best == -1 || (candidate.BirthAndCareerDates[4] + candidate.BirthAndCareerDates[5] >= current.BirthAndCareerDates[4] + current.BirthAndCareerDates[5] && (candidate.BestRank > current.BestRank || candidate.BestRank > 250))))
					{
						best = index;
					}
				}
			}
			state.Phase = (short)best;
		}
		index = state.Phase;
		CAssert.Check((index != -1) | noSearch, "");
		if (index != -1)
		{
			GetPlayerBank(index).Country = bank.Country;
		}
	}

	/// <summary>
	/// Builds one round of the team cup for fixture Brackets2[slot][discipline]; discipline 0
	/// yields four fixture matches per tie and discipline 1 yields one. It decides whether a new
	/// draw is needed and fills the team countries. It then picks two players per team and maps
	/// each tie to fixture matches. Last, it drops the bookings of players who were not chosen.
	/// </summary>
	internal void MakeDavisCup(int slot, int discipline)
	{
		Fixture fixture = Brackets2[slot][discipline];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		Bracket2 bracket = Brackets[fixture.Qualif ? 1u : 0u];
		bool drawMade = false;
		TourLevel level = TourLevel.Main;
		CAssert.Check(bracket.Round != 0 && bracket.NbRound != 0, "");
		Debug.Log("MakeDavis - 1");
		// A bracket Round of 0, or a main bracket at -1 while info.DavisRound is nonzero, ends the
		// call with BnkNum cleared, so no fixture is made.
		if (bracket.Round == 0 || (Brackets[0].Round == -1 && info.DavisRound != 0))
		{
			fixture.BnkNum = -1;
			return;
		}
		// A main bracket at Round -1 starts a new cup, with Phase = 2^NbRound. Qualifying rounds
		// come from the category's first qualifying entry, capped at NbRound − 1, and qualifying
		// Phase is (Phase / 2) << those rounds. Example: NbRound 4 gives Phase 16, and 3
		// qualifying rounds give a qualifying Phase of 64.
		if (Brackets[0].Round == -1)
		{
			CAssert.Check(!fixture.Qualif, "");
			bracket.Phase = 1 << bracket.NbRound;
			Brackets[1].NbRound = Categories[(int)info.Category].Qualif[0].NbRound;
			if (Brackets[1].NbRound >= bracket.NbRound)
			{
				Brackets[1].NbRound = bracket.NbRound - 1;
			}
			Brackets[1].Phase = bracket.Phase >> 1 << Brackets[1].NbRound;
			// With StartOffset 0 or no recorded qualifying round, countries are chosen afresh;
			// otherwise they are carried over from the last cup's results.
			if (Calendar.StartOffset == 0 || Brackets[1].Rounds[0] == -1)
			{
				if (Calendar.StartOffset != 0)
				{
					Debug.Log("Info: Davis Cup seems to be corrupted; trying to reset it...\n");
				}
				int half = Brackets[0].Phase >> 1;
				int[] playerCounts = RankCountries(false);
				// Indoor2 serves here as the marker for a country already placed, so it is cleared
				// for all countries first.
				for (int i = 0; i < CountryCount2; i++)
				{
					Countries[i].Indoor2 = false;
				}
				foreach (Bracket2.TeamEntry mainTeam in bracket.Team)
				{
					mainTeam.Reset();
				}
				foreach (Bracket2.TeamEntry qualifTeam in Brackets[1].Team)
				{
					qualifTeam.Reset();
				}
				// Makes two passes over each position k. Pass 0 takes countries from the lists
				// keyed L01, L02 and so on; pass 1 fills positions still at -1 from the rankings.
				// Main teams use index k for k < Phase. Qualifying teams use k + half for k <
				// qualifying Phase / 2, which leaves the indices below half for the main draw's
				// first-round losers.
				for (int pass = 0; pass < 2; pass++)
				{
					for (int k = 0; k < Mathf.Max(bracket.Phase, Brackets[1].Phase >> 1); k++)
					{
						string key = "L" + (k + 1).ToString("D2");
						for (int l = 0; l < 2; l++)
						{
							if (k >= Brackets[l].Phase >> l)
							{
								continue;
							}
							if (pass == 0)
							{
								string code;
								if (CountryLists[IsActive ? 1u : 0u][l].TryGetValue(key, out IniFile.CEntry entry))
								{
									code = entry.Value;
								}
								else
								{
									code = "--No Davis Cup Country List '" + key + "'--";
								}
								int country = FindCountryIndex(code, CountryCode.Medium, "unknown");
								// A country is rejected if it is already placed or if
								// RankCountries gives it fewer than 2 players, because two players
								// are picked per team.
								if (Countries[country].Indoor2)
								{
									Debug.LogWarningFormat("Warning: Country {0} ({1}) is more than once in Davis Cup !\n", Countries[country].Country2, Countries[country].Venue);
								}
								else if (playerCounts[country] < 2)
								{
									Debug.LogWarningFormat("Warning: Country {0} ({1}) doesn't have enough players to play Davis Cup ({2:D} player) !\n", Countries[country].Country2, Countries[country].Venue, playerCounts[country]);
								}
								else
								{
									Brackets[l].Team[k + l * half].Country = (short)country;
									Countries[country].Indoor2 = true;
								}
							}
							else
							{
								if (Brackets[l].Team[k + l * half].Country != -1)
								{
									continue;
								}
								int rank = 0;
								// Walks the ranking from the top and takes the country of the best
								// computer player whose country is unplaced and has at least two
								// players.
								while (rank < ActiveCount)
								{
									int ranked = RankTables[0][rank].Counts[(sbyte)level][0][0];
									int rankedCountry = GetPlayerBank(ranked).Country;
									if (!IsHumanSeat(ranked) && !Countries[rankedCountry].Indoor2 && playerCounts[rankedCountry] >= 2)
									{
										Brackets[l].Team[k + l * half].Country = (short)rankedCountry;
										Countries[rankedCountry].Indoor2 = true;
										break;
									}
									rank++;
								}
								// The ranking held no usable country, so the draw failure is
								// reported and the team stays -1.
								if (rank >= ActiveCount)
								{
									Debug.LogErrorFormat("Error: Not enough countries to fill Team Cup Draw- Need {0:D} for Main / {1:D} for Qualies, coz {2:D} rounds\n", Brackets[0].Phase, Brackets[1].Phase / 2, bracket.NbRound);
									GameSettings.m_pCurrent.ReportError(ErrorCode.DrawFailed);
								}
							}
						}
					}
				}
			}
			else
			{
				// Carries the cup over in this order. The entry at Rounds[NbRound], the slot after
				// the final, gives CountryOrder[0]. Next come the losers of each round from the
				// final down to round 1, then the winners of the last qualifying round. Example
				// with NbRound 4: 1 + 1 + 2 + 4 losers plus 8 qualifying winners fill Phase 16.
				// First-round losers drop out of the main draw.
				int start = bracket.Rounds[bracket.NbRound];
				int teamIndex = bracket.Match[start].Player[0];
				CountryOrder[0] = bracket.Team[teamIndex].Country;
				int count = 1;
				for (int round = bracket.NbRound - 1; round >= 1; round--)
				{
					start = bracket.Rounds[round];
					int matches = 1 << bracket.NbRound - round - 1;
					for (int m = 0; m < matches; m++)
					{
						Match2 match = bracket.Match[start + m];
						teamIndex = match.Player[match.Winner ^ 1];
						CountryOrder[count] = bracket.Team[teamIndex].Country;
						count++;
					}
				}
				start = Brackets[1].Rounds[Brackets[1].NbRound - 1];
				int winners = 1 << bracket.NbRound - 1;
				for (int n = 0; n < winners; n++)
				{
					Match2 qualifMatch = Brackets[1].Match[start + n];
					teamIndex = qualifMatch.Player[(int)qualifMatch.Winner];
					CountryOrder[count] = Brackets[1].Team[teamIndex].Country;
					count++;
				}
				CAssert.Check(count == bracket.Phase, "");
				foreach (Bracket2.TeamEntry mainTeam in bracket.Team)
				{
					mainTeam.Reset();
				}
				// Team index now follows this order, so the first Phase / 2 teams, from the
				// champion through the round-1 losers, are the values AssignDrawSlots treats as
				// main seeds.
				for (int i = 0; i < bracket.Phase; i++)
				{
					bracket.Team[i].Country = (short)CountryOrder[i];
				}
				// Qualifying losers are gathered from the last qualifying round back to the first,
				// so teams that went further come first; -1 and -2 entries are skipped. They are
				// stored from index Phase / 2 on.
				count = 0;
				for (int round = Brackets[1].NbRound - 1; round >= 0; round--)
				{
					start = Brackets[1].Rounds[round];
					int matches = bracket.Phase >> 1 << Brackets[1].NbRound - round - 1;
					for (int m = 0; m < matches; m++)
					{
						Match2 lostMatch = Brackets[1].Match[start + m];
						teamIndex = lostMatch.Player[lostMatch.Winner ^ 1];
						if (teamIndex > -1)
						{
							CountryOrder[count] = Brackets[1].Team[teamIndex].Country;
							count++;
						}
					}
				}
				foreach (Bracket2.TeamEntry qualifTeam in Brackets[1].Team)
				{
					qualifTeam.Reset();
				}
				winners = Brackets[1].Phase >> 1;
				CAssert.Check(count == winners, "");
				count = Brackets[0].Phase >> 1;
				for (int i = 0; i < winners; i++)
				{
					Brackets[1].Team[i + count].Country = (short)CountryOrder[i];
				}
			}
			// For each player booked into this cup whose country is in neither bracket's first 128
			// teams, the country is written into a qualifying team. Writing counts down from
			// qualifying Phase / 2 − 1 and replaces the country stored there.
			int free = Brackets[1].Phase >> 1;
			for (int i = 0; i < PlayerCount2; i++)
			{
				Competitor competitor = GetPlayerAt(i, -1);
				CPlayerBnk bank = GetBankAt(i, -1);
				if (GetTournamentForWeek(competitor, info.Week, -1) != fixture.BnkNum)
				{
					continue;
				}
				int t;
				for (t = 0; t < 128; t++)
				{
					if (bank.Country == bracket.Team[t].Country || bank.Country == Brackets[1].Team[t].Country)
					{
						break;
					}
				}
				if (t == 128)
				{
					free--;
					Brackets[1].Team[free].Country = bank.Country;
				}
			}
			drawMade = true;
		}
		else if (fixture.Qualif && bracket.Round == -1)
		{
			// Qualifying starts after the main draw's first round. Its teams 0 to Phase / 2 − 1
			// take the countries of that round's losers, and AssignDrawSlots then treats those as
			// qualifying seeds.
			int start = Brackets[0].Rounds[0];
			int losers = 1 << Brackets[0].NbRound - 1;
			for (int i = 0; i < losers; i++)
			{
				Match2 match = Brackets[0].Match[start + i];
				int loser = match.Player[match.Winner ^ 1];
				bracket.Team[i].Country = Brackets[0].Team[loser].Country;
			}
			drawMade = true;
		}
		Debug.Log("MakeDavis - 2");
		int offset;
		if (drawMade)
		{
			// After placement, the current round index used below is NbRound − Round, which is 0
			// right after a draw. Rounds[r] is the first match of round r; for Phase 16 it is 0,
			// 8, 12, 14, 15.
			AssignDrawSlots(fixture);
			bracket.Round = bracket.NbRound;
			offset = 0;
			for (int round = 0; round <= bracket.NbRound; round++)
			{
				bracket.Rounds[round] = (short)offset;
				offset += bracket.Phase >> round + 1;
			}
			Debug.Log("MakeDavis - 3");
		}
		// The fixture has four matches per tie for discipline 0 and one for discipline 1, with
		// Phase / 2 ties in round 0, halving each round. Before the last qualifying round the -2
		// bye matches are skipped, so the count is halved again. Example, main Phase 16,
		// discipline 0: round 0 gives Draw 64 and 32 matches, round 1 gives Draw 32. Example,
		// qualifying Phase 64 with 3 rounds: round 0 gives Draw 128 and 64 matches, which is 16
		// real ties.
		int entryCount = (bracket.Phase >> 1) * ((discipline != 0) ? 1 : 4);
		if (fixture.Qualif && bracket.Round > 1)
		{
			entryCount >>= 1;
		}
		info.NbRound[discipline] = 1;
		info.SeedRanks[discipline] = (info.Draw[discipline] = (short)(entryCount * 2 >> bracket.NbRound - bracket.Round));
		bracket.Outcomes[discipline] = Bracket2.BracketState.Won;
		fixture.Round = (fixture.NbRound = 1);
		fixture.Draw = info.Draw[discipline];
		fixture.NbMatch = (short)(fixture.Draw >> 1);
		// The current bracket round has teamCount = Phase >> round index team slots, starting at
		// match firstMatch.
		int firstMatch = bracket.Rounds[bracket.NbRound - bracket.Round];
		int teamCount = bracket.Phase >> bracket.NbRound - bracket.Round;
		int courtCount = ConfigStore.Config.GetInt("Intern", "AutoNbCourt", CGame.BaseCourtCount, true);
		// CountryPlaced flags players who were passed over; the main draw clears these flags per
		// discipline before choosing.
		if (!fixture.Qualif)
		{
			ArrayUtil.Clear(CountryPlaced[discipline]);
		}
		for (int teamSlot = 0; teamSlot < teamCount; teamSlot++)
		{
			// In qualifying rounds before the last, slots whose match contains a -2 bye are
			// skipped, and running past the end stops the team loop.
			if (fixture.Qualif && bracket.Round > 1)
			{
				for (; teamSlot < teamCount && (bracket.Match[firstMatch + (teamSlot >> 1)].Player[0] == -2 || bracket.Match[firstMatch + (teamSlot >> 1)].Player[1] == -2); teamSlot++)
				{
				}
				if (teamSlot >= teamCount)
				{
					break;
				}
			}
			int selected = 0;
			Bracket2.TeamEntry team = bracket.Team[bracket.Match[firstMatch + (teamSlot >> 1)].Player[teamSlot & 1]];
			int k;
			// Humans of the team's country who are booked into this cup for this discipline get
			// first choice, in ranking order. The first two who are fit (injury rest below 4 or
			// efficiency above 0.97) are taken into slots discipline × 2 and discipline × 2 + 1.
			// Later ones are flagged as passed over, and unfit ones get a message. A Rating equal
			// to BnkNum marks a player as selected; -1 removes the mark.
			for (k = 0; k < ActiveCount; k++)
			{
				int ranked = RankTables[0][k].Counts[(sbyte)level][discipline][0];
				if (!IsHumanSeat(ranked))
				{
					continue;
				}
				Competitor human = GetPlayer(ranked);
				CPlayerBnk humanBank = GetPlayerBank(ranked);
				if (GetTournamentForWeek(human, info.Week, discipline) != fixture.BnkNum || humanBank.Country != team.Country)
				{
					continue;
				}
				if (selected >= 2)
				{
					human.Rating = -1;
					CountryPlaced[discipline][human.Morale] = true;
				}
				else if (GetInjuryRest(human.TourNum, false, true) < 4 || GetZoneCell(human).GetEfficiency() > 0.97f)
				{
					team.Player[selected + discipline * 2] = humanBank.TourNum;
					selected++;
					human.Rating = fixture.BnkNum;
					human.Compet[discipline].StartRound = (sbyte)slot;
					AssignCountry(human.Morale, false);
				}
				else
				{
					OpenMenu(MessageKind.Skill22, -1, discipline, human.TourNum, fixture.BnkNum, 0f, false);
				}
			}
			// With two humans selected, the one with the higher rank Order goes into the first
			// slot.
			if (selected == 2 && GetPlayer(team.Player[discipline * 2]).Compet[discipline].Rank[(sbyte)level][0].Order < GetPlayer(team.Player[1 + discipline * 2]).Compet[discipline].Rank[(sbyte)level][0].Order)
			{
				ConfigStore.Swap(ref team.Player[discipline * 2], ref team.Player[1 + discipline * 2]);
			}
			int humans = selected;
			// Next the country's two best computer players are tried; -1 entries are skipped and
			// the return value is unused. While the team has fewer than two players, a candidate
			// fills the next slot; once the team is full, the candidate may replace a human.
			SelectBestCandidates(level, discipline, 2, TopCandidates, TopCandidateScores, team.Country, true);
			for (k = 0; k < 2 && selected < 2 + humans; k++)
			{
				int candidate = TopCandidates[k];
				if (candidate == -1)
				{
					continue;
				}
				Competitor chosen = GetPlayer(candidate);
				if (selected >= 2)
				{
					int replacedIndex = team.Player[(selected & 1) + discipline * 2];
					Competitor replaced = GetPlayer(replacedIndex);
					CAssert.Check(replaced.Human, "");
					// A candidate replaces the human at slot selected & 1 only if its Pos × 1.2 +
					// 5 is below the human's Pos and its Reputation exceeds the human's times
					// ratio = 1.2 × (own Pos + 10) / (human Pos + 10). Example: Pos 10 against Pos
					// 40 passes the first test (17 < 40) and then needs more than 0.48 of the
					// human's Reputation. The replaced human is unselected and flagged as passed
					// over.
					float ratio = 1.2f * (float)(chosen.Compet[discipline].Rank[(sbyte)level][0].Pos + 10) / (float)(replaced.Compet[discipline].Rank[(sbyte)level][0].Pos + 10);
					if (!((float)chosen.Compet[discipline].Rank[(sbyte)level][0].Pos * 1.2f + 5f < (float)replaced.Compet[discipline].Rank[(sbyte)level][0].Pos) || !(chosen.Compet[discipline].Reputation > (float)replaced.Compet[discipline].Reputation * ratio))
					{
						continue;
					}
					replaced.Rating = -1;
					replaced.Compet[discipline].StartRound = -1;
					CountryPlaced[discipline][replaced.Morale] = true;
					team.Player[(selected & 1) + discipline * 2] = (short)candidate;
				}
				else
				{
					team.Player[selected + discipline * 2] = (short)candidate;
				}
				CAssert.Check((byte)chosen.Compet[discipline].Flags == 0 || chosen.Compet[discipline].Wildcard, "");
				CAssert.Check(ArchiveRanks[discipline][candidate] == -1, "");
				selected++;
				if (discipline == 0)
				{
					ResolveCompetitor(candidate, CategoryKind.CountryCup, 2, -1, true, fixture.BnkNum, -1);
				}
				else
				{
					ResolveCompetitor(candidate, CategoryKind.CountryCup, 0, -1, false, fixture.BnkNum, -1);
					ResolveCompetitor(candidate, CategoryKind.CountryCup, 1, -1, true, fixture.BnkNum, -1);
				}
				chosen.Rating = fixture.BnkNum;
				chosen.Compet[discipline].StartRound = (sbyte)slot;
			}
			// If fewer than two are still chosen, any player of the country with injury rest below
			// 4 who is not booked into this cup for this discipline is pulled in. One not booked
			// into the cup at all also gets a Skill10 message.
			if (selected < 2)
			{
				for (int p = 0; p < PlayerCount2 && selected < 2; p++)
				{
					Competitor fallback = GetPlayerAt(p, -1);
					CPlayerBnk fallbackBank = GetBankAt(p, -1);
					if (GetTournamentForWeek(fallback, info.Week, discipline) != fixture.BnkNum && fallbackBank.Country == team.Country && GetInjuryRest(fallback.TourNum, false, true) < 4)
					{
						ResolveCompetitor(fallbackBank.TourNum, CategoryKind.CountryCup, 2, -1, true, fixture.BnkNum, -1);
						team.Player[selected + discipline * 2] = fallbackBank.TourNum;
						selected++;
						if (GetTournamentForWeek(fallback, info.Week, -1) != fixture.BnkNum)
						{
							OpenMenu(MessageKind.Skill10, slot, discipline, fallbackBank.TourNum, 0f, 0f, false);
						}
						fallback.Rating = fixture.BnkNum;
						fallback.Compet[discipline].StartRound = (sbyte)slot;
					}
				}
			}
			CAssert.Check(selected >= 2 && selected <= 2 + humans, "");
			// For discipline 0, the player with the lower rank Order goes first. Let s =
			// (Skill[18] of both players) × 0.01. When s is above 1.2, ground 0 is chosen with
			// chance (s − 1.2) × 2.5; for example s 1.4 gives 0.5. Otherwise up to two random
			// grounds 0..4 are drawn, rejecting 1 always and 0 when s is below 0.5. After two
			// rejections the last draw stays.
			if (discipline == 0 && selected >= 2)
			{
				if (GetPlayer(team.Player[0]).Compet[discipline].Rank[(sbyte)level][0].Order > GetPlayer(team.Player[1]).Compet[discipline].Rank[(sbyte)level][0].Order)
				{
					ConfigStore.Swap(ref team.Player[0], ref team.Player[1]);
				}
				if ((GetPlayerBank(team.Player[0]).Skill[18] + GetPlayerBank(team.Player[1]).Skill[18]) * 0.01f > 1.2f && RandomFloat() < ((GetPlayerBank(team.Player[0]).Skill[18] + GetPlayerBank(team.Player[1]).Skill[18]) * 0.01f - 1.2f) * 2.5f)
				{
					team.Ground = 0;
				}
				else
				{
					k = 0;
					while (k < 2)
					{
						team.Ground = (short)RandomIntBelow(5);
						if ((!((GetPlayerBank(team.Player[0]).Skill[18] + GetPlayerBank(team.Player[1]).Skill[18]) * 0.01f < 0.5f) || team.Ground != 0) && team.Ground != 1)
						{
							break;
						}
						k++;
					}
				}
				ChooseGround(team, courtCount);
			}
			if (selected >= 2)
			{
				IncreaseSkill(team.Player[discipline * 2], 3f, 100f, SkillKind.Experience);
				IncreaseSkill(team.Player[discipline * 2 + 1], 3f, 100f, SkillKind.Experience);
			}
		}
		Debug.Log("MakeDavis - 4");
		// The fixture has a single round, so Rounds becomes 0 and NbMatch. Points4 maps each
		// fixture match to its bracket match and is reset to -1 first.
		offset = 0;
		for (int round = 0; round <= fixture.NbRound; round++)
		{
			fixture.Rounds[round] = (short)offset;
			offset += fixture.NbMatch >> round;
		}
		int roundStart = bracket.Rounds[bracket.NbRound - bracket.Round];
		int matchIndex = roundStart;
		ArrayUtil.Fill(bracket.Points4[discipline], (short)(-1), -1);
		if (discipline == 0)
		{
			bracket.Byes[bracket.NbRound - bracket.Round] = (short)CountSlotsBefore(fixture.BnkNum, 53);
			// Discipline 0 visits every tie twice. Fixture matches below NbMatch / 2 pair home
			// player 0 with away player 1, and home 1 with away 0. At the halfway point matchIndex
			// restarts at the round's first match, and the second visit swaps so that each home
			// player meets the away player in the same slot. Example with 8 ties and 32 matches: m
			// 0..14 is the first visit and m 16..30 the second.
			for (int m = 0; m < fixture.NbMatch; m += 2, matchIndex++)
			{
				if (m == fixture.NbMatch >> 1)
				{
					matchIndex = bracket.Rounds[bracket.NbRound - bracket.Round];
				}
				if (fixture.Qualif && bracket.Round > 1)
				{
					// Before the last qualifying round, matches holding a -2 bye are skipped,
					// bounded by roundStart + 2 × NbMatch.
					for (; (bracket.Match[matchIndex].Player[0] == -2 || bracket.Match[matchIndex].Player[1] == -2) && matchIndex < (fixture.NbMatch << 1) + roundStart; matchIndex++)
					{
					}
					if (matchIndex >= (fixture.NbMatch << 1) + roundStart)
					{
						continue;
					}
				}
				Bracket2.TeamEntry home = bracket.Team[bracket.Match[matchIndex].Player[0]];
				Bracket2.TeamEntry away = bracket.Team[bracket.Match[matchIndex].Player[1]];
				fixture.Match[m].Player[0] = home.Player[0];
				fixture.Match[m].Player[1] = away.Player[1];
				fixture.Match[m + 1].Player[0] = home.Player[1];
				fixture.Match[m + 1].Player[1] = away.Player[0];
				if (m >= fixture.NbMatch >> 1)
				{
					ConfigStore.Swap(ref fixture.Match[m].Player[1], ref fixture.Match[m + 1].Player[1]);
				}
				else
				{
					// The bracket match is set up on the first visit only. Scores are reset to -1
					// with Score[0] set to 0 and 0, the round index is stored, and a coin flip
					// picks the host. IsSeeded marks the host, the guest takes the host's Ground,
					// and IsWalkover is true when the away team hosts. Ground and stadium are
					// stored per tie at m >> 1.
					ArrayUtil.FillAll(bracket.Match[matchIndex].Score, (sbyte)(-1));
					bracket.Match[matchIndex].Score[0][0] = (bracket.Match[matchIndex].Score[0][1] = 0);
					bracket.Match[matchIndex].Round = (sbyte)(bracket.NbRound - bracket.Round);
					CAssert.Check(home.Ground >= 0 && away.Ground >= 0, "");
					if (RandomFloat() < 0.5f)
					{
						bracket.Match[matchIndex].IsWalkover = false;
						home.IsSeeded = true;
						away.Ground = home.Ground;
						away.IsSeeded = false;
					}
					else
					{
						bracket.Match[matchIndex].IsWalkover = true;
						away.IsSeeded = true;
						home.Ground = away.Ground;
						home.IsSeeded = false;
					}
					fixture.Ground[m >> 1] = home.Ground;
					fixture.Stadium[m >> 1] = (home.IsSeeded ? home.Stadium : away.Stadium);
				}
				bracket.Points4[discipline][m] = (short)matchIndex;
				bracket.Points4[discipline][m + 1] = (short)matchIndex;
			}
		}
		else
		{
			// Discipline 1 makes one fixture match per tie, between each team's Player[2]. It
			// reads the host flag, ground and stadium set when discipline 0 was built for the
			// round.
			for (int m = 0; m < fixture.NbMatch; m++)
			{
				if (fixture.Qualif && bracket.Round > 1)
				{
					for (; (bracket.Match[matchIndex].Player[0] == -2 || bracket.Match[matchIndex].Player[1] == -2) && matchIndex < (fixture.NbMatch << 1) + roundStart; matchIndex++)
					{
					}
					if (matchIndex >= (fixture.NbMatch << 1) + roundStart)
					{
						break;
					}
				}
				Bracket2.TeamEntry home = bracket.Team[bracket.Match[matchIndex].Player[0]];
				Bracket2.TeamEntry away = bracket.Team[bracket.Match[matchIndex].Player[1]];
				fixture.Match[m].Player[0] = home.Player[2];
				fixture.Match[m].Player[1] = away.Player[2];
				fixture.Ground[m] = (home.IsSeeded ? home.Ground : away.Ground);
				fixture.Stadium[m] = (home.IsSeeded ? home.Stadium : away.Stadium);
				bracket.Points4[discipline][m] = (short)matchIndex;
				matchIndex++;
			}
		}
		Debug.Log("MakeDavis - 5");
		// Applies in qualifying, or while the main Round is above the qualifying round count.
		// Booked players who were not selected and have injury rest below 4 lose this discipline's
		// booking for the week, unless AutoRebook is on. The week's tournament is cleared when
		// neither booking is left. Players who had been booked get a Skill8 message carrying
		// whether they were passed over.
		if (fixture.Qualif || bracket.Round > Brackets[1].NbRound)
		{
			for (int i = 0; i < PlayerCount2; i++)
			{
				Competitor competitor = GetPlayerAt(i, -1);
				if (GetTournamentForWeek(competitor, info.Week, -1) != fixture.BnkNum || competitor.Rating == fixture.BnkNum || GetInjuryRest(competitor.TourNum, false, true) >= 4)
				{
					continue;
				}
				CoachState.PlayerState state = GetZoneCell(competitor);
				CoachState.PlayerState.TournamentEntry booking = state.Tournaments[info.Week];
				bool booked;
				if (discipline == 0)
				{
					booked = booking.Single;
					if (!state.AutoRebook)
					{
						booking.Single = false;
					}
				}
				else
				{
					booked = booking.Double;
					if (!state.AutoRebook)
					{
						booking.Double = false;
					}
				}
				if (!booking.Single && !booking.Double)
				{
					booking.Tournament = -1;
				}
				if (booked)
				{
					OpenMenu(MessageKind.Skill8, slot, discipline, FindTourNumber(i, -1), CountryPlaced[discipline][i] ? 1f : 0f, 0f, false);
				}
			}
		}
		Debug.Log("MakeDavis - 6");
	}

	/// <summary>
	/// Chooses a venue and surface for a host team. Zones 2 and 7 need indoor in weeks 21–34 and
	/// outdoor before week 18 or after week 40. Zones 0, 4 and 6 need indoor before week 10 or
	/// after week 45 and outdoor in weeks 15–45. The home tournament with a matching court type and
	/// the highest final prize wins outright. Failing that, the best home tournament on another
	/// court may be taken, with a chance set by court speed difference.
	/// </summary>
	internal void ChooseGround(Bracket2.TeamEntry team, int courtCount)
	{
		int bestHome = -1;
		int bestHomePrize = 0;
		int bestOther = -1;
		int bestOtherPrize = 0;
		int stadium = -1;
		int zone = Countries[team.Country].Zone;
		bool needIndoor = false;
		bool needOutdoor = false;
		if (zone == 2 || zone == 7)
		{
			needIndoor = Calendar.Week > 20 && Calendar.Week < 35;
			needOutdoor = Calendar.Week < 18 || Calendar.Week > 40;
		}
		else if (zone == 0 || zone == 4 || zone == 6)
		{
			needIndoor = Calendar.Week < 10 || Calendar.Week > 45;
			needOutdoor = Calendar.Week > 14 && Calendar.Week < 46;
		}
		for (int i = 0; i < TournamentCount; i++)
		{
			TournamentInfo info = Tournaments[i];
			if ((needIndoor && !info.Indoor) || (needOutdoor && info.Indoor))
			{
				continue;
			}
			if (info.Country == team.Country && info.Ground < courtCount)
			{
				if (CourtTypes[info.Ground] == team.Ground)
				{
					if (bestHome == -1 || info.GetFinalPrize() > bestHomePrize)
					{
						bestHome = i;
						bestHomePrize = info.GetFinalPrize();
					}
				}
				else if (bestOther == -1 || info.GetFinalPrize() > bestOtherPrize)
				{
					bestOther = i;
					bestOtherPrize = info.GetFinalPrize();
				}
			}
			else if (stadium == -1 && (int)Categories[info.Category].TypeRank >= 5 && RandomFloat() < 0.05f)
			{
				stadium = info.GetStadium(0);
			}
		}
		if (bestHome >= 0)
		{
			team.Ground = Tournaments[bestHome].Ground;
			team.Stadium = (short)Tournaments[bestHome].GetStadium(0);
			return;
		}
		team.Stadium = (short)((stadium >= 0) ? stadium : 3);
		if (bestOther >= 0)
		{
			int courtType = CourtTypes[Mathf.Min(Tournaments[bestOther].Ground, 519)];
			// The chance is 0.5 × (1 − |speed difference|), floored at 0. Example: speeds 0.2
			// apart give 0.4, and speeds 1 or more apart give none.
			float chance = ((bestOther >= 0) ? Mathf.Max(0f, 0.5f * (1f - Mathf.Abs(GroundSpeeds[team.Ground] - GroundSpeeds[courtType]))) : 0f);
			if (RandomFloat() < chance)
			{
				team.Ground = Tournaments[bestOther].Ground;
				team.Stadium = (short)Tournaments[bestOther].GetStadium(0);
			}
		}
	}
}
