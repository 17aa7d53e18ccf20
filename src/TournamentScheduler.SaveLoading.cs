/*
 * Loads a World Tour career save and rebuilds the scheduler's state from it. OpenSavefile reads
 * the header chunks into a NameTable and rejects files whose MaxYear, tournament count,
 * player-bank count or per-year tournament checksums disagree with a ChecksumTable; it returns the
 * file or null. Load then walks the remaining tagged chunks in file order, dispatching each id to
 * the matching state and resyncing to each chunk's declared end. It then patches data by Flags
 * thresholds, recomputes derived values and writes the result through SaveWorldTour.
 * CreateSavCheck supplies the reference ChecksumTable for revision 1, recomputing parts from live
 * tour data when CodeStates call for it.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Returns true only when every chunk loaded, no exception escaped and the player counts
    /// matched; otherwise it rolls the tournament back and returns false. Passing b as true skips
    /// LoadPlayers and all ThreadLocks calls.
    /// </summary>
    internal bool Load(string a = "WT_Current.Sav", bool b = false)
    {
        // ChunkLoaded holds one flag per id from etn up to etn + 20. The completeness check after
        // the loop walks this same range.
        const int chunkCount = 21;
        int chunkSize = 0;
        ushort chunkId = 0;
        int version = 0;
        // The WTA flag picks the path variant passed to cnq. It also forces tour 1 or 0 when
        // OpenSavefile is called below.
        bool isWta = ConfigStore.Config.ena("WT_Static", "WTA", false);
        this.IsFinal = false;
        string path = GameSettings.cnq(a, isWta ? "WTA" : null);
        // Outside dev mode the file is always tried. In dev mode it is tried only when eil accepts
        // the path; otherwise file stays null, no warning is logged and the entry count is zeroed
        // instead.
        bool checkFile = !GameSettings.m_pDevMode.cmf() || FileUtil.eil(path, true);
        // d is true here, so OpenSavefile does not snapshot and reload the current tour's bank
        // when it has to reload tour data.
        FileUtil file = (!checkFile) ? null : this.OpenSavefile(path, this.CurrentSave, isWta ? 1 : 0, true);
        if (!b)
        {
            this.LoadPlayers(null, GameEvent.frc, false);
        }
        // Early exit for a missing or rejected file. The tournament is still simulated backward
        // and IsFinal recomputed from the header before returning false.
        if (file == null)
        {
            if (checkFile)
            {
                Debug.LogWarningFormat("Warning: can't open save file '{0}'\n", new object[]
                {
                    path
                });
            }
            else
            {
                this.CurrentSave.Entries = 0;
            }
            if (GameSettings.m_Trial)
            {
                ConfigStore.Config.eni("WT_Static", "WTA", ConfigStore.dyz(2));
            }
            this.SimulateTournamentToWorldTourGames(TournamentScheduler.Direction.Backward);
            this.IsFinal = this.Locked(this.CurrentSave);
            return false;
        }
        // PushRecent is only reached once the file has passed every OpenSavefile check.
        this.PushRecent(path, isWta);
        if (!b)
        {
            // Taken only when b is false. dyr is reached only if the try block finishes, but dys
            // after the catch runs even when loading threw.
            ThreadLocks.Enter(LockKind.Save);
        }
        Debug.LogFormat("\tLoading Saved Game: '{0}'\n\t(saved with SubBuild {1:D} ; started with SubBuild {2:D}) (Year: {3} - Week: {4})\n", new object[]
        {
            path,
            this.CurrentSave.SecondFlags,
            this.CurrentSave.SecondFlags,
            (int)(this.CurrentSave.FirstYear + this.CurrentSave.YearSpan),
            (int)this.CurrentSave.Week
        });
        // BuildNumber is taken from the header's SecondFlags before any chunk is read.
        this.BuildNumber = this.CurrentSave.SecondFlags;
        this.LoadTournament(isWta, true, false, this.CurrentSave.Revision);
        // Counts the years covered by the save, plus one while the week is 0 or at 52 or later.
        // For FirstYear 5, LastYear 7 and Week 52 that gives 3 + 1 = 4. OpenSavefile applies the
        // same rule for its checksum loop.
        int yearCount = this.CurrentSave.LastYear - this.CurrentSave.FirstYear + 1;
        if (this.CurrentSave.Week >= 52 || this.CurrentSave.Week == 0)
        {
            yearCount++;
        }
        // The seed group passed depends on IsActive: index 1 when active, 0 otherwise.
        this.FillChecksumRange(this.CurrentSave.FirstYear, this.CurrentSave.FirstYear, yearCount, this.GroupSeeds[(!this.IsActive) ? 0 : 1], true, -1);
        // Diff is preset to -1 and GameOver to false before djy is given the save path. Diff is
        // read back near the end to set Calendar.Difficulty.
        ConfigStore.Config.eni("WT_Sav", "Diff", -1.0);
        ConfigStore.Config.eng("WT_Sav", "GameOver", false);
        Localizer.djy("WT_Sav", path, true, null, false, true, true, false);
        // A save made mid-match has a match file under the same name a. On success it is copied to
        // LastLoaded.match; on failure the InMatch flag is cleared so the match is not resumed.
        if (ConfigStore.Config.ena("WT_Sav", "InMatch", false))
        {
            this.CurrentEventKey = -1;
            if (this.LoadMatchFile(a, true))
            {
                this.SaveMatch("LastLoaded.match", true);
            }
            else
            {
                ConfigStore.Config.eni("WT_Sav", "InMatch", 0.0);
            }
        }
        // Teams[0] maps the state indices stored in the euc and eug chunks to player-bank entries.
        // Its PlayerCount is also compared with PlayerCount2 after the loop.
        CoachState coach = this.Teams[0];
        // Both NbRound values are captured here and written back after the chunk loop, so whatever
        // the bracket chunks load for them does not survive.
        int menRounds = this.Brackets[0].NbRound;
        int womenRounds = this.Brackets[1].NbRound;
        ArrayUtil.ckh(this.ChunkLoaded);
        this.ResetAllPlayers();
        this.ClearGroups();
        // The counters come from the header. PlayerCount3 and CreatedHumanCount may be rewritten
        // by the eue chunk and the repair block after the loop.
        this.PlayerCount2 = this.CurrentSave.Wildcards;
        this.CreatedHumanCount = this.CurrentSave.Qualifiers;
        this.PlayerCount3 = (int)this.CurrentSave.Entries;
        this.GameMode3 = this.CurrentSave.GameMode;
        // Counts euc chunks for bank entries at or past FirstNewPlayerIndex whose coach state has
        // Ranking 0. After the loop it is compared with CreatedHumanCount.
        int createdHumans = 0;
        int newPlayerVersion = 0;
        // lastNewPlayerPos stays -1 unless the eue chunk skips records. It then holds the file
        // position of the last skipped record so the repair block can read it again.
        long lastNewPlayerPos = -1L;
        // Chunk bookkeeping starts from the position where OpenSavefile stopped reading.
        int chunkEnd = (int)file.ejg();
        bool failed = false;
        try
        {
            // ele fills the id, size and version of the next chunk header and returns false once
            // no header can be read, which ends the loop.
            while (file.ele(ref chunkId, ref chunkSize, ref version))
            {
                EChunk chunk = (EChunk)chunkId;
                // Each header takes 2 + 4 + 1 bytes before the payload. If the previous chunk
                // ended at 1000 and the new one declares 50 bytes, the payload runs from 1007 to
                // 1057.
                int chunkStart = chunkEnd + 2 + 4 + 1;
                chunkEnd = chunkStart + chunkSize;
                // Only ids in the 21-entry range starting at etn are tracked. Other ids are still
                // dispatched but are never marked as loaded.
                int chunkIndex = (int)chunk - (int)EChunk.etn;
                if (chunkIndex >= 0 && chunkIndex < chunkCount)
                {
                    this.ChunkLoaded[chunkIndex] = true;
                }
                switch (chunk)
                {
                    case EChunk.etn:
                        this.Calendar.Load(file, version);
                        break;
                    case EChunk.eto:
                        this.ActiveSchedule.Load(file, version);
                        break;
                    case EChunk.etp:
                        // The bank is grown to the header's entry count before exactly that many
                        // player records are read.
                        this.ExpandPlayerBank((int)this.CurrentSave.Entries);
                        for (int i = 0; i < this.CurrentSave.Entries; i++)
                        {
                            this.GetPlayer(i).Load(file, version);
                        }
                        break;
                    case EChunk.etq:
                        for (int i = 0; i < this.Pairings.Length; i++)
                        {
                            for (int j = 0; j < this.Pairings[i].Length; j++)
                            {
                                this.Pairings[i][j].Load(file, version);
                            }
                        }
                        break;
                    case EChunk.etr:
                        for (int i = 0; i < this.Brackets.Length; i++)
                        {
                            this.Brackets[i].Load(file, version);
                        }
                        break;
                    case EChunk.ets:
                        for (int i = 0; i < this.Brackets2.Length; i++)
                        {
                            for (int j = 0; j < this.Brackets2[i].Length; j++)
                            {
                                this.Brackets2[i][j].Load(file, version);
                            }
                        }
                        break;
                    case EChunk.ett:
                        for (int i = 0; i < this.AltSlots.Length; i++)
                        {
                            for (int j = 0; j < this.AltSlots[i].Length; j++)
                            {
                                this.AltSlots[i][j].Load(file, version);
                            }
                        }
                        break;
                    case EChunk.etv:
                        // Cup records repeat until a negative id. Each carries a hint: the first
                        // probe, at i = -1, tries the hinted index clamped to TournamentCount - 1,
                        // then every index from 0 is tried. The first tournament with that
                        // VictoryCupId and non-null SetScores takes the scores.
                        for (short cupId = (short)file.ejp(); cupId >= 0; cupId = (short)file.ejp())
                        {
                            int lastTournament = (int)file.ejp();
                            int i;
                            for (i = -1; i < this.TournamentCount; i++)
                            {
                                TournamentScheduler.TournamentInfo info = this.SetCurrentEntry((i >= 0) ? i : Mathf.Min(lastTournament, this.TournamentCount - 1));
                                if (info.VictoryCupId == cupId && info.SetScores != null)
                                {
                                    for (int set = 0; set < info.SetScores.Length; set++)
                                    {
                                        // Each set stores its own count. Entries beyond that set's
                                        // array length are still read, into ScheduleStateInstance
                                        // as scratch, so the reader stays aligned with the file.
                                        int count = (int)file.ejx();
                                        for (i = 0; i < Mathf.Min(count, info.SetScores[set].Length); i++)
                                        {
                                            info.SetScores[set][i].Load(file, version);
                                        }
                                        while (i < count)
                                        {
                                            this.ScheduleStateInstance.Load(file, version);
                                            i++;
                                        }
                                    }
                                    break;
                                }
                            }
                            // i reaches TournamentCount when the search loop ran to its end. The
                            // cup's data is then consumed as two counted lists read into the
                            // scratch instance.
                            if (i == this.TournamentCount)
                            {
                                for (int list = 0; list < 2; list++)
                                {
                                    int count = (int)file.ejx();
                                    for (i = 0; i < count; i++)
                                    {
                                        this.ScheduleStateInstance.Load(file, version);
                                    }
                                }
                            }
                        }
                        break;
                    case EChunk.etx:
                        {
                            // Saves whose Flags are at or below 202106160 stored one agenda per
                            // bracket rather than one per Agendas entry.
                            int agendaCount = (this.CurrentSave.Flags <= 202106160u) ? this.Brackets.Length : this.Agendas.Length;
                            for (int i = 0; i < agendaCount; i++)
                            {
                                this.Agendas[i].Load(file, version);
                            }
                            break;
                        }
                    case EChunk.etw:
                        this.Teams[0].Load(file, version);
                        break;
                    case EChunk.etz:
                        TournamentScheduler.EvolutionTable.Load(file, version);
                        break;
                    case EChunk.eua:
                        // Fills ActiveCount and ActiveIndices, which the ety chunk and the
                        // post-load age walk rely on. The ety handler therefore depends on this
                        // chunk coming earlier in the file.
                        this.ResetShuffledIds();
                        this.ActiveCount = file.ejp();
                        for (int i = 0; i < this.ActiveCount; i++)
                        {
                            this.ActiveIndices[i] = file.ejp();
                        }
                        break;
                    case EChunk.eub:
                        {
                            // A single year slot is stored. For each of the two index values a
                            // count is read, a fresh snapshot array of that size is created, and
                            // the records are loaded into it.
                            int yearIndex = file.ejx();
                            for (int gender = 0; gender < 2; gender++)
                            {
                                this.ActivePlayerDb[gender][yearIndex].Rankings = global::ArrayFactory.CreateBankYieldArray((int)file.ejp());
                                for (int j = 0; j < this.ActivePlayerDb[gender][yearIndex].Rankings.Length; j++)
                                {
                                    this.ActivePlayerDb[gender][yearIndex].Rankings[j].Load(file, version);
                                }
                            }
                            break;
                        }
                    case EChunk.ety:
                        for (int i = 0; i < this.ActiveCount; i++)
                        {
                            int bankIndex = (int)this.ActiveIndices[i];
                            // Only bank entries below FirstNewPlayerIndex have data in this chunk,
                            // nine values each. Skill indices 37 to 41, then 24 and 25, then
                            // condition and fatigue. For other entries nothing is read.
                            if (bankIndex < this.FirstNewPlayerIndex)
                            {
                                CPlayerBnk player = this.GetPlayerBank(bankIndex);
                                for (int k = 0; k < 5; k++)
                                {
                                    player.Skill[37 + k] = file.ejo();
                                }
                                player.Skill[24] = file.ejo();
                                player.Skill[25] = file.ejo();
                                player.ConditionLevel = file.ejo();
                                player.FatigueLevel = file.ejo();
                            }
                        }
                        break;
                    case EChunk.euc:
                        {
                            int stateIndex = file.ejx();
                            // The stored state index goes through the coach's PlayerStates to find
                            // the bank entry by its TourNum before the record is loaded.
                            CPlayerBnk player = this.GetPlayerBank((int)coach.PlayerStates[stateIndex].TourNum);
                            player.Load(file, version, false);
                            if ((int)player.TourNum >= this.FirstNewPlayerIndex && coach.PlayerStates[stateIndex].Ranking == 0)
                            {
                                createdHumans++;
                            }
                            break;
                        }
                    case EChunk.eug:
                        {
                            int stateIndex = file.ejx();
                            CPlayerBnk player = this.GetPlayerBank((int)coach.PlayerStates[stateIndex].TourNum);
                            // Every row of Gear is read with the length of row 0, so the layout
                            // assumes all rows share that length.
                            for (int j = 0; j < player.Gear.Length; j++)
                            {
                                for (int i = 0; i < player.Gear[0].Length; i++)
                                {
                                    player.Gear[j][i].Load(file, version);
                                }
                            }
                            break;
                        }
                    case EChunk.eud:
                        {
                            int careerCount = file.ejp();
                            for (int j = 0; j < careerCount; j++)
                            {
                                // Records whose bank index is at or past ActivePlayerCount only
                                // raise the assertion; nothing is read for them.
                                int bankIndex = file.ejp();
                                if (bankIndex >= this.ActivePlayerCount)
                                {
                                    CAssert.Check(bankIndex < this.ActivePlayerCount, "");
                                }
                                else
                                {
                                    CPlayerBnk player = this.GetPlayerBank(bankIndex);
                                    player.CareerData.Load(file, version, player, false);
                                    int years = (int)player.BirthAndCareerDates[5];
                                    // A value of -3 in the last counted year of RankPerYear marks
                                    // the player as retired in that year.
                                    bool retiredLastYear = years != 0 && player.RankPerYear[years - 1] == -3f;
                                    // For human players the career data takes the same RankPerYear
                                    // array reference instead of a copy.
                                    if (this.GetPlayer((int)player.TourNum).Human)
                                    {
                                        player.CareerData.RankPerYear = player.RankPerYear;
                                    }
                                    else
                                    {
                                        // For other players the career array is grown to at least
                                        // years entries. Its first years values are then
                                        // overwritten from the bank's RankPerYear.
                                        if (player.CareerData.RankPerYear.Length < years)
                                        {
                                            player.CareerData.RankPerYear = new float[years];
                                        }
                                        for (int y = 0; y < years; y++)
                                        {
                                            player.CareerData.RankPerYear[y] = player.RankPerYear[y];
                                        }
                                        // If the player did not retire and the career array is
                                        // longer, the counted years are extended to its length and
                                        // the bank adopts that array. Example: years 10, career
                                        // length 12 gives 12 counted years.
                                        if (!retiredLastYear && (int)player.CareerData.RankPerYear.Length > (int)player.BirthAndCareerDates[5])
                                        {
                                            player.BirthAndCareerDates[5] = (short)player.CareerData.RankPerYear.Length;
                                            player.RankPerYear = player.CareerData.RankPerYear;
                                        }
                                        else
                                        {
                                            int keptYears = (int)player.BirthAndCareerDates[5];
                                            // After a retirement the trailing -3 year is dropped.
                                            // Years 10 with the last entry -3 and a career length
                                            // of 12 shrinks the career array to 9.
                                            if (retiredLastYear)
                                            {
                                                keptYears--;
                                            }
                                            if (keptYears < (int)player.BirthAndCareerDates[5])
                                            {
                                                Array.Resize<float>(ref player.CareerData.RankPerYear, keptYears);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case EChunk.eue:
                        {
                            // A negative count is treated as 0. newPlayerVersion records this
                            // chunk's version for the repair reread after the loop.
                            int newPlayers = Mathf.Max(0, (int)file.ejp());
                            newPlayerVersion = version;
                            if (this.CurrentSave.Flags < 202201050u)
                            {
                                // For the oldest saves the header's created-human count is
                                // replaced by the number of euc chunks counted so far.
                                if (this.CurrentSave.Flags <= 202003080u)
                                {
                                    this.CreatedHumanCount = createdHumans;
                                }
                                CAssert.Check(newPlayers >= this.PlayerCount3 - (this.ActivePlayerCount + this.CreatedHumanCount), "Wrong Number of New Players");
                                // Up to 100 leading records are skipped by default. When inactive,
                                // or when FreePlayerSlots for the tour is below 99, that slot
                                // count is used instead; either way it is capped at the record
                                // count. Example: 5 records with 2 free slots gives 2 skipped and
                                // 3 kept.
                                int skipped = 100;
                                if (!this.IsActive || this.FreePlayerSlots[this.TourIndex] < 99)
                                {
                                    skipped = this.FreePlayerSlots[this.TourIndex];
                                }
                                if (skipped > newPlayers)
                                {
                                    skipped = newPlayers;
                                }
                                newPlayers -= skipped;
                                // Skipped records are all read into the slot that the first kept
                                // record overwrites next. They advance the reader while only the
                                // last one's start position is remembered.
                                for (int j = 0; j < skipped; j++)
                                {
                                    if (j == skipped - 1)
                                    {
                                        lastNewPlayerPos = file.ejg();
                                    }
                                    int slot = this.FirstNewPlayerIndex + this.CreatedHumanCount;
                                    this.GetPlayerBank(slot).Load(file, version, false);
                                }
                            }
                            else
                            {
                                // From Flags 202201050 on, the count must match the header exactly
                                // and nothing is skipped.
                                CAssert.Check(newPlayers == this.PlayerCount3 - (this.FirstNewPlayerIndex + this.CreatedHumanCount), "");
                            }
                            // New players sit right after the created humans. The total becomes
                            // FirstNewPlayerIndex + CreatedHumanCount + newPlayers, and the bank
                            // is grown to it before loading.
                            this.PlayerCount3 = this.FirstNewPlayerIndex + this.CreatedHumanCount + newPlayers;
                            this.ExpandPlayerBank(this.PlayerCount3);
                            for (int j = 0; j < newPlayers; j++)
                            {
                                int slot = this.FirstNewPlayerIndex + this.CreatedHumanCount + j;
                                CPlayerBnk player = this.GetPlayerBank(slot);
                                player.Load(file, version, false);
                                // A mismatching TourNum only asserts. It is then overwritten with
                                // the slot so bank index and tour number agree.
                                CAssert.Check((int)player.TourNum == slot, "Wrong Tour Number");
                                player.TourNum = (short)slot;
                            }
                            break;
                        }
                    case EChunk.euf:
                        for (int i = 0; i < this.CountryCount2; i++)
                        {
                            this.Countries[i].Duration = file.ejp();
                        }
                        break;
                    case EChunk.etu:
                        // Each week's archive is stored as a raw byte block. Its size must equal
                        // the preallocated buffer, which is filled directly from the underlying
                        // stream.
                        for (int i = 0; i < this.GetWeekCount(); i++)
                        {
                            int size = (int)file.ejr();
                            CAssert.Check(size == this.Archives[i].iwp.Length, "");
                            file.ixo.Read(this.Archives[i].iwp, 0, size);
                        }
                        break;
                    case EChunk.euh:
                        {
                            int savedCount = (int)file.ejp();
                            CAssert.Check(savedCount <= this.PlayerCount4, "");
                            CAssert.Check(savedCount <= this.ArchiveRanks[0].Length, "");
                            // Only as many entries as the arrays hold are read. The rest are
                            // passed over by seeking 2 bytes per entry in each list. Example: 120
                            // saved and 100 slots reads 100 and seeks 40 bytes.
                            int readCount = Mathf.Min(savedCount, this.ArchiveRanks[0].Length);
                            for (int list = 0; list < this.ArchiveRanks.Length; list++)
                            {
                                for (int i = 0; i < readCount; i++)
                                {
                                    this.ArchiveRanks[list][i] = file.ejp();
                                }
                                if (readCount != savedCount)
                                {
                                    file.ejd((long)((savedCount - readCount) * 2), SeekOrigin.Current);
                                }
                            }
                            break;
                        }
                    default:
                        // Chunks with an id not handled here are logged and skipped by their
                        // declared size.
                        Debug.LogFormat("\tInfo: unknown chunk '{0}' in Savefile '{1}' for WorldTour (size = {2:D} bytes !!\n", new object[]
                        {
                            chunk,
                            path,
                            chunkSize
                        });
                        file.ejd((long)chunkSize, SeekOrigin.Current);
                        break;
                }
                // If a handler read more or less than the declared size, the reader is moved to
                // the recorded chunk end. This keeps the next header read aligned, and the warning
                // reports the bytes actually consumed.
                if (file.ejg() != (long)chunkEnd)
                {
                    CAssert.Check(false, "");
                    Debug.LogWarningFormat("Warning: chunk '{0}' in Savefile '{1}' size mismatches (read {2:D} instead of {3:D}) !!\n", new object[]
                    {
                        chunk,
                        path,
                        (int)(file.ejg() - (long)chunkStart),
                        chunkSize
                    });
                    file.ejd((long)chunkEnd, SeekOrigin.Begin);
                }
            }
            // Reports any tracked chunk that never appeared. The yearly rankings chunk is exempt
            // while the loaded calendar is at week 0.
            for (EChunk expected = EChunk.etn; (int)expected < (int)EChunk.etn + chunkCount; expected++)
            {
                int expectedIndex = (int)expected - (int)EChunk.etn;
                if (!this.ChunkLoaded[expectedIndex] && (expected != EChunk.eub || this.Calendar.Week != 0))
                {
                    CAssert.Check(this.ChunkLoaded[expectedIndex], "");
                    Debug.LogWarningFormat("Warning: chunk '{0}' was not found in Savefile '{1}'\n", new object[]
                    {
                        expected,
                        path
                    });
                }
            }
            // Without the archived ranks chunk, both archive rank lists are filled with -1.
            if (!this.ChunkLoaded[(int)EChunk.euh - (int)EChunk.etn])
            {
                ArrayUtil.ckb<int>(this.ArchiveRanks[0], -1, -1);
                ArrayUtil.ckb<int>(this.ArchiveRanks[1], -1, -1);
            }
            if (!b)
            {
                ThreadLocks.dyr(LockKind.Save);
            }
        }
        catch (Exception obj)
        {
            // Any exception from the chunk loop or the checks after it marks the load as failed
            // instead of propagating.
            failed = true;
            Debug.LogErrorFormat("Crashed while loading saved game : {0}", new object[]
            {
                obj
            });
        }
        if (!b)
        {
            ThreadLocks.dys(LockKind.Save, null);
        }
        CAssert.Check(this.PlayerCount2 == coach.PlayerCount, "");
        // A mismatch between the header's PlayerCount2 and the coach's player count also counts as
        // a failed load.
        failed |= (this.PlayerCount2 != coach.PlayerCount);
        // The outcome is stored in the LoadingFailed config value whether or not loading
        // succeeded.
        ConfigStore.Config.eng("Intern", "LoadingFailed", failed);
        if (failed)
        {
            Debug.LogWarningFormat("Warning: save file '{0}' corrupted !\n", new object[]
            {
                path
            });
            // The corrupt path rolls the tournament back the same way as a missing file, then
            // opens the WT_LoadCrashed menu.
            this.SimulateTournamentToWorldTourGames(TournamentScheduler.Direction.Backward);
            Localizer.diy("WT_LoadCrashed", 0f, 0f, 0f, 0f, 0f, Localizer.MenuMode.cpc);
            return false;
        }
        // Outside trial mode the Mode is forced to fpo. In trial mode the saved Mode is kept and
        // IsLocked is set whenever it differs from the default value.
        this.Alert.CopyFrom(this.CurrentSave.Service);
        if (!GameSettings.m_Trial)
        {
            this.Alert.Mode = ModeKind.fpo;
        }
        else
        {
            this.Alert.IsLocked = (this.Alert.Mode != default(ModeKind));
        }
        // Repairs saves before Flags 202201150 whose header count of created humans differs from
        // the count of euc chunks. A larger counted value is only logged.
        if (createdHumans != this.CreatedHumanCount && this.CurrentSave.Flags < 202201150u)
        {
            if (this.CurrentSave.Flags >= 202201150u || createdHumans > this.CreatedHumanCount)
            {
                Debug.LogErrorFormat("Error: incorrect NbCreatedHumanFixed => {0} instead of {1}\n", new object[]
                {
                    createdHumans,
                    this.CreatedHumanCount
                });
            }
            else if (this.CurrentSave.Flags > 202003080u)
            {
                // The missing slots after the counted humans are filled in. The first is reread
                // from the remembered file position when one exists; the rest copy the bank entry
                // CreatedHumanCount places further on. With 1 counted and 3 in the header, slot
                // FirstNewPlayerIndex + 2 copies FirstNewPlayerIndex + 4.
                for (int i = 0; i < this.CreatedHumanCount - createdHumans; i++)
                {
                    int slot = this.FirstNewPlayerIndex + createdHumans + i;
                    CPlayerBnk player = this.GetPlayerBank(slot);
                    if (i == 0 && lastNewPlayerPos >= 0L)
                    {
                        // This reread works because the file is still open at this point; it is
                        // closed only further down.
                        file.ejd(lastNewPlayerPos, SeekOrigin.Begin);
                        player.Load(file, newPlayerVersion, false);
                        CAssert.Check((int)player.TourNum == slot, "Wrong Tour Number while fixing m_NbCreatedHuman");
                        player.TourNum = (short)slot;
                    }
                    else
                    {
                        player.CopyFrom(this.GetPlayerBank(this.FirstNewPlayerIndex + this.CreatedHumanCount + i));
                        player.TourNum = (short)slot;
                    }
                }
                this.CreatedHumanCount = createdHumans;
            }
        }
        // For saves before Flags 202106290 every bank entry's TourNum is reset to its own bank
        // index.
        if (this.CurrentSave.Flags < 202106290u)
        {
            for (int i = 0; i < this.PlayerCount3; i++)
            {
                this.GetPlayerBank(i).TourNum = (short)i;
            }
        }
        this.Brackets[0].NbRound = menRounds;
        this.Brackets[1].NbRound = womenRounds;
        // Difficulty comes from the config Diff value, defaulting to the loaded one, and is
        // clamped to 0..5.
        this.Calendar.Difficulty = Mathf.Clamp(ConfigStore.Config.enb("WT_Sav", "Diff", this.Calendar.Difficulty, true), 0, 5);
        this.Calendar.ResetShownWeek();
        // ShownYear is taken from StartYear plus StartOffset, minus one while the week is still 0.
        this.Calendar.ShownYear = (ushort)(this.Calendar.StartYear + this.Calendar.StartOffset - ((this.Calendar.Week != 0) ? 0 : 1));
        this.GetBankAt(0, -1).UpdateFatigue(false);
        this.Teams[0].ApplyCoachProfile();
        // The career is over once StartOffset reaches MaxYear2, or in its final year at week 52 or
        // later. With MaxYear2 equal to 20, offset 19 at week 52 ends it.
        bool gameOver = (int)this.Calendar.StartOffset >= TournamentScheduler.MaxYear2 || ((int)this.Calendar.StartOffset == TournamentScheduler.MaxYear2 - 1 && this.Calendar.Week >= 52);
        int year = this.Calendar.GetYear();
        if (gameOver)
        {
            ConfigStore.Config.eng("WT_Sav", "GameOver", true);
        }
        this.ResizeRankHistory();
        CPlayerBnk mainPlayer = this.GetBankAt(0, -1);
        // Years remaining for the main player run from the current year to BirthAndCareerDates[4]
        // + [5]. Values 2000 and 15 at year 2010 give 5.
        int yearsLeft = (int)(mainPlayer.BirthAndCareerDates[4] + mainPlayer.BirthAndCareerDates[5]) - year;
        ConfigStore.Config.eni("WT_Intern", "NbYearLeft", yearsLeft);
        this.JuniorCount = 0;
        // SpareCounter is reset to -1 for every bank entry. The walk below sets it to the list
        // position for active players that are still within their career.
        for (int i = 0; i < this.PlayerCount3; i++)
        {
            this.GetPlayerBank(i).SpareCounter = -1;
        }
        int activeIndex;
        for (activeIndex = 0; activeIndex < this.ActiveCount; activeIndex++)
        {
            CPlayerBnk player = this.GetPlayerBank((int)this.ActiveIndices[activeIndex]);
            // The walk stops at the first active player whose career length is already used up in
            // the current year. A list that stops early triggers the warning and a season advance
            // below.
            if (year - (int)player.BirthAndCareerDates[4] >= (int)player.BirthAndCareerDates[5])
            {
                break;
            }
            player.SpareCounter = activeIndex;
            player.UpdateAgeStatus(year);
            if (player.Junior)
            {
                this.JuniorCount++;
            }
        }
        if (activeIndex < this.ActiveCount)
        {
            Debug.LogWarning("Active Player List is incorrect ! It hadn't been updated on new year ?");
            this.AdvanceSeason(TournamentScheduler.MatchStage.Middle, -1);
        }
        for (int gender = 0; gender < 2; gender++)
        {
            // Index 0 should hold one snapshot per active player and index 1 one per junior. The
            // slot used is the next year's when the week is 52.
            int expectedCount = (gender == 0) ? this.ActiveCount : this.JuniorCount;
            int yearIndex = (int)this.Calendar.StartOffset;
            if (this.Calendar.Week == 52)
            {
                yearIndex++;
            }
            TournamentScheduler.RoundSlot slot = this.ActivePlayerDb[gender][yearIndex];
            if (slot.Rankings != null && expectedCount != slot.Rankings.Length)
            {
                int oldCount = slot.Rankings.Length;
                Debug.LogWarningFormat("Warning: m_ActivePlayerDb[{0}][{1}].pAllRank size is wrong (coz added players in the base ?), so going to change it from {2} to {3}, which might create rankings mismatch for the past player rankings", new object[]
                {
                    gender,
                    yearIndex,
                    slot.Rankings.Length,
                    expectedCount
                });
                // A size mismatch grows or shrinks the snapshot array. New tail entries get fresh
                // snapshots, and a null array is left as it is.
                Array.Resize<TournamentScheduler.BankSnapshot>(ref slot.Rankings, expectedCount);
                for (int j = oldCount; j < slot.Rankings.Length; j++)
                {
                    slot.Rankings[j] = new TournamentScheduler.BankSnapshot();
                }
            }
        }
        for (int i = 0; i < this.PlayerCount2; i++)
        {
            CPlayerBnk player = this.GetBankAt(i, -1);
            this.AssignCountry(i, true);
            player.LoadPhotos(i, this.IsActive);
            // Every player except index 0 gets Potential[0] set to 0.
            if (i > 0)
            {
                player.Potential[0] = 0f;
            }
        }
        this.SimulateTournament();
        // In the first season the weeks from the current one back hold the history made before the
        // career; it goes in after the season's own weeks, whose rebuild clears the first of them.
        if ((int)this.Calendar.StartOffset == 0)
        {
            this.UpdateSchedules((int)this.Calendar.Week, false);
        }
        // The human-played and break flags are cleared before RunSeason, so the loaded week starts
        // without either set.
        this.ActiveSchedule.HumanPlayed = false;
        this.BreakPending = false;
        this.RunSeason(TournamentScheduler.RankPhase.None);
        this.SaveCounters();
        // The stored day is DayOfWeek capped at 7, with 0 stored as 7. So 3 stays 3, 9 becomes 7
        // and 0 becomes 7.
        ConfigStore.Config.eni("WT_Intern", "Day", (double)((this.Calendar.DayOfWeek != 0) ? Mathf.Min(7, (int)this.Calendar.DayOfWeek) : 7));
        // The file is closed only here, after every read, including the repair reread.
        file.Close();
        // With ReadaptMental set, ResetPlayerSkills runs with 0.05 on each active player.
        if (ConfigStore.Config.ena("WT_Static", "ReadaptMental", false))
        {
            for (int i = 0; i < this.ActiveCount; i++)
            {
                ResetPlayerSkills(this.GetPlayerBank((int)this.ActiveIndices[i]), false, 0.05f);
            }
        }
        // Saves before Flags 202201100 may leave the first slot after the created humans with
        // career data but no yearly ranks. That array is then created with StartOffset + 1 entries
        // and initialised through ckb with 600.
        if (this.CurrentSave.Flags < 202201100u)
        {
            CPlayerBnk player = this.GetPlayerBank(this.FirstNewPlayerIndex + this.CreatedHumanCount);
            if (player.CareerData != null && player.CareerData.RankPerYear == null)
            {
                player.CareerData.RankPerYear = new float[(int)this.Calendar.StartOffset + 1];
                ArrayUtil.ckb<float>(player.CareerData.RankPerYear, 600f, -1);
            }
        }
        if (this.CurrentSave.Flags < 201906230u)
        {
            for (int i = 0; i < this.PlayerCount2; i++)
            {
                CPlayerBnk player = this.GetBankAt(i, -1);
                int total = 0;
                for (int j = 0; j < 18; j++)
                {
                    // Talent entries are percentages weighted by FacialBlendshapeIds and rounded.
                    // A total below 14 is topped up into Talent[0], then Talent[1], but only where
                    // they are zero, each capped at its weight.
                    total += Mathf.RoundToInt(player.Talent[j] * 0.01f * (float)TournamentScheduler.FacialBlendshapeIds[j]);
                }
                if (total < 14)
                {
                    if (player.Talent[0] == 0f)
                    {
                        int weight = TournamentScheduler.FacialBlendshapeIds[0];
                        int added = Mathf.Min(weight, 14 - total);
                        // Example: total 10 and a weight of 3 adds 3, setting Talent[0] to 100 and
                        // the total to 13. A weight of 5 for Talent[1] then adds 1, setting it to
                        // 20.
                        player.Talent[0] = 100f * (float)added / (float)weight;
                        total += added;
                    }
                    if (player.Talent[1] == 0f)
                    {
                        int weight = TournamentScheduler.FacialBlendshapeIds[1];
                        int added = Mathf.Min(weight, 14 - total);
                        player.Talent[1] = 100f * (float)added / (float)weight;
                        total += added;
                    }
                }
            }
        }
        // Saves before Flags 201906270 get a RecoveryRate of 7 on the coach state of each junior
        // player.
        if (this.CurrentSave.Flags < 201906270u)
        {
            for (int i = 0; i < this.PlayerCount2; i++)
            {
                if (this.GetBankAt(i, -1).IsJunior())
                {
                    Competitor competitor = this.GetPlayerAt(i, -1);
                    CoachState.PlayerState state = this.GetZoneCell(competitor);
                    state.RecoveryRate = 7;
                }
            }
        }
        // Saves before Flags 202006040 get Num incremented once on each hired slot.
        if (this.CurrentSave.Flags < 202006040u)
        {
            for (int i = 0; i < this.Teams[0].HiredCount; i++)
            {
                this.Teams[0].Slots[i].Num++;
            }
        }
        if (this.CurrentSave.Flags < 202104180u)
        {
            for (int i = 0; i < this.PlayerCount2; i++)
            {
                this.GetBankAt(i, -1).RefreshNames(true);
            }
        }
        for (int i = 0; i < this.PlayerCount2; i++)
        {
            CPlayerBnk player = this.GetBankAt(i, -1);
            Competitor competitor = this.GetPlayerAt(i, -1);
            // Each competitor's Morale is set to its own index, and each bank TourNum is
            // recomputed through FindTourNumber.
            if ((int)competitor.Morale != i)
            {
                competitor.Morale = (byte)i;
            }
            player.TourNum = (short)this.FindTourNumber(i, -1);
        }
        for (int i = 0; i < this.PlayerCount2; i++)
        {
            CPlayerBnk player = this.GetBankAt(i, -1);
            Competitor competitor = this.GetPlayerAt(i, -1);
            CoachState.PlayerState state = this.GetZoneCell(competitor);
            // A state with InjuryNum -1 gets its injury gravity set to faa.
            if (state.InjuryNum == -1)
            {
                state.InjuryGravity = global::InjuryLevel.faa;
            }
            // Skills 0 to 41 are clamped to 0..100, except index 35, which is left as loaded.
            for (int j = 0; j < 42; j++)
            {
                if (j != 35)
                {
                    player.Skill[j] = Mathf.Clamp(player.Skill[j], 0f, 100f);
                }
            }
        }
        // Each tournament's SetPoints go through ckf with -1 before the fixture loop writes slot
        // indices into them.
        for (int i = 0; i < this.Tournaments.Length; i++)
        {
            ArrayUtil.ckf<short>(this.Tournaments[i].SetPoints, -1);
        }
        for (int gender = 0; gender < 2; gender++)
        {
            for (int list = 0; list < 2; list++)
            {
                for (int i = 0; i < TournamentScheduler.MaxSlots; i++)
                {
                    // List 0 reads Brackets2 and list 1 reads AltSlots. Each fixture that names a
                    // bank entry stores its slot index into that entry's SetPoints, at position 1
                    // when Qualif is set and 0 otherwise.
                    TournamentScheduler.Fixture fixture = (list != 0) ? this.AltSlots[i][gender] : this.Brackets2[i][gender];
                    if (fixture.BnkNum != -1)
                    {
                        this.SetCurrentEntry((int)fixture.BnkNum).SetPoints[gender][fixture.Qualif ? 1 : 0] = (short)i;
                    }
                }
            }
        }
        // Once the state is rebuilt it is written out under WorldTour before reporting success.
        this.SaveWorldTour("WorldTour", true, -1);
        return true;
    }

    /// <summary>
    /// Builds the reference checksum table for revision a of the tour chosen by b. Only revision 1
    /// is supported; other values log an error and return null. The embedded counts and FirstYear
    /// are replaced by live values where CodeStates are Medium.
    /// </summary>
    internal TournamentScheduler.ChecksumTable CreateSavCheck(int a, bool b)
    {
        TournamentScheduler.ChecksumTable result = null;
        if (a != 1)
        {
            Debug.LogErrorFormat("Error: requested a SavCheck for the unsupported {0} version ! (Wta = {1})", new object[]
            {
                a,
                b
            });
            return null;
        }
        // Each tour has its own embedded table. OpenSavefile indexes Checksums by save year minus
        // this table's FirstYear.
        if (b)
        {
            result = new TournamentScheduler.ChecksumTable
            {
                Checksums = new ulong[]
                {
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    2147447821117024075UL,
                    3172422618832555811UL,
                    2147447821117024075UL,
                    2147447821117024075UL
                },
                NbTournament = 432,
                NbPlayerBnk = 3432,
                FirstYear = 1983
            };
        }
        else
        {
            result = new TournamentScheduler.ChecksumTable
            {
                Checksums = new ulong[]
                {
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    18388427127122584321UL,
                    4136796696182367679UL,
                    18388427127122584321UL,
                    18388427127122584321UL
                },
                NbTournament = 438,
                NbPlayerBnk = 4100,
                FirstYear = 1973
            };
        }
        // tourIndex selects which CodeStates row and per-tour arrays drive the overrides below.
        int tourIndex = ConfigStore.dzl(b);
        if (this.CodeStates[tourIndex][2] == TournamentScheduler.CodeState.Medium)
        {
            result.NbTournament = this.NbTournaments[tourIndex];
        }
        // To recompute checksums, IsActive and FormatByTour are switched to b and a. Categories
        // and tour are reloaded where not Medium, the layout rebuilt and checksums computed. The
        // saved values are restored before the same reloads run again, so the scheduler ends on
        // its previous tour.
        if (this.CodeStates[tourIndex][2] == TournamentScheduler.CodeState.Medium || this.CodeStates[tourIndex][1] == TournamentScheduler.CodeState.Medium)
        {
            int savedFormat = this.FormatByTour[tourIndex];
            bool savedActive = this.IsActive;
            this.IsActive = b;
            this.FormatByTour[tourIndex] = a;
            if (this.CodeStates[tourIndex][1] != TournamentScheduler.CodeState.Medium)
            {
                this.LoadCategories("Ini/TourCategory.ATP.Ini");
            }
            if (this.CodeStates[tourIndex][2] != TournamentScheduler.CodeState.Medium)
            {
                this.LoadTour(null, 0);
            }
            this.BuildBracketLayout();
            result.ComputeChecksums(b);
            this.IsActive = savedActive;
            this.FormatByTour[tourIndex] = savedFormat;
            if (this.CodeStates[tourIndex][1] != TournamentScheduler.CodeState.Medium)
            {
                this.LoadCategories("Ini/TourCategory.ATP.Ini");
            }
            if (this.CodeStates[tourIndex][2] != TournamentScheduler.CodeState.Medium)
            {
                this.LoadTour(null, 0);
            }
            this.BuildBracketLayout();
        }
        // A Medium state at index 0 takes the player-bank count and first year from the live
        // per-tour arrays.
        if (this.CodeStates[tourIndex][0] == TournamentScheduler.CodeState.Medium)
        {
            result.NbPlayerBnk = this.NbPlayersByTour[tourIndex];
            result.FirstYear = this.FirstYears[tourIndex];
        }
        return result;
    }

    /// <summary>
    /// Opens path a and reads its header into b. c forces tour 1 or 0, while -1 uses b.Wta. d is
    /// passed inverted to LoadPlayersAndTours and stops the current bank from being saved and
    /// restored around a reload. Returns the open file after the CRC list, or null.
    /// </summary>
    internal FileUtil OpenSavefile(string a, TournamentScheduler.NameTable b, int c = -1, bool d = false)
    {
        // The total is captured so the assertion at the end can catch a reload that changed it,
        // unless d is set.
        int playerTotal = (int)this.PlayerCount3;
        FileUtil file = FileUtil.ehl(a, FileAccess.Read, true);
        if (file == null)
        {
            // A file that cannot be opened also resets b, so callers see an emptied header.
            b.Reset();
            return null;
        }
        ushort chunkId = 0;
        int chunkSize = 0;
        int version = 0;
        // The first chunk must carry id 18688. The header is then read, CurrentSave.Label must
        // equal MatchSaveTag, and the next chunk must carry id 18689.
        bool invalid = !file.ele(ref chunkId, ref chunkSize, ref version) || chunkId != 18688;
        if (!invalid)
        {
            try
            {
                b.Load(file, version);
                // The tag is read from CurrentSave, not from b. The two are the same object when
                // Load is the caller.
                if (this.CurrentSave.Label != TournamentScheduler.MatchSaveTag || !file.ele(ref chunkId, ref chunkSize, ref version) || chunkId != 18689)
                {
                    invalid = true;
                }
                else
                {
                    // A different MaxYear is rejected outright, since the per-year CRC list below
                    // is sized by it.
                    if ((int)b.MaxYear != TournamentScheduler.MaxYear2)
                    {
                        Debug.LogWarningFormat("Warning: Savefile '{0}' has a different MaxYear ({1:D} instead of {2:D}) !!\n", new object[]
                        {
                            a,
                            b.MaxYear,
                            TournamentScheduler.MaxYear2
                        });
                        file.Close();
                        return null;
                    }
                    // TournamentCrcs is created once with MaxYear2 entries and refilled from each
                    // file's stored list.
                    if (this.TournamentCrcs == null)
                    {
                        this.TournamentCrcs = new ulong[TournamentScheduler.MaxYear2];
                    }
                    for (int i = 0; i < (int)b.MaxYear; i++)
                    {
                        this.TournamentCrcs[i] = file.ejv();
                    }
                }
            }
            catch
            {
                invalid = true;
            }
        }
        if (invalid)
        {
            Debug.LogWarningFormat("Warning: file '{0}' is not a correct Savefile for WorldTour !!\n", new object[]
            {
                a
            });
            file.Close();
            return null;
        }
        bool wta = (c != -1) ? (c != 0) : b.Wta;
        bool savedActive = this.IsActive;
        bool reloaded = false;
        int tour = wta ? 1 : 0;
        int savedFormat = this.FormatByTour[this.TourIndex];
        if (this.Locked(b))
        {
            file.Close();
            return null;
        }
        // Revision is forced into 1..2, so 0 becomes 1 and 5 becomes 2.
        b.Revision = (short)Mathf.Clamp((int)b.Revision, 1, 2);
        if (b.Revision == 2 || this.TournamentsByTour[tour] == null)
        {
            // Tour data is reloaded when the tour has no tournament table, or when its format is
            // not 2 and its first cup schedule or that schedule's checksums are missing.
            if (this.TournamentsByTour[tour] == null || (this.FormatByTour[tour] != 2 && (this.CupSchedules[tour][0] == null || this.CupSchedules[tour][0].Checksums == null)))
            {
                // When d is false and the current tour is already loaded, its bank state is saved
                // first. It is reloaded after the checks so validation leaves the current tour in
                // place.
                reloaded = (!d && this.TournamentsByTour[this.TourIndex] != null);
                if (reloaded)
                {
                    this.SaveBankState();
                }
                this.LoadPlayersAndTours(wta, !d, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini", (int)b.Revision, reloaded);
            }
        }
        // The revision 1 table is built once through CreateSavCheck and cached. Revision 2 always
        // uses the table at index 0.
        if (b.Revision != 2 && this.CupSchedules[tour][(int)b.Revision] == null)
        {
            this.CupSchedules[tour][(int)b.Revision] = this.CreateSavCheck((int)b.Revision, wta);
        }
        TournamentScheduler.ChecksumTable check = this.CupSchedules[tour][(b.Revision != 2) ? ((int)b.Revision) : 0];
        if ((long)b.Level24 > (long)check.NbTournament)
        {
            Debug.LogWarningFormat("Warning: Savefile '{0}' has too many tournaments ({1:D}, max = {2:D}) !!\n", new object[]
            {
                a,
                b.Level24,
                check.NbTournament
            });
            // Too many tournaments only rejects the file while SavCheckNbTrnt is on, which is its
            // default.
            if (ConfigStore.Config.ena("WT_Static", "SavCheckNbTrnt", true))
            {
                FileUtil.Close(ref file);
            }
        }
        // A player-bank count that differs from the table rejects the file unconditionally.
        if (b.Seeds != check.NbPlayerBnk)
        {
            Debug.LogWarningFormat("Warning: Savefile '{0}' doesn't have same NbPlayerBnk ({1:D}, it should be = {2:D}) !!\n", new object[]
            {
                a,
                b.Seeds,
                check.NbPlayerBnk
            });
            FileUtil.Close(ref file);
        }
        // Reached only when neither count check closed the file. Closing it through the ref
        // overload is how those rejections reach the return value.
        if (file != null)
        {
            int years = b.LastYear - b.FirstYear + 1;
            if (b.Week == 0 || b.Week == 52)
            {
                years++;
            }
            // The year count follows the same rule as Load, and is capped at the number of stored
            // CRCs.
            years = Mathf.Min(this.TournamentCrcs.Length, years);
            for (int i = 0; i < years; i++)
            {
                ulong expected;
                if (check.Checksums != null)
                {
                    // Years outside the embedded table are skipped. A save starting 10 years after
                    // the table's FirstYear checks index 12 for i = 2.
                    int index = b.FirstYear + i - check.FirstYear;
                    if (index < 0 || index >= check.Checksums.Length)
                    {
                        continue;
                    }
                    expected = check.Checksums[index];
                }
                else
                {
                    // Without an embedded table, the expected checksum is computed from the loaded
                    // tour data one year at a time.
                    expected = this.ComputeChecksum(b.FirstYear + i, b.FirstYear + i, false, tour);
                }
                // Any CRC mismatch rejects the file. The one exception is a save before Flags
                // 201906100 whose stored CRC is 0 for the last counted year.
                if (expected != this.TournamentCrcs[i] && (b.Flags >= 201906100u || this.TournamentCrcs[i] != 0UL || i < years - 1))
                {
                    Debug.LogWarningFormat("Warning: Savefile '{0}' has different TournamentDbCRC for Year {1:D} (because of changes in the Tour.ini ?)({2} != {3})\n", new object[]
                    {
                        a,
                        b.FirstYear + i,
                        expected,
                        this.TournamentCrcs[i]
                    });
                    FileUtil.Close(ref file);
                    break;
                }
            }
        }
        // Restores the tour that was active before a reload, using the IsActive and format values
        // captured earlier.
        if (reloaded)
        {
            this.LoadTournament(savedActive, false, true, savedFormat);
        }
        CAssert.Check(playerTotal == (int)this.PlayerCount3 || d, "CheckSav destroyed m_NbPlayerTotal !");
        return file;
    }
}
