/*
 * Turns the scheduler's ranking data into display values. It orders the per-tour ranking tables
 * under several sort modes, with BracketCache remembering what each table was last sorted for, and
 * writes one ranking row for a player or a doubles pairing into an ini section. It also derives
 * rank targets for a career and answers script calls for career years, weekly tournament history,
 * title totals, the page holding a human player, and stepping through a list. FillPartnerSection
 * sorts first and then reads the table that sort picks. The history and title writers call
 * RefreshSeats before they read WeekMatchStates or QualifGroups for a past year.
 */
using System;
using System.Text;
using UnityEngine;

internal partial class TournamentScheduler
{
  /// <summary>
  /// Orders RankTables[sortMode] for one tour, competition and rank kind, and returns the index of
  /// the table to read. It returns 0, the default table, for mode 0, for the doubles team ranking
  /// (compet 1, rank kind 1), and for modes 3 and 4 without a record index. Modes 3 and 4 cache the
  /// reference player of the record set, so a different player forces a new sort. Other modes cache
  /// 1, and any cached value other than -1 skips the sort.
  /// </summary>
  internal int SortPlayersByRank(TourLevel tour, int sortMode, int compet, int rankKind, int recordIndex = -1)
  {
    if (sortMode == 0 || compet == 1 && rankKind == 1 || (sortMode == 3 || sortMode == 4) && recordIndex == -1)
      return 0;
    if (sortMode == 3 || sortMode == 4)
    {
      CAssert.Check(recordIndex != -1, "");
      if ((int) this.Deadlines[recordIndex].Player == (int) this.BracketCache[sortMode - 1, (int) tour, compet, rankKind])
        return sortMode;
    }
    else if ((int) this.BracketCache[sortMode - 1, (int) tour, compet, rankKind] != -1)
      return sortMode;
    // Exchange sort over the first GetSeatCount(tour) rows. Row i is compared with every later row
    // j, and the two player numbers are swapped when the comparison is positive, so after the
    // inner loop row i holds the first of the remaining players. The cost grows with the square of
    // the seat count.
    int count = this.GetSeatCount(tour);
    TournamentScheduler.Bracket3[] table = this.RankTables[sortMode];
    for (int i = 0; i < count; ++i)
    {
      for (int j = i + 1; j < count; ++j)
      {
        Competitor competitor1 = this.GetPlayer(table[i].Counts[(int) tour][compet][rankKind]);
        CPlayerBnk bank1 = this.GetPlayerBank(table[i].Counts[(int) tour][compet][rankKind]);
        Competitor competitor2 = this.GetPlayer(table[j].Counts[(int) tour][compet][rankKind]);
        CPlayerBnk bank2 = this.GetPlayerBank(table[j].Counts[(int) tour][compet][rankKind]);
        TournamentScheduler.RankEntry rank1 = competitor1.Compet[compet].Rank[(int) tour][rankKind];
        TournamentScheduler.RankEntry rank2 = competitor2.Compet[compet].Rank[(int) tour][rankKind];
        int order = 0;
        switch ((TournamentScheduler.ScheduleSlot) sortMode)
        {
          case TournamentScheduler.ScheduleSlot.Slot2:
            // Names are compared case-insensitively, A before B.
            order = string.Compare(bank1.Name, bank2.Name, true);
            break;
          case TournamentScheduler.ScheduleSlot.Slot3:
            // Countries are ordered by Country2 of each player's country, with the default
            // culture-sensitive and case-sensitive comparison.
            order = string.Compare(this.Countries[(int) bank1.Country].Country2, this.Countries[(int) bank2.Country].Country2);
            break;
          case TournamentScheduler.ScheduleSlot.Slot4:
          case TournamentScheduler.ScheduleSlot.Slot5:
            TournamentScheduler.PlayerRecord record1 = this.PlayerRecords[recordIndex][(int) competitor1.TourNum];
            TournamentScheduler.PlayerRecord record2 = this.PlayerRecords[recordIndex][(int) competitor2.TourNum];
            // Mode 3 puts more wins first and mode 4 more losses first, counted in the record set
            // that recordIndex picks. Example: 5 wins at row i and 7 at row j give 7 - 5 = 2,
            // which is positive, so the swap lifts the 7-win player.
            order = sortMode == 3 ? record2.Win - record1.Win : record2.Loss - record1.Loss;
            if (order == 0)
            {
              int played1 = record1.Win + record1.Loss;
              // On a tie, a player with any recorded match goes before one with none. If row i has
              // 0 played and row j has 3, the result is 1 - 0 = 1 and the two rows swap.
              order = (record2.Win + record2.Loss != 0 ? 1 : 0) - (played1 != 0 ? 1 : 0);
              if (order == 0)
                order = sortMode == 3 ? record1.Loss - record2.Loss : record1.Win - record2.Win;
              break;
            }
            break;
          case TournamentScheduler.ScheduleSlot.Slot6:
            // Older players come first: when row j is older the difference is positive and row j
            // moves up.
            order = bank2.GetAge(true) - bank1.GetAge(true);
            break;
          case TournamentScheduler.ScheduleSlot.Slot7:
            // Larger Delta first.
            order = (int) rank2.Delta - (int) rank1.Delta;
            break;
          case TournamentScheduler.ScheduleSlot.Slot8:
            // Larger Group3 first.
            order = (int) rank2.Group3 - (int) rank1.Group3;
            break;
        }
        // The shared fallback is ascending Order, then name. Mode 1 stops at Order and never
        // compares names.
        if (order == 0)
        {
          order = (int) rank1.Order - (int) rank2.Order;
          if (order == 0 && sortMode != 1)
            order = string.Compare(bank1.Name, bank2.Name, true);
        }
        // Only a strictly positive result swaps, so rows that compare equal are left where they
        // are.
        if (order > 0)
          ConfigStore.Swap<int>(ref table[i].Counts[(int) tour][compet][rankKind], ref table[j].Counts[(int) tour][compet][rankKind]);
      }
    }
    // The cache records what the table was sorted for, so the early return above can reuse it
    // until that key changes.
    if (sortMode == 3 || sortMode == 4)
      this.BracketCache[sortMode - 1, (int) tour, compet, rankKind] = (short) this.Deadlines[recordIndex].Player;
    else
      this.BracketCache[sortMode - 1, (int) tour, compet, rankKind] = (short) 1;
    return sortMode;
  }

  /// <summary>
  /// Writes one ranking row into an ini section. It picks a player or a doubles pairing from a
  /// ranking table, a selection list or a direct number, then writes rank, points, head-to-head,
  /// age and movement, plus name, country and photo keys for each seat. A position of 40000 or more
  /// is a player number plus 40000, so 40012 names player 12; smaller values are row indexes.
  /// placing chooses the list and the extra keys, and partner supplies the second seat outside the
  /// team ranking.
  /// </summary>
  internal void FillPartnerSection(
    TourLevel tour,
    int position,
    int compet,
    int rankKind,
    IniFile.CSection section,
    int partner = -1,
    TournamentScheduler.Placing placing = TournamentScheduler.Placing.First,
    int sortMode = 0,
    int recordIndex = -1)
  {
    int remaining = position;
    // rankTour keeps the caller's tour for the player's own Rank entry, while tour may be forced
    // to Main below for the table lookups.
    TourLevel rankTour = tour;
    // Third is handled exactly as Second; both read the Main tour tables.
    if (placing == TournamentScheduler.Placing.Third)
    {
      placing = TournamentScheduler.Placing.Second;
      tour = TourLevel.Main;
    }
    else if (placing == TournamentScheduler.Placing.Second)
      tour = TourLevel.Main;
    // Invalid lists the ranked selection instead of a tour table: rank kind and tour are both
    // forced to 0, and SortRankedPlayers orders that selection.
    if (placing == TournamentScheduler.Placing.Invalid)
    {
      rankKind = 0;
      tour = rankTour = (TourLevel) 0;
      this.SortRankedPlayers(sortMode, compet, recordIndex);
    }
    else
      sortMode = this.SortPlayersByRank(tour, sortMode, compet, rankKind, recordIndex);
    TournamentScheduler.Bracket3[] table = this.RankTables[sortMode];
    // Second, and Fourth given a row index, count only players whose first competition is marked
    // IsVeteran and choose the remaining-th of them. Example: remaining 2 with such players at
    // rows 1, 4 and 6 selects the one at row 6. Under Second with a number of 40000 or more, the
    // walk runs over player numbers 0, 1, 2 and so on instead of table rows.
    if (placing == TournamentScheduler.Placing.Second || placing == TournamentScheduler.Placing.Fourth && position < 40000)
    {
      if (position >= 40000)
        remaining -= 40000;
      int limit = this.FilteredCount >= 0 ? this.FilteredCount : this.ActiveCount;
      int index;
      for (index = 0; index < limit; ++index)
      {
        // An active filter list takes precedence over the table. A -1 entry stops the walk with no
        // player.
        int candidate = this.FilteredCount < 0 ? (position < 40000 ? table[index].Counts[(int) tour][compet][rankKind] : index) : (int) this.FilteredIndexes[index];
        if (candidate == -1)
        {
          position = -1;
          break;
        }
        if (this.GetPlayer(candidate).Compet[0].IsVeteran)
        {
          if (remaining == 0)
          {
            position = candidate;
            remaining = candidate;
            break;
          }
          --remaining;
        }
      }
      // Running off the end of the list is allowed only for the team ranking; elsewhere it trips
      // an assertion. In both cases no player is written.
      if (compet == 1 && rankKind == 1)
      {
        if (index == limit)
          position = -1;
      }
      else
      {
        CAssert.Check(index < limit, "");
        if (index == limit)
          position = -1;
      }
    }
    else if (position >= 40000)
    {
      // A direct number is clamped. For the team ranking, except under Sixth and Fourth, it must
      // stay below 200; otherwise it must stay below PlayerCount3. remaining then holds the same
      // number.
      position -= 40000;
      if (compet == 1 && rankKind == 1 && placing != TournamentScheduler.Placing.Sixth && placing != TournamentScheduler.Placing.Fourth)
      {
        CAssert.Check(position < 200, "");
        position = Mathf.Clamp(position, 0, 199);
      }
      else
        position = Mathf.Clamp(position, 0, this.PlayerCount3 - 1);
      remaining = position;
    }
    else if (placing == TournamentScheduler.Placing.Invalid)
      position = this.RankedCount == 0 ? -1 : (this.FilteredCount >= 0 ? (int) this.FilteredIndexes[Mathf.Clamp(position, 0, this.FilteredCount - 1)] : (int) this.CachedSelection[Mathf.Clamp(position, 0, this.RankedCount - 1)]);
    else
      position = this.FilteredCount >= 0 ? (int) this.FilteredIndexes[Mathf.Clamp(position, 0, this.ActiveCount - 1)] : table[Mathf.Clamp(position, 0, this.ActiveCount - 1)].Counts[(int) tour][compet][rankKind];
    int partnerNum = -1;
    // The clamp keeps the lookup in range when position is -1 or past the pairing array. The
    // entry's values are written only when partnerNum is set.
    TournamentScheduler.Pairing pairing = this.Pairings[(int) tour][Mathf.Clamp(position, 0, this.Pairings[(int) tour].Length - 1)];
    int posMoved = 0;
    // In the team ranking the chosen index names a pairing, which is replaced by its two players.
    // A pairing whose first player is -1 leaves position unchanged and sets no partner.
    if (compet == 1 && rankKind == 1 && placing != TournamentScheduler.Placing.Sixth)
    {
      if (position != -1 && pairing.FirstPlayer != -1)
      {
        position = (int) pairing.FirstPlayer;
        partnerNum = (int) pairing.SecondPlayer;
      }
    }
    else if (partner != -1)
      partnerNum = partner;
    // Max(0, …) keeps the lookup valid when no player was found. The competitor is read only on
    // paths where position is a real player.
    Competitor competitor = this.GetPlayer(Mathf.Max(0, position));
    section.SetNumber("SparringPartner", 0.0, ConfigStore.Config);
    // With a partner, rank, points, events played and movement are taken from the pairing entry
    // rather than from either player.
    if (partnerNum != -1)
    {
      section.SetNumber("PartnerNum", (double) partnerNum, ConfigStore.Config);
      section.SetNumber("Rank", (double) ((int) pairing.Pos + 1), ConfigStore.Config);
      section.SetNumber("Points", (double) pairing.TotalPoint, ConfigStore.Config);
      section.SetNumber("TrnPlayed", (double) pairing.Group4, ConfigStore.Config);
      posMoved = (int) pairing.Delta;
    }
    else if (position == -1)
    {
      // With no player, placeholders are written. Rank is '--' for Second and Fourth, and so also
      // for Third; otherwise it is remaining + 1.
      section.SetNumber("PartnerNum", -1.0, ConfigStore.Config);
      if (placing == TournamentScheduler.Placing.Second || placing == TournamentScheduler.Placing.Fourth)
        section.SetText("Rank", "--", ConfigStore.Config);
      else
        section.SetNumber("Rank", (double) (remaining + 1), ConfigStore.Config);
      section.SetNumber("Points", 0.0, ConfigStore.Config);
      section.SetNumber("TrnPlayed", 0.0, ConfigStore.Config);
    }
    else
    {
      // Invalid writes career values: best rank, the value at BirthAndCareerDates index 4 as
      // TurnedPro, and index 4 plus index 5 as Retired.
      if (placing == TournamentScheduler.Placing.Invalid)
      {
        CPlayerBnk bank = this.GetPlayerBank(position);
        section.SetNumber("Rank", (double) ((int) competitor.BestRank[compet] + 1), ConfigStore.Config);
        section.SetNumber("TurnedPro", (double) bank.BirthAndCareerDates[4], ConfigStore.Config);
        section.SetNumber("Retired", (double) (bank.BirthAndCareerDates[4] + bank.BirthAndCareerDates[5]), ConfigStore.Config);
      }
      else
      {
        TournamentScheduler.RankEntry rank = competitor.Compet[compet].Rank[(int) rankTour][rankKind];
        // An unranked entry has Pos -1, so Rank is written as 0, with zero points and zero events.
        if ((int) rank.Pos != -1)
        {
          section.SetNumber("Rank", (double) ((int) rank.Pos + 1), ConfigStore.Config);
          section.SetNumber("Points", (double) rank.TotalPoint, ConfigStore.Config);
          section.SetNumber("TrnPlayed", (double) rank.Group3, ConfigStore.Config);
          posMoved = (int) rank.Delta;
        }
        else
        {
          section.SetNumber("Rank", (double) ((int) rank.Pos + 1), ConfigStore.Config);
          section.SetNumber("Points", 0.0, ConfigStore.Config);
          section.SetNumber("TrnPlayed", 0.0, ConfigStore.Config);
        }
      }
      // Head-to-head columns are measured against the reference player of record set recordIndex.
      // That player's own row gets H2H_Win -1 and no loss value.
      if (recordIndex != -1)
      {
        if ((int) this.Deadlines[recordIndex].Player != position)
        {
          TournamentScheduler.PlayerRecord record = this.PlayerRecords[recordIndex][position];
          section.SetNumber("H2H_Win", (double) record.Win, ConfigStore.Config);
          section.SetNumber("H2H_Loss", (double) record.Loss, ConfigStore.Config);
        }
        else
          section.SetNumber("H2H_Win", -1.0, ConfigStore.Config);
      }
      // Fifth writes the raw value at BirthAndCareerDates index 2 under Age; every other placing
      // writes GetAge(true).
      if (placing == TournamentScheduler.Placing.Fifth)
        section.SetNumber("Age", (double) this.GetPlayerBank(position).BirthAndCareerDates[2], ConfigStore.Config);
      else
        section.SetNumber("Age", (double) this.GetPlayerBank(position).GetAge(true), ConfigStore.Config);
    }
    section.SetNumber("Num", (double) position, ConfigStore.Config);
    section.SetNumber("PosMoved", (double) posMoved, ConfigStore.Config);
    // There are two seats. Seat 0 is the chosen player and seat 1 the partner, each using its own
    // key set ConfigKeys[seat]. After seat 0 the loop stops unless a partner was passed in or the
    // row belongs to the team ranking.
    for (int seat = 0; seat < 2; ++seat)
    {
      // The uint cast turns -1 into a large value, so one comparison rejects both -1 and numbers
      // past PlayerCount3. Only numbers past PlayerCount3 are logged.
      if (position == -1 || (long) (uint) position >= (long) this.PlayerCount3)
      {
        if ((long) (uint) position >= (long) this.PlayerCount3 && position != -1)
        {
          CAssert.Check((long) (uint) position < (long) this.PlayerCount3, "");
          UnityEngine.Debug.LogErrorFormat("Error: invalid PlayerNum => {0:D} (loop {1:D})\n", (object) position, (object) seat);
        }
        // A placeholder seat gets '---' in its three text keys and -1 in every later key, after
        // which key 6 is reset to 0.
        section.SetText(TournamentScheduler.ConfigKeys[seat][0], "---", ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][1], "---", ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][2], "---", ConfigStore.Config);
        for (int key = 3; key < TournamentScheduler.ConfigKeys[seat].Length; ++key)
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][key], -1.0, ConfigStore.Config);
        section.SetNumber(TournamentScheduler.ConfigKeys[seat][6], 0.0, ConfigStore.Config);
      }
      else
      {
        CPlayerBnk bank = this.GetPlayerBank(position);
        Competitor seatCompetitor = this.GetPlayer(position);
        section.SetText(TournamentScheduler.ConfigKeys[seat][0], bank.Name, ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][1], bank.LastName, ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][2], bank.UpperName, ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][3], this.Countries[(int) bank.Country].Country2, ConfigStore.Config);
        section.SetText(TournamentScheduler.ConfigKeys[seat][4], this.Countries[(int) bank.Country].Venue, ConfigStore.Config);
        // Training hours and Morale + 1 are shown only for human seats; other seats get -1 and 0.
        section.SetNumber(TournamentScheduler.ConfigKeys[seat][5], this.IsHumanSeat(position) ? (double) seatCompetitor.NbTrainingHour : -1.0, ConfigStore.Config);
        section.SetNumber(TournamentScheduler.ConfigKeys[seat][6], (double) (this.IsHumanSeat(position) ? seatCompetitor.Morale + 1f : 0f), ConfigStore.Config);
        // Fourth adds discipline, temper and the CalculateTourPoints results, for the main player
        // only.
        if (seat == 0 && placing == TournamentScheduler.Placing.Fourth)
        {
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][7], (double) seatCompetitor.Discipline, ConfigStore.Config);
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][8], (double) seatCompetitor.Temper, ConfigStore.Config);
          int target;
          int ceiling;
          int careerCompet;
          bool junior;
          this.CalculateTourPoints(bank, out target, out ceiling, out careerCompet, out junior);
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][9], (double) target, ConfigStore.Config);
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][10], (double) ceiling, ConfigStore.Config);
          section.SetNumber(TournamentScheduler.ConfigKeys[seat][11], (double) careerCompet, ConfigStore.Config);
          section.SetFlag(TournamentScheduler.ConfigKeys[seat][12], junior, ConfigStore.Config);
          // When the career is not singles on the main list, Rank is rewritten from the
          // competition the career belongs to, with the tour index chosen by the junior flag.
          if (careerCompet != 0 || junior)
          {
            TournamentScheduler.RankEntry rank = seatCompetitor.Compet[careerCompet].Rank[junior ? 1 : 0][rankKind];
            if ((int) rank.Pos != -1)
              section.SetNumber("Rank", (double) ((int) rank.Pos + 1), ConfigStore.Config);
          }
        }
        bank.WritePhotos(section);
      }
      // Outside the team ranking with no partner, seat 1's key 6 is cleared and the loop ends
      // after seat 0.
      if (compet != 1 || rankKind != 1)
      {
        if (partner == -1)
        {
          section.SetNumber(TournamentScheduler.ConfigKeys[1][6], 0.0, ConfigStore.Config);
          break;
        }
      }
      // Seat 1 uses partnerNum. When that is -1 it falls into the placeholder branch.
      position = partnerNum;
    }
  }

  /// <summary>
  /// A career is classed as singles when DefaultSingleDouble is at most BaseScale2, and as doubles
  /// otherwise. CalculateTourPoints uses the result as a competition index.
  /// </summary>
  internal CareerStage ClassifyCareerStage(CPlayerBnk bank)
  {
    return bank.DefaultSingleDouble <= TournamentScheduler.BaseScale2 ? CareerStage.Singles : CareerStage.Doubles;
  }

  /// <summary>
  /// Derives two rank numbers from the player's current position, the Order of rank kind 0 in the
  /// player's tour and competition. target depends on the Discipline tier, while ceiling depends
  /// only on age and position. junior and compet tell the caller which list the numbers belong to.
  /// </summary>
  internal void CalculateTourPoints(CPlayerBnk bank, out int target, out int ceiling, out int compet, out bool junior)
  {
    Competitor competitor = this.GetPlayer(bank.TourNum);
    int age = bank.GetAge(true);
    // Players at or above OldAgeEnd get factor 1.4 and offset 5; others get 1.3 and 3.
    float factor = age >= this.OldAgeEnd ? 1.4f : 1.3f;
    float offset = age >= this.OldAgeEnd ? 5f : 3f;
    TourLevel tour = bank.GetTourLevel();
    junior = tour == TourLevel.Junior;
    compet = (int) this.ClassifyCareerStage(bank);
    target = 0;
    // Order is used here as the current position, so lower is better.
    int baseRank = (int) competitor.Compet[compet].Rank[(int) tour][0].Order;
    if (junior)
    {
      switch ((PlayerTier) competitor.Discipline)
      {
        case PlayerTier.Proportional:
          // Example for a younger player with base 41: (41 × 2.3 + 3) × 0.5 = 48.65, truncated to
          // 48, then capped at ActiveCount - 100.
          target = Mathf.Min((int) (((float) baseRank * (1f + factor) + offset) * 0.5f), this.ActiveCount - 100);
          break;
        case PlayerTier.Stepped:
          // Juniors under Stepped get 0 for a base below 6 and 8 otherwise.
          if (baseRank < 6)
          {
            target = 0;
            break;
          }
          target = 8;
          break;
        case PlayerTier.RecordBased:
          // If the best rank is at most three quarters of the current one, the target blends both;
          // otherwise it is 90% of the base. Example: base 100 and best 61 pass 61 ≤ 75 and give
          // (61 + 100) × 0.7 = 112.7, truncated to 112.
          target = (float) bank.BestRank <= (float) baseRank * 0.75f ? (int) ((float) (bank.BestRank + baseRank) * 0.7f) : (int) ((float) baseRank * 0.9f);
          break;
      }
    }
    else
    {
      switch ((PlayerTier) competitor.Discipline)
      {
        case PlayerTier.Proportional:
          // Same formula as for juniors.
          target = Mathf.Min((int) (((float) baseRank * (1f + factor) + offset) * 0.5f), this.ActiveCount - 100);
          break;
        case PlayerTier.Stepped:
          // Stepped on the main list gives 0 below 5, 4 below 15, 5 below 25, 6 below 100, 7 below
          // 250, and 8 from 250 up.
          if (baseRank < 5)
          {
            target = 0;
            break;
          }
          if (baseRank < 15)
          {
            target = 4;
            break;
          }
          if (baseRank < 25)
          {
            target = 5;
            break;
          }
          if (baseRank < 100)
          {
            target = 6;
            break;
          }
          target = baseRank >= 250 ? 8 : 7;
          break;
        case PlayerTier.RecordBased:
          // Same test as for juniors, but the blend factor is 0.75 for older players and 0.5 for
          // younger ones; otherwise the target is 75% of the base. Example: base 100 and best 61
          // give 80 for a younger player.
          target = (float) bank.BestRank <= (float) baseRank * 0.75f ? (int) ((float) (bank.BestRank + baseRank) * (age >= this.OldAgeEnd ? 0.75f : 0.5f)) : (int) ((float) baseRank * 0.75f);
          break;
      }
    }
    // Except when Discipline is 1, targets above 55 go through RoundUpMagnitude in three bands:
    // above 200, from 100 to 200, and from 56 to 99. Each result is then reduced by one, and
    // smaller targets stay as computed.
    if (competitor.Discipline != 1)
    {
      if (target > 200)
        target = RoundUpMagnitude(target, 2, 1) - 1;
      else if (target >= 100)
        target = RoundUpMagnitude(target, 3, 5) - 1;
      else if (target > 55)
        target = RoundUpMagnitude(target, 2, 5) - 1;
    }
    // The ceiling ignores the tier: base × factor + offset, capped at ActiveCount - 50, then the
    // same banded rounding. Example: base 21 for a younger player gives 27.3 + 3 = 30.3, which
    // truncates to 30 and needs no rounding.
    ceiling = Mathf.Min((int) ((float) baseRank * factor + offset), this.ActiveCount - 50);
    if (ceiling > 200)
      ceiling = RoundUpMagnitude(ceiling, 2, 1) - 1;
    else if (ceiling >= 100)
      ceiling = RoundUpMagnitude(ceiling, 3, 5) - 1;
    else if (ceiling > 55)
      ceiling = RoundUpMagnitude(ceiling, 2, 5) - 1;
  }

  /// <summary>
  /// Returns a career's year range in outputs 1 and 2. The first year is the earlier of
  /// BirthAndCareerDates index 2 plus 14 and index 4, raised to at least StartYear. The last year
  /// is index 4 plus index 5, lowered to at most ShownYear.
  /// </summary>
  internal void UpdateCareerSliders(ScriptHost.ScriptCall call)
  {
    int playerNum = Mathf.Clamp(call.Args.GetInt(0), 0, this.PlayerCount3 - 1);
    CPlayerBnk bank = this.GetPlayerBank(playerNum);
    int firstYear = Mathf.Max(Mathf.Min((int) bank.BirthAndCareerDates[2] + 14, (int) bank.BirthAndCareerDates[4]), (int) this.Calendar.StartYear);
    int lastYear = Mathf.Min((int) bank.BirthAndCareerDates[4] + (int) bank.BirthAndCareerDates[5], (int) this.Calendar.ShownYear);
    call.Args.GetOutput(1).Set((float) firstYear);
    call.Args.GetOutput(2).Set((float) lastYear);
  }

  /// <summary>
  /// Writes one week of a player's tournament history into the named section. The arguments are
  /// player, weeks back (0 to 51), competition, counted-flag bit, tour, year and section name. The
  /// current season reads the player bank's Gear slots. Any other year reads WeekMatchStates after
  /// RefreshSeats has filled them.
  /// </summary>
  internal void WriteTournamentEntry(ScriptHost.ScriptCall call)
  {
    int playerNum = Mathf.Clamp(call.Args.GetInt(0), 0, this.PlayerCount3 - 1);
    int weeksBack = Mathf.Clamp(call.Args.GetInt(1), 0, 51);
    int compet = Mathf.Clamp(call.Args.GetInt(2), 0, 1);
    int countedBit = Mathf.Clamp(call.Args.GetInt(3), 0, 1);
    // A year index equal to StartOffset is the current season. Earlier years are rebuilt into
    // WeekMatchStates by RefreshSeats.
    int yearIndex = Mathf.Clamp(call.Args.GetInt(5) - (int) this.Calendar.StartYear, 0, (int) this.Calendar.StartOffset);
    string keyName = call.Args.GetString(6);
    IniFile.CSection section = ConfigStore.Config.GetSection(keyName, true, false);
    TourLevel tour = (TourLevel) Mathf.Clamp(call.Args.GetInt(4), 0, 1);
    Competitor competitor = this.GetPlayer(playerNum);
    // An inactive player's current season is also rebuilt through RefreshSeats.
    bool currentYear = yearIndex == (int) this.Calendar.StartOffset && competitor.Active;
    if (!currentYear)
      this.RefreshSeats(playerNum, yearIndex, compet);
    // The displayed week wraps into 1 to 52. A past year's slots run back from week 52 (slot 0)
    // to week 1 (slot 51), so the base of 53 shows weeksBack 0 (slot 51) as week 1.
    int week = FixedMath.Modulo((currentYear ? (int) this.Calendar.Week : 53) + weeksBack - 1, 52) + 1;
    // Example with current week 10: weeksBack 0 gives (10 + 0 - 1) mod 52 + 1 = 10, and weeksBack
    // 45 gives 54 mod 52 + 1 = 3.
    section.SetNumber("Week", (double) week, ConfigStore.Config);
    // weekIndex runs from 51 down to 0 as weeksBack grows. A current-season junior reads one slot
    // later, so weeksBack 0 has no slot and is written as a last-year row with no tournament.
    int weekIndex = 51 - weeksBack;
    if (currentYear && competitor.Compet[compet].IsJunior && ++weekIndex >= 52)
    {
      section.SetNumber("LastYear", 1.0, ConfigStore.Config);
      section.SetNumber("Tournament", -1.0, ConfigStore.Config);
    }
    else
    {
      MatchState entry = currentYear ? this.GetPlayerBank(playerNum).Gear[compet][weekIndex] : this.WeekMatchStates[weekIndex];
      int lastWeek = currentYear ? (int) this.Calendar.Week - 1 : 51;
      // Slots at or past lastWeek count as the previous season. With current week 10, lastWeek is
      // 9, so slots 9 to 51 get LastYear 1. Their CareerYear is the previous year unless the entry
      // is Ready and its tournament falls in week 1.
      if (weekIndex >= lastWeek)
      {
        section.SetNumber("LastYear", 1.0, ConfigStore.Config);
        if (entry.HasFlag(MatchState.MatchFlags.Ready) && entry.Seed != -1 && (int) this.Tournaments[(int) entry.Seed].Week == 1)
          section.SetNumber("CareerYear", (double) ((int) this.Calendar.StartYear + yearIndex), ConfigStore.Config);
        else
          section.SetNumber("CareerYear", (double) ((int) this.Calendar.StartYear + yearIndex - 1), ConfigStore.Config);
      }
      else
      {
        section.SetNumber("LastYear", 0.0, ConfigStore.Config);
        section.SetNumber("CareerYear", (double) ((int) this.Calendar.StartYear + yearIndex), ConfigStore.Config);
      }
      section.SetNumber("EntryPos", (double) (entry.Pos[(int) tour][0] + 1), ConfigStore.Config);
      section.SetNumber("RacePos", (double) (entry.Pos[(int) tour][1] + 1), ConfigStore.Config);
      // No tournament is written when the slot has no seed, or for doubles when no partner was
      // recorded.
      if (entry.Seed == -1 || compet == 1 && entry.Partner < (sbyte) 0)
      {
        section.SetNumber("Tournament", -1.0, ConfigStore.Config);
      }
      else
      {
        TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(entry.Seed);
        TournamentScheduler.CategoryInfo category = this.Categories[(int) info.Category];
        // GetRoundCode turns the lost round into a display code, with the Ready flag passed as the
        // qualifying flag and Pinned as the override.
        int roundCode = this.GetRoundCode((int) entry.LostRound, entry.HasFlag(MatchState.MatchFlags.Ready), compet, info, false, 0, entry.HasFlag(MatchState.MatchFlags.Pinned));
        section.SetNumber("LostRound", (double) roundCode, ConfigStore.Config);
        section.SetNumber("TrnBnkNum", (double) entry.Seed, ConfigStore.Config);
        section.SetNumber("TrnQualif", entry.HasFlag(MatchState.MatchFlags.Ready) ? 1.0 : 0.0, ConfigStore.Config);
        if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
          section.SetText("Tournament", category.Rules.GetLabel(false), ConfigStore.Config);
        else
          section.SetText("Tournament", info.Name, ConfigStore.Config);
        section.SetNumber("EntryPoints", (double) entry.Points[(int) tour][0], ConfigStore.Config);
        section.SetNumber("RacePoints", (double) entry.Points[(int) tour][1], ConfigStore.Config);
        // Counted reads Blocked for tour 0 and Marked otherwise, at the bit chosen by argument 3.
        // A set bit is written as 0 and a clear one as -1.
        bool counted = entry.HasFlagAt(tour == (TourLevel) 0 ? MatchState.MatchFlags.Blocked : MatchState.MatchFlags.Marked, (BitOffset) countedBit);
        section.SetNumber("Counted", counted ? 0.0 : -1.0, ConfigStore.Config);
        section.SetNumber("Prize", (double) entry.Gain, ConfigStore.Config);
        section.SetText("PrizeF", ConfigStore.FormatPrice(entry.Gain, " $"), ConfigStore.Config);
        // Forced is 1 only for an entry without the Ready flag in a category with ForcedRank.
        section.SetNumber("Forced", !entry.HasFlag(MatchState.MatchFlags.Ready) && category.ForcedRank ? 1.0 : -1.0, ConfigStore.Config);
        section.SetFlag("Junior", category.Tour == TourLevel.Junior, ConfigStore.Config);
        // Singles stops here. Doubles adds the partner's last name when there is a partner, and
        // always writes the partner number.
        if (compet != 1)
          return;
        if (entry.Partner != (sbyte) -1)
        {
          CPlayerBnk partnerBank = this.GetPlayerBank((int) entry.Partner);
          section.SetText("Partner", partnerBank.LastName, ConfigStore.Config);
        }
        section.SetNumber("PartnerNum", (double) entry.Partner, ConfigStore.Config);
      }
    }
  }

  /// <summary>
  /// Maps a round number to a display code. Negative rounds give -1 and pinned entries give 23.
  /// Qualifying rounds map to 12 and up, and a first round at stage 1 maps to 14. Late main-draw
  /// rounds are counted back from roundCount, so the last round becomes 9. All other rounds are
  /// returned unchanged.
  /// </summary>
  internal int GetRoundCode(
    int round,
    bool qualif,
    int compet,
    TournamentScheduler.TournamentInfo info,
    bool useBracket = false,
    int stage = 0,
    bool pinned = false)
  {
    if (round < 0)
      return -1;
    if (pinned)
      return 23;
    TournamentScheduler.CategoryInfo category = this.Categories[(int) info.Category];
    // Country-cup events never count as large draws. With useBracket, the draw size and round
    // count come from Brackets: index 1 for qualifying and 0 for the main draw.
    bool largeDraw = info.Draw[compet] >= (sbyte) 64 && category.LevelInfo != TournamentScheduler.CategoryKind.CountryCup;
    int roundCount = category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup | useBracket ? (int) this.Brackets[qualif ? 1 : 0].NbRound : (int) info.NbRound[compet];
    if (useBracket)
      largeDraw = this.Brackets[qualif ? 1 : 0].Phase >= (sbyte) 64;
    if (qualif)
    {
      // In qualifying, round 1 of a country cup or bracket becomes 13 and round 0 becomes 12.
      // Other rounds count down from 15 plus the qualifying round count. Example: 3 qualifying
      // rounds and round 2 give 15 - 2 + 3 = 16.
      if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup | useBracket && round == 1)
        round = 13;
      else if (round == 0)
        round = 12;
      else
        round = 15 - round + (useBracket ? roundCount : (int) category.Qualif[compet].NbRound);
    }
    else if (!useBracket && round == 1 && stage == 1)
      round = 14;
    else if (!useBracket && (int) category.Group != 0 && roundCount - round <= 0 && round < 7)
    {
      // Group categories shift rounds from roundCount up to 6 by the group rounds, draw / 2 - 2.
      // Example: draw 8, roundCount 3 and round 3 give groupRounds 2 and code 9 - (3 + 2 - 3) = 7.
      int groupRounds = (int) info.Draw[compet] / 2 - 2;
      round = 9 - (roundCount + groupRounds - round);
    }
    else if (round > 3 + (largeDraw ? 1 : 0) && round <= 7)
      round = 9 - (roundCount - round);
    // Late-round example: roundCount 7 and round 5 in a draw of 128 pass 5 > 4 and give 9 - (7 -
    // 5) = 7. In a smaller draw, round 4 already qualifies.
    return round;
  }

  /// <summary>
  /// Writes a player's win, loss, title and prize totals. Mode runs from 0 to 3: mode % 2 picks the
  /// stats period, and modes 2 and 3 write per-category columns instead of totals. Period 0 for a
  /// year other than the current one is rebuilt by RefreshSeats and read from QualifGroups; every
  /// other case reads the competitor's own Stats.
  /// </summary>
  internal void WriteTitleStats(ScriptHost.ScriptCall call)
  {
    int playerNum = Mathf.Clamp(call.Args.GetInt(0), 0, this.PlayerCount3 - 1);
    int mode = Mathf.Clamp(call.Args.GetInt(1), 0, 3);
    int compet = call.Args.GetInt(2) & 1;
    int yearIndex = Mathf.Clamp(call.Args.GetInt(4) - (int) this.Calendar.StartYear, 0, (int) this.Calendar.StartOffset);
    string keyName = call.Args.GetString(5);
    TourLevel tour = (TourLevel) Mathf.Clamp(call.Args.GetInt(3), 0, 1);
    bool byCategory = mode >= 2;
    IniFile.CSection section = ConfigStore.Config.GetSection(keyName, true, false);
    int period = mode % 2;
    bool rebuild = period == 0 && yearIndex != (int) this.Calendar.StartOffset;
    if (rebuild)
      this.RefreshSeats(playerNum, yearIndex, compet);
    Competitor competitor = this.GetPlayer(playerNum);
    TournamentScheduler.CompetRound stats = rebuild ? this.QualifGroups[(int) tour][compet] : competitor.Compet[compet].Stats[(int) tour][period];
    if (byCategory)
    {
      // There are ten categories. Their keys are built as TitleCat01 to TitleCat10, with WinCat
      // and LossCat numbered the same way, and each key goes through Localizer.Translate.
      for (int index = 0; index < 10; ++index)
        section.SetNumber(Localizer.Translate("TitleCat" + (index + 1).ToString("D2")), (double) stats.StatFlags[index], ConfigStore.Config);
      for (int index = 0; index < 10; ++index)
        section.SetNumber(Localizer.Translate("WinCat" + (index + 1).ToString("D2")), (double) stats.Winners[index], ConfigStore.Config);
      for (int index = 0; index < 10; ++index)
        section.SetNumber(Localizer.Translate("LossCat" + (index + 1).ToString("D2")), (double) stats.Losers[index], ConfigStore.Config);
    }
    else
    {
      int wins = 0;
      for (int index = 0; index < 10; ++index)
        wins += (int) stats.Winners[index];
      section.SetNumber("Wins", (double) wins, ConfigStore.Config);
      int losses = 0;
      for (int index = 0; index < 10; ++index)
        losses += (int) stats.Losers[index];
      section.SetNumber("Losses", (double) losses, ConfigStore.Config);
      // ClassifyCategory gives how many leading categories count toward AtpTitles; the rest, up to
      // index 9, count as OtherTitles. Example: a result of 4 sums StatFlags 0 to 3 into AtpTitles
      // and 4 to 9 into OtherTitles.
      sbyte mainCategories = (sbyte) this.ClassifyCategory(tour);
      int mainTitles = 0;
      for (int index = 0; index < (int) mainCategories; ++index)
        mainTitles += (int) stats.StatFlags[index];
      section.SetNumber("AtpTitles", (double) mainTitles, ConfigStore.Config);
      int otherTitles = 0;
      for (int index = (int) mainCategories; index <= 9; ++index)
        otherTitles += (int) stats.StatFlags[index];
      section.SetNumber("OtherTitles", (double) otherTitles, ConfigStore.Config);
    }
    section.SetNumber("Prize", (double) stats.Gain, ConfigStore.Config);
    section.SetText("PrizeF", ConfigStore.FormatPrice(stats.Gain, " $"), ConfigStore.Config);
    // For a rebuilt past year, Rank comes from the first rebuilt week slot. Otherwise period 0
    // reads rank kind 1 and period 1 reads rank kind 0.
    if (rebuild)
      section.SetNumber("Rank", (double) (this.WeekMatchStates[0].Pos[(int) tour][0] + 1), ConfigStore.Config);
    else
      section.SetNumber("Rank", (double) (competitor.Compet[compet].Rank[(int) tour][period == 0 ? 1 : 0].Pos + 1), ConfigStore.Config);
  }

  /// <summary>
  /// Finds the start of the page holding the first human-seat player in RankTables[0] and writes it
  /// to slot -1. Argument 2 is the page size, and nothing happens unless argument 3 is 0. Example:
  /// a first human at row 57 with page size 20 gives 57 - 17 = 40. When no human is found, 0 is
  /// written.
  /// </summary>
  internal void FixPartnerLimit(ScriptHost.ScriptCall call)
  {
    int compet = call.Args.GetInt(0) & 1;
    int rankKind = call.Args.GetInt(1) & 1;
    int start = call.Args.GetInt(3);
    TourLevel tour = (TourLevel) Mathf.Clamp(call.Args.GetInt(4), 0, 1);
    if (start != 0)
      return;
    int index;
    // Team ranking: at most 200 rows are scanned, each naming a pairing. A -1 row or a pairing
    // missing a player ends the search as not found, and a human in either slot counts as found.
    if (compet == 1 && rankKind == 1)
    {
      for (index = 0; index < 200; ++index)
      {
        if ((int) this.RankTables[0][index].Counts[(int) tour][compet][rankKind] == -1)
        {
          index = 200;
          break;
        }
        TournamentScheduler.Pairing pairing = this.Pairings[(int) tour][this.RankTables[0][index].Counts[(int) tour][compet][rankKind]];
        if (pairing.FirstPlayer == -1 || pairing.SecondPlayer == -1)
        {
          index = 200;
          break;
        }
        if (this.IsHumanSeat((int) pairing.FirstPlayer) || this.IsHumanSeat((int) pairing.SecondPlayer))
        {
          int pageSize = call.Args.GetInt(2);
          call.Args.SetValue((double) (index - index % pageSize), -1);
          break;
        }
      }
      if (index != 200)
        return;
      call.Args.SetValue(0.0, -1);
    }
    else
    {
      // Other rankings: up to ActiveCount rows are scanned, and a loop counter equal to
      // ActiveCount means no human was found.
      for (index = 0; index < this.ActiveCount; ++index)
      {
        int playerNum = (int) this.RankTables[0][index].Counts[(int) tour][compet][rankKind];
        if (this.IsHumanSeat(playerNum))
        {
          int pageSize = call.Args.GetInt(2);
          call.Args.SetValue((double) (index - index % pageSize), -1);
          break;
        }
      }
      if (index != this.ActiveCount)
        return;
      call.Args.SetValue(0.0, -1);
    }
  }

  /// <summary>
  /// Moves the current player of a script list one step in direction and writes the new player
  /// number back to slot -1. There are three paths: list positions in a filtered or ranked
  /// selection, a direct search by team position for the doubles team ranking, and table positions
  /// for other rankings. With argument 6 set, stepping repeats until it reaches an IsVeteran player
  /// or the starting player.
  /// </summary>
  internal void SortPlayerBatch(ScriptHost host, ref int callIndex, int direction, ref bool done, ref int result)
  {
    ScriptHost.ScriptCall call = host.Calls[callIndex];
    int current = call.Args.GetInt(-1);
    int compet = call.Args.GetInt(3);
    int rankKind = call.Args.GetInt(4);
    bool skipInactive = call.Args.GetBool(6);
    int original = current;
    int firstSeen = -1;
    TourLevel tour = (TourLevel) Mathf.Clamp(call.Args.GetInt(5), 0, 1);
    // Argument 7 is optional; without it the placing is the enum's default value.
    TournamentScheduler.Placing placing = call.Args.Count <= 7 ? default (TournamentScheduler.Placing) : (TournamentScheduler.Placing) call.Args.GetInt(7);
    bool first = true;
    bool restore = false;
    // Competition 2 is treated as 0.
    if (compet == 2)
      compet = 0;
    this.SortPlayersByRank(tour, 0, compet, rankKind);
    while (true)
    {
      int previous = current;
      // Selection lists: the current player's index in the list, or 0 if the player is absent, is
      // stepped by Localizer.ExecuteCall and then mapped back to a player number.
      if (placing == TournamentScheduler.Placing.Invalid || this.FilteredCount >= 0 && (compet != 1 || rankKind != 1))
      {
        int count;
        short[] indexes;
        if (this.FilteredCount >= 0)
        {
          count = this.FilteredCount;
          indexes = this.FilteredIndexes;
        }
        else
        {
          count = this.RankedCount;
          indexes = this.CachedSelection;
        }
        int index;
        for (index = 0; index < count && (int) indexes[index] != current; ++index)
        {
        }
        int listPos = index >= count ? 0 : index;
        call.Args.SetValue((double) listPos, -1);
        Localizer.ExecuteCall(host, ref callIndex, direction, ref done, ref result);
        current = call.Args.GetInt(-1);
        CAssert.Check(current >= 0 && current < count, "");
        current = (int) indexes[current];
      }
      else if (compet == 1 && rankKind == 1)
      {
        // Team ranking: among active players of the tour (only juniors on the junior tour), picks
        // the nearest team position beyond the current one in direction, with ties broken by
        // player number. A current player without a team position moves among unranked players by
        // singles position instead.
        CAssert.Check(!skipInactive, "");
        int currentPos = (int) this.GetPlayer(current).Compet[compet].Rank[(int) tour][rankKind].Pos;
        int currentSinglePos = (int) this.GetPlayer(current).Compet[compet].Rank[(int) tour][0].Pos;
        int slot;
        int found = -1;
        int foundPos = -1;
        for (slot = 0; slot < this.ActiveCount; ++slot)
        {
          int candidate = (int) this.ActiveIndices[slot];
          CAssert.Check(candidate != -1, "");
          Competitor competitor = this.GetPlayer(candidate);
          TournamentScheduler.RankEntry rank = competitor.Compet[compet].Rank[(int) tour][rankKind];
          TournamentScheduler.RankEntry singleRank = competitor.Compet[compet].Rank[(int) tour][0];
          if ((tour != TourLevel.Junior || this.GetPlayerBank(candidate).Junior) && ((int) rank.Pos != -1 || currentPos == -1))
          {
            int pos = (int) rank.Pos;
            int singlePos = (int) singleRank.Pos;
            bool better;
            // Forward takes a later position, or the same position with a higher number, keeping
            // the closest one. Example: with the current player at 5 and candidates at 6, 9 and 5
            // with a higher number, the one at 5 is chosen.
            if (direction >= 0)
              better = currentPos == -1
                ? pos == -1 && singlePos > currentSinglePos && (foundPos == -1 || singlePos < foundPos)
                : (pos > currentPos || pos == currentPos && candidate > current) && (foundPos == -1 || pos < foundPos || pos == foundPos && candidate < found);
            else
              better = currentPos == -1
                ? pos == -1 && singlePos < currentSinglePos && (foundPos == -1 || singlePos > foundPos)
                : (pos < currentPos || pos == currentPos && candidate < current) && (foundPos == -1 || pos > foundPos || pos == foundPos && candidate > found);
            if (better)
            {
              found = candidate;
              foundPos = currentPos == -1 ? singlePos : pos;
            }
          }
        }
        // With nothing beyond, forward from a ranked player first moves to the earliest unranked
        // player in singles order. Failing that, it wraps to the lower player number of the first
        // team pairing, or, when the team table's first row is -1, of the first two singles rows
        // (first junior on the junior tour).
        if (found == -1)
        {
          if (direction >= 0)
          {
            if (currentPos != -1)
            {
              for (slot = 0; slot < this.ActiveCount; ++slot)
              {
                int candidate = (int) this.RankTables[0][slot].Counts[(int) tour][compet][0];
                if ((tour != TourLevel.Junior || this.GetPlayerBank(candidate).Junior) && (int) this.GetPlayer(candidate).Compet[1].Rank[(int) tour][rankKind].Pos == -1)
                {
                  found = candidate;
                  break;
                }
              }
            }
            if (found == -1)
            {
              if ((int) this.RankTables[0][0].Counts[(int) tour][compet][rankKind] != -1)
              {
                TournamentScheduler.Pairing pairing = this.Pairings[(int) tour][this.RankTables[0][0].Counts[(int) tour][compet][rankKind]];
                found = Mathf.Min((int) pairing.FirstPlayer, (int) pairing.SecondPlayer);
              }
              else
              {
                found = Mathf.Min((int) this.RankTables[0][0].Counts[(int) tour][compet][0], (int) this.RankTables[0][1].Counts[(int) tour][compet][0]);
                if (tour == TourLevel.Junior)
                {
                  for (slot = 0; slot < this.ActiveCount; ++slot)
                  {
                    int candidate = (int) this.RankTables[0][slot].Counts[(int) tour][compet][0];
                    if (this.GetPlayerBank(candidate).Junior)
                    {
                      found = candidate;
                      break;
                    }
                  }
                }
              }
            }
          }
          else
          {
            // Backward with nothing found keeps the active player with the highest team position.
            // When the current player is ranked, the scan stops at the first unranked player, and
            // the result becomes the last singles row (the last junior on the junior tour).
            for (slot = 0; slot < this.ActiveCount; ++slot)
            {
              int candidate = (int) this.ActiveIndices[slot];
              if (tour != TourLevel.Junior || this.GetPlayerBank(candidate).Junior)
              {
                int pos = (int) this.GetPlayer(candidate).Compet[1].Rank[(int) tour][rankKind].Pos;
                if (currentPos == -1 || pos != -1)
                {
                  if (foundPos == -1 || pos > foundPos)
                  {
                    found = candidate;
                    foundPos = pos;
                  }
                }
                else
                  break;
              }
            }
            if (slot < this.ActiveCount)
            {
              found = (int) this.RankTables[0][this.ActiveCount - 1].Counts[(int) tour][compet][0];
              if (tour == TourLevel.Junior)
              {
                for (slot = this.ActiveCount - 1; slot >= 0; --slot)
                {
                  int candidate = (int) this.RankTables[0][slot].Counts[(int) tour][compet][0];
                  if (this.GetPlayerBank(candidate).Junior)
                  {
                    found = candidate;
                    break;
                  }
                }
              }
            }
          }
        }
        CAssert.Check(found != -1, "");
        current = found;
      }
      else
      {
        // Order holds the table position of the player.
        current = (int) this.GetPlayer(current).Compet[compet].Rank[(int) tour][rankKind].Order;
        // A missing position trips an assertion, and the walk restarts from the top row.
        if (current == -1)
        {
          CAssert.Check(false, "");
          current = (int) this.RankTables[0][0].Counts[(int) tour][compet][rankKind];
        }
        call.Args.SetValue((double) current, -1);
        Localizer.ExecuteCall(host, ref callIndex, direction, ref done, ref result);
        current = call.Args.GetInt(-1);
        // The stepped position is clamped to 0..PlayerCount4 and mapped back through the same
        // table.
        CAssert.Check(current >= 0 && current < this.PlayerCount4, "");
        current = Mathf.Clamp(current, 0, this.PlayerCount4);
        current = (int) this.RankTables[0][current].Counts[(int) tour][compet][rankKind];
        // The first player reached is remembered. Reaching that player again means the walk has
        // cycled without stopping, so the original player is restored.
        if (first)
        {
          firstSeen = current;
          first = false;
        }
        else if (current == firstSeen)
        {
          restore = true;
          break;
        }
      }
      // Without skipInactive, one step ends the walk. With it, only an IsVeteran player or the
      // starting player stops the walk, and a step that does not move restores the original
      // player.
      if (!skipInactive || this.GetPlayer(current).Compet[0].IsVeteran || current == original)
        break;
      if (current == previous)
      {
        restore = true;
        break;
      }
    }
    if (restore)
      current = original;
    call.Args.SetValue((double) current, -1);
  }
}
