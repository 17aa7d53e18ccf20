/*
 * Works out the layout of every tournament draw, sums those layouts into per-year stream sizes and
 * checksums, switches the scheduler between the two tours, and reads country, travel, money,
 * injury, sponsor and trainer settings from text and INI files. LoadTournament points Categories
 * and Tournaments at one tour and counts its Country Cup tournaments into Brackets[0].NbRound,
 * which BuildBracketLayout then reads when deciding which brackets exist. BuildBracketLayout fills
 * each BracketNode with round, match and player counts plus offsets into a block whose total size
 * ends in Flags. FillChecksumRange adds up those Flags values per year to give each bracket its
 * start offset in MatchCounts, folds key fields into a checksum and sizes Archives. LoadIniData
 * builds the country lookups that FindCountryIndex reads.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler {

    /// <summary>
    /// For each tournament and each of its four DrawSettings entries, indexed [qual][sex], fills in
    /// the set, round, player and match counts. It then lays out that bracket's data block by
    /// turning a running size into the offsets RankLimit, Cut, Limit, Threshold, Offset, Bias,
    /// Weight2, Delta, Prize and Score2, and stores the total size in Flags. Country Cup brackets
    /// depend on Brackets[0].NbRound, which LoadTournament sets, so that call must come first.
    /// </summary>
    internal void BuildBracketLayout() // compute nb of matches and nb of sets
    {
        int l, r, z;
        int nmatch = 0;

        // SetCurrentEntry gives the TournamentInfo for this index, and Categories supplies its
        // category settings.
        for(int year = 0; year < TournamentCount; year++) {
            int sex;
            TournamentScheduler.TournamentInfo tt = SetCurrentEntry(year);
            TournamentScheduler.CategoryInfo te = Categories[tt.Category];

            for(int qual = 0; qual < 2; qual++) {
                for(sex = 0; sex < 2; sex++) {
                    TournamentScheduler.BracketNode gs = tt.DrawSettings[qual][sex];

                    // Country Cup entries with sex 0 are always laid out. The other Country Cup
                    // entry is laid out only when the cup rounds left after DavisRound fit in the
                    // qualifying rounds. For example, 4 cup rounds, DavisRound 2 and
                    // Qualif[0].NbRound 2 give 2 ≤ 2, so it is kept. In other categories, a
                    // qualifying entry with Draw 0 or a main entry with NbRound 0 has no bracket
                    // and is skipped.
                    if(te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup) {
                        if(sex == 0 || Brackets[0].NbRound - tt.DavisRound <= Categories[tt.Category].Qualif[0].NbRound) {
                            // keep the calculation below
                        } else {
                            continue;
                        }
                    } else if(sex != 0 && te.Qualif[qual].Draw == 0 || sex == 0 && tt.NbRound[qual] == 0) {
                        continue;
                    }

                    // This stores a count n that is later turned into 2n − 1, so NbSetRound 3
                    // becomes 5. Qualifying brackets outside the Country Cup always get 2, which
                    // becomes 3.
                    gs.NbSet[0] = (byte)(sex == 0 || te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup ? te.NbSetRound : 2);
                    gs.NbSet[1] = (byte)(sex == 0 || te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup ? te.NbSetFinal : 2);

                    int n2;
                    if(te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup) { // Country Cup match
                        TournamentScheduler.Bracket2 ccm = Brackets[sex];
                        gs.NbRound = 1;
                        // A Country Cup bracket is a single round. For example, Phase 16 with qual
                        // 0 gives n2 = 8 × 4 = 32. With qual 1 it gives 8.
                        n2 = (ccm.Phase >> 1) * (qual == 0 ? 4 : 1);
                        if(sex != 0 && tt.DavisRound < Categories[tt.Category].Qualif[0].NbRound)
                            n2 >>= 1;
                        // Continuing with n2 = 32, DavisRound 1 and sex 0: NbPlayer = 64 >> 1 =
                        // 32, NbMatch = 16, NbSubDraw = 16 / 4 = 4 and NbSubRound = 32 >> 1 = 16.
                        gs.NbPlayer = (byte)((n2 << 1) >> (tt.DavisRound - sex));
                        gs.NbMatch = (byte)(gs.NbPlayer >> 1);
                        gs.NbSubDraw = (byte)(gs.NbMatch / (qual == 0 ? 4 : 1));
                        gs.NbSubRound = (byte)(gs.NbPlayer >> gs.NbRound);
                        // Rounds[l] is the index of the first match of round l; each round has half
                        // the matches of the previous one.
                        for(l = r = 0; l <= gs.NbRound; l++) {
                            gs.Rounds[l] = (byte)r;
                            r += gs.NbMatch >> l;
                        }
                    } else {
                        // n2 feeds the shared Rounds loop below. The DoubleElimination branch
                        // leaves it at 0 because it fills Rounds itself and skips that loop.
                        n2 = 0;
                        gs.NbSubDraw = 1;
                        if(sex != 0) { // qualif

                            // For a qualifying draw, NbMatch adds up the matches of each round.
                            // For example, 32 players over 3 rounds gives n2 = 16 and NbMatch = 16
                            // + 8 + 4 = 28.
                            gs.NbRound = te.Qualif[qual].NbRound;
                            gs.NbPlayer = (byte)ComputeDrawSize(te.Qualif[qual].Draw, te.Qualif[qual].NbRound, qual, tt);
                            n2 = gs.NbPlayer >> 1;
                            gs.NbMatch = 0;
                            for(r = 0; r < gs.NbRound; r++) {
                                gs.NbMatch += (byte)(n2 >> r);
                            }
                            // This is the number of players left after NbRound rounds. With 32
                            // players and 3 rounds it is 32 >> 3 = 4.
                            gs.NbSubRound = (byte)(gs.NbPlayer >> gs.NbRound);
                        } else { // main draw
                            gs.NbSubRound = 1;
                            gs.NbRound = tt.NbRound[qual];
                            // Here NbPlayer/2 − 1 rounds of NbPlayer/2 matches come first,
                            // followed by a knockout stage. With Draw 8: NbMatch = 4 × 3 + 3 = 15,
                            // Rounds[0..2] = 0, 4, 8, and the knockout starts at 12. With NbRound
                            // 3 the stage rounds sit at 12, 14 and 15, and NbRound grows by 2 to
                            // 5.
                            if(te.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination) {
                                gs.NbPlayer = (byte)tt.Draw[qual];
                                gs.NbMatch = (byte)((gs.NbPlayer >> 1) * ((gs.NbPlayer >> 1) - 1) + 3);
                                for(l = r = 0; l < (tt.Draw[qual] >> 1) - 1; l++) {
                                    gs.Rounds[l] = (byte)r;
                                    r += tt.Draw[qual] >> 1;
                                }
                                z = l;
                                for(l = 0; l < gs.NbRound; l++) {
                                    gs.Rounds[l + z] = (byte)r;
                                    r += 1 << (gs.NbRound - l - 2);
                                }
                                // NbRound is widened to cover the first-stage rounds as well.
                                // Later code that walks Rounds up to NbRound therefore sees every
                                // round.
                                gs.NbRound += (sbyte)((tt.Draw[qual] >> 1) - 2);
                            } else {
                                // A plain knockout main draw. For example, NbRound 5 gives 32
                                // players, 31 matches and 16 first-round matches.
                                gs.NbPlayer = (byte)(1 << gs.NbRound);
                                gs.NbMatch = (byte)((1 << gs.NbRound) - 1);
                                n2 = (byte)(1 << (gs.NbRound - 1));
                            }
                        }

                        if(te.LevelInfo != TournamentScheduler.CategoryKind.DoubleElimination) {
                            // Rounds[l] is the index of the first match of round l, and
                            // Rounds[NbRound] ends up equal to NbMatch. For 32 players: 0, 16, 24,
                            // 28, 30, 31.
                            for(l = r = 0; l <= gs.NbRound; l++) {
                                gs.Rounds[l] = (byte)r;
                                r += n2 >> l;
                                // A Consolation main draw reserves one extra match slot after the
                                // next-to-last round. For 32 players the last entry becomes 32
                                // instead of 31, and NbMatch and NbSubRound each grow by one to
                                // match.
                                if(te.LevelInfo == TournamentScheduler.CategoryKind.Consolation && sex == 0 && l == gs.NbRound - 1) {
                                    r++;
                                }
                            }
                            if(te.LevelInfo == TournamentScheduler.CategoryKind.Consolation && sex == 0) {
                                gs.NbSubRound++;
                                gs.NbMatch++;
                            }
                        }
                    }

                    // Turns the stored count n into 2n − 1, for example 3 → 5 and 2 → 3. These
                    // values size the per-match records below.
                    for(l = 0; l < 2; l++) {
                        gs.NbSet[l] = (byte)((gs.NbSet[l] << 1) - 1);
                    }
                    // From here nmatch is a running byte size. Each offset field records where its
                    // region starts inside this bracket's block, so the order of these steps
                    // decides the layout.
                    nmatch = 0;
                    gs.Bonus3 = gs.Points2 = 0;
                    // Only main draws outside the Country Cup get a 2-byte RankLimit region, at
                    // offset 0. Everywhere else RankLimit is −1, and Cut starts at 0.
                    if(sex == 0 && te.LevelInfo != TournamentScheduler.CategoryKind.CountryCup) {
                        gs.RankLimit = (short)nmatch;
                        nmatch += 2;
                    } else
                        gs.RankLimit = -1;
                    // Cut and Limit each take 2 bytes per player. For 32 players, Cut = 0 and
                    // Limit = 64, and the next region starts at 128.
                    gs.Cut = (short)nmatch;
                    nmatch += 2 * gs.NbPlayer;
                    gs.Limit = (short)nmatch;
                    nmatch += 2 * gs.NbPlayer;
                    // Only entries with qual 1 get a third 2-bytes-per-player region, at
                    // Threshold.
                    if(qual == 1) {
                        gs.Threshold = (short)nmatch;
                        nmatch += 2 * gs.NbPlayer;
                    }
                    // A Country Cup bracket adds a fixed-size region. It is 128 bytes when this
                    // tour's format is 1 and 384 otherwise.
                    if(te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup) {
                        gs.Offset = (short)nmatch;
                        if(FormatByTour[TourIndex] == 1) {
                            nmatch += 128;
                        } else {
                            nmatch += 384;
                        }
                    }
                    // DoubleElimination adds a 2-byte region per entry of 2·NbMatch − NbPlayer,
                    // then one DrawEntry per player. With 8 players and 15 matches that is 2 × 22
                    // = 44 bytes before Weight2.
                    if(te.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination) {
                        gs.Bias = (short)nmatch;
                        nmatch += 2 * ((gs.NbMatch << 1) - gs.NbPlayer);
                        gs.Weight2 = (short)nmatch;
                        nmatch += TournamentScheduler.DrawEntry.GetSize() * gs.NbPlayer;
                    }
                    // Delta takes 2 bytes per sub-round plus 4 more. Prize and Score2 both mark
                    // where the match records begin.
                    gs.Delta = (short)nmatch;
                    nmatch += 2 * gs.NbSubRound;
                    nmatch += 4;
                    gs.Prize = (short)nmatch;
                    // Bonus3 is the size of a normal match record: Match2's size plus 3 bytes per
                    // set slot. Points2 is the size of the other record kind. For sex 0 it is
                    // Match2's size plus CoachDelay; otherwise it equals Bonus3.
                    gs.Bonus3 += (short)TournamentScheduler.Match2.GetSize();
                    gs.Points2 = gs.Bonus3;
                    gs.Bonus3 += (short)(gs.NbSet[0] * 3);
                    if(sex != 0) {
                        gs.Points2 = gs.Bonus3;
                    } else {
                        gs.Points2 += CoachDelay;
                    }
                    gs.Score2 = (short)nmatch;
                    // NbSubRound records are sized Points2 and the rest Bonus3. In a 31-match main
                    // draw that means 1 record of Points2 and 30 of Bonus3.
                    nmatch += gs.Bonus3 * (gs.NbMatch - gs.NbSubRound) + gs.Points2 * gs.NbSubRound;
                    // Flags holds this bracket's total block size. FillChecksumRange adds it up
                    // per year to place brackets end to end.
                    gs.Flags = (uint)nmatch;
                }
            }
        }
    }

    /// <summary>
    /// Runs FillChecksumRange for one year into the shared ChecksumWords array and returns that
    /// array's first element.
    /// </summary>
    internal ulong ComputeChecksum(int year, int baseYear, bool update = true, int tour = -1)
    {
        FillChecksumRange(year, baseYear, 1, TournamentScheduler.ChecksumWords, update, tour);
        return ChecksumWords[0];
    }

    /// <summary>
    /// For each of up to count years from year, this sets the matching slot of checksums (indexed
    /// by year − baseYear) to a checksum of that year's active brackets. With update set, it also
    /// writes each bracket's start offset into MatchCounts and makes Archives[k] a stream of the
    /// year's total size.
    /// </summary>
    internal void FillChecksumRange(int year, int baseYear, int count, ulong[] checksums, bool update = true, int tour = -1)
    {
        // With no tour given, the current tour is used. An explicit tour is asserted to come with
        // update off, so another tour's checksum never rewrites MatchCounts or Archives.
        if(tour == -1) {
            tour = IsActive ? 1 : 0;
        } else {
            CAssert.Check(!update, "");
        }

        // Keeps k below MaxYear2. For example, MaxYear2 10, year − baseYear 8 and count 5 give
        // count 2.
        count = Mathf.Min(count, MaxYear2 - (year - baseYear));

        for(int j = 0; j < count; j++) {
            int k = year + j - baseYear;
            int n = 0;
            checksums[k] = 0;
            for(int l = 0; l < NbTournaments[tour]; l++) {

                TournamentScheduler.TournamentInfo tt = TournamentsByTour[tour][l];
                TournamentScheduler.BracketNode gs;


                // In a year when the tournament is inactive, all four of its brackets get
                // MatchCounts −1 and add nothing to the size or checksum.
                if(!tt.IsActiveYear(year + j)) {
                    if(update) {
                        for(int q = 0; q < 2; q++) {
                            for(int s = 0; s < 2; s++) {
                                tt.DrawSettings[q][s].MatchCounts[k] = -1;
                            }
                        }
                    }
                } else {

                    TournamentScheduler.CategoryInfo te = CategoriesByTour[tour][tt.Category];

                    for(int m = 0; m < 2; m++) {
                        for(int p = 0; p < 2; p++) {
                            gs = tt.DrawSettings[m][p];
                            // This is the same skip rule as in BuildBracketLayout, but it uses
                            // RoundGrid[tour, 0] as the Country Cup round count. That lets it work
                            // for a tour that is not loaded.
                            if(te.LevelInfo == TournamentScheduler.CategoryKind.CountryCup) {

                                if(p == 0 || RoundGrid[tour, 0] - tt.DavisRound <= te.Qualif[0].NbRound) {
                                    // keep the calculation below
                                } else {
                                    continue;
                                }
                            } else if(p != 0 && te.Qualif[m].Draw == 0 || p == 0 && tt.NbRound[m] == 0) {
                                continue;
                            }

                            // The bracket's data starts at the running total n, so brackets sit
                            // back to back in the year's stream in tournament and [m][p] order.
                            if(update) {
                                gs.MatchCounts[k] = n;
                            }
                            n += (int)gs.Flags;
                            ChecksumFields[0] = (uint)gs.Flags;
                            ChecksumFields[1] = (uint)gs.Bonus3;
                            ChecksumFields[2] = (uint)gs.NbMatch;
                            ChecksumFields[3] = (uint)gs.NbPlayer;

                            // Each field is folded in by rotating the 64-bit value left one bit,
                            // with bit 63 wrapping to bit 0, and then adding the field. For
                            // example, 0x8000000000000001 rotates to 0x3 before the add.
                            for(int i = 0; i < ChecksumFields.Length; i++) {
                                uint f4 = (uint)((checksums[k] >> 63) & 1);
                                checksums[k] <<= 1;
                                checksums[k] += f4 + ChecksumFields[i];
                            }
                        }
                    }
                }
            }
            // The size is logged in KB by shifting right 10 bits, so 3000 bytes shows as 2. The
            // checksum is printed as two 32-bit hex halves.
            if(update) {
                uint f1 = (uint)(checksums[k] >> 32);
                uint f2 = (uint)(checksums[k]);
                Debug.LogFormat("\tTournamentDb Size for Year {0:D} = {1:D} KB; CRC = 0x{2:X8}{3:X8}\n", new object[] { (baseYear + k), n >> 10, f1, f2 });
                // An existing archive whose length already equals n is kept. Any other archive is
                // replaced by a fresh stream of n bytes.
                if(Archives[k] == null || n != Archives[k].iwp.Length) {
                    Archives[k] = new BinaryStream(n);
                }
            }
        }

    }

    /// <summary>
    /// Drops the Rankings of every ActivePlayerDb entry, for both indices and all MaxYear2 years.
    /// </summary>
    internal void ClearGroups()
    {
        for(int j = 0; j < MaxYear2; j++) {
            for(int i = 0; i < 2; i++) {
                ActivePlayerDb[i][j].Rankings = null;
            }
        }
    }

    /// <summary>
    /// Copies the current bank array references and counts into the Saved fields so that
    /// RestoreBankState can put them back. Only the references are kept, not copies of the arrays.
    /// </summary>
    internal void SaveBankState()
    {
        SavedPlayerRecords = CupMatches;
        SavedPlayers = Players;
        SavedMatchSlots = ActiveIndices;
        SavedBankOffset = PlayerCount3;
        SavedPlayerCount = PlayerCount4;
    }

    internal void RestoreBankState() // restore bank attributes that were modified by LoadTournament
    {
        CupMatches = SavedPlayerRecords;
        Players = SavedPlayers;
        ActiveIndices = SavedMatchSlots;
        PlayerCount3 = SavedBankOffset;
        PlayerCount4 = SavedPlayerCount;
        // The Saved fields are cleared after use. A second restore without a new SaveBankState
        // would set the bank arrays to null and the counts to 0.
        SavedPlayerRecords = null;
        SavedPlayers = null;
        SavedMatchSlots = null;
        SavedBankOffset = SavedPlayerCount = 0;
    }

    /// <summary>
    /// Makes the women or men tour current. The return value is true only when the tour's players
    /// and tournaments had to be loaded from the INI files. The fixture, deadline, cache and
    /// calendar resets below happen even when the method returns early.
    /// </summary>
    internal bool LoadTournament(bool women, bool refresh = true, bool restoreBank = false, int format = -1)
    {
        int i = 0;
        for(; i < 2; i++) {
            TourFixtures[i].Year = -1;
            TourFixtures[i].Phase = -1;
            TourFixtures[i].Round = 0;
        }
        for(i = 0; i < Deadlines.Length; i++) {
            Deadlines[i].Player = -1;
        }
        ArrayUtil.ckc<short>(BracketCache, -1);
        for(i = 0; i < Calendars.Length; i++) {
            Calendars[i].Player[0] = (short)(Calendars[i].Player[1] = -1);
        }
        PhaseIndex = -1;
        // adapt is true when a format is requested and it differs from the format stored for the
        // requested tour.
        bool adapt = (format != -1) && format != FormatByTour[ConfigStore.dzl(women)];
        // Without adapt, asking again for the tour that is already active, with a bank already
        // allocated, changes nothing and returns false.
        if(!adapt && women == IsActive && CupMatches != null) {
            return false;
        }
        bool hasChanged = false;
        this.IsActive = women;
        // Tour data is read when a format change is asked for, or when this tour's tournament
        // table has not been loaded yet.
        if(adapt || TournamentsByTour[TourIndex] == null) {



            LoadPlayersAndTours(this.IsActive, false, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini", format, false);
            hasChanged = true;
        }
        // Both tours use 18 as the default start age. The old-age default is 28 for the men's tour
        // and ConditionSkill for the women's.
        DefaultCoachLevel = ConfigStore.Config.enb("WT_OldAge", this.IsActive ? "StartAgeWTA" : "StartAgeATP", this.IsActive ? 18 : 18);
        OldAgeEnd = ConfigStore.Config.enb("WT_OldAge", this.IsActive ? "OldAgeWTA" : "OldAgeATP", this.IsActive ? TournamentScheduler.ConditionSkill : 28);
        BaseSkillCap = ConfigStore.Config.ene(CountryFiles[TourIndex], "MaxPotentialAt14", 20f);
        if(refresh) {
            ConfigStore.Config.eng("WT_Static", "WTA", IsActive);
            Localizer.dle(GameSettings.cnt(), TourIndex, "Text");
            // A change in bank size clears the caches. When this tour needs more slots than
            // MaxActivePlayer, the rank tables, BankOrder and ActiveIndices are set to null so
            // they are rebuilt at the larger size further down.
            if(PlayerCounts[TourIndex] != this.PlayerCount4) { // player bank size
                ClearCaches();
            }
            if(MaxRoundsByTour[TourIndex] > this.MaxActivePlayer) { // biggest draw size
                for(i = 0; i < 8; i++) {
                    RankTables[i] = null;
                }
                BankOrder = null;
                ActiveIndices = null;
            }
        }

        this.TournamentCount = NbTournaments[TourIndex];
        this.day = FirstYearsByTour[TourIndex];
        // MaxActivePlayer only grows, so arrays sized from it fit either tour.
        MaxActivePlayer = UnityEngine.Mathf.Max(MaxActivePlayer, MaxRoundsByTour[TourIndex]);
        // FirstNewPlayerIndex is the tour's full player count. ActivePlayerCount leaves out this
        // tour's FreePlayerSlots.
        ActivePlayerCount = FirstNewPlayerIndex = NbPlayersByTour[TourIndex];
        ActivePlayerCount -= FreePlayerSlots[TourIndex];
        Categories = CategoriesByTour[TourIndex];
        Tournaments = TournamentsByTour[TourIndex];
        CurrentTournament = 0;

        // With restoreBank, the arrays saved by SaveBankState are used again. Otherwise the bank
        // points at this tour's PlayerBanks entries.
        if(restoreBank) {
            RestoreBankState();
        } else {
            PlayerCount3 = BankOffsets[TourIndex];
            PlayerCount4 = PlayerCounts[TourIndex];

            // CupMatches and Players are allocated here only when CupMatches is still null. After
            // that, ExpandPlayerBank resizes them.
            if(CupMatches == null) { // first adaptation in new game 
                CupMatches = global::ArrayFactory.CreateFcUnitArray(PlayerCount4);
                Players = new CPlayerBnk[PlayerCount4];
            }

            for(i = 0; i < PlayerCount4; i++) {
                Players[i] = PlayerBanks[TourIndex][i];
            }
        }
        // ArchiveRanks and the four PlayerRecords arrays are created once, sized from this tour's
        // bank.
        if(ArchiveRanks[0] == null) {
            for(i = 0; i < 2; i++) {
                ArchiveRanks[i] = new int[PlayerCount4];
            }
            for(i = 0; i < 4; i++) {
                PlayerRecords[i] = global::ArrayFactory.CreateBankQuotaArray(this.PlayerCount4);
            }
        }
        // This runs on first use or after the refresh step nulled ActiveIndices. It sizes
        // everything from the already-raised MaxActivePlayer and then calls ResetShuffledIds.
        if(ActiveIndices == null) {
            ActiveIndices = new short[MaxActivePlayer];
            for(i = 0; i < 8; i++) {
                RankTables[i] = global::ArrayFactory.CreateCtTimerArray(this.MaxActivePlayer);
            }
            BankOrder = new int[MaxActivePlayer];
            this.ResetShuffledIds();
        }
        ConfigStore.Config.eni("WT_Intern", "NbPlayersBnk", (double)this.FirstNewPlayerIndex);
        ConfigStore.Config.eni("WT_Intern", "FirstYear", (double)this.FirstYears[this.TourIndex]);
        ConfigStore.Config.eni("WT_Intern", "LastYear", (double)this.LastYears[this.TourIndex]);
        // Counts the tour's Country Cup tournaments into Brackets[0].NbRound. BuildBracketLayout
        // compares DavisRound against this count.
        Brackets[0].NbRound = 0;
        for(i = 0; i < TournamentCount; i++) {
            TournamentScheduler.TournamentInfo tt = SetCurrentEntry(i);
            if(Categories[tt.Category].LevelInfo == TournamentScheduler.CategoryKind.CountryCup)
                Brackets[0].NbRound++;
        }
        UnityEngine.Debug.LogFormat("\tFound {0:D} Country cup rounds for {1} Tour (Max = {2:D})\n", Brackets[0].NbRound, women ? "Women" : "Men", 7);
        ResetPending();
        return hasChanged;
    }

    /// <summary>
    /// Grows the bank arrays, keeping the existing entries and filling new slots with fresh
    /// objects. A positive minSize that already fits returns at once. A minSize of 0 or less means
    /// "grow by 25%".
    /// </summary>
    internal void ExpandPlayerBank(int minSize = -1) {
        if(minSize > 0 && minSize <= PlayerCount4) {
            return;
        }
        // For example, minSize 1000 gives 1150 slots. With no minSize and 800 players the result
        // is 1000 slots.
        int newSize = (int)(minSize > 0 ? minSize * 1.15f : PlayerCount4 * 1.25f);
        Competitor[] newBnk = new Competitor[newSize];
        CPlayerBnk[] newPoss = new CPlayerBnk[newSize];
        for(int i = 0; i < PlayerCount4; i++) {
            newBnk[i] = CupMatches[i];
            newPoss[i] = Players[i];
        }
        for(int j = PlayerCount4; j < newSize; j++) {
            newBnk[j] = new Competitor();
            newPoss[j] = new CPlayerBnk();
        }
        CupMatches = newBnk;
        Players = newPoss;
        // ArchiveRanks and PlayerRecords are rebuilt at the new size rather than copied, so their
        // old contents are not kept.
        for(int k = 0; k < 2; k++) {
            ArchiveRanks[k] = new int[newSize];
        }
        for(int l = 0; l < PlayerRecords.Length; l++) {
            PlayerRecords[l] = global::ArrayFactory.CreateBankQuotaArray(newSize);
        }
        Debug.LogFormat("Extended player bank from {0} to {1} players", PlayerCount4, newSize);
        // PlayerCount4 is updated last because the copy loop and the log message both need the old
        // count.
        PlayerCount4 = newSize;
    }

    /// <summary>
    /// Reads the country list, travel zone prices, money settings, injuries, sponsors, objectives,
    /// reputation weights and trainers. Each file that is missing or empty only logs a message, and
    /// the matching defaults or counts apply.
    /// </summary>
    internal void LoadIniData()
    {
        CountryCount2 = 0;
        GameIndex = -1;
        int len;
        // The country list is chosen by the language name from GameSettings.cnt(). When that file
        // is empty or missing, the English list is read instead.
        string fileNY = "Text/Countries_" + GameSettings.cnt() + ".txt";
        string tValue = FileUtil.ehb(fileNY, true);

        if(tValue.Length == 0) {
            Debug.LogFormat("Info: can't find Country List file '{0}' (or it's empty)\n", new object[] { fileNY });
            tValue = FileUtil.ehb("Text/Countries_English.txt", false);
            if(tValue == null) {
                Debug.LogError("Error: cannot find 'Text/Countries_English.txt'");
                return;
            }
        }

        tValue = ConfigStore.eav(tValue, true, true, true, false);
        if(tValue.Length > 0) {
            string[] lines = ConfigStore.ebh(tValue);
            for(int i = 0; i < lines.Length; i++) {
                string[] fields = ConfigStore.ebg(lines[i], ';');
                // Each line must have exactly 4 ';'-separated fields: a name, a 2-character code,
                // a 3-character code and a zone. Country slot i follows line i, so a badly
                // formatted line leaves its slot unchanged but still counts toward CountryCount2.
                if(fields.Length == 4) {
                    Countries[i].Country2 = fields[0];
                    Countries[i].FirstName = fields[1];
                    Countries[i].Venue = fields[2];
                    // Zones start at 1 in the file and at 0 in memory, so "3" is stored as 2. If
                    // parsing fails, Zone is set to 0 and not decremented.
                    if(sbyte.TryParse(fields[3], out Countries[i].Zone)) {
                        Countries[i].Zone--;
                    } else {
                        Debug.LogWarningFormat("Warning: wrong zone {0} format for country '{0}'", new object[] { Countries[i].FirstName, Countries[i].Country2 });
                    }
                    if(Countries[i].FirstName.Length != 2) {
                        Debug.LogWarningFormat("Warning: country code '{0}' is not 2 characters for country '{1}'", new object[]
                        {
                            Countries[i].FirstName,
                            Countries[i].Country2
                        });
                    } else if(Countries[i].FirstName.Equals("US", StringComparison.OrdinalIgnoreCase)) {
                        this.GameIndex = i; // Saves the position for the us one
                    }
                    if(Countries[i].Venue.Length != 3) {
                        Debug.LogWarningFormat("Warning: country code '{0}' is not 3 characters for country '{1}'", new object[]
                        {
                            Countries[i].Venue,
                            Countries[i].Country2
                        });
                    }
                } else {
                    Debug.LogWarningFormat("Warning: country info '{0}' is in incorrect format", new object[] { lines[i] });
                }
            }
            // CountryCount2 counts every line, including lines that were rejected for format.
            this.CountryCount2 = lines.Length;
        } else {
            this.CountryCount2 = 0;
        }

        // Builds three case-insensitive lookups: by name (Slow), by 2-character code (Medium) and
        // by 3-character code (ThreeLetterCode). Each one starts with "none" mapped to −1.
        for(int j = 0; j < 3; j++) {
            CountryLookups[(int)j] = new System.Collections.Generic.Dictionary<string, int> {
                {
                    "none",
                    -1
                }
            };
            for(int k = 0; k < CountryCount2; k++) {
                string key;
                switch((TournamentScheduler.CountryCode)j) {
                    case TournamentScheduler.CountryCode.Slow:
                        key = Countries[k].Country2;
                        break;
                    case TournamentScheduler.CountryCode.Medium:
                        key = Countries[k].FirstName;
                        break;
                    case TournamentScheduler.CountryCode.ThreeLetterCode:
                        key = Countries[k].Venue;
                        break;
                    default:
                        key = Countries[k].FirstName;
                        break;
                }
                if(key == null) {
                    continue;
                }
                key = key.ToLowerInvariant();
                // When a key appears twice, the first country's index is kept and the later one
                // only logs a warning.
                if(!CountryLookups[j].ContainsKey(key)) {
                    CountryLookups[j].Add(key, k);
                } else
                    Debug.LogWarningFormat("Warning: Country '{0}/{1}-{2}' is listed more than once (Previous = {3})\n", new object[] { (TournamentScheduler.CountryCode)j, k, Countries[k].Country2, Countries[CountryLookups[j][key]].Country2 });
            }
        }

        IniFile tooIni = new IniFile("Ini/Money.Ini");
        if(tooIni.bzr.clc() == 0)
            Debug.Log("Warning: file 'Ini/Money.ini' not found (or the format of this file is wrong)\n");
        int zoneCount = 0;
        int ul;
        // Reads the keys Zone001, Zone002 and so on from the Plane section, stopping at the first
        // missing one (at most 250). Each key holds tab-separated prices that go into one row of
        // DistanceMatrix.
        for(ul = 0; ul < 250; ul++) {
            string zoneKey = "Zone" + (ul + 1).ToString("D3");
            string priceList = tooIni.emz("Plane", zoneKey, string.Empty);
            if(priceList.Length == 0) {
                break;
            }
            string[] prices = ConfigStore.ebg(priceList, '\t');
            len = prices.Length;
            if(len > 250) {
                len = 250;
                UnityEngine.Debug.LogWarningFormat("Warning: too many prices for {0} in {1} (Max = {2}", new object[] { zoneKey, tooIni.hai, 250 });
            }
            for(int index = 0; index < len; index++) {
                // A price that fails to parse is stored as 0 by TryParse, and a warning is logged.
                if(!short.TryParse(prices[index], out DistanceMatrix[ul, index])) {
                    UnityEngine.Debug.LogWarningFormat("Warning: wrong price format '{0}' in {1} (Max = {2}", new object[]
                    {
                        prices[index],
                        zoneKey,
                        tooIni.hai
                    });
                }
            }
            zoneCount++;
        }
        this.HotelBasePrice = (short)tooIni.enb("Hotel", "BasePrice", 50);
        this.BaseWage = tooIni.enb("Money", "StartCash", 3000);
        this.HumanCashBonus = tooIni.enb("Money", "StartCashRich", 200000);
        this.BankAgio = tooIni.ene("Money", "BankAgio", 3.5f);
        this.EquipmentMul = tooIni.enb("Money", "EquipmentMul", 100000);
        // The Add values are kept at 1 or more.
        this.EquipmentAdd = Mathf.Max(tooIni.enb("Money", "EquipmentAdd", 100), 1);
        this.BasicNeedsMul = tooIni.enb("Money", "BasicNeedsMul", 100000);
        this.BasicNeedsAdd = Mathf.Max(tooIni.enb("Money", "BasicNeedsAdd", 100), 1);
        this.FoodBaseCost = tooIni.enb("Money", "LeisureMul", 100000);
        this.FoodCostOffset = Mathf.Max(tooIni.enb("Money", "LeisureAdd", 100), 1);
        // BankAgio is read as a percentage and turned into a compounded rate. For example, 3.5
        // becomes 1.035 raised to 0.0192308, minus 1, which is about 0.00066.
        this.BankAgio = Mathf.Pow(1f + this.BankAgio * 0.01f, 0.019230771f) - 1f;
        this.BoostFactor = tooIni.ene("Money", "JuniorExpenseMul", 3.5f);
        this.BaseBonus = tooIni.enb("Money", "JuniorFunding", 4000);
        this.BonusStep = tooIni.enb("Money", "JuniorFundingAdd", 3000);
        tooIni = null;
        tooIni = new IniFile("Ini/Injury.Ini");

        if(tooIni.bzr.clc() == 0)
            Debug.Log("Warning: file 'Ini/Injury.ini' not found (or the format of this file is wrong)\n");

        // Aces and DoubleFaults end up holding the smallest NbWeekMin and the largest NbWeekMax
        // over all the injuries read below.
        this.Aces = 250;
        this.DoubleFaults = 0;
        int injuryCount = 0;
        IniFile.CSection csection = tooIni.emv();
        while(csection != null) {
            if(csection.lu.StartsWith("Injury")) {
                if(injuryCount >= 32) {
                    Debug.LogWarningFormat("Warning: too many Injuries in 'Ini/Injury.ini' (Max = {0:D})\n", new object[] { 32 });
                    break;
                }
                TournamentScheduler.InjuryInfo injury = Injuries[injuryCount];
                // The injury number is the section name after "Injury", so "Injury12" gives 12.
                if(!byte.TryParse(csection.lu.Substring("Injury".Length), out injury.Num)) {
                    Debug.LogWarningFormat("Warning: '{0}' doesn't end with a number in {1}", new object[] { csection.lu, tooIni.hai });
                }
                injury.Weight = (byte)Mathf.Clamp(csection.emc("Weight", 1), 1, 250);
                injury.IrMin = (byte)csection.emc("IrMin", 0);
                injury.IrMax = (byte)csection.emc("IrMax", 100);
                // Negative week counts are raised to 0 before the byte cast. A min above max is
                // passed with max to ConfigStore.dzi.
                injury.NbWeekMin = (byte)Mathf.Max(csection.emc("NbWeekMin", 1), 0);
                injury.NbWeekMax = (byte)Mathf.Max(csection.emc("NbWeekMax", 2), 0);
                if(injury.NbWeekMin > injury.NbWeekMax) {
                    ConfigStore.dzi<byte>(ref injury.NbWeekMin, ref injury.NbWeekMax);
                }
                if(injury.NbWeekMin < Aces) {
                    Aces = injury.NbWeekMin;
                }
                if(injury.NbWeekMax > DoubleFaults) {
                    DoubleFaults = injury.NbWeekMax;
                }
                // The percentage becomes a fraction, so 80 becomes 0.8.
                injury.PlayEfficiency = csection.eme("PlayEfficiency", 0f) * 0.01f;
                // Skill is a comma-separated list of "SkillName Level" pairs. An entry with the
                // wrong shape keeps a default (zeroed) InjurySkill.
                string skillList = csection.elz("Skill", null);
                if(skillList != null) {
                    string[] skills = ConfigStore.ebg(skillList, ',');
                    injury.Levels = new TournamentScheduler.InjuryInfo.InjurySkill[skills.Length];
                    for(len = 0; len < skills.Length; len++) {
                        TournamentScheduler.InjuryInfo.InjurySkill skill = default(TournamentScheduler.InjuryInfo.InjurySkill);
                        string[] skillParts = ConfigStore.ebg(skills[len], ' ');
                        if(skillParts.Length == 2) {
                            skill.Num = (sbyte)CPlayerBnk.FindSkillIndex(skillParts[0]);
                            if(!sbyte.TryParse(skillParts[1], out skill.Level)) {
                                Debug.LogWarningFormat("Warning: '{0}' isn't a number for {1} in {2}", new object[] { skillParts[1], csection.lu, tooIni.hai });
                            }
                        } else {
                            Debug.LogWarningFormat("Warning: '{0}' has wrong format for {1} in {2}", new object[] { skills[len], csection.lu, tooIni.hai });
                        }
                        injury.Levels[len] = skill;
                    }
                }
                injuryCount++;
            }
            csection = (csection.ggp as IniFile.CSection);
        }
        tooIni = null;
        tooIni = new IniFile("Ini/Sponsor.Ini");
        int objectiveCount = 0;
        int sponsorCount = 0;
        if(tooIni.bzr.clc() == 0)
            Debug.Log("Warning: file 'Ini/Sponsor.ini' not found (or the format of this file is wrong)\n");

        csection = tooIni.emu();
        while(csection != null) {
            // Unlike the injury loop, going over 25 sponsors only logs a warning and does not
            // stop. Objective sections that come later are still read.
            if(csection.lu.StartsWith("Sponsor")) {
                if(sponsorCount >= 25) {
                    UnityEngine.Debug.LogWarningFormat("Warning: too many Sponsors in 'Ini/Sponsor.ini' (Max = {0:D})\n", new object[] { 25 });
                } else {
                    TournamentScheduler.Sponsor sponsor = this.Sponsors[sponsorCount];
                    string sponsorName = csection.elz("Name", "-no name entered-");
                    // The sponsor name is looked up through Localizer2 first. When that returns
                    // null, Localizer is used instead.
                    sponsor.Country3 = Localizer2.dns(sponsorName);

                    if(sponsor.Country3 == null) {
                        sponsor.Country3 = Localizer.dlr(sponsorName);
                    }
                    sponsor.Weight = (byte)Mathf.Clamp(csection.emc("Weight", 1), 1, 250);
                    sponsor.NbWeekMin = (short)Mathf.Max(csection.emc("NbWeekMin", 1), 1);
                    sponsor.NbWeekMax = (short)Mathf.Max(csection.emc("NbWeekMax", 2), 1);
                    sponsor.WeekDelta = (short)Mathf.Max(csection.emc("WeekDelta", 1), 1);
                    sponsor.LenghtBonus = csection.eme("LenghtBonus", 1f);
                    sponsor.WageScale = csection.eme("WageScale", 1f);
                    // The percentage becomes a fraction, so the default 10 becomes 0.1.
                    sponsor.ObjectivePercent = csection.eme("ObjectivePercent", 10f) / 100f;
                    sponsor.ReputationMin = (ushort)csection.emc("ReputationMin", 0);
                    sponsor.ReputationMax = (ushort)csection.emc("ReputationMax", 10000);
                    sponsor.Advantage = (TournamentScheduler.Sponsor.AdvantageKind)((byte)csection.emc("Advantage", 0));
                    if(sponsor.NbWeekMin > sponsor.NbWeekMax) {
                        ConfigStore.dzi<short>(ref sponsor.NbWeekMin, ref sponsor.NbWeekMax);
                    }
                    // A ReputationMax of 0 is read as 65000. The min and max are then checked so
                    // that min does not exceed max.
                    if(sponsor.ReputationMax == 0) {
                        sponsor.ReputationMax = 65000;
                    }
                    if(sponsor.ReputationMin > sponsor.ReputationMax) {
                        ConfigStore.dzi<ushort>(ref sponsor.ReputationMin, ref sponsor.ReputationMax);
                    }
                    sponsorCount++;
                }
            } else if(csection.lu.StartsWith("Objective")) {
                if(objectiveCount >= 25) {
                    UnityEngine.Debug.LogWarningFormat("Warning: too many Objectives in 'Ini/Sponsor.ini' (Max = {0:D})\n", new object[] { 25 });
                } else {
                    TournamentScheduler.ObjectiveDef objective = this.Objectives[objectiveCount];
                    objective.Junior = csection.emb("Junior", false);
                    objective.TournamentType = (TournamentScheduler.TypeRankKind)((sbyte)csection.emc("TournamentType", 0));
                    objective.Round = (byte)csection.emc("Round", 0);
                    // Num is at least 1, and Weight is clamped to 1..250.
                    objective.Num = (byte)Mathf.Max(csection.emc("Num", 0), 1);
                    objective.Weight = (byte)Mathf.Clamp(csection.emc("Weight", 1), 1, 250);
                    objective.ReputationMin = (ushort)csection.emc("ReputationMin", 0);
                    objective.ReputationMax = (ushort)csection.emc("ReputationMax", 10000);
                    objective.MoneyScale = csection.eme("MoneyScale", 1f);

                    if(objective.ReputationMax == 0) {
                        objective.ReputationMax = 65000;
                    }
                    if(objective.ReputationMin > objective.ReputationMax) {
                        ConfigStore.dzi<ushort>(ref objective.ReputationMin, ref objective.ReputationMax);
                    }
                    objectiveCount++;
                }
            }
            csection = (csection.ggq as IniFile.CSection);
        }
        // These thirteen weights come from the Reputation and CoachReputation sections. RankAdd is
        // kept at 1 or more.
        ReputationWeights[0] = tooIni.ene("Reputation", "WeekMul", 0.95f);
        ReputationWeights[1] = tooIni.ene("Reputation", "RankMul", 1000f);
        ReputationWeights[2] = Mathf.Max(1f, tooIni.ene("Reputation", "RankAdd", 15f));
        ReputationWeights[3] = tooIni.ene("Reputation", "DeltaMul", 1000f);
        ReputationWeights[4] = tooIni.ene("Reputation", "DoubleScale", 0.25f);
        ReputationWeights[5] = tooIni.ene("Reputation", "MoneyScale", 225f);
        ReputationWeights[6] = tooIni.ene("Reputation", "JuniorMoneyScale", 0.4f);
        ReputationWeights[7] = tooIni.ene("Reputation", "TaxesDiv", 3000f);
        ReputationWeights[8] = tooIni.ene("Reputation", "TitlePointMul", 0.5f);
        ReputationWeights[9] = tooIni.ene("CoachReputation", "WeekMul", 0.995f);
        ReputationWeights[10] = tooIni.ene("CoachReputation", "WeeklyDeltaCoeff", 1f);
        ReputationWeights[11] = tooIni.ene("CoachReputation", "TotalCoeff", 0.006f);
        ReputationWeights[12] = tooIni.ene("CoachReputation", "GlobalDeltaCoeff", 0.5f);
        tooIni = null;
        tooIni = new IniFile("Ini/Team.Ini");
        if(tooIni.bzr.clc() == 0)
            Debug.Log("Warning: file 'Ini/Team.ini' not found (or the format of this file is wrong)\n");

        float bonusScale = tooIni.ene("Team", "BonusScale", 1f);
        this.PhysioRestScale = tooIni.ene("Team", "PhysioRestScale", 3f);
        this.ContractCount = 0;
        csection = tooIni.emv();
        while(csection != null) {
            // Every trainer bonus is multiplied by the file-wide BonusScale, so a scale of 2 turns
            // the default major bonus of 10 into 20.
            if(ConfigStore.ecd(csection.lu, "Trainer")) {
                if(this.ContractCount >= 80) {
                    UnityEngine.Debug.LogWarningFormat("Warning: too many Injuries in 'Ini/Team.ini' (Max = {0:D})\n", new object[] { 80 });
                    break;
                }
                Contract trainer = this.Teams2[this.ContractCount];
                trainer.Name = csection.elz("Name", "Toto");
                // ShortName and Title are the trainer name cut to 16 and 8 characters.
                trainer.ShortName = this.TruncateName(trainer.Name, 16, -1);
                trainer.Title = this.TruncateName(trainer.Name, 8, -1);
                trainer.PrimaryLink = (CoachGrade)csection.emc("SkillMajor", 0);
                trainer.SecondaryLink = (CoachGrade)csection.emc("SkillMinor", 0);
                trainer.Weights[0] = csection.eme("SkillMajorBonus", 10f) * bonusScale;
                trainer.Weights[1] = csection.eme("SkillMinorBonus", 5f) * bonusScale;
                trainer.Weights[2] = csection.eme("SkillOtherBonus", 1f) * bonusScale;
                trainer.WeeklyWage = (ushort)csection.emc("WeeklyWage", 500);
                // Plane and Hotel are clamped to 1..4, and 3 becomes 4, so only 1, 2 or 4 remain.
                // The default 500 therefore gives 4.
                trainer.Plane = (byte)Mathf.Clamp(csection.emc("Plane", 500), 1, 4);
                if(trainer.Plane == 3) {
                    trainer.Plane = 4;
                }
                trainer.Hotel = (byte)Mathf.Clamp(csection.emc("Hotel", 500), 1, 4);
                if(trainer.Hotel == 3) {
                    trainer.Hotel = 4;
                }
                trainer.FromYear = csection.emc("FromYear", -1);
                this.ContractCount++;
            }
            csection = (csection.ggp as IniFile.CSection);
        }
        tooIni = null;
        CoachCenterInfo = Localizer2.dnt("CoachCenter");
        InitTalentTables();
        UnityEngine.Debug.LogFormat("\tGot: {0:D} Countries; {1:D} Travel Zones; {2:D} Injuries; {3:D} Sponsors; {4:D} Objectives; {5:D} Trainers\n",
            this.CountryCount2, zoneCount, injuryCount, sponsorCount, objectiveCount, this.ContractCount);
    }

    /// <summary>
    /// Returns the index of the country with the given code. It returns −1 when there are no
    /// countries or the code is "none", and 0 with a warning (which the m_Trial flag suppresses)
    /// when the code is unknown, so callers cannot tell an unknown code from the first country.
    /// </summary>
    internal int FindCountryIndex(string code, TournamentScheduler.CountryCode kind = TournamentScheduler.CountryCode.Medium, string context = "unknown")
    {
        if(CountryCount2 == 0) {
            return -1;
        }
        // A 3-character code passed with the default Medium kind is looked up among the
        // 3-character codes, so "FRA" and "FR" both work without naming the kind.
        if(code.Length == 3 && kind == TournamentScheduler.CountryCode.Medium) { // For a 3 char code we search in iso 3
            kind = TournamentScheduler.CountryCode.ThreeLetterCode;
        }

        int value;
        // The code is lowercased, just as the keys were when the lookups were built.
        if(CountryLookups[(int)kind].TryGetValue(code.ToLowerInvariant(), out value)) {
            return value;
        }

        if(!GameSettings.m_Trial)
            UnityEngine.Debug.LogWarningFormat("Warning: can't find country with code '{0}' (For {1})\n", new object[] { code, context });
        return 0;
    }
}
