// Stand-in for Unity Analytics (UnityEngine.Analytics): a headless run sends nothing, so analytics are reported disabled.
namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName)
		{
			return AnalyticsResult.AnalyticsDisabled;
		}
	}

	public enum AnalyticsResult
	{
		Ok,
		NotInitialized,
		AnalyticsDisabled,
		TooManyItems,
		SizeLimitReached,
		TooManyRequests,
		InvalidData,
		UnsupportedPlatform
	}
}
