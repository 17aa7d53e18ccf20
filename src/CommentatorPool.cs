using System.Collections.Generic;
using UnityEngine;

// The voices of the umpires and commentators: each voice ("UmpireFR_2") has its settings in
// Sounds/<voice>.Ini, loaded once and kept. CurrentClip is the remark being spoken, null when none
// (no voice audio ships).
internal static class CommentatorPool
{
	private static readonly Dictionary<string, IniFile> Voices = new Dictionary<string, IniFile>(System.StringComparer.OrdinalIgnoreCase);

	internal static AudioClip CurrentClip;

	// The voice's settings; empty when it has none.
	internal static IniFile Get(string a)
	{
		IniFile ini;
		if (!CommentatorPool.Voices.TryGetValue(a, out ini))
		{
			ini = new IniFile("Sounds/" + a + ".Ini", false, false);
			CommentatorPool.Voices.Add(a, ini);
		}
		return ini;
	}
}
