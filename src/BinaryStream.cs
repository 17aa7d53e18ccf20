using System;
using UnityEngine;

// A byte buffer read and written at a cursor: the replay ring of snapshots (10 MiB) and the yearly
// draw archives. The cursor belongs to the thread, not to a buffer: Seek (efh) sets it and the start
// of the current record, and every stream read or written next works from there. Values go
// little-endian; numbers are 16-bit, and the indexed blocks of a record hold 16-bit values.
internal class BinaryStream
{
	[ThreadStatic]
	private static int s_Base;

	[ThreadStatic]
	private static int s_Position;

	internal byte[] iwp;

	internal BinaryStream(int size)
	{
		this.iwp = new byte[size];
	}

	// ---- the cursor

	// Starts a record at position.
	internal static void Seek(int position)
	{
		BinaryStream.s_Base = BinaryStream.s_Position = position;
	}

	internal static void efh(int position)
	{
		BinaryStream.Seek(position);
	}

	// Puts the cursor at an offset of the current record.
	internal static void Align(int offset)
	{
		BinaryStream.s_Position = BinaryStream.s_Base + offset;
	}

	internal static void efi(int offset)
	{
		BinaryStream.Align(offset);
	}

	// The bytes the current record holds so far.
	internal static int iwn
	{
		get { return BinaryStream.s_Position - BinaryStream.s_Base; }
	}

	// The place of a value of size bytes at offset from the cursor, which moves past it if asked.
	private static int At(int offset, int size, bool advance)
	{
		int at = BinaryStream.s_Position + offset;
		if (advance)
		{
			BinaryStream.s_Position = at + size;
		}
		return at;
	}

	// ---- values at the cursor

	internal void efu(int value, int offset = 0, bool advance = true)
	{
		this.iwp[BinaryStream.At(offset, 1, advance)] = (byte)value;
	}

	internal byte efs(int offset = 0, bool advance = true)
	{
		return this.iwp[BinaryStream.At(offset, 1, advance)];
	}

	internal void efy(int value, int offset = 0, bool advance = true)
	{
		this.efu((sbyte)value, offset, advance);
	}

	internal sbyte efw(int offset = 0, bool advance = true)
	{
		return (sbyte)this.efs(offset, advance);
	}

	internal void ega(bool value, int offset = 0, bool advance = true)
	{
		this.efu(value ? 1 : 0, offset, advance);
	}

	internal bool egc(int offset = 0, bool advance = true)
	{
		return this.efs(offset, advance) != 0;
	}

	internal void WriteValue(int value, int offset = 0, bool advance = true)
	{
		int at = BinaryStream.At(offset, 2, advance);
		this.iwp[at] = (byte)value;
		this.iwp[at + 1] = (byte)(value >> 8);
	}

	internal void efm(int value, int offset = 0, bool advance = true)
	{
		this.WriteValue(value, offset, advance);
	}

	internal short ReadValue(int offset = 0, bool advance = true)
	{
		int at = BinaryStream.At(offset, 2, advance);
		return (short)(this.iwp[at] | (this.iwp[at + 1] << 8));
	}

	internal short ReadInt16(int offset = 0, bool advance = true)
	{
		return this.ReadValue(offset, advance);
	}

	internal short efk(int offset = 0, bool advance = true)
	{
		return this.ReadValue(offset, advance);
	}

	// A vector as three 16-bit values of its coordinates times scale (truncated).
	internal void efo(Vector3 value, float scale)
	{
		this.efm((short)(value.x * scale));
		this.efm((short)(value.y * scale));
		this.efm((short)(value.z * scale));
	}

	internal Vector3 efp(float factor)
	{
		float x = this.efk() * factor;
		float y = this.efk() * factor;
		return new Vector3(x, y, this.efk() * factor);
	}

	// A rotation as four 16-bit values (components times 32767).
	internal void efq(Quaternion value)
	{
		for (int i = 0; i < 4; i++)
		{
			this.efm(Mathf.RoundToInt(value[i] * 32767.99f));
		}
	}

	internal Quaternion efr()
	{
		Quaternion value = default(Quaternion);
		for (int i = 0; i < 4; i++)
		{
			value[i] = this.efk() / 32767f;
		}
		return value;
	}

	// ---- indexed blocks of the current record: the 16-bit value number index of the block at offset

	internal void WriteAt(int value, int offset, int index)
	{
		int at = BinaryStream.s_Base + offset + index * 2;
		this.iwp[at] = (byte)value;
		this.iwp[at + 1] = (byte)(value >> 8);
	}

	internal short ReadAt(int offset, int index)
	{
		int at = BinaryStream.s_Base + offset + index * 2;
		return (short)(this.iwp[at] | (this.iwp[at + 1] << 8));
	}

	internal short efl(int offset, int index)
	{
		return this.ReadAt(offset, index);
	}

	internal void WriteSignedAt(int value, int offset, int index)
	{
		this.WriteAt(value, offset, index);
	}

	internal sbyte ReadSignedAt(int offset, int index)
	{
		return (sbyte)this.ReadAt(offset, index);
	}
}
