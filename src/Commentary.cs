// The commentary between points: the remarks are sound files in Sounds/Comments/, one folder per
// excitement level (Level1 to Level4), played through GameSettings.PlaySoundFx; a level stays quiet
// for a while after it spoke. No commentary audio ships, so Initialize finds none and the matches run
// without remarks ("Intern" "CommentsAvailable" is 0).
internal static class Commentary
{
	// The remarks of one excitement level, and the match time (ms) before which it stays quiet.
	internal class CommentBucket
	{
		internal string[] Files = new string[0];

		internal int QuietUntil;
	}

	private static Commentary.CommentBucket[] Buckets = global::ArrayFactory.CreateTGroupArray(4);

	private static bool s_Enabled;

	private static float s_Chance;

	private static int s_QuietTime;

	internal static bool Initialize()
	{
		bool available = false;
		for (int i = 0; i < Commentary.Buckets.Length; i++)
		{
			Commentary.Buckets[i].Files = FileUtil.ehv("Sounds/Comments/Level" + (i + 1), "*.ogg", true, false, false, false);
			available |= Commentary.Buckets[i].Files.Length > 0;
		}
		Commentary.ApplySettings();
		return available;
	}

	internal static void ApplySettings()
	{
		Commentary.s_Enabled = ConfigStore.Config.GetBool("Sound", "Comments", true);
		Commentary.s_Chance = ConfigStore.Config.GetFloat("Sound", "CommentChance", 0.5f, false);
		Commentary.s_QuietTime = ConfigStore.Config.GetInt("Sound", "CommentQuietTime", 20000, false);
	}

	internal static void ResetCooldowns()
	{
		for (int i = 0; i < Commentary.Buckets.Length; i++)
		{
			Commentary.Buckets[i].QuietUntil = 0;
		}
	}

	// After a point: a the excitement (the rally length), b decides whether to speak, c which remark.
	internal static void TryCommentate(int a, Fixed b, Fixed c, Fixed d)
	{
		Commentary.CommentBucket bucket = Commentary.Buckets[UnityEngine.Mathf.Clamp(a, 0, Commentary.Buckets.Length - 1)];
		int now = CGameTe.MatchTimer.ToInt();
		if (!Commentary.s_Enabled || bucket.Files.Length == 0 || now < bucket.QuietUntil || b.ToFloat() >= Commentary.s_Chance)
		{
			return;
		}
		int file = UnityEngine.Mathf.Min((int)(c.ToFloat() * bucket.Files.Length), bucket.Files.Length - 1);
		GameSettings.PlaySoundFx(HitResult.FileSound, false, 0, 0, 0, ConfigStore.Config.GetFloat("Sound", "CommentVolume", 1f, false), -1, bucket.Files[file]);
		bucket.QuietUntil = now + Commentary.s_QuietTime;
	}
}
