using System;
using System.Diagnostics;
using System.IO;

// Runs the program as its users start it (the player, in a process of its own) with the given
// actions, in a fresh user folder (or the one of an earlier run given), and gives back what it wrote
// to the console. A settings text given is the user's own Tennis.Ini; noFrameWait runs the frames
// without waiting (GAME_NO_FRAME_WAIT).
internal static class ProgramRun
{
	internal static string Run(string actions, out string userFolder, string tennisIni = null, bool noFrameWait = false, string earlierFolder = null)
	{
		userFolder = earlierFolder ?? Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(userFolder);
		string actionFile = Path.Combine(userFolder, "actions.txt");
		File.WriteAllText(actionFile, actions);
		if (tennisIni != null)
		{
			File.WriteAllText(Path.Combine(userFolder, "Tennis.Ini"), tennisIni);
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
			process.ErrorDataReceived += (sender, e) => { };
			process.BeginErrorReadLine();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}
}
