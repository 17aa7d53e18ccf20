// What an injured world-tour player does about the coming events (CoachState.PlayerState.Forfeit).
internal enum ForfeitKind : byte
{
	None,
	Withdrawn,
	TrainInjured,
}
