/*
 * Reads and writes the tournament and category ini files for the current tour, and also holds
 * helpers for week/date conversion, name shortening and player skill limits. LoadCategories fills
 * this.Categories for the active tour. LoadTour indexes that array by each tournament's category
 * and reads tie-break and presence defaults from it, so categories should be loaded first.
 * LoadTour with year 0 builds the base list and sets each tournament's VictoryCupId. A later call
 * with a year overlays a per-year file on the slots matched through that id. SaveTourIni writes
 * the list back out, with the same key names and 1-based numbering that LoadTour parses.
 */
using System;

internal partial class TournamentScheduler
{
	/// <summary>
	/// Rewrites the tour ini at path from the in-memory tournaments. The existing file is read
	/// first so its Court table and every section not named Tournament* can be carried over. The
	/// file is then deleted and rewritten in full.
	/// </summary>
	internal void SaveTourIni(string path)
	{
		int index;
		int gainIndex;
		int gain;
		string line;
		string[] groundCodes = new string[TournamentScheduler.MaxEntryCodes];
		string directory = FileUtil.GetDirectoryName(path, string.Empty);
		// Strips one trailing slash before the directory is created under the root path.
		if (ConfigStore.CharAt(directory, directory.Length - 1) == '/')
		{
			directory = directory.Substring(0, directory.Length - 1);
		}
		FileUtil.CreateDirectory(FileUtil.GetRootPath() + directory);
		// The old file must be parsed before the delete below, because it supplies the ground code
		// names and the sections that are copied over.
		IniFile iniFile = new IniFile(path, true, true);
		IniFile.CSection courtSection = iniFile.FindSection("Court", false, false);
		IniFile.CEntry courtEntry = ((courtSection != null) ? courtSection.FirstEntry : null);
		// The Court section maps code names to 1-based ground numbers, so groundCodes is indexed
		// by value minus 1. For example, "HA = 3" puts "HA" at index 2, which is the reverse of
		// the lookup LoadTour does.
		while (courtEntry != null)
		{
			index = courtEntry.GetInt(true) - 1;
			groundCodes[index] = courtEntry.Name;
			courtEntry = ((ListNode)courtEntry).Link as IniFile.CEntry;
		}
		// Only Tournament sections are regenerated; all other sections are copied verbatim from
		// the parsed file in the loop below.
		FileUtil.DeleteFile(path);
		CsvHandle writer = FileUtil.OpenWrite(path, true);
		TournamentScheduler.ChangeReason sortMode;
		CategoryGroup currentGroup;
		IniFile.CSection section = iniFile.FirstSection();
		while (section != null)
		{
			if (!ConfigStore.HasPrefix(section.Name, "Tournament", 0))
			{
				((FileUtil)writer).Write(string.Format("[{0}]\r\n", section.Name));
				IniFile.CEntry entry = section.GetFirstEntry();
				while (entry != null)
				{
					// Keys are left-padded to 16 characters and followed by "=" and a tab, which
					// is the layout used for every entry this method writes.
					line = string.Format("{0,-16}=\t{1}\r\n", entry.Name, entry.GetString("", false));
					((FileUtil)writer).Write(line);
					entry = ((ListNode)entry).Next as IniFile.CEntry;
				}
				((FileUtil)writer).Write("\r\n\r\n");
			}
			section = ((ListNode)section).Next as IniFile.CSection;
		}
		// The sort order comes from WT_Static/SortTourIni in the global config and defaults to 0.
		// Sorting happens before the loop, so Tournament numbers follow the sorted order.
		sortMode = (TournamentScheduler.ChangeReason)ConfigStore.Config.GetInt("WT_Static", "SortTourIni", 0, true);
		this.SortTourEntries(sortMode);
		currentGroup = CategoryGroup.None;
		index = 0;
		while (index < this.TournamentCount)
		{
			TournamentScheduler.TournamentInfo tour = this.SetCurrentEntry(index);
			TournamentScheduler.CategoryInfo category = this.Categories[(int)tour.Category];
			// In Heavy mode a banner line is written whenever the category group changes.
			// currentGroup starts at None, so the first tournament gets a banner unless its group
			// is None.
			if (sortMode == TournamentScheduler.ChangeReason.Heavy)
			{
				CategoryGroup group = GetCategoryGroup(category);
				if (group != currentGroup)
				{
					currentGroup = group;
					line = string.Format("//========================================== {0}\r\n\r\n", TournamentScheduler.SectionTitles[(int)group]);
					((FileUtil)writer).Write(line);
				}
			}
			string countryName = this.Countries[(int)tour.Country].FirstName;
			// Ground is clamped to 0..519 before the lookup. Grounds with no code in the Court
			// table are written as "RA".
			string groundCode = groundCodes[UnityEngine.Mathf.Clamp((int)tour.Ground, 0, 519)];
			if (groundCode == null)
			{
				groundCode = "RA";
			}
			// Sections are numbered from 1 with three digits (index 0 becomes Tournament001), and
			// Category is written 1-based to match the minus 1 applied when loading.
			line = string.Format("[Tournament{0:D3}]\r\n{1,-16}=\t{2}\r\n{3,-16}=\t{4}\r\n{5,-16}=\t{6:D}\r\n{7,-16}=\t{8:D}\r\n{9,-16}=\t{10:D}\r\n{11,-16}=\t{12}\r\n{13,-16}=\t{14:D}\r\n", new object[]
			{
				index + 1,
				"Name",
				tour.Name,
				"Ground",
				groundCode,
				"DrawSingle",
				tour.Draw[0],
				"DrawDouble",
				tour.Draw[1],
				"Category",
				tour.Category + 1,
				"Country",
				countryName,
				"Week",
				tour.Week
			});
			// A qualifying draw below 0 means none, matching the -1 default LoadTour uses, so the
			// key is omitted.
			if (tour.QualifDraw[0] >= 0)
			{
				line += string.Format("{0,-16}=\t{1:D}\r\n", "DrawSingleQ", tour.QualifDraw[0]);
			}
			if (tour.QualifDraw[1] >= 0)
			{
				line += string.Format("{0,-16}=\t{1:D}\r\n", "DrawDoubleQ", tour.QualifDraw[1]);
			}
			if (tour.CustomHud.Length > 0)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "CustomHud", tour.CustomHud);
			}
			if (tour.WhiteOutfit)
			{
				line += string.Format("{0,-16}=\t{1:D}\r\n", "WhiteOutfit", 1);
			}
			if (tour.YearModulo != 0)
			{
				line += string.Format("{0,-16}=\t{1:D}\r\n", "YearModulo", tour.YearModulo);
			}
			if (tour.YearOffset != 0)
			{
				line += string.Format("{0,-16}=\t{1:D}\r\n", "YearModulo+", tour.YearOffset);
			}
			if (tour.Family != null)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "Family", tour.Family);
			}
			// A tie-break key is written only when it differs from the category default that
			// LoadTour would fall back to. kind 0 is singles and 1 is doubles, and stage 1 adds
			// the Q suffix.
			for (int kind = 0; kind < 2; kind++)
			{
				for (int stage = 0; stage < 2; stage++)
				{
					if (tour.LastSetTieBreak[kind][stage] != category.TieInLastSet[kind][stage])
					{
						string key = ((kind != 0) ? "DoubleLastSetTB" : "LastSetTieBreak");
						if (stage == 1)
						{
							key += "Q";
						}
						line += string.Format("{0,-16}=\t{1:D}\r\n", key, tour.LastSetTieBreak[kind][stage]);
					}
				}
			}
			// The first token is the currency character joined to Gain[8], followed by Gain[0],
			// Gain[1] and so on, stopping after the entry before the first zero or after eight
			// values. For example, '$', Gain[8]=500 and Gain=[300,200,0,…] give "$500      300
			// 200", and LoadTour reads that back in the same order.
			if (tour.Gain[0] != 0)
			{
				line += string.Format("{0,-16}=\t", "PrizeMoney");
				for (gainIndex = 0; gainIndex < 9; gainIndex++)
				{
					if (gainIndex == 0)
					{
						line += string.Format("{0}", tour.SurfaceCode);
					}
					gain = ((gainIndex != 0) ? tour.Gain[gainIndex - 1] : tour.Gain[8]);
					if (gainIndex == 8 || tour.Gain[gainIndex] == 0)
					{
						line += string.Format("{0:D}", gain);
						break;
					}
					line += string.Format("{0,-9:D}", gain);
				}
				line += "\r\n";
			}
			if (tour.Cup != null)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "Cup", tour.Cup);
			}
			if (tour.Indoor)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "Indoor", 1);
			}
			if (tour.Location != null)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "Stadium", tour.Location);
			}
			if (tour.CustomCourtBgName != null)
			{
				line += string.Format("{0,-16}=\t{1}\r\n", "Background", tour.CustomCourtBgName);
				// The aspect ratio is written only when it differs from 16:9, which is also the
				// default LoadTour uses when the key is absent.
				if (!UnityEngine.Mathf.Approximately(tour.CourtBgAspectRatio, 1.7777778f))
				{
					line += string.Format("{0,-16}=\t{1}\r\n", "BackgroundAR", tour.CourtBgAspectRatio);
				}
			}
			line += "\r\n\r\n";
			((FileUtil)writer).Write(line);
			index++;
		}
		((FileUtil)writer).Close();
	}
	
	/// <summary>
	/// With year 0, loads the base tour file and rebuilds the whole tournament list. With a year,
	/// overlays Ini/Tour.ATP&lt;year&gt;.Ini or Ini/Tour.WTA&lt;year&gt;.Ini onto the existing
	/// slots. Returns false only when the file has no sections.
	/// </summary>
	internal bool LoadTour(string path = null, int year = 0)
	{
		if (year != 0)
		{
			// When the requested year is already current, the call returns without any file
			// access.
			if (this.CurrentTournament == year)
			{
				return true;
			}
			this.CurrentTournament = year;
			string fileName = string.Format("Ini/Tour.{0}{1:D}.Ini", (!this.IsActive) ? "ATP" : "WTA", year);
			if (!FileUtil.Exists(fileName, true))
			{
				// There is no file for this year. If the change flag is already set, the data
				// currently loaded stays as it is. Otherwise the base file is reloaded and the
				// flag is set, so the next missing year skips the reload.
				if (this.ChangeFlags[this.TourIndex])
				{
					return true;
				}
				fileName = string.Format("Ini/Tour.{0}.Ini", (!this.IsActive) ? "ATP" : "WTA");
				this.ChangeFlags[this.TourIndex] = true;
			}
			else
			{
				this.ChangeFlags[this.TourIndex] = false;
			}
			path = fileName;
		}
		else
		{
			// A base load sets the flag and resets CurrentTournament to 0, so any later year
			// request reloads.
			this.ChangeFlags[this.TourIndex] = true;
			this.CurrentTournament = year;
			if (path == null)
			{
				path = this.SwapTourFileGender("Ini/Tour.ATP.Ini");
			}
			path = this.ResolveIniPath(path, TournamentScheduler.Climate.Windy);
		}
		IniFile iniFile = new IniFile(path, true, true);
		IniFile.CSection courtSection = iniFile.FindSection("Court", false, false);
		if (year == 0)
		{
			this.CountModdedBase();
			// The section count is used as the slot capacity. Court, Davis and other
			// non-tournament sections are included in it, so it is an upper bound on the number of
			// tournaments.
			this.day = iniFile.Sections.Count();
			this.LoadEntries();
		}
		IniFile.CSection section = iniFile.FirstSection();
		// Year files fall back to the per-tour array already held; only a missing base file raises
		// the BadIniFile error.
		if (section == null)
		{
			if (year == 0)
			{
				UnityEngine.Debug.LogWarningFormat("Warning: can't find tournaments bank file '{0}' (or the format of this file is wrong)\n", new object[] { path });
				GameSettings.m_pCurrent.SetError(ErrorCode.BadIniFile);
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat("Warning: empty tournament bank file '{0}' ?!\n", new object[] { path });
				this.Tournaments = this.TournamentsByTour[this.TourIndex];
			}
			return false;
		}
		int count;
		for (count = 0; section != null; section = ((ListNode)section).Next as IniFile.CSection)
		{
			if (section.Name.StartsWith("Tournament"))
			{
				// Parsing stops at the capacity; later sections are ignored.
				if (count >= this.day)
				{
					UnityEngine.Debug.LogWarningFormat("Warning: too many Tournaments for World Tour in '{0}' (Max = {1:D})\n", new object[]
					{
						path,
						this.day
					});
					break;
				}
				int baseIndex = count;
				int slot = 0;
				// Year files are matched by order: the n-th Tournament section overrides the slot
				// whose VictoryCupId is n from the base load.
				if (year != 0)
				{
					while (slot < this.day && this.Tournaments[slot].VictoryCupId != baseIndex)
					{
						slot++;
					}
					if (slot >= this.day)
					{
						UnityEngine.Debug.LogWarningFormat("Warning: Tournament '{0}' of '{1}' isn't in the Base Tour.ini\n", new object[]
						{
							section.Name,
							path
						});
						// The for-loop step still advances the section, but count does not grow,
						// so the following sections shift down one position in the matching.
						continue;
					}
				}
				// The base load fills slots in file order; the year overlay writes into the
				// matched slot.
				TournamentScheduler.TournamentInfo tour = this.SetCurrentEntry((year != 0) ? slot : count);
				if (year == 0)
				{
					tour.Num = count;
				}
				tour.Name = section.GetString("Name", "NoName", true);
				tour.Cup = section.GetString("Cup", null, true);
				string text = section.GetString("Ground", "CL", true);
				tour.Ground = 0;
				IniFile.CEntry courtEntry = ((courtSection != null) ? courtSection.FirstEntry : null);
				// The Ground code is compared case-insensitively with the Court entry names, and
				// the entry's value minus 1 becomes Ground. An unknown code leaves Ground at 0 and
				// logs a warning.
				while (courtEntry != null)
				{
					if (text.Equals(courtEntry.Name, StringComparison.OrdinalIgnoreCase))
					{
						tour.Ground = (short)(courtEntry.GetDouble(false) - 1.0);
						break;
					}
					courtEntry = ((ListNode)courtEntry).Link as IniFile.CEntry;
				}
				if (courtEntry == null)
				{
					UnityEngine.Debug.LogWarningFormat("Warning: Ground '{0}' is not defined in '{1}' in file '{2}'\n", new object[]
					{
						text,
						section.Name,
						path
					});
				}
				tour.Location = section.GetString("Stadium", null, true);
				tour.Stadium = this.FindStadiumIndex(tour.Location, path);
				tour.Indoor = section.GetBool("Indoor", false);
				tour.CustomCourtBgName = section.GetString("Background", null, true);
				tour.ChairUmpireName = section.GetString("ChairUmpireName", null, true);
				tour.LineJudgeChairName = section.GetString("LineJudgeChairName", null, true);
				if (tour.CustomCourtBgName != null)
				{
					tour.CourtBgAspectRatio = section.GetFloat("BackgroundAR", 1.7777778f, true);
				}
				// Draw sizes, week, number and VictoryCupId come from the base file only, so year
				// files cannot change them.
				if (year == 0)
				{
					tour.VictoryCupId = baseIndex;
					tour.Draw[0] = (short)UnityEngine.Mathf.Clamp(section.GetInt("DrawSingle", 0, true), 0, TournamentScheduler.CountryCount);
					tour.Draw[1] = (short)UnityEngine.Mathf.Clamp(section.GetInt("DrawDouble", 0, true), 0, TournamentScheduler.CountryCount);
					tour.QualifDraw[0] = (short)UnityEngine.Mathf.Clamp(section.GetInt("DrawSingleQ", -1, true), -1, TournamentScheduler.CountryCount);
					tour.QualifDraw[1] = (short)UnityEngine.Mathf.Clamp(section.GetInt("DrawDoubleQ", -1, true), -1, TournamentScheduler.CountryCount);
					tour.Week = (sbyte)UnityEngine.Mathf.Clamp(section.GetInt("Week", 0, true), -1, 52);
				}
				// Category is 1-based in the file and clamped to 0..99. A missing key therefore
				// gives category 0.
				tour.Category = (byte)UnityEngine.Mathf.Clamp(section.GetInt("Category", 0, true) - 1, 0, 99);
				TournamentScheduler.CategoryInfo category = this.Categories[(int)tour.Category];
				if (category.Rules == null)
				{
					UnityEngine.Debug.LogErrorFormat("Error: Tournament '{0}' uses category {1}, which doesn't exist !\n", new object[]
					{
						tour.Name,
						tour.Category + 1
					});
				}
				tour.Country = (short)this.FindCountryIndex(section.GetString("Country", "US", true), TournamentScheduler.CountryCode.Medium, tour.Name);
				tour.CountryPlayer = (short)this.FindCountryIndex(section.GetString("CountryPlayer", "None", true), TournamentScheduler.CountryCode.Medium, "unknown");
				tour.Tier = (sbyte)UnityEngine.Mathf.Max(0, section.GetInt("MaxPlrPerCountry", 0, true));
				// ZonePlayer is stored 0-based, so a missing or 0 entry becomes -1.
				tour.ZonePlayer = (sbyte)(section.GetInt("ZonePlayer", 0, true) - 1);
				// The default of 2 makes GetSurfaceSpeed use the court factor of the ground, not
				// this value.
				tour.SurfaceSpeed = section.GetFloat("SurfaceSpeed", 2f, true);
				tour.TopPresence = UnityEngine.Mathf.Clamp(section.GetFloat("TopPresence", category.TopPresence, true), 0.05f, 1f);
				tour.TopTopPresence = UnityEngine.Mathf.Clamp(section.GetFloat("TopTopPresence", category.TopTopPresence, true), 0.05f, 1f);
				tour.TopTopRanking = section.GetInt("TopTopRanking", category.TopTopRanking, true);
				tour.WhiteOutfit = section.GetBool("WhiteOutfit", false);
				tour.VictoryCup = UnityEngine.Mathf.Max(1, section.GetInt("VictoryCup", 0, true));
				tour.BestPlayer = (short)section.GetInt("BestPlayer", -1, true);
				tour.CustomHud = section.GetString("CustomHud", string.Empty, true);
				tour.LastSetTieBreak[0][0] = (Difficulty2)(byte)section.GetInt("LastSetTieBreak", (int)category.TieInLastSet[0][0], true);
				tour.LastSetTieBreak[1][0] = (Difficulty2)(byte)section.GetInt("DoubleLastSetTB", (int)category.TieInLastSet[1][0], true);
				tour.LastSetTieBreak[0][1] = (Difficulty2)(byte)section.GetInt("LastSetTieBreakQ", (int)category.TieInLastSet[0][1], true);
				tour.LastSetTieBreak[1][1] = (Difficulty2)(byte)section.GetInt("DoubleLastSetTBQ", (int)category.TieInLastSet[1][1], true);
				int position = 0;
				text = section.GetString("PrizeMoney", string.Empty, true);
				int gainCount = 0;
				// PrizeMoney holds at most 9 tokens. The first token's leading character is the
				// currency and must be one of three accepted symbols, '$' among them; its digits
				// go to Gain[8]. Tokens 2 to 9 go to Gain[0..7].
				for (;;)
				{
					string token = ConfigStore.NextToken(text, ref position, true, false);
					if (token.Length == 0)
					{
						break;
					}
					if (gainCount >= 9)
					{
						UnityEngine.Debug.LogWarningFormat("Warning: too many gains in entry '{0}/PrizeMoney' in file '{1}' (Max = {2:D})\n", new object[]
						{
							section.Name,
							path,
							9
						});
						break;
					}
					if (gainCount == 0)
					{
						tour.SurfaceCode = token[0];
						int.TryParse(token.Substring(1), out tour.Gain[8]);
						if (tour.SurfaceCode != 8364 && tour.SurfaceCode != '$' && tour.SurfaceCode != 163)
						{
							UnityEngine.Debug.LogWarningFormat("Warning: Tournament {0}-{1} currency '{2}' is incorrect\n", new object[]
							{
								section.Name,
								tour.Name,
								tour.SurfaceCode
							});
						}
					}
					else
					{
						int.TryParse(token, out tour.Gain[gainCount - 1]);
					}
					gainCount++;
				}
				// PrizeMoneyQualif holds up to 8 integers in StageGains. When the key is absent,
				// StageGains is filled via ArrayUtil.Fill with -1.
				text = section.GetString("PrizeMoneyQualif", null, true);
				if (text != null)
				{
					position = gainCount = 0;
					for (;;)
					{
						string token = ConfigStore.NextToken(text, ref position, true, false);
						if (token.Length == 0)
						{
							break;
						}
						if (gainCount >= 8)
						{
							UnityEngine.Debug.LogWarningFormat("Warning: too many gains in entry '{0}/PrizeMoneyQualif' in file '{1}' (Max = {2:D})\n", new object[]
							{
								section.Name,
								path,
								8
							});
							break;
						}
						int.TryParse(token, out tour.StageGains[gainCount++]);
					}
				}
				else
				{
					ArrayUtil.Fill<int>(tour.StageGains, -1, -1);
				}
				tour.Family = section.GetString("Family", null, true);
				tour.YearModulo = (sbyte)section.GetInt("YearModulo", 0, true);
				tour.YearOffset = (short)section.GetInt("YearModulo+", 0, true);
				// YearPeriod is parsed twice: pass 0 only counts ranges and allocates YearRanges
				// as start/end pairs, and pass 1 fills them. For example, "1990-1995 2000" gives
				// [1990,1995,2000,2000]. A leading '-' starts the range at 0, and a trailing '-'
				// ends it at 32000.
				text = section.GetString("YearPeriod", null, true);
				if (text != null)
				{
					for (int pass = 0; pass < 2; pass++)
					{
						int rangeStart = -1;
						int rangeCount = 0;
						bool reachedEnd = false;
						position = 0;
						// A leading dash opens a range from year 0 that the first number closes,
						// so "-1980" gives [0,1980].
						if (text[position] == '-')
						{
							rangeStart = 0;
							position++;
						}
						do
						{
							int value = ConfigStore.ParseInt(text, position);
							while (position < text.Length && text[position] != ' ' && text[position] != '-')
							{
								position++;
							}
							if (rangeStart >= 0)
							{
								if (pass == 1)
								{
									tour.YearRanges[rangeCount * 2] = (short)rangeStart;
									tour.YearRanges[rangeCount * 2 + 1] = (short)value;
								}
								rangeStart = -1;
							}
							else if (pass == 1)
							{
								tour.YearRanges[rangeCount * 2] = (tour.YearRanges[rangeCount * 2 + 1] = (short)value);
							}
							rangeCount++;
							if (position >= text.Length)
							{
								reachedEnd = true;
								break;
							}
							// A dash after a number takes back the single-year pair just counted
							// and turns that number into the start of a range closed by the next
							// value.
							if (text[position] == '-')
							{
								rangeCount--;
								rangeStart = value;
							}
							position++;
						}
						while (position < text.Length);
						// Text ending in "a-" leaves the loop with rangeStart set, and that range
						// is closed at 32000. "2005-" gives [2005,32000].
						if (!reachedEnd && rangeStart != 0)
						{
							if (pass == 1)
							{
								tour.YearRanges[rangeCount * 2] = (short)rangeStart;
								tour.YearRanges[rangeCount * 2 + 1] = 32000;
							}
							rangeCount++;
						}
						if (pass == 0)
						{
							tour.YearRanges = new short[rangeCount * 2];
						}
					}
				}
				// Double-elimination (MasterCup) categories get one DrawEntry array per kind,
				// sized by the singles and doubles draws.
				if (category.LevelInfo == TournamentScheduler.CategoryKind.DoubleElimination)
				{
					tour.SetScores = new TournamentScheduler.DrawEntry[2][];
					for (int kind = 0; kind < 2; kind++)
					{
						tour.SetScores[kind] = ArrayUtil.Create<TournamentScheduler.DrawEntry>((int)tour.Draw[kind], true);
					}
				}
				count++;
			}
		}
		// TournamentCount becomes the number of Tournament sections handled in this call,
		// including in a year overlay.
		this.TournamentCount = count;
		UnityEngine.Debug.LogFormat("\tLoaded '{0}' with {1:D} tournaments\n", new object[] { path, count });
		// The Davis lists are stored per tour: index 0 when IsActive is false (the ATP file names)
		// and 1 otherwise.
		int tourIndex = ((!this.IsActive) ? 0 : 1);
		section = iniFile.FindSection("Davis", false, false);
		if (section != null)
		{
			this.CountryLists[tourIndex][0] = section.EntryMap;
		}
		else
		{
			UnityEngine.Debug.LogErrorFormat("Error: No 'Davis' section in '{0}' : the game will crash !", new object[] { iniFile.FileName });
		}
		section = iniFile.FindSection("Davis_L2", false, false);
		if (section != null)
		{
			this.CountryLists[tourIndex][1] = section.EntryMap;
		}
		else
		{
			UnityEngine.Debug.LogErrorFormat("Error: No 'Davis_L2' section in '{0}' : the game will crash !", new object[] { iniFile.FileName });
		}
		return true;
	}
	
	/// <summary>
	/// For each player before FirstNewPlayerIndex with DefaultSingleDouble of at least 0.4, pushes
	/// the SkillsToLower skills down to 25 or less and the SkillsToRaise skills up to 45 or more.
	/// The new values are then copied into BaseSkills.
	/// </summary>
	internal void ClampPlayerSkills()
	{
		int maxLowered = 25;
		int minRaised = 45;
		for (int i = 0; i < this.FirstNewPlayerIndex; i++)
		{
			CPlayerBnk player = this.GetPlayerBank(i);
			if (player.DefaultSingleDouble >= 0.4f)
			{
				// The step is 10 from 0.6 upward and 5 below. Values move in whole steps, so they
				// can overshoot the limit.
				int step = (player.DefaultSingleDouble >= 0.6f) ? 10 : 5;
				for (int j = 0; j < TournamentScheduler.SkillsToLower.Length; j++)
				{
					int skill = (int)TournamentScheduler.SkillsToLower[j];
					// For example, 32 with step 10 ends at 22, and a raised skill of 38 with step
					// 5 goes 43 then 48.
					while (player.Skill[skill] > maxLowered)
					{
						player.Skill[skill] -= (short)step;
					}
					player.BaseSkills[skill] = player.Skill[skill];
				}
				for (int j = 0; j < TournamentScheduler.SkillsToRaise.Length; j++)
				{
					int skill = (int)TournamentScheduler.SkillsToRaise[j];
					while (player.Skill[skill] < minRaised)
					{
						player.Skill[skill] += (short)step;
					}
					player.BaseSkills[skill] = player.Skill[skill];
				}
			}
		}
	}
	
	/// <summary>
	/// Converts a day and month to a 1-based week of the year. When monthName is given it replaces
	/// month. The year-day sum uses DaysPerMonth with no leap-year adjustment.
	/// </summary>
	internal int DateToWeek(int day, int month, string monthName)
	{
		if (monthName != null)
		{
			int index;
			for (index = 0; index < TournamentScheduler.MonthNames.Length; index++)
			{
				if (TournamentScheduler.MonthNames[index].Equals(monthName, StringComparison.OrdinalIgnoreCase))
				{
					break;
				}
			}
			if (index == TournamentScheduler.MonthNames.Length)
			{
				UnityEngine.Debug.LogWarningFormat("Warning: '{0}' is not a recognized month !\n", new object[] { monthName });
				// An unrecognised month name falls back to December after the warning.
				index = 11;
			}
			month = index + 1;
		}
		// Adds the lengths of the earlier months. For example, 3 February gives 31+3=34, and
		// 34/7+1 = week 5; 1 January gives week 1 and 7 January gives week 2.
		for (int index = 1; index < month; index++)
		{
			day += (int)TournamentScheduler.DaysPerMonth[index - 1];
		}
		return day / 7 + 1;
	}
	
	/// <summary>
	/// Returns the calendar date of a day in a week, where week 1 starts on the first Monday on or
	/// after 1 January and dayOfWeek 1 is Monday. The return value is the year, which can differ
	/// from the input near year ends.
	/// </summary>
	internal int WeekToDate(int year, int week, int dayOfWeek, out int month, out int day)
	{
		DateTime dateTime = new DateTime(year, 1, 1);
		// DayOfWeek counts Sunday as 0. The offset plus 1 below reaches that first Monday, with 7
		// added when 1 January falls from Tuesday to Saturday.
		int num = -(int)dateTime.DayOfWeek;
		if (dateTime.DayOfWeek != DayOfWeek.Monday && dateTime.DayOfWeek != DayOfWeek.Sunday)
		{
			num += 7;
		}
		// For example, when 1 January is a Wednesday, num=-3+7=4, and week 1 with dayOfWeek 1 adds
		// 5 days, giving Monday 6 January.
		dateTime = dateTime.AddDays((double)(num + 1 + (week - 1) * 7 + dayOfWeek - 1));
		month = dateTime.Month;
		day = dateTime.Day;
		return dateTime.Year;
	}
	
	/// <summary>
	/// Gregorian rule: the year must be divisible by 4, and century years count only when divisible
	/// by 400.
	/// </summary>
	internal bool IsLeapYear(int year)
	{
		return (year & 3) == 0 && (year % 100 != 0 || year % 400 == 0);
	}
	
	/// <summary>
	/// Shortens a name to at most maxLength characters. Characters before the separator (by default
	/// the last space) are reduced to initials, and the rest is copied after a '.'. "John Smith"
	/// becomes "J.Smith", and a '~' in the first part keeps the letter after it as an extra
	/// initial: "Jean~Paul Smith" becomes "JP.Smith".
	/// </summary>
	internal string TruncateName(string name, int maxLength = 16, int separator = -1)
	{
		string text = string.Empty;
		if (separator < 0)
		{
			separator = name.LastIndexOf(' ');
		}
		// flag copies only the next character; flag2 copies every character. With no space, or a
		// space at index 0, the whole name is copied.
		bool flag = separator > 0;
		bool flag2 = !flag;
		int i;
		int num;
		for (i = (num = 0); i < name.Length; i++)
		{
			if (flag || flag2)
			{
				text += name[i].ToString();
				num++;
				flag = false;
			}
			// The '~' is not copied in initials mode; it only arms flag so the following character
			// is kept.
			if (name[i] == '~')
			{
				CAssert.Check(!flag2, string.Empty);
				flag = true;
			}
			else if (flag2)
			{
				// In copy-all mode, when one character of space is left and more text remains, a
				// '.' marks the cut, so the result is exactly maxLength long.
				if (num == maxLength - 1 && i < name.Length - 1)
				{
					text += ".";
					num++;
					break;
				}
			}
			else if (i >= separator)
			{
				text += ".";
				num++;
				flag2 = true;
			}
			if (num == maxLength - 1)
			{
				break;
			}
		}
		return text;
	}
	
	/// <summary>
	/// Fills the current tour's category array from CategoryN sections, after clearing Rules and
	/// Link on every entry. A non-null Rules afterwards marks a category as defined; LoadTour
	/// checks this when a tournament refers to the category.
	/// </summary>
	internal void LoadCategories(string path = "Ini/TourCategory.ATP.Ini")
	{
		path = this.SwapTourFileGender(path);
		path = this.ResolveIniPath(path, TournamentScheduler.Climate.Humid);
		IniFile.CSection section = new IniFile(path, true, false).GetFirstSection();
		this.CountModdedBase();
		// The array is picked by TourIndex, so this call affects only the active tour's
		// categories.
		this.Categories = this.CategoriesByTour[this.TourIndex];
		for (int i = 0; i < this.Categories.Length; i++)
		{
			TournamentScheduler.CategoryInfo info = this.Categories[i];
			info.Rules = null;
			info.Link = null;
		}
		if (section == null)
		{
			UnityEngine.Debug.LogWarningFormat("Warning: can't find Category bank file '{0}' (or the format of this file is wrong)\n", new object[] { path });
			GameSettings.m_pCurrent.SetError(ErrorCode.BadIniFile);
			return;
		}
		int j = 0;
		while (section != null)
		{
			if (section.Name.StartsWith("Category"))
			{
				// Section names carry a 1-based number from 1 to 100. Other numbers are skipped,
				// with the cursor advanced before continue.
				int categoryIndex = ConfigStore.ParseInt(section.Name, "Category".Length) - 1;
				if (categoryIndex < 0 || categoryIndex >= 100)
				{
					UnityEngine.Debug.LogWarningFormat("Warning: section name '{0}' in file '{1}' is incorrect (Max Category = {2:D})\n", new object[]
					{
						section.Name,
						path,
						100
					});
					section = ((ListNode)section).Link as IniFile.CSection;
					continue;
				}
				TournamentScheduler.CategoryInfo category = this.Categories[categoryIndex];
				// A duplicate section only logs a warning; its values overwrite the earlier ones.
				if (category.Rules != null)
				{
					UnityEngine.Debug.LogWarningFormat("Warning: more than 1 section named '{0}' in file '{1}'\n", new object[]
					{
						section.Name,
						path
					});
				}
				category.Type = section.GetString("Type", "None", true);
				category.Rules = Localizer.Translate(category.Type, true);
				// MinPlayers is 2 to the power of the point count minus 1, taking the larger of
				// the entry and race results. For example, 7 entry points give 1<<6 = 64.
				int pointCount = this.ReadPoints(category.SetRanks[0][0][0], section, "EntryPoints", path);
				category.MinPlayers = (ushort)(1 << pointCount - 1);
				pointCount = this.ReadPoints(category.SetRanks[0][1][0], section, "RacePoints", path);
				category.MinPlayers = (ushort)UnityEngine.Mathf.Max(1 << pointCount - 1, (int)category.MinPlayers);
				// The presence of a JuniorPoints key alone marks the category as Junior.
				if (section.GetString("JuniorPoints", null, true) != null)
				{
					category.Tour = TourLevel.Junior;
					this.ReadPoints(category.SetRanks[1][0][0], section, "JuniorPoints", path);
					this.ReadPoints(category.SetRanks[1][1][0], section, "JuniorRace", path);
					category.PureJunior = section.GetBool("PureJunior", false);
				}
				else
				{
					category.Tour = TourLevel.Main;
					category.PureJunior = false;
				}
				// Qualifying point tables are stored under the tour level just chosen, either Main
				// or Junior.
				this.ReadPoints(category.SetRanks[(int)((sbyte)category.Tour)][0][1], section, "QualifEntryPts", path);
				this.ReadPoints(category.SetRanks[(int)((sbyte)category.Tour)][1][1], section, "QualifRacePts", path);
				category.DrawLimits[0] = (short)section.GetInt("Seed", 0, true);
				// SeedDouble defaults to half of Seed.
				category.DrawLimits[1] = (short)section.GetInt("SeedDouble", (int)(category.DrawLimits[0] >> 1), true);
				category.Qualif[0].Draw = (short)UnityEngine.Mathf.Clamp(section.GetInt("QualifDraw", 0, true), -4, this.PlayerCount4 - 1);
				category.Qualif[0].RoundStage = (sbyte)section.GetInt("QualifSeed", -1, true);
				category.Qualif[0].NbRound = (sbyte)section.GetInt("QualifNbRound", 0, true);
				category.Qualif[1].Draw = (short)section.GetInt("QualifDrawDouble", 0, true);
				category.Qualif[1].RoundStage = (sbyte)section.GetInt("QualifSeedDouble", -1, true);
				category.Qualif[1].NbRound = (sbyte)section.GetInt("QualifNbRdDouble", 0, true);
				for (int kind = 0; kind < 2; kind++)
				{
					// A category with a qualifying draw gets 2 rounds when none is given, and the
					// round count is clamped to 1..6.
					if (category.Qualif[kind].Draw != 0)
					{
						if (category.Qualif[kind].NbRound == 0)
						{
							category.Qualif[kind].NbRound = 2;
						}
						category.Qualif[kind].NbRound = (sbyte)UnityEngine.Mathf.Clamp((int)category.Qualif[kind].NbRound, 1, 6);
					}
					// PlayDayS/PlayDayD hold up to two pairs of long values. A "." as the second
					// value of a pair repeats the first, and missing values stay 0.
					string playDays = section.GetString((kind != 0) ? "PlayDayD" : "PlayDayS", null, true);
					category.RankHistory[kind, 0, 0] = (category.RankHistory[kind, 0, 1] = 0L);
					category.RankHistory[kind, 1, 0] = (category.RankHistory[kind, 1, 1] = 0L);
					if (playDays != null)
					{
						int position = 0;
						string token = ConfigStore.NextToken(playDays, ref position, true, false);
						if (token.Length > 0)
						{
							ConfigStore.ParseLong(token, ref category.RankHistory[kind, 0, 0], true);
							token = ConfigStore.NextToken(playDays, ref position, true, false);
							if (!string.Equals(token, ".", StringComparison.Ordinal))
							{
								ConfigStore.ParseLong(token, ref category.RankHistory[kind, 0, 1], true);
							}
							else
							{
								category.RankHistory[kind, 0, 1] = category.RankHistory[kind, 0, 0];
							}
							if (token.Length > 0)
							{
								token = ConfigStore.NextToken(playDays, ref position, true, false);
								if (token.Length > 0)
								{
									ConfigStore.ParseLong(token, ref category.RankHistory[kind, 1, 0], true);
									token = ConfigStore.NextToken(playDays, ref position, true, false);
									if (!string.Equals(token, ".", StringComparison.Ordinal))
									{
										ConfigStore.ParseLong(token, ref category.RankHistory[kind, 1, 1], true);
									}
									else
									{
										category.RankHistory[kind, 1, 1] = category.RankHistory[kind, 1, 0];
									}
								}
							}
						}
					}
				}
				category.Group = (sbyte)section.GetInt("Group", 0, true);
				category.TopPresence = UnityEngine.Mathf.Clamp(section.GetFloat("TopPresence", 0f, true), 0.05f, 1f);
				category.TopTopPresence = UnityEngine.Mathf.Clamp(section.GetFloat("TopTopPresence", 0f, true), 0.05f, 1f);
				category.TopTopRanking = section.GetInt("TopTopRanking", -1, true);
				category.TotalPrize = section.GetInt("TotalPrize", 0, true);
				category.ForcedRank = section.GetBool("ForcedRank", false);
				category.BestPlayer = (ushort)UnityEngine.Mathf.Clamp(section.GetInt("BestPlayer", 0, true), 0, this.PlayerCount4);
				category.NbSetFinal = (sbyte)UnityEngine.Mathf.Clamp(section.GetInt("NbSetFinal", 2, true), 1, 3);
				category.NbSetRound = (sbyte)UnityEngine.Mathf.Clamp(section.GetInt("NbSetRound", 2, true), 1, 3);
				category.SetType = (sbyte)section.GetInt("SetType", 0, true);
				category.NbDoubleSet = (sbyte)section.GetInt("NbDoubleSet", (int)category.NbSetRound, true);
				category.NbDoubleSetFinal = (sbyte)section.GetInt("NbDoubleSetFinal", (int)category.NbDoubleSet, true);
				category.TieInLastSet[0][0] = (Difficulty2)(byte)section.GetInt("TieInLastSet", 1, true);
				category.TieInLastSet[1][0] = (Difficulty2)(byte)section.GetInt("TieDoubleLastSet", (int)category.TieInLastSet[0][0], true);
				category.TieInLastSet[0][1] = (Difficulty2)(byte)section.GetInt("TieInLastSetQ", (int)category.TieInLastSet[0][0], true);
				category.TieInLastSet[1][1] = (Difficulty2)(byte)section.GetInt("TieDoubleLastSetQ", (int)category.TieInLastSet[1][0], true);
				category.NbWildcard = (sbyte)section.GetInt("NbWildcard", 3, true);
				category.TypeRank = (TournamentScheduler.TypeRankKind)(sbyte)UnityEngine.Mathf.Clamp(section.GetInt("TypeRank", 6, true), 0, 9);
				category.HasDoubles = section.GetBool("HumanAlwaysCanQ", false);
				category.Taxes[0] = (sbyte)section.GetInt("TaxesFinal", 30, true);
				category.Taxes[1] = (sbyte)section.GetInt("TaxesQualif", 15, true);
				category.StressFinal = (sbyte)section.GetInt("StressFinal", 70, true);
				category.StressDelta = (sbyte)section.GetInt("StressDelta", 10, true);
				category.ZonePlayer = (sbyte)(section.GetInt("Zone", 0, true) - 1);
				category.CustomHud = section.GetString("CustomHud", string.Empty, true);
				category.Cup = section.GetString("Cup", "Challenger", true);
				category.Stadium = this.FindStadiumIndex(section.GetString("Stadium", "Cincinnati", true), path);
				category.StadiumIndoor = this.FindStadiumIndex(section.GetString("StadiumIndoor", "Paris", true), path);
				category.Color = (uint)section.GetLong("Color", 2862653600L, true);
				category.TopBonus = section.GetFloat("TitleReputationX", 1f, true);
				// The Type string selects the bracket kind; unknown types use Win3.
				if (category.Type == null)
				{
					category.LevelInfo = TournamentScheduler.CategoryKind.Win3;
				}
				else if (category.Type.Equals("GrandSlam", StringComparison.OrdinalIgnoreCase))
				{
					category.LevelInfo = TournamentScheduler.CategoryKind.Loss3;
				}
				else if (category.Type.Equals("CountryCup", StringComparison.OrdinalIgnoreCase) || category.Type.Equals("TeamCup", StringComparison.OrdinalIgnoreCase))
				{
					// Country and team cups force MinPlayers to 512 and copy the singles
					// qualifying round count to doubles and to Brackets[1].
					category.LevelInfo = TournamentScheduler.CategoryKind.CountryCup;
					category.MinPlayers = 512;
					this.Brackets[1].NbRound = category.Qualif[0].NbRound;
					category.Qualif[1].NbRound = category.Qualif[0].NbRound;
				}
				else if (category.Type.Equals("MasterCup", StringComparison.OrdinalIgnoreCase))
				{
					category.LevelInfo = TournamentScheduler.CategoryKind.DoubleElimination;
				}
				else if (category.Type.Equals("Olympics", StringComparison.OrdinalIgnoreCase))
				{
					category.LevelInfo = TournamentScheduler.CategoryKind.Consolation;
				}
				else
				{
					category.LevelInfo = TournamentScheduler.CategoryKind.Win3;
				}
				j++;
			}
			section = ((ListNode)section).Link as IniFile.CSection;
		}
		UnityEngine.Debug.LogFormat("\tLoaded '{0}' with {1:D} categories\n", new object[] { path, j });
	}
	
	/// <summary>
	/// Looks up the stadium name as an integer key in this.Section. A null name or a missing
	/// section gives 0; an unknown name logs a warning and also gives 0.
	/// </summary>
	internal short FindStadiumIndex(string stadiumName, string sourceFile)
	{
		if (stadiumName == null || this.Section == null)
		{
			return 0;
		}
		int num = this.Section.GetInt(stadiumName, -1, true);
		if (num < 0)
		{
			UnityEngine.Debug.LogWarningFormat("Can't find Stadium '{0}' (in {1})", new object[] { stadiumName, sourceFile });
			num = 0;
		}
		return (short)num;
	}
	
	/// <summary>
	/// Parses up to 8 space-separated shorts into points and returns how many were stored.
	/// points[7] always receives the last stored value.
	/// </summary>
	internal int ReadPoints(short[] points, IniFile.CSection section, string key, string sourceFile)
	{
		string text = section.GetString(key, string.Empty, true);
		int num = 0;
		// A value starting with -1 means the base table is reused: Q keys read QualifEntryPts, J
		// keys read JuniorPoints, and all others read EntryPoints.
		if (ConfigStore.ParseInt(text, 0) == -1)
		{
			string fallbackKey = ((key[0] != 'Q') ? ((key[0] != 'J') ? "EntryPoints" : "JuniorPoints") : "QualifEntryPts");
			text = section.GetString(fallbackKey, string.Empty, true);
		}
		int i = 0;
		for (;;)
		{
			string token = ConfigStore.NextToken(text, ref i, true, false);
			if (token.Length == 0)
			{
				break;
			}
			if (num >= 8)
			{
				UnityEngine.Debug.LogWarningFormat("Warning: too many points in entry '{0}/{1}' in file '{2}' (Max Category = {3:D})\n", new object[]
				{
					section.Name,
					key,
					sourceFile,
					8
				});
				break;
			}
			short.TryParse(token, out points[num]);
			num++;
		}
		// At least one entry is guaranteed. An empty value stores a single 0 and returns 1, and
		// one value gets a 0 appended and returns 2.
		if (num < 2)
		{
			points[num++] = 0;
		}
		// For example, "100 60 35" fills points[0..2], sets points[7]=35 and returns 3.
		points[7] = points[num - 1];
		return num;
	}
	
	/// <summary>
	/// A stored speed with magnitude above 1, such as the loader's default of 2, is replaced by the
	/// court factor of the clamped ground. Values from -1 to 1 are returned as they are.
	/// </summary>
	internal float GetSurfaceSpeed(TournamentScheduler.TournamentInfo tour)
	{
		if (UnityEngine.Mathf.Abs(tour.SurfaceSpeed) > 1f)
		{
			return this.CourtFactors[UnityEngine.Mathf.Clamp((int)tour.Ground, 0, 519)];
		}
		return tour.SurfaceSpeed;
	}
}
