using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

// The game's settings and small runtime services: Config, the global ini the menus read and write
// (loaded by the game at start, from Tennis.Ini), and the helpers around it for text, numbers, time,
// random draws, swaps and a few Unity chores.
internal static class ConfigStore
{
	internal static IniFile Config;

	// The seed of this run, taken from the clock at start; the tour's and the helpers' random draws
	// start from it.
	internal static uint gg = (uint)Environment.TickCount ^ 0x5A5A5A5Au;

	internal static ConfigStore.Timer Clock = new ConfigStore.Timer();

	// No licence is ever registered here: the game runs as a trial.
	internal static bool IsRegistered;

	private static readonly Stopwatch Uptime = Stopwatch.StartNew();

	private static readonly RandomSource s_Random = new RandomSource(ConfigStore.gg);

	private const string KeyChars = ";=";

	// ---- time

	// Seconds since the program started.
	internal static double Now
	{
		get { return ConfigStore.Uptime.Elapsed.TotalSeconds; }
	}

	internal static double Time
	{
		get { return ConfigStore.Now; }
	}

	internal static double ive
	{
		get { return ConfigStore.Now; }
	}

	internal static double CurrentTime
	{
		get { return ConfigStore.Now; }
	}

	internal static double y
	{
		get { return ConfigStore.Now; }
	}

	// Milliseconds since the program started.
	internal static long dzg()
	{
		return ConfigStore.Uptime.ElapsedMilliseconds;
	}

	// ---- random draws (from the run's seed)

	internal static float RandomValue()
	{
		return ConfigStore.s_Random.NextFloat();
	}

	internal static float dzd()
	{
		return ConfigStore.RandomValue();
	}

	// -1 to 1.
	internal static float RandomSigned()
	{
		return ConfigStore.s_Random.NextFloat() * 2f - 1f;
	}

	// 0 to max - 1.
	internal static int dyz(int max)
	{
		return ConfigStore.s_Random.NextInt(max);
	}

	// A normal draw around mean with the given deviation, kept within mean +- limit.
	internal static float RandomSpread(float mean, float limit, float deviation)
	{
		return ConfigStore.s_Random.NextGaussian(mean, deviation, limit);
	}

	internal static float dzb(float mean, float limit, float deviation)
	{
		return ConfigStore.RandomSpread(mean, limit, deviation);
	}

	// A value in [0, 1) fixed by the number it is given (the same number always gives the same value).
	internal static float dze(int number)
	{
		return new RandomSource((uint)number * 2654435761u + 12345u).NextFloat();
	}

	internal static float Blend(float from, float to, float amount)
	{
		return from + (to - from) * amount;
	}

	// ---- swaps and booleans

	internal static void Swap<T>(ref T a, ref T b)
	{
		T swap = a;
		a = b;
		b = swap;
	}

	internal static void SwapValues<T>(ref T a, ref T b)
	{
		ConfigStore.Swap(ref a, ref b);
	}

	internal static void dzi<T>(ref T a, ref T b)
	{
		ConfigStore.Swap(ref a, ref b);
	}

	internal static int ToInt(bool value)
	{
		return value ? 1 : 0;
	}

	internal static int dzl(bool value)
	{
		return ConfigStore.ToInt(value);
	}

	internal static int ToIndex(bool value)
	{
		return ConfigStore.ToInt(value);
	}

	internal static int BoolIndex(bool value)
	{
		return ConfigStore.ToInt(value);
	}

	internal static int BoolToInt(bool value)
	{
		return ConfigStore.ToInt(value);
	}

	internal static int ToIntNot(bool value)
	{
		return value ? 0 : 1;
	}

	internal static int dzm(bool value)
	{
		return ConfigStore.ToIntNot(value);
	}

	internal static float BoolToFloat(bool value)
	{
		return value ? 1f : 0f;
	}

	internal static bool dzj(int value)
	{
		return value != 0;
	}

	// ---- text

	// The character at index, or '\0' outside the text.
	internal static char CharAt(string text, int index)
	{
		return (text != null && index >= 0 && index < text.Length) ? text[index] : '\0';
	}

	internal static char eax(string text, int index)
	{
		return ConfigStore.CharAt(text, index);
	}

	internal static bool StartsWithAt(string text, string prefix, int index = 0)
	{
		return index >= 0 && text.Length - index >= prefix.Length && string.CompareOrdinal(text, index, prefix, 0, prefix.Length) == 0;
	}

	internal static bool ecd(string text, string prefix, int index = 0)
	{
		return ConfigStore.StartsWithAt(text, prefix, index);
	}

	internal static bool HasPrefix(string text, string prefix, int index = 0)
	{
		return ConfigStore.StartsWithAt(text, prefix, index);
	}

	// The same, whatever the case.
	internal static bool eci(string text, string prefix, int index = 0)
	{
		return index >= 0 && text.Length - index >= prefix.Length && string.Compare(text, index, prefix, 0, prefix.Length, StringComparison.OrdinalIgnoreCase) == 0;
	}

	internal static bool ecc(string text, string suffix)
	{
		return text.EndsWith(suffix, StringComparison.Ordinal);
	}

	internal static char ecf(char c)
	{
		return char.ToUpperInvariant(c);
	}

	// The index of the first character that is not a space or a tab, or -1 at the end of the text.
	internal static int SkipSpaces(string text, int index)
	{
		if (index < 0)
		{
			return -1;
		}
		while (index < text.Length && (text[index] == ' ' || text[index] == '\t'))
		{
			index++;
		}
		return (index < text.Length) ? index : -1;
	}

	internal static int eay(string text, int index)
	{
		return ConfigStore.SkipSpaces(text, index);
	}

	// The start of the line after the one at index (the end of the text on the last line).
	internal static int eaz(string text, int index)
	{
		int end = text.IndexOf('\n', Math.Max(0, index));
		return (end < 0) ? text.Length : end + 1;
	}

	// How many times c occurs in [from, to).
	internal static int eaw(string text, char c, int from, int to)
	{
		int count = 0;
		for (int i = Math.Max(0, from); i < to && i < text.Length; i++)
		{
			if (text[i] == c)
			{
				count++;
			}
		}
		return count;
	}

	// The next word from index, which moves past it (to -1 at the end of the text). With noLineFeed
	// the word is not looked for beyond the end of the line (an empty word comes back there). Unless
	// leaveKeyChar is set, ';' and '=' are words of their own.
	internal static string NextToken(string text, ref int index, bool noLineFeed = false, bool leaveKeyChar = true)
	{
		if (text == null || index < 0)
		{
			index = -1;
			return string.Empty;
		}
		int i = index;
		while (i < text.Length && (text[i] == ' ' || text[i] == '\t' || (!noLineFeed && (text[i] == '\r' || text[i] == '\n'))))
		{
			i++;
		}
		if (i >= text.Length)
		{
			index = -1;
			return string.Empty;
		}
		if (text[i] == '\r' || text[i] == '\n')
		{
			index = i;
			return string.Empty;
		}
		int start = i;
		if (!leaveKeyChar && ConfigStore.KeyChars.IndexOf(text[i]) >= 0)
		{
			i++;
		}
		else
		{
			while (i < text.Length && !char.IsWhiteSpace(text[i]) && (leaveKeyChar || ConfigStore.KeyChars.IndexOf(text[i]) < 0))
			{
				i++;
			}
		}
		index = (i < text.Length) ? i : -1;
		return text.Substring(start, i - start);
	}

	internal static string ebd(string text, ref int index, bool noLineFeed = false, bool leaveKeyChar = true)
	{
		return ConfigStore.NextToken(text, ref index, noLineFeed, leaveKeyChar);
	}

	// The rest of the text from index (of the line with noLineFeed), up to stop, trimmed; index moves
	// past it.
	internal static string ebf(string text, ref int index, bool noLineFeed = false, char stop = '\uffff', bool keepSpaces = false)
	{
		if (text == null || index < 0 || index >= text.Length)
		{
			index = -1;
			return string.Empty;
		}
		int end = index;
		while (end < text.Length && text[end] != stop && (!noLineFeed || (text[end] != '\n' && text[end] != '\r')))
		{
			end++;
		}
		string rest = text.Substring(index, end - index);
		index = (end < text.Length) ? end : -1;
		return keepSpaces ? rest : rest.Trim();
	}

	// Tidies a text before it is read word by word: pruneSpaces turns tabs into spaces and runs of
	// spaces into one, removeSpaceBefore drops the spaces before ':' and '=', unixLineEnds leaves only
	// '\n' line ends and trimLines drops the spaces at the ends of lines.
	internal static string eav(string text, bool pruneSpaces = false, bool removeSpaceBefore = false, bool unixLineEnds = false, bool trimLines = false)
	{
		StringBuilder result = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (pruneSpaces && c == '\t')
			{
				c = ' ';
			}
			if (unixLineEnds && c == '\r')
			{
				if (ConfigStore.CharAt(text, i + 1) == '\n')
				{
					continue;
				}
				c = '\n';
			}
			bool space = result.Length > 0 && result[result.Length - 1] == ' ';
			if (c == ' ' && pruneSpaces && space)
			{
				continue;
			}
			if (space && ((removeSpaceBefore && (c == ':' || c == '=')) || (trimLines && (c == '\n' || c == '\r'))))
			{
				result.Length--;
			}
			result.Append(c);
		}
		return result.ToString();
	}

	// The non-empty, trimmed parts of a text between separators.
	internal static string[] Split(string text, char separator)
	{
		return text.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	}

	internal static string[] ebg(string text, char separator)
	{
		return ConfigStore.Split(text, separator);
	}

	internal static string[] ebi(string text, char[] separators)
	{
		return (text ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	}

	// Every line, empty ones included, without its line end.
	internal static string[] ebh(string text)
	{
		string[] lines = text.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			lines[i] = lines[i].TrimEnd('\r');
		}
		return lines;
	}

	internal static string[] ebl(string[] texts)
	{
		string[] lower = new string[texts.Length];
		for (int i = 0; i < texts.Length; i++)
		{
			lower[i] = texts[i].ToLowerInvariant();
		}
		return lower;
	}

	internal static string RemoveChars(string text, char[] chars)
	{
		StringBuilder result = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (Array.IndexOf(chars, c) < 0)
			{
				result.Append(c);
			}
		}
		return result.ToString();
	}

	internal static string ecx(string text, params char[] chars)
	{
		return ConfigStore.RemoveChars(text, chars);
	}

	internal static string ecy(string text, char c)
	{
		return text.Replace(c, ' ');
	}

	// The version after its prefix letter ("v4.0" gives "4.0").
	internal static string ParseVersion(string version, char prefix)
	{
		version = (version ?? string.Empty).Trim();
		int at = version.IndexOf(prefix);
		return (at >= 0) ? version.Substring(at + 1) : version;
	}

	// ---- numbers in text

	// The integer that starts at index (0 when there is none).
	internal static int ParseInt(string text, int index)
	{
		int end = index;
		return ConfigStore.ReadInt(text, ref end);
	}

	internal static int ebv(string text, int index)
	{
		return ConfigStore.ParseInt(text, index);
	}

	private static int ReadInt(string text, ref int index)
	{
		if (text == null || index < 0 || index >= text.Length)
		{
			return 0;
		}
		int end = index;
		if (text[end] == '-' || text[end] == '+')
		{
			end++;
		}
		while (end < text.Length && char.IsDigit(text[end]))
		{
			end++;
		}
		int value;
		int.TryParse(text.Substring(index, end - index), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
		index = end;
		return value;
	}

	// The integer at k; k is left on its last character.
	internal static int ebw(string text, ref int k)
	{
		int value = ConfigStore.ReadInt(text, ref k);
		k--;
		return value;
	}

	internal static int ebx(string text)
	{
		return (int)IniFile.ToLong(text, 0L);
	}

	// Sets value when the text holds a number; says whether it did.
	internal static bool ParseLong(string text, ref long value, bool mustBeNumber)
	{
		double number;
		if (!IniFile.TryParse(text, out number))
		{
			if (mustBeNumber)
			{
				Debug.LogWarningFormat("Warning: '{0}' isn't a number\n", text);
			}
			return false;
		}
		value = IniFile.ToLong(text, value);
		return true;
	}

	// "x y z"; a single number gives it on all three axes, nothing gives (1, 1, 1).
	internal static Vector3 ParseVector3(string text)
	{
		string[] parts = ConfigStore.Split(text, ' ');
		float[] values = new float[] { 1f, 1f, 1f };
		for (int i = 0; i < 3 && parts.Length > 0; i++)
		{
			values[i] = (float)IniFile.ToDouble(parts[Math.Min(i, parts.Length - 1)], 1.0);
		}
		return new Vector3(values[0], values[1], values[2]);
	}

	internal static Vector3 ebz(string text)
	{
		return ConfigStore.ParseVector3(text);
	}

	// "x y d" in game units.
	internal static FixedVector eca(string text)
	{
		string[] parts = ConfigStore.Split(text, ' ');
		return new FixedVector
		{
			x = new Fixed((parts.Length > 0) ? parts[0] : "0"),
			y = new Fixed((parts.Length > 1) ? parts[1] : "0"),
			d = new Fixed((parts.Length > 2) ? parts[2] : "0")
		};
	}

	// ---- formatting for ini lines and money

	internal static string FormatKey(string key, int width)
	{
		return key.PadRight(width);
	}

	// A key as the players bank file writes it.
	internal static string ecu(string key)
	{
		return ConfigStore.FormatKey(key, 16);
	}

	internal static string FormatIniString(string key, string value, int width)
	{
		return ConfigStore.FormatKey(key, width) + "=\t" + value + "\n";
	}

	internal static string FormatIniFloat(string key, float value, int width)
	{
		return ConfigStore.FormatIniString(key, value.ToString("0.####", CultureInfo.InvariantCulture), width);
	}

	// Whole money with thousands separators and an optional unit ("12,500 $").
	internal static string FormatMoney(float amount, string unit = null)
	{
		return Mathf.RoundToInt(amount).ToString("#,0", CultureInfo.InvariantCulture) + (unit ?? string.Empty);
	}

	internal static string FormatPrice(float amount, string unit = null)
	{
		return ConfigStore.FormatMoney(amount, unit);
	}

	internal static string dzn(float amount, string unit = null)
	{
		return ConfigStore.FormatMoney(amount, unit);
	}

	// ---- Unity chores

	// Destroys an object the caller owns and clears the reference (a shared one is only let go).
	internal static void Free<T>(ref T obj, bool owned) where T : UnityEngine.Object
	{
		if (owned && obj != null)
		{
			UnityEngine.Object.Destroy(obj);
		}
		obj = null;
	}

	internal static void dzt<T>(ref T obj) where T : UnityEngine.Object
	{
		ConfigStore.Free(ref obj, true);
	}

	internal static void SetLayerRecursively(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; i++)
		{
			ConfigStore.SetLayerRecursively(root.GetChild(i), layer);
		}
	}

	internal static void dzv(Transform root, int layer)
	{
		ConfigStore.SetLayerRecursively(root, layer);
	}

	internal static void RunCoroutine(IEnumerator routine)
	{
		GameSettings.m_pCurrent.StartCoroutine(routine);
	}

	internal static void dyu(IEnumerator routine)
	{
		ConfigStore.RunCoroutine(routine);
	}

	internal static void OpenFolder(string folder, bool create)
	{
		if (create)
		{
			System.IO.Directory.CreateDirectory(folder);
		}
		Application.OpenURL("file://" + folder);
	}

	internal static string GetLogPath()
	{
		return Application.consoleLogPath;
	}

	// Copies a colour, a number or a texture property from one material to another.
	internal static void eaa(Material to, Material from, string property)
	{
		to.SetColor(property, from.GetColor(property));
	}

	internal static void eab(Material to, Material from, string property)
	{
		to.SetFloat(property, from.GetFloat(property));
	}

	internal static void eac(Material to, Material from, string property)
	{
		to.SetTexture(property, from.GetTexture(property));
	}

	internal static void ean<T>(ref NativeArray<T> array) where T : struct
	{
		if (array.IsCreated)
		{
			array.Dispose();
		}
	}

	// Pixel access for the outfit paint job: a pixel of a texture's raw bytes, read in the image's
	// format, or a pixel of a Color32 buffer laid out like the image. mip is the level the handle
	// was set to.
	internal static Color32 eak(ImageHandle image, NativeArray<byte> data, int x, int y, int mip)
	{
		return ConfigStore.ReadPixel(image, data, x, y);
	}

	internal static Color eaj(ImageHandle image, NativeSlice<byte> data, int x, int y, int mip)
	{
		return ConfigStore.ReadPixel(image, data, x, y);
	}

	internal static Color eah(ImageHandle image, NativeArray<Color32> pixels, int x, int y, int mip)
	{
		return pixels[image.IndexOf(x, y)];
	}

	internal static Color32 eal(ImageHandle image, NativeArray<Color32> pixels, int x, int y)
	{
		return pixels[image.IndexOf(x, y)];
	}

	internal static void eam(ImageHandle image, NativeArray<Color32> pixels, int x, int y, Color32 color)
	{
		pixels[image.IndexOf(x, y)] = color;
	}

	private static Color32 ReadPixel(ImageHandle image, NativeSlice<byte> data, int x, int y)
	{
		int p = image.IndexOf(x, y) * image.PixelSize;
		switch (image.Format)
		{
		case TextureFormat.Alpha8:
			return new Color32(255, 255, 255, data[p]);
		case TextureFormat.RGB24:
			return new Color32(data[p], data[p + 1], data[p + 2], 255);
		case TextureFormat.ARGB32:
			return new Color32(data[p + 1], data[p + 2], data[p + 3], data[p]);
		default:
			return new Color32(data[p], data[p + 1], data[p + 2], data[p + 3]);
		}
	}

	internal static Color32[] eao(Texture2D texture)
	{
		return texture.GetPixels32();
	}

	// The texture in the given format: itself when it already is, else a converted copy (the old one
	// destroyed when asked).
	internal static Texture2D eat(Texture2D texture, TextureFormat format, bool mipChain, bool linear, bool destroyOld)
	{
		if (texture == null || texture.format == format)
		{
			return texture;
		}
		Texture2D copy = new Texture2D(texture.width, texture.height, format, mipChain, linear);
		copy.name = texture.name;
		copy.SetPixels32(texture.GetPixels32());
		copy.Apply(mipChain, false);
		if (destroyOld)
		{
			UnityEngine.Object.Destroy(texture);
		}
		return copy;
	}

	// A stopwatch for timing loads, in milliseconds.
	internal class Timer
	{
		private readonly Stopwatch m_Watch = new Stopwatch();

		internal void Start(bool reset)
		{
			if (reset)
			{
				this.m_Watch.Reset();
			}
			this.m_Watch.Start();
		}

		internal void Stop()
		{
			this.m_Watch.Stop();
		}

		internal void Reset()
		{
			this.m_Watch.Reset();
		}

		internal bool IsRunning()
		{
			return this.m_Watch.IsRunning;
		}

		internal double ElapsedMs()
		{
			return this.m_Watch.Elapsed.TotalMilliseconds;
		}

		internal double GetMillis()
		{
			return this.ElapsedMs();
		}

		internal double edu()
		{
			return this.ElapsedMs();
		}

		// Starts the clock if it is stopped; true when this call started it.
		internal bool edt()
		{
			if (this.m_Watch.IsRunning)
			{
				return false;
			}
			this.m_Watch.Start();
			return true;
		}
	}
}
