/*
 * Plans a coached competitor's trips between zones, runs sponsor contracts, and moves the
 * Condition and Confidence skills in response to rest, matches, coaches, flights and hotels. It
 * also keeps per-player achievement counters and season-end history. Everything works on the
 * per-player state returned by GetZoneCell and the skill array returned by GetPlayerBank. Elapsed
 * days are measured as differences between Calendar.Wind and day stamps stored in that state.
 * DecreaseSkill and IncreaseSkill are the shared primitives that every condition effect goes
 * through. SlotIndex either holds a tournament index or, when at least day, a country index offset
 * by day; SetHostTeam writes it, and GetLocationName and ApplyHotelEffect read it.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Resolves the departure and arrival zones and writes the From and To names and a CoachCanGo
    /// code into the "WT_Intern" config section. Moves the player to the arrival zone and stores
    /// the travel cost in state.Losses, which is returned. That cost can be zeroed for back-to-back
    /// Grand events in one country or halved by a sponsor. When toHome is false, the player is also
    /// attached to the destination through SetHostTeam.
    /// </summary>
    internal int PlanCoachTrip(Competitor player, bool toHome, int tournament = -1)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        // A tournament of -1 means the player's own Rating value is used as the tournament index.
        if (tournament == -1)
        {
            tournament = player.Rating;
        }
        CoachState team = this.Teams[player.Reserved];
        int fromZone;
        // A player at the coach center departs from the team's origin country; otherwise the
        // player departs from CurrentLocation, which must already be set.
        if (player.InCoachCenter)
        {
            fromZone = this.Countries[team.Origin].Zone;
            ConfigStore.Config.SetString("WT_Intern", "From", this.Countries[team.Origin].Country2);
        }
        else
        {
            CAssert.Check(player.CurrentLocation != -1, "");
            fromZone = player.CurrentLocation;
            // A SlotIndex that encodes a country yields that country's name; otherwise the
            // previous slot is a tournament and its name is used.
            string locationName = this.GetLocationName(state.SlotIndex);
            ConfigStore.Config.SetString("WT_Intern", "From", (locationName != null) ? locationName : this.Tournaments[state.SlotIndex].Name);
        }
        int toZone;
        if (toHome)
        {
            toZone = this.Countries[team.Origin].Zone;
            ConfigStore.Config.SetString("WT_Intern", "To", this.Countries[team.Origin].Country2);
        }
        else
        {
            CAssert.Check(tournament != -1, "");
            TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(tournament);
            TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
            ConfigStore.Config.SetString("WT_Intern", "To", info.Name);
            // For tie events the destination is the host of the player's national team's current
            // fixture. The host starts as the tournament country, becomes the player's own country
            // if that team is seeded, and otherwise becomes the seeded opponent's country.
            if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
            {
                // Uses competition 0 unless the player has no start round there, in which case
                // competition 1 is used.
                int competition = 0;
                if (player.Compet[0].StartRound == -1)
                {
                    competition = 1;
                }
                int hostCountry = info.Country;
                // If neither competition has a start round, no bracket is searched and the host
                // stays info.Country.
                if (player.Compet[competition].StartRound != -1)
                {
                    TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[competition].StartRound][competition];
                    // A qualifying fixture reads the second bracket; any other fixture reads the
                    // first.
                    TournamentScheduler.Bracket2 bracket = this.Brackets[(!fixture.Qualif) ? 0 : 1];
                    CPlayerBnk playerData = this.GetPlayerBank(player.TourNum);
                    int slot = 0;
                    // Only the first Phase team slots are scanned, and the loop stops at the first
                    // team whose country matches the player's.
                    while (slot < (int)bracket.Phase)
                    {
                        if (bracket.Team[slot].Country == playerData.Country)
                        {
                            player.TrainingSurface = bracket.Team[slot].Ground;
                            // The team's ground becomes the training surface, with a fixed speed
                            // argument of 2 instead of a tournament's surface speed.
                            this.SetFatigueState(player, this.LoadCourtFactor(player.TrainingSurface, null, 2f));
                            if (bracket.Team[slot].IsSeeded)
                            {
                                hostCountry = (int)bracket.Team[slot].Country;
                                break;
                            }
                            bool found = false;
                            int matchIndex = 0;
                            // Points4[competition] lists the match numbers of this fixture; the
                            // loop looks for the match whose sides include the player's team slot.
                            while (!found && matchIndex < (int)fixture.NbMatch)
                            {
                                short matchNumber = bracket.Points4[competition][matchIndex];
                                TournamentScheduler.Match2 match = bracket.Match[(int)matchNumber];
                                int matchSide = 0;
                                while (matchSide < 2)
                                {
                                    if ((int)match.Player[matchSide] == slot)
                                    {
                                        // XOR with 1 flips side 0 to 1 and side 1 to 0, which
                                        // selects the opponent.
                                        TournamentScheduler.Bracket2.TeamEntry opponentTeam = bracket.Team[(int)match.Player[matchSide ^ 1]];
                                        CAssert.Check(opponentTeam.IsSeeded, "");
                                        hostCountry = (int)opponentTeam.Country;
                                        found = true;
                                        break;
                                    }
                                    matchSide++;
                                }
                                matchIndex++;
                            }
                            // The break happens whether or not a match was found, so a team with
                            // no listed match keeps the default host country.
                            break;
                        }
                        slot++;
                    }
                }
                toZone = this.Countries[hostCountry].Zone;
            }
            else
            {
                // Ordinary tournaments go straight to the tournament's country, and the surface
                // speed is taken from the tournament itself.
                toZone = this.Countries[(int)info.Country].Zone;
                player.TrainingSurface = info.Ground;
                this.SetFatigueState(player, this.LoadCourtFactor(player.TrainingSurface, null, this.GetSurfaceSpeed(info)));
            }
        }
        // CurrentLocation can be overwritten here because fromZone was already captured above.
        player.CurrentLocation = (short)toZone;
        // Base code: 0 when going home with no selected team slot, otherwise 1. The block below
        // may replace it with 2, 3 or 4.
        if (toHome && team.SelectedSlot == -1)
        {
            ConfigStore.Config.SetULong("WT_Intern", "CoachCanGo", 0UL);
        }
        else
        {
            ConfigStore.Config.SetULong("WT_Intern", "CoachCanGo", 1UL);
        }
        // The override applies only when team.Status is -2, or -1 on a trip home, or equals the
        // destination tournament on an outward trip. The player must also be selected by the team.
        if (team.Status == -2 || (team.Status == -1 && toHome) || (team.Status == tournament && !toHome))
        {
            if (team.IsSelected(player.TourNum))
            {
                // Code 3 means the team status already matches this destination; code 4 covers the
                // other matching cases.
                if (team.Status == tournament && !toHome)
                {
                    ConfigStore.Config.SetULong("WT_Intern", "CoachCanGo", 3UL);
                }
                else
                {
                    ConfigStore.Config.SetULong("WT_Intern", "CoachCanGo", 4UL);
                }
                // When the team has a selected slot elsewhere, the loop looks for another selected
                // player. The counter reaches PlayerCount only if none exists, and then the code
                // becomes 2.
                if (team.SelectedSlot != -1 && team.Status != tournament)
                {
                    int other = 0;
                    while (other < (int)team.PlayerCount)
                    {
                        if (team.PlayerStates[other].TourNum != player.TourNum && team.IsSelected(team.PlayerStates[other].TourNum))
                        {
                            break;
                        }
                        other++;
                    }
                    if (other == (int)team.PlayerCount)
                    {
                        ConfigStore.Config.SetULong("WT_Intern", "CoachCanGo", 2UL);
                    }
                }
            }
        }
        // The base travel cost is the DistanceMatrix entry between the two zones.
        state.Losses = this.DistanceMatrix[fromZone, toZone];
        if (toHome)
        {
            // Returning home detaches the player from any tournament or host country.
            state.SlotIndex = -1;
        }
        else
        {
            // Travel between two Grand events in the same country costs nothing. This is checked
            // only when the previous slot is a tournament rather than an encoded country.
            if (!player.InCoachCenter)
            {
                CAssert.Check(tournament != -1 && state.SlotIndex != -1, "");
                TournamentScheduler.TournamentInfo next = this.SetCurrentEntry(tournament);
                if (this.Categories[(int)next.Category].TypeRank == TournamentScheduler.TypeRankKind.Grand && this.GetLocationName((int)state.SlotIndex) == null)
                {
                    TournamentScheduler.TournamentInfo previous = this.Tournaments[(int)state.SlotIndex];
                    if (next.Country == previous.Country && this.Categories[(int)previous.Category].TypeRank == TournamentScheduler.TypeRankKind.Grand)
                    {
                        state.Losses = 0;
                    }
                }
            }
            // SetHostTeam must run after the comparison above, because it overwrites the SlotIndex
            // that the comparison reads as the previous tournament.
            this.SetHostTeam(player, tournament);
        }
        // The hotel base price is written unhalved first, so a stale halved value from an earlier
        // call does not persist.
        ConfigStore.Config.SetDouble("WT_Intern", "HotelBasePrice", (double)this.HotelBasePrice);
        if (state.Sponsor != -1 && state.SponsorNbWeek != 0)
        {
            // With an active sponsor, Balanced halves the hotel price rounding up (7 becomes 4),
            // while Return halves the travel cost rounding up (9 becomes 5). Addition binds
            // tighter than the shift, so the +1 applies before halving.
            if (this.Sponsors[(int)state.Sponsor].Advantage == TournamentScheduler.Sponsor.AdvantageKind.Balanced)
            {
                ConfigStore.Config.SetDouble("WT_Intern", "HotelBasePrice", (double)(this.HotelBasePrice + 1 >> 1));
            }
            else if (this.Sponsors[(int)state.Sponsor].Advantage == TournamentScheduler.Sponsor.AdvantageKind.Return)
            {
                state.Losses = (short)(state.Losses + 1 >> 1);
            }
        }
        return (int)state.Losses;
    }

    /// <summary>
    /// Values below day are plain tournament indices and return null. Higher values are a country
    /// index plus day; with day at 40, location 43 returns the name of Countries[3].
    /// </summary>
    internal string GetLocationName(int location)
    {
        if (location < this.day)
        {
            return null;
        }
        return this.Countries[location - this.day].Country2;
    }

    /// <summary>
    /// Sets SlotIndex for a player entering a tournament. For tie events it encodes the host
    /// country plus day: the player's own country when that team is seeded, otherwise the
    /// opponent's country in the current round. In every other case it stores the tournament index
    /// as is, including -1.
    /// </summary>
    internal void SetHostTeam(Competitor player, int tournament)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        if (tournament != -1)
        {
            TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(tournament);
            if (this.Categories[(int)info.Category].LevelInfo == TournamentScheduler.CategoryKind.Tie)
            {
                CPlayerBnk playerData = this.GetPlayerBank(player.TourNum);
                TournamentScheduler.Bracket2.TeamEntry ownTeam = this.FindTeamByCountry(playerData.Country);
                // The explicit null check keeps the seeded test from running on a missing team
                // after the assertion.
                CAssert.Check(ownTeam != null, "");
                if (ownTeam != null && ownTeam.IsSeeded)
                {
                    state.SlotIndex = (short)((int)playerData.Country + this.day);
                    return;
                }
                // Scans the current round of both brackets for a match that contains the player's
                // national team.
                int bracketIndex = 0;
                while (bracketIndex < 2)
                {
                    TournamentScheduler.Bracket2 bracket = this.Brackets[bracketIndex];
                    // Rounds holds the index of each round's first match, counted from NbRound
                    // minus the current Round.
                    int firstMatch = (int)bracket.Rounds[(int)(bracket.NbRound - bracket.Round)];
                    CAssert.Check(bracket.Round > 0, "");
                    // The first bracket's current round has 2^(Round-1) matches; for example,
                    // Round 3 gives 4.
                    int matchCount = 1 << (int)(bracket.Round - 1);
                    if (bracketIndex != 0)
                    {
                        // The qualifying bracket's count comes from Phase instead. With Phase 16,
                        // NbRound 3 and Round 3, it is 16 >> 1 = 8 matches.
                        matchCount = (int)bracket.Phase >> (int)(this.Brackets[1].NbRound - bracket.Round + 1);
                    }
                    int matchOffset = 0;
                    while (matchOffset < matchCount)
                    {
                        int matchSide = 0;
                        while (matchSide < 2)
                        {
                            int slot = (int)bracket.Match[firstMatch + matchOffset].Player[matchSide];
                            // A negative slot marks an empty side of the match and is skipped.
                            if (slot >= 0 && bracket.Team[slot].Country == playerData.Country)
                            {
                                int opponentSlot = (int)bracket.Match[firstMatch + matchOffset].Player[matchSide ^ 1];
                                // If the opponent side is empty, a warning is logged and the scan
                                // continues. If nothing is found in either bracket, control falls
                                // through to store the tournament index.
                                if (opponentSlot >= 0)
                                {
                                    TournamentScheduler.Bracket2.TeamEntry hostTeam = bracket.Team[opponentSlot];
                                    state.SlotIndex = (short)((int)hostTeam.Country + this.day);
                                    return;
                                }
                                UnityEngine.Debug.LogWarning("Not Host Team ?");
                            }
                            matchSide++;
                        }
                        matchOffset++;
                    }
                    bracketIndex++;
                }
            }
        }
        state.SlotIndex = (short)tournament;
    }

    /// <summary>
    /// The stronger of the two competitions counts in full and the weaker counts at half.
    /// Reputations 40 and 20 give 40 + 10 = 50; equal values of 30 give 15 + 30 = 45.
    /// </summary>
    internal float GetCompetitionReputation(Competitor player)
    {
        if (player.Compet[0].Reputation > player.Compet[1].Reputation)
        {
            return player.Compet[0].Reputation + player.Compet[1].Reputation * 0.5f;
        }
        return player.Compet[0].Reputation * 0.5f + player.Compet[1].Reputation;
    }

    /// <summary>
    /// Runs once per week for a player's sponsorship. An active contract pays its weekly wage and
    /// counts down. At expiry it is either renewed with a rescaled length or dropped; a contract
    /// still running may refresh its objective and then returns. Otherwise a sponsor is drawn by
    /// weight, and the contract's total wage, taxes and objective are set. PrepareSponsorRenewal
    /// must then run to turn the total wage into a weekly wage and start the week counter.
    /// </summary>
    internal void AssignSponsor(int playerIndex)
    {
        Competitor competitor = this.GetPlayer(playerIndex);
        CPlayerBnk playerData = this.GetPlayerBank(playerIndex);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        // This 60% draw decides the outcome only when a sponsor is set but its week counter is
        // zero on entry. An expired contract instead sets keepSponsor itself or clears the
        // sponsor.
        bool keepSponsor = RandomFloat() < 0.6f;
        float reputation = this.GetCompetitionReputation(competitor);
        if (state.Sponsor != -1 && (int)state.SponsorNbWeek != 0)
        {
            // While the contract runs, SponsorWage already holds the weekly amount set by
            // PrepareSponsorRenewal.
            this.DistributeIncome(competitor, (int)state.SponsorWage, -1, true);
            if (--state.SponsorNbWeek == 0)
            {
                TournamentScheduler.Sponsor sponsor = this.Sponsors[(int)state.Sponsor];
                this.OpenMenu(TournamentScheduler.MessageKind.Skill23, -1, -1, playerIndex, 0f, 0f, false);
                // Renewal requires a reputation inside the sponsor's range. It also needs either a
                // reputation at least equal to Pressure, the reputation recorded at signing, or a
                // random pass with chance reputation/Pressure. For example, 30 against 40 gives a
                // 75% chance.
                if (reputation >= sponsor.ReputationMin && reputation <= sponsor.ReputationMax && (reputation >= state.Pressure || RandomFloat() < reputation / state.Pressure))
                {
                    keepSponsor = true;
                    // The new length scales by reputation/Pressure, for example 52 × 30/40 = 39
                    // weeks. It is then clamped to the sponsor's week bounds, or rounded to the
                    // nearest multiple of WeekDelta; with a delta of 13, 39 stays 39.
                    if (reputation != state.Pressure)
                    {
                        state.SponsorTotalWeek = (short)(state.SponsorTotalWeek * reputation / state.Pressure);
                        if (state.SponsorTotalWeek >= sponsor.NbWeekMax)
                        {
                            state.SponsorTotalWeek = sponsor.NbWeekMax;
                        }
                        else if (state.SponsorTotalWeek <= sponsor.NbWeekMin)
                        {
                            state.SponsorTotalWeek = sponsor.NbWeekMin;
                        }
                        else
                        {
                            state.SponsorTotalWeek = (short)((state.SponsorTotalWeek + sponsor.WeekDelta * 0.5f) / sponsor.WeekDelta);
                            state.SponsorTotalWeek *= sponsor.WeekDelta;
                        }
                    }
                }
                else
                {
                    state.Sponsor = -1;
                }
            }
            else
            {
                // Elapsed weeks are the total minus the remaining weeks; the objective is
                // recomputed each time that reaches a multiple of 52.
                if ((int)((state.SponsorTotalWeek - state.SponsorNbWeek) % 52) == 0)
                {
                    this.UpdateSponsorObjective(state);
                }
                return;
            }
        }
        // Weighted draw over the 25 sponsors with nonzero weight whose reputation range contains
        // the player's. The first pass sums the weights, and a zero sum leaves the player without
        // a sponsor. The second pass subtracts weights from a random value below the sum until it
        // reaches zero or less. With weights 3 and 5 and a draw of 5, 5-3 = 2 and then 2-5 = -3,
        // which picks the second sponsor.
        if (state.Sponsor == -1 || !keepSponsor)
        {
            int weight = 0;
            int pass = 0;
            while (pass < 2)
            {
                int sponsorIndex = 0;
                while (sponsorIndex < 25)
                {
                    TournamentScheduler.Sponsor candidate = this.Sponsors[sponsorIndex];
                    if (candidate.Weight != 0)
                    {
                        if (reputation >= candidate.ReputationMin && reputation <= candidate.ReputationMax)
                        {
                            if (pass == 0)
                            {
                                weight += (int)candidate.Weight;
                            }
                            else
                            {
                                weight -= (int)candidate.Weight;
                                if (weight <= 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    sponsorIndex++;
                }
                if (pass == 0)
                {
                    if (weight == 0)
                    {
                        state.Sponsor = -1;
                        break;
                    }
                    weight = RandomIntBelow(weight);
                }
                else
                {
                    TournamentScheduler.Sponsor chosen = this.Sponsors[sponsorIndex];
                    state.Sponsor = (sbyte)sponsorIndex;
                    // Steps is the ceiling of (max-min)/delta, and the length is min plus delta
                    // times a random step, capped at max. With min 10, max 50 and delta 15, steps
                    // is 3, so the length is 10, 25, 40, or 55 capped to 50.
                    int steps = ((int)chosen.NbWeekMax - (int)chosen.NbWeekMin + (int)chosen.WeekDelta - 1) / (int)chosen.WeekDelta;
                    state.SponsorTotalWeek = (short)Mathf.Min((int)chosen.WeekDelta * RandomIntBelow(steps + 1) + (int)chosen.NbWeekMin, (int)chosen.NbWeekMax);
                }
                pass++;
            }
        }
        // These resets run even when no sponsor was found. The early return below then leaves the
        // objective cleared.
        state.Pressure = reputation;
        state.NbObjective = 0;
        state.Objective = -1;
        if (state.Sponsor == -1)
        {
            return;
        }
        // The yearly wage is reputation × ReputationWeights[5] × WageScale. Taxes come from that
        // yearly figure divided by ReputationWeights[7], passed through RoundUpMagnitude, then
        // clamped between 10 and CoachDelay.
        float wage = reputation * this.ReputationWeights[5] * this.Sponsors[(int)state.Sponsor].WageScale;
        state.SponsorTaxes = (byte)Mathf.Clamp(RoundUpMagnitude((int)(wage / this.ReputationWeights[7]), 2, 5), 10, TournamentScheduler.CoachDelay);
        // Scales the wage by contract length in years; 26 weeks halves it. Weeks beyond 52 also
        // apply LenghtBonus raised to the extra years, so 78 weeks multiplies by the square root
        // of the bonus.
        wage *= (float)state.SponsorTotalWeek / 52f;
        if ((int)state.SponsorTotalWeek > 52)
        {
            wage *= Mathf.Pow(this.Sponsors[(int)state.Sponsor].LenghtBonus, (float)((int)state.SponsorTotalWeek - 52) / 52f);
        }
        // The business boost uses the Focus of the team at CurrentTeamIndex, not the competitor's
        // Reserved team.
        wage *= 1f + (float)this.Teams[this.CurrentTeamIndex].Focus * TournamentScheduler.BusinessWeight;
        if (playerData.Junior)
        {
            wage *= this.ReputationWeights[6];
        }
        // SponsorWage holds the total for the whole contract at this point; PrepareSponsorRenewal
        // divides it into weekly payments.
        state.SponsorWage = RoundUpMagnitude((int)wage, 3, 25);
        int objectiveWeight = 0;
        int objectivePass = 0;
        // Same two-pass weighted draw as for sponsors, over objectives with nonzero weight.
        // Candidates must match the player's junior flag and have a reputation range that covers
        // the player.
        while (objectivePass < 2)
        {
            int objectiveIndex = 0;
            while (objectiveIndex < 25)
            {
                TournamentScheduler.ObjectiveDef objective = this.Objectives[objectiveIndex];
                if (objective.Weight != 0)
                {
                    if (objective.Junior == playerData.Junior)
                    {
                        if (reputation >= objective.ReputationMin && reputation <= objective.ReputationMax)
                        {
                            if (objectivePass == 0)
                            {
                                objectiveWeight += (int)objective.Weight;
                            }
                            else
                            {
                                objectiveWeight -= (int)objective.Weight;
                                if (objectiveWeight <= 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                objectiveIndex++;
            }
            if (objectivePass == 0)
            {
                if (objectiveWeight == 0)
                {
                    state.Objective = -1;
                    break;
                }
                objectiveWeight = RandomIntBelow(objectiveWeight);
            }
            else
            {
                TournamentScheduler.ObjectiveDef chosenObjective = this.Objectives[objectiveIndex];
                state.Objective = (sbyte)objectiveIndex;
                if ((int)state.SponsorTotalWeek >= 52)
                {
                    state.NbObjective = chosenObjective.Num;
                }
                else
                {
                    // Contracts shorter than a year get a prorated, rounded-up objective count.
                    // Num 4 over 26 weeks gives (104+51)/52 = 2, and over 27 weeks gives 3.
                    state.NbObjective = (byte)(((int)chosenObjective.Num * (int)state.SponsorTotalWeek + 52 - 1) / 52);
                }
            }
            objectivePass++;
        }
        // Computes the objective wage, and also overwrites the count set just above with the same
        // proration.
        this.UpdateSponsorObjective(state);
    }

    /// <summary>
    /// Resets progress and prices the current objective, if any. The reward is Pressure ×
    /// ReputationWeights[5] × the sponsor's ObjectivePercent × the objective's MoneyScale. It is
    /// raised further the closer Pressure sits to the bottom of the objective's range. The
    /// objective is prorated by the remaining weeks, or by the total weeks before the contract
    /// starts. A set Objective relies on state.Sponsor being set as well.
    /// </summary>
    internal void UpdateSponsorObjective(CoachState.PlayerState state)
    {
        state.NbObjectiveDone = 0;
        if (state.Objective != -1)
        {
            TournamentScheduler.ObjectiveDef objective = this.Objectives[(int)state.Objective];
            float money = (float)state.Pressure * this.ReputationWeights[5] * this.Sponsors[(int)state.Sponsor].ObjectivePercent * objective.MoneyScale;
            // For a range of 20–40 and a Pressure of 25, the margin is (40-25+1)/(40-20+1) = 16/21
            // ≈ 0.76, clamped to 0–1, divided by BaseScale and added to 1.
            float margin = objective.ReputationMax - (float)state.Pressure + 1f;
            margin /= objective.ReputationMax - objective.ReputationMin + 1f;
            margin = 1f + Mathf.Clamp(margin, 0f, 1f) / TournamentScheduler.BaseScale;
            money *= margin;
            if (this.GetPlayerBank(state.TourNum).Junior)
            {
                money *= this.ReputationWeights[6];
            }
            int weeks;
            if ((int)state.SponsorNbWeek != 0)
            {
                weeks = (int)state.SponsorNbWeek;
            }
            else
            {
                weeks = (int)state.SponsorTotalWeek;
            }
            // A year or more pays the full reward and count. Shorter spans prorate the money
            // linearly and round the count up, using the same formula as AssignSponsor.
            if (weeks >= 52)
            {
                state.ObjectiveWage = RoundUpMagnitude((int)money, 3, 25);
                state.NbObjective = objective.Num;
                return;
            }
            state.ObjectiveWage = RoundUpMagnitude((int)(money * (float)weeks / 52f), 3, 25);
            state.NbObjective = (byte)(((int)objective.Num * weeks + 52 - 1) / 52);
        }
    }

    /// <summary>
    /// Starts a freshly assigned contract: the remaining weeks become the total, and the total wage
    /// is converted to a weekly wage rounded up. For example, 1000 over 52 weeks gives (1000+51)/52
    /// = 20. Calling it again would divide the already weekly wage a second time.
    /// </summary>
    internal void PrepareSponsorRenewal(int playerIndex)
    {
        Competitor competitor = this.GetPlayer(playerIndex);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        CAssert.Check(state.Sponsor != -1, "");
        // The return repeats the assertion's condition, so a missing sponsor never reaches the
        // division below.
        if (state.Sponsor == -1)
        {
            return;
        }
        state.SponsorNbWeek = state.SponsorTotalWeek;
        state.SponsorWage = ((int)state.SponsorWage + (int)state.SponsorTotalWeek - 1) / (int)state.SponsorTotalWeek;
    }

    /// <summary>
    /// Daily-style update of the Condition skill from the state fields Speed, Points, Power, Breaks
    /// and Spin. Power is accumulated elsewhere between calls and is reset to zero at the end.
    /// </summary>
    internal void UpdatePlayerCondition(int playerIndex)
    {
        Competitor competitor = this.GetPlayer(playerIndex);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        // When Counters[1,11] is zero, Speed above 5 drains condition toward a floor of 20,
        // reaching the full amount of 5 at a Speed of 20. A Speed of 12.5 gives a factor of 0.5.
        // Speed then decays by 5%; otherwise Speed halves with no drain.
        if (state.Counters[1, 11] == 0)
        {
            if (state.Speed > 5f)
            {
                float factor = Mathf.Min(1f, (state.Speed - 5f) / 15f);
                this.DecreaseSkill(playerIndex, factor * 5f, 20f, SkillKind.Condition);
            }
            state.Speed *= 0.95f;
        }
        else
        {
            state.Speed *= 0.5f;
        }
        // Points is the stamp last written by UpdateRestRecovery. More than 5 days since then
        // drains condition, reaching the full 15 at 30 days.
        int idleDays = (int)(this.Calendar.Wind - (int)state.Points);
        if (idleDays > 5)
        {
            float idleFactor = Mathf.Min(1f, (float)(idleDays - 5) / 25f);
            this.DecreaseSkill(playerIndex, idleFactor * 15f, TournamentScheduler.BaseScale, SkillKind.Condition);
        }
        // A Power of 18 or more stamps Breaks with today's Wind, which sends this call into the
        // recovery branch.
        if (state.Power >= 18f)
        {
            state.Breaks = (short)this.Calendar.Wind;
        }
        // Without a stamp for today, Spin grows by 1 per call, and above 5 it drains condition,
        // reaching the full amount at a Spin of 30.
        if ((int)state.Breaks != (int)this.Calendar.Wind)
        {
            state.Spin += 1f;
            if (state.Spin > 5f)
            {
                float spinFactor = Mathf.Min(1f, (state.Spin - 5f) / 25f);
                this.DecreaseSkill(playerIndex, spinFactor * 15f, TournamentScheduler.BaseScale, SkillKind.Condition);
            }
        }
        else
        {
            // Recovery grows with Power up to double at 36. Its ceiling rises from 25 to 80 as
            // Spin approaches BaseScale, and Spin then shrinks by BaseScale2 × the power ratio.
            float spinRatio = Mathf.Min(1f, state.Spin / TournamentScheduler.BaseScale);
            float powerRatio = Mathf.Min(2f, state.Power / 18f);
            this.IncreaseSkill(playerIndex, 15f * powerRatio, 25f * (1f - spinRatio) + 80f * spinRatio, SkillKind.Condition);
            state.Spin *= 1f - TournamentScheduler.BaseScale2 * powerRatio;
        }
        state.Power = 0f;
    }

    /// <summary>
    /// The drop is sqrt(max(skill-floor, 0.1)/100) × amount, so it shrinks near the floor. A skill
    /// of 84 with floor 20 and amount 5 loses sqrt(0.64) × 5 = 4. The result never goes below
    /// min(floor, current) or 0, so a skill already at or below the floor stays put.
    /// </summary>
    internal void DecreaseSkill(int playerIndex, float amount, float floor, SkillKind skill = SkillKind.Condition)
    {
        CPlayerBnk playerData = this.GetPlayerBank(playerIndex);
        float exponent = 0.5f;
        float delta = Mathf.Pow(Mathf.Max(playerData.Skill[(int)skill] - floor, 0.1f) / 100f, exponent) * amount;
        CAssert.Check(delta <= 100f && delta >= 0f, "");
        playerData.Skill[(int)skill] = Mathf.Max(playerData.Skill[(int)skill] - delta, Mathf.Max(0f, Mathf.Min(floor, playerData.Skill[(int)skill])));
    }

    /// <summary>
    /// Mirrors DecreaseSkill: the gain is sqrt(max(ceiling-skill, 0.1)/100) × amount. A skill of 36
    /// toward 100 with amount 10 gains 8. The result is capped at max(ceiling, current) and at 100,
    /// so a skill already above the ceiling does not move.
    /// </summary>
    internal void IncreaseSkill(int playerIndex, float amount, float ceiling = 100f, SkillKind skill = SkillKind.Condition)
    {
        CPlayerBnk playerData = this.GetPlayerBank(playerIndex);
        float exponent = 0.5f;
        float delta = Mathf.Pow(Mathf.Max(ceiling - playerData.Skill[(int)skill], 0.1f) / 100f, exponent) * amount;
        CAssert.Check(ceiling <= 100f && ceiling >= 0f, "");
        playerData.Skill[(int)skill] = Mathf.Min(playerData.Skill[(int)skill] + delta, Mathf.Min(100f, Mathf.Max(ceiling, playerData.Skill[(int)skill])));
    }

    /// <summary>
    /// Rates the tournament's type weight against the type weight that suits the player's rank, so
    /// higher-tier events than the rank warrants score above 1. The value is halved for qualifying
    /// fixtures and again when the player's preferred event is not entered, then capped at cap.
    /// When competition is -1, competition 0 is used if entered, otherwise 1; the chosen
    /// competition must have a start round.
    /// </summary>
    internal float GetMatchDifficulty(Competitor player, int competition = -1, float cap = 1f)
    {
        CPlayerBnk playerData = this.GetPlayerBank(player.TourNum);
        if (competition == -1)
        {
            if ((int)player.Compet[0].StartRound != -1)
            {
                competition = 0;
            }
            else
            {
                competition = 1;
            }
        }
        CAssert.Check((int)player.Compet[competition].StartRound != -1, "");
        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[competition].StartRound][competition];
        TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
        bool otherMissing = false;
        int rank = -1;
        // With nonzero Morale, a negative DefaultSingleDouble uses the competition 0 rank and a
        // value above BaseScale2 uses the competition 1 rank. If that competition is not entered,
        // otherMissing is flagged instead.
        if (player.Morale != 0)
        {
            if (playerData.DefaultSingleDouble < 0f)
            {
                if ((int)player.Compet[0].StartRound == -1)
                {
                    otherMissing = true;
                }
                else
                {
                    rank = (int)player.Compet[0].Rank[(int)category.Tour][0].Pos;
                }
            }
            else if (playerData.DefaultSingleDouble > TournamentScheduler.BaseScale2)
            {
                if ((int)player.Compet[1].StartRound == -1)
                {
                    otherMissing = true;
                }
                else
                {
                    rank = (int)player.Compet[1].Rank[(int)category.Tour][0].Pos;
                }
            }
        }
        float difficulty = TournamentScheduler.TypeWeights[(int)category.TypeRank];
        // With no preferred rank, the better (lower) rank of the competitions the player entered
        // is used.
        if (rank == -1)
        {
            rank = (int)player.Compet[competition].Rank[(int)category.Tour][0].Pos;
            if ((int)player.Compet[competition ^ 1].StartRound != -1)
            {
                rank = Mathf.Min(rank, (int)player.Compet[competition ^ 1].Rank[(int)category.Tour][0].Pos);
            }
        }
        int level = 0;
        // Walks down RankThresholds while the rank exceeds a row's limit and the next row is not
        // the -1 sentinel; column 1 of the chosen row indexes TypeWeights.
        while (rank > TournamentScheduler.RankThresholds[level, 0] && TournamentScheduler.RankThresholds[level + 1, 0] != -1)
        {
            level++;
        }
        difficulty /= TournamentScheduler.TypeWeights[TournamentScheduler.RankThresholds[level, 1]];
        if (fixture.Qualif)
        {
            difficulty *= 0.5f;
        }
        if (otherMissing)
        {
            difficulty *= 0.5f;
        }
        return Mathf.Min(cap, difficulty);
    }

    /// <summary>
    /// Restores condition for the days since Points, reaching the full 30 at 30 days. The ceiling
    /// runs from 40 to 80 as match difficulty goes from 0 to 1. Points is stamped afterwards, so
    /// idle counting in UpdatePlayerCondition restarts. GetMatchDifficulty needs an entered
    /// competition, so this must only run for entered players.
    /// </summary>
    internal void UpdateRestRecovery(Competitor player)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        int days = (int)(this.Calendar.Wind - (int)state.Points);
        if (days != 0)
        {
            float difficulty = this.GetMatchDifficulty(player, -1, 1f);
            float factor = Mathf.Min(1f, (float)days / 30f);
            this.IncreaseSkill(player.TourNum, factor * 30f, 40f * (1f - difficulty) + 80f * difficulty, SkillKind.Condition);
        }
        state.Points = (short)this.Calendar.Wind;
    }

    /// <summary>
    /// Adjusts Condition and Confidence after one match. side indexes the opponent within
    /// match.Player. Wins add recovery, a confidence gain, and a title bonus in round 1. Losses
    /// cost confidence in proportion to how upsetting the defeat was, and early-round exits also
    /// cost some condition.
    /// </summary>
    internal void ApplyMatchSkillGains(Competitor player, bool won, TournamentScheduler.Match2 match, int competition, int side)
    {
        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[competition].StartRound][competition];
        TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
        CoachState.PlayerState state = this.GetZoneCell(player);
        int opponentIndex = (int)match.Player[side];
        Competitor opponent = this.GetPlayer(opponentIndex);
        float ownReputation = player.Compet[competition].Reputation;
        float opponentReputation = opponent.Compet[competition].Reputation;
        int opponentRank = (int)opponent.Compet[competition].Rank[(int)category.Tour][0].Pos;
        int ownRank = (int)player.Compet[competition].Rank[(int)category.Tour][0].Pos;
        // In doubles, own reputation blends 0.75 of the player's with BaseScale2 of the partner's,
        // while the opponent side averages the two partners. Ranks are averaged too, because +
        // binds before >>: ranks 10 and 30 give 20.
        if (competition == 1)
        {
            if (player.Partner[0] != -1)
            {
                ownReputation = ownReputation * 0.75f + this.GetPlayer((int)player.Partner[0]).Compet[competition].Reputation * TournamentScheduler.BaseScale2;
            }
            if (opponent.Partner[0] != -1)
            {
                opponentReputation = (opponentReputation + this.GetPlayer((int)opponent.Partner[0]).Compet[competition].Reputation) * 0.5f;
                opponentRank = opponentRank + (int)this.GetPlayer((int)opponent.Partner[0]).Compet[competition].Rank[(int)category.Tour][0].Pos >> 1;
            }
            if (player.Partner[0] != -1)
            {
                ownRank = ownRank + (int)this.GetPlayer((int)player.Partner[0]).Compet[competition].Rank[(int)category.Tour][0].Pos >> 1;
            }
        }
        CPlayerBnk playerData = this.GetPlayerBank(player.TourNum);
        // The bonus is 30 × difficulty (capped at 2). It loses 25% when the player's favoured
        // surface level differs from the tournament's surface speed by more than BaseScale2; a
        // FavGroundLevel of -2 means the style default is used.
        float titleBonus = this.GetMatchDifficulty(player, competition, 2f) * 30f;
        if (Mathf.Abs(((playerData.FavGroundLevel != -2f) ? playerData.FavGroundLevel : TournamentScheduler.StyleValues[(int)playerData.Style]) - this.GetSurfaceSpeed(info)) > TournamentScheduler.BaseScale2)
        {
            titleBonus *= 0.75f;
        }
        if (won)
        {
            // More than 5 days since the last win restores condition, with a ceiling from 50 to 90
            // set by the average of the opponent strength ratio and difficulty. Games is then
            // stamped.
            int restDays = (int)(this.Calendar.Wind - (int)state.Games);
            if (restDays > 5)
            {
                float ratio = Mathf.Min(1f, opponentReputation / ownReputation);
                float restFactor = Mathf.Min(1f, (float)restDays / 30f);
                ratio = (ratio + this.GetMatchDifficulty(player, competition, 1f)) * 0.5f;
                this.IncreaseSkill(player.TourNum, restFactor * 35f, 50f * (1f - ratio) + 90f * ratio, SkillKind.Condition);
            }
            state.Games = (short)this.Calendar.Wind;
            // Confidence gain is sqrt(opponent/own reputation) × 15, capped at 50; an opponent
            // with 4 times the reputation gives 30. It is doubled for junior-tour players before
            // their last junior year.
            float gain = Mathf.Pow(opponentReputation / ownReputation, 0.5f);
            gain = Mathf.Min(50f, gain * 15f);
            if (category.Tour == TourLevel.Junior && !playerData.IsLastJuniorYear)
            {
                gain *= 2f;
            }
            this.IncreaseSkill(player.TourNum, gain * 0.1f, 100f, SkillKind.Condition);
            // Round 1 adds the title bonus to condition and doubles the confidence gain, which is
            // applied after the 10% condition share.
            if ((int)fixture.Round == 1)
            {
                this.IncreaseSkill(player.TourNum, titleBonus, 100f, SkillKind.Condition);
                gain *= 2f;
            }
            this.IncreaseSkill(player.TourNum, gain, 100f, SkillKind.Confidence);
            return;
        }
        // The loss is the own/opponent reputation ratio, counted only when the own rank is below 5
        // × (opponent rank + 5). An opponent ranked 5 sets that threshold at 50. The ratio is then
        // limited by (opponent+5)/(own+5) and raised to 0.75 × BaseScale.
        float loss = ownReputation / opponentReputation;
        if (ownRank < (opponentRank + 5) * 5)
        {
            loss = Mathf.Min(loss, (opponentRank + 5f) / (ownRank + 5f));
            loss = Mathf.Pow(loss, 0.75f) * TournamentScheduler.BaseScale;
        }
        else
        {
            loss = 0f;
        }
        float cappedLoss = Mathf.Min(25f, loss);
        // Losing in round 1 or 2 with a real title bonus still adds condition: bonus/4 in round 1
        // and bonus/8 in round 2. It also multiplies the confidence loss by 2 or 4 before the cap
        // of 25. Otherwise condition drops by a tenth of the capped loss.
        if ((int)fixture.Round <= 2 && titleBonus >= 1f)
        {
            this.IncreaseSkill(player.TourNum, titleBonus / (2 << (int)fixture.Round), 100f, SkillKind.Condition);
            cappedLoss = Mathf.Min(25f, loss * (float)(1 << (int)fixture.Round));
        }
        else
        {
            this.DecreaseSkill(player.TourNum, cappedLoss * 0.1f, 0f, SkillKind.Condition);
        }
        this.DecreaseSkill(player.TourNum, cappedLoss, 0f, SkillKind.Confidence);
    }

    /// <summary>
    /// Adds condition per coaching day toward a ceiling of 60. The factor is 0.5 at the coach
    /// center and 1 for a compatriot or human-controlled coach. Otherwise it is half the coach's
    /// reputation over the player's, capped at 2; a coach of 80 and a player of 50 give 0.8.
    /// </summary>
    internal void ApplyCoachBonus(Competitor player, CPlayerBnk coach, int days)
    {
        CPlayerBnk playerData = this.GetPlayerBank(player.TourNum);
        float factor = 0f;
        if (player.InCoachCenter)
        {
            factor = 0.5f;
        }
        else if (playerData.Country == coach.Country)
        {
            factor = 1f;
        }
        else if (this.GetPlayer(coach.TourNum).Human)
        {
            factor = 1f;
        }
        else
        {
            float ownReputation = this.GetCompetitionReputation(player);
            float coachReputation = this.GetCompetitionReputation(this.GetPlayer(coach.TourNum));
            factor = Mathf.Min(2f, coachReputation * 0.5f / ownReputation);
        }
        if (factor > 0f)
        {
            this.IncreaseSkill(player.TourNum, factor * (float)days * 1f, 60f, SkillKind.Condition);
        }
    }

    /// <summary>
    /// Only plane classes 1 and 4 have an effect: class 1 drains one point per hour toward 40, and
    /// class 4 adds half a point per hour toward 60.
    /// </summary>
    internal void ApplyPlaneEffect(Competitor player, float hours)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        if ((int)state.PlaneClass == 1)
        {
            this.DecreaseSkill(player.TourNum, hours * 1f, 40f, SkillKind.Condition);
            return;
        }
        if ((int)state.PlaneClass == 4)
        {
            this.IncreaseSkill(player.TourNum, hours * 0.5f, 60f, SkillKind.Condition);
        }
    }

    /// <summary>
    /// Applies the hotel's star effect, then counts team presence at the player's slot. That count
    /// covers other team players, the team's selected slot and occupied coach slots. Below 3,
    /// condition drains by the shortfall over 3, so 1 present gives 2/3. Above 3, it gains up to
    /// the full amount at 5. Exactly 3 has no effect.
    /// </summary>
    internal void ApplyHotelEffect(Competitor player)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        if (state.HotelStar == 1)
        {
            this.DecreaseSkill(player.TourNum, 2f, 30f, SkillKind.Condition);
        }
        else if (state.HotelStar == 4)
        {
            this.IncreaseSkill(player.TourNum, 1f, 70f, SkillKind.Condition);
        }
        CoachState team = this.Teams[(int)player.Reserved];
        int clients = 0;
        int i = 0;
        while (i < team.PlayerCount)
        {
            CoachState.PlayerState other = team.PlayerStates[i];
            if (other.TourNum != player.TourNum)
            {
                if (other.SlotIndex == state.SlotIndex)
                {
                    clients += 1;
                }
            }
            i++;
        }
        if (team.SelectedSlot == state.SlotIndex)
        {
            clients += 1;
        }
        int j = 0;
        while (j < TournamentScheduler.CoachDelay)
        {
            CoachState.Slot slot = team.Slots[j];
            if (slot.Num != -1)
            {
                if (slot.SlotIndex == state.SlotIndex)
                {
                    clients += 1;
                }
            }
            j++;
        }
        if (clients < 3)
        {
            float shortage = (float)(3 - clients) / 3f;
            this.DecreaseSkill(player.TourNum, shortage * 1f, 20f, SkillKind.Condition);
        }
        else if (clients > 3)
        {
            float surplus = Mathf.Min(1f, (float)(clients - 3) / 2f);
            this.IncreaseSkill(player.TourNum, surplus * 1f, 80f, SkillKind.Condition);
        }
    }

    /// <summary>
    /// ProcessSeasonEnd casts the result to int and uses it as the number of StatFlags entries to
    /// sum for the tour.
    /// </summary>
    internal TournamentScheduler.TypeRankKind ClassifyCategory(TourLevel tour)
    {
        if (tour != TourLevel.Main)
        {
            return TournamentScheduler.TypeRankKind.Futures;
        }
        return TournamentScheduler.TypeRankKind.Tour2;
    }

    /// <summary>
    /// Only index 0 of the third dimension is cleared, which restarts the running count while
    /// keeping the best and the total.
    /// </summary>
    internal void ClearAchievementStat(Competitor player, AchievementStat stat, TourLevel tour, int competition)
    {
        this.GetZoneCell(player).RoundStats[(int)tour, competition, 0, (int)stat] = 0;
    }

    /// <summary>
    /// Index 2 counts every occurrence, index 0 is the running count since the last clear, and
    /// index 1 keeps the highest running count reached.
    /// </summary>
    internal void IncrementAchievementStat(Competitor player, AchievementStat stat, TourLevel tour, int competition)
    {
        CoachState.PlayerState state = this.GetZoneCell(player);
        state.RoundStats[(int)tour, competition, 2, (int)stat] = (short)((int)state.RoundStats[(int)tour, competition, 2, (int)stat] + 1);
        state.RoundStats[(int)tour, competition, 0, (int)stat] = (short)((int)state.RoundStats[(int)tour, competition, 0, (int)stat] + 1);
        state.RoundStats[(int)tour, competition, 1, (int)stat] = (short)Mathf.Max((int)state.RoundStats[(int)tour, competition, 0, (int)stat], (int)state.RoundStats[(int)tour, competition, 1, (int)stat]);
    }

    /// <summary>
    /// Updates achievement counters and saved records after one match. Qualifying matches count
    /// only in tie events. A win increments the relevant counters, while a loss clears the running
    /// counts so streaks end. Main-tour categories ranked 7 or above only record a first title and
    /// stop.
    /// </summary>
    internal void ProcessMatchResult(Competitor player, bool won, TournamentScheduler.Match2 match, int competition, int side)
    {
        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[competition].StartRound][competition];
        TournamentScheduler.TournamentInfo info = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)info.Category];
        CoachState.PlayerState state = this.GetZoneCell(player);
        int opponentIndex = (int)match.Player[side];
        Competitor opponent = this.GetPlayer(opponentIndex);
        int opponentRank = (int)opponent.Compet[competition].Rank[(int)category.Tour][0].Pos;
        if (fixture.Qualif)
        {
            if (category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
            {
                return;
            }
        }
        if (competition == 1 && opponent.Partner[0] != -1)
        {
            opponentRank = opponentRank + (int)this.GetPlayer((int)opponent.Partner[0]).Compet[competition].Rank[(int)category.Tour][0].Pos >> 1;
        }
        // Records a best win when the opponent's rank, averaged with the partner's in doubles,
        // beats the stored value.
        if (won && opponentRank < (int)state.SetStats[(int)category.Tour, competition, 1, 4])
        {
            this.SaveTournamentRecord(player, category.Tour, competition, MatchEventKind.BestWin, opponentRank, (int)fixture.BnkNum, (int)fixture.Round, opponentIndex, (int)opponent.Partner[0]);
        }
        if (category.Tour == TourLevel.Main && (sbyte)category.TypeRank >= 7)
        {
            if (won && (int)fixture.Round == 1 && (int)state.SetStats[(int)category.Tour, competition, 2, 0] == 0)
            {
                this.SaveTournamentRecord(player, category.Tour, competition, MatchEventKind.FirstMinorTitle, (int)fixture.BnkNum, (int)fixture.BnkNum, (int)fixture.Round, opponentIndex, (int)opponent.Partner[0]);
            }
            return;
        }
        int surface;
        // Indoor events count as surface 4, and outdoor ones look up CourtTypes by ground clamped
        // to 0–519. The surface offsets the per-surface win stat by 7 and the per-surface title
        // stat by 12.
        if (!info.Indoor)
        {
            surface = (int)this.CourtTypes[Mathf.Clamp((int)info.Ground, 0, 519)];
        }
        else
        {
            surface = 4;
        }
        if (won)
        {
            this.IncrementAchievementStat(player, AchievementStat.MatchWins, category.Tour, competition);
            this.IncrementAchievementStat(player, (AchievementStat)(7 + surface), category.Tour, competition);
            if (opponentRank < 10)
            {
                this.IncrementAchievementStat(player, AchievementStat.TopTenWins, category.Tour, competition);
            }
            if (category.TypeRank == TournamentScheduler.TypeRankKind.Major)
            {
                this.IncrementAchievementStat(player, AchievementStat.MajorWins, category.Tour, competition);
            }
            else if (category.TypeRank == TournamentScheduler.TypeRankKind.National || category.TypeRank == TournamentScheduler.TypeRankKind.Regional)
            {
                this.IncrementAchievementStat(player, AchievementStat.NationalWins, category.Tour, competition);
            }
            // Tie events count wins but never titles or finals. Round 1 is a title, and round 2
            // counts toward the Finals stat.
            if (category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
            {
                if ((int)fixture.Round == 1)
                {
                    this.IncrementAchievementStat(player, AchievementStat.Titles, category.Tour, competition);
                    this.IncrementAchievementStat(player, (AchievementStat)(12 + surface), category.Tour, competition);
                    if ((int)state.SetStats[(int)category.Tour, competition, 3, 0] == 0)
                    {
                        this.SaveTournamentRecord(player, category.Tour, competition, MatchEventKind.FirstTitle, (int)fixture.BnkNum, (int)fixture.BnkNum, (int)fixture.Round, opponentIndex, (int)opponent.Partner[0]);
                    }
                    if (category.TypeRank == TournamentScheduler.TypeRankKind.Major)
                    {
                        this.IncrementAchievementStat(player, AchievementStat.MajorTitles, category.Tour, competition);
                        if (category.Tour == TourLevel.Main)
                        {
                            // DavisRound 1 to 4 sets one bit of a 4-bit mask in the persistent
                            // stat; round 3 sets 1 << 2 = 4. The & 15 keeps the mask to those
                            // bits.
                            if ((int)info.DavisRound >= 1 && (int)info.DavisRound <= 4)
                            {
                                int wonMajors = AchievementTracker.GetStat(EAchievementStat.Stat_AustraliaFinals);
                                wonMajors |= 1 << (int)(info.DavisRound - 1);
                                AchievementTracker.SetStat(EAchievementStat.Stat_AustraliaFinals, wonMajors & 15, true);
                            }
                            // Major titles on the main tour extend this competition's streak. At 4
                            // or more, DavisRound 4 unlocks one achievement, and otherwise every
                            // multiple of 4 unlocks another; both open a message and return.
                            state.WinStreaks[competition]++;
                            int streak = (int)state.WinStreaks[competition];
                            if (streak >= 4)
                            {
                                if ((int)info.DavisRound == 4)
                                {
                                    AchievementTracker.Unlock(EAchievement.Achievement_Congo);
                                    this.OpenMenu(TournamentScheduler.MessageKind.Skill28, -1, competition, player.TourNum, 8f, 0f, false);
                                    return;
                                }
                                if (streak % 4 == 0)
                                {
                                    AchievementTracker.Unlock(EAchievement.Achievement_France);
                                    this.OpenMenu(TournamentScheduler.MessageKind.Skill28, -1, competition, player.TourNum, 7f, 0f, false);
                                    return;
                                }
                            }
                        }
                    }
                    else if (category.TypeRank == TournamentScheduler.TypeRankKind.National || category.TypeRank == TournamentScheduler.TypeRankKind.Regional)
                    {
                        this.IncrementAchievementStat(player, AchievementStat.NationalTitles, category.Tour, competition);
                        return;
                    }
                }
                else if ((int)fixture.Round == 2)
                {
                    this.IncrementAchievementStat(player, AchievementStat.Finals, category.Tour, competition);
                    return;
                }
            }
        }
        else
        {
            // Titles and finals counts survive a loss in tie events, and in Regional events when
            // twice the fixture's match count reaches the competition's draw size.
            bool resetTitles = true;
            if (category.TypeRank == TournamentScheduler.TypeRankKind.Regional)
            {
                if ((int)fixture.NbMatch * 2 >= (int)info.Draw[competition])
                {
                    resetTitles = false;
                }
            }
            else if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
            {
                resetTitles = false;
            }
            this.ClearAchievementStat(player, AchievementStat.MatchWins, category.Tour, competition);
            this.ClearAchievementStat(player, (AchievementStat)(7 + surface), category.Tour, competition);
            if (opponentRank < 10)
            {
                this.ClearAchievementStat(player, AchievementStat.TopTenWins, category.Tour, competition);
            }
            if (category.TypeRank == TournamentScheduler.TypeRankKind.Major)
            {
                this.ClearAchievementStat(player, AchievementStat.MajorWins, category.Tour, competition);
                this.ClearAchievementStat(player, AchievementStat.MajorTitles, category.Tour, competition);
                if (category.Tour == TourLevel.Main)
                {
                    // Any main-tour Major loss resets the title streak counted above.
                    state.WinStreaks[competition] = 0;
                }
            }
            else if (category.TypeRank == TournamentScheduler.TypeRankKind.National || category.TypeRank == TournamentScheduler.TypeRankKind.Regional)
            {
                this.ClearAchievementStat(player, AchievementStat.NationalWins, category.Tour, competition);
                if (resetTitles)
                {
                    this.ClearAchievementStat(player, AchievementStat.NationalTitles, category.Tour, competition);
                }
            }
            if (resetTitles)
            {
                this.ClearAchievementStat(player, AchievementStat.Titles, category.Tour, competition);
                this.ClearAchievementStat(player, (AchievementStat)(12 + surface), category.Tour, competition);
                if ((int)fixture.Round >= 2)
                {
                    this.ClearAchievementStat(player, AchievementStat.Finals, category.Tour, competition);
                }
            }
        }
    }

    /// <summary>
    /// Weekly season bookkeeping. In week 52 it stores the team's Fatigue and StartCash in the
    /// Scores row for Calendar.StartOffset. For each competition and tour it updates the
    /// weeks-at-number-one run and records a new best ranking. In week 51 it writes yearly history:
    /// ranks, summed gains, cash and the summed category flags for each tour.
    /// </summary>
    internal void ProcessSeasonEnd(int playerIndex)
    {
        Competitor competitor = this.GetPlayer(playerIndex);
        CoachState.PlayerState state = this.GetZoneCell(competitor);
        CPlayerBnk playerData = this.GetPlayerBank(playerIndex);
        if ((int)this.Calendar.Week == 52)
        {
            CoachState team = this.Teams[(int)competitor.Reserved];
            team.Scores[(int)this.Calendar.StartOffset][0] = (int)team.Fatigue;
            team.Scores[(int)this.Calendar.StartOffset][1] = team.StartCash;
        }
        int competition = 0;
        while (competition < 2)
        {
            TournamentScheduler.Competition compet = competitor.Compet[competition];
            int i = 0;
            while (i < 2)
            {
                TourLevel tour = (TourLevel)i;
                // The WeeksAtNumberOne test reads tour 0's current position for both tour values.
                if (compet.Rank[0][0].Pos == 0)
                {
                    this.IncrementAchievementStat(competitor, AchievementStat.WeeksAtNumberOne, tour, competition);
                }
                else
                {
                    this.ClearAchievementStat(competitor, AchievementStat.WeeksAtNumberOne, tour, competition);
                }
                // A rank position below the stored best saves a BestRanking record, along with the
                // seed and lost round from the first Gear entry for this competition.
                if (compet.Rank[i][0].Pos < state.SetStats[i, competition, 0, 4])
                {
                    MatchState lastMatch = playerData.Gear[competition][0];
                    this.SaveTournamentRecord(competitor, tour, competition, MatchEventKind.BestRanking, compet.Rank[i][0].Pos, (int)lastMatch.Seed, (int)lastMatch.LostRound, -1, -1);
                }
                i++;
            }
            if ((int)this.Calendar.Week == 51)
            {
                // The history layout is: [0] and [4] the tour 0 and tour 1 ranks, [1] the gain
                // summed over both tours, [2] cash, and [3] and [5] each tour's flag total. Entry
                // [1] is zeroed before the sum.
                int[] history = state.RankHistory[(int)this.Calendar.StartOffset][competition];
                history[2] = state.Cash;
                history[1] = 0;
                for (int j = 0; j < 2; j++)
                {
                    if (compet.Rank[0][1].Pos == 0)
                    {
                        this.IncrementAchievementStat(competitor, AchievementStat.YearEndNumberOne, (TourLevel)j, competition);
                    }
                    else
                    {
                        this.ClearAchievementStat(competitor, AchievementStat.YearEndNumberOne, (TourLevel)j, competition);
                    }
                    TournamentScheduler.CompetRound round = compet.Stats[j][1];
                    history[(j == 0) ? 0 : 4] = (int)compet.Rank[j][0].Pos;
                    history[1] += round.Gain;
                    // The flag sum covers as many StatFlags entries as the numeric value of
                    // ClassifyCategory for the tour.
                    int typeCount = (int)this.ClassifyCategory((TourLevel)j);
                    int total = 0;
                    for (int k = 0; k < typeCount; k++)
                    {
                        total += (int)round.StatFlags[k];
                    }
                    history[(j == 0) ? 3 : 5] = total;
                }
            }
            competition++;
        }
    }
}
