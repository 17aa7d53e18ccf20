// Starts a packet of the game: empties the writer and writes the packet's header (its kind and a
// 13-bit number: a frame, a ping's hop, or -1 for none).
internal static class id
{
	internal static void Start(ByteWriter writer, MatchState2.b kind, int number)
	{
		writer.Start();
		writer.WriteUShort(MatchState2.d.RawValue(new MatchState2.d(kind, number)));
	}
}
