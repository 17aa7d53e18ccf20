// What the build is: its sub-build date (read at start from Specifics/Data/SubBuild-*.txt), its
// version, and its licence state. No build here is locked to a licence, so the trial limits apply.
internal static class BuildInfo
{
	internal static uint BuildFlags;

	internal static string Revision = string.Empty;

	// The level the generic message shows.
	internal static int Level;

	internal static bool IsLocked;

	// The licence keys this build refuses.
	internal static string[] DataTable = new string[0];
}
