using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tests share the game's static state (its settings, the stand-in's frame loop): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	// The program as its users start it: the player's scene, then the frame loop with an action file.
	[Fact]
	public void StartShowsTheMainMenuAndQuitRunsOnApplicationQuit()
	{
		TestFolders.Use();
		string profile = Path.Combine(TestFolders.User, "Profiles/Default.ini");
		string actions = Path.Combine(TestFolders.User, "start-actions.txt");
		File.WriteAllText(actions, "wait 5\nclick Quit\n");
		StringWriter screen = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(screen);
		try
		{
			Assembly.Load("Player").EntryPoint.Invoke(null, new object[] { new string[] { actions } });
		}
		finally
		{
			Console.SetOut(console);
		}
		string text = screen.ToString();
		Assert.Contains("[Play a match]", text);
		Assert.Contains("[Career]", text);
		Assert.Contains("[Quit]", text);
		// OnApplicationQuit saves the profile.
		Assert.True(File.Exists(profile));
	}
}
