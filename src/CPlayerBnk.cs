/*
 * Holds one player's stored profile (name, skills, base skills, potentials, talents, dates,
 * per-year ranks, outfits and look) and derives match-ready skills from it. Data comes in from a
 * versioned binary stream (Load/Save, whose field orders must mirror each other) or from INI-style
 * config sections (Load(string), ReadTalents, LoadOutfits). It goes back out through WriteSection
 * and SaveOutfits. ComputeSkills is the core: it turns a target rank into a success value through
 * a per-tour rating curve, then searches for a skill multiplier whose weighted ratings match that
 * value. Potentials, fatigue and age/junior status feed that search and are refreshed by
 * ResetPotential, UpdateFatigue and UpdateAgeStatus. Several static arrays (Forces, BonusSkills,
 * SkillSnapshot, CourtFactors) are scratch buffers shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CPlayerBnk
/// Contains player's current stats
/// Note: Lots of serialization functions, dependent on versions
/// </summary>
internal class CPlayerBnk {
	/// <summary>
	/// Same values, in the same order, as the three RatingWeights entries.
	/// </summary>
	private const float GiveForceWeight = 1.6f;
	private const float ReceiveForceWeight = 0.6f;
	private const float ServeForceWeight = 0.8f;
	/// <summary>
	/// Divisor for the weighted rating sum in ComputeForces and ComputeSkills. The weights total 3,
	/// so three ratings of 100 give 300/300 = 1 and three ratings of 50 give 0.5.
	/// </summary>
	internal const float RatingWeightTotal = 300f;
	/// <summary>
	/// Read in ComputeSkills, where its value plus 0.1 is truncated to pick a RankSource; any value
	/// that isn't one of the named sources is treated as a year.
	/// </summary>
	internal static GameSettings.CIniEntry ConfigEntry;
	/// <summary>
	/// Returned by GetYearRank for index -1. Unless it is 30000 or more, it is also the first
	/// endpoint of the junior rank interpolation there.
	/// </summary>
	internal short StartRank;
	/// <summary>
	/// ComputeSkills uses it when no year is given, WriteSection's Result mode looks for the first
	/// year whose rank reached it, and CareerRecord.Load may overwrite it.
	/// </summary>
	internal short BestRank;
	internal short Country;
	internal short Region;
	/// <summary>
	/// Key passed to CGame.WorldTour.GetPlayer for this player's competitor entry; -1 (the config
	/// default) skips the birthday computation and all rank, age and name output in WriteSection.
	/// </summary>
	internal short TourNum;
	internal PlayStyle Style;
	/// <summary>
	/// One entry per career year starting at BirthAndCareerDates[4]. Only the first
	/// BirthAndCareerDates[5] entries count, and the array may be longer. Entries of -1 and -2 are
	/// stepped over by GetYearRank.
	/// </summary>
	internal float[] RankPerYear;
	/// <summary>
	/// Per-year override of DefaultSingleDouble, indexed like RankPerYear; an entry equal to
	/// UnsetValue (-10) falls back to the default in GetSingleDouble.
	/// </summary>
	internal float[] SingleDoublePerYear;
	internal float FavGroundLevel;
	internal float DefaultSingleDouble;
	internal ulong[] Flags;
	/// <summary>
	/// -1 means not yet computed in GetJuniorYears; any other value is returned as is.
	/// </summary>
	internal sbyte CachedJuniorYears;
	/// <summary>
	/// Null until LoadPhotos parses a photo list; LoadPhotos does nothing once it is set.
	/// </summary>
	internal PhotoInfo[] Photos;
	internal byte GruntFrequency;
	/// <summary>
	/// Index in Name where the last name begins, set from the last space by RefreshNames and saved
	/// with the bank; LastName clamps it to the name length.
	/// </summary>
	internal byte NameSplitIndex;
	internal string Grunt;
	/// <summary>
	/// Slot used in Talent for handedness (forced to 1 or -1 on config load) and in Skill for
	/// ComputeSkills' bonus curve.
	/// </summary>
	internal const int HandTalentIndex = 30;
	internal float ConditionLevel;
	/// <summary>
	/// Set by UpdateFatigue and read back there on recompute, so the previous fatigue scaling of
	/// potentials can be divided out before the new one is applied.
	/// </summary>
	internal float FatigueLevel;
	internal int SpareCounter;
	internal bool IsActive;
	internal short Rank;
	/// <summary>
	/// Cache key for ComputeSkills: a non-human player asked again with the same year argument
	/// returns early. ResetRank sets -999 to force the next computation.
	/// </summary>
	internal short LastRequestedRank;
	internal bool Junior;
	internal bool IsUnder18;
	internal bool IsLastJuniorYear;
	/// <summary>
	/// Equals (18 - fractional age) / 4 while under 18, else 0. Written by UpdateAgeStatus and read
	/// by GetHeight, GetWeight and ComputeSkills' topspin cap.
	/// </summary>
	internal float JuniorProgress;
	/// <summary>
	/// Days left until the 18th birthday counted in 365-day years, never below 0.
	/// </summary>
	internal int JuniorNbDay;
	internal const string PhotoFolder = "PlayerPhotos";
	internal const float FatigueWeight = 0.3f;
	/// <summary>
	/// Marker in SingleDoublePerYear for a year with no value of its own; ResetSingleDouble fills
	/// every entry with it.
	/// </summary>
	internal const int UnsetValue = -10;

	public override string ToString() {
		return TourNum + "-" + (Name ?? "--unset--");
	}
	
	/// <summary>
	/// Returned by Save. Load gates each field on the version passed to it, so a new field in Save
	/// needs a higher number here and a guarded read in Load.
	/// </summary>
	internal static int GetFormatVersion() {
		return 13;
	}

	//-------------------------------------------------------------------
	internal int Save(FileUtil a, bool b = false) {
		a.ekr(Name);
		a.ekg(StartRank);
		a.ekg(BestRank);
		a.ekg(Country);
		a.ekg(Region);
		a.eko((byte)Style);
		for (int i = 0; i < Skill.Length; i++) {
			a.ekf(Skill[i]);
			a.ekf(BaseSkills[i]);
			a.ekf(Potential[i]);
		}
		
		a.eko((byte)Talent.Length);
		for (int i = 0; i < Talent.Length; i++) {
			a.ekf(Talent[i]);
		}
		
		a.ekf(FavGroundLevel);
		a.ekf(DefaultSingleDouble);
		for (int i = 0; i < BirthAndCareerDates.Length; i++) {
			a.ekg(BirthAndCareerDates[i]);
		}
		
		// A flag, then exactly BirthAndCareerDates[5] ranks; no count is written, so Load takes it
		// from the dates it has already read.
		a.ekk(RankPerYear != null);
		if (RankPerYear != null) {
			for (int i = 0; i < BirthAndCareerDates[5]; i++) {
				a.ekf(RankPerYear[i]);
			}
		}
		
		// Length as a signed byte, with -1 meaning null; Load recreates the array at that size.
		a.ekp((sbyte)(SingleDoublePerYear != null ? SingleDoublePerYear.Length : -1));
		if (SingleDoublePerYear != null) {
			for (int i = 0; i < SingleDoublePerYear.Length; i++) {
				a.ekf(SingleDoublePerYear[i]);
			}
		}
		a.ekg(TourNum);
		for (int i = 0; i < AnimationNames.Length; i++) {
			// Null animation names are written as EmptyValue so the reader always gets a string.
			a.ekr(AnimationNames[i] ?? EmptyValue);
		}
		a.ekr(Grunt);
		a.eko(GruntFrequency);
		a.eko(NameSplitIndex);
		
		// Pass 0 counts non-empty outfits and writes the count before any outfit data; pass 1
		// writes those outfits. Empty slots are skipped, so the outfits come back packed at the
		// front on load.
		for (int i = 0; i < 2; i++) { //2 Passes to serialize only non-default outfits
			int nbDef = 0;
			for (int j = 0; j < Outfit.Length; j++) {
				SOutfitCfg cfg = Outfit[j];
				if (!cfg.IsEmpty()) {
					if (i == 1) {
						cfg.Save(a);
					}
					nbDef++;
				}
			}
			if (i == 0) {
				a.eko((byte)nbDef);
			}
		}
		
		a.ekf(ConditionLevel);
		a.ekf(FatigueLevel);
		
		CareerData.Save(a);
		
		// Count first, so Load can cap it to its own FaceFeatures size.
		a.eko((byte)FaceFeatures.Length);
		for (int i = 0; i < FaceFeatures.Length; i++) {
			a.ekp(FaceFeatures[i]);
		}
		
		// Written only with b. Load reads them back only when c is set, except format 5, whose
		// Rank is always read.
		if (b) {
			a.ekg(Rank);
			a.ekg((short)JuniorNbDay);
		}
		
		return GetFormatVersion();
	}
	
	//-------------------------------------------------------------------
	internal void Load(FileUtil a, int b, bool c = false) {
		ResetRank();
		Name = a.ejz();
		StartRank = a.ejp();
		BestRank = a.ejp();
		Country = a.ejp();
		Region = a.ejp();
		Style = (PlayStyle)a.ejx();
		for (int i = 0; i < Skill.Length; i++) {
			Skill[i] = a.ejo();
			BaseSkills[i] = a.ejo();
			Potential[i] = a.ejo();
		}
		int nbTalent;
		// Before format 11 exactly 35 talents were stored, with no count. Values beyond
		// Talent.Length are read and dropped so the stream stays aligned.
		if (b < 11) {
			nbTalent = 35;
		} else {
			nbTalent = a.ejx();
		}
		for (int i = 0; i < nbTalent; i++) {
			float val = a.ejo();
			if (i < Talent.Length) {
				Talent[i] = val;
			}
		}
		// Slots 35 to 37 are the head scales (see ReadHeadScales); formats up to 11 had no values
		// for them, so they start at 100.
		if (b <= 11) {
			Talent[35] = Talent[36] = Talent[37] = 100;
		}
		FavGroundLevel = a.ejo();
		DefaultSingleDouble = a.ejo();
		for (int i = 0; i < BirthAndCareerDates.Length; i++) {
			BirthAndCareerDates[i] = a.ejp();
		}
		// When the current save's Flags equals this value, one extra value follows the dates; it
		// is read and discarded.
		if (CGame.WorldTour.CurrentSave.Flags == 202106020u) {
			a.ejp();
		}

		bool hasRank = true;
		// Before format 2 the rank list was always present, with no flag.
		if (b >= 2) {
			hasRank = a.ejt();
		}

		if (hasRank) {
			// The count comes from BirthAndCareerDates[5], just read; an existing array that is
			// long enough is reused.
			int rankCount = BirthAndCareerDates[5];
			if (RankPerYear == null || RankPerYear.Length < rankCount) {
				RankPerYear = new float[rankCount];
			}
			for (int i = 0; i < rankCount; i++) {
				RankPerYear[i] = a.ejo();
			}
		} else {
			RankPerYear = null;
		}
		
		int sdCount = a.ejy();
		if (sdCount >= 0) {
			SingleDoublePerYear = new float[sdCount];
			for (int i = 0; i < SingleDoublePerYear.Length; i++) {
				SingleDoublePerYear[i] = a.ejo();
			}
		} else {
			SingleDoublePerYear = null;
		}
		TourNum = a.ejp();
		// Formats before 7 had an extra value after TourNum; it is read and dropped.
		if (b < 7) {
			a.ejp();
		}
		// Before format 8 each animation slot was a number: 255 means none, otherwise the value
		// plus one in two digits, so 4 becomes "05".
		if (b < 8) {
			for (int i = 0; i < AnimationNames.Length; i++) {
				int v = a.ejx();
				AnimationNames[i] = v == 255 ? EmptyValue : (v + 1).ToString("D2");
			}
		} else {
			for (int i = 0; i < AnimationNames.Length; i++) {
				AnimationNames[i] = a.ejz();
			}
		}

		// Before format 13 the grunt was a number: 0 stays "0", others become two digits, so 3
		// becomes "03".
		if (b >= 13) {
			Grunt = a.ejz();
		} else {
			int grunt = a.ejx();
			Grunt = grunt == 0 ? "0" : grunt.ToString("D2");
		}
		
		GruntFrequency = a.ejx();
		NameSplitIndex = a.ejx();

		// Outfit count: 14 up to format 3, 15 for formats 4 to 9, and stored explicitly from
		// format 10.
		int nbOutfitCfg = 18;
		if (b <= 3) {
			nbOutfitCfg = 14;
		} else if (b >= 10) {
			nbOutfitCfg = a.ejx();
		} else {
			nbOutfitCfg = 15;
		}
		
		for (int i = 0; i < nbOutfitCfg; i++) {
			// Entries past the end of Outfit are loaded into the shared SpareOutfit only to
			// consume their data.
			SOutfitCfg cfg = i < Outfit.Length ? Outfit[i] : SpareOutfit;
			cfg.Load(a, b);
		}
		
		// Slots the stream didn't fill are reset so no values from a previous load survive.
		for (int i = nbOutfitCfg; i < Outfit.Length; i++) {
			Outfit[i].Reset();
		}
		
		ConditionLevel = a.ejo();
		FatigueLevel = a.ejo();
		
		if (b >= 1) {
			CareerData.Load(a, b, this, c);
			
			if (b >= 3) {
				// The stored face count is capped to FaceFeatures.Length; slots beyond the stored
				// count are zeroed.
				int facesCounts = Mathf.Min(a.ejx(), FaceFeatures.Length);
				for (int i = 0; i < facesCounts; i++) {
					FaceFeatures[i] = a.ejy();
				}
				for (int i = facesCounts; i < FaceFeatures.Length; i++) {
					FaceFeatures[i] = 0;
				}

				// Format 5 always stored Rank. From format 6 on, Rank and JuniorNbDay are present
				// only when the writer's b was set, which the caller signals with c.
				if (b == 5) {
					Rank = a.ejp();
				} else if (b >= 6) {
					if (c) {
						Rank = a.ejp();
						JuniorNbDay = a.ejp();
					}
				}
			}
		}
		
		// Rebuilds the truncated names from Name and the loaded NameSplitIndex without recomputing
		// the split.
		RefreshNames(false);
	}
	
	//-------------------------------------------------------------------
	internal void CopyFrom(CPlayerBnk a) {
		Name = a.Name;
		cls = a.cls;
		clt = a.clt;
		StartRank = a.StartRank;
		BestRank = a.BestRank;
		Country = a.Country;
		Region = a.Region;
		Style = a.Style;
		for (int i = 0; i < Skill.Length; i++) {
			Skill[i] = a.Skill[i];
			BaseSkills[i] = a.BaseSkills[i];
			Potential[i] = a.Potential[i];
		}
		for (int i = 0; i < Talent.Length; i++) {
			Talent[i] = a.Talent[i];
		}
		FavGroundLevel = a.FavGroundLevel;
		DefaultSingleDouble = a.DefaultSingleDouble;
		for (int i = 0; i < BirthAndCareerDates.Length; i++) {
			BirthAndCareerDates[i] = a.BirthAndCareerDates[i];
		}
		// Same reuse rule as Load: the array is replaced only when it is shorter than the count.
		int rankCount = BirthAndCareerDates[5];
		if (RankPerYear == null || RankPerYear.Length < rankCount) {
			RankPerYear = new float[rankCount];
		}
		for (int i = 0; i < rankCount; i++) {
			RankPerYear[i] = a.RankPerYear[i];
		}
		SingleDoublePerYear = ArrayUtil.cjs(a.SingleDoublePerYear);
		TourNum = a.TourNum;
		Flags = a.Flags;
		for (int i = 0; i < AnimationNames.Length; i++) {
			AnimationNames[i] = a.AnimationNames[i];
		}
		Grunt = a.Grunt;
		GruntFrequency = a.GruntFrequency;
		NameSplitIndex = a.NameSplitIndex;
		for (int i = 0; i < Outfit.Length; i++) {
			Outfit[i].CopyOutfit(a.Outfit[i]);
		}
		CareerData.CopyFrom(a.CareerData);
		ConditionLevel = a.ConditionLevel;
		FatigueLevel = a.FatigueLevel;
	}
	
	//-------------------------------------------------------------------
	internal CPlayerBnk ShallowCopy() {
		return MemberwiseClone() as CPlayerBnk;
	}

	//-------------------------------------------------------------------
	public CPlayerBnk Clone() {
		CPlayerBnk obj = ShallowCopy();
		obj.Skill = ArrayUtil.cjs(Skill);
		obj.BaseSkills = ArrayUtil.cjs(BaseSkills);
		obj.Potential = ArrayUtil.cjs(Potential);
		obj.BirthAndCareerDates = ArrayUtil.cjs(BirthAndCareerDates);
		obj.RankPerYear = ArrayUtil.cjs(RankPerYear);
		obj.SingleDoublePerYear = ArrayUtil.cjs(SingleDoublePerYear);
		obj.AnimationNames = ArrayUtil.cjs(AnimationNames);
		// Sized 18 to match Outfit's initial size; each slot gets its own SOutfitCfg.Clone.
		obj.Outfit = new SOutfitCfg[18];
		for (int i = 0; i < Outfit.Length; i++) {
			obj.Outfit[i] = Outfit[i].Clone();
		}
		obj.Gear = ArrayFactory.CreateFeCellGrid(2, 52);
		return obj;
	}

	//-------------------------------------------------------------------
	public void RefreshNames(bool a = true) {
		if (a) {
			Name = Name.Trim();
			// Mathf.Max turns LastIndexOf's -1 into 0, so a single-word name is its own last name.
			NameSplitIndex = (byte)Mathf.Max(0, Name.LastIndexOf(' '));
		}
		cls = CGame.WorldTour.TruncateName(Name, 16, NameSplitIndex);
		clt = CGame.WorldTour.TruncateName(Name, 8, NameSplitIndex);
	}
	
	//-------------------------------------------------------------------
	internal void LoadPhotos(int a, bool b) {
		if (Photos != null) {
			return;
		}
		
		string path = string.Format("{0}{1}/{2}/Player{3}.txt", new object[]{
			"Menu/Art/", 
			PhotoFolder, 
			b ? "WTA" : "ATP", 
			a + 1});
		ParsePhotos(FileUtil.ehb(path, false), b);
	}
	
	//-------------------------------------------------------------------
	internal void ParsePhotos(string path, bool b) {
		if (path == null || path.Length == 0) {
			Photos = null;
			return;
		}
		string[] lines = ConfigStore.ebg(path, ';');
		Photos = new PhotoInfo[lines.Length];
		for (int i = 0; i < lines.Length; i++) {
			string[] tokens = ConfigStore.ebg(lines[i], ',');
			Photos[i].Name = tokens[0];
			if (tokens.Length >= 3) {
				Photos[i].Size.x = FixedMath.daz(tokens[1]);
				Photos[i].Size.y = FixedMath.daz(tokens[2]);
				Photos[i].Size /= PhotoScales[i];
				if (tokens.Length >= 4) {
					Photos[i].Size *= FixedMath.daz(tokens[3]);
				}
				// Warns at most once per entry if either dimension is near zero.
				for (int j = 0; j < 2; j++) {
					if (Mathf.Approximately(Photos[i].Size[j], 0)) {
						Debug.LogWarningFormat("Warning: getting 0 size for photo '{0}' for player '{1}' (typo ?)\n", lines[i], Name);
						break;
					}
				}
			} else {
				Debug.LogWarningFormat("Warning: no size specified in photo '{0}' for player '{1}'\n", lines[i], Name);
			}
		}
	}

	//-------------------------------------------------------------------
	internal static float SkillToScore(float vir) {
		return Mathf.Max(0, vir - 90) * 3 + Mathf.Clamp(vir - 60, 0, 30) * 2 + Mathf.Min(60, vir) * 1;
	}
	
	//-------------------------------------------------------------------
	internal static float ComputePercent(int a, int b) {
		if (b == 0) {
			return 0;
		}
		return Mathf.Floor((a * 100 + b * 0.5f) / b);
	}
	
	//-------------------------------------------------------------------
	internal static int FindSkillIndex(string a) {
		if (a != null) {
        	for (int i = 0; i < 42; i++) {
        		if (SkillNames[i] != null && a.Equals(SkillNames[i], StringComparison.OrdinalIgnoreCase)) {
        			return i;
        		}
        	}
		}
		CAssert.Check(false, "");
		return 0;
	}
	
	//-------------------------------------------------------------------
	internal static float GetRatingCurve(int a, int b) {
		float[] elems = RankCurves[CGame.WorldTour.TourIndex];
		
		float ret;
		if (a >= elems[1]) {
			float pos = (a - elems[0]) / (elems[1] - elems[0]);
			ret = Mathf.Max(0.025f, Mathf.Lerp(elems[2], elems[3], pos));
		} else
		{
			float pos = (a - elems[1]) / (1.0f - elems[1]);
			pos = Mathf.Pow(pos, elems[5]);
			ret = Mathf.Lerp(elems[3], elems[4], pos);
		}
		return ret;
	}

	//-------------------------------------------------------------------
	internal void ReadTalents(string a) {
		Talent[31] = ConfigStore.Config.ena(a, "DoubleHandBH", false) ? 1f : 0;
		Talent[32] = ConfigStore.Config.ena(a, "DoubleHandFH", false) ? 1f : 0;
		
		for (int i = 0; i < AnimationKeys.Length; i++) {
			AnimationNames[i] = ConfigStore.Config.emz(a, AnimationKeys[i], EmptyValue);
		}

		Grunt = ConfigStore.Config.emz(a, "Grunt", "0");
		// A single digit from 1 to 5 is padded ("3" becomes "03"), the same two-digit form Load
		// builds from numeric grunts.
		if (Grunt.Length == 1 && Grunt[0] >= '1' && Grunt[0] <= '5') {
			Grunt = "0" + Grunt;
		}
		
		GruntFrequency = (byte)ConfigStore.Config.enb(a, "GruntFreq", 0);
		JuniorNbDay = ConfigStore.Config.enb(a, "JuniorNbDay", 0);
		Junior = ConfigStore.Config.ena(a, "Junior", false);
	}
	
	//-------------------------------------------------------------------
	internal void Load(string a, bool b) {
		b |= ConfigStore.Config.ena("WT_Intern", "CreatingNewGame", false);
		
		var sec = ConfigStore.Config.emr(a, true, false);
		
		if (b) {
			for (int i = 0; i < 42; i++) {
				if (SkillNames[i] != null) {
					Skill[i] = sec.eme(SkillNames[i], 50);
				}
			}
			Style = (PlayStyle)(byte)sec.emc("Style", 0);
			// Rank is clamped to 0 to 10000.
			Rank = (short)Mathf.Clamp(sec.emc("Rank", 0), 0, 10000);
			Country = (short)CGame.WorldTour.FindCountryIndex(ConfigStore.Config.emz(a, "Country", "Us"), TournamentScheduler.CountryCode.Medium, "unknown");
			FavGroundLevel = sec.eme("FavGround", -2);
			TourNum = (short)sec.emc("TourNum", -1);
			BirthAndCareerDates[0] = (short)sec.emc("BdDay", 1);
			BirthAndCareerDates[1] = (short)sec.emc("BdMonth", 1);
			// The day of year is derived only for players with a tour number.
			if (TourNum != -1) {
				ComputeBirthDay();
			}
			for (int i = 0; i < 18; i++) {
				Talent[i] = sec.eme(TournamentScheduler.TalentNames[i], 0);
			}
			
			Strategy = sec.elz("Strategy", "-1");
		}
		
		if (b || GameSettings.m_pDevMode.cmf()) {
			Name = ConfigStore.Config.emz(a, "Name", "Player");
			// Any Hand value other than -1 becomes 1, so the slot ends up as 1 or -1.
			Talent[HandTalentIndex] = sec.emc("Hand", 1);
			if (Talent[HandTalentIndex] != -1) {
				Talent[HandTalentIndex] = 1;
			}
			// Outside b, junior players keep their current body values.
			if (b || !IsJunior()) {
				// Height is clamped to 25 to 1000, weight to 10 to 1000 and muscle mass to 0 to
				// 100.
				Talent[33] = Mathf.Clamp(sec.eme("ProHeight", 185), 25f, 1000f);
				Talent[34] = Mathf.Clamp(sec.eme("ProWeight", 85), 10f, 1000f);
				Talent[29] = Mathf.Clamp(sec.eme("MuscleMass", 0), 0f, 100);
			}
		}
		if (!b && GameSettings.m_pDevMode.cmf()) {
			Style = (PlayStyle)(byte)sec.emc("Style", 0);
		}
		ReadTalents(a);
		ReadHeadScales(a);
	}
	
	//-------------------------------------------------------------------
	internal void ReadHeadScales(string a) {
		Talent[35] = Mathf.Clamp(FixedMath.dbf(ConfigStore.Config.ene(a, "HeadScale0", 100), 100f, 2f), 70f, 150f);
		Talent[36] = Mathf.Clamp(FixedMath.dbf(ConfigStore.Config.ene(a, "HeadScale1", 100), 100f, 2f), 80f, 125f);
		Talent[37] = Mathf.Clamp(FixedMath.dbf(ConfigStore.Config.ene(a, "HeadScale2", 100), 100f, 2f), 70f, 150f);
	}
	
	//-------------------------------------------------------------------
	internal void WriteHeadScales(string a) {
		var sec = ConfigStore.Config.emr(a, true, true);
		sec.emh("HeadScale0", Talent[35], ConfigStore.Config);
		sec.emh("HeadScale1", Talent[36], ConfigStore.Config);
		sec.emh("HeadScale2", Talent[37], ConfigStore.Config);
	}

	/// <summary>
	/// Opens section path through emr and writes to it with WriteSection.
	/// </summary>
	internal void WriteConfig(string path, SaveMode mode = SaveMode.Default, bool c = false) {
		var sec = ConfigStore.Config.emr(path, true, true);
		WriteSection(sec, mode, c);
	}

	/// <summary>
	/// Writes this player to an INI section, with mode deciding how much. Default and Result
	/// recompute skills and write every skill, talent, animation and photo; None and Minimal only
	/// refresh names. Every mode except Minimal writes identity and body values. Players with a
	/// tour number also get names, ranks, country and age. c writes the skills with the form bonus
	/// applied.
	/// </summary>
	internal void WriteSection(IniFile.CSection sec, SaveMode mode = SaveMode.Default, bool c = false) {
		bool isRunning = mode == SaveMode.Default || mode == SaveMode.Result;

		if (isRunning) {
			var skArray = Skill;
			float skSum = 0;
			// Result computes from BestRank (-1); Default uses the current year (-3).
			ComputeSkills(mode == SaveMode.Result ? -1 : -3);

			if (c) {
				// BonusSkills is a shared static buffer; it holds this player's values only until
				// the next ApplyFormBonus call.
				ApplyFormBonus(BonusSkills);
				skArray = BonusSkills;
			}
			
			bool isMatch = CGame.WorldTour.IsHumanBank(this);
			// Each skill's SkillCategories entry decides what it adds to the total: its
			// SkillToScore, its raw value, or its raw value only when CGame.TeEnabled is on and
			// this isn't the human bank. Other categories add nothing.
			for (int i = 0; i < 42; i++) {
				if (SkillNames[i] != null) {
					float value = skArray[i];
					sec.emh(SkillNames[i], value, ConfigStore.Config);
					SkillCountMode skGroup = (SkillCountMode)SkillCategories[i];
                	switch (skGroup) {
					case SkillCountMode.fza:
						skSum += SkillToScore(value);
                		break;
					case SkillCountMode.dtq:
						skSum += value;
                		break;
					case SkillCountMode.fyz:
						if (CGame.TeEnabled && !isMatch) {
							skSum += value;
						}
                		break;
					}
				}
			}
			// Slots 45 and 46 of SkillNames carry derived values, the return ratio as a percent
			// and the skill total, rather than skills.
			sec.emh(SkillNames[45], GetReturnRatio() * 100, ConfigStore.Config);
			sec.emh(SkillNames[46], skSum, ConfigStore.Config);
			for (int i = 0; i < 18; i++) {
				sec.emh(TournamentScheduler.TalentNames[i], Talent[i], ConfigStore.Config);
			}
			for (int i = 0; i < AnimationKeys.Length; i++) {
				sec.emg(AnimationKeys[i], AnimationNames[i], ConfigStore.Config);
			}
			sec.emg("Grunt", Grunt, ConfigStore.Config);
			sec.emh("GruntFreq", GruntFrequency, ConfigStore.Config);
			WritePhotos(sec);
		} else {
			RefreshNames(true);
		}
		

		// Only players with a tour number get names, ranks, birthday, age and talent count
		// written.
		if (TourNum != -1) {
			sec.emg("NameS", cls, ConfigStore.Config);
			sec.emg("NameVS", clt, ConfigStore.Config);

			if (CGame.WorldTour.CupMatches != null && TourNum < CGame.WorldTour.CupMatches.Length) {
				Competitor stats = CGame.WorldTour.GetPlayer(TourNum);

				TourLevel tour;
				// Mode None takes the tour level from the active schedule's tournament category;
				// the other modes use the player's own junior state.
				if (mode == SaveMode.None) {
					TournamentScheduler.TournamentInfo ct = CGame.WorldTour.SetCurrentEntry(CGame.WorldTour.ActiveSchedule.TrnNum);
					tour = CGame.WorldTour.Categories[(int)ct.Category].Tour;
				} else {
					tour = GetTourLevel();
				}

				// Rank is the better of the singles and doubles positions (Compet 0 and 1). When
				// the tour level is fnj, the Rank[1] lists are counted too. Positions are 0-based,
				// hence the +1.
				short r = (short)Mathf.Min(stats.Compet[0].Rank[0][0].Pos, stats.Compet[1].Rank[0][0].Pos);
				if (tour == TourLevel.fnj) {
					r = (short)Mathf.Min(r, Mathf.Min(stats.Compet[0].Rank[1][0].Pos, stats.Compet[1].Rank[1][0].Pos));
				}
				sec.emh("Rank", r + 1, ConfigStore.Config);
				sec.emh("RankS", stats.Compet[0].Rank[(int)tour][0].Pos + 1, ConfigStore.Config);
				sec.emh("RankD", stats.Compet[1].Rank[(int)tour][0].Pos + 1, ConfigStore.Config);
				
				sec.emh("InjuryNum", stats.HasFlag(Competitor.PlayerFlags.Retired) ? 0 : -1, ConfigStore.Config);
				sec.emg("Country", CGame.WorldTour.Countries[Country].Country2, ConfigStore.Config);
				sec.emg("Country3L", CGame.WorldTour.Countries[Country].Venue, ConfigStore.Config);
			}
			sec.emh("BdDay", BirthAndCareerDates[0], ConfigStore.Config);
			sec.emh("BdMonth", BirthAndCareerDates[1], ConfigStore.Config);
			
			int year;
			// Result mode takes the first career year whose rank reached BestRank, or the birth
			// year plus 25 when none did. With a career start of 2010, ranks 40, 12 and 9, and
			// BestRank 12, the year is 2011.
			if (mode == SaveMode.Result) {
				year = BirthAndCareerDates[2] + 25;
				for (int i = 0; i < BirthAndCareerDates[5]; i++) {
					int rk = (int)RankPerYear[i];
					if (rk >= 0 && rk <= BestRank) {
						year = BirthAndCareerDates[4] + i;
						break;
					}
				}
			} else {
				year = CGame.WorldTour.Calendar.GetYear();
			}
			// UpdateAgeStatus also refreshes Rank, Junior and the junior fields, so every mode
			// other than None changes this instance.
			int age = mode != SaveMode.None ? (int)UpdateAgeStatus(year) : GetAge();
			
			sec.emh("FavGround", FavGroundLevel, ConfigStore.Config);
			sec.emh("Age", age, ConfigStore.Config);
			sec.emh("JuniorNbDay", JuniorNbDay, ConfigStore.Config);
			sec.emi("Junior", IsJunior(), ConfigStore.Config);
			
			//NbTalent
			int nbTalents = 0;
			for (int i = 0; i < 18; i++) {
				if (Talent[i] > 0) {
					nbTalents++;
				}
			}
			sec.emh("NbTalent", nbTalents, ConfigStore.Config);
			sec.emi("Female", CGame.WorldTour.IsActive, ConfigStore.Config);

			if (mode != SaveMode.None) {
				sec.emh("Soul", 2, ConfigStore.Config);
			}
		}
		sec.emg("Strategy", Strategy, ConfigStore.Config);

		if (mode != SaveMode.Minimal) {
			sec.emg("Name", Name, ConfigStore.Config);
			sec.emh("TourNum", TourNum, ConfigStore.Config);
			sec.emh("Style", (byte)Style, ConfigStore.Config);
			sec.emh("Hand", Talent[HandTalentIndex], ConfigStore.Config);
			sec.emh("MuscleMass", Talent[29], ConfigStore.Config);
			sec.emh("Height", GetHeight(), ConfigStore.Config);
			sec.emh("Weight", GetWeight(), ConfigStore.Config);
			sec.emh("ProHeight", Talent[33], ConfigStore.Config);
			sec.emh("ProWeight", Talent[34], ConfigStore.Config);
			sec.emh("DoubleHandBH", Talent[31], ConfigStore.Config);
			sec.emh("DoubleHandFH", Talent[32], ConfigStore.Config);
		}

		// Dev mode only: ratings for the surface forced in config, or with no surface factors when
		// it is -1.
		if (GameSettings.m_pDevMode.cmf() && isRunning) {
			int ws = ConfigStore.Config.enb("WT_Intern", "ForceSurface", -1);
			float sAvg = ComputeForces(ws);
			sec.emh("ForceRally", Forces[0], ConfigStore.Config);
			sec.emh("ForceReturn", Forces[1], ConfigStore.Config);
			sec.emh("ForceServe", Forces[2], ConfigStore.Config);
			sec.emh("ForceNorm", sAvg, ConfigStore.Config);
		}
	}
	
	/// <summary>
	/// Writes a path and size for each key in PhotoKeys. With fewer photos than keys the last photo
	/// is reused, so a single photo fills both the headshot and body keys.
	/// </summary>
	internal void WritePhotos(IniFile.CSection a) {
		a.emi("HavePhotos", Photos != null, ConfigStore.Config);
		
		if (Photos != null) {
			for (int i = 0; i < PhotoKeys.Length; i++) {
				int ii = i < Photos.Length ? i : Photos.Length - 1;
				string path = string.Format("{0}/{1}/{2}", PhotoFolder, (CGame.WorldTour.IsActive ? "WTA" : "ATP"), Photos[ii].Name);
				a.emg(PhotoKeys[i], path, ConfigStore.Config);
				a.emh(PhotoKeys[i] + "Rx", Photos[ii].Size.x, ConfigStore.Config);
				a.emh(PhotoKeys[i] + "Ry", Photos[ii].Size.y, ConfigStore.Config);
			}
		}
	}
	
	/// <summary>
	/// Fills a with Skill, then shifts the FormBonusSkills by a bonus of 20 × Lerp(-0.5, 1,
	/// Skill[36]/100): -10 at 0, 5 at 50 and 20 at 100. For players without the Human2 flag, a
	/// positive bonus is quartered when GetSingleDouble is negative and halved when it is below
	/// 0.25; a negative bonus is halved when it is positive. Points pushed past 0 or 100 are spread
	/// over ReserveSkills.
	/// </summary>
	internal void ApplyFormBonus(float[] a) {
		float petitPoucentage = 20 * Mathf.Lerp(-0.5f, 1.0f, Skill[36] * 0.01f);
		float nbPointsReserve = 0;
		float totDif = 0;
		for (int i = 0; i < 42; i++) {
			a[i] = Skill[i];
		}
		
		if (!CGame.WorldTour.GetPlayer(TourNum).HasFlag(Competitor.PlayerFlags.Human2)) {
			float nemp = GetSingleDouble(-2);
			if (petitPoucentage > 0) {
				if (nemp < 0) {
					petitPoucentage *= 0.25f;
				} else if (nemp < 0.25f) {
					petitPoucentage *= 0.5f;
				}
			} else if (nemp > 0) {
				petitPoucentage *= 0.5f;
			}
		}
		petitPoucentage = Mathf.Round(petitPoucentage);
		// A bonus that rounds to zero leaves a as a plain copy of Skill.
		if (Mathf.Abs(petitPoucentage) < 0.5f) {
			return;
		}
		for (int i = 0; i < FormBonusSkills.Length; i++) {
			SkillKind skIndex = FormBonusSkills[i].Skill;
			float v = a[(int)skIndex];
			// Each skill gets the bonus times its weight, rounded; a value past 0 or 100 is
			// clamped and the excess is recorded in nbPointsReserve.
			v += Mathf.Round(petitPoucentage * FormBonusSkills[i].Weight);
			if (v > 100) {
				nbPointsReserve = v - 100;
				v = 100;
			} else if (v < 0) {
				nbPointsReserve = v;
				v = 0;
			}
			a[(int)skIndex] = v;
		}
		
		int nbPasses = 0;
		// Stops once the leftover is under half a point, when every reserve skill is at 100, or
		// after five passes.
		while (Mathf.Abs(nbPointsReserve) > 0.5f) {
			bool stop = true;
			for (int i = 0; i < ReserveSkills.Length; i++) {
				if (a[(int)ReserveSkills[i].Skill] < 100) {
					totDif += ReserveSkills[i].Weight;
					stop = false;
				}
			}
			if (stop) {
				break;
			}
			petitPoucentage = Mathf.Round(nbPointsReserve / totDif);
			nbPointsReserve = 0;
			for (int i = 0; i < ReserveSkills.Length; i++) {
				SkillKind skIndex = ReserveSkills[i].Skill;
				float v = a[(int)skIndex];
				v += Mathf.Round(petitPoucentage * ReserveSkills[i].Weight);
				if (v > 100) {
					nbPointsReserve = v - 100;
					v = 100;
				} else if (v < 0) {
					nbPointsReserve = v;
					v = 0;
				}
				a[(int)skIndex] = v;
			}
			if (++nbPasses >= 5) {
				break;
			}
		}
	}
	
	/// <summary>
	/// Whole years from the birth year to the calendar's start year plus offset. With a, one is
	/// subtracted while BirthAndCareerDates[3] is greater than Calendar.Humidity.
	/// </summary>
	internal int GetAge(bool a = true) {
		int res = CGame.WorldTour.Calendar.StartYear + CGame.WorldTour.Calendar.StartOffset - BirthAndCareerDates[2];
		if (a && BirthAndCareerDates[3] > CGame.WorldTour.Calendar.Humidity) {
			res--;
		}
		return res;
	}

	/// <summary>
	/// Runs ComputeSkills(-2) and returns the weighted, normalized sum of three ratings from
	/// CGame.WorldTour, writing them into c (by default the shared Forces). a picks a surface whose
	/// court factors are loaded into the shared CourtFactors; -1 uses none. b is passed on to the
	/// rating calls.
	/// </summary>
	internal float ComputeForces(int a = -1, int b = -1, float[] c = null) {
		float[] d = null;
		ComputeSkills(-2);
		if (a != -1) {
			CGame.WorldTour.LoadCourtFactor(a, CourtFactors, 2f);
			d = CourtFactors;
		}
		if (c == null) {
			c = Forces;
		}
		c[0] = CGame.WorldTour.ComputeEffectiveRating(this, b, d, 0f, null, true, 0);
		c[1] = CGame.WorldTour.ComputeBaseRating(this, b, d);
		c[2] = CGame.WorldTour.ComputeBreakChance(this, b, d, 1f, null, null, 0f, -1);
		float result = 0;
		for (int i = 0; i < 3; i++) {
			result += c[i] * RatingWeights[i];
		}
		return result / RatingWeightTotal;
	}

	//Returns max value this stat can reach for this player
	internal float GetMaxPotential(SkillKind a, PotentialScope b = PotentialScope.Normal) {
		float r = 100f;
		switch (a) {
		case SkillKind.fsa:
		case SkillKind.bkd:
			// Only fsa gets this cap; bkd shares the case but keeps 100. Skill[23] of 60 and
			// Skill[21] of 60 give 120 × 0.667 ≈ 80.
			if (a != SkillKind.bkd && b != PotentialScope.Ignore && b != PotentialScope.Any) {
				r = Mathf.Min(r, (Skill[23] + Skill[21]) * 0.667f);
			}
			break;
		case SkillKind.fru:
		case SkillKind.frx:
		case SkillKind.doo:
			// The cap is 80% of the same two skills' sum, at most 100: 60 and 60 give 96.
			r = (b == PotentialScope.Ignore || b == PotentialScope.Any) ? 100f : Mathf.Min(100.0f, (Skill[23] + Skill[21]) * 0.8f);
			break;
		case SkillKind.fsp:
			r = b == PotentialScope.Any ? 100 : Skill[25];
			break;
		}
		
		if (b == PotentialScope.Raw || !TournamentScheduler.EnabledSkills[(int)a]) {
			return Mathf.Min(100f, r);
		}
		
		// Potentials are created lazily the first time a cap is needed.
		if (Potential[0] == 0) {
			ResetPotential();
		}
		
		if (b != PotentialScope.Ignore) {
			Competitor sta = CGame.WorldTour.GetPlayer(TourNum);
			if (sta.Human) {
				r = Mathf.Min(r, CGame.WorldTour.GetZoneCell(sta).Ratings[(int)a]);
			}

			if (sta.Promoted) {
				for (int i = 0; i < CGame.WorldTour.Agendas.Length; i++) {
					TournamentScheduler.BoardDisplay stge = CGame.WorldTour.Agendas[i];
					if (stge.TourNum == TourNum) {
						// The agenda's Index out of 52 moves the cap from the stored potential
						// toward the agenda's SkillGain; index 26 sits halfway.
						float w = stge.Index / 52f;
						float pot = Mathf.Lerp(Potential[(int)a], stge.SkillGain[(int)a], w);
						r = Mathf.Min(r, pot);
					}
				}
			}
		}

		return Mathf.Min(Potential[(int)a], r);
	}

	internal float GetAdjustedPotential(SkillKind a) {
		float b;
		return GetPotentialWithRank(a, out b);
	}
	
	/// <summary>
	/// Caps the Ignore-scope potential by a growth curve. The full-development age is 18 minus up
	/// to 2 years for Talent[15]: 100 gives 16 and 50 gives 17. At 15 and a half with a full age of
	/// 17, progress is 1.5 / 2.5 = 0.6, allowing Lerp(BaseSkillCap, 100, 0.6). b gets that cap; the
	/// return value is halfway between it and 100.
	/// </summary>
	internal float GetPotentialWithRank(SkillKind a, out float b) {
		float r = GetMaxPotential(a, PotentialScope.Ignore);
		int age = 18 - Mathf.RoundToInt(2.0f * Talent[15] * 0.01f);
		float ageFix = CGame.WorldTour.Calendar.Humidity / 365f;
		float prog = Mathf.Min(1f, (GetAge(false) - 14 + ageFix) / (age - 14 - 0.5f));
		
		r = Mathf.Min(r, Mathf.Lerp(CGame.WorldTour.BaseSkillCap, 100, prog));

		b = r;
		return Mathf.Lerp(r, 100, 0.5f);
	}

	/// <summary>
	/// When Potential is unset (slot 0 is 0) or a forces it, each potential becomes the midpoint
	/// between the preview skill and 100 (60 gives 80), or 100 for disabled skills. A human
	/// player's Skill is saved to SkillSnapshot first and restored after, since ComputeSkills
	/// overwrites it. Unless a is set, UpdateFatigue follows; it recomputes (dividing out the old
	/// fatigue) only when potentials already existed.
	/// </summary>
	internal void ResetPotential(bool a = false) {
		bool recompute = false;
		if (Potential[0] == 0 || a) {
			Competitor sta = CGame.WorldTour.GetPlayer(TourNum);

			if (sta.Human) {
				CAssert.Check(SkillSnapshot.Length == Skill.Length, "");
				for (int i = 0; i < SkillSnapshot.Length; i++) {
					SkillSnapshot[i] = Skill[i];
				}
			}
			
			// Default arguments ask for the best-rank preview, which ComputeSkills runs for humans
			// too.
			ComputeSkills();
			for (int i = 0; i < 42; i++) {
				if (!TournamentScheduler.EnabledSkills[i]) {
					Potential[i] = 100;
					continue;
				}
				Potential[i] = (Skill[i] + 100) * 0.5f;
			}
			
			if (sta.Human) {
				for (int i = 0; i < SkillSnapshot.Length; i++) {
					Skill[i] = SkillSnapshot[i];
				}
			}
		} else {
			recompute = true;
		}
		if (!a) {
			UpdateFatigue(recompute);
		}
	}
	
	/// <summary>
	/// Scales down the potentials of FatigueSkills once the fractional age, minus an offset for
	/// human or promoted players, passes OldAgeEnd. FatigueLevel = (1 - min(1, base potential)) ×
	/// years past OldAgeEnd / (DefaultCoachLevel - 10). Above 1, the excess is halved and the
	/// result capped at 2, so 1.6 becomes 1.3. Potentials are multiplied by 1 - MaxPhysicalDrop ×
	/// FatigueLevel.
	/// </summary>
	internal void UpdateFatigue(bool a = false) {
		Competitor sta = CGame.WorldTour.GetPlayer(TourNum);
		// Humans with zero morale or the 30000 best-rank value get their potentials rebuilt from
		// difficulty settings, and their age ignores the birthday offset.
		bool isLocalTourGen = sta.Human && (sta.Morale == 0 || BestRank == 30000);
		float age = GetAge(!isLocalTourGen);
		float gainPercent = FatigueLevel;
		FatigueLevel = 0;
		int jd = CGame.WorldTour.Calendar.Humidity;
		int sd = isLocalTourGen ? 0 : BirthAndCareerDates[3];
		float ageFix = (jd - sd) / 364f;
		// A negative day difference is wrapped by adding one year's fraction.
		if (ageFix < 0) {
			ageFix++;
		}
		age += ageFix;
		
		//Initial Potential
		if (isLocalTourGen) {
			if (CGame.WorldTour.GetZoneCell(sta).Category == TourLevel.fni) {
				float def = ConfigStore.Config.ene("WT_Training", TournamentScheduler.PotentialKeys[CGame.WorldTour.Calendar.Difficulty], 100);
				for (int i = 0; i < 42; i++) {
					Potential[i] = TournamentScheduler.IsSkillDisabled((SkillKind)i) ? 100 : def;
				}
			} else {
				for (int i = 0; i < 42; i++) {
					Potential[i] = 100;
				}
			}
		}
		
		float persIndex = 0;
		float initialPotential = Talent[13] * 0.01f * 0.3f;
		if (sta.Human) {
			CoachState.PlayerState h = CGame.WorldTour.GetZoneCell(sta);
			persIndex = h.Weight;
			initialPotential += h.Reach * 0.01f;
		} else if (sta.Promoted) {
			for (int i = 0; i < CGame.WorldTour.Agendas.Length; i++) {
				TournamentScheduler.BoardDisplay stge = CGame.WorldTour.Agendas[i];
				if (stge.TourNum == TourNum) {
					persIndex = stge.Scale;
					initialPotential += stge.Bias * 0.01f;
					break;
				}
			}
		}
		age -= persIndex;
		
		// At or below OldAgeEnd, FatigueLevel stays 0 and potentials are left as they are.
		if (age <= CGame.WorldTour.OldAgeEnd) {
			return;
		}
		// A base potential of 0.3, two years past OldAgeEnd and a DefaultCoachLevel of 20 give 0.7
		// × 2 / 10 = 0.14.
		FatigueLevel = (1 - Mathf.Min(1, initialPotential)) * (age - CGame.WorldTour.OldAgeEnd) / (CGame.WorldTour.DefaultCoachLevel + 18 - 28);
		if (FatigueLevel > 1) {
			FatigueLevel -= (FatigueLevel - 1) * 0.5f;
			FatigueLevel = Mathf.Min(2, FatigueLevel);
		}
		float newPotential = 1 - CGame.WorldTour.MaxPhysicalDrop * FatigueLevel;
		
		//If we're recomputing with a different percent, remove the previous recompute percent and apply new one
		if (a) {
			float prevProg = 1 - CGame.WorldTour.MaxPhysicalDrop * gainPercent;
			newPotential /= prevProg;
			if (newPotential == 1) {
				return;
			}
		}

		for (int i = 0; i < FatigueSkills.Length; i++) {
			Potential[(int)FatigueSkills[i]] *= newPotential;
		}
	}
	
	//-------------------------------------------------------------------
	internal void ApplyDevelopment(float[] a, float b) {
		if (b <= 1) {
			float ms = (b + 1) * 0.5f;
			for (int i = 0; i < 42; i++) {
				if (TournamentScheduler.SlotUnlocked[i]) {
					Skill[i] = a[i] * (ExtraVarianceSkills[i] ? ms : b);
				}
			}
		} else {
			b--;
			float term = b * 0.5f;
			for (int i = 0; i < 42; i++) {
				if (TournamentScheduler.SlotUnlocked[i]) {
					float coef = ExtraVarianceSkills[i] ? term : b;
					Skill[i] = a[i] + Mathf.Max(0.5f, (100 - a[i]) * coef);
				}
			}
		}
	}
	
	//-------------------------------------------------------------------
	internal float GetReturnRatio() {
		float th = 80 - Skill[20] * 0.6f;
		if (Skill[24] >= th) {
			return 1;
		}
		return 1 - (th - Skill[24]) / 100;
	}
	
	//-------------------------------------------------------------------
	internal int GetRetireYear(bool a) {
		int career = BirthAndCareerDates[4];
		if (!a) {
			return career;
		}
		int d = BirthAndCareerDates[4] - BirthAndCareerDates[2];
		if (d > 18) {
			return career;
		}
		return career - Mathf.Max(0, d - 14);
	}
	
	//-------------------------------------------------------------------
	internal float GetRankInYearOffset(int a) {
		short ct = BirthAndCareerDates[5];
		BirthAndCareerDates[5] = (short)RankPerYear.Length; //Current count can be less at the start of the year
		float res = GetYearRank(ct - 1 + a, true);
		BirthAndCareerDates[5] = ct;
		return res;
	}
	
	//-------------------------------------------------------------------
	internal float GetYearRank(int a, bool b = false, bool c=true) {
		if (a >= 1900) {
			a -= BirthAndCareerDates[4];
		}
		CAssert.Check(a < BirthAndCareerDates[5] && (BirthAndCareerDates[5] != 0 || CGame.WorldTour.GetPlayer(TourNum).HasFlag(Competitor.PlayerFlags.Reserved)) && !(a < -5), "");
		if (b && a >= 0) {
			for (; a < BirthAndCareerDates[5] && RankPerYear[a] == -1; a++) {
			}
		}
		if (a >= BirthAndCareerDates[5]) {
			a = BirthAndCareerDates[5] - 1;
		}
		// Walks back past -2 entries (and -1 with b) to the last real rank.
		for (; a >= 0 && (RankPerYear[a] == -2 || (b && RankPerYear[a] == -1)); a--) {
		}
		
		float ret;
		if (a < 0) {
			// A career start at age 16 turns index -1 into 16 - 1 - 18 = -3. With StartRank 30000
			// and BestRank 101, rank1 = 125 + 10 × 30 = 425 and rank2 = Lerp(900, 1200, 0.2) =
			// 960; 3/5 of the way gives 746.
			if (IsJunior() && c) {
				int d = BirthAndCareerDates[4] - BirthAndCareerDates[2];
				a = d + a - 18;
				if (a < 0 && a > -5) {
					int rank1 = (StartRank >= 30000 || d > 18) ? 125 + (int)(Mathf.Sqrt(BestRank - 1) * 30) : StartRank;
					int rank2 = (int)Mathf.Lerp(900, 1200, Mathf.Min(1, (BestRank - 1) / 500f));
					ret = Mathf.Floor(Mathf.Lerp(rank1, rank2, -a / 5f));
				} else {
					ret = 30000;
				}
			} else {
				ret = a == -1 ? StartRank : 30000;
			}
		} else {
			ret = RankPerYear[a];
		}
		
		return !b ? Mathf.Floor(ret) : ret;
	}
	
	/// <summary>
	/// Invalidates ComputeSkills' cache so the next request recomputes, even for the same year.
	/// </summary>
	internal void ResetRank() {
		LastRequestedRank = -999;
	}
	
	//-------------------------------------------------------------------
	//a is a year; if -1, use best rank
	internal bool ComputeSkills(int a = -1, float b = -1) {
		int initY = a;
		CAssert.Check(TourNum != 7303, "");
		if (a == -2 || a == -3) {
			a = CGame.WorldTour.Calendar.GetYear();
			if (initY == -2) {
				if (a >= BirthAndCareerDates[4] + BirthAndCareerDates[5]) {
					initY = a = -1;
				} else {
					initY = a;
				}
			}
		}
		
		bool preview = b == -1 && a == -1;
		// Humans are recomputed only for the best-rank preview or an explicit b; other players
		// skip when asked again for the same year until ResetRank.
		if (CGame.WorldTour.GetPlayer(TourNum).Human) {
			if (!preview && b == -1) {
				return false;
			}
		} else if (b == -1 && initY == LastRequestedRank) {
			return false;
		}

		if (a != -1 && b == -1) {
			// Adding 0.1 before truncating makes a stored 2.95 and a stored 3 both map to source
			// 3.
			int spec = (int)(ConfigEntry.cmc() + 0.1f);
			switch ((RankSource)spec) {
			case RankSource.Default:
				break;
			case RankSource.Reset:
				for (int i = 0; i < 42; i++) {
					Skill[i] = BaseSkills[i];
				}
				return true;
			case RankSource.BestRank2:
				b = BestRank;
				break;
			case RankSource.BestYear:
				// Picks the career year with the best rank, breaking ties toward the larger stored
				// value. With no years recorded, the year is left as it was.
				if (BirthAndCareerDates[5] == 0) {
					break;
				}
				int tn = 0;
				int min = (int)RankPerYear[0];
				for (int i = 1; i < BirthAndCareerDates[5]; i++) {
					int rk = (int)RankPerYear[i];
					if (rk >= 0) {
						if (rk < min || rk == min && RankPerYear[i] > RankPerYear[tn]) {
							tn = i;
							min = rk;
						}
					}
				}
				a = tn + BirthAndCareerDates[4];
				break;
			// Any other setting is taken as a year, used only when it falls within the recorded
			// career.
			default:
				if (b != BestRank || a >= 1900) {
					int idx = spec - BirthAndCareerDates[4];
					if (idx >= 0 && idx < BirthAndCareerDates[5]) {
						a = spec;
					}
				}
				break;
			}
		}
		
		LastRequestedRank = (short)initY;

		if (b == -1) {
			if (a == -1) {
				b = BestRank;
			} else {
				int br = -1;
				a -= BirthAndCareerDates[4];
				// For the last recorded year, that year's rank br is kept aside and the previous
				// year's rank becomes the base.
				if (a == BirthAndCareerDates[5] - 1 && BirthAndCareerDates[5] > 0) {
					br = (int)RankPerYear[a];
					a--;
				}
				b = GetYearRank(a, true);
				if (b == -4) {
					// When GetYearRank returns -4, the ranking is updated and the rank read again.
					CGame.WorldTour.UpdatePlayerRanking(this, false, a);
					b = GetYearRank(a, true);
				}
				// A worse final year drags the rank down by (gap + 1)^0.7: a base of 10 and br of
				// 50 give 41^0.7 ≈ 13, so 23.
				if (br > b) {
					b += (int)Mathf.Pow(br - b + 1, 0.7f);
				} else if (a >= 0) {
					float rk = Mathf.Floor(b);
					// A player whose previous year was at least twice worse than rank + 25 gets a
					// small fractional boost, kept within the same whole rank: rank 10 after 100
					// gives 100/35 = 2.86 and adds about 0.012 × 0.71.
					float bestPts = Mathf.Min((float)CGame.WorldTour.ActiveCount, GetYearRank(a - 1));
					float diff = bestPts / (rk + 25);
					if (diff >= 2) {
						float fac = 0.1f - 36 / (rk + 400);
						float diffFac = Mathf.Min(diff * 0.25f, 1);
						b += fac * diffFac;
						if (Mathf.Floor(b) > rk) {
							b = rk + 0.99f;
						}
					}
				}
				if (b >= CGame.WorldTour.ActiveCount) {
					b = CGame.WorldTour.ActiveCount;
				}
			}
		}

		// The whole part indexes the curve and the fraction adds on: 23.4 gives curve(23) + 0.4,
		// clamped to 0 to 1.
		int intRank = Mathf.FloorToInt(b);
		float floatRank = b - intRank;
		float posInLevel = GetRatingCurve(intRank, initY);
		
		float totalDif = 0;
		float success = b < 0 ? -b : Mathf.Clamp(posInLevel + floatRank, 0, 1);
		int nbPasses = 0;
		float zFat = GetSingleDouble(a);
		int zType = zFat > 0 ? -2 : -1;

		float maxPosInLevel = Mathf.Clamp(GetRatingCurve(BestRank, initY), 0, 1);
		// When GetSingleDouble is positive, the doubles rating mode is used and the targets are
		// scaled by DoublesNormCoeff.
		if (zType == -2) {
			posInLevel *= TournamentScheduler.DoublesNormCoeff;
			success *= TournamentScheduler.DoublesNormCoeff;
			maxPosInLevel *= TournamentScheduler.DoublesNormCoeff;
		}
		// Form goes from 0.2 to 1 with strength relative to the player's best: at half the
		// best-rank strength, core skills get 60% of base.
		float globalForm = Mathf.Lerp(0.2f, 1, posInLevel / maxPosInLevel);
		// The rank fraction, as points, is added to each core skill (0.4 adds 40); it is turned
		// back into a fraction further down.
		floatRank *= 100;
		for (int i = 0; i < TournamentScheduler.CoreSkillIds.Length; i++) {
			int skString = (int)TournamentScheduler.CoreSkillIds[i];
			// Skill 36 gets up to 20 points from the doubles weight and, when that weight is
			// positive, a floor near the success level.
			if (skString == 36) {
				float b36 = 20 * Mathf.Max(0, Mathf.Lerp(0.2f, 1, zFat));
				float min36 = 0;
				if (zFat > 0) {
					min36 = 100 * Mathf.Min(0.95f, success + zFat * 0.1f);
				}
				Skill[skString] = Mathf.Max(min36, BaseSkills[skString] * globalForm + b36 + floatRank);
			} else {
				Skill[skString] = Mathf.Max(0, BaseSkills[skString] * globalForm + floatRank);
				// Values past 92.5 (or past the base, if higher) keep 66% of the excess, and again
				// past 96: 100 on a base of 90 becomes 97.45, then about 96.96.
				float t1 = Math.Max(92.5f, BaseSkills[skString]);
				if (Skill[skString] > t1) {
					Skill[skString] = t1 + (Skill[skString] - t1) * 0.66f;
					float t2 = Math.Max(96, BaseSkills[skString]);
					if (Skill[skString] > t2) {
						Skill[skString] = t2 + (Skill[skString] - t2) * 0.66f;
					}
				}
			}
			Skill[skString] = Mathf.Min(100, Skill[skString]);
		}
		
		// Success is raised when the curve built from Skill[27] and Skill[HandTalentIndex]
		// averages below 0.94; the same is done below for Skill[29].
		float malusCoef = (100 - Skill[HandTalentIndex]) * 0.005f + 0.1f;
		float speBonus = Skill[27] / 10.0f;
		float bonusMean = 0;
		for (int i = 0; i <= 20; i++) {
			bonusMean += 1 - Mathf.Pow(i * 0.05f, speBonus) * malusCoef;
		}
		bonusMean /= 21;
		success *= Mathf.Max(1, 0.94f / bonusMean);
		
		//Mass bonus
		float massSpe = Skill[29] / 10;
		float massMean = 0;
		for (int i = 0; i <= 20; i++) {
			massMean += 1 - Mathf.Pow(i * 0.05f, massSpe);
		}
		massMean /= 21;
		massMean = (2 + massMean) * 0.333f;
		success *= Mathf.Max(1, 0.94f / massMean);
		
    	float mid = 1;
    	
		//Make sure we don't have Inf/NaN in surface skills
		for (int i = 37; i <= 41; i++) {
			if (!(Skill[i] >= 0 && Skill[i] <= 100)) {
				Skill[i] = 50;
			}
		}

    	float hi = -1;
    	float lo = -1;
		
		floatRank *= 0.01f;
		
		int mid2 = 0;
		// Each pass builds the trainable skills from BaseSkills with multiplier mid, caps them,
		// computes the three ratings and compares their weighted sum with success. The first pass
		// uses mid 1, the next uses mid = success / result, and once a bound on each side is
		// known, mid is interpolated between them. The loop ends when the difference is under
		// 0.001.
		do {
			float floatR2 = initY == -1 ? 1 : 1 / (1 + FatigueLevel * 0.25f);
			float mid1 = mid / (1 + floatRank);
			for (int i = 0; i < 2; i++) {
				for (int j = 0; j < 42; j++) {
					if (TrainableSkills[j]) {
						if (i == 0) { //Bijective assignement
							// Skills 0, 3 and 6 use mid divided by 1 + the rank fraction.
							float coef = j == 0 || j == 3 || j == 6 ? mid1 : mid;
							// Above 1 the value grows faster: base 60 at 1.5 gives 45 + 20 + 30 =
							// 95. Past 90, a value keeps a third of the excess, or a tenth when
							// success is under 0.8.
							float b0 = coef <= 1 ? BaseSkills[j] * coef : BaseSkills[j] * coef * 0.5f + (coef - 1) * 40 + BaseSkills[j] * 0.5f;
							if (b0 > 90) {
								b0 = 90 + (success < 0.8f ? (b0 - 90) * 0.1f : (b0 - 90) * 0.33f);
							}
							Skill[j] = Mathf.Clamp(b0, 0, 100);
						} else { //Applies potential
							float t = Skill[j];
							// Outside best-rank runs, skills 19 to 23 are scaled by 1 / (1 +
							// FatigueLevel / 4) before the Raw potential cap plus 2 is applied.
							if (floatR2 < 1 && j >= 19 && j <= 23) {
								t *= floatR2;
							}
							Skill[j] = Mathf.Min(t, GetMaxPotential((SkillKind)j, PotentialScope.Raw) + 2);
						}
					}
				}
			}


			// Keeps serve consistency and precision within 15 of serve power: 50, 75 and 60 become
			// 53.75, 73.125 and 61.5.
			float diffF = Skill[7] - Skill[6];
			float diffB = Skill[8] - Skill[6];
			if (diffF > 15 || diffB > 15) {
				float errdist = (Mathf.Max(diffF, diffB) - 15) * 0.75f * 0.25f;
				Skill[6] += errdist * 2;
				if (diffF > diffB) {
					Skill[7] -= errdist;
					float remdist = Skill[7] - Skill[6];
					Skill[8] = Skill[6] + diffB * remdist / diffF;
				} else {
					Skill[8] -= errdist;
					float remdist = Skill[8] - Skill[6];
					Skill[7] = Skill[6] + diffF * remdist / diffB;
				}
			}

			Forces[0] = CGame.WorldTour.ComputeEffectiveRating(this, zType, null, 0f, null, true, 0);
			Forces[1] = CGame.WorldTour.ComputeBaseRating(this, zType, null);
			Forces[2] = CGame.WorldTour.ComputeBreakChance(this, zType, null, 1f, null, null, 0f, -1);
			
			totalDif = 0;
			for (int i = 0; i < 3; i++) {
				totalDif += Forces[i] * RatingWeights[i];
			}
			totalDif /= RatingWeightTotal;

			if (Mathf.Abs(success - totalDif) < 0.001f) {
				break;
			}
			
			CAssert.Check(!float.IsNaN(totalDif), Name);
			// A zero result is replaced so the next division stays finite.
			if (totalDif == 0) {
				totalDif = 0.001f;
			}
			
			if (mid != 1) {
            	if (hi >= 0 && lo >= 0) {
            		float b2 = 0.5f;
            		
            		//Modified dicho to guess better if not too far
            		if (totalDif > success) {
            			// After moving the same way twice, the interpolation leans 35/65 instead
            			// of halving.
            			if (mid2 > 0) {
            				b2 = 0.35f;
            			}
            			lo = mid;
            			mid2 = 1;
            		} else {
            			if (mid2 < 0) {
            				b2 = 0.65f;
            			}
            			hi = mid;
            			mid2 = -1;
            		}
            		mid = Mathf.Lerp(hi, lo, b2);
            	} else {
	            	float ip = success / totalDif;
	            	if (totalDif > success) {
	            		if (lo < 0) {
	            			lo = mid;
	            		} else {
	            			lo = Mathf.Min(lo, mid);
	            		}
	            	} else {
	            		hi = Mathf.Max(hi, mid);
	            	}
	            	if (hi >= 0 && lo >= 0) {
	            		mid = (hi + lo) * 0.5f;
	            	} else {
		            	// With one bound missing, mid scales by success / result, nudged by 1% per
		            	// pass after pass 5 so it keeps moving.
		            	mid *= ip;
		            	if (nbPasses > 5) {
		            		if (ip >= 1) {
		            			mid *= 1 + nbPasses * 0.01f;
		            		} else {
		            			mid *= 1 - nbPasses * 0.01f;
		            		}
		            	}
	            	}
            	}
			} else {
				mid = success / totalDif;
			}
			CAssert.Check(!float.IsNaN(mid), Name);

			nbPasses++;
		} while (nbPasses < 30);
		
		CAssert.Check((nbPasses < 30), Name);
		
		// Outside preview, skill blending is applied and topspin (18) is taken from its base.
		// While JuniorProgress is above 0, it is capped at (Skill[23] + Skill[21]) × 0.8 + 20 × (1
		// - JuniorProgress).
		if (!preview) {
			CGame.WorldTour.ApplySkillBlend(TourNum);
			if (JuniorProgress > 0) {
				float maxT = ((Skill[23] + Skill[21]) * 0.8f) + ((1 - JuniorProgress) * 20);
				Skill[18] = Mathf.Clamp(BaseSkills[18], 0, maxT);
			} else {
				Skill[18] = BaseSkills[18];
			}
		}

		return true;
	}

	/// <summary>
	/// Converts BdDay and BdMonth into a day of year in slot 3 by adding DaysPerMonth for the
	/// earlier months. A month outside 1 to 12 is logged and treated as 1.
	/// </summary>
	internal void ComputeBirthDay() {
		BirthAndCareerDates[3] = BirthAndCareerDates[0]; //BdDOY = BdDay
		if (BirthAndCareerDates[1] <= 0 || BirthAndCareerDates[1] > 12) {
			Debug.LogWarningFormat("Player '{0}' Birth Month is {1}", Name, BirthAndCareerDates[1]);
			BirthAndCareerDates[1] = 1;
		}
		for (int i = 1; i < BirthAndCareerDates[1]; i++) { //Add prev months
			BirthAndCareerDates[3] += TournamentScheduler.DaysPerMonth[i - 1];
		}
	}
	
	//-------------------------------------------------------------------
	internal void LoadOutfits(string path, bool b = false) {
		string section = path;
		section += "_OutFit_";
		int i = 0;
		IniFile.CSection sec;
		for (var s = ConfigStore.Config.emu(); s != null; s = s.ggq as IniFile.CSection) {
			if (ConfigStore.eci(s.lu, section, 0)) {
				string name = s.lu.Substring(section.Length);
				if (name == "Cuff") {
					continue;
				}
				if (i >= Outfit.Length) {
					Debug.LogWarningFormat("Warning: too many Outfit configs for '{0}' (Max = {1:D})\n", section, Outfit.Length);
					break;
				}
				SOutfitCfg cfg = Outfit[i++];
				cfg.Title = name;
				cfg.Key = s.elz("Num", "0");
				// One-digit keys above zero are padded to two digits.
				if (cfg.Key.Length == 1 && ConfigStore.ebv(cfg.Key, 0) > 0) {
					cfg.Key = "0" + cfg.Key;
				}
				cfg.Tint = (byte)s.emc("Model", 0);
				cfg.Grade = (sbyte)Mathf.Max(0, s.emc("Preset", 0));
				cfg.Level = (ushort)(s.emf("Hue", 0) * 4096 / 360);
				cfg.Quality = (byte)Mathf.Clamp(s.eme("Saturation", 1) * 100, 0, 255);
				cfg.Durability = (byte)Mathf.Clamp(s.eme("Brightness", 1) * 100, 0, 255);
				cfg.Wear = (byte)Mathf.Clamp(s.eme("MinSat", 0.25f) * 100, 0, 255);
				cfg.IsSpecial = s.emb("Invert", false);
			}
		}
		while (i < Outfit.Length) {
			Outfit[i].Reset();
			i++;
		}
		sec = ConfigStore.Config.emr(Localizer.dlr(path + "_Face"), true, false);
		for (int j = 0; j < CGame.WorldTour.FacialEntries.Length; j++) {
			TournamentScheduler.EventList.EventEntry faceDef = CGame.WorldTour.FacialEntries[j];
			if (faceDef.Title != null) {
				FaceFeatures[j] = (sbyte)sec.emc(CGame.WorldTour.FacialEntries[j].Title, 0);
			} else if (faceDef.Subtitle != null) {
				FaceFeatures[j] = (sbyte)sec.emc(CGame.WorldTour.FacialEntries[j].Subtitle, 0);
			}
		}
	}
	
	//-------------------------------------------------------------------
	internal void SaveOutfits(string path, bool b = false) {
		string section = path;
		section += "_OutFit_";
		IniFile.CSection sec;
		for (var s = ConfigStore.Config.emu(); s != null; s = s.ggq as IniFile.CSection) {
			if (ConfigStore.eci(s.lu, section, 0)) { //Often there are less OutFit config than there are in a bankFile, so set them to default
				s.emh("Num", 0, ConfigStore.Config);
				s.emh("Model", 0, ConfigStore.Config);
				s.emh("Preset", 0, ConfigStore.Config);
				s.emh("Hue", 0, ConfigStore.Config);
				s.emh("Saturation", 1, ConfigStore.Config);
				s.emh("Brightness", 1, ConfigStore.Config);
				s.emh("MinSat", 0.25, ConfigStore.Config);
				s.emh("Invert", 0, ConfigStore.Config);
			}
		}
		for (int i = 0; i < Outfit.Length; i++) {
			SOutfitCfg cfg = Outfit[i];
			if (cfg.Title.Length == 0) {
				break;
			}
			string sec2 = section + cfg.Title;
			sec = ConfigStore.Config.emr(Localizer.dlr(sec2), true, false);
			if (b) {
				sec.iys = b;
			}
			sec.emg("Num", cfg.Key, ConfigStore.Config);
			sec.emh("Model", cfg.Tint, ConfigStore.Config);
			sec.emh("Preset", cfg.Grade, ConfigStore.Config);
			int hue = cfg.Level;
			if (hue >= 2048) {
				hue -= 4096;
			}
			sec.emh("Hue", hue * 360f / 4096, ConfigStore.Config);
			sec.emh("Saturation", cfg.Quality / 100f, ConfigStore.Config);
			sec.emh("Brightness", cfg.Durability / 100f, ConfigStore.Config);
			sec.emh("MinSat", cfg.Wear / 100f, ConfigStore.Config);
			sec.emi("Invert", cfg.IsSpecial, ConfigStore.Config);
		}
		for (int i = 0; i < AnimationKeys.Length; i++) {
			ConfigStore.Config.enf(path, AnimationKeys[i], AnimationNames[i]);
		}
		ConfigStore.Config.enf(path, "Grunt", Grunt);
		ConfigStore.Config.enh(path, "GruntFreq", GruntFrequency);
		WriteHeadScales(path);
		sec = ConfigStore.Config.emr(path + "_Face", true, false);
		for (int i = 0; i < CGame.WorldTour.FacialEntries.Length; i++) {
			TournamentScheduler.EventList.EventEntry faceDef = CGame.WorldTour.FacialEntries[i];
			float minV = FaceFeatures[i];
			if (faceDef.Title != null) {
				sec.emh(faceDef.Title, minV, ConfigStore.Config);
			}
			if (faceDef.Subtitle != null) {
				sec.emh(faceDef.Subtitle, -minV, ConfigStore.Config);
			}
		}
	}
	
	//-------------------------------------------------------------------
	internal int GetJuniorYears() {
		if (CachedJuniorYears == -1) {
			int d = BirthAndCareerDates[4] - BirthAndCareerDates[2];
			CachedJuniorYears = (sbyte)Mathf.Max(0, 18 - d);
			for (int i = 0; i < CachedJuniorYears; i++) {
				int rank = (int)GetYearRank(i, false, false);
				if (rank >= 0 && rank <= BaseRankLimit) {
					CachedJuniorYears = (sbyte)i;
					break;
				}
			}
		}
		return CachedJuniorYears;
	}

	/// <summary>
	/// Career start year plus junior years.
	/// </summary>
	internal int GetLastYear() {
		return BirthAndCareerDates[4] + GetJuniorYears();
	}
	
	//-------------------------------------------------------------------
	internal float GetCondition(int a = -1) {
		return Mathf.Round(Mathf.Lerp(100, 20, a <= 0 ? GetJuniorFactor() : a / 4f));
	}
	
	//-------------------------------------------------------------------
	internal float UpdateAgeStatus(int a = -1) {
		if (a == -1) {
			a = CGame.WorldTour.Calendar.GetYear();
		}
		Rank = (short)GetYearRank(a, false, false);
		float ret = a - BirthAndCareerDates[2];
		Competitor sta = CGame.WorldTour.GetPlayer(TourNum);
		if (sta.Human) {
			CoachState.PlayerState h = CGame.WorldTour.GetZoneCell(sta);
			Junior = ret <= 18 && h.Category == TourLevel.fnj && !h.Pending;
		} else {
			// A non-human junior must be 18 or younger, must not be a first-year entry in the
			// tour's first year, and once the career has started must be ranked worse than
			// BaseRankLimit.
			Junior = ret <= 18 && (BirthAndCareerDates[4] != CGame.WorldTour.FirstYears[CGame.WorldTour.TourIndex] || a != CGame.WorldTour.FirstYears[CGame.WorldTour.TourIndex]) 
				&& ((BirthAndCareerDates[4] <= a && Rank > 0) ? Rank > BaseRankLimit : true);
		}
		IsLastJuniorYear = Junior && ret == 18;
		
		int sd = GetDaysOffset(a);
		ret += (sd - BirthAndCareerDates[3]) / 365f;
		IsUnder18 = ret <= 18;
		
		JuniorNbDay = Mathf.Max(0, 365 * 18 - ((a - BirthAndCareerDates[2]) * 365 + sd - BirthAndCareerDates[3]));
		if (IsUnder18) {
			JuniorProgress = Mathf.Max(0, (18 - ret) / 4);
		} else {
			JuniorProgress = 0;
		}

		if (Junior) {
			// The junior rank is read again, this time allowing the pre-career interpolation.
			Rank = (short)GetYearRank(a - BirthAndCareerDates[4]);
		}
		
		ConditionLevel = 1;
		return ret;
	}
	
	//-------------------------------------------------------------------
	internal static int GetDaysOffset(int a) {
		int sd = CGame.WorldTour.Calendar.Humidity;
		if (CGame.WorldTour.Calendar.Week == 0) { //Start of year
			return -7;
		}
		if (CGame.WorldTour.Calendar.Week >= 52) {
			int lastYear = CGame.WorldTour.Calendar.StartYear + CGame.WorldTour.Calendar.StartOffset;
			if (a > lastYear) {
				sd -= (a - lastYear) * 365;
			}
		}
		return sd;
	}
	
	//-------------------------------------------------------------------
	internal float GetJuniorFactor() {
		int curY = CGame.WorldTour.Calendar.GetYear();
		float pos = curY - BirthAndCareerDates[2];
		pos += GetDaysOffset(curY) / 365f;
		return Mathf.Clamp01((18 - pos) / 4);
	}

	internal bool IsJunior() {
		return Junior;
	}
	internal bool IsJuniorOnly() {
		return Junior && !IsLastJuniorYear;
	}
	
	//-------------------------------------------------------------------
	internal int GetCareerStartYear() {
		int age = BirthAndCareerDates[4] - BirthAndCareerDates[2];
		if (age <= 18) {
			int bd = Mathf.Max(0, age - 14);
			return BirthAndCareerDates[4] - bd;
		}
		return BirthAndCareerDates[4];
	}
	
	/// <summary>
	/// Under 18, height shrinks by 0.13 × JuniorProgress^2.3 + 1.5%: 185 with progress 0.5 gives
	/// about 177.
	/// </summary>
	internal float GetHeight() {
		if (IsUnder18) {
			float shrink = Mathf.Pow(JuniorProgress, 2.3f) * 0.13f + 0.015f;
			return Mathf.Round(Talent[33] * (1 - shrink));
		}
		return Talent[33];
	}
	/// <summary>
	/// Weight shrinks by 0.3 × JuniorProgress^1.5 + 4.84%: 85 with progress 0.5 gives about 72.
	/// </summary>
	internal float GetWeight() {
		if (IsUnder18) {
			float shrink = Mathf.Pow(JuniorProgress, 1.5f) * 0.3f + 0.0484f;
			return Mathf.Round(Talent[34] * (1 - shrink));
		}
		return Talent[34];
	}
	
	//-------------------------------------------------------------------
	internal TourLevel GetTourLevel() {
		// Juniors in their last junior year already count at level fni.
		if (!Junior || IsLastJuniorYear) {
			return TourLevel.fni;
		}
		return TourLevel.fnj;
	}
	
	/// <summary>
	/// Doubles weight for a year: -1 gives the default and -2/-3 mean the current year. From year
	/// BirthAndCareerDates[7] on (when it is set) the weight is 1. Outside the recorded years
	/// juniors get a quarter of the default, and unset per-year entries fall back to the default.
	/// </summary>
	internal float GetSingleDouble(int a = -2) {
		if (a == -1) {
			return DefaultSingleDouble;
		}
		if (a == -2 || a == -3) {
			a = CGame.WorldTour.Calendar.GetYear();
		}
		if (BirthAndCareerDates[7] != 0 && a >= BirthAndCareerDates[7]) {
			return 1;
		}
		if (a >= 1900) {
			a -= BirthAndCareerDates[4];
		}
		if (a < 0 || a >= BirthAndCareerDates[5]) {
			CAssert.Check(a < 0 && Junior || a == -1, "");
			if (Junior) {
				return DefaultSingleDouble * 0.25f;
			}
			return DefaultSingleDouble;
		}
		if (SingleDoublePerYear != null && a < SingleDoublePerYear.Length && SingleDoublePerYear[a] != -10) {
			return SingleDoublePerYear[a];
		}
		return DefaultSingleDouble;
	}
	
	//-------------------------------------------------------------------
	internal void ResetSingleDouble(float a) {
		DefaultSingleDouble = a;
		if (SingleDoublePerYear != null) {
			for (int i = 0; i < SingleDoublePerYear.Length; i++) {
				SingleDoublePerYear[i] = -10;
			}
		}
	}
	
	//-------------------------------------------------------------------
	internal bool IsAchievementEligible() {
		return CGame.WorldTour.IsUnseatedHuman(this);
	}
	
	//-------------------------------------------------------------------
	internal void AddStat(EAchievementStat a) {
		if (IsAchievementEligible()) {
			AchievementTracker.dyf(a, 1);
		}
	}
	
	//-------------------------------------------------------------------
	internal void AddStatValue(EAchievementStat a, float b) {
		if (IsAchievementEligible()) {
			AchievementTracker.AddValue(a, b);
		}
	}
	
	//-------------------------------------------------------------------
	internal void AddStatCount(EAchievementStat a, int b) {
		if (IsAchievementEligible()) {
			AchievementTracker.dyf(a, b);
		}
	}
	
	//-------------------------------------------------------------------
	internal void UnlockAchievement(EAchievement a) {
		if (IsAchievementEligible()) {
			AchievementTracker.dxx(a);
		}
	}
	
	//Main types
	internal string Name = string.Empty;
	/// <summary>
	/// 16-character form built by RefreshNames, exposed as ShortName.
	/// </summary>
	internal string cls = string.Empty;
	/// <summary>
	/// 8-character form built by RefreshNames, exposed as DisplayName.
	/// </summary>
	internal string clt = string.Empty;
	internal string ShortName { get { return cls; } }
	internal string DisplayName { get { return clt; } }
	/// <summary>
	/// Text after NameSplitIndex, with the index clamped to the name length.
	/// </summary>
	internal string LastName { get { return Name.Substring(Mathf.Min(NameSplitIndex, Name.Length)).TrimStart(); } }
	internal string UpperName { get { return LastName.ToUpperInvariant(); } }
	internal string Strategy = "-1";
	/// <summary>
	/// Indexes 0 to 41 match SkillNames; ComputeSkills rewrites these values from BaseSkills.
	/// </summary>
	internal float[] Skill = new float[42];
	internal float[] BaseSkills = new float[42];
	internal float[] Potential = new float[42];
	internal float[] Talent = new float[38];
	/// <summary>
	/// Slot 0 is the day, 1 the month, 2 the birth year, 3 the day of year, 4 the year of
	/// RankPerYear's first entry, 5 the count of recorded years, and 7 the year from which the
	/// doubles weight is 1.
	/// </summary>
	internal short[] BirthAndCareerDates = new short[8];
	/// <summary>
	/// One name per AnimationKeys entry.
	/// </summary>
	internal string[] AnimationNames = new string[21];
	internal sbyte[] FaceFeatures = new sbyte[30];
	internal SOutfitCfg[] Outfit = ArrayFactory.CreateSOutfitCfgArray(18);
	internal CareerRecord CareerData = new CareerRecord();
	/// <summary>
	/// Clone gives each copy a fresh grid.
	/// </summary>
	internal MatchState[][] Gear = ArrayFactory.CreateFeCellGrid(2, 52);

	/// <summary>
	/// One row per tour index for GetRatingCurve: two rank breakpoints, three curve values and the
	/// exponent for the top ranks.
	/// </summary>
	internal static float[][] RankCurves = new float[][] {
		new float[] { 1200, 100, 0.05f, 0.55f, 0.87f, 1.75f },
		new float[] { 1200,  75, 0.05f, 0.50f, 0.80f, 1.75f },
		new float[] { 1200, 100, 0.05f, 0.55f, 0.87f, 1.25f },
		new float[] { 1200,  75, 0.05f, 0.50f, 0.80f, 1.25f }
	};
	
	internal static string[] dxm { get { return SkillNames; } }

	/// <summary>
	/// Indexes 0 to 41 follow Skill's order; entries 42 to 51 name extra keys, and WriteSection
	/// uses 45 and 46 for derived values.
	/// </summary>
	internal static string[] SkillNames = new string[] {
		"Forehand_Power",
		"Forehand_Consistency",
		"Forehand_Precision",
		"Backhand_Power",
		"Backhand_Consistency",
		"Backhand_Precision",
		"Service_Power",
		"Service_Consistency",
		"Service_Precision",
		"Return",
		"Lob",
		"Passing",
		"Dropshot",
		"Counter",
		"ForehandVolley",
		"BackhandVolley",
		"Smash",
		"NetPresence",
		"Topspin",
		"Speed",
		"Stamina",
		"Tonicity",
		"Reflexes",
		"Strength",
		"ShortTermForm",
		"LongTermForm",
		"InjuryRisk",
		"Concentration",
		"Focus",
		"ColdBlood",
		"Constancy",
		"Tactic",
		"Positioning",
		"SelfEsteem",
		"Motivation",
		"Experience",
		"DoubleSpirit",
		"Surface_Slow",
		"Surface_MidSlow",
		"Surface_Normal",
		"Surface_MidFast",
		"Surface_Fast",
		"SurfaceSpeed",
		"Energy",
		"Stress",
		"EnergyMax",
		"TotalPoints",
		"Level",
		"SubLevel",
		"Preview",
		"AutoPos",
		"Breath"
	};
	
	internal static string[] ShotNames = new string[] {
		"Forehand",
		"Backhand",
		"VolleyFH",
		"VolleyBH",
		"Smash",
		"1stService",
		"2ndService"
	};
	
	internal static float[] RatingWeights = new float[] {
		1.6f, //giveForce
		0.6f, //receiveForce
		0.8f //serveForce
	};
	
	/// <summary>
	/// 42 entries, one per skill, cast to SkillCountMode in WriteSection to decide how each skill
	/// counts toward the total.
	/// </summary>
	internal static int[] SkillCategories = new int[] {
		2, 2, 2, 2, 2, 2, 2, 2, 2, 0, 1, 0, 1, 1, 2, 2, 1, 2, -1, 2, 2, 2,
		0, 0, -1, -1, -1,
		0, 2, 0, 0,
		0, 0, 0, 0, -1, -1,
		-2, -2, -2, -2, -2
	};
	
	internal static Formation[] OutfitPresets = new Formation[] {
		new Formation() { Name = "Shirt", NbPreset = 0, IsLocked = false, Speed = 0.05f, Weight = 0.01f },
		new Formation() { Name = "Shorts", NbPreset = 0, IsLocked = false, Speed = 0.05f, Weight = 0.01f },
		new Formation() { Name = "Skin", NbPreset = 11, IsLocked = false, Speed = 0, Weight = 0 },
		new Formation() { Name = "Eyes", NbPreset = 6, IsLocked = false, Speed = 0, Weight = 0 },
		new Formation() { Name = "Hair", NbPreset = 6, IsLocked = false, Speed = 0, Weight = 0.005f },
		new Formation() { Name = "CuffL", NbPreset = 0, IsLocked = true, Speed = 0.2f, Weight = 0.8f },
		new Formation() { Name = "CuffR", NbPreset = 0, IsLocked = true, Speed = 0.2f, Weight = 0.8f },
		new Formation() { Name = "Socks", NbPreset = 0, IsLocked = false, Speed = 0.025f, Weight = 0.95f },
		new Formation() { Name = "Shoes", NbPreset = 0, IsLocked = false, Speed = 0.1f, Weight = 0f },
		new Formation() { Name = "Racket", NbPreset = 0, IsLocked = false, Speed = 0.3f, Weight = 0 },
		new Formation() { Name = "RacketHandle", NbPreset = 0, IsLocked = false, Speed = 0.35f, Weight = 0.1f },
		new Formation() { Name = "RacketString", NbPreset = 0, IsLocked = false, Speed = 0.15f, Weight = 0.7f },
		new Formation() { Name = "Glasses", NbPreset = 0, IsLocked = true, Speed = 0.05f, Weight = 0 },
		new Formation() { Name = "Hat", NbPreset = 0, IsLocked = true, Speed = 0.05f, Weight = 0 },
		new Formation() { Name = "FacialHair", NbPreset = 6, IsLocked = true, Speed = 0, Weight = 0.005f }
	};
	
	internal static Dictionary<string, Formation> OutfitByName = new Dictionary<string, Formation>();
	internal static Localizer.AnimationTable[] PhotoLoaders = new Localizer.AnimationTable[2];
	
	/// <summary>
	/// ApplyDevelopment gives skills flagged here half the change.
	/// </summary>
	internal static bool[] ExtraVarianceSkills = new bool[42];
	
	/// <summary>
	/// The 42 skills that ComputeSkills rescales in its multiplier search.
	/// </summary>
	internal static bool[] TrainableSkills = new bool[] {
		true, true, true, true, true, true, true, true, true, true,
		true, true, true, true, true, true, true, true, false, true,
		true, true, true, true, false, false, false, false, true, false, 
		false, true, true, true, false, false, false, false, false, false,
		false, false
	};
	
	/// <summary>
	/// A rank at or below this value ends the junior years in GetJuniorYears and junior status in
	/// UpdateAgeStatus.
	/// </summary>
	internal static int BaseRankLimit = 125;
	
	public static string EmptyValue = string.Empty;
	
	/// <summary>
	/// Sink for outfit entries in a stream beyond Outfit's size.
	/// </summary>
	private static SOutfitCfg SpareOutfit = new SOutfitCfg();
	
	internal static readonly string[] PhotoKeys = new string[] {
		"Photo_Headshot",
		"Photo_Body",
	};
	
	//headshot body sizes
	internal static readonly float[] PhotoScales = new float[] {
		64f,
		256f,
	};
	
	/// <summary>
	/// One key per AnimationNames slot, in the same order.
	/// </summary>
	internal static string[] AnimationKeys = new string[] {
		"AnimServe",   //0
		"AnimFH",      //1
		"AnimBH",      //2
		"AnimSliceBH", //3
		"AnimSliceFH", //4
		"AnimReturn",  //5
		"AnimVolleyFH",//6
		"AnimVolleyBH",//7
		"AnimSmashFH", //8
		"AnimSmashBH", //9
		"AnimIdle"    ,//A
		"AnimThrowRacquet", //B
		"AnimHitRacquet",
		"AnimStupid",
		"AnimApplause",
		"AnimRagingFist",
		"AnimCheerFist",
		"AnimCheerJump",
		"AnimSorry",
		"AnimVictory",
		"AnimVictoryGreat"
	};
	
	/// <summary>
	/// Shared scratch buffers: each ApplyFormBonus, ComputeSkills and ComputeForces call overwrites
	/// them for whichever player runs.
	/// </summary>
	private static readonly float[] BonusSkills = new float[42];
	private static readonly float[] Forces = new float[3];

	/// <summary>
	/// Skills shifted by ApplyFormBonus, each with its share of the bonus.
	/// </summary>
	private static readonly SkillWeight[] FormBonusSkills = new SkillWeight[] {
		new SkillWeight() { Skill = SkillKind.frv, Weight = 1.0f },
		new SkillWeight() { Skill = SkillKind.frw, Weight = 0.75f },
		new SkillWeight() { Skill = SkillKind.fry, Weight = 1.0f },
		new SkillWeight() { Skill = SkillKind.frz, Weight = 0.75f },
		new SkillWeight() { Skill = SkillKind.fsb, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fse, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fsf, Weight = 1.0f },
		new SkillWeight() { Skill = SkillKind.fsj, Weight = 1.0f },
		new SkillWeight() { Skill = SkillKind.fsh, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fsi, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.bkd, Weight = 0.5f }
	};
	
	/// <summary>
	/// Skills that absorb points clamped off the FormBonusSkills.
	/// </summary>
	private static readonly SkillWeight[] ReserveSkills = new SkillWeight[] {
		new SkillWeight() { Skill = SkillKind.fsa, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fsc, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fsd, Weight = 0.5f },
		new SkillWeight() { Skill = SkillKind.fsk, Weight = 1.0f },
		new SkillWeight() { Skill = SkillKind.fsl, Weight = 1.0f }
	};
	
	private static readonly float[] CourtFactors = new float[43];
	/// <summary>
	/// Holds a human player's skills while ResetPotential runs ComputeSkills.
	/// </summary>
	internal static readonly float[] SkillSnapshot = new float[42];
	
	/// <summary>
	/// Skills whose potentials UpdateFatigue scales.
	/// </summary>
	private static readonly SkillKind[] FatigueSkills = new SkillKind[] {
		SkillKind.fsk, SkillKind.fsl, SkillKind.fsm, SkillKind.fsn, SkillKind.fso, SkillKind.fsq
	};

	/// <summary>
	/// Career summary saved inside the bank's own stream by CPlayerBnk.Save.
	/// </summary>
	internal class CareerRecord {
		internal sbyte Tier1;
		internal sbyte Tier2;
		internal sbyte Tier3;
		internal bool IsSet;
		internal float[] RankPerYear;
		internal float Score;
		internal short BestRank;
		internal short ExtraRank;

		/// <summary>
		/// The rank list length goes out as a signed byte, -1 for null; returns 0.
		/// </summary>
		internal int Save(FileUtil a) {
			a.ekp(Tier1);
			a.ekp(Tier2);
			a.ekp(Tier3);
			a.ekk(IsSet);
			if (RankPerYear != null) {
				a.ekp((sbyte)RankPerYear.Length);
				for (int i = 0; i < RankPerYear.Length; i++) {
					a.ekf(RankPerYear[i]);
				}
			} else {
				a.ekp(-1);
			}
			a.ekf(Score);
			a.ekg(BestRank);
			a.ekg(ExtraRank);
			return 0;
		}

		/// <summary>
		/// Reads what Save wrote. Unless d is set, a stored BestRank that differs from a non-human
		/// owner's replaces it and resets the owner's skills. A zero BestRank on a named non-human
		/// player is replaced by a random rank below 100.
		/// </summary>
		internal void Load(FileUtil a, int b, CPlayerBnk c, bool d = false) {
			Tier1 = a.ejy();
			Tier2 = a.ejy();
			Tier3 = a.ejy();
			IsSet = a.ejt();
			int len = a.ejy();
			if (len >= 0) {
				if (RankPerYear == null || RankPerYear.Length != len) {
					RankPerYear = new float[len];
				}
				for (int i = 0; i < RankPerYear.Length; i++) {
					RankPerYear[i] = a.ejo();
				}
			} else {
				RankPerYear = null;
			}
			Score = a.ejo();
			BestRank = a.ejp();
			if (!d) {
				if (c.BestRank != BestRank && !CGame.WorldTour.IsHumanBank(c)) {
					c.BestRank = BestRank;
					TournamentScheduler.ResetPlayerSkills(c, false, -1f);
				} else if (BestRank == 0 && !string.IsNullOrEmpty(c.Name) && !CGame.WorldTour.IsHumanBank(c)) {
					c.BestRank = BestRank = (short)TournamentScheduler.RandomIntBelow(100);
					TournamentScheduler.ResetPlayerSkills(c, false, -1f);
				}
			}
			ExtraRank = a.ejp();
		}

		internal void CopyFrom(CareerRecord a) {
			Tier1 = a.Tier1;
			Tier2 = a.Tier2;
			Tier3 = a.Tier3;
			IsSet = a.IsSet;
			RankPerYear = ArrayUtil.cjs(a.RankPerYear);
			Score = a.Score;
			BestRank = a.BestRank;
			ExtraRank = a.ExtraRank;
		}
	}
	
	internal enum Priority {
		None = 0,
		Low = 1,
		Medium = 2,
		High = 3
	};
	
	internal enum Weekday {
		Monday = 0,
		Tuesday = 1,
		Wednesday = 2,
		Thursday = 3,
		Friday = 4,
		Saturday = 5,
		Sunday = 6
	};
	
	internal struct PhotoInfo {
		internal string Name;
		internal Vector2 Size;
	}

	/// <summary>
	/// None and Minimal skip skill computation, and Minimal also skips identity and body values.
	/// Result ranks by the best year and computes from BestRank.
	/// </summary>
	internal enum SaveMode {
		None = 0,
		Minimal = 1,
		Default = 2,
		Result = 3
	}
	
	/// <summary>
	/// In GetMaxPotential, Any lifts the body-based caps. Ignore lifts those caps for fsa, fru, frx
	/// and doo and skips the zone and agenda limits. Raw returns only the body-based cap.
	/// </summary>
	internal enum PotentialScope {
		Any = 0,
		Normal = 1,
		Reserved = 2,
		Raw = 3,
		Ignore = 4
	}
	
	/// <summary>
	/// Chosen by ConfigEntry in ComputeSkills: Reset copies BaseSkills, BestRank2 uses BestRank,
	/// and BestYear uses the best recorded year.
	/// </summary>
	internal enum RankSource {
		Default = 0,
		Reset = 1,
		BestRank2 = 2,
		BestYear = 3
	}
	
	//-------------------------------------------------------------------
	internal class SkillWeight {
		internal SkillKind Skill;
		internal float Weight;
	}
}
