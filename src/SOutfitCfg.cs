/*
 * Adds file saving, versioned loading, reset and cloning to the base outfit. Save always writes
 * the newer layout: a presence marker, then Title and Key only when the item is not empty, then
 * every attribute. Load still accepts the older layout, where a number took the place of the key.
 */
using UnityEngine;

internal class SOutfitCfg : OutfitBase
{
	internal const float FullPercent = 100f;

	internal const float MinScale = 0.25f;

	public override string ToString()
	{
		return Title ?? "--null--";
	}

	internal int Save(FileUtil file)
	{
		// The marker is written even for an empty item, so Load can tell whether a title and key
		// follow.
		file.ekk(!IsEmpty());
		if (!IsEmpty())
		{
			file.ekr(Title);
			file.ekr(Key);
		}
		file.ekh(Level);
		file.ekp(Grade);
		file.eko(Quality);
		file.eko(Durability);
		file.eko(Wear);
		file.eko(Tint);
		file.ekk(IsSpecial);
		return 1;
	}

	internal void Load(FileUtil file, int version)
	{
		// Older saves store a ushort in place of the key. ushort.MaxValue means empty, and any
		// other value becomes its decimal text, so 42 gives the key "42".
		if (version < 9)
		{
			ushort num = file.ejq();
			if (num != ushort.MaxValue)
			{
				Title = file.ejz();
				Key = num.ToString();
			}
			else
			{
				Title = string.Empty;
				Key = null;
			}
		}
		else if (file.ejt())
		{
			Title = file.ejz();
			Key = file.ejz();
		}
		else
		{
			Title = string.Empty;
			Key = null;
		}
		Level = file.ejq();
		Grade = file.ejy();
		Quality = file.ejx();
		Durability = file.ejx();
		Wear = file.ejx();
		Tint = file.ejx();
		IsSpecial = file.ejt();
	}

	internal void Reset()
	{
		Title = string.Empty;
		ClearKey();
	}

	internal void DropKey()
	{
		ClearKey();
	}

	/// <summary>
	/// The base CopyFrom skips Title, so it is copied here.
	/// </summary>
	internal void CopyOutfit(SOutfitCfg other)
	{
		CopyFrom(other);
		Title = other.Title;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so Key and Title are shared string references.
	/// </summary>
	internal SOutfitCfg CloneOutfit()
	{
		return base.MemberwiseClone() as SOutfitCfg;
	}

	internal SOutfitCfg Clone()
	{
		return CloneOutfit();
	}

	/// <summary>
	/// Key, Title and Tint are left as they are, so an empty item stays empty.
	/// </summary>
	internal void SetDefaults()
	{
		IsSpecial = false;
		Grade = -1;
		Level = 0;
		Quality = 100;
		Durability = 100;
		Wear = 25;
	}
}
