internal partial class PlayerController : SkinMeshRig
{
    internal void Serve(PlayerState state)
    {
        Fixed animTime = this.Actor.Clock;
        global::BallPhysics ball = PlayerController.Court.Ball2;
        PlayerController receiver = PlayerController.Court.Players[PlayerController.Court.ActivePlayer];
        // The strike fires once the clock is within half a frame of the contact time Infos[0], and
        // only while ActionMode is below 4. Otherwise the else branch further down launches the
        // toss once the clock reaches Infos[2].
        if (this.Actor.CurrentKind == global::AnimId.Serve && Fixed.GreaterOrEqual(animTime, Fixed.Subtract(this.Animations[8].Infos[0], Fixed.ShiftRight(CGameTe.FrameTimeMs, 1))) && (int)PlayerController.Court.ActionMode < 4)
        {
            // Set when this serve runs inside the recorded-input pass. It makes the method call
            // ReplayInputFrame(true) and return at the end.
            bool replaying = false;
            Fixed spin;
            Fixed speed;
            // Despite its name, errorBonus is subtracted from spin in ComputeStrikeTiming's miss
            // test. A larger value therefore raises the chance of a missed serve.
            Fixed errorBonus = Fixed.FromInt(0);
            // The coaching bonus is scaled by one hundredth. The serve type cases below use its
            // sign: a positive bonus adds effort or blend weight, and a negative one pulls spin
            // toward One or lowers speed.
            Fixed serveBonus = Fixed.IntMultiply(this.GetCoachingBonus(AbilityKind.Serve), FixedFactory.Hundredth);
            // Forwarded as ComputeStrikeTiming's weight. A positive weight blends spin toward
            // safeSpin and then trades spin for speed.
            Fixed bonusWeight = FixedFactory.Zero;
            Fixed aimRandom;
            if (PlayerController.Court.IsOnline)
            {
                // In online play the ball state is set from the serve pose before the strike is
                // computed.
                PlayerController.Court.Ball2.State = this.GetPlayerPose(global::AnimId.Serve);
            }
            if (PlayerController.Court.LobCount != 0 && this.Profile.Soul == PlayerRole.Human)
            {
                // Only human servers take this path, and only while LobCount is nonzero. The input
                // frame is recorded, then replayed with false. The matching ReplayInputFrame(true)
                // runs at the very end.
                this.RecordInputFrame(true);
                this.ReplayInputFrame(false);
                replaying = true;
                if (this.ActionCost != 0)
                {
                    // The sign of Cooldown times Physics picks the adjustment. If positive,
                    // BaseAngleB grows by Delay frames of time. If negative, BaseAngleC steps by
                    // Delay frames but never falls below ComputeRecoil.
                    if (Fixed.GreaterThanInt(this.Cooldown * this.Physics, 0))
                    {
                        this.BaseAngleB = Fixed.Add(this.BaseAngleB, this.ToFrames(Fixed.MultiplyInt(CGameTe.FrameTimeMs, this.Delay)));
                    }
                    else if (Fixed.LessThanInt(this.Cooldown * this.Physics, 0))
                    {
                        Fixed attribute = Fixed.Multiply(this.Attributes[18], FixedFactory.Hundredth);
                        this.BaseAngleC = FixedMath.Max(Fixed.Add(this.BaseAngleC, this.ComputeStep(attribute, Fixed.MultiplyInt(CGameTe.FrameTimeMs, this.Delay))), this.ComputeRecoil(attribute));
                    }
                }
            }
            // The ceiling for BaseAngleC starts at 90. The serve type may lower it, the modifiers
            // at the later lerps scale it, and it finally caps BaseAngleC.
            Fixed limit = Fixed.FromInt(90);
            int serveType = this.ActionCost;
            // ActionCost picks the serve: 1 is Flat, 3 is Slice, and 2 or any other value,
            // including 0, is Kick.
            switch (serveType)
            {
                case 1:
                    this.CurrentAttack = PhaseKind.Flat;
                    // A negative spin is read by ComputeStrikeTiming as a blend from safeSpin
                    // toward One. For example, -50 percent lands halfway between them.
                    spin = FixedFactory.Percent(-50);
                    if (this.Profile.Soul == PlayerRole.Computer)
                    {
                        // For a computer server the coaching bonus moves this spin between -80 and
                        // -20 percent.
                        spin = FixedMath.LerpSigned(spin, FixedFactory.Percent(-80), FixedFactory.Percent(-20), serveBonus);
                        if (Fixed.GreaterThanInt(serveBonus, 0))
                        {
                            this.ApplyShotEffectValue(EffectKind.Effort, Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), serveBonus));
                        }
                    }
                    // When BounceFrame is nonzero, Flat serves pay extra Cost and effort, and
                    // errorBonus rises to 4 percent.
                    if (PlayerController.Court.BounceFrame != 0)
                    {
                        this.Cost = Fixed.Add(this.Cost, FixedFactory.Percent(PlayerController.HalfRange));
                        this.ApplyShotEffectValue(EffectKind.Effort, FixedFactory.Percent(PlayerController.HalfRange));
                        errorBonus = FixedFactory.Percent(4);
                    }
                    this.BaseAngleC = Fixed.Multiply(this.BaseAngleC, FixedFactory.Percent(75));
                    // Example: with Attributes[6] at 40, 40 × 0.05 = 2, and 5 + 2 = 7, so limit
                    // drops from 90 to 83.
                    limit = Fixed.Subtract(limit, Fixed.IntAdd(5, Fixed.Multiply(this.Attributes[6], Fixed.MultiplyInt(FixedFactory.Hundredth, 5))));
                    break;
                case 2:
                default:
                    this.CurrentAttack = PhaseKind.Kick;
                    if (this.Profile.Soul == PlayerRole.Computer)
                    {
                        // Example: with Attributes[7] at 60, 0.05 × 60 / 100 = 0.03, so spin is
                        // 0.93 + 0.03 = 0.96. Human servers instead get a spin of exactly 1.
                        spin = Fixed.Add(FixedFactory.Percent(93), Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(5), this.Attributes[7]), FixedFactory.Hundredth));
                        if (Fixed.LessThanInt(serveBonus, 0))
                        {
                            // A negative bonus pulls spin further toward One, using the bonus
                            // scaled by another hundredth.
                            spin = FixedMath.Lerp(spin, FixedFactory.One, Fixed.Multiply(Fixed.Negate(serveBonus), FixedFactory.Hundredth));
                        }
                        else
                        {
                            bonusWeight = serveBonus;
                            errorBonus = Fixed.Multiply(FixedFactory.Percent(PlayerController.ShortRange), serveBonus);
                            this.ApplyShotEffectValue(EffectKind.Effort, serveBonus);
                        }
                    }
                    else
                    {
                        spin = Fixed.FromInt(1);
                    }
                    Fixed strength = Fixed.Multiply(this.Attributes[18], FixedFactory.Hundredth);
                    // The multiplier starts at 1.40 and shrinks as Attributes[18] grows.
                    Fixed extra = Fixed.Subtract(FixedFactory.Percent(140), Fixed.Multiply(strength, FixedFactory.Percent(PlayerController.HalfRange)));
                    if (Fixed.IsNonZero(this.BaseAngleB))
                    {
                        // A nonzero BaseAngleB halves the distance to 1. For example, an extra of
                        // 1.2 becomes (1.2 + 1) / 2 = 1.1.
                        extra = Fixed.ShiftRight(Fixed.AddInt(extra, 1), 1);
                    }
                    this.BaseAngleC = Fixed.Multiply(this.BaseAngleC, extra);
                    break;
                case 3:
                    this.CurrentAttack = PhaseKind.Slice;
                    spin = Fixed.FromInt(0);
                    if (PlayerController.Court.BounceFrame != 0)
                    {
                        // When BounceFrame is nonzero, Slice serves raise Cost by one and apply
                        // the plain effort effect. Otherwise a computer server with a positive
                        // bonus gets the bonus as effort.
                        this.Cost = Fixed.Increment(this.Cost);
                        this.ApplyShotEffect(EffectKind.Effort);
                        errorBonus = FixedFactory.Percent(PlayerController.ShortRange);
                    }
                    else if (this.Profile.Soul == PlayerRole.Computer && Fixed.GreaterThanInt(serveBonus, 0))
                    {
                        this.ApplyShotEffectValue(EffectKind.Effort, serveBonus);
                    }
                    this.BaseAngleC = Fixed.Multiply(this.BaseAngleC, FixedFactory.Percent(60));
                    limit = Fixed.Subtract(limit, Fixed.IntAdd(PlayerController.BlendMedium, Fixed.Multiply(this.Attributes[6], Fixed.MultiplyInt(FixedFactory.Hundredth, PlayerController.ShortRange))));
                    bonusWeight = serveBonus;
                    break;
            }
            // The court is marked Struck before the event is queued. This stops both this branch
            // and the toss branch from running again for this serve, since both require a lower
            // ActionMode.
            PlayerController.Court.ActionMode = global::ActionKind.Struck;
            // The event id is 6 when BounceFrame is nonzero and 5 otherwise.
            PlayerController.Court.QueueEvent(this, PlayerController.Court.BounceFrame != 0 ? 6 : 5, this.CurrentAttack, -1, 1, 0, 0, false);
            this.Aim = Fixed.AddInt(CGameTe.MatchTimer, 75);
            // Returns whether the serve missed. It also outputs the raw speed, the precision
            // (written straight into state), and aimRandom, which later blends the endurance
            // spread.
            bool missed = this.ComputeStrikeTiming(spin, out speed, out state.Precision, out aimRandom, errorBonus, bonusWeight);
            // An ActionCost of 0 cuts the speed to 85 percent and clears BaseAngleA.
            if (this.ActionCost == 0)
            {
                speed = Fixed.Multiply(speed, FixedFactory.Percent(85));
                this.BaseAngleA = Fixed.FromInt(0);
            }
            if (this.Profile.Soul == PlayerRole.Computer && this.ActionCost == 2 && Fixed.LessThanInt(serveBonus, 0))
            {
                // Only for a computer Kick serve with a negative bonus. For example, a bonus of
                // -0.5 gives speed × (1 - 0.1) = 90 percent.
                speed = Fixed.Multiply(speed, Fixed.Add(FixedFactory.One, Fixed.Multiply(serveBonus, FixedFactory.Percent(20))));
            }
            // The shot starts at the ball's current x, at CourtMode for y, and at the serve pose
            // height for z.
            ball.ShotStart.x = ball.PositionX;
            ball.ShotStart.y = ball.CourtMode;
            ball.Depth = this.GetPlayerPose(global::AnimId.Serve).z;
            ball.ShotStart.z = ball.Depth;
            // The sound index is 9, 10 or 11: speeds up to 120 give 9, and each FrictionDamp above
            // 120 adds one, capped at 2.
            global::HitResult hitSound = (global::HitResult)(9 + UnityEngine.Mathf.Clamp((Fixed.ToInt(speed) - 120) / PlayerController.FrictionDamp, 0, 2));
            if (PlayerController.Court.RequestSpawn(this.CourtSlot, true, hitSound, (int)(ball.PositionX.ToFloat() / 16f), true, 0, -1, 1f) != global::HitResult.None)
            {
                if (this.CommandName != null)
                {
                    // The message is queued only if a spawn happened, CommandName is set, and
                    // either the serve type is nonzero or GruntFrequency is 3.
                    if (this.ActionCost >= 1 || this.Bank.GruntFrequency == 3)
                    {
                        PlayerController.Court.QueueMessage(this.CommandName, (int)(this.PosX.ToFloat() / 16f), this.CourtSlot);
                    }
                }
            }
            state.Discipline = this.BaseAngleA;
            // Endurance starts at -640 signed by Physics. Successful serves then move it forward.
            state.Endurance = Fixed.FromInt(-640 * this.Physics);
            if (!missed)
            {
                if (this.ActionCost == 0)
                {
                    state.Endurance = Fixed.AddInt(state.Endurance, 125 * this.Physics);
                }
                else
                {
                    // The added term is BlendMedium plus the larger of ShortRange / Precision and
                    // 200 - speed (floored at 0). For example, at speed 180 the second term is 20,
                    // unless ShortRange / Precision exceeds it.
                    state.Endurance = Fixed.Add(state.Endurance, Fixed.IntAdd(PlayerController.BlendMedium, FixedMath.Max(Fixed.IntDivide(PlayerController.ShortRange, state.Precision), FixedMath.Max(FixedFactory.Zero, Fixed.IntSubtract(200, speed)))) * this.Physics);
                    // Example: at speed 150, ratio = (150 - 90) / 120 = 0.5. Then low = 90 - 0.5 ×
                    // BlendMedium and high = 165 - 20 = 145. The lerp by aimRandom sets how far
                    // the random offset can reach.
                    Fixed ratio = FixedMath.Saturate(Fixed.DivideInt(Fixed.SubtractInt(speed, 90), 120));
                    Fixed low = Fixed.IntSubtract(90, Fixed.MultiplyInt(ratio, PlayerController.BlendMedium));
                    Fixed high = Fixed.IntSubtract(165, Fixed.MultiplyInt(ratio, 40));
                    state.Endurance = Fixed.Add(state.Endurance, Fixed.Multiply(CGameTe.RandomHb(), FixedMath.Lerp(high, low, aimRandom)) * this.Physics);
                }
            }
            // Discipline keeps half of BaseAngleA, plus half the side-signed BaseStep.
            state.Discipline = Fixed.ShiftRight(state.Discipline, 1);
            state.Discipline = Fixed.Add(state.Discipline, Fixed.ShiftRight(CCourt.BaseStep * ball.HeightLimitB * this.Physics, 1));
            // With no BaseAngleB, BaseAngleC is raised to at least 20. Otherwise BaseAngleB
            // shrinks to 90 percent when BaseAngleC is also set, or to 66 percent alone.
            if (!Fixed.IsNonZero(this.BaseAngleB))
            {
                this.BaseAngleC = FixedMath.Max(this.BaseAngleC, Fixed.FromInt(20));
            }
            else if (Fixed.IsNonZero(this.BaseAngleC))
            {
                this.BaseAngleB = Fixed.Multiply(this.BaseAngleB, FixedFactory.Percent(90));
            }
            else
            {
                this.BaseAngleB = Fixed.Multiply(this.BaseAngleB, FixedFactory.Percent(66));
            }
            if (Fixed.IsNonZero(this.BaseAngleB))
            {
                // With a nonzero BaseAngleB the limit is scaled between HalfRange and 70 percent
                // by Modifiers[6]. Otherwise it is scaled between 75 percent and One by
                // Modifiers[5].
                limit = Fixed.Multiply(limit, FixedMath.Lerp(FixedFactory.Percent(PlayerController.HalfRange), FixedFactory.Percent(70), Fixed.Multiply(this.Modifiers[6], FixedFactory.Hundredth)));
            }
            else
            {
                limit = Fixed.Multiply(limit, FixedMath.Lerp(FixedFactory.Percent(75), FixedFactory.One, Fixed.Multiply(this.Modifiers[5], FixedFactory.Hundredth)));
            }
            this.BaseAngleC = FixedMath.Min(this.BaseAngleC, limit);
            // Example: with BaseAngleC at 50 and limit at 80, lengthFactor = 30 × 0.07 / 60 =
            // 0.035.
            Fixed lengthFactor = Fixed.Divide(Fixed.Multiply(FixedMath.Max(FixedFactory.Zero, Fixed.SubtractInt(this.BaseAngleC, 20)), FixedFactory.Percent(7)), Fixed.SubtractInt(limit, 20));
            // The height ratio uses BaseAngleC capped at 45, which is 90 shifted right once.
            Fixed heightRatio = Fixed.Divide(Fixed.Multiply(FixedMath.Min(this.BaseAngleC, Fixed.ShiftRight(FixedFactory.FromWhole(90), 1)), FixedFactory.Percent(3)), limit);
            Fixed depthFactor = Fixed.DivideInt(Fixed.Multiply(FixedMath.Min(this.BaseAngleB, FixedFactory.FromWhole(PlayerController.HalfRange)), FixedFactory.Percent(PlayerController.ShortRange)), PlayerController.HalfRange);
            // Speed loses 70 percent of lengthFactor and of depthFactor, plus BlendMedium ×
            // heightRatio × depthFactor. This way steeper or deeper angles slow the ball.
            speed = Fixed.Multiply(speed, Fixed.Subtract(Fixed.Subtract(Fixed.IntSubtract(1, Fixed.Multiply(lengthFactor, FixedFactory.Percent(70))), Fixed.Multiply(depthFactor, FixedFactory.Percent(70))), Fixed.Multiply(Fixed.IntMultiply(PlayerController.BlendMedium, heightRatio), depthFactor)));
            // Example: at speed 200, the divisor is max(1, 2) = 2, so cap is HalfRange / 2. At
            // speed 100 or below, the divisor stays 1.
            Fixed cap = Fixed.Divide(FixedFactory.FromWhole(PlayerController.HalfRange), FixedMath.Max(FixedFactory.One, Fixed.DivideInt(speed, 100)));
            cap = Fixed.Multiply(cap, FixedMath.Lerp(FixedFactory.Percent(70), FixedFactory.Percent(85), Fixed.Multiply(this.Modifiers[Fixed.IsNonZero(this.BaseAngleC) ? 6 : 4], FixedFactory.Hundredth)));
            this.BaseAngleB = FixedMath.Min(this.BaseAngleB, cap);
            // BaseAngleC may fall below limit by up to a third of BaseAngleB. The clamp weight
            // grows from 0 at speed 120 to 1 at 120 + FrictionDamp.
            this.BaseAngleC = FixedMath.Min(this.BaseAngleC, Fixed.Subtract(limit, Fixed.DivideInt(Fixed.Multiply(FixedMath.Clamp(Fixed.DivideInt(Fixed.SubtractInt(speed, 120), PlayerController.FrictionDamp), FixedFactory.Zero, FixedFactory.One), this.BaseAngleB), 3)));
            // Precision falls as BaseAngleB nears its cap: toward 90 percent for Kick and toward
            // 75 percent for other serves.
            state.Precision = Fixed.Multiply(state.Precision, FixedMath.Lerp(FixedFactory.One, this.ActionCost == 2 ? FixedFactory.Percent(90) : FixedFactory.Percent(75), Fixed.Divide(this.BaseAngleB, cap)));
            // A 4 percent random chance of a net touch. Human Kick serves never get one.
            bool netTouch = (this.ActionCost != 2 || this.Profile.Soul != PlayerRole.Human) && Fixed.LessThan(CGameTe.RandomHb(), FixedFactory.Percent(4));
            // Half of the misses without a net touch take this path. The shot is simulated with
            // precision 2, and the vertical speed is then reduced in proportion to the absolute y
            // speed.
            if (missed && !netTouch && CGameTe.RandomInt(2) == 0)
            {
                state.Precision = Fixed.FromInt(2);
                this.Simulate(state, speed, this.BaseAngleC, this.BaseAngleB, DataMode.Normal);
                ball.ShotSpeed.z = Fixed.Subtract(ball.ShotSpeed.z, Fixed.DivideInt(Fixed.Multiply(Fixed.Add(FixedFactory.Percent(2600), CGameTe.RandomStep(Fixed.FromInt(PlayerController.BlendMedium), Fixed.FromInt(6))), FixedMath.Abs(ball.ShotSpeed.y)), 4000));
                PlayerController.ResultStage = 0f;
            }
            else
            {
                // The conditional form makes Discipline grow only for a human, non-missed, non-net
                // serve with BaseAngleB set and BaseAngleC zero.
                if ((Fixed.IsNonZero(this.BaseAngleC) || !Fixed.IsNonZero(this.BaseAngleB) || missed || netTouch ? false : this.Profile.Soul == PlayerRole.Human))
                {
                    state.Discipline = Fixed.Add(state.Discipline, Fixed.ShiftLeft(Fixed.Multiply(this.BaseAngleB, this.Modifiers[PlayerController.FrictionDamp]) * this.Physics, 1));
                }
                else if (Fixed.IsNonZero(this.BaseAngleC) && Fixed.IsNonZero(this.BaseAngleB) && this.ActionCost == 2)
                {
                    state.Endurance = Fixed.AddInt(state.Endurance, PlayerController.HalfRange * this.Physics);
                }
                // Tiredness applies when Charge is under Threshold. Example: at half the
                // Threshold, excess is 0.5. Precision is then divided by 1 + 0.5 × BlendMedium
                // percent, and Slice or Flat speed shrinks the same way.
                if (this.Profile.Tiredness && Fixed.LessThan(this.Charge, PlayerController.Threshold))
                {
                    Fixed excess = Fixed.IntSubtract(1, Fixed.Divide(this.Charge, PlayerController.Threshold));
                    state.Precision = Fixed.Divide(state.Precision, Fixed.IntAdd(1, Fixed.Multiply(FixedFactory.Percent(PlayerController.BlendMedium), excess)));
                    if (this.ActionCost == 3)
                    {
                        speed = Fixed.Divide(speed, Fixed.IntAdd(1, Fixed.Multiply(FixedFactory.Percent(PlayerController.BlendMedium), excess)));
                    }
                    else if (this.ActionCost == 1)
                    {
                        speed = Fixed.Divide(speed, Fixed.IntAdd(1, Fixed.Multiply(FixedFactory.Percent(5), excess)));
                    }
                }
                // When a net touch happens with BaseAngleC above BlendMedium, a preview simulation
                // is run first. Its vertical speed is then kept for blending.
                bool blend = netTouch && Fixed.GreaterThanInt(this.BaseAngleC, PlayerController.BlendMedium);
                Fixed previousHeight = FixedFactory.Zero;
                if (blend)
                {
                    this.Simulate(state, speed, this.BaseAngleC, this.BaseAngleB, DataMode.Preview);
                    previousHeight = ball.ShotSpeed.z;
                }
                // The Alternate mode is used only for net touches.
                this.Simulate(state, speed, this.BaseAngleC, this.BaseAngleB, netTouch ? DataMode.Alternate : DataMode.Normal);
                if (netTouch)
                {
                    FixedVector landing = default(FixedVector);
                    FixedVector trial = ball.ShotSpeed;
                    Fixed low = Fixed.SubtractInt(ball.ShotSpeed.z, 75);
                    Fixed high = Fixed.AddInt(ball.ShotSpeed.z, 175);
                    int step;
                    // A bisection of up to 8 steps over vertical speed in [z - 75, z + 175]. A
                    // landing at or above 0 lowers high. A landing at or below minus CourtBaseLine
                    // raises low. A landing between those values ends the search.
                    for (step = 0; step < 8; step++)
                    {
                        trial.z = Fixed.ShiftRight(Fixed.Add(low, high), 1);
                        ball.SimulateSteps(0, ref landing, ref ball.ShotStart, ref trial, ref ball.ShotTarget, true, true);
                        if (Fixed.GreaterOrEqualInt(landing.z, 0))
                        {
                            high = trial.z;
                        }
                        else
                        {
                            if (!Fixed.LessOrEqual(landing.z, Fixed.Negate(Fixed.AddInt(CCourt.CourtBaseLine, 0))))
                            {
                                break;
                            }
                            low = trial.z;
                        }
                    }
                    // If all 8 steps pass without a hit, the check fails and the simulated speed
                    // is left unchanged.
                    CAssert.Check(step < 8, "");
                    if (step < 8)
                    {
                        // With blending, the result moves between the found speed and the preview
                        // speed by a random step sized by BaseAngleC / 90.
                        ball.ShotSpeed.z = (blend ? FixedMath.Lerp(trial.z, previousHeight, CGameTe.RandomStep(FixedFactory.One, Fixed.DivideInt(this.BaseAngleC, 90))) : trial.z);
                        PlayerController.ResultStage = 4f;
                        PlayerController.LastStepY = step;
                    }
                }
                else if (missed)
                {
                    // A miss without a net touch lifts the vertical speed by 40 plus a random
                    // step.
                    ball.ShotSpeed.z = Fixed.Add(ball.ShotSpeed.z, Fixed.IntAdd(40, CGameTe.RandomStep(Fixed.FromInt(40), Fixed.FromInt(PlayerController.BlendMedium))));
                    PlayerController.ResultStage = 1f;
                }
                else
                {
                    PlayerController.ResultStage = 3f;
                    FixedVector result = default(FixedVector);
                    FixedVector probe = ball.ShotSpeed;
                    Fixed minZ = Fixed.SubtractInt(ball.ShotSpeed.z, 125);
                    Fixed maxZ = Fixed.AddInt(ball.ShotSpeed.z, 100);
                    int pass;
                    // Up to 6 passes, and the first pass tests the simulated speed unchanged. A
                    // landing below 0 raises minZ. A landing deeper than 640 + CourtCenterOffset
                    // along the server's side lowers maxZ. Anything else stops the search.
                    for (pass = 0; pass < 6; pass++)
                    {
                        if (pass != 0)
                        {
                            probe.z = Fixed.ShiftRight(Fixed.Add(minZ, maxZ), 1);
                        }
                        ball.SimulateSteps(0, ref result, ref ball.ShotStart, ref probe, ref ball.ShotTarget, false, true);
                        if (Fixed.LessThanInt(result.z, 0))
                        {
                            minZ = probe.z;
                        }
                        else
                        {
                            if (!Fixed.GreaterThan(Fixed.Negate(result.y) * this.Physics, Fixed.IntAdd(640, CCourt.CourtCenterOffset)))
                            {
                                break;
                            }
                            maxZ = probe.z;
                        }
                    }
                    CAssert.Check(pass < 6, "");
                    // The last probe is used whether or not the search stopped early.
                    ball.ShotSpeed.z = probe.z;
                }
            }
            PlayerController.Court.UpdateScoreboard(this);
            CGameTe.StrikeCountEntry.Add(1d);
            // The aim angles of both server and receiver are cleared, so the next rally starts
            // without leftover aim.
            Fixed zero = Fixed.FromInt(0);
            this.BaseAngleC = zero;
            this.BaseAngleB = zero;
            this.BaseAngleA = zero;
            receiver.BaseAngleC = zero;
            receiver.BaseAngleB = zero;
            receiver.ResetToInitial();
            ball.HeightLimitA.Set(-this.Physics);
            receiver.ResetState();
            ball.ResetTrajectory(true);
            if (receiver.Profile.Soul == PlayerRole.Computer)
            {
                receiver.ComputeStageOffset(AnimEvent.Return);
            }
            this.Mode = AnimState2.Serving;
            // The cursor shows the square-rooted shot speed with its sign put back. For example, a
            // y speed of -1225 gives sqrt 35 / 35 = 1, which is then negated to -1.
            this.CursorPose.y = Fixed.DivideInt(FixedMath.Sqrt(FixedMath.Abs(ball.ShotSpeed.y)), 35);
            this.CursorPose.x = Fixed.DivideInt(FixedMath.Sqrt(FixedMath.Abs(ball.ShotSpeed.x)), 55);
            if (Fixed.LessThanInt(ball.ShotSpeed.y, 0))
            {
                this.CursorPose.y = Fixed.MultiplyInt(this.CursorPose.y, -1);
            }
            if (Fixed.LessThanInt(ball.ShotSpeed.x, 0))
            {
                this.CursorPose.x = Fixed.MultiplyInt(this.CursorPose.x, -1);
            }
            // The slot is chosen by HeightLimitB + 1 + BounceFrame, and it stores the server's
            // side-signed x rounded to an int.
            this.Counters[+ball.HeightLimitB + 1 + PlayerController.Court.BounceFrame] = (this.PosX * this.Physics).RoundToInt();
            PlayerController.Court.UpdateLandingSpot(false);
            if (receiver.Profile.Soul != PlayerRole.Human)
            {
                if (PlayerController.Court.FlagsPerPlayer[receiver.CourtSlot & 1])
                {
                    // XOR with 2 flips bit 1 of the index, pairing 0 with 2 and 1 with 3.
                    int partnerIndex = state.Age ^ 2;
                    if (PlayerController.Court.Players[partnerIndex].Profile.Soul == PlayerRole.Human && PlayerController.Court.Players[partnerIndex].Profile.Level >= 2)
                    {
                        ball.StartRoll(true);
                    }
                }
                else if (this.Profile.Soul == PlayerRole.Human && this.Profile.Level >= 2)
                {
                    ball.StartRoll(true);
                }
            }
            else if (receiver.Profile.Level >= 2)
            {
                // A human receiver at level 2 or above starts the roll unless play is paused,
                // although Fast overrides the pause.
                if (!PlayerController.Court.IsPaused || this.Fast)
                {
                    ball.StartRoll(true);
                }
            }
            ball.SpinPhase++;
            if (replaying)
            {
                this.ReplayInputFrame(true);
                return;
            }
        }
        else if (Fixed.GreaterOrEqual(animTime, this.Animations[8].Infos[2]) && (int)PlayerController.Court.ActionMode < 3)
        {
            // The toss branch runs once, when the clock reaches Infos[2] while ActionMode is below
            // 3. Setting Tossed blocks any repeat.
            PlayerController.Court.ElapsedSeconds += 10f;
            PlayerController.Court.ActionMode = global::ActionKind.Tossed;
            CGameTe.ReplaySystem.Reset();
            // The ball starts at the marker offset, mirrored by Physics around the player.
            // Smoothing is off in online play.
            ball.Launch(Fixed.Add(this.MarkerPose.x * this.Physics, this.PosX), Fixed.Add(this.MarkerPose.y * this.Physics, this.PosY), this.MarkerPose.z, !PlayerController.Court.IsOnline);
            if (this.AnimContext != null)
            {
                // With an AnimContext, the ball's speed is solved so that it reaches the serve
                // pose in the time left before contact.
                this.PlaceStrikeBody(this.GetPlayerPose(global::AnimId.Serve), Fixed.Subtract(this.Animations[8].Infos[0], animTime));
            }
            else
            {
                // Without an AnimContext, the speed is fixed: vertical speed scales with
                // sqrt(Scale2), and x speed scales with the side-signed modifier times Scale2
                // squared.
                ball.ShotSpeed.z = Fixed.IntMultiply(455, FixedMath.Sqrt(this.Scale2));
                ball.ShotSpeed.x = Fixed.Multiply(Fixed.IntMultiply(100 * this.Physics, this.Modifiers[PlayerController.FrictionDamp]), FixedMath.Square(this.Scale2));
                ball.ShotSpeed.y = Fixed.FromInt(0);
            }
            ball.ResetTrajectory(true);
            Fixed zero = Fixed.FromInt(0);
            receiver.BaseAngleC = zero;
            receiver.BaseAngleB = zero;
            receiver.BaseAngleA = zero;
        }
    }

    internal void UpdateMovement2()
    {
        Fixed animTime = this.Actor.Clock;
        global::BallPhysics ball = PlayerController.Court.Ball2;
        // Once the toss has started (ActionMode above 1), each frame builds shot parameters from
        // ActiveBody and runs Serve. A computer server at mode 4 or above is also reset and moved
        // first.
        if ((int)PlayerController.Court.ActionMode > 1)
        {
            if (this.ActionCost != 0)
            {
                this.UpdateInput(false);
            }
            else if ((int)PlayerController.Court.ActionMode >= 4)
            {
                this.ResetState();
                this.BaseAngleA = Fixed.FromInt(0);
                this.UpdateMovement(MoveFlags.None, false, 0);
            }
            PlayerState server = PlayerController.ActiveBody;
            this.BuildShotParams(server, ActionIds.StrokeAction);
            this.Serve(server);
            return;
        }
        // The bounce count limit is 12 online and 20 offline.
        Fixed bounceLimit = Fixed.FromInt(PlayerController.Court.IsOnline ? 12 : 20);
        this.Actor.QueuedKind = global::AnimId.BallBounce;
        ball.ShotSpeed.y = Fixed.FromInt(0);
        if ((int)PlayerController.Court.ActionMode != 0)
        {
            if (Fixed.GreaterThan(PlayerController.Court.CourtZone12, bounceLimit))
            {
                // Once enough bounces have passed, the toss starts only at a clean point of the
                // bounce clip. That point is either its final frame or at or before Infos[0].
                if (Fixed.GreaterThan(Fixed.Add(animTime, CGameTe.FrameTimeMs), this.Animations[51].ClipFrames) || Fixed.LessOrEqual(animTime, this.Animations[51].Infos[0]))
                {
                    PlayerController.Court.ActionMode = global::ActionKind.Toss;
                    this.Actor.QueuedKind = global::AnimId.Toss;
                    this.Actor.StartAnim(global::AnimId.Serve, false, default(Fixed), global::AnimId.Idle);
                    this.BaseAngleC = Fixed.FromInt(0);
                    this.BaseAngleB = this.BaseAngleC;
                }
            }
            // A serve type other than 0 can end bouncing early once CourtZone12 passes a share of
            // Infos[0]. This is done by pushing the count just above the limit. Online play also
            // needs at least one bounce.
            if (this.ActionCost != 0 && Fixed.GreaterOrEqual(PlayerController.Court.CourtZone12, Fixed.DivideInt(Fixed.Multiply(this.Animations[51].Infos[0], FixedFactory.Percent(PlayerController.HalfRange)), 60)))
            {
                if (!PlayerController.Court.IsOnline || Fixed.GreaterOrEqualInt(PlayerController.Court.CourtZone12, 1))
                {
                    PlayerController.Court.CourtZone12 = Fixed.AddInt(bounceLimit, 1);
                    Fixed zero = Fixed.FromInt(0);
                    this.BaseAngleC = zero;
                    this.BaseAngleB = zero;
                    this.BaseAngleA = zero;
                }
            }
        }
        // The check holds for one frame only, when the clock crosses Infos[2]. Below the limit, 2
        // out of 3 such frames restart the bounce clip.
        if (Fixed.LessThan(PlayerController.Court.CourtZone12, bounceLimit) && Fixed.GreaterOrEqual(animTime, this.Animations[51].Infos[2]) && Fixed.LessThan(animTime, Fixed.Add(this.Animations[51].Infos[2], CGameTe.FrameTimeMs)) && CGameTe.RandomInt(3) != 0)
        {
            this.Actor.StartAnim(global::AnimId.BallBounce, false, Fixed.Negate(this.Animations[51].Infos[1]), global::AnimId.Idle);
        }
        if (this.ActionCost == 0 && Fixed.IsNonZero(this.CarryPower))
        {
            Fixed range = Fixed.FromInt(360);
            // Example: a CarryPower of 10 moves PosX by 30. The side sign then clamps it to [-360,
            // -40] or [40, 360].
            this.PosX = Fixed.Add(this.PosX, Fixed.IntMultiply(3, this.CarryPower));
            if (this.Physics * ball.HeightLimitB > 0)
            {
                this.PosX = FixedMath.Clamp(this.PosX, Fixed.Negate(range), Fixed.FromInt(-40));
            }
            else
            {
                this.PosX = FixedMath.Clamp(this.PosX, Fixed.FromInt(40), range);
            }
            this.PrepareMove(true);
            // The active player's lateral position is recomputed with keepClose set, so small
            // moves leave its anchor alone.
            PlayerController.Court.Players[PlayerController.Court.ActivePlayer].ComputeOutputX(this, true);
        }
    }

    internal void PrepareMove(bool forced = false)
    {
        global::BallPhysics ball = PlayerController.Court.Ball2;
        ball.Shadow = null;
        // Nothing is done from mode 3 on, or without a primary action. The shadow link is always
        // cleared first.
        if ((int)PlayerController.Court.ActionMode >= 3 || this.PrimaryAction == null)
        {
            return;
        }
        // Without forced, and while the bounce clip is between one frame before Infos[3] and
        // Infos[2], the ball is driven by the bounce.
        if (!forced && this.Actor.CurrentKind == global::AnimId.BallBounce && Fixed.GreaterThan(this.Actor.Clock, Fixed.Subtract(this.Animations[51].Infos[3], CGameTe.FrameTimeMs)) && Fixed.LessThan(this.Actor.Clock, this.Animations[51].Infos[2]))
        {
            if (Fixed.GreaterThan(this.Actor.Clock, Fixed.Subtract(this.Animations[51].Infos[3], CGameTe.FrameTimeMs)) && Fixed.LessOrEqual(this.Actor.Clock, this.Animations[51].Infos[3]))
            {
                // On the frame that reaches Infos[3], the ball is dropped from the hand anchor.
                // Its horizontal speeds are zeroed, and its vertical speed is solved from the
                // flight time Infos[2] - Infos[3] and the drag.
                ball.Launch(Fixed.Add(Fixed.Multiply(this.AnchorPose.x, this.Lag) * this.Physics, this.PosX), Fixed.Add(this.AnchorPose.y * this.Physics, this.PosY), Fixed.Subtract(this.AnchorPose.z, Fixed.DivideInt(CCourt.CourtBaseLine, 2)), false);
                ball.ShotSpeed.x = (ball.ShotSpeed.y = Fixed.FromInt(0));
                Fixed flight = Fixed.Subtract(this.Animations[51].Infos[2], this.Animations[51].Infos[3]);
                Fixed drag = Fixed.Multiply(Fixed.IntMultiply(1, ball.MinSpeed), CCourt.CourtDepthFactor);
                drag = Fixed.Divide(drag, Fixed.AddInt(Fixed.Multiply(flight, FixedFactory.Percent(PlayerController.BaseSpeed)), 1));
                flight = Fixed.Divide(flight, Fixed.IntAdd(1, Fixed.IntDivide(1, ball.RollingDrag)));
                ball.ShotSpeed.z = Fixed.Divide(Fixed.Subtract(Fixed.Multiply(Fixed.MultiplyInt(FixedFactory.Percent(PlayerController.HalfRange), 978), FixedMath.Square(flight)), this.AnchorPose.z), Fixed.Subtract(flight, Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), drag), FixedMath.Square(flight))));
                // The vertical speed is then rescaled between 165 percent and BaseSpeed, according
                // to how far RollingDrag sits above 65 percent, over ShortRange.
                ball.ShotSpeed.z = Fixed.Multiply(ball.ShotSpeed.z, FixedMath.Lerp(FixedFactory.Percent(165), FixedFactory.Percent(PlayerController.BaseSpeed), Fixed.Divide(Fixed.Subtract(ball.RollingDrag, FixedFactory.Percent(65)), FixedFactory.Percent(PlayerController.ShortRange))));
                ball.PlanShot(Fixed.FromInt(0), Fixed.FromInt(0), true, global::Effect2.Bounce);
                ball.ResetTrajectory(true);
                ball.AdvanceFrame();
                return;
            }
            // While the ball is moving, or still below half the anchor height, a falling or low
            // ball just advances one frame.
            if (Fixed.IsNonZero(ball.StepClock) || Fixed.LessThan(ball.Depth, Fixed.Multiply(this.AnchorPose.z, FixedFactory.Percent(PlayerController.HalfRange))))
            {
                if (Fixed.LessThanInt(ball.PrevState.z, 0) || Fixed.LessThan(ball.Depth, this.AnchorPose.z))
                {
                    ball.AdvanceFrame();
                    return;
                }
            }
        }
        if (PlayerController.Court.IsCameraSmoothed)
        {
            ball.Shadow = this;
            // Smoothing requires an unpaused, unforced update with CallKind above 1.
            ball.UseSmoothing = (!PlayerController.Court.IsPaused && !forced && PlayerController.Court.CallKind > 1);
        }
        ball.StepClock = Fixed.FromInt(0);
        ball.StepOffsetCounter = 0;
    }

    internal SkinMeshRig.BoneEntry SelectDefaultAction()
    {
        // When HasNoHand is false the secondary action is used. When it is true, the primary
        // action is used instead.
        if (!this.HasNoHand())
        {
            return this.SecondaryAction;
        }
        return this.PrimaryAction;
    }

    internal SkinMeshRig.BoneEntry SelectSwapAction()
    {
        // This is the reverse of SelectDefaultAction, so the two always return opposite entries.
        if (!this.HasNoHand())
        {
            return this.PrimaryAction;
        }
        return this.SecondaryAction;
    }

    internal SkinMeshRig.BoneEntry SelectThrowAction()
    {
        if (!this.HasNoHand())
        {
            return this.AnimContext;
        }
        return this.ThrowAltAction;
    }

    internal SkinMeshRig.BoneEntry SelectCrouchAction()
    {
        if (!this.HasNoHand())
        {
            return this.CrouchAction;
        }
        return this.CrouchAltAction;
    }

    internal void ApplyAnchorPose()
    {
        global::BallPhysics ball = PlayerController.Court.Ball2;
        FixedVector pose;
        // The ball is placed at the hand offset of the swapped action, in court coordinates.
        this.ToCourtPointGl(this.SelectSwapAction(), this.HandOffset, out pose);
        ball.Launch(pose.x, pose.y, pose.z, ball.UseSmoothing);
    }

    internal bool ComputeReach(Fixed spin, out Fixed speed, out Fixed precision)
    {
        Fixed aim;
        // Uses zero errorBonus and zero weight, and drops the aim output.
        return this.ComputeStrikeTiming(spin, out speed, out precision, out aim, Fixed.FromInt(0), Fixed.FromInt(0));
    }

    internal bool ComputeStrikeTiming(Fixed spin, out Fixed speed, out Fixed precision, out Fixed aim, Fixed errorBonus, Fixed weight)
    {
        // All three base skills come from GetLimbBase. Spin and power set the speed, and accuracy
        // seeds precision.
        Fixed spinSkill = this.GetLimbBase(SkillKind.ServeSpin, true);
        Fixed powerSkill = this.GetLimbBase(SkillKind.ServeSpeed, true);
        precision = this.GetLimbBase(SkillKind.ServeAccuracy, true);
        Fixed baseSpeed = Fixed.IntAdd(95, Fixed.IntMultiply(106, powerSkill));
        Fixed safeSpin;
        Fixed exponent = FixedFactory.Permille(631);
        if (Fixed.GreaterOrEqual(spinSkill, powerSkill))
        {
            // When spin skill is at least power skill, safeSpin climbs toward 1 as the gap grows,
            // and the exponent rises by 0.55 per unit of gap. Otherwise safeSpin decays from 70
            // percent.
            safeSpin = Fixed.IntSubtract(1, Fixed.Multiply(FixedFactory.Percent(PlayerController.FrictionDamp), FixedMath.Pow(FixedFactory.Percent(90), Fixed.Multiply(Fixed.Subtract(spinSkill, powerSkill), FixedFactory.Percent(1750)))));
            exponent = Fixed.Add(exponent, Fixed.Multiply(Fixed.Subtract(spinSkill, powerSkill), FixedFactory.Percent(55)));
        }
        else
        {
            safeSpin = Fixed.Multiply(FixedFactory.Percent(70), FixedMath.Pow(FixedFactory.Permille(875), Fixed.MultiplyInt(Fixed.Subtract(powerSkill, spinSkill), PlayerController.ShortRange)));
        }
        // Negative spin means a blend from safeSpin toward One. For non-negative spin, a positive
        // weight either replaces a zero spin with safeSpin, or blends toward safeSpin and then
        // zeroes the weight. With no positive weight, spin is raised to at least safeSpin.
        if (Fixed.LessThanInt(spin, 0))
        {
            spin = FixedMath.Lerp(safeSpin, FixedFactory.One, Fixed.Negate(spin));
        }
        else
        {
            if (Fixed.GreaterThanInt(weight, 0))
            {
                if (Fixed.EqualsInt(spin, 0))
                {
                    spin = safeSpin;
                }
                else
                {
                    spin = FixedMath.Lerp(spin, safeSpin, weight);
                    weight = Fixed.FromInt(0);
                }
            }
            else
            {
                spin = FixedMath.Max(safeSpin, spin);
            }
            if (Fixed.LessThanInt(weight, 0))
            {
                spin = FixedMath.Lerp(spin, FixedFactory.One, Fixed.Negate(weight));
            }
        }
        Fixed reduction = Fixed.Add(FixedFactory.Permille(975), Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), FixedMath.Pow(Fixed.IntSubtract(1, safeSpin), exponent)));
        // Top speed is the base speed divided by a reduction that grows with 1 - safeSpin.
        Fixed topSpeed = Fixed.Divide(baseSpeed, reduction);
        Fixed risk = Fixed.IntSubtract(1, spin);
        // Lower spin means higher risk, and higher risk adds speed through risk raised to the
        // exponent.
        speed = Fixed.Multiply(topSpeed, Fixed.IntAdd(1, Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), FixedMath.Pow(risk, exponent))));
        if (Fixed.GreaterThanInt(weight, 0))
        {
            // A weight that is still positive (only when spin was zero) trades spin for speed.
            // Risk is then recomputed.
            speed = Fixed.Multiply(speed, Fixed.IntAdd(1, Fixed.Multiply(weight, FixedFactory.Percent(PlayerController.BlendMedium))));
            spin = Fixed.Multiply(spin, Fixed.IntSubtract(1, Fixed.Multiply(weight, FixedFactory.Percent(40))));
            risk = Fixed.IntSubtract(1, spin);
        }
        spinSkill = Fixed.Subtract(spinSkill, powerSkill);
        Fixed spread = CGameTe.RandomStepClamped(Fixed.FromInt(1), FixedFactory.Percent(PlayerController.FrictionDamp));
        // The skew is a log ratio built from the clamped gap between spin and power skill. With no
        // gap, it is 1, so the spread keeps its random value.
        Fixed skew = Fixed.Divide(FixedMath.Log(Fixed.Add(Fixed.Multiply(FixedMath.Clamp(spinSkill, FixedFactory.Percent(-99), FixedFactory.Percent(99)), FixedFactory.Percent(PlayerController.HalfRange)), FixedFactory.Percent(PlayerController.HalfRange))), FixedMath.Log(FixedFactory.Percent(PlayerController.HalfRange)));
        spread = Fixed.IntMultiply(2, Fixed.Subtract(FixedMath.Pow(Fixed.ShiftRight(Fixed.AddInt(spread, 1), 1), skew), FixedFactory.Percent(PlayerController.HalfRange)));
        powerSkill = Fixed.DivideInt(Fixed.SubtractInt(speed, 95), 106);
        // Example: when accuracy equals the implied power skill, 2^(0 - 1) = 0.5. Halving gives
        // 0.25 and sqrt gives 0.5, times 75 percent is 0.375, and this is then scaled by (1 +
        // DefenseStat) / 2.
        precision = FixedMath.Pow(Fixed.FromInt(2), Fixed.SubtractInt(Fixed.Divide(Fixed.Subtract(precision, powerSkill), FixedFactory.Percent(20)), 1));
        precision = FixedMath.Sqrt(Fixed.ShiftRight(precision, 1));
        precision = Fixed.Multiply(precision, FixedFactory.Percent(75));
        precision = Fixed.Multiply(precision, Fixed.ShiftRight(Fixed.IntAdd(1, this.DefenseStat), 1));
        Fixed noise = Fixed.Add(FixedFactory.Percent(4), Fixed.Multiply(FixedFactory.Percent(6), FixedMath.Min(FixedFactory.One, Fixed.Multiply(risk, FixedFactory.Percent(333)))));
        // aim maps spread from [-1, 1] onto [0, 1] before negative spreads are damped.
        aim = Fixed.DivideInt(Fixed.AddInt(spread, 1), 2);
        if (Fixed.LessThanInt(spread, 0))
        {
            spread = Fixed.Multiply(spread, FixedFactory.Percent(PlayerController.FrictionDamp));
        }
        speed = Fixed.Multiply(speed, Fixed.IntAdd(1, Fixed.Multiply(Fixed.Multiply(spread, noise), FixedFactory.Percent(135))));
        if (Fixed.IsNonZero(this.Bonus))
        {
            // A nonzero Bonus rescales speed above 95 by SpeedBonus, then adds 90 back.
            speed = Fixed.AddInt(Fixed.Multiply(Fixed.SubtractInt(speed, 95), PlayerController.SpeedBonus), 90);
        }
        if (this.Profile.Soul == PlayerRole.Computer && Fixed.IsNonZero(PlayerController.ExtraBonus))
        {
            speed = Fixed.Multiply(speed, Fixed.IntAdd(1, PlayerController.ExtraBonus));
        }
        // The serve misses when a RandomHb draw exceeds spin minus errorBonus. Higher spin lowers
        // the miss chance.
        return Fixed.GreaterThan(CGameTe.RandomHb(), Fixed.Subtract(spin, errorBonus));
    }

    internal Fixed ComputeOutputY(PlayerController server)
    {
        // The base depth comes from Offsets, indexed by BounceFrame. Human receivers keep it,
        // signed by Physics.
        this.Anchor.y = Fixed.FromInt(this.Offsets[PlayerController.Court.BounceFrame]);
        if (this.Profile.Soul == PlayerRole.Computer)
        {
            Fixed reflexes = this.GetLimbBase(SkillKind.Reflexes, false);
            Fixed anticipation = this.GetLimbBase(SkillKind.Anticipation, false);
            Fixed returnSkill = this.GetLimbOffset(SkillKind.ReturnSkill, false);
            Fixed serveSpeed = server.GetLimbOffset(SkillKind.ServeSpeed, false);
            // Three skills are summed and shifted right by 2, so the sum is divided by 4, not by
            // 3.
            Fixed average = Fixed.ShiftRight(Fixed.Add(Fixed.Add(reflexes, anticipation), returnSkill), 2);
            if (PlayerController.Court.BounceFrame != 0 && Fixed.GreaterThanInt(serveSpeed, 0))
            {
                serveSpeed = Fixed.Multiply(serveSpeed, FixedFactory.Percent(70));
            }
            Fixed gap = Fixed.Subtract(serveSpeed, average);
            // A receiver stronger than the serve moves only half as far.
            if (Fixed.LessThanInt(gap, 0))
            {
                gap = Fixed.ShiftRight(gap, 1);
            }
            int minimum = 1164;
            if (PlayerController.Court.BounceFrame != 0)
            {
                // Example: when BounceFrame is nonzero and CourtZone03 is 0.2, the minimum becomes
                // 1164 + 100 = 1264.
                minimum += Fixed.ToInt(Fixed.MultiplyInt(Fixed.IntSubtract(1, PlayerController.Court.CourtZone03), 125));
            }
            this.Anchor.y = Fixed.FromInt(UnityEngine.Mathf.Clamp(Fixed.ToInt(Fixed.Add(Fixed.Subtract(Fixed.Add(this.Anchor.y, Fixed.IntMultiply(450, gap)), Fixed.MultiplyInt(PlayerController.Court.CourtZone03, PlayerController.HalfRange)), FixedFactory.Half)), minimum, 1800));
            // The coaching bonus then blends the depth within a range that shrinks when
            // BounceFrame is nonzero.
            this.Anchor.y = FixedMath.LerpSigned(this.Anchor.y, FixedFactory.FromWhole(1039 - PlayerController.Court.BounceFrame * 100), FixedFactory.FromWhole(1800 - PlayerController.Court.BounceFrame * PlayerController.BaseSpeed), Fixed.IntMultiply(this.GetCoachingBonus(AbilityKind.ReturnPosition), FixedFactory.Hundredth));
        }
        this.Anchor.y = this.Anchor.y * this.Physics;
        return this.Anchor.y;
    }

    internal Fixed ComputeOutputX(PlayerController server, bool keepClose = false)
    {
        global::BallPhysics ball = PlayerController.Court.Ball2;
        // The first estimate mirrors 66 percent of the server's x and offsets it by the service
        // side and the sweet spot.
        this.Anchor.x = Fixed.Add(Fixed.AddInt(Fixed.Multiply(Fixed.Negate(server.PosX), FixedFactory.Percent(66)), (280 - PlayerController.Court.BounceFrame * PlayerController.BlendRate) * server.Physics * ball.HeightLimitB), this.ForwardSweetSpot * this.Physics);
        FixedVector near = new FixedVector(Fixed.Negate(server.PosX), Fixed.IntSubtract(-565 * server.Physics, server.PosY), Fixed.FromInt(0));
        FixedVector far = new FixedVector(Fixed.Negate(server.PosX), near.y, Fixed.FromInt(0));
        // Two unit vectors from the server toward the receiver's baseline are widened on one side
        // by BaseStep and BlendMedium. Their sum gives the bisecting direction.
        if (server.Physics * ball.HeightLimitB > 0)
        {
            far.x = Fixed.Add(far.x, CCourt.BaseStep);
        }
        else
        {
            near.x = Fixed.Subtract(near.x, CCourt.BaseStep);
        }
        if (Fixed.GreaterThanInt(server.Physics * server.Modifiers[PlayerController.FrictionDamp], 0))
        {
            far.x = Fixed.AddInt(far.x, PlayerController.BlendMedium);
        }
        else
        {
            near.x = Fixed.SubtractInt(near.x, PlayerController.BlendMedium);
        }
        near.Normalize();
        far.Normalize();
        FixedVector direction = FixedVector.Add(near, far);
        // The estimate is projected along that direction to the receiver's depth, then scaled to
        // 99 percent.
        Fixed target = Fixed.Add(Fixed.Add(Fixed.Divide(Fixed.Multiply(Fixed.Subtract(this.Anchor.y, server.PosY), direction.x), direction.y), server.PosX), this.ForwardSweetSpot * this.Physics);
        target = Fixed.Multiply(target, FixedFactory.Percent(99));
        // With keepClose, the anchor moves only when the new target is more than 4 away.
        if ((!keepClose || Fixed.GreaterThanInt(FixedMath.Abs(Fixed.Subtract(this.Anchor.x, target)), 4)))
        {
            this.Anchor.x = target;
        }
        return this.Anchor.x;
    }

    internal void PlaceStrikeBody(FixedVector pose, Fixed delay)
    {
        global::BallPhysics ball = PlayerController.Court.Ball2;
        pose = FixedVector.Subtract(pose, ball.ShotStart);
        // The delay is rounded to whole frames plus one. For example, 0.1 at 60 fps gives floor(1
        // + 6) = 7 frames.
        delay = Fixed.IntMultiply(FixedMath.FloorToInt(Fixed.IntAdd(1, Fixed.MultiplyInt(delay, CGameTe.TargetFps))), CGameTe.FrameTimeMs);
        Fixed drag = Fixed.Multiply(Fixed.IntMultiply(1, ball.MinSpeed), CCourt.CourtDepthFactor);
        drag = Fixed.Divide(drag, Fixed.AddInt(Fixed.MultiplyInt(delay, 5), 1));
        // Each horizontal speed solves distance = v × t - k × drag × t² for v. Vertical speed uses
        // its own drag and an added term that grows with t².
        ball.ShotSpeed.x = Fixed.Divide(pose.x, Fixed.Subtract(delay, Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), drag), FixedMath.Square(delay))));
        ball.ShotSpeed.y = Fixed.Divide(pose.y, Fixed.Subtract(delay, Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), drag), FixedMath.Square(delay))));
        drag = Fixed.Multiply(Fixed.IntMultiply(1, ball.MinSpeed), CCourt.CourtDepthFactor);
        drag = Fixed.Divide(drag, Fixed.AddInt(Fixed.Multiply(delay, FixedFactory.Percent(125)), 1));
        ball.ShotSpeed.z = Fixed.Divide(Fixed.Add(Fixed.Multiply(Fixed.MultiplyInt(FixedFactory.Percent(PlayerController.HalfRange), 978), FixedMath.Square(delay)), pose.z), Fixed.Subtract(delay, Fixed.Multiply(Fixed.Multiply(FixedFactory.Percent(PlayerController.HalfRange), drag), FixedMath.Square(delay))));
    }

    internal void RecordStrike(HitSource source, ref FixedVector bounce, SessionRecord.Outcome outcome, bool update = false)
    {
        if (PlayerController.Court.IsChallengeOpen)
        {
            return;
        }
        // Updates are only allowed once ActionMode reaches 5. An earlier call trips the check
        // unless the demo is playing.
        if (update && (int)PlayerController.Court.ActionMode < 5)
        {
            CAssert.Check(GameSettings.m_DemoMode == DemoMode.Playing, "Updating a strike result that still didn't happen ?");
            return;
        }
        // Serves and other strikes keep separate ring buffers of 350 records. An update rewrites
        // the most recent record instead of adding one.
        int side = (source == HitSource.Serve ? 0 : 1);
        int index = this.StrikeCounts[side];
        if (update)
        {
            index--;
        }
        SessionRecord record = this.Strikes[side][index % 350];
        if (!update)
        {
            record.Bounce.x = this.Physics * bounce.x;
            record.Bounce.y = this.Physics * bounce.y;
            // The stored bounce depth is never below CourtBaseLine.
            record.Bounce.z = FixedMath.Max(CCourt.CourtBaseLine, bounce.z);
            this.StrikeCounts[side]++;
            record.Log.Set(+PlayerController.Court.Ball2.HeightLimitB);
            if (outcome == SessionRecord.Outcome.Secondary)
            {
                // A Secondary outcome replaces y with -5 times its sign.
                record.Bounce.y = Fixed.MultiplyInt(FixedMath.Sign(record.Bounce.y), -5);
            }
        }
        record.Result = outcome;
    }

    internal static global::AnimId NormalizeMode(global::AnimId mode)
    {
        // Values outside 0 to 49 pass through unchanged. Values inside that range are reduced
        // modulo AnimOffset.
        if ((int)mode < 0 || (int)mode >= 50)
        {
            return mode;
        }
        return (global::AnimId)((int)mode % PlayerController.AnimOffset);
    }

    internal void RecordSample()
    {
        SideKind side;
        // Only a left or right facing records a sample. Any other value returns without recording.
        switch (GetBoneRig(this.CurrentFacing))
        {
            case Limb.Left:
                side = SideKind.Disabled;
                break;
            case Limb.Right:
                side = SideKind.Enabled;
                break;
            default:
                return;
        }
        Fixed offset = FixedMath.Abs(PlayerController.Court.Ball2.CourtMode);
        // For example, an |offset| of 900 gives Backward, 850 gives Forward, and 800 gives None.
        Direction lane = (Fixed.GreaterThanInt(offset, 889) ? Direction.Backward : (Fixed.GreaterThanInt(offset, 839) ? Direction.Forward : Direction.None));
        float time = PlayerController.Court.CourtZone01.ToFloat();
        // Each pass adds the time to the total slot and to one type slot, then steps the lane down
        // one enum value. This stops after None, so a sample also counts toward every lower lane
        // down to None.
        for (int i = 0; i < 3; i++)
        {
            BlendSlot[] slots = this.BlendSlots[(int)side][(int)lane];
            slots[2].Add(time);
            if (this.CurrentAttack == PhaseKind.Slice || this.CurrentAttack == PhaseKind.Topspin)
            {
                slots[1].Add(time);
            }
            else
            {
                slots[0].Add(time);
            }
            if (lane == Direction.None)
            {
                break;
            }
            lane--;
        }
    }

    internal void LogStrikeStats()
    {
        // Only human players' stats are printed.
        if (this.Profile.Soul == PlayerRole.Computer)
        {
            return;
        }
        UnityEngine.Debug.LogFormat("=== Strike Stats for {0} ===", this.Bank.Name);
        // The nested loops print each side, then each lane, then each quality slot, with deeper
        // indentation at each level.
        for (int i = 0; i < this.BlendSlots.Length; i++)
        {
            UnityEngine.Debug.LogFormat("\t==> {0}", (SideKind)i);
            for (int j = 0; j < this.BlendSlots[i].Length; j++)
            {
                UnityEngine.Debug.LogFormat("\t\t==> {0}", (Direction)j);
                for (int k = 0; k < this.BlendSlots[i][j].Length; k++)
                {
                    UnityEngine.Debug.LogFormat("\t\t\t==> {0}", (Quality)k);
                    this.BlendSlots[i][j][k].Print("\t\t\t\t");
                }
            }
        }
    }
}
