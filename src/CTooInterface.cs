using System;
using UnityEngine;

// One input interface (the keyboard with the mouse, a joystick): its buttons and axes, indexed by
// InputId, refreshed by Poll from its device. A joystick slot with nothing attached has no device and
// reads nothing.
internal class CTooInterface
{
	internal string Name;

	// The device the interface reads; null when nothing is attached.
	internal CTooInterface.InputDevice Device;

	// Raw state of the last device update.
	internal bool[] Buttons;

	internal float[] Axes;

	// The state of each input after the last poll.
	internal ButtonState[] InputStates;

	// The dead zone of the analog axes (DeadZone) and the aim spread of the interface (AimSpread).
	internal float DeadZone;

	internal float AimSpread;

	private int m_Polls;

	internal CTooInterface(string name, int count, IniFile.CSection bindings, bool keyboard)
	{
		this.Name = name;
		this.Buttons = new bool[count];
		this.Axes = new float[count];
		this.InputStates = ArrayUtil.CreateArray<ButtonState>(count, true);
		if (bindings != null)
		{
			this.DeadZone = bindings.GetFloat("DeadZone", keyboard ? 0f : 0.25f, false);
			this.AimSpread = bindings.GetFloat("Spread", 0f, false);
			if (keyboard)
			{
				this.Device = new CTooInterface.InputDevice(this, bindings);
			}
		}
	}

	internal bool HasDevice
	{
		get { return this.Device != null; }
	}

	internal void Poll()
	{
		if (this.Device != null)
		{
			this.Device.Update();
		}
		this.m_Polls++;
		for (int i = 0; i < this.InputStates.Length; i++)
		{
			this.InputStates[i].Update(this.Buttons[i], this.m_Polls);
		}
	}

	internal ButtonState.Phase GetButtonState(int a)
	{
		return this.InputStates[a].State;
	}

	internal ButtonState.b cyh(int a)
	{
		return (ButtonState.b)this.GetButtonState(a);
	}

	// 1 while the input is down; with b, also at the poll it was released, so a short tap counts.
	internal int GetDown(int a, bool b)
	{
		return (this.InputStates[a].IsDown || (b && this.InputStates[a].State == ButtonState.Phase.Released)) ? 1 : 0;
	}

	// The input's axis value, 0 to 1.
	internal float GetAxis(int a)
	{
		return this.Axes[a];
	}

	// The keys and mouse buttons of the stand-in's Input: an input is down while every key of one of
	// its binding is held. Bindings naming no key (joystick buttons and axes) never press.
	internal class InputDevice
	{
		private readonly CTooInterface m_Owner;

		// The keys of each input; null when it is bound to no key.
		private readonly KeyCode[][] m_Keys;

		internal InputDevice(CTooInterface owner, IniFile.CSection bindings)
		{
			this.m_Owner = owner;
			this.m_Keys = new KeyCode[owner.Buttons.Length][];
			for (int i = 0; i < this.m_Keys.Length; i++)
			{
				this.m_Keys[i] = CTooInterface.InputDevice.ParseKeys(bindings.GetString(((InputId)i).ToString(), string.Empty, false));
			}
		}

		// The keys of "Name+Name...", or null when a part names no key.
		internal static KeyCode[] ParseKeys(string text)
		{
			if (text.Trim().Length == 0)
			{
				return null;
			}
			string[] parts = text.Split('+');
			KeyCode[] keys = new KeyCode[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Enum.TryParse<KeyCode>(parts[i].Trim(), true, out keys[i]) || int.TryParse(parts[i].Trim(), out _))
				{
					return null;
				}
			}
			return keys;
		}

		internal void Update()
		{
			for (int i = 0; i < this.m_Keys.Length; i++)
			{
				bool down = this.m_Keys[i] != null && Array.TrueForAll(this.m_Keys[i], Input.GetKey);
				this.m_Owner.Buttons[i] = down;
				this.m_Owner.Axes[i] = down ? 1f : 0f;
			}
		}
	}
}
