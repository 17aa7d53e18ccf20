using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// A menu: the file Menu/<Name>.Mnu (see Load for its format), its parameters $1..$9 and, once loaded,
// its items (Data). Open menus are chained through ListNode: Next is the menu below, Previous the one
// above (Localizer keeps the chain).
internal class CMenu : ListNode
{
	internal const int ParamCount = 9;

	// What a refresh of a menu redoes (Localizer.dkz, Localizer.RefreshMenuState).
	[Flags]
	internal enum a
	{
		None = 0,
		Enter = 1,
		Layout = 2,
		Art = 4,
		Selection = 8,
		Reload = 16,
	}

	internal static class RefreshKind
	{
		internal const CMenu.a Reload = CMenu.a.Reload;
	}

	// The parameters $1..$9, kept while the menu is unloaded.
	internal class ParamSet
	{
		internal readonly NumericOutput[] Slots = new NumericOutput[CMenu.ParamCount];

		internal ParamSet()
		{
			for (int i = 0; i < this.Slots.Length; i++)
			{
				this.Slots[i] = new NumericOutput();
			}
		}

		internal void SetValue(int index, double value)
		{
			if (index >= 0 && index < this.Slots.Length)
			{
				this.Slots[index].SetValue(value);
			}
		}

		internal void SetText(int index, string text)
		{
			if (index >= 0 && index < this.Slots.Length)
			{
				this.Slots[index].SetText(text);
			}
		}

		internal void dfj(int index, int value)
		{
			this.SetValue(index, (double)value);
		}

		internal void dfk(int index, string text)
		{
			this.SetText(index, text);
		}

		internal void Reset()
		{
			for (int i = 0; i < this.Slots.Length; i++)
			{
				this.Slots[i].SetText(string.Empty);
			}
		}
	}

	// The menu file once read.
	internal class MenuData
	{
		internal string Title = string.Empty;

		internal MenuArtSet Art;

		// Run when the menu opens.
		internal ScriptHost Enter = new ScriptHost();

		internal ScriptHost[] Items = new ScriptHost[0];

		internal NumericOutput[] Params;

		internal void SetParam(int index, double value)
		{
			if (index >= 0 && index < this.Params.Length)
			{
				this.Params[index].SetValue(value);
			}
		}
	}

	// The fade in of a menu: its alpha goes from From to 1 in Seconds.
	internal class FadeIn
	{
		private float m_From = 1f;

		private double m_Seconds;

		private float m_Start;

		internal void Start(float from, double seconds)
		{
			this.m_From = from;
			this.m_Seconds = seconds;
			this.m_Start = Time.realtimeSinceStartup;
		}

		internal float Alpha
		{
			get
			{
				if (this.m_Seconds <= 0.0)
				{
					return 1f;
				}
				return Mathf.Lerp(this.m_From, 1f, (float)((Time.realtimeSinceStartup - this.m_Start) / this.m_Seconds));
			}
		}
	}

	internal readonly string Name;

	internal int Flags;

	internal CMenu.MenuData Data;

	internal readonly CMenu.ParamSet Params = new CMenu.ParamSet();

	internal readonly CMenu.FadeIn Fade = new CMenu.FadeIn();

	// The item being read while the file loads, then the item last chosen.
	internal int ItemIndex;

	internal CMenu(string name)
	{
		this.Name = name;
	}

	internal string lu
	{
		get { return this.Name; }
	}

	internal CMenu.ParamSet Vars
	{
		get { return this.Params; }
	}

	internal CMenu.ParamSet hlk
	{
		get { return this.Params; }
	}

	internal static string FileName(string name)
	{
		return "Menu/" + name + ".Mnu";
	}

	// Reads the menu file. One statement a line, '#' starts a comment:
	//   title TEXT       the title          flags WORD...   fullscreen, showhud, runsgame, refresh
	//   art NAME         the background     do COMMAND...   a script line: of the menu's opening
	//   item TEXT        a new item                          before the first item, else of the item
	//   include NAME     the lines of Menu/NAME
	// Other lines set the item before them (value, label, at, wrap, edit, random, typed, image and the
	// handlers' own words, see Localizer.TranslateFlagCommand).
	internal bool Load()
	{
		List<string> lines = new List<string>();
		if (!CMenu.ReadLines(CMenu.FileName(this.Name), lines, 0))
		{
			return false;
		}
		CMenu.MenuData data = new CMenu.MenuData();
		data.Params = this.Params.Slots;
		data.Enter.Menu = this;
		this.Data = data;
		this.Flags = 0;
		ScriptHost item = null;
		int x = LayoutBox.Left;
		int y = LayoutBox.Top;
		this.ItemIndex = -1;
		foreach (string line in lines)
		{
			int pos = 0;
			string word = ScriptHost.NextWord(line, ref pos);
			if (word == null || word[0] == '#')
			{
				continue;
			}
			string rest = line.Substring(pos).Trim();
			switch (word.ToLowerInvariant())
			{
			case "title":
				data.Title = rest;
				break;
			case "flags":
				this.Flags |= CMenu.ParseFlags(rest);
				break;
			case "art":
				data.Art = MenuArtSet.Load("Menu/" + rest, true, false);
				break;
			case "do":
				(item ?? data.Enter).AddCall(rest, this);
				break;
			case "item":
				if (item != null)
				{
					y = (int)item.Layout.Position.y + LayoutBox.Step;
				}
				// A full column goes on in the next one.
				if (y > (int)RectUtil.Height - LayoutBox.Step)
				{
					x += LayoutBox.Column;
					y = LayoutBox.Top;
				}
				item = new ScriptHost();
				item.Menu = this;
				item.Text = rest;
				item.Layout.lu = rest;
				item.Layout.Position = new Vector2((float)x, (float)y);
				this.ItemIndex = data.Items.Length;
				Array.Resize(ref data.Items, data.Items.Length + 1);
				data.Items[this.ItemIndex] = item;
				break;
			default:
				if (item == null)
				{
					Debug.LogWarningFormat("Warning: '{0}' before the first item of menu '{1}'\n", line, this.Name);
					break;
				}
				int ix = (int)item.Layout.Position.x;
				int iy = (int)item.Layout.Position.y;
				bool button = item.IsButton;
				string flag = word.ToLowerInvariant();
				if (Localizer.Manager.TranslateFlagCommand(item, ref flag, line, ref pos, this, ref ix, ref iy, ref button))
				{
					item.Layout.Position = new Vector2((float)ix, (float)iy);
					item.IsButton = button;
				}
				else
				{
					Debug.LogWarningFormat("Warning: unknown word '{0}' in Item '{1}/{2:D}/{3}'\n", word, this.Name, this.ItemIndex + 1, item.Layout.lu);
				}
				break;
			}
		}
		this.ItemIndex = 0;
		return true;
	}

	// The lines of a menu file, with the lines of the files it includes (include NAME: Menu/NAME) in
	// their place.
	private static bool ReadLines(string path, List<string> lines, int depth)
	{
		string text = FileUtil.ReadText(path, false);
		if (text == null || depth > 8)
		{
			Debug.LogWarningFormat("Warning: can't find menu '{0}'\n", path);
			return false;
		}
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.StartsWith("include ", StringComparison.OrdinalIgnoreCase))
			{
				CMenu.ReadLines("Menu/" + line.Substring(8).Trim(), lines, depth + 1);
			}
			else
			{
				lines.Add(line);
			}
		}
		return true;
	}

	private static int ParseFlags(string words)
	{
		int flags = 0;
		int pos = 0;
		for (string word = ScriptHost.NextWord(words, ref pos); word != null; word = ScriptHost.NextWord(words, ref pos))
		{
			switch (word.ToLowerInvariant())
			{
			case "fullscreen":
				flags |= MenuFlag.FullScreen;
				break;
			case "showhud":
				flags |= MenuFlag.ShowHud;
				break;
			case "runsgame":
				flags |= MenuFlag.RunsGame;
				break;
			case "refresh":
				flags |= MenuFlag.Refresh;
				break;
			default:
				Debug.LogWarningFormat("Warning: unknown menu flag '{0}'\n", word);
				break;
			}
		}
		return flags;
	}

	internal void Unload()
	{
		if (this.Data != null && this.Data.Art != null)
		{
			this.Data.Art.Release();
		}
		this.Data = null;
	}

	// Makes the menu ready to be shown: loaded and fully faded in.
	internal void Show()
	{
		if (this.Data == null)
		{
			this.Load();
		}
		this.Fade.Start(1f, 0.0);
	}

	// Runs the opening script; a first entry also selects the first item.
	internal void OnEnter(bool again)
	{
		if (this.Data == null && !this.Load())
		{
			return;
		}
		if (!again)
		{
			this.ItemIndex = 0;
		}
		this.Data.Enter.Run(0, null);
	}

	// The lowest menu of the chain this one is in.
	internal CMenu GetRoot()
	{
		CMenu menu = this;
		while (menu.Next is CMenu)
		{
			menu = (CMenu)menu.Next;
		}
		return menu;
	}

	internal ScriptHost FindItem(string text)
	{
		if (this.Data == null)
		{
			return null;
		}
		foreach (ScriptHost item in this.Data.Items)
		{
			if (string.Equals(item.Text, text, StringComparison.OrdinalIgnoreCase))
			{
				return item;
			}
		}
		return null;
	}

	// Draws the menu: art, title, then each item with its value beside it. A focused menu draws its
	// items as buttons and runs the script of the one clicked; a menu in the background (behind the
	// one that has the focus) is dimmed. withText false draws only the art. Drawing happens in OnGUI
	// only; elsewhere the menu is just loaded.
	internal void Draw(Vector2 offset, bool focused, bool withText, bool background)
	{
		if ((this.Data == null && !this.Load()) || Event.current == null)
		{
			return;
		}
		CMenu.MenuData data = this.Data;
		float alpha = this.Fade.Alpha;
		RectUtil.ResetColor(background, alpha);
		if (data.Art != null)
		{
			data.Art.Draw(new Rect(offset.x, offset.y, RectUtil.Width, RectUtil.Height), false);
		}
		if (!withText)
		{
			return;
		}
		if (data.Title.Length > 0)
		{
			RectUtil.Label(new Rect(offset.x + (float)LayoutBox.Left, offset.y + (float)(LayoutBox.Top - 2 * LayoutBox.Step), 800f, (float)LayoutBox.Step), this.Expand(Localizer.Translate(data.Title, true, false)));
		}
		for (int i = 0; i < data.Items.Length; i++)
		{
			ScriptHost item = data.Items[i];
			LayoutBox box = item.Layout;
			LayoutBox.LayoutFlags flags = (i == this.ItemIndex && focused) ? LayoutBox.LayoutFlags.Selected : LayoutBox.LayoutFlags.None;
			if (focused && item.IsButton && !background)
			{
				flags |= LayoutBox.LayoutFlags.Button;
			}
			RectUtil.ResetColor(background, alpha);
			if (Localizer.Manager.DrawMenuArt(item, offset, ref flags, i == this.ItemIndex, this))
			{
				continue;
			}
			box.Text = this.Expand(Localizer.Translate(item.Text, true, false));
			bool chosen = box.Draw(this, offset, flags);
			string value = item.Params.Entry.GetText() + ((item == Localizer.Typing) ? "_" : string.Empty);
			if (value.Length > 0)
			{
				RectUtil.Label(new Rect(offset.x + box.Position.x + box.Area.width + 20f, offset.y + box.Position.y, (float)(LayoutBox.Column - 440), box.Area.height), value);
			}
			if (chosen)
			{
				this.ItemIndex = i;
				Localizer.Choose(item);
				return;
			}
		}
	}

	internal void dgr(Vector2 offset, bool focused, bool withText, bool background)
	{
		this.Draw(offset, focused, withText, background);
	}

	// A text with $1..$9 replaced by the menu's parameters.
	internal string Expand(string text)
	{
		if (text.IndexOf('$') < 0)
		{
			return text;
		}
		for (int i = CMenu.ParamCount; i >= 1; i--)
		{
			text = text.Replace("$" + i.ToString(CultureInfo.InvariantCulture), this.Params.Slots[i - 1].GetText());
		}
		return text;
	}

	// A colour written 0xAARRGGBB.
	internal static Color ParseColor(string text)
	{
		long value = IniFile.ToLong(text, 0xFFFFFFFFL);
		return new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, (byte)(value >> 24));
	}

	internal static Color dga(string text)
	{
		return CMenu.ParseColor(text);
	}

	internal static Color StringHexToColor(string text)
	{
		return CMenu.ParseColor(text);
	}
}
