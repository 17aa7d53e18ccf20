// Source of a shot's ball state in PlayerController.BuildShotParams: the live ball (eti), whose
// swing clip is picked or resynced to the ball; the predicted path step at AnimTimer (etj); or the
// live ball with the current clip left as it is (StrokeAction, the serve).
internal enum ActionIds
{
	eti,
	Warmup = eti,
	etj,
	StrokeAction,
}
