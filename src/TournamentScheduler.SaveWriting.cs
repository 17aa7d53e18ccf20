/*
 * Rebuilds, for one player, year and mode, a table of weekly ranking positions and tournament
 * results, and writes the world-tour save as a sequence of tagged chunks. RefreshSeats fills the
 * shared static cutoffs and PairBuffer arrays and the WeekMatchStates and QualifGroups fields from
 * rank tables and archived draws. SaveWorld fills CurrentSave first and then calls WriteChunk in a
 * fixed order, starting with the header. WriteChunk frames each chunk with an id, a length and a
 * result byte. FixLockedSaves rewrites only the header chunk of existing save files, and
 * PushRecent keeps a newest-first list of saved paths.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class TournamentScheduler
{
  /// <summary>
  /// Results depend only on the three arguments plus the scheduler's rank tables, archives and
  /// calendar. Every output is left in fields, so callers read WeekMatchStates, QualifGroups and
  /// cutoffs after the call.
  /// </summary>
  internal void RefreshSeats(int player, int year, int mode)
  {
    // A repeat call with the same player, year and mode returns at once. The three values are
    // cached before any work is done, so a call that throws partway through still counts as done.
    if (player == this.PhaseIndex && year == this.SavedGroupIndex && mode == this.TieCount)
      return;
    this.PhaseIndex = player;
    this.SavedGroupIndex = year;
    this.TieCount = mode;
    ArrayUtil.ckc<short>(TournamentScheduler.cutoffs, (short) -1);
    Competitor competitor = this.GetPlayer(player);
    CPlayerBnk cplayerBnk = this.GetPlayerBank(player);
    ArrayUtil.ckh<TournamentScheduler.BankSnapshot>(TournamentScheduler.PairBuffer);
    // Every weekly state and every group counter is reset, so the tallies below count only the
    // tournaments replayed by this call.
    foreach (MatchState state in this.WeekMatchStates)
      state.Reset();
    foreach (TournamentScheduler.CompetRound[] rounds in this.QualifGroups)
    {
      foreach (TournamentScheduler.CompetRound round in rounds)
        round.Reset();
    }
    // Pass 0 reads the previous year (year - 1) and pass 1 reads this year. A negative year, as in
    // pass 0 for year 0, is skipped, and its entries keep their reset values.
    for (int index1 = 0; index1 < 2; ++index1)
    {
      int index2 = year - 1;
      int num1 = index1 == 0 ? 0 : 1;
      int index3 = index2 + num1;
      if (index3 >= 0)
      {
        for (int index4 = 0; index4 < 2; ++index4)
          TournamentScheduler.PairBuffer[index4] = this.FindRankTable(player, (TourLevel) (sbyte) index4, index3);
        int num2;
        int num3;
        int num4;
        if (index1 == 0)
        {
          num2 = 51;
          num3 = 50;
          num4 = num2;
          // Only the previous year's last two groups are kept: num4 51 goes to cutoff column 1 and
          // num4 50 to column 2. The loop ends when num4 reaches 49.
          for (int index4 = 1; num4 >= num3; ++index4)
          {
            for (int index5 = 0; index5 < 2; ++index5)
              TournamentScheduler.cutoffs[index5, index4] = TournamentScheduler.PairBuffer[index5] != null ? TournamentScheduler.PairBuffer[index5].Groups[num4][mode][0].Pos : (short) -1;
            --num4;
          }
        }
        else
        {
          num2 = 0;
          num3 = 51;
          num4 = num2;
          // Week w of this year goes to WeekMatchStates[w + 1]. Week 51 has no slot there, so it goes to
          // cutoff column 0, and WeekMatchStates[0] is only cleared here and filled below.
          for (int index4 = num3; num4 <= num3; --index4)
          {
            // index4 runs from 51 down to 0 while num4 runs from 0 up to 51, so slot s from 1 to
            // 51 receives Groups[52 - s]: slot 1 gets group 51 and slot 51 gets group 1. index4 51
            // pairs with num4 0, which fills cutoff column 0 from group 0. Slot numbers therefore
            // count back from the year's end, the same way num2 does below.
            MatchState state = this.WeekMatchStates[(index4 + 1) % 52];
            // LostRound, Seed and Partner are cleared for all 52 slots, slot 0 included. The
            // forced-rank step below may set Seed and LostRound again.
            state.LostRound = -1;
            state.Seed = -1;
            state.Partner = (sbyte) -1;
            if (index4 + 1 >= 52)
            {
              for (int index5 = 0; index5 < 2; ++index5)
                TournamentScheduler.cutoffs[index5, 0] = TournamentScheduler.PairBuffer[index5] != null ? TournamentScheduler.PairBuffer[index5].Groups[num4][mode][0].Pos : (short) -1;
            }
            else
            {
              for (int index5 = 0; index5 < 2; ++index5)
              {
                // Each slot keeps two positions per tour level, read from entries 0 and 1 of the
                // group. cutoffs keep only entry 0.
                for (int index6 = 0; index6 < 2; ++index6)
                  state.Pos[index5][index6] = TournamentScheduler.PairBuffer[index5] != null ? TournamentScheduler.PairBuffer[index5].Groups[num4][mode][index6].Pos : (short) -1;
              }
            }
            ++num4;
          }
        }
      }
    }
    // WeekMatchStates[0] is the start-of-year position. It comes from the live competitor in the first week of
    // the year before StartOffset, from next year's week 0 table for earlier years, and otherwise
    // from this year's week 51 table.
    if (year == this.Calendar.StartOffset - 1 && this.Calendar.Week == (sbyte) 1)
    {
      for (int index1 = 0; index1 < 2; ++index1)
      {
        for (int index2 = 0; index2 < 2; ++index2)
          this.WeekMatchStates[0].Pos[index1][index2] = competitor.Active ? competitor.Compet[mode].Rank[index1][index2].Pos : (short) -1;
      }
    }
    else if (year < this.Calendar.StartOffset)
    {
      for (int index1 = 0; index1 < 2; ++index1)
      {
        TournamentScheduler.PairBuffer[index1] = this.FindRankTable(player, (TourLevel) (sbyte) index1, year + 1);
        for (int index2 = 0; index2 < 2; ++index2)
          this.WeekMatchStates[0].Pos[index1][index2] = TournamentScheduler.PairBuffer[index1] != null ? TournamentScheduler.PairBuffer[index1].Groups[0][mode][index2].Pos : (short) -1;
      }
    }
    else
    {
      for (int index1 = 0; index1 < 2; ++index1)
      {
        TournamentScheduler.PairBuffer[index1] = this.FindRankTable(player, (TourLevel) (sbyte) index1, year);
        for (int index2 = 0; index2 < 2; ++index2)
          this.WeekMatchStates[0].Pos[index1][index2] = TournamentScheduler.PairBuffer[index1] != null ? TournamentScheduler.PairBuffer[index1].Groups[51][mode][index2].Pos : (short) -1;
      }
    }
    // Replays every tournament twice, once per pass. index2 carries a week slot from one iteration
    // into a repeat of the same tournament, and -1 means there is none.
    for (int index1 = 0; index1 < 2; ++index1)
    {
      int index2 = -1;
      for (int index3 = 0; index3 < this.TournamentCount; ++index3)
      {
        TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(index3);
        TournamentScheduler.CategoryInfo category = this.Categories[(int) tournament.Category];
        // Outside CountryCup, pass 0 needs NbRound[mode] != 0 and pass 1 needs a nonzero
        // Qualif[mode].Draw. CountryCup always enters pass 0, and enters pass 1 only when
        // Brackets[0].NbRound - DavisRound is at most Qualif[0].NbRound.
        if (category.LevelInfo != TournamentScheduler.CategoryKind.CountryCup ? (index1 != 0 ? category.Qualif[mode].Draw != 0 : tournament.NbRound[mode] != 0) : (index1 == 0 || this.Brackets[0].NbRound - tournament.DavisRound <= this.Categories[(int) tournament.Category].Qualif[0].NbRound))
        {
          int index4 = year;
          // num1 is the week the result counts in. It is the tournament week minus 1 for pass 1
          // outside CountryCup, and otherwise the week plus DrawSeeds[pass] minus 1. For example,
          // week 10 with DrawSeeds[0] = 1 gives 10 in pass 0 and 9 in a non-CountryCup pass 1.
          int num1 = tournament.Week + (index1 != 0 && category.LevelInfo != TournamentScheduler.CategoryKind.CountryCup ? -1 : (int) tournament.DrawSeeds[index1] - 1);
          // A week beyond 52 is read from the previous year's archive. In the StartOffset year, a
          // week later than the calendar's current week has not been played yet and is skipped.
          if (num1 > 52)
            --index4;
          else if (year == this.Calendar.StartOffset && num1 > (int) this.Calendar.Week)
            continue;
          int num2;
          // num2 is the slot counted back from the year's end, computed with FixedMath.dbb on 52 -
          // num1. On a repeat it takes the carried index2 (52 or 53) instead, and the archive year
          // steps back by one.
          if (index2 == -1)
          {
            num2 = FixedMath.dbb(52 - num1, 52);
          }
          else
          {
            num2 = index2;
            --index4;
            index2 = -1;
          }
          // The archive year must not be negative, and the tournament must be held in calendar
          // year StartYear plus index4.
          if (index4 >= 0 && tournament.IsActiveYear(index4 + (int) this.Calendar.StartYear))
          {
            TournamentScheduler.BracketNode node = tournament.DrawSettings[mode][index1];
            BinaryStream archive = this.Archives[index4];
            BinaryStream.efh((int) node.MatchCounts[index4]);
            int num3 = -1;
            int numPlayer1;
            // Scans the archived entries for the player in column Cut. If the player did not take
            // part, the loop ends at NbPlayer and nothing is recorded for this tournament.
            for (numPlayer1 = 0; numPlayer1 < (int) node.NbPlayer && archive.efl((int) node.Cut, numPlayer1) != player; ++numPlayer1)
            {
              // In mode 1 a match in the Threshold column also counts. num3 then takes that
              // entry's Cut value, and from here on any slot holding num3 is treated as the
              // player's side.
              if (mode == 1 && archive.efl((int) node.Threshold, numPlayer1) == player)
              {
                num3 = archive.efl((int) node.Cut, numPlayer1);
                break;
              }
            }
            if (numPlayer1 != (int) node.NbPlayer)
            {
              int index5 = numPlayer1;
              // index5 is the player's slot in round 0 of the rebuilt draw. num4 is the round
              // where the bracket walk starts, and -1 means points were already awarded and no
              // walk is done.
              TournamentScheduler.Fixture fixture = this.BuildDraw(index3, mode, index1 != 0, index4, 0, false);
              int num4 = 0;
              if (category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination)
              {
                // The walk starts at round Draw[mode] / 2 - 1, which is round 3 for a draw of 8.
                // num6 is the number of matches in that round, taken from the difference between
                // consecutive Rounds offsets.
                int num5 = (int) tournament.Draw[mode] / 2 - 1;
                int num6 = (int) fixture.Rounds[num5 + 1] - (int) fixture.Rounds[num5];
                for (numPlayer1 = 0; numPlayer1 < num6 * 2; ++numPlayer1)
                {
                  int num7 = (int) fixture.Match[(int) fixture.Rounds[num5] + (numPlayer1 >> 1)].Player[numPlayer1 & 1];
                  if (player == num7 || mode == 1 && num3 == num7)
                    break;
                }
                // If the player is not among the 2 * num6 slots of that round, points are awarded
                // with 10 in the argument that otherwise carries the rounds reached, and no walk
                // follows. Otherwise the slot that was found replaces index5.
                if (numPlayer1 == num6 * 2)
                {
                  this.AwardPoints(player, num2, index4, fixture, 10, true, false);
                  num4 = -1;
                }
                else
                {
                  index5 = numPlayer1;
                  this.GetPlayerBank(player).IsActive = true;
                  num4 = num5;
                }
                // Matches before that round's first index are tallied as wins or losses for the
                // player's side. Matches the side was not in are ignored.
                for (int index6 = 0; index6 < (int) fixture.Rounds[num5]; ++index6)
                {
                  TournamentScheduler.Match2 match = fixture.Match[index6];
                  int num8 = (int) match.Player[(int) match.Winner];
                  int num9 = (int) match.Player[(int) match.Winner ^ 1];
                  if (num8 == player || mode == 1 && num8 == num3)
                    ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Winners[(int) (sbyte) category.TypeRank];
                  else if (num9 == player || mode == 1 && num9 == num3)
                    ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Losers[(int) (sbyte) category.TypeRank];
                }
              }
              else if (category.LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
              {
                int num5;
                // Both branches come to Brackets[0].NbRound - DavisRound, because pass 1 adds back
                // the gap between the round counts of brackets 0 and 1. For example, 5 rounds with
                // DavisRound 3 gives 2.
                if (index1 != 0)
                  num5 = (int) this.Brackets[index1].NbRound - (int) tournament.DavisRound + ((int) this.Brackets[0].NbRound - (int) this.Brackets[index1].NbRound);
                else
                  num5 = (int) this.Brackets[0].NbRound - (int) tournament.DavisRound;
                // Only a value of 1 calls MarkTeamWinners. CountryCup awards points directly and
                // tallies every match of the fixture, so num4 = -1 skips the walk.
                if (num5 == 1)
                  this.MarkTeamWinners(index4, index1 != 0);
                cplayerBnk.IsActive = true;
                this.AwardPoints(player, num2, index4, fixture, num5, true, false);
                num4 = -1;
                for (int index6 = 0; index6 < (int) fixture.NbMatch; ++index6)
                {
                  TournamentScheduler.Match2 match = fixture.Match[index6];
                  int num6 = (int) match.Player[(int) match.Winner];
                  int num7 = (int) match.Player[(int) match.Winner ^ 1];
                  if (num6 == player || mode == 1 && num6 == num3)
                    ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Winners[(int) (sbyte) category.TypeRank];
                  else if (num7 == player || mode == 1 && num7 == num3)
                    ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Losers[(int) (sbyte) category.TypeRank];
                }
              }
              // Each round halves index5 before using it, so slots 2k and 2k+1 share match k. Slot
              // 5 meets match 2 in round 0, match 1 in round 1 and match 0 in round 2. IsActive
              // starts false here and becomes true only when the player's side beats a real
              // opponent.
              if (num4 != -1)
              {
                cplayerBnk.IsActive = false;
                int num5;
                for (numPlayer1 = num4; numPlayer1 < (int) fixture.NbRound; ++numPlayer1)
                {
                  int num6 = numPlayer1;
                  int num7 = numPlayer1 + 1;
                  index5 >>= 1;
                  TournamentScheduler.Match2 match = fixture.Match[(int) fixture.Rounds[numPlayer1] + index5];
                  // A match with no winner yet does nothing, and the walk moves on to the next
                  // round.
                  if ((int) match.Winner != -1)
                  {
                    int num8 = (int) match.Player[(int) match.Winner];
                    int num9 = (int) match.Player[(int) match.Winner ^ 1];
                    // A negative winner marks an empty match. Both sides must then be empty, and
                    // the walk stops.
                    if (num8 < 0)
                    {
                      CAssert.Check(num9 < 0, "");
                      break;
                    }
                    if (num8 == player || mode == 1 && num8 == num3)
                    {
                      // A win over a negative opponent advances the walk but counts no win and
                      // leaves IsActive as it is.
                      if (num9 >= 0)
                      {
                        cplayerBnk.IsActive = true;
                        ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Winners[(int) (sbyte) category.TypeRank];
                      }
                      // Winning the last round awards NbRound, one more than any losing round
                      // index can give.
                      if (numPlayer1 == (int) fixture.NbRound - 1)
                        this.AwardPoints(player, num2, index4, fixture, num7, true, false);
                    }
                    else
                    {
                      CAssert.Check(num9 == player || mode == 1 && num9 == num3, "");
                      if (num9 == player || mode == 1 && num9 == num3)
                      {
                        // On a loss the round index num6 is passed as the rounds reached, so a
                        // loss in round 0 gives 0.
                        bool hasDrawnNextYear = false;
                        if (category.LevelInfo == TournamentScheduler.CategoryKind.Consolation)
                        {
                          // In a Consolation draw, losing in round NbRound - 2 and then winning
                          // the second match of the last round raises the value by one. It also
                          // sets the flag passed to AwardPoints.
                          if (numPlayer1 == (int) fixture.NbRound - 2)
                          {
                            match = fixture.Match[(int) fixture.Rounds[numPlayer1 + 1] + 1];
                            if ((int) match.Winner != -1 && (int) match.Player[(int) match.Winner] == player)
                            {
                              ++num6;
                              hasDrawnNextYear = true;
                            }
                          }
                        }
                        num5 = num6;
                        this.AwardPoints(player, num2, index4, fixture, num5, true, hasDrawnNextYear);
                        ++this.QualifGroups[(int) (sbyte) category.Tour][fixture.Seeded].Losers[(int) (sbyte) category.TypeRank];
                        break;
                      }
                      // A match the player's side is not in ends the walk without any award.
                      break;
                    }
                  }
                }
              }
              // The forced-rank step applies only in pass 0 and only to slots inside the year,
              // that is num2 below 52.
              if (index1 == 0 && category.ForcedRank && num2 < 52)
              {
                MatchState state = this.WeekMatchStates[num2];
                int num5 = (int) (1 + tournament.DrawSeeds[index1]);
                int num6;
                // num6 is the player's tour position num5 slots further back. It comes from
                // WeekMatchStates while that slot is below 52, and otherwise from cutoffs column
                // num2 + num5 - 52. With num2 51 and num5 2 that is column 1, the previous year's
                // group 51.
                if (num2 < 52 - num5)
                  num6 = (int) this.WeekMatchStates[num2 + num5].Pos[(int) (sbyte) category.Tour][0];
                else
                  num6 = (int) TournamentScheduler.cutoffs[(int) (sbyte) category.Tour, num2 + num5 - 52];
                // The step is skipped when that position is -1. Outside DoubleElimination it is
                // also skipped when the position is at or above SeedRanks[mode]. Inside
                // DoubleElimination it is skipped unless the slot's Seed already equals the
                // fixture's BnkNum.
                if (num6 == -1 || num6 >= (int) tournament.SeedRanks[mode] && category.LevelInfo != TournamentScheduler.CategoryKind.DoubleElimination || category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination && state.Seed != (int) fixture.BnkNum)
                  continue;
                state.Set(category.GetSurfaceKind());
                // Seed and LostRound are filled only while Seed is still -1, so the first
                // tournament to reach here keeps them.
                if ((int) state.Seed == -1)
                {
                  state.Seed = fixture.BnkNum;
                  state.LostRound = (sbyte) 11;
                }
              }
              // A pass 1 result landing in slot 0 or 1 is replayed. index3 steps back so the same
              // tournament runs again, using slot 52 or 53 and the previous archive year.
              if (num2 <= 1 && index1 != 0)
              {
                --index3;
                index2 = 52 + num2;
              }
              else
                index2 = -1;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// A save counts as locked when its Entries field is negative.
  /// </summary>
  internal bool Locked(TournamentScheduler.NameTable save) => (int) save.Entries < 0;

  /// <summary>
  /// Scans the .sav files that FileUtil.ehv returns for the profile folder and for its Wta/
  /// subfolder. Only files whose first header value is 18688 are loaded into CurrentSave, which
  /// overwrites whatever CurrentSave held before. Tagged saves get Seeds and Level24 XORed with
  /// -3207 and their header chunk written again at offset 0. Applying the same XOR a second time
  /// restores the values.
  /// </summary>
  internal void FixLockedSaves(bool locked = true)
  {
    for (int index1 = 0; index1 < 2; ++index1)
    {
      string path1 = GameSettings.m_Profile;
      if (index1 != 0)
        path1 += "Wta/";
      foreach (string path in FileUtil.ehv(path1, "*.sav", true, false, false, false))
      {
        ushort num1 = 0;
        int num2 = 0;
        int length = 0;
        FileUtil file = FileUtil.ehl(path, FileAccess.ReadWrite, true);
        if (file != null)
        {
          file.ele(ref num1, ref num2, ref length);
          if ((int) num1 == 18688)
          {
            this.CurrentSave.Load(file, length);
            // The XOR of the two booleans is true exactly when the file's current lock state
            // differs from the one requested.
            if (this.CurrentSave.Label == TournamentScheduler.MatchSaveTag && this.Locked(this.CurrentSave) ^ locked)
            {
              this.CurrentSave.Seeds = (short) ((int) this.CurrentSave.Seeds ^ -3207);
              this.CurrentSave.Level24 = (short) ((int) this.CurrentSave.Level24 ^ -3207);
              file.ejd(0L, SeekOrigin.Begin);
              // The length read from the file is passed as the slot. Since file is not matchFile,
              // the header goes through WriteChunk's staging buffer and is re-framed.
              this.WriteChunk(file, EChunk.etl, length);
            }
          }
          file.Close();
        }
      }
    }
  }

  /// <summary>
  /// Keeps ExtraNames ordered newest first. When active differs from isDirty, the array goes to
  /// ArrayUtil.ckh with no shift. Otherwise entries shift down one place, the last entry is
  /// dropped, and any moved copy of path becomes null. For example, pushing B onto [A,B,C] gives
  /// [B,A,null].
  /// </summary>
  internal void PushRecent(string path, bool active)
  {
    if (active != this.isDirty)
    {
      ArrayUtil.ckh<string>(this.ExtraNames);
      this.isDirty = active;
    }
    else
    {
      for (int index = this.ExtraNames.Length - 1; index > 0; --index)
      {
        this.ExtraNames[index] = this.ExtraNames[index - 1];
        if (this.ExtraNames[index] == path)
          this.ExtraNames[index] = (string) null;
      }
    }
    this.ExtraNames[0] = path;
  }

  /// <summary>
  /// Returns false when the game is quitting, the file can't be created or a chunk write throws. It
  /// returns true on success, or for SaveKind.Negative, which stops after the match save and the
  /// Localizer call without writing the world file.
  /// </summary>
  internal bool SaveWorld(string fileName = "WT_Current.Sav", TournamentScheduler.SaveKind kind = TournamentScheduler.SaveKind.Zero)
  {
    if (CGameTe.IsQuitting)
      return false;
    if (!ConfigStore.Config.ena("WT_Intern", "DoNotImport", false))
      this.LoadWorldTour(false, "WorldTour");
    // With kind Zero, a set InMatch flag plus a successful reload of LastLoaded.match promote the
    // save to Positive, so a match file is written as well.
    if (kind == TournamentScheduler.SaveKind.Zero && ConfigStore.Config.ena("WT_Sav", "InMatch", false) && LoadMatchFile("LastLoaded.match", true))
      kind = TournamentScheduler.SaveKind.Positive;
    // InMatch records whether a match file went with this save, and the next call reads it back.
    if (kind != TournamentScheduler.SaveKind.Zero)
    {
      SaveMatch(fileName, true);
      ConfigStore.Config.eni("WT_Sav", "InMatch", 1.0);
    }
    else
      ConfigStore.Config.eni("WT_Sav", "InMatch", 0.0);
    string path = GameSettings.cnq(fileName, this.IsActive ? "WTA" : (string) null);
    Localizer.djy("WT_Sav", path, false, (string) null, false, true, true, false);
    if (kind == TournamentScheduler.SaveKind.Negative)
      return true;
    FileUtil file = FileUtil.eid(path);
    if (file == null)
    {
      Debug.LogWarningFormat("Warning: can't create Savefile '{0}' for WorldTour !!\n", (object) path);
      return false;
    }
    // The Save lock is held from here on. Both the success path and the failure path call
    // ThreadLocks.dyr with the same kind before returning.
    ThreadLocks.Enter(LockKind.Save);
    this.PushRecent(path, this.IsActive);
    CoachState coach = this.Teams[0];
    this.CurrentSave.Reset();
    // Takes the first player, in order up to PlayerCount2, whose competition has a StartRound in
    // either tier. That fixture's round, qualif, tier and bank go into the header. If no player
    // has one, the values left by Reset stay.
    for (int index = 0; index < this.PlayerCount2; ++index)
    {
      Competitor competitor = this.GetPlayerAt(index, -1);
      int c;
      for (c = 0; c < 2; ++c)
      {
        if (competitor.Compet[c].StartRound != (sbyte) -1)
        {
          TournamentScheduler.Fixture fixture = this.Brackets2[(int) competitor.Compet[c].StartRound][c];
          this.CurrentSave.Round = fixture.Round;
          this.CurrentSave.Qualif = fixture.Qualif;
          this.CurrentSave.Tier = (sbyte) c;
          this.CurrentSave.TrnBnkNum = fixture.BnkNum;
          break;
        }
      }
      if (c < 2)
        break;
    }
    CPlayerBnk cplayerBnk = this.GetBankAt(0, -1);
    this.CurrentSave.Label = TournamentScheduler.MatchSaveTag;
    this.CurrentSave.Name = cplayerBnk.Name;
    this.CurrentSave.Category3 = cplayerBnk.cls;
    this.CurrentSave.Subcategory = cplayerBnk.clt;
    this.CurrentSave.Time = DateTime.Now;
    this.CurrentSave.LastYear = (short) this.Calendar.ShownYear;
    this.CurrentSave.Week = (sbyte) this.Calendar.ShownWeek;
    // A DayOfWeek of 8 or more is stored as 1.
    this.CurrentSave.Day = this.Calendar.DayOfWeek >= (sbyte) 8 ? (sbyte) 1 : (sbyte) this.Calendar.DayOfWeek;
    this.CurrentSave.Sets = (sbyte) 1;
    // These counts must be set before the first WriteChunk, because Entries bounds the euh chunk.
    this.CurrentSave.Level24 = (short) this.TournamentCount;
    this.CurrentSave.Seeds = (short) this.FirstNewPlayerIndex;
    this.CurrentSave.Entries = (short) this.PlayerCount3;
    this.CurrentSave.Wildcards = (short) this.PlayerCount2;
    this.CurrentSave.Qualifiers = (short) this.CreatedHumanCount;
    this.CurrentSave.Duration = (short) this.day;
    this.CurrentSave.MaxPlayer = (short) this.PlayerCount4;
    this.CurrentSave.Wta = this.IsActive;
    this.CurrentSave.Service.CopyFrom(this.Alert);
    this.CurrentSave.GameMode = this.GameMode3;
    this.CurrentSave.FirstYear = (short) this.Calendar.StartYear;
    this.CurrentSave.MaxYear = (short) TournamentScheduler.MaxYear2;
    this.CurrentSave.Flags = GameSettings.ComparableBuild(GameSettings.m_GameSubBuild);
    this.CurrentSave.SecondFlags = GameSettings.ComparableBuild(this.BuildNumber);
    this.CurrentSave.Revision = (short) this.FormatByTour[this.TourIndex];
    this.CurrentSave.YearSpan = (short) this.Calendar.StartOffset;
    // The counts must match, because euc and eug index Teams[0].PlayerStates with the same slots
    // used for PlayerCount2.
    CAssert.Check(this.PlayerCount2 == (int) coach.PlayerCount, "");
    try
    {
      // The header is written with slot -1. Chunk order fixes the file layout, so a reader must
      // expect the same sequence.
      this.WriteChunk(file, EChunk.etl, -1);
      this.WriteChunk(file, EChunk.etm, 0);
      this.WriteChunk(file, EChunk.etn, 0);
      this.WriteChunk(file, EChunk.eto, 0);
      this.WriteChunk(file, EChunk.etp, 0);
      this.WriteChunk(file, EChunk.etq, 0);
      this.WriteChunk(file, EChunk.etr, 0);
      this.WriteChunk(file, EChunk.ets, 0);
      this.WriteChunk(file, EChunk.ett, 0);
      this.WriteChunk(file, EChunk.etv, 0);
      this.WriteChunk(file, EChunk.etx, 0);
      this.WriteChunk(file, EChunk.etw, 0);
      this.WriteChunk(file, EChunk.etz, 0);
      this.WriteChunk(file, EChunk.etu, 0);
      this.WriteChunk(file, EChunk.euh, 0);
      this.WriteChunk(file, EChunk.eua, 0);
      int num;
      // Writes one eub chunk per week index from 0 to GetWeekCount() - 1, the same count that etu
      // uses for Archives.
      for (int index = 0; index < (num = this.GetWeekCount()); ++index)
        this.WriteChunk(file, EChunk.eub, index);
      this.WriteChunk(file, EChunk.eud, 0);
      this.WriteChunk(file, EChunk.eue, 0);
      this.WriteChunk(file, EChunk.ety, 0);
      this.WriteChunk(file, EChunk.euf, 0);
      // Each player gets an euc chunk followed by an eug chunk, interleaved.
      for (int index = 0; index < this.PlayerCount2; ++index)
      {
        this.WriteChunk(file, EChunk.euc, index);
        this.WriteChunk(file, EChunk.eug, index);
      }
      file.Close();
      ThreadLocks.dyr(LockKind.Save);
    }
    catch (Exception ex)
    {
      // On failure the partial file is closed, FileUtil.eim is called on its path, and
      // SavEnoughSpace is set to 0.
      Debug.LogWarningFormat("Warning: can't write to Savefile '{0}' (disk full ? => {1})\n", (object) path, (object) ex);
      file.Close();
      FileUtil.eim(path);
      ConfigStore.Config.eni("WT_Intern", "SavEnoughSpace", 0.0);
      ThreadLocks.dyr(LockKind.Save);
      return false;
    }
    // Only the default file name clears SaveCorrupted.
    if (fileName == "WT_Current.Sav")
      ConfigStore.Config.eni("Game", "SaveCorrupted", 0.0);
    return true;
  }

  /// <summary>
  /// Counts StartOffset + 1 weeks, one fewer when the calendar week is 0. StartOffset 3 gives 4 in
  /// week 5 and 3 in week 0.
  /// </summary>
  internal int GetWeekCount()
  {
    int weeks = this.Calendar.StartOffset;
    if (this.Calendar.Week == (sbyte) 0)
      --weeks;
    return weeks + 1;
  }

  /// <summary>
  /// Writes one chunk as a short id, an int data length, a byte from the last Save or Serialize
  /// result, and then the data. Chunks with no such call leave that byte 0. The method always
  /// returns true, and errors surface as exceptions.
  /// </summary>
  internal bool WriteChunk(FileUtil file, EChunk chunk, int slot = 0, object data = null)
  {
    int num1;
    // Any target other than matchFile is staged through matchFile, a memory file created once with
    // a 2621440 size argument and rewound on later calls. Writing straight to matchFile instead
    // patches the length in place.
    if (file != this.matchFile)
    {
      num1 = 0;
      if (this.matchFile == null)
        this.matchFile = FileUtil.eif("MemFile", false, FileAccess.Write, 2621440, -1);
      else
        this.matchFile.ejd(0L, SeekOrigin.Begin);
    }
    else
      num1 = 1;
    FileUtil target = file;
    long num2 = 0;
    int num3 = 0;
    // The direct path keeps in num2 the position of a placeholder length and result byte, to patch
    // once the data is written.
    if (num1 != 0)
    {
      file.ekg((short) chunk);
      num2 = file.ejg();
      file.eki(0);
      file.eko((byte) 0);
    }
    else
      file = this.matchFile;
    switch (chunk)
    {
      case EChunk.etl:
        num3 = this.CurrentSave.Save(file, slot);
        break;
      case EChunk.etm:
        for (int index = 0; index < TournamentScheduler.MaxYear2; ++index)
          file.ekm(this.GroupSeeds[this.TourIndex][index]);
        break;
      case EChunk.etn:
        num3 = this.Calendar.Serialize(file);
        break;
      case EChunk.eto:
        num3 = this.ActiveSchedule.Serialize(file);
        break;
      case EChunk.etp:
        for (int index = 0; index < this.PlayerCount3; ++index)
          num3 = this.GetPlayer(index).Save(file);
        break;
      case EChunk.etq:
        for (int index1 = 0; index1 < this.Pairings.Length; ++index1)
        {
          for (int index2 = 0; index2 < this.Pairings[index1].Length; ++index2)
            num3 = this.Pairings[index1][index2].Serialize(file);
        }
        break;
      case EChunk.etr:
        for (int index = 0; index < this.Brackets.Length; ++index)
          num3 = this.Brackets[index].Serialize(file);
        break;
      case EChunk.ets:
        for (int index1 = 0; index1 < this.Brackets2.Length; ++index1)
        {
          for (int index2 = 0; index2 < this.Brackets2[index1].Length; ++index2)
            num3 = this.Brackets2[index1][index2].Serialize(file);
        }
        break;
      case EChunk.ett:
        for (int index1 = 0; index1 < this.AltSlots.Length; ++index1)
        {
          for (int index2 = 0; index2 < this.AltSlots[index1].Length; ++index2)
            num3 = this.AltSlots[index1][index2].Serialize(file);
        }
        break;
      case EChunk.etv:
        for (int index = 0; index < 100; ++index)
        {
          TournamentScheduler.CategoryInfo category = this.Categories[index];
          if (category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination)
          {
            // Walks the tournaments of each DoubleElimination category along the ggq chain. Each
            // SetScores row is prefixed by its length as a byte, and a -1 short ends the chunk.
            for (TournamentScheduler.TournamentInfo tournament = category.ggq as TournamentScheduler.TournamentInfo; tournament != null; tournament = tournament.ggq as TournamentScheduler.TournamentInfo)
            {
              file.ekg((short) tournament.VictoryCupId);
              file.ekg((short) tournament.Num);
              for (int index1 = 0; index1 < tournament.SetScores.Length; ++index1)
              {
                file.eko((byte) tournament.SetScores[index1].Length);
                for (int index2 = 0; index2 < tournament.SetScores[index1].Length; ++index2)
                  num3 = tournament.SetScores[index1][index2].Serialize(file);
              }
            }
          }
        }
        file.ekg((short) -1);
        break;
      case EChunk.etx:
        for (int index = 0; index < this.Agendas.Length; ++index)
          num3 = this.Agendas[index].Save(file);
        break;
      case EChunk.etw:
        num3 = this.Teams[0].Save(file);
        break;
      case EChunk.etz:
        num3 = TournamentScheduler.EvolutionTable.eev(file);
        break;
      case EChunk.eua:
        file.ekg((short) this.ActiveCount);
        for (int index = 0; index < this.ActiveCount; ++index)
          file.ekg(this.ActiveIndices[index]);
        break;
      case EChunk.eub:
        // slot selects the week. Each of the two databases writes its ranking count as a short
        // before its rankings.
        file.eko((byte) slot);
        for (int index1 = 0; index1 < 2; ++index1)
        {
          file.ekg((short) this.ActivePlayerDb[index1][slot].Rankings.Length);
          for (int index2 = 0; index2 < this.ActivePlayerDb[index1][slot].Rankings.Length; ++index2)
            num3 = this.ActivePlayerDb[index1][slot].Rankings[index2].Save(file);
        }
        break;
      case EChunk.ety:
        for (int index1 = 0; index1 < this.ActiveCount; ++index1)
        {
          int index2 = (int) this.ActiveIndices[index1];
          // Only players below FirstNewPlayerIndex are written: five skills from 37, then skills
          // 24 and 25, then the condition and fatigue levels.
          if (index2 < this.FirstNewPlayerIndex)
          {
            CPlayerBnk cplayerBnk = this.GetPlayerBank(index2);
            for (int index3 = 0; index3 < 5; ++index3)
              file.ekf(cplayerBnk.Skill[37 + index3]);
            file.ekf(cplayerBnk.Skill[24]);
            file.ekf(cplayerBnk.Skill[25]);
            file.ekf(cplayerBnk.ConditionLevel);
            file.ekf(cplayerBnk.FatigueLevel);
          }
        }
        break;
      case EChunk.euc:
        file.eko((byte) slot);
        num3 = this.GetPlayerBank((int) this.Teams[0].PlayerStates[slot].TourNum).Save(file, false);
        break;
      case EChunk.eug:
        file.eko((byte) slot);
        CPlayerBnk cplayerBnk1 = this.GetPlayerBank((int) this.Teams[0].PlayerStates[slot].TourNum);
        for (int index1 = 0; index1 < cplayerBnk1.Gear.Length; ++index1)
        {
          // Every row is walked with the length of Gear[0].
          for (int index2 = 0; index2 < cplayerBnk1.Gear[0].Length; ++index2)
            num3 = cplayerBnk1.Gear[index1][index2].Save(file);
        }
        break;
      case EChunk.eud:
        int num4 = 0;
        // Both passes use the same test. Pass 0 only counts banks with a non-empty RankPerYear and
        // writes that count; pass 1 writes each such bank's index and career data, so the count
        // matches the entries.
        for (int index1 = 0; index1 < 2; ++index1)
        {
          for (int index2 = 0; index2 < this.ActivePlayerCount; ++index2)
          {
            CPlayerBnk cplayerBnk2 = this.GetPlayerBank(index2);
            if (cplayerBnk2.CareerData.RankPerYear != null && cplayerBnk2.CareerData.RankPerYear.Length != 0)
            {
              if (index1 != 0)
              {
                file.ekg((short) index2);
                num3 = cplayerBnk2.CareerData.Save(file);
              }
              else
                ++num4;
            }
          }
          if (index1 == 0)
          {
            file.ekg((short) num4);
            Debug.LogFormat("\tNbEvolved = {0:D}\n", (object) num4);
          }
        }
        break;
      case EChunk.eue:
        // Writes the banks after the created humans. PlayerCount3 500, FirstNewPlayerIndex 480 and
        // CreatedHumanCount 5 give 15 banks, 485 to 499.
        int num5 = this.PlayerCount3 - (this.FirstNewPlayerIndex + this.CreatedHumanCount);
        file.ekg((short) num5);
        for (int index = 0; index < num5; ++index)
          num3 = this.GetPlayerBank(this.FirstNewPlayerIndex + this.CreatedHumanCount + index).Save(file, false);
        break;
      case EChunk.euf:
        for (int index = 0; index < this.CountryCount2; ++index)
          file.ekg(this.Countries[index].Duration);
        break;
      case EChunk.etu:
        for (int index = 0; index < this.GetWeekCount(); ++index)
          file.eiz(this.Archives[index].iwp);
        break;
      case EChunk.euh:
        // The count is capped by CurrentSave.Entries, which SaveWorld sets to PlayerCount3, and
        // the same count applies to every row of ArchiveRanks.
        int count = Mathf.Min(this.ArchiveRanks[0].Length, (int) this.CurrentSave.Entries);
        file.ekg((short) count);
        for (int index1 = 0; index1 < this.ArchiveRanks.Length; ++index1)
        {
          for (int index2 = 0; index2 < count; ++index2)
            file.ekg((short) this.ArchiveRanks[index1][index2]);
        }
        break;
    }
    if (num1 != 0)
    {
      long num6 = file.ejg();
      file.ejh(num2);
      // The length excludes the 4-byte length and the 1-byte result. A placeholder at 2 with data
      // ending at 107 gives 107 - 2 - 4 - 1 = 100. The position then returns to the end so the
      // next chunk follows.
      int num7 = (int) (num6 - num2 - 4L - 1L);
      file.eki(num7);
      file.eko((byte) num3);
      file.ejh(num6);
    }
    else
    {
      target.ekg((short) chunk);
      // The staging buffer was rewound to 0, so its position after the data is the data length.
      // Only that many bytes are copied, so leftovers from a longer earlier chunk are not.
      int num6 = (int) file.ejg();
      target.eki(num6);
      target.eko((byte) num3);
      file.ejd(0L, SeekOrigin.Begin);
      FileCopier.elj(file.ixo, target.ixo, num6);
    }
    return true;
  }
}
