/*
 * Scores each finished rally and moves the match forward, and also runs the crowd, announcer and
 * keyboard-code handling. AwardPoint is the entry point. It credits the winning team, fills the
 * per-set statistic slots and works out the spoken score. When a game, set or match ends it calls
 * WinGame and FinishMatch. FaultCounts holds the points in the current game or tie-break,
 * PointHistory[set][team] holds games, ReturnBlock holds sets won, CurrentPlayer indexes the
 * current set and ActiveSideCount is nonzero only during a tie-break. Results are queued in
 * PendingState and NextPointTime, and ProcessPostPoint resolves them and starts the next rally.
 * HandleCheatKeys gathers typed letters each frame, and ApplyCheatCode applies them.
 */
using UnityEngine;

internal partial class CCourt
    {
    //--------------------------------------------------------------------------

    internal void AwardPoint( int team, bool sendOnline = true )
        {
        int index, side;
        int gap = 0;
        AnnouncementType announcement = AnnouncementType.None;
        bool setWon = false;

        if ( IsPaused )
            return;

        CAssert.Check( team == 0 || team == 1, "" );

        // Any team value above 1 is clamped to 1, so the code below indexes only the two team
        // rows.
        team = Mathf.Min( 1, team );

        // When online, a point spotted locally is only queued with the network session, and the
        // method returns before any score changes. The score itself changes only when the method
        // runs offline or is called with sendOnline false.
        if ( IsOnline )
            {
            if ( sendOnline )
                {
                NetworkMatchSession.AddPendingScore( team );
                ScoreTicks = 0;
                return;
                }
            }

        // Player indices alternate teams: even indices are team 0 and odd are team 1, so the low
        // bit of the server's index is its team. The receiver falls back to the partner slot (+2)
        // when the first receiver is absent and that team has the FlagsPerPlayer flag.
        int serverTeam = CounterBuffer[0] & 1;
        PlayerController server = Players[CounterBuffer[0]];
        PlayerController receiver = Players[serverTeam ^ 1];
        CoachState.PlayerState.PlayerStats serverStats = server.Profile;
        if ( receiver.CurrentAttack == PhaseKind.Absent && FlagsPerPlayer[serverTeam ^ 1] )
            receiver = Players[( serverTeam ^ 1 ) + 2];

        SetPendingTeam( team );
        // During demo playback the recorded seat must match the scoring team. If it does not, the
        // point is dropped without touching the score.
        if ( GameSettings.m_DemoMode == DemoMode.Playback )
            {
            CAssert.Check( ExpectedSeat == team + 1, "" );
            if ( ExpectedSeat != team + 1 )
                return;
            }
        ActiveSeat = team;

        Ball2.HeightLimitB.Set( -Ball2.HeightLimitB );

        // The serving side comes from the low bit of LastBounceSide, which rotates through 0..3.
        // The three arrays below are the current set's statistic rows for the server's side, the
        // last hitter's side and the winner's side.
        int serverSide = LastBounceSide & 1;
        int hitterSide = LastHitPlayer & 1;
        Fixed[] serverValues = PlayerSlots[CurrentPlayer][serverSide].Values;
        Fixed[] hitterValues = PlayerSlots[CurrentPlayer][hitterSide].Values;
        Fixed[] winnerValues = PlayerSlots[CurrentPlayer][team].Values;

        int rallyLength;
        bool isFirstMatchPoint;
        bool isSecondMatchPoint;
        bool gameWon;
        // The receiving side has at least 3 points and leads outside a tie-break. Slot 14 counts
        // these situations for the receiving side. VolleyRunCount counts how many in a row the
        // server side wins under the CounterBuffer[1] 5/6 condition. It resets at the end of each
        // game, and the second achievement fires at exactly 3.
        if ( ActiveSideCount == 0 && FaultCounts[serverSide ^ 1] >= 3 && FaultCounts[serverSide ^ 1] - FaultCounts[serverSide] > 0 )
            {
            PlayerSlots[CurrentPlayer][serverSide ^ 1].Values[14] = Fixed.Increment( PlayerSlots[CurrentPlayer][serverSide ^ 1].Values[14] );
            if ( team == serverSide )
                {
                if ( CounterBuffer[1] == 5 || CounterBuffer[1] == 6 )
                    {
                    if ( server.playState == 0 )
                        {
                        server.ReportAchievement( EAchievement.TieBreakLoser );
                        VolleyRunCount++;
                        if ( VolleyRunCount == 3 )
                            server.ReportAchievement( EAchievement.TieBreak0Point );
                        }
                    }
                }
            }

        RecordServeResult( team );
        // This increment is the actual point. Everything after it reads the updated count.
        FaultCounts[team]++;
        winnerValues[19] = Fixed.Increment( winnerValues[19] );
        serverValues[2] = Fixed.Increment( serverValues[2] );
        if ( BounceFrame == 0 || Ball2.ShotMode == 0 || CounterBuffer[1] != 6 )
            serverValues[5] = FixedMath.Max( CourtZone02, serverValues[5] );

        // Two parallel groups of counters are chosen by whether BounceFrame is zero: slots 0/6/1
        // or slots 3/7/4. Each group counts points, sums CourtZone02 and counts points won by the
        // serving side.
        if ( BounceFrame == 0 )
            {
            serverValues[0] = Fixed.Increment( serverValues[0] );
            serverValues[6] = Fixed.Add( serverValues[6], CourtZone02 );
            if ( serverSide == team )
                serverValues[1] = Fixed.Increment( serverValues[1] );
            }
        else if ( Ball2.ShotMode == 0 || CounterBuffer[1] != 6 )
            {
            serverValues[3] = Fixed.Increment( serverValues[3] );
            serverValues[7] = Fixed.Add( serverValues[7], CourtZone02 );
            if ( serverSide == team )
                serverValues[4] = Fixed.Increment( serverValues[4] );
            }

        // Slots 21/20 and 23/22 split the same point-played / point-won-by-server pair by whether
        // IsRallyActive was set.
        if ( IsRallyActive )
            {
            serverValues[21] = Fixed.Increment( serverValues[21] );
            if ( serverSide == team )
                serverValues[20] = Fixed.Increment( serverValues[20] );
            }
        else
            {
            serverValues[23] = Fixed.Increment( serverValues[23] );
            if ( serverSide == team )
                serverValues[22] = Fixed.Increment( serverValues[22] );
            }

        // For each side, only that side's players are scanned (index side, then side+2). The first
        // matching player credits slot 16, plus the BaseDelay slot if that side won, and then
        // breaks. After a break, index stays below 4. With no match it runs past, for example 1,
        // 3, 5 for side 1, and the check after the loop skips slots 18/17.
        for ( side = 0; side < 2; ++side )
            {
            for ( index = side; index < 4; index += 2 )
                {
                PlayerController player = Players[index];
                // A nonzero Soul marks an occupied player slot. Without the team flag, a low
                // absolute ShotLift (below 790) also counts as a match.
                if ( player.Profile.Soul != 0 )
                    {
                    if ( player.CurrentFacing == AnimId.Lunge || player.CurrentFacing == AnimId.Stretch || player.CurrentFacing == AnimId.Dive || player.CurrentFacing == AnimId.Slide || player.IsTurning || !FlagsPerPlayer[side] && Fixed.Below( FixedMath.Abs( player.ShotLift ), 790 ) )
                        {
                        PlayerSlots[CurrentPlayer][side].Values[16] = Fixed.Increment( PlayerSlots[CurrentPlayer][side].Values[16] );
                        if ( side == team )
                            PlayerSlots[CurrentPlayer][side].Values[BaseDelay] = Fixed.Increment( PlayerSlots[CurrentPlayer][side].Values[BaseDelay] );
                        break;
                        }
                    }
                }
            if ( index < 4 )
                {
                PlayerSlots[CurrentPlayer][side].Values[18] = Fixed.Increment( PlayerSlots[CurrentPlayer][side].Values[18] );
                if ( side == team )
                    PlayerSlots[CurrentPlayer][side].Values[17] = Fixed.Increment( PlayerSlots[CurrentPlayer][side].Values[17] );
                }
            }

        // Rally length comes from Ball2.SpinPhase. The range test (>1 and <=2) accepts exactly 2,
        // and only when the last hitter's side won.
        rallyLength = Ball2.SpinPhase;
        if ( hitterSide == team && rallyLength > 1 && rallyLength <= 2 )
            {
            hitterValues[29] = Fixed.Increment( hitterValues[29] );
            Players[hitterSide].ReportAchievementStat( EAchievementStat.SmashAfterRumble );
            }

        isFirstMatchPoint = false;
        isSecondMatchPoint = false;
        // Depending on CounterBuffer[1], a point won from the MatchPoint serve direction is
        // credited to the FrameMask or the BitsPerRow slot. The flag set here later drives a 35%
        // chance HUD message.
        if ( GetServeDirection() == PhaseKind.MatchPoint )
            {
            if ( Ball2.ShotMode == 0 || server.playState == ClassKind.Singles )
                {
                if ( CounterBuffer[1] == 0 || CounterBuffer[1] == 1 )
                    {
                    winnerValues[FrameMask] = Fixed.Increment( winnerValues[FrameMask] );
                    isFirstMatchPoint = true;
                    }
                else
                    {
                    winnerValues[BitsPerRow] = Fixed.Increment( winnerValues[BitsPerRow] );
                    isSecondMatchPoint = true;
                    server.ReportAchievement( EAchievement.WonCoverMatch );
                    }
                }
            }

        // Rally lengths are put into buckets: up to 4 goes to slot 24, 5 to 8 to slot 25, and
        // longer to slot 26. For example, SpinPhase 6 with a nonzero ShotMode is reduced to 5,
        // which lands in slot 25.
        if ( Ball2.ShotMode != 0 || server.playState == ClassKind.Singles )
            rallyLength--;
        if ( rallyLength <= 4 )
            {
            winnerValues[24] = Fixed.Increment( winnerValues[24] );
            }
        else if ( rallyLength <= 8 )
            {
            winnerValues[25] = Fixed.Increment( winnerValues[25] );
            }
        else
            {
            winnerValues[26] = Fixed.Increment( winnerValues[26] );
            }

        // Side 0's row of the current set keeps rally totals. Slot 33 sums rally lengths and slot
        // 34 counts points, so their ratio gives the average rally length.
        PlayerSlots[CurrentPlayer][0].Values[33] = Fixed.AddInt( PlayerSlots[CurrentPlayer][0].Values[33], rallyLength );
        PlayerSlots[CurrentPlayer][0].Values[34] = Fixed.Increment( PlayerSlots[CurrentPlayer][0].Values[34] );

        // In a tie-break, serve rotates after every odd total of points (1, 3, 5, ...).
        // LastBounceSide steps down modulo 4 (0 becomes 3) and LastHitPlayer toggles (0 becomes
        // 1).
        if ( ActiveSideCount != 0 && ( FaultCounts[0] + FaultCounts[1] & 1 ) != 0 )
            {
            LastBounceSide = LastBounceSide - 1 & 3;
            LastHitPlayer = LastHitPlayer - 1 & 1;
            Ball2.HeightLimitB.Set( -1 );
            }

        // Deuce is kept bounded. At 4-4 in a normal game the counts fold back to 3-3, so advantage
        // is always 4-3 and the next check counts each return to deuce.
        if ( FaultCounts[0] == 4 && FaultCounts[1] == 4 && ActiveSideCount == 0 )
            FaultCounts[0] = FaultCounts[1] = 3;

        if ( FaultCounts[0] == 3 && FaultCounts[1] == 3 && ActiveSideCount == 0 )
            DeuceCount++;

        // The spoken score is computed from the point counts. Advantage is detected from the
        // serving and receiving indices. Otherwise the counts are swapped when ActiveIndex is odd,
        // so firstPoints belongs to that team, and the result is 18 + first*4 + second - 1. For
        // example, 2-1 gives 26 and 1-0 gives 21. If either count has reached 4, the result is
        // None.
        if ( ActiveSideCount == 0 )
            {
            int firstPoints = FaultCounts[0];
            int secondPoints = FaultCounts[1];
            int serverPoints = FaultCounts[ActiveIndex & 1];
            int receiverPoints = FaultCounts[LastHitPlayer & 1];
            if ( serverPoints == 4 && receiverPoints == 3 )
                {
                PendingState = HitResult.AdvantageServer;
                }
            else if ( receiverPoints == 4 && serverPoints == 3 )
                {
                PendingState = HitResult.AdvantageReceiver;
                }
            else
                {
                if ( ( ActiveIndex & 1 ) != 0 )
                    ConfigStore.Swap<int>( ref firstPoints, ref secondPoints );
                if ( firstPoints < 4 && secondPoints < 4 )
                    PendingState = (HitResult)( 18 + firstPoints * 4 + secondPoints - 1 );
                else
                    PendingState = HitResult.None;
                }
            }
        else
            {
            PendingState = HitResult.None;
            }

        // In a tie-break, ends change after every 6 points played, and BounceCount gets an extra
        // 20.
        if ( ActiveSideCount != 0 && ( FaultCounts[0] + FaultCounts[1] ) % 6 == 0 )
            {
            Crowd = BallState.ChangeEnds;
            BounceCount += 20;
            }

        gameWon = false;
        // A game needs at least 4 points (4 + ActiveSideCount in a tie-break) and a 2-point lead.
        // With the default 7 tie-break points, ActiveSideCount is 3, so a tie-break needs 7 points
        // and a lead of 2, for example 8-6.
        if ( FaultCounts[team] >= 4 + ActiveSideCount && FaultCounts[team] - FaultCounts[team ^ 1] >= 2 )
            {
            DeuceCount = 0;
            PointHistory[CurrentPlayer][team]++;
            GamesPlayed++;

            PendingState = (HitResult)( 35 + team );
            gameWon = true;

            // Outside a tie-break, a game won by the side that was not serving is counted in the
            // winner's slot 13.
            if ( team != ( LastBounceSide & 1 ) && ActiveSideCount == 0 )
                winnerValues[13] = Fixed.Increment( winnerValues[13] );

            // After a tie-break, the serve order saved when it began (NetCount / PrevNextTurn) is
            // restored before the normal one-step rotation below.
            if ( ActiveSideCount != 0 )
                {
                LastBounceSide = NetCount;
                LastHitPlayer = PrevNextTurn;
                for ( index = 0; index < 2; index++ )
                    Players[index * 2 + team].ReportAchievement( EAchievement.TieBreakWinner );
                }
            LastBounceSide = LastBounceSide - 1 & 3;
            LastHitPlayer = LastHitPlayer - 1 & 1;
            Ball2.HeightLimitB.Set( 1 );

            // The crowd-noise factor is set only when the total games in the set is odd, which is
            // also when ends change. It is 20% after the first game and full (1) after later odd
            // totals. Later it is scaled by 80, so it adds 16 or 80 to BounceCount.
            Fixed crowdNoise = Fixed.FromInt( 0 );
            if ( ( PointHistory[CurrentPlayer][0] + PointHistory[CurrentPlayer][1] & 1 ) != 0 )
                {
                Crowd = BallState.ChangeEnds;
                crowdNoise = ( PointHistory[CurrentPlayer][0] + PointHistory[CurrentPlayer][1] > 1 ) ? Fixed.FromInt( 1 ) : FixedFactory.Percent( 20 );
                }

            // The limits are reloaded from config after every game: games per set (default 6, from
            // the section named by AudioBank), tie-break points (default 7) and super tie-break
            // points. This is skipped on error status and during playback, which keep the previous
            // values.
            if ( MatchState2.Status != MatchState2.EStatus.Error && GameSettings.m_DemoMode != DemoMode.Playback )
                {
                DoubleFaults = ConfigStore.Config.GetInt( AudioBank, "GamesPerSet", 6, true );
                Aces = ConfigStore.Config.GetInt( "Game", "NbTieBreakPoint", 7, true );
                Rank = ConfigStore.Config.GetInt( "Game", "NbMasterTbPoint", CloseRange, true );
                }

            // If games are level at the games-per-set count and the scoreboard mode allows a
            // tie-break in this set, a tie-break starts. ActiveSideCount becomes the tie-break
            // points minus 4, CallIndex becomes 2, and the current serve order is saved.
            if ( PointHistory[CurrentPlayer][0] == DoubleFaults && PointHistory[CurrentPlayer][1] == DoubleFaults
                && ( Scoreboard == Difficulty2.TieBreakEverySet || Scoreboard == Difficulty2.FinalSuperTieBreak || Scoreboard != Difficulty2.NoFinalTieBreak && ( CurrentPlayer < HomeIndex || CurrentPlayer == 0 ) ) )
                {
                ActiveSideCount = Aces - 4;
                CallIndex = 2;
                NetCount = LastBounceSide;
                PrevNextTurn = LastHitPlayer;
                }
            else if ( PointHistory[CurrentPlayer][team] >= DoubleFaults && PointHistory[CurrentPlayer][team] - PointHistory[CurrentPlayer][team ^ 1] >= 2 || ActiveSideCount != 0 )
                {
                if ( ActiveSideCount != 0 )
                    GameHistory[CurrentPlayer][team ^ 1] = FaultCounts[team ^ 1];
                setWon = true;
                // WinGame moves CurrentPlayer to the next set (unless the match ends) and clears
                // tie-break mode. The checks below can then switch the new set straight into a
                // tie-break.
                WinGame( team );

                crowdNoise = FixedFactory.Percent( 125 );
                // Whole-set tie-breaks: the set whose index equals HomeIndex becomes a tie-break
                // to Rank points, and a games-per-set of 0 makes every set a tie-break to the
                // normal tie-break points.
                if ( CurrentPlayer == HomeIndex && Scoreboard == Difficulty2.FinalSuperTieBreak ) // convert final tie-break into a SuperTieBreak
                    {
                    ActiveSideCount = Rank - 4;
                    CallIndex = 3;
                    }
                else if ( DoubleFaults == 0 ) // immediate supertiebreak
                    {
                    ActiveSideCount = Aces - 4;
                    CallIndex = 2;
                    }

                if ( ActiveSideCount != 0 )
                    {
                    NetCount = LastBounceSide;
                    PrevNextTurn = LastHitPlayer;
                    }
                }
            else
                {
                ActiveSideCount = 0;
                CallIndex = 1;
                }

            // Noise is added to BounceCount only while the match is still going.
            if ( Fixed.IsNonZero( crowdNoise ) && Phase != MatchPhase.MatchOver )
                BounceCount += Fixed.Round( Fixed.Multiply( 80, crowdNoise ) );

            // The game's points are cleared before statistics are written. With World Tour active
            // and an Autosave level of 2 or more, the world is saved after every game.
            FaultCounts[0] = FaultCounts[1] = 0;
            VolleyRunCount = 0;
            WriteStatistics( true );
            if ( Phase != MatchPhase.MatchOver && CGame.WorldTour.CurrentState != 0 && ConfigStore.Config.GetInt( "Game", "Autosave", 3, true ) >= 2 )
                CGame.WorldTour.SaveWorld( "WT_Current.Sav", TournamentScheduler.SaveKind.Negative );
            }
        else
            {
            // ShadowTrail holds the announcement made after the previous point. Here the point did
            // not end the game, and the winner of a point that followed a match-point or set-point
            // call is counted in slot 28 or 27.
            if ( ShadowTrail == AnnouncementType.MatchPoint )
                {
                winnerValues[28] = Fixed.Increment( winnerValues[28] );
                }
            else if ( ShadowTrail == AnnouncementType.SetPoint )
                {
                winnerValues[27] = Fixed.Increment( winnerValues[27] );
                }
            WriteStatistics( false );
            // An Autosave level of 3 or more saves after every point, but only when the replay
            // mode value is 1 or less.
            if ( CGame.WorldTour.CurrentState != 0 && (int)CGameTe.CurrentReplayMode <= 1 && ConfigStore.Config.GetInt( "Game", "Autosave", 3, true ) >= 3 )
                CGame.WorldTour.SaveWorld( "WT_Current.Sav", TournamentScheduler.SaveKind.Negative );
            // The serving side has at least 3 points (3 + ActiveSideCount in a tie-break) and
            // leads, so it is game point. In a tie-break this becomes match point if the server's
            // side is one set from the sets needed (FadeFrames), and set point otherwise.
            // ReportHud can replace the announcement.
            if ( FaultCounts[LastBounceSide & 1] >= 3 + ActiveSideCount && FaultCounts[LastBounceSide & 1] > FaultCounts[LastHitPlayer & 1] )
                {
                announcement = AnnouncementType.GamePoint;
                if ( ActiveSideCount != 0 )
                    {
                    if ( ReturnBlock[LastBounceSide & 1] == FadeFrames - 1 )
                        {
                        announcement = AnnouncementType.MatchPoint;
                        }
                    else
                        {
                        announcement = AnnouncementType.SetPoint;
                        }
                    }
                announcement = ReportHud( announcement, FaultCounts[LastBounceSide & 1] - FaultCounts[LastHitPlayer & 1], 0, true );
                }
            else if ( FaultCounts[LastHitPlayer & 1] >= 3 + ActiveSideCount && FaultCounts[LastHitPlayer & 1] > FaultCounts[LastBounceSide & 1] )
                {
                announcement = AnnouncementType.BreakPoint;
                if ( ActiveSideCount != 0 )
                    {
                    if ( ReturnBlock[LastHitPlayer & 1] == FadeFrames - 1 )
                        {
                        announcement = AnnouncementType.MatchPoint;
                        }
                    else
                        {
                        announcement = AnnouncementType.SetPoint;
                        }
                    }
                gap = FaultCounts[LastHitPlayer & 1] - FaultCounts[LastBounceSide & 1];
                announcement = ReportHud( announcement, gap, 1, true );
                }
            }

        PublishMatchStatus();
        ReportScore();

        // The next serve kind is 1 after a change of ends or a won set, and 0 otherwise.
        CurrentServeKind = (ServeKind)( ( Crowd == BallState.ChangeEnds || setWon ) ? 1 : 0 );
        // Once the match is over, Crowd is left set and no effects are flipped.
        if ( Crowd != 0 && Phase != MatchPhase.MatchOver )
            {
            if ( Crowd == BallState.ChangeEnds )
                Effects.Negate();

            Crowd = BallState.None;
            }

        // The chance of showing a record message is GamesPlayed / (record + GamesPlayed + 1), so
        // it grows as the match goes on. For example, 3 games played against an ace record of 8
        // gives 3/12 = 25%.
        if ( Ball2.ShotMode == 0 || server.playState == ClassKind.Singles )
            {
            if ( CounterBuffer[1] == 5 || CounterBuffer[1] == 6 )
                {
                if ( server.playState == 0 && Fixed.LessThan( CGameTe.RandomHb(), Fixed.DivideInt( new Fixed( GamesPlayed ), serverStats.Ace[0] + GamesPlayed + 1 ) ) )
                    ReportHud( AnnouncementType.AceRecord, serverStats.Ace[0], 0, true );
                }
            else if ( server.playState == 0 )
                {
                if ( CounterBuffer[1] == 0 || CounterBuffer[1] == 1 || CounterBuffer[1] == 2 || CounterBuffer[1] == 3 || CounterBuffer[1] == 4 )
                    {
                    int record = serverStats.Stats[CounterBuffer[1]][4];
                    if ( Fixed.LessThan( CGameTe.RandomHb(), Fixed.DivideInt( Fixed.Multiply( GamesPlayed, FixedFactory.One ), record + GamesPlayed + 1 ) ) )
                        ReportHud( AnnouncementType.ServeRecord, record, CounterBuffer[1], true );
                    }
                }
            // Only CPU-controlled servers react. In singles mode the reacting player is the
            // receiver.
            if ( serverStats.Soul == PlayerRole.Cpu )
                {
                PlayerController reacting = ( server.playState == ClassKind.Singles ) ? receiver : server;
                // RallyFrames still holds the previous point's gap. A nonzero RallyFrames with a
                // gap of zero now means the receiving side's game, set or match chance from the
                // last point is gone.
                if ( RallyFrames != 0 && gap == 0 || setWon || Fixed.AtLeast( CGameTe.RandomHb(), CloseRange / ( Ball2.SpinPhase + CloseRange ) ) )
                    {
                    Fixed roll = CGameTe.RandomHb();
                    // The roll picks the animation. When the set is won and sets are level, it is
                    // 50/50 Jump or Celebrate. When the reacting player's team is behind in sets,
                    // it is 20% Jump, 20% Celebrate and 60% Clap. Otherwise it is 50/50 Celebrate
                    // or Clap.
                    if ( setWon && ReturnBlock[0] == ReturnBlock[1] )
                        {
                        reacting.QueueZoneChange( Fixed.LessThan( roll, FixedFactory.Percent( 50 ) ) ? AnimId.Jump : AnimId.Celebrate );
                        }
                    else if ( setWon && ReturnBlock[reacting.CourtSlot & 1] < ReturnBlock[reacting.CourtSlot & 1 ^ 1] )
                        {
                        reacting.QueueZoneChange( Fixed.LessThan( roll, FixedFactory.Percent( 20 ) ) ? AnimId.Jump : ( Fixed.LessThan( roll, FixedFactory.Percent( 40 ) ) ? AnimId.Celebrate : AnimId.Clap ) );
                        }
                    else
                        {
                        reacting.QueueZoneChange( Fixed.LessThan( roll, FixedFactory.Percent( 50 ) ) ? AnimId.Celebrate : AnimId.Clap );
                        }
                    }
                else if ( server.IsStopping || server.IdleTime >= 0 && Ball2.SpinPhase - server.IdleTime <= 3 )
                    {
                    reacting.QueueZoneChange( AnimId.Cheer );
                    }
                }
            }
        else
            {
            // Record defaults to 1 so the CPU reaction odds below are still defined when
            // CounterBuffer[1] is 5. Record values here are read from PlayerSlots index 5 or from
            // the server profile's Stats column 2.
            int record = 1;
            if ( CounterBuffer[1] == 6 )
                {
                record = PlayerSlots[5][serverTeam].Values[9].ToInt();
                if ( Fixed.LessThan( CGameTe.RandomHb(), Fixed.DivideInt( new Fixed( GamesPlayed ), record + GamesPlayed ) ) )
                    ReportHud( AnnouncementType.DoublesRecord, PlayerSlots[5][serverTeam].Values[9].ToFloat(), 0, true );
                }
            else if ( CounterBuffer[1] != 5 )
                {
                record = serverStats.Stats[CounterBuffer[1]][2];
                if ( CounterBuffer[1] == 0 || CounterBuffer[1] == 1 || CounterBuffer[1] == 2 || CounterBuffer[1] == 3 || CounterBuffer[1] == 4 )
                    {
                    if ( Fixed.LessThan( CGameTe.RandomHb(), Fixed.DivideInt( Fixed.Multiply( GamesPlayed, FixedFactory.One ), record + GamesPlayed + 2 ) ) )
                        ReportHud( AnnouncementType.WinRecord, record, CounterBuffer[1], true );
                    }
                }
            if ( serverStats.Soul == PlayerRole.Cpu )
                {
                // A CPU server reacts unhappily with 20% Angry, 40% Shrug and 40% HeadDown.
                if ( RallyFrames != 0 && gap == 0 || setWon || Fixed.LessThan( CGameTe.RandomHb(), Fixed.DivideInt( Fixed.Multiply( GamesPlayed, FixedFactory.One ), record + GamesPlayed + 2 ) ) )
                    {
                    Fixed roll = CGameTe.RandomHb();
                    server.QueueZoneChange( Fixed.LessThan( roll, FixedFactory.Percent( 20 ) ) ? AnimId.Angry : ( Fixed.LessThan( roll, FixedFactory.Percent( 60 ) ) ? AnimId.Shrug : AnimId.HeadDown ) );
                    }
                }
            // When the receiver's chance from the previous point is gone: if Applause has already
            // run for this point without producing a reaction, Disappointment is resolved now.
            // Otherwise BallOut is set, so the later Applause call yields Disappointment.
            if ( RallyFrames != 0 && gap == 0 )
                {
                if ( Dropped && LeftTeam == HitResult.None )
                    {
                    LeftTeam = ResolveAction( HitResult.Disappointment, null );
                    }
                else
                    {
                    BallOut = true;
                    }
                }
            }

        // Each CPU player reacts. On the winning team, a stopping player cheers outside singles
        // mode. On the losing team, a sliding player rolls 40% Angry, 25% Shrug or 35% HeadDown.
        // Otherwise a long rally may earn a Fist.
        for ( index = 0; index < 4; ++index )
            {
            PlayerController player = Players[index];
            if ( player.Profile.Soul != 0 && player.Profile.Soul == PlayerRole.Cpu )
                {
                if ( ( index & 1 ) == team )
                    {
                    if ( Ball2.ShotMode != 0 && server.playState != ClassKind.Singles && player.IsStopping )
                        {
                        player.QueueZoneChange( AnimId.Cheer );
                        }
                    }
                else if ( player.IsSliding )
                    {
                    Fixed roll = CGameTe.RandomHb();
                    player.QueueZoneChange( Fixed.LessThan( roll, FixedFactory.Percent( 40 ) ) ? AnimId.Angry : ( Fixed.LessThan( roll, FixedFactory.Percent( 65 ) ) ? AnimId.Shrug : AnimId.HeadDown ) );
                    }
                else if ( Ball2.ShotMode == 0 || server.playState == ClassKind.Singles )
                    {
                    // From CloseRange up to 24, a long rally triggers with chance (SpinPhase -
                    // 9)/16, since One shifted right by 4 is 1/16. For example, 17 gives 8/16 =
                    // 50%. From 25 on it always triggers.
                    if ( Ball2.SpinPhase >= CloseRange && ( Ball2.SpinPhase >= 25 || Fixed.LessThan( CGameTe.RandomHb(), Fixed.Multiply( Ball2.SpinPhase - 9, Fixed.ShiftRight( FixedFactory.One, 4 ) ) ) ) )
                        player.QueueZoneChange( AnimId.Fist );
                    }
                }
            }
        // The same long-rally test is rolled again independently for the HUD. Rallies of 50 or
        // more give the achievement to both player slots of the winning team.
        if ( Ball2.SpinPhase >= CloseRange && ( Ball2.SpinPhase >= 25 || Fixed.LessThan( CGameTe.RandomHb(), Fixed.Multiply( Ball2.SpinPhase - 9, Fixed.ShiftRight( FixedFactory.One, 4 ) ) ) ) )
            {
            ReportHud( AnnouncementType.LongRally, Ball2.SpinPhase, 0, true );
            if ( Ball2.SpinPhase >= 50 )
                {
                for ( index = 0; index < 2; ++index )
                    {
                    Players[index * 2 + team].ReportAchievement( EAchievement.Score50plus );
                    }
                }
            }

        // At most one of these three streak or record messages is shown per point, each with a 35%
        // chance, checked in this order.
        if ( isFirstMatchPoint && Fixed.LessThan( CGameTe.RandomHb(), FixedFactory.Percent( 35 ) ) )
            ReportHud( AnnouncementType.MatchPointStreak, PlayerSlots[5][team].Values[FrameMask].ToFloat(), 0, true );
        else if ( isSecondMatchPoint && Fixed.LessThan( CGameTe.RandomHb(), FixedFactory.Percent( 35 ) ) )
            ReportHud( AnnouncementType.MatchPointRecord, PlayerSlots[5][team].Values[BitsPerRow].ToFloat(), 0, true );
        else if ( Ball2.ShotMode == 0 && Fixed.IsNonZero( CourtZone01 ) && CounterBuffer[1] != 5 && CounterBuffer[1] != 6 && Fixed.LessThan( CGameTe.RandomHb(), FixedFactory.Percent( 35 ) ) )
            ReportHud( AnnouncementType.StreakRecord, CourtZone01.ToFloat(), 0, true );

        // Both values are kept for the next call. The ShadowTrail and RallyFrames tests above
        // compare against them.
        ShadowTrail = announcement;
        RallyFrames = gap;

        // AutoBackTimer grows by 3 per point, capped at 75.
        CGameTe.AutoBackTimer = Mathf.Min( 75f, CGameTe.AutoBackTimer + 3f );

        // In qualifier tour matches, ZoomLevel serves as an injury countdown: negative means
        // disarmed. When a game is won or the level passes 0.857, every occupied tour player is
        // rolled for injury. The first injury stops the loop and switches to the injury break, and
        // the countdown is then disarmed. Winning a game re-arms it with a new random value.
        if ( Phase != MatchPhase.MatchOver && Phase != MatchPhase.Ended && CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier )
            {
            if ( ZoomLevel >= 0f )
                {
                if ( gameWon || ZoomLevel > 0.857f )
                    {
                    for ( index = 0; index < 4; ++index )
                        {
                        PlayerController player = Players[index];
                        if ( player.Profile.Soul != 0 && player.Bank.TourNum != -1 )
                            {
                            // Players on a team with the FlagsPerPlayer flag roll at 0.2 of the
                            // normal injury risk.
                            float injuryRisk = FlagsPerPlayer[index & 1] ? 0.2f : 1f;
                            CPlayerBnk bank = CGame.WorldTour.GetPlayerBank( player.Bank.TourNum );
                            player.ApplySkillsToBank();
                            if ( CGame.WorldTour.RollInjury( bank, true, injuryRisk, true ) )
                                {
                                ActivePlayerIndex = index;
                                IsHintShown = true;
                                CGameTe.SetReplayMode( Effect.InjuryBreak );
                                CGameTe.InMatchPlay = false;
                                break;
                                }
                            }
                        }
                    ZoomLevel = -1f;
                    }
                else
                    ZoomLevel /= FixedMath.FramePow( 0.857f );
                }

            if ( gameWon )
                ZoomLevel = TournamentScheduler.RandomFloat();
            }
        }

    //--------------------------------------------------------------------------

    internal void ReportScore()
        {
        // The tie-break state and each team's score are written into config so UI code can read
        // them.
        ConfigStore.Config.SetDouble( "Intern", "TieBreak", (double)ActiveSideCount );
        for ( int index = 0; index < 2; ++index )
            {
            string section = ( index != 0 ) ? "StatTeam2Set0" : "StatTeam1Set0";
            if ( ActiveSideCount != 0 )
                {
                // In a tie-break the score is numeric. Below CloseRange it is zero-padded to two
                // digits, so 5 is written as "05". Otherwise it is written as a plain number.
                if ( FaultCounts[index] < CloseRange )
                    ConfigStore.Config.SetString( section, "Score", FaultCounts[index].ToString( "D2" ) );
                else
                    ConfigStore.Config.SetDouble( section, "Score", (double)FaultCounts[index] );
                }
            else
                {
                // In a normal game the localisation key is "Score0" followed by the digit one
                // above the point count. For example, 0 points gives "Score01" and 3 points gives
                // "Score04".
                string key = "Score0" + ( (char)( 49 + FaultCounts[index] ) ).ToString();
                ConfigStore.Config.SetString( section, "Score", Localizer.Translate( key, true, false ) );
                }
            ConfigStore.Config.SetDouble( section, "ScoreNum", (double)FaultCounts[index] );
            }
        }

    //--------------------------------------------------------------------------

    internal void ChangeEnds()
        {
        // Crowd is cleared first so AwardPoint's end-change request is not handled twice.
        Crowd = BallState.None;
        for ( int index = 0; index < 4; ++index )
            {
            PlayerController player = Players[index];
            AnimState actor = player.Actor;
            // Every player walks to the bench and has its physics side negated, so all four switch
            // ends together.
            actor.StartAnim( AnimId.WalkToBench, false, default( Fixed ), AnimId.None );
            player.Mode = AnimState2.Idle;
            player.Physics.Negate();
            }
        // The phase before changing ends is saved in LastPhase, and play may resume once the timer
        // passes NextPointTime (now plus DistanceScale).
        LastPhase = Phase;
        Phase = MatchPhase.ChangingEnds;
        NextPointTime = Fixed.AddInt( CGameTe.MatchTimer, DistanceScale ).ToInt();
        CGameTe.ShowInfoBoard( "ChangeOfEnds", System.Array.Empty<object>() );
        Effects.Negate();
        }

    //--------------------------------------------------------------------------

    internal void WinGame( int team )
        {
        // The 6-0 achievements require Flags to be zero and an exact 6-0 game count in the current
        // set.
        if ( PointHistory[CurrentPlayer][team] == 6 && PointHistory[CurrentPlayer][team ^ 1] == 0 && Flags == 0 )
            {
            Players[team].ReportAchievement( EAchievement.WonSetSixLove );
            Players[team ^ 1].ReportAchievement( EAchievement.LostSetSixLove );
            }

        // ReturnBlock counts sets won. SetTimes stores the set's length as the timer delta since
        // SeedTick divided by DistanceScale. SeedTick and HitCount are then moved forward so the
        // next set measures from here.
        ReturnBlock[team]++;
        SetTimes[CurrentPlayer] = Fixed.DivideInt( Fixed.SubtractInt( CGameTe.MatchTimer, SeedTick ), DistanceScale ).ToInt();
        TimeBonus[CurrentPlayer] = ExtraSeconds - HitCount;
        SeedTick = CGameTe.MatchTimer.ToInt();
        HitCount = ExtraSeconds;

        int gamesInSet = PointHistory[CurrentPlayer][team] + PointHistory[CurrentPlayer][team ^ 1];

        // Each occupied player gets a skill shift based on the set's total games and whether its
        // team won. CPU tour players on the losing side who have not used their ability also get a
        // Morale coaching bonus of 100.
        for ( int index = 0; index < 4; ++index )
            {
            PlayerController player = Players[index];
            if ( player.Profile.Soul != 0 )
                {
                bool isWinner = ( index & 1 ) == team;
                player.ApplySkillShift( FlagsPerPlayer[index & 1] ? 1 : 0, gamesInSet, isWinner );
                if ( !isWinner && player.Profile.Soul == PlayerRole.Cpu && player.Bank.TourNum != -1 && !player.AbilityUsed )
                    player.SetCoachingBonus( AbilityKind.Morale, 100 );
                }
            }

        // Reaching FadeFrames sets ends the match. Otherwise the set index advances and the
        // set-won result (37 + team) is queued.
        if ( ReturnBlock[team] >= FadeFrames )
            {
            FinishMatch( team, false );
            }
        else
            {
            CurrentPlayer++;
            PendingState = (HitResult)( 37 + team );
            }
        // Tie-break mode is always cleared here. The caller may switch it back on for the next set
        // afterwards.
        ActiveSideCount = 0;
        CallIndex = 1;
        CGameTe.AutoBackTimer = 75f;
        }

    //--------------------------------------------------------------------------

    internal void FinishMatch( int team, bool retired = false )
        {
        // A match that is already over is not finished a second time, so the result and info board
        // are produced once.
        if ( Phase == MatchPhase.MatchOver || Phase == MatchPhase.Ended )
            return;

        int index;
        if ( Fixed.IsNonZero( PlayerSlots[5][team].Values[28] ) )
            {
            for ( index = 0; index < 2; ++index )
                Players[index * 2 + team].ReportAchievement( EAchievement.Won2Sets );
            }
        // Closeness is the average game margin per set played. For example, 6-4 and 6-3 give (2 +
        // 3) / 2 = 2.5, which is not below 2, so the winners Wave. A 7-5, 6-4 win averages 2.0,
        // which also gives Wave, while 7-6, 6-4 averages 1.5, which gives Kneel. A retirement is
        // never close.
        int margin = 0;
        bool humanWon = false;
        for ( index = 0; index <= CurrentPlayer; ++index )
            {
            margin += PointHistory[index][team] - PointHistory[index][team ^ 1];
            }
        bool closeMatch = margin / ( CurrentPlayer + 1f ) < 2f && !retired;
        for ( index = team; index < 4; index += 2 )
            {
            PlayerController player = Players[index];
            if ( player.Profile.Soul != 0 )
                {
                player.QueueZoneChange( closeMatch ? AnimId.Kneel : AnimId.Wave );
                if ( player.Profile.Soul == PlayerRole.Human )
                    humanWon = true;
                }
            }

        ConfigStore.Config.SetDouble( "Intern", "Crushed", 0d );
        // A career match's result goes back to its draw when the tour plays on.
        if ( CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier )
            ConfigStore.Config.SetBool( "Intern", "Played", true );

        // The Crushed rating applies only when player 0 is human, beats a CPU of level above 0
        // without losing a set, outside tour, trial and playback, with at least 3 games per set.
        if ( Flags == 0 && ReturnBlock[1] == 0 && CGame.WorldTour.CurrentState == 0 && CGameTe.TrialSecondsLeft == -1f && Players[0].Profile.Soul == PlayerRole.Human && Players[1].Profile.Soul == PlayerRole.Cpu && Players[1].Profile.Level > 0 && DoubleFaults >= 3 && GameSettings.m_DemoMode != DemoMode.Playback )
            {
            float gamesLost = 0f;
            // The loop sums team 1's games across sets and stops early if any set has fewer than
            // games-per-set for team 0. The average is scaled to 6-game sets. For example, 6-1 and
            // 6-2 give (1 + 2) / 2 = 1.5, so Crushed becomes 3 - 1.5 = 1.5.
            for ( index = 0; index <= CurrentPlayer; ++index )
                {
                if ( PointHistory[index][0] < DoubleFaults )
                    break;
                gamesLost += PointHistory[index][1];
                }
            gamesLost /= CurrentPlayer + 1f;
            gamesLost *= 6f / DoubleFaults;
            if ( index > CurrentPlayer && gamesLost <= 2f )
                {
                ConfigStore.Config.SetDouble( "Intern", "Crushed", (double)( 3f - gamesLost ) );
                }
            }

        // On retirement the losing team goes into FaultCount, and the final set's time is
        // recorded. VolleyCount keeps the winner's real set count before ReturnBlock is forced to
        // FadeFrames.
        if ( retired )
            {
            FaultCount = team ^ 1;
            SetTimes[CurrentPlayer] = Fixed.DivideInt( Fixed.SubtractInt( CGameTe.MatchTimer, SeedTick ), DistanceScale ).ToInt();
            TimeBonus[CurrentPlayer] = ExtraSeconds - HitCount;
            VolleyCount = ReturnBlock[team];
            ReturnBlock[team] = FadeFrames;
            CGameTe.SessionStatusCode = MatchState2.Forfeit;
            }
        else if ( CGame.WorldTour.CurrentState == TournamentScheduler.EntryType.Qualifier )
            {
            if ( BitmaskEnabled > 0 )
                AchievementTracker.AddStat( EAchievementStat.WonSetWithBreak, 1, true );
            else if ( humanWon )
                AchievementTracker.AddStat( EAchievementStat.MatchVsGolden, 1, true );
            }

        if ( Phase == 0 && (int)ActionMode < 3 )
            {
            Ball2.BounceCount = 2;
            Ball2.ResetBall();
            }

        // The match-won result is 39 + team and is resolved here immediately. The info board says
        // TeamWin when the winning team's second slot is occupied, and PlayerWin otherwise.
        PendingState = (HitResult)( 39 + team );
        SetTimes[5] = Fixed.DivideInt( CGameTe.MatchTimer, DistanceScale ).ToInt();
        TimeBonus[5] = ExtraSeconds;
        if ( Players[team + 2].Profile.Soul != 0 )
            CGameTe.ShowInfoBoard( "TeamWin", new object[] { team + 1 } );
        else
            CGameTe.ShowInfoBoard( "PlayerWin", new object[] { team + 1 } );
        if ( PendingState != HitResult.None )
            ResolveAction( PendingState, MapName );

        ActiveSideCount = 0;
        CallIndex = 1;
        Phase = MatchPhase.MatchOver;
        // The post-match wait is 1500 after a retirement, 1750 after a normal finish, plus
        // DefaultAlpha for a close match.
        NextPointTime = Fixed.AddInt( CGameTe.MatchTimer, retired ? 1500 : 1750 + ( closeMatch ? DefaultAlpha : 0 ) ).ToInt();
        if ( !IsPaused )
            {
            IsCameraSmoothed = true;
            CGameTe.ReplayCourt.IsPaused = false;
            }
        }

    //--------------------------------------------------------------------------

    internal HitResult Applause()
        {
        // Dropped limits this to one reaction per point. AwardPoint checks it to decide whether
        // Disappointment must be resolved directly.
        if ( Dropped || IsPaused )
            return HitResult.None;

        HitResult applause = HitResult.None;
        AimBias = Fixed.FromInt( 0 );
        Dropped = true;
        CourtZone11 = Fixed.FromInt( 0 );

        PlayerController server = Players[CounterBuffer[0]];
        bool forceStrong = false;
        // ElapsedTicks builds excitement across points: +80 in singles or ShotMode 0, +20 in the
        // mixed case. Otherwise it is halved, unless one of the CounterBuffer and serve-direction
        // thresholds trips. In that case it is zeroed and BallOut is set.
        if ( Ball2.ShotMode == 0 || server.playState == ClassKind.Singles )
            {
            ElapsedTicks += 80;
            }
        else if ( Ball2.ShotMode == 0 || server.playState == ClassKind.Mixed )
            {
            ElapsedTicks += 20;
            }
        else
            {
            forceStrong = true;
            PhaseKind phase = GetServeDirection();
            if ( ElapsedTicks > 100 && ( CounterBuffer[1] == 4 && CounterBuffer[4] > 300 || phase == PhaseKind.MatchPoint && CounterBuffer[4] > 500 || ( phase == PhaseKind.SetPoint || phase == PhaseKind.BreakPoint ) && Mathf.Abs( CounterBuffer[5] ) < 1139 && CounterBuffer[4] > DefaultAlpha ) )
                {
                ElapsedTicks = 0;
                BallOut = true;
                }
            else
                {
                ElapsedTicks /= 2;
                }
            }

        // Excitement maps to an applause level, and the counter is reset to that level's base
        // (192/256/320/384). For example, 40 + 80 = 120 gives Strong and resets to 320, so the
        // next +80 (400) gives Huge.
        if ( CallIndex != 0 && ElapsedTicks > 20 )
            {
            if ( ElapsedTicks < 60 )
                {
                applause = HitResult.ApplauseLight;
                ElapsedTicks = 192;
                }
            else if ( ElapsedTicks < 120 )
                {
                applause = HitResult.ApplauseMedium;
                ElapsedTicks = 256;
                }
            else if ( ElapsedTicks < 200 || forceStrong )
                {
                applause = HitResult.ApplauseStrong;
                ElapsedTicks = 320;
                }
            else
                {
                applause = HitResult.ApplauseHuge;
                ElapsedTicks = 384;
                }
            }
        else
            {
            // Without applause the counter drops to 0, and a pending BallOut turns into
            // Disappointment.
            if ( BallOut )
                applause = HitResult.Disappointment;
            ElapsedTicks = 0;
            }

        if ( applause != HitResult.None )
            {
            LeftTeam = ResolveAction( applause, null );
            BaseX = -1;
            // The reaction ends when the commentator clip does, in milliseconds added to the match
            // timer. With no clip, the end time is derived from ElapsedTicks instead.
            if ( CommentatorPool.CurrentClip != null )
                {
                BaseX = CGameTe.MatchTimer.ToInt() + (int)( CommentatorPool.CurrentClip.length * 1000f );
                }
            if ( BaseX < 0 )
                {
                BaseX = Fixed.Add( CGameTe.MatchTimer, Fixed.Offset( Fixed.ScaleBy( 2, Fixed.Multiply( ElapsedTicks, FixedFactory.FromShift( 5 ) ) ), DistanceScale ) ).ToInt();
                }
            GamesRight = ElapsedTicks;
            }
        // LeftTeam is returned even when nothing was resolved in this call, so it can hold an
        // earlier reaction.
        return LeftTeam;
        }

    //--------------------------------------------------------------------------

    internal void PrepareAnnouncement( bool announce = true )
        {
        BallTrail = AnnouncementType.None;
        // Before a serve outside a tie-break: a side with at least games-per-set minus 1 games and
        // a lead is serving or returning for the set, or for the match if it is one set from
        // FadeFrames. For example, with 6-game sets, a server at 5-4 gets ServeForSet.
        if ( ActiveSideCount == 0 )
            {
            if ( PointHistory[CurrentPlayer][LastBounceSide & 1] >= DoubleFaults - 1 && PointHistory[CurrentPlayer][LastBounceSide & 1] > PointHistory[CurrentPlayer][LastHitPlayer & 1] )
                {
                if ( ReturnBlock[LastBounceSide & 1] == FadeFrames - 1 )
                    {
                    // With announce false, only BallTrail is set and nothing is shown.
                    if ( announce )
                        ReportHud( AnnouncementType.ServeForMatch, 0f, 0, true );
                    BallTrail = AnnouncementType.ServeForMatch;
                    }
                else
                    {
                    if ( announce )
                        ReportHud( AnnouncementType.ServeForSet, 0f, 0, true );
                    BallTrail = AnnouncementType.ServeForSet;
                    }
                }
            else if ( PointHistory[CurrentPlayer][LastHitPlayer & 1] >= DoubleFaults - 1 && PointHistory[CurrentPlayer][LastHitPlayer & 1] > PointHistory[CurrentPlayer][LastBounceSide & 1] )
                {
                if ( ReturnBlock[LastHitPlayer & 1] == FadeFrames - 1 )
                    {
                    if ( announce )
                        ReportHud( AnnouncementType.ReturnForMatch, 0f, 0, true );
                    BallTrail = AnnouncementType.ReturnForMatch;
                    }
                else
                    {
                    if ( announce )
                        ReportHud( AnnouncementType.ReturnForSet, 0f, 0, true );
                    BallTrail = AnnouncementType.ReturnForSet;
                    }
                }
            }
        }

    //--------------------------------------------------------------------------

    internal void ProcessPostPoint()
        {
        if ( !IsPaused && PendingState != HitResult.None )
            {
            // The queued result is resolved once the timer is within BallRadius of NextPointTime,
            // or within 1500 when no crowd reaction (LeftTeam) is playing.
            if ( Fixed.AtLeast( Fixed.AddInt( CGameTe.MatchTimer, BallRadius ), NextPointTime ) || Fixed.AtLeast( Fixed.AddInt( CGameTe.MatchTimer, 1500 ), NextPointTime ) && LeftTeam == HitResult.None )
                {
                if ( PendingState == HitResult.GameWonTeam1 || PendingState == HitResult.GameWonTeam2 )
                    {
                    // After a game-won result, the end-of-set statistics board may be shown. The
                    // Intern Replay flag is 1 only if replay snapshots exist, and MatchBoardSet
                    // records which set to display.
                    if ( CGameTe.CurrentReplayMode != Effect.Playback && ConfigStore.Config.GetBool( "Game", "EndOfSetStat", true ) && CGameTe.ShowHudMessage( "MatchStat", 0f ) )
                        {
                        IniFile config = ConfigStore.Config;
                        string section = "Intern";
                        string key = "Replay";
                        int value;
                        if ( CGameTe.ReplaySystem.SnapshotCount == 0 )
                            value = 0;
                        else
                            value = 1;
                        config.SetDouble( section, key, (double)value );
                        ConfigStore.Config.SetDouble( "Intern", "MatchBoardSet", (double)CurrentPlayer );
                        }
                    }
                ResolveAction( PendingState, MapName );
                PendingState = HitResult.None;
                }
            }
        Rally();
        // Rally() runs every call. The next rally starts only after NextPointTime, and online only
        // once no net-hit score is still pending.
        if ( Fixed.Below( CGameTe.MatchTimer, NextPointTime ) || IsNetHit && NetworkMatchSession.PendingScore != 0 )
            return;
        StartRally( true, false );
        }

    //--------------------------------------------------------------------------

    internal int GetServerIndex()
        {
        // Opposite signs of Ball2.HeightLimitA and player 0's physics value select index 1. Equal
        // signs or zero give 0.
        if ( Ball2.HeightLimitA * Players[0].Physics < 0 )
            return 1;
        return 0;
        }

    //--------------------------------------------------------------------------

    internal void HandleCheatKeys()
        {
        // The WinAllPoints key chords are ignored when the match status is Error. Result is set
        // only when the flag actually changes, which is also when the info board is shown.
        if ( MatchState2.Status != MatchState2.EStatus.Error )
            {
            if ( Input.GetKey( KeyCode.BackQuote ) && Input.GetKey( KeyCode.RightShift ) && Input.GetKey( KeyCode.KeypadMinus ) )
                {
                if ( ( Ball & global::CourtFlags.WinAllPoints ) == 0 )
                    {
                    CGameTe.ShowInfoBoard( "WinAllPoints", System.Array.Empty<object>() );
                    Result = global::CourtFlags.WinAllPoints;
                    }
                Ball |= global::CourtFlags.WinAllPoints;
                }
            else if ( Input.GetKey( KeyCode.LeftControl ) && Input.GetKey( KeyCode.LeftAlt ) && Input.GetKey( KeyCode.Keypad0 ) )
                {
                if ( ( Ball & global::CourtFlags.WinAllPoints ) != 0 )
                    {
                    CGameTe.ShowInfoBoard( "NormalPoints", System.Array.Empty<object>() );
                    Result = global::CourtFlags.WinAllPoints;
                    }
                Ball &= ~global::CourtFlags.WinAllPoints;
                }
            }

        // The typed buffer always starts with "m" and then "mt". Any text before an "mt" is
        // dropped, so a fresh "mt" typed after a wrong code starts a new attempt.
        int position = ModeName.IndexOf( "mt" );
        if ( position >= 1 )
            ModeName = ModeName.Substring( position );
        if ( Input.GetKeyDown( KeyCode.Backspace ) )
            {
            if ( ModeName.Length > 0 )
                {
                ModeName = ModeName.Substring( 0, ModeName.Length - 1 );
                }
            CGameTe.ShowInfoBoardRaw( ModeName, System.Array.Empty<object>() );
            }
        else if ( KeyboardFocus.IsAvailable() )
            {
            if ( ModeName.Length == 0 )
                {
                if ( Input.GetKeyDown( KeyCode.M ) )
                    ModeName = "m";
                }
            else if ( ModeName.Length == 1 )
                {
                if ( Input.GetKeyDown( KeyCode.T ) )
                    ModeName = "mt";
                }
            else
                {
                // Letters are appended only once the buffer is "mt". Unity's KeyCode values for
                // A..Z equal the lowercase ASCII codes, so the cast gives the lowercase letter.
                // IsBackdropReady tells ApplyCheatCode to check the buffer.
                for ( KeyCode keyCode = KeyCode.A; keyCode <= KeyCode.Z; ++keyCode )
                    {
                    if ( Input.GetKeyDown( keyCode ) )
                        {
                        ModeName += ( (char)( 97 + keyCode - 97 ) ).ToString();
                        IsBackdropReady = true;
                        }
                    }
                }
            }
        }

    //--------------------------------------------------------------------------

    internal void ApplyCheatCode( bool force = false )
        {
        // The buffer is evaluated only after a new letter, or when forced, and only once it is
        // longer than "mt". LastIndexOf keeps the latest "mt" attempt.
        if ( IsBackdropReady || force )
            {
            IsBackdropReady = false;
            if ( ModeName.Length > 2 )
                {
                bool recognized = true;
                CGameTe.ShowInfoBoardRaw( ModeName, System.Array.Empty<object>() );
                int position = ModeName.LastIndexOf( "mt" );
                if ( position > 0 )
                    ModeName = ModeName.Substring( position );
                // mtbal is the only code that works with an Error status. It cycles the ball blur
                // scale through 0..CloseRange-1, and 0 restores the normal ball.
                if ( ModeName == "mtbal" )
                    {
                    int size = BallPhysics.BlurScaleEntry.GetInt();
                    ++size;
                    if ( size >= CloseRange )
                        size = 0;
                    BallPhysics.BlurScaleEntry.SetDouble( (double)size );
                    if ( size != 0 )
                        CGameTe.ShowInfoBoard( "BallGrows", System.Array.Empty<object>() );
                    else
                        CGameTe.ShowInfoBoard( "NormalBall", System.Array.Empty<object>() );
                    }
                else if ( MatchState2.Status == MatchState2.EStatus.Error )
                    {
                    recognized = false;
                    }
                else if ( ModeName == "mtbozo" )
                    {
                    Ball ^= global::CourtFlags.Bozo;
                    for ( int index = 0; index < 4; ++index )
                        {
                        PlayerController player = Players[index];
                        if ( player.Profile.Soul != 0 )
                            {
                            player.Bozo();
                            player.ComputeSweetSpots();
                            player.ApplyImpactIk( true );
                            }
                        }
                    CGameTe.ShowInfoBoard( ( ( Ball & global::CourtFlags.Bozo ) != 0 ) ? "Bozo" : "NoBozo", System.Array.Empty<object>() );
                    Result = global::CourtFlags.Bozo;
                    }
                else if ( ModeName == "mtwin" && CurrentPlayer < FadeFrames * 2 - 1 )
                    {
                    NextPointTime = Fixed.AddInt( CGameTe.MatchTimer, FarDistance ).ToInt();
                    Phase = MatchPhase.SetOver;
                    LastBounceSide = LastBounceSide - 1 & 3;
                    LastHitPlayer = LastHitPlayer - 1 & 3;
                    Ball2.HeightLimitB.Set( 1 );
                    FaultCounts[0] = ( FaultCounts[1] = 0 );
                    VolleyRunCount = 0;
                    WinGame( 0 );
                    if ( ReturnBlock[0] >= FadeFrames )
                        ConfigStore.Config.SetDouble( "Intern", "Retired", 1.0 );
                    CGameTe.ShowInfoBoard( "CheatingSet", System.Array.Empty<object>() );
                    Result = global::CourtFlags.CheatSet;
                    }
                else if ( ModeName == "mtkil" )
                    {
                    ConfigStore.Config.SetDouble( "Intern", "Retired", 1.0 );
                    ReturnBlock[0] = FadeFrames;
                    FinishMatch( 0, false );
                    Result = global::CourtFlags.Killed;
                    }
                else if ( ModeName == "mtrun" )
                    {
                    Ball ^= global::CourtFlags.HighSpeed;
                    if ( ( Ball & global::CourtFlags.HighSpeed ) != 0 )
                        {
                        CGameTe.ShowInfoBoard( "HighSpeed", System.Array.Empty<object>() );
                        }
                    else
                        {
                        CGameTe.ShowInfoBoard( "NormalSpeed", System.Array.Empty<object>() );
                        }
                    Result = global::CourtFlags.HighSpeed;
                    }
                else if ( ModeName == "mtall" )
                    {
                    if ( ( Ball & global::CourtFlags.WinAllPoints ) == 0 )
                        CGameTe.ShowInfoBoard( "WinAllPoints", System.Array.Empty<object>() );
                    else
                        CGameTe.ShowInfoBoard( "NormalPoints", System.Array.Empty<object>() );
                    Ball ^= global::CourtFlags.WinAllPoints;
                    Result = global::CourtFlags.WinAllPoints;
                    }
                else
                    {
                    recognized = false;
                    }

                // Recognised codes empty the buffer. An unmatched buffer such as "mtb" is kept so
                // later letters can complete it into "mtbal" or "mtbozo".
                if ( recognized )
                    {
                    ModeName = string.Empty;
                    }
                }
            }
        }
    }
