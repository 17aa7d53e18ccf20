// Where the player is (GameSettings.m_Menu): the order matters, callers compare with <= InGame (no menu
// open) and > InGame (a menu open). Boot asks for the start-up menu again.
internal enum MenuState
{
	Boot = -2,
	Closed = -1,
	InGame = 0,
	Menu = 1,
}
