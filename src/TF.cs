// Replay mode constants. TRAINING is the replay that a practice point (CallIndex 0) starts when it
// ends; UpdateSweetSpot smooths the players' angles only in that mode.
internal static class TF
{
	internal const Effect TRAINING = Effect.bsa;
}
