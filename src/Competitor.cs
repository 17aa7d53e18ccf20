/*
 * Holds one competitor's state: a byte of bit flags, rating, condition and training values, and
 * two entries each of Compet, BestRank and Partner. Each boolean property reads, sets or clears a
 * single bit of Flags through HasFlag, Set and ClearFlag, and leaves the other bits alone. Save
 * and Load move the fields through FileUtil in one fixed order, so a field that is added or moved
 * must change in both, and Load passes its version number on to each Compet entry.
 */
using System;
using UnityEngine;

internal class Competitor
{
	[Flags]
	internal enum PlayerFlags : byte
	{
		Human2 = 1,
		Retired = 2,
		CoachCenter = 4,
		Available = 8,
		Suspended = 0x10,
		Veteran = 0x20,
		Promoted = 0x40,
		Reserved = 0x80
	}

	internal PlayerFlags Flags;

	internal byte Morale;

	internal short Rating;

	/// <summary>
	/// Save loops a fixed two times over Compet and BestRank, while Load loops over Compet.Length,
	/// so this array must stay at two entries for the two orders to line up.
	/// </summary>
	internal TournamentScheduler.Competition[] Compet = ArrayFactory.CreateBankOptionArray(2);

	internal short[] BestRank = new short[2];

	internal short[] Partner = new short[2];

	internal short CurrentLocation;

	internal short TourNum;

	internal short TrainingSurface;

	internal sbyte Fatigue;

	internal sbyte Form;

	internal sbyte NbTrainingHour;

	internal sbyte TrainingLoad;

	internal float Energy;

	internal float Confidence;

	internal byte Discipline;

	internal byte Temper;

	/// <summary>
	/// True if any bit of the given mask is set, so a mask that combines several flags passes when
	/// just one of them is on.
	/// </summary>
	internal bool HasFlag(PlayerFlags flag)
	{
		return (Flags & flag) != 0;
	}

	internal void Set(PlayerFlags flag)
	{
		Flags |= flag;
	}

	internal void ClearFlag(PlayerFlags flag)
	{
		// Clears only the given bits. For example, with Flags 0x0C (CoachCenter and Available),
		// clearing Available ANDs with ~0x08 and leaves 0x04.
		Flags &= (PlayerFlags)(~(byte)flag);
	}

	/// <summary>
	/// Has no backing field and never reads or writes Flags: reads always give 0, and the setter
	/// only passes the test value == 0 to CAssert.Check.
	/// </summary>
	internal int Reserved
	{
		get
		{
			return 0;
		}
		set
		{
			CAssert.Check(value == 0, "");
		}
	}

	/// <summary>
	/// Uses the Human2 bit (1). Likewise Active below uses the Available bit and LastYear the
	/// Veteran bit.
	/// </summary>
	internal bool Human
	{
		get
		{
			return HasFlag(PlayerFlags.Human2);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Human2);
			}
			else
			{
				ClearFlag(PlayerFlags.Human2);
			}
		}
	}

	internal bool Retired
	{
		get
		{
			return HasFlag(PlayerFlags.Retired);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Retired);
			}
			else
			{
				ClearFlag(PlayerFlags.Retired);
			}
		}
	}

	internal bool InCoachCenter
	{
		get
		{
			return HasFlag(PlayerFlags.CoachCenter);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.CoachCenter);
			}
			else
			{
				ClearFlag(PlayerFlags.CoachCenter);
			}
		}
	}

	internal bool Active
	{
		get
		{
			return HasFlag(PlayerFlags.Available);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Available);
			}
			else
			{
				ClearFlag(PlayerFlags.Available);
			}
		}
	}

	internal bool Suspended
	{
		get
		{
			return HasFlag(PlayerFlags.Suspended);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Suspended);
			}
			else
			{
				ClearFlag(PlayerFlags.Suspended);
			}
		}
	}

	internal bool LastYear
	{
		get
		{
			return HasFlag(PlayerFlags.Veteran);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Veteran);
			}
			else
			{
				ClearFlag(PlayerFlags.Veteran);
			}
		}
	}

	internal bool Promoted
	{
		get
		{
			return HasFlag(PlayerFlags.Promoted);
		}
		set
		{
			if (value)
			{
				Set(PlayerFlags.Promoted);
			}
			else
			{
				ClearFlag(PlayerFlags.Promoted);
			}
		}
	}

	public override string ToString()
	{
		return TourNum.ToString();
	}

	/// <summary>
	/// Writes Flags and Morale first, then each Compet entry followed by its BestRank, then both
	/// Partner values and the scalar fields. It returns 1 for every call.
	/// </summary>
	internal int Save(FileUtil file)
	{
		file.eko((byte)Flags);
		file.eko(Morale);
		for (int i = 0; i < 2; i++)
		{
			Compet[i].Serialize(file);
			file.ekg(BestRank[i]);
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			file.ekg(Partner[j]);
		}
		file.ekg(Rating);
		file.ekp(Fatigue);
		file.ekp(Form);
		file.ekf(Energy);
		file.ekg(CurrentLocation);
		file.ekg(TourNum);
		file.ekp(NbTrainingHour);
		file.ekp(TrainingLoad);
		file.eko(Discipline);
		file.eko(Temper);
		file.ekf(Confidence);
		file.ekg(TrainingSurface);
		return 1;
	}

	internal void Load(FileUtil file, int version)
	{
		// Reads the fields back in exactly the order Save writes them. Any change in order or
		// width shifts every field read after it.
		Flags = (PlayerFlags)file.ejx();
		Morale = file.ejx();
		for (int i = 0; i < Compet.Length; i++)
		{
			Compet[i].Load(file, version);
			BestRank[i] = file.ejp();
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			Partner[j] = file.ejp();
		}
		Rating = file.ejp();
		Fatigue = file.ejy();
		Form = file.ejy();
		Energy = file.ejo();
		CurrentLocation = file.ejp();
		TourNum = file.ejp();
		NbTrainingHour = file.ejy();
		TrainingLoad = file.ejy();
		Discipline = file.ejx();
		Temper = file.ejx();
		Confidence = file.ejo();
		TrainingSurface = file.ejp();
	}

	/// <summary>
	/// Index must be 0 or 1. Level, cast to int, picks a row of that entry's Rank table, and the
	/// Pos of the row's first element is returned.
	/// </summary>
	internal int GetRank(int index, TourLevel level)
	{
		return Compet[index].Rank[(int)level][0].Pos;
	}
}
