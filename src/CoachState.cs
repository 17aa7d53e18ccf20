/*
 * Holds one coach's settings, hired-staff slots, goals, score table and up to nine per-player
 * states, and writes them to and reads them from a FileUtil stream in one fixed field order.
 * Initialize fills defaults, partly from configuration, and, when given an owner, binds slot 30 to
 * contract 80. AddPlayer fills the next free PlayerState from world-tour data and links the
 * competitor back through its Reserved and Morale fields, which IsSelected later reads.
 * SettlePayment splits each hired slot's weekly wage across players' cash. Every nested class has
 * a matching write/load pair, and the loaders take the number Save returns so they can skip fields
 * that data with a lower number lacks.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using UnityEngine;

internal class CoachState
{
	internal const CoachSkill PrimarySkill = CoachSkill.eyk;
	internal const CoachSkill SecondarySkill = CoachSkill.eyx;
	internal const CoachSkill TertiarySkill = CoachSkill.eyt;
	internal const CoachSkill QuaternarySkill = CoachSkill.eyy;
	internal int PlayerCount;
	internal int OwnerId;
	internal int HiredCount;
	internal int ContractRank;
	internal int Origin;
	internal int Status;
	internal int StartCash;
	internal CoachGrade Grade;
	internal float Patience;
	internal float Discipline;
	internal float Focus;
	internal float Charisma;
	internal float Experience;
	internal float Morale;
	internal float StartReputation;
	internal float Fatigue;
	/// <summary>
	/// Bit set of skills, tested by HasSkill as bit (int)skill; Initialize sets exactly one bit, so
	/// the default of 8 equals 1 &lt;&lt; 3.
	/// </summary>
	internal int SkillMask;
	/// <summary>
	/// Compared with each PlayerState.SlotIndex by IsSelected; -1 after Initialize.
	/// </summary>
	internal short SelectedSlot;
	internal short WeekOffset;
	internal short DayOffset;
	internal short MinWeeklyRecruits;
	internal short SessionOffset;
	internal short RoundOffset;
	internal short RecordSlot;
	/// <summary>
	/// Sized 10 * TournamentScheduler.MaxYear2 in the constructor; Save and Load walk the whole
	/// array, so its length must match on both sides.
	/// </summary>
	internal CoachState.CoachGoal[] Goals;
	internal short ActiveSlot;
	/// <summary>
	/// Rows are TournamentScheduler.MaxYear2, each with 6 ints, all written row by row.
	/// </summary>
	internal int[][] Scores;
	/// <summary>
	/// Fixed capacity of nine; only the first PlayerCount entries are live, and only those are
	/// saved and loaded.
	/// </summary>
	internal CoachState.PlayerState[] PlayerStates;
	internal string CoachName = string.Empty;
	/// <summary>
	/// Twenty entries, all saved and loaded regardless of use.
	/// </summary>
	internal Schedule2[] Staff = ArrayFactory.CreateDwNodeArray(20);
	/// <summary>
	/// 31 slots; index 30 is kept for the coach's own contract (Num 80), which SettlePayment never
	/// charges.
	/// </summary>
	internal CoachState.Slot[] Slots = ArrayUtil.cjw<CoachState.Slot>(31, true);
	/// <summary>
	/// Shared by all instances: 7 rows of 2 values, indexed by GetSkillLevel.
	/// </summary>
	internal static float[][] SkillWeights = ArrayUtil.cjx<float>(7, 2, true);

	/// <summary>
	/// Arrays are sized before Initialize runs because Initialize writes into Slots. Passing owner
	/// -1 makes Initialize stop before the contract setup, and c = true gives Origin 0 and Grade 1
	/// without a random draw.
	/// </summary>
	public CoachState()
	{
		PlayerStates = ArrayFactory.CreateDyCoreArray(9);
		Scores = ArrayUtil.cjx<int>(TournamentScheduler.MaxYear2, 6, true);
		Goals = ArrayFactory.CreateDyItemArray(10 * TournamentScheduler.MaxYear2);
		Initialize(-1, false, true);
	}

	/// <summary>
	/// Field order here must stay identical to Load, because the stream carries no field tags;
	/// adding a field means adding it at the same point in both and raising the returned number.
	/// Returns 6, which a later Load receives as b.
	/// </summary>
	internal int Save(FileUtil a)
	{
		a.eki(this.PlayerCount);
		a.eki(this.OwnerId);
		a.eki(this.HiredCount);
		a.eki(this.ContractRank);
		a.eki(this.Origin);
		a.eki(this.Status);
		a.eki(this.StartCash);
		a.eko((byte)this.Grade);
		a.ekf(this.Patience);
		a.ekf(this.Discipline);
		a.ekf(this.Focus);
		a.ekf(this.Charisma);
		a.ekf(this.Experience);
		a.ekf(this.Morale);
		a.ekf(this.StartReputation);
		a.ekf(this.Fatigue);
		a.ekr(this.CoachName);
		a.eki(this.SkillMask);
		a.ekg(this.SelectedSlot);
		a.ekg(this.WeekOffset);
		a.ekg(this.DayOffset);
		a.ekg(this.MinWeeklyRecruits);
		a.ekg(this.SessionOffset);
		a.ekg(this.RoundOffset);
		a.ekg(this.RecordSlot);
		// Each goal writes its own fixed block (see CoachGoal.Write).
		for (int i = 0; i < this.Goals.Length; i++)
		{
			this.Goals[i].Write(a);
		}
		a.ekg(this.ActiveSlot);
		for (int i = 0; i < this.Scores.Length; i++)
		{
			for (int j = 0; j < this.Scores[i].Length; j++)
			{
				a.eki(this.Scores[i][j]);
			}
		}
		for (int i = 0; i < this.Staff.Length; i++)
		{
			this.Staff[i].Save(a);
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			this.Slots[i].Write(a);
		}
		// Only live players are written; Load reads PlayerCount first so it knows how many blocks
		// follow.
		for (int i = 0; i < this.PlayerCount; i++)
		{
			this.PlayerStates[i].Write(a);
		}
		// This number is handed back to Load and PlayerState.Load as b to gate fields added later.
		return 6;
	}

	/// <summary>
	/// b is the number Save returned when the data was written; it is passed down unchanged to
	/// every nested loader.
	/// </summary>
	internal void Load(FileUtil a, int b)
	{
		this.PlayerCount = a.ejr();
		this.OwnerId = a.ejr();
		this.HiredCount = a.ejr();
		this.ContractRank = a.ejr();
		this.Origin = a.ejr();
		this.Status = a.ejr();
		this.StartCash = a.ejr();
		this.Grade = (CoachGrade)a.ejx();
		this.Patience = a.ejo();
		this.Discipline = a.ejo();
		this.Focus = a.ejo();
		this.Charisma = a.ejo();
		this.Experience = a.ejo();
		this.Morale = a.ejo();
		this.StartReputation = a.ejo();
		this.Fatigue = a.ejo();
		this.CoachName = a.ejz();
		this.SkillMask = a.ejr();
		this.SelectedSlot = a.ejp();
		this.WeekOffset = a.ejp();
		this.DayOffset = a.ejp();
		this.MinWeeklyRecruits = a.ejp();
		this.SessionOffset = a.ejp();
		this.RoundOffset = a.ejp();
		this.RecordSlot = a.ejp();
		for (int i = 0; i < this.Goals.Length; i++)
		{
			this.Goals[i].Load(a, b);
		}
		this.ActiveSlot = a.ejp();
		for (int i = 0; i < this.Scores.Length; i++)
		{
			for (int j = 0; j < this.Scores[i].Length; j++)
			{
				this.Scores[i][j] = a.ejr();
			}
		}
		for (int i = 0; i < this.Staff.Length; i++)
		{
			this.Staff[i].Load(a, b);
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			this.Slots[i].Load(a, b);
		}
		// Relies on PlayerCount read above being at most PlayerStates.Length (nine).
		for (int i = 0; i < this.PlayerCount; i++)
		{
			this.PlayerStates[i].Load(a, b);
		}
	}

	/// <summary>
	/// a is the owner id (-1 for none), b keeps the existing name and profile stats, and c picks
	/// fixed defaults (Origin 0, Grade 1) instead of a country lookup and a random grade. Without a
	/// Config, cash and reputation start at 0. When a is not -1, the later steps read
	/// ConfigStore.Config without a null check.
	/// </summary>
	internal void Initialize(int a = -1, bool b = false, bool c = false)
	{
		PlayerCount = 0;
		HiredCount = 0;
		OwnerId = a;
		StartCash = (ConfigStore.Config != null) ? ConfigStore.Config.enb("Coach", "StartCash", 0, true) : 0;
		// Slot 30 is marked unassigned now; if an owner is given it is filled again further down.
		CoachState.Slot coachSlot = Slots[30];
		SelectedSlot = -1;
		coachSlot.SlotIndex = -1;
		Status = -2;
		ContractRank = 0;
		StartReputation = ((ConfigStore.Config != null) ? ConfigStore.Config.ene("Coach", "StartReputation", 0f) : 0f);
		Fatigue = 0f;
		// Skipped when b is true so a reset keeps the coach's name and personal values.
		if (!b)
		{
			this.CoachName = "Coach";
			// Grade uses RandomIntBelow(5) + 1, so a non-default coach gets a grade from 1 to 5.
			this.Origin = ((!c) ? CGame.WorldTour.FindCountryIndex("Fr", TournamentScheduler.CountryCode.Medium, "unknown") : 0);
			this.Grade = (CoachGrade)((!c) ? (TournamentScheduler.RandomIntBelow(5) + 1) : 1);
			this.Patience = 0.75f;
			this.Discipline = 0.5f;
			this.Focus = 0.25f;
			this.Charisma = 0.5f;
			this.Morale = 0.5f;
		}
		// The configured bit index is clamped to 0..13; for example, a value of 20 becomes 13,
		// giving a mask of 8192.
		if (ConfigStore.Config != null)
		{
			this.SkillMask = 1 << Mathf.Clamp(ConfigStore.Config.enb("WT_Intern", "NG_Court", 3, true), 0, 13);
		}
		else
		{
			this.SkillMask = 8;
		}
		RecordSlot = 0;
		// RecordSlot was just zeroed, so this chain sets all five offsets to 0.
		WeekOffset = DayOffset = MinWeeklyRecruits = SessionOffset = RoundOffset = RecordSlot;
		for (int i = 0; i < 31; i++)
		{
			Slots[i].Num = -1;
		}
		// Without an owner no contract or slot is bound, so a constructed instance has every slot
		// empty.
		if (a == -1)
		{
			return;
		}
		// Default configuration of 5 gives 6.
		MinWeeklyRecruits = (short)(ConfigStore.Config.enb("Coach", "MinNbWeekRecruit", 5, true) + 1);
		Contract contract = CGame.WorldTour.Teams2[80];
		contract.SecondaryLink = CoachGrade.exm;
		contract.Weights[1] = 0f;
		contract.Weights[2] = 0f;
		contract.WeeklyWage = 0;
		contract.Plane = 1;
		contract.Hotel = 1;
		// Binds slot 30 to contract 80 with no payers or travellers; SettlePayment returns at once
		// for Num 80, so this contract is never charged.
		CoachState.Slot slot = Slots[30];
		slot.Num = 80;
		slot.TravelWith = 0;
		slot.PayFor = 0;
		slot.SlotIndex = SelectedSlot;
		ActiveSlot = 0;
		// Same rule as above: b keeps the profile, so contract 80 is not rebuilt from it.
		if (!b)
		{
			this.ApplyCoachProfile();
		}
	}

	/// <summary>
	/// Writes into the shared contract 80 entry, so it should run only once that entry has been set
	/// up by Initialize with an owner.
	/// </summary>
	internal void ApplyCoachProfile()
	{
		Contract contract = CGame.WorldTour.Teams2[80];
		contract.Name = Localizer2.dns("Coach", true, 0);
		contract.ShortName = CGame.WorldTour.TruncateName(contract.Name, 16, -1);
		contract.Title = CGame.WorldTour.TruncateName(contract.Name, 8, -1);
		// For example, Charisma 0.5 gives floor(75.5) = 75.
		this.Experience = Mathf.Floor(this.Charisma * 40f + 55.5f);
		// Adding 3.5 before truncation rounds the result; Patience 0.75 gives (int)12.5 = 12.
		contract.Weights[0] = (int)(this.Patience * 12f + 3.5f);
		contract.PrimaryLink = this.Grade;
	}

	/// <summary>
	/// Subtracts 14 from the skill value to index the 7-row table and turns the stored percent into
	/// a fraction; b selects one of the two columns.
	/// </summary>
	internal float GetSkillLevel(CoachSkill a, int b = 0)
	{
		return CoachState.SkillWeights[(int)(a - 14)][b] * 0.01f;
	}

	/// <summary>
	/// Tests bit (int)a of SkillMask; skills above 31 would shift past the int width.
	/// </summary>
	internal bool HasSkill(CoachSkill a)
	{
		return (this.SkillMask & (1 << (int)a)) != 0;
	}

	/// <summary>
	/// Shifts values of 9 and above by 501 so they land at 510 or higher; DecodeSkill undoes it,
	/// for example 12 becomes 513 and 513 becomes 12. Values below 9 pass through unchanged.
	/// </summary>
	internal static int EncodeSkill(int a)
	{
		if (a >= 9)
		{
			a += 501;
		}
		return a;
	}

	/// <summary>
	/// Inverse of EncodeSkill; values below 510 come back as they are.
	/// </summary>
	internal static CoachSkill DecodeSkill(int a)
	{
		if (a >= 510)
		{
			a += -501;
		}

		return (CoachSkill)a;
	}

	/// <summary>
	/// If the eyn bit is set it wins. Otherwise the loop returns the lowest set skill from eyk up
	/// to 13, encoded through EncodeSkill, and falls back to eyn when no bit in that range is set.
	/// </summary>
	internal CoachSkill GetPrimarySkill()
	{
		if (this.HasSkill(CoachSkill.eyn))
		{
			return CoachSkill.eyn;
		}
		for (CoachSkill skill = CoachSkill.eyk; (int)skill <= 13; skill = (CoachSkill)((int)skill + 1))
		{
			if (this.HasSkill(skill))
			{
				return (CoachSkill)CoachState.EncodeSkill((int)skill);
			}
		}
		return CoachSkill.eyn;
	}

	/// <summary>
	/// a is the tour player number. The new state goes into PlayerStates[PlayerCount], and the
	/// competitor stores that index in its Morale field, so callers must add players before reading
	/// PlayerStates through that link.
	/// </summary>
	internal void AddPlayer(int a)
	{
		// Guards the fixed capacity of nine states.
		CAssert.Check(this.PlayerCount < this.PlayerStates.Length, "");
		CoachState.PlayerState state = this.PlayerStates[this.PlayerCount];
		CPlayerBnk bank = CGame.WorldTour.GetPlayerBank(a);
		// Clears injury, fatigue and stat arrays before the fields below are set.
		state.ResetForTournament();
		state.TourNum = a;
		state.Settings.Female = CGame.WorldTour.IsActive;
		state.Settings.Soul = PlayerRole.fdq;
		state.Ranking = 0;
		CoachState.PlayerState.TournamentEntry[] entries = state.Tournaments;
		for (int j = 0; j < entries.Length; j++)
		{
			CoachState.PlayerState.TournamentEntry entry = entries[j];
			entry.Tournament = -1;
		}
		MatchState[][] matches = state.Matches;
		for (int j = 0; j < matches.Length; j++)
		{
			MatchState[] array = matches[j];
			foreach (MatchState match in array)
			{
				match.Seed = -1;
			}
		}
		bank.UpdateAgeStatus(-1);
		// Junior players start in category fnj, the rest in fni.
		state.Category = ((!bank.Junior) ? TourLevel.fni : TourLevel.fnj);
		state.PlaneClass = 1;
		state.HotelStar = 1;
		state.MatchTactic = bank.Style;
		state.DoQualif = EntryPhase.ewf;
		sbyte none = -1;
		state.Objective = none;
		state.InjuryNum = (state.Sponsor = none);
		state.InjuryGravity = InjuryLevel.faa;
		state.SponsorNbWeek = 0;
		state.Phase = -1;
		short noRound = -1;
		state.RoundIndex = noRound;
		state.Seed = noRound;
		// All four counters start from the calendar's Wind value cast to short.
		state.Points = (state.Sets = (state.Games = (state.Breaks = (short)CGame.WorldTour.Calendar.Wind)));
		state.Priority = -1;
		// A Rating other than -1 is used as a tournament index: the player is placed in that
		// tournament's country zone and, if none is set yet, takes its ground as training surface.
		Competitor player = CGame.WorldTour.GetPlayer(a);
		if (player.Rating != -1)
		{
			player.InCoachCenter = false;
			TournamentScheduler.TournamentInfo info = CGame.WorldTour.Tournaments[(int)player.Rating];
			player.CurrentLocation = CGame.WorldTour.Countries[(int)info.Country].Zone;
			if (player.TrainingSurface == -1)
			{
				player.TrainingSurface = info.Ground;
			}
		}
		else
		{
			// A player with no tournament stays at the coach centre and trains on the surface
			// given by GetPrimarySkill, which is also copied into Position.
			player.InCoachCenter = true;
			player.CurrentLocation = -1;
			player.TrainingSurface = (short)this.GetPrimarySkill();
			state.Position = (int)player.TrainingSurface;
		}
		player.Human = true;
		player.Reserved = this.OwnerId;
		// Stores this player's index in PlayerStates; IsSelected relies on it.
		player.Morale = (byte)this.PlayerCount;
		CGame.WorldTour.SetFatigueState(player, CGame.WorldTour.LoadCourtFactor(player.TrainingSurface, null, 2f));
		state.Value = (state.Confidence = CGame.WorldTour.GetCompetitionReputation(player));
		// Starting cash is derived from Value scaled by 10 plus 5000, passed through
		// RoundUpMagnitude.
		state.Cash = TournamentScheduler.RoundUpMagnitude((int)(state.Value * 10f) + 5000, 3, 25);
		state.Serve = bank.Skill[24];
		state.Return = bank.Skill[25];
		state.RecoveryRate = (bank.IsJunior() ? 8 : 8);
		state.BonusLevel = 0;
		ArrayUtil.ckh<int>(state.Counters);
		// Win streaks are rebuilt only once the season has started, by replaying the 52 stored
		// match records of each of the two kinds.
		if (CGame.WorldTour.Calendar.Week > 0)
		{
			int kind;
			int week = CGame.WorldTour.Calendar.Week;
			for (kind = 0; kind < 2; kind++)
			{
				for (int k = 0; k < 52; k++)
				{
					// Wraps the week so the bit stays below 52 and 1L << weekBit fits in a long.
					int weekBit = (week + k) % 52;
					// k runs 0..51 while the record index runs 51 down to 0.
					MatchState pastMatch = bank.Gear[kind][51 - k];
					if (pastMatch.Seed != -1 && !pastMatch.HasFlag(MatchState.MatchFlags.Ready))
					{
						TournamentScheduler.TournamentInfo tournament = CGame.WorldTour.Tournaments[(int)pastMatch.Seed];
						TournamentScheduler.CategoryInfo category = CGame.WorldTour.Categories[(int)tournament.Category];
						// Only categories with TypeRank 0 touch the achievement counters: a
						// LostRound of 0 counts as a win and extends the streak when Tour is 0,
						// and any other LostRound clears both.
						if (category.TypeRank == 0)
						{
							if (pastMatch.LostRound == 0)
							{
								CGame.WorldTour.IncrementAchievementStat(player, AchievementStat.fax, category.Tour, kind);
								if (category.Tour == 0)
								{
									state.WinStreaks[kind]++;
								}
							}
							else
							{
								CGame.WorldTour.ClearAchievementStat(player, AchievementStat.fax, category.Tour, kind);
								if (category.Tour == 0)
								{
									state.WinStreaks[kind] = 0;
								}
							}
						}
						else if ((CGame.WorldTour.StartTicks & 1L << weekBit) != 0L)
						{
							// Any other recorded match in a week whose StartTicks bit is set
							// breaks the streak.
							state.WinStreaks[kind] = 0;
						}
					}
					else if ((CGame.WorldTour.StartTicks & 1L << weekBit) != 0L)
					{
						// Weeks without a usable record also break the streak if their StartTicks
						// bit is set.
						state.WinStreaks[kind] = 0;
					}
				}
			}
		}
		// Sets the four shot plans to fixed directions, one per index, all with the same intensity
		// and placement.
		for (int l = 0; l < 4; l++)
		{
			CoachState.PlayerState.ShotPlan plan = state.ShotPlans[l];
			switch (l)
			{
			case 0:
				plan.Direction = ActivityKind.ezn;
				break;
			case 1:
				plan.Direction = ActivityKind.ezq;
				break;
			case 2:
				plan.Direction = ActivityKind.ezg;
				break;
			case 3:
				plan.Direction = ActivityKind.ezj;
				break;
			}
			plan.Intensity = ActivityFocus.ezw;
			plan.Placement = ActivityArea.ezt;
		}
		state.Drive = bank.Skill[18];
		// Counted only after every field is set; the steps below read the competitor, not the
		// count.
		this.PlayerCount++;
		CGame.WorldTour.SetHostTeam(player, player.Rating);
		// RankHistory has MaxYear2 rows, so Calendar.StartOffset must not exceed that.
		for (int m = 0; m < CGame.WorldTour.Calendar.StartOffset; m++)
		{
			for (int n = 0; n < 2; n++)
			{
				CGame.WorldTour.RefreshSeats(a, m, n);
				state.RankHistory[m][n][2] = -1;
				// Column 1 is a running total: it starts from the previous row's value and then
				// adds each tour's Gain.
				state.RankHistory[m][n][1] = ((m <= 0) ? 0 : state.RankHistory[m - 1][n][1]);
				for (int tour = 0; tour < 2; tour++)
				{
					TournamentScheduler.CompetRound round = CGame.WorldTour.QualifGroups[tour][n];
					MatchState lastMatch = CGame.WorldTour.WeekMatchStates[51];
					// Column 0 holds tour 0's position and column 4 tour 1's, both taken from the
					// week 51 match state.
					state.RankHistory[m][n][(tour != 0) ? 4 : 0] = (int)lastMatch.Pos[tour][0];
					state.RankHistory[m][n][1] += (int)round.Gain;
					// The number of stat flags summed depends on the tour's category class.
					int flagCount = (int)CGame.WorldTour.ClassifyCategory((TourLevel)(sbyte)tour);
					int total = 0;
					for (int f = 0; f < flagCount; f++)
					{
						total += round.StatFlags[f];
					}
					// Columns 3 and 5 hold cumulative flag totals for tours 0 and 1, each row
					// adding the previous row's total.
					int column = (tour == 0) ? 3 : 5;
					state.RankHistory[m][n][column] = total;
					if (m > 0)
					{
						state.RankHistory[m][n][column] += state.RankHistory[m - 1][n][column];
					}
				}
			}
		}
	}

	/// <summary>
	/// True only for a human competitor owned by this coach whose state, found through its Morale
	/// index, sits in the selected slot.
	/// </summary>
	internal bool IsSelected(int a)
	{
		Competitor player = CGame.WorldTour.GetPlayer(a);
		return player.Human && player.Reserved == this.OwnerId && this.PlayerStates[(int)player.Morale].SlotIndex == this.SelectedSlot;
	}

	/// <summary>
	/// Returns the first slot holding contract a, or -1; slot 30 matches 80 once Initialize has
	/// bound it.
	/// </summary>
	internal int FindSlot(int a)
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].Num == a)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// a is the slot index; b suppresses the notice and the release of a slot that nobody could pay
	/// for.
	/// </summary>
	internal void SettlePayment(int a, bool b = false)
	{
		bool shared = false;
		CoachState.Slot slot = this.Slots[a];
		// Empty slots and the coach's own contract are never charged.
		if (slot.Num < 0 || slot.Num == 80)
		{
			return;
		}
		int payers = 0;
		int brokeTraveller = -1;
		int travelIndex = -1;
		// Players with no cash are removed from both masks. The last such player who also travels
		// with an assigned slot is remembered so that, if others can still pay, that player can be
		// put back.
		for (int i = 0; i < this.PlayerCount; i++)
		{
			if ((slot.PayFor & 1 << i) != 0)
			{
				if (this.PlayerStates[i].Cash <= 0)
				{
					if (slot.SlotIndex != -1 && (slot.TravelWith & 1 << i) != 0)
					{
						brokeTraveller = i;
					}
					// The masks are shorts, so player bits above 15 would be lost; PlayerStates
					// holds nine.
					slot.PayFor &= (short)(~(1 << i));
					slot.TravelWith &= (short)(~(1 << i));
				}
				else
				{
					payers++;
				}
			}
			if (slot.SlotIndex == this.PlayerStates[i].SlotIndex)
			{
				travelIndex = i;
			}
		}
		// Clears the slot's assignment when no live player shares its SlotIndex.
		if (slot.SlotIndex != -1 && travelIndex == -1)
		{
			slot.SlotIndex = -1;
		}
		// If nobody can pay, the wage is split across every player and the slot is released
		// afterwards unless b is set.
		if (payers == 0)
		{
			payers = this.PlayerCount;
			shared = true;
		}
		else if (brokeTraveller != -1)
		{
			// Expects every other traveller to have been stripped, then puts the remembered broke
			// traveller back as a payer.
			CAssert.Check(slot.TravelWith == 0, "");
			slot.PayFor |= (short)(1 << brokeTraveller);
			slot.TravelWith |= (short)(1 << brokeTraveller);
			payers++;
		}
		// Ceiling division: a wage of 100 over 3 payers gives (100 + 2) / 3 = 34 each.
		int share = (CGame.WorldTour.Teams2[(int)slot.Num].WeeklyWage + payers - 1) / payers;
		for (int j = 0; j < this.PlayerCount; j++)
		{
			if ((slot.PayFor & 1 << j) != 0 || shared)
			{
				CGame.WorldTour.ChargeCash(this.PlayerStates[j], ActionType.ewv, share);
			}
		}
		// Only a shared charge releases the slot: the notice is sent using the first player's tour
		// number, the slot is emptied and the hire count drops.
		if (shared && !b)
		{
			CGame.WorldTour.OpenMenu(TournamentScheduler.MessageKind.Skill26, -1, -1, this.PlayerStates[0].TourNum, slot.Num, 0f, false);
			slot.Num = -1;
			this.HiredCount--;
		}
	}

	/// <summary>
	/// Runs SettlePayment on all 31 slots without suppressing releases.
	/// </summary>
	internal void SettleAllPayments()
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			this.SettlePayment(i, false);
		}
	}

	/// <summary>
	/// One hired-contract slot: Num is the contract index (-1 when empty), PayFor and TravelWith
	/// are per-player bit masks, and SlotIndex is matched against PlayerState.SlotIndex.
	/// </summary>
	internal class Slot
	{
		internal int Write(FileUtil a)
		{
			a.ekp(this.Num);
			a.ekg(this.PayFor);
			a.ekg(this.TravelWith);
			a.ekg(this.SlotIndex);
			return 0;
		}

		internal void Load(FileUtil a, int b)
		{
			this.Num = a.ejy();
			this.PayFor = a.ejp();
			this.TravelWith = a.ejp();
			this.SlotIndex = a.ejp();
		}

		/// <summary>
		/// Stored as sbyte, so contract indexes must stay within -128..127 to round-trip through
		/// Write and Load.
		/// </summary>
		internal sbyte Num = -1;
		internal short PayFor;
		internal short TravelWith;
		internal short SlotIndex;
	}

	/// <summary>
	/// One goal entry with two progress snapshots; Write and Load share a fixed field order.
	/// </summary>
	internal class CoachGoal
	{
		internal int Write(FileUtil a)
		{
			a.ekg(this.GoalScore);
			a.ekg(this.GoalRank);
			a.ekg(this.DropRank);
			this.Progress.Write(a);
			this.End.Write(a);
			a.eko(this.PercentForCoach);
			a.eko(this.GoalCompet);
			a.eko(this.GoalType);
			a.eko((byte)this.Result);
			a.ekk(this.Junior);
			return 0;
		}

		internal void Load(FileUtil a, int b)
		{
			this.GoalScore = a.ejp();
			this.GoalRank = a.ejp();
			this.DropRank = a.ejp();
			this.Progress.Load(a, b);
			this.End.Load(a, b);
			this.PercentForCoach = a.ejx();
			this.GoalCompet = a.ejx();
			this.GoalType = a.ejx();
			this.Result = (CareerResult)a.ejx();
			this.Junior = a.ejt();
		}

		internal short GoalScore;
		internal short GoalRank;
		internal short DropRank;
		internal byte PercentForCoach;
		internal byte GoalCompet;
		internal byte GoalType;
		internal CareerResult Result;
		internal bool Junior;
		/// <summary>
		/// Both snapshots are created up front so Load can fill them in place.
		/// </summary>
		internal CoachState.CoachGoal.GoalProgress Progress = new CoachState.CoachGoal.GoalProgress();
		internal CoachState.CoachGoal.GoalProgress End = new CoachState.CoachGoal.GoalProgress();

		/// <summary>
		/// A reputation, two rank values and a week, written in that order.
		/// </summary>
		internal class GoalProgress
		{
			internal int Write(FileUtil a)
			{
				a.ekf(this.Reputation);
				for (int i = 0; i < this.Rank.Length; i++)
				{
					a.ekg(this.Rank[i]);
				}
				a.ekg(this.Week);
				return 0;
			}

			internal void Load(FileUtil a, int b)
			{
				this.Reputation = a.ejo();
				for (int i = 0; i < this.Rank.Length; i++)
				{
					this.Rank[i] = a.ejp();
				}
				this.Week = a.ejp();
			}

			/// <summary>
			/// Fixed at two entries; Write and Load loop over Length, so changing the size changes
			/// the data layout.
			/// </summary>
			internal short[] Rank = new short[2];
			internal short Week;
			internal float Reputation;
		}
	}

	/// <summary>
	/// Per-player career state. Its arrays are all allocated at construction with fixed sizes, and
	/// Write/Load traverse them in full, so any size change alters the stream layout.
	/// </summary>
	internal class PlayerState
	{
		internal bool PartnerChanged;
		internal EntryPhase DoQualif;
		internal int TourNum;
		internal int ExtraRounds;
		internal float Stamina;
		internal float Confidence;
		internal short Phase;
		internal PlayStyle MatchTactic;
		internal sbyte EnergyMode;
		internal int Cash;
		internal bool IsInTeam;
		internal bool IsAvailable;
		internal bool IsBusy;
		internal byte PlaneClass;
		internal byte HotelStar;
		internal byte Style;
		internal short SlotIndex;
		internal short RankTrend;
		internal short Wins;
		internal short Losses;
		internal short Seed;
		internal float Serve;
		internal float Return;
		internal int Strength;
		internal sbyte InjuryNum;
		internal InjuryLevel InjuryGravity;
		internal float CurrentFatigue;
		internal float MaxFatigue;
		internal float FatiguePenalty;
		internal float PlayEfficiency;
		internal bool Retired;
		internal ForfeitKind Forfeit;
		internal sbyte Sponsor;
		internal sbyte Objective;
		internal float Pressure;
		internal byte NbObjective;
		internal byte NbObjectiveDone;
		internal byte SponsorTaxes;
		internal short SponsorNbWeek;
		internal short SponsorTotalWeek;
		internal int SponsorWage;
		internal int ObjectiveWage;
		internal float Value;
		internal short GoalRank;
		internal short DropRank;
		internal short Form;
		internal short Ranking;
		internal byte PercentForCoach;
		internal byte NbWeekUnderDropRank;
		internal byte GoalCompet;
		internal TourLevel GoalTour;
		internal bool GoalDone;
		internal short Points;
		internal short Games;
		internal short Sets;
		internal short Breaks;
		internal float Speed;
		internal float Spin;
		internal float Power;
		internal TourLevel Category;
		internal int Coins;
		internal int Bonus;
		internal float Drive;
		internal bool Pending;
		internal int ExtraCash;
		/// <summary>
		/// Dimensions MaxYear2 x 2 x 8; AddPlayer uses columns 0 to 5 as described there.
		/// </summary>
		internal int[][][] RankHistory;
		/// <summary>
		/// Two kinds, each with 52 * MaxYear2 entries.
		/// </summary>
		internal MatchState[][] Matches;
		internal short RoundIndex;
		internal float FormScore;
		internal bool HasInjury;
		internal bool CanPlay;
		internal float Weight;
		internal float Reach;
		internal bool AutoRebook;
		internal sbyte Priority;
		internal sbyte Mood;
		internal sbyte Workload;
		internal int Position;
		internal int RecoveryRate;
		internal int BonusLevel;
		/// <summary>
		/// 53 entries; AddPlayer marks each one empty with Tournament -1.
		/// </summary>
		internal CoachState.PlayerState.TournamentEntry[] Tournaments = ArrayFactory.CreateDyCoreItemArray(53);
		/// <summary>
		/// 3 + MaxYear2 rows of 13 counters, written row-major.
		/// </summary>
		internal int[,] Counters = new int[3 + TournamentScheduler.MaxYear2, 13];
		internal float[] Ratings = new float[42];
		internal CoachState.PlayerState.ShotPlan[] ShotPlans = ArrayUtil.cjw<CoachState.PlayerState.ShotPlan>(4, true);
		internal int[] MaxTournamentThisYear = new int[2];
		internal int[] NbTournamentLeftThisYear = new int[2];
		internal short[,,,] RoundStats = new short[2, 2, 3, 24];
		internal short[,,,] SetStats = new short[2, 2, 11, 7];
		/// <summary>
		/// Two streaks, indexed by the same kind value (0 or 1) as the match records replayed in
		/// AddPlayer.
		/// </summary>
		internal int[] WinStreaks = new int[2];
		internal CoachState.PlayerState.PlayerStats Settings = new CoachState.PlayerState.PlayerStats();

		/// <summary>
		/// Allocated here rather than in field initializers because the sizes depend on
		/// TournamentScheduler.MaxYear2.
		/// </summary>
		public PlayerState()
		{
			RankHistory = ArrayUtil.cjy<int>(TournamentScheduler.MaxYear2, 2, 8, true);
			Matches = ArrayFactory.CreateFeCellGrid(2, 52 * TournamentScheduler.MaxYear2);
		}

		/// <summary>
		/// Sets MaxFatigue and CurrentFatigue to -1, so the fatigue ratio used below is 1 until
		/// real values arrive.
		/// </summary>
		internal void ResetForTournament()
		{
			InjuryGravity = InjuryLevel.faa;
			InjuryNum = -1;
			MaxFatigue = CurrentFatigue = -1f;
			PlayEfficiency = 1f;
			FatiguePenalty = 0f;
			IsBusy = false;
			CanPlay = false;
			ArrayUtil.ckh<short>(RoundStats);
			ArrayUtil.ckh<short>(SetStats);
			// Zeroes every row, then marks columns 0 and 4 with -1 for no position yet.
			for (int i = 0; i < RankHistory.Length; i++)
			{
				for (int j = 0; j < RankHistory[i].Length; j++)
				{
					ArrayUtil.ckh<int>(RankHistory[i][j]);
					// Zeroes every row, then marks columns 0 and 4 with -1 for no position yet.
					RankHistory[i][j][4] = RankHistory[i][j][0] = -1;
				}
			}
		}

		/// <summary>
		/// For example, penalty 0.4 with 5 of 10 fatigue gives (1 - 0.2) * 0.75 = 0.6; just after a
		/// reset both fatigue values are -1, so the result is (1 - penalty) * 0.75.
		/// </summary>
		internal float GetFatigueFactor()
		{
			return (1f - FatiguePenalty * CurrentFatigue / MaxFatigue) * 0.75f;
		}

		internal float GetEfficiency()
		{
			if (InjuryGravity == 0)
			{
				return 1f;
			}
			// Mathf.Lerp clamps its factor to 0..1; with PlayEfficiency 0.6 and half fatigue the
			// result is 0.8.
			return Mathf.Lerp(1f, PlayEfficiency, CurrentFatigue / MaxFatigue);
		}

		internal bool IsInjured()
		{
			return InjuryGravity != 0;
		}

		/// <summary>
		/// a picks the second counter pair. A MaxTournamentThisYear of 0 means no limit; otherwise
		/// at least one entry must remain.
		/// </summary>
		internal bool CanEnterTournament(bool a)
		{
			int index = a ? 1 : 0;
			return MaxTournamentThisYear[index] == 0 || NbTournamentLeftThisYear[index] > 0;
		}

		/// <summary>
		/// Field order must match Load exactly; the returned 6 is not used by CoachState.Save,
		/// which returns its own number.
		/// </summary>
		internal int Write(FileUtil a)
		{
			a.ekk(PartnerChanged);
			a.eko((byte)DoQualif);
			for (int i = 0; i < Tournaments.Length; i++)
			{
				Tournaments[i].Write(a);
			}
			a.eki(TourNum);
			a.ekf(Stamina);
			a.ekg(Phase);
			a.ekf(Confidence);
			a.eko((byte)MatchTactic);
			a.ekp(EnergyMode);
			a.eki(Cash);
			for (int i = 0; i < Counters.GetLength(0); i++)
			{
				for (int j = 0; j < Counters.GetLength(1); j++)
				{
					a.eki(Counters[i, j]);
				}
			}
			a.ekk(IsInTeam);
			a.ekk(IsAvailable);
			a.ekk(IsBusy);
			a.eko(PlaneClass);
			a.eko(HotelStar);
			a.eko(Style);
			a.ekg(SlotIndex);
			a.ekg(RankTrend);
			a.ekg(Wins);
			a.ekg(Losses);
			a.ekg(Seed);
			a.ekf(Serve);
			a.ekf(Return);
			a.eki(Strength);
			a.ekp(InjuryNum);
			a.eko((byte)InjuryGravity);
			a.ekf(CurrentFatigue);
			a.ekf(MaxFatigue);
			a.ekf(FatiguePenalty);
			a.ekf(PlayEfficiency);
			a.ekk(Retired);
			a.eko((byte)Forfeit);
			a.ekp(Sponsor);
			a.ekp(Objective);
			a.ekf(Pressure);
			a.eko(NbObjective);
			a.eko(NbObjectiveDone);
			a.eko(SponsorTaxes);
			a.ekg(SponsorNbWeek);
			a.ekg(SponsorTotalWeek);
			a.eki(SponsorWage);
			a.eki(ObjectiveWage);
			a.ekf(Value);
			a.ekg(GoalRank);
			a.ekg(DropRank);
			a.ekg(Form);
			a.eko(PercentForCoach);
			a.ekg(Ranking);
			a.eko(NbWeekUnderDropRank);
			a.eko(GoalCompet);
			a.eko((byte)(sbyte)GoalTour);
			a.ekk(GoalDone);
			a.ekg(Points);
			a.ekg(Games);
			a.ekg(Sets);
			a.ekg(Breaks);
			a.ekf(Speed);
			a.ekf(Spin);
			a.ekf(Power);
			for (int i = 0; i < Ratings.Length; i++)
			{
				a.ekf(Ratings[i]);
			}
			a.eko((byte)(sbyte)Category);
			for (int i = 0; i < ShotPlans.Length; i++)
			{
				ShotPlans[i].Write(a);
			}
			a.eki(Coins);
			a.eki(Bonus);
			a.ekf(Drive);
			for (int i = 0; i < MaxTournamentThisYear.Length; i++)
			{
				a.eki(MaxTournamentThisYear[i]);
			}
			for (int i = 0; i < NbTournamentLeftThisYear.Length; i++)
			{
				a.eki(NbTournamentLeftThisYear[i]);
			}
			a.ekk(Pending);
			for (int i = 0; i < RoundStats.GetLength(0); i++)
			{
				for (int j = 0; j < RoundStats.GetLength(1); j++)
				{
					for (int k = 0; k < RoundStats.GetLength(2); k++)
					{
						for (int l = 0; l < RoundStats.GetLength(3); l++)
						{
							a.ekg(RoundStats[i, j, k, l]);
						}
					}
				}
			}
			for (int i = 0; i < WinStreaks.Length; i++)
			{
				// Streaks are narrowed to short on write and widened back on read.
				a.ekg((short)WinStreaks[i]);
			}
			for (int i = 0; i < SetStats.GetLength(0); i++)
			{
				for (int j = 0; j < SetStats.GetLength(1); j++)
				{
					for (int k = 0; k < SetStats.GetLength(2); k++)
					{
						for (int l = 0; l < SetStats.GetLength(3); l++)
						{
							a.ekg(SetStats[i, j, k, l]);
						}
					}
				}
			}
			for (int i = 0; i < RankHistory.Length; i++)
			{
				for (int j = 0; j < RankHistory[i].Length; j++)
				{
					for (int k = 0; k < RankHistory[i][j].Length; k++)
					{
						a.eki(RankHistory[i][j][k]);
					}
				}
			}
			for (int i = 0; i < Matches.Length; i++)
			{
				for (int j = 0; j < Matches[i].Length; j++)
				{
					Matches[i][j].Save(a);
				}
			}
			Settings.SaveStats(a);
			a.ekg(RoundIndex);
			a.ekf(FormScore);
			a.ekk(HasInjury);
			a.ekk(CanPlay);
			a.ekf(Weight);
			a.ekf(Reach);
			a.ekk(AutoRebook);
			a.ekp(Priority);
			a.ekp(Mood);
			a.ekp(Workload);
			a.eki(Position);
			// Written as sbyte, so these values must fit -128..127 to read back unchanged.
			a.ekp((sbyte)RecoveryRate);
			a.ekp((sbyte)BonusLevel);
			a.ekg((short)ExtraRounds);
			a.eki(ExtraCash);
			// Written as sbyte, so these values must fit -128..127 to read back unchanged.
			return 6;
		}

		/// <summary>
		/// b gates the fields that were added later: data below 3 stores Ranking as a byte, below 6
		/// has no win streaks, and the trailing fields start at 2, 4 and 5.
		/// </summary>
		internal void Load(FileUtil a, int b)
		{
			PartnerChanged = a.ejt();
			DoQualif = (EntryPhase)a.ejx();
			for (int i = 0; i < Tournaments.Length; i++)
			{
				Tournaments[i].Load(a, b);
			}
			TourNum = a.ejr();
			Stamina = a.ejo();
			Phase = a.ejp();
			Confidence = a.ejo();
			MatchTactic = (PlayStyle)a.ejx();
			EnergyMode = a.ejy();
			Cash = a.ejr();
			for (int i = 0; i < Counters.GetLength(0); i++)
			{
				for (int j = 0; j < Counters.GetLength(1); j++)
				{
					Counters[i, j] = a.ejr();
				}
			}
			IsInTeam = a.ejt();
			IsAvailable = a.ejt();
			IsBusy = a.ejt();
			PlaneClass = a.ejx();
			HotelStar = a.ejx();
			Style = a.ejx();
			SlotIndex = a.ejp();
			RankTrend = a.ejp();
			Wins = a.ejp();
			Losses = a.ejp();
			Seed = a.ejp();
			Serve = a.ejo();
			Return = a.ejo();
			Strength = a.ejr();
			InjuryNum = a.ejy();
			InjuryGravity = (InjuryLevel)a.ejx();
			CurrentFatigue = a.ejo();
			MaxFatigue = a.ejo();
			FatiguePenalty = a.ejo();
			PlayEfficiency = a.ejo();
			Retired = a.ejt();
			Forfeit = (ForfeitKind)a.ejx();
			Sponsor = a.ejy();
			Objective = a.ejy();
			Pressure = a.ejo();
			NbObjective = a.ejx();
			NbObjectiveDone = a.ejx();
			SponsorTaxes = a.ejx();
			SponsorNbWeek = a.ejp();
			SponsorTotalWeek = a.ejp();
			SponsorWage = a.ejr();
			ObjectiveWage = a.ejr();
			Value = a.ejo();
			GoalRank = a.ejp();
			DropRank = a.ejp();
			Form = a.ejp();
			PercentForCoach = a.ejx();
			// Ranking is read as a short from 3 upward and as a byte below that.
			Ranking = b >= 3 ? a.ejp() : a.ejx();
			NbWeekUnderDropRank = a.ejx();
			GoalCompet = a.ejx();
			GoalTour = (TourLevel)(sbyte)a.ejx();
			GoalDone = a.ejt();
			Points = a.ejp();
			Games = a.ejp();
			Sets = a.ejp();
			Breaks = a.ejp();
			Speed = a.ejo();
			Spin = a.ejo();
			Power = a.ejo();
			for (int i = 0; i < Ratings.Length; i++)
			{
				Ratings[i] = a.ejo();
			}
			Category = (TourLevel)(sbyte)a.ejx();
			for (int i = 0; i < ShotPlans.Length; i++)
			{
				ShotPlans[i].Load(a, b);
			}
			Coins = a.ejr();
			Bonus = a.ejr();
			Drive = a.ejo();
			for (int i = 0; i < MaxTournamentThisYear.Length; i++)
			{
				MaxTournamentThisYear[i] = a.ejr();
			}
			for (int i = 0; i < NbTournamentLeftThisYear.Length; i++)
			{
				NbTournamentLeftThisYear[i] = a.ejr();
			}
			Pending = a.ejt();
			for (int i = 0; i < RoundStats.GetLength(0); i++)
			{
				for (int j = 0; j < RoundStats.GetLength(1); j++)
				{
					for (int k = 0; k < RoundStats.GetLength(2); k++)
					{
						for (int l = 0; l < RoundStats.GetLength(3); l++)
						{
							RoundStats[i, j, k, l] = a.ejp();
						}
					}
				}
			}
			// Without stored streaks they are zeroed so no stale values remain from earlier use of
			// this object.
			if (b >= 6)
			{
				for (int i = 0; i < WinStreaks.Length; i++)
				{
					WinStreaks[i] = a.ejp();
				}
			}
			else
			{
				ArrayUtil.ckh<int>(WinStreaks);
			}
			for (int i = 0; i < SetStats.GetLength(0); i++)
			{
				for (int j = 0; j < SetStats.GetLength(1); j++)
				{
					for (int k = 0; k < SetStats.GetLength(2); k++)
					{
						for (int l = 0; l < SetStats.GetLength(3); l++)
						{
							SetStats[i, j, k, l] = a.ejp();
						}
					}
				}
			}
			for (int i = 0; i < RankHistory.Length; i++)
			{
				for (int j = 0; j < RankHistory[i].Length; j++)
				{
					for (int k = 0; k < RankHistory[i][j].Length; k++)
					{
						RankHistory[i][j][k] = a.ejr();
					}
				}
			}
			for (int i = 0; i < Matches.Length; i++)
			{
				for (int j = 0; j < Matches[i].Length; j++)
				{
					Matches[i][j].Load(a, b);
				}
			}
			Settings.Load(a, b);
			RoundIndex = a.ejp();
			FormScore = a.ejo();
			HasInjury = a.ejt();
			CanPlay = a.ejt();
			Weight = a.ejo();
			Reach = a.ejo();
			AutoRebook = a.ejt();
			Priority = a.ejy();
			Mood = a.ejy();
			Workload = a.ejy();
			Position = a.ejr();
			// Defaults are set first so each gated read below only overwrites what the stream
			// actually carries.
			RecoveryRate = 8;
			BonusLevel = 0;
			ExtraRounds = 0;
			ExtraCash = 0;
			// Nested so that each higher threshold implies the lower ones: 2 adds the recovery and
			// bonus bytes, 4 adds ExtraRounds and 5 adds ExtraCash.
			if (b >= 2)
			{
				RecoveryRate = a.ejy();
				BonusLevel = a.ejy();
				if (b >= 4)
				{
					ExtraRounds = a.ejp();
					if (b >= 5)
					{
						ExtraCash = a.ejr();
					}
				}
			}
		}

		/// <summary>
		/// Profile fields with a compact byte form through ByteWriter and ByteReader, separate from
		/// the FileUtil stream.
		/// </summary>
		internal class PlayerProfile
		{
			internal static int GetProfileVersion()
			{
				return 5;
			}

			/// <summary>
			/// Read back by LoadProfile in the same five-field order.
			/// </summary>
			internal void SaveProfile(ByteWriter a)
			{
				a.WriteByte((byte)this.Soul);
				a.WriteSByte(this.Level);
				a.WriteByte(this.SubLevel);
				a.WriteBool(this.Female);
				a.WriteByte((byte)this.AutoPos);
			}

			internal void LoadProfile(ByteReader a)
			{
				this.Soul = (PlayerRole)a.ReadByte();
				this.Level = a.dpn();
				this.SubLevel = a.ReadByte();
				this.Female = a.dpo();
				this.AutoPos = (AutoPosition)a.ReadByte();
			}

			internal PlayerRole Soul;
			internal sbyte Level;
			internal byte SubLevel;
			internal bool Female;
			internal AutoPosition AutoPos;
		}

		/// <summary>
		/// Adds shot statistics to the profile; in the FileUtil stream the profile fields come
		/// after the statistics.
		/// </summary>
		internal class PlayerStats : CoachState.PlayerState.PlayerProfile
		{
			internal static int GetStatsVersion()
			{
				return 1;
			}

			/// <summary>
			/// Writes statistics first and profile fields last; Load reads the same order.
			/// </summary>
			internal int SaveStats(FileUtil a)
			{
				for (int i = 0; i < this.Stats.Length; i++)
				{
					for (int j = 0; j < this.Stats[i].Length; j++)
					{
						a.eki(this.Stats[i][j]);
					}
				}
				for (int k = 0; k < this.Dist.Length; k++)
				{
					a.eki(this.Dist[k]);
				}
				for (int l = 0; l < this.Ace.Length; l++)
				{
					a.eki(this.Ace[l]);
				}
				a.ekf(this.BallDiffScale);
				a.ekf(this.PrecisionScale);
				a.eki(this.SessionCount);
				a.ekk(this.Tiredness);
				a.ekp(this.Level);
				a.eko(this.SubLevel);
				a.eko((byte)this.Soul);
				a.ekk(this.Female);
				a.eko((byte)this.AutoPos);
				return CoachState.PlayerState.PlayerStats.GetStatsVersion();
			}

			/// <summary>
			/// Receives the outer b. At 1 or above the profile fields are read; below that they are
			/// filled with defaults and nothing more is read.
			/// </summary>
			internal void Load(FileUtil a, int b)
			{
				for (int i = 0; i < this.Stats.Length; i++)
				{
					for (int j = 0; j < this.Stats[i].Length; j++)
					{
						this.Stats[i][j] = a.ejr();
					}
				}
				for (int k = 0; k < this.Dist.Length; k++)
				{
					this.Dist[k] = a.ejr();
				}
				for (int l = 0; l < this.Ace.Length; l++)
				{
					this.Ace[l] = a.ejr();
				}
				this.BallDiffScale = a.ejo();
				this.PrecisionScale = a.ejo();
				this.SessionCount = a.ejr();
				this.Tiredness = a.ejt();
				// At 1 or above the profile fields are present in the stream.
				if (b >= 1)
				{
					this.Level = a.ejy();
					this.SubLevel = a.ejx();
					this.Soul = (PlayerRole)a.ejx();
					this.Female = a.ejt();
					this.AutoPos = (AutoPosition)a.ejx();
					return;
				}
				// Defaults match what AddPlayer assigns to a new player's profile.
				this.Level = 2;
				this.SubLevel = 0;
				this.Soul = PlayerRole.fdq;
				this.Female = CGame.WorldTour.IsActive;
				this.AutoPos = AutoPosition.fdm;
			}

			/// <summary>
			/// Fills column set 1 of Stats, Dist and Ace from configuration section a, using the
			/// same key names that SaveSettings writes.
			/// </summary>
			internal void Load(string a)
			{
				for (int i = 0; i < CPlayerBnk.ShotNames.Length; i++)
				{
					string key = "ST_" + CPlayerBnk.ShotNames[i];
					string outKey = key + "Out";
					string winnerKey = key + "Wr";
					// Columns 1, 3 and 5 hold count, out and winner figures for set 1, the same b,
					// b+2, b+4 layout SaveSettings uses with b = 1.
					this.Stats[i][1] = ConfigStore.Config.enb(a, key, 0, true);
					this.Stats[i][3] = ConfigStore.Config.enb(a, outKey, 0, true);
					this.Stats[i][5] = ConfigStore.Config.enb(a, winnerKey, 0, true);
				}
				// Stored as hundredths; 12.34 becomes 1234.
				this.Dist[1] = (int)(ConfigStore.Config.ene(a, "ST_Dist", 0f) * 100f);
				this.Ace[1] = ConfigStore.Config.enb(a, "ST_Ace", 0, true);
				// Clamped to 1..2; the next line splits on it.
				this.Soul = (PlayerRole)((byte)Mathf.Clamp(ConfigStore.Config.enb(a, "Soul", 2, true), 1, 2));
				// Soul 1 takes Level from Preview + 1 and reads AutoPos, while Soul 2 reads Level
				// and SubLevel directly.
				if ((byte)this.Soul <= 1)
				{
					this.Level = (sbyte)(ConfigStore.Config.enb(a, "Preview", 1, true) + 1);
					this.SubLevel = 0;
					this.AutoPos = (AutoPosition)Mathf.Clamp(ConfigStore.Config.enb(a, "AutoPos", 2, true), 0, 2);
				}
				else
				{
					this.Level = (sbyte)Mathf.Clamp(ConfigStore.Config.enb(a, "Level", 4, true), 0, 5);
					this.SetSubLevel(ConfigStore.Config.ene(a, "SubLevel", 10f));
				}
				this.Tiredness = ConfigStore.Config.ena(a, "Tiredness", true);
				this.BallDiffScale = ConfigStore.Config.ene(a, "BallDiffScale", 1f);
				this.PrecisionScale = ConfigStore.Config.ene(a, "PrecisionScale", 1f);
				if (this.BallDiffScale <= 0f)
				{
					this.BallDiffScale = 1f;
				}
				if (this.PrecisionScale <= 0f)
				{
					this.PrecisionScale = 1f;
				}
				// Applies to both branches, so a large Preview value still ends within 0..5.
				this.Level = (sbyte)Mathf.Clamp((int)this.Level, 0, 5);
				this.Female = ConfigStore.Config.ena(a, "Female", false);
			}

			/// <summary>
			/// Maps 0..10 onto 250..0 with rounding; 4 gives (byte)(150 + 0.5) = 150, and values
			/// outside the range are clamped first.
			/// </summary>
			internal void SetSubLevel(float a)
			{
				this.SubLevel = (byte)(250f * (1f - 0.1f * Mathf.Clamp(a, 0f, 10f)) + 0.5f);
			}

			/// <summary>
			/// Inverse of SetSubLevel using integer division: 150 gives 10 - 1500 / 250 = 4.
			/// </summary>
			internal int GetSubLevel()
			{
				return 10 - (int)this.SubLevel * 10 / 250;
			}

			/// <summary>
			/// Writes the stats of column set b into configuration section a; SurfaceType.oz skips
			/// every statistic. When c is true the profile keys are not written.
			/// </summary>
			internal void SaveSettings(string a, SurfaceType b, bool c = false)
			{
				// The static Totals buffer is shared by all instances and is cleared at the start
				// of each call.
				ArrayUtil.ckh<int>(CoachState.PlayerState.PlayerStats.Totals);
				for (int i = 0; i < CPlayerBnk.ShotNames.Length; i++)
				{
					if (b != SurfaceType.oz)
					{
						string key = "ST_" + CPlayerBnk.ShotNames[i];
						string outKey = key + "Out";
						string percentKey = key + "%";
						string winnerKey = key + "Wr";
						ConfigStore.Config.eni(a, Localizer.dlr(key), (double)this.Stats[i][(int)b]);
						ConfigStore.Config.eni(a, Localizer.dlr(outKey), (double)this.Stats[i][(int)b + 2]);
						ConfigStore.Config.eni(a, Localizer.dlr(winnerKey), (double)this.Stats[i][(int)b + 4]);
						ConfigStore.Config.eni(a, Localizer.dlr(percentKey), (double)CPlayerBnk.ComputePercent(this.Stats[i][(int)b] - this.Stats[i][(int)b + 2], this.Stats[i][(int)b]));
						CoachState.PlayerState.PlayerStats.Totals[1] += this.Stats[i][(int)b];
						// Row 5's outs are left out of the total out count.
						if (i != 5)
						{
							CoachState.PlayerState.PlayerStats.Totals[2] += this.Stats[i][(int)b + 2];
						}
						CoachState.PlayerState.PlayerStats.Totals[3] += this.Stats[i][(int)b + 4];
					}
				}
				if (b != SurfaceType.oz)
				{
					ConfigStore.Config.eni(a, "ST_Total", (double)CoachState.PlayerState.PlayerStats.Totals[1]);
					ConfigStore.Config.eni(a, "ST_TotalOut", (double)CoachState.PlayerState.PlayerStats.Totals[2]);
					ConfigStore.Config.eni(a, "ST_Total%", (double)CPlayerBnk.ComputePercent(CoachState.PlayerState.PlayerStats.Totals[1] - CoachState.PlayerState.PlayerStats.Totals[2], CoachState.PlayerState.PlayerStats.Totals[1]));
					ConfigStore.Config.eni(a, "ST_TotalWr", (double)CoachState.PlayerState.PlayerStats.Totals[3]);
					ConfigStore.Config.eni(a, "ST_Dist", (double)((float)this.Dist[(int)b] / 100f));
					ConfigStore.Config.eni(a, "ST_Ace", (double)this.Ace[(int)b]);
					ConfigStore.Config.eni(a, "ST_DoubleFault", (double)this.Stats[6][(int)b + 2]);
				}
				// Each key written here is one that Load(string) reads back.
				if (!c)
				{
					ConfigStore.Config.eni(a, "Soul", (double)((byte)this.Soul));
					ConfigStore.Config.eng(a, "Female", this.Female);
					// Soul 1 writes Preview as Level - 1, the inverse of Load(string), and copies
					// Level and SubLevel from section WT_Sav instead of from this object.
					if ((byte)this.Soul <= 1)
					{
						ConfigStore.Config.eni(a, "Preview", (double)(this.Level - 1));
						ConfigStore.Config.eni(a, "Level", (double)ConfigStore.Config.enb("WT_Sav", "Diff", 3, true));
						ConfigStore.Config.eni(a, "SubLevel", (double)ConfigStore.Config.enb("WT_Sav", "SubDiff", 10, true));
						ConfigStore.Config.eni(a, "BallDiffScale", (double)this.BallDiffScale);
						ConfigStore.Config.eni(a, "PrecisionScale", (double)this.PrecisionScale);
					}
					else
					{
						ConfigStore.Config.eni(a, "Level", (double)this.Level);
						// Converts the byte back to the 0..10 scale as a float: 150 gives 4.0.
						ConfigStore.Config.eni(a, "SubLevel", (double)((1f - (float)this.SubLevel / 250f) * 10f));
						ConfigStore.Config.eni(a, "BallDiffScale", (double)((this.BallDiffScale != 0f) ? this.BallDiffScale : 1f));
						ConfigStore.Config.eni(a, "PrecisionScale", (double)((this.PrecisionScale != 0f) ? this.PrecisionScale : 1f));
					}
					ConfigStore.Config.eni(a, "AutoPos", (double)this.AutoPos);
					ConfigStore.Config.eng(a, "Tiredness", this.Tiredness);
				}
				if (b != SurfaceType.oz)
				{
					// The same distance as ST_Dist, scaled by 1.09.
					ConfigStore.Config.eni(a, "ST_DistUS", (double)((float)this.Dist[(int)b] * 1.09f / 100f));
				}
			}

			/// <summary>
			/// Seven rows of six columns; columns b, b+2 and b+4 hold count, out and winner values
			/// for set b.
			/// </summary>
			internal int[][] Stats = ArrayUtil.cjx<int>(7, 6, true);
			internal float BallDiffScale;
			internal int[] Dist = new int[2];
			internal int[] Ace = new int[2];
			internal float PrecisionScale;
			internal int SessionCount;
			internal bool Tiredness;
			internal bool fem { get { return this.Tiredness; } set { this.Tiredness = value; } }
			internal float fek { get { return this.BallDiffScale; } set { this.BallDiffScale = value; } }
			internal byte fei { get { return this.SubLevel; } set { this.SubLevel = value; } }
			/// <summary>
			/// Index 0 is never filled; 1 counts shots, 2 outs and 3 winners.
			/// </summary>
			private static readonly int[] Totals = new int[4];
		}

		/// <summary>
		/// Three enum values, each stored as one byte.
		/// </summary>
		internal class ShotPlan
		{
			internal int Write(FileUtil a)
			{
				a.eko((byte)this.Direction);
				a.eko((byte)this.Placement);
				a.eko((byte)this.Intensity);
				return 0;
			}

			internal void Load(FileUtil a, int b)
			{
				this.Direction = (ActivityKind)a.ejx();
				this.Placement = (ActivityArea)a.ejx();
				this.Intensity = (ActivityFocus)a.ejx();
			}

			internal ActivityKind Direction;
			internal ActivityArea Placement;
			internal ActivityFocus Intensity;
		}

		/// <summary>
		/// One tournament registration: a short index, -1 when empty, plus single and double flags.
		/// </summary>
		internal class TournamentEntry
		{
			internal int Write(FileUtil a)
			{
				a.ekg(this.Tournament);
				a.ekk(this.Single);
				a.ekk(this.Double);
				return 0;
			}

			internal void Load(FileUtil a, int b)
			{
				this.Tournament = a.ejp();
				this.Single = a.ejt();
				this.Double = a.ejt();
			}

			/// <summary>
			/// Same empty state that AddPlayer sets through Tournament = -1.
			/// </summary>
			internal void Reset()
			{
				this.Tournament = -1;
				Double = (Single = false);
			}

			/// <summary>
			/// Copies values, so later changes to a do not affect this entry.
			/// </summary>
			internal void CopyFrom(CoachState.PlayerState.TournamentEntry a)
			{
				this.Tournament = a.Tournament;
				this.Single = a.Single;
				this.Double = a.Double;
			}

			internal short Tournament;
			internal bool Single;
			internal bool Double;
		}
	}
}
