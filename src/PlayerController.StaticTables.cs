internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Runs once, before the first use of any PlayerController static member or the first instance,
	/// and fills every shared lookup table below. Assignments run top to bottom, so a value built
	/// from another static must come after it. MinPower is built from SmoothFactor, and ClampMax
	/// and the two Ramp values are built from ClampMin. An exception thrown here, such as a write
	/// past an array's end, surfaces as a TypeInitializationException and leaves the whole type
	/// unusable for the rest of the process.
	/// </summary>
	static PlayerController()
	{
		// Has 25 entries, the same count as the stroke block of AnimNames: 11 base clips, 6 Slide
		// and 8 Stretch. Read against those names, each stroke family keeps one value: bjy for the
		// forehand variants, bjz for the backhands, bkd for the two smashes, bkc for service, and
		// bka and bkb for the two volleys. Slide and Stretch repeat the base values.
		PlayerController.BoneRigs = new Limb[]
		{
			Limb.bjy,
			Limb.bjy,
			Limb.bjy,
			Limb.bjz,
			Limb.bjz,
			Limb.bjz,
			Limb.bkd,
			Limb.bkd,
			Limb.bkc,
			Limb.bka,
			Limb.bkb,
			Limb.bjy,
			Limb.bjy,
			Limb.bjy,
			Limb.bjz,
			Limb.bjz,
			Limb.bjz,
			Limb.bjy,
			Limb.bjy,
			Limb.bjy,
			Limb.bjz,
			Limb.bjz,
			Limb.bjz,
			Limb.bka,
			Limb.bkb
		};
		// Its first 25 entries follow BoneRigs, with fwb in place of bjy and fwc in place of bkc.
		// Two more entries, fwb and fwd at indices 25 and 26, make it 27 long against BoneRigs'
		// 25.
		PlayerController.BoneIndexTable = new HitSource[]
		{
			HitSource.fwb,
			HitSource.fwb,
			HitSource.fwb,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.bkd,
			HitSource.bkd,
			HitSource.fwc,
			HitSource.bka,
			HitSource.bkb,
			HitSource.fwb,
			HitSource.fwb,
			HitSource.fwb,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.fwb,
			HitSource.fwb,
			HitSource.fwb,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.bjz,
			HitSource.bka,
			HitSource.bkb,
			HitSource.fwb,
			HitSource.fwd
		};
		// Seven names. RallyLengths, LobTimes, ServeTimes, VolleyTimes and ServeSpeeds below have
		// the same count, and so does each OffsetTable row.
		PlayerController.ShotNames = new string[]
		{
			"Forehand",
			"Backhand",
			"VolleyFH",
			"VolleyBH",
			"Service",
			"Smash",
			"Form"
		};
		// Nine entries. Nine is also the length of ForceOffsets, StyleOffsetA and B,
		// ShotCooldowns, BounceHeights, ComboCounts, HitWindows and HitWindowsAlt, ShotGroups,
		// Durations, Priorities, Deltas, Thresholds, Orders, styleScales, styleOffsets,
		// BodyWeights and BoostCurves, and the row count of ShotCurveA and B. When changing the
		// length of one of them, check the others.
		PlayerController.ForceScales = new int[]
		{
			PlayerController.MaxSpeed,
			PlayerController.MaxSpeed,
			PlayerController.BaseSpeed,
			100,
			PlayerController.HalfRange,
			PlayerController.HalfRange,
			200,
			125,
			225
		};
		// Same length as ForceScales. It matches ForceScales at indices 2, 3, 4, 6 and 7
		// (BaseSpeed, 100, HalfRange, 200, 125) and differs at the rest. For example, index 1 is
		// 175 here against MaxSpeed there, and index 8 is 200 against 225.
		PlayerController.ForceOffsets = new int[]
		{
			200,
			175,
			PlayerController.BaseSpeed,
			100,
			PlayerController.HalfRange,
			PlayerController.MaxSpeed,
			200,
			125,
			200
		};
		// Scalar tunings are converted once through FixedFactory.dey and stored as Fixed, so
		// readers take them as they are. SweetSpotMin follows the MaxSpeed constant and
		// StretchLimit follows AnimOffset, so editing those constants moves these values too.
		PlayerController.SweetSpotMin = FixedFactory.dey(PlayerController.MaxSpeed);
		PlayerController.SweetSpotMax = FixedFactory.dey(5);
		PlayerController.SweetSpotBonus = FixedFactory.dey(100);
		PlayerController.HitRangeBackhand = FixedFactory.dey(100);
		PlayerController.SpeedBonus = FixedFactory.dey(85);
		PlayerController.SmashRange = FixedFactory.dey(125);
		PlayerController.ServeRange = FixedFactory.dey(90);
		PlayerController.StretchLimit = FixedFactory.dey(PlayerController.AnimOffset);
		// Both arrays begin with every element at its default value, and nothing in this
		// constructor writes into them. SkillCurves is 43 long, one more than each of the 42-entry
		// weight lists that follow.
		PlayerController.PlayerSlots = new Fixed[PlayerController.ShortRange];
		PlayerController.SkillCurves = new Fixed[43];
		// 42 entries, each built with dda(0), dda(1) or dey(FrictionDamp). The dey entries sit at
		// indices 0, 3 and 6, and the last seven entries (35 to 41) are all dda(0).
		PlayerController.ForehandWeights = new Fixed[]
		{
			FixedFactory.dey(PlayerController.FrictionDamp),
			Fixed.dda(1),
			Fixed.dda(1),
			FixedFactory.dey(PlayerController.FrictionDamp),
			Fixed.dda(1),
			Fixed.dda(1),
			FixedFactory.dey(PlayerController.FrictionDamp),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0)
		};
		// Same 42-entry shape as ForehandWeights, but its dey entries use HalfRange. They sit at
		// indices 0, 3, 19, 21, 22, 27, 28 and 30 to 34. Indices 6 to 8 are dda(0) here, where the
		// forehand list has a dey entry followed by two dda(1). The last seven entries are again
		// dda(0).
		PlayerController.BackhandWeights = new Fixed[]
		{
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(1),
			Fixed.dda(1),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(0),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(0),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(0),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0)
		};
		// Also 42 entries, with dey(HalfRange) only at indices 0, 3 and 28. Indices 4 to 21 are
		// all dda(1). All three weight lists share dey entries at 0 and 3 and end with seven
		// dda(0).
		PlayerController.ServeWeights = new Fixed[]
		{
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(1),
			Fixed.dda(1),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			FixedFactory.dey(PlayerController.HalfRange),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(1),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0),
			Fixed.dda(0)
		};
		// These are single objects held in static fields, so every PlayerController reads and
		// writes the same PlayerState and BallState3 instances. A change made through one
		// controller is visible to all the others.
		PlayerController.ActiveBody = new PlayerState();
		PlayerController.PlayerRight = new PlayerState();
		PlayerController.LastSeed = new BallState3();
		// Twelve labels: ten states, then "--Max--" at index 10 and "None" at index 11. The number
		// of real states therefore equals the index of "--Max--".
		PlayerController.StateNames = new string[]
		{
			"ShortStrike",
			"Normal",
			"TopSpin",
			"ShortAcceleration",
			"Acceleration",
			"AttackLob",
			"DropShot",
			"Slice",
			"DefenseLob",
			"SafeStrike",
			"--Max--",
			"None"
		};
		// The array is filled in a local and published to ShotInputs only once complete, so the
		// static field never holds a half-filled table. Its length is ShortRange and the writes
		// below use indices 0 to 9, so ShortRange must be at least 10 or this constructor throws.
		ControlInput[] inputs = new ControlInput[PlayerController.ShortRange];
		// The layout is three entries per button. Buttons 1, 2 and 3 each take Axe 0, -1 and +1 in
		// that order, so the index is (Button - 1) * 3 plus 0, 1 or 2. For example, Button 2 with
		// Axe -1 lands at index 3 + 1 = 4.
		inputs[0] = new ControlInput
		{
			Button = 1,
			Axe = 0
		};
		inputs[1] = new ControlInput
		{
			Button = 1,
			Axe = -1
		};
		inputs[2] = new ControlInput
		{
			Button = 1,
			Axe = 1
		};
		inputs[3] = new ControlInput
		{
			Button = 2,
			Axe = 0
		};
		inputs[4] = new ControlInput
		{
			Button = 2,
			Axe = -1
		};
		inputs[5] = new ControlInput
		{
			Button = 2,
			Axe = 1
		};
		inputs[6] = new ControlInput
		{
			Button = 3,
			Axe = 0
		};
		inputs[7] = new ControlInput
		{
			Button = 3,
			Axe = -1
		};
		inputs[8] = new ControlInput
		{
			Button = 3,
			Axe = 1
		};
		// The tenth entry breaks the pattern: Button 0 with Axe 2, outside the -1 to +1 range used
		// by the nine before it.
		inputs[9] = new ControlInput
		{
			Button = 0,
			Axe = 2
		};
		PlayerController.ShotInputs = inputs;
		// 25 rows of three decimal strings, the same count as the stroke block of AnimNames. The
		// values are stored as text with '.' as the decimal separator, so whatever turns them into
		// numbers has to read that separator.
		PlayerController.ServiceHitBaseData = new string[][]
		{
			new string[]
			{
				"-60.44",
				"-27.79",
				"110.11"
			},
			new string[]
			{
				"-37.91",
				"-16.03",
				"103.49"
			},
			new string[]
			{
				"-64.52",
				"-23.69",
				"96.82"
			},
			new string[]
			{
				"35.13",
				"-25.68",
				"88.16"
			},
			new string[]
			{
				"23.73",
				"-47.56",
				"95.03"
			},
			new string[]
			{
				"39.74",
				"-39.79",
				"91.89"
			},
			new string[]
			{
				"0.21",
				"18.08",
				"236.28"
			},
			new string[]
			{
				"35.08",
				"10.58",
				"224.31"
			},
			new string[]
			{
				"-30.54",
				"-3.77",
				"225.94"
			},
			new string[]
			{
				"-66.37",
				"-18.48",
				"99.49"
			},
			new string[]
			{
				"59.28",
				"-12.82",
				"93.41"
			},
			new string[]
			{
				"-64.38",
				"-25.69",
				"77"
			},
			new string[]
			{
				"-36.33",
				"-17.96",
				"66.13"
			},
			new string[]
			{
				"-68.47",
				"-24.94",
				"78.5"
			},
			new string[]
			{
				"56",
				"-16.49",
				"55.45"
			},
			new string[]
			{
				"31.67",
				"-28.77",
				"61.9"
			},
			new string[]
			{
				"56.12",
				"-33.53",
				"62.75"
			},
			new string[]
			{
				"-92.04",
				"-4.78",
				"117.37"
			},
			new string[]
			{
				"-5.97",
				"-28.35",
				"93.5"
			},
			new string[]
			{
				"-6.08",
				"-28.97",
				"87.24"
			},
			new string[]
			{
				"76.2",
				"-30.36",
				"104.52"
			},
			new string[]
			{
				"-5.38",
				"-28.35",
				"88.6"
			},
			new string[]
			{
				"-6.08",
				"-28.97",
				"88.56"
			},
			new string[]
			{
				"-5.97",
				"-27.52",
				"87.2"
			},
			new string[]
			{
				"-5.97",
				"-27.52",
				"88.16"
			}
		};
		// Same row count as ServiceHitBaseData. The rows are close to unit length: (-0.97, 0.18,
		// -0.14) gives 0.9409 + 0.0324 + 0.0196 = 0.9929, which is near 1 after two-decimal
		// rounding.
		PlayerController.ServiceHitDirData = new string[][]
		{
			new string[]
			{
				"-0.97",
				"0.18",
				"-0.14"
			},
			new string[]
			{
				"-0.99",
				"0.16",
				"-0.06"
			},
			new string[]
			{
				"-0.98",
				"0.11",
				"-0.18"
			},
			new string[]
			{
				"0.98",
				"-0.17",
				"0.08"
			},
			new string[]
			{
				"0.98",
				"-0.16",
				"0.12"
			},
			new string[]
			{
				"0.95",
				"-0.19",
				"0.26"
			},
			new string[]
			{
				"0.13",
				"0.05",
				"0.99"
			},
			new string[]
			{
				"0.19",
				"-0.05",
				"0.98"
			},
			new string[]
			{
				"0.03",
				"0",
				"1"
			},
			new string[]
			{
				"-0.99",
				"0.11",
				"0.08"
			},
			new string[]
			{
				"0.97",
				"-0.12",
				"0.21"
			},
			new string[]
			{
				"-0.99",
				"0.06",
				"0.13"
			},
			new string[]
			{
				"-0.99",
				"0.03",
				"-0.1"
			},
			new string[]
			{
				"-0.99",
				"0.1",
				"0"
			},
			new string[]
			{
				"0.99",
				"0.05",
				"-0.1"
			},
			new string[]
			{
				"0.99",
				"0.01",
				"0.11"
			},
			new string[]
			{
				"1",
				"-0.02",
				"0.01"
			},
			new string[]
			{
				"-1",
				"0.06",
				"-0.04"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.12"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			},
			new string[]
			{
				"0.99",
				"0.03",
				"-0.15"
			},
			new string[]
			{
				"0.5",
				"-0.82",
				"0.27"
			},
			new string[]
			{
				"0.5",
				"-0.82",
				"0.27"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			}
		};
		// Holds the same 25 rows as ServiceHitBaseData, but in separately allocated arrays, so
		// editing an element of one table never changes the other.
		PlayerController.ServiceReturnBaseData = new string[][]
		{
			new string[]
			{
				"-60.44",
				"-27.79",
				"110.11"
			},
			new string[]
			{
				"-37.91",
				"-16.03",
				"103.49"
			},
			new string[]
			{
				"-64.52",
				"-23.69",
				"96.82"
			},
			new string[]
			{
				"35.13",
				"-25.68",
				"88.16"
			},
			new string[]
			{
				"23.73",
				"-47.56",
				"95.03"
			},
			new string[]
			{
				"39.74",
				"-39.79",
				"91.89"
			},
			new string[]
			{
				"0.21",
				"18.08",
				"236.28"
			},
			new string[]
			{
				"35.08",
				"10.58",
				"224.31"
			},
			new string[]
			{
				"-30.54",
				"-3.77",
				"225.94"
			},
			new string[]
			{
				"-66.37",
				"-18.48",
				"99.49"
			},
			new string[]
			{
				"59.28",
				"-12.82",
				"93.41"
			},
			new string[]
			{
				"-64.38",
				"-25.69",
				"77"
			},
			new string[]
			{
				"-36.33",
				"-17.96",
				"66.13"
			},
			new string[]
			{
				"-68.47",
				"-24.94",
				"78.5"
			},
			new string[]
			{
				"56",
				"-16.49",
				"55.45"
			},
			new string[]
			{
				"31.67",
				"-28.77",
				"61.9"
			},
			new string[]
			{
				"56.12",
				"-33.53",
				"62.75"
			},
			new string[]
			{
				"-92.04",
				"-4.78",
				"117.37"
			},
			new string[]
			{
				"-5.97",
				"-28.35",
				"93.5"
			},
			new string[]
			{
				"-6.08",
				"-28.97",
				"87.24"
			},
			new string[]
			{
				"76.2",
				"-30.36",
				"104.52"
			},
			new string[]
			{
				"-5.38",
				"-28.35",
				"88.6"
			},
			new string[]
			{
				"-6.08",
				"-28.97",
				"88.56"
			},
			new string[]
			{
				"-5.97",
				"-27.52",
				"87.2"
			},
			new string[]
			{
				"-5.97",
				"-27.52",
				"88.16"
			}
		};
		// Again a separate set of arrays, with the same rows as ServiceHitDirData.
		PlayerController.ServiceReturnDirData = new string[][]
		{
			new string[]
			{
				"-0.97",
				"0.18",
				"-0.14"
			},
			new string[]
			{
				"-0.99",
				"0.16",
				"-0.06"
			},
			new string[]
			{
				"-0.98",
				"0.11",
				"-0.18"
			},
			new string[]
			{
				"0.98",
				"-0.17",
				"0.08"
			},
			new string[]
			{
				"0.98",
				"-0.16",
				"0.12"
			},
			new string[]
			{
				"0.95",
				"-0.19",
				"0.26"
			},
			new string[]
			{
				"0.13",
				"0.05",
				"0.99"
			},
			new string[]
			{
				"0.19",
				"-0.05",
				"0.98"
			},
			new string[]
			{
				"0.03",
				"0",
				"1"
			},
			new string[]
			{
				"-0.99",
				"0.11",
				"0.08"
			},
			new string[]
			{
				"0.97",
				"-0.12",
				"0.21"
			},
			new string[]
			{
				"-0.99",
				"0.06",
				"0.13"
			},
			new string[]
			{
				"-0.99",
				"0.03",
				"-0.1"
			},
			new string[]
			{
				"-0.99",
				"0.1",
				"0"
			},
			new string[]
			{
				"0.99",
				"0.05",
				"-0.1"
			},
			new string[]
			{
				"0.99",
				"0.01",
				"0.11"
			},
			new string[]
			{
				"1",
				"-0.02",
				"0.01"
			},
			new string[]
			{
				"-1",
				"0.06",
				"-0.04"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.12"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			},
			new string[]
			{
				"0.99",
				"0.03",
				"-0.15"
			},
			new string[]
			{
				"0.5",
				"-0.82",
				"0.27"
			},
			new string[]
			{
				"0.5",
				"-0.82",
				"0.27"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			},
			new string[]
			{
				"0.52",
				"-0.85",
				"0.1"
			}
		};
		// Two independent AnimState objects held in static fields and shared by every controller
		// instance.
		PlayerController.SavedLeftSettings = new AnimState();
		PlayerController.SavedRightSettings = new AnimState();
		// 82 names in fixed blocks. Indices 0 to 24 are the stroke clips. Indices 25 to 49 hold
		// their "_Acc" versions at offset +25, with null where a variant has none: each Slice
		// variant and Service, which is index 33. Indices 50 to 68 are waiting, movement, idle and
		// reaction clips, and 69 to 81 are judge and crowd clips. AnimEntries and AnimLists have
		// only 69 slots, covering indices 0 to 68.
		PlayerController.AnimNames = new string[]
		{
			"Forehand",
			"Forehand-2H",
			"Forehand-Slice",
			"Backhand-1H",
			"Backhand-2H",
			"Backhand-Slice",
			"Smash",
			"SmashBH",
			"Service",
			"VolleyFH",
			"VolleyBH",
			"Slide-Forehand",
			"Slide-Forehand-2H",
			"Slide-Forehand-Slice",
			"Slide-Backhand-1H",
			"Slide-Backhand-2H",
			"Slide-Backhand-Slice",
			"Stretch-Forehand",
			"Stretch-Forehand-2H",
			"Stretch-Forehand-Slice",
			"Stretch-Backhand-1H",
			"Stretch-Backhand-2H",
			"Stretch-Backhand-Slice",
			"Stretch-VolleyFH",
			"Stretch-VolleyBH",
			"Forehand_Acc",
			"Forehand-2H_Acc",
			null,
			"Backhand-1H_Acc",
			"Backhand-2H_Acc",
			null,
			"Smash_Acc",
			"SmashBH_Acc",
			null,
			"VolleyFH_Acc",
			"VolleyBH_Acc",
			"Slide-Forehand_Acc",
			"Slide-Forehand-2H_Acc",
			null,
			"Slide-Backhand-1H_Acc",
			"Slide-Backhand-2H_Acc",
			null,
			"Stretch-Forehand_Acc",
			"Stretch-Forehand-2H_Acc",
			null,
			"Stretch-Backhand-1H_Acc",
			"Stretch-Backhand-2H_Acc",
			null,
			"Stretch-VolleyFH_Acc",
			"Stretch-VolleyBH_Acc",
			"Waiting",
			"ServiceWaiting",
			"ReturnWaiting",
			"ReturnWaiting&FlipR",
			"MoveLeft",
			"MoveRight",
			"MoveForward",
			"MoveBackward",
			"Idle",
			"ThrowRacquet",
			"HitRacket",
			"Stupid",
			"Applause",
			"RagingFist",
			"CheerFist",
			"CheerJump",
			"Sorry",
			"Victory",
			"VictoryGreat",
			"JudgeDown",
			"JudgeGoDown",
			"JudgeGoUp",
			"JudgeIn",
			"JudgeOutLeft",
			"JudgeOutRight",
			"JudgeChairGoDown",
			"JudgeChairGoUp",
			"JudgeChairIn",
			"JudgeChairOutLeft",
			"JudgeChairOutRight",
			"CrowdApplause",
			"CrowdIdle"
		};
		// 50 flags, the length of the stroke and "_Acc" blocks of AnimNames together. Read against
		// those names, true falls exactly on the twelve "-2H" clips. For example, index 1 is
		// Forehand-2H and index 26 is Forehand-2H_Acc.
		PlayerController.IsShotEnabled = new bool[]
		{
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			true,
			false,
			false,
			false
		};
		// 25 flags for the stroke block. True sits at 18, 19 and 21 to 24, which are six of the
		// eight Stretch clips. Stretch-Forehand (17) and Stretch-Backhand-1H (20) stay false.
		PlayerController.IsAnimUnused = new bool[]
		{
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			false,
			true,
			true,
			false,
			true,
			true,
			true,
			true
		};
		// Read against the stroke names, Level1 to Level6 follow the six ground-stroke variants in
		// order in both the base and Slide blocks. Smash, service and volley clips get None. In
		// the Stretch block only the 2H and Slice variants get a level, so Stretch-Forehand (17)
		// and Stretch-Backhand-1H (20) are None.
		PlayerController.ShotTypes = new PlayerController.AnimEventKind[]
		{
			PlayerController.AnimEventKind.Level1,
			PlayerController.AnimEventKind.Level2,
			PlayerController.AnimEventKind.Level3,
			PlayerController.AnimEventKind.Level4,
			PlayerController.AnimEventKind.Level5,
			PlayerController.AnimEventKind.Level6,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.Level1,
			PlayerController.AnimEventKind.Level2,
			PlayerController.AnimEventKind.Level3,
			PlayerController.AnimEventKind.Level4,
			PlayerController.AnimEventKind.Level5,
			PlayerController.AnimEventKind.Level6,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.Level2,
			PlayerController.AnimEventKind.Level3,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.Level5,
			PlayerController.AnimEventKind.Level6,
			PlayerController.AnimEventKind.None,
			PlayerController.AnimEventKind.None
		};
		// 69 records, one per AnimNames index from 0 to 68. Some slots are written through named
		// constants: ShortRange, BodyRadius, BlendMedium, AnchorIndex, AnimOffset, FrictionDamp,
		// ArmAngle, HalfRange and BlendRate. The sequence covers each slot exactly once only if
		// these equal the gaps between the literal indices (10, 13, 15, 17, 25, 30, 45, 50, 64).
		// Otherwise one slot is written twice and another is left unassigned.
		PlayerController.AnimRecord[] records = new PlayerController.AnimRecord[69];
		// Records 0 to 10 follow the eleven base stroke clips, each with a "Max"-prefixed label.
		// The forehand and its 2H variant share ClipKind bjy, and the two backhands share bjz.
		// Each Slice variant gets its own kind.
		records[0] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bjy,
			Label = "MaxForehand"
		};
		records[1] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bjy,
			Label = "MaxForehand_2H"
		};
		records[2] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.fzc,
			Label = "MaxForehand_Slice"
		};
		records[3] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bjz,
			Label = "MaxBackhand"
		};
		records[4] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bjz,
			Label = "MaxBackhand_2H"
		};
		records[5] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.fzb,
			Label = "MaxBackhand_Slice"
		};
		records[6] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.fzd,
			Label = "MaxSmashFH"
		};
		records[7] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ble,
			Label = "MaxSmashBH"
		};
		records[8] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bkc,
			Label = "MaxServe"
		};
		records[9] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bka,
			Label = "MaxVolleyFH"
		};
		records[PlayerController.ShortRange] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bkb,
			Label = "MaxVolleyBH"
		};
		// Indices 11 to 50 cover the Slide, Stretch and "_Acc" clips, plus Waiting. All of them
		// carry ClipKind ji and a null Label.
		records[11] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[12] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.BodyRadius] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[14] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.BlendMedium] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[16] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.AnchorIndex] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[18] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[19] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[20] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[21] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[22] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[23] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[24] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.AnimOffset] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[26] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[27] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[28] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[29] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.FrictionDamp] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[31] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[32] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[33] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[34] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[35] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[36] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[37] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[38] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[39] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[40] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[41] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[42] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[43] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[44] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.ArmAngle] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[46] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[47] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[48] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[49] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[PlayerController.HalfRange] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		// ServiceWaiting (51) reuses the service record's bkc kind and "MaxServe" label. Both
		// ReturnWaiting entries (52 and 53) share bmw and "MaxReturn".
		records[51] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bkc,
			Label = "MaxServe"
		};
		records[52] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bmw,
			Label = "MaxReturn"
		};
		records[53] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bmw,
			Label = "MaxReturn"
		};
		// The four movement clips (54 to 57) go back to ji with no label.
		records[54] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[55] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[56] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		records[57] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.ji,
			Label = null
		};
		// From Idle (58) to VictoryGreat (68) each clip gets its own ClipKind, and only Idle
		// carries a label.
		records[58] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnc,
			Label = "MaxIdle"
		};
		records[59] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bne,
			Label = null
		};
		records[60] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnf,
			Label = null
		};
		records[61] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bng,
			Label = null
		};
		records[62] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnh,
			Label = null
		};
		records[63] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bni,
			Label = null
		};
		records[PlayerController.BlendRate] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnj,
			Label = null
		};
		records[65] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnk,
			Label = null
		};
		records[66] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnl,
			Label = null
		};
		records[67] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnm,
			Label = null
		};
		records[68] = new PlayerController.AnimRecord
		{
			Cache = ClipKind.bnn,
			Label = null
		};
		PlayerController.AnimEntries = records;
		// Only the outer array is allocated here. All 69 inner CAnimList[] references start null
		// and must be filled before any of them is indexed.
		PlayerController.AnimLists = new CAnimList[69][];
		// 21 bone entries. Index takes only 0, 1 or 2, and Weight3 stays between 0 and 1
		// throughout. IsVisible is set only on the two clavicles, so every other entry keeps the
		// default false.
		PlayerController.AnimSet[] boneSets = new PlayerController.AnimSet[21];
		boneSets[0] = new PlayerController.AnimSet
		{
			Title = "BaseGeneric",
			Index = 2,
			Weight3 = 1f
		};
		boneSets[1] = new PlayerController.AnimSet
		{
			Title = "Pelvis",
			Index = 0,
			Weight3 = 0f
		};
		boneSets[2] = new PlayerController.AnimSet
		{
			Title = "HandL",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[3] = new PlayerController.AnimSet
		{
			Title = "HandR",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[4] = new PlayerController.AnimSet
		{
			Title = "Racket",
			Index = 1,
			Weight3 = 0f
		};
		boneSets[5] = new PlayerController.AnimSet
		{
			Title = "RacketVisible",
			Index = 2,
			Weight3 = 0f
		};
		boneSets[6] = new PlayerController.AnimSet
		{
			Title = "RacketVisiMesh",
			Index = 2,
			Weight3 = 0f
		};
		boneSets[7] = new PlayerController.AnimSet
		{
			Title = "Neck",
			Index = 0,
			Weight3 = 0.8f
		};
		boneSets[8] = new PlayerController.AnimSet
		{
			Title = "Head",
			Index = 0,
			Weight3 = 0.4f
		};
		boneSets[9] = new PlayerController.AnimSet
		{
			Title = "Finger0L",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[PlayerController.ShortRange] = new PlayerController.AnimSet
		{
			Title = "Finger1L",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[11] = new PlayerController.AnimSet
		{
			Title = "Finger0R",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[12] = new PlayerController.AnimSet
		{
			Title = "Finger1R",
			Index = 0,
			Weight3 = 0.5f
		};
		boneSets[PlayerController.BodyRadius] = new PlayerController.AnimSet
		{
			Title = "FootL",
			Index = 1,
			Weight3 = 0.5f
		};
		boneSets[14] = new PlayerController.AnimSet
		{
			Title = "FootR",
			Index = 1,
			Weight3 = 0.5f
		};
		boneSets[PlayerController.BlendMedium] = new PlayerController.AnimSet
		{
			Title = "ToeL",
			Index = 1,
			Weight3 = 0.5f
		};
		boneSets[16] = new PlayerController.AnimSet
		{
			Title = "ToeR",
			Index = 1,
			Weight3 = 0.5f
		};
		boneSets[PlayerController.AnchorIndex] = new PlayerController.AnimSet
		{
			Title = "UpperArmL",
			Index = 0,
			Weight3 = 0f
		};
		boneSets[18] = new PlayerController.AnimSet
		{
			Title = "UpperArmR",
			Index = 0,
			Weight3 = 0f
		};
		boneSets[19] = new PlayerController.AnimSet
		{
			Title = "ClavicleL",
			Index = 2,
			Weight3 = 0f,
			IsVisible = true
		};
		boneSets[20] = new PlayerController.AnimSet
		{
			Title = "ClavicleR",
			Index = 2,
			Weight3 = 0f,
			IsVisible = true
		};
		PlayerController.BoneTable = boneSets;
		// Starts null, and any read before it is assigned elsewhere sees null.
		PlayerController.TextureBundle = null;
		PlayerController.BoneLimit = FixedFactory.dey(80);
		// Seven groups of SkillKind values. fsj appears in groups 2, 3 and 5, so one kind can
		// belong to more than one group.
		PlayerController.JointGroups = new SkillKind[][]
		{
			new SkillKind[]
			{
				SkillKind.fru,
				SkillKind.frv,
				SkillKind.frw
			},
			new SkillKind[]
			{
				SkillKind.frx,
				SkillKind.fry,
				SkillKind.frz
			},
			new SkillKind[]
			{
				SkillKind.fsh,
				SkillKind.fsj
			},
			new SkillKind[]
			{
				SkillKind.fsi,
				SkillKind.fsj
			},
			new SkillKind[]
			{
				SkillKind.fsa,
				SkillKind.fsb,
				SkillKind.fsc
			},
			new SkillKind[]
			{
				SkillKind.bkd,
				SkillKind.fsj
			},
			new SkillKind[]
			{
				SkillKind.fsk,
				SkillKind.fsm,
				SkillKind.fsl,
				SkillKind.fst
			}
		};
		// Seven weights, the same count as JointGroups. The weight is 3 exactly for the
		// three-member groups (0, 1 and 4) and 1.5 for the rest, including the four-member last
		// group.
		PlayerController.JointWeights = new float[]
		{
			3f,
			3f,
			1.5f,
			1.5f,
			3f,
			1.5f,
			1.5f
		};
		// SmoothFactor is assigned on this line because MinPower on the next line reads it. A
		// static field read before its assignment here would still hold its default value.
		PlayerController.SmoothFactor = FixedFactory.dey(5);
		PlayerController.MinPower = Fixed.ddj(FixedFactory.dey(PlayerController.AnimOffset), PlayerController.SmoothFactor);
		// Four seven-entry tables in a row: rally, lob, serve and volley. ServeTimes starts at 160
		// and the rest of it sits between 70 and 90.
		PlayerController.RallyLengths = new Fixed[]
		{
			FixedFactory.dey(120),
			FixedFactory.dey(100),
			FixedFactory.dey(100),
			FixedFactory.dey(75),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(33),
			FixedFactory.dey(PlayerController.AnimOffset)
		};
		PlayerController.LobTimes = new Fixed[]
		{
			FixedFactory.dey(PlayerController.ShortRange),
			FixedFactory.dey(35),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(100),
			FixedFactory.dey(PlayerController.BaseSpeed),
			FixedFactory.dey(200),
			FixedFactory.dey(300)
		};
		PlayerController.ServeTimes = new Fixed[]
		{
			FixedFactory.dey(160),
			FixedFactory.dey(90),
			FixedFactory.dey(75),
			FixedFactory.dey(70),
			FixedFactory.dey(75),
			FixedFactory.dey(80),
			FixedFactory.dey(85)
		};
		PlayerController.VolleyTimes = new Fixed[]
		{
			FixedFactory.dey(130),
			FixedFactory.dey(175),
			FixedFactory.dey(180),
			FixedFactory.dey(PlayerController.BaseSpeed),
			FixedFactory.dey(125),
			FixedFactory.dey(115),
			FixedFactory.dey(105)
		};
		// Two rows of four values. The first row is made with dey and ends with a dek(dew(1),
		// 3000) value. The second row is made entirely with dfa.
		PlayerController.CurveTable = new Fixed[][]
		{
			new Fixed[]
			{
				FixedFactory.dey(35),
				FixedFactory.dey(70),
				FixedFactory.dey(PlayerController.HalfRange),
				Fixed.dek(FixedFactory.dew(1), 3000)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.AnchorIndex),
				FixedFactory.dfa(100),
				FixedFactory.dfa(PlayerController.HalfRange),
				FixedFactory.dfa(0)
			}
		};
		// The only negative argument among the single-value settings.
		PlayerController.MinAngle = FixedFactory.dey(-10);
		PlayerController.IdleUnit = new AnimState();
		PlayerController.DefaultScale = FixedFactory.dey(350);
		// StyleOffsetA and StyleOffsetB are read as a pair: at eight of nine positions A + B is 10
		// (for example 8 + 2 or 5 + 5). Position 5 is the exception, at 8 + 8 = 16.
		PlayerController.StyleOffsetA = new int[]
		{
			8,
			8,
			6,
			5,
			2,
			8,
			8,
			6,
			8
		};
		PlayerController.StyleOffsetB = new int[]
		{
			2,
			2,
			4,
			5,
			8,
			8,
			2,
			4,
			2
		};
		PlayerController.ShotCooldowns = new int[]
		{
			225,
			175,
			160,
			PlayerController.BaseSpeed,
			140,
			PlayerController.BaseSpeed,
			200,
			170,
			225
		};
		// Seven kinds, the same count as JointGroups. fru, frx and fsk are the first members of
		// groups 0, 1 and 6, while frw and frz are the last members of groups 0 and 1.
		PlayerController.PrimaryJoints = new SkillKind[]
		{
			SkillKind.fru,
			SkillKind.frx,
			SkillKind.fsk,
			SkillKind.fsm,
			SkillKind.fst,
			SkillKind.frw,
			SkillKind.frz
		};
		// Eight entries: four dda(1), then dey(75) and three dey(HalfRange).
		PlayerController.StrokeTimes = new Fixed[]
		{
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			Fixed.dda(1),
			FixedFactory.dey(75),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.HalfRange)
		};
		PlayerController.HitThreshold = FixedFactory.dey(PlayerController.ShortRange);
		PlayerController.HitMargin = FixedFactory.dey(20);
		PlayerController.RandomRoll = ArrayUtil.cjx<int>(2, 18, true);
		PlayerController.BounceHeights = new int[]
		{
			5,
			140,
			90,
			80,
			60,
			PlayerController.FrictionDamp,
			95,
			70,
			20
		};
		// Seven dfa values starting at 0. The literal entries rise 0, 100, 175, 175, 200, 225,
		// with indices 2 and 3 both 175, and MaxSpeed comes last.
		PlayerController.ServeSpeeds = new Fixed[]
		{
			FixedFactory.dfa(0),
			FixedFactory.dfa(100),
			FixedFactory.dfa(175),
			FixedFactory.dfa(175),
			FixedFactory.dfa(200),
			FixedFactory.dfa(225),
			FixedFactory.dfa(PlayerController.MaxSpeed)
		};
		// Each count is between 1 and 3.
		PlayerController.ComboCounts = new int[]
		{
			1,
			1,
			2,
			2,
			3,
			2,
			1,
			2,
			1
		};
		PlayerController.HitWindows = new int[]
		{
			PlayerController.ShortRange,
			PlayerController.ShortRange,
			8,
			6,
			4,
			4,
			PlayerController.ShortRange,
			6,
			PlayerController.ShortRange
		};
		// HitWindows and HitWindowsAlt have the same length, and several positions sum to 12: 8 +
		// 4, 4 + 8 and 6 + 6.
		PlayerController.HitWindowsAlt = new int[]
		{
			2,
			2,
			4,
			4,
			8,
			8,
			2,
			6,
			2
		};
		PlayerController.maxCharge = FixedFactory.dey(PlayerController.AnimOffset);
		PlayerController.BaseBias = FixedFactory.dey(500);
		// Ten entries, the same count as ShotInputs. It cycles -1, 0, +1 three times and ends with
		// 0. That is not the order of the inputs' Axe values (0, -1, +1), so index 1 here is 0
		// while ShotInputs[1] has Axe -1.
		PlayerController.CostTable = new int[]
		{
			-1,
			0,
			1,
			-1,
			0,
			1,
			-1,
			0,
			1,
			0
		};
		// Ten bytes in groups of three that match the button groups in ShotInputs. The first three
		// are 1, the next three are 3, then three are 2, and the tenth is 0. So the Button 2
		// entries (indices 3 to 5) line up with 3, not 2.
		PlayerController.ActionRecoveryTable = new byte[]
		{
			1,
			1,
			1,
			3,
			3,
			3,
			2,
			2,
			2,
			0
		};
		// Ten entries. This table and BodySidesAlt differ only at index 0 (be here, doq there) and
		// index 3 (doq here, don there). Both end with oz twice.
		PlayerController.BodySides = new PhaseKind[]
		{
			PhaseKind.be,
			PhaseKind.dot,
			PhaseKind.be,
			PhaseKind.doq,
			PhaseKind.be,
			PhaseKind.dou,
			PhaseKind.dot,
			PhaseKind.dov,
			PhaseKind.oz,
			PhaseKind.oz
		};
		PlayerController.BodySidesAlt = new PhaseKind[]
		{
			PhaseKind.doq,
			PhaseKind.dot,
			PhaseKind.be,
			PhaseKind.don,
			PhaseKind.be,
			PhaseKind.dou,
			PhaseKind.dot,
			PhaseKind.dov,
			PhaseKind.oz,
			PhaseKind.oz
		};
		PlayerController.ShotGroups = new int[]
		{
			1,
			3,
			2,
			2,
			2,
			1,
			3,
			2,
			1
		};
		// Nine entries, each built with dey.
		PlayerController.Durations = new Fixed[]
		{
			FixedFactory.dey(PlayerController.MaxSpeed),
			FixedFactory.dey(300),
			FixedFactory.dey(500),
			FixedFactory.dey(600),
			FixedFactory.dey(800),
			FixedFactory.dey(500),
			FixedFactory.dey(300),
			FixedFactory.dey(550),
			FixedFactory.dey(275)
		};
		// Four rows of seven. Rows 0 and 2 start at -10, the only negative values in the table.
		PlayerController.OffsetTable = new Fixed[][]
		{
			new Fixed[]
			{
				FixedFactory.dey(-10),
				FixedFactory.dey(PlayerController.ShortRange),
				FixedFactory.dey(20),
				FixedFactory.dey(PlayerController.AnimOffset),
				FixedFactory.dey(PlayerController.AnimOffset),
				FixedFactory.dey(20),
				FixedFactory.dey(PlayerController.BlendMedium)
			},
			new Fixed[]
			{
				FixedFactory.dey(PlayerController.ShortRange),
				FixedFactory.dey(20),
				FixedFactory.dey(PlayerController.FrictionDamp),
				FixedFactory.dey(35),
				FixedFactory.dey(35),
				FixedFactory.dey(40),
				FixedFactory.dey(PlayerController.ArmAngle)
			},
			new Fixed[]
			{
				FixedFactory.dey(-10),
				FixedFactory.dey(0),
				FixedFactory.dey(PlayerController.BlendMedium),
				FixedFactory.dey(PlayerController.FrictionDamp),
				FixedFactory.dey(PlayerController.HalfRange),
				FixedFactory.dey(55),
				FixedFactory.dey(60)
			},
			new Fixed[]
			{
				FixedFactory.dey(0),
				FixedFactory.dey(PlayerController.ShortRange),
				FixedFactory.dey(PlayerController.BlendMedium),
				FixedFactory.dey(PlayerController.BlendMedium),
				FixedFactory.dey(20),
				FixedFactory.dey(PlayerController.BlendMedium),
				FixedFactory.dey(PlayerController.ShortRange)
			}
		};
		PlayerController.Priorities = new int[]
		{
			7,
			9,
			7,
			6,
			5,
			4,
			8,
			8,
			8
		};
		// Every entry is zero or negative, ranging from -4 to 0.
		PlayerController.Deltas = new int[]
		{
			-4,
			0,
			0,
			-2,
			-1,
			0,
			-2,
			-1,
			-3
		};
		PlayerController.Thresholds = new int[]
		{
			PlayerController.HalfRange,
			60,
			PlayerController.HalfRange,
			40,
			PlayerController.FrictionDamp,
			20,
			PlayerController.HalfRange,
			PlayerController.HalfRange,
			75
		};
		// Only the first entry is -1; the others range from 0 to 3.
		PlayerController.Orders = new int[]
		{
			-1,
			3,
			2,
			1,
			0,
			0,
			2,
			1,
			1
		};
		// styleScales and styleOffsets have nine entries each. Each scale argument is larger than
		// the matching literal offset argument, for example 90 against 35 at index 0.
		PlayerController.styleScales = new Fixed[]
		{
			FixedFactory.dey(90),
			FixedFactory.dey(110),
			FixedFactory.dey(120),
			FixedFactory.dey(160),
			FixedFactory.dey(200),
			FixedFactory.dey(115),
			FixedFactory.dey(105),
			FixedFactory.dey(140),
			FixedFactory.dey(100)
		};
		PlayerController.styleOffsets = new Fixed[]
		{
			FixedFactory.dey(35),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(75),
			FixedFactory.dey(90),
			FixedFactory.dey(120),
			FixedFactory.dey(70),
			FixedFactory.dey(PlayerController.ArmAngle),
			FixedFactory.dey(80),
			FixedFactory.dey(40)
		};
		PlayerController.neutralValue = FixedFactory.dey(65);
		// Nine rows of three dfa values, and in every row the literal entries are non-decreasing,
		// as in 100, 205, 750 at row 4. Row 2 here equals ShotCurveB row 1, and row 6 here equals
		// ShotCurveB row 0.
		PlayerController.ShotCurveA = new Fixed[][]
		{
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(0),
				FixedFactory.dfa(20)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(PlayerController.ShortRange),
				FixedFactory.dfa(PlayerController.HalfRange)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(PlayerController.FrictionDamp),
				FixedFactory.dfa(100)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.HalfRange),
				FixedFactory.dfa(100),
				FixedFactory.dfa(PlayerController.MaxSpeed)
			},
			new Fixed[]
			{
				FixedFactory.dfa(100),
				FixedFactory.dfa(205),
				FixedFactory.dfa(750)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.AnimOffset),
				FixedFactory.dfa(PlayerController.HalfRange),
				FixedFactory.dfa(200)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(5),
				FixedFactory.dfa(40)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.AnimOffset),
				FixedFactory.dfa(70),
				FixedFactory.dfa(200)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(0),
				FixedFactory.dfa(PlayerController.FrictionDamp)
			}
		};
		PlayerController.ShotCurveB = new Fixed[][]
		{
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(5),
				FixedFactory.dfa(40)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(PlayerController.FrictionDamp),
				FixedFactory.dfa(100)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.AnimOffset),
				FixedFactory.dfa(75),
				FixedFactory.dfa(PlayerController.BaseSpeed)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.HalfRange),
				FixedFactory.dfa(PlayerController.MaxSpeed),
				FixedFactory.dfa(750)
			},
			new Fixed[]
			{
				FixedFactory.dfa(100),
				FixedFactory.dfa(1000),
				FixedFactory.dfa(1000)
			},
			new Fixed[]
			{
				FixedFactory.dfa(PlayerController.AnimOffset),
				FixedFactory.dfa(PlayerController.BaseSpeed),
				FixedFactory.dfa(300)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(20),
				FixedFactory.dfa(75)
			},
			new Fixed[]
			{
				FixedFactory.dfa(35),
				FixedFactory.dfa(PlayerController.BaseSpeed),
				FixedFactory.dfa(300)
			},
			new Fixed[]
			{
				FixedFactory.dfa(0),
				FixedFactory.dfa(PlayerController.ShortRange),
				FixedFactory.dfa(60)
			}
		};
		// Two rows of seven dey values. The literals in the first row rise from 5 to 400, and the
		// second row ends with 350 and 500.
		PlayerController.ShotCurveC = new Fixed[][]
		{
			new Fixed[]
			{
				FixedFactory.dey(5),
				FixedFactory.dey(20),
				FixedFactory.dey(35),
				FixedFactory.dey(100),
				FixedFactory.dey(200),
				FixedFactory.dey(300),
				FixedFactory.dey(400)
			},
			new Fixed[]
			{
				FixedFactory.dey(PlayerController.ShortRange),
				FixedFactory.dey(PlayerController.FrictionDamp),
				FixedFactory.dey(PlayerController.ArmAngle),
				FixedFactory.dey(PlayerController.BaseSpeed),
				FixedFactory.dey(PlayerController.MaxSpeed),
				FixedFactory.dey(350),
				FixedFactory.dey(500)
			}
		};
		// Three slots are allocated but not filled here, so each starts at its default.
		PlayerController.LimbData = new PlayerController.IkEffectorData[3];
		// (0, 1, 0) is Unity's world up direction, the same value as Vector3.up.
		PlayerController.DefaultAxis = new UnityEngine.Vector3(0f, 1f, 0f);
		PlayerController.PartNames = new string[]
		{
			"Pelvis-AHR-SweetSpot",
			"Spine",
			"Spine1",
			"Spine2",
			"Forearm",
			"Hand",
			"Racket",
			"SweetSpot"
		};
		PlayerController.WarnedNoAnim = false;
		PlayerController.NormalSuffixes = new string[]
		{
			"Muscular",
			"Skinny",
			"Fat",
			"Normal"
		};
		// Nine entries. Indices 0, 1, 6 and 8 are zero, and the largest is 100 at index 4.
		PlayerController.BodyWeights = new Fixed[]
		{
			FixedFactory.dey(0),
			FixedFactory.dey(0),
			FixedFactory.dey(55),
			FixedFactory.dey(80),
			FixedFactory.dey(100),
			FixedFactory.dey(65),
			FixedFactory.dey(0),
			FixedFactory.dey(60),
			FixedFactory.dey(0)
		};
		// Three entries, each 50 above the matching BodyHeightsLimit argument (140 against 90, 180
		// against 130, 220 against 170). Both tables step by 40.
		PlayerController.AnchorOffsets = new Fixed[]
		{
			FixedFactory.dey(140),
			FixedFactory.dey(180),
			FixedFactory.dey(220)
		};
		PlayerController.BodyHeightsLimit = new Fixed[]
		{
			FixedFactory.dey(90),
			FixedFactory.dey(130),
			FixedFactory.dey(170)
		};
		// Three rows of three steps. Each row is built in a local and stored, and ComboTable is
		// assigned only after all three rows are in place. Fire is 1 across the first row and 2 in
		// the other two, and Hits takes only 0, 1 or -1.
		PlayerController.ComboStep2[][] combos = new PlayerController.ComboStep2[3][];
		PlayerController.ComboStep2[] firstRow = new PlayerController.ComboStep2[3];
		firstRow[0] = new PlayerController.ComboStep2
		{
			Fire = 1,
			Hits = 0
		};
		firstRow[1] = new PlayerController.ComboStep2
		{
			Fire = 1,
			Hits = 1
		};
		firstRow[2] = new PlayerController.ComboStep2
		{
			Fire = 1,
			Hits = -1
		};
		combos[0] = firstRow;
		PlayerController.ComboStep2[] secondRow = new PlayerController.ComboStep2[3];
		secondRow[0] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = 0
		};
		secondRow[1] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = 1
		};
		secondRow[2] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = 0
		};
		combos[1] = secondRow;
		PlayerController.ComboStep2[] thirdRow = new PlayerController.ComboStep2[3];
		thirdRow[0] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = 0
		};
		thirdRow[1] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = -1
		};
		thirdRow[2] = new PlayerController.ComboStep2
		{
			Fire = 2,
			Hits = 0
		};
		combos[2] = thirdRow;
		PlayerController.ComboTable = combos;
		PlayerController.MinSpeed = Fixed.dda(4);
		// ClampMin feeds a chain: ClampMax from ClampMin and BlendMedium, RampLow from ClampMin
		// and 2, then RampHigh from RampLow and ClampMax. These four lines must stay in this
		// order.
		PlayerController.ClampMin = FixedFactory.dey(60);
		PlayerController.ClampMax = Fixed.dek(PlayerController.ClampMin, PlayerController.BlendMedium);
		PlayerController.RampLow = Fixed.dei(PlayerController.ClampMin, 2);
		PlayerController.RampHigh = Fixed.ddj(PlayerController.RampLow, PlayerController.ClampMax);
		// Three rows of three floats, from (0, 1, 0) through (1, 0.627451, 0) to (1, 0, 0). Along
		// the rows the first component rises to 1 while the second falls to 0.
		PlayerController.HeatColors = new float[][]
		{
			new float[]
			{
				0f,
				1f,
				0f
			},
			new float[]
			{
				1f,
				0.627451f,
				0f
			},
			new float[]
			{
				1f,
				0f,
				0f
			}
		};
		// Nine entries with 125 at both ends and zero at indices 1 and 2. Indices 3 to 7 mirror
		// around index 5: AnimOffset, HalfRange, BaseSpeed, HalfRange, AnimOffset.
		PlayerController.BoostCurves = new Fixed[]
		{
			FixedFactory.dey(125),
			FixedFactory.dey(0),
			FixedFactory.dey(0),
			FixedFactory.dey(PlayerController.AnimOffset),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.BaseSpeed),
			FixedFactory.dey(PlayerController.HalfRange),
			FixedFactory.dey(PlayerController.AnimOffset),
			FixedFactory.dey(125)
		};
		PlayerController.ReferenceHeight = FixedFactory.dey(20);
		PlayerController.ReferenceWidth = FixedFactory.dey(33);
		// Work arrays allocated once and shared by every instance: four corners, four edge
		// normals, two swept points, two masks and two timers. Code using them writes into this
		// same storage rather than allocating its own.
		PlayerController.corners = new FixedVector[4];
		PlayerController.edgeNormals = new FixedVector[4];
		PlayerController.sweptPoints = new FixedVector[2];
		PlayerController.overlapMasks = new int[2];
		PlayerController.Timers = new Fixed[2];
		PlayerController.workMatrix = new ClipSelector();
		// Three two-element SurfaceProfile arrays and three single profiles. Each is created
		// separately, so BestCandidate, BestPath and ScratchCandidate do not start as the same
		// object.
		PlayerController.RowResults = ArrayUtil.cjw<BallPhysics.SurfaceProfile>(2, true);
		PlayerController.ColumnResults = ArrayUtil.cjw<BallPhysics.SurfaceProfile>(2, true);
		PlayerController.CellResults = ArrayUtil.cjw<BallPhysics.SurfaceProfile>(2, true);
		PlayerController.BestCandidate = new BallPhysics.SurfaceProfile();
		PlayerController.BestPath = new BallPhysics.SurfaceProfile();
		PlayerController.ScratchCandidate = new BallPhysics.SurfaceProfile();
		// Uses the same dey(AnimOffset) input as StretchLimit and maxCharge, but it is a separate
		// field, so reassigning one leaves the others unchanged.
		PlayerController.Threshold = FixedFactory.dey(PlayerController.AnimOffset);
	}
}
