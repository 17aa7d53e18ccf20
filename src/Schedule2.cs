/*
 * Keeps a titled list of up to 42 schedule entries, each with a mode, an amount and a number, and
 * saves, loads and copies them through FileUtil in a fixed order. BuildSummary walks the entries
 * to total the hours and XP and to flag whether the schedule starts with anything other than an
 * inactive training entry. It also builds a localized multiline text, stores it in the shared
 * static Summary and returns it.
 */
using System;

internal class Schedule2
{
	internal class ScheduleEntry
	{
		internal ActionMode Mode;

		internal Byte Amount;

		internal Int16 Num;

		/// <summary>
		/// Writes Mode cast to a byte, then Amount, then Num. Load reads the same three values in
		/// the same order, so the two methods must change together. Always returns 0.
		/// </summary>
		internal Int32 Write(FileUtil writer)
		{
			writer.eko((Byte)this.Mode);
			writer.eko(this.Amount);
			writer.ekg(this.Num);
			return 0;
		}

		/// <summary>
		/// version is not used by this reader.
		/// </summary>
		internal void Load(FileUtil reader, Int32 version)
		{
			this.Mode = (ActionMode)reader.ejx();
			this.Amount = reader.ejx();
			this.Num = reader.ejp();
		}

		internal void CopyFrom(Schedule2.ScheduleEntry source)
		{
			this.Mode = source.Mode;
			this.Amount = source.Amount;
			this.Num = source.Num;
		}
	}

	internal const Int32 MaxEntries = 42;

	internal const Int32 TrainingTypeCount = 7;

	internal const Int32 SkillTypeCount = 4;

	internal static String Summary;

	internal String Title = String.Empty;

	internal Int32 EntryCount;

	/// <summary>
	/// Fixed at 42 slots, which equals MaxEntries. Save, Load and CopyFrom index into it up to
	/// EntryCount and call methods on the existing elements, so EntryCount must not exceed 42.
	/// </summary>
	internal Schedule2.ScheduleEntry[] Entries = ArrayUtil.cjw<Schedule2.ScheduleEntry>(42, true);

	/// <summary>
	/// Indexed by Num for fds entries in BuildSummary, so Num must be between 0 and 6, matching
	/// TrainingTypeCount.
	/// </summary>
	internal static String[] TrainingNames = new String[]
	{
		"TB_Footing",
		"TB_Building",
		"TB_Bicycle",
		"TB_Swimming",
		"TB_Sprint",
		"TB_Yoga",
		"TB_Rest"
	};

	/// <summary>
	/// Indexed by Num for cbq entries in BuildSummary, so Num must be between 0 and 3, matching
	/// SkillTypeCount.
	/// </summary>
	internal static String[] SkillNames = new String[]
	{
		"RallySkill",
		"ServiceSkill",
		"SpecialSkill",
		"VolleySkill"
	};

	internal Int32 Save(FileUtil writer)
	{
		writer.ekr(this.Title);
		writer.eki(this.EntryCount);
		for (Int32 i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].Write(writer);
		}
		return 0;
	}

	internal void Load(FileUtil reader, Int32 version)
	{
		this.Title = reader.ejz();
		// The count read from the stream drives the loop below, and Entries is not resized to
		// match it.
		this.EntryCount = reader.ejr();
		for (Int32 i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].Load(reader, version);
		}
	}

	internal void CopyFrom(Schedule2 source)
	{
		this.Title = source.Title;
		this.EntryCount = source.EntryCount;
		for (Int32 i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].CopyFrom(source.Entries[i]);
		}
	}

	internal String BuildSummary(Int32 level, out Int32 totalHours, out Int32 totalXp, out Boolean isSpecial)
	{
		String s;
		// Example: entries fdt 3 followed by fds 2 give totalHours 5 and totalXp 3. isSpecial is
		// true because the first entry is not fds.
		totalXp = (totalHours = 0);
		isSpecial = false;
		for (Int32 i = 0; i < this.EntryCount; i++)
		{
			Schedule2.ScheduleEntry entry = this.Entries[i];
			totalHours += entry.Amount;
			if (i == 0 && (entry.Mode != ActionMode.fds || TournamentScheduler.IsActiveAction((TournamentScheduler.CourtNumber)entry.Num)))
			{
				isSpecial = true;
			}
			if (entry.Mode == ActionMode.fdt)
			{
				totalXp += entry.Amount;
			}
		}
		Schedule2.Summary = String.Format(Localizer2.dns("SchedTotalHour", true, 0), totalHours);
		if (totalXp > 0)
		{
			Schedule2.Summary += "\n";
			Schedule2.Summary += String.Format(Localizer2.dns("SchedTotalXP", true, 0), totalXp);
		}
		s = Localizer2.dns("SchedDetail", true, 0);
		for (Int32 j = 0; j < this.EntryCount; j++)
		{
			String s2;
			Schedule2.ScheduleEntry entry2 = this.Entries[j];
			switch (entry2.Mode)
			{
			case ActionMode.fdr:
			case ActionMode.fdt:
				// Num is zero-based, so an entry with Num 4 looks up the key SkillName05.
				s2 = Localizer2.dns("SkillName" + (entry2.Num + 1).ToString("D2"), true, 0);
				break;
			case ActionMode.fds:
				s2 = Localizer2.dns(Schedule2.TrainingNames[(int)entry2.Num], true, 0);
				break;
			case ActionMode.cbq:
				s2 = Localizer2.dns(Schedule2.SkillNames[(int)entry2.Num], true, 0);
				break;
			case ActionMode.fdu:
				s2 = Localizer2.dns("JuniorTrain08", true, 0);
				break;
			default:
				s2 = "Error";
				break;
			}
			Schedule2.Summary += "\n";
			String text = String.Format(s, s2, entry2.Amount);
			// Entries that fail the reputation check for this level are wrapped with the f11
			// style.
			if (!CGame.WorldTour.CheckReputationFloor(level, entry2.Mode, entry2.Num))
			{
				text = RectUtil.WithStyle(text, "f11");
			}
			Schedule2.Summary += text;
			// The length is checked after appending, so the text can exceed 1000 characters by one
			// entry plus the "..." marker before the loop stops.
			if (Schedule2.Summary.Length > 1000)
			{
				Schedule2.Summary += "\n...";
				break;
			}
		}
		return Schedule2.Summary;
	}
}
