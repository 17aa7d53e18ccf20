/*
 * Reads a tour's player bank from an INI file into the scheduler's player arrays, writes it back
 * in the same layout, and reorders players and tournaments in place. LoadPlayers first settles the
 * year range and the current season's outfit list from WT_Static and sizes the player bank. It
 * then walks the sections whose name starts with "Player", filling one bank entry per section in
 * file order and passing each to GeneratePlayer. Afterwards it sets ActivePlayerCount,
 * FirstNewPlayerIndex and FreePlayerSlots, which SavePlayerIni and SortPlayers use to bound how
 * many players they touch. SavePlayerIni reverses the load-time adjustments (the nine extra slots,
 * the junior count divided by four, '~' in names, 1-based partner numbers, scale times 100), so a
 * saved file reloads to the same values.
 */
using System;
using UnityEngine;
using System.Threading;
using System.Globalization;

using Debug = UnityEngine.Debug;

internal partial class TournamentScheduler {
    /// <summary>
    /// Returns one array of outfit strings per FallbackOutfitNames key, indexed by load position,
    /// only when collectOutfits is true; otherwise it returns null, as it also does when the file
    /// has no readable section. The mode decides which fields are read: default(GameEvent) does a
    /// full load including the static header, frd skips rankings and identity, and fre re-reads
    /// rankings but keeps Flags and skips identity.
    /// </summary>
    internal string[][] LoadPlayers(string path, GameEvent mode = GameEvent.frc, bool collectOutfits = false) {
        var parsedValue = 0f;
        // A null path means the default bank. DefaultBankPath is overwritten with the
        // SwapTourFileGender result before use, so the swap persists into later calls.
        if (path is null) {
            path = DefaultBankPath = SwapTourFileGender(DefaultBankPath);
        }
        path = ResolveIniPath(path, TournamentScheduler.Climate.Dry);
        IniFile ini = new IniFile(path, true, true);
        // The Outfit_Shortcut section comes from the global config, not from the bank file, and is
        // passed unchanged to GeneratePlayer for every player.
        IniFile.CSection shortcuts = ConfigStore.Config.emr("Outfit_Shortcut", false, false);
        // The static header is read only on a full load. Other modes keep the year range, junior
        // count and HasOutfitEntries already stored for TourIndex.
        if (mode == default(GameEvent)) {
            CountModdedBase();
            IniFile.CSection staticSection = ini.emr("WT_Static", false);
            if (staticSection is not null) {
                FirstYears[TourIndex] = staticSection.emc("FirstYear", 1990);
                LastYears[TourIndex] = staticSection.emc("LastYear", 2022);
                // The file holds the total junior count, but the stored value is divided by four
                // and SavePlayerIni multiplies it back. Integer division drops the remainder: 160
                // loads as 40 and saves as 160, but 162 also loads as 40 and saves as 160.
                NbPureJuniors[TourIndex] = staticSection.emc("NbPureJunior", 160) / 4;

                // HasOutfitEntries becomes true as soon as any year in the range has its own key,
                // for example OutfitEntry2005. The loop stops at the first hit.
                for (int i = FirstYears[TourIndex]; i <= LastYears[TourIndex]; i++) {
                    String key = string.Format("OutfitEntry{0:D}", i);
                    if (staticSection.elz(key) is not null) {
                        HasOutfitEntries[TourIndex] = true;
                        break;
                    }
                }
            } else {
                // These defaults match the header defaults above: 40 is the 160-player default
                // divided by four.
                FirstYears[TourIndex] = 1990;
                LastYears[TourIndex] = 2022;
                NbPureJuniors[TourIndex] = 40;
            }
        }
        String entryKey;
        bool humanAutoOutfit;
        bool firstIsFallback = false;
        String outfitLine;
        String[] allOutfits, activeOutfits;
        String line;

        // The outfit list is chosen by season year. For example, StartYear 2010 with StartOffset 2
        // looks up OutfitEntry2012, and when that key is missing it falls back to OutfitTE4Entry,
        // then to DefaultOutfitKey.
        entryKey = String.Format("OutfitEntry{0:D}", this.Calendar.StartYear + this.Calendar.StartOffset);
        humanAutoOutfit = ConfigStore.Config.ena("WorldTour", "HumanAutoOutfit");
        outfitLine = ini.emz("WT_Static", entryKey);
        allOutfits = new String[25];
        activeOutfits = new String[ConditionSkill];

        if (outfitLine is null) {
            outfitLine = ini.emz("WT_Static", "OutfitTE4Entry", DefaultOutfitKey);
        }
        line = outfitLine;

        // smallest starts high and tallest at zero so the first parsed height replaces both. Their
        // final values are only used in the load log line.
        int smallest = 1000;
        int tallest = 0, pos = 0, count = 0;
        // Each pass reads one outfit token from outfitLine. When the character after it is not a
        // letter, a week specification follows and the outfit is kept only if the current calendar
        // week falls in one of its ranges. A rejected outfit does not advance count, so the next
        // token overwrites the same allOutfits slot and activeOutfits stays packed.
        while (pos >= 0) {
            // Reading stops at 25 tokens, the size of allOutfits, and logs an error for the rest.
            if (count >= 25) {
                Debug.LogErrorFormat("Error: too many Outfit Entries (Max = {0:D})\n", 25);
                break;
            }
            allOutfits[count] = ConfigStore.ebd(line, ref pos);
            pos = ConfigStore.eay(line, pos);
            if (pos >= 0) {
                char ch = line[pos];
                // A non-letter here marks a week specification rather than the next outfit name.
                // Its presence alone also sets HasOutfitEntries.
                if (!(ch >= 'a' && ch <= 'z') && !(ch >= 'A' && ch <= 'Z')) {
                    HasOutfitEntries[TourIndex] = true;
                    bool inRange = false;
                    entryKey = ConfigStore.ebd(line, ref pos);
                    int i = 0;
                    // The specification is a list of ranges separated by '.': "10-20" covers weeks
                    // 10 to 20, "-12" covers 0 to 12, "30-" covers 30 to 52, and "5" covers only
                    // week 5. For "5.8", the first pass tests [5,5] and the next pass tests [8,8].
                    // The first range that contains Calendar.Week accepts the outfit.
                    while (i < entryKey.Length) {
                        int firstWeek = 0;
                        int lastWeek = 52;
                        ch = entryKey[i];
                        if (ch >= '0' && ch <= '9') {
                            // A leading number sets both bounds so that a single number means a
                            // single week. The digits are skipped afterwards so i lands on the
                            // separator.
                            lastWeek = firstWeek = ConfigStore.ebv(entryKey, i);
                            while (i < entryKey.Length && entryKey[i] >= '0' && entryKey[i] <= '9') {
                                i++;
                            }
                        }
                        if (i < entryKey.Length) {
                            if (entryKey[i] == '-') {
                                i++;
                                if (i < entryKey.Length && entryKey[i] >= '0' && entryKey[i] <= '9') {
                                    lastWeek = ConfigStore.ebv(entryKey, i);
                                } else {
                                    // A dash with no number after it leaves the range open up to
                                    // week 52.
                                    lastWeek = 52;
                                }

                                while (i < entryKey.Length && entryKey[i] >= '0' && entryKey[i] <= '9')
                                    i++;
                                if (i < entryKey.Length && entryKey[i] == '.') {
                                    i++;
                                }
                            } else if (entryKey[i] == '.') {
                                lastWeek = firstWeek;
                                i++;
                            }
                        }
                        if (this.Calendar.Week >= firstWeek && this.Calendar.Week <= lastWeek) {
                            inRange = true;
                            break;
                        }
                    }
                    // continue skips the copy below, so the outfit is dropped for this week while
                    // pos has already moved past its specification.
                    if (!inRange)
                        continue;
                }
            }
            activeOutfits[count] = allOutfits[count];
            count++;
        }
        // firstIsFallback is passed to GeneratePlayer and is true only when the first active
        // outfit equals the second fallback name.
        if (count >= 1 && activeOutfits[0] == this.FallbackOutfitNames[1]) {
            firstIsFallback = true;
        }
        // The bank array is allocated once per tour. On later loads its existing length wins and
        // MaxPlayer from the file is ignored. Nine slots are added on top of MaxPlayer, and
        // SavePlayerIni writes PlayerCount4 - 9 back.
        if (this.PlayerBanks[this.TourIndex] is null) {
            this.PlayerCount4 = ini.enb("WT_Static", "MaxPlayer", this.PlayerCount4);
            this.FreePlayerSlots[this.TourIndex] = ini.enb("WT_Static", "FreePlayerSlots", 100);
            this.PlayerCount4 += 9;
            this.PlayerBanks[this.TourIndex] = global::ArrayFactory.CreatePlayerBankArray(this.PlayerCount4);
        } else {
            this.PlayerCount4 = this.PlayerBanks[this.TourIndex].Length;
        }

        // The default is half of PlayerCount4 including the nine extra slots. The added 9 plus
        // four times the junior value is subtracted again when saving, so the file keeps the bare
        // MaxActivePlayer.
        this.MaxActivePlayer = ini.enb("WT_Static", "MaxActivePlayer", (this.PlayerCount4 / 2));
        this.MaxActivePlayer += 9 + this.NbPureJuniors[this.TourIndex] * 4;

        // Players is filled from the tour's bank only when it is still null, so a second load
        // reuses the existing array and its order.
        if (this.Players is null) {
            this.Players = new CPlayerBnk[this.PlayerCount4];
            for (int i = 0; i < this.PlayerCount4; i++) {
                this.Players[i] = this.PlayerBanks[this.TourIndex][i];
            }
        }

        var section = ini.emv();
        // A file with no sections is reported through GameSettings.m_pCurrent.coc with code
        // -10000, and nothing below runs.
        if (section is null) {
            Debug.LogWarningFormat("Warning: can't find players bank file '{0}' (or the format of this file is wrong)\n", path);
            GameSettings.m_pCurrent.coc((ErrorCode)(-10000));
            return null;
        }
        RandomSource random = new RandomSource();
        // The generator is seeded with the same fixed values on every call before any player is
        // generated.
        random.efe(0x12345678u, 613566701u, 858993401u);
        string[][] outfits;
        // The returned table has two rows, one per FallbackOutfitNames key, each PlayerCount4
        // long.
        outfits = collectOutfits ? ArrayUtil.ckv<string>(2, this.PlayerCount4) : null;
        // The year range just settled is written into WT_Intern of the global config for other
        // readers.
        ConfigStore.Config.eni("WT_Intern", "FirstYear", this.FirstYears[this.TourIndex]);
        ConfigStore.Config.eni("WT_Intern", "LastYear", this.LastYears[this.TourIndex]);
        bool checkSkillRange = ConfigStore.Config.ena("WT_Static", "CheckSkillRange");
        int wrongSkillCount = 0;
        if (outfits is not null) {
            EvolutionTable.efe(0x87654321u, 613566701u, 858993401u);

        }
        int playerIndex = 0;
        // Sections are visited in file order through ggp. Sections not named "Player..." are
        // passed over without consuming a player slot.
        while (section is not null) {
            if (section.lu.StartsWith("Player")) {
                // At most PlayerCount4 - 9 players are read, keeping the nine extra slots free.
                // Reaching the limit ends the whole loop, so later sections are not read.
                if (playerIndex >= this.PlayerCount4 - 9) {
                    Debug.LogWarningFormat("Warning: too many Players for World Tour in '{0}' (Max = {1:D})\n", path, this.PlayerCount4 - 9);
                    break;
                }
                var player = this.GetPlayerBank(playerIndex);
                String value;
                if (mode != GameEvent.frd) {
                    // In fre mode during a Season game, human seats keep their in-memory rankings
                    // and only computer players are refreshed.
                    if (mode != GameEvent.fre || this.GameMode3 != GameMode2.Season || !this.IsHumanSeat(player.TourNum)) {
                        player.BestRank = unchecked((Int16)section.emc("BestRank", 0));
                        value = section.elz("RankPerYear", "");
                        player.BirthAndCareerDates[6] = 0;
                        if (mode != GameEvent.fre) {
                            player.Flags = null;
                        }

                        // RankPerYear is a comma list of "rank [weeks]" entries, one per year.
                        // BirthAndCareerDates[6] and [5] record how many were read, and
                        // SavePlayerIni writes exactly [5] entries. The float array is reused when
                        // it is already long enough, so stale values can remain past the new
                        // length.
                        var parts = ConfigStore.ebg(value, ',');
                        player.BirthAndCareerDates[6] = unchecked((Int16)parts.Length);
                        if (player.RankPerYear == null || player.RankPerYear.Length < parts.Length) {
                            player.RankPerYear = new float[parts.Length];
                        }
                        for (int i = 0; i < parts.Length; i++) {
                            String[] tokens = ConfigStore.ebg(parts[i], ' ');
                            FixedMath.dax(tokens[0], ref player.RankPerYear[i]);
                            // The optional second token of an entry becomes a week bitmask in
                            // Flags[i]. In fre mode Flags is neither cleared nor rewritten, so
                            // existing bitmasks survive.
                            if (tokens.Length > 1 && mode != GameEvent.fre) {
                                if (player.Flags is null) {
                                    player.Flags = new UInt64[parts.Length];
                                }
                                player.Flags[i] = ParseBitmask(tokens[1]);
                            }
                        }
                        player.BirthAndCareerDates[5] = player.BirthAndCareerDates[6];
                    }
                }
                if (mode != GameEvent.frd && mode != GameEvent.fre) {
                    // TourNum records the load index. SavePlayerIni uses it to find this player's
                    // outfits after sorting has moved entries around.
                    player.TourNum = unchecked((Int16)playerIndex);
                    player.Name = section.elz("Name", "NoName");
                    value = section.elz("Country", "US");
                    player.Country = unchecked((Int16)this.FindCountryIndex(value, TournamentScheduler.CountryCode.Medium, player.Name));
                    // Style is matched case-insensitively against StyleKeys, and its index becomes
                    // the PlayStyle value. An unknown style keeps PlayStyle.fvr and is logged.
                    String style = section.elz("Style", "Defender").ToLowerInvariant();
                    player.Style = PlayStyle.fvr;
                    int i = 0;
                    while (i < TournamentScheduler.StyleKeys.Length) {
                        if (style.Equals(TournamentScheduler.StyleKeys[i])) {
                            player.Style = unchecked((PlayStyle)i);
                            break;
                        }
                        i++;
                    }
                    if (i == TournamentScheduler.StyleKeys.Length) {
                        Debug.LogWarningFormat("Warning: '{0}' is not a recognized play style for player '{1}/{2}' in file '{3}'\n", style, section.lu, player.Name, path);
                    }

                    // The country breakdown collects each player's BestRank on a full load only.
                    // ComputeRatio runs once after all players are read.
                    if (mode == default(GameEvent)) {
                        player.SpareCounter = -1;
                        this.Countries[player.Country].Breakdown[this.TourIndex].RecordPoint(player.BestRank);
                    }
                    // 30000 is the "no start rank" default. SavePlayerIni omits StartRank when it
                    // still holds 30000, and the adjustment after GeneratePlayer only applies to
                    // that value.
                    player.StartRank = player.Rank = unchecked((Int16)section.emc("StartRank", 30000));
                    String hand = section.elz("Hand", "Right").ToLowerInvariant();
                    int tokenPos = 0;
                    // Hand tokens are lowercased and read one by one until an empty token. "Left
                    // 2HBH" sets Talent[CoachDelay] to -1 and Talent[31] to 1. Right-handed is the
                    // default, and unknown tokens are ignored.
                    ArrayUtil.ckh<float>(player.Talent);
                    player.Talent[CoachDelay] = 1.0f;
                    for (;;) {
                        line = ConfigStore.ebd(hand, ref tokenPos);
                        if (line.Length == 0) {
                            break;
                        }
                        if (line.Equals("right"))
                            player.Talent[CoachDelay] = 1.0f;
                        else if (line.Equals("left"))
                            player.Talent[CoachDelay] = -1.0f;
                        else if (line.Equals("2hbh"))
                            player.Talent[31] = 1.0f;
                        else if (line.Equals("2hfh"))
                            player.Talent[CrcShift] = 1.0f;
                    }
                    // Body holds height, weight and an optional scale vector. The default "185 75"
                    // gives height 185 and weight 75.
                    String body = section.elz("Body", "185 75");
                    tokenPos = 0;
                    entryKey = ConfigStore.ebd(body, ref tokenPos);
                    FixedMath.dax(entryKey, ref parsedValue);
                    // The lower height limit drops from 150 to 130 when IsActive is true. A value
                    // of 300 is clamped to 250.
                    player.Talent[33] = Mathf.Clamp(parsedValue, 150 - (this.IsActive ? 20 : 0), 250);
                    tallest = Mathf.Max(tallest, unchecked((Int32)player.Talent[33]));
                    smallest = Mathf.Min(smallest, unchecked((Int32)player.Talent[33]));
                    entryKey = ConfigStore.ebd(body, ref tokenPos);
                    FixedMath.dax(entryKey, ref parsedValue);
                    player.Talent[34] = Mathf.Clamp(parsedValue, 25, 250);

                    // An optional third token is scaled by 100 into Talent[35..37]. Without it all
                    // three are 1. SavePlayerIni writes a scale only when one of them differs from
                    // 1, multiplying by 0.01.
                    entryKey = ConfigStore.ebf(body, ref tokenPos);
                    if (entryKey.Length > 0) {
                        Vector3 scale = ConfigStore.ebz(entryKey) * 100;
                        player.Talent[35] = scale.x;
                        player.Talent[36] = scale.y;
                        player.Talent[37] = scale.z;
                    } else {
                        player.Talent[35] = player.Talent[36] = player.Talent[37] = 1;
                    }
                    player.FavGroundLevel = section.eme("FavGround", -2);
                    // FavPartner is 1-based in the file and stored 0-based in Region. A value of 0
                    // or a missing key becomes -1 (none), and 5 becomes 4. SavePlayerIni adds one
                    // back and skips -1.
                    player.Region = unchecked((Int16)Mathf.Clamp(section.emc("FavPartner", 0) - 1, -1, this.PlayerCount4 - 1));
                    player.ResetSingleDouble(section.eme("SingleDouble", 0));
                    player.BirthAndCareerDates[7] = unchecked((Int16)section.emc("SwitchToDoubles", 0));
                    // An empty entry in the list is stored as -10, and saving writes -10 as an
                    // empty slot. "0.5,,0.2" loads as [0.5, -10, 0.2] and saves as "0.5, , 0.2".
                    value = section.elz("SingleDoublePerYear", null);
                    if (value is not null) {
                        var parts = ConfigStore.ebg(value, ',');
                        player.SingleDoublePerYear = new float[parts.Length];
                        for (int j = 0; j < parts.Length; j++) {
                            if (parts[j].Length > 0)
                                FixedMath.dax(parts[j], ref player.SingleDoublePerYear[j]);
                            else
                                player.SingleDoublePerYear[j] = -10;
                        }
                    }
                    value = section.elz("Birthdate", "12/07/0000");
                    // Only a 10-character date is used. Its three numbers are read at offsets 0, 3
                    // and 6 into BirthAndCareerDates[0..2] in file order, and SavePlayerIni writes
                    // them back as D2/D2/D4.
                    if (value.Length == 10) {
                        for (int j = 0; j < 3; j++) {
                            player.BirthAndCareerDates[j] = unchecked((Int16)ConfigStore.ebv(value, j * 3));
                        }

                        player.ComputeBirthDay();
                    }
                    player.CachedJuniorYears = unchecked((SByte)section.emc("TurnedPro", -1));
                    player.BirthAndCareerDates[4] = unchecked((Int16)section.emc("FirstYear", 0));
                    // The third date field is capped at FirstYear minus 7. With FirstYear 2000 and
                    // 1995 in the file, it becomes 1993. This runs after ComputeBirthDay.
                    player.BirthAndCareerDates[2] = unchecked((Int16)Mathf.Min(player.BirthAndCareerDates[4] - 7, player.BirthAndCareerDates[2]));
                    String talents = section.elz("Talent");
                    if (talents is not null) {
                        this.ParseTalents(player, talents);
                    }
                    // Each of the 42 skills is read under its dxm key, defaulting to 30 and kept
                    // within 0..100.
                    for (int j = 0; j < 42; j++) {
                        if (j == 18) {
                            // Skill 18 falls back to the "Lift" key, whose default depends on
                            // style. Lift is remapped piecewise so that 35 maps to 50. Lift 20
                            // gives round(20/35 × 50) = 29, and Lift 70 gives round(50 + 35/65 ×
                            // 50) = 77.
                            player.Skill[j] = Mathf.Min(100.0f, section.eme(CPlayerBnk.dxm[j], -1.0f));
                            if (j == 18 && player.Skill[j] < 0.0f) {
                                player.Skill[j] = Mathf.Clamp(0.0f, section.eme("Lift", TournamentScheduler.LiftByStyle[(int)player.Style]), 100.0f);
                                if (player.Skill[j] < 35.0f) {
                                    player.Skill[j] = Mathf.Round(Mathf.Lerp(0.0f, 50.0f, player.Skill[j] / 35.0f));
                                } else {
                                    player.Skill[j] = Mathf.Round(Mathf.Lerp(50.0f, 100.0f, (player.Skill[j] - 35.0f) / 65.0f));
                                }
                            }
                        } else {
                            player.Skill[j] = Mathf.Clamp(0.0f, section.eme(CPlayerBnk.dxm[j], 30.0f), 100.0f);
                        }
                    }
                    // With CheckSkillRange on, players that ClampSkillsToBaseline reports are
                    // counted for the log line. Players whose BestRank is above 3 also go through
                    // ResetPlayerSkills.
                    if (checkSkillRange) {
                        if (this.ClampSkillsToBaseline(player)) {
                            wrongSkillCount++;
                        }

                        if (player.BestRank > 3) {
                            ResetPlayerSkills(player, false, -1);
                        }
                    }
                    // BaseSkills takes a copy after any clamping. SavePlayerIni writes BaseSkills,
                    // so later changes to Skill are not saved.
                    Array.Copy(player.Skill, player.BaseSkills, player.Skill.Length);
                    // The split index is the position of the first space, or 0 when there is none.
                    // It is taken before '~' becomes a space. "Juan~Carlos Ferrero" splits at 11
                    // and is stored as "Juan Carlos Ferrero", and SavePlayerIni turns spaces
                    // before index 11 back into '~'.
                    player.NameSplitIndex = (Byte)Mathf.Max(0, player.Name.IndexOf(' '));
                    player.RefreshNames(false);
                    player.Name = player.Name.Replace('~', ' ');
                    // Outfits are stored by load index for each FallbackOutfitNames key. A missing
                    // key gives an empty string, which SavePlayerIni skips.
                    if (outfits is not null) {
                        for (int id = 0; id < 2; id++) {
                            outfits[id][playerIndex] = section.elz(FallbackOutfitNames[id], string.Empty);
                        }
                    }
                    player.ParsePhotos(section.elz("Photos", null), this.IsActive);
                    player.Strategy = section.elz("Strategy", "-1");
                }
                // Generation runs in every mode except frd for human seats, unless HumanAutoOutfit
                // is set in the WorldTour config.
                if (mode != GameEvent.frd || humanAutoOutfit || !IsHumanSeat(playerIndex)) {
                    GeneratePlayer(player, random, shortcuts, section, activeOutfits, firstIsFallback);
                }

                // A player who starts in the first year of the range with no StartRank gets 1.5
                // times the first yearly rank when dze for this index is below 0.75. For example,
                // a first RankPerYear of 40 gives StartRank 60.
                if (player.BirthAndCareerDates[4] == this.FirstYears[this.TourIndex] && player.StartRank == 30000 && ConfigStore.dze(playerIndex) < 0.75f) {
                    player.StartRank = unchecked((Int16)(player.RankPerYear[0] * 1.5f));
                }
                playerIndex++;
            }
            section = section.ggp as IniFile.CSection;
        }
        Debug.LogFormat("\tLoaded '{0}' with {1:D} players (Tallest = {2:D} cm ; Smallest = {3:D} cm)\n", path, playerIndex, tallest, smallest);
        if (checkSkillRange) {
            Debug.LogFormat("\tNb Player with wrong skill range = {0:D}\n", wrongSkillCount);
        }
        // ActivePlayerCount is the number read, but never below DefaultEntryCount. The free slots
        // come right after it, and FirstNewPlayerIndex marks where they end.
        this.ActivePlayerCount = this.FirstNewPlayerIndex = Mathf.Max(playerIndex, TournamentScheduler.DefaultEntryCount);
        this.FirstNewPlayerIndex += this.FreePlayerSlots[this.TourIndex];
        // Free slots are capped so they fit under PlayerCount4 - 9. With MaxPlayer 1000, 950
        // players and 100 free slots, FirstNewPlayerIndex would be 1050, so FreePlayerSlots drops
        // to 50 and FirstNewPlayerIndex to 1000.
        if (this.FirstNewPlayerIndex > this.PlayerCount4 - 9) {
            this.FreePlayerSlots[this.TourIndex] -= this.FirstNewPlayerIndex - (this.PlayerCount4 - 9);
            Debug.LogWarningFormat("Warning: Too many 'FreePlayerSlots' (Max possible = {0:D}) in {1} ; you might want to raise 'MaxPlayer' (Current = {2:D})\n", this.FreePlayerSlots[this.TourIndex], path, this.PlayerCount4 - 9);
            this.FirstNewPlayerIndex = this.PlayerCount4 - 9;
        }
        // Free slots get TourNum set to their own index even though no section fills them.
        for (int i = this.ActivePlayerCount; i < this.FirstNewPlayerIndex; i++) {
            this.GetPlayerBank(i).TourNum = unchecked((Int16)i);
        }
        ini = null;

        if (mode == default(GameEvent)) {
            for (int c = 0; c < this.Countries.Length; c++) {
                this.Countries[c].Breakdown[this.TourIndex].ComputeRatio();
            }
        }

        if (ConfigStore.Config.ena("WT_Static", "CountCountry"))
            this.RankCountries(true);

        // AutoWatch lists players to watch by 1-based number or by name, separated by commas. Both
        // forms end up 0-based: "3" becomes 2, and a name found at index 4 becomes 5 and then 4.
        // Unknown names and unparsable numbers end up as -1000.
        if (mode == default(GameEvent)) {
            line = ConfigStore.Config.emz("WT_Static", "AutoWatch" + (this.TourIndex == 0 ? "ATP" : "WTA"));
            if (line is not null) {
                var parts = ConfigStore.ebg(line, ',');
                this.AutoWatchIndexes[this.TourIndex] = new Int32[parts.Length];
                for (int i = 0; i < this.AutoWatchIndexes[this.TourIndex].Length; i++) {
                    var first = ConfigStore.eax(parts[i], 0);
                    if (first >= '0' && first <= '9') {
                        // TryParse writes 0 on failure, so a bad number becomes -1000 below.
                        if (!Int32.TryParse(parts[i], out this.AutoWatchIndexes[this.TourIndex][i])) {
                            Debug.LogWarningFormat("Warning: /WT_Static/AutoWatch: Token #{0} '{1}' in '{2}' of isn't a valid number", i, parts[i], line);
                        }
                    } else {
                        this.AutoWatchIndexes[this.TourIndex][i] = this.FindPlayerIndex(parts[i]) + 1;
                        if (this.AutoWatchIndexes[this.TourIndex][i] <= 0) {
                            Debug.LogWarningFormat("Warning: /WT_Static/AutoWatch: can't find player '{0}' in {1}", parts[i], path);
                        }
                    }

                    if (this.AutoWatchIndexes[this.TourIndex][i] > 0)
                        this.AutoWatchIndexes[this.TourIndex][i]--;
                    else
                        this.AutoWatchIndexes[this.TourIndex][i] = -1000;
                }
            }
        }

        return outfits;
    }

    /// <summary>
    /// Does a linear, case-sensitive search over active players only. On duplicate names it returns
    /// the first match, and it returns -1 when there is none.
    /// </summary>
    internal Int32 FindPlayerIndex(string name) {
        for (int i = 0; i < this.ActivePlayerCount; i++) {
            if (this.GetPlayerBank(i).Name == name) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Writes the bank file for the current tour: the WT_Static header, then one [PlayerNNNN]
    /// section per active player, renumbered from 1 in the order left by sorting. Fields that still
    /// hold their load defaults are omitted where the code checks for them. Outfit lines are
    /// written only when outfits is given.
    /// </summary>
    internal void SavePlayerIni(string path, TournamentScheduler.SaveMode mode = SaveMode.On, string[][] outfits = null) {
        Debug.LogFormat("Saving Players.ini to : {0}\n", path);
        if (ConfigStore.Config.ena("WT_Static", "ScrambleNames")) {
            this.FixNamePairs();
        }
        FileUtil.eix(path);
        // For a path whose second character is not ':', the directory part without its trailing
        // '/' is appended to ehn() and passed to eic before the file is created.
        if (ConfigStore.eax(path, 1) != ':') {
            string directory = FileUtil.eit(path, string.Empty);
            if (ConfigStore.eax(directory, directory.Length - 1) == '/') {
                directory = directory.Substring(0, directory.Length - 1);
            }
            FileUtil.eic(FileUtil.ehn() + directory);
        }
        var file = FileUtil.eie(path, true);
        if (file is null) {
            Debug.LogWarningFormat("Warning: can't create players bank file '{0}' (file is read-only ?!?)\n", path);
            return;
        }
        // The thread culture is replaced by a copy with '.' as decimal separator, so every "g"
        // float below uses a dot. The change is not undone and stays on the thread after return.
        var culture = (System.Globalization.CultureInfo)(Thread.CurrentThread.CurrentCulture.Clone());
        culture.NumberFormat.NumberDecimalSeparator = ".";
        Thread.CurrentThread.CurrentCulture = culture;

        // SortPlayerIni chooses the save order. Exhibition clamps skills without sorting, and
        // default(PlayerSortMode) leaves the order unchanged.
        var sortMode = (PlayerSortMode)(ConfigStore.Config.enb("WT_Static", "SortPlayerIni", 0));
        if (sortMode == PlayerSortMode.Exhibition) {
            this.ClampPlayerSkills();
        } else {
            this.SortPlayers(sortMode);
        }

        // Each header value is the inverse of its load-time adjustment, so reloading gives the
        // same in-memory numbers. OutfitEntry and OutfitTE4Entry are written as fixed keys.
        String text = String.Format("[WT_Static]\r\nMaxPlayer\t=\t{0:D}\r\nMaxActivePlayer\t=\t{1:D}\r\nNbPureJunior\t=\t{5:D}\r\nFreePlayerSlots\t=\t{2:D}\r\nFirstYear\t=\t{3:D}\r\nLastYear\t=\t{4:D}\r\nOutfitEntry\t=\tOutfit\r\nOutfitTE4Entry\t=\tOutfitTE4\r\n\r\n", this.PlayerCount4 - 9, this.MaxActivePlayer - 9 - this.NbPureJuniors[this.TourIndex] * 4, this.FreePlayerSlots[this.TourIndex], this.FirstYears[this.TourIndex], this.LastYears[this.TourIndex], this.NbPureJuniors[this.TourIndex] * 4);
        file.ekr(text);
        int written = 0, j;
        // The bound equals ActivePlayerCount when FirstNewPlayerIndex and FreePlayerSlots are as
        // LoadPlayers left them, so free slots are not written.
        for (int i = 0; i < this.FirstNewPlayerIndex - this.FreePlayerSlots[this.TourIndex]; i++) {
            CPlayerBnk player = this.GetPlayerBank(i);
            // Spaces inside the first NameSplitIndex characters become '~' so the split point
            // survives a reload. Repeating the replacement gives the same result each time.
            for (j = 0; j < player.NameSplitIndex; j++) {
                player.Name = player.Name.Substring(0, player.NameSplitIndex).Replace(' ', '~') + player.Name.Substring(player.NameSplitIndex);
            }
            String country = this.Countries[player.Country].Venue;
            String scale = string.Empty;
            if (player.Talent[35] != 1 || player.Talent[36] != 1 || player.Talent[37] != 1)
                scale = string.Format(" {0:0.##} {1:0.##} {2:0.##}", player.Talent[35] * 0.01f, player.Talent[36] * 0.01f, player.Talent[37] * 0.01f);

            text = string.Format("[Player{0:D4}]\r\n{1}=\t{2}\r\n{3}=\t{4}\r\n{5}=\t{6:D}\r\n{7}=\t{8}\r\n{9}=\t{10:D2}/{11:D2}/{12:D4}\r\n{13}=\t{14:g} {15:g}{16}\r\n{17}=\t{18:D}\r\n", written + 1, ConfigStore.ecu("Name"), player.Name, ConfigStore.ecu("Country"), country, ConfigStore.ecu("BestRank"), player.BestRank, ConfigStore.ecu("Style"), TournamentScheduler.StyleLabels[(int)player.Style], ConfigStore.ecu("Birthdate"), player.BirthAndCareerDates[0], player.BirthAndCareerDates[1], player.BirthAndCareerDates[2], ConfigStore.ecu("Body"), player.Talent[33], player.Talent[34], scale, ConfigStore.ecu("FirstYear"), player.BirthAndCareerDates[4]);
            CAssert.Check(player.StartRank != 0, "");
            // 30000 is the load default and is left out of the file.
            if (player.StartRank != 30000)
                text += string.Format("{0}=\t{1:D}\r\n", ConfigStore.ecu("StartRank"), player.StartRank);
            text += string.Format("{0}=\t", ConfigStore.ecu("RankPerYear"));
            for (j = 0; j < player.BirthAndCareerDates[5]; j++) {
                if (j != 0) {
                    text += ", ";
                }

                text += player.RankPerYear[j].ToString("g");
                // Each yearly rank may be followed by its week bitmask, written as ranges. The
                // first range is preceded by a space and later ones by '.', which matches the load
                // parser. Bits 3–5 and 9 give " 3-5.9". A range starting at week 1 omits its start
                // ("-2"), and a range reaching week 52 or later omits its end.
                if (player.Flags != null && j < player.Flags.Length) {
                    UInt64 weeks = player.Flags[j];
                    if (weeks != 0) {
                        int rangeStart = -1;
                        bool firstRange = true;
                        int week;
                        for (week = 1; week <= 53; week++) {
                            if ((weeks & (1UL << week)) != 0) {
                                if (rangeStart < 0) {
                                    rangeStart = week;
                                }
                            } else if (rangeStart >= 0) {
                                if (firstRange) {
                                    firstRange = false;
                                    text += " ";
                                } else {
                                    text += ".";
                                }
                                if (week - 1 != rangeStart) {
                                    if (rangeStart > 1) {
                                        text += rangeStart;
                                    }
                                    text += "-";
                                    if (week < 52) {
                                        text += (week - 1);
                                    }
                                } else {
                                    text += rangeStart;
                                }
                                rangeStart = -1;
                            }
                        }
                    }
                }
            }
            text += "\r\n";
            // Optional fields are written only when they differ from their load defaults.
            if (player.DefaultSingleDouble != 0) {
                text += string.Format("{0}=\t{1:g}\r\n", ConfigStore.ecu("SingleDouble"), player.DefaultSingleDouble);
            }
            if (player.BirthAndCareerDates[7] != 0) {
                text += string.Format("{0}=\t{1:D}\r\n", ConfigStore.ecu("SwitchToDoubles"), player.BirthAndCareerDates[7]);
            }
            if (player.SingleDoublePerYear is not null) {
                text += string.Format("{0}=\t", ConfigStore.ecu("SingleDoublePerYear"));
                for (j = 0; j < player.SingleDoublePerYear.Length; j++) {
                    if (j != 0)
                        text += ", ";
                    if (player.SingleDoublePerYear[j] != -10)
                        text += string.Format("{0:g}", player.SingleDoublePerYear[j]);
                }
                text += "\r\n";
            }
            if (player.Region != -1) {
                text += string.Format("{0}=\t{1:D}\r\n", ConfigStore.ecu("FavPartner"), player.Region + 1);
            }
            // Skill indices 37–41 and the four named kinds are not written. Every other skill
            // takes its value from BaseSkills.
            for (SkillKind skill = SkillKind.fru; (int)skill < 42; skill++) {
                if ((int)skill < 37 || (int)skill > 41) {
                    if (skill != SkillKind.fsp && skill != SkillKind.fsq && skill != SkillKind.fsr && skill != SkillKind.fta) {
                        text += string.Format("{0}=\t{1:g}\r\n", ConfigStore.ecu(CPlayerBnk.dxm[(int)skill]), player.BaseSkills[(int)skill]);
                    }
                }
            }
            int talentCount = 0;
            // Only the first 18 talents with a positive value are written, as "Name value" pairs
            // on one line for ParseTalents to read back.
            for (j = 0; j < 18; j++) {
                if (player.Talent[j] > 0) {
                    talentCount++;
                }
            }
            if (talentCount != 0) {
                text += string.Format("{0}=\t", ConfigStore.ecu("Talent"));
                bool firstTalent = true;
                for (j = 0; j < 18; j++) {
                    if (player.Talent[j] > 0) {
                        text += string.Format("{0}{1} {2:g}", firstTalent ? string.Empty : " ", TournamentScheduler.TalentNames[j], player.Talent[j]);
                        firstTalent = false;
                    }
                }
                text += "\r\n";
            }
            // Anything other than exactly 1.0 in Talent[CoachDelay] is written as Left.
            text += string.Format("{0}=\t{1}{2}{3}\r\n", ConfigStore.ecu("Hand"), player.Talent[TournamentScheduler.CoachDelay] == 1.0f ? "Right" : "Left", player.Talent[31] != 0 ? " 2HBH" : string.Empty, player.Talent[TournamentScheduler.CrcShift] != 0 ? " 2HFH" : string.Empty);
            for (int id = 0; id < 2; id++) {
                // Outfits are looked up by TourNum, the load index, because sorting may have moved
                // this player to another position.
                if (outfits is not null && !string.IsNullOrEmpty(outfits[id][player.TourNum])) {
                    text += string.Format("{0}=\t{1}\r\n", ConfigStore.ecu(this.FallbackOutfitNames[id]), outfits[id][player.TourNum]);
                }
            }
            // The '~' form was only for writing, so the in-memory name is restored here.
            player.Name = player.Name.Replace('~', ' ');
            text += "\r\n";
            file.ekr(text);
            written++;
        }
        file.Close();
    }

    /// <summary>
    /// Reorders Players in place with an exchange sort. Each pair i&lt;j is compared, and the pair
    /// is swapped when diff is negative. Most modes sort ascending; QuarterFinal sorts descending
    /// by its averaged weights. Ties, and every comparison in Warmup, fall back to ascending Rank.
    /// </summary>
    internal void SortPlayers(TournamentScheduler.PlayerSortMode mode) {
        if (mode == default(PlayerSortMode)) {
            return;
        }
        float[] sortKeys = new float[this.Players.Length];
        // QuarterFinal precomputes one key per player from ResetWeights, the mean of weights 3 and
        // 7. Keys are swapped together with players so each key stays with its player.
        if (mode == TournamentScheduler.PlayerSortMode.QuarterFinal) {
            float[] weights = new float[9];
            for (int i = 0; i < this.FirstNewPlayerIndex; i++) {
                this.ResetWeights(i, weights);
                sortKeys[i] = (weights[3] + weights[7]) * 0.5f;
            }
        }
        int playerCount = this.FirstNewPlayerIndex - this.FreePlayerSlots[this.IsActive ? 1 : 0];
        for (int i = 0; i < playerCount; i++) {
            for (int j = i + 1; j < playerCount; j++) {
                CPlayerBnk first = this.GetPlayerBank(i);
                CPlayerBnk second = this.GetPlayerBank(j);
                float diff = 1.0f;
                // Modes not named below keep diff at 1 and never swap unless Warmup forces the
                // Rank comparison.
                if (mode == TournamentScheduler.PlayerSortMode.Group2) {
                    diff = string.CompareOrdinal(this.Countries[second.Country].FirstName, this.Countries[first.Country].FirstName);
                } else if (mode == TournamentScheduler.PlayerSortMode.Knockout) {
                    diff = string.Compare(second.Name, first.Name, StringComparison.OrdinalIgnoreCase);
                } else if (mode == TournamentScheduler.PlayerSortMode.QuarterFinal) {
                    diff = sortKeys[i] - sortKeys[j];
                } else if (mode == TournamentScheduler.PlayerSortMode.SemiFinal) {
                    // SemiFinal orders by BestRank then FirstYear. Final orders by FirstYear then
                    // BestRank, and Consolation by FirstYear then the number of ranked years.
                    diff = second.BestRank - first.BestRank;
                    if (diff == 0) {
                        diff = second.BirthAndCareerDates[4] - first.BirthAndCareerDates[4];
                    }
                } else if (mode == TournamentScheduler.PlayerSortMode.Final || mode == TournamentScheduler.PlayerSortMode.Consolation) {
                    diff = second.BirthAndCareerDates[4] - first.BirthAndCareerDates[4];
                    if (diff == 0) {
                        if (mode == TournamentScheduler.PlayerSortMode.Final) {
                            diff = second.BestRank - first.BestRank;
                        } else {
                            diff = second.BirthAndCareerDates[5] - first.BirthAndCareerDates[5];
                        }
                    }
                }
                if (diff == 0 || mode == TournamentScheduler.PlayerSortMode.Warmup) {
                    diff = second.Rank - first.Rank;
                }
                if (diff < 0) {
                    CPlayerBnk swap = this.Players[j];
                    this.Players[j] = this.Players[i];
                    this.Players[i] = swap;
                    float temp = sortKeys[j];
                    sortKeys[j] = sortKeys[i];
                    sortKeys[i] = temp;
                }
            }
        }
        sortKeys = null;
    }

    /// <summary>
    /// Checks Tour before TypeRank, so an fnj category is always fpy whatever its TypeRank.
    /// Otherwise TypeRank 6 or below gives fpv, Tour2 gives fpw, and anything else gives fpx.
    /// </summary>
    internal static CategoryGroup GetCategoryGroup(TournamentScheduler.CategoryInfo category) {
        if (category.Tour == TourLevel.fnj) {
            return CategoryGroup.fpy;
        }
        if ((int)category.TypeRank <= 6) {
            return CategoryGroup.fpv;
        }
        if (category.TypeRank == TypeRankKind.Tour2) {
            return CategoryGroup.fpw;
        }
        return CategoryGroup.fpx;
    }

    /// <summary>
    /// Orders Tournaments with the same exchange sort and then renumbers Num to match the new
    /// positions. Ties in the primary key fall through week, tour, type rank, final prize (larger
    /// first), Gain[8] and YearOffset (both larger first), then name. A mode other than Medium,
    /// Heavy or Light swaps nothing, but Num is still renumbered.
    /// </summary>
    internal void SortTourEntries(TournamentScheduler.ChangeReason mode) {
        if (mode == default(ChangeReason)) {
            return;
        }
        for (int i = 0; i < this.TournamentCount; i++) {
            for (int j = i + 1; j < this.TournamentCount; j++) {
                int diff = 1;
                if (mode == TournamentScheduler.ChangeReason.Medium) {
                    diff = string.CompareOrdinal(this.Countries[this.Tournaments[j].Country].FirstName, this.Countries[this.Tournaments[i].Country].FirstName);
                }
                if (mode == TournamentScheduler.ChangeReason.Heavy) {
                    diff = TournamentScheduler.GetCategoryGroup(this.Categories[this.Tournaments[j].Category]) - TournamentScheduler.GetCategoryGroup(this.Categories[this.Tournaments[i].Category]);
                }
                if (diff == 0 || mode == TournamentScheduler.ChangeReason.Light) {
                    diff = this.Tournaments[j].Week - this.Tournaments[i].Week;
                }
                if (diff == 0) {
                    diff = this.Categories[this.Tournaments[j].Category].Tour - this.Categories[this.Tournaments[i].Category].Tour;
                }
                if (diff == 0) {
                    diff = this.Categories[this.Tournaments[j].Category].TypeRank - this.Categories[this.Tournaments[i].Category].TypeRank;
                }
                if (diff == 0) {
                    // The prize difference is rounded, so prizes less than half a unit apart count
                    // as equal and fall through to Gain[8].
                    diff = Mathf.RoundToInt((float)(this.Tournaments[i].GetFinalPrize() - this.Tournaments[j].GetFinalPrize()));
                }
                if (diff == 0) {
                    diff = this.Tournaments[i].Gain[8] - this.Tournaments[j].Gain[8];
                }
                if (diff == 0) {
                    diff = this.Tournaments[i].YearOffset - this.Tournaments[j].YearOffset;
                }
                if (diff == 0) {
                    diff = string.CompareOrdinal(this.Tournaments[j].Name, this.Tournaments[i].Name);
                }
                if (diff < 0) {
                    TournamentInfo temp = this.Tournaments[j];
                    this.Tournaments[j] = this.Tournaments[i];
                    this.Tournaments[i] = temp;
                }
            }
        }
        // Num is rewritten after sorting so it always equals the tournament's array position.
        for (int i = 0; i < this.TournamentCount; i++) {
            this.Tournaments[i].Num = i;
        }
    }
}
