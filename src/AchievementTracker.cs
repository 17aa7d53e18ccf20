// The player's achievements and the statistics that lead to them, kept in the [Achievements] section
// of the settings (so they are saved with them): an unlocked achievement is 1 under its name, a
// statistic its count. The platform SDK that would publish them is never signed in here
// (SteamManager), so nothing leaves the program.
internal static class AchievementTracker
{
	internal const string Section = "Achievements";

	// The version of the achievement list; older saved lists are cleaned by CGame.ClearOldAchievements.
	internal const int Version = 2;

	internal static bool IsUnlocked(EAchievement a)
	{
		return ConfigStore.Config.GetBool(AchievementTracker.Section, a.ToString(), false);
	}

	internal static void Unlock(EAchievement a)
	{
		if (!AchievementTracker.IsUnlocked(a))
		{
			ConfigStore.Config.SetBool(AchievementTracker.Section, a.ToString(), true);
			UnityEngine.Debug.LogFormat("\tAchievement unlocked: {0}\n", a);
		}
	}

	internal static void dxx(EAchievement a)
	{
		AchievementTracker.Unlock(a);
	}

	internal static void Clear(EAchievement a)
	{
		ConfigStore.Config.SetBool(AchievementTracker.Section, a.ToString(), false);
	}

	internal static float GetValue(EAchievementStat a)
	{
		return ConfigStore.Config.GetFloat(AchievementTracker.Section, a.ToString(), 0f, false);
	}

	internal static int GetStat(EAchievementStat a)
	{
		return (int)AchievementTracker.GetValue(a);
	}

	// c asks for the platform to be told at once; it never is signed in here.
	internal static void SetValue(EAchievementStat a, float b, bool c = true)
	{
		ConfigStore.Config.SetNumber(AchievementTracker.Section, a.ToString(), (double)b);
	}

	internal static void SetStat(EAchievementStat a, int b, bool c = true)
	{
		AchievementTracker.SetValue(a, (float)b, c);
	}

	internal static void AddStat(EAchievementStat a, int b, bool c = true)
	{
		AchievementTracker.SetValue(a, AchievementTracker.GetValue(a) + (float)b, c);
	}

	internal static void dyf(EAchievementStat a, int b, bool c = true)
	{
		AchievementTracker.AddStat(a, b, c);
	}

	internal static void AddValue(EAchievementStat a, float b, bool c = true)
	{
		AchievementTracker.SetValue(a, AchievementTracker.GetValue(a) + b, c);
	}
}
