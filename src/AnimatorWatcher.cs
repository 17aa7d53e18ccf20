/*
 * Each frame, replays Controller's CurrentKind from time zero once GetNormalizedTime(true) exceeds
 * 0.999.
 */
using UnityEngine;

public class AnimatorWatcher : MonoBehaviour
{
	internal CAnimator Controller;

	private void Update()
	{
		if (Controller.GetNormalizedTime(true) > 0.999f)
		{
			Controller.PlayNow(Controller.CurrentKind, 0f, 0);
		}
	}
}
