using System.Collections;

// The fields and static tables of the scheduler that the other parts share: scratch buffers,
// config key names and the tables of the simulation. Skills are indexed as in
// CPlayerBnk.SkillNames (42 skills), styles by PlayStyle (nine styles and the doubles row bi, so
// ten rows), difficulties 0 to 5, type ranks by TypeRankKind (11 kinds).
internal partial class TournamentScheduler
{
	static TournamentScheduler()
	{
		// Keys of the six rank curve parameters (CPlayerBnk.RankCurves) in the WT_SkillNorm
		// sections.
		SkillNames = new string[] { "LastRank", "KneeRank", "LastLevel", "KneeLevel", "TopLevel", "CurvePower" };
	}

	// Number of seasons the year tables hold; set by the constructor from WT_Static/MaxYear, at
	// least 25.
	internal static int MaxYear2 = 25;

	// ReservedCount is the capacity of the tournament table (the sections of the base tour file).
	// A tournament number plus it marks a qualifying entry in ArchiveRanks, and a country index
	// plus it marks a stay in that country in SlotIndex.
	internal int QualifOffset
	{
		get { return this.ReservedCount; }
	}

	internal int day
	{
		get { return this.ReservedCount; }
		set { this.ReservedCount = value; }
	}

	internal static string DefaultBankPath = "Ini/Players.ATP.Ini";

	internal static bool IsDriveCheckEnabled = true;

	// The seeded generators of the career; EvolutionTable's state goes into the save (chunk etz).
	internal static EvolutionTable EvolutionTable = new EvolutionTable();

	internal static RandomSource RandomSource = new RandomSource();

	// Exponent of the entry chance of a player in his last season whose rank has fallen behind his
	// planned year rank.
	internal static float LastYearRankExponent = 1f;

	// Scratch buffers.
	internal static float[] MenuArgs = new float[4];

	internal static int[] SetsWon = new int[2];

	internal static int[] PointsScored = new int[2];

	internal static int[] PointCounts = new int[2];

	internal static bool[] ScratchFlags = new bool[2];

	internal static bool[] CarryOverFlags = new bool[2];

	internal static bool[] CutFlags = new bool[2];

	internal static int[] PendingIds = new int[2];

	internal static int[] BestRanks = new int[2];

	internal static bool[] PlayedFlags = new bool[2];

	internal static bool[] BlockedFlags = new bool[2];

	internal static int[] PairedIds = new int[2];

	internal static bool[] qualifiedFlags = new bool[2];

	internal static int[] TopCandidates = new int[2];

	internal static int[] TopCandidateScores = new int[2];

	internal static int[] TeamRanks = new int[2];

	internal static int[] PlayerSlots = new int[2];

	internal static int[,] SeedGrid = new int[2, 2];

	internal static int[] SeatPlayers = new int[4];

	internal static PlayStyle[] SeatStyles = new PlayStyle[4];

	internal static float[] RatingParts = new float[3];

	internal static float[] AgeDecayFactors = new float[3];

	internal static int[] ScratchIds = new int[9];

	internal static bool[][] CountryPlaced = ArrayUtil.cjx<bool>(2, 9, true);

	internal static int[] WeekTournaments = new int[TournamentScheduler.MaxSlots];

	// A draw of up to 128 entrants plus the end mark that FillDraw clears.
	internal static int[] DrawBuffer = new int[129];

	internal static int[] CountryOrder = new int[128];

	internal static int[] seedOrder = new int[128];

	internal static TournamentScheduler.Match2[] matchNodes = global::ArrayFactory.CreateBkTileArray(128);

	internal static TournamentScheduler.MatchStats[] StatsBuffer = ArrayUtil.cjw<TournamentScheduler.MatchStats>(2, true);

	// Ranking tables of both tours for one player and year (FindRankTable).
	internal static TournamentScheduler.BankSnapshot[] PairBuffer = new TournamentScheduler.BankSnapshot[2];

	// Positions of a player past the end of the year, per tour: column 0 week 51 of the year,
	// columns 1 and 2 weeks 51 and 50 of the year before.
	internal static short[,] cutoffs = new short[2, 3];

	// Week count at which each of the 200 pairings of a tour was last scored.
	internal static sbyte[] weekSlots = new sbyte[200];

	// The pairing a pair is built in before it earns a slot of the table.
	internal static TournamentScheduler.Pairing NullPairing = new TournamentScheduler.Pairing();

	// Results of the weeks past the end of the year, which are discarded.
	internal static MatchState PlaceholderPlayer = new MatchState();

	internal static float[] SurfaceFactors = new float[43];

	internal static ulong[] ChecksumWords = new ulong[1];

	internal static uint[] ChecksumFields = new uint[4];

	// Statistics of the simulated points, per competition, logged once a year.
	internal static int[] TotalPoints = new int[2];

	internal static int[] TotalSets = new int[2];

	internal static int[] TotalTieBreaks = new int[2];

	internal static int[] PresetSizes = new int[2];

	internal static bool StatsLogged;

	// Bits of the match bonuses of each side: 1 power beats reflexes, 2 and 4 good and great drop
	// shots, 8 and 16 pressure on consistency, 32 pressure on precision, 64 and 128 wing play, 256
	// left-hander, 512 weak opponent.
	internal static int[] BonusMask = new int[2];

	internal static float[] ScoreWeights = new float[6];

	// Sorting of the seed columns (SortSeeds) and of the pairing column.
	internal static IComparer defaultComparer = new TournamentScheduler.SeedComparer();

	internal static IComparer rankComparer = new TournamentScheduler.PairingComparer();

	// Config keys.
	// Keys of the player sheet for the player (row 0) and the partner (row 1).
	internal static string[][] ConfigKeys = new string[][]
	{
		new string[] { "Name", "LastName", "UpperName", "Country", "CountryS", "NbTrainingHour", "HumanNum", "GoalType", "PercentForCoach", "GoalRank", "DropRank", "GoalCompet", "GoalTour" },
		new string[] { "NameP", "LastNameP", "UpperNameP", "CountryP", "CountrySP", "NbTrainingHourP", "HumanNumP", "GoalTypeP", "PercentForCoachP", "GoalRankP", "DropRankP", "GoalCompetP", "GoalTourP" },
	};

	// Filled by LoadStaticConfig, once per training slot.
	internal static string[] JuniorSkillKeys = new string[4];

	internal static string[] JuniorTacticKeys = new string[4];

	internal static string[] JuniorModeKeys = new string[4];

	// One key per difficulty.
	internal static string[] DifficultyKeys = new string[] { "SkillGain0", "SkillGain1", "SkillGain2", "SkillGain3", "SkillGain4", "SkillGain5" };

	internal static string[] DifficultyCfgKeys = new string[] { "HourFactor0", "HourFactor1", "HourFactor2", "HourFactor3", "HourFactor4", "HourFactor5" };

	internal static string[] DifficultyCfgLabels = new string[] { "XpFactor0", "XpFactor1", "XpFactor2", "XpFactor3", "XpFactor4", "XpFactor5" };

	internal static string[] AgeDifficultyNames = new string[] { "AgeDecay0", "AgeDecay1", "AgeDecay2", "AgeDecay3", "AgeDecay4", "AgeDecay5" };

	internal static string[] CoachDifficultyKeys = new string[] { "Fatigue0", "Fatigue1", "Fatigue2", "Fatigue3", "Fatigue4", "Fatigue5" };

	internal static string[] PotentialKeys = new string[] { "Potential0", "Potential1", "Potential2", "Potential3", "Potential4", "Potential5" };

	// The money columns of CoachState.PlayerState.Counters (see ActionType).
	internal static string[] FieldKeys = new string[] { "Prize", "Taxes", "Income", "Sponsor", "Withdrawal", "CoachShare", "Staff", "Flight", "Hotel", "Equipment", "BasicNeeds", "Food", "Total" };

	// One key per bit of BonusMask.
	internal static string[] BonusKeys = new string[] { "Bonus0", "Bonus1", "Bonus2", "Bonus3", "Bonus4", "Bonus5", "Bonus6", "Bonus7", "Bonus8", "Bonus9" };

	// The end-of-game boards by ScoreKind; the Combined board also holds the weights of the others.
	internal static string[] SectionNames = new string[] { "EOG_Coach", "EOG_Titles", "EOG_RecordA", "EOG_TopTitles", "EOG_RecordB", "EOG_Combined" };

	internal static string[] AltSectionNames = new string[] { "EOG_CoachWTA", "EOG_TitlesWTA", "EOG_RecordAWTA", "EOG_TopTitlesWTA", "EOG_RecordBWTA", "EOG_CombinedWTA" };

	// Banners of the tour export by CategoryGroup.
	internal static string[] SectionTitles = new string[] { "Tournaments", "Tour 2", "Top Tournaments", "Junior Tournaments" };

	// The menu of each MessageKind.
	internal static string[] MenuNames = TournamentScheduler.NumberedKeys("WT_Message", 44, 0);

	internal static string[] MonthNames = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

	internal static byte[] DaysPerMonth = new byte[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

	internal static string[] TalentNames = TournamentScheduler.NumberedKeys("Talent", 18, 1);

	// The Style of the player files by PlayStyle, and the same in lower case for parsing.
	internal static string[] StyleLabels = new string[] { "Defender", "Hitter", "Baseliner", "Volleyer", "ServeVolley", "AllRounder", "BigServer", "Slicer", "Counterpuncher", "Doubles" };

	internal static string[] StyleKeys = new string[] { "defender", "hitter", "baseliner", "volleyer", "servevolley", "allrounder", "bigserver", "slicer", "counterpuncher", "doubles" };

	// Skill tables.
	// Skills that training and potential apply to.
	internal static bool[] EnabledSkills
	{
		get { return CPlayerBnk.TrainableSkills; }
	}

	// Skills that ApplyDevelopment scales; set by LoadStaticConfig (all but CopiedSkills).
	internal static bool[] SlotUnlocked = new bool[42];

	// The form skills, which change during a match and are copied back rather than scaled.
	internal static SkillKind[] CopiedSkills = new SkillKind[] { (SkillKind)24, (SkillKind)25 };

	// The skills rescaled to the rating by ResetPlayerSkills: the trainable ones, then
	// DoubleSpirit (36), which must stay last.
	internal static SkillKind[] CoreSkillIds = new SkillKind[]
	{
		(SkillKind)0, (SkillKind)1, (SkillKind)2, (SkillKind)3, (SkillKind)4, (SkillKind)5, (SkillKind)6, (SkillKind)7, (SkillKind)8,
		(SkillKind)9, (SkillKind)10, (SkillKind)11, (SkillKind)12, (SkillKind)13, (SkillKind)14, (SkillKind)15, (SkillKind)16, (SkillKind)17,
		(SkillKind)19, (SkillKind)20, (SkillKind)21, (SkillKind)22, (SkillKind)23, (SkillKind)28, (SkillKind)31, (SkillKind)32, (SkillKind)33,
		(SkillKind)36,
	};

	// Net skills: the floors of doubles players and the skills raised for doubles specialists.
	internal static SkillKind[] FloorSkillIds = new SkillKind[] { (SkillKind)14, (SkillKind)15, (SkillKind)16, (SkillKind)17 };

	internal static SkillKind[] SkillsToRaise = new SkillKind[] { (SkillKind)14, (SkillKind)15, (SkillKind)16, (SkillKind)17 };

	// Stamina (20), which doubles specialists need least.
	internal static SkillKind[] SkillsToLower = new SkillKind[] { (SkillKind)20 };

	// Groups of the player sheet export.
	internal static TournamentScheduler.EventPeriod[] SkillGroups = new TournamentScheduler.EventPeriod[]
	{
		new TournamentScheduler.EventPeriod { Name = "SkillGroup01", Start = (SkillKind)0, End = (SkillKind)8 },
		new TournamentScheduler.EventPeriod { Name = "SkillGroup02", Start = (SkillKind)9, End = (SkillKind)18 },
		new TournamentScheduler.EventPeriod { Name = "SkillGroup03", Start = (SkillKind)19, End = (SkillKind)26 },
		new TournamentScheduler.EventPeriod { Name = "SkillGroup04", Start = (SkillKind)27, End = (SkillKind)36 },
		new TournamentScheduler.EventPeriod { Name = "SkillGroup05", Start = (SkillKind)37, End = (SkillKind)41 },
	};

	// Which age decay factor a skill follows: 0 none, 1 general (technique), 2 mental, 3 physical.
	internal static byte[] SkillAgeGroup = new byte[]
	{
		1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
		3, 3, 3, 3, 3,
		0, 0, 0,
		2, 2, 2, 2, 2, 2, 2, 2,
		0, 0,
		0, 0, 0, 0, 0,
	};

	// Weights of power, consistency and precision of both wings in the base rating.
	internal static float[] SkillWeights = new float[] { 1f, 1f, 1f };

	// Twice the sum of SkillWeights, since each weight counts for both wings.
	internal static float WeightTotal = 6f;

	// Centre (row 0) and spread (row 1) of each skill of a generated player, by style.
	internal static int[,,] SkillBaselines = TournamentScheduler.BuildSkillBaselines();

	// Weight of each skill in the rating and in the training draws, by style.
	internal static int[,] StyleSkillDeltas = TournamentScheduler.BuildStyleSkillDeltas();

	// Weighted skills of the simulated rallies.
	internal static TournamentScheduler.SkillWeight[] OffenseSkills = new TournamentScheduler.SkillWeight[]
	{
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)0, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)3, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)6, Weight = 1 },
	};

	internal static TournamentScheduler.SkillWeight[] DefenseSkills = new TournamentScheduler.SkillWeight[]
	{
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)9, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)19, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)22, Weight = 1 },
	};

	// Weight 0 marks an own skill, any other weight an opponent skill counted as 100 minus it.
	internal static TournamentScheduler.SkillWeight[] CounterSkills = new TournamentScheduler.SkillWeight[]
	{
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)0, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)3, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)16, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)19, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)22, Weight = 1 },
	};

	internal static TournamentScheduler.SkillWeight[] CounterDefenseSkills = new TournamentScheduler.SkillWeight[]
	{
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)1, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)4, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)32, Weight = 0 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)1, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)4, Weight = 1 },
		new TournamentScheduler.SkillWeight { Skill = (SkillKind)27, Weight = 1 },
	};

	// Added to the winner (Low) and forced error (High) pools of a side whose BonusMask holds the
	// bit.
	internal static TournamentScheduler.BonusRange[] BonusTable = new TournamentScheduler.BonusRange[]
	{
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)1, Low = 1, High = 0 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)2, Low = 1, High = 0 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)4, Low = 2, High = 0 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)8, Low = 0, High = 1 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)16, Low = 0, High = 2 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)32, Low = 1, High = 0 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)64, Low = 0, High = 1 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)128, Low = 0, High = 2 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)256, Low = 1, High = 0 },
		new TournamentScheduler.BonusRange { Bonus = (global::BonusKind)512, Low = 0, High = 1 },
	};

	// Style tables: neutral factors of 1 and offsets of 0 unless stated.
	internal static float[] StyleFactors = TournamentScheduler.StyleRow(1f);

	internal static float[] StyleFactorTen = TournamentScheduler.StyleRow(1f);

	internal static float[] StyleFactorEleven = TournamentScheduler.StyleRow(1f);

	internal static float[] StyleFactorTwelve = TournamentScheduler.StyleRow(1f);

	internal static float[] RankWeights = TournamentScheduler.StyleRow(1f);

	internal static float[] dir = TournamentScheduler.StyleRow(1f);

	internal static float[] StyleTimeOffsets = TournamentScheduler.StyleRow(0f);

	internal static float[] StyleWeights = TournamentScheduler.StyleRow(0f);

	// Favourite ground level on the GroundSpeeds scale (0 is a normal court).
	internal static float[] StyleValues = TournamentScheduler.StyleRow(0f);

	// Topspin of a player file without one; 35 maps to 50 once remapped.
	internal static float[] LiftByStyle = TournamentScheduler.StyleRow(35f);

	// Share of the tactics bonus by style, shown as a percentage.
	internal static float[] FatigueScale = TournamentScheduler.StyleRow(0.1f);

	// Net approach coefficients of the simulated match, as server and as receiver.
	internal static float[] StyleFactorsB = TournamentScheduler.StyleRow(0.1f);

	internal static float[] StyleOffsetsB = TournamentScheduler.StyleRow(0.1f);

	// Favourite surface skill: the normal surface (39).
	internal static SkillKind[] StyleTable = new SkillKind[]
	{
		(SkillKind)39, (SkillKind)39, (SkillKind)39, (SkillKind)39, (SkillKind)39,
		(SkillKind)39, (SkillKind)39, (SkillKind)39, (SkillKind)39, (SkillKind)39,
	};

	// Agility when playing the tactic of the column with the style of the row.
	internal static float[,] TacticMatrix = TournamentScheduler.BuildTacticMatrix();

	internal static float[,] TacticFactors = new float[,]
	{
		{ 1f, 1f }, { 1f, 1f }, { 1f, 1f }, { 1f, 1f }, { 1f, 1f },
		{ 1f, 1f }, { 1f, 1f }, { 1f, 1f }, { 1f, 1f }, { 1f, 1f },
	};

	// Blends over the surface speed: slow, normal, fast (see ComputeBlend).
	internal static float[] StyleFactorsA = new float[] { 1f, 1f, 1f };

	internal static float[] StyleFactorsC = new float[] { 1f, 1f, 1f };

	internal static float[] StyleFactorsF = new float[] { 1f, 1f, 1f };

	// Seconds per point.
	internal static float[] TimeWeights = new float[] { 40f, 36f, 32f };

	// Energy modes 1 and 2: power (row 0) and energy use (row 1).
	internal static float[,] MatchWeightTable = new float[,]
	{
		{ 0.9f, 0.8f },
		{ 0.75f, 0.5f },
	};

	// Energy under which a computer player saves energy, singles and doubles.
	internal static float[] EcoThresholds = new float[] { 30f, 30f };

	// Jet lag by plane class 1 to 4.
	internal static float[] PlaneBonusByClass = new float[] { 1f, 0.75f, 0.5f, 0.25f };

	// Recovery by hotel stars 1 to 4; the coach center gives 1.
	internal static float[] hotelStarBonuses = new float[] { 0.25f, 0.5f, 0.75f, 1f };

	// Tournaments a junior may play in a year, by age from 14.
	internal static int[] RankBands = new int[] { 6, 8, 10, 12, 14, 16, 18, 20 };

	// Ranks that the milestones 0 to 6 must beat; 0 is the world number one.
	internal static int[] RankThresholds2 = new int[] { 1, 3, 5, 10, 20, 50, 100 };

	// Importance of each TypeRankKind.
	internal static float[] TypeWeights = new float[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f, 11f };

	// Best rank a type rank admits; -1 takes the tournament's own.
	internal static int[] TypeRankLimits = new int[] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

	// Rank bands (last rank, TypeWeights index), ended by -1.
	internal static int[,] RankThresholds = new int[,]
	{
		{ 20, 8 },
		{ 100, 7 },
		{ 300, 5 },
		{ 1000, 3 },
		{ -1, 0 },
	};

	// Maximum stars of each talent.
	internal static int[] FacialBlendshapeIds = new int[] { 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10 };

	internal static LimbSet[] ForbiddenTalents = new LimbSet[0];

	internal static LimbSet[] SecondaryTalents = new LimbSet[0];

	// Skin presets allowed by zone (1) or not (0).
	internal static byte[,] PresetRestrictions = TournamentScheduler.BuildPresetRestrictions();

	// Days with matches, one nibble per day over two weeks (bit 0 set: from the first match, or up
	// to the last one). Every day plays its whole round; a draw of up to three rounds (a
	// qualifying's, in the week before its tournament) on the week's last days, as a late entry
	// into it expects (its NbRound <= 7 - DayOfWeek).
	internal const long EveryDay = 0x11111111111111L;

	internal static long[] RoundOneMasks = new long[] { EveryDay, EveryDay, EveryDay, EveryDay };

	internal static long[] FirstRoundMasks = new long[] { EveryDay, EveryDay };

	internal static long[,] SingleElimMasks = new long[,]
	{
		{ 0x1000000L, 0x1000000L }, { 0x1100000L, 0x1100000L }, { 0x1110000L, 0x1110000L }, { EveryDay, EveryDay },
		{ EveryDay, EveryDay }, { EveryDay, EveryDay }, { EveryDay, EveryDay }, { EveryDay, EveryDay },
	};

	internal static long[,] LongRoundMasks = new long[,]
	{
		{ EveryDay, EveryDay }, { EveryDay, EveryDay },
	};

	// Group stage of an eight-player event in two groups of four (positions 0-3 and 4-7): row 0
	// gives the one-based seed of each position, rows 1 and 2 the round-0 position that plays at
	// each position in group rounds 2 and 3.
	internal static int[,] seedTable = new int[,]
	{
		{ 1, 8, 4, 5, 2, 7, 3, 6 },
		{ 0, 2, 1, 3, 4, 6, 5, 7 },
		{ 0, 3, 1, 2, 4, 7, 5, 6 },
	};

	private static string[] NumberedKeys(string prefix, int count, int first)
	{
		string[] keys = new string[count];
		for (int i = 0; i < count; i++)
		{
			keys[i] = prefix + (first + i).ToString("D2");
		}
		return keys;
	}

	private static float[] StyleRow(float value)
	{
		float[] row = new float[10];
		for (int i = 0; i < row.Length; i++)
		{
			row[i] = value;
		}
		return row;
	}

	// The same for every style: centre 50 and spread 10, the form skills at 100, injury risk 30,
	// experience 0.
	private static int[,,] BuildSkillBaselines()
	{
		int[,,] table = new int[10, 2, 42];
		for (int style = 0; style < 10; style++)
		{
			for (int skill = 0; skill < 42; skill++)
			{
				int centre = 50;
				int spread = 10;
				if (skill == 24 || skill == 25)
				{
					centre = 100;
					spread = 0;
				}
				else if (skill == 26)
				{
					centre = 30;
				}
				else if (skill == 35)
				{
					centre = 0;
					spread = 0;
				}
				table[style, 0, skill] = centre;
				table[style, 1, skill] = spread;
			}
		}
		return table;
	}

	// Every style weighs the skills alike, in percent: ComputeEffectiveRating sums the weighted
	// strokes (0-5) and skills 10 and up and takes a quarter of it, so the weights counted there sum
	// to 400 and a player with every skill at 100 rates 100, on the scale of the base rating and
	// the serve. Strokes and serve 30, return 20, the other shots 8, the physical skills 20, the
	// mental ones 6; form, injury, experience, double spirit and surfaces are left out.
	private static int[,] BuildStyleSkillDeltas()
	{
		int[,] table = new int[10, 42];
		for (int style = 0; style < 10; style++)
		{
			for (int skill = 0; skill < 42; skill++)
			{
				table[style, skill] = (skill <= 8) ? 30 : (skill == 9) ? 20 : (skill <= 18) ? 8 : (skill <= 23) ? 20 : (skill >= 27 && skill <= 34) ? 6 : 0;
			}
		}
		return table;
	}

	// Full agility for the own style, 0.95 for any other tactic.
	private static float[,] BuildTacticMatrix()
	{
		float[,] table = new float[10, 10];
		for (int style = 0; style < 10; style++)
		{
			for (int tactic = 0; tactic < 10; tactic++)
			{
				table[style, tactic] = (style == tactic) ? 1f : 0.95f;
			}
		}
		return table;
	}

	// Eight zones by the 11 skin presets, all allowed.
	private static byte[,] BuildPresetRestrictions()
	{
		byte[,] table = new byte[8, 11];
		for (int zone = 0; zone < 8; zone++)
		{
			for (int preset = 0; preset < 11; preset++)
			{
				table[zone, preset] = 1;
			}
		}
		return table;
	}
}
