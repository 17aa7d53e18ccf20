// Source of a shot's ball state in PlayerController.BuildShotParams: the live ball (eti) or the
// predicted path step at AnimTimer (etj).
internal enum ActionIds
{
	eti,
	StrokeAction = eti,
	Warmup = eti,
	etj,
}
