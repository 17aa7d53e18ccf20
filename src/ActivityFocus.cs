// Emphasis of a junior's stroke training (ShotPlan.Intensity): the chosen kind of skill gains
// double and the others half; None leaves all alike.
internal enum ActivityFocus
{
	None,
	Balanced = None,
	ezw = None,
	Power,
	Control,
	Spin,
}
