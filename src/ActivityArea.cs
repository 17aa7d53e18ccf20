// Where a junior's training gain goes (ShotPlan.Placement): spread, the skill now, or its
// long-term target.
internal enum ActivityArea
{
	FullCourt,
	ezt = FullCourt,
	Skills,
	Growth,
}
