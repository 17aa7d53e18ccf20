/*
 * Derives a player's skill-based values from the Attributes array and publishes them to the
 * settings section and config store. It copies attributes into the tour bank, turns them into
 * movement limits, energy rates and style scores, and runs a frame-by-frame movement simulation to
 * fill the tuning sets. Stamina and Charge are shared state: UpdateBallControl raises them,
 * ApplyShotEffectValue lowers them, and both recompute LockOffset, which GetEffectiveLimit reads
 * to shrink BaseX. Reset clears per-point state and, for players whose role is not None, reruns
 * RecalculateSkills, ComputeStageOffset and DeferOrStart, then publishes serve and rally flags.
 */
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Refreshes the coaching values in the settings section. Settings entries and the marker
	/// object are created lazily on the first call, and later calls only push current values into
	/// them. It ends by resetting FootState.
	/// </summary>
	internal void UpdateCoachingDisplay()
	{
		// For computer players HeightScale is the hypotenuse of the two AutoPos table values plus
		// one hundredth. For example, 3 and 4 give 5.01.
		if (Profile.Soul == PlayerRole.Computer)
		{
			HeightScale = Fixed.Add(FixedMath.Sqrt(Fixed.Add(FixedMath.Square(AnchorOffsets[(int)Profile.AutoPos]), FixedMath.Square(BodyHeightsLimit[(int)Profile.AutoPos]))), FixedFactory.Hundredth);
		}
		if (Marker == null)
		{
			// Created only once. DustEffect is taken from the marker's instance, and the marker
			// starts hidden.
			Marker = new CObject3D("Smoke", CObject3D.MaterialMode.Shared, false);
			DustEffect = Marker.Instance.GetComponent<ParticleSystem>();
			Marker.SetActive(false);
			Marker.PrefixName(CourtSlot, null);
		}
		// The boost is rounded to a whole number before it is stored, so 12.6 is stored as 13.
		Fixed xpBoost = Fixed.Mul(XpBoostBase, RunSpeed);
		SettingsSection.SetNumber("XpBoostChoice", (double)Mathf.Round(xpBoost.ToFloat()), ConfigStore.Config);
		for (int side = 0; side < 2; side++)
		{
			for (int i = 0; i < 18; i++)
			{
				// One entry exists per side and per ability slot, 2 × 18 in all. A slot that is
				// already filled is reused, never recreated.
				if (OutfitEntries[side][i] == null)
				{
					string key;
					AbilityKind kind = (AbilityKind)i;
					if (kind != AbilityKind.XpBoost)
					{
						// The {0:D} and {1:D} formats have no width, so side 1 with slot 12 gives
						// "Coaching_112".
						key = string.Format("Coaching_{0:D}{1:D}", side, i);
					}
					else
					{
						// Side 0 gets the real XpBoost label and side 1 the dummy label, so the
						// two entries stay distinct.
						key = side == 0 ? "XpBoost" : "XpBoostDummy";
					}
					OutfitEntries[side][i] = GameSettings.CreateEntry(SettingsSection.Name, Localizer.Get(key), 0f);
				}
				// Runs for new and existing entries alike, so every call shows the current
				// OutfitSlots values.
				OutfitEntries[side][i].SetValue((double)OutfitSlots[side][i]);
			}
		}
		if (HeightEntry == null)
		{
			HeightEntry = GameSettings.CreateEntry(SettingsSection.Name, "CoachingMalus", 0f);
		}
		HeightEntry.SetValue((double)StepScale.ToFloat());
		SettingsSection.SetNumber("TacticForCoaching", (double)StateIndex, ConfigStore.Config);
		FootState.Reset5();
	}

	/// <summary>
	/// Copies the skills listed in CopiedSkills into this player's world-tour bank. Players with no
	/// role, and players outside a tour (TourNum −1), are skipped.
	/// </summary>
	internal void ApplySkillsToBank()
	{
		if (Profile.Soul == PlayerRole.None || Bank.TourNum == -1)
		{
			return;
		}
		CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(Bank.TourNum);
		for (int i = 0; i < TournamentScheduler.CopiedSkills.Length; i++)
		{
			int skill = (int)TournamentScheduler.CopiedSkills[i];
			// Negative attributes are clamped, so −3.2 is stored as 0.
			bank.Skill[skill] = Mathf.Max(0f, Attributes[skill].ToFloat());
		}
	}

	/// <summary>
	/// Picks which OutfitSlots row applies. When Court.CallIndex is 0 the own-side row is always
	/// used. Kinds 7 to 12 also flip with the bounce frame, and other kinds follow only
	/// IsOpponentSide. ConfigStore.ToIndex turns the resulting bool into a row index.
	/// </summary>
	internal int GetCoachingBonus(AbilityKind kind)
	{
		bool ownSide;
		if (Court.CallIndex != 0)
		{
			if ((int)kind >= 7 && (int)kind <= 12)
			{
				// With BounceFrame 1 the result is the inverse of IsOpponentSide. With any other
				// BounceFrame it equals IsOpponentSide.
				ownSide = (Court.BounceFrame == 1) ^ IsOpponentSide();
			}
			else
			{
				ownSide = IsOpponentSide();
			}
		}
		else
		{
			ownSide = true;
		}
		return OutfitSlots[ConfigStore.ToIndex(ownSide)][(int)kind];
	}

	internal void SetCoachingBonus(AbilityKind kind, int value)
	{
		// Writes both rows, so GetCoachingBonus returns this value whichever side it picks.
		OutfitSlots[0][(int)kind] = OutfitSlots[1][(int)kind] = value;
	}

	/// <summary>
	/// Averages the attributes of each joint group into ActionCounts, publishes the named groups
	/// and their weighted total, then writes the skill checksum and the day's form. Groups whose
	/// ShotNames entry is null still update ActionCounts but are neither published nor counted in
	/// the total.
	/// </summary>
	internal void PublishSkillStats(string section)
	{
		float total = 0f;
		string form;
		for (int group = 0; group < JointGroups.Length; group++)
		{
			float sum = 0f;
			for (int j = 0; j < JointGroups[group].Length; j++)
			{
				sum += Attributes[(int)JointGroups[group][j]].ToFloat();
			}
			// Max(1, …) keeps an empty group from dividing by zero; such a group averages to 0.
			// Example: attributes 60, 70 and 81 give 211/3 = 70.33, rounded to 70.
			ActionCounts[group] = Mathf.RoundToInt(sum / Mathf.Max(1, JointGroups[group].Length));
			if (ShotNames[group] != null)
			{
				string key = "Skill_" + ShotNames[group];
				ConfigStore.Config.SetNumber(section, Localizer.Get(key), (double)ActionCounts[group]);
				total += ActionCounts[group] * JointWeights[group];
			}
		}
		ConfigStore.Config.SetNumber(section, "Skill_Total", (double)Mathf.Round(total));
		ConfigStore.Config.SetHash(section, "Skill_Crc", (ulong)ComputeSkillChecksum());
		// Form is shown as a percentage with one decimal, so 0.8765 becomes "87.7".
		form = (Form.ToFloat() * 100f).ToString("0.0");
		ConfigStore.Config.SetText(section, "FormOfDay", form);
		// The tip shows "100" whenever Form is negative, and the formatted form otherwise.
		ConfigStore.Config.SetText(section, "FormOfDayTip", Fixed.LessThan(Form, 0) ? "100" : form);
	}

	/// <summary>
	/// Folds ArmAngle values into a 24-bit checksum, one value more for computer players. Indices
	/// 37 to 41 are skipped. Indices below 42 use twice the attribute, truncated to an int. Index
	/// 42 uses Modifiers[33], 43 the play style, 44 AutoPos, and 45 or higher the scaled level ×
	/// 20.
	/// </summary>
	internal uint ComputeSkillChecksum()
	{
		uint checksum = 0u;
		int count = ArmAngle;
		if (Profile.Soul == PlayerRole.Computer)
		{
			count++;
		}
		for (int i = 0; i < count; i++)
		{
			if (i < 37 || i > 41)
			{
				uint value;
				if (i < 42)
				{
					Fixed doubled = Fixed.MulInt(Attributes[i], 2);
					value = (uint)doubled.ToInt();
				}
				else
				{
					switch (i - 42)
					{
					case 0:
						value = (uint)Mathf.RoundToInt(Modifiers[33].ToFloat());
						break;
					case 1:
						value = (byte)Bank.Style;
						break;
					case 2:
						value = (uint)Profile.AutoPos;
						break;
					default:
						value = (uint)Fixed.MulInt(Fixed.Scale(Profile.Level, LevelFactor), 20).ToInt();
						break;
					}
				}
				// Each value is XORed with a per-index salt, shifted left 3, has its bits above 24
				// folded back in, and is masked to 24 bits. Example: starting from 0 with value 0
				// at i = 0, 3504573 × 8 = 28036584, plus 28036584 >> 24 = 1 gives 28036585, and
				// masking leaves 11259369.
				checksum += value ^ (uint)(3504573 + i * 67);
				checksum <<= 3;
				checksum += checksum >> 24;
				checksum &= 16777215u;
			}
		}
		return checksum;
	}

	internal void SaveTournamentState(string section, SurfaceType kind = SurfaceType.Default, bool force = false)
	{
		// A kind equal to default(SurfaceType) or to SurfaceType.None saves the bank in None mode.
		// Any other kind uses Minimal.
		CPlayerBnk.SaveMode mode = kind == default(SurfaceType) || kind == SurfaceType.None ? CPlayerBnk.SaveMode.None : CPlayerBnk.SaveMode.Minimal;
		Bank.WriteConfig(section, mode, false);
		Profile.SaveSettings(section, kind, force);
		// Skill stats are published only in None mode, after the bank and profile have been
		// written to the same section.
		if (mode == CPlayerBnk.SaveMode.None)
		{
			PublishSkillStats(section);
		}
	}

	internal void SaveDefaultState(string section)
	{
		// Clears the profile's stats, Ace and Dist arrays in place before saving. The in-memory
		// counts are lost as well, not just the saved copy.
		ArrayUtil.ClearJagged<int>(Profile.Stats);
		ArrayUtil.Clear<int>(Profile.Ace);
		ArrayUtil.Clear<int>(Profile.Dist);
		Profile.SaveSettings(section, SurfaceType.Default, true);
	}

	internal Fixed GetStyleBase()
	{
		// Indexed by the style's byte value, so BodyWeights needs one entry per style value in
		// use.
		return BodyWeights[(byte)Bank.Style];
	}

	/// <summary>
	/// Returns BaseX, reduced when the player is tired and LockOffset is nonzero. The penalty is
	/// 16% of LockOffset, plus twice ShortRange% × (0.5 − Charge) while Charge is below one half,
	/// and it is capped at one half. So BaseX is never cut by more than 50%. Example: LockOffset
	/// 0.5 with Charge 0.5 gives a penalty of 0.08, returning 0.92 × BaseX.
	/// </summary>
	internal Fixed GetEffectiveLimit()
	{
		if (Profile.Tiredness && Fixed.IsNonZero(LockOffset))
		{
			Fixed penalty = Fixed.Mul(LockOffset, FixedFactory.Percent(16));
			penalty = Fixed.Add(penalty, FixedMath.Max(FixedFactory.Zero, Fixed.ShiftLeft(Fixed.Mul(FixedFactory.Percent(ShortRange), Fixed.Sub(FixedFactory.Half, Charge)), 1)));
			return Fixed.Mul(BaseX, Fixed.Sub(FixedFactory.One, FixedMath.Min(penalty, FixedFactory.Half)));
		}
		return BaseX;
	}

	internal Fixed ApplyBaseOffset(Fixed value)
	{
		// Adds 75% of the value to BaseSpeed%. UpdateCourtFactors subtracts the same term when it
		// builds ReachSpeed.
		return Fixed.Add(FixedFactory.Percent(BaseSpeed), Fixed.Mul(value, FixedFactory.Percent(75)));
	}

	internal void ComputeLimits(Fixed value, out Fixed low, out Fixed high)
	{
		// Both limits add 9 to a percentage of the value: 100% for low and 120% for high.
		low = Fixed.AddInt(Fixed.Mul(value, FixedFactory.Percent(100)), 9);
		high = Fixed.AddInt(Fixed.Mul(value, FixedFactory.Percent(120)), 9);
		// The high limit is then scaled by CourtZone04 and never falls below new Fixed(9).
		high = FixedMath.Max(new Fixed(9), Fixed.Mul(high, Court.CourtZone04));
	}

	/// <summary>
	/// Puts per-point state back to its starting values. A full reset also clears animation,
	/// position and steering state; a soft reset only sets StepCount to Soft. Players with role
	/// None stop once Cost and canJump are cleared.
	/// </summary>
	internal void Reset(bool full)
	{
		AnimTimer = BackRange = CurrentStep = NoCooldown;
		BlockCount = RetryCount = 0;
		BaseAngleA = BaseAngleB = BaseAngleC = Fixed.FromInt(0);
		ControlFlags = ShotFlags.None;
		reachDistance = Fixed.FromInt(0);
		Mode = AnimState2.None;
		CurrentFacing = AnimId.Idle;
		IsSliding = false;
		ForwardBound = Fixed.FromInt(75);
		BackwardBound = Fixed.FromInt(75);
		Action = CurrentAttack = PhaseKind.None;
		HitPending = HitDone = false;
		ShotLift = Fixed.FromInt(1189);
		playState = ClassKind.Ready;
		TargetIndex = -1;
		NeedsReset = false;
		HitCount = 0;
		EffectTime = ReferenceTime = Fixed.FromInt(0);
		ComboState = BounceType.None;
		ComboDone = IsFatigued = HasRacket = PathLatched = false;
		NextStage = ActionState = ActionKind.None;
		ForceHold = true;
		ComboStep = 0;
		Tick = Fixed.FromInt(-1);
		HitWindowStart = -100;
		HitOffset = 0;
		Cooldown2 = Fixed.FromInt(0);
		Reference = TargetPose = new FixedVector(Fixed.FromInt(0), Fixed.FromInt(0), Fixed.FromInt(0));
		PrevContext.Set(0);
		SwingStart = SwingEnd = Fixed.FromInt(0);
		PendingCount = 0;
		DriftStart = DriftEnd = Fixed.FromInt(0);
		ShotsLeft = 0;
		LastShotTime = 0;
		BaseSpeed2 = Aim = Fixed.FromInt(0);
		LastInputCode = -1;
		AnimState = AnimId.Idle;
		Coach = null;
		Elevation = BackWallX;
		ShotDrift = Fixed.FromInt(0);
		// Status holds only the bit for the current style. For example, style value 2 gives 1 << 2
		// = 4.
		Status = (StatusFlags)(1 << (byte)Bank.Style);
		for (int i = 0; i < Schedules.Length; i++)
		{
			Schedules[i].Reset4();
		}
		for (int i = 0; i < LinkedPairs.Length; i++)
		{
			for (int count = LinkedPairs[i].Length, j = 0; j < count; j++)
			{
				LinkedPairs[i][j].Clear();
			}
		}
		ActionTime = Delay = 0;
		IsAirborne = Fast = false;
		PathSegments.Invalidate();
		// The two foot shadows are created once, on the first reset, and HideSideModels is passed
		// true only on that first reset.
		if (LeftFootShadow == null)
		{
			LeftFootShadow = new CInterpolableObject3D("Aiming", CObject3D.MaterialMode.Instance);
			RightFootShadow = new CInterpolableObject3D("Aiming", CObject3D.MaterialMode.Instance);
			LeftFootShadow.PrefixName(CourtSlot, "-Front");
			RightFootShadow.PrefixName(CourtSlot, "-Back");
			HideSideModels(true);
		}
		else
		{
			HideSideModels(false);
		}
		// Only a full reset returns the actor to the animation numbered HalfRange and clears
		// heading, anchor and the auxiliary animation queue.
		if (full)
		{
			StepCount = Counter.Full;
			CursorPose.x = Fixed.FromInt(0);
			CursorPose.y = Fixed.FromInt(0);
			Actor.StartAnim((AnimId)HalfRange, false, default(Fixed), AnimId.Default);
			Heading = PendingSteer = Fixed.FromInt(0);
			Anchor.d = Fixed.FromInt(0);
			SegIndex = 0;
			Actor.LastKind = AnimId.Idle;
			Actor.QueuedBlend = false;
			AuxSettings.QueuedKind = AnimId.Invalid;
			AuxSettings.LastKind = AuxSettings.CurrentKind = AnimId.Invalid;
			AuxSettings.Clock = Fixed.FromInt(0);
			Momentum2 = Fixed.FromInt(0);
			AuxSettings.QueuedBlend = false;
			ComputedSpeed = ComputedOffset = Fixed.FromInt(0);
			ActionIndex = -1;
			CurrentShot = 0;
			Actor.QueuedKind = AnimId.Idle;
			Anchor.y = Fixed.FromInt(1220 * Physics);
			lastDepth = Fixed.FromInt(0);
			CurrentYaw = CurrentRoll = 0f;
		}
		else
		{
			StepCount = Counter.Soft;
		}
		Cost = Fixed.FromInt(0);
		canJump = Fixed.FromInt(0);
		// Cost and canJump are already zero at this point, so a role-None player keeps zero values
		// without a skill recalculation.
		if (Profile.Soul == PlayerRole.None)
		{
			return;
		}
		if (SkinLayer != null)
		{
			// 0.087890625 × 4096 = 360, so 1024 × (1 + Physics.Value) gives 90° for Physics.Value
			// 0 and 180° for 1.
			SkinLayer.Transform.localRotation = Quaternion.Euler(0f, 1024 * (1 + Physics.Value) * 0.087890625f, 0f);
		}
		// A soft reset passes true as the first argument, and a full reset passes false.
		RecalculateSkills(!full, false);
		SettingsSection.SetNumber("Experience", (double)Attributes[35].ToFloat(), ConfigStore.Config);
		ComputeStageOffset(AnimEvent.Reset);
		DeferOrStart(true);
		// Both flags are true whenever CallIndex is 0. The serve flag also flips with BounceFrame,
		// as in GetCoachingBonus.
		SettingsSection.SetFlag("PinnedDownServe", Court.CallIndex == 0 || (Court.BounceFrame == 1) ^ IsOpponentSide(), ConfigStore.Config);
		SettingsSection.SetFlag("PinnedDownRally", Court.CallIndex == 0 || IsOpponentSide(), ConfigStore.Config);
	}

	/// <summary>
	/// Recomputes the style score against the chosen opponent, the reach-derived speed and factor,
	/// and the fatigue terms. FatigueMalus and slopeAngle are then read by RecomputeSimulation.
	/// </summary>
	internal void UpdateCourtFactors()
	{
		bool flagged = Court.FlagsPerPlayer[(CourtSlot + 1) & 1];
		// The opponent slot is CourtSlot ^ 1 when flagged and (CourtSlot & 1) ^ 1 otherwise. For
		// CourtSlot 2 that gives 3 or 1. The flag also picks mode 1 or mode 0.
		StyleScore = ComputeStyleValues(flagged ? 1 : 0, SkillCurves, Fixed.FromInt(0), Court.Players[flagged ? CourtSlot ^ 1 : (CourtSlot & 1) ^ 1], true);
		Fixed reach = GetLimbBase(SkillKind.Reach, false);
		ReachSpeed = Fixed.Sub(FixedFactory.Percent(BaseSpeed), Fixed.Mul(reach, FixedFactory.Percent(75)));
		ReachFactor = FixedMath.Lerp(FixedFactory.Zero, FixedFactory.Percent(ShortRange), Fixed.MulInt(Fixed.Sub(reach, FixedFactory.Percent(HalfRange)), 2));
		FatigueMalus = Fixed.FromInt(0);
		slopeAngle = 0f;
		if (!Court.IsOnline && Form.bbv >= 0L)
		{
			// Offline, with a non-negative Form: Form 0.8 and Skill[29] 50 give 0.2 × 50 / 100 =
			// 0.1, then ×5 = 0.5.
			slopeAngle = (1f - Form.ToFloat()) * 50f / (Bank.Skill[29] + 50f);
			slopeAngle *= 5f;
		}
		if (Fixed.Above(BaseAttributes[29], Court.CourtZone06))
		{
			FatigueMalus = FixedMath.Min(MinPower, Fixed.Mul(Fixed.Sub(Court.CourtZone06, BaseAttributes[29]), FixedFactory.Hundredth));
			FatigueMalus = Fixed.Add(FatigueMalus, SmoothFactor);
			slopeAngle += FatigueMalus.ToFloat() * 100f;
			// The malus is halved when this side's ReturnBlock is lower than the other side's.
			if (Court.ReturnBlock[CourtSlot & 1] < Court.ReturnBlock[(CourtSlot & 1) ^ 1])
			{
				FatigueMalus = Fixed.ShiftRight(FatigueMalus, 1);
			}
		}
	}

	/// <summary>
	/// Applies the fatigue and style maluses to the attributes, derives the endurance, speed,
	/// acceleration and energy values, then simulates a run from standstill to fill TuningSets,
	/// EasyTuning, tuning and HardTuning. Position, cursor, CarryPower, Cooldown and Court.Ball are
	/// saved and restored around the simulation, so it does not change live play state.
	/// </summary>
	internal void RecomputeSimulation()
	{
		// For human players when TE is enabled, the fatigue malus is cleared instead of being
		// applied. Each attribute otherwise loses attribute × malus × ForehandWeights[i].
		if (CGame.TeEnabled && Profile.Soul == PlayerRole.Human)
		{
			FatigueMalus = Fixed.FromInt(0);
			slopeAngle = 0f;
		}
		else
		{
			for (int i = 0; i < 42; i++)
			{
				Fixed loss = Fixed.Mul(Fixed.Mul(Attributes[i], FatigueMalus), ForehandWeights[i]);
				Attributes[i] = Fixed.Sub(Attributes[i], loss);
			}
		}
		if (!CGame.TeEnabled || Profile.Soul != PlayerRole.Human)
		{
			if (Fixed.IsNonZero(StyleMalus))
			{
				for (int i = 0; i < 42; i++)
				{
					// The style malus hits only skills with a positive delta in row 0 of
					// StyleSkillDeltas.
					if (TournamentScheduler.StyleSkillDeltas[0, i] > 0)
					{
						Fixed loss = Fixed.Mul(Fixed.Mul(Attributes[i], StyleMalus), ForehandWeights[i]);
						Attributes[i] = Fixed.Sub(Attributes[i], loss);
					}
				}
			}
		}
		for (int i = 0; i < 42; i++)
		{
			// BonusAttributes keeps a snapshot taken after both maluses.
			BonusAttributes[i] = Attributes[i];
		}
		ApplyEnergySaving();
		Endurance = FixedFactory.Percent(ShortRange);
		if (Fixed.IsNonZero(Modifiers[32]))
		{
			Endurance = Fixed.Sub(Endurance, FixedFactory.Percent(5));
		}
		for (int i = 0; i < 3; i++)
		{
			Endurance = Fixed.Add(Endurance, Fixed.Div(Fixed.Mul(Fixed.Sub(BaseAttributes[i], BaseAttributes[3 + i]), FixedFactory.Hundredth), FixedFactory.Percent(ArmAngle)));
		}
		// A signed square root keeps the sign and compresses the size: 0.09 becomes 0.3 and −0.04
		// becomes −0.2.
		Endurance = Fixed.Mul(FixedMath.Sign(Endurance), FixedMath.Sqrt(FixedMath.Abs(Endurance)));
		Endurance = Fixed.Mul(Endurance, Modifiers[FrictionDamp]);
		if (Profile.Level >= 5 && Profile.Soul == PlayerRole.Computer)
		{
			Cost = Fixed.FromInt(0);
			canJump = Fixed.FromInt(0);
		}
		else
		{
			int order = Orders[(byte)Bank.Style];
			Cost = Fixed.AddInt(Fixed.AddInt(Fixed.DivInt(Fixed.Add(Attributes[20], FixedFactory.Percent(HalfRange)), AnimOffset), 1), order);
			canJump = Fixed.AddTo(1, Fixed.Mul(FixedFactory.Percent(BaseSpeed), GetLimbBase(SkillKind.Agility, false)));
		}
		Fixed speedLimb = GetLimbOffset(SkillKind.Speed, false);
		// BaseX moves from 20 toward 31 as the speed limb offset grows, divided by Percent(360).
		// Friction moves from 3 toward 2 over the same range.
		BaseX = Fixed.Div(FixedMath.Lerp(Fixed.FromInt(20), Fixed.FromInt(31), speedLimb), FixedFactory.Percent(360));
		Friction = FixedMath.Lerp(Fixed.FromInt(3), Fixed.FromInt(2), speedLimb);
		BasePosition = Fixed.Mul(Fixed.Add(GetLimbOffset(SkillKind.Speed, false), GetLimbOffset(SkillKind.Acceleration, false)), FixedFactory.Percent(HalfRange));
		if (Fixed.IsNonZero(Bonus))
		{
			BasePosition = Fixed.Add(BasePosition, Fixed.Mul(FixedFactory.Permille(65), Fixed.SubFrom(1, Fixed.DivInt(Fixed.Times(2, FixedMath.Min(Fixed.SubInt(Modifiers[33], 155), Fixed.FromInt(40))), 35))));
		}
		else
		{
			BasePosition = Fixed.Add(BasePosition, Fixed.Mul(FixedFactory.Permille(65), Fixed.SubFrom(1, Fixed.DivInt(Fixed.Times(2, FixedMath.Min(Fixed.SubInt(Modifiers[33], 170), Fixed.FromInt(ArmAngle))), FrictionDamp))));
		}
		if (Profile.Soul == PlayerRole.Computer)
		{
			ActionCost = 0;
			if (Profile.Level >= 2)
			{
				// For computer players, level 2 and up scale BaseX by 1 − Exp(ShortRange × (scaled
				// level − 2)). Level 0 raises it by twice (1 − LevelFactor).
				BaseX = Fixed.Mul(BaseX, Fixed.SubFrom(1, FixedFactory.Exp(Fixed.Times(ShortRange, Fixed.SubInt(Fixed.Scale(Profile.Level, LevelFactor), 2)))));
			}
			else if (Profile.Level == 0)
			{
				BaseX = Fixed.Add(BaseX, Fixed.MulInt(Fixed.SubFrom(1, LevelFactor), 2));
			}
			Bias = InterpolateByLevel(RallyLengths);
			aimOffset = InterpolateByLevel(LobTimes);
			Fixed weight = Fixed.Mul(Fixed.Mul(Fixed.SubInt(Attributes[33], 80), FixedFactory.Hundredth), FixedFactory.Percent(130));
			// Computer aim offset is pulled toward zero by a weight that grows with Attributes[33]
			// above 80.
			Fixed target = Fixed.Above(aimOffset, FixedFactory.Percent(BlendMedium)) ? Fixed.Mul(aimOffset, FixedFactory.Permille(667)) : FixedFactory.Percent(ShortRange);
			aimOffset = Fixed.Sub(aimOffset, FixedMath.Lerp(FixedFactory.Zero, target, weight));
			Floor = InterpolateByLevel(ServeTimes);
			Ceiling = InterpolateByLevel(VolleyTimes);
			ComputeMovementSpeed();
		}
		else
		{
			Bias = Fixed.FromInt(1);
		}
		UpdateEnergyValues();
		PrevLockOffset = LockOffset;
		CaptureAimOffset();
		if (GameSettings.m_pCurrent.m_LogGameplay >= ShortRange)
		{
			Debug.LogFormat("\tLastReset.{0} - GetAccl: MaxSpeed = {1:g}; Tiredness = {2:g}; AccCoeff = {3:g}; Court->HiDecl = {4:g}\n", CourtSlot, BaseX.ToFloat(), LockOffset.ToFloat(), BasePosition.ToFloat(), Court.CourtZone04.ToFloat());
		}
		CourtFlags savedBall = Court.Ball;
		// The Live bit is cleared for the whole simulation and the saved value is put back
		// afterwards.
		Court.Ball &= ~CourtFlags.Live;
		Fixed savedX = PosX;
		Fixed savedY = PosY;
		Fixed savedCursorX = CursorPose.x;
		Fixed savedCursorY = CursorPose.y;
		Fixed savedCarry = CarryPower;
		Fixed savedCooldown = Cooldown;
		PosX = Fixed.FromInt(0);
		// The simulated run starts at PosX 0 and PosY Physics × 1189, with CarryPower 1 marking
		// the acceleration phase.
		PosY = Fixed.FromInt(Physics * 1189);
		CursorPose.x = CursorPose.y = Fixed.FromInt(0);
		CarryPower = Fixed.FromInt(1);
		Cooldown = Fixed.FromInt(0);
		Fixed elapsed = Fixed.FromInt(0);
		Fixed limit = GetEffectiveLimit();
		int segment = 0;
		Fixed ratio = Fixed.Div(ApplyBaseOffset(BasePosition), BaseX);
		Fixed lastTime = Fixed.FromInt(0);
		Fixed lastDist = Fixed.FromInt(0);
		Fixed lastSpeed = Fixed.FromInt(0);
		Fixed prevSpeed = Fixed.FromInt(0);
		Fixed prevAccel = Fixed.FromInt(0);
		bool smoothNext = false;
		for (int i = 0; i < TuningSets.Length; i++)
		{
			TuningSets[i].ResetState();
		}
		// Phases follow CarryPower: positive means accelerating, negative means waiting for
		// CursorPose.x to go negative, and zero means coasting until speed reaches zero. The only
		// exit is the break in the zero phase.
		while (true)
		{
			Fixed speed = UpdateMovement(MoveFlags.Simulate, false, 0);
			elapsed = Fixed.Add(elapsed, CGameTe.FrameTimeMs);
			if (Fixed.GreaterThan(CarryPower, 0))
			{
				AiTuning current = TuningSets[segment];
				Fixed accel = Fixed.Div(Fixed.Sub(speed, prevSpeed), CGameTe.FrameTimeMs);
				// A segment's first slip is its first acceleration sample. The next sample adjusts
				// it by half the difference: Slip 4 with accel 2 gives 5.
				if (Fixed.AtMost(current.Slip, 0))
				{
					current.Slip = accel;
					smoothNext = true;
				}
				else if (smoothNext)
				{
					smoothNext = false;
					current.Slip = Fixed.Add(current.Slip, Fixed.DivInt(Fixed.Sub(current.Slip, accel), 2));
				}
				// The first six segments each close when speed reaches limit × ratio, and ratio
				// then moves toward One. TuningSets therefore needs at least seven entries,
				// because index 6 closes at the full limit.
				if (segment < 6)
				{
					if (Fixed.AtLeast(speed, Fixed.Mul(limit, ratio)))
					{
						current.Time = Fixed.Sub(elapsed, lastTime);
						current.Dist = Fixed.Sub(FixedMath.Abs(PosX), lastDist);
						current.Momentum = Fixed.Sub(speed, lastSpeed);
						current.Resistance = lastSpeed;
						lastTime = elapsed;
						lastDist = FixedMath.Abs(PosX);
						lastSpeed = speed;
						current.UpdateAcceleration();
						current.Advance(accel, prevAccel);
						segment++;
						ratio = FixedMath.Lerp(ratio, FixedFactory.One, FixedFactory.Percent(HalfRange));
					}
				}
				else if (Fixed.AtLeast(speed, limit))
				{
					current.Time = Fixed.Sub(elapsed, lastTime);
					current.Dist = Fixed.Sub(FixedMath.Abs(PosX), lastDist);
					current.Momentum = Fixed.Sub(speed, lastSpeed);
					current.Resistance = lastSpeed;
					current.UpdateAcceleration();
					current.Advance(accel, prevAccel);
					EasyTuning.Time = elapsed;
					EasyTuning.Dist = FixedMath.Abs(PosX);
					EasyTuning.UpdateAcceleration();
					// Reaching the limit in the last segment records EasyTuning and switches to
					// the negative phase with time and distance reset.
					elapsed = PosX = Fixed.FromInt(0);
					CarryPower = Fixed.FromInt(-1);
				}
				prevSpeed = speed;
				prevAccel = accel;
			}
			else if (Fixed.LessThan(CarryPower, 0))
			{
				if (Fixed.LessThan(CursorPose.x, 0))
				{
					tuning.Time = elapsed;
					tuning.Dist = FixedMath.Abs(PosX);
					tuning.UpdateAcceleration();
					// Once the cursor is negative, the tuning entry is recorded and the cursor is
					// set to BaseX before the zero phase begins.
					CursorPose.x = BaseX;
					elapsed = PosX = Fixed.FromInt(0);
					CarryPower = Fixed.FromInt(0);
				}
			}
			else if (!Fixed.IsNonZero(speed))
			{
				HardTuning.Time = elapsed;
				HardTuning.Dist = FixedMath.Abs(PosX);
				HardTuning.UpdateAcceleration();
				break;
			}
		}
		PosX = savedX;
		PosY = savedY;
		CursorPose.x = savedCursorX;
		CursorPose.y = savedCursorY;
		CarryPower = savedCarry;
		Cooldown = savedCooldown;
		Court.Ball = savedBall;
	}

	/// <summary>
	/// Multiplies a value by the style's delta for the skill. A positive weight is added to the
	/// delta; for skills 14 to AnchorIndex the delta is first divided by 1 + PlayerSlots[style]/2.
	/// A negative weight divides the result by its magnitude. Example: value 80, delta 2 and weight
	/// −4 give 80 × 2 / 4 = 40. Null weights leave value × delta.
	/// </summary>
	internal Fixed AccumulateStyleTerm(Fixed value, int skill, int style, Fixed[] weights)
	{
		Fixed weight = weights != null ? weights[skill] : FixedFactory.Zero;
		Fixed factor = Fixed.FromInt(TournamentScheduler.StyleSkillDeltas[style, skill]);
		if (Fixed.GreaterThan(weight, 0))
		{
			if (skill >= 14 && skill <= AnchorIndex)
			{
				factor = Fixed.Div(factor, Fixed.AddTo(1, Fixed.Mul(PlayerSlots[style], FixedFactory.Half)));
			}
			factor = Fixed.Add(factor, weight);
		}
		value = Fixed.Mul(value, factor);
		if (Fixed.LessThan(weight, 0))
		{
			value = Fixed.Div(value, Fixed.Negate(weight));
		}
		return value;
	}

	/// <summary>
	/// Builds a style score: the smaller cross-pairing of attributes 0 to 5 plus weighted terms for
	/// skills from ShortRange up, divided by 4 and adjusted by mode, opponent and bonus. Modes 1
	/// and −2 use a substituted style, and modes −1 or lower return a ratio instead of a sum.
	/// </summary>
	internal Fixed ComputeStyleValues(int mode, Fixed[] weights, Fixed bonus, PlayerController opponent, bool allSkills = true)
	{
		PlayStyle style = Bank.Style;
		if (mode == 1 || mode == -2)
		{
			if (style == PlayStyle.Allround || style == PlayStyle.Defensive)
			{
				// Allround and Defensive map to PlayStyle.Count, and every other style maps to
				// Defensive.
				style = PlayStyle.Count;
			}
			else
			{
				style = PlayStyle.Defensive;
			}
		}
		Fixed frontFore = Fixed.Add(Fixed.Add(AccumulateStyleTerm(Attributes[0], 0, (byte)style, weights), AccumulateStyleTerm(Attributes[1], 1, (byte)style, weights)), AccumulateStyleTerm(Attributes[2], 2, (byte)style, weights));
		Fixed frontBack = Fixed.Add(Fixed.Add(AccumulateStyleTerm(Attributes[0], 3, (byte)style, weights), AccumulateStyleTerm(Attributes[1], 4, (byte)style, weights)), AccumulateStyleTerm(Attributes[2], 5, (byte)style, weights));
		Fixed rearBack = Fixed.Add(Fixed.Add(AccumulateStyleTerm(Attributes[3], 3, (byte)style, weights), AccumulateStyleTerm(Attributes[4], 4, (byte)style, weights)), AccumulateStyleTerm(Attributes[5], 5, (byte)style, weights));
		Fixed rearFore = Fixed.Add(Fixed.Add(AccumulateStyleTerm(Attributes[3], 0, (byte)style, weights), AccumulateStyleTerm(Attributes[4], 1, (byte)style, weights)), AccumulateStyleTerm(Attributes[5], 2, (byte)style, weights));
		// In mode 0, an opponent whose Attributes[31] leads by more than AnimOffset evens out the
		// pairs. A lead of more than HalfRange copies the larger value of each pair into both and
		// keeps 90% of it on the first. A smaller lead sets both to the smaller value.
		if (mode == 0 && opponent != null && Fixed.Exceeds(opponent.Attributes[31], Fixed.AddInt(Attributes[31], AnimOffset)))
		{
			if (Fixed.Exceeds(opponent.Attributes[31], Fixed.AddInt(Attributes[31], HalfRange)))
			{
				if (Fixed.Above(frontFore, rearBack))
				{
					rearBack = frontFore;
					frontFore = Fixed.Mul(frontFore, FixedFactory.Percent(90));
				}
				else
				{
					frontFore = rearBack;
					rearBack = Fixed.Mul(rearBack, FixedFactory.Percent(90));
				}
				if (Fixed.Above(frontBack, rearFore))
				{
					rearFore = frontBack;
					frontBack = Fixed.Mul(frontBack, FixedFactory.Percent(90));
				}
				else
				{
					frontBack = rearFore;
					rearFore = Fixed.Mul(rearFore, FixedFactory.Percent(90));
				}
			}
			else
			{
				frontFore = rearBack = FixedMath.Min(frontFore, rearBack);
				frontBack = rearFore = FixedMath.Min(frontBack, rearFore);
			}
		}
		bool pickSecond = Fixed.Above(Fixed.Add(frontFore, rearBack), Fixed.Add(frontBack, rearFore));
		bool swap = Fixed.Above(Attributes[BlendMedium], Attributes[14]);
		// The pairing with the smaller sum is the one kept.
		Fixed total = pickSecond ? Fixed.Add(frontBack, rearFore) : Fixed.Add(frontFore, rearBack);
		int count = allSkills ? 42 : 27;
		for (int i = ShortRange; i < count; i++)
		{
			Fixed value = Attributes[i];
			// When Attributes[BlendMedium] exceeds Attributes[14], the two values trade places, so
			// each weight is applied to the other skill.
			if (swap && (i == BlendMedium || i == 14))
			{
				value = Attributes[i == BlendMedium ? 14 : BlendMedium];
			}
			total = Fixed.Add(total, AccumulateStyleTerm(value, i, (byte)style, weights));
		}
		if (mode > -1 && opponent != null && Fixed.AtMost(opponent.Modifiers[FrictionDamp], -1))
		{
			total = Fixed.Mul(total, FixedFactory.Percent(96));
		}
		total = Fixed.DivInt(total, 4);
		if (mode == -2)
		{
			// Mode −2 scales by 0.65 + 0.35 × Attributes[36]/100. So 100 keeps the total and 0
			// keeps 65%.
			total = Fixed.Mul(total, Fixed.Add(FixedFactory.Percent(65), Fixed.Mul(Fixed.Mul(FixedFactory.Percent(35), Attributes[36]), FixedFactory.Hundredth)));
		}
		else if (mode != 1 && weights != null)
		{
			Fixed spread = Fixed.Mul(Fixed.Mul(Fixed.Mul(Fixed.SubFrom(HalfRange, Attributes[18]), FixedFactory.Hundredth), FixedMath.Abs(weights[42])), weights[42]);
			total = Fixed.Mul(total, Fixed.AddTo(1, Fixed.Mul(spread, FixedFactory.Percent(AnimOffset))));
			bonus = Fixed.Mul(bonus, Fixed.AddTo(1, Fixed.Mul(spread, FixedFactory.Percent(BlendMedium))));
		}
		total = Fixed.Add(total, bonus);
		if (mode <= -1)
		{
			// For example, a bonus of 0 divides the total by 100.
			total = Fixed.Div(total, Fixed.Mul(Fixed.AddTo(10000, bonus), FixedFactory.Hundredth));
		}
		return total;
	}

	/// <summary>
	/// Raises attributes toward 100 by a fraction of the remaining gap. The shift is 1% or 2% per
	/// step, halved for side 1, and scaled from 80% to 120% by Modifiers[AnchorIndex]. Example:
	/// attribute 60 with shift 0.02 becomes 60 + 40 × 0.02 = 60.8.
	/// </summary>
	internal void ApplySkillShift(int side, int steps, bool strong)
	{
		Fixed shift = Fixed.MulInt(strong ? FixedFactory.Percent(2) : FixedFactory.Percent(1), steps);
		if (side == 1)
		{
			shift = Fixed.ShiftRight(shift, 1);
		}
		shift = Fixed.Mul(shift, FixedMath.Lerp(FixedFactory.Percent(80), FixedFactory.Percent(120), Fixed.DivInt(Modifiers[AnchorIndex], 100)));
		// A nonzero CourtZone09 gives the full shift to the neighbour in its sign's direction.
		// Otherwise both neighbours inside 37 to 41 get half the shift.
		if (Fixed.IsNonZero(Court.CourtZone09))
		{
			int index = (Fixed.LessThan(Court.CourtZone09, 0) ? -1 : 1) + Court.PrevRound;
			Attributes[index] = Fixed.Add(Attributes[index], Fixed.Mul(Fixed.SubFrom(100, Attributes[index]), shift));
		}
		else
		{
			if (Court.PrevRound > 37)
			{
				int index = Court.PrevRound - 1;
				Attributes[index] = Fixed.Add(Attributes[index], Fixed.DivInt(Fixed.Mul(Fixed.SubFrom(100, Attributes[index]), shift), 2));
			}
			if (Court.PrevRound < 41)
			{
				int index = Court.PrevRound + 1;
				Attributes[index] = Fixed.Add(Attributes[index], Fixed.DivInt(Fixed.Mul(Fixed.SubFrom(100, Attributes[index]), shift), 2));
			}
		}
		Attributes[Court.PrevRound] = Fixed.Add(Attributes[Court.PrevRound], Fixed.Mul(Fixed.SubFrom(100, Attributes[Court.PrevRound]), shift));
	}

	internal bool Feminize()
	{
		// && binds tighter than ||, so Middle always returns true. Otherwise the player must be in
		// a tour and LastAction must not be Undefined.
		return Bank.TourNum != -1 && Court.LastAction != CCourt.ActionKind.Undefined || Court.LastAction == CCourt.ActionKind.Middle;
	}

	/// <summary>
	/// Fills the three AimHistory rates that ApplyShotEffectValue indexes by EffectKind. Slot 2
	/// comes from Attributes 19 and 20 and frame time, and slots 0 and 1 from a drain on
	/// Attributes[20]. Slot 1 also scales with style order, and both share a malus from Attributes
	/// 32, 19 and 21.
	/// </summary>
	internal void UpdateEnergyValues()
	{
		Fixed recovery = Fixed.Mul(Fixed.Sub(Attributes[19], Attributes[20]), FixedFactory.Hundredth);
		if (Fixed.IsNonZero(Bonus))
		{
			recovery = Fixed.Add(recovery, FixedFactory.Percent(4));
		}
		// 2 raised to twice the recovery: a recovery of 0.5 gives 2, before scaling by frame time
		// / 40.
		AimHistory[2] = FixedMath.Pow(Fixed.FromInt(2), Fixed.ShiftLeft(recovery, 1));
		AimHistory[2] = Fixed.Mul(AimHistory[2], Fixed.DivInt(Fixed.MulInt(CGameTe.FrameTimeMs, 1), 40));
		if (HasStatus(StatusFlags.Injured))
		{
			AimHistory[2] = Fixed.Mul(AimHistory[2], FixedFactory.Percent(95));
		}
		Fixed drain = FixedMath.Lerp(FixedFactory.Percent(875), FixedFactory.Units(20), Fixed.Mul(Attributes[20], FixedFactory.Hundredth));
		AimHistory[0] = Fixed.Mul(Fixed.DivFrom(1, Fixed.Add(Fixed.Mul(drain, FixedFactory.Percent(HalfRange)), FixedFactory.Percent(750))), FixedFactory.Percent(5));
		int order = Orders[(byte)Bank.Style];
		drain = Fixed.Mul(drain, Fixed.AddTo(1, Fixed.DivInt(new Fixed(order), ShortRange)));
		AimHistory[1] = Fixed.DivFrom(1, drain);
		Fixed malus = Fixed.AddTo(1, Fixed.DivInt(Fixed.Mul(FixedFactory.Percent(ShortRange), Fixed.Sub(Attributes[32], Fixed.DivInt(Fixed.Add(Attributes[19], Attributes[21]), 2))), 20));
		AimHistory[0] = Fixed.Mul(AimHistory[0], malus);
		AimHistory[1] = Fixed.Mul(AimHistory[1], malus);
	}

	internal void ApplyBallControlPhase(ServeKind kind)
	{
		UpdateBallControl(kind, Fixed.FromInt(1));
	}

	/// <summary>
	/// Adds charge and stamina costs for an action, scaled by scale, then recomputes LockOffset.
	/// Costs come from CurveTable rows 1 and 0. Each total is integrated by averaging the Lerp
	/// factor before and after the step, so gains shrink as Charge or Stamina rise.
	/// </summary>
	internal void UpdateBallControl(ServeKind kind, Fixed scale)
	{
		Fixed chargeCost = Fixed.Mul(CurveTable[1][(int)kind], scale);
		Fixed staminaCost = Fixed.Mul(CurveTable[0][(int)kind], scale);
		Fixed before, after;
		if (kind != ServeKind.FirstServe && kind != ServeKind.SecondServe)
		{
			if (kind == ServeKind.Rally)
			{
				Stamina = FixedMath.Max(FixedFactory.Percent(BlendMedium), Stamina);
			}
		}
		else
		{
			if (kind == ServeKind.SecondServe)
			{
				int[] points = Court.PointHistory[Court.CurrentPlayer];
				// When the current player's first two history counts sum to 1, second-serve costs
				// are averaged with the kind-0 costs.
				if (points[0] + points[1] == 1)
				{
					chargeCost = Fixed.ShiftRight(Fixed.Add(chargeCost, Fixed.Mul(CurveTable[1][0], scale)), 1);
					staminaCost = Fixed.ShiftRight(Fixed.Add(staminaCost, Fixed.Mul(CurveTable[0][0], scale)), 1);
				}
				// Low charge raises the second-serve cost: Charge 0 multiplies it by 4, and Charge
				// of one third or more leaves it unchanged.
				chargeCost = Fixed.Mul(chargeCost, Fixed.AddTo(1, FixedMath.Max(FixedFactory.Zero, Fixed.MulInt(Fixed.SubFrom(1, Fixed.MulInt(Charge, 3)), 3))));
			}
			staminaCost = Fixed.Mul(staminaCost, Fixed.Add(FixedFactory.One, Fixed.Mul(FixedFactory.Percent(ShortRange), FixedMath.Clamp(Fixed.DivInt(Fixed.Sub(Attributes[20], Attributes[19]), 20), FixedFactory.Zero, FixedFactory.One))));
		}
		// Scales by (DoubleFaults + 2)/8: no faults gives ×0.25 and six faults gives ×1.
		chargeCost = Fixed.Mul(chargeCost, Fixed.DivFrom(Court.DoubleFaults + 2, new Fixed(8)));
		before = FixedMath.Lerp(FixedFactory.One, FixedFactory.Percent(60), Charge);
		after = FixedMath.Lerp(FixedFactory.One, FixedFactory.Percent(60), Fixed.Add(Charge, chargeCost));
		chargeCost = Fixed.Mul(chargeCost, FixedFactory.Percent(85));
		staminaCost = Fixed.Mul(staminaCost, FixedFactory.Percent(90));
		Charge = FixedMath.Min(FixedFactory.One, Fixed.Add(Charge, Fixed.Mul(Fixed.Mul(chargeCost, Fixed.Add(before, after)), FixedFactory.Percent(HalfRange))));
		// Charge is capped before Stamina because GetMinCourtLimit derives the stamina cap from
		// Charge.
		Charge = FixedMath.Min(Charge, ComputeMaxEnergy());
		before = FixedMath.Lerp(FixedFactory.One, FixedFactory.Percent(HalfRange), Stamina);
		after = FixedMath.Lerp(FixedFactory.One, FixedFactory.Percent(HalfRange), Fixed.Add(Stamina, staminaCost));
		Stamina = Fixed.Add(Stamina, Fixed.ShiftRight(Fixed.Mul(staminaCost, Fixed.Add(before, after)), 1));
		// Only Recovery may leave Stamina negative.
		if (kind != ServeKind.Recovery)
		{
			Stamina = FixedMath.Max(FixedFactory.Zero, Stamina);
		}
		Stamina = FixedMath.Min(Stamina, GetMinCourtLimit());
		// LockOffset is 0 at full stamina and rises as Stamina nears MinAngle. Values above 1 are
		// square-rooted, so 4 becomes 2.
		LockOffset = FixedMath.Max(FixedFactory.Zero, Fixed.SubFrom(1, Fixed.Div(Fixed.Sub(Stamina, MinAngle), Fixed.Sub(StaminaMax, MinAngle))));
		if (Fixed.GreaterThan(LockOffset, 1))
		{
			LockOffset = FixedMath.Sqrt(LockOffset);
		}
	}

	internal Fixed GetMinCourtLimit()
	{
		// Example: Charge 0.25 caps Stamina at 0.5.
		return FixedMath.Sqrt(Charge);
	}

	internal void ApplyShotEffect(EffectKind kind)
	{
		ApplyShotEffectValue(kind, Fixed.FromInt(1));
	}

	/// <summary>
	/// Spends stamina for a shot effect, scaled by the AimHistory rate for the kind. Charge drops
	/// by 7% of that amount, and the endurance-scaled wear is taken from Attributes[24] and, at one
	/// third, from Attributes[AnimOffset]. Demo and training leave everything unchanged.
	/// </summary>
	internal void ApplyShotEffectValue(EffectKind kind, Fixed amount)
	{
		Fixed chargeRate = FixedFactory.Permille(70);
		if (Court.ActionMode == global::ActionKind.Demo || Court.Phase == MatchPhase.Training)
		{
			return;
		}
		amount = Fixed.Mul(amount, AimHistory[(int)kind]);
		Stamina = Fixed.Sub(Stamina, amount);
		Charge = FixedMath.Max(FixedFactory.Zero, Fixed.Sub(Charge, Fixed.Mul(amount, chargeRate)));
		// Wear is taken from the amount before the smash branch rewrites it.
		Fixed wear = Fixed.Mul(amount, Court.CourtZone07);
		if (kind == EffectKind.Smash && Fixed.Above(Stamina, Fixed.Mul(StaminaMax, FixedFactory.Percent(110))) && Fixed.Above(amount, FixedFactory.Percent(12)) && Court.Phase == MatchPhase.Playing)
		{
			// A large smash on over-full stamina (above 110% of max) triggers a recovery with
			// scale 1 − 8 × amount, reduced further as stamina rises. An amount of 0.125 gives a
			// scale of 0. LockOffset is then set inside UpdateBallControl.
			amount = Fixed.SubFrom(1, Fixed.MulInt(amount, 8));
			amount = Fixed.Mul(amount, Fixed.SubFrom(1, Fixed.Mul(FixedFactory.Percent(HalfRange), FixedMath.Clamp(Fixed.Div(Stamina, StaminaMax), FixedFactory.Zero, FixedFactory.One))));
			UpdateBallControl(ServeKind.Recovery, amount);
		}
		else if (Fixed.Above(StaminaMax, Stamina))
		{
			LockOffset = FixedMath.Max(FixedFactory.Zero, Fixed.SubFrom(1, Fixed.Div(Stamina, StaminaMax)));
			if (Fixed.GreaterThan(LockOffset, 1))
			{
				LockOffset = FixedMath.Sqrt(LockOffset);
			}
		}
		else
		{
			LockOffset = Fixed.FromInt(0);
		}
		wear = Fixed.Mul(wear, Fixed.Times(GetCoachingBonus(AbilityKind.Endurance), FixedFactory.Hundredth));
		Attributes[24] = Fixed.Sub(Attributes[24], wear);
		Attributes[AnimOffset] = Fixed.Sub(Attributes[AnimOffset], Fixed.Mul(wear, FixedFactory.Percent(33)));
	}

	internal void SyncCourtMarkers()
	{
		// Copies HandPosition and Rotation to both bones only when the skin layer, its racket bone
		// and the animation bone all exist.
		if (SkinLayer != null && SkinLayer.racketBone != null && AnimContext.bone != null)
		{
			SkinLayer.racketBone.bone.localPosition = AnimContext.bone.localPosition = HandPosition;
			SkinLayer.racketBone.bone.localRotation = AnimContext.bone.localRotation = Rotation;
		}
	}
}
