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

		private static int qualityLevel;

		// Nothing is drawn, so the run starts at the lowest level; a level set is only kept.
		public static int GetQualityLevel()
		{
			return QualitySettings.qualityLevel;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			QualitySettings.qualityLevel = index;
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
