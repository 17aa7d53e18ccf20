/*
 * Writes ranking, player and yearly-statistics tables as semicolon-separated CSV files in the data
 * folder. It also publishes tournament champions and country details into config sections, filters
 * ranking rows by a name or country substring, and parses typed match scores into the current
 * match. Each script handler reads its inputs from call.hso, clamps most of them into range, and
 * reports counts back through call.hso where the script expects one. The doubles partner logic
 * shares each Competitor's two Partner slots and the two ArchiveRanks rows: FindNewPartner keeps
 * or breaks links with the help of CanTakePartner, SumPartnerPoints and ClassifyPairing.
 */
using System;

using UnityEngine;

partial class TournamentScheduler {
    /// <summary>
    /// Exports one ranking table, chosen by level, singles or doubles, race flag, filter and sort,
    /// for the shown calendar week. The file is closed at the end; an early return happens only
    /// when it cannot be created.
    /// </summary>
    internal void ExportRankingCsv(ScriptHost.ScriptCall call) {
        int doubles = Mathf.Clamp((int)call.hso.dmp(0x0), 0, 1);
        int race = Mathf.Clamp((int)call.hso.dmp(0x1), 0, 1);
        int filter = Mathf.Clamp((int)call.hso.dmp(0x2), -1, 3);
        int sort = Mathf.Clamp((int)call.hso.dmp(0x3), 0, 7);
        TourLevel level = (TourLevel)Mathf.Clamp((int)call.hso.dmp(0x4), 0, 1);

        // Index 0 is the default order and adds nothing to the file name, so sort 0 and sort 3
        // give names ending in "...Entry_" and "...EntrybyWins_".
        string[] sortNames = new string[] { "", "byName", "byCountry", "byWins", "byLosses", "byAge", "byMoves", "byPlayed" };
        string[] raceNames = new string[] { "Entry", "Race" };
        string[] typeNames = new string[] { "Singles", "Doubles" };
        string[] levelNames = new string[] { "Pro", "Junior" };

        // The name is built as data folder, "TE4_", level, "Ranking", type, race and sort names,
        // then ShownYear padded to four digits and ShownWeek to two, for example
        // "TE4_ProRankingSinglesEntrybyName_YYYY-WW.csv".
        string line = string.Format("{0}{1}_{2}Ranking{3}{4}{5}_{6:D4}-{7:D2}.csv", GameSettings.m_DataFolder, "TE4", levelNames[(int)level], typeNames[doubles], raceNames[race], sortNames[sort], Calendar.ShownYear, Calendar.ShownWeek);

        CsvHandle file = FileUtil.eie(line, true);
        if (file == null) {
            Debug.LogWarningFormat("Warning: can't create CSV file '{0}'\n", line);
            return;
        }

        string movedLabel = Localizer2.dns("PosMoved", true, 0x0);
        string playedLabel = Localizer2.dns("TrnPlayed", true, 0x0);
        movedLabel = ConfigStore.ecx(movedLabel, '\n', '\r', '\t');
        playedLabel = ConfigStore.ecx(playedLabel, '\n', '\r', '\t');
        // SortPlayersByRank must run before the table is read at the RankTables lookup below, and
        // its return value replaces sort as the index of the table to use.
        sort = SortPlayersByRank(level, sort, doubles, race, filter);
        // Doubles with race set is the team ranking: rows name a pairing, not a single player, so
        // it needs its own header and row format.
        if (doubles == 1 && race == 1) {
            line = string.Format("{0}; {1}; {2}; {3}; {4}", Localizer2.dns("Rank", true, 0x0), Localizer2.dns("Team", true, 0x0), Localizer2.dns("Points", true, 0x0), movedLabel, playedLabel);
        } else {
            line = string.Format("{0}; {1}; {2}; {3}; {4}; {5}", Localizer2.dns("Rank", true, 0x0), Localizer2.dns("Name", true, 0x0), Localizer2.dns("Country", true, 0x0), Localizer2.dns("Points", true, 0x0), movedLabel, playedLabel);
        }
        // The header is followed by one empty line before the first data row.
        line += "\r\n\r\n";
        ((FileUtil)file).ekr(line);

        TournamentScheduler.Bracket3[] table = RankTables[sort];
        Bracket3 entry;
        if (doubles == 1 && race == 1) {
            // Team rows are read until the first -1 entry or MaxDrawRows, whichever comes first.
            for (int row = 0x0; row < MaxDrawRows; ++row) {
                entry = table[row];
                int index = entry.Counts[(int)level][doubles][race];
                if (index == -1) {
                    break;
                }

                TournamentScheduler.Pairing pairing = Pairings[(int)level][index];
                // Pairings whose FirstPlayer is -1 are skipped without ending the loop.
                if (pairing.FirstPlayer != -1) {
                    CPlayerBnk first = GetPlayerBank(pairing.FirstPlayer);
                    CPlayerBnk second = GetPlayerBank(pairing.SecondPlayer);
                    // Pos is zero-based, so the written rank is Pos + 1; both partner names share
                    // one column, joined by " / ".
                    line = string.Format("{0:D}; {1} / {2}; {3:D}; {4:D}; {5:D}\r\n", pairing.Pos + 0x1, first.Name, second.Name, pairing.TotalPoint, pairing.Delta, pairing.Group4);
                    ((FileUtil)file).ekr(line);
                }
            }
        } else {
            // Individual rankings read exactly GetSeatCount(level) rows, with no -1 stop as in the
            // team branch.
            int count = GetSeatCount(level);
            for (int row = 0x0; row < count; ++row) {
                entry = table[row];
                int index = entry.Counts[(int)level][doubles][race];
                Competitor player = GetPlayer(index);
                CPlayerBnk bank = GetPlayerBank(index);
                TournamentScheduler.RankEntry rank = player.Compet[doubles].Rank[(int)level][race];
                line = string.Format("{0:D}; {1}; {2}; {3:D}; {4:D}; {5:D}\r\n", rank.Pos + 0x1, bank.Name, Countries[(int)bank.Country].Country2, rank.TotalPoint, rank.Delta, rank.Group3);
                ((FileUtil)file).ekr(line);
            }
        }
        ((FileUtil)file).Close();
    }

    /// <summary>
    /// Exports one player's profile for the shown week: identity and handedness lines, both ranking
    /// positions, every skill grouped by SkillGroups, then 18 scaled talents.
    /// </summary>
    internal void ExportPlayerCsv(ScriptHost.ScriptCall call) {
        // The index is clamped to 0..PlayerCount4-1, so with 200 players an argument of 250
        // exports player 199.
        int playerIndex = Mathf.Clamp((int)call.hso.dmp(0x0), 0, this.PlayerCount4 - 0x1);
        CPlayerBnk bank = GetPlayerBank(playerIndex);
        Competitor player = GetPlayer(playerIndex);

        // The player's name goes through FileUtil.ehu before it becomes part of the file name.
        string fileName = FileUtil.ehu(bank.Name);
        string line = string.Format("{0}{1}_Player # {2} # {3:D4}-{4:D2}.csv", GameSettings.m_DataFolder, "TE4", fileName, this.Calendar.ShownYear, this.Calendar.ShownWeek);
        CsvHandle file = FileUtil.eie(line, true);
        if (file == null) {
            Debug.LogWarningFormat("Warning: can't create CSV file '{0}'\n", line);
            return;
        }

        // Style is one-based in the key: a Style of 0 gives "PlayStyle01".
        string styleKey = string.Format("PlayStyle{0:D2}", (byte)bank.Style + 1);
        // A junior in the last junior year is looked up in the pro rankings (level 0) instead of
        // the junior ones (level 1).
        bool junior = bank.Junior && !bank.IsLastJuniorYear;
        // Talent[30] equal to -1 selects the left-hand label, nonzero Talent[32] and Talent[31]
        // select the second forehand and backhand labels, and Talent[33] is written as the height.
        // The last two lines hold Compet[0] and Compet[1] positions, each plus one.
        line = string.Format("{0}; {1}\r\n{2}; {3};\r\n{4}; {5}\r\n{6}; {7:D}\r\n{8}; {9:D}\r\n{10}; {11:D}\r\n{12}; {13:D}\r\n{14}; {15:D}\r\n{16}; {17:D}\r\n", Localizer2.dns("Name", true, 0x0), bank.Name, Localizer2.dns(styleKey, true, 0x0), bank.Talent[30] == -1.0f ? Localizer2.dns("CharHandLeft", true, 0x0) : Localizer2.dns("CharHandRight", true, 0x0), bank.Talent[32] != 0.0f ? Localizer2.dns("ForehandHand02", true, 0x0) : Localizer2.dns("ForehandHand01", true, 0x0), bank.Talent[31] != 0.0f ? Localizer2.dns("BackhandHand02", true, 0x0) : Localizer2.dns("BackhandHand01", true, 0x0), Localizer2.dns("Age", true, 0x0), bank.GetAge(true), Localizer2.dns("Height", true, 0x0), (int)bank.Talent[33], Localizer2.dns("Year", true, 0x0), this.Calendar.ShownYear, Localizer2.dns("Week", true, 0x0), this.Calendar.ShownWeek, Localizer2.dns("TitleB06", true, 0x0), player.Compet[0].Rank[junior ? 1 : 0][0].Pos + 0x1, Localizer2.dns("TitleB07", true, 0x0), player.Compet[1].Rank[junior ? 1 : 0][0].Pos + 0x1);
        ((FileUtil)file).ekr(line);

        for (int group = 0x0; group < SkillGroups.Length; ++group) {
            line = string.Format("\r\n{0}\r\n", Localizer2.dns(SkillGroups[group].Name, true, 0x0));
            ((FileUtil)file).ekr(line);

            // Start and End are both inclusive, so a group with Start 3 and End 5 writes
            // SkillName04 to SkillName06.
            int skill = (int)SkillGroups[group].Start;
            for (; skill <= (int)SkillGroups[group].End; ++skill) {
                string skillKey = "SkillName" + (skill + 0x1).ToString("D2");
                line = string.Format("{0}; {1:f1}\r\n", Localizer2.dns(skillKey, true, 0x0), bank.Skill[skill]);
                ((FileUtil)file).ekr(line);
            }
        }

        line = string.Format("\r\n{0}\r\n", Localizer2.dns("Talents", true, 0x0));
        ((FileUtil)file).ekr(line);

        for (int talent = 0x0; talent < 0x12; ++talent) {
            string talentKey = "Talent" + (talent + 0x1).ToString("D2");
            // Each talent is multiplied by its FacialBlendshapeIds entry and 0.01, then truncated:
            // a talent of 80 with an entry of 50 writes 40.
            line = string.Format("{0}; {1:D}\r\n", Localizer2.dns(talentKey, true, 0x0), (int)(bank.Talent[talent] * (float)FacialBlendshapeIds[talent] * 0.01f));
            ((FileUtil)file).ekr(line);
        }
        ((FileUtil)file).Close();
    }

    /// <summary>
    /// Exports one row per calendar year for a player in singles or doubles: past years from the
    /// coach state's RankHistory, the current year from live competition data, later years as
    /// "---".
    /// </summary>
    internal void ExportYearlyStatsCsv(ScriptHost.ScriptCall call) {
        int playerIndex = Mathf.Clamp((int)call.hso.dmp(0x0), 0, this.PlayerCount4 - 0x1);
        int doubles = Mathf.Clamp((int)call.hso.dmp(0x1), 0, 1);
        TourLevel level = (TourLevel)Mathf.Clamp((int)call.hso.dmp(0x2), 0, 1);
        CPlayerBnk bank = GetPlayerBank(playerIndex);
        Competitor player = GetPlayer(playerIndex);
        TournamentScheduler.Competition compet = player.Compet[doubles];
        CoachState.PlayerState state = GetZoneCell(player);
        CoachState coach = this.Teams[player.Reserved];

        string fileName = FileUtil.ehu(bank.Name);
        // The name has no year or week part, so each export for the same player targets the same
        // file.
        string line = string.Format("{0}{1}_YearlyStat # {2}.csv", GameSettings.m_DataFolder, "TE4", fileName);
        FileUtil file = FileUtil.eid(line);
        if (file == null) {
            Debug.LogWarningFormat("Warning: can't create CSV file '{0}'\n", line);
            return;
        }

        line = string.Format("{0}; {1}\r\n{2}; {3:D}\r\n", Localizer2.dns("Name", true, 0x0), bank.Name, Localizer2.dns("Age", true, 0x0), bank.GetAge(true));
        file.ekr(line);

        string titleLabel = Localizer2.dns("NbMainTitle", true, 0x0).Replace("\r", string.Empty);
        titleLabel = titleLabel.Replace('\n', ' ');
        line = string.Format("\r\n{0}; {1}; {2}; {3}; {4}; {5}", Localizer2.dns("Year", true, 0x0), Localizer2.dns("Rank", true, 0x0), titleLabel, Localizer2.dns("Prize", true, 0x0), Localizer2.dns("Cash", true, 0x0), Localizer2.dns("CoachScore", true, 0x0));
        file.ekr(line);

        for (int year = 0x0; year < MaxYear2; ++year) {
            line = string.Format("\r\n{0:D}; ", this.Calendar.StartYear + year);
            // Years after StartOffset lie in the future; earlier years whose history holds 0 in
            // both slot 0 and slot 1 are also written as "---". The && clauses bind before the ||.
            if (year > this.Calendar.StartOffset || year < this.Calendar.StartOffset && state.RankHistory[year][doubles][0x1] == 0x0 && state.RankHistory[year][doubles][0x0] == 0x0) {
                line += "---";
            } else if (year == this.Calendar.StartOffset) {
                int titles = 0x0;

                TournamentScheduler.CompetRound round = compet.Stats[(int)level][0x0];
                // Titles are the sum of the first ClassifyCategory(level) entries of StatFlags.
                for (int i = 0x0; i < (sbyte)ClassifyCategory(level); ++i) {
                    titles += round.StatFlags[i];
                }
                line += string.Format("{0:D}; {1:D}; {2:D}; {3:D}; {4:D}", compet.Rank[(int)level][0x0].Pos + 0x1, titles, compet.Stats[(int)level][0x0].Gain, state.Cash, (int)coach.Fatigue);
            } else {
                // History slots 1 and 3 hold running totals, so each year subtracts the year
                // before: totals of 5 after year 2 and 3 after year 1 give 2 for year 2. Year 0 is
                // written as stored.
                int wonTitles = state.RankHistory[year][doubles][0x1];
                int played = state.RankHistory[year][doubles][0x3];
                if (year != 0x0) {
                    wonTitles -= state.RankHistory[year - 0x1][doubles][0x1];
                    played -= state.RankHistory[year - 0x1][doubles][0x3];
                }
                line += string.Format("{0:D}; {1:D}; {2:D}; {3:D}; {4:D}", state.RankHistory[year][doubles][0x0] + 0x1, played, wonTitles, state.RankHistory[year][doubles][0x2], coach.Scores[year][0x0]);
            }
            file.ekr(line);
        }
        file.Close();
    }

    /// <summary>
    /// Sets or toggles the value at Score[4][2] for every unplayed match (Winner -1) among the
    /// first 128 matches of a fixture, defaulting to BracketState.Draw2 and doing nothing if
    /// neither exists.
    /// </summary>
    internal void SetUnresolvedScores(TournamentScheduler.ListKind kind, TournamentScheduler.Fixture fixture = null) {
        if (fixture == null) {
            fixture = BracketState.Draw2;
        }

        if (fixture == null) {
            return;
        }

        if (kind == ListKind.Negative) {
            for (int i = 0x0; i < 0x80; ++i) {
                if (fixture.Match[i].Winner == -1) {
                    // XOR with -1 replaces v by ~v, so 0 and -1, or 2 and -3, swap places; running
                    // it twice restores the value.
                    fixture.Match[i].Score[0x4][0x2] ^= -1;
                }
            }
        } else {
            // Any other kind is stored one below its numeric enum value.
            --kind;
            for (int i = 0x0; i < 0x80; ++i) {
                if (fixture.Match[i].Winner == -1) {
                    fixture.Match[i].Score[0x4][0x2] = (sbyte)kind;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the same Score[4][2] value for one match picked on the displayed draw, only when a
    /// draw exists and BracketState.Margin is positive.
    /// </summary>
    internal void ToggleMatchWinner(ScriptHost.ScriptCall call) {
        if (this.BracketState.Draw2 == null) {
            return;
        }

        int slot = call.hso.dmp(0x0);
        int match = call.hso.dmp(0x1);
        if (BracketState.Margin <= 0x0) {
            return;
        }

        // ResolveDrawSlot may rewrite match through ref; a result of -1 marks the case where that
        // match is toggled.
        slot = ResolveDrawSlot(this.BracketState.Draw2, slot, this.BracketState.Depth, ref match, this.BracketState.Scroll);
        if (slot == -1) {
            this.BracketState.Draw2.Match[match].Score[0x4][0x2] ^= -1;
        }
    }

    /// <summary>
    /// Skips non-digit characters from pos, returns what ConfigStore.ebv gives at the first digit,
    /// and leaves pos just past that digit run; with no digit left it returns 0 and pos equals
    /// text.Length. For "6-4", calls from pos 0 end at pos 1 and then at pos 3.
    /// </summary>
    private static int ReadNextNumber(string text, ref int pos) {
        while (pos < text.Length) {
            if (text[pos] >= '0' && text[pos] <= '9') {
                int value = ConfigStore.ebv(text, pos);
                do {
                    ++pos;
                } while (pos < text.Length && (text[pos] >= '0' && text[pos] <= '9'));
                return value;
            }
            ++pos;
        }
        return 0x0;
    }

    /// <summary>
    /// Parses a typed score such as "6-4 7-6 5" into up to five sets and commits it to CurrentMatch
    /// and GameWins only if the text is used up and one side won more sets.
    /// </summary>
    internal void ApplyMatchScores(ScriptHost.ScriptCall call) {
        string text = call.hso.dmw(-0x1);
        if (this.CurrentMatch != null && this.GameWins != null) {
            int pos = 0x0;
            // The home and away columns swap when CupSettingsInstance.Finished is set, so the
            // first number of each pair goes to column 1 instead of column 0.
            int home = (this.CupSettingsInstance.Finished ? 0x1 : 0);
            int away = (this.CupSettingsInstance.Finished ? 0x0 : 0x1);
            // Each set row holds the home games, the away games and, in column 2, a tiebreak
            // count; ArrayUtil.ckf is given -1 for all of them before parsing.
            sbyte[][] sets = global::ArrayUtil.cjx<sbyte>(0x5, 0x3, true);
            int[] wins = new int[0x2] {0x0, 0x0};
            int set;

            global::ArrayUtil.ckf<sbyte>(sets, -0x1);
            for (set = 0x0; set < 0x5 && pos < text.Length; ++set) {
                sets[set][home] = (sbyte)ReadNextNumber(text, ref pos);
                sets[set][away] = (sbyte)ReadNextNumber(text, ref pos);

                // A 7-6 or 6-7 set reads one more number as the tiebreak loser's points; the
                // winner gets at least 7 and otherwise that number plus two, so "7-6 5" stores 7
                // and 5, and "7-6 10" stores 12 and 10.
                if (Mathf.Max((int)sets[set][home], (int)sets[set][away]) == 0x7 && Mathf.Min((int)sets[set][home], (int)sets[set][away]) == 0x6) {
                    sets[set][0x2] = (sbyte)ReadNextNumber(text, ref pos);
                    int winner, loser;
                    if (sets[set][home] > sets[set][away]) {
                        winner = home;
                        loser = away;
                    } else {
                        winner = away;
                        loser = home;
                    }
                    this.CupSettingsInstance.Score[winner] = Mathf.Max(sets[set][0x2] + 0x2, 0x7);
                    this.CupSettingsInstance.Score[loser] = sets[set][0x2];
                    // Year2 is overwritten on each set, so after the loop it tells only whether
                    // the last parsed set went to a tiebreak.
                    this.CupSettingsInstance.Year2 = 0x1;
                } else {
                    this.CupSettingsInstance.Year2 = 0x0;
                }

                // Equal set games, such as the 0-0 read when the text runs out mid-set, end
                // parsing; that set does not advance set.
                if (sets[set][home] == sets[set][away]) {
                    break;
                }

                if (sets[set][home] > sets[set][away]) {
                    ++wins[home];
                } else {
                    ++wins[away];
                }
            }

            // Unconsumed text or an even set count leaves the match unchanged.
            if (pos == text.Length && Mathf.Abs(wins[0x0] - wins[0x1]) > 0x0) {
                global::ArrayUtil.ckn<sbyte>(this.CurrentMatch.Score, sets, 0x0);
                global::ArrayUtil.ckn<int>(this.GameWins, wins, 0x0);
                // Season receives set - 1, the index of the last set counted by the loop.
                this.CupSettingsInstance.Season = set - 0x1;
                SaveMatchScores(this.CurrentMatch, false);
            }
        }
        // dmx is called with an empty string at index -1 whether or not the scores were applied.
        call.hso.dmx(string.Empty, -0x1, false);
    }

    /// <summary>
    /// Writes one config section per year in which a tournament, or a tournament of the same
    /// family, produced a final, and returns the number of sections written through call.hso.
    /// </summary>
    internal void ExportChampions(ScriptHost.ScriptCall call) {
        int tourIndex = call.hso.dmp(0x0);
        int doubles = call.hso.dmp(0x1);
        NumericOutput output = call.hso.dml(0x2);
        int yearCount = 0x0;
        int champions = 0x0;
        // The unsigned cast sends negative indexes to the else branch along with indexes at or
        // above TournamentCount.
        if ((uint)tourIndex < this.TournamentCount) {
            TournamentScheduler.TournamentInfo tour = SetCurrentEntry(tourIndex);
            yearCount = this.Calendar.StartOffset;
            // a trn already played this year: increase end bound
            if (tour.Week + Mathf.Max((int)tour.DrawSeeds[0x0], (int)tour.DrawSeeds[0x1]) <= this.Calendar.Week) {
                ++yearCount;
            }
            output.dmk(tour.Name);
            // for each year (from first available year to last)
            for (int yearIndex = 0x0; yearIndex < yearCount; ++yearIndex) {
                int year = yearIndex + this.Calendar.StartYear;
                int tourNum = tourIndex;

                // In a year when this tournament is inactive, FindTourByFamily supplies another
                // tournament of the same Family; -1 skips the year.
                if (!tour.IsActiveYear(year)) {
                    tourNum = FindTourByFamily(tour.Family, year, tourIndex);
                    if (tourNum == -1) {
                        continue;
                    }
                }
                TournamentScheduler.Fixture draw = BuildDraw(tourNum, doubles, false, yearIndex, 0, true);
                if (draw.NbRound <= 0x0) {
                    CAssert.Check(draw.NbRound > 0x0);
                    continue;
                }

                // Save titled event data
                string sectionName = "Champion" + champions.ToString("D2");
                IniFile.CSection section = ConfigStore.Config.enj(sectionName, true, true);
                ++champions;

                // Rounds[NbRound - 1] gives the index of the final's match; Winner 0 means the
                // first player won, any other value the second.
                Match2 final = draw.Match[draw.Rounds[draw.NbRound - 0x1]];
                bool secondWon = final.Winner != 0;
                // A negative player slot is clamped to 0 for the lookup, and the checks below
                // write the localized "DrawBye" text in its place.
                CPlayerBnk winner = GetPlayerBank(Mathf.Max(0x0, (int)final.Player[secondWon ? 0x1 : 0x0]));
                CPlayerBnk loser = GetPlayerBank(Mathf.Max(0x0, (int)final.Player[secondWon ? 0x0 : 0x1]));
                section.emh("Year", year, ConfigStore.Config);
                section.emh("TrnNum", tourNum, ConfigStore.Config);
                if (final.Player[secondWon ? 0x1 : 0x0] >= 0x0) {
                    section.emg("Winner", winner.cls, ConfigStore.Config);
                } else {
                    section.emg("Winner", Localizer2.dns("DrawBye", true, 0x0), ConfigStore.Config);
                }
                if (final.Player[secondWon ? 0x0 : 0x1] >= 0x0) {
                    section.emg("Loser", loser.cls, ConfigStore.Config);
                } else {
                    section.emg("Loser", Localizer2.dns("DrawBye", true, 0x0), ConfigStore.Config);
                }
                section.emh("WinnerNum", winner.TourNum, ConfigStore.Config);
                section.emh("LoserNum", loser.TourNum, ConfigStore.Config);
                // For doubles, each finalist's partner is found in the draw and its number is
                // stored; a name is added only when a partner exists.
                if (doubles == 0x1) {
                    int winnerPartner = draw.FindPartner(winner.TourNum);
                    int loserPartner = draw.FindPartner(loser.TourNum);
                    section.emh("WinnerNumP", winnerPartner, ConfigStore.Config);
                    section.emh("LoserNumP", loserPartner, ConfigStore.Config);
                    if (winnerPartner != -1) {
                        section.emg("WinnerP", GetPlayerBank(winnerPartner).cls, ConfigStore.Config);
                    }
                    if (loserPartner != -1) {
                        section.emg("LoserP", GetPlayerBank(loserPartner).cls, ConfigStore.Config);
                    }
                }
                section.emg("Score", FormatScore(final, true), ConfigStore.Config);
            }
        } else {
            CAssert.Check((uint)tourIndex < this.day);
        }
        call.hso.dmu(champions);
    }

    /// <summary>
    /// Writes the name, index and two further text fields of one country into a config section,
    /// choosing the country by its position in alphabetical order of Country2.
    /// </summary>
    internal void ExportCountryList(ScriptHost.ScriptCall call) {
        string sectionName = call.hso.dmw(0x0);
        int order = call.hso.dmp(0x1);
        // The order array is built once and kept; later calls reuse it.
        if (this.CountryOrder2 == null) {
            this.CountryOrder2 = new int[this.CountryCount2];
            for (int i = 0x0; i < this.CountryCount2; ++i) {
                this.CountryOrder2[i] = i;
            }
            // For each position i, every later entry that compares smaller (ignoring case) is
            // exchanged into i through ConfigStore.dzi, so after pass i that position holds the
            // smallest remaining name.
            for (int i = 0x0; i < this.CountryCount2; ++i) {
                for (int j = i + 0x1; j < this.CountryCount2; ++j) {
                    if (string.Compare(this.Countries[this.CountryOrder2[i]].Country2, this.Countries[this.CountryOrder2[j]].Country2, true) > 0) {
                        ConfigStore.dzi<int>(ref this.CountryOrder2[i], ref this.CountryOrder2[j]);
                    }
                }
            }
        }

        // An out-of-range order is clamped to the first or last country; the result is the real
        // index into Countries.
        order = this.CountryOrder2[Mathf.Clamp(order, 0x0, this.CountryCount2 - 0x1)];
        TournamentScheduler.CountryInfo country = Countries[order];
        IniFile.CSection section = ConfigStore.Config.emr(sectionName, true, true);
        section.emg("CountryName", country.Country2, ConfigStore.Config);
        section.emh("CountryIndex", order, ConfigStore.Config);
        section.emg("CountryCode2L", country.FirstName, ConfigStore.Config);
        section.emg("CountryCode3L", country.Venue, ConfigStore.Config);
    }

    /// <summary>
    /// Collects the rows of the chosen ranking whose player, or either team member, has a name,
    /// country name or Venue containing the search text, and returns how many matched through
    /// call.hso.
    /// </summary>
    internal void FilterPlayersByName(ScriptHost.ScriptCall call) {
        string text = call.hso.dmw(0x0);
        int doubles = Mathf.Clamp((int)call.hso.dmp(0x1), 0, 0x2);
        int race = Mathf.Clamp((int)call.hso.dmp(0x2), 0, 0x1);
        int filter = Mathf.Clamp((int)call.hso.dmp(0x5), -0x1, 0x3);
        int sort = Mathf.Clamp((int)call.hso.dmp(0x6), 0x0, 0x7);
        TourLevel level = (TourLevel)Mathf.Clamp((int)call.hso.dmp(0x3), 0, 1);
        TournamentScheduler.Placing placing = (TournamentScheduler.Placing)call.hso.dmp(0x4);

        // A doubles value of 2 is handled as singles.
        if (doubles == 0x2) {
            doubles = 0;
        }

        string search = ConfigStore.ecy(text.TrimEnd(), '_');
        // EmptyString holds the previous search. When the search and every other parameter match
        // the last call, the cached count is reported again without recomputing.
        if (search.Equals(this.EmptyString, StringComparison.OrdinalIgnoreCase)) {
            if (this.FilteredIndexes != null || (search.Length == 0x0)) {
                if (doubles == this.LastFilterType && race == this.GameCount && placing == this.CurrentPlacing && sort == this.LastFilterSort && filter == this.LastFilterRecord && level == this.Division) {
                    // A count of -1 means the last search was empty, and nothing is reported.
                    if (this.FilteredCount >= 0x0) {
                        call.hso.dmu(this.FilteredCount);
                    }
                    return;
                }
            }
        }
        this.EmptyString = search;
        this.LastFilterType = doubles;
        this.GameCount = race;
        this.CurrentPlacing = placing;
        this.LastFilterSort = sort;
        this.LastFilterRecord = filter;
        this.Division = level;
        // An empty search only records the parameters and sets FilteredCount to -1.
        if (this.EmptyString.Length == 0x0) {
            this.FilteredCount = -0x1;
            return;
        }

        // The index buffer is sized once, to the larger of RankedCount and ActiveCount.
        if (this.FilteredIndexes == null) {
            this.FilteredIndexes = new short[Mathf.Max(this.RankedCount, this.ActiveCount)];
        }
        int count = call.hso.dmp(-0x1);
        // Placing.Invalid reads players in CachedSelection order after SortRankedPlayers and uses
        // the pro level; other placings read rows of the sorted rank table.
        if (placing == TournamentScheduler.Placing.Invalid) {
            SortRankedPlayers(sort, doubles, filter);
            CAssert.Check(count == this.RankedCount);
            level = TourLevel.fni;
        } else {
            sort = SortPlayersByRank(level, sort, doubles, race, filter);
            CAssert.Check(count <= this.ActiveCount);
        }

        TournamentScheduler.Bracket3[] table = this.RankTables[sort];
        this.FilteredCount = 0x0;
        // Fourth and Second placings scan the whole junior or active list and keep only rows whose
        // player has Compet[0].IsVeteran set.
        bool ranked = placing == TournamentScheduler.Placing.Fourth || placing == TournamentScheduler.Placing.Second;
        if (ranked) {
            count = level == TourLevel.fnj ? this.JuniorCount : this.ActiveCount;
        }
        for (int row = 0x0; row < count; ++row) {
            int index;
            if (placing == TournamentScheduler.Placing.Invalid) {
                index = this.CachedSelection[row];
            } else {
                index = table[row].Counts[(int)level][doubles][race];
                if (ranked && (index == -0x1 || !GetPlayer(index).Compet[0x0].IsVeteran)) {
                    continue;
                }
            }
            int current = index;
            int partner = -0x1;
            // In the team ranking the row index names a pairing, so both members are tested, first
            // player then second.
            if (doubles == 0x1 && race == 0x1 && index != -0x1 && !ranked) {
                TournamentScheduler.Pairing pairing = this.Pairings[(int)level][index];
                if (pairing.FirstPlayer != -0x1) {
                    current = pairing.FirstPlayer;
                    partner = pairing.SecondPlayer;
                }
            }
            for (int member = 0x0; member < 0x2; ++member) {
                if (current >= 0x0) {
                    CPlayerBnk bank = GetPlayerBank(current);
                    if (bank.Name.IndexOf(this.EmptyString, StringComparison.InvariantCultureIgnoreCase) >= 0x0 || this.Countries[(int)bank.Country].Country2.IndexOf(this.EmptyString, StringComparison.InvariantCultureIgnoreCase) >= 0x0 || this.Countries[(int)bank.Country].Venue.IndexOf(this.EmptyString, StringComparison.InvariantCultureIgnoreCase) >= 0x0) {
                        // The row's own index is stored once, the pairing index in team mode, even
                        // if both members match.
                        this.FilteredIndexes[this.FilteredCount++] = (short)index;
                        break;
                    }
                    current = partner;
                }
            }
        }
        call.hso.dmu(this.FilteredCount);
    }

    /// <summary>
    /// Checks one of a player's two partner links, repairs a one-sided link, and decides from
    /// schedules and doubles rank order whether to return true. second selects slot 1 instead of
    /// slot 0.
    /// </summary>
    internal bool CanTakePartner(TourLevel level, int playerIndex, bool second, bool checkSchedule = false) {
        Competitor player = GetPlayer(playerIndex);
        if (player.Partner[second ? 0x1 : 0x0] == -0x1) {
            return false;
        }

        Competitor partner = GetPlayer(player.Partner[second ? 0x1 : 0x0]);
        // If the partner's slot does not point back: a free slot is filled; a human seat takes it
        // from a non-human holder; a non-human player yields to a human partner by dropping its
        // own link and returning false.
        CAssert.Check(partner.Partner[second ? 0x1 : 0x0] == playerIndex);
        if (partner.Partner[second ? 0x1 : 0x0] != playerIndex) {
            if (partner.Partner[second ? 0x1 : 0x0] == -0x1) {
                partner.Partner[second ? 0x1 : 0x0] = (short)playerIndex;
            } else if (IsHumanSeat(playerIndex)) {
                Competitor other = GetPlayer(partner.Partner[second ? 0x1 : 0x0]);
                if (!other.Human) {
                    other.Partner[second ? 0x1 : 0x0] = -0x1;
                    partner.Partner[second ? 0x1 : 0x0] = (short)playerIndex;
                }
            } else if (partner.Human) {
                player.Partner[second ? 0x1 : 0x0] = -0x1;
                return false;
            }
        }

        if (checkSchedule) {
            // With checkSchedule, a human partner of a non-human player gives true at once.
            if (IsHumanSeat(player.Partner[second ? 0x1 : 0x0]) && !IsHumanSeat(playerIndex)) {
                return true;
            }
            bool partnerBusy = HasScheduledConflict(partner.TourNum, false, false);
            bool playerBusy = HasScheduledConflict(player.TourNum, false, false);
            // When exactly one of the two is busy, true goes to the busy player; when both are, to
            // the player with the larger index.
            if (partnerBusy) {
                if (!playerBusy) {
                    return false;
                }
                return (player.Partner[second ? 0x1 : 0x0] < playerIndex);
            } else if (playerBusy) {
                return true;
            }
        }
        // Otherwise the lower doubles Order decides: true when the partner's Order is smaller. On
        // a tie the junior side returns true, and then the larger index.
        int playerRank = player.Compet[0x1].Rank[(int)level][0x0].Order;
        int partnerRank = partner.Compet[0x1].Rank[(int)level][0x0].Order;
        if (partnerRank == playerRank) {
            CPlayerBnk playerBank = GetPlayerBank(player.TourNum);
            CPlayerBnk partnerBank = GetPlayerBank(partner.TourNum);
            if (playerBank.Junior != partnerBank.Junior) {
                return playerBank.Junior;
            }
            CAssert.Check(partnerRank != playerRank);
            return (player.Partner[second ? 0x1 : 0x0] < playerIndex);
        }
        return (partnerRank < playerRank);
    }

    /// <summary>
    /// Sums doubles points earned with a given partner from the player's weekly records, reading
    /// Points column mode for the tour of each event's category.
    /// </summary>
    internal int SumPartnerPoints(int playerIndex, int partner, int mode = 0x1) {
        CPlayerBnk bank = GetPlayerBank(playerIndex);
        // Mode 0 scans 52 weeks; any other mode scans the weeks before the current one, so in week
        // 10 it reads weeks 0 to 8.
        int weeks = (mode == 0x0) ? 0x34 : (this.Calendar.Week - 0x1);
        int total = 0x0;

        for (int week = 0x0; week < weeks; ++week) {
            MatchState result = bank.Gear[0x1][week];
            if (result.Seed != -0x1 && result.Partner == partner) {
                TournamentScheduler.CategoryInfo category = this.Categories[(int)this.Tournaments[result.Seed].Category];
                // Each matching week adds its Points entry twice.
                total += result.Points[(int)category.Tour][mode] + result.Points[(int)category.Tour][mode];
            }
        }
        return total;
    }

    /// <summary>
    /// Returns a doubles partner for the player for tourNum, keeping the current one when allowed
    /// or searching lower-ranked players otherwise; -1 means none. A chosen partner is recorded in
    /// ArchiveRanks[1].
    /// </summary>
    internal int FindNewPartner(int playerIndex, int tourNum) {
        Competitor player = GetPlayer(playerIndex);
        CPlayerBnk bank = GetPlayerBank(playerIndex);
        // Tournament numbers at or above day use slot 0 and also write slot 1; smaller numbers use
        // slot 1 only.
        bool offsetTour = tourNum >= this.day;

        TourLevel level = bank.Junior ? TourLevel.fnj : TourLevel.fni;
        CAssert.Check(!player.Suspended);

        int partnerIndex = player.Partner[offsetTour ? 0x0 : 0x1];
        if (partnerIndex != -0x1) {
            Competitor partner = GetPlayer(partnerIndex);
            // A partner linked back only through slot 0 has that link removed on both sides.
            if (offsetTour && partner.Partner[0x1] != playerIndex && partner.Partner[0x0] == playerIndex) {
                player.Partner[0x0] = partner.Partner[0x0] = -0x1;
            } else {
                CPlayerBnk partnerBank = GetPlayerBank(partnerIndex);
                if (bank.Junior == partnerBank.Junior) {
                    bool regionPartnerFree = false;
                    CAssert.Check(partner.Partner[offsetTour ? 0x0 : 0x1] == playerIndex);
                    CAssert.Check(this.ArchiveRanks[0x1][partnerIndex] == -0x1 || this.ArchiveRanks[0x1][partnerIndex] >= this.day || this.Categories[(int)this.Tournaments[this.ArchiveRanks[0x1][partnerIndex]].Category].LevelInfo == CategoryKind.Consolation);
                    // An unbusy, non-human Region player other than the current partner blocks
                    // keeping the current partner.
                    if (bank.Region != -0x1 && !offsetTour && bank.Region != partnerIndex && !IsHumanSeat(partnerIndex) && !HasScheduledConflict(bank.Region, false, false)) {
                        regionPartnerFree = true;
                    }
                    if (!partner.LastYear || !this.Calendar.IsHoliday) {
                        if (!HasScheduledConflict(partner.TourNum, false, false) && this.ArchiveRanks[0x1][partnerIndex] == -0x1 && !regionPartnerFree) {
                            CAssert.Check(!CanTakePartner(level, playerIndex, !offsetTour, true));
                            if ((int)ClassifyPairing(partnerIndex, tourNum) != 0x0) {
                                // The chance of keeping grows with points earned together: 20
                                // points keeps when the roll is below 70.
                                if (RandomIntBelow(100) < SumPartnerPoints(partnerIndex, partner.Partner[offsetTour ? 0x0 : 0x1], 0x1) + 50) {
                                    this.ArchiveRanks[0x1][partnerIndex] = tourNum;
                                    return partnerIndex;
                                }
                            }
                        }
                    }
                }

                CAssert.Check(!offsetTour || player.Partner[0x0] == player.Partner[0x1]);
                CAssert.Check(!offsetTour || partner.Partner[0x0] == partner.Partner[0x1]);
                // Links not kept are cleared on both sides, from slot 0 or 1 up to slot 1.
                for (int slot = offsetTour ? 0x0 : 0x1; slot < 0x2; ++slot) {
                    player.Partner[slot] = partner.Partner[slot] = -0x1;
                }
            }
        }

        // A non-junior with singles Order above 30 skips candidates with Order below 15, and one
        // below 15 skips candidates above 30.
        bool lowRanked = player.Compet[0x0].Rank[(int)level][0x0].Order > 0x1E;
        bool highRanked = player.Compet[0x0].Rank[(int)level][0x0].Order < 0xF;
        bool restricted = bank.Junior ? false : (lowRanked || highRanked);

        int rank = player.Compet[0x1].Rank[(int)level][0x0].Order;
        float style = bank.GetSingleDouble(-0x2);
        bool first = true;

        int seatCount = GetSeatCount(level);
        // Candidates at positions beyond limit are always accepted once reached: rank 40 among 500
        // seats gives min(148, 245) = 148, and at most 250 when slot 0 is used.
        int limit = (int)Mathf.Min((float)rank * 1.2f + (float)0x64, (float)(rank + seatCount - 0x32) * 0.5f);
        if (offsetTour) {
            limit = Mathf.Min(limit, seatCount >> 0x1);
        }

        for (int pos = rank + 0x1; pos < seatCount; ++pos) {
            int candidateIndex = this.RankTables[0x0][pos].Counts[(int)level][0x1][0x0];
            // The first pass may test the Region player instead; pos is stepped back so the ranked
            // candidate at rank + 1 is still tested next.
            if (first) {
                first = false;
                if (bank.Region != -0x1 && GetPlayer(bank.Region).Compet[0x1].Rank[(int)level][0x0].Order >= rank && !HasScheduledConflict(bank.Region, false, false)) {
                    candidateIndex = bank.Region;
                    --pos;
                }
            }
            Competitor candidate = GetPlayer(candidateIndex);
            CPlayerBnk candidateBank = GetPlayerBank(candidateIndex);
            if (bank.Junior ^ candidateBank.Junior || candidate.Human) {
                continue;
            }
            if (restricted) {
                int singlesRank = candidate.Compet[0x0].Rank[(int)level][0x0].Order;
                if ((lowRanked && singlesRank < 0xF) || (highRanked && singlesRank > 0x1E)) {
                    continue;
                }
            }
            float candidateStyle = candidateBank.GetSingleDouble(-0x2);
            // When either style is negative, a style gap of at least BaseWinChance rejects the
            // candidate unless it is the Region player.
            if (Mathf.Min(style, candidateStyle) < 0.0f && Mathf.Abs(style - candidateStyle) >= BaseWinChance && candidateIndex != bank.Region) {
                continue;
            }

            if (candidateStyle <= -1.0f && style > -1.0f) {
                continue;
            }
            int candidateRank = candidate.Compet[0x1].Rank[(int)level][0x0].Order;
            CAssert.Check(candidateRank >= rank);
            if (HasScheduledConflict(candidate.TourNum, false, false)) {
                continue;
            }

            // Among equal ranks only candidates with a larger index are taken, so two tied players
            // do not both pick each other.
            if (candidateRank == rank && candidateIndex <= playerIndex) {
                continue;
            }

            if (candidate.LastYear && this.Calendar.IsHoliday) {
                continue;
            }
            if (this.ArchiveRanks[0x1][candidateIndex] != -0x1) {
                continue;
            }
            int slot;

            // A candidate keeps its current partner when CanTakePartner allows it, or by a roll:
            // lane 1 with 90 points keeps when the roll exceeds 2 + 500 * 2 / 100 = 12.
            for (slot = (offsetTour ? 0x0 : 0x1); slot < 0x2; ++slot) {
                if (candidate.Partner[slot] != -0x1) {
                    if (CanTakePartner(level, candidateIndex, slot != 0, true) && (candidateIndex != bank.Region || IsHumanSeat(candidate.Partner[slot]))) {
                        break;
                    }
                    if (candidate.Partner[slot] != -0x1) {
                        Lane currentPairing = this.ClassifyPairing(candidate.Partner[slot], this.ArchiveRanks[0x0][candidateIndex]);
                        if ((int)currentPairing != 0x0 && RandomIntBelow(100) > 2 + 500 * (0x3 - (int)currentPairing) / (this.SumPartnerPoints(candidateIndex, candidate.Partner[slot]) + 10)) {
                            break;
                        }
                    }
                }
            }

            if (slot < 0x2) {
                continue;
            }

            Lane lane = this.ClassifyPairing(candidateIndex, tourNum);
            if ((int)lane != 0x0) {
                lane = Lane.Right;
                CAssert.Check(candidate != player);
                // With rank 40 at pos 60 the base is 59 / 69.5, about 0.85; a shared country cuts
                // it to about 0.64, and the value used is one minus that.
                float chance = Mathf.Clamp((float)(rank + 0x13) / ((float)(pos + rank) * 0.5f + 19.5f), 0.01f, 0.99f);
                if (bank.Country == candidateBank.Country) {
                    chance *= 0.75f;
                }
                chance = 1.0f - chance;
                if (lane == Lane.Left2) {
                    chance *= 0.5f;
                }

                // Any of these accepts: a roll above the points threshold, reaching limit, a roll
                // within chance scaled by the style factor, or the Region player.
                if (RandomIntBelow(100) > 2 + 2000 * (0x3 - (int)lane) / (this.SumPartnerPoints(playerIndex, candidateIndex, 0x1) + 10) || pos >= limit || RandomIntBelow(100) <= chance * 100.0f * StyleFactors[(int)candidateBank.Style] || candidateIndex == bank.Region) {
                    // Both players drop their old links in the used slots, each on both sides,
                    // before the new pair is written.
                    for (slot = (offsetTour ? 0 : 1); slot < 0x2; ++slot) {
                        if (candidate.Partner[slot] != -0x1) {
                            Competitor oldPartner = GetPlayer(candidate.Partner[slot]);
                            CAssert.Check(oldPartner.Partner[slot] == candidateIndex);
                            oldPartner.Partner[slot] = -0x1;
                            candidate.Partner[slot] = -0x1;
                        }
                        if (player.Partner[slot] != -0x1) {
                            CAssert.Check(slot != 0x0);
                            Competitor ownPartner = GetPlayer(player.Partner[slot]);
                            CAssert.Check(ownPartner.Partner[slot] == playerIndex);
                            ownPartner.Partner[slot] = -0x1;
                            player.Partner[slot] = -0x1;
                        }
                    }
                    player.Partner[0x1] = (short)candidateIndex;
                    candidate.Partner[0x1] = (short)playerIndex;
                    if (offsetTour) {
                        player.Partner[0x0] = (short)candidateIndex;
                        candidate.Partner[0x0] = (short)playerIndex;
                    }
                    this.ArchiveRanks[0x1][candidateIndex] = tourNum;
                    return candidateIndex;
                }
            }
        }
        return -0x1;
    }

    /// <summary>
    /// Tells whether the player's current tournament, singles if a start round is set there and
    /// doubles otherwise, still runs after the given week.
    /// </summary>
    internal bool HasLaterRound(int playerIndex, int week) {
        Competitor player = GetPlayer(playerIndex);
        int type = (player.Compet[0x0].StartRound != -0x1) ? 0x0 : 0x1;
        if (player.Compet[type].StartRound == -0x1) {
            return false;
        }

        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[type].StartRound][type];
        CAssert.Check(player.Rating != -0x1);
        CAssert.Check(player.Rating == fixture.BnkNum);
        TournamentScheduler.TournamentInfo tour = SetCurrentEntry(player.Rating);
        // The event runs from Week for DrawSeeds[0] weeks, so Week 20 with 2 weeks is later than
        // week 21 but not week 22.
        return (tour.Week + tour.DrawSeeds[0x0]) > week;
    }

    /// <summary>
    /// Rates how free a player is for tourNum: Lane.Right, Lane.Left2 or Lane.None. Numbers at or
    /// above day are compared after subtracting day.
    /// </summary>
    internal Lane ClassifyPairing(int playerIndex, int tourNum) {
        if (tourNum == -0x1) {
            return Lane.Right;
        }
        Competitor player = GetPlayer(playerIndex);
        if (tourNum < this.day) {
            if (this.ArchiveRanks[0x1][playerIndex] != -0x1) {
                return Lane.None;
            }

            // ArchiveRanks[0] is compared modulo day; a stored -1 stays -1 under C#'s % and never
            // equals a tournament number.
            if (this.ArchiveRanks[0x0][playerIndex] % this.day == tourNum) {
                return Lane.Right;
            }

            if (HasLaterRound(playerIndex, this.Calendar.Week + 0x1)) {
                return Lane.None;
            }

            if (this.ArchiveRanks[0x0][playerIndex] == -0x1) {
                return Lane.Left2;
            }
        } else if (this.ArchiveRanks[0x0][playerIndex] % this.day == (tourNum - this.day) || this.ArchiveRanks[0x0][playerIndex] == -0x1) {
            if (player.Rating == -0x1 || player.Rating == (tourNum - this.day)) {
                if (this.ArchiveRanks[0x0][playerIndex] == -0x1) {
                    return Lane.Left2;
                }
                return Lane.Right;
            }
        }
        return Lane.None;
    }
}
