// The input bindings: one section per interface ("Keyboard", "Joystick 1", ...), one entry per
// InputId naming what presses it, several keys joined with '+' ("LeftAlt+UpArrow",
// "Button 1 + AnalogAxePos 2"). The file is read from the user folder, else from data/; entries it
// lacks take the game's defaults (GameSettings.m_pKeyIniString, m_pJoyIniString).
internal class CTooIni : IniFile
{
	internal const string FileName = "Controls.Ini";

	internal CTooIni(string fileName) : base(fileName, false, false)
	{
	}

	// The section of an interface, with the defaults (input name, binding, ...) filled in where the
	// file has no entry.
	internal IniFile.CSection GetBindings(string name, string[] defaults)
	{
		IniFile.CSection section = this.FindSection(name, true, false);
		if (defaults != null)
		{
			for (int i = 0; i + 1 < defaults.Length; i += 2)
			{
				if (section.FindEntry(defaults[i], false) == null)
				{
					section.SetString(defaults[i], defaults[i + 1], this);
				}
			}
		}
		return section;
	}
}
