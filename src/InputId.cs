// A player's inputs, in the order of the binding lists (CGameTe.KeyboardBindings, JoystickBindings)
// and of CTooInterface's buttons: the four directions, the menu buttons (MenuOpen, 7, calls the
// menu), the gestures (8-11), the strokes (12-20) and the serves (21-25).
internal enum InputId
{
	Up,
	Down,
	Left,
	Right,
	MenuAction,
	MenuBack,
	MenuLower,
	MenuOpen,
	Gesture1,
	Gesture2,
	Gesture3,
	Gesture4,
	Strike1,
	Strike2,
	Strike3,
	Strike4,
	Strike5,
	Strike6,
	Strike7,
	Strike8,
	Strike9,
	ServeSlice,
	ServeTopspin,
	ServeNormal,
	ServeSafe,
	ServeStrong
}
