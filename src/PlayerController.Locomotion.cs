/*
 * Runs one frame of player locomotion and assembles the parameters of a shot. UpdateMovement takes
 * a snapshot of CursorPose, picks side, back and speed limits from position, role and court flags,
 * and builds a move vector either from input (Cooldown, CarryPower) or from the current
 * CursorPose. It then splits that vector along and across the snapshot, applies a turn limit and
 * adds the result into CursorPose. Anchor2 is advanced from CursorPose, and non-auto calls also
 * update Peak, distance, swing and animation state. BuildShotParams fills a PlayerState from the
 * ball's current state or a predicted PathStep, using the attribute helpers below and changing
 * some of this player's own fields along the way.
 */
using System;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// The result is CursorPose.cri() after this frame's change, or exactly maxSpeed when the cap
    /// applies, or zero when the result falls under the FixedMath.dbn(FixedFactory.hio) test;
    /// unless esk is set or the cap applied, it then passes through FixedMath.dbs. frameOffset is
    /// added to Court.CallKind only for the PathSegments window check, and autoPosition only allows
    /// AutoPos to run when the ball and position tests also pass.
    /// </summary>
    internal Fixed UpdateMovement(MoveFlags flags = MoveFlags.be, bool autoPosition = false, int frameOffset = 0)
    {
        // Stays 0 unless the CarryPower branch accepts lateral input; it is handed to UpdateSwing
        // only on non-auto calls.
        int swingDir = 0;
        Fixed maxSpeed = GetEffectiveLimit();
        Fixed range;
        Fixed accel;
        Fixed inputLength;
        // Starts at Fixed.dda(7) and is replaced by accelHigh in several hand, mode and bounds
        // cases below; it bounds the perpendicular correction removed from move.
        Fixed turnLimit = Fixed.dda(7);
        GetBounds(out range, out accel);
        // useInput holds only for be, esi and esk compared exactly, while isAuto also accepts any
        // combination that contains esk; flags equal to 0 gives neither.
        bool useInput = flags == MoveFlags.be || flags == MoveFlags.esi || flags == MoveFlags.esk;
        bool isAuto = flags == MoveFlags.esi || HasFlag(flags, MoveFlags.esk);
        bool outOfBounds = false;
        BallPhysics ball = PlayerController.Court.Ball2;
        // velocity and speed are fixed here, before CursorPose changes, so every later test
        // against speed sees the previous frame's value.
        FixedVector velocity = CursorPose;
        Fixed speed = velocity.crj();
        // Default limits of 800 and 150, replaced below depending on the tests on CursorPose.x,
        // PosX and the size of PosY.
        Fixed sideLimit = Fixed.dda(800);
        Fixed backLimit = Fixed.dda(150);
        if ((Fixed.def(CursorPose.x, 0) || Fixed.def(PosX, 0)) && Fixed.ded(FixedMath.dbi(PosY), 640))
        {
            sideLimit = Fixed.ddk(CCourt.ActiveLineMark, 100);
        }
        else if (Fixed.ded(CursorPose.x, 0) || Fixed.ded(PosX, 0))
        {
            sideLimit = Fixed.ddl(sideLimit, 30);
        }
        if (Fixed.ddw(PosX, Fixed.ddk(CCourt.ActiveLineMark, 100)))
        {
            backLimit = Fixed.dda(640);
        }
        // The bpf court flag selects CourtZone15 and CourtZone16 for the fdp role and CourtZone17
        // and CourtZone18 for any other role; range, accel and turnLimit share one zone value and
        // maxSpeed uses the other.
        if (Profile.Soul == PlayerRole.fdp)
        {
            if ((PlayerController.Court.Ball & CourtFlags.bpf) != 0)
            {
                range = Fixed.ddo(range, PlayerController.Court.CourtZone15);
                accel = Fixed.ddo(accel, PlayerController.Court.CourtZone15);
                turnLimit = Fixed.ddo(turnLimit, PlayerController.Court.CourtZone15);
                maxSpeed = Fixed.ddo(maxSpeed, PlayerController.Court.CourtZone16);
            }
            // With flags 0 an fdp player clears LastInputCode to -1 and stores ball.HeightLimitA
            // in PrevContext; the autoPosition test later compares PrevContext with HeightLimitA.
            if (flags == 0)
            {
                LastInputCode = -1;
                if (PlayerController.Court.Ball2.HeightLimitA * Physics > 0)
                {
                    HideSideModels(false);
                }
                PrevContext.Set(+ball.HeightLimitA);
            }
        }
        else
        {
            if ((PlayerController.Court.Ball & CourtFlags.bpf) != 0)
            {
                range = Fixed.ddo(range, PlayerController.Court.CourtZone17);
                accel = Fixed.ddo(accel, PlayerController.Court.CourtZone17);
                turnLimit = Fixed.ddo(turnLimit, PlayerController.Court.CourtZone17);
                maxSpeed = Fixed.ddo(maxSpeed, PlayerController.Court.CourtZone18);
            }
        }
        FixedVector move = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(0));
        Fixed cruiseSpeed = ApplyBaseOffset(range);
        Fixed accelLow;
        Fixed accelHigh;
        ComputeLimits(accel, out accelLow, out accelHigh);
        FixedVector projected;
        FixedVector projectedAlt;
        // On non-auto calls the first spawn projection is checked against sideLimit, 1800 and
        // backLimit. If it fails, turnLimit becomes accelHigh and outOfBounds is set, which limits
        // when the parallel part of move may be stripped later.
        if (!isAuto)
        {
            ComputeSpawnPosition(out projected, false);
            ComputeSpawnPosition(out projectedAlt, true);
            if (Fixed.ddw(FixedMath.dbi(projected.x), sideLimit) || Fixed.def(FixedMath.dbi(projected.y), 1800) || Fixed.ddx(projected.y * Physics, backLimit))
            {
                turnLimit = accelHigh;
                outOfBounds = true;
            }
            else
            {
                // turnLimit is raised to accelHigh when the left hand is set in mode erz, or when
                // neither hand is set, the role is fdp, esf is present and HeightLimitA times
                // Physics is below zero.
                if (!IsHandRight)
                {
                    if (IsHandLeft)
                    {
                        if (Mode == AnimState2.erz)
                        {
                            turnLimit = accelHigh;
                        }
                    }
                    else
                    {
                        if (Profile.Soul == PlayerRole.fdp && (flags & MoveFlags.esf) != 0)
                        {
                            if (PlayerController.Court.Ball2.HeightLimitA * Physics < 0)
                            {
                                turnLimit = accelHigh;
                            }
                        }
                    }
                }
            }
            // Input is dropped when Actor.CurrentKind is 59 or more or ActionState is nonzero; the
            // auto branch checks only ActionState.
            if (useInput && ((int)Actor.CurrentKind >= 59 || ActionState != 0))
            {
                useInput = false;
            }
        }
        else
        {
            // Auto calls skip projection: both projections become (0, PosY, 0), so the side test
            // here never runs and outOfBounds stays false.
            projectedAlt = new FixedVector(Fixed.dda(0), PosY, Fixed.dda(0));
            projected = projectedAlt;
            if (!IsHandRight)
            {
                if (IsHandLeft)
                {
                    if (Mode == AnimState2.erz)
                    {
                        turnLimit = accelHigh;
                    }
                }
                else
                {
                    // Unlike the non-auto branch, this uses HasFlag with esf or esk combined.
                    if (Profile.Soul == PlayerRole.fdp && HasFlag(flags, MoveFlags.esf | MoveFlags.esk))
                    {
                        if (PlayerController.Court.Ball2.HeightLimitA * Physics < 0)
                        {
                            turnLimit = accelHigh;
                        }
                    }
                }
            }
            if (ActionState != 0)
            {
                useInput = false;
            }
        }
        bool canSteer;
        bool normalizeSpeed;
        Fixed result;
        if (useInput)
        {
            // dir is 1, -1 or 0 by the sign tests on Cooldown. move.y takes Fixed.ddf(Cooldown)
            // only when the projected y times Physics meets the backLimit test with dir times
            // Physics below zero, or the 1800 test with dir times Physics above zero; && binds
            // tighter than ||, so these are two separate cases.
            int dir = Fixed.ded(Cooldown, 0) ? 1 : Fixed.ddc(Cooldown) ? -1 : 0;
            if (Fixed.ddw(projected.y * Physics, backLimit) && dir * Physics < 0 || Fixed.ded(projected.y * Physics, 1800) && dir * Physics > 0)
            {
                move.y = Fixed.ddf(Cooldown);
            }
            // The sign mapping here is the reverse of the Cooldown one. CarryPower is only
            // accepted when projected.x, combined with dir through Fixed.dei, passes the sideLimit
            // test.
            dir = Fixed.ded(CarryPower, 0) ? -1 : Fixed.ddc(CarryPower) ? 1 : 0;
            if (Fixed.ddx(Fixed.dei(projected.x, dir), sideLimit))
            {
                move.x = CarryPower;
                // A small hit-window state machine for fdp non-auto calls. One kind of CarryPower
                // stores the current CallKind in HitWindowStart and the sign-like dcm() value in
                // HitOffset. The other kind replays -HitOffset as move.x while the window is at
                // most 8 ticks old. For example, HitWindowStart 100 is still active at CallKind
                // 105, because 100 >= 105 - 8.
                if (Profile.Soul == PlayerRole.fdp && !isAuto)
                {
                    if (Fixed.ddt(CarryPower, 0))
                    {
                        if (HitWindowStart >= 0 && HitWindowStart >= PlayerController.Court.CallKind - 8 && PlayerController.Court.Ball2.HeightLimitA * Physics > 0)
                        {
                            // At exactly one tick after the window opened, passing the match-timer
                            // test against CourtZone14 closes the window to -1 instead of
                            // replaying it.
                            if (HitWindowStart == PlayerController.Court.CallKind - 1 && Fixed.def(Fixed.ddj(CGameTe.MatchTimer, PlayerController.Court.CourtZone14), 600))
                            {
                                HitWindowStart = -1;
                            }
                            else
                            {
                                // The sign of HitOffset picks BackwardBound or ForwardBound as the
                                // offset from PosX that is compared with Anchor.x.
                                if (HitOffset < 0)
                                {
                                    if (Fixed.ddx(Fixed.ddi(PosX, BackwardBound), Anchor.x))
                                    {
                                        move.x = Fixed.dda(-HitOffset);
                                    }
                                }
                                else
                                {
                                    if (Fixed.ddw(Fixed.ddj(PosX, ForwardBound), Anchor.x))
                                    {
                                        move.x = Fixed.dda(-HitOffset);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The window is reopened when the ball sign is negative, or when a window
                        // is already open, which moves its start to the current tick.
                        if (PlayerController.Court.Ball2.HeightLimitA * Physics < 0 || HitWindowStart != -1)
                        {
                            HitWindowStart = PlayerController.Court.CallKind;
                        }
                        HitOffset = CarryPower.dcm();
                    }
                }
                swingDir = dir;
            }
            // After this block inputLength is either move's crh length, or exactly 1 when that
            // length passes the Fixed.def test against 1 and move has been passed through
            // FixedVector.cre with it.
            inputLength = move.crh();
            if (Fixed.def(inputLength, 1))
            {
                move = FixedVector.cre(move, inputLength);
                inputLength = Fixed.dda(1);
            }
        }
        else
        {
            // AnimTimer -125 is the value BuildShotParams writes for source 0, so this only runs
            // for a scheduled ery animation. The target is Anchor shifted by the front-pose x
            // times Physics, and turnLimit becomes accelHigh when both the distance and the crf
            // tests pass.
            if (Profile.Soul == PlayerRole.fdp && AnimTimer != -125 && Mode == AnimState2.ery)
            {
                FixedVector target = new FixedVector(Anchor.x, Anchor.y, Fixed.dda(0));
                ref Fixed targetX = ref target.x;
                targetX = Fixed.ddj(targetX, GetFrontPose(Actor.CurrentKind).x * Physics);
                FixedVector toTarget = FixedVector.cqz(projectedAlt, target);
                if (Fixed.def(toTarget.crh(), 10) && Fixed.def(FixedVector.crf(toTarget, CursorPose), 0))
                {
                    turnLimit = accelHigh;
                }
            }
            // Without input, inputLength is zero, so the aim-spread correction further down does
            // nothing and the effect value uses only the speed term.
            inputLength = Fixed.dda(0);
        }
        // On non-auto calls, once MatchTimer passes the test against Aim, steering is disabled
        // during a court phase, when this player is not the active slot, or when move.y times
        // Physics passes the test. In the remaining case, style fvv with attack be passes accelLow
        // through Fixed.dei with 2.
        canSteer = true;
        if (!isAuto && Fixed.ddx(CGameTe.MatchTimer, Aim))
        {
            if ((int)PlayerController.Court.Phase > 0 || CourtSlot != PlayerController.Court.ActiveIndex || Fixed.deg(move.y * Physics, 0))
            {
                canSteer = false;
            }
            else
            {
                if (Bank.Style == PlayStyle.fvv && CurrentAttack == PhaseKind.be)
                {
                    accelLow = Fixed.dei(accelLow, 2);
                }
            }
        }
        // The non-short-circuit & gives the same result as && here because both sides are plain
        // bools.
        if ((Fixed.ddc(move.x) || Fixed.ddc(move.y)) & canSteer)
        {
            // blend is Fixed.ddp(speed, cruiseSpeed) only when speed passes the test against
            // cruiseSpeed, and otherwise 1. It is the weight given to FixedMath.dbw between
            // accelLow and accel.
            Fixed blend = Fixed.ddx(speed, cruiseSpeed) ? Fixed.ddp(speed, cruiseSpeed) : Fixed.dda(1);
            Fixed alignment = FixedVector.crf(move, velocity);
            // This damping runs only outside esi and when alignment passes the deg test.
            // angleIndex is 1024*(1+Physics.Value) plus the ddb of Heading; for example, with
            // Physics.Value 1 and ddb(Heading) 256 the index is 2304, and with Physics.Value -1 it
            // is just 256. Alignment is recomputed because move has changed.
            if (flags != MoveFlags.esi && Fixed.deg(alignment, 0))
            {
                if (Fixed.ddx(speed, Fixed.dei(cruiseSpeed, 2)))
                {
                    int angleIndex = 1024 * (1 + Physics.Value) + Fixed.ddb(Heading);
                    Fixed sin = Fixed.ddf(FixedFactory.Sin(angleIndex));
                    Fixed cos = FixedFactory.dex(angleIndex);
                    Fixed facing = Fixed.del(1, Fixed.ddi(Fixed.ddo(sin, move.x), Fixed.ddo(cos, move.y)));
                    Fixed overspeed = Fixed.ddp(speed, Fixed.dei(cruiseSpeed, 2));
                    facing = FixedMath.dbn(Fixed.ddn(facing, 1));
                    move = FixedVector.crd(move, Fixed.del(1, Fixed.ddo(Fixed.ddo(FixedFactory.dey(35), Fixed.ddj(facing, FixedFactory.dey(25))), Fixed.del(1, Fixed.ddn(overspeed, 2)))));
                    alignment = FixedVector.crf(move, velocity);
                }
                // A second reduction when the gap between Heading and PendingSteer passes the test
                // against 1024; the factor is built from that gap and 4096.
                if (Fixed.def(FixedMath.dbi(Fixed.ddj(Heading, PendingSteer)), 1024))
                {
                    move = FixedVector.crd(move, Fixed.del(1, Fixed.dek(FixedMath.dbi(Fixed.ddj(Heading, PendingSteer)), 4096)));
                }
            }
            // move is split into along, which follows the velocity snapshot, and across, which is
            // the rest. rawMove keeps the unsplit vector for the lateral push below.
            FixedVector along = FixedVector.crd(velocity, alignment);
            FixedVector across = FixedVector.cqz(move, along);
            FixedVector rawMove = move;
            // When alignment passes the negative-side test, along is a braking term: accelHigh
            // while speed is past stopThreshold, otherwise a value built from speed, 2 and
            // FrameTimeMs. stopThreshold grows with cruiseSpeed, CounterBalance and DefenseStat,
            // with FixedFactory.him as the lower bound of the Max.
            if (Fixed.ded(alignment, 0))
            {
                Fixed stopThreshold = Fixed.ddo(cruiseSpeed, Fixed.ddi(PlayerController.Court.CounterBalance, Fixed.ddo(FixedMath.Max(FixedFactory.him, Fixed.ddl(DefenseStat, 1)), FixedFactory.dey(15))));
                if (Fixed.ddw(speed, stopThreshold))
                {
                    along = FixedVector.crd(along, accelHigh);
                }
                else
                {
                    along = FixedVector.crd(along, Fixed.ddp(Fixed.dei(speed, 2), CGameTe.FrameTimeMs));
                }
            }
            else
            {
                // When alignment is on the positive side, along uses the same dbw weight as across
                // until speed reaches cruiseSpeed combined with alignment. Above cruiseSpeed, a
                // ratio of where speed sits between cruiseSpeed and maxSpeed, passed through
                // FixedMath.dbr with Friction, reduces accel. A zero-length along is left as it
                // is.
                if (Fixed.ddy(speed, Fixed.ddo(cruiseSpeed, alignment)))
                {
                    along = FixedVector.crd(along, FixedMath.dbw(accelLow, accel, blend));
                }
                else
                {
                    if (Fixed.ddw(speed, cruiseSpeed))
                    {
                        Fixed ratio = FixedMath.dbr(Fixed.ddp(Fixed.ddj(speed, cruiseSpeed), Fixed.ddj(maxSpeed, cruiseSpeed)), Friction);
                        Fixed alongLength = along.crh();
                        if (Fixed.def(alongLength, 0))
                        {
                            along = FixedVector.crd(along, Fixed.ddo(accel, FixedMath.Min(Fixed.dda(1), Fixed.ddp(Fixed.del(1, Fixed.ddo(ratio, FixedFactory.dey(90))), alongLength))));
                        }
                    }
                    else
                    {
                        along = FixedVector.crd(along, accel);
                    }
                }
            }
            // Large alignment magnitudes pass blend through Fixed.ddn with 1 before across uses
            // it.
            if (Fixed.ddx(FixedMath.dbi(alignment), FixedFactory.dey(50)))
            {
                blend = Fixed.ddn(blend, 1);
            }
            across = FixedVector.crd(across, FixedMath.dbw(accelLow, accel, blend));
            move = FixedVector.cqy(along, across);
            // perp is move with x and y swapped and one passed through Fixed.ddf, then reduced by
            // crd with its crf against CursorPose. If its length passes the test against turnLimit
            // times FrameTimeMs, only a turnLimit-sized share is taken from move and perpLength
            // becomes turnLimit; otherwise the whole of perp is removed.
            FixedVector perp = new FixedVector(Fixed.ddf(move.y), move.x, Fixed.dda(0));
            perp.crj();
            perp = FixedVector.crd(perp, FixedVector.crf(perp, CursorPose));
            Fixed perpLength = perp.crh();
            if (Fixed.ddv(perpLength, Fixed.ddo(turnLimit, CGameTe.FrameTimeMs)))
            {
                move = FixedVector.cqz(move, FixedVector.cre(FixedVector.crd(perp, turnLimit), perpLength));
                perpLength = turnLimit;
            }
            else
            {
                move = FixedVector.cqz(move, perp);
            }
            // An extra push past the dey(60) alignment test. lateral compares the PendingSteer
            // direction with the velocity snapshot (FixedFactory.hin under esi), and when it
            // passes the test against the negated dey(50), rawMove scaled by perpLength and push
            // is added back. A negative lateral reduces push further.
            if (Fixed.ddw(alignment, FixedFactory.dey(60)))
            {
                int steerIndex = 1024 * (1 + Physics.Value) + Fixed.ddb(PendingSteer);
                Fixed steerSin = Fixed.ddf(FixedFactory.Sin(steerIndex));
                Fixed steerCos = FixedFactory.dex(steerIndex);
                Fixed lateral = flags != MoveFlags.esi ? Fixed.ddi(Fixed.ddo(steerSin, velocity.x), Fixed.ddo(steerCos, velocity.y)) : FixedFactory.hin;
                if (Fixed.ddv(lateral, Fixed.ddf(FixedFactory.dey(50))))
                {
                    Fixed push = Fixed.ddo(Fixed.ddo(Fixed.ddj(alignment, FixedFactory.dey(60)), FixedFactory.dey(50)), blend);
                    if (Fixed.ded(lateral, 0))
                    {
                        push = Fixed.ddo(push, Fixed.ddp(Fixed.ddi(lateral, FixedFactory.dey(50)), Fixed.dem(0, FixedFactory.dey(50))));
                    }
                    move = FixedVector.cqy(move, FixedVector.crd(FixedVector.crd(rawMove, perpLength), push));
                }
            }
            // PeakHold only ever rises, taking the Max of its old value and move's length term.
            if (!isAuto && Fixed.def(alignment, 0))
            {
                PeakHold = FixedMath.Max(Fixed.dei(Fixed.ddo(move.crh(), FixedFactory.hio), 60), PeakHold);
            }
        }
        else
        {
            // Without steering, a moving CursorPose gets a move built from its cra form: capped by
            // turnLimit when speed passes both tests, otherwise taken from CursorPose over
            // FrameTimeMs. esj then forces move.x to plus or minus dey(90) depending on the sign
            // of CursorPose.x.
            if (Fixed.ddc(CursorPose.x) || Fixed.ddc(CursorPose.y))
            {
                if (Fixed.ddw(speed, Fixed.ddo(turnLimit, CGameTe.FrameTimeMs)) && Fixed.def(speed, 1))
                {
                    move = FixedVector.crd(FixedVector.cra(velocity), turnLimit);
                }
                else
                {
                    move = FixedVector.cre(FixedVector.cra(CursorPose), CGameTe.FrameTimeMs);
                    if ((flags & MoveFlags.esj) != 0)
                    {
                        if (Fixed.ded(CursorPose.x, 0))
                        {
                            move.x = Fixed.ddf(FixedFactory.dey(90));
                        }
                        else
                        {
                            move.x = FixedFactory.dey(90);
                        }
                    }
                }
                // esg and esh are applied after esj, so esg wins over esj and leaves move.x at
                // zero.
                if ((flags & MoveFlags.esg) != 0)
                {
                    move.x = Fixed.dda(0);
                }
                if ((flags & MoveFlags.esh) != 0)
                {
                    move.y = Fixed.dda(0);
                }
            }
        }
        // Only for flags 0 or esk, and only when inputLength lies between AimSpread and dey(85) by
        // the tests. If speed passes the test against a threshold built from maxSpeed and that
        // position, the part of move parallel to velocity is removed and inputLength is
        // recomputed. When outOfBounds is set, this happens only if the projection passes the
        // Fixed.def test against 0.
        if (flags == 0 || flags == MoveFlags.esk)
        {
            if (Fixed.ddv(inputLength, NetworkMatchSession.PackedPlayerInput.AimSpread) && Fixed.ddx(inputLength, FixedFactory.dey(85)))
            {
                Fixed threshold = Fixed.ddo(maxSpeed, FixedMath.dbw(Fixed.dek(inputLength, 2), inputLength, Fixed.ddp(Fixed.ddj(inputLength, NetworkMatchSession.PackedPlayerInput.AimSpread), Fixed.ddj(FixedFactory.dey(85), NetworkMatchSession.PackedPlayerInput.AimSpread))));
                if (Fixed.ddv(speed, threshold))
                {
                    Fixed projection = FixedVector.crf(move, velocity);
                    if (!outOfBounds || Fixed.def(projection, 0))
                    {
                        FixedVector parallel = FixedVector.crd(velocity, projection);
                        move = FixedVector.cqz(move, parallel);
                        inputLength = move.crh();
                    }
                }
            }
        }
        // Integration: CursorPose gains move times FrameTimeMs. Past the maxSpeed test it is
        // brought back to maxSpeed, the final dbs step is skipped and inputLength is zeroed. Under
        // the small-value test, x and y snap to zero while z is left alone.
        normalizeSpeed = true;
        CursorPose = FixedVector.cqy(CursorPose, FixedVector.crd(move, CGameTe.FrameTimeMs));
        result = CursorPose.cri();
        if (Fixed.ddw(result, FixedMath.dbn(maxSpeed)))
        {
            CursorPose = FixedVector.crd(CursorPose, Fixed.ddp(maxSpeed, FixedMath.dbs(result)));
            result = maxSpeed;
            normalizeSpeed = false;
            inputLength = Fixed.dda(0);
        }
        else
        {
            if (Fixed.ddx(result, FixedMath.dbn(FixedFactory.hio)))
            {
                result = Fixed.dda(0);
                CursorPose.x = CursorPose.y = Fixed.dda(0);
            }
        }
        // AutoPos runs when autoPosition is set and CurrentKind is under 59, and either the role
        // is fdq or all of the following hold: a positive ball sign, the PosY and CourtMode test,
        // the PrevState test, and one of PrevContext matching, a second bounce, |PosY| beyond 740,
        // or WasAirborne. AutoPos may rewrite flags, which the later esk and flags != 0 checks
        // see, while isAuto keeps its earlier value.
        if (autoPosition && (int)Actor.CurrentKind < 59 && (Physics * ball.HeightLimitA > 0 && Fixed.ddw(Fixed.ddk(PosY * Physics, 100), ball.CourtMode * Physics) && FixedMath.dbl(ball.PrevState.y, PosY) && (PrevContext == ball.HeightLimitA || ball.IsSecondBounce() || Fixed.ded(FixedMath.dbi(PosY), 740) || WasAirborne) || Profile.Soul == PlayerRole.fdq))
        {
            AutoPos(ref flags);
            result = CursorPose.cri();
            normalizeSpeed = true;
        }
        else
        {
            Cooldown2 = Fixed.dda(0);
        }
        // Anchor2 is advanced from CursorPose with 100 and FrameTimeMs on every call. While
        // CallKind+frameOffset lies within From..To, PathSegments.Source is added as well; past
        // To, only non-auto calls invalidate the segments.
        Anchor2 = FixedVector.cqy(Anchor2, FixedVector.crd(FixedVector.crd(CursorPose, Fixed.dda(100)), CGameTe.FrameTimeMs));
        if (PathSegments.IsValid() && PlayerController.Court.CallKind + frameOffset >= PathSegments.From)
        {
            if (PlayerController.Court.CallKind + frameOffset <= PathSegments.To)
            {
                Anchor2 = FixedVector.cqy(Anchor2, PathSegments.Source);
            }
            else
            {
                if (!isAuto)
                {
                    PathSegments.Invalidate();
                }
            }
        }
        if (!HasFlag(flags, MoveFlags.esk) & normalizeSpeed)
        {
            result = FixedMath.dbs(result);
        }
        // Non-auto bookkeeping: Peak only rises, the dpj effect mixes result relative to maxSpeed
        // with inputLength, and Profile.Dist[0] accumulates the ddb integer of this frame's
        // distance term.
        if (!isAuto)
        {
            Peak = FixedMath.Max(Fixed.ddo(result, FixedFactory.dey(360)), Peak);
            ApplyShotEffectValue(EffectKind.dpj, Fixed.ddi(Fixed.ddo(Fixed.ddp(result, maxSpeed), Fixed.ddi(FixedFactory.dey(50), Fixed.ddo(inputLength, FixedFactory.dey(40)))), Fixed.ddo(inputLength, FixedFactory.dey(75))));
            Profile.Dist[0] += Fixed.ddb(Fixed.ddi(Fixed.ddo(Fixed.dei(result, 100), CGameTe.FrameTimeMs), FixedFactory.hiq));
            // Back-line clamp. Past the 150 test, PosY is pinned to 150 times Physics and
            // CursorPose.y is zeroed. Otherwise a negative y motion is moved from CursorPose.y
            // into PosY and then cleared.
            if (Fixed.ddx(PosY * Physics, backLimit))
            {
                if (Fixed.ded(PosY * Physics, 150))
                {
                    CursorPose.y = Fixed.dda(0);
                    PosY = Fixed.dda(150 * Physics);
                }
                else
                {
                    if (Fixed.ded(CursorPose.y * Physics, 0))
                    {
                        PosY = Fixed.ddj(PosY, Fixed.ddo(Fixed.dei(CursorPose.y, 100), CGameTe.FrameTimeMs));
                        CursorPose.y = Fixed.dda(0);
                    }
                }
            }
            // UpdateSwing runs before TryEnterStage on every non-auto call.
            UpdateSwing(swingDir);
            TryEnterStage();
            // For fdq, followPath comes from RecalculatePath, and because of &&, TryFollowLine
            // runs only after the other tests pass, with PathLatched set only when it succeeds.
            // For any other role, a planned swing fires in ery mode unless esc is set, the track
            // advances, and followPath is true.
            if (Physics * PlayerController.Court.Ball2.HeightLimitA > 0)
            {
                bool followPath;
                if (Profile.Soul == PlayerRole.fdq)
                {
                    followPath = RecalculatePath();
                    if (FootState.IsReversed && AnimTimer > 0 && !Fixed.ddw(ball.CourtMode * Physics, Fixed.ddk(Fixed.ddi(PosY * Physics, Fixed.deh(13, Scale2)), 12)) && TryFollowLine(false))
                    {
                        PathLatched = true;
                    }
                }
                else
                {
                    if (Mode == AnimState2.ery)
                    {
                        if ((ControlFlags & ShotFlags.esc) == 0)
                        {
                            TriggerPlannedSwing();
                        }
                    }
                    AdvanceAlongTrack(flags != 0);
                    followPath = true;
                }
                // The current animation restarts at a time built from its first Infos value and
                // AnimTimer times FrameTimeMs, so it stays aligned with the scheduled hit; -125
                // excludes the unscheduled state.
                if (Mode == AnimState2.ery & followPath && AnimTimer != -125)
                {
                    Fixed animTime = Fixed.ddj(Animations[(int)Actor.CurrentKind].Infos[0], Fixed.deh(AnimTimer, CGameTe.FrameTimeMs));
                    Actor.StartAnim(Actor.CurrentKind, true, Fixed.ddf(animTime), AnimId.bjy);
                }
            }
            // Once MatchTimer has passed Timer by the 1000 test, Marker is hidden and Timer is
            // reset so the check stops.
            if (Fixed.ddc(Timer))
            {
                if (Fixed.deg(Fixed.ddj(CGameTe.MatchTimer, Timer), 1000))
                {
                    Marker.SetActive(false);
                    Timer = Fixed.dda(0);
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Reads Attributes by skill, combined with FixedFactory.hio and optionally Bias; GetLimbSet is
    /// the same shape over Modifiers by limb.
    /// </summary>
    internal Fixed GetLimbBase(SkillKind skill, bool withBias = false)
    {
        Fixed value = Fixed.ddo(Attributes[(int)skill], FixedFactory.hio);
        if (withBias)
        {
            value = Fixed.ddo(value, Bias);
        }
        return value;
    }
    internal Fixed GetLimbSet(LimbSet limb, bool withBias = false)
    {
        Fixed value = Fixed.ddo(Modifiers[(int)limb], FixedFactory.hio);
        if (withBias)
        {
            value = Fixed.ddo(value, Bias);
        }
        return value;
    }
    /// <summary>
    /// Bonus is applied in full above the dey(50) test; below it, a weight between half-strength
    /// (Fixed.ddn with 2) and full Bonus is taken from value through FixedMath.dbw.
    /// </summary>
    internal void ClampAcceleration(ref Fixed value)
    {
        if (Fixed.ddw(value, FixedFactory.dey(50)))
        {
            value = Fixed.ddj(value, Bonus);
            return;
        }
        value = Fixed.ddj(value, FixedMath.dbw(Fixed.ddn(Bonus, 2), Bonus, Fixed.ddm(value, 1)));
    }
    /// <summary>
    /// Same as GetLimbBase, but a Bonus passing the ddc test also runs the value through
    /// ClampAcceleration.
    /// </summary>
    internal Fixed GetLimbOffset(SkillKind skill, bool withBias = false)
    {
        Fixed value = Fixed.ddo(Attributes[(int)skill], FixedFactory.hio);
        if (withBias)
        {
            value = Fixed.ddo(value, Bias);
        }
        if (Fixed.ddc(Bonus))
        {
            ClampAcceleration(ref value);
            return value;
        }
        return value;
    }
    /// <summary>
    /// Returns value unchanged above the dey(50) test on factor, and otherwise a dbw mix weighted
    /// by factor.
    /// </summary>
    internal Fixed ApplyDamping(Fixed value, Fixed factor)
    {
        if (Fixed.ddw(factor, FixedFactory.dey(50)))
        {
            return value;
        }
        return FixedMath.dbw(Fixed.del(1, Fixed.ddn(Fixed.del(1, value), 2)), value, Fixed.ddm(factor, 1));
    }
    internal Fixed ToFrames(Fixed value)
    {
        return Fixed.dei(value, 60);
    }
    /// <summary>
    /// ComputeRecoil and ComputeStep work as a pair: BuildShotParams removes ComputeRecoil(Control)
    /// from Form, takes its ddp against ComputeStep(Control, 1) as a ratio, changes Control, and
    /// then rebuilds Form from both helpers with that ratio.
    /// </summary>
    internal Fixed ComputeRecoil(Fixed control)
    {
        return Fixed.deh(10, Fixed.ddi(Fixed.ddo(control, FixedFactory.dey(300)), FixedFactory.dey(200)));
    }
    internal Fixed ComputeStep(Fixed control, Fixed scale)
    {
        return Fixed.ddo(Fixed.ddk(Fixed.dei(control, 75), 20), scale);
    }
    /// <summary>
    /// When source is etj the state describes a predicted PathStep at AnimTimer, and otherwise the
    /// ball's current state. Besides state, this writes this player's ActionCost, Cooldown,
    /// AnimState, CurrentFacing, AnimTimer, Mode, ComputedSpeed and ComputedOffset, and may start
    /// animations.
    /// </summary>
    internal void BuildShotParams(PlayerState state, ActionIds source = ActionIds.eti)
    {
        BallPhysics ball = PlayerController.Court.Ball2;
        // step is requested only for etj; each field below falls back to the ball's current values
        // whenever step is null.
        BallPhysics.PathStep step = (source == ActionIds.etj) ? ball.GetStep(AnimTimer, true, true) : null;
        state.Profile = source;
        state.Ranking = ((step != null) ? step.Pos : ball.State);
        state.Standing = ((step != null) ? step.Speed : ball.PrevState);
        state.Ambition = ((step != null) ? step.Spin : ball.CurrentSpin);
        state.Durability = Fixed.dek(Fixed.ddj(CGameTe.MatchTimer, PlayerController.Court.CourtZone14), 1000);
        state.Sharpness = FixedFactory.him;
        if (source == ActionIds.etj)
        {
            state.Potential = ball.BounceCount;
            state.Salary = Fixed.ddi(Fixed.dem(AnimTimer, Fixed.ddp(ball.StepClock, ball.TimeStep)), FixedFactory.dey(50)).dcm();
            for (int i = 0; i < 3; i++)
            {
                if (ball.BounceSteps[i] == -1 || state.Salary < ball.BounceSteps[i])
                {
                    break;
                }
                state.Potential++;
                state.Salary -= ball.BounceSteps[i];
            }
            state.Durability = Fixed.ddi(state.Durability, Fixed.dek(Fixed.deh(AnimTimer, CGameTe.FrameTimeMicro), 1000));
        }
        else
        {
            state.Potential = ball.BounceCount;
            state.Salary = 0;
        }
        // The Schedules index masks the whole sum with 31, since + and - bind tighter than &. For
        // example, CallKind 40, AnimTimer 3 and Delay 10 read slot 33 & 31 = 1.
        if (PlayerController.Court.LobCount != 0 && source == ActionIds.etj && Profile.Soul == PlayerRole.fdp && AnimTimer < Delay)
        {
            AnimSlot slot = Schedules[(PlayerController.Court.CallKind + AnimTimer - Delay & 31)];
            ActionCost = slot.Fire;
            Cooldown = slot.Current;
            state.Discipline = slot.Target;
            state.Pressure = slot.Previous;
            state.Form = slot.Default;
        }
        else
        {
            // The replay branch records the input frame before replaying it; both run only for
            // source 0, nonzero LobCount and the fdp role.
            if (source == 0 && PlayerController.Court.LobCount != 0 && Profile.Soul == PlayerRole.fdp)
            {
                RecordInputFrame(true);
                ReplayInputFrame(false);
            }
            state.Discipline = BaseAngleA;
            state.Pressure = BaseAngleB;
            state.Form = BaseAngleC;
        }
        state.Age = GetReceiverIndex();
        state.Equipment = PhaseKind.oz;
        state.Timing = FixedFactory.hin;
        state.Control = GetLimbBase(SkillKind.doo, false);
        state.Range = Fixed.dda(90);
        // ActionCost 2 with a Cooldown that fails the ddc test shifts Pressure by ToFrames of the
        // delay time. Otherwise a negative Cooldown times Physics moves Form by ComputeStep and
        // passes it through FixedMath.dbj with ComputeRecoil and 90.
        if (PlayerController.Court.LobCount != 0 && Profile.Soul == PlayerRole.fdp)
        {
            if (ActionCost == 2 && !Fixed.ddc(Cooldown))
            {
                state.Pressure = Fixed.ddi(state.Pressure, ToFrames(Fixed.dei(CGameTe.FrameTimeMs, Delay)));
            }
            else
            {
                if (Fixed.ded(Cooldown * Physics, 0))
                {
                    state.Form = FixedMath.dbj(Fixed.ddi(state.Form, ComputeStep(state.Control, Fixed.dei(CGameTe.FrameTimeMs, Delay))), ComputeRecoil(state.Control), Fixed.dda(90));
                }
            }
        }
        // Source 0 picks a swing animation when CurrentKind is 50 or more. Ids 0 to 10 follow the
        // HeadingLimit test, which side PosX is on compared with the ball x, BounceCount and the
        // alt-shot input. The ternary binds loosest, so a non-alt input gives 3 plus
        // Modifiers[31].dcm(); with a dcm() of 1 that is id 4.
        if (source == 0)
        {
            state.Coach = Actor.CurrentKind;
            if ((int)state.Coach >= 50)
            {
                int side = Physics * Modifiers[30].dcm();
                AnimId anim;
                if (Fixed.ddw(state.Ranking.d, HeadingLimit))
                {
                    anim = (AnimId)(IsOutsideSwingZone(state.Ranking.x, state.Ranking.y, state.Pos.x, AnimId.bhx) ? 7 : 6);
                }
                else
                {
                    if (Fixed.ddx(Fixed.dei(PosX, side), Fixed.dei(state.Ranking.x, side)))
                    {
                        anim = (AnimId)((ball.BounceCount != 0) ? (IsAltShotInput() ? 5 : 3 + Modifiers[31].dcm()) : 10);
                    }
                    else
                    {
                        anim = (AnimId)((ball.BounceCount != 0) ? (IsAltShotInput() ? 2 : 0 + Modifiers[32].dcm()) : 9);
                    }
                }
                // The special-shot variant is used only when the entry AnimOffset further on has
                // speed data.
                if (IsSpecialShotInput() && Animations[(int)anim + AnimOffset].HasSpeed())
                {
                    anim = (AnimId)((int)anim + AnimOffset);
                }
                state.Coach = anim;
                AnimState = anim;
                CurrentFacing = anim;
                Actor.StartAnim(anim, false, Fixed.ddf(Animations[(int)anim].Infos[0]), AnimId.bjy);
            }
            else
            {
                // A current animation below 50 is restarted one frame in only when its clock has
                // passed the half-clip test or is still within the early window.
                if (Fixed.ddw(Fixed.ddj(Actor.Clock, Animations[(int)state.Coach].Infos[0]), Fixed.ddo(Fixed.ddj(Animations[(int)state.Coach].ClipFrames, Animations[(int)state.Coach].Infos[0]), FixedFactory.dey(50))) || Fixed.ddx(Actor.Clock, Fixed.ddj(Animations[(int)state.Coach].Infos[0], Fixed.ddo(CGameTe.FrameTimeMs, FixedFactory.dey(150)))))
                {
                    Actor.StartAnim(state.Coach, false, Fixed.ddf(Fixed.ddj(Animations[(int)state.Coach].Infos[0], CGameTe.FrameTimeMs)), AnimId.bjy);
                }
            }
            // -125 marks that no scheduled hit is pending; UpdateMovement checks this value before
            // re-timing animations.
            AnimTimer = -125;
            Mode = AnimState2.erz;
        }
        else
        {
            if (source == ActionIds.etj)
            {
                // A stored bhx is replaced by bjy before it is used.
                state.Coach = ((AnimState == AnimId.bhx) ? AnimId.bjy : AnimState);
            }
            else
            {
                state.Coach = Actor.CurrentKind;
            }
        }
        // Kit depends on Inventory first (bka or bkb give dol), then on Scout; ApplyShotProfile
        // runs after Kit is set.
        state.Scout = NormalizeMode(state.Coach);
        state.Inventory = GetBoneRig(state.Coach);
        if (state.Inventory == Limb.bka || state.Inventory == Limb.bkb)
        {
            state.Kit = HitKind.dol;
        }
        else
        {
            if (state.Scout == AnimId.bkd || state.Scout == AnimId.ble)
            {
                state.Kit = HitKind.dom;
            }
            else
            {
                state.Kit = HitKind.dok;
            }
        }
        ApplyShotProfile(state.Inventory, state);
        // The partner is the receiver chosen by GetReceiverIndex. Its Anchor2 is the default
        // Approach, and fdq etj shots replace it with the partner's computed trajectory.
        PlayerController partner = PlayerController.Court.Players[state.Age];
        state.Approach = partner.Anchor2;
        if (ActionCost != 0 || Profile.Soul == PlayerRole.fdq)
        {
            Fixed power;
            // For fdq etj shots, SolveApproachTime takes Anchor and spawn by ref and writes
            // ComputedOffset. ComputedSpeed then feeds Recovery, with FixedFactory.him as the
            // floor of the Max, and Reserve is scaled by the offset.
            if (Profile.Soul == PlayerRole.fdq && source == ActionIds.etj)
            {
                state.Reserve.x = Fixed.ddj(Anchor.x, PosX);
                state.Reserve.y = Fixed.ddj(Anchor.y, PosY);
                state.Reserve.crj();
                FixedVector spawn;
                ComputeSpawnPosition(out spawn, false);
                Fixed lead = Fixed.dek(Fixed.ddj(ReferenceTime, CGameTe.MatchTimer), 1000);
                ComputedSpeed = Fixed.ddi(SolveApproachTime(ref Anchor, lead, ref spawn, out ComputedOffset, Direction2.Medium), Fixed.ddp(BaseSpeed2, Floor));
                state.Recovery = Fixed.ddo(FixedMath.Max(FixedFactory.him, ComputedSpeed), Floor);
                state.Reserve = FixedVector.crd(state.Reserve, ComputedOffset);
                partner.ComputeTrajectory(out state.Approach, false, lead);
            }
            else
            {
                state.Recovery = BaseSpeed2;
            }
            power = state.Recovery;
            // For fdq, dol and dom kits raise power toward a Durability-based Min and combine it
            // with Ceiling. Other kits whose Reference.y is far from PosY by the 600 test combine
            // power with dey(125), using dey(10) as the floor.
            if (Profile.Soul == PlayerRole.fdq)
            {
                if (state.Kit == HitKind.dol || state.Kit == HitKind.dom)
                {
                    power = FixedMath.Max(power, FixedMath.Min(Fixed.ddo(state.Durability, FixedFactory.dey(20)), FixedFactory.dey(25)));
                    power = Fixed.ddo(power, Ceiling);
                }
                else
                {
                    if (Fixed.def(FixedMath.dbi(Fixed.ddj(Reference.y, PosY)), 600))
                    {
                        power = FixedMath.Max(Fixed.ddo(power, FixedFactory.dey(125)), FixedFactory.dey(10));
                    }
                }
            }
            // The power curve is reshaped only between the RampLow and ClampMax tests. Its
            // exponent comes from Attributes 28, 19 and 21, and the sign of curve picks which of
            // the two formulas is used.
            if (state.Kit != HitKind.dol && state.Kit != HitKind.dom && Fixed.ddw(power, ClampMax) && Fixed.ddx(power, RampLow))
            {
                Fixed curve = Fixed.dek(Fixed.ddj(Attributes[28], Fixed.dek(Fixed.ddi(Attributes[19], Attributes[21]), 2)), 20);
                if (Fixed.dee(curve, 0))
                {
                    curve = Fixed.del(1, Fixed.ddo(curve, FixedFactory.dey(11)));
                }
                else
                {
                    curve = FixedMath.dbs(Fixed.dej(1, Fixed.dem(1, Fixed.ddo(curve, FixedFactory.dey(32)))));
                }
                power = Fixed.ddi(Fixed.ddo(FixedMath.dbr(Fixed.ddp(Fixed.ddj(power, ClampMax), RampHigh), curve), RampHigh), ClampMax);
            }
            // Agility uses the dbr form below the ClampMin test and power against ClampMin above
            // it; Precision then takes Agility and DefenseStat.
            if (Fixed.ddx(power, ClampMin))
            {
                state.Agility = Fixed.ddn(FixedMath.dbr(Fixed.dda(2), Fixed.ddp(power, FixedFactory.dey(30))), 2);
            }
            else
            {
                state.Agility = Fixed.ddp(power, ClampMin);
            }
            state.Precision = Fixed.ddo(state.Precision, Fixed.ddo(state.Agility, DefenseStat));
        }
        else
        {
            state.Agility = Fixed.dda(1);
            state.Recovery = BaseSpeed2;
        }
        state.Hand = DataMode.dmc;
        Fixed offset;
        // For fdq etj shots, the offset comes from a negative ComputedSpeed with 25 as the Min
        // cap. For others, it is the ball x minus the player's front-pose x, and Reserve is
        // overwritten with CursorPose.
        if (source == ActionIds.etj && Profile.Soul == PlayerRole.fdq)
        {
            offset = Fixed.dda(0);
            if (Fixed.ded(ComputedSpeed, 0))
            {
                offset = Fixed.ddi(offset, FixedMath.Min(Fixed.dda(25), Fixed.ddo(Fixed.ddo(Fixed.ddf(ComputedSpeed), FixedFactory.dey(50)), ComputedOffset)));
            }
            state.Pos = Anchor;
        }
        else
        {
            offset = Fixed.ddj(state.Ranking.x, Fixed.ddi(PosX, GetFrontPose(state.Coach).x * Physics));
            state.Pos = Anchor2;
            state.Reserve = CursorPose;
        }
        // Confidence grows with |offset| against SweetSpotMin and SweetSpotMax, with
        // FixedFactory.him as its floor; a Boost passing the test against 1 applies SweetSpotBonus
        // to both Confidence and SweetSpotScale.
        state.Confidence = FixedMath.Max(FixedFactory.him, Fixed.ddo(Fixed.ddj(FixedMath.dbi(offset), PlayerController.SweetSpotMin), PlayerController.SweetSpotMax));
        state.SweetSpotScale = PlayerController.SweetSpotMax;
        if (Fixed.def(Boost, 1))
        {
            state.Confidence = Fixed.ddo(state.Confidence, PlayerController.SweetSpotBonus);
            state.SweetSpotScale = Fixed.ddo(state.SweetSpotScale, PlayerController.SweetSpotBonus);
        }
        // For bjz with Modifiers 11 or 12, Form is held as a ratio of ComputeStep while Control
        // changes twice, so the rebuilt Form follows the new Control. Range is adjusted between
        // the two changes, and Control ends capped at FixedFactory.hin.
        if (state.Inventory == Limb.bjz)
        {
            if (Fixed.ddc(Modifiers[11]) || Fixed.ddc(Modifiers[12]))
            {
                bool hasForm = Fixed.ddu(state.Form, 0);
                Fixed formRatio = FixedFactory.him;
                if (hasForm)
                {
                    state.Form = Fixed.ddj(state.Form, ComputeRecoil(state.Control));
                    formRatio = Fixed.ddp(state.Form, ComputeStep(state.Control, Fixed.dda(1)));
                }
                state.Control = Fixed.ddi(state.Control, Fixed.ddo(Fixed.ddo(Modifiers[11], FixedFactory.hio), FixedFactory.dey(40)));
                state.Range = Fixed.ddo(state.Range, Fixed.dem(1, Fixed.dek(FixedMath.Max(FixedFactory.him, Fixed.ddj(state.Control, FixedFactory.dey(50))), 2)));
                state.Control = FixedMath.Max(FixedFactory.him, Fixed.ddj(state.Control, Fixed.ddo(Fixed.ddo(Modifiers[12], FixedFactory.hio), FixedFactory.dey(40))));
                if (hasForm)
                {
                    state.Form = Fixed.ddi(ComputeRecoil(state.Control), ComputeStep(state.Control, formRatio));
                }
                if (Fixed.ddw(state.Control, FixedFactory.hin))
                {
                    state.Control = FixedFactory.hin;
                }
            }
        }
        state.Nerve = Fixed.ddk(state.Technique, 1);
        // Accuracy comes from ComputeTargetSpeed2 with a flight time. Non-etj uses StepClock and
        // etj uses Salary steps; before the first bounce either one is floored by a Durability
        // term.
        if (source != ActionIds.etj)
        {
            Fixed flightTime = ball.StepClock;
            if (ball.BounceCount == 0)
            {
                flightTime = FixedMath.Max(flightTime, Fixed.ddo(state.Durability, FixedFactory.dey(50)));
            }
            state.Accuracy = ComputeTargetSpeed2(state, flightTime);
        }
        else
        {
            Fixed bounceTime = Fixed.deh(state.Salary, ball.TimeStep);
            if (state.Potential == 0)
            {
                bounceTime = FixedMath.Max(bounceTime, Fixed.ddo(Fixed.ddi(state.Durability, Fixed.ddj(Fixed.deh(state.Salary, ball.TimeStep), ball.StepClock)), FixedFactory.dey(50)));
            }
            state.Accuracy = ComputeTargetSpeed2(state, bounceTime);
        }
        state.Spin = Fixed.ddo(state.Standing.crh(), CCourt.CourtDepthFactor);
        state.Reflex = Fixed.ddo(FixedMath.dbs(Fixed.ddi(FixedMath.dbn(state.Standing.x), FixedMath.dbn(state.Standing.y))), FixedFactory.dfa(36));
        state.Tempo = Fixed.dda(1);
        state.IsRetired = false;
        // Courage is computed twice: the GetLimbBase value, plus dey(15) when the shot is allowed,
        // feeds Tactics, and then the GetLimbOffset value replaces it in state. Moving these lines
        // would change Tactics.
        state.Courage = GetLimbBase(SkillKind.fsg, false);
        if (IsShotAllowed(AnimState))
        {
            state.Courage = Fixed.ddi(state.Courage, FixedFactory.dey(15));
        }
        state.Tactics = Fixed.dek(Fixed.ddo(FixedFactory.dey(140), FixedMath.dbj(Fixed.ddl(state.Spin, 35), FixedFactory.him, Fixed.dda(20))), 20);
        state.Tactics = Fixed.ddo(state.Tactics, Fixed.ddi(state.Courage, IsStyle(PlayStyle.fsg) ? FixedFactory.dey(50) : FixedFactory.him));
        state.Courage = GetLimbOffset(SkillKind.fsg, false);
        if (IsShotAllowed(AnimState))
        {
            state.Courage = Fixed.ddi(state.Courage, FixedFactory.dey(15));
        }
        // Instinct compares |CursorPose.x| with GetEffectiveLimit, and Tactics gains a term from
        // it, clamped through FixedMath.dbj.
        state.Instinct = Fixed.ddp(FixedMath.dbi(CursorPose.x), GetEffectiveLimit());
        state.Tactics = Fixed.ddi(state.Tactics, FixedMath.dbs(FixedMath.dbj(Fixed.ddp(Fixed.ddj(state.Instinct, FixedFactory.dey(20)), FixedFactory.dey(50)), FixedFactory.him, FixedFactory.hin)));
        // IsLoaned holds only for bjz when Modifiers[31] fails the ddc test and either Pressure
        // fails it or Form passes it.
        state.IsLoaned = (state.Inventory == Limb.bjz && !Fixed.ddc(Modifiers[31]) && (!Fixed.ddc(state.Pressure) || Fixed.ddc(state.Form)));
        state.IsCaptain = false;
    }
}
