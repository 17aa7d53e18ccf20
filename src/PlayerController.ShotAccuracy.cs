/*
 * Plans and checks player shots and ball contact on a fixed-point court, using the court's Ball2
 * throughout. ApplySolverStep re-plans a shot through PlanShot, then runs ApplyDampedMotion twice
 * with the non-random Bottom and Middle anchors, simulates each landing and stores the
 * measurements in the state's Snapshot record. ResolveCollision screens the ball against the
 * player's vertical band and the lateral limits from ComputeOffsets. When the ball is not inside
 * that band it falls back to CheckSlideCollision, which sweeps a four-corner quad along the
 * current animation and tests the ball's latest segment against it. The corners, edgeNormals,
 * sweptPoints, overlapMasks, Timers and workMatrix fields are scratch storage that each call
 * overwrites, so these methods must not run interleaved on one instance.
 */
#pragma warning disable 0169, 0649, 1591

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Writes its results into state.Luck, into Discipline, Endurance and Standing (passed by ref),
	/// and into the ivp, ivq, ivr and ivs fields of the Snapshot record.
	/// </summary>
	internal void ApplySolverStep(PlayerState state)
	{
		Fixed pressure = state.Pressure;
		Fixed form = state.Form;
		// The Discipline/Endurance point is combined per axis with Ranking through Fixed.ddj, and
		// Luck is derived from that offset before PlanShot can change Discipline or Endurance by
		// ref.
		FixedVector offset = new FixedVector(state.Discipline, state.Endurance, Fixed.dda(0));
		offset.x = Fixed.ddj(offset.x, state.Ranking.x);
		offset.y = Fixed.ddj(offset.y, state.Ranking.y);
		state.Luck = Fixed.ddo(Fixed.ddf(FixedMath.dbt(offset.x, offset.y)), Fixed.dej(2048, FixedFactory.hir));
		BallPhysics ball = Court.Ball2;
		FixedVector target;
		PlanShot(state.Ranking, out target, ref state.Discipline, ref state.Endurance, state.Speed, ref form, ref pressure, state.Inventory, state.Precision, state.Hand, state.IsCaptain, state.Potential != 0, true);
		MoveRecord record = state.Snapshot;
		record.ivp = Fixed.dda(0);
		// ApplyDampedMotion rewrites target, form and pressure by ref. Saving them here and
		// restoring them at the top of each pass makes both passes start from the same planned
		// shot, so the second pass does not compound the first.
		FixedVector savedTarget = target;
		Fixed savedForm = form;
		Fixed savedPressure = pressure;
		// direction is built from the Discipline/Endurance values after PlanShot and then changed
		// in place by crj. normal takes its components in swapped order, with x passed through
		// Fixed.ddf, giving the second axis for the distance measures.
		FixedVector direction = new FixedVector(Fixed.ddj(state.Discipline, state.Ranking.x), Fixed.ddj(state.Endurance, state.Ranking.y), Fixed.dda(0));
		direction.crj();
		FixedVector normal = new FixedVector(direction.y, Fixed.ddf(direction.x), Fixed.dda(0));
		// Pass 0 uses Anchor3.Bottom and pass 1 uses Anchor3.Middle. ApplyDampedMotion makes no
		// CGameTe random calls for either anchor, so the two passes are repeatable.
		for (int i = 0; i < 2; i++)
		{
			target = savedTarget;
			form = savedForm;
			pressure = savedPressure;
			ApplyDampedMotion(state, ref target, ref form, ref pressure, (i == 0) ? Anchor3.Bottom : Anchor3.Middle, ref state.Standing);
			FixedVector landing = default(FixedVector);
			FixedVector spin = default(FixedVector);
			// spin starts at default for each pass. ComputeShot fills target and spin, and
			// SimulateSteps, starting from step 0, fills landing from them.
			ball.ComputeShot(form, pressure, true, (Effect2)(state.IsCaptain ? 1 : 0), ref state.Ranking, ref target, ref spin);
			ball.SimulateSteps(0, ref landing, ref state.Ranking, ref target, ref spin, false, true);
			FixedVector delta = new FixedVector(Fixed.ddj(landing.x, state.Discipline), Fixed.ddj(landing.y, state.Endurance), Fixed.dda(0));
			Fixed sideDistance = FixedVector.crf(delta, normal);
			Fixed alongDistance = FixedVector.crf(delta, direction);
			Fixed depth = landing.d;
			// ivp was reset before the loop, so it collects a term from both passes rather than
			// keeping only the last one.
			record.ivp = Fixed.ddi(record.ivp, Fixed.dek(FixedMath.dbi(sideDistance), 2));
			if (i == 0)
			{
				// Pass 0 keeps its depth in ivr only as a reference. Pass 1 compares its own depth
				// against it and then overwrites ivr with a derived value.
				record.ivs = FixedMath.Min(Fixed.dda(-20), alongDistance);
				record.ivr = depth;
			}
			else
			{
				record.ivq = FixedMath.Max(Fixed.dda(40), alongDistance);
				// When the ddx test holds, depth and ivr go by ref to ConfigStore.dzi, which may
				// change either one before the tests below read them.
				if (Fixed.ddx(depth, record.ivr))
				{
					ConfigStore.dzi<Fixed>(ref depth, ref record.ivr);
				}
				// Three outcomes: ivr becomes 1 when depth fails the def test. Otherwise it is
				// either rebuilt from both depths, precision and CourtWidthFactor, or derived from
				// BlendMedium and FrictionDamp.
				if (Fixed.def(depth, 0))
				{
					if (Fixed.ddr(record.ivr, depth))
					{
						record.ivr = Fixed.ddp(Fixed.ddf(record.ivr), Fixed.ddj(depth, record.ivr));
						record.ivr = Fixed.ddp(record.ivr, FixedMath.dbj(Fixed.deh(2, state.Precision), FixedFactory.hiq, Fixed.dda(3)));
						record.ivr = Fixed.ddj(record.ivr, Fixed.ddo(FixedMath.Min(FixedFactory.hiq, record.ivr), Fixed.ddj(FixedFactory.hin, CCourt.CourtWidthFactor)));
					}
					else
					{
						record.ivr = Fixed.dek(Fixed.del(BlendMedium, depth), FrictionDamp);
					}
				}
				else
				{
					record.ivr = Fixed.dda(1);
				}
			}
		}
	}

	/// <summary>
	/// Returns esv for every rejection: an animation kind at or above HalfRange, an elapsed time
	/// outside the window, or a ball segment that misses the quad. Otherwise it returns esz or esy,
	/// depending on the side test at the end.
	/// </summary>
	internal MoveResult CheckSlideCollision()
	{
		// CurrentKind indexes Animations on the next line, so this guard also keeps that index
		// below HalfRange.
		if ((int)Actor.CurrentKind >= HalfRange)
		{
			return MoveResult.esv;
		}
		// Elapsed time is measured from the first Infos entry of the current animation. When it
		// passes the def test it is scaled by dey(170) before the window check.
		Fixed elapsed = Fixed.ddj(Actor.Clock, Animations[(int)Actor.CurrentKind].Infos[0]);
		Fixed window = FixedFactory.dey(20);
		if (Fixed.def(elapsed, 0))
		{
			elapsed = Fixed.ddo(elapsed, FixedFactory.dey(170));
		}
		// Times beyond window or Fixed.ddf(window) fall outside the sweep and are rejected before
		// any geometry is built.
		if (Fixed.ddw(elapsed, window) || Fixed.ddx(elapsed, Fixed.ddf(window)))
		{
			return MoveResult.esv;
		}
		elapsed = Fixed.ddp(elapsed, window);
		BallPhysics ball = Court.Ball2;
		FixedVector start = GetReturnPose(Actor.CurrentKind);
		start.x = start.x * Physics;
		start.y = start.y * Physics;
		FixedVector end = GetBackPose(Actor.CurrentKind);
		end.x = end.x * Physics;
		end.y = end.y * Physics;
		end.d = (start.d = Fixed.dda(0));
		end = FixedVector.cqz(end, start);
		// The same elapsed value is reduced with two different factors, 1024 and 2048, so the end
		// pose gets its own angle, separate from the start pose.
		Fixed step = Fixed.dei(elapsed, 1024);
		int startAngle = step.dcm();
		step = Fixed.dei(elapsed, 2048);
		int endAngle = step.dcm();
		// Both angles change sign together, so the rotation direction follows the side given by
		// start.x * Physics.
		if (Fixed.ded(start.x * Physics, 0))
		{
			startAngle *= -1;
			endAngle *= -1;
		}
		Fixed px = start.x;
		Fixed py = start.y;
		// px and py hold the pre-rotation values, because start.x is overwritten before start.y is
		// computed from them.
		start.x = Fixed.ddi(Fixed.ddo(px, FixedFactory.dex(startAngle)), Fixed.ddo(py, FixedFactory.Sin(startAngle)));
		start.y = Fixed.ddj(Fixed.ddo(py, FixedFactory.dex(startAngle)), Fixed.ddo(px, FixedFactory.Sin(startAngle)));
		px = end.x;
		py = end.y;
		end.x = Fixed.ddi(Fixed.ddo(px, FixedFactory.dex(endAngle)), Fixed.ddo(py, FixedFactory.Sin(endAngle)));
		end.y = Fixed.ddj(Fixed.ddo(py, FixedFactory.dex(endAngle)), Fixed.ddo(px, FixedFactory.Sin(endAngle)));
		// end was taken through cqz with start before rotation and is taken through cqy with start
		// here. Both points are then moved by Anchor2 and lowered by the same lift.
		end = FixedVector.cqy(end, start);
		start = FixedVector.cqy(start, Anchor2);
		end = FixedVector.cqy(end, Anchor2);
		Fixed lift = Fixed.ddo(Fixed.deh(40, Scale2) * Physics, FixedFactory.dey(80));
		start.y = Fixed.ddj(start.y, lift);
		end.y = Fixed.ddj(end.y, lift);
		FixedVector axis = FixedVector.cqz(end, start);
		axis.crj();
		FixedVector normal;
		normal.x = axis.y;
		normal.y = Fixed.ddf(axis.x);
		normal.d = Fixed.dda(0);
		// Corners go start+, end+, end-, start-, so corner j and corner (j+2)&3 are diagonal
		// opposites. Each edgeNormals entry is matched to the corner that uses it at index
		// (j+1)&3.
		Fixed halfWidth = Fixed.dda(35);
		corners[0] = FixedVector.cqy(start, FixedVector.crd(normal, halfWidth));
		corners[1] = FixedVector.cqy(end, FixedVector.crd(normal, halfWidth));
		corners[2] = FixedVector.cqz(end, FixedVector.crd(normal, halfWidth));
		corners[3] = FixedVector.cqz(start, FixedVector.crd(normal, halfWidth));
		edgeNormals[0] = axis;
		edgeNormals[1] = FixedVector.cra(normal);
		edgeNormals[2] = FixedVector.cra(axis);
		edgeNormals[3] = normal;
		sweptPoints[0] = ball.TrailSamples[0].Pos;
		sweptPoints[1] = ball.State;
		// Both swept points get depth zero, so the overlap test works only in the x/y plane.
		sweptPoints[1].d = Fixed.dda(0);
		sweptPoints[0].d = sweptPoints[1].d;
		for (int i = 0; i < 2; i++)
		{
			overlapMasks[i] = 0;
			for (int j = 0; j < 4; j++)
			{
				FixedVector toPoint = FixedVector.cqz(sweptPoints[i], corners[j]);
				// The + binds tighter than &, so the index is (j+2)&3. For j = 3 this gives the
				// opposite corner 1 and edge normal (3+1)&3 = 0.
				FixedVector toOpposite = FixedVector.cqz(corners[j + 2 & 3], corners[j]);
				// Bit j is set when the product of the point's projection and the opposite
				// corner's projection onto the same edge normal passes the ded test. Each mask
				// therefore records which edge tests the point fails.
				if (Fixed.ded(Fixed.ddo(FixedVector.crf(toPoint, edgeNormals[j + 1 & 3]), FixedVector.crf(toOpposite, edgeNormals[j + 1 & 3])), 0))
				{
					overlapMasks[i] |= 1 << j;
				}
			}
		}
		// A bit set in both masks means both segment ends fail the same edge, so the segment
		// cannot cross the quad.
		if ((overlapMasks[0] & overlapMasks[1]) != 0)
		{
			return MoveResult.esv;
		}
		// When one mask is zero this block is skipped and the hit is accepted. Otherwise each bit
		// set in exactly one mask (the XOR) is checked against the two corners j and j+1 of that
		// edge.
		if (overlapMasks[0] != 0 && overlapMasks[1] != 0)
		{
			int j;
			for (j = 0; j < 4; j++)
			{
				if (((overlapMasks[0] ^ overlapMasks[1]) & (1 << j)) == 0)
				{
					continue;
				}
				int i;
				for (i = 0; i < 2; i++)
				{
					FixedVector fromFirst = FixedVector.cqz(sweptPoints[0], corners[j + i & 3]);
					FixedVector fromSecond = FixedVector.cqz(sweptPoints[1], corners[j + i & 3]);
					// Timers is a field array, so its values stay after this call returns.
					Timers[i] = Fixed.ddo(FixedVector.crf(fromFirst, edgeNormals[j + 1 & 3]), FixedVector.crf(fromSecond, edgeNormals[j + 1 & 3]));
					if (Fixed.ded(Timers[i], 0))
					{
						break;
					}
				}
				// Reaching i == 2 means neither product passed ded. The dee test on Timers[0] *
				// Timers[1] then decides whether this edge counts as a crossing.
				if (i == 2 && Fixed.dee(Fixed.ddo(Timers[0], Timers[1]), 0))
				{
					break;
				}
			}
			// j reaches 4 only when no edge produced a crossing.
			if (j == 4)
			{
				return MoveResult.esv;
			}
		}
		// facing flips the side test for mirrored play, so esz and esy mean the same side of the
		// swept path in either court direction.
		Fixed facing = Fixed.dda(1);
		if (Fixed.ded(axis.x * Physics, 0))
		{
			facing = Fixed.dda(-1);
		}
		if (Fixed.ded(Fixed.ddo(FixedVector.crf(FixedVector.cqz(sweptPoints[1], end), normal), facing), 0))
		{
			return MoveResult.esz;
		}
		return MoveResult.esy;
	}

	/// <summary>
	/// A hit first sets ball.ShotStart from the ball's State and sets HeightLimitA to -Physics.
	/// Only then is esw, esy or esz returned; every other path returns esv and changes nothing.
	/// </summary>
	internal MoveResult ResolveCollision()
	{
		BallPhysics ball = Court.Ball2;
		if (Court.CallKind < BlockCount && AnimTimer > 0)
		{
			return MoveResult.esv;
		}
		// The ball is ignored while the low bit of CounterBuffer[0] equals the low bit of
		// CourtSlot. Below ActionMode 7 it is also ignored when another slot is the active player.
		if (ball.Hidden || (Court.CounterBuffer[0] & 1) == (CourtSlot & 1) || ((int)Court.ActionMode < 7 && Court.ActivePlayer != CourtSlot || ball.HeightLimitA * Physics < 0))
		{
			return MoveResult.esv;
		}
		// With Mode 0 the reach depends on whether the ball lies outside the swing zone. Any
		// nonzero Mode always uses Elevation.
		Fixed reach = Mode != 0 ? Elevation : (IsOutsideSwingZone(ball.PositionX, ball.CourtMode, PosX, AnimId.bhx) ? ForehandOffset : Elevation);
		if ((Court.CallIndex != 0 && ((ball.BounceCount >= 2 || ball.ShotMode != 0) && (Mode == 0 || (Court.IsOnline && Court.Flags == 3)))) || (Fixed.ddw(ball.Depth, reach) || ball.IsFirstFrame))
		{
			return MoveResult.esv;
		}
		// top and bottom are integer band limits built from PosY mirrored by Physics. bottom uses
		// the dey(BaseSpeed) factor only when the heading passes the def test at 1536.
		int top = Fixed.ddi(PosY * Physics, Fixed.deh(BodyRadius, Scale2)).dcm();
		int bottom = Fixed.ddj(PosY * Physics, Fixed.ddo(Fixed.deh(40, Scale2), Fixed.def(FixedMath.dbi(Heading), 1536) ? FixedFactory.dey(BaseSpeed) : FixedFactory.hin)).dcm();
		int trailY = (ball.TrailSamples[0].Pos.y * Physics).dcm();
		int ballY = (ball.CourtMode * Physics).dcm();
		MoveResult result = MoveResult.esv;
		Fixed left;
		Fixed right;
		// The bkz sentinel makes ComputeOffsets look up and normalise the actor's current kind
		// itself. left and right are then offsets around PosX.
		ComputeOffsets(Heading, out left, out right, false, AnimId.bkz, Side.Right);
		// The first branch needs the last trail sample at or below top, the ball at or above
		// bottom, and PositionX inside the lateral limits.
		if (trailY <= top && ballY >= bottom && Fixed.ddv(ball.PositionX, Fixed.ddj(PosX, left)) && Fixed.ddy(ball.PositionX, Fixed.ddi(PosX, right)))
		{
			result = MoveResult.esw;
			// The tighter 2 × PlayerOffset margin is tested first, so a ball near either limit
			// gets esz before the wider 4 × PlayerOffset test can give esy. Otherwise esw stays.
			Fixed margin = Fixed.deh(2, PlayerOffset);
			if (Fixed.ddy(ball.PositionX, Fixed.ddi(Fixed.ddj(PosX, left), margin)) || Fixed.ddv(ball.PositionX, Fixed.ddj(Fixed.ddi(PosX, right), margin)))
			{
				result = MoveResult.esz;
			}
			else
			{
				margin = Fixed.deh(4, PlayerOffset);
				if (Fixed.ddy(ball.PositionX, Fixed.ddi(Fixed.ddj(PosX, left), margin)) || Fixed.ddv(ball.PositionX, Fixed.ddj(Fixed.ddi(PosX, right), margin)))
				{
					result = MoveResult.esy;
				}
			}
		}
		else if (ballY >= top && trailY < top + 200 && Fixed.ddv(ball.PositionX, Fixed.ddj(PosX, left)) && Fixed.ddy(ball.PositionX, Fixed.ddi(PosX, right)))
		{
			// A zero result from CheckSlideCollision gets one narrower retry: the animation clock
			// must be past Infos[0] plus hio, and the trail sample must be within 12 of top. If
			// that retry fails, the method returns with no side effects.
			if ((result = CheckSlideCollision()) == 0)
			{
				if ((int)Actor.CurrentKind < HalfRange && Fixed.ddx(Actor.Clock, Fixed.ddi(Animations[(int)Actor.CurrentKind].Infos[0], FixedFactory.hio)) && ballY >= top && trailY < top + 12 && Fixed.ddv(ball.PositionX, Fixed.ddj(PosX, left)) && Fixed.ddy(ball.PositionX, Fixed.ddi(PosX, right)))
				{
					result = MoveResult.esy;
				}
				else
				{
					return MoveResult.esv;
				}
			}
		}
		else
		{
			return MoveResult.esv;
		}
		ball.ShotStart = ball.State;
		ball.HeightLimitA.Set(-Physics);
		return result;
	}

	/// <summary>
	/// Starts from ForwardBound and BackwardBound and widens at most one side per test. Every early
	/// return leaves the plain bounds unchanged.
	/// </summary>
	internal void ComputeOffsets(Fixed heading, out Fixed left, out Fixed right, bool useLayer = false, AnimId kind = AnimId.bkz, Side side = Side.None)
	{
		left = ForwardBound;
		right = BackwardBound;
		Fixed spread = Fixed.dei(Scale2, AnimOffset);
		if (kind == AnimId.bkz)
		{
			// bkz is the sentinel for "current kind". It is replaced by the normalised kind from
			// the layer animator or the actor, depending on useLayer.
			kind = NormalizeMode(useLayer ? SkinLayer.animator.CurrentKind : Actor.CurrentKind);
		}
		if (kind == 0)
		{
			return;
		}
		// This test reads Actor.CurrentKind directly, not the kind resolved above, so it ignores
		// useLayer.
		if (GetShotType(Actor.CurrentKind) == AnimEventKind.Level2)
		{
			spread = Fixed.ddn(spread, 1);
		}
		// When the relevant kind is not bna, the method returns unless the previous kind was bna
		// and the time since the change is still within hip. In that case spread is scaled by how
		// far the blend has progressed.
		if (Fixed.ded(FixedMath.dbi(heading), 512))
		{
			if (useLayer)
			{
				if (Animator.CurrentKind != AnimId.bna)
				{
					Fixed limit = FixedFactory.hip;
					if (Animator.PreviousKind != AnimId.bna || Fixed.ddw(Fixed.ddj(Court.GetSwingOffset(), Actor.Pending.StartTime), limit))
					{
						return;
					}
					spread = Fixed.ddo(spread, Fixed.ddj(FixedFactory.hin, Fixed.ddp(Fixed.ddj(Court.GetSwingOffset(), Actor.Pending.StartTime), limit)));
				}
			}
			else if (AuxSettings.CurrentKind != AnimId.bna)
			{
				Fixed limit = FixedFactory.hip;
				if (AuxSettings.LastKind != AnimId.bna || Fixed.ddw(Fixed.ddj(Court.GetSwingOffset(), AuxSettings.ChangeTime), limit))
				{
					return;
				}
				spread = Fixed.ddo(spread, Fixed.ddj(FixedFactory.hin, Fixed.ddp(Fixed.ddj(Court.GetSwingOffset(), AuxSettings.ChangeTime), limit)));
			}
		}
		// bkd and ble are fixed stances: they receive no depth-based or heading-based extra.
		bool fixedStance = kind == AnimId.bkd || kind == AnimId.ble;
		Fixed extra = Fixed.dda(0);
		if (!fixedStance && AnimTimer >= 0)
		{
			// While a replay is recording, Side.Left is used in place of the side argument.
			Fixed targetDepth = GetTargetPosition(CGameTe.ReplaySystem.IsRecording ? Side.Left : side).d;
			Fixed wall = GetWallLimit(20);
			if (Fixed.ddw(targetDepth, wall))
			{
				extra = Fixed.ddi(extra, Fixed.deh(40, FixedMath.Max(FixedFactory.him, Fixed.ddp(Fixed.ddj(targetDepth, wall), Fixed.ddj(HeadingLimit, wall)))));
			}
			else if (!IsUpAnim(kind))
			{
				Fixed far = Fixed.deh(100, Scale2);
				if (Fixed.ddx(targetDepth, far))
				{
					extra = Fixed.ddi(extra, Fixed.deh(20, FixedMath.Max(FixedFactory.him, Fixed.ddp(Fixed.ddj(far, targetDepth), far))));
				}
			}
		}
		// Headings near +1024 widen one side and headings near -1024 widen the other. The Physics
		// sign swaps which of right and left that is.
		if (Fixed.ded(FixedMath.dbi(Fixed.ddl(heading, 1024)), FullTurn))
		{
			Fixed widen = Fixed.ddo(spread, Fixed.del(1, Fixed.dek(FixedMath.dbi(Fixed.ddl(heading, 1024)), FullTurn)));
			if (Physics > 0)
			{
				right = Fixed.ddi(right, widen);
			}
			else
			{
				left = Fixed.ddi(left, widen);
			}
		}
		else if (Fixed.ded(FixedMath.dbi(Fixed.ddk(heading, 1024)), FullTurn))
		{
			Fixed widen = Fixed.ddo(spread, Fixed.del(1, Fixed.dek(FixedMath.dbi(Fixed.ddk(heading, 1024)), FullTurn)));
			if (Physics < 0)
			{
				right = Fixed.ddi(right, widen);
			}
			else
			{
				left = Fixed.ddi(left, widen);
			}
		}
		else if (Fixed.def(FixedMath.dbi(heading), 1536) && !fixedStance)
		{
			extra = Fixed.ddi(extra, Fixed.ddo(Fixed.deh(40, PlayerOffset), FixedMath.Min(FixedFactory.hin, Fixed.dek(Fixed.ddl(FixedMath.dbi(heading), 1536), FullTurn))));
		}
		// extra comes off whichever bound the ddx test picks, so the narrowing hits the other side
		// from the widening above.
		if (!fixedStance)
		{
			if (Fixed.ddx(left, right))
			{
				right = Fixed.ddj(right, extra);
			}
			else
			{
				left = Fixed.ddj(left, extra);
			}
		}
	}

	/// <summary>
	/// Velocity is derived from the segment between the first trail sample and ShotStart over
	/// TimeStep. The default Top anchor selects the randomised path in ApplyDampedMotion.
	/// </summary>
	internal void ApplyBoundsCorrection(PlayerState state, ref FixedVector target, ref Fixed form, ref Fixed pressure, Anchor3 anchor = Anchor3.Top)
	{
		BallPhysics ball = Court.Ball2;
		FixedVector velocity = FixedVector.cre(FixedVector.cqz(ball.ShotStart, ball.TrailSamples[0].Pos), ball.TimeStep);
		ApplyDampedMotion(state, ref target, ref form, ref pressure, anchor, ref velocity);
	}

	/// <summary>
	/// Turns target by yawTotal about the side axis and then by liftTotal about up, and may rescale
	/// target and change form and pressure. Top and any other anchor draw random values. Bottom
	/// (flip true) and Middle (flip false) use seed zero and fixed values.
	/// </summary>
	internal void ApplyDampedMotion(PlayerState state, ref FixedVector target, ref Fixed form, ref Fixed pressure, Anchor3 anchor, ref FixedVector velocity)
	{
		Fixed length = target.crh();
		Fixed precision = state.Precision;
		FixedVector up = new FixedVector(FixedFactory.him, FixedFactory.him, FixedFactory.hin);
		FixedVector direction = FixedVector.cre(target, length);
		FixedVector side = FixedVector.crg(up, direction);
		// lift and liftRange come from precision and AnimOffset. yawRange starts as a copy of
		// liftRange, so each can be changed separately below.
		Fixed lift = Fixed.dei(FixedMath.dbj(Fixed.ddp(FixedFactory.dey(40), precision), FixedFactory.dey(AnimOffset), Fixed.dda(90)), 11);
		Fixed liftRange = FixedMath.dbj(Fixed.del(1, precision), FixedFactory.dey(AnimOffset), FixedFactory.dey(95));
		Fixed yawRange = liftRange;
		Fixed seed;
		bool flip;
		switch (anchor)
		{
		case Anchor3.Middle:
			seed = Fixed.dda(0);
			flip = false;
			break;
		case Anchor3.Bottom:
			seed = Fixed.dda(0);
			flip = true;
			break;
		default:
			seed = CGameTe.RandomHb();
			// For randomised anchors, one bit of the seed picks the yaw flip. A different bit,
			// taken with ShortRange, later picks the lift sign.
			flip = (Fixed.ddb(Fixed.ddm(seed, 2)) & 1) != 0;
			break;
		}
		bool isSoft = state.Hand == DataMode.dmf || state.Hand == DataMode.dme;
		// spreadScale depends on length only when form passes the def test; otherwise it stays
		// fixed at dey(75).
		Fixed spreadScale = Fixed.def(form, 0) ? FixedMath.dbw(FixedFactory.dey(300), FixedFactory.dey(100), FixedMath.dbj(Fixed.dek(Fixed.ddl(length, 2500), 2000), FixedFactory.him, FixedFactory.hin)) : FixedFactory.dey(75);
		Fixed yaw = Fixed.dei(FixedMath.dbj(Fixed.ddp(FixedFactory.dey(40), precision), spreadScale, Fixed.dda(90)), 11);
		// Only the dmh hand checks for a second bounce. When there is one, yaw and lift are zero
		// and the form/pressure and lift-weighting steps below are skipped.
		bool secondBounce = state.Hand == DataMode.dmh && Court.Ball2.IsSecondBounce();
		if (state.Hand == DataMode.dmg || state.Hand == DataMode.dmh)
		{
			if (secondBounce)
			{
				yaw = (lift = Fixed.dda(0));
			}
			else
			{
				yaw = Fixed.dek(yaw, 4);
			}
			if (state.Hand == DataMode.dmg)
			{
				yawRange = (liftRange = FixedMath.Max(FixedFactory.dey(40), yawRange));
			}
			if (flip)
			{
				yaw = Fixed.ddf(yaw);
			}
		}
		else
		{
			if (isSoft)
			{
				yaw = Fixed.dei(yaw, 2);
				yawRange = Fixed.ddo(yawRange, Fixed.dem(1, FixedMath.Max(Fixed.dda(0), Fixed.ddl(precision, 1))));
			}
			if (flip)
			{
				yaw = Fixed.ddo(yaw, Fixed.ddf(FixedFactory.dey(75)));
				yawRange = Fixed.ddo(yawRange, CCourt.CourtWidthFactor);
				if (Fixed.def(pressure, 0))
				{
					yaw = Fixed.ddo(yaw, Fixed.del(1, Fixed.dek(Fixed.ddo(FixedFactory.dey(75), pressure), HalfRange)));
				}
			}
			else if (Fixed.def(form, 0))
			{
				yaw = Fixed.ddo(yaw, Fixed.del(1, Fixed.dek(Fixed.ddo(FixedFactory.dey(HalfRange), form), 90)));
			}
		}
		// Only Top adds a random step within yawRange. Bottom and Middle use the computed yaw as
		// it is.
		Fixed yawTotal = (anchor == Anchor3.Top) ? Fixed.ddo(yaw, CGameTe.RandomStep(Fixed.dda(1), yawRange)) : yaw;
		Fixed liftTotal;
		if (!secondBounce)
		{
			if (state.Hand == DataMode.dmg || state.Hand == DataMode.dmh)
			{
				// dmg and dmh scale form and pressure by the same factor. That factor is random
				// only for Top.
				Fixed spin = (anchor == Anchor3.Top) ? Fixed.dem(1, CGameTe.RandomStepClamped(FixedFactory.dey(ShortRange), FixedFactory.dey(4))) : FixedFactory.hin;
				form = Fixed.ddo(form, spin);
				pressure = Fixed.ddo(pressure, spin);
			}
			else
			{
				// precision is capped at 1 here, and only the jitter lines below read it
				// afterwards.
				precision = FixedMath.Min(Fixed.dda(1), precision);
				Fixed startForm = form;
				Fixed startPressure = pressure;
				Fixed jitter = (anchor == Anchor3.Top) ? CGameTe.RandomStep(Fixed.dda(1), FixedFactory.dey(BlendMedium)) : ((Profile.Soul == PlayerRole.fdp) ? FixedFactory.dey(BlendMedium) : Fixed.ddi(FixedFactory.dey(ShortRange), Fixed.ddo(GetLimbBase(SkillKind.fsw, true), FixedMath.dbw(FixedFactory.him, FixedFactory.dey(35), FixedMath.dbk(Fixed.ddj(FixedFactory.hin, Fixed.dei(precision, 2)))))));
				jitter = FixedMath.dbw(FixedFactory.hin, precision, jitter);
				// form takes priority over pressure. Bottom leaves form alone, Middle changes form
				// and pressure, and Top also rescales target by the resulting change in form.
				if (Fixed.def(form, 0))
				{
					switch (anchor)
					{
					case Anchor3.Bottom:
						break;
					case Anchor3.Middle:
						if (Fixed.def(form, 5))
						{
							form = Fixed.ddk(Fixed.ddo(Fixed.ddl(form, 5), jitter), 5);
						}
						pressure = Fixed.ddo(pressure, jitter);
						break;
					default:
						if (Fixed.def(form, 5))
						{
							form = Fixed.ddk(Fixed.ddo(Fixed.ddl(form, 5), jitter), 5);
						}
						pressure = Fixed.ddo(pressure, jitter);
						target = FixedVector.crd(target, Fixed.del(1, Fixed.dek(Fixed.ddo(FixedFactory.dey(20), Fixed.ddj(startForm, form)), 90)));
						break;
					}
				}
				else if (Fixed.def(pressure, 0))
				{
					// In the pressure branch, Middle skips and Bottom changes pressure only. Top
					// also tilts target about side in workMatrix by an angle that grows with the
					// pressure drop, and dmd scales that angle by dey(175).
					switch (anchor)
					{
					case Anchor3.Middle:
						break;
					case Anchor3.Bottom:
						pressure = Fixed.ddo(pressure, jitter);
						break;
					default:
					{
						pressure = Fixed.ddo(pressure, jitter);
						Fixed drop = Fixed.dek(Fixed.ddj(startPressure, pressure), HalfRange);
						Fixed tilt = Fixed.deh(91, drop);
						if (state.Hand == DataMode.dmd)
						{
							tilt = Fixed.ddo(tilt, FixedFactory.dey(175));
						}
						RenderAtPosition(workMatrix, ref side, tilt);
						target = ClipSelector.Rotate(workMatrix, target);
						target = FixedVector.crd(target, FixedMath.dbw(FixedFactory.dey(90), FixedFactory.hin, jitter));
						break;
					}
					}
				}
				CAssert.Check(Fixed.ded(form, 200) && Fixed.ded(startForm, 200), "");
			}
		}
		if (state.Hand != DataMode.dmg && state.Hand != DataMode.dmi && !secondBounce)
		{
			FixedVector flatVelocity = new FixedVector(velocity.x, velocity.y, Fixed.dda(0));
			FixedVector flatDirection = new FixedVector(direction.x, direction.y, Fixed.dda(0));
			// Loaned players start with weight 2. weight then grows or shrinks with how far length
			// exceeds a speed-scaled reference, before it limits lift together with the
			// misalignment between direction and velocity.
			Fixed weight = Fixed.dda(state.IsLoaned ? 2 : 1);
			flatVelocity.crj();
			flatDirection.crj();
			if (Fixed.def(length, 0))
			{
				Fixed speedReference = (state.Potential != 0) ? FixedFactory.dey(300) : FixedFactory.dey(BaseSpeed);
				Fixed misalignment = FixedMath.dbi(FixedVector.crf(flatDirection, flatVelocity));
				Fixed excess = Fixed.dek(Fixed.ddj(length, Fixed.ddo(speedReference, velocity.crh())), 1111);
				if (Fixed.deg(excess, 0))
				{
					weight = Fixed.ddp(weight, FixedMath.dbr(Fixed.dda(2), excess));
				}
				else
				{
					weight = Fixed.ddo(weight, Fixed.del(1, Fixed.ddo(excess, FixedFactory.dey(HalfRange))));
				}
				lift = Fixed.ddo(lift, Fixed.dem(1, FixedMath.Min(Fixed.ddo(Fixed.dei(Fixed.del(1, FixedMath.dbn(misalignment)), 6), weight), Fixed.deh(4, weight))));
			}
		}
		// Middle keeps lift, Bottom takes Fixed.ddf(lift), and Top adds a random step whose sign
		// is chosen by the seed.
		switch (anchor)
		{
		case Anchor3.Middle:
			liftTotal = lift;
			break;
		case Anchor3.Bottom:
			liftTotal = Fixed.ddf(lift);
			break;
		default:
			liftTotal = Fixed.ddo(lift, CGameTe.RandomStepClamped(Fixed.dda(1), liftRange));
			if ((Fixed.ddb(Fixed.ddm(seed, ShortRange)) & 1) != 0)
			{
				liftTotal = Fixed.ddf(liftTotal);
			}
			break;
		}
		if (anchor == Anchor3.Top && !secondBounce)
		{
			// For Top, the random parts of lift and yaw are combined into one shared factor, so
			// both angles grow or shrink together.
			Fixed shared = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(Fixed.ddp(liftTotal, lift)), FixedMath.dbn(Fixed.ddp(yawTotal, yaw))));
			liftTotal = Fixed.ddo(liftTotal, shared);
			yawTotal = Fixed.ddo(yawTotal, shared);
		}
		// Long targets (past 2500) are rescaled by liftTotal, except for dmg, second bounces and
		// the Middle anchor.
		if (state.Hand != DataMode.dmg && !secondBounce && anchor != Anchor3.Middle && Fixed.def(length, 2500))
		{
			target = FixedVector.crd(target, Fixed.del(1, Fixed.ddo(FixedFactory.dey(AnimOffset), FixedMath.dbs(Fixed.dek(FixedMath.Max(FixedFactory.hin, Fixed.ddl(FixedMath.dbi(liftTotal), 11)), 512)))));
		}
		// workMatrix is reused, so each RenderAtPosition must run just before its Rotate. Yaw is
		// applied before lift, and swapping the order would turn target differently.
		RenderAtPosition(workMatrix, ref side, yawTotal);
		target = ClipSelector.Rotate(workMatrix, target);
		RenderAtPosition(workMatrix, ref up, liftTotal);
		target = ClipSelector.Rotate(workMatrix, target);
		// Only dmg records the final angles in LastStepX and LastStepY.
		if (state.Hand == DataMode.dmg)
		{
			LastStepX = yawTotal.dde();
			LastStepY = liftTotal.dde();
		}
	}

	/// <summary>
	/// Only bjz, bkb, 0 and bka change lateral or depth. Every limb, including those, gets the
	/// Bonus scaling of depth at the end.
	/// </summary>
	internal void ApplyStanceBias(ref Fixed lateral, ref Fixed depth, Limb limb)
	{
		switch (limb)
		{
		case Limb.bjz:
		case Limb.bkb:
			if (Fixed.ddc(depth))
			{
				Fixed before = depth;
				Fixed factor = (Fixed.ddc(Modifiers[31]) ? FixedFactory.dey(70) : FixedFactory.dey(80));
				depth = Fixed.ddk(Fixed.ddo(Fixed.ddl(depth, ShortRange), factor), ShortRange);
				// lateral is scaled by Fixed.ddp(depth, before), tying its change to the change in
				// depth when Modifiers[31] picks the 70 or 80 factor.
				lateral = Fixed.ddo(lateral, Fixed.ddp(depth, before));
			}
			else if (Fixed.ddc(Modifiers[31]) && Fixed.ddc(lateral))
			{
				lateral = Fixed.ddk(Fixed.ddo(Fixed.ddl(lateral, 20), FixedFactory.dey(85)), 20);
			}
			break;
		case 0:
		case Limb.bka:
			if (Fixed.ddc(Modifiers[32]) && Fixed.ddc(depth))
			{
				depth = Fixed.ddk(Fixed.ddo(Fixed.ddl(depth, ShortRange), FixedFactory.dey(85)), ShortRange);
			}
			if (!Fixed.ddc(depth) && Fixed.ddc(lateral))
			{
				lateral = Fixed.ddk(Fixed.ddo(Fixed.ddl(lateral, 20), FixedFactory.dey(HalfRange)), 20);
			}
			// For 0 and bka, lateral always goes through Fixed.ddf at the end, after any scaling.
			lateral = Fixed.ddf(lateral);
			break;
		}
		if (Fixed.ddc(Bonus))
		{
			depth = Fixed.ddo(depth, FixedFactory.dey(66));
		}
	}

	/// <summary>
	/// Builds a speed from Standing, Ranking, reach, Modifiers and Attributes. A nonzero Potential
	/// swaps in a different set of thresholds at each step. scratch is reused for unrelated
	/// intermediate values, so each block reassigns it before use.
	/// </summary>
	internal Fixed ComputeTargetSpeed2(PlayerState state, Fixed reach)
	{
		Fixed scratch;
		Fixed speed;
		// planar combines the Standing x and y terms through dbn and dbs. It drives the
		// non-Potential base speed and the later scaling by planar/1250.
		Fixed planar = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(state.Standing.x), FixedMath.dbn(state.Standing.y)));
		bool allowed;
		if (state.Potential != 0)
		{
			speed = FixedMath.Max(FixedFactory.him, Fixed.ddj(Fixed.ddl(Fixed.dek(FixedMath.dbi(Fixed.ddk(state.Standing.d, HalfRange)), 100), 1), Fixed.ddo(Modifiers[0], FixedFactory.dfa(5))));
		}
		else
		{
			scratch = FixedMath.dbw(FixedFactory.dfa(2), FixedFactory.dfa(5), FixedMath.dbj(Fixed.dek(Fixed.ddl(planar, 1500), 2000), FixedFactory.him, FixedFactory.hin));
			speed = FixedMath.Max(FixedFactory.him, Fixed.ddl(Fixed.ddo(FixedMath.dbi(state.Standing.d), scratch), 1));
			if (Fixed.ddx(state.Ranking.d, HeadingLimit))
			{
				Fixed threshold = Fixed.dek(Fixed.ddf(planar), 2);
				if (Fixed.ddx(state.Standing.d, threshold))
				{
					speed = Fixed.ddj(speed, Fixed.dek(Fixed.ddi(state.Standing.d, threshold), BaseSpeed));
				}
			}
		}
		if (state.Potential != 0)
		{
			scratch = (IsStyle(PlayStyle.fsg) ? FixedFactory.dey(16) : FixedFactory.dey(23));
			scratch = Fixed.ddj(scratch, Fixed.ddo(Fixed.ddo(Fixed.ddj(scratch, FixedFactory.dey(ShortRange)), Modifiers[0]), FixedFactory.dfa(3)));
		}
		else
		{
			scratch = FixedFactory.dey(HalfRange);
		}
		// Each reach threshold only changes speed when the ddw test against it holds. The first
		// threshold scales speed and the second can only raise it through Max.
		if (Fixed.ddw(scratch, reach))
		{
			speed = Fixed.ddo(speed, FixedMath.dbs(Fixed.ddp(Fixed.ddi(scratch, FixedFactory.dey(ShortRange)), Fixed.ddi(reach, FixedFactory.dey(ShortRange)))));
		}
		if (state.Potential != 0)
		{
			scratch = (IsStyle(PlayStyle.fsg) ? FixedFactory.dey(FrictionDamp) : FixedFactory.dey(40));
			scratch = Fixed.ddj(scratch, Fixed.ddo(Fixed.ddo(Fixed.ddj(scratch, FixedFactory.dey(BlendMedium)), Modifiers[0]), FixedFactory.dfa(2)));
		}
		else
		{
			scratch = FixedFactory.dey(70);
		}
		if (Fixed.ddw(scratch, reach))
		{
			speed = FixedMath.Max(speed, FixedMath.dbn(Fixed.ddo(Fixed.ddj(scratch, reach), FixedFactory.dey(550))));
		}
		scratch = Fixed.dek(planar, 1250);
		if (state.Potential != 0)
		{
			Fixed bonus = Fixed.ddo(Attributes[BodyRadius], FixedFactory.hio);
			if (!IsStyle(PlayStyle.fsg))
			{
				bonus = Fixed.ddo(bonus, FixedFactory.dey(80));
			}
			scratch = FixedMath.dbr(scratch, Fixed.del(1, Fixed.ddo(bonus, FixedFactory.dey(70))));
		}
		else
		{
			scratch = Fixed.ddo(scratch, FixedFactory.dey(75));
		}
		speed = Fixed.ddo(speed, Fixed.ddn(Fixed.dem(1, scratch), 1));
		// allowed is read from AnimState before the Ranking-depth test, and it both chooses the
		// penalty there and applies the dey(75) factor at the end.
		allowed = IsShotAllowed(AnimState);
		if (AnimState == AnimId.bjz)
		{
			speed = Fixed.ddo(speed, FixedFactory.dey(105));
		}
		if (Fixed.ddx(state.Ranking.d, HeadingLimit))
		{
			Fixed edge;
			Fixed margin;
			if (state.Inventory == Limb.bjz)
			{
				edge = Fixed.ddo(HeadingLimit, FixedFactory.dey(40));
				margin = Fixed.dda(BlendMedium);
			}
			else
			{
				edge = Fixed.ddo(HeadingLimit, FixedFactory.dey(HalfRange));
				margin = Fixed.dda(FrictionDamp);
			}
			scratch = Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(FixedMath.dbi(Fixed.ddj(edge, state.Ranking.d)), Fixed.ddo(margin, Scale2))), Fixed.ddj(edge, Fixed.ddo(margin, Scale2)));
			bool beyond = Fixed.def(Fixed.ddj(state.Ranking.d, edge), 0);
			Fixed penalty = FixedFactory.hin;
			// The extra penalty applies when the shot-allowed state and the beyond-edge state
			// differ. bjz, blc, bky and blb each add a Control-dependent term on top of it.
			if (allowed ^ beyond)
			{
				penalty = FixedFactory.dey(110);
				if (AnimState == AnimId.bjz)
				{
					penalty = Fixed.ddi(penalty, Fixed.ddo(FixedFactory.dey(60), Fixed.del(1, FixedMath.Max(FixedFactory.him, Fixed.ddj(state.Control, FixedFactory.dey(HalfRange))))));
				}
				else if (AnimState == AnimId.blc || AnimState == AnimId.bky || AnimState == AnimId.blb)
				{
					penalty = Fixed.ddi(penalty, Fixed.ddo(FixedFactory.dey(20), Fixed.del(1, FixedMath.Max(FixedFactory.him, Fixed.ddj(FixedFactory.dey(HalfRange), state.Control)))));
				}
			}
			speed = Fixed.ddi(speed, Fixed.ddo(FixedMath.dbs(scratch), penalty));
			// This needs Potential above zero, not just nonzero.
			if (Fixed.def(state.Standing.d, 0) && state.Potential > 0)
			{
				Fixed wall = GetWallLimit(-15);
				if (Fixed.ddw(state.Ranking.d, wall))
				{
					scratch = Fixed.ddp(Fixed.ddj(state.Ranking.d, wall), Fixed.ddj(HeadingLimit, wall));
					speed = Fixed.ddi(speed, Fixed.dek(Fixed.ddo(scratch, state.Standing.d), HalfRange));
				}
			}
		}
		else
		{
			// If Ranking.d does not pass the ddx test against HeadingLimit, the whole edge penalty
			// is replaced by Fixed.ddn(speed, 2).
			speed = Fixed.ddn(speed, 2);
		}
		if (state.Potential != 0)
		{
			scratch = Fixed.ddp(FixedMath.Max(Fixed.dda(-1), Fixed.ddj(FixedFactory.dey(HalfRange), reach)), FixedFactory.dey(HalfRange));
		}
		else
		{
			scratch = Fixed.ddp(FixedMath.Max(Fixed.dda(-1), Fixed.ddj(FixedFactory.dey(75), reach)), FixedFactory.dey(75));
		}
		// A scratch value passing deg uses one scaling, and any other value uses a form bounded
		// below by him, so the reach term cannot push speed below that.
		speed = Fixed.ddo(speed, Fixed.deg(scratch, 0) ? Fixed.ddk(scratch, 1) : FixedMath.Max(FixedFactory.him, Fixed.dem(1, Fixed.ddo(scratch, FixedFactory.dey(HalfRange)))));
		speed = Fixed.ddi(speed, Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(state.Ranking.y, state.Pos.y) * Physics), Fixed.deh(BodyRadius, Scale2)));
		// The cursor term compares CursorPose.crh() with GetEffectiveLimit(). When Potential is
		// zero it is also scaled by Attributes[AnchorIndex].
		scratch = Fixed.ddp(FixedMath.Max(FixedFactory.him, Fixed.ddj(Fixed.ddp(CursorPose.crh(), GetEffectiveLimit()), FixedFactory.dey(20))), FixedFactory.dey(80));
		if (state.Potential == 0)
		{
			scratch = Fixed.ddo(scratch, Fixed.ddj(FixedFactory.dey(BaseSpeed), Fixed.ddo(Fixed.ddo(Attributes[AnchorIndex], FixedFactory.hio), FixedFactory.dey(75))));
		}
		speed = Fixed.ddo(speed, Fixed.ddi(FixedFactory.dey(80), Fixed.ddo(scratch, FixedFactory.dey(120))));
		if (allowed)
		{
			speed = Fixed.ddo(speed, FixedFactory.dey(75));
		}
		return speed;
	}
}
