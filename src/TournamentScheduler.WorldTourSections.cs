/*
 * Moves World Tour state between the scheduler and ConfigStore.Config sections named by a prefix
 * plus a one-based seat character, such as "WorldTour_p1". SaveMatchScores records set, tie-break
 * and per-player match values. LoadWorldTour reads human players' saved choices back and relinks
 * doubles partners, while SaveWorldTour writes the full per-seat sections plus shared WT_Intern
 * values such as training warnings and the shown date. SaveTournamentLimits, SavePartnerStatus and
 * IsBusyForMatch serve SaveWorldTour. The Apply methods take their arguments from a ScriptHost
 * call and fill a named section. Load and save both set SaveKeyPrefix, which SaveMatchScores later
 * uses to name player sections.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Raises a player's Focus by amount scaled by that player's own Baseline; with amount 0.5 and
	/// Baseline 20, Focus rises by 10.
	/// </summary>
	private void AddStress(int playerIndex, float amount)
	{
		this.PlayerStates[playerIndex].Focus += amount * this.PlayerStates[playerIndex].Baseline;
		// When Compet is 1, the state two slots further on is raised the same way, scaled by its
		// own Baseline, so playerIndex must leave room for index + 2.
		if (this.CupSettingsInstance.Compet == 1)
		{
			this.PlayerStates[playerIndex + 2].Focus += amount * this.PlayerStates[playerIndex + 2].Baseline;
		}
	}

	/// <summary>
	/// Writes the score of every set up to the current one (Season is used as the current set
	/// index) into two team sections, then per-player energy, stress and form into prefix sections.
	/// hideCpuForm zeroes FormOfDay for non-human players.
	/// </summary>
	internal void SaveMatchScores(Match2 match, bool hideCpuForm = false)
	{
		string key = "Match_t1";
		string key2 = "Match_t2";
		bool pointByPoint = ConfigStore.Config.ena("WT_Static", "PointByPoint", false);
		if (this.CupSettingsInstance.Finished)
		{
			// When the cup is finished, both team key names are passed by reference to dzi before
			// any value is written, so the order of the two team sections can change.
			ConfigStore.dzi<string>(ref key, ref key2);
		}
		ConfigStore.Config.eng("WT_Intern", "InTie", this.CupSettingsInstance.Year2 != 0);
		ConfigStore.Config.eni("WT_Intern", "InSet", (double)this.CupSettingsInstance.Season);
		// The loop is inclusive, so Season 2 writes SetA, SetB and SetC; each set letter comes
		// from 65 + i.
		for (int i = 0; i <= (int)this.CupSettingsInstance.Season; i++)
		{
			string section = "Set" + ((char)(65 + i)).ToString();
			string tieSection = "SetTie" + ((char)(65 + i)).ToString();
			string scoreKey = Localizer.dlr(section);
			ConfigStore.Config.eni(key, scoreKey, (double)match.Score[i][0]);
			ConfigStore.Config.eni(key2, scoreKey, (double)match.Score[i][1]);
			scoreKey = Localizer.dlr(tieSection);
			int tieScore = (int)match.Score[i][2];
			// For the current set while Year2 is non-zero, the running tie score is taken from the
			// cup's Score pair rather than from the match table.
			if (i == (int)this.CupSettingsInstance.Season && this.CupSettingsInstance.Year2 != 0)
			{
				ConfigStore.Config.eni(key, scoreKey, (double)this.CupSettingsInstance.Score[0]);
				ConfigStore.Config.eni(key2, scoreKey, (double)this.CupSettingsInstance.Score[1]);
			}
			else if (tieScore != -1 && i < (int)this.CupSettingsInstance.Season)
			{
				ConfigStore.Config.eni((match.Score[i][0] < match.Score[i][1]) ? key : key2, scoreKey, (double)tieScore);
				ConfigStore.Config.eni((match.Score[i][0] > match.Score[i][1]) ? key : key2, scoreKey, -1.0);
			}
			else
			{
				ConfigStore.Config.eni(key, scoreKey, -1.0);
				ConfigStore.Config.eni(key2, scoreKey, -1.0);
			}
			// In point-by-point mode the live game score is added only once, on the last pass of
			// the loop.
			if (pointByPoint && i == (int)this.CupSettingsInstance.Season)
			{
				ConfigStore.Config.eni(key, "GameScore", (double)this.CupSettingsInstance.Score[0]);
				ConfigStore.Config.eni(key2, "GameScore", (double)this.CupSettingsInstance.Score[1]);
			}
		}
		for (int j = 0; j < this.CupSettingsInstance.NbPlayer; j++)
		{
			// The seat digit is '1' + j, but XOR with 1 swaps neighbouring seats when the cup is
			// finished, so j 0 writes "_p2", j 1 writes "_p1", j 2 writes "_p4" and j 3 writes
			// "_p3".
			string playerSection = this.SaveKeyPrefix + "_p" + ((char)(49 + (j ^ (this.CupSettingsInstance.Finished ? 1 : 0)))).ToString();
			Competitor competitor = this.GetPlayer(this.PlayerStates[j].Player2.TourNum);
			this.PlayerStates[j].Player2.WriteConfig(playerSection, CPlayerBnk.SaveMode.Default, false);
			ConfigStore.Config.eni(playerSection, "Style", (double)(byte)this.GetPlayerBank(this.PlayerStates[j].Player2.TourNum).Style);
			// Energy is Stamina times Power as a percentage plus 0.025, capped at 100; Stamina 0.8
			// and Power 0.9 give 72.025.
			ConfigStore.Config.eni(playerSection, "Energy", (double)Mathf.Min(100f, this.PlayerStates[j].Stamina * this.PlayerStates[j].Power * 100f + 0.025f));
			ConfigStore.Config.eni(playerSection, "Stress", (double)Mathf.Clamp(this.PlayerStates[j].Focus, 0f, 100f));
			// FormOfDay is Speed as a rounded percentage, so 0.734 gives 73; it is 0 only when
			// hiding CPU form for a non-human player.
			ConfigStore.Config.eni(playerSection, "FormOfDay", (double)((!hideCpuForm || competitor.Human) ? Mathf.Round(this.PlayerStates[j].Speed * 100f) : 0f));
			ConfigStore.Config.eng(playerSection, "Human", competitor.Human);
			if (competitor.Human)
			{
				CoachState.PlayerState state = this.GetZoneCell(competitor);
				ConfigStore.Config.eni(playerSection, "MatchTactic", (double)((byte)state.MatchTactic));
				ConfigStore.Config.eni(playerSection, "EnergyMode", (double)state.EnergyMode);
				ConfigStore.Config.eni(playerSection, "XpBoostBonus", (double)this.PlayerStates[j].Endurance);
				// MalusTactic is the shortfall of Agility from 1 in tenths of a percent, rounded,
				// then divided by 10; Agility 0.8763 gives 123.7 + 0.5, rounded to 124, stored as
				// 12.4.
				ConfigStore.Config.eni(playerSection, "MalusTactic", (double)(Mathf.RoundToInt((1f - this.PlayerStates[j].Agility) * 1000f + 0.5f) / 10f));
			}
		}
	}

	/// <summary>
	/// Reads back the per-seat sections written by SaveWorldTour for each seat whose MatchPlayerIds
	/// entry is not -1, and applies human players' settings, training surface, junior plans and
	/// partner choice. It then loads the tour difficulty. reloadOnly skips the junior plan and
	/// every partner re-entry or unlinking side effect.
	/// </summary>
	internal void LoadWorldTour(bool reloadOnly = false, string prefix = "WorldTour")
	{
		// DayFlags is passed to ckh before the loop; during the loop a seat's flag is set when its
		// partner is taken or dropped, and a flagged seat later in the loop ignores its saved
		// partner.
		ArrayUtil.ckh<bool>(this.DayFlags);
		this.SaveKeyPrefix = prefix;
		this.IsFinished = ConfigStore.Config.ena("WT_Sav", "NbSet_qn", true);
		for (int i = 0; i < this.PlayerCount2; i++)
		{
			int tourNum = (int)this.MatchPlayerIds[i];
			if (tourNum != -1)
			{
				Competitor competitor = this.GetPlayer(tourNum);
				if (!competitor.Human)
				{
					// A CPU player may sit in a seat only when CPU matches are shown or more than
					// one seat is in use.
					CAssert.Check(ConfigStore.Config.ena("CpuMatch", "View", false) && ConfigStore.Config.ena("WT_Intern", "ShowMatch", false) || this.PlayerCount2 > 1, "");
				}
				else
				{
					// A human's Morale is used as its seat index, so the seat lookup must give
					// back the same tour number.
					CAssert.Check(tourNum == (int)this.GetPlayerAt(competitor.Morale, -1).TourNum, "");
					CPlayerBnk bank = this.GetPlayerBank(tourNum);
					CoachState.PlayerState state = this.GetZoneCell(competitor);
					string section = prefix + "_p" + ((char)(49 + i)).ToString();
					// The name is kept before loading so that display names are refreshed only
					// when the loaded name differs.
					string previousName = bank.Name;
					IniFile.CSection iniSection = ConfigStore.Config.emr(section, true, false);
					bank.Load(section, reloadOnly);
					bank.LoadOutfits(section, false);
					state.Settings.Load(section);
					CAssert.Check(bank.Name.Length > 0 || !(i < this.PlayerCount2), "Player Corrupted");
					if (bank.Name != previousName)
					{
						bank.RefreshNames(true);
					}
					state.DoQualif = (global::EntryPhase)iniSection.emc("DoQualif", 1, true);
					// The saved surface passes through EncodeSkill before comparison, matching the
					// DecodeSkill applied when SaveWorldTour writes TrainingSurface.
					int surface = CoachState.EncodeSkill(iniSection.emc("TrainingSurface", (int)competitor.TrainingSurface, true));
					if (surface != (int)competitor.TrainingSurface)
					{
						competitor.TrainingSurface = (short)surface;
						// A changed surface resets the fatigue state from LoadCourtFactor, and a
						// player in the coach center also moves Position to that surface.
						this.SetFatigueState(competitor, this.LoadCourtFactor((int)competitor.TrainingSurface, null, 2f));
						if (competitor.InCoachCenter)
						{
							state.Position = surface;
						}
					}
					if (bank.Junior && !reloadOnly)
					{
						state.Drive = iniSection.eme("JuniorTopspin", 5f, true);
						state.Coins = iniSection.emc("JuniorRestDay", 3, true);
						// Four junior plan entries are read from parallel key tables; an entry
						// whose kind is ezf is left unchanged.
						for (int j = 0; j < 4; j++)
						{
							global::ActivityKind kind = (global::ActivityKind)iniSection.emc(TournamentScheduler.JuniorSkillKeys[j], 0, true);
							if (kind != global::ActivityKind.ezf)
							{
								CoachState.PlayerState.ShotPlan plan = state.ShotPlans[j];
								plan.Direction = kind;
								plan.Placement = (global::ActivityArea)iniSection.emc(TournamentScheduler.JuniorTacticKeys[j], 0, true);
								plan.Intensity = (global::ActivityFocus)iniSection.emc(TournamentScheduler.JuniorModeKeys[j], 0, true);
							}
						}
					}
					// A forfeit already set in memory is kept, and only a zero forfeit takes the
					// saved value.
					if ((int)state.Forfeit == 0)
					{
						state.Forfeit = (ForfeitKind)iniSection.emc("Forfeit", 0, true);
					}
					state.AutoRebook = iniSection.emb("AutoRebook", false);
					state.RecoveryRate = iniSection.emc("TrnFilterLow", bank.IsJunior() ? 8 : 8, true);
					state.BonusLevel = iniSection.emc("TrnFilterHigh", 0, true);
					int tournament = this.ResolveTournament(competitor, false, false);
					// Saved partner, with -1 meaning none; a seat flagged earlier in this pass is
					// forced to -1 so it drops its partner.
					int partner = iniSection.emc("Partner", -1, true);
					if (this.DayFlags[i])
					{
						partner = -1;
					}
					// On a change, the old link is broken first, then the new partner's existing
					// link, and only then are both sides of the new pair set, so no player ends up
					// paired twice.
					if (partner != (int)competitor.Partner[1])
					{
						state.PartnerChanged = true;
						if (competitor.Partner[1] != -1 && !reloadOnly)
						{
							if (this.IsHumanSeat((int)competitor.Partner[1]))
							{
								this.MergeEntryFlags((int)competitor.Partner[1], -1);
								// The former partner's seat, found through its Morale, is flagged
								// so that its own saved partner is ignored if that seat is read
								// later in this loop.
								this.DayFlags[(int)this.GetPlayer((int)competitor.Partner[1]).Morale] = true;
							}
							Competitor oldPartner = this.GetPlayer((int)competitor.Partner[1]);
							CAssert.Check(oldPartner.Partner[1] == bank.TourNum, "");
							oldPartner.Partner[1] = -1;
						}
						if (partner != -1)
						{
							Competitor newPartner = this.GetPlayer(partner);
							if (!reloadOnly)
							{
								// Only the first of the 45 alternate slots whose BnkNum matches
								// the player's tournament triggers the entry call; the entry in
								// category 1 follows in every case.
								for (int k = 0; k < 45; k++)
								{
									if (this.AltSlots[k][1].BnkNum == tournament)
									{
										this.ResolveCompetitor(partner, CategoryKind.None, 0, -1, true, tournament, -1);
										break;
									}
								}
								this.ResolveCompetitor(partner, CategoryKind.None, 1, -1, true, -1, -1);
							}
							if (newPartner.Partner[1] != -1)
							{
								// A human whose partner is taken is flagged by seat, so its saved
								// partner is dropped if read later.
								if (this.IsHumanSeat((int)newPartner.Partner[1]))
								{
									this.DayFlags[(int)this.GetPlayer((int)newPartner.Partner[1]).Morale] = true;
								}
								this.GetPlayer((int)newPartner.Partner[1]).Partner[1] = -1;
								newPartner.Partner[1] = -1;
							}
							newPartner.Partner[1] = bank.TourNum;
							if (this.IsHumanSeat(partner))
							{
								this.MergeEntryFlags(partner, bank.TourNum);
								this.GetZoneCell(newPartner).PartnerChanged = true;
							}
						}
						competitor.Partner[1] = (short)partner;
					}
				}
			}
		}
		// The difficulty is read into the range 0 to 5, defaulting to 3; a value different from
		// Temperature increments Pressure.
		int difficulty = this.Calendar.Difficulty;
		this.Calendar.Difficulty = Mathf.Clamp(ConfigStore.Config.enb("WT_Sav", "Diff", 3, true), 0, 5);
		if (this.Calendar.Difficulty != this.Calendar.Temperature)
		{
			this.Calendar.Pressure++;
		}
		// Only an actual change updates the global difficulty and recalculates fatigue for the
		// first bank.
		if (this.Calendar.Difficulty != difficulty)
		{
			GameSettings.m_DifficultyLevel = this.Calendar.Difficulty;
			this.GetBankAt(0, -1).UpdateFatigue(false);
		}
	}

	/// <summary>
	/// Writes one section per seat for World Tour play or, when isCareer is false, for four match
	/// seats, plus shared WT_Intern values. rankCompet, when not -1, picks the competition whose
	/// ranking is written as Rank and, when 1, is passed on to WriteSection.
	/// </summary>
	internal void SaveWorldTour(string prefix = "WorldTour", bool isCareer = true, int rankCompet = -1)
	{
		if (!this.HasCupData())
		{
			// Without cup data the saved tour is loaded through CGameTe.fn() before anything is
			// read.
			CGameTe.fn().LoadSavedTour();
		}
		bool trainingWarning = false;
		bool playingThisWeek = false;
		bool human3dMatch = false;
		int warningHours = 0;
		string warningName = string.Empty;
		// CPU sections copy display settings from the human in seat 0, so seat 0 must hold a
		// player.
		CoachState.PlayerState firstState = this.GetZoneCell(this.GetPlayerAt(0, -1));
		this.SaveKeyPrefix = prefix;
		int count = isCareer ? this.PlayerCount2 : 4;
		if (isCareer)
		{
			// In career mode MatchPlayerIds is passed to ckb and then refilled seat by seat from
			// FindTourNumber; outside career mode the existing ids are used.
			ArrayUtil.ckb<int>(this.MatchPlayerIds, -1, -1);
		}
		else
		{
			human3dMatch = ConfigStore.Config.ena("Menu", "Human3dMatch", false);
		}
		ConfigStore.Config.eni(this.SaveKeyPrefix, "WhiteOutfit", 0.0);
		bool cpuOnly = true;
		// cpuOnly must be known before the per-seat loop, because it chooses where CPU players'
		// Level and SubLevel come from.
		for (int i = 0; i < count; i++)
		{
			if (isCareer)
			{
				this.MatchPlayerIds[i] = (int)this.FindTourNumber(i, -1);
			}
			if (this.MatchPlayerIds[i] != -1 && this.GetPlayer(this.MatchPlayerIds[i]).Human)
			{
				cpuOnly = false;
			}
		}
		ConfigStore.Config.eng("WT_Intern", "CpuVsCpuMatch", cpuOnly);
		for (int j = 0; j < count; j++)
		{
			if (this.MatchPlayerIds[j] != -1)
			{
				Competitor competitor = this.GetPlayer(this.MatchPlayerIds[j]);
				CPlayerBnk bank = this.GetPlayerBank(this.MatchPlayerIds[j]);
				string section = prefix + "_p" + ((char)(49 + j)).ToString();
				IniFile.CSection iniSection = ConfigStore.Config.emr(section, true, true);
				iniSection.emi("Human", competitor.Human, ConfigStore.Config);
				iniSection.emi("Junior", bank.Junior, ConfigStore.Config);
				iniSection.emi("JuniorTraining", bank.IsJuniorOnly(), ConfigStore.Config);
				bank.SaveOutfits(section, true);
				if (!competitor.Human)
				{
					// CPU-versus-CPU matches, and quick matches without a 3D human opponent, use
					// the CpuMatch difficulty; other matches use the tour's per-match difficulty.
					if (cpuOnly || (!isCareer && !human3dMatch))
					{
						iniSection.emh("Level", (double)ConfigStore.Config.enb("CpuMatch", "Diff", 2, true), ConfigStore.Config);
						iniSection.emh("SubLevel", (double)ConfigStore.Config.ene("CpuMatch", "SubDiff", 10f), ConfigStore.Config);
					}
					else
					{
						float subLevel = ConfigStore.Config.ene("WT_Sav", "SubDiffMatch", 10f);
						// A stored sub-difficulty of 0 is treated as unset: it is rewritten as 10
						// and the match difficulty is reset to 2 before being used.
						if (subLevel == 0f)
						{
							subLevel = 10f;
							ConfigStore.Config.enh("WT_Sav", "DiffMatch", 2ul);
							ConfigStore.Config.eni("WT_Sav", "SubDiffMatch", (double)subLevel);
						}
						iniSection.emh("Level", (double)ConfigStore.Config.enb("WT_Sav", "DiffMatch", 2, true), ConfigStore.Config);
						iniSection.emh("SubLevel", (double)subLevel, ConfigStore.Config);
					}
					iniSection.emh("Preview", (double)(firstState.Settings.Level - 1), ConfigStore.Config);
					iniSection.emh("AutoPos", (double)((int)firstState.Settings.AutoPos), ConfigStore.Config);
					iniSection.emi("Tiredness", firstState.Settings.fem, ConfigStore.Config);
					// Scale values are written only when BallDiffScale is at least 1.001,
					// otherwise both scales are written as 1.0.
					if (firstState.Settings.fek >= 1.001f)
					{
						iniSection.emh("BallDiffScale", (double)firstState.Settings.fek, ConfigStore.Config);
						iniSection.emh("PrecisionScale", (double)firstState.Settings.PrecisionScale, ConfigStore.Config);
					}
					else
					{
						iniSection.emh("BallDiffScale", 1.0, ConfigStore.Config);
						iniSection.emh("PrecisionScale", 1.0, ConfigStore.Config);
					}
				}
				iniSection.emh("SkillCap", (double)bank.GetCondition(-1), ConfigStore.Config);
				bank.WriteSection(iniSection, CPlayerBnk.SaveMode.Default, rankCompet == 1);
				if (rankCompet != -1)
				{
					// Pos is zero-based, so a player at Pos 0 is written as rank 1.
					iniSection.emh("Rank", (double)(competitor.Compet[rankCompet].Rank[(int)bank.GetTourLevel()][0].Pos + 1), ConfigStore.Config);
				}
				if (competitor.Human)
				{
					CoachState.PlayerState state = this.GetZoneCell(competitor);
					// For a quick match without a human 3D opponent, the human seat's settings are
					// overwritten with the CpuMatch difficulty before saving.
					if (!isCareer && !human3dMatch)
					{
						state.Settings.Soul = PlayerRole.fdq;
						state.Settings.Level = (sbyte)ConfigStore.Config.enb("CpuMatch", "Diff", 2, true);
						state.Settings.SetSubLevel(ConfigStore.Config.enb("CpuMatch", "SubDiff", 10, true));
					}
					state.Settings.SaveSettings(section, global::SurfaceType.fag, false);
					iniSection.emi("Tiredness", firstState.Settings.fem, ConfigStore.Config);
					iniSection.emh("Partner", (double)competitor.Partner[1], ConfigStore.Config);
					iniSection.emh("TrainingHour", (double)competitor.NbTrainingHour, ConfigStore.Config);
					iniSection.emh("Skill_Level", (double)this.Calendar.Difficulty, ConfigStore.Config);
					iniSection.emh("DoQualif", (double)((byte)state.DoQualif), ConfigStore.Config);
					iniSection.emh("Cash", (double)state.Cash, ConfigStore.Config);
					iniSection.emg("CashF", ConfigStore.dzn(state.Cash, null), ConfigStore.Config);
					iniSection.emh("Motivation", (double)this.ComputeHomeAdvantage((int)bank.TourNum), ConfigStore.Config);
					iniSection.emh("MatchTactic", (double)((byte)state.MatchTactic), ConfigStore.Config);
					iniSection.emh("EnergyMode", (double)state.EnergyMode, ConfigStore.Config);
					IniFile.CSection injurySection = iniSection;
					string injuryKey = "InjuryNum";
					// An uninjured player is written with InjuryNum -1.
					int injuryNum;
					if (!state.IsInjured())
					{
						injuryNum = -1;
					}
					else
					{
						injuryNum = (int)state.InjuryNum;
					}
					injurySection.emh(injuryKey, (double)injuryNum, ConfigStore.Config);
					iniSection.emh("InjuryGravity", (double)state.InjuryGravity, ConfigStore.Config);
					iniSection.emh("InjuryNbDay", (double)Mathf.Ceil((float)state.CurrentFatigue / 1f), ConfigStore.Config);
					iniSection.emh("InjuryNbDay1st", (double)Mathf.Ceil((float)state.MaxFatigue / 1f), ConfigStore.Config);
					if (state.IsInjured())
					{
						iniSection.emh("TrainEfficiency", (double)Mathf.Floor(100f * state.GetFatigueFactor()), ConfigStore.Config);
						int recoveringDays = this.GetInjuryRest((int)competitor.TourNum, false, false);
						// A negative rest count from GetInjuryRest is written as 0.
						iniSection.emh("NbRecoveringDay", (double)((recoveringDays > 0) ? recoveringDays : 0f), ConfigStore.Config);
					}
					else
					{
						iniSection.emh("TrainEfficiency", 100.0, ConfigStore.Config);
						iniSection.emh("NbRecoveringDay", 0.0, ConfigStore.Config);
					}
					string location = this.GetLocationName((int)state.SlotIndex);
					// When GetLocationName returns a name it is used; otherwise slot -1 gives the
					// coach center name and any other slot gives that tournament's name.
					iniSection.emg("CurrentLocation", location ?? ((state.SlotIndex == -1) ? this.CoachCenterInfo.dnn(false) : this.Tournaments[(int)state.SlotIndex].Name), ConfigStore.Config);
					iniSection.emi("InCoachCenter", competitor.InCoachCenter, ConfigStore.Config);
					int plannedTournament = this.ResolveTournament(competitor, false, true);
					// When a location name exists it also stands in for the planned tournament,
					// and "-1" is written when nothing is planned.
					iniSection.emg("NextPlannedTournamentName", location ?? ((plannedTournament == -1) ? "-1" : this.Tournaments[plannedTournament].Name), ConfigStore.Config);
					IniFile.CSection weekSection = iniSection;
					string weekKey = "NextPlannedTournamentWeek";
					int plannedWeek;
					if (location != null)
					{
						// With a named location the week is the current calendar week; with no
						// plan it is -1.
						plannedWeek = this.Calendar.Week;
					}
					else if (plannedTournament == -1)
					{
						plannedWeek = -1;
					}
					else
					{
						plannedWeek = this.Tournaments[plannedTournament].Week;
					}
					weekSection.emh(weekKey, (double)plannedWeek, ConfigStore.Config);
					// The current slot takes priority over the planned tournament.
					int currentTournament = (state.SlotIndex != -1) ? state.SlotIndex : plannedTournament;
					iniSection.emg("NextOrCurrentTournamentName", location ?? ((currentTournament == -1) ? "-1" : this.Tournaments[currentTournament].Name), ConfigStore.Config);
					// Location type is 3 for a named location, 2 when in a tournament slot, 0 when
					// only a tournament is planned and 1 otherwise.
					LocationType locationType = (LocationType)((location != null) ? 3 : ((state.SlotIndex != -1) ? 2 : ((plannedTournament != -1) ? 0 : 1)));
					iniSection.emh("CurrentLocationType", (double)((int)locationType), ConfigStore.Config);
					iniSection.emh("TrainingSurface", (double)((int)CoachState.DecodeSkill(competitor.TrainingSurface)), ConfigStore.Config);
					// With Fatigue 40 and Energy 3, (3 + 3) * 2 / 4 - 1 gives 2.
					float surfaceSpeed = ((competitor.Fatigue - 37) + competitor.Energy) * 2f / 4f - 1f;
					iniSection.emh("TrainingSurfaceSpeed", (double)surfaceSpeed, ConfigStore.Config);
					iniSection.emh("NbWeekContract", (double)state.Ranking, ConfigStore.Config);
					iniSection.emh("PercentForCoach", (double)state.PercentForCoach, ConfigStore.Config);
					iniSection.emh("GoalRank", (double)state.GoalRank, ConfigStore.Config);
					iniSection.emh("GoalType", (double)competitor.Discipline, ConfigStore.Config);
					iniSection.emh("DropRank", (double)state.DropRank, ConfigStore.Config);
					iniSection.emh("GoalCompet", (double)state.GoalCompet, ConfigStore.Config);
					iniSection.emi("GoalDone", state.GoalDone, ConfigStore.Config);
					iniSection.emh("NbWeekUnderDropRank", (double)state.NbWeekUnderDropRank, ConfigStore.Config);
					// Weeks left is MaxDropWeek, default 6, minus weeks already under the drop
					// rank; 2 weeks under gives 4.
					iniSection.emh("LeftWeekUnderDropRank", (double)(ConfigStore.Config.enb("Coach", "MaxDropWeek", 6, true) - (int)state.NbWeekUnderDropRank), ConfigStore.Config);
					IniFile.CSection goalSection = iniSection;
					string goalKey = "CurrentGoalRank";
					Competition[] compet = competitor.Compet;
					int goalCompet;
					// GoalCompet 2 reads its current rank from competition 0.
					if (state.GoalCompet == 2)
					{
						goalCompet = 0;
					}
					else
					{
						goalCompet = (int)state.GoalCompet;
					}
					goalSection.emh(goalKey, (double)compet[goalCompet].Rank[(int)state.GoalTour][0].Order, ConfigStore.Config);
					iniSection.emh("GoalTour", (double)((sbyte)state.GoalTour), ConfigStore.Config);
					// Warns when the competition reputation is below the state's Value or when
					// cash is negative.
					iniSection.emi("CancelContractWarning", this.GetCompetitionReputation(competitor) < state.Value || state.Cash < 0, ConfigStore.Config);
					if ((int)state.Forfeit == 0)
					{
						iniSection.emh("Forfeit", (double)((int)state.Forfeit), ConfigStore.Config);
					}
					iniSection.emi("AutoRebook", state.AutoRebook, ConfigStore.Config);
					iniSection.emh("TrnFilterLow", (double)state.RecoveryRate, ConfigStore.Config);
					iniSection.emh("TrnFilterHigh", (double)state.BonusLevel, ConfigStore.Config);
					// From DayOfWeek 8 onward, in a calendar that is not IsLeap, partner status
					// looks at next week's tournament.
					this.SavePartnerStatus(competitor, section, (this.Calendar.DayOfWeek >= 8 && !this.Calendar.IsLeap));
					this.SaveTournamentLimits(bank, state, section);
					this.WriteScheduleStatus(competitor, iniSection);
					if (bank.Junior)
					{
						iniSection.emh("JuniorTopspin", (double)state.Drive, ConfigStore.Config);
						iniSection.emh("JuniorRestDay", (double)state.Coins, ConfigStore.Config);
						for (int k = 0; k < 4; k++)
						{
							CoachState.PlayerState.ShotPlan plan = state.ShotPlans[k];
							global::ActivityKind kind;
							// Weeks for which IsSchoolWeekOffset holds are written as ezf,
							// whatever kind the plan holds.
							if (this.IsSchoolWeekOffset(k, 0))
							{
								kind = global::ActivityKind.ezf;
							}
							else
							{
								kind = plan.Direction;
							}
							iniSection.emh(TournamentScheduler.JuniorSkillKeys[k], (double)((int)kind), ConfigStore.Config);
							iniSection.emh(TournamentScheduler.JuniorTacticKeys[k], (double)((int)plan.Placement), ConfigStore.Config);
							iniSection.emh(TournamentScheduler.JuniorModeKeys[k], (double)((int)plan.Intensity), ConfigStore.Config);
						}
					}
					else
					{
						iniSection.emh("MaxTournamentPerYear", 0.0, ConfigStore.Config);
					}
				}
				// Seats beyond PlayerCount2, possible only in non-career saves, get no suspension
				// mask or training warnings.
				if (j < this.PlayerCount2)
				{
					int competMask = 0;
					// Bit l is set for each suspended competition, so both suspended gives 3.
					for (int l = 0; l < 2; l++)
					{
						if (competitor.Compet[l].IsSuspended)
						{
							competMask |= 1 << l;
						}
					}
					iniSection.emh("Compet", (double)competMask, ConfigStore.Config);
					bool hasTraining = false;
					playingThisWeek |= this.IsBusyForMatch(competitor, ref hasTraining);
					if (hasTraining)
					{
						trainingWarning = true;
						// The first player with training hours is always taken; later ones replace
						// it only with strictly more hours.
						if (warningName.Length == 0 || (int)competitor.NbTrainingHour > warningHours)
						{
							warningHours = (int)competitor.NbTrainingHour;
							warningName = bank.Name;
						}
					}
					if (isCareer)
					{
						// Each player's section gets the same warning computed over every other
						// seat, so the player's own hours are excluded.
						bool othersPlaying = false;
						int otherHours = 0;
						string otherName = string.Empty;
						for (int m = 0; m < this.PlayerCount2; m++)
						{
							if (this.MatchPlayerIds[m] != -1 && this.MatchPlayerIds[m] != (int)competitor.TourNum)
							{
								bool otherTraining = false;
								Competitor other = this.GetPlayer((int)this.MatchPlayerIds[m]);
								othersPlaying |= this.IsBusyForMatch(other, ref otherTraining);
								if (otherTraining && (otherName.Length == 0 || (int)other.NbTrainingHour > otherHours))
								{
									otherHours = (int)other.NbTrainingHour;
									otherName = this.GetPlayerBank((int)other.TourNum).Name;
								}
							}
						}
						// The warning about other players holds only when one of them trains and
						// none of them is busy with a match.
						iniSection.emi("WarningTrainHourOthers", otherName.Length != 0 && !othersPlaying, ConfigStore.Config);
						iniSection.emg("WarningTrainHourName", otherName, ConfigStore.Config);
						iniSection.emh("WarningTrainHourNb", (double)otherHours, ConfigStore.Config);
					}
				}
			}
		}
		ConfigStore.Config.eng("WT_Intern", "PlayingThisWeek", playingThisWeek);
		// The global training warning is suppressed whenever any seat is playing this week, and
		// when cmf is true on the dev mode settings.
		ConfigStore.Config.eng("WT_Intern", "WarningTrainHour", trainingWarning && !playingThisWeek && !GameSettings.m_pDevMode.cmf());
		ConfigStore.Config.enf("WT_Intern", "WarningTrainHourName", warningName);
		ConfigStore.Config.eni("WT_Intern", "WarningTrainHourNb", (double)warningHours);
		ConfigStore.Config.eni("WT_Sav", "Diff", (double)this.Calendar.Difficulty);
		// IsFinished is refreshed from the same key LoadWorldTour reads.
		this.IsFinished = ConfigStore.Config.ena("WT_Sav", "NbSet_qn", true);
		int dayOfWeek = this.Calendar.DayOfWeek;
		int shownDay;
		// Day 8 is shown as day 1 of the week.
		if (dayOfWeek == 8)
		{
			shownDay = 1;
		}
		else
		{
			shownDay = dayOfWeek;
		}
		dayOfWeek = shownDay;
		int month;
		int monthDay;
		int year = this.WeekToDate(this.Calendar.StartYear + this.Calendar.StartOffset, this.Calendar.Week, dayOfWeek, out month, out monthDay);
		int shownWeek;
		// WeekShow falls back to 0 once the computed date's year passes ShownYear.
		if (year <= this.Calendar.ShownYear)
		{
			shownWeek = this.Calendar.ShownWeek;
		}
		else
		{
			shownWeek = 0;
		}
		int weekShow = shownWeek;
		ConfigStore.Config.eni("WT_Intern", "YearShow", (double)year);
		ConfigStore.Config.eni("WT_Intern", "WeekShow", (double)weekShow);
		ConfigStore.Config.eni("WT_Intern", "MonthShow", (double)month);
		ConfigStore.Config.eni("WT_Intern", "MonthDayShow", (double)monthDay);
		ConfigStore.Config.eni("WT_Intern", "DayOfWeek", (double)dayOfWeek);
	}

	/// <summary>
	/// Returns true when the competitor can still compete and either a round is under way or the
	/// day is before 7. Otherwise it only ever sets hasTraining to true, for a player with training
	/// hours who is not junior-only, so callers must start it false.
	/// </summary>
	internal bool IsBusyForMatch(Competitor competitor, ref bool hasTraining)
	{
		if (this.CanStillCompete(competitor, false))
		{
			if (this.ActiveSchedule.RoundIndex != 0 || (int)this.Calendar.DayOfWeek < 7)
			{
				return true;
			}
		}
		if ((int)competitor.NbTrainingHour != 0 && !this.GetPlayerBank((int)competitor.TourNum).IsJuniorOnly())
		{
			hasTraining = true;
		}
		return false;
	}

	/// <summary>
	/// Writes player counts, mode and calendar position to WT_Intern. FirstWeek is 52 minus the
	/// current week only when StartOffset is 0; week 10 gives 42.
	/// </summary>
	internal void SaveCounters()
	{
		ConfigStore.Config.eni("WT_Intern", "NbPlayer", (double)this.PlayerCount2);
		ConfigStore.Config.eni("WT_Intern", "NbPlayersActive", (double)this.ActiveCount);
		ConfigStore.Config.eni("WT_Intern", "NbActiveJunior", (double)this.JuniorCount);
		ConfigStore.Config.eni("WT_Intern", "NbPlayersTotal", (double)this.PlayerCount3);
		ConfigStore.Config.eni("WT_Intern", "GameMode", (double)((int)this.GameMode3));
		ConfigStore.Config.eni("WT_Intern", "YearStart", (double)this.Calendar.StartYear);
		ConfigStore.Config.enh("WT_Intern", "Week", (ulong)((long)this.Calendar.ShownWeek));
		ConfigStore.Config.eni("WT_Intern", "Year", (double)this.Calendar.StartOffset);
		ConfigStore.Config.enh("WT_Intern", "YearDate", (ulong)this.Calendar.ShownYear);
		ConfigStore.Config.eni("WT_Intern", "FirstWeek", (double)((this.Calendar.StartOffset != 0) ? 0 : (52 - this.Calendar.Week)));
	}

	/// <summary>
	/// Computes the tournament allowance for a junior this year (i 0) and next year (i 1); only
	/// this year's values are written. Players who are not junior, or who are 18 or over in that
	/// year, get an allowance of 0. A junior aged 17 gets a band this year and 0 next year.
	/// </summary>
	internal void SaveTournamentLimits(CPlayerBnk bank, CoachState.PlayerState state, string section = null)
	{
		Competitor competitor = this.GetPlayer((int)bank.TourNum);
		if (section == null)
		{
			// Without a section name, the seat comes from Morale, so Morale 0 gives
			// "WorldTour_p1".
			section = string.Format("WorldTour_p{0:D}", competitor.Morale + 1);
		}
		for (int i = 0; i < 2; i++)
		{
			if (!bank.Junior || (int)(bank.GetAge(false) + (short)i) >= 18)
			{
				state.MaxTournamentThisYear[i] = 0;
				if (i == 0)
				{
					ConfigStore.Config.eni(section, "MaxTournamentThisYear", (double)state.MaxTournamentThisYear[i]);
				}
			}
			else
			{
				state.MaxTournamentThisYear[i] = this.GetRankBand(bank);
				state.NbTournamentLeftThisYear[i] = state.MaxTournamentThisYear[i];
				if (i == 0)
				{
					// Planned entries from the current week through week 52 each use up one
					// tournament from this year's allowance.
					for (int j = (int)this.Calendar.Week; j <= 52; j++)
					{
						if (state.Tournaments[j].Tournament != -1)
						{
							state.NbTournamentLeftThisYear[i] -= 1;
						}
					}
					// Each past week is counted at most once: the break after a decrement stops
					// checking the second competition for that week.
					for (int k = 0; k < (int)this.Calendar.Week; k++)
					{
						for (int l = 0; l < 2; l++)
						{
							int week = k;
							// Junior competition entries are read one week later, and an index
							// that reaches 52 is skipped.
							if (competitor.Compet[l].IsJunior)
							{
								week++;
							}
							if (week < 52)
							{
								MatchState entry = bank.Gear[l][week];
								if (entry.Seed != -1)
								{
									// An entry counts when it is not Ready or when a round was
									// lost; a Ready entry whose tournament seed also appears a
									// week earlier in the other competition is skipped so the same
									// event is not counted twice.
									if (!entry.HasFlag(MatchState.MatchFlags.Ready) || (int)entry.LostRound > 0)
									{
										if (entry.HasFlag(MatchState.MatchFlags.Ready))
										{
											week--;
											if (week >= 0)
											{
												if ((int)bank.Gear[l ^ 1][week].Seed == (int)entry.Seed)
												{
													continue;
												}
											}
											else if (this.GetTournamentForWeek(competitor, (int)this.Tournaments[(int)entry.Seed].Week, l ^ 1) == (int)entry.Seed)
											{
												continue;
											}
										}
										state.NbTournamentLeftThisYear[i]--;
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					// For next year, plan entries below the current week index are counted against
					// the allowance.
					for (int m = 0; m < (int)this.Calendar.Week; m++)
					{
						if (state.Tournaments[m].Tournament != -1)
						{
							state.NbTournamentLeftThisYear[i] -= 1;
						}
					}
				}
				if (i == 0)
				{
					ConfigStore.Config.eni(section, "MaxTournamentThisYear", (double)state.MaxTournamentThisYear[i]);
					// The remaining count is written no lower than 0, though the stored value may
					// go negative.
					ConfigStore.Config.eni(section, "NbTournamentLeftThisYear", (double)Mathf.Max(0, state.NbTournamentLeftThisYear[i]));
				}
			}
		}
	}

	/// <summary>
	/// Writes PartnerChanged as a flag, then overwrites it with 2 while the player is still in an
	/// ongoing draw of competition 1 that is a qualifier or has DrawSeeds[0] above 1, or when a
	/// tournament is resolved for the player.
	/// </summary>
	internal void SavePartnerStatus(Competitor competitor, string section, bool nextWeek = false)
	{
		CoachState.PlayerState state = this.GetZoneCell(competitor);
		ConfigStore.Config.eng(section, "PartnerChanged", state.PartnerChanged);
		if (competitor.Compet[1].StartRound != -1)
		{
			Fixture fixture = this.Brackets2[(int)competitor.Compet[1].StartRound][1];
			TournamentInfo info = this.SetCurrentEntry((int)fixture.BnkNum);
			if (competitor.Compet[1].LostRound == -1)
			{
				if (fixture.Qualif || info.DrawSeeds[0] > 1)
				{
					ConfigStore.Config.enh(section, "PartnerChanged", 2UL);
				}
			}
		}
		if (this.ResolveTournament(competitor, nextWeek, false) != -1)
		{
			ConfigStore.Config.enh(section, "PartnerChanged", 2UL);
		}
	}

	/// <summary>
	/// Fills a section either with a sparring partner from the player's team or, for higher
	/// indices, with a listed partner. Script arguments beyond index 4 are read only when idd is
	/// large enough, falling back to 0 or -1.
	/// </summary>
	internal void ApplySparringPartner(ScriptHost.ScriptCall call)
	{
		int index = call.hso.dmp(0);
		int firstOption = Mathf.Clamp(call.hso.dmp(1), 0, 1);
		int secondOption = Mathf.Clamp(call.hso.dmp(2), 0, 1);
		int sparringCount = (call.hso.idd > 6) ? call.hso.dmp(6) : 0;
		int rankFilter = (call.hso.idd > 8) ? Mathf.Clamp(call.hso.dmp(8), -1, 3) : -1;
		int detailLevel = (call.hso.idd > 9) ? Mathf.Clamp(call.hso.dmp(9), 0, 7) : 0;
		string sectionName = call.hso.dmw(4);
		TourLevel tourLevel = (TourLevel)((sbyte)Mathf.Clamp(call.hso.dmp(3), 0, 1));
		Placing placing = (Placing)((call.hso.idd > 5) ? call.hso.dmp(5) : 0);
		IniFile.CSection iniSection = ConfigStore.Config.emr(sectionName, true, true);
		// Placing Sixth disables sparring partners, so every index goes to FillPartnerSection.
		if (placing == Placing.Sixth)
		{
			sparringCount = 0;
		}
		if (index < sparringCount)
		{
			CAssert.Check(call.hso.idd > 7, "");
			int playerIndex = call.hso.dmp(7);
			if (playerIndex >= this.PlayerCount2)
			{
				// A seat index outside the human seats ends the call without writing anything.
				CAssert.Check(playerIndex < this.PlayerCount2, "");
				return;
			}
			Competitor competitor = this.GetPlayerAt(playerIndex, -1);
			CoachState.PlayerState state = this.GetZoneCell(competitor);
			CoachState coach = this.Teams[(int)competitor.Reserved];
			// Scans the team's 31 slots for contracts at the player's current slot that have an
			// exu link.
			for (int i = 0; i < 31; i++)
			{
				CoachState.Slot slot = coach.Slots[i];
				if (slot.Num != -1 && slot.SlotIndex == state.SlotIndex)
				{
					Contract contract = this.Teams2[(int)slot.Num];
					if (contract.PrimaryLink == CoachGrade.exu || contract.SecondaryLink == CoachGrade.exu)
					{
						// Index 0 takes the first matching contract; other indices match when
						// slot.Num equals -(index + 2), and each contract passed over lowers index
						// by one.
						if (index == 0 || (int)slot.Num == -(index + 2))
						{
							int link = (contract.PrimaryLink == CoachGrade.exu) ? 0 : 1;
							iniSection.emi("SparringPartner", true, ConfigStore.Config);
							// Num is encoded as -Num - 2 - 40000, so slot number -5 is written as
							// -39997.
							iniSection.emh("Num", (double)(-(double)slot.Num - 2.0 - 40000.0), ConfigStore.Config);
							iniSection.emh("Rank", (double)contract.Weights[link], ConfigStore.Config);
							iniSection.emg(TournamentScheduler.ConfigKeys[0][0], contract.Name, ConfigStore.Config);
							iniSection.emh(TournamentScheduler.ConfigKeys[0][5], -1.0, ConfigStore.Config);
							iniSection.emh(TournamentScheduler.ConfigKeys[0][6], 0.0, ConfigStore.Config);
							return;
						}
						if (index > 0)
						{
							index--;
						}
					}
				}
			}
			return;
		}
		// Indices beyond the sparring entries are shifted down, so with 2 sparring entries index 3
		// becomes list entry 1.
		this.FillPartnerSection(tourLevel, index - sparringCount, (int)firstOption, (int)secondOption, iniSection, -1, placing, (int)detailLevel, rankFilter);
	}

	/// <summary>
	/// Outputs a player's start rank, end rank and bonus for a calendar year, taken relative to the
	/// career start stored at BirthAndCareerDates[4]; years from the offset in [5] onward give -1,
	/// -1 and 0.
	/// </summary>
	internal void ApplyPlayerRanking(ScriptHost.ScriptCall call)
	{
		int tourNum = Mathf.Clamp(call.hso.dmp(1), 0, this.PlayerCount3 - 1);
		int year = call.hso.dmp(2);
		NumericOutput startOutput = call.hso.dml(3);
		NumericOutput endOutput = call.hso.dml(4);
		NumericOutput bonusOutput = call.hso.dml(5);
		bool junior = call.hso.dmr(6);
		CPlayerBnk bank = this.GetPlayerBank(tourNum);
		year -= bank.BirthAndCareerDates[4];
		int startRank;
		int endRank;
		float bonus;
		if (year >= (int)bank.BirthAndCareerDates[5])
		{
			startRank = endRank = -1;
			bonus = 0f;
		}
		else
		{
			bool wasJunior = bank.Junior;
			// The junior flag is swapped to the requested one only for the rank queries and
			// restored afterwards, so the bank is left unchanged.
			bank.Junior = junior;
			int previousRank;
			if (year == 0 && !junior)
			{
				// In the first senior year the start rank is StartRank, or 1000 when StartRank is
				// 30000; a junior query maps 30000 to 1500.
				if (bank.StartRank != 30000)
				{
					previousRank = (int)bank.StartRank;
				}
				else
				{
					previousRank = 1000;
				}
			}
			else
			{
				previousRank = (int)bank.GetYearRank(year - 1, false, true);
			}
			startRank = previousRank;
			if (junior && startRank == 30000)
			{
				startRank = 1500;
			}
			float rank = bank.GetYearRank(year, true, true);
			endRank = Mathf.FloorToInt(rank);
			// The whole part of the year rank is the end rank and the fraction times 100 is the
			// bonus; 12.37 gives rank 12 and bonus 37.
			bonus = (rank - (float)endRank) * 100f;
			bank.Junior = wasJunior;
		}
		startOutput.dmi((float)startRank);
		endOutput.dmi((float)endRank);
		bonusOutput.dmi(bonus);
	}

	/// <summary>
	/// Writes a human seat's name, form rank and bonus into a section; FormScore 25.4 gives Rank 25
	/// and Bonus 40.
	/// </summary>
	internal void ApplyRankDisplay(ScriptHost.ScriptCall call)
	{
		string sectionName = call.hso.dmw(0);
		int playerIndex = Mathf.Clamp(call.hso.dmp(1), 0, this.PlayerCount2 - 1);
		bool showNext = call.hso.dmr(2);
		TourLevel tourLevel = (TourLevel)((sbyte)call.hso.dmp(3));
		Competitor competitor = this.GetPlayerAt(playerIndex, -1);
		CoachState.PlayerState state = this.GetZoneCell(competitor);
		CPlayerBnk bank = this.GetPlayerBank((int)competitor.TourNum);
		IniFile.CSection iniSection = ConfigStore.Config.emr(sectionName, true, false);
		int rank = Mathf.FloorToInt(state.FormScore);
		iniSection.emg("Name", bank.Name, ConfigStore.Config);
		iniSection.emh("Rank", (double)rank, ConfigStore.Config);
		iniSection.emh("Bonus", (double)((state.FormScore - (float)rank) * 100f), ConfigStore.Config);
		int nextRank;
		float nextBonus;
		// With showNext the next rank comes from the year-offset rank for ExtraRounds, split the
		// same way; otherwise NextRank is -1 and NextBonus 0.
		if (showNext)
		{
			nextBonus = bank.GetRankInYearOffset(state.ExtraRounds);
			nextRank = Mathf.FloorToInt(nextBonus);
			nextBonus -= (float)nextRank;
		}
		else
		{
			nextBonus = 0f;
			nextRank = -1;
		}
		iniSection.emh("NextRank", (double)nextRank, ConfigStore.Config);
		iniSection.emh("NextBonus", (double)(nextBonus * 100f), ConfigStore.Config);
		// RankS and RankD are the zero-based positions in competitions 0 and 1 at the requested
		// tour level.
		iniSection.emh("RankS", (double)competitor.Compet[0].Rank[(int)tourLevel][0].Pos, ConfigStore.Config);
		iniSection.emh("RankD", (double)competitor.Compet[1].Rank[(int)tourLevel][0].Pos, ConfigStore.Config);
	}
}
