/*
 * Turns fixed-point player and court values into speed figures. ComputeTargetSpeed only reads
 * state: it starts from the given speed and folds in the player's Technique, Kit, Tempo, the
 * ball's bounce state, Modifiers[1] and Boost. ApplyBoost passes several gates on the controller
 * and the player. Once past them, it builds a boost value and adds a term from it into
 * player.Speed. It then sets IsBenched and returns an integer taken from the boost, or returns 0
 * when any gate fails.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
    /// <summary>
    /// The Kit branch picks the constants: HitKind.dol uses 75 with a base of 40, while every other
    /// kit uses 20 with a base of 20.
    /// </summary>
    internal Fixed ComputeTargetSpeed(PlayerState player, Fixed speed)
    {
        BallPhysics ball = Court.Ball2;
        Fixed result, baseValue;
        Fixed factor = Fixed.dem(1, Fixed.ddo(player.Technique, FixedFactory.dey(20)));
        if (player.Kit == HitKind.dol)
        {
            factor = Fixed.dem(1, Fixed.ddo(player.Technique, FixedFactory.dey(75)));
            result = Fixed.ddk(Fixed.ddo(speed, factor), 20);
            baseValue = Fixed.dda(40);
        }
        else
        {
            factor = Fixed.dem(1, Fixed.ddo(player.Technique, FixedFactory.dey(20)));
            result = Fixed.ddo(speed, factor);
            baseValue = Fixed.dda(20);
            // Only non-dol kits look at the ball, so only they get this second-bounce adjustment.
            if (ball.IsSecondBounce())
            {
                result = Fixed.ddk(result, 5);
            }
        }
        // Min keeps the third dbw argument at or below FixedFactory.hin, however large speed gets.
        baseValue = FixedMath.dbw(baseValue, Fixed.dda(5), FixedMath.Min(FixedFactory.hin, Fixed.dek(speed, 100)));
        result = Fixed.ddi(result, Fixed.ddo(Fixed.ddo(baseValue, Modifiers[1]), FixedFactory.hio));
        result = Fixed.ddo(result, player.Tempo);
        // Max puts a floor of the ShortRange value under the Boost-derived term before it scales
        // the result.
        result = Fixed.ddo(result, Fixed.dej(2, FixedMath.Max(FixedFactory.dey(ShortRange), Fixed.ddk(Boost, 1))));
        return result;
    }

    internal int ApplyBoost(PlayerState player)
    {
        // Any non-default ActionState skips the boost entirely.
        if (this.ActionState != default(ActionKind))
        {
            return 0;
        }
        Fixed ccell_jumpdist_a = Fixed.ddk(Fixed.dei(player.Technique, 60), BlendMedium);
        Fixed csafemax = Fixed.ddj(FixedFactory.dey(120), Fixed.ddo(player.Technique, FixedFactory.dey(FrictionDamp)));
        // Either test on Standing.PosD is enough to go on.
        if (Fixed.ddy(player.Standing.PosD, Fixed.dei(ccell_jumpdist_a, 2)) || Fixed.ddv(player.Standing.PosD, FixedMath.dbi(player.Standing.PosY)))
        {
            // Both the Durability check against csafemax and the Cooldown2 check must pass.
            if (Fixed.ddw(player.Durability, csafemax) && Fixed.def(this.Cooldown2, 0))
            {
                // Offset depends on Scout: bjz gives 5 - 20 = -15, bla gives 0, blc gives 5 -
                // ShortRange, and any other Scout keeps 5.
                int offset = 5;
                if (player.Scout == AnimId.bjz)
                {
                    offset -= 20;
                }
                else if (player.Scout == AnimId.blc)
                {
                    offset -= ShortRange;
                }
                else if (player.Scout == AnimId.bla)
                {
                    offset -= 5;
                }
                Fixed boost = FixedMath.dbi(Fixed.ddj(this.GetWallLimit(offset), player.Ranking.PosD));
                Fixed threshold = Fixed.deh(FrictionDamp, this.Scale2);
                // Scout also picks the threshold scale: FrictionDamp for bjz, 40 for blc or bla,
                // and HalfRange otherwise.
                if (player.Scout == AnimId.bjz)
                {
                    threshold = Fixed.ddo(threshold, FixedFactory.dey(FrictionDamp));
                }
                else if (player.Scout == AnimId.blc || player.Scout == AnimId.bla)
                {
                    threshold = Fixed.ddo(threshold, FixedFactory.dey(40));
                }
                else
                {
                    threshold = Fixed.ddo(threshold, FixedFactory.dey(HalfRange));
                }
                // Everything from here on, including the write to player.Speed, runs only when
                // boost passes the threshold.
                if (Fixed.ddx(boost, threshold))
                {
                    boost = Fixed.ddp(boost, threshold);
                    // FixedFactory.him is a floor under the reduced boost before it is divided
                    // down.
                    boost = Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(boost, FixedFactory.dey(40))), Fixed.del(1, FixedFactory.dey(40)));
                    boost = Fixed.ddo(Fixed.ddo(Fixed.ddi(Fixed.dem(5, Fixed.deh(BlendMedium, player.Technique)), Fixed.deh(ShortRange, FixedMath.Max(FixedFactory.hin, Fixed.ddo(player.Agility, FixedFactory.dey(40))))), Fixed.del(1, boost)), FixedMath.Min(FixedFactory.dey(110), FixedMath.dbn(this.Scale2)));
                    if (player.Inventory != 0)
                    {
                        boost = Fixed.ddn(boost, 1);
                    }
                    // Only a PosD past ccell_jumpdist_a scales the boost by the remaining distance
                    // up to twice that value.
                    if (Fixed.ddw(player.Standing.PosD, ccell_jumpdist_a))
                    {
                        boost = Fixed.ddo(boost, Fixed.ddp(Fixed.ddj(Fixed.dei(ccell_jumpdist_a, 2), player.Standing.PosD), ccell_jumpdist_a));
                    }
                    if (Fixed.ddx(player.Durability, Fixed.ddi(csafemax, FixedFactory.dey(40))))
                    {
                        boost = Fixed.ddo(boost, Fixed.ddp(Fixed.ddj(player.Durability, csafemax), FixedFactory.dey(40)));
                    }
                    if (this.Action == PhaseKind.dop)
                    {
                        boost = Fixed.ddo(boost, FixedFactory.dey(75));
                    }
                    boost = Fixed.ddo(boost, FixedFactory.dez(FixedMath.dbw(Fixed.dda(0), Fixed.dda(100), FixedMath.Min(FixedFactory.hin, Fixed.ddp(this.Cooldown2, FixedFactory.dey(60))))));
                    // Bank.Style is used directly as an array index, so it has to fall within
                    // BoostCurves.
                    Fixed curve = PlayerController.BoostCurves[(int)this.Bank.Style];
                    Fixed bonus = Fixed.dda(0);
                    if (this.HasStatus(StatusFlags.fvr | StatusFlags.fvy))
                    {
                        curve = FixedMath.dbw(curve, FixedFactory.dey(HalfRange), FixedMath.Min(FixedFactory.hin, Fixed.ddp(player.Agility, FixedFactory.dey(120))));
                    }
                    // Scouts other than bjz, blc and bla keep the zero bonus.
                    if (player.Scout == AnimId.bjz)
                    {
                        bonus = FixedFactory.dey(300);
                    }
                    else if (player.Scout == AnimId.blc)
                    {
                        bonus = FixedFactory.dey(200);
                    }
                    else if (player.Scout == AnimId.bla)
                    {
                        bonus = FixedFactory.dey(BaseSpeed);
                    }
                    // The player is marked benched right after the speed change, on this path
                    // only.
                    player.Speed = Fixed.ddi(player.Speed, Fixed.ddp(boost, Fixed.ddi(Fixed.dem(1, curve), bonus)));
                    player.IsBenched = true;
                    return Fixed.ddb(Fixed.deh(6, boost));
                }
            }
        }
        // Every failed gate falls through to here and returns 0.
        return 0;
    }
}
