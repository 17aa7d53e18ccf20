/*
 * Advances a tournament simulation by one week, resolves bracket rounds, picks which matches play
 * on a given day, and loads court data. AdvanceWeek is the central path. It records each active
 * player's rankings into a per-year store, updates form, training and booking state, and rolls the
 * calendar into a new year after week 52. It then recomputes reputation and walks the coached
 * players for costs, contracts and milestones, calling UpdatePlayerMilestones for each.
 * ResolveRoundResults moves the winners of the current round forward. GetMatchSlots turns day bit
 * masks into a match range that FindBreakthroughWeek scans, and LoadCourtFactor caches court file
 * data that ApplyCourtFactor spreads across a 43-element array.
 */
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Runs once for each of the player's two competitions. Menus, alerts and achievements need a
	/// human player and silent false, but the rank bookkeeping on Category2 and Age happens either
	/// way.
	/// </summary>
	internal void UpdatePlayerMilestones(int tourNum, bool silent = false)
	{
		Competitor player = this.GetPlayer(tourNum);
		bool human = player.Human && !silent;
		for (int i = 0; i < 2; i++)
		{
			Competition competition = player.Compet[i];
			// The menu below receives 9 plus the value Category2 had before the increment.
			if (this.Calendar.Week == 51 && competition.Rank[0][1].Pos == 0)
			{
				if (human)
				{
					this.OpenMenu(MessageKind.Skill28, -1, i, tourNum, (float)(9 + competition.Category2), 0f, false);
				}
				competition.Category2 += 1;
			}
			if (human && GameSettings.m_Trial && competition.Rank[0][0].Pos < 20)
			{
				this.Alert.Mode = ModeKind.fpp;
				this.Alert.Compet = i;
				this.Alert.Index = tourNum;
			}
			// Walks milestone levels from 6 down to 0. Each level whose rank threshold is beaten
			// for the first time gets its bit set in Age, so several can be newly set in one call.
			// Because the walk descends, reached ends as the lowest of them: if levels 3 and 1
			// both newly qualify, reached is 1.
			int level = 6;
			int reached = -1;
			while (level >= 0)
			{
				if (competition.Rank[0][0].Pos < TournamentScheduler.RankThresholds2[level] && ((int)competition.Age & 1 << level) == 0)
				{
					reached = level;
					competition.Age |= (byte)(1 << level);
				}
				level--;
			}
			if (human && reached != -1)
			{
				// After the loop, level is -1, so this test depends on the trial flag and on
				// Bracket still holding its default.
				if (!GameSettings.m_Trial && this.Bracket == default(Bracket4) && level <= 1)
				{
					if (this.DataSource != null && this.DataSource.IndexOf("MenuData") >= 0)
					{
						this.Bracket = Bracket4.Up;
					}
					// When DataSource does not name "MenuData", Bracket becomes Down and Age is
					// cleared. This wipes the bits set above, but reached still drives the
					// achievement and menu that follow.
					if (this.Bracket == default(Bracket4))
					{
						this.Bracket = Bracket4.Down;
						competition.Age = 0;
					}
				}
				switch ((AchievementSlot)reached)
				{
				case AchievementSlot.fpd:
					// Offsets from eWorldTour by the difficulty, clamped to 0..5.
					if (this.Calendar.Difficulty >= this.Calendar.Temperature && this.Calendar.Pressure <= 1)
					{
						AchievementTracker.dxx(EAchievement.eWorldTour + Mathf.Clamp(this.Calendar.Difficulty, 0, 5));
					}
					break;
				case AchievementSlot.fpe:
					AchievementTracker.dxx(EAchievement.eWorldRa);
					break;
				case AchievementSlot.fpf:
					AchievementTracker.dxx(EAchievement.eWorldMa);
					break;
				case AchievementSlot.fpg:
					AchievementTracker.dxx(EAchievement.eWorldGtx);
					break;
				case AchievementSlot.fph:
					AchievementTracker.dxx(EAchievement.eWorldS7);
					break;
				case AchievementSlot.fpi:
					AchievementTracker.dxx(EAchievement.eWorldDup);
					break;
				case AchievementSlot.fpj:
					AchievementTracker.dxx(EAchievement.eWorldUe);
					break;
				}
				this.OpenMenu(MessageKind.Skill28, -1, i, tourNum, (float)reached, 0f, false);
			}
		}
	}

	internal void AdvanceWeek()
	{
		// These are local copies of the target week and year index. At week 52 the snapshot goes
		// to week 0 of the following year, so StartOffset 3 writes into year index 4.
		int week = this.Calendar.Week;
		int nextYear = this.Calendar.StartOffset;
		if (week == 52)
		{
			week = 0;
			nextYear++;
		}
		// Ranking arrays for a year are created the first time they are needed. The senior list is
		// sized by ActiveCount and the junior list by JuniorCount.
		if (nextYear < TournamentScheduler.MaxYear2 && this.ActivePlayerDb[0][nextYear].Rankings == null)
		{
			this.ActivePlayerDb[0][nextYear].Rankings = global::ArrayFactory.CreateBankYieldArray(this.ActiveCount);
			this.ActivePlayerDb[1][nextYear].Rankings = global::ArrayFactory.CreateBankYieldArray(this.JuniorCount);
		}
		// Counts the junior ranking rows passed so far. The check after this loop needs it to
		// equal the junior array length.
		int index = 0;
		for (int i = 0; i < this.ActiveCount; i++)
		{
			int playerNum = (int)this.ActiveIndices[i];
			CAssert.Check(playerNum != -1, "");
			Competitor player = this.GetPlayer(playerNum);
			CPlayerBnk bank = this.GetPlayerBank(playerNum);
			CAssert.Check((int)bank.TourNum == playerNum, "");
			CAssert.Check((int)player.TourNum == playerNum, "");
			if (player.Human && this.GameMode3 == default(GameMode2) && this.Calendar.Week == 52)
			{
				float training = Mathf.Clamp(ConfigStore.Config.ene("WT_Training", TournamentScheduler.DifficultyCfgLabels[this.Calendar.Difficulty], 1f), 0.1f, 100f);
				// With a training value of 1 and Form 30, this gives floor(20 + 0.25) = 20. Form
				// is capped at 50, so Form 60 gives floor(33.33 + 0.25) = 33. The total is capped
				// at 500.
				training = Mathf.Floor(20f * training * (float)Mathf.Min(50, (int)player.Form) / 30f + 0.25f);
				bank.Skill[35] = Mathf.Min(500f, bank.Skill[35] + training);
			}
			bool decayed = this.ApplyMatchResult(playerNum, false, 2);
			player.Compet[1].IsJunior = (player.Compet[0].IsJunior = false);
			// At the year's last week, the first stats row of both competitions is reset for both
			// j entries.
			if (this.Calendar.Week >= 52)
			{
				int j;
				for (j = 0; j < 2; j++)
				{
					player.Compet[0].Stats[j][0].Reset();
					player.Compet[1].Stats[j][0].Reset();
				}
			}
			if (player.Human)
			{
				if (CGame.TeEnabled)
				{
					if (bank.IsJuniorOnly())
					{
						this.AddEnergy(bank, this.ExtraCount);
					}
				}
				else
				{
					player.Form += 7;
					if (decayed)
					{
						this.ApplyAgeDecay(player.TourNum);
					}
				}
				CoachState.PlayerState state = this.GetZoneCell(player);
				CoachState.PlayerState.TournamentEntry entry = state.Tournaments[this.Calendar.Week];
				// Without AutoRebook, the booking for this week is cleared. With it, a booked
				// tournament that isn't active next year (StartYear + StartOffset + 1) is swapped
				// for the first tournament in the same week and Family that is. The booking is
				// cleared when none is found.
				if (!state.AutoRebook)
				{
					entry.Reset();
				}
				else if (entry.Tournament != -1)
				{
					TournamentInfo info = this.SetCurrentEntry((int)entry.Tournament);
					if (!info.IsActiveYear((int)(this.Calendar.StartYear + this.Calendar.StartOffset + 1)))
					{
						bool found = false;
						if (info.Family != null)
						{
							for (int k = 0; k < (int)this.TournamentCount; k++)
							{
								TournamentInfo other = this.Tournaments[k];
								if ((int)other.Week == (int)info.Week && other.Family == info.Family && other.IsActiveYear((int)(this.Calendar.StartYear + this.Calendar.StartOffset + 1)))
								{
									entry.Tournament = (short)k;
									found = true;
									break;
								}
							}
						}
						if (!found)
						{
							entry.Reset();
						}
					}
				}
				// Wind holds the value stored at the end of the previous call, StartOffset * 52 +
				// Week. StartOffset 1 and Week 3 give 55, so gear is copied into Matches index 54.
				if ((int)this.Calendar.Wind != 0)
				{
					for (int l = 0; l < 2; l++)
					{
						state.Matches[l][(int)(this.Calendar.Wind - 1)].CopyFrom(bank.Gear[l][0]);
					}
				}
				// Rounds Skill[35] to the nearest whole number, never below 0.
				bank.Skill[35] = Mathf.Max(0f, Mathf.Floor(bank.Skill[35] + 0.5f));
			}
			else
			{
				player.Retired = false;
				player.Form = 0;
				if (bank.GetAge(true) >= (int)this.OldAgeEnd)
				{
					bank.ResetPotential(false);
				}
			}
			// TrainingLoad steps one toward zero each week. When it reaches zero it restarts at
			// 13, negated with a 20% chance, so it cycles through roughly 13-week periods of
			// either sign.
			if (player.TrainingLoad > 0)
			{
				player.TrainingLoad -= 1;
			}
			else if (player.TrainingLoad < 0)
			{
				player.TrainingLoad += 1;
			}
			if (player.TrainingLoad == 0)
			{
				player.TrainingLoad = 13;
				if (RandomFloat() < 0.2f)
				{
					player.TrainingLoad = (sbyte)(-player.TrainingLoad);
				}
			}
			if (nextYear < TournamentScheduler.MaxYear2)
			{
				CAssert.Check((int)bank.SpareCounter != -1, "");
				for (int m = 0; m < 2; m++)
				{
					// Senior rows are found through SpareCounter. Junior rows are matched in order
					// through index.
					int slot = (int)bank.SpareCounter;
					RoundSlot roundSlot = this.ActivePlayerDb[m][nextYear];
					if (m == 1)
					{
						// A non-junior that already owns the next junior row only moves index past
						// that row and writes nothing.
						if (!bank.IsJunior())
						{
							if (index >= this.ActivePlayerDb[1][nextYear].Rankings.Length || roundSlot.Rankings[index].Version != playerNum)
							{
								continue;
							}
							index++;
							continue;
						}
						else
						{
							// At week 0 a junior claims the row at index. In other weeks it writes
							// only when that row already carries its number.
							if (index >= this.ActivePlayerDb[1][nextYear].Rankings.Length || (week > 0 && roundSlot.Rankings[index].Version != playerNum))
							{
								continue;
							}
							slot = index++;
						}
					}
					BankSnapshot snapshot = roundSlot.Rankings[slot];
					snapshot.Version = (short)playerNum;
					for (int n = 0; n < 2; n++)
					{
						for (int k = 0; k < 2; k++)
						{
							// For each competition n and ranking kind k, this copies position and
							// points from Gear[n][1] and the rating delta and group from the live
							// rank.
							RankingEntry ranking = snapshot.Groups[week][n][k];
							ranking.Pos = bank.Gear[n][1].Pos[m][k];
							ranking.Points = bank.Gear[n][1].Points[m][k];
							ranking.Rating = player.Compet[n].Rank[m][k].Delta;
							ranking.Seed4 = (sbyte)player.Compet[n].Rank[m][k].Group3;
						}
					}
				}
			}
		}
		CAssert.Check(nextYear >= TournamentScheduler.MaxYear2 || index == this.ActivePlayerDb[1][nextYear].Rankings.Length, "Mismatch Junior Players count between Active List & ActivePlayerDb");
		// For both sides of all 45 slots, fixtures that have a bank and sit at round 0 reload
		// their archived draw.
		for (int side = 0; side < 2; side++)
		{
			for (int slotIndex = 0; slotIndex < 45; slotIndex++)
			{
				Fixture fixture = this.Brackets2[slotIndex][side];
				if ((int)fixture.BnkNum != -1 && (int)fixture.Round == 0)
				{
					this.LoadArchivedDraw(fixture, side);
				}
			}
		}
		this.Calendar.IsLeap = false;
		this.Calendar.Week += 1;
		// Year rollover. Each bracket's matches and 128 team countries are archived under the old
		// StartOffset before it increments. Rounds are then set to -1, the week restarts at 1 and
		// all pairings are reset.
		if (this.Calendar.Week >= 53)
		{
			for (int b = 0; b < 2; b++)
			{
				Bracket2 bracket = this.Brackets[b];
				for (int m = 0; m < (int)bracket.Match.Length; m++)
				{
					bracket.MatchTree[(int)this.Calendar.StartOffset][m].CopyFrom(bracket.Match[m]);
				}
				int team = 0;
				while (team < 128)
				{
					bracket.Indexes[(int)this.Calendar.StartOffset][team] = bracket.Team[team].Country;
					team++;
				}
			}
			this.Brackets[0].Round = -1;
			this.Brackets[1].Round = -1;
			this.Calendar.StartOffset += 1;
			this.Calendar.Week = 1;
			foreach (Pairing[] pairings in this.Pairings)
			{
				foreach (Pairing pairing in pairings)
				{
					pairing.Reset();
				}
			}
			if (GameSettings.m_Trial && (int)this.Calendar.StartOffset >= 2)
			{
				this.Alert.Mode = ModeKind.fpr;
				this.Alert.Compet = -1;
				this.Alert.Index = this.FindTourNumber(0, -1);
			}
		}
		if (this.Calendar.Week == 52)
		{
			this.AdvanceSeason(MatchStage.Opening, -1);
		}
		this.RunSeason(RankPhase.Shown);
		// This is the reputation floor W1 / (2 * ActiveCount + W2), applied after each update.
		float minReputation = this.ReputationWeights[1] / ((float)(this.ActiveCount * 2) + this.ReputationWeights[2]);
		for (int c = 0; c < 2; c++)
		{
			float scale = (c != 1) ? 1f : this.ReputationWeights[4];
			for (int i = 0; i < this.ActiveCount; i++)
			{
				int playerNum = (int)this.ActiveIndices[i];
				CAssert.Check(playerNum != -1, "");
				Competition competition = this.GetPlayer(playerNum).Compet[c];
				// BestRank keeps the lowest position seen.
				if (competition.Rank[0][0].Pos < competition.BestRank)
				{
					competition.BestRank = competition.Rank[0][0].Pos;
				}
				float rankRoot = Mathf.Sqrt((float)(competition.Rank[0][0].Pos + 2) * 0.5f);
				int divisor = competition.Rank[0][0].Pos + (int)this.ReputationWeights[2];
				if (competition.Rank[0][0].Delta > 0)
				{
					divisor += competition.Rank[0][0].Delta;
				}
				// Reputation first decays by W0. It then gains W1 / ((Pos + BestRank) / 2 + W2),
				// plus a delta term Delta * W3 / (sqrt((Pos + 2) / 2) * divisor), where the
				// divisor includes Delta only when Delta is positive. For Pos 10, BestRank 4 and
				// Delta 0, the gain is W1 / (7 + W2), times W4 for the second competition.
				competition.Reputation = competition.Reputation * this.ReputationWeights[0] + (this.ReputationWeights[1] / ((float)(competition.Rank[0][0].Pos + (int)competition.BestRank) * 0.5f + this.ReputationWeights[2]) + (float)competition.Rank[0][0].Delta * this.ReputationWeights[3] / (rankRoot * (float)divisor)) * scale;
				competition.Reputation = Mathf.Max(competition.Reputation, minReputation);
			}
		}
		CoachState coach = this.Teams[this.CurrentTeamIndex];
		coach.SettleAllPayments();
		if (this.Calendar.Week == 52)
		{
			AchievementTracker.dyf(EAchievementStat.EReputationSum, 1, true);
		}
		// Players outside the human seats get milestone updates here. Coached players get theirs
		// in the loop below.
		for (int i = 0; i < this.ActiveCount; i++)
		{
			int tourNum = (int)this.ActiveIndices[i];
			CAssert.Check(tourNum != -1, "");
			if (!this.IsHumanSeat(tourNum))
			{
				this.UpdatePlayerMilestones(tourNum, false);
			}
		}
		float progress = 0f;
		float reputationChange = 0f;
		float reputationSum = 0f;
		index = 0;
		// When a contract is closed, index is stepped back, so the next pass reads the same list
		// position again.
		while (index < this.PlayerCount2)
		{
			int tourNum = this.FindTourNumber(index, -1);
			this.AssignSponsor(tourNum);
			this.SettleFinances(tourNum);
			this.UpdatePlayerMilestones(tourNum, false);
			this.OpenMenu(MessageKind.Skill9, -1, 0, tourNum, 0f, 0f, false);
			Competitor coached = this.GetPlayer(tourNum);
			CoachState.PlayerState coachedState = this.GetZoneCell(coached);
			float reputation = this.GetCompetitionReputation(coached);
			// reputationChange sums the change from last week's Confidence. Progress compares
			// against Value and weighs losses harder: a gain of 4 adds 0.5, while a loss of 4
			// subtracts 2.
			reputationChange += reputation - coachedState.Confidence;
			coachedState.Confidence = reputation;
			float gain = reputation - coachedState.Value;
			progress += (gain < 0f) ? (-Mathf.Sqrt(-gain)) : (Mathf.Sqrt(gain) * 0.25f);
			reputationSum += reputation;
			coachedState.Bonus = 0;
			CPlayerBnk coachedBank = this.GetPlayerBank(tourNum);
			// The first coached player gets UpdateFatigue, and every other coached player gets
			// ResetPotential.
			if (index != 0)
			{
				coachedBank.ResetPotential(false);
			}
			else
			{
				coachedBank.UpdateFatigue(false);
			}
			this.UpdatePlayerCondition(tourNum);
			this.ProcessSeasonEnd(tourNum);
			if (coachedBank.IsJunior() && this.Calendar.Week > 0)
			{
				// The yearly cost is charged weekly as yearlyCost / 52, with week 1 taking the
				// remainder. For 1000, that is 19 a week and 31 in week 1, so 31 + 51 * 19 = 1000.
				int yearlyCost = this.BaseBonus + (coachedBank.GetAge(false) - 14) * this.BonusStep;
				if (this.Calendar.Week == 1 && !CGame.TeEnabled)
				{
					this.OpenMenu(MessageKind.Skill42, -1, -1, tourNum, 0f, (float)yearlyCost, false);
				}
				int weeklyCost = yearlyCost / 52;
				if (this.Calendar.Week != 1)
				{
					this.ChargeCash(coachedState, ActionType.ewx, -weeklyCost);
				}
				else
				{
					this.ChargeCash(coachedState, ActionType.ewx, -(yearlyCost - weeklyCost * 51));
				}
			}
			// Counts contracts in the 31 coach slots that point at this player's SlotIndex. A
			// contract counts with Weights[0] when its primary link is exw, otherwise with
			// Weights[1] when its secondary link is exw. Any other contract is skipped uncounted.
			float maxWeight = 0f;
			int links = 0;
			for (int s = 0; s < 31; s++)
			{
				CoachState.Slot coachSlot = coach.Slots[s];
				if ((int)coachSlot.Num != -1)
				{
					Contract contract = this.Teams2[(int)coachSlot.Num];
					if ((int)coachSlot.SlotIndex == (int)coachedState.SlotIndex)
					{
						if (contract.PrimaryLink == CoachGrade.exw)
						{
							maxWeight = Mathf.Max(maxWeight, contract.Weights[0]);
						}
						else
						{
							if (contract.SecondaryLink != CoachGrade.exw)
							{
								continue;
							}
							maxWeight = Mathf.Max(maxWeight, contract.Weights[1]);
						}
						links++;
					}
				}
			}
			if (links != 0)
			{
				float weightLimit = maxWeight / 20f;
				float factor = 1f;
				// factor is 1 + 1/2 + 1/4 and so on, over links - 1 terms, so 3 links give 1.75.
				for (int l = 1; l < links; l++)
				{
					factor += 1f / ((float)(1 << l));
				}
				coachedState.Weight = Mathf.Min(weightLimit, coachedState.Weight + factor * 2f / 52f);
				coachedState.Reach = Mathf.Min(maxWeight, coachedState.Reach + maxWeight * factor * 2f / 52f);
			}
			else
			{
				// Without links, Weight and Reach fall by 3/52 and 1/52 per week, down to 0.
				coachedState.Weight = Mathf.Max(0f, coachedState.Weight - 0.057692308f);
				coachedState.Reach = Mathf.Max(0f, coachedState.Reach - 0.01923077f);
			}
			// Ranking counts down, skipping the first coached player. At 0 a Skill32 menu opens.
			// Otherwise, each week spent ranked worse than DropRank in the goal competition counts
			// up, and reaching the configured MaxDropWeek (default 6) closes the contract. A week
			// inside the rank resets the count.
			if ((int)coachedState.Ranking != 0 && index != 0)
			{
				coachedState.Ranking -= 1;
				if (coachedState.Ranking == 0)
				{
					this.OpenMenu(MessageKind.Skill32, -1, -1, tourNum, 0f, 0f, false);
				}
				else if ((int)coached.Compet[(int)coachedState.GoalCompet].Rank[(int)coachedState.GoalTour][0].Pos > (int)coachedState.DropRank)
				{
					coachedState.NbWeekUnderDropRank += 1;
					if (coachedState.NbWeekUnderDropRank >= ConfigStore.Config.enb("Coach", "MaxDropWeek", 6, true))
					{
						this.Teams[this.CurrentTeamIndex].RecordSlot += 1;
						this.CloseContract(tourNum, CareerResult.fdh);
						this.OpenMenu(MessageKind.Skill32, -1, -1, tourNum, 1f, 0f, false);
						index--;
					}
					else
					{
						this.OpenMenu(MessageKind.Skill33, -1, -1, tourNum, 0f, 0f, false);
					}
				}
				else
				{
					coachedState.NbWeekUnderDropRank = 0;
				}
			}
			index++;
		}
		// Each of the 16 boards with a nonzero countdown decays by the same weekly rates. Its
		// player's Promoted flag clears when the countdown hits 0.
		for (int i = 0; i < 16; i++)
		{
			BoardDisplay board = this.Agendas[i];
			if ((int)board.Index != 0)
			{
				board.Scale = Mathf.Max(0f, board.Scale - 0.057692308f);
				board.Bias = Mathf.Max(0f, board.Bias - 0.01923077f);
				board.Index -= 1;
				if (board.Index == 0)
				{
					this.GetPlayer(board.TourNum).Promoted = false;
				}
			}
		}
		float playerRoot = Mathf.Sqrt((float)this.PlayerCount2);
		// The coach value decays by W9. It then gains the change and sum totals, each divided by
		// the square root of the coached count. Progress is added only when it is negative.
		coach.StartReputation *= this.ReputationWeights[9];
		coach.StartReputation += reputationChange * this.ReputationWeights[10] / playerRoot;
		coach.StartReputation += reputationSum * this.ReputationWeights[11] / playerRoot;
		if (progress < 0f)
		{
			coach.StartReputation += progress * this.ReputationWeights[12] / playerRoot;
		}
		coach.Fatigue += coach.StartReputation * 0.001f * ConfigStore.Config.ene("Coach", TournamentScheduler.CoachDifficultyKeys[(int)this.Calendar.Difficulty], 1f);
		coach.MinWeeklyRecruits++;
		// Clears the per-week state before the new week is shown.
		for (int i = 0; i < 2; i++)
		{
			this.TourFixtures[i].Year = -1;
		}
		foreach (Deadline deadline in this.Deadlines)
		{
			deadline.Reset();
		}
		foreach (ChampionPath path in this.Calendars)
		{
			path.Reset();
		}
		this.ProgressIndex = 0;
		this.PhaseIndex = -1;
		this.Calendar.ResetShownWeek();
		this.Calendar.ShownYear = (ushort)(this.Calendar.StartYear + this.Calendar.StartOffset);
		// For example, StartOffset 2 and Week 5 store 109. The next call reads this value.
		this.Calendar.Wind = (ushort)((int)this.Calendar.StartOffset * 52 + (int)this.Calendar.Week);
		this.SaveCounters();
		// In week 2, each contract starting this shown year is announced with its position among
		// contracts that start on or before that year.
		if (this.Calendar.Week == 2)
		{
			int contractIndex = 0;
			for (int i = 0; i < this.ContractCount; i++)
			{
				Contract contract = this.Teams2[i];
				if ((int)contract.FromYear <= (int)this.Calendar.ShownYear)
				{
					if ((int)contract.FromYear == (int)this.Calendar.ShownYear && !CGame.TeEnabled)
					{
						this.OpenMenu(MessageKind.Skill43, -1, -1, -1, (float)contractIndex, 0f, false);
					}
					contractIndex++;
				}
			}
		}
	}

	/// <summary>
	/// Side 1 only clears its outcome. For side 0, the current round's matches are resolved,
	/// winners are placed into the next round, and Round is decremented.
	/// </summary>
	internal bool ResolveRoundResults(int slot, int side)
	{
		Fixture fixture = this.Brackets2[slot][side];
		Bracket2 bracket = this.Brackets[fixture.Qualif ? 1 : 0];
		bracket.Outcomes[side] = Bracket2.BracketState.Unknown;
		if (side == 1)
		{
			return true;
		}
		int first = (int)bracket.Rounds[(int)bracket.NbRound - (int)bracket.Round];
		int next = (int)bracket.Rounds[(int)bracket.NbRound - (int)bracket.Round + 1];
		// Match count halves each round: Phase 128 with NbRound 7 gives 64 matches at Round 7 and
		// 32 at Round 6.
		int matchCount = (int)bracket.Phase >> (int)bracket.NbRound - (int)bracket.Round + 1;
		int j = 0;
		while (j < matchCount)
		{
			Match2 match = bracket.Match[j + first];
			int winner = (int)match.Player[0];
			int loser = (int)match.Player[1];
			// A player of -2 is a bye, so the opponent wins and the score is set to -1. Otherwise
			// the higher first score wins. After the swap, winner and loser always hold the actual
			// winner and loser.
			if (loser == -2)
			{
				match.Winner = 0;
				match.Score[0][0] = -1;
			}
			else if (winner == -2)
			{
				match.Winner = 1;
				ConfigStore.dzi<int>(ref winner, ref loser);
				match.Score[0][0] = -1;
			}
			else
			{
				if (match.Score[0][0] < match.Score[0][1])
				{
					match.Winner = 1;
					ConfigStore.dzi<int>(ref winner, ref loser);
				}
				else
				{
					match.Winner = 0;
				}
				CAssert.Check(match.Score[0][1] != match.Score[0][2], "");
			}
			Bracket2.TeamEntry winnerTeam = bracket.Team[Mathf.Max(0, winner)];
			Bracket2.TeamEntry loserTeam = bracket.Team[Mathf.Max(0, loser)];
			// Match j feeds next-round match j/2 in seat j&1, so j = 5 goes to next + 2, seat 1.
			bracket.Match[next + (j >> 1)].Player[j & 1] = (short)winner;
			for (int k = 0; k < 4; k++)
			{
				// Team members 0–1 are handled in competition 0 and members 2–3 in competition 1.
				// The winner is passed a round only after round 1.
				int compet = (k >= 2) ? 1 : 0;
				int round = (bracket.Round > 1) ? ((int)bracket.Round) : 0;
				if (winner != -2)
				{
					this.EliminatePlayer(winnerTeam.Player[k], compet, round, round != 0, false, false);
				}
				if (loser != -2)
				{
					this.EliminatePlayer(loserTeam.Player[k], compet, (int)bracket.Round, false, false, false);
				}
			}
			// In the final round, coached players entered in a Tie-category tournament are
			// notified by country. For qualifying, the winning and losing countries each get at
			// most one message. For the main draw, only the first matching winner-country player
			// is told, and the break ends the player scan.
			if (bracket.Round == 1)
			{
				bool winnerAnnounced = false;
				bool loserAnnounced = false;
				for (int l = 0; l < (int)this.PlayerCount2; l++)
				{
					Competitor player = this.GetPlayerAt(l, -1);
					CPlayerBnk bank = this.GetBankAt(l, -1);
					if ((int)player.Rating != -1 && this.Categories[(int)this.Tournaments[(int)player.Rating].Category].LevelInfo == CategoryKind.Tie)
					{
						if (fixture.Qualif)
						{
							if (winner != -2 && (int)bank.Country == (int)winnerTeam.Country)
							{
								if (!winnerAnnounced)
								{
									this.OpenMenu(MessageKind.Skill11, slot, side, bank.TourNum, 0f, 0f, false);
									winnerAnnounced = true;
								}
							}
							else if (loser != -2 && (int)bank.Country == (int)loserTeam.Country && !loserAnnounced)
							{
								this.OpenMenu(MessageKind.Skill12, slot, side, bank.TourNum, 0f, 0f, false);
								loserAnnounced = true;
							}
						}
						else if ((int)bank.Country == (int)winnerTeam.Country)
						{
							this.OpenMenu(MessageKind.Skill1, slot, side, bank.TourNum, 0f, 0f, false);
							break;
						}
					}
				}
			}
			j++;
		}
		bracket.Round -= 1;
		return true;
	}

	/// <summary>
	/// Numbers above 510 give a center-court name offset from 510, and numbers above the base count
	/// (default 4) give a custom name offset from that count. For example, 3 gives "Court03/", 6
	/// gives "CustomCourt02/" and 512 gives "CoachCenterCourt02/".
	/// </summary>
	internal string GetCourtName(int court)
	{
        string text;
		if (court >= 510)
		{
			text = "CoachCenterCourt";
			court -= 510;
		}
		else
		{
			int baseCourts = ConfigStore.Config.enb("Intern", "AutoNbBaseCourt", 4, true);
			if (court > baseCourts)
			{
				text = "CustomCourt";
				court -= baseCourts;
			}
			else
			{
				text = "Court";
			}
		}
		return text + court.ToString("D2") + "/";
	}

	/// <summary>
	/// Sets first and last to a full, half or empty match range for one day (1–7) of the fixture's
	/// schedule. Slots from 45 up come from AltSlots.
	/// </summary>
	internal void GetMatchSlots(int slot, int side, out int first, out int last, int day)
	{
		Fixture fixture = (slot < 45) ? this.Brackets2[slot][side] : this.AltSlots[slot - 45][side];
		TournamentInfo info = this.SetCurrentEntry((int)fixture.BnkNum);
		CategoryInfo category = this.Categories[(int)info.Category];
		long firstMask = 0L;
		long lastMask = 0L;
		first = 0;
		last = (int)fixture.NbMatch;
		int weekShift = fixture.Qualif ? 1 : 0;
		// Ties are single-round and use side-specific masks without the qualifying week shift.
		if (category.LevelInfo == CategoryKind.Tie)
		{
			CAssert.Check((int)fixture.NbRound == 1, "");
			firstMask = TournamentScheduler.RoundOneMasks[side * 2];
			lastMask = TournamentScheduler.RoundOneMasks[1 + side * 2];
			weekShift = 0;
		}
		else if (category.LevelInfo == CategoryKind.Walkover)
		{
			CAssert.Check((int)info.NbRound[side] <= 6, "");
			firstMask = TournamentScheduler.FirstRoundMasks[0];
			lastMask = TournamentScheduler.FirstRoundMasks[1];
		}
		else
		{
			int maxRounds = fixture.Qualif ? Mathf.Max((int)category.Qualif[0].NbRound, (int)category.Qualif[1].NbRound) : Mathf.Max((int)info.NbRound[0], (int)info.NbRound[1]);
			int roundIndex = (int)fixture.NbRound - 1;
			CAssert.Check(roundIndex < 7, "");
			// Short events, or the last round of a long one, use the single-elimination table,
			// shifted one row for 96-player draws. Earlier rounds of events longer than 6 rounds
			// use the long table at roundIndex - 5, floored at 0.
			if (maxRounds <= 6 || roundIndex == maxRounds - 1)
			{
				if (Mathf.Max((int)info.Draw[0], (int)info.Draw[1]) == 96)
				{
					roundIndex++;
				}
				firstMask = TournamentScheduler.SingleElimMasks[roundIndex, 0];
				lastMask = TournamentScheduler.SingleElimMasks[roundIndex, 1];
			}
			else
			{
				roundIndex = Mathf.Max(0, roundIndex + 1 - 6);
				firstMask = TournamentScheduler.LongRoundMasks[roundIndex, 0];
				lastMask = TournamentScheduler.LongRoundMasks[roundIndex, 1];
			}
		}
		int qualif = fixture.Qualif ? 1 : 0;
		if (category.RankHistory[(int)side, qualif, 0] != 0L)
		{
			bool valid = true;
			// The category's own masks replace the defaults only when both have at least NbRound
			// nonzero nibbles. The check covers 14 nibbles (two weeks) for up to 6 rounds,
			// otherwise 7.
			long limit = ((int)fixture.NbRound <= 6) ? 72057594037927935L : 268435455L;
			for (int i = 0; i < 2; i++)
			{
				long mask = category.RankHistory[(int)side, qualif, i];
				int days = 0;
				long nibble = 15L;
				while (nibble <= limit)
				{
					if ((nibble & mask) != 0L)
					{
						days++;
					}
					nibble <<= 4;
				}
				if (days < (int)fixture.NbRound)
				{
					valid = false;
					break;
				}
			}
			if (valid)
			{
				firstMask = category.RankHistory[(int)side, qualif, 0];
				lastMask = category.RankHistory[(int)side, qualif, 1];
			}
		}
		// Each day takes 4 bits, and 7 days make a week, counted from the tournament's week plus
		// the qualifying shift. Day 3 in week offset 1 reads bit 36. A set first-mask bit starts
		// the range at 0 rather than half, and a set last-mask bit ends it at NbMatch rather than
		// half.
		int bit = 4 * (day - 1 + 7 * FixedMath.dbb((int)(this.Calendar.Week - info.Week) + weekShift, 52));
        if ((firstMask >> bit & 1L) != 0L) {
            first = 0;
        } else {
            first = (int)(fixture.NbMatch >> 1);
        }
		if ((lastMask >> bit & 1L) != 0L)
		{
			last = (int)fixture.NbMatch;
			return;
		}
		last = (int)(fixture.NbMatch >> 1);
	}

	/// <summary>
	/// Returns the first day, 1 to 7, whose range is non-empty, or 7 when none is.
	/// </summary>
	internal int FindBreakthroughWeek(int slot, int side)
	{
		for (int i = 1; i <= 7; i++)
		{
			int first;
			int last;
			this.GetMatchSlots(slot, side, out first, out last, i);
			if (first < last)
			{
				return i;
			}
		}
		return 7;
	}

	internal Court GetCourtSurface(int court, int stadium)
	{
		// The court index is clamped to 0..519. An indoor stadium turns every surface except the
		// default and fbv into iq.
		Court surface = (Court)CGame.WorldTour.CourtTypes[Mathf.Clamp(court, 0, 519)];
		if (this.IsStadiumIndoor(stadium) && surface != default(Court) && surface != Court.fbv)
		{
			return Court.iq;
		}
		return surface;
	}

	/// <summary>
	/// A CourtTypes entry of -1 marks a court not yet loaded. Its ini file is then read, for
	/// example "Courts/Court01/Court.Ini" for court 0. The file factor is cached, clamped to ±1,
	/// and the type is cached, clamped to 0..4. A caller factor within ±1 is returned instead of
	/// the cached one. The default of 2 returns the cached factor.
	/// </summary>
	internal float LoadCourtFactor(int court, float[] factors = null, float factor = 2f)
	{
		court = Mathf.Min(this.CourtTypes.Length - 1, court);
		float value;
		if (this.CourtTypes[court] == -1)
		{
			IniFile ini = new IniFile("Courts/" + this.GetCourtName(court + 1) + "Court.Ini", false, false);
			this.CourtFactors[court] = Mathf.Clamp(ini.ene("Physics", CPlayerBnk.dxm[42], 0f), -1f, 1f);
			if (Mathf.Abs(factor) <= 1f)
			{
				value = factor;
			}
			else
			{
				value = this.CourtFactors[court];
			}
			court = Mathf.Min(court, 519);
			CAssert.Check(ini.bzr.clc() > 0 || court >= 9, "");
			this.CourtTypes[court] = (sbyte)(ini.enb("Physics", "Type", (ini.emu() != null) ? (court + 1) : 1, true) - 1);
			CAssert.Check((int)this.CourtTypes[court] >= 0 && (int)this.CourtTypes[court] <= 4 || GameSettings.m_Modded, "");
			this.CourtTypes[court] = (sbyte)Mathf.Clamp((int)this.CourtTypes[court], 0, 4);
		}
		else
		{
			value = this.CourtFactors[court];
		}
		if (factors != null)
		{
			this.ApplyCourtFactor(factors, value);
		}
		return value;
	}

	/// <summary>
	/// factors needs at least 43 entries, and the factor is stored at index 42. Row 0 of the table
	/// is used for negative factors.
	/// </summary>
	internal void ApplyCourtFactor(float[] factors, float factor)
	{
		factors[42] = factor;
		int row = (factors[42] < 0f) ? 0 : 1;
		for (int i = 0; i < 42; i++)
		{
			if (i == 6 || i == 7 || i == 8 || i == 9)
			{
				// Entries 6–9 blend linearly from 1 toward the table value, so a table value of
				// 1.5 with a factor of 0.5 gives 1.25.
				factors[i] = 1f * (1f - Mathf.Abs(factors[42])) + this.CourtAdjustTable[row, i] * Mathf.Abs(factors[42]);
			}
			else if (this.CourtAdjustTable[row, i] > -1f)
			{
				factors[i] = this.CourtAdjustTable[row, i] * Mathf.Abs(factors[42]);
			}
			else
			{
				// Table values at or below -1 use a reciprocal form: -2 with a factor of 0.5 gives
				// -1 / (1 - 0.25) = -1.333.
				float scaled = 1f / -this.CourtAdjustTable[row, i];
				scaled = 1f - scaled * Mathf.Abs(factors[42]);
				factors[i] = -1f / scaled;
			}
		}
	}
}
