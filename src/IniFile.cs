/*
 * Holds an ini file as sections and entries, each kept twice: in a CommentList that keeps file
 * order for Save, and in a case-insensitive dictionary for lookups. The constructor reads the text
 * through FileUtil and Parse builds both structures. Getters go from section to entry to text, and
 * the text is turned into a number or bool by the static converters, with the caller's default
 * when anything is missing. Setters create whatever section or entry is missing and raise
 * Modified. Save writes everything back and clears Modified only when the write succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// A plain ini file: [Section] headers and "key = value" lines, ';' '#' and "//" comment lines. The
// sections and their entries are kept in file order in linked lists (CommentList), names match
// whatever their case, and the whole is written back with Save.
internal class IniFile
{
	/// <summary>
	/// Group 1 is the sign and group 2 the unsigned number: hexadecimal after 0x, or decimal with
	/// an optional fraction and exponent. The pattern is anchored after leading blanks and trailing
	/// text is ignored, so "  -3.5e2px" gives sign "-" and digits "3.5e2".
	/// </summary>
	private static readonly Regex Number = new Regex(@"^\s*([+-]?)(0[xX][0-9a-fA-F]+|(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?)", RegexOptions.CultureInvariant);

	internal string FileName;

	// The next ini of a chain (the defaults a configuration falls back on).
	internal IniFile m_Next;

	internal CommentList Sections = new CommentList();

	// Set when a value changed since the file was read or saved.
	internal bool Modified;

	/// <summary>
	/// Maps a name to the first section of that name only. With keepDuplicates, later sections of
	/// the same name stay in Sections and are saved, but no lookup by name reaches them.
	/// </summary>
	private readonly Dictionary<string, IniFile.CSection> m_Index = new Dictionary<string, IniFile.CSection>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Holds "section]key" pairs already warned about, so Find logs each missing value once per
	/// file rather than at every read.
	/// </summary>
	private readonly HashSet<string> m_Missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// True only when the text was read. A missing file leaves an empty but usable object, and its
	/// FileName is kept so Save can still create the file.
	/// </summary>
	private readonly bool m_Loaded;

	// mustExist warns when the file is missing; keepDuplicates keeps a repeated [Section] as a section
	// of its own instead of adding its entries to the first one.
	internal IniFile(string fileName, bool mustExist = false, bool keepDuplicates = false)
	{
		this.FileName = fileName;
		string text = FileUtil.ReadText(fileName, false);
		if (text == null)
		{
			if (mustExist)
			{
				Debug.LogWarningFormat("Warning: can't find ini file '{0}'\n", fileName);
			}
			return;
		}
		this.m_Loaded = true;
		this.Parse(text, keepDuplicates);
	}

	internal string hai
	{
		get { return this.FileName; }
	}

	// The name the aspect-ratio warnings quote.
	internal string DefaultAspect
	{
		get { return this.FileName; }
	}

	internal CommentList bzr
	{
		get { return this.Sections; }
	}

	// Whether the file was found and read.
	internal bool emw()
	{
		return this.m_Loaded;
	}

	private void Parse(string text, bool keepDuplicates)
	{
		IniFile.CSection section = null;
		// Splitting on '\n' leaves a '\r' at the end of each CRLF line; the Trim below removes it.
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			// Comment and blank lines are skipped and not stored, so Save does not write them
			// back.
			if (line.Length == 0 || line[0] == ';' || line[0] == '#' || line.StartsWith("//"))
			{
				continue;
			}
			if (line[0] == '[')
			{
				int end = line.IndexOf(']');
				// The name is the text between '[' and the first ']', or the rest of the line when
				// no ']' follows. "[Game] x" and "[Game" both give "Game", and "[]" gives an empty
				// name.
				string name = line.Substring(1, ((end < 0) ? line.Length : end) - 1).Trim();
				section = keepDuplicates ? this.AddSection(name) : this.FindSection(name, true, false);
				continue;
			}
			// Key lines that come before any section header have nowhere to go and are dropped.
			if (section == null)
			{
				continue;
			}
			// The split is on the first '=' only, so the value may hold more: "Path = a=b" gives
			// key "Path" and value "a=b". A line without '=' becomes a key with an empty value.
			int equals = line.IndexOf('=');
			string key = ((equals < 0) ? line : line.Substring(0, equals)).Trim();
			string value = (equals < 0) ? string.Empty : line.Substring(equals + 1).Trim();
			// Without keepDuplicates a repeated key overwrites the earlier entry, so the last line
			// wins. With it each line becomes its own entry, but EntryMap keeps the first one, so
			// lookups return the first.
			IniFile.CEntry entry = keepDuplicates ? null : section.FindEntry(key, false);
			if (entry == null)
			{
				entry = section.AddEntry(key);
			}
			entry.m_Value = value;
		}
	}

	private IniFile.CSection AddSection(string name)
	{
		IniFile.CSection section = new IniFile.CSection(name);
		this.Sections.Add(section);
		// The first section of a name stays the one that is indexed, which matches how AddEntry
		// treats keys.
		if (!this.m_Index.ContainsKey(name))
		{
			this.m_Index.Add(name, section);
		}
		return section;
	}

	// Writes the file (to the user folder for a relative name, see FileUtil).
	internal bool Save(string fileName = null)
	{
		StringBuilder text = new StringBuilder();
		for (IniFile.CSection section = this.FirstSection(); section != null; section = section.Next as IniFile.CSection)
		{
			// The output form is "[Game]\r\nLanguage\t=\tEnglish\r\n\r\n". Parse trims the tabs
			// when the file is read back.
			text.AppendFormat("[{0}]\r\n", section.m_Name);
			for (IniFile.CEntry entry = section.m_Entries; entry != null; entry = entry.Next as IniFile.CEntry)
			{
				text.AppendFormat("{0}\t=\t{1}\r\n", entry.m_Key, entry.m_Value);
			}
			text.Append("\r\n");
		}
		// Passing a fileName writes a copy elsewhere without changing FileName.
		CsvHandle file = FileUtil.OpenWrite(fileName ?? this.FileName, true);
		if (file == null)
		{
			Debug.LogWarningFormat("Warning: can't write ini file '{0}'\n", fileName ?? this.FileName);
			return false;
		}
		file.Write(text.ToString());
		file.Close();
		// Reached only after a successful write, so a failed save leaves the changes still marked.
		this.Modified = false;
		return true;
	}

	// ---- sections

	// The section of that name; create adds it at the end when missing, mustExist warns when it is.
	internal IniFile.CSection FindSection(string name, bool create = false, bool mustExist = false)
	{
		IniFile.CSection section;
		// The match ignores case, so "game" finds [Game].
		if (this.m_Index.TryGetValue(name, out section))
		{
			return section;
		}
		if (create)
		{
			// A new section counts as a change because Save will write its header.
			this.Modified = true;
			return this.AddSection(name);
		}
		if (mustExist)
		{
			Debug.LogWarningFormat("Warning: can't find section [{0}] in '{1}'\n", name, this.FileName);
		}
		return null;
	}

	// The game's menu handlers write into the section they name, made when it is missing.
	internal IniFile.CSection GetSection(string name, bool create = true, bool mustExist = false)
	{
		return this.FindSection(name, create, mustExist);
	}

	internal IniFile.CSection emr(string name, bool create = false, bool mustExist = false)
	{
		return this.FindSection(name, create, mustExist);
	}

	internal IniFile.CSection enj(string name, bool create = false, bool mustExist = false)
	{
		return this.FindSection(name, create, mustExist);
	}

	internal IniFile.CSection FirstSection()
	{
		return this.Sections.m_First as IniFile.CSection;
	}

	internal IniFile.CSection GetFirstSection()
	{
		return this.FirstSection();
	}

	internal IniFile.CSection emu()
	{
		return this.FirstSection();
	}

	internal IniFile.CSection emv()
	{
		return this.FirstSection();
	}

	// Empties a section of its entries.
	internal void ClearSection(string name, bool create = false, bool mustExist = false)
	{
		IniFile.CSection section = this.FindSection(name, create, mustExist);
		if (section != null)
		{
			// The section keeps its place and header, and Modified is raised even when it was
			// already empty.
			section.Clear();
			this.Modified = true;
		}
	}

	// ---- values by section and key

	private IniFile.CEntry Find(string section, string key, bool mustExist)
	{
		IniFile.CSection found = this.FindSection(section, false, false);
		IniFile.CEntry entry = (found != null) ? found.FindEntry(key, false) : null;
		// HashSet.Add is called only for a missing entry with mustExist, and it returns false for
		// a pair already warned about, so repeats stay silent.
		if (entry == null && mustExist && this.m_Missing.Add(section + "]" + key))
		{
			Debug.LogWarningFormat("Warning: can't find [{0}]{1} in '{2}'\n", section, key, this.FileName);
		}
		return entry;
	}

	internal string GetString(string section, string key, string defaultValue = "", bool must_exist = false)
	{
		IniFile.CEntry entry = this.Find(section, key, must_exist);
		return (entry != null) ? entry.m_Value : defaultValue;
	}

	internal string emz(string section, string key, string defaultValue = "", bool must_exist = false)
	{
		return this.GetString(section, key, defaultValue, must_exist);
	}

	internal double GetDouble(string section, string key, double defaultValue = 0.0, bool must_exist = false)
	{
		IniFile.CEntry entry = this.Find(section, key, must_exist);
		return (entry != null) ? IniFile.ToDouble(entry.m_Value, defaultValue) : defaultValue;
	}

	internal double end(string section, string key, double defaultValue = 0.0, bool must_exist = false)
	{
		return this.GetDouble(section, key, defaultValue, must_exist);
	}

	internal int GetInt(string section, string key, int defaultValue = 0, bool must_exist = false)
	{
		IniFile.CEntry entry = this.Find(section, key, must_exist);
		return (entry != null) ? (int)IniFile.ToLong(entry.m_Value, defaultValue) : defaultValue;
	}

	internal int enb(string section, string key, int defaultValue = 0, bool must_exist = false)
	{
		return this.GetInt(section, key, defaultValue, must_exist);
	}

	internal float GetFloat(string section, string key, float defaultValue = 0f, bool must_exist = false)
	{
		return (float)this.GetDouble(section, key, defaultValue, must_exist);
	}

	internal float ene(string section, string key, float defaultValue = 0f, bool must_exist = false)
	{
		return this.GetFloat(section, key, defaultValue, must_exist);
	}

	internal bool GetBool(string section, string key, bool defaultValue = false)
	{
		// GetBool never warns about a missing value, unlike the other getters.
		IniFile.CEntry entry = this.Find(section, key, false);
		return (entry != null) ? IniFile.ToBool(entry.m_Value, defaultValue) : defaultValue;
	}

	internal bool ena(string section, string key, bool defaultValue = false)
	{
		return this.GetBool(section, key, defaultValue);
	}

	internal bool IsIniStrongMatch(string section, string key, bool defaultValue = false)
	{
		return this.GetBool(section, key, defaultValue);
	}

	// The setters create the section and the entry when missing.
	internal void SetString(string section, string key, string value)
	{
		this.FindSection(section, true, false).SetString(key, value, this);
	}

	internal void enf(string section, string key, string value)
	{
		this.SetString(section, key, value);
	}

	internal void SetText(string section, string key, string value)
	{
		this.SetString(section, key, value);
	}

	internal void SetNumber(string section, string key, double value)
	{
		// Numbers go through FormatNumber so a double survives a save and reload: 0.1 is stored as
		// "0.1" and 1.0 as "1".
		this.SetString(section, key, IniFile.FormatNumber(value));
	}

	internal void eni(string section, string key, double value)
	{
		this.SetNumber(section, key, value);
	}

	internal void SetValue(string section, string key, double value)
	{
		this.SetNumber(section, key, value);
	}

	internal void SetDouble(string section, string key, double value)
	{
		this.SetNumber(section, key, value);
	}

	internal void SetULong(string section, string key, ulong value)
	{
		this.SetString(section, key, value.ToString(CultureInfo.InvariantCulture));
	}

	internal void enh(string section, string key, ulong value)
	{
		this.SetULong(section, key, value);
	}

	internal void SetUnsigned(string section, string key, ulong value)
	{
		this.SetULong(section, key, value);
	}

	internal void SetUInt(string section, string key, ulong value)
	{
		this.SetULong(section, key, value);
	}

	internal void SetHash(string section, string key, ulong value)
	{
		this.SetULong(section, key, value);
	}

	internal void SetBool(string section, string key, bool value)
	{
		// Bools are stored as "1" or "0". ToBool reads these back through the number branch.
		this.SetString(section, key, value ? "1" : "0");
	}

	internal void eng(string section, string key, bool value)
	{
		this.SetBool(section, key, value);
	}

	// ---- value text

	internal static string FormatNumber(double value)
	{
		// "R" gives text that parses back to the same double. The invariant culture keeps '.' as
		// the decimal point on any system locale.
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	// The number the text starts with (decimal, or hexadecimal after 0x), as C's atof reads it.
	internal static bool TryParse(string text, out double value)
	{
		value = 0.0;
		// Match.Empty never succeeds, so null text returns false with value 0.
		Match match = (text != null) ? IniFile.Number.Match(text) : Match.Empty;
		if (!match.Success)
		{
			return false;
		}
		string digits = match.Groups[2].Value;
		if (digits.StartsWith("0x") || digits.StartsWith("0X"))
		{
			// Parsing as ulong and then casting lets a full 64-bit pattern through:
			// "0xFFFFFFFFFFFFFFFF" becomes -1 in the default unchecked context. More than 16
			// significant hex digits make ulong.Parse throw.
			value = (double)(long)ulong.Parse(digits.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}
		else
		{
			// Takes the forms ".5", "5." and "1e3". In "1e" the exponent needs digits, so the
			// regex stops at "1".
			value = double.Parse(digits, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		// The sign is applied last and to both forms, so "-0x10" gives -16.
		if (match.Groups[1].Value == "-")
		{
			value = -value;
		}
		return true;
	}

	internal static double ToDouble(string text, double defaultValue)
	{
		double value;
		return IniFile.TryParse(text, out value) ? value : defaultValue;
	}

	internal static long ToLong(string text, long defaultValue)
	{
		Match match = (text != null) ? IniFile.Number.Match(text) : Match.Empty;
		string digits = match.Success ? match.Groups[2].Value : string.Empty;
		long value;
		// Hex and plain integers are parsed as long directly, so large integers keep digits that a
		// double would lose.
		if (digits.StartsWith("0x") || digits.StartsWith("0X"))
		{
			value = (long)ulong.Parse(digits.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}
		else if (!long.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			// Only text with a fraction or exponent fails long.TryParse and gets here. It is read
			// as a double and truncated toward zero: "2.9" gives 2 and "-2.9" gives -2, with the
			// sign already in real. Text with no number at all returns defaultValue.
			double real;
			if (!IniFile.TryParse(text, out real))
			{
				return defaultValue;
			}
			return (long)real;
		}
		// The hex and integer paths get their sign here, since their digits exclude it.
		return (match.Groups[1].Value == "-") ? -value : value;
	}

	internal static bool ToBool(string text, bool defaultValue)
	{
		// The words are compared after lowering, so "TRUE" and "Off" work. Any other number counts
		// by being nonzero ("2" is true), and text that is not a number, the empty string
		// included, gives defaultValue.
		string value = text.Trim().ToLowerInvariant();
		if (value == "true" || value == "yes" || value == "on")
		{
			return true;
		}
		if (value == "false" || value == "no" || value == "off")
		{
			return false;
		}
		double number;
		return IniFile.TryParse(value, out number) ? number != 0.0 : defaultValue;
	}

	// A [Section] of an ini file: its entries in file order, and a map of them by name.
	internal class CSection : ListNode
	{
		internal string m_Name;

		/// <summary>
		/// Entries and EntryMap must change together. Code that removes an entry has to take it out
		/// of both, or lookups would still find a line that Save no longer writes.
		/// </summary>
		internal CommentList Entries = new CommentList();

		internal Dictionary<string, IniFile.CEntry> EntryMap = new Dictionary<string, IniFile.CEntry>(StringComparer.OrdinalIgnoreCase);

		// Lets a lookup that misses here go on to the same section of the next (default) ini.
		internal bool m_HasFallback;

		internal CSection(string name)
		{
			this.m_Name = name;
		}

		internal string Name
		{
			get { return this.m_Name; }
		}

		internal string lu
		{
			get { return this.m_Name; }
		}

		internal bool iys
		{
			get { return this.m_HasFallback; }
			set { this.m_HasFallback = value; }
		}

		internal IniFile.CSection iyt
		{
			get { return this; }
		}

		internal int iyq
		{
			get { return this.Entries.Count(); }
		}

		internal IniFile.CEntry m_Entries
		{
			get { return this.Entries.m_First as IniFile.CEntry; }
		}

		internal IniFile.CEntry FirstEntry
		{
			get { return this.m_Entries; }
		}

		internal IniFile.CEntry cpc
		{
			get { return this.m_Entries; }
		}

		internal IniFile.CEntry GetFirstEntry()
		{
			return this.m_Entries;
		}

		internal IniFile.CEntry elx()
		{
			return this.m_Entries;
		}

		internal IniFile.CEntry AddEntry(string key)
		{
			// The entry is always appended, even when the key already exists. Only Parse with
			// keepDuplicates relies on this, and the map keeps pointing at the first entry.
			IniFile.CEntry entry = new IniFile.CEntry(key);
			this.Entries.Add(entry);
			if (!this.EntryMap.ContainsKey(key))
			{
				this.EntryMap.Add(key, entry);
			}
			return entry;
		}

		internal IniFile.CEntry FindEntry(string key, bool create = false)
		{
			IniFile.CEntry entry;
			// The entry is created only when the map misses and create is set. Otherwise a miss
			// returns null.
			if (!this.EntryMap.TryGetValue(key, out entry) && create)
			{
				entry = this.AddEntry(key);
			}
			return entry;
		}

		internal void Clear()
		{
			// Entries are unlinked one at a time from the head, and the map is cleared after, so
			// both end empty together.
			while (this.Entries.m_First != null)
			{
				this.Entries.Remove(this.Entries.m_First);
			}
			this.EntryMap.Clear();
		}

		private IniFile.CEntry Find(string key, bool mustExist)
		{
			IniFile.CEntry entry = this.FindEntry(key, false);
			// Unlike IniFile.Find, this warns on every missing read, with no memory of earlier
			// warnings.
			if (entry == null && mustExist)
			{
				Debug.LogWarningFormat("Warning: can't find '{0}' in section [{1}]\n", key, this.m_Name);
			}
			return entry;
		}

		internal string GetString(string key, string defaultValue = "", bool must_exist = false)
		{
			IniFile.CEntry entry = this.Find(key, must_exist);
			return (entry != null) ? entry.m_Value : defaultValue;
		}

		internal string elz(string key, string defaultValue = "", bool must_exist = false)
		{
			return this.GetString(key, defaultValue, must_exist);
		}

		internal double GetDouble(string key, double defaultValue = 0.0, bool must_exist = false)
		{
			IniFile.CEntry entry = this.Find(key, must_exist);
			return (entry != null) ? IniFile.ToDouble(entry.m_Value, defaultValue) : defaultValue;
		}

		internal long GetLong(string key, long defaultValue = 0L, bool must_exist = false)
		{
			IniFile.CEntry entry = this.Find(key, must_exist);
			return (entry != null) ? IniFile.ToLong(entry.m_Value, defaultValue) : defaultValue;
		}

		internal int GetInt(string key, int defaultValue = 0, bool must_exist = false)
		{
			return (int)this.GetLong(key, defaultValue, must_exist);
		}

		internal int emc(string key, int defaultValue = 0, bool must_exist = false)
		{
			return this.GetInt(key, defaultValue, must_exist);
		}

		internal float GetFloat(string key, float defaultValue = 0f, bool must_exist = false)
		{
			return (float)this.GetDouble(key, defaultValue, must_exist);
		}

		internal float eme(string key, float defaultValue = 0f, bool must_exist = false)
		{
			return this.GetFloat(key, defaultValue, must_exist);
		}

		internal double emf(string key, double defaultValue = 0.0, bool must_exist = false)
		{
			return this.GetDouble(key, defaultValue, must_exist);
		}

		internal float GetAsFloat(string key, float defaultValue = 0f)
		{
			return this.GetFloat(key, defaultValue, false);
		}

		internal bool GetBool(string key, bool defaultValue = false)
		{
			IniFile.CEntry entry = this.Find(key, false);
			return (entry != null) ? IniFile.ToBool(entry.m_Value, defaultValue) : defaultValue;
		}

		internal bool emb(string key, bool defaultValue = false)
		{
			return this.GetBool(key, defaultValue);
		}

		// The setters create the entry when missing and mark the ini that holds the section changed.
		internal void SetString(string key, string value, IniFile ini)
		{
			IniFile.CEntry entry = this.FindEntry(key, true);
			// A null value is stored as empty text, so m_Value stays non-null for ToBool and the
			// other readers.
			value = value ?? string.Empty;
			// Modified is raised only when the text actually differs, so setting "1" over "1"
			// leaves the file unmarked.
			if (entry.m_Value != value)
			{
				entry.m_Value = value;
				if (ini != null)
				{
					ini.Modified = true;
				}
			}
		}

		internal void emg(string key, string value, IniFile ini)
		{
			this.SetString(key, value, ini);
		}

		internal void SetText(string key, string value, IniFile ini)
		{
			this.SetString(key, value, ini);
		}

		internal void SetNumber(string key, double value, IniFile ini)
		{
			this.SetString(key, IniFile.FormatNumber(value), ini);
		}

		internal void emh(string key, double value, IniFile ini)
		{
			this.SetNumber(key, value, ini);
		}

		internal void SetValue(string key, double value, IniFile ini)
		{
			this.SetNumber(key, value, ini);
		}

		internal void SetBool(string key, bool value, IniFile ini)
		{
			this.SetString(key, value ? "1" : "0", ini);
		}

		internal void emi(string key, bool value, IniFile ini)
		{
			this.SetBool(key, value, ini);
		}

		internal void SetFlag(string key, bool value, IniFile ini)
		{
			this.SetBool(key, value, ini);
		}
	}

	// One "key = value" line of a section.
	internal class CEntry : ListNode
	{
		internal string m_Key;

		internal string m_Value = string.Empty;

		internal CEntry(string key)
		{
			this.m_Key = key;
		}

		internal string Name
		{
			get { return this.m_Key; }
		}

		internal string lu
		{
			get { return this.m_Key; }
		}

		internal string Value
		{
			get { return this.m_Value; }
		}

		internal string ifm
		{
			get { return this.m_Value; }
		}

		internal string GetString(string defaultValue = "", bool must_exist = false)
		{
			// An empty value counts as missing here. It returns the default and, with must_exist,
			// warns.
			if (this.m_Value.Length == 0 && must_exist)
			{
				Debug.LogWarningFormat("Warning: no value for '{0}'\n", this.m_Key);
			}
			return (this.m_Value.Length != 0) ? this.m_Value : defaultValue;
		}

		internal double GetDouble(bool must_exist = false)
		{
			// Empty or non-numeric text reads as 0, since the default given is 0.
			return IniFile.ToDouble(this.GetString(string.Empty, must_exist), 0.0);
		}

		internal int GetInt(bool must_exist = false)
		{
			return (int)IniFile.ToLong(this.GetString(string.Empty, must_exist), 0L);
		}

		internal int elp(bool must_exist = false)
		{
			return this.GetInt(must_exist);
		}

		internal float elo()
		{
			return (float)this.GetDouble(false);
		}

		internal void SetText(string value)
		{
			// This does not mark any ini modified, since an entry does not know its file. The
			// caller has to set Modified itself, as CIniEntry.SetText does.
			this.m_Value = value ?? string.Empty;
		}

		internal void elt(string value)
		{
			this.SetText(value);
		}
	}
}
