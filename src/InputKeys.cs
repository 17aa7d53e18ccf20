using System;
using UnityEngine;

// The hotkeys (KeyAction): each is bound in the [Keys] section of the settings by the action's name
// to keys joined with '+' ("Pause = P", "PresetChat01 = F1+Alpha1"), and read through the stand-in's
// Input once a frame (Update, from CGame.Update).
internal static class InputKeys
{
	// After this long a held key repeats its press every frame (IsPressed).
	private const float RepeatDelay = 0.4f;

	internal class Key
	{
		// The first key of the binding (the one a preset chat shares with its neighbours), 0 when
		// unbound; Name is the binding as written.
		internal int Code;

		internal string Name = string.Empty;

		internal KeyCode[] Codes;

		internal bool Down;

		internal bool Pressed;

		internal float HeldTime;
	}

	internal static InputKeys.Key[] Keys = ArrayUtil.CreateArray<InputKeys.Key>((int)KeyAction.Count, true);

	// The first key of the preset chat keys being held, 0 when none is.
	internal static int LastChatKey;

	private static bool s_AnyPressed;

	private static bool s_DevDown;

	internal static void Load(IniFile ini)
	{
		for (int i = 0; i < InputKeys.Keys.Length; i++)
		{
			InputKeys.Key key = InputKeys.Keys[i];
			key.Name = ini.GetString("Keys", ((KeyAction)i).ToString(), string.Empty, false);
			key.Codes = CTooInterface.InputDevice.ParseKeys(key.Name);
			key.Code = (key.Codes != null) ? (int)key.Codes[0] : 0;
		}
	}

	internal static void Update()
	{
		InputKeys.s_AnyPressed = false;
		InputKeys.s_DevDown = false;
		InputKeys.LastChatKey = 0;
		for (int i = 0; i < InputKeys.Keys.Length; i++)
		{
			InputKeys.Key key = InputKeys.Keys[i];
			bool down = key.Codes != null && Array.TrueForAll(key.Codes, Input.GetKey);
			key.Pressed = down && Array.Exists(key.Codes, Input.GetKeyDown);
			key.HeldTime = down ? (key.Down ? key.HeldTime + Time.unscaledDeltaTime : 0f) : 0f;
			key.Down = down;
			InputKeys.s_AnyPressed |= InputKeys.IsPressed((KeyAction)i);
			if (i >= (int)KeyAction.CamFaster)
			{
				InputKeys.s_DevDown |= down;
			}
			if (i >= (int)KeyAction.ChatBlock && i <= (int)KeyAction.PresetChat24 && key.Code != 0 && InputKeys.LastChatKey == 0 && Input.GetKey((KeyCode)key.Code))
			{
				InputKeys.LastChatKey = key.Code;
			}
		}
	}

	// A hotkey is pressed this frame (IsPressed).
	internal static bool HasInput()
	{
		return InputKeys.s_AnyPressed;
	}

	// A developer key is held.
	internal static bool HasDevInput()
	{
		return InputKeys.s_DevDown;
	}

	// Went down this frame, or is held long enough to repeat.
	internal static bool IsPressed(KeyAction a)
	{
		InputKeys.Key key = InputKeys.Keys[(int)a];
		return key.Pressed || (key.Down && key.HeldTime >= InputKeys.RepeatDelay);
	}

	// Went down this frame.
	internal static bool IsKeyDown(KeyAction a)
	{
		return InputKeys.Keys[(int)a].Pressed;
	}
}
