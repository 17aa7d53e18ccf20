/*
 * Sets up a new career and builds the ranking history it starts from. NewGame seeds the calendar,
 * resets pairings and agendas, and creates or copies one human player per seat. For each seat it
 * calibrates starting skills and shifts career dates, then calls
 * SetCurHumanPlayerOptionsByPlayerOptions to set ratings, category and cash. UpdateSchedules fills
 * each player's two weekly Gear tracks with random points and with points from past tournaments in
 * Categories. SimulateTournamentToWorldTourGames runs NewGame (or loads "WorldTour"), runs
 * UpdateSchedules for non-humans, places humans at their start ranks, runs UpdateSchedules again
 * for humans only, then saves.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Builds a fresh game for every human seat. When the integer value of NewGameMode is 0, the
    /// seat count, game mode and each seat's TourNum come from settings. Any other value forces one
    /// seat, GameMode3 value 0, a new player per seat and a fixed talent preset. Direction.Forward
    /// also skips the closing RunYearlyCycle call.
    /// </summary>
    internal void NewGame(Direction NewGameMode = Direction.Neutral)
    {
        // startRank drives each seat's starting rank below. For an existing career, -1 means
        // derive it from history, 0 becomes 30000, and other values are used as they are. For a
        // new player, only a positive value is used; 0 and -1 both give 30000.
        int startRank = ConfigStore.Config.enb("WT_Intern", "StartRank", 0, true);
        // The seed is the XOR of three EvolutionTable values and dzg's result. UpdateSchedules
        // adds each player's TourNum to it before calling RandomSource.efe.
        Calendar.RandomSeed = EvolutionTable.iwf ^ EvolutionTable.iwg ^ EvolutionTable.iwh ^ (uint)ConfigStore.dzg();
        BuildNumber = global::GameSettings.m_GameSubBuild;
        Debug.LogFormat("\tStarting New Game with Rand 0x{0:X8} / 0x{1:X8} / 0x{2:X8} + GameSID = 0x{3:X8}\n",
            new object[] { EvolutionTable.iwf, EvolutionTable.iwg, EvolutionTable.iwh, Calendar.RandomSeed });

        ConfigStore.Config.eni("WT_Sav", "GameOver", 0.0);
        LoadTournament(ConfigStore.Config.ena("WT_Static", "WTA", false), true, false, 2);

        // PlayerCount3 is the next free player slot. It starts at FirstNewPlayerIndex and grows by
        // one for each seat that gets a new or copied player.
        PlayerCount3 = FirstNewPlayerIndex;
        Calendar.StartOffset = 0;
        Calendar.Week = 0;
        Calendar.ShownWeek = 52;
        // The clamp to 1..9 matches the size-9 per-seat arrays below and keeps the seat section
        // name to a single digit, WorldTour_p1 through WorldTour_p9.
        PlayerCount2 = ((int)NewGameMode != 0)
            ? 1
            : Mathf.Clamp(ConfigStore.Config.enb("WT_Intern", "NbPlayer", 1, true), 1, 9);
        CreatedHumanCount = 0;

        ResetNameQuotas();

        // Every pairing in every group is reset, along with every agenda below, so no state from a
        // previous game carries into the new one.
        for (int num2 = 0; num2 < Pairings.Length; num2++)
        {
            foreach (Pairing pairing in Pairings[num2])
            {
                pairing.Reset();
            }
        }

        for (int num3 = 0; num3 < Agendas.Length; num3++)
        {
            Agendas[num3].Reset();
        }

        // The clamped difficulty, 0 to 5 with a default of 3, is stored both in Calendar and in
        // the global GameSettings, so both hold the same level.
        int difficulty = Mathf.Clamp(ConfigStore.Config.enb("WT_Sav", "Diff", 3, true), 0, 5);
        Calendar.Difficulty = difficulty;
        global::GameSettings.m_DifficultyLevel = difficulty;
        // When NewGameMode is nonzero, GameMode3 is forced to 0. Otherwise the setting is clamped
        // to 0 or 1.
        GameMode3 = (GameMode2)(((int)NewGameMode != 0)
            ? 0
            : Mathf.Clamp(ConfigStore.Config.enb("WT_Intern", "GameMode", 0, true), 0, 1));

        // StartYear is clamped to the tour's known range plus one extra year. A stored value above
        // LastYears[TourIndex] + 1 becomes LastYears[TourIndex] + 1.
        Calendar.StartYear = Mathf.Clamp(ConfigStore.Config.enb("WT_Static", "StartYear", 2017, true),
            FirstYears[TourIndex],
            LastYears[TourIndex] + 1);

        // An empty coach name on the first team is replaced with "Coach".
        if (Teams[0].CoachName.Length == 0)
        {
            Teams[0].CoachName = "Coach";
        }

        // This writes 5 under the same section and key that ene reads later for non-junior start
        // percentages.
        if ((int)NewGameMode != 0)
        {
            ConfigStore.Config.eni("WT_Intern", "StartAvrPercent", 5.0);
        }

        FillChecksumRange(Calendar.StartYear, Calendar.StartYear, 1, GroupSeeds[TourIndex], true, -1);

        CurrentTeamIndex = 0;
        // The first team is initialized with its second argument true only for Direction.Neutral.
        Teams[CurrentTeamIndex].Initialize(0, NewGameMode == Direction.Neutral, false);

        ResetAllPlayers();

        // These three arrays carry per-seat values from the first loop into the second loop, which
        // runs only after every seat exists. array holds the year shift added to
        // BirthAndCareerDates[2], array2 holds the season year index stored in ExtraRounds, and
        // array3 holds the starting rank.
        int[] array = new int[9];
        int[] array2 = new int[9];
        float[] array3 = new float[9];

        int currentYear = Calendar.StartYear + Calendar.StartOffset;

        for (int i = 0; i < PlayerCount2; i++)
        {
            string memoryName = "WorldTour_p" + (char)('1' + i);

            IniFile.CSection section = ConfigStore.Config.emr(memoryName, true, true);
            // A TourNum of -1 marks a new player, so num8 is true. Any nonzero NewGameMode forces
            // that.
            int num6 = ((int)NewGameMode != 0) ? -1 : section.emc("TourNum", -1, true);
            float num7 = -1f;
            bool num8 = num6 == -1;
            bool flag3 = section.emb("Junior", false);

            // A new player takes the next free slot. An existing human player's bank is copied
            // into a fresh slot, so the stored player is left as it was. An existing non-human
            // player is taken over in place. In all of these cases num8 stays false for existing
            // careers.
            if (num8)
            {
                num6 = PlayerCount3++;
                CreatedHumanCount++;
            }
            else if (GetPlayer(num6).Human)
            {
                Players[PlayerCount3].CopyFrom(GetPlayerBank(num6));
                num6 = PlayerCount3++;
                CreatedHumanCount++;
            }

            // When enough slots come before the new ones, a new player starts as a copy of an
            // existing bank. Seat 0 copies ActivePlayerCount - 5, seat 1 copies ActivePlayerCount
            // - 6, and so on.
            if (num8 && FirstNewPlayerIndex >= 5 + i)
            {
                Players[num6].CopyFrom(GetPlayerBank(ActivePlayerCount - 5 - i));
            }

            ResetPlayer(num6, true);

            CPlayerBnk player = GetPlayerBank(num6);
            Competitor team = GetPlayer(num6);

            player.Skill[35] = 0f;
            player.TourNum = (short)num6;

            // This is the existing-career branch. Human is cleared here, and every seat has it set
            // back to true further down.
            if (!num8)
            {
                team.Human = false;

                string memoryName2 = string.Format("InGame_p{0:D}", i + 1);

                // The stored year becomes a career index. A stored year equal to
                // BirthAndCareerDates[4] + 3 gives index 3. A missing year of -1 gives a negative
                // index.
                int playerYear0 = ConfigStore.Config.enb(memoryName2, "Year", -1, true);
                playerYear0 -= player.BirthAndCareerDates[4];

                // With startRank -1, the rank comes from the year before the chosen one, but only
                // when that index lies in [0, BirthAndCareerDates[5]). Otherwise the player's
                // stored StartRank is used.
                if (startRank == -1)
                {
                    if (playerYear0 - 1 >= 0 && playerYear0 - 1 < player.BirthAndCareerDates[5])
                    {
                        array3[i] = player.GetYearRank(playerYear0 - 1, false, true);
                    }
                    else
                    {
                        array3[i] = player.StartRank;
                    }
                }
                else
                {
                    array3[i] = startRank != 0 ? startRank : 30000;
                }

                player.Junior = flag3;

                // In season mode, skills are rebuilt from the rank of the chosen year. This
                // happens when the index is below BirthAndCareerDates[5] and either non-negative
                // or the player is a junior. num7 keeps that rank and later becomes FormScore.
                // array[i] is how many years StartYear lies after the chosen calendar year.
                if (GameMode3 == GameMode2.Season)
                {
                    array2[i] = playerYear0;

                    if (playerYear0 < player.BirthAndCareerDates[5] && (playerYear0 >= 0 || flag3))
                    {
                        num7 = player.GetYearRank(playerYear0, true, true);
                        player.ComputeSkills(-3, num7);
                    }

                    player.Skill[35] = 0f;
                    array[i] = Calendar.StartYear - (playerYear0 + player.BirthAndCareerDates[4]);
                }
                else
                {
                    // Outside season mode, the shift is StartYear minus the last career year.
                    // Shifts of 3 or less are dropped to 0.
                    array[i] = Calendar.StartYear - player.GetLastYear();
                    if (array[i] <= 3)
                    {
                        array[i] = 0;
                    }

                    // The target skill sum num3 gives each categorized skill twice the start
                    // percentage, so the default 5 gives 10. Category-2 skills count SkillToScore
                    // of that value instead. A setting of 0 or below falls back to 5.
                    float personalStartingPercentage = ConfigStore.Config.ene("WT_Intern", flag3 ? "StartAvrPercentJunior" : "StartAvrPercent", 5f);

                    float num10 = 2f * (personalStartingPercentage > 0f ? personalStartingPercentage : 5f);
                    float num9 = CPlayerBnk.SkillToScore(num10);
                    player.Skill[35] = 0f;

                    int num3 = 0;
                    for (int j = 0; j < 42; j++)
                    {
                        if (CPlayerBnk.SkillCategories[j] > 0)
                        {
                            num3 += (int)((CPlayerBnk.SkillCategories[j] == 2) ? num9 : num10);
                        }
                    }

                    // This is a bisection over the ComputeSkills input between a = 0 and num4 =
                    // -1. Step 0 tries -0.5. If the resulting sum is below num3, a becomes -0.5
                    // and step 1 tries -0.75. Otherwise num4 becomes -0.5 and step 1 tries -0.25.
                    // num5 and num11 keep the highest under-target sum and the input that produced
                    // it.
                    float a = 0f;
                    float num4 = -1f;
                    int num5 = 0;
                    float num11 = num4;
                    // num12 is 18 minus the years between BirthAndCareerDates[2] and [4], plus
                    // junior years. A 15-year gap with 2 junior years gives 1. GetCondition of
                    // that value caps Skill[18] and BaseSkills[18] before the search.
                    int num12 = 18 - (player.BirthAndCareerDates[4] - player.BirthAndCareerDates[2] +
                                      player.GetJuniorYears());
                    float num13 = player.GetCondition(num12);

                    player.Skill[18] = player.BaseSkills[18] = Mathf.Min(num13, player.Skill[18]);

                    int step;
                    for (step = 0; step < 20; step++)
                    {
                        float num14 = (a + num4) * 0.5f;

                        player.ComputeSkills(-3, num14);

                        int num15 = 0;
                        for (int k = 0; k < 42; k++)
                        {
                            if (CPlayerBnk.SkillCategories[k] > 0)
                            {
                                num15 += (int)((CPlayerBnk.SkillCategories[k] == 2)
                                    ? CPlayerBnk.SkillToScore(player.Skill[k])
                                    : player.Skill[k]);
                            }
                        }

                        // An exact hit ends the search with that input's skills kept, so step
                        // stays below 20 and the fallback below does not run.
                        if (num15 == num3)
                        {
                            break;
                        }

                        if (num15 < num3)
                        {
                            if (num15 >= num5)
                            {
                                num5 = num15;
                                num11 = num14;
                            }

                            a = num14;
                        }
                        else
                        {
                            num4 = num14;
                        }
                    }

                    // After 20 steps without an exact hit, the best under-target input is applied
                    // again and the shortfall goes into Skill[35]. If no step ever came in under
                    // target, num11 is still -1 and Skill[35] becomes the full target.
                    if (step == 20)
                    {
                        player.ComputeSkills(-3, num11);
                        player.Skill[35] = num3 - num5;
                    }
                }
            }
            else
            {
                // A new player's career gets MaxYear2 years. RankPerYear is reallocated only if it
                // is missing or shorter than that, so a longer existing array is kept.
                player.BirthAndCareerDates[5] = player.BirthAndCareerDates[6] = (short)MaxYear2;

                if (player.RankPerYear == null ||
                    player.RankPerYear.Length < player.BirthAndCareerDates[5])
                {
                    player.RankPerYear = new float[player.BirthAndCareerDates[5]];
                }

                array3[i] = startRank > 0 ? startRank : 30000;

                // The new career begins at StartYear, with BirthAndCareerDates[2] set
                // DefaultCoachLevel years earlier.
                player.BirthAndCareerDates[4] = (short)Calendar.StartYear;
                player.BirthAndCareerDates[2] = (short)(player.BirthAndCareerDates[4] - DefaultCoachLevel);

                player.BestRank = 30000;
            }

            // Whichever branch ran, every seat ends as human with Morale 1 and Rank 30000.
            team.Human = true;
            team.Morale = 1;
            player.FavGroundLevel = -2f;
            player.Rank = 30000;

            // Only the first new slot gets the default name, country, style and talents 33 and 34,
            // which depend on IsActive. Other new slots keep what the template copy gave them.
            if (num8 && num6 == FirstNewPlayerIndex)
            {
                player.Name = ConfigStore.Config.emz("WT_Static", IsActive ? "NameWTA" : "Name", "Player");

                player.RefreshNames(true);

                player.Country = (short)FindCountryIndex("FR", CountryCode.Medium, "unknown");
                player.Style = PlayStyle.fvt;

                player.Talent[33] = IsActive ? 172f : 185f;
                player.Talent[34] = IsActive ? 57f : 80f;
            }

            if (num8)
            {
                player.LoadPhotos(i, IsActive);
            }

            // A nonzero NewGameMode applies a fixed talent preset. A new player otherwise has
            // talents 0 to 17 zeroed, and an existing career keeps its talents.
            if ((int)NewGameMode != 0)
            {
                player.Talent[0] = 50f;
                player.Talent[1] = 50f;
                player.Talent[2] = 50f;
                player.Talent[3] = 100f;
                player.Talent[4] = 0f;
                player.Talent[5] = 0f;
                player.Talent[6] = 100f;
                player.Talent[7] = 50f;
                player.Talent[8] = 66.67f;
                player.Talent[9] = 50f;
                player.Talent[10] = 100f;
                player.Talent[11] = 0f;
                player.Talent[12] = 0f;
                player.Talent[ChanceIndexHigh] = 0f;
                player.Talent[14] = 0f;
                player.Talent[15] = 0f;
                player.Talent[16] = 100f;
            }
            else if (num8)
            {
                for (int j = 0; j < 18; j++)
                {
                    player.Talent[j] = 0f;
                }
            }

            player.Skill[24] = player.Skill[25] = 100f;
            player.Skill[ConditionSkill] = 0f;
            team.Compet[0].Reputation = team.Compet[1].Reputation = 0f;

            // After AddPlayer, seat i must resolve to this same player. The two assertions below
            // check that the team's seat order follows the loop index.
            Teams[CurrentTeamIndex].AddPlayer(num6);

            Competitor _playerInfoBeforeFromNrPlayerInTournament = GetPlayerAt(i, -1);
            CPlayerBnk _currentPlayerBankBeforeFromNrInTournament = GetBankAt(i, -1);

            CoachState.PlayerState _tourGamesGeneric = GetZoneCell(_playerInfoBeforeFromNrPlayerInTournament);
            CAssert.Check((object)_playerInfoBeforeFromNrPlayerInTournament == (object)team, "");
            CAssert.Check((object)_currentPlayerBankBeforeFromNrInTournament == (object)player, "");
            // FormScore is -1 unless the season branch computed a year rank into num7.
            _tourGamesGeneric.FormScore = num7;
            _tourGamesGeneric.PercentForCoach = (byte)ConfigStore.Config.enb("Coach", "Commission", 10, true);
            _playerInfoBeforeFromNrPlayerInTournament.Discipline = 3;
            _tourGamesGeneric.GoalCompet = 2;

            if (CGame.TeEnabled)
            {
                _tourGamesGeneric.Settings.SessionCount = _playerInfoBeforeFromNrPlayerInTournament.Form = -3;
                _tourGamesGeneric.Settings.Soul = PlayerRole.fdp;
                _tourGamesGeneric.Settings.Level = 5;
            }
            else
            {
                _tourGamesGeneric.Settings.Soul = PlayerRole.fdq;
                _tourGamesGeneric.Settings.Level = 2;
            }

            _tourGamesGeneric.Settings.Female = IsActive;
            _tourGamesGeneric.Settings.fei = 0;
            _tourGamesGeneric.Settings.AutoPos = AutoPosition.fdn;
            _tourGamesGeneric.Settings.Tiredness = true;
            _tourGamesGeneric.Settings.BallDiffScale = 1f;
            _tourGamesGeneric.Settings.PrecisionScale = 1f;
            // This call sets the seat's Category, which the second loop reads. It can also
            // overwrite the skills computed above.
            SetCurHumanPlayerOptionsByPlayerOptions(team.TourNum, flag3, num8);

            _tourGamesGeneric.Drive = 5f;
            _tourGamesGeneric.Coins = 4;

            player.UpdateFatigue(false);
        }

        // The second loop runs once every seat exists. num18 is 16, and num21 is a minimum age
        // span: 14 for the junior category, otherwise the smaller of 16 and the years from
        // BirthAndCareerDates[2] to num19.
        int num17 = Calendar.StartYear;
        int num18 = 18 - 2;
        for (int i = 0; i < PlayerCount2; i++)
        {
            CPlayerBnk player = GetBankAt(i, -1);
            Competitor team = GetPlayerAt(i, -1);
            CoachState.PlayerState _tourGamesGeneric = GetZoneCell(team);

            int num19 = (GameMode3 == GameMode2.Season) ? player.BirthAndCareerDates[4] : player.GetLastYear();

            int num21 = (_tourGamesGeneric.Category == TourLevel.fnj)
                ? 14
                : Mathf.Min(num18, num19 - player.BirthAndCareerDates[2]);

            // num21 was taken from the dates before they moved. The shifted BirthAndCareerDates[2]
            // is then capped at StartYear - num21. With num21 = 16, it ends at least 16 years
            // before StartYear.
            player.BirthAndCareerDates[4] = (short)Calendar.StartYear;

            player.BirthAndCareerDates[2] += (short)array[i];
            player.BirthAndCareerDates[2] = (short)Mathf.Min((int)player.BirthAndCareerDates[2], num17 - num21);
            player.StartRank = (short)array3[i];
            // ExtraRounds receives the season year index. It is 0 for new players and for
            // non-season seats, because array2 is only written in the season branch.
            _tourGamesGeneric.ExtraRounds = array2[i];

            // Season mode computes skills from the year rank again here, because
            // SetCurHumanPlayerOptionsByPlayerOptions sets every skill when CGame.TeEnabled is
            // false.
            if (GameMode3 == GameMode2.Season)
            {
                int num22 = array2[i];

                if (num22 < player.BirthAndCareerDates[5])
                {
                    if (num22 >= 0 || _tourGamesGeneric.Category == TourLevel.fnj)
                    {
                        float ranking = player.GetYearRank(num22, true, true);
                        player.ComputeSkills(-3, ranking);
                    }
                }
            }

            // A season career is cut to one year, and other careers get MaxYear2 years. Birthday
            // and age status are then recomputed from the new dates, with currentYear fixed before
            // the loops.
            player.BirthAndCareerDates[5] = (short)((GameMode3 == GameMode2.Season) ? 1 : MaxYear2);
            player.ComputeBirthDay();
            player.UpdateAgeStatus(currentYear);
        }

        if (NewGameMode != Direction.Forward)
        {
            RunYearlyCycle(true);
        }

        if ((int)NewGameMode != 0)
        {
            ConfigStore.Config.eni("WT_Sav", "InMatch", 0.0);
        }

        Debug.LogFormat(
            "==> Starting new game (Diff = {0:D} ; Female = {1:D}; Year = {2:D}; Rank = {3:D})\n",
            new object[]
            {
                Calendar.Difficulty, IsActive, Calendar.StartYear, startRank
            });
    }

    /// <summary>
    /// Returns true when the skill's EnabledSkills entry is false. Junior ratings use this to give
    /// disabled skills 100.
    /// </summary>
    internal static bool IsSkillDisabled(SkillKind skill)
    {
        return !EnabledSkills[(int)skill];
    }

    /// <summary>
    /// Sets one seat's starting skills, ratings, Category, Pending flag and Cash. With
    /// CGame.TeEnabled, skills change only for a new player when GameMode3 is 0. Otherwise all 42
    /// skills always get one shared value.
    /// </summary>
    internal void SetCurHumanPlayerOptionsByPlayerOptions(int NrPlayerInTournament, bool bJunior, bool bNewPlayer = true)
    {
        Competitor _playerInfoFromNrPlayerInTournament = GetPlayer(NrPlayerInTournament);
        CPlayerBnk _curPlayerBankFromNrPlayerInTournament = GetPlayerBank(NrPlayerInTournament);
        CoachState.PlayerState _tourGamesGeneric = GetZoneCell(_playerInfoFromNrPlayerInTournament);

        _tourGamesGeneric.Category = bJunior ? TourLevel.fnj : TourLevel.fni;

        if (CGame.TeEnabled)
        {
            if (bNewPlayer && (int)GameMode3 == 0)
            {
                // Each categorized skill gets the start percentage p, and Skill[35] adds up p for
                // each one. Category-2 skills add SkillToScore(2p) - SkillToScore(p) instead.
                // Uncategorized skills are left alone, except Skill[18], which becomes 15 for
                // juniors and 35 otherwise.
                float num5 = ConfigStore.Config.ene("WT_Intern", bJunior ? "StartAvrPercentJunior" : "StartAvrPercent", 5f);

                float num6 = CPlayerBnk.SkillToScore(num5 * 2f) - CPlayerBnk.SkillToScore(num5);

                _curPlayerBankFromNrPlayerInTournament.Skill[35] = 0f;

                for (int i = 0; i < 42; i++)
                {
                    if (CPlayerBnk.SkillCategories[i] <= 0)
                    {
                        if (i == 18)
                        {
                            _curPlayerBankFromNrPlayerInTournament.Skill[i] = bJunior ? 15f : 35f;
                        }
                    }
                    else
                    {
                        _curPlayerBankFromNrPlayerInTournament.Skill[i] = num5;
                        _curPlayerBankFromNrPlayerInTournament.Skill[35] += (CPlayerBnk.SkillCategories[i] == 2)
                            ? num6
                            : num5;
                    }
                }
            }
        }
        else
        {
            float num7 = ConfigStore.Config.ene("WT_Intern", bJunior ? "StartAvrPercentJunior" : "StartAvrPercent", 5f);

            // Juniors get half the difficulty, so difficulty 3 gives 1.5. Others get the start
            // percentage plus BaseScale times Talent[15] percent.
            float num10 = bJunior
                ? Calendar.Difficulty * 0.5f
                : num7 + BaseScale * _curPlayerBankFromNrPlayerInTournament.Talent[15] * 0.01f;

            for (int j = 0; j < 42; j++)
            {
                _curPlayerBankFromNrPlayerInTournament.Skill[j] = num10;
            }

            _curPlayerBankFromNrPlayerInTournament.Skill[35] = 0f;
        }

        _curPlayerBankFromNrPlayerInTournament.Skill[ConditionSkill] = 0f;
        _curPlayerBankFromNrPlayerInTournament.Skill[24] = _curPlayerBankFromNrPlayerInTournament.Skill[25] = 100f;

        // Ratings are set three ways. Juniors get 20 for every enabled skill and 100 for disabled
        // ones. New players get 100 everywhere. Existing players get a value between 100 and their
        // reset Potential.
        if (bJunior)
        {
            for (int j = 0; j < 42; j++)
            {
                _tourGamesGeneric.Ratings[j] = IsSkillDisabled((SkillKind)j) ? 100f : 20f;
            }
        }
        else if (bNewPlayer)
        {
            for (int j = 0; j < 42; j++)
            {
                _tourGamesGeneric.Ratings[j] = 100f;
            }
        }
        else
        {
            _curPlayerBankFromNrPlayerInTournament.ResetPotential(true);
            for (int j = 0; j < 42; j++)
            {
                // The blend factor is (3 - Difficulty) * BaseScale2 + 1. At difficulty 3 it is
                // exactly 1, giving Potential[j]. Other levels move past Potential or back toward
                // 100, unclamped.
                _tourGamesGeneric.Ratings[j] = Mathf.LerpUnclamped(100f,
                    _curPlayerBankFromNrPlayerInTournament.Potential[j], (3f - Calendar.Difficulty) * BaseScale2 + 1f);
            }
        }

        _tourGamesGeneric.Category = bJunior ? TourLevel.fnj : TourLevel.fni;
        _tourGamesGeneric.Pending = !bJunior;
        // A nonzero Talent[14] gives HumanCashBonus. Otherwise juniors start with 0 and others
        // with BaseWage.
        _tourGamesGeneric.Cash = (_curPlayerBankFromNrPlayerInTournament.Talent[14] != 0f)
            ? HumanCashBonus
            : (bJunior ? 0 : BaseWage);
    }

    /// <summary>
    /// Writes points into each player's weekly Gear tracks 0 and 1, offset by weekOffset. An index
    /// of exactly 52 goes to this call's per-position scratch array, and anything above 52 goes to
    /// PlaceholderPlayer. With humansOnly set, it skips junior sorting, the random fill and
    /// walkover categories, and handles human players only.
    /// </summary>
    internal void UpdateSchedules(int weekOffset = 0, bool humansOnly = false)
    {
        // firstWeek starts at 52 and drops to the lowest Week - 1 among fni walkover tournaments.
        // Players ranked under 150 get that many weeks of random results.
        int firstWeek = 52;
        float pointCoeff = ConfigStore.Config.ene(GroupKeys[TourIndex], "InitPointCoeff", 0.222f);
        float pointDivAdd = ConfigStore.Config.ene(GroupKeys[TourIndex], "InitPointDivAdd", 5f);
        float juniorFactor = ConfigStore.Config.ene(GroupKeys[TourIndex], "InitPointJuniorX", BaseScale2);
        int year = Calendar.GetYear();

        int tourTracker = 0;

        if (!humansOnly)
        {
            // Each junior's points are ActiveCount minus last year's rank, so rank 3 out of 500
            // gives 497; a rank of 30000 or -1 gives 0. After SortSeeds, RankTables[0] lists the
            // juniors in that order, and both loops below read them from it.
            for (int nrPlayerTourney = 0; nrPlayerTourney < ActiveCount; nrPlayerTourney++)
            {
                CPlayerBnk _playerBank = GetPlayerBank(ActiveIndices[nrPlayerTourney]);
                CAssert.Check(_playerBank.TourNum == ActiveIndices[nrPlayerTourney], "");
                if (_playerBank.Junior)
                {
                    Competitor _team = GetPlayer(_playerBank.TourNum);
                    int rank = (int)_playerBank.GetYearRank(year - _playerBank.BirthAndCareerDates[4] - 1, false, true);
                    int points = (rank == 30000 || rank == -1) ? 0 : ActiveCount - rank;
                    _team.Compet[0].Rank[1][0].TotalPoint = (ushort)points;
                    SetSeedCell(TourLevel.fnj, tourTracker++, 0, 0, _playerBank.TourNum);
                }
            }

            CAssert.Check(tourTracker == JuniorCount, "");

            SortSeeds(TourLevel.fnj, 0, 0, null);
        }

        MatchState[] _qzxercsEvt = global::ArrayFactory.CreateFeCellArray(ActiveCount);

        for (int _xIndex = 0; _xIndex < 100; _xIndex++)
        {
            CategoryInfo category = Categories[_xIndex];
            if (category.LevelInfo == CategoryKind.Walkover && category.Tour == TourLevel.fni)
            {
                TournamentInfo _jgHis = category.ggq as TournamentInfo;
                while (_jgHis != null)
                {
                    firstWeek = Mathf.Min(_jgHis.Week - 1, firstWeek);
                    _jgHis = _jgHis.ggq as TournamentInfo;
                }
            }
        }

        if (!humansOnly)
        {
            tourTracker = 0;
            for (int playerTrackerNr = 0; playerTrackerNr < ActiveCount; playerTrackerNr++)
            {
                int _nrPlayer = ActiveIndices[playerTrackerNr];
                CAssert.Check(!(_nrPlayer == -1), "");
                // When the position holds a junior, the next junior in sorted order takes its
                // place. Juniors are therefore handled in ranking order, while non-juniors keep
                // their ActiveIndices position.
                if (GetPlayerBank(_nrPlayer).Junior)
                {
                    _nrPlayer = RankTables[0][tourTracker++].Counts[1][0][0];
                    CAssert.Check(GetPlayerBank(_nrPlayer).Junior, "");
                }

                CPlayerBnk _currPlayerInfo = GetPlayerBank(_nrPlayer);
                if (IsHumanSeat(_nrPlayer))
                {
                    continue;
                }

                // Each player's draws start after efe is called with RandomSeed plus the player's
                // TourNum and two fixed constants.
                RandomSource.efe(Calendar.RandomSeed + (uint)_currPlayerInfo.TourNum, 613566701U, 858993401U);
                // With the default coefficient 0.222, maxPoints is 4440.
                int maxPoints = (int)(20000f * pointCoeff);
                float rankValue;
                if (_currPlayerInfo.Junior)
                {
                    // Juniors aged 14 are skipped. A junior rank maps linearly onto 0 to 300: rank
                    // 125 or better gives 0, 1200 or worse gives 300, and 662.5 gives 150.
                    if (_currPlayerInfo.GetAge(false) == 14)
                    {
                        continue;
                    }

                    rankValue = _currPlayerInfo.GetYearRank(year - _currPlayerInfo.BirthAndCareerDates[4] - 1, false, true);
                    rankValue = Mathf.Clamp01((rankValue - 125f) / 1075f) * 300f;
                    maxPoints = Mathf.RoundToInt(maxPoints * juniorFactor);
                }
                else
                {
                    // Non-juniors are skipped when last year lies more than one year before their
                    // career start, or when their rank is 30000 or -1.
                    if (year - _currPlayerInfo.BirthAndCareerDates[4] - 1 < -1)
                    {
                        continue;
                    }

                    rankValue = _currPlayerInfo.GetYearRank(year - _currPlayerInfo.BirthAndCareerDates[4] - 1, false, true);
                    if (rankValue == 30000f || rankValue == -1f)
                    {
                        continue;
                    }
                }

                int tour = (int)(_currPlayerInfo.Junior ? TourLevel.fnj : TourLevel.fni);
                // Base points fall with rank. For rank 10.0 with the default divisor add of 5, the
                // result is 4440 / 15 = 296 times czx(1).
                int basePoints = (int)(maxPoints / (Mathf.Floor(rankValue) + pointDivAdd) *
                                       global::FixedMath.czx(1f + rankValue - Mathf.Floor(rankValue)));
                float chance = 40f;
                // A positive bias lowers track-0 odds and points. A bias of 0.4 gives a 24 percent
                // chance and 70 percent of basePoints.
                float bias = _currPlayerInfo.GetSingleDouble(year - 1);
                if (bias > 0f)
                {
                    chance *= 1f - bias;
                    maxPoints = (int)(basePoints * (1f - bias * 0.75f) + 0.5f);
                }
                else
                {
                    maxPoints = basePoints;
                }

                // Players ranked under 150 get firstWeek weeks of track-0 results. Others get
                // AsciiZero weeks.
                int activeWeeks = rankValue < 150f ? firstWeek : AsciiZero;

                // The weeks from weekOffset on are this history's. At a load the first of them
                // already holds the career's first ranking position, so it is written, not cleared.
                for (int week = weekOffset + 1; week < 52; week++)
                {
                    for (int j2 = 0; j2 < 2; j2++)
                    {
                        _currPlayerInfo.Gear[j2][week].Reset();
                    }
                }

                // In each of the last activeWeeks weeks, a result is drawn with the current
                // chance. A player ranked 150 or worse who draws 1 or 2 gets only a [0] value of
                // efb(n - 1) + 1, with [1] zeroed. A draw of 0 zeroes both. Every other draw sets
                // both values to the same number.
                for (int week = 52 - activeWeeks; week < 52; week++)
                {
                    if (RandomSource.efb(100) < chance)
                    {
                        MatchState _evt = week + weekOffset == 52
                            ? _qzxercsEvt[playerTrackerNr]
                            : week + weekOffset >= 52
                                ? PlaceholderPlayer
                                : _currPlayerInfo.Gear[0][week + weekOffset];
                        _evt.Seed = 0;
                        _evt.LostRound = 0;
                        _evt.Points[tour][1] = (short)RandomSource.efb(maxPoints);
                        if (rankValue >= 150f && _evt.Points[tour][1] <= 2)
                        {
                            if (_evt.Points[tour][1] != 0)
                            {
                                _evt.Points[tour][0] = (short)(RandomSource.efb(_evt.Points[tour][1] - 1) + 1);
                                _evt.Points[tour][1] = 0;
                            }
                            else
                            {
                                _evt.Points[tour][0] = _evt.Points[tour][1] = 0;
                            }
                        }
                        else
                        {
                            _evt.Points[tour][0] = _evt.Points[tour][1];
                        }
                    }
                }

                // For track 1, a negative bias picks a chance by play style, scaled by 1 + bias,
                // and scales points by 1 + 0.75 * bias. Otherwise the chance is 40 percent with
                // full basePoints.
                if (bias < 0f)
                {
                    switch (_currPlayerInfo.Style)
                    {
                        case PlayStyle.fvr:
                            chance = 5f;
                            break;
                        case PlayStyle.fvs:
                            chance = BaseScale;
                            break;
                        case PlayStyle.fvu:
                            chance = 30f;
                            break;
                        case PlayStyle.fvv:
                            chance = 35f;
                            break;
                        case PlayStyle.fsg:
                            chance = 20f;
                            break;
                        default:
                            chance = 15f;
                            break;
                    }

                    chance *= 1f + bias;
                    maxPoints = (int)(basePoints * (1f + bias * 0.75f) + 0.5f);
                }
                else
                {
                    chance = 40f;
                    maxPoints = basePoints;
                }

                // Track 1 is filled over weeks 0 to 45 from weekOffset on, with no special case
                // for small draws.
                for (int week = 0; week < 46; week++)
                {
                    if (RandomSource.efb(100) < chance)
                    {
                        MatchState _evt = week + weekOffset == 52
                            ? _qzxercsEvt[playerTrackerNr]
                            : week + weekOffset >= 52
                                ? PlaceholderPlayer
                                : _currPlayerInfo.Gear[1][week + weekOffset];
                        _evt.Seed = 0;
                        _evt.LostRound = 0;
                        _evt.Points[tour][1] = (short)RandomSource.efb(maxPoints);
                        _evt.Points[tour][0] = _evt.Points[tour][1];
                    }
                }
            }
        }

        for (int _xIndex = 0; _xIndex < 100; _xIndex++)
        {
            CategoryInfo TourneyNr = Categories[_xIndex];
            // Categories are skipped when they are walkovers on a humans-only pass, or when
            // DrawLimits[0] is below CrcShift and the kind is neither Walkover nor Loss3.
            if (TourneyNr.LevelInfo == CategoryKind.Walkover && humansOnly)
            {
                continue;
            }

            if (TourneyNr.DrawLimits[0] < CrcShift && TourneyNr.LevelInfo != CategoryKind.Walkover &&
                TourneyNr.LevelInfo != CategoryKind.Loss3)
            {
                continue;
            }

            int tour = (int)TourneyNr.Tour;
            TournamentInfo _jgHis = TourneyNr.ggq as TournamentInfo;

            while (_jgHis != null)
            {
                // weeksAgo, from dbb, is the Gear index that each past tournament's points are
                // written to, before weekOffset is added.
                int weeksAgo = global::FixedMath.dbb(52 - _jgHis.Week - 1, 52);
                if (TourneyNr.LevelInfo == CategoryKind.Walkover)
                {
                    // In a walkover, the non-human players whose last-year rank plus floor(max(0,
                    // 16 * bias)) equals place + 1 + GetBestPlayer() fill places 0 to 7. Each gets
                    // AmountRankingPoints * 5 / (4 * place + 3). With 300, place 0 earns 500 and
                    // place 1 earns 214.
                    int AmountRankingPoints = TourneyNr.SetRanks[tour][0][0][0];
                    int num3 = _jgHis.GetBestPlayer();

                    for (int place = 0; place < 8; place++)
                    {
                        for (int playerTrackChronNr = 0; playerTrackChronNr < ActiveCount; playerTrackChronNr++)
                        {
                            int _nrPlayer = ActiveIndices[playerTrackChronNr];
                            CPlayerBnk _currPlayerInfo = GetPlayerBank(_nrPlayer);
                            if (
                                !(_currPlayerInfo.Junior ^ (TourneyNr.Tour == TourLevel.fnj)) &&
                                year - _currPlayerInfo.BirthAndCareerDates[4] - 1 >= 0 &&
                                (int)_currPlayerInfo.GetYearRank(year - _currPlayerInfo.BirthAndCareerDates[4] - 1, false, true) +
                                Mathf.Floor(Mathf.Max(0f, _currPlayerInfo.GetSingleDouble(year - 1) * 16f)) == place + 1 + num3 &&
                                !GetPlayer(_nrPlayer).Human
                            )
                            {
                                // Walkover points go only to track 0, and only when the index is
                                // 52 or below.
                                if (weeksAgo + weekOffset <= 52)
                                {
                                    MatchState _evt = weeksAgo + weekOffset == 52
                                        ? _qzxercsEvt[playerTrackChronNr]
                                        : _currPlayerInfo.Gear[0][weeksAgo + weekOffset];
                                    _evt.Points[tour][1] = (short)(AmountRankingPoints * 5 / (4 * place + 3));
                                    _evt.Points[tour][0] = _evt.Points[tour][1];
                                    _evt.Seed = (short)_jgHis.Num;
                                }
                            }
                        }
                    }
                }
                else if (weeksAgo != 0)
                {
                    int AmountRankingPoints = TourneyNr.SetRanks[tour][0][0][0];
                    tourTracker = 0;

                    for (int playerTrackerNr = 0; playerTrackerNr < ActiveCount; playerTrackerNr++)
                    {
                        int _alNRPlayerFin = ActiveIndices[playerTrackerNr];
                        CAssert.Check(!(_alNRPlayerFin == -1), "");
                        if (!humansOnly && GetPlayerBank(_alNRPlayerFin).Junior)
                        {
                            _alNRPlayerFin = RankTables[0][tourTracker++].Counts[1][0][0];
                            CAssert.Check(GetPlayerBank(_alNRPlayerFin).Junior, "");
                        }

                        CPlayerBnk _alcfPlayerFin = GetPlayerBank(_alNRPlayerFin);
                        // A player takes part when their junior flag matches the category's tour
                        // and their Human flag equals humansOnly.
                        if (!(_alcfPlayerFin.Junior ^ (TourneyNr.Tour == TourLevel.fnj)) &&
                            !(GetPlayer(_alNRPlayerFin).Human ^ humansOnly))
                        {
                            RandomSource.efe(Calendar.RandomSeed + (uint)_alcfPlayerFin.TourNum, 613566701U, 858993401U);
                            int num5;
                            if (_alcfPlayerFin.Junior)
                            {
                                if (_alcfPlayerFin.GetAge(false) == 14)
                                {
                                    continue;
                                }

                                // A junior's effective rank is the 0-to-300 mapping plus 8.
                                // Non-juniors use their raw rank, and ranks of 30000 or -1 are
                                // skipped.
                                num5 = (int)(Mathf.Clamp01(
                                    (_alcfPlayerFin.GetYearRank(year - _alcfPlayerFin.BirthAndCareerDates[4] - 1, false, true) - 125f) /
                                    1075f) * 300f) + 8;
                            }
                            else
                            {
                                num5 = (int)_alcfPlayerFin.GetYearRank(year - _alcfPlayerFin.BirthAndCareerDates[4] - 1, false, true);
                                if (num5 == 30000 || num5 == -1)
                                {
                                    continue;
                                }
                            }

                            for (int j2 = 0; j2 < 2; j2++)
                            {
                                MatchState _evt = weeksAgo + weekOffset == 52
                                    ? _qzxercsEvt[playerTrackerNr]
                                    : weeksAgo + weekOffset >= 52
                                        ? PlaceholderPlayer
                                        : _alcfPlayerFin.Gear[j2][weeksAgo + weekOffset];
                                // The partner cell is the same week when DrawSeeds[0] is 1.
                                // Otherwise it is the week before, routed the same way.
                                MatchState _ghnxEvt = _jgHis.DrawSeeds[0] == 1
                                    ? _evt
                                    : weeksAgo - 1 + weekOffset == 52
                                        ? _qzxercsEvt[playerTrackerNr]
                                        : weeksAgo - 1 + weekOffset >= 52
                                            ? PlaceholderPlayer
                                            : _alcfPlayerFin.Gear[j2][weeksAgo - 1 + weekOffset];
                                // num6 is the larger of the points already in the two cells. num7
                                // is the effective rank, pushed up by bias * 100 on track 0 for a
                                // positive bias and on track 1 for a negative one.
                                int num6 = Mathf.Max((int)_evt.Points[tour][1], (int)_ghnxEvt.Points[tour][1]);
                                int num7 = num5;
                                float num8 = 40f;
                                float num9 = _alcfPlayerFin.GetSingleDouble(year - 1);
                                if (j2 == 0)
                                {
                                    if (num9 > 0f)
                                    {
                                        num8 *= 1f - num9;
                                        num7 += (int)(num9 * 100f);
                                    }
                                }
                                else if (num9 < 0f)
                                {
                                    num8 *= 1f + num9;
                                    num7 -= (int)(num9 * 100f);
                                }

                                // The new draw scales inversely with rank. If czx gives 1, an
                                // amount of 100 and num7 of 4 give 100 * 9 / 9 + 1 = 101. It
                                // replaces num6 only when num6 is at most half of it.
                                int num10 = (int)(global::FixedMath.czx(RandomSource.eez()) *
                                                  AmountRankingPoints * 9f / (num7 + 5) + 1f);
                                if (num6 <= num10 / 2)
                                {
                                    num6 = num10;
                                }

                                // With DrawSeeds[0] equal to 2, the current week is cleared and
                                // marked with Seed -1, and the points land in the week before. A
                                // player ranked under SeedRanks[j2] * (j2 + 1) gets them with
                                // TopPresence odds, others with num8 percent odds.
                                if (_jgHis.DrawSeeds[0] == 2)
                                {
                                    _ghnxEvt.Points[tour][1] = 0;
                                    if (num7 < _jgHis.SeedRanks[j2] * (j2 + 1))
                                    {
                                        if (RandomSource.efb(100) < _jgHis.TopPresence * 100f)
                                        {
                                            _ghnxEvt.Points[tour][1] = (short)num6;
                                        }
                                    }
                                    else if (RandomSource.efb(100) < num8)
                                    {
                                        _ghnxEvt.Points[tour][1] = (short)num6;
                                    }

                                    _evt.Seed = -1;
                                    _evt.Points[tour][0] = _evt.Points[tour][1] = 0;
                                    _ghnxEvt.Points[tour][0] = _ghnxEvt.Points[tour][1];
                                    _ghnxEvt.Seed = (short)_jgHis.Num;
                                }
                                else
                                {
                                    // Otherwise the week's [0] is made equal to its [1], and its
                                    // Seed becomes the tournament number.
                                    _evt.Points[tour][0] = _evt.Points[tour][1];
                                    _evt.Seed = (short)_jgHis.Num;
                                }
                            }
                        }
                    }
                }

                _jgHis = _jgHis.ggq as TournamentInfo;
            }
        }
    }

    /// <summary>
    /// Builds or loads a world tour and prepares its first week. Backward mode first forces
    /// difficulty 3 and writes three settings. A nonzero mode runs NewGame, and 0 loads
    /// "WorldTour". The rest rebuilds history through AdvanceSeason, two UpdateSchedules passes and
    /// RunSeason before saving.
    /// </summary>
    internal void SimulateTournamentToWorldTourGames(Direction NewGameMode = Direction.Neutral)
    {
        if (NewGameMode == Direction.Backward)
        {
            Calendar.Difficulty = 3;
            ConfigStore.Config.eni("WT_Sav", "Diff", (double)Calendar.Difficulty);
            ConfigStore.Config.eni("WT_Sav", "SubDiff", 10d);
            ConfigStore.Config.eni("WT_Sav", "NbSet_qn", 1d);
        }

        global::GameSettings.m_DifficultyLevel = Calendar.Difficulty;

        if ((int)NewGameMode != 0)
        {
            NewGame(NewGameMode);
        }
        else
        {
            LoadWorldTour(true, "WorldTour");
        }

        Alert.IsLocked = false;

        GetBankAt(0, -1).UpdateFatigue(false);

        ClearGroups();

        AdvanceSeason(MatchStage.Middle, -1);

        // This full pass fills the history of non-human players. The humans-only pass later adds
        // human tournament points after start ranks are placed.
        UpdateSchedules(0, false);

        int num6;

        foreach (Fixture[] ina in Brackets2)
        {
            foreach (Fixture qdgEvt in ina)
            {
                qdgEvt.Reset();
            }
        }

        foreach (Fixture[] eiiuGroups0 in AltSlots)
        {
            foreach (Fixture eiiuGroups1 in eiiuGroups0)
            {
                eiiuGroups1.Reset();
            }
        }

        // ckb is called with ByteMask on the iwp array of each non-null archive entry.
        for (int num3 = 0; num3 < MaxYear2; num3++)
        {
            if (Archives[num3] != null)
            {
                global::ArrayUtil.ckb<byte>(Archives[num3].iwp, (byte)ByteMask, -1);
            }
        }

        // The calendar is set back to week 0, showing week 52 of the year before StartYear.
        // DayOfWeek stays 7 until after the save at the end.
        this.Calendar.DayOfWeek = 7;
        this.Calendar.Week = 0;
        this.Calendar.Wind = 0;
        this.Calendar.ShownWeek = 52;
        this.Calendar.ShownYear = (ushort)(this.Calendar.StartYear - 1);
        for (int num4 = 0; num4 < 2; num4++)
        {
            this.Brackets[num4].Round = -1;
            global::ArrayUtil.ckb<Bracket2.BracketState>(this.Brackets[num4].Outcomes, (Bracket2.BracketState)(-1), -1);
            foreach (Bracket2.TeamEntry eip in this.Brackets[num4].Team)
            {
                eip.Reset();
            }
        }

        if ((int)NewGameMode <= 0)
        {
            // IsLoaded2 is false only while ProcessWeek(-1) runs, and is set back to true right
            // after.
            this.RunSeason(RankPhase.Unknown);
            this.IsLoaded2 = false;
            this.ProcessWeek(-1);
            this.IsLoaded2 = true;
            bool fs = false;
            for (int num4 = 0; num4 < this.PlayerCount2; num4++)
            {
                CPlayerBnk player = GetBankAt(num4, -1);
                if (player.StartRank != 30000)
                {
                    int fu = (player.Junior ? 1 : 0);
                    fs = true;
                    // fv is the target table position: StartRank - 1, minus one for each earlier
                    // seat with a better StartRank, then clamped to 0 to ActiveCount. StartRank 5
                    // with one earlier seat at 3 gives 3.
                    int fv = (int)player.StartRank - 1;
                    for (int fw = 0; fw < num4; fw++)
                    {
                        if (GetBankAt(fw, -1).StartRank < player.StartRank)
                        {
                            fv--;
                        }
                    }

                    fv = Mathf.Clamp(fv, 0, ActiveCount);
                    for (int fx = 0; fx < 2; fx++)
                    {
                        // num2 sits midway, rounded up, between the points of the players at fv
                        // and fv - 1. For example, 1000 and 1200 give 1100. At fv 0 it takes that
                        // player's points, raised by 15 percent for StartRank 1.
                        num6 = this.RankTables[0][fv].Counts[fu][fx][0];
                        int fy = GetPlayer(num6).Compet[fx].Rank[fu][0].TotalPoint;
                        int num2;
                        if (fv != 0)
                        {
                            num6 = this.RankTables[0][fv - 1].Counts[fu][fx][0];
                            num2 = GetPlayer(num6).Compet[fx].Rank[fu][0].TotalPoint + fy + 1 >> 1;
                        }
                        else
                        {
                            num2 = fy;
                            if (player.StartRank == 1)
                            {
                                num2 = (int)(num2 * 1.15f);
                            }
                        }

                        // Season mode scales the target by bias. Track 0 with a bias of 0.2 keeps
                        // 0.85 * 0.8 = 68 percent.
                        if (this.GameMode3 == GameMode2.Season)
                        {
                            float num5 = player.GetSingleDouble(this.Calendar.StartYear + this.Calendar.StartOffset - 1);
                            if (fx == 0 && num5 > 0f)
                            {
                                num2 = (int)(num2 * (1f - num5 * 0.75f) * (1f - num5));
                            }
                            else if (fx == 1 && num5 < 0f)
                            {
                                num2 = (int)(num2 * (1f + num5 * 0.75f) * (1f + num5));
                            }
                        }

                        // The target is split evenly over num7 weeks, 16 by default, with the
                        // remainder going to the last week. For example, 1100 over 16 gives 68
                        // each and 80 in the last week.
                        int num7 = ConfigStore.Config.enb(this.GroupKeys[this.TourIndex],
                            player.Junior ? (fx != 0 ? "NbBestTrnJuniorD" : "NbBestTrnJuniorS")
                            : (fx != 0 ? "NbBestTrnD" : "NbBestTrnS"), 16, true);
                        int num8 = 0;
                        while (num8 < num7)
                        {
                            // Spreads num7 slots evenly over weeks 4 to 46. For example, with num7
                            // = 16, slot 0 is week 4 and slot 15 is week 42 * 15 / 15 + 4 = 46. If
                            // num7 is 1, the single slot is week 4.
                            MatchState fe = player.Gear[fx][42 * num8 / Mathf.Max(1, num7 - 1) + 4];
                            fe.Seed = 0;
                            fe.LostRound = 0;
                            if (num8 == num7 - 1)
                            {
                                fe.Points[fu][0] = (short)(num2 - num2 / num7 * (num7 - 1));
                            }
                            else
                            {
                                fe.Points[fu][0] = (short)(num2 / num7);
                            }

                            fe.Points[fu][1] = fe.Points[fu][0];
                            num8++;
                        }

                        // The player's position on this track is set to fv, the slot whose points
                        // were used to build the target.
                        GetPlayer(player.TourNum).Compet[fx].Rank[fu][0].Pos = (short)fv;
                    }
                }
            }

            this.UpdateSchedules(0, true);
            // RunSeason(RankPhase.None) runs again only when at least one seat had a StartRank
            // other than 30000.
            if (fs)
            {
                this.RunSeason(RankPhase.None);
            }

            for (int num4 = 0; num4 < this.ActiveCount; num4++)
            {
                num6 = this.ActiveIndices[num4];
                CAssert.Check(num6 != -1, "");
                this.UpdatePlayerMilestones(num6, true);
                for (int num9 = 0; num9 < 2; num9++)
                {
                    Competition playerTourIndx = GetPlayer(num6).Compet[num9];

                    // Reputation is ReputationWeights[1] / ((Pos + ReputationWeights[2]) * (1 -
                    // ReputationWeights[0])), scaled by ReputationWeights[4] on track 1. BestRank
                    // starts at the current position.
                    playerTourIndx.Reputation = this.ReputationWeights[1] /
                                                ((playerTourIndx.Rank[0][0].Pos +
                                                  ReputationWeights[2]) *
                                                 (1f - ReputationWeights[0]));
                    playerTourIndx.BestRank = playerTourIndx.Rank[0][0].Pos;
                    if (num9 == 1)
                    {
                        playerTourIndx.Reputation *= this.ReputationWeights[4];
                    }
                }
            }
        }

        // DayOfWeek is 7 while SaveWorldTour runs and becomes 9 only afterwards.
        this.Calendar.Temperature = this.Calendar.Difficulty;
        this.Calendar.Pressure = 0;
        this.Calendar.IsLeap = false;
        this.Calendar.Phase = 0;
        this.ActiveSchedule = new MatchRules();
        this.SaveCounters();
        this.SaveWorldTour("WorldTour", true, -1);
        this.Calendar.DayOfWeek = 9;
    }
}
