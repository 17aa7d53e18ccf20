// Movement state of a player towards its anchor (PlayerController.StepCount).
internal enum Counter
{
	esl,				// in place
	Full = esl,
	esm,				// moving
	Soft = esm,
	esn,
	eso,
}
