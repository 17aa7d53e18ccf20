/*
 * Holds an outfit item's key, title and byte-sized attributes, and can write and read them in one
 * fixed order through ByteWriter and ByteReader. A null Key marks an empty item, and the
 * constructor starts every instance that way. CopyFrom, AreDifferent and Equals all work on the
 * same fields, Key and the attributes, and all of them leave Title out.
 */
using System.Runtime.CompilerServices;

internal class OutfitBase
{
	internal string Key;

	internal ushort Level;

	internal sbyte Grade;

	internal byte Quality;

	internal byte Durability;

	internal byte Wear;

	internal byte Tint;

	internal bool IsSpecial;

	internal static int GetDefaultLength()
	{
		return 30;
	}

	internal string Title = string.Empty;

	public OutfitBase()
	{
		ClearKey();
	}

	/// <summary>
	/// Writes Title then Key before the numeric fields. Read must keep the same order.
	/// </summary>
	public void Write(ByteWriter writer)
	{
		writer.WriteString(Title);
		writer.WriteString(Key);
		writer.WriteUShort(Level);
		writer.WriteSByte(Grade);
		writer.WriteByte(Quality);
		writer.WriteByte(Durability);
		writer.WriteByte(Wear);
		writer.WriteByte(Tint);
		writer.WriteBool(IsSpecial);
	}

	public void Read(ByteReader reader)
	{
		Title = reader.dpp();
		Key = reader.dpp();
		Level = reader.dpl();
		Grade = reader.dpn();
		Quality = reader.ReadByte();
		Durability = reader.ReadByte();
		Wear = reader.ReadByte();
		Tint = reader.ReadByte();
		IsSpecial = reader.dpo();
	}

	internal void ClearKey()
	{
		Key = null;
	}

	internal bool IsEmpty()
	{
		return Key == null;
	}

	/// <summary>
	/// Title is not copied, so the target keeps its own title.
	/// </summary>
	internal void CopyFrom(OutfitBase other)
	{
		Key = other.Key;
		Level = other.Level;
		Grade = other.Grade;
		Quality = other.Quality;
		Durability = other.Durability;
		Wear = other.Wear;
		Tint = other.Tint;
		IsSpecial = other.IsSpecial;
	}

	[SpecialName]
	public static bool AreDifferent(OutfitBase first, OutfitBase second)
	{
		// string.Equals treats two null keys as equal, so two empty items with matching attributes
		// compare equal. IsSpecial differs exactly when the XOR is true.
		return !string.Equals(first.Key, second.Key) || first.Level != second.Level || first.Grade != second.Grade || first.Quality != second.Quality || first.Durability != second.Durability || first.Wear != second.Wear || first.Tint != second.Tint || first.IsSpecial ^ second.IsSpecial;
	}

	[SpecialName]
	public static bool AreEqual(OutfitBase first, OutfitBase second)
	{
		return !AreDifferent(first, second);
	}

	/// <summary>
	/// Anything that is not an OutfitBase, including null, gives false. Otherwise Title is ignored
	/// and the other fields are compared.
	/// </summary>
	public override bool Equals(object other)
	{
		OutfitBase outfit = other as OutfitBase;
		if (ReferenceEquals(outfit, null))
		{
			return false;
		}
		return AreEqual(this, outfit);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
