internal partial class TournamentScheduler {
    /// <summary>
    /// Simulates one match game by game and returns the winning side, 0 or 1. Seats 0 and 2 form
    /// side 0 and seats 1 and 3 form side 1, so a seat's side is always idx &amp; 1. compet 1 fills
    /// four seats; other values fill two. setsWon and pointsWon are added to and never cleared
    /// here, and setsWon also drives in-match pressure. When mode is not Unspecified, the match is
    /// shown through the "Match" menu and config values. It drops back to silent simulation if the
    /// menu cannot open or a menu-thread wait fails.
    /// </summary>
    internal int SimulateMatch(TournamentScheduler.Match2 match, int compet, int setsToWin, int ground, float[] weights, int[] setsWon, int[] pointsWon, Difficulty2 tieBreakRule, bool silent = false, TournamentScheduler.BonusKind mode = TournamentScheduler.BonusKind.Unspecified, TournamentScheduler.TournamentInfo tournament = null) {
        // Holds each seat's Player2 for the current phase, so the rating calls in the phase loop
        // can pass the opposing seat as idx ^ 1.
        CPlayerBnk[] players = global::ArrayFactory.CreatePlayerBankArray(4);
        SeatPlayers[0] = match.Player[0];
        SeatPlayers[1] = match.Player[1];
        // Partner seats are filled even in singles, but the per-seat loops below read only the
        // first NbPlayer entries.
        SeatPlayers[2] = GetPlayer(SeatPlayers[0]).Partner[0];
        SeatPlayers[3] = GetPlayer(SeatPlayers[1]).Partner[0];
        int idx, sub;
        TourLevel tourLevel;
        string team1Key, team2Key;
        int retiredSide;
        float staminaThreshold;
        int receiver, tieBreakServer, tieBreakReceiver, lastSet, rankGap;
        CMenu menu;
        bool focusPhase, finished;
        int winner;
        bool allJunior;

        // Without a tournament, the tour level is Junior only when every scanned seat reports
        // IsJunior, and the first senior stops the scan. compet * 2 + 2 scans two seats for compet
        // 0 and four for compet 1.
        if ((object)tournament == null) {
            allJunior = true;
            idx = 0;
            for (; idx < compet * 2 + 2; idx++) {
                if (!GetPlayerBank(SeatPlayers[idx]).IsJunior()) {
                    allJunior = false;
                    break;
                }
            }
            tourLevel = allJunior ? TourLevel.Junior : TourLevel.Senior;
        } else {
            tourLevel = Categories[(int)tournament.Category].Tour;
        }
        // These two config sections carry per-side display flags. They are swapped below when only
        // side 1 has a human, so "Match_t1" then describes side 1.
        team1Key = "Match_t1";
        team2Key = "Match_t2";
        retiredSide = -1;
        // The shared cup settings and every PlayerStates entry, not just the seated ones, are
        // reset at the start of each match.
        CupSettingsInstance.Reset();
        idx = 0;
        for (; idx < PlayerStates.Length; idx++) {
            PlayerStates[idx].Reset();
        }
        // NbPlayer bounds every per-seat loop from here on.
        CupSettingsInstance.NbPlayer = compet == 1 ? 4 : 2;
        CupSettingsInstance.Ground = ground;
        CupSettingsInstance.Compet = compet;
        CupSettingsInstance.Phase = 0;
        tieBreakServer = 0;
        tieBreakReceiver = 0;
        // Picks the first server. A draw of 8–15 makes seat 0 serve (Week2 0) to receiver seat 1,
        // and a draw of 0–7 makes seat 1 serve to seat 0. Week2 and receiver always change
        // together, stepping back by one modulo 4 or being restored as a pair, so server and
        // receiver stay on opposite sides.
        if ((RandomIntBelow(16) & 8) != 0) {
            CupSettingsInstance.Week2 = 0;
            receiver = 1;
        } else {
            CupSettingsInstance.Week2 = 1;
            receiver = 0;
        }
        // Score rows are indexed by the current set (Season). Columns 0 and 1 hold games per side,
        // and column 2 holds a tiebreak loser's points.
        match.Score[CupSettingsInstance.Season][0] = match.Score[CupSettingsInstance.Season][1] = 0;
        match.Sets = 1;
        // Zero-based index of the deciding set: setsToWin 3 gives 4 (the fifth set), and setsToWin
        // 2 gives 2.
        lastSet = setsToWin * 2 - 2;
        idx = 0;
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            // Form holds the seat's ranking position for this competition and tour level, and
            // TeamRanks holds that position per side.
            PlayerStates[idx].Form = GetPlayer(SeatPlayers[idx]).Compet[compet].Rank[(int)(sbyte)tourLevel][0].Pos;
        }
        TeamRanks[0] = PlayerStates[0].Form;
        TeamRanks[1] = PlayerStates[1].Form;
        // In doubles a side's rank is the mean of both partners, computed as (a + b) >> 1 because
        // + binds tighter than >>. Positions 12 and 31 give 43 >> 1 = 21.
        if (compet == 1) {
            TeamRanks[0] = TeamRanks[0] + PlayerStates[2].Form >> 1;
            TeamRanks[1] = TeamRanks[1] + PlayerStates[3].Form >> 1;
        }
        // A positive rankGap means side 0 has the larger position number. Several pressure and
        // phase rules below depend on its sign and size.
        rankGap = TeamRanks[0] - TeamRanks[1];
        idx = 0;
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            PlayerStates[idx].Set(GetPlayerBank(SeatPlayers[idx]));
            // Each of these two talents, when nonzero, trims one skill by 5% before any rating is
            // computed.
            if (PlayerStates[idx].Player2.Talent[31] != 0f) {
                PlayerStates[idx].Player2.Skill[3] *= 0.95f;
            }
            if (PlayerStates[idx].Player2.Talent[CrcShift] != 0f) {
                PlayerStates[idx].Player2.Skill[0] *= 0.95f;
            }
        }
        idx = 0;
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            float exchange = 0f;
            if (compet == 0) {
                exchange = ApplyExchangeEffects(PlayerStates[idx].Player2, PlayerStates[idx ^ 1].Player2, weights, idx & 1);
            }
            // This first rating is computed with the focus flag true. It only feeds the upset
            // check and the computer energy decisions below, and the phase loop recomputes it.
            PlayerStates[idx].GroupBonuses[0] = ComputeEffectiveRating(PlayerStates[idx].Player2, compet, weights, MaxEnergy, PlayerStates[idx ^ 1].Player2, true, idx & 1) + exchange;
        }
        idx = 0;
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            float upsetTalent = 0f;
            // Singles only: a player rated more than 10% above the opponent, whose side's position
            // number is more than 10 larger than the other side's, gets Talent[8] passed into the
            // morale factor.
            if (compet == 0 && PlayerStates[idx].GroupBonuses[0] > PlayerStates[idx ^ 1].GroupBonuses[0] * 1.1f) {
                if (rankGap > 10 && idx == 0 || rankGap < -10 && idx != 0) {
                    upsetTalent = PlayerStates[idx].Player2.Talent[8];
                }
            }
            // Speed keeps the morale factor as the baseline. Power is multiplied by energy modes
            // and is restored from Speed whenever a mode is dropped. Agility is the tactic
            // multiplier, where 1 means no change.
            PlayerStates[idx].Speed = PlayerStates[idx].Power = GetMoraleFactor(PlayerStates[idx].Player2, upsetTalent);
            PlayerStates[idx].Agility = 1f;
            PlayerStates[idx].ApplySkills();
        }
        menu = null;
        if (mode != TournamentScheduler.BonusKind.Unspecified) {
            CurrentMatch = match;
            GameWins = setsWon;
            // When side 0 has no human but side 1 does, Finished is set and the team keys are
            // swapped. From then on, every config write XORs side indices with Finished so the
            // human side appears first.
            if (!IsHumanSeat(SeatPlayers[0])) { // not human
                if (compet == 0 || !IsHumanSeat(SeatPlayers[2])) {
                    if (IsHumanSeat(SeatPlayers[1]) || compet == 1 && IsHumanSeat(SeatPlayers[3])) {
                        CupSettingsInstance.Finished = true;
                        ConfigStore.Swap<string>(ref team1Key, ref team2Key);
                    }
                }
            }
            idx = 0;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                // For each human seat, Endurance comes from three ratings weighted by
                // CPlayerBnk.RatingWeights and divided by 300. A weighted sum of 180 gives ratio
                // 0.6 and Endurance 40.5.
                if (GetPlayer(PlayerStates[idx].Player2.TourNum).Human) {
                    float ratio = 0f;
                    int ratingMode = compet == 0 ? -1 : -2;
                    RatingParts[0] = ComputeEffectiveRating(PlayerStates[idx].Player2, ratingMode, weights, 0f, null, true, 0);
                    RatingParts[1] = ComputeBaseRating(PlayerStates[idx].Player2, ratingMode, weights);
                    RatingParts[2] = ComputeBreakChance(PlayerStates[idx].Player2, ratingMode, weights, 1f, null, null, 0f, -1);
                    sub = 0;
                    for (; sub < 3; sub++) {
                        ratio += RatingParts[sub] * CPlayerBnk.RatingWeights[sub];
                    }
                    ratio /= 300f;
                    PlayerStates[idx].Endurance = (1f - ratio) * 100f + 0.5f;
                }
            }
            // Server is written in display order, so with the swap in effect a serving seat 0 is
            // shown as 1.
            ConfigStore.Config.SetValue("WT_Intern", "Server", (double)(CupSettingsInstance.Week2 ^ (CupSettingsInstance.Finished ? 1 : 0)));
            ConfigStore.Config.SetValue(team1Key, "Retired", 0.0);
            ConfigStore.Config.SetValue(team2Key, "Retired", 0.0);
            // If the menu cannot be opened, the mode is cleared and the whole match runs silently.
            menu = OpenTopMenu("Match", false);
            if ((object)menu != null) {
                bool firstPass = true;
                SaveMatchScores(match, true);
                // Repeats until the menu sets StartMatch. Each pass rereads the human choices so
                // the preview saved by SaveMatchScores reflects them. A failed menu-thread wait
                // leaves the loop with whatever was last read.
                do {
                    if (!CGameTe.WaitForMenuThread(null, true)) {
                        break;
                    }
                    idx = 0;
                    for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                        PlayerStates[idx].Agility = 1f;
                        if (IsHumanSeat(SeatPlayers[idx])) {
                            // The section suffix is the character 49 + n, '1' to '4', with sides
                            // swapped into display order. Unswapped, seat 2 reads "_p3"; swapped,
                            // it reads "_p4".
                            string section = string.Concat(SaveKeyPrefix, "_p", ((char)(49 + (idx ^ (CupSettingsInstance.Finished ? 1 : 0)))).ToString());
                            Competitor competitor = GetPlayer(SeatPlayers[idx]);
                            CoachState.PlayerState state = GetZoneCell(competitor);
                            state.EnergyMode = (sbyte)ConfigStore.Config.GetInt(section, "EnergyMode", 0, true);
                            // XP boost values are zeroed only on the first pass, so a value set in
                            // the menu survives later passes.
                            if (firstPass) {
                                ConfigStore.Config.SetValue(section, "XpBoost", 0.0);
                                ConfigStore.Config.SetValue(section, "XpBoostCost", 0.0);
                            }
                            PlayerStates[idx].PairBonuses[0] = ConfigStore.Config.GetFloat(section, "XpBoost", 0f);
                            PlayerStates[idx].PairBonuses[1] = ConfigStore.Config.GetFloat(section, "XpBoostCost", 0f);
                            if (state.EnergyMode != 0) {
                                // multiply the strength according to the selected energy mode
                                PlayerStates[idx].Power *= MatchWeightTable[0, state.EnergyMode - 1];
                                PlayerStates[idx].ApplySkills();
                            }
                            // Stamina is set here for the preview; the phase loop recomputes it
                            // from skills.
                            PlayerStates[idx].Stamina = PlayerStates[idx].Player2.GetReturnRatio();
                            if (compet == 0) {
                                state.MatchTactic = (PlayStyle)(byte)ConfigStore.Config.GetInt(section, "MatchTactic", 0, true);
                                if (state.MatchTactic != PlayerStates[idx].Player2.Style) {
                                    // A tactic other than the natural style sets Agility from
                                    // TacticMatrix. Seats not selected in their team lose a
                                    // further 0.02, reduced by 4% per equipment-bonus point: a
                                    // bonus of 5 makes the loss 0.016.
                                    PlayerStates[idx].Agility = TacticMatrix[(int)(byte)PlayerStates[idx].Player2.Style, (int)(byte)state.MatchTactic];
                                    if (!Teams[competitor.Reserved].IsSelected(SeatPlayers[idx])) {
                                        float bonus = GetEquipmentBonus(PlayerStates[idx].Player2, global::CoachGrade.Tactics, ArrayFactory.Closed);
                                        PlayerStates[idx].Agility -= 0.02f * (1f - bonus * 4f * 0.01f);
                                    }
                                    if (PlayerStates[idx].Player2.Talent[9] != 0f) {
                                        // Talent[9] recovers part of the gap to 1, counted in
                                        // thousandths. Agility 0.9 with talent 3 adds 0.1 × 3 ×
                                        // 6.67 + 0.05 = 2.051 thousandths, and flooring gives
                                        // 0.902.
                                        float gain = (1f - PlayerStates[idx].Agility) * PlayerStates[idx].Player2.Talent[9] * 667f / 100f + 0.05f;
                                        PlayerStates[idx].Agility = UnityEngine.Mathf.Floor(PlayerStates[idx].Agility * 1000f + gain) / 1000f;
                                    }
                                }
                            }
                        }
                    }
                    SaveMatchScores(match, true);
                    idx = 0;
                    for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                        // Runs after the preview save. Power goes back to the baseline, so energy
                        // multipliers never compound across passes and the final setup below
                        // starts from unmodified values.
                        PlayerStates[idx].Power = PlayerStates[idx].Speed;
                        PlayerStates[idx].ApplySkills();
                    }
                    firstPass = false;
                } while (!ConfigStore.Config.GetBool("WT_Intern", "StartMatch", false));
            } else {
                // Clearing mode here makes every later display and config step skip this match.
                mode = TournamentScheduler.BonusKind.Unspecified;
            }
        }
        idx = 0;
        // Final pre-match setup per seat, run whether or not the match is shown.
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            SeatStyles[idx] = PlayerStates[idx].Player2.Style;
            PlayerStates[idx].Injury = 0;
            // A nonzero XP boost charges its cost against Skill[35] in both the live and the
            // stored skill arrays. The boost then becomes a rating multiplier: 10 gives 1.1 and 0
            // gives 1.
            if (PlayerStates[idx].PairBonuses[0] != 0f) {
                PlayerStates[idx].Player2.Skill[35] -= PlayerStates[idx].PairBonuses[1];
                PlayerStates[idx].SkillValues[35] = PlayerStates[idx].Player2.Skill[35];
            }
            PlayerStates[idx].PairBonuses[0] = PlayerStates[idx].PairBonuses[0] / 100f + 1f;
            // For humans, Injury stores the chosen energy mode: 0 for none, or 1 or 2 as an index
            // into MatchWeightTable. In singles the chosen tactic replaces the style used for the
            // whole match.
            if (IsHumanSeat(SeatPlayers[idx])) {
                string section = Localizer.Translate(string.Concat(SaveKeyPrefix, "_p", ((char)(49 + (idx ^ (CupSettingsInstance.Finished ? 1 : 0)))).ToString()));
                CoachState.PlayerState state = GetZoneCell(GetPlayer(SeatPlayers[idx]));
                if (mode != TournamentScheduler.BonusKind.Unspecified) {
                    state.EnergyMode = (sbyte)ConfigStore.Config.GetInt(section, "EnergyMode", 0, true);
                }
                PlayerStates[idx].Injury = state.EnergyMode;
                if (compet == 0) {
                    if (mode != TournamentScheduler.BonusKind.Unspecified) {
                        state.MatchTactic = (PlayStyle)(byte)ConfigStore.Config.GetInt(section, "MatchTactic", 0, true);
                    }
                    if (state.MatchTactic != PlayerStates[idx].Player2.Style) {
                        // SeatStyles keeps the style that is reapplied at the start of every
                        // phase.
                        SeatStyles[idx] = PlayerStates[idx].Player2.Style = state.MatchTactic;
                    }
                }
            }
            // Computer seats pick an energy mode themselves. When the other side's rank exceeds
            // three times their Form plus 100 and their rating is over 1.3 times the opponent's,
            // Power above 0.95 takes mode 2 and above 0.85 takes mode 1; Form 20 against rank 170
            // meets the rank test. A weaker gap (twice Form plus 50, rating over 1.2 times, Power
            // above 0.95) takes mode 1.
            if (!IsHumanSeat(SeatPlayers[idx])) {
                int opponent = idx != 0 ? 0 : 1;
                if (TeamRanks[idx & 1 ^ 1] > PlayerStates[idx].Form * 3 + 100 && PlayerStates[idx].GroupBonuses[0] > PlayerStates[opponent].GroupBonuses[0] * 1.3f) {
                    if (PlayerStates[idx].Power > 0.95f) {
                        PlayerStates[idx].Injury = 2;
                    } else if (PlayerStates[idx].Power > 0.85f) {
                        PlayerStates[idx].Injury = 1;
                    }
                } else if (TeamRanks[idx & 1 ^ 1] > PlayerStates[idx].Form * 2 + 50 && PlayerStates[idx].Power > 0.95f) {
                    if (PlayerStates[idx].GroupBonuses[0] > PlayerStates[opponent].GroupBonuses[0] * 1.2f) {
                        PlayerStates[idx].Injury = 1;
                    }
                }
            }
            // A chosen mode scales Power once here and stays in force until the seat's side loses
            // a set.
            if (PlayerStates[idx].Injury != 0) {
                PlayerStates[idx].Power *= MatchWeightTable[0, PlayerStates[idx].Injury - 1];
                PlayerStates[idx].ApplySkills();
            }
        }
        focusPhase = false;
        finished = false;
        winner = -1;
        // Each pass is one phase. Ratings are rebuilt from current stamina, style and focus flag,
        // then games are played until the match ends, a set ends, or the focus flag changes.
        while (!finished) {
            idx = 0;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                PlayerStates[idx].Volley = 0f;
                ArrayUtil.Copy<float>(PlayerStates[idx].Player2.Skill, PlayerStates[idx].SkillValues, 0);
                PlayerStates[idx].Player2.Style = SeatStyles[idx];
                // Baseline runs from 1.5 at Skill[29] 0 down to 0.75 at 100, and it scales every
                // pressure effect in the game loop.
                PlayerStates[idx].Baseline = 1.5f - PlayerStates[idx].Player2.Skill[29] / 100f * 0.75f;
                // Below a threshold set by Skill[20], a low Skill[24] lowers Stamina and several
                // skills. Skill[20] 50 gives threshold 50, and Skill[24] 40 gives 0.9 before the
                // exponent. With an exponent of 1, skills 0, 3, 19 and 21 drop by 10% and skill 6
                // by 5%. Falling under half the threshold also hits skills 1, 4 and 8.
                staminaThreshold = 80f - PlayerStates[idx].Player2.Skill[20] * 0.6f;
                if (PlayerStates[idx].Player2.Skill[24] < staminaThreshold) {
                    PlayerStates[idx].Stamina = 1f - (staminaThreshold - PlayerStates[idx].Player2.Skill[24]) / 100f;
                    PlayerStates[idx].Stamina = UnityEngine.Mathf.Pow(PlayerStates[idx].Stamina, 1f / (1.05f - BusinessWeight * PlayerStates[idx].Player2.Skill[34] * 0.01f));
                    PlayerStates[idx].Player2.Skill[0] *= PlayerStates[idx].Stamina;
                    PlayerStates[idx].Player2.Skill[3] *= PlayerStates[idx].Stamina;
                    PlayerStates[idx].Player2.Skill[6] *= (PlayerStates[idx].Stamina + 1f) / 2f;
                    PlayerStates[idx].Player2.Skill[19] *= PlayerStates[idx].Stamina;
                    PlayerStates[idx].Player2.Skill[21] *= PlayerStates[idx].Stamina;
                    if (PlayerStates[idx].Player2.Skill[24] < staminaThreshold * 0.5f) {
                        PlayerStates[idx].Player2.Skill[1] *= PlayerStates[idx].Stamina;
                        PlayerStates[idx].Player2.Skill[4] *= PlayerStates[idx].Stamina;
                        PlayerStates[idx].Player2.Skill[8] *= (PlayerStates[idx].Stamina + 1f) / 2f;
                    }
                } else {
                    PlayerStates[idx].Stamina = 1f;
                }
                // A computer seat not already in an energy mode switches to mode 2 once Skill[24]
                // drops under the competition's threshold.
                if (PlayerStates[idx].Injury == 0 && !IsHumanSeat(SeatPlayers[idx]) && PlayerStates[idx].Player2.Skill[24] < EcoThresholds[compet]) {
                    PlayerStates[idx].Injury = 2;
                    PlayerStates[idx].Power *= MatchWeightTable[0, PlayerStates[idx].Injury - 1];
                }
                PlayerStates[idx].ApplySkills();
                players[idx] = PlayerStates[idx].Player2;
            }
            // BonusMask is cleared before this phase's rating calls, and its bits are what the
            // shown match writes to the team sections below.
            ArrayUtil.Clear<int>(BonusMask);
            idx = 0;
            int loserPoints, winnerPoints;
            float exchange;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                exchange = 0f;
                if (compet == 0) {
                    exchange = ApplyExchangeEffects(PlayerStates[idx].Player2, players[idx ^ 1], weights, idx & 1);
                }
                // The phase rating is the effective rating with the focus flag, times tactic
                // Agility, times the XP multiplier, plus the singles exchange term. Slot 2 holds
                // the base rating times the XP multiplier.
                PlayerStates[idx].GroupBonuses[0] = ComputeEffectiveRating(PlayerStates[idx].Player2, compet, weights, MaxEnergy, players[idx ^ 1], focusPhase, idx & 1) * PlayerStates[idx].Agility * PlayerStates[idx].PairBonuses[0] + exchange;
                PlayerStates[idx].GroupBonuses[2] = ComputeBaseRating(PlayerStates[idx].Player2, compet, weights) * PlayerStates[idx].PairBonuses[0];
            }
            // In doubles each side is folded onto seats 0 and 1 by averaging every slot with the
            // partner seat.
            if (compet == 1) {
                idx = 0;
                for (; idx < 2; idx++) {
                    sub = 0;
                    for (; sub < 4; sub++) {
                        PlayerStates[idx].GroupBonuses[sub] = (PlayerStates[idx].GroupBonuses[sub] + PlayerStates[idx + 2].GroupBonuses[sub]) * 0.5f;
                    }
                }
            }
            idx = 0;
            float rankBonus;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                // Volley is zeroed at the top of each phase, so this computes it fresh: Speed 0.9
                // and Skill[29] 50 give 0.1 × 50 / 100 × 25 = 1.25. Each game copies it into
                // Focus.
                if (PlayerStates[idx].Volley < 1f) {
                    PlayerStates[idx].Volley = (1f - PlayerStates[idx].Speed) * 50f / (PlayerStates[idx].SkillValues[29] + 50f);
                    PlayerStates[idx].Volley *= 25f;
                } else {
                    CAssert.Check(false, "");
                }
                // Lower position numbers add more to the side's rating. With ActiveCount 100, Form
                // 1 gives 20 before smoothing, and Form 101 or more gives 0. The result is halved,
                // and halved again in doubles, where both partners add to the same side.
                rankBonus = (ActiveCount - PlayerStates[idx].Form + 1) * 20f / ActiveCount;
                rankBonus = FixedMath.Smooth(UnityEngine.Mathf.Max(0f, rankBonus)) * 0.5f;
                if (compet == 1) {
                    rankBonus *= 0.5f;
                }
                PlayerStates[idx & 1].GroupBonuses[0] += rankBonus;
            }
            idx = (int)(PlayerStates[0].GroupBonuses[0] - PlayerStates[1].GroupBonuses[0]);
            int favourite;
            float fitness, maxDrop, roll;
            // The XOR is negative when the rating difference and rankGap have opposite signs,
            // meaning the higher-rated side also has the smaller position number. This requires a
            // lead of at least Generation truncated rating points and 10 positions. If that
            // favourite is level or ahead in sets, its rating drops by a random share of gap ×
            // Handicap, with the draw raised to the side's fitness.
            if (UnityEngine.Mathf.Abs(idx) >= Generation && UnityEngine.Mathf.Abs(rankGap) >= 10 && (idx ^ rankGap) < 0) {
                favourite = idx > 0 ? 0 : 1;
                if (setsWon[favourite] >= setsWon[favourite ^ 1]) {
                    int gap = UnityEngine.Mathf.Abs(idx);
                    fitness = compet == 1 ? (GetFitness(PlayerStates[favourite].Player2) + GetFitness(PlayerStates[favourite + 2].Player2)) * 0.5f : GetFitness(PlayerStates[favourite].Player2);
                    maxDrop = gap * Handicap;
                    roll = RandomFloat();
                    roll = UnityEngine.Mathf.Pow(roll, fitness);
                    PlayerStates[favourite].GroupBonuses[0] = UnityEngine.Mathf.Max(0f, PlayerStates[favourite].GroupBonuses[0] - roll * maxDrop);
                    // The favourite side's Volley, for both its seats, becomes roll × 50 and
                    // replaces the value computed above.
                    PlayerStates[favourite].Volley = PlayerStates[favourite + 2].Volley = roll * 50f;
                }
            }
            idx = 0;
            float factor;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                // Skill[29] below StressLevel cuts ratings by 5% plus up to 20%. A gap of 15 gives
                // factor 0.2, adds 40 to Volley and a multiplier of 0.8, eased to 0.9 while the
                // side trails in sets. Serve keeps the multiplier for the break-chance call.
                if (PlayerStates[idx].Player2.Skill[29] < StressLevel) {
                    factor = UnityEngine.Mathf.Min(0.2f, (StressLevel - PlayerStates[idx].Player2.Skill[29]) * 0.01f);
                    factor += 0.05f;
                    PlayerStates[idx].Volley += factor * 100f * 2f;
                    factor = 1f - factor;
                    if (setsWon[idx & 1] < setsWon[idx & 1 ^ 1]) {
                        factor = (factor + 1f) * 0.5f;
                    }
                    PlayerStates[idx].GroupBonuses[0] *= factor;
                    PlayerStates[idx].GroupBonuses[2] *= factor;
                    PlayerStates[idx].Serve = factor;
                } else {
                    PlayerStates[idx].Serve = 1f;
                }
            }
            idx = 0;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                // Slot 1 is the break chance. It is fed the XP and stress multipliers, the
                // opposing seat, in doubles also the opposing partner (idx ^ 3 maps 0↔3 and 1↔2),
                // and the opposing side's base rating.
                PlayerStates[idx].GroupBonuses[1] = ComputeBreakChance(PlayerStates[idx].Player2, compet, weights, PlayerStates[idx].PairBonuses[0] * PlayerStates[idx].Serve, PlayerStates[idx ^ 1].Player2, compet == 1 ? PlayerStates[idx ^ 3].Player2 : null, PlayerStates[idx ^ 1].GroupBonuses[2], idx & 1);
            }
            idx = 0;
            Competitor competitor;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                competitor = GetPlayer(PlayerStates[idx].Player2.TourNum);
                // Human seats have their first three rating slots scaled by the coach-state
                // efficiency.
                if (competitor.Human) {
                    sub = 0;
                    for (; sub <= 2; sub++) {
                        PlayerStates[idx].GroupBonuses[sub] *= GetZoneCell(competitor).GetEfficiency();
                    }
                }
            }
            idx = 0;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                // Slot 3 combines a seat's break chance with the ratio of the opposing side's
                // rating to its own side's rating.
                PlayerStates[idx].GroupBonuses[3] = ScaleFactor(PlayerStates[idx].GroupBonuses[1], PlayerStates[idx ^ 1].GroupBonuses[0] / PlayerStates[idx & 1].GroupBonuses[0]);
            }
            if (compet == 1) {
                idx = 0;
                for (; idx < 2; idx++) {
                    PlayerStates[idx].GroupBonuses[3] = (PlayerStates[idx].GroupBonuses[3] + PlayerStates[idx + 2].GroupBonuses[3]) * 0.5f;
                }
            }
            // The side with the higher rating (side 1 on a tie) gets at least 500 extra. If it
            // also has the higher slot 3, it gets |difference|^BaseWinChance × 60 when that
            // exceeds 500: a difference of 100 with exponent 0.5 gives 600.
            idx = (int)(PlayerStates[0].GroupBonuses[0] - PlayerStates[1].GroupBonuses[0]);
            sub = idx > 0 ? 0 : 1;
            if (PlayerStates[sub].GroupBonuses[3] > PlayerStates[1 - sub].GroupBonuses[3]) {
                PlayerStates[sub].GroupBonuses[0] += UnityEngine.Mathf.Max(UnityEngine.Mathf.Pow((float)UnityEngine.Mathf.Abs(idx), BaseWinChance) * 60f, 500f);
            } else {
                PlayerStates[sub].GroupBonuses[0] += 500f;
            }
            // In a shown match, each bit of a side's BonusMask becomes a 1 or 0 flag under the
            // matching BonusKeys entry in that side's team section.
            if (mode != TournamentScheduler.BonusKind.Unspecified) {
                idx = 0;
                for (; idx < 2; idx++) {
                    sub = 0;
                    for (; sub < BonusKeys.Length; sub++) {
                        ConfigStore.Config.SetValue(((idx & 1) != 0) ? team2Key : team1Key, BonusKeys[sub], (double)(((BonusMask[idx] & 1 << sub) != 0) ? 1f : 0f));
                    }
                }
            }
            // Reset once per phase. In a tiebreak they count points for side 0 and side 1
            // respectively; in a game they are the winner's and loser's points of that game.
            loserPoints = 0;
            winnerPoints = 0;
            int setChange, server, receiverSide, serverSide;
            float strengthRatio, holdChance;
            bool showMatch;
            float draw, balance;
            double startTime;
            float waitTime, threshold;
            int serverPoints, receiverPoints;
            Competitor seatCompetitor;
            bool newPhase;
            // One pass plays one game, or one point while Year2 is nonzero. Year2 is the tiebreak
            // target (7, or 10 for a super tiebreak), and CupSettingsInstance.Score holds the
            // tiebreak points.
            while (true) {
                setChange = 0;
                serverSide = CupSettingsInstance.Week2 & 1;
                idx = 0;
                for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                    PlayerStates[idx].Focus = PlayerStates[idx].Volley;
                }
                // In doubles server is the serving seat 0–3; in singles it is the serving side.
                if (compet == 1) {
                    server = CupSettingsInstance.Week2;
                } else {
                    server = serverSide;
                }
                receiverSide = receiver & 1;
                // holdChance starts from the serving seat's slot 1, and both it and the rating
                // ratio are adjusted by score pressure before ScaleFactor combines them.
                strengthRatio = PlayerStates[receiverSide].GroupBonuses[0] / PlayerStates[serverSide].GroupBonuses[0];
                holdChance = PlayerStates[server].GroupBonuses[1];
                // Tiebreak pressure: a server ahead at set point (target − 1 or more) divides the
                // ratio by 8 and stresses the receiver. A receiver ahead at set point, or a level
                // score at target + 2 or more, costs the server hold chance scaled by its
                // Baseline.
                if (CupSettingsInstance.Year2 != 0) {
                    if (CupSettingsInstance.Score[serverSide] >= CupSettingsInstance.Year2 - 1 && CupSettingsInstance.Score[serverSide] > CupSettingsInstance.Score[receiverSide]) {
                        strengthRatio *= 0.125f;
                        AddStress(receiverSide, 25f);
                    } else if (CupSettingsInstance.Score[receiverSide] >= CupSettingsInstance.Year2 - 1 && CupSettingsInstance.Score[receiverSide] > CupSettingsInstance.Score[serverSide]) {
                        holdChance -= 0.1f * PlayerStates[server].Baseline;
                        strengthRatio *= 1f + 1.25f * PlayerStates[server].Baseline;
                        AddStress(serverSide, 25);
                    } else if (CupSettingsInstance.Score[serverSide] >= CupSettingsInstance.Year2 + 2 && CupSettingsInstance.Score[serverSide] == CupSettingsInstance.Score[receiverSide]) {
                        holdChance -= BaseScale2 * PlayerStates[server].Baseline;
                        strengthRatio *= 1f + 1.125f * PlayerStates[server].Baseline;
                        AddStress(serverSide, 12.5f);
                    }
                } else if (CupSettingsInstance.Season == lastSet) {
                    if (match.Score[CupSettingsInstance.Season][serverSide] >= 6 && match.Score[CupSettingsInstance.Season][serverSide] > match.Score[CupSettingsInstance.Season][receiverSide]) {
                        strengthRatio /= 1f + 3f * PlayerStates[receiverSide].Baseline;
                        AddStress(receiverSide, 50);
                    } else if (match.Score[CupSettingsInstance.Season][receiverSide] >= 6 && match.Score[CupSettingsInstance.Season][receiverSide] > match.Score[CupSettingsInstance.Season][serverSide]) {
                        holdChance -= 0.02f * PlayerStates[server].Baseline;
                        strengthRatio *= 1f + 0.1f * PlayerStates[server].Baseline;
                        AddStress(serverSide, 5f);
                    }
                } else if (setsWon[serverSide] < setsWon[receiver & 1]) {
                    strengthRatio *= 1f + 0.04f * PlayerStates[server].Baseline;
                    AddStress(serverSide, 2f);
                }
                // In a game, leads of 1–2 games and deficits of 2–3 games shift hold chance by
                // 0.05 and the ratio by 0.35, times balance. Balance is the rating ratio above
                // MaxEnergy, folded below 1 and squared, so closer sides feel more. Ratings 1200
                // and 1000 with MaxEnergy 200 give 800/1000 = 0.8, then 0.64 before the Baseline
                // factor.
                if (CupSettingsInstance.Year2 == 0) {
                    if (match.Score[CupSettingsInstance.Season][serverSide] >= match.Score[CupSettingsInstance.Season][receiverSide] + 1 && match.Score[CupSettingsInstance.Season][serverSide] <= match.Score[CupSettingsInstance.Season][receiverSide] + 2) {
                        balance = UnityEngine.Mathf.Max(1f, PlayerStates[0].GroupBonuses[0] - MaxEnergy) / UnityEngine.Mathf.Max(1f, PlayerStates[1].GroupBonuses[0] - MaxEnergy);
                        balance = balance < 1f ? balance : 1f / balance;
                        balance = UnityEngine.Mathf.Pow(balance, 2f);
                        balance *= PlayerStates[receiverSide].Baseline;
                        holdChance += 0.05f * balance;
                        strengthRatio /= 1f + 0.35f * balance;
                        AddStress(receiverSide, 30);
                    } else if (match.Score[CupSettingsInstance.Season][serverSide] <= match.Score[CupSettingsInstance.Season][receiverSide] - 2 && match.Score[CupSettingsInstance.Season][serverSide] >= match.Score[CupSettingsInstance.Season][receiverSide] - 3) {
                        balance = UnityEngine.Mathf.Max(1f, PlayerStates[0].GroupBonuses[0] - MaxEnergy) / UnityEngine.Mathf.Max(1f, PlayerStates[1].GroupBonuses[0] - MaxEnergy);
                        balance = balance < 1f ? balance : 1f / balance;
                        balance = UnityEngine.Mathf.Pow(balance, 2f);
                        balance *= PlayerStates[server].Baseline;
                        holdChance -= 0.05f * balance;
                        strengthRatio *= 1f + 0.35f * balance;
                        AddStress(serverSide, 30);
                    } else if (match.Score[CupSettingsInstance.Season][serverSide] == match.Score[CupSettingsInstance.Season][receiverSide] - 1 && match.Score[CupSettingsInstance.Season][receiverSide] >= 5 && CupSettingsInstance.Season != lastSet) {
                        holdChance -= 0.03f * PlayerStates[server].Baseline;
                        strengthRatio *= 1f + 0.1f * PlayerStates[server].Baseline;
                        AddStress(serverSide, BaseScale);
                    }
                }
                holdChance = ScaleFactor(holdChance, strengthRatio);
                // Pacing for a shown match: each game waits WaitTimePerGame seconds, restarting
                // the wait while another menu is active, and writes the server halfway through.
                // PointByPoint or ShowMatch off skips the wait.
                showMatch = mode != TournamentScheduler.BonusKind.Unspecified && ConfigStore.Config.GetBool("WT_Intern", "ShowMatch", true);
                if (showMatch && !ConfigStore.Config.GetBool("WT_Static", "PointByPoint", false)) {
                    SaveMatchScores(match, false);
                    startTime = ConfigStore.Now;
                    waitTime = ConfigStore.Config.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);
                    while (ConfigStore.Now - startTime < waitTime && (ConfigStore.Config.GetBool("WT_Intern", "ShowMatch", true) && !ConfigStore.Config.GetBool("WT_Static", "PointByPoint", false))) {
                        // A failed wait makes the rest of the match silent, though the current
                        // game is still played.
                        if (!CGameTe.WaitForMenuThread(null, true)) {
                            mode = TournamentScheduler.BonusKind.Unspecified;
                            break;
                        }
                        waitTime = ConfigStore.Config.GetFloat("WT_Static", "WaitTimePerGame", 0.5f);
                        if ((object)Localizer.ActiveMenu != (object)menu) {
                            startTime = ConfigStore.Now;
                        }
                        if (ConfigStore.Now - startTime >= waitTime * 0.5f) {
                            ConfigStore.Config.SetValue("WT_Intern", "Server", (double)(server ^ (CupSettingsInstance.Finished ? 1 : 0)));
                        }
                    }
                }
                draw = RandomFloat();
                // In a tiebreak the point chance is pulled toward 0.5 and then mapped into
                // 0.05–0.95, since Mathf.Lerp clamps its t. For example, 0.7 becomes 0.58, then
                // 0.572.
                if (CupSettingsInstance.Year2 != 0) {
                    if (holdChance > 0.5f) {
                        holdChance = 0.5f + UnityEngine.Mathf.Pow((holdChance - 0.5f) * 2f, 2f) * 0.5f;
                    } else {
                        holdChance = 0.5f - UnityEngine.Mathf.Pow((0.5f - holdChance) * 2f, 2f) * 0.5f;
                    }
                    holdChance = UnityEngine.Mathf.Lerp(0.05f, 0.95f, holdChance);
                }
                // A draw below holdChance gives the point or game to the serving side.
                winner = draw < holdChance ? serverSide : (receiver & 1);
                if (CupSettingsInstance.Year2 != 0) {
                    // In a tiebreak, each point adds one to the winning side's total points.
                    pointsWon[winner]++;
                    if (winner == 0) {
                        winnerPoints++;
                    } else {
                        loserPoints++;
                    }
                } else {
                    // The game score is derived from the same draw, rescaled within the winner's
                    // band. The winner's probability p gives threshold 1 − 0.8p². Each step where
                    // the draw stays at or under the threshold, the loser gains a point. From the
                    // third point on, each step adds two and the threshold shrinks faster, with a
                    // cap of 12 steps.
                    loserPoints = winnerPoints = 0;
                    if (winner == serverSide) {
                        draw /= holdChance;
                    } else {
                        draw = (draw - holdChance) / (1f - holdChance);
                        holdChance = 1f - holdChance;
                        draw = UnityEngine.Mathf.Pow(draw / holdChance, 1.5f);
                    }
                    holdChance *= holdChance * 0.8f;
                    threshold = 1f - holdChance;
                    // For example, p 0.75 gives threshold 0.55. A scaled draw of 0.3 passes two
                    // steps (thresholds 0.55 and 0.3685) and stops at 0.2469, so the game ends
                    // 4–2. One more step would give 4 loser points and 6 winner points.
                    winnerPoints = 4;
                    idx = 0;
                    for (; idx < 12; idx++) {
                        if (draw > threshold) {
                            break;
                        }
                        loserPoints++;
                        if (loserPoints >= 3) {
                            loserPoints += 1;
                            threshold *= 0.44f;
                        } else {
                            threshold *= 0.67f;
                            draw += 6E-05f;
                        }
                    }
                    // Both sides' game points are added to pointsWon.
                    pointsWon[winner ^ 1] += loserPoints;
                    if (loserPoints >= 3) {
                        winnerPoints += loserPoints - 2;
                    }
                    pointsWon[winner] += winnerPoints;
                    // In a shown match, a game won by the receiving side counts as a break for
                    // that side.
                    if (mode != TournamentScheduler.BonusKind.Unspecified && winner != serverSide) {
                        CupSettingsInstance.SetStats[winner].BreakPoints[0]++;
                    }
                }
                // Shown matches pass the point counts in server and receiver order to the
                // point-by-point routines. If the simulation overload returns false, the match
                // goes silent and the phase is rebuilt without ending the match.
                if (mode != TournamentScheduler.BonusKind.Unspecified) {
                    if (CupSettingsInstance.Year2 != 0) {
                        if (winner == serverSide) {
                            serverPoints = 1;
                            receiverPoints = 0;
                        } else {
                            serverPoints = 0;
                            receiverPoints = 1;
                        }
                    } else if (winner == serverSide) {
                        serverPoints = winnerPoints;
                        receiverPoints = loserPoints;
                    } else {
                        serverPoints = loserPoints;
                        receiverPoints = winnerPoints;
                    }
                    ComputeMatchRatios(server, weights, serverPoints, receiverPoints);
                    if (!SimulateMatch(match, server, weights, serverPoints, receiverPoints)) {
                        mode = TournamentScheduler.BonusKind.Unspecified;
                        newPhase = focusPhase;
                        break;
                    }
                    // Stores the time under BreakTime, or MiniBreakTime in a tiebreak, in the
                    // section of the side that won against serve.
                    if (!(winner == serverSide) & showMatch) {
                        ConfigStore.Config.SetValue((winner != 0) ? team2Key : team1Key, (CupSettingsInstance.Year2 != 0) ? "MiniBreakTime" : "BreakTime", ConfigStore.Now);
                    }
                }
                if (CupSettingsInstance.Year2 != 0) {
                    CupSettingsInstance.SetStats[serverSide].FirstServes[1]++;
                    CupSettingsInstance.Score[winner]++;
                    // The tiebreak continues until a side reaches the target with a two-point
                    // lead. Service changes after every odd total: 1, 3, 5 and so on.
                    if (CupSettingsInstance.Score[winner] < CupSettingsInstance.Year2 || CupSettingsInstance.Score[winner] - CupSettingsInstance.Score[winner ^ 1] < 2) {
                        if ((CupSettingsInstance.Score[0] + CupSettingsInstance.Score[1] & 1) == 0) {
                            continue;
                        } else {
                            CupSettingsInstance.Week2 = CupSettingsInstance.Week2 - 1 & 3;
                            receiver = receiver - 1 & 3;
                        }
                        continue;
                    } else {
                        // Once the tiebreak is won, service order returns to what it was at its
                        // start. The game added below then rotates it once, so the next set opens
                        // with the next server in turn.
                        CupSettingsInstance.Week2 = tieBreakServer;
                        receiver = tieBreakReceiver;
                        idx = winner;
                        for (; idx < CupSettingsInstance.NbPlayer; idx += 2) {
                            PlayerStates[idx].Player2.UnlockAchievement(EAchievement.TieBreakWon);
                        }
                    }
                } else {
                    // In a game, the serving side's FirstServes[1] grows by all points of the
                    // game.
                    CupSettingsInstance.SetStats[serverSide].FirstServes[1] += winnerPoints + loserPoints;
                }
                // A finished game or tiebreak adds one game to the winner for this set, so a
                // 7-point tiebreak at 6–6 records 7–6.
                match.Score[CupSettingsInstance.Season][winner]++;

                CupSettingsInstance.Phase = 0;
                CupSettingsInstance.Week2 = CupSettingsInstance.Week2 - 1 & 3;
                receiver = receiver - 1 & 3;
                // At 6–6 a tiebreak starts in every set under Standard and SuperTieBreak. Under
                // any other rule except NoFinalTieBreak, it starts only before the last set. The
                // current server and receiver are saved so the order can be restored afterwards.
                if (match.Score[CupSettingsInstance.Season][0] == 6 && match.Score[CupSettingsInstance.Season][1] == 6 && (tieBreakRule == Difficulty2.Standard || tieBreakRule == Difficulty2.SuperTieBreak || tieBreakRule != Difficulty2.NoFinalTieBreak && CupSettingsInstance.Season < lastSet)) {
                    CupSettingsInstance.Year2 = 7;
                    ArrayUtil.Clear<int>(CupSettingsInstance.Score);
                    tieBreakServer = CupSettingsInstance.Week2;
                    tieBreakReceiver = receiver;
                } else if (match.Score[CupSettingsInstance.Season][winner] >= 6 && match.Score[CupSettingsInstance.Season][winner] - match.Score[CupSettingsInstance.Season][winner ^ 1] >= 2 || CupSettingsInstance.Year2 != 0) {
                    setsWon[winner]++;
                    if (CupSettingsInstance.Year2 <= 7) {
                        TotalSets[compet]++;
                        if (CupSettingsInstance.Year2 != 0) {
                            TotalTieBreaks[compet]++;
                        }
                    }
                    if (match.Score[CupSettingsInstance.Season][winner] == 6 && match.Score[CupSettingsInstance.Season][winner ^ 1] == 0 && compet == 0) {
                        PlayerStates[winner].Player2.UnlockAchievement(EAchievement.SetWonSixLove);
                        PlayerStates[winner ^ 1].Player2.UnlockAchievement(EAchievement.SetLostSixLove);
                    }
                    idx = 0;
                    for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                        // ApplyRecovery receives the games played in the set and whether the
                        // seat's side won it.
                        ApplyRecovery(PlayerStates[idx], compet, match.Score[CupSettingsInstance.Season][0] + match.Score[CupSettingsInstance.Season][1], (idx & 1) == winner);
                    }
                    if (CupSettingsInstance.Year2 != 0) {
                        // Column 2 of the set keeps the tiebreak loser's points for the score
                        // text.
                        match.Score[CupSettingsInstance.Season][2] = (sbyte)CupSettingsInstance.Score[winner ^ 1];
                    }
                    // The match ends once the winner has setsToWin sets. PickPointWinner is called
                    // here with true, and its result is not used.
                    if (setsWon[winner] >= setsToWin) {
                        PickPointWinner(compet, winner, winnerPoints + loserPoints, weights[42], true);
                        finished = true;
                        newPhase = focusPhase;
                        break;
                    } else {
                        // Season and match.Sets advance together, and the new set's game columns
                        // are zeroed.
                        CupSettingsInstance.Season++;
                        match.Sets++;
                        // The fifth set's column 2 is marked −1, which the score text reads as no
                        // tiebreak.
                        if (CupSettingsInstance.Season == 4) {
                            match.Score[4][2] = -1;
                        }
                        match.Score[CupSettingsInstance.Season][0] = match.Score[CupSettingsInstance.Season][1] = 0;
                        CupSettingsInstance.Year2 = 0;
                        // setChange −1 forces the phase to be rebuilt for the new set.
                        setChange = -1;
                        // Only the side that lost the set drops its energy mode: Power returns to
                        // Speed and a human's stored EnergyMode is cleared.
                        idx = winner ^ 1;
                        for (; idx < CupSettingsInstance.NbPlayer; idx += 2) {
                            if (PlayerStates[idx].Injury != 0) {
                                PlayerStates[idx].Power = PlayerStates[idx].Speed;
                                PlayerStates[idx].ApplySkills();
                                PlayerStates[idx].Injury = 0;
                                seatCompetitor = GetPlayer(PlayerStates[idx].Player2.TourNum);
                                if (seatCompetitor.Human) {
                                    GetZoneCell(seatCompetitor).EnergyMode = 0;
                                }
                            }
                        }
                        // With SuperTieBreak, the deciding set is played entirely as a 10-point
                        // tiebreak.
                        if (CupSettingsInstance.Season == lastSet && tieBreakRule == Difficulty2.SuperTieBreak) {
                            CupSettingsInstance.Year2 = 10;
                            ArrayUtil.Clear<int>(CupSettingsInstance.Score);
                            tieBreakServer = CupSettingsInstance.Week2;
                            tieBreakReceiver = receiver;
                        }
                    }
                } else if (match.Score[CupSettingsInstance.Season][0] + match.Score[CupSettingsInstance.Season][1] == 4) {
                    setChange = 1;
                }
                // A return other than −1 ends the match at once. That side is credited with
                // setsToWin sets, returned as the winner, and the match is marked retired.
                retiredSide = PickPointWinner(compet, winner, winnerPoints + loserPoints, weights[42], false);
                if (retiredSide != -1) {
                    idx = 0;
                    for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                        ApplyRecovery(PlayerStates[idx], compet, match.Score[CupSettingsInstance.Season][0] + match.Score[CupSettingsInstance.Season][1], (idx & 1) == winner);
                    }
                    if (CupSettingsInstance.Year2 != 0) {
                        match.Score[CupSettingsInstance.Season][2] = (sbyte)CupSettingsInstance.Score[winner ^ 1];
                    }
                    setsWon[retiredSide] = setsToWin;
                    match.Retired = true;
                    finished = true;
                    winner = retiredSide;
                    newPhase = focusPhase;
                    break;
                }
                // In the first set the focus flag becomes true at the four-game check. In later
                // sets it is true when the sides are within 20 positions or in the deciding set,
                // and otherwise only while the side with the smaller position number trails in
                // sets. A changed flag or a new set restarts the phase.
                if (setChange != 0) {
                    if (CupSettingsInstance.Season == 0) {
                        newPhase = match.Score[CupSettingsInstance.Season][0] + match.Score[CupSettingsInstance.Season][1] >= 4;
                    } else if (UnityEngine.Mathf.Abs(rankGap) < 20 || CupSettingsInstance.Season == lastSet) {
                        newPhase = true;
                    } else if (rankGap < 0) {
                        newPhase = setsWon[0] < setsWon[1];
                    } else {
                        newPhase = setsWon[0] > setsWon[1];
                    }
                    if (newPhase != focusPhase || setChange == -1) {
                        break;
                    }
                }
            }
            focusPhase = newPhase;
        }
        // Post-match reporting for a shown match: point totals and serve speeds go into the
        // per-side stats, which are exported in display order.
        if (mode != TournamentScheduler.BonusKind.Unspecified) {
            SaveMatchScores(match, false);
            idx = 0;
            for (; idx < 2; idx++) {
                CupSettingsInstance.SetStats[idx].TotalPoints = pointsWon[idx];
            }
            int totalGames;
            string text;
            float timePerPoint;
            int seconds;
            foreach (TournamentScheduler.MatchStats stats in StatsBuffer) {
                stats.Reset();
            }
            UpdateMatchStats(StatsBuffer, weights, pointsWon, -1);
            idx = 0;
            for (; idx < 2; idx++) {
                CupSettingsInstance.SetStats[idx].FastestServe = StatsBuffer[idx].FastestServe;
                CupSettingsInstance.SetStats[idx].AvgFirstSpeed = StatsBuffer[idx].AvgFirstSpeed;
                CupSettingsInstance.SetStats[idx].AvgSecondSpeed = StatsBuffer[idx].AvgSecondSpeed;
            }
            // When the swap is in effect, side 1's stats are exported as team 1.
            CupSettingsInstance.SetStats[CupSettingsInstance.Finished ? 1 : 0].Export("StatTeam1Set0");
            CupSettingsInstance.SetStats[CupSettingsInstance.Finished ? 0 : 1].Export("StatTeam2Set0");
            if (retiredSide != -1) {
                ConfigStore.Config.SetValue((retiredSide != 0) ? team1Key : team2Key, "Retired", 1.0);
            }
            // GiveUp is −1 without a retirement; otherwise it is 1 or 0 from the retirement side
            // XOR the display swap.
            ConfigStore.Config.SetValue("StatTeam1Set0", "GiveUp", (double)((retiredSide != -1) ? (((retiredSide == 0 ^ CupSettingsInstance.Finished) ? 1 : 0)) : -1));
            totalGames = 0;
            text = string.Empty;
            idx = 0;
            // The score text lists every set played, in display order, separated by two spaces.
            // Column 2 is shown in brackets unless it is −1, as in "7/6(4)  6/3  ".
            for (; idx < CupSettingsInstance.Season + 1; idx++) {
                if (match.Score[idx][2] != -1) {
                    text += string.Format("{0:D}/{1:D}({2:D})", match.Score[idx][CupSettingsInstance.Finished ? 1 : 0], match.Score[idx][CupSettingsInstance.Finished ? 0 : 1], match.Score[idx][2]);
                } else {
                    text += string.Format("{0:D}/{1:D}", match.Score[idx][CupSettingsInstance.Finished ? 1 : 0], match.Score[idx][CupSettingsInstance.Finished ? 0 : 1]);
                }
                totalGames += match.Score[idx][0] + match.Score[idx][1];
                text += "  ";
            }
            ConfigStore.Config.SetText("StatTeam1Set0", "PrScore", text);
            // Estimated duration: the per-point time from the weights, minus each seat's style
            // offset. In doubles, Aggressive and Volleyer count as Neutral and all others as
            // Volleyer, at half weight. This is multiplied by total points, plus RightCode per two
            // games (integer division, so 19 games count as 9), then scaled by a blend with
            // BusinessWeight.
            timePerPoint = ComputeBlend(weights, TimeWeights);
            idx = 0;
            for (; idx < CupSettingsInstance.NbPlayer; idx++) {
                PlayStyle style = PlayerStates[idx].Player2.Style;
                if (compet == 1) {
                    if (style == PlayStyle.Aggressive || style == PlayStyle.Volleyer) {
                        style = PlayStyle.Neutral;
                    } else {
                        style = PlayStyle.Volleyer;
                    }
                    timePerPoint -= StyleTimeOffsets[(int)(byte)style] * 0.5f;
                } else {
                    timePerPoint -= StyleTimeOffsets[(int)(byte)style];
                }
            }
            seconds = (int)(((pointsWon[0] + pointsWon[1]) * timePerPoint + totalGames / 2 * RightCode) * ConfigStore.Blend(1f, BusinessWeight, 0.05f));
            // Hours are seconds / 3600, and the second field is printed with at least two digits.
            text = string.Format("{0:D}:{1:D2}", seconds / 3600, seconds / MinutesPerHour % MinutesPerHour);
            ConfigStore.Config.SetText("StatTeam1Set0", "PrTime", text);
            // Clears the live display values once the result is written.
            ConfigStore.Config.SetValue("WT_Intern", "ShowMatch", 0.0);
            ConfigStore.Config.SetValue("WT_Intern", "Server", -1.0);
            // Waits until the menu is unlinked from its list, or until a menu-thread wait fails.
            while ((object)((ListNode)menu).Next != null || (object)((ListNode)menu).Previous != null) {
                if (!CGameTe.WaitForMenuThread(null, true)) {
                    break;
                }
            }
            CGame.ForceReload = true;
            // A nonzero WinLoose value v overrides the simulated result: side (v − 1), in display
            // order, wins setsToWin sets to 0. For example, v 2 without the swap makes side 1 the
            // winner.
            if ((idx = ConfigStore.Config.GetInt("WT_Intern", "WinLoose", 0, true)) != 0) {
                winner = idx - 1 ^ (CupSettingsInstance.Finished ? 1 : 0);
                setsWon[winner] = setsToWin;
                setsWon[winner ^ 1] = 0;
            }
        }
        // Runs on every path out of the match loops, after any override and just before the winner
        // is returned.
        idx = 0;
        for (; idx < CupSettingsInstance.NbPlayer; idx++) {
            PlayerStates[idx].LoadFromPlayer();
        }
        return winner;
    }
}
