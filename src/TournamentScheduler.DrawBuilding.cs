/*
 * Builds the entry lists and first-round layouts for a tournament week. DistributeBank walks the
 * ranking to fill a main list held in AltSlots and, once its RankCounts reach SeedRanks, the
 * qualifying bracket at Brackets2[SeedIndex]; ArchiveRanks records where each player went so
 * nobody is placed twice. FillDraw sorts the chosen entrants by rank, lays out seed positions with
 * SetMatchPlayers or BuildMatchOrder, places seeds, scatters the rest at random, and hands each
 * placed id to SetDrawRanks, which stamps Rating, StartRound and a seed code on the player, the
 * partner and the fixture. FindBankSlot later inserts a player or pair into a draw whose Round
 * still equals NbRound, displacing an occupant through ResolveCompetitor.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Fills AltSlots[slot][kind] in ranking order and, after RankCounts[kind][1][slot] reaches
	/// SeedRanks[kind], the qualifying draw at Brackets2[SeedIndex]. A -1 in ArchiveRanks[kind]
	/// marks a player still free; each placement writes BnkNum for the main list or BnkNum + day
	/// for qualifying. Doubles (kind 1) pair players by country, and at the end players who chose
	/// this event but were not placed get a message.
	/// </summary>
	internal void DistributeBank(int slot, int kind, int week)
	{
		Fixture fixture = AltSlots[slot][kind];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[info.Category];
		// Per-country scratch state for this call: Surface counts entries already placed from that
		// country, and Score3 holds a doubles player waiting for a compatriot partner, -1 when
		// none.
		for (int i = 0; i < CountryCount2; i++)
		{
			Countries[i].Surface = 0;
			Countries[i].Score3 = -1;
		}
		for (int j = 0; j < ActiveCount; j++)
		{
			int playerId = RankTables[0][j].Counts[0][kind][0];
			Competitor competitor = GetPlayer(playerId);
			CPlayerBnk bank = GetPlayerBank(playerId);
			// A player already given a place in this kind is not considered again.
			if (ArchiveRanks[kind][playerId] != -1)
			{
				continue;
			}
			// Humans enter only the event they picked for this week; computer players enter with a
			// probability instead.
			if (IsHumanSeat(playerId))
			{
				if (GetTournamentForWeek(competitor, info.Week, kind) != fixture.BnkNum)
				{
					continue;
				}
				if (competitor.Retired)
				{
					// The week check uses the qualifying bracket once the main count has reached
					// SeedRanks, and slot + MaxSlots otherwise.
					int targetSlot = ((RankCounts[kind][1][slot] >= info.SeedRanks[kind]) ? fixture.SeedIndex : (slot + MaxSlots));
					int breakthroughWeek = FindBreakthroughWeek(targetSlot, kind);
					// If the human's injury rest reaches past the week the player could break
					// through, the entry is withdrawn and the player is told. The Retired flag keeps
					// the later "not entered" message loop from reporting the same player again.
					if (GetInjuryRest(competitor.TourNum, true, true) >= breakthroughWeek)
					{
						GetZoneCell(competitor).Retired = true;
						OpenMenu(MessageKind.Skill22, -1, kind, playerId, fixture.BnkNum, 0f, false);
						continue;
					}
				}
			}
			else
			{
				// Computer players are capped at four entries per country per event.
				if (Countries[(int)bank.Country].Surface >= 4)
				{
					continue;
				}
				// Example: TopPresence 0.96 for a player whose yearly rank is below 4 becomes (1 +
				// 0.96) / 2 = 0.98, so the entry is skipped only when RandomFloat returns at least
				// 0.98.
				float presence = info.TopPresence;
				if (presence >= 0.95f && bank.GetYearRank(Calendar.StartOffset + Calendar.StartYear, false, true) < 4f)
				{
					presence = (1f + presence) * 0.5f;
				}
				if (RandomFloat() >= presence)
				{
					continue;
				}
			}
			// Once the main list is full, a player whose Rating already names a different event is
			// not put into qualifying.
			if (RankCounts[kind][1][slot] >= info.SeedRanks[kind] && competitor.Rating != -1 && competitor.Rating != fixture.BnkNum)
			{
				continue;
			}
			int partnerId = -1;
			// The first eligible player of a country waits in Score3 and the next one is paired
			// with it. After the swap, playerId is the waiting player and partnerId the current
			// one; the Surface increment at the end then blocks any further pair from that
			// country.
			if (kind == 1)
			{
				if (Countries[(int)bank.Country].Surface != 0)
				{
					continue;
				}
				if (Countries[(int)bank.Country].Score3 == -1)
				{
					Countries[(int)bank.Country].Score3 = (short)playerId;
					continue;
				}
				// When filling qualifying, a waiting player committed to another event is replaced
				// by the current one instead of being paired.
				if (RankCounts[kind][1][slot] >= info.SeedRanks[kind])
				{
					Competitor waiting = GetPlayer(Countries[(int)bank.Country].Score3);
					if (waiting.Rating != -1 && waiting.Rating != fixture.BnkNum)
					{
						Countries[(int)bank.Country].Score3 = (short)playerId;
						continue;
					}
				}
				partnerId = playerId;
				playerId = Countries[(int)bank.Country].Score3;
			}
			if (RankCounts[kind][1][slot] < info.SeedRanks[kind])
			{
				// A player for whom HasLaterRound(week + 1) holds is left out, except in doubles
				// when already archived in singles.
				if (HasLaterRound(playerId, week + 1) && (kind == 0 || ArchiveRanks[kind ^ 1][playerId] == -1))
				{
					continue;
				}
				// The last NbWildcard places are held back from crowded countries. Example:
				// SeedRanks 32 and NbWildcard 8 give places 30 and 31 only to a country with no
				// entry yet, and places 24 to 29 only to one with fewer than two.
				if (RankCounts[kind][1][slot] >= info.SeedRanks[kind] - category.NbWildcard / 4)
				{
					if (Countries[(int)bank.Country].Surface >= 1)
					{
						continue;
					}
				}
				else if (RankCounts[kind][1][slot] >= info.SeedRanks[kind] - category.NbWildcard && Countries[(int)bank.Country].Surface >= 2)
				{
					continue;
				}
				// Post-increment: index is the position being filled and the counter then holds
				// the new count.
				int index = RankCounts[kind][1][slot]++;
				AddToDraw(fixture, index, playerId, kind);
				ArchiveRanks[kind][playerId] = fixture.BnkNum;
				if (kind == 1)
				{
					fixture.Partner[index] = (short)partnerId;
				}
			}
			else
			{
				// With no qualifying bracket (SeedIndex -1) nothing more can be placed, so the
				// loop ends.
				if (fixture.SeedIndex == -1)
				{
					break;
				}
				Fixture qualifying = Brackets2[fixture.SeedIndex][kind];
				// The loop stops as soon as the qualifying count reaches the draw size.
				// Qualifying is filled only while that count is below Draw.
				if (RankCounts[kind][0][fixture.SeedIndex] >= qualifying.Draw)
				{
					break;
				}
				int qualIndex = RankCounts[kind][0][fixture.SeedIndex]++;
				qualifying.SetPlayer(qualIndex, playerId);
				// The + day offset lets the final check tell a qualifying entry from a main-list
				// entry for the same BnkNum.
				ArchiveRanks[kind][playerId] = fixture.BnkNum + day;
				competitor.Rating = fixture.BnkNum;
				UnityEngine.Debug.LogFormat("{0:D}: {1:D} - {2}\n", qualIndex, playerId, GetPlayerBank(playerId).Name);
				if (kind == 1)
				{
					LinkPartners(playerId, partnerId, 0, false, false);
					LinkPartners(playerId, partnerId, 1, false, false);
					GetPlayer(playerId).Rating = fixture.BnkNum;
				}
			}
			if (kind == 1)
			{
				// The partner shares the pair's archive value so it is not picked again as a
				// separate entry.
				ArchiveRanks[kind][partnerId] = ArchiveRanks[kind][playerId];
			}
			// A pair counts once against the country caps above.
			Countries[(int)bank.Country].Surface++;
		}
		if (kind != 1)
		{
			return;
		}
		// Every player who chose this event for the week but is archived in neither kind under
		// either value, and whose zone cell is not marked Retired, gets a Skill8 message.
		for (int k = 0; k < PlayerCount2; k++)
		{
			Competitor other = GetPlayerAt(k, -1);
			if (GetTournamentForWeek(other, info.Week, -1) == fixture.BnkNum && ArchiveRanks[0][(int)other.TourNum] != fixture.BnkNum && ArchiveRanks[0][(int)other.TourNum] != fixture.BnkNum + day && ArchiveRanks[1][(int)other.TourNum] != fixture.BnkNum && ArchiveRanks[1][(int)other.TourNum] != fixture.BnkNum + day && !GetZoneCell(other).Retired)
			{
				OpenMenu(MessageKind.Skill8, slot, kind, FindTourNumber(k, -1), 2f, 0f, false);
			}
		}
	}

	/// <summary>
	/// Recursively writes seed numbers into first-round matches so the top seeds land as far apart
	/// as possible; each match pairs seeds summing to limit - 1. Example: limit 8, span 4 gives
	/// matches 0 vs 7, 4 vs 3, 2 vs 5, 6 vs 1. Only values below limit are written, and span 0
	/// stops the recursion.
	/// </summary>
	internal void SetMatchPlayers(int limit, int span, Match2[] matches, int offset = 0, int depth = 0, bool upper = false, int basis = 0)
	{
		// The seed 2^depth - 1 - basis mirrors basis within the first 2^depth seeds, e.g. depth 2,
		// basis 1 gives 2.
		int value = (1 << depth) - 1 - basis;
		if (value < limit)
		{
			// Side 0 of the block's first match takes downward calls and side 1 of its last match
			// takes upward ones, keeping each pair at opposite ends of the block.
			if (span != 0)
			{
				if (!upper)
				{
					matches[offset].Player[0] = (short)value;
				}
				else
				{
					matches[offset + span - 1].Player[1] = (short)value;
				}
				depth++;
				// The top level keeps the full span, so seed 1 goes to the far end of the whole
				// layout rather than into a halved block.
				if (depth > 1)
				{
					span >>= 1;
					SetMatchPlayers(limit, span, matches, offset + span, depth, false, upper ? value : basis);
				}
				SetMatchPlayers(limit, span, matches, offset, depth, true, upper ? basis : value);
			}
		}
	}

	/// <summary>
	/// With shift, count is rounded up to a multiple of 2^shift and halved: count 10, shift 2 gives
	/// (10 + 3) &amp; ~3 = 12, then 6. Without shift the result is 1 &lt;&lt; (FixedMath.dan(count
	/// - 1) - 1), since the subtraction binds before the shift.
	/// </summary>
	internal int BracketSize(int count, int shift = 0)
	{
		if (shift != 0)
		{
			int mask = (1 << shift) - 1;
			return (count + mask & ~mask) >> 1;
		}
		return 1 << FixedMath.dan(count - 1) - 1;
	}

	/// <summary>
	/// Seed layout for draws whose match count is not a power of two. The earliest stage of size =
	/// 2 * count &gt;&gt; rounds entries is laid out with SetMatchPlayers in the matchNodes scratch
	/// array, then each pass doubles the list by pairing every seed n with 2 * width - 1 - n.
	/// Example: count 12, rounds 2 gives size 6.
	/// </summary>
	internal void BuildMatchOrder(int count, Match2[] matches, int rounds)
	{
		int size = count << 1 >> rounds;
		count = BracketSize(size);
		SetMatchPlayers(count * 2, count, matchNodes);
		int filled = 0;
		int i;
		// Seeds at or above size are dropped, so the padded power-of-two layout shrinks to size
		// entries packed two per match.
		for (i = 0; i < count * 2; i++)
		{
			int node = matchNodes[i >> 1].Player[i & 1];
			if (node < size)
			{
				matches[filled >> 1].Player[filled & 1] = (short)node;
				filled++;
			}
		}
		int width = size;
		for (int j = 0; j < rounds; j++)
		{
			int total = (width << 1) - 1;
			bool upper = true;
			// Descending order matters: entry i is read from matches[i >> 1], an index not above
			// i, so it is read before being overwritten. Example width 6: total is 11, so seed 2
			// meets 9.
			for (i = width - 1; i >= 0; i--)
			{
				if (i == 0)
				{
					upper = false;
				}
				int node = matches[i >> 1].Player[i & 1];
				matches[i].Player[upper ? 1 : 0] = (short)node;
				matches[i].Player[upper ? 0 : 1] = (short)(total - node);
				upper = !upper;
			}
			width <<= 1;
		}
	}

	/// <summary>
	/// Places the player and tracks in Points3 the entrant with the highest Order value, ignoring
	/// wildcards. An empty Points3 gives a threshold of -1, so the first non-wildcard entrant
	/// always takes it.
	/// </summary>
	internal void AddToDraw(Fixture fixture, int index, int playerId, int kind)
	{
		CategoryInfo category = fixture.GetTypeInfo();
		int best = ((fixture.Points3 != -1) ? GetPlayer(fixture.Points3).Compet[kind].Rank[(int)category.Tour][0].Order : (-1));
		int threshold = best;
		fixture.SetPlayer(index, playerId);
		Competition competition = GetPlayer(playerId).Compet[kind];
		if (!competition.Wildcard && competition.Rank[(int)category.Tour][0].Order > threshold)
		{
			fixture.Points3 = (short)playerId;
		}
	}

	/// <summary>
	/// entries is scanned up to the first -1, so it must hold that terminator. In doubles this
	/// checks whether either member of Pairings[level][index] is an entry or an entry's first
	/// partner; in singles index is compared with the entries as a plain id.
	/// </summary>
	internal bool IsSamePairing(TourLevel level, int index, int[] entries, int kind)
	{
		Pairing pairing = Pairings[(int)level][index];
		for (int i = 0; entries[i] != -1; i++)
		{
			if (kind == 1)
			{
				int id = entries[i];
				int partner = GetPlayer(id).Partner[0];
				if (pairing.FirstPlayer == id || pairing.FirstPlayer == partner || pairing.SecondPlayer == id || pairing.SecondPlayer == partner)
				{
					return true;
				}
			}
			else if (entries[i] == index)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shuffles values[from..to] in place, top down, after clamping to to to at most limit - 1;
	/// nothing happens when from is at least limit. Example: limit 6 with range 4 to 7 shuffles
	/// only positions 4 and 5.
	/// </summary>
	internal void ShuffleRange(int from, int to, int[] values, int limit)
	{
		if (from >= limit)
		{
			return;
		}
		if (to > limit - 1)
		{
			to = limit - 1;
		}
		for (int i = to; i >= from; i--)
		{
			int j = RandomIntBelow(i - from + 1) + from;
			(values[i], values[j]) = (values[j], values[i]);
		}
	}

	/// <summary>
	/// Turns the entrants list into the first round of Brackets2[slot][kind]. Normal and CountryCup
	/// events sort by ranking, place seeds and scatter the rest; DoubleElimination events pick
	/// their own entrants from the ranking and lay out their extra rounds from seedTable rows.
	/// Every path ends by turning open slots into byes (-2) and calling SetDrawRanks for each
	/// placed id.
	/// </summary>
	internal void FillDraw(int slot, int[] entrants, int kind)
	{
		Fixture fixture = Brackets2[slot][kind];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[info.Category];
		int entered = 0;
		int i;
		int pos;
		int value;
		// Counts players already in the draw and restores their Wildcard flag from seed code -4,
		// which SetDrawRanks writes; entered later caps the effective draw.
		for (i = 0; i < fixture.NbMatch * 2; i++)
		{
			value = fixture.GetPlayer(i);
			if (value >= 0)
			{
				GetPlayer(value).Compet[kind].Wildcard = fixture.Seed[i] == -4;
				entered++;
			}
		}
		if (category.LevelInfo != CategoryKind.CountryCup)
		{
			if (category.LevelInfo != CategoryKind.DoubleElimination)
			{
				int draw = fixture.Draw;
				pos = (value = 0);
				// Rounds holds the index of each round's first match: NbMatch 16 and NbRound 5
				// give 0, 16, 24, 28, 30, 31. A non-qualifying Consolation draw shifts the last
				// entry up by one.
				while (pos <= fixture.NbRound)
				{
					fixture.Rounds[pos] = (short)value;
					value += fixture.NbMatch >> pos;
					if (category.LevelInfo == CategoryKind.Consolation && !fixture.Qualif && pos == fixture.NbRound - 1)
					{
						value++;
					}
					pos++;
				}
				// Exchange sort by ranking Pos, best first; missing ids count as 999999 and sink
				// to the end. In doubles the partners' Pos values are summed, so 5 + 20 = 25 goes
				// ahead of 12 + 14 = 26.
				for (pos = 0; pos < draw; pos++)
				{
					value = pos + 1;
					while (value < draw)
					{
						Competitor first = GetPlayer(entrants[pos]);
						Competitor second = GetPlayer(entrants[value]);
						int rankA = (int)((entrants[pos] >= 0) ? first.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
						int rankB = (int)((entrants[value] >= 0) ? second.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
						if (kind == 1 && entrants[pos] >= 0 && entrants[value] >= 0)
						{
							Competitor firstPartner = GetPlayer(first.Partner[0]);
							Competitor secondPartner = GetPlayer(second.Partner[0]);
							rankA += (int)((first.Partner[0] >= 0) ? firstPartner.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
							rankB += (int)((second.Partner[0] >= 0) ? secondPartner.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
						}
						if (rankA > rankB)
						{
							(entrants[pos], entrants[value]) = (entrants[value], entrants[pos]);
						}
						value++;
					}
				}
				// seedOrder maps a layout seed number to the entrant index placed there. It is the
				// identity unless IsPaused, which shuffles seeds within bands 2-3, 4-7, 8-11,
				// 12-15, 16-23 and 24-31, limited to Stage, so seeds 0 and 1 keep their ends.
				for (pos = 0; pos < 128; pos++)
				{
					seedOrder[pos] = pos;
				}
				if (IsPaused)
				{
					ShuffleRange(2, 3, seedOrder, fixture.Stage);
					ShuffleRange(4, 7, seedOrder, fixture.Stage);
					ShuffleRange(8, 11, seedOrder, fixture.Stage);
					ShuffleRange(12, 15, seedOrder, fixture.Stage);
					ShuffleRange(16, 23, seedOrder, fixture.Stage);
					ShuffleRange(24, 31, seedOrder, fixture.Stage);
				}
				// Slots are cleared, then Match[].Player is filled with layout seed numbers rather
				// than player ids.
				for (pos = 0; pos < fixture.NbMatch * 2; pos++)
				{
					fixture.SetPlayer(pos, -1);
				}
				if (fixture.Qualif && !Mathf.IsPowerOfTwo(fixture.NbMatch))
				{
					BuildMatchOrder(fixture.NbMatch, fixture.Match, fixture.NbRound);
				}
				else
				{
					SetMatchPlayers(fixture.NbMatch * 2, fixture.NbMatch, fixture.Match);
				}
				// For entered between draw / 2 + 1 and draw, the effective draw is the smaller of
				// the two, e.g. 32 places with 20 entered gives 20. value then becomes the bye
				// count, e.g. 32 slots minus 20 gives 12.
				draw = Mathf.Clamp(draw, (draw >> 1) + 1, entered);
				value = fixture.NbMatch * 2 - draw;
				// Seeds below the bye count give their opponent a bye; seeds from Stage up leave
				// the slot open (-1) and lose any seed; other seeds below draw are placed directly
				// and record their seed; the rest become byes. A -2 written to the other side is
				// skipped when that side comes up.
				for (pos = 0; pos < fixture.NbMatch; pos++)
				{
					for (int side = 0; side < 2; side++)
					{
						int seed = fixture.Match[pos].Player[side];
						if (seed <= -1)
						{
							continue;
						}
						seed = seedOrder[seed];
						if (seed < value)
						{
							fixture.Match[pos].Player[side ^ 1] = -2;
						}
						if (seed >= fixture.Stage)
						{
							fixture.Match[pos].Player[side] = -1;
							if (seed < draw && entrants[seed] >= 0)
							{
								CAssert.Check(GetPlayer(entrants[seed]).Compet[kind].Seed == -2, "");
								GetPlayer(entrants[seed]).Compet[kind].Seed = -1;
							}
						}
						else if (seed < draw)
						{
							fixture.Match[pos].Player[side] = (short)entrants[seed];
							if (entrants[seed] >= 0)
							{
								CAssert.Check(GetPlayer(entrants[seed]).Compet[kind].Seed == -2, "");
								GetPlayer(entrants[seed]).Compet[kind].Seed = (sbyte)seed;
							}
						}
						else
						{
							fixture.Match[pos].Player[side] = -2;
						}
					}
					fixture.Match[pos].Winner = -1;
				}
				// Unseeded entrants Stage to draw - 1 each take the r-th still-open slot, with r =
				// RandomIntBelow(value) + 1 and value counting open slots, one fewer after each
				// placement. Example: with 3 open, r = 2 takes the second -1 slot. The scan stops
				// one past that slot, hence i - 1.
				value = draw - fixture.Stage;
				for (pos = fixture.Stage; pos < draw; pos++)
				{
					int remaining = RandomIntBelow(value) + 1;
					value--;
					for (i = 0; remaining != 0 && i < fixture.NbMatch * 2; i++)
					{
						if (fixture.GetPlayer(i) == -1)
						{
							remaining--;
						}
					}
					CAssert.Check(remaining == 0, "");
					fixture.SetPlayer(i - 1, entrants[pos]);
				}
			}
			else
			{
				// Resets StartRound and LostRound for everyone who chose this event this week,
				// then takes entrants straight from the ranking from GetBestPlayer's offset until
				// Draw[kind] places are filled or ActiveCount runs out.
				for (int k = 0; k < PlayerCount2; k++)
				{
					Competitor player = GetPlayerAt(k, -1);
					if (GetTournamentForWeek(player, info.Week, kind) != fixture.BnkNum)
					{
						continue;
					}
					Competition competition = player.Compet[kind];
					Competition competition2 = player.Compet[kind];
					int none = -1;
					competition.StartRound = (competition2.LostRound = (sbyte)none);
				}
				int best = info.GetBestPlayer();
				ArrayUtil.ckb(entrants, -1, info.Draw[kind] + 1);
				bool tryQualifier = true;
				pos = 0;
				for (int t = 0; pos < info.Draw[kind] && t < ActiveCount; t++)
				{
					// In doubles the table value is a Pairings index, otherwise a player id.
					value = RankTables[0][t + best].Counts[(int)category.Tour][kind][1];
					if (kind == 1 && IsSamePairing(category.Tour, value, entrants, kind))
					{
						continue;
					}
					// For the last place of a top-level event, the best eligible player from a
					// Loss3 category on the same tour (lowest Order value, at least 7) replaces
					// the ranked candidate.
					if (pos == info.Draw[kind] - 1 && best == 0 && tryQualifier)
					{
						tryQualifier = false;
						// chosen restarts for each Loss3 category, so when several have a
						// candidate the last one decides. tryQualifier is cleared first, so if
						// that candidate is then rejected the place falls back to the ranking.
						for (i = 0; i < 100; i++)
						{
							CategoryInfo other = Categories[i];
							if (other.LevelInfo != CategoryKind.Loss3 || other.Tour != category.Tour)
							{
								continue;
							}
							int chosen = -1;
							TournamentInfo tour = other.ggq as TournamentInfo;
							while (tour != null)
							{
								int id = tour.Num;
								int partner = -1;
								id = ResolveSeedId(id, kind, ref partner, -1);
								if (id != -1)
								{
									Competitor candidate = GetPlayer(id);
									if (kind == 0)
									{
										int order = candidate.Compet[kind].Rank[(int)other.Tour][1].Order;
										if (order >= 7 && !candidate.Retired && !HasScheduledConflict(id, true, false) && candidate.Rating != fixture.BnkNum && (chosen == -1 || GetPlayer(chosen).Compet[kind].Rank[(int)other.Tour][1].Order > order))
										{
											chosen = id;
										}
									}
									else
									{
										int pairingIndex = FindPairingSlot(other.Tour, id, partner);
										CAssert.Check(pairingIndex != -1, "");
										if (pairingIndex != -1)
										{
											int pairingPos = Pairings[(int)other.Tour][pairingIndex].Pos;
											if (pairingPos >= 7 && !candidate.Retired && !GetPlayer(partner).Retired && !HasScheduledConflict(id, true, false) && !HasScheduledConflict(partner, true, false) && !IsSamePairing(other.Tour, pairingIndex, entrants, kind) && (chosen == -1 || Pairings[(int)other.Tour][chosen].Pos > pairingPos))
											{
												chosen = pairingIndex;
											}
										}
									}
								}
								tour = tour.ggq as TournamentInfo;
							}
							if (chosen != -1)
							{
								value = chosen;
							}
						}
					}
					// CountryPlayer limits singles entries to one country and GetZone to one zone.
					if (info.CountryPlayer != -1 && kind == 0 && info.CountryPlayer != GetPlayerBank(value).Country)
					{
						continue;
					}
					int zone = info.GetZone();
					if (zone != -1 && kind == 0 && zone != Countries[(int)GetPlayerBank(value).Country].Zone)
					{
						continue;
					}
					if (kind == 1)
					{
						CAssert.Check(value != -1, "");
						if (value == -1)
						{
							continue;
						}
						int firstId = Pairings[(int)category.Tour][value].FirstPlayer;
						int secondId = Pairings[(int)category.Tour][value].SecondPlayer;
						Competitor firstPlayer = GetPlayer(firstId);
						Competitor secondPlayer = GetPlayer(secondId);
						// A pair with a retired or double-booked member is dropped; when a human
						// is in it, the first player's Partner[0] is set to the mate only for the
						// Skill22 message and then restored.
						if (firstPlayer.Retired || secondPlayer.Retired || HasScheduledConflict(firstId, true, false) || HasScheduledConflict(secondId, true, false))
						{
							if (!IsHumanSeat(firstId) && !IsHumanSeat(secondId))
							{
								continue;
							}
							int oldPartner = firstPlayer.Partner[0];
							firstPlayer.Partner[0] = (short)secondId;
							OpenMenu(MessageKind.Skill22, slot, kind, firstId, 0f, 0f, false);
							firstPlayer.Partner[0] = (short)oldPartner;
							continue;
						}
						// A member committed to another event is released through
						// ResolveCompetitor before both are linked as partners.
						if (firstPlayer.Rating != fixture.BnkNum)
						{
							ResolveCompetitor(firstId, CategoryKind.DoubleElimination, 2, -1, false, -1, -1);
						}
						if (secondPlayer.Rating != fixture.BnkNum)
						{
							ResolveCompetitor(secondId, CategoryKind.DoubleElimination, 2, -1, false, -1, -1);
						}
						firstPlayer.Partner[0] = (short)secondId;
						secondPlayer.Partner[0] = (short)firstId;
						if ((IsHumanSeat(firstId) && GetTournamentForWeek(firstPlayer, info.Week, kind) != fixture.BnkNum) || (IsHumanSeat(secondId) && GetTournamentForWeek(secondPlayer, info.Week, kind) != fixture.BnkNum))
						{
							OpenMenu(MessageKind.Skill5, slot, kind, firstId, 0f, 0f, false);
						}
						// The pair is represented by the player with the lower Order value.
						value = ((firstPlayer.Compet[1].Rank[(int)category.Tour][0].Order >= secondPlayer.Compet[1].Rank[(int)category.Tour][0].Order) ? secondId : firstId);
					}
					Competitor entrant = GetPlayer(value);
					if (kind != 1)
					{
						if (GetPlayer(value).Retired || HasScheduledConflict(value, true, false))
						{
							if (!IsHumanSeat(value))
							{
								continue;
							}
							OpenMenu(MessageKind.Skill22, slot, kind, value, 0f, 0f, false);
							continue;
						}
						else
						{
							if (entrant.Rating != -1 && entrant.Rating != fixture.BnkNum)
							{
								ResolveCompetitor(value, CategoryKind.DoubleElimination, 2, -1, false, -1, -1);
							}
							if (IsHumanSeat(value))
							{
								OpenMenu(MessageKind.Skill5, slot, kind, value, 0f, 0f, false);
							}
						}
					}
					// From here the entrant's Rating names this event; Flags, LostRound and Seed
					// are reset, StartRound is set to slot and the score line for the place is
					// cleared.
					CAssert.Check(entrant.Rating == -1 || entrant.Rating == fixture.BnkNum || IsHumanSeat(value), "");
					entrant.Rating = fixture.BnkNum;
					entrant.Compet[kind].Flags = default(Competition.CompetitionFlag);
					entrant.Compet[kind].LostRound = -1;
					entrant.Compet[kind].StartRound = (sbyte)slot;
					entrant.Compet[kind].Seed = -1;
					entrants[pos] = value;
					info.SetScores[kind][pos].Clear();
					pos++;
				}
				// seedTable row 0 holds 1-based entrant numbers for each slot; a missing entrant
				// leaves a bye.
				for (pos = 0; pos < info.Draw[kind]; pos++)
				{
					int entrantId = entrants[seedTable[0, pos] - 1];
					if (entrantId < 0)
					{
						fixture.SetPlayer(pos, -2);
						continue;
					}
					Competitor seeded = GetPlayer(entrantId);
					fixture.SetPlayer(pos, entrantId);
					fixture.Seed[pos] = (seeded.Compet[kind].Seed = (sbyte)(seedTable[0, pos] - 1));
				}
				// The first Draw / 2 - 1 rounds hold Draw / 2 matches each, then NbRound rounds
				// whose sizes halve. Example Draw 8, NbRound 3: 0, 4, 8, then 12, 14, and NbRound
				// grows by 2. Round is set equal to NbRound, which FindBankSlot expects before
				// placing.
				pos = (value = 0);
				while (pos < info.Draw[kind] / 2 - 1)
				{
					fixture.Rounds[pos] = (short)value;
					value += info.Draw[kind] / 2;
					pos++;
				}
				for (i = pos, pos = 0; pos < fixture.NbRound; pos++)
				{
					fixture.Rounds[pos + i] = (short)value;
					value += 1 << fixture.NbRound - pos - 2;
				}
				fixture.NbRound += (sbyte)(info.Draw[kind] / 2 - 2);
				fixture.Round = fixture.NbRound;
				// Each later row of seedTable copies first-round players, in its own order, into
				// that round's match slots.
				for (pos = 1; pos < info.Draw[kind] / 2 - 1; pos++)
				{
					for (value = 0; value < info.Draw[kind]; value++)
					{
						int moved = fixture.GetPlayer(seedTable[pos, value]);
						fixture.SetPlayer(value + fixture.Rounds[pos] * 2, moved);
					}
				}
				// Anyone who chose this event but did not get StartRound equal to slot gets a
				// Skill6 message.
				for (pos = 0; pos < PlayerCount2; pos++)
				{
					Competitor listed = GetPlayerAt(pos, -1);
					if (GetTournamentForWeek(listed, info.Week, kind) == fixture.BnkNum && listed.Compet[kind].StartRound != slot)
					{
						OpenMenu(MessageKind.Skill6, slot, kind, FindTourNumber(pos, -1), 0f, 0f, false);
					}
				}
			}
		}
		else
		{
			int draw = fixture.Draw;
			pos = (value = 0);
			while (pos <= fixture.NbRound)
			{
				fixture.Rounds[pos] = (short)value;
				value += fixture.NbMatch >> pos;
				pos++;
			}
			for (pos = 0; pos < draw; pos++)
			{
				for (value = pos + 1; value < draw; value++)
				{
					Competitor first = GetPlayer(entrants[pos]);
					Competitor second = GetPlayer(entrants[value]);
					int rankA = (int)((entrants[pos] >= 0) ? first.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
					int rankB = (int)((entrants[value] >= 0) ? second.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
					if (kind == 1 && entrants[pos] >= 0 && entrants[value] >= 0)
					{
						Competitor firstPartner = GetPlayer(first.Partner[0]);
						Competitor secondPartner = GetPlayer(second.Partner[0]);
						rankA += (int)((first.Partner[0] >= 0) ? firstPartner.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
						rankB += (int)((second.Partner[0] >= 0) ? secondPartner.Compet[kind].Rank[(int)category.Tour][0].Pos : 999999);
					}
					if (rankA > rankB)
					{
						(entrants[pos], entrants[value]) = (entrants[value], entrants[pos]);
					}
				}
			}
			for (pos = 0; pos < 128; pos++)
			{
				seedOrder[pos] = pos;
			}
			if (IsPaused)
			{
				ShuffleRange(2, 3, seedOrder, fixture.Stage);
				ShuffleRange(4, 7, seedOrder, fixture.Stage);
				ShuffleRange(8, 11, seedOrder, fixture.Stage);
				ShuffleRange(12, 15, seedOrder, fixture.Stage);
				ShuffleRange(16, 23, seedOrder, fixture.Stage);
				ShuffleRange(24, 31, seedOrder, fixture.Stage);
			}
			for (pos = 0; pos < fixture.NbMatch * 2; pos++)
			{
				fixture.SetPlayer(pos, -1);
			}
			if (fixture.Qualif && !Mathf.IsPowerOfTwo(fixture.NbMatch))
			{
				BuildMatchOrder(fixture.NbMatch, fixture.Match, fixture.NbRound);
			}
			else
			{
				SetMatchPlayers(fixture.NbMatch * 2, fixture.NbMatch, fixture.Match);
			}
			draw = Mathf.Clamp(draw, (draw >> 1) + 1, entered);
			value = fixture.NbMatch * 2 - draw;
			for (pos = 0; pos < fixture.NbMatch; pos++)
			{
				for (int side = 0; side < 2; side++)
				{
					int seed = fixture.Match[pos].Player[side];
					if (seed <= -1)
					{
						continue;
					}
					seed = seedOrder[seed];
					if (seed < value)
					{
						fixture.Match[pos].Player[side ^ 1] = -2;
					}
					if (seed >= fixture.Stage)
					{
						fixture.Match[pos].Player[side] = -1;
						if (seed < draw && entrants[seed] >= 0)
						{
							CAssert.Check(GetPlayer(entrants[seed]).Compet[kind].Seed == -2, "");
							GetPlayer(entrants[seed]).Compet[kind].Seed = -1;
						}
					}
					else if (seed < draw)
					{
						fixture.Match[pos].Player[side] = (short)entrants[seed];
						if (entrants[seed] >= 0)
						{
							CAssert.Check(GetPlayer(entrants[seed]).Compet[kind].Seed == -2, "");
							GetPlayer(entrants[seed]).Compet[kind].Seed = (sbyte)seed;
						}
					}
					else
					{
						fixture.Match[pos].Player[side] = -2;
					}
				}
				fixture.Match[pos].Winner = -1;
			}
			value = draw - fixture.Stage;
			for (pos = fixture.Stage; pos < draw; pos++)
			{
				int remaining = RandomIntBelow(value) + 1;
				value--;
				for (i = 0; remaining != 0 && i < fixture.NbMatch * 2; i++)
				{
					if (fixture.GetPlayer(i) == -1)
					{
						remaining--;
					}
				}
				CAssert.Check(remaining == 0, "");
				fixture.SetPlayer(i - 1, entrants[pos]);
			}
		}
		// Open slots become byes, placed ids go to SetDrawRanks, and other negative values count
		// as byes for the qualifying warning.
		int byes = 0;
		for (i = 0; i < fixture.NbMatch * 2; i++)
		{
			value = fixture.GetPlayer(i);
			if (value == -1)
			{
				fixture.SetPlayer(i, -2);
			}
			else if (value >= 0)
			{
				SetDrawRanks(slot, kind, i, value);
			}
			else
			{
				byes++;
			}
		}
		if (fixture.Qualif && byes > 0)
		{
			UnityEngine.Debug.LogWarningFormat("Info: qualies draw of {0}-{1} has {2} byes{3}\n", info.Name, kind, byes, (category.Tour == TourLevel.fnj) ? " (Junior)" : string.Empty);
		}
	}

	/// <summary>
	/// Stamps the entry at slot index on the player and, in doubles, on the partner in a second
	/// pass that copies the seed code back from the fixture. Codes: a seed number of 0 or more, -3
	/// for IsActive in a main draw, -4 wildcard, -5 the Points3 entrant when a qualifying draw
	/// exists for kind, otherwise -1; CountryCup entries are never seeded.
	/// </summary>
	internal void SetDrawRanks(int slot, int kind, int index, int playerId)
	{
		Fixture fixture = Brackets2[slot][kind];
		TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
		CategoryInfo category = Categories[info.Category];
		for (int i = 0; i <= kind; i++)
		{
			bool assign = true;
			Competitor competitor = GetPlayer(playerId);
			Competition competition = competitor.Compet[kind];
			bool human = competitor.Human || (kind == 1 && competitor.Partner[0] != -1 && GetPlayer(competitor.Partner[0]).Human);
			if (competition.LostRound != -1)
			{
				CAssert.Check(category.LevelInfo != CategoryKind.CountryCup, "");
				ApplyMatchResult(playerId, true, kind);
			}
			CAssert.Check(competitor.Rating == -1 || competitor.Rating == fixture.BnkNum || human, "");
			CAssert.Check(competition.StartRound == -1 || competition.StartRound == slot || human, "");
			CAssert.Check(competition.LostRound == -1, "");
			// A player whose Rating names another event keeps that commitment only when this draw
			// is qualifying and the other is a main draw whose Round has moved off NbRound, or is
			// singles while this is doubles; otherwise this event takes over Rating and
			// StartRound.
			if (competitor.Rating != -1 && competitor.Rating != fixture.BnkNum)
			{
				int otherKind = ((competitor.Compet[kind].StartRound != -1) ? kind : (kind ^ 1));
				CAssert.Check(competitor.Compet[otherKind].StartRound != -1, "");
				if (competitor.Compet[otherKind].StartRound != -1)
				{
					Fixture current = Brackets2[competitor.Compet[otherKind].StartRound][otherKind];
					if (fixture.Qualif)
					{
						if (!current.Qualif && (current.NbRound != current.Round || (kind == 1 && otherKind == 0)))
						{
							assign = false;
						}
					}
				}
			}
			if (assign)
			{
				competitor.Rating = fixture.BnkNum;
				competition.StartRound = (sbyte)slot;
				competition.IsSuspended = true;
			}
			if (i == 0)
			{
				if (category.LevelInfo == CategoryKind.CountryCup)
				{
					competition.Seed = -1;
				}
				if (competition.Seed != -1)
				{
					fixture.Seed[index] = competition.Seed;
				}
				else if (competition.IsActive && !fixture.Qualif)
				{
					fixture.Seed[index] = -3;
				}
				else if (competition.Wildcard)
				{
					fixture.Seed[index] = -4;
				}
				else if (playerId == fixture.Points3 && category.Qualif[kind].Draw != 0)
				{
					fixture.Seed[index] = -5;
				}
				else
				{
					fixture.Seed[index] = -1;
				}
			}
			else
			{
				competition.Seed = ((fixture.Seed[index] >= 0) ? fixture.Seed[index] : (sbyte)(-1));
				competition.IsActive = fixture.Seed[index] == -3;
				competition.Wildcard = fixture.Seed[index] == -4;
				fixture.Partner[index] = (short)playerId;
			}
			// fixture.Rank[index] holds the ranking Pos of the first player and, for doubles, of
			// the partner.
			fixture.Rank[index][i] = competition.Rank[(int)category.Tour][0].Pos;
			// A negative Partner[0] ends the loop after the first pass, even in doubles.
			playerId = competitor.Partner[0];
			if (playerId < 0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Inserts playerId, or the pair it leads, into an existing draw of bankNum and returns the
	/// slot position; Continental and Regional events return -1 at once. useAlt sends a player
	/// whose Order is above that of the AltSlots Points3 entrant to the qualifying bracket,
	/// partnerSlot works on AltSlots lists, and fromBank reads ranks from bank data. result is
	/// shared by both kinds, so the last one set is returned.
	/// </summary>
	internal int FindBankSlot(int playerId, int bankNum, bool useAlt, bool partnerSlot = false, int onlyKind = -1, bool wildcard = false, bool fromBank = false)
	{
		TournamentInfo info = SetCurrentEntry(bankNum);
		CategoryInfo category = Categories[info.Category];
		int result = -1;
		if (category.TypeRank == TypeRankKind.Continental || category.TypeRank == TypeRankKind.Regional)
		{
			return result;
		}
		Competitor competitor = GetPlayer(playerId);
		for (int i = 0; i < 2; i++)
		{
			Competition competition = competitor.Compet[i];
			int rank = (fromBank ? GetPlayerBank(playerId).Gear[i][0].Pos[(int)category.Tour][0] : competition.Rank[(int)category.Tour][0].Order);
			int previousRank = -1;
			int previousId = -1;
			// Without onlyKind, only kinds whose IsSuspended flag is set, as SetDrawRanks sets it,
			// are handled.
			if (onlyKind != -1)
			{
				if (i != onlyKind)
				{
					continue;
				}
			}
			else if (!competition.IsSuspended)
			{
				continue;
			}
			if (i == 1)
			{
				CAssert.Check(competitor.Partner[partnerSlot ? 1 : 0] != -1, "");
				Competitor partner = GetPlayer(competitor.Partner[partnerSlot ? 1 : 0]);
				if (partnerSlot)
				{
					// The partner is looked for in the first SeedRanks[0] places of this event's
					// AltSlots singles list; if absent, it is released and, when its Order is
					// within 110% of Points3's, placed there by a recursive call, as a wildcard if
					// above. Example threshold 100: Order 108 enters as a wildcard, 95 as a
					// regular entry, 115 not at all.
					bool found = false;
					int threshold = -1;
					for (int j = 0; j < MaxSlots; j++)
					{
						Fixture alt = AltSlots[j][0];
						if (alt.BnkNum == bankNum)
						{
							if (alt.Points3 != -1)
							{
								threshold = GetPlayer(alt.Points3).Compet[0].Rank[(int)category.Tour][0].Order;
							}
							for (int k = 0; k < info.SeedRanks[0]; k++)
							{
								if (alt.GetPlayer(k) == competitor.Partner[partnerSlot ? 1 : 0])
								{
									found = true;
									break;
								}
							}
							break;
						}
					}
					if (!found && competitor.Partner[partnerSlot ? 1 : 0] != -1)
					{
						ResolveCompetitor(competitor.Partner[partnerSlot ? 1 : 0], CategoryKind.None, 0, -1, true, -1, -1);
						int order = partner.Compet[0].Rank[(int)category.Tour][0].Order;
						if (threshold != -1 && (float)order <= (float)threshold * 1.1f)
						{
							FindBankSlot(competitor.Partner[partnerSlot ? 1 : 0], bankNum, false, partnerSlot, 0, order > threshold);
						}
					}
				}
				// The pair is placed under whichever member has the lower Order; previousRank and
				// previousId keep the other for the fromBank record.
				if (competitor.Partner[partnerSlot ? 1 : 0] != -1 && partner.Compet[i].Rank[(int)category.Tour][0].Order < rank)
				{
					previousRank = rank;
					previousId = playerId;
					playerId = competitor.Partner[partnerSlot ? 1 : 0];
					rank = ((!fromBank) ? partner.Compet[i].Rank[(int)category.Tour][0].Order : GetPlayerBank(playerId).Gear[i][0].Pos[(int)category.Tour][0]);
				}
			}
			for (int l = 0; l < MaxSlots; l++)
			{
				int target;
				// The matching AltSlots list decides: no Points3, a rank not above its Order, or
				// no qualifying draw ends the search with no placement; otherwise target is its
				// qualifying bracket SeedIndex.
				if (useAlt)
				{
					Fixture alt = AltSlots[l][i];
					if (alt.BnkNum != bankNum)
					{
						continue;
					}
					if (alt.Points3 == -1)
					{
						break;
					}
					CategoryInfo altCategory = Categories[Tournaments[alt.BnkNum].Category];
					int best = GetPlayer(alt.Points3).Compet[i].Rank[(int)altCategory.Tour][0].Order;
					if (rank <= best || altCategory.Qualif[i].Draw == 0)
					{
						break;
					}
					target = alt.SeedIndex;
					CAssert.Check(target != -1, "");
				}
				else
				{
					target = l;
				}
				Fixture fixture = (partnerSlot ? AltSlots[target][i] : Brackets2[target][i]);
				if (fixture.BnkNum != bankNum)
				{
					continue;
				}
				// Placement requires Round still equal to NbRound.
				CAssert.Check(fixture.NbRound == fixture.Round, "");
				int bestOrder = 0;
				int replaced = -1;
				int lastFree = -1;
				int seed = -1;
				// Human-held slots are never taken. Outside partnerSlot, a seeded occupant whose
				// Order is above rank is replaced, the lowest such Order winning, and the newcomer
				// inherits its seed; failing that, the last free slot is used; failing that, the
				// occupant with the highest Order other than Points3, tracked only until a free
				// slot is seen.
				int count = (partnerSlot ? info.SeedRanks[i] : (fixture.NbMatch * 2));
				for (int m = 0; m < count; m++)
				{
					int occupant = fixture.GetPlayer(m);
					if (occupant <= -1)
					{
						lastFree = m;
						if (seed == -1)
						{
							replaced = occupant;
							result = m;
						}
						continue;
					}
					if (IsHumanSeat(occupant) || (i == 1 && IsHumanSeat(GetPlayer(occupant).Partner[0])))
					{
						continue;
					}
					int occupantOrder = GetPlayer(occupant).Compet[i].Rank[(int)category.Tour][0].Order;
					if (!partnerSlot && occupantOrder > rank && fixture.Seed[m] >= 0 && (seed == -1 || occupantOrder < bestOrder))
					{
						replaced = occupant;
						bestOrder = occupantOrder;
						result = m;
						seed = fixture.Seed[m];
						continue;
					}
					if (seed == -1 && lastFree == -1 && (replaced == -1 || occupantOrder > bestOrder) && occupant != fixture.Points3)
					{
						replaced = occupant;
						bestOrder = occupantOrder;
						result = m;
					}
				}
				// replaced is above -1 only when a real player is displaced; ResolveCompetitor is
				// given the position being taken.
				if (replaced > -1)
				{
					ResolveCompetitor(replaced, CategoryKind.None, i, result, partnerSlot, -1, -1);
				}
				fixture.SetPlayer(result, playerId);
				// The entry takes the inherited seed, -1 after a free or displaced unseeded slot,
				// or -4 as a wildcard.
				fixture.Seed[result] = (sbyte)(wildcard ? (-4) : seed);
				// fromBank writes ranks straight into the fixture; otherwise Wildcard and Seed are
				// set on the competition and SetDrawRanks fills in the rest, except on AltSlots,
				// where placement stops after SetPlayer.
				if (fromBank)
				{
					CAssert.Check(!partnerSlot, "");
					fixture.Rank[result][0] = (short)rank;
					if (i == 1)
					{
						fixture.Rank[result][1] = (short)previousRank;
						fixture.Partner[result] = (short)previousId;
					}
				}
				else
				{
					if (partnerSlot)
					{
						break;
					}
					competition.Wildcard = wildcard;
					competition.Seed = (sbyte)seed;
					SetDrawRanks(target, i, result, playerId);
				}
				// Only the first matching fixture is used for each kind.
				break;
			}
		}
		return result;
	}
}
