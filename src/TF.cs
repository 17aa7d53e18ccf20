// Replay mode constants. TRAINING is the mode a practice point (CallIndex 0) sets back when it
// ends, live play; UpdateSweetSpot smooths the players' angles only in that mode.
internal static class TF
{
	internal const Effect TRAINING = Effect.bsa;
}
