using UnityEngine;

// The game's assertions: a failed check is logged with the call stack, and the game goes on.
internal static class CAssert
{
	internal static void Check(bool condition, string message = "")
	{
		if (!condition)
		{
			Debug.LogErrorFormat("Assertion failed: {0}\n{1}", message, System.Environment.StackTrace);
		}
	}
}
