using System;
using System.Text;

// Builds a network packet: little-endian numbers, bools as a byte, zero-terminated UTF-8 strings.
// The finished packet goes out through the network layer's Sender.
internal class ByteWriter
{
	// The network layer's way out: the packet, its channel (PacketChannel), its header (a MatchState2.s, or null
	// when the header was written in), the state to pass on, and whether to send at once.
	internal static Action<ByteWriter, object, object, object, bool> Sender;

	private byte[] m_Data;

	private int m_Length;

	internal ByteWriter(int capacity)
	{
		this.m_Data = new byte[Math.Max(16, capacity)];
	}

	internal byte[] Data
	{
		get { return this.m_Data; }
	}

	internal int Length
	{
		get { return this.m_Length; }
	}

	// Empties the packet for a new one.
	internal void Start()
	{
		this.m_Length = 0;
	}

	private void Put(byte[] bytes)
	{
		if (this.m_Length + bytes.Length > this.m_Data.Length)
		{
			Array.Resize(ref this.m_Data, Math.Max(this.m_Data.Length * 2, this.m_Length + bytes.Length));
		}
		Buffer.BlockCopy(bytes, 0, this.m_Data, this.m_Length, bytes.Length);
		this.m_Length += bytes.Length;
	}

	internal void WriteByte(byte value)
	{
		this.Put(new byte[] { value });
	}

	internal void WriteSByte(sbyte value)
	{
		this.WriteByte((byte)value);
	}

	internal void WriteBool(bool value)
	{
		this.WriteByte(value ? (byte)1 : (byte)0);
	}

	internal void WriteUShort(ushort value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void WriteShort(short value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void WriteInt(int value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void WriteLong(long value)
	{
		this.Put(BitConverter.GetBytes(value));
	}

	internal void WriteString(string value)
	{
		this.Put(Encoding.UTF8.GetBytes(value ?? string.Empty));
		this.WriteByte(0);
	}

	internal void SendWithHeader(object channel, object header, object state, bool flush)
	{
		if (ByteWriter.Sender != null)
		{
			ByteWriter.Sender(this, channel, header, state, flush);
		}
	}

	internal void Send(object channel, object state, bool flush)
	{
		this.SendWithHeader(channel, null, state, flush);
	}
}
