/*
 * Holds the nested types, constant tables and per-frame display code of the court, all sharing the
 * static state of CCourt. UpdateClock turns the match timer into ClockText, ClockTextNoColon and
 * ColonVisible, and UpdateCourt hands these to the stadium boards, so the boards show whatever
 * text the last UpdateClock call built. UpdateCourt also refreshes cameras, player markers, the
 * ball and the aim marker, and keeps the aim piece it is showing in SharedObject. ProjectPoint and
 * ProjectToScreen turn court coordinates into camera space, UpdateScoreText builds name text for a
 * script call, and CourtBehaviour keeps a fixed-slot stats array that it saves, loads and exports
 * to config.
 */
using UnityEngine;

internal partial class CCourt
{

	internal enum CourtMode
	{
		First = 0,
		Second = 1,
		Third = 2,
		Fourth = 3,
	}

	/// <summary>
	/// UpdateCourt reads this mode: Finished and FirstServe refresh only the main camera, while
	/// SecondServe refreshes both court cameras.
	/// </summary>
	internal enum CameraMode2
	{
		Finished = -1,
		FirstServe = 0,
		SecondServe = 1,
	}

	internal enum ArcadeMode
	{
		Standard = 0,
		Indoor = 1,
		Outdoor = 2,
		Custom = 3,
	}

	internal class CourtCell
	{
		internal enum CellKind
		{
			Basic,
			Percent,
			Average,
			Length,
		}

		internal CourtCell()
		{
		}

		internal string Name;

		internal CellKind Mode;

		internal bool Speed;

		/// <summary>
		/// Some rows store negative numbers cast to CellNumber instead of named members; the three
		/// rally rows use -24, -25 and -26, the same Values indexes that ExportStats writes under
		/// those names.
		/// </summary>
		internal CellNumber Num;

		internal CellNumber Other;
	}

	internal class CameraRig2
	{
		internal CameraRig2()
		{
		}

		/// <summary>
		/// Projection is updated through Set rather than reassigned, so this rig keeps its own
		/// Sign2 object; only the four floats and the value passed to Set come from source.
		/// </summary>
		internal void CopyFrom(CameraRig2 source)
		{
			Angle = source.Angle;
			Height = source.Height;
			Dist = source.Dist;
			Focal = source.Focal;
			Projection.Set(+source.Projection);
		}

		internal float Angle;

		internal float Height;

		internal float Dist;

		internal float Focal;

		internal Sign2 Projection = new Sign2();
	}

	internal class CourtBehaviour
	{
		internal CourtBehaviour()
		{
		}

		internal void ClearStats()
		{
			ArrayUtil.ckh(Values);
		}

		/// <summary>
		/// Writes the 35 slots in index order with no count or header, so Load reads back correctly
		/// only a stream written with the same array length and slot order; moving or adding a slot
		/// changes the file layout.
		/// </summary>
		internal void SaveStats(FileUtil file)
		{
			for (int i = 0; i < Values.Length; i++)
			{
				file.ekn(Values[i]);
			}
		}

		/// <summary>
		/// Reads exactly Values.Length entries in the order SaveStats wrote them and overwrites
		/// every slot.
		/// </summary>
		internal void Load(FileUtil file)
		{
			for (int i = 0; i < Values.Length; i++)
			{
				Values[i] = file.ejw();
			}
		}

		/// <summary>
		/// Copies slot by slot for this array's length, so source needs at least as many entries;
		/// both get 35 from the field initializer.
		/// </summary>
		internal void CopyStatsFrom(CourtBehaviour source)
		{
			for (int i = 0; i < Values.Length; i++)
			{
				Values[i] = source.Values[i];
			}
		}

		/// <summary>
		/// Returns 0 when total is zero instead of dividing; otherwise it rounds half up by adding
		/// 0.5 before truncating. Example: part 2 and total 3 give 66.67 + 0.5 = 67.17, so 67.
		/// </summary>
		internal int ComputePercent(float part, float total)
		{
			if (total == 0f)
			{
				return 0;
			}
			return (int)(0.5f + 100f * part / total);
		}

		/// <summary>
		/// Example: part 2 and total 3 give "2 / 3 = 67%"; a zero total gives "2 / 0 = 0%".
		/// </summary>
		internal string FormatPercent(float part, float total)
		{
			return string.Format("{0:g} / {1:g} = {2:D}%", part, total, ComputePercent(part, total));
		}

		/// <summary>
		/// Builds the same text as FormatPercent and stores it under section and key through
		/// ConfigStore.Config.enf.
		/// </summary>
		internal void AddPercentStat(string section, string key, float part, float total)
		{
			string line = string.Format("{0:g} / {1:g} = {2:D}%", part, total, ComputePercent(part, total));
			ConfigStore.Config.enf(section, key, line);
		}

		/// <summary>
		/// This method's keys fix what each slot means: slot 0 is the 1stServe count over slot 2, 5
		/// is FastestServe, 8 is Ace and 9 is DoubleFault. The section name passes through
		/// Localizer.dlr before any key is written. The opponent must use the same layout, since
		/// its slots 0, 1, 3, 4, 9 and 24 to 26 are read.
		/// </summary>
		internal void ExportStats(string section, CourtBehaviour opponent)
		{
			section = Localizer.dlr(section);
			AddPercentStat(section, "1stServe", Values[0].dcm(), Values[2].dcm());
			ConfigStore.Config.eni(section, "FastestServe", Values[5].dcn());
			ConfigStore.Config.eni(section, "FastestServeUs", Fixed.ddo(Values[5], FixedFactory.dfa(621)).dcn());
			// Each average uses Fixed.ddp only when its count passes Fixed.ddc and falls back to
			// Fixed.dda(0) otherwise; slot 6 goes with count slot 0 and slot 7 with count slot 3.
			// The Us keys write the same value passed through Fixed.ddo with
			// FixedFactory.dfa(621).
			Fixed speed = Fixed.ddc(Values[0]) ? Fixed.ddp(Values[6], Values[0]) : Fixed.dda(0);
			ConfigStore.Config.eni(section, "Avr1stServeSpeed", speed.dcn());
			ConfigStore.Config.eni(section, "Avr1stServeSpeedUs", Fixed.ddo(speed, FixedFactory.dfa(621)).dcn());
			speed = (Fixed.ddc(Values[3]) ? Fixed.ddp(Values[7], Values[3]) : Fixed.dda(0));
			ConfigStore.Config.eni(section, "Avr2ndServeSpeed", speed.dcn());
			ConfigStore.Config.eni(section, "Avr2ndServeSpeedUs", Fixed.ddo(speed, FixedFactory.dfa(621)).dcn());
			ConfigStore.Config.eni(section, "Ace", Values[8].dcm());
			ConfigStore.Config.eni(section, "DoubleFault", Values[9].dcm());
			AddPercentStat(section, "Win1stServe", Values[1].dcm(), Values[0].dcm());
			AddPercentStat(section, "Win2ndServe", Values[4].dcm(), Fixed.ddi(Values[3], Values[9]).dcm());
			ConfigStore.Config.eni(section, "Winner", Values[10].dcm());
			ConfigStore.Config.eni(section, "ForcedError", Values[11].dcm());
			ConfigStore.Config.eni(section, "UnforcedError", Values[12].dcm());
			AddPercentStat(section, "BreakPoint", Values[13].dcm(), Values[14].dcm());
			AddPercentStat(section, "NetApproach", Values[BaseDelay].dcm(), Values[16].dcm());
			ConfigStore.Config.eni(section, "TotalPoint", Values[19].dcm());
			// These two keys go to the fixed Intern section, not to section, and are rewritten
			// with 4 and 8 on every export.
			ConfigStore.Config.enh("Intern", "ShortRallyLength", 4uL);
			ConfigStore.Config.enh("Intern", "MediumRallyLength", 8uL);
			// RallyStatNames order must match slots 24, 25 and 26; each count is paired through
			// Fixed.ddi with the opponent's slot of the same index.
			int index = 0;
			while (index < 3)
			{
				AddPercentStat(section, RallyStatNames[index], Values[24 + index].dcm(), Fixed.ddi(Values[24 + index], opponent.Values[24 + index]).dcm());
				index++;
			}
			ConfigStore.Config.eni(section, "SetPointSaved", Values[27].dcm());
			ConfigStore.Config.eni(section, "MatchPointSaved", Values[28].dcm());
			ConfigStore.Config.eni(section, "ReturnWinner", Values[29].dcm());
			// returnPoints comes from the opponent's slots 0, 3 and 9, and opponentServeWins from
			// its slots 1 and 4. The numerator is plain int subtraction after dcm, so 50 and 32
			// give "18 / 50 = 36%".
			int returnPoints = Fixed.ddi(Fixed.ddi(opponent.Values[0], opponent.Values[3]), opponent.Values[9]).dcm();
			int opponentServeWins = Fixed.ddi(opponent.Values[1], opponent.Values[4]).dcm();
			AddPercentStat(section, "PointWonOnReturn", returnPoints - opponentServeWins, returnPoints);
			AddPercentStat(section, "GameWithBreakPoint", Values[13].dcm(), Values[30].dcm());
			// Written as text with format "0.#", so 5.0 shows as "5" and 4.5 as "4.5"; when slot
			// 34 fails Fixed.ddc the literal "0" is written instead.
			ConfigStore.Config.enf(section, "RallyLength", Fixed.ddc(Values[34]) ? Fixed.ddp(Values[33], Values[34]).dde().ToString("0.#") : "0");
		}

		/// <summary>
		/// Positional stats: each slot's index is its meaning, fixed both by ExportStats and by the
		/// SaveStats file layout.
		/// </summary>
		internal Fixed[] Values = new Fixed[35];

		private static readonly string[] RallyStatNames = new string[]
		{
			"ShortRallyWon",
			"MediumRallyWon",
			"LongRallyWon"
		};
	}

	internal enum ScorePhase
	{
		Idle = 0,
		Serving = 1,
		Returning = 2,
	}

	internal class ColliderEntry
	{
		internal ColliderEntry()
		{
		}

		internal CObject3D Marker;

		internal float Scale;

		internal int Index;

		internal int Rank;

		internal bool IsActive;

		internal bool IsVisible;
	}

	/// <summary>
	/// C# runs static field initializers in textual order within a file, so each derived constant
	/// must stay below its source. ActiveLineMark and the offsets read BaseStep, CourtBaseLine and
	/// ActiveLineMark, and LineSegments reads BaseStep and ActiveLineMark. Moving a constant above
	/// its source would read that source before it is set.
	/// </summary>
	internal static readonly Fixed BaseStep = FixedFactory.dey(41150);

	internal static readonly Fixed ActiveLineMark = Fixed.ddk(BaseStep, 137);

	internal static readonly Fixed CourtBaseLine = FixedFactory.dey(335);

	internal static readonly Fixed CourtSideLine = FixedFactory.dfa(33);

	internal static readonly Fixed CourtServiceLine = FixedFactory.dey(250);

	internal static readonly Fixed CourtCenterOffset = Fixed.ddo(CourtBaseLine, FixedFactory.dey(80));

	internal static readonly Fixed CourtNetOffset = Fixed.ddi(FixedFactory.dey(9140), CourtBaseLine);

	internal static readonly Fixed CourtAlleyOffset = Fixed.ddi(FixedFactory.dey(10700), CourtBaseLine);

	internal static readonly Fixed CourtLeftOffset = Fixed.ddi(BaseStep, FixedFactory.dey(9140));

	internal static readonly Fixed CourtRightOffset = Fixed.ddi(ActiveLineMark, FixedFactory.dey(9140));

	internal static readonly Fixed CourtDepthFactor = FixedFactory.dfa(36);

	internal static readonly Fixed CourtWidthFactor = FixedFactory.dey(33);

	internal static readonly Fixed CourtHeightFactor = FixedFactory.dey(30);

	internal static string[] FaultMessages = new string[]
	{
		"HUD_Training",
		"HUD_Match",
		"HUD_TieBreak",
		"HUD_MasterTB"
	};

	/// <summary>
	/// Entries follow the Surface values 0 to 4 in order; Surface.Custom has no name here.
	/// </summary>
	internal static string[] SurfaceNames = new string[]
	{
		"Clay",
		"Grass",
		"Synthetic",
		"Hard",
		"Indoor"
	};

	internal static Zone[] PlayerRallyStates = ArrayUtil.cjw<Zone>(4, true);

	internal enum ActionKind
	{
		Undefined = -1,
		Start = 0,
		Middle = 1,
		End = 2,
	}

	/// <summary>
	/// The short names below reuse the values 0 to 4, so a switch cannot list both Clay and oq as
	/// cases, and turning such a value into text can give either of its two names.
	/// </summary>
	internal enum Surface
	{
		Clay = 0,
		Grass = 1,
		Synthetic = 2,
		Hard = 3,
		Indoor = 4,
		Custom = 5,
		// Indexes of CourtParts, used by SetOverlay.
		oq = 0, // ball boys
		@or = 1, // camera men
		os = 2, // chair umpire
		ot = 3, // line judges
		ou = 4, // net
	}

	/// <summary>
	/// ob to op are aliases of Bit0 to Bit14 in order, so either spelling sets the same bit; the
	/// ushort base leaves its top bit unnamed.
	/// </summary>
	[System.Flags]
	internal enum CourtOptions : ushort
	{
		Bit0 = 1,
		Bit1 = 2,
		Bit2 = 4,
		Bit3 = 8,
		Bit4 = 16,
		Bit5 = 32,
		Bit6 = 64,
		Bit7 = 128,
		Bit8 = 256,
		Bit9 = 512,
		Bit10 = 1024,
		Bit11 = 2048,
		Bit12 = 4096,
		Bit13 = 8192,
		Bit14 = 16384,
		ob = Bit0,
		oc = Bit1,
		od = Bit2,
		oe = Bit3,
		of = Bit4,
		og = Bit5,
		oh = Bit6,
		oi = Bit7,
		oj = Bit8,
		ok = Bit9,
		ol = Bit10,
		om = Bit11,
		on = Bit12,
		oo = Bit13,
		op = Bit14,
	}

	private static readonly string[] CourtLineNames = new string[]
	{
		"Court Lines",
		"Court Lines No Corridor"
	};

	private static readonly GameObject[] CorridorObjects = new GameObject[2];

	private static Material[] CourtLineMaterials = new Material[2];

	/// <summary>
	/// Holds two sets of line segments. The first has twelve entries and is the only one that uses
	/// ActiveLineMark; the second has nine. No entry sets IsSideline, and any field left out takes
	/// the LineSpec defaults, such as Hits -1 and Kind Default.
	/// </summary>
	internal static LineSpec[][] LineSegments = new LineSpec[][]
	{
		new LineSpec[]
		{
			new LineSpec
			{
				IsBaseline = true,
				Bounces = 3,
				XPosition = ActiveLineMark,
				YPosition = Fixed.dda(1189),
				ZPosition = Fixed.dda(-1189),
				Kind = MirrorMode.Full
			},
			new LineSpec
			{
				Bounces = 1,
				XPosition = Fixed.dda(1189),
				YPosition = ActiveLineMark,
				ZPosition = BaseStep
			},
			new LineSpec
			{
				Hits = 1,
				XPosition = Fixed.dda(1189),
				YPosition = BaseStep
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = BaseStep,
				YPosition = Fixed.dda(1189),
				ZPosition = Fixed.dda(640)
			},
			new LineSpec
			{
				IsBaseline = true,
				Hits = 2,
				XPosition = BaseStep,
				YPosition = Fixed.dda(640)
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = BaseStep,
				YPosition = Fixed.dda(640),
				ZPosition = Fixed.dda(-640),
				Kind = MirrorMode.Full
			},
			new LineSpec
			{
				IsNetZone = true,
				XPosition = Fixed.dda(1189),
				YPosition = BaseStep,
				ZPosition = Fixed.dda(0)
			},
			new LineSpec
			{
				Hits = 1,
				XPosition = Fixed.dda(1189),
				YPosition = Fixed.dda(0),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = Fixed.dda(0),
				YPosition = Fixed.dda(1189),
				ZPosition = Fixed.dda(1154),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsNetZone = true,
				XPosition = Fixed.dda(640),
				YPosition = BaseStep,
				ZPosition = Fixed.dda(0)
			},
			new LineSpec
			{
				Hits = 1,
				XPosition = Fixed.dda(640),
				YPosition = Fixed.dda(0),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = Fixed.dda(0),
				YPosition = Fixed.dda(640),
				ZPosition = Fixed.dda(-640),
				Kind = MirrorMode.None
			}
		},
		new LineSpec[]
		{
			new LineSpec
			{
				// Matches the first set's fourth entry except that it sets Bounces to 1 and leaves
				// IsNetZone false. This set's fourth entry differs from the first set's seventh
				// only by Bounces 1, and the rest repeat the first set's last five entries.
				IsBaseline = true,
				Bounces = 1,
				XPosition = BaseStep,
				YPosition = Fixed.dda(1189),
				ZPosition = Fixed.dda(640)
			},
			new LineSpec
			{
				IsBaseline = true,
				Hits = 2,
				XPosition = BaseStep,
				YPosition = Fixed.dda(640)
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = BaseStep,
				YPosition = Fixed.dda(640),
				ZPosition = Fixed.dda(-640),
				Kind = MirrorMode.Full
			},
			new LineSpec
			{
				Bounces = 1,
				IsNetZone = true,
				XPosition = Fixed.dda(1189),
				YPosition = BaseStep,
				ZPosition = Fixed.dda(0)
			},
			new LineSpec
			{
				Hits = 1,
				XPosition = Fixed.dda(1189),
				YPosition = Fixed.dda(0),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = Fixed.dda(0),
				YPosition = Fixed.dda(1189),
				ZPosition = Fixed.dda(1154),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsNetZone = true,
				XPosition = Fixed.dda(640),
				YPosition = BaseStep,
				ZPosition = Fixed.dda(0)
			},
			new LineSpec
			{
				Hits = 1,
				XPosition = Fixed.dda(640),
				YPosition = Fixed.dda(0),
				Kind = MirrorMode.Half
			},
			new LineSpec
			{
				IsBaseline = true,
				IsNetZone = true,
				XPosition = Fixed.dda(0),
				YPosition = Fixed.dda(640),
				ZPosition = Fixed.dda(-640),
				Kind = MirrorMode.None
			}
		}
	};

	[System.Flags]
	internal enum CourtFlags2
	{
		Forced = 1,
		Volley = 2,
	}

	private static int[] ShotCounters = new int[4];

	private static readonly string[] ScoreLabels = new string[]
	{
		"Forehand",
		"Backhand",
		"VolleyFH",
		"VolleyBH",
		"Smash"
	};

	private static readonly int[][] ShotThresholds = new int[][]
	{
		new int[]
		{
			90,
			3
		},
		new int[]
		{
			60,
			2
		},
		new int[]
		{
			0,
			1
		}
	};

	private static readonly Fixed[] ForehandFactors = new Fixed[]
	{
		Fixed.dda(1),
		FixedFactory.hiq,
		FixedFactory.dey(125)
	};

	private static readonly Fixed[] BackhandFactors = new Fixed[]
	{
		Fixed.dda(1),
		Fixed.dda(2),
		FixedFactory.dey(75)
	};

	private static readonly string[] CourtNames = new string[]
	{
		"Service1",
		"Service2"
	};

	private static readonly int[] Ranks = new int[2];

	private static readonly Fixed[] Scores = new Fixed[2];

	internal enum MirrorMode
	{
		None,
		Default,
		Full,
		Half,
		Variant4,
		Variant5,
		Variant6,
	}

	private static readonly int[][] RatingTable = ArrayUtil.cjx<int>(2, 18, true);

	/// <summary>
	/// Row names do not always match the ExportStats keys: Winners, AvrSpeed1st, ReturnPointWon and
	/// BreakvsGameBP stand where ExportStats writes Winner, Avr1stServeSpeed, PointWonOnReturn and
	/// GameWithBreakPoint.
	/// </summary>
	private static readonly CourtCell[] LayoutCells = new CourtCell[]
	{
		new CourtCell
		{
			Name = "1stServe",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqj,
			Other = CellNumber.bql
		},
		new CourtCell
		{
			Name = "Ace",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.bqr,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "DoubleFault",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.bqs,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "FastestServe",
			Mode = CourtCell.CellKind.Basic,
			Speed = true,
			Num = CellNumber.bqo,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "AvrSpeed1st",
			Mode = CourtCell.CellKind.Average,
			Speed = true,
			Num = CellNumber.bqp,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "AvrSpeed2nd",
			Mode = CourtCell.CellKind.Average,
			Speed = true,
			Num = CellNumber.bqq,
			Other = CellNumber.bqm
		},
		new CourtCell
		{
			Name = "Winners",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.bqt,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "ForcedErrors",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.bqu,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "Unforced",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.bqv,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "NetApproach",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqy,
			Other = CellNumber.bqz
		},
		new CourtCell
		{
			Name = "BreakPoint",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqw,
			Other = CellNumber.bqx
		},
		new CourtCell
		{
			Name = "TotalPoint",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.brc,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "ShortRallyWon",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = (CellNumber)(-24),
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "MediumRallyWon",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = (CellNumber)(-25),
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "LongRallyWon",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = (CellNumber)(-26),
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "RallyLength",
			Mode = CourtCell.CellKind.Length,
			Speed = false,
			Num = CellNumber.brq,
			Other = CellNumber.brr
		},
		new CourtCell
		{
			Name = "SetPointSaved",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.brk,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "MatchPointSaved",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.brl,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "Win1stServe",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqk,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "Win2ndServe",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqn,
			Other = CellNumber.bqm
		},
		new CourtCell
		{
			Name = "ReturnPointWon",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqj,
			Other = (CellNumber)(-3)
		},
		new CourtCell
		{
			Name = "ReturnWinner",
			Mode = CourtCell.CellKind.Basic,
			Speed = false,
			Num = CellNumber.brm,
			Other = CellNumber.bqj
		},
		new CourtCell
		{
			Name = "BreakvsGameBP",
			Mode = CourtCell.CellKind.Percent,
			Speed = false,
			Num = CellNumber.bqw,
			Other = CellNumber.brn
		}
	};

	private static Fixed DefaultMargin = FixedFactory.dey(33);

	private static readonly float[] Limits = new float[2];

	/// <summary>
	/// Matches the 640 by 480 extent that ProjectToScreen maps viewport points into.
	/// </summary>
	private static Rect2 CourtRect = new Rect2(0f, 0f, 640f, 480f);

	private static Rect2 FarView = new Rect2(740f, 480f, -100f, 0f);

	private static readonly Sign2 Accumulator = new Sign2();

	/// <summary>
	/// UpdateScoreText drops these characters from a name when it has to cut the name short.
	/// </summary>
	private static string BracketChars = "[]()";

	internal class TextureSwapper
	{
		internal TextureSwapper()
		{
		}

		/// <summary>
		/// The first call captures the target's current main texture as BaseTexture, and every
		/// override path is built from that texture's name, so one swapper should serve one target.
		/// A texture is loaded only when the configured name changes. Because the initial
		/// CurrentName is not null, even a first call with no configured name loads fallbackName.
		/// </summary>
		internal void Set(CObject3D target, string section, string key, string fallbackName = null)
		{
			if (BaseTexture == null)
			{
				BaseTexture = target.Material.mainTexture;
			}
			string textureName = ConfigStore.Config.emz(section, key, (string)null);
			if (textureName != CurrentName)
			{
				bool configured = true;
				// Frees the previous override with the cache mode it was loaded with, before a new
				// one replaces it.
				ConfigStore.Free(ref OverrideTexture, UseCache);
				CurrentName = textureName;
				if (textureName == null)
				{
					textureName = fallbackName;
					configured = false;
				}
				if (textureName != null)
				{
					// The path is Models/Textures/<name>/ plus FileUtil.eiu of the base texture
					// name, and configured is false when fallbackName is used. UseCache is
					// captured right after loading so that the later Free call matches it.
					OverrideTexture = FileUtil.ehd("Models/Textures/" + textureName + "/" + FileUtil.eiu(BaseTexture.name), configured, true, true, true);
					UseCache = FileUtil.ixv;
				}
			}
			// With no override loaded, the target gets its captured base texture back.
			target.Material.mainTexture = OverrideTexture ?? BaseTexture;
		}

		internal void Release()
		{
			BaseTexture = null;
			ConfigStore.Free(ref OverrideTexture, UseCache);
			CurrentName = null;
		}

		internal Texture BaseTexture;

		internal Texture2D OverrideTexture;

		internal bool UseCache;

		internal string CurrentName = "<NotInitialized>";
	}

	internal class Zone
	{
		internal Zone()
		{
		}

		/// <summary>
		/// Clears only CurrentValue; MinValue and MaxValue keep their values.
		/// </summary>
		internal void Reset3()
		{
			CurrentValue = 0;
		}

		internal int MinValue;

		internal int MaxValue;

		internal int CurrentValue;
	}

	internal class LineSpec
	{
		internal LineSpec()
		{
		}

		internal bool IsBaseline;

		internal bool IsSideline;

		internal bool IsNetZone;

		internal int Bounces;

		internal Fixed XPosition;

		internal Fixed YPosition;

		internal Fixed ZPosition;

		/// <summary>
		/// These two defaults differ from the zero values of their types, so table entries that
		/// omit Hits or Kind get -1 and MirrorMode.Default, not 0 and None.
		/// </summary>
		internal int Hits = -1;

		internal MirrorMode Kind = MirrorMode.Default;
	}

	/// <summary>
	/// The loop runs once unless CameraMode is SecondServe, in which case it updates
	/// CourtCameras[0] and [1]. NextServeState is set before each camera update, to SecondServe for
	/// index 0 and FirstServe for index 1, so it ends as FirstServe. In Finished mode it becomes
	/// Finished, and in FirstServe mode it is left unchanged.
	/// </summary>
	internal void UpdateCourt()
	{
		for (int i = 0; i < 2; i++)
		{
			OverviewCamera camera;
			if (CameraMode == CameraMode2.Finished)
			{
				camera = CGameTe.MainCamera;
				NextServeState = CameraMode2.Finished;
			}
			else if (CameraMode == CameraMode2.SecondServe)
			{
				camera = CGameTe.CourtCameras[i];
				NextServeState = (i == 0) ? CameraMode2.SecondServe : CameraMode2.FirstServe;
			}
			else
			{
				camera = CGameTe.MainCamera;
			}
			camera.Update(CGameTe.InterpolationAlpha, true);
			if (CameraMode != CameraMode2.SecondServe)
			{
				break;
			}
		}
		Stadium.ForceSunInBack(false);
		// The boards get the speed in mph or km/h as MphEntry selects, and the clock text with or
		// without its colon as ColonVisible selects. UpdateClock turns ColonVisible on for the
		// first half of each second, so the colon blinks.
		CStadiumDesc cstadiumDesc = (Stadium.Mode4 == MatchType.brw) ? Stadium.Desc : Stadium.BoardsDesc;
		if (cstadiumDesc != null)
		{
			bool useMph = CGameTe.MphEntry.cmf();
			int speed = useMph ? CGameTe.SpeedMphEntry.cme() : CGameTe.SpeedKmhEntry.cme();
			cstadiumDesc.UpdateBoards(speed, useMph, ColonVisible ? ClockTextNoColon : ClockText);
		}
		// All four Players slots are read, so all must be set; those whose Profile.Soul equals
		// dq.dgc are skipped.
		for (int j = 0; j < 4; j++)
		{
			PlayerController player = Players[j];
			if (player.Profile.Soul != dq.dgc)
			{
				player.UpdateViewAngle(-1, true);
				player.UpdateMarkerPosition(false);
			}
		}
		Ball2.UpdateCamera();
		Ball2.Draw();
		// When this block is skipped, SharedObject is not touched, so the last aim piece shown
		// keeps its active state.
		if (AimController.Aiming != AimMode.dpn && GameSettings.m_DemoMode != DemoMode.dae)
		{
			Vector3 pos;
			// With a nonzero Radius, x is half the sum of Position.x and
			// FixedFactory.dfi(BaseStep) times Radius; with a zero Radius it is Position.x as it
			// stands.
			pos.x = ((AimController.Radius != 0f) ? ((float)(AimController.Position.x.dde() + FixedFactory.dfi(BaseStep) * (double)AimController.Radius) * 0.5f) : ((float)AimController.Position.x.dde()));
			pos.y = (float)AimController.Position.y.dde();
			pos.z = (float)AimController.Position.d.dde() + AngleFactorHigh;
			AimController.Body.SetPosition(pos);
			// dpo aiming gets blue with alpha 0.5; every other aiming mode gets purple with alpha
			// 0.88.
			Color color = (AimController.Aiming == AimMode.dpo) ? new Color(0.25f, 0.25f, 1f, 0.5f) : new Color(0.5f, 0.25f, 1f, 0.88f);
			AimController.Material.color = color;
			CObject3D cObject3D = null;
			// Only dpp mode shows a piece: the Arrow when StrikeY is beyond 75 either way,
			// otherwise the Center, moved by StrikeY along y. Example: StrikeY 100 gives the Arrow
			// turned 180 degrees about y, while StrikeY -40 gives the Center 40 units lower with
			// its rotation left as it was.
			if (AimController.Aiming == AimMode.dpp)
			{
				bool flag = Mathf.Abs(AimController.StrikeY) > 75f;
				cObject3D = (flag ? AimController.Arrow : AimController.Center);
				pos.y += AimController.StrikeY;
				cObject3D.SetPosition(pos);
				if (flag)
				{
					cObject3D.Transform.localEulerAngles = new Vector3(0f, (AimController.StrikeY > 0f) ? 180f : 0f, 0f);
				}
			}
			// The active piece changes only when the choice changes: the new piece is turned on
			// and the old one off. In modes other than dpp the choice is null, so the previous
			// piece is hidden.
			if (cObject3D != SharedObject)
			{
				if (cObject3D != null)
				{
					cObject3D.SetActive(true);
				}
				if (SharedObject != null)
				{
					SharedObject.SetActive(false);
				}
				SharedObject = cObject3D;
			}
		}
	}

	/// <summary>
	/// Maps viewport coordinates to a 480-high screen centred on (320, 240), widening x by the
	/// camera aspect and flipping y so that the top is 0. Example: viewport (0.5, 0.5) gives (320,
	/// 240); with aspect 4/3, viewport x 1 gives 640, and viewport y 1 gives 0. The return value is
	/// ProjectPoint's depth.
	/// </summary>
	internal float ProjectToScreen(OverviewCamera camera, float x, float y, float height, out float screenX, out float screenY)
	{
		float result = ProjectPoint(camera, x, y, height, out screenX, out screenY, false);
		screenX = (screenX - 0.5f) * 480f * camera.Aspect + 320f;
		screenY = (0.5f - screenY) * 480f + 240f;
		return result;
	}

	public float ProjectPoint(OverviewCamera camera, float x, float y, float height, out float screenX, out float screenY, bool inPixels = false)
	{
		// Court x and y become Unity x and z, with height as Unity y, all scaled by 0.01: court
		// point (1189, 0) at height 100 becomes world (11.89, 1, 0).
		Vector3 worldPoint = new Vector3(x, height, y) * 0.01f;
		// In pixel mode the screen point goes through RectUtil into menu coordinates; otherwise
		// the 0-to-1 viewport point is returned. Either way the return value is the depth, which
		// is negative for a point behind the camera.
		if (inPixels)
		{
			Vector3 vector = camera.ViewCamera.WorldToScreenPoint(worldPoint);
			screenX = RectUtil.ScreenToMenuX(vector.x);
			screenY = RectUtil.ScreenToMenuY(vector.y);
			return vector.z;
		}
		Vector3 vector2 = camera.ViewCamera.WorldToViewportPoint(worldPoint);
		screenX = vector2.x;
		screenY = vector2.y;
		return vector2.z;
	}

	/// <summary>
	/// Treats the timer as milliseconds. ExtraSeconds are added when SimulMatchTimeEntry is set,
	/// and while the replay system records, a frame offset from ReplayPosEntry, SnapshotCount and
	/// Capacity is added through m_SecondByFrame.
	/// </summary>
	internal void UpdateClock()
	{
		int num = CGameTe.MatchTimer.dcm();
		if (CGameTe.SimulMatchTimeEntry.cmf())
		{
			num += ExtraSeconds * 1000;
		}
		if (CGameTe.ReplaySystem.IsRecording)
		{
			int num2 = (int)(CGameTe.ReplayPosEntry.cmc() * (CGameTe.ReplaySystem.SnapshotCount - 2) - CGameTe.ReplaySystem.Capacity);
			num += (int)((float)num2 * GameSettings.m_SecondByFrame * 1000f);
		}
		// The colon shows during the first 500 of every 1000 when ClockEnabled is set.
		ColonVisible = (ClockEnabled && num % 1000 < 500);
		num /= 60000;
		// CurrentCourtIndex caches the last minute count, so the text is rebuilt only when the
		// minute changes. The format is one hour character, a colon and two minute digits, so 125
		// minutes gives "2:05". ClockTextNoColon swaps the colon for a space, so both texts have
		// the same length.
		if (num != CurrentCourtIndex)
		{
			CurrentCourtIndex = num;
			ClockText = ((char)(num / 60 + 48)).ToString();
			ClockText += ":";
			ClockText += ((char)(num / 10 % 6 + 48)).ToString();
			ClockText += ((char)(num / 1 % 10 + 48)).ToString();
			ClockTextNoColon = ClockText.Replace(':', ' ');
		}
	}

	internal void UpdateScoreText(ScriptHost.ScriptCall call)
	{
		string format = call.hso.dmw(1);
		string result = string.Empty;
		int slot = call.hso.dmp(0);
		// Binary minus binds tighter than &, so side is (slot - 1) & 1: slots 1 and 11 give side
		// 0, and slots 2 and 12 give side 1. Likewise, >= binds tighter than ^ in the test below.
		int side = slot - 1 & 1;
		bool bothPlayers = this.FlagsPerPlayer[side];
		// Slots of 30 and above are shown only for sides with both players set, and then they
		// print just one name. Below 30, slots under 10 name a side of one player, and 10 and above
		// a side of two (the XOR).
		if (slot >= 30)
		{
			if (!bothPlayers)
			{
				return;
			}
			bothPlayers = false;
		}
		else if (slot >= 10 ^ bothPlayers)
		{
			return;
		}
		int member = 0;
		// Member 0 reads Players[side] and member 1 reads Players[side + 2], and their texts are
		// joined by " / ".
		while (member < (bothPlayers ? 2 : 1))
		{
			int namePos = 0;
			int i = 0;
			while (i < format.Length)
			{
				CPlayerBnk bank = this.Players[side + member * 2].Bank;
				string source = bank.Name;
				int nextWord = -1;
				int tokenStart = i;
				char token = format[i++];
				int available;
				// ORing with a space folds the token letter to lower case, so 'l', 's' and 't'
				// (108, 115, 116) match in either case, and an upper-case token runs each copied
				// character through ConfigStore.ecf. 'l' takes Name from NameSplitIndex, past its
				// spaces, to the end. 's' and 't' take this side's PlayerInitials and PlayerNames
				// whole. Any other letter takes one word of Name before NameSplitIndex at a time.
				switch (token | ' ')
				{
				case 108:
				{
					source = bank.Name;
					namePos = bank.NameSplitIndex;
					while (namePos < source.Length && source[namePos] == ' ')
					{
						namePos++;
					}
					available = bank.Name.Length - namePos;
					break;
				}
				case 115:
				{
					source = this.PlayerInitials[side];
					namePos = 0;
					available = source.Length - namePos;
					break;
				}
				case 116:
				{
					source = this.PlayerNames[side];
					namePos = 0;
					available = source.Length - namePos;
					break;
				}
				// namePos carries over from the previous token or word. The scan stops at the
				// first space, and nextWord marks where the following word starts, so the same
				// token is replayed for that word.
				default:
				{
					source = bank.Name;
					available = bank.NameSplitIndex - namePos;
					int j = namePos;
					while (j < bank.NameSplitIndex)
					{
						if (source[j] == ' ')
						{
							available = j - namePos;
							j++;
							while (j < bank.NameSplitIndex)
							{
								if (source[j] != ' ')
								{
									nextWord = j;
									break;
								}
								j++;
							}
							break;
						}
						j++;
					}
					break;
				}
				}
				// The digits after the token are skipped here, and the copy limit comes from
				// ConfigStore.ebv at that position. A limit of 0 copies the whole part, and a '.'
				// after the digits turns on abbreviation.
				int maxChars = ConfigStore.ebv(format, i);
				while (i < format.Length && format[i] >= '0' && format[i] <= '9')
				{
					i++;
				}
				bool abbreviate = false;
				if (ConfigStore.eax(format, i) == '.')
				{
					abbreviate = true;
					i++;
				}
				int count = 0;
				// When the limit cuts a part short, characters in BracketChars are left out but
				// still count toward the limit.
				while ((count < maxChars || maxChars == 0) && count < available)
				{
					char c = source[namePos++];
					if (maxChars >= available || BracketChars.IndexOf(c) < 0)
					{
						if ((token & ' ') == '\0')
						{
							c = ConfigStore.ecf(c);
						}
						result += c.ToString();
					}
					count++;
				}
				// Example with Name "Ana Maria Silva", NameSplitIndex 9 and a word token: with no
				// limit and no '.', the words give "Ana Maria"; with a limit of 1 and '.', they
				// give "AM.". The '.' is added only after the last word, and only when that word
				// was cut short.
				if (nextWord >= 0)
				{
					i = tokenStart;
					namePos = nextWord;
					if (!abbreviate)
					{
						result += " ";
					}
				}
				else
				{
					if (abbreviate)
					{
						if (count < available && result.Length > 0)
						{
							result += ".";
						}
						else if (result.Length > 0)
						{
							result += " ";
						}
					}
					// Spaces in the format after a part are copied into the result one for one.
					while (i < format.Length && format[i] == ' ')
					{
						i++;
						result += " ";
					}
				}
			}
			if (bothPlayers && member == 0)
			{
				result += " / ";
			}
			member++;
		}
		// Reached only when the slot matched; the early returns above skip this call.
		call.hso.dmx(result, -1, false);
	}
}
