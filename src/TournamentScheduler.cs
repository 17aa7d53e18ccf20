/*
 * Holds the tour scheduler's state and the code that moves one match in and out of play. SaveMatch
 * passes the main court's statistics, timers and the four players' data, in a fixed order behind a
 * header and format version. LoadMatch reads them back in that same order, branching on the
 * version. PrepareMatch configures the court, config entries and seat map for a fixture before
 * play, and may resume from the last saved match file. ExportMatchResult copies the finished court
 * state into the match record; the "Intern"/"Retired" config key is zeroed by PrepareMatch and
 * read back there. The remaining helpers resolve player indices into competitor and bank records,
 * team slots and pairing slots.
 */
using System;
using System.IO;
using Unity;
using UnityEngine;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Same text as the header literal that SaveMatch writes first and LoadMatch compares against
	/// before reading anything else.
	/// </summary>
	internal const string MatchHeaderTag = "TeMatch0C";

	private static TourLevel DefaultDivision;

	private static int CachedDivisionCount;

	private static int CachedRoundCount;

	private TournamentScheduler.TournamentInfo currentBank;

	private const float ThresholdLow = 0.2f;

	private bool isDirty;

	private const string MatchSaveTag = "TEM2SAV2b";

	private FileUtil matchFile;

	private ulong[] TournamentCrcs;

	private const float BaseWinChance = 0.4f;

	private const float ThresholdMin = 0.2f;

	private const float BaseScale = 10f;

	private const float MinScoreStep = 5f;

	private const float CheckInterval = 3f;

	internal const float BusinessWeight = 0.15f;

	private const int ByteBitCount = 8;

	private const int ByteMask = 255;

	internal const int NoValue = -1;

	internal const int SentinelTwo = -2;

	internal const int SentinelThree = -3;

	internal const int SentinelFour = -4;

	internal const int SentinelFive = -5;

	internal const int SentinelSix = -6;

	internal const int SentinelSeven = -7;

	internal const int DeckSize = 52;

	internal const int AsciiZero = 48;

	internal const int SlotsPerRow = 16;

	internal const int ColumnCount = 8;

	internal const int RowCount = 9;

	internal const int HandSize = 52;

	internal const int TierCount = 3;

	internal const int ChanceIndexHigh = 13;

	internal const int MaxEntries = 18;

	internal const int ChanceIndexMid = 17;

	internal const int MaxSeeds = 18;

	internal const int MaxHistory = 28;

	internal const int MinGames = 14;

	internal const int PlayerCount = 4;

	internal const int TeamCount = 4;

	internal const int MaxRecords = 125;

	internal const int MaxNotes = 125;

	internal const int InitialRank = 1200;

	internal const int MaxRounds = 18;

	internal const int ConditionSkill = 26;

	internal const int MaxQueue = 18;

	internal const int CoachDelay = 30;

	internal const int MaxBuffer = 18;

	internal const int MaxCourts = 28;

	internal const int MaxGroups = 14;

	internal const int MaxPairs = 14;

	internal const int MaxScore = 100;

	internal const int MinutesPerHour = 60;

	internal const int ContenderRank = 120;

	internal const int MaxPoints = 750;

	internal const int MaxPercent = 100;

	internal const int MaxSets = 6;

	internal const int SideCount = 2;

	internal const int SetsToWin = 2;

	internal const int QualifierSlots = 4;

	internal const int CoachCenterCourtBase = 510;

	internal const int MaxDrawRows = 200;

	internal const int MaxLinks = 100;

	internal const int CountryCount = 256;

	internal const int NoLimit = 9999;

	internal const int MinPlayers = 1;

	internal const int DefaultEntryCount = 250;

	internal const int CrcShift = 32;

	internal const int MinSets = 1;

	internal const int MaxCountries = 25;

	internal const int MaxRegions = 25;

	internal const int MaxEntryCodes = 520;

	internal const int MaxSlots = 45;

	internal const int DaysPerWeek = 7;

	internal const int MaxQuotas = 6;

	internal const int BufferSize = 128;

	internal const int CacheSize = 128;

	internal const int PairWidth = 2;

	internal const int QuadWidth = 4;

	internal const int GroupWidth = 4;

	internal const int MaxMatches = 150;

	internal const int MaxLevelA = 9;

	internal const int MaxLevelB = 8;

	internal const int MaxLevelC = 7;

	internal const int MinLevel = 3;

	internal const int MaxLevelD = 7;

	internal const int MaxLevelE = 9;

	internal const int MaxLevelF = 8;

	internal const int MaxLevelG = 8;

	internal const int MaxLevelH = 7;

	internal const int TableSizeA = 128;

	internal const int TableSizeB = 128;

	internal const int GroupSizeC = 4;

	internal const int InvalidIndex = -1;

	internal const int SetLimit = 6;

	internal const int LeafIndexOffset = 40000;

	internal const int RowLength = 16;

	internal const int WeekCount = 52;

	internal const int NotFoundTwo = -2;

	internal const int NotFound = -1;

	internal const int AchievementBaseId = 22;

	internal const float FactorHigh = 1.2f;

	internal const float FactorMax = 1.5f;

	internal const float FactorLow = 0.2f;

	internal static float DoublesNormCoeff;

	internal TournamentScheduler.GameMode2 GameMode3;

	internal const int ComponentCount = 2;

	/// <summary>
	/// Bank records indexed by tour number, the same index GetPlayerBank takes; no upper bound is
	/// checked on lookup.
	/// </summary>
	internal CPlayerBnk[] Players;

	internal ulong Checksum;

	internal TournamentScheduler.TournamentInfo[] Tournaments;

	internal IniFile.CSection Section;

	internal ulong[][] GroupSeeds;

	internal TournamentScheduler.RoundSlot[][] ActivePlayerDb;

	internal TournamentScheduler.CategoryInfo[] Categories;

	internal short HotelBasePrice;

	internal string DataSource;

	internal CoachCenter CoachCenterInfo;

	internal long StartTicks;

	internal int CountryCount2;

	internal int GameIndex;

	internal int PointIndex;

	internal int PlayerCount2;

	internal int CreatedHumanCount;

	internal int PlayerCount3;

	internal int ActiveCount;

	internal int JuniorCount;

	internal int TournamentCount;

	internal int ActivePlayerCount;

	internal int FirstNewPlayerIndex;

	internal int MinPtForWildcard;

	internal int ReservedCount;

	internal int PlayerCount4;

	internal int MaxActivePlayer;

	internal int BaseWage;

	internal int HumanCashBonus;

	internal int BaseBonus;

	internal int BonusStep;

	internal int Aces;

	internal int DoubleFaults;

	internal int CurrentTournament;

	internal bool IsFinished;

	internal bool IsPaused;

	internal float BankAgio;

	internal float PhysioRestScale;

	internal float BoostFactor;

	internal float MaxPhysicalDrop;

	internal float Momentum;

	internal float AgeDecayRate;

	internal float ConcentrationPow;

	internal float InconstancyMul;

	internal float Accuracy;

	internal float GoodInconstancy;

	internal float BaseMorale;

	internal float DefaultCurve;

	internal float HumanFatigueFactor;

	internal float BaseSkillCap;

	internal int EquipmentMul;

	internal int EquipmentAdd;

	internal int BasicNeedsMul;

	internal int BasicNeedsAdd;

	internal int FoodBaseCost;

	internal int FoodCostOffset;

	internal int ContractCount;

	internal int RankedCount;

	internal int DeckOrder;

	internal int DealIndex;

	internal int SortPlayer;

	internal short[] ActiveIndices;

	internal short[] CachedSelection;

	internal short CachedWeekKey;

	internal float BaseRecovery;

	internal BinaryStream[] Archives;

	/// <summary>
	/// Config section name under which PrepareMatch stores per-match settings such as WhiteOutfit,
	/// NbSet and Attrition.
	/// </summary>
	internal string SaveKeyPrefix;

	internal bool IsLoaded;

	internal int LastTrnNum;

	internal int ActiveBracket;

	/// <summary>
	/// Event key of the match being played; -1 means none is set yet, and LoadMatch then adopts
	/// whatever key the file carries.
	/// </summary>
	internal int CurrentEventKey;

	internal uint BuildNumber;

	internal volatile bool IsBusy;

	internal bool IsSaving;

	internal bool IsSingleCountry;

	internal TournamentScheduler.CountryRelation DavisPhase;

	/// <summary>
	/// PrepareMatch sets this to Wildcard2, and ExportMatchResult sets it to Direct when a
	/// retirement is discarded.
	/// </summary>
	internal TournamentScheduler.EntryType CurrentState;

	internal int PhaseIndex;

	internal int SavedGroupIndex;

	internal int TieCount;

	internal int[] CountryOrder2;

	internal int ProgressIndex;

	internal int LastFilterType;

	internal int GameCount;

	internal int LastFilterSort;

	internal int LastFilterRecord;

	internal TournamentScheduler.Placing CurrentPlacing;

	internal TourLevel Division;

	internal short[] FilteredIndexes;

	internal TournamentScheduler.PhaseKind Phase;

	internal int[] BankOrder;

	/// <summary>
	/// Competitor records indexed by tour number, read through GetPlayer; Human, Morale, Reserved
	/// and Partner on these entries drive seating.
	/// </summary>
	internal Competitor[] CupMatches;

	internal TournamentScheduler.Bracket2[] Brackets;

	internal CoachState[] Teams;

	internal int CurrentTeamIndex;

	internal TournamentScheduler.Outlook CurrentPhase;

	internal TournamentScheduler.BonusKind DrawType;

	internal TournamentScheduler.Bracket4 Bracket;

	internal bool BreakPending;

	internal int ByeCount;

	internal bool IsSeeded;

	internal int TourIndex;

	internal bool IsLoaded2;

	internal bool IsFinal;

	internal int DefaultCoachLevel;

	internal int OldAgeEnd;

	internal int LoserCount;

	internal int DrawCount;

	internal int ByeSeat;

	internal int WildcardCount;

	internal int LossBonus;

	internal int ExtraCount;

	internal TournamentScheduler.Match2 CurrentMatch;

	internal int[] GameWins;

	internal int Generation;

	internal float StressLevel;

	internal float Margin;

	internal float Handicap;

	internal float Bonus2;

	internal float JuniorPotentialScale;

	private IniFile.CSection FacialShortcutSection;

	private TournamentScheduler.EventList[] FacialSections;

	/// <summary>
	/// Starts as an empty array rather than null, so code that loops over the entries sees zero
	/// items before any are loaded.
	/// </summary>
	internal TournamentScheduler.EventList.EventEntry[] FacialEntries = new TournamentScheduler.EventList.EventEntry[0];

	private Competitor[] SavedPlayerRecords;

	private CPlayerBnk[] SavedPlayers;

	private short[] SavedMatchSlots;

	private int SavedBankOffset;

	private int SavedPlayerCount;

	private int[] CountryPlayerCounts;

	private int[] CountryRanking;

	internal static bool IsInitialized;

	internal static TournamentScheduler.AnimationSelector[] AnimationSets;

	internal const float MaxPowerScale = 100f;

	internal const float BaseScale2 = 0.25f;

	internal const string DefaultOutfitKey = "OutfitTE4";

	internal const int OutfitLimit = 25;

	private CoachState.PlayerState DefaultInjury;

	internal const int LeftCode = 95;

	internal const int RightCode = 90;

	internal const int TopCode = 106;

	private const float MaxEnergy = 3000f;

	private const float MinEnergy = 100f;

	private const int DefaultSlot = 4;

	private const int ErrorLimit = 25;

	private const float ScaleStep = 3f;

	private static float[] TalentDescValues;

	internal static bool[] ForbiddenOnlineFlags;

	internal static bool[] IsBlocked;

	private const float TopSpin = 5f;

	private const float SkillScale = 3f;

	private const float BoostFactor2 = 1.5f;

	private const float ChargeFactor = 1.2f;

	private const float PenaltyA = -2f;

	private const float PenaltyB = -1.33f;

	private const float FloatA = -2.5f;

	private const float FloatB = -3f;

	/// <summary>
	/// Builds the path from the name, with a "WTA" folder only when both useWtaFolder and IsActive
	/// hold, and forces the .match extension. It then delegates to the stream overload and closes
	/// the file whatever that returns.
	/// </summary>
	internal bool SaveMatch(string fileName = "LastLoaded.match", bool useWtaFolder = true)
	{
		string folder = (useWtaFolder && this.IsActive) ? "WTA" : null;
		string path = GameSettings.cnq(fileName, folder);
		path = FileUtil.eis(path, ".match");
		FileUtil file = FileUtil.eid(path);
		// A null handle means the file could not be created; the method warns and returns false,
		// and nothing is written.
		if (file == null)
		{
			Debug.LogWarningFormat("Warning: can't create match file '{0}'\n", new object[]
			{
				path
			});
			return false;
		}
		bool result = this.SaveMatch(file);
		file.Close();
		return result;
	}

	/// <summary>
	/// Mirror of the path rules in SaveMatch, so a file saved with the same arguments is found
	/// again. A missing or unopenable file returns false quietly, without a warning.
	/// </summary>
	internal bool LoadMatchFile(string fileName = "LastLoaded.match", bool useWtaFolder = true)
	{
		string folder = (useWtaFolder && this.IsActive) ? "WTA" : null;
		string path = GameSettings.cnq(fileName, folder);
		path = FileUtil.eis(path, ".match");
		FileUtil file = FileUtil.ehl(path, FileAccess.Read, true);
		if (file == null)
		{
			return false;
		}
		// useWtaFolder doubles as the checkEvent flag, so only WTA-folder loads compare the stored
		// event key against CurrentEventKey.
		bool result = this.LoadMatch(file, path, useWtaFolder);
		file.Close();
		return result;
	}

	/// <summary>
	/// Emits the whole court and player state in one fixed sequence. Every value here must keep the
	/// same position, type and count as the matching read in LoadMatch, or every later field is
	/// misread. It always returns true.
	/// </summary>
	internal bool SaveMatch(FileUtil file)
	{
		CCourt court = CGameTe.MainCourt;
		file.ekr("TeMatch0C");
		// The 3 is the format version. LoadMatch reads it back and uses it to select the strike
		// layout, the outfit colour field and the trailing dzy value.
		file.eko(3);
		file.eki(this.CurrentEventKey);
		for (int i = 0; i < court.CourtZones.Length; i++)
		{
			for (int j = 0; j < court.CourtZones[i].Length; j++)
			{
				court.CourtZones[i][j].SaveStats(file);
			}
		}
		for (int k = 0; k < court.LeftZones.Length; k++)
		{
			court.LeftZones[k].SaveStats(file);
		}
		for (int l = 0; l < court.BaseStats.Length; l++)
		{
			court.BaseStats[l].SaveStats(file);
		}
		file.elc(court.PointHistory);
		file.elc(court.GameHistory);
		file.ekz(court.FaultCounts);
		file.ekz(court.ReturnBlock);
		for (int m = 0; m < court.PlayerSlots.Length; m++)
		{
			for (int n = 0; n < court.PlayerSlots[m].Length; n++)
			{
				court.PlayerSlots[m][n].SaveStats(file);
			}
		}
		file.ekz(court.SetTimes);
		file.ekz(court.TimeBonus);
		file.ekn(CGameTe.MatchTimer);
		file.eki(court.SeedTick);
		file.eki(court.HitCount);
		// The unary plus on HeightLimitB and on Effects yields the plain value that is stored as a
		// signed byte; LoadMatch restores it with Set.
		file.ekp((sbyte)(+court.Ball2.HeightLimitB));
		file.eki(court.ActiveSideCount);
		file.eki(court.LastHitPlayer);
		file.eki(court.LastBounceSide);
		file.eki(court.NetCount);
		file.eki(court.PrevNextTurn);
		file.eki(court.CurrentPlayer);
		file.ekp((sbyte)(+court.Effects));
		// Exactly four players are stored, so singles courts also carry the two unused player
		// slots.
		for (int playerIndex = 0; playerIndex < 4; playerIndex++)
		{
			PlayerController player = court.Players[playerIndex];
			file.eki(player.Profile.Dist[0]);
			file.eki(player.Profile.Ace[0]);
			for (int shot = 0; shot < 7; shot++)
			{
				file.eki(player.Profile.Stats[shot][0]);
				file.eki(player.Profile.Stats[shot][2]);
				file.eki(player.Profile.Stats[shot][4]);
			}
			file.ekn(player.Stamina);
			file.ekn(player.Charge);
			file.ekn(player.LockTime);
			file.ekn(player.Form);
			file.ekz(player.StrikeCounts);
			// Records the per-kind strike capacity so that a reader can bound each kind's count by
			// it.
			file.ekg((short)player.Strikes[0].Length);
			int kind = 0;
			while (kind < player.Strikes.Length)
			{
				// Only the used strikes of each kind are stored, capped by capacity. For example,
				// StrikeCounts 12 with capacity 250 stores 12 entries, while a count of 300 stores
				// 250.
				int strikeCount = Mathf.Min((int)player.StrikeCounts[kind], player.Strikes[kind].Length);
				for (int strike = 0; strike < strikeCount; strike++)
				{
					player.Strikes[kind][strike].Save(file);
				}
				kind++;
			}
			file.ekg((short)player.StateCount);
			file.ekn(player.XpBoostBase);
			for (int attribute = 0; attribute < 42; attribute++)
			{
				file.ekn(player.Attributes[attribute]);
			}
			for (int side = 0; side < 2; side++)
			{
				for (int skill = 0; skill < 18; skill++)
				{
					file.ekg((short)player.OutfitSlots[side][skill]);
					file.ekg((short)player.OutfitColors[side][skill]);
				}
			}
			file.ekn(player.WalkSpeed);
			file.ekn(player.BackSpeed);
			file.ekn(player.GroundLevel);
			file.ekp((sbyte)player.Ability);
			file.ekk(player.AbilityActive);
			file.ekn(player.dzy);
		}
		file.eki(court.FadeFrames);
		file.eki(court.ExtraSeconds);
		// FaultCount is stored plus one, and LoadMatch subtracts one again. For example, -1 goes
		// out as 0 and comes back as -1.
		file.ekp((sbyte)(court.FaultCount + 1));
		file.ekp((sbyte)court.Phase);
		file.ekj(court.Stadium.RandomSeed);
		file.ekf(court.Stadium.ExtraScale);
		file.eki((int)court.CurrentServeKind);
		for (int score = 0; score < 2; score++)
		{
			file.ekp((sbyte)court.PlayerScores[score]);
		}
		file.eki(court.Flags);
		file.eki(court.DeuceCount);
		file.eki(court.VolleyRunCount);
		return true;
	}

	/// <summary>
	/// Restores what SaveMatch stored, reading in the identical order. Older versions are handled
	/// by substituting defaults for fields they lack. Returns false on a header mismatch or on any
	/// exception while reading, and true on success or when an event-key mismatch causes the file
	/// to be skipped.
	/// </summary>
	internal bool LoadMatch(FileUtil file, string path, bool checkEvent)
	{
		CCourt court = CGameTe.MainCourt;
		string header = file.ejz();
		int version = file.ejx();
		// These defaults are set before the header check, so even a rejected file leaves
		// FaultCount at -1 and the phase reset.
		court.FaultCount = -1;
		court.Phase = MatchPhase.bjq;
		if (header == "TeMatch0C")
		{
			int eventKey = file.ejr();
			if (checkEvent)
			{
				// When an event is already active and the file belongs to another one, nothing is
				// loaded, yet true is returned. The court keeps only the two resets made above.
				if (this.CurrentEventKey != -1 && eventKey != this.CurrentEventKey)
				{
					return true;
				}
				this.CurrentEventKey = eventKey;
			}
		}
		else
		{
			Debug.LogWarningFormat("Warning: can't open match file '{0}'; Header doesn't match\n", new object[]
			{
				path
			});
			return false;
		}
		bool result;
		// A read failure part-way through leaves the court holding a mix of old and loaded values;
		// the error is only logged and false returned.
		try
		{
			for (int i = 0; i < court.CourtZones.Length; i++)
			{
				for (int j = 0; j < court.CourtZones[i].Length; j++)
				{
					court.CourtZones[i][j].Load(file);
				}
			}
			for (int zone = 0; zone < court.LeftZones.Length; zone++)
			{
				court.LeftZones[zone].Load(file);
			}
			for (int stat = 0; stat < court.BaseStats.Length; stat++)
			{
				court.BaseStats[stat].Load(file);
			}
			file.ela(court.PointHistory);
			file.ela(court.GameHistory);
			file.ekx(court.FaultCounts);
			file.ekx(court.ReturnBlock);
			for (int slotRow = 0; slotRow < court.PlayerSlots.Length; slotRow++)
			{
				for (int slot = 0; slot < court.PlayerSlots[slotRow].Length; slot++)
				{
					court.PlayerSlots[slotRow][slot].Load(file);
				}
			}
			file.ekx(court.SetTimes);
			file.ekx(court.TimeBonus);
			CGameTe.MatchTimer = file.ejw();
			court.SeedTick = file.ejr();
			court.HitCount = file.ejr();
			court.Ball2.HeightLimitB.Set(file.ejy());
			court.ActiveSideCount = file.ejr();
			court.LastHitPlayer = file.ejr();
			court.LastBounceSide = file.ejr();
			court.NetCount = file.ejr();
			court.PrevNextTurn = file.ejr();
			court.CurrentPlayer = file.ejr();
			court.Effects.Set(file.ejy());
			// Acts on every PointHistory row past CurrentPlayer. Rows 0 to CurrentPlayer are the
			// ones ExportMatchResult later copies into the match score.
			for (int k = court.CurrentPlayer + 1; k < court.PointHistory.Length; k++)
			{
				ArrayUtil.ckh<int>(court.PointHistory[k]);
			}
			// The last hitter may not equal the last bounce side, so the hitter is advanced modulo
			// four. For example, 3 becomes 0 and 1 becomes 2.
			if (court.LastHitPlayer == court.LastBounceSide)
			{
				court.LastHitPlayer = (court.LastHitPlayer + 1 & 3);
			}
			// A zero HeightLimitB read from the file is raised to 1.
			if (+court.Ball2.HeightLimitB == 0)
			{
				court.Ball2.HeightLimitB.Set(1);
			}
			for (int playerIndex = 0; playerIndex < 4; playerIndex++)
			{
				PlayerController player = court.Players[playerIndex];
				player.Profile.Dist[0] = file.ejr();
				player.Profile.Ace[0] = file.ejr();
				for (int l = 0; l < 7; l++)
				{
					player.Profile.Stats[l][0] = file.ejr();
					player.Profile.Stats[l][2] = file.ejr();
					player.Profile.Stats[l][4] = file.ejr();
				}
				player.Stamina = file.ejw();
				player.Charge = file.ejw();
				player.LockTime = file.ejw();
				player.Form = file.ejw();
				file.ekx(player.StrikeCounts);
				// Files before version 2 carry no capacity value, so 250 is assumed for them.
				int strikeLength = (version < 2) ? 250 : file.ejp();
				if (version >= 2)
				{
					for (int kind = 0; kind < player.Strikes.Length; kind++)
					{
						// The count is capped by the stored capacity, matching the cap SaveMatch
						// used, so exactly the written entries are consumed.
						int strikeCount = Mathf.Min((int)player.StrikeCounts[kind], strikeLength);
						for (int strike = 0; strike < strikeCount; strike++)
						{
							player.Strikes[kind][strike].Load(file);
						}
					}
				}
				else
				{
					// The old layout interleaves the kinds by strike index and always holds all
					// 250 entries of every kind, regardless of StrikeCounts.
					for (int m = 0; m < strikeLength; m++)
					{
						for (int kind = 0; kind < player.Strikes.Length; kind++)
						{
							int kindIndex = kind % player.Strikes.Length;
							player.Strikes[kindIndex][m].Load(file);
						}
					}
				}
				player.StateCount = file.ejp();
				player.XpBoostBase = file.ejw();
				for (int attribute = 0; attribute < 42; attribute++)
				{
					player.Attributes[attribute] = file.ejw();
				}
				for (int side = 0; side < 2; side++)
				{
					for (int skill = 0; skill < 18; skill++)
					{
						int level = file.ejp();
						// Before version 3 only one value per entry exists. The second defaults to
						// 100 for entry 0 and to 0 for the others.
						int progress = version >= 3 ? file.ejp() : ((skill == 0) ? 100 : 0);
						// Both values are read for every player to keep the stream aligned, but
						// they are applied only to an active human.
						if (player.IsActiveHuman())
						{
							player.OutfitSlots[side][skill] = level;
							player.OutfitColors[side][skill] = progress;
						}
					}
				}
				player.WalkSpeed = file.ejw();
				player.BackSpeed = file.ejw();
				player.GroundLevel = file.ejw();
				player.Ability = (AbilityKind)(sbyte)file.ejy();
				player.AbilityActive = file.ejt();
				// dzy exists only from version 1 on; older files leave the current value
				// untouched.
				if (version >= 1)
				{
					player.dzy = file.ejw();
				}
			}
			court.FadeFrames = file.ejr();
			court.ExtraSeconds = file.ejr();
			// Undoes the plus-one offset applied by SaveMatch.
			court.FaultCount = (int)file.ejy() - 1;
			court.Phase = (MatchPhase)file.ejy();
			court.Stadium.RandomSeed = file.ejs();
			court.Stadium.ExtraScale = file.ejo();
			court.CurrentServeKind = (ServeKind)file.ejr();
			for (int score = 0; score < 2; score++)
			{
				court.PlayerScores[score] = (int)file.ejy();
			}
			court.Flags = file.ejr();
			court.DeuceCount = file.ejr();
			court.VolleyRunCount = file.ejr();
			result = true;
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("Couldn't read match file '{0}' (error = {1})", new object[]
			{
				path,
				ex
			});
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Sets up one fixture for play. It orders the two entrants, stores match settings in config,
	/// optionally autosaves the world and resumes a saved match, rebuilds the seat map so that
	/// humans sit in their chosen slots, and derives an attrition value from how many rounds
	/// remain. kind 0 seats two players and kind 1 seats four.
	/// </summary>
	internal void PrepareMatch(int slot, TournamentScheduler.Match2 match, int kind, bool swapSides, string entryKey)
	{
		TournamentScheduler.Fixture fixture = this.Brackets2[slot][kind];
		TournamentScheduler.TournamentInfo tournament = this.SetCurrentEntry(fixture.BnkNum);
		TournamentScheduler.CategoryInfo category = this.Categories[(int)tournament.Category];
		CCourt court = CGameTe.MainCourt;
		// swapSides only swaps which entrant becomes side 0; the rest of the method works on this
		// ordered pair.
		int[] players = new int[]
		{
			match.Player[swapSides ? 1 : 0],
			match.Player[swapSides ? 0 : 1]
		};
		Competitor first = this.GetPlayer(players[0]);
		Competitor second = this.GetPlayer(players[1]);
		court.Phase = MatchPhase.bjv;
		this.CurrentState = TournamentScheduler.EntryType.Wildcard2;
		court.IsRanked = tournament.WhiteOutfit;
		ConfigStore.Config.eng(this.SaveKeyPrefix, "WhiteOutfit", tournament.WhiteOutfit);
		// A world autosave runs when the draw is not of the Women kind and the Autosave setting,
		// which defaults to 3, is at least 2.
		if (this.DrawType != TournamentScheduler.BonusKind.Women && ConfigStore.Config.enb("Game", "Autosave", 3, true) >= 2)
		{
			FileUtil.eix(GameSettings.cnq("WT_Current.Sav", null));
			this.SaveWorld("WT_Current.Sav", TournamentScheduler.SaveKind.Zero);
		}
		// The requested set count is forced into 1..3. Any stored value outside that range is
		// pulled to the nearer bound.
		int count = Mathf.Clamp(ConfigStore.Config.enb("WT_Sav", entryKey, 1, true), 1, 3);
		ConfigStore.Config.enf("WT_Intern", "SetEntry", Localizer.dlr(entryKey));
		if (kind == 1)
		{
			// For kind 1 the count is also capped by the category limit: NbDoubleSet past round 1,
			// otherwise NbDoubleSetFinal. For example, a request of 3 with a limit of 2 gives 2
			// and sets SetEntry to -1.
			int maxSets = (fixture.Round > 1) ? category.NbDoubleSet : category.NbDoubleSetFinal;
			if (count > maxSets)
			{
				count = maxSets;
				ConfigStore.Config.eni("WT_Intern", "SetEntry", -1.0);
			}
		}
		// Cleared first so that a nonzero FadeFrames below can only come from a match file loaded
		// just now.
		court.FadeFrames = 0;
		if (ConfigStore.Config.ena("WT_Sav", "InMatch", false))
		{
			this.LoadMatchFile("LastLoaded.match", true);
		}
		// A resumed match's stored value takes priority; otherwise the clamped set count is used.
		ConfigStore.Config.eni(this.SaveKeyPrefix, "NbSet", (double)((court.FadeFrames != 0) ? court.FadeFrames : count));
		// The input map is the slot map itself (one array, as CGameTe's online start has it), so
		// the seat map rebuilt below from identity is the map that the input reads.
		CGameTe.PlayerInputMap = CGameTe.PlayerSlotMap;
		int[] previousSlots = new int[9];
		int[] targetSlots = new int[9];
		int swapCount = 0;
		// Starts from the identity map; the swaps below then move only human players.
		for (int i = 0; i < 9; i++)
		{
			CGameTe.PlayerSlotMap[i] = i;
		}
		// Seat order for kind 1 is j=0 side 0 first, j=1 side 1 first, j=2 side 0 partner, j=3
		// side 1 partner, because the side is j&1 and the pair position is j>>1.
		for (int j = 0; j < 2 + kind * 2; j++)
		{
			int playerIndex;
			int seat;
			if (kind == 1)
			{
				int[] pair = new int[]
				{
					players[j & 1],
					((j & 1) != 0) ? second.Partner[0] : first.Partner[0]
				};
				// A human is put first in the pair; when both are human, the lower index goes
				// first. This makes the seat assignment deterministic.
				if (this.IsHumanSeat(pair[1]) && (!this.IsHumanSeat(pair[0]) || pair[0] > pair[1]))
				{
					ArrayUtil.dzi<int>(ref pair[0], ref pair[1]);
				}
				playerIndex = pair[j >> 1];
			}
			else
			{
				playerIndex = players[j];
			}
			// The competitor's Morale value serves as the seat it wants; IsUnseatedHuman treats 0
			// there as unseated.
			seat = this.GetPlayer(playerIndex).Morale;
			// Only humans are moved. For example, a human at j=0 wanting seat 2 sets map[0]=2 and
			// records 0, and the loop below then sets map[2]=0, completing the swap.
			if (this.IsHumanSeat(playerIndex) && CGameTe.PlayerSlotMap[j] != seat)
			{
				targetSlots[swapCount] = seat;
				previousSlots[swapCount++] = CGameTe.PlayerSlotMap[j];
				CGameTe.PlayerSlotMap[j] = seat;
			}
		}
		// Writing the displaced values back afterwards keeps the map a permutation even when
		// several humans move.
		for (int k = 0; k < swapCount; k++)
		{
			CGameTe.PlayerSlotMap[targetSlots[k]] = previousSlots[k];
		}
		// For a Tie category, the names and initials come from each side's country, and the
		// remaining count is derived from the calendar day instead of from rounds.
		if (category.LevelInfo == TournamentScheduler.CategoryKind.Tie)
		{
			this.IsSingleCountry = true;
			for (int l = 0; l < 2; l++)
			{
				TournamentScheduler.CountryInfo country = this.Countries[(int)this.GetPlayerBank(players[l]).Country];
				court.PlayerNames[l] = country.Country2;
				court.PlayerInitials[l] = country.Venue;
			}
			count = this.Calendar.DayOfWeek - 5;
		}
		else
		{
			// Rounds left in this draw, plus the whole qualifying stage when the fixture is
			// already in the main draw.
			count = fixture.NbRound - fixture.Round;
			if (!fixture.Qualif)
			{
				count += category.Qualif[kind].NbRound;
			}
			int other;
			// Searches the 45 slots for the other kind's fixture of the same tournament. When one
			// is found, its remaining rounds count if they are larger.
			for (other = 0; other < 45; other++)
			{
				if (this.Brackets2[other][kind ^ 1].BnkNum == fixture.BnkNum)
				{
					break;
				}
			}
			if (other < 45)
			{
				TournamentScheduler.Fixture otherFixture = this.Brackets2[other][kind ^ 1];
				TournamentScheduler.TournamentInfo otherTournament = this.SetCurrentEntry(otherFixture.BnkNum);
				TournamentScheduler.CategoryInfo otherCategory = this.Categories[(int)otherTournament.Category];
				other = otherFixture.NbRound - otherFixture.Round;
				if (!otherFixture.Qualif)
				{
					other += otherCategory.Qualif[kind ^ 1].NbRound;
				}
				if (count < other)
				{
					count = other;
				}
			}
			this.IsSingleCountry = false;
		}
		// Attrition scales with the remaining count up to seven. For example, 4 gives about 0.571,
		// and 7 or more gives 1.
		float attrition = Mathf.Min((float)count / 7f, 1f);
		ConfigStore.Config.eni(this.SaveKeyPrefix, "Attrition", (double)attrition);
		// Cleared here so that the Retired flag ExportMatchResult reads reflects only this match.
		ConfigStore.Config.eni("Intern", "Retired", 0.0);
		ConfigStore.Config.eni(this.SaveKeyPrefix, "NoCorridor", 0.0);
	}

	/// <summary>
	/// Writes the court's result back into the match record and the returns/values arrays, placing
	/// the two entrants at indices first and second. It returns false and writes nothing when a
	/// retirement occurs in a Women draw; in that case the retirement is cancelled and the draw
	/// type is reset.
	/// </summary>
	internal bool ExportMatchResult(int slot, TournamentScheduler.Match2 match, int kind, int[] returns, int[] values, int first, int second)
	{
		match.Retired = ConfigStore.Config.ena("Intern", "Retired", false);
		ConfigStore.Config.eni("Intern", "Played", 0.0);
		this.ActiveSchedule.HumanPlayed = true;
		if (match.Retired && this.DrawType == TournamentScheduler.BonusKind.Women)
		{
			this.CurrentState = TournamentScheduler.EntryType.Direct;
			match.Retired = false;
			this.DrawType = TournamentScheduler.BonusKind.Unspecified;
			return false;
		}
		CCourt court = CGameTe.MainCourt;
		returns[first] = court.ReturnBlock[0];
		returns[second] = court.ReturnBlock[1];
		values[first] = court.PlayerSlots[5][0].Values[19].dcm();
		values[second] = court.PlayerSlots[5][1].Values[19].dcm();
		// Copies rows 0 to CurrentPlayer, the same bound LoadMatch uses when acting on the rows
		// after it.
		for (int i = 0; i <= court.CurrentPlayer; i++)
		{
			match.Score[i][first] = (sbyte)court.PointHistory[i][0];
			match.Score[i][second] = (sbyte)court.PointHistory[i][1];
			// Column 2 takes the side-0 game entry unless that entry is -1, in which case the
			// side-1 entry is used.
			match.Score[i][2] = (sbyte)((court.GameHistory[i][0] != -1) ? court.GameHistory[i][0] : court.GameHistory[i][1]);
		}
		// Skills are pushed back to the bank for all four court players, including the two that
		// are unused in singles.
		for (int j = 0; j < 4; j++)
		{
			court.Players[j].ApplySkillsToBank();
		}
		return true;
	}

	/// <summary>
	/// The sign test comes first because GetPlayer returns null for negative indices, so -1 safely
	/// yields false.
	/// </summary>
	internal bool IsHumanSeat(int index)
	{
		return index >= 0 && this.GetPlayer(index).Human;
	}

	internal bool IsHumanBank(CPlayerBnk bank)
	{
		return this.GetPlayer(bank.TourNum).Human;
	}

	/// <summary>
	/// A human whose seat value (Morale) is 0.
	/// </summary>
	internal bool IsUnseatedHuman(CPlayerBnk bank)
	{
		return this.IsHumanBank(bank) && this.GetPlayer(bank.TourNum).Morale == 0;
	}

	/// <summary>
	/// The junior level uses JuniorCount; every other level uses ActiveCount.
	/// </summary>
	internal int GetSeatCount(TourLevel level)
	{
		if (level == TourLevel.fnj)
		{
			return this.JuniorCount;
		}
		return this.ActiveCount;
	}

	internal CPlayerBnk GetPlayerBank(int index)
	{
		// Negative indices such as -1 yield null. Non-negative indices are not range-checked
		// against Players.
		if (index < 0)
		{
			return null;
		}
		return this.Players[index];
	}

	internal Competitor GetPlayer(int index)
	{
		if (index < 0)
		{
			return null;
		}
		return this.CupMatches[index];
	}

	/// <summary>
	/// Maps a position within a team to a tour number. When team is omitted, CurrentTeamIndex is
	/// used; when given, the index is asserted to lie inside that team.
	/// </summary>
	internal int FindTourNumber(int index, int team = -1)
	{
		if (team == -1)
		{
			team = this.CurrentTeamIndex;
		}
		else
		{
			CAssert.Check(index < this.Teams[team].PlayerCount, "");
		}
		// An index past the team's count carries over into the next team. For example, with 3
		// players in team 0, index 5 becomes index 2 of team 1, and the guard below then returns
		// -1.
		while (index >= this.Teams[team].PlayerCount)
		{
			index -= this.Teams[team].PlayerCount;
			team++;
			CAssert.Check(team < 1, "");
			if (team >= 1)
			{
				return -1;
			}
		}
		return this.Teams[team].PlayerStates[index].TourNum;
	}

	/// <summary>
	/// A -1 from FindTourNumber reaches GetPlayer, which returns null, so an out-of-range position
	/// gives null here.
	/// </summary>
	internal Competitor GetPlayerAt(int index, int team = -1)
	{
		index = this.FindTourNumber(index, team);
		return this.GetPlayer(index);
	}

	internal CPlayerBnk GetBankAt(int index, int team = -1)
	{
		index = this.FindTourNumber(index, team);
		return this.GetPlayerBank(index);
	}

	/// <summary>
	/// The competitor must be human. Its Reserved value selects the team and its Morale value
	/// selects the state within that team.
	/// </summary>
	internal CoachState.PlayerState GetZoneCell(Competitor competitor)
	{
		CAssert.Check(competitor.Human, "");
		return this.Teams[(int)competitor.Reserved].PlayerStates[(int)competitor.Morale];
	}

	/// <summary>
	/// Returns the slot that holds this pair of players in either order, or else the first free slot
	/// (FirstPlayer -1) among the 200. It returns -1 when the pair is absent and the table is full.
	/// </summary>
	internal int FindPairingSlot(TourLevel level, int first, int second)
	{
		int result = -1;
		// Orders the pair so that (5,2) and (2,5) share one slot.
		if (first > second)
		{
			ArrayUtil.dzi<int>(ref first, ref second);
		}
		for (int i = 0; i < 200; i++)
		{
			if (first == this.Pairings[(int)level][i].FirstPlayer && second == this.Pairings[(int)level][i].SecondPlayer)
			{
				return i;
			}
			// Remembers only the first free slot, but keeps scanning, because an exact match later
			// in the table takes priority.
			if (result == -1 && this.Pairings[(int)level][i].FirstPlayer == -1)
			{
				result = i;
			}
		}
		return result;
	}
}
