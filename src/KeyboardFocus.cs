// Whether typed keys are the game's: they are while its window has the focus.
internal static class KeyboardFocus
{
	internal static bool IsAvailable()
	{
		return GameSettings.m_HasFocus;
	}
}
