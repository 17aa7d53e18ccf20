/*
 * Manages a coach's players and staff: weekly tournament entries, sponsor and yearly stats export,
 * staff hiring and travel, recruiting, and contract goal records. Most methods are script handlers
 * that read arguments from a ScriptCall and write results into ConfigStore.Config sections or the
 * call's return values. Tournament entries live per week in each player's CoachState.PlayerState
 * and are toggled by ApplyTournamentChoice, which also mirrors doubles entries onto a human
 * partner. CountAvailableTeams and FindTeamByIndex share one filter predicate, so a list position
 * counted by one resolves to the same contract in the other. RecruitCoach opens a goal record
 * whose slot it stores in PlayerState.Form, and CloseContract later completes that same record;
 * all of this works on the coach at Teams[CurrentTeamIndex].
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Toggles a player's singles entry (drawType 0) or doubles entry (any other value) for one
    /// tournament in that tournament's week. A non-zero fee charges for withdrawing an entry the
    /// player already holds in that draw. A doubles change is mirrored onto a human partner.
    /// </summary>
    internal void ApplyTournamentChoice(int playerIndex, int drawType, int week, int choice, int fee = 0, TourLevel level = TourLevel.Any, int minRank = -1, int maxRank = -1)
    {
        int tournamentIndex;
        if (choice >= 0)
        {
            // ResolveWeekRound may update week through ref and returns -1 when nothing matches; in
            // that case the method asserts and returns before any entry is touched.
            tournamentIndex = this.ResolveWeekRound(playerIndex, ref week, choice, false, level, minRank, maxRank);
            if (tournamentIndex == -1)
            {
                CAssert.Check(false, "");
                return;
            }
        }
        else
        {
            // A negative choice carries the tournament index directly: -1 decodes to 0 and -8 to
            // 7. This is the form used by the recursive calls below and by RecruitCoach.
            tournamentIndex = -choice - 1;
        }
        // The returned info's Week picks the slot in the player's Tournaments array; a week of -1
        // from the caller means no particular week is required.
        TournamentInfo info = this.SetCurrentEntry(tournamentIndex);
        CAssert.Check(week == -1 || week == (int)info.Week, "");
        Competitor competitor = this.GetPlayerAt(playerIndex, -1);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        CoachState.PlayerState.TournamentEntry entry = state.Tournaments[(int)info.Week];
        // The fee path runs when the player already holds an entry of this draw type in that week,
        // so the toggle further down is expected to clear it.
        if (fee != 0 && ((drawType == 0 && entry.Single) || (drawType == 1 && entry.Double)))
        {
            CAssert.Check(competitor.Rating != tournamentIndex, "");
            int i;
            // Scans the 45 alternate slots for one holding this tournament in the same draw. If
            // none matches, i ends at 45 and ResolveCompetitor is skipped, but the fee is still
            // charged.
            for (i = 0; i < 45; i++)
            {
                if (this.AltSlots[i][drawType].BnkNum == tournamentIndex)
                {
                    break;
                }
            }
            if (i < 45)
            {
                this.ResolveCompetitor(competitor.TourNum, CategoryKind.None, drawType, -1, true, -1, i);
            }
            this.ChargeCash(state, ActionType.Withdrawal, fee);
        }
        // Moving a held doubles entry to another tournament first removes the human partner's
        // doubles entry for the old tournament, so the pair never ends up split across
        // tournaments.
        if (entry.Tournament != -1 && entry.Tournament != tournamentIndex && entry.Double && this.IsHumanSeat(competitor.Partner[1]))
        {
            Competitor partner = this.GetPlayer(competitor.Partner[1]);
            CoachState.PlayerState partnerState = this.GetZoneCell(partner);
            CoachState.PlayerState.TournamentEntry partnerEntry = partnerState.Tournaments[(int)info.Week];
            if (entry.Double)
            {
                CAssert.Check((int)partnerEntry.Tournament == (int)entry.Tournament, "");
                if ((int)partnerEntry.Tournament == (int)entry.Tournament)
                {
                    partnerEntry.Double = false;
                    // A partner left with neither draw frees the week by resetting Tournament to
                    // -1, the same convention the player's entry uses.
                    if (!partnerEntry.Single && !partnerEntry.Double)
                    {
                        partnerEntry.Tournament = -1;
                    }
                }
            }
        }
        // Choosing a different tournament in the same week drops both draws of the previous one,
        // so a player holds entries in at most one tournament per week.
        if (entry.Tournament == -1 || (int)entry.Tournament != tournamentIndex)
        {
            entry.Single = (entry.Double = false);
        }
        entry.Tournament = (short)tournamentIndex;
        // Each call flips the flag. Calling twice with the same arguments first enters the player
        // and then withdraws them.
        if (drawType == 0)
        {
            entry.Single = !entry.Single;
        }
        else
        {
            entry.Double = !entry.Double;
            CategoryInfo category = this.Categories[(int)info.Category];
            // The doubles state is copied to a human partner except in Tie and Walkover
            // categories, where only this player's entry changes.
            if (this.IsHumanSeat(competitor.Partner[1]) && category.LevelInfo != CategoryKind.Tie && category.LevelInfo != CategoryKind.Walkover)
            {
                Competitor partner = this.GetPlayer(competitor.Partner[1]);
                CoachState.PlayerState partnerState = this.GetZoneCell(partner);
                CoachState.PlayerState.TournamentEntry partnerEntry = partnerState.Tournaments[(int)info.Week];
                // The partner's slot is wiped when it is empty, or when it belongs to another
                // tournament while this player is entering doubles.
                if ((int)partnerEntry.Tournament == -1 || ((int)partnerEntry.Tournament != tournamentIndex && entry.Double))
                {
                    partnerEntry.Single = (partnerEntry.Double = false);
                }
                // Before the copy, the partner is expected to be in the opposite doubles state,
                // because both entries flip together.
                CAssert.Check(partnerEntry.Double == !entry.Double, "");
                partnerEntry.Double = entry.Double;
                if (!partnerEntry.Single && !partnerEntry.Double)
                {
                    partnerEntry.Tournament = -1;
                }
                else
                {
                    partnerEntry.Tournament = entry.Tournament;
                }
            }
        }
        // With no draw left, the week is freed and the method stops, so the next-week handling
        // below runs only while an entry is held.
        if (!entry.Single && !entry.Double)
        {
            entry.Tournament = -1;
            return;
        }
        // When either DrawSeeds value is 2, the following week's entries are passed back through
        // this method. The next week wraps: week 10 gives 11, and week 52 gives 52 % 52 + 1 = 1.
        // Each call uses the same tournament with fee 0, so it toggles the held draw off. Once
        // both draws are off, Tournament becomes -1 and next week's entries are withdrawn. A draw
        // still held after the first call can recurse one week further.
        if (info.DrawSeeds[0] == 2 || info.DrawSeeds[1] == 2)
        {
            int nextWeek = info.Week % 52 + 1;
            CoachState.PlayerState.TournamentEntry nextEntry = state.Tournaments[nextWeek];
            if ((int)nextEntry.Tournament != -1)
            {
                if (nextEntry.Single)
                {
                    this.ApplyTournamentChoice(playerIndex, 0, nextWeek, -(nextEntry.Tournament + 1), 0, TourLevel.Any, -1, -1);
                }
                if (nextEntry.Double)
                {
                    this.ApplyTournamentChoice(playerIndex, 1, nextWeek, -(nextEntry.Tournament + 1), 0, TourLevel.Any, -1, -1);
                }
            }
        }
    }
    /// <summary>
    /// Exports sponsor, objective and reputation figures for the player given in argument 0 into
    /// the config section named by argument 1.
    /// </summary>
    internal void WriteSponsorData(ScriptHost.ScriptCall call)
    {
        int playerIndex = call.Args.GetInt(0);
        string section = call.Args.GetString(1);
        Competitor competitor = this.GetPlayerAt(playerIndex, -1);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        ConfigStore.Config.SetNumber(section, "Sponsor", (double)state.Sponsor);
        ConfigStore.Config.SetNumber(section, "SponsorWage", (double)state.SponsorWage);
        ConfigStore.Config.SetNumber(section, "SponsorNbWeek", (double)state.SponsorNbWeek);
        ConfigStore.Config.SetUnsigned(section, "SponsorTaxes", (ulong)state.SponsorTaxes);
        // SponsorTotalWeek is written as-is while SponsorNbWeek is non-zero. Otherwise it is
        // converted: 52 or more becomes years with LgtYear 1 (104 gives 2), and less becomes
        // twelfths of 52 with LgtYear 0 (26 gives 12 * 26 / 52 = 6).
        if (state.SponsorNbWeek != 0)
        {
            ConfigStore.Config.SetNumber(section, "SponsorTotalWeek", (double)state.SponsorTotalWeek);
        }
        else if (state.SponsorTotalWeek >= 52f)
        {
            ConfigStore.Config.SetNumber(section, "LgtYear", 1.0);
            ConfigStore.Config.SetNumber(section, "SponsorTotalWeek", (double)((float)state.SponsorTotalWeek / 52f));
        }
        else
        {
            ConfigStore.Config.SetNumber(section, "LgtYear", 0.0);
            ConfigStore.Config.SetNumber(section, "SponsorTotalWeek", (double)(12 * state.SponsorTotalWeek / 52));
        }
        ConfigStore.Config.SetNumber(section, "Objective", (double)state.Objective);
        ConfigStore.Config.SetUnsigned(section, "NbObjective", (ulong)state.NbObjective);
        ConfigStore.Config.SetUnsigned(section, "NbObjectiveDone", (ulong)state.NbObjectiveDone);
        ConfigStore.Config.SetNumber(section, "ObjectiveWage", (double)state.ObjectiveWage);
        // Writes money-formatted text under the SponsorWage and ObjectiveWage keys that were
        // already given numeric values above.
        ConfigStore.Config.SetString(section, "SponsorWage", ConfigStore.FormatMoney(state.SponsorWage, null));
        ConfigStore.Config.SetString(section, "ObjectiveWage", ConfigStore.FormatMoney(state.ObjectiveWage, null));
        float reputation = this.GetCompetitionReputation(competitor);
        // The cap is W1 / (W2 * (1 - W0)), and the reported value is 100 * sqrt(reputation / cap)
        // clamped to 0..100. A reputation of a quarter of the cap gives sqrt(0.25) * 100 = 50.
        // AutoRecruit uses the same cap.
        float maxReputation = this.ReputationWeights[1] / (this.ReputationWeights[2] * (1f - this.ReputationWeights[0]));
        reputation = Mathf.Sqrt(Mathf.Clamp(reputation / maxReputation, 0f, 1f)) * 100f;
        ConfigStore.Config.SetNumber(section, "Reputation", (double)reputation);
        // Sponsor -1 means there is no sponsor. Sponsor and objective details are written only
        // when the corresponding index is set.
        if (state.Sponsor == -1)
        {
            return;
        }
        Sponsor sponsor = this.Sponsors[(int)state.Sponsor];
        ConfigStore.Config.SetString(section, "SponsorName", sponsor.Country3);
        ConfigStore.Config.SetNumber(section, "SponsorAdvantage", (double)sponsor.Advantage);
        if (state.Objective == -1)
        {
            return;
        }
        ObjectiveDef objective = this.Objectives[(int)state.Objective];
        ConfigStore.Config.SetNumber(section, "ObjectiveTrnType", (double)objective.TournamentType);
        ConfigStore.Config.SetUnsigned(section, "ObjectiveRound", (ulong)objective.Round);
        ConfigStore.Config.SetUnsigned(section, "ObjectiveNum", (ulong)objective.Num);
    }
    /// <summary>
    /// Copies 13 counter columns, keyed by FieldKeys and formatted as money, into three sections:
    /// counter rows 1 and 2, and row 3 + year. The year is made relative to StartYear, so StartYear
    /// + 2 reads row 5.
    /// </summary>
    internal void WriteStatsByYear(ScriptHost.ScriptCall call)
    {
        int playerIndex = call.Args.GetInt(0);
        int year = call.Args.GetInt(4);
        year -= this.Calendar.StartYear;
        string currentSection = call.Args.GetString(1);
        string previousSection = call.Args.GetString(2);
        string yearSection = call.Args.GetString(3);
        Competitor competitor = this.GetPlayerAt(playerIndex, -1);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        for (int i = 0; i < 13; i++)
        {
            ConfigStore.Config.SetString(currentSection, TournamentScheduler.FieldKeys[i], ConfigStore.FormatMoney(state.Counters[1, i], (string)null));
            ConfigStore.Config.SetString(previousSection, TournamentScheduler.FieldKeys[i], ConfigStore.FormatMoney(state.Counters[2, i], (string)null));
            ConfigStore.Config.SetString(yearSection, TournamentScheduler.FieldKeys[i], ConfigStore.FormatMoney(state.Counters[3 + year, i], (string)null));
        }
    }
    /// <summary>
    /// Closes a player's year. It marks the state pending, stamps ExtraCash with StartOffset * 100
    /// + Week (offset 2, week 30 gives 230), and refreshes age status. Goals are recomputed only
    /// for a positive Morale. Junior-tour entries are then cleared before the season advances.
    /// </summary>
    internal void ApplyYearEnd(ScriptHost.ScriptCall call)
    {
        int playerIndex = call.Args.GetInt(0);
        Competitor competitor = this.GetPlayerAt(playerIndex, -1);
        CPlayerBnk bank = this.GetBankAt(playerIndex, -1);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        state.Pending = true;
        state.ExtraCash = this.Calendar.StartOffset * 100 + this.Calendar.Week;
        int goalRank;
        int dropRank;
        int goalCompet;
        bool junior;
        // Age status is updated before CalculateTourPoints reads the same bank.
        bank.UpdateAgeStatus(this.Calendar.StartYear + this.Calendar.StartOffset);
        if (competitor.Morale > 0)
        {
            this.CalculateTourPoints(bank, out goalRank, out dropRank, out goalCompet, out junior);
            state.GoalRank = (short)goalRank;
            state.DropRank = (short)dropRank;
            state.GoalCompet = (byte)goalCompet;
            state.GoalTour = ((!junior) ? TourLevel.Senior : TourLevel.Junior);
        }
        this.ClearLeagueTournaments(competitor);
        this.AdvanceSeason(MatchStage.Middle, -1);
    }
    /// <summary>
    /// Clears every entry in weeks 0 through 52 inclusive whose tournament's category is on the
    /// Junior tour. It resets only this competitor's flags; partner entries and fees are left
    /// untouched.
    /// </summary>
    internal void ClearLeagueTournaments(Competitor competitor)
    {
        CAssert.Check(competitor.Human, "");
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        for (int i = 0; i <= 52; i++)
        {
            CoachState.PlayerState.TournamentEntry entry = state.Tournaments[i];
            if ((int)entry.Tournament != -1)
            {
                TournamentInfo info = this.SetCurrentEntry((int)entry.Tournament);
                if (this.Categories[(int)info.Category].Tour == TourLevel.Junior)
                {
                    entry.Single = (entry.Double = false);
                    entry.Tournament = -1;
                }
            }
        }
    }
    /// <summary>
    /// Returns a count of list entries. With filter -1 it counts occupied slots among the coach's
    /// 31 staff slots. Otherwise it counts contracts whose FromYear is not after ShownYear, either
    /// all of them (filter 0) or those whose primary or secondary link equals the filter.
    /// </summary>
    internal void CountAvailableTeams(ScriptHost.ScriptCall call)
    {
        int filter = call.Args.GetInt(0);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int count;
        int i;
        if (filter == -1)
        {
            count = 0;
            for (i = 0; i < 31; i++)
            {
                if (coach.Slots[i].Num != -1)
                {
                    count++;
                }
            }
        }
        else
        {
            count = 0;
            for (i = 0; i < this.ContractCount; i++)
            {
                Contract contract = this.Teams2[i];
                if ((filter == 0 || (int)contract.PrimaryLink == filter || (int)contract.SecondaryLink == filter) && contract.FromYear <= this.Calendar.ShownYear)
                {
                    count++;
                }
            }
        }
        call.Args.SetReturn((double)count, -1);
    }
    /// <summary>
    /// Turns a list position into a contract index using the same predicate as CountAvailableTeams.
    /// If matches sit at contracts 2, 5 and 9, position 1 returns 5. If fewer entries match than
    /// the position, the loop ends with index reduced by the match count, and that remainder is
    /// what gets clamped to 0..80. Index 80 is the entry WriteHiringInfo and WriteCoachProfile
    /// treat as the coach.
    /// </summary>
    internal int FindTeamByIndex(int index, int filter)
    {
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int i;
        if (filter == -1)
        {
            for (i = 0; i < 31; i++)
            {
                if (coach.Slots[i].Num != -1)
                {
                    if (index <= 0)
                    {
                        index = (int)coach.Slots[i].Num;
                        break;
                    }
                    index--;
                }
            }
        }
        else
        {
            for (i = 0; i < this.ContractCount; i++)
            {
                Contract contract = this.Teams2[i];
                if ((filter == 0 || (int)contract.PrimaryLink == filter || (int)contract.SecondaryLink == filter) && contract.FromYear <= this.Calendar.ShownYear)
                {
                    if (index <= 0)
                    {
                        index = i;
                        break;
                    }
                    index--;
                }
            }
        }
        return Mathf.Clamp(index, 0, 80);
    }
    /// <summary>
    /// Fills a config section describing one staff contract from the list chosen by filter,
    /// including whether it can be hired. Per-player payment and travel details are written only
    /// for the hired list (filter -1), where argument 3 names the player.
    /// </summary>
    internal void WriteHiringInfo(ScriptHost.ScriptCall call)
    {
        int index = call.Args.GetInt(0);
        int filter = call.Args.GetInt(1);
        string sectionName = call.Args.GetString(2);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int playerIndex;
        if (filter == -1)
        {
            playerIndex = call.Args.GetInt(3);
        }
        else
        {
            playerIndex = 0;
        }
        IniFile.CSection section = ConfigStore.Config.GetSection(sectionName, true, false);
        index = this.FindTeamByIndex(index, filter);
        // A position resolving to ContractCount or 80 refers to the coach's own entry: Coach is
        // set true and the index becomes 80.
        if (index == this.ContractCount || index == 80)
        {
            ConfigStore.Config.SetBool(sectionName, "Coach", true);
            index = 80;
        }
        else
        {
            ConfigStore.Config.SetNumber(sectionName, "Coach", 0.0);
        }
        Contract contract = this.Teams2[index];
        int slotIndex = coach.FindSlot(index);
        // Extra staff room derived from Discipline is round(3 * (D - 0.25) / 0.75), never below 0.
        // D = 1 gives 3, D = 0.5 gives 1, and D <= 0.25 gives 0. This matches CharismaBonus in
        // WriteCoachProfile.
        int extraSlots = Mathf.Max(0, Mathf.RoundToInt(3f * (coach.Discipline - 0.25f) / 0.75f));
        // CanHire is 0 when the contract is already hired. When below the limit of three per
        // player plus the extra room, it is 1 if no player has Cash at least equal to WeeklyWage
        // and 0 otherwise. At the limit it is 2.
        if (slotIndex != -1)
        {
            CoachState.Slot teamSlot = coach.Slots[slotIndex];
            section.SetNumber("CanHire", 0.0, ConfigStore.Config);
            string locationName = this.GetLocationName(teamSlot.SlotIndex);
            // The location falls back in order: the location name, then the tournament name when
            // SlotIndex is set, then the coach centre's name.
            section.SetString("CurrentLocation", locationName ?? ((teamSlot.SlotIndex != -1) ? this.Tournaments[(int)teamSlot.SlotIndex].Name : this.CoachCenterInfo.GetName(false)), ConfigStore.Config);
        }
        else if (coach.HiredCount < coach.PlayerCount * 3 + extraSlots)
        {
            int i;
            for (i = 0; i < coach.PlayerCount; i++)
            {
                if (coach.PlayerStates[i].Cash >= contract.WeeklyWage)
                {
                    break;
                }
            }
            if (i == coach.PlayerCount)
            {
                section.SetNumber("CanHire", 1.0, ConfigStore.Config);
            }
            else
            {
                section.SetNumber("CanHire", 0.0, ConfigStore.Config);
            }
        }
        else
        {
            section.SetNumber("CanHire", 2.0, ConfigStore.Config);
            section.SetNumber("MaxTrainerPerPlayer", 3.0, ConfigStore.Config);
        }
        section.SetBool("InTeam", slotIndex != -1, ConfigStore.Config);
        section.SetString("Name", contract.Name, ConfigStore.Config);
        section.SetString("NameS", contract.ShortName, ConfigStore.Config);
        section.SetString("NameVS", contract.Title, ConfigStore.Config);
        section.SetNumber("MajorSkillNum", (double)((int)contract.PrimaryLink), ConfigStore.Config);
        section.SetNumber("MinorSkillNum", (double)((int)contract.SecondaryLink), ConfigStore.Config);
        section.SetNumber("MajorSkillBonus", (double)contract.Weights[0], ConfigStore.Config);
        section.SetNumber("MinorSkillBonus", (double)contract.Weights[1], ConfigStore.Config);
        section.SetNumber("OtherSkillsBonus", (double)contract.Weights[2], ConfigStore.Config);
        section.SetNumber("WeeklyWage", (double)contract.WeeklyWage, ConfigStore.Config);
        // Plane maps 4 to 2, 2 to 1 and anything else to 0. Hotel maps 4 to 5, 2 to 3 and anything
        // else to 1.
        section.SetNumber("Plane", (double)((contract.Plane != 4) ? ((contract.Plane == 2) ? 1 : 0) : 2), ConfigStore.Config);
        section.SetNumber("Hotel", (double)((contract.Hotel != 4) ? ((contract.Hotel == 2) ? 3 : 1) : 5), ConfigStore.Config);
        section.SetNumber("MajorType", (double)((int)this.ToSkillType(contract.PrimaryLink)), ConfigStore.Config);
        section.SetNumber("MinorType", (double)((int)this.ToSkillType(contract.SecondaryLink)), ConfigStore.Config);
        if (filter == -1)
        {
            CoachState.Slot hired = coach.Slots[slotIndex];
            // payBit is this player's bit in the PayFor mask. OnlyOnePayFor holds when the mask
            // equals that bit alone: player 2 with PayFor 0b100 gives 4 == 4.
            int payBit = (int)(hired.PayFor & 1 << playerIndex);
            section.SetBool("PayFor", payBit != 0, ConfigStore.Config);
            section.SetBool("OnlyOnePayFor", payBit == (int)hired.PayFor, ConfigStore.Config);
            section.SetBool("TravelWith", (hired.TravelWith & 1 << playerIndex) != 0, ConfigStore.Config);
            // When this staff member is not travelling with the player, the count covers the slots
            // that are. When it is, -1 is written instead.
            if ((hired.TravelWith & 1 << playerIndex) == 0)
            {
                int travelCount = 0;
                for (int i = 0; i < 31; i++)
                {
                    if (coach.Slots[i].Num != -1 && (coach.Slots[i].TravelWith & 1 << playerIndex) != 0)
                    {
                        travelCount++;
                    }
                }
                section.SetNumber("NbTeamOnTravel", (double)travelCount, ConfigStore.Config);
            }
            else
            {
                section.SetNumber("NbTeamOnTravel", -1.0, ConfigStore.Config);
            }
            // A player who is not yet paying would share the wage with the current payers plus
            // themselves. A wage of 900 with two payers gives 900 / 3 = 300, using integer
            // division.
            if (payBit == 0)
            {
                int payerCount = 1;
                for (int i = 0; i < coach.PlayerCount; i++)
                {
                    if ((hired.PayFor & 1 << i) != 0)
                    {
                        payerCount++;
                    }
                }
                int share = contract.WeeklyWage / payerCount;
                section.SetBool("CantPay", coach.PlayerStates[playerIndex].Cash < share, ConfigStore.Config);
            }
            else
            {
                section.SetNumber("CantPay", 0.0, ConfigStore.Config);
            }
            // Travelling is false only when neither the staff slot nor the player has a SlotIndex
            // set.
            if (hired.SlotIndex == -1 && coach.PlayerStates[playerIndex].SlotIndex == -1)
            {
                section.SetNumber("Travelling", 0.0, ConfigStore.Config);
            }
            else
            {
                section.SetBool("Travelling", true, ConfigStore.Config);
            }
        }
        else
        {
            section.SetBool("Travelling", slotIndex != -1 && coach.Slots[slotIndex].SlotIndex != -1, ConfigStore.Config);
        }
    }
    /// <summary>
    /// Maps each expert grade to its base skill grade and everything else to None. HireTeam uses
    /// the result as a bit position in ContractRank.
    /// </summary>
    internal CoachGrade ToSkillType(CoachGrade grade)
    {
        switch (grade)
        {
            case CoachGrade.FitnessExpert: return CoachGrade.Fitness;
            case CoachGrade.TechniqueExpert: return CoachGrade.Technique;
            case CoachGrade.TacticsExpert: return CoachGrade.Tactics;
            case CoachGrade.MentalExpert: return CoachGrade.Mental;
            default: return CoachGrade.None;
        }
    }
    /// <summary>
    /// Toggles a hire. An already hired contract is settled with SettlePayment and its slot freed.
    /// Otherwise the first free slot of 31 is filled, with PayFor set to the bit of each player
    /// holding positive cash: players 0 and 2 give 0b101. With no free slot, nothing is added, but
    /// the type flag below is still updated.
    /// </summary>
    internal void HireTeam(ScriptHost.ScriptCall call)
    {
        int index = call.Args.GetInt(0);
        int filter = call.Args.GetInt(1);
        index = this.FindTeamByIndex(index, filter);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int slotIndex = coach.FindSlot(index);
        int i;
        if (slotIndex != -1)
        {
            coach.SettlePayment(slotIndex, true);
            if (coach.Slots[slotIndex].Num != -1)
            {
                coach.Slots[slotIndex].Num = -1;
                coach.HiredCount--;
            }
            ConfigStore.Config.SetNumber("WT_Intern", "Hired1stType", -1.0);
            return;
        }
        for (i = 0; i < 31; i++)
        {
            CoachState.Slot teamSlot = coach.Slots[i];
            if (teamSlot.Num == -1)
            {
                teamSlot.Num = (sbyte)index;
                teamSlot.SlotIndex = -1;
                teamSlot.PayFor = (teamSlot.TravelWith = 0);
                for (int j = 0; j < coach.PlayerCount; j++)
                {
                    if (coach.PlayerStates[j].Cash > 0)
                    {
                        teamSlot.PayFor |= (short)(1 << j);
                    }
                }
                coach.HiredCount++;
                break;
            }
        }
        Contract contract = this.Teams2[index];
        int skillType = (int)this.ToSkillType(contract.PrimaryLink);
        // Hired1stType reports the skill type the first time a contract of that type is hired,
        // remembered as a bit in ContractRank. Later hires of the same type report -1.
        if ((coach.ContractRank & 1 << skillType) == 0)
        {
            coach.ContractRank |= 1 << skillType;
            ConfigStore.Config.SetNumber("WT_Intern", "Hired1stType", (double)skillType);
        }
        else
        {
            ConfigStore.Config.SetNumber("WT_Intern", "Hired1stType", -1.0);
        }
    }
    /// <summary>
    /// Flag.On toggles travel. If the staff member already travels with this player, TravelWith is
    /// cleared for everyone; otherwise this player becomes the only traveller and is added as a
    /// payer. Flag.Off toggles the player's payment bit, and other flag values change nothing.
    /// </summary>
    internal void ToggleTravel(ScriptHost.ScriptCall call)
    {
        int index = call.Args.GetInt(0);
        int playerIndex = call.Args.GetInt(1);
        Flag flag = (Flag)call.Args.GetInt(2);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        index = this.FindTeamByIndex(index, -1);
        int slotIndex = coach.FindSlot(index);
        CAssert.Check(slotIndex != -1, "");
        CoachState.Slot teamSlot = coach.Slots[slotIndex];
        if (flag == Flag.On)
        {
            if ((teamSlot.TravelWith & 1 << playerIndex) != 0)
            {
                teamSlot.TravelWith = 0;
                return;
            }
            teamSlot.TravelWith = (short)(1 << playerIndex);
            teamSlot.PayFor |= (short)(1 << playerIndex);
            return;
        }
        else
        {
            if (flag == Flag.Off)
            {
                // XOR with the player's bit is zero only when PayFor equals that bit exactly. That
                // means this player is the sole payer, so the hire is settled and its slot
                // released.
                if ((teamSlot.PayFor ^ (short)(1 << playerIndex)) == 0)
                {
                    coach.SettlePayment(slotIndex, false);
                    if (coach.Slots[slotIndex].Num != -1)
                    {
                        coach.Slots[slotIndex].Num = -1;
                        coach.HiredCount--;
                    }
                }
                // A player who stops paying also stops travelling with this staff member, before
                // the payment bit is flipped.
                if ((teamSlot.PayFor & 1 << playerIndex) != 0)
                {
                    teamSlot.TravelWith &= (short)(~(short)(1 << playerIndex));
                }
                teamSlot.PayFor ^= (short)(1 << playerIndex);
            }
            return;
        }
    }
    /// <summary>
    /// Maps an action to a CoachGrade number and returns false only when GetEquipmentBonus for that
    /// grade is negative. Actions that map to -1 always pass. Skill uses the skill's event group,
    /// with group 2 mapped to -1. Fitness uses 6, and Court1, Court3 and Court4 use 1, 3 and 4.
    /// </summary>
    internal bool CheckReputationFloor(int playerIndex, ActionMode mode, int value)
    {
        bool result = true;
        CPlayerBnk bank = this.GetPlayerBank(playerIndex);
        switch (mode)
        {
            case ActionMode.Skill:
                value = (int)this.GetEventGroup((SkillKind)value);
                if (value == 2)
                {
                    value = -1;
                }
                break;
            case ActionMode.Fitness:
                value = 6;
                break;
            case ActionMode.Court:
                switch ((CourtNumber)value)
                {
                    case CourtNumber.Court1:
                        value = 1;
                        break;
                    case CourtNumber.Court3:
                        value = 3;
                        break;
                    case CourtNumber.Court4:
                        value = 4;
                        break;
                    default:
                        value = -1;
                        break;
                }
                break;
            default:
                value = -1;
                break;
        }
        if (value != -1 && this.GetEquipmentBonus(bank, (CoachGrade)value, ArrayFactory.Invalid) < 0f)
        {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Writes the coach profile into a section, using key names that differ from the fields they
    /// read: Charisma holds Discipline and Potential holds Charisma, for example. SpecialityBonus
    /// comes from the coach contract at index 80.
    /// </summary>
    internal void WriteCoachProfile(ScriptHost.ScriptCall call)
    {
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        Contract contract = CGame.WorldTour.Teams2[80];
        string sectionName = call.Args.GetString(0);
        IniFile.CSection section = ConfigStore.Config.GetSection(sectionName, true, true);
        section.SetString("Name", coach.CoachName, ConfigStore.Config);
        section.SetString("Country", this.Countries[(int)coach.Origin].Country2, ConfigStore.Config);
        section.SetNumber("CountryNum", (double)coach.Origin, ConfigStore.Config);
        section.SetNumber("Speciality", (double)((int)coach.Grade), ConfigStore.Config);
        section.SetNumber("SpecialityBonus", (double)contract.Weights[0], ConfigStore.Config);
        section.SetNumber("SpecialityLevel", (double)coach.Patience, ConfigStore.Config);
        section.SetNumber("Charisma", (double)coach.Discipline, ConfigStore.Config);
        section.SetNumber("CharismaBonus", (double)(Mathf.Max(0, Mathf.RoundToInt((coach.Discipline - 0.25f) / 0.75f * 3f))), ConfigStore.Config);
        section.SetNumber("Business", (double)coach.Focus, ConfigStore.Config);
        // Bonuses are rounded down to eighths. BusinessBonus for Focus 0.5 is floor(0.5 * 15 * 8)
        // / 8 = 7.5. LuckBonus for Morale 0.33 is floor(13.2 * 8) / 8 = 13.125.
        section.SetNumber("BusinessBonus", (double)((float)Mathf.Floor(coach.Focus * 0.15f * 100f * 8f) * 0.125f), ConfigStore.Config);
        section.SetNumber("Potential", (double)coach.Charisma, ConfigStore.Config);
        section.SetNumber("PotentialMax", (double)coach.Experience, ConfigStore.Config);
        section.SetNumber("Luck", (double)coach.Morale, ConfigStore.Config);
        section.SetNumber("LuckBonus", (double)((float)Mathf.Floor(coach.Morale * 0.4f * 100f * 8f) * 0.125f), ConfigStore.Config);
        section.SetNumber("Cash", (double)coach.StartCash, ConfigStore.Config);
        section.SetString("CashF", ConfigStore.FormatMoney(coach.StartCash, null), ConfigStore.Config);
        section.SetNumber("NbContractSuceeded", (double)coach.WeekOffset, ConfigStore.Config);
        section.SetNumber("NbContractFailed", (double)coach.DayOffset, ConfigStore.Config);
        section.SetNumber("NbContratTotal", (double)coach.SessionOffset, ConfigStore.Config);
        section.SetNumber("NbContractCancelled", (double)coach.RoundOffset, ConfigStore.Config);
        section.SetNumber("NbContractDissolved", (double)coach.RecordSlot, ConfigStore.Config);
        // Uses the same square-root scaling as WriteSponsorData but with a fixed cap of 15000, so
        // 3750 gives 50.
        float maxReputation = 15000f;
        float reputation = Mathf.Sqrt(Mathf.Clamp(coach.StartReputation / maxReputation, 0f, 1f)) * 100f;
        section.SetNumber("Reputation", (double)reputation, ConfigStore.Config);
        section.SetNumber("CareerScore", Math.Floor((double)coach.Fatigue), ConfigStore.Config);
        // When GameOptions exists, it saves the equipment and the per-skill loop is skipped.
        // Otherwise each skill gets a boolean under the translated key "Equipment" followed by its
        // number.
        if (CGame.GameOptions != null)
        {
            CGame.GameOptions.SaveEquipment(section);
            return;
        }
        for (CoachSkill skill = CoachSkill.First; skill < CoachSkill.Count; skill++)
        {
            string key = "Equipment" + (int)skill;
            section.SetBool(Localizer.Translate(key), coach.HasSkill(skill), ConfigStore.Config);
        }
    }
    /// <summary>
    /// Argument 0 is read as a float for numeric attributes and as a string for Name.
    /// ApplyCoachProfile runs after every call, including one with an attribute not handled here.
    /// </summary>
    internal void SetCoachAttribute(ScriptHost.ScriptCall call)
    {
        float value = call.Args.GetFloat(0);
        CoachAttribute attribute = (CoachAttribute)call.Args.GetInt(1);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        switch (attribute)
        {
            case CoachAttribute.SpecialityLevel:
                coach.Patience = value;
                break;
            case CoachAttribute.Charisma:
                coach.Discipline = value;
                break;
            case CoachAttribute.Business:
                coach.Focus = value;
                break;
            case CoachAttribute.Potential:
                coach.Charisma = value;
                break;
            case CoachAttribute.Luck:
                coach.Morale = value;
                break;
            case CoachAttribute.Speciality:
                coach.Grade = (CoachGrade)((int)value);
                break;
            case CoachAttribute.Country:
                coach.Origin = (int)value;
                break;
            case CoachAttribute.Name:
                coach.CoachName = call.Args.GetString(0);
                break;
        }
        coach.ApplyCoachProfile();
    }
    /// <summary>
    /// Marks every active competitor the coach could recruit, using SetCompetFlag, and returns how
    /// many were marked. The level is clamped to -1..1 and the stage to 0..2.
    /// </summary>
    internal void AutoRecruit(ScriptHost.ScriptCall call)
    {
        TourLevel level = (TourLevel)((sbyte)Mathf.Clamp(call.Args.GetInt(0), -1, 1));
        CareerStage stage = (CareerStage)Mathf.Clamp(call.Args.GetInt(1), 0, 2);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int count = 0;
        // The coach's pull is StartReputation * (1 + (Discipline * 0.005)^0.28), then scaled by
        // RecruitMul and shifted by RecruitAdd. StartReputation 1000 with Discipline 1 gives 1000
        // * 1.227 = 1227, then * 0.9 - 20 = 1084.
        float coachReputation = coach.StartReputation * (1f + Mathf.Pow(coach.Discipline * 0.005f, 0.28f));
        float reputationCap = this.ReputationWeights[1] / (this.ReputationWeights[2] * (1f - this.ReputationWeights[0]));
        coachReputation *= ConfigStore.Config.GetFloat("CoachReputation", "RecruitMul", 0.9f);
        coachReputation += ConfigStore.Config.GetFloat("CoachReputation", "RecruitAdd", -20f);
        reputationCap *= ConfigStore.Config.GetFloat("CoachReputation", "RecruitMinCapCoeff", 0.5f);
        // minReputation is the lower of the coach's pull and the reputation cap, which is halved
        // by default.
        float minReputation = Mathf.Min(coachReputation, reputationCap);
        // Called with false and -1 before the loop; each candidate found is then marked with true.
        this.SetCompetFlag(false, -1, 0);
        ConfigStore.Config.SetNumber("WT_Intern", "NbWeekSinceLastRecruit", (double)coach.MinWeeklyRecruits);
        // ForceRecruit minus 1 is a position in ActiveIndices that skips the LastYear,
        // TrainingLoad and Promoted checks. The default of 0 gives -1, which matches no position.
        int forced = ConfigStore.Config.GetInt("Coach", "ForceRecruit", 0, true) - 1;
        for (int i = 0; i < this.ActiveCount; i++)
        {
            int index = (int)this.ActiveIndices[i];
            Competitor competitor = this.GetPlayer(index);
            CPlayerBnk bank = this.GetPlayerBank(index);
            if ((level == TourLevel.Any || bank.GetTourLevel() == level) && (stage == CareerStage.Any || this.ClassifyCareerStage(bank) == stage) && !competitor.Human && (i == forced || (!competitor.LastYear && competitor.TrainingLoad < 0 && !competitor.Promoted)))
            {
                float reputation = this.GetCompetitionReputation(competitor);
                // rankScore uses the reputation cap formula with BestRank added to W2, so it
                // shrinks as BestRank grows. It must reach 2.5% of minReputation.
                float rankScore = this.ReputationWeights[1] / (((float)bank.BestRank + this.ReputationWeights[2]) * (1f - this.ReputationWeights[0]));
                // For TrainingLoad from -4 to just below 0, with both positions beyond 750,
                // reputation is scaled by 1 - 0.9t, where t = 1 - (-load - 1) / 4. A load of -1
                // gives 0.1, -3 gives 0.55, and -4 gives 0.775.
                if (competitor.TrainingLoad >= -4f && competitor.Compet[0].Rank[0][0].Pos > 750 && competitor.Compet[1].Rank[0][0].Pos > 750)
                {
                    reputation *= Mathf.Lerp(1f, 0.1f, 1f - ((float)(-(float)competitor.TrainingLoad) - 1f) / 4f);
                }
                // A candidate qualifies when their reputation does not exceed the coach's pull and
                // their rank score clears the floor.
                if (reputation <= coachReputation && rankScore >= minReputation * 0.025f)
                {
                    this.SetCompetFlag(true, index, 0);
                    count++;
                    // Both reputations are passed as -1, so UpdateCoachRank recomputes them.
                    this.UpdateCoachRank(competitor, -1f, -1f);
                }
            }
        }
        call.Args.SetReturn((double)count, -1);
    }
    /// <summary>
    /// Sets the competitor's Temper, a percentage capped by position, and Discipline, a 0..2 class
    /// from current rank against year rank. Passing -1 for either reputation makes the method
    /// compute it, so a genuine value of exactly -1 is recomputed too.
    /// </summary>
    internal void UpdateCoachRank(Competitor competitor, float reputation = -1f, float coachReputation = -1f)
    {
        CPlayerBnk bank = this.GetPlayerBank(competitor.TourNum);
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        // The cap is 20 minus (Pos - 150) * 5 / 50, clamped to 0..5. Pos 150 or less gives 20, Pos
        // 170 gives 18, and Pos 200 or more gives 15. Human players get one more, up to 20.
        int maxPercent = 20 - Mathf.Clamp((competitor.Compet[0].Rank[0][0].Pos - 150) * 5 / 50, 0, 5);
        if (reputation == -1f)
        {
            reputation = this.GetCompetitionReputation(competitor);
        }
        if (coachReputation == -1f)
        {
            coachReputation = coach.StartReputation * (1f + Mathf.Pow(coach.Discipline * 0.005f, 0.28f));
        }
        if (competitor.Human)
        {
            maxPercent = Mathf.Min(maxPercent + 1, 20);
        }
        // Temper is 5 * (coach + 1) / (reputation + 1), truncated and capped. A coach pull of 1084
        // against a reputation of 299 gives 18.08, so 18.
        float ratio = (coachReputation + 1f) / (reputation + 1f);
        competitor.Temper = (byte)Mathf.Min(maxPercent, (int)(5f * ratio));
        // Uses the year before the current offset, except in week 52, when the current year is
        // used.
        int year = this.Calendar.StartOffset + this.Calendar.StartYear - 1;
        if (this.Calendar.Week == 52)
        {
            year++;
        }
        int yearRank = (int)bank.GetYearRank(year, false, true);
        // With a year rank of 100, a current rank below 85 gives class 2. A rank below 120 for a
        // competitor younger than OldAgeEnd gives 1. Anything else gives 0.
        if (bank.Rank < (float)yearRank * 0.9f - 5f)
        {
            competitor.Discipline = 2;
            return;
        }
        if (bank.Rank < (float)yearRank * 1.15f + 5f && bank.GetAge(true) < this.OldAgeEnd)
        {
            competitor.Discipline = 1;
            return;
        }
        competitor.Discipline = 0;
    }
    /// <summary>
    /// Returns one value per potential scope for the given player and skill. The Any scope goes to
    /// the main return value, and each later scope goes to return slot scope - 1.
    /// </summary>
    internal void WriteRecruitScores(ScriptHost.ScriptCall call)
    {
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int playerIndex = call.Args.GetInt(2);
        SkillKind skill = (SkillKind)call.Args.GetInt(3);
        Competitor competitor = this.GetPlayer(playerIndex);
        CPlayerBnk bank = this.GetPlayerBank(playerIndex);
        // A zero first potential is treated as not computed. Potential is reset, and for a
        // non-human with a LastRequestedRank other than -999, skills are recomputed from that
        // rank.
        if (bank.Potential[0] == 0f)
        {
            int lastRank = bank.LastRequestedRank;
            bank.ResetPotential(false);
            if (!competitor.Human && lastRank != -999)
            {
                bank.ComputeSkills(lastRank, -1f);
            }
        }
        for (CPlayerBnk.PotentialScope scope = CPlayerBnk.PotentialScope.Any; scope <= CPlayerBnk.PotentialScope.Reserved; scope++)
        {
            float value;
            // The Reserved scope reports the training cap only for an enabled skill on a
            // junior-only bank; otherwise it uses -1000.
            if (scope == CPlayerBnk.PotentialScope.Reserved)
            {
                if (TournamentScheduler.EnabledSkills[(int)skill] && bank.IsJuniorOnly())
                {
                    value = this.GetTrainingCap(bank, skill);
                }
                else
                {
                    value = -1000f;
                }
            }
            else
            {
                value = bank.GetMaxPotential(skill, scope);
            }
            // A value at or below coach.Experience is negated to mark it as out of the coach's
            // reach; a higher value is reported as Experience. With Experience 70, a potential of
            // 65 gives -65 and 80 gives 70. Humans with Morale 0 and disabled skills are always
            // negated.
            if ((competitor.Human && competitor.Morale == 0) || value <= coach.Experience || !TournamentScheduler.EnabledSkills[(int)skill])
            {
                value = -value;
            }
            else
            {
                value = coach.Experience;
            }
            if (scope > CPlayerBnk.PotentialScope.Any)
            {
                call.Args.GetReturn((int)scope - 1).SetNumber((double)value);
            }
            else
            {
                call.Args.SetReturn((double)value, -1);
            }
        }
    }
    /// <summary>
    /// Adds a competitor to the coach's squad unless already human, then sets up their contract.
    /// Goals are read from a config section and training targets are seeded. A goal record is
    /// opened, and archived tournament entries are replayed.
    /// </summary>
    internal void RecruitCoach(ScriptHost.ScriptCall call)
    {
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        int playerIndex = call.Args.GetInt(0);
        string sectionName = call.Args.GetString(1);
        // The unsigned cast makes negative indices fail this check as well: -1 becomes a huge
        // value.
        if ((uint)playerIndex >= this.PlayerCount3)
        {
            CAssert.Check((uint)playerIndex < this.PlayerCount4, "");
            UnityEngine.Debug.LogWarningFormat("Warning: bad PlayerNum to recruit ( = {0:D}; max = {1:D})\n", new object[]
            {
                playerIndex,
                this.PlayerCount3
            });
            return;
        }
        Competitor competitor = this.GetPlayer(playerIndex);
        bool wasHuman = competitor.Human;
        if (!competitor.Human)
        {
            // The squad holds at most 9 players. PlayerCount2, the NbPlayer config value and
            // coach.PlayerCount are kept equal.
            CAssert.Check(this.PlayerCount2 < 9, "");
            if (this.PlayerCount2 >= 9)
            {
                return;
            }
            this.GetPlayerBank(playerIndex).ComputeSkills(-2, -1f);
            coach.AddPlayer(playerIndex);
            this.PlayerCount2++;
            coach.MinWeeklyRecruits = 0;
            ConfigStore.Config.SetNumber("WT_Intern", "NbPlayer", (double)this.PlayerCount2);
            ConfigStore.Config.SetNumber("WT_Intern", "NbWeekSinceLastRecruit", 0.0);
            CAssert.Check(this.PlayerCount2 == (int)coach.PlayerCount, "");
        }
        // The rest of setup runs only for a competitor with a non-zero Morale.
        CAssert.Check(competitor.Morale != 0, "");
        if (competitor.Morale == 0)
        {
            return;
        }
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        CPlayerBnk bank = this.GetPlayerBank(playerIndex);
        // Goal fields come from ConfigKeys[0][9..12] in the section. The defaults are GoalRank 0,
        // DropRank PlayerCount3 and GoalCompet 0, with GoalTour Senior unless the flag is set.
        state.GoalRank = (short)ConfigStore.Config.GetInt(sectionName, TournamentScheduler.ConfigKeys[0][9], 0, true);
        state.DropRank = (short)ConfigStore.Config.GetInt(sectionName, TournamentScheduler.ConfigKeys[0][10], this.PlayerCount3, true);
        state.GoalCompet = (byte)ConfigStore.Config.GetInt(sectionName, TournamentScheduler.ConfigKeys[0][11], 0, true);
        state.GoalTour = (ConfigStore.Config.GetBool(sectionName, TournamentScheduler.ConfigKeys[0][12], false) ? TourLevel.Junior : TourLevel.Senior);
        // The coach's share is the Temper value last set by UpdateCoachRank.
        state.PercentForCoach = competitor.Temper;
        state.GoalDone = false;
        // Form records the goal slot CloseContract will complete. It is read before ActiveSlot is
        // incremented below, so both refer to the same record.
        state.Form = coach.ActiveSlot;
        state.Pending = !bank.IsJunior();
        bank.Skill[35] = Mathf.Max(0f, Mathf.Round(bank.Skill[35]));
        if (competitor.LastYear)
        {
            // A LastYear competitor signs only for the weeks left: week 30 gives 52 - 31 = 21, and
            // week 52 gives 52. Others get ContractLength, 52 by default.
            state.Ranking = (short)(52 - ((this.Calendar.Week == 52) ? 0 : (this.Calendar.Week + 1)));
        }
        else
        {
            state.Ranking = (short)ConfigStore.Config.GetInt("Coach", "ContractLength", 52, true);
        }
        coach.SessionOffset++;
        bank.ResetPotential(false);
        // A promoted competitor's ratings are interpolated from potential toward the SkillGain of
        // the agenda with the same TourNum, by Index / 52; Index 13 goes a quarter of the way. All
        // 16 agendas are scanned, so a later match overwrites an earlier one.
        if (competitor.Promoted)
        {
            for (int i = 0; i < 16; i++)
            {
                BoardDisplay agenda = this.Agendas[i];
                if (agenda.TourNum == competitor.TourNum)
                {
                    float progress = (float)agenda.Index / 52f;
                    for (int j = 0; j < 42; j++)
                    {
                        state.Ratings[j] = Mathf.Lerp(bank.Potential[j], agenda.SkillGain[j], progress);
                    }
                    state.Reach = agenda.Bias;
                    state.Weight = agenda.Scale;
                }
            }
        }
        else if (bank.IsJuniorOnly())
        {
            // The blend runs from 1 at junior factor 0 down to 0.55 at factor 1. A rating never
            // falls below the current skill, and disabled skills are set to 100.
            float blend = Mathf.Lerp(1f, 0.55f, bank.GetJuniorFactor());
            for (int k = 0; k < 42; k++)
            {
                state.Ratings[k] = (TournamentScheduler.EnabledSkills[k] ? Mathf.Max(bank.Skill[k], Mathf.Lerp(bank.Skill[k], this.GetTrainingCap(bank, (SkillKind)k), blend)) : 100f);
            }
        }
        else
        {
            ArrayUtil.Copy<float>(state.Ratings, bank.Potential, 0);
        }
        competitor.Promoted = false;
        // A goal record is opened only while free goal slots remain; ActiveSlot advances past the
        // one used.
        if (coach.ActiveSlot < coach.Goals.Length)
        {
            CoachState.CoachGoal goal = coach.Goals[(int)coach.ActiveSlot++];
            CPlayerBnk goalBank = this.GetPlayerBank(playerIndex);
            goal.Junior = (goalBank.GetTourLevel() == TourLevel.Junior);
            goal.GoalScore = (short)playerIndex;
            goal.Progress.Reputation = this.GetCompetitionReputation(competitor);
            for (int l = 0; l < 2; l++)
            {
                goal.Progress.Rank[l] = competitor.Compet[l].Rank[goal.Junior ? 1 : 0][0].Pos;
            }
            // The week stamp is StartOffset * 52 + Week - 1, so offset 1 at week 10 gives 61.
            // CloseContract uses the same formula.
            goal.Progress.Week = (short)((int)this.Calendar.StartOffset * 52 + (int)this.Calendar.Week - 1);
            goal.GoalType = competitor.Discipline;
            goal.GoalRank = state.GoalRank;
            goal.DropRank = state.DropRank;
            goal.PercentForCoach = state.PercentForCoach;
            goal.GoalCompet = state.GoalCompet;
            goal.Result = CareerResult.InProgress;
        }
        // For a newly added competitor, each draw with an archived value is replayed. The
        // tournament index is the value modulo day, sent in negative form: 12 becomes -13. Morale
        // is passed as the player index.
        if (!wasHuman)
        {
            for (int m = 0; m < 2; m++)
            {
                if (this.ArchiveRanks[m][playerIndex] != -1)
                {
                    int archived = this.ArchiveRanks[m][playerIndex] % this.day;
                    this.ApplyTournamentChoice((int)competitor.Morale, m, -1, -(archived + 1), 0, TourLevel.Any, -1, -1);
                }
            }
        }
    }
    /// <summary>
    /// Completes the goal record at the player's Form slot with an end snapshot of reputation, both
    /// positions and the week, then stores the result. When Form is beyond the goal array, nothing
    /// is recorded.
    /// </summary>
    internal void CloseContract(int playerIndex, CareerResult result)
    {
        CoachState coach = this.Teams[this.CurrentTeamIndex];
        Competitor competitor = this.GetPlayer(playerIndex);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        int i;
        if (state.Form < coach.Goals.Length)
        {
            CoachState.CoachGoal goal = coach.Goals[(int)state.Form];
            CAssert.Check((int)goal.GoalScore == playerIndex, "");
            goal.End.Reputation = this.GetCompetitionReputation(competitor);
            for (i = 0; i < 2; i++)
            {
                goal.End.Rank[i] = competitor.Compet[i].Rank[goal.Junior ? 1 : 0][0].Pos;
            }
            goal.End.Week = (short)((int)this.Calendar.StartOffset * 52 + (int)this.Calendar.Week - 1);
            goal.Result = result;
        }
    }
}
