using UnityEngine;

// A value of the menu scripts: an argument or the result of a call, a menu parameter ($1..$9) or the
// value an item shows. It is bound to a Config entry ([Section]Key), whose text it reads and writes,
// or names another item of its menu (@Item, Link), whose value it reads and writes, or else holds a
// text of its own.
internal class NumericOutput
{
	internal string SectionName;

	internal string Name;

	internal string Text = string.Empty;

	internal ValueReference Link;

	internal NumericOutput()
	{
	}

	internal NumericOutput(string text)
	{
		this.Text = text ?? string.Empty;
	}

	// A script word as a value: [Section]Key, $n (the menu's parameter n, shared), @Item or a text.
	internal static NumericOutput Parse(string token, CMenu menu)
	{
		NumericOutput value = new NumericOutput();
		int close = token.IndexOf(']');
		int number;
		if (token.Length > 2 && token[0] == '[' && close > 1 && close < token.Length - 1)
		{
			value.Bind(token.Substring(1, close - 1), token.Substring(close + 1));
		}
		else if (token.Length > 1 && token[0] == '$' && menu != null && int.TryParse(token.Substring(1), out number) && number >= 1 && number <= CMenu.ParamCount)
		{
			return menu.Params.Slots[number - 1];
		}
		else if (token.Length > 1 && token[0] == '@' && menu != null)
		{
			value.Link = new ValueReference.FilterSink(menu, token.Substring(1));
		}
		else
		{
			value.Text = token;
		}
		return value;
	}

	internal void Bind(string section, string key)
	{
		this.SectionName = section;
		this.Name = key;
	}

	internal IniFile.CSection Section
	{
		get { return (this.SectionName != null) ? ConfigStore.Config.GetSection(this.SectionName, true, false) : null; }
	}

	// The Config entry the value is bound to, null when it is not bound or the entry does not exist.
	internal IniFile.CEntry Output
	{
		get
		{
			IniFile.CSection section = (this.SectionName != null) ? ConfigStore.Config.FindSection(this.SectionName, false, false) : null;
			return (section != null) ? section.FindEntry(this.Name, false) : null;
		}
	}

	internal IniFile.CEntry bzr
	{
		get { return this.Output; }
	}

	// Creates the bound Config entry when it is missing.
	internal void Touch()
	{
		if (this.SectionName != null)
		{
			this.Section.FindEntry(this.Name, true);
		}
	}

	internal string GetText()
	{
		ValueReference.FilterSink sink = this.Link as ValueReference.FilterSink;
		if (sink != null)
		{
			return sink.ItemParams.GetString(-1);
		}
		if (this.SectionName != null)
		{
			return ConfigStore.Config.GetString(this.SectionName, this.Name, string.Empty, false);
		}
		return this.Text;
	}

	internal string ifm
	{
		get { return this.GetText(); }
	}

	internal string GetTextOrDefault(string defaultValue, bool mustExist)
	{
		string text = this.GetText();
		if (text.Length == 0 && mustExist)
		{
			Debug.LogWarningFormat("Warning: empty value '{0}'\n", this.ToText(true));
		}
		return (text.Length != 0) ? text : defaultValue;
	}

	// How the value reads in logs: quoted, it names where it comes from.
	internal string ToText(bool quoted)
	{
		if (quoted && this.SectionName != null)
		{
			return string.Format("[{0}]{1} = \"{2}\"", this.SectionName, this.Name, this.GetText());
		}
		return quoted ? "\"" + this.GetText() + "\"" : this.GetText();
	}

	internal double GetDouble()
	{
		return IniFile.ToDouble(this.GetText(), 0.0);
	}

	internal int GetInt()
	{
		return (int)IniFile.ToLong(this.GetText(), 0L);
	}

	internal int elp(bool mustExist)
	{
		return (int)IniFile.ToLong(this.GetTextOrDefault(string.Empty, mustExist), 0L);
	}

	internal int dmc()
	{
		return this.GetInt();
	}

	internal int dme()
	{
		return this.GetInt();
	}

	internal void SetText(string text)
	{
		text = text ?? string.Empty;
		ValueReference.FilterSink sink = this.Link as ValueReference.FilterSink;
		if (sink != null)
		{
			sink.ItemParams.GetOutput(-1).SetText(text);
		}
		else if (this.SectionName != null)
		{
			ConfigStore.Config.SetString(this.SectionName, this.Name, text);
		}
		else
		{
			this.Text = text;
		}
	}

	internal void elt(string text)
	{
		this.SetText(text);
	}

	internal void dmk(string text)
	{
		this.SetText(text);
	}

	internal void SetValue(double value)
	{
		this.SetText(IniFile.FormatNumber(value));
	}

	internal void Set(float value)
	{
		this.SetValue((double)value);
	}

	internal void SetNumber(double value)
	{
		this.SetValue(value);
	}

	internal void dmi(float value)
	{
		this.SetValue((double)value);
	}

	internal void dmj(bool value)
	{
		this.SetValue(value ? 1.0 : 0.0);
	}
}
