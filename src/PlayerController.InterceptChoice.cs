/*
 * Plans how this player meets the ball. It reads the ball's predicted path through ball.GetStep
 * and picks a step to play, a stand point (Anchor), a stroke (AnimState) and a timing (AnimTimer,
 * ReferenceTime). SolveApproachTime scores each candidate step, and the method keeps the best
 * score seen so far. The work runs in stages: an optional early search before the first bounce, a
 * search for players far from the centre that walks out from a randomised start step, and a
 * general forward scan. On sides marked by FlagsPerPlayer, it then sorts out with the partner
 * through ControlFlags who goes for the ball. It returns false when no plan is made.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Returns true when it has set a plan, which may also be to stand still or leave the ball to
	/// the partner. Returns false when no step was chosen; some of those paths leave Anchor
	/// changed.
	/// </summary>
	internal bool ChooseAction()
	{
		BallPhysics ball = PlayerController.Court.Ball2;
		// An empty path means there is nothing to search. This exit comes before the state resets
		// further down, so counters and flags keep their old values.
		if (ball.StepCount == 0)
		{
			return false;
		}
		// The ball has not bounced yet, a first bounce is predicted, and the roll start's y times
		// Physics is below zero. In that case the player holds position: the anchor is its own
		// spot at zero height, and the timer is NoCooldown.
		if (ball.BounceCount == 0 && ball.BounceSteps[0] != -1 && Fixed.LessInt(ball.RollStart.y * this.Physics, 0))
		{
			this.Anchor.x = this.PosX;
			this.Anchor.y = this.PosY;
			this.Anchor.d = Fixed.FromInt(0);
			this.AnimTimer = PlayerController.NoCooldown;
			return true;
		}
		// The partner is in slot CourtSlot ^ 2, so slots 0 and 2 pair up, as do 1 and 3. Both
		// players of a pair read the same FlagsPerPlayer[CourtSlot & 1]. For example, slots 1 and
		// 3 both use FlagsPerPlayer[1].
		PlayerController partner = PlayerController.Court.Players[this.CourtSlot ^ 2];
		// On a flagged side in the Serve phase, after HasServed, with a partner whose Soul is not
		// Computer, this player makes no plan.
		if (PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1] && PlayerController.Court.HasServed && partner.Profile.Soul != PlayerRole.Computer && PlayerController.Court.Phase == MatchPhase.Serve)
		{
			return false;
		}
		Fixed margin;
		FixedVector direction;
		FixedVector startPos;
		FixedVector target = default(FixedVector);
		Fixed time;
		Fixed startTime;
		AnimId stroke;
		AnimId bestStroke;
		int firstStep;
		int bestStep;
		int bounceIndex;
		int step;
		Fixed score;
		Fixed bestScore;
		Fixed offset;
		Fixed bestOffset;
		Fixed floor;
		FixedVector bestAnchor;
		FixedVector bestStart;
		FixedVector bestPos;
		FixedVector start;
		int poachStep;
		bool specialMode;
		Fixed maxDepth;
		int targetFrame;
		int bounceStep;
		Fixed rounded;
		// These per-decision counters and latches are reset only once the early exits are passed.
		// The behind case in the general scan sets BlockCount and RetryCount again.
		this.BlockCount = (this.RetryCount = 0);
		this.PathLatched = true;
		this.CurrentStep = PlayerController.NoCooldown;
		// margin is added to this player's scaled PosY to form maxDepth for the general scan. The
		// early search and the far branch overwrite it.
		margin = Fixed.FromInt(100);
		direction = this.CursorPose;
		// ComputeSpawnPosition gives both startPos and its time, startTime. When a candidate's
		// time is later than startTime, the start is pushed along the cursor direction before a
		// stroke is picked.
		startTime = this.ComputeSpawnPosition(out startPos, false);
		stroke = this.AnimState;
		bestStroke = AnimId.None;
		// firstStep is the path index for the ball's current StepClock. No search goes below it.
		// For example, a product of 12.0 starts the searches at step 12.
		rounded = Fixed.MultiplyInt(ball.StepClock, CGameTe.TargetFps);
		firstStep = rounded.ToInt();
		bestStep = -1;
		// bounceIndex is 1 while BounceCount is zero and 0 afterwards. Before any bounce,
		// BounceSteps[bounceIndex] and BounceStepIndex[bounceIndex] therefore read the second
		// entry.
		bounceIndex = (ball.BounceCount != 0) ? 0 : 1;
		score = default(Fixed);
		bestScore = default(Fixed);
		offset = default(Fixed);
		bestOffset = default(Fixed);
		floor = default(Fixed);
		bestAnchor = default(FixedVector);
		bestStart = default(FixedVector);
		bestPos = default(FixedVector);
		start = default(FixedVector);
		direction.Normalize();
		target.d = Fixed.FromInt(0);
		poachStep = -1;
		// specialMode depends only on the value of CounterBuffer[3]. The far branch can clear it
		// again.
		specialMode = PlayerController.Court.CounterBuffer[3] == 8 || PlayerController.Court.CounterBuffer[3] == 5;
		if (PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1] & specialMode && ball.BounceCount == 0 && ball.BounceStepIndex[0] != -1 && ball.BounceSteps[0] != -1)
		{
			// Clearing AnimState makes the far search choose a fresh stroke through
			// SelectRallyAnim, because it only does so while AnimState is None.
			this.AnimState = AnimId.None;
			// Scans the points before the first bounce. It starts at the later of firstStep and
			// BounceStepIndex[0], skips points below Elevation, and stops once a point rises above
			// 75% of HeadingLimit.
			for (step = Mathf.Max(firstStep, ball.BounceStepIndex[0]); step < ball.BounceSteps[0]; step++)
			{
				target = ball.GetStep(step, false, false).Pos;
				if (!Fixed.Less(target.d, this.Elevation))
				{
					if (Fixed.Greater(target.d, Fixed.Multiply(this.HeadingLimit, FixedFactory.Percent(75))))
					{
						break;
					}
					// Height is zeroed so SolveApproachTime works on a ground-level target. The
					// function may also change target through the ref.
					target.d = Fixed.FromInt(0);
					time = Fixed.Subtract(Fixed.IntMultiply(step, CGameTe.FrameTimeMs), ball.StepClock);
					// A score under the ShortRange percentage accepts this step. margin becomes
					// the scaled depth gap to the target. A found step also blocks the far branch
					// through its poachStep == -1 test, so control goes on to the general scan.
					if (Fixed.Less(score = this.SolveApproachTime(ref target, time, ref startPos, out offset, PlayerController.Direction2.Lowest), FixedFactory.Percent(PlayerController.ShortRange)))
					{
						poachStep = step;
						margin = Fixed.Subtract(this.PosY, target.y) * this.Physics;
						break;
					}
				}
			}
		}
		// The far branch is entered when |PosY| is over 1000, or when it is over 800 and the
		// cursor's scaled y is at most -0.5.
		if (Fixed.GreaterInt(FixedMath.Abs(this.PosY), 1000) || (Fixed.GreaterInt(FixedMath.Abs(this.PosY), 800) && Fixed.LessOrEqual(this.CursorPose.y * this.Physics, FixedFactory.Percent(-50))))
		{
			if (Fixed.LessInt(PlayerController.Court.Ball2.ShotSpeed.d, 1200) && poachStep == -1)
			{
				step = -1;
				// When the ball heads for a second bounce, this finds the first point at or in
				// front of this player's scaled depth. The point's height then decides between
				// FindTargetFrame with no start, that step itself (above 90% of HeadingLimit), or
				// FindTargetFrame from that step.
				if (ball.IsSecondBounce())
				{
					int searchStep;
					int searchEnd = ball.StepCount;
					if (ball.BounceCount == 0 && ball.BounceSteps[0] != -1)
					{
						searchStep = ball.BounceSteps[0];
						if (ball.BounceSteps[1] != -1)
						{
							searchEnd = ball.BounceSteps[1];
						}
					}
					else
					{
						searchStep = firstStep;
					}
					for (; searchStep < searchEnd; searchStep++)
					{
						FixedVector searchPos = ball.GetStep(searchStep, false, false).Pos;
						if (Fixed.LessOrEqual(searchPos.y * this.Physics, this.PosY * this.Physics))
						{
							if (Fixed.Greater(searchPos.d, this.GetFloorLimit()))
							{
								step = this.FindTargetFrame(true, -1);
							}
							else if (Fixed.Greater(searchPos.d, Fixed.Multiply(this.HeadingLimit, FixedFactory.Percent(90))))
							{
								step = searchStep;
							}
							else
							{
								step = this.FindTargetFrame(true, searchStep);
							}
							break;
						}
					}
					// If the scan found nothing, FindTargetFrame is still tried in two cases: when
					// the shot's |y| speed is under 4000, or when the later bounce lands deeper
					// than 100 short of this player's depth.
					if (step == -1 && (Fixed.LessInt(FixedMath.Abs(ball.ShotSpeed.y), 4000) || (ball.BounceSteps[bounceIndex] != -1 && Fixed.Greater(FixedMath.Abs(ball.GetStep(ball.BounceSteps[bounceIndex], false, false).Pos.y), Fixed.SubtractInt(FixedMath.Abs(this.PosY), 100)))))
					{
						step = this.FindTargetFrame(true, -1);
					}
				}
				else
				{
					step = this.FindTargetFrame(true, -1);
				}
				if (step == -1)
				{
					return false;
				}
				// firstCandidate is kept so that, in specialMode, steps before it are only scored
				// when the ball is no higher than HeadingLimit.
				int firstCandidate = step;
				// When the first bounce lands at |y| of 1239 or more, the start moves to that
				// bounce step plus a BlendMedium fraction of TargetFps and a HalfRange-percent
				// offset. If that runs past the path, there is no plan.
				if (ball.BounceCount == 0 && ball.BounceSteps[0] != -1 && Fixed.GreaterOrEqualInt(FixedMath.Abs(ball.GetStep(ball.BounceSteps[0], false, false).Pos.y), 1239))
				{
					rounded = Fixed.Add(Fixed.IntAdd(ball.BounceSteps[0], Fixed.MultiplyInt(FixedFactory.Percent(PlayerController.BlendMedium), CGameTe.TargetFps)), FixedFactory.Percent(PlayerController.HalfRange));
					step = rounded.ToInt();
					if (step >= ball.StepCount)
					{
						return false;
					}
				}
				// ratio blends between the later bounce-peak step and the first bounce step. A
				// value of 1 keeps the current step. The depth, the Baseliner style and a peak at
				// or above 115% of the ceiling limit each lower it.
				Fixed ratio = Fixed.FromInt(1);
				if (Fixed.GreaterOrEqualInt(FixedMath.Abs(ball.GetStep(step, false, false).Pos.y), 1800))
				{
					ratio = FixedFactory.Percent(PlayerController.HalfRange);
				}
				else
				{
					if (this.IsStyle(PlayStyle.Baseliner))
					{
						ratio = FixedFactory.Percent(75);
					}
					if (Fixed.GreaterOrEqual(ball.GetStep(ball.BounceStepIndex[bounceIndex], false, false).Pos.d, Fixed.Multiply(this.GetCeilingLimit(), FixedFactory.Percent(115))))
					{
						ratio = Fixed.IntSubtract(1, Fixed.Multiply(this.Modifiers[0], FixedFactory.Permille(1)));
					}
				}
				PlayerController receiver = PlayerController.Court.Players[PlayerController.Court.CounterBuffer[0]];
				bool lateMode = false;
				if (specialMode)
				{
					// specialMode survives only if Attributes[16] is more than 65 below
					// Attributes[0] and the later bounce peaks under HeadingLimit. Then ratio 0
					// puts the start at the first bounce step.
					if (Fixed.Less(this.Attributes[16], Fixed.SubtractInt(this.Attributes[0], 65)) && ball.BounceStepIndex[bounceIndex] != -1 && Fixed.Less(ball.GetStep(ball.BounceStepIndex[bounceIndex], false, false).Pos.d, this.HeadingLimit))
					{
						lateMode = true;
						ratio = Fixed.FromInt(0);
					}
					else
					{
						specialMode = false;
					}
				}
				else if (PlayerController.Court.CounterBuffer[3] == 9 && Fixed.LessInt(receiver.CursorPose.y * receiver.Physics, 0))
				{
					// When CounterBuffer[3] is 9 and the receiver's scaled cursor y is negative,
					// ratio is capped at 80% and depth is measured at the ball.
					lateMode = true;
					ratio = FixedMath.Min(ratio, FixedFactory.Percent(80));
				}
				// Sets step to BounceStepIndex[bounceIndex]·ratio, plus BounceSteps[0]·(1−ratio)
				// before a bounce. For example, ratio 0.75, index 40 and first bounce 20 give 30 +
				// 5 = 35.
				if (Fixed.NotEqualInt(ratio, 1))
				{
					rounded = Fixed.IntMultiply(ball.BounceStepIndex[bounceIndex], ratio);
					step = rounded.ToInt();
					if (ball.BounceCount == 0)
					{
						step += Fixed.Truncate(Fixed.IntMultiply(ball.BounceSteps[0], Fixed.IntSubtract(1, ratio)));
					}
				}
				step = Mathf.Max(firstStep, step);
				// Second walks forward from the start. First tries one randomised step and then
				// returns to startStep. Third walks backward from startStep−2.
				PlayerController.SearchPhase phase = PlayerController.SearchPhase.Second;
				int startStep = step;
				FixedVector stepPos = ball.GetStep(step, false, false).Pos;
				// Whether the ball is deeper than baseline decides if the randomised step is
				// sought forward or backward.
				Fixed baseline = Fixed.IntAdd(1189, this.SwingTime);
				Fixed previousDepth = FixedMath.Abs(stepPos.y);
				// In lateMode the depth compared is the ball's own, so the forward walk stops at
				// once, on the first point it accepts.
				Fixed playerDepth = FixedMath.Abs(lateMode ? stepPos.y : this.PosY);
				// skill is Attributes[32]/100. The random fraction below is spread·RandomHb +
				// shift, and both of its terms change with skill.
				Fixed skill = Fixed.Multiply(this.Attributes[32], FixedFactory.Hundredth);
				int edge = step;
				Fixed spread = Fixed.Subtract(FixedFactory.Percent(80), Fixed.Multiply(FixedFactory.Percent(PlayerController.FrictionDamp), skill));
				Fixed shift = Fixed.Add(FixedFactory.Percent(-10), Fixed.Multiply(FixedFactory.Percent(PlayerController.AnimOffset), skill));
				floor = this.GetFloorLimit();
				// Walks forward from step while the ball stays deeper than baseline and under 85%
				// of the floor limit. A step that breaks either rule is excluded by backing up
				// one. The walk also stops where the ball's depth passes the player's.
				if (Fixed.Greater(previousDepth, baseline))
				{
					if (Fixed.LessOrEqual(playerDepth, previousDepth))
					{
						for (; edge < ball.StepCount; edge++)
						{
							FixedVector forwardPos = ball.GetStep(edge, false, false).Pos;
							Fixed forwardDepth = FixedMath.Abs(forwardPos.y);
							if (Fixed.GreaterOrEqual(forwardPos.d, Fixed.Multiply(floor, FixedFactory.Percent(85))) || Fixed.LessOrEqual(forwardDepth, baseline))
							{
								edge--;
								break;
							}
							if (Fixed.Less(playerDepth, previousDepth) && Fixed.GreaterOrEqual(playerDepth, forwardDepth))
							{
								break;
							}
							previousDepth = forwardDepth;
						}
						if (edge > step)
						{
							// Picks a step between step and edge. For example, step 30, edge 40
							// and a fraction of 0.3 give 40 − 3 = 37.
							rounded = Fixed.IntSubtract(edge, Fixed.IntMultiply(edge - step, Fixed.Add(Fixed.Multiply(spread, CGameTe.RandomHb()), shift)));
							step = rounded.ToInt();
							phase = PlayerController.SearchPhase.First;
						}
					}
				}
				else if (Fixed.Greater(playerDepth, previousDepth))
				{
					// The backward walk is bounded at 35% of the way back to the first bounce, or
					// to 0 after a bounce. For example, step 40 and a first bounce at 20 stop at
					// 33.
					int lowestStep = (ball.BounceCount != 0) ? 0 : ball.BounceSteps[0];
					rounded = Fixed.IntSubtract(step, Fixed.IntMultiply(step - lowestStep, FixedFactory.Percent(35)));
					for (int stopStep = rounded.ToInt(); edge >= stopStep; edge--)
					{
						FixedVector backwardPos = ball.GetStep(edge, false, false).Pos;
						Fixed backwardDepth = FixedMath.Abs(backwardPos.y);
						// Stops, keeping the last good step, when the ball drops under 90% of
						// HeadingLimit or gets deeper than baseline.
						if (Fixed.Less(backwardPos.d, Fixed.Multiply(this.HeadingLimit, FixedFactory.Percent(90))) || Fixed.Greater(backwardDepth, baseline))
						{
							edge++;
							break;
						}
						if (Fixed.Less(playerDepth, previousDepth) && Fixed.GreaterOrEqual(playerDepth, backwardDepth))
						{
							break;
						}
						previousDepth = backwardDepth;
					}
					if (edge < step)
					{
						rounded = Fixed.IntAdd(edge, Fixed.IntMultiply(step - edge, Fixed.Add(Fixed.Multiply(spread, CGameTe.RandomHb()), shift)));
						step = rounded.ToInt();
						phase = PlayerController.SearchPhase.First;
					}
				}
				// The random offset can leave the path, so the step is clamped to valid indices.
				step = Mathf.Clamp(step, 0, ball.StepCount - 1);
				FixedVector candidate;
				bool searchDone = false;
				do
				{
					candidate = ball.GetStep(step, false, false).Pos;
					if (Fixed.LessInt(FixedMath.Abs(candidate.y), 1800))
					{
						// Only points shallower than 1800 are scored. In specialMode, an early
						// step is skipped when the ball is above HeadingLimit.
						if (!specialMode || Fixed.LessOrEqual(candidate.d, this.HeadingLimit) || step >= firstCandidate)
						{
							time = Fixed.Subtract(Fixed.IntMultiply(step, CGameTe.FrameTimeMs), ball.StepClock);
							target.x = candidate.x;
							target.y = candidate.y;
							// AnimState stays None until a step is accepted, so the stroke is
							// picked again for each candidate.
							if (this.AnimState == AnimId.None)
							{
								if (Fixed.Greater(time, startTime))
								{
									// Pushes the start along the normalised cursor direction by
									// HalfRange times Acceleration times the squared time gap.
									start = FixedVector.Add(startPos, FixedVector.Scale(FixedVector.Scale(FixedVector.Scale(direction, Fixed.FromInt(PlayerController.HalfRange)), this.tuning.Acceleration), FixedMath.Square(Fixed.Subtract(startTime, time))));
								}
								else
								{
									start = startPos;
								}
								start.y = candidate.y;
								stroke = this.SelectRallyAnim(ref candidate, ref start);
							}
							// Moves the stand point sideways by the stroke's front-pose x, so the
							// body stands off the ball and not on it.
							target.x = Fixed.Subtract(target.x, this.GetFrontPose(stroke).x * this.Physics);
							Fixed reach = Fixed.IntMultiply(PlayerController.BodyRadius, this.Scale2);
							Fixed candidateDepth = FixedMath.Abs(candidate.y);
							Fixed ownDepth = FixedMath.Abs(this.PosY);
							// A ball well in front (by more than reach) moves the target by reach.
							// A deep ball moves it by 40·Scale2 minus the step offset, but only
							// when the ball is at least that much deeper.
							if (Fixed.Less(candidateDepth, Fixed.Subtract(ownDepth, reach)))
							{
								target.y = Fixed.Add(target.y, reach * this.Physics);
							}
							else
							{
								Fixed extra = Fixed.Subtract(Fixed.IntMultiply(40, this.Scale2), this.ComputeStepOffset(step, ref candidate));
								if (Fixed.GreaterOrEqual(candidateDepth, Fixed.Add(ownDepth, extra)))
								{
									target.y = Fixed.Add(target.y, extra * this.Physics);
								}
							}
							// The tighter Tolerance is required when the target lies at least
							// HalfRange nearer than the player's depth. Otherwise the ShortRange
							// percentage applies.
							Fixed threshold = Fixed.LessOrEqual(Fixed.AddInt(FixedMath.Abs(target.y), PlayerController.HalfRange), FixedMath.Abs(this.PosY)) ? FixedFactory.Tolerance : FixedFactory.Percent(PlayerController.ShortRange);
							if (Fixed.Less(score = this.SolveApproachTime(ref target, time, ref startPos, out offset, PlayerController.Direction2.Lowest), threshold))
							{
								this.Anchor.x = target.x;
								this.Anchor.y = target.y;
								this.Anchor.d = candidate.d;
								this.AnimState = stroke;
								searchDone = true;
								break;
							}
							// With <=, a later step with an equal score replaces an earlier one.
							if (bestStep == -1 || Fixed.LessOrEqual(score, bestScore))
							{
								bestStep = step;
								bestScore = score;
								bestOffset = offset;
								bestAnchor.x = target.x;
								bestAnchor.y = target.y;
								bestAnchor.d = candidate.d;
								bestPos = candidate;
								bestStart = start;
							}
						}
					}
					// After First, the next pass scores startStep itself. Second steps forward by
					// a ShortRange fraction of TargetFps, and Third steps back by a 5% fraction.
					switch (phase)
					{
					case PlayerController.SearchPhase.First:
						phase = PlayerController.SearchPhase.Second;
						step = startStep;
						break;
					case PlayerController.SearchPhase.Second:
						step += Fixed.Truncate(Fixed.Add(Fixed.MultiplyInt(FixedFactory.Percent(PlayerController.ShortRange), CGameTe.TargetFps), FixedFactory.Percent(PlayerController.HalfRange)));
						break;
					case PlayerController.SearchPhase.Third:
						step -= Fixed.Truncate(Fixed.Add(Fixed.MultiplyInt(FixedFactory.Percent(5), CGameTe.TargetFps), FixedFactory.Percent(PlayerController.HalfRange)));
						break;
					}
					bool exhausted = false;
					// Third ends once the step falls before the first bounce, or before 0 after a
					// bounce. A forward walk that reaches depth 1800 or the later bounce turns to
					// Third, unless startStep < 2 leaves no room to go back.
					if (phase == PlayerController.SearchPhase.Third)
					{
						if (step < ((ball.BounceCount != 0) ? 0 : ball.BounceSteps[0]))
						{
							exhausted = true;
						}
					}
					else if (Fixed.GreaterOrEqualInt(FixedMath.Abs(candidate.y), 1800) || (ball.BounceSteps[bounceIndex] != -1 && step >= ball.BounceSteps[bounceIndex]))
					{
						if (startStep < 2)
						{
							exhausted = true;
						}
						else
						{
							phase = PlayerController.SearchPhase.Third;
							step = startStep - 2;
						}
					}
					// At the end, the best-scoring step is used. The stroke is picked for it only
					// if no step was accepted earlier. step is −1 when nothing was scored.
					if (exhausted)
					{
						if (bestStep != -1)
						{
							step = bestStep;
							this.Anchor = bestAnchor;
							score = bestScore;
							offset = bestOffset;
							stroke = this.AnimState;
							if (this.AnimState == AnimId.None)
							{
								this.AnimState = this.SelectRallyAnim(ref bestPos, ref bestStart);
							}
						}
						else
						{
							step = -1;
						}
						searchDone = true;
						break;
					}
				}
				while (step < ball.StepCount);
				// The loop can also leave by running past StepCount without ending a search, and
				// that means no plan.
				if (!searchDone)
				{
					return false;
				}
				// The anchor's side, read as its x gap times Modifiers[FrictionDamp], picks
				// BackWallX or ForehandOffset. The plan is committed only when the anchor height
				// reaches 98% of that value.
				Fixed sideOffset = Fixed.LessOrEqualInt(Fixed.Multiply(Fixed.Subtract(this.Anchor.x, this.PosX) * this.Physics, this.Modifiers[PlayerController.FrictionDamp]), 0) ? this.BackWallX : this.ForehandOffset;
				if (Fixed.GreaterOrEqual(this.Anchor.d, Fixed.Multiply(sideOffset, FixedFactory.Percent(98))) && step != -1)
				{
					int bonus = this.GetCoachingBonus(AbilityKind.Footwork);
					bool tryAlternate = bonus != 0;
					// A small coaching bonus makes the alternate stroke a chance of |bonus| out of
					// ShortRange.
					if (tryAlternate && Mathf.Abs(bonus) < PlayerController.ShortRange)
					{
						tryAlternate = CGameTe.RandomInt(PlayerController.ShortRange) < Mathf.Abs(bonus);
					}
					Fixed delay;
					// A negative score delays the swing by score·HalfRange% times the signed depth
					// share dy·|dy|/(dx²+dy²). For example, dx 3 and dy 4 give 0.64. No distance
					// gives One.
					if (Fixed.LessInt(score, 0))
					{
						Fixed deltaX = FixedMath.Abs(Fixed.Subtract(this.Anchor.x, this.PosX));
						Fixed deltaY = Fixed.Subtract(this.Anchor.y, this.PosY) * this.Physics;
						Fixed distanceSquared = Fixed.Add(FixedMath.Square(deltaX), FixedMath.Square(deltaY));
						Fixed share = Fixed.IsNonZero(distanceSquared) ? Fixed.Divide(Fixed.Multiply(deltaY, FixedMath.Abs(deltaY)), distanceSquared) : FixedFactory.One;
						delay = Fixed.Multiply(Fixed.Multiply(score, FixedFactory.Percent(PlayerController.HalfRange)), share);
						tryAlternate = false;
					}
					else
					{
						delay = Fixed.FromInt(0);
					}
					time = Fixed.Subtract(Fixed.IntMultiply(step, ball.TimeStep), ball.StepClock);
					this.ReferenceTime = Fixed.Add(time, delay);
					// AnimTimer counts the steps from StepOffsetCounter to the chosen step, plus
					// one, plus the delay in steps. ReferenceTime is then scaled by 1000 and put
					// onto MatchTimer.
					rounded = Fixed.Add(Fixed.IntAdd(step - ball.StepOffsetCounter + 1, Fixed.Divide(delay, ball.TimeStep)), FixedFactory.Percent(PlayerController.HalfRange));
					this.AnimTimer = rounded.ToInt();
					this.ReferenceTime = Fixed.Add(Fixed.MultiplyInt(this.ReferenceTime, 1000), CGameTe.MatchTimer);
					// A negative timer means the step is already behind the counter, so the timing
					// is cleared instead of starting the Approach mode.
					if (this.AnimTimer < 0)
					{
						this.ReferenceTime = Fixed.FromInt(0);
						this.AnimTimer = PlayerController.NoCooldown;
					}
					else
					{
						this.Mode = AnimState2.Approach;
					}
					this.ComputedSpeed = score;
					this.ComputedOffset = offset;
					this.Coach = ball.GetStep(step, false, false);
					if (GameSettings.m_pCurrent.m_LogGameplay >= 20)
					{
						Debug.LogFormat("AI.{0} => Good({1}, {2}); NBFS = {3} ; Step {4} = ({5}, {6}) -> {7}", new object[] { this.CourtSlot, this.Anchor.x.ToInt(), this.Anchor.y.ToInt(), this.AnimTimer, step, this.Coach.Pos.x.ToInt(), this.Coach.Pos.y.ToInt(), ball.StepOffsetCounter + ball.BufferStart + step });
					}
					// A long wait of 40 or more first tries TryApplyAction. If that fails, an
					// alternate stroke may be tried.
					if (this.AnimTimer >= 40)
					{
						tryAlternate = !this.TryApplyAction(true);
					}
					if (tryAlternate && Fixed.LessOrEqual(score, FixedFactory.Percent(5)))
					{
						Limb limb = GetBoneRig(this.AnimState);
						// Only a stroke whose limb goes against the sign of the bonus is swapped.
						// The margin test tightens as Reach and |bonus| grow.
						if ((limb == Limb.Forehand && bonus < 0) || (limb == Limb.Backhand && bonus > 0))
						{
							if (Fixed.LessOrEqual(Fixed.Subtract(Fixed.Subtract(score, FixedFactory.Percent(5)), Fixed.Multiply(FixedFactory.Percent(PlayerController.FrictionDamp), Fixed.IntSubtract(1, this.GetLimbBase(SkillKind.Reach, true)))), Fixed.Multiply(FixedFactory.Percent(PlayerController.FrictionDamp), Fixed.IntSubtract(1, Fixed.IntMultiply(Mathf.Abs(bonus), FixedFactory.Hundredth)))))
							{
								AnimId alternate = (AnimId)((limb == Limb.Forehand) ? (3 + this.Modifiers[31].ToInt()) : this.Modifiers[32].ToInt());
								// Swaps the front-pose offset of the current stroke for that of
								// the alternate, re-solves, and keeps the alternate only if its
								// score stays within 5%.
								target = this.Anchor;
								target.x = Fixed.Add(target.x, this.GetFrontPose(this.AnimState).x * this.Physics);
								target.x = Fixed.Subtract(target.x, this.GetFrontPose(alternate).x * this.Physics);
								if (Fixed.LessOrEqual(score = this.SolveApproachTime(ref target, time, ref startPos, out offset, PlayerController.Direction2.Lowest), FixedFactory.Percent(5)))
								{
									this.IsFatigued = true;
									this.Anchor = target;
									this.AnimState = alternate;
									this.ComputedSpeed = score;
									this.ComputedOffset = offset;
								}
							}
						}
					}
					return true;
				}
				// The far branch made no plan. A step that was found, with the player deeper than
				// 790, widens maxDepth by 400; otherwise the margin is 0.
				if (step != -1 && Fixed.GreaterInt(FixedMath.Abs(this.PosY), 790))
				{
					margin = Fixed.FromInt(400);
				}
				else
				{
					margin = Fixed.FromInt(0);
				}
			}
		}
		maxDepth = Fixed.Add(this.PosY * this.Physics, margin);
		step = Mathf.Max(firstStep, 0);
		floor = this.GetFloorLimit();
		bestStep = -1;
		if (ball.BounceCount == 0 && ball.BounceSteps[0] != -1)
		{
			// Before the first bounce, maxDepth may not go past 175 short of the roll start's
			// depth.
			maxDepth = FixedMath.Min(maxDepth, Fixed.SubtractInt(FixedMath.Abs(ball.RollStart.y), 175));
		}
		stroke = this.AnimState;
		targetFrame = this.FindTargetFrame(true, -1);
		bounceStep = ball.BounceSteps[0];
		if (targetFrame >= 0)
		{
			// Averages the target frame with the first bounce using integer division, for example
			// 41 and 20 give 20 + 10 = 30. Steps from the bounce up to this frame are skipped
			// below.
			targetFrame = targetFrame * 2 / 4 + bounceStep * 2 / 4;
		}
		FixedVector point;
		bool chosen = false;
		do
		{
			point = ball.GetStep(step, false, false).Pos;
			Fixed sideLimit = Fixed.LessOrEqualInt(Fixed.Multiply(Fixed.Subtract(point.x, this.PosX) * this.Physics, this.Modifiers[PlayerController.FrictionDamp]), 0) ? this.BackWallX : this.ForehandOffset;
			Fixed stepOffset = this.ComputeStepOffset(step, ref point);
			// behind means the point is deeper than this player on the scaled y axis. It relaxes
			// the height limit and changes the depth offset.
			bool behind = Fixed.GreaterInt(Fixed.Subtract(point.y, this.PosY) * this.Physics, 0);
			// A point is scored only if it lies under a depth cap and its height is between the
			// side limit (98% when not behind) and a HalfRange share of the floor limit.
			if (Fixed.LessOrEqual(point.y * this.Physics, Fixed.IntSubtract(PlayerController.BaseSpeed, Fixed.Subtract(Fixed.IntMultiply(40, this.Scale2), stepOffset))))
			{
				if (Fixed.GreaterOrEqual(point.d, Fixed.Multiply(sideLimit, behind ? FixedFactory.One : FixedFactory.Percent(98))) && Fixed.Less(point.d, Fixed.Multiply(floor, FixedFactory.Percent(PlayerController.HalfRange))))
				{
					if (step < ball.BounceSteps[0] || step > targetFrame)
					{
						time = Fixed.Subtract(Fixed.IntMultiply(step, CGameTe.FrameTimeMs), ball.StepClock);
						target.x = point.x;
						target.y = point.y;
						if (Fixed.Greater(time, startTime))
						{
							start = FixedVector.Add(startPos, FixedVector.Scale(FixedVector.Scale(FixedVector.Scale(direction, Fixed.FromInt(PlayerController.HalfRange)), this.tuning.Acceleration), FixedMath.Square(Fixed.Subtract(startTime, time))));
						}
						else
						{
							start = startPos;
						}
						FixedVector reference = start;
						bool overhead = stroke != AnimId.None && GetBoneRig(stroke) == Limb.Overhead;
						// The stroke is picked again when there is none, when being overhead no
						// longer matches the point's height against HeadingLimit, or when the
						// front pose points away from the ball.
						if (stroke == AnimId.None || overhead ^ Fixed.Less(point.d, this.HeadingLimit) || (!overhead && Fixed.LessInt(Fixed.Multiply(this.GetFrontPose(stroke).x * this.Physics, Fixed.Subtract(point.x, start.x)), 0)))
						{
							start.y = point.y;
							stroke = this.SelectRallyAnim(ref point, ref start);
						}
						Fixed yShift = (behind ? Fixed.IntMultiply(-13, this.Scale2) : Fixed.Subtract(Fixed.IntMultiply(40, this.Scale2), stepOffset)) * this.Physics;
						Fixed originalX = target.x;
						target.x = Fixed.Subtract(target.x, this.GetFrontPose(stroke).x * this.Physics);
						target.y = Fixed.Add(target.y, yShift);
						// If the offset would carry the target past the reference start compared
						// with the ball, that coordinate is pinned to the reference.
						if (FixedMath.OppositeSign(Fixed.Subtract(target.x, reference.x), Fixed.Subtract(point.x, reference.x)))
						{
							target.x = reference.x;
						}
						if (FixedMath.OppositeSign(Fixed.Subtract(target.y, reference.y), Fixed.Subtract(point.y, reference.y)))
						{
							target.y = reference.y;
						}
						score = this.SolveApproachTime(ref target, time, ref startPos, out offset, PlayerController.Direction2.Lowest);
						// A score under −5% with x pinned tries the back-pose offset once more.
						if (Fixed.LessInt(score, 0) && Fixed.Less(score, Fixed.Negate(FixedFactory.Percent(5))) && Fixed.Equal(target.x, reference.x))
						{
							target.x = Fixed.Subtract(originalX, this.GetBackPose(stroke).x * this.Physics);
							if (FixedMath.OppositeSign(Fixed.Subtract(target.x, reference.x), Fixed.Subtract(point.x, reference.x)))
							{
								target.x = reference.x;
							}
							score = this.SolveApproachTime(ref target, time, ref startPos, out offset, PlayerController.Direction2.Lowest);
						}
						// A step is accepted when its score is at least 0 and it is shallower than
						// maxDepth, or when it is behind. An earlier best under −5%, with a bounce
						// but no target frame, wins instead.
						if (Fixed.GreaterOrEqualInt(score, 0) && (Fixed.Less(point.y * this.Physics, maxDepth) | behind))
						{
							if (ball.BounceSteps[0] != -1 && targetFrame == -1 && bestStep != -1 && Fixed.Less(bestScore, Fixed.Negate(FixedFactory.Percent(5))))
							{
								step = bestStep;
								this.Anchor = bestAnchor;
								score = bestScore;
								if (this.AnimState == AnimId.None)
								{
									this.AnimState = this.SelectRallyAnim(ref bestPos, ref bestStart);
								}
								chosen = true;
								break;
							}
							this.Anchor.x = Fixed.Subtract(point.x, this.GetFrontPose(stroke).x * this.Physics);
							this.Anchor.y = Fixed.Add(point.y, Fixed.Subtract(Fixed.IntMultiply(40, this.Scale2), stepOffset) * this.Physics);
							this.Anchor.d = point.d;
							this.AnimState = stroke;
							if (behind)
							{
								// For a point behind, both counters are set to CallKind plus the
								// steps left until it, plus one.
								this.BlockCount = (this.RetryCount = PlayerController.Court.CallKind + step - ball.StepOffsetCounter + 1);
							}
							chosen = true;
							break;
						}
						// The 6% penalty on steps before the bounce only changes the best-so-far
						// ranking, since the acceptance test has already run.
						if (ball.BounceCount == 0 && ball.BounceSteps[0] != -1 && step < ball.BounceSteps[0])
						{
							score = Fixed.Add(score, FixedFactory.Percent(6));
						}
						if (bestStep == -1 || Fixed.LessOrEqual(score, bestScore))
						{
							bestStep = step;
							bestScore = score;
							bestOffset = offset;
							bestAnchor.x = Fixed.Subtract(point.x, this.GetFrontPose(stroke).x * this.Physics);
							bestAnchor.y = point.y;
							if (!behind)
							{
								bestAnchor.y = Fixed.Add(bestAnchor.y, Fixed.Subtract(Fixed.IntMultiply(40, this.Scale2), stepOffset) * this.Physics);
							}
							bestAnchor.d = point.d;
							bestPos = point;
							bestStart = start;
							bestStroke = stroke;
						}
					}
				}
			}
			step++;
			// Once the scan nears the later bounce (a ShortRange fraction of TargetFps before it)
			// and a best exists, the search must end here. It either takes the best or lets the
			// ball go.
			if (ball.BounceSteps[bounceIndex] != -1 && Fixed.IntGreaterOrEqual(step, Fixed.IntSubtract(ball.BounceSteps[bounceIndex], Fixed.MultiplyInt(FixedFactory.Percent(PlayerController.ShortRange), CGameTe.TargetFps))) && bestStep != -1)
			{
				bool letGo = false;
				if ((step == firstStep && Fixed.LessInt(bestScore, -1)) || Fixed.LessInt(bestScore, -2))
				{
					letGo = true;
				}
				else if (Fixed.GreaterOrEqual(score, FixedFactory.Percent(5)) && PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1] && Fixed.GreaterInt(FixedMath.Abs(partner.PosY), 1114))
				{
					Fixed gap = Fixed.Subtract(this.PosY, ball.CourtMode) * this.Physics;
					if (Fixed.LessInt(gap, 0) || Fixed.GreaterInt(gap, 200) || Fixed.GreaterInt(FixedMath.Abs(Fixed.Subtract(ball.PositionX, this.PosX)), PlayerController.BaseSpeed))
					{
						Fixed crossDy = Fixed.Subtract(point.y, ball.CourtMode);
						// crossRatio places the partner's depth along the path from CourtMode to
						// the point. For example, 0, 1000 and 500 give 0.5, and crossX is then the
						// midpoint of the two x values.
						Fixed crossRatio = Fixed.IsNonZero(crossDy) ? Fixed.Divide(Fixed.Subtract(partner.PosY, ball.CourtMode), crossDy) : FixedFactory.One;
						Fixed crossX = FixedMath.Lerp(ball.PositionX, point.x, crossRatio);
						if (FixedMath.SameSign(crossX, partner.PosX) || Fixed.LessInt(FixedMath.Abs(crossX), PlayerController.BaseSpeed))
						{
							letGo = true;
						}
					}
				}
				if (letGo)
				{
					// Marks this player as intercepting and clears the partner's Active flag,
					// unless the partner is intercepting too. The player then stands still.
					this.ControlFlags |= ShotFlags.Active | ShotFlags.Intercept;
					if ((partner.ControlFlags & ShotFlags.Intercept) == 0)
					{
						partner.ControlFlags &= ~ShotFlags.Active;
					}
					this.AnimTimer = PlayerController.NoCooldown;
					this.AnimState = AnimId.None;
					this.Anchor.x = this.PosX;
					this.Anchor.y = this.PosY;
					return true;
				}
				step = bestStep;
				this.Anchor = bestAnchor;
				score = bestScore;
				// The stroke is picked again for the best point when none is set or when the
				// stroke changed during the scan.
				if (this.AnimState == AnimId.None || (stroke != AnimId.None && stroke != this.AnimState) || (bestStroke != AnimId.None && bestStroke != stroke))
				{
					bestStart.y = this.Anchor.y;
					this.AnimState = this.SelectRallyAnim(ref bestPos, ref bestStart);
				}
				chosen = true;
				break;
			}
		}
		while (step < ball.StepCount);
		if (!chosen)
		{
			// Without an accepted step, only a best under −5% is used. Otherwise the result is
			// false, and a low last point first pushes the anchor at least 100 deeper than PosY.
			if (bestStep != -1 && Fixed.Less(bestScore, Fixed.Negate(FixedFactory.Percent(5))))
			{
				step = bestStep;
				this.Anchor = bestAnchor;
				score = bestScore;
				offset = bestOffset;
				this.ComputedSpeed = score;
				this.ComputedOffset = offset;
				if (this.AnimState == AnimId.None || (stroke != AnimId.None && stroke != this.AnimState) || (bestStroke != AnimId.None && bestStroke != stroke))
				{
					this.AnimState = this.SelectRallyAnim(ref bestPos, ref bestStart);
				}
			}
			else
			{
				Fixed lastSide = Fixed.LessOrEqualInt(Fixed.Multiply(Fixed.Subtract(point.x, this.PosX) * this.Physics, this.Modifiers[PlayerController.FrictionDamp]), 0) ? this.BackWallX : this.ForehandOffset;
				if (Fixed.Less(point.d, Fixed.Multiply(lastSide, FixedFactory.Percent(95))))
				{
					this.Anchor.y = FixedMath.Max(FixedMath.Abs(this.Anchor.y), Fixed.AddInt(FixedMath.Abs(this.PosY), 100)) * this.Physics;
				}
				return false;
			}
		}
		// Sorts out duties between the pair. leave makes this player step aside to the x it sets,
		// handOver gives the ball to the partner, and with neither this player keeps its plan.
		if (PlayerController.Court.FlagsPerPlayer[this.CourtSlot & 1])
		{
			bool leave = false;
			bool handOver = false;
			bool mirror = false;
			// The anchor lies on the other x side from this player's position (the product is at
			// most 0).
			if (Fixed.LessOrEqualInt(Fixed.Multiply(this.PosX, this.Anchor.x), 0))
			{
				if (Fixed.Greater(score, FixedFactory.Percent(-35)) || (Fixed.Greater(score, FixedFactory.Percent(PlayerController.AnimOffset)) && Fixed.GreaterInt(FixedMath.Abs(Fixed.Subtract(this.PosX, ball.PositionX)), PlayerController.BaseSpeed) && (Fixed.GreaterInt(FixedMath.Abs(partner.PosY), 640) || Fixed.LessOrEqual(FixedMath.Abs(Fixed.Subtract(this.PosX, this.Anchor.x)), FixedMath.Abs(Fixed.Subtract(partner.PosX, this.Anchor.x)))) || (Fixed.LessInt(FixedMath.Abs(partner.PosY), 640) && FixedMath.SameSign(partner.PosX, this.Anchor.x) && FixedMath.OppositeSign(partner.PosX, this.PosX))))
				{
					leave = true;
				}
				else
				{
					handOver = true;
				}
			}
			else if ((partner.ControlFlags & ShotFlags.Intercept) != 0)
			{
				if (Fixed.Greater(score, FixedFactory.Percent(-40)))
				{
					leave = true;
					mirror = true;
				}
				else
				{
					handOver = true;
				}
			}
			else if (Fixed.GreaterInt(FixedMath.Abs(this.Anchor.y), 840) && FixedMath.OppositeSign(this.Anchor.x, Fixed.Add(this.Anchor.x, this.GetFrontPose(stroke).x * this.Physics)) && Fixed.GreaterInt(FixedMath.Abs(partner.PosY), 840) && FixedMath.OppositeSign(partner.Anchor.x, this.Anchor.x))
			{
				leave = true;
				mirror = true;
			}
			else if (Fixed.GreaterInt(FixedMath.Abs(this.Anchor.y), 840) && Fixed.GreaterInt(FixedMath.Abs(partner.PosY), 1189) && ball.BounceStepIndex[0] != -1 && Fixed.Less(ball.GetStep(ball.BounceStepIndex[0], false, false).Pos.d, this.HeadingLimit) && ball.BounceSteps[0] != -1 && Fixed.LessInt(FixedMath.Abs(ball.RollStart.x), 300))
			{
				leave = true;
			}
			else if (Fixed.GreaterOrEqualInt(score, 0) || FixedMath.OppositeSign(Fixed.Subtract(this.Anchor.x, this.PosX), Fixed.Subtract(partner.PosX, this.PosX)))
			{
				handOver = true;
			}
			else if (Fixed.Greater(score, FixedFactory.Percent(-20)) && ball.BounceSteps[0] != -1 && FixedMath.OppositeSign(ball.RollStart.x, this.PosX) && FixedMath.SameSign(partner.Anchor.x, ball.RollStart.x))
			{
				leave = true;
				mirror = true;
			}
			else if (Fixed.Greater(score, FixedFactory.Percent(-40)))
			{
				leave = true;
				mirror = true;
			}
			if (leave)
			{
				this.ControlFlags |= ShotFlags.Active | ShotFlags.Intercept;
				this.AnimTimer = PlayerController.NoCooldown;
				this.AnimState = AnimId.None;
				// The aside position is 75% of FullTurn or of −256, chosen by the anchor's sign
				// flipped by mirror. For example, a negative anchor x with no mirror gives 75% of
				// FullTurn.
				this.Anchor.x = Fixed.IntMultiply((Fixed.LessInt(this.Anchor.x, 0) ^ mirror) ? PlayerController.FullTurn : -256, FixedFactory.Percent(75));
				this.Anchor.y = this.PosY;
				// An idle partner that is active but not intercepting is deactivated and keeps a
				// third of its Momentum.
				if ((partner.ControlFlags & ShotFlags.Intercept) == 0 && (partner.ControlFlags & ShotFlags.Active) != 0 && partner.AnimTimer == PlayerController.NoCooldown)
				{
					partner.ControlFlags &= ~ShotFlags.Active;
					partner.Momentum = Fixed.Multiply(partner.Momentum, FixedFactory.Percent(33));
				}
				return true;
			}
			if (handOver)
			{
				// The partner is activated with a cleared plan, and is sent to one x side using
				// this player's PosX and anchor.
				partner.ControlFlags |= ShotFlags.Active;
				partner.AnimTimer = PlayerController.NoCooldown;
				partner.AnimState = AnimId.None;
				partner.Anchor.y = partner.PosY;
				if (FixedMath.OppositeSign(this.Anchor.x, this.PosX))
				{
					// For example, PosX > 0 with |Anchor.x| > 200 makes the XOR false, which gives
					// FullTurn.
					partner.Anchor.x = Fixed.FromInt((Fixed.GreaterInt(this.PosX, 0) ^ Fixed.GreaterInt(FixedMath.Abs(this.Anchor.x), 200)) ? -256 : PlayerController.FullTurn);
				}
				else
				{
					partner.Anchor.x = Fixed.FromInt(Fixed.GreaterInt(this.PosX, 0) ? -256 : PlayerController.FullTurn);
				}
			}
		}
		// The final timing works as in the far branch but with no delay and no rounding offset. A
		// negative timer clears the timing again.
		this.ReferenceTime = Fixed.Subtract(Fixed.IntMultiply(step, ball.TimeStep), ball.StepClock);
		this.AnimTimer = step - ball.StepOffsetCounter + 1;
		this.ReferenceTime = Fixed.Add(Fixed.MultiplyInt(this.ReferenceTime, 1000), CGameTe.MatchTimer);
		if (this.AnimTimer < 0)
		{
			this.ReferenceTime = Fixed.FromInt(0);
			this.AnimTimer = PlayerController.NoCooldown;
		}
		return true;
	}
}
