/*
 * Computes the weekly rolling rankings for single players and for doubles pairs, and holds helpers
 * for skills, entries, injury rest and diagnostic text. RunSeason walks tour index 1 then 0, both
 * kinds, and race 0 (all 52 weeks) and race 1 (weeks to date). For each player it sums compulsory
 * results plus the best unmarked weekly results, writes the ids into the seed tables, sorts them
 * and gives tied players a shared position. The doubles to-date table goes to BuildPairings, which
 * keeps up to 200 pairs per tour and gives each player the position of their best pair. Both paths
 * mark counted weeks with a per-tour flag on the player's weekly MatchState, and Delta holds the
 * old position until sorting turns it into movement.
 */
using System;
using System.Collections;
using UnityEngine;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Ranks doubles pairs for one tour in the to-date race (kind 1, race 1). A full pass rebuilds
    /// the pairing table and the positions, then calls itself with refreshOnly set. That second
    /// pass only visits players who got a position, and reruns the pair sums for the pair that gave
    /// them that position. reserved is taken off the number of best-result picks.
    /// </summary>
    internal void BuildPairings(TourLevel tour, TournamentScheduler.RankPhase phase = TournamentScheduler.RankPhase.Shown, int reserved = 0, bool refreshOnly = false)
    {
        int row = 0;
        int partner = 0;
        int pairingIndex = 0;
        // Counts weeks up to and including the current one. In the Shown phase the current week is
        // left out. Outside it, a count past 52 becomes 0, so no week is read. Example: Week 10
        // gives 11, or 10 when Shown.
        int weekCount = this.Calendar.Week + 1;
        if (phase == TournamentScheduler.RankPhase.Shown)
        {
            weekCount--;
        }
        else if (weekCount > 52)
        {
            weekCount = 0;
        }
        if (!refreshOnly)
        {
            // A full pass starts from an empty rank column: together with the next loop, rows 0 to
            // 199 of table 0 for this tour's doubles to-date column are all set to -1.
            for (int i = 0; i < this.ActiveCount; i++)
            {
                this.RankTables[0][i].Counts[(int)tour][1][1] = -1;
                if (phase != TournamentScheduler.RankPhase.Shown)
                {
                    // Outside the shown phase, the to-date doubles position on the first weekly
                    // state is cleared as well; this loop uses the row index i as the player id.
                    this.GetPlayerBank(i).Gear[1][0].Pos[(int)tour][1] = -1;
                }
            }
            for (int j = this.ActiveCount; j < 200; j++)
            {
                this.RankTables[0][j].Counts[(int)tour][1][1] = -1;
            }
            // A pair with either member no longer active is emptied, so it can't be found or
            // ranked again; a stored pair must have both members set.
            for (int k = 0; k < 200; k++)
            {
                if (this.Pairings[(int)tour][k].FirstPlayer != -1)
                {
                    CAssert.Check(this.Pairings[(int)tour][k].SecondPlayer != -1, "");
                    if (!this.GetPlayer((int)this.Pairings[(int)tour][k].FirstPlayer).Active || !this.GetPlayer((int)this.Pairings[(int)tour][k].SecondPlayer).Active)
                    {
                        this.Pairings[(int)tour][k].FirstPlayer = (this.Pairings[(int)tour][k].SecondPlayer = -1);
                    }
                }
            }
            // weekSlots stores, per pairing slot, the weekCount of the pass that last summed it;
            // resetting it to -1 lets every slot be summed once in this pass.
            ArrayUtil.Fill<sbyte>(TournamentScheduler.weekSlots, -1, -1);
        }
        CAssert.Check(200 <= this.PlayerCount4, "");
        // This is the number of results a pair may count. The key depends on whether tour is
        // nonzero, with 11 as the default.
        int bestCount = ConfigStore.Config.GetInt(this.GroupKeys[this.TourIndex], ((sbyte)tour != 0) ? "NbBestTrnJuniorD" : "NbBestTrnD", 11, true);
        // The flags differ per tour, so junior and senior marks on the same weekly state stay
        // apart. markFlag marks a week counted toward the total. countFlag makes a week use up a
        // pick without adding points.
        MatchState.MatchFlags markFlag = (tour == TourLevel.Junior) ? MatchState.MatchFlags.Marked : MatchState.MatchFlags.Blocked;
        MatchState.MatchFlags countFlag = (tour == TourLevel.Junior) ? MatchState.MatchFlags.Locked : MatchState.MatchFlags.Tired;
        // Each active player builds the pairs in which they are the lower-id member; the check on
        // the partner id below makes sure each pair is built once.
        for (int j = 0; j < this.ActiveCount; j++)
        {
            int playerId = (int)this.ActiveIndices[j];
            CAssert.Check(playerId != -1, "");
            TournamentScheduler.Competition compet = this.GetPlayer(playerId).Compet[1];
            MatchState[] gear = this.GetPlayerBank(playerId).Gear[1];
            // The refresh pass looks for the first rank row whose pairing contains this player.
            // Rows are sorted by then, so that first hit is the player's best pair, the one their
            // position came from.
            if (refreshOnly)
            {
                if (compet.Rank[(int)tour][1].Pos == -1)
                {
                    continue;
                }
                for (row = 0; row < 200; row++)
                {
                    int slot = this.RankTables[0][row].Counts[(int)tour][1][1];
                    if (slot != -1)
                    {
                        if (this.Pairings[(int)tour][slot].FirstPlayer == (short)playerId || this.Pairings[(int)tour][slot].SecondPlayer == (short)playerId)
                        {
                            pairingIndex = slot;
                            break;
                        }
                    }
                }
                // If no row holds the player the assertion fires, and the player is then skipped,
                // so a stale pairingIndex is never used.
                CAssert.Check(row < 200, "");
                if (row == 200)
                {
                    continue;
                }
                TournamentScheduler.Pairing found = this.Pairings[(int)tour][pairingIndex];
                partner = (int)((found.FirstPlayer == (short)playerId) ? found.SecondPlayer : found.FirstPlayer);
                CAssert.Check(found.FirstPlayer == (short)playerId || found.SecondPlayer == (short)playerId, "");
            }
            else
            {
                if (phase != TournamentScheduler.RankPhase.Shown)
                {
                    // Outside the shown phase, the previous position is saved in Delta before Pos
                    // is cleared. It later becomes a position delta.
                    compet.Rank[(int)tour][1].Delta = compet.Rank[(int)tour][1].Pos;
                }
                // Pos is cleared so that, after sorting, the position loop can tell the player has
                // no position yet in this pass.
                compet.Rank[(int)tour][1].Pos = -1;
            }
            // In a full pass, each week's recorded partner gives a candidate pair. The refresh
            // pass runs this body once (when weekCount is above zero), with the partner found
            // above.
            for (int entryWeek = refreshOnly ? weekCount - 1 : 0; entryWeek < weekCount; entryWeek++)
            {
                int remaining = bestCount;
                if (!refreshOnly)
                {
                    // Weeks without a partner are skipped, and so are weeks where the partner has
                    // the lower id, so a pair is summed from its lower-id member only. Example:
                    // players 4 and 9 together are handled when playerId is 4.
                    if (gear[entryWeek].Partner == -1 || (int)gear[entryWeek].Partner < playerId)
                    {
                        continue;
                    }
                    partner = (int)gear[entryWeek].Partner;
                    if (!this.GetPlayer(partner).Active)
                    {
                        continue;
                    }
                }
                // When FindPairingSlot returns -1, the shared NullPairing serves as a scratch
                // candidate. It is copied into the table further down only if it beats the weakest
                // stored pair.
                int slotIndex = this.FindPairingSlot(tour, playerId, partner);
                TournamentScheduler.Pairing pairing = (slotIndex != -1) ? this.Pairings[(int)tour][slotIndex] : TournamentScheduler.NullPairing;
                // A pair with no slot, or with an empty slot, starts from zero with this player as
                // first member and the week's partner as second.
                if (slotIndex == -1 || pairing.FirstPlayer == -1)
                {
                    CAssert.Check(!refreshOnly, "");
                    pairing.Reset();
                    pairing.FirstPlayer = (short)playerId;
                    pairing.SecondPlayer = (short)gear[entryWeek].Partner;
                }
                else
                {
                    if (!refreshOnly)
                    {
                        // The same pair can appear in several weeks; the weekSlots stamp keeps it
                        // from being summed twice in one pass.
                        if ((int)TournamentScheduler.weekSlots[slotIndex] == weekCount)
                        {
                            continue;
                        }
                        TournamentScheduler.weekSlots[slotIndex] = (sbyte)weekCount;
                        if (phase != TournamentScheduler.RankPhase.Shown)
                        {
                            // Outside the shown phase, the previous Pos is kept in Delta. The
                            // ranking loop below then turns it into a movement value.
                            pairing.Delta = pairing.Pos;
                        }
                        // Pos holds the slot index only for now; the real position is written
                        // after sorting.
                        pairing.Pos = (short)((ushort)slotIndex);
                    }
                }
                // TotalPoint sums compulsory and picked results, while TotalBonus sums only the
                // picked ones. Group4 counts weeks played together with a nonzero first score. All
                // three decide ties after sorting.
                pairing.TotalBonus = 0;
                pairing.TotalPoint = 0;
                pairing.Group4 = 0;
                int weakestWeek = -1;
                int weakestPoints = 9999999;
                int nationalCount = 0;
                int week;
                // The first loop clears this tour's mark on every week it reads, and adds
                // compulsory results that aren't Ready. It takes one pick from the budget for each
                // of them and for each countFlag week.
                for (week = 0; week < weekCount; week++)
                {
                    gear[week].ClearFlagAt(markFlag, BitOffset.Second);
                    bool counts = true;
                    int tournamentId = (int)gear[week].Seed;
                    // A week flagged Ready with LostRound 0 is not read as a tournament result,
                    // though its countFlag can still use a pick through the last else branch.
                    if (gear[week].HasFlag(MatchState.MatchFlags.Ready) && gear[week].LostRound == 0)
                    {
                        counts = false;
                    }
                    // The last week is read only once it is Ready. Otherwise the loop stops there,
                    // leaving week at weekCount - 1 for the clearing loop below.
                    if (week == weekCount - 1 && !gear[week].HasFlag(MatchState.MatchFlags.Ready))
                    {
                        break;
                    }
                    if (tournamentId != -1 && counts)
                    {
                        TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[tournamentId].Category];
                        if (category.Tour == tour)
                        {
                            int weekPoints = -1;
                            // Group4 grows only for weeks with this same partner whose
                            // first-column points plus kinds are nonzero.
                            if ((int)gear[week].Partner == partner && (int)gear[week].Points[(int)tour][0] + (int)gear[week].Kinds[(int)tour][0] != 0)
                            {
                                pairing.Group4++;
                            }
                            if (category.TypeRank == TournamentScheduler.TypeRankKind.National)
                            {
                                nationalCount++;
                            }
                            // Compulsory results count whether or not they are among the best.
                            // Their second-column points are added only with this partner. The
                            // week is marked when played with this partner or when it scored
                            // nothing in the first column, so the pick loop never takes it.
                            if (category.ForcedRank && !gear[week].HasFlag(MatchState.MatchFlags.Ready))
                            {
                                CAssert.Check((int)gear[week].Points[(int)tour][1] >= 0, "");
                                if ((int)gear[week].Partner == partner)
                                {
                                    pairing.TotalPoint += (ushort)((int)gear[week].Points[(int)tour][1] + (int)gear[week].Kinds[(int)tour][1]);
                                }
                                if ((int)gear[week].Partner == partner || (int)gear[week].Points[(int)tour][0] + (int)gear[week].Kinds[(int)tour][0] == 0)
                                {
                                    gear[week].Set(markFlag, BitOffset.Second);
                                }
                                // A Walkover category uses up a pick only when IsActive is set.
                                if (category.LevelInfo != TournamentScheduler.CategoryKind.Walkover || this.IsActive)
                                {
                                    remaining--;
                                }
                            }
                            else if (gear[week].HasFlag(countFlag))
                            {
                                // A countFlag week in this tour uses a pick and, with weekPoints
                                // 0, becomes a candidate for the weakest national week.
                                remaining--;
                                weekPoints = 0;
                            }
                            // In this method only the countFlag branch sets weekPoints (to 0), and
                            // the strict comparison keeps the first such national week found.
                            if (!this.IsActive && weekPoints >= 0 && category.TypeRank == TournamentScheduler.TypeRankKind.National && (weakestWeek == -1 || weekPoints < weakestPoints))
                            {
                                weakestWeek = week;
                                weakestPoints = weekPoints;
                            }
                        }
                    }
                    else if (gear[week].HasFlag(countFlag))
                    {
                        remaining--;
                    }
                }
                // With IsActive unset, tour 0 and more than 8 national results, the weakest
                // national week is unmarked, its points come off the total, and its pick is given
                // back.
                if (!this.IsActive && (sbyte)tour == 0 && nationalCount > 8 && weakestWeek != -1)
                {
                    gear[weakestWeek].ClearFlagAt(markFlag, BitOffset.Second);
                    pairing.TotalPoint -= (ushort)weakestPoints;
                    remaining++;
                }
                // Weeks after the last one read are unmarked as well, so no mark from an earlier,
                // longer pass stays set anywhere up to week 51.
                while (week < 52)
                {
                    gear[week].ClearFlagAt(markFlag, BitOffset.Second);
                    week++;
                }
                // Picks are kept back for upcoming compulsory events, which RunSeason counts.
                // Example: 11 allowed, 3 compulsory non-walkover weeks and 2 reserved leave 6
                // picks.
                remaining -= reserved;
                CAssert.Check((sbyte)tour != 0 || remaining >= (this.IsActive ? 2 : 5), "");
                // Each pick takes the highest unmarked result with this partner, the earliest week
                // on ties. It marks that week and adds the points to both totals, and stops early
                // once nothing positive is left. Example: unmarked 90, 250, 250 with two picks
                // take week 2 then week 3.
                for (row = 0; row < remaining; row++)
                {
                    int bestPoints = 0;
                    int bestWeek = -1;
                    for (week = 0; week < weekCount; week++)
                    {
                        if ((int)gear[week].Partner == partner)
                        {
                            // The same rules as the first loop apply: Ready weeks with LostRound 0
                            // are skipped, and an unfinished last week ends the scan.
                            if (!gear[week].HasFlag(MatchState.MatchFlags.Ready) || gear[week].LostRound != 0)
                            {
                                if (week == weekCount - 1 && !gear[week].HasFlag(MatchState.MatchFlags.Ready))
                                {
                                    break;
                                }
                                int points = (int)gear[week].Points[(int)tour][1] + (int)gear[week].Kinds[(int)tour][1];
                                CAssert.Check(points >= 0, "");
                                if (!gear[week].HasFlagAt(markFlag, BitOffset.Second) && points > bestPoints)
                                {
                                    bestPoints = points;
                                    bestWeek = week;
                                }
                            }
                        }
                    }
                    if (bestPoints == 0)
                    {
                        break;
                    }
                    gear[bestWeek].Set(markFlag, BitOffset.Second);
                    pairing.TotalPoint += (ushort)bestPoints;
                    pairing.TotalBonus += (ushort)bestPoints;
                }
                // The refresh pass only needs the recomputed marks and totals, so it leaves the
                // table, the rank rows and weekSlots alone.
                if (refreshOnly)
                {
                    continue;
                }
                // A pair with no points is emptied. When it is NullPairing, only the scratch
                // object is reset.
                if (pairing.TotalPoint == 0)
                {
                    pairing.Reset();
                }
                else if (slotIndex == -1)
                {
                    // With no slot to use, the candidate replaces the stored pair with the lowest
                    // TotalPoint, and only if it has strictly more points. The rank row with that
                    // index then points at it, and the slot is stamped in weekSlots.
                    int lowestPoints = 16777215;
                    int lowestIndex = -1;
                    for (row = 0; row < 200; row++)
                    {
                        if ((int)this.Pairings[(int)tour][row].TotalPoint < lowestPoints)
                        {
                            CAssert.Check(this.Pairings[(int)tour][row].FirstPlayer != -1, "");
                            lowestPoints = (int)this.Pairings[(int)tour][row].TotalPoint;
                            lowestIndex = row;
                        }
                    }
                    CAssert.Check(lowestIndex != -1, "");
                    if ((int)this.Pairings[(int)tour][lowestIndex].TotalPoint < (int)pairing.TotalPoint)
                    {
                        this.Pairings[(int)tour][lowestIndex].CopyFrom(pairing);
                        this.RankTables[0][lowestIndex].Counts[(int)tour][1][1] = lowestIndex;
                        TournamentScheduler.weekSlots[lowestIndex] = (sbyte)weekCount;
                    }
                }
                else
                {
                    // A stored pair with points puts itself in the rank column. While pairs are
                    // built, rank row k holds either slot k or -1.
                    this.RankTables[0][slotIndex].Counts[(int)tour][1][1] = slotIndex;
                }
            }
        }
        if (refreshOnly)
        {
            return;
        }
        // Packs the filled rows to the front by moving the last filled row into each hole, so rows
        // run unbroken up to the first -1, which SortSeeds needs. Example: [5,-1,-1,8,-1,12]
        // becomes [5,12,8,-1,-1,-1].
        int last = 199;
        for (int j = 0; j < 200; j++)
        {
            if (this.RankTables[0][j].Counts[(int)tour][1][1] == -1)
            {
                for (; last > j; last--)
                {
                    if (this.RankTables[0][last].Counts[(int)tour][1][1] != -1)
                    {
                        CAssert.Check(this.Pairings[(int)tour][(int)this.RankTables[0][last].Counts[(int)tour][1][1]].FirstPlayer != -1, "");
                        ConfigStore.Swap<int>(ref this.RankTables[0][j].Counts[(int)tour][1][1], ref this.RankTables[0][last].Counts[(int)tour][1][1]);
                        last--;
                        break;
                    }
                }
                if (last <= j)
                {
                    break;
                }
            }
        }
        // Sorts the packed rows with rankComparer; SortSeeds counts rows up to the first -1.
        this.SortSeeds(tour, 1, 1, TournamentScheduler.rankComparer);
        // Walks the sorted rows up to the first empty one. Each pair takes its row index as
        // position, or the previous pair's position when TotalPoint, TotalBonus and Group4 all
        // match. Example: tied rows 3 and 4 both get 3, and row 5 gets 5.
        for (int j = 0; j < 200; j++)
        {
            pairingIndex = this.RankTables[0][j].Counts[(int)tour][1][1];
            if (pairingIndex == -1)
            {
                break;
            }
            CAssert.Check((uint)pairingIndex < 200U, "");
            TournamentScheduler.Pairing current = this.Pairings[(int)tour][pairingIndex];
            current.Pos = (short)j;
            if (j != 0)
            {
                int previousIndex = (int)this.RankTables[0][j - 1].Counts[(int)tour][1][1];
                TournamentScheduler.Pairing previous = this.Pairings[(int)tour][previousIndex];
                if ((int)current.TotalPoint == (int)previous.TotalPoint && (int)current.TotalBonus == (int)previous.TotalBonus && (int)current.Group4 == (int)previous.Group4)
                {
                    current.Pos = previous.Pos;
                }
            }
            // Outside the shown phase, Delta (the old position) becomes the old position minus
            // the new one, and a pair with no earlier position gets 9999 ("new"), as the players'
            // doubles positions below. The shown phase leaves it as it is.
            if (phase != TournamentScheduler.RankPhase.Shown && (int)current.Delta != -1)
            {
                current.Delta -= (short)current.Pos;
            }
            else if (phase != TournamentScheduler.RankPhase.Shown)
            {
                current.Delta = 9999;
            }
            // Both members get the pair's position. Rows come best first and a later pair never
            // has a smaller position, so the test passes only at a player's first pair. Each
            // player thus keeps the position and TotalPoint of their best pair.
            Competitor first = this.GetPlayer((int)current.FirstPlayer);
            Competitor second = this.GetPlayer((int)current.SecondPlayer);
            CAssert.Check(first != null && first.Compet != null && second != null && second.Compet != null, "");
            TournamentScheduler.Competition firstCompet = first.Compet[1];
            TournamentScheduler.Competition secondCompet = second.Compet[1];
            int firstPos = (int)current.Pos;
            int secondPos = (int)current.Pos;
            if (firstCompet.Rank[(int)tour][0].Pos > secondCompet.Rank[(int)tour][0].Pos)
            {
                ConfigStore.Swap<int>(ref firstPos, ref secondPos);
            }
            if (firstPos < (int)firstCompet.Rank[(int)tour][1].Pos || firstCompet.Rank[(int)tour][1].Pos == -1)
            {
                CAssert.Check(firstCompet.Rank[(int)tour][1].Pos == -1, "");
                firstCompet.Rank[(int)tour][1].Pos = (short)firstPos;
                firstCompet.Rank[(int)tour][1].TotalPoint = current.TotalPoint;
                // Junior players also carry the position on their second weekly state.
                if (firstCompet.IsJunior)
                {
                    this.GetPlayerBank((int)current.FirstPlayer).Gear[1][1].Pos[(int)tour][1] = (short)firstPos;
                }
                // Delta, saved before Pos was cleared, becomes the old position minus the new one.
                // It becomes 9999 when the player had none. Example: old 12, new 7 gives 5.
                if (phase != TournamentScheduler.RankPhase.Shown)
                {
                    if (firstCompet.Rank[(int)tour][1].Delta == -1)
                    {
                        firstCompet.Rank[(int)tour][1].Delta = 9999;
                    }
                    else
                    {
                        firstCompet.Rank[(int)tour][1].Delta -= (short)firstPos;
                    }
                }
            }
            // The second member follows the same rule, on their own entry and bank.
            if (secondPos < (int)secondCompet.Rank[(int)tour][1].Pos || secondCompet.Rank[(int)tour][1].Pos == -1)
            {
                CAssert.Check(secondCompet.Rank[(int)tour][1].Pos == -1, "");
                secondCompet.Rank[(int)tour][1].Pos = (short)secondPos;
                secondCompet.Rank[(int)tour][1].TotalPoint = current.TotalPoint;
                if (secondCompet.IsJunior)
                {
                    this.GetPlayerBank((int)current.SecondPlayer).Gear[1][1].Pos[(int)tour][1] = (short)secondPos;
                }
                if (phase != TournamentScheduler.RankPhase.Shown)
                {
                    if (secondCompet.Rank[(int)tour][1].Delta == -1)
                    {
                        secondCompet.Rank[(int)tour][1].Delta = 9999;
                    }
                    else
                    {
                        secondCompet.Rank[(int)tour][1].Delta -= (short)secondPos;
                    }
                }
            }
        }
        // Copies each player's final to-date doubles position onto their weekly states, two for
        // juniors, with -1 when their points are zero or all ones. The bank is found through
        // TourNum.
        for (int j = 0; j < this.ActiveCount; j++)
        {
            int playerId = (int)this.ActiveIndices[j];
            Competitor player = this.GetPlayer(playerId);
            TournamentScheduler.RankEntry rank = player.Compet[1].Rank[(int)tour][1];
            for (row = 0; row < (int)(player.Compet[1].IsJunior ? 2 : 1); row++)
            {
                MatchState state = this.GetPlayerBank((int)player.TourNum).Gear[1][row];
                if (rank.TotalPoint == 0 || (short)rank.TotalPoint == -1)
                {
                    state.Pos[(int)tour][1] = -1;
                }
                else
                {
                    state.Pos[(int)tour][1] = rank.Pos;
                }
            }
        }
        // In the full pass, marks were written only on the lower-id member's weekly states, and
        // each pair overwrote the previous one's. The refresh pass sets each ranked player's marks
        // for the pair behind their position.
        this.BuildPairings(tour, phase, reserved, true);
    }

    /// <summary>
    /// Rebuilds every ranking table. kind 1 with race 1 goes to BuildPairings, and every other
    /// table is computed per player here. phase decides whether the current week is read and
    /// whether old positions are kept in Delta as movement.
    /// </summary>
    internal void RunSeason(TournamentScheduler.RankPhase phase = TournamentScheduler.RankPhase.Shown)
    {
        if (this.HasOutfitEntries[this.TourIndex])
        {
            this.LoadPlayers(null, GameEvent.Reload, false);
        }
        ArrayUtil.FillAll<short>(this.BracketCache, -1);
        for (int tourIndex = 1; tourIndex >= 0; tourIndex--)
        {
            TourLevel tour = (TourLevel)tourIndex;
            MatchState.MatchFlags markFlag = (tour == TourLevel.Junior) ? MatchState.MatchFlags.Marked : MatchState.MatchFlags.Blocked;
            MatchState.MatchFlags countFlag = (tour == TourLevel.Junior) ? MatchState.MatchFlags.Locked : MatchState.MatchFlags.Tired;
            for (int kind = 0; kind < 2; kind++)
            {
                for (int race = 0; race < 2; race++)
                {
                    int reserved = 0;
                    // For the to-date race, each compulsory non-walkover tournament of this tour
                    // in the shown year that has a draw for this kind and ends after next week
                    // reserves a pick; with IsActive unset one is given back. Example: three such
                    // tournaments reserve 3, or 2.
                    if (race == 1)
                    {
                        for (int l = 0; l < this.TournamentCount; l++)
                        {
                            TournamentScheduler.TournamentInfo info = this.Tournaments[l];
                            TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
                            if ((int)category.Tour == tourIndex && info.Draw[kind] != 0 && info.Week + info.DrawSeeds[0] > this.Calendar.Week + 1 && category.ForcedRank && category.LevelInfo != TournamentScheduler.CategoryKind.Walkover && info.IsActiveYear(this.Calendar.ShownYear))
                            {
                                reserved++;
                            }
                        }
                        if (!this.IsActive && reserved > 0)
                        {
                            reserved--;
                        }
                    }
                    if (kind == 1 && race == 1)
                    {
                        this.BuildPairings(tour, phase, reserved, false);
                    }
                    else
                    {
                        int position = 0;
                        // Race 0 reads all 52 weeks, while race 1 counts weeks the same way as
                        // BuildPairings.
                        int weekCount = (race == 0) ? 52 : (this.Calendar.Week + 1);
                        if (race == 1)
                        {
                            if (phase == TournamentScheduler.RankPhase.Shown)
                            {
                                weekCount--;
                            }
                            else if (weekCount > 52)
                            {
                                weekCount = 0;
                            }
                        }
                        // Each included player gets a temporary row in the seed table, in the
                        // order met. Excluded players get no row, so position counts only included
                        // players.
                        for (int n = 0; n < this.ActiveCount; n++)
                        {
                            // The budget of results is read per player from the key for this tour
                            // and kind, with 16 as the default. The loops below use it up.
                            int remaining = ConfigStore.Config.GetInt(this.GroupKeys[this.TourIndex], (tour == TourLevel.Junior) ? ((kind != 0) ? "NbBestTrnJuniorD" : "NbBestTrnJuniorS") : ((kind != 0) ? "NbBestTrnD" : "NbBestTrnS"), 16, true);
                            int playerId = (int)this.ActiveIndices[n];
                            CAssert.Check(playerId != -1, "");
                            CPlayerBnk bank = this.GetPlayerBank(playerId);
                            Competitor competitor = this.GetPlayer(playerId);
                            TournamentScheduler.RankEntry rank = competitor.Compet[kind].Rank[(int)tour][race];
                            // A non-junior player on the junior tour has their positions cleared
                            // and is left out of the table.
                            if (tour == TourLevel.Junior && !bank.Junior)
                            {
                                for (int m = 0; m < (int)(competitor.Compet[kind].IsJunior ? 2 : 1); m++)
                                {
                                    bank.Gear[kind][m].Pos[(int)tour][race] = -1;
                                }
                                rank.Pos = -1;
                            }
                            else
                            {
                                MatchState[] gear = bank.Gear[kind];
                                rank.Group3 = 0;
                                rank.TotalPoint = 0;
                                // Writes the player's weekly points, positions, tournaments,
                                // partners and flags to the Unity log, only for the one bank name
                                // in the code and only in junior singles race 0. The ranking is
                                // not affected.
                                if (bank.Name == "Sample Player" && kind == 0 && race == 0 && tour == TourLevel.Junior)
                                {
                                    UnityEngine.Debug.LogFormat("============================== {0}\n", new object[]
                                    {
                                        playerId
                                    });
                                    string text = null;
                                    for (int w = 0; w < weekCount; w++)
                                    {
                                        text += string.Format("Week {0} : Points {1} ; Pos {2} ; QPoints {3}; Trn {4}; Partner {5}; Flag {6}\n", new object[]
                                        {
                                            w,
                                            gear[w].Points[tourIndex][kind],
                                            gear[w].Pos[tourIndex][kind],
                                            gear[w].Kinds[tourIndex][kind],
                                            gear[w].Seed,
                                            gear[w].Partner,
                                            gear[w].Flags
                                        });
                                    }
                                    UnityEngine.Debug.LogFormat(text + "\n==============================\n", Array.Empty<object>());
                                }
                                int weakestWeek = -1;
                                int weakestPoints = 9999999;
                                int nationalCount = 0;
                                int week;
                                // This first loop follows BuildPairings for one player. race
                                // selects the mark bit and the points column. Group3 counts
                                // results whose LostRound isn't 11, in a category other than Tie.
                                for (week = 0; week < weekCount; week++)
                                {
                                    bool counts = true;
                                    int tournamentId = (int)gear[week].Seed;
                                    gear[week].ClearFlagAt(markFlag, (BitOffset)race);
                                    if (gear[week].HasFlag(MatchState.MatchFlags.Ready) && gear[week].LostRound == 0)
                                    {
                                        counts = false;
                                    }
                                    if (race == 1 && week == weekCount - 1 && !gear[week].HasFlag(MatchState.MatchFlags.Ready))
                                    {
                                        break;
                                    }
                                    if (tournamentId != -1 && counts)
                                    {
                                        TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[tournamentId].Category];
                                        if (category.Tour == tour)
                                        {
                                            int weekPoints = -1;
                                            if ((int)gear[week].LostRound != 11 && category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
                                            {
                                                rank.Group3 += 1;
                                            }
                                            if (category.TypeRank == TournamentScheduler.TypeRankKind.National)
                                            {
                                                nationalCount++;
                                            }
                                            // Compulsory results always count and mark their week.
                                            // Their points become weekPoints, so here a compulsory
                                            // week can also be the weakest national one.
                                            if (category.ForcedRank && !gear[week].HasFlag(MatchState.MatchFlags.Ready))
                                            {
                                                CAssert.Check((int)gear[week].Points[(int)tour][race] >= 0, "");
                                                weekPoints = (int)gear[week].Points[(int)tour][race] + (int)gear[week].Kinds[(int)tour][race];
                                                rank.TotalPoint += (ushort)weekPoints;
                                                gear[week].Set(markFlag, (BitOffset)race);
                                                if (category.LevelInfo != TournamentScheduler.CategoryKind.Walkover || this.IsActive)
                                                {
                                                    remaining--;
                                                }
                                            }
                                            else if (gear[week].HasFlag(countFlag))
                                            {
                                                remaining--;
                                                weekPoints = 0;
                                            }
                                            if (!this.IsActive && weekPoints >= 0 && category.TypeRank == TournamentScheduler.TypeRankKind.National && (weakestWeek == -1 || weekPoints < weakestPoints))
                                            {
                                                weakestWeek = week;
                                                weakestPoints = weekPoints;
                                            }
                                        }
                                    }
                                    else if (gear[week].HasFlag(countFlag))
                                    {
                                        remaining--;
                                    }
                                }
                                // There is no tour check here, so with IsActive unset and more
                                // than 8 national results the weakest one is dropped on either
                                // tour. Example: national weeks worth 300, 120 and a countFlag 0,
                                // in that order, drop the 0 week.
                                if (!this.IsActive && nationalCount > 8 && weakestWeek != -1)
                                {
                                    gear[weakestWeek].ClearFlagAt(markFlag, (BitOffset)race);
                                    rank.TotalPoint -= (ushort)weakestPoints;
                                    remaining++;
                                }
                                while (week < 52)
                                {
                                    gear[week].ClearFlagAt(markFlag, (BitOffset)race);
                                    week++;
                                }
                                rank.TotalBonus = 0;
                                remaining -= reserved;
                                CAssert.Check((sbyte)tour != 0 || remaining >= (this.IsActive ? 2 : 5), "");
                                // Top-ranked players on the IsActive side must fill their first
                                // two best picks from non-forced national results. The threshold
                                // is the top 10 when IsActive is set and the top 30 otherwise,
                                // judged on last week's rolling position (at a load too, where the
                                // player's own position is already this week's).
                                int topRanked = 0;
                                if (this.IsActive)
                                {
                                    if (phase == TournamentScheduler.RankPhase.Unknown || this.Calendar.Week == 0)
                                    {
                                        topRanked = ((rank.Pos < 10) ? 1 : 0);
                                    }
                                    else if ((int)gear[1].Pos[(int)tour][0] < 10)
                                    {
                                        topRanked = 1;
                                    }
                                }
                                else if (this.Calendar.Week == 0)
                                {
                                    topRanked = ((rank.Pos < 30) ? 1 : 0);
                                }
                                else
                                {
                                    int lastWeek = this.Calendar.Week - 1 + ((phase == TournamentScheduler.RankPhase.Shown) ? 0 : 1);
                                    topRanked = ((gear[Mathf.Min(51, lastWeek)].Pos[(int)tour][0] < 30) ? 1 : 0);
                                }
                                // Picks take positive unmarked results, the earliest week on ties.
                                // Example: remaining 4, topRanked set, 500 from a non-national
                                // category and 200 and 150 from non-compulsory national ones.
                                // Picks 1 and 2 take 200 and 150, pick 3 takes 500, and pick 4
                                // finds nothing and adds nothing.
                                for (int pick = 0; pick < remaining; pick++)
                                {
                                    int bestPoints = 0;
                                    int bestWeek = -1;
                                    for (int w = 0; w < weekCount; w++)
                                    {
                                        if (!gear[w].HasFlag(MatchState.MatchFlags.Ready) || gear[w].LostRound != 0)
                                        {
                                            if (race == 1 && w == weekCount - 1 && !gear[w].HasFlag(MatchState.MatchFlags.Ready))
                                            {
                                                break;
                                            }
                                            int points = (int)gear[w].Points[(int)tour][race] + (int)gear[w].Kinds[(int)tour][race];
                                            CAssert.Check(points >= 0, "");
                                            if (points > 0)
                                            {
                                                CAssert.Check((int)gear[w].Seed >= 0, "");
                                                TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[(int)gear[w].Seed].Category];
                                                if (!this.IsActive || topRanked == 0 || ((!category.ForcedRank && category.TypeRank == TournamentScheduler.TypeRankKind.National) || pick >= 2))
                                                {
                                                    if (!gear[w].HasFlagAt(markFlag, (BitOffset)race) && points > bestPoints)
                                                    {
                                                        bestPoints = points;
                                                        bestWeek = w;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (bestWeek != -1)
                                    {
                                        if (bestPoints == 0)
                                        {
                                            break;
                                        }
                                        gear[bestWeek].Set(markFlag, (BitOffset)race);
                                        rank.TotalPoint += (ushort)bestPoints;
                                        rank.TotalBonus += (ushort)bestPoints;
                                    }
                                }
                                // rank.Pos becomes the temporary row, and SetSeedCell writes the
                                // player id into that row of all eight rank tables.
                                if (phase != TournamentScheduler.RankPhase.Shown)
                                {
                                    rank.Delta = rank.Pos;
                                }
                                rank.Pos = (short)position;
                                this.SetSeedCell(tour, position, kind, race, playerId);
                                position++;
                            }
                        }
                        // Rows past the included players are set to -1 in every table.
                        for (int n = position; n < this.ActiveCount; n++)
                        {
                            this.SetSeedCell(tour, n, kind, race, -1);
                        }
                        this.SortSeeds(tour, kind, race, null);
                        int seatCount = this.GetSeatCount(tour);
                        // After sorting, each of the first seatCount rows gets its position and
                        // Order. Ties share the previous Pos only when TotalPoint, TotalBonus and
                        // Group3 match, and in race 1 only above zero points, so scoreless players
                        // in the to-date table keep distinct positions.
                        for (int n = 0; n < seatCount; n++)
                        {
                            int rankedId = (int)this.RankTables[0][n].Counts[(int)tour][kind][race];
                            CAssert.Check((long)(uint)rankedId < (long)this.PlayerCount3, "");
                            Competitor ranked = this.GetPlayer(rankedId);
                            TournamentScheduler.RankEntry entry = ranked.Compet[kind].Rank[(int)tour][race];
                            entry.Pos = (short)n;
                            entry.Order = (short)n;
                            if (n != 0)
                            {
                                TournamentScheduler.RankEntry previous = this.GetPlayer((int)this.RankTables[0][n - 1].Counts[(int)tour][kind][race]).Compet[kind].Rank[(int)tour][race];
                                if ((int)entry.TotalPoint == (int)previous.TotalPoint && (int)entry.TotalBonus == (int)previous.TotalBonus && (int)entry.Group3 == (int)previous.Group3 && (race != 1 || entry.TotalPoint > 0))
                                {
                                    entry.Pos = previous.Pos;
                                }
                            }
                            if (phase != TournamentScheduler.RankPhase.Shown)
                            {
                                // Delta holds the earlier position and becomes a position delta. In
                                // the Unknown phase it is reset to zero.
                                if (phase == TournamentScheduler.RankPhase.Unknown)
                                {
                                    entry.Delta = 0;
                                }
                                else if (entry.Delta == -1)
                                {
                                    entry.Delta = 0;
                                }
                                else
                                {
                                    entry.Delta -= entry.Pos;
                                }
                            }
                            CPlayerBnk rankedBank = this.GetPlayerBank((int)ranked.TourNum);
                            for (int m = 0; m < (int)(ranked.Compet[kind].IsJunior ? 2 : 1); m++)
                            {
                                MatchState state = rankedBank.Gear[kind][m];
                                // In race 1 a player with no points shows no position on their
                                // weekly states.
                                if (race == 1 && entry.TotalPoint == 0)
                                {
                                    state.Pos[(int)tour][race] = -1;
                                }
                                else
                                {
                                    state.Pos[(int)tour][race] = entry.Pos;
                                }
                            }
                            // The 52-week table of tour index 0 also updates the player's best
                            // position for this kind, where -1 means none yet. Example: BestRank 8
                            // and a new Pos of 5 give 5.
                            if (race == 0 && tourIndex == 0)
                            {
                                if (ranked.BestRank[kind] != -1)
                                {
                                    ranked.BestRank[kind] = (short)Mathf.Min((int)ranked.BestRank[kind], (int)entry.Pos);
                                }
                                else
                                {
                                    ranked.BestRank[kind] = entry.Pos;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sorts one column of rank table 0 through the BankOrder buffer. The doubles to-date column is
    /// counted up to its first -1, which needs the rows packed as BuildPairings leaves them. Other
    /// columns use GetSeatCount rows. Tour, kind and race are put in static fields before
    /// Array.Sort and stay there afterward.
    /// </summary>
    internal void SortSeeds(TourLevel tour, int kind, int race, IComparer comparer = null)
    {
        int count;
        if (kind == 1 && race == 1)
        {
            int i;
            for (i = 0; i < 200; i++)
            {
                int slot = this.RankTables[0][i].Counts[(int)tour][1][1];
                if (slot == -1)
                {
                    break;
                }
                CAssert.Check(this.Pairings[(int)tour][slot].FirstPlayer != -1, "");
            }
            count = i;
        }
        else
        {
            count = this.GetSeatCount(tour);
        }
        for (int j = 0; j < count; j++)
        {
            this.BankOrder[j] = this.RankTables[0][j].Counts[(int)tour][kind][race];
        }
        TournamentScheduler.DefaultDivision = tour;
        TournamentScheduler.CachedDivisionCount = kind;
        TournamentScheduler.CachedRoundCount = race;
        // A null comparer falls back to defaultComparer. Only table 0 is reordered, so the other
        // seven tables keep the order SetSeedCell wrote.
        Array.Sort(this.BankOrder, 0, count, comparer ?? TournamentScheduler.defaultComparer);
        for (int k = 0; k < count; k++)
        {
            this.RankTables[0][k].Counts[(int)tour][kind][race] = this.BankOrder[k];
        }
    }

    /// <summary>
    /// Writes one cell in all eight rank tables, whereas SortSeeds and BuildPairings change table 0
    /// only.
    /// </summary>
    internal void SetSeedCell(TourLevel tour, int row, int kind, int race, int value)
    {
        for (int i = 0; i < 8; i++)
        {
            this.RankTables[i][row].Counts[(int)tour][kind][race] = value;
        }
    }

    /// <summary>
    /// Builds a one-line state text. It holds the calendar year, week and day, then the tournament
    /// last set by SetCurrentEntry as VictoryCupId or -1, its index and the object. It ends with
    /// one of two tour labels chosen by IsActive.
    /// </summary>
    internal string DescribeState()
    {
        return string.Format(" ; Year = {0}; Week = {1} ; DayOfWeek = {2} ; LastTrnBnk = Ini.{3}/{4}-{5}/{6} (may not be the crashing one)", new object[]
        {
            this.Calendar.ShownYear,
            this.Calendar.Week,
            this.Calendar.DayOfWeek,
            (this.currentBank != null) ? this.currentBank.VictoryCupId : -1,
            this.LastRankIndex,
            this.currentBank,
            this.IsActive ? "WTA" : "ATP"
        });
    }

    /// <summary>
    /// Records the tournament at index as the current one for DescribeState to report, and returns
    /// it.
    /// </summary>
    internal TournamentScheduler.TournamentInfo SetCurrentEntry(int index)
    {
        this.LastRankIndex = index;
        this.currentBank = this.Tournaments[index];
        return this.currentBank;
    }

    /// <summary>
    /// For a promoted player, finds the first of 16 agendas with this TourNum and moves each of the
    /// 42 skills toward it, by Index over 52. Example: Index 13 gives weight 0.25, so 60 with an
    /// agenda value of 80 becomes 65. With no match, nothing changes.
    /// </summary>
    internal void ApplySkillBlend(int playerId)
    {
        if (!this.GetPlayer(playerId).Promoted)
        {
            return;
        }
        for (int i = 0; i < 16; i++)
        {
            if (this.Agendas[i].TourNum == playerId)
            {
                float weight = (float)this.Agendas[i].Index / 52f;
                CPlayerBnk bank = this.GetPlayerBank(playerId);
                for (int j = 0; j < 42; j++)
                {
                    bank.Skill[j] = bank.Skill[j] * (1f - weight) + this.Agendas[i].Skill[j] * weight;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Counts players whose bank Country matches, over all PlayerCount3 ids or only the active
    /// list, with the option of leaving out human seats.
    /// </summary>
    internal int CountCountryPlayers(int country, bool includeHumans, bool activeOnly = false)
    {
        int count = 0;
        int total = activeOnly ? this.ActiveCount : this.PlayerCount3;
        for (int i = 0; i < total; i++)
        {
            int playerId = activeOnly ? ((int)this.ActiveIndices[i]) : i;
            if (includeHumans || !this.IsHumanSeat(playerId))
            {
                CPlayerBnk bank = this.GetPlayerBank(playerId);
                if ((int)bank.Country == country)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Reconciles a player's entries for weeks 1 to 52; entry 0 is not touched, so the arrays need
    /// 53 entries. A human partner's doubles flag is copied, and when that flag is set and the
    /// partner is entered, so is the partner's tournament. A changed tournament drops the player's
    /// singles entry. Without a partner the doubles flag is cleared.
    /// </summary>
    internal void MergeEntryFlags(int playerId, int partnerId = -1)
    {
        Competitor player = this.GetPlayer(playerId);
        CoachState.PlayerState.TournamentEntry[] entries = this.GetZoneCell(player).Tournaments;
        CoachState.PlayerState.TournamentEntry[] partnerEntries = null;
        if (partnerId != -1)
        {
            Competitor partner = this.GetPlayer(partnerId);
            CAssert.Check(this.IsHumanSeat(partnerId), "");
            partnerEntries = this.Teams[(int)partner.Reserved].PlayerStates[(int)partner.Morale].Tournaments;
        }
        for (int i = 1; i <= 52; i++)
        {
            // Without a partner, a week with no tournament is left as it is. Any week left with
            // neither singles nor doubles is cleared to -1.
            if (entries[i].Tournament != -1 || partnerEntries != null)
            {
                if (partnerEntries != null)
                {
                    entries[i].Double = partnerEntries[i].Double;
                    if (partnerEntries[i].Tournament != -1 && entries[i].Double)
                    {
                        if (entries[i].Tournament != partnerEntries[i].Tournament)
                        {
                            entries[i].Single = false;
                        }
                        entries[i].Tournament = partnerEntries[i].Tournament;
                    }
                }
                else
                {
                    entries[i].Double = false;
                }
                if (!entries[i].Single && !entries[i].Double)
                {
                    entries[i].Tournament = -1;
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 for no rest. A retired non-human gets 0, and a human with a skipped minor injury
    /// marked Withdrawn gets 1. Otherwise the rest comes from fatigue. Example: MaxFatigue 10 and
    /// CurrentFatigue 4 give ceil(10) - floor(6) = 4 with fullRest, and ceil(3.33) - 6 = -2 without
    /// it.
    /// </summary>
    internal int GetInjuryRest(int playerId, bool skipMinor = true, bool fullRest = true)
    {
        Competitor player = this.GetPlayer(playerId);
        if (!player.Human)
        {
            if (!player.Retired)
            {
                return -1;
            }
            return 0;
        }
        else
        {
            CoachState.PlayerState state = this.GetZoneCell(player);
            if (!state.IsInjured() || (skipMinor && state.InjuryGravity == global::InjuryLevel.Minor))
            {
                if (state.IsInjured() && state.Forfeit == ForfeitKind.Withdrawn)
                {
                    return 1;
                }
                return -1;
            }
            else
            {
                float share = fullRest ? 1f : 0.333f;
                // The division by 1 changes nothing. The result can be zero or negative when
                // little of the fatigue is used up.
                return Mathf.CeilToInt(state.MaxFatigue * share / 1f) - Mathf.FloorToInt((state.MaxFatigue - state.CurrentFatigue) / 1f);
            }
        }
    }

    /// <summary>
    /// With generate set, draws fresh skills from the baseline of the player's style, or of Neutral
    /// when DefaultSingleDouble is above 0.25. Without it, the existing skills are rescaled. Both
    /// paths end in ResetPlayerSkills.
    /// </summary>
    internal void ApplyStyleSkills(CPlayerBnk bank, bool generate)
    {
        if (generate)
        {
            bool neutralStyle = bank.DefaultSingleDouble > 0.25f;
            int style = (int)(neutralStyle ? PlayStyle.Neutral : bank.Style);
            for (int i = 0; i < 42; i++)
            {
                // SkillBaselines holds a base in row 0 and a spread in row 1, per style and skill.
                // A zero spread fixes the skill at the base. Other skills use RandomSpread, with 3
                // and 1 times the spread for trainable skills and 1.5 and 0.5 for the rest.
                int spread = TournamentScheduler.SkillBaselines[style, 1, i];
                if (spread == 0)
                {
                    bank.Skill[i] = (float)TournamentScheduler.SkillBaselines[style, 0, i];
                }
                else if (i == 18)
                {
                    // Skill 18 gets a whole offset scaled from RandomFloat. Example: spread 10 and
                    // RandomFloat 0.8 give round(0.6 * 10) = 6 added to the base, clamped to
                    // 0..100.
                    spread = Mathf.RoundToInt((RandomFloat() * 2f - 1f) * (float)spread);
                    bank.Skill[i] = Mathf.Clamp((float)(TournamentScheduler.SkillBaselines[style, 0, i] + spread), 0f, 100f);
                }
                else if (!CPlayerBnk.TrainableSkills[i])
                {
                    bank.Skill[i] = Mathf.Clamp(Mathf.Round(ConfigStore.RandomSpread((float)TournamentScheduler.SkillBaselines[style, 0, i], (float)spread * 1.5f, (float)spread * 0.5f)), 0f, 100f);
                }
                else
                {
                    bank.Skill[i] = Mathf.Clamp(Mathf.Round(ConfigStore.RandomSpread((float)TournamentScheduler.SkillBaselines[style, 0, i], (float)spread * 3f, (float)spread)), 0f, 100f);
                }
            }
            // An unset Talent[30] becomes 1 when RandomFloat is below 0.9, and -1 otherwise.
            if (bank.Talent[30] == 0f)
            {
                bank.Talent[30] = ((RandomFloat() < 0.9f) ? 1f : -1f);
            }
            // A neutral-style player whose style is not Attacker, Counter or Baseline is given
            // Baseline.
            if (neutralStyle && bank.Style != PlayStyle.Attacker && bank.Style != PlayStyle.Counter && bank.Style != PlayStyle.Baseline)
            {
                bank.Style = PlayStyle.Baseline;
            }
        }
        else
        {
            // Rescales the skills with a nonzero spread in the style-0 baseline, leaving out skill
            // 18. scale brings their average to 45 before jitter, and a tenth of the highest is
            // taken off each. Example: 20 skills summing 1200 give scale 0.75, and a highest of 80
            // takes off 8.
            int total = 0;
            float highest = 0f;
            int counted = 0;
            for (int i = 0; i < 42; i++)
            {
                if (TournamentScheduler.SkillBaselines[0, 1, i] != 0 && i != 18)
                {
                    total += (int)bank.Skill[i];
                    counted++;
                    highest = Mathf.Max(highest, bank.Skill[i]);
                }
            }
            float scale = 45f * (float)counted / (float)total;
            highest *= 0.1f;
            int index = 0;
            while (index < 42)
            {
                if (TournamentScheduler.SkillBaselines[0, 1, index] != 0 && index != 18)
                {
                    // Each such skill is jittered by RandomSigned() times 10%, lowered, and
                    // clamped to 0..100. Then it is multiplied by scale and truncated to a whole
                    // number.
                    bank.Skill[index] = Mathf.Clamp(bank.Skill[index] * (1f + ConfigStore.RandomSigned() * 0.1f) - highest, 0f, 100f);
                    bank.Skill[index] = (float)((int)(bank.Skill[index] * scale));
                }
                else if (index == 18)
                {
                    // Skill 18 is only jittered, truncated and clamped, with no lowering or
                    // rescaling.
                    bank.Skill[index] = Mathf.Clamp((float)((int)((float)bank.Skill[index] * (1f + ConfigStore.RandomSigned() * 0.1f))), 0f, 100f);
                }
                index++;
            }
        }
        ResetPlayerSkills(bank, true, -1f);
    }
}
