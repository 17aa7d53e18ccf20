/// <summary>
/// Holds an animation kind waiting to be played on a CAnimator. Tick adds deltaTime to Delay while
/// Delay is negative. Once Delay is zero or more, Tick plays PendingKind from Delay, unless the
/// animator already shows that kind, and then clears it.
/// </summary>
internal class PendingPlay
{
	internal AnimId PendingKind;

	internal float Delay;

	internal float Length;

	internal bool UseCrossFade;

	internal Fixed StartTime;

	internal void CopyFrom(PendingPlay other)
	{
		Length = other.Length;
		PendingKind = other.PendingKind;
		Delay = other.Delay;
		UseCrossFade = other.UseCrossFade;
		StartTime = other.StartTime;
	}

	/// <summary>
	/// Length goes back to 1, while Delay, UseCrossFade and StartTime keep their values.
	/// </summary>
	internal void ClearPending()
	{
		PendingKind = AnimId.bhx;
		Length = 1f;
	}

	internal bool Tick(CAnimator animator, float deltaTime)
	{
		if (PendingKind != AnimId.bhx)
		{
			if (Delay >= 0f)
			{
				if (PendingKind != animator.CurrentKind)
				{
					animator.Play(PendingKind, Delay, UseCrossFade);
				}
				PendingKind = AnimId.bhx;
				return true;
			}
			Delay += deltaTime;
		}
		return false;
	}
}
