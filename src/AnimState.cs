/*
 * Tracks which animation kind is playing, which ran last and which is queued, and moves a
 * fixed-point Clock forward each tick. AdvanceBy advances the clock and, once its test on the clip
 * passes, starts any queued kind through StartAnim. StartAnim also fills Pending so that
 * PendingPlay.Tick can hand the kind to a CAnimator after a delay.
 */
using UnityEngine;

internal class AnimState
{
	internal AnimId CurrentKind;

	internal AnimId LastKind;

	internal AnimId QueuedKind;

	internal bool QueuedBlend;

	internal bool Running;

	internal PendingPlay Pending = new PendingPlay();

	internal Fixed Clock;

	internal Fixed AnchorTime;

	internal Fixed ChangeTime;

	/// <summary>
	/// Any kind whose value is 69 or lower maps to 0, and a kind of value 72 maps to 3.
	/// </summary>
	internal static int ToIndex(AnimId kind)
	{
		return Mathf.Max(0, (int)kind - 69);
	}

	/// <summary>
	/// Copies every field except Running, and writes into this instance's own Pending rather than
	/// sharing the other one.
	/// </summary>
	internal void CopyFrom(AnimState other)
	{
		CurrentKind = other.CurrentKind;
		LastKind = other.LastKind;
		QueuedKind = other.QueuedKind;
		QueuedBlend = other.QueuedBlend;
		Clock = other.Clock;
		AnchorTime = other.AnchorTime;
		ChangeTime = other.ChangeTime;
		Pending.CopyFrom(other.Pending);
	}

	internal void ResetState()
	{
		LastKind = AnimId.bmt;
		QueuedKind = AnimId.bhx;
		QueuedBlend = false;
		CurrentKind = AnimId.bhx;
		AnchorTime = (Clock = (ChangeTime = Fixed.dda(0)));
		Pending.ClearPending();
	}

	/// <summary>
	/// Unlike ResetState, this leaves AnchorTime, ChangeTime, QueuedBlend and Pending untouched.
	/// </summary>
	internal void Reset()
	{
		QueuedKind = AnimId.bhx;
		LastKind = (CurrentKind = AnimId.bhx);
		Clock = Fixed.dda(0);
	}

	internal ActResult Advance(CAnim3D[] anims)
	{
		return AdvanceBy(anims, FixedFactory.hin);
	}

	internal ActResult AdvanceBy(CAnim3D[] anims, Fixed step, AnimId baseKind = AnimId.bjy)
	{
		// Slot 0 of anims belongs to baseKind, so CurrentKind must lie at or after baseKind and
		// inside the array.
		CAnim3D anim = anims[(int)(CurrentKind - baseKind)];
		step = Fixed.ddo(step, anim.Speed);
		Pending.Length = step.dde();
		step = Fixed.ddo(step, CGameTe.FrameTimeMs);
		Clock = Fixed.ddi(Clock, step);
		Pending.Delay += step.dde();
		Running = true;
		// Returns dny when the test on Clock fails, dnz when it passes with nothing queued, and
		// doa when the queued kind was started.
		if (Fixed.ddv(FixedMath.dbi(Clock), Fixed.ddi(anim.ClipFrames, AnchorTime)))
		{
			LastKind = CurrentKind;
			ChangeTime = CGameTe.MainCourt.GetSwingOffset();
			if (QueuedKind != AnimId.bhx)
			{
				if (Fixed.deg(anim.Speed, 0))
				{
					Clock = Fixed.ddj(anim.ClipFrames, FixedFactory.his);
				}
				else
				{
					Clock = Fixed.ddf(Fixed.ddj(anim.ClipFrames, FixedFactory.his));
				}
				StartAnim(QueuedKind, QueuedBlend);
				QueuedKind = AnimId.bhx;
				QueuedBlend = false;
				return ActResult.doa;
			}
			return ActResult.dnz;
		}
		return ActResult.dny;
	}

	internal void StartAnim(AnimId kind, bool crossFade = true, Fixed offset = default(Fixed), AnimId baseKind = AnimId.bjy)
	{
		LastKind = CurrentKind;
		CurrentKind = kind;
		Clock = Fixed.ddf(offset);
		Pending.PendingKind = CurrentKind;
		// The delay starts at minus the float of offset. With an offset of 0.5 and ticks of 0.25,
		// PendingPlay.Tick plays the kind on its third call.
		Pending.Delay = 0f - offset.dde();
		Pending.UseCrossFade = crossFade;
		Pending.StartTime = CGameTe.MainCourt.GetSwingOffset();
		// ChangeTime moves only on a real change of kind, so restarting the same kind keeps its
		// old value.
		if (CurrentKind != LastKind)
		{
			ChangeTime = CGameTe.MainCourt.GetSwingOffset();
		}
	}
}
