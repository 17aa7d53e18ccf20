/*
 * Reads a received packet front to back through one cursor that each read moves past its value.
 * Every fixed-size read asks Take for its offset, and Take throws before anything is read if the
 * value would run past the packet's length. Strings are found by looking for their zero byte
 * instead.
 */
using System;
using System.Text;

// Reads a received network packet: little-endian numbers, bools as a byte, zero-terminated UTF-8
// strings (as ByteWriter writes them).
internal class ByteReader
{
	private readonly byte[] m_Data;

	private readonly int m_Length;

	private int m_Position;

	// When the packet arrived (ms, ConfigStore.dzg).
	internal double ReceivedAt;

	/// <summary>
	/// The array may be longer than the packet: only its first length bytes are read, starting at
	/// position 0.
	/// </summary>
	internal ByteReader(byte[] data, int length)
	{
		this.m_Data = data;
		this.m_Length = length;
	}

	internal int dpe()
	{
		return this.m_Position;
	}

	internal void dpf(int position)
	{
		this.m_Position = position;
	}

	// The bytes left to read.
	internal int dpg()
	{
		return this.m_Length - this.m_Position;
	}

	/// <summary>
	/// Gives the value's offset and moves past it. For example, at position 6 in an 8-byte packet,
	/// Take(4) throws and the position stays at 6.
	/// </summary>
	private int Take(int size)
	{
		if (this.m_Position + size > this.m_Length)
		{
			throw new IndexOutOfRangeException("Packet too short");
		}
		int at = this.m_Position;
		this.m_Position += size;
		return at;
	}

	internal byte ReadByte()
	{
		return this.m_Data[this.Take(1)];
	}

	internal byte dpq()
	{
		return this.ReadByte();
	}

	internal sbyte dpn()
	{
		return (sbyte)this.ReadByte();
	}

	internal bool dpo()
	{
		return this.ReadByte() != 0;
	}

	internal ushort dpl()
	{
		return BitConverter.ToUInt16(this.m_Data, this.Take(2));
	}

	internal short ReadShort()
	{
		return BitConverter.ToInt16(this.m_Data, this.Take(2));
	}

	internal int dpi()
	{
		return BitConverter.ToInt32(this.m_Data, this.Take(4));
	}

	internal long dph()
	{
		return BitConverter.ToInt64(this.m_Data, this.Take(8));
	}

	internal string dpp()
	{
		// The search stops at m_Length, so a zero byte beyond the packet cannot end a string.
		int end = Array.IndexOf(this.m_Data, (byte)0, this.m_Position, this.m_Length - this.m_Position);
		if (end < 0)
		{
			throw new IndexOutOfRangeException("Unterminated string in packet");
		}
		string text = Encoding.UTF8.GetString(this.m_Data, this.m_Position, end - this.m_Position);
		// Steps past the terminator as well: a lone 0 byte reads as an empty string and moves the
		// cursor by one.
		this.m_Position = end + 1;
		return text;
	}
}
