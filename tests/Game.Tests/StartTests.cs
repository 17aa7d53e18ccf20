using System.IO;
using Xunit;

// The tests share the game's static state (its settings, its random source): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	[Fact]
	public void StartShowsTheMainMenuAndQuitRunsOnApplicationQuit()
	{
		string screen = ProgramRun.Run("wait 5\nclick Quit\n", out string user);
		Assert.Contains("[Play a match]", screen);
		Assert.Contains("[Career]", screen);
		Assert.Contains("[Quit]", screen);
		// The career's match menu is the tour's own.
		Assert.DoesNotContain("[Match]", screen);
		// OnApplicationQuit saves the profile.
		Assert.True(File.Exists(Path.Combine(user, "Profiles/Default.ini")));
	}
}
