internal partial class TournamentScheduler {
    /// <summary>
    /// Copies the name up to and including its first space unchanged, then passes each later
    /// character through the VowelCodes substitution table. A name with no space returns unchanged.
    /// For "Jo Smith", "Jo " is kept as is and only "Smith" goes through the table.
    /// </summary>
    internal string NormalizeName(string name) {
        bool afterFirstName = false;
        // Stays empty until a space is seen, so an empty result at the end means there was no
        // space to split on.
        string result = string.Empty;
        for (int i = 0; i < name.Length; i++) {
            char character = name[i];
            if (!afterFirstName) {
                if (name[i] == ' ') {
                    afterFirstName = true;
                    result = name.Substring(0, i + 1);
                }
            } else {
                // VowelCodes holds pairs: the even entry is the character to match and the odd
                // entry after it is its replacement. The first matching pair wins.
                for (int code = 0; code < VowelCodes.Length; code += 2) {
                    if (character == VowelCodes[code]) {
                        character = VowelCodes[code + 1];
                        break;
                    }
                    // OR-ing with 32 folds an ASCII capital to lower case, so a capital that
                    // matches a lower-case table entry is replaced by the table's replacement
                    // turned back to upper case with the & ~32.
                    if ((character | 32) == VowelCodes[code]) {
                        character = (char)(VowelCodes[code + 1] & ~32);
                        break;
                    }
                }
                result += character.ToString();
            }
        }
        // No space was found, so nothing was normalized and the input is handed back as is.
        if (result.Length == 0) {
            return name;
        }
        return result;
    }
    /// <summary>
    /// Normalizes every named player below FirstNewPlayerIndex, then pairs unpaired players of the
    /// same country and swaps their first names, so first names are redistributed within each
    /// country. Each player is paired at most once, because pairedWith records both sides of a
    /// swap.
    /// </summary>
    internal void FixNamePairs() {
        // Entries hold the index of the partner a player has swapped with, and -1 while the player
        // is still unpaired.
        int[] pairedWith = new int[FirstNewPlayerIndex];
        ArrayUtil.Fill<int>(pairedWith, -1, -1);
        for (int index = 0; index < FirstNewPlayerIndex; index++) {
            CPlayerBnk player = GetPlayerBank(index);
            if (player.Name.Length != 0) {
                // This runs before the paired check, so a partner paired earlier is still
                // normalized when the loop reaches it. NormalizeName only changes text after the
                // first space, so the swapped-in first name is left intact.
                player.Name = NormalizeName(player.Name);
                if (pairedWith[index] == -1) {
                    int partnerIndex = -1;
                    // Only later indices are searched, so each pair is formed once, by its lower
                    // index.
                    for (int other = index + 1; other < FirstNewPlayerIndex; other++) {
                        CPlayerBnk candidate = GetPlayerBank(other);
                        if (candidate.Name.Length != 0 && candidate.Country == player.Country && pairedWith[other] == -1) {
                            int spaceIndex = 0;
                            for (; spaceIndex < candidate.Name.Length && candidate.Name[spaceIndex] != ' '; spaceIndex++) {
                            }
                            // spaceIndex is the candidate's first-name length. The candidate
                            // qualifies if it has no space or if its first name differs, ignoring
                            // case, from the same-length prefix of the player's name. This keeps a
                            // player from receiving an identical first name.
                            if (spaceIndex >= candidate.Name.Length || string.Compare(candidate.Name, 0, player.Name, 0, spaceIndex, true) != 0) {
                                partnerIndex = other;
                                // Stops at the first qualifying candidate whose name starts with
                                // the same letter as the player's. Otherwise partnerIndex is left
                                // at the last qualifying candidate seen.
                                if (candidate.Name[0] == player.Name[0]) {
                                    break;
                                }
                            }
                        }
                    }
                    if (partnerIndex != -1) {
                        CPlayerBnk partner = GetPlayerBank(partnerIndex);
                        pairedWith[index] = partnerIndex;
                        pairedWith[partnerIndex] = index;
                        string partnerFirstName = string.Empty;
                        string playerFirstName = string.Empty;
                        // NameSplitIndex marks where the first name ends. When a separator follows
                        // it, a space is added to the first name and the split is moved past the
                        // separator so that Substring below takes only the surname.
                        int partnerSplit = partner.NameSplitIndex;
                        int playerSplit = player.NameSplitIndex;
                        partnerFirstName = partner.Name.Substring(0, partnerSplit);
                        if (partnerSplit < partner.Name.Length) {
                            partnerFirstName += " ";
                            partnerSplit++;
                        }
                        playerFirstName = player.Name.Substring(0, playerSplit);
                        if (playerSplit < player.Name.Length) {
                            playerFirstName += " ";
                            playerSplit++;
                        }
                        // Example: "Ann Lee" (split 3) and "Eva Moss" (split 3) become "Eva Lee"
                        // and "Ann Moss". Both splits become 4 after the separator step.
                        player.Name = partnerFirstName + player.Name.Substring(playerSplit);
                        partner.Name = playerFirstName + partner.Name.Substring(partnerSplit);
                        // Subtracting one undoes the separator step, so each new split index
                        // equals the length of the first name that was swapped in.
                        player.NameSplitIndex = (byte)(partnerSplit - 1);
                        partner.NameSplitIndex = (byte)(playerSplit - 1);
                    } else {
                        // Reached when no same-country, unpaired candidate with a different first
                        // name exists, so the name keeps its own first name.
                        UnityEngine.Debug.LogFormat("1st Name not changed => {0} (Best = {1:D})\n", new object[]{player.Name, player.BestRank});
                    }
                }
            }
        }
    }
    /// <summary>
    /// CountryCodes is read as key/value pairs. The first key equal to name under an ordinal,
    /// case-insensitive comparison returns the entry after it, and an unmatched name is returned
    /// unchanged.
    /// </summary>
    internal string ApplyNameOverride(string name) {
        for (int i = 0; i < CountryCodes.Length; i += 2) {
            if (CountryCodes[i].Equals(name, System.StringComparison.OrdinalIgnoreCase)) {
                return CountryCodes[i + 1];
            }
        }
        return name;
    }
    /// <summary>
    /// Rolls Talent[31] and, only when that roll succeeds, Talent[32]. Both are stored as floats
    /// through BoolToFloat. The odds depend on IsActive, the reduced flag and the play style.
    /// </summary>
    internal void SetTalentFlags(CPlayerBnk player, bool reduced = false) {
        if (this.IsActive) {
            // Lerp clamps its weight to 0..1, so the third birth/career date maps 1960 or earlier
            // to BaseScale2 and 1975 or later to 1. For 1967 the weight is 7/15, about 0.47 of the
            // way to 1.
            float ageFactor = UnityEngine.Mathf.Lerp(BaseScale2, 1f, (player.BirthAndCareerDates[2] - 1960) / 15f);
            // With reduced set the chance is a flat 0.8. Otherwise it is 0.9 scaled by ageFactor.
            float chance = reduced ? 0.8f : 0.9f * ageFactor;
            player.Talent[31] = ConfigStore.BoolToFloat((RandomFloat() < chance));
            // When Talent[31] comes out zero, Talent[32] is not written and keeps whatever value
            // it already had.
            if (player.Talent[31] != 0f) {
                // Serve-volley players are rolled against a smaller bound (40 instead of 150), so
                // they need a zero from a narrower range.
                if (player.Style == PlayStyle.ServeVolley) {
                    player.Talent[32] = ConfigStore.BoolToFloat(RandomIntBelow(40) == 0);
                    return;
                }
                player.Talent[32] = ConfigStore.BoolToFloat(RandomIntBelow(150) == 0);
                return;
            }
        } else {
            // The inactive branch uses lower chances and wider bounds (50 and 250) and has no age
            // factor.
            float chance = reduced ? 0.65f : 0.8f;
            player.Talent[31] = ConfigStore.BoolToFloat((RandomFloat() < chance));
            if (player.Talent[31] != 0f) {
                if (player.Style == PlayStyle.ServeVolley) {
                    player.Talent[32] = ConfigStore.BoolToFloat(RandomIntBelow(50) == 0);
                    return;
                }
                player.Talent[32] = ConfigStore.BoolToFloat(RandomIntBelow(250) == 0);
            }
        }
    }
    /// <summary>
    /// With probability Morale × 0.4, moves the competitor's opening-round opponent so the
    /// competitor instead faces a marked slot or the best-ranked unseeded entrant. Walkover and tie
    /// categories are skipped. Each of the two bracket kinds is handled on its own.
    /// </summary>
    internal void SwapBracketSeeds(Competitor competitor) {
        CoachState coach = Teams[competitor.Reserved];
        // Zero morale disables the swap entirely, before any random draw is taken.
        if (coach.Morale == 0f) {
            return;
        }
        for (int kind = 0; kind < 2; kind++) {
            if (competitor.Compet[kind].StartRound != -1) {
                int slot;
                Fixture fixture = Brackets2[(int)competitor.Compet[kind].StartRound][kind];
                // SetCurrentEntry is called for every kind that has a start round, before the
                // category check decides whether to swap.
                TournamentInfo tournament = SetCurrentEntry(fixture.BnkNum);
                CategoryInfo category = Categories[(int)tournament.Category];
                // Only the round where Round equals NbRound is eligible. The swap fires when
                // RandomFloat falls below Morale × 0.4. For morale 0.5 the threshold is 0.2.
                if (category.LevelInfo != CategoryKind.Walkover && category.LevelInfo != CategoryKind.Tie && fixture.NbRound == fixture.Round && !(RandomFloat() >= coach.Morale * 0.4f)) {
                    slot = 0;
                    // Slots number the bracket's sides: match slot >> 1, side slot & 1. Slot 5 is
                    // match 2, side 1, and its opponent slot 5 ^ 1 = 4 is side 0 of the same
                    // match. Kind 1 also matches on the Partner array.
                    for (; slot < fixture.NbMatch * 2; slot++) {
                        if (fixture.Match[slot >> 1].Player[slot & 1] == competitor.TourNum || kind == 1 && fixture.Partner[slot] == competitor.TourNum) {
                            break;
                        }
                    }
                    CAssert.Check((slot < fixture.NbMatch * 2), "");
                    // If the competitor is not found, the assertion reports it and the kind is
                    // skipped.
                    if (slot != fixture.NbMatch * 2) {
                        int opponentSlot = slot ^ 1;
                        // The swap proceeds when the opponent is a human seat, or when the
                        // opponent's seed is not one of the -3, -4, -5 markers and its player
                        // entry is not -2.
                        if (fixture.Seed[opponentSlot] != -3 && fixture.Seed[opponentSlot] != -4 && fixture.Seed[opponentSlot] != -5 && fixture.Match[opponentSlot >> 1].Player[opponentSlot & 1] != -2 || IsHumanSeat(fixture.Match[opponentSlot >> 1].Player[opponentSlot & 1])) {
                            bool opponentSeeded = fixture.Seed[opponentSlot] >= 0;
                            int bestSlot = -1;
                            slot = 0;
                            // Searches for the slot the competitor should end up facing. When the
                            // opponent is seeded, only slots whose neighbour is unseeded are
                            // considered. Human seats are never chosen.
                            for (; slot < fixture.NbMatch * 2; slot++) {
                                if (!opponentSeeded || fixture.Seed[slot ^ 1] < 0) {
                                    if (!IsHumanSeat(fixture.Match[slot >> 1].Player[slot & 1])) {
                                        // A marked seed (-3, -4 or -5) anywhere except the
                                        // competitor's own slot (opponentSlot ^ 1) ends the search
                                        // at once and is used directly.
                                        if (slot != (opponentSlot ^ 1) && (fixture.Seed[slot] == -3 || fixture.Seed[slot] == -4 || fixture.Seed[slot] == -5)) {
                                            break;
                                        }
                                        // Without a marked slot, the fallback is the unseeded,
                                        // occupied slot with the highest Rank[slot][0]. The first
                                        // one found wins ties.
                                        if (fixture.Seed[slot] < 0 && fixture.Match[slot >> 1].Player[slot & 1] >= 0) {
                                            if (bestSlot == -1 || fixture.Rank[slot][0] > fixture.Rank[bestSlot][0]) {
                                                bestSlot = slot;
                                            }
                                        }
                                    }
                                }
                            }
                            // The loop ran to the end without a marked slot, so the best-ranked
                            // fallback is used. If there is none, this kind is left as it was.
                            if (slot == fixture.NbMatch * 2) {
                                if (bestSlot == -1) {
                                    continue;
                                }
                                slot = bestSlot;
                            }
                            // For a seeded opponent, both targets flip to their neighbours. The
                            // competitor is then swapped into the chosen slot's neighbour, while
                            // the seeded opponent stays put. Either way the competitor ends up
                            // opposite the chosen slot.
                            if (opponentSeeded) {
                                slot ^= 1;
                                opponentSlot ^= 1;
                            }
                            // Every per-slot array is swapped together, so seed, partner, both
                            // rank values and the player entry stay attached to one another.
                            ConfigStore.Swap<sbyte>(ref fixture.Seed[slot], ref fixture.Seed[opponentSlot]);
                            ConfigStore.Swap<short>(ref fixture.Partner[slot], ref fixture.Partner[opponentSlot]);
                            ConfigStore.Swap<short>(ref fixture.Rank[slot][0], ref fixture.Rank[opponentSlot][0]);
                            ConfigStore.Swap<short>(ref fixture.Rank[slot][1], ref fixture.Rank[opponentSlot][1]);
                            ConfigStore.Swap<short>(ref fixture.Match[slot >> 1].Player[slot & 1], ref fixture.Match[opponentSlot >> 1].Player[opponentSlot & 1]);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Maps a skill to the coaching grade whose staff can boost it.
    /// </summary>
    internal CoachGrade GetEventGroup(SkillKind skill) {
        // The modulo strips the +1000 offset that ApplyTrainingEvent uses to flag decreases, so
        // both forms map to the same group.
        skill = (SkillKind)((int)skill % 1000);
        if ((int)skill >= 0 && (int)skill <= 5) {
            return CoachGrade.Strokes;
        }
        if ((int)skill >= 6 && (int)skill <= 8) {
            return CoachGrade.Serve;
        }
        // Spin is grouped with Touch by name, in addition to the 9..13 range.
        if ((int)skill >= 9 && (int)skill <= 13 || skill == SkillKind.Spin) {
            return CoachGrade.Touch;
        }
        if ((int)skill >= 14 && (int)skill <= 17) {
            return CoachGrade.Tactics;
        }
        // The Fitness range runs from 19 up to ConditionSkill.
        if ((int)skill >= 19 && (int)skill <= ConditionSkill) {
            return CoachGrade.Fitness;
        }
        if ((int)skill >= 27 && (int)skill <= 35) {
            return CoachGrade.Mind;
        }
        // Any value not covered above fails the assertion and yields None.
        CAssert.Check(false, "");
        return CoachGrade.None;
    }
    /// <summary>
    /// Finds the best staff weight for a grade among the coach slots that are with the player. In
    /// Open mode it returns a multiplier, 1 + bonus / 100. In other modes it returns the raw
    /// percentage.
    /// </summary>
    internal float GetEquipmentBonus(CPlayerBnk player, CoachGrade grade, ArrayFactory mode = ArrayFactory.Open) {
        Competitor competitor = GetPlayer(player.TourNum);
        CoachState coach = Teams[competitor.Reserved];
        CoachState.PlayerState state = GetZoneCell(competitor);
        // Invalid mode starts at -1, so a result of -1 there means no staff contributed. Open mode
        // starts at 0, which gives a multiplier of 1.
        float bonus = mode == ArrayFactory.Invalid ? -1f : 0f;
        for (int slotIndex = 0; slotIndex < 31; slotIndex++) {
            CoachState.Slot slot = coach.Slots[slotIndex];
            if (slot.Num != -1) {
                bool present = false;
                // A slot counts as present when it sits at the player's location. Otherwise slots
                // 0..29 look at their TravelWith bitmask, where bit n is team member n.
                if (slot.SlotIndex != state.SlotIndex) {
                    if (slotIndex != 30) {
                        for (int member = 0; member < coach.PlayerCount; member++) {
                            CoachState.PlayerState other = coach.PlayerStates[member];
                            // Only the first busy travelling member decides: if that member is
                            // elsewhere, the slot is absent, and later members are not checked.
                            if ((slot.TravelWith & 1 << member) != 0 && other.IsBusy) {
                                if (other.SlotIndex != state.SlotIndex) {
                                    break;
                                }
                                present = true;
                                break;
                            }
                        }
                    } else if (coach.Status == state.SlotIndex) {
                        present = true;
                    }
                } else {
                    present = true;
                }
                if (present) {
                    Contract contract = Teams2[(int)slot.Num];
                    // Contributions combine by maximum, not by sum, so several matching staff give
                    // only the largest weight.
                    if (contract.PrimaryLink == grade) {
                        bonus = UnityEngine.Mathf.Max(bonus, contract.Weights[0]);
                    }
                    if (contract.SecondaryLink == grade) {
                        bonus = UnityEngine.Mathf.Max(bonus, contract.Weights[1]);
                    }
                    // Physio and Doctor use only the linked weights and skip the general weight
                    // below.
                    if (grade == CoachGrade.Physio || grade == CoachGrade.Doctor) {
                        continue;
                    }
                    // The general weight (Weights[2]) applies when it is non-zero and the mode is
                    // not Invalid, or always for slot number 80 and for contracts linked to
                    // Manager.
                    if (contract.Weights[2] != 0f && mode != ArrayFactory.Invalid || (slot.Num == 80 || contract.PrimaryLink == CoachGrade.Manager || contract.SecondaryLink == CoachGrade.Manager)) {
                        bonus = UnityEngine.Mathf.Max(bonus, contract.Weights[2]);
                    }
                }
            }
        }
        // Tactics compounds a style-dependent share on top of the staff bonus. Bonus 10 with a
        // scale of 0.05 gives 10 + 110 × 0.05 = 15.5.
        if (grade == CoachGrade.Tactics) {
            bonus += (100f + bonus) * FatigueScale[(int)player.Style];
        }
        if (mode != ArrayFactory.Open) {
            return bonus;
        }
        // Converts the percentage to a multiplier: 15.5 becomes 1.155.
        return 1f + bonus / 100f;
    }
    /// <summary>
    /// Trains one skill count times and returns the number of repetitions actually done. The reason
    /// controls side effects: Medium applies only the skill change, while other reasons also use
    /// the staff bonus, agility and experience gains. High additionally charges training load each
    /// repetition.
    /// </summary>
    internal int ApplyTrainingEvent(int tourNum, SkillKind skill, int count, float factor = 1f, ChangeReason2 reason = ChangeReason2.Medium) {
        Competitor competitor = GetPlayer(tourNum);
        CPlayerBnk player = CGame.WorldTour.GetPlayerBank(tourNum);
        float experienceGain = 1f;
        float agilityGain = 0f;
        float energyCost = 1f;
        // A skill value of 1000 or more asks for a decrease of skill - 1000 instead of a gain.
        bool decrease = (int)skill >= 1000;
        if (decrease) {
            skill = (SkillKind)((int)skill % 1000);
        }
        // Experience earned per repetition: serve, tactics and mental skills give none, three
        // skills give half and all others give 1.
        switch (skill) {
        case SkillKind.ServePower:
        case SkillKind.ServeAccuracy:
        case SkillKind.SecondServe:
        case SkillKind.Tactics:
            experienceGain = 0f;
            break;
        case SkillKind.Aggression:
        case SkillKind.Consistency:
        case SkillKind.Placement:
            experienceGain = 0.5f;
            break;
        case SkillKind.Confidence:
        case SkillKind.Concentration:
        case SkillKind.Motivation:
        case SkillKind.Composure:
        case SkillKind.FightingSpirit:
        case SkillKind.Creativity:
        case SkillKind.Professionalism:
        case SkillKind.Temper:
            experienceGain = 0f;
            break;
        }
        if (skill == SkillKind.Dropshot || skill == SkillKind.ReturnOfServe || skill == SkillKind.Placement) {
            agilityGain = 0.5f;
        }
        int done;
        float maxPotential, power, rate;
        int byeCount;
        // Skills 27..36 cost a third of the usual load, and for them the injury fatigue factor is
        // not applied to human players.
        if ((int)skill >= 27 && (int)skill <= 36) {
            energyCost = 0.333f;
        } else if (competitor.Human) {
            CoachState.PlayerState state = GetZoneCell(competitor);
            if (state.IsInjured()) {
                factor *= state.GetFatigueFactor();
            }
        }
        // Skills 0..18 are slowed in proportion to FatigueLevel, scaled by AgeDecayRate.
        if ((int)skill >= 0 && (int)skill <= 18) {
            factor *= 1f - AgeDecayRate * player.FatigueLevel;
        }
        if (skill == SkillKind.Spin) {
            factor *= 0.45f;
        }
        // Medium calls skip the staff multiplier. They are the nested calls made by the action
        // loops and by this method itself.
        if (reason != ChangeReason2.Medium) {
            factor *= GetEquipmentBonus(player, GetEventGroup(skill), ArrayFactory.Open);
        }
        // Skill[34] on a 0..100 scale moves the factor from 0.98 to 1.03. At 50 it is 1.005.
        factor *= UnityEngine.Mathf.Lerp(0.98f, 1.03f, player.Skill[34] * 0.01f);
        maxPotential = player.GetMaxPotential(skill, CPlayerBnk.PotentialScope.Normal);
        power = ConfigStore.Config.GetFloat("WT_Training", "PowSkill", 0.5f);
        rate = ConfigStore.Config.GetFloat("WT_Training", DifficultyKeys[Calendar.Difficulty], 0.4f) * factor;
        // Talent[2] raises the curve exponent: a value of 100 multiplies it by 1.05.
        power *= 1f + player.Talent[2] / 2000f;
        byeCount = ByeCount;
        if (reason == ChangeReason2.Medium) {
            agilityGain *= factor;
            experienceGain *= factor;
        }
        done = 0;
        for (; done < count; done++) {
            // Stops early when ByeCount changes during the loop, or for non-Medium calls with a
            // non-zero energy cost once Skill[24] reaches zero. The && pairs bind before the ||.
            if (player.Skill[24] == 0f && energyCost != 0f && reason != ChangeReason2.Medium || byeCount != ByeCount) {
                break;
            }
            if (decrease) {
                // A decrease scales with the current value and is floored at 0. A gain scales with
                // the distance left to maxPotential and is capped at 100, so both steps shrink as
                // the limit gets closer.
                float loss = FixedMath.Curve(player.Skill[(int)skill] - 0f, power, 0.1f) * rate;
                player.Skill[(int)skill] = UnityEngine.Mathf.Max(player.Skill[(int)skill] - loss, 0f);
            } else {
                float gain = FixedMath.Curve(maxPotential - player.Skill[(int)skill], power, 0.1f) * rate;
                player.Skill[(int)skill] = UnityEngine.Mathf.Min(player.Skill[(int)skill] + gain, 100f);
            }
            // Nested calls always use Medium, so the recursion stops one level down.
            if (reason != ChangeReason2.Medium) {
                if (agilityGain != 0f) {
                    ApplyTrainingEvent(player.TourNum, SkillKind.Agility, 1, agilityGain, ChangeReason2.Medium);
                }
                if (reason == ChangeReason2.High) {
                    // Under High reason, each Spin repetition also gives a small Backhand and
                    // Volley gain.
                    if (skill == SkillKind.Spin) {
                        ApplyTrainingEvent(player.TourNum, SkillKind.Backhand, 1, 0.2f, ChangeReason2.Medium);
                        ApplyTrainingEvent(player.TourNum, SkillKind.Volley, 1, 0.1f, ChangeReason2.Medium);
                    }
                    ApplyTrainingLoad(player, energyCost, 1f);
                }
                if (experienceGain != 0f) {
                    AddTrainingExperience(player, experienceGain, 1f);
                }
            }
        }
        // Can be less than count when a stop condition ends the loop, which lets ApplyEventCost
        // charge only for the work done.
        return done;
    }
    /// <summary>
    /// Every action except Court6 and Court7 counts as active, which decides whether an hour uses
    /// up energy.
    /// </summary>
    internal static bool IsActiveAction(CourtNumber action) {
        return action != CourtNumber.Court7 && !(action == CourtNumber.Court6);
    }
    /// <summary>
    /// Runs hours of a training action, one hour per pass: fixed Medium-reason skill gains per
    /// action, then the hour's training load. Human players get staff and coach-skill multipliers
    /// on fitness gains.
    /// </summary>
    internal void ApplyTrainingAction(int tourNum, CourtNumber action, int hours) {
        CPlayerBnk player = CGame.WorldTour.GetPlayerBank(tourNum);
        // A human-seated, junior-only player's Court7 first runs a full training session, then
        // continues with the normal Court7 handling below.
        if (action == CourtNumber.Court7 && player.IsJuniorOnly() && IsHumanSeat(tourNum) && !CGame.TeEnabled) {
            RunTrainingSession(tourNum, hours);
        }
        Competitor competitor = GetPlayer(tourNum);
        bool active = IsActiveAction(action);
        float discipline = 1f;
        // discipline scales the Professionalism training done inside ApplyTrainingLoad: none for
        // Court7, double for Court6.
        if (action == CourtNumber.Court7) {
            discipline = 0f;
        } else if (action == CourtNumber.Court6) {
            discipline = 2f;
        }
        float fitnessBonus = competitor.Human ? GetEquipmentBonus(player, CoachGrade.Fitness, ArrayFactory.Open) : 1f;
        int byeCount;
        if (competitor.Human) {
            if (competitor.InCoachCenter) {
                CoachState coach = Teams[competitor.Reserved];
                CoachSkill firstSkill = CoachSkill.None;
                CoachSkill secondSkill = CoachSkill.None;
                switch (action) {
                case CourtNumber.Court2:
                    firstSkill = CoachSkill.Conditioning;
                    break;
                case CourtNumber.Court7:
                    firstSkill = CoachSkill.Recovery;
                    secondSkill = CoachSkill.Relaxation;
                    break;
                case CourtNumber.Court4:
                    firstSkill = CoachSkill.Stretching;
                    break;
                }
                // Coach-centre skill levels add to the fitness multiplier. Court7 combines two
                // skills: with levels 0.1 and 0.2 the multiplier grows by 1.3.
                if (firstSkill != CoachSkill.None || secondSkill != CoachSkill.None) {
                    float extra = 0f;
                    if (coach.HasSkill(firstSkill)) {
                        extra = coach.GetSkillLevel(firstSkill, 0);
                    }
                    if (coach.HasSkill(secondSkill)) {
                        extra += coach.GetSkillLevel(secondSkill, 0);
                    }
                    fitnessBonus *= 1f + extra;
                }
                // A coach with Relaxation replaces Court7's discipline of zero with a level read
                // from that skill.
                if (action == CourtNumber.Court7 && coach.HasSkill(CoachSkill.Relaxation)) {
                    discipline = coach.GetSkillLevel(CoachSkill.Relaxation, 1);
                }
            }
            // A rest of 12 hours or more records Calendar.Wind in Breaks and adds half the hours
            // to Power: 12 hours adds 6.
            if (action == CourtNumber.Court7 && hours >= 12) {
                CoachState.PlayerState state = GetZoneCell(competitor);
                state.Breaks = (short)Calendar.Wind;
                state.Power = state.Power + (hours >> 1);
            }
        }
        byeCount = ByeCount;
        for (int hour = 0; hour < hours; hour++) {
            // Only active actions stop when Skill[24] is empty, so resting still runs. Any
            // ByeCount change stops every action.
            if (player.Skill[24] == 0f & active || byeCount != ByeCount) {
                break;
            }
            switch (action) {
            case CourtNumber.Court1:
                ApplyTrainingEvent(player.TourNum, SkillKind.Forehand, 1, 0.1f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Backhand, 1, 0.1f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.BackhandSlice, 1, 0.1f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Volley, 1, 0.1f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Speed, 1, 0.2f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Endurance, 1, 1.5f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 0.5f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Confidence, 1, 0.1f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Concentration, 1, 0.05f, ChangeReason2.Medium);
                break;
            case CourtNumber.Court2:
                ApplyTrainingEvent(player.TourNum, SkillKind.Forehand, 1, BaseScale2, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.BackhandSlice, 1, BaseScale2, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Reflexes, 1, 1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Endurance, 1, 0.2f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 0.5f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Confidence, 1, 0.1f, ChangeReason2.Medium);
                break;
            case CourtNumber.Court3:
                ApplyTrainingEvent(player.TourNum, SkillKind.Speed, 1, 0.1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Endurance, 1, 0.5f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 0.75f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Confidence, 1, BaseScale2, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Concentration, 1, 0.1f, ChangeReason2.Medium);
                break;
            case CourtNumber.Court4:
                ApplyTrainingEvent(player.TourNum, SkillKind.Forehand, 1, 0.15f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.BackhandSlice, 1, 0.15f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Speed, 1, 0.1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Endurance, 1, 1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Confidence, 1, 0.2f, ChangeReason2.Medium);
                break;
            case CourtNumber.Court5:
                ApplyTrainingEvent(player.TourNum, SkillKind.Speed, 1, 1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Endurance, 1, 0.2f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Agility, 1, 0.5f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Concentration, 1, 0.1f, ChangeReason2.Medium);
                break;
            case CourtNumber.Court6:
                ApplyTrainingEvent(player.TourNum, SkillKind.Strength, 1, 0.1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Agility, 1, 0.1f * fitnessBonus, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Confidence, 1, 0.2f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Motivation, 1, 0.2f, ChangeReason2.Medium);
                ApplyTrainingEvent(player.TourNum, SkillKind.Concentration, 1, BaseScale2, ChangeReason2.Medium);
                break;
            case CourtNumber.Court7:
                // Human seats gain stamina and power each rest hour, and their Skill[24]/[25]
                // recovery is scaled by the Physio multiplier.
                if (IsHumanSeat(tourNum)) {
                    CoachState.PlayerState state = GetZoneCell(competitor);
                    state.Stamina = state.Stamina + 1f;
                    state.Power = state.Power + 1f;
                    AddSkillProgress(player, 5f * GetEquipmentBonus(player, CoachGrade.Physio, ArrayFactory.Open));
                } else {
                    AddSkillProgress(player, 5f);
                }
                break;
            }
            // Rest hours pass a load of 0, which skips energy loss and the injury roll but still
            // counts down training hours.
            ApplyTrainingLoad(player, active ? 1f : 0f, discipline);
        }
    }
    /// <summary>
    /// Trains at High reason, then subtracts from Skill[35] only the repetitions that were actually
    /// done.
    /// </summary>
    internal void ApplyEventCost(int tourNum, SkillKind skill, int count) {
        count = ApplyTrainingEvent(tourNum, skill, count, 1f, ChangeReason2.High);
        CGame.WorldTour.GetPlayerBank(tourNum).Skill[35] -= count;
    }
    /// <summary>
    /// Plays sets of a practice match one at a time through the shared ScratchMatch. After each set
    /// it gives random style-weighted skill gains, then stores the sets won and lost in config.
    /// </summary>
    internal void SimulateMatch(int tourNum, int opponent, int sets) {
        int index, set, skillIndex;
        int playerCount = 1;
        float surfaceSpeed = 2f;
        float gainScale = 1f;
        bool trainOpponentSeparately = false;
        ScratchMatch.Clear();
        Competitor competitor;
        CPlayerBnk player, opponentBank;
        int surface, setsWon, setsLost;
        // A negative opponent encodes a contract number: -(opponent + 40002), clamped to 0..80.
        // For example -40005 gives contract 3.
        if (opponent < 0) {
            opponent = UnityEngine.Mathf.Clamp(-(opponent + 2 + 40000), 0, 80);
            Contract contract = Teams2[opponent];
            CAssert.Check(contract.PrimaryLink == CoachGrade.SparringPartner || contract.SecondaryLink == CoachGrade.SparringPartner, "");
            int weightIndex = contract.PrimaryLink == CoachGrade.SparringPartner ? 0 : 1;
            // The sparring partner's weight is used as a ranking position, clamped to the active
            // range, and the first ranking table turns it into a player. Weights[2] raises
            // gainScale by that many percent.
            opponent = UnityEngine.Mathf.Clamp((int)contract.Weights[weightIndex], 0, ActiveCount - 1);
            opponent = RankTables[0][opponent].Counts[0][0][0];
            gainScale += contract.Weights[2] / 100f;
        } else if (IsHumanSeat(opponent)) {
            playerCount = 2;
        }
        competitor = GetPlayer(tourNum);
        player = CGame.WorldTour.GetPlayerBank(tourNum);
        opponentBank = CGame.WorldTour.GetPlayerBank(opponent);
        // A junior-only human opponent is left out of the per-set training and trained separately
        // after the match.
        if (opponentBank.IsJuniorOnly() && playerCount == 2) {
            trainOpponentSeparately = true;
            playerCount = 1;
        }
        surface = competitor.TrainingSurface;
        // Outside the coach centre, the surface is the country team's ground at a named location,
        // or the current tournament's ground and speed.
        if (!competitor.InCoachCenter) {
            CoachState.PlayerState state = GetZoneCell(competitor);
            CAssert.Check(competitor.Rating != -1 || !(state.SlotIndex == -1), "");
            if (GetLocationName(state.SlotIndex) != null) {
                Bracket2.TeamEntry team = FindTeamByCountry(player.Country);
                CAssert.Check(team != null, "");
                if (team != null) {
                    surface = team.Ground;
                }
            } else {
                TournamentInfo tournament = SetCurrentEntry(competitor.Rating != -1 ? competitor.Rating : state.SlotIndex);
                CAssert.Check(!(Categories[(int)tournament.Category].LevelInfo == CategoryKind.Tie), "");
                surface = tournament.Ground;
                surfaceSpeed = tournament.SurfaceSpeed;
            }
        }
        ApplyCoachBonus(competitor, opponentBank, sets);
        // The surface speed goes through LoadCourtFactor and then sets both players' fatigue slots
        // before any set is played.
        surfaceSpeed = LoadCourtFactor(surface, SkillValues, surfaceSpeed);
        ScratchMatch.Player[0] = (short)tourNum;
        ScratchMatch.Player[1] = (short)opponent;
        for (index = 0; index < 2; index++) {
            SetFatigueState(GetPlayer(ScratchMatch.Player[index]), surfaceSpeed);
        }
        setsWon = 0;
        setsLost = 0;
        for (set = 0; set < sets; set++) {
            ScratchMatch.Retired = false;
            ArrayUtil.FillAll<sbyte>(ScratchMatch.Score, (sbyte)(-1));
            ArrayUtil.Clear<int>(ModdedCounts);
            ArrayUtil.Clear<int>(ModdedLimits);
            // IsSaving is true only while one set is simulated and is turned back off straight
            // after.
            IsSaving = true;
            SimulateMatch(ScratchMatch, 0, 1, surface, SkillValues, ModdedCounts, ModdedLimits, Difficulty2.Normal, true, BonusKind.Unspecified, null);
            IsSaving = false;
            setsWon += ModdedCounts[0];
            setsLost += ModdedCounts[1];
            int games = ScratchMatch.Score[0][0] + ScratchMatch.Score[0][1];
            // Gain grows with games played: 6-4 is 10 games, giving 0.5 × 8 / 8 = 0.5 at gainScale
            // 1. 6-0 gives 0.25.
            float gain = gainScale * 0.5f * (games - 2) / 8f;
            for (index = 0; index < playerCount; index++) {
                CPlayerBnk trainee = index != 0 ? opponentBank : player;
                int totalWeight = 0;
                // Weights come from the first player's style for both trainees. Each enabled skill
                // counts with the absolute value of its style delta.
                for (skillIndex = 0; skillIndex < 42; skillIndex++) {
                    if (EnabledSkills[skillIndex]) {
                        totalWeight += UnityEngine.Mathf.Abs(StyleSkillDeltas[(int)player.Style, skillIndex]);
                    }
                }
                // Five weighted draws: subtracting each weight from the random pick lands on a
                // skill in proportion to its weight.
                for (int draw = 0; draw < 5; draw++) {
                    int pick = RandomIntBelow(totalWeight);
                    for (skillIndex = 0; skillIndex < 42; skillIndex++) {
                        if (EnabledSkills[skillIndex] && StyleSkillDeltas[(int)player.Style, skillIndex] != 0) {
                            pick -= UnityEngine.Mathf.Abs(StyleSkillDeltas[(int)player.Style, skillIndex]);
                            if (pick <= 0) {
                                break;
                            }
                        }
                    }
                    CAssert.Check((skillIndex < 42), "");
                    ApplyTrainingEvent(trainee.TourNum, (SkillKind)skillIndex, 1, gain, ChangeReason2.Medium);
                }
                ApplyTrainingLoad(trainee, 0f, 1f);
            }
            // After a retirement, set keeps the index of the last set played instead of being
            // incremented.
            if (ScratchMatch.Retired) {
                break;
            }
        }
        if (trainOpponentSeparately) {
            FacialDefRowInstance.Direction = ActivityKind.Rally;
            FacialDefRowInstance.Placement = ActivityArea.FullCourt;
            FacialDefRowInstance.Intensity = ActivityFocus.Balanced;
            // Runs once per value of set, so the separately trained opponent gets one pass per
            // completed loop step.
            for (index = 0; index < set; index++) {
                TrainRandomSkills(opponentBank.TourNum, FacialDefRowInstance, 0.67f);
                AddTrainingExperience(opponentBank, 0.1f, 1f);
                ApplyTrainingLoad(opponentBank, 1f, 1f);
            }
        }
        // The totals are written to config, not returned.
        ConfigStore.Config.SetDouble("WT_Intern", "NbSetWon", (double)setsWon);
        ConfigStore.Config.SetDouble("WT_Intern", "NbSetLost", (double)setsLost);
    }
    /// <summary>
    /// Runs Low-reason drills for each hour. Unlike ApplyTrainingAction, an empty Skill[24] stops
    /// every action. Court values outside 1..4 train nothing but still apply load.
    /// </summary>
    internal void ApplyTrainingSession(int tourNum, CourtNumber action, int hours) {
        CPlayerBnk player = CGame.WorldTour.GetPlayerBank(tourNum);
        float factor;
        int byeCount = ByeCount;
        for (int hour = 0; hour < hours; hour++) {
            // A ByeCount change made by any nested call also ends the session.
            if (player.Skill[24] == 0f || byeCount != ByeCount) {
                break;
            }
            switch (action) {
            case CourtNumber.Court1:
                factor = BaseScale2;
                ApplyTrainingEvent(player.TourNum, SkillKind.Forehand, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Backhand, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.ForehandSlice, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.BackhandSlice, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Volley, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Smash, 1, factor, ChangeReason2.Low);
                break;
            case CourtNumber.Court2:
                factor = 0.41666666f;
                ApplyTrainingEvent(player.TourNum, SkillKind.ServePower, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.ServeAccuracy, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.SecondServe, 1, factor, ChangeReason2.Low);
                break;
            case CourtNumber.Court3:
                factor = 0.4f;
                ApplyTrainingEvent(player.TourNum, SkillKind.Dropshot, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Lob, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.ReturnOfServe, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Touch, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Anticipation, 1, factor, ChangeReason2.Low);
                break;
            case CourtNumber.Court4:
                factor = 0.375f;
                ApplyTrainingEvent(player.TourNum, SkillKind.Aggression, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Consistency, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Tactics, 1, factor, ChangeReason2.Low);
                ApplyTrainingEvent(player.TourNum, SkillKind.Placement, 1, factor, ChangeReason2.Low);
                break;
            }
            // Every hour costs a full load.
            ApplyTrainingLoad(player, 1f, 1f);
        }
    }
    /// <summary>
    /// Charges one hour of training: drains Skill[24] and Skill[25], rolls for injury, trains
    /// Professionalism below 50 and counts down NbTrainingHour. Returns the injury roll, which is
    /// false when the load is zero.
    /// </summary>
    internal bool ApplyTrainingLoad(CPlayerBnk player, float load = 1f, float disciplineFactor = 1f) {
        float fatigue = BaseScale * load;
        Competitor competitor = GetPlayer(player.TourNum);
        bool injured = false;
        if (fatigue != 0f) {
            // Skill[20] softens both drains. At 80, Skill[25] loses 0.2 × fatigue × 0.9 = 0.18 ×
            // fatigue.
            float maxEnergyLoss = fatigue * (1f - 0.125f * (player.Skill[20] / 100f));
            float energyLoss = fatigue * (1f - BaseScale2 * (player.Skill[20] / 100f));
            player.Skill[24] = UnityEngine.Mathf.Max(player.Skill[24] - energyLoss, 0f);
            player.Skill[25] = UnityEngine.Mathf.Max(player.Skill[25] - maxEnergyLoss * 0.2f, 0f);
            // CurrentPhase is forced to Bad away from ordinary tournaments, meaning named
            // locations, no slot, or walkover or tie categories. It is restored right after, so
            // only RollInjury sees the change.
            Outlook savedPhase = CurrentPhase;
            CoachState.PlayerState state = GetZoneCell(competitor);
            if (GetLocationName(state.SlotIndex) == null && state.SlotIndex != -1) {
                TournamentInfo tournament = SetCurrentEntry(state.SlotIndex);
                if (Categories[(int)tournament.Category].LevelInfo == CategoryKind.Walkover || Categories[(int)tournament.Category].LevelInfo == CategoryKind.Tie) {
                    CurrentPhase = Outlook.Bad;
                }
            } else {
                CurrentPhase = Outlook.Bad;
            }
            injured = RollInjury(player, false, load, false);
            CurrentPhase = savedPhase;
        }
        // Professionalism is trained only below 50, and not at all when disciplineFactor is zero.
        if (disciplineFactor != 0f && player.Skill[33] < 50f) {
            ApplyTrainingEvent(player.TourNum, SkillKind.Professionalism, 1, 0.1f * disciplineFactor, ChangeReason2.Medium);
        }
        // The hour is counted for every call, including zero-load rest hours.
        competitor.NbTrainingHour--;
        if (competitor.Human) {
            CoachState.PlayerState state = GetZoneCell(competitor);
            // Every sixth hour a human recovers when hours remain or competing is still possible.
            // Otherwise HasInjury is set. The check also fires at 0.
            if (competitor.NbTrainingHour % 6 == 0) {
                if (competitor.NbTrainingHour > 0 || CanStillCompete(competitor, false)) {
                    RecoverPlayer(player, true, true);
                    state.HasInjury = false;
                } else {
                    state.HasInjury = true;
                }
            }
        }
        return injured;
    }
    /// <summary>
    /// Adds amount to Skill[24] and a tenth of it to Skill[25]. Skill[25] is capped by the
    /// MaxEnergy potential, and Skill[24] by the new Skill[25].
    /// </summary>
    internal void AddSkillProgress(CPlayerBnk player, float amount) {
        if (IsHumanBank(player)) {
            Competitor competitor = GetPlayer(player.TourNum);
            CoachState.PlayerState state = GetZoneCell(competitor);
            // The state keeps the values from before the gain.
            state.Serve = player.Skill[24];
            state.Return = player.Skill[25];
            // With Te enabled, better-ranked humans recover more: rank 0 gives 1.1×, rank 75 gives
            // 1.0× and rank 150 or worse gives 0.9×.
            if (CGame.TeEnabled) {
                amount *= UnityEngine.Mathf.Lerp(1.1f, 0.9f, UnityEngine.Mathf.Min(1f, player.Rank / 150f));
            }
        }
        // Skill[25] is raised first so the Skill[24] cap uses the updated value.
        player.Skill[25] = UnityEngine.Mathf.Min(player.Skill[25] + amount * 0.5f * 0.2f, player.GetMaxPotential(SkillKind.MaxEnergy, CPlayerBnk.PotentialScope.Normal));
        player.Skill[24] = UnityEngine.Mathf.Min(player.Skill[24] + amount, player.Skill[25]);
    }
    /// <summary>
    /// Returns the healing-speed multiplier: the Physio staff bonus as a numerator and the coach's
    /// physiotherapy and medicine levels as a shrinking denominator.
    /// </summary>
    internal float GetInjuryMultiplier(int tourNum) {
        // BaseScale cancels out, leaving (multiplier - 1) × PhysioRestScale. A 1.2 multiplier with
        // a scale of 1 gives 0.2.
        float physioBonus = (GetEquipmentBonus(GetPlayerBank(tourNum), CoachGrade.Physio, ArrayFactory.Open) - 1f) * BaseScale * PhysioRestScale / BaseScale;
        float staffBonus = 0f;
        CoachState coach = Teams[GetPlayer(tourNum).Reserved];
        if (coach.HasSkill(CoachSkill.Physiotherapy)) {
            staffBonus = coach.GetSkillLevel(CoachSkill.Physiotherapy, 0);
        }
        if (coach.HasSkill(CoachSkill.Medicine)) {
            staffBonus += coach.GetSkillLevel(CoachSkill.Medicine, 0);
        }
        // With 0.2 here and staff levels totalling 0.25: 1.2 / 0.75 = 1.6.
        return 1f * (1f + physioBonus) / (1f - staffBonus);
    }
    /// <summary>
    /// Restores Skill[24]/[25] through AddSkillProgress. Daily calls also heal injuries, lower the
    /// condition skill, reset stamina and decay the surface skills 37..41.
    /// </summary>
    internal void RecoverPlayer(CPlayerBnk player, bool resetConfidence, bool daily = true) {
        Competitor competitor = GetPlayer(player.TourNum);
        float recovery = BaseRecovery;
        if (IsHumanBank(player)) {
            float physioBonus = (GetEquipmentBonus(player, CoachGrade.Physio, ArrayFactory.Open) - 1f) * BaseScale * PhysioRestScale / BaseScale;
            if (daily) {
                CoachState.PlayerState state = GetZoneCell(competitor);
                float healing = GetInjuryMultiplier(player.TourNum);
                // Below 6 stamina the condition drop and healing depend on Skill[24]: with
                // Skill[20] at 40, the threshold is 80 - 20 = 60.
                if (state.Stamina < 6f) {
                    float threshold = 80f;
                    if (player.Skill[24] >= threshold - player.Skill[20] * 0.5f) {
                        player.Skill[ConditionSkill] = UnityEngine.Mathf.Max(player.Skill[ConditionSkill] - 2f, 0f);
                        if (state.IsInjured()) {
                            state.CurrentFatigue -= healing * 0.75f;
                        }
                    } else if (state.IsInjured()) {
                        state.CurrentFatigue -= healing * 0.5f;
                    }
                } else {
                    player.Skill[ConditionSkill] = UnityEngine.Mathf.Max(player.Skill[ConditionSkill] - 5f, 0f);
                    if (state.IsInjured()) {
                        state.CurrentFatigue -= healing;
                    }
                }
                // Fully healed clears the injury. Below the MaxFatigue × BaseScale2 share it
                // becomes Minor. Both cases end retirement, while a heavier injury stays as it is.
                if (state.IsInjured()) {
                    if (state.CurrentFatigue <= 0f) {
                        state.CurrentFatigue = 0f;
                        state.InjuryGravity = global::InjuryLevel.None;
                        competitor.Retired = false;
                    } else if (state.CurrentFatigue < state.MaxFatigue * BaseScale2) {
                        state.InjuryGravity = global::InjuryLevel.Minor;
                        competitor.Retired = false;
                    }
                } else {
                    competitor.Retired = false;
                }
                // Stamina builds up between daily calls, for example from Court7 rest hours, and
                // is used up here.
                state.Stamina = 0f;
            }
            // Hotel stars 1 to 4 pick a bonus, and values outside that range are clamped. The
            // coach centre instead adds BaseScale plus the Recovery level.
            if (!competitor.InCoachCenter) {
                CoachState.PlayerState state = GetZoneCell(competitor);
                recovery += hotelStarBonuses[UnityEngine.Mathf.Clamp(state.HotelStar - 1, 0, 3)] * BaseScale;
            } else {
                recovery += BaseScale;
                if (competitor.InCoachCenter) {
                    CoachState coach = Teams[competitor.Reserved];
                    if (coach.HasSkill(CoachSkill.Recovery)) {
                        recovery += BaseScale * coach.GetSkillLevel(CoachSkill.Recovery, 0) / BaseScale;
                    }
                }
            }
            recovery += physioBonus;
        } else {
            // Non-human players recover by rank: 1000 / (Rank + 100) gives 10 at rank 0 and 5 at
            // rank 100.
            recovery += 1000f / (player.Rank + 100f);
        }
        AddSkillProgress(player, recovery);
        if (daily) {
            // Surface skills fade by 2% a day. While Confidence is non-zero, the Fatigue slot and
            // its neighbour in Energy's direction are kept.
            for (int skill = 37; skill <= 41; skill++) {
                if (skill == competitor.Fatigue || competitor.Energy != 0f && skill == competitor.Fatigue + (competitor.Energy < 0f ? -1 : 1)) {
                    if (competitor.Confidence != 0f) {
                        continue;
                    }
                }
                player.Skill[skill] *= 0.98f;
            }
        }
        // Clearing Confidence afterwards means the next daily call decays all five surface skills.
        if (resetConfidence) {
            competitor.Confidence = 0f;
        }
    }
    /// <summary>
    /// Maps a court speed onto one of the five surface skill slots 37..41. It stores the nearest
    /// slot in Fatigue and the leftover offset in Energy.
    /// </summary>
    internal void SetFatigueState(Competitor competitor, float speed) {
        // Speed -1..1 spreads over positions 0..4. Speed 0.3 gives 2.6, slot 3, an offset of -0.4
        // and Fatigue 40.
        float position = (speed + 1f) * 0.5f * 4f;
        int slot = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(position), 0, 4);
        position -= slot;
        slot += 37;
        // Offsets under 0.2 count as an exact match, which leaves RecoverPlayer with no
        // neighbouring slot to keep.
        if (UnityEngine.Mathf.Abs(position) < 0.2f) {
            position = 0f;
        }
        competitor.Fatigue = (sbyte)slot;
        competitor.Energy = position;
    }
}
