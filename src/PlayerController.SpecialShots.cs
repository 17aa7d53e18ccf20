/*
 * Chooses and applies special player actions from the ball's predicted flight. FindTargetFrame
 * scans the ball's stored steps for a step that passes a ceiling test, and ComputeStepOffset
 * derives a value from the heights of consecutive steps. ComputeAction follows either a ground
 * path, which tries two randomized special shots before falling back to the shared ActiveBody shot
 * chooser, or a jump path gated on a weighted random draw. It sets Action and BaseAngleA as side
 * effects and returns AnimId.bhx when nothing fits. TryApplyAction calls ComputeAction and, on a
 * result, rebases Anchor.x to the new animation, commits AnimState and clears Coach.
 */
using System;
using UnityEngine;

#pragma warning disable 0219
#pragma warning disable 0414

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// Returns a ball step index, or -1 when the relevant bounce has no recorded step or no step in
    /// range passes. A non-negative startIndex overrides the bounce step as the scan start.
    /// </summary>
    internal int FindTargetFrame(bool extended = false, int startIndex = -1)
    {
        Fixed limit = this.GetCeilingLimit();
        BallPhysics ball = PlayerController.Court.Ball2;
        // Picks which bounce slot to read. With BounceCount 0 the slot is 1; with any other count
        // it is 0.
        int bounceIndex = ((ball.BounceCount != 0) ? 0 : 1);
        if (ball.BounceStepIndex[bounceIndex] == -1)
        {
            return -1;
        }
        if (extended)
        {
            // Only extended mode widens the ceiling, by a term scaled from Scale2. The plain mode
            // keeps the value from GetCeilingLimit.
            limit = Fixed.ddi(limit, Fixed.ddn(Fixed.deh(30, this.Scale2), 2));
        }
        int candidate = -1;
        for (int i = ((startIndex >= 0) ? startIndex : ball.BounceStepIndex[bounceIndex]); i < ball.StepCount; i++)
        {
            FixedVector pos = ball.GetStep(i, false, false).Pos;
            if (extended)
            {
                // Only the first step passing the HeadingLimit test is kept, because the candidate
                // == -1 check stops later steps from replacing it.
                if (candidate == -1 && Fixed.ddy(pos.d, this.HeadingLimit))
                {
                    candidate = i;
                }
                // When the height test fires, the earlier candidate wins over the current step.
                // Because the candidate is set just above, a step that both sets it and fires
                // returns itself.
                if (Fixed.deg(FixedMath.dbi(pos.y), 1800))
                {
                    if (candidate != -1)
                    {
                        return candidate;
                    }
                    return i;
                }
                if (Fixed.ddy(pos.d, limit))
                {
                    return i;
                }
            }
            else if (Fixed.ddy(pos.d, limit))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Decides the next animation, writing Action and BaseAngleA on the way. The result is
    /// AnimId.bhx only from the jump path; the ground path falls back to the current AnimState.
    /// </summary>
    internal AnimId ComputeAction(bool jumpMode)
    {
        BallPhysics ball = PlayerController.Court.Ball2;
        // (CourtSlot & 1) ^ 1 selects the other side's flag, so slot 0 reads index 1 and slot 3
        // reads index 0. The chosen mark is then combined with 10.
        Fixed sideLimit = Fixed.ddl(PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep, 10);
        // Coach is dereferenced later in the ground path, so it must be set before this call.
        CAssert.Check(this.Coach != null, "");
        Fixed ceiling = this.GetCeilingLimit();
        Fixed levelFactor = Fixed.dem(this.Profile.Level, this.LevelFactor);
        PlayerController opponent = PlayerController.Court.Players[this.GetReceiverIndex()];
        opponent.ComputeSpawnPosition(out FixedVector opponentPos, true);
        this.GetBounds(out Fixed boundMin, out Fixed boundMax);
        // Counts as bounced when any bounce happened, or when the first bounce step exists and the
        // player's PosY passes a test against RollStart.y.
        bool ballBounced = ball.BounceCount != 0 || (ball.BounceSteps[0] != -1 && Fixed.ddw(FixedMath.dbi(this.PosY), FixedMath.dbi(ball.RollStart.y)));
        if (!jumpMode)
        {
            // Tries the first special shot only after a bounce. The shot needs either a speed test
            // or a test on the coach's height to pass.
            if (ballBounced && (Fixed.ddw(this.ComputedSpeed, FixedFactory.dey(25)) || Fixed.ded(FixedMath.dbi(this.Coach.Pos.y), 700)))
            {
                Fixed ballSpeed = Fixed.ddo(this.Coach.Speed.crh(), FixedFactory.dfa(36));
                Fixed heightMargin = FixedMath.Max(FixedFactory.him, Fixed.del(1189, FixedMath.dbi(this.Coach.Pos.y)));
                Fixed reach = Fixed.ddo(Fixed.ddj(Fixed.ddj(this.Attributes[12], Fixed.ddo(opponent.Attributes[19], FixedFactory.dey(75))), Fixed.ddo(opponent.Attributes[21], FixedFactory.dey(25))), FixedFactory.dfa(1));
                Fixed spinFactor = Fixed.dek(FixedMath.dbj(Fixed.ddl(Fixed.dek(new Fixed(ball.SpinPhase), 2), 5), FixedFactory.him, Fixed.dda(10)), 10);
                Fixed chance = Fixed.ddi(Fixed.ddi(Fixed.dem(1, Fixed.dek(ballSpeed, 5)), Fixed.dek(Fixed.deh(4, FixedMath.Max(FixedFactory.him, Fixed.del(1689, FixedMath.dbi(opponentPos.y)))), 250)), Fixed.deh(1, reach));
                Fixed bonus = Fixed.deh(this.GetCoachingBonus(AbilityKind.fow), FixedFactory.hio);
                // The coaching bonus shifts both reach and chance through the same bounded call,
                // so a zero bonus feeds zero into each.
                reach = Fixed.ddi(reach, FixedMath.dbx(FixedFactory.him, Fixed.ddf(FixedFactory.dey(10)), FixedFactory.dey(10), Fixed.ddo(bonus, FixedMath.dbi(bonus))));
                chance = Fixed.ddo(chance, FixedMath.dbx(FixedFactory.hin, Fixed.dda(10), FixedFactory.dey(10), Fixed.ddo(bonus, FixedMath.dbi(bonus))));
                // All four tests must pass, and the last draws a random value scaled by chance, so
                // the shot is taken probabilistically.
                if (Fixed.ddy(this.Anchor.d, ceiling) && Fixed.ddw(FixedMath.dbi(Fixed.ddi(opponent.PosY, Fixed.dei(Fixed.ddo(opponent.CursorPose.y, FixedMath.dbi(opponent.CursorPose.y)), 2))), Fixed.ddj(Fixed.ddj(Fixed.del(1439, Fixed.ddo(heightMargin, FixedFactory.dey(50))), Fixed.dei(reach, 50)), Fixed.dei(spinFactor, 100))) && Fixed.ddx(ballSpeed, Fixed.dem(35, Fixed.ddo(Fixed.deh(20, this.Attributes[12]), FixedFactory.hio))) && Fixed.ded(Fixed.ddo(CGameTe.RandomHb(), chance), 1))
                {
                    this.Action = PhaseKind.dos;
                    // A non-default bone rig selects bky; otherwise blb. The same rule reappears
                    // for the fallback dot result below.
                    if (GetBoneRig(this.AnimState) != default(Limb))
                    {
                        return AnimId.bky;
                    }
                    return AnimId.blb;
                }
            }
            // The second special shot requires the Limb.bjz rig and a speed threshold that depends
            // on the bank style's force scale.
            if (Fixed.ddw(this.ComputedSpeed, Fixed.ddi(FixedFactory.dey(-5), Fixed.dek(Fixed.dei(FixedFactory.dey(20), PlayerController.ForceScales[(int)this.Bank.Style]), 150))) && GetBoneRig(this.AnimState) == Limb.bjz)
            {
                if (ballBounced && (Fixed.ddw(this.ComputedSpeed, FixedFactory.dey(5)) || (Fixed.ddx(FixedMath.dbi(this.Anchor.y), FixedMath.dbi(this.PosY)) && Fixed.ddw(FixedMath.dbi(Fixed.ddj(this.Anchor.y, this.PosY)), Fixed.dei(FixedMath.dbi(Fixed.ddj(this.Anchor.x, this.PosX)), 2)))) && Fixed.ddx(FixedMath.dbi(this.Anchor.x), sideLimit) && Fixed.ddy(this.Anchor.d, ceiling) && Fixed.deg(FixedMath.dbi(this.Anchor.y), 690) && Fixed.dee(FixedMath.dbi(this.Anchor.y), 1389 - PlayerController.ForceScales[(int)this.Bank.Style]) && Fixed.def(FixedMath.dbi(opponentPos.y), 1089) && Fixed.ddx(CGameTe.RandomHb(), Fixed.ddi(Fixed.dek(FixedFactory.dey(60), 1 + 11 * (PlayerController.ForceOffsets[(int)this.Bank.Style] -50) / 150), Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(this.Anchor.d, Fixed.ddo(this.HeadingLimit, FixedFactory.dey(50)))), Fixed.ddn(this.HeadingLimit, 1)))))
                {
                    Fixed angleRange = Fixed.ddl(FixedMath.dbi(this.Anchor.x), 50);
                    angleRange = Fixed.ddo(angleRange, Fixed.ddo(Fixed.ddo(Fixed.ddo(this.Attributes[17], FixedFactory.hio), FixedFactory.dey(50)), Fixed.dem(1, Fixed.dek(levelFactor, 7))));
                    // The angle comes from a random draw combined with aimOffset and spread across
                    // the range between sideLimit and angleRange.
                    this.BaseAngleA = Fixed.ddi(Fixed.ddo(FixedMath.dbr(CGameTe.RandomHb(), this.aimOffset), Fixed.ddj(sideLimit, angleRange)), angleRange);
                    // These two sign steps are independent: one follows the anchor's side and the
                    // other follows a separate random draw.
                    if (Fixed.ded(this.Anchor.x, 0))
                    {
                        this.BaseAngleA = Fixed.dei(this.BaseAngleA, -1);
                    }
                    if (Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(30)))
                    {
                        this.BaseAngleA = Fixed.dei(this.BaseAngleA, -1);
                    }
                    this.Action = PhaseKind.dot;
                    return AnimId.bky;
                }
            }
            // BuildShotParams must fill the shared static ActiveBody before ChooseShot reads it.
            // ChooseShot may set Action, which is checked below.
            this.BuildShotParams(PlayerController.ActiveBody, ActionIds.etj);
            this.ChooseShot(PlayerController.ActiveBody, true);
            this.BaseAngleA = PlayerController.ActiveBody.Discipline;
            if (this.Action == PhaseKind.dot)
            {
                if (GetBoneRig(this.AnimState) != default(Limb))
                {
                    return AnimId.bky;
                }
                return AnimId.blb;
            }
            return this.AnimState;
        }
        else
        {
            // Jump reach starts from attribute 3, is scaled by one of two constants depending on
            // Modifiers[31], and is then combined with attribute 0.
            Fixed jumpReach = Fixed.ddf(this.Attributes[3]);
            jumpReach = Fixed.ddo(jumpReach, Fixed.ddc(this.Modifiers[31]) ? FixedFactory.dey(90) : FixedFactory.dfa(975));
            jumpReach = Fixed.ddi(jumpReach, this.Attributes[0]);
            bool mirrored = false;
            int jumpBonus = this.GetCoachingBonus(AbilityKind.fop);
            // A negative jump coaching bonus flips the reach through Fixed.ddf and switches to the
            // mirrored animation family.
            if (jumpBonus < 0)
            {
                jumpReach = Fixed.ddf(jumpReach);
                mirrored = true;
            }
            // Mirrored jumps start at animation 3, plain jumps at animation 0, each offset by the
            // dcm value of its modifier.
            AnimId baseAnim = (AnimId)(mirrored ? (3 + this.Modifiers[31].dcm()) : (0 + this.Modifiers[32].dcm()));
            Fixed targetX = this.Anchor.x;
            // Applies the same Anchor.x adjustment that TryApplyAction makes, here computed for
            // baseAnim.
            targetX = Fixed.ddi(targetX, this.GetFrontPose(this.AnimState).x * this.Physics);
            targetX = Fixed.ddj(targetX, this.GetFrontPose(baseAnim).x * this.Physics);
            Fixed distance = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(Fixed.ddj(targetX, this.PosX)), FixedMath.dbn(Fixed.ddj(this.Anchor.y, this.PosY))));
            jumpReach = FixedMath.dbw(jumpReach, Fixed.dda(250), Fixed.deh(Mathf.Abs(jumpBonus), FixedFactory.hio));
            // Only players below level 5 get this jump. The gate requires a bounced ball, the bjz
            // rig, a valid canJump, and a speed test that mixes reach, bounds, distance and a
            // random term.
            if (ballBounced && this.Profile.Level < 5 && GetBoneRig(this.AnimState) == Limb.bjz && Fixed.deg(jumpReach, 5) && Fixed.ddy(this.Anchor.d, ceiling) && Fixed.def(FixedMath.dbi(this.Anchor.y), 800) && Fixed.ded(FixedMath.dbi(this.Anchor.y), 1439) && Fixed.deg(FixedMath.dbi(opponentPos.y), 1089) && Fixed.ddc(this.canJump) && Fixed.ddw(this.ComputedSpeed, Fixed.ddi(Fixed.ddj(Fixed.ddj(Fixed.ddj(FixedFactory.dey(110), FixedMath.Min(FixedFactory.dey(25), Fixed.ddo(jumpReach, FixedFactory.hio))), Fixed.ddo(boundMin, FixedFactory.dey(10))), Fixed.dek(Fixed.ddo(FixedFactory.dey(40), FixedMath.Max(FixedFactory.him, Fixed.del(600, distance))), 600)), Fixed.ddo(Fixed.ddo(CGameTe.RandomHb(), FixedFactory.dey(15)), Fixed.ddj(FixedFactory.dey(150), Fixed.ddo(this.Attributes[32], FixedFactory.hio))))))
            {
                // The weight starts from max speed and level factor. It then falls with depth, and
                // fatigue or cost can lower it further before the random draw against it.
                Fixed weight = Fixed.ddj(Fixed.ddk(this.ComputeMaxSpeed(), 150), Fixed.dei(levelFactor, 10));
                Fixed depthFactor = Fixed.dek(Fixed.ddl(FixedMath.dbi(this.PosY), 1189), 611);
                weight = Fixed.ddj(weight, Fixed.deh(100, Fixed.ddj(depthFactor, FixedFactory.dey(10))));
                if (this.Profile.Tiredness)
                {
                    if (Fixed.ddc(this.LockOffset))
                    {
                        weight = Fixed.ddp(weight, Fixed.dem(1, Fixed.ddo(FixedFactory.dey(25), this.LockOffset)));
                    }
                    // The charge penalty applies only when the Fixed.ddx test of Charge against
                    // maxCharge passes. The gap is taken relative to maxCharge.
                    if (Fixed.ddx(this.Charge, PlayerController.maxCharge))
                    {
                        Fixed chargeGap = Fixed.ddp(Fixed.ddj(PlayerController.maxCharge, this.Charge), PlayerController.maxCharge);
                        weight = Fixed.ddp(weight, Fixed.dem(1, Fixed.ddo(FixedFactory.dey(50), chargeGap)));
                    }
                }
                else if (Fixed.ded(this.Cost, 1))
                {
                    weight = Fixed.ddp(weight, Fixed.dem(1, Fixed.ddo(FixedFactory.dey(25), Fixed.del(1, this.Cost))));
                }
                // The jump is taken only when a draw from RandomInt(300) passes the test against
                // the weight.
                if (Fixed.ddz(CGameTe.RandomInt(300), weight))
                {
                    this.BaseAngleA = CGameTe.RandomHb();
                    // Draws at or below the 50 mark use the draw with aimOffset directly. Higher
                    // draws are shifted, combined with aimOffset and passed through Fixed.ddf.
                    if (Fixed.ddv(this.BaseAngleA, FixedFactory.dey(50)))
                    {
                        this.BaseAngleA = FixedMath.dbr(this.BaseAngleA, this.aimOffset);
                    }
                    else
                    {
                        this.BaseAngleA = Fixed.ddf(FixedMath.dbr(Fixed.ddi(this.BaseAngleA, FixedFactory.dey(50)), this.aimOffset));
                    }
                    this.BaseAngleA = Fixed.ddo(this.BaseAngleA, sideLimit * this.Physics);
                    this.IsFatigued = true;
                    // Action becomes dop only when the angled target is on one side, the opponent
                    // is deep enough, the anchor is low enough, and a further random test passes.
                    // Otherwise it becomes doq.
                    if (Fixed.ded(Fixed.ddo(targetX, this.BaseAngleA), 0) && Fixed.deg(FixedMath.dbi(opponentPos.y), 1289) && Fixed.ddv(this.Anchor.d, Fixed.deh(95, this.Scale2)) && Fixed.ddx(CGameTe.RandomHb(), FixedFactory.dey(30)))
                    {
                        this.Action = PhaseKind.dop;
                    }
                    else
                    {
                        this.Action = PhaseKind.doq;
                    }
                    if (mirrored)
                    {
                        AnimId mirroredAnim = (AnimId)(Fixed.ddc(this.Modifiers[31]) ? 29 : 28);
                        // The alternate animation (28/29 mirrored, 25/26 plain) is used only if it
                        // has speed data; otherwise the jump falls back to baseAnim.
                        if (this.Animations[(int)mirroredAnim].HasSpeed())
                        {
                            return mirroredAnim;
                        }
                        return baseAnim;
                    }
                    else
                    {
                        AnimId plainAnim = (AnimId)(Fixed.ddc(this.Modifiers[32]) ? 26 : 25);
                        if (this.Animations[(int)plainAnim].HasSpeed())
                        {
                            return plainAnim;
                        }
                        return baseAnim;
                    }
                }
            }
            return AnimId.bhx;
        }
    }

    /// <summary>
    /// Returns true and commits the chosen action, or returns false when ComputeAction yields
    /// AnimId.bhx.
    /// </summary>
    internal bool TryApplyAction(bool jumpMode = false)
    {
        AnimId action = this.ComputeAction(jumpMode);
        if (action != AnimId.bhx)
        {
            ref Fixed anchorX = ref this.Anchor.x;
            // Anchor.x is adjusted by the old AnimState's front pose before AnimState is
            // overwritten, then by the new action's. Reversing the order would read the wrong
            // pose.
            anchorX = Fixed.ddi(anchorX, this.GetFrontPose(this.AnimState).x * this.Physics);
            ref Fixed shiftedX = ref this.Anchor.x;
            shiftedX = Fixed.ddj(shiftedX, this.GetFrontPose(action).x * this.Physics);
            this.SetSwingBounds(action);
            this.AnimState = action;
            this.Coach = null;
            // Only the ery mode is advanced to oz; other modes are left as they are.
            if (this.Mode == AnimState2.ery)
            {
                this.Mode = AnimState2.oz;
            }
            return true;
        }
        // A failed jump attempt leaves Coach set, while a failed ground attempt clears it.
        if (!jumpMode)
        {
            this.Coach = null;
        }
        return false;
    }

    /// <summary>
    /// Index 0 or below returns the fixed value directly, because the general case reads step
    /// stepIndex - 1.
    /// </summary>
    internal Fixed ComputeStepOffset(int stepIndex, ref FixedVector target)
    {
        if (stepIndex <= 0)
        {
            return Fixed.dda(5);
        }
        // The value comes from the target's y against the previous step's y, divided by 4. It is
        // then passed to FixedMath.dbj together with hin and the same value the first-step case
        // returns. The target is only read here, even though it is passed by ref.
        return FixedMath.dbj(Fixed.dek(FixedMath.dbi(Fixed.ddj(target.y, PlayerController.Court.Ball2.GetStep(stepIndex - 1, false, false).Pos.y)), 4), FixedFactory.hin, Fixed.dda(5));
    }
}
