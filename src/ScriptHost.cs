using System.Collections.Generic;
using System.Text;
using UnityEngine;

// A menu item: its box (Layout), the value it shows (Params, whose result slot is the value) and the
// script it runs when chosen (Calls), one call a script line. A line is handed to the menu manager
// (GameSettings.m_pMenuManager), whose MapCommandToAction turns its first word into a command code and
// parses the words after it into the call's arguments, through ParseCallArgs or ArgList.ParseNext.
internal class ScriptHost
{
	// Command codes. Localizer's own commands are below 122; WorldTourMenuHandler's count up from 122
	// and ItemCommandHandler's from 228 (their enums are cast to this one). The codes the game's handlers
	// act on themselves (EndMatch, NetInit, ...) are mapped by Localizer so that every handler sees them.
	internal enum CommandCode
	{
		None = 0,
		Menu = 1,
		Back = 2,
		CloseAll = 3,
		Quit = 4,
		Set = 5,
		Toggle = 6,
		Add = 7,
		Message = 8,
		StartGame = 9,
		SaveConfig = 10,
		Text = 11,
		Random = 12,
		UpdateSound = 13,
		Resume = 14,
		If = 15,
		ApplyDisplay = 18,
		EndMatch = 25,
		Slide = 29,
		NetInit = 67,
		NetHost = 68,
		NetJoin = 74,
		NetRoomInfo = 83,
		EloResult = 86,
		Pause = 91,
		SetLanguage = 106,
		NetCancel = 235,
		NetRematch = 236,
		NetGiveUp = 244,
	}

	// How an item's art is drawn (ArtMode); the handlers give their own modes a number of their own.
	internal enum ScreenMode
	{
		Text = 0,
	}

	// The buttons of a message box (Localizer.diu).
	internal enum d
	{
		buz,
	}

	// One script line: its command code and its arguments.
	internal class ScriptCall
	{
		internal CommandCode Command;

		internal ScriptHost.ArgList Args = new ScriptHost.ArgList(0);

		// The line it was parsed from, for the call stack of crash logs.
		internal string Line;

		internal ScriptHost.ArgList hso
		{
			get { return this.Args; }
			set { this.Args = value; }
		}
	}

	// The values of a call: the arguments 0..Count-1 and the result, slot -1 (Entry). A slot index that
	// is out of range reads as empty and takes no writes.
	internal class ArgList
	{
		internal NumericOutput Entry = new NumericOutput();

		private readonly List<NumericOutput> m_Items;

		internal ArgList(int capacity)
		{
			this.m_Items = new List<NumericOutput>(capacity);
		}

		internal NumericOutput gjz
		{
			get { return this.Entry; }
		}

		internal NumericOutput Host
		{
			get { return this.Entry; }
		}

		internal int Count
		{
			get { return this.m_Items.Count; }
		}

		internal int idd
		{
			get { return this.Count; }
		}

		internal NumericOutput GetOutput(int index)
		{
			if (index == -1)
			{
				return this.Entry;
			}
			return (index >= 0 && index < this.m_Items.Count) ? this.m_Items[index] : new NumericOutput();
		}

		internal NumericOutput dml(int index)
		{
			return this.GetOutput(index);
		}

		internal NumericOutput GetReturn(int index)
		{
			return this.GetOutput(index);
		}

		internal string GetString(int index)
		{
			return this.GetOutput(index).GetText();
		}

		internal string dmw(int index)
		{
			return this.GetString(index);
		}

		internal double GetDouble(int index)
		{
			return this.GetOutput(index).GetDouble();
		}

		internal double dmo(int index)
		{
			return this.GetDouble(index);
		}

		internal double GetNumber(int index)
		{
			return this.GetDouble(index);
		}

		internal float GetFloat(int index)
		{
			return (float)this.GetDouble(index);
		}

		internal float dmq(int index)
		{
			return this.GetFloat(index);
		}

		internal int GetInt(int index)
		{
			return this.GetOutput(index).GetInt();
		}

		internal int dmp(int index)
		{
			return this.GetInt(index);
		}

		internal bool GetBool(int index)
		{
			return IniFile.ToBool(this.GetString(index), false);
		}

		internal bool dmr(int index)
		{
			return this.GetBool(index);
		}

		internal void SetValue(double value, int index)
		{
			this.GetOutput(index).SetValue(value);
		}

		internal void SetResult(double value, int index)
		{
			this.SetValue(value, index);
		}

		internal void SetReturn(double value, int index)
		{
			this.SetValue(value, index);
		}

		internal void dmu(double value, int index = -1)
		{
			this.SetValue(value, index);
		}

		internal void ReturnNumber(double value)
		{
			this.SetValue(value, -1);
		}

		internal void SetBool(bool value, int index)
		{
			this.SetValue(value ? 1.0 : 0.0, index);
		}

		// translate: the text is a key of the text table, stored translated.
		internal void ReturnString(string text, int index, bool translate)
		{
			this.GetOutput(index).SetText(translate ? Localizer.Translate(text, true, false) : text);
		}

		internal void dmx(string text, int index, bool translate)
		{
			this.ReturnString(text, index, translate);
		}

		internal void SetResultId(string text, int index, bool translate)
		{
			this.ReturnString(text, index, translate);
		}

		// Points slot index at the entry key of the section it is bound to ([Intern] when it holds a
		// text of its own).
		internal void BindKey(string key, int index)
		{
			NumericOutput slot = this.GetOutput(index);
			slot.Bind(slot.SectionName ?? "Intern", key);
		}

		// Makes sure that slots 0..last exist (empty until set).
		internal void EnsureSlots(int last)
		{
			while (this.m_Items.Count <= last)
			{
				this.m_Items.Add(new NumericOutput());
			}
		}

		// Creates the Config entries the slots are bound to, so that they read as empty rather than
		// missing.
		internal void TouchAll()
		{
			this.Entry.Touch();
			for (int i = 0; i < this.m_Items.Count; i++)
			{
				this.m_Items[i].Touch();
			}
		}

		// Puts a value in slot index: -1 the result, -2 after the last argument.
		internal void Put(int index, NumericOutput value)
		{
			if (index == -1)
			{
				this.Entry = value;
			}
			else if (index < 0)
			{
				this.m_Items.Add(value);
			}
			else
			{
				this.EnsureSlots(index);
				this.m_Items[index] = value;
			}
		}

		// Reads the word token as a value into slot index (see Put).
		internal void PutToken(string token, ScriptHost host, CMenu menu, int index)
		{
			this.Put(index, NumericOutput.Parse(token, menu));
		}

		// Reads the next word of line from pos into slot index and returns the position after it. A
		// missing word clears GameFlags.icz unless it is optional.
		internal int ParseNext(string line, int pos, ScriptHost host, CMenu menu, int index, bool optional)
		{
			string token = ScriptHost.NextWord(line, ref pos);
			if (token == null)
			{
				if (!optional)
				{
					GameFlags.icz = false;
				}
				return pos;
			}
			this.PutToken(token, host, menu, index);
			return pos;
		}
	}

	// What runs now, innermost last: "menu/item: line".
	private static readonly List<string> s_CallStack = new List<string>();

	internal string Text = string.Empty;

	internal LayoutBox Layout = new LayoutBox();

	internal ScriptHost.ArgList Params = new ScriptHost.ArgList(0);

	internal ScriptHost.ScriptCall[] Calls = new ScriptHost.ScriptCall[0];

	internal ScriptHost.ScreenMode ArtMode;

	internal int Flags;

	// Drawn as a button (chosen by a click) rather than a label.
	internal bool IsButton = true;

	internal CMenu Menu;

	internal LayoutBox htd
	{
		get { return this.Layout; }
	}

	internal ScriptHost.ArgList htf
	{
		get { return this.Params; }
	}

	internal ScriptHost.ScriptCall[] htm
	{
		get { return this.Calls; }
	}

	internal static ScriptHost.ArgList dgy(int capacity)
	{
		return new ScriptHost.ArgList(capacity);
	}

	// The next word of line from pos (a "quoted text" is one word), or null at the end of the line.
	internal static string NextWord(string line, ref int pos)
	{
		if (line == null || pos < 0)
		{
			return null;
		}
		while (pos < line.Length && char.IsWhiteSpace(line[pos]))
		{
			pos++;
		}
		if (pos >= line.Length)
		{
			return null;
		}
		int start = pos;
		if (line[pos] == '"')
		{
			int end = line.IndexOf('"', pos + 1);
			end = (end < 0) ? line.Length : end;
			pos = (end < line.Length) ? end + 1 : end;
			return line.Substring(start + 1, end - start - 1);
		}
		while (pos < line.Length && !char.IsWhiteSpace(line[pos]))
		{
			pos++;
		}
		return line.Substring(start, pos - start);
	}

	// Parses the arguments of a command: its result slot first, then for a slide its range (min, max,
	// step), then count arguments of which the last optional ones may be left out. Returns the
	// position after them; GameFlags.icz is false when a required one is missing.
	internal int ParseCallArgs(ScriptHost.ScriptCall call, string command, string line, int pos, CMenu menu, ScriptHost.CommandCode kind, int count, int optional)
	{
		call.Args = new ScriptHost.ArgList(count);
		pos = this.ParseResult(call.Args, line, pos, menu);
		if (kind == ScriptHost.CommandCode.Slide)
		{
			for (int i = 0; i < 3; i++)
			{
				pos = call.Args.ParseNext(line, pos, this, menu, -2, false);
			}
		}
		for (int i = 0; i < count; i++)
		{
			pos = call.Args.ParseNext(line, pos, this, menu, -2, i >= count - optional);
		}
		return pos;
	}

	// Parses the result slot of a command.
	internal int ParseResult(ScriptHost.ArgList list, string line, int pos, CMenu menu)
	{
		return list.ParseNext(line, pos, this, menu, -1, false);
	}

	// Where this item is, for warnings.
	internal string Location()
	{
		return string.Format(" in Item '{0}/{1}'", (this.Menu != null) ? this.Menu.Name : "?", this.Text);
	}

	// Turns a script line into a call through the menu manager; an unknown command is dropped with a
	// warning.
	internal void AddCall(string line, CMenu menu)
	{
		int pos = 0;
		string word = ScriptHost.NextWord(line, ref pos);
		if (word == null)
		{
			return;
		}
		ScriptHost.ScriptCall call = new ScriptHost.ScriptCall();
		call.Line = line;
		if (!Localizer.Manager.MapCommandToAction(this, call, word.ToLowerInvariant(), line, ref pos, menu))
		{
			Debug.LogWarningFormat("Warning: unknown command '{0}'{1}\n", word, this.Location());
			return;
		}
		ScriptHost.ScriptCall[] calls = new ScriptHost.ScriptCall[this.Calls.Length + 1];
		this.Calls.CopyTo(calls, 0);
		calls[this.Calls.Length] = call;
		this.Calls = calls;
	}

	// Runs the script through the menu manager's ExecuteAction, call after call. delta is the
	// direction of a slide (1 when chosen); a call may stop the rest (stop) or move the position.
	// Returns whether the item wants its feedback (a call may clear it).
	internal bool Run(int delta, ScriptHost hook = null)
	{
		Localizer manager = Localizer.Manager;
		bool wasBusy = Localizer.IsBusy;
		int feedback = 1;
		Localizer.IsBusy = true;
		try
		{
			for (int pos = 0; pos < this.Calls.Length; pos++)
			{
				bool stop = false;
				ScriptHost.s_CallStack.Add(((this.Menu != null) ? this.Menu.Name : "?") + "/" + this.Text + ": " + this.Calls[pos].Line);
				try
				{
					if (manager.ExecuteAction(this, ref pos, delta, ref stop, ref feedback, hook))
					{
						Debug.LogWarningFormat("Warning: command '{0}' was not run{1}\n", this.Calls[pos].Line, this.Location());
					}
				}
				finally
				{
					ScriptHost.s_CallStack.RemoveAt(ScriptHost.s_CallStack.Count - 1);
				}
				if (stop)
				{
					break;
				}
			}
		}
		finally
		{
			Localizer.IsBusy = wasBusy;
		}
		return feedback != 0;
	}

	internal static string GetCallStack()
	{
		StringBuilder text = new StringBuilder("Menu scripts:\n");
		for (int i = ScriptHost.s_CallStack.Count - 1; i >= 0; i--)
		{
			text.Append('\t').Append(ScriptHost.s_CallStack[i]).Append('\n');
		}
		return text.ToString();
	}

	internal static string dgw()
	{
		return ScriptHost.GetCallStack();
	}
}
