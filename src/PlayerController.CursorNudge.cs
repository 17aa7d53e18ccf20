internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// Returns true only when all entry checks pass, the clock-or-bounce test passes, and one of
    /// the two boundary branches sets esc. On that path it writes CursorPose, ControlFlags,
    /// Momentum and Cost and applies the dpi effect. On every false return those four fields are
    /// left unwritten.
    /// </summary>
    internal bool TryMove()
    {
        BallPhysics ball = Court.Ball2;

        // ballZ is AnimTimer for the fdq role and BackRange for any other role. It is the time
        // argument for every GetPosition and GetStep call below, and the value NoCooldown blocks
        // the nudge entirely.
        int ballZ = (Profile.Soul == PlayerRole.fdq) ? AnimTimer : BackRange;

        // esc must be clear on entry, and a successful nudge sets it. A repeated call therefore
        // returns false until esc has been cleared again.
        if (ball.HeightLimitA * Physics > 0 &&
            ballZ != NoCooldown &&
            Fixed.ded(FixedMath.dbi(Anchor.y), 740) &&
            Fixed.ded(Anchor.d, 200) &&
            Fixed.ded(FixedMath.dbi(Fixed.ddj(ball.CourtMode, PosY)), 400) &&
            (ControlFlags & ShotFlags.esc) == 0 &&
            ball.BounceCount == 0 &&
            Fixed.ded(FixedMath.dbi(PosY), 700))
        {
            // Either the StepClock comparison or HasBounced opens the nudge, even though
            // BounceCount must already be zero to get here.
            if (Fixed.ddv(ball.StepClock, Fixed.ddi(FixedFactory.dey(20), Fixed.ddo(FixedFactory.dey(ArmAngle), Fixed.del(1, Fixed.ddo(Attributes[AnchorIndex], FixedFactory.hio))))) ||
                ball.HasBounced)
            {
                // depth is built from Attributes[21] and the attribute at AnchorIndex. It feeds
                // leadFactor twice, together with GetStyleBase, nearDist and BaseBias.
                Fixed depth      = Fixed.ddo(Fixed.ddi(Attributes[21], Attributes[AnchorIndex]), FixedFactory.dfa(5));
                Fixed nearDist   = FixedMath.Min(FixedFactory.dey(FrictionDamp), Fixed.dei(Fixed.ddj(FixedFactory.dey(HalfRange), Court.CounterBalance), 5));
                Fixed leadFactor = Fixed.ddi(Fixed.ddo(
                                    Fixed.ddi(Fixed.ddo(GetStyleBase(),
                                        Fixed.ddi(FixedFactory.dey(80), Fixed.ddo(FixedFactory.dey(20), depth))),
                                    depth),
                                Fixed.del(1, nearDist)), BaseBias);

                // Compute left/right boundaries (r1/r2)
                Fixed r1, r2;
                Fixed playerX = Anchor.x;

                // fdq players take their bounds from the current animation pose, while other roles
                // use the fixed ForwardBound and BackwardBound.
                if (Profile.Soul == PlayerRole.fdq)
                {
                    leadFactor = Fixed.ddj(leadFactor, Fixed.ddn(Fixed.ddl(Fixed.deu(Profile.Level, LevelFactor), 1), 2));

                    // Actor.CurrentKind is used only when its int value is below HalfRange;
                    // otherwise AnimState supplies the pose.
                    AnimId curr = ((int)Actor.CurrentKind < HalfRange) ? Actor.CurrentKind : AnimState;
                    if (curr != AnimId.bhx)
                    {
                        Fixed winMidX = Fixed.ddl(FixedMath.dbi(Fixed.ddj(GetFrontPose(curr).x, GetBackPose(curr).x)), 1);
                        // The def test on front pose x times Physics decides which side gets
                        // winMidX and which gets 80. The bhx pose uses 60 for both sides.
                        if (Fixed.def(GetFrontPose(curr).x * Physics, 0))
                        {
                            r1 = Fixed.dda(80);
                            r2 = winMidX;
                        }
                        else
                        {
                            r1 = winMidX;
                            r2 = Fixed.dda(80);
                        }
                    }
                    else
                    {
                        r1 = r2 = Fixed.dda(60);
                    }

                    // playerX is shifted using the ball's previous state only when the PrevState.y
                    // test against ShortRange passes.
                    if (Fixed.ddw(FixedMath.dbi(ball.PrevState.y), FixedFactory.dey(ShortRange)))
                        playerX = Fixed.ddi(playerX, Fixed.ddp(Fixed.ddo(ball.PrevState.x, Fixed.ddj(PosY, Anchor.y)), ball.PrevState.y));
                }
                else
                {
                    r1 = ForwardBound;
                    r2 = BackwardBound;
                }

                // With Tiredness set and the ddc test on LockOffset passing, leadFactor is scaled
                // once more by a term built from LockOffset.
                if (Profile.Tiredness && Fixed.ddc(LockOffset))
                {
                    Fixed frc = Fixed.ddo(LockOffset, FixedFactory.dey(20));
                    Fixed deduct = FixedMath.Max(FixedFactory.dey(HalfRange), Fixed.del(1, frc));
                    leadFactor = Fixed.ddo(leadFactor, deduct);
                }

                // Modifiers[33] goes through dbj with -15 and FrictionDamp, and the result scales
                // leadFactor in the next statement.
                Fixed clamped = Fixed.ddi(
                    Fixed.dek(FixedMath.dbj(Fixed.ddl(Modifiers[33], 170),
                                  Fixed.dda(-15), Fixed.dda(FrictionDamp)), FrictionDamp),
                    FixedFactory.dey(HalfRange));

                leadFactor = Fixed.ddo(leadFactor, Fixed.del(1, Fixed.ddo(clamped, FixedFactory.dfa(14))));

                FixedVector projL;
                GetPosition(out projL, Fixed.deh(ballZ, CGameTe.FrameTimeMs), true);

                // adjusted keeps the pre-nudge cursor so it can be restored if the re-projection
                // still crosses a bound.
                FixedVector adjusted = CursorPose;

                // The r1 case writes ddf(leadFactor) and the r2 case writes leadFactor itself;
                // both set esb and esc and add AnimOffset to Momentum. The CursorPose test for r1
                // sits inside its branch, so when the position tests pass but that test fails, the
                // r2 branch is not tried.
                if (Fixed.ddw(Fixed.ddj(projL.x, r1), playerX) &&
                    Fixed.ddw(Fixed.ddj(PosX,    r1), playerX))
                {
                    if (Fixed.ddw(CursorPose.x, Fixed.ddf(leadFactor)))
                    {
                        CursorPose.x = Fixed.ddf(leadFactor);
                        ControlFlags |= (ShotFlags.esb | ShotFlags.esc);
                        Momentum      = Fixed.ddi(Momentum, FixedFactory.dfa(AnimOffset));
                    }
                }
                else if (Fixed.ddx(Fixed.ddi(projL.x, r2), playerX) &&
                         Fixed.ddx(Fixed.ddi(PosX,    r2), playerX) &&
                         Fixed.ddx(CursorPose.x, leadFactor))
                {
                    CursorPose.x = leadFactor;
                    ControlFlags |= (ShotFlags.esb | ShotFlags.esc);
                    Momentum      = Fixed.ddi(Momentum, FixedFactory.dfa(AnimOffset));
                }

                // Because esc was clear on entry, esc being set here means a branch above fired
                // during this call.
                if ((ControlFlags & ShotFlags.esc) != 0)
                {
                    // The position is re-projected with the new cursor. If it still crosses r1 or
                    // r2, the cursor is rebuilt from the ball's step instead.
                    GetPosition(out projL, Fixed.deh(ballZ, CGameTe.FrameTimeMs), true);
                    if (Fixed.ddw(Fixed.ddj(projL.x, r1), playerX) ||
                        Fixed.ddx(Fixed.ddi(projL.x, r2), playerX))
                    {
                        CursorPose = adjusted;
                        // recalc is the ball position from GetStep, using ballZ with 66 as its
                        // time input.
                        FixedVector recalc = ball.GetStep(Fixed.deh(ballZ, FixedFactory.dey(66)).dcm(), true, false).Pos;

                        // The side of PosX relative to recalc.x picks whether r1 or r2 offsets
                        // recalc.x. The player position is then taken off, and d is zeroed before
                        // crj and crd with leadFactor.
                        if (Fixed.ddw(PosX, recalc.x))
                        {
                            ref Fixed ra = ref recalc.x;
                            ra = Fixed.ddi(ra, r1);
                        }
                        else
                        {
                            ref Fixed rb = ref recalc.x;
                            rb = Fixed.ddj(rb, r2);
                        }

                        ref Fixed rc = ref recalc.x;
                        rc = Fixed.ddj(rc, PosX);
                        ref Fixed rd = ref recalc.y;
                        rd = Fixed.ddj(rd, PosY);
                        recalc.d = Fixed.dda(0);
                        recalc.crj();

                        CursorPose = FixedVector.crd(recalc, leadFactor);
                        GetPosition(out projL, Fixed.deh(ballZ, CGameTe.FrameTimeMs), true);
                    }

                    // This runs only on the success path, so the dpi effect and the Cost change
                    // happen once per successful nudge.
                    ApplyShotEffectValue(EffectKind.dpi, FixedFactory.dey(HalfRange));
                    Cost = Fixed.ddj(Cost, FixedFactory.dey(HalfRange));
                    return true;
                }
            }
        }
        return false;
    }

    internal void SetAction(PlayerState arg0, PhaseKind arg1, int arg2 = -1)
    {
        // An out-of-range phase fails the assert and is then replaced by be, so both table lookups
        // stay within their first ShortRange entries.
        CAssert.Check((int)arg1 < ShortRange, "");
        if ((int)arg1 < 0 || (int)arg1 >= ShortRange)
        {
            arg1 = PhaseKind.be;
        }
        Action = arg1;
        ActionCost = ActionRecoveryTable[(int)arg1];
        Cooldown = Fixed.dda(-CostTable[(int)arg1] * Physics);
        // The default arg2 of -1, or any negative value, leaves ActionIndex unchanged.
        if (arg2 >= 0)
        {
            ActionIndex = arg2;
        }
        // Only the doo and dot phases write into arg0: Form is capped through Min at 90, and
        // Pressure at HalfRange.
        if (Action == PhaseKind.doo)
        {
            Fixed hb2 = Fixed.ddo(Attributes[18], FixedFactory.hio);
            arg0.Form = FixedMath.Min(Fixed.ddi(ComputeRecoil(hb2), ComputeStep(hb2, Fixed.ddo(arg0.Recovery, FixedFactory.dey(95)))), Fixed.dda(90));
        }
        else if (Action == PhaseKind.dot)
        {
            arg0.Pressure = FixedMath.Min(Fixed.dem(20, ToFrames(arg0.Recovery)), Fixed.dda(HalfRange));
        }
    }

    internal void ApplyVelocity(ref Fixed arg0, Fixed arg1, Fixed arg2, bool arg3 = false)
    {
        // arg3 sets the order. With it, a random term is applied before scaling by arg2; without
        // it, scaling comes first and the arg1 term after. The arg1-or-ddf(arg1) choice tests arg0
        // as it stands at that moment.
        if (arg3)
        {
            arg0 = Fixed.ddi(arg0, Fixed.ddo(CGameTe.RandomHb(), Fixed.def(arg0, 0) ? arg1 : Fixed.ddf(arg1)));
            arg0 = Fixed.ddo(arg0, Fixed.ddp(arg2, Fixed.ddi(arg2, arg1)));
        }
        else
        {
            arg0 = Fixed.ddo(arg0, Fixed.ddp(Fixed.ddj(arg2, arg1), arg2));
            arg0 = Fixed.ddi(arg0, Fixed.def(arg0, 0) ? arg1 : Fixed.ddf(arg1));
        }
    }
}
