using System;
using System.Collections;
using System.IO;
using UnityEngine;

// The MonoBehaviour under the game (CGameTe): it reads the settings (LoadIni), sets up the folders,
// the profile, the trial state and the inputs (Initialize) and the menus (InitInterface), runs the
// menus each frame (Update, OnGUI), takes the screenshots, and keeps the world tour and the other
// statics the game's parts share.
internal abstract class CGame : MonoBehaviour
{
	// How the game starts (a scene setting): Unset shows the main menu, another value starts a game
	// of that training-club type at once.
	internal enum StartMode
	{
		Unset = -1
	}

	// The courts every build has (the default of "Intern" "AutoNbCourt" and "AutoNbBaseCourt").
	internal const int BaseCourtCount = 8;

	internal static TournamentScheduler WorldTour;

	// The coach center scene's options, while that scene is loaded.
	internal static StadiumCourtSwitch GameOptions;

	// The tour has a step for the tour thread to run.
	internal static bool IsInitialized;

	// The tour was loaded from a file of its own rather than the profile's current save, which is
	// then not saved over at quit.
	internal static bool TourFileLoaded;

	internal static bool ForceReload;

	// The game is the tennis game itself ("Intern" "TE4"): a human player plays without the career's
	// handicaps (fatigue, style).
	internal static bool TeEnabled;

	// The name of the country whose flag a menu draws.
	internal static GameSettings.CIniEntry CountryEntry;

	public CGame.StartMode m_StartGame = CGame.StartMode.Unset;

	// Whether the world tour is loaded at start (never in the trial).
	public bool m_LoadTour = true;

	// The camera of the menus' 3-D pictures (the player sheet).
	public Camera m_CameraMenu3D;

	// How much of the play the log tells (0: nothing).
	public int m_LogGameplay;

	// An error set by the game (possibly from the tour thread), handled by the next Update.
	private volatile ErrorCode m_Error;

	private bool m_CapturingScreenshot;

	internal static CGameTe fn()
	{
		return GameSettings.m_pCurrent as CGameTe;
	}

	// The current save of the world tour, or null when no tour is loaded.
	internal static string GetActiveTourPath()
	{
		if (CGame.WorldTour == null || !CGame.WorldTour.IsLoaded2 || !CGame.WorldTour.HasCupData())
		{
			return null;
		}
		return GameSettings.GetFullPath("WT_Current.Sav", CGame.WorldTour.IsActive ? "WTA" : null);
	}

	// ---- start

	// The game's object outlives the scene loads (stadiums, the coach center).
	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	// Reads the game's settings (Tennis.Ini; GameSys.Ini follows it as the second file) and sets the
	// clock of the fixed-step loop from them.
	internal void LoadIni(string a)
	{
		ConfigStore.Config = new IniFile(a, true, false);
		ConfigStore.Config.m_Next = new IniFile("GameSys.Ini", false, false);
		GameSettings.m_ProcessFps = ConfigStore.Config.GetFloat("Game", "ProcessFps", 60f, false);
		GameSettings.m_TimeByFrame = (GameSettings.m_SecondByFrame = 1f / GameSettings.m_ProcessFps);
		Time.fixedDeltaTime = GameSettings.m_TimeByFrame;
	}

	// Sets up the folders, the profile (its settings over the game's), the trial state, the inputs and
	// the world tour. False when the game's settings could not be read.
	internal bool Initialize(string a)
	{
		Debug.LogFormat("Initialize - {0}\n", a);
		if (!ConfigStore.Config.emw())
		{
			Debug.LogErrorFormat("Error: can't find the game's settings '{0}' (is the data folder there?)\n", ConfigStore.Config.FileName);
			return false;
		}
		CGame.TeEnabled = ConfigStore.Config.GetBool("Intern", "TE4", false);
		GameSettings.m_DataFolder = FileUtil.GetRootPath();
		GameSettings.m_1stTimeRun = !Directory.Exists(GameSettings.m_DataFolder + "Profiles");
		GameSettings.m_Profile = GameSettings.m_DataFolder + "Profiles/" + ConfigStore.Config.GetString("Game", "Profile", "Default", false);
		FileUtil.CreateFolder(GameSettings.m_Profile);
		IniFile profile = new IniFile(GameSettings.m_Profile + ".ini", false, false);
		bool created = !profile.emw();
		bool changed = this.LoadSubBuildIni(profile);
		CGame.CopySettings(profile, ConfigStore.Config, null);
		if (created)
		{
			this.ApplyQualityDefaults();
		}
		if (changed || created)
		{
			this.SaveProfile(profile);
		}
		this.InitializeTrial();
		GameSettings.m_pDevMode = GameSettings.CreateIniEntry("Game", "DevMode", 0f);
		GameSettings.m_DevModeTest = ConfigStore.Config.GetInt("Game", "DevModeTest", 0, false);
		GameSettings.m_MouseSens = ConfigStore.Config.GetFloat("Controller", "MouseSens", 1f, false);
		GameSettings.m_MeshLod = ConfigStore.Config.GetInt("3dEngine", "MeshLOD", 1, false);
		GameSettings.m_SoundFx = ConfigStore.Config.GetBool("Sound", "SoundFx", true);
		GameSettings.m_Steam = GameSettings.m_SteamAppIdNum != 0U && SteamManager.IsInitialized();
		this.InitializeInputs();
		int version = ConfigStore.Config.GetInt(AchievementTracker.Section, "Version", 0, false);
		if (version < AchievementTracker.Version)
		{
			this.ClearOldAchievements(version);
			ConfigStore.Config.SetNumber(AchievementTracker.Section, "Version", (double)AchievementTracker.Version);
		}
		if (CGame.WorldTour == null)
		{
			// The tour's tables of the current language: countries, money, injuries, sponsors and
			// trainers (read again when the language changes).
			CGame.WorldTour = new TournamentScheduler();
			CGame.WorldTour.LoadIniData();
			// Which rank the computer players' skills follow (CPlayerBnk.RankSource, or a year).
			CPlayerBnk.ConfigEntry = GameSettings.CreateIniEntry("WT_Intern", "SkillRankSource", 0f);
		}
		// Its static tables (the faces' blendshapes among them) serve every player, trial or not.
		CGame.WorldTour.LoadStaticConfig();
		if (!GameSettings.m_Trial && this.m_LoadTour)
		{
			this.LoadSavedTour();
		}
		GameSettings.ResetFrameTiming();
		return true;
	}

	// The licence and the trial: without a code that passes CheckCode the game is a trial, and a trial
	// with a day limit counts its days from the first run.
	private void InitializeTrial()
	{
		GameSettings.m_UserCode = ConfigStore.Config.GetString("Registration", "Code", string.Empty, false);
		GameSettings.m_UserEmail = ConfigStore.Config.GetString("Registration", "Email", string.Empty, false);
		GameSettings.m_Trial = !GameSettings.CheckCode(GameSettings.m_UserCode, 19, 49, 4);
		ConfigStore.IsRegistered = !GameSettings.m_Trial;
		GameSettings.m_DayLeft = int.MaxValue;
		if (GameSettings.m_Trial && GameSettings.m_MaxDayTrial >= 0)
		{
			int today = (int)(DateTime.Now - DateTime.MinValue).TotalDays;
			int first = ConfigStore.Config.GetInt("Registration", "FirstDay", today, false);
			ConfigStore.Config.SetNumber("Registration", "FirstDay", (double)first);
			GameSettings.m_DayLeft = GameSettings.m_MaxDayTrial - (today - first);
		}
		// A copy of the trial's check file in the user folder means the game's data is modded.
		GameSettings.m_Modded = GameSettings.m_TrialCheckFile != null && FileUtil.FindFile(GameSettings.m_TrialCheckFile) != null && FileUtil.ixw;
		ConfigStore.Config.SetBool("Intern", "Trial", GameSettings.m_Trial);
	}

	// The interfaces (the keyboard with the mouse, then the joystick slots) with their bindings from
	// CTooIni, and the interface of each player slot ([Controller] PlayerN: the interface's number).
	private void InitializeInputs()
	{
		CTooIni bindings = new CTooIni(CTooIni.FileName);
		GameSettings.m_pAttachedInput = new CTooInterface[this.GetNbControllers()];
		for (int i = 0; i < GameSettings.m_pAttachedInput.Length; i++)
		{
			string name = (i == 0) ? "Keyboard" : ("Joystick " + i);
			GameSettings.m_pAttachedInput[i] = new CTooInterface(name, GameSettings.m_NbInputButtons, bindings.GetBindings(name, (i == 0) ? GameSettings.m_pKeyIniString : GameSettings.m_pJoyIniString), i == 0);
		}
		GameSettings.m_pInput = new CTooInterface[GameSettings.m_MaxPlayers];
		for (int j = 0; j < GameSettings.m_pInput.Length; j++)
		{
			int index = ConfigStore.Config.GetInt("Controller", "Player" + (j + 1), j, false);
			GameSettings.m_pInput[j] = GameSettings.m_pAttachedInput[Mathf.Clamp(index, 0, GameSettings.m_pAttachedInput.Length - 1)];
		}
		InputKeys.Load(ConfigStore.Config);
	}

	// The menus: the camera of their 3-D pictures (made here, off, when the scene has none) and the
	// main menu, which Localizer.Update opens.
	internal void InitInterface()
	{
		if (this.m_CameraMenu3D == null)
		{
			GameObject menuCamera = new GameObject("CameraMenu3D");
			UnityEngine.Object.DontDestroyOnLoad(menuCamera);
			this.m_CameraMenu3D = menuCamera.AddComponent<Camera>();
			menuCamera.SetActive(false);
		}
		GameSettings.m_VisibilityCameraMenu3D = this.m_CameraMenu3D.GetComponent<CMenuObject3d>() ?? this.m_CameraMenu3D.gameObject.AddComponent<CMenuObject3d>();
		CGame.CountryEntry = GameSettings.CreateIniEntry("Intern", "CountryName", 0f);
		GameSettings.m_DefaultFont.ApplyParams(GameSettings.m_DefaultFontParam);
		// Without a main menu the game starts a match at once (CGameTe.InitializeSession).
		GameSettings.m_Menu = (Localizer.LoadMenu(Localizer.MainMenuName) != null) ? MenuState.Menu : MenuState.Closed;
	}

	// Loads the world tour of the profile's current save.
	internal void LoadSavedTour()
	{
		if (!CGame.WorldTour.IsLoaded2)
		{
			CGame.WorldTour.Initialize();
		}
		CGame.WorldTour.Load("WT_Current.Sav", false);
	}

	// ---- profiles

	// The sections of the settings that are the player's (listed in [Profile] Sections) go to the
	// profile's own file (a: the profile as read, else it is read now).
	private void SaveProfile(IniFile a = null)
	{
		if (GameSettings.m_Profile.Length == 0)
		{
			return;
		}
		IniFile profile = a ?? new IniFile(GameSettings.m_Profile + ".ini", false, false);
		CGame.CopySettings(ConfigStore.Config, profile, ConfigStore.Config.GetString("Profile", "Sections", string.Empty, false).Split(','));
		profile.Save(null);
	}

	// Copies the entries of the sections named (all when null) from one settings file to another.
	private static void CopySettings(IniFile a, IniFile b, string[] c)
	{
		for (IniFile.CSection from = a.FirstSection(); from != null; from = from.Next as IniFile.CSection)
		{
			if (c != null && Array.FindIndex(c, name => name.Trim().Equals(from.Name, StringComparison.OrdinalIgnoreCase)) < 0)
			{
				continue;
			}
			IniFile.CSection to = b.FindSection(from.Name, true, false);
			for (IniFile.CEntry entry = from.FirstEntry; entry != null; entry = entry.Next as IniFile.CEntry)
			{
				to.SetString(entry.Name, entry.Value, b);
			}
		}
	}

	// Keeps the current profile and makes another the current one; the session is then initialised
	// again for it. False for a name that can't be a profile.
	public virtual bool SelectProfile(string a)
	{
		if (string.IsNullOrEmpty(a) || a.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
		{
			return false;
		}
		this.SaveProfile();
		ConfigStore.Config.SetString("Game", "Profile", a);
		return true;
	}

	// True when the profile was saved by an older sub-build of the game; its settings then get the
	// changes made since (the game's list, in its override).
	public virtual bool LoadSubBuildIni(IniFile a)
	{
		bool older = GameSettings.ComparableBuild((uint)a.GetDouble("Intern", "SubBuild", 0.0, false)) < BuildInfo.BuildFlags;
		a.SetULong("Intern", "SubBuild", BuildInfo.BuildFlags);
		return older;
	}

	public abstract void CheckDemoUpgrade();

	public abstract void ClearOldAchievements(int a);

	// ---- display settings

	// The quality level of the settings ([Display] Quality) for a new profile.
	public virtual void ApplyQualityDefaults()
	{
		ConfigStore.Config.SetNumber("Display", "Quality", (double)QualitySettings.GetQualityLevel());
	}

	// Sets the quality level: b, or the settings' one when b is negative (a: apply the costly changes
	// too).
	public virtual bool ResetPostProcessing(bool a = false, int b = -1)
	{
		QualitySettings.SetQualityLevel((b >= 0) ? b : ConfigStore.Config.GetInt("Display", "Quality", QualitySettings.GetQualityLevel(), false), a);
		return true;
	}

	// Whether the models can take a new level of detail: only once the game is initialised.
	public virtual bool ApplyMeshLod()
	{
		return GameSettings.m_CanInitInterface;
	}

	// Applies the display settings again after they changed.
	public virtual void ResetState()
	{
		this.ResetPostProcessing(false, -1);
		this.ApplyMeshLod();
	}

	internal void cna()
	{
		this.ResetState();
	}

	public abstract void ShowCoachCenterScene(string a);

	// ---- inputs

	public abstract bool IsReady(int a);

	public abstract ButtonState.InputFlag GetInputFlags(InputId a);

	public abstract int GetPlayerSlot(InputId a);

	public abstract int GetNbControllers();

	// ---- games

	public abstract bool StartGame2(string a = null, string b = null, bool c = true);

	public abstract bool Stop(string a = null);

	public abstract void SendOnlineRanking(int a, int b, int c, bool d = false, bool e = false, bool f = false);

	// A decided match ends the game.
	internal void cno()
	{
		this.Stop(null);
	}

	// The end of a game's start or stop: what the loading left behind is collected and the fixed-step
	// clocks start afresh.
	internal void EndGame()
	{
		GC.Collect();
		GameSettings.ResetFrameTiming();
	}

	// Stops the clock of the game (a true); the game lifts it when play can run again. b is how the
	// online peer is told (-1: not).
	public virtual void SetPause(bool a, int b = 1)
	{
		if (a)
		{
			GameSettings.SetTimeScale(0f);
		}
	}

	// Called when a crash report is being taken, before its screenshot.
	public virtual void UpdateTourState()
	{
	}

	// ---- errors and quitting

	// Drops back to the main menu at the next Update (the tour thread may call it).
	internal void SetError(ErrorCode a)
	{
		this.m_Error = a;
	}

	internal void coc(ErrorCode a)
	{
		this.SetError(a);
	}

	// A state the game should never reach: logged, and a bug report is offered.
	internal void ReportError(ErrorCode a)
	{
		Debug.LogErrorFormat("Error: {0}\n{1}", a, Environment.StackTrace);
		ThreadLocks.RequestReport(ThreadLocks.CrashKind.Bug);
	}

	internal void Quit(ErrorCode a)
	{
		if (a != ErrorCode.None)
		{
			Debug.LogWarningFormat("Quitting on error {0}\n", a);
		}
		GameSettings.m_Quitted = true;
		Application.Quit();
	}

	internal void OnApplicationQuit()
	{
		this.SaveProfile();
		GameSettings.m_Active = false;
	}

	// ---- focus

	public abstract void OnApplicationFocus(bool a);

	// a: the window has the focus; b: losing it pauses the match.
	internal void OnApplicationFocus(bool a, bool b)
	{
		GameSettings.m_HasFocus = a;
		GameSettings.m_Active = a || Application.runInBackground;
		if (!a && b && GameSettings.m_Menu == MenuState.InGame && !GameSettings.m_Pause)
		{
			this.SetPause(true, 1);
		}
	}

	// ---- frames

	// Once the game runs: counts the frame, reads the inputs, handles an error and runs the menus.
	public virtual void Update()
	{
		GameSettings.m_Fps.Tick();
		InputKeys.Update();
		for (int i = 0; i < GameSettings.m_pAttachedInput.Length; i++)
		{
			GameSettings.m_pAttachedInput[i].Poll();
		}
		ErrorCode error = this.m_Error;
		if (error != ErrorCode.None)
		{
			this.m_Error = ErrorCode.None;
			Debug.LogWarningFormat("Error {0}: back to the main menu\n", error);
			this.Stop(null);
			Localizer.CloseAll();
			GameSettings.m_Menu = MenuState.Menu;
		}
		Localizer.Update();
		this.RequestCrashScreenshot();
	}

	internal void OnGUI()
	{
		Localizer.Draw();
	}

	// A crash report waits for its screenshot: it is asked for where every frame passes, here even
	// while the game is loading (Update takes the screenshots only once it runs), and in Update while
	// the coach center's camera draws the menus (the main camera is off then).
	private void RequestCrashScreenshot()
	{
		ThreadLocks.CrashKind crash = ThreadLocks.PendingCrash;
		if ((crash == ThreadLocks.CrashKind.Crash || crash == ThreadLocks.CrashKind.Bug) && GameSettings.m_CrashScreenshot == null && !GameSettings.m_DoScreenShot && !this.m_CapturingScreenshot)
		{
			this.UpdateTourState();
			this.TakeScreenshot(null, true);
		}
	}

	public virtual void OnPreRender()
	{
		this.RequestCrashScreenshot();
		if (GameSettings.m_DoScreenShot && GameSettings.m_Initializing != GameSettings.GeLevel.Done)
		{
			GameSettings.m_DoScreenShot = false;
			base.StartCoroutine(this.CaptureScreenshot(GameSettings.m_ScreenShotFileName, GameSettings.m_ScreenShotForCrashLog));
		}
	}

	// ---- screenshots

	// Asks for a screenshot at the end of a frame: a JPEG file (a, none when null) and the picture of
	// a crash report (b).
	internal void TakeScreenshot(string a, bool b)
	{
		GameSettings.m_ScreenShotFileName = a;
		GameSettings.m_ScreenShotForCrashLog = b;
		GameSettings.m_DoScreenShot = true;
	}

	internal IEnumerator CaptureScreenshot(string a, bool b)
	{
		this.m_CapturingScreenshot = true;
		yield return new WaitForEndOfFrame();
		Texture2D shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		shot.ReadPixels(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), 0, 0, false);
		shot.Apply(false, false);
		byte[] jpeg = shot.EncodeToJPG(b ? 75 : 95);
		UnityEngine.Object.Destroy(shot);
		if (a != null)
		{
			File.WriteAllBytes(a, jpeg);
		}
		if (b)
		{
			GameSettings.m_CrashScreenshot = jpeg;
		}
		this.m_CapturingScreenshot = false;
	}
}
