/*
 * Sets up the tournament scheduler's state. Field defaults and the constructor size the per-tour
 * and per-year storage. Initialize seeds the random generator and reads static settings such as
 * score simulation, skill norms and court factors. LoadPlayersAndTours loads one tour's name
 * lists, players, categories and tournaments, then derives draw sizes, round counts and cup
 * bracket sizes and stores per-tour counts. Many arrays are indexed by TourIndex, so data for both
 * tours can be held at once. ResetNameQuotas, AssignRandomName and ConsumeNameQuota share weighted
 * name quotas, and ClearLoadedData and ClearCaches release loaded data so it can be rebuilt.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

internal partial class TournamentScheduler
{
    /// <summary>
    /// Initialize uses the first six entries as keys when reading the WT_SkillNorm sections.
    /// </summary>
    private static readonly string[] SkillNames;
    private int LastRankIndex = -1;
    internal NameTable CurrentSave = new NameTable();
    private bool[] ChunkLoaded = new bool[23];
    private DrawEntry ScheduleStateInstance = new DrawEntry();
    /// <summary>
    /// Per tour, slot 0 holds the ChecksumTable that LoadPlayersAndTours creates for format 2.
    /// </summary>
    internal ChecksumTable[][] CupSchedules = ArrayUtil.cjx<ChecksumTable>(2, 2, true);
    private char[] VowelCodes = new char[]{'a', 'o', 'e', 'i', 'i', 'e', 'o', 'a', 'u', 'y', 'y', 'u'};
    /// <summary>
    /// Codes sit in consecutive two-entry groups such as CHI then CHL and GER then DEU.
    /// </summary>
    private string[] CountryCodes = new string[]{"CHI", "CHL", "RSA", "ZAF", "HAI", "HTI", "SUI", "CHE", "CRO", "HRV", "GER", "DEU", "IRI", "IRN", "MON", "MCO", "PHI", "PHL", "DEN", "DNK", "ZIM", "ZWE", "PAR", "PRY", "BUL", "BGR", "INA", "IDN", "ROM", "ROU", "SLO", "SVN", "NED", "NLD", "TPE", "TWN", "YUG", "HRV", "POR", "PRT", "LAT", "LVA", "GRE", "GRC", "URU", "URY", "BAH", "BHS", "MAS", "MYS", "CRC", "CRI", "NGR", "NER", "UAE", "ARE", "ALG", "DZA", "KUW", "KWT", "AHO", "ANT", "TOG", "TGO", "VIE", "VNM", "PUR", "PRI", "ESA", "SLV", "TCH", "CZE", "SER", "SRB", "USSR", "RUS", "USA\\ANT", "USA", "IVY", "CIV", "MOL", "MDA", "NR", "NRU", "FRG", "DEU", "HOL", "NLD", "CIS", "RUS", "MLD", "MDA", "MAD", "MAR", "URS", "RUS", "SRI", "LKA", "BLS", "BLR", "SIN", "SGP", "GUA", "GTM", "MAL", "MYS", "BOS", "BIH", "LIT", "LTU", "OMA", "OMN", "MRI", "MUS", "SBR", "SRB", "SWI", "CHE", "SCG", "SRB", "LIB", "LBN", "BAR", "BRB", "BUR", "MMR", "SOL", "SLB"};
    private Match2 ScratchMatch = new Match2();
    private int[] ModdedCounts = new int[2];
    private int[] ModdedLimits = new int[2];
    /// <summary>
    /// Holds 43 values, the same count as each row of CourtAdjustTable.
    /// </summary>
    private float[] SkillValues = new float[43];
    private CoachState.PlayerState.ShotPlan FacialDefRowInstance = new CoachState.PlayerState.ShotPlan();
    /// <summary>
    /// Indexed [tour][kind]: the summed weights of every country's name list of that kind, added up
    /// when a tour's names file is parsed.
    /// </summary>
    internal int[][] CountryDrawCounts = ArrayUtil.cjx<int>(2, 2, true);
    /// <summary>
    /// Per tour, how many weighted names of kind 1 can still be drawn across all countries;
    /// ResetNameQuotas refills it from CountryDrawCounts and ConsumeNameQuota lowers it by one per
    /// accepted name.
    /// </summary>
    internal int[] CountryDrawLeft = new int[2];
    internal CountryInfo[] Countries = global::ArrayFactory.CreateCcNodeArray(256);
    internal InjuryInfo[] Injuries = ArrayUtil.cjw<InjuryInfo>(32, true);
    internal short[,] DistanceMatrix = new short[250, 250];
    internal Dictionary<string, int>[] CountryLookups = new Dictionary<string, int>[3];
    internal bool[] ChangeFlags = new bool[2];
    internal bool[] HasOutfitEntries = new bool[2];
    internal float[] ReputationWeights = new float[13];
    internal ObjectiveDef[] Objectives = ArrayUtil.cjw<ObjectiveDef>(25, true);
    internal Sponsor[] Sponsors = ArrayUtil.cjw<Sponsor>(25, true);
    internal Contract[] Teams2 = global::ArrayFactory.CreateDxNodeArray(81);
    /// <summary>
    /// One entry per court for 520 courts; Initialize fills CourtFactors and the zero-based IdMap,
    /// and the constructor passes every CourtTypes entry to ArrayUtil.ckb with -1.
    /// </summary>
    internal float[] CourtFactors = new float[520];
    internal int[] IdMap = new int[520];
    internal sbyte[] CourtTypes = new sbyte[520];
    internal float[] GroundSpeeds = new float[]{-1f, 1f, -0.5f, 0f, 0.75f};
    internal int[] FirstYears = new int[2];
    internal int[] LastYears = new int[2];
    /// <summary>
    /// NbTournaments, BankOffsets, FirstYearsByTour, PlayerCounts, MaxRoundsByTour and
    /// NbPlayersByTour are written at the end of each tour load, so one tour's counts stay
    /// available while the other tour is loaded.
    /// </summary>
    internal int[] NbTournaments = new int[2];
    internal int[] BankOffsets = new int[2];
    internal int[] FirstYearsByTour = new int[2];
    internal int[] PlayerCounts = new int[2];
    internal int[] MaxRoundsByTour = new int[2];
    internal int[] FreePlayerSlots = new int[2];
    internal int[] NbPlayersByTour = new int[2];
    internal int[] NbPureJuniors = new int[2];
    internal int[] ModdedBaseCounts = new int[2];
    /// <summary>
    /// Passing a different format to LoadPlayersAndTours drops that tour's player bank and the
    /// caches; format 2 also gets a ChecksumTable.
    /// </summary>
    internal int[] FormatByTour = new int[2];
    /// <summary>
    /// [tour, bracket] copy of the round count of each of the two cup brackets.
    /// </summary>
    internal int[,] RoundGrid = new int[2, 2];
    internal CPlayerBnk[][] PlayerBanks = new CPlayerBnk[2][];
    internal CategoryInfo[][] CategoriesByTour = global::ArrayFactory.CreateBiTileGrid(2, 100);
    internal TournamentInfo[][] TournamentsByTour = new TournamentInfo[2][];
    internal Dictionary<string, IniFile.CEntry>[][] CountryLists = ArrayUtil.cjx<Dictionary<string, IniFile.CEntry>>(2, 2, true);
    internal int[] MatchPlayerIds = new int[9];
    internal BracketView BracketState = new BracketView();
    internal int[] RoundRanks = new int[45];
    internal MatchState[] WeekMatchStates = global::ArrayFactory.CreateFeCellArray(52);
    internal CompetRound[][] QualifGroups = global::ArrayFactory.CreateBnTileGrid(2, 2);
    internal string[] GroupKeys = new string[]{"RankingATP", "RankingWTA"};
    internal string[] CountryFiles = new string[]{"WT_ATP", "WT_WTA"};
    internal string[] ExtraNames = new string[3];
    internal Fixture[] TourFixtures = global::ArrayFactory.CreateBlTileArray(2);
    internal PlayerRecord[][] PlayerRecords = new PlayerRecord[4][];
    internal ChampionPath[] Calendars = global::ArrayFactory.CreateCnPointArray(4);
    internal Deadline[] Deadlines = ArrayUtil.cjw<Deadline>(4, true);
    /// <summary>
    /// All 45 entries start at -1, not 0.
    /// </summary>
    internal int[] PlannedSlots = Enumerable.Repeat(-1, 45).ToArray();
    internal string EmptyString = string.Empty;
    internal int FilteredCount = -1;
    internal Schedule2 ActionLog = new Schedule2();
    internal Calendar2 Calendar = new Calendar2();
    internal MatchRules ActiveSchedule = new MatchRules();
    internal short[,,,] BracketCache = new short[7, 2, 2, 2];
    internal Bracket3[][] RankTables = new Bracket3[8][];
    internal Pairing[][] Pairings = global::ArrayFactory.CreateBrTileGrid(2, 200);
    internal BoardDisplay[] Agendas = ArrayUtil.cjw<BoardDisplay>(16, true);
    internal Fixture[][] Brackets2 = global::ArrayFactory.CreateBlTileGrid(45, 2);
    internal Fixture[][] AltSlots = global::ArrayFactory.CreateBlTileGrid(45, 2);
    internal int[][][] RankCounts = ArrayUtil.cjy<int>(2, 2, 45, true);
    internal int[][][] RankCountsB = ArrayUtil.cjy<int>(2, 2, 45, true);
    internal int[][] ArchiveRanks = new int[2][];
    internal int[][] AutoWatchIndexes = new int[2][];
    internal CurrentMode Alert = new CurrentMode();
    internal CupSettings CupSettingsInstance = new CupSettings();
    internal ClockSlot[] PlayerStates = ArrayUtil.cjw<ClockSlot>(4, true);
    internal Modifiers ModifierState = new Modifiers();
    internal float[] SkillBuffer = new float[42];
    /// <summary>
    /// Filled by LoadStaticConfig and keyed by each blendshape code; Dictionary.Add throws if a
    /// code repeats.
    /// </summary>
    private Dictionary<string, EventList.EventEntry> FacialEntryByName = new Dictionary<string, EventList.EventEntry>();
    /// <summary>
    /// Scratch for AssignRandomName: the two chosen name parts and their list positions, read back
    /// by ConsumeNameQuota.
    /// </summary>
    private string[] ChosenNames = new string[2];
    private int[] ChosenNameIndexes = new int[2];
    private SOutfitCfg DefaultOutfit = new SOutfitCfg();
    internal string[] FallbackOutfitNames = new string[]{"Outfit", "OutfitTE4"};
    internal CodeState[][] CodeStates = ArrayUtil.cjx<CodeState>(2, 3, true);
    private float[,] PairCoeffs = new float[2, 2];
    private float[] Offense = new float[2];
    private float[] Defense = new float[2];
    private float[] LastRatio = new float[2];
    private float[,] BonusPools = new float[2, 2];
    private int[] PlayerOrder = new int[2];
    private MatchStats[] Halves = ArrayUtil.cjw<MatchStats>(2, true);
    private int[] PlayerRanks = new int[2];
    private bool[] DayFlags = new bool[9];
    private bool[] PlannedFlags = new bool[2];
    private int[][] RankRows = ArrayUtil.cjx<int>(4, 2, true);
    private int[][] DropEntries = ArrayUtil.cjx<int>(4, 2, true);
    /// <summary>
    /// Two rows of 43 values each, matching the length of SkillValues.
    /// </summary>
    private float[,] CourtAdjustTable = new float[,]{{4.5f, 3f, -1.1f, 4.5f, 3f, -1.1f, 0.55f, 1.05f, 0.7f, 1f, -1.2f, -1.2f, 1.5f, 1.5f, -3f, -3f, -3f, -3f, 3f, -1.1f, 5f, -1.1f, -1.1f, 3f, 3f, 3f, 1.5f, 0f, -1.1f, 0f, 3f, 3f, 0f, 1.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f}, {-2f, -1.33f, 1.2f, -2f, -1.33f, 1.2f, 1.2f, 0.95f, 1.15f, 1.1f, 1.5f, 3f, -1.1f, 0f, 3f, 3f, 3f, 3f, -2f, 1.5f, -1.33f, 0f, 1.5f, -1.33f, 0f, 0f, 1.5f, 1.2f, 3f, 1.5f, 0f, 0f, 1.5f, 3f, 1.5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f}};
    /// <summary>
    /// Reads MaxYear with a floor of 25, so a smaller configured value still sizes the per-year
    /// seeds, player databases and archives for 25 years. It also sets skill flags 0, 3, 6 and 19
    /// in the static CPlayerBnk.ExtraVarianceSkills table, which every instance shares.
    /// </summary>
    internal TournamentScheduler()
    {
        MaxYear2 = Mathf.Max(25, ConfigStore.Config.enb("WT_Static", "MaxYear", 25, true));
        GroupSeeds = ArrayUtil.cjx<ulong>(2, MaxYear2, true);
        ActivePlayerDb = global::ArrayFactory.CreateBzTileGrid(2, MaxYear2);
        Archives = new BinaryStream[MaxYear2];
        Brackets = global::ArrayFactory.CreateBpBlockArray(2);
        Teams = global::ArrayFactory.CreateDyBaseArray(1);
        DefaultInjury = new CoachState.PlayerState();
        BracketState.Mode = DrawMode.Neutral;
        Alert.Mode = ModeKind.fpo;
        ActiveBracket = -1;
        CurrentEventKey = -1;
        CPlayerBnk.ExtraVarianceSkills[0] = true;
        CPlayerBnk.ExtraVarianceSkills[3] = true;
        CPlayerBnk.ExtraVarianceSkills[6] = true;
        CPlayerBnk.ExtraVarianceSkills[19] = true;
        ArrayUtil.ckb<sbyte>(CourtTypes, (sbyte)(-1), -1);
    }
    internal void ResetAll()
    {
        ClearLoadedData();
    }
    /// <summary>
    /// Nulls the archives, rank tables, tournament lists, both tours' player banks and the player
    /// records, then clears the groups and caches so the next load rebuilds them. Fixed-size arrays
    /// keep their length; only their slots are nulled.
    /// </summary>
    internal void ClearLoadedData()
    {
        ActiveIndices = null;
        int index = 0;
        for (; index < Archives.Length; index++)
        {
            Archives[index] = null;
        }
        index = 0;
        for (; index < RankTables.Length; index++)
        {
            RankTables[index] = null;
        }
        BankOrder = null;
        CountryOrder2 = null;
        Tournaments = null;
        index = 0;
        for (; index < 2; index++)
        {
            PlayerBanks[index] = null;
            TournamentsByTour[index] = null;
        }
        ClearGroups();
        index = 0;
        for (; index < PlayerRecords.Length; index++)
        {
            PlayerRecords[index] = null;
        }
        ClearCaches();
    }
    /// <summary>
    /// Releases less than ClearLoadedData does: only the per-tour archive ranks, player records,
    /// cup matches and current player list. LoadPlayersAndTours calls it when a tour's format
    /// changes.
    /// </summary>
    internal void ClearCaches()
    {
        for (int tour = 0; tour < 2; tour++)
        {
            ArchiveRanks[tour] = null;
        }
        for (int record = 0; record < PlayerRecords.Length; record++)
        {
            PlayerRecords[record] = null;
        }
        CupMatches = null;
        Players = null;
    }
    /// <summary>
    /// Scales the generator's float by max and truncates toward zero; if the generator returns
    /// 0.73, max 10 gives 7.3, returned as 7. AssignRandomName passes remaining quota counts as
    /// max.
    /// </summary>
    internal static int RandomIntBelow(int max)
    {
        return (int)(EvolutionTable.eez() * (float)max);
    }
    internal static float RandomFloat()
    {
        return EvolutionTable.eez();
    }
    internal void LoadEntries()
    {
        // The array length is the current value of day.
        Tournaments = global::ArrayFactory.CreateBankHolderArray(day);
    }
    /// <summary>
    /// Rewrites the .ATP. or .WTA. marker of a path to match IsActive: .WTA. when it is true, .ATP.
    /// otherwise. A path with neither marker, or with the matching one already, is returned
    /// unchanged.
    /// </summary>
    internal string SwapTourFileGender(string path)
    {
        int position = path.IndexOf(".ATP.");
        if (position < 0)
        {
            position = path.IndexOf(".WTA.");
            if (position < 0)
            {
                return path;
            }
            if (IsActive)
            {
                return path;
            }
        }
        else
        {
            if (!IsActive)
            {
                return path;
            }
        }
        // Both markers are five characters, so position + 5 resumes right after the old one;
        // Ini/Players.ATP.Ini with IsActive true becomes Ini/Players.WTA.Ini.
        return path.Substring(0, position) + (IsActive ? ".WTA." : ".ATP.") + path.Substring(position + 5);
    }
    internal void LoadSchoolWeeks()
    {
        // The SchoolWeek setting becomes a bitmask in which IsSchoolWeek tests bit n for week n.
        Checksum = ParseBitmask(ConfigStore.Config.emz("WT_Static", "SchoolWeek", string.Empty));
    }
    /// <summary>
    /// Week 0 is treated as week 52. A nonzero dayOffset is added to the day of week, and a sum
    /// below 1 or above 7 moves one week back or forward, wrapping between 52 and 1. An offset of
    /// any size moves at most one week.
    /// </summary>
    internal bool IsSchoolWeek(int dayOffset = 0)
    {
        int week = ((Calendar.Week != 0) ? Calendar.Week : 52);
        if (dayOffset != 0)
        {
            dayOffset += Calendar.DayOfWeek;
            // Example: week 1, day 2 and offset -3 give -1, so week 0 wraps to 52 and bit 52 is
            // tested.
            if (dayOffset < 1)
            {
                week--;
                if (week == 0)
                {
                    week = 52;
                }
            }
            else
            {
                if (dayOffset > 7)
                {
                    week++;
                    if (week > 52)
                    {
                        week = 1;
                    }
                }
            }
        }
        return ((long)(Checksum & (ulong)(1L << week)) != 0);
    }
    internal bool IsSchoolWeekOffset(int level, int dayOffset = 0)
    {
        // Levels of 2 and above never count, even in a school week.
        return IsSchoolWeek(dayOffset) && level < 2;
    }
    internal bool HasCupData()
    {
        return CupMatches != null;
    }
    /// <summary>
    /// The body runs once: the first pass fills JuniorSkillKeys[0], so later calls find it non-null
    /// and do nothing. It loads training slot keys, score simulation and XP settings, equipment
    /// weights and the facial blendshape sections.
    /// </summary>
    internal void LoadStaticConfig()
    {
        if (JuniorSkillKeys[0] == null)
        {
            LoadSchoolWeeks();
            DataSource = FileUtil.ejm("Menu/Scripts/WT_Performance4.def", false);
            IniFile.CSection section;
            for (int slot = 0; slot < 4; slot++)
            {
                JuniorSkillKeys[slot] = "TrainingSlot" + slot;
                JuniorTacticKeys[slot] = "TrainingSlotGoal" + slot;
                JuniorModeKeys[slot] = "TrainingSlotSkillGoal" + slot;
            }
            Handicap = ConfigStore.Config.ene("WT_ScoreSimu", "StressLowering", 1f);
            Generation = ConfigStore.Config.enb("WT_ScoreSimu", "StressMinDiff", 1, true);
            Bonus2 = ConfigStore.Config.ene("WT_ScoreSimu", "SurfaceLowering", 0.2f);
            // Every slot starts unlocked, then each skill listed in CopiedSkills is locked, so
            // this loop has to run before the next one.
            for (int skill = 0; skill < SlotUnlocked.Length; skill++)
            {
                SlotUnlocked[skill] = true;
            }
            for (int copied = 0; copied < CopiedSkills.Length; copied++)
            {
                SlotUnlocked[(int)CopiedSkills[copied]] = false;
            }
            section = ConfigStore.Config.emr("Equipment", false, false);
            // The row is the skill value minus 14, and the key number is the skill value plus one.
            // A skill value of 14 writes row 0 from EquipmentB15_1 and EquipmentB15_2, both
            // defaulting to 0. The loop stops before value 21.
            for (global::CoachSkill equipment = global::CoachSkill.eyy; (int)equipment < 21; equipment = (global::CoachSkill)((int)equipment + 1))
            {
                string prefix = "EquipmentB" + ((int)(equipment + 1)) + "_";
                int row = (int)(equipment - 14);
                CoachState.SkillWeights[row][0] = section.eme(prefix + "1", 0f, true);
                CoachState.SkillWeights[row][1] = section.eme(prefix + "2", 0f, true);
            }
            WildcardCount = ConfigStore.Config.enb("WT_Static", "XpBaseRound", 16, true);
            LossBonus = ConfigStore.Config.enb("WT_Static", "XpForLoss", 20, true);
            ExtraCount = ConfigStore.Config.enb("WT_Static", "XpPerJuniorWeek", 4, true);
            JuniorPotentialScale = ConfigStore.Config.ene("WT_JuniorTraining", "PotentialScale", BaseScale2 * 6);
            CPlayerBnk.BaseRankLimit = ConfigStore.Config.enb("WT_Static", "RankForJuniorToGoPro", 125, true);
            Section = ConfigStore.Config.emr("StadiumNameToNum", false, false);
            FacialShortcutSection = ConfigStore.Config.emr("Facial_Shortcut", false, false);
            section = ConfigStore.Config.emr("FacialSections", false, false);
            if (section != null)
            {
                section = section.iyt;
            }
            // One EventList for each entry of the section, or none when FacialSections is missing.
            FacialSections = new EventList[((section != null) ? section.iyq : 0)];
            int sectionIndex = 0;
            int entryCount = 0;
            // The first pass only counts blendshapes across all entries, so FacialEntries can be
            // allocated once at full size; the second pass hands out its slots in order.
            IniFile.CEntry counted = ((section != null) ? section.cpc : null);
            while (counted != null)
            {
                entryCount += counted.elp(true);
                counted = counted.ggq as IniFile.CEntry;
            }
            FacialEntries = global::ArrayFactory.CreateCvItemArray(entryCount);
            entryCount = 0;
            IniFile.CEntry entry = ((section != null) ? section.cpc : null);
            while (entry != null)
            {
                EventList list = FacialSections[sectionIndex++] = new EventList();
                int count = entry.elp(true);
                list.Entries = new EventList.EventEntry[count];
                IniFile.CSection entrySection;
                // The caption is the name of the first Facial_Shortcut entry whose value equals
                // this entry's name. If none matches, Caption stays null and a warning is logged.
                for (IniFile.CEntry shortcut = ((FacialShortcutSection != null) ? FacialShortcutSection.cpc : null); shortcut != null; shortcut = shortcut.ggq as IniFile.CEntry)
                {
                    if (shortcut.ifm == entry.lu)
                    {
                        list.Caption = shortcut.lu;
                        break;
                    }
                }
                if (list.Caption == null)
                {
                    Debug.LogWarningFormat("Can't find shortcut for {0} in [Facial_Shortcut]", new object[]
                    {
                        entry.lu
                    });
                }
                // Blendshapes are read from a section named after the entry. entryCount advances
                // only inside this branch, so an entry whose section is missing takes no
                // FacialEntries slots and its Entries array is left as allocated.
                entrySection = ConfigStore.Config.emr(entry.lu, false, false);
                if (entrySection != null)
                {
                    for (int blend = 0; blend < count; blend++)
                    {
                        EventList.EventEntry facial = list.Entries[blend] = FacialEntries[entryCount];
                        string prefix = entry.lu + ".";
                        facial.Index = entryCount++;
                        // Key s<n> gives the code and defaults to Fs<n>. Keys <n>+ and <n>- give
                        // Title and Subtitle, each prefixed with the entry name and a dot, so in
                        // entry X a key 0+ set to Y gives title X.Y.
                        facial.Code = entrySection.elz("s" + blend, "Fs" + blend, true);
                        FacialEntryByName.Add(facial.Code, facial);
                        for (int side = 0; side < 2; side++)
                        {
                            string target = entrySection.elz(blend + ((side == 0) ? "+" : "-"), null, true);
                            if (target != null)
                            {
                                target = prefix + target;
                                if (side == 0)
                                {
                                    facial.Title = target;
                                }
                                else
                                {
                                    facial.Subtitle = target;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Can't find Facial Entry Section '{0}'", new object[]
                    {
                        entry.lu
                    });
                }
                entry = (entry.ggq as IniFile.CEntry);
            }
            CAssert.Check(entryCount <= 30, "Too many facial blendshapes!");
            CAssert.Check(FacialBlendshapeIds.Length == 18);
        }
    }
    /// <summary>
    /// Loads static config first, then seeds the random generator and pushes its state, then clears
    /// loaded data before reading the run settings. IsLoaded2 stays false for the whole body and
    /// becomes true only at the end.
    /// </summary>
    internal void Initialize()
    {
        LoadStaticConfig();
        EvolutionTable.efe(ConfigStore.gg, 613566701u, 858993401u);
        EvolutionTable.PushState();
        IsLoaded2 = false;
        ClearLoadedData();
        // With no countries yet, one placeholder country is created so country index 0 exists.
        if (CountryCount2 == 0)
        {
            CountryCount2 = 1;
            Countries[0].Country2 = "Neverlands";
            Countries[0].FirstName = "Nv";
        }
        for (int tour = 0; tour < 2; tour++)
        {
            for (int mode = 0; mode < 2; mode++)
            {
                // The RankCurves index is tour + mode * 2, and the section name follows the same
                // pair: tour 1 with mode 1 uses index 3 and WT_SkillNormWtaRT. Only the first six
                // skills are read, each defaulting to its current value, so a missing key leaves
                // the curve as it was.
                float[] norms = CPlayerBnk.RankCurves[tour + mode * 2];
                string sectionName = "WT_SkillNorm" + ((tour != 0) ? "Wta" : "Atp") + ((mode != 0) ? "RT" : string.Empty);
                for (int skill = 0; skill < 6; skill++)
                {
                    norms[skill] = ConfigStore.Config.ene(sectionName, SkillNames[skill], norms[skill]);
                }
            }
        }
        MinPtForWildcard = ConfigStore.Config.enb("WT_Static", "MinPtForWildcard", 15, true);
        DefaultCurve = ConfigStore.Config.ene("WT_Static", "WomanServeCoeff", 0.85f);
        DoublesNormCoeff = ConfigStore.Config.ene("WT_Static", "DoublesNormCoeff", 0.9f);
        ConfigStore.Config.eni("WT_Intern", "NbCountry", (double)CountryCount2);
        LoadConfiguration();
        // For each court the factor defaults to 2. The icon comes from section Stadium01 for court
        // 0, Stadium02 for court 1 and so on; from court 99 the name has three digits, such as
        // Stadium100. The default icon is court + 1, stored minus one, so without a key court n
        // maps to icon n.
        for (int court = 0; court < 520; court++)
        {
            CourtFactors[court] = LoadCourtFactor(court, null, 2f);
            string stadium = string.Format("Stadium{0:D2}", court + 1);
            IdMap[court] = ConfigStore.Config.enb(stadium, "Icon", court + 1, true) - 1;
        }
        BaseRecovery = ConfigStore.Config.ene("WT_Static", "RestRate", 40f);
        HumanFatigueFactor = ConfigStore.Config.ene("WT_Junior", "TravelTiredness", 0.75f);
        MaxPhysicalDrop = ConfigStore.Config.ene("WT_OldAge", "MaxPhysicalDrop", 0.2f);
        Momentum = ConfigStore.Config.ene("WT_OldAge", "RiskInjuryAdd", 0.25f);
        AgeDecayRate = ConfigStore.Config.ene("WT_OldAge", "TrainTechnicDrop", 0.4f);
        // ConcentrationPow is held to 0..1000 and InconstancyAdd to 0..1. InconstancyMul is held
        // to 0..10 and then divided by 100, so the default 0.5 becomes 0.005.
        ConcentrationPow = Mathf.Clamp(ConfigStore.Config.ene("WT_ScoreSimu", "ConcentrationPow", 0.1f), 0f, 1000f);
        InconstancyMul = Mathf.Clamp(ConfigStore.Config.ene("WT_ScoreSimu", "InconstancyMul", 0.5f), 0f, 10f) * 0.01f;
        Accuracy = Mathf.Clamp(ConfigStore.Config.ene("WT_ScoreSimu", "InconstancyAdd", 0.1f), 0f, 1f);
        GoodInconstancy = ConfigStore.Config.ene("WT_ScoreSimu", "GoodInconstancy", 0.25f);
        BaseMorale = ConfigStore.Config.ene("WT_FormOfDay", "GoodDayRate", 0.1f);
        ConfigStore.Config.eni("WT_Intern", "SavEnoughSpace", 1.0);
        IsLoaded2 = true;
    }
    /// <summary>
    /// Refills the current tour's quotas. The tour-wide count goes back to the kind 1 total, each
    /// country's count per kind goes back to its total in Serves, and each name's Left goes back to
    /// its weight in Top. A country with no list of a kind still has its count reset.
    /// </summary>
    internal void ResetNameQuotas()
    {
        CountryDrawLeft[TourIndex] = CountryDrawCounts[TourIndex][1];
        for (int countryIndex = 0; countryIndex < CountryCount2; countryIndex++)
        {
            CountryInfo country = Countries[countryIndex];
            for (NameGender kind = NameGender.Home; (int)kind < 2; kind = (NameGender)((int)kind + 1))
            {
                country.Returns[TourIndex][(int)kind] = country.Serves[TourIndex][(int)kind];
                BracketSlot[] names = country.Sets[TourIndex][(int)kind];
                if (names != null)
                {
                    for (int name = 0; name < names.Length; name++)
                    {
                        names[name].Left = names[name].Top;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Must follow a successful pick by AssignRandomName, because it reads ChosenNameIndexes from
    /// that pick, and the player's Country must already be the picked country. For both kinds it
    /// lowers the chosen name's Left and the country's count; the tour-wide count drops once.
    /// </summary>
    internal void ConsumeNameQuota(CPlayerBnk player)
    {
        CountryInfo country = Countries[(int)player.Country];
        for (NameGender kind = NameGender.Home; (int)kind < 2; kind = (NameGender)((int)kind + 1))
        {
            country.Sets[TourIndex][(int)kind][ChosenNameIndexes[(int)kind]].Left--;
            country.Returns[TourIndex][(int)kind]--;
        }
        CountryDrawLeft[TourIndex]--;
    }
    /// <summary>
    /// Draws a full name weighted by remaining quotas, either from one country or, with country -1,
    /// from all countries, with the country also chosen by weight. Each call makes up to three
    /// draws and rejects a name already held by another new player. After a failed round it calls
    /// itself once with retried set. If that also fails, no refill has happened yet and fewer than
    /// 50 names remain tour-wide, it refills and tries once more.
    /// </summary>
    internal bool AssignRandomName(CPlayerBnk player, int country = -1, bool retried = false, bool reset = false)
    {
        if (country != -1)
        {
            CountryInfo info = Countries[country];
            // A country with no kind-1 names cannot supply a name. An exhausted country is
            // refilled only if its total is at least 15, and that refill resets every country, not
            // only this one.
            if (info.Serves[TourIndex][1] <= 0)
            {
                CAssert.Check(!info.Indoor2);
                return false;
            }
            if (info.Returns[TourIndex][1] <= 0)
            {
                if (info.Serves[TourIndex][1] < 15)
                {
                    return false;
                }
                ResetNameQuotas();
                reset = true;
            }
        }
        else
        {
            // Only the first call refills an empty tour-wide pool here; on retries the refill is
            // decided further down.
            if (!retried && CountryDrawLeft[TourIndex] <= 0)
            {
                ResetNameQuotas();
                reset = true;
            }
        }
        for (int attempt = 0; attempt < 3; attempt++)
        {
            ArrayUtil.ckh<string>(ChosenNames);
            // pick is a position in the weighted pool. Countries are walked, subtracting each
            // one's remaining kind-1 count, until pick falls inside one. With counts 30 and 20,
            // pick 42 skips the first (42 - 30 = 12) and lands in the second with pick 12.
            int pick = RandomIntBelow((country == -1) ? CountryDrawLeft[TourIndex] : Countries[country].Returns[TourIndex][1]);
            for (int countryIndex = 0; countryIndex < CountryCount2; countryIndex++)
            {
                // With a fixed country, the first pass jumps straight to it and the next pass
                // stops, so only that country is checked.
                if (country != -1)
                {
                    if (countryIndex == country + 1)
                    {
                        break;
                    }
                    countryIndex = country;
                }
                CountryInfo candidate = Countries[countryIndex];
                if (pick >= candidate.Returns[TourIndex][1])
                {
                    pick -= candidate.Returns[TourIndex][1];
                }
                else
                {
                    // The leftover pick, already below this country's count at index 1, is reused
                    // for the Away list; the Home list gets a fresh draw from the count at index
                    // 0. Inside each list, the same subtraction walk over each name's Left selects
                    // the name.
                    for (int part = 0; part < 2; part++)
                    {
                        NameGender kind;
                        if (part == 1)
                        {
                            kind = NameGender.Home;
                            pick = RandomIntBelow(candidate.Returns[TourIndex][0]);
                        }
                        else
                        {
                            kind = NameGender.Away;
                        }
                        BracketSlot[] names = candidate.Sets[TourIndex][(int)kind];
                        for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
                        {
                            if (pick >= names[nameIndex].Left)
                            {
                                pick -= names[nameIndex].Left;
                            }
                            else
                            {
                                ChosenNames[(int)kind] = names[nameIndex].Name;
                                ChosenNameIndexes[(int)kind] = nameIndex;
                                break;
                            }
                        }
                    }
                    player.Country = (short)countryIndex;
                    break;
                }
            }
            // Both parts must be found. The full name joins index 0 and index 1 with a space, and
            // NameSplitIndex records where the first part ends: Ana and Lee give "Ana Lee" and 3.
            if (ChosenNames[0] != null)
            {
                if (ChosenNames[1] != null)
                {
                    player.Name = ChosenNames[0] + " " + ChosenNames[1];
                    player.NameSplitIndex = (byte)ChosenNames[0].Length;
                    // Only players from FirstNewPlayerIndex up to PlayerCount3 are compared, so a
                    // player below that range can share the name.
                    int other = FirstNewPlayerIndex;
                    while (other < PlayerCount3)
                    {
                        CPlayerBnk bank = GetPlayerBank(other);
                        if (bank != player && bank.Name == player.Name)
                        {
                            break;
                        }
                        other++;
                    }
                    if (other == PlayerCount3)
                    {
                        ConsumeNameQuota(player);
                        return true;
                    }
                }
            }
        }
        if (!retried)
        {
            return AssignRandomName(player, country, true, reset);
        }
        // A second refill happens only if none was done earlier in this chain of calls and fewer
        // than 50 names remain tour-wide; otherwise the failure is logged and false is returned.
        if (!reset && CountryDrawLeft[TourIndex] < 50)
        {
            ResetNameQuotas();
            return AssignRandomName(player, country, true, true);
        }
        Debug.LogWarningFormat("Warning: Couldn't get a random name for Player {0}-{1} from {2}\n", new object[]
        {
            player.TourNum,
            player.Name,
            Countries[(int)player.Country].Venue
        });
        return false;
    }
    /// <summary>
    /// Loads one tour, using IsActive to pick the ATP or WTA files through SwapTourFileGender. The
    /// current Players list is saved and restored at the end only when keepPlayers is set;
    /// Tournaments is cleared before loading.
    /// </summary>
    internal void LoadPlayersAndTours(bool active, bool keepPlayers = false, string playersPath = "Ini/Players.ATP.Ini", string toursPath = "Ini/Tour.ATP.Ini", int format = -1, bool computeChecksums = false)
    {
        IsActive = active;
        // A changed format drops this tour's player bank and the caches.
        if (format != -1 && format != FormatByTour[TourIndex])
        {
            FormatByTour[TourIndex] = format;
            PlayerBanks[TourIndex] = null;
            ClearCaches();
        }
        playersPath = SwapTourFileGender(playersPath);
        toursPath = SwapTourFileGender(toursPath);
        int index, count;
        CPlayerBnk[] savedPlayers = Players;
        Players = null;
        Tournaments = null;
        ModdedBaseCounts[TourIndex] = 0;
        SaveMode saveMode;
        // The names file is parsed only once per tour: afterwards Countries[0].Sets for the tour
        // is non-null and this block is skipped, so CountryDrawCounts is not added to twice.
        if (Countries[0].Sets[TourIndex] == null)
        {
            string namesPath = SwapTourFileGender("Ini/PlayerNames.ATP.txt");
            string text = FileUtil.ehb(namesPath, false);
            index = 0;
            for (; index < CountryCount2; index++)
            {
                Countries[index].Sets[TourIndex] = new BracketSlot[2][];
            }
            if (text != null)
            {
                int position = 0;
                // Each block starts with >> and a three-letter country code, followed after one
                // separator by a kind word: First selects Home and anything else Away. A block
                // runs to the next >> or to the end of the text.
                while (position >= 0 && position < text.Length)
                {
                    int start = position;
                    position = ConfigStore.eaz(text, position);
                    CAssert.Check(ConfigStore.ecd(text, ">>", start));
                    start += 2;
                    string code = text.Substring(start, 3);
                    start += 4;
                    int countryIndex = FindCountryIndex(code, CountryCode.ThreeLetterCode, namesPath);
                    NameGender kind = ConfigStore.ecd(text, "First", start) ? NameGender.Home : NameGender.Away;
                    CountryInfo country = Countries[countryIndex];
                    int end = text.IndexOf(">>", start);
                    if (end < 0)
                    {
                        end = text.Length;
                    }
                    // If a country and kind appear twice, the first list is kept and the repeat
                    // block is skipped with a warning.
                    if (country.Sets[TourIndex][(int)kind] != null)
                    {
                        Debug.LogWarningFormat("Country {0}-{1} is more than once in {2}\n", new object[]
                        {
                            code,
                            kind,
                            namesPath
                        });
                        position = end;
                    }
                    else
                    {
                        int lineCount = ConfigStore.eaw(text, '\n', position, end);
                        BracketSlot[] names = new BracketSlot[lineCount];
                        country.Sets[TourIndex][(int)kind] = names;
                        int total = 0;
                        for (index = 0; index < lineCount; index++)
                        {
                            start = position;
                            position = ConfigStore.eaz(text, position);
                            // A line that starts with a digit carries a weight, read by
                            // ConfigStore.ebv, and the name starts after the first '>'; other
                            // lines weigh 1. The weights add up to the country's total for that
                            // kind.
                            char first = text[start];
                            if (first >= '0' && first <= '9')
                            {
                                names[index].Top = (short)ConfigStore.ebv(text, start);
                                start = text.IndexOf('>', start) + 1;
                            }
                            else
                            {
                                names[index].Top = 1;
                            }
                            names[index].Name = ConfigStore.ebf(text, ref start, true, '\uffff', false);
                            total += (int)names[index].Top;
                        }
                        country.Serves[TourIndex][(int)kind] = total;
                        position = end;
                    }
                }
                index = 0;
                for (; index < CountryCount2; index++)
                {
                    CountryInfo info = Countries[index];
                    count = 0;
                    while (count < 2)
                    {
                        // Tour totals per kind are sums over all countries; ResetNameQuotas then
                        // starts every quota full.
                        CountryDrawCounts[TourIndex][count] += info.Serves[TourIndex][count];
                        count++;
                    }
                }
                ResetNameQuotas();
            }
        }
        // A nonzero SavePlayerIni mode makes LoadPlayers return its lines, which SavePlayerIni
        // then writes out.
        saveMode = (SaveMode)ConfigStore.Config.enb("WT_Static", "SavePlayerIni", 0, true);
        double startTime = ConfigStore.Clock.edu();
        string[][] lines = LoadPlayers(playersPath, GameEvent.frb, saveMode != 0);
        Debug.LogFormat("Time to load '{0}' = {1:f1}ms\n", new object[]
        {
            playersPath,
            ConfigStore.Clock.edu() - startTime
        });
        if (saveMode != 0)
        {
            SavePlayerIni(playersPath, saveMode, lines);
        }
        lines = null;
        ConfigStore.Config.eni("WT_Intern", "NbPlayersBnk", (double)FirstNewPlayerIndex);
        // PlayerCount3 starts one past the bank players; AssignRandomName checks for duplicate
        // names from FirstNewPlayerIndex up to this count.
        PlayerCount3 = FirstNewPlayerIndex + 1;
        LoadCategories("Ini/TourCategory.ATP.Ini");
        if (LoadTour(toursPath, 0))
        {
            saveMode = (SaveMode)ConfigStore.Config.enb("WT_Static", "SaveTourIni", 0, true);
            if (saveMode != 0)
            {
                SaveTourIni(toursPath);
            }
        }
        else
        {
            Debug.LogWarningFormat("Warning: can't find '{0}' (or it has a wrong format)\n", new object[]
            {
                toursPath
            });
        }
        SortTourEntries(ChangeReason.Light);
        Brackets[0].NbRound = 0;
        int cupRound = 1;
        StartTicks = 0L;
        index = 0;
        // Team cup tournaments get no seeds, a draw of 2 and the next cup round number, counted in
        // Brackets[0].NbRound.
        for (; index < TournamentCount; index++)
        {
            TournamentInfo tour = SetCurrentEntry(index);
            CategoryInfo category = Categories[(int)tour.Category];
            tour.ckw(category);
            if (category.LevelInfo == CategoryKind.CountryCup)
            {
                for (int side = 0; side < 2; side++)
                {
                    tour.SeedRanks[side] = 0;
                    tour.Draw[side] = 2;
                }
                tour.DavisRound = (sbyte)Brackets[0].NbRound;
                Brackets[0].NbRound++;
            }
            for (int side = 0; side < 2; side++)
            {
                // The main draw is capped at the category's MinPlayers, with a warning. SeedRanks
                // is the draw minus the qualifier count. NbRound is the smallest n with 2^n at
                // least the draw: for a draw of 28, count doubles 1, 2, 4, 8, 16, 32, giving 5
                // rounds.
                if (tour.Draw[side] > category.MinPlayers)
                {
                    Debug.LogWarningFormat("Too many players in {0} (Max = {1} from Category {2})", new object[]
                    {
                        tour,
                        category.MinPlayers,
                        category
                    });
                }
                if (tour.Draw[side] > category.MinPlayers)
                {
                    tour.Draw[side] = (sbyte)category.MinPlayers;
                }
                tour.SeedRanks[side] = (sbyte)(tour.Draw[side] - GetQualifDrawCount(tour, side));
                count = 1;
                tour.NbRound[side] = 0;
                while (count < tour.Draw[side])
                {
                    tour.NbRound[side]++;
                    count += count;
                }
                // DrawSeeds is a ceiling division by 6. Stage 0 uses the larger main round count
                // of the two sides and stage 1 the larger qualifying round count of the category,
                // so 7 rounds give 2 and 6 give 1.
                for (int stage = 0; stage < 2; stage++)
                {
                    int rounds;
                    if (stage == 1)
                    {
                        rounds = Mathf.Max((int)category.Qualif[0].NbRound, (int)category.Qualif[1].NbRound);
                    }
                    else
                    {
                        rounds = Mathf.Max((int)tour.NbRound[0], (int)tour.NbRound[1]);
                    }
                    tour.DrawSeeds[stage] = (byte)((rounds + 6 - 1) / 6);
                }
            }
            // Loss3 categories of tour 0 get cup round numbers from 1 upward, and StartTicks gets
            // the bit at week + DrawSeeds[0] - 1: week 10 with DrawSeeds 1 sets bit 10.
            if ((sbyte)category.Tour == 0 && category.LevelInfo == CategoryKind.Loss3)
            {
                tour.DavisRound = (sbyte)cupRound++;
                StartTicks |= 1L << (tour.Week + (int)tour.DrawSeeds[0] - 1);
            }
            int maxRounds = Mathf.Max((int)tour.NbRound[0], (int)tour.NbRound[1]);
            count = 0;
            while (count < 8)
            {
                // A negative StageGains entry is derived from the gain of the deepest round,
                // halved once more per stage: with Gain 1000, stages 0, 1 and 2 get 500, 250 and
                // 125.
                if (tour.StageGains[count] < 0)
                {
                    tour.StageGains[count] = tour.Gain[maxRounds] >> count + 1;
                }
                count++;
            }
        }
        Debug.LogFormat("\tFound {0:D} Team cup rounds (Max = {1:D})\n", new object[]
        {
            Brackets[0].NbRound,
            7
        });
        // Team cup rounds are capped at 7 and the phase is 2 to that power. Bracket 1 must have
        // fewer rounds than bracket 0, and its phase is half of bracket 0's shifted left by its
        // own rounds: 5 and 2 rounds give phases 32 and 16 << 2 = 64.
        if (Brackets[0].NbRound > 7)
        {
            Brackets[0].NbRound = 7;
        }
        Brackets[0].Phase = 1 << (Brackets[0].NbRound & 31);
        if (Brackets[1].NbRound >= Brackets[0].NbRound)
        {
            Brackets[1].NbRound = Brackets[0].NbRound - 1;
        }
        Brackets[1].Phase = Brackets[0].Phase >> 1 << Brackets[1].NbRound;
        for (int bracket = 0; bracket < 2; bracket++)
        {
            RoundGrid[TourIndex, bracket] = Brackets[bracket].NbRound;
        }
        BuildBracketLayout();
        IsPaused = ConfigStore.Config.ena("WT_Static", "SwapSeeds", true);
        NbTournaments[TourIndex] = TournamentCount;
        BankOffsets[TourIndex] = PlayerCount3;
        FirstYearsByTour[TourIndex] = day;
        PlayerCounts[TourIndex] = PlayerCount4;
        MaxRoundsByTour[TourIndex] = MaxActivePlayer;
        NbPlayersByTour[TourIndex] = FirstNewPlayerIndex;
        TournamentsByTour[TourIndex] = Tournaments;
        // index is reused to hold the modded base count of both tours for the log line.
        if ((index = TotalModdedBases()) > 0)
        {
            Debug.LogFormat("\t{0:D} Tour Base(s) Modded\n", new object[]
            {
                index
            });
        }
        else
        {
            Debug.Log("\tNo Tour Base Modded\n");
        }
        // Format 2 gets one ChecksumTable per tour, created on the first load from the stored
        // counts; checksums are computed only when requested and not already present.
        if (FormatByTour[TourIndex] == 2)
        {
            if (CupSchedules[TourIndex][0] == null)
            {
                ChecksumTable table = new ChecksumTable
                {
                    NbTournament = NbTournaments[TourIndex],
                    NbPlayerBnk = NbPlayersByTour[TourIndex],
                    FirstYear = FirstYears[TourIndex]
                };
                CupSchedules[TourIndex][0] = table;
            }
            if (computeChecksums && CupSchedules[TourIndex][0].Checksums == null)
            {
                CupSchedules[TourIndex][0].ComputeChecksums(IsActive);
            }
        }
        if (keepPlayers)
        {
            Players = savedPlayers;
        }
    }
    /// <summary>
    /// Returns the first tournament index whose family matches and which is active in year,
    /// ignoring index skip; returns -1 for a null family or when nothing matches.
    /// </summary>
    internal int FindTourByFamily(string family, int year, int skip = -1)
    {
        if (family == null)
        {
            return -1;
        }
        for (int index = 0; index < TournamentCount; index++)
        {
            if (index != skip)
            {
                TournamentInfo tour = SetCurrentEntry(index);
                if (tour.Family == family && tour.IsActiveYear(year))
                {
                    return index;
                }
            }
        }
        return -1;
    }
    internal void CountModdedBase()
    {
        if (FileUtil.ixw)
        {
            ModdedBaseCounts[TourIndex]++;
        }
    }
    internal int TotalModdedBases()
    {
        return ModdedBaseCounts[0] + ModdedBaseCounts[1];
    }
    /// <summary>
    /// Number of qualifiers entering the main draw: the qualifying draw size shifted right by its
    /// round count, so a 32-player qualifying draw over 3 rounds yields 4.
    /// </summary>
    internal int GetQualifDrawCount(TournamentInfo tour, int side)
    {
        CategoryInfo category = Categories[(int)tour.Category];
        return ComputeDrawSize(category.Qualif[side].Draw, category.Qualif[side].NbRound, side, tour) >> category.Qualif[side].NbRound;
    }
    /// <summary>
    /// The tour's own QualifDraw overrides the category: 0 returns 0 and a positive value is
    /// returned as is, without rounding. Otherwise a non-negative draw is rounded up to a multiple
    /// of 2^rounds, so 20 over 3 rounds gives 27 &amp; ~7 = 24.
    /// </summary>
    internal int ComputeDrawSize(int draw, int rounds, int side = -1, TournamentInfo tour = null)
    {
        if (tour != null)
        {
            if (tour.QualifDraw[side] == 0)
            {
                return 0;
            }
            if (tour.QualifDraw[side] > 0)
            {
                return (int)tour.QualifDraw[side];
            }
        }
        int mask = (1 << rounds) - 1;
        if (draw >= 0)
        {
            return draw + (1 << rounds) - 1 & ~mask;
        }
        CAssert.Check(tour != null);
        // A negative draw takes the tour's main draw shifted right by -draw - 1 and rounds it up
        // the same way: draw -2 with a main draw of 56 and 2 rounds gives 56 >> 1 = 28, and (28 +
        // 3) & ~3 = 28.
        return (tour.Draw[side] >> -draw - 1) + mask & ~mask;
    }
}
