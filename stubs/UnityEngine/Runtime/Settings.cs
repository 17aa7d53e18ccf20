// Stand-in for Unity's Screen, QualitySettings and SystemInfo: a headless 1280x720 screen at the lowest quality level.
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}
	}

	public static class QualitySettings
	{
		public static float shadowDistance { get; set; } = 150f;

		// Nothing is drawn, so the run keeps the lowest level.
		public static int GetQualityLevel()
		{
			return 0;
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}
	}
}
