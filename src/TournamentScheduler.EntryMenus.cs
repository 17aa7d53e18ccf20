/*
 * Fills script-facing menu data for tournament entries, doubles-partner candidates and save slots
 * by writing values into sections of ConfigStore.Config or into the argument list of a ScriptHost
 * call. WriteEntryOptions reads one tournament and, when given, one player, then writes planning,
 * ranking, injury, fee, last-result and play-status keys; GetLastResultCode supplies the
 * last-result value. FillDoublesPartners and FillPartnerCandidates mark chosen candidates through
 * SetCompetFlag, which sets Compet[type].IsVeteran. Both methods clear those marks first and later
 * skip any player already marked, so the mark also blocks duplicates. When too few candidates are
 * found, each method calls itself again with wider settings. SaveGameSlots lists save files into
 * numbered sections, and ResolveWeekRound walks the per-week tournament lists built by
 * FillTournamentList.
 */
using System.IO;
using UnityEngine;


internal partial class TournamentScheduler
{
    //---------------------------------------------------------------------------
    // Name : WriteEntryOptions ()
    //---------------------------------------------------------------------------
    internal void WriteEntryOptions( int eNum, int tNum, string entryName, bool forceCancel = false )
    {
        // Get nEntry
        IniFile.CSection nEntry = ConfigStore.Config.emr( entryName, true, false );


        // BnkNum is written before the early exit, so even an empty entry (eNum -1) tells the menu
        // which tournament it shows.
        nEntry.emh( "BnkNum", eNum, ConfigStore.Config );

        // -1 means no tournament. Only BnkNum and CanTogglePlanning are written and every other
        // key keeps whatever the section already held.
        if ( eNum == -1 )
        {
            nEntry.emi( "CanTogglePlanning", true, ConfigStore.Config );

            return;
        }


        // Get bnk/eBnk
        TournamentInfo bnk  = SetCurrentEntry( eNum );
        // The tournament's Category indexes Categories. The category supplies rules, tour, colour
        // and LevelInfo, and LevelInfo picks most branches below.
        CategoryInfo   eBnk = Categories[(int)bnk.Category];


        // eBnk data
        nEntry.emg( "Type", eBnk.Rules.dnn( false ), ConfigStore.Config );
        nEntry.emh( "TypeRank", (sbyte)eBnk.TypeRank, ConfigStore.Config );
        nEntry.emh( "Junior", (sbyte)eBnk.Tour, ConfigStore.Config );
        nEntry.emh( "Color", eBnk.Color, ConfigStore.Config );



        // tBnk data
        CAssert.Check( tNum < PlayerCount2, "" );
        // An out-of-range player index fails the assertion and is then treated as "no player", so
        // the player-specific block is skipped instead of indexing past PlayerCount2.
        if ( tNum >= PlayerCount2 )
            tNum = -1;


        if ( tNum != -1 )
        {
            // tBnk
            Competitor             tBnk   = GetPlayerAt( tNum, -1 );
            CoachState.PlayerState tEntry = GetZoneCell( tBnk );


            // PlannedFlags is a field, not a local. Index 0 is singles and index 1 is doubles.
            // Each is true when the player's planned tournament for this tournament's week in that
            // competition is this one. The doubles loop below reads the other competition's flag
            // through i ^ 1.
            PlannedFlags[0] = ( GetTournamentForWeek( tBnk, bnk.Week, 0 ) == eNum );
            PlannedFlags[1] = ( GetTournamentForWeek( tBnk, bnk.Week, 1 ) == eNum );

            nEntry.emi( "SinglePlanned", PlannedFlags[0], ConfigStore.Config );
            nEntry.emi( "DoublePlanned", PlannedFlags[1], ConfigStore.Config );

            // Set only when the player's entry for the previous week is a tournament with a
            // DrawSeeds value of 2. It keeps the planning window from unlocking toggles and keeps
            // planReset from being set.
            bool lockedByPrevious = false;


            //Update planned status
            if ( !PlannedFlags[0] && !PlannedFlags[1] )
            {
                // The previous week wraps at the year start. Week 1 looks at week 52, and week 10
                // looks at week 9.
                int startWeek = ( bnk.Week > 1 ) ? ( bnk.Week - 1 ) : 52;

                CoachState.PlayerState.TournamentEntry entryData = tEntry.Tournaments[startWeek];

                if ( entryData.Single || entryData.Double )
                {
                    if ( entryData.Tournament != -1 )
                    {
                        TournamentInfo bnk2 = SetCurrentEntry( entryData.Tournament );

                        // Writing 2 through emh overwrites the boolean SinglePlanned/DoublePlanned
                        // values written just above with a third state.
                        if ( ( bnk2.DrawSeeds[0] == 2 ) ||
                             ( bnk2.DrawSeeds[1] == 2 ) )
                        {
                            lockedByPrevious = true;
                            nEntry.emh( "SinglePlanned", 2, ConfigStore.Config );
                            nEntry.emh( "DoublePlanned", 2, ConfigStore.Config );
                        }
                    }
                }
            }



            // Check planning
            int tournamentWeek = bnk.Week;
            int currentWeek    = this.Calendar.ShownWeek;
            bool planReset     = false;

            // Near the year end, weeks from the start of the next year are shifted by 52 so they
            // compare correctly. With currentWeek 50, a tournament in week 1 becomes 53 and one in
            // week 2 becomes 54.
            if ( ( currentWeek + 4 ) > 52 )
            {
                if ( tournamentWeek < currentWeek )
                {
                    tournamentWeek += 52;
                }
            }

            // The window covers the shown week and the next three. With currentWeek 50 that is 50
            // to 53, so shifted week 53 (week 1) is inside and 54 (week 2) is outside.
            bool outOfRange = ( tournamentWeek >= ( currentWeek + 4 ) ) || ( tournamentWeek < currentWeek );

            // Toggles are allowed when forced, or when the tournament is outside the four-week
            // window and no previous-week lock applies. Inside the window they are written as 0.
            if ( ( forceCancel ) ||
                 ( outOfRange && !lockedByPrevious ) )
            {
                // CanTogglePlanning
                nEntry.emi( "CanTogglePlanning", true, ConfigStore.Config );
                nEntry.emi( "CanTogglePlanningS", true, ConfigStore.Config );
                nEntry.emi( "CanTogglePlanningD", true, ConfigStore.Config );
            }
            else
            {
                // planReset marks an in-window tournament the player is not currently tied to
                // (Rating differs from eNum), outside the CountryCup and DoubleElimination kinds
                // and with no lock. It switches on the cancel fees and the planned-reset status
                // below.
                if ( ( tBnk.Rating != eNum ) &&
                     ( eBnk.LevelInfo != CategoryKind.CountryCup ) &&
                     ( eBnk.LevelInfo != CategoryKind.DoubleElimination ) &&
                     !lockedByPrevious )
                {
                    planReset = true;
                }

                nEntry.emh( "CanTogglePlanning", 0, ConfigStore.Config );
                nEntry.emh( "CanTogglePlanningS", 0, ConfigStore.Config );
                nEntry.emh( "CanTogglePlanningD", 0, ConfigStore.Config );
            }

            //Injured
            int injured = GetInjuryRest( tBnk.TourNum, true, true );
            // The rest value from GetInjuryRest is collapsed into a 0/1 flag that says whether
            // this tournament's week falls inside the rest period.
            if ( injured > 0 )
            {
                // Integer division by 7 turns the rest value into a whole number of weeks added to
                // the shown week. For example, 20 gives 2 extra weeks and 6 gives none.
                int endOfInjured = currentWeek + injured / 7;

                // The second test handles a rest that runs past week 52. With currentWeek 50 and a
                // rest of 21, endOfInjured is 53, so a week-1 tournament (1 <= 53 - 52) counts as
                // covered.
                if ( ( bnk.Week >= currentWeek && bnk.Week <= endOfInjured ) ||
                     ( bnk.Week < currentWeek && endOfInjured > 52 && bnk.Week <= ( endOfInjured - 52 ) ) )
                {
                    injured = 1;
                }
                else injured = 0;
            }
            else injured = 0;

            nEntry.emh( "Injured", injured, ConfigStore.Config );


            // A partner is requested for every category kind except CountryCup, DoubleElimination
            // and Consolation.
            nEntry.emi( "NeedParter", eBnk.LevelInfo != CategoryKind.CountryCup && eBnk.LevelInfo != CategoryKind.DoubleElimination && eBnk.LevelInfo != CategoryKind.Consolation, ConfigStore.Config );

            for ( int i = 0; i < 2; i++ )
            {
                string playerName = ( i != 0 ) ? "DoubleRank" : "SingleRank";

                // SINGLE/DOUBLE
                float cnl = ( planReset ) ? ( bnk.Gain[(int)bnk.NbRound[i]] / 2.0f ) : 0f;
                if ( i == 1 ) cnl *= 0.2f;

                nEntry.emh( ( i != 0 ) ? "CancelFeeD" : "CancelFeeS", Mathf.Floor( cnl ), ConfigStore.Config );

                // The rank key uses codes 0 to 5. 5 means planned but resettable, 4 means the
                // doubles partner is in a last-year case, and 0 to 3 come from the rank comparison
                // below.
                if ( PlannedFlags[i] )
                {
                    if ( planReset )
                    {
                        nEntry.emh( ( i != 0 ) ? "CanTogglePlanningD" : "CanTogglePlanningS", 2, ConfigStore.Config );
                        nEntry.emh( playerName, 5, ConfigStore.Config );
                    }
                    else
                    {
                        nEntry.emh( playerName, 0, ConfigStore.Config );
                    }
                }
                else if ( eBnk.LevelInfo == CategoryKind.CountryCup )
                {
                    nEntry.emh( playerName, 0, ConfigStore.Config );
                }
                else
                {
                    // A doubles partner flagged LastYear cannot cover a tournament that falls at
                    // or beyond week 52 or before the shown week, unless the calendar week is 0.
                    // In that case code 4 is written and the rank test and entry check are skipped
                    // for doubles.
                    if ( i == 1 )
                    {
                        if ( tBnk.Partner[1] != -1 )
                        {
                            if ( GetPlayer( tBnk.Partner[1] ).LastYear )
                            {
                                if ( ( ( tournamentWeek >= 52 ) || ( tournamentWeek < currentWeek ) ) &&
                                     ( this.Calendar.Week != 0 ) )
                                {
                                    nEntry.emh( playerName, 4, ConfigStore.Config );
                                    continue;
                                }
                            }
                        }
                    }

                    // Doubles start with twice the seed allowance of singles. When the category's
                    // TypeRank is above 3 and TopPresence is non-zero, the allowance is divided by
                    // TopPresence.
                    float doubleUp = 1.0f + i;


                    //case of player with top rank and top presence
                    if ( ( (sbyte)eBnk.TypeRank > 3 ) &&
                         ( bnk.TopPresence != 0 ) )
                    {
                        doubleUp /= bnk.TopPresence;
                    }



                    // The player's own position in this competition's ranking for the category's
                    // tour. For doubles the better (lower) position of the player and the doubles
                    // partner is used.
                    int pos = tBnk.Compet[i].Rank[(int)eBnk.Tour][0].Pos;

                    if ( i == 1 )
                    {
                        if ( tBnk.Partner[1] != -1 )
                        {
                            Competitor partner = GetPlayer( tBnk.Partner[1] );

                            pos = Mathf.Min( pos, partner.Compet[i].Rank[(int)eBnk.Tour][0].Pos );
                        }
                    }

                    // Code 0 when the position is within the seeded range plus GetBestPlayer. For
                    // example, with SeedRanks 16, singles, no TopPresence division and
                    // GetBestPlayer 0, position 16 or better gives 0.
                    if ( pos <= bnk.SeedRanks[i] * doubleUp + bnk.GetBestPlayer() )
                    {
                        // perfect position
                        nEntry.emh( playerName, 0, ConfigStore.Config );
                    }
                    else
                    {
                        // Code 1 needs a qualifying draw and either a position within 2.5 times
                        // the seed range (40 in the example above) or a category with doubles.
                        // Otherwise code 2 is written, or 3 when the category has no qualifying
                        // draw at all.
                        if ( ( eBnk.Qualif[i].Draw != 0 ) &&
                             ( ( pos <= ( bnk.SeedRanks[i] * doubleUp * 2.5f + bnk.GetBestPlayer() ) ) ||
                               ( eBnk.HasDoubles ) ) )
                        {
                            // acceptable position
                            nEntry.emh( playerName, 1, ConfigStore.Config );
                        }
                        else
                        {
                            // unwanted position
                            nEntry.emh( playerName, 2 + ( ( eBnk.Qualif[i].Draw == 0 ) ? 1 : 0 ), ConfigStore.Config );
                        }
                    }

                    // The argument is true when the calendar week is non-zero and the tournament
                    // lies before it or was shifted past 52. When entry is refused and the other
                    // competition is not planned, this competition's toggle is locked and its
                    // planned key is set to state 3.
                    if ( !tEntry.CanEnterTournament( ( this.Calendar.Week != 0 ) && ( ( tournamentWeek < this.Calendar.Week ) || ( tournamentWeek > 52 ) ) ) )
                    {
                        if ( !PlannedFlags[i ^ 1] )
                        {
                            nEntry.emh( ( i != 0 ) ? "CanTogglePlanningD" : "CanTogglePlanningS", 0, ConfigStore.Config );
                            nEntry.emh( ( i == 0 ) ? "SinglePlanned" : "DoublePlanned", 3, ConfigStore.Config );
                        }
                    }
                }

                // LAST RESULT
                playerName                      = ( i != 0 ) ? "LastResultD" : "LastResultS";
                // Written for both competitions even when a continue above skipped the rank test,
                // because the rank test and this line sit in separate parts of the loop body.
                nEntry.emh( playerName, GetLastResultCode( tBnk, bnk, i ), ConfigStore.Config );
            }
        }




        // ADD CUSTOM

        // Davis Cup
        if ( eBnk.LevelInfo == CategoryKind.CountryCup )
        {
            bool reverseList = false;

            // reverseList selects the second bracket list. A DavisRound of 0 always uses the first
            // list.
            if ( bnk.DavisRound != 0 )
            {
                if ( DavisPhase == CountryRelation.Wet )
                {
                    // In the Wet phase the second list is used only for the round equal to that
                    // list's round count.
                    reverseList = ( bnk.DavisRound == Brackets[1].NbRound );
                }
                else
                {
                    // In the Damp phase the second list is used for any round not beyond its round
                    // count. Other phases keep the first list.
                    reverseList = ( DavisPhase == CountryRelation.Damp ) && !( bnk.DavisRound > Brackets[1].NbRound );
                }
            }

            int      listIdx = reverseList ? 1 : 0;
            Bracket2 list    = Brackets[listIdx];

            // CountryCup entries have no tournament name, country, ground or prize, so -1
            // placeholders replace them and the code returns before the normal tournament keys.
            nEntry.emh( "Name", -1, ConfigStore.Config );
            nEntry.emh( "Country", -1, ConfigStore.Config );
            nEntry.emh( "Ground", -1, ConfigStore.Config );
            nEntry.emh( "GainRaw", -1, ConfigStore.Config );
            nEntry.emh( "Junior", 0, ConfigStore.Config );

            nEntry.emh( "DrawS", 4, ConfigStore.Config );
            nEntry.emh( "DrawD", 1, ConfigStore.Config );

            //Round entry
            int round = GetRoundCode( list.NbRound - bnk.DavisRound + ( ( reverseList ) ? 1 : 0 ), reverseList, 0, bnk, false, 0, false );
            // The round number counts back from the end of the selected list, plus 1 when the
            // second list is used. For example, NbRound 4 and DavisRound 1 give round 3 on the
            // first list.
            nEntry.emh( "Round", round, ConfigStore.Config );

            //Planned status
            if ( tNum != -1 )
            {
                int rank = CountCountryPlayers( GetBankAt( tNum, -1 ).Country, false, true );

                // Fewer than two players from the player's country gives play status 5 for both
                // competitions. Otherwise the status is 4.
                rank = ( rank < 2 ) ? ( 5 ) : ( 4 );

                nEntry.emh( "PlayS", rank, ConfigStore.Config );
                nEntry.emh( "PlayD", rank, ConfigStore.Config );
                nEntry.emh( "ChoosePartner", 0, ConfigStore.Config );

            }

            nEntry.emh( "PrizeDetails", -1, ConfigStore.Config );

            return;
        }

        nEntry.emg( "Name", bnk.Name, ConfigStore.Config );
        nEntry.emg( "Country", Countries[(int)bnk.Country].Country2, ConfigStore.Config );
        nEntry.emh( "CountryNum", bnk.Country, ConfigStore.Config );
        nEntry.emh( "Region", Countries[(int)bnk.Country].Zone, ConfigStore.Config );

        nEntry.emh( "Ground", MapGroundId( bnk.Ground ), ConfigStore.Config );
        nEntry.emh( "Stadium", bnk.GetStadium( 0 ), ConfigStore.Config );
        nEntry.emh( "SurfaceType", (int)bnk.GetCourt(), ConfigStore.Config );

        // Gain[8] is both formatted with SurfaceCode appended for display and written raw for
        // comparisons.
        nEntry.emg( "Gain", ConfigStore.dzn( bnk.Gain[8], null ) + bnk.SurfaceCode.ToString(), ConfigStore.Config );
        nEntry.emh( "GainRaw", bnk.Gain[8], ConfigStore.Config );

        nEntry.emh( "Junior", (sbyte)eBnk.Tour, ConfigStore.Config );

        nEntry.emh( "DrawS", bnk.Draw[0], ConfigStore.Config );

        nEntry.emh( "DrawD", bnk.Draw[1], ConfigStore.Config );

        nEntry.emh( "Round", -1, ConfigStore.Config );

        // The prize text is built once and cached on the tournament. Starting from an empty string
        // lets the += steps below append to it.
        if ( bnk.PrizeDetail == null )
        {
            bnk.PrizeDetail = string.Empty;

            string prizeCompet = Localizer.dlq( "PrizeCompet", true, false );
            string prizeDetail = Localizer.dlq( "PrizeDetail", true, false );


            for ( int compet = 0; compet < 2; compet++ )
            {
                bnk.PrizeDetail += string.Format( prizeCompet, Localizer.dlq( ( compet == 0 ) ? "Single" : "Double", true, false ) ) + "\n";

                for ( int round = 0; round <= bnk.NbRound[compet]; round++ )
                {
                    int roundCode = GetRoundCode( round, false, compet, bnk, false, 0, false );
                    // The final round of a DoubleElimination tournament uses the "Round12" text
                    // key. Every other round uses "Round" plus roundCode + 2 as two digits, so
                    // roundCode 3 becomes "Round05".
                    string roundName = Localizer.dlq( ( ( eBnk.LevelInfo == CategoryKind.DoubleElimination ) && ( round == bnk.NbRound[compet] ) ) ? "Round12" : ( "Round" + ( roundCode + 2 ).ToString( "D2" ) ), true, false );

                    bnk.PrizeDetail += string.Format( prizeDetail, roundName, GetMatchGain( bnk, false, compet, round ) );

                    // Rows within a competition are separated by one newline, and a blank line
                    // separates the singles block from the doubles block. No newline follows the
                    // last doubles row.
                    if ( round < bnk.NbRound[compet] ) bnk.PrizeDetail += "\n";
                }

                if ( compet == 0 ) bnk.PrizeDetail += "\n\n";
            }

        }

        nEntry.emg( "PrizeDetails", bnk.PrizeDetail, ConfigStore.Config );

        //Planned status
        if ( tNum != -1 )
        {
            Competitor tBnk = GetPlayerAt( tNum, -1 );


            if ( eBnk.LevelInfo == CategoryKind.DoubleElimination ||
                 eBnk.LevelInfo == CategoryKind.Consolation )
            {
                nEntry.emh( "ChoosePartner", 0, ConfigStore.Config );
            }
            else
            {
                nEntry.emh( "ChoosePartner", 1, ConfigStore.Config );
            }

            for ( int i = 0; i < 2; i++ )
            {
                // Default: not played
                int playStatus = ( bnk.Draw[i] != 0 ) ? 4 : 0;

                // The player's first Gear entry for this competition holds the current result:
                // Seed is the tournament number, and LostRound and flags describe the outcome.
                MatchState best = GetPlayerBank( tBnk.TourNum ).Gear[i][0];

                // New bnk : 1/2/3
                if ( IsFinished )
                {
                    // Same bnk : 2
                    if ( this.Calendar.Week == bnk.Week )
                    {
                        // In the tournament's own week, status 2 means the player is already in
                        // this tournament.
                        if ( best.Seed == eNum )
                        {
                            playStatus = 2;
                        }
                        else 
                        {
                            // For doubles, 9 means the partner can still compete and 7 means there
                            // is no partner. A qualifying check below overwrites either value with
                            // 6 or 1.
                            if ( i == 1 )
                            {
                                if ( tBnk.Partner[1] != -1 )
                                {
                                    Competitor partner = GetPlayer( tBnk.Partner[1] );

                                    if ( CanStillCompete( partner, false ) )
                                    {
                                        playStatus = 9;
                                    }
                                    
                                }
                                else
                                {
                                    playStatus = 7;
                                }
                            }

                            // Suggest to play : 1/6
                            if ( IsDrawQualified( eNum, FindTourNumber( tNum, -1 ), i ) ) 
                            {

                                // suggest is raised only when the player's current result is in
                                // another tournament not flagged Ready, that tournament's
                                // LevelInfo is 2 or lower as an integer, the player lost by the
                                // allowed round, and the player has enough points.
                                bool suggest = false;

                                if ( best.Seed != -1 &&
                                     !best.HasFlag( MatchState.MatchFlags.Ready ) )
                                {
                                    CategoryInfo eWeakBnk = Categories[(int)this.Tournaments[(int)best.Seed].Category];

                                    // The allowed losing round is 3 when the player's country
                                    // matches the tournament's country and 2 otherwise.
                                    int lostRound = 3;

                                    if ( GetPlayerBank( tBnk.TourNum ).Country != bnk.Country )
                                        lostRound--;



                                    if ( (int)eWeakBnk.LevelInfo <= 2 )
                                    {
                                        if ( best.LostRound <= lostRound )
                                        {
                                            // The product is formed before dividing by 100. With a
                                            // SetRanks value of 250 and MinPtForWildcard 40, at
                                            // least 100 points are needed.
                                            if ( best.Points[(int) eBnk.Tour][0] >= ( eBnk.SetRanks[(int) eBnk.Tour][0][0][0] * MinPtForWildcard / 100 ) )
                                            {
                                                suggest = true;
                                            }
                                        }
                                    }
                                }

                                // 6 suggests entering and 1 only offers it. Both count as planned
                                // when the keys are written after this branch.
                                playStatus = ( suggest ) ? 6 : 1;
                            }
                        }

                    }
                    // No planned yet : 3
                    else if ( nEntry.emb( "ChooseQualif", false ) &&
                              ( bnk.Draw[i] != 0 ) &&
                              ( Categories[(int)bnk.Category].Qualif[i].Draw != 0 ) )
                    {
                        if ( i == 1 )
                        {
                            Competitor partner = GetPlayer( tBnk.Partner[0] );

                            // Status 7 is written when the player has no partner or the partner
                            // already has a start round in either competition.
                            if ( ( -1 == tBnk.Partner[0] ) ||
                                 ( -1 != partner.Compet[0].StartRound ) || 
                                 ( -1 != partner.Compet[1].StartRound ) )
                            {
                                playStatus = 7;
                            }
                            else
                            {
                                // Otherwise the partner is resolved for this tournament. Both
                                // links of the partner's previous doubles pairing are cleared so
                                // that neither player still points at the other, and the
                                // choose-partner option is turned off.
                                ResolveCompetitor( tBnk.Partner[0], CategoryKind.None, 2, -1, true, eNum, -1 );

                                if ( partner.Partner[1] != -1 )
                                {
                                    GetPlayer( partner.Partner[1] ).Partner[1] = -1;
                                    partner.Partner[1] = -1;
                                }

                                playStatus = 3;
                                nEntry.emh( "ChoosePartner", 0, ConfigStore.Config );
                            }

                        }
                        else
                        {
                            playStatus = 3;
                        }
                    }

                }


                // Write status
                if ( playStatus == 2 || playStatus == 1 )
                {
                    // Only statuses 1 and 2 mark the competition as planned. The numeric status is
                    // written for every value.
                    nEntry.emi( ( i == 0 ) ? "SinglePlanned" : "DoublePlanned", true, ConfigStore.Config );
                }

                nEntry.emh( ( i == 0 ) ? "PlayS" : "PlayD", playStatus, ConfigStore.Config );
            }
        }
    }

    //---------------------------------------------------------------------------
    // Name : GetLastResultCode ( )
    //---------------------------------------------------------------------------
    internal int GetLastResultCode( Competitor tBnk, TournamentInfo bnk, int idx )
    {
        // Invalid
        if ( ( Categories[(int)bnk.Category].LevelInfo == CategoryKind.CountryCup ) )
        {
            // CountryCup tournaments never show a last result.
            return -1;
        }
        
        // Process time
        int week = this.Calendar.ShownWeek - bnk.Week - bnk.DrawSeeds[idx];

        // The week offset is the shown week minus the tournament week minus that competition's
        // DrawSeeds value. For example, shown week 10, tournament week 30 and DrawSeeds 0 give
        // -20, which becomes 32 when StartOffset is positive.
        if ( ( week < 0 ) && ( Calendar.StartOffset > 0 ) )
        {
            week += 52;
        }

        // Junior competitions look one week further back.
        if ( tBnk.Compet[idx].IsJunior )
        {
            week++;
        }

        // Any offset outside 0 to 51 cannot index the Gear history, so the result is -1.
        if ( week < 0 || week >= 52 )
        {
            return -1;
        }

        // The history entry counts only if it is for this tournament, or for another tournament of
        // the same non-null Family. A negative Seed never matches a family.
        MatchState prev = GetPlayerBank( tBnk.TourNum ).Gear[idx][week];

        // Not played
        if ( ( prev.Seed != bnk.Num ) &&
             ( ( bnk.Family == null ) ||
               ( prev.Seed < 0 ) ||
               ( bnk.Family != this.Tournaments[(int)prev.Seed].Family ) ) )
        {
            return -1;
        }

        // The round code is built from the losing round plus the Ready and Pinned flags of that
        // history entry.
        return GetRoundCode( prev.LostRound, prev.HasFlag( MatchState.MatchFlags.Ready ), idx, bnk, false, 0, prev.HasFlag( MatchState.MatchFlags.Pinned ) );
    }


    //---------------------------------------------------------------------------
    // Name : FillDoublesPartners ()
    //---------------------------------------------------------------------------
    internal void FillDoublesPartners( ScriptHost.ScriptCall stRequest, int swap = 0 )
    {
        // Script arguments are read by position: 0 is the player index, 1 the candidate limit, 2
        // the output button, and 3 is compared with 2 to set atLeastLastYear.
        int enumBnkNum = stRequest.hso.dmp( 0 );
        int maxPartner = stRequest.hso.dmp( 1 );


        NumericOutput stButton = stRequest.hso.dml( 2 );

        bool atLeastLastYear = stRequest.hso.dmp( 3 ) == 2;

        int partnerCount = 0;
        int favAdded     = 0;

        int currentPartner = stButton.dme();


        // PREPARATION
        Competitor tBnk = GetPlayerAt( enumBnkNum, -1 );
        CPlayerBnk tBnkBnk = GetBankAt( enumBnkNum, -1 );

        CoachState tFam = this.Teams[tBnk.Reserved];

        // The search starts at a ranking position no higher than 55% of ActiveCount and no higher
        // than three quarters of the player's doubles position. With ActiveCount 1000 and a
        // doubles position of 200 the start is 150.
        int pointAt = (int)UnityEngine.Mathf.Min( ActiveCount * 0.55f, tBnk.Compet[1].Rank[( tBnkBnk.Junior ) ? 1 : 0][0].Pos * 0.75f );

        // A player with a better singles position pulls the start down to singles position plus
        // the square root of the gap. A singles position of 50 against a start of 150 gives 50 +
        // 10 = 60.
        if ( tBnk.Compet[0].Rank[( tBnkBnk.Junior ) ? 1 : 0][0].Pos < pointAt )
            pointAt = (int)( tBnk.Compet[0].Rank[( tBnkBnk.Junior ) ? 1 : 0][0].Pos + UnityEngine.Mathf.Sqrt( pointAt - tBnk.Compet[0].Rank[( tBnkBnk.Junior ) ? 1 : 0][0].Pos ) );


        // Each retry widens the start. Swap 1 gives at least 400 and swap 2 at least 100, or half
        // the previous start when that is larger.
        if ( swap > 0 )
        {
            pointAt = (int)UnityEngine.Mathf.Max( 700 - swap * 300, pointAt / 2 );
        }



        // Clear all flags
        SetCompetFlag( false );


        // Add doubles partner
        if ( currentPartner != -1 )
        {
            // A human current partner whose Rating is set clears the button. Any other current
            // partner is marked at once and counts as already added.
            if ( IsHumanSeat( currentPartner ) )
            {
                if ( GetPlayer( currentPartner ).Rating != -1 )
                {
                    //date conflict
                    stButton.dmi( -1 );
                }
            }
            else
            {
                SetCompetFlag( true, currentPartner );
                partnerCount++;
                favAdded++;
            }
        }


        bool chooseQualif = ConfigStore.Config.ena( "Board", "ChooseQualif", true );

        // The stored favourite is clamped into -1 to PlayerCount3 - 1. A favourite is only tried
        // at the first position.
        int pFav = UnityEngine.Mathf.Clamp( ConfigStore.Config.enb( "WT_Sav", "FavPartner", -1, true ), -1, this.PlayerCount3 - 1 );



        // ADD PARTNER
        int cur_Tour = this.Calendar.GetYear();
        int enumB    = GetSeatCount( tBnkBnk.Junior ? TourLevel.fnj : TourLevel.fni );

        
        // pos runs through doubles ranking slots from the start position up to the seat count for
        // the player's tour. Each slot's Counts entry names the player at that rank.
        int pos = pointAt;
        for ( ; pos < enumB; pos++ )
        {
            int partner_n = this.RankTables[0][pos].Counts[( tBnkBnk.Junior ? 1 : 0 )][1][0];

            if ( pFav != -1 )
            {
                // When the favourite was tried at pointAt, the next step drops it and moves pos
                // back by 2. The loop's pos++ then revisits pointAt, so the player actually ranked
                // there is still considered.
                if ( pos > pointAt )
                {
                    pFav = -1;
                    pos -= 2;
                    continue;
                }
                else
                {
                    // A favourite who is inactive or whose doubles position is better than 90% of
                    // the start is dropped, and that player's own slot is used.
                    if ( GetPlayer( pFav ).Active == false || GetPlayer( pFav ).Compet[1].Rank[tBnkBnk.Junior ? 1 : 0][0].Pos < pointAt * 0.9f )
                    {
                        pFav = -1;
                    }
                    else
                        partner_n = pFav;
                }
            }

            if ( IsHumanSeat( partner_n ) ) continue;

            Competitor partner = GetPlayer( partner_n );
            CPlayerBnk pBnk = GetPlayerBank( partner_n );

            // Apart from the favourite, a slot's player should hold a doubles position no worse
            // than the slot.
            CAssert.Check( partner.Compet[1].Rank[tBnkBnk.Junior ? 1 : 0][0].Pos <= pos || pFav != -1, "" );

            // These filters skip candidates whose junior status differs, whose singles position is
            // better than the start, who are LastYear during a holiday, or whose career-date sum
            // minus one equals this year when atLeastLastYear is set.
            if ( pBnk.IsJunior() != tBnkBnk.IsJunior() ) continue;

            if ( partner.Compet[0].Rank[tBnkBnk.Junior ? 1 : 0][0].Pos < pointAt ) continue;

            if ( partner.LastYear && Calendar.IsHoliday ) continue;

            if ( atLeastLastYear && ( ( pBnk.BirthAndCareerDates[4] + pBnk.BirthAndCareerDates[5] ) - 1 ) == cur_Tour ) continue;


            // After the limit is reached the loop keeps running but skips every slot, so the rest
            // of the scan adds nothing.
            if ( partnerCount >= maxPartner ) continue;

            if ( partner_n == currentPartner ) continue;

            if ( ( chooseQualif == false ) &&
                 ( HasLaterRound( partner_n, this.Calendar.Week + 1 ) == true ) ) continue;

            // IsVeteran on singles is the mark set by SetCompetFlag, so a player already added is
            // not added twice.
            if ( partner.Compet[0].IsVeteran ) continue;

            // The candidate is kept only if both competitions are passed without a break, which
            // leaves remainRound at 2.
            int remainRound;
            for ( remainRound = 0; remainRound < 2; remainRound++ )
            {
                //Check qualif status
                if ( chooseQualif )
                {
                    // With ChooseQualif on, each competition either moves to the next one (no
                    // start round, not a qualifying bracket, or singles for the player's own
                    // tournament) or rejects the candidate with a break. The Gear test below then
                    // runs only when ChooseQualif is off.
                    int lastedQualifNum = partner.Compet[remainRound].StartRound;

                    if ( lastedQualifNum == -1 ) continue;

                    Fixture jewel = this.Brackets2[lastedQualifNum][remainRound];

                    if ( jewel.Qualif == false ) continue;

                    if ( remainRound == 1 ) break;

                    if ( jewel.BnkNum == tBnk.Rating ) continue;

                    break;
                }

                // With ChooseQualif off, a candidate is rejected when already entered in a Ready
                // result with LostRound 0 in doubles, or in singles at a tournament other than the
                // player's.
                MatchState best = pBnk.Gear[remainRound][0];

                if ( ( best.Seed != -1 ) &&
                     ( best.HasFlag( MatchState.MatchFlags.Ready ) ) &&
                     ( best.LostRound == 0 ) &&
                     ( ( remainRound == 1 ) || ( best.Seed != tBnk.Rating ) ) )
                {
                    break;
                }
            }



            if ( remainRound < 2 ) continue;

            // Combined points of the candidate with this player. They are compared below with the
            // candidate's current pairing and feed the acceptance chance.
            int partner_ranking     = SumPartnerPoints( partner_n, tBnk.TourNum, 1 );

            if ( partner.Partner[1] != -1 )
            {
                if ( IsHumanSeat( partner.Partner[1] ) )
                    continue;
                else
                {
                    // On the first pass only, a candidate whose current pairing scores at least 50
                    // more is usually left alone. The candidate is skipped when the draw exceeds 2
                    // + 1500 / (score + 10); a score of 740 sets the limit at 4.
                    int specialist_ranking = this.SumPartnerPoints( partner_n, partner.Partner[1], 1 );

                    if ( specialist_ranking >= ( partner_ranking + 50 ) )
                    {
                        if ( swap == 0 )
                        {
                            if ( ConfigStore.dyz( 100 ) > 2 + 1500 / ( specialist_ranking + 10 ) )
                                continue;
                        }
                    }
                }
            }

            // The ratio falls as pos moves past the start. With pointAt 60 and pos 100 it is 79 /
            // 99.5, about 0.79, and it is clamped to 0.01 to 0.99.
            float choiceRatio = UnityEngine.Mathf.Clamp( ( pointAt + 19f ) / ( ( pos + pointAt ) * 0.5f + 19.5f ), 0.01f, 0.99f );

            if ( tBnkBnk.Country == pBnk.Country )
            {
                // A shared country scales the ratio by 0.75. The ratio is then inverted, so the
                // example's 0.79 becomes about 0.41 for a foreign candidate and about 0.41 to 0.60
                // becomes 0.60 to 0.40 in the same-country case (0.79 × 0.75 = 0.59, inverted
                // 0.41).
                choiceRatio *= 0.75f;
            }

            // The favourite gets 100, so the last acceptance test compares against 10000 times the
            // style factor.
            if ( partner_n == pFav )
            {
                choiceRatio = 100.0f;
            }
            else
            {
                choiceRatio = (1.0f - choiceRatio);
            }
            
            
            // A candidate is accepted on the final retry, on a random draw above 2 + 2000 /
            // (points + 10), when nothing has been added yet, or on the style-weighted ratio draw.
            if ( ( swap > 1 ) ||
                 ( RandomIntBelow( 100 ) > 2 + 2000 / ( partner_ranking + 10 ) ) ||
                 ( partnerCount == 0 ) ||
                 ( RandomIntBelow( 100 ) <= ( choiceRatio * 100 * StyleFactors[(byte)pBnk.Style] ) ) )
            {
                // The first accepted candidate becomes the button value only if none was added
                // before and the button is still unset.
                if ( ( favAdded == 0 ) &&
                     ( stButton.dmc() == -1 ) )
                {
                    stButton.dmi( partner_n );
                }

                partnerCount++;
                favAdded++;

                SetCompetFlag( true, partner_n );
            }

            
        }

        //Add friend
        for ( pos = 0; pos < tFam.PlayerCount; pos++ )
        {
            // Friends come from the player's team. The entry at the player's Morale index is
            // skipped.
            if ( pos == tBnk.Morale ) continue;

            Competitor friend = GetPlayerAt( pos, -1 );

            // The && binds before ||. A team member free in this week and the next, and either
            // unentered or in the same tournament and not suspended in doubles, is added. So is
            // the player's current doubles partner, unconditionally. Each such friend also raises
            // the limit.
            if ( ( ( friend.Rating == -1 ) ||
                   ( friend.Rating == tBnk.Rating && !friend.Compet[1].IsSuspended ) ) &&
                 ( ( GetTournamentForWeek( friend, Calendar.Week, -1 ) == -1 ) &&
                   ( GetTournamentForWeek( friend, Calendar.Week + 1, -1 ) == -1 ) ) ||
                 ( friend.TourNum == tBnk.Partner[1] ) )
            {
                partnerCount++;
                maxPartner++;

                SetCompetFlag( true, friend.TourNum );
            }
        }

        // The final count is written back to the call's argument list.
        stRequest.hso.dmu( partnerCount, -1 );



        // With no candidate added the search repeats at swap 1 and then 2. After that it only logs
        // a warning.
        if ( favAdded == 0 )
        {
            if ( swap < 2 ) 
            {
                FillDoublesPartners( stRequest, swap + 1 );
            }
            else
            {
                Debug.LogWarningFormat("Couldn't find any potential doubles partner for {0} !", tBnkBnk.Name);
            }
        }
    }

    //---------------------------------------------------------------------------
    // Name : AddCandidate ()
    //---------------------------------------------------------------------------
    internal void AddCandidate( int num, NumericOutput stPlayButton, ref int partnerCount, ref int maxPartner, float ratio )
    {
        // Candidate numbers of zero or more are dropped when Skill[24] is below 30, when retired,
        // or when already marked. Negative numbers skip these checks.
        if ( num >= 0 )
        {
            if ( GetPlayerBank( num ).Skill[24] < 30 || GetPlayer( num ).Retired || GetPlayer( num ).Compet[0].IsVeteran ) return;
        }


        ValueReference.FilterSink button = stPlayButton.Link as ValueReference.FilterSink;

        if ( button != null )
        {
            // The last argument is the count of candidates added so far. The first candidate
            // always sets the button, and later ones replace it only when their ComputeForces
            // value is closer to ratio. Against a ratio of 50, a candidate at 48 replaces one at
            // 55.
            if ( maxPartner != 0 )
            {
                int init = button.ItemParams.dmp( -1 );

                if ( num >= 0 && init >= 0 )
                {
                    if ( Mathf.Abs( GetPlayerBank( init ).ComputeForces( -1, -1, null ) - ratio ) > Mathf.Abs( GetPlayerBank( num ).ComputeForces( -1, -1, null ) - ratio ) )
                    {
                        button.ItemParams.dmu( num, -1 );
                    }
                }
            }
            else
            {
                button.ItemParams.dmu( num, -1 );
            }
        }


        // Every call counts toward partnerCount. The added count rises only for non-human seats,
        // so a human first candidate leaves the next one free to overwrite the button.
        partnerCount++;
        if ( !IsHumanSeat( num ) ) maxPartner++;

        if ( num >= 0 )
        {
            SetCompetFlag( true, num );
        }
    }


    //---------------------------------------------------------------------------
    // Name : FindTeamByCountry ()
    //---------------------------------------------------------------------------
    internal Bracket2.TeamEntry FindTeamByCountry( int countryNum )
    {
        // Scans 128 team slots in each of the two brackets and returns the first team whose
        // Country matches, or null when none does.
        for ( int i = 0; i < 2; i++ )
        {
            for ( int j = 0; j < 128; j++ )
            {
                if ( Brackets[i].Team[j].Country == countryNum )
                {
                    return Brackets[i].Team[j];
                }
            }
        }

        return null;
    }


    //---------------------------------------------------------------------------
    // Name : FillPartnerCandidates ()
    //---------------------------------------------------------------------------
    internal void FillPartnerCandidates( ScriptHost.ScriptCall stRequest, bool allfam = false )
    {
        // Arguments are read by position: 0 is the player index, 1 the candidate limit, and 2 the
        // button. The team count is written back into argument 3.
        int enumBnkNum    = stRequest.hso.dmp( 0 );
        int maxPartner    = stRequest.hso.dmp( 1 );


        NumericOutput stPlayButton = stRequest.hso.dml( 2 );


        int partnerCount = 0;
        int newAdded     = 0;


        Competitor             tBnk    = GetPlayerAt( enumBnkNum, -1 );
        CPlayerBnk             tBnkBnk = GetBankAt( enumBnkNum, -1 );
        CoachState.PlayerState tEntry  = GetZoneCell( tBnk );


        // This value is the target that AddCandidate uses to pick the button's candidate.
        float pointRatio = tBnkBnk.ComputeForces( -1, -1, null );


        // PREPARATION
        if ( !allfam )
        {
            int doublePartner = 0;

            CoachState family = this.Teams[tBnk.Reserved];

            // Clear all flags
            stRequest.hso.dmu( 0, -1 );
            // The first pass resets the stored count, the button and every mark. The widened
            // second pass keeps all of them.
            stPlayButton.dmi( -1 );

            SetCompetFlag( false );

            // Select family chief
            for ( int i = 0; i < 31; i++ )
            {
                CoachState.Slot member = family.Slots[i];

                if ( member.Num == -1 )
                    continue;

                if ( member.SlotIndex != tEntry.SlotIndex )
                    continue;


                Contract ref_tBnk = Teams2[(int)member.Num];


                // A slot whose contract has CoachGrade.exu in either link is offered as a
                // candidate encoded as a negative number, -(Num + 2 + LeafIndexOffset). Num 3 with
                // an offset of 0 gives -5.
                if ( ( ref_tBnk.PrimaryLink == global::CoachGrade.exu ) ||
                     ( ref_tBnk.SecondaryLink == global::CoachGrade.exu ) )
                {
                    doublePartner++;

                    AddCandidate( -( member.Num + 2 + LeafIndexOffset ), stPlayButton, ref partnerCount, ref newAdded, pointRatio );
                }
            }


            stRequest.hso.dml( 3 ).dmi( doublePartner );




            // Select family members
            for ( int i = 0; i < this.PlayerCount2; i++ )
            {
                if ( i == enumBnkNum )
                    continue;

                Competitor             cBnk   = GetPlayerAt( i, -1 );

                CoachState.PlayerState cEntry = GetZoneCell( cBnk );


                // Other players in the same slot who have training hours are also offered.
                if ( ( cBnk.NbTrainingHour == 0 ) ||
                     ( cEntry.SlotIndex != tEntry.SlotIndex ) )
                    continue;



                AddCandidate( FindTourNumber( i, -1 ), stPlayButton, ref partnerCount, ref newAdded, pointRatio );
            }
        }
        else
        {
            // The widened pass resumes from the count stored by the first pass.
            partnerCount = stRequest.hso.dmp( -1 );
        }



        // SELECT COUNTRY PARTNER
        if ( tBnk.InCoachCenter == false )
        {
            // With a location name, candidates come from up to four players of the country's team,
            // stopping at the limit. Without one they come from the qualifying bracket of the
            // player's slot.
            if ( GetLocationName( tEntry.SlotIndex ) != null )
            {
                Bracket2.TeamEntry cBnk = FindTeamByCountry( tBnkBnk.Country );
                CAssert.Check( cBnk != null, "" );

                if ( cBnk != null )
                {
                    for ( int i = 0; i < 4; i++ )
                    {
                        int country = cBnk.Player[i];

                        if ( ( country == tBnk.TourNum ) ||
                             ( country < 0 )             ||
                             ( IsHumanSeat( country ) ) )
                        {
                            continue;
                        }

                        this.AddCandidate( country, stPlayButton, ref partnerCount, ref newAdded, pointRatio );

                        if ( partnerCount >= maxPartner )
                            break;
                    }
                }
            }
            else
            {
                int     familyChief     = tEntry.SlotIndex;
                bool    singleCompet    = ( tBnk.Rating == -1 );

                CAssert.Check( familyChief != -1, "" );

                CategoryInfo familyChiefEBnk = Categories[(int)Tournaments[familyChief].Category];

                CAssert.Check( familyChiefEBnk.LevelInfo != CategoryKind.CountryCup, "" );


                for ( byte compet_id = 0; compet_id < 2; compet_id++ )
                {
                    bool pPlay = ( tBnk.Compet[compet_id].LostRound == -1 && !singleCompet );

                    int bnkNum;
                    int pos = tBnk.Compet[compet_id].Rank[tBnkBnk.Junior ? 1 : 0][0].Pos;

                    // Only players ranked within a window around the player's position qualify
                    // unless allfam is set. Position 40 allows 10 to 105.
                    int posMin = pos / 2 - 10;
                    int posMax = pos * 2 + 25;

                    // Finds the bracket whose BnkNum equals the slot index. When none is found
                    // bnkNum equals MaxSlots and this competition is skipped.
                    for ( bnkNum = 0; bnkNum < MaxSlots; bnkNum++ )
                    {
                        if ( this.Brackets2[bnkNum][compet_id].BnkNum == familyChief )
                            break;
                    }

                    if ( bnkNum != MaxSlots )
                    {
                        Fixture qualif = this.Brackets2[bnkNum][compet_id];

                        int lostRound = ( singleCompet ) ? tBnkBnk.Gear[compet_id][0].LostRound : tBnk.Compet[compet_id].LostRound;

                        // A player still in play, or one with no doubles tournament, searches from
                        // the bracket's current round. Others use the round they lost in.
                        int round  = ( pPlay || singleCompet ) ? qualif.Round : lostRound;
                        int split  = qualif.NbMatch;

                        if ( pPlay || ( lostRound > 1 ) || ( qualif.Qualif == true ) )
                        {
                            if ( round < 0 )
                            {
                                CAssert.Check( ( round >= 0 ), "" );

                                round = qualif.Round;
                            }

                            // Rounds are converted to count from the end. Any negative value is
                            // asserted against and clamped.
                            round = qualif.NbRound - round;

                            if ( round < 0 )
                            {
                                CAssert.Check( ( round >= 0 ), "" );

                                round = 0;
                            }

                            if ( allfam )
                            {
                                if ( round != 0 )
                                {
                                    // The widened pass steps back one round with twice as many
                                    // matches, except in DoubleElimination brackets whose round is
                                    // not 1.
                                    if ( ( familyChiefEBnk.LevelInfo != CategoryKind.DoubleElimination ) ||
                                         ( qualif.Round == 1 )               )
                                    {
                                        round--;
                                        split <<= 1;
                                    }
                                }

                            }

                            if ( !pPlay )
                            {
                                // For a player no longer in play the match count comes from the
                                // draw size instead. Draw 32 in round 0 gives 16 matches.
                                split = (qualif.Draw >> ( round + 1 ));
                            }

                            int i, j;
                            int firstMatch = qualif.Rounds[round];

                            for ( i = 0; i < split; i++ )
                            {
                                Match2 match = qualif.Match[firstMatch + i];

                                // In unfinished matches, sides containing the player, or in
                                // doubles a player whose partner is the player, are skipped.
                                // Finished matches are used without this check.
                                if ( match.Winner == -1 )
                                {
                                    if ( ( match.Player[0] == tBnk.TourNum ) ||
                                         ( match.Player[1] == tBnk.TourNum ) )
                                        continue;


                                    if ( compet_id == 1 )
                                    {
                                        for ( j = 0; j < 2; j++ )
                                        {
                                            if ( ( match.Player[j] >= 0 ) &&
                                                 ( GetPlayer( match.Player[j] ).Partner[0] == tBnk.TourNum ) )
                                            {
                                                break;
                                            }
                                        }

                                        if ( j < 2 )
                                            continue;
                                    }
                                }

                                for ( j = 0; j < 2; j++ )
                                {
                                    // For doubles each side contributes both the listed player and
                                    // that player's partner. Negative numbers and human seats are
                                    // ignored.
                                    for ( short type = 0; type < ( compet_id + 1 ); type++ )
                                    {
                                        int player_n = match.Player[j];

                                        if ( ( type != 0 ) && ( player_n >= 0 ) )
                                        {
                                            player_n = GetPlayer( player_n ).Partner[0];
                                        }

                                        if ( ( player_n < 0 ) ||
                                             ( IsHumanSeat( player_n ) ) )
                                        {
                                            continue;
                                        }


                                        pos = GetPlayer( player_n ).Compet[compet_id].Rank[(int) familyChiefEBnk.Tour][0].Pos;


                                        if ( allfam || ( ( pos >= posMin ) && ( pos <= posMax ) ) )
                                        {
                                            this.AddCandidate( player_n, stPlayButton, ref partnerCount, ref newAdded, pointRatio );

                                            if ( partnerCount >= maxPartner )
                                                break;
                                        }
                                    }
                                }

                                if ( partnerCount >= maxPartner )
                                    break;
                            }

                            if ( partnerCount >= maxPartner )
                                break;
                        }
                    }
                }
            }
        }

        stRequest.hso.dmu( partnerCount, -1 );
        
        // When at most one non-human candidate was added on the first pass, and the player is not
        // in the coach center, the search is repeated in widened mode.
        if ( ( newAdded <= 1 ) && ( allfam == false ) && ( !tBnk.InCoachCenter ) )
        {
            this.FillPartnerCandidates( stRequest, true );
        }
    }

    //---------------------------------------------------------------------------
    // Name : SetCompetFlag ()
    //---------------------------------------------------------------------------
    internal void SetCompetFlag( bool flag, int num = -1, int type = 0 )
    {
        // Type 2 applies the flag to both competitions.
        if ( type == 2 )
        {
            SetCompetFlag( flag, num, 0 );
            SetCompetFlag( flag, num, 1 );

            return;
        }

        // A given number marks one player. -1 sets or clears the mark for every player below
        // PlayerCount3.
        if ( num != -1 )
        {
            GetPlayer( num ).Compet[type].IsVeteran = flag;
        }
        else
        {
            num = 0;
            for ( ; num < PlayerCount3; num++ )
            {
                GetPlayer( num ).Compet[type].IsVeteran = flag;
            }
        }
    }


    //---------------------------------------------------------------------------
    // Name : SaveGameSlots ()
    //---------------------------------------------------------------------------
    internal void SaveGameSlots( ScriptHost.ScriptCall stRequest )
    {
        // Arguments are read by position: 0 is the entry label prefix, 1 the slot count, and 2 the
        // flag that selects the WTA subfolder and the per-tour index type.
        string lbl   = stRequest.hso.dmw( 0 );
        int    count = stRequest.hso.dmp( 1 );

        bool   wta   = stRequest.hso.dmr( 2 );

        int    type  = ConfigStore.dzl( wta );



        // NUMBER
        string nPath = GameSettings.m_Profile;                //path

        if ( wta ) nPath += "/WTA";


        // Every slot starts with NameCode -1. Slots matched to a save file below overwrite it.
        for ( int i = 0; i < count; i++ )
        {
            string path = lbl + i;

            ConfigStore.Config.eni( Localizer.dlr( path ), "NameCode", -1 );
        }



        // FREE SPACE
        if ( ( nPath.Length > 2 ) &&
             ( nPath[1] == ':' ) )
        {
            // Local file path (there is drive letter)
            // Can check free space
            try
            {
                // Free space is only checked for paths whose second character is a drive colon.
                // Any exception turns the check off for later calls through the
                // IsDriveCheckEnabled field.
                if ( IsDriveCheckEnabled )
                {
                    DriveInfo dInfo = new DriveInfo( nPath );

                    ConfigStore.Config.eng( "WT_Intern", "SavEnoughSpace", ( dInfo.AvailableFreeSpace >= 26214400L ) );

                }
            }
            catch
            {
                IsDriveCheckEnabled = false;
            }
        }

        ConfigStore.Config.enh( "WT_Intern", "SavNeededSpace", 25UL );



        // SAVES
        ConfigStore.Config.eni( "WT_Intern", "Locked", 0 );


        // Each save file is opened through OpenSavefile, which fills CurrentSave. A non-null file
        // is closed only after its data has been written.
        foreach ( string path in FileUtil.ehv( nPath, "*.sav", true, false, false, false ) )
        {
            string saveFilePath = path;

            //Get metainfo of player from save file
            FileUtil file = OpenSavefile( saveFilePath, CurrentSave, wta ? 1 : 0, false );
            saveFilePath = FileUtil.eiu( saveFilePath );

            int number;

            // The slot number comes from the fifth and sixth characters, each minus AsciiZero.
            // Characters equal to AsciiZero + 1 and AsciiZero + 2 give slot 12. Names that fail
            // the check use the last slot.
            if ( ConfigStore.ecd( saveFilePath, "Tour", 0 ) && saveFilePath.Length > 6 )
            {
                //Get the number of save file
                number = ( ( saveFilePath[4] - AsciiZero ) * 10 ) + ( saveFilePath[5] - AsciiZero );
            }
            else
            {
                number = ( count - 1 );
            }

            //entry name corresponding with number
            string entry = lbl + number;

            //create the entry section
            IniFile.CSection nEntry = ConfigStore.Config.emr( Localizer.dlr( entry ), true, false );

            //set data to the metainfo of entry
            if ( file != null )
            {
                if ( nEntry != null )
                {
                    nEntry.emg( "Name", CurrentSave.Category3, ConfigStore.Config );
                    nEntry.emh( "NameCode", 0, ConfigStore.Config );
                    nEntry.emh( "Year", CurrentSave.LastYear, ConfigStore.Config );
                    // Week 0 is shown as 52.
                    nEntry.emh( "Week", ( CurrentSave.Week == 0 ) ? ( 52 ) : ( CurrentSave.Week ), ConfigStore.Config );
                    nEntry.emh( "Day", CurrentSave.Day, ConfigStore.Config );
                    // Tier is clamped to 0 or 1 before being used as the competition index for the
                    // round code.
                    CurrentSave.Tier = (sbyte)UnityEngine.Mathf.Clamp( CurrentSave.Tier, 0, 1 );
                    // A round code is produced only when Revision is 2 and matches the tour's
                    // format. TrnBnkNum is clamped into the tour's tournament table. Otherwise -1
                    // is written.
                    int round = ((CurrentSave.Revision == 2) && (CurrentSave.Revision == this.FormatByTour[type]))?GetRoundCode( CurrentSave.Round, CurrentSave.Qualif, CurrentSave.Tier, this.TournamentsByTour[type][UnityEngine.Mathf.Clamp( CurrentSave.TrnBnkNum, 0, this.TournamentsByTour[type].Length - 1 )], false, 0, false ):-1;
                    nEntry.emh( "Round", round, ConfigStore.Config );

                    System.DateTime dt = CurrentSave.Time;
                    string timeFormat = ConfigStore.Config.emz( "WT_Static", "SavDateFormat", "yyyy/MM/dd HH:mm" );
                    string timeString = dt.ToString(timeFormat);
                    nEntry.emg( "Time", timeString, ConfigStore.Config );                    
                    file.Close();
                }
            }
            else
            {
                // An unopened file gives NameCode -3 and raises the global Locked flag when Locked
                // reports the save; otherwise it gives -2.
                if ( Locked(CurrentSave) )
                {
                    ConfigStore.Config.eng( "WT_Intern", "Locked", true );

                    if ( nEntry != null )
                    {
                        nEntry.emh( "NameCode", -3, ConfigStore.Config );
                    }
                }
                else
                {
                    if ( nEntry != null )
                    {
                        nEntry.emh( "NameCode", -2, ConfigStore.Config );
                    }
                }
            }
        }

        // Locked saves are handled once, after every file has been listed.
        if ( ConfigStore.Config.ena( "WT_Intern", "Locked", false ) )
            this.FixLockedSaves( true );
    }

    //---------------------------------------------------------------------------
    // Name : ResolveWeekRound ()
    //---------------------------------------------------------------------------
    internal int ResolveWeekRound( int wtnum, ref int week, int recv, bool getWeek = false, TourLevel dblFlag = TourLevel.Any, int clsNum = -1, int trnBnkNum = -1 )
    {
        // Walks recv steps through the ranked tournaments of successive weeks. The position starts
        // at 0 in the starting week, and each step moves one place along.
        bool avail = true;
        int index = 0;
        int roundCount = 2;

        do
        {
            index++;

            // When the position passes the week's list, the week advances and the list is rebuilt.
            // The initial roundCount of 2 stops the first step from advancing the week.
            if ( index >= roundCount )
            {
                avail = true;
                week++;

                // Weeks wrap from 52 to 1.
                if ( week == 53 ) week = 1;
            }

            if ( avail )
            {
                // Week 52 while the calendar is at week 0 counts as having no tournaments. The
                // next step then moves on to week 1.
                if ( ( week == 52 ) && ( Calendar.Week == 0 ) )
                {
                    roundCount = 0;
                    RoundRanks[0] = -1;
                }
                else
                {
                    roundCount = FillTournamentList( week, false, wtnum, dblFlag, 0, clsNum, trnBnkNum );
                }

                index = 0;
                avail = false;
            }
        }
        while ( recv-- != 0 );

        CAssert.Check( index < MaxSlots, "" );


        // getWeek returns the position within the week's list, not the week. The week itself comes
        // back through the ref parameter.
        if ( getWeek )
            return index;
        else
            return this.RoundRanks[index];
    }


    //---------------------------------------------------------------------------
    // Name : RefreshTournamentView ()
    //---------------------------------------------------------------------------
    internal void RefreshTournamentView( ScriptHost.ScriptCall stRequest )
    {
        int bnkNum = stRequest.hso.dmp( 0 );
        int realBnkNum = stRequest.hso.dmp( 1 );
        int week = stRequest.hso.dmp( 2 );
        int compet = stRequest.hso.dmp( 3 );
        int qualifPrefered = stRequest.hso.dmp( 4 );
        int clsNum = stRequest.hso.dmp( 6 );
        int maxPartner = stRequest.hso.dmp( 7 );

        // Argument 5 is clamped to -1 to 1 before it becomes a TourLevel.
        TourLevel dblFlag = (TourLevel)(sbyte)UnityEngine.Mathf.Clamp( stRequest.hso.dmp( 5 ), -1, 1 );

        // The choice is applied first so that the limits saved below reflect it.
        ApplyTournamentChoice( bnkNum, realBnkNum, week, compet, qualifPrefered, dblFlag, clsNum, maxPartner );
        Competitor m_player = GetPlayerAt( bnkNum, -1 );
        CPlayerBnk pBnk = GetPlayerBank( m_player.TourNum );
        CoachState.PlayerState entry = this.GetZoneCell( m_player );

        SaveTournamentLimits( pBnk, entry, null );
    }
}
