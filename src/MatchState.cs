/*
 * Stores one match entry: seed, partner, a byte of flags, a lost-round value, a gain and three 2
 * by 2 tables. Flags can be tested, set and cleared as named bits or shifted left by a BitOffset.
 * Save and Load go through the tables cell by cell, writing Points, Pos and Kinds for each cell,
 * then the scalar fields, and the two must keep the same order.
 */
using System;

internal class MatchState
{
	[Flags]
	internal enum MatchFlags : byte
	{
		Ready = 1,
		Blocked = 2,
		Injured = 4,
		Tired = 8,
		Marked = 0x10,
		Hidden = 0x20,
		Locked = 0x40,
		Pinned = 0x80
	}

	internal short Seed;

	internal short Partner;

	internal MatchFlags Flags;

	internal sbyte LostRound;

	internal int Gain;

	internal short[][] Points = fn.cjx<short>(2, 2, true);

	internal short[][] Pos = fn.cjx<short>(2, 2, true);

	internal sbyte[][] Kinds = fn.cjx<sbyte>(2, 2, true);

	internal void Set(MatchFlags flag)
	{
		Flags |= flag;
	}

	/// <summary>
	/// Shifts the flag left by the offset's integer value first. For example, Ready (1) with an
	/// offset of 3 sets bit 8, the same bit as Tired.
	/// </summary>
	internal void Set(MatchFlags flag, BitOffset offset)
	{
		Flags |= (MatchFlags)((byte)flag << (int)offset);
	}

	internal void ClearFlag(MatchFlags flag)
	{
		Flags &= (MatchFlags)(~(byte)flag);
	}

	/// <summary>
	/// Shifts the same way as the two-argument Set, so a bit set with an offset has to be cleared
	/// or tested with that same offset.
	/// </summary>
	internal void ClearFlagAt(MatchFlags flag, BitOffset offset)
	{
		Flags &= (MatchFlags)(~((byte)flag << (int)offset));
	}

	internal bool HasFlag(MatchFlags flag)
	{
		return (Flags & flag) != 0;
	}

	internal bool HasFlagAt(MatchFlags flag, BitOffset offset)
	{
		return ((byte)Flags & (byte)((byte)flag << (int)offset)) != 0;
	}

	internal int Save(FileUtil file)
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				file.ekg(Points[i][j]);
				file.ekg(Pos[i][j]);
				file.ekp(Kinds[i][j]);
			}
		}
		file.ekg(Seed);
		file.ekg(Partner);
		file.eko((byte)Flags);
		file.ekp(LostRound);
		file.eki(Gain);
		return 0;
	}

	internal void Load(FileUtil file, int version)
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				Points[i][j] = file.ejp();
				Pos[i][j] = file.ejp();
				Kinds[i][j] = file.ejy();
			}
		}
		Seed = file.ejp();
		Partner = file.ejp();
		Flags = (MatchFlags)file.ejx();
		LostRound = file.ejy();
		Gain = file.ejr();
	}

	/// <summary>
	/// Seed, Partner and LostRound go to -1 instead of 0, while Flags and Gain go to zero.
	/// </summary>
	internal void Reset()
	{
		Flags = 0;
		fn.cki(Points);
		fn.ckf<short>(Pos, -1);
		fn.cki(Kinds);
		Seed = -1;
		Partner = -1;
		LostRound = -1;
		Gain = 0;
	}

	/// <summary>
	/// The scalar fields are plain value copies, and Flags is copied whole with every bit.
	/// </summary>
	internal void CopyFrom(MatchState other)
	{
		fn.ckn(Points, other.Points, 0);
		fn.ckn(Pos, other.Pos, 0);
		fn.ckn(Kinds, other.Kinds, 0);
		Seed = other.Seed;
		Partner = other.Partner;
		Flags = other.Flags;
		LostRound = other.LostRound;
		Gain = other.Gain;
	}
}
