using System;
using UnityEngine;

// The state the game's parts share under CGame: where the player is (menu, loading, pause), the
// game's identity and trial state, the clocks of the fixed-step loop, the inputs, the demo file, and
// the helpers for settings entries (CIniEntry), paths, prefabs and sounds.
internal static class GameSettings
{
	// The start-up steps OnGUI goes through, one a repaint: the loading screen is drawn, then the
	// session is initialised; a scene load holds at LoadingScene until the scene is ready. Done (also
	// c_False) means the game runs.
	internal enum GeLevel
	{
		Done,
		c_False = Done,
		LoadingProfile,
		Starting,
		InitSession,
		LoadingScene
	}

	// How LoadPrefab looks for a prefab; the stand-in's resources have one copy of each, so the flags
	// only travel with the request.
	[Flags]
	internal enum SpawnFlag
	{
		None = 0,
		Hidden = 1,
		bya = 2,
		jy = 4
	}

	// A setting the game changed in a sub-build: a profile saved by an older build gets the new Value
	// (none: the entry is removed, so its default applies).
	internal class SubBuildEntry
	{
		internal uint Build;

		internal string Section;

		internal string Entry;

		internal string Value;
	}

	// One entry of the settings (ConfigStore.Config) kept at hand: the menus show and edit the same
	// entry, so a value set here is seen there at once. SectionName is its section's name, gjz the entry.
	internal class CIniEntry
	{
		internal string SectionName;

		internal IniFile.CEntry gjz;

		// An entry of its own, outside the settings.
		internal CIniEntry()
		{
			this.gjz = new IniFile.CEntry(string.Empty);
		}

		internal CIniEntry(string section, string key, float defaultValue)
		{
			IniFile.CSection found = ConfigStore.Config.FindSection(section, true, false);
			this.SectionName = found.Name;
			this.gjz = found.FindEntry(key, false);
			if (this.gjz == null)
			{
				found.SetNumber(key, (double)defaultValue, ConfigStore.Config);
				this.gjz = found.FindEntry(key, false);
			}
		}

		internal double GetValue()
		{
			return this.gjz.GetDouble(false);
		}

		internal double cmc()
		{
			return this.GetValue();
		}

		internal float GetFloat()
		{
			return (float)this.GetValue();
		}

		internal float cmd()
		{
			return this.GetFloat();
		}

		internal int GetInt()
		{
			return this.gjz.GetInt(false);
		}

		internal int cme()
		{
			return this.GetInt();
		}

		internal bool GetBool()
		{
			return this.GetValue() != 0.0;
		}

		internal bool cmf()
		{
			return this.GetBool();
		}

		internal bool IsEnabled()
		{
			return this.GetBool();
		}

		internal bool IsChecked()
		{
			return this.GetBool();
		}

		internal string GetText()
		{
			return this.gjz.Value;
		}

		internal string cmg()
		{
			return this.GetText();
		}

		internal void SetValue(double a)
		{
			this.SetText(IniFile.FormatNumber(a));
		}

		internal void cmh(double a)
		{
			this.SetValue(a);
		}

		internal void SetDouble(double a)
		{
			this.SetValue(a);
		}

		internal void Add(double a)
		{
			this.SetValue(this.GetValue() + a);
		}

		internal void SetBool(bool a)
		{
			this.SetValue(a ? 1.0 : 0.0);
		}

		internal void SetText(string a)
		{
			this.gjz.SetText(a);
			ConfigStore.Config.Modified = true;
		}

		internal void cmj(string a)
		{
			this.SetText(a);
		}
	}

	// Frames counted over half a second: Get is the rate, Updated is true in the frame it changed.
	internal class FpsCounter
	{
		private int m_Frames;

		private float m_Start = -1f;

		private float m_Fps;

		private int m_UpdateFrame = -1;

		internal void Tick()
		{
			float now = Time.realtimeSinceStartup;
			if (this.m_Start < 0f)
			{
				this.m_Start = now;
			}
			this.m_Frames++;
			if (now - this.m_Start >= 0.5f)
			{
				this.m_Fps = this.m_Frames / (now - this.m_Start);
				this.m_Frames = 0;
				this.m_Start = now;
				this.m_UpdateFrame = Time.frameCount;
			}
		}

		internal void Reset()
		{
			this.m_Frames = 0;
			this.m_Start = -1f;
		}

		internal bool Updated()
		{
			return this.m_UpdateFrame == Time.frameCount;
		}

		internal float Get()
		{
			return this.m_Fps;
		}
	}

	// ---- the game and where the player is

	internal static CGame m_pCurrent;

	internal static MenuState m_Menu = MenuState.Boot;

	internal static GeLevel m_Initializing = GeLevel.Starting;

	internal static Localizer m_pMenuManager;

	internal static MenuFont m_DefaultFont = new MenuFont();

	internal static MenuFont m_DefaultFontParam = new MenuFont();

	// Menus the tour thread opened, shown by the main thread in order.
	internal static CMenu[] m_BufferedMenu = new CMenu[8];

	// A sound the tour thread asked for, played by the main thread.
	internal static string m_BufferedSound;

	internal static string m_BufferedSoundSubPath;

	internal static bool m_BufferSoundAllowDuplicate;

	internal static bool m_OnAnotherThread;

	internal static bool m_Active;

	internal static bool m_HasFocus = true;

	internal static bool m_Pause;

	internal static bool m_Quitted;

	internal static bool m_CanInitInterface;

	internal static bool m_1stTimeRun;

	internal static CMenuObject3d m_VisibilityCameraMenu3D;

	internal static IDisposable m_KeyboardHook;

	// ---- identity, licence and trial

	internal static string m_GameNameNoVersion = string.Empty;

	internal static string m_GameUnityName = string.Empty;

	internal static string m_GameNameShort = string.Empty;

	internal static string m_GameVersion = string.Empty;

	internal static uint m_GameBuild;

	internal static uint m_GameSubBuild;

	internal static bool m_Trial = true;

	// Days the trial lasts (-1: no day limit) and days it has left.
	internal static int m_MaxDayTrial = -1;

	internal static int m_DayLeft = int.MaxValue;

	internal static string m_TrialCheckFile;

	internal static string m_TrialCheckCode;

	internal static string m_TrialRegKey;

	internal static string m_pTrialAccount;

	internal static string[] m_pKeyForbidList = new string[0];

	internal static string m_UserCode = string.Empty;

	internal static string m_UserEmail = string.Empty;

	// A file of the game's data is overridden from the user folder.
	internal static bool m_Modded;

	internal static bool m_Steam;

	internal static uint m_SteamAppIdNum;

	internal static bool m_PausedFromSteamOverlay;

	// The developer mode ([Game] DevMode once the settings are read).
	internal static CIniEntry m_pDevMode = new CIniEntry();

	internal static int m_DevModeTest;

	// ---- folders

	// The user folder (profiles, demos, exports), with its '/'.
	internal static string m_DataFolder = string.Empty;

	// The profile's folder, without its '/' (its settings are the file of the same name + ".ini").
	internal static string m_Profile = string.Empty;

	internal static bool m_LoadingScreen43;

	// ---- clocks of the fixed-step loop

	internal static float m_ProcessFps = 60f;

	// Seconds of one game frame.
	internal static float m_TimeByFrame = 1f / 60f;

	internal static float m_SecondByFrame = 1f / 60f;

	internal static float m_LastFixedTime;

	internal static double m_ProcessTime;

	internal static double m_FixedTime;

	internal static FpsCounter m_Fps = new FpsCounter();

	internal static RandomSource m_Random = new RandomSource();

	// ---- players and inputs

	internal static int m_MaxPlayers = 4;

	internal static int m_NbPlayer = 2;

	internal static int m_NbInputButtons;

	internal static string[] m_pKeyIniString;

	internal static string[] m_pJoyIniString;

	// The input of each player slot, and the interfaces attached (0: the keyboard with the mouse).
	internal static CTooInterface[] m_pInput = new CTooInterface[0];

	internal static CTooInterface[] m_pAttachedInput = new CTooInterface[0];

	internal static float m_MouseSens = 1f;

	internal static int m_DifficultyLevel;

	internal static int m_Difficulty3dLevel;

	internal static int m_MeshLod = 1;

	internal static bool m_SoundFx = true;

	private static int s_LastSoundId;

	// ---- demo and screenshots

	internal static DemoMode m_DemoMode;

	internal static string m_DemoName = string.Empty;

	internal static StreamingMode m_DemoStreaming;

	internal static FileUtil m_pDemoFile;

	internal static bool m_DoScreenShot;

	internal static string m_ScreenShotFileName;

	internal static bool m_ScreenShotForCrashLog;

	internal static byte[] m_CrashScreenshot;

	// ---- settings entries

	internal static GameSettings.CIniEntry CreateIniEntry(string a, string b, float c)
	{
		return new GameSettings.CIniEntry(a, b, c);
	}

	internal static GameSettings.CIniEntry CreateEntry(string a, string b, float c)
	{
		return GameSettings.CreateIniEntry(a, b, c);
	}

	// Puts the settings changed since a profile was last saved into it (c: the sub-build of this
	// game, d: the key of [Intern] that keeps the last sub-build applied). True when a value changed.
	internal static bool ApplySubBuildSettings(IniFile a, GameSettings.SubBuildEntry[] b, uint c, string d)
	{
		uint applied = GameSettings.ComparableBuild((uint)a.GetDouble("Intern", d, 0.0, false));
		bool changed = false;
		for (int i = 0; i < b.Length; i++)
		{
			uint build = GameSettings.ComparableBuild(b[i].Build);
			if (build > applied && build <= c)
			{
				IniFile.CSection section = a.FindSection(b[i].Section, true, false);
				IniFile.CEntry entry = section.FindEntry(b[i].Entry, false);
				if (b[i].Value != null)
				{
					section.SetString(b[i].Entry, b[i].Value, a);
				}
				else if (entry != null)
				{
					section.Entries.Remove(entry);
					section.EntryMap.Remove(b[i].Entry);
				}
				changed = true;
			}
		}
		if (applied != c)
		{
			a.SetULong("Intern", d, c);
		}
		return changed;
	}

	// A sub-build as a comparable number: the short dates (yyyymmdd) are given the trailing digit
	// of the long ones.
	internal static uint ComparableBuild(uint a)
	{
		return (a < 29990101U) ? (a * 10U) : a;
	}

	internal static string GetBuildString()
	{
		return string.Format("v{0} ({1}.{2})", GameSettings.m_GameVersion, GameSettings.m_GameBuild, GameSettings.m_GameSubBuild);
	}

	// The licence code check (a: the code; b: its length, c: the modulus of its checksum, d: its
	// groups). Checking a code needs the game's key, which is not made here: no code passes, and the
	// game runs as a trial.
	internal static bool CheckCode(string a, int b, int c, int d)
	{
		return false;
	}

	internal static void SetDifficulty(Difficulty3 a, bool b)
	{
		GameSettings.m_DifficultyLevel = (a == Difficulty3.Default) ? ConfigStore.Config.GetInt("Game", "Difficulty", GameSettings.m_DifficultyLevel, false) : (int)a;
		if (b)
		{
			ConfigStore.Config.SetNumber("Intern", "Difficulty", (double)GameSettings.m_DifficultyLevel);
		}
	}

	// ---- time

	internal static float GetTimeScale()
	{
		return Time.timeScale;
	}

	internal static float cmm()
	{
		return GameSettings.GetTimeScale();
	}

	internal static void SetTimeScale(float a)
	{
		Time.timeScale = a;
	}

	internal static void cmn(float a)
	{
		GameSettings.SetTimeScale(a);
	}

	// The fixed-step clocks restart from the current time, so a long load is not caught up.
	internal static void ResetFrameTiming()
	{
		GameSettings.m_ProcessTime = GameSettings.m_FixedTime;
		GameSettings.m_LastFixedTime = Time.time;
		GameSettings.m_Fps.Reset();
	}

	internal static void ResetClock()
	{
		GameSettings.m_LastFixedTime = Time.time;
		GameSettings.m_Fps.Reset();
	}

	// ---- menus

	internal static bool ShowMenu(string a, float b)
	{
		return Localizer.ShowMessage(a, b, 0f, 0f, 0f, 0f, Localizer.MenuMode.Push);
	}

	// ---- paths

	internal static string GetLanguage()
	{
		return ConfigStore.Config.GetString("Game", "Language", "English", false);
	}

	internal static string cnt()
	{
		return GameSettings.GetLanguage();
	}

	// A file of the profile (b: the women's tour keeps its files in WTA/).
	internal static string GetFullPath(string a, string b)
	{
		return GameSettings.m_Profile + "/" + ((b != null) ? (b + "/") : string.Empty) + a;
	}

	internal static string cnq(string a, string b)
	{
		return GameSettings.GetFullPath(a, b);
	}

	internal static string GetMatchLogPath(string a, string b)
	{
		return GameSettings.m_DataFolder + "MatchLogs/" + ((b != null) ? (b + "/") : string.Empty) + a;
	}

	// ---- prefabs

	internal static GameObject LoadPrefab(string a, GameSettings.SpawnFlag b, bool c)
	{
		GameObject prefab = Resources.Load(a, typeof(GameObject)) as GameObject;
		if (prefab == null && c)
		{
			Debug.LogWarningFormat("Warning: can't find prefab '{0}'\n", a);
		}
		return prefab;
	}

	internal static GameObject coq(string a, GameSettings.SpawnFlag b, bool c)
	{
		return GameSettings.LoadPrefab(a, b, c);
	}

	// A new copy of the prefab in the scene.
	internal static GameObject SpawnPrefab(string a, GameSettings.SpawnFlag b = GameSettings.SpawnFlag.None)
	{
		GameObject prefab = GameSettings.LoadPrefab(a, b, true);
		return (prefab != null) ? UnityEngine.Object.Instantiate<GameObject>(prefab) : new GameObject(a);
	}

	// ---- sounds

	// Starts a sound and gives its id (g: the id to replay it under, -1 for a new one; h: the folder
	// of the sound's set), -1 when sound effects are off. Nothing is heard in a headless run.
	internal static int PlaySoundFx(HitResult a, bool b, int c, int d, int e, float f, int g, string h)
	{
		if (!GameSettings.m_SoundFx || f <= 0f)
		{
			return -1;
		}
		return (g >= 0) ? g : ++GameSettings.s_LastSoundId;
	}

	// A sound asked for by name (the tour thread's), played like PlaySoundFx.
	internal static int PlayBufferedSound(string a, int b, string c, bool d, int e, int f, int g, float h)
	{
		if (!GameSettings.m_SoundFx || h <= 0f || string.IsNullOrEmpty(a))
		{
			return -1;
		}
		return (b >= 0) ? b : ++GameSettings.s_LastSoundId;
	}
}
