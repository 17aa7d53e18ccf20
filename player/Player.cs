using UnityEngine;

// The game's scene, as the Unity player would load it: the main camera object with its Camera,
// AudioListener and the game, and the split-screen camera. Then the frame loop runs, taking the
// user's actions from the file named on the command line, until the game quits.
internal static class Player
{
	private static void Main(string[] args)
	{
		Resources.FillPlaceholder = Player.FillAnimationList;
		GameObject main = new GameObject("Main Camera");
		main.AddComponent<Camera>();
		main.AddComponent<AudioListener>();
		CGameTe game = main.AddComponent<CGameTe>();
		game.m_SplitCam = new GameObject("Split Camera").AddComponent<Camera>();
		FrameLoop.Run(args.Length > 0 ? args[0] : null);
	}

	// An animation list of the game's resources (Animation/NAME/!List) lists three blank clips, NAME01 to NAME03
	// (the game draws a player's strokes from the second entry on).
	private static void FillAnimationList(string path, Object asset)
	{
		GameObject prefab = asset as GameObject;
		if (prefab == null || !path.StartsWith("Animation/") || !path.EndsWith("/!List"))
		{
			return;
		}
		string anim = path.Substring("Animation/".Length, path.Length - "Animation/".Length - "/!List".Length);
		CAnimList.CAnimInfo[] list = new CAnimList.CAnimInfo[3];
		for (int i = 0; i < list.Length; i++)
		{
			list[i] = new CAnimList.CAnimInfo();
			list[i].m_Strike = new AnimationClip();
			list[i].m_Strike.name = anim + (i + 1).ToString("D2");
		}
		prefab.AddComponent<CAnimList>().m_List = list;
	}
}
