/*
 * Turns scheduled training hours into skill gains and settles a player's money, flights and
 * hotels. ProcessSchedule steps through a schedule's entries and passes hours to the training
 * actions. RunTrainingSession splits hours into 6-hour blocks of four activity slots, and each
 * slot calls TrainSkill, TrainRandomSkills or AddTrainingExperience. TrainSkill raises bank.Skill
 * and the coach-side Ratings, with Ratings limited by GetTrainingCap. Every money movement goes
 * through ChargeCash into row 0 of PlayerState.Counters, and SettleFinances then rolls that row
 * into the longer-period rows.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Adds gain to bank.Skill slots 37 to 41 around the player's Fatigue index. Each slot gains
	/// max(2.5, 100 - current) * amount, so low values rise fastest and a floor of 2.5 * amount
	/// still applies at or above 100. Example: Skill 60 with amount 0.1 gains 4.
	/// </summary>
	internal void ApplyTrainingGain(CPlayerBnk bank, float amount)
	{
		Competitor player = this.GetPlayer(bank.TourNum);
		CAssert.Check(player.Fatigue >= 37 && player.Fatigue <= 41, "");
		// The clamp keeps the Skill indices below inside 37 to 41 even when the assertion does not
		// stop execution.
		player.Fatigue = (sbyte)Mathf.Clamp(player.Fatigue, 37, 41);
		// Talent[ChanceIndexMid] is read as a 0 to 100 value, giving a multiplier of 0.8 at 0, 1.0
		// at 50 and 1.2 at 100.
		amount *= Mathf.Lerp(0.8f, 1.2f, bank.Talent[ChanceIndexMid] * 0.01f);
		if (player.Energy != 0f)
		{
			// A negative Energy picks the slot below Fatigue and a positive one the slot above,
			// and that neighbour gets the full amount.
			int index = ((player.Energy < 0f) ? -1 : 1) + player.Fatigue;
			CAssert.Check(index >= 37 && index <= 41, "");
			// At an edge the neighbour falls outside the range and is skipped, e.g. Fatigue 41
			// with positive Energy gives 42, so only the centre slot gains.
			if (index >= 37 && index <= 41)
			{
				bank.Skill[index] += Mathf.Max(2.5f, 100f - bank.Skill[index]) * amount;
			}
		}
		else
		{
			// With zero Energy, half the gain goes to each neighbour that stays inside 37 to 41.
			if (player.Fatigue > 37)
			{
				int lower = player.Fatigue - 1;
				bank.Skill[lower] += Mathf.Max(2.5f, 100f - bank.Skill[lower]) * amount * 0.5f;
			}
			if (player.Fatigue < 41)
			{
				int upper = player.Fatigue + 1;
				bank.Skill[upper] += Mathf.Max(2.5f, 100f - bank.Skill[upper]) * amount * 0.5f;
			}
		}
		// The centre slot gets the full gain in both branches.
		bank.Skill[player.Fatigue] += Mathf.Max(2.5f, 100f - bank.Skill[player.Fatigue]) * amount;
	}

	/// <summary>
	/// Amount is scaled to 5 percent before it reaches ApplyTrainingGain. RunTrainingSession passes
	/// experience * 5, so an experience of 1 arrives as 0.25 before the talent multiplier.
	/// </summary>
	internal void AddTrainingExperience(CPlayerBnk bank, float amount, float confidence = 1f)
	{
		this.GetPlayer(bank.TourNum).Confidence += confidence;
		this.ApplyTrainingGain(bank, 0.05f * amount);
	}

	/// <summary>
	/// Hours are spent in whole 6-hour blocks of four ShotPlans slots. Any remainder under 6 is
	/// spent hour by hour as plain recovery after the loop.
	/// </summary>
	internal void RunTrainingSession(int tourNum, int hours)
	{
		CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(tourNum);
		Competitor player = this.GetPlayer(tourNum);
		CoachState.PlayerState state = this.GetZoneCell(player);
		// If ByeCount rises above this snapshot during the session, later slots are forced to
		// recovery unless the TrainWhenInjured setting was read as true.
		int byeCountAtStart = this.ByeCount;
		CoachState team = this.Teams[player.Reserved];
		bool trainWhenInjured = false;
		// Negative ceiling of hours / 6, rising by one per block. Example: 14 hours gives -(14 +
		// 5) / 6 = -3, so the two blocks use offsets -3 and -2.
		int weekOffset = -(hours + 6 - 1) / 6;
		while (hours >= 6)
		{
			// Integer division spreads Coins rest days over every 7 values of Bonus. Example: with
			// Coins 2 and Bonus 3, 6/7 = 0 and 8/7 = 1 differ, so this block is a rest day.
			bool restDay = state.Coins * state.Bonus / 7 != state.Coins * (state.Bonus + 1) / 7;
			float totalEffort = 0f;
			float totalFatigue = 0f;
			for (int slot = 0; slot < 4; slot++)
			{
				float fatigue = 1f;
				float effort = 1f;
				float experience = 0f;
				bool recovery = false;
				CoachGrade grade = CoachGrade.None;
				CoachSkill mainSkill = CoachSkill.None;
				CoachSkill extraSkill = CoachSkill.None;
				CoachState.PlayerState.ShotPlan plan = state.ShotPlans[slot];
				// School slots do no training: effort 0 and half fatigue.
				if (this.IsSchoolWeekOffset(slot, weekOffset))
				{
					effort = 0f;
					fatigue = 0.5f;
				}
				else
				{
					// Recovery is forced on a rest day, when Skill[24] is zero, or when ByeCount
					// has risen and training while injured is not allowed.
					if (restDay || bank.Skill[24] == 0f || (this.ByeCount > byeCountAtStart && !trainWhenInjured))
					{
						recovery = true;
						grade = CoachGrade.Recovery;
						mainSkill = CoachSkill.Physio;
					}
					else
					{
						switch (plan.Direction)
						{
						case ActivityKind.Rest:
							grade = CoachGrade.Recovery;
							recovery = true;
							mainSkill = CoachSkill.Physio;
							extraSkill = CoachSkill.Masseur;
							break;
						case ActivityKind.Fitness:
							grade = CoachGrade.Fitness;
							mainSkill = CoachSkill.FitnessCoach;
							break;
						case ActivityKind.Sparring:
							// Sparring effort falls from 2 at age 14 to 1 at age 18. Example: age
							// 16 gives 1.5.
							effort = Mathf.Lerp(2f, 1f, (bank.GetAge(false) - 14) / 4f);
							fatigue = 0.5f;
							break;
						}
					}
					// Only activities that set a grade get an equipment bonus. All others start
					// from 1.
					float bonus = (grade != CoachGrade.None) ? this.GetEquipmentBonus(bank, grade, ArrayFactory.Open) : 1f;
					if (mainSkill != CoachSkill.None || extraSkill != CoachSkill.None)
					{
						float staffBonus = 0f;
						if (team.HasSkill(mainSkill))
						{
							staffBonus = team.GetSkillLevel(mainSkill, 0);
						}
						if (team.HasSkill(extraSkill))
						{
							staffBonus += team.GetSkillLevel(extraSkill, 0);
						}
						// Levels of the main and extra staff present are summed. Example: levels
						// 0.2 and 0.1 multiply the bonus by 1.3.
						bonus *= 1f + staffBonus;
					}
					// A recovery slot has no fatigue and adds 1.5 to Stamina and Power. Its effort
					// is 0.1, raised by the masseur level, which is read with index 1 here and
					// index 0 above.
					if (recovery)
					{
						fatigue = 0f;
						state.Stamina += 1.5f;
						state.Power += 1.5f;
						this.AddSkillProgress(bank, 4.5f * bonus);
						effort = 0.1f;
						if (team.HasSkill(CoachSkill.Masseur))
						{
							effort *= 1f + team.GetSkillLevel(CoachSkill.Masseur, 1);
						}
					}
					else
					{
						// This switch reuses plan.Direction. Rest cannot reach it because Rest
						// always sets recovery, while Sparring arrives with the effort set
						// earlier.
						switch (plan.Direction)
						{
						case ActivityKind.Cardio:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandPower, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandControl, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandPower, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandControl, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Endurance, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Stamina, true, 1.25f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Speed, true, 0.75f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Concentration, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Anticipation, false, 0.05f);
							break;
						case ActivityKind.Fitness:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandPower, false, BaseScale2);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandPower, false, BaseScale2);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Strength, true, 1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Agility, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Stamina, true, 0.2f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Speed, true, BaseScale2);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Concentration, false, 0.1f);
							break;
						case ActivityKind.Serve:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ServePower, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ServeControl, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ServeSpin, true, 0.5f);
							break;
						case ActivityKind.Forehand:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandPower, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandControl, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandSpin, true, 0.5f);
							experience = 1f;
							break;
						case ActivityKind.Backhand:
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandPower, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandControl, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandSpin, true, 0.5f);
							experience = 1f;
							break;
						case ActivityKind.Groundstrokes:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandPower, true, 0.3f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandControl, true, 0.3f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ForehandSpin, true, 0.3f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandPower, true, 0.3f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandControl, true, 0.3f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.BackhandSpin, true, 0.3f);
							experience = 1f;
							break;
						case ActivityKind.Return:
							this.TrainSkill(bank.TourNum, plan, SkillKind.ReturnPower, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.ReturnControl, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Passing, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Slice, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Agility, false, BusinessWeight);
							experience = 0.35f;
							break;
						case ActivityKind.NetGame:
							this.TrainSkill(bank.TourNum, plan, SkillKind.Volley, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.HalfVolley, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Smash, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Lob, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.DropShot, true, 0.5f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Anticipation, true, 0.2f);
							experience = 1.25f;
							break;
						case ActivityKind.Freestyle:
							experience = 1f;
							this.TrainRandomSkills(bank.TourNum, plan, 1f);
							break;
						case ActivityKind.Mental:
							// Mental and Tactics each use up 1 of Skill[35] per slot. When less
							// than 1 is left, their gains are halved instead.
							float mentalFactor = 1f;
							if (bank.Skill[35] >= 1f)
							{
								bank.Skill[35] -= 1f;
							}
							else
							{
								mentalFactor *= 0.5f;
							}
							this.TrainSkill(bank.TourNum, plan, SkillKind.FightingSpirit, true, mentalFactor * 1.25f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.SelfBelief, true, mentalFactor * 0.75f);
							break;
						case ActivityKind.Tactics:
							float tacticsFactor = 1f;
							if (bank.Skill[35] >= 1f)
							{
								bank.Skill[35] -= 1f;
							}
							else
							{
								tacticsFactor *= 0.5f;
							}
							this.TrainSkill(bank.TourNum, plan, SkillKind.Concentration, true, tacticsFactor * 0.75f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Anticipation, true, tacticsFactor * BaseScale2);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Tactics, true, tacticsFactor * 0.75f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Composure, true, tacticsFactor * 0.75f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Aggression, true, tacticsFactor * 0.5f);
							break;
						case ActivityKind.Sparring:
							this.TrainSkill(bank.TourNum, plan, SkillKind.Stamina, false, BaseScale2);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Speed, false, BusinessWeight);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Endurance, false, BusinessWeight);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Agility, false, 0.1f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.MatchExperience, false, 0.05f);
							this.TrainSkill(bank.TourNum, plan, SkillKind.Anticipation, true, 0.1f);
							break;
						}
					}
				}
				// School and recovery slots count toward the block totals too.
				totalEffort += effort;
				totalFatigue += fatigue;
				if (experience != 0f)
				{
					this.AddTrainingExperience(bank, experience * 5f, 1f);
				}
			}
			// Dividing the four slot sums by the 6 hours of a block gives a per-hour load.
			// Example: four slots at fatigue 1 give about 0.667.
			totalFatigue /= 6f;
			totalEffort /= 6f;
			float yearFraction = CGame.WorldTour.Calendar.Humidity / 365f;
			float growth = Mathf.Min(1f, (bank.GetAge(false) - 14 + yearFraction) / (18f - 14f));
			// Calendar.Humidity / 365 adds a fraction of a year to the age. Fatigue is doubled at
			// 14 and falls to 1x at 18, e.g. 2x at 14.0 and 1.5x at 16.0.
			totalFatigue *= Mathf.Lerp(2f, 1f, growth);
			for (int hour = 0; hour < 6; hour++)
			{
				// The load is applied once per hour. A true result opens a message and rereads
				// TrainWhenInjured, which the forced-recovery test in later blocks uses.
				if (this.ApplyTrainingLoad(bank, totalFatigue, totalEffort) && hours >= 6 && state.FatiguePenalty < 1f)
				{
					this.OpenMenu(MessageKind.Skill20, -1, -1, bank.TourNum, 2f, 0f, false);
					trainWhenInjured = ConfigStore.Config.GetBool("WT_Intern", "TrainWhenInjured", false);
				}
			}
			// Bonus advances once per block and drives the rest-day step above.
			state.Bonus++;
			hours -= 6;
			weekOffset++;
		}
		// Each leftover hour adds 1 to Stamina and Power plus equipment-scaled progress, and
		// applies a zero load so time still passes.
		for (int hour = 0; hour < hours; hour++)
		{
			state.Stamina++;
			state.Power++;
			this.AddSkillProgress(bank, 3f * this.GetEquipmentBonus(bank, CoachGrade.Recovery, ArrayFactory.Open));
			this.ApplyTrainingLoad(bank, 0f, 0f);
		}
	}

	/// <summary>
	/// The cap rises linearly from BaseSkillCap at age 14 to 100 at the peak age minus half a year,
	/// and never exceeds the ignore-scope maximum potential.
	/// </summary>
	internal float GetTrainingCap(CPlayerBnk bank, SkillKind skill)
	{
		float maxPotential = bank.GetMaxPotential(skill, CPlayerBnk.PotentialScope.Ignore);
		// Higher Talent[15] brings the peak earlier: 0 gives 18, 50 gives 17. Example: with peak
		// 17 and age 15.5, growth is 1.5 / 2.5 = 0.6.
		int peakAge = 18 - Mathf.RoundToInt(2f * bank.Talent[15] * 0.01f);
		float yearFraction = this.Calendar.Humidity / 365f;
		float growth = Mathf.Min(1f, (bank.GetAge(false) - 14 + yearFraction) / (peakAge - 14 - 0.5f));
		return Mathf.Min(maxPotential, Mathf.Lerp(BaseSkillCap, 100f, growth));
	}

	/// <summary>
	/// Amount passes through a chain of multipliers, then moves bank.Skill toward a talent-raised
	/// potential and state.Ratings toward GetTrainingCap.
	/// </summary>
	internal void TrainSkill(int tourNum, CoachState.PlayerState.ShotPlan plan, SkillKind skill, bool useEquipment, float amount)
	{
		Competitor player = this.GetPlayer(tourNum);
		CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(tourNum);
		float agilityShare = 0f;
		CoachState.PlayerState state = this.GetZoneCell(player);
		// These three skills also train Agility with half the final amount, through the recursive
		// call at the end. Agility has no share of its own, so the recursion stops after one step.
		if (skill == SkillKind.Volley || skill == SkillKind.Smash || skill == SkillKind.Passing)
		{
			agilityShare = 0.5f;
		}
		// Skill indices outside 27 to 36 are reduced while the player is injured.
		if ((int)skill < 27 || (int)skill > 36)
		{
			if (state.IsInjured())
			{
				amount *= state.GetFatigueFactor();
			}
		}
		// Indices 0 to 18 lose AgeDecayRate * FatigueLevel of their amount.
		if ((int)skill >= 0 && (int)skill <= 18)
		{
			amount *= 1f - AgeDecayRate * bank.FatigueLevel;
		}
		if (useEquipment)
		{
			amount *= this.GetEquipmentBonus(bank, this.GetEventGroup(skill), ArrayFactory.Open);
		}
		// A focus doubles the matching power, control or spin skills and halves the other two
		// groups. Example: Power focus makes ForehandPower 2x and ForehandControl 0.5x. Other
		// skills are unaffected.
		if (plan.Intensity != ActivityFocus.None)
		{
			switch (skill)
			{
			case SkillKind.ForehandPower:
			case SkillKind.BackhandPower:
			case SkillKind.ServePower:
				amount *= (plan.Intensity == ActivityFocus.Power) ? 2f : 0.5f;
				break;
			case SkillKind.ForehandControl:
			case SkillKind.BackhandControl:
			case SkillKind.ServeControl:
				amount *= (plan.Intensity == ActivityFocus.Control) ? 2f : 0.5f;
				break;
			case SkillKind.ForehandSpin:
			case SkillKind.BackhandSpin:
			case SkillKind.ServeSpin:
				amount *= (plan.Intensity == ActivityFocus.Spin) ? 2f : 0.5f;
				break;
			}
		}
		// Skill[34] from 0 to 100 scales the amount from 0.95 to 1.1.
		amount *= Mathf.Lerp(0.95f, 1.1f, bank.Skill[34] * 0.01f);
		float potential = bank.GetMaxPotential(skill, CPlayerBnk.PotentialScope.Normal);
		float skillPower = ConfigStore.Config.GetFloat("WT_JuniorTraining", "PowSkill", BaseScale2);
		float talentBonus = ConfigStore.Config.GetFloat("WT_JuniorTraining", "AddTalent", 25f);
		float skillGain = ConfigStore.Config.GetFloat("WT_JuniorTraining", DifficultyKeys[this.Calendar.Difficulty], 0.35f) * amount;
		// targetPower is copied before the talent scaling, so Ratings use the unscaled exponent.
		float targetPower = skillPower;
		skillPower *= 1f + bank.Talent[2] / 2000f;
		// Potential is raised by AddTalent (default 25) up to 105, while the stored skill is still
		// capped at 100 below.
		potential = Mathf.Min(105f, potential + talentBonus);
		float targetGain = skillGain;
		// Skills placement gives 1.5x to the bank skill and 0.5x to the rating, Growth does the
		// reverse, and any other placement leaves both equal.
		switch (plan.Placement)
		{
		case ActivityArea.Skills:
			skillGain *= 1.5f;
			targetGain *= 0.5f;
			break;
		case ActivityArea.Growth:
			skillGain *= 0.5f;
			targetGain *= 1.5f;
			break;
		}
		// The step comes from FixedMath.Ease applied to the gap between potential and the current
		// value, times the gain.
		float delta = FixedMath.Ease(potential - bank.Skill[(int)skill], skillPower, 0.1f) * skillGain;
		bank.Skill[(int)skill] = Mathf.Min(bank.Skill[(int)skill] + delta, 100f);
		potential = this.GetTrainingCap(bank, skill);
		// A rating may reach halfway between the cap and 100. Example: cap 70 allows 85.
		float targetLimit = Mathf.Lerp(potential, 100f, 0.5f);
		delta = FixedMath.Ease(potential - state.Ratings[(int)skill], targetPower, 0.5f) * targetGain * JuniorPotentialScale;
		state.Ratings[(int)skill] = Mathf.Min(state.Ratings[(int)skill] + delta, targetLimit);
		// Skills 0 to 5 also step Skill[18] toward state.Drive. It moves up toward its normal
		// potential when Drive is higher, and down toward 0 when Drive is lower. Each step is
		// scaled by BusinessWeight and can pass Drive.
		if ((int)skill >= 0 && (int)skill <= 5)
		{
			if (state.Drive > bank.Skill[18])
			{
				potential = bank.GetMaxPotential(SkillKind.Consistency, CPlayerBnk.PotentialScope.Normal);
				delta = FixedMath.Ease(potential - bank.Skill[18], skillPower, 0.1f) * skillGain * BusinessWeight;
				bank.Skill[18] = Mathf.Min(bank.Skill[18] + delta, 100f);
			}
			else if (state.Drive < bank.Skill[18])
			{
				delta = FixedMath.Ease(bank.Skill[18] - 0f, skillPower, 0.1f) * skillGain * BusinessWeight;
				bank.Skill[18] = Mathf.Max(bank.Skill[18] - delta, 0f);
			}
		}
		if (agilityShare != 0f)
		{
			this.TrainSkill(bank.TourNum, plan, SkillKind.Agility, false, amount * agilityShare);
		}
	}

	/// <summary>
	/// Makes 10 weighted draws over the enabled skills. Each skill's weight is the absolute
	/// StyleSkillDeltas entry for the player's style, and each draw trains the picked skill without
	/// equipment.
	/// </summary>
	internal void TrainRandomSkills(int tourNum, CoachState.PlayerState.ShotPlan plan, float scale = 1f)
	{
		CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(tourNum);
		int totalWeight = 0;
		int skill;
		for (skill = 0; skill < 42; skill++)
		{
			if (EnabledSkills[skill])
			{
				totalWeight += Mathf.Abs(StyleSkillDeltas[(byte)bank.Style, skill]);
			}
		}
		for (int draw = 0; draw < 10; draw++)
		{
			// The pick counts down through nonzero weights until it reaches 0 or below. Example:
			// weights 3, 0, 5 with pick 4 give 4 - 3 = 1, then 1 - 5 <= 0, so the third skill is
			// chosen. Pick 0 takes the first nonzero one.
			int pick = RandomIntBelow(totalWeight);
			for (skill = 0; skill < 42; skill++)
			{
				if (EnabledSkills[skill] && StyleSkillDeltas[(byte)bank.Style, skill] != 0)
				{
					pick -= Mathf.Abs(StyleSkillDeltas[(byte)bank.Style, skill]);
					if (pick <= 0)
					{
						break;
					}
				}
			}
			// A loop that runs past every skill leaves skill at 42, which fails this check.
			CAssert.Check(skill < 42, "");
			this.TrainSkill(tourNum, plan, (SkillKind)skill, false, scale * 2.5f / BaseScale);
		}
	}

	/// <summary>
	/// Only humans run schedules. Priority is the schedule index (-1 for none), Mood is the current
	/// entry and Workload is the hours already done in it. A scheduleIndex of 0 or more restarts
	/// from the first entry.
	/// </summary>
	internal void ProcessSchedule(int tourNum, int scheduleIndex, bool automatic)
	{
		Competitor player = this.GetPlayer(tourNum);
		if (!player.Human)
		{
			return;
		}
		CoachState.PlayerState state = this.GetZoneCell(player);
		if (scheduleIndex >= 0)
		{
			state.Priority = (sbyte)scheduleIndex;
			state.Workload = 0;
			state.Mood = 0;
		}
		if (state.Priority < 0)
		{
			return;
		}
		Schedule2 schedule = this.Teams[player.Reserved].Staff[state.Priority];
		// A schedule already past its last entry is cleared.
		if (state.Mood >= schedule.EntryCount)
		{
			state.Priority = -1;
			return;
		}
		while (player.NbTrainingHour > 0)
		{
			Schedule2.ScheduleEntry entry = schedule.Entries[state.Mood];
			// Each pass gives the current entry at most what it still needs and what the player
			// still has.
			int hours = Mathf.Min(player.NbTrainingHour, entry.Amount - state.Workload);
			// In manual play the partner menu is opened and the method returns, keeping its
			// progress for a later call. In automatic play the partner comes from config. With no
			// partner, the entry's remaining hours count as done.
			if (entry.Mode == ActionMode.Partner)
			{
				int partner = -1;
				if (!automatic)
				{
					CMenu menu = OpenTopMenu("TrainPartner", false);
					if (!object.ReferenceEquals(menu, null))
					{
						menu.Fade.Start(0, 1d);
						return;
					}
				}
				else
				{
					partner = ConfigStore.Config.GetInt("WT_Intern", "Partner", 0, true);
				}
				if (partner != -1)
				{
					int partnerHours = ConfigStore.Config.GetInt("WT_Intern", "PartnerHour", 0, true);
					// A negative PartnerHour means no cap on the partner session.
					if (partnerHours >= 0)
					{
						hours = Mathf.Min(partnerHours, hours);
					}
					this.SimulateMatch(tourNum, partner, hours);
				}
				else
				{
					hours = entry.Amount - state.Workload;
				}
			}
			else if (this.CheckReputationFloor(tourNum, entry.Mode, entry.Num))
			{
				if (entry.Mode == ActionMode.Skill)
				{
					this.ApplyTrainingEvent(tourNum, (SkillKind)entry.Num, hours, 1f, ChangeReason2.High);
				}
				else if (entry.Mode == ActionMode.Drill)
				{
					this.ApplyTrainingAction(tourNum, (CourtNumber)entry.Num, hours);
				}
				else if (entry.Mode == ActionMode.Event)
				{
					this.ApplyEventCost(tourNum, (SkillKind)entry.Num, hours);
				}
				else if (entry.Mode == ActionMode.Session)
				{
					this.ApplyTrainingSession(tourNum, (CourtNumber)entry.Num, hours);
				}
			}
			state.Workload += (sbyte)hours;
			// A finished entry moves on to the next one. Finishing the last entry clears Priority
			// and stops.
			if (state.Workload >= entry.Amount)
			{
				state.Workload = 0;
				state.Mood++;
				if (state.Mood >= schedule.EntryCount)
				{
					state.Priority = -1;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Writes the hours done and left and the playing schedule index into the given section, or
	/// into one named from Morale when none is passed.
	/// </summary>
	internal void WriteScheduleStatus(Competitor player, IniFile.CSection section = null)
	{
		CoachState.PlayerState state = this.GetZoneCell(player);
		if (object.ReferenceEquals(section, null))
		{
			string sectionName = "WorldTour_p" + ((char)(player.Morale + 1)).ToString();
			section = ConfigStore.Config.GetSection(sectionName, true, true);
		}
		if (state.Priority != -1)
		{
			Schedule2 schedule = this.Teams[player.Reserved].Staff[state.Priority];
			if (state.Mood < schedule.EntryCount)
			{
				// Done is the sum of finished entries plus Workload, and left is the sum of the
				// remaining entries minus Workload. Example: entries 6, 12, 6 with Mood 1 and
				// Workload 4 give done 10 and left 14.
				int hoursDone = 0;
				for (int entry = 0; entry < state.Mood; entry++)
				{
					hoursDone += schedule.Entries[entry].Amount;
				}
				hoursDone += state.Workload;
				section.SetValue("ScheduleNbHourDone", (double)hoursDone, ConfigStore.Config);
				int hoursLeft = -state.Workload;
				for (int entry = state.Mood; entry < schedule.EntryCount; entry++)
				{
					hoursLeft += schedule.Entries[entry].Amount;
				}
				section.SetValue("ScheduleNbHourLeft", (double)hoursLeft, ConfigStore.Config);
			}
			else
			{
				// A stale index past the last entry is cleared, so -1 is written.
				state.Priority = -1;
			}
		}
		section.SetValue("SchedulePlaying", (double)state.Priority, ConfigStore.Config);
	}

	/// <summary>
	/// Each day adds 6 hours. Humans with nonzero Talent[14] and age at most AchievementBaseId also
	/// get two load steps per day, each with fatigue 0.5 and no effort.
	/// </summary>
	internal void AddTrainingHours(Competitor player, int days, bool reset = false)
	{
		if (reset)
		{
			player.NbTrainingHour = 0;
		}
		player.NbTrainingHour += (sbyte)(days * 6);
		if (player.Human)
		{
			CPlayerBnk bank = this.GetPlayerBank(player.TourNum);
			if (bank.Talent[14] != 0f && bank.GetAge(false) <= AchievementBaseId)
			{
				for (int step = 0; step < days * 2; step++)
				{
					this.ApplyTrainingLoad(bank, 0.5f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Rounds a positive value up to keep `digits` leading decimal digits, then to a multiple of
	/// step in those units. The unit is BaseScale raised to (digit count - digits), never below the
	/// zeroth power. Log10 needs value above 0 to give a digit count.
	/// </summary>
	internal static int RoundUpMagnitude(int value, int digits, int step)
	{
		int magnitude = (int)Mathf.Log10((float)value) + 1;
		magnitude = Mathf.Max(0, magnitude - digits);
		int unit = (int)Mathf.Pow(BaseScale, (float)magnitude);
		value = (value + unit - 1) / unit;
		value = (value + step - 1) / step;
		value *= unit * step;
		return value;
	}

	/// <summary>
	/// Gross income is logged in column 0 for category prizes or column 3 otherwise. Tax is
	/// truncated and logged negative in column 1. The coach's rounded share of the after-tax amount
	/// goes to team.StartCash. Example: 1000 at 20% tax leaves 800, a 10% coach share takes 80, and
	/// 720 is credited.
	/// </summary>
	internal void DistributeIncome(Competitor player, int amount, int category = -1, bool secondRate = true)
	{
		if (!player.Human)
		{
			return;
		}
		CoachState.PlayerState state = this.GetZoneCell(player);
		CoachState team = this.Teams[player.Reserved];
		int taxes;
		int coachShare;
		if (category != -1)
		{
			CategoryInfo info = this.Categories[category];
			taxes = (int)(amount * info.Taxes[secondRate ? 1 : 0] / 100f);
			state.Counters[0, 0] += amount;
		}
		else
		{
			taxes = (int)(amount * state.SponsorTaxes / 100f);
			state.Counters[0, 3] += amount;
		}
		state.Counters[0, 1] -= taxes;
		amount -= taxes;
		coachShare = Mathf.RoundToInt(amount * state.PercentForCoach / 100f);
		state.Counters[0, 5] -= coachShare;
		team.StartCash += coachShare;
		amount -= coachShare;
		// A negative charge credits cash, and the Income type keeps it out of the column-12
		// expense total.
		this.ChargeCash(state, ActionType.Income, -amount);
	}

	/// <summary>
	/// A positive amount is an expense: Cash drops and the type's column records it as a negative.
	/// Every type except Income is also added to column 12, so that column holds the period's total
	/// expenses as a negative sum.
	/// </summary>
	internal void ChargeCash(CoachState.PlayerState state, ActionType type, int amount)
	{
		state.Cash -= amount;
		state.Counters[0, (int)type] -= amount;
		if (type != ActionType.Income)
		{
			state.Counters[0, 12] -= amount;
		}
	}

	internal void SettleFinances(int tourNum)
	{
		Competitor player = this.GetPlayer(tourNum);
		CPlayerBnk bank = this.GetPlayerBank(tourNum);
		CoachState.PlayerState state = this.GetZoneCell(player);
		int cost;
		// Rank is the better of the first competition's position and 1.5x the second's plus 100.
		// Example: 50 and 20 give min(50, 130) = 50.
		int rank = Mathf.Min((int)player.Compet[0].Rank[0][0].Pos, (int)(player.Compet[1].Rank[0][0].Pos * 1.5f) + 100);
		float juniorFactor = bank.IsJunior() ? BoostFactor : 1f;
		// Equipment is charged unless an active sponsor gives the Serve advantage.
		if (state.Sponsor == -1 || state.SponsorNbWeek == 0 || this.Sponsors[state.Sponsor].Advantage != Sponsor.AdvantageKind.Serve)
		{
			cost = EquipmentMul / (rank + EquipmentAdd);
			this.ChargeCash(state, ActionType.Equipment, RoundUpMagnitude(cost, 2, 1));
		}
		cost = (int)(juniorFactor * BasicNeedsMul / (rank + BasicNeedsAdd));
		this.ChargeCash(state, ActionType.BasicNeeds, cost);
		// Bank charges apply only when basic needs have pushed cash below zero.
		if (state.Cash < 0)
		{
			this.ChargeCash(state, ActionType.BankCharges, (int)(-state.Cash * BankAgio + BaseScale2));
		}
		cost = (int)(juniorFactor * FoodBaseCost / (rank + FoodCostOffset));
		// When food costs more than the cash left, juniors pay half. Others pay whatever
		// non-negative cash remains, and the unpaid fraction is added to state.Speed. Example:
		// cost 200 with cash 50 gives a shortfall of 0.75.
		if (cost != 0 && cost > state.Cash)
		{
			if (bank.IsJunior())
			{
				cost /= 2;
			}
			else
			{
				int available = Mathf.Max(state.Cash, 0);
				float shortfall = 1f - (float)available / cost;
				cost = available;
				state.Speed += shortfall;
			}
		}
		else
		{
			// Otherwise food costs at least 1 percent of this period's expenses so far, but no
			// more than the cash on hand.
			cost = Mathf.Min(state.Cash, Mathf.Max(cost, (int)(-state.Counters[0, 12] * 0.01f)));
		}
		this.ChargeCash(state, ActionType.Food, cost);
		// Row 0 is added to row 2 and to the calendar-offset row, copied into row 1, then zeroed
		// for the next period.
		for (int column = 0; column < ChanceIndexHigh; column++)
		{
			int weekValue = state.Counters[0, column];
			state.Counters[2, column] += weekValue;
			state.Counters[3 + this.Calendar.StartOffset, column] += weekValue;
			state.Counters[1, column] = weekValue;
			state.Counters[0, column] = 0;
		}
	}

	/// <summary>
	/// Busy players pay Losses * PlaneClass, and Losses / 100 is used as flight hours. Flights over
	/// 3 hours cost Skill[24] and Skill[25] through jet lag, and team members also pay a
	/// class-weighted share. Afterwards the busy flags are cleared.
	/// </summary>
	internal void SettleFlights()
	{
		CoachState team = this.Teams[this.CurrentTeamIndex];
		int index;
		int other;
		int totalClass = 0;
		int maxClass = 0;
		for (index = 0; index < team.PlayerCount; index++)
		{
			CoachState.PlayerState state = team.PlayerStates[index];
			Competitor player = this.GetPlayer(state.TourNum);
			CPlayerBnk bank = this.GetPlayerBank(state.TourNum);
			if (state.IsBusy)
			{
				this.BreakPending = true;
				this.ChargeCash(state, ActionType.Flight, state.Losses * state.PlaneClass);
				if (state.IsInTeam)
				{
					if (maxClass < state.PlaneClass)
					{
						maxClass = state.PlaneClass;
					}
					totalClass += state.PlaneClass;
					// Slot CoachDelay and SelectedSlot take the slot of each travelling team
					// member, so the last one processed wins.
					team.Slots[CoachDelay].SlotIndex = team.SelectedSlot = state.SlotIndex;
				}
				float flightHours = state.Losses / 100f;
				float jetLag = flightHours - 3f;
				if (jetLag > 0f)
				{
					// Example: 11 flight hours give a base jet lag of 8, times 4 and the class
					// factor. Talent[10] then removes that percentage of it.
					jetLag *= 4f * PlaneBonusByClass[Mathf.Clamp(state.PlaneClass - 1, 0, 3)];
					if (bank.Talent[10] != 0f)
					{
						jetLag *= 1f - bank.Talent[10] / 100f;
					}
					if (bank.IsJunior())
					{
						jetLag *= HumanFatigueFactor;
					}
					// Both skills are first reset from the state's Serve and Return. Skill[25]
					// then takes 0.4x the jet lag.
					bank.Skill[24] = state.Serve;
					bank.Skill[25] = state.Return;
					bank.Skill[24] = Mathf.Max(bank.Skill[24] - jetLag, 0f);
					bank.Skill[25] = Mathf.Max(bank.Skill[25] - jetLag * 2f * 0.2f, 0f);
					// Flights of 8 hours or more mark the player available, which SettleHotels
					// reads and then clears, and add progress. Shorter ones call RecoverPlayer.
					if (flightHours >= 8f)
					{
						state.IsAvailable = true;
						this.AddSkillProgress(bank, 35f - BaseScale * PlaneBonusByClass[Mathf.Clamp(state.PlaneClass - 1, 0, 3)]);
					}
					else
					{
						this.RecoverPlayer(bank, true, false);
					}
					state.HasInjury = false;
					this.ApplyPlaneEffect(player, flightHours);
				}
			}
		}
		// Each staff slot follows the first busy player in its TravelWith mask. If one is found,
		// the slot's plane cost is split over the PayFor players at that slot, rounded up per
		// payer.
		for (index = 0; index < CoachDelay; index++)
		{
			CoachState.Slot slot = team.Slots[index];
			if (slot.Num != -1)
			{
				Contract contract = this.Teams2[slot.Num];
				for (other = 0; other < team.PlayerCount; other++)
				{
					CoachState.PlayerState member = team.PlayerStates[other];
					if ((slot.TravelWith & (1 << other)) != 0 && member.IsBusy)
					{
						slot.SlotIndex = member.SlotIndex;
						break;
					}
				}
				if (other != team.PlayerCount)
				{
					int payers = 0;
					for (other = 0; other < team.PlayerCount; other++)
					{
						CoachState.PlayerState member = team.PlayerStates[other];
						if ((slot.PayFor & (1 << other)) != 0 && slot.SlotIndex == member.SlotIndex)
						{
							payers++;
						}
					}
					CAssert.Check(payers != 0, "");
					for (other = 0; other < team.PlayerCount; other++)
					{
						CoachState.PlayerState member = team.PlayerStates[other];
						if ((slot.PayFor & (1 << other)) != 0 && slot.SlotIndex == member.SlotIndex)
						{
							this.ChargeCash(member, ActionType.Staff, (member.Losses * contract.Plane + payers - 1) / payers);
						}
					}
				}
			}
		}
		bool selectedFound = false;
		for (index = 0; index < team.PlayerCount; index++)
		{
			CoachState.PlayerState member = team.PlayerStates[index];
			if (team.SelectedSlot == member.SlotIndex)
			{
				selectedFound = true;
			}
			if (member.IsBusy)
			{
				if (member.IsInTeam)
				{
					// Team members pay Losses * maxClass * PlaneClass / totalClass on top of their
					// own fare.
					this.ChargeCash(member, ActionType.Flight, member.Losses * maxClass * member.PlaneClass / totalClass);
				}
				member.IsBusy = false;
			}
		}
		// When the selected slot matches a player, team members at other slots leave the team.
		// Otherwise the selection is reset to -1.
		if (selectedFound)
		{
			for (index = 0; index < team.PlayerCount; index++)
			{
				CoachState.PlayerState member = team.PlayerStates[index];
				if (member.IsInTeam && member.SlotIndex != team.SelectedSlot)
				{
					member.IsInTeam = false;
				}
			}
		}
		else
		{
			CAssert.Check(team.SelectedSlot == -1, "");
			team.Slots[CoachDelay].SlotIndex = team.SelectedSlot = -1;
		}
		team.Status = -2;
	}

	/// <summary>
	/// Players outside the coach center who are not marked available pay price * HotelStar.
	/// Strength stores the price used, so the staff split below can read it and every other
	/// player's value is 0.
	/// </summary>
	internal void SettleHotels()
	{
		CoachState team = this.Teams[this.CurrentTeamIndex];
		int index;
		int other;
		int totalStars = 0;
		int maxStars = 0;
		int nightlyPrice = this.HotelBasePrice;
		for (index = 0; index < team.PlayerCount; index++)
		{
			CoachState.PlayerState state = team.PlayerStates[index];
			Competitor player = this.GetPlayer(state.TourNum);
			state.Strength = 0;
			if (!player.InCoachCenter && !state.IsAvailable)
			{
				int price = this.HotelBasePrice;
				if (state.Sponsor != -1 && state.SponsorNbWeek != 0 && this.Sponsors[state.Sponsor].Advantage == Sponsor.AdvantageKind.Balanced)
				{
					// A Balanced-advantage sponsor halves the price, rounding up, e.g. 75 becomes
					// 38. That halved price also becomes the team rate.
					price = nightlyPrice = (this.HotelBasePrice + 1) >> 1;
				}
				state.Strength = price;
				this.ChargeCash(state, ActionType.Hotel, price * state.HotelStar);
				if (state.IsInTeam)
				{
					if (maxStars < state.HotelStar)
					{
						maxStars = state.HotelStar;
					}
					totalStars += state.HotelStar;
					team.Slots[CoachDelay].SlotIndex = team.SelectedSlot = state.SlotIndex;
				}
				this.ApplyHotelEffect(player);
			}
		}
		// Each placed staff slot's hotel cost is split over its paying, non-available members at
		// that slot, rounded up per payer.
		for (index = 0; index < CoachDelay; index++)
		{
			CoachState.Slot slot = team.Slots[index];
			if (slot.Num != -1 && slot.SlotIndex != -1)
			{
				Contract contract = this.Teams2[slot.Num];
				int payers = 0;
				for (other = 0; other < team.PlayerCount; other++)
				{
					CoachState.PlayerState member = team.PlayerStates[other];
					if ((slot.PayFor & (1 << other)) != 0 && slot.SlotIndex == member.SlotIndex && !member.IsAvailable)
					{
						payers++;
					}
				}
				if (payers != 0)
				{
					for (other = 0; other < team.PlayerCount; other++)
					{
						CoachState.PlayerState member = team.PlayerStates[other];
						if ((slot.PayFor & (1 << other)) != 0 && slot.SlotIndex == member.SlotIndex && !member.IsAvailable)
						{
							this.ChargeCash(member, ActionType.Staff, (member.Strength * contract.Hotel + payers - 1) / payers);
						}
					}
				}
			}
		}
		for (index = 0; index < team.PlayerCount; index++)
		{
			CoachState.PlayerState member = team.PlayerStates[index];
			// Coach-center or available players pay nothing here and have the available flag
			// cleared. Team members pay the star-weighted team rate.
			if (this.GetPlayer(member.TourNum).InCoachCenter || member.IsAvailable)
			{
				member.IsAvailable = false;
			}
			else if (member.IsInTeam)
			{
				this.ChargeCash(member, ActionType.Hotel, nightlyPrice * maxStars * member.HotelStar / totalStars);
			}
		}
	}

	/// <summary>
	/// Returns true when the player is already in, or ends up in, the coach center. For a human
	/// seat, a declined prompt returns false. Otherwise the training surface comes from the zone
	/// cell, falling back to the team's primary skill when the team lacks it, and a trip message is
	/// shown. Every path that continues sets InCoachCenter and the fatigue state from the court
	/// factor.
	/// </summary>
	internal bool TryStartCoachCenter(Competitor player)
	{
		if (player.InCoachCenter)
		{
			return true;
		}
		if (this.IsHumanSeat(player.TourNum))
		{
			this.OpenMenu(MessageKind.Skill19, -1, -1, player.TourNum, 0f, 0f, false);
			if (!ConfigStore.Config.GetBool("WT_Intern", "Yes", false))
			{
				return false;
			}
			CoachState team = this.Teams[player.Reserved];
			player.TrainingSurface = (short)this.GetZoneCell(player).Position;
			if (!team.HasSkill(CoachState.DecodeSkill(player.TrainingSurface)))
			{
				player.TrainingSurface = (short)team.GetPrimarySkill();
			}
			this.OpenMenu(MessageKind.Skill18, -1, -1, player.TourNum, this.PlanCoachTrip(player, true, -1), 0f, false);
		}
		player.InCoachCenter = true;
		this.SetFatigueState(player, this.LoadCourtFactor(player.TrainingSurface, null, 2f));
		return true;
	}
}
