/*
 * Advances the tournament circuit by one week for both competition types, where type 1 is the one
 * whose entrants carry partners. ProcessWeek first clears the per-week entry buffers and confirms
 * each player's partner, then moves the pending fixtures in AltSlots into the live brackets in
 * Brackets2 and rebuilds AltSlots from the tournaments of the next two weeks. Human and computer
 * players are then entered into those pending draws, remaining gaps are filled from the far end of
 * the ranking table, and live first-round draws are handed to FillDraw. ArchiveRanks records each
 * player's entry this week as a tournament number, offset by QualifOffset for a qualifying or late
 * entry, while RankCounts[type][0] counts entrants per Brackets2 slot and RankCounts[type][1] per
 * AltSlots slot; each phase reads what earlier phases wrote, so their order matters.
 */
using UnityEngine;

internal partial class TournamentScheduler {
  /// <summary>
  /// Always returns true. The week argument only drives the rollover of the following weeks and the
  /// per-week offsets below, while the holiday test and the last-junior-year test read
  /// Calendar.Week instead.
  /// </summary>
  internal bool ProcessWeek(int week) {
    int i;
    int slot;
    int j;
    int type;
    int freePlayers;
    // Weeks wrap from 52 back to 1, not to 0: week 52 gives nextWeek 1 and weekAfter 2, and week
    // 51 gives nextWeek 52 and weekAfter 1.
    int nextWeek = week == 52 ? 1 : week + 1;
    int weekAfter = nextWeek == 52 ? 1 : nextWeek + 1;
    // viewTypeRank stays Unknown and viewTour stays Any unless the CpuMatch View option is on;
    // together with ViewQualif and ViewCompet they pick which freshly started draws are passed to
    // SetUnresolvedScores during promotion.
    TypeRankKind viewTypeRank = TypeRankKind.Unknown;
    TourLevel viewTour = TourLevel.Any;
    bool viewQualif = ConfigStore.Config.GetBool("CpuMatch", "ViewQualif", false);
    int viewCompet = ConfigStore.Config.GetInt("CpuMatch", "ViewCompet", 2, true);
    if (ConfigStore.Config.GetBool("CpuMatch", "View", false)) {
      viewTypeRank = (TypeRankKind) ConfigStore.Config.GetInt("CpuMatch", "ViewTypeRank", 0, true);
      // A stored rank type of 10 or more is out of range and is replaced by Unknown.
      if ((sbyte) viewTypeRank >= 10) {
        viewTypeRank = TypeRankKind.Unknown;
      }
      // The stored tour filter is clamped to the range -1 to 1 before the cast, so any config
      // value maps onto one of three TourLevel values.
      viewTour = (TourLevel) Mathf.Clamp(ConfigStore.Config.GetInt("CpuMatch", "ViewTour", 0, true), -1, 1);
    }
    // ArchiveRanks holds -1 for every player until that player is entered this week. RankCounts
    // starts at -1 for every slot and is overwritten as slots are set up, and the counters passed
    // to TryAssignWildcard in RankCountsB start at zero.
    ArrayUtil.Fill<int>(ArchiveRanks[0], -1, -1);
    ArrayUtil.Fill<int>(ArchiveRanks[1], -1, -1);
    ArrayUtil.FillAll<int>(RankCounts, -1);
    ArrayUtil.ClearAll<int>(RankCountsB);
    // Weeks 50 and 51 count as the holiday period, during which players flagged LastYear are not
    // entered anywhere.
    Calendar.IsHoliday = Calendar.Week < 52 && Calendar.Week >= 50;
    for (i = 0; i < ActiveCount; i++) {
      int playerIndex = ActiveIndices[i];
      CAssert.Check(playerIndex != -1, "");
      Competitor player = GetPlayer(playerIndex);
      // Unless a round is still pending, the partner planned in Partner[1] becomes the current
      // Partner[0]; the assert expects that partner to point back and be active, and an inactive
      // partner is unlinked on both of this player's slots.
      if (!IsRoundPending(player)) {
        player.Partner[0] = player.Partner[1];
        j = player.Partner[0];
        player.Compet[0].IsVeteran = player.Compet[1].IsVeteran = false;
        CAssert.Check(j == -1 || GetPlayer(j).Partner[1] == playerIndex && GetPlayer(j).Active, "");
        // Both entries are cleared so the partner-promotion pass later in this method cannot
        // restore a link to an inactive player.
        if (j != -1 && !GetPlayer(j).Active) {
          player.Partner[0] = player.Partner[1] = -1;
        }
      }
      // A player with booked training hours who can no longer compete this week has those hours
      // applied on Court7.
      if (player.NbTrainingHour != 0 && !CanStillCompete(player, false)) {
        ApplyTrainingAction(playerIndex, CourtNumber.Court7, player.NbTrainingHour);
      }
      if (player.Human) {
        CoachState.PlayerState state = GetZoneCell(player);
        state.PartnerChanged = false;
        state.Retired = false;
        // For humans the per-week flags are reset, and a type with no StartRound is never left
        // marked active.
        for (type = 0; type < 2; type++) {
          if (player.Compet[type].StartRound == -1) {
            CAssert.Check(!player.Compet[type].IsActive, "");
            player.Compet[type].IsActive = false;
          }
        }
      } else if (player.Rating == -1 && player.Fatigue != -1 && player.Energy != 0f) {
        // A computer player with no current tournament (Rating -1) moves Fatigue one step toward
        // the sign of Energy, kept within 37 to 41, and Energy is used up: Fatigue 41 with
        // positive Energy stays 41, with negative Energy it becomes 40.
        player.Fatigue += (sbyte) (player.Energy < 0f ? -1 : 1);
        player.Fatigue = (sbyte) Mathf.Clamp(player.Fatigue, 37, 41);
        player.Energy = 0f;
      }
    }
    // Phase 1 for this type: free finished live brackets, then promote every pending fixture from
    // AltSlots into Brackets2.
    for (type = 0; type < 2; type++) {
      for (slot = 0; slot < MaxSlots; slot++) {
        Fixture fixture = Brackets2[slot][type];
        if (fixture.BnkNum != -1) {
          TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
          CategoryInfo category = Categories[(int) info.Category];
          // A live fixture whose Round has counted down to 0 gives up its slot, except a
          // qualifying fixture outside a Tie category, which stays so the promoted main draw can
          // read its qualifiers.
          if (fixture.Round == 0) {
            if (!fixture.Qualif || category.LevelInfo == CategoryKind.Tie) {
              fixture.BnkNum = -1;
            }
          }
        }
      }
      for (slot = 0; slot < MaxSlots; slot++) {
        Fixture pending = AltSlots[slot][type];
        if (pending.BnkNum != -1) {
          int target = -1;
          // The target is the first free Brackets2 slot, or this tournament's own qualifying slot
          // if that comes first; with SeedIndex 3 and slot 1 free, slot 1 is chosen and the
          // qualifying fixture at 3 is released after its qualifiers are copied.
          for (j = 0; j < MaxSlots; j++) {
            if (Brackets2[j][type].BnkNum == -1 || j == pending.SeedIndex) {
              target = j;
              break;
            }
          }
          CAssert.Check(target != -1, "");
          Fixture fixture = Brackets2[target][type];
          TournamentInfo info = SetCurrentEntry(pending.BnkNum);
          CategoryInfo category = Categories[(int) info.Category];
          fixture.BnkNum = pending.BnkNum;
          // For a main draw, SetPoints[type] points the tournament at its live slot, and the
          // second entry is cleared because the qualifying slot no longer applies.
          if (!pending.Qualif) {
            info.SetPoints[type][0] = (short) target;
            info.SetPoints[type][1] = -1;
          }
          int seeded;
          // seeded is the number of direct entrants copied from the pending fixture: none for a
          // qualifying fixture, SeedRanks for a main draw. RankCounts for the target starts there
          // and grows as qualifiers are appended.
          if (pending.Qualif) {
            RankCounts[type][0][target] = seeded = 0;
          } else {
            RankCounts[type][0][target] = seeded = info.SeedRanks[type];
          }
          // A free target slot may still hold matches from an earlier tournament, so they are
          // wiped; when the qualifying slot itself is reused, its matches are kept until the
          // qualifiers have been read out of them.
          if (pending.SeedIndex != target) {
            Match2[] matches = fixture.Match;
            for (int m = 0; m < matches.Length; m++) {
              matches[m].Clear();
            }
          }
          if (pending.SeedIndex != -1) {
            Fixture qualifFixture = Brackets2[pending.SeedIndex][type];
            CAssert.Check(pending.SeedIndex >= slot, "");
            CAssert.Check(qualifFixture.Qualif, "");
            CAssert.Check(!pending.Qualif, "");
            CAssert.Check(qualifFixture.BnkNum == pending.BnkNum, "");
            // Qualifiers are read from the qualifying fixture starting at position 2 ×
            // Rounds[category qualifying round count] and appended after the direct entrants; a
            // GetQualifDrawCount result of -1 falls back to NbMatch. With seeded 24 and 8
            // qualifiers, positions 24 to 31 receive them and the count becomes 32.
            int qualifiers = GetQualifDrawCount(info, type);
            if (qualifiers == -1) {
              qualifiers = qualifFixture.NbMatch;
            }
            for (j = 0; j < qualifiers; j++) {
              i = j + qualifFixture.Rounds[category.Qualif[type].NbRound] * 2;
              i = qualifFixture.GetPlayer(i);
              fixture.SetPlayer(j + RankCounts[type][0][target], i);
              // Negative values are empty positions; each real qualifier is flagged active in this
              // type.
              if (i >= 0) {
                GetPlayer(i).Compet[type].IsActive = true;
              }
            }
            RankCounts[type][0][target] += qualifiers;
            // When main draw and qualifying share one slot, matches past the filled pairs are
            // cleared up to index 127; with 31 entrants, matches 16 onward are cleared, then
            // position 31 and the winner of match 15 are reset because 31 is odd.
            if (pending.SeedIndex == target) {
              int total = RankCounts[type][0][target];
              for (i = total + 1 >> 1; i < 128; i++) {
                fixture.Match[i].Clear();
              }
              if ((total & 1) != 0) {
                fixture.SetPlayer(total, -1);
                fixture.Match[total >> 1].Winner = -1;
              }
            } else {
              // A separate qualifying slot is released once its qualifiers have been copied.
              qualifFixture.BnkNum = -1;
            }
          }
          // Direct entrants are copied pairwise from the pending matches, and an odd seeded count
          // copies its last single player on its own; seeded 5 copies matches 0 and 1, then
          // position 4.
          for (i = 0; i < seeded >> 1; i++) {
            fixture.Match[i].CopyFrom(pending.Match[i]);
          }
          if ((seeded & 1) != 0) {
            fixture.SetPlayer(seeded - 1, pending.GetPlayer(seeded - 1));
          }
          // An odd total leaves the position after the last entrant explicitly empty, so no stale
          // player is paired with it.
          if ((RankCounts[type][0][target] & 1) != 0) {
            fixture.SetPlayer(RankCounts[type][0][target], -1);
          }
          ArrayUtil.Fill<short>(fixture.Partner, -1, -1);
          fixture.Qualif = pending.Qualif;
          fixture.Phase = -1;
          fixture.Points3 = pending.Points3;
          fixture.Stage = pending.Stage;
          // Tie categories build their bracket through MakeDavisCup, and for type 1
          // ApplyMatchResults runs if the fixture is still assigned afterwards; other categories
          // copy the round layout from the pending fixture.
          if (category.LevelInfo == CategoryKind.Tie) {
            MakeDavisCup(target, type);
            if (type == 1 && fixture.BnkNum != -1) {
              ApplyMatchResults(slot);
            }
          } else {
            fixture.Round = pending.Round;
            fixture.NbRound = pending.NbRound;
            fixture.NbMatch = pending.NbMatch;
            fixture.Draw = pending.Draw;
            ArrayUtil.Copy<short>(fixture.Rounds, pending.Rounds, 0);
            ArrayUtil.Copy<short>(fixture.Ground, pending.Ground, 0);
            ArrayUtil.Copy<short>(fixture.Stadium, pending.Stadium, 0);
            ArrayUtil.Copy<sbyte>(fixture.Seed, pending.Seed, 0);
            // In Retired3 type-1 draws, each direct entrant is linked to the partner stored at its
            // position in the pending fixture.
            if (category.LevelInfo == CategoryKind.Retired3 && type == 1) {
              for (i = 0; i < seeded; i++) {
                int entrant = fixture.GetPlayer(i);
                if (entrant >= 0) {
                  LinkPartners(entrant, pending.Partner[i], 0, false, false);
                }
              }
            }
          }
          // Compaction pass: every entrant, and for type 1 also its current partner, is checked,
          // and kept entrants move down to position kept together with their seed, so dropped ones
          // leave no gaps. If positions 0 to 3 hold A, B, C, D and B fails, A, C, D end at 0 to 2
          // and kept is 3.
          int kept = 0;
          for (i = 0; i < RankCounts[type][0][target]; i++) {
            int entrant = fixture.GetPlayer(i);
            if (entrant >= 0) {
              bool valid = true;
              for (j = 0; j <= type; j++) {
                if (j == 1) {
                  CAssert.Check(GetPlayer(entrant).Partner[0] != -1 && GetPlayer(GetPlayer(entrant).Partner[0]).Partner[0] == entrant, "");
                  entrant = GetPlayer(entrant).Partner[0];
                  if (entrant == -1) {
                    break;
                  }
                  CAssert.Check(GetPlayer(entrant).Partner[0] != -1 && GetPlayer(GetPlayer(entrant).Partner[0]).Partner[0] == entrant, "");
                }
                Competitor competitor = GetPlayer(entrant);
                // An entrant rated for another tournament, or a type-1 entrant with no partner, is
                // examined. A Rating whose tournament does not span this week is cleared and the
                // entrant stays valid: for a tournament in week 20 with DrawSeeds[0] 2, weeks 19
                // to 21 keep it and week 22 clears it.
                if (competitor.Rating != -1 && competitor.Rating != pending.BnkNum || type == 1 && competitor.Partner[0] == -1) {
                  TournamentInfo current = SetCurrentEntry(Mathf.Max(0, competitor.Rating));
                  if (competitor.Rating != -1) {
                    if (week < current.Week - 1 || week >= current.Week + current.DrawSeeds[0]) {
                      CAssert.Check(competitor.Rating == -1, "");
                      competitor.Rating = -1;
                      continue;
                    }
                  }
                  // Otherwise the entrant is dropped; a type-1 player without a partner and
                  // without a type-0 start also loses its Rating.
                  valid = false;
                  if (type != 1 || competitor.Partner[0] != -1) {
                    continue;
                  }
                  if (competitor.Compet[0].StartRound != -1) {
                    break;
                  }
                  competitor.Rating = -1;
                  break;
                }
                // A true result from CanTrainPlayer for this target slot also drops the entrant.
                if (CanTrainPlayer(target, type, competitor, -1)) {
                  valid = false;
                }
              }
              // For a kept type-1 entry both members are marked as starting in the target slot and
              // rated for its tournament.
              if (valid) {
                for (j = 0; j <= type; j++) {
                  if (j == 1) {
                    entrant = GetPlayer(entrant).Partner[0];
                  }
                  CAssert.Check(entrant != -1, "");
                  if (entrant == -1) {
                    break;
                  }
                  Competitor entered = GetPlayer(entrant);
                  entered.Compet[type].StartRound = (sbyte) target;
                  entered.Rating = pending.BnkNum;
                }
                fixture.SetPlayer(kept, entrant);
                fixture.Seed[kept] = fixture.Seed[i];
                kept++;
              }
            }
          }
          // Only draws just starting (Round equal to NbRound) whose TypeRank, as a signed byte, is
          // not above viewTypeRank and which pass the tour, qualifying and type filters reach
          // SetUnresolvedScores.
          if (fixture.Round == fixture.NbRound && (sbyte) category.TypeRank <= (sbyte) viewTypeRank) {
            if (viewTour == TourLevel.Any || category.Tour == viewTour) {
              if (viewQualif || !fixture.Qualif) {
                if (viewCompet == 2 || type == viewCompet) {
                  SetUnresolvedScores(ListKind.Positive, fixture);
                }
              }
            }
          }
          // The counter now holds the compacted size; ordinary categories have every position from
          // there to 2 × NbMatch emptied and unseeded, while Tie, Retired3 and Walkover keep their
          // layout.
          RankCounts[type][0][target] = kept;
          if (category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Retired3 && category.LevelInfo != CategoryKind.Walkover) {
            for (i = kept; i < fixture.NbMatch * 2; i++) {
              fixture.SetPlayer(i, -1);
              fixture.Seed[i] = -1;
            }
          }
        }
      }
      // When processing week 52, the two weeks collected next belong to the following calendar
      // year.
      int year = Calendar.StartOffset + Calendar.StartYear;
      if (week == 52) {
        year++;
      }
      // WeekTournaments receives the tournaments of nextWeek and weekAfter, ended by -1; SetPoints
      // of every tournament is cleared first, so only the slots rebuilt below are mapped.
      CollectWeekTournaments(WeekTournaments, year, type, nextWeek, weekAfter, TourLevel.Any, -1, -1, -1);
      for (slot = 0; slot < TournamentCount; slot++) {
        Tournaments[slot].SetPoints[type][0] = Tournaments[slot].SetPoints[type][1] = -1;
      }
      // Phase 2: each collected tournament gets a fresh pending fixture in AltSlots at the same
      // index, and the loop stops at the -1 terminator.
      for (slot = 0; slot < MaxSlots; slot++) {
        if (WeekTournaments[slot] == -1) {
          break;
        }
        TournamentInfo info = SetCurrentEntry(WeekTournaments[slot]);
        Fixture fixture = AltSlots[slot][type];
        CategoryInfo category = Categories[(int) info.Category];
        fixture.Reset();
        fixture.BnkNum = (short) WeekTournaments[slot];
        fixture.SeedIndex = -1;
        fixture.Points3 = -1;
        fixture.Qualif = false;
        fixture.Year = (sbyte) Calendar.StartOffset;
        // Walkover tournaments always use a draw of 8, which also becomes their starting entry
        // count below.
        if (category.LevelInfo == CategoryKind.Walkover) {
          info.Draw[type] = 8;
        }
        // A tournament starting in weekAfter only plays its qualifying next week, so its pending
        // fixture is the qualifying draw: NbMatch is half the draw, and a RoundStage of -1 derives
        // Stage as Draw shifted right by NbRound - 1, so 32 with three rounds gives 32 >> 2 = 8.
        if (info.Week == weekAfter) {
          fixture.Qualif = true;
          fixture.Round = fixture.NbRound = category.Qualif[type].NbRound;
          fixture.Draw = (short) ComputeDrawSize(category.Qualif[type].Draw, category.Qualif[type].NbRound, type, info);
          fixture.NbMatch = (short) (fixture.Draw >> 1);
          if (category.Qualif[type].RoundStage == -1) {
            fixture.Stage = (sbyte) (fixture.Draw >> fixture.NbRound - 1);
          } else {
            fixture.Stage = category.Qualif[type].RoundStage;
          }
        } else if (category.LevelInfo == CategoryKind.Tie) {
          info.SeedRanks[type] = 0;
          if (slot != 0 && Categories[(int) Tournaments[WeekTournaments[slot - 1]].Category].LevelInfo == CategoryKind.Tie) {
            fixture.Qualif = true;
          }
        } else {
          // A main draw whose category has qualifying looks up that qualifying fixture in
          // Brackets2, where phase 1 has just promoted it, and stores its slot in SeedIndex; the
          // assert expects it to be found.
          if (category.Qualif[type].Draw != 0) {
            for (i = 0; i < MaxSlots; i++) {
              if (Brackets2[i][type].BnkNum == fixture.BnkNum) {
                fixture.SeedIndex = (sbyte) i;
                break;
              }
            }
            CAssert.Check(i < MaxSlots, "");
          }
          // Main draws count rounds down from NbRound and open with 2^(NbRound - 1) matches; a
          // negative DrawLimits shifts NbMatch to get Stage, so NbRound 6 gives 32 matches and
          // DrawLimits -3 gives 32 >> 2 = 8.
          fixture.NbRound = fixture.Round = info.NbRound[type];
          fixture.NbMatch = (short) (1 << fixture.NbRound - 1);
          fixture.Draw = info.Draw[type];
          fixture.Stage = (sbyte) (category.DrawLimits[type] < 0 ? fixture.NbMatch >> -category.DrawLimits[type] - 1 : category.DrawLimits[type]);
        }
        // Starting entry counts per pending slot: Walkover is full at its draw, Tie starts at
        // SeedRanks, every other category at 0, and Retired3 main draws receive their entrants
        // from DistributeBank.
        if (category.LevelInfo == CategoryKind.Walkover) {
          RankCounts[type][1][slot] = info.Draw[type];
        } else if (category.LevelInfo == CategoryKind.Retired3) {
          RankCounts[type][1][slot] = 0;
          if (!fixture.Qualif) {
            DistributeBank(slot, type, week);
          }
        } else if (category.LevelInfo == CategoryKind.Tie) {
          RankCounts[type][1][slot] = info.SeedRanks[type];
        } else {
          RankCounts[type][1][slot] = 0;
        }
        // SetPoints[type] stores the pending slot and, where present, the live qualifying slot for
        // this tournament.
        info.SetPoints[type][0] = (short) slot;
        info.SetPoints[type][1] = fixture.SeedIndex;
      }
      // Slots past the last collected tournament are marked unused.
      for (; slot < MaxSlots; slot++) {
        AltSlots[slot][type].BnkNum = -1;
      }
    }
    // In developer mode, the count of active players with no current tournament is logged halfway
    // through.
    if (GameSettings.m_pDevMode.IsEnabled()) {
      freePlayers = 0;
      for (i = 0; i < ActiveCount; i++) {
        j = ActiveIndices[i];
        CAssert.Check(j != -1, "");
        if (GetPlayer(j).Rating == -1) {
          freePlayers++;
        }
      }
      Debug.LogFormat("Week {0:D2}: mid-step => Free Players: {1,3:D}\n", week, freePlayers);
    }
    // Players not in a type-1 draw, or already out of it, switch to their planned partner only if
    // that partner has no type-0 start and is likewise free of type 1; both then point at each
    // other. With no planned partner, the current link is dropped.
    for (i = 0; i < PlayerCount2; i++) {
      Competitor competitor = GetPlayerAt(i, -1);
      if (competitor.Compet[1].StartRound == -1 || competitor.Compet[1].LostRound != -1) {
        if (competitor.Partner[0] != competitor.Partner[1]) {
          if (competitor.Partner[1] >= 0) {
            Competitor partner = GetPlayer(competitor.Partner[1]);
            CAssert.Check(partner.Partner[1] == competitor.TourNum, "");
            if (partner.Compet[0].StartRound == -1 && (partner.Compet[1].StartRound == -1 || partner.Compet[1].LostRound != -1)) {
              competitor.Partner[0] = competitor.Partner[1];
              partner.Partner[0] = partner.Partner[1] = competitor.TourNum;
            }
          } else {
            competitor.Partner[0] = competitor.Partner[1];
          }
        }
      }
    }
    // Estimates the minimum entry chance minTopPresence from next week's type-0 non-junior
    // tournaments: a Tie needs 8 players per match against the non-junior pool, and another main
    // draw with a positive best-player value counts direct and qualifying places of both types
    // against ActiveCount minus that value and 90% of JuniorCount.
    int needed = 0;
    int samples = 0;
    float available = 0f;
    type = 0;
    for (slot = 0; slot < MaxSlots; slot++) {
      Fixture fixture = AltSlots[slot][type];
      if (fixture.BnkNum != -1) {
        TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
        CategoryInfo category = Categories[(int) info.Category];
        if (category.Tour != TourLevel.Junior) {
          if (category.LevelInfo == CategoryKind.Tie) {
            needed += fixture.NbMatch * 8;
            available += ActiveCount - JuniorCount;
            samples++;
          } else {
            int best = info.GetBestPlayer();
            if (best > 0 && !fixture.Qualif) {
              needed += info.SeedRanks[0] + info.QualifDraw[0] + info.SeedRanks[1] + info.QualifDraw[1];
              available += ActiveCount - best - JuniorCount * 0.9f;
              samples++;
            }
          }
        }
      }
    }
    // available becomes the average pool per sampled tournament; needed 120 against an average of
    // 800 gives 0.05 + 0.15 = 0.2.
    available /= samples;
    float minTopPresence = 0.05f + needed / available;
    Debug.LogFormat("Need {0} players ; Available = {1:#.}/{2} ; MinTopPresence = {3}", needed, available, ActiveCount, minTopPresence);
    // Phase 3: players are walked through the ranking table per type and tour and offered entries
    // into the pending fixtures.
    for (type = 0; type < 2; type++) {
      for (int tourIndex = 0; tourIndex < 2; tourIndex++) {
        TourLevel tour = (TourLevel) tourIndex;
        // For type 0 after week 0, on the senior tour or any tour with 290 or more seats, the tail
        // of the ranking is visited from a weekly offset of week × 50. Senior with 400 seats and
        // 100 junior seats gives rotation 180 and rotateFrom 220; in week 2, i = 220 maps to 220 +
        // 100 % 180 = 320.
        int seatCount = GetSeatCount(tour);
        int rotation = seatCount / (tour == TourLevel.Senior ? 5 : 8);
        if (tour == TourLevel.Senior) {
          rotation += GetSeatCount(TourLevel.Junior);
        }
        int rotateFrom = seatCount - rotation;
        if (week == 0 || type != 0 || tour != TourLevel.Senior && seatCount < 290) {
          rotateFrom = 999999;
        }
        // Type 1 visits one ranking position fewer than type 0.
        int limit = seatCount - type;
        for (i = 0; i < limit; i++) {
          int rankPos = i;
          if (rankPos >= rotateFrom) {
            slot = rankPos - rotateFrom;
            rankPos = rotateFrom + (slot + week * 50) % rotation;
          }
          j = RankTables[0][rankPos].Counts[tourIndex][type][0];
          CPlayerBnk bank = GetPlayerBank(j);
          Competitor competitor = GetPlayer(j);
          // A human seat is entered from the coach's choice: GetTournamentForWeek names the
          // tournament wanted for that week, and only an ordinary main draw on the same tour is
          // taken, while Walkover, Tie and Retired3 end the search.
          if (IsHumanSeat(j)) {
            if (tour != TourLevel.Junior || bank.Junior) {
              CoachState.PlayerState state = GetZoneCell(competitor);
              EntryPhase doQualif = state.DoQualif;
              // Planned qualifying seeds are reset once a week on the type-0 pass; on the type-1
              // pass a human without a planned partner is skipped.
              if (type == 0) {
                state.Seed = -1;
                state.RoundIndex = -1;
              } else if (competitor.Partner[1] == -1) {
                continue;
              }
              if (ArchiveRanks[type][j] == -1) {
                for (slot = 0; slot < MaxSlots; slot++) {
                  Fixture fixture = AltSlots[slot][type];
                  if (fixture.BnkNum != -1 && !fixture.Qualif) {
                    TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
                    if (GetTournamentForWeek(competitor, info.Week, type) == fixture.BnkNum) {
                      CategoryInfo category = Categories[(int) info.Category];
                      if (category.Tour == tour) {
                        if (category.LevelInfo == CategoryKind.Walkover || category.LevelInfo == CategoryKind.Tie || category.LevelInfo == CategoryKind.Retired3) {
                          break;
                        }
                        // When direct entries are full (RankCounts[type][1] at SeedRanks), a
                        // partner change or a main-draw wildcard is tried first; without a
                        // qualifying fixture a Skill16 message opens, and DoQualif Never or a
                        // CanTrainPlayer refusal ends the search.
                        if (RankCounts[type][1][slot] >= info.SeedRanks[type]) {
                          if (type == 1 && CanTakePartner(tour, j, false, false) || TryAssignWildcard(bank, fixture, ref RankCountsB[type][0][slot], type, slot, false)) {
                            break;
                          }
                          if (fixture.SeedIndex == -1) {
                            OpenMenu(MessageKind.Skill16, -1, type, j, fixture.BnkNum, 0f, false);
                            break;
                          }
                          if (doQualif == EntryPhase.Never || CanTrainPlayer(fixture.SeedIndex, type, competitor, fixture.BnkNum)) {
                            break;
                          }
                          Fixture qualifDraw = Brackets2[fixture.SeedIndex][type];
                          // A full qualifying draw leaves a qualifying wildcard, only in
                          // categories without doubles, or PlanQualifiers; only a Legend result
                          // goes on to RecordSlot.
                          if (RankCounts[type][0][fixture.SeedIndex] >= qualifDraw.Draw) {
                            if (!category.HasDoubles && TryAssignWildcard(bank, qualifDraw, ref RankCountsB[type][1][fixture.SeedIndex], type, fixture.SeedIndex, true)) {
                              break;
                            }
                            BookResult result = PlanQualifiers(j, type, fixture.SeedIndex, false, false);
                            if (result != BookResult.Legend) {
                              break;
                            }
                          } else {
                            // With room left, an Ask setting opens the Skill7 prompt, and a false
                            // WT_Intern EnterQualif answer passes -(BnkNum + 1) to
                            // ApplyTournamentChoice instead of entering, so tournament 12 is
                            // passed as -13.
                            if (doQualif == EntryPhase.Ask) {
                              OpenMenu(MessageKind.Skill7, fixture.SeedIndex, type, j, 0f, 0f, false);
                              if (!ConfigStore.Config.GetBool("WT_Intern", "EnterQualif", true)) {
                                ApplyTournamentChoice(competitor.Morale, type, info.Week, -(fixture.BnkNum + 1), 0, TourLevel.Any, -1, -1);
                                break;
                              }
                            }
                            // The human is appended to the qualifying draw and tagged BnkNum +
                            // QualifOffset; the code elsewhere maps such tags back with %
                            // QualifOffset.
                            qualifDraw.SetPlayer(RankCounts[type][0][fixture.SeedIndex], j);
                            RankCounts[type][0][fixture.SeedIndex]++;
                            ArchiveRanks[type][j] = fixture.BnkNum + QualifOffset;
                          }
                          RecordSlot(competitor, type, fixture.SeedIndex);
                          break;
                        }
                        // Direct entry: the tournament number is written to ArchiveRanks for the
                        // human and any planned partner, and the pair takes the next pending
                        // position, after which the counter grows.
                        if (type == 1 && CanTakePartner(tour, j, true, false) || CanTrainPlayer(slot + MaxSlots, type, competitor, fixture.BnkNum)) {
                          break;
                        }
                        ArchiveRanks[type][j] = fixture.BnkNum;
                        if (type == 1 && competitor.Partner[1] != -1) {
                          ArchiveRanks[1][competitor.Partner[1]] = fixture.BnkNum;
                          int ownOrder = competitor.Compet[1].Rank[(int) category.Tour][0].Order;
                          short partnerOrder = GetPlayer(competitor.Partner[1]).Compet[1].Rank[(int) category.Tour][0].Order;
                          // The pair is entered under the partner with the lower ranking order. The
                          // assert expects that to be the human.
                          CAssert.Check(partnerOrder > ownOrder, "");
                          if (partnerOrder < ownOrder) {
                            j = competitor.Partner[1];
                          }
                        }
                        AddToDraw(fixture, RankCounts[type][1][slot], j, type);
                        RankCounts[type][1][slot]++;
                        break;
                      }
                    }
                  }
                }
              }
            }
          } else {
            // Computer players are considered when their junior status matches the tour, or when
            // partnered with a human on type 1; juniors in their last junior year sit out from
            // week 52, and those whose Group3 reaches GetRankBand are skipped.
            bool partnerHuman = type == 1 && IsHumanSeat(competitor.Partner[1]);
            if (!(tour == TourLevel.Junior ^ bank.Junior) || partnerHuman) {
              if (tour == TourLevel.Junior) {
                if (bank.IsLastJuniorYear && Calendar.Week >= 52) {
                  continue;
                }
                byte group = competitor.Compet[type].Rank[(int) tour][0].Group3;
                int band = GetRankBand(bank);
                if (group >= band) {
                  continue;
                }
              }
              bool forced = false;
              int bestSlot = -1;
              EntryPhase partnerDoQualif = EntryPhase.Never;
              // Entry needs: not a LastYear player in the holidays, no entry yet in this type, no
              // later round pending unless already entered in the other type, and a RandomFloat
              // roll not above ConditionLevel unless partnered with a human.
              if (!competitor.LastYear || !Calendar.IsHoliday) {
                if (ArchiveRanks[type][j] == -1) {
                  if (!HasLaterRound(j, week + 1) || type != 0 && ArchiveRanks[type ^ 1][j] != -1) {
                    if (!(RandomFloat() > bank.ConditionLevel) || type == 1 && IsHumanSeat(competitor.Partner[1])) {
                      // freeGear holds when no Gear entry of this type carries a seed; busy holds
                      // for GetRank above 29, otherwise for three or more seeded Gear entries.
                      bool freeGear = true;
                      for (slot = 0; slot < 5; slot++) {
                        if (bank.Gear[type][slot].Seed != -1) {
                          freeGear = false;
                          break;
                        }
                      }
                      bool busy;
                      if (competitor.GetRank(type, tour) > 29) {
                        busy = true;
                      } else {
                        int gearCount = 0;
                        for (slot = 0; slot < 5; slot++) {
                          if (bank.Gear[type][slot].Seed != -1) {
                            gearCount++;
                          }
                        }
                        busy = gearCount >= 3;
                      }
                      // The slot search starts at 0, or for type 0 at FindBestBankSlot's choice,
                      // after which only that slot is tried; a human partner's DoQualif setting is
                      // kept for the qualifying path.
                      slot = 0;
                      if (partnerHuman) {
                        Competitor partner = GetPlayer(competitor.Partner[1]);
                        partnerDoQualif = GetZoneCell(partner).DoQualif;
                      } else if (type == 0) {
                        if (IsHumanSeat(competitor.Partner[1]) && competitor.GetRank(type, tour) < 21) {
                          freeGear = true;
                        }
                        bestSlot = FindBestBankSlot(competitor, type, ref freeGear);
                        if (bestSlot != -1) {
                          slot = bestSlot;
                        }
                      }
                      // lowRanked parses as i >= 100 && (Rank >= 100 || ((singleDouble >=
                      // BaseScale2) XOR (type == 0))), so for type 0 a value below BaseScale2
                      // counts and for type 1 a value at or above it.
                      float singleDouble = bank.GetSingleDouble(-2);
                      bool lowRanked = i >= 100 && (bank.Rank >= 100 || singleDouble >= BaseScale2 ^ type == 0);
                      for (; slot < MaxSlots; slot++) {
                        Fixture fixture = AltSlots[slot][type];
                        // Once forced is set, or a best slot was chosen, the loop ends after that
                        // single slot.
                        if (forced || bestSlot != -1 && slot != bestSlot) {
                          break;
                        }
                        if (fixture.BnkNum != -1 && !fixture.Qualif) {
                          TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
                          CategoryInfo category = Categories[(int) info.Category];
                          if (category.LevelInfo != CategoryKind.Walkover && category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Retired3) {
                            // A player already entered in the other type may only pick that same
                            // tournament; % QualifOffset strips the qualifying tag before
                            // comparing.
                            if (ArchiveRanks[type ^ 1][j] == -1 || fixture.BnkNum == ArchiveRanks[type ^ 1][j] % QualifOffset) {
                              if (partnerHuman) {
                                if (category.Tour != tour) {
                                  continue;
                                }
                                Competitor partner = GetPlayer(competitor.Partner[1]);
                                if (GetTournamentForWeek(partner, info.Week, type) != fixture.BnkNum) {
                                  continue;
                                }
                              } else if (type == 0 && !CheckPartnerConflict(competitor, fixture.BnkNum, week)) {
                                continue;
                              }
                              if (!partnerHuman) {
                                // Filters for entries without a human partner: junior status must
                                // match the tour, PureJunior needs the Reserved flag, no scheduled
                                // conflict, a Pos of at least GetBestPlayer, a matching
                                // CountryPlayer, fewer than Tier type-0 entrants from the same
                                // country, and a matching zone.
                                if (category.Tour == TourLevel.Junior ^ bank.Junior || category.PureJunior && !competitor.HasFlag(Competitor.PlayerFlags.Reserved) || (HasScheduledConflict(competitor.TourNum, true, false) || competitor.Compet[type].Rank[(int) category.Tour][0].Pos < info.GetBestPlayer()) || info.CountryPlayer != -1 && info.CountryPlayer != bank.Country || info.Tier > 0 && type == 0 && CountCountryEntrants(fixture, bank.Country, type) >= info.Tier) {
                                  continue;
                                }
                                int zone = info.GetZone();
                                if (zone != -1 && zone != Countries[(int) bank.Country].Zone) {
                                  continue;
                                }
                                // In a ForcedRank category a player whose Pos is below SeedRanks
                                // is forced, which also ends the search after this slot.
                                if (category.ForcedRank && competitor.Compet[type].Rank[(int) category.Tour][0].Pos < info.SeedRanks[type]) {
                                  forced = true;
                                }
                              }
                              // presence is the entry chance compared with RandomFloat, starting
                              // at the larger of minTopPresence and TopPresence. (1 + p) × 0.5
                              // moves it halfway to 1, 0.4 becoming 0.7, and Lerp(p, 1, 0.75)
                              // three quarters of the way, 0.4 becoming 0.85.
                              float presence = Mathf.Max(minTopPresence, info.TopPresence);
                              if (info.TopTopRanking > 0 && bank.GetYearRank(Calendar.StartOffset + Calendar.StartYear, false, true) < info.TopTopRanking) {
                                presence = info.TopTopPresence;
                              }
                              // Type-0 players past DefaultEntryCount with Rank under 100, not
                              // busy and GetRank under 21 get presence 3, far above the usual
                              // range.
                              if (type == 0 && rankPos > DefaultEntryCount && bank.Rank < 100 && !busy && competitor.GetRank(type, tour) < 21) {
                                presence = 3f;
                              }
                              // Outside ForcedRank categories, players with i below CrcShift halve
                              // a presence of 0.5 or less, and busy players are scaled by 0.5
                              // within the first 40 positions or by BaseScale2 beyond.
                              if (!category.ForcedRank) {
                                if (i < CrcShift && presence <= 0.5f) {
                                  presence *= 0.5f;
                                }
                                if (busy) {
                                  presence *= i < 40 ? 0.5f : BaseScale2;
                                }
                              }
                              // Fatigue above 0.5 for a player with BestRank under 10 scales
                              // presence from 1 toward BaseScale2, reaching it at fatigue 1.5;
                              // otherwise free gear pulls it halfway to 1.
                              if (bank.FatigueLevel > 0.5f && !category.ForcedRank && bank.BestRank < 10) {
                                presence *= Mathf.Lerp(1f, BaseScale2, Mathf.Min(1f, bank.FatigueLevel - 0.5f));
                              } else if (freeGear) {
                                presence = (1f + presence) * 0.5f;
                              }
                              if (bank.Country == info.Country) {
                                presence = (1f + presence) * 0.5f;
                              }
                              // For type 1, presence is scaled by StyleFactors; joining the
                              // tournament already chosen for type 0 pulls it halfway up, while a
                              // forced player with type-0 Pos under 10 and a GetSingleDouble of 0
                              // or less is cut to a tenth.
                              if (type == 1) {
                                presence *= StyleFactors[(int) bank.Style];
                                if (fixture.BnkNum == ArchiveRanks[0][j] % QualifOffset) {
                                  presence = (1f + presence) * 0.5f;
                                } else if (competitor.Compet[0].Rank[(int) category.Tour][0].Pos < 10 & forced && singleDouble <= 0f) {
                                  presence *= 0.1f;
                                }
                              }
                              if (!category.ForcedRank & lowRanked && !busy) {
                                presence = (1f + presence) * 0.5f;
                              }
                              // With direct entries full, non-busy players still lean strongly
                              // toward entry, as do low-ranked non-busy type-1 players, and are
                              // then routed to qualifying.
                              if (RankCounts[type][1][slot] >= info.SeedRanks[type]) {
                                if (!busy) {
                                  presence = Mathf.Lerp(presence, 1f, 0.75f);
                                }
                              } else if (type == 1 & lowRanked && !busy) {
                                presence = Mathf.Lerp(presence, 1f, 0.75f);
                              }
                              // GetSingleDouble biases the type: a positive value cuts type-0
                              // presence by that fraction, 0.3 giving × 0.7, and a negative one
                              // cuts type-1 presence; forced players skip this unless the value is
                              // at least 0.99.
                              if (!forced || singleDouble >= 0.99f) {
                                if (type == 0) {
                                  if (singleDouble > 0f) {
                                    presence *= 1f - singleDouble;
                                  }
                                  if (IsHumanSeat(competitor.Partner[1]) && singleDouble < 0.9f && competitor.GetRank(type, tour) < 21) {
                                    presence = (1f + presence) * 0.5f;
                                  }
                                } else if (singleDouble < 0f) {
                                  presence *= 1f + singleDouble;
                                }
                              }
                              // The non-short-circuit | calls RandomFloat even when a human
                              // partner guarantees entry, so the random sequence advances the same
                              // way either way.
                              if (RandomFloat() < presence | partnerHuman) {
                                // Full main draw: a wildcard is tried first; otherwise entries
                                // without a human partner that sit in the first 64 positions,
                                // already hold a Rating or have no qualifying fixture try the next
                                // slot.
                                if (RankCounts[type][1][slot] >= info.SeedRanks[type]) {
                                  if (TryAssignWildcard(bank, fixture, ref RankCountsB[type][0][slot], type, slot, false)) {
                                    break;
                                  }
                                  if (!partnerHuman && (i < 64 || fixture.SeedIndex == -1 || competitor.Rating != -1) || type == 1 && CanTakePartner(tour, j, true, false)) {
                                    continue;
                                  }
                                  Fixture qualifDraw = fixture.SeedIndex == -1 ? null : Brackets2[fixture.SeedIndex][type];
                                  // With a human partner, the human's qualifying preference
                                  // applies; the planned qualifying slot goes to the human's Seed,
                                  // with Style recording the type, or to RoundIndex when a seed is
                                  // already planned, and only an Easy result enters the qualifying
                                  // draw now.
                                  if (partnerHuman) {
                                    CoachState.PlayerState partnerState = GetZoneCell(GetPlayer(competitor.Partner[1]));
                                    Competitor partnerCompetitor = GetPlayer(competitor.Partner[1]);
                                    if (fixture.SeedIndex == -1) {
                                      OpenMenu(MessageKind.Skill16, -1, type, j, fixture.BnkNum, 0f, false);
                                      break;
                                    }
                                    if (partnerDoQualif == EntryPhase.Never || CanTrainPlayer(fixture.SeedIndex, type, partnerCompetitor, fixture.BnkNum)) {
                                      break;
                                    }
                                    BookResult result = BookResult.Easy;
                                    if (RankCounts[type][0][fixture.SeedIndex] >= qualifDraw.Draw) {
                                      if (TryAssignWildcard(bank, qualifDraw, ref RankCountsB[type][1][slot], type, slot, true)) {
                                        break;
                                      }
                                      result = PlanQualifiers(j, type, fixture.SeedIndex, true, false);
                                      if (result != BookResult.Legend) {
                                        break;
                                      }
                                    } else if (partnerDoQualif == EntryPhase.Ask) {
                                      OpenMenu(MessageKind.Skill7, fixture.SeedIndex, type, j, 0f, 0f, false);
                                      if (!ConfigStore.Config.GetBool("WT_Intern", "EnterQualif", true)) {
                                        ApplyTournamentChoice(competitor.Morale, type, info.Week, -(fixture.BnkNum + 1), 0, TourLevel.Any, -1, -1);
                                        break;
                                      }
                                    }
                                    if (partnerState.Seed == -1) {
                                      partnerState.Seed = fixture.SeedIndex;
                                      partnerState.Style = (byte) type;
                                    } else {
                                      CAssert.Check(type == 1, "");
                                      partnerState.RoundIndex = fixture.SeedIndex;
                                    }
                                    if (result != BookResult.Easy) {
                                      break;
                                    }
                                  } else if (RankCounts[type][0][fixture.SeedIndex] >= qualifDraw.Draw) {
                                    if (!TryAssignWildcard(bank, qualifDraw, ref RankCountsB[type][1][fixture.SeedIndex], type, fixture.SeedIndex, true)) {
                                      continue;
                                    }
                                    break;
                                  }
                                  CAssert.Check(fixture.Points3 == -1 || category.Tour == TourLevel.Junior || category.LevelInfo == CategoryKind.Retired3 || i >= GetPlayer(fixture.Points3).Compet[type].Rank[(int) category.Tour][0].Order || i >= rotateFrom, "");
                                  // Type-1 computer entries must first find a partner tagged for
                                  // this qualifying.
                                  if (type == 1 && !partnerHuman && FindNewPartner(j, fixture.BnkNum + QualifOffset) == -1) {
                                    continue;
                                  }
                                  qualifDraw.SetPlayer(RankCounts[type][0][fixture.SeedIndex], j);
                                  RankCounts[type][0][fixture.SeedIndex]++;
                                  ArchiveRanks[type][j] = fixture.BnkNum + QualifOffset;
                                  break;
                                }
                                // Direct type-1 entry needs a partner: computer entries search
                                // with FindNewPartner, while a human partner must pass
                                // CanTrainPlayer with index slot + MaxSlots and is tagged
                                // directly.
                                if (type == 1) {
                                  if (CanTakePartner(tour, j, true, false)) {
                                    continue;
                                  }
                                  if (!partnerHuman) {
                                    if (FindNewPartner(j, fixture.BnkNum) == -1) {
                                      continue;
                                    }
                                    Competitor partner = GetPlayer(competitor.Partner[1]);
                                    CAssert.Check(partner.Partner[0] == -1 || partner.Partner[0] == j || ArchiveRanks[1][partner.Partner[0]] < QualifOffset, "");
                                  } else {
                                    Competitor partner = GetPlayer(competitor.Partner[1]);
                                    if (CanTrainPlayer(slot + MaxSlots, type, partner, fixture.BnkNum)) {
                                      break;
                                    }
                                    ArchiveRanks[1][competitor.Partner[1]] = fixture.BnkNum;
                                  }
                                }
                                AddToDraw(fixture, RankCounts[type][1][slot], j, type);
                                RankCounts[type][1][slot]++;
                                ArchiveRanks[type][j] = fixture.BnkNum;
                                break;
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Phase 4 fills shortfalls per slot: stage Left3 tops up the pending main draw's direct
      // entries, Right tops up its live qualifying draw, and Both fills empty positions of a live
      // main draw starting this week; Tie, Walkover and Retired3 are skipped.
      for (i = 0; i < MaxSlots; i++) {
        Fixture fixture = AltSlots[i][type];
        for (Handedness stage = Handedness.Left3; stage <= Handedness.Both; stage++) {
          if (stage == Handedness.Both || fixture.BnkNum != -1 && !fixture.Qualif) {
            if (stage != Handedness.Right || fixture.SeedIndex != -1) {
              Fixture draw = stage == Handedness.Both ? Brackets2[i][type] : stage != Handedness.Left3 ? Brackets2[fixture.SeedIndex][type] : fixture;
              TournamentInfo info = SetCurrentEntry(Mathf.Max(0, draw.BnkNum));
              CategoryInfo category = Categories[(int) info.Category];
              if (category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Walkover && category.LevelInfo != CategoryKind.Retired3) {
                int counterSlot = -1;
                int freeSlot = -1;
                int refWeek = week;
                int list = stage != Handedness.Left3 ? 0 : 1;
                int missing;
                // For Both, missing is Draw minus the occupied positions among 2 × NbMatch and
                // freeSlot the first empty one; the partner check then uses the previous week,
                // with week 1 wrapping to 52.
                if (stage == Handedness.Both) {
                  if (draw.Qualif || draw.BnkNum == -1 || Tournaments[draw.BnkNum].Week != week || draw.NbMatch == 0) {
                    continue;
                  }
                  int filled = 0;
                  for (int k = 0; k < draw.NbMatch * 2; k++) {
                    if (draw.GetPlayer(k) >= 0) {
                      filled++;
                    } else if (freeSlot == -1) {
                      freeSlot = k;
                    }
                  }
                  missing = draw.Draw - filled;
                  refWeek = week - 1;
                  if (refWeek == 0) {
                    refWeek = 52;
                  }
                } else {
                  // Otherwise missing is the qualifying Draw or SeedRanks less the current count,
                  // taken from list 0 for the qualifying slot or list 1 for the pending slot.
                  missing = draw.Qualif ? draw.Draw : info.SeedRanks[type];
                  counterSlot = stage == Handedness.Right ? fixture.SeedIndex : i;
                  missing -= RankCounts[type][list][counterSlot];
                }
                CAssert.Check(missing >= 0, "");
                if (missing > 0) {
                  // Candidates must sit at or past minRank, half the best-player value; for
                  // qualifying it rises to Points3's order, halved for type 1 and again for
                  // juniors, so order 120 on a junior type-1 draw gives 30.
                  int minRank = (int) (info.GetBestPlayer() * 0.5f);
                  if (stage == Handedness.Right) {
                    int topOrder;
                    if (fixture.Points3 != -1) {
                      topOrder = GetPlayer(fixture.Points3).Compet[type].Rank[(int) category.Tour][0].Order;
                    } else {
                      topOrder = 0;
                    }
                    if (type == 1) {
                      topOrder >>= 1;
                    }
                    if (category.Tour == TourLevel.Junior) {
                      topOrder >>= 1;
                    }
                    minRank = Mathf.Max(minRank, topOrder);
                  }
                  CAssert.Check(minRank >= 0, "");
                  if (minRank < 0) {
                    minRank = 0;
                  }
                  // The walk starts at the last position of the tour's ranking table and moves
                  // toward minRank, stopping once nothing is missing.
                  for (int rankPos = GetSeatCount(category.Tour) - 1; rankPos >= minRank && missing != 0; rankPos--) {
                    j = RankTables[0][rankPos].Counts[(int) category.Tour][type][0];
                    if (!IsHumanSeat(j) && ArchiveRanks[type][j] == -1) {
                      CPlayerBnk bank = GetPlayerBank(j);
                      // Senior draws accept players in their last junior year as well as
                      // non-juniors; juniors need a Group3 below their band, widened for
                      // qualifying by (225 + NbPureJuniors - JuniorCount) / 20 when positive, so
                      // 225 + 40 - 165 gives 5 more.
                      if (category.Tour == TourLevel.Senior && bank.IsLastJuniorYear || !(category.Tour == TourLevel.Junior ^ bank.Junior)) {
                        Competitor competitor = GetPlayer(j);
                        if (bank.Junior) {
                          int group = competitor.Compet[type].Rank[(int) category.Tour][0].Group3;
                          int band = GetRankBand(bank);
                          if (stage == Handedness.Right) {
                            band += Mathf.Max(0, (225 + NbPureJuniors[TourIndex] - JuniorCount) / 20);
                          }
                          if (group >= band) {
                            continue;
                          }
                        }
                        if (!HasScheduledConflict(j, false, false)) {
                          if (!competitor.LastYear || !Calendar.IsHoliday) {
                            if (stage == Handedness.Left3 || competitor.Compet[type].StartRound == -1) {
                              if (ArchiveRanks[type ^ 1][j] == -1 || fixture.BnkNum == ArchiveRanks[type ^ 1][j] % QualifOffset) {
                                if (type != 0 || CheckPartnerConflict(competitor, draw.BnkNum, refWeek)) {
                                  // The candidate may already be rated for this same tournament,
                                  // and for the pending main draw any player without a later round
                                  // also qualifies.
                                  if (competitor.Rating == -1 || competitor.Rating == draw.BnkNum || stage == Handedness.Left3 && !HasLaterRound(j, week + 1)) {
                                    if (type == 1) {
                                      // Type-1 senior candidates are skipped when GetSingleDouble
                                      // is exactly -1 or their type-0 order is below minRank ×
                                      // BaseScale2; a candidate blocked by CanTakePartner is only
                                      // freed for qualifying, past MaxDrawRows shifted by the tour
                                      // index and without a human partner, with both partner links
                                      // then cut.
                                      if (category.Tour == TourLevel.Senior && (bank.GetSingleDouble(-2) == -1f || competitor.Compet[0].Rank[0][0].Order < minRank * BaseScale2)) {
                                        continue;
                                      }
                                      if (CanTakePartner(bank.Junior ? TourLevel.Junior : TourLevel.Senior, j, true, true)) {
                                        if (stage != Handedness.Right || rankPos <= MaxDrawRows >> (int) category.Tour || IsHumanSeat(competitor.Partner[1])) {
                                          continue;
                                        }
                                        for (int t = 0; t < 2; t++) {
                                          if (competitor.Partner[t] != -1) {
                                            Competitor partner = GetPlayer(competitor.Partner[t]);
                                            CAssert.Check(partner.Partner[t] == j, "");
                                            competitor.Partner[t] = partner.Partner[t] = -1;
                                          }
                                        }
                                      }
                                      // FindNewPartner receives the tournament tagged the same way
                                      // as the entry it is about to get.
                                      if (FindNewPartner(j, draw.BnkNum + (int) stage * QualifOffset) == -1) {
                                        continue;
                                      }
                                    }
                                    // Late main-draw fills get the qualifying tag and, where the
                                    // draw has qualifying or a Points3, a -4 seed marker when
                                    // placed at or beyond SeedRanks or ranked after Points3; phase
                                    // 5 turns -4 into a wildcard flag.
                                    if (stage == Handedness.Both) {
                                      CAssert.Check(freeSlot != -1, "");
                                      draw.SetPlayer(freeSlot, j);
                                      ArchiveRanks[type][j] = draw.BnkNum + QualifOffset;
                                      if (type == 1) {
                                        CAssert.Check(competitor.Partner[0] != -1, "");
                                        if (competitor.Partner[0] != -1) {
                                          ArchiveRanks[type][competitor.Partner[0]] = draw.BnkNum + QualifOffset;
                                        }
                                      }
                                      if (draw.SeedIndex != -1 || draw.Points3 != -1) {
                                        if (freeSlot >= Tournaments[draw.BnkNum].SeedRanks[type]) {
                                          draw.Seed[freeSlot] = -4;
                                        } else if (draw.Points3 != -1) {
                                          int seedOrder = GetPlayer(draw.Points3).Compet[type].Rank[(int) category.Tour][0].Order;
                                          if (rankPos > seedOrder) {
                                            draw.Seed[freeSlot] = -4;
                                          }
                                        }
                                      }
                                      // freeSlot then advances to the next empty position; the
                                      // assert allows none to remain only for the last missing
                                      // player.
                                      freeSlot++;
                                      for (; freeSlot < draw.NbMatch * 2; freeSlot++) {
                                        if (draw.GetPlayer(freeSlot) < 0) {
                                          break;
                                        }
                                      }
                                      CAssert.Check(freeSlot < draw.NbMatch * 2 || missing == 1, "");
                                    } else {
                                      // Qualifying fills write the next position directly while
                                      // pending main fills go through AddToDraw; the counter and
                                      // the tags of player and partner follow.
                                      if (stage != Handedness.Left3) {
                                        draw.SetPlayer(RankCounts[type][list][counterSlot], j);
                                      } else {
                                        AddToDraw(draw, RankCounts[type][1][counterSlot], j, type);
                                      }
                                      ArchiveRanks[type][j] = fixture.BnkNum + (int) stage * QualifOffset;
                                      RankCounts[type][list][counterSlot]++;
                                      if (type == 1) {
                                        CAssert.Check(competitor.Partner[list] != -1, "");
                                        if (competitor.Partner[list] != -1) {
                                          ArchiveRanks[type][competitor.Partner[list]] = fixture.BnkNum + (int) stage * QualifOffset;
                                        }
                                      }
                                      // A qualifier ranked ahead of Points3 trades places with a
                                      // main-draw entrant: Points3 itself is taken if eligible,
                                      // being checked first as k = -1, otherwise the eligible
                                      // entrant with the largest order beyond rankPos; j gets that
                                      // main-draw position.
                                      if (stage != Handedness.Left3 && fixture.Points3 != -1) {
                                        int seedOrder = GetPlayer(fixture.Points3).Compet[type].Rank[(int) category.Tour][0].Order;
                                        if (rankPos < seedOrder) {
                                          int bestOrder = 30000;
                                          int swapSlot = -2;
                                          int swapPlayer = -1;
                                          for (int k = -1; k < RankCounts[type][1][i]; k++) {
                                            int candidate;
                                            if (k != -1) {
                                              candidate = fixture.Match[k >> 1].Player[k & 1];
                                              if (candidate == fixture.Points3) {
                                                continue;
                                              }
                                            } else {
                                              candidate = fixture.Points3;
                                            }
                                            Competitor other = GetPlayer(candidate);
                                            if (type != 0 || CheckPartnerConflict(other, draw.BnkNum, week)) {
                                              if (other.Rating == -1 || other.Rating == draw.BnkNum) {
                                                if (type == 1) {
                                                  Competitor otherPartner = GetPlayer(other.Partner[1]);
                                                  if (otherPartner.Rating != -1 && otherPartner.Rating != draw.BnkNum) {
                                                    continue;
                                                  }
                                                }
                                                int order = other.Compet[type].Rank[(int) category.Tour][0].Order;
                                                if (order > rankPos) {
                                                  if (swapSlot == -2 || order > bestOrder) {
                                                    if (k == -1) {
                                                      for (int m = 0; m < RankCounts[type][1][i]; m++) {
                                                        if (fixture.Match[m >> 1].Player[m & 1] == fixture.Points3) {
                                                          swapSlot = m;
                                                          break;
                                                        }
                                                      }
                                                      CAssert.Check(swapSlot != -2, "");
                                                      swapPlayer = fixture.Points3;
                                                      bestOrder = seedOrder;
                                                      break;
                                                    }
                                                    bestOrder = order;
                                                    swapSlot = k;
                                                    swapPlayer = candidate;
                                                  }
                                                }
                                              }
                                            }
                                          }
                                          // The tags swap so j holds the plain tournament number
                                          // and swapPlayer the qualifying one; for type 1, planned
                                          // partners replace current ones and any pair broken by
                                          // the move is unlinked on both sides.
                                          if (swapSlot != -2) {
                                            Competitor swapped = GetPlayer(swapPlayer);
                                            CAssert.Check(ArchiveRanks[type][j] == ArchiveRanks[type][swapPlayer] + QualifOffset, "");
                                            ConfigStore.Swap<int>(ref ArchiveRanks[type][j], ref ArchiveRanks[type][swapPlayer]);
                                            if (type == 1) {
                                              CAssert.Check(ArchiveRanks[type][competitor.Partner[0]] == ArchiveRanks[type][swapped.Partner[1]] + QualifOffset, "");
                                              ConfigStore.Swap<int>(ref ArchiveRanks[type][competitor.Partner[0]], ref ArchiveRanks[type][swapped.Partner[1]]);
                                              CAssert.Check(competitor.Partner[1] == -1 || competitor.Partner[1] == competitor.Partner[0], "");
                                              competitor.Partner[1] = competitor.Partner[0];
                                              if (competitor.Partner[0] != -1) {
                                                Competitor newPartner = GetPlayer(competitor.Partner[0]);
                                                CAssert.Check(newPartner.Partner[1] == -1 || newPartner.Partner[1] == newPartner.Partner[0], "");
                                                newPartner.Partner[1] = newPartner.Partner[0];
                                              }
                                              if (swapped.Partner[0] != -1 && swapped.Partner[0] != swapped.Partner[1]) {
                                                Competitor oldPartner = GetPlayer(swapped.Partner[0]);
                                                CAssert.Check(oldPartner.Partner[0] == swapped.TourNum, "");
                                                CAssert.Check(oldPartner.Partner[1] != oldPartner.Partner[0], "");
                                                if (oldPartner.Partner[1] == oldPartner.Partner[0]) {
                                                  oldPartner.Partner[1] = -1;
                                                }
                                                oldPartner.Partner[0] = -1;
                                              }
                                              swapped.Partner[0] = swapped.Partner[1];
                                              if (swapped.Partner[0] != -1) {
                                                Competitor restored = GetPlayer(swapped.Partner[0]);
                                                if (restored.Partner[0] != -1 && restored.Partner[0] != restored.Partner[1]) {
                                                  Competitor dropped = GetPlayer(restored.Partner[0]);
                                                  dropped.Partner[0] = -1;
                                                  CAssert.Check(dropped.Partner[1] != swapped.Partner[0], "");
                                                }
                                                restored.Partner[0] = restored.Partner[1];
                                              }
                                            }
                                            // A human moved down is asked through Skill7 or
                                            // refused by a Never setting; a refusal removes the
                                            // last qualifying position and clears the tag, and j
                                            // still takes the main-draw position.
                                            bool accept = true;
                                            Competitor reentered = GetPlayer(swapPlayer);
                                            if (reentered.Human) {
                                              CoachState.PlayerState state = GetZoneCell(reentered);
                                              if (state.DoQualif == EntryPhase.Ask) {
                                                OpenMenu(MessageKind.Skill7, counterSlot, type, swapPlayer, 0f, 0f, false);
                                                if (!ConfigStore.Config.GetBool("WT_Intern", "EnterQualif", true)) {
                                                  accept = false;
                                                }
                                              } else if (state.DoQualif == EntryPhase.Never) {
                                                accept = false;
                                              }
                                            }
                                            if (accept) {
                                              draw.SetPlayer(RankCounts[type][list][counterSlot] - 1, swapPlayer);
                                            } else {
                                              RankCounts[type][list][counterSlot]--;
                                              draw.SetPlayer(RankCounts[type][list][counterSlot], -1);
                                              ArchiveRanks[type][swapPlayer] = -1;
                                            }
                                            AddToDraw(fixture, swapSlot, j, type);
                                            // When the weakest direct entrant moved out, Points3
                                            // is recomputed as the main-draw entrant with the
                                            // highest ranking order.
                                            if (swapPlayer == fixture.Points3) {
                                              bestOrder = 30000;
                                              swapPlayer = -1;
                                              for (int n = 0; n < RankCounts[type][1][i]; n++) {
                                                int entrant = fixture.Match[n >> 1].Player[n & 1];
                                                int order = GetPlayer(entrant).Compet[type].Rank[(int) category.Tour][0].Order;
                                                if (swapPlayer == -1 || order > bestOrder) {
                                                  swapPlayer = entrant;
                                                  bestOrder = order;
                                                }
                                              }
                                              fixture.Points3 = (short) swapPlayer;
                                            }
                                          }
                                        }
                                      }
                                    }
                                    missing--;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                  // A shortfall left in a qualifying draw or a live main draw is logged with the
                  // tournament name.
                  if (stage != Handedness.Left3 && missing > 0) {
                    TournamentInfo entry = Tournaments[draw.BnkNum];
                    CategoryInfo entryCategory = Categories[(int) entry.Category];
                    Debug.LogFormat("\tInfo: miss {0} players in {1} of '{2}' (week = {3}){4}\n", missing, stage == Handedness.Both ? "Main Draw" : "Qualif", entry.Name, week, entryCategory.Tour == TourLevel.Junior ? " (Junior)" : string.Empty);
                  }
                }
              }
            }
          }
        }
      }
      // Phase 5: live fixtures at their first round go to FillDraw, qualifying draws in pass 1
      // before main draws in pass 0, since the test reduces to Qualif equal to qualifPass != 0.
      for (int qualifPass = 1; qualifPass >= 0; qualifPass--) {
        for (slot = 0; slot < MaxSlots; slot++) {
          Fixture fixture = Brackets2[slot][type];
          if (!(fixture.Qualif ^ qualifPass != 0) && fixture.BnkNum != -1 && fixture.Round >= fixture.NbRound) {
            TournamentInfo info = SetCurrentEntry(fixture.BnkNum);
            CategoryInfo category = Categories[(int) info.Category];
            // Qualifying buffers stop at the RankCounts entrant count outside Tie and Retired3;
            // each entrant is reset to seed -2, and a -4 marker becomes the Wildcard flag in
            // ordinary categories or is reset to -1 otherwise.
            ArrayUtil.Fill<int>(DrawBuffer, -1, -1);
            int drawSize = fixture.Draw;
            for (i = 0; i < drawSize; i++) {
              DrawBuffer[i] = fixture.GetPlayer(i);
              if (fixture.Qualif && RankCounts[type][0][slot] <= i && category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Retired3) {
                CAssert.Check(DrawBuffer[i] == -1, "");
                break;
              }
              if (DrawBuffer[i] >= 0) {
                Competition entry = GetPlayer(DrawBuffer[i]).Compet[type];
                entry.IsVeteran = false;
                entry.Seed = -2;
                if (fixture.Seed[i] == -4) {
                  if (category.LevelInfo != CategoryKind.Walkover && category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Retired3) {
                    entry.Wildcard = true;
                  } else {
                    fixture.Seed[i] = -1;
                  }
                }
              }
            }
            FillDraw(slot, DrawBuffer, type);
          }
        }
      }
    }
    // Team states: RankTrend takes the SlotIndex value, and Wins becomes -1 for a player who
    // cannot compete, stays -2 by default, or takes the Rating when the player starts a fresh draw
    // not yet active in either type.
    CoachState team = Teams[CurrentTeamIndex];
    for (i = 0; i < team.PlayerCount; i++) {
      CoachState.PlayerState state = team.PlayerStates[i];
      Competitor competitor = GetPlayer(state.TourNum);
      state.RankTrend = state.SlotIndex;
      state.Wins = -2;
      if (CanStillCompete(competitor, false)) {
        // kind is 0 when a type-0 start exists, else 1; a planned seed with no start yet becomes
        // the StartRound of the type in Style, RoundIndex adds a type-1 start, and Rating takes
        // the live slot's tournament.
        int kind = competitor.Compet[0].StartRound != -1 ? 0 : 1;
        if (competitor.Compet[kind].StartRound == -1 && state.Seed != -1) {
          int seedSlot = state.Seed;
          kind = state.Style;
          competitor.Compet[kind].StartRound = (sbyte) seedSlot;
          state.Seed = -1;
          if (state.RoundIndex != -1) {
            competitor.Compet[1].StartRound = (sbyte) state.RoundIndex;
            state.RoundIndex = -1;
          }
          CAssert.Check(competitor.Rating == -1 || competitor.Rating == Brackets2[seedSlot][kind].BnkNum, "");
          competitor.Rating = Brackets2[seedSlot][kind].BnkNum;
        }
        CAssert.Check(competitor.Compet[kind].StartRound != -1, "");
        if (competitor.Compet[kind].StartRound != -1) {
          Fixture fixture = Brackets2[competitor.Compet[kind].StartRound][kind];
          if (fixture.NbRound == fixture.Round && !competitor.Compet[0].IsActive && !competitor.Compet[1].IsActive) {
            state.Wins = competitor.Rating;
          }
        }
      } else {
        state.Wins = -1;
      }
    }
    // Final pass over active players: suspensions are cleared where no start exists; free players
    // recover planned injuries, get 7 training hours, lose confidence and may enter the coach
    // center, and are counted.
    freePlayers = 0;
    for (i = 0; i < ActiveCount; i++) {
      j = ActiveIndices[i];
      CAssert.Check(j != -1, "");
      Competitor competitor = GetPlayer(j);
      for (type = 0; type < 2; type++) {
        Competition entry = competitor.Compet[type];
        if (entry.StartRound == -1) {
          CAssert.Check(!entry.IsSuspended, "");
          entry.IsSuspended = false;
        }
      }
      if (!CanStillCompete(competitor, false)) {
        if (competitor.Human) {
          CoachState.PlayerState state = GetZoneCell(competitor);
          if (state.HasInjury) {
            RecoverPlayer(GetPlayerBank(competitor.TourNum), true, true);
            state.HasInjury = false;
          }
        }
        AddTrainingHours(competitor, 7, true);
        competitor.Confidence = 0f;
        freePlayers++;
        TryStartCoachCenter(competitor);
      } else {
        // kind is 0 while a type-0 draw is still running, else 1; a human who lost or has no start
        // uses its planned Seed and Style instead.
        int kind = competitor.Compet[0].StartRound != -1 && competitor.Compet[0].LostRound == -1 ? 0 : 1;
        int seedSlot = -1;
        bool planned = false;
        if (competitor.Human && (competitor.Compet[kind].LostRound != -1 || competitor.Compet[kind].StartRound == -1)) {
          CoachState.PlayerState state = GetZoneCell(competitor);
          if (state.Seed != -1) {
            kind = state.Style;
            seedSlot = state.Seed;
            planned = true;
          }
        } else {
          seedSlot = competitor.Compet[kind].StartRound;
        }
        CAssert.Check(seedSlot != -1, "");
        if (seedSlot != -1) {
          Fixture fixture = Brackets2[seedSlot][kind];
          if (fixture.NbRound == fixture.Round) {
            if (competitor.Human) {
              SwapBracketSeeds(competitor);
            }
            // With the non-short-circuit |, a planned entry also resets training, confidence and
            // coach-center state, and a human whose SlotIndex differs from the tournament gets a
            // Skill18 message built from PlanCoachTrip.
            if ((!competitor.Compet[0].IsActive && !competitor.Compet[1].IsActive) | planned) {
              if (competitor.Human && GetZoneCell(competitor).SlotIndex != fixture.BnkNum) {
                OpenMenu(MessageKind.Skill18, -1, -1, competitor.TourNum, PlanCoachTrip(competitor, false, fixture.BnkNum), 1f, false);
              }
              competitor.NbTrainingHour = 0;
              competitor.Confidence = 0f;
              competitor.InCoachCenter = false;
            }
          }
          if (competitor.Human) {
            UpdateRestRecovery(competitor);
          }
        }
      }
    }
    // SettleFlights runs only after every entry above is final, then the free-player count is
    // logged in developer mode and IsLeap is set.
    SettleFlights();
    if (GameSettings.m_pDevMode.IsEnabled()) {
      Debug.LogFormat("Week {0:D2}: Done ===========> Free Players: {1,3:D}...\n", week, freePlayers);
    }
    Calendar.IsLeap = true;
    return true;
  }
}
