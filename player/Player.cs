using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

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
		SceneManager.sceneLoaded += Player.OnSceneLoaded;
		Resources.placeholderMade += Player.OnPlaceholderMade;
		FrameLoop.Run(args.Length > 0 ? args[0] : null);
	}

	// A stadium scene holds its root with the stadium's description and its shadowing light; its
	// art is left blank.
	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!scene.name.StartsWith("Stadium"))
		{
			return;
		}
		GameObject root = new GameObject(scene.name);
		Light light = new GameObject("Sun").AddComponent<Light>();
		light.transform.SetParent(root.transform, false);
		CStadiumDesc desc = root.AddComponent<CStadiumDesc>();
		desc.m_ServeSpeed = desc.m_SpeedUnit = desc.m_MatchTime = desc.m_Prop = new GameObject[0];
		desc.m_ShadowingLight = new Light[] { light };
		desc.m_LineJudge = new Transform[0];
		desc.m_SeatZone = new CStadiumDesc.CSeatZone[0];
	}

	// The bones of a player model's rig that the game binds and scales (each a child of the one it
	// names after it), all at the model's origin.
	private static readonly string[][] PlayerBones =
	{
		new string[] { "Base", null }, new string[] { "RootRotation", "Base" }, new string[] { "Pelvis", "RootRotation" },
		new string[] { "ThighL", "Pelvis" }, new string[] { "ThighR", "Pelvis" }, new string[] { "Spine", "Pelvis" },
		new string[] { "UpperSpine", "Spine" }, new string[] { "Neck", "UpperSpine" }, new string[] { "Head", "Neck" },
		new string[] { "ClavicleL", "UpperSpine" }, new string[] { "HandL", "ClavicleL" }, new string[] { "ClavicleR", "UpperSpine" },
		new string[] { "HandR", "ClavicleR" }, new string[] { "Racket", "HandR" }, new string[] { "RacketMirrored", "HandL" },
		new string[] { "BaseGeneric", "Base" }, new string[] { "RacketVisible", "Racket" }, new string[] { "RacketVisiMesh", "RacketVisible" },
		new string[] { "UpperArmL", "ClavicleL" }, new string[] { "UpperArmR", "ClavicleR" }, new string[] { "Finger0L", "HandL" },
		new string[] { "Finger1L", "HandL" }, new string[] { "Finger0R", "HandR" }, new string[] { "Finger1R", "HandR" },
		new string[] { "FootL", "ThighL" }, new string[] { "FootR", "ThighR" }, new string[] { "ToeL", "FootL" }, new string[] { "ToeR", "FootR" },
	};

	// A player model's placeholder, and that of the upper body layer played over it, gets its rig, its
	// heel planter and its animator's controller; an animation list
	// (Animation/NAME/!List) lists three blank clips, NAME01 to NAME03, as long as the controller's
	// (the game draws a player's strokes from the second entry on).
	private static void OnPlaceholderMade(string path, GameObject prefab)
	{
		if (path.StartsWith("Animation/") && path.EndsWith("/!List"))
		{
			string anim = path.Substring("Animation/".Length, path.Length - "Animation/".Length - "/!List".Length);
			CAnimList.CAnimInfo[] list = new CAnimList.CAnimInfo[3];
			for (int i = 0; i < list.Length; i++)
			{
				list[i] = new CAnimList.CAnimInfo();
				list[i].m_Strike = new AnimationClip { name = anim + (i + 1).ToString("D2"), length = 1f, frameRate = 30f };
			}
			prefab.AddComponent<CAnimList>().m_List = list;
			return;
		}
		if (!prefab.name.StartsWith("PlayerMale") && !prefab.name.StartsWith("PlayerFemale") && !prefab.name.StartsWith("PlayerUpperBiped"))
		{
			return;
		}
		prefab.GetComponent<Animator>().runtimeAnimatorController = new PlaceholderController();
		prefab.AddComponent<PlantHeels>();
		Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
		foreach (string[] bone in Player.PlayerBones)
		{
			bones[bone[0]] = new GameObject(bone[0]).transform;
			bones[bone[0]].SetParent(bone[1] == null ? prefab.transform : bones[bone[1]], false);
		}
	}

	// The controller of a player model: a blank clip for each of the game's animations (bank 01),
	// a second long at 30 frames a second.
	private sealed class PlaceholderController : RuntimeAnimatorController
	{
		private readonly List<AnimationClip> clips = new List<AnimationClip>();

		internal PlaceholderController()
		{
			foreach (string anim in PlayerController.AnimNames)
			{
				if (anim != null)
				{
					this.clips.Add(new AnimationClip { name = anim + "01", length = 1f, frameRate = 30f });
				}
			}
		}

		public override AnimationClip[] animationClips
		{
			get { return this.clips.ToArray(); }
		}
	}
}
