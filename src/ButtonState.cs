// The state of one input of a CTooInterface, updated at each poll.
internal class ButtonState
{
	internal enum Phase
	{
		Up,
		Pressed,
		Held,
		Released
	}

	// The same phases under the name ReplayRecorder uses (den: pressed at this poll).
	internal enum b
	{
		den = (int)Phase.Pressed
	}

	// What kind of input an InputId is (CGame.GetInputFlags).
	[System.Flags]
	internal enum InputFlag
	{
		Horizontal = 1,
		Vertical = 2,
		Direction = 4,
		Gesture = 8
	}

	internal ButtonState.Phase State;

	// hbl: held since an earlier poll (not a new press); hbi: the poll count at the press, so the
	// lowest is the oldest press.
	internal bool hbl;

	internal int hbi;

	internal bool IsDown
	{
		get { return this.State == ButtonState.Phase.Pressed || this.State == ButtonState.Phase.Held; }
	}

	internal void Update(bool down, int poll)
	{
		if (down)
		{
			if (this.IsDown)
			{
				this.State = ButtonState.Phase.Held;
				this.hbl = true;
			}
			else
			{
				this.State = ButtonState.Phase.Pressed;
				this.hbl = false;
				this.hbi = poll;
			}
		}
		else
		{
			this.State = this.IsDown ? ButtonState.Phase.Released : ButtonState.Phase.Up;
			this.hbl = false;
		}
	}
}
