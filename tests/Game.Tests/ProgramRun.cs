using System;
using System.Diagnostics;
using System.IO;

// Runs the program as its users start it (the player, in a process of its own) with the given
// actions, in a fresh user folder, and gives back what it wrote to the console. A settings text
// given is the user's own Tennis.Ini, a profile text the settings of the user's profile (Default) as a
// run before saved them; noFrameWait runs the frames without waiting (GAME_NO_FRAME_WAIT); a folder
// given is used again (the next start).
internal static class ProgramRun
{
	// What the last run wrote to its error output (the game's warnings).
	[ThreadStatic]
	internal static string Errors;

	internal static string Run(string actions, out string userFolder, string tennisIni = null, bool noFrameWait = false, string profile = null, string folder = null)
	{
		userFolder = folder ?? Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(userFolder);
		string actionFile = Path.Combine(userFolder, "actions.txt");
		File.WriteAllText(actionFile, actions);
		if (tennisIni != null)
		{
			File.WriteAllText(Path.Combine(userFolder, "Tennis.Ini"), tennisIni);
		}
		if (profile != null)
		{
			Directory.CreateDirectory(Path.Combine(userFolder, "Profiles"));
			File.WriteAllText(Path.Combine(userFolder, "Profiles", "Default.ini"), profile);
		}
		ProcessStartInfo start = new ProcessStartInfo("dotnet");
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		start.ArgumentList.Add(actionFile);
		start.Environment["GAME_USER_FOLDER"] = userFolder;
		if (noFrameWait)
		{
			start.Environment["GAME_NO_FRAME_WAIT"] = "1";
		}
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		using (Process process = Process.Start(start))
		{
			System.Text.StringBuilder errors = new System.Text.StringBuilder();
			process.ErrorDataReceived += (sender, e) => errors.AppendLine(e.Data);
			process.BeginErrorReadLine();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			ProgramRun.Errors = errors.ToString();
			return output;
		}
	}
}
