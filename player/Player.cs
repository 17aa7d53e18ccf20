using UnityEngine;

// The game's scene, as the Unity player would load it: the main camera object with its Camera,
// AudioListener and the game, and the split-screen camera. Then the frame loop runs, taking the
// user's actions from the file named on the command line, until the game quits.
internal static class Player
{
	private static void Main(string[] args)
	{
		GameObject main = new GameObject("Main Camera");
		main.AddComponent<Camera>();
		main.AddComponent<AudioListener>();
		CGameTe game = main.AddComponent<CGameTe>();
		game.m_SplitCam = new GameObject("Split Camera").AddComponent<Camera>();
		FrameLoop.Run(args.Length > 0 ? args[0] : null);
	}
}
