/*
 * Declares the nested record types and enums of TournamentScheduler, plus a standalone Sign2
 * value. NameTable, BoardDisplay, RankingEntry and BankSnapshot each write their fields to a
 * FileUtil in a fixed order and read them back in that same order, so the two methods of a type
 * must always change together. NameTable's Save and Load branch on a format version, and
 * BankSnapshot drives RankingEntry's save and load over every cell of its Groups arrays.
 * AnimationSelector picks a table entry from a position, either by uniform index or by cumulative
 * weights. MatchStats exports counters as ratio strings to ConfigStore, ClockSlot snapshots and
 * restores a CPlayerBnk, and Sign2 applies a stored sign to numbers through overloaded operators.
 */
using System.Linq;
using System;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Descriptor whose Save and Load are version-aware; the number Save returns comes from
	/// GetVersion, not from its version argument.
	/// </summary>
	internal class NameTable
	{
		internal	string			Label;
		internal	bool			Qualif;
		internal	bool			Wta;
		internal	sbyte			Round;
		internal	sbyte			Tier;
		internal	sbyte			Week;
		internal	sbyte			Day;
		internal	sbyte			Sets;
		internal	short			TrnBnkNum;
		internal	string			Name;
		internal	short			Level24;
		internal	short			Seeds;
		internal	short			Entries;
		internal	short			Wildcards;
		internal	short			Qualifiers;
		internal	short			LastYear;
		internal	short			Duration;
		internal	string			Category3;
		internal	string			Subcategory;
		internal	short			MaxPlayer;
		internal	short			YearSpan;
		internal	short			FirstYear;
		internal	short			MaxYear;
		internal	short			Revision;
		internal	DateTime		Time;
		internal	TournamentScheduler.GameMode2		GameMode;
		internal	uint				Flags;
		internal	uint				SecondFlags;
		internal	TournamentScheduler.CurrentMode		Service	= new TournamentScheduler.CurrentMode();

		/// <summary>
		/// Only the four strings, Entries, TrnBnkNum, Tier and Round are reset; flags, years, Time,
		/// GameMode and Service keep whatever they held before.
		/// </summary>
		internal void Reset()
		{
			Label = Name = Category3 = Subcategory = string.Empty;
			Entries = 0;
			TrnBnkNum = -1;
			Tier = 0;
			Round = -1;
		}

		/// <summary>
		/// Current format number; Save writes YearSpan from 1 up and Revision from 2 up, and Load
		/// recomputes YearSpan below 3.
		/// </summary>
		internal int GetVersion()
		{
			return 3;
		}

		/// <summary>
		/// A negative version selects the current format, 3. Everything up to SecondFlags is
		/// written for every version, and only the trailing fields depend on it. The return value
		/// is always GetVersion(), so Save(file, 0) writes the version-0 layout yet returns 3.
		/// </summary>
		internal int Save(FileUtil file, int version)
		{
			if(version < 0)
			{
				version = this.GetVersion();
			}

			file.ekr(this.Label);
			file.ekr(this.Name);
			file.ekr(this.Category3);
			file.ekr(this.Subcategory);
			file.ekk(this.Qualif);
			file.ekk(this.Wta);
			file.ekp(this.Round);
			file.ekp(this.Tier);
			file.ekp(this.Week);
			file.ekp(this.Day);
			file.ekp(this.Sets);
			file.ekg(this.TrnBnkNum);
			file.ekg(this.Level24);
			file.ekg(this.Seeds);
			file.ekg(this.Entries);
			file.ekg(this.Wildcards);
			file.ekg(this.Qualifiers);
			file.ekg(this.LastYear);
			file.ekg(this.Duration);
			file.ekg(this.MaxPlayer);
			file.ekg(this.FirstYear);
			file.ekg(this.MaxYear);
			// Time is stored as its raw tick count and rebuilt from ticks in Load.
			file.ekl(this.Time.Ticks);
			// Service writes its own block between Time and GameMode, so its Serialize and Load
			// must consume the same amount of data, or every field after it is misread.
			this.Service.Serialize(file);
			file.ekp((sbyte)this.GameMode);
			file.ekj(this.Flags);
			file.ekj(this.SecondFlags);
			// Nested check: version 1 adds YearSpan only, while version 2 and above add YearSpan
			// and then Revision.
			if(version >= 1)
			{
				file.ekg(this.YearSpan);
				if(version >= 2)
				{
					file.ekg(this.Revision);
				}
			}

			return this.GetVersion();
		}

		/// <summary>
		/// Reads in exactly the order Save writes. Inserting, dropping or reordering a field here
		/// without the same change in Save shifts every later value.
		/// </summary>
		internal void Load(FileUtil file, int version)
		{
			this.Label = file.ejz();
			this.Name = file.ejz();
			this.Category3 = file.ejz();
			this.Subcategory = file.ejz();
			this.Qualif = file.ejt();
			this.Wta = file.ejt();
			this.Round = file.ejy();
			this.Tier = file.ejy();
			this.Week = file.ejy();
			this.Day = file.ejy();
			this.Sets = file.ejy();
			this.TrnBnkNum = file.ejp();
			this.Level24 = file.ejp();
			this.Seeds = file.ejp();
			this.Entries = file.ejp();
			this.Wildcards = file.ejp();
			this.Qualifiers = file.ejp();
			this.LastYear = file.ejp();
			this.Duration = file.ejp();
			this.MaxPlayer = file.ejp();
			this.FirstYear = file.ejp();
			this.MaxYear = file.ejp();
			// If the read fails, or the tick count is outside the range DateTime accepts, the
			// exception is swallowed and Time falls back to tick 0, so the later reads still run.
			try
			{
				this.Time = new DateTime(file.eju());
			}
			catch
			{
				this.Time = new DateTime(0L);
			}
			this.Service.Load(file);
			this.GameMode = (TournamentScheduler.GameMode2)file.ejy();
			this.Flags = file.ejs();
			this.SecondFlags = file.ejs();
			// For version 0, neither YearSpan nor Revision is read, and Revision keeps its value
			// from before Load. For version 1, Revision is set rather than read.
			if(version >= 1)
			{
				this.YearSpan = file.ejp();
				if(version >= 2)
				{
					this.Revision = file.ejp();
				}
				else
				{
					this.Revision = 1;	//これは強制にセットする
				}
			}
			// Every format below 3 recomputes YearSpan, overwriting even the value that versions 1
			// and 2 just read. For example, LastYear 30 and FirstYear 25 give YearSpan 5.
			if(version < 3)
			{
				this.YearSpan = (short)(this.LastYear - this.FirstYear);
			}

		}
	}

	/// <summary>
	/// Holds 42 Skill and 42 SkillGain values per record. Save and Load interleave them per index,
	/// so Skill[0], SkillGain[0], Skill[1] and so on.
	/// </summary>
	internal class BoardDisplay
	{
		internal	short				Index;
		internal	short				TourNum;
		internal	float[]				Skill	= new float[42];
		internal	float[]				SkillGain	= new float[42];
		internal	float				Scale;
		internal	float				Bias;
		/// <summary>
		/// Always returns 0. The format carries no version, and Load ignores its version argument.
		/// </summary>
		internal int Save(FileUtil file)
		{
			file.ekg(this.Index);
			file.ekg(this.TourNum);
			for(int i = 0; i < 42; i++)
			{
				file.ekf(this.Skill[i]);
				file.ekf(this.SkillGain[i]);
			}
			file.ekf(this.Scale);
			file.ekf(this.Bias);
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Index = file.ejp();
			this.TourNum = file.ejp();
			for(int i = 0; i < 42; i++)
			{
				this.Skill[i] = file.ejo();
				this.SkillGain[i] = file.ejo();
			}
			this.Scale = file.ejo();
			this.Bias = file.ejo();
		}

		/// <summary>
		/// Clears only Index and TourNum; the two arrays, Scale and Bias keep their values.
		/// </summary>
		internal void Reset()
		{
			this.Index = 0;
			this.TourNum = -1;
		}
	}

	/// <summary>
	/// Fixed-size record of three shorts and one sbyte. Load ignores the version it is passed.
	/// </summary>
	internal class RankingEntry
	{
		internal short Pos;
		internal short Points;
		internal short Rating;
		internal sbyte Seed4;
		internal int Save(FileUtil file)
		{
			file.ekg(this.Pos);
			file.ekg(this.Points);
			file.ekg(this.Rating);
			file.ekp(this.Seed4);
			return 0;
		}

		internal void Load(FileUtil file, int version)
		{
			this.Pos = file.ejp();
			this.Points = file.ejp();
			this.Rating = file.ejp();
			this.Seed4 = file.ejy();
		}
	}

	/// <summary>
	/// Version is written first, then every RankingEntry in i, j, k order over whatever shape
	/// Groups has.
	/// </summary>
	internal class BankSnapshot
	{
		internal	short				Version;
		internal 	TournamentScheduler.RankingEntry[][][]	Groups	= global::ArrayFactory.CreateAiUnitCube(52, 2, 2, false);

		internal int Save(FileUtil file)
		{
			file.ekg(this.Version);
			for(int i = 0; i < this.Groups.Length; i++)
			{
				for(int j = 0; j < this.Groups[i].Length; j++)
				{
					for(int k = 0; k < this.Groups[i][j].Length; k++)
					{
						this.Groups[i][j][k].Save(file);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads into the existing entries, so Groups must already have the shape used at save time
		/// with no null cells, or the Load call throws. Entries receive the version argument, not
		/// the Version field just read.
		/// </summary>
		internal void Load(FileUtil file, int version)
		{
			this.Version = file.ejp();
			for(int i = 0; i < this.Groups.Length; i++)
			{
				for(int j = 0; j < this.Groups[i].Length; j++)
				{
					for(int k = 0; k < this.Groups[i][j].Length; k++)
					{
						this.Groups[i][j][k].Load(file, version);
					}
				}
			}
		}
	}

	internal class RoundSlot
	{
		internal	TournamentScheduler.BankSnapshot[]	Rankings;
	}

	internal enum RankPhase
	{
		Unknown	= -1,
		None,
		Shown,
	};

	/// <summary>
	/// Threshold is the inclusive rank limit that PointStat.RecordPoint counts as a hit.
	/// </summary>
	internal class CountryInfo
	{
		internal const int Threshold = 10;

		internal struct PointStat
		{
			internal int Total;
			internal int Hits;
			internal float Ratio;
			/// <summary>
			/// Every call raises Total, and ranks at or below 10 also raise Hits. Ranks 3, 10 and
			/// 11 give Total 3 and Hits 2.
			/// </summary>
			internal void RecordPoint(int rank)
			{
				++this.Total;
				if(rank <= TournamentScheduler.CountryInfo.Threshold)
				{
					++this.Hits;
				}
			}

			/// <summary>
			/// Ratio changes only when Total is positive, so with no points it keeps its earlier
			/// value instead of dividing by zero. Hits 2 and Total 3 give about 0.667. As a struct,
			/// PointStat must be updated through the array element itself, since a local copy would
			/// not update Breakdown.
			/// </summary>
			internal void ComputeRatio()
			{
				if(this.Total > 0)
				{
					this.Ratio = (float)this.Hits / (float)this.Total;
				}
			}
		}

		internal string				FirstName;
		internal string				Country2;
		internal bool				Indoor2;
		internal bool				Winner;
		internal short				Duration;
		internal short				Score3;
		internal TournamentScheduler.CountryInfo.PointStat[]	Breakdown	= new TournamentScheduler.CountryInfo.PointStat[2];
		internal string				Venue;
		internal sbyte				Zone;
		internal sbyte				Surface;
		/// <summary>
		/// Only the outer level, of length 2, is allocated here; both inner arrays stay null until
		/// assigned.
		/// </summary>
		internal TournamentScheduler.BracketSlot[][][]	Sets	= new TournamentScheduler.BracketSlot[2][][];
		internal int[][]			Serves	= ArrayUtil.cjx<int>(2, 2, true);
		internal int[][]			Returns	= ArrayUtil.cjx<int>(2, 2, true);
	}

	internal struct BracketSlot
	{
		internal string Name;
		internal short Top;
		internal short Left;
	}

	internal class InjuryInfo
	{
		internal byte Num;
		internal byte Weight;
		internal byte IrMin;
		internal byte IrMax;
		internal byte NbWeekMin;
		internal byte NbWeekMax;
		internal float PlayEfficiency;
		internal	TournamentScheduler.InjuryInfo.InjurySkill[]  Levels;

		internal struct InjurySkill
		{
			internal sbyte Num;
			internal sbyte Level;
		}
	}

	internal class BracketView
	{
		internal bool Qualif;
		internal TournamentScheduler.CategoryKind CatType;
		internal TournamentScheduler.DrawMode Mode;
		internal int Count;
		internal int Spacing;
		internal int Scroll;
		internal int Depth;
		internal int NbRound;
		internal int Height;
		internal int SubDraw;
		internal int Rows;
		internal int Columns;
		internal int Margin;
		internal int TrnNum;

		internal	TournamentScheduler.Fixture	Draw2;
		internal	TourLevel					Tour;
		internal	IniFile.CSection	Settings;
		internal	TournamentScheduler.DrawEntry[]		Draws;
	}

	internal enum SaveKind
	{
		Negative	= -1,
		Zero,
		Positive,
	}

	internal class ObjectiveDef
	{
		internal ushort ReputationMin;
		internal ushort ReputationMax;
		internal TournamentScheduler.TypeRankKind TournamentType;
		internal byte Round;
		internal byte Num;
		internal byte Weight;
		internal bool Junior;
		internal float MoneyScale;
	}

	internal enum ChangeReason2
	{
		Low,
		Medium,
		High,
	}

	internal enum Quality
	{
		Poor,
		Fair,
		Good,
		VeryGood,
		Excellent,
	}

	internal enum Mood
	{
		Calm,
		Tense,
		Neutral,
	}

	internal enum Focus
	{
		Low,
		High,
		Neutral,
	}

	internal enum DrawMode
	{
		Serve,
		Rally,
		Net,
		Neutral,
	}

	internal class Sponsor
	{
		internal enum AdvantageKind : byte
		{
			None,
			Serve,
			Return,
			Balanced,
		};

		internal string			Country3;
		internal ushort			ReputationMin;
		internal ushort			ReputationMax;
		internal short			NbWeekMin;
		internal short			NbWeekMax;
		internal short			WeekDelta;
		internal float			WageScale;
		internal float			ObjectivePercent;
		internal float			LenghtBonus;
		internal TournamentScheduler.Sponsor.AdvantageKind	Advantage;
		internal byte			Weight;
	}

	internal enum DayResult
	{
		None,
		Cool,
		Mild,
		Warm,
		Hot,
	}

	/// <summary>
	/// Reset clears Player and SlotIndex but leaves Tour as it is.
	/// </summary>
	internal class Deadline
	{
		internal short Player;
		internal TourLevel Tour;
		internal int SlotIndex;
		internal void Reset()
		{
			// The chained assignment stores -1 in SlotIndex, and that result, cast to short,
			// becomes Player.
			Player = (short)(this.SlotIndex = -1);
		}
	}

	internal enum CountryRelation
	{
		Dry, Damp, Wet, None,
	}

	internal enum WindSpeed
	{
		None, Speed1, Speed2, Speed3, Speed4, Speed5, Speed6, Speed7, Speed8, Speed9,
	}

	internal enum Fatigue
	{
		Level0, Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9, Level10, Level11, Level12, Unknown,
	}

	/// <summary>
	/// CountryCup, DoubleElimination and Consolation share values 3, 4 and 5 with Tie, Walkover and
	/// Retired3. They cannot appear as separate case labels in one switch, and ToString on such a
	/// value may return either name.
	/// </summary>
	internal enum CategoryKind
	{
		None, Win3, Loss3, Tie, Walkover, Retired3,
		CountryCup = Tie, DoubleElimination = Walkover, Consolation = Retired3,
	}

	internal class MatchRecord
	{
		internal sbyte						Year;
		internal sbyte						Week;
		internal short						BnkNum;
		internal TournamentScheduler.Match2	Match	= new TournamentScheduler.Match2();
		internal short[]					Rank	= new short[2];
		internal short						Seed5;
		internal bool						Qualif;
		internal byte						Round;
		internal short						Ground;
		internal short						Stadium;
	}

	internal enum TypeRankKind : sbyte
	{
		Unknown=-1, Local, Regional, National, Continental, Intercontinental, Challenger, Futures, Tour2, Grand, Major, Exhibition,
	}

	/// <summary>
	/// Reset leaves Tour, NbMatch, Matches and Finished untouched.
	/// </summary>
	internal class ChampionPath
	{
		internal TourLevel	Tour;
		internal short					NbMatch;
		internal short[]				Player = new short[2];
		internal TournamentScheduler.MatchRecord[]				Matches = global::ArrayFactory.CreateCmMarkerArray(150);
		internal bool					Finished;
		internal int SlotIndex;
		internal void Reset()
		{
			ArrayUtil.ckb<short>(this.Player, (short)(-1), -1);
			this.SlotIndex = -1;
		}
	}

	internal class Modifiers
	{
		internal float			NbTrainingHour				= 12f;
		internal float			NbTrainingDay				= 2f;
		internal float			Factor		= 1f;
		internal string				Notes		= string.Empty;
	}

	internal enum Outlook
	{
		Bad, Fair, Good,
	}

	/// <summary>
	/// The four aliases share values with Court1 to Court4, so only seven distinct values exist.
	/// </summary>
	internal enum CourtNumber
	{
		Court1, Court2, Court3, Court4, Court5, Court6, Court7,
		Court1Alias = Court1, Court2Alias = Court2, Court3Alias = Court3, Court4Alias = Court4,
	}

	internal enum MessageKind
	{
		Skill0, Skill1, Skill2, Skill3, Skill4, Skill5, Skill6, Skill7, Skill8, Skill9, Skill10,
		Skill11, Skill12, Skill13, Skill14, Skill15, Skill16, Skill17, Skill18, Skill19, Skill20,
		Skill21, Skill22, Skill23, Skill24, Skill25, Skill26, Skill27, Skill28, Skill29, Skill30,
		Skill31, Skill32, Skill33, Skill34, Skill35, Skill36, Skill37, Skill38, Skill39, Skill40,
		Skill41, Skill42, Skill43,
	}

	internal enum Axis
	{
		X, Y, Z, W,
		YAlias = Y,
	}

	internal enum Orientation
	{
		Left4, Right,
	}

	internal enum BookResult
	{
		Easy, Normal, Hard, Expert, Legend, Custom,
	}

	internal enum AgeGroup
	{
		Young, Prime, Veteran,
	}

	internal enum InjuryLevel
	{
		None, Minor, Major,
	}

	internal enum GripStyle
	{
		Eastern,
		Western,
		Continental,
		Semi,
	}

	internal enum MatchStage
	{
		Opening, Middle, Late, Final,
	}

	internal enum CodeState
	{
		Low, Medium, High,
	}

	internal class EventList
	{
		internal class EventEntry
		{
			internal	string Title;
			internal	string Subtitle;
			internal	string Code;
			internal	int Index;
			public override string ToString()
			{
				// A null or empty Code yields "<Empty>" whatever the titles are. Otherwise Code
				// "A1", Title "Open" and Subtitle "R1" give "[A1] Open / R1".
				return string.IsNullOrEmpty(this.Code) ? "<Empty>" : string.Format("[{0}] {1} / {2}", this.Code, this.Title, this.Subtitle);
			}
		}

		internal string Caption;
		internal	TournamentScheduler.EventList.EventEntry[] Entries;
	}

	internal class AnimationSelector
	{
		internal Localizer.AnimationTable Table;
		/// <summary>
		/// Maps position, read as a fraction, to one entry of Table.cpc and returns that entry's
		/// lu. The entry is chosen either by uniform index or by cumulative weights.
		/// </summary>
		internal string PickAnimation(float position, int start = 0)
		{
			// Uniform mode scales position over the dii() - start entries from start. With dii()
			// 8, start 2 and position 0.5, the index is (int)3.0 + 2 = 5. A position of 1 gives
			// index dii(), one past the last index the weighted loops visit.
			if(!this.Table.huq)
			{
				return this.Table.cpc[(int)(position * (float)(this.Table.dii() - start)) + start].lu;
			}
			// With start 0, position is rescaled by hur / dii(), then each entry's z is subtracted
			// until it goes negative. With hur 6, dii() 3, z values 1, 2, 3 and position 0.5,
			// position becomes 1.0; 1 - 1 = 0 is not below zero, and 0 - 2 = -2 selects entry 1.
			if(start == 0)
			{
				position *= this.Table.hur / (float)this.Table.dii();
				for(int i = 0; i < this.Table.dii(); ++i)
				{
					position -= this.Table.cpc[i].z;
					if(position < 0f)
					{
						return this.Table.cpc[i].lu;
					}
				}
			}
			else
			{
				// With a nonzero start, the first pass sums z from start to the end, and position
				// is then scaled by that total. The second pass subtracts as above. For z values 1
				// and 3, the total is 4, position 0.5 becomes 2, and 2 - 1 = 1 then 1 - 3 = -2
				// picks the second entry.
				float total = 0f;
				for(int pass = 0; pass < 2; ++pass)
				{
					int index = start;
					while(index < this.Table.dii())
					{
						Localizer.AnimationTable.CEntry entry = this.Table.cpc[index];
						if(pass == 0)
						{
							total += entry.z;
						}
						else
						{
							position -= entry.z;
							if(position < 0f)
							{
								return this.Table.cpc[index].lu;
							}
						}
						index++;
					}
					if(pass == 0)
					{
						position *= total;
					}
				}
			}
			// Reached only when no subtraction went below zero, such as when the weights are too
			// small. The check fails with the table's lu, and entry 0 is returned as a fallback.
			CAssert.Check(false, "GetAnimName is bugged with List : " + this.Table.lu);
			return this.Table.cpc[0].lu;
		}
	}

	internal class MatchStats
	{
		internal void Reset()
		{
			this.FastestServe = this.AvgFirstSpeed = this.AvgSecondSpeed = 0f;
			this.Aces = this.Returns = this.DoubleFaults = this.Winners = this.UnforcedErrors = this.TotalPoints = 0;
			ArrayUtil.ckh<int>(FirstServes);
			ArrayUtil.ckh<int>(FirstServeWins);
			ArrayUtil.ckh<int>(SecondServeWins);
			ArrayUtil.ckh<int>(BreakPoints);
			ArrayUtil.ckh<int>(NetApproaches);
		}

		/// <summary>
		/// Each ratio array holds a count at [0] and its total at [1]. A zero total returns 0
		/// instead of dividing. For 7 of 9, the result is 77.78, which rounds to 78;
		/// Mathf.RoundToInt sends exact halves to the even integer, so 1 of 8 gives 12.
		/// </summary>
		internal int ComputePercent(int[] ratio)
		{
			return (ratio[1] == 0) ? 0 : UnityEngine.Mathf.RoundToInt(100f * (float)ratio[0] / (float)ratio[1]);
		}

		/// <summary>
		/// Stores text such as "7 / 9 = 78%" under the key.
		/// </summary>
		internal void WriteRatio(string section, string key, int[] ratio)
		{
			ConfigStore.Config.enf(section, key, string.Format("{0:D} / {1:D} = {2:D}%", ratio[0], ratio[1], ComputePercent(ratio)));
		}

		/// <summary>
		/// The section name passes through Localizer.dlr before any key is written. Speeds are
		/// rounded by adding 0.5 and truncating, so 187.6 becomes 188. The Us keys scale by 0.621
		/// first, so 200 becomes 124.
		/// </summary>
		internal void Export(string section)
		{
			section = Localizer.dlr(section);
			this.WriteRatio(section, "1stServe", this.FirstServes);
			ConfigStore.Config.eni(section, "FastestServe", (double)(int)(0.5f + this.FastestServe));
			ConfigStore.Config.eni(section, "FastestServeUs", (double)(int)(0.5f + this.FastestServe * 0.621f));
			ConfigStore.Config.eni(section, "Avr1stServeSpeed", (double)(int)(0.5f + this.AvgFirstSpeed));
			ConfigStore.Config.eni(section, "Avr1stServeSpeedUs", (double)(int)(0.5f + this.AvgFirstSpeed * 0.621f));
			ConfigStore.Config.eni(section, "Avr2ndServeSpeed", (double)(int)(0.5f + this.AvgSecondSpeed));
			ConfigStore.Config.eni(section, "Avr2ndServeSpeedUs", (double)(int)(0.5f + this.AvgSecondSpeed * 0.621f));
			ConfigStore.Config.eni(section, "Ace", (double)this.Aces);
			ConfigStore.Config.eni(section, "DoubleFault", (double)this.DoubleFaults);
			this.WriteRatio(section, "Win1stServe", this.FirstServeWins);
			this.WriteRatio(section, "Win2ndServe", this.SecondServeWins);
			ConfigStore.Config.eni(section, "Winner", (double)this.Winners);
			ConfigStore.Config.eni(section, "UnforcedError", (double)this.UnforcedErrors);
			this.WriteRatio(section, "BreakPoint", this.BreakPoints);
			this.WriteRatio(section, "NetApproach", this.NetApproaches);
			ConfigStore.Config.eni(section, "TotalPoint", (double)this.TotalPoints);
		}

		internal float				FastestServe;	// fastest first serve
		internal float				AvgFirstSpeed;
		internal float				AvgSecondSpeed;
		internal int				Aces;	// Ace
		internal int				Returns;
		internal int				DoubleFaults;	// Double Fault
		internal int				Winners;
		internal int				UnforcedErrors;
		internal int				TotalPoints;	// Total Point Count
		internal int[]				FirstServes	= new int[2];	// 1st
		internal int[]				FirstServeWins	= new int[2];	// Win First Serve
		internal int[]				SecondServeWins	= new int[2];	// Win Second Serve
		internal int[]				BreakPoints	= new int[2];	// break point
		internal int[]				NetApproaches	= new int[2];	// net approach
		internal int[]				ServePoints	{ get { return this.FirstServeWins; } }	// FirstServeWins, as the match simulation calls it
	}

	internal class Bracket3
	{
		internal int[][][]			Counts	= ArrayUtil.cjy<int>(2, 2, 2, true);
	}

	/// <summary>
	/// Set must run before ApplySkills or LoadFromPlayer, because both dereference Player2. Reset
	/// nulls Player2, so calling either after Reset throws until Set is called again.
	/// </summary>
	internal class ClockSlot
	{
		internal CPlayerBnk	Player2;
		internal int				Form;
		internal float				Stamina;
		internal float				Focus;
		internal float				Speed;
		internal float				Power;
		internal float				Endurance;
		internal float				Agility;
		internal float				Serve;
		internal float				Volley;
		internal float				Baseline;
		internal float[]			SkillValues	= new float[42];
		internal float[]			TalentValues	= new float[38];
		internal float[]			PairBonuses	= new float[2];
		internal float[]			GroupBonuses	= new float[4];
		internal sbyte			Injury;
		internal PlayStyle	Style;
		internal void Reset()
		{
			this.Form = 0;
			this.Player2 = null;
			// The chained assignment zeroes all nine float stats, from Stamina to Baseline. Reset
			// leaves SkillValues, TalentValues and Style unchanged.
			this.Stamina = (this.Focus = this.Speed = this.Power = this.Endurance = this.Agility = this.Serve = this.Volley = this.Baseline = 0f);
			this.Injury = 0;
			ArrayUtil.ckh<float>(this.PairBonuses);
			ArrayUtil.ckh<float>(this.GroupBonuses);
		}

		internal void Set(CPlayerBnk player)
		{
			this.Player2 = player;
			// ComputeSkills runs before the arrays are taken, so the snapshot reflects whatever it
			// recomputes.
			player.ComputeSkills(-2, -1f);
			ArrayUtil.ckn<float>(this.SkillValues, player.Skill, 0);
			ArrayUtil.ckn<float>(this.TalentValues, player.Talent, 0);
			this.Style = player.Style;
		}

		internal void ApplySkills()
		{
			// Only SkillValues and Power reach the player; the other stored stats are not passed.
			this.Player2.ApplyDevelopment(this.SkillValues, this.Power);
		}

		/// <summary>
		/// Uses the same array pairs as Set with the argument order reversed, and also restores
		/// Style from the snapshot.
		/// </summary>
		internal void LoadFromPlayer()
		{
			ArrayUtil.ckn<float>(this.Player2.Skill, this.SkillValues, 0);
			ArrayUtil.ckn<float>(this.Player2.Talent, this.TalentValues, 0);
			this.Player2.Style = this.Style;
		}
	}

	internal enum Direction
	{
		Backward = -1,
		Neutral,
		Forward,
	}

	internal enum CountryCode
	{
		Slow, Medium, ThreeLetterCode,
		Quick,
	}

	internal enum PhaseKind
	{
		Standard, Fast, Slow,
	}

	internal class CupSettings
	{
		internal int				Season;
		internal int[]				Score = new int[2];
		internal int				Year2;
		internal int				Week2;
		internal int				NbPlayer;
		internal int				Ground;
		internal int				Compet;
		internal int				Phase;
		internal TournamentScheduler.MatchStats[]			SetStats	= ArrayUtil.cjw<TournamentScheduler.MatchStats>(2, true);
		internal float[]			Timings	= new float[23];
		internal bool				Finished;
		/// <summary>
		/// The chain zeroes all seven int fields, and then Score, Timings and every SetStats entry
		/// are cleared. A null SetStats element would throw on its Reset call.
		/// </summary>
		internal void Reset()
		{
			int num;
			this.Phase = (num = 0);
			this.Compet = num;
			this.NbPlayer = num;
			this.Ground = num;
			this.Week2 = num;
			this.Year2 = num;
			this.Season = num;
			ArrayUtil.ckh<int>(this.Score);

			this.Finished = false;
			ArrayUtil.ckh<float>(this.Timings);
			TournamentScheduler.MatchStats[] array = this.SetStats;
			num = 0;
			while(num < array.Length)
			{
				array[num].Reset();
				num++;
			}
		}
	}

	internal enum SaveMode
	{
		Off, On,
	}

	internal enum Bracket4
	{
		Down = -1,
		Flat, Up,
	}

	internal enum Flag
	{
		Off, On,
	}

	internal enum MatchEvent
	{
		Option0, Option1, Option2, Option3, Option4, Option5, Option6, Option7, Option8, Option9, Option10, Option11, Option12, Option13, Option14,
	}

	internal enum AbilityStep
	{
		Step0, Step1, Step2, Step3, Step4, Step5, Step6, Step7, Step8, Step9, Step10, Step11, Step12, Step13, Step14, Step15, Step16, Step17, Step18, Step19, Step20, Step21, Step22, Step23,
	}

	internal enum Climate
	{
		Dry, Humid, Windy, Indoor3,
	}

	internal enum EntryType
	{
		Direct, Qualifier, Wildcard2,
	}

	internal enum ListKind
	{
		Negative = -1,
		None = 0,
		Positive = 1,
	}

	internal class EventPeriod
	{
		internal string				Name;
		internal SkillKind	Start;
		internal SkillKind	End;
	}

	public class BonusRange
	{
		public global::BonusKind	Bonus;
		public int				Low;
		public int				High;
	}

	public class SkillWeight
	{
		public SkillKind	Skill;
		public int				Weight;
	}

	internal enum PlayerSortMode
	{
		Start, Warmup, Group2, Knockout, QuarterFinal, SemiFinal, Final, Consolation, Exhibition,
	}

	internal enum ChangeReason
	{
		None, Light, Medium, Heavy,
	}

	internal enum BonusKind
	{
		Unspecified, Men, Women,
	}

	internal enum Toggle
	{
		Off, On,
	}

	internal enum GameMode2
	{
		Career, Season, Quick,
	}

	internal enum Placing
	{
		Invalid = -1,
		First, Second, Third, Fourth, Fifth, Sixth,
	}

	internal enum NameGender
	{
		Home, Away,
		Neutral = 2,
	}

	internal enum ScheduleSlot
	{
		Slot1, Slot2, Slot3, Slot4, Slot5, Slot6, Slot7, Slot8, Slot9,
	}

	internal enum Outcome
	{
		Loss2, Win2, Draw3,
	}

	internal enum AnnounceKind
	{
		Unseeded, Seed1, Seed2, Seed3,
	}

	internal enum Tier
	{
		Level0, Level1, Level2, Level3, Level4,
		Level4Alias = Level4,
	}

	internal enum Choice
	{
		First, Second, Third
	}

	private enum LocationType
	{
		Is, Alpha, Beta, Gamma,
	}

	internal enum Accent
	{
		Soft, Strong, Bold,
	}

	internal enum Width
	{
		Narrow = 0,
		Wide = 1,
		Extra = 4,
		Max = 100,
	}

	internal enum Lane
	{
		None, Left2, Right,
	}

	internal enum Handedness
	{
		Left3, Right, Both, Either,
	}

	internal enum ArrayFactory
	{
		Invalid = -1,
		Open,
		Closed,
	}

	internal enum SkillLevel
	{
		/// <summary>
		/// Numbering starts at 9, so Level9 is 9 and Level23 is 23; integers 0 to 8 cast to this
		/// enum have no named member.
		/// </summary>
		Level9 = 9, Level10, Level11, Level12, Level13, Level14, Level15, Level16, Level17, Level18, Level19, Level20, Level21, Level22, Level23,
	}
}

/// <summary>
/// Holds -1, 0 or 1 and applies it to numbers. The multiplication operators test only Value &lt; 0,
/// so a zero sign acts like +1 there, while unary + and - return 0 or -Value.
/// </summary>
internal class Sign2
{
	internal sbyte						Value;

	public override string ToString()
	{
		return this.Value.ToString();
	}

	/// <summary>
	/// Value is cast and stored before CAssert.Check runs, so an out-of-range argument such as 2 is
	/// already in the field when the check reports it. Returns this for chaining.
	/// </summary>
	internal Sign2 Set(int value)
	{
		Value = (sbyte)value;
		CAssert.Check(UnityEngine.Mathf.Abs(value) == 1 || value == 0, "");
		return this;
	}

	public static int operator -(Sign2 sign)
	{
		return -sign.Value;
	}

	public static int operator +(Sign2 sign)
	{
		return sign.Value;
	}

	/// <summary>
	/// Zero stays zero, while -1 and 1 swap.
	/// </summary>
	internal void Negate()
	{
		Value = (sbyte)(-Value);
	}

	/// <summary>
	/// Negative signs flip the operand and everything else returns it unchanged, so a zero sign
	/// times 5 gives 5, not 0.
	/// </summary>
	public static int operator *(int value, Sign2 sign)
	{
		if(sign.Value < 0)
		{
			return -value;
		}
		return value;
	}

	public static int operator *(Sign2 sign, int value)
	{
		if(sign.Value < 0)
		{
			return -value;
		}
		return value;
	}

	/// <summary>
	/// For a negative sign, the value is routed through Fixed.ddf; otherwise it is returned as
	/// given.
	/// </summary>
	public static Fixed operator *(Fixed value, Sign2 sign)
	{
		if(sign.Value < 0)
		{
			return Fixed.ddf(value);
		}
		return value;
	}

	public static Fixed operator *(Sign2 sign, Fixed value)
	{
		if(sign.Value < 0)
		{
			return Fixed.ddf(value);
		}
		return value;
	}

	/// <summary>
	/// The negation is cast back to sbyte, so in an unchecked context -128 wraps to -128 instead of
	/// 128. The short overloads do the same with -32768.
	/// </summary>
	public static sbyte operator *(Sign2 sign, sbyte value)
	{
		if(sign.Value < 0)
		{
			return (sbyte)(-value);
		}
		return value;
	}

	public static sbyte operator *(sbyte value, Sign2 sign)
	{
		if(sign.Value < 0)
		{
			return (sbyte)(-value);
		}
		return value;
	}

	public static short operator *(Sign2 sign, short value)
	{
		if(sign.Value < 0)
		{
			return (short)(-value);
		}
		return value;
	}

	public static short operator *(short value, Sign2 sign)
	{
		if(sign.Value < 0)
		{
			return (short)(-value);
		}
		return value;
	}

	/// <summary>
	/// Only the left sign is tested, so a left of 0 times a right of -1 gives -1.
	/// </summary>
	public static int operator *(Sign2 left, Sign2 right)
	{
		if(left.Value < 0)
		{
			return -right.Value;
		}
		return right.Value;
	}

	public static bool operator >(Sign2 sign, int value)
	{
		return sign.Value > value;
	}

	public static bool operator <(Sign2 sign, int value)
	{
		return sign.Value < value;
	}

	/// <summary>
	/// Compares stored values, not references, and dereferences both operands, so neither may be
	/// null. Equals first checks the type, which makes Equals(null) false.
	/// </summary>
	public static bool operator ==(Sign2 left, Sign2 right)
	{
		return left.Value == right.Value;
	}

	public override bool Equals(object other)
	{
		return (other is Sign2) && this == (Sign2)other;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator !=(Sign2 left, Sign2 right)
	{
		return left.Value != right.Value;
	}
}
