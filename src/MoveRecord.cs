// Footprint of a planned shot around its aim point (PlayerState.Snapshot), filled by
// PlayerController.ApplySolverStep: the spread across the shot, the reach past and short of the
// aim point along it, and the height factor of the landing.
internal class MoveRecord
{
	internal Fixed ivp;

	internal Fixed ivq;

	internal Fixed ivr;

	internal Fixed ivs;

	internal Fixed Width
	{
		get { return this.ivp; }
	}

	internal Fixed Length
	{
		get { return this.ivq; }
	}

	internal Fixed Height
	{
		get { return this.ivr; }
	}

	internal Fixed Depth
	{
		get { return this.ivs; }
	}

	internal void CopyFrom(MoveRecord source)
	{
		this.ivp = source.ivp;
		this.ivq = source.ivq;
		this.ivr = source.ivr;
		this.ivs = source.ivs;
	}
}
