// Stage of PlayerController.ComputeStageOffset; eog and the named ones take the default branch.
internal enum AnimEvent
{
	eog,
	Reset = eog,
	Return = eog,
	eoh,
	eoi,
	eoj,
	eok,
	eol,
}
