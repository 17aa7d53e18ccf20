using System;
using System.Collections.Generic;

// The texts of the current language, by key. They come from FOLDER/LANGUAGE.txt (Text/English.txt),
// a "Key = Text" a line ('#' or ';' starts a comment, "\n" breaks a line); for the women's tour
// FOLDER/LANGUAGE_WTA.txt, when there is one, replaces the texts it has.
internal static class Localizer2
{
	private static Dictionary<string, string> s_Texts;

	// The language loaded.
	internal static string iet;

	internal static void Load(string language, int tour, string folder)
	{
		Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Localizer2.Read(texts, folder + "/" + language + ".txt", true);
		if (tour == 1)
		{
			Localizer2.Read(texts, folder + "/" + language + "_WTA.txt", false);
		}
		Localizer2.s_Texts = texts;
		Localizer2.iet = language;
	}

	private static void Read(Dictionary<string, string> texts, string path, bool mustExist)
	{
		string text = FileUtil.ReadText(path, false);
		if (text == null)
		{
			if (mustExist)
			{
				UnityEngine.Debug.LogWarningFormat("Warning: can't find the texts '{0}'\n", path);
			}
			return;
		}
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			int equals = line.IndexOf('=');
			if (line.Length == 0 || line[0] == '#' || line[0] == ';' || equals <= 0)
			{
				continue;
			}
			texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Replace("\\n", "\n");
		}
	}

	// The text of key; a key without text gives itself (fallback) or null.
	internal static string GetText(string key, bool fallback = true)
	{
		if (Localizer2.s_Texts == null)
		{
			Localizer2.Load(GameSettings.cnt(), 0, "Text");
		}
		string text;
		if (key != null && Localizer2.s_Texts.TryGetValue(key, out text))
		{
			return text;
		}
		return fallback ? key : null;
	}

	// The text of key, or of keyN for a variant N above 0.
	internal static string dns(string key, bool fallback = true, int variant = 0)
	{
		return Localizer2.GetText((variant > 0) ? key + variant.ToString() : key, fallback);
	}

	internal static CoachCenter dnt(string key)
	{
		return Localizer.Load(key, true);
	}
}
