// Spin handling of a planned shot (BallPhysics.PlanShot/ComputeShot); the code passes 1 (bbm) for a
// captain's shot and 0 otherwise.
internal enum Effect2
{
	bbl,
	bbm,
	bbn,
	Bounce = bbn,
	bbp = 4,
}
