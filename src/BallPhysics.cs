/*
 * Simulates a ball's flight, bounces and roll in fixed-point steps, keeps the predicted path in a
 * ring buffer of PathSteps, and plays that path back each frame for game logic and rendering.
 * SimulateSteps either fills the buffer ahead of the playback clock or, with predictOnly, flies a
 * local copy from a given start, speed and spin to report a landing point or a net height.
 * AdvanceFrame moves StepClock, reads the current step through FindStepIndex, then runs Net and
 * HandleBounce. Those two consume recorded bounces by sliding BufferStart, judge landings through
 * CheckHazards and restart the path through ResetTrajectory. LoadSettings and LoadState set the
 * bounce curve, the friction values and the static HeightTable that ComputeShot reads, while
 * UpdateCamera computes the smoothed pose that Draw applies.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Builds on CObject3D, whose Spawn, Instance, Material and Transform serve the rendered ball. The
/// physics lives in the Fixed fields below, with PathSteps used as a ring buffer addressed as (step
/// + BufferStart) % BufferSize.
/// </summary>
internal class BallPhysics : CObject3D
{
	/// <summary>
	/// Court stays null here, so a bare instance cannot run the Hidden setter, Net or CheckHazards.
	/// It can run FlyProfile, as BuildTable does, because that path reads no Court member.
	/// </summary>
	internal BallPhysics()
	{
		this.Court = null;
		this.TimeStep = Fixed.dek(FixedFactory.hin, 60);
		this.MinSpeed = FixedFactory.dey(53);
		this.Drift = FixedFactory.dey(96);
		// Drift is derived from its own first value and TimeStep, so TimeStep must already be set.
		// LoadState compares TimeStep, MinSpeed and Drift with the saved header, so changing any
		// of these constants forces the cached table to be rebuilt.
		this.Drift = FixedMath.dbr(this.Drift, this.TimeStep);
		this.Friction = FixedFactory.dey(50);
		this.RollingDrag = FixedFactory.dey(80);
		this.GrassMode = false;
		this.LaunchState.x = (this.LaunchState.y = (this.LaunchState.d = Fixed.dda(0)));
		// An empty buffer: with StepCount 0, the next non-predict SimulateSteps seeds slot
		// BufferStart from ShotStart, ShotSpeed and ShotTarget.
		this.StepCount = (this.BounceIndex = (this.BufferStart = 0));
		this.BaseOrientation = Quaternion.identity;
	}

	/// <summary>
	/// These three properties read and write the parts of State (x, y and d) with no side effects.
	/// Writing them moves the ball without touching the path buffer.
	/// </summary>
	internal Fixed PositionX
	{
		get
		{
			return this.State.x;
		}
		set
		{
			this.State.x = value;
		}
	}

	/// <summary>
	/// Despite the name, this is State.y. Net and HandleBounce read and rewrite the ball's y
	/// through it, and ResetBall sets it.
	/// </summary>
	internal Fixed CourtMode
	{
		get
		{
			return this.State.y;
		}
		set
		{
			this.State.y = value;
		}
	}

	/// <summary>
	/// State.d is the coordinate that SimulateSteps integrates against the -978 acceleration term
	/// and compares with CCourt.CourtServiceLine for ground contact.
	/// </summary>
	internal Fixed Depth
	{
		get
		{
			return this.State.d;
		}
		set
		{
			this.State.d = value;
		}
	}

	/// <summary>
	/// The flag is stored on every set, but rendered objects change only when
	/// Court.IsCameraSmoothed. With motion blur on, the blur root is toggled instead of Instance,
	/// and hiding also deactivates both court markers.
	/// </summary>
	internal bool Hidden
	{
		get
		{
			return this.IsHiddenFlag;
		}
		set
		{
			this.IsHiddenFlag = value;
			if (this.Court.IsCameraSmoothed)
			{
				if (BallPhysics.MotionBlurEnabled)
				{
					if (this.MotionBlurRoot != null)
					{
						this.MotionBlurRoot.gameObject.SetActive(!value);
					}
				}
				else
				{
					this.Instance.SetActive(!value);
				}
				if (value)
				{
					this.Court.LeftMarker.Instance.SetActive(false);
					this.Court.Banner.Instance.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Extends the live path up to targetStep, where 0 lets SimulateSteps derive the target from
	/// StepCount. The static scratch vectors only fill the ref parameters, which the non-predict
	/// path never reads or writes.
	/// </summary>
	internal void EnsureSteps(int targetStep = 0)
	{
		this.SimulateSteps(targetStep, ref BallPhysics.ScratchResult, ref BallPhysics.ScratchStart, ref BallPhysics.ScratchSpeed, ref BallPhysics.ScratchSpin, false, false);
	}

	/// <summary>
	/// Works in two modes. With predictOnly it flies local copies of start, speed and spin, writes
	/// no field, and returns the landing x and y in result, or returns early at the net with
	/// stopAtNet. Otherwise it appends steps to the PathSteps ring until StepCount passes
	/// targetStep or three bounces are recorded, running the bounce model and the switch to rolling
	/// as it goes.
	/// </summary>
	internal void SimulateSteps(int targetStep, ref FixedVector result, ref FixedVector start, ref FixedVector speed, ref FixedVector spin, bool stopAtNet = false, bool predictOnly = true)
	{
		FixedVector velocity;
		FixedVector position;
		FixedVector spinVector;
		FixedVector previousPosition;
		int previousIndex = -1;
		int waitSteps = 0;
		bool rolling;
		Fixed spinMagnitude;
		// When Fixed.dee(start.d, 0) holds, the result is start itself and nothing is flown.
		if (predictOnly)
		{
			if (Fixed.dee(start.d, 0))
			{
				result = start;
				return;
			}
			previousPosition = (position = start);
			velocity = speed;
			spinVector = spin;
			// Spin is pre-scaled exactly as when the live path is seeded, so a prediction and the
			// live path integrate the same input.
			spinVector = FixedVector.crd(spinVector, Fixed.ddi(FixedFactory.dey(50), Fixed.ddn(this.Drift, 1)));
			// result.d keeps this preset when no net crossing is found before landing.
			result.d = Fixed.dda(-200);
			rolling = false;
		}
		else
		{
			// Three recorded bounces fill BounceStates, BounceSteps and BounceStepIndex, which all
			// have length 3, so the live path stops growing. HandleBounce frees a slot by shifting
			// the three arrays down.
			if (this.BounceIndex >= 3)
			{
				return;
			}
			// targetStep 0 asks for a target derived from StepCount and TimeStep instead.
			if (targetStep == 0)
			{
				Fixed elapsed = Fixed.dem(this.StepCount, Fixed.ddp(FixedFactory.dey(50), this.TimeStep));
				targetStep = elapsed.dcm();
			}
			// The ring holds BufferSize (420) slots, so no target beyond step 419 counted from
			// BufferStart is simulated.
			if (targetStep >= BallPhysics.BufferSize)
			{
				targetStep = BallPhysics.BufferSize - 1;
			}
			// Seeding an empty buffer stores ShotStart, ShotSpeed and ShotTarget raw in slot
			// BufferStart, clears the bounce records and HitGround, and makes StepCount 1 before
			// the first integrated step.
			if (this.StepCount == 0)
			{
				position = this.ShotStart;
				velocity = this.ShotSpeed;
				spinVector = this.ShotTarget;
				spinVector = FixedVector.crd(spinVector, Fixed.ddi(FixedFactory.dey(50), Fixed.ddn(this.Drift, 1)));
				// PathStep is a class, so first refers to the stored slot and these assignments
				// change the buffer in place.
				BallPhysics.PathStep first = this.PathSteps[this.BufferStart];
				first.Pos = this.ShotStart;
				first.Spin = this.ShotTarget;
				first.Speed = this.ShotSpeed;
				ArrayUtil.ckb<int>(this.BounceStepIndex, -1, -1);
				ArrayUtil.ckb<int>(this.BounceSteps, -1, -1);
				this.HitGround = false;
				this.StepCount++;
			}
			else
			{
				// Resumes from the last stored step. Example: BufferStart 415 and StepCount 10
				// give (9 + 415) % 420 = 4, a slot past the wrap.
				previousIndex = (this.StepCount - 1 + this.BufferStart) % BallPhysics.BufferSize;
				BallPhysics.PathStep last = this.PathSteps[previousIndex];
				position = last.Pos;
				spinVector = last.Spin;
				velocity = last.Speed;
			}
			// IsRolling tests the vertical speed against FixedFactory.dfa(1) and the height
			// against CCourt.CourtBaseLine. When it holds, the loop continues in the rolling
			// branch.
			rolling = this.IsRolling(ref velocity, ref position);
			if (rolling && this.StepCount == 0)
			{
				this.BounceTime = Fixed.dda(0);
			}
			previousPosition = position;
		}
		// During flight, spin is kept as an axis divided by its crh() plus a separate
		// spinMagnitude. Each stored step multiplies the two back together, unless the ball is
		// rolling.
		spinMagnitude = spinVector.crh();
		if (Fixed.ddc(spinMagnitude))
		{
			spinVector = FixedVector.cre(spinVector, spinMagnitude);
		}
		// In predict mode the loop ends only through one of its returns. The live path stops once
		// StepCount passes targetStep or the third bounce is recorded.
		while (predictOnly || (this.BounceIndex < 3 && this.StepCount <= targetStep))
		{
			bool startRoll = false;
			if (rolling)
			{
				// Rolling scales velocity by FixedFactory.dfa(996) each step and rebuilds spin
				// from crg(up, velocity), so spin follows the direction of travel. Height is not
				// integrated here.
				FixedVector up = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(1));
				velocity = FixedVector.crd(velocity, FixedFactory.dfa(996));
				spinVector = FixedVector.cre(FixedVector.cra(FixedVector.crg(up, velocity)), Fixed.ddo(Fixed.dei(FixedFactory.hir, 2), CCourt.CourtBaseLine));
				position = FixedVector.cqy(position, FixedVector.crd(velocity, this.TimeStep));
			}
			else
			{
				// In flight, acceleration starts as the vertical -978 term, the value of the
				// Gravity constant. A drag term along velocity and a spin term from
				// crg(spinVector, velocity) are then added, both scaled by
				// CCourt.CourtDepthFactor.
				FixedVector acceleration = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(-978));
				Fixed speedValue = Fixed.dek(velocity.crh(), 100);
				Fixed dragFactor;
				// dragFactor comes from three bands of speedValue, split at CatchRadius (20) and
				// FixedFactory.dey(2840). Adjacent bands pass the same end values (dfa(520), then
				// dfa(535)) to FixedMath.dbw.
				if (Fixed.ded(speedValue, BallPhysics.CatchRadius))
				{
					dragFactor = FixedMath.dbw(FixedFactory.dfa(485), FixedFactory.dfa(520), Fixed.ddp(Fixed.ddj(speedValue, FixedFactory.dey(1540)), Fixed.del(BallPhysics.CatchRadius, FixedFactory.dey(1540))));
				}
				else if (Fixed.ddx(speedValue, FixedFactory.dey(2840)))
				{
					dragFactor = FixedMath.dbw(FixedFactory.dfa(520), FixedFactory.dfa(535), Fixed.ddp(Fixed.ddl(speedValue, BallPhysics.CatchRadius), Fixed.ddl(FixedFactory.dey(2840), BallPhysics.CatchRadius)));
				}
				else
				{
					dragFactor = FixedMath.dbw(FixedFactory.dfa(535), FixedFactory.dfa(530), Fixed.ddp(Fixed.ddj(speedValue, FixedFactory.dey(2840)), Fixed.del(50, FixedFactory.dey(2840))));
				}
				// When Fixed.ddc(speedValue) fails, spinRatio falls back to FixedFactory.him
				// rather than dividing by the speed.
				Fixed spinRatio = Fixed.ddc(speedValue) ? Fixed.ddp(Fixed.ddo(Fixed.ddo(Fixed.dei(CCourt.CourtSideLine, 2), FixedFactory.hir), spinMagnitude), speedValue) : FixedFactory.him;
				Fixed liftFactor;
				// liftFactor uses two bands split at FixedFactory.dey(35) that share the value
				// dey(-2). It then alters dragFactor with a weight built from spinMagnitude and
				// capped by FixedMath.Min at FixedFactory.hin.
				if (Fixed.ddx(spinRatio, FixedFactory.dey(35)))
				{
					liftFactor = FixedMath.dbw(FixedFactory.hio, FixedFactory.dey(-2), Fixed.ddp(spinRatio, FixedFactory.dey(35)));
				}
				else
				{
					liftFactor = FixedMath.dbw(FixedFactory.dey(-2), FixedFactory.hio, Fixed.ddp(Fixed.ddj(spinRatio, FixedFactory.dey(35)), Fixed.ddj(FixedFactory.dey(56), FixedFactory.dey(35))));
				}
				dragFactor = Fixed.ddi(dragFactor, FixedMath.dbw(FixedFactory.him, liftFactor, FixedMath.Min(FixedFactory.hin, Fixed.dek(spinMagnitude, 4))));
				acceleration = FixedVector.cqz(acceleration, FixedVector.crd(FixedVector.crd(FixedVector.crd(velocity, speedValue), dragFactor), CCourt.CourtDepthFactor));
				Fixed magnusFactor = Fixed.ddi(Fixed.ddo(spinRatio, FixedFactory.dey(58)), FixedFactory.dfa(6));
				FixedVector magnus = FixedVector.crd(FixedVector.crd(FixedVector.crd(FixedVector.cra(FixedVector.crg(spinVector, velocity)), speedValue), magnusFactor), CCourt.CourtDepthFactor);
				acceleration = FixedVector.cqy(acceleration, magnus);
				// Spin decays by Drift on every flight step, so the constructor's Drift sets how
				// quickly spin fades.
				spinMagnitude = Fixed.ddo(spinMagnitude, this.Drift);
				// Velocity is advanced first, so the position update uses the new velocity.
				velocity = FixedVector.cqy(velocity, FixedVector.crd(acceleration, this.TimeStep));
				position = FixedVector.cqy(position, FixedVector.crd(velocity, this.TimeStep));
				if (predictOnly)
				{
					if (waitSteps > 180)
					{
						CAssert.Check(false, string.Empty);
						Debug.LogWarning("Error: need too long time before next bounce!\n");
						position.d = CCourt.CourtServiceLine;
					}
					// Landing ends a prediction: result.x and result.y take the landing position,
					// and result.d keeps either its preset or the net value found earlier.
					if (Fixed.ddy(position.d, CCourt.CourtServiceLine))
					{
						result.x = position.x;
						result.y = position.y;
						return;
					}
					// When FixedMath.dbl fails for the two y values, the step crossed the net
					// line. The crossing fraction then gives the height and x there, and result.d
					// combines that height with ComputeFriction(crossX), which Net also uses as
					// the net height. With stopAtNet the method returns at once and leaves
					// result.x and result.y untouched.
					if (!FixedMath.dbl(previousPosition.y, position.y))
					{
						Fixed crossing = Fixed.ddp(Fixed.del(0, previousPosition.y), Fixed.ddj(position.y, previousPosition.y));
						Fixed crossHeight = FixedMath.dbw(previousPosition.d, position.d, crossing);
						Fixed crossX = FixedMath.dbw(previousPosition.x, position.x, crossing);
						result.d = Fixed.ddj(crossHeight, this.ComputeFriction(crossX));
						if (stopAtNet)
						{
							return;
						}
					}
					previousPosition = position;
					continue;
				}
				// The first step whose height passes Fixed.ddx against the previous stored height
				// records StepCount - 1 in the current bounce slot. This happens once per slot,
				// and the next slot is cleared so it can be set after this bounce.
				if (this.BounceStepIndex[this.BounceIndex] == -1 && previousIndex != -1 && Fixed.ddx(position.d, this.PathSteps[previousIndex].Pos.d))
				{
					this.BounceStepIndex[this.BounceIndex] = this.StepCount - 1;
					if (this.BounceIndex < 2)
					{
						this.BounceStepIndex[this.BounceIndex + 1] = -1;
					}
				}
				// HitGround becomes set when the net line is passed while ddx holds between the
				// height and CourtNetOffset adjusted by dey(80). It stays set until the buffer is
				// seeded again.
				if (!FixedMath.dbl(previousPosition.y, position.y) && Fixed.ddx(position.d, Fixed.ddo(CCourt.CourtNetOffset, FixedFactory.dey(80))))
				{
					this.HitGround = true;
				}
				previousPosition = position;
				// Ground contact: the step is split at the surface, the impact is turned into new
				// velocity and spin, and then the bounce is either recorded or turned into
				// rolling.
				if (Fixed.ddy(position.d, CCourt.CourtServiceLine))
				{
					Fixed remainingFraction;
					// With a stored predecessor, fraction locates the surface between that step
					// and the new position. It is used to interpolate both the contact point
					// (BounceStates) and the velocity, and remainingFraction keeps the rest of the
					// step to fly after the bounce.
					if (previousIndex != -1)
					{
						BallPhysics.PathStep lastStep = this.PathSteps[previousIndex];
						Fixed fraction = Fixed.ddp(Fixed.ddj(CCourt.CourtServiceLine, lastStep.Pos.d), Fixed.ddj(position.d, lastStep.Pos.d));
						remainingFraction = Fixed.del(1, fraction);
						this.BounceStates[this.BounceIndex] = FixedVector.cqy(lastStep.Pos, FixedVector.crd(FixedVector.cqz(position, lastStep.Pos), fraction));
						velocity = FixedVector.cqy(lastStep.Speed, FixedVector.crd(FixedVector.cqz(velocity, lastStep.Speed), fraction));
					}
					else
					{
						// On the first step after seeding there is no stored predecessor to
						// interpolate from, so the ball is clamped to the surface and none of the
						// step remains.
						position.d = CCourt.CourtServiceLine;
						this.BounceStates[this.BounceIndex] = position;
						remainingFraction = Fixed.dda(0);
					}
					Fixed horizontalSpeed = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(velocity.x), FixedMath.dbn(velocity.y)));
					Fixed speedMagnitude = velocity.crh();
					Fixed slope = Fixed.ddc(horizontalSpeed) ? Fixed.ddp(Fixed.ddf(velocity.d), horizontalSpeed) : FixedFactory.dew(100);
					FixedVector up = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(1));
					FixedVector spinAxis = FixedVector.crg(up, spinVector);
					FixedVector horizontalVelocity = new FixedVector(velocity.x, velocity.y, Fixed.dda(0));
					FixedVector verticalSpin = FixedVector.crd(up, FixedVector.crf(up, spinVector));
					FixedVector direction = Fixed.ddc(horizontalSpeed) ? FixedVector.cre(horizontalVelocity, horizontalSpeed) : new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(0));
					FixedVector sideSpin = FixedVector.crd(direction, FixedVector.crf(spinAxis, direction));
					Fixed sideSpinAmount = Fixed.ddo(sideSpin.crh(), spinMagnitude);
					Fixed topSpinAmount = Fixed.ddo(verticalSpin.crh(), spinMagnitude);
					Fixed downSpeed = Fixed.ddf(velocity.d);
					Fixed impactAngle = Fixed.ddo(FixedMath.dbt(downSpeed, horizontalSpeed), FixedFactory.dey(5730));
					// Planner is fitted in LoadSettings from the four CoR points. It maps the
					// impact angle and the downward speed to the base restitution.
					Fixed restitution = this.Planner.Evaluate(impactAngle, Fixed.ddo(downSpeed, FixedFactory.hio));
					Fixed spinSign = Fixed.dda(Fixed.def(FixedVector.crf(velocity, sideSpin), 0) ? 1 : -1);
					// energyLoss scales DeltaEnergy by side spin relative to speed, capped with
					// FixedMath.Min at FixedFactory.hin. Off grass, its sign follows spinSign, so
					// it can raise or lower restitution. GrassMode keeps the unsigned value.
					Fixed energyLoss = Fixed.ddo(this.DeltaEnergy, FixedMath.Min(FixedFactory.hin, Fixed.dek(Fixed.ddo(sideSpinAmount, FixedMath.dbs(speedMagnitude)), 2000)));
					if (!this.GrassMode)
					{
						energyLoss = Fixed.ddo(energyLoss, spinSign);
					}
					restitution = Fixed.ddi(restitution, energyLoss);
					velocity.d = Fixed.ddo(velocity.d, Fixed.ddf(restitution));
					position.d = CCourt.CourtServiceLine;
					Fixed contactFactor = FixedFactory.dey(55);
					Fixed signedSideSpin = Fixed.ddo(sideSpinAmount, spinSign);
					Fixed rimSpeed = Fixed.ddo(signedSideSpin, Fixed.ddo(Fixed.deh(2, FixedFactory.hir), CCourt.CourtSideLine));
					Fixed slipSpeed = Fixed.ddi(horizontalSpeed, Fixed.dei(rimSpeed, 100));
					Fixed slipRatio = Fixed.ddp(rimSpeed, FixedMath.Max(FixedFactory.dfa(1), Fixed.ddo(horizontalSpeed, FixedFactory.hio)));
					Fixed maxSlip = FixedMath.dbw(FixedFactory.him, this.ShotMaxSpeed, FixedMath.Min(FixedFactory.hin, Fixed.dek(slipSpeed, BallPhysics.MaxPull)));
					Fixed requiredFriction = Fixed.ddi(Fixed.ddp(Fixed.del(1, slipRatio), Fixed.ddo(Fixed.ddo(Fixed.dem(1, Fixed.dej(1, contactFactor)), Fixed.dem(1, restitution)), slope)), Fixed.ddp(maxSlip, Fixed.ddo(Fixed.dem(1, contactFactor), CCourt.CourtSideLine)));
					// When FrictionCoefficient passes ddv against the friction the impact
					// requires, the sliding formula applies, using a gripFactor built from the
					// excess. Otherwise speedFactor comes straight from FrictionCoefficient,
					// restitution and slope.
					bool sliding = Fixed.ddv(this.FrictionCoefficient, requiredFriction);
					Fixed speedFactor;
					if (sliding)
					{
						Fixed frictionExcess = Fixed.ddj(this.FrictionCoefficient, requiredFriction);
						Fixed gripFactor = Fixed.ddo(FixedFactory.dey(25), FixedMath.Min(FixedFactory.hin, Fixed.ddp(frictionExcess, FixedFactory.dey(50))));
						if (Fixed.ddx(horizontalSpeed, downSpeed))
						{
							maxSlip = FixedMath.Min(maxSlip, Fixed.ddo(Fixed.ddo(FixedFactory.dey(50), CCourt.CourtSideLine), FixedMath.dbn(Fixed.ddp(horizontalSpeed, downSpeed))));
						}
						speedFactor = Fixed.ddj(Fixed.del(1, Fixed.ddp(Fixed.ddo(Fixed.dem(1, gripFactor), Fixed.del(1, slipRatio)), Fixed.dem(1, Fixed.dej(1, contactFactor)))), Fixed.ddp(Fixed.ddo(Fixed.ddo(maxSlip, Fixed.dem(1, restitution)), slope), Fixed.ddo(Fixed.dem(1, contactFactor), CCourt.CourtSideLine)));
					}
					else
					{
						speedFactor = Fixed.del(1, Fixed.ddo(Fixed.ddo(this.FrictionCoefficient, Fixed.dem(1, restitution)), slope));
					}
					// Only the horizontal parts are scaled; the vertical part was already set from
					// restitution.
					velocity.x = Fixed.ddo(velocity.x, speedFactor);
					velocity.y = Fixed.ddo(velocity.y, speedFactor);
					// After contact, spin is rebuilt from the new velocity alone and then split
					// into axis and magnitude again, as in flight.
					spinVector = FixedVector.cre(FixedVector.cra(FixedVector.crg(up, velocity)), Fixed.ddo(Fixed.deh(2, FixedFactory.hir), CCourt.CourtBaseLine));
					spinMagnitude = spinVector.crh();
					if (Fixed.ddc(spinMagnitude))
					{
						spinVector = FixedVector.cre(spinVector, spinMagnitude);
					}
					Fixed newHorizontalSpeed = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(velocity.x), FixedMath.dbn(velocity.y)));
					// When Fixed.ded(speedFactor, 0) holds, newHorizontalSpeed and spinTransfer
					// both take the opposite sign through Fixed.ddf.
					if (Fixed.ded(speedFactor, 0))
					{
						newHorizontalSpeed = Fixed.ddf(newHorizontalSpeed);
					}
					Fixed spinTransfer = Fixed.ddp(Fixed.ddj(Fixed.ddi(Fixed.ddo(Fixed.ddo(CCourt.CourtSideLine, signedSideSpin), Fixed.deh(2, FixedFactory.hir)), Fixed.ddp(Fixed.ddo(Fixed.ddj(horizontalSpeed, newHorizontalSpeed), FixedFactory.hio), contactFactor)), Fixed.ddp(Fixed.ddo(Fixed.ddo(maxSlip, Fixed.ddi(FixedFactory.hin, restitution)), Fixed.ddo(downSpeed, FixedFactory.hio)), Fixed.ddo(contactFactor, CCourt.CourtSideLine))), Fixed.ddo(Fixed.dei(CCourt.CourtSideLine, 2), FixedFactory.hir));
					if (Fixed.ded(speedFactor, 0))
					{
						spinTransfer = Fixed.ddf(spinTransfer);
					}
					// turnAngle bends the horizontal direction by top spin relative to speed. Its
					// sign flips once when verticalSpin.d passes Fixed.def against 0 and once when
					// side spin opposes horizontalVelocity, so two flips cancel.
					Fixed turnAngle = Fixed.ddo(Fixed.dei(Fixed.ddp(Fixed.ddo(topSpinAmount, FixedFactory.dey(60)), Fixed.ddk(horizontalVelocity.crh(), 1000)), 2), FixedFactory.hir);
					bool reversed = Fixed.deg(FixedVector.crf(horizontalVelocity, sideSpin), 0);
					if (Fixed.def(verticalSpin.d, 0))
					{
						turnAngle = Fixed.dei(turnAngle, -1);
					}
					if (reversed)
					{
						turnAngle = Fixed.dei(turnAngle, -1);
					}
					if (!sliding)
					{
						turnAngle = Fixed.ddo(turnAngle, Fixed.del(1, speedFactor));
						topSpinAmount = Fixed.ddo(topSpinAmount, speedFactor);
					}
					else
					{
						topSpinAmount = Fixed.ddo(topSpinAmount, speedFactor);
					}
					// horizontalVelocity is refreshed from the post-bounce velocity, and both
					// rotated components read from it. Without this copy, the y line would read an
					// x that was already rotated.
					horizontalVelocity.x = velocity.x;
					horizontalVelocity.y = velocity.y;
					// angleIndex indexes FixedFactory.dex and FixedFactory.Sin, the same pair
					// FlyProfile uses to aim its launch. The next two lines apply that rotation to
					// the horizontal velocity.
					Fixed angle = Fixed.ddp(Fixed.dei(turnAngle, 2048), FixedFactory.hir);
					int angleIndex = angle.dcm();
					velocity.x = Fixed.ddj(Fixed.ddo(horizontalVelocity.x, FixedFactory.dex(angleIndex)), Fixed.ddo(horizontalVelocity.y, FixedFactory.Sin(angleIndex)));
					velocity.y = Fixed.ddi(Fixed.ddo(horizontalVelocity.x, FixedFactory.Sin(angleIndex)), Fixed.ddo(horizontalVelocity.y, FixedFactory.dex(angleIndex)));
					FixedVector spinPerp = FixedVector.crg(spinVector, velocity);
					spinPerp.crj();
					// newSpin combines the transferred spin with the remaining top spin. spinBlend
					// then mixes spinPerp with the old axis, using the same two-branch mix (above
					// 1 or not) as ComputeShot.
					Fixed newSpin = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(FixedMath.dbi(spinTransfer)), FixedMath.dbn(topSpinAmount)));
					if (Fixed.ded(spinTransfer, 0))
					{
						newSpin = Fixed.ddf(newSpin);
					}
					Fixed spinBlend = Fixed.ddc(newSpin) ? Fixed.ddp(topSpinAmount, newSpin) : FixedFactory.him;
					if (Fixed.ded(verticalSpin.d, 0))
					{
						spinBlend = Fixed.del(2, spinBlend);
					}
					if (Fixed.def(spinBlend, 1))
					{
						spinVector = FixedVector.cqz(FixedVector.crd(spinPerp, Fixed.ddl(spinBlend, 2)), FixedVector.crd(spinVector, Fixed.del(1, spinBlend)));
					}
					else
					{
						spinVector = FixedVector.cqy(FixedVector.crd(spinPerp, spinBlend), FixedVector.crd(spinVector, Fixed.del(1, spinBlend)));
					}
					spinMagnitude = newSpin;
					// Only the first bounce sets BounceTime, RollStart and RollSpeed, which
					// HandleBounce checks against the playback clock. Later bounces are picked up
					// there after the buffer is shifted.
					if (this.BounceIndex == 0)
					{
						this.BounceTime = Fixed.ddj(Fixed.deh(this.StepCount, this.TimeStep), FixedFactory.dfa(1));
						this.RollStart = this.BounceStates[0];
						this.RollSpeed = velocity;
					}
					// Three cases end bouncing and switch to rolling: a vertical speed failing ded
					// against 15, a contact on the first step (StepCount <= 1), or a bounce within
					// one step of the previous one. Otherwise the bounce goes into BounceSteps,
					// BounceIndex advances, and the rest of the step is flown from the contact
					// point.
					if (Fixed.ded(FixedMath.dbi(velocity.d), 15) || this.StepCount <= 1 || (this.BounceIndex != 0 && this.StepCount - this.BounceSteps[this.BounceIndex - 1] <= 1))
					{
						position.d = CCourt.CourtBaseLine;
						velocity.d = Fixed.dda(0);
						rolling = true;
						spinVector = FixedVector.crd(spinVector, spinMagnitude);
					}
					else
					{
						if (Fixed.ddc(remainingFraction))
						{
							position = FixedVector.cqy(this.BounceStates[this.BounceIndex], FixedVector.crd(FixedVector.crd(velocity, this.TimeStep), remainingFraction));
						}
						this.BounceSteps[this.BounceIndex] = this.StepCount;
						this.BounceIndex++;
					}
					// A StartRoll deferred because no bounce was recorded yet runs once this step
					// is stored.
					if (this.PendingReset)
					{
						this.PendingReset = false;
						startRoll = true;
					}
				}
			}
			// Each iteration stores its step in slot (StepCount + BufferStart) % BufferSize. That
			// slot becomes previousIndex for the next iteration, which the apex test and the
			// surface interpolation read.
			previousIndex = (this.StepCount + this.BufferStart) % BallPhysics.BufferSize;
			BallPhysics.PathStep step = this.PathSteps[previousIndex];
			step.Pos = position;
			step.Spin = spinVector;
			// In flight the spin is a bare axis, so it is stored multiplied by spinMagnitude;
			// rolling spin is already full size.
			if (!rolling)
			{
				step.Spin = FixedVector.crd(step.Spin, spinMagnitude);
			}
			step.Speed = velocity;
			this.StepCount++;
			// StartRoll runs after StepCount++, so its GetStep lookup can reach the step just
			// stored.
			if (startRoll)
			{
				this.StartRoll(true);
			}
		}
	}

	/// <summary>
	/// Maps a time to a buffer slot. With afterBounce, the step counts from the first recorded
	/// bounce: up to four EnsureSteps passes try to find one, and -1 is returned if none appears.
	/// Steps not yet simulated are simulated when simulate is true and give -1 otherwise. Example:
	/// step 15, StepCount 20 and BufferStart 410 give (15 + 410) % 420 = 5.
	/// </summary>
	internal int FindStepIndex(Fixed time, bool afterBounce, bool simulate = true)
	{
		int step = Fixed.ddi(Fixed.ddp(time, this.TimeStep), FixedFactory.dey(50)).dcm();
		if (afterBounce)
		{
			if (simulate)
			{
				for (int i = 0; i < 4; i++)
				{
					if (this.BounceSteps[0] != -1)
					{
						break;
					}
					this.EnsureSteps(0);
				}
			}
			if (this.BounceSteps[0] != -1)
			{
				step += this.BounceSteps[0];
			}
			else
			{
				return -1;
			}
		}
		// A step past the ring size would wrap onto live slots. The assert reports it; the
		// Mathf.Min below only clamps to StepCount - 1.
		CAssert.Check(step < BallPhysics.BufferSize, string.Empty);
		if (step >= this.StepCount)
		{
			if (!simulate)
			{
				return -1;
			}
			this.EnsureSteps(step);
		}
		return (Mathf.Min(step, this.StepCount - 1) + this.BufferStart) % BallPhysics.BufferSize;
	}

	/// <summary>
	/// PrevState holds the current step's Speed and State its position, so IsRollingOnCourt applies
	/// this test to the played-back state.
	/// </summary>
	internal bool IsRolling(ref FixedVector speed, ref FixedVector position)
	{
		return Fixed.ddx(FixedMath.dbi(speed.d), FixedFactory.dfa(1)) && Fixed.ddy(position.d, CCourt.CourtBaseLine);
	}

	internal bool IsRollingOnCourt()
	{
		return this.IsRolling(ref this.PrevState, ref this.State);
	}

	/// <summary>
	/// Applies the ball colour and, unless colorOnly, the surface physics from ini's Physics
	/// section. The colour is read from ConfigStore.Config, not from ini. The four CoR points are
	/// fitted into Planner before RollingDrag, Friction, FrictionCoefficient, GrassMode,
	/// DeltaEnergy and ShotMaxSpeed are set, and SimulateSteps' bounce model reads all of these.
	/// </summary>
	internal void LoadSettings(IniFile ini, bool colorOnly = false)
	{
		this.BallColor = CMenu.dga(ConfigStore.Config.emz("Display", "BallColor", "0xFFFFFFFF"));
		this.Spawn("Ball", CObject3D.MaterialMode.Shared, false);
		this.BallRenderer = this.Instance.GetComponent<MeshRenderer>();
		if (this.Material != null)
		{
			this.Material.color = this.BallColor;
		}
		this.Shadow = null;
		if (colorOnly)
		{
			return;
		}
		// Angle and weight start from the second and third columns of DefaultBounceSettings.
		// Restitution is read from ini or derived.
		CourtCurve.CurvePoint[] points = ArrayFactory.CreateRItemArray(4);
		for (int i = 0; i < 4; i++)
		{
			points[i].Angle = new Fixed(BallPhysics.DefaultBounceSettings[i][1]);
			points[i].Weight = new Fixed(BallPhysics.DefaultBounceSettings[i][2]);
			// The keys are CoR0 to CoR3, because 48 + i is the character code of the digit i.
			string key = "CoR" + ((char)(48 + i)).ToString();
			string text = ini.emz("Physics", key, null);
			if (text != null)
			{
				int index = 0;
				// The value is read as up to three parts in order: restitution, then an angle
				// (skipped when empty or starting with '.'), then a weight (skipped when empty).
				string part = ConfigStore.ebd(text, ref index, true, false);
				points[i].Restitution = new Fixed(part);
				part = ConfigStore.ebd(text, ref index, true, false);
				if (part.Length > 0 && part[0] != '.')
				{
					points[i].Angle = new Fixed(part);
				}
				part = ConfigStore.ebd(text, ref index, true, false);
				if (part.Length > 0)
				{
					points[i].Weight = new Fixed(part);
				}
			}
			else if (i == 0)
			{
				// Without a CoR key, point 0 takes Elasticity (default 0.77). Points 1 to 3 are
				// offset from point 0 or point 1 by dey(5) or dey(10), so every derived point
				// depends on point 0.
				points[i].Restitution = new Fixed(ini.emz("Physics", "Elasticity", "0.77"));
			}
			else if (i == 1)
			{
				points[i].Restitution = Fixed.ddj(points[0].Restitution, FixedFactory.dey(5));
			}
			else if (i == 2)
			{
				points[i].Restitution = Fixed.ddi(points[0].Restitution, FixedFactory.dey(5));
			}
			else if (i == 3)
			{
				points[i].Restitution = Fixed.ddj(points[1].Restitution, FixedFactory.dey(10));
			}
		}
		// Fit must come before any Evaluate. RollingDrag is the curve's value at the arguments 90
		// and 10.
		this.Planner.Fit(points);
		this.RollingDrag = this.Planner.Evaluate(Fixed.dda(90), Fixed.dda(10));
		// CoF and Friction state one setting in two ways. Whichever is given, the other is derived
		// with FixedFactory.dey(350) and either RollingDrag or the curve at 16 and 30.
		string frictionText = ini.emz("Physics", "CoF", null);
		if (frictionText != null)
		{
			this.FrictionCoefficient = new Fixed(frictionText);
			this.Friction = Fixed.del(1, Fixed.ddp(Fixed.ddo(this.FrictionCoefficient, Fixed.dem(1, this.RollingDrag)), FixedFactory.dey(350)));
		}
		else
		{
			this.Friction = new Fixed(ini.emz("Physics", "Friction", "0.5"));
			this.FrictionCoefficient = Fixed.ddp(Fixed.ddo(FixedFactory.dey(350), Fixed.del(1, this.Friction)), Fixed.dem(1, this.Planner.Evaluate(Fixed.dda(16), Fixed.dda(30))));
		}
		this.GrassMode = ini.ena("Physics", "Grass", false);
		this.DeltaEnergy = new Fixed(ini.emz("Physics", "DeltaE", "0.01"));
		string speedText = ini.emz("Physics", "D", null);
		if (speedText == null)
		{
			// D overrides the table. Otherwise Type picks an entry from DefaultSurfaceSpeeds: Type
			// 3 (the default) gives index 2, "3.6"; Type 1 or below gives "11"; Type 5 or above
			// gives the last "4".
			speedText = BallPhysics.DefaultSurfaceSpeeds[Mathf.Clamp(ini.enb("Physics", "Type", 3, true) - 1, 0, 4)];
		}
		this.ShotMaxSpeed = Fixed.dek(new Fixed(speedText), 1000);
	}

	/// <summary>
	/// Loads the precomputed surface table only if the header matches the current step, speed and
	/// drift settings, the flags equal 2, and the file size matches exactly. Otherwise the table is
	/// built and saved under path in the user folder.
	/// </summary>
	internal void LoadState(string path)
	{
		// A null path does nothing, and HeightTable keeps whatever it held.
		if (path != null)
		{
			FileUtil file = FileUtil.ehl(path, FileAccess.Read, true);
			if (file != null)
			{
				BallPhysics.SaveHeader header = new BallPhysics.SaveHeader();
				header.Load(file);
				// With the sizes below, the expected length is 26 + 25,559,268 = 25,559,294 bytes.
				int expectedSize = BallPhysics.SaveHeader.GetSize() + BallPhysics.SurfaceTable.GetSize();
				if (Fixed.ddq(header.Tolerance, this.TimeStep) && Fixed.ddq(header.MaxDelta, this.MinSpeed) && Fixed.ddq(header.Scale, this.Drift) && header.Flags == 2 && file.ejf() == expectedSize)
				{
					BallPhysics.HeightTable.Load(file);
					file.Close();
					return;
				}
				file.Close();
			}
			// Reached when the file is missing or stale. BuildTable flies all 491,520 cells before
			// anything is saved.
			BallPhysics.BuildTable();
			file = FileUtil.eid(path);
			if (file == null)
			{
				// If the file cannot be created, the table built above stays in memory and only a
				// warning is logged.
				ConfigStore.RunCoroutine(this.WarnMissingFile(path, false));
				return;
			}
			BallPhysics.SaveHeader saved = new BallPhysics.SaveHeader();
			saved.Tolerance = this.TimeStep;
			saved.MaxDelta = this.MinSpeed;
			saved.Scale = this.Drift;
			saved.Flags = 2;
			saved.Save(file);
			BallPhysics.HeightTable.Save(file);
			file.Close();
		}
	}

	/// <summary>
	/// Fills HeightTable: its start heights (Height), its spin amounts (Speeds, turns a second,
	/// topspin down to slice, as PlanShot's curve amount), and every cell flown by FlyProfile.
	/// </summary>
	internal static void BuildTable()
	{
		// Heights and amounts are set before any FlyProfile call, because ComputeShot and
		// FlyProfile read them while flying cells.
		BallPhysics.SurfaceTable table = BallPhysics.HeightTable;
		int[] heights = new int[] { 10, 30, 50, 70, 90, 110, 130, 150, 175, 200, 225, 250, 275, 300, 325, 350 };
		int[] amounts = new int[] { 90, 72, 56, 42, 30, 20, 10, 0, -12, -25, -37, -50 };
		table.Height = new Fixed[16];
		table.Speeds = new Fixed[12];
		for (int i = 0; i < 16; i++)
		{
			table.Height[i] = Fixed.FromInt(heights[i]);
		}
		for (int k = 0; k < 12; k++)
		{
			table.Speeds[k] = Fixed.FromInt(amounts[k]);
		}
		// From 2 m on, ComputeShot hits a slice with side spin (blended in from the height below).
		table.HeightIndex = 9;
		// A separate BallPhysics flies the cells, so the live ball's buffer and shot fields stay
		// untouched. Its constructor gives the TimeStep, MinSpeed and Drift that LoadState
		// compares when the live ball keeps those defaults.
		BallPhysics flight = new BallPhysics();
		// The loop order i, j, k, l, m matches SurfaceTable.Load and Save.
		for (int i = 0; i < 16; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				for (int k = 0; k < 12; k++)
				{
					for (int l = 0; l < 40; l++)
					{
						for (int m = 0; m < 32; m++)
						{
							flight.FlyProfile(table.Cells[i][j][k][l][m], i, j, k, l, m);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Flies one cell of HeightTable with this ball's integrator up to the first bounce, and fills
	/// it as PlanShot reads it. Restitution is the launch speed of the row (800 to 7703 cm/s) and
	/// Angle the elevation of the slot (65536 a turn, -35 to 46 degrees, closest around the flat
	/// shot); the ball starts at Height[height] with the spin that ComputeShot gives the curve
	/// amount Speeds[curve] under Effect2 effect (the rows with topspin of effect 1 are the shots
	/// with topspin and curve: the same amount, tilted by a side spin). Distances are horizontal,
	/// from the start: Grip to the bounce, Damping to the apex and Threshold its height, Drag and
	/// Spin where the ball rises over and falls under the net's top at the posts
	/// (CourtAlleyOffset), both -1 when it never reaches it. Duration is the turn (65536 a turn)
	/// that puts a launch with negative curve back onto the line of its bounce.
	/// </summary>
	internal void FlyProfile(BallPhysics.SurfaceProfile profile, int height, int effect, int curve, int row, int slot)
	{
		BallPhysics.SurfaceTable table = BallPhysics.HeightTable;
		// Slot 14 gives angle 0. Slot 15 gives (1·157·4096 + 18000) / 36000 = 18, slot 0 gives
		// -395 and slot 31 gives 520. Integer division truncates toward zero, and the Math.Sign
		// term moves each result half a unit away from zero first.
		int u = slot - 14;
		int angle = (u * (150 + 7 * Mathf.Abs(u)) * 4096 + Math.Sign(u) * 18000) / 36000;
		// The angle is stored ×16 in a short, so -395 becomes -6320 and 520 becomes 8320. The
		// unscaled angle indexes dex and Sin.
		profile.Angle = (short)(angle * 16);
		// Example: row 10 gives 800 + 600 + 300 = 1700.
		profile.Restitution = Fixed.FromInt(800 + 60 * row + 3 * row * row);
		this.ShotStart = new FixedVector(Fixed.FromInt(0), Fixed.FromInt(0), table.Height[height]);
		// The shot leaves the origin along +y with no x part, so any x at landing comes from spin.
		this.ShotSpeed = new FixedVector(Fixed.FromInt(0), Fixed.Multiply(FixedFactory.dex(angle), profile.Restitution), Fixed.Multiply(FixedFactory.Sin(angle), profile.Restitution));
		Fixed amount = table.Speeds[curve];
		// Positive amounts become top spin and negative amounts side spin. With effect 1, a
		// positive amount is halved by ShiftRight and the half is also used as negative side spin:
		// 90 gives 45 and -45.
		Fixed topSpin = FixedMath.Max(amount, Fixed.FromInt(0));
		Fixed sideSpin = FixedMath.Min(amount, Fixed.FromInt(0));
		if (effect == 1 && Fixed.GreaterThan(amount, 0))
		{
			topSpin = Fixed.ShiftRight(amount, 1);
			sideSpin = Fixed.Negate(topSpin);
		}
		this.ComputeShot(topSpin, sideSpin, true, (Effect2)effect, ref this.ShotStart, ref this.ShotSpeed, ref this.ShotTarget);
		// One step a call, until the first bounce fills BounceStates[0].
		this.StepCount = (this.BounceIndex = (this.BufferStart = 0));
		// Seeding in SimulateSteps clears the bounce step arrays but not BounceStates. Without
		// this sentinel, the previous cell's landing would end the loop at once.
		this.BounceStates[0].d = Fixed.FromInt(-1);
		int last = 0;
		// last also caps the loop at BufferSize - 1 = 419 steps. A ball still in the air then
		// lands at PathSteps[last].
		while (Fixed.LessThan(this.BounceStates[0].d, 0) && last < BallPhysics.BufferSize - 1)
		{
			this.SimulateSteps(++last, ref BallPhysics.ScratchResult, ref BallPhysics.ScratchStart, ref BallPhysics.ScratchSpeed, ref BallPhysics.ScratchSpin, false, false);
		}
		// Ground contact writes BounceStates[0] before the roll decision, so a ball that starts
		// rolling at once still has a landing point.
		FixedVector landing = Fixed.LessThan(this.BounceStates[0].d, 0) ? this.PathSteps[last].Pos : this.BounceStates[0];
		Fixed level = CCourt.CourtAlleyOffset;
		profile.Drag = (profile.Spin = Fixed.FromInt(-1));
		// The apex is the step SimulateSteps records as the last one still rising (the first step
		// for a ball hit downward), or the start when the ball lands at once.
		int apex = Mathf.Max(0, this.BounceStepIndex[0]);
		profile.Threshold = this.PathSteps[apex].Pos.d;
		profile.Damping = new FixedVector(this.PathSteps[apex].Pos.x, this.PathSteps[apex].Pos.y, Fixed.FromInt(0)).crh();
		FixedVector previous = this.ShotStart;
		Fixed previousDistance = Fixed.FromInt(0);
		// A start already at or above level counts as risen at distance 0, so Drag is 0 and only a
		// downward crossing can set Spin.
		if (Fixed.GreaterOrEqual(this.ShotStart.d, level))
		{
			profile.Drag = Fixed.FromInt(0);
		}
		// Each crossing of level is interpolated linearly. Example: height 80 at distance 300,
		// then 120 at distance 340, with level 100, gives 300 + (20 / 40)·40 = 320.
		for (int step = 1; step <= last; step++)
		{
			// The last point is landing, the interpolated contact, rather than the stored step, so
			// distances end exactly at the bounce.
			FixedVector position = (step < last) ? this.PathSteps[step].Pos : landing;
			Fixed distance = new FixedVector(position.x, position.y, Fixed.FromInt(0)).crh();
			bool rises = Fixed.LessThan(previous.d, level) && Fixed.GreaterOrEqual(position.d, level);
			if (rises || (Fixed.GreaterOrEqual(previous.d, level) && Fixed.LessThan(position.d, level)))
			{
				Fixed crossing = Fixed.Add(previousDistance, Fixed.Multiply(Fixed.Divide(Fixed.Subtract(level, previous.d), Fixed.Subtract(position.d, previous.d)), Fixed.Subtract(distance, previousDistance)));
				if (rises)
				{
					profile.Drag = crossing;
				}
				else
				{
					profile.Spin = crossing;
				}
			}
			previous = position;
			previousDistance = distance;
		}
		// Grip is the horizontal distance of the last point walked, the landing.
		profile.Grip = previousDistance;
		profile.Duration = (short)Fixed.ToInt(Fixed.Divide(Fixed.Multiply(FixedMath.dbt(landing.x, landing.y), Fixed.FromInt(32768)), FixedFactory.hir));
	}

	/// <summary>
	/// Logs the path that FileUtil.eid could not create and finishes after one yield. LoadState
	/// runs it through ConfigStore.RunCoroutine.
	/// </summary>
	internal IEnumerator WarnMissingFile(string fileName = null, bool overwrite = false)
	{
		Debug.LogWarningFormat("Warning: can't create file '{0}'\n", new object[]
		{
			fileName
		});
		yield return null;
	}

	/// <summary>
	/// Game vectors keep height in d, while Unity is y-up, so d goes to y and the court's y goes to
	/// z.
	/// </summary>
	internal static Vector3 ToVector(ref FixedVector vector)
	{
		return new Vector3(vector.x.dde(), vector.d.dde(), vector.y.dde());
	}

	/// <summary>
	/// Turns an angular velocity in turns per second (hence the 360) into the rotation over scale
	/// frames of GameSettings.m_SecondByFrame. A negative scale rotates backwards, which
	/// UpdateCamera and Draw use to place the ball earlier in a frame. Below 1e-6 squared magnitude
	/// there is no usable axis, so identity and false are returned.
	/// </summary>
	internal static bool RotationFromAngularVelocity(out Quaternion rotation, Vector3 angularVelocity, float scale = 1f)
	{
		if (angularVelocity.sqrMagnitude < 1E-06f)
		{
			rotation = Quaternion.identity;
			return false;
		}
		float magnitude = angularVelocity.magnitude;
		float angle = magnitude * 360f * GameSettings.m_SecondByFrame * scale;
		angularVelocity /= magnitude;
		rotation = Quaternion.AngleAxis(angle, angularVelocity);
		return true;
	}

	/// <summary>
	/// Clears playback and result state but not the path buffer: StepCount, BufferStart and
	/// BounceIndex keep their values. Only ResetTrajectory empties the buffer.
	/// </summary>
	internal void Reset()
	{
		this.BlendTimer = 0f;
		this.BallState = BallPhysics.BallState2.Idle;
		this.StepClock = Fixed.dda(0);
		this.StepOffsetCounter = 0;
		this.ShotMode = GameMode2.Normal;
		this.IsFirstFrame = false;
		this.BounceCount = (this.SpinPhase = 0);
		ArrayUtil.ckb<int>(this.BounceStepIndex, -1, -1);
		ArrayUtil.ckb<int>(this.BounceSteps, -1, -1);
		this.Orientation = Quaternion.identity;
	}

	/// <summary>
	/// Runs one simulation tick. The trail is rotated and filled from the current state before
	/// anything moves, so TrailSamples[0] is the previous position that Net tests for a crossing. A
	/// hidden ball still updates its trail but does not advance.
	/// </summary>
	internal void AdvanceFrame()
	{
		Fixed frameStep = FixedFactory.hin;
		BallPhysics.TrailSample oldest = this.TrailSamples[2];
		this.TrailSamples[2] = this.TrailSamples[1];
		this.TrailSamples[1] = this.TrailSamples[0];
		this.TrailSamples[0] = oldest;
		this.TrailSamples[0].Pos = this.State;
		this.TrailSamples[0].Rotation = this.Orientation;
		this.TrailSamples[0].AngularVelocity = this.AngularVelocityValue;
		if (this.Hidden)
		{
			return;
		}
		// The path is extended before the clock moves, and FindStepIndex below may extend it again
		// to reach the new clock.
		this.EnsureSteps(0);
		this.StepClock = Fixed.ddi(this.StepClock, Fixed.ddo(frameStep, CGameTe.FrameTimeMs));
		this.StepOffsetCounter++;
		BallPhysics.PathStep step = this.PathSteps[this.FindStepIndex(this.StepClock, false, true)];
		this.PrevState = step.Speed;
		this.CurrentSpin = step.Spin;
		this.State = step.Pos;
		// While Court.IsServing, the first recorded bounce is judged as soon as it is known,
		// before the ball reaches it. IsServing is cleared whether or not the landing is out.
		if (this.BounceCount == 0 && this.BounceSteps[0] != -1 && this.Court.IsServing)
		{
			if (this.CheckHazards(ref this.BounceStates[0], false, true))
			{
				this.Court.CourtZone11 = Fixed.dda(0);
				this.Court.ReportSweetSpot();
			}
			this.Court.IsServing = false;
		}
		// Net runs before HandleBounce, so a ball stopped or deflected by the net has already been
		// restarted through ResetTrajectory when bounces are handled.
		this.Net();
		this.HandleBounce();
		this.AngularVelocityValue = BallPhysics.ToVector(ref this.CurrentSpin);
		Quaternion rotation;
		if (BallPhysics.RotationFromAngularVelocity(out rotation, this.AngularVelocityValue, 1f))
		{
			this.Orientation = rotation * this.Orientation;
		}
	}

	/// <summary>
	/// Sets the live shot's spin in ShotTarget from ShotStart and ShotSpeed. Seeding copies
	/// ShotTarget, so this must run before the buffer is seeded again.
	/// </summary>
	internal void PlanShot(Fixed topSpin, Fixed sideSpin, bool clearSpin = true, Effect2 effect = Effect2.bbm)
	{
		this.ComputeShot(topSpin, sideSpin, clearSpin, effect, ref this.ShotStart, ref this.ShotSpeed, ref this.ShotTarget);
	}

	/// <summary>
	/// Builds spin from top and side amounts. Top spin takes precedence and is combined with the
	/// side spin, capped by FixedMath.Min at dew(90), with a tilt chosen by the side spin's sign.
	/// Side spin alone is capped at dew(50) and tilted by effect and by the start height against
	/// HeightTable. With no resulting amount, spin is zeroed only when clearSpin is set.
	/// </summary>
	internal void ComputeShot(Fixed topSpin, Fixed sideSpin, bool clearSpin, Effect2 effect, ref FixedVector start, ref FixedVector speed, ref FixedVector spin)
	{
		Fixed amount = Fixed.dda(0);
		Fixed tilt = Fixed.dda(0);
		if (Fixed.ddc(topSpin))
		{
			amount = FixedMath.Min(Fixed.ddi(topSpin, FixedMath.dbi(sideSpin)), FixedFactory.dew(90));
			if (Fixed.ddc(sideSpin))
			{
				tilt = (Fixed.def(sideSpin, 0) ? FixedFactory.hiq : FixedFactory.dey(150));
			}
			else
			{
				tilt = Fixed.dda(0);
			}
		}
		else if (Fixed.ddc(sideSpin))
		{
			amount = Fixed.ddf(FixedMath.Min(FixedMath.dbi(sideSpin), FixedFactory.dew(50)));
			if (effect == Effect2.bbn || Fixed.ddv(start.d, BallPhysics.HeightTable.Height[BallPhysics.HeightTable.HeightIndex]))
			{
				tilt = (Fixed.ded(sideSpin, 0) ? FixedFactory.dey(99) : FixedFactory.dey(101));
			}
			else
			{
				if (effect == Effect2.bbp)
				{
					tilt = (Fixed.ded(sideSpin, 0) ? FixedFactory.hip : FixedFactory.dey(175));
				}
				else if (effect == Effect2.bbl)
				{
					tilt = (Fixed.ded(sideSpin, 0) ? FixedFactory.hiq : FixedFactory.dey(150));
				}
				else
				{
					tilt = Fixed.dda(0);
				}
				// For start heights between Height[HeightIndex - 1] and Height[HeightIndex] (175
				// and 200 as BuildTable sets them), the effect's tilt is blended toward the
				// dey(99) or dey(101) tilt used above that range.
				if (Fixed.ddw(start.d, BallPhysics.HeightTable.Height[BallPhysics.HeightTable.HeightIndex - 1]))
				{
					tilt = FixedMath.dbw(tilt, Fixed.def(sideSpin, 0) ? FixedFactory.dey(99) : FixedFactory.dey(101), Fixed.ddp(Fixed.ddj(start.d, BallPhysics.HeightTable.Height[BallPhysics.HeightTable.HeightIndex - 1]), Fixed.ddj(BallPhysics.HeightTable.Height[BallPhysics.HeightTable.HeightIndex], BallPhysics.HeightTable.Height[BallPhysics.HeightTable.HeightIndex - 1])));
				}
			}
		}
		if (Fixed.ddc(amount))
		{
			// Two axes are built from speed and the vertical with crg and crj: spin, across the
			// travel, and side, across spin and speed. tilt mixes them, a tilt above 1 takes the
			// cqz combination, and the result is rescaled by amount over its own crh().
			FixedVector up = new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(1));
			spin = FixedVector.crg(speed, up);
			spin.crj();
			FixedVector side = FixedVector.crg(spin, speed);
			side.crj();
			if (Fixed.def(tilt, 1))
			{
				spin = FixedVector.cqz(FixedVector.crd(side, Fixed.ddl(tilt, 2)), FixedVector.crd(spin, Fixed.del(1, tilt)));
			}
			else
			{
				spin = FixedVector.cqy(FixedVector.crd(side, tilt), FixedVector.crd(spin, Fixed.del(1, tilt)));
			}
			spin = FixedVector.crd(spin, Fixed.ddp(amount, spin.crh()));
			return;
		}
		if (clearSpin)
		{
			spin.x = (spin.y = (spin.d = Fixed.dda(0)));
		}
	}

	/// <summary>
	/// Empties the path buffer, so the next SimulateSteps seeds from ShotStart, ShotSpeed and
	/// ShotTarget. BounceCount survives when resetBounces is false, as after net and wall contacts.
	/// Setting Court.HasServed requires Court to be assigned.
	/// </summary>
	internal void ResetTrajectory(bool resetBounces = true)
	{
		this.PendingReset = false;
		this.BounceIndex = 0;
		if (resetBounces)
		{
			this.BounceCount = 0;
		}
		this.BufferStart = 0;
		this.StepCount = 0;
		this.StepClock = Fixed.dda(0);
		this.StepOffsetCounter = 0;
		ArrayUtil.ckb<int>(this.BounceStepIndex, -1, -1);
		ArrayUtil.ckb<int>(this.BounceSteps, -1, -1);
		this.HasBounced = false;
		this.Court.HasServed = true;
	}

	/// <summary>
	/// Handles bounces and boundaries for the frame just played. It returns true when the ball
	/// rolled on its first contact, when a bounce was consumed, or when the path restarted from a
	/// wall.
	/// </summary>
	internal bool HandleBounce()
	{
		bool rolling = this.IsRollingOnCourt();
		if (rolling)
		{
			// A roll with no prior counted bounce judges the roll point and then counts as two
			// bounces at once.
			if (this.BounceCount == 0)
			{
				this.RollStart = this.State;
				this.CheckRollResult();
				this.BounceCount += 2;
				return true;
			}
			CAssert.Check(this.BounceSteps[0] == -1, string.Empty);
			// While rolling, each frame drops the oldest slot and adjusts StepClock and
			// StepOffsetCounter in step with it, so the ring never fills.
			if (this.StepCount != 0)
			{
				this.BufferStart = (this.BufferStart + 1) % BallPhysics.BufferSize;
				this.StepCount--;
				this.StepClock = Fixed.ddj(this.StepClock, CGameTe.FrameTimeMs);
				this.StepOffsetCounter--;
			}
		}
		// Consumes the first bounce once StepClock passes BounceTime, rebasing the buffer so the
		// bounce step becomes step 0. Example: BufferStart 400, bounce at step 30 and StepCount 60
		// give BufferStart (400 + 30) % 420 = 10 and StepCount 30. BounceSteps {30, 55, -1}
		// becomes {25, -1, -1}.
		if (Fixed.ddv(this.StepClock, this.BounceTime) && this.BounceSteps[0] != -1 && !rolling)
		{
			int bounceStep = this.BounceSteps[0];
			CAssert.Check(Fixed.ddx(FixedMath.dbi(Fixed.ddj(this.StepClock, Fixed.deh(bounceStep, this.TimeStep))), FixedFactory.dfa(1)), string.Empty);
			this.ShotStart = this.BounceStates[0];
			if ((int)this.Court.ActionMode > 3 && this.BounceCount == 0)
			{
				this.StartRoll(false);
			}
			// ShotStart and ShotSpeed now describe the bounce, so a later reset seeds from it.
			// StepClock restarts at 0 because the bounce is now step 0.
			this.ShotSpeed = this.RollSpeed;
			this.StepClock = Fixed.dda(0);
			this.StepOffsetCounter = 0;
			this.BufferStart = (this.BufferStart + bounceStep) % BallPhysics.BufferSize;
			this.StepCount -= bounceStep;
			this.BounceIndex--;
			int i;
			for (i = 0; i < 2; i++)
			{
				this.BounceStepIndex[i] = this.BounceStepIndex[i + 1];
				if (this.BounceStepIndex[i] != -1)
				{
					this.BounceStepIndex[i] -= bounceStep;
					CAssert.Check(this.BounceStepIndex[i] >= 0, string.Empty);
				}
				this.BounceSteps[i] = this.BounceSteps[i + 1];
				if (this.BounceSteps[i] != -1)
				{
					this.BounceSteps[i] -= bounceStep;
					CAssert.Check(this.BounceSteps[i] >= 0, string.Empty);
				}
				this.BounceStates[i] = this.BounceStates[i + 1];
			}
			this.BounceStepIndex[2] = (this.BounceSteps[2] = -1);
			if (this.BounceCount != 0)
			{
				this.Court.HideTrajectoryMarker();
			}
			// The last argument scales with vertical speed and is capped at 1: a PrevState.d of 75
			// gives 0.5, and 300 gives 1.
			this.Court.RequestSpawn(-1, false, HitResult.bib, (int)(this.PositionX.dde() / 16f), true, 0, -1, Mathf.Min(1f, this.PrevState.d.dde() / 150f));
			if ((int)this.Court.ActionMode > 3)
			{
				if (this.BounceCount == 0)
				{
					this.CheckRollResult();
					if (this.BallState == BallPhysics.BallState2.Idle || (this.HasBounced && this.ShotMode == GameMode2.Hazard))
					{
						if (this.Court.CounterBuffer[1] == 6 || this.Court.CounterBuffer[1] == 5)
						{
							this.Court.Players[this.Court.CounterBuffer[0]].RecordStrike((HitSource)this.Court.CounterBuffer[1], ref this.ShotStart, (SessionRecord.Outcome)((this.ShotMode != GameMode2.Normal) ? 1 : 5), false);
						}
					}
				}
				this.BounceCount++;
				// With a call index set, a Normal shot reacts from its second bounce and any other
				// mode from its first. The second bounce brings applause outside phases bjk, bjw
				// and bjx, and the first returns fdq-role players to idle at a fresh spawn anchor.
				if (this.Court.CallIndex != 0 && ((this.ShotMode != GameMode2.Normal && this.BounceCount == 1) || (this.ShotMode == GameMode2.Normal && this.BounceCount >= 2)))
				{
					if (this.BounceCount == 2)
					{
						if (this.Court.Phase != MatchPhase.bjk && this.Court.Phase != MatchPhase.bjw && this.Court.Phase != MatchPhase.bjx)
						{
							this.Court.Applause();
						}
					}
					else if (this.BounceCount == 1)
					{
						for (i = 0; i < 4; i++)
						{
							PlayerController player = this.Court.Players[i];
							if (player.Profile.Soul == PlayerRole.fdq)
							{
								player.EnterIdle(false);
								player.ComputeSpawnPosition(out player.Anchor, true);
							}
						}
					}
				}
				else if (this.Court.CallIndex == 0 && this.ShotMode == GameMode2.Normal && this.BounceCount == 2 && this.Court.Phase != MatchPhase.bjk && this.Court.Phase != MatchPhase.bjw && this.Court.Phase != MatchPhase.bjx)
				{
					this.Court.Applause();
				}
			}
			else if (this.Court.CallIndex == 0)
			{
				// At ActionMode 3 or below, bounces are counted only when there is no call index.
				this.BounceCount++;
			}
			if (MatchState2.ieg == MatchState2.EStatus.bja && !this.Court.IsPaused)
			{
				NetworkMatchSession.AddPendingScore(2);
			}
			// The next recorded bounce is now in slot 0 and becomes the target. RollSpeed is read
			// from the rebased buffer at that time.
			if (this.BounceSteps[0] != -1)
			{
				this.BounceTime = Fixed.ddj(Fixed.deh(this.BounceSteps[0], this.TimeStep), FixedFactory.dfa(1));
				this.TryGetSpeed(this.BounceTime, ref this.RollSpeed, false, true);
				this.RollStart = this.BounceStates[0];
			}
			// Each player's stun is reduced by the number of steps consumed.
			for (i = 0; i < 4; i++)
			{
				PlayerController player = this.Court.Players[i];
				player.ReduceStun(bounceStep);
				if (this.HeightLimitA * player.Physics < 0)
				{
					if (this.ShotMode == GameMode2.Normal || this.BounceCount >= 2)
					{
						player.HideSideModels(false);
					}
				}
			}
			return true;
		}
		// The ball has left the area when |y| passes 2000 or |x| passes 1000 under Fixed.def.
		// Otherwise the method stops here with false.
		if (!Fixed.def(FixedMath.dbi(this.CourtMode), 2000) && !Fixed.def(FixedMath.dbi(this.PositionX), 1000))
		{
			return false;
		}
		// The crossed coordinate is moved back inside its limit and the matching ShotSpeed part
		// changes sign through Fixed.ddf. Speed and spin are then scaled by loss. x is tested
		// first, so a corner is handled as an x crossing.
		Fixed loss = FixedFactory.hiq;
		this.ShotSpeed = this.PrevState;
		this.ShotTarget = this.CurrentSpin;
		if (Fixed.def(FixedMath.dbi(this.PositionX), 1000))
		{
			if (Fixed.ded(this.PositionX, 0))
			{
				this.PositionX = Fixed.del(-1000, Fixed.ddo(Fixed.ddk(this.PositionX, 1000), loss));
			}
			else
			{
				this.PositionX = Fixed.del(1000, Fixed.ddo(Fixed.ddl(this.PositionX, 1000), loss));
			}
			this.ShotSpeed.x = Fixed.ddf(this.ShotSpeed.x);
		}
		else
		{
			if (Fixed.ded(this.CourtMode, 0))
			{
				this.CourtMode = Fixed.del(-2000, Fixed.ddo(Fixed.ddk(this.CourtMode, 2000), loss));
			}
			else
			{
				this.CourtMode = Fixed.del(2000, Fixed.ddo(Fixed.ddl(this.CourtMode, 2000), loss));
			}
			this.ShotSpeed.y = Fixed.ddf(this.ShotSpeed.y);
		}
		this.ShotStart = this.State;
		this.ShotSpeed = FixedVector.crd(this.ShotSpeed, loss);
		this.ShotTarget = FixedVector.crd(this.ShotTarget, loss);
		// A wall contact before any bounce makes the shot Launch. After a bounce, a Normal shot
		// becomes Recover unless Court.Phase is bjw.
		if (this.BounceCount == 0)
		{
			this.ShotMode = GameMode2.Launch;
		}
		else if (this.ShotMode == GameMode2.Normal && this.Court.Phase != MatchPhase.bjw)
		{
			this.ShotMode = GameMode2.Recover;
		}
		this.IsFirstFrame = true;
		for (int j = 0; j < 4; j++)
		{
			this.Court.Players[j].HideSideModels(false);
		}
		// The path restarts from the wall point while BounceCount is kept.
		this.ResetTrajectory(false);
		return true;
	}

	internal bool CheckRollResult()
	{
		return this.CheckHazards(ref this.RollStart, false, false);
	}

	/// <summary>
	/// Judges a landing point and returns true when it is out. sideLimit widens CourtCenterOffset
	/// by ActiveLineMark or BaseStep, depending on the server's flag. quick without force only
	/// returns the verdict. Otherwise an out landing records a fault with sound and line
	/// animations, while an in landing updates the striker and animates nearby lines.
	/// </summary>
	internal bool CheckHazards(ref FixedVector landing, bool force = false, bool quick = true)
	{
		Fixed sideLimit = CCourt.CourtCenterOffset;
		bool quickCheck = quick && !force;
		if (this.Court.FlagsPerPlayer[this.Court.GetServerIndex()])
		{
			sideLimit = Fixed.ddi(sideLimit, CCourt.ActiveLineMark);
		}
		else
		{
			sideLimit = Fixed.ddi(sideLimit, CCourt.BaseStep);
		}
		Fixed landingX = landing.x;
		if (Fixed.ded(landing.y * this.HeightLimitA, 0) || Fixed.ddw(FixedMath.dbi(landing.y), Fixed.dem(1189, CCourt.CourtCenterOffset)) || Fixed.ddw(FixedMath.dbi(landing.x), sideLimit) || (this.Court.ActionMode == ActionKind.Struck && (Fixed.ddx(landing.x * this.HeightLimitB * this.Court.Players[this.Court.ActiveIndex].Physics, Fixed.ddf(Fixed.ddi(Fixed.deh(7, FixedFactory.hiq), CCourt.CourtCenterOffset))) || Fixed.ddw(FixedMath.dbi(landing.x), Fixed.ddi(CCourt.BaseStep, CCourt.CourtCenterOffset)) || Fixed.ddw(FixedMath.dbi(landing.y), Fixed.dem(640, CCourt.CourtCenterOffset)))))
		{
			// A Hazard shot is not faulted again while a call index is set.
			if (quickCheck || (this.ShotMode == GameMode2.Hazard && this.Court.CallIndex != 0))
			{
				return true;
			}
			this.ShotMode = GameMode2.Hazard;
			CAssert.Check(this.SpinPhase > 0 || PlayerController.ResultStage != 3f || Fixed.ddx(FixedMath.dbi(landing.y), Fixed.dem(640, CCourt.CourtCenterOffset)), string.Empty);
			this.Court.RecordFault();
			if ((int)this.Court.Phase < 4 && (Fixed.def(landing.y * this.HeightLimitA, 0) || CGameTe.FaultOnSameSideEntry.cmf()))
			{
				if (!this.Court.IsPaused)
				{
					CGameTe.PlaySound(HitResult.bic, -10000, true, 0, -1, 1f, null, -1);
				}
			}
			// wide marks a landing past a side line. Lines within CatchRadius of the landing x are
			// then animated.
			int wide = 0;
			if (Fixed.def(landing.y * this.HeightLimitA, 0))
			{
				if ((int)this.Court.ActionMode > 4)
				{
					if (Fixed.ddy(landingX, Fixed.ddf(sideLimit)))
					{
						this.Court.StartAnimation(ActorSlot.boj, AnimId.bns, true);
					}
					else if (Fixed.ddv(landingX, sideLimit))
					{
						this.Court.StartAnimation(ActorSlot.bol, AnimId.bkx, true);
					}
					else
					{
						wide = 1;
					}
				}
				else
				{
					int side = this.HeightLimitB * this.Court.Players[this.Court.ActiveIndex].Physics;
					if (Fixed.ded(landingX, 0))
					{
						if (side > 0)
						{
							this.Court.StartAnimation(ActorSlot.bok, AnimId.bns, true);
						}
						else if (Fixed.ddy(landingX, Fixed.ddf(CCourt.BaseStep)))
						{
							this.Court.StartAnimation(ActorSlot.boj, AnimId.bns, true);
						}
						else
						{
							wide = 1;
						}
					}
					else if (side < 0)
					{
						this.Court.StartAnimation(ActorSlot.bok, AnimId.bkx, true);
					}
					else if (Fixed.ddv(landingX, CCourt.BaseStep))
					{
						this.Court.StartAnimation(ActorSlot.bol, AnimId.bkx, true);
					}
					else
					{
						wide = 1;
					}
				}
				if (wide != 0)
				{
					if (Fixed.ded(FixedMath.dbi(Fixed.ddj(landingX, sideLimit)), BallPhysics.CatchRadius))
					{
						this.Court.StartAnimation(ActorSlot.bol, AnimId.bnr, true);
					}
					else if (Fixed.ded(FixedMath.dbi(Fixed.ddi(landingX, sideLimit)), BallPhysics.CatchRadius))
					{
						this.Court.StartAnimation(ActorSlot.boj, AnimId.bnr, true);
					}
				}
				AnimId anim = (this.HeightLimitA < 0) ? AnimId.bns : AnimId.bnr;
				ActorSlot slot;
				Fixed lineDistance;
				if ((int)this.Court.ActionMode > 4)
				{
					lineDistance = Fixed.dda(1189);
					slot = ActorSlot.bom;
				}
				else
				{
					lineDistance = Fixed.dda(640);
					slot = ActorSlot.bon;
				}
				if (this.HeightLimitA < 0)
				{
					slot = (ActorSlot)((int)slot + 5);
				}
				if (Fixed.ddw(landing.y * this.HeightLimitA, Fixed.ddi(lineDistance, CCourt.CourtCenterOffset)))
				{
					this.Court.StartAnimation(slot, anim, false);
				}
				else if (Fixed.ddw(landing.y * this.HeightLimitA, Fixed.ddl(Fixed.ddi(lineDistance, CCourt.CourtCenterOffset), BallPhysics.CatchRadius)))
				{
					this.Court.StartAnimation(slot, AnimId.bnr, false);
				}
			}
			return true;
		}
		// From here the landing is in, and quick callers get false.
		if (quickCheck)
		{
			return false;
		}
		// The striker is the player at CounterBuffer[0]; its playState changes even when nothing
		// is animated.
		PlayerController striker = this.Court.Players[this.Court.CounterBuffer[0]];
		striker.playState = ClassKind.eta;
		if (this.Court.ActionMode != ActionKind.Struck)
		{
			if (Fixed.def(FixedMath.dbi(landing.y), 1189) || Fixed.ddw(FixedMath.dbi(landing.x), Fixed.ddj(sideLimit, CCourt.CourtCenterOffset)))
			{
				striker.IsStopping = true;
			}
		}
		this.ShotMode = GameMode2.Normal;
		if (this.Court.ActionMode == ActionKind.Struck)
		{
			if (Fixed.ded(FixedMath.dbi(landing.x), 15))
			{
				this.Court.StartAnimation(ActorSlot.bok, AnimId.bnr, true);
			}
			if (this.BallState == BallPhysics.BallState2.Idle)
			{
				this.Court.StartAnimation(ActorSlot.bok, AnimId.bnq, true);
				this.Court.StartAnimation(ActorSlot.bon, AnimId.bnq, true);
			}
		}
		if (Fixed.ded(FixedMath.dbi(Fixed.ddj(landingX, sideLimit)), BallPhysics.CatchRadius))
		{
			this.Court.StartAnimation(ActorSlot.bol, AnimId.bnr, true);
		}
		else if (Fixed.ded(FixedMath.dbi(Fixed.ddi(landingX, sideLimit)), BallPhysics.CatchRadius))
		{
			this.Court.StartAnimation(ActorSlot.boj, AnimId.bnr, true);
		}
		return false;
	}

	/// <summary>
	/// Returns 0 when |offset| passes the limit chosen by Court.Flags. Inside it, the result comes
	/// from CourtNetOffset and CourtAlleyOffset weighted by offset over limit. Net uses it as the
	/// net height at crossX, and SimulateSteps' prediction uses it at the crossing.
	/// </summary>
	internal Fixed ComputeFriction(Fixed offset)
	{
		Fixed limit = (this.Court.Flags == 0) ? CCourt.CourtLeftOffset : CCourt.CourtRightOffset;
		offset = FixedMath.dbi(offset);
		if (Fixed.ddw(offset, limit))
		{
			return Fixed.dda(0);
		}
		return FixedMath.dbw(CCourt.CourtNetOffset, CCourt.CourtAlleyOffset, Fixed.ddp(offset, limit));
	}

	/// <summary>
	/// Checks whether the ball passed the net line between TrailSamples[0] and State, using the
	/// same crossing fraction as the prediction. Within the lower band the ball stops in the net
	/// and restarts beside it with BallState Bounced. Otherwise it clipped the tape: one of three
	/// regimes sets its new speed, it restarts at the crossing, and BallState becomes Launched.
	/// Both cases restart through ResetTrajectory(false) and request the net sound.
	/// </summary>
	internal void Net()
	{
		if (FixedMath.dbl(this.TrailSamples[0].Pos.y, this.CourtMode))
		{
			return;
		}
		Fixed crossing = Fixed.ddp(Fixed.del(0, this.TrailSamples[0].Pos.y), Fixed.ddj(this.CourtMode, this.TrailSamples[0].Pos.y));
		Fixed crossX = FixedMath.dbw(this.TrailSamples[0].Pos.x, this.PositionX, crossing);
		Fixed crossHeight = FixedMath.dbw(this.TrailSamples[0].Pos.d, this.Depth, crossing);
		Fixed netHeight = Fixed.ddj(this.ComputeFriction(crossX), CCourt.CourtBaseLine);
		// firstSpin is true while no shot of the rally has been played. Later shots move the tape
		// band by an amount built from topSpin and backSpin.
		bool firstSpin = this.SpinPhase == 0;
		if (Fixed.ddy(crossHeight, Fixed.ddi(netHeight, CCourt.CourtBaseLine)))
		{
			this.StepClock = Fixed.dda(0);
			this.StepOffsetCounter = 0;
			// CourtMode is set to ±4, so the restart sits just off the net line on the side picked
			// by the sign test of ShotSpeed.y.
			this.CourtMode = Fixed.dda(Fixed.ded(this.ShotSpeed.y, 0) ? 4 : -4);
			this.Court.Players[this.Court.CounterBuffer[0]].IdleTime = this.SpinPhase;
			FixedVector spinAxis = FixedVector.crg(new FixedVector(Fixed.dda(0), Fixed.dda(0), Fixed.dda(1)), this.CurrentSpin);
			Fixed topSpin = spinAxis.crh();
			Fixed backSpin = Fixed.dda(0);
			// Only one of topSpin and backSpin ends up non-zero. When ded holds for crf(PrevState,
			// spinAxis) against 0, the magnitude counts as back spin.
			if (Fixed.ded(FixedVector.crf(this.PrevState, spinAxis), 0))
			{
				backSpin = topSpin;
				topSpin = Fixed.dda(0);
			}
			Fixed tapeHeight = netHeight;
			if (!firstSpin)
			{
				tapeHeight = Fixed.ddj(tapeHeight, Fixed.dek(Fixed.ddo(FixedFactory.dey(150), Fixed.ddj(topSpin, backSpin)), 90));
			}
			if (Fixed.ddx(crossHeight, Fixed.ddl(tapeHeight, 0)))
			{
				crossing = Fixed.ddp(Fixed.ddo(Fixed.ddo(this.PrevState.x, Fixed.dem(256, FixedMath.dbi(topSpin))), Fixed.ddk(FixedMath.dbi(Fixed.ddi(this.ShotSpeed.x, Fixed.deh(5, backSpin))), 50)), Fixed.dem(50, FixedMath.dbi(this.ShotSpeed.x)));
				this.ShotSpeed.x = Fixed.dek(crossing, 512);
				topSpin = (backSpin = (this.ShotSpeed.d = Fixed.dda(0)));
				this.ShotSpeed.y = Fixed.dek(Fixed.ddf(this.ShotSpeed.y), BallPhysics.DepthCount);
				this.PositionX = crossX;
				this.ShotStart.x = crossX;
				this.ShotStart.y = this.CourtMode;
				this.Depth = crossHeight;
				this.ShotStart.d = crossHeight;
				this.ShotTarget = FixedVector.cre(this.CurrentSpin, Fixed.dda(10));
				this.ResetTrajectory(false);
				if (this.BallState == BallPhysics.BallState2.Idle)
				{
					for (int i = 0; i < 4; i++)
					{
						PlayerController player = this.Court.Players[i];
						if (player.Profile.Soul == PlayerRole.fdq)
						{
							if (player.Mode == AnimState2.oz || player.Mode == AnimState2.erz)
							{
								player.EnterIdle(false);
							}
							player.ComputeSpawnPosition(out player.Anchor, true);
						}
					}
					this.Court.ReportSweetSpot();
					if ((int)this.Court.ActionMode >= 5 || this.Court.BounceFrame != 0)
					{
						if (!this.Court.Dropped && this.Court.RallyFrames == 1 && this.Court.ElapsedTicks < 25 && this.Court.CallIndex != 0)
						{
							this.Court.LeftTeam = this.Court.ResolveAction(HitResult.bjm, null);
							this.Court.Dropped = true;
						}
					}
				}
				// ElapsedTicks is halved when the ball stops in the net and raised by 75 after a
				// tape clip.
				this.Court.ElapsedTicks /= 2;
				this.BallState = BallPhysics.BallState2.Bounced;
				if (this.Court.CounterBuffer[1] == 6 || this.Court.CounterBuffer[1] == 5)
				{
					this.Court.Players[this.Court.CounterBuffer[0]].RecordStrike((HitSource)this.Court.CounterBuffer[1], ref this.ShotStart, SessionRecord.Outcome.Secondary, false);
					CAssert.Check(PlayerController.ResultStage == 0f, string.Empty);
				}
			}
			else
			{
				bool clipped = false;
				this.Depth = Fixed.ddk(netHeight, 2);
				// There are three tape regimes by crossing height. In the highest, speed is scaled
				// by a factor from the clearance and ShotSpeed.d gains a part from the lost speed.
				// The middle regime divides by 365 with spin terms. The lowest divides by a value
				// from the depth under the band, fixed at 2 for the first shot.
				if (Fixed.ddw(crossHeight, Fixed.ddi(tapeHeight, Fixed.ddo(CCourt.CourtBaseLine, FixedFactory.dey(60)))))
				{
					crossing = Fixed.ddp(Fixed.ddj(crossHeight, tapeHeight), CCourt.CourtBaseLine);
					crossing = FixedMath.dbw(Fixed.ddi(FixedFactory.dey(85), Fixed.dek(Fixed.ddo(FixedFactory.dfa(75), FixedMath.dbi(topSpin)), 90)), FixedFactory.hin, crossing);
					Fixed lostSpeed = FixedMath.dbs(Fixed.ddi(FixedMath.dbn(Fixed.ddo(this.PrevState.x, Fixed.del(1, crossing))), FixedMath.dbn(Fixed.ddo(this.PrevState.y, Fixed.del(1, crossing)))));
					this.ShotSpeed.x = Fixed.ddo(this.PrevState.x, crossing);
					this.ShotSpeed.y = Fixed.ddo(this.PrevState.y, crossing);
					this.ShotSpeed.d = Fixed.ddi(Fixed.ddo(this.PrevState.d, crossing), Fixed.ddo(FixedMath.dbs(lostSpeed), FixedFactory.dey(500)));
					clipped = true;
				}
				else if (Fixed.ddv(crossHeight, Fixed.ddi(tapeHeight, Fixed.ddo(CCourt.CourtBaseLine, FixedFactory.dey(30)))))
				{
					crossing = Fixed.dda(365);
					this.ShotSpeed.x = Fixed.ddp(Fixed.ddo(this.PrevState.x, Fixed.dem(256, FixedMath.dbi(topSpin))), crossing);
					this.ShotSpeed.y = Fixed.ddp(Fixed.ddo(this.PrevState.y, Fixed.ddj(Fixed.dem(256, FixedMath.dbi(topSpin)), Fixed.dek(FixedMath.dbi(backSpin), 2))), crossing);
					Fixed lostSpeed = Fixed.ddi(FixedMath.dbn(Fixed.ddj(this.PrevState.x, this.ShotSpeed.x)), FixedMath.dbn(Fixed.ddj(this.PrevState.y, this.ShotSpeed.y)));
					if (firstSpin)
					{
						lostSpeed = Fixed.ddo(lostSpeed, FixedFactory.dey(30));
						this.ShotSpeed.d = Fixed.ddi(Fixed.ddo(this.PrevState.d, FixedFactory.dey(70)), Fixed.dei(FixedMath.dbr(lostSpeed, FixedFactory.dey(33)), 2));
					}
					else
					{
						this.ShotSpeed.d = Fixed.ddi(Fixed.ddo(this.PrevState.d, FixedFactory.dey(70)), FixedMath.dbr(lostSpeed, FixedFactory.dey(44)));
					}
				}
				else
				{
					crossing = Fixed.dei(Fixed.ddk(firstSpin ? Fixed.dda(2) : Fixed.ddo(Fixed.ddj(Fixed.ddi(tapeHeight, Fixed.ddo(CCourt.CourtBaseLine, FixedFactory.dey(30))), crossHeight), FixedFactory.dey(150)), 2), 256);
					this.ShotSpeed.x = Fixed.ddp(Fixed.ddo(this.PrevState.x, Fixed.dem(256, FixedMath.dbi(topSpin))), crossing);
					this.ShotSpeed.y = Fixed.ddp(Fixed.ddo(this.PrevState.y, Fixed.del(256, FixedMath.dbi(backSpin))), crossing);
					Fixed lostSpeed = Fixed.ddi(FixedMath.dbn(Fixed.ddj(this.PrevState.x, this.ShotSpeed.x)), FixedMath.dbn(Fixed.ddj(this.PrevState.y, this.ShotSpeed.y)));
					if (firstSpin)
					{
						lostSpeed = Fixed.ddo(lostSpeed, FixedFactory.dey(7));
					}
					this.ShotSpeed.d = Fixed.ddi(Fixed.ddo(this.PrevState.d, FixedFactory.dey(30)), FixedMath.dbr(lostSpeed, FixedFactory.dey(42)));
				}
				this.PositionX = crossX;
				this.ShotStart.x = crossX;
				this.CourtMode = Fixed.ddn(Fixed.ddf(this.CourtMode), 1);
				this.ShotStart.y = this.CourtMode;
				this.ShotStart.d = this.Depth;
				this.ShotTarget = FixedVector.cre(this.CurrentSpin, Fixed.dda(2));
				this.ResetTrajectory(false);
				this.HasBounced = true;
				// Player reactions need ActionMode 4 or more. They also need either fewer than two
				// bounces and a Normal shot, or no call index. The loop visits the server's index
				// and every second player after it: server 1 means players 1 and 3.
				if ((int)this.Court.ActionMode >= 4 && (this.BounceCount < 2 || this.Court.CallIndex == 0) && (this.ShotMode == GameMode2.Normal || this.Court.CallIndex == 0))
				{
					if (this.Court.CallIndex != 0 && (int)this.Court.ActionMode >= 7 && !this.Court.IsPaused)
					{
						this.Court.ResolveAction(HitResult.bjl, null);
					}
					for (int index = this.Court.GetServerIndex(); index < 4; index += 2)
					{
						PlayerController player = this.Court.Players[index];
						if (player.Profile.Soul != default(PlayerRole))
						{
							if (clipped)
							{
								if (player.Profile.Soul == PlayerRole.fdq)
								{
									player.reachDistance = FixedFactory.dey(5);
								}
								else
								{
									player.SegIndex = -1;
								}
							}
							else
							{
								player.ResetState();
								player.Mode = AnimState2.oz;
								player.AnimTimer = -125;
								player.Actor.StartAnim((AnimId)50, true, default(Fixed), AnimId.bjy);
								player.ComputeStageOffset(AnimEvent.eoi);
							}
							if (player.Profile.Soul == PlayerRole.fdq)
							{
								player.UpdateMovement();
							}
						}
					}
				}
				this.Court.ElapsedTicks += 75;
				this.BallState = BallPhysics.BallState2.Launched;
			}
			CGameTe.ShowInfoBoard("Net", new object[0]);
			this.Court.RequestSpawn(-1, false, HitResult.bcz, (int)(this.PositionX.dde() / 16f), true, 0, -1, 1f);
		}
	}

	/// <summary>
	/// Puts the ball at a fixed resting point with zero speeds and fills all three trail samples
	/// with it, so Net finds no crossing and no blur streak appears. The path is then emptied with
	/// bounces cleared and the ball hidden; hiding needs Court.
	/// </summary>
	internal void ResetBall()
	{
		this.CourtMode = Fixed.dda(0);
		this.PositionX = Fixed.ddk(CCourt.CourtLeftOffset, 5);
		this.Depth = FixedFactory.dey(250);
		this.ShotSpeed.x = (this.ShotSpeed.y = (this.ShotSpeed.d = Fixed.dda(0)));
		this.PrevState.x = (this.PrevState.y = (this.PrevState.d = Fixed.dda(0)));
		this.BounceTime = Fixed.dda(0);
		this.TrailSamples[2].Pos = (this.TrailSamples[1].Pos = (this.TrailSamples[0].Pos = (this.ShotStart = this.State)));
		this.ResetTrajectory(true);
		this.Hidden = true;
	}

	/// <summary>
	/// Places the ball for a new shot. keepTrail rotates the trail so that blur and Net still see
	/// the previous position; otherwise all samples collapse onto the new point. ShotTarget (spin)
	/// is cleared, while speed and the buffer are left to the caller.
	/// </summary>
	internal void Launch(Fixed x, Fixed y, Fixed height, bool keepTrail = false)
	{
		if (keepTrail)
		{
			BallPhysics.TrailSample oldest = this.TrailSamples[2];
			this.TrailSamples[2] = this.TrailSamples[1];
			this.TrailSamples[1] = this.TrailSamples[0];
			this.TrailSamples[0] = oldest;
			this.TrailSamples[0].Pos = this.State;
			this.TrailSamples[0].Rotation = this.Orientation;
			this.TrailSamples[0].AngularVelocity = this.AngularVelocityValue;
		}
		this.PositionX = x;
		this.CourtMode = y;
		this.Depth = height;
		this.ShotStart = this.State;
		if (!keepTrail)
		{
			this.TrailSamples[2].Pos = (this.TrailSamples[1].Pos = (this.TrailSamples[0].Pos = this.ShotStart));
		}
		this.Hidden = false;
		this.ShotTarget.x = (this.ShotTarget.y = (this.ShotTarget.d = Fixed.dda(0)));
	}

	internal bool IsSecondBounce()
	{
		return this.SpinPhase == 1;
	}

	// No shot of the rally has been played yet: the next one is the serve.
	internal bool IsServing()
	{
		return this.SpinPhase == 0;
	}

	/// <summary>
	/// All three TryGet methods go through FindStepIndex, so each may simulate further. With
	/// simulate false they fail instead. On failure position becomes default, and speed or spin is
	/// left unchanged.
	/// </summary>
	internal bool TryGetPosition(Fixed time, out FixedVector position, bool afterBounce, bool simulate = true)
	{
		int index = this.FindStepIndex(time, afterBounce, simulate);
		if (index == -1)
		{
			position = default(FixedVector);
			return false;
		}
		position = this.PathSteps[index].Pos;
		return true;
	}

	internal bool TryGetSpeed(Fixed time, ref FixedVector speed, bool afterBounce, bool simulate = true)
	{
		int index = this.FindStepIndex(time, afterBounce, simulate);
		if (index == -1)
		{
			return false;
		}
		speed = this.PathSteps[index].Speed;
		return true;
	}

	internal bool TryGetSpin(Fixed time, ref FixedVector spin, bool afterBounce, bool simulate = true)
	{
		int index = this.FindStepIndex(time, afterBounce, simulate);
		if (index == -1)
		{
			return false;
		}
		spin = this.PathSteps[index].Spin;
		return true;
	}

	/// <summary>
	/// Reads a step counted from BufferStart; relative adds StepOffsetCounter, the steps played
	/// since the last rebase. Out-of-range steps are logged and clamped, negative ones to 0 and
	/// ones too far to StepCount - 1. clamp only changes which warning is logged.
	/// </summary>
	internal BallPhysics.PathStep GetStep(int step, bool relative = false, bool clamp = false)
	{
		if (relative)
		{
			step += this.StepOffsetCounter;
		}
		if (step < 0)
		{
			Debug.LogWarning("Step is negative = " + step);
			step = 0;
		}
		else if (step >= this.StepCount)
		{
			if (clamp)
			{
				step = this.StepCount - 1;
				if (step < 0)
				{
					Debug.LogWarning("Capped Step is negative = " + step);
					step = 0;
				}
			}
			else
			{
				Debug.LogErrorFormat("Error: Step is too far in future = {0} (Max = {1})\n", new object[]
				{
					step,
					this.StepCount
				});
				step = Mathf.Max(0, this.StepCount - 1);
			}
		}
		return this.PathSteps[(step + this.BufferStart) % BallPhysics.BufferSize];
	}

	/// <summary>
	/// Places the landing marker. A rolling request with no bounce recorded only sets PendingReset,
	/// which SimulateSteps turns into a real call once a bounce is stored. Otherwise LaunchState
	/// takes RollStart at marker height, BlendTimer restarts at 1 for UpdateCamera's fade, and
	/// LaunchAngle is the direction of travel at the first bounce in degrees, measured from +y.
	/// </summary>
	internal void StartRoll(bool rolling = true)
	{
		if (rolling && this.BounceSteps[0] == -1)
		{
			this.PendingReset = true;
			return;
		}
		this.LaunchState = this.RollStart;
		this.LaunchState.d = CCourt.CourtHeightFactor;
		this.BlendTimer = 1f;
		this.IsRollingStart = rolling;
		FixedVector speed = this.GetStep(this.BounceSteps[0], false, false).Speed;
		this.LaunchAngle = Mathf.Atan2(speed.x.dde(), speed.y.dde()) * 57.29578f;
	}

	/// <summary>
	/// The solid ball is active when motion blur is off or ShowShadow is set; in the latter case
	/// ApplyShadowMode may leave it as a shadow-only caster.
	/// </summary>
	internal void SetActive()
	{
		this.Instance.SetActive(!BallPhysics.MotionBlurEnabled || this.ShowShadow);
	}

	/// <summary>
	/// Shadow casting is off without ShowShadow, on with it, and shadows-only when motion blur also
	/// draws the copies.
	/// </summary>
	internal void ApplyShadowMode()
	{
		this.BallRenderer.shadowCastingMode = ((!this.ShowShadow) ? ShadowCastingMode.Off : ((!BallPhysics.MotionBlurEnabled) ? ShadowCastingMode.On : ShadowCastingMode.ShadowsOnly));
		this.SetActive();
	}

	/// <summary>
	/// Updates the static flag, the shadow mode and the blur root only when the setting changed.
	/// The flag is static, so every ball shares it.
	/// </summary>
	internal bool UpdateMotionBlurState()
	{
		bool enabled = this.MotionBlurEntry.cmf();
		if (enabled ^ BallPhysics.MotionBlurEnabled)
		{
			BallPhysics.MotionBlurEnabled = enabled;
			this.ApplyShadowMode();
			if (this.MotionBlurRoot != null)
			{
				this.MotionBlurRoot.gameObject.SetActive(BallPhysics.MotionBlurEnabled);
			}
			this.SetActive();
		}
		return enabled;
	}

	/// <summary>
	/// Applies the smoothed pose and, with motion blur, spreads copies along the last frames. The
	/// copies are created once and shared statically. Each copy's blend picks a segment among
	/// TrailSamples[2], [1], [0], State and the next target, then interpolates within it, and its
	/// rotation winds back by the same fraction.
	/// </summary>
	internal void Draw()
	{
		if (this.Hidden)
		{
			return;
		}
		if (this.Court.Phase == MatchPhase.bjk && (int)this.Court.ActionMode < 3 && !CGameTe.ReplaySystem.IsRecording)
		{
			this.DrawScale = 1f;
		}
		else
		{
			// The scale is 1.2 raised to the BlurScaleEntry value; a value of 2 gives 1.44.
			this.DrawScale = Mathf.Pow(1.2f, (float)BallPhysics.BlurScaleEntry.cmd());
		}
		this.SetUniformScale(this.DrawScale);
		this.SetPosition(this.SmoothPosition);
		this.Transform.localRotation = this.SmoothOrientation;
		if (this.UpdateMotionBlurState())
		{
			int copies = 10;
			if (this.MotionBlurRoot == null)
			{
				GameObject gameObject = new GameObject("BallMotionBlur");
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				GameObject original = GameSettings.coq("BallMotionBlur", GameSettings.SpawnFlag.jy, true);
				this.MotionBlurRoot = gameObject.transform;
				// BlurCopyCount starts at twice copies, so with the default 10 the block below
				// deactivates children 10 to 19 at once.
				BallPhysics.BlurCopyCount = copies * 2;
				for (int i = 0; i < BallPhysics.BlurCopyCount; i++)
				{
					gameObject = UnityEngine.Object.Instantiate<GameObject>(original, this.MotionBlurRoot);
				}
				// The material comes from the last clone. Recolouring its shared material below
				// fades every copy at once.
				BallPhysics.BlurMaterial = gameObject.GetComponent<MeshRenderer>().sharedMaterial;
				BallPhysics.BlurColor = BallPhysics.BlurMaterial.color;
				if (this.Court.IsPaused)
				{
					CGameTe.MainCourt.Ball2.MotionBlurRoot = this.MotionBlurRoot;
				}
			}
			if (CGameTe.ReplaySystem.IsRecording && Mathf.Abs(CGameTe.ReplaySystem.PlaybackSpeed) < 0.4f && CGameTe.CameraModeEntry.cme() == 7)
			{
				// Slow replay in camera mode 7 doubles copies to 20, reactivating the spare
				// children.
				copies *= 2;
			}
			if (copies != BallPhysics.BlurCopyCount)
			{
				if (copies > BallPhysics.BlurCopyCount)
				{
					for (int j = BallPhysics.BlurCopyCount; j < copies; j++)
					{
						this.MotionBlurRoot.GetChild(j).gameObject.SetActive(true);
					}
				}
				else
				{
					for (int k = copies; k < BallPhysics.BlurCopyCount; k++)
					{
						this.MotionBlurRoot.GetChild(k).gameObject.SetActive(false);
					}
				}
				BallPhysics.BlurCopyCount = copies;
			}
			if (!Mathf.Approximately(this.DrawScale, BallPhysics.LastBlurScale))
			{
				BallPhysics.LastBlurScale = this.DrawScale;
				Vector3 localScale = new Vector3(this.DrawScale, this.DrawScale, this.DrawScale);
				for (int l = 0; l < copies; l++)
				{
					this.MotionBlurRoot.GetChild(l).localScale = localScale;
				}
			}
			// Copy alpha is 3 / copies: 0.3 for 10 copies and 0.15 for 20.
			BallPhysics.BlurColor.a = Mathf.Clamp01(3f / ((float)copies));
			BallPhysics.BlurMaterial.color = BallPhysics.BlurColor;
			float alpha = CGameTe.InterpolationAlpha;
			if (CGameTe.ReplaySystem.IsRecording && CGameTe.ReplaySystem.PendingSpeedStep < 0f)
			{
				alpha = 1f - alpha;
			}
			int blurMode = this.MotionBlurEntry.cme();
			for (int m = 0; m < copies; m++)
			{
				Transform child = this.MotionBlurRoot.GetChild(m);
				float blend;
				// Mode 2 spreads the copies over two frames. With 10 copies, (m+1)/5 - 2 runs from
				// -1.8 to 0, while other modes give (m+1)/10 - 1, from -0.9 to 0. Example: m = 0
				// in mode 2 gives -1.8, which falls in the TrailSamples[1] to [0] segment at 0.2.
				if (blurMode == 2)
				{
					blend = ((float)(m + 1) / (float)(copies / 2) - 2f);
				}
				else
				{
					blend = ((float)(m + 1) / (float)copies - 1f);
				}
				// UseCurve shifts the copies by alpha - 1 so the streak ends where UpdateCamera
				// drew the ball. CloseCall adds the same 0.5 that UpdateCamera added.
				if (this.UseCurve)
				{
					blend += (alpha - 1f);
					if (this.CloseCall)
					{
						blend += 0.5f;
					}
				}
				Vector3 from;
				Vector3 to;
				Quaternion rotation;
				Vector3 angularVelocity;
				if (blend < -2f)
				{
					from = FixedFactory.dff(ref this.TrailSamples[2].Pos);
					to = FixedFactory.dff(ref this.TrailSamples[1].Pos);
					rotation = this.TrailSamples[1].Rotation;
					angularVelocity = this.TrailSamples[1].AngularVelocity;
					blend += 3f;
				}
				else if (blend < -1f)
				{
					from = FixedFactory.dff(ref this.TrailSamples[1].Pos);
					to = FixedFactory.dff(ref this.TrailSamples[0].Pos);
					rotation = this.TrailSamples[0].Rotation;
					angularVelocity = this.TrailSamples[0].AngularVelocity;
					blend += 2f;
				}
				else if (blend <= 0f)
				{
					from = FixedFactory.dff(ref this.TrailSamples[0].Pos);
					to = FixedFactory.dff(ref this.State);
					rotation = this.Orientation;
					angularVelocity = this.AngularVelocityValue;
					blend += 1f;
				}
				else
				{
					from = FixedFactory.dff(ref this.State);
					to = this.TargetPosition;
					rotation = this.TargetOrientation;
					angularVelocity = this.TargetAngularVelocity;
				}
				child.localPosition = CObject3D.ToUnityPosition(Vector3.Lerp(from, to, blend));
				Quaternion delta;
				// blend - 1 is at most 0, so each copy's rotation is wound back from the segment's
				// end orientation.
				if (BallPhysics.RotationFromAngularVelocity(out delta, angularVelocity, blend - 1f))
				{
					child.localRotation = delta * rotation;
				}
				else
				{
					child.localRotation = rotation;
				}
			}
		}
	}

	/// <summary>
	/// Shows the bounce marker while BlendTimer runs, then sets SmoothPosition and
	/// SmoothOrientation. These lie back along the last tick by 1 - alpha, or ahead toward the next
	/// simulated step. It also drives the shadow ball.
	/// </summary>
	internal void UpdateCamera()
	{
		if (this.Hidden)
		{
			return;
		}
		CObject3D hiddenMarker = null;
		// The marker shows only while BlendTimer is positive. For a rolling start it also needs no
		// slice player, or a slice player whose side agrees with HeightLimitA.
		if (this.BlendTimer > 0f && (!this.IsRollingStart || this.Court.SliceCount == -1 || this.Court.Players[this.Court.SliceCount].Physics * this.HeightLimitA >= 0))
		{
			Vector3 markerPosition = FixedFactory.dff(ref this.LaunchState);
			CObject3D shownMarker;
			if (this.IsRollingStart)
			{
				shownMarker = this.Court.Banner;
				hiddenMarker = this.Court.LeftMarker;
				shownMarker.Transform.localEulerAngles = new Vector3(0f, this.LaunchAngle + 90f * +CGameTe.MainCamera.Smoother, 0f);
			}
			else
			{
				shownMarker = this.Court.LeftMarker;
				hiddenMarker = this.Court.Banner;
				if (shownMarker.Material != null)
				{
					Color white = Color.white;
					if (this.BlendTimer < 0.75f)
					{
						white.a = this.BlendTimer / 0.75f;
					}
					shownMarker.Material.color = white;
				}
				if (CGameTe.CameraModeEntry.cme() != 7)
				{
					shownMarker.Transform.localScale = Vector3.one * 1.25f;
					float markerSize = CCourt.CourtBaseLine.dde() * 1.25f - FixedFactory.dfi(CCourt.CourtCenterOffset);
					float lineLimit = FixedFactory.dfi(CCourt.CourtCenterOffset);
					lineLimit += (this.Court.FlagsPerPlayer[this.Court.GetServerIndex()] ? FixedFactory.dfi(CCourt.ActiveLineMark) : FixedFactory.dfi(CCourt.BaseStep));
					// A marker whose |x| lies within markerSize beyond the side line is pushed a
					// further markerSize outward.
					if (Mathf.Abs(markerPosition.x) > lineLimit && Mathf.Abs(markerPosition.x) <= lineLimit + markerSize)
					{
						markerPosition.x += markerSize * ((markerPosition.x < 0f) ? -1f : 1f);
					}
					lineLimit = FixedFactory.dfi(CCourt.CourtCenterOffset);
					if (this.Court.ActionMode == ActionKind.Struck)
					{
						lineLimit += 640f;
						float centerOffset = markerPosition.x * +this.HeightLimitB * +this.Court.Players[this.Court.ActiveIndex].Physics;
						if (centerOffset > -7f && centerOffset < -7f - markerSize)
						{
							markerPosition.x += markerSize * ((markerPosition.x < 0f) ? -1f : 1f);
						}
					}
					else
					{
						lineLimit += 1189f;
					}
					if (markerPosition.y < 0f)
					{
						markerSize *= -1f;
					}
					if (Mathf.Abs(markerPosition.y) > lineLimit && Mathf.Abs(markerPosition.y) <= lineLimit + markerSize)
					{
						markerPosition.y += markerSize;
					}
				}
				else
				{
					shownMarker.Transform.localScale = Vector3.one * FixedFactory.dfi(Fixed.ddp(CCourt.CourtCenterOffset, CCourt.CourtBaseLine));
				}
			}
			shownMarker.SetPosition(markerPosition);
			shownMarker.SetActive(true);
			hiddenMarker.SetActive(false);
		}
		if (hiddenMarker == null)
		{
			this.Court.Banner.SetActive(false);
			this.Court.LeftMarker.SetActive(false);
		}
		this.CloseCall = false;
		this.SmoothPosition = FixedFactory.dff(ref this.State);
		this.SmoothOrientation = this.Orientation;
		// frameMove is the last tick's movement. With alpha at or below 1, the ball is drawn back
		// along it by 1 - alpha.
		Vector3 frameMove = this.SmoothPosition - FixedFactory.dff(ref this.TrailSamples[0].Pos);
		float alpha = CGameTe.InterpolationAlpha;
		if (CGameTe.ReplaySystem.IsRecording && CGameTe.ReplaySystem.PendingSpeedStep < 0f)
		{
			alpha = 1f - alpha;
		}
		if ((!CGameTe.ReplaySystem.IsRecording && this.Shadow == null) || (CGameTe.ReplaySystem.IsRecording && CGameTe.ReplaySystem.PendingSpeedStep != 0f))
		{
			// Moves of 200 units or more (40000 squared) skip smoothing, so a large jump is drawn
			// at once.
			if (frameMove.sqrMagnitude < 40000f && alpha < 1f)
			{
				this.UseCurve = true;
				Quaternion rotation;
				if (BallPhysics.RotationFromAngularVelocity(out rotation, this.AngularVelocityValue, alpha - 1f))
				{
					this.SmoothOrientation = rotation * this.SmoothOrientation;
				}
				int nextIndex = 0;
				// Outside replays, when the next step is already simulated, alpha gains 0.5 and
				// the ball is drawn ahead. Example: alpha 0.8 becomes 1.3, 30% of the way toward
				// the next step.
				if (!CGameTe.ReplaySystem.IsRecording && this.StepCount > 0 && ((int)this.Court.Phase != 0 || (int)this.Court.ActionMode >= 3))
				{
					nextIndex = this.FindStepIndex(Fixed.ddi(this.StepClock, CGameTe.FrameTimeMs), false, false);
					if (nextIndex != -1)
					{
						alpha += 0.5f;
						this.CloseCall = true;
					}
				}
				if (alpha <= 1f)
				{
					this.SmoothPosition -= frameMove * (1f - alpha);
				}
				else
				{
					BallPhysics.PathStep next = this.PathSteps[nextIndex];
					this.TargetPosition = FixedFactory.dff(ref next.Pos);
					this.SmoothPosition += (this.TargetPosition - this.SmoothPosition) * (alpha - 1f);
					Quaternion nextRotation;
					this.TargetAngularVelocity = BallPhysics.ToVector(ref next.Spin);
					if (BallPhysics.RotationFromAngularVelocity(out nextRotation, this.TargetAngularVelocity, 1f))
					{
						this.TargetOrientation = nextRotation * this.Orientation;
					}
					else
					{
						this.TargetOrientation = this.Orientation;
					}
				}
			}
			else
			{
				this.UseCurve = false;
			}
		}
		else
		{
			this.UseCurve = false;
		}
		if (this.Court.BallObject != null)
		{
			// BallObject is shown when ShowShadow is off and then follows SmoothPosition at a
			// fixed height. ApplyShadowMode runs only when its active state disagrees.
			this.ShowShadow = ((this.Court.Phase == MatchPhase.bjk && (int)this.Court.ActionMode < 4) || this.ShadowEntry.cmf());
			if (this.Court.BallObject.Instance.activeSelf ^ !this.ShowShadow)
			{
				this.ApplyShadowMode();
				this.Court.BallObject.SetActive(!this.ShowShadow);
			}
			if (!this.ShowShadow)
			{
				this.Court.BallObject.Transform.localPosition = new Vector3(this.SmoothPosition.x, 0.6f, this.SmoothPosition.y) * 0.01f;
				this.Court.BallObject.SetUniformScale(this.DrawScale);
			}
		}
	}

	internal void OnContact(SessionRecord record, PlayerController player)
	{
	}

	internal const int StartStep = 0;

	internal const int Gravity = 978;

	internal const int BounceLimit = 2;

	internal const int CatchRadius = 20;

	internal const int MaxPull = 800;

	internal static GameSettings.CIniEntry BlurScaleEntry;

	/// <summary>
	/// Capacity of the PathSteps ring. Steps are addressed modulo it, and no step past 419 is
	/// simulated.
	/// </summary>
	internal const int BufferSize = 420;

	internal const int ShotSlots = 3;

	internal const int ShotHistory = 3;

	internal const int HeightLevels = 16;

	internal const int ColumnCount = 12;

	internal const int RowCount = 40;

	internal const int DepthCount = 32;

	internal const int BlockSize = 16;

	internal const int MaxShortValue = 32768;

	internal const int PlayerCount = 4;

	internal const int ShotDelayMs = 5138;

	internal const int SpinDelayMs = 6944;

	/// <summary>
	/// The played-back position as x, y and d, with d as height, copied from PathSteps on each
	/// AdvanceFrame.
	/// </summary>
	internal FixedVector State;

	internal Quaternion Orientation;

	internal Vector3 AngularVelocityValue;

	internal MeshRenderer BallRenderer;

	internal float DrawScale;

	internal float BlendTimer;

	/// <summary>
	/// ShotStart, ShotSpeed and ShotTarget seed the path when StepCount is 0; ShotTarget holds the
	/// spin.
	/// </summary>
	internal FixedVector ShotStart;

	internal FixedVector ShotSpeed;

	/// <summary>
	/// Despite the name, this is the current step's velocity.
	/// </summary>
	internal FixedVector PrevState;

	internal FixedVector ShotTarget;

	internal FixedVector CurrentSpin;

	internal FixedVector RollStart;

	internal FixedVector RollSpeed;

	internal FixedVector LaunchState;

	internal float LaunchAngle;

	/// <summary>
	/// Playback time since the last rebase, which FindStepIndex turns into a step.
	/// </summary>
	internal Fixed StepClock;

	/// <summary>
	/// Time of BounceSteps[0], which HandleBounce compares with StepClock.
	/// </summary>
	internal Fixed BounceTime;

	internal int BounceCount;

	internal int SpinPhase;

	internal GameMode2 ShotMode;

	internal bool IsRollingStart;

	internal bool IsHiddenFlag;

	internal bool PendingReset;

	internal bool HasBounced;

	internal bool IsFirstFrame;

	internal BallPhysics.BallState2 BallState;

	internal GameSettings.CIniEntry MotionBlurEntry;

	internal GameSettings.CIniEntry ShadowEntry;

	internal Fixed TimeStep;

	internal Fixed MinSpeed;

	internal Fixed Drift;

	internal Fixed Friction;

	internal Fixed RollingDrag;

	internal Fixed DeltaEnergy;

	internal Fixed FrictionCoefficient;

	internal Fixed ShotMaxSpeed;

	internal bool GrassMode;

	internal bool HitGround;

	/// <summary>
	/// Steps stored in the ring from BufferStart. 0 means empty and triggers seeding.
	/// </summary>
	internal int StepCount;

	/// <summary>
	/// Number of bounces recorded ahead of playback, from 0 to 3.
	/// </summary>
	internal int BounceIndex;

	internal int BufferStart;

	/// <summary>
	/// Steps played since the last rebase, added in GetStep's relative mode.
	/// </summary>
	internal int StepOffsetCounter;

	internal CCourt Court;

	internal Vector3 SmoothPosition;

	internal Vector3 TargetPosition;

	internal Vector3 TargetAngularVelocity;

	internal Quaternion SmoothOrientation;

	internal Quaternion TargetOrientation;

	internal Quaternion BaseOrientation;

	internal bool UseSmoothing;

	internal bool ShowShadow;

	internal PlayerController Shadow;

	internal Color BallColor;

	/// <summary>
	/// Static sinks for SimulateSteps' ref parameters in non-predict calls, shared by every ball.
	/// </summary>
	private static FixedVector ScratchResult;

	private static FixedVector ScratchStart;

	private static FixedVector ScratchSpeed;

	private static FixedVector ScratchSpin;

	internal Transform MotionBlurRoot;

	private static int BlurCopyCount;

	private static float LastBlurScale;

	private static Material BlurMaterial;

	private static Color BlurColor;

	private static bool MotionBlurEnabled;

	internal Sign2 HeightLimitA = new Sign2();

	internal Sign2 HeightLimitB = new Sign2();

	/// <summary>
	/// Index 0 is the newest sample. AdvanceFrame and Launch rotate the three objects rather than
	/// copying between them.
	/// </summary>
	internal BallPhysics.TrailSample[] TrailSamples = ArrayUtil.cjw<BallPhysics.TrailSample>(3, true);

	internal BallPhysics.PathStep[] PathSteps = ArrayUtil.cjw<BallPhysics.PathStep>(BallPhysics.BufferSize, true);

	/// <summary>
	/// Contact points of up to three recorded bounces, aligned with BounceSteps.
	/// </summary>
	internal FixedVector[] BounceStates = ArrayUtil.cjw<FixedVector>(3, true);

	internal CourtCurve Planner = new CourtCurve();

	/// <summary>
	/// Per bounce slot, the step SimulateSteps marks before that bounce, or -1 when unset. It
	/// shifts together with BounceSteps.
	/// </summary>
	internal int[] BounceStepIndex = new int[3];

	/// <summary>
	/// Step number of each recorded bounce counted from BufferStart, or -1 when unset.
	/// </summary>
	internal int[] BounceSteps = new int[3];

	internal bool UseCurve = true;

	internal bool CloseCall = true;

	/// <summary>
	/// Shared by every ball. It is built or loaded by LoadState and read by ComputeShot and
	/// FlyProfile.
	/// </summary>
	internal static BallPhysics.SurfaceTable HeightTable = new BallPhysics.SurfaceTable();

	/// <summary>
	/// Per CoR point, restitution, angle and weight as text. LoadSettings takes the angle and
	/// weight columns as defaults.
	/// </summary>
	private static readonly string[][] DefaultBounceSettings = new string[][]
	{
		new string[]
		{
			"0.82",
			"16",
			"30"
		},
		new string[]
		{
			"0.77",
			"90",
			"7"
		},
		new string[]
		{
			"0.87",
			"0",
			"0"
		},
		new string[]
		{
			"0.67",
			"90",
			"20"
		}
	};

	/// <summary>
	/// Indexed by the Physics Type minus 1, clamped to 0 through 4.
	/// </summary>
	private static readonly string[] DefaultSurfaceSpeeds = new string[]
	{
		"11",
		"4",
		"3.6",
		"4",
		"4"
	};

	internal class TrailSample
	{
		internal static int GetSize()
		{
			return BallPhysics.DepthCount + FixedVector.cqr();
		}

		internal Quaternion Rotation;

		internal Vector3 AngularVelocity;

		internal FixedVector Pos;
	}

	/// <summary>
	/// One table cell. Load and Save must keep this field order, and 6 Fixed fields plus 2 shorts
	/// make GetSize's 52 at 8 bytes per Fixed.
	/// </summary>
	internal class SurfaceProfile
	{
		internal void CopyFrom(BallPhysics.SurfaceProfile other)
		{
			this.Restitution = other.Restitution;
			this.Grip = other.Grip;
			this.Drag = other.Drag;
			this.Spin = other.Spin;
			this.Damping = other.Damping;
			this.Threshold = other.Threshold;
			this.Angle = other.Angle;
			this.Duration = other.Duration;
		}

		internal void Load(FileUtil file)
		{
			this.Restitution = file.ejw();
			this.Grip = file.ejw();
			this.Drag = file.ejw();
			this.Spin = file.ejw();
			this.Damping = file.ejw();
			this.Threshold = file.ejw();
			this.Angle = file.ejp();
			this.Duration = file.ejp();
		}

		internal static int GetSize()
		{
			return 52;
		}

		internal void Save(FileUtil file)
		{
			file.ekn(this.Restitution);
			file.ekn(this.Grip);
			file.ekn(this.Drag);
			file.ekn(this.Spin);
			file.ekn(this.Damping);
			file.ekn(this.Threshold);
			file.ekg(this.Angle);
			file.ekg(this.Duration);
		}

		internal Fixed Restitution;

		internal Fixed Grip;

		internal Fixed Drag;

		internal Fixed Spin;

		internal Fixed Damping;

		internal Fixed Threshold;

		internal short Angle;

		internal short Duration;
	}

	/// <summary>
	/// Cells are stored in i, j, k, l, m order, then Speeds, Height and HeightIndex. GetSize is
	/// 491,520 cells × 52 = 25,559,040, plus 96 and 128 for the 12 and 16 Fixed values and 4 for
	/// the index: 25,559,268 bytes.
	/// </summary>
	internal class SurfaceTable
	{
		internal void Load(FileUtil file)
		{
			for (int i = 0; i < 16; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					for (int k = 0; k < 12; k++)
					{
						for (int l = 0; l < 40; l++)
						{
							for (int m = 0; m < 32; m++)
							{
								this.Cells[i][j][k][l][m].Load(file);
							}
						}
					}
				}
			}
			this.Speeds = file.ekv(12);
			this.Height = file.ekv(16);
			this.HeightIndex = file.ejr();
		}

		internal static int GetSize()
		{
			return BallPhysics.SurfaceProfile.GetSize() * 16 * 2 * 12 * 40 * 32 + 96 + 128 + 4;
		}

		internal void Save(FileUtil file)
		{
			for (int i = 0; i < 16; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					for (int k = 0; k < 12; k++)
					{
						for (int l = 0; l < 40; l++)
						{
							for (int m = 0; m < 32; m++)
							{
								this.Cells[i][j][k][l][m].Save(file);
							}
						}
					}
				}
			}
			file.ekw(this.Speeds);
			file.ekw(this.Height);
			file.eki(this.HeightIndex);
		}

		internal Fixed[] Speeds;

		internal Fixed[] Height;

		internal int HeightIndex;

		internal BallPhysics.SurfaceProfile[][][][][] Cells = ArrayFactory.CreateSBlockHyperGrid(16, 2, 12, 40, 32);
	}

	/// <summary>
	/// A class, so reading a slot yields a reference and changes made through it update the ring.
	/// </summary>
	internal class PathStep
	{
		internal FixedVector Pos;

		internal FixedVector Speed;

		internal FixedVector Spin;
	}

	/// <summary>
	/// Three Fixed values and a ushort give 3 × 8 + 2 = 26 bytes, the amount LoadState adds to the
	/// table size.
	/// </summary>
	internal class SaveHeader
	{
		internal void Load(FileUtil file)
		{
			this.Tolerance = file.ejw();
			this.MaxDelta = file.ejw();
			this.Scale = file.ejw();
			this.Flags = file.ejq();
		}

		internal static int GetSize()
		{
			return 26;
		}

		internal void Save(FileUtil file)
		{
			file.ekn(this.Tolerance);
			file.ekn(this.MaxDelta);
			file.ekn(this.Scale);
			file.ekh(this.Flags);
		}

		internal Fixed Tolerance;

		internal Fixed MaxDelta;

		internal Fixed Scale;

		internal ushort Flags;
	}

	/// <summary>
	/// Net sets Bounced when the ball stops in the net and Launched after a tape clip. Reset
	/// returns the state to Idle.
	/// </summary>
	internal enum BallState2
	{
		Idle,
		Launched,
		Bounced
	}
}
