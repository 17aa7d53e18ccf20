/*
 * Chooses the stroke phase for the current ball, leaves the accepted trajectory in the
 * PlayerState, and returns the result of the last Calculate call. ChooseShot first adjusts the
 * state's ratings for serve and net position and draws a signed lateral aim into state.Discipline.
 * It then builds a threshold from style, tiredness and rally tables, and the local
 * ChooseOpeningAction sets an opening PhaseKind through SetAction. Coaching bonuses,
 * doubles-partner avoidance and per-level fit limits then reshape the aim. A loop copies state
 * into the shared PlayerRight scratch, runs Calculate and steps through the BodySides tables until
 * an attempt is accepted. The preview flag skips the partner, cross-court and side-line solver
 * adjustments and the animation starts, but still sets ShotDrift and this.Action.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// Mutates state throughout and copies the accepted PlayerRight back into it before returning,
    /// so this.Action holds the chosen phase afterwards. When this.Action is already set on entry,
    /// the opening choice is skipped and that phase is re-applied instead.
    /// </summary>
    internal int ChooseShot(PlayerState state, bool preview = false)
    {
        // Only preview runs record Agility in ShotDrift, and they do so before any adjustment
        // below touches the state.
        if (preview)
        {
            this.ShotDrift = state.Agility;
        }
        // While checkFit is true, the fitting loop accepts a phase only when its coverage and
        // height pass the per-level limits. It is cleared when an action is preset or the
        // high-level accuracy bonus fires, and then the first Calculate result is taken as is.
        bool checkFit = true;
        // The & binds tighter than ^, so this reads the opposite side's flag: slot 0 reads index 1
        // and slot 3 reads index 0. The flag picks ActiveLineMark or BaseStep as the starting
        // lateral limit, while the side-line solver later reads the player's own side with
        // CourtSlot & 1.
        Fixed maxOffset = Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep;
        // levelScale gates many later branches: some run only below 3 or at most 3, others only
        // above 3, and several distances shrink by multiples of it.
        Fixed levelScale = Fixed.FromLevel(this.Profile.Level, this.LevelFactor);
        // On a serve, Precision is scaled by Percent(70) plus Percent(35) times the serve limb
        // offset. Vision loses Percent(BlendMedium) times the offset's shortfall from 1, so an
        // offset of exactly 1 leaves Vision unchanged.
        if (Court.Ball2.IsServing())
        {
            Fixed serveOffset = this.GetLimbOffset(SkillKind.Serve, false);
            state.Precision = Fixed.Multiply(state.Precision, Fixed.Add(FixedFactory.Percent(70), Fixed.Multiply(FixedFactory.Percent(35), serveOffset)));
            state.Vision = Fixed.Subtract(state.Vision, Fixed.Multiply(FixedFactory.Percent(BlendMedium), Fixed.Subtract(1, serveOffset)));
        }
        else if (Fixed.LessThan(FixedMath.Abs(state.Ambition.d), FixedFactory.Percent(ShortRange)))
        {
            // Outside a serve and with a small |Ambition.d|, a player whose |Pos.y| lies within
            // 125 of 1114 gains Precision. For example, Pos.y = -1064 gives depthDelta 50, while
            // 1300 gives 186 and skips the bonus.
            Fixed depthDelta = FixedMath.Abs(Fixed.Subtract(FixedMath.Abs(state.Pos.y), 1114));
            if (Fixed.LessThan(depthDelta, 125))
            {
                // The factor falls off as depthDelta approaches 125, where 1 - delta/125 reaches
                // 0. Min caps it at One after the shift, so the bonus never exceeds
                // Percent(BlendMedium).
                Fixed depthFactor = FixedMath.Min(FixedFactory.One, Fixed.ShiftLeft(Fixed.Subtract(1, Fixed.Divide(depthDelta, 125)), 1));
                state.Precision = Fixed.Add(state.Precision, Fixed.Multiply(FixedFactory.Percent(BlendMedium), depthFactor));
            }
        }
        // Pressure and Form start at zero for every choice, and the fitting loop repeats this
        // reset before each retried phase.
        state.Pressure = (state.Form = Fixed.FromInt(0));
        // Recentres the RandomHb draw on Percent(HalfRange) and doubles it. Its magnitude is
        // reused by the style and net-approach branches as a measure of how extreme this draw was.
        Fixed randomSpread = Fixed.Multiply(Fixed.Subtract(CGameTe.RandomHb(), FixedFactory.Percent(HalfRange)), 2);
        // Takes the power of the magnitude and restores the sign, so the aim stays on the side of
        // the draw. With aimOffset 2, a spread of -0.5 yields -0.25 and +0.5 yields +0.25.
        if (Fixed.LessThan(randomSpread, 0))
        {
            state.Discipline = Fixed.Negate(FixedMath.Pow(Fixed.Negate(randomSpread), this.aimOffset));
        }
        else
        {
            state.Discipline = FixedMath.Pow(randomSpread, this.aimOffset);
        }
        // The lateral limit widens by FrictionDamp and narrows by up to 40 as Technique plus
        // weighted Precision approaches One. Once that sum reaches One, the full 40 comes off.
        maxOffset = Fixed.Add(maxOffset, Fixed.Subtract(FrictionDamp, Fixed.Multiply(40, FixedMath.Min(FixedFactory.One, Fixed.Add(state.Technique, Fixed.Multiply(state.Precision, FixedFactory.Percent(HalfRange)))))));
        int placementBonus;
        // On a serve only the ServePenalty bonus counts, and Min keeps just its negative part,
        // doubled: 5 gives 0 and -3 gives -6. Otherwise the Placement bonus is used as is, and a
        // positive value later relaxes the side-line margin for Block and Drop.
        if (Court.Ball2.IsServing())
        {
            int serveBonus = this.GetCoachingBonus(AbilityKind.ServePenalty);
            placementBonus = 2 * Mathf.Min(0, serveBonus);
        }
        else
        {
            placementBonus = this.GetCoachingBonus(AbilityKind.Placement);
        }
        // Only a negative bonus moves maxOffset here, by the bonus times Percent(HalfRange).
        if (placementBonus < 0)
        {
            maxOffset = Fixed.Add(maxOffset, Fixed.Multiply(placementBonus, FixedFactory.Percent(HalfRange)));
        }
        // From here Discipline is a lateral aim in the same units as maxOffset rather than the raw
        // signed draw.
        state.Discipline = Fixed.Multiply(state.Discipline, maxOffset);
        // state.Age serves as the index of the opposing player; the doubles partner is read later
        // at state.Age ^ 2.
        PlayerController opponent = Court.Players[state.Age];
        opponent.ComputeSpawnPosition(out FixedVector opponentPos, true);
        // nearTarget holds when the approach is within 500 along y and the player's x is within
        // 200 of the opponent's. opponentNear holds when the opponent is within 500 along y, and
        // it also selects the BodySidesAlt table in the loop.
        bool nearTarget = Fixed.LessThan(FixedMath.Abs(state.Approach.y), 500) && Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(state.Pos.x, opponentPos.x)), 200);
        bool opponentNear = Fixed.LessThan(FixedMath.Abs(opponentPos.y), 500);
        bool pendingMirror = false;
        // travelRatio is how far the opponent's y lies between Ranking.y and the reference y of
        // -1829 times Percent(HalfRange) times Physics. landingX moves x by that same fraction
        // from Ranking.x toward the aim: Ranking.x 100, Discipline 300 and ratio 0.5 give 200.
        Fixed travelRatio = Fixed.Divide(Fixed.Subtract(opponentPos.y, state.Ranking.y), Fixed.Subtract(Fixed.Multiply(-1829, FixedFactory.Percent(HalfRange)) * this.Physics, state.Ranking.y));
        Fixed landingX = Fixed.Add(Fixed.Multiply(Fixed.Subtract(state.Discipline, state.Ranking.x), travelRatio), state.Ranking.x);
        // Anticipation loosens several lob and placement bounds below, in units of the coaching
        // bonus times OnePercent.
        Fixed anticipation = Fixed.Multiply(this.GetCoachingBonus(AbilityKind.Anticipation), FixedFactory.OnePercent);
        // With a preset action, the opening choice and mirror logic are skipped and SetAction
        // re-applies it with tag -1. A nonzero BaseAngleA overrides the aim, and with checkFit
        // cleared the loop accepts its first attempt.
        if (this.Action != PhaseKind.Unset)
        {
            checkFit = false;
            this.SetAction(state, this.Action, -1);
            if (Fixed.IsNonZero(this.BaseAngleA))
            {
                state.Discipline = this.BaseAngleA;
            }
        }
        else
        {
            // Only the low-level Slice override clears allowMirror, which stops the later mirror
            // test from flipping that aim.
            bool allowMirror = true;
            // reach and threshold feed the three repeated reach tests. A random integer plus a
            // Reserve.y term must fall below reach + threshold + 128 - levelScale * BlendRate, so
            // raising threshold makes those tests, and the Block and Drop choices behind them,
            // pass more easily.
            Fixed reach = Fixed.Multiply(Fixed.Add(Fixed.Add(state.Stamina, state.Technique), FixedMath.Max(FixedFactory.Percent(BaseSpeed), FixedMath.Sqrt(state.Precision))), 33);
            Fixed awareness = Fixed.Multiply(this.Attributes[11], FixedFactory.OnePercent);
            Fixed threshold = this.ComputeMaxSpeed();
            // depth is 0 at |Pos.y| = 1189 and 1 at 1800. It lowers threshold below and weights
            // the deep-opponent Drop draw.
            Fixed depth = Fixed.Divide(Fixed.Subtract(FixedMath.Abs(state.Pos.y), 1189), 611);
            Fixed distance = FixedMath.Abs(opponentPos.y);
            // Without canJump, threshold takes a flat -1189 and skips every style, tiredness and
            // opponentNear adjustment.
            if (!Fixed.IsNonZero(this.canJump))
            {
                threshold = Fixed.Subtract(threshold, 1189);
            }
            else
            {
                if (this.IsStyle(PlayStyle.ServeAndVolley))
                {
                    threshold = Fixed.Add(threshold, Fixed.Multiply(state.Spin, 3));
                }
                else
                {
                    // Clamps 1289 - |Pos.y| / BaseSpeed to [-1, 1] and weights it by the footwork
                    // base plus 1, then divides by 2. The style multiplier then scales it, 4 for
                    // Baseliner, 2 for AllCourt and Percent(BaseSpeed) otherwise, and threshold
                    // gains 100 times the result.
                    Fixed depthAdjust = Fixed.Divide(Fixed.Multiply(FixedMath.Clamp(Fixed.Subtract(Fixed.FromInt(1289), Fixed.Divide(FixedMath.Abs(state.Pos.y), BaseSpeed)), Fixed.Negate(FixedFactory.One), FixedFactory.One), Fixed.Add(this.GetLimbBase(SkillKind.Footwork, false), 1)), 2);
                    if (this.IsStyle(PlayStyle.Baseliner))
                    {
                        depthAdjust = Fixed.Multiply(depthAdjust, 4);
                    }
                    else if (this.IsStyle(PlayStyle.AllCourt))
                    {
                        depthAdjust = Fixed.Multiply(depthAdjust, 2);
                    }
                    else
                    {
                        depthAdjust = Fixed.Multiply(depthAdjust, FixedFactory.Percent(BaseSpeed));
                    }
                    threshold = Fixed.Add(threshold, Fixed.Multiply(100, depthAdjust));
                    // threshold loses 100 per unit that depth exceeds Percent(110), and gains when
                    // depth is below it.
                    threshold = Fixed.Subtract(threshold, Fixed.Multiply(100, Fixed.Subtract(depth, FixedFactory.Percent(110))));
                    // Tiredness divides threshold by 2 plus a LockOffset term when LockOffset is
                    // nonzero, and again by 1 plus Percent(HalfRange) times the missing charge
                    // share when Charge is under maxCharge. Without tiredness, a Cost below 1
                    // divides by 2 plus a term growing with 1 - Cost.
                    if (this.Profile.Tiredness)
                    {
                        if (Fixed.IsNonZero(this.LockOffset))
                        {
                            threshold = Fixed.Divide(threshold, Fixed.Add(2, Fixed.Multiply(FixedFactory.Percent(HalfRange), this.LockOffset)));
                        }
                        if (Fixed.LessThan(this.Charge, maxCharge))
                        {
                            // chargeRatio is the missing share of maxCharge, so a Charge of a
                            // quarter of maxCharge gives 0.75.
                            Fixed chargeRatio = Fixed.Divide(Fixed.Subtract(maxCharge, this.Charge), maxCharge);
                            threshold = Fixed.Divide(threshold, Fixed.Add(1, Fixed.Multiply(FixedFactory.Percent(HalfRange), chargeRatio)));
                        }
                    }
                    else if (Fixed.LessThan(this.Cost, 1))
                    {
                        threshold = Fixed.Divide(threshold, Fixed.Add(2, Fixed.Multiply(FixedFactory.Percent(HalfRange), Fixed.Subtract(1, this.Cost))));
                    }
                    // Each style turns an extreme draw into a bonus and an ordinary one into a
                    // penalty. Counterpuncher gets +40 or -80 around Percent(80) and Baseliner +33
                    // or -75 around Percent(75). Other styles facing a deep opponent with Cost
                    // below 2 get +AnimOffset or -HalfRange.
                    if (this.IsStyle(PlayStyle.Counterpuncher))
                    {
                        if (Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(80)))
                        {
                            threshold = Fixed.Add(threshold, 40);
                        }
                        else
                        {
                            threshold = Fixed.Subtract(threshold, 80);
                        }
                    }
                    else if (this.IsStyle(PlayStyle.Baseliner))
                    {
                        if (Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(75)))
                        {
                            threshold = Fixed.Add(threshold, 33);
                        }
                        else
                        {
                            threshold = Fixed.Subtract(threshold, 75);
                        }
                    }
                    else if (Fixed.GreaterThan(FixedMath.Abs(opponentPos.y), 500) && Fixed.LessThan(this.Cost, 2))
                    {
                        if (Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(75)))
                        {
                            threshold = Fixed.Add(threshold, AnimOffset);
                        }
                        else
                        {
                            threshold = Fixed.Subtract(threshold, HalfRange);
                        }
                    }
                }
                // A near opponent adds 70 plus HalfRange times awareness and subtracts ShortRange
                // per unit of levelScale.
                if (opponentNear)
                {
                    threshold = Fixed.Add(threshold, Fixed.Subtract(Fixed.Add(70, Fixed.Multiply(HalfRange, awareness)), Fixed.Multiply(levelScale, ShortRange)));
                }
            }
            // A current Block or Drop raises threshold by HalfRange, easing the reach tests that
            // lead back to those shots.
            if (this.CurrentAttack == PhaseKind.Block || this.CurrentAttack == PhaseKind.Drop)
            {
                threshold = Fixed.Add(threshold, HalfRange);
            }
            // Per-style tables add a rally term, (SpinPhase + Deltas[s]) * Priorities[s], clamped
            // to [0, Thresholds[s]]. For example, SpinPhase 3, Delta -1, Priority 10 and Threshold
            // 15 give 20, which is clamped to 15.
            threshold = Fixed.Add(threshold, FixedMath.Clamp(Fixed.FromInt((Court.Ball2.SpinPhase + Deltas[(int)this.Bank.Style]) * Priorities[(int)this.Bank.Style]), Fixed.FromInt(0), Fixed.FromInt(Thresholds[(int)this.Bank.Style])));

            // Local function that reads and writes the locals above. Each branch ends in SetAction
            // and returns early once a shot is set, and several branches also rewrite
            // state.Discipline.
            void ChooseOpeningAction()
            {
                // Lob test: all six conditions must hold, and three of them are random draws. The
                // distance bound grows once the player stands past maxOffset - 200 sideways:
                // |Pos.x| 500 with maxOffset 600 gives 450 + Max(350, 100) = 800.
                if (Fixed.LessThan(distance, Fixed.Add(450, FixedMath.Max(Fixed.FromInt(350), Fixed.Subtract(FixedMath.Abs(state.Pos.x), Fixed.Subtract(maxOffset, 200)))))
                    && Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(landingX, state.Approach.x)), Fixed.Add(300, Fixed.Multiply(anticipation, HalfRange)))
                    && Fixed.LessThan(state.Spin, Fixed.Add(Fixed.Add(HalfRange, Fixed.Multiply(state.Technique, BlendMedium)), Fixed.Multiply(anticipation, 5)))
                    && Fixed.GreaterThan(CGameTe.RandomHb(), Fixed.Divide(distance, Fixed.Add(Fixed.Add(500, Fixed.Multiply(anticipation, 100)), Fixed.Multiply(2, FixedMath.Max(FixedFactory.Zero, Fixed.Subtract(FixedMath.Abs(state.Pos.x), Fixed.Subtract(maxOffset, 200)))))))
                    && Fixed.LessThan(CGameTe.RandomHb(), Fixed.Divide(Fixed.Subtract(Fixed.Add(FixedMath.Abs(state.Pos.y), Fixed.Multiply(anticipation, HalfRange)), 950), 339))
                    && Fixed.LessThan(CGameTe.RandomHb(), FixedMath.Blend(Fixed.Divide(FixedFactory.One, 2 + ShotGroups[(int)this.Bank.Style]), FixedFactory.Zero, FixedFactory.One, anticipation)))
                {
                    // After passing, the lob is taken when the player is deep, the opponent is
                    // within 180 along y, or a further draw succeeds. Otherwise control falls
                    // through to the branches below.
                    if (Fixed.GreaterThan(FixedMath.Abs(state.Pos.y), 640) || Fixed.LessThan(FixedMath.Abs(opponentPos.y), 180) || Fixed.LessThan(CGameTe.RandomHb(), FixedFactory.Percent(HalfRange)))
                    {
                        state.Discipline = Fixed.Multiply(state.Discipline, FixedFactory.Percent(90));
                        this.SetAction(state, PhaseKind.Lob, 0);
                        return;
                    }
                }
                // Deep branch: the player is past 800 along y, Potential is set, and the player is
                // not lined up with the opponent.
                if (Fixed.GreaterThan(FixedMath.Abs(state.Pos.y), 800) && state.Potential != 0 && !nearTarget)
                {
                    // Clamping to [0, 5] and dividing by 5 keeps rallyFactor between 0 and 1. It
                    // lowers both the opponent-depth limit and the slice odds.
                    Fixed rallyFactor = Fixed.Divide(FixedMath.Clamp(Fixed.Subtract(Fixed.Divide(new Fixed(Court.Ball2.SpinPhase), 2), 5), FixedFactory.Zero, Fixed.FromInt(5)), 5);
                    Fixed limit = Fixed.Subtract(1339, Fixed.Multiply(rallyFactor, HalfRange));
                    // limit drops by 100 per unit that Cost is below 2 when jumping is possible
                    // and the draw is extreme. It then moves by -100 when the aim shares the
                    // player's side with an extreme draw, and by +100 otherwise.
                    if (Fixed.LessThan(this.Cost, 2) && Fixed.IsNonZero(this.canJump) && Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(HalfRange)))
                    {
                        limit = Fixed.Subtract(limit, Fixed.Multiply(100, Fixed.Subtract(2, this.Cost)));
                    }
                    if (FixedMath.SameSign(state.Discipline, state.Pos.x) && Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(HalfRange)))
                    {
                        limit = Fixed.Subtract(limit, 100);
                    }
                    else
                    {
                        limit = Fixed.Add(limit, 100);
                    }
                    if (Fixed.LessThan(FixedMath.Abs(state.Pos.y), Fixed.Add(1289, Fixed.Multiply(100, rallyFactor))) && Fixed.GreaterThan(FixedMath.Abs(opponentPos.y), limit))
                    {
                        // odds shrink as the opponent moves past Min(limit, 1189): an excess of
                        // 200 gives divisor 400, against 200 with no excess. The slice is taken
                        // only when RandomInt on the integer odds returns 0.
                        Fixed odds = Fixed.Divide(Fixed.Multiply(Fixed.Subtract(ShortRange, Fixed.Multiply(rallyFactor, 5)), 200), Fixed.Add(Fixed.Subtract(FixedMath.Abs(opponentPos.y), FixedMath.Min(limit, Fixed.FromInt(1189))), 200));
                        if (CGameTe.RandomInt(odds.ToInt()) == 0)
                        {
                            this.SetAction(state, PhaseKind.Slice, 1);
                            this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(200, Fixed.Multiply(levelScale, 20)), maxOffset, false);
                            return;
                        }
                    }
                    // After an extreme draw, a passing reach test tries Drop under two sets of
                    // conditions and otherwise ends in Block.
                    if (Fixed.GreaterOrEqual(FixedMath.Abs(randomSpread), FixedFactory.Percent(HalfRange)))
                    {
                        Fixed spread = FixedMath.Abs(Fixed.Multiply(state.Reserve.x, HalfRange));
                        // The random integer is drawn with spread + MaxSpeed, where spread comes
                        // from Reserve.x. A Reserve.y term signed by Physics is added before
                        // comparing with the reach bound.
                        if (Fixed.LessThan(Fixed.Add(CGameTe.RandomInt(spread.ToInt() + MaxSpeed), Fixed.Multiply(state.Reserve.y, AnimOffset) * this.Physics), Fixed.Subtract(Fixed.Add(Fixed.Add(reach, threshold), 128), Fixed.Multiply(levelScale, BlendRate))))
                        {
                            // Drop requires Accuracy below twice Nerve and Cost at least 1. It
                            // then needs either a near opponent, or a short, wide player position
                            // with the aim on that side, a long Ranking.d and a draw.
                            if (Fixed.LessThan(state.Accuracy, Fixed.Multiply(state.Nerve, 2)) && Fixed.GreaterOrEqual(this.Cost, 1))
                            {
                                if (opponentNear || Fixed.LessThan(FixedMath.Abs(state.Pos.y), 1239) && Fixed.GreaterThan(FixedMath.Abs(state.Pos.x), Fixed.Multiply(maxOffset, FixedFactory.Percent(40))) && Fixed.GreaterThan(state.Ranking.d, Fixed.Add(CCourt.CourtNetOffset, ShortRange)) && FixedMath.SameSign(state.Pos.x, state.Discipline) && Fixed.LessThan(CGameTe.RandomHb(), Fixed.Add(FixedFactory.Percent(FrictionDamp), Fixed.Multiply(FixedFactory.Percent(HalfRange), awareness))))
                                {
                                    // The single & evaluates both operands. When a low-level
                                    // player faces a near opponent and the aim opposes Approach.x,
                                    // the aim is flipped: always at levelScale 2 or less,
                                    // otherwise when a draw is below 3 - levelScale (0.5 at
                                    // levelScale 2.5).
                                    if (Fixed.LessThan(levelScale, 3) & opponentNear && FixedMath.OppositeSign(state.Approach.x, state.Discipline))
                                    {
                                        if (Fixed.LessOrEqual(levelScale, 2) || Fixed.LessThan(CGameTe.RandomHb(), Fixed.Subtract(3, levelScale)))
                                        {
                                            state.Discipline = Fixed.Multiply(state.Discipline, -1);
                                        }
                                    }
                                    this.SetAction(state, PhaseKind.Drop, 2);
                                    return;
                                }
                            }
                            // With the opponent past 1289, Drop is chosen when the aim is wide by
                            // maxOffset times Percent(HalfRange) and is far from both the player's
                            // and the opponent's x. A draw must also fall below (depth +
                            // Percent(40)) times Percent(60).
                            if (Fixed.GreaterThan(FixedMath.Abs(opponentPos.y), 1289) && Fixed.LessThan(state.Accuracy, Fixed.Multiply(state.Nerve, 2)) && Fixed.GreaterOrEqual(this.Cost, 1) && Fixed.GreaterOrEqual(FixedMath.Abs(state.Discipline), Fixed.Multiply(maxOffset, FixedFactory.Percent(HalfRange))) && Fixed.GreaterOrEqual(FixedMath.Abs(Fixed.Subtract(state.Discipline, state.Pos.x)), Fixed.Add(Fixed.Multiply(maxOffset, FixedFactory.Percent(HalfRange)), HalfRange)) && Fixed.GreaterOrEqual(FixedMath.Abs(Fixed.Subtract(state.Discipline, opponentPos.x)), Fixed.Multiply(maxOffset, FixedFactory.Percent(HalfRange))) && Fixed.LessThan(CGameTe.RandomHb(), Fixed.Multiply(Fixed.Add(depth, FixedFactory.Percent(40)), FixedFactory.Percent(60))))
                            {
                                this.SetAction(state, PhaseKind.Drop, 3);
                                this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(200, Fixed.Multiply(levelScale, FrictionDamp)), maxOffset, false);
                                return;
                            }
                            // Any other pass of the reach test ends here in Block with a velocity
                            // correction.
                            this.SetAction(state, PhaseKind.Block, 4);
                            this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(BaseSpeed, Fixed.Multiply(levelScale, 20)), maxOffset, false);
                            return;
                        }
                    }
                    // The wide-opponent choice runs only when |Pos.y| is under 1089 + threshold,
                    // so a larger threshold extends it deeper.
                    if (Fixed.LessThan(FixedMath.Abs(state.Pos.y), Fixed.Add(1089, threshold)))
                    {
                        // Either the opponent's position or its CursorPose must be wider than
                        // Percent(40) of the relevant half-width.
                        if (Fixed.GreaterThan(FixedMath.Abs(opponentPos.x), Fixed.Multiply(maxOffset, FixedFactory.Percent(40)))
                            || Fixed.GreaterThan(FixedMath.Abs(opponent.CursorPose.x), Fixed.Multiply(opponent.BaseX, FixedFactory.Percent(40))))
                        {
                            if (Fixed.LessThan(CGameTe.RandomHb(), FixedMath.Min(Fixed.Subtract(FixedFactory.Percent(90), Fixed.Divide(Fixed.Multiply(FixedFactory.Percent(40), FixedMath.Abs(state.Reserve.x)), this.BaseX)), Fixed.Subtract(1, Fixed.Divide(Fixed.Multiply(FixedFactory.Percent(HalfRange), state.Accuracy), state.Nerve)))))
                            {
                                // Since && binds tighter than ||, the aim flips when it shares the
                                // side of a wide opponent cursor, or, on a RandomInt(2) draw, when
                                // it lies opposite the opponent's position.
                                if (Fixed.GreaterThan(Fixed.Multiply(state.Discipline, opponent.CursorPose.x), 0) && Fixed.GreaterThan(FixedMath.Abs(opponent.CursorPose.x), Fixed.Multiply(opponent.BaseX, FixedFactory.Percent(40))) || FixedMath.OppositeSign(state.Discipline, opponentPos.x) && CGameTe.RandomInt(2) != 0)
                                {
                                    state.Discipline = Fixed.Multiply(state.Discipline, -1);
                                }
                                // A deep approach picks Drop, with the depth bound shrinking by up
                                // to 175 as the opponent's cursor nears BaseX; otherwise Block is
                                // picked.
                                if (Fixed.GreaterThan(FixedMath.Abs(state.Approach.y), Fixed.Subtract(1389, Fixed.Divide(Fixed.Multiply(175, FixedMath.Abs(opponent.CursorPose.x)), opponent.BaseX))))
                                {
                                    this.SetAction(state, PhaseKind.Drop, 5);
                                }
                                else
                                {
                                    this.SetAction(state, PhaseKind.Block, 6);
                                }
                                this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(200, Fixed.Multiply(levelScale, FrictionDamp)), maxOffset, false);
                                return;
                            }
                        }
                    }
                    // When no net shot was chosen, Topspin is taken from a deep position and
                    // Normal otherwise, both with tag 7.
                    if (this.IsDeepPosition(state))
                    {
                        this.SetAction(state, PhaseKind.Topspin, 7);
                    }
                    else
                    {
                        this.SetAction(state, PhaseKind.Normal, 7);
                    }
                }
                else if (state.Potential != 0 | nearTarget)
                {
                    // Reached for positions within 800 when Potential or nearTarget holds; the
                    // single | evaluates both operands.
                    bool canReach = false;
                    Fixed spread = Fixed.Multiply(FixedMath.Abs(state.Reserve.x), HalfRange);
                    if (Fixed.LessThan(Fixed.Add(CGameTe.RandomInt(spread.ToInt() + MaxSpeed), Fixed.Multiply(state.Reserve.y, AnimOffset) * this.Physics), Fixed.Subtract(Fixed.Add(Fixed.Add(reach, threshold), 128), Fixed.Multiply(levelScale, BlendRate))))
                    {
                        canReach = true;
                    }
                    // Ranking.d bands scaled by Scale2 decide the shot. At least 200 gives Block,
                    // between 100 and 200 with Potential gives Drop or Block, and below 130 or
                    // with Potential gives Lob, Normal or Slice.
                    if (canReach && Fixed.GreaterOrEqual(state.Ranking.d, Fixed.Multiply(200, this.Scale2)) && Fixed.GreaterOrEqual(this.Cost, 1))
                    {
                        this.SetAction(state, PhaseKind.Block, 20);
                    }
                    else if (canReach && Fixed.LessThan(state.Ranking.d, Fixed.Multiply(200, this.Scale2)) && state.Potential != 0 && Fixed.GreaterThan(state.Ranking.d, Fixed.Multiply(100, this.Scale2)))
                    {
                        if (opponentNear && Fixed.LessThan(state.Accuracy, Fixed.Multiply(state.Nerve, 2)) && Fixed.GreaterOrEqual(this.Cost, 1))
                        {
                            this.SetAction(state, PhaseKind.Drop, 21);
                            // The Drop aim is pushed away from the opponent until the gap equals
                            // allowed. maxOffset 600, levelScale 3 and Precision 1 give allowed
                            // 300, so a gap of 100 moves the aim 200 further out. If that passes
                            // maxOffset, the aim is placed at allowed on the opposite side.
                            Fixed gap = FixedMath.Abs(Fixed.Subtract(opponentPos.x, state.Discipline));
                            Fixed allowed = Fixed.Multiply(Fixed.Multiply(maxOffset, Fixed.Subtract(1, Fixed.Divide(levelScale, 6))), FixedMath.Min(FixedFactory.One, state.Precision));
                            if (Fixed.LessThan(gap, allowed))
                            {
                                if (Fixed.GreaterThan(state.Discipline, opponentPos.x))
                                {
                                    state.Discipline = Fixed.Add(state.Discipline, Fixed.Subtract(allowed, gap));
                                }
                                else
                                {
                                    state.Discipline = Fixed.Subtract(state.Discipline, Fixed.Subtract(allowed, gap));
                                }
                                if (Fixed.GreaterThan(FixedMath.Abs(state.Discipline), maxOffset))
                                {
                                    state.Discipline = Fixed.GreaterThan(state.Discipline, 0) ? Fixed.Negate(allowed) : allowed;
                                }
                            }
                        }
                        else
                        {
                            this.SetAction(state, PhaseKind.Block, 22);
                            this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(BaseSpeed, Fixed.Multiply(levelScale, 20)), maxOffset, false);
                        }
                    }
                    else if (state.Potential != 0 || Fixed.LessThan(state.Ranking.d, Fixed.Multiply(130, this.Scale2)))
                    {
                        // A near opponent with the landing more than BaseSpeed away allows a Lob.
                        // The first draw's bound reaches 0 when the gap hits BaseSpeed + 80.
                        Fixed lateralGap = FixedMath.Abs(Fixed.Subtract(opponentPos.x, landingX));
                        if (Fixed.LessThan(distance, 500) && Fixed.GreaterThan(lateralGap, BaseSpeed))
                        {
                            if (Fixed.LessThan(CGameTe.RandomHb(), Fixed.Multiply(Fixed.Add(FixedFactory.Percent(FrictionDamp), Fixed.Multiply(FixedFactory.Percent(ShortRange), anticipation)), Fixed.Subtract(1, Fixed.Divide(Fixed.Subtract(lateralGap, BaseSpeed), 80))))
                                && Fixed.GreaterThan(CGameTe.RandomHb(), Fixed.Divide(distance, Fixed.Add(Fixed.Add(500, Fixed.Multiply(anticipation, 100)), Fixed.Multiply(2, FixedMath.Max(FixedFactory.Zero, Fixed.Subtract(FixedMath.Abs(state.Pos.x), Fixed.Subtract(maxOffset, 200))))))))
                            {
                                state.Discipline = Fixed.Multiply(state.Discipline, FixedFactory.Percent(90));
                                this.SetAction(state, PhaseKind.Lob, 23);
                            }
                            else
                            {
                                this.SetAction(state, PhaseKind.Normal, 24);
                                if (Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(landingX, opponentPos.x)), MaxSpeed))
                                {
                                    // When Normal would land within MaxSpeed of the opponent, the
                                    // aim moves away by (RandomHb + 1) * Percent(HalfRange) * (175
                                    // + 125 * awareness). It is then clamped to ±maxOffset.
                                    Fixed shift = Fixed.Multiply(Fixed.Multiply(Fixed.Add(CGameTe.RandomHb(), 1), FixedFactory.Percent(HalfRange)), Fixed.Add(175, Fixed.Multiply(125, awareness)));
                                    if (Fixed.LessThan(landingX, opponentPos.x))
                                    {
                                        state.Discipline = Fixed.Subtract(state.Discipline, shift);
                                    }
                                    else
                                    {
                                        state.Discipline = Fixed.Add(state.Discipline, shift);
                                    }
                                    state.Discipline = FixedMath.Clamp(state.Discipline, Fixed.Negate(maxOffset), maxOffset);
                                }
                            }
                        }
                        else if (Fixed.LessThan(FixedMath.Abs(state.Pos.y), 700) && Fixed.GreaterOrEqual(state.Ranking.d, Fixed.Multiply(60, this.Scale2)))
                        {
                            // This Slice passes AnimOffset as its tag.
                            this.SetAction(state, PhaseKind.Slice, AnimOffset);
                            this.ApplyVelocity(ref state.Discipline, Fixed.FromInt(100), maxOffset, false);
                        }
                    }
                    // Fallback when no band set an action: Normal, with true as the velocity
                    // correction's last argument.
                    if (this.Action == PhaseKind.Unset)
                    {
                        this.SetAction(state, PhaseKind.Normal, 26);
                        this.ApplyVelocity(ref state.Discipline, Fixed.FromInt(100), maxOffset, true);
                    }
                }
                else if (Fixed.LessThan(Fixed.Add(state.Ranking.d, Fixed.Divide(FixedMath.Abs(state.Ranking.y), 4)), 120) && Fixed.LessThan(FixedMath.Abs(state.Pos.y), 600))
                {
                    // Close range applies when Ranking.d plus a quarter of |Ranking.y| is below
                    // 120 and the player is within 600; for example, 80 + 100/4 = 105 qualifies.
                    // RandomInt(2) then chooses between Normal and Smash.
                    if (CGameTe.RandomInt(2) != 0)
                    {
                        this.SetAction(state, PhaseKind.Normal, 40);
                    }
                    else
                    {
                        this.SetAction(state, PhaseKind.Smash, 41);
                    }
                }
                else
                {
                    // Combines Attributes[12] and Attributes[AnchorIndex], scaled by OnePercent
                    // and shifted right once, to raise the Smash bound.
                    Fixed attributeAverage = Fixed.ShiftRight(Fixed.Multiply(Fixed.Add(this.Attributes[12], this.Attributes[AnchorIndex]), FixedFactory.OnePercent), 1);
                    // A long Ranking.d runs the same reach test and returns with Block when it
                    // passes.
                    if (Fixed.GreaterThan(state.Ranking.d, 200))
                    {
                        Fixed spread = FixedMath.Abs(Fixed.Multiply(state.Reserve.x, HalfRange));
                        if (Fixed.LessThan(Fixed.Add(CGameTe.RandomInt(spread.ToInt() + MaxSpeed), Fixed.Multiply(state.Reserve.y, AnimOffset) * this.Physics), Fixed.Subtract(Fixed.Add(Fixed.Add(reach, threshold), 128), Fixed.Multiply(levelScale, BlendRate))))
                        {
                            this.SetAction(state, PhaseKind.Block, HalfRange);
                            this.ApplyVelocity(ref state.Discipline, Fixed.Subtract(200, Fixed.Multiply(levelScale, 20)), maxOffset, true);
                            return;
                        }
                    }
                    // Smash requires BaseSpeed2 above Percent(ShortRange), an opponent past 1000,
                    // a short Ranking.d and low Spin. The draw's bound is clamped between
                    // Percent(4) and Percent(35).
                    if (Fixed.GreaterThan(this.BaseSpeed2, FixedFactory.Percent(ShortRange)) && Fixed.GreaterThan(FixedMath.Abs(opponentPos.y), 1000) && Fixed.LessThan(state.Ranking.d, Fixed.Multiply(BaseSpeed, this.Scale2)) && Fixed.LessThan(state.Spin, Fixed.Add(60, Fixed.Multiply(Fixed.Multiply(Fixed.Multiply(FrictionDamp, Fixed.Add(this.Attributes[12], this.Attributes[AnchorIndex])), FixedFactory.Percent(HalfRange)), FixedFactory.OnePercent))) && Fixed.LessThan(CGameTe.RandomHb(), FixedMath.Clamp(Fixed.Multiply(Fixed.Multiply(Fixed.Subtract(this.BaseSpeed2, FixedFactory.Percent(ShortRange)), FixedFactory.Percent(HalfRange)), Fixed.Add(1, Fixed.Multiply(attributeAverage, 2))), FixedFactory.Percent(4), FixedFactory.Percent(35))))
                    {
                        this.SetAction(state, PhaseKind.Smash, 51);
                    }
                    else
                    {
                        this.SetAction(state, PhaseKind.Normal, 52);
                        Fixed average = Fixed.ShiftRight(Fixed.Add(state.Technique, state.Precision), 1);
                        Fixed duration;
                        // Weak levels with a small Reserve sum against a random, skill-weighted
                        // bound get a velocity correction. Its limit is reduced by average times
                        // BlendMedium.
                        if (Fixed.LessThan(levelScale, 3) && Fixed.LessThan(Fixed.Add(FixedMath.Abs(state.Reserve.x), FixedMath.Abs(state.Reserve.y)), Fixed.Multiply(Fixed.Add(Fixed.Add(CGameTe.RandomHb(), FixedFactory.Percent(HalfRange)), average), FixedFactory.Percent(350))))
                        {
                            Fixed weight = FixedMath.Min(FixedFactory.Percent(BaseSpeed), Fixed.Subtract(3, levelScale));
                            this.ApplyVelocity(ref state.Discipline, Fixed.Multiply(175, weight), Fixed.Subtract(maxOffset, Fixed.Multiply(average, BlendMedium)), false);
                        }
                        // duration is a draw scaled by the style's Durations entry. Below 1, it
                        // scales the aim by (duration + Percent(60) - levelScale * Percent(5)) /
                        // Percent(120).
                        duration = Fixed.Multiply(CGameTe.RandomHb(), Durations[(int)this.Bank.Style]);
                        if (Fixed.LessThan(duration, 1))
                        {
                            state.Discipline = Fixed.Multiply(state.Discipline, Fixed.Divide(Fixed.Subtract(Fixed.Add(duration, FixedFactory.Percent(60)), Fixed.Multiply(levelScale, FixedFactory.Percent(5))), FixedFactory.Percent(120)));
                        }
                        // The aim flips when it sits close to Approach.x, nearer than its mirror
                        // image, and a draw beats an Accuracy-based bound.
                        if (Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(state.Discipline, state.Approach.x)), Fixed.Add(BaseSpeed, Fixed.Multiply(Durations[(int)this.Bank.Style], Fixed.Subtract(BlendMedium, levelScale)))) && Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(state.Discipline, state.Approach.x)), FixedMath.Abs(Fixed.Subtract(Fixed.Negate(state.Discipline), state.Approach.x))) && Fixed.GreaterThan(CGameTe.RandomHb(), Fixed.Add(Fixed.Multiply(state.Accuracy, FixedFactory.Percent(20)), FixedFactory.Percent(BlendMedium))))
                        {
                            state.Discipline = Fixed.Multiply(state.Discipline, -1);
                        }
                    }
                }
            }

            ChooseOpeningAction();
            // Levels up to 3 can swap Normal or Topspin for Slice when Ranking.d is under
            // HeadingLimit, the player is within 1189 and Potential is set. RandomHb * (levelScale
            // + 2) < 1 means a draw below 1/3 at levelScale 1.
            if (Fixed.LessOrEqual(levelScale, 3))
            {
                if (this.Action == PhaseKind.Normal || this.Action == PhaseKind.Topspin)
                {
                    if (Fixed.LessThan(state.Ranking.d, this.HeadingLimit) && Fixed.LessThan(FixedMath.Abs(state.Pos.y), 1189) && state.Potential != 0)
                    {
                        if (Fixed.LessThan(Fixed.Multiply(state.Discipline, state.Pos.x), 0) || Fixed.GreaterThan(FixedMath.Abs(Fixed.Multiply(state.Discipline, state.Pos.x)), 300) && Fixed.GreaterOrEqual(FixedMath.Abs(state.Approach.y), 1364))
                        {
                            if (Fixed.LessThan(Fixed.Multiply(CGameTe.RandomHb(), Fixed.Add(levelScale, 2)), 1))
                            {
                                this.SetAction(state, PhaseKind.Slice, 60);
                                this.ApplyVelocity(ref state.Discipline, Fixed.FromInt(BaseSpeed), maxOffset, true);
                                allowMirror = false;
                            }
                        }
                    }
                }
            }
            // Lobs and overheads narrow the aim when |Reserve.x| is large: above 2 + Technique it
            // becomes 0, and above 1 + Technique it is shifted right once.
            if (this.Action == PhaseKind.Lob || this.Action == PhaseKind.Overhead)
            {
                if (Fixed.GreaterThan(FixedMath.Abs(state.Reserve.x), Fixed.Add(Fixed.Add(1, state.Technique), 1)))
                {
                    state.Discipline = Fixed.FromInt(0);
                }
                else if (Fixed.GreaterThan(FixedMath.Abs(state.Reserve.x), Fixed.Add(1, state.Technique)))
                {
                    state.Discipline = Fixed.ShiftRight(state.Discipline, 1);
                }
            }
            // The mirror test needs the aim opposite the guard (a negative product signed by
            // opponent.Physics), a deep player and approach, and Kit 0.
            Fixed guard = this.ComputeGuardPosition(opponent);
            if (allowMirror && Fixed.LessThan(Fixed.Multiply(state.Discipline, guard) * opponent.Physics, 0) && Fixed.GreaterOrEqual(FixedMath.Abs(state.Pos.y), 690) && Fixed.GreaterOrEqual(FixedMath.Abs(state.Approach.y), 790) && state.Kit == 0)
            {
                // The * 20 / 20 cancels, leaving the footwork-minus-Strength difference times 100.
                // A negative bias is remapped before it enters the draw bound, which is capped at
                // Percent(80).
                Fixed footworkBias = Fixed.Divide(Fixed.Multiply(Fixed.Multiply(Fixed.Subtract(this.GetLimbBase(SkillKind.Footwork, true), state.Strength), 100), 20), 20);
                if (Fixed.LessThan(footworkBias, 0))
                {
                    footworkBias = Fixed.Negate(Fixed.Subtract(20, Fixed.Divide(BaseSpeed, Fixed.Subtract(FixedFactory.Percent(750), footworkBias))));
                }
                if (Fixed.LessThan(CGameTe.RandomHb(), FixedMath.Min(FixedFactory.Percent(80), Fixed.Multiply(FixedMath.Abs(guard), FixedFactory.PercentOf(Fixed.Add(20, footworkBias))))))
                {
                    // While the special move is inactive the flip is deferred, and the loop
                    // applies it once IsSpecialMoveActive turns true.
                    if (this.IsSpecialMoveActive())
                    {
                        state.Discipline = Fixed.Multiply(state.Discipline, -1);
                    }
                    else
                    {
                        pendingMirror = true;
                    }
                }
            }
        }
        // volleyChance is nonzero only for Forehand or Backhand. In preview a positive value may
        // upgrade Normal or Topspin to Volley, and a negative value raises height for Normal in
        // the fit test.
        Fixed volleyChance = state.Scout == AnimId.Forehand || state.Scout == AnimId.Backhand ? Fixed.Multiply(this.GetCoachingBonus(AbilityKind.Volley), FixedFactory.OnePercent) : Fixed.FromInt(0);
        if (preview)
        {
            if (Fixed.GreaterThan(volleyChance, 0) && (this.Action == PhaseKind.Normal || this.Action == PhaseKind.Topspin) && Fixed.LessThan(CGameTe.RandomHb(), volleyChance))
            {
                this.SetAction(state, PhaseKind.Volley, 27);
            }
        }
        else
        {
            // Levels above 3 may add Nerve times (4 + RandomHb * 6) to Accuracy, with bound
            // (levelScale - 3) / ShortRange. That also turns off the fit check.
            if (Fixed.GreaterThan(levelScale, 3) && Fixed.LessThan(CGameTe.RandomHb(), Fixed.Divide(Fixed.Subtract(levelScale, 3), ShortRange)))
            {
                state.Accuracy = Fixed.Add(state.Accuracy, Fixed.Multiply(state.Nerve, Fixed.Add(4, Fixed.Multiply(CGameTe.RandomHb(), 6))));
                checkFit = false;
            }
            // The aim flips when crossBonus, the sign of Ranking.x and the sign of Discipline
            // multiply to a positive value and the landing is at least BaseSpeed from the
            // opponent. A draw below |crossBonus| times OnePercent is also needed.
            if (Fixed.LessThan(FixedMath.Abs(opponentPos.y), 640) && this.Action != PhaseKind.Smash && this.Action != PhaseKind.Lob && this.Action != PhaseKind.Overhead)
            {
                int crossBonus = this.GetCoachingBonus(AbilityKind.CrossCourt);
                if (Fixed.GreaterThan(Fixed.Multiply(Fixed.Multiply(crossBonus, FixedMath.Sign(state.Ranking.x)), FixedMath.Sign(state.Discipline)), 0) && !Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(opponentPos.x, landingX)), BaseSpeed) && Fixed.LessThan(CGameTe.RandomHb(), Fixed.Multiply(Mathf.Abs(crossBonus), FixedFactory.OnePercent)))
                {
                    state.Discipline = Fixed.Multiply(state.Discipline, -1);
                }
            }
            // Doubles logic, keyed on the opposite side's flag as at the top; index 1 pairs with
            // partner 3.
            if (Court.FlagsPerPlayer[(this.CourtSlot ^ 1) & 1] && this.Action != PhaseKind.Smash && this.Action != 0 && this.Action != PhaseKind.Lob && this.Action != PhaseKind.Overhead)
            {
                PlayerController partner = Court.Players[state.Age ^ 2];
                Fixed partnerLanding;
                // Uses the same projection as landingX, with the partner's PosY in place of the
                // opponent's.
                Fixed partnerRatio = Fixed.Divide(Fixed.Subtract(partner.PosY, state.Ranking.y), Fixed.Subtract(Fixed.Multiply(-1829, FixedFactory.Percent(HalfRange)) * this.Physics, state.Ranking.y));
                partnerLanding = Fixed.Add(Fixed.Multiply(Fixed.Subtract(state.Discipline, state.Ranking.x), partnerRatio), state.Ranking.x);
                // If the partner would be within 140 of the landing while the player is short, the
                // aim is mirrored. landingX is then recomputed with the opponent's travelRatio, so
                // the next test sees the new landing.
                if (Fixed.LessThan(FixedMath.Abs(state.Pos.y), 640) && Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(partnerLanding, partner.PosX)), 140))
                {
                    state.Discipline = Fixed.Negate(state.Discipline);
                    landingX = Fixed.Add(Fixed.Multiply(Fixed.Subtract(state.Discipline, state.Ranking.x), travelRatio), state.Ranking.x);
                }
                if (Fixed.LessThan(FixedMath.Abs(opponentPos.y), 640) && FixedMath.SameSign(opponentPos.x, state.Pos.x) && FixedMath.OppositeSign(opponentPos.x, state.Discipline) && Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(landingX, opponentPos.x)), MaxSpeed))
                {
                    // Scales the opponent's x by |Pos.x| / 550, capped at 1, so opponent x 300
                    // with |Pos.x| 275 gives 150. A result still within MaxSpeed of the opponent
                    // moves MaxSpeed toward the centre, stopping at 0.
                    Fixed clampedX = Fixed.Multiply(opponentPos.x, FixedMath.Min(FixedFactory.One, Fixed.Divide(FixedMath.Abs(state.Pos.x), 550)));
                    if (Fixed.LessThan(FixedMath.Abs(Fixed.Subtract(clampedX, opponentPos.x)), MaxSpeed))
                    {
                        if (Fixed.LessThan(opponentPos.x, 0))
                        {
                            clampedX = FixedMath.Min(FixedFactory.Zero, Fixed.Add(opponentPos.x, MaxSpeed));
                        }
                        else
                        {
                            clampedX = FixedMath.Max(FixedFactory.Zero, Fixed.Subtract(opponentPos.x, MaxSpeed));
                        }
                    }
                    // Here the aim lies opposite the opponent, so with clampedX on the opponent's
                    // side or at 0, one comparison holds and the aim is set to clampedX.
                    if (Fixed.LessThan(state.Discipline, 0) && Fixed.LessThan(state.Discipline, clampedX) || Fixed.GreaterThan(state.Discipline, 0) && Fixed.GreaterThan(state.Discipline, clampedX))
                    {
                        state.Discipline = clampedX;
                    }
                }
            }
        }
        // Per-level limits: limitA and limitB bound coverage, marginLimit bounds side-line slack
        // in the solver step, and heightLimit bounds height in the fit test.
        Fixed limitA = this.InterpolateByLevel(OffsetTable[0]);
        Fixed limitB = this.InterpolateByLevel(OffsetTable[1]);
        Fixed marginLimit = this.InterpolateByLevel(OffsetTable[2]);
        Fixed heightLimit = this.InterpolateByLevel(OffsetTable[3]);
        // Injured or tired players lose side-line margin. A precisionRatio below armLimit is
        // rescaled from Percent(BlendMedium)..armLimit to 0..1 and lerps the penalty from
        // Percent(4) to marginDrop; at or above armLimit the full marginDrop applies.
        if (this.HasStatus(StatusFlags.Injured | StatusFlags.Tired))
        {
            Fixed precisionRatio = Fixed.Divide(state.Precision, this.DefenseStat);
            Fixed armLimit = FixedFactory.PercentOf(Fixed.Subtract(90, Fixed.Multiply(Fixed.Multiply(ArmAngle, this.Attributes[31]), FixedFactory.OnePercent)));
            Fixed marginDrop = Fixed.Subtract(FixedFactory.Percent(20), Fixed.Divide(Fixed.Subtract(FixedFactory.Percent(BlendMedium), FixedMath.Clamp(marginLimit, FixedFactory.Percent(-10), FixedFactory.Percent(BlendMedium))), 2));
            if (this.IsStyle(PlayStyle.Counterpuncher))
            {
                armLimit = Fixed.Multiply(armLimit, FixedFactory.Percent(80));
            }
            Fixed marginPenalty;
            if (Fixed.LessThan(precisionRatio, armLimit))
            {
                precisionRatio = Fixed.Divide(FixedMath.Max(FixedFactory.Zero, Fixed.Subtract(precisionRatio, FixedFactory.Percent(BlendMedium))), Fixed.Subtract(armLimit, FixedFactory.Percent(BlendMedium)));
                marginPenalty = FixedMath.Lerp(FixedFactory.Percent(4), marginDrop, precisionRatio);
            }
            else
            {
                marginPenalty = marginDrop;
            }
            // Half the penalty is refunded when marginLimit falls below Percent(-5). heightLimit
            // loses half the penalty but not below heightMin, which starts at 0 for
            // Counterpunchers.
            marginLimit = Fixed.Subtract(marginLimit, marginPenalty);
            if (Fixed.LessThan(marginLimit, FixedFactory.Percent(-5)))
            {
                marginLimit = Fixed.Add(marginLimit, Fixed.Divide(marginPenalty, 2));
            }
            Fixed heightMin = this.IsStyle(PlayStyle.Counterpuncher) ? FixedFactory.Percent(0) : FixedFactory.Percent(7);
            heightMin = Fixed.Subtract(heightMin, Fixed.Multiply(Fixed.Multiply(this.Modifiers[7], FixedFactory.OnePercent), FixedFactory.Percent(5)));
            if (Fixed.GreaterThan(heightLimit, heightMin))
            {
                heightLimit = FixedMath.Max(heightMin, Fixed.Subtract(heightLimit, Fixed.Divide(marginPenalty, 2)));
            }
        }
        // Taken from limitB before the serve scaling below, so it keeps the unscaled value.
        Fixed heightLimitAlt = Fixed.Add(limitB, FixedFactory.Percent(5));
        // Serves and shots without Potential tighten the limits. Boost at most 1 shifts limitA and
        // limitB right once and cuts Percent(ShortRange) from the margin. A larger Boost scales
        // both by Percent(HalfRange) / Max(1, Boost * HitRangeBackhand) and cuts the margin by
        // Percent(ShortRange) over that factor.
        if (state.Potential == 0 || Court.Ball2.IsServing())
        {
            if (Fixed.LessOrEqual(this.Boost, 1))
            {
                limitA = Fixed.ShiftRight(limitA, 1);
                limitB = Fixed.ShiftRight(limitB, 1);
                marginLimit = Fixed.Subtract(marginLimit, FixedFactory.Percent(ShortRange));
            }
            else
            {
                Fixed boostFactor = Fixed.Divide(FixedFactory.Percent(HalfRange), FixedMath.Max(FixedFactory.One, Fixed.Multiply(this.Boost, HitRangeBackhand)));
                limitA = Fixed.Multiply(limitA, boostFactor);
                limitB = Fixed.Multiply(limitB, boostFactor);
                marginLimit = Fixed.Subtract(marginLimit, Fixed.Divide(FixedFactory.Percent(ShortRange), boostFactor));
            }
        }
        // forcedPhase makes the next pass repeat a chosen phase once. lastPhase remembers a Normal
        // or Topspin attempt so it can be restored by the speed test.
        PhaseKind forcedPhase = PhaseKind.Unset;
        PhaseKind lastPhase = PhaseKind.Unset;
        int result;
        // Each pass tries this.Action on a copy of state. The loop ends only by accepting an
        // attempt or by restoring the remembered Normal or Topspin phase.
        while (true)
        {
            // Refreshing PlayerRight from state each pass keeps failed attempts out of state's
            // trajectory, although SetAction still writes to state.
            PlayerRight.CopyFrom(state);
            if (this.Action == PhaseKind.Defensive)
            {
                // Defensive attempts divide Precision by Agility times DefenseStat and force
                // Agility 1 and Discipline 0. Smash attempts multiply both Agility and Precision
                // by Percent(125).
                PlayerRight.Precision = Fixed.Divide(PlayerRight.Precision, Fixed.Multiply(state.Agility, this.DefenseStat));
                PlayerRight.Agility = Fixed.FromInt(1);
                PlayerRight.Discipline = Fixed.FromInt(0);
            }
            else if (this.Action == PhaseKind.Smash)
            {
                Fixed smashBoost = FixedFactory.Percent(125);
                PlayerRight.Agility = Fixed.Multiply(PlayerRight.Agility, smashBoost);
                PlayerRight.Precision = Fixed.Multiply(PlayerRight.Precision, smashBoost);
            }
            // Calculate must leave the action unchanged; the check reports any change, and the
            // saved phase is restored either way.
            PhaseKind savedAction = this.Action;
            result = this.Calculate(PlayerRight);
            CAssert.Check(this.Action == savedAction, "");
            this.Action = savedAction;
            // If the previous pass was Normal or Topspin and this attempt's target speed is below
            // Spin + 3, that phase is set again with tag 101. This pass's PlayerRight is then
            // copied into state and the loop ends.
            if (lastPhase == PhaseKind.Normal || lastPhase == PhaseKind.Topspin)
            {
                if (Fixed.LessThan(this.ComputeTargetSpeed(state, PlayerRight.Speed), Fixed.Add(state.Spin, 3)))
                {
                    this.SetAction(state, lastPhase, 101);
                    state.CopyFrom(PlayerRight);
                    break;
                }
            }
            lastPhase = this.Action;
            // |cos Luck| weights Width and 1 - |cos Luck| weights Length in the reach sum.
            Fixed cosLuck = FixedMath.Cos(PlayerRight.Luck);
            Fixed absCos = FixedMath.Abs(cosLuck);
            Fixed sinWeight = Fixed.Subtract(1, absCos);
            Fixed endurance = FixedMath.Abs(PlayerRight.Endurance);
            Fixed height = PlayerRight.Snapshot.Height;
            Fixed reachSum = Fixed.Add(Fixed.Add(endurance, Fixed.Multiply(PlayerRight.Snapshot.Width, absCos)), Fixed.Multiply(PlayerRight.Snapshot.Length, sinWeight));
            // Example: Endurance 1000 and reachSum 1400 give coverage 1 - 189/400, about 0.53.
            Fixed coverage = Fixed.Subtract(1, Fixed.Divide(Fixed.Subtract(1189, endurance), Fixed.Subtract(reachSum, endurance)));
            // Volley-side phases after no stroke or a serve lower height by Recovery/2 plus
            // Percent(5), at most Percent(20).
            if (BodySides[(int)this.Action] == PhaseKind.Volley)
            {
                if (state.Scout == 0 || state.Scout == AnimId.Serve)
                {
                    height = Fixed.Subtract(height, FixedMath.Min(FixedFactory.Percent(20), Fixed.Add(Fixed.Divide(state.Recovery, 2), FixedFactory.Percent(5))));
                }
            }
            // The Form term lowers height only when positive; Max with Zero drops negative values.
            height = Fixed.Subtract(height, FixedMath.Max(FixedFactory.Zero, Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(5), Fixed.Subtract(Fixed.Divide(state.Form, 90), FixedFactory.Half)), 2)));
            if (Fixed.LessThan(volleyChance, 0) && this.Action == PhaseKind.Normal)
            {
                height = Fixed.Add(height, Fixed.Multiply(volleyChance, FixedFactory.Percent(40)));
            }
            // Accepts when the fit check is off, or when the body-side table has no next phase. It
            // also accepts when Power is negative, Sharpness is under Epsilon, and both coverage
            // and height are under their limits; Defensive sides may use limitB and
            // heightLimitAlt.
            if (!checkFit || (Fixed.LessThan(PlayerRight.Power, 0) && Fixed.LessThan(PlayerRight.Sharpness, FixedFactory.Epsilon) && ((Fixed.LessThan(coverage, limitA) || Fixed.LessThan(coverage, limitB) && BodySides[(int)this.Action] == PhaseKind.Defensive) && (Fixed.LessThan(height, heightLimit) || Fixed.LessThan(height, heightLimitAlt) && BodySides[(int)this.Action] == PhaseKind.Defensive)) || BodySides[(int)this.Action] == PhaseKind.Unset))
            {
                // Outside preview and Defensive, the accepted aim is pulled back from the side
                // line before being copied.
                if (this.Action != PhaseKind.Defensive && !preview)
                {
                    Fixed sinLuck = FixedMath.Sin(PlayerRight.Luck);
                    Fixed lateral, sideLimit, slack, footwork;
                    Fixed alongOffset = Fixed.Multiply(PlayerRight.Snapshot.Length, cosLuck);
                    Fixed acrossOffset = Fixed.Multiply(sinLuck, PlayerRight.Snapshot.Width);
                    Fixed crossOffset = Fixed.Multiply(sinLuck, PlayerRight.Snapshot.Depth);
                    // maxOffset is reused as the widest |x| of the snapshot's corners around
                    // Discipline: four axis offsets plus four diagonals scaled by Permille(707).
                    maxOffset = FixedMath.Abs(Fixed.Subtract(PlayerRight.Discipline, alongOffset));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Add(PlayerRight.Discipline, alongOffset)));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(PlayerRight.Discipline, acrossOffset)));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(PlayerRight.Discipline, crossOffset)));
                    alongOffset = Fixed.Multiply(alongOffset, FixedFactory.Permille(707));
                    acrossOffset = Fixed.Multiply(acrossOffset, FixedFactory.Permille(707));
                    crossOffset = Fixed.Multiply(crossOffset, FixedFactory.Permille(707));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(Fixed.Subtract(PlayerRight.Discipline, alongOffset), acrossOffset)));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(Fixed.Subtract(PlayerRight.Discipline, alongOffset), crossOffset)));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(Fixed.Add(PlayerRight.Discipline, alongOffset), acrossOffset)));
                    maxOffset = FixedMath.Max(maxOffset, FixedMath.Abs(Fixed.Subtract(Fixed.Add(PlayerRight.Discipline, alongOffset), crossOffset)));
                    lateral = FixedMath.Abs(PlayerRight.Discipline);
                    sideLimit = CCourt.CourtCenterOffset;
                    sideLimit = Fixed.Add(sideLimit, Court.FlagsPerPlayer[this.CourtSlot & 1] ? CCourt.ActiveLineMark : CCourt.BaseStep);
                    // slack is the share of the span from lateral to maxOffset that lies past
                    // sideLimit; lateral 300, maxOffset 700 and sideLimit 600 give 100/400 = 0.25.
                    slack = Fixed.Divide(Fixed.Subtract(maxOffset, sideLimit), Fixed.Subtract(maxOffset, lateral));
                    footwork = this.GetLimbBase(SkillKind.Footwork, true);
                    // A positive Placement bonus lerps marginLimit toward Percent(ArmAngle) by
                    // bonus times OnePercent, only for Block or Drop without nearTarget.
                    if (placementBonus > 0)
                    {
                        if (this.Action == PhaseKind.Block || this.Action == PhaseKind.Drop)
                        {
                            if (!nearTarget)
                            {
                                marginLimit = FixedMath.Lerp(marginLimit, FixedFactory.Percent(ArmAngle), Fixed.Multiply(placementBonus, FixedFactory.OnePercent));
                            }
                        }
                    }
                    // High Recovery with a positive margin shrinks it by up to Percent(80). The
                    // cut grows with footwork and with Snapshot.Length past HalfRange, capped at
                    // 300.
                    if (Fixed.GreaterThan(marginLimit, 0) && Fixed.GreaterThan(state.Recovery, FixedMath.Lerp(FixedFactory.Percent(65), FixedFactory.Percent(35), footwork)))
                    {
                        marginLimit = Fixed.Multiply(marginLimit, Fixed.Subtract(1, FixedMath.Clamp(Fixed.Divide(Fixed.Multiply(Fixed.Add(footwork, 1), FixedMath.Min(Fixed.FromInt(300), Fixed.Subtract(PlayerRight.Snapshot.Length, HalfRange))), 300), FixedFactory.Zero, FixedFactory.Percent(80))));
                    }
                    // Past the margin, the aim moves toward 0 by (maxOffset - lateral) * (slack -
                    // marginLimit) without crossing it; 400 * (0.25 - 0.1) = 60. The move is
                    // blended by Technique plus weighted Precision capped at One, and
                    // ApplySolverStep then runs on PlayerRight.
                    if (Fixed.GreaterThan(slack, marginLimit))
                    {
                        lateral = Fixed.Multiply(Fixed.Subtract(maxOffset, lateral), Fixed.Subtract(slack, marginLimit));
                        Fixed target;
                        if (Fixed.GreaterOrEqual(PlayerRight.Discipline, 0))
                        {
                            target = FixedMath.Max(FixedFactory.Zero, Fixed.Subtract(PlayerRight.Discipline, lateral));
                        }
                        else
                        {
                            target = FixedMath.Min(FixedFactory.Zero, Fixed.Add(PlayerRight.Discipline, lateral));
                        }
                        PlayerRight.Discipline = FixedMath.Lerp(PlayerRight.Discipline, target, FixedMath.Min(FixedFactory.One, Fixed.Add(state.Technique, Fixed.Multiply(state.Precision, FixedFactory.Percent(HalfRange)))));
                        this.ApplySolverStep(PlayerRight);
                    }
                }
                state.CopyFrom(PlayerRight);
                break;
            }
            // A wide or low attempt clears lastPhase, so the speed-based restore is not offered on
            // the next pass.
            if (Fixed.GreaterThan(Fixed.Multiply(coverage, FixedFactory.Percent(80)), limitA) || Fixed.LessThan(height, heightLimit))
            {
                lastPhase = PhaseKind.Unset;
            }
            // Equipment records the action only when its numeric value is at most 5.
            if ((int)this.Action <= 5)
            {
                state.Equipment = this.Action;
            }
            state.Pressure = (state.Form = Fixed.FromInt(0));
            // The next phase comes from BodySidesAlt for a near opponent and from BodySides
            // otherwise; a pending forcedPhase replaces it once.
            PhaseKind nextPhase = opponentNear ? BodySidesAlt[(int)this.Action] : BodySides[(int)this.Action];
            if (forcedPhase != PhaseKind.Unset)
            {
                nextPhase = forcedPhase;
                forcedPhase = PhaseKind.Unset;
            }
            else if (opponentNear && Fixed.GreaterThan(FixedMath.Abs(state.Pos.y), 740)
                && this.Action == PhaseKind.Normal
                && Fixed.LessThan(CGameTe.RandomHb(), FixedMath.Lerp(FixedFactory.Percent(5), FixedFactory.PercentOf(Fixed.Add(40, Fixed.Multiply(anticipation, FrictionDamp))), FixedMath.Max(FixedFactory.Zero, Fixed.Divide(Fixed.Subtract(640, FixedMath.Abs(opponentPos.y)), 490)))))
            {
                // The Lob chance grows as |opponentPos.y| drops below 640. Setting forcedPhase to
                // Lob as well makes the following pass set Lob again.
                nextPhase = PhaseKind.Lob;
                forcedPhase = nextPhase;
            }
            // A Normal next phase becomes Topspin from a deep position unless the current attempt
            // was already Topspin.
            if (nextPhase == PhaseKind.Normal && this.Action != PhaseKind.Topspin && this.IsDeepPosition(state))
            {
                nextPhase = PhaseKind.Topspin;
            }
            this.SetAction(state, nextPhase, 100);
            // The deferred mirror flips the aim once, on the first pass where the special move is
            // active.
            if (pendingMirror)
            {
                if (this.IsSpecialMoveActive())
                {
                    state.Discipline = Fixed.Multiply(state.Discipline, -1);
                    pendingMirror = false;
                }
            }
        }
        // An accepted Block whose Coach index is below AnimOffset switches to the animation
        // AnimOffset further on when that one has speed. Outside preview, both players' animators
        // start it at the negated first Info; the aux one does so only when its kind matches the
        // actor's.
        if (this.Action == PhaseKind.Block && (int)state.Coach < AnimOffset && this.Animations[(int)state.Coach + AnimOffset].HasSpeed())
        {
            state.Coach = (AnimId)((int)state.Coach + AnimOffset);
            this.AnimState = state.Coach;
            if (!preview)
            {
                this.CurrentFacing = this.AnimState;
                if (this.AuxSettings.CurrentKind == this.Actor.CurrentKind)
                {
                    this.AuxSettings.CurrentKind = state.Coach;
                    this.AuxSettings.StartAnim(state.Coach, false, Fixed.Negate(this.Animations[(int)state.Coach].Infos[0]), AnimId.Default);
                }
                this.Actor.StartAnim(state.Coach, false, Fixed.Negate(this.Animations[(int)state.Coach].Infos[0]), AnimId.Default);
            }
        }
        // Comes from the last Calculate run, whose PlayerRight was copied into state on the way
        // out.
        return result;
    }
}
