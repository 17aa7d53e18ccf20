/*
 * Decides, for one player on one day, what happens to the bracket entries the player holds, and
 * whether the day counts as a wild-card day. ProcessPairing reads the player's zone cell, which
 * has up to two held entries: Seed with its Style, and RoundIndex, whose role is always 1. It
 * resolves entries whose breakthrough week has come, withdraws them when they clash with the
 * current fixture, and writes training hours. It then either records the kept entry on the
 * player's per-role Compet data or falls back to TryStartCoachCenter. AdvanceObjective separately
 * adds one step to a sponsor objective and pays the wage when the count reaches its target.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
    internal bool ProcessPairing(int BankNumActuWeek, Fixture WeekA, int Role, bool Active, bool havent1 = false)
    {
        var p = GetPlayer(BankNumActuWeek);
        var Branche = GetZoneCell(p);
        bool SlFind = false;
        bool WildCard = false;

        // SetCurrentEntry is called for its effect as well as for its category. The category cc is
        // compared later against each held entry's category to decide on withdrawal.
        var ll = SetCurrentEntry(WeekA.BnkNum);
        var cc = Categories[(int)ll.Category];

        if(Branche.Seed != -1)
        {
            // w0 ends up as the earlier of the two held entries' breakthrough weeks. InitW0 keeps
            // the Seed entry's own week so the two entries can be told apart later.
            var w0 = FindBreakthroughWeek(Branche.Seed, Branche.Style);
            var InitW0 = w0;
            var w1 = -1;

            if(Branche.RoundIndex != -1)
            {
                w1 = FindBreakthroughWeek(Branche.RoundIndex, 1);
                w0 = Mathf.Min(w0, w1);
            }
            var T0 = Brackets2[Branche.Seed][Branche.Style];
            SlFind = IsEligiblePair(WeekA.BnkNum, T0.BnkNum);

            // An eligible pair moves the deadline back one day. With DayOfWeek 3 and SlFind true,
            // a w0 of 2 triggers but a w0 of 3 does not. A retired player also triggers when
            // CurrentFatigue exceeds the days left until w0.
            if(w0 <= Calendar.DayOfWeek - (SlFind ? 1 : 0) || (p.Retired && !(Branche.CurrentFatigue <= w0 - Calendar.DayOfWeek)))
            {
                var Repo = true;

                // With two entries due on different weeks, only the earlier one is dropped if the
                // later one can still be reached. For example, with DayOfWeek 3, InitW0 2 and w1
                // 5, w0 becomes 5. Two training hours are added, the Seed entry is resolved, and
                // RoundIndex moves into Seed with Style 1.
                if(Branche.RoundIndex != -1 && InitW0 != w1)
                {
                    w0 = Mathf.Max(InitW0, w1);
                    if((w0 > Calendar.DayOfWeek - (SlFind ? 1 : 0)) && (!p.Retired || (Branche.CurrentFatigue <= w0 - Calendar.DayOfWeek)))
                    {
                        AddTrainingHours(p, w0 - Calendar.DayOfWeek, false);
                        Repo = false;
                        Branche.HasInjury = false;
                        if(w1 > InitW0)
                        {
                            ResolveCompetitor(BankNumActuWeek, CategoryKind.None, Branche.Style, -1, false, -1, Branche.Seed);
                            Branche.Seed = Branche.RoundIndex;
                            Branche.RoundIndex = -1;
                            Branche.Style = 1;
                        }
                        else
                        {
                            ResolveCompetitor(BankNumActuWeek, CategoryKind.None, 1, -1, false, -1, Branche.RoundIndex);
                            Branche.RoundIndex = -1;
                        }
                    }
                }

                // Repo still being true means neither entry can be kept, so each held entry is
                // handled in turn, first Seed and then RoundIndex.
                if(Repo)
                {
                    int Id0 = Branche.Seed;
                    int Id1 = Branche.RoundIndex;
                    int Qualif = Branche.Style;
                    int Q0;
                    for(Q0=0; Q0 < 2; Q0++)
                    {
                        int Id0_ = Id0;
                        Q0 = Qualif;
                        if(Id0_ == -1)
                            break;
                        int BankNum = BankNumActuWeek;
                        var Tour = Brackets2[Id0_][Q0];
                        if(Tour.BnkNum == -1)
                        {
                            CAssert.Check(Tour.BnkNum != -1, "");
                            Id0 = Id1;
                            Qualif = 1;
                            continue;
                        }

                        int BankNum2 = BankNum;
                        var p2 = GetPlayer(p.Partner[0]);
                        // In role 1 with a partner, the bracket may list either member of the
                        // pair. BankNum2 switches to the partner when only the partner is found,
                        // so later calls address the listed member.
                        bool Qualif0 = Q0 == 1 && p.Partner[0] != -1;
                        if(Qualif0)
                        {
                            CAssert.Check(p2.Partner[0] == BankNumActuWeek, "");
                            if(Tour.BnkNum != -1)
                            {
                                int Id1c = IndexOfPlayer(Tour, BankNum, true);
                                if(Id1c == -1)
                                {
                                    Id1c = IndexOfPlayer(Tour, p.Partner[0], true);
                                    CAssert.Check(Id1c != -1, "");
                                    if(Id1c != -1)
                                    {
                                        CAssert.Check(Tour.Partner[Id1c] == BankNumActuWeek, "");
                                        BankNum2 = p.Partner[0];
                                    }
                                }
                                else
                                {
                                    CAssert.Check(Tour.Partner[Id1c] == p.Partner[0], "");
                                }
                            }
                        }

                        var bk0 = Tournaments[Tour.BnkNum];
                        var cc1 = Categories[(int)bk0.Category];
                        bool Withdrawn = false;
                        // A held entry is withdrawn only when it is on the same tour as the
                        // current fixture, ranks no higher by TypeRank, and has the caller's Role.
                        // The exception is a human partner in doubles when havent1 is set.
                        if(cc.Tour == cc1.Tour && (sbyte)cc.TypeRank >= (sbyte)cc1.TypeRank && Q0==Role)
                        {
                            if(!havent1 || !Qualif0 || !p2.Human)
                            {
                                OpenMenu(MessageKind.Skill4, Id0_, Q0, BankNumActuWeek, 0f, 0f, false);
                                FindBankSlot(BankNum2, Tour.BnkNum, false, true, Q0, true, false);
                                Withdrawn = true;
                            }
                        }

                        // When no withdrawal happened, a Skill17 message goes out only for the
                        // caller's role or for a role with no start round recorded.
                        if(!Withdrawn && (Q0 == Role || p.Compet[Q0].StartRound == -1))
                        {
                            OpenMenu(MessageKind.Skill17, Id0_, Q0, BankNum2, 2f, 0f, false);
                        }

                        Id0 = Id1;
                        Qualif = 1;
                    }

                    // Both entries are released and cleared, and the rest of the week, 7 minus
                    // DayOfWeek, becomes training.
                    ResolveCompetitor(BankNumActuWeek, CategoryKind.None, Branche.Style, -1, false, -1, Branche.Seed);

                    if(Branche.RoundIndex != -1)
                    {
                        ResolveCompetitor(BankNumActuWeek, CategoryKind.None, 1, -1, false, -1, Branche.RoundIndex);
                    }

                    Branche.RoundIndex = -1;
                    Branche.Seed = -1;
                    AddTrainingHours(p, 7 - Calendar.DayOfWeek, false);
                    Branche.HasInjury = false;
                }
            }
        }
        else
        {
            // A player with no held entry trains out the week only when Active is set.
            if(Active)
            {
                AddTrainingHours(p, 7 - Calendar.DayOfWeek, false);
                Branche.HasInjury = false;
            }
        }

        // Runs on days before 7, or on any day when the fixture pairs with the held entry.
        if(Calendar.DayOfWeek < 7 || SlFind)
        {
            if(Branche.Seed != -1)
            {
                WildCard = true;
                OpenMenu(MessageKind.Skill18, -1, -1, BankNumActuWeek, PlanCoachTrip(p, false, Brackets2[Branche.Seed][Branche.Style].BnkNum), 1f, false);
                // A Rating of -1 means no entry is committed yet. Held entries are parked in
                // Compet StartRound, without overwriting existing values, and the zone cell is
                // emptied.
                if(p.Rating == -1)
                {
                    if(p.Compet[Branche.Style].StartRound == -1)
                        p.Compet[Branche.Style].StartRound = (sbyte)Branche.Seed;
                    if(p.Compet[1].StartRound == -1 && Branche.RoundIndex != -1)
                        p.Compet[1].StartRound = (sbyte)Branche.RoundIndex;

                    Branche.RoundIndex = -1;
                    Branche.Seed = -1;
                }
                else
                {
                    ArrayUtil.ckh<bool>(qualifiedFlags);

                    // A role's result is applied, unless the player is junior, and its start round
                    // cleared in the next loop. This happens when the fixture qualifies, when no
                    // start round exists, or when the bracket at that start round is not a
                    // qualifying one.
                    for(int i = 0; i < 2; i++)
                    {
                        if(WeekA.Qualif || p.Compet[i].StartRound == -1 || !Brackets2[p.Compet[i].StartRound][i].Qualif)
                        {
                            if(!p.Compet[i].IsJunior)
                                ApplyMatchResult(BankNumActuWeek, true, i);
                            p.Compet[i].IsSuspended = false;
                            qualifiedFlags[i] = true;
                        }
                    }

                    for(int i = 0; i < 2; i++)
                    {
                        if(qualifiedFlags[i])
                            p.Compet[i].StartRound = -1;
                    }

                    // Rating then stores the bank number of the kept entry's bracket.
                    p.Rating = Brackets2[Branche.Seed][Branche.Style].BnkNum;
                }

                p.Compet[0].IsActive = p.Compet[1].IsActive = false;
            }
            else
            {
                bool breakOut = false;
                if(WeekA.Qualif)
                {
                    // Looks for the player, or in role 0 the partner in Partner[1], in a
                    // non-qualifying alternative slot of the opposite role. Only a match in the
                    // same bracket as WeekA sets breakOut. A match elsewhere stops the search but
                    // still allows the coach centre.
                    for(int k = 0; k < MaxSlots; k++)
                    {
                        var tol = AltSlots[k][Role ^ 1];
                        if(tol.BnkNum != -1 && !tol.Qualif)
                        {
                            int e = IndexOfPlayer(tol, p.TourNum, true);
                            if(e == -1 && Role == 0 && p.Partner[1] != -1)
                                e = IndexOfPlayer(tol, p.Partner[1], true);
                            if(e != -1)
                            {
                                if(tol.BnkNum != WeekA.BnkNum)
                                    break;
                                breakOut = true;
                                break;
                            }
                        }
                    }
                }

                if(!breakOut)
                    WildCard = TryStartCoachCenter(p);
            }
        }

        // True when an entry was kept or the coach centre started.
        return WildCard;
    }

    internal void AdvanceObjective(Competitor active, CategoryInfo dateInfosIn, int CurrentWeek, int RoleFilter)
    {
        var p = GetZoneCell(active);
        // Progress counts only while an objective is set, sponsor weeks are non-zero and the
        // target is not yet met. This guard also keeps the wage below from being paid twice.
        if(p.Objective != -1 && p.SponsorNbWeek != 0 && p.NbObjectiveDone < p.NbObjective)
        {
            var obj = Objectives[p.Objective];
            int round = obj.Round;
            // Role 1 is checked against a round one earlier, so an objective round of 3 accepts
            // week 2 or earlier. A round of 0 stays 0. A Tie category in which both roles share
            // one start round is skipped entirely.
            if(RoleFilter == 1)
            {
                if(dateInfosIn.LevelInfo == CategoryKind.Tie && active.Compet[0].StartRound == active.Compet[1].StartRound)
                    return;
                if(round != 0)
                    round--;
            }
            // TypeRank values are compared as signed bytes. A tournament type at or below the
            // objective's type counts.
            if(CurrentWeek <= round && (sbyte)dateInfosIn.TypeRank <= (sbyte)obj.TournamentType)
            {
                // Tour 0 always counts, and other tours count only for junior players.
                if((sbyte)dateInfosIn.Tour == 0 || GetPlayerBank(active.TourNum).Junior)
                {
                    p.NbObjectiveDone++;
                    if(p.NbObjectiveDone == p.NbObjective)
                    {
                        // Paid once, when the completed count first equals NbObjective.
                        DistributeIncome(active, p.ObjectiveWage, -1, true);
                        OpenMenu(MessageKind.Skill24, -1, -1, active.TourNum, 0f, 0f, false);
                    }
                }
            }
        }
    }
}
