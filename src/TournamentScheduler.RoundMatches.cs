internal partial class TournamentScheduler
{
    /// <summary>
    /// Plays or simulates the matches scheduled today for the fixture at Brackets2[a][b]. It then
    /// advances winners, records statistics and eliminations, and closes the round once every match
    /// in it has a winner. When b is 1 each entrant has a Partner[0], and the participant loops run
    /// over 2 + b * 2 = 4 seats. When c is true nothing is played; the call only reports whether a
    /// pending match involves a human seat. Returns None, Mild (stopped for a human match), Hot
    /// (EliminatePlayer reported true) or Cool (handed off to a real-time match).
    /// </summary>
    internal TournamentScheduler.DayResult PlayRound(int a, int b, bool c)
    {
        TournamentScheduler.DayResult outcome = TournamentScheduler.DayResult.None;
        int i;
        int j;
        int k;
        int ground;
        int nbSets;
        // winnerHuman and loserHuman hold the human-seat player on each side of a shown result.
        // They decide the DrawAfterMatch menu at the end and stay -1 when no such match was
        // handled.
        int winnerHuman = -1;
        int loserHuman = -1;
        // players is the shared static PlayerSlots array, reused for every match. Its two entries
        // hold the participant indexes for side 0 and side 1 after slot resolution and any display
        // swap.
        int[] players = TournamentScheduler.PlayerSlots;
        TournamentScheduler.Fixture fixture = this.Brackets2[a][b];
        // An unassigned bank (-1) or Round 0 leaves nothing to play, so the call returns at once
        // without touching any state.
        if (fixture.BnkNum == -1 || fixture.Round == 0)
        {
            return TournamentScheduler.DayResult.None;
        }
        TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)tournament.Category];
        TournamentScheduler.Bracket2 bracket = this.Brackets[(!fixture.Qualif) ? 0 : 1];
        int firstMatch;
        int lastMatch;
        // GetMatchSlots narrows the round to the matches scheduled for the current weekday, and
        // the play loop covers [firstMatch, lastMatch). The completion check at the end looks at
        // all NbMatch matches instead, so a round spread over several days closes only after its
        // last day.
        this.GetMatchSlots(a, b, out firstMatch, out lastMatch, this.Calendar.DayOfWeek);
        // CurrentPhase starts at Good and may be raised to Fair or Bad below. Any value other than
        // Good turns on the injury forfeit pass and the withdrawal pass for human participants,
        // and also changes how ResolvePlayerSlot treats Retired flags.
        this.CurrentPhase = TournamentScheduler.Outlook.Good;
        string setKey;
        int roundStart;
        int nextRoundStart;
        // Qualifying matches outside Tie categories use a fixed key, two sets and zero stress.
        // Every other match derives its set count, key and stress from the category and the
        // current round.
        if (fixture.Qualif && category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
        {
            setKey = "NbSet_qn";
            nbSets = 2;
            this.StressLevel = 0f;
        }
        else
        {
            setKey = "NbSet_";

            // Round counts down toward 1, so Round <= 1 is the final and uses NbSetFinal; every
            // earlier round uses NbSetRound.
            nbSets = ((fixture.Round <= 1) ? category.NbSetFinal : category.NbSetRound);

            // When b is 1 the set count is capped by the double-set limit of the same stage.
            // Example: NbSetFinal 5 with NbDoubleSetFinal 3 gives 3 sets in a b == 1 final.
            if (b == 1)
            {
                int maxDoubleSets = ((fixture.Round <= 1) ? category.NbDoubleSetFinal : category.NbDoubleSet);
                if (nbSets > maxDoubleSets)
                {
                    nbSets = maxDoubleSets;
                }
            }

            // The key gains one character computed as SetType plus AsciiZero, then a trailing "f"
            // for a final or "n" for any other round.
            setKey += string.Format("{0}", (char)(category.SetType + TournamentScheduler.AsciiZero));

            bool isFinal = false;
            // In Tie categories the phase is always Bad, and the final is judged by the shared
            // bracket's Round rather than by the fixture's own Round.
            if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
            {
                this.CurrentPhase = TournamentScheduler.Outlook.Bad;
                if (bracket.Round <= 1)
                {
                    setKey += "f";
                    isFinal = true;
                }
            }
            else if (fixture.Round <= 1)
            {
                this.CurrentPhase = TournamentScheduler.Outlook.Fair;
                setKey += "f";
                isFinal = true;
            }
            else if (fixture.Round <= 2)
            {
                this.CurrentPhase = TournamentScheduler.Outlook.Fair;
            }
            if (!isFinal)
            {
                setKey += "n";
            }

            // k is the round number used for stress: the fixture round normally, the bracket round
            // in Tie categories.
            k = ((category.LevelInfo != TournamentScheduler.CategoryKind.Tie) ? fixture.Round : bracket.Round);
            // Stress starts at StressFinal and drops by a step that doubles for each round above
            // 2. Example: StressFinal 100, StressDelta 5 and k = 4 give 100 - 5 - 10 = 85; with b
            // == 1 the extra 15 makes it 70. For k <= 2 only the b == 1 reduction applies.
            this.StressLevel = category.StressFinal;
            j = category.StressDelta;
            if (b == 1)
            {
                this.StressLevel -= 15f;
            }
            i = 2;
            while (i < k)
            {
                this.StressLevel -= (float)j;
                j += j;
                i++;
            }
        }

        // Written to the config under "WT_Intern"/"RealNbSet" before any match starts, after the b
        // == 1 cap has been applied.
        ConfigStore.Config.SetNumber("WT_Intern", "RealNbSet", nbSets);

        // Walkover categories force Bad, whatever phase the round logic above chose.
        if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover)
        {
            this.CurrentPhase = TournamentScheduler.Outlook.Bad;
        }
        ground = tournament.Ground;
        // With Round counting down, NbRound - Round selects the start index of the current round
        // in fixture.Match. The following entry of Rounds is where this round's winners are
        // placed. Example: NbRound 4 and Round 4 read Rounds[0] as the start and Rounds[1] as the
        // next round.
        roundStart = fixture.Rounds[fixture.NbRound - fixture.Round];
        nextRoundStart = fixture.Rounds[fixture.NbRound - (fixture.Round - 1)];
        TournamentScheduler.Match2 teamMatch = null;
        // Query mode scans today's pending matches whose two entrants are both real (neither is
        // -2). It returns Mild as soon as it finds a human seat, or in the b == 1 case a human
        // partner, and changes no state.
        if (c)
        {
            i = firstMatch;

            while (i < lastMatch)
            {
                TournamentScheduler.Match2 pending = fixture.Match[roundStart + i];
                if (pending.Winner == -1)
                {
                    Competitor first = this.GetPlayer(pending.Player[0]);
                    Competitor second = this.GetPlayer(pending.Player[1]);
                    if (pending.Player[0] != -2 && pending.Player[1] != -2)
                    {
                        if (this.IsHumanSeat(pending.Player[0]) || this.IsHumanSeat(pending.Player[1]) || (b == 1 && (this.IsHumanSeat(first.Partner[0]) || this.IsHumanSeat(second.Partner[0]))))
                        {
                            return TournamentScheduler.DayResult.Mild;
                        }
                    }
                }
                i++;
            }

            return TournamentScheduler.DayResult.None;
        }

        // Court factors for the tournament ground are loaded once here. Tie categories reload them
        // for each match with the home team's ground.
        this.LoadCourtFactor(ground, TournamentScheduler.SurfaceFactors, tournament.SurfaceSpeed);

        bool viewCpuMatches = ConfigStore.Config.GetBool("CpuMatch", "View", false);
        // When alreadyPlayed is true, shown matches take their SetsWon and PointsScored from
        // ExportMatchResult instead of being started. Slot resolution and the forfeit passes are
        // also skipped, and entrants are used as stored.
        bool alreadyPlayed = ConfigStore.Config.GetBool("Intern", "Played", false);
        for (i = firstMatch; i < lastMatch; i++)
        {
            TournamentScheduler.Match2 match = fixture.Match[roundStart + i];
            // A match that already has a winner was finished on an earlier pass and is skipped.
            if (match.Winner == -1)
            {
                // Score[4][2] must be read before the Fill below resets the whole score to -1;
                // read afterwards it would always be -1. A non-negative value marks a match that
                // was flagged on an earlier pass, either when it was deferred for a human or when
                // it was started.
                bool watch = match.Score[4][2] != -1;
                bool autosave = false;
                match.Retired = false;
                match.IsBye = false;
                // Phase is set to Round - 1, so a final records Phase 0.
                fixture.Phase = (sbyte)(fixture.Round - 1);
                ArrayUtil.Fill<sbyte>(match.Score, -1);
                // Packs the identity of the current match into one int: a in the low byte, b at
                // bit 8, the qualifying flag at bit 9, the match index at bit 10 and the bank at
                // bit 20. Example: a = 3, b = 1, main draw, match index 5 and bank 2 give 3 + 256
                // + 5120 + 2097152 = 2102531. A normal return resets it to -1.
                this.CurrentEventKey = a + (b << 8) + ((fixture.Qualif ? 1 : 0) << 9) + (roundStart + i << 10) + (fixture.BnkNum << 20);

                if (!alreadyPlayed)
                {
                    // Before slots are resolved, each human participant with a severe injury and
                    // no forfeit yet gets the Skill20 menu. It is then marked Withdrawn, or
                    // TrainInjured when "TrainWhenInjured" is set. k < 2 picks the two entrants; k
                    // >= 2 picks the partner of entrant k - 2.
                    if (CurrentPhase != TournamentScheduler.Outlook.Good)
                    {
                        k = 0;
                        while (k < 2 + b * 2)
                        {
                            if (match.Player[k & 1] >= 0)
                            {
                                int injuredId = ((k < 2) ? match.Player[k] : GetPlayer(match.Player[k - 2]).Partner[0]);
                                if (injuredId >= 0)
                                {
                                    Competitor injured = GetPlayer(injuredId);
                                    if (injured.Human)
                                    {
                                        CoachState.PlayerState coach = GetZoneCell(injured);
                                        if (coach.IsInjured() && coach.InjuryGravity == global::InjuryLevel.Severe && coach.Forfeit == ForfeitKind.None)
                                        {
                                            this.OpenMenu(TournamentScheduler.MessageKind.Skill20, -1, -1, injuredId, 1f, 1f, false);

                                            coach.Forfeit = ((!ConfigStore.Config.GetBool("WT_Intern", "TrainWhenInjured", false)) ? ForfeitKind.Withdrawn : ForfeitKind.TrainInjured);
                                        }
                                    }
                                }
                            }
                            k++;
                        }
                    }

                    // Each entrant goes through ResolvePlayerSlot, which may register the player
                    // for this bracket or return -2 or -7 instead. The slot index passed is match
                    // index * 2 + side.
                    j = 0;
                    while (j < 2)
                    {
                        players[j] = ResolvePlayerSlot(match.Player[j], a, b, (roundStart + i) * 2 + j);
                        j++;
                    }
                    // When both sides return -7, a random side gets -2 and the other keeps its
                    // stored entrant, so the match resolves as a one-sided result flagged as a
                    // bye.
                    if (players[0] == -7 && players[1] == -7)
                    {
                        j = RandomIntBelow(2);
                        players[j] = -2;
                        players[j ^ 1] = match.Player[j ^ 1];
                        match.IsBye = true;
                    }
                    else if (players[0] == -7 || players[1] == -7)
                    {
                        // When one side returns -7: if the other side resolved to a negative
                        // value, the -7 side keeps its stored entrant. Otherwise the -7 side gets
                        // -2 and the match is flagged as a bye. match.Player is left unchanged in
                        // this case and in the both--7 case.
                        j = ((players[0] != -7) ? 1 : 0);
                        if (players[j ^ 1] < 0)
                        {
                            players[j] = match.Player[j];
                        }
                        else
                        {
                            players[j] = -2;
                            match.IsBye = true;
                        }
                    }
                    else
                    {
                        // Only when no side returned -7 are the resolved values written back into
                        // the match, so a -2 from a conflict becomes part of the stored match.
                        j = 0;
                        while (j < 2)
                        {
                            match.Player[j] = (short)players[j];
                            j++;
                        }
                    }
                    // With a phase other than Good, every human participant still listed after
                    // resolution is marked Withdrawn.
                    if (CurrentPhase != TournamentScheduler.Outlook.Good)
                    {
                        k = 0;
                        while (k < 2 + b * 2)
                        {
                            if (match.Player[k & 1] >= 0)
                            {
                                int humanId = ((k < 2) ? match.Player[k] : GetPlayer(match.Player[k - 2]).Partner[0]);
                                if (humanId >= 0)
                                {
                                    Competitor human = GetPlayer(humanId);
                                    if (human.Human)
                                    {
                                        GetZoneCell(human).Forfeit = ForfeitKind.Withdrawn;
                                    }
                                }
                            }
                            k++;
                        }
                    }
                }
                else
                {
                    // With alreadyPlayed set, entrants are taken as stored, without resolution.
                    j = 0;
                    while (j < 2)
                    {
                        players[j] = match.Player[j];
                        j++;
                    }
                }

                // side0 and side1 track which original side sits in players[0] and players[1].
                // They are swapped together with the players, so SetsWon is always written at the
                // original side's index.
                int side0 = 0;
                int side1 = 1;
                CAssert.Check(players[0] != -1, "");
                CAssert.Check(players[1] != -1, "");

                // Display swap. When side 1 holds a human seat, the human on side 1 (j) is
                // compared with the chosen player on side 0 (k). Where both partners are human,
                // the one with lower Morale is chosen, ties going to the partner. Sides swap if k
                // is not human or has more Morale than j, unless "ScoreBoardDrawOrder" is set. The
                // swap is undone after the match.
                bool swapped = false;
                if (players[0] != -2 && players[1] != -2)
                {
                    if (this.IsHumanSeat(players[1]) || (b == 1 && this.IsHumanSeat(this.GetPlayer(players[1]).Partner[0])))
                    {
                        if (b == 1 && this.IsHumanSeat(players[1]) && this.IsHumanSeat(this.GetPlayer(players[1]).Partner[0]))
                        {
                            j = ((this.GetPlayer(players[1]).Morale >= this.GetPlayer(this.GetPlayer(players[1]).Partner[0]).Morale) ? this.GetPlayer(players[1]).Partner[0] : players[1]);
                        }
                        else
                        {
                            j = ((!this.IsHumanSeat(players[1])) ? this.GetPlayer(players[1]).Partner[0] : players[1]);
                        }
                        if (b == 1 && this.IsHumanSeat(this.GetPlayer(players[0]).Partner[0]))
                        {
                            if (this.IsHumanSeat(players[0]))
                            {
                                k = ((this.GetPlayer(players[0]).Morale >= this.GetPlayer(this.GetPlayer(players[0]).Partner[0]).Morale) ? this.GetPlayer(players[0]).Partner[0] : players[0]);
                            }
                            else
                            {
                                k = this.GetPlayer(players[0]).Partner[0];
                            }
                        }
                        else
                        {
                            k = players[0];
                        }
                        if (!this.IsHumanSeat(k) || this.GetPlayer(k).Morale > this.GetPlayer(j).Morale)
                        {
                            if (!ConfigStore.Config.GetBool("WorldTour", "ScoreBoardDrawOrder", false))
                            {
                                ConfigStore.Swap<int>(ref players[0], ref players[1]);
                                ConfigStore.Swap<int>(ref side0, ref side1);
                                swapped = true;
                            }
                        }
                    }
                }

                // A third-place match exists only in Retired3 main draws: match 1 of round 1,
                // which the semifinal losers fill.
                bool thirdPlace = category.LevelInfo == TournamentScheduler.CategoryKind.Retired3 && !fixture.Qualif && fixture.Round == 1 && i == 1;
                Competitor player0 = this.GetPlayer(players[0]);
                Competitor player1 = this.GetPlayer(players[1]);
                // DrawType Men marks a match with a human seat on either side. Women marks a CPU
                // match being watched: CPU match viewing is on, and either the stored watch mark
                // is set or AutoWatchIndexes for this tour lists a participant. Unspecified
                // matches are simulated without display.
                if (players[0] != -2 && players[1] != -2 && (this.IsHumanSeat(players[0]) || this.IsHumanSeat(players[1]) || (b == 1 && (this.IsHumanSeat(player0.Partner[0]) || this.IsHumanSeat(player1.Partner[0])))))
                {
                    this.DrawType = TournamentScheduler.BonusKind.Men;
                }
                else
                {
                    this.DrawType = TournamentScheduler.BonusKind.Unspecified;
                }

                if (this.DrawType == TournamentScheduler.BonusKind.Unspecified && viewCpuMatches && players[0] != -2 && players[1] != -2)
                {
                    if (!watch && (this.AutoWatchIndexes[this.TourIndex] != null))
                    {
                        int watchCount = this.AutoWatchIndexes[this.TourIndex].Length;
                        j = 0;
                        while (j < watchCount)
                        {
                            int watched = this.AutoWatchIndexes[this.TourIndex][j];
                            if (watched == players[0] || watched == players[1] || (b == 1 && (watched == player0.Partner[0] || watched == player1.Partner[0])))
                            {
                                watch = true;
                                break;
                            }
                            j++;
                        }
                    }
                    if (watch)
                    {
                        this.DrawType = TournamentScheduler.BonusKind.Women;
                    }
                }

                // Tie categories map this match to a team match through Points4[b][i]. The ground
                // of the team in teamMatch.Player[0] replaces the tournament ground, falling back
                // to 0 after an assertion when it is negative.
                if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
                {
                    j = bracket.Points4[b][i];
                    teamMatch = bracket.Match[j];
                    j = teamMatch.Player[0];
                    ground = bracket.Team[j].Ground;
                    if (ground < 0)
                    {
                        CAssert.Check(false, "");
                        ground = 0;
                    }
                    tournament.Ground = (short)ground;
                    this.LoadCourtFactor(ground, TournamentScheduler.SurfaceFactors, 2f);
                }

                // SetsWon and PointsScored are shared static buffers. They are cleared for each
                // match and then filled by exporting, playing or simulating.
                ArrayUtil.Clear<int>(TournamentScheduler.SetsWon);
                ArrayUtil.Clear<int>(TournamentScheduler.PointsScored);
                // A missing entrant, or in the b == 1 case an entrant without a partner, loses
                // without play. The other original side is credited with all nbSets sets and no
                // points.
                if (players[0] < 0 || (b == 1 && this.GetPlayer(players[0]).Partner[0] == -1))
                {
                    CAssert.Check(players[0] == -2, "");
                    players[0] = -2;

                    TournamentScheduler.SetsWon[side1] = nbSets;
                }
                else if (players[1] < 0 || (b == 1 && this.GetPlayer(players[1]).Partner[0] == -1))
                {
                    CAssert.Check(players[1] == -2, "");
                    players[1] = -2;

                    TournamentScheduler.SetsWon[side0] = nbSets;
                }
                else
                {
                    // A shown match on a day where ActiveSchedule.HumanPlayed is set stops the
                    // whole loop with Mild. A watched match keeps its watch mark for the next
                    // call, and the Mild outcome also stops the round from being closed below.
                    if (this.DrawType != TournamentScheduler.BonusKind.Unspecified && this.ActiveSchedule.HumanPlayed)
                    {
                        if (watch)
                        {
                            match.Score[4][2] = 0;
                        }

                        outcome = TournamentScheduler.DayResult.Mild;
                        break;
                    }

                    // Fatigue state is computed once for the first entrant and copied to every
                    // other participant, so all seats start with the same Fatigue and Energy.
                    this.SetFatigueState(player0, TournamentScheduler.SurfaceFactors[42]);
                    k = 1;
                    while (k < 2 + b * 2)
                    {
                        j = ((k < 2) ? players[k] : this.GetPlayer(players[k - 2]).Partner[0]);
                        Competitor teammate = this.GetPlayer(j);
                        teammate.Fatigue = player0.Fatigue;
                        teammate.Energy = player0.Energy;
                        k++;
                    }

                    // Prepares each participant. For CPU seats, or for every seat when
                    // CGame.TeEnabled is set, the skill at index Fatigue is raised to at least a
                    // random value in [47.5, 52.5). A participant with Confidence 0 is set up
                    // once: a human seat with training hours runs ApplyTrainingAction, or a human
                    // coach injury is recovered and cleared. Confidence then becomes 2.
                    k = 0;
                    while (k < 2 + b * 2)
                    {
                        j = ((k < 2) ? players[k] : this.GetPlayer(players[k - 2]).Partner[0]);
                        CAssert.Check(j >= 0, "");
                        if (j >= 0)
                        {
                            CPlayerBnk bank = this.GetPlayerBank(j);
                            Competitor competitor = this.GetPlayer(j);
                            if (CGame.TeEnabled || !this.IsHumanSeat(j))
                            {
                                CAssert.Check(competitor.Fatigue != -1, "");
                                int skillIndex = competitor.Fatigue;
                                bank.Skill[skillIndex] = UnityEngine.Mathf.Max(47.5f + RandomFloat() * 5f, bank.Skill[skillIndex]);
                            }
                            if (competitor.Confidence == 0f)
                            {
                                if (this.IsHumanSeat(j))
                                {
                                    if (competitor.NbTrainingHour != 0)
                                    {
                                        this.ApplyTrainingAction(j, TournamentScheduler.CourtNumber.Court7, competitor.NbTrainingHour);
                                    }
                                    else if (competitor.Human)
                                    {
                                        CoachState.PlayerState coach = this.GetZoneCell(competitor);
                                        if (coach.HasInjury)
                                        {
                                            this.RecoverPlayer(bank, true, true);
                                            coach.HasInjury = false;
                                        }
                                    }
                                }

                                competitor.NbTrainingHour = 0;
                                competitor.Confidence = 2f;

                                // A Retired participant ends preparation early, and the code below
                                // replays the same match index. On the retry that participant's
                                // Confidence is already 2, so this exit is not taken for it again.
                                if (competitor.Retired)
                                {
                                    break;
                                }
                            }
                        }

                        k++;
                    }

                    // i-- cancels the loop's i++, so the same match is processed again from the
                    // score reset onward.
                    if (k < 2 + b * 2)
                    {
                        i--;
                        continue;
                    }
                    else
                    {
                        bool exported = false;

                        // Shown matches are exported when alreadyPlayed is set and started through
                        // StartMatch otherwise. A match that is not exported, including a started
                        // match that returns here, is then resolved by SimulateMatch.
                        if (this.DrawType != TournamentScheduler.BonusKind.Unspecified)
                        {
                            if (alreadyPlayed)
                            {
                                if (ExportMatchResult(a, match, b, TournamentScheduler.SetsWon, TournamentScheduler.PointsScored, side0, side1))
                                {
                                    exported = true;
                                    // A save after the statistics update is requested only when
                                    // the "Autosave" level is 2 or more (default 3).
                                    if (ConfigStore.Config.GetInt("Game", "Autosave", 3, true) >= 2)
                                    {
                                        autosave = true;
                                    }
                                }
                            }
                            else
                            {
                                TournamentScheduler.Choice previewMode = TournamentScheduler.Choice.First;
                                if (this.DrawType == TournamentScheduler.BonusKind.Women)
                                {
                                    // Watched CPU matches take their preview mode from
                                    // "CpuMatch"/"Preview". A set "AutoStart" flag there is copied
                                    // to the internal flag before the match starts.
                                    previewMode = (TournamentScheduler.Choice)ConfigStore.Config.GetInt("CpuMatch", "Preview", 0, true);
                                    if (global::ConfigStore.Config.GetBool("CpuMatch", "AutoStart", false))
                                    {
                                        global::ConfigStore.Config.SetBool("WT_Intern", "AutoStart", true);
                                    }
                                }

                                // The watch mark is set before StartMatch, so a later pass sees
                                // this match as watched.
                                match.Score[4][2] = 0;
                                this.StartMatch(a, match, i, b, swapped, nbSets, ground, previewMode, setKey, thirdPlace);
                                // In real-time mode, or while quitting, the method returns Cool at
                                // once. Winner handling and round completion are skipped for this
                                // call.
                                if (global::ConfigStore.Config.GetBool("WT_Intern", "RealTimeMatch", false) || global::CGameTe.IsQuitting)
                                {
                                    TournamentScheduler.DayResult result = TournamentScheduler.DayResult.Cool;
                                    return result;
                                }
                            }
                        }

                        if (exported)
                        {
                            // After an export the set total is the sum of the two counters.
                            // Example: 3 and 1 give Sets 4.
                            match.Sets = (sbyte)(TournamentScheduler.SetsWon[0] + TournamentScheduler.SetsWon[1]);
                        }
                        else
                        {
                            SimulateMatch(match, b, nbSets, ground, TournamentScheduler.SurfaceFactors, TournamentScheduler.SetsWon, TournamentScheduler.PointsScored, tournament.LastSetTieBreak[b][ConfigStore.ToIndex(fixture.Qualif)], false, this.DrawType, tournament);
                        }
                        // Each participant's Confidence grows by the number of sets played in the
                        // match.
                        k = 0;
                        while (k < 2 + b * 2)
                        {
                            j = ((k < 2) ? players[k] : this.GetPlayer(players[k - 2]).Partner[0]);
                            this.GetPlayer(j).Confidence += match.Sets;
                            k++;
                        }
                    }
                }

                // player0 and player1 were read after the display swap, so they are swapped back
                // together with the players and sides. Afterwards side index 0 again means
                // match.Player[0].
                if (swapped)
                {
                    ConfigStore.Swap<int>(ref players[0], ref players[1]);
                    ConfigStore.Swap<int>(ref side0, ref side1);
                    ConfigStore.Swap<Competitor>(ref player0, ref player1);
                }

                // find winner
                int winner = ((TournamentScheduler.SetsWon[0] <= TournamentScheduler.SetsWon[1]) ? 1 : 0);
                // The winner computed above is side 1 when set counts are equal: 1-1 gives 1, 2-1
                // gives 0. For shown matches ApplyMatchResult records the result, and each side's
                // human is kept as winnerHuman or loserHuman. When both partners on a side are
                // human, the entrant itself is taken.
                if (this.DrawType != TournamentScheduler.BonusKind.Unspecified)
                {
                    this.ApplyMatchResult(a, match, b, TournamentScheduler.SetsWon, thirdPlace);
                    if (this.IsHumanSeat(players[0]) || (b == 1 && this.IsHumanSeat(player0.Partner[0])))
                    {
                        k = (this.IsHumanSeat(players[0]) ? players[0] : player0.Partner[0]);
                        if (winner == 0)
                        {
                            winnerHuman = k;
                        }
                        else
                        {
                            loserHuman = k;
                        }
                    }
                    if (this.IsHumanSeat(players[1]) || (b == 1 && this.IsHumanSeat(player1.Partner[0])))
                    {
                        k = (this.IsHumanSeat(players[1]) ? players[1] : player1.Partner[0]);
                        if (winner == 1)
                        {
                            winnerHuman = k;
                        }
                        else
                        {
                            loserHuman = k;
                        }
                    }
                }
                match.Winner = (sbyte)winner;
                bool advance = true;
                // Walkover categories in their group stage (NbMatch * 2 >= Draw[b]) keep both
                // entrants in place. They update the SetScores entry at each entrant's seed
                // instead: a win or loss count, the set difference into LoserPoints and the point
                // difference into WinnerPoints. Example: sets 2-1 and points 50-40 give side 0
                // LoserPoints -1 and WinnerPoints +10, and side 1 +1 and -10.
                if (category.LevelInfo == TournamentScheduler.CategoryKind.Walkover && fixture.NbMatch * 2 >= tournament.Draw[b])
                {
                    advance = false;
                    j = 0;
                    while (j < 2)
                    {
                        int seed = this.GetPlayer(match.Player[j]).Compet[b].Seed;
                        TournamentScheduler.DrawEntry entry = tournament.SetScores[b][seed];
                        if (j == winner)
                        {
                            entry.WinnerSets += 1;
                        }
                        else
                        {
                            entry.LoserSets += 1;
                        }
                        entry.LoserPoints += (short)(TournamentScheduler.SetsWon[j ^ 1] - TournamentScheduler.SetsWon[j]);
                        entry.WinnerPoints += (short)(TournamentScheduler.PointsScored[j] - TournamentScheduler.PointsScored[j ^ 1]);
                        j++;
                    }
                }
                else if (teamMatch != null)
                {
                    // In Tie categories the winning side's team gains one point in the team match.
                    // The assertion checks that this team shares the winner's country.
                    CAssert.Check(match.Player[winner] >= 0 && bracket.Team[(int)teamMatch.Player[winner]].Country == this.GetPlayerBank(match.Player[winner]).Country, "");
                    teamMatch.Score[0][winner]++;
                }

                // From here on, winner and loser hold player indexes instead of side indexes.
                int loser = match.Player[winner ^ 1];
                winner = match.Player[winner];
                // The winner of match i moves to slot nextRoundStart * 2 + i, which is match
                // nextRoundStart + i / 2, side i & 1. Example: match 3 feeds side 1 of match
                // nextRoundStart + 1. In Retired3 main-draw semifinals (Round 2) the loser also
                // moves two slots further, into the third-place match.
                if (advance)
                {
                    fixture.SetPlayer(nextRoundStart * 2 + i, winner);
                    if (category.LevelInfo == TournamentScheduler.CategoryKind.Retired3 && !fixture.Qualif && fixture.Round == 2)
                    {
                        fixture.SetPlayer(nextRoundStart * 2 + i + 2, loser);
                    }
                }
                // For byes the sides are rebuilt from the stored entrants, with any negative value
                // set to -2, so the statistics and elimination below are skipped.
                if (match.IsBye)
                {
                    j = 0;
                    while (j < 2)
                    {
                        players[j] = match.Player[j];
                        if (players[j] < 0)
                        {
                            players[j] = -2;
                        }
                        j++;
                    }
                }

                if (players[0] != -2 && players[1] != -2)
                {
                    // The loser is eliminated except in Tie categories, in Walkover group stages,
                    // and in Retired3 main-draw semifinals, where the loser still plays for third
                    // place. A loss in the third-place match is recorded with the round number
                    // increased by one.
                    if (category.LevelInfo != TournamentScheduler.CategoryKind.Tie
                        && (category.LevelInfo != TournamentScheduler.CategoryKind.Walkover || fixture.NbMatch * 2 < tournament.Draw[b])
                        && (category.LevelInfo != TournamentScheduler.CategoryKind.Retired3 || fixture.Qualif || fixture.Round != 2))
                    {
                        int lostRound = fixture.Round;
                        if (thirdPlace)
                        {
                            lostRound++;
                        }
                        if (EliminatePlayer(loser, b, lostRound, false, false, false))
                        {
                            outcome = TournamentScheduler.DayResult.Hot;
                        }
                    }
                    // Both stats rows, j = 0 and 1, get a win for the winner and a loss for the
                    // loser, indexed by tour and type rank, and the winner's IsRetired flag is
                    // set. In the b == 1 case a second pass moves to each partner and repeats;
                    // otherwise the loop stops after one pass.
                    k = 0;
                    while (k < 2)
                    {
                        CAssert.Check(winner != loser, "");
                        CAssert.Check(winner == -1 || this.GetPlayer(winner).Compet[b].StartRound == a || !this.GetPlayer(winner).Compet[b].IsSuspended, "");
                        CAssert.Check(loser == -1 || this.GetPlayer(loser).Compet[b].StartRound == a || !this.GetPlayer(loser).Compet[b].IsSuspended, "");
                        j = 0;
                        while (j < 2)
                        {
                            if (winner != -1)
                            {
                                this.GetPlayer(winner).Compet[b].Stats[(int)((sbyte)category.Tour)][j].Winners[(int)((sbyte)category.TypeRank)]++;
                            }
                            if (loser != -1)
                            {
                                this.GetPlayer(loser).Compet[b].Stats[(int)((sbyte)category.Tour)][j].Losers[(int)((sbyte)category.TypeRank)]++;
                            }
                            j++;
                        }
                        if (winner != -1 && winner != -1)
                        {
                            this.GetPlayer(winner).Compet[b].IsRetired = true;
                        }
                        if (b == 1)
                        {
                            if (winner != -1)
                            {
                                Competitor winnerPlayer = this.GetPlayer(winner);
                                CAssert.Check(winnerPlayer.Partner[0] != -1 && this.GetPlayer(winnerPlayer.Partner[0]).Partner[0] == winner, "");
                                winner = winnerPlayer.Partner[0];
                            }
                            if (loser != -1)
                            {
                                Competitor loserPlayer = this.GetPlayer(loser);
                                CAssert.Check(loserPlayer.Partner[0] != -1 && this.GetPlayer(loserPlayer.Partner[0]).Partner[0] == loser, "");
                                loser = loserPlayer.Partner[0];
                            }
                        }
                        else
                        {
                            break;
                        }
                        k++;
                    }
                    // Saving runs after advancement and statistics, so the saved state includes
                    // this result.
                    if (autosave)
                    {
                        this.SaveWorldTour("WorldTour", true, -1);
                        this.SaveWorld("WT_Current.Sav", TournamentScheduler.SaveKind.Zero);
                    }
                }
            }
        }

        // The round is closed only when no match stopped for a human and every match of the round,
        // not only today's range, has a winner.
        if (outcome != TournamentScheduler.DayResult.Mild)
        {
            i = 0;
            while (i < fixture.NbMatch)
            {
                if (fixture.Match[roundStart + i].Winner == -1)
                {
                    break;
                }
                i++;
            }
            if (i == fixture.NbMatch)
            {
                // Round moves to the next stage before ProcessDrawStage runs; at 0 the event is
                // over.
                fixture.Round--;
                bool drawStage = ProcessDrawStage(a, b);
                // When the last round ends and ProcessDrawStage returned false, the players in the
                // result slots get their final LostRound. In Retired3 main draws slot 0 (from the
                // final) gets 0, and slot 1 (from the third-place match) gets 1 with the Locked2
                // flag. Otherwise each occupant gets 0.
                if (fixture.Round == 0)
                {
                    if (!drawStage)
                    {
                        if (category.LevelInfo == TournamentScheduler.CategoryKind.Retired3 && !fixture.Qualif)
                        {
                            CAssert.Check(fixture.NbMatch == 2, "");
                            i = 0;
                            while (i < fixture.NbMatch)
                            {
                                EliminatePlayer(fixture.GetPlayer(nextRoundStart * 2 + i), b, i, false, i == 1, false);
                                i++;
                            }
                        }
                        else
                        {
                            CAssert.Check(fixture.NbMatch == 1 || fixture.Qualif, "");
                            i = 0;
                            while (i < fixture.NbMatch)
                            {
                                EliminatePlayer(fixture.GetPlayer(nextRoundStart * 2 + i), b, 0, false, false, false);
                                i++;
                            }
                        }
                    }
                }
                else if (category.LevelInfo != TournamentScheduler.CategoryKind.Walkover || fixture.NbRound - fixture.Round >= tournament.Draw[b] / 2 - 1)
                {
                    // Otherwise the match count halves for the next round, except during Walkover
                    // group stages. Example: 8 matches become 4. Retired3 main draws entering
                    // round 1 go from 2 semifinals to 1, then back to 2 to include the third-place
                    // match.
                    fixture.NbMatch >>= 1;
                    if (category.LevelInfo == TournamentScheduler.CategoryKind.Retired3 && !fixture.Qualif && fixture.Round == 1)
                    {
                        ++fixture.NbMatch;
                    }
                }
            }
        }

        // "DrawAfterMatch" decides when the draw is shown. Value 3 shows it after any human
        // result, 2 only after a human loss and 1 only after a human win. winnerHuman is preferred
        // as the menu subject, and ActiveBracket is set only for the menu call.
        i = ConfigStore.Config.GetInt("Game", "DrawAfterMatch", 3, true);
        if (i == 3 && (loserHuman != -1 || winnerHuman != -1) || (i == 2 && loserHuman != -1 || i == 1 && winnerHuman != -1))
        {
            this.ActiveBracket = a;
            this.OpenMenu(TournamentScheduler.MessageKind.Skill25, a, b, ((winnerHuman != -1) ? winnerHuman : loserHuman), 1f, 1f, false);
            this.ActiveBracket = -1;
        }
        // Cleared so no match identity remains after a normal return.
        this.CurrentEventKey = -1;

        return outcome;
    }

    /// <summary>
    /// True only when both tournaments' categories have TypeRank Grand and the two tournaments
    /// share a Country. The first tournament goes through SetCurrentEntry, while the second is read
    /// directly from Tournaments.
    /// </summary>
    internal bool IsEligiblePair(int a, int b)
    {
        TournamentScheduler.TournamentInfo first = this.SetCurrentEntry(a);
        TournamentScheduler.TournamentInfo second = this.Tournaments[b];
        TournamentScheduler.CategoryInfo firstCategory = this.Categories[(int)first.Category];
        TournamentScheduler.CategoryInfo secondCategory = this.Categories[(int)second.Category];
        return firstCategory.TypeRank == TournamentScheduler.TypeRankKind.Grand && secondCategory.TypeRank == TournamentScheduler.TypeRankKind.Grand && first.Country == second.Country;
    }

    /// <summary>
    /// Checks whether player a still holds an unfinished place under another bank number. Win2
    /// means a live entry in competition c. Draw3 means a live entry in the other competition (c ^
    /// 1), or for humans a coach Seed pointing at a bracket of another bank. Loss2 means none of
    /// these, or a negative a. The checks run in that order, so Win2 takes precedence.
    /// </summary>
    internal TournamentScheduler.Outcome GetPlacementConflict(int a, int b, int c)
    {
        CAssert.Check(a >= 0, "");
        if (a < 0)
        {
            return TournamentScheduler.Outcome.Loss2;
        }
        Competitor player = this.GetPlayer(a);
        TournamentScheduler.Competition compet = player.Compet[c];
        TournamentScheduler.Competition otherCompet = player.Compet[c ^ 1];
        // An entry counts as live when StartRound is set, its bracket's bank differs from b and
        // LostRound is still -1.
        if (compet.StartRound != -1 && this.Brackets2[(int)compet.StartRound][c].BnkNum != b && compet.LostRound == -1)
        {
            return TournamentScheduler.Outcome.Win2;
        }
        if (otherCompet.StartRound != -1 && this.Brackets2[(int)otherCompet.StartRound][c ^ 1].BnkNum != b && otherCompet.LostRound == -1)
        {
            return TournamentScheduler.Outcome.Draw3;
        }
        if (player.Human)
        {
            CoachState.PlayerState coach = this.GetZoneCell(player);
            if (coach.Seed != -1 && this.Brackets2[(int)coach.Seed][(int)coach.Style].BnkNum != b)
            {
                return TournamentScheduler.Outcome.Draw3;
            }
        }
        return TournamentScheduler.Outcome.Loss2;
    }

    /// <summary>
    /// Resolves entrant a for slot d of Brackets2[b][c]. It returns a if the player may play, -7 if
    /// injury rest blocks the side, or -2 if a placement conflict removes it. A negative a passes
    /// through unchanged. A newly arriving qualifier is registered here (Rating, StartRound, seed
    /// flags).
    /// </summary>
    internal int ResolvePlayerSlot(int a, int b, int c, int d)
    {
        if (a < 0)
        {
            return a;
        }
        TournamentScheduler.Fixture fixture = this.Brackets2[b][c];
        Competitor player = this.GetPlayer(a);
        CAssert.Check(fixture.BnkNum != -1, "");
        // hasPartner holds only for c == 1 with a set Partner[0]; otherwise partner stays null,
        // and each partner access below is guarded by hasPartner or a null check.
        bool hasPartner = c == 1 && player.Partner[0] != -1;
        Competitor partner;

        if (!hasPartner)
        {
            partner = null;
        }
        else
        {
            partner = this.GetPlayer(player.Partner[0]);
        }

        // Already registered here: Rating is unset or equals this bank, the competition is
        // suspended into this draw, and the same holds for the partner.
        if((player.Rating == -1 || player.Rating == fixture.BnkNum) && player.Compet[c].IsSuspended && (!hasPartner || partner.Rating == -1 || partner.Rating == fixture.BnkNum))
        {
            // Non-human Retired flags are cleared when the phase is Good or, for c == 1, when the
            // pair includes a human.
            if (this.CurrentPhase == TournamentScheduler.Outlook.Good || (c == 1 && (player.Human || (hasPartner && partner.Human))))
            {
                if (player.Retired && !player.Human) player.Retired = false;
                if (partner != null) if (partner.Retired && !partner.Human) partner.Retired = false;
            }
            // The required rest is NbTrainingHour / 6 rounded up. If GetInjuryRest reaches it for
            // the player or the partner, -7 is returned. Example: 7 or 12 hours need 2, and 13
            // hours need 3. Retired humans get the Skill22 menu first.
            if (this.GetInjuryRest(player.TourNum, true, true) >= (player.NbTrainingHour + 6 - 1) / 6 || hasPartner && this.GetInjuryRest(partner.TourNum, true, true) >= (partner.NbTrainingHour + 6 - 1) / 6)
            {
                if (player.Human && player.Retired || (hasPartner && partner.Human && partner.Retired))
                {
                    this.OpenMenu(TournamentScheduler.MessageKind.Skill22, b, c, a, 1f, 0f, false);
                }
                return -7;
            }
            return a;
        }
        
        // Reaching here means the player is not registered for this bank, which the assertions
        // limit to the first round of a qualifying draw.
        CAssert.Check(fixture.Qualif, "");
        CAssert.Check(fixture.NbRound == fixture.Round, "");
        TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)tournament.Category];
        TournamentScheduler.Competition compet = player.Compet[c];
        TournamentScheduler.Outcome conflict = this.GetPlacementConflict(a, fixture.BnkNum, c);
        TournamentScheduler.Outcome partnerConflict = ((!hasPartner) ? TournamentScheduler.Outcome.Loss2 : this.GetPlacementConflict(player.Partner[0], fixture.BnkNum, c));
        // A conflict on the player or the partner removes the side (-2). If neither conflict is
        // Draw3, the tour is the same and this category ranks at most one below the tournament at
        // the player's Rating, the player is re-slotted through FindBankSlot with the Skill4 menu.
        // Otherwise the Skill17 menu is shown and both entries are reset.
        if (conflict != TournamentScheduler.Outcome.Loss2 || partnerConflict != TournamentScheduler.Outcome.Loss2)
        {
            TournamentScheduler.CategoryInfo currentCategory = this.Categories[(int)this.Tournaments[(int)player.Rating].Category];
            if (conflict != TournamentScheduler.Outcome.Draw3 && partnerConflict != TournamentScheduler.Outcome.Draw3 && category.Tour == currentCategory.Tour && (sbyte)category.TypeRank >= (sbyte)currentCategory.TypeRank - 1)
            {
                if (player.Human || (hasPartner && partner.Human))
                {
                    this.OpenMenu(TournamentScheduler.MessageKind.Skill4, b, c, a, 0f, 0f, false);
                }
                this.FindBankSlot(a, fixture.BnkNum, false, true, c, true, false);
                if (compet.StartRound == b)
                {
                    compet.StartRound = -1;
                    compet.IsSuspended = false;
                }
            }
            else
            {
                // partnerFlag is 1 only when a partner exists and its conflict is not Draw3.
                float partnerFlag = ((!hasPartner || partnerConflict == TournamentScheduler.Outcome.Draw3) ? 0f : 1f);
                if (player.Human || (hasPartner && partner.Human))
                {
                    this.OpenMenu(TournamentScheduler.MessageKind.Skill17, b, c, a, partnerFlag, 0f, false);
                }
                
                if (compet.StartRound == b)
                {
                    compet.StartRound = -1;
                    compet.IsSuspended = false;
                    if (hasPartner)
                    {
                        partner.Compet[c].StartRound = -1;
                        partner.Compet[c].IsSuspended = false;
                        if (partner.Compet[0].StartRound == -1)
                        {
                            // The partner's Rating is cleared only when its competition 0 also has
                            // no start round.
                            partner.Rating = -1;
                        }
                    }
                }
            }
            // Human coach state is moved off this draw. For c == 1, RoundIndex is cleared, and
            // Seed too when Style is 1. For c == 0, Seed takes RoundIndex, Style becomes 1 and
            // RoundIndex is cleared.
            if (player.Human)
            {
                CoachState.PlayerState coach = this.GetZoneCell(player);
                if (c == 1)
                {
                    coach.RoundIndex = -1;
                    if (coach.Style == 1)
                    {
                        coach.Seed = -1;
                    }
                }
                else
                {
                    coach.Seed = coach.RoundIndex;
                    coach.Style = 1;
                    coach.RoundIndex = -1;
                }
            }
            if (hasPartner && this.IsHumanSeat(player.Partner[0]))
            {
                CoachState.PlayerState partnerCoach = this.GetZoneCell(partner);
                if (c == 1)
                {
                    partnerCoach.RoundIndex = -1;
                    if (partnerCoach.Style == 1)
                    {
                        partnerCoach.Seed = -1;
                    }
                }
                else
                {
                    partnerCoach.Seed = partnerCoach.RoundIndex;
                    partnerCoach.Style = 1;
                    partnerCoach.RoundIndex = -1;
                }
            }
            a = -2;
        }
        else
        {
            // Registration runs when the player's Rating points at another bank or the competition
            // is not yet suspended. ApplyMatchResult runs first, except for juniors and for humans
            // whose coach already points at bracket b in competition c.
            CAssert.Check(category.LevelInfo != TournamentScheduler.CategoryKind.Tie, "");
            if ((player.Rating != -1 && player.Rating != fixture.BnkNum) || !compet.IsSuspended)
            {
                bool applyResult = true;
                if (player.Human)
                {
                    CoachState.PlayerState coach = this.GetZoneCell(player);
                    if (coach.Seed == b && coach.Style == c || (c == 1 && coach.RoundIndex == b))
                    {
                        applyResult = false;
                    }
                }
                if (applyResult && !compet.IsJunior)
                {
                    this.ApplyMatchResult(a, true, c);
                }
                player.Rating = fixture.BnkNum;
                compet.StartRound = (sbyte)b;
                compet.IsSuspended = true;
                // Seed comes from fixture.Seed[d]. The values -3 and -4 set IsActive and Wildcard,
                // and any negative value stores seed -1.
                compet.Seed = (sbyte)((fixture.Seed[d] >= 0) ? fixture.Seed[d] : -1);
                compet.IsActive = (fixture.Seed[d] == -3);
                compet.Wildcard = (fixture.Seed[d] == -4);
            }

            // The partner gets the same registration and copies the player's seed flags, so both
            // members share one seed.
            if (hasPartner)
            {
                if ((partner.Rating != -1 && partner.Rating != fixture.BnkNum) || !partner.Compet[1].IsSuspended)
                {
                    TournamentScheduler.Competition partnerCompet = partner.Compet[c];
                    bool partnerApply = true;
                    if (partner.Human)
                    {
                        CoachState.PlayerState partnerCoach = this.GetZoneCell(partner);
                        if (partnerCoach.Seed == b && partnerCoach.Style == c || (c == 1 && partnerCoach.RoundIndex == b))
                        {
                            partnerApply = false;
                        }
                    }
                    if (partnerApply && !partnerCompet.IsJunior)
                    {
                        this.ApplyMatchResult(player.Partner[0], true, c);
                    }
                    partner.Rating = fixture.BnkNum;
                    partnerCompet.StartRound = (sbyte)b;
                    partnerCompet.IsSuspended = true;
                    partnerCompet.Seed = compet.Seed;
                    partnerCompet.IsActive = compet.IsActive;
                    partnerCompet.Wildcard = compet.Wildcard;
                }
            }
        }
        return a;
    }

    /// <summary>
    /// Looks for a wildcard into another tournament after an elimination. c is the lost round
    /// passed by EliminatePlayer, and only values up to 2 go on. Returns true only when the entry
    /// is accepted through the "Enter" flag.
    /// </summary>
    internal bool TryWildcardEntry(int a, int b, int c)
    {
        if (c > 2)
        {
            return false;
        }
        Competitor player = this.GetPlayer(a);
        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[b].StartRound][b];
        TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)tournament.Category];
        // bestPos is the better (lower) ranking Pos of the player and, in competition 1, of the
        // partner. a switches to the partner when the partner ranks better, so the better-ranked
        // member is entered.
        int bestPos = player.Compet[b].Rank[(int)((sbyte)category.Tour)][0].Pos;
        // A player who already has a tournament next week is not offered a wildcard.
        if (this.GetTournamentForWeek(player, this.Calendar.Week + 1, -1) != -1)
        {
            return false;
        }
        if (b == 1 && player.Partner[0] != -1)
        {
            int partnerPos = this.GetPlayer(player.Partner[0]).Compet[b].Rank[(int)((sbyte)category.Tour)][0].Pos;
            if (partnerPos < bestPos)
            {
                bestPos = partnerPos;
                a = player.Partner[0];
            }
        }
        // Candidates are AltSlots entries in competition b that have a bank, are not qualifying
        // and have a set Points3 player whose rank Order is below bestPos. A Secondary candidate
        // is skipped for a player whose current tournament is Primary.
        for (int slot = 0; slot < TournamentScheduler.MaxSlots; slot++)
        {
            TournamentScheduler.Fixture candidate = this.AltSlots[slot][b];
            if (candidate.BnkNum != -1 && !candidate.Qualif)
            {
                TournamentScheduler.TournamentInfo candidateTournament = this.SetCurrentEntry(candidate.BnkNum);
                TournamentScheduler.CategoryInfo candidateCategory = this.Categories[(int)candidateTournament.Category];
                if (candidate.Points3 != -1)
                {
                    Competitor leader = this.GetPlayer(candidate.Points3);
                    if (leader.Compet[b].Rank[(int)((sbyte)category.Tour)][0].Order < bestPos)
                    {
                        if (candidateCategory.Tour != TourLevel.Secondary || category.Tour != TourLevel.Primary)
                        {
                            bool enter = false;
                            // Acceptance by c. From Secondary to Primary, only c == 0 with a type
                            // rank at least one above is accepted. Otherwise c == 0 accepts down
                            // to one rank below, c == 1 accepts equal or higher and one below on a
                            // 50% chance, and c == 2 accepts equal or higher. Example: current
                            // rank 3 with c == 1 makes rank 2 a coin flip, while rank 3 or 4
                            // enters.
                            if (candidateCategory.Tour == TourLevel.Primary && category.Tour == TourLevel.Secondary)
                            {
                                if (c == 0 && (sbyte)candidateCategory.TypeRank >= (sbyte)category.TypeRank + 1)
                                {
                                    enter = true;
                                }
                            }
                            else if (c == 0)
                            {
                                if ((sbyte)candidateCategory.TypeRank >= (sbyte)category.TypeRank - 1)
                                {
                                    enter = true;
                                }
                            }
                            else if(c == 1)
                            {
                                if ((sbyte)candidateCategory.TypeRank == (sbyte)category.TypeRank - 1)
                                {
                                    enter = (RandomFloat() < 0.5f);
                                }
                                else if ((sbyte)candidateCategory.TypeRank >= (sbyte)category.TypeRank)
                                {
                                    enter = true;
                                }
                            }
                            else if (c == 2 && (sbyte)candidateCategory.TypeRank >= (sbyte)category.TypeRank)
                            {
                                enter = true;
                            }
                            if (enter)
                            {
                                this.OpenMenu(TournamentScheduler.MessageKind.Skill41, slot + TournamentScheduler.MaxSlots, b, player.TourNum, 0f, 0f, false);
                                if (ConfigStore.Config.GetBool("WT_Intern", "Enter", false))
                                {
                                    this.ApplyTournamentChoice(player.Morale, b, candidateTournament.Week, -(candidate.BnkNum + 1), 0, TourLevel.Any, -1, -1);
                                    this.FindBankSlot(a, candidate.BnkNum, false, true, b, true, false);
                                    return true;
                                }
                                // After an offered entry is refused, the scan stops on a 50%
                                // chance, so later candidates may still be offered.
                                if (RandomFloat() < 0.5)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Records that player a lost in round c of competition b and handles the effects: rest, coach
    /// state, wildcard or qualifier planning, pairing and objectives. d skips AdvanceObjective, e
    /// sets the Locked2 flag, and f marks a call made for the partner. Returns humanOut, which
    /// PlayRound turns into Hot.
    /// </summary>
    internal bool EliminatePlayer(int a, int b, int c, bool d = false, bool e = false, bool f = false)
    {
        if (a < 0)
        {
            return false;
        }
        Competitor player = this.GetPlayer(a);
        if (player.Compet[b].StartRound == -1)
        {
            CAssert.Check(player.Compet[b].StartRound != -1, "");
            return false;
        }
        TournamentScheduler.Fixture fixture = this.Brackets2[(int)player.Compet[b].StartRound][b];
        TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(fixture.BnkNum);
        TournamentScheduler.CategoryInfo category = this.Categories[(int)tournament.Category];
        // Only Tie categories may record a loss for a player whose LostRound is already set.
        CAssert.Check(player.Compet[b].LostRound == -1 || category.LevelInfo == TournamentScheduler.CategoryKind.Tie, "");
        player.Compet[b].LostRound = (sbyte)c;
        if (e)
        {
            player.Compet[b].Set(TournamentScheduler.Competition.CompetitionFlag.Locked2);
        }
        // eliminated is the negation of CanStillCompete, whose second argument is true for main
        // draws.
        bool eliminated = !this.CanStillCompete(player, !fixture.Qualif);
        bool humanOut = player.Human & eliminated;
        if (eliminated)
        {
            this.UpdateRest(a, false);
            // In Tie categories a loss recorded with c == 0 grants Experience between 50 and 100.
            if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie && c == 0)
            {
                this.IncreaseSkill(a, 50f, 100f, SkillKind.Experience);
            }
        }
        int trainingHours = player.NbTrainingHour;
        if (humanOut)
        {
            CoachState.PlayerState coach = this.GetZoneCell(player);
            // For a human out of qualifying, coach entries pointing at the lost draw are cleared,
            // or moved to RoundIndex with Style 1.
            if (fixture.Qualif)
            {
                if (coach.RoundIndex == player.Compet[1].StartRound)
                {
                    coach.RoundIndex = -1;
                }
                if (coach.Seed == player.Compet[(int)coach.Style].StartRound)
                {
                    coach.Seed = coach.RoundIndex;
                    coach.Style = 1;
                }
            }
            else if (this.Calendar.DayOfWeek < 4)
            {
                // Out of a main draw before weekday 4, a human whose partner can still compete is
                // not counted as out and keeps CanPlay.
                int partnerId = player.Partner[0];
                if (partnerId != -1 && this.CanStillCompete(this.GetPlayer(partnerId), true))
                {
                    humanOut = false;
                    coach.CanPlay = true;
                }
            }
            // A human out of a non-Tie main draw with no later round next week first tries
            // TryWildcardEntry; qualifiers are planned only when that fails.
            if (!fixture.Qualif && category.LevelInfo != TournamentScheduler.CategoryKind.Tie && !this.HasLaterRound(a, this.Calendar.Week + 1) && !this.TryWildcardEntry(a, b, c))
            {
                this.PlanQualifiers(a, -1, -1, false, true);
            }
            // ProcessPairing runs only while the human still counts as out. The training hours
            // read above are applied only when it returns true and the hours are non-zero.
            if (humanOut && this.ProcessPairing(a, fixture, b, true, f) && trainingHours != 0)
            {
                this.ApplyTrainingAction(a, TournamentScheduler.CourtNumber.Court7, trainingHours);
            }
        }
        if (player.Human && !fixture.Qualif && !d)
        {
            this.AdvanceObjective(player, category, c, b);
        }
        // In competition 1 the partner is eliminated with the same round and flags. Passing f =
        // true in that call stops it from recursing back, and its result is merged into humanOut.
        if (b == 1 && !f && category.LevelInfo != TournamentScheduler.CategoryKind.Tie)
        {
            int partnerIndex = player.Partner[0];
            CAssert.Check(partnerIndex != -1, "");
            if (partnerIndex != -1)
            {
                CAssert.Check(this.GetPlayer(partnerIndex).Partner[0] == a, "");
                humanOut |= this.EliminatePlayer(partnerIndex, b, c, d, e, true);
            }
        }
        // A human partner who kept CanPlay earlier loses it once this player is eliminated, then
        // goes through ProcessPairing and training the same way.
        if (eliminated && player.Partner[0] != -1)
        {
            Competitor partner = this.GetPlayer(player.Partner[0]);
            if (partner.Human)
            {
                CoachState.PlayerState partnerCoach = this.GetZoneCell(partner);
                if (partnerCoach.CanPlay)
                {
                    humanOut = true;
                    partnerCoach.CanPlay = false;
                    trainingHours = partner.NbTrainingHour;
                    if (this.ProcessPairing(player.Partner[0], fixture, b, true, f) && trainingHours != 0)
                    {
                        this.ApplyTrainingAction(partner.TourNum, TournamentScheduler.CourtNumber.Court7, trainingHours);
                    }
                }
            }
        }
        return humanOut;
    }
}
