using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// The menus. As a class it is the base of the menu handlers (WorldTourMenuHandler, then
// ItemCommandHandler): MapCommandToAction turns a script word into a command code and parses its
// arguments, TranslateFlagCommand reads the other words of an item, DrawMenuArt may draw an item's art,
// ExecuteAction runs a call; a handler does its own words and codes and hands the rest to its base, down
// to Localizer's own: menu navigation, Config values, the game's start and end. Its statics are the
// menus' facade: the chain of open menus (CurrentMenu on top), drawing, the text table, file lists.
internal class Localizer
{
	// What djp did.
	internal enum b
	{
		None = 0,
		Reloaded = 2,
	}

	internal enum MenuMode
	{
		// Opens the menu above the open ones.
		Push = 0,
		// Closes the open menus first.
		cpc = 1,
	}

	internal enum CursorMode
	{
		Default = 0,
		Menu = 1,
		Aim = 2,
	}

	// A sorted list of names that menus choose from (animations, outfits, sounds, ini values), built by
	// the handlers' BuildCommandList. A weighted list (huq) draws its entries by their weight z.
	internal class AnimationTable
	{
		internal class CEntry
		{
			internal readonly string Name;

			internal readonly string Lower;

			internal readonly bool BuiltIn;

			internal float z = 1f;

			internal int Index;

			internal CEntry(string name, string lower, bool builtIn)
			{
				this.Name = name;
				this.Lower = lower;
				this.BuiltIn = builtIn;
			}

			internal string lu
			{
				get { return this.Name; }
			}

			// A name as lists keep it: trimmed, without a file extension.
			internal static string dig(string name)
			{
				name = name.Trim();
				int dot = name.LastIndexOf('.');
				return (dot > 0) ? name.Substring(0, dot) : name;
			}

			internal void dih(int index)
			{
				this.Index = index;
			}
		}

		internal readonly string lu;

		internal readonly Dictionary<string, Localizer.AnimationTable.CEntry> hup = new Dictionary<string, Localizer.AnimationTable.CEntry>(StringComparer.OrdinalIgnoreCase);

		internal bool huq;

		internal float hur;

		internal Localizer.AnimationTable.CEntry[] cpc = new Localizer.AnimationTable.CEntry[0];

		internal AnimationTable(string name)
		{
			this.lu = name;
		}

		internal Localizer.AnimationTable.CEntry[] Items
		{
			get { return this.cpc; }
		}

		internal Localizer.AnimationTable.CEntry[] Entries
		{
			get { return this.cpc; }
		}

		internal int Count()
		{
			return this.cpc.Length;
		}

		internal int dii()
		{
			return this.Count();
		}
	}

	// Sizes written in menu files (dfy: a number of 1280x720 screen units).
	internal class Metric
	{
		internal float dfy(string text)
		{
			return (float)IniFile.ToDouble(text, 0.0);
		}
	}

	// The message boxes diu shows, by their number of buttons (menus MessageBox0..MessageBox3).
	internal class MessageBoxes
	{
		internal readonly CMenu[] hku = new CMenu[4];

		internal MessageBoxes()
		{
			for (int i = 0; i < this.hku.Length; i++)
			{
				this.hku[i] = Localizer.FindMenu("MessageBox" + i.ToString());
			}
		}
	}

	private class EntryOrder : IComparer<Localizer.AnimationTable.CEntry>
	{
		public int Compare(Localizer.AnimationTable.CEntry x, Localizer.AnimationTable.CEntry y)
		{
			return string.CompareOrdinal(x.Lower, y.Lower);
		}
	}

	// Handles the words when no manager is set.
	private static readonly Localizer s_Plain = new Localizer();

	private static readonly Dictionary<string, CMenu> s_Menus = new Dictionary<string, CMenu>(StringComparer.OrdinalIgnoreCase);

	private static readonly Dictionary<string, Localizer.AnimationTable> s_Tables = new Dictionary<string, Localizer.AnimationTable>(StringComparer.OrdinalIgnoreCase);

	// The menus drawn in frame s_DrawFrame.
	private static readonly List<CMenu> s_Drawn = new List<CMenu>();

	private static int s_DrawFrame = -1;

	private static Localizer.CursorMode s_Cursor;

	internal static readonly Localizer.Metric hyi = new Localizer.Metric();

	internal static readonly IComparer<Localizer.AnimationTable.CEntry> ibs = new Localizer.EntryOrder();

	internal static Localizer.MessageBoxes hyj;

	// The menu on top of the open ones (the handlers may make another one current for a while).
	internal static CMenu CurrentMenu;

	internal static string MainMenuName = "Main";

	// A script is running.
	internal static bool IsBusy;

	// The court is drawn behind the menus that do not cover the screen.
	internal static bool ShowCourt = true;

	// Asks the game to act as for the Menu key (menukey).
	internal static bool BackRequested;

	// Asks for the menus to be reloaded from their files (development).
	internal static bool RefreshRequested;

	// The HUD menus are being drawn as part of the main menu.
	internal static bool IsMainMenu;

	// Development mode may still save the tour.
	internal static bool AllowSave;

	// The overview camera blends into its next view instead of cutting to it.
	internal static bool hze;

	// The demo has ended: back to the menus.
	internal static bool hwy;

	// A value set directly (0..1 of a slide's range) for the items flagged edit, -1 when none; the
	// counter counts the calls that took it.
	internal static float EditValue = -1f;

	internal static long EditCounter;

	// The draw (0..1) of a random pick for the items flagged random, -1 when none; the counter counts the
	// items that took it.
	internal static float RandomRatio = -1f;

	internal static long RandomCount;

	// The item flagged typed that takes the characters the user types, null when none.
	internal static ScriptHost Typing;

	internal static Localizer Manager
	{
		get { return GameSettings.m_pMenuManager ?? Localizer.s_Plain; }
	}

	internal static CMenu ActiveMenu
	{
		get { return Localizer.CurrentMenu; }
	}

	internal static bool IsFullScreen
	{
		get { return Localizer.CurrentMenu != null && (Localizer.CurrentMenu.Flags & MenuFlag.FullScreen) != 0; }
	}

	internal static bool ShowHud
	{
		get { return Localizer.CurrentMenu != null && (Localizer.CurrentMenu.Flags & MenuFlag.ShowHud) != 0; }
	}

	internal static bool hlq
	{
		get { return Localizer.IsFullScreen; }
	}

	internal static bool hzf
	{
		get { return Localizer.ShowHud; }
	}

	// Locked saves may be unlocked in the full game only.
	internal static bool hwv
	{
		get { return !GameSettings.m_Trial; }
	}

	// ---- texts

	// The text of key in the current language; a key without text gives itself (fallback) or null.
	internal static string Translate(string key, bool fallback = true, bool warn = false)
	{
		string text = Localizer2.GetText(key, false);
		if (text == null && warn)
		{
			Debug.LogWarningFormat("Warning: no text for '{0}'\n", key);
		}
		return text ?? (fallback ? key : null);
	}

	// The text of key as an object that reads it in the current language (as Load).
	internal static CoachCenter Translate(string key, bool mustExist)
	{
		return Localizer.Load(key, mustExist);
	}

	internal static string dlq(string key, bool fallback = true, bool warn = false)
	{
		return Localizer.Translate(key, fallback, warn);
	}

	// A section or key name built on the fly, as one shared string.
	internal static string Intern(string key)
	{
		return string.Intern(key);
	}

	internal static string dlr(string key)
	{
		return Localizer.Intern(key);
	}

	internal static string Get(string key)
	{
		return Localizer.Intern(key);
	}

	internal static string FormatKey(string key)
	{
		return Localizer.Intern(key);
	}

	internal static string GetResource(string key)
	{
		return Localizer.Intern(key);
	}

	// Reads the texts of language (see Localizer2).
	internal static void dle(string language, int tour, string folder)
	{
		Localizer2.Load(language, tour, folder);
	}

	internal static CoachCenter Load(string key, bool mustExist)
	{
		if (mustExist && Localizer2.GetText(key, false) == null)
		{
			Debug.LogWarningFormat("Warning: no text for '{0}'\n", key);
		}
		return new CoachCenter(key);
	}

	// Sets the value to the text of key, cut to width (1280x720 units, 0: whole) in the default font.
	internal static void djb(NumericOutput value, string key, float width)
	{
		string text = Localizer.Translate(key, true, false);
		if (width > 0f)
		{
			int fit = Mathf.Max(1, (int)(width / (GameSettings.m_DefaultFont.Size * 0.5f)));
			if (text.Length > fit)
			{
				text = text.Substring(0, Mathf.Max(0, fit - 3)) + "...";
			}
		}
		value.SetText(text);
	}

	// ---- menus

	// The menu of that name, or null when it has no file.
	internal static CMenu FindMenu(string name)
	{
		CMenu menu;
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (!Localizer.s_Menus.TryGetValue(name, out menu))
		{
			if (!FileUtil.Exists(CMenu.FileName(name), true))
			{
				return null;
			}
			menu = new CMenu(name);
			Localizer.s_Menus.Add(name, menu);
		}
		return menu;
	}

	internal static CMenu LoadMenu(string name)
	{
		CMenu menu = Localizer.FindMenu(name);
		if (menu == null)
		{
			Debug.LogWarningFormat("Warning: can't find menu '{0}'\n", CMenu.FileName(name));
		}
		else if (menu.Data == null)
		{
			menu.Load();
		}
		return menu;
	}

	private static bool IsOpen(CMenu menu)
	{
		for (CMenu open = Localizer.Top(); open != null; open = open.Next as CMenu)
		{
			if (open == menu)
			{
				return true;
			}
		}
		return false;
	}

	// The top of the chain of open menus (CurrentMenu may be a menu outside it for a while).
	private static CMenu Top()
	{
		CMenu menu = Localizer.CurrentMenu;
		while (menu != null && menu.Previous is CMenu)
		{
			menu = (CMenu)menu.Previous;
		}
		return menu;
	}

	private static void Unlink(CMenu menu)
	{
		CMenu above = menu.Previous as CMenu;
		CMenu below = menu.Next as CMenu;
		if (above != null)
		{
			above.m_Next = below;
		}
		if (below != null)
		{
			below.m_Prev = above;
		}
		menu.m_Next = null;
		menu.m_Prev = null;
	}

	// Opens menu on top and runs its opening script.
	internal static void SetMenu(CMenu menu, Localizer.MenuMode mode)
	{
		if (menu == null)
		{
			return;
		}
		if (mode == Localizer.MenuMode.cpc)
		{
			Localizer.CloseAll();
		}
		CMenu top = Localizer.Top();
		if (Localizer.IsOpen(menu))
		{
			if (top == menu)
			{
				top = menu.Next as CMenu;
			}
			Localizer.Unlink(menu);
		}
		if (menu.Data == null)
		{
			menu.Load();
		}
		if (top != null)
		{
			menu.m_Next = top;
			top.m_Prev = menu;
		}
		Localizer.CurrentMenu = menu;
		GameSettings.m_Menu = MenuState.Menu;
		menu.OnEnter(false);
	}

	// Opens the menu name with the parameters $1..$5; false when there is no such menu.
	internal static bool ShowMessage(string name, float p1, float p2, float p3, float p4, float p5, Localizer.MenuMode mode)
	{
		CMenu menu = Localizer.FindMenu(name);
		if (menu == null)
		{
			return false;
		}
		float[] values = new float[] { p1, p2, p3, p4, p5 };
		for (int i = 0; i < values.Length; i++)
		{
			menu.Params.SetValue(i, (double)values[i]);
		}
		Localizer.SetMenu(menu, mode);
		return true;
	}

	internal static bool diy(string name, float p1, float p2, float p3, float p4, float p5, Localizer.MenuMode mode)
	{
		return Localizer.ShowMessage(name, p1, p2, p3, p4, p5, mode);
	}

	// Closes the menu on top (all of them but the lowest, toRoot); enter runs the opening script of the
	// menu that shows again. With no menu left during a match the game takes over.
	internal static void MenuBack(bool toRoot, bool enter)
	{
		CMenu top = Localizer.Top();
		while (top != null)
		{
			CMenu below = top.Next as CMenu;
			Localizer.Unlink(top);
			top = below;
			if (!toRoot || top == null || top.Next == null)
			{
				break;
			}
		}
		Localizer.CurrentMenu = top;
		if (top != null)
		{
			if (enter)
			{
				top.OnEnter(true);
			}
		}
		else if (Localizer.InMatch())
		{
			GameSettings.m_Menu = MenuState.InGame;
		}
	}

	// Leaves the menus for the game.
	internal static void Back()
	{
		Localizer.CloseAll();
		if (Localizer.InMatch())
		{
			GameSettings.m_Menu = MenuState.InGame;
		}
	}

	internal static void CloseAll()
	{
		CMenu top = Localizer.Top();
		while (top != null)
		{
			CMenu below = top.Next as CMenu;
			Localizer.Unlink(top);
			top = below;
		}
		Localizer.CurrentMenu = null;
	}

	private static bool InMatch()
	{
		return CGameTe.MainCourt != null && CGameTe.MainCourt.Phase != MatchPhase.Off;
	}

	internal static bool IsMenuOpen(string name)
	{
		for (CMenu open = Localizer.Top(); open != null; open = open.Next as CMenu)
		{
			if (string.Equals(open.Name, name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	// The menu on top lays over a running game.
	internal static bool IsOverlayMenu()
	{
		return Localizer.CurrentMenu != null && (Localizer.CurrentMenu.Flags & MenuFlag.RunsGame) != 0;
	}

	internal static bool dlt()
	{
		return Localizer.IsOverlayMenu();
	}

	// Reloads, re-enters or redraws menu as state says.
	internal static void dkz(CMenu menu, CMenu.a state)
	{
		if (menu == null)
		{
			return;
		}
		if ((state & CMenu.a.Reload) != 0 && menu.Data != null)
		{
			menu.Unload();
			menu.Load();
		}
		if ((state & CMenu.a.Art) != 0 && menu.Data != null && menu.Data.Art != null)
		{
			menu.Data.Art.Release();
		}
		if ((state & CMenu.a.Selection) != 0)
		{
			menu.ItemIndex = 0;
		}
		if ((state & CMenu.a.Enter) != 0)
		{
			menu.OnEnter(true);
		}
	}

	// A message box (by its number of buttons) about kind, unless one is up already: true while a box
	// waits for the player's answer.
	internal static bool diu(CMenu parent, MessageBoxKind kind, int buttons, ScriptHost.d style, string text, int value)
	{
		if (Localizer.hyj == null)
		{
			return false;
		}
		foreach (CMenu open in Localizer.hyj.hku)
		{
			if (open != null && Localizer.IsOpen(open))
			{
				return true;
			}
		}
		CMenu box = Localizer.hyj.hku[Mathf.Clamp(buttons, 0, Localizer.hyj.hku.Length - 1)];
		if (box == null)
		{
			return false;
		}
		box.Params.Slots[0].SetText(text ?? Localizer.Translate(kind.ToString(), true, false));
		box.Params.SetValue(1, (double)value);
		box.Params.SetValue(2, (double)(int)style);
		if (parent != null)
		{
			Localizer.CurrentMenu = parent;
		}
		Localizer.SetMenu(box, Localizer.MenuMode.Push);
		return true;
	}

	// A press of the player ends the fade in of the menu on top.
	internal static void dlh()
	{
		if (Localizer.CurrentMenu != null)
		{
			Localizer.CurrentMenu.Fade.Start(1f, 0.0);
		}
	}

	internal static void SetCursorMode(Localizer.CursorMode mode, bool force)
	{
		if (mode != Localizer.s_Cursor || force)
		{
			Localizer.s_Cursor = mode;
			Cursor.visible = mode != Localizer.CursorMode.Aim;
			Cursor.lockState = (mode == Localizer.CursorMode.Aim) ? CursorLockMode.Confined : CursorLockMode.None;
		}
	}

	// Runs the item's script as chosen; the menu's opening script runs again after it, to refresh the
	// values it shows, unless a call asked not to. An item flagged typed takes the typing first, and runs
	// when it ends.
	internal static void Choose(ScriptHost item)
	{
		if ((item.Flags & MenuFlag.Typed) != 0 && Localizer.Typing != item)
		{
			Localizer.Typing = item;
			return;
		}
		Localizer.Typing = null;
		if (item.Run(1, null) && item.Menu != null && item.Menu == Localizer.CurrentMenu && item.Menu.Data != null)
		{
			item.Menu.Data.Enter.Run(0, null);
		}
	}

	// ---- drawing

	private static void Mark(CMenu menu)
	{
		if (Localizer.s_DrawFrame != Time.frameCount)
		{
			Localizer.s_DrawFrame = Time.frameCount;
			Localizer.s_Drawn.Clear();
		}
		if (menu != null && !Localizer.s_Drawn.Contains(menu))
		{
			Localizer.s_Drawn.Add(menu);
		}
	}

	// Whether menu (any menu for null) was drawn this frame or the one before.
	internal static bool IsDrawing(CMenu menu)
	{
		if (Time.frameCount - Localizer.s_DrawFrame > 1)
		{
			return false;
		}
		return (menu != null) ? Localizer.s_Drawn.Contains(menu) : Localizer.s_Drawn.Count > 0;
	}

	// Starts the drawing of a frame's menus.
	internal static void BeginDraw()
	{
		Localizer.Mark(null);
		RectUtil.SetFont(GameSettings.m_DefaultFont);
	}

	// Makes menu ready to be drawn this frame; restart fades it in again.
	internal static void Prepare(CMenu menu, bool restart)
	{
		Localizer.Mark(menu);
		if (menu.Data == null)
		{
			menu.Load();
		}
		if (restart)
		{
			menu.Fade.Start(0f, 0.25);
		}
	}

	// Draws the open menu (from CGame.OnGUI); the player chooses its items by clicking them.
	internal static void Draw()
	{
		if (GameSettings.m_Menu != MenuState.Menu || Localizer.CurrentMenu == null)
		{
			return;
		}
		Localizer.BeginDraw();
		Localizer.Prepare(Localizer.CurrentMenu, false);
		Localizer.CurrentMenu.Draw(Vector2.zero, true, true, false);
	}

	internal static void DrawPause()
	{
		RectUtil.ResetColor(false, 1f);
		RectUtil.Label(new Rect(0f, RectUtil.Height * 0.5f - 20f, RectUtil.Width, 40f), Localizer.Translate("Pause", true, false));
	}

	// The characters typed go into the value of the item typed in: Backspace takes one off, Return ends
	// the typing.
	private static void Type(string typed)
	{
		NumericOutput value = Localizer.Typing.Params.Entry;
		foreach (char c in typed)
		{
			string text = value.GetText();
			if (c == '\n' || c == '\r')
			{
				Localizer.Choose(Localizer.Typing);
				return;
			}
			value.SetText((c != '\b') ? text + c : text.Substring(0, Math.Max(0, text.Length - 1)));
		}
	}

	// Once a frame (from CGame.Update): takes the typing, opens the main menu (and the coach center) when
	// the menus are on and none is open, goes back to the menus when asked (demo end, Boot), closes the
	// menu on top on Escape, else runs again the opening script of a menu flagged refresh.
	internal static void Update()
	{
		if (GameSettings.m_Initializing != GameSettings.GeLevel.Done)
		{
			return;
		}
		if (Localizer.Typing != null)
		{
			if (Localizer.Typing.Menu == Localizer.CurrentMenu && GameSettings.m_Menu == MenuState.Menu)
			{
				Localizer.Type(Input.inputString);
			}
			else
			{
				Localizer.Typing = null;
			}
		}
		if (Localizer.hyj == null)
		{
			Localizer.hyj = new Localizer.MessageBoxes();
		}
		if (Localizer.hwy)
		{
			Localizer.hwy = false;
			CGameTe game = GameSettings.m_pCurrent as CGameTe;
			if (game != null)
			{
				game.StopMatchForMenu();
			}
			GameSettings.m_Menu = MenuState.Menu;
		}
		if (GameSettings.m_Menu == MenuState.Boot)
		{
			Localizer.CloseAll();
			GameSettings.m_Menu = MenuState.Menu;
		}
		if (GameSettings.m_Menu == MenuState.Menu && Localizer.CurrentMenu == null && !Localizer.IsBusy)
		{
			// Back from a match, the menus' scene, the coach center, takes the stadium's place again.
			if (!Localizer.InMatch() && SceneManager.GetActiveScene().name.StartsWith("Stadium"))
			{
				SceneManager.LoadScene(CGameTe.CoachCenterScene);
			}
			Localizer.SetMenu(Localizer.LoadMenu(Localizer.MainMenuName), Localizer.MenuMode.Push);
		}
		else if (GameSettings.m_Menu == MenuState.Menu && Input.GetKeyDown(KeyCode.Escape) && Localizer.CurrentMenu != null && Localizer.CurrentMenu.Next != null)
		{
			Localizer.MenuBack(false, true);
		}
		else if (GameSettings.m_Menu == MenuState.Menu && Localizer.CurrentMenu != null && (Localizer.CurrentMenu.Flags & MenuFlag.Refresh) != 0 && Localizer.CurrentMenu.Data != null && !Localizer.IsBusy)
		{
			Localizer.CurrentMenu.Data.Enter.Run(0, null);
		}
	}

	// Closes and forgets every menu and list (the game quits).
	internal static void Shutdown()
	{
		Localizer.CloseAll();
		foreach (CMenu menu in Localizer.s_Menus.Values)
		{
			menu.Unload();
		}
		Localizer.s_Menus.Clear();
		Localizer.s_Tables.Clear();
		Localizer.hyj = null;
	}

	// ---- Config sections in files of their own

	// Reads (load) or writes a Config section from or to the file path: asSection names it in the file
	// (null: the same), keepOthers keeps the file's other sections when writing, mustExist warns when the
	// file is missing, iniSibling uses path with the extension .ini, backup keeps the old file.
	internal static void SaveSection(string section, string path, bool load, string asSection, bool keepOthers, bool mustExist, bool iniSibling, bool backup)
	{
		string file = iniSibling ? FileUtil.eis(path, ".ini") : path;
		string name = asSection ?? section;
		if (load)
		{
			IniFile.CSection from = new IniFile(file, mustExist).FindSection(name, false, false);
			if (from == null)
			{
				return;
			}
			ConfigStore.Config.ClearSection(section, true, false);
			IniFile.CSection to = ConfigStore.Config.FindSection(section, true, false);
			for (IniFile.CEntry entry = from.m_Entries; entry != null; entry = entry.Next as IniFile.CEntry)
			{
				to.SetString(entry.m_Key, entry.m_Value, ConfigStore.Config);
			}
			return;
		}
		IniFile ini = keepOthers ? new IniFile(file, false) : new IniFile(string.Empty, false);
		ini.ClearSection(name, true, false);
		IniFile.CSection target = ini.FindSection(name, true, false);
		IniFile.CSection source = ConfigStore.Config.FindSection(section, false, mustExist);
		for (IniFile.CEntry entry = (source != null) ? source.m_Entries : null; entry != null; entry = entry.Next as IniFile.CEntry)
		{
			target.SetString(entry.m_Key, entry.m_Value, ini);
		}
		if (backup)
		{
			FileUtil.eix(file);
		}
		ini.Save(file);
	}

	internal static void djy(string section, string path, bool load, string asSection, bool keepOthers, bool mustExist, bool iniSibling, bool backup)
	{
		Localizer.SaveSection(section, path, load, asSection, keepOthers, mustExist, iniSibling, backup);
	}

	// ---- lists

	// The list key names (Animation/..., Outfit/..., Sounds/..., Ini/Section/Entry), built once by the
	// menu manager.
	internal static Localizer.AnimationTable LoadTable(string key, ScriptHost host)
	{
		Localizer.AnimationTable table;
		if (!Localizer.s_Tables.TryGetValue(key, out table))
		{
			table = Localizer.Manager.BuildCommandList(key, host);
			Localizer.s_Tables.Add(key, table);
		}
		return table;
	}

	internal static Localizer.AnimationTable FindFiles(string key, ScriptHost host)
	{
		return Localizer.LoadTable(key, host);
	}

	// ---- running calls

	// The step of a slide: its value (the result slot) moves by step (argument 2) in the direction
	// delta within min..max (arguments 0 and 1), wrapping for an item flagged wrap. An item flagged
	// random takes the random pick and one flagged edit the value set directly; after the first such
	// item the menu needs no refresh (feedback 0). The value keeps the step's decimals.
	internal static void ExecuteCall(ScriptHost host, ref int pos, int delta, ref bool stop, ref int feedback)
	{
		ScriptHost.ArgList args = host.Calls[pos].Args;
		double value = args.GetDouble(-1);
		double min = args.GetDouble(0);
		double max = args.GetDouble(1);
		double step = args.GetDouble(2);
		if (step <= 0.0)
		{
			step = 1.0;
		}
		int decimals = 0;
		while (decimals < 15 && Math.Round(step, decimals) != step)
		{
			decimals++;
		}
		if (Localizer.RandomRatio != -1f && (host.Flags & MenuFlag.Random) != 0)
		{
			value = min + Math.Round((double)Localizer.RandomRatio * (max - min) / step) * step;
			if (Localizer.RandomCount != 0L)
			{
				feedback = 0;
			}
			Localizer.RandomCount++;
		}
		else if (Localizer.EditValue != -1f && (host.Flags & MenuFlag.EditValue) != 0)
		{
			value = min + Math.Round((double)Localizer.EditValue * (max - min) / step) * step;
			if (Localizer.EditCounter != 0L)
			{
				feedback = 0;
			}
			Localizer.EditCounter++;
		}
		else
		{
			value += (double)delta * step;
			bool wrap = (host.Flags & MenuFlag.Wrap) != 0;
			if (value > max + step * 0.001)
			{
				value = wrap ? min : max;
			}
			else if (value < min - step * 0.001)
			{
				value = wrap ? max : min;
			}
		}
		args.SetValue(Math.Round(value, decimals), -1);
	}

	// if A [B]: A equals B (as numbers when both are), or without B, A is neither empty nor 0.
	private static bool Holds(ScriptHost.ArgList args)
	{
		string a = args.GetString(0);
		if (args.Count < 2)
		{
			return a.Length > 0 && IniFile.ToDouble(a, 1.0) != 0.0;
		}
		string b = args.GetString(1);
		double x;
		double y;
		if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			return x == y;
		}
		return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	// Runs the items of menu flagged random with a new random pick each.
	private static void Randomize(CMenu menu)
	{
		if (menu == null || menu.Data == null)
		{
			return;
		}
		Localizer.RandomCount = 0L;
		foreach (ScriptHost item in menu.Data.Items)
		{
			if ((item.Flags & MenuFlag.Random) != 0)
			{
				Localizer.RandomRatio = ConfigStore.RandomValue();
				item.Run(0, null);
			}
		}
		Localizer.RandomRatio = -1f;
	}

	// ---- the handlers' chain, Localizer's end of it

	// Parses count arguments of which the last optional ones may be missing.
	private static int ParseArgs(ScriptHost host, ScriptHost.ScriptCall call, string line, int pos, CMenu menu, int count, int optional)
	{
		call.Args = ScriptHost.dgy(count);
		for (int i = 0; i < count; i++)
		{
			pos = call.Args.ParseNext(line, pos, host, menu, -2, i >= count - optional);
		}
		return pos;
	}

	// Localizer's words: menu NAME [$1..$9], back, closeall, quit, menukey, save, random, set TARGET VALUE,
	// add TARGET AMOUNT, toggle TARGET, text TARGET KEY, slide TARGET MIN MAX STEP, message NAME [P1..P5],
	// if A [B] (the next line runs only when A equals B, or without B when A is set),
	// startgame [SECTION [MODE]] (MODE NwGame: the online match), setlanguage LANGUAGE, updatesound,
	// applydisplay; and the words of the codes the game's handler runs: endmatch, pause, eloresult N,
	// netinit, nethost (6 arguments, the 6th a section), netjoin SLOT HOST, netroominfo ROOM SECTION SORTED.
	public virtual bool MapCommandToAction(ScriptHost a, ScriptHost.ScriptCall b, string c, string d, ref int e, CMenu f)
	{
		GameFlags.icz = true;
		switch (c)
		{
		case "menu":
			b.Command = ScriptHost.CommandCode.Menu;
			e = Localizer.ParseArgs(a, b, d, e, f, 1 + CMenu.ParamCount, CMenu.ParamCount);
			break;
		case "back":
			b.Command = ScriptHost.CommandCode.Back;
			break;
		case "closeall":
			b.Command = ScriptHost.CommandCode.CloseAll;
			break;
		case "quit":
			b.Command = ScriptHost.CommandCode.Quit;
			break;
		case "menukey":
			b.Command = ScriptHost.CommandCode.Resume;
			break;
		case "save":
			b.Command = ScriptHost.CommandCode.SaveConfig;
			break;
		case "random":
			b.Command = ScriptHost.CommandCode.Random;
			break;
		case "if":
			b.Command = ScriptHost.CommandCode.If;
			e = Localizer.ParseArgs(a, b, d, e, f, 2, 1);
			break;
		case "set":
			b.Command = ScriptHost.CommandCode.Set;
			e = a.ParseCallArgs(b, c, d, e, f, ScriptHost.CommandCode.None, 1, 0);
			break;
		case "add":
			b.Command = ScriptHost.CommandCode.Add;
			e = a.ParseCallArgs(b, c, d, e, f, ScriptHost.CommandCode.None, 1, 0);
			break;
		case "toggle":
			b.Command = ScriptHost.CommandCode.Toggle;
			e = a.ParseCallArgs(b, c, d, e, f, ScriptHost.CommandCode.None, 0, 0);
			break;
		case "text":
			b.Command = ScriptHost.CommandCode.Text;
			e = a.ParseCallArgs(b, c, d, e, f, ScriptHost.CommandCode.None, 1, 0);
			break;
		case "slide":
			b.Command = ScriptHost.CommandCode.Slide;
			e = a.ParseCallArgs(b, c, d, e, f, ScriptHost.CommandCode.Slide, 0, 0);
			break;
		case "message":
			b.Command = ScriptHost.CommandCode.Message;
			e = Localizer.ParseArgs(a, b, d, e, f, 6, 5);
			break;
		case "startgame":
			b.Command = ScriptHost.CommandCode.StartGame;
			e = Localizer.ParseArgs(a, b, d, e, f, 2, 2);
			break;
		case "setlanguage":
			b.Command = ScriptHost.CommandCode.SetLanguage;
			e = Localizer.ParseArgs(a, b, d, e, f, 1, 0);
			break;
		case "updatesound":
			b.Command = ScriptHost.CommandCode.UpdateSound;
			break;
		case "applydisplay":
			b.Command = ScriptHost.CommandCode.ApplyDisplay;
			break;
		case "endmatch":
			b.Command = ScriptHost.CommandCode.EndMatch;
			break;
		case "pause":
			b.Command = ScriptHost.CommandCode.Pause;
			break;
		case "eloresult":
			b.Command = ScriptHost.CommandCode.EloResult;
			e = Localizer.ParseArgs(a, b, d, e, f, 1, 0);
			break;
		case "netinit":
			b.Command = ScriptHost.CommandCode.NetInit;
			break;
		case "nethost":
			b.Command = ScriptHost.CommandCode.NetHost;
			e = Localizer.ParseArgs(a, b, d, e, f, 6, 0);
			break;
		case "netjoin":
			b.Command = ScriptHost.CommandCode.NetJoin;
			e = Localizer.ParseArgs(a, b, d, e, f, 2, 0);
			break;
		case "netroominfo":
			b.Command = ScriptHost.CommandCode.NetRoomInfo;
			e = Localizer.ParseArgs(a, b, d, e, f, 3, 0);
			break;
		default:
			return false;
		}
		if (!GameFlags.icz)
		{
			Debug.LogWarningFormat("Warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", c, f.lu, f.ItemIndex + 1, a.htd.lu);
		}
		return true;
	}

	// Localizer's item words: value VALUE (what the item shows), label (not clickable), at X Y, size W H,
	// image ART (a texture of Menu/Art/), and the flags wrap, edit, random and typed. x, y and button are the
	// item's position and whether it is a button.
	public virtual bool TranslateFlagCommand(ScriptHost a, ref string b, string c, ref int d, CMenu e, ref int f, ref int g, ref bool h)
	{
		GameFlags.icz = true;
		switch (b)
		{
		case "value":
			d = a.ParseResult(a.Params, c, d, e);
			break;
		case "label":
			h = false;
			break;
		case "at":
			f = (int)Localizer.hyi.dfy(ScriptHost.NextWord(c, ref d) ?? "0");
			g = (int)Localizer.hyi.dfy(ScriptHost.NextWord(c, ref d) ?? "0");
			break;
		case "size":
			a.Layout.Area.width = Localizer.hyi.dfy(ScriptHost.NextWord(c, ref d) ?? "0");
			a.Layout.Area.height = Localizer.hyi.dfy(ScriptHost.NextWord(c, ref d) ?? "0");
			break;
		case "image":
		{
			string art = ScriptHost.NextWord(c, ref d);
			if (art == null)
			{
				GameFlags.icz = false;
				break;
			}
			a.Layout.Art = new MenuArtSet(art);
			break;
		}
		case "wrap":
			a.Flags |= MenuFlag.Wrap;
			break;
		case "edit":
			a.Flags |= MenuFlag.EditValue;
			break;
		case "random":
			a.Flags |= MenuFlag.Random;
			break;
		case "typed":
			a.Flags |= MenuFlag.Typed;
			break;
		default:
			return false;
		}
		if (!GameFlags.icz)
		{
			Debug.LogWarningFormat("Warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", b, e.lu, e.ItemIndex + 1, a.htd.lu);
		}
		return true;
	}

	// True when the handler drew the item itself; false lets the menu draw its art and text.
	public virtual bool DrawMenuArt(ScriptHost a, Vector2 b, ref LayoutBox.LayoutFlags c, bool d, CMenu e)
	{
		return false;
	}

	// Runs the call a.Calls[b] (delta: direction of a slide, d: stop the script, e: feedback); returns
	// true when no handler knows its code.
	public virtual bool ExecuteAction(ScriptHost a, ref int b, int c, ref bool d, ref int e, ScriptHost f = null)
	{
		return this.RunOwn(a, ref b, c, ref d, ref e, f);
	}

	// Runs a call with Localizer's own commands only.
	internal bool uk(ScriptHost host, ref int pos, int delta, ref bool stop, ref int feedback, ScriptHost hook = null)
	{
		return this.RunOwn(host, ref pos, delta, ref stop, ref feedback, hook);
	}

	private bool RunOwn(ScriptHost host, ref int pos, int delta, ref bool stop, ref int feedback, ScriptHost hook)
	{
		ScriptHost.ScriptCall call = host.Calls[pos];
		ScriptHost.ArgList args = call.Args;
		switch (call.Command)
		{
		case ScriptHost.CommandCode.Menu:
		{
			CMenu menu = Localizer.FindMenu(args.GetString(0));
			if (menu == null)
			{
				Debug.LogWarningFormat("Warning: can't find menu '{0}'{1}\n", args.GetString(0), host.Location());
				break;
			}
			for (int i = 1; i < args.Count; i++)
			{
				menu.Params.Slots[i - 1].SetText(args.GetString(i));
			}
			Localizer.SetMenu(menu, Localizer.MenuMode.Push);
			stop = true;
			break;
		}
		case ScriptHost.CommandCode.Back:
			Localizer.MenuBack(false, true);
			stop = true;
			break;
		case ScriptHost.CommandCode.CloseAll:
			Localizer.Back();
			stop = true;
			break;
		case ScriptHost.CommandCode.Quit:
			Application.Quit();
			stop = true;
			break;
		case ScriptHost.CommandCode.Resume:
			Localizer.BackRequested = true;
			break;
		case ScriptHost.CommandCode.SaveConfig:
			ConfigStore.Config.Save(null);
			break;
		case ScriptHost.CommandCode.Random:
			Localizer.Randomize(host.Menu);
			break;
		case ScriptHost.CommandCode.If:
			if (!Localizer.Holds(args))
			{
				pos++;
			}
			break;
		case ScriptHost.CommandCode.Set:
			args.Entry.SetText(args.GetString(0));
			break;
		case ScriptHost.CommandCode.Add:
			args.Entry.SetValue(args.Entry.GetDouble() + args.GetDouble(0));
			break;
		case ScriptHost.CommandCode.Toggle:
			args.Entry.SetValue((args.Entry.GetDouble() != 0.0) ? 0.0 : 1.0);
			break;
		case ScriptHost.CommandCode.Text:
			args.Entry.SetText(Localizer.Translate(args.GetString(0), true, false));
			break;
		case ScriptHost.CommandCode.Slide:
			Localizer.ExecuteCall(host, ref pos, delta, ref stop, ref feedback);
			break;
		case ScriptHost.CommandCode.Message:
			Localizer.ShowMessage(args.GetString(0), args.GetFloat(1), args.GetFloat(2), args.GetFloat(3), args.GetFloat(4), args.GetFloat(5), Localizer.MenuMode.Push);
			stop = true;
			break;
		case ScriptHost.CommandCode.StartGame:
			// The game takes over from the menus (its match brings them back at its end).
			Localizer.CloseAll();
			GameSettings.m_Menu = MenuState.InGame;
			GameSettings.m_pCurrent.StartGame2((args.Count > 0 && args.GetString(0).Length > 0) ? args.GetString(0) : null, (args.Count > 1) ? args.GetString(1) : null, true);
			stop = true;
			break;
		case ScriptHost.CommandCode.SetLanguage:
			ConfigStore.Config.SetString("Game", "Language", args.GetString(0));
			Localizer2.Load(args.GetString(0), (CGame.WorldTour != null && CGame.WorldTour.IsActive) ? 1 : 0, "Text");
			break;
		case ScriptHost.CommandCode.UpdateSound:
			AudioListener.volume = Mathf.Clamp01(ConfigStore.Config.GetFloat("Sound", "Volume", 1f, false));
			break;
		case ScriptHost.CommandCode.ApplyDisplay:
			QualitySettings.SetQualityLevel(ConfigStore.Config.GetInt("Display", "Quality", QualitySettings.GetQualityLevel(), false), true);
			break;
		case ScriptHost.CommandCode.EndMatch:
		case ScriptHost.CommandCode.Pause:
		case ScriptHost.CommandCode.EloResult:
		case ScriptHost.CommandCode.NetInit:
		case ScriptHost.CommandCode.NetHost:
		case ScriptHost.CommandCode.NetJoin:
		case ScriptHost.CommandCode.NetRoomInfo:
		case ScriptHost.CommandCode.NetCancel:
		case ScriptHost.CommandCode.NetRematch:
		case ScriptHost.CommandCode.NetGiveUp:
			// The game's handler runs these; on their own the menus have nothing to do for them.
			break;
		default:
			return true;
		}
		return false;
	}

	// Sets every open menu to state.
	public virtual void RefreshMenuState(CMenu.a state)
	{
		for (CMenu menu = Localizer.Top(); menu != null; menu = menu.Next as CMenu)
		{
			Localizer.dkz(menu, state);
		}
	}

	// The lists of the handlers; Localizer has none of its own, an unknown list is empty.
	public virtual Localizer.AnimationTable BuildCommandList(string listKey, ScriptHost host = null)
	{
		Debug.LogWarningFormat("Warning: unknown List '{0}'{1}\n", listKey, (host != null) ? host.Location() : string.Empty);
		return new Localizer.AnimationTable(listKey);
	}

	// Lets the art of the loaded menus go (it loads again when drawn).
	internal void dld()
	{
		foreach (CMenu menu in Localizer.s_Menus.Values)
		{
			Localizer.dkz(menu, CMenu.a.Art);
		}
	}

	// Lets go of everything loaded: the menus' files and the lists.
	internal void dla()
	{
		this.dld();
		foreach (CMenu menu in Localizer.s_Menus.Values)
		{
			if (!Localizer.IsOpen(menu))
			{
				menu.Unload();
			}
		}
		Localizer.s_Tables.Clear();
	}

	// Reads every loaded menu again from its file (enter: the menu on top runs its opening script).
	internal Localizer.b djp(bool enter)
	{
		Localizer.b result = Localizer.b.None;
		foreach (CMenu menu in Localizer.s_Menus.Values)
		{
			if (menu.Data != null)
			{
				Localizer.dkz(menu, CMenu.a.Reload);
				result = Localizer.b.Reloaded;
			}
		}
		if (enter && Localizer.CurrentMenu != null)
		{
			Localizer.CurrentMenu.OnEnter(true);
		}
		return result;
	}

	// The manager's end (the game quits).
	internal void Shutdown(bool all = true)
	{
		if (all)
		{
			this.dla();
		}
		else
		{
			this.dld();
		}
	}
}
