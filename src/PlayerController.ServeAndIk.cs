/*
 * Runs a player's serve each frame and sets up and applies the bone adjustments that move the arm
 * and racket near the sweet spot. UpdateStroke handles two cases. Before the rally it runs the
 * toss animation and can abort the serve; at the serve frame it works out power, base angles, the
 * shot lane and the anchor point, then calls Serve. ApplyImpactIk samples a list of animations
 * with the model in a neutral transform and stores per-clip bone segments, targets and curvature
 * in each clip's SmoothSettings. SmoothAngles and UpdateSweetSpot ease the CurrentYaw and
 * CurrentRoll angles and apply them to the forearm and anchor bones, and UpdateIkSolver runs the
 * FinalIK full-body solver only when a ground, foot or idle step reported a change. State is
 * shared through the static Court and LimbData members, so one player's call changes what the next
 * call sees.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal partial class PlayerController : SkinMeshRig {
    /// <summary>
    /// Called per frame for the serving player. When Court.ActionMode is above 1 it rebuilds shot
    /// parameters, moves the player and, on the one serve frame, picks the whole serve. Otherwise
    /// it drives the pre-serve animation 51 and may abort or repeat the toss.
    /// </summary>
    internal void UpdateStroke() {
        int animKind = (int)this.Actor.CurrentKind;
        Fixed clock = this.Actor.Clock;
        BallPhysics ball = PlayerController.Court.Ball2;
        // ActionMode is compared as an int throughout: above 1 means the rally branch, below 4
        // allows the serve frame, below 2 allows a repeated toss, and 0 blocks the abort.
        bool rallyStarted = (int)PlayerController.Court.ActionMode > 1;
        if (rallyStarted) {
            PlayerController activePlayer = PlayerController.Court.Players[PlayerController.Court.ActivePlayer];
            // ActiveBody is a shared static state object, so every field written into it here is
            // seen by Serve and by any other player that reads ActiveBody.
            PlayerState state = PlayerController.ActiveBody;
            this.BuildShotParams(state, ActionIds.StrokeAction);
            // Age is reused to hold the active player's court slot; further down it indexes
            // Court.Players to find the opponent for the guard check.
            state.Age = activePlayer.CourtSlot;
            this.UpdateMovement();
            // The serve logic runs only while animation kind 8 is playing, the clock passes the
            // Fixed.ddv test against a point derived from animation 8's first timing entry and the
            // frame time, and ActionMode is still below 4. On every other frame only Serve runs.
            bool atServeFrame = animKind == 8 && Fixed.ddv(clock, Fixed.ddj(this.Animations[8].Infos[0], Fixed.ddn(CGameTe.FrameTimeMs, 1))) && (int)PlayerController.Court.ActionMode < 4;
            if (atServeFrame) {
                bool isAttack = false;
                bool useDrive = false;
                int curveIndex;
                Fixed zoneBlend;
                // These branches split CourtZone03 into bands with edges at -50, 0 and 75. The
                // first branch fixes the blend at 0 and the last fallback fixes it at 1.
                // curveIndex chooses which pair of neighbouring ShotCurve entries, curveIndex and
                // curveIndex+1, FixedMath.dbw blends between.
                if (Fixed.ddx(PlayerController.Court.CourtZone03, FixedFactory.dey(-50))) {
                    curveIndex = 0;
                    zoneBlend = Fixed.dda(0);
                } else {
                    bool insideZone = Fixed.ded(PlayerController.Court.CourtZone03, 0);
                    if (insideZone) {
                        curveIndex = 0;
                        zoneBlend = Fixed.ddp(Fixed.ddj(PlayerController.Court.CourtZone03, FixedFactory.dey(-50)), Fixed.del(0, FixedFactory.dey(-50)));
                    } else {
                        curveIndex = 1;
                        bool belowLimit = Fixed.ddx(PlayerController.Court.CourtZone03, FixedFactory.dey(75));
                        if (belowLimit) {
                            zoneBlend = Fixed.ddp(Fixed.ddl(PlayerController.Court.CourtZone03, 0), Fixed.ddl(FixedFactory.dey(75), 0));
                        } else {
                            zoneBlend = Fixed.dda(1);
                        }
                    }
                }
                Fixed spread;
                Fixed power;
                Fixed aimOffset;
                Fixed offset;
                // A non-zero BounceFrame picks table A plus a reach-based power correction; a zero
                // BounceFrame uses table B alone. Both tables are indexed first by the player's
                // Bank.Style.
                if ((int)PlayerController.Court.BounceFrame != 0) {
                    power = FixedMath.dbw(PlayerController.ShotCurveA[(int)this.Bank.Style][curveIndex], PlayerController.ShotCurveA[(int)this.Bank.Style][curveIndex + 1], zoneBlend);
                    Fixed reach;
                    // The spread written here is overwritten later by the ComputeReach calls
                    // further down, so only reach is used from this call.
                    this.ComputeReach(Fixed.dda(1), out reach, out spread);
                    power = Fixed.ddo(power, Fixed.ddi(Fixed.ddo(FixedMath.dbj(Fixed.dek(Fixed.ddl(reach, 140), 25), FixedFactory.him, FixedFactory.hin), FixedFactory.dey(75)), FixedFactory.dey(25)));
                    // RollVolleyChance takes power by reference and returns whether the serve is
                    // an attack. That flag decides the no-bounce lane odds, the anchor placement
                    // and Court.IsRallyActive.
                    isAttack = this.RollVolleyChance(ref power);
                } else {
                    power = FixedMath.dbw(PlayerController.ShotCurveB[(int)this.Bank.Style][curveIndex], PlayerController.ShotCurveB[(int)this.Bank.Style][curveIndex + 1], zoneBlend);
                    isAttack = this.RollVolleyChance(ref power);
                }
                // power is reassigned here from ShotCurveC, indexed by BounceFrame and scaled by
                // level, so the table A/B value only feeds RollVolleyChance. isAttack keeps the
                // result of that call.
                power = this.InterpolateByLevel(PlayerController.ShotCurveC[(int)PlayerController.Court.BounceFrame]);
                // aimOffset combines the difference of attributes 8 and 6 with a factor built from
                // attribute 33. If its dbi value passes the 20 test, power is cut by a term that
                // depends on the margin; otherwise FixedMath.dbw blends a reduction toward half
                // the margin.
                aimOffset = Fixed.ddj(Fixed.ddo(Fixed.ddj(this.Attributes[8], this.Attributes[6]), FixedFactory.hio), Fixed.ddo(FixedFactory.dfb(5500), Fixed.del(80, this.Attributes[33])));
                // BaseAngleA starts from a random draw offset by 50 and doubled. BaseAngleB and
                // BaseAngleC are zeroed so that only the slice, lob or drive branches below can
                // set them.
                this.BaseAngleA = Fixed.dei(Fixed.ddj(CGameTe.RandomHb(), FixedFactory.dey(50)), 2);
                this.BaseAngleB = (this.BaseAngleC = Fixed.dda(0));
                Fixed margin = Fixed.ddx(power, FixedFactory.dey(30)) ? Fixed.ddo(power, FixedFactory.dfa(667)) : FixedFactory.dey(20);
                bool aimBeyondLimit = Fixed.ddw(FixedMath.dbi(aimOffset), FixedFactory.dey(20));
                if (aimBeyondLimit) {
                    power = Fixed.ddj(power, Fixed.ddo(Fixed.ddo(FixedMath.dbv(aimOffset), margin), Fixed.ddj(FixedFactory.hin, Fixed.ddp(Fixed.ddo(FixedFactory.dey(50), FixedFactory.dey(20)), FixedMath.dbi(aimOffset)))));
                } else {
                    power = Fixed.ddj(power, FixedMath.dbw(FixedFactory.him, Fixed.dek(margin, 2), Fixed.ddp(aimOffset, FixedFactory.dey(20))));
                }
                // With a bounce frame, power is first adjusted when it fails the Fixed.ded test
                // against 1. Then BaseAngleA may be mirrored when the serve angle and the
                // opponent's guard position disagree in sign.
                bool hasBounce = (int)PlayerController.Court.BounceFrame != 0;
                if (hasBounce) {
                    bool belowOne = Fixed.ded(power, 1);
                    if (belowOne) {
                        power = Fixed.dek(Fixed.ddk(power, 1), 2);
                    }
                    // state.Age holds the active player's slot, so this looks up Court.Players by
                    // that index.
                    PlayerController opponent = PlayerController.Court.Players[state.Age];
                    Fixed guard = this.ComputeGuardPosition(opponent);
                    bool crossesGuard = Fixed.ded(Fixed.ddo(this.BaseAngleA, guard) * opponent.Physics, 0);
                    if (crossesGuard) {
                        Fixed skill = Fixed.dek(Fixed.dei(Fixed.ddj(this.Attributes[31], this.Attributes[6]), 15), 20);
                        bool negativeSkill = Fixed.ded(skill, 0);
                        if (negativeSkill) {
                            skill = Fixed.ddf(Fixed.del(30, Fixed.dej(225, Fixed.ddj(FixedFactory.dey(750), skill))));
                        }
                        // The chance of mirroring grows with the guard distance and the skill
                        // value but is capped by FixedMath.Min at 85, so some draws never flip.
                        bool flipSide = Fixed.ddx(CGameTe.RandomHb(), FixedMath.Min(FixedFactory.dey(85), Fixed.ddo(FixedMath.dbi(guard), FixedFactory.dez(Fixed.dem(30, skill)))));
                        if (flipSide) {
                            this.BaseAngleA = Fixed.dei(this.BaseAngleA, -1);
                        }
                    }
                }
                // BaseAngleA is rebuilt from its FixedMath.dbv part times a dbr of its dbi part
                // and the final power. If the sign check on the next line fails, the dbr step is
                // replaced by dbs.
                this.BaseAngleA = Fixed.ddo(FixedMath.dbv(this.BaseAngleA), FixedMath.dbr(FixedMath.dbi(this.BaseAngleA), power));
                bool wrongSide = Fixed.ded(this.BaseAngleA * ball.HeightLimitB * this.Physics, 0);
                if (wrongSide) {
                    this.BaseAngleA = Fixed.ddo(FixedMath.dbv(this.BaseAngleA), FixedMath.dbs(FixedMath.dbi(this.BaseAngleA)));
                }
                // The coaching bonus for AbilityKind.fov, scaled through Fixed.deh, is the extra
                // random chance used by every slice, lob and drive roll below. A bonus that fails
                // the def test against 0 disables the bonus-driven picks.
                Fixed bonus = Fixed.deh(this.GetCoachingBonus(AbilityKind.fov), FixedFactory.hio);
                // This call sets the default offset and spread. The bounce branch overwrites
                // offset from spread, and the no-bounce branch may call ComputeReach again.
                this.ComputeReach(FixedFactory.dey(-50), out offset, out spread);
                bool hasBounceAgain = (int)PlayerController.Court.BounceFrame != 0;
                // Bounce branch: the modifier flags 6, 5 and 4 request slice, lob and drive. The
                // zone limits the choice: the -30 band excludes drive, the 30 band excludes lob,
                // and the middle band resolves conflicts. Each surviving request is then confirmed
                // by RollChance.
                if (hasBounceAgain) {
                    Fixed spin = Fixed.ddo(this.Attributes[18], FixedFactory.hio);
                    // Slice is requested only when modifier 6 is set and the absolute BaseAngleA
                    // passes the 90 test, so a wide angle rules out a slice before any roll.
                    bool wantSlice = Fixed.ddc(this.Modifiers[6]) && Fixed.ddx(FixedMath.dbi(this.BaseAngleA), FixedFactory.dey(90));
                    bool wantLob = Fixed.ddc(this.Modifiers[5]);
                    bool wantDrive = Fixed.ddc(this.Modifiers[4]);
                    bool leftZone = Fixed.ddx(PlayerController.Court.CourtZone03, FixedFactory.dey(-30));
                    if (leftZone) {
                        wantDrive = false;
                        // The bonus roll applies only when neither slice nor lob was requested.
                        // One random draw switches both on together, and the slice roll then uses
                        // 35 instead of 100 because lob is also wanted.
                        bool useBonus = Fixed.def(bonus, 0) && !wantSlice && !wantLob;
                        if (useBonus) {
                            wantSlice = (wantLob = Fixed.ddx(CGameTe.RandomHb(), bonus));
                        }
                        if (wantSlice) {
                            // If the slice roll succeeds, lob is dropped; if it fails, lob still
                            // gets its own roll at 90.
                            wantSlice = this.RollChance(bonus, 25, wantLob ? 35 : 100);
                            if (wantSlice) {
                                wantLob = false;
                            }
                        }
                        if (wantLob) {
                            wantLob = this.RollChance(bonus, 90, 100);
                        }
                    } else {
                        bool rightZone = Fixed.ddw(PlayerController.Court.CourtZone03, FixedFactory.dey(30));
                        if (rightZone) {
                            wantLob = false;
                            bool useBonus = Fixed.def(bonus, 0) && !wantSlice && !wantDrive;
                            if (useBonus) {
                                // Mirror of the left-zone case with drive in place of lob: a
                                // single draw enables slice and drive together, slice rolls at 20
                                // or 30, and drive then rolls at 80.
                                wantSlice = (wantDrive = Fixed.ddx(CGameTe.RandomHb(), bonus));
                            }
                            if (wantSlice) {
                                wantSlice = this.RollChance(bonus, 20, wantDrive ? 30 : 100);
                                if (wantSlice) {
                                    wantDrive = false;
                                }
                            }
                            if (wantDrive) {
                                wantDrive = this.RollChance(bonus, 80, 100);
                            }
                        } else {
                            // In the middle band the bonus draw can switch on all three shots at
                            // once. The lob-and-drive conflict is handled first, then a single lob
                            // or drive, and a remaining slice rolls last at 66.
                            bool useBonus = Fixed.def(bonus, 0) && !wantSlice && !wantDrive && !wantLob;
                            if (useBonus) {
                                bool pick = Fixed.ddx(CGameTe.RandomHb(), bonus);
                                wantDrive = pick;
                                wantLob = pick;
                                wantSlice = pick;
                            }
                            bool lobAndDrive = wantLob && wantDrive;
                            if (lobAndDrive) {
                                // When lob and drive are both wanted, a successful roll keeps
                                // exactly one of them by a 50 coin flip and drops slice. A failed
                                // roll drops both, so slice can still survive to its own roll.
                                bool keepOne = this.RollChance(bonus, 25, wantSlice ? 40 : 100);
                                if (keepOne) {
                                    wantSlice = false;
                                    bool coin = Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(50));
                                    if (coin) {
                                        wantLob = false;
                                    } else {
                                        wantDrive = false;
                                    }
                                } else {
                                    wantLob = (wantDrive = false);
                                }
                            } else {
                                if (wantLob) {
                                    wantLob = this.RollChance(bonus, 15, wantSlice ? 25 : 100);
                                    if (wantLob) {
                                        wantSlice = false;
                                    }
                                } else {
                                    if (wantDrive) {
                                        wantDrive = this.RollChance(bonus, 15, wantSlice ? 25 : 100);
                                        if (wantDrive) {
                                            wantSlice = false;
                                        }
                                    }
                                }
                            }
                            if (wantSlice) {
                                wantSlice = this.RollChance(bonus, 66, 100);
                            }
                        }
                    }
                    // ActionCost 2 marks the bounce path. It stays in place while Serve runs below
                    // and is reset to 0 afterwards.
                    this.ActionCost = 2;
                    // Only one shot kind takes effect, in priority order slice, lob, drive. Slice
                    // sets BaseAngleC from ComputeStep at 90 plus recoil and BaseAngleB from
                    // ToFrames(50); lob uses ComputeStep at 150 and leaves BaseAngleB at zero.
                    if (wantSlice) {
                        this.BaseAngleC = Fixed.ddi(this.ComputeStep(spin, FixedFactory.dey(90)), this.ComputeRecoil(spin));
                        this.BaseAngleB = Fixed.ddk(this.ToFrames(FixedFactory.dey(50)), 20);
                    } else {
                        if (wantLob) {
                            this.BaseAngleC = Fixed.ddi(this.ComputeStep(spin, FixedFactory.dey(150)), this.ComputeRecoil(spin));
                        } else {
                            // A drive picked only through the coaching bonus does nothing here:
                            // useDrive is set only from modifier 4, after an extra random test
                            // against 15.
                            bool driveRoll = wantDrive && Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(15));
                            if (driveRoll) {
                                useDrive = Fixed.ddc(this.Modifiers[4]);
                            }
                        }
                    }
                    // The bounce path replaces offset with a value derived from spread, so the
                    // offset from the ComputeReach call above is not used on this path.
                    offset = Fixed.dem(5, Fixed.dej(8, spread));
                } else {
                    // No-bounce branch: the three static LimbData slots are reset to lanes 0, 1
                    // and 2 with zero weight, weighted by zone and modifiers, sorted, and tried in
                    // order until one lane is chosen.
                    this.ActionCost = 3;
                    for (int i = 0; i < 3; i++) {
                        PlayerController.LimbData[i].Lane = (PlayerController.Lane)i;
                        PlayerController.LimbData[i].Weight = 0;
                    }
                    // Slot 0's weight depends on modifier 4, slot 1's on modifier 6 and slot 2's
                    // on modifier 5. A weight of 0 removes that lane: slot 0 in the -30 band and
                    // slot 2 in the 30 band.
                    bool leftZone = Fixed.ddx(PlayerController.Court.CourtZone03, FixedFactory.dey(-30));
                    if (leftZone) {
                        PlayerController.LimbData[0].Weight = 0;
                        PlayerController.LimbData[2].Weight = (Fixed.ddc(this.Modifiers[5]) ? 25 : 10);
                        PlayerController.LimbData[1].Weight = (Fixed.ddc(this.Modifiers[6]) ? 15 : 8);
                    } else {
                        bool rightZone = Fixed.ddw(PlayerController.Court.CourtZone03, FixedFactory.dey(30));
                        if (rightZone) {
                            PlayerController.LimbData[0].Weight = (Fixed.ddc(this.Modifiers[4]) ? 25 : 10);
                            PlayerController.LimbData[2].Weight = 0;
                            PlayerController.LimbData[1].Weight = (Fixed.ddc(this.Modifiers[6]) ? 15 : 5);
                        } else {
                            PlayerController.LimbData[0].Weight = (Fixed.ddc(this.Modifiers[4]) ? 15 : 1);
                            PlayerController.LimbData[2].Weight = (Fixed.ddc(this.Modifiers[5]) ? 20 : 5);
                            PlayerController.LimbData[1].Weight = (Fixed.ddc(this.Modifiers[6]) ? 25 : 10);
                        }
                    }
                    // This sort orders the entries by descending weight and carries each lane with
                    // its weight. Example in the middle band with no modifiers: weights [1,10,5]
                    // become [10,1,5] with j=0, then [10,5,1] with j=1, so lane 1 is tried first,
                    // then lane 2, then lane 0.
                    for (int j = 0; j < 3; j++) {
                        for (int k = j + 1; k < 3; k++) {
                            bool heavier = PlayerController.LimbData[k].Weight > PlayerController.LimbData[j].Weight;
                            if (heavier) {
                                PlayerController.Lane lane = PlayerController.LimbData[k].Lane;
                                PlayerController.LimbData[k].Lane = PlayerController.LimbData[j].Lane;
                                PlayerController.LimbData[j].Lane = lane;
                                int weight = PlayerController.LimbData[k].Weight;
                                PlayerController.LimbData[k].Weight = PlayerController.LimbData[j].Weight;
                                PlayerController.LimbData[j].Weight = weight;
                            }
                        }
                    }
                    bool chosen = false;
                    // Lanes are tried from heaviest to lightest. The loop stops at the first zero
                    // weight or as soon as a lane sets chosen. A lane whose roll fails lets the
                    // next lane try.
                    for (int l = 0; l < 3; l++) {
                        bool empty = PlayerController.LimbData[l].Weight == 0;
                        if (empty) {
                            break;
                        }
                        switch (PlayerController.LimbData[l].Lane) {
                        case PlayerController.Lane.Drive:
                            // Each lane is wanted when its modifier is set or, with a positive
                            // bonus, when a random draw falls within the bonus. It then needs a
                            // lane-specific roll: RollForwardChance for drive, RollCenterChance
                            // for slice, RollBackChance for lob.
                            bool driveWanted = Fixed.ddc(this.Modifiers[4]) || (Fixed.def(bonus, 0) && Fixed.ddx(CGameTe.RandomHb(), bonus));
                            if (driveWanted) {
                                if (isAttack) {
                                    bool driveOk = this.RollForwardChance(70, 10, 35, bonus);
                                    if (driveOk) {
                                        useDrive = (chosen = true);
                                        // An attacking drive gets a second roll; on success
                                        // ActionCost drops to 1, which is the only way the
                                        // ActionCost == 3 check below is skipped.
                                        bool fullDrive = this.RollForwardChance(30, 50, 25, FixedFactory.him);
                                        if (fullDrive) {
                                            this.ActionCost = 1;
                                        }
                                    }
                                } else {
                                    bool driveOk = this.RollForwardChance(45, 10, 5, bonus);
                                    if (driveOk) {
                                        useDrive = (chosen = true);
                                    }
                                }
                            }
                            break;
                        case PlayerController.Lane.Second:
                            bool sliceWanted = Fixed.ddc(this.Modifiers[6]) || (Fixed.def(bonus, 0) && Fixed.ddx(CGameTe.RandomHb(), bonus));
                            if (sliceWanted) {
                                bool sliceOk = this.RollCenterChance(30, 10, 5, bonus);
                                if (sliceOk) {
                                    Fixed sliceSpin = Fixed.ddo(this.Attributes[18], FixedFactory.hio);
                                    this.BaseAngleC = Fixed.ddi(this.ComputeStep(sliceSpin, FixedFactory.dey(90)), this.ComputeRecoil(sliceSpin));
                                    this.BaseAngleB = Fixed.ddk(this.ToFrames(FixedFactory.dey(50)), 20);
                                    chosen = true;
                                }
                            }
                            break;
                        case PlayerController.Lane.Third:
                            bool lobWanted = Fixed.ddc(this.Modifiers[5]) || (Fixed.def(bonus, 0) && Fixed.ddx(CGameTe.RandomHb(), bonus));
                            if (lobWanted) {
                                bool lobOk = this.RollBackChance(30, 2, 1, bonus);
                                if (lobOk) {
                                    Fixed lobSpin = Fixed.ddo(this.Attributes[18], FixedFactory.hio);
                                    this.BaseAngleC = Fixed.ddi(this.ComputeStep(lobSpin, FixedFactory.dey(150)), this.ComputeRecoil(lobSpin));
                                    chosen = true;
                                }
                            }
                            break;
                        }
                        if (chosen) {
                            break;
                        }
                    }
                    // ActionCost is still 3 unless the full-drive roll set it to 1, so
                    // ComputeReach(0) runs in every other case, whether or not a lane was chosen.
                    bool noChoice = this.ActionCost == 3;
                    if (noChoice) {
                        this.ComputeReach(Fixed.dda(0), out offset, out spread);
                    }
                    if (useDrive) {
                        this.BaseAngleB = Fixed.ddk(this.ToFrames(FixedFactory.dey(150)), 20);
                    }
                    // Both offset and spread come from ComputeReach; offset is replaced by a value
                    // built from spread and CCourt.CourtBaseLine.
                    offset = Fixed.ddj(Fixed.dej(2, spread), CCourt.CourtBaseLine);
                }
                // Whatever path set useDrive, the drive can still be cancelled when the angle and
                // modifier 30 test is negative and a random draw passes the 80 test. Cancelling
                // also clears the BaseAngleB that the drive set.
                bool cancelDrive = useDrive && Fixed.ded(Fixed.ddo(this.BaseAngleA * this.Physics, this.Modifiers[30]), 0) && Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(80));
                if (cancelDrive) {
                    useDrive = false;
                    this.BaseAngleB = Fixed.dda(0);
                }
                int coachBonus = this.GetCoachingBonus(AbilityKind.fos);
                // The final BaseAngleA adds a term built from CCourt.BaseStep, the AbilityKind.fos
                // coaching bonus and offset, so every shot kind above shifts the serve through
                // offset.
                this.BaseAngleA = Fixed.ddo(this.BaseAngleA, Fixed.ddj(Fixed.ddi(CCourt.BaseStep, Fixed.deh(coachBonus, FixedFactory.dey(30))), Fixed.dei(offset, 2)));
                // Serve reads the BaseAngle values and the ActionCost computed above. ActionCost
                // is set to 0 after it returns, and the anchor is placed only after Serve has run.
                this.Serve(state);
                this.ComputeStageOffset(AnimEvent.eol);
                this.ControlFlags = (ShotFlags.esb | ShotFlags.esd);
                this.ActionCost = 0;
                // A plain serve sets Anchor.y from SwingTime and Anchor.x from a fixed -256 or
                // from ComputeTarget and PlaceOnLine plus random jitter. An attack uses y = 350
                // and an x derived from the line mark, BaseAngleA and the ball's horizontal speed.
                bool plainServe = !isAttack;
                if (plainServe) {
                    this.Anchor.y = Fixed.dem(1189, this.SwingTime) * this.Physics;
                    // FlagsPerPlayer is indexed by the low bit of CourtSlot, so slots with the
                    // same parity share one flag.
                    bool flagged = PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1];
                    if (flagged) {
                        this.Anchor.x = Fixed.dda(-256 * this.Physics * ball.HeightLimitB);
                    } else {
                        this.ComputeTarget(state);
                        this.PlaceOnLine(state, false);
                        this.Anchor.x = Fixed.ddi(this.Anchor.x, Fixed.dei(Fixed.ddj(CGameTe.RandomHb(), FixedFactory.dey(50)), 40) * this.Physics);
                    }
                } else {
                    this.Anchor.y = Fixed.dda(350 * this.Physics);
                    bool flagged = PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1];
                    if (flagged) {
                        this.Anchor.x = Fixed.ddi(Fixed.ddi(Fixed.ddo(Fixed.ddf(CCourt.ActiveLineMark), FixedFactory.dey(50)) * this.Physics * ball.HeightLimitB, Fixed.ddp(this.BaseAngleA, FixedFactory.dey(750))), Fixed.dek(ball.ShotSpeed.x, 45));
                        // If the computed anchor fails the FixedMath.dbm test against the player's
                        // X position, it is replaced by a fixed -50 scaled by Physics and
                        // HeightLimitB.
                        bool pastPlayer = FixedMath.dbm(this.Anchor.x, this.PosX);
                        if (pastPlayer) {
                            this.Anchor.x = Fixed.dda(-50 * this.Physics * ball.HeightLimitB);
                        }
                    } else {
                        this.Anchor.x = Fixed.ddk(Fixed.ddi(Fixed.dek(this.BaseAngleA, 5), Fixed.dek(ball.ShotSpeed.x, 30)), 30 * this.Physics * ball.HeightLimitB);
                    }
                }
                // Court.IsRallyActive reflects this serve's attack result; every other frame
                // leaves it unchanged.
                PlayerController.Court.IsRallyActive = isAttack;
            } else {
                // On all other rally frames only Serve runs, using the ActiveBody values rebuilt
                // above.
                this.Serve(state);
            }
        } else {
            // Before the rally the pre-serve animation is queued every frame, and animation 51's
            // timing entries decide whether to abort or toss again.
            this.Actor.QueuedKind = AnimId.bmv;
            // The clip counts as ended when the next frame would reach its frame count or, with a
            // negative ServeThreshold, when the clock passes the first timing entry.
            bool clipEnded = Fixed.ddw(Fixed.ddi(clock, CGameTe.FrameTimeMs), this.Animations[51].ClipFrames) || (Fixed.ded(PlayerController.ServeThreshold, 0) && Fixed.ddy(clock, this.Animations[51].Infos[0]));
            if (clipEnded) {
                // An abort sets ActionMode to bkq, starts bkm and queues bhx, then returns so that
                // the toss-again check cannot restart the toss on the same frame.
                bool shouldAbort = Fixed.ddw(PlayerController.Court.CourtZone12, PlayerController.ServeThreshold) && (int)PlayerController.Court.ActionMode != 0;
                if (shouldAbort) {
                    PlayerController.Court.ActionMode = global::ActionKind.bkq;
                    this.Actor.StartAnim(AnimId.bkm, false, default(Fixed), AnimId.bjy);
                    this.Actor.QueuedKind = AnimId.bhx;
                    return;
                }
            }
            // A repeat toss is considered only in a one-frame window starting at timing entry 2
            // and only with a positive threshold. Even then it fires on half the calls, when
            // RandomInt(2) returns 0, and restarts bmv at a time derived from entry 1.
            bool tossAgain = (int)PlayerController.Court.ActionMode < 2 && Fixed.def(PlayerController.ServeThreshold, 0) && Fixed.ddv(clock, this.Animations[51].Infos[2]) && Fixed.ddx(clock, Fixed.ddi(this.Animations[51].Infos[2], CGameTe.FrameTimeMs)) && CGameTe.RandomInt(2) == 0;
            if (tossAgain) {
                this.Actor.StartAnim(AnimId.bmv, false, Fixed.ddf(this.Animations[51].Infos[1]), AnimId.bjy);
            }
        }
    }

    /// <summary>
    /// Samples each candidate animation at its impact time and records bone segments, targets and
    /// curvature into the clip's SmoothSettings. force, or a change of hand side, recomputes every
    /// candidate. The model's transform and the current animation are saved first and restored at
    /// the end.
    /// </summary>
    internal void ApplyImpactIk(bool force) {
        // WasOnLeft caches HasNoHand, so a change since the last call both refreshes the heel
        // setup and forces every clip to be recomputed.
        bool sideChanged = !(this.WasOnLeft == this.HasNoHand());
        this.WasOnLeft = this.HasNoHand();
        // A GroundOffset that no longer matches Scale2 marks a scale change. That change forces
        // the stance clip bnc to be resampled, and GroundOffset is updated there.
        bool scaleChanged = !UnityEngine.Mathf.Approximately(this.Scale2.dde(), this.GroundOffset);
        // The current animation and its normalized time are saved so that the sampling below,
        // which plays other clips, can be undone at the end.
        float savedTime = this.Animator.GetNormalizedTime(false);
        AnimId savedKind = this.Animator.CurrentKind;
        if (sideChanged) {
            this.SetupPlantHeels();
        }
        force |= sideChanged;
        bool hasImpactBone = this.ImpactBone != null;
        if (hasImpactBone) {
            // The Clock calls bracket the sampling so that the elapsed time can be logged.
            // Clock.Stop runs only when edt returned true at the start.
            bool clockStarted = ConfigStore.Clock.edt();
            double startTime = ConfigStore.Clock.edu();
            int computed = 0;
            int infoIndex = 0;
            SkinMeshRig.BoneEntry throwBone = this.SelectThrowAction();
            // The instance is reset to unit scale at the origin with no rotation, so the sampled
            // bone positions do not depend on where the player stands. Heights are multiplied by
            // the saved localScale.y to match the real size.
            UnityEngine.Vector3 localPosition = this.Instance.transform.localPosition;
            UnityEngine.Vector3 localScale = this.Instance.transform.localScale;
            UnityEngine.Quaternion localRotation = this.Instance.transform.localRotation;
            this.Instance.transform.localScale = UnityEngine.Vector3.one;
            this.Instance.transform.localPosition = UnityEngine.Vector3.zero;
            this.Instance.transform.localRotation = UnityEngine.Quaternion.identity;
            this.Instance.SetActive(true);
            this.Animator.SetBlend(0f);
            // With an AimIk, animation bkz is sampled at time 0, and the target bone's forward
            // direction picks AimAxis as the single local axis with the largest component.
            // Example: local forward (0.1,0.9,0.3) gives (0,1,0).
            bool hasAimIk = this.AimIk != null;
            if (hasAimIk) {
                this.UpdateBodyLean(false);
                this.Animator.PlayFixed(AnimId.bkz, 0f, 0);
                this.Animator.Update(0f);
                this.UpdateFrame(false);
                UnityEngine.Vector3 forward = this.GetTargetBone().transform.InverseTransformDirection(UnityEngine.Vector3.forward);
                bool mostlyX = Mathf.Abs(forward.x) > Mathf.Abs(forward.y);
                if (mostlyX) {
                    this.AimAxis = ((Mathf.Abs(forward.x) > Mathf.Abs(forward.z)) ? new UnityEngine.Vector3(1f, 0f, 0f) : new UnityEngine.Vector3(0f, 0f, 1f));
                } else {
                    this.AimAxis = ((Mathf.Abs(forward.y) > Mathf.Abs(forward.z)) ? new UnityEngine.Vector3(0f, 1f, 0f) : new UnityEngine.Vector3(0f, 0f, 1f));
                }
            }
            // 27 passes: i from 0 to 24 samples animations 0–24 at timing entry 0. Pass 25 samples
            // animation 51 at entry 3 with the swap bone and 0.75 of a frame added. Pass 26
            // samples animation 58 at entry 0.
            for (int i = 0; i <= 26; i++) {
                int animIndex = i;
                float timeOffset = 0f;
                SkinMeshRig.BoneEntry armBone = this.SelectDefaultAction();
                bool isSwap = i == 25;
                if (isSwap) {
                    animIndex = 51;
                    infoIndex = 3;
                    armBone = this.SelectSwapAction();
                    timeOffset = GameSettings.m_SecondByFrame * 75f * 0.01f;
                } else {
                    bool isLast = i == 26;
                    if (isLast) {
                        animIndex = 58;
                        infoIndex = 0;
                    }
                }
                AnimId anim = (AnimId)animIndex;
                // Only animations for which IsAnimMissing returns true go on to sampling; all
                // others are skipped here.
                if (!IsAnimMissing(anim)) {
                    continue;
                }
                // A clip is resampled when it is bkz, is marked in AnimDirty, force is set, or it
                // is the stance clip bnc after a scale change.
                bool needed = ((anim == AnimId.bkz || this.AnimDirty[animIndex]) | force) || ((anim == AnimId.bnc) & scaleChanged);
                if (!needed) {
                    continue;
                }
                PlayerController.AnimEventKind eventKind = GetShotType(anim);
                // Shot types Level1 and Level2 are sampled only when modifier 32 is off or on
                // respectively, and Level4 and Level5 likewise depend on modifier 31, so clips the
                // player cannot use are skipped.
                bool skipped = (eventKind == PlayerController.AnimEventKind.Level1 && Fixed.ddc(this.Modifiers[32]))
                    || (eventKind == PlayerController.AnimEventKind.Level2 && !Fixed.ddc(this.Modifiers[32]))
                    || (eventKind == PlayerController.AnimEventKind.Level4 && Fixed.ddc(this.Modifiers[31]))
                    || (eventKind == PlayerController.AnimEventKind.Level5 && !Fixed.ddc(this.Modifiers[31]));
                if (skipped) {
                    continue;
                }
                CAnim3D clip = this.Animations[UnityEngine.Mathf.Max(0, animIndex)];
                // The sample time is the clip's timing entry plus any extra offset, read through
                // Fixed.dde as a float.
                float frameTime = clip.Infos[infoIndex].dde() + timeOffset;
                this.SetAnimFrame(anim, frameTime);
                computed++;
                // The stance clip only stores the hand bone's local position and world rotation in
                // FootState. When camera smoothing is off, the same values are copied to this
                // slot's player in the replay court.
                bool isStance = anim == AnimId.bnc;
                if (isStance) {
                    this.FootState.Offset = this.HandBone.bone.localPosition;
                    this.FootState.Rotation = this.HandBone.bone.rotation;
                    bool notSmoothed = !PlayerController.Court.IsCameraSmoothed;
                    if (notSmoothed) {
                        PlayerController replayPlayer = CGameTe.ReplayCourt.Players[this.CourtSlot];
                        replayPlayer.FootState.Offset = this.FootState.Offset;
                        replayPlayer.FootState.Rotation = this.FootState.Rotation;
                    }
                    if (scaleChanged) {
                        bool hasPlanter = this.HeelPlanter != null;
                        if (hasPlanter) {
                            this.HeelPlanter.ScalingUpdated(false, localScale.y);
                        }
                        this.GroundOffset = this.Scale2.dde();
                    }
                } else {
                    // SmoothSettings is created on first use: 3 entries for flagged clips and 1
                    // otherwise. Each has 8 segments, one per source bone, which the CAssert on
                    // the list below checks.
                    bool noSmoothing = clip.SmoothSettings == null;
                    if (noSmoothing) {
                        clip.SmoothSettings = new CAnim3D.IkSmoothing[clip.IsFlagged ? 3 : 1];
                        for (int j = 0; j < clip.SmoothSettings.Length; j++) {
                            clip.SmoothSettings[j] = new CAnim3D.IkSmoothing(8);
                        }
                    }
                    // The eight bones form a chain: each segment is stored with the previous bone
                    // as its parent, and the hand bone comes first with no parent.
                    UnityEngine.Transform[] sourceBones = new UnityEngine.Transform[]{
                        this.HandBone.bone,
                        this.ElbowBone.bone,
                        this.PartnerChest.bone.parent,
                        this.PartnerChest.bone,
                        armBone.bone.parent,
                        armBone.bone,
                        throwBone.bone,
                        this.ImpactBone.bone
                    };
                    CAssert.Check(sourceBones.Length == 8, "Source Bone List for IK Bones doesn't have the correct number of bones");
                    // Pass 0 samples the unblended pose. Passes 1–4 set blend EasingPresets[k] and
                    // resample; odd passes need HasLowStrike and even passes need HasHighStrike,
                    // or the pass is skipped.
                    for (int k = 0; k < 5; k++) {
                        bool blended = k > 0;
                        if (blended) {
                            this.Animator.SetBlend(CAnim3D.EasingPresets[k]);
                            this.SetAnimFrame(anim, frameTime);
                            bool odd = (k & 1) != 0;
                            if (odd) {
                                if (!clip.HasLowStrike) {
                                    continue;
                                }
                            } else {
                                if (!clip.HasHighStrike) {
                                    continue;
                                }
                            }
                        }
                        // Segments are recorded only for passes with a SmoothSettings slot. An
                        // unflagged clip has one slot and stops after pass 0; a flagged clip also
                        // records the impact height as Target for passes 0–2.
                        bool hasSlot = k < clip.SmoothSettings.Length;
                        if (hasSlot) {
                            for (int l = 0; l < sourceBones.Length; l++) {
                                clip.SmoothSettings[k].Segments[l].Set(sourceBones[l], (l > 0) ? sourceBones[l - 1] : null);
                            }
                            if (!clip.IsFlagged) {
                                break;
                            }
                            clip.SmoothSettings[k].Target = this.ImpactBone.bone.position.y * localScale.y;
                        }
                        // Passes 3 and 4 measure curvature into slot ((k-3)&1)+1: k=3 writes slot
                        // 1 and k=4 writes slot 2, both against slot 0's base Target.
                        bool measure = k >= 3;
                        if (measure) {
                            int slot = (k - 3 & 1) + 1;
                            // Stiffness is set before ApplyLimbPose runs over all eight bones, so
                            // the pose reflects the current blend.
                            this.FootState.Stiffness = ((k > 4) ? ((CAnim3D.EasingPresets[k] > 0f) ? clip.SmoothSettings[slot].Ease(CAnim3D.EasingPresets[k]) : (-clip.SmoothSettings[slot].Ease(-CAnim3D.EasingPresets[k]))) : CAnim3D.EasingPresets[k]);
                            for (int boneIndex = 0; boneIndex < sourceBones.Length; boneIndex++) {
                                this.ApplyLimbPose((PlayerController.Bone2)boneIndex, clip);
                            }
                            float impactHeight = this.ImpactBone.bone.position.y * localScale.y;
                            float tipHeight = this.GetBone(PlayerController.Bone2.Kind7).position.y * localScale.y;
                            // Curvature is half the ratio of the impact bone's rise to the tip
                            // bone's rise above the base Target. Example: target 1.0, impact 1.2,
                            // tip 1.4 gives 0.5*0.2/0.4 = 0.25.
                            clip.SmoothSettings[slot].Curvature = 0.5f * (impactHeight - clip.SmoothSettings[0].Target) / (tipHeight - clip.SmoothSettings[0].Target);
                        }
                    }
                    // Flagged clips changed the blend, so it is reset to 0 before the next clip.
                    // Stiffness is cleared for every non-stance clip.
                    if (clip.IsFlagged) {
                        this.Animator.SetBlend(0f);
                    }
                    this.FootState.Stiffness = 0f;
                }
            }
            // The saved transform is restored before the bone scale copies and the animation
            // restore, and the IK animation state is reset to bhx.
            this.Instance.transform.localPosition = localPosition;
            this.Instance.transform.localScale = localScale;
            this.Instance.transform.localRotation = localRotation;
            this.AnimStateCurrent = AnimId.bhx;
            // Without a shoulder bone, Kind0, Kind4 and Kind5 take the local scales of the hand
            // bone and the default arm bones. Kind6 always takes AnimContext's scale.
            bool noShoulder = this.ShoulderBone == null;
            if (noShoulder) {
                SkinMeshRig.BoneEntry defaultBone = this.SelectDefaultAction();
                this.GetBone(PlayerController.Bone2.Kind0).localScale = this.HandBone.bone.localScale;
                this.GetBone(PlayerController.Bone2.Kind4).localScale = defaultBone.bone.parent.localScale;
                this.GetBone(PlayerController.Bone2.Kind5).localScale = defaultBone.bone.localScale;
            }
            this.GetBone(PlayerController.Bone2.Kind6).localScale = this.AnimContext.bone.localScale;
            // The timing line is logged only when at least one clip was sampled, with the count,
            // the court slot and the difference of the two edu readings.
            bool anyComputed = computed > 0;
            if (anyComputed) {
                double elapsed = ConfigStore.Clock.edu() - startTime;
                UnityEngine.Debug.LogFormat("\tTime to calculate Impact Data x {0} P{1} = {2:0.00}ms\n", new object[]{
                    computed,
                    this.CourtSlot,
                    elapsed
                });
            }
            if (clockStarted) {
                ConfigStore.Clock.Stop();
            }
        } else {
            // With no impact bone nothing is sampled; an error is logged only if a full-body IK is
            // attached.
            bool hasFullBodyIk = this.FullBodyIk != null;
            if (hasFullBodyIk) {
                UnityEngine.Debug.LogErrorFormat("Error: there's a FullBodyIK attached, but no SweetSpot found (either coz not set in the Model.ini or coz not attached to the player's racket", new object[0]);
            }
        }
        // The animation that was playing before the call is restarted at its saved normalized time
        // unless it was bhx. AnimDirty is then passed to ArrayUtil.ckh on every call.
        bool restoreAnim = savedKind != AnimId.bhx;
        if (restoreAnim) {
            this.Animator.PlayFixed(savedKind, savedTime, 0);
            this.Animator.Update(0f);
        }
        ArrayUtil.ckh<bool>(this.AnimDirty);
    }

    /// <summary>
    /// Evaluates the pose of anim at an absolute time without advancing it: body lean, then
    /// PlayFixed, a zero-length Update, then UpdateFrame. ApplyImpactIk relies on this order to
    /// read the bone positions straight after.
    /// </summary>
    internal void SetAnimFrame(AnimId anim, float time) {
        this.UpdateBodyLean(false);
        this.Animator.PlayFixed(anim, time, 0);
        this.Animator.Update(0f);
        this.UpdateFrame(false);
    }

    /// <summary>
    /// YawAxis is a signed, 1-based axis index, and 0 means DefaultAxis. Example: -2 gives (0,-1,0)
    /// and 3 gives (0,0,1).
    /// </summary>
    internal UnityEngine.Vector3 GetIkAxis() {
        UnityEngine.Vector3 result;
        bool hasAxis = this.YawAxis != 0;
        if (hasAxis) {
            result = UnityEngine.Vector3.zero;
            result[UnityEngine.Mathf.Abs(this.YawAxis) - 1] = (float)((this.YawAxis > 0) ? 1 : -1);
        } else {
            result = PlayerController.DefaultAxis;
        }
        return result;
    }

    /// <summary>
    /// Eases CurrentYaw and CurrentRoll toward targets from ClampArcAngles while the ball is
    /// tracked. Otherwise both targets stay 0, so the angles relax back to zero.
    /// </summary>
    internal void SmoothAngles(Fixed target, float speedScale = 0f, bool force = false) {
        BallPhysics ball = PlayerController.Court.Ball2;
        float yawTarget = 0f;
        float rollTarget = 0f;
        bool clamped = false;
        bool ballVisible = !ball.Hidden;
        if (ballVisible) {
            // Tracking needs a visible ball, Court.Phase 1 or less, fewer than 2 bounces and,
            // outside mode erz, a StepClock that passes the 5 test. In phase 0 the active player
            // is excluded. force skips all of these checks.
            bool tracking = force || ((int)PlayerController.Court.Phase <= 1 && (this.Mode != AnimState2.erz || Fixed.ddv(ball.StepClock, FixedFactory.dey(5))) && ball.BounceCount < 2 && ((int)PlayerController.Court.Phase != 0 || this.CourtSlot != PlayerController.Court.ActiveIndex));
            if (tracking) {
                bool hasBones = this.AnchorTarget != null && this.ForearmBone != null;
                if (hasBones) {
                    UnityEngine.Vector3 axis = this.GetIkAxis();
                    UnityEngine.Vector3 anchorBase;
                    this.ToWorldPoint(this.AnchorTarget, UnityEngine.Vector3.zero, out anchorBase, false);
                    UnityEngine.Vector3 anchorTip;
                    this.ToWorldPoint(this.AnchorTarget, axis, out anchorTip, false);
                    UnityEngine.Vector3 forearmBase;
                    this.ToWorldPoint(this.ForearmBone, UnityEngine.Vector3.zero, out forearmBase, false);
                    UnityEngine.Vector3 forearmTip;
                    this.ToWorldPoint(this.ForearmBone, axis, out forearmTip, false);
                    float weight = 1f;
                    // ClampArcAngles fills the yaw and roll targets from world points along the IK
                    // axis on the anchor and forearm bones, and returns whether the roll clamp
                    // below applies.
                    clamped = PlayerController.Court.ClampArcAngles(ref anchorBase, ref anchorTip, ref forearmBase, ref forearmTip, out yawTarget, out rollTarget, weight);
                    Fixed delta = Fixed.ddj(target, this.Heading);
                    // The Fixed difference between target and Heading is added to CurrentRoll at
                    // π/2048 radians per unit, so 2048 units equal half a turn.
                    this.CurrentRoll += delta.dde() * weight * 3.1415927f / 2048f;
                }
            }
        }
        // On the last rally shot the easing runs LobCount/2+1 times per call; for example a
        // LobCount of 5 gives 3 steps.
        int steps = PlayerController.Court.IsLastRallyShot ? (PlayerController.Court.LobCount / 2 + 1) : 1;
        // π/60 radians, which is 3 degrees; CurrentYaw is in radians, as UpdateSweetSpot converts
        // it with 57.29578. A non-zero speedScale scales this step per frame.
        float maxStep = 0.05235988f;
        bool scaled = speedScale != 0f;
        if (scaled) {
            maxStep *= speedScale;
        }
        for (int i = 0; i < steps; i++) {
            // Angles within 1.5 steps of the target do not move. Beyond that the step is the
            // excess, kept between 0.2 and 1 step. Example: step 0.0524 and an error of 0.1 give
            // an excess of 0.0215, which is the move, leaving 0.0785.
            float excess = Mathf.Abs(this.CurrentYaw - yawTarget) - maxStep * 1.5f;
            bool yawOff = excess > 0f;
            if (yawOff) {
                float step = maxStep * Mathf.Clamp(excess / maxStep, 0.2f, 1f);
                this.CurrentYaw = Mathf.MoveTowards(this.CurrentYaw, yawTarget, step);
            }
            // When clamped, CurrentRoll cannot go past rollTarget on the target's side of zero:
            // with a negative target it is held at or above the target, with a positive one at or
            // below it.
            if (clamped) {
                bool below = rollTarget < 0f;
                if (below) {
                    this.CurrentRoll = Mathf.Max(rollTarget, this.CurrentRoll);
                } else {
                    bool above = rollTarget > 0f;
                    if (above) {
                        this.CurrentRoll = Mathf.Min(rollTarget, this.CurrentRoll);
                    }
                }
            }
            excess = Mathf.Abs(this.CurrentRoll - rollTarget) - maxStep * 1.5f;
            bool rollOff = excess > 0f;
            if (rollOff) {
                float step2 = maxStep * Mathf.Clamp(excess / maxStep, 0.2f, 1f);
                this.CurrentRoll = Mathf.MoveTowards(this.CurrentRoll, rollTarget, step2);
            }
        }
    }

    /// <summary>
    /// Applies the eased yaw and roll to the forearm and anchor bones. It runs only in the
    /// TF.TRAINING replay mode during match play and only for players without AimIk.
    /// </summary>
    internal void UpdateSweetSpot() {
        bool skip = CGameTe.CurrentReplayMode != TF.TRAINING || !CGameTe.InMatchPlay || this.AimIk != null;
        if (!skip) {
            bool replaying = CGameTe.ReplaySystem.IsRecording;
            if (replaying) {
                // While recording, a set bit for this court slot in the replay flags skips the
                // player entirely. Otherwise easing is forced toward the current Heading, at a
                // speed set by frames elapsed.
                bool hidden = (CGameTe.ReplaySystem.Flags & 1 << this.CourtSlot) != 0;
                if (hidden) {
                    return;
                }
                this.SmoothAngles(this.Heading, Time.deltaTime / GameSettings.m_SecondByFrame, true);
            } else {
                // Live play eases toward the previous frame's Heading and then stores the current
                // one, so the bones lag the heading by one frame.
                this.SmoothAngles(this.PrevTargetAngle, Time.deltaTime / GameSettings.m_SecondByFrame, false);
                this.PrevTargetAngle = this.Heading;
                bool lobbing = PlayerController.Court.IsLastRallyShot && PlayerController.Court.LobCount != 0;
                if (lobbing) {
                    // During lobs the angles are pulled back toward YawBase and RollBase: t =
                    // 5/(LobCount+5), so a LobCount of 5 keeps half of the eased value.
                    float t = 5f / ((float)PlayerController.Court.LobCount + 5f);
                    this.CurrentYaw = Mathf.Lerp(this.YawBase, this.CurrentYaw, t);
                    this.CurrentRoll = Mathf.Lerp(this.RollBase, this.CurrentRoll, t);
                }
            }
            // Yaw is applied in degrees on PitchAxis and half the roll on RollAxis; both use the
            // same signed, 1-based axis encoding as YawAxis.
            bool rotated = this.CurrentYaw != 0f || this.CurrentRoll != 0f;
            if (rotated) {
                UnityEngine.Vector3 pitchEuler = UnityEngine.Vector3.zero;
                UnityEngine.Vector3 rollEuler = UnityEngine.Vector3.zero;
                bool hasPitchAxis = this.PitchAxis != 0;
                if (hasPitchAxis) {
                    float degrees = 57.29578f * this.CurrentYaw;
                    pitchEuler[Mathf.Abs(this.PitchAxis) - 1] = ((this.PitchAxis < 0) ? (-degrees) : degrees);
                }
                bool hasRollAxis = this.RollAxis != 0;
                if (hasRollAxis) {
                    float degrees2 = 57.29578f * this.CurrentRoll * 0.5f;
                    rollEuler[Mathf.Abs(this.RollAxis) - 1] = ((this.RollAxis < 0) ? (-degrees2) : degrees2);
                }
                UnityEngine.Quaternion quaternion = UnityEngine.Quaternion.Euler(pitchEuler);
                UnityEngine.Quaternion quaternion2 = UnityEngine.Quaternion.Euler(rollEuler);
                // The new rotations are multiplied in front of the bones' current local rotations.
                // The forearm gets roll only, and the anchor gets pitch followed by roll.
                this.ForearmBone.bone.localRotation = quaternion2 * this.ForearmBone.bone.localRotation;
                this.AnchorTarget.bone.localRotation = quaternion2 * quaternion * this.AnchorTarget.bone.localRotation;
            }
        }
    }

    /// <summary>
    /// Indexes BoneTransforms by the Bone2 value, so the enum order must match the array layout.
    /// </summary>
    internal UnityEngine.Transform GetBone(PlayerController.Bone2 bone) {
        return this.BoneTransforms[(int)bone];
    }

    /// <summary>
    /// Returns an IK weight between 0 and 1 that fades over duration. It is 0 when FootState is
    /// inactive or no IK animation is set. The weight is scaled, eased with a sine after the Pitch
    /// time and reduced by FootState.Timer.
    /// </summary>
    internal float ComputeBlendWeight(float duration, float scale = 1f, bool useBlend = false, float overrideDuration = -1f) {
        bool inactive = !this.FootState.IsActive;
        float result;
        if (inactive) {
            result = 0f;
        } else {
            bool noAnim = this.AnimStateCurrent == AnimId.bhx;
            if (noAnim) {
                bool notWarned = !PlayerController.WarnedNoAnim;
                if (notWarned) {
                    Debug.LogWarning("Warning: IK Anim is None !\n");
                }
                result = 0f;
            } else {
                CAnim3D clip = this.Animations[(int)this.GetCurrentAnim()];
                bool hasOverride = overrideDuration > 0f;
                if (hasOverride) {
                    duration = overrideDuration;
                }
                // An AnimTimer of -125, or a looping foot state, means holding. The duration then
                // grows by 1.5 unless overridden and is capped by the clip's blend or clip length
                // minus its first timing entry. Otherwise it is capped by that first entry.
                bool holding = this.AnimTimer == -125 || this.FootState.IsLooping;
                if (holding) {
                    bool noOverride = overrideDuration <= 0f;
                    if (noOverride) {
                        duration *= 1.5f;
                    }
                    duration = Mathf.Min((useBlend ? clip.BlendTime : clip.ClipLength) - clip.Infos[0].dde(), duration);
                } else {
                    duration = Mathf.Min(duration, clip.Infos[0].dde());
                }
                // Holding fades linearly with distance from the Pitch time; otherwise with elapsed
                // AnimTimer frames. Example: 6 frames at 1/60 s over 0.2 s gives 1-0.1/0.2 = 0.5.
                float weight = ((this.AnimTimer == -125 || this.FootState.IsLooping) ? (1f - Mathf.Abs(PlayerController.Court.ElapsedSeconds - this.FootState.Pitch + 0f * GameSettings.m_SecondByFrame) / duration) : (1f - (float)this.AnimTimer * GameSettings.m_SecondByFrame / duration));
                weight = Mathf.Clamp01(weight * scale);
                // After the Pitch time the weight is eased with sin(w·π/2), so the 0.5 above
                // becomes about 0.71.
                bool pastPeak = (float)PlayerController.Court.ElapsedSeconds > this.FootState.Pitch;
                if (pastPeak) {
                    weight = Mathf.Sin(weight * 3.1415927f * 0.5f);
                }
                // FootState.Timer scales the weight down, and a Timer of 1 gives 0.
                result = weight * (1f - this.FootState.Timer);
            }
        }
        return result;
    }

    /// <summary>
    /// Non-zero only while AnimTimer is -125. It is a triangle around the Pitch time over half the
    /// duration: a duration of 0.4 and 0.1 s from Pitch give 0.5, before scaling and the Timer
    /// factor.
    /// </summary>
    internal float ComputeFadeWeight(float duration, float scale = 1f) {
        return Mathf.Clamp01(((this.AnimTimer == -125) ? (1f - Mathf.Abs((float)PlayerController.Court.ElapsedSeconds - this.FootState.Pitch) / (duration * 0.5f)) : 0f) * scale) * (1f - this.FootState.Timer);
    }

    /// <summary>
    /// HasNoHand swaps the arm: true maps to the right-arm chain, false to the left arm, the same
    /// mapping as GetLeftChain.
    /// </summary>
    internal RootMotion.FinalIK.IKMappingLimb GetLimbMapping() {
        RootMotion.FinalIK.FullBodyBipedChain chain = (this.HasNoHand() ? RootMotion.FinalIK.FullBodyBipedChain.RightArm : RootMotion.FinalIK.FullBodyBipedChain.LeftArm);
        return this.FullBodyIk.solver.GetLimbMapping(chain);
    }

    /// <summary>
    /// Returns the right-arm chain when HasNoHand is true and the left-arm chain otherwise.
    /// </summary>
    internal RootMotion.FinalIK.FBIKChain GetLeftChain() {
        RootMotion.FinalIK.FullBodyBipedChain chain = (this.HasNoHand() ? RootMotion.FinalIK.FullBodyBipedChain.RightArm : RootMotion.FinalIK.FullBodyBipedChain.LeftArm);
        return this.FullBodyIk.solver.GetChain(chain);
    }

    /// <summary>
    /// The opposite mapping to GetLeftChain: left arm when HasNoHand is true, right arm otherwise.
    /// </summary>
    internal RootMotion.FinalIK.FBIKChain GetRightChain() {
        RootMotion.FinalIK.FullBodyBipedChain chain = (this.HasNoHand() ? RootMotion.FinalIK.FullBodyBipedChain.LeftArm : RootMotion.FinalIK.FullBodyBipedChain.RightArm);
        return this.FullBodyIk.solver.GetChain(chain);
    }

    /// <summary>
    /// Returns the left-hand effector when HasNoHand is true and the right hand otherwise, which is
    /// the reverse of the chain mapping in GetLeftChain.
    /// </summary>
    internal RootMotion.FinalIK.IKEffector GetLeftEffector() {
        RootMotion.FinalIK.FullBodyBipedEffector effector = (this.HasNoHand() ? RootMotion.FinalIK.FullBodyBipedEffector.LeftHand : RootMotion.FinalIK.FullBodyBipedEffector.RightHand);
        return this.FullBodyIk.solver.GetEffector(effector);
    }

    /// <summary>
    /// Returns the right-hand effector when HasNoHand is true and the left hand otherwise.
    /// </summary>
    internal RootMotion.FinalIK.IKEffector GetRightEffector() {
        RootMotion.FinalIK.FullBodyBipedEffector effector = (this.HasNoHand() ? RootMotion.FinalIK.FullBodyBipedEffector.RightHand : RootMotion.FinalIK.FullBodyBipedEffector.LeftHand);
        return this.FullBodyIk.solver.GetEffector(effector);
    }

    /// <summary>
    /// Gathers ground, foot and idle adjustments and runs the full-body solver only if one of them
    /// reported a change. It also records how far the swap bone moved and updates the IK weight.
    /// </summary>
    internal void UpdateIkSolver() {
        bool inMenu = GameSettings.m_Menu == (MenuState)1 && !Localizer.dlt();
        // Skipped without a full-body IK, and in menu state 1, when Localizer.dlt returns false,
        // while the 3D menu camera is disabled.
        bool skip = this.FullBodyIk == null || (inMenu && !GameSettings.m_VisibilityCameraMenu3D.enabled);
        if (!skip) {
            bool changed = false;
            // HeelPlanter is set to ignore and IkStarted is cleared before the steps below, which
            // may set IkStarted again.
            this.HeelPlanter.m_Ignore = true;
            this.IkStarted = false;
            // The swap bone's position is sampled before any adjustment so that BodyDelta below
            // measures the combined movement from this call.
            UnityEngine.Vector3 position = this.SelectSwapAction().bone.position;
            if (this.HasRacket) {
                changed |= this.ClampFeetAboveGround();
            }
            // Foot IK is skipped in menus. Without it the pivot drifts back to zero by up to 0.02
            // per call and idle offsets are applied instead.
            bool footIk = !inMenu && this.UpdateFootIk();
            changed |= footIk;
            if (!footIk) {
                this.FootState.Pivot = UnityEngine.Vector3.MoveTowards(this.FootState.Pivot, UnityEngine.Vector3.zero, 0.02f);
                changed |= this.ApplyIdleOffsets();
            }
            if (changed) {
                UnityEngine.Quaternion localRotation = this.HeadBone.bone.localRotation;
                UnityEngine.Quaternion localRotation2 = this.HeadRootBone.bone.localRotation;
                this.FullBodyIk.solver.Update();
                bool hasTip = this.TipBone != null;
                if (hasTip) {
                    // The rotation change the solver applied to HeadBone and HeadRootBone is
                    // applied to TipBone and TipRootBone as well: new times inverse of old, times
                    // the tip's own rotation.
                    this.TipBone.bone.localRotation = this.HeadBone.bone.localRotation * Quaternion.Inverse(localRotation) * this.TipBone.bone.localRotation;
                    this.TipRootBone.bone.localRotation = this.HeadRootBone.bone.localRotation * Quaternion.Inverse(localRotation2) * this.TipRootBone.bone.localRotation;
                }
            }
            this.BodyDelta = this.SelectSwapAction().bone.position - position;
            // If IkStarted is still false after the calls above, HasMoved is cleared.
            bool notStarted = !this.IkStarted;
            if (notStarted) {
                this.HasMoved = false;
            }
            this.UpdateIkWeight(inMenu);
        }
    }

    /// <summary>
    /// Rotates bone Kind5 by angle about an axis perpendicular to both the Kind6-to-Kind7 direction
    /// and normal. Then it rotates the given bone by angle·ratio about an axis perpendicular to
    /// both the throw-to-impact direction and normal.
    /// </summary>
    internal void RotateBones(UnityEngine.Transform bone, float angle, float ratio, UnityEngine.Vector3 normal) {
        UnityEngine.Vector3 axis = UnityEngine.Vector3.Cross(this.GetBone(PlayerController.Bone2.Kind7).position - this.GetBone(PlayerController.Bone2.Kind6).position, normal);
        UnityEngine.Quaternion rotation = UnityEngine.Quaternion.AngleAxis(angle, axis);
        this.GetBone(PlayerController.Bone2.Kind5).rotation = rotation * this.GetBone(PlayerController.Bone2.Kind5).rotation;
        UnityEngine.Vector3 position = this.SelectThrowAction().bone.position;
        // The second axis is built after Kind5 has turned, so it uses the bone positions after the
        // first rotation.
        axis = UnityEngine.Vector3.Cross(this.ImpactBone.bone.position - position, normal);
        rotation = UnityEngine.Quaternion.AngleAxis(angle * ratio, axis);
        bone.rotation = rotation * bone.rotation;
    }

    /// <summary>
    /// An animation on the skin layer takes priority, and the main Animator's kind is used only
    /// when the layer reports bhx.
    /// </summary>
    internal AnimId GetCurrentAnim() {
        AnimId layerKind = this.SkinLayer.animator.CurrentKind;
        bool layerPlaying = layerKind != AnimId.bhx;
        AnimId result;
        if (layerPlaying) {
            result = layerKind;
        } else {
            result = this.Animator.CurrentKind;
        }
        return result;
    }

    /// <summary>
    /// Copies world position and rotation, not local values, so the result does not depend on the
    /// two bones' parents.
    /// </summary>
    internal void CopyBonePose(PlayerController.Bone2 bone, UnityEngine.Transform source) {
        UnityEngine.Transform transform = this.GetBone(bone);
        transform.position = source.position;
        transform.rotation = source.rotation;
    }

    /// <summary>
    /// Copies only the world position and leaves the bone's rotation unchanged.
    /// </summary>
    internal void CopyBonePosition(PlayerController.Bone2 bone, UnityEngine.Transform source) {
        this.GetBone(bone).position = source.position;
    }
}
