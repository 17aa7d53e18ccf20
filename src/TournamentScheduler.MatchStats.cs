/*
 * Simulates random match outcomes for tournament players. RollInjury raises a player's condition,
 * rolls for injury or training exhaustion, and on a hit retires the player, picks an injury and
 * notifies. UpdateMatchStats turns skills, styles and the weights array into serve, net, winner
 * and error counts for two MatchStats sides. It first clears the shared scratch arrays PairCoeffs,
 * Offense, Defense, LastRatio and BonusPools, then builds on them with +=. ComputeMatchRatios
 * seeds the Halves stats from game counts, runs UpdateMatchStats and converts the counts into the
 * ratios stored in CupSettingsInstance.Timings.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Returns true when a retirement was processed and play may not continue. It returns false
	/// when nothing happened, and also when a lingering training injury is allowed by the
	/// TrainWhenInjured setting.
	/// </summary>
	internal bool RollInjury(CPlayerBnk bank, bool training, float intensity = 1f, bool exhausted = false)
	{
		float baseLimit = (!training) ? 60f : 90f;
		// Scale factor for Skill[20]; the same variable becomes the growth threshold at the next
		// assignment.
		float limit = (!training) ? 0.2f : 0.3f;
		if (!this.IsHumanBank(bank))
		{
			if (this.IsSaving)
			{
				return false;
			}
			// Non-human condition is rebuilt on each call rather than carried over, e.g. Skill[25]
			// = 40 gives (100 - 40) * 0.2 = 12.
			bank.Skill[ConditionSkill] = (100f - bank.Skill[25]) * 0.2f;
		}
		else if (CGame.TeEnabled)
		{
			return false;
		}
		// Threshold example: in training with Skill[20] = 50 it is 90 - 50 * 0.3 = 75; in a match
		// it is 60 - 50 * 0.2 = 50.
		limit = baseLimit - bank.Skill[20] * limit;
		float chance;
		if (bank.Skill[24] < limit)
		{
			float minimum = training ? 0.01f : 0.025f;
			// Gain grows with how far Skill[24] sits below the threshold, e.g. limit 75, Skill[24]
			// 45, intensity 1 in training gives 30 / 90 ≈ 0.333 before the fatigue factor and the
			// 0.01 minimum.
			float gain = intensity * (limit - bank.Skill[24]) / baseLimit;
			gain *= 1f + bank.FatigueLevel * this.Momentum;
			gain += minimum;
			CoachState coach = this.Teams[this.GetPlayer(bank.TourNum).Reserved];
			if (coach.HasSkill(CoachSkill.InjuryPrevention))
			{
				gain *= 1f - coach.GetSkillLevel(CoachSkill.InjuryPrevention, 0);
			}
			// A Talent[3] of 100 cuts the gain by 33%.
			gain *= 1f - bank.Talent[3] * 0.33f / 100f;
			bank.Skill[ConditionSkill] = Mathf.Min(bank.Skill[ConditionSkill] + gain, 100f);
		}
		// The per-roll chance runs from 0.00025 at condition 0 to 0.00375 at condition 100; at
		// condition 50 it is about 0.00087.
		chance = (Mathf.Pow(bank.Skill[ConditionSkill] / 100f, 2.5f) * 0.35f + 0.025f) / 100f;
		chance *= intensity;
		if (this.CupSettingsInstance.Season >= 2)
		{
			// Later seasons lower the chance, e.g. season 2 keeps 75% and season 4 keeps 50%.
			chance *= 1f - (float)this.CupSettingsInstance.Season * 0.125f;
		}
		bool injured = RandomFloat() < chance;
		// Training injuries are suppressed in phase 0, and in the Fair phase while condition is
		// below 50.
		if (training && (this.CurrentPhase == 0 || (this.CurrentPhase == TournamentScheduler.Outlook.Fair && bank.Skill[ConditionSkill] < 50f)))
		{
			injured = false;
		}
		bool exhaustionEnabled = true;
		if (exhausted && !ConfigStore.Config.GetBool("Game", "Exhaustion", true))
		{
			exhaustionEnabled = false;
		}
		// Retirement happens on a real injury or, in training, when Skill[24] has dropped to zero
		// and exhaustion is enabled.
		if (injured || (bank.Skill[24] <= 0f && training && exhaustionEnabled))
		{
			Competitor player = this.GetPlayer(bank.TourNum);
			player.Retired = true;
			this.ByeCount++;
			// DefaultInjury is reset each time because it serves as scratch state for non-human
			// players; human players use their own cell.
			this.DefaultInjury.ResetForTournament();
			CoachState.PlayerState state;
			if (player.Human)
			{
				state = this.GetZoneCell(player);
			}
			else
			{
				state = this.DefaultInjury;
			}
			float condition = bank.Skill[ConditionSkill];
			if (injured && state.InjuryGravity == global::InjuryLevel.Lingering)
			{
				// A lingering injury moves condition halfway to 1, e.g. 61 becomes 31, which
				// shortens the roll below.
				condition = Mathf.Lerp(condition, 1f, 0.5f);
			}
			// The exponent is 20 / (condition + 5). Condition 15 gives a uniform roll, condition
			// 95 skews it toward 1, so injuries last longer, and condition 0 skews it toward 0.
			float roll = Mathf.Pow(RandomFloat(), 20f / (condition + 5f));
			if (condition <= 25f)
			{
				// At low condition the roll is capped at condition / 100, e.g. condition 20 allows
				// at most 0.2.
				roll = Mathf.Min(condition * 0.01f, roll);
			}
			// Duration interpolates by roll between the Aces and DoubleFaults fields, with a fixed
			// lower floor.
			float weeks = Mathf.Max(0.10714286f, (float)this.Aces + roll * (float)(this.DoubleFaults - this.Aces));
			int injury = 0;
			int remaining = 0;
			int totalWeight = 0;
			int closest = -1;
			bool found = false;
			bool repeated = false;
			float closestDistance = 0f;
			if (injured)
			{
				if (state.InjuryGravity == global::InjuryLevel.Lingering)
				{
					injury = state.InjuryNum;
					// A lingering injury keeps the same injury number, with its length capped at
					// two weeks past that injury's maximum.
					weeks = Mathf.Min(weeks, this.Injuries[injury].NbWeekMax + 2f);
				}
				else
				{
					// Pass 0 sums the weights of injuries whose week range and condition range
					// both match, and tracks the nearest weighted entry as a fallback. Pass 1
					// subtracts weights from a random draw until it reaches zero or below.
					for (int pass = 0; pass < 2; pass++)
					{
						for (injury = 1; injury < CrcShift; injury++)
						{
							TournamentScheduler.InjuryInfo info = this.Injuries[injury];
							if (info.Weight != 0)
							{
								// Adding 0.99 lets a fractional duration inside the last listed
								// week still match.
								if (weeks >= info.NbWeekMin && weeks <= info.NbWeekMax + 0.99f && bank.Skill[ConditionSkill] >= info.IrMin && bank.Skill[ConditionSkill] <= info.IrMax)
								{
									if (pass == 0)
									{
										totalWeight += info.Weight;
										found = true;
										if (state.InjuryNum == injury && weeks < info.NbWeekMax * 2 && weeks > info.NbWeekMin / 2)
										{
											repeated = true;
										}
									}
									else
									{
										remaining -= info.Weight;
										if (state.InjuryNum == injury)
										{
											// The previous injury gets an extra half of the total
											// weight. With weights 10 and 30 and a repeat of the
											// first, the total doubles to 80 and draws up to 50
											// pick the first.
											remaining -= totalWeight / 2;
										}
										if (remaining <= 0)
										{
											break;
										}
									}
								}
								else if (pass == 0)
								{
									// Distance is the sum of the distances to both ends of the
									// week range, so the narrowest range near the duration wins.
									float distance = Mathf.Abs(weeks - info.NbWeekMin) + Mathf.Abs(weeks - info.NbWeekMax);
									if (closest == -1 || distance < closestDistance)
									{
										closest = injury;
										closestDistance = distance;
									}
								}
							}
						}
						if (pass == 0)
						{
							if (!found)
							{
								// Index 0 is skipped in the search and is used only when no
								// weighted entry exists at all.
								injury = ((closest != -1) ? closest : 0);
								break;
							}
							if (repeated)
							{
								totalWeight *= 2;
							}
							remaining = RandomIntBelow(totalWeight);
						}
					}
				}
				// Fatigue is the duration in days, e.g. 2 weeks gives 14.
				state.MaxFatigue = (state.CurrentFatigue = weeks * 1f * 7f);
			}
			else
			{
				injury = 0;
				// Exhaustion without injury uses entry 0 and a half-day fatigue.
				state.MaxFatigue = (state.CurrentFatigue = 0.5f);
			}
			bool result = true;
			TournamentScheduler.InjuryInfo chosen = this.Injuries[injury];
			state.InjuryNum = (sbyte)injury;
			if (injured && player.Human)
			{
				// A first injury with a low roll that still allows play becomes Lingering, and the
				// player is un-retired so they keep playing.
				if (state.InjuryGravity == 0 && roll < 0.5f && chosen.PlayEfficiency > 0f)
				{
					state.InjuryGravity = global::InjuryLevel.Lingering;
					player.Retired = false;
				}
				else
				{
					// Stage reflects where the duration falls in the injury's range. With min 2
					// and max 6, 4 weeks gives stage 1 (gravity 3) and 6 weeks gives stage 2
					// (gravity 4).
					int stage = (int)(3f * (weeks - chosen.NbWeekMin) / (chosen.NbWeekMax - chosen.NbWeekMin + 0.1f));
					state.InjuryGravity = (global::InjuryLevel)(2 + stage);
				}
				state.PlayEfficiency = chosen.PlayEfficiency;
				state.FatiguePenalty = 1f - chosen.PlayEfficiency;
				// Gravity values of 4 and above are remapped to Minor or Major by duration.
				if ((int)state.InjuryGravity >= 4)
				{
					if (weeks <= 1f)
					{
						state.InjuryGravity = global::InjuryLevel.Minor;
					}
					else
					{
						state.InjuryGravity = global::InjuryLevel.Major;
					}
				}
			}
			else if (!player.Human)
			{
				float pick = RandomFloat();
				// Non-human players get gravity 2 with 65% odds, otherwise 3.
				state.InjuryGravity = (global::InjuryLevel)((pick < 0.65f) ? 2 : 3);
			}
			else
			{
				state.InjuryGravity = global::InjuryLevel.Exhausted;
			}
			if (!player.Human)
			{
				if (this.DrawType != 0)
				{
					this.OpenMenu(TournamentScheduler.MessageKind.Skill21, -1, -1, bank.TourNum, state.InjuryNum, (int)state.InjuryGravity, exhausted);
				}
			}
			else if (training && !this.IsSaving)
			{
				// The menu receives 0 when the player retired and 1 when the injury is lingering.
				this.OpenMenu(TournamentScheduler.MessageKind.Skill20, -1, -1, bank.TourNum, player.Retired ? 0 : 1, 0f, exhausted);
				if (!exhausted && !player.Retired)
				{
					result = !ConfigStore.Config.GetBool("WT_Intern", "TrainWhenInjured", false);
					if (!result)
					{
						// Training on with an injury adds 5 to condition, capped at 100.
						bank.Skill[ConditionSkill] = Mathf.Min(100f, bank.Skill[ConditionSkill] + 5f);
					}
				}
			}
			else
			{
				// Human match injuries, and training injuries while saving, record the player's
				// Morale instead of opening a menu.
				ConfigStore.Config.SetULong("WT_Intern", "GotInjured", (ulong)player.Morale);
			}
			return result;
		}
		return false;
	}

	/// <summary>
	/// Gain per day is 0.01, or 0.02 when intense, halved in mode 1; e.g. intense, mode 1, 7 days
	/// gives 0.07. It always returns false.
	/// </summary>
	internal bool ApplyRecovery(TournamentScheduler.ClockSlot slot, int mode, int days, bool intense)
	{
		float gain = (!intense) ? 0.01f : 0.02f;
		if (mode == 1)
		{
			gain *= 0.5f;
		}
		this.ApplyTrainingGain(slot.Player2, gain * (float)days);
		this.SnapshotSkills(slot);
		return false;
	}

	/// <summary>
	/// Players 0 and 2 feed side 0 and players 1 and 3 feed side 1. For i &gt;= 2 the code halves
	/// the accumulated value and adds half of the new one, so partners are averaged rather than
	/// summed.
	/// </summary>
	internal void UpdateMatchStats(TournamentScheduler.MatchStats[] stats, float[] weights, int[] points, int server = -1)
	{
		ArrayUtil.Clear<float>(this.PairCoeffs);
		ArrayUtil.Clear<float>(this.Offense);
		ArrayUtil.Clear<float>(this.Defense);
		ArrayUtil.Clear<float>(this.LastRatio);
		ArrayUtil.Clear<float>(this.BonusPools);
		for (int i = 0; i < (int)this.CupSettingsInstance.NbPlayer; i++)
		{
			int side = i & 1;
			TournamentScheduler.MatchStats stat = stats[side];
			float form = this.PlayerStates[i].Player2.Skill[7] - this.PlayerStates[i].Player2.Skill[6] + (this.PlayerStates[i].Player2.Skill[8] - this.PlayerStates[i].Player2.Skill[6]) * 0.2f;
			float power = this.PlayerStates[i].Power;
			if (this.PlayerStates[i].Injury != 0)
			{
				// An injured player's power is divided by the row-0 entry for that injury level.
				power /= TournamentScheduler.MatchWeightTable[0, this.PlayerStates[i].Injury - 1];
			}
			// When a server is given, the serve block skips only the server's partner (server ^
			// 2).
			if (server == -1 || (i ^ 2) != server)
			{
				bool halved = i >= 2 && i != server;
				float rawForm = form;
				form *= 0.01f;
				// Positive form rises toward 1 as form grows; negative form decays from 0.6 as
				// form falls.
				form = (form >= 0f) ? (1f - BaseWinChance * Mathf.Pow(0.9f, form * 17.5f)) : (0.6f * Mathf.Pow(0.875f, -form * BaseScale));
				form *= ConfigStore.RandomSpread(1f, 0.06f, 0.03f);
				if (halved)
				{
					stat.FirstServes[0] >>= 1;
					form *= 0.5f;
				}
				stat.FirstServes[0] += Mathf.RoundToInt((float)stat.FirstServes[1] * form);
				// Second serves are whatever part of FirstServes[1] did not go in first.
				stat.SecondServeWins[1] = stat.FirstServes[1] - stat.FirstServes[0];
				// Opponent-to-own ratio of GroupBonuses[0], always read from players 0 and 1.
				float ratio = this.PlayerStates[side ^ 1].GroupBonuses[0] / this.PlayerStates[side].GroupBonuses[0];
				float scaled = this.ScaleFactor(this.PlayerStates[i].GroupBonuses[1], ratio);
				form = 1f - scaled;
				// Example: rawForm 20 gives a clamp of 80 + 14 = 94, leaving a factor of 0.06.
				form *= 1f - Mathf.Clamp(80f + rawForm * 35f / 50f, 25f, 95f) * 0.01f;
				if (halved)
				{
					stat.DoubleFaults >>= 1;
					form *= 0.5f;
					this.LastRatio[side] = (this.LastRatio[side] + scaled) * 0.5f;
				}
				else
				{
					this.LastRatio[side] = scaled;
				}
				if (stat.SecondServeWins[1] != 0)
				{
					float faults = (float)stat.SecondServeWins[1] * Mathf.Min(BusinessWeight, form * 2f);
					stat.DoubleFaults += Mathf.RoundToInt(ConfigStore.RandomSpread(faults * 0.5f, faults * 0.5f, faults * BaseScale2));
				}
				float skill6 = this.PlayerStates[i].Player2.Skill[6];
				float skill8 = this.PlayerStates[i].Player2.Skill[8];
				// Skill[6] and Skill[8] are halved only for the ComputeBreakChance call and
				// restored right after it, so the player bank keeps its values.
				this.PlayerStates[i].Player2.Skill[6] *= 0.5f;
				this.PlayerStates[i].Player2.Skill[8] *= 0.5f;
				form = this.ComputeBreakChance(this.PlayerStates[i].Player2, this.CupSettingsInstance.Compet, weights, this.PlayerStates[i].PairBonuses[0] * this.PlayerStates[i].Serve, this.PlayerStates[i ^ 1].Player2, (this.CupSettingsInstance.Compet == 1) ? this.PlayerStates[i ^ 3].Player2 : null, this.PlayerStates[i ^ 1].GroupBonuses[2], i & 1);
				form = this.ScaleFactor(form, ratio);
				this.PlayerStates[i].Player2.Skill[6] = skill6;
				this.PlayerStates[i].Player2.Skill[8] = skill8;
				// Stores a 50–200 rate in SecondServeWins[0]; it is read as a percentage at the
				// share computation and in the first/second split.
				form = Mathf.Clamp(scaled / (form + 0.001f), 0.5f, 2f) * 100f;
				if (halved)
				{
					stat.SecondServeWins[0] >>= 1;
					form *= 0.5f;
				}
				stat.SecondServeWins[0] += Mathf.RoundToInt(form);
				if (halved)
				{
					stat.Aces >>= 1;
					stat.Returns >>= 1;
				}
				for (int j = 0; j < 2; j++)
				{
					form = this.PlayerStates[i].Player2.Skill[6] + this.PlayerStates[i].Player2.Skill[8];
					if (j != 0)
					{
						float spread = (this.PlayerStates[i].Player2.Skill[7] - this.PlayerStates[i].Player2.Skill[6]) * 0.01f;
						form *= 0.5f * (1f + spread * 0.75f);
					}
					// The first pass floors at 5 before scaling and the second at 0; after
					// clamping and doubling, form lies in [0, 2].
					form = Mathf.Max((j != 0) ? 0f : 5f, form * 0.45f + 0.1f - this.PlayerStates[i ^ 1].GroupBonuses[2] * 0.5f) * 0.01f;
					form = FixedMath.Clamp01(form) * 2f;
					form *= power * 2.5f;
					form *= ComputeBlend(weights, TournamentScheduler.StyleFactorsA);
					if (weights[42] > 0f)
					{
						form = Mathf.Min(BaseWinChance, form * (1f + BaseScale2 * FixedMath.Clamp01(weights[42] * this.PlayerStates[i].Player2.Talent[4] / 100f)));
					}
					if (halved)
					{
						form *= 0.5f;
					}
					// Example: ServePoints[1] = 300, SecondServeWins = {120, 100} gives share
					// min(150, 120) = 120, so pass 0 counts 180 points and pass 1 counts 120. Only
					// pass 1 is added to Returns, so Aces minus Returns is the pass-0 count.
					int share = (int)Mathf.Min((float)stat.ServePoints[1] * 0.5f, stat.SecondServeWins[1] * stat.SecondServeWins[0] * 0.01f);
					int count = (j != 0) ? share : (stat.ServePoints[1] - share);
					count = Mathf.RoundToInt((float)count * form);
					stat.Aces += count;
					if (j != 0)
					{
						stat.Returns += count;
					}
				}
			}
			PlayStyle style = this.PlayerStates[i].Player2.Style;
			// In competition mode 1, attackers and volleyers are treated as all-court players and
			// everyone else as volleyers.
			if (this.CupSettingsInstance.Compet == 1)
			{
				if (style == PlayStyle.Attacker || style == PlayStyle.Volleyer)
				{
					style = PlayStyle.AllCourt;
				}
				else
				{
					style = PlayStyle.Volleyer;
				}
			}
			for (int j = 0; j < 2; j++)
			{
				form = ((j != 0) ? TournamentScheduler.StyleOffsetsB : TournamentScheduler.StyleFactorsB)[(int)style];
				if (this.IsActive)
				{
					form *= 0.75f;
				}
				if (style != PlayStyle.AllCourt)
				{
					form *= ComputeBlend(weights, TournamentScheduler.StyleFactorsC);
				}
				else
				{
					// All-court players get an additive weights[42] adjustment instead of the
					// blend.
					form += (weights[42] - 1f) * 0.1f;
				}
				if (i >= 2)
				{
					this.PairCoeffs[side, j] *= 0.5f;
					form *= 0.5f;
				}
				this.PairCoeffs[side, j] += form;
			}
			for (int j = 0; j < 2; j++)
			{
				TournamentScheduler.SkillWeight[] table = (j != 0) ? TournamentScheduler.DefenseSkills : TournamentScheduler.OffenseSkills;
				float[] target = (j != 0) ? this.Defense : this.Offense;
				int totalWeight = 0;
				float sum = 0f;
				for (int k = 0; k < table.Length; k++)
				{
					// Weighted average of the listed skills; the table's weights must not sum to
					// zero.
					sum += this.PlayerStates[i].Player2.Skill[(int)table[k].Skill] * table[k].Weight;
					totalWeight += table[k].Weight;
				}
				sum /= (float)totalWeight;
				if (i >= 2)
				{
					target[side] *= 0.5f;
					sum *= 0.5f;
				}
				// Scales a 0–100 skill average into the 0–1 range.
				target[side] += sum * 0.01f;
			}
			float pool = BaseScale;
			if (i >= 2)
			{
				this.BonusPools[side, 0] *= 0.5f;
				this.BonusPools[side, 1] *= 0.5f;
				pool *= 0.5f;
			}
			for (int j = 0; j < 2; j++)
			{
				form = pool * 0.1f;
				if (j == 0)
				{
					form *= ComputeBlend(weights, TournamentScheduler.StyleFactorsF);
					form *= TournamentScheduler.dir[(int)style];
				}
				else
				{
					form *= TournamentScheduler.RankWeights[(int)this.PlayerStates[i ^ 1].Player2.Style];
				}
				float own = 0f;
				float against = 0f;
				int ownCount = 0;
				int againstCount = 0;
				// A zero weight marks the player's own skill; any nonzero weight marks 100 minus
				// the opponent's skill. The weight acts only as a flag here.
				TournamentScheduler.SkillWeight[] table = (j != 0) ? TournamentScheduler.CounterDefenseSkills : TournamentScheduler.CounterSkills;
				for (int k = 0; k < table.Length; k++)
				{
					if (table[k].Weight == 0)
					{
						ownCount++;
						own += this.PlayerStates[i].Player2.Skill[(int)table[k].Skill] * form;
					}
					else
					{
						againstCount++;
						against += (100f - this.PlayerStates[i ^ 1].Player2.Skill[(int)table[k].Skill]) * form;
					}
				}
				if (ownCount != 0)
				{
					this.BonusPools[side, j] += 0.5f * own / (float)ownCount;
				}
				if (againstCount != 0)
				{
					this.BonusPools[side, j] += 0.5f * against / (float)againstCount;
				}
			}
			for (int j = 0; j < TournamentScheduler.BonusTable.Length; j++)
			{
				if ((TournamentScheduler.BonusMask[side] & (int)TournamentScheduler.BonusTable[j].Bonus) != 0)
				{
					this.BonusPools[side, 0] += pool * TournamentScheduler.BonusTable[j].Low;
					this.BonusPools[side, 1] += pool * TournamentScheduler.BonusTable[j].High;
				}
			}
			float serveSkill = this.PlayerStates[i].Player2.Skill[6] * 0.01f;
			float serveRange = this.PlayerStates[i].Player2.Skill[7] * 0.01f;
			// Base speed runs from 95 at skill 0 to 201 at skill 100, and becomes about 107.8 to
			// 228.1 after the 1.135 factor.
			float speed = 95f + 106f * serveSkill;
			if (this.IsActive)
			{
				speed *= this.AdjustWithCurve(this.DefaultCurve, serveSkill);
			}
			speed *= 1.135f;
			// The exponent is 1 when Skill[7] equals Skill[6]. A gap of 0.5 gives about 0.415,
			// pushing the random term toward its top.
			float exponent = Mathf.Log(Mathf.Clamp(serveRange - serveSkill, -0.99f, 0.99f) * 0.5f + 0.5f);
			exponent /= Mathf.Log(0.5f);
			form = 0.9f + 0.05f * (1f + weights[42]) * 0.5f + 0.05f * Mathf.Pow(RandomFloat(), exponent);
			stat.FastestServe = Mathf.Max(stat.FastestServe, speed * form);
			form = 0.8f + 0.025f * (1f + weights[42]) * 0.5f + 0.1f * Mathf.Pow(0.45f + 0.1f * RandomFloat(), exponent);
			stat.AvgFirstSpeed += speed * form;
			form = 0.65f + 0.0125f * (1f + weights[42]) * 0.5f + BusinessWeight * Mathf.Pow(0.45f + 0.1f * RandomFloat(), exponent);
			stat.AvgSecondSpeed += speed * form;
			if (i >= 2)
			{
				stat.AvgFirstSpeed *= 0.5f;
				stat.AvgSecondSpeed *= 0.5f;
			}
		}
		for (int side = 0; side < 2; side++)
		{
			for (int j = 0; j < 2; j++)
			{
				// The offense-to-defense ratio is clamped to 0.3–1. For j = 0 it is moved halfway
				// to 1, e.g. 0.5 becomes 0.75.
				float balance = Mathf.Clamp((this.Offense[side] + 0.35f) / (this.Defense[side ^ 1] + 0.35f), 0.3f, 1f);
				if (j == 0)
				{
					balance = (balance + 1f) * 0.5f;
				}
				this.PairCoeffs[side, j] *= balance;
			}
		}
		for (int side = 0; side < 2; side++)
		{
			if (this.PairCoeffs[side, 0] + this.PairCoeffs[side ^ 1, 1] >= BaseWinChance)
			{
				// The original value is kept so the second reduction uses it rather than the
				// already reduced one.
				float other = this.PairCoeffs[side ^ 1, 1];
				this.PairCoeffs[side ^ 1, 1] *= 1f - this.PairCoeffs[side, 0] * BaseWinChance;
				this.PairCoeffs[side, 0] *= 1f - other * 0.2f;
			}
		}
		for (int side = 0; side < 2; side++)
		{
			TournamentScheduler.MatchStats stat = stats[side];
			// Points in play, meaning first-serve attempts less double faults and aces; these
			// drive the net-approach counts below.
			this.PlayerOrder[side] = stat.FirstServes[1] - stat.DoubleFaults - stat.Aces;
		}
		for (int side = 0; side < 2; side++)
		{
			TournamentScheduler.MatchStats stat = stats[side];
			int served = stat.ServePoints[1];
			// ServePoints[1] now holds first serves in, while the old value (points to distribute)
			// is kept in served.
			stat.ServePoints[1] = stat.FirstServes[0];
			// With no first serves in, every point goes to second serve; with no second serves,
			// every point goes to first serve.
			if (stat.ServePoints[1] == 0 || stat.SecondServeWins[1] == 0)
			{
				if (stat.ServePoints[1] == 0)
				{
					stat.SecondServeWins[0] = served;
				}
				else
				{
					stat.ServePoints[0] = served;
				}
			}
			else
			{
				float rate = (float)stat.SecondServeWins[0] / 100f + 0.05f;
				// Solves served = share * rate * first + share * second. Example: served 60, first
				// 70, second 30, rate 1.25 gives share ≈ 0.511, so 44 first-serve points and 16
				// second-serve points.
				float share = (float)served / ((float)stat.ServePoints[1] * rate + (float)stat.SecondServeWins[1]);
				// Lowers share until the first-serve win fraction drops below 0.95.
				for (; share * rate >= 0.95f; share -= 0.04f)
				{
				}
				stat.ServePoints[0] = Mathf.FloorToInt(share * rate * (float)stat.ServePoints[1]);
				stat.SecondServeWins[0] = served - stat.ServePoints[0];
				if (stat.SecondServeWins[0] > stat.SecondServeWins[1])
				{
					stat.ServePoints[0] += stat.SecondServeWins[0] - stat.SecondServeWins[1];
					stat.SecondServeWins[0] = stat.SecondServeWins[1];
				}
				int faults = stat.DoubleFaults;
				CAssert.Check(faults < stat.SecondServeWins[1], "");
				// Keeps the second-serve denominator below positive.
				if (faults == stat.SecondServeWins[1])
				{
					faults--;
				}
				// Shifts won points to first serve until its win rate beats the second-serve rate.
				// Continuing the example with 5 faults: 44/70 ≤ 16/25, so one point moves, giving
				// 45/70 > 15/25.
				while ((float)stat.ServePoints[0] / (float)stat.ServePoints[1] <= (float)stat.SecondServeWins[0] / (float)(stat.SecondServeWins[1] - faults) && stat.ServePoints[0] < stat.ServePoints[1] && stat.SecondServeWins[0] != 0)
				{
					stat.ServePoints[0]++;
					stat.SecondServeWins[0]--;
				}
				CAssert.Check(stat.ServePoints[0] <= stat.ServePoints[1], "");
			}
		}
		for (int side = 0; side < 2; side++)
		{
			TournamentScheduler.MatchStats own = stats[side];
			TournamentScheduler.MatchStats opponent = stats[side ^ 1];
			own.NetApproaches[1] = (int)((float)this.PlayerOrder[side] * this.PairCoeffs[side, 0] + (float)this.PlayerOrder[side ^ 1] * this.PairCoeffs[side, 1]);
			float approaches = this.LastRatio[side] * (float)this.PlayerOrder[side] * this.PairCoeffs[side, 0] * 2f * (float)(own.ServePoints[0] + own.SecondServeWins[0]) / (float)Mathf.Max(1, own.ServePoints[1] + own.SecondServeWins[1]);
			float bonusRatio = Mathf.Clamp(this.PlayerStates[side ^ 1].GroupBonuses[0] / this.PlayerStates[side].GroupBonuses[0], 0.5f, 2f);
			float balance = Mathf.Clamp((this.Offense[side] + 0.5f) / (this.Defense[side ^ 1] + BaseWinChance), 0.5f, 2f);
			float factor = 0.3f + Mathf.Sqrt(Mathf.Clamp(bonusRatio * balance, 0f, 4f)) * 0.2f;
			approaches += (float)this.PlayerOrder[side ^ 1] * this.PairCoeffs[side, 1] * factor * 1.5f * (float)(opponent.ServePoints[1] + opponent.SecondServeWins[1] - (opponent.ServePoints[0] + opponent.SecondServeWins[0])) / (float)Mathf.Max(1, opponent.ServePoints[1] + opponent.SecondServeWins[1]);
			// Net points won are capped at 95% of approaches plus BaseScale2.
			own.NetApproaches[0] = (int)Mathf.Min(approaches + 0.75f, (float)own.NetApproaches[1] * 0.95f + BaseScale2);
		}
		for (int side = 0; side < 2; side++)
		{
			TournamentScheduler.MatchStats own = stats[side];
			TournamentScheduler.MatchStats opponent = stats[side ^ 1];
			this.BonusPools[side, 0] += BaseScale;
			this.BonusPools[side, 1] += BaseScale;
			float total = this.BonusPools[side, 0] + this.BonusPools[side, 1];
			// Rally points exclude aces and opponent double faults. They split into own winners by
			// pool-0 share, and the rest go to the opponent's unforced errors.
			int rally = points[side] - own.Aces - opponent.DoubleFaults;
			if (rally < 0)
			{
				rally = 0;
			}
			int winners = (int)((float)rally * this.BonusPools[side, 0] / total);
			own.Winners += winners;
			opponent.UnforcedErrors += rally - winners;
		}
	}

	/// <summary>
	/// Below 0.5 the factor runs from 1 - (1 - curve) / 4 up to curve; e.g. curve 0.8 starts at
	/// 0.95 and gives 0.875 at amount 0.25.
	/// </summary>
	internal float AdjustWithCurve(float curve, float amount)
	{
		if (amount <= 0.5f)
		{
			return Mathf.Lerp(1f - (1f - curve) * 0.25f, curve, amount * 2f);
		}
		return curve;
	}

	internal void ComputeMatchRatios(int server, float[] weights, int serverGames, int returnGames)
	{
		// The larger scale is used when serverGames is at most 1.
		int scale = (serverGames + serverGames <= 2) ? 500 : 100;
		for (int i = 0; i < 2; i++)
		{
			TournamentScheduler.MatchStats stat = this.Halves[i];
			stat.Reset();
			if (i == (server & 1))
			{
				// Example: 4 server games and 2 return games at scale 100 give 600 first-serve
				// attempts, 400 points for the server and 200 for the receiver.
				stat.FirstServes[1] = (serverGames + returnGames) * scale;
				this.PlayerRanks[i] = (stat.ServePoints[1] = serverGames * scale);
			}
			else
			{
				this.PlayerRanks[i] = returnGames * scale;
			}
			stat.TotalPoints = this.PlayerRanks[i];
		}
		this.UpdateMatchStats(this.Halves, weights, this.PlayerRanks, server);
		int side = server & 1;
		TournamentScheduler.MatchStats own = this.Halves[side];
		TournamentScheduler.MatchStats opponent = this.Halves[side ^ 1];
		float[] ratios = this.CupSettingsInstance.Timings;
		// Ratios left unset by the zero-count guards stay at 0.
		ArrayUtil.Clear<float>(ratios);
		if (own.ServePoints[0] != 0)
		{
			ratios[0] = (float)own.ServePoints[0] / (float)(own.ServePoints[0] + own.SecondServeWins[0]);
		}
		int firstLeft = own.ServePoints[1] - own.ServePoints[0];
		int secondLeft = own.SecondServeWins[1] - own.SecondServeWins[0];
		if (firstLeft != 0)
		{
			ratios[1] = (float)firstLeft / (float)(firstLeft + secondLeft);
		}
		if (own.ServePoints[0] != 0)
		{
			// Aces minus Returns is the pass-0 count from UpdateMatchStats.
			ratios[2] = (float)(own.Aces - own.Returns) / (float)own.ServePoints[0];
		}
		if (own.SecondServeWins[0] != 0)
		{
			ratios[3] = (float)own.Returns / (float)own.SecondServeWins[0];
		}
		if (own.SecondServeWins[1] != 0)
		{
			ratios[4] = (float)own.DoubleFaults / (float)own.SecondServeWins[1];
		}
		float ownNetShare = (this.PlayerRanks[side] != 0) ? ((float)own.NetApproaches[0] / (float)this.PlayerRanks[side]) : 0f;
		ratios[5] = 1f - ownNetShare;
		ratios[6] = 1f - ownNetShare;
		float returnNetShare = (this.PlayerRanks[side ^ 1] != 0) ? ((float)(own.NetApproaches[1] - own.NetApproaches[0]) / (float)this.PlayerRanks[side ^ 1]) : 0f;
		ratios[7] = 1f - returnNetShare;
		ratios[8] = 1f - returnNetShare;
		// Net winners and forced errors are carved out of total winners and errors; the remainder
		// counts as baseline play.
		float forcedErrors = Mathf.Min((float)own.NetApproaches[0] * 0.33f, (float)opponent.UnforcedErrors * 0.66f);
		float netWinners = Mathf.Min((float)own.NetApproaches[0] - forcedErrors, (float)own.Winners * 0.95f);
		float baseWinners = (float)own.Winners - netWinners;
		float baseErrors = (float)opponent.UnforcedErrors - forcedErrors;
		ratios[9] = baseWinners / Mathf.Max(0.1f, baseWinners + baseErrors);
		ratios[10] = netWinners / Mathf.Max(0.1f, netWinners + forcedErrors);
		float passingWinners = Mathf.Min((float)(own.NetApproaches[1] - own.NetApproaches[0]) * 0.66f, (float)opponent.Winners * 0.95f);
		float passingErrors = Mathf.Min((float)(own.NetApproaches[1] - own.NetApproaches[0]) - passingWinners, (float)own.UnforcedErrors * 0.66f);
		float ownErrors = (float)own.UnforcedErrors - passingErrors;
		float opponentWinners = (float)opponent.Winners - passingWinners;
		ratios[11] = ownErrors / Mathf.Max(0.1f, ownErrors + opponentWinners);
		ratios[12] = passingErrors / Mathf.Max(0.1f, passingErrors + passingWinners);
		float opponentForced = Mathf.Min((float)opponent.NetApproaches[0] * 0.33f, (float)own.UnforcedErrors * 0.66f);
		float opponentNetWinners = Mathf.Min((float)opponent.NetApproaches[0] - opponentForced, (float)opponent.Winners * 0.95f);
		float opponentReturns = (float)opponent.NetApproaches[1] - (float)opponent.NetApproaches[0] - opponentForced;
		// Divides by the server's first-serve attempts, which are zero only when both game counts
		// are zero.
		float opponentShare = opponentReturns * netWinners / (float)own.FirstServes[1];
		float opponentNetLeft = (float)opponent.NetApproaches[0] - opponentNetWinners;
		float opponentRest = Mathf.Min((float)opponent.NetApproaches[1] - (float)opponent.NetApproaches[0] - opponentReturns, (float)opponent.UnforcedErrors * 0.66f);
		float ownForced = Mathf.Min((float)opponent.NetApproaches[0] * 0.33f, Mathf.Min((float)own.UnforcedErrors * 0.66f, opponentNetLeft * 0.98f));
		ratios[ChanceIndexHigh] = (opponentReturns - opponentShare) / Mathf.Max(0.1f, baseWinners);
		ratios[14] = ownForced / Mathf.Max(0.1f, (float)own.UnforcedErrors);
		ratios[15] = opponentShare / Mathf.Max(0.1f, baseWinners);
		ratios[16] = (opponentNetLeft - ownForced) / Mathf.Max(0.1f, passingErrors);
		ratios[ChanceIndexMid] = opponentRest * 0.8f / (float)Mathf.Max(1, opponent.UnforcedErrors);
		ratios[18] = opponentRest * 0.2f / (float)Mathf.Max(1, opponent.UnforcedErrors);
		ratios[19] = (float)opponent.NetApproaches[0] * 0.8f / (float)Mathf.Max(1, opponent.TotalPoints);
		ratios[20] = (float)opponent.NetApproaches[0] * 0.2f / (float)Mathf.Max(1, opponent.TotalPoints);
		for (int j = 0; j < (int)this.CupSettingsInstance.NbPlayer; j++)
		{
			int index = ((j & 1) == (server & 1)) ? 21 : AchievementBaseId;
			float share = ((int)this.CupSettingsInstance.NbPlayer <= 2) ? 1f : 0.5f;
			CPlayerBnk bank = this.PlayerStates[j].Player2;
			// Adds to slot 21 for the server's side, otherwise to AchievementBaseId; in doubles
			// each player counts half. Example: Skill[10] = 50, Skill[11] = 50 gives 75 / 300 =
			// 0.25.
			ratios[index] += share * (bank.Skill[10] + 25f) / (bank.Skill[10] + bank.Skill[11] * 3f + 100f);
		}
	}

	internal void SendMatchEvent(int team, TournamentScheduler.MatchEvent matchEvent)
	{
		string tStat = "Match_t1";
		string tStat2 = "Match_t2";
		if (this.CupSettingsInstance.Finished)
		{
			// Once the cup is finished the sections swap, so team 0 writes to Match_t2.
			ConfigStore.Swap<string>(ref tStat, ref tStat2);
		}
		ConfigStore.Config.SetDouble((team == 0) ? tStat : tStat2, "Event", (double)((int)matchEvent));
		ConfigStore.Config.SetDouble((team == 0) ? tStat : tStat2, "EventTime", ConfigStore.CurrentTime);
	}
}
