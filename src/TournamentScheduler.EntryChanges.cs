/*
 * Manages a player's entries in tournament draws and moves draws between fixtures and the yearly
 * archive streams. ResolveCompetitor takes a player, and a doubles partner where there is one, out
 * of main-draw or alternate slots and clears their start rounds. TryAssignWildcard calls it to
 * free a slot before placing a wildcard. PlanQualifiers works out which qualifier draws are still
 * open to a player and shows a menu. It then books whatever choice the menu leaves in the
 * WT_Intern config section, and RecordSlot notes the booked brackets in the coach state.
 * LoadArchivedDraw writes a fixture into Archives[yearIndex], and BuildDraw and ResolveSeedId read
 * that same layout back by seeking to the per-year offsets in DrawSettings.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Clears a player's draw entries. compet 2 runs the loop for singles and then doubles. Without
	/// alternate, the fixture is Brackets2 at the competition's StartRound, or at altIndex when
	/// that is given. With alternate, AltSlots is scanned, or only AltSlots[altIndex]. Main slots
	/// get -2 and alternate slots -1. When reason is not None and the partner's seat is human, a
	/// Skill29 menu opens for the partner with 0 for Tie and 1 otherwise.
	/// </summary>
	internal void ResolveCompetitor(int playerId, TournamentScheduler.CategoryKind reason = TournamentScheduler.CategoryKind.None, int compet = 2, int slot = -1, bool alternate = false, int keepBank = -1, int altIndex = -1)
	{
		bool bothKinds = false;
		Competitor player = this.GetPlayer(playerId);
		int requestedSlot = slot;
		// A caller's slot is dropped in alternate mode, so each alternate fixture is searched. The
		// original value is kept only for the consistency check on the alternate path.
		if (alternate && slot != -1)
		{
			slot = -1;
		}
		// compet 2 starts with singles; the bottom of the while loop switches to doubles and
		// resets slot.
		if (compet == 2)
		{
			bothKinds = true;
			compet = 0;
		}
		else if (!alternate && this.GetPlayer(playerId).Compet[compet].StartRound == -1 && altIndex == -1)
		{
			// One competition with no start round, no alternate flag and no altIndex has no
			// main-draw slot to clear.
			return;
		}
		CAssert.Check(altIndex == -1 || compet != 2, "");
		while (true)
		{
			TournamentScheduler.Competition competition = player.Compet[compet];
			// A bracketIndex of -1 with alternate false stops the for loop before its first pass.
			int bracketIndex = (altIndex == -1) ? competition.StartRound : altIndex;
			// index only chooses the fixture when alternate is set and altIndex is -1. Otherwise
			// every pass reads the same fixture, and the first pass that finds a bank ends in
			// break.
			for (int index = 0; index < 45 && (bracketIndex != -1 || alternate); index++)
			{
				TournamentScheduler.Fixture fixture = alternate ? ((altIndex == -1) ? this.AltSlots[index][compet] : this.AltSlots[altIndex][compet]) : this.Brackets2[bracketIndex][compet];
				if (fixture.BnkNum != -1)
				{
					// A slot found in one alternate fixture carries over to the next pass only
					// when it was not -1.
					if (slot == -1)
					{
						slot = this.IndexOfPlayer(fixture, playerId, true);
					}
					CAssert.Check(slot != -1 || alternate || compet == 1, "");
					if (slot == -1 && !alternate && compet != 1)
					{
						Debug.LogWarningFormat("k {0} ({1}) Not In !", new object[]
						{
							playerId,
							this.GetPlayerBank(player.TourNum).Country
						});
					}
					if (slot == -1)
					{
						// A doubles pair may be found by the partner's id: Partner[0] is used for
						// main draws and Partner[1] for alternates.
						if (compet == 1)
						{
							if (player.Partner[alternate ? 1 : 0] != -1)
							{
								slot = this.IndexOfPlayer(fixture, player.Partner[alternate ? 1 : 0], true);
								CAssert.Check(slot != -1 || alternate, "");
							}
						}
						if (slot == -1)
						{
							// Still not found: a pinned alternate fixture ends the search, an
							// alternate scan goes on to the next AltSlots entry, and a main
							// fixture ends it.
							if (alternate)
							{
								if (altIndex != -1)
								{
									break;
								}
								continue;
							}
							else
							{
								if (bracketIndex == -1)
								{
									continue;
								}
								break;
							}
						}
					}
					if (!alternate)
					{
						// keepBank protects a singles main-draw entry in that bank, so nothing is
						// cleared.
						if (keepBank == fixture.BnkNum && compet == 0)
						{
							break;
						}
						int startRound = competition.StartRound;
						// When altIndex is given and a start round is still set, the competition
						// record is left alone and only the slot is cleared.
						if (altIndex == -1 || startRound == -1)
						{
							CAssert.Check(player.Rating == fixture.BnkNum || startRound == -1, "");
							CAssert.Check(competition.LostRound == -1, "");
							competition.StartRound = -1;
							competition.IsSuspended = false;
						}
						// The player's seed, id and rank are wiped in the slot. Singles, or
						// doubles without a partner, stop here.
						fixture.Seed[slot] = -2;
						fixture.SetPlayer(slot, -2);
						fixture.Rank[slot][0] = -1;
						if (compet != 1)
						{
							break;
						}
						if (player.Partner[alternate ? 1 : 0] == -1)
						{
							break;
						}
						// The slot's partner field must be empty, the partner, or the player
						// themself before it is wiped.
						CAssert.Check(fixture.Partner[slot] == -1 || fixture.Partner[slot] == player.Partner[alternate ? 1 : 0] || fixture.Partner[slot] == playerId, "");
						fixture.Rank[slot][1] = -1;
						fixture.Partner[slot] = -1;
						Competitor partner = this.GetPlayer(player.Partner[alternate ? 1 : 0]);
						TournamentScheduler.Competition partnerCompetition = partner.Compet[compet];
						// The partner's competition record gets the same reset under the same
						// altIndex rule as the player's.
						if (altIndex == -1 || startRound == -1)
						{
							CAssert.Check(partner.Rating == fixture.BnkNum || startRound == -1, "");
							CAssert.Check(partnerCompetition.LostRound == -1, "");
							partnerCompetition.StartRound = -1;
							partnerCompetition.IsSuspended = false;
						}
						if (!this.IsHumanSeat(player.Partner[alternate ? 1 : 0]) || reason == TournamentScheduler.CategoryKind.None)
						{
							break;
						}
						// startRound is read before the reset, so the menu gets the round the pair
						// held.
						this.OpenMenu(TournamentScheduler.MessageKind.Skill29, startRound, compet, player.Partner[alternate ? 1 : 0], (reason == TournamentScheduler.CategoryKind.Tie) ? 0f : 1f, 0f, false);
						break;
					}
					else
					{
						// Only the player id is removed from an alternate slot. Seed, rank and
						// partner fields are left as they are.
						CAssert.Check(requestedSlot == -1 || requestedSlot == slot, "");
						// keepBank skips the clear for singles, but the partner menu below can
						// still open.
						if (fixture.BnkNum != keepBank || compet != 0)
						{
							fixture.SetPlayer(slot, -1);
						}
						if (!this.IsHumanSeat(player.Partner[alternate ? 1 : 0]) || reason == TournamentScheduler.CategoryKind.None)
						{
							break;
						}
						// Alternate fixtures are reported to the menu as their index plus 45, e.g.
						// AltSlots[3] becomes 48.
						this.OpenMenu(TournamentScheduler.MessageKind.Skill29, ((altIndex != -1) ? altIndex : index) + 45, compet, player.Partner[alternate ? 1 : 0], (reason == TournamentScheduler.CategoryKind.Tie) ? 0f : 1f, 0f, false);
						break;
					}
				}
			}
			if (!bothKinds || compet != 0)
			{
				break;
			}
			compet = 1;
			slot = -1;
		}
		// Rating holds the bank number the player is entered in. It is reset only after a
		// main-draw removal leaves no start round in either competition.
		if (altIndex == -1 && player.Compet[0].StartRound == -1 && player.Compet[1].StartRound == -1)
		{
			player.Rating = -1;
		}
	}

	/// <summary>
	/// Offers other qualifier draws to a player or their partner and books the choice. The bits
	/// 1&lt;&lt;kind of the BookResult select which competitions (0 singles, 1 doubles) are looked
	/// at. Bits with no open qualifier are removed before the menu. The value returned is whatever
	/// the menu left in EnterOtherQualif.
	/// </summary>
	internal TournamentScheduler.BookResult PlanQualifiers(int playerId, int compet, int bracketIndex, bool forPartner, bool recheck = false)
	{
		TournamentScheduler.BookResult result = TournamentScheduler.BookResult.Easy;
		Competitor player = this.GetPlayer(playerId);
		CAssert.Check(player.Partner[0] != -1 || !forPartner, "");
		if (forPartner && player.Partner[0] == -1)
		{
			return TournamentScheduler.BookResult.Easy;
		}
		Competitor entrant = forPartner ? this.GetPlayer(player.Partner[0]) : player;
		// The coach state belongs to the entrant, which is the partner when forPartner is set.
		CoachState.PlayerState state = this.GetZoneCell(entrant);
		int week = 0;
		if (!recheck)
		{
			TournamentScheduler.Fixture fixture = this.Brackets2[bracketIndex][compet];
			TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
			TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
			week = (int)info.Week;
			if (category.HasDoubles)
			{
				// Categories with doubles first try AllocateDrawSlot. A Legend or Custom result is
				// returned at once, with no menu.
				result = this.AllocateDrawSlot(playerId, state.DoQualif, compet, 0, bracketIndex);
			}
			if (result == TournamentScheduler.BookResult.Legend || result == TournamentScheduler.BookResult.Custom)
			{
				return result;
			}
			// For doubles where neither the player nor the partner has a singles ArchiveRanks
			// entry, the result is Expert if GetTournamentForWeek finds a tournament for the
			// entrant that week, and Hard otherwise.
			if (compet == 1 && this.ArchiveRanks[0][playerId] == -1 && player.Partner[0] != -1 && this.ArchiveRanks[0][(int)player.Partner[0]] == -1)
			{
				if (this.GetTournamentForWeek(entrant, (int)info.Week, 0) != -1)
				{
					result = TournamentScheduler.BookResult.Expert;
				}
				else
				{
					result = TournamentScheduler.BookResult.Hard;
				}
			}
			else if (compet == 0 && this.GetTournamentForWeek(entrant, (int)info.Week, 1) == -1)
			{
				result = TournamentScheduler.BookResult.Normal;
			}
		}
		else
		{
			// A recheck starts from Expert, and the per-kind bit tests below decide what is
			// examined.
			result = TournamentScheduler.BookResult.Expert;
		}
		int plannedCount = 0;
		// CarryOverFlags is a static buffer and PlannedSlots is an instance buffer, and both are
		// reset here. plannedCount is the number of PlannedSlots filled.
		ArrayUtil.Clear<bool>(TournamentScheduler.CarryOverFlags);
		ArrayUtil.Fill<int>(this.PlannedSlots, -1, -1);
		for (int kind = 0; kind < 2; kind++)
		{
			if ((result & (TournamentScheduler.BookResult)(1 << kind)) != 0)
			{
				if (kind != 1 || player.Partner[0] != -1)
				{
					// On a recheck, doubles is skipped when CanStillCompete returns true for the
					// entrant's partner.
					if (kind == 1 && player.Partner[0] != -1 && recheck)
					{
						CAssert.Check(entrant.Partner[0] != -1, "");
						if (this.CanStillCompete(this.GetPlayer(entrant.Partner[0]), false))
						{
							continue;
						}
					}
					for (int j = 0; j < 2; j++)
					{
						// BestRanks[j] is the lowest Order for tour j. For doubles it is the
						// better of the pair, e.g. orders 40 and 25 give 25.
						TournamentScheduler.BestRanks[j] = (int)entrant.Compet[kind].Rank[j][0].Order;
						if (kind == 1 && player.Partner[0] != -1)
						{
							TournamentScheduler.BestRanks[j] = Mathf.Min(TournamentScheduler.BestRanks[j], (int)this.GetPlayer(player.Partner[0]).Compet[kind].Rank[j][0].Order);
						}
					}
					for (int index = 0; index < 45; index++)
					{
						// ScratchFlags is static and cleared per fixture, so a flag set for one
						// qualifier does not leak to the next.
						ArrayUtil.Clear<bool>(TournamentScheduler.ScratchFlags);
						TournamentScheduler.Fixture qualifFixture = this.Brackets2[index][kind];
						if (qualifFixture.BnkNum != -1 && qualifFixture.Qualif)
						{
							TournamentScheduler.TournamentInfo qualifInfo = this.SetCurrentEntry(qualifFixture.BnkNum);
							TournamentScheduler.CategoryInfo qualifCategory = this.Categories[(int)qualifInfo.Category];
							if (qualifCategory.LevelInfo != TournamentScheduler.CategoryKind.Tie)
							{
								if (kind == 0)
								{
									// The singles pass clears that tournament's doubles flag. The
									// doubles pass, if it runs, sets it again.
									qualifInfo.ByeFlags[1] = false;
								}
								bool outranked = false;
								// SetPoints[kind][0] is the AltSlots index of the tournament's
								// main fixture. The asserts check it has the same bank and is not
								// a qualifier.
								int mainIndex = (int)qualifInfo.SetPoints[kind][0];
								TournamentScheduler.Fixture mainFixture = this.AltSlots[mainIndex][kind];
								CAssert.Check(mainFixture.BnkNum == qualifFixture.BnkNum, "");
								CAssert.Check(!mainFixture.Qualif, "");
								if (recheck)
								{
									if (mainFixture.Points3 != -1)
									{
										// The entrant counts as outranked when its best Order is
										// lower than that of the main fixture's Points3 player,
										// e.g. 50 against 60.
										int rank = (int)this.GetPlayer(mainFixture.Points3).Compet[kind].Rank[(int)qualifCategory.Tour][0].Order;
										if (TournamentScheduler.BestRanks[(int)qualifCategory.Tour] < rank)
										{
											outranked = true;
										}
									}
								}
								else
								{
									int seedRank = (int)qualifInfo.SeedRanks[kind];
									// On a first check the entrant is also outranked when the main
									// draw's count is below the seed rank, e.g. 28 entrants
									// against a seed rank of 32. An outranked entrant is never
									// offered this qualifier.
									outranked = (this.RankCounts[kind][1][mainIndex] < seedRank);
									if (!outranked && mainFixture.Points3 != -1)
									{
										int rank2 = (int)this.GetPlayer(mainFixture.Points3).Compet[kind].Rank[(int)qualifCategory.Tour][0].Order;
										if (TournamentScheduler.BestRanks[(int)qualifCategory.Tour] < rank2)
										{
											outranked = true;
										}
									}
								}
								bool drawFull = false;
								if (recheck)
								{
									// A recheck needs the qualifier's rounds to fit in the days
									// left this week (3 rounds on day 4: 3 <= 7 - 4) and the
									// fixture's Round to equal its NbRound.
									if (!outranked && qualifCategory.Qualif[kind].NbRound <= 7 - this.Calendar.DayOfWeek && qualifFixture.NbRound == qualifFixture.Round)
									{
										drawFull = true;
									}
								}
								else if (!outranked)
								{
									// On a first check the qualifier is full when its count
									// reaches Draw.
									drawFull = ((int)this.RankCounts[kind][0][index] >= (int)qualifFixture.Draw);
								}
								if (drawFull && !qualifCategory.HasDoubles)
								{
									// In a full singles-only draw, slots are searched from the
									// back for a non-human seat that is empty or held by a worse
									// Order. Seed -4 marks a wildcard, and an occupied wildcard
									// slot is not chosen.
									for (int l = (int)qualifFixture.Draw - 1; l >= 0; l--)
									{
										int occupant = (int)qualifFixture.GetPlayer(l);
										if (!this.IsHumanSeat(occupant) && (occupant < 0 || ((int)this.GetPlayer(occupant).Compet[kind].Rank[(int)qualifCategory.Tour][0].Order > TournamentScheduler.BestRanks[(int)qualifCategory.Tour] && (int)qualifFixture.Seed[l] != -4)))
										{
											TournamentScheduler.ScratchFlags[kind] = true;
											break;
										}
									}
								}
								else if (!outranked)
								{
									// A qualifier with room is always open on a first check. On a
									// recheck it is open only for categories with doubles that
									// pass the same round and day test.
									if (!recheck || (qualifCategory.HasDoubles && (int)qualifFixture.NbRound == (int)qualifFixture.Round && (int)qualifCategory.Qualif[kind].NbRound <= 7 - this.Calendar.DayOfWeek))
									{
										TournamentScheduler.ScratchFlags[kind] = true;
									}
								}
								qualifInfo.ByeFlags[kind] = TournamentScheduler.ScratchFlags[kind];
								if (TournamentScheduler.ScratchFlags[kind])
								{
									// When doubles is flagged and singles was also requested, the
									// tournament's singles qualifier flag is copied in, so both
									// kinds are ORed into CarryOverFlags.
									if (kind == 1 && (result & TournamentScheduler.BookResult.Normal) != (TournamentScheduler.BookResult)0 && qualifInfo.SetPoints[0][1] != -1)
									{
										CAssert.Check(this.Brackets2[(int)qualifInfo.SetPoints[0][1]][0].Qualif, "");
										TournamentScheduler.ScratchFlags[0] = qualifInfo.ByeFlags[0];
									}
									for (int n = 0; n < 2; n++)
									{
										TournamentScheduler.CarryOverFlags[n] |= TournamentScheduler.ScratchFlags[n];
									}
									if (!TournamentScheduler.ScratchFlags[kind ^ 1])
									{
										// Each slot is stored as index + kind*45, e.g. a doubles
										// qualifier at index 7 is stored as 52. It is stored only
										// when the other kind was not flagged for the same
										// fixture.
										this.PlannedSlots[plannedCount] = index + kind * 45;
										plannedCount++;
									}
								}
							}
						}
					}
				}
			}
		}
		for (int m = 0; m < 2; m++)
		{
			if (!TournamentScheduler.CarryOverFlags[m])
			{
				result &= ~((TournamentScheduler.BookResult)(1 << m));
			}
		}
		// These values are written before the menu opens. EnterOtherQualif is reset to 0 so the
		// read after the menu does not see an old choice.
		ConfigStore.Config.SetDouble("WT_Intern", "NbOtherQualif", (double)plannedCount);
		ConfigStore.Config.SetBool("WT_Intern", "NoPartner", player.Partner[0] == -1);
		ConfigStore.Config.SetULong("WT_Intern", "EnterOtherQualif", 0UL);
		if (recheck)
		{
			if (plannedCount != 0)
			{
				this.OpenMenu(TournamentScheduler.MessageKind.Skill40, bracketIndex, compet, playerId, (int)result, 0f, false);
			}
		}
		else
		{
			this.OpenMenu(TournamentScheduler.MessageKind.Skill15, bracketIndex, compet, playerId, (int)result, 0f, false);
		}
		if (!recheck)
		{
			// The entry that triggered this call drops the competition for its week, and an entry
			// with neither competition loses its tournament.
			CoachState.PlayerState.TournamentEntry entry = state.Tournaments[week];
			if (compet == 0)
			{
				entry.Single = false;
			}
			else
			{
				entry.Double = false;
			}
			if (!entry.Single && !entry.Double)
			{
				entry.Tournament = -1;
			}
		}
		// From here the result is the menu's choice, or -1 if the key is missing.
		result = (TournamentScheduler.BookResult)ConfigStore.Config.GetInt("WT_Intern", "EnterOtherQualif", -1, true);
		if (result != TournamentScheduler.BookResult.Easy)
		{
			int bankNum = ConfigStore.Config.GetInt("WT_Intern", "BnkNum", 0, true);
			// The unsigned cast makes a negative BnkNum fail, so only banks below day are booked.
			if ((long)(uint)bankNum < (long)this.day)
			{
				TournamentScheduler.TournamentInfo target = this.SetCurrentEntry(bankNum);
				// A recheck books singles into the target's singles main bracket (Seed, Style 0)
				// and adds doubles as RoundIndex. Doubles alone use Seed with Style 1.
				if (recheck)
				{
					if ((result & TournamentScheduler.BookResult.Normal) != (TournamentScheduler.BookResult)0)
					{
						state.Seed = target.SetPoints[0][1];
						state.Style = 0;
						this.FindBankSlot(entrant.TourNum, bankNum, false, false, 0, false, true);
						if ((result & TournamentScheduler.BookResult.Hard) != (TournamentScheduler.BookResult)0)
						{
							state.RoundIndex = target.SetPoints[1][1];
						}
					}
					else if ((result & TournamentScheduler.BookResult.Hard) != (TournamentScheduler.BookResult)0)
					{
						state.Seed = target.SetPoints[1][1];
						state.Style = 1;
					}
					if ((result & TournamentScheduler.BookResult.Hard) != (TournamentScheduler.BookResult)0)
					{
						this.FindBankSlot(entrant.TourNum, bankNum, false, false, 1, false, true);
						Competitor partner = this.GetPlayer(entrant.Partner[0]);
						// A partner with no Rating is given the doubles start round and the bank,
						// as ResolveCompetitor expects when it clears them later.
						if (partner.Rating == -1)
						{
							partner.Compet[1].StartRound = (sbyte)target.SetPoints[1][1];
							partner.Rating = (short)bankNum;
						}
					}
				}
				else
				{
					if ((result & TournamentScheduler.BookResult.Normal) != (TournamentScheduler.BookResult)0)
					{
						// A singles booking happens only when the target has a singles main
						// bracket. A doubles caller books through FindBankSlot and a singles
						// caller through AllocateDrawSlot, and RecordSlot records the bracket
						// either way.
						if (target.SetPoints[0][1] != -1)
						{
							if (compet == 1)
							{
								this.FindBankSlot(entrant.TourNum, bankNum, false, false, 0, false, false);
							}
							else
							{
								this.AllocateDrawSlot(playerId, EntryPhase.MainDraw, 0, 0, (int)target.SetPoints[0][1]);
							}
							this.RecordSlot(entrant, 0, (int)target.SetPoints[0][1]);
						}
					}
					if ((result & TournamentScheduler.BookResult.Hard) != (TournamentScheduler.BookResult)0)
					{
						// A singles caller only marks the week's doubles entry in the coach state.
						// A doubles caller allocates the doubles main bracket directly.
						if (compet == 0)
						{
							state.Tournaments[(int)target.Week].Double = true;
							state.Tournaments[(int)target.Week].Tournament = (short)bankNum;
						}
						else if (target.SetPoints[1][1] != -1)
						{
							this.AllocateDrawSlot(playerId, EntryPhase.MainDraw, 1, 0, (int)target.SetPoints[1][1]);
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The first bracket booked goes to Seed and Style, and a second one, which may only be
	/// doubles, goes to RoundIndex. For doubles the partner's ArchiveRanks becomes BnkNum + day,
	/// and a human partner's coach state gets the same Seed or RoundIndex update.
	/// </summary>
	internal void RecordSlot(Competitor competitor, int compet, int bracketIndex)
	{
		CoachState.PlayerState state = this.GetZoneCell(competitor);
		if (state.Seed == -1)
		{
			state.Seed = (short)bracketIndex;
			state.Style = (byte)compet;
		}
		else
		{
			CAssert.Check(compet == 1, "");
			state.RoundIndex = (short)bracketIndex;
		}
		if (compet == 1 && competitor.Partner[0] != -1)
		{
			this.ArchiveRanks[1][(int)competitor.Partner[0]] = this.Brackets2[bracketIndex][compet].BnkNum + this.day;
			if (this.IsHumanSeat(competitor.Partner[0]))
			{
				CoachState.PlayerState partnerState = this.GetZoneCell(this.GetPlayer(competitor.Partner[0]));
				if (partnerState.Seed == -1)
				{
					partnerState.Seed = (short)bracketIndex;
					partnerState.Style = (byte)compet;
					return;
				}
				partnerState.RoundIndex = (short)bracketIndex;
			}
		}
	}

	/// <summary>
	/// Tries to give the bank's player a wildcard place in a fixture by removing a low-placed
	/// foreign computer entrant. It returns false for Retired3, Tie and Walkover categories, for
	/// doubles, when NbWildcard places are already used, or when the tournament's country is
	/// neither the bank's nor -1.
	/// </summary>
	internal bool TryAssignWildcard(CPlayerBnk bank, TournamentScheduler.Fixture fixture, ref int wildcardCount, int compet, int bracketIndex, bool alternate = false)
	{
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Retired3 || category.LevelInfo == TournamentScheduler.CategoryKind.Tie || category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
		{
			return false;
		}
		Competitor player = this.GetPlayer(bank.TourNum);
		bool forceNotify = false;
		int anyCountry = -1;
		int partnerId = player.Partner[alternate ? 0 : 1];
		if (compet == 1)
		{
			return false;
		}
		if (wildcardCount >= category.NbWildcard || (info.Country != bank.Country && info.Country != anyCountry))
		{
			return false;
		}
		int replaced = -1;
		int slotIndex = -1;
		int entrantCount = (int)this.RankCounts[compet][alternate ? 0 : 1][bracketIndex];
		CAssert.Check(entrantCount >= (int)(category.NbWildcard * 2 + 1), "");
		// Only the last NbWildcard*2+1 entrants are candidates, e.g. 20 entrants and 2 wildcards
		// check slots 19 down to 15.
		int candidates = Mathf.Min(entrantCount, (int)(category.NbWildcard * 2 + 1));
		int offset;
		for (offset = 0; offset < candidates; offset++)
		{
			slotIndex = entrantCount - offset - 1;
			replaced = (int)fixture.GetPlayer(slotIndex);
			// A candidate must be an occupied slot held by another country's non-human player who
			// is not the fixture's Points3.
			if (replaced >= 0 && this.GetPlayerBank(replaced).Country != info.Country && !this.IsHumanSeat(replaced) && replaced != (int)fixture.Points3)
			{
				break;
			}
		}
		if (offset == candidates)
		{
			return false;
		}
		// The alternate flag is passed inverted, so a fixture handled here with alternate true is
		// cleared through ResolveCompetitor's main-draw path.
		this.ResolveCompetitor(replaced, TournamentScheduler.CategoryKind.None, compet, -1, !alternate, -1, -1);
		this.GetPlayer(replaced).Compet[compet].Wildcard = false;
		player.Compet[compet].Wildcard = true;
		wildcardCount = wildcardCount + 1;
		// With alternate the player is set straight into the slot and ArchiveRanks stores BnkNum +
		// day. Otherwise AddToDraw places them and BnkNum is stored alone.
		if (alternate)
		{
			fixture.SetPlayer(slotIndex, bank.TourNum);
			this.ArchiveRanks[compet][(int)bank.TourNum] = fixture.BnkNum + this.day;
			if (compet == 1 && partnerId != -1)
			{
				this.ArchiveRanks[compet][partnerId] = fixture.BnkNum + this.day;
			}
		}
		else
		{
			this.AddToDraw(fixture, slotIndex, (int)bank.TourNum, compet);
			this.ArchiveRanks[compet][(int)bank.TourNum] = (int)fixture.BnkNum;
			if (compet == 1 && partnerId != -1)
			{
				this.ArchiveRanks[compet][partnerId] = (int)fixture.BnkNum;
			}
		}
		// Seed -4 marks the slot as a wildcard, which PlanQualifiers' full-draw scan will not hand
		// to a qualifier.
		fixture.Seed[slotIndex] = -4;
		this.ArchiveRanks[compet][replaced] = -1;
		if (compet == 1)
		{
			Competitor previous = this.GetPlayer(replaced);
			if (previous.Partner[alternate ? 0 : 1] != -1)
			{
				this.ArchiveRanks[compet][(int)previous.Partner[alternate ? 0 : 1]] = -1;
			}
			fixture.Partner[slotIndex] = (short)partnerId;
		}
		if (player.Human || forceNotify)
		{
			if (!fixture.Qualif)
			{
				// Non-qualifier fixtures are reported to the menu with 45 added to their index.
				bracketIndex += 45;
			}
			this.OpenMenu(TournamentScheduler.MessageKind.Skill4, bracketIndex, compet, bank.TourNum, 1f, 0f, false);
		}
		return true;
	}

	/// <summary>
	/// Counts first-round occupants from a country. Slot j maps to
	/// Match[j&gt;&gt;1].Player[j&amp;1], e.g. j 5 is match 2, player 1. When the fixture's
	/// SeedIndex is 0, the occupants of Brackets2[0][compet] are added as well.
	/// </summary>
	internal int CountCountryEntrants(TournamentScheduler.Fixture fixture, int country, int compet)
	{
		int count = 0;
		for (int i = 0; i < 2; i++)
		{
			TournamentScheduler.Fixture current = (i != 0) ? this.Brackets2[(int)fixture.SeedIndex][compet] : fixture;
			for (int j = 0; j < (int)(current.NbMatch * 2); j++)
			{
				int occupant = (int)current.Match[j >> 1].Player[j & 1];
				if (occupant >= 0 && this.GetPlayerBank(occupant).Country == country)
				{
					count++;
				}
			}
			if (fixture.SeedIndex != 0)
			{
				break;
			}
		}
		return count;
	}

	internal bool IsStadiumIndoor(int stadium)
	{
		// The section name pads the number to two digits, e.g. 7 reads "Stadium07". A missing key
		// gives false.
		return ConfigStore.Config.GetBool("Stadium" + stadium.ToString("D2"), "Indoor", false);
	}

	/// <summary>
	/// Writes a fixture into the archive stream at its year's offset, using the layout that
	/// BuildDraw reads back field for field. A missing archive for the current year is rebuilt with
	/// FillChecksumRange first.
	/// </summary>
	internal void LoadArchivedDraw(TournamentScheduler.Fixture fixture, int compet)
	{
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
		int yearIndex = (int)this.Calendar.StartOffset;
		// A qualifier for week 1 is stored one year later unless the calendar is at week 0.
		if (info.Week == 1 && fixture.Qualif && this.Calendar.Week != 0)
		{
			yearIndex++;
		}
		TournamentScheduler.BracketNode node = info.DrawSettings[compet][fixture.Qualif ? 1 : 0];
		CAssert.Check(node.MatchCounts[yearIndex] != -1, "");
		CAssert.Check(this.Archives[yearIndex] != null, "");
		int year = this.Calendar.GetYear();
		if (this.Archives[yearIndex] == null && yearIndex == year - this.Calendar.StartYear)
		{
			this.FillChecksumRange(year, this.Calendar.StartYear, 1, this.GroupSeeds[this.TourIndex], true, -1);
		}
		BinaryStream stream = this.Archives[yearIndex];
		BinaryStream.Seek(node.MatchCounts[yearIndex]);
		if (node.RankLimit != -1)
		{
			// Points3 is stored only when the node reserves a field for it. Otherwise the
			// fixture's own Points3 is cleared.
			stream.WriteValue((int)fixture.Points3, (int)node.RankLimit, false);
			CAssert.Check(!fixture.Qualif || fixture.Points3 == -1, "");
		}
		else
		{
			fixture.Points3 = -1;
		}
		CAssert.Check(node.NbRound == fixture.NbRound, "");
		CAssert.Check((int)node.NbPlayer == (int)fixture.Rounds[1] * 2, "");
		// Each first-round slot stores its player and seed, plus the partner for doubles.
		for (int i = 0; i < (int)node.NbPlayer; i++)
		{
			stream.WriteAt((int)fixture.Match[i >> 1].Player[i & 1], (int)node.Cut, i);
			stream.WriteSignedAt((int)fixture.Seed[i], (int)node.Limit, i);
			if (compet == 1)
			{
				stream.WriteAt((int)((short)fixture.Partner[i]), (int)node.Threshold, i);
			}
		}
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
		{
			CAssert.Check(fixture.Points3 == -1, "");
			// Tie draws store 64 cells. Formats up to 1 pack ground into the low byte and stadium
			// into the high byte. Later formats use three entries per cell, 192 in all, with the
			// third entry -1.
			int cellCount = 64;
			if (this.FormatByTour[this.TourIndex] <= 1)
			{
				for (int j = 0; j < cellCount; j++)
				{
					short packed = (short)(((int)fixture.Ground[j] & 255) | (int)fixture.Stadium[j] << 8);
					stream.WriteAt((int)packed, (int)node.Offset, j);
				}
			}
			else
			{
				cellCount *= 3;
				int j = 0;
				int cell = 0;
				while (j < cellCount)
				{
					stream.WriteAt((int)fixture.Ground[cell], (int)node.Offset, j);
					stream.WriteAt((int)fixture.Stadium[cell], (int)node.Offset, j + 1);
					stream.WriteAt(-1, (int)node.Offset, j + 2);
					j += 3;
					cell++;
				}
			}
		}
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
		{
			int round = 1;
			int written = 0;
			// Walkover draws also store the players of every round after the first. The count must
			// equal NbMatch*2 - NbPlayer before the aligned set scores are written.
			while (round < (int)fixture.NbRound)
			{
				int matchCount = (int)(fixture.Rounds[round + 1] - fixture.Rounds[round]);
				for (int l = 0; l < matchCount * 2; l++)
				{
					stream.WriteAt((int)fixture.Match[(int)fixture.Rounds[round] + (l >> 1)].Player[l & 1], (int)node.Bias, written);
					written++;
				}
				round++;
			}
			CAssert.Check(written == (int)node.NbMatch * 2 - (int)node.NbPlayer, "");
			BinaryStream.Align((int)node.Weight2);
			for (int m = 0; m < (int)node.NbPlayer; m++)
			{
				info.SetScores[compet][m].WriteTo(stream);
			}
		}
		for (int n = 0; n < (int)node.NbSubRound; n++)
		{
			// The NbSubRound entries after the last round hold the final results and must all be
			// set.
			short winner = fixture.Match[(int)fixture.Rounds[(int)fixture.NbRound] + (n >> 1)].Player[n & 1];
			stream.WriteAt((int)winner, (int)node.Delta, n);
			CAssert.Check(winner >= 0, "");
		}
		BinaryStream.Align((int)node.Score2);
		for (int matchIndex = 0; matchIndex < (int)node.NbMatch; matchIndex++)
		{
			// The last match uses NbSet[1] and the others use NbSet[0].
			fixture.Match[matchIndex].WriteTo(stream, (int)node.NbSet[(matchIndex == (int)node.NbMatch - 1) ? 1 : 0]);
		}
		for (int roundIndex = 0; roundIndex < (int)node.NbRound + 1; roundIndex++)
		{
			CAssert.Check((int)node.Rounds[roundIndex] == (int)fixture.Rounds[roundIndex], "");
		}
	}

	/// <summary>
	/// Builds a fixture from the archive into the reusable buffer TourFixtures[bufferIndex]. Repeating a
	/// request with the same bank, competition, qualif and year returns the buffer as it is.
	/// NbRound 0 means no draw is available: the event is inactive that year, not yet played, or
	/// not archived.
	/// </summary>
	internal TournamentScheduler.Fixture BuildDraw(int bankNum, int compet, bool qualif, int yearIndex, int bufferIndex = 0, bool withRanks = true)
	{
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(bankNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
		TournamentScheduler.BracketNode node = info.DrawSettings[compet][qualif ? 1 : 0];
		TournamentScheduler.Fixture fixture = this.TourFixtures[bufferIndex];
		if (yearIndex < 0)
		{
			yearIndex = (int)this.Calendar.StartOffset;
		}
		// The buffer is reused as a cache keyed on bank, competition (kept in Seeded), qualif flag
		// and year. These keys are written before the early returns, so an unavailable draw is
		// also returned from the cache on repeat.
		if (bankNum == (int)fixture.BnkNum && compet == (int)fixture.Seeded && qualif == fixture.Qualif && yearIndex == (int)fixture.Year)
		{
			return fixture;
		}
		fixture.BnkNum = (short)bankNum;
		fixture.Seeded = (byte)compet;
		fixture.Qualif = qualif;
		fixture.Year = (sbyte)yearIndex;
		if (!this.Tournaments[bankNum].IsActiveYear(this.Calendar.StartYear + yearIndex))
		{
			fixture.NbRound = 0;
			return fixture;
		}
		fixture.NbRound = node.NbRound;
		ArrayUtil.Fill<short>(fixture.Rounds, (short)(-1), -1);
		for (int i = 0; i < (int)(node.NbRound + 1); i++)
		{
			fixture.Rounds[i] = (short)node.Rounds[i];
		}
		// NbMatch is the number of first-round matches.
		fixture.NbMatch = (short)((int)fixture.Rounds[1] - (int)fixture.Rounds[0]);
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
		{
			fixture.Draw = (short)((int)fixture.NbMatch * 2);
		}
		else if (qualif)
		{
			fixture.Draw = (short)this.ComputeDrawSize((int)category.Qualif[compet].Draw, (int)category.Qualif[compet].NbRound, compet, info);
		}
		else
		{
			fixture.Draw = info.Draw[compet];
		}
		// Main draws are dated DrawSeeds[0] weeks after the tournament week, and a draw dated
		// after the current calendar week is not available yet.
		int week = (int)info.Week + ((!qualif) ? ((int)info.DrawSeeds[0]) : 0);
		if (yearIndex > (int)this.Calendar.StartOffset || (yearIndex == (int)this.Calendar.StartOffset && week > (int)this.Calendar.Week))
		{
			fixture.NbRound = 0;
			return fixture;
		}
		if (node.MatchCounts[yearIndex] == -1)
		{
			Debug.LogErrorFormat("Error: requested a draw that is not archived (for tournament '{0}' on YearIndex #{1})\n", new object[]
			{
				info,
				yearIndex
			});
			fixture.NbRound = 0;
			return fixture;
		}
		BinaryStream stream = this.Archives[yearIndex];
		BinaryStream.Seek(node.MatchCounts[yearIndex]);
		if (node.RankLimit != -1)
		{
			fixture.Points3 = stream.ReadValue((int)node.RankLimit, false);
		}
		else
		{
			fixture.Points3 = -1;
		}
		int rankYear = yearIndex;
		int rankWeek = (int)info.Week;
		if (fixture.Qualif && category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
		{
			// Ranks are taken from the tournament week, one week earlier for non-Tie qualifiers.
			// Week 52 rolls over to week 0 of the next year, and a year at or past MaxYear2 makes
			// the draw unavailable.
			rankWeek--;
		}
		if (rankWeek == 52)
		{
			rankWeek = 0;
			rankYear++;
			if (rankYear >= TournamentScheduler.MaxYear2)
			{
				fixture.NbRound = 0;
				return fixture;
			}
		}
		for (int i = 0; i < (int)node.NbPlayer; i++)
		{
			int playerId = (int)stream.ReadAt((int)node.Cut, i);
			fixture.Match[i >> 1].Player[i & 1] = (short)playerId;
			fixture.Seed[i] = stream.ReadSignedAt((int)node.Limit, i);
			if (withRanks)
			{
				if (playerId >= 0)
				{
					TournamentScheduler.BankSnapshot snapshot = this.FindRankTable(playerId, category.Tour, rankYear);
					CAssert.Check(snapshot != null, "");
					if (snapshot != null)
					{
						// A slot's rank is the Pos of its player in the tour's snapshot for that
						// week. Empty slots get -1, and without withRanks the Rank entries are
						// left untouched.
						fixture.Rank[i][0] = snapshot.Groups[rankWeek][compet][0].Pos;
					}
				}
				else
				{
					fixture.Rank[i][0] = -1;
				}
			}
			if (compet == 1)
			{
				playerId = (fixture.Partner[i] = (short)stream.ReadAt((int)node.Threshold, i));
				if (withRanks)
				{
					if (playerId >= 0)
					{
						TournamentScheduler.BankSnapshot partnerSnapshot = this.FindRankTable(playerId, category.Tour, rankYear);
						CAssert.Check(partnerSnapshot != null, "");
						if (partnerSnapshot != null)
						{
							fixture.Rank[i][1] = partnerSnapshot.Groups[rankWeek][compet][0].Pos;
						}
					}
					else
					{
						fixture.Rank[i][1] = -1;
					}
				}
			}
			else
			{
				fixture.Rank[i][1] = -1;
			}
		}
		if (compet == 0)
		{
			// Singles draws carry no partners, so every Partner entry is reset.
			ArrayUtil.Fill<short>(fixture.Partner, (short)(-1), -1);
		}
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
		{
			int cellCount = 64;
			if (this.FormatByTour[this.TourIndex] <= 1)
			{
				for (int j = 0; j < cellCount; j++)
				{
					// This unpacks the Tie cells that LoadArchivedDraw packs, high byte to stadium
					// and low byte to ground. The third entry in the wide format is skipped.
					int packed = (int)(ushort)stream.ReadAt((int)node.Offset, j);
					fixture.Stadium[j] = (short)(packed >> 8);
					fixture.Ground[j] = (short)(packed & 255);
				}
			}
			else
			{
				cellCount *= 3;
				int j = 0;
				int cell = 0;
				while (j < cellCount)
				{
					fixture.Ground[cell] = stream.ReadAt((int)node.Offset, j);
					fixture.Stadium[cell] = stream.ReadAt((int)node.Offset, j + 1);
					j += 3;
					cell++;
				}
			}
		}
		for (int j = 0; j < (int)node.NbSubRound; j++)
		{
			fixture.Match[(int)fixture.Rounds[(int)fixture.NbRound] + (j >> 1)].Player[j & 1] = stream.ReadAt((int)node.Delta, j);
		}
		BinaryStream.Align((int)node.Score2);
		for (int k = 0; k < (int)node.NbMatch; k++)
		{
			fixture.Match[k].ReadFrom(stream, (int)node.NbSet[(k == (int)node.NbMatch - 1) ? 1 : 0]);
		}
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
		{
			// Walkover draws read later-round players directly after clearing matches NbMatch+1 to
			// 127. SetScores grows when it has fewer than NbPlayer entries.
			int round = (int)(node.NbMatch + 1);
			while (round < 128)
			{
				fixture.Match[round].Clear();
				round++;
			}
			round = 1;
			int read = 0;
			while (round < (int)fixture.NbRound)
			{
				int matchCount = (int)(fixture.Rounds[round + 1] - fixture.Rounds[round]);
				for (int l = 0; l < matchCount * 2; l++)
				{
					fixture.Match[(int)fixture.Rounds[round] + (l >> 1)].Player[l & 1] = stream.ReadAt((int)node.Bias, read);
					read++;
				}
				round++;
			}
			CAssert.Check(read == (int)node.NbMatch * 2 - (int)node.NbPlayer, "");
			BinaryStream.Align((int)node.Weight2);
			if (fixture.SetScores == null || fixture.SetScores.Length < (int)node.NbPlayer)
			{
				fixture.SetScores = ArrayUtil.CreateArray<TournamentScheduler.DrawEntry>((int)node.NbPlayer, true);
			}
			for (int m = 0; m < (int)node.NbPlayer; m++)
			{
				fixture.SetScores[m].ReadFrom(stream);
			}
		}
		else
		{
			int round = 1;
			while (round <= (int)fixture.NbRound)
			{
				// Other draws rebuild later rounds from winners: match m of a round feeds slot m&1
				// of match m>>1 in the next block, and a match with no winner gives -2. For
				// example, match 5 feeds match 2, slot 1.
				int matchCount = (int)(fixture.Rounds[round] - fixture.Rounds[round - 1]);
				// In Retired3 categories the two semifinal losers (Winner^1) fill the second match
				// of the last round, next to the final.
				if (round == (int)(fixture.NbRound - 1) && category.LevelInfo == TournamentScheduler.CategoryKind.Retired3)
				{
					CAssert.Check(matchCount == 2, "");
					for (int matchIndex = 0; matchIndex < matchCount; matchIndex++)
					{
						TournamentScheduler.Match2 semifinal = fixture.Match[(int)fixture.Rounds[round - 1] + matchIndex];
						fixture.Match[(int)fixture.Rounds[round] + 1 + (matchIndex >> 1)].Player[matchIndex & 1] = ((semifinal.Winner < 0) ? (short)(-2) : semifinal.Player[(int)(semifinal.Winner ^ 1)]);
					}
				}
				int matchIndex2 = 0;
				while (matchIndex2 < matchCount)
				{
					TournamentScheduler.Match2 match = fixture.Match[(int)fixture.Rounds[round - 1] + matchIndex2];
					fixture.Match[(int)fixture.Rounds[round] + (matchIndex2 >> 1)].Player[matchIndex2 & 1] = ((match.Winner < 0) ? (short)(-2) : match.Player[(int)match.Winner]);
					// The winners of the last round are written back into the stream's result
					// entries. For Retired3 only the first entry, the final's winner, is written.
					if (round == (int)fixture.NbRound && matchIndex2 < (int)node.NbSubRound && (category.LevelInfo != TournamentScheduler.CategoryKind.Retired3 || matchIndex2 == 0))
					{
						stream.WriteAt((int)fixture.Match[(int)fixture.Rounds[round] + (matchIndex2 >> 1)].Player[matchIndex2 & 1], (int)node.Delta, matchIndex2);
					}
					matchIndex2++;
				}
				round++;
			}
		}
		return fixture;
	}

	/// <summary>
	/// Reads the first result entry of the archived main draw, the winner of its last match. It
	/// returns -1 for inactive years, Tie categories and draws not yet played. For doubles, the
	/// winner's first-round slot is found and its partner is returned through partnerId.
	/// </summary>
	internal int ResolveSeedId(int bankNum, int compet, ref int partnerId, int yearIndex = -1)
	{
		bool qualif = false;
		TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(bankNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
		if (yearIndex == -1)
		{
			yearIndex = (int)this.Calendar.StartOffset;
		}
		if (!info.IsActiveYear(this.Calendar.StartYear + yearIndex))
		{
			return -1;
		}
		int week = (int)info.Week + ((!qualif) ? ((int)info.DrawSeeds[0]) : 0);
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie || (yearIndex >= (int)this.Calendar.StartOffset && week > (int)this.Calendar.Week))
		{
			CAssert.Check(yearIndex == 0 && this.Calendar.Week < 4, "");
			return -1;
		}
		TournamentScheduler.BracketNode node = info.DrawSettings[compet][qualif ? 1 : 0];
		BinaryStream stream = this.Archives[yearIndex];
		CAssert.Check(node.MatchCounts[yearIndex] != -1, "");
		BinaryStream.Seek(node.MatchCounts[yearIndex]);
		int winner = (int)stream.ReadValue((int)node.Delta, true);
		if (compet == 1)
		{
			int index;
			for (index = 0; index < (int)node.NbPlayer; index++)
			{
				if (winner == (int)stream.ReadAt((int)node.Cut, index))
				{
					partnerId = (int)stream.ReadAt((int)node.Threshold, index);
					break;
				}
			}
			CAssert.Check(index < (int)node.NbPlayer, "");
		}
		return winner;
	}

	internal void ResetPending()
	{
		this.FilteredIndexes = null;
		this.FilteredCount = -1;
	}

	internal void LogAction(ActionMode mode, int number, int amount)
	{
		// Actions are logged only in the Fast phase and up to 42 entries.
		if (this.Phase != TournamentScheduler.PhaseKind.Fast || this.ActionLog.EntryCount >= 42)
		{
			return;
		}
		if (this.ActionLog.EntryCount > 0)
		{
			Schedule2.ScheduleEntry last = this.ActionLog.Entries[this.ActionLog.EntryCount - 1];
			// A repeat of the last entry's mode and number adds to its Amount, which is a byte and
			// wraps past 255, instead of using a new entry.
			if (mode == last.Mode && number == (int)last.Num)
			{
				last.Amount += (byte)amount;
				return;
			}
		}
		Schedule2.ScheduleEntry[] entries = this.ActionLog.Entries;
		Schedule2 log = this.ActionLog;
		int count = log.EntryCount;
		log.EntryCount = count + 1;
		Schedule2.ScheduleEntry entry = entries[count];
		entry.Mode = mode;
		entry.Num = (short)number;
		entry.Amount = (byte)amount;
	}

	internal bool IsActive
	{
		get
		{
			return this.IsSeeded;
		}
		// The setter also switches TourIndex to 1 or 0, which chooses the FormatByTour and
		// GroupSeeds entries used above.
		set
		{
			this.IsSeeded = value;
			this.TourIndex = (value ? 1 : 0);
		}
	}
}
