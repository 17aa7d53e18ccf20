// How much the game positions a human player (setting AutoPos, 0-2, default 2); indexes the
// per-level tables such as PlayerController.AnchorOffsets.
internal enum AutoPosition : byte
{
	fdl,
	fdm,
	fdn,
	Full = fdn,
}
