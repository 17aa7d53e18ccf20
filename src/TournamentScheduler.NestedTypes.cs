/*
 * Defines the nested record types of TournamentScheduler: tournament and category definitions,
 * draws, brackets, matches, per-player competition data, pairings, calendar and mode state. Lookup
 * helpers on TournamentInfo, CategoryInfo and Fixture read the shared CGame.WorldTour, so a
 * tournament field holding a sentinel falls back to its category and, for zones, to its country.
 * Most records persist through paired Serialize and Load on FileUtil. Load must read fields in
 * exactly the order Serialize writes them, skipping those newer than the given version. Fixture,
 * Bracket2 and Competition delegate to their parts in that same order, and ChecksumTable derives
 * per-year checksums from WorldTour.
 */
using System;
using UnityEngine;

internal partial class TournamentScheduler
{
	internal partial class ChecksumTable
	{
		/// <summary>
		/// Rebuilds Checksums with one entry per year from FirstYear on, each from
		/// WorldTour.ComputeChecksum over that single year (same start and end year), using the
		/// index ConfigStore.dzl derives from option. For example, if MaxYear2 + LastYears[num] is
		/// 30 and FirstYear is 10, the array has 20 entries holding years 10 to 29.
		/// </summary>
		internal void ComputeChecksums(bool option)
		{
			int num = ConfigStore.dzl(option);
			TournamentScheduler worldTour = CGame.WorldTour;
			// If MaxYear2 + LastYears[num] is below FirstYear the length is negative and the array
			// creation throws; if equal, the table is empty.
			this.Checksums = new ulong[TournamentScheduler.MaxYear2 + (int)worldTour.LastYears[num] - this.FirstYear];
			for (int i = 0; i < this.Checksums.Length; i++)
			{
				this.Checksums[i] = worldTour.ComputeChecksum(this.FirstYear + i, this.FirstYear + i, false, num);
			}
		}

		/// <summary>
		/// Logs the checksums as the text of a CSavCheck initializer, computing them first only
		/// when Checksums is null. An existing table is reused as is, so option only takes effect
		/// when no table exists yet.
		/// </summary>
		internal void LogChecksums(bool option)
		{
			string text = string.Empty;
			if (this.Checksums == null)
			{
				this.ComputeChecksums(option);
			}
			for (int i = 0; i < this.Checksums.Length; i++)
			{
				// A new indented line starts at every eighth entry, the first one included, so
				// each output line carries at most eight hex values.
				if (i % 8 == 0)
				{
					text += "\n\t";
				}
				text += string.Format("0x{0:X}, ", this.Checksums[i]);
			}
			// Doubled braces are string.Format escapes that print as single braces; {0} receives
			// the hex list and {1} to {3} the three counters.
			Debug.LogFormat("= new CSavCheck\n{{\nm_TrnCrc = new ulong[]\n{{{0}\n}},\n\nNbTournament = {1},\nNbPlayerBnk = {2},\nFirstYear = {3},\n}};", new object[]
			{
				text,
				this.NbTournament,
				this.NbPlayerBnk,
				this.FirstYear
			});
		}
	}

	internal class BracketNode
	{
		/// <summary>
		/// Created in the constructor with MaxYear2 entries, so its length follows that static
		/// bound.
		/// </summary>
		internal int[] MatchCounts;

		internal byte[] NbSet = new byte[2];

		internal uint Flags;

		internal sbyte NbRound;

		internal byte NbPlayer;

		internal byte NbMatch;

		internal byte NbSubDraw;

		internal byte[] Rounds = new byte[8];

		internal byte NbSubRound;

		internal short Prize;

		internal short Bonus3;

		internal short Points2;

		internal short RankLimit;

		internal short Cut;

		internal short Limit;

		internal short Threshold;

		internal short Offset;

		internal short Bias;

		internal short Weight2;

		internal short Score2;

		internal short Delta;

		public BracketNode()
		{
			this.MatchCounts = new int[TournamentScheduler.MaxYear2];
		}
	}

	internal class TournamentInfo : ListNode
	{
		internal string Name;

		internal string Cup;

		internal string Location;

		internal string CustomCourtBgName;

		internal byte[] DrawSeeds = new byte[2];

		internal short[] Draw = new short[2];

		internal short[] SeedRanks = new short[2];

		internal short[] QualifDraw = new short[2];

		internal sbyte[] NbRound = new sbyte[2];

		/// <summary>
		/// Nine entries; GetFinalPrize reads the last one, Gain[8].
		/// </summary>
		internal int[] Gain = new int[9];

		internal int[] StageGains = new int[8];

		internal string ChairUmpireName;

		internal string LineJudgeChairName;

		internal byte Category;

		internal short Country;

		internal Difficulty2[][] LastSetTieBreak = ArrayUtil.cjx<Difficulty2>(2, 2, true);

		internal short CountryPlayer;

		internal short BestPlayer;

		internal sbyte Week;

		internal char SurfaceCode;

		internal sbyte DavisRound;

		internal sbyte ZonePlayer;

		internal sbyte Tier;

		internal sbyte YearModulo;

		internal int VictoryCup;

		internal int VictoryCupId;

		internal int TopTopRanking;

		internal int Num;

		internal float SurfaceSpeed;

		internal float TopPresence;

		internal float TopTopPresence;

		internal float CourtBgAspectRatio;

		internal short Stadium;

		internal short Ground;

		internal short YearOffset;

		internal string CustomHud;

		internal string Family;

		internal string PrizeDetail;

		internal bool WhiteOutfit;

		internal bool Indoor;

		internal bool[] ByeFlags = new bool[2];

		/// <summary>
		/// Flat list of start/end year pairs consulted by IsActiveYear; null means no range
		/// restriction.
		/// </summary>
		internal short[] YearRanges;

		internal TournamentScheduler.BracketNode[][] DrawSettings = global::ArrayFactory.CreateBgTileGrid(2, 2);

		internal short[][] SetPoints = ArrayUtil.cjx<short>(2, 2, true);

		/// <summary>
		/// Left null by construction, unlike the other arrays of this class.
		/// </summary>
		internal TournamentScheduler.DrawEntry[][] SetScores;

		/// <summary>
		/// Returns a placeholder when Name is null so lists and logs always get text.
		/// </summary>
		public override string ToString()
		{
			return this.Name ?? "--unknown--";
		}

		/// <summary>
		/// Scales the last gain entry by the surface code: '$' and any unlisted code return Gain[8]
		/// unchanged, '£' multiplies by 1.5 and '€' by 1.2, rounding to the nearest int. For
		/// example, Gain[8] = 1000 gives 1000, 1500 or 1200.
		/// </summary>
		internal int GetFinalPrize()
		{
			char c = this.SurfaceCode;
			if (c == '$')
			{
				return this.Gain[8];
			}
			if (c == '£')
			{
				return Mathf.RoundToInt((float)this.Gain[8] * 1.5f);
			}
			if (c != '€')
			{
				return this.Gain[8];
			}
			return Mathf.RoundToInt((float)this.Gain[8] * 1.2f);
		}

		/// <summary>
		/// ZonePlayer -1 takes the category's value; if the result is -2, whether from the
		/// tournament or the category, the zone of the tournament's country is used. For example,
		/// own -1 and category -2 yield Countries[Country].Zone.
		/// </summary>
		internal int GetZone()
		{
			int num = (this.ZonePlayer == -1) ? CGame.WorldTour.Categories[(int)this.Category].ZonePlayer : ((int)this.ZonePlayer);
			if (num == -2)
			{
				num = (int)CGame.WorldTour.Countries[(int)this.Country].Zone;
			}
			return num;
		}

		/// <summary>
		/// -1 means no own value, and the category's BestPlayer is returned instead.
		/// </summary>
		internal int GetBestPlayer()
		{
			if (this.BestPlayer == -1)
			{
				return (int)CGame.WorldTour.Categories[(int)this.Category].BestPlayer;
			}
			return (int)this.BestPlayer;
		}

		/// <summary>
		/// A null Cup falls back to the category's Cup, which may itself be null.
		/// </summary>
		internal string GetCupName()
		{
			return this.Cup ?? CGame.WorldTour.Categories[(int)this.Category].Cup;
		}

		/// <summary>
		/// Resolves in three steps: own Stadium if non-zero, else the category's indoor or outdoor
		/// stadium depending on Indoor, else fallback when that is also 0.
		/// </summary>
		internal int GetStadium(int fallback = 0)
		{
			if (this.Stadium != 0)
			{
				return (int)this.Stadium;
			}
			int num = this.Indoor ? ((int)CGame.WorldTour.Categories[(int)this.Category].StadiumIndoor) : ((int)CGame.WorldTour.Categories[(int)this.Category].Stadium);
			if (num != 0)
			{
				return num;
			}
			return fallback;
		}

		/// <summary>
		/// Applies two filters in turn. YearModulo &gt; 0 keeps only years where (year +
		/// YearOffset) is a multiple of it, and YearModulo &lt; 0 drops those multiples of its
		/// magnitude. For example, modulo 2 with offset 1 keeps 2023 (2024 % 2 == 0), while modulo
		/// -4 with offset 0 drops 2024.
		/// </summary>
		internal bool IsActiveYear(int year)
		{
			if (this.YearModulo != 0)
			{
				if (this.YearModulo > 0)
				{
					if ((year + (int)this.YearOffset) % (int)this.YearModulo != 0)
					{
						return false;
					}
				}
				else if ((year + (int)this.YearOffset) % -(int)this.YearModulo == 0)
				{
					return false;
				}
			}
			// Without ranges, any year that passed the modulo filter is active.
			if (this.YearRanges == null)
			{
				return true;
			}
			int num = this.YearRanges.Length;
			int i = 0;
			// Pairs are scanned in order, and the first pair whose start is at or below year alone
			// decides, by comparing year with that pair's end. With {2010, 2020, 2000, 2005} and
			// year 2003, the first pair is skipped and 2003 <= 2005 returns true. A year below
			// every start is inactive.
			while (i < num)
			{
				if (year >= (int)this.YearRanges[i])
				{
					return year <= (int)this.YearRanges[i + 1];
				}
				i += 2;
			}
			return false;
		}

		/// <summary>
		/// Combines Ground with the resolved stadium; GetStadium(0) yields 0 when neither the
		/// tournament nor its category names one.
		/// </summary>
		internal Court GetCourt()
		{
			return CGame.WorldTour.GetCourtSurface((int)this.Ground, this.GetStadium(0));
		}

		/// <summary>
		/// Publishes this tournament's court background to the "WT_Intern" config section. With a
		/// name, it stores the path under Menu/CustomCourtBackground/ plus the aspect ratio.
		/// Without one, it stores -1.0 under the same CustomCourtBg key, replacing any value left
		/// by an earlier tournament.
		/// </summary>
		internal void ApplyCustomCourtBg()
		{
			if (this.CustomCourtBgName != null)
			{
				ConfigStore.Config.enf("WT_Intern", "CustomCourtBg", "Menu/CustomCourtBackground/" + this.CustomCourtBgName);
				ConfigStore.Config.eni("WT_Intern", "CustomCourtBgAspectRatio", (double)this.CourtBgAspectRatio);
				return;
			}
			ConfigStore.Config.eni("WT_Intern", "CustomCourtBg", -1.0);
		}
	}

	/// <summary>
	/// Category-level defaults that TournamentInfo falls back to when its own ZonePlayer or
	/// BestPlayer is -1, its Cup is null or its Stadium is 0.
	/// </summary>
	internal class CategoryInfo : ListNode
	{
		internal string Type;

		internal string Cup;

		internal CoachCenter Rules;

		internal ushort MinPlayers;

		internal ushort BestPlayer;

		internal TournamentScheduler.CategoryKind LevelInfo;

		internal TournamentScheduler.TypeRankKind TypeRank;

		internal sbyte Group;

		internal sbyte NbSetRound;

		internal sbyte NbSetFinal;

		internal sbyte SetType;

		internal sbyte NbDoubleSet;

		internal sbyte NbDoubleSetFinal;

		internal sbyte NbWildcard;

		internal bool HasDoubles;

		internal bool ForcedRank;

		internal bool PureJunior;

		internal sbyte StressFinal;

		internal sbyte StressDelta;

		/// <summary>
		/// May itself be -2, which TournamentInfo.GetZone then resolves through the tournament's
		/// country.
		/// </summary>
		internal sbyte ZonePlayer;

		internal int TotalPrize;

		internal int TopTopRanking;

		internal float TopPresence;

		internal float TopTopPresence;

		internal float TopBonus;

		internal string CustomHud;

		internal TournamentScheduler.CategoryInfo.QualifEntry[] Qualif = ArrayUtil.cjw<TournamentScheduler.CategoryInfo.QualifEntry>(2, true);

		internal short[] DrawLimits = new short[2];

		internal Difficulty2[][] TieInLastSet = ArrayUtil.cjx<Difficulty2>(2, 2, true);

		internal sbyte[] Taxes = new sbyte[2];

		internal TourLevel Tour;

		internal short Stadium;

		internal short StadiumIndoor;

		internal long[,,] RankHistory = new long[2, 2, 2];

		internal uint Color;

		internal short[][][][] SetRanks = ArrayUtil.cjz<short>(2, 2, 2, 9, true);

		/// <summary>
		/// Returns a placeholder when Type is null.
		/// </summary>
		public override string ToString()
		{
			return this.Type ?? "--unknown--";
		}

		/// <summary>
		/// Two-way choice on Tour: TourLevel.fnj gives MatchFlags.Locked, and every other level
		/// gives MatchFlags.Tired.
		/// </summary>
		internal MatchState.MatchFlags GetSurfaceKind()
		{
			if (this.Tour != TourLevel.fnj)
			{
				return MatchState.MatchFlags.Tired;
			}
			return MatchState.MatchFlags.Locked;
		}

		internal class QualifEntry
		{
			internal short Draw;

			internal sbyte RoundStage;

			internal sbyte NbRound;
		}
	}

	/// <summary>
	/// Set and point totals of a result, with a FileUtil form (Serialize/Load) and a BinaryStream
	/// form (WriteTo/ReadFrom).
	/// </summary>
	internal class DrawEntry
	{
		internal sbyte WinnerSets;

		internal sbyte LoserSets;

		internal short WinnerPoints;

		internal short LoserPoints;

		/// <summary>
		/// Writes winner sets, loser sets, winner points and loser points in that order and returns
		/// 0. Load reads the same sequence, so changing the order on one side alone shifts every
		/// later field in the file.
		/// </summary>
		internal int Serialize(FileUtil file)
		{
			file.ekp(this.WinnerSets);
			file.ekp(this.LoserSets);
			file.ekg(this.WinnerPoints);
			file.ekg(this.LoserPoints);
			return 0;
		}

		/// <summary>
		/// version is accepted for a uniform signature but not consulted; the layout has no version
		/// branches.
		/// </summary>
		internal void Load(FileUtil file, int version)
		{
			this.WinnerSets = file.ejy();
			this.LoserSets = file.ejy();
			this.WinnerPoints = file.ejp();
			this.LoserPoints = file.ejp();
		}

		/// <summary>
		/// A fixed 6, not computed from the fields, so it does not follow changes to what WriteTo
		/// writes.
		/// </summary>
		internal static int GetSize()
		{
			return 6;
		}

		/// <summary>
		/// Same field order as Serialize but through BinaryStream; ReadFrom must stay in step with
		/// it.
		/// </summary>
		internal void WriteTo(BinaryStream stream)
		{
			stream.efy((int)this.WinnerSets, 0, true);
			stream.efy((int)this.LoserSets, 0, true);
			stream.efm((int)this.WinnerPoints, 0, true);
			stream.efm((int)this.LoserPoints, 0, true);
		}

		internal void ReadFrom(BinaryStream stream)
		{
			this.WinnerSets = stream.efw(0, true);
			this.LoserSets = stream.efw(0, true);
			this.WinnerPoints = stream.efk(0, true);
			this.LoserPoints = stream.efk(0, true);
		}

		internal void CopyFrom(TournamentScheduler.DrawEntry other)
		{
			this.WinnerSets = other.WinnerSets;
			this.LoserSets = other.LoserSets;
			this.WinnerPoints = other.WinnerPoints;
			this.LoserPoints = other.LoserPoints;
		}

		/// <summary>
		/// Zeroes all four values through chained assignments.
		/// </summary>
		internal void Clear()
		{
			this.LoserSets = (this.WinnerSets = 0);
			this.LoserPoints = (this.WinnerPoints = 0);
		}
	}

	/// <summary>
	/// One match: two player ids, status flags, the winning side, a set count and a per-set score
	/// table.
	/// </summary>
	internal class Match2
	{
		/// <summary>
		/// Bit values 1, 2 and 4 fit the three low bits that WriteTo packs into its first byte.
		/// </summary>
		[Flags]
		internal enum MatchFlags : byte
		{
			Walkover = 1,
			Retirement = 2,
			Bye = 4
		}

		internal TournamentScheduler.Match2.MatchFlags Flags;

		/// <summary>
		/// Two sides indexed 0 and 1; Fixture addresses them with slot &amp; 1.
		/// </summary>
		internal short[] Player = new short[2];

		internal sbyte Round;

		internal sbyte Winner;

		internal sbyte Sets;

		/// <summary>
		/// WriteTo and ReadFrom index three columns per row, and Clear addresses Score[4][2].
		/// </summary>
		internal sbyte[][] Score = ArrayUtil.cjx<sbyte>(5, 3, true);

		internal bool HasFlag(TournamentScheduler.Match2.MatchFlags flag)
		{
			return ((byte)this.Flags & (byte)flag) != 0;
		}

		internal void Set(TournamentScheduler.Match2.MatchFlags flag)
		{
			this.Flags |= flag;
		}

		internal void ClearFlag(TournamentScheduler.Match2.MatchFlags flag)
		{
			// Masks with the byte complement of the flag so other bits survive; for example, Flags
			// 5 (Walkover | Bye) with Bye cleared becomes 1.
			this.Flags = (TournamentScheduler.Match2.MatchFlags)((byte)this.Flags & (byte)(~(byte)flag));
		}

		/// <summary>
		/// Each bool property in this class maps to one flag bit: true sets it through Set, false
		/// removes it through ClearFlag.
		/// </summary>
		internal bool IsWalkover
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Match2.MatchFlags.Walkover);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Match2.MatchFlags.Walkover);
					return;
				}
				this.ClearFlag(TournamentScheduler.Match2.MatchFlags.Walkover);
			}
		}

		internal bool Retired
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Match2.MatchFlags.Retirement);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Match2.MatchFlags.Retirement);
					return;
				}
				this.ClearFlag(TournamentScheduler.Match2.MatchFlags.Retirement);
			}
		}

		internal bool IsBye
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Match2.MatchFlags.Bye);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Match2.MatchFlags.Bye);
					return;
				}
				this.ClearFlag(TournamentScheduler.Match2.MatchFlags.Bye);
			}
		}

		/// <summary>
		/// Writes flags, both players, Round, Winner, Sets, then every score cell row by row, and
		/// returns 0; Load reads them back in exactly this order.
		/// </summary>
		internal int Serialize(FileUtil file)
		{
			file.eko((byte)this.Flags);
			for (int i = 0; i < this.Player.Length; i++)
			{
				file.ekg(this.Player[i]);
			}
			file.ekp(this.Round);
			file.ekp(this.Winner);
			file.ekp(this.Sets);
			for (int i = 0; i < this.Score.Length; i++)
			{
				for (int j = 0; j < this.Score[i].Length; j++)
				{
					file.ekp((sbyte)this.Score[i][j]);
				}
			}
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			// Restores the whole flags byte, bits outside the three defined flags included.
			this.Flags = (TournamentScheduler.Match2.MatchFlags)file.ejx();
			for (int i = 0; i < this.Player.Length; i++)
			{
				this.Player[i] = file.ejp();
			}
			this.Round = file.ejy();
			this.Winner = file.ejy();
			this.Sets = file.ejy();
			for (int i = 0; i < this.Score.Length; i++)
			{
				for (int j = 0; j < this.Score[i].Length; j++)
				{
					this.Score[i][j] = (sbyte)file.ejy();
				}
			}
		}

		/// <summary>
		/// A fixed 16, independent of setCount and of what WriteTo writes.
		/// </summary>
		internal static int GetSize()
		{
			return 0x10;
		}

		/// <summary>
		/// Writes a compact form: one packed byte, then three score values for each of the first
		/// setCount sets. ReadFrom must be given the same setCount.
		/// </summary>
		internal void WriteTo(BinaryStream stream, int setCount)
		{
			// The match must be decided, with Winner not -1, before it is written.
			CAssert.Check((int)this.Winner != -1, "");
			// Bits 0-2 hold Flags, bits 3-4 Winner and bits 5-7 Sets. For example, Walkover,
			// Winner 1 and Sets 3 give 1 + 8 + 96 = 105.
			int value = ((int)this.Flags & 7) + ((int)this.Winner << 3 & 24) + ((int)this.Sets << 5);
			stream.efu((int)((byte)value), 0, true);
			for (int i = 0; i < setCount; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					stream.efy((int)this.Score[i][j], 0, true);
				}
			}
		}

		/// <summary>
		/// Unpacks the byte written by WriteTo, then reads setCount rows of three score values.
		/// </summary>
		internal void ReadFrom(BinaryStream stream, int setCount)
		{
			sbyte packed = stream.efw(0, true);
			this.Flags = (TournamentScheduler.Match2.MatchFlags)(packed & 7);
			// Shifting left by 3 moves bits 3-4 to the top of a signed byte, and the arithmetic
			// shift right by 6 sign-extends them. For example, 105 gives 72 after the left shift
			// and 1 after the right shift.
			this.Winner = (sbyte)((sbyte)((int)packed << 3) >> 6);
			// The arithmetic shift sign-extends the top three bits, so only Sets values from -4 to
			// 3 read back unchanged; 3 from 105 survives.
			this.Sets = (sbyte)((int)packed >> 5);
			// ArrayUtil.ckf is applied to Score with -1 first; only the first setCount rows are
			// then overwritten from the stream.
			ArrayUtil.ckf<sbyte>(this.Score, -1);
			for (int i = 0; i < setCount; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					this.Score[i][j] = stream.efw(0, true);
				}
			}
		}

		/// <summary>
		/// Player and each Score row go through ArrayUtil.ckn with the other match's arrays; this
		/// instance keeps its own array objects.
		/// </summary>
		internal void CopyFrom(TournamentScheduler.Match2 other)
		{
			this.Flags = other.Flags;
			ArrayUtil.ckn<short>(this.Player, other.Player, 0);
			this.Round = other.Round;
			this.Winner = other.Winner;
			this.Sets = other.Sets;
			for (int i = 0; i < this.Score.Length; i++)
			{
				ArrayUtil.ckn<sbyte>(this.Score[i], other.Score[i], 0);
			}
		}

		/// <summary>
		/// Marks the match as empty: Player goes through ArrayUtil.ckb with -1, flags are zeroed,
		/// and Winner and Sets become -1. Round is not touched, and Score[4][2] is the only score
		/// cell set here.
		/// </summary>
		internal void Clear()
		{
			ArrayUtil.ckb<short>(this.Player, -1, -1);
			this.Flags = (TournamentScheduler.Match2.MatchFlags)0;
			this.Winner = -1;
			this.Sets = -1;
			this.Score[4][2] = -1;
		}
	}

	/// <summary>
	/// Draw state of one tournament: up to 130 matches, per-slot partners, seeds and ranks,
	/// per-court ground and stadium, progress counters and status flags.
	/// </summary>
	internal class Fixture
	{
		[Flags]
		internal enum BankFlags : byte
		{
			Qualified = 1,
			SeededFlag = 2
		}

		/// <summary>
		/// Draw slots map onto matches two per match: slot n lives in Match[n &gt;&gt; 1].Player[n
		/// &amp; 1].
		/// </summary>
		internal TournamentScheduler.Match2[] Match = global::ArrayFactory.CreateBkTileArray(130);

		internal sbyte Stage;

		internal sbyte NbRound;

		internal sbyte Round;

		internal sbyte Phase;

		internal sbyte SeedIndex;

		internal short NbMatch;

		internal short BnkNum;

		internal short Points3;

		internal short Draw;

		internal short[] Rounds = new short[8];

		/// <summary>
		/// Indexed by draw slot, parallel to the player slots; FindPartner returns the entry at the
		/// slot where a player is found.
		/// </summary>
		internal short[] Partner = new short[128];

		/// <summary>
		/// 64 entries each, addressed by GetCourt(index).
		/// </summary>
		internal short[] Ground = new short[64];

		internal short[] Stadium = new short[64];

		internal sbyte[] Seed = new sbyte[128];

		internal short[][] Rank = ArrayUtil.cjx<short>(128, 2, true);

		internal TournamentScheduler.DrawEntry[] SetScores;

		internal sbyte Year;

		internal TournamentScheduler.Fixture.BankFlags Flags;

		internal bool HasFlag(TournamentScheduler.Fixture.BankFlags flag)
		{
			return (this.Flags & flag) != 0;
		}

		internal void Set(TournamentScheduler.Fixture.BankFlags flag)
		{
			this.Flags |= flag;
		}

		internal void ClearFlag(TournamentScheduler.Fixture.BankFlags flag)
		{
			this.Flags = (TournamentScheduler.Fixture.BankFlags)((byte)this.Flags & (byte)(~(byte)flag));
		}

		internal bool Qualif
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Fixture.BankFlags.Qualified);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Fixture.BankFlags.Qualified);
					return;
				}
				this.ClearFlag(TournamentScheduler.Fixture.BankFlags.Qualified);
			}
		}

		/// <summary>
		/// Exposes the SeededFlag bit as 0 or 1; the setter treats any non-zero value as set.
		/// </summary>
		internal int Seeded
		{
			get
			{
				if (!this.HasFlag(TournamentScheduler.Fixture.BankFlags.SeededFlag))
				{
					return 0;
				}
				return 1;
			}
			set
			{
				if (value != 0)
				{
					this.Set(TournamentScheduler.Fixture.BankFlags.SeededFlag);
					return;
				}
				this.ClearFlag(TournamentScheduler.Fixture.BankFlags.SeededFlag);
			}
		}

		/// <summary>
		/// Writes matches first, then Rounds, Partner, Ground, Seed, the counters, Rank, Year,
		/// Flags, Stadium and a second copy of Ground. This is the same sequence Load uses, with
		/// later items readable only by newer versions.
		/// </summary>
		internal int Serialize(FileUtil file)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Serialize(file);
			}
			for (int i = 0; i < this.Rounds.Length; i++)
			{
				file.ekg(this.Rounds[i]);
			}
			for (int i = 0; i < this.Partner.Length; i++)
			{
				file.ekg(this.Partner[i]);
			}
			for (int i = 0; i < this.Ground.Length; i++)
			{
				file.ekg(this.Ground[i]);
			}
			for (int i = 0; i < this.Seed.Length; i++)
			{
				file.ekp((sbyte)this.Seed[i]);
			}
			file.ekp(this.Stage);
			file.ekp(this.NbRound);
			file.ekp(this.Round);
			file.ekp(this.Phase);
			file.ekp(this.SeedIndex);
			file.ekg(this.NbMatch);
			file.ekg(this.BnkNum);
			file.ekg(this.Points3);
			file.ekg(this.Draw);
			for (int i = 0; i < this.Rank.Length; i++)
			{
				for (int j = 0; j < this.Rank[i].Length; j++)
				{
					file.ekg(this.Rank[i][j]);
				}
			}
			file.ekp(this.Year);
			file.eko((byte)this.Flags);
			for (int i = 0; i < this.Stadium.Length; i++)
			{
				file.ekg(this.Stadium[i]);
			}
			// Ground is written twice. Load reads this second copy only for version 3 or later,
			// and since it follows the first, it is the value Ground keeps for those files.
			for (int i = 0; i < this.Ground.Length; i++)
			{
				file.ekg(this.Ground[i]);
			}
			// The returned 3 equals the highest version that Load branches on.
			return 3;
		}

		internal void Load(FileUtil file, int version)
		{
			// The same version is forwarded to each Match2.Load, which ignores it.
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Load(file, version);
			}
			for (int i = 0; i < this.Rounds.Length; i++)
			{
				this.Rounds[i] = file.ejp();
			}
			for (int i = 0; i < this.Partner.Length; i++)
			{
				this.Partner[i] = file.ejp();
			}
			for (int i = 0; i < this.Ground.Length; i++)
			{
				this.Ground[i] = file.ejp();
			}
			for (int i = 0; i < this.Seed.Length; i++)
			{
				this.Seed[i] = file.ejy();
			}
			this.Stage = file.ejy();
			this.NbRound = file.ejy();
			this.Round = file.ejy();
			this.Phase = file.ejy();
			this.SeedIndex = file.ejy();
			this.NbMatch = file.ejp();
			this.BnkNum = file.ejp();
			this.Points3 = file.ejp();
			this.Draw = file.ejp();
			for (int i = 0; i < this.Rank.Length; i++)
			{
				for (int j = 0; j < this.Rank[i].Length; j++)
				{
					this.Rank[i][j] = file.ejp();
				}
			}
			// Version 0 data ends after Rank. Year and Flags need version 1, Stadium version 2,
			// and the second Ground copy version 3; missing fields keep their current values.
			if (version >= 1)
			{
				this.Year = file.ejy();
				this.Flags = (TournamentScheduler.Fixture.BankFlags)file.ejx();
				if (version >= 2)
				{
					for (int i = 0; i < this.Stadium.Length; i++)
					{
						this.Stadium[i] = file.ejp();
					}
					if (version >= 3)
					{
						for (int i = 0; i < this.Ground.Length; i++)
						{
							this.Ground[i] = file.ejp();
						}
					}
				}
			}
		}

		/// <summary>
		/// Slot n goes to match n &gt;&gt; 1, side n &amp; 1; for example, slot 5 lands in
		/// Match[2].Player[1].
		/// </summary>
		internal void SetPlayer(int slot, int player)
		{
			this.Match[slot >> 1].Player[slot & 1] = (short)player;
		}

		internal int GetPlayer(int slot)
		{
			return (int)this.Match[slot >> 1].Player[slot & 1];
		}

		/// <summary>
		/// Scans only the first Rounds[1] * 2 slots; with Rounds[1] = 16 that is slots 0-31, or
		/// matches 0-15. Returns the Partner entry of the first slot holding player, or -1 if none
		/// does.
		/// </summary>
		internal int FindPartner(int player)
		{
			for (int i = 0; i < (int)(this.Rounds[1] * 2); i++)
			{
				if ((int)this.Match[i >> 1].Player[i & 1] == player)
				{
					return (int)this.Partner[i];
				}
			}
			return -1;
		}

		/// <summary>
		/// Looks up the tournament by BnkNum and then its category. BnkNum must be a valid
		/// tournament index, which it is not right after Reset sets it to -1.
		/// </summary>
		internal TournamentScheduler.CategoryInfo GetTypeInfo()
		{
			return CGame.WorldTour.Categories[(int)CGame.WorldTour.Tournaments[(int)this.BnkNum].Category];
		}

		/// <summary>
		/// Sets BnkNum and SeedIndex to -1, clears every match, and passes Seed to ArrayUtil.ckb
		/// with -1. Counters, partners, ranks and flags are left as they are.
		/// </summary>
		internal void Reset()
		{
			this.BnkNum = -1;
			this.SeedIndex = -1;
			int num = this.Match.Length;
			for (int i = 0; i < num; i++)
			{
				this.Match[i].Clear();
			}
			ArrayUtil.ckb<sbyte>(this.Seed, -1, -1);
		}

		/// <summary>
		/// Combines the ground and stadium stored for court index; both arrays hold 64 entries.
		/// </summary>
		internal Court GetCourt(int index)
		{
			return CGame.WorldTour.GetCourtSurface((int)this.Ground[index], (int)this.Stadium[index]);
		}
	}

	/// <summary>
	/// Standing snapshot; Serialize and Load handle its six fields in declaration order.
	/// </summary>
	internal class RankEntry
	{
		internal byte Group3;

		internal short Pos;

		internal short Delta;

		internal short Order;

		internal ushort TotalPoint;

		internal ushort TotalBonus;

		internal int Serialize(FileUtil file)
		{
			file.eko(this.Group3);
			file.ekg(this.Pos);
			file.ekg(this.Delta);
			file.ekg(this.Order);
			file.ekh(this.TotalPoint);
			file.ekh(this.TotalBonus);
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Group3 = file.ejx();
			this.Pos = file.ejp();
			this.Delta = file.ejp();
			this.Order = file.ejp();
			this.TotalPoint = file.ejq();
			this.TotalBonus = file.ejq();
		}
	}

	/// <summary>
	/// Ten slots of winner, loser and status byte, plus a gain total.
	/// </summary>
	internal class CompetRound
	{
		internal int Gain;

		internal short[] Winners = new short[10];

		internal short[] Losers = new short[10];

		internal byte[] StatFlags = new byte[10];

		/// <summary>
		/// Zeroes Gain and passes each of the three arrays to ArrayUtil.ckh.
		/// </summary>
		internal void Reset()
		{
			this.Gain = 0;
			ArrayUtil.ckh<short>(this.Winners);
			ArrayUtil.ckh<short>(this.Losers);
			ArrayUtil.ckh<byte>(this.StatFlags);
		}

		internal int Serialize(FileUtil file)
		{
			file.eki(this.Gain);
			// Entries are interleaved per index (winner, loser, flags) rather than written array
			// by array, and Load keeps the same interleaving.
			for (int i = 0; i < 10; i++)
			{
				file.ekg(this.Winners[i]);
				file.ekg(this.Losers[i]);
				file.eko(this.StatFlags[i]);
			}
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Gain = file.ejr();
			for (int i = 0; i < 10; i++)
			{
				this.Winners[i] = file.ejp();
				this.Losers[i] = file.ejp();
				this.StatFlags[i] = file.ejx();
			}
		}
	}

	/// <summary>
	/// Per-player competition data: round reached, seed, reputation, a 2x2 grid of rank, stats and
	/// stage entries, and status flags.
	/// </summary>
	internal class Competition
	{
		/// <summary>
		/// One bit per flag, so all eight values fit the single byte that Serialize writes.
		/// </summary>
		[Flags]
		internal enum CompetitionFlag : byte
		{
			Active = 1,
			Injured = 2,
			Retired2 = 4,
			Suspended = 8,
			Doubles = 16,
			Junior2 = 32,
			Veteran = 64,
			Locked2 = 128
		}

		internal TournamentScheduler.Competition.CompetitionFlag Flags;

		internal sbyte StartRound;

		internal sbyte LostRound;

		internal sbyte Seed;

		internal float Reputation;

		internal TournamentScheduler.RankEntry[][] Rank = global::ArrayFactory.CreateBmTileGrid(2, 2);

		internal TournamentScheduler.CompetRound[][] Stats = global::ArrayFactory.CreateBnTileGrid(2, 2);

		internal sbyte[][] Stages = ArrayUtil.cjx<sbyte>(2, 2, true);

		internal short BestRank;

		internal byte Age;

		internal sbyte Category2;

		internal bool HasFlag(TournamentScheduler.Competition.CompetitionFlag flag)
		{
			return (this.Flags & flag) != 0;
		}

		internal void Set(TournamentScheduler.Competition.CompetitionFlag flag)
		{
			this.Flags |= flag;
		}

		internal void ClearFlag(TournamentScheduler.Competition.CompetitionFlag flag)
		{
			this.Flags = (TournamentScheduler.Competition.CompetitionFlag)((byte)this.Flags & (byte)(~(byte)flag));
		}

		internal bool IsActive
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Active);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Active);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Active);
			}
		}

		/// <summary>
		/// Reads and writes the Injured bit (value 2), not a separate wildcard bit.
		/// </summary>
		internal bool Wildcard
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Injured);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Injured);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Injured);
			}
		}

		internal bool IsRetired
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Retired2);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Retired2);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Retired2);
			}
		}

		internal bool IsSuspended
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Suspended);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Suspended);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Suspended);
			}
		}

		internal bool IsDoubles
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Doubles);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Doubles);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Doubles);
			}
		}

		internal bool IsJunior
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Junior2);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Junior2);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Junior2);
			}
		}

		internal bool IsVeteran
		{
			get
			{
				return this.HasFlag(TournamentScheduler.Competition.CompetitionFlag.Veteran);
			}
			set
			{
				if (value)
				{
					this.Set(TournamentScheduler.Competition.CompetitionFlag.Veteran);
					return;
				}
				this.ClearFlag(TournamentScheduler.Competition.CompetitionFlag.Veteran);
			}
		}

		/// <summary>
		/// Writes the three round/seed bytes, then for each [i][j] cell its RankEntry, its
		/// CompetRound and its stage byte, then reputation, best rank, age, Category2 and finally
		/// Flags. Returns 1.
		/// </summary>
		internal int Serialize(FileUtil file)
		{
			file.ekp(this.StartRound);
			file.ekp(this.LostRound);
			file.ekp(this.Seed);
			// Fixed 2x2 bounds here while Load uses the array lengths; the two agree only while
			// the grids stay 2x2.
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					this.Rank[i][j].Serialize(file);
					this.Stats[i][j].Serialize(file);
					file.ekp(this.Stages[i][j]);
				}
			}
			file.ekf(this.Reputation);
			file.ekg(this.BestRank);
			file.eko(this.Age);
			file.ekp(this.Category2);
			file.eko((byte)this.Flags);
			return 1;
		}

		internal void Load(FileUtil file, int version)
		{
			this.StartRound = file.ejy();
			this.LostRound = file.ejy();
			this.Seed = file.ejy();
			for (int i = 0; i < this.Rank.Length; i++)
			{
				for (int j = 0; j < this.Rank[i].Length; j++)
				{
					this.Rank[i][j].Load(file, version);
					this.Stats[i][j].Load(file, version);
					this.Stages[i][j] = file.ejy();
				}
			}
			this.Reputation = file.ejo();
			this.BestRank = file.ejp();
			this.Age = file.ejx();
			this.Category2 = file.ejy();
			// Data older than version 1 has no flags byte, and Flags then keeps the value it
			// already had.
			if (version >= 1)
			{
				this.Flags = (TournamentScheduler.Competition.CompetitionFlag)file.ejx();
			}
		}
	}

	/// <summary>
	/// Knockout bracket state: 128 matches, round sizes, byes, 128 team entries, points, and a
	/// per-level match tree with index tables.
	/// </summary>
	internal class Bracket2
	{
		/// <summary>
		/// Stored as a signed byte, with -1 for a result not yet known.
		/// </summary>
		internal enum BracketState : sbyte
		{
			Unknown = -1,
			Lost,
			Won
		}

		internal TournamentScheduler.Match2[] Match = global::ArrayFactory.CreateBkTileArray(128);

		internal short[] Rounds = new short[8];

		internal short[] Byes = new short[7];

		internal int Round;

		internal int NbRound;

		internal int Phase;

		internal TournamentScheduler.Bracket2.BracketState[] Outcomes = new TournamentScheduler.Bracket2.BracketState[2];

		internal TournamentScheduler.Bracket2.TeamEntry[] Team = global::ArrayFactory.CreateBpBlockItemArray(128);

		internal short[][] Points4 = ArrayUtil.cjx<short>(2, 128, true);

		internal TournamentScheduler.Match2[][] MatchTree;

		internal short[][] Indexes;

		/// <summary>
		/// MatchTree and Indexes depend on MaxYear2, so they are built here as MaxYear2 - 1 rows of
		/// 128 entries.
		/// </summary>
		public Bracket2()
		{
			this.MatchTree = global::ArrayFactory.CreateBkTileGrid(TournamentScheduler.MaxYear2 - 1, 128);
			this.Indexes = ArrayUtil.cjx<short>(TournamentScheduler.MaxYear2 - 1, 128, true);
		}

		/// <summary>
		/// Writes matches, Rounds, Byes, teams, the three counters, Outcomes, Points4, MatchTree
		/// and Indexes in that order. Returns 1, and Load mirrors the order.
		/// </summary>
		internal int Serialize(FileUtil file)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Serialize(file);
			}
			for (int i = 0; i < this.Rounds.Length; i++)
			{
				file.ekg(this.Rounds[i]);
			}
			for (int i = 0; i < this.Byes.Length; i++)
			{
				file.ekg(this.Byes[i]);
			}
			for (int i = 0; i < this.Team.Length; i++)
			{
				this.Team[i].Serialize(file);
			}
			file.eki(this.Round);
			file.eki(this.NbRound);
			file.eki(this.Phase);
			for (int i = 0; i < this.Outcomes.Length; i++)
			{
				file.ekp((sbyte)this.Outcomes[i]);
			}
			for (int i = 0; i < this.Points4.Length; i++)
			{
				for (int j = 0; j < this.Points4[i].Length; j++)
				{
					file.ekg(this.Points4[i][j]);
				}
			}
			for (int i = 0; i < this.MatchTree.Length; i++)
			{
				for (int j = 0; j < this.MatchTree[i].Length; j++)
				{
					this.MatchTree[i][j].Serialize(file);
				}
			}
			for (int i = 0; i < this.Indexes.Length; i++)
			{
				for (int j = 0; j < this.Indexes[i].Length; j++)
				{
					file.ekg(this.Indexes[i][j]);
				}
			}
			return 1;
		}

		/// <summary>
		/// Has no version branches of its own; version reaches TeamEntry.Load, where it decides
		/// whether Stadium is read.
		/// </summary>
		internal void Load(FileUtil file, int version)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Load(file, version);
			}
			for (int i = 0; i < this.Rounds.Length; i++)
			{
				this.Rounds[i] = file.ejp();
			}
			for (int i = 0; i < this.Byes.Length; i++)
			{
				this.Byes[i] = file.ejp();
			}
			for (int i = 0; i < this.Team.Length; i++)
			{
				this.Team[i].Load(file, version);
			}
			this.Round = file.ejr();
			this.NbRound = file.ejr();
			this.Phase = file.ejr();
			for (int i = 0; i < this.Outcomes.Length; i++)
			{
				this.Outcomes[i] = (TournamentScheduler.Bracket2.BracketState)file.ejy();
			}
			for (int i = 0; i < this.Points4.Length; i++)
			{
				for (int j = 0; j < this.Points4[i].Length; j++)
				{
					this.Points4[i][j] = file.ejp();
				}
			}
			for (int i = 0; i < this.MatchTree.Length; i++)
			{
				for (int j = 0; j < this.MatchTree[i].Length; j++)
				{
					this.MatchTree[i][j].Load(file, version);
				}
			}
			for (int i = 0; i < this.Indexes.Length; i++)
			{
				for (int j = 0; j < this.Indexes[i].Length; j++)
				{
					this.Indexes[i][j] = file.ejp();
				}
			}
		}

		/// <summary>
		/// One team: up to four players, its country, home ground and stadium, and seeding.
		/// </summary>
		internal class TeamEntry
		{
			internal short Country;

			internal short Ground;

			internal short Stadium;

			internal sbyte Seed;

			internal bool IsSeeded;

			internal short[] Player = new short[4];

			internal int Serialize(FileUtil file)
			{
				for (int i = 0; i < this.Player.Length; i++)
				{
					file.ekg(this.Player[i]);
				}
				file.ekg(this.Country);
				file.ekg(this.Ground);
				file.ekp(this.Seed);
				file.ekk(this.IsSeeded);
				// Stadium comes last, matching Load, which reads it only for version 1 or later.
				file.ekg(this.Stadium);
				return 1;
			}

			internal void Load(FileUtil file, int version)
			{
				for (int i = 0; i < this.Player.Length; i++)
				{
					this.Player[i] = file.ejp();
				}
				this.Country = file.ejp();
				this.Ground = file.ejp();
				this.Seed = file.ejy();
				this.IsSeeded = file.ejt();
				if (version >= 1)
				{
					this.Stadium = file.ejp();
				}
			}

			/// <summary>
			/// Resets Country and Seed to -1 and passes Player to ArrayUtil.ckb with -1; Ground,
			/// Stadium and IsSeeded are left unchanged.
			/// </summary>
			internal void Reset()
			{
				this.Country = -1;
				this.Seed = -1;
				ArrayUtil.ckb<short>(this.Player, -1, -1);
			}
		}
	}

	internal class PlayerRecord
	{
		internal byte Win;

		internal byte Loss;

		internal sbyte Streak;

		/// <summary>
		/// Zeroes wins, losses and the streak.
		/// </summary>
		internal void Reset()
		{
			this.Loss = (this.Win = 0);
			this.Streak = 0;
		}
	}

	/// <summary>
	/// A two-player standing entry; Serialize and Load handle its seven fields in declaration
	/// order.
	/// </summary>
	internal class Pairing
	{
		internal sbyte Group4;

		internal short FirstPlayer;

		internal short SecondPlayer;

		internal short Pos;

		internal short Delta;

		internal ushort TotalPoint;

		internal ushort TotalBonus;

		internal int Serialize(FileUtil file)
		{
			file.ekp(this.Group4);
			file.ekg(this.FirstPlayer);
			file.ekg(this.SecondPlayer);
			file.ekg(this.Pos);
			file.ekg(this.Delta);
			file.ekh(this.TotalPoint);
			file.ekh(this.TotalBonus);
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Group4 = file.ejy();
			this.FirstPlayer = file.ejp();
			this.SecondPlayer = file.ejp();
			this.Pos = file.ejp();
			this.Delta = file.ejp();
			this.TotalPoint = file.ejq();
			this.TotalBonus = file.ejq();
		}

		/// <summary>
		/// Clears only the two player ids to -1; group, position and totals are kept.
		/// </summary>
		internal void Reset()
		{
			this.SecondPlayer = (this.FirstPlayer = -1);
		}

		internal void CopyFrom(TournamentScheduler.Pairing other)
		{
			this.Group4 = other.Group4;
			this.FirstPlayer = other.FirstPlayer;
			this.SecondPlayer = other.SecondPlayer;
			this.Pos = other.Pos;
			this.Delta = other.Delta;
			this.TotalPoint = other.TotalPoint;
			this.TotalBonus = other.TotalBonus;
		}
	}

	internal class MatchRules
	{
		internal int Count;

		internal int TrnNum;

		internal int RoundIndex;

		internal bool HumanPlayed;

		internal bool IsFinal;

		internal int Serialize(FileUtil file)
		{
			file.eki(this.Count);
			file.eki(this.TrnNum);
			file.eki(this.RoundIndex);
			file.ekk(this.HumanPlayed);
			file.ekk(this.IsFinal);
			return 1;
		}

		/// <summary>
		/// IsFinal is read only for version 1 or later and is reset to false for older data, so no
		/// value carries over.
		/// </summary>
		internal void Load(FileUtil file, int version)
		{
			this.Count = file.ejr();
			this.TrnNum = file.ejr();
			this.RoundIndex = file.ejr();
			this.HumanPlayed = file.ejt();
			if (version >= 1)
			{
				this.IsFinal = file.ejt();
				return;
			}
			this.IsFinal = false;
		}
	}

	/// <summary>
	/// Calendar position and weather-like counters of the running season, persisted field by field
	/// in declaration order.
	/// </summary>
	internal class Calendar2
	{
		internal int Week;

		internal int DayOfWeek;

		internal int StartOffset;

		internal int StartYear;

		internal int Difficulty;

		internal int Temperature;

		internal int Humidity;

		internal int Wind;

		internal int Pressure;

		internal bool IsLeap;

		internal bool IsHoliday;

		internal uint RandomSeed;

		internal ushort ShownWeek;

		internal ushort ShownYear;

		internal byte Phase;

		internal int Serialize(FileUtil file)
		{
			file.eki(this.Week);
			file.eki(this.DayOfWeek);
			file.eki(this.StartOffset);
			file.eki(this.StartYear);
			file.eki(this.Difficulty);
			file.eki(this.Temperature);
			file.eki(this.Humidity);
			file.eki(this.Wind);
			file.eki(this.Pressure);
			file.ekk(this.IsLeap);
			file.ekk(this.IsHoliday);
			file.ekj(this.RandomSeed);
			file.ekh(this.ShownWeek);
			file.ekh(this.ShownYear);
			file.eko(this.Phase);
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Week = file.ejr();
			this.DayOfWeek = file.ejr();
			this.StartOffset = file.ejr();
			this.StartYear = file.ejr();
			this.Difficulty = file.ejr();
			this.Temperature = file.ejr();
			this.Humidity = file.ejr();
			this.Wind = file.ejr();
			this.Pressure = file.ejr();
			this.IsLeap = file.ejt();
			this.IsHoliday = file.ejt();
			this.RandomSeed = file.ejs();
			this.ShownWeek = file.ejq();
			this.ShownYear = file.ejq();
			this.Phase = file.ejx();
		}

		/// <summary>
		/// Adds StartOffset to StartYear and adds one more when Week is 52 or later, unless
		/// StartOffset has reached MaxYear2 - 1. For example, StartYear 2000, StartOffset 3 and
		/// Week 52 give 2004 while 3 &lt; MaxYear2 - 1.
		/// </summary>
		internal int GetYear()
		{
			int num = this.StartOffset + this.StartYear;
			if (this.Week >= 52 && this.StartOffset < TournamentScheduler.MaxYear2 - 1)
			{
				num++;
			}
			return num;
		}

		/// <summary>
		/// Shows week 52 instead of 0 once StartOffset is non-zero; otherwise it shows Week. For
		/// example, Week 0 with StartOffset 2 shows 52.
		/// </summary>
		internal void ResetShownWeek()
		{
			this.ShownWeek = (ushort)((this.Week != 0 || this.StartOffset == 0) ? this.Week : 52);
		}
	}

	/// <summary>
	/// Active game mode selection; Serialize and Load handle Mode, Compet, Index and IsLocked in
	/// that order.
	/// </summary>
	internal class CurrentMode
	{
		internal ModeKind Mode;

		internal int Compet;

		internal int Index;

		internal bool IsLocked;

		internal void CopyFrom(TournamentScheduler.CurrentMode other)
		{
			this.Mode = other.Mode;
			this.Compet = other.Compet;
			this.Index = other.Index;
			this.IsLocked = other.IsLocked;
		}

		internal void Serialize(FileUtil file)
		{
			file.eki((int)this.Mode);
			file.eki(this.Compet);
			file.eki(this.Index);
			file.ekk(this.IsLocked);
		}

		/// <summary>
		/// Takes no version and reads all four fields unconditionally, so its layout must match
		/// Serialize exactly.
		/// </summary>
		internal void Load(FileUtil file)
		{
			this.Mode = (ModeKind)file.ejr();
			this.Compet = file.ejr();
			this.Index = file.ejr();
			this.IsLocked = file.ejt();
		}
	}
}
