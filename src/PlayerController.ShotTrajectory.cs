/*
 * Turns a player's attributes and a requested shot into launch parameters for the court's ball.
 * ApplyShotProfile fills a PlayerState from Attributes, Modifiers, Bias and Bonus. Simulate reads
 * that state, records its inputs in static Last* fields and calls PlanShot. PlanShot searches
 * BallPhysics.HeightTable for a SurfaceProfile and a velocity that suit the target, building each
 * candidate through repeated BlendTrajectories calls across height, curve and speed neighbours,
 * then moving speed over up to 12 iterations. All intermediate profiles live in static fields
 * shared by every instance, and the profile PlanShot returns is the static BestCandidate object
 * itself.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Fills state for the given limb: the switch picks which Attributes feed Stamina, Technique
	/// and Vision, and the later steps derive the remaining fields from them. A limb with no case
	/// leaves those three fields as state already held them. Only Stamina and Technique pass
	/// through ClampAcceleration, and only when Bonus passes ddc.
	/// </summary>
	internal void ApplyShotProfile(Limb limb, PlayerState state)
	{
		// one keeps dda(1) unless the bjy or bjz case replaces it; it is read only in the Stamina
		// rework after Precision is set.
		Fixed one = Fixed.dda(1);
		switch (limb)
		{
		case Limb.bjy:
			state.Stamina = this.Attributes[0];
			state.Technique = this.Attributes[1];
			state.Vision = this.Attributes[2];
			// Modifiers[32] for bjy and Modifiers[31] for bjz switch the factor used later in the
			// Stamina rework; bjz without its modifier gets dfa(975) rather than keeping dda(1).
			if (Fixed.ddc(this.Modifiers[32]))
			{
				one = FixedFactory.dey(90);
			}
			break;
		case Limb.bjz:
			state.Stamina = this.Attributes[3];
			state.Technique = this.Attributes[4];
			state.Vision = this.Attributes[5];
			if (Fixed.ddc(this.Modifiers[31]))
			{
				one = FixedFactory.dey(90);
			}
			else
			{
				one = FixedFactory.dfa(975);
			}
			break;
		case Limb.bkd:
			state.Stamina = this.Attributes[16];
			// For bkd, bka and bkb, Technique combines the limb's own attribute with the shared
			// Attributes[17] through ddi and ddn(…, 1), and Vision is Technique scaled by dey(75).
			// These three cases differ only in the first index (16, 14, 15).
			state.Technique = Fixed.ddn(Fixed.ddi(this.Attributes[16], this.Attributes[17]), 1);
			state.Vision = Fixed.ddo(state.Technique, FixedFactory.dey(75));
			break;
		case Limb.bkc:
			state.Stamina = this.Attributes[6];
			state.Technique = this.Attributes[7];
			state.Vision = this.Attributes[8];
			break;
		case Limb.bka:
			state.Stamina = this.Attributes[14];
			state.Technique = Fixed.ddn(Fixed.ddi(this.Attributes[14], this.Attributes[17]), 1);
			state.Vision = Fixed.ddo(state.Technique, FixedFactory.dey(75));
			break;
		case Limb.bkb:
			state.Stamina = this.Attributes[15];
			state.Technique = Fixed.ddn(Fixed.ddi(this.Attributes[15], this.Attributes[17]), 1);
			state.Vision = Fixed.ddo(state.Technique, FixedFactory.dey(75));
			break;
		}
		// Every field from the switch is scaled by hio. Strength copies Stamina here, so it never
		// sees the later rework that uses one, though it still gets Bias.
		state.Stamina = Fixed.ddo(state.Stamina, FixedFactory.hio);
		state.Strength = state.Stamina;
		state.Technique = Fixed.ddo(state.Technique, FixedFactory.hio);
		state.Vision = Fixed.ddo(state.Vision, FixedFactory.hio);
		// Focus and Balance are taken from Stamina before the one rework and Bias are applied, so
		// moving these lines below them would change their values.
		state.Focus = Fixed.ddj(state.Stamina, Fixed.ddo(Fixed.ddo(Fixed.ddi(this.Attributes[20], this.Attributes[23]), FixedFactory.hiq), FixedFactory.hio));
		state.Balance = Fixed.ddj(state.Stamina, this.GetLimbBase(SkillKind.fss, false));
		// spread is (Vision − Stamina) / 20% less one. A positive value is halved before it is
		// used as the exponent base-2 input for Precision.
		Fixed spread = Fixed.ddl(Fixed.ddp(Fixed.ddj(state.Vision, state.Stamina), FixedFactory.dey(20)), 1);
		if (Fixed.def(spread, 0))
		{
			spread = Fixed.ddn(spread, 1);
		}
		// Precision is dbr(2, spread), then passed through ddn(…, 1) and dbs; like Focus and
		// Balance it is not scaled by Bias.
		state.Precision = FixedMath.dbr(Fixed.dda(2), spread);
		state.Precision = FixedMath.dbs(Fixed.ddn(state.Precision, 1));
		// Stamina is reworked with del(1, one) and dem(1, Stamina), scaled by dey(50); this is the
		// only place where the Modifiers checks in the switch have an effect.
		state.Stamina = Fixed.ddj(state.Stamina, Fixed.ddo(Fixed.ddo(Fixed.del(1, one), Fixed.dem(1, state.Stamina)), FixedFactory.dey(50)));
		state.Stamina = Fixed.ddo(state.Stamina, this.Bias);
		state.Strength = Fixed.ddo(state.Strength, this.Bias);
		state.Technique = Fixed.ddo(state.Technique, this.Bias);
		state.Vision = Fixed.ddo(state.Vision, this.Bias);
		// Left-handed players get Stamina passed through dbw between dey(-10) and dey(50), after
		// Bias.
		if (this.IsHandLeft)
		{
			state.Stamina = FixedMath.dbw(FixedFactory.dey(-10), FixedFactory.dey(50), state.Stamina);
		}
		// With Bonus set, every limb except bkc gets an extra dfa(1075) factor on Stamina. Both
		// Stamina and Technique are then clamped by ClampAcceleration, which takes them by
		// reference.
		if (Fixed.ddc(this.Bonus))
		{
			if (limb != Limb.bkc)
			{
				state.Stamina = Fixed.ddo(state.Stamina, FixedFactory.dfa(1075));
			}
			this.ClampAcceleration(ref state.Stamina);
			this.ClampAcceleration(ref state.Technique);
		}
	}

	/// <summary>
	/// Writes into result a mix of first and second, with each field weighted by inverse for first
	/// and by weight for second; weight is first clamped by dbj between him and hin. Angle and
	/// Duration are shorts, so they go through den and are cast back via ddb. SurfaceProfile is
	/// written in place, so callers see result change. Drag and Spin carry a -1 marker: when either
	/// side holds it, they are either set to -1 or blended only past the Threshold crossing.
	/// </summary>
	internal static void BlendTrajectories(BallPhysics.SurfaceProfile result, BallPhysics.SurfaceProfile first, BallPhysics.SurfaceProfile second, Fixed weight, DataMode mode)
	{
		weight = FixedMath.dbj(weight, FixedFactory.him, FixedFactory.hin);
		Fixed inverse = Fixed.del(1, weight);
		result.Angle = (short)Fixed.ddb(Fixed.ddi(Fixed.den(first.Angle, inverse), Fixed.den(second.Angle, weight)));
		result.Restitution = Fixed.ddi(Fixed.ddo(first.Restitution, inverse), Fixed.ddo(second.Restitution, weight));
		result.Duration = (short)Fixed.ddb(Fixed.ddi(Fixed.den(first.Duration, inverse), Fixed.den(second.Duration, weight)));
		result.Grip = Fixed.ddi(Fixed.ddo(first.Grip, inverse), Fixed.ddo(second.Grip, weight));
		result.Threshold = Fixed.ddi(Fixed.ddo(first.Threshold, inverse), Fixed.ddo(second.Threshold, weight));
		result.Damping = Fixed.ddi(Fixed.ddo(first.Damping, inverse), Fixed.ddo(second.Damping, weight));
		// first has no Drag value. crossing is the fraction of the way from first.Threshold to
		// second.Threshold at which the level dcv(10700) plus dcv(335) is reached, the same level
		// used by the closing assertion.
		if (Fixed.ddt(first.Drag, -1))
		{
			Fixed crossing = Fixed.ddp(Fixed.ddj(Fixed.ddi(Fixed.dcv(10700), Fixed.dcv(335)), first.Threshold), Fixed.ddj(second.Threshold, first.Threshold));
			// A Drag and Spin pair is built only when second has a real Drag and weight has
			// reached crossing. Below crossing, or when both sides carry the marker, the result
			// keeps -1.
			if (Fixed.ddu(second.Drag, -1) && Fixed.ddv(weight, crossing))
			{
				CAssert.Check(Fixed.deg(crossing, 0) || mode == DataMode.dmi, "");
				// mid stands in for the missing side: it is halfway between second.Drag and
				// second.Spin, pulled toward first.Damping by the unscaled weight. Weight is then
				// rescaled so that crossing maps to 0 and 1 stays 1. For example, weight 0.75 with
				// crossing 0.5 gives (0.75 − 0.5) / 0.5 = 0.5. A crossing that fails ded against 1
				// falls back to him.
				Fixed mid = Fixed.ddn(Fixed.ddi(second.Drag, second.Spin), 1);
				mid = Fixed.ddi(Fixed.ddo(first.Damping, Fixed.del(1, weight)), Fixed.ddo(mid, weight));
				weight = (Fixed.ded(crossing, 1) ? Fixed.ddp(Fixed.ddj(weight, crossing), Fixed.del(1, crossing)) : FixedFactory.him);
				inverse = Fixed.del(1, weight);
				result.Drag = Fixed.ddi(Fixed.ddo(mid, inverse), Fixed.ddo(second.Drag, weight));
				result.Spin = Fixed.ddi(Fixed.ddo(mid, inverse), Fixed.ddo(second.Spin, weight));
			}
			else
			{
				result.Drag = (result.Spin = FixedFactory.dew(-1));
			}
		}
		else if (Fixed.ddt(second.Drag, -1))
		{
			// Mirror case: second has no Drag value, so crossing is measured from second toward
			// first and complemented via del(1, …). The pair is built only while weight stays on
			// first's side of it (ddy).
			Fixed crossing = Fixed.del(1, Fixed.ddp(Fixed.ddj(Fixed.ddi(Fixed.dcv(10700), Fixed.dcv(335)), second.Threshold), Fixed.ddj(first.Threshold, second.Threshold)));
			if (Fixed.ddu(first.Drag, -1) && Fixed.ddy(weight, crossing))
			{
				CAssert.Check(Fixed.deg(crossing, 0), "");
				Fixed mid = Fixed.ddn(Fixed.ddi(first.Drag, first.Spin), 1);
				mid = Fixed.ddi(Fixed.ddo(mid, Fixed.del(1, weight)), Fixed.ddo(second.Damping, weight));
				// Here weight is divided by crossing alone, so 0 stays at first and crossing maps
				// to mid.
				weight = (Fixed.ddc(crossing) ? Fixed.ddp(weight, crossing) : FixedFactory.him);
				inverse = Fixed.del(1, weight);
				result.Drag = Fixed.ddi(Fixed.ddo(first.Drag, inverse), Fixed.ddo(mid, weight));
				result.Spin = Fixed.ddi(Fixed.ddo(first.Spin, inverse), Fixed.ddo(mid, weight));
			}
			else
			{
				result.Drag = (result.Spin = FixedFactory.dew(-1));
			}
		}
		else
		{
			// Neither side carries the marker, so Drag and Spin use the same weight as every other
			// field.
			result.Drag = Fixed.ddi(Fixed.ddo(first.Drag, inverse), Fixed.ddo(second.Drag, weight));
			result.Spin = Fixed.ddi(Fixed.ddo(first.Spin, inverse), Fixed.ddo(second.Spin, weight));
		}
		CAssert.Check(Fixed.ddv(result.Restitution, Fixed.deh(800, Fixed.dcv(50))), "");
		if (Fixed.ddv(result.Threshold, Fixed.ddi(Fixed.dcv(10700), Fixed.dcv(335))))
		{
			// Above the dcv(10700) plus dcv(335) level, Drag and Spin must both be set, except in
			// mode dmi.
			CAssert.Check((Fixed.ddu(result.Drag, -1) && Fixed.ddu(result.Spin, -1)) || mode == DataMode.dmi, "");
		}
	}

	/// <summary>
	/// Plans a shot from start toward (targetX, targetY), returns the chosen SurfaceProfile and
	/// puts the launch vector in velocity. targetX and targetY come back as the landing point after
	/// the depth limits. lift and curve come back as adjusted by stance, handedness and ddm. The
	/// return is the static BestCandidate, so the next call overwrites it; copy it to keep it. Mode
	/// dmh makes one table lookup; other modes refine speed over up to 12 iterations.
	/// </summary>
	internal BallPhysics.SurfaceProfile PlanShot(FixedVector start, out FixedVector velocity, ref Fixed targetX, ref Fixed targetY, Fixed power, ref Fixed lift, ref Fixed curve, Limb limb, Fixed precision, DataMode mode, bool alternate, bool ignoreHeading, bool noRandom = false)
	{
		BallPhysics instance = PlayerController.Court.Ball2;
		// speed is the first guess and also the initial upper limit (high) of the target-seeking
		// bisection.
		Fixed speed = Fixed.ddo(power, Fixed.dej(100, FixedFactory.dey(360)));
		FixedVector offset = new FixedVector(targetX, targetY, Fixed.dda(0));
		offset.x = Fixed.ddj(offset.x, start.x);
		offset.y = Fixed.ddj(offset.y, start.y);
		// Stance bias and Modifiers[30] act on curve before curveAmount is derived. The left-hand
		// scaling further down comes after, so curveAmount never includes it.
		this.ApplyStanceBias(ref curve, ref lift, limb);
		curve = Fixed.ddo(curve, Fixed.ddf(this.Modifiers[30]));
		Fixed curveAmount;
		Fixed thresholdBase = Fixed.dda(300);
		// With lift, curveAmount adds 25% of dbi(curve) to lift, capped at 90. A negative curve is
		// turned around with ddm and sets alternate, which selects variant index 1 of every
		// HeightTable cell.
		if (Fixed.ddc(lift))
		{
			curveAmount = FixedMath.Min(Fixed.ddi(lift, Fixed.ddo(FixedMath.dbi(curve), FixedFactory.dey(25))), Fixed.dda(90));
			if (Fixed.ddu(curve, 0))
			{
				alternate = true;
				curve = Fixed.ddm(curve, 1);
			}
		}
		else
		{
			// Without lift, curveAmount comes from dbi(curve) capped at 50. A curved shot in the
			// default mode raises thresholdBase from 300 to 450, which loosens the Threshold limit
			// used when accepting a candidate.
			curveAmount = Fixed.ddf(FixedMath.Min(FixedMath.dbi(curve), Fixed.dda(50)));
			if (Fixed.ddc(curve) && mode == default(DataMode))
			{
				thresholdBase = Fixed.dda(450);
			}
		}
		if (this.IsHandLeft)
		{
			curve = Fixed.ddo(curve, FixedFactory.hiq);
			lift = Fixed.ddo(lift, FixedFactory.dey(75));
		}
		// landingX is where the line from start through the target meets y 0; friction is read
		// from the ball at that x.
		Fixed depthRatio = Fixed.ddp(Fixed.del(0, start.y), offset.y);
		Fixed distance = FixedMath.dbi(start.y);
		Fixed landingX = Fixed.ddi(start.x, Fixed.ddo(offset.x, depthRatio));
		Fixed friction = instance.ComputeFriction(landingX);
		// tolerance follows dbw between 16 and 4 by precision and is kept at least 7 by Max; the
		// mode branches below may replace it.
		Fixed tolerance = FixedMath.Max(Fixed.dda(7), FixedMath.dbw(Fixed.dda(16), Fixed.dda(4), Fixed.ddp(Fixed.ddj(precision, FixedFactory.dey(25)), FixedFactory.dey(75))));
		Fixed reach = FixedMath.Max(FixedFactory.him, Fixed.ddo(Fixed.ddl(FixedMath.dbi(this.PosY), 250), FixedFactory.dey(10)));
		Fixed minThreshold = FixedFactory.him;
		// distance combines start.y and the x gap to landingX through dbn and dbs. Table Drag,
		// Spin and Damping values are compared against it.
		distance = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(start.y), FixedMath.dbn(Fixed.ddj(landingX, start.x))));
		// Mode dmd sets a Threshold floor from start.d and reach and tightens tolerance to 6.
		// Without ignoreHeading, a start.d that passes ddx against HeadingLimit also gets 6.
		if (mode == DataMode.dmd)
		{
			minThreshold = FixedMath.Max(Fixed.dda(230), Fixed.ddi(start.d, Fixed.ddo(reach, FixedFactory.dey(130))));
			tolerance = Fixed.dda(6);
		}
		else if (!ignoreHeading && Fixed.ddx(start.d, this.HeadingLimit))
		{
			tolerance = Fixed.dda(6);
		}
		else if (mode == DataMode.dmg && Fixed.ddc(curve) && !Fixed.ddc(lift))
		{
			// For dmg shots with curve and no lift, edge and sideFactor weigh targetX and PosX,
			// shifted by curve times Physics, in CCourt.BaseStep units. They set tolerance and
			// shorten distance in proportion to edge and curve over 50.
			Fixed edge = FixedMath.dbw(FixedFactory.dey(15), FixedFactory.dey(-4), Fixed.ddp(FixedMath.dbi(Fixed.ddi(Fixed.ddi(targetX, this.PosX), (Fixed.ddo(FixedFactory.dey(110), curve) * this.Physics))), CCourt.BaseStep));
			Fixed sideFactor = FixedMath.Max(FixedFactory.him, Fixed.dek(Fixed.ddl(FixedMath.dbi(this.PosX), 100), 260));
			sideFactor = Fixed.ddo(sideFactor, FixedMath.dbw(FixedFactory.dey(50), Fixed.dda(1), Fixed.ddp(FixedMath.dbi(Fixed.ddi(targetX, (curve * this.Physics))), CCourt.BaseStep)));
			edge = Fixed.ddo(edge, Fixed.del(1, Fixed.ddo(sideFactor, FixedFactory.dey(80))));
			tolerance = FixedMath.Max(Fixed.dda(6), Fixed.deh(4, FixedMath.dbw(FixedFactory.him, FixedFactory.dey(450), sideFactor)));
			distance = Fixed.ddo(distance, Fixed.del(1, Fixed.ddo(edge, FixedMath.dbi(Fixed.dek(curve, 50)))));
		}
		Fixed target = Fixed.dda(0);
		Fixed limitY = Fixed.dda(-1);
		// Modes dme and dmf set a nonzero target Threshold, which switches the search below from
		// speed reduction to bisection on Grip and Threshold.
		if (mode == DataMode.dme || mode == DataMode.dmf)
		{
			// (CourtSlot & 1) ^ 1 picks the other side's first slot; for example, CourtSlot 2
			// gives 1 and CourtSlot 3 gives 0. Its partner is slot + 2. When FlagsPerPlayer is
			// set, the partner is chosen instead by Elevation if both are beyond 740 in |PosY|,
			// otherwise by comparing their |PosY|.
			int opponent = this.CourtSlot & 1 ^ 1;
			if (PlayerController.Court.FlagsPerPlayer[opponent])
			{
				if (Fixed.ded(FixedMath.dbi(PlayerController.Court.Players[opponent].PosY), 740) && Fixed.ded(FixedMath.dbi(PlayerController.Court.Players[opponent + 2].PosY), 740))
				{
					if (Fixed.ddw(PlayerController.Court.Players[opponent + 2].Elevation, PlayerController.Court.Players[opponent].Elevation))
					{
						opponent += 2;
					}
				}
				else if (Fixed.ddx(FixedMath.dbi(PlayerController.Court.Players[opponent + 2].PosY), FixedMath.dbi(PlayerController.Court.Players[opponent].PosY)))
				{
					opponent += 2;
				}
			}
			Fixed scale;
			if (mode == DataMode.dme)
			{
				// In dme, target depends on the y gap plus half the x gap to the chosen opponent,
				// over 1689. That value is clamped by dbj to dey(40)..1 and applied to 125, and
				// jitter is then damped to 60%.
				scale = Fixed.dek(Fixed.ddi(FixedMath.dbi(Fixed.ddj(PlayerController.Court.Players[opponent].PosY, this.PosY)), Fixed.ddn(FixedMath.dbi(Fixed.ddj(PlayerController.Court.Players[opponent].PosX, this.PosX)), 1)), 1689);
				target = Fixed.deh(125, FixedMath.dbj(scale, FixedFactory.dey(40), Fixed.dda(1)));
				scale = FixedFactory.dey(60);
			}
			else
			{
				target = Fixed.dda(200);
				scale = Fixed.dda(1);
			}
			// When |targetY| passes ded against 1189, random jitter shortens both target and
			// speed; noRandom replaces the jitter with him. limitY becomes 1184 scaled by 103%.
			if (Fixed.ded(FixedMath.dbi(targetY), 1189))
			{
				Fixed spreadRange = Fixed.ddj(Fixed.ddj(FixedFactory.dey(85), Fixed.ddo(Fixed.ddo(FixedFactory.dey(40), this.Attributes[10]), FixedFactory.hio)), Fixed.ddo(FixedFactory.dey(30), FixedMath.Min(FixedFactory.dey(150), precision)));
				Fixed jitter = noRandom ? FixedFactory.him : FixedMath.dbi(CGameTe.RandomStepClamped(Fixed.dda(1), spreadRange));
				target = Fixed.ddo(target, Fixed.del(1, Fixed.ddo(Fixed.ddo(jitter, FixedFactory.dey(50)), scale)));
				speed = Fixed.ddo(speed, Fixed.del(1, Fixed.ddo(Fixed.ddo(jitter, FixedFactory.dey(15)), scale)));
				limitY = Fixed.deh(1184, FixedFactory.dey(103));
			}
			// The opponent's Elevation is added to target, and the result is capped at 550.
			target = FixedMath.Min(Fixed.ddi(target, PlayerController.Court.Players[opponent].Elevation), Fixed.dda(550));
		}
		else if (mode == DataMode.dmg && Fixed.dee(FixedMath.dbi(targetY), 640))
		{
			limitY = Fixed.dda(637);
		}
		// limitY stays -1 when no branch set it, which skips this clamp. A landing past the limit
		// is pulled back inside by half the excess, at most 30, and mirrored for a negative
		// targetY. For example, limit 637 and landing 700 give excess 63, so the landing becomes
		// 637 − 30 = 607.
		if (Fixed.deg(limitY, 0))
		{
			Fixed excess = Fixed.ddj(FixedMath.dbi(Fixed.ddi(offset.y, start.y)), limitY);
			if (Fixed.def(excess, 0))
			{
				offset.y = Fixed.ddj(limitY, FixedMath.Min(Fixed.dda(30), Fixed.ddn(excess, 1)));
				if (Fixed.ded(targetY, 0))
				{
					offset.y = Fixed.dei(offset.y, -1);
				}
				offset.y = Fixed.ddj(offset.y, start.y);
			}
		}
		// A landing closer than 100 to y 0 is pushed out to 100 on targetY's side.
		if (Fixed.ded(FixedMath.dbi(Fixed.ddi(offset.y, start.y)), 100))
		{
			offset.y = Fixed.dda(100);
			if (Fixed.ded(targetY, 0))
			{
				offset.y = Fixed.dei(offset.y, -1);
			}
			offset.y = Fixed.ddj(offset.y, start.y);
		}
		bool reachedTarget = false;
		// The adjusted landing point goes back to the caller through the ref parameters.
		targetX = Fixed.ddi(start.x, offset.x);
		targetY = Fixed.ddi(start.y, offset.y);
		// direction is the value each table entry's Grip is matched against. offset is scaled by
		// it via cre when nonzero, ready for the final rotation and velocity.
		Fixed direction = offset.crh();
		if (Fixed.ddc(direction))
		{
			offset = FixedVector.cre(offset, direction);
		}
		int heightIndex = 0;
		// heightIndex brackets start.d between Height[i] and Height[i+1]; the cap of 15 keeps
		// heightRow + 1 inside the table later.
		while (heightIndex < 15 && Fixed.ddy(BallPhysics.HeightTable.Height[heightIndex + 1], start.d))
		{
			heightIndex++;
		}
		int curveIndex = 0;
		// Scan the curve table (topspin down to slice) for the last column at or above curveAmount,
		// stopping at 11 so that the column after it still exists.
		while (curveIndex < 11 && Fixed.ddv(BallPhysics.HeightTable.Speeds[curveIndex + 1], curveAmount))
		{
			curveIndex++;
		}
		Fixed upperBound = Fixed.dda(0);
		Fixed lowerBound = Fixed.dda(0);
		Fixed fallback = Fixed.dda(0);
		Fixed pending = Fixed.dda(0);
		Fixed high = speed;
		Fixed low = Fixed.dda(0);
		int bestIndex = -1;
		// Each iteration rebuilds BestCandidate at the current speed by blending up to two
		// neighbours in height, curve and speed (at most eight table rows), then judges it and
		// moves speed. At a table edge a step loop breaks early, its counter stays at 1, and the
		// single result is copied instead of blended.
		for (int iteration = 0; iteration < 12; iteration++)
		{
			int heightRow = heightIndex;
			// Speed is floored at 800 before every lookup.
			speed = FixedMath.Max(speed, Fixed.dda(800));
			int heightStep = 0;
			for (; heightStep < 2; heightStep++)
			{
				if (heightStep != 0)
				{
					if (heightRow == 15)
					{
						break;
					}
					heightRow++;
				}
				int curveRow = curveIndex;
				int curveStep = 0;
				for (; curveStep < 2; curveStep++)
				{
					if (curveStep != 0)
					{
						if (curveRow == 11)
						{
							break;
						}
						curveRow++;
					}
					int speedIndex = 0;
					// speedIndex stops at the first row whose next row has a slot-0 Restitution
					// that passes ddw against speed. Slot 0 Restitution acts as the row's speed
					// key, and 39 is the last row.
					for (; speedIndex < 39; speedIndex++)
					{
						if (Fixed.ddw(BallPhysics.HeightTable.Cells[heightRow][alternate ? 1 : 0][curveRow][speedIndex + 1][0].Restitution, speed))
						{
							break;
						}
					}
					int speedStep = 0;
					for (; speedStep < 2; speedStep++)
					{
						if (speedStep != 0)
						{
							if (speedIndex == 39)
							{
								break;
							}
							speedIndex++;
						}
						BallPhysics.SurfaceProfile[] row = BallPhysics.HeightTable.Cells[heightRow][alternate ? 1 : 0][curveRow][speedIndex];
						// Each row holds 32 profiles; bestSlot is the one with the least error.
						int bestSlot = -1;
						Fixed bestError = FixedFactory.him;
						int slot = 0;
						for (; slot < 32; slot++)
						{
							BallPhysics.SurfaceProfile entry = row[slot];
							Fixed error;
							// dmh scores entries by distance against their Drag..Spin range, and
							// by Threshold against friction, instead of by Grip. Outside the
							// range, the error grows with how far distance lies past the nearer
							// end, and a negative error is remapped through del(200, …).
							if (mode == DataMode.dmh)
							{
								if (Fixed.ddt(entry.Spin, -1))
								{
									error = Fixed.ddi(Fixed.ddj(friction, entry.Threshold), FixedMath.dbi(Fixed.ddj(distance, entry.Damping)));
								}
								else if (Fixed.ddv(distance, entry.Drag) && Fixed.ddy(distance, entry.Spin))
								{
									error = Fixed.ddk(FixedMath.Min(Fixed.ddj(distance, entry.Drag), Fixed.ddj(entry.Spin, distance)), 500);
								}
								else
								{
									if (Fixed.ddx(distance, entry.Drag))
									{
										CAssert.Check(Fixed.ddx(distance, entry.Damping), "");
										error = Fixed.ddj(Fixed.ddj(entry.Drag, distance), Fixed.dei(Fixed.ddj(CCourt.CourtAlleyOffset, friction), 15));
									}
									else
									{
										CAssert.Check(Fixed.ddw(distance, entry.Spin), "");
										CAssert.Check(Fixed.ddw(distance, entry.Damping), "");
										error = Fixed.ddj(Fixed.ddj(distance, entry.Spin), Fixed.dei(Fixed.ddj(CCourt.CourtAlleyOffset, friction), 5));
									}
									if (Fixed.ded(error, 0))
									{
										error = Fixed.del(200, error);
									}
								}
							}
							else
							{
								// Other modes score by how far Grip is from direction.
								error = FixedMath.dbi(Fixed.ddj(direction, entry.Grip));
							}
							if (bestSlot == -1 || Fixed.ddx(error, bestError))
							{
								bestSlot = slot;
								bestError = error;
							}
						}
						slot = ((bestSlot != -1) ? bestSlot : 0);
						int neighbor = -1;
						BallPhysics.SurfaceProfile first = row[slot];
						// neighbor is the adjacent slot on the side where Grip crosses direction,
						// so first and second bracket it. The two mirrored blocks handle
						// first.Grip on either side of direction, and slots 0 and 31 can only look
						// inward. In dmh, neighbor stays -1 and first is copied.
						if (mode != DataMode.dmh)
						{
							if (Fixed.ddy(row[slot].Grip, direction))
							{
								if (slot > 0 && slot < 31)
								{
									Fixed prevGrip = row[slot - 1].Grip;
									Fixed nextGrip = row[slot + 1].Grip;
									if (Fixed.ddx(prevGrip, first.Grip))
									{
										if (Fixed.ddw(nextGrip, first.Grip))
										{
											neighbor = slot + 1;
										}
									}
									else if (Fixed.ddw(nextGrip, first.Grip))
									{
										if (Fixed.ddw(Fixed.ddj(nextGrip, first.Grip), Fixed.ddj(prevGrip, first.Grip)))
										{
											neighbor = slot + 1;
										}
										else
										{
											neighbor = slot - 1;
										}
									}
									else
									{
										neighbor = slot - 1;
									}
								}
								else if (slot == 0)
								{
									if (Fixed.ddw(row[1].Grip, first.Grip))
									{
										neighbor = 1;
									}
								}
								else if (Fixed.ddw(row[30].Grip, first.Grip))
								{
									neighbor = 30;
								}
							}
							else if (slot > 0 && slot < 31)
							{
								Fixed prevGrip = row[slot - 1].Grip;
								Fixed nextGrip = row[slot + 1].Grip;
								if (Fixed.ddw(prevGrip, first.Grip))
								{
									if (Fixed.ddx(nextGrip, first.Grip))
									{
										neighbor = slot + 1;
									}
								}
								else if (Fixed.ddx(nextGrip, first.Grip))
								{
									if (Fixed.ddx(Fixed.ddj(nextGrip, first.Grip), Fixed.ddj(prevGrip, first.Grip)))
									{
										neighbor = slot + 1;
									}
									else
									{
										neighbor = slot - 1;
									}
								}
								else
								{
									neighbor = slot - 1;
								}
							}
							else if (slot == 0)
							{
								if (Fixed.ddx(row[1].Grip, first.Grip))
								{
									neighbor = 1;
								}
							}
							else if (Fixed.ddx(row[30].Grip, first.Grip))
							{
								neighbor = 30;
							}
						}
						if (neighbor != -1)
						{
							BallPhysics.SurfaceProfile second = row[neighbor];
							Fixed blend = FixedFactory.him;
							bool linear = true;
							bool swapped = false;
							// ConfigStore.dzi swaps slot and neighbor so that slot is the lower
							// index; swapped records that first is now the upper one.
							if (slot > neighbor)
							{
								ConfigStore.dzi<int>(ref slot, ref neighbor);
								swapped = true;
							}
							if (slot >= 1)
							{
								BallPhysics.SurfaceProfile before = row[slot - 1];
								BallPhysics.SurfaceProfile current = row[slot];
								BallPhysics.SurfaceProfile after = row[neighbor];
								Fixed deltaBefore = Fixed.ddj(current.Grip, before.Grip);
								Fixed deltaAfter = Fixed.ddj(after.Grip, current.Grip);
								// When Grip changes the same way across the three slots before, at
								// and after, blend follows a dbr power curve whose exponent comes
								// from the ratio of the two Grip steps. position is measured from
								// the lower slot, which is why the blend is complemented when
								// swapped.
								if ((Fixed.def(deltaBefore, 0) && Fixed.def(deltaAfter, 0)) || (Fixed.ded(deltaBefore, 0) && Fixed.ded(deltaAfter, 0)))
								{
									Fixed curvature = Fixed.ddp(FixedMath.dbp(Fixed.ddp(deltaBefore, Fixed.ddi(deltaBefore, deltaAfter))), FixedMath.dbp(FixedFactory.dey(50)));
									Fixed position = Fixed.ddp(Fixed.ddj(direction, current.Grip), Fixed.ddj(after.Grip, current.Grip));
									if (Fixed.deg(position, 0))
									{
										blend = FixedMath.dbr(position, curvature);
										linear = false;
										if (swapped)
										{
											blend = Fixed.del(1, blend);
										}
									}
								}
							}
							if (linear)
							{
								// Linear fallback: the fraction of the way from first.Grip to
								// second.Grip at which direction lies.
								blend = Fixed.ddp(Fixed.ddj(direction, first.Grip), Fixed.ddj(second.Grip, first.Grip));
							}
							PlayerController.BlendTrajectories(PlayerController.CellResults[speedStep], first, second, blend, mode);
							// After a curved blend, only Grip is redone with the clamped linear
							// fraction, so the blended Grip still tracks direction.
							if (!linear)
							{
								blend = Fixed.ddp(Fixed.ddj(direction, first.Grip), Fixed.ddj(second.Grip, first.Grip));
								blend = FixedMath.dbj(blend, FixedFactory.him, FixedFactory.hin);
								PlayerController.CellResults[speedStep].Grip = Fixed.ddi(Fixed.ddo(first.Grip, Fixed.del(1, blend)), Fixed.ddo(second.Grip, blend));
							}
						}
						else
						{
							PlayerController.CellResults[speedStep].CopyFrom(first);
						}
					}
					if (speedStep == 2)
					{
						// Both speed rows were filled, so they are blended by where speed falls
						// between their Restitution values.
						Fixed speedBlend = Fixed.ddp(Fixed.ddj(speed, PlayerController.CellResults[0].Restitution), Fixed.ddj(PlayerController.CellResults[1].Restitution, PlayerController.CellResults[0].Restitution));
						PlayerController.BlendTrajectories(PlayerController.ColumnResults[curveStep], PlayerController.CellResults[0], PlayerController.CellResults[1], speedBlend, mode);
					}
					else
					{
						PlayerController.ColumnResults[curveStep].CopyFrom(PlayerController.CellResults[0]);
					}
				}
				if (curveStep == 2)
				{
					// curveRow was advanced once, so Speeds[curveRow - 1] and Speeds[curveRow]
					// bracket curveAmount.
					Fixed curveBlend = Fixed.ddp(Fixed.ddj(curveAmount, BallPhysics.HeightTable.Speeds[curveRow - 1]), Fixed.ddj(BallPhysics.HeightTable.Speeds[curveRow], BallPhysics.HeightTable.Speeds[curveRow - 1]));
					PlayerController.BlendTrajectories(PlayerController.RowResults[heightStep], PlayerController.ColumnResults[0], PlayerController.ColumnResults[1], curveBlend, mode);
				}
				else
				{
					PlayerController.RowResults[heightStep].CopyFrom(PlayerController.ColumnResults[0]);
				}
			}
			if (heightStep == 2)
			{
				// heightRow was advanced once, so Height[heightRow - 1] and Height[heightRow]
				// bracket start.d.
				Fixed heightBlend = Fixed.ddp(Fixed.ddj(start.d, BallPhysics.HeightTable.Height[heightRow - 1]), Fixed.ddj(BallPhysics.HeightTable.Height[heightRow], BallPhysics.HeightTable.Height[heightRow - 1]));
				PlayerController.BlendTrajectories(PlayerController.BestCandidate, PlayerController.RowResults[0], PlayerController.RowResults[1], heightBlend, mode);
			}
			else
			{
				PlayerController.BestCandidate.CopyFrom(PlayerController.RowResults[0]);
			}
			// dmh returns the first lookup without any speed search.
			if (mode == DataMode.dmh)
			{
				break;
			}
			// candidate refers to the static BestCandidate object rather than a copy.
			BallPhysics.SurfaceProfile candidate = PlayerController.BestCandidate;
			Fixed clearance;
			// clearance is found at distance: first linearly between Damping and Spin, then, if
			// that falls below friction plus tolerance and Damping is positive, by a quadratic
			// through peak Threshold at apex Damping. Outside the Drag..Spin range, with a margin
			// of 8, it is -1.
			if (Fixed.deg(Fixed.ddj(distance, candidate.Drag), 8) && Fixed.deg(Fixed.ddj(candidate.Spin, distance), 8))
			{
				Fixed span = Fixed.ddp(Fixed.ddj(distance, candidate.Damping), Fixed.ddj(candidate.Spin, candidate.Damping));
				clearance = Fixed.ddj(candidate.Threshold, Fixed.ddo(span, Fixed.ddj(candidate.Threshold, CCourt.CourtAlleyOffset)));
				if (Fixed.ddx(clearance, Fixed.ddi(friction, tolerance)) && Fixed.def(candidate.Damping, 0))
				{
					Fixed apex = candidate.Damping;
					Fixed landing = candidate.Spin;
					Fixed baseHeight = BallPhysics.HeightTable.Height[heightRow];
					Fixed peak = candidate.Threshold;
					span = Fixed.ddp(Fixed.ddj(CCourt.CourtAlleyOffset, peak), Fixed.ddj(landing, apex));
					Fixed quadratic = Fixed.ddp(Fixed.ddj(span, Fixed.ddp(Fixed.ddj(peak, baseHeight), apex)), landing);
					Fixed linearTerm = Fixed.ddp(Fixed.ddi(Fixed.ddo(span, apex), Fixed.ddo(Fixed.ddp(Fixed.ddj(peak, baseHeight), apex), Fixed.ddj(landing, apex))), landing);
					clearance = Fixed.ddi(Fixed.ddi(Fixed.ddo(quadratic, FixedMath.dbn(Fixed.ddj(distance, apex))), Fixed.ddo(linearTerm, Fixed.ddj(distance, apex))), peak);
				}
			}
			else
			{
				clearance = Fixed.dda(-1);
			}
			bool accepted = false;
			// Without a target, a candidate is accepted when it has a real Spin, clears friction
			// plus tolerance, and meets the Threshold or Damping limit, plus the dmd band.
			// Acceptance on the first iteration ends the search with BestCandidate as it is. Later
			// acceptances save it to BestPath and halve the gap down to lowerBound.
			if (!Fixed.ddc(target) && Fixed.ddu(candidate.Spin, -1) && Fixed.ddv(clearance, Fixed.ddi(friction, tolerance)))
			{
				if (Fixed.ddx(candidate.Threshold, Fixed.ddi(thresholdBase, lift)) || Fixed.ddx(candidate.Damping, Fixed.ddo(candidate.Grip, FixedFactory.dey(25))))
				{
					if (mode != DataMode.dmd || (Fixed.ddw(candidate.Threshold, Fixed.ddi(start.d, Fixed.ddo(reach, FixedFactory.dey(50)))) && Fixed.ddw(candidate.Threshold, Fixed.ddi(friction, reach)) && Fixed.ddx(candidate.Threshold, minThreshold)))
					{
						if (iteration == 0)
						{
							break;
						}
						PlayerController.BestPath.CopyFrom(candidate);
						bestIndex = iteration;
						upperBound = speed;
						fallback = Fixed.dda(0);
						if (Fixed.ddc(pending))
						{
							lowerBound = pending;
						}
						if (Fixed.ddv(candidate.Threshold, target))
						{
							reachedTarget = true;
						}
						speed = Fixed.ddn(Fixed.ddi(speed, lowerBound), 1);
						accepted = true;
					}
				}
			}
			if (!accepted)
			{
				// With a target, speed is bisected between low and high. The Grip test against
				// 103% of direction lowers high. The Grip test against 95% or the Threshold test
				// against 120% of target raises low, or grows high by half once speed has reached
				// it. A Threshold under target lowers high. Otherwise the search stops, and
				// bestIndex -1 keeps this candidate.
				if (Fixed.ddc(target))
				{
					if (Fixed.ddw(candidate.Grip, Fixed.ddo(direction, FixedFactory.dey(103))))
					{
						high = speed;
						speed = Fixed.ddn(Fixed.ddi(speed, low), 1);
					}
					else if (Fixed.ddx(candidate.Grip, Fixed.ddo(direction, FixedFactory.dey(95))) || Fixed.ddw(candidate.Threshold, Fixed.ddo(target, FixedFactory.dey(120))))
					{
						if (Fixed.ddv(speed, high))
						{
							high = Fixed.ddo(high, FixedFactory.dey(150));
							speed = high;
						}
						else
						{
							low = speed;
							speed = Fixed.ddn(Fixed.ddi(speed, high), 1);
						}
					}
					else if (Fixed.ddx(candidate.Threshold, target))
					{
						high = speed;
						speed = Fixed.ddn(Fixed.ddi(speed, low), 1);
					}
					else
					{
						bestIndex = -1;
						break;
					}
				}
				else
				{
					// Without a target, the rejected speed becomes lowerBound. fallback remembers
					// a speed whose Grip is under 95% of direction while upperBound is above it,
					// and is restored as upperBound otherwise.
					lowerBound = speed;
					if (Fixed.ddx(candidate.Grip, Fixed.ddo(direction, FixedFactory.dey(95))) && Fixed.ddw(upperBound, speed))
					{
						fallback = speed;
					}
					else if (Fixed.ddc(fallback))
					{
						upperBound = fallback;
					}
					pending = Fixed.dda(0);
					// In dmd, a Threshold that fails the start.d or friction-plus-reach checks
					// lowers high and moves speed toward low through dbw by dey(8).
					if (mode == DataMode.dmd && (Fixed.ddx(candidate.Threshold, FixedMath.Min(Fixed.dda(175), Fixed.ddi(start.d, Fixed.ddo(reach, FixedFactory.dey(5))))) || Fixed.ddx(candidate.Threshold, Fixed.ddi(friction, Fixed.ddo(reach, FixedFactory.dey(75))))))
					{
						high = speed;
						speed = FixedMath.dbw(speed, low, FixedFactory.dey(8));
					}
					else
					{
						Fixed limit;
						if (mode == DataMode.dmd)
						{
							limit = minThreshold;
						}
						else
						{
							limit = Fixed.ddi(thresholdBase, lift);
						}
						// The listed Drag, Spin, Angle 3276 and speed 1500 conditions, or
						// Threshold and Damping at their limits, set upperBound and high to speed
						// scaled by dei(…, 2). This happens on the first iteration or while no
						// upperBound exists, and pending keeps that value so a later acceptance
						// can adopt it as lowerBound. Speed then moves to the midpoint with
						// upperBound.
						if ((Fixed.ddu(candidate.Drag, -1) && Fixed.ddv(Fixed.ddj(distance, candidate.Drag), tolerance) && Fixed.ddx(Fixed.ddj(candidate.Spin, distance), Fixed.ddo(tolerance, FixedFactory.dey(50))) && candidate.Angle > 3276 && Fixed.dee(speed, 1500)) || (Fixed.ddv(candidate.Threshold, limit) && Fixed.ddv(candidate.Damping, Fixed.ddo(candidate.Grip, FixedFactory.dey(25)))))
						{
							if (iteration == 0 || !Fixed.ddc(upperBound))
							{
								if (iteration != 0 && !Fixed.ddc(upperBound))
								{
									pending = Fixed.dei(speed, 2);
								}
								high = (upperBound = Fixed.dei(speed, 2));
								fallback = speed;
							}
						}
						speed = Fixed.ddn(Fixed.ddi(speed, upperBound), 1);
					}
				}
				// A rejected candidate whose range still contains distance becomes BestPath when
				// there is no target, no saved path, or no saved path reaching target. It also
				// does so when it reaches target with Grip nearer direction than the saved one.
				if (Fixed.ddw(distance, candidate.Drag) && Fixed.ddx(distance, candidate.Spin))
				{
					if (!Fixed.ddc(target) || bestIndex == -1 || !reachedTarget || (Fixed.ddv(candidate.Threshold, target) && Fixed.ddx(FixedMath.dbi(Fixed.ddj(candidate.Grip, direction)), FixedMath.dbi(Fixed.ddj(PlayerController.BestPath.Grip, direction)))))
					{
						PlayerController.BestPath.CopyFrom(candidate);
						bestIndex = iteration;
						if (Fixed.ddv(candidate.Threshold, target))
						{
							reachedTarget = true;
						}
					}
				}
			}
			// ScratchCandidate keeps a copy of each iteration's candidate.
			PlayerController.ScratchCandidate.CopyFrom(candidate);
		}
		// A saved path replaces the last candidate. Otherwise the return is the final candidate,
		// or the first one when it was accepted at once.
		if (bestIndex != -1)
		{
			PlayerController.BestCandidate.CopyFrom(PlayerController.BestPath);
		}
		PlayerController.LastGap = curveAmount.dde();
		// Duration acts as a turn of the horizontal offset. With both lift and curve set it is
		// forced to -910; it is negated for a positive curve and halved in dmd, then shifted right
		// by 4 to index dex and Sin. For example, -910 >> 4 is -57, and a positive curve gives 910
		// >> 4 = 56; in dmd, 910 >> 1 is 455 and 455 >> 4 is 28.
		if (Fixed.ddc(lift) && Fixed.ddc(curve))
		{
			PlayerController.BestCandidate.Duration = -910;
		}
		int angleIndex;
		if (PlayerController.BestCandidate.Duration != 0)
		{
			CAssert.Check(Fixed.ddc(curve), "");
			if (Fixed.def(curve, 0))
			{
				PlayerController.BestCandidate.Duration *= -1;
			}
			if (mode == DataMode.dmd)
			{
				PlayerController.BestCandidate.Duration >>= 1;
			}
			angleIndex = PlayerController.BestCandidate.Duration >> 4;
			offset = new FixedVector(Fixed.ddj(Fixed.ddo(offset.x, FixedFactory.dex(angleIndex)), Fixed.ddo(offset.y, FixedFactory.Sin(angleIndex))), Fixed.ddi(Fixed.ddo(offset.x, FixedFactory.Sin(angleIndex)), Fixed.ddo(offset.y, FixedFactory.dex(angleIndex))), Fixed.dda(0));
		}
		CAssert.Check(Fixed.deg(PlayerController.BestCandidate.Restitution, 400), "");
		// Angle >> 4 indexes dex and Sin. The dex value times Restitution scales the possibly
		// rotated offset for x and y, and the Sin value times Restitution gives z.
		angleIndex = PlayerController.BestCandidate.Angle >> 4;
		velocity = new FixedVector(Fixed.ddo(Fixed.ddo(FixedFactory.dex(angleIndex), PlayerController.BestCandidate.Restitution), offset.x), Fixed.ddo(Fixed.ddo(FixedFactory.dex(angleIndex), PlayerController.BestCandidate.Restitution), offset.y), Fixed.ddo(FixedFactory.Sin(angleIndex), PlayerController.BestCandidate.Restitution));
		return PlayerController.BestCandidate;
	}

	/// <summary>
	/// Runs PlanShot for state and hands the result to the ball. Mode dmj means state.Hand is used;
	/// any other mode is written into state.Hand. Through the refs, state.Discipline and
	/// state.Endurance receive the adjusted landing point and ball.ShotSpeed receives the launch
	/// velocity. The lift and curve passed to ball.PlanShot are those adjusted by PlanShot and
	/// ApplyBoundsCorrection.
	/// </summary>
	internal BallPhysics.SurfaceProfile Simulate(PlayerState state, Fixed power, Fixed lift, Fixed curve, DataMode mode = DataMode.dmj)
	{
		BallPhysics ball = PlayerController.Court.Ball2;
		if (mode == DataMode.dmj)
		{
			mode = state.Hand;
		}
		else
		{
			state.Hand = mode;
		}
		// The inputs are recorded through dde before planning, because PlanShot rewrites the state
		// fields it receives by reference; LastSeed is taken from ShotStart at the same point.
		PlayerController.LastStartX = state.Discipline.dde();
		PlayerController.LastStartY = state.Endurance.dde();
		PlayerController.LastTargetX = power.dde();
		PlayerController.LastTargetY = lift.dde();
		PlayerController.LastSpeed = curve.dde();
		PlayerController.LastPrecision = state.Precision.dde();
		PlayerController.LastShotType = state.Inventory;
		PlayerController.LastMode = mode;
		PlayerController.LastSeed = FixedFactory.dfe(ref ball.ShotStart);
		// Once the ball has bounced, ignoreHeading skips the HeadingLimit branch. The final false
		// keeps jitter random, and IsCaptain selects the alternate table variant.
		BallPhysics.SurfaceProfile profile = this.PlanShot(ball.ShotStart, out ball.ShotSpeed, ref state.Discipline, ref state.Endurance, power, ref lift, ref curve, state.Inventory, state.Precision, mode, state.IsCaptain, ball.BounceCount != 0, false);
		// Correction runs before ball.PlanShot so the ball receives the corrected lift and curve;
		// IsCaptain also sets the Effect2 value.
		this.ApplyBoundsCorrection(state, ref ball.ShotSpeed, ref lift, ref curve, PlayerController.Anchor3.Top);
		ball.PlanShot(lift, curve, true, (Effect2)(state.IsCaptain ? 1 : 0));
		return profile;
	}

	/// <summary>
	/// CurrentState is set from Anchor2 first, then ComputeSpawnPosition writes OutputState.
	/// </summary>
	internal void ResetToInitial()
	{
		this.CurrentState = this.Anchor2;
		this.ComputeSpawnPosition(out this.OutputState, false);
	}
}
