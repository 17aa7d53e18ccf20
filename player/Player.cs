using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

// The game's scene, as the Unity player would load it: the main camera object with its Camera,
// post-processing layer, AudioListener and the game, and the split-screen camera. Then the frame loop runs, taking the
// user's actions from the file named on the command line, until the game quits.
internal static class Player
{
	private static void Main(string[] args)
	{
		GameObject main = new GameObject("Main Camera");
		main.AddComponent<Camera>();
		main.AddComponent<PostProcessLayer>();
		main.AddComponent<AudioListener>();
		CGameTe game = main.AddComponent<CGameTe>();
		game.m_SplitCam = new GameObject("Split Camera").AddComponent<Camera>();
		Player.AddAnimatorWatcher(main);
		SceneManager.sceneLoaded += Player.OnSceneLoaded;
		SceneManager.sceneLoaded += Player.OnCoachCenterLoaded;
		Resources.placeholderMade += Player.OnPlaceholderMade;
		Resources.placeholderMade += Player.OnCrowdPlaceholderMade;
		FrameLoop.Run(args.Length > 0 ? args[0] : null);
	}

	// The game's object has the watcher that loops the animation the Player menu plays (playanim turns
	// it on with the player's animator); it is off until then.
	private static void AddAnimatorWatcher(GameObject main)
	{
		main.AddComponent<AnimatorWatcher>().enabled = false;
	}

	// A stadium scene holds its root with the stadium's description, its post-processing volume (a
	// profile with ambient occlusion) and its shadowing light; a 3-D one also holds its ground (the
	// outer and inner court's materials), its extras (a reflection probe), a prop with one part, the
	// line judges' places at both ends, the boards (serve speed, its unit and the match time, back
	// and front) and its stands: a near and a far zone of four seats. Its art is left blank.
	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!scene.name.StartsWith("Stadium"))
		{
			return;
		}
		GameObject root = new GameObject(scene.name);
		Light light = Player.Part("Sun", root).AddComponent<Light>();
		PostProcessProfile profile = new PostProcessProfile();
		profile.settings.Add(new AmbientOcclusion());
		root.AddComponent<PostProcessVolume>().profile = profile;
		CStadiumDesc desc = root.AddComponent<CStadiumDesc>();
		desc.m_PostProcessingProfile = root;
		desc.m_ServeSpeed = desc.m_SpeedUnit = desc.m_MatchTime = desc.m_Prop = new GameObject[0];
		desc.m_ShadowingLight = new Light[] { light };
		desc.m_LineJudge = new Transform[0];
		desc.m_SeatZone = new CStadiumDesc.CSeatZone[0];
		if (scene.name.StartsWith("Stadium2d"))
		{
			return;
		}
		desc.m_Ground = Player.Part("Ground", root);
		desc.m_Ground.AddComponent<MeshFilter>().sharedMesh = (Mesh)Resources.Load("Ground", typeof(Mesh));
		Material ground = (Material)Resources.Load("Ground", typeof(Material));
		desc.m_Ground.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { ground, new Material(ground) };
		desc.m_Extra = Player.Part("Extra", root);
		Player.Part("ReflectionProbe", desc.m_Extra).AddComponent<ReflectionProbe>();
		desc.m_Prop = new GameObject[] { Player.Part("Prop", root) };
		Player.Part("Bench", desc.m_Prop[0]);
		desc.m_LineJudge = new Transform[] { Player.Part("LineJudgeNear", root).transform, Player.Part("LineJudgeFar", root).transform };
		desc.m_LineJudge[0].localPosition = new Vector3(-8.45f, 0f, -18.5f);
		desc.m_LineJudge[1].localPosition = new Vector3(-8.45f, 0f, 18.5f);
		GameObject[][] boards = { desc.m_ServeSpeed = new GameObject[2], desc.m_SpeedUnit = new GameObject[2], desc.m_MatchTime = new GameObject[2] };
		for (int i = 0; i < 6; i++)
		{
			boards[i / 2][i % 2] = Player.Part(new[] { "ServeSpeed", "ServeSpeed-Unit", "MatchTime" }[i / 2] + (i % 2 == 0 ? "B" : "F"), root);
			boards[i / 2][i % 2].AddComponent<TMPro.TextMeshPro>();
		}
		desc.m_SeatRoot = Player.Part("Seats", root);
		desc.m_SeatZone = new CStadiumDesc.CSeatZone[2];
		for (int zone = 0; zone < 2; zone++)
		{
			desc.m_SeatZone[zone] = new CStadiumDesc.CSeatZone { m_Root = Player.Part("Zone" + (zone + 1), desc.m_SeatRoot), m_Level = zone + 1, m_Seat = new CStadiumDesc.CSeat[4] };
			for (int i = 0; i < 4; i++)
			{
				desc.m_SeatZone[zone].m_Seat[i] = new CStadiumDesc.CSeat { m_Pos = new Vector3(i - 1.5f, 1f + zone, -20f - 5f * zone) };
			}
		}
	}

	// An empty object under another one.
	private static GameObject Part(string name, GameObject parent)
	{
		GameObject part = new GameObject(name);
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	// The crowd's rigs (Crowd/ and Crowd.Low/ CrowdMale_N and CrowdFemale_N, the seats' skinned
	// models, and the CrowdMaleAnim and CrowdFemaleAnim that play the crowd's poses) have a skinned
	// mesh and the biped's arms from the clavicles down; the seats copy the poses bone by bone.
	private static void OnCrowdPlaceholderMade(string path, GameObject prefab)
	{
		if (!path.StartsWith("Crowd") || path.Contains("Static"))
		{
			return;
		}
		Player.Part("Body", prefab).AddComponent<SkinnedMeshRenderer>();
		GameObject neck = prefab;
		foreach (string bone in new[] { "Bip01", "Bip01 Pelvis", "Bip01 Spine", "Bip01 Neck" })
		{
			neck = Player.Part(bone, neck);
		}
		foreach (string side in new[] { " L ", " R " })
		{
			GameObject bone = neck;
			foreach (string part in new[] { "Clavicle", "UpperArm", "Forearm", "Hand" })
			{
				bone = Player.Part("Bip01" + side + part, bone);
			}
		}
	}

	// The coach center, the menus' scene, holds its root (the StadiumCourtSwitch) with its shadowing
	// light, its camera (and its post-processing layer) among its extras, and an entry for the equipment of each staff skill
	// (CoachSkill): the object shown once it is bought and the one shown before.
	private static void OnCoachCenterLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != CGameTe.CoachCenterScene)
		{
			return;
		}
		GameObject root = new GameObject(scene.name);
		GameObject extra = Player.Part("Extra", root);
		GameObject camera = Player.Part("CoachCenterCamera", extra);
		camera.AddComponent<Camera>();
		camera.AddComponent<PostProcessLayer>();
		StadiumCourtSwitch center = root.AddComponent<StadiumCourtSwitch>();
		center.m_Extra = extra;
		center.m_ShadowingLight = new Light[] { Player.Part("Sun", root).AddComponent<Light>() };
		center.m_Equipment = new StadiumCourtSwitch.CEquipement[(int)CoachSkill.Count];
		for (int i = 0; i < center.m_Equipment.Length; i++)
		{
			center.m_Equipment[i] = new StadiumCourtSwitch.CEquipement { m_Type = (CoachSkill)i, m_Require = CoachSkill.None };
			center.m_Equipment[i].m_On = new GameObject("EquipmentOn" + i.ToString("D2"));
			center.m_Equipment[i].m_Off = new GameObject("EquipmentOff" + i.ToString("D2"));
			center.m_Equipment[i].m_On.transform.SetParent(root.transform, false);
			center.m_Equipment[i].m_Off.transform.SetParent(root.transform, false);
		}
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
