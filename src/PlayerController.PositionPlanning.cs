/*
 * Plans where an AI-driven player should stand while the ball is rolling and rolls the related
 * random shot decisions. PlanPosition is the entry point: it copies the ball's RollStart into the
 * shared PlayerState, classifies the hit from Court.CounterBuffer[1], and picks the receiving
 * player. It then calls ComputeTarget to fill state.Mood, which ShouldAdvance and PlaceOnLineAt
 * both read, so that call must come first. ShouldAdvance picks one of two branches that write
 * this.Anchor. When the own side's flag is set, partner anchors are also written. The Roll*
 * methods compare CGameTe.RandomHb() against a chance built from attributes, zone history and
 * coaching bonuses.
 */
using System;
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Evaluates one Fixed.ddw test of the state's Pos.y term against a bound built from 1389, the
	/// state's Control, Court.CourtZone03 and BaseSpeed; it reads nothing else.
	/// </summary>
	internal bool IsDeepPosition(PlayerState state)
	{
		return Fixed.ddw(FixedMath.dbi(state.Pos.y), Fixed.ddi(Fixed.del(1389, Fixed.dei(state.Control, 200)), Fixed.dei(Court.CourtZone03, BaseSpeed)));
	}

	/// <summary>
	/// Scores whether this player should move up rather than hold back, combining random draws,
	/// style tables, zone history and coaching. It returns true at the end only if PosY combined
	/// with the score passes the 1189 test. state.Mood must already be filled by ComputeTarget,
	/// because it is used to measure the gap to the opponent's spawn.
	/// </summary>
	internal bool ShouldAdvance(PlayerState state)
	{
		// Past the 1389 mark the player never advances, whatever the rest of the score would say.
		if (Fixed.deg(FixedMath.dbi(this.PosY), 1389))
		{
			return false;
		}
		// The two defensive action kinds also block the early true below and add a 600 term to the
		// score near the end.
		bool defensive = this.Action == PhaseKind.dou || this.Action == PhaseKind.dor;
		Fixed limit = Fixed.dda(690);
		// Kit is dol when CounterBuffer[1] was 2 or 3, and that case moves the early-advance
		// threshold by 200.
		if (state.Kit == HitKind.dol)
		{
			limit = Fixed.ddl(limit, 200);
		}
		if (Fixed.ddx(FixedMath.dbi(this.PosY), limit) && !defensive)
		{
			return true;
		}
		// The early returns above run before any random draw, so those cases are decided without
		// consuming CGameTe.RandomHb().
		if (Fixed.def(FixedMath.dbi(state.Endurance), 1250) || Fixed.def(FixedMath.dbi(state.Discipline), 600))
		{
			return false;
		}
		BallPhysics ball = Court.Ball2;
		// state.Age comes from GetReceiverIndex, so the opponent here is the player expected to
		// receive the ball.
		PlayerController opponent = Court.Players[state.Age];
		FixedVector ownSpawn;
		this.ComputeSpawnPosition(out ownSpawn, false);
		FixedVector opponentSpawn;
		opponent.ComputeSpawnPosition(out opponentSpawn, true);
		Fixed gap = FixedVector.cqz(opponentSpawn, state.Mood).crh();
		Fixed margin = state.IsRetired ? FixedFactory.dey(125) : FixedFactory.dey(HalfRange);
		// Style fsg combined with a retired attack replaces the 125 or HalfRange margin with a
		// plain 1.
		if (this.IsStyle(PlayStyle.fsg) && state.IsRetired)
		{
			margin = Fixed.dda(1);
		}
		Fixed score = Fixed.ddo(Fixed.ddo(Fixed.ddi(FixedFactory.dey(HalfRange), CGameTe.RandomHb()), gap), margin);
		Fixed weight = Fixed.ddo(this.Attributes[31], FixedFactory.hio);
		score = Fixed.ddj(score, FixedMath.Max(FixedFactory.him, Fixed.ddp(Fixed.dei(Fixed.ddl(FixedMath.dbi(this.PosY), 1189), 2), styleOffsets[(int)this.Bank.Style])));
		weight = Fixed.ddo(weight, Fixed.ddj(styleScales[(int)this.Bank.Style], FixedFactory.dey(75)));
		// The opposite side's flag is read here; the own side's flag is read further down into
		// doubles.
		if (Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1])
		{
			weight = Fixed.ddn(weight, 1);
		}
		if (this.Action == PhaseKind.dot && Fixed.def(FixedMath.dbi(state.Endurance), 939))
		{
			score = Fixed.ddi(score, Fixed.ddm(Fixed.ddk(this.Attributes[AnchorIndex], 100), 1));
		}
		else if (state.IsRetired)
		{
			weight = Fixed.ddo(weight, this.IsStyle(PlayStyle.fsg) ? FixedFactory.dey(BaseSpeed) : Fixed.dda(2));
		}
		score = Fixed.ddo(score, Fixed.ddo(styleScales[(int)this.Bank.Style], Fixed.dem(1, weight)));
		score = Fixed.ddj(score, Fixed.deh(MaxSpeed, weight));
		// The own side's flag selects the branch. When it is clear, the term depends on the
		// opponent's spawn depth, taking an extra factor of 175 past 640, and on a fresh random
		// draw. When it is set, the term is a constant 128.
		bool doubles = Court.FlagsPerPlayer[this.CourtSlot & 1];
		if (!doubles)
		{
			Fixed distance = Fixed.del(1089, FixedMath.dbi(opponentSpawn.y));
			if (Fixed.ded(FixedMath.dbi(opponentSpawn.y), 640))
			{
				distance = Fixed.ddo(distance, FixedFactory.dey(175));
			}
			score = Fixed.ddj(score, Fixed.dek(Fixed.ddo(Fixed.dem(1, CGameTe.RandomHb()), distance), 4));
		}
		else
		{
			score = Fixed.ddk(score, 128);
		}
		// A Cost that passes the test against 1 on a non-retired attack, outside animation bky,
		// takes the BaseSpeed offset. Otherwise fsg style takes 100 and every other style takes
		// 75.
		if (!state.IsRetired && this.Actor.CurrentKind != global::AnimId.bky && Fixed.deg(this.Cost, 1))
		{
			score = Fixed.ddl(score, BaseSpeed);
		}
		else if (this.IsStyle(PlayStyle.fsg))
		{
			score = Fixed.ddl(score, 100);
		}
		else
		{
			score = Fixed.ddl(score, 75);
		}
		// The sign test on CursorPose.y times Physics picks the scale: AnimOffset on one side, 5
		// on the other.
		if (Fixed.def(this.CursorPose.y * this.Physics, 0))
		{
			score = Fixed.ddj(score, Fixed.dei(this.CursorPose.y * this.Physics, AnimOffset));
		}
		else
		{
			score = Fixed.ddj(score, Fixed.dei(this.CursorPose.y * this.Physics, 5));
		}
		score = Fixed.ddj(score, Fixed.ddn(FixedMath.Max(FixedFactory.him, Fixed.ddl(FixedMath.dbi(ownSpawn.x), 100)), 1));
		// The lateral term relates the roll start x (Discipline) to the ball's current x. The test
		// on ball-to-player offset times lateral picks which of the two formulas below adjusts the
		// score.
		Fixed lateral = Fixed.ddj(state.Discipline, ball.PositionX);
		if (Fixed.deg(Fixed.ddo(Fixed.ddj(ball.PositionX, this.PosX), lateral), 0))
		{
			score = Fixed.ddi(score, Fixed.del(MaxSpeed, Fixed.dei(FixedMath.Max(FixedFactory.him, FixedMath.dbi(Fixed.ddl(FixedMath.dbi(lateral), MaxSpeed))), 2)));
		}
		else
		{
			score = Fixed.ddi(score, Fixed.del(100, Fixed.ddo(FixedMath.Min(Fixed.dda(350), FixedMath.dbi(lateral)), FixedFactory.dey(BaseSpeed))));
		}
		Fixed[] zones = Court.LeftZones[this.CourtSlot & 1].Values;
		// Zone history is used only when the own side's flag is clear. zones[16] both gates the
		// block and, through Min with hin, caps how much the trend weighs. zones[18] does the same
		// for the recent entry blended with neutralValue.
		if (!doubles && Fixed.ddc(zones[16]))
		{
			Fixed trend = Fixed.ddp(zones[BlendMedium], zones[16]);
			Fixed expected = neutralValue;
			if (Fixed.ddc(zones[18]))
			{
				Fixed recent = Fixed.ddp(zones[AnchorIndex], zones[18]);
				Fixed blend = FixedMath.Min(FixedFactory.hin, Fixed.ddn(zones[18], 1));
				expected = Fixed.ddi(Fixed.ddo(recent, blend), Fixed.ddo(expected, Fixed.del(1, blend)));
			}
			trend = Fixed.ddj(trend, expected);
			// The two branches fold a trend on either side of zero through dbs with neutralValue,
			// so it comes out signed, then scale it by 80.
			if (Fixed.deg(trend, 0))
			{
				trend = Fixed.dei(FixedMath.dbs(Fixed.ddp(trend, Fixed.del(1, neutralValue))), 80);
			}
			else
			{
				trend = Fixed.dei(Fixed.ddf(FixedMath.dbs(Fixed.ddp(Fixed.ddf(trend), neutralValue))), 80);
			}
			score = Fixed.ddi(score, Fixed.ddo(trend, FixedMath.Min(FixedFactory.hin, Fixed.ddn(zones[16], 1))));
		}
		score = Fixed.ddo(score, styleOffsets[(int)this.Bank.Style]);
		score = Fixed.ddj(score, Fixed.dem(ForceScales[(int)this.Bank.Style], Fixed.deh(ForceOffsets[(int)this.Bank.Style], CGameTe.RandomHb())));
		// The fom coaching bonus feeds dbx with the bounds -1500 and 1500.
		score = Fixed.ddi(score, FixedMath.dbx(FixedFactory.him, Fixed.dda(-1500), Fixed.dda(1500), Fixed.deh(this.GetCoachingBonus(AbilityKind.fom), FixedFactory.hio)));
		if (defensive)
		{
			score = Fixed.ddl(score, 600);
		}
		// Only on this side of zero does the hit kind rescale the score: dol by a factor of 60,
		// dom by 80. Kind dok leaves it unchanged.
		if (Fixed.ded(score, 0))
		{
			if (state.Kit == HitKind.dol)
			{
				score = Fixed.ddo(score, FixedFactory.dey(60));
			}
			else if (state.Kit == HitKind.dom)
			{
				score = Fixed.ddo(score, FixedFactory.dey(80));
			}
		}
		if (Fixed.ded(Fixed.ddj(FixedMath.dbi(this.PosY), score), 1189))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Fills state.Mood, the aim point that later steps position against, from the roll start held
	/// in Discipline and Endurance. Mood.d is always zeroed first.
	/// </summary>
	internal void ComputeTarget(PlayerState state)
	{
		PlayerController receiver = Court.Players[state.Age];
		BallPhysics ball = Court.Ball2;
		state.Mood.d = Fixed.dda(0);
		// If the receiver passes this depth test against the roll start, Mood.y is set from a 200
		// offset bounded by BaseSpeed. Mood.x is then interpolated along the line from the ball's
		// x to the roll-start x, using the ratio of the two y distances measured from
		// ball.CourtMode.
		if (Fixed.ddx(FixedMath.dbi(receiver.PosY), Fixed.ddl(FixedMath.dbi(state.Endurance), 100)))
		{
			state.Mood.y = FixedMath.Max(FixedFactory.dew(BaseSpeed), Fixed.ddl(FixedMath.dbi(state.Endurance), 200)) * receiver.Physics;
			Fixed ratio = Fixed.ddp(Fixed.ddj(state.Mood.y, ball.CourtMode), Fixed.ddj(state.Endurance, ball.CourtMode));
			state.Mood.x = Fixed.ddi(Fixed.ddo(state.Discipline, ratio), Fixed.ddo(ball.PositionX, Fixed.del(1, ratio)));
			return;
		}
		// Otherwise the aim starts at the roll start and is shifted by a drift built from
		// ShotSpeed at factor 66 and Friction, scaled by a CourtZone03-dependent term.
		state.Mood.x = state.Discipline;
		state.Mood.y = state.Endurance;
		FixedVector drift = FixedVector.crd(FixedVector.crd(ball.ShotSpeed, FixedFactory.dey(66)), ball.Friction);
		Fixed scale = Fixed.ddj(FixedFactory.dey(AnimOffset), Fixed.ddo(Court.CourtZone03, FixedFactory.dfa(125)));
		state.Mood = FixedVector.cqy(state.Mood, FixedVector.crd(drift, scale));
	}

	/// <summary>
	/// Same as PlaceOnLineAt with a BaseSpeed limit; only the shallow call in PlanPosition uses it.
	/// </summary>
	internal void PlaceOnLine(PlayerState state, bool deep)
	{
		this.PlaceOnLineAt(state, deep, Fixed.dda(BaseSpeed));
	}

	/// <summary>
	/// Sets this.Anchor relative to Mood and the two line marks at ±line. In the simple branch only
	/// Anchor.x is written, from the existing Anchor.y, so callers must set Anchor.y before
	/// calling. Whichever side the anchor ends on, the matching sweet spot scaled by Physics is
	/// added.
	/// </summary>
	internal void PlaceOnLineAt(PlayerState state, bool deep, Fixed limit)
	{
		// The line mark is CCourt.ActiveLineMark when the opposite side's flag is set and
		// CCourt.BaseStep otherwise.
		Fixed line = Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep;
		PlayerController receiver = Court.Players[state.Age];
		Fixed depth = Fixed.dda(this.Physics * (deep ? 1039 : 865));
		// Each helper vector runs from Mood to one line mark. Its y uses 1189 times Physics when
		// Mood.x is already beyond that mark, and the deep or shallow depth otherwise.
		FixedVector left = new FixedVector(Fixed.ddj(Fixed.ddf(line), state.Mood.x), Fixed.ddj(Fixed.ddx(state.Mood.x, Fixed.ddf(line)) ? FixedFactory.dew(1189 * this.Physics) : depth, state.Mood.y), Fixed.dda(0));
		FixedVector right = new FixedVector(Fixed.ddj(line, state.Mood.x), Fixed.ddj(Fixed.ddw(state.Mood.x, line) ? FixedFactory.dew(1189 * this.Physics) : depth, state.Mood.y), Fixed.dda(0));
		left.crj();
		right.crj();
		FixedVector bisector = FixedVector.cqy(left, right);
		if (!deep || (Fixed.ddx(FixedMath.dbi(receiver.PosY), Fixed.ddl(FixedMath.dbi(state.Endurance), 100)) && !Court.FlagsPerPlayer[this.CourtSlot & 1]))
		{
			this.Anchor.x = Fixed.ddi(Fixed.ddp(Fixed.ddo(Fixed.ddj(this.Anchor.y, state.Mood.y), bisector.x), bisector.y), state.Mood.x);
			this.Anchor.x = Fixed.ddi(this.Anchor.x, (deep ? this.BackSweetSpot : this.ForwardSweetSpot) * this.Physics);
			return;
		}
		// On the deep path the target y is formed from the current PosY and the limit with factors
		// 33 and 66, then held at limit times Physics if it goes past it.
		FixedVector target = new FixedVector(Fixed.dda(0), Fixed.ddi(Fixed.ddo(this.PosY, FixedFactory.dey(33)), Fixed.ddo(limit, FixedFactory.dey(66)) * this.Physics), Fixed.dda(0));
		if (Fixed.ddx(target.y * this.Physics, limit))
		{
			target.y = limit * this.Physics;
		}
		target.x = Fixed.ddi(Fixed.ddp(Fixed.ddo(Fixed.ddj(target.y, state.Mood.y), bisector.x), bisector.y), state.Mood.x);
		// When the new target y sits far enough from the old Anchor.y by the test against 100,
		// SolveApproachTime refines the target in place. It is given the ball's remaining bounce
		// time and this player's own spawn position.
		if (Fixed.def(FixedMath.dbi(Fixed.ddj(target.y, this.Anchor.y)), 100))
		{
			BallPhysics ball = Court.Ball2;
			Fixed time = Fixed.ddj(ball.BounceTime, ball.StepClock);
			Fixed arrival;
			FixedVector spawn;
			this.ComputeSpawnPosition(out spawn, false);
			this.SolveApproachTime(ref target, time, ref spawn, out arrival, PlayerController.Direction2.Low);
		}
		this.Anchor = target;
		this.Anchor.x = Fixed.ddi(this.Anchor.x, this.BackSweetSpot * this.Physics);
	}

	/// <summary>
	/// Returns an integer depth clamped between the style minimum and 640. Example: a ddb result of
	/// 300 gives 700 − 300 = 400. If the player is past 640, or the partner at slot ^ 2 is past it
	/// when the opposite side's flag is set, the result is raised to the floor of 500, or 400 when
	/// not strict.
	/// </summary>
	internal int GetCoverDepth(PlayerController other, bool strict = true)
	{
		int depth = UnityEngine.Mathf.Clamp(700 - UnityEngine.Mathf.Abs(Fixed.ddb(other.PosY)), strict ? BaseSpeed : FullTurn, 640);
		if (Fixed.ded(FixedMath.dbi(other.PosY), 640) || (Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1] && Fixed.ded(FixedMath.dbi(Court.Players[other.CourtSlot ^ 2].PosY), 640)))
		{
			int floor = 500;
			if (!strict)
			{
				floor -= 100;
			}
			depth = UnityEngine.Mathf.Max(depth, floor);
		}
		return depth;
	}

	/// <summary>
	/// Runs one planning pass for this player and, when the own side's flag is set, for its
	/// partner. The idle exit happens before any state is written. After that, the fields reset
	/// here, lastDepth and the anchors carry into later passes.
	/// </summary>
	internal void PlanPosition()
	{
		BallPhysics ball = Court.Ball2;
		Fixed line = Court.FlagsPerPlayer[this.CourtSlot & 1 ^ 1] ? CCourt.ActiveLineMark : CCourt.BaseStep;
		// The pass is abandoned through EnterIdle(true) when playState is etb, when the roll-start
		// y and PosY fail the sign test together, or when the roll-start x lies outside the line
		// mark widened by 125.
		if (this.playState == ClassKind.etb || Fixed.def(Fixed.ddo(ball.RollStart.y, this.PosY), 0) || Fixed.ddw(FixedMath.dbi(ball.RollStart.x), Fixed.ddk(line, 125)))
		{
			this.EnterIdle(true);
			return;
		}
		PlayerState state = ActiveBody;
		bool partnerPlaced = false;
		SavedDepth = this.ActionIndex;
		SavedKind = this.CurrentAttack;
		this.ControlFlags = ShotFlags.esb;
		this.reachDistance = Fixed.dda(0);
		this.ForwardBound = (this.BackwardBound = Fixed.dda(75));
		state.Discipline = ball.RollStart.x;
		state.Endurance = ball.RollStart.y;
		state.Age = this.GetReceiverIndex();
		// The hit kind depends only on CounterBuffer[1]: 2 or 3 gives dol, 4 gives dom, and any
		// other value, including 0 or 1, gives dok.
		if (Court.CounterBuffer[1] == 2 || Court.CounterBuffer[1] == 3)
		{
			state.Kit = HitKind.dol;
		}
		else if (Court.CounterBuffer[1] == 4)
		{
			state.Kit = HitKind.dom;
		}
		else
		{
			state.Kit = HitKind.dok;
		}
		state.IsRetired = (this.CurrentAttack == PhaseKind.dor || this.CurrentAttack == PhaseKind.doq || this.CurrentAttack == PhaseKind.dop);
		this.ComputeTarget(state);
		PlayerController receiver = Court.Players[state.Age];
		if (this.ShouldAdvance(state))
		{
			int cover = this.GetCoverDepth(receiver, true);
			// lastDepth persists between passes. Beyond 550 it is pinned there. Otherwise a value
			// that passes the ddt test against 0 (the non-advance branch stores 0) is reseeded
			// from PosY. It is then pushed out by 125 from the larger of PosY and itself, and it
			// never drops below the cover depth for Anchor.y.
			if (Fixed.def(FixedMath.dbi(this.PosY), 550))
			{
				this.lastDepth = Fixed.dda(550);
				this.Anchor.y = this.lastDepth * this.Physics;
			}
			else
			{
				if (Fixed.ddt(this.lastDepth, 0))
				{
					this.lastDepth = FixedMath.dbi(this.PosY);
				}
				this.lastDepth = Fixed.ddl(FixedMath.Max(FixedMath.dbi(this.PosY), this.lastDepth), 125);
				this.Anchor.y = FixedMath.Max(new Fixed(cover), this.lastDepth) * this.Physics;
			}
			this.PlaceOnLineAt(state, true, Fixed.dda(cover));
			if (!Court.FlagsPerPlayer[this.CourtSlot & 1])
			{
				if (Fixed.ddx(FixedMath.dbi(receiver.PosY), Fixed.ddl(FixedMath.dbi(state.Endurance), 100)))
				{
					// Without a partner, a receiver short of the roll start pulls the anchor back
					// toward the current PosX, weighting the anchor by 80 and PosX by 20.
					this.Anchor.x = Fixed.ddi(Fixed.ddo(this.Anchor.x, FixedFactory.dey(80)), Fixed.ddo(this.PosX, FixedFactory.dey(20)));
				}
			}
			else
			{
				// With a partner, the anchor is forced to at least 175 or at most −175. The side
				// is chosen from the partner's x sign and a 125 margin, so the two players split
				// the court.
				PlayerController partner = Court.Players[this.CourtSlot ^ 2];
				Fixed previousX = this.Anchor.x;
				if (Fixed.ded(partner.PosX, 0))
				{
					if (Fixed.ddx(this.PosX, Fixed.ddk(partner.PosX, 125)))
					{
						this.Anchor.x = FixedMath.Min(Fixed.dda(-175), this.Anchor.x);
					}
					else
					{
						this.Anchor.x = FixedMath.Max(Fixed.dda(175), this.Anchor.x);
					}
				}
				else if (Fixed.ddw(this.PosX, Fixed.ddl(partner.PosX, 125)))
				{
					this.Anchor.x = FixedMath.Max(Fixed.dda(175), this.Anchor.x);
				}
				else
				{
					this.Anchor.x = FixedMath.Min(Fixed.dda(-175), this.Anchor.x);
				}
				// If that forcing moved the anchor across the centre (the product with previousX
				// fails the ded test against 0) and the partner sits deeper than this anchor by
				// 200, the partner is moved to the same depth on the opposite side. partnerPlaced
				// then stops the final block from overwriting it.
				if (Fixed.ded(Fixed.ddo(previousX, this.Anchor.x), 0) && Fixed.ddx(FixedMath.dbi(partner.Anchor.y), Fixed.ddk(FixedMath.dbi(this.Anchor.y), 200)))
				{
					partner.Anchor.y = this.Anchor.y;
					partner.Anchor.x = Fixed.dda(Fixed.ded(this.Anchor.x, 0) ? FullTurn : -256);
					if (Fixed.ddw(FixedMath.dbi(previousX), FixedMath.dbi(partner.Anchor.x)))
					{
						partner.Anchor.x = previousX;
					}
					partnerPlaced = true;
				}
			}
		}
		else
		{
			this.lastDepth = Fixed.dda(0);
			// Holding back: the depth starts from 1189 and SwingTime. Defensive actions move it by
			// BaseSpeed and widen the spread from 125 to 350. Action dos uses SwingTime with a
			// factor of 2 instead.
			Fixed baseDepth = Fixed.dem(1189, this.SwingTime);
			Fixed spread = Fixed.dda(125);
			if (this.Action == PhaseKind.dou || this.Action == PhaseKind.dor)
			{
				baseDepth = Fixed.ddk(baseDepth, BaseSpeed);
				spread = Fixed.dda(350);
			}
			else if (this.Action == PhaseKind.dos)
			{
				baseDepth = Fixed.dem(1189, Fixed.dek(this.SwingTime, 2));
			}
			// The 35/65 mix of PosY and the base depth goes through dbj, bounded by the base depth
			// minus and plus the spread.
			this.Anchor.y = FixedMath.dbj(Fixed.ddi(Fixed.ddo(FixedFactory.dey(35), this.PosY) * this.Physics, Fixed.ddo(FixedFactory.dey(65), baseDepth)), Fixed.ddj(baseDepth, spread), Fixed.ddi(baseDepth, spread));
			this.Anchor.y = this.Anchor.y * this.Physics;
			if (!Court.FlagsPerPlayer[this.CourtSlot & 1])
			{
				this.PlaceOnLine(state, false);
				// Singles placement keeps the PlaceOnLine x only partly, through dbw with PosX and
				// 925. It then adds a random offset that shrinks as Attributes[32] grows. The
				// jitter sign is flipped to follow the anchor's side.
				this.Anchor.x = FixedMath.dbw(this.PosX, this.Anchor.x, FixedFactory.dfa(925));
				Fixed skill = Fixed.ddo(this.Attributes[32], FixedFactory.hio);
				Fixed jitter = CGameTe.RandomHb();
				jitter = Fixed.ddm(FixedMath.dbr(jitter, Fixed.ddi(FixedFactory.dey(HalfRange), skill)), 1);
				if (Fixed.def(this.Anchor.x, 0))
				{
					jitter = Fixed.dei(jitter, -1);
				}
				this.Anchor.x = Fixed.ddi(this.Anchor.x, Fixed.ddo(Fixed.dei(Fixed.ddj(FixedFactory.dey(120), Fixed.ddo(skill, FixedFactory.dey(40))), 40), jitter));
			}
			else
			{
				PlayerController partner = Court.Players[this.CourtSlot ^ 2];
				// The partnered player takes FullTurn or −256 opposite the partner's anchor, and
				// flips when its own x and that anchor disagree and it is not the wider of the
				// pair.
				this.Anchor.x = Fixed.dda(Fixed.ded(partner.Anchor.x, 0) ? FullTurn : -256);
				if (Fixed.ded(Fixed.ddo(this.PosX, this.Anchor.x), 0))
				{
					if ((Fixed.ded(this.PosX, 0) && Fixed.ddx(this.PosX, partner.PosX)) || (Fixed.def(this.PosX, 0) && Fixed.ddw(this.PosX, partner.PosX)))
					{
						this.Anchor.x = Fixed.dei(this.Anchor.x, -1);
					}
				}
			}
		}
		this.ActionCost = 0;
		if (Court.FlagsPerPlayer[this.CourtSlot & 1])
		{
			PlayerController partner = Court.Players[this.CourtSlot ^ 2];
			// On a dor or dou attack the partner always goes to depth 1389 on the other side and
			// the pass ends, ignoring partnerPlaced.
			if (this.CurrentAttack == PhaseKind.dor || this.CurrentAttack == PhaseKind.dou)
			{
				partner.Anchor.x = Fixed.dda(Fixed.ded(this.Anchor.x, 0) ? FullTurn : -256);
				partner.Anchor.y = Fixed.dda(1389 * this.Physics);
				return;
			}
			if (!partnerPlaced)
			{
				bool open = true;
				// Only a partner already deeper than 1829 by the HalfRange factor is reconsidered.
				// Otherwise it is sent to 1264.
				if (Fixed.ddx(FixedMath.dbi(partner.PosY), Fixed.deh(1829, FixedFactory.dey(HalfRange))))
				{
					if (Fixed.ded(FixedMath.dbi(this.PosY), 440))
					{
						open = Fixed.ded(FixedMath.dbi(partner.PosY), 340);
					}
					else
					{
						// Projects the ball's path to the partner's depth. A crossing point past
						// HalfRange is treated as 0. open is cleared if a rival on the other side
						// (slots 1 and 3 when CourtSlot is 0) matches that point under dbl and
						// sits inside 640.
						Fixed ratio = Fixed.ddp(Fixed.del(0, ball.CourtMode), Fixed.ddj(Fixed.deh(-1829, FixedFactory.dey(HalfRange)) * this.Physics, ball.CourtMode));
						Fixed crossX = Fixed.ddi(Fixed.ddo(Fixed.ddj(state.Discipline, ball.PositionX), ratio), ball.PositionX);
						if (Fixed.ded(crossX, HalfRange))
						{
							crossX = Fixed.dda(0);
						}
						for (int index = (this.CourtSlot ^ 1) & 1; index < 4; index += 2)
						{
							PlayerController rival = Court.Players[index];
							if (FixedMath.dbl(crossX, rival.PosX) && Fixed.ded(FixedMath.dbi(rival.PosY), 640))
							{
								open = false;
								break;
							}
						}
					}
					// Example: a non-strict cover depth of 400 against a closed lane gives
					// Max(400, 540) = 540, which is then scaled by the partner's Physics.
					partner.Anchor.y = Fixed.dda(UnityEngine.Mathf.Max(this.GetCoverDepth(Court.Players[(this.CourtSlot ^ 1) & 1], false), open ? FullTurn : 540) * partner.Physics);
				}
				else
				{
					partner.Anchor.y = Fixed.dda(1264 * partner.Physics);
				}
				partner.Anchor.x = Fixed.dda(Fixed.ded(this.Anchor.x, 0) ? FullTurn : -256);
				if (!open)
				{
					partner.Anchor.x = Fixed.ddo(partner.Anchor.x, FixedFactory.dey(75));
				}
			}
		}
	}

	/// <summary>
	/// Picks the player on the other side expected to receive. Example: CourtSlot 0 gives side 1.
	/// With side 1's flag set, the result is 1 when Players[1] passes the depth test against
	/// Players[3], and 3 otherwise. With the flag clear it is 1.
	/// </summary>
	internal int GetReceiverIndex()
	{
		int side = (this.CourtSlot + 1) & 1;
		if (Court.FlagsPerPlayer[side])
		{
			if (Fixed.ddx(FixedMath.dbi(Court.Players[side].PosY), FixedMath.dbi(Court.Players[side + 2].PosY)))
			{
				return side;
			}
			return side + 2;
		}
		return side;
	}

	/// <summary>
	/// Adjusts chance in place, so the caller keeps the modified value, then returns a single
	/// random comparison against it.
	/// </summary>
	internal bool RollVolleyChance(ref Fixed chance)
	{
		Fixed[] zones = Court.LeftZones[this.CourtSlot & 1].Values;
		if (!Court.FlagsPerPlayer[this.CourtSlot & 1])
		{
			// Without a partner, zones 20 to 23 hold a history. zones[21] gates the block and caps
			// the blend weight through Min with hin. zones[23] gates the recent value that is
			// mixed into the 65 baseline.
			if (Fixed.ddc(zones[21]))
			{
				Fixed trend = Fixed.ddp(zones[20], zones[21]);
				Fixed expected = FixedFactory.dey(65);
				Fixed weight;
				Fixed adjusted;
				if (Fixed.ddc(zones[23]))
				{
					Fixed recent = Fixed.ddp(zones[22], zones[23]);
					weight = FixedMath.Min(FixedFactory.hin, Fixed.ddn(zones[23], 1));
					expected = FixedMath.dbw(expected, recent, weight);
				}
				trend = Fixed.ddj(trend, expected);
				if (Fixed.deg(trend, 0))
				{
					adjusted = FixedMath.Min(FixedFactory.hin, FixedMath.dbw(chance, FixedFactory.hin, trend));
				}
				else
				{
					adjusted = Fixed.ddo(chance, FixedMath.Max(FixedFactory.dey(AnimOffset), Fixed.dem(1, trend)));
				}
				// On a nonzero BounceFrame the upward adjustment is combined with the original
				// chance through ddi and then ddn with 1.
				if (Court.BounceFrame != 0 && Fixed.deg(trend, 0))
				{
					adjusted = Fixed.ddn(Fixed.ddi(adjusted, chance), 1);
				}
				weight = FixedMath.Min(FixedFactory.hin, Fixed.ddn(zones[21], 1));
				chance = Fixed.ddi(Fixed.ddo(adjusted, weight), Fixed.ddo(chance, Fixed.del(1, weight)));
			}
		}
		else
		{
			// With a partner the zone history is ignored and the chance is rescaled by 75 with an
			// AnimOffset term.
			chance = Fixed.ddi(Fixed.deh(1, FixedFactory.dey(AnimOffset)), Fixed.ddo(chance, FixedFactory.dey(75)));
		}
		chance = FixedMath.dbx(chance, FixedFactory.him, FixedFactory.hin, Fixed.deh(this.GetCoachingBonus(AbilityKind.fou), FixedFactory.hio));
		return Fixed.ddx(CGameTe.RandomHb(), chance);
	}

	/// <summary>
	/// Builds a chance between low and high, pulled toward cap by Attributes[6]. When the shot is
	/// not settled, both ends are first scaled by a pressure bonus capped through Min at hin.
	/// position is bounded by him and hin before it chooses the point within the range.
	/// </summary>
	internal bool RollShotChance(int low, int high, int cap, Fixed pressure, Fixed position, bool settled)
	{
		Fixed lower = FixedFactory.dey(low);
		Fixed upper = FixedFactory.dey(high);
		Fixed chance;
		if (!settled)
		{
			Fixed bonus = FixedMath.Min(FixedFactory.hin, Fixed.ddi(Fixed.dei(FixedMath.Max(FixedFactory.him, pressure), 9), FixedFactory.dey(ShortRange)));
			lower = Fixed.ddo(lower, bonus);
			upper = Fixed.ddo(upper, bonus);
		}
		chance = FixedMath.dbw(lower, upper, FixedMath.dbj(position, FixedFactory.him, FixedFactory.hin));
		chance = FixedMath.dbw(chance, FixedFactory.dey(cap), FixedMath.dbj(Fixed.ddp(Fixed.ddj(Fixed.ddo(this.Attributes[6], FixedFactory.hio), FixedFactory.dey(75)), FixedFactory.dey(20)), FixedFactory.him, FixedFactory.hin));
		// The final chance goes through dbx with pressure between 0 and the larger of chance and
		// HalfRange, before being compared to a fresh random draw.
		return Fixed.ddx(CGameTe.RandomHb(), FixedMath.dbx(chance, Fixed.dda(0), FixedMath.Max(chance, Fixed.dda(HalfRange)), pressure));
	}

	internal bool RollForwardChance(int low, int high, int cap, Fixed pressure)
	{
		// The three Roll*Chance wrappers differ only in how CourtZone03 is mapped into position
		// and in which Modifiers slot (4, 5 or 6) marks the shot as settled.
		Fixed position = Fixed.ddp(Fixed.ddj(Court.CourtZone03, FixedFactory.dey(75)), Fixed.ddj(FixedFactory.dey(-50), FixedFactory.dey(75)));
		return this.RollShotChance(low, high, cap, pressure, position, Fixed.ddc(this.Modifiers[4]));
	}

	internal bool RollBackChance(int low, int high, int cap, Fixed pressure)
	{
		Fixed position = Fixed.ddp(Fixed.ddj(Court.CourtZone03, FixedFactory.dey(-50)), Fixed.ddj(FixedFactory.dey(AnimOffset), FixedFactory.dey(-50)));
		return this.RollShotChance(low, high, cap, pressure, position, Fixed.ddc(this.Modifiers[5]));
	}

	internal bool RollCenterChance(int low, int high, int cap, Fixed pressure)
	{
		Fixed position = Fixed.ddp(Fixed.ddj(FixedMath.dbi(Court.CourtZone03), FixedFactory.dey(AnimOffset)), FixedFactory.dey(20));
		return this.RollShotChance(low, high, cap, pressure, position, Fixed.ddc(this.Modifiers[6]));
	}

	/// <summary>
	/// A single draw: low and high are turned into factors and passed with him and pressure through
	/// dbx. high defaults to 100.
	/// </summary>
	internal bool RollChance(Fixed pressure, int low, int high = 100)
	{
		return Fixed.ddx(CGameTe.RandomHb(), FixedMath.dbx(FixedFactory.dey(low), FixedFactory.him, FixedFactory.dey(high), pressure));
	}
}
