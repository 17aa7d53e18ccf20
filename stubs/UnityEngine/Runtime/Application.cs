// Stand-in for Unity's Application: version, quitting (wantsToQuit) and the player settings the game touches.
using System;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		private static readonly StackTraceLogType[] stackTraceLogTypes = new StackTraceLogType[5];

		public static event Func<bool> wantsToQuit;

		public static bool isPlaying
		{
			get { return true; }
		}

		// Nothing runs in the background here: the flag is only kept.
		public static bool runInBackground { get; set; }

		// The host program's version (its informational version, without a source revision).
		public static string version
		{
			get
			{
				string informational = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
				return informational == null ? "1.0" : informational.Split('+')[0];
			}
		}

		// Nothing is opened on a headless run: the address is logged.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// The console log is standard output here: no file holds it.
		public static string consoleLogPath
		{
			get { return string.Empty; }
		}

		// Quits at the end of the frame unless a wantsToQuit handler refuses.
		public static void Quit()
		{
			FrameLoop.quitRequested = true;
		}

		// Logs here carry no stack traces; the setting is kept.
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
		{
			Application.stackTraceLogTypes[(int)logType] = stackTraceType;
		}

		internal static bool AllowQuit()
		{
			if (Application.wantsToQuit != null)
			{
				foreach (Func<bool> handler in Application.wantsToQuit.GetInvocationList())
				{
					if (!handler())
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum StackTraceLogType
	{
		None = 0,
		ScriptOnly = 1,
		Full = 2
	}
}
