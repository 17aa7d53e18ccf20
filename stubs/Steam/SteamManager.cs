// Stand-in for the platform SDK (Steam): the client is never running here, so it is never signed in.
public static class SteamManager
{
	public static bool IsInitialized()
	{
		return false;
	}
}
