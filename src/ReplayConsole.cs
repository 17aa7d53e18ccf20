using UnityEngine;

// The replay console on the keyboard (the pads are read through their interfaces): Home and End
// jump to the start and the end, the digit keys 1..9 and 0 pick the ten playback speeds.
internal static class ReplayConsole
{
	private static readonly KeyCode[] Keys = new KeyCode[]
	{
		KeyCode.Home,
		KeyCode.End,
		KeyCode.Alpha1,
		KeyCode.Alpha2,
		KeyCode.Alpha3,
		KeyCode.Alpha4,
		KeyCode.Alpha5,
		KeyCode.Alpha6,
		KeyCode.Alpha7,
		KeyCode.Alpha8,
		KeyCode.Alpha9,
		KeyCode.Alpha0,
	};

	// Whether any console button went down this frame.
	internal static bool AnyButtonDown()
	{
		for (ConsoleButton button = ConsoleButton.pressForward; button < ConsoleButton.CONSOLE_INPUT_MAX; button++)
		{
			if (ReplayConsole.GetButtonDown(button))
			{
				return true;
			}
		}
		return false;
	}

	internal static bool GetButtonDown(ConsoleButton button)
	{
		return Input.GetKeyDown(ReplayConsole.Keys[(int)button]);
	}
}
