// dq.dgc is the code's other name for PlayerRole.None (no player in the seat).
internal static class dq
{
	internal const PlayerRole dgc = PlayerRole.None;
}
