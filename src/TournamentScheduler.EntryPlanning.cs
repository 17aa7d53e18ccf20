/*
 * Plans tournament entries for competitors: it links doubles partners, gathers a week's
 * tournaments into a 45-entry list, checks whether players can still compete or are blocked, and
 * picks or books places in draws. Draw type 0 and 1 index per-draw data throughout (Compet,
 * Partner, Brackets2, AltSlots, RankCounts). A human's plan comes from GetZoneCell as an array
 * indexed by week 1 to 52, and GetTournamentForWeek reads it for several other methods here.
 * TryReserveBankSlot fills the static PendingIds and CutFlags arrays and then reads them in the
 * same call. ApplyMatchResults relies on LinkPartners to keep both sides of a pairing consistent.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Sets player's partner in the given slot and then calls itself once with the roles swapped,
	/// so both competitors point at each other; mirrored stops the recursion after that second
	/// call. Passing partner -1 unlinks the player and clears the old partner's slot, with no
	/// mirrored call.
	/// </summary>
	internal void LinkPartners(int player, int partner, int slot = 0, bool clearPending = false, bool mirrored = false)
	{
		Competitor competitor = this.GetPlayer(player);
		if (competitor.Partner[slot] != partner)
		{
			// The previous partner's back-link must be cleared first, or it would still point at
			// this player after the re-pairing.
			if (competitor.Partner[slot] != -1)
			{
				Competitor oldPartner = this.GetPlayer((int)competitor.Partner[slot]);
				// With clearPending, Rating is used as an index into Tournaments. It is reset only
				// when the old partner has not started in Compet[0] and that tournament's category
				// is not a Tie.
				if (clearPending && oldPartner.Compet[0].StartRound == -1 && oldPartner.Rating != -1 && this.Categories[(int)this.Tournaments[(int)oldPartner.Rating].Category].LevelInfo != TournamentScheduler.CategoryKind.Tie)
				{
					oldPartner.Rating = -1;
				}
				oldPartner.Partner[slot] = -1;
			}
			competitor.Partner[slot] = (short)partner;
		}
		if (!mirrored && partner != -1)
		{
			this.LinkPartners(partner, player, slot, clearPending, true);
		}
	}

	/// <summary>
	/// Reads the doubles fixture of the slot and the bracket chosen by its qualifying flag.
	/// Points4[1] gives, for each fixture match i, the bracket match whose two team entries are
	/// checked against the fixture's players.
	/// </summary>
	internal void ApplyMatchResults(int slotIndex)
	{
		Fixture fixture = this.Brackets2[slotIndex][1];
		Bracket2 bracket = this.Brackets[fixture.Qualif ? 1 : 0];
		for (int i = 0; i < fixture.NbMatch; i++)
		{
			int match = bracket.Points4[1][i];
			Bracket2.TeamEntry first = bracket.Team[(int)bracket.Match[match].Player[0]];
			Bracket2.TeamEntry second = bracket.Team[(int)bracket.Match[match].Player[1]];
			CAssert.Check(fixture.Match[i].Player[0] == first.Player[2], "");
			CAssert.Check(fixture.Match[i].Player[1] == second.Player[2], "");
			// Player[2] of a team entry is paired with Player[3] in partner slot 0, clearing
			// pending Ratings of any displaced partner; an empty entry (-1) is skipped.
			if (first.Player[2] != -1)
			{
				this.LinkPartners(first.Player[2], first.Player[3], 0, true, false);
			}
			if (second.Player[2] != -1)
			{
				this.LinkPartners(second.Player[2], second.Player[3], 0, true, false);
			}
		}
	}

	/// <summary>
	/// Fills list with matching tournament indices, returns how many were found and pads the
	/// remaining entries up to 45 with -1. drawType 2 means both draws: it is checked as draw 0,
	/// with an extra test on draw 1.
	/// </summary>
	internal int CollectWeekTournaments(int[] list, int year, int drawType, int week, int qualifWeek = -1, TourLevel tour = TourLevel.Any, int maxTypeRank = -1, int minTypeRank = -1, int playerIndex = -1)
	{
		bool bothDraws = false;
		ArrayUtil.Fill<int>(list, -1, -1);
		if (drawType == 2)
		{
			bothDraws = true;
			drawType = 0;
		}
		// Tournaments found through qualifWeek are checked against the next year when week is 52.
		int qualifYear = (week == 52) ? (year + 1) : year;
		Competitor competitor = (playerIndex >= 0) ? this.GetPlayerAt(playerIndex, -1) : null;
		int count;
		int index = count = 0;
		while (index < this.TournamentCount)
		{
			TournamentInfo info = this.Tournaments[index];
			CategoryInfo category = this.Categories[(int)info.Category];
			bool selected = false;
			// maxTypeRank -2 keeps only the tournament the player has planned for that
			// tournament's week. -1 applies no type-rank filter, and any other value keeps
			// TypeRank between minTypeRank and maxTypeRank inclusive.
			if ((tour == TourLevel.Any || category.Tour == tour) && ((maxTypeRank == -2) ? (this.GetTournamentForWeek(competitor, info.Week, -1) == index) : (maxTypeRank == -1 || ((sbyte)category.TypeRank <= maxTypeRank && (sbyte)category.TypeRank >= minTypeRank))))
			{
				if (info.Week == week && info.Draw[drawType] != 0 && info.IsActiveYear(year))
				{
					selected = true;
				}
				else if (info.Week == qualifWeek && info.Draw[drawType] != 0 && this.Categories[(int)info.Category].Qualif[drawType].Draw != 0 && info.IsActiveYear(qualifYear))
				{
					selected = true;
				}
				else if (bothDraws && ((info.Week == week && info.Draw[1] != 0 && info.IsActiveYear(year)) || (info.Week == qualifWeek && info.Draw[1] != 0 && this.Categories[(int)info.Category].Qualif[1].Draw != 0 && info.IsActiveYear(qualifYear))))
				{
					selected = true;
				}
				if (selected)
				{
					// The list holds at most 45 entries; the break stops the scan before writing
					// past that.
					CAssert.Check(count < 45, "");
					if (count == 45)
					{
						Debug.LogWarningFormat("Warning: too much tournaments for week {0:D}\n", new object[]
						{
							week
						});
						break;
					}
					list[count] = index;
					count++;
					// A Tie tournament whose DavisRound is between 1 and the category's qualifying
					// round count is listed twice, except when both draws are collected.
					if (this.Categories[(int)info.Category].LevelInfo == TournamentScheduler.CategoryKind.Tie && !bothDraws && info.DavisRound != 0 && info.DavisRound <= this.Categories[(int)info.Category].Qualif[0].NbRound)
					{
						CAssert.Check(count < 45, "");
						if (count == 45)
						{
							Debug.LogWarningFormat("Warning: too much tournaments for week {0:D}\n", new object[]
							{
								week
							});
							break;
						}
						list[count] = index;
						count++;
					}
				}
			}
			index++;
		}
		// count is saved here because the loops below reuse it as an index.
		int result = count;
		while (count < 45)
		{
			list[count] = -1;
			count++;
		}
		// Exchange sort over the filled part of the list, stopping at the first -1. Example:
		// [qualifying-week tournament A, main-week tournament B] becomes [B, A]. Otherwise, the
		// pair is swapped when the first entry has a higher Tour value, or the same Tour with a
		// prize no larger and a higher TypeRank.
		for (index = 0; index < 45; index++)
		{
			if (list[index] == -1)
			{
				break;
			}
			for (count = index + 1; count < 45; count++)
			{
				if (list[count] == -1)
				{
					break;
				}
				TournamentInfo firstInfo = this.Tournaments[list[index]];
				TournamentInfo secondInfo = this.Tournaments[list[count]];
				CategoryInfo firstCategory = this.Categories[(int)firstInfo.Category];
				CategoryInfo secondCategory = this.Categories[(int)secondInfo.Category];
				if (firstInfo.Week == qualifWeek && secondInfo.Week == week)
				{
					ConfigStore.Swap<int>(ref list[index], ref list[count]);
				}
				else if ((firstInfo.Week == qualifWeek || secondInfo.Week == week) && (firstCategory.Tour > secondCategory.Tour || (firstCategory.Tour == secondCategory.Tour && firstInfo.GetFinalPrize() <= secondInfo.GetFinalPrize() && (sbyte)this.Categories[(int)firstInfo.Category].TypeRank > (sbyte)this.Categories[(int)secondInfo.Category].TypeRank)))
				{
					ConfigStore.Swap<int>(ref list[index], ref list[count]);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns true as soon as either draw shows the competitor still in play: entered and not yet
	/// lost, or lost in round 0 of a qualifying fixture. mainDrawOnly ignores qualifying fixtures
	/// and the human plan check.
	/// </summary>
	internal bool CanStillCompete(Competitor competitor, bool mainDrawOnly = false)
	{
		for (int i = 0; i < 2; i++)
		{
			if (competitor.Compet[i].StartRound != -1)
			{
				Fixture fixture = this.Brackets2[(int)competitor.Compet[i].StartRound][i];
				if (!mainDrawOnly || !fixture.Qualif)
				{
					if (competitor.Compet[i].LostRound == -1)
					{
						return true;
					}
					if (competitor.Compet[i].LostRound == 0 && fixture.Qualif)
					{
						return true;
					}
				}
			}
			else if (competitor.Human && !mainDrawOnly)
			{
				CoachState.PlayerState state = this.GetZoneCell(competitor);
				if ((i == state.Style && state.Seed != -1) || (i == 1 && state.RoundIndex != -1))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns false when the human doubles partner has another tournament planned in a week this
	/// tournament blocks, unless the players' ranks excuse it. Partners who are not human seats
	/// always pass.
	/// </summary>
	internal bool CheckPartnerConflict(Competitor competitor, int tournament, int week)
	{
		if (competitor.Partner[1] != -1 && this.IsHumanSeat((int)competitor.Partner[1]))
		{
			TournamentInfo info = this.SetCurrentEntry(tournament);
			Competitor partner = this.GetPlayer((int)competitor.Partner[1]);
			int lastOffset = info.DrawSeeds[0] + 1;
			// Checks offsets 0 to DrawSeeds[0]+1, with weeks wrapping into 1..52. Example: week 51
			// at offset 2 gives (51-1+2)%52+1 = 1.
			for (int i = 0; i <= lastOffset; i++)
			{
				int currentWeek = (week - 1 + i) % 52 + 1;
				int planned = this.GetTournamentForWeek(partner, currentWeek, 1);
				if (planned != -1 && planned != tournament)
				{
					TournamentInfo other = this.Tournaments[planned];
					if (i == lastOffset)
					{
						CategoryInfo otherCategory = this.Categories[(int)other.Category];
						// Limit example: best player 10, SeedRanks[1] 16, TopPresence 1 gives 10 +
						// 16*2*(0.5+0.5) = 42. At the last offset, either player with Order 42 or
						// less keeps the clash from counting.
						int otherLimit = (int)(other.GetBestPlayer() + other.SeedRanks[1] * 2 * (0.5f + 0.5f / other.TopPresence));
						if (competitor.Compet[1].Rank[(int)(sbyte)otherCategory.Tour][0].Order <= otherLimit || partner.Compet[1].Rank[(int)(sbyte)otherCategory.Tour][0].Order <= otherLimit)
						{
							continue;
						}
					}
					// When the other tournament's week plus DrawSeeds[0] does not pass this
					// tournament's week, the same rank test uses this tournament's limit instead.
					if (other.DrawSeeds[0] + other.Week <= info.Week)
					{
						CategoryInfo category = this.Categories[(int)info.Category];
						int limit = (int)(info.GetBestPlayer() + info.SeedRanks[1] * 2 * (0.5f + 0.5f / info.TopPresence));
						if (competitor.Compet[1].Rank[(int)(sbyte)category.Tour][0].Order <= limit || partner.Compet[1].Rank[(int)(sbyte)category.Tour][0].Order <= limit)
						{
							continue;
						}
					}
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Humans are never blocked and suspended players always are. Otherwise the bank's per-year bit
	/// flags are tested for the current week (i 0) and/or the next (i 1). The defaults test only
	/// next week; setting both flags tests nothing and returns false.
	/// </summary>
	internal bool HasScheduledConflict(int player, bool skipThisWeek = true, bool thisWeekOnly = false)
	{
		Competitor competitor = this.GetPlayer(player);
		if (competitor.Human)
		{
			return false;
		}
		if (competitor.Suspended)
		{
			return true;
		}
		CPlayerBnk bank = this.GetPlayerBank(player);
		if (bank.Flags != null)
		{
			for (int i = skipThisWeek ? 1 : 0; i < (thisWeekOnly ? 1 : 2); i++)
			{
				// yearIndex counts years from BirthAndCareerDates[4]; a week past 52 wraps to week
				// 1 of the following year's flags.
				int yearIndex = this.Calendar.StartOffset + this.Calendar.StartYear - bank.BirthAndCareerDates[4];
				int currentWeek = this.Calendar.Week + i;
				if (currentWeek > 52)
				{
					currentWeek -= 52;
					yearIndex++;
				}
				if (yearIndex >= 0 && yearIndex < bank.Flags.Length && ((long)bank.Flags[yearIndex] & 1L << currentWeek) != 0L)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Looks for a current main-draw tournament with a forced rank in which the competitor makes
	/// the cut for either draw. It handles the entry choice and returns true if one is found. With
	/// autoEnter, any placement conflict in either draw stops it at once.
	/// </summary>
	internal bool TryReserveBankSlot(int player, bool autoEnter = false)
	{
		int lastTournament = -1;
		int tourNumber = this.FindTourNumber(player, -1);
		Competitor competitor = this.GetPlayer(tourNumber);
		if (autoEnter)
		{
			for (int i = 0; i < 2; i++)
			{
				if (this.GetPlacementConflict(competitor.TourNum, -1, i) != 0)
				{
					return false;
				}
			}
		}
		for (int j = 0; j < 2; j++)
		{
			for (int k = 0; k < 45; k++)
			{
				Fixture fixture = this.AltSlots[k][j];
				// lastTournament skips a tournament seen just before, so one tournament listed in
				// neighbouring slots is handled once per scan.
				if (fixture.BnkNum != -1 && !fixture.Qualif && fixture.BnkNum != lastTournament)
				{
					TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
					CategoryInfo category = this.Categories[(int)info.Category];
					if ((!autoEnter || info.Week == this.Calendar.Week) && category.LevelInfo != TournamentScheduler.CategoryKind.Walkover && category.ForcedRank)
					{
						lastTournament = fixture.BnkNum;
						int planned = this.GetTournamentForWeek(competitor, info.Week, j);
						// Already planned for this draw: break leaves the slot scan and moves on
						// to the other draw type.
						if (planned == fixture.BnkNum)
						{
							break;
						}
						// PendingIds holds this fixture's Points3 for draw j, and for the other
						// draw the Points3 of the fixture with the same tournament, or -1 if there
						// is none.
						TournamentScheduler.PendingIds[j] = fixture.Points3;
						TournamentScheduler.PendingIds[j ^ 1] = -1;
						for (int l = 0; l < 45; l++)
						{
							Fixture other = this.AltSlots[l][j ^ 1];
							if (other.BnkNum == fixture.BnkNum)
							{
								TournamentScheduler.PendingIds[j ^ 1] = other.Points3;
								break;
							}
						}
						for (int m = 0; m < 2; m++)
						{
							// CutFlags[m] is true when the competitor's Order for this tour is
							// below the tournament's SeedRanks[m].
							TournamentScheduler.CutFlags[m] = (competitor.Compet[m].Rank[(int)(sbyte)category.Tour][0].Order < info.SeedRanks[m]);
						}
						if (TournamentScheduler.CutFlags[0] || TournamentScheduler.CutFlags[1])
						{
							CoachState.PlayerState state = this.GetZoneCell(competitor);
							// The plan entries for the next two weeks are kept so they can be
							// restored if auto entry does not happen; (Week+1)%52 maps week 52 to
							// entry 1.
							CoachState.PlayerState.TournamentEntry nextEntry = state.Tournaments[(info.Week + 1) % 52];
							CoachState.PlayerState.TournamentEntry afterEntry = state.Tournaments[(info.Week + 2) % 52];
							if (!ConfigStore.Config.GetBool("WT_Intern", "SkipTillSelectedTournament", false))
							{
								// Menu parameter encodes the cut flags as a bitmask: 1 for draw 0,
								// 2 for draw 1.
								this.OpenMenu(TournamentScheduler.MessageKind.Skill27, k + 45, j, tourNumber, (float)((TournamentScheduler.CutFlags[0] ? 1 : 0) + (TournamentScheduler.CutFlags[1] ? 2 : 0)), 0f, false);
							}
							int enterMask = ConfigStore.Config.GetInt("WT_Intern", "Enter", 0, true);
							bool entered = false;
							for (int m = 0; m < 2; m++)
							{
								int current = this.GetTournamentForWeek(competitor, info.Week, m);
								if ((enterMask & 1 << m) != 0)
								{
									if (current != fixture.BnkNum)
									{
										// Planned choices for this week are passed as negative
										// tournament numbers, -(index + 1), so index 0 becomes -1.
										this.ApplyTournamentChoice(player, m, info.Week, -(fixture.BnkNum + 1), 0, TourLevel.Any, -1, -1);
										int pendingRank = (TournamentScheduler.PendingIds[m] != -1) ? this.GetPlayer(TournamentScheduler.PendingIds[m]).Compet[m].Rank[(int)(sbyte)category.Tour][0].Order : -1;
										// Auto entry happens when the player makes the cut. For a
										// category that is not Walkover, it also happens when
										// there is no pending competitor, or the pending one ranks
										// worse than the player or, in doubles, worse than the
										// partner.
										if (autoEnter && (TournamentScheduler.CutFlags[m] || (category.LevelInfo != TournamentScheduler.CategoryKind.Walkover && (TournamentScheduler.PendingIds[m] == -1 || pendingRank > competitor.Compet[m].Rank[(int)(sbyte)category.Tour][0].Order || (m == 1 && competitor.Partner[1] != -1 && pendingRank > this.GetPlayer((int)competitor.Partner[1]).Compet[m].Rank[(int)(sbyte)category.Tour][0].Order)))))
										{
											this.FindBankSlot(competitor.TourNum, fixture.BnkNum, false, true, m, false, false);
											entered = true;
										}
									}
								}
								else if (TournamentScheduler.CutFlags[m] && current != -1)
								{
									// For a draw left out of the Enter mask where the player made
									// the cut, the earlier plan for the week is applied and the
									// competitor is resolved with CategoryKind.None.
									this.ApplyTournamentChoice(player, m, info.Week, -(planned + 1), 0, TourLevel.Any, -1, -1);
									this.ResolveCompetitor(competitor.TourNum, TournamentScheduler.CategoryKind.None, m, -1, true, -1, -1);
								}
							}
							bool skipToSelected = ConfigStore.Config.GetBool("WT_Intern", "SkipTillSelectedTournament", false);
							if (autoEnter && !skipToSelected)
							{
								// Auto mode clears the whole plan, keeping only the tournament
								// week when an entry was made.
								for (int n = 0; n < state.Tournaments.Length; n++)
								{
									if (n != info.Week || !entered)
									{
										state.Tournaments[n].Reset();
									}
								}
							}
							// With no entry made, the saved following-week entries are put back;
							// the second is restored only when DrawSeeds[0] exceeds 1.
							if (autoEnter && !entered)
							{
								state.Tournaments[(info.Week + 1) % 52] = nextEntry;
								if (info.DrawSeeds[0] > 1)
								{
									state.Tournaments[(info.Week + 2) % 52] = afterEntry;
								}
								return !skipToSelected;
							}
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Picks the AltSlots main-draw slot for drawType best suited to the competitor, or -1. It sets
	/// mustEnter to true when the choice qualifies by rank or is a home event, and never sets it to
	/// false.
	/// </summary>
	internal int FindBestBankSlot(Competitor competitor, int drawType, ref bool mustEnter)
	{
		CPlayerBnk bank = this.GetPlayerBank(competitor.TourNum);
		TournamentScheduler.TypeRankKind bestRank = TournamentScheduler.TypeRankKind.Exhibition;
		int result = -1;
		int bestPrize = 0;
		int maxPrize = 0;
		float bestGap = 0f;
		// A FavGroundLevel of -2 falls back to the default for the player's Style.
		float groundLevel = (bank.FavGroundLevel != -2f) ? bank.FavGroundLevel : TournamentScheduler.StyleValues[(int)(byte)bank.Style];
		bool qualified = false;
		bool home = false;
		bool junior = this.GetPlayerBank(competitor.TourNum).Junior;
		for (int i = 0; i < 45; i++)
		{
			Fixture fixture = this.AltSlots[i][drawType];
			if (fixture.BnkNum != -1 && !fixture.Qualif)
			{
				TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
				CategoryInfo category = this.Categories[(int)info.Category];
				// Junior players only consider Junior-tour events, and others only non-junior
				// ones.
				if (!(category.Tour == TourLevel.Junior ^ junior))
				{
					// A forced-rank event where the player beats the seed rank in either draw is
					// returned at once.
					if (category.ForcedRank && (competitor.Compet[drawType].Rank[(int)(sbyte)category.Tour][0].Order < info.SeedRanks[drawType] || competitor.Compet[drawType ^ 1].Rank[(int)(sbyte)category.Tour][0].Order < info.SeedRanks[drawType ^ 1]))
					{
						return i;
					}
					// A full list (count reaching SeedRanks) is skipped, but a full Major or
					// National event makes the whole search return -1.
					if (this.RankCounts[drawType][1][i] >= info.SeedRanks[drawType])
					{
						if (category.TypeRank == TournamentScheduler.TypeRankKind.Major || category.TypeRank == TournamentScheduler.TypeRankKind.National)
						{
							return -1;
						}
					}
					else
					{
						int bestPlayer = info.GetBestPlayer();
						int limit = (TournamentScheduler.TypeRankLimits[(int)(sbyte)category.TypeRank] >= 0) ? TournamentScheduler.TypeRankLimits[(int)(sbyte)category.TypeRank] : bestPlayer;
						// bestRank starts at Exhibition and only decreases, so later candidates
						// must have a TypeRank no higher than any accepted before.
						if (competitor.Compet[drawType].Rank[(int)(sbyte)category.Tour][0].Order >= bestPlayer && (sbyte)category.TypeRank <= (sbyte)bestRank)
						{
							bestRank = (TournamentScheduler.TypeRankKind)Mathf.Min((int)bestRank, (int)category.TypeRank);
							int prize = info.GetFinalPrize();
							// Prizes under 80% of the largest accepted prize are ignored; example:
							// with a maximum of 1000, a prize of 790 is skipped.
							if (!((float)prize < (float)maxPrize * 0.8f))
							{
								maxPrize = Mathf.Max(maxPrize, prize);
								float gap = Mathf.Abs(groundLevel - this.GetSurfaceSpeed(info));
								// A home event gets a reduced surface gap, capped at BaseScale2,
								// and a further 0.19 off below that cap.
								if (info.Country == bank.Country)
								{
									gap = Mathf.Min(TournamentScheduler.BaseScale2, gap * 0.75f - TournamentScheduler.BaseScale2);
									if (gap < TournamentScheduler.BaseScale2)
									{
										gap -= 0.19f;
									}
								}
								// A candidate whose gap exceeds BaseScale2 and pays at least 1.75
								// times the best prize clears the current choice without replacing
								// it.
								if (gap > TournamentScheduler.BaseScale2 && result != -1 && (float)prize >= (float)bestPrize * 1.75f)
								{
									result = -1;
								}
								else if (result == -1 || (float)prize >= (float)bestPrize * 1.3f || gap < bestGap - 0.05f || (gap < bestGap + 0.1f && (float)prize >= (float)bestPrize * 0.9f && RandomIntBelow(3) == 0))
								{
									bestGap = gap;
									result = i;
									bestPrize = prize;
									qualified = (competitor.Compet[drawType].Rank[(int)(sbyte)category.Tour][0].Order >= limit);
									home = (info.Country == bank.Country);
								}
							}
						}
					}
				}
			}
		}
		// A final choice with too large a gap is dropped unless it is at home and the player's
		// Order is below 20.
		if (result != -1 && bestGap > TournamentScheduler.BaseScale2 && (!home || competitor.Compet[drawType].Rank[junior ? 1 : 0][0].Order >= 20))
		{
			result = -1;
		}
		if (result != -1 && (qualified || home))
		{
			mustEnter = true;
		}
		return result;
	}

	/// <summary>
	/// Books player into the slot's draw list. Below the draw size it appends at the next position.
	/// A full list replaces the last entry whose player, and for doubles whose partner, is not a
	/// human seat. Returns Easy when no place is found, Custom when a qualifying entry is declined,
	/// and Legend when booked.
	/// </summary>
	internal TournamentScheduler.BookResult AllocateDrawSlot(int player, EntryPhase phase, int drawType, int listIndex, int slotIndex)
	{
		TournamentScheduler.BookResult result = TournamentScheduler.BookResult.Easy;
		int tournament = this.Brackets2[slotIndex][drawType].BnkNum;
		int replaced = 0;
		int position;
		if (this.RankCounts[drawType][listIndex][slotIndex] < this.Brackets2[slotIndex][drawType].Draw)
		{
			position = this.RankCounts[drawType][listIndex][slotIndex];
			replaced = -1;
			this.RankCounts[drawType][listIndex][slotIndex]++;
		}
		else
		{
			position = this.RankCounts[drawType][listIndex][slotIndex] - 1;
			// Scans from the end of the list, so the lowest-placed replaceable entry is displaced.
			while (position >= 0)
			{
				replaced = this.Brackets2[slotIndex][drawType].GetPlayer(position);
				if (!this.IsHumanSeat(replaced) && (drawType != 1 || replaced < 0 || !this.IsHumanSeat((int)this.GetPlayer(replaced).Partner[listIndex])))
				{
					break;
				}
				position--;
			}
		}
		if (position >= 0)
		{
			if (phase == EntryPhase.Qualifying)
			{
				this.OpenMenu(TournamentScheduler.MessageKind.Skill7, slotIndex, drawType, player, 0f, 0f, false);
				if (!ConfigStore.Config.GetBool("WT_Intern", "EnterQualif", true))
				{
					this.ApplyTournamentChoice(this.GetPlayer(player).Morale, drawType, this.Tournaments[tournament].Week, -(tournament + 1), 0, TourLevel.Any, -1, -1);
					result = TournamentScheduler.BookResult.Custom;
				}
			}
			if (result != TournamentScheduler.BookResult.Custom)
			{
				this.Brackets2[slotIndex][drawType].SetPlayer(position, player);
				// ArchiveRanks stores tournament plus day for the booked player; the displaced
				// player's record is reset to -1.
				this.ArchiveRanks[drawType][player] = tournament + this.day;
				if (replaced != -1)
				{
					this.ArchiveRanks[drawType][replaced] = -1;
				}
				result = TournamentScheduler.BookResult.Legend;
			}
		}
		return result;
	}

	/// <summary>
	/// Only retired or human competitors are considered. When injury rest reaches the breakthrough
	/// week, a retired one returns true and a human gets a menu. A human who is not retired returns
	/// true unless TrainWhenInjured is set.
	/// </summary>
	internal bool CanTrainPlayer(int tournament, int drawType, Competitor competitor, int reason = -1)
	{
		if (!competitor.Retired && !competitor.Human)
		{
			return false;
		}
		int breakthroughWeek = this.FindBreakthroughWeek(tournament, drawType);
		if (this.GetInjuryRest(competitor.TourNum, false, true) >= breakthroughWeek)
		{
			if (competitor.Retired)
			{
				if (competitor.Human)
				{
					this.OpenMenu(TournamentScheduler.MessageKind.Skill22, (reason != -1) ? -1 : tournament, drawType, competitor.TourNum, (float)((reason != -1) ? reason : 0), 0f, false);
				}
				return true;
			}
			if (competitor.Human)
			{
				this.OpenMenu(TournamentScheduler.MessageKind.Skill20, tournament, drawType, competitor.TourNum, 3f, 1f, false);
				return !ConfigStore.Config.GetBool("WT_Intern", "TrainWhenInjured", false);
			}
		}
		return false;
	}

	/// <summary>
	/// True for a competitor with a Rating and a doubles entry whose draw has DrawSeeds above 1,
	/// while the fixture's Round is not yet NbRound.
	/// </summary>
	internal bool IsRoundPending(Competitor competitor)
	{
		if (competitor.Rating != -1 && competitor.Compet[1].StartRound != -1)
		{
			Fixture fixture = this.Brackets2[(int)competitor.Compet[1].StartRound][1];
			return this.SetCurrentEntry(fixture.BnkNum).DrawSeeds[fixture.Qualif ? 1 : 0] > 1 && fixture.NbRound != fixture.Round;
		}
		return false;
	}

	/// <summary>
	/// Non-humans have no plan and get -1. With a week, that week's entry is returned if it covers
	/// the requested draw. Without one, the first planned week from 1 to 52 that covers the draw is
	/// used, and drawType -1 accepts either draw.
	/// </summary>
	internal int GetTournamentForWeek(Competitor competitor, int week = -1, int drawType = -1)
	{
		if (!competitor.Human)
		{
			return -1;
		}
		CoachState.PlayerState state = this.GetZoneCell(competitor);
		if (week != -1)
		{
			// Normalizes weeks above 52, e.g. 53 becomes 1 and 104 becomes 52.
			week = (week - 1) % 52 + 1;
			if (drawType == 0 && !state.Tournaments[week].Single)
			{
				return -1;
			}
			if (drawType == 1 && !state.Tournaments[week].Double)
			{
				return -1;
			}
			return state.Tournaments[week].Tournament;
		}
		else
		{
			for (int i = 1; i <= 52; i++)
			{
				if (state.Tournaments[i].Tournament != -1)
				{
					if (drawType != 0 || state.Tournaments[i].Single)
					{
						if (drawType != 1 || state.Tournaments[i].Double)
						{
							return state.Tournaments[i].Tournament;
						}
					}
				}
			}
			return -1;
		}
	}
}
