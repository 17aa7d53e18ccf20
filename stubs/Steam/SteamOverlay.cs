// Stand-in for the platform SDK (Steam): its in-game overlay, which never opens here.
public static class SteamOverlay
{
	public static bool m_OverlayOn;
}
