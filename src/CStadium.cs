/*
 * Tracks which stadium is loaded and presents it in one of two ways. In MatchType.brw mode it
 * works from the loaded scene's CStadiumDesc, which supplies the crowd seats, ground, reflection
 * probes and shadowing light. In other modes it builds a persistent "Stadium2d" root with two
 * background quads and a ground quad, and adds board and prop prefabs named by the court settings.
 * Load resolves the id, config section and scene name, LoadScene loads that scene, and
 * InitializeStadium connects the result to the cameras and lighting. ChangeModeRoutine runs this
 * sequence when the mode changes, and ForceSunInBack turns the sun light to follow the camera
 * side.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

internal class CStadium {
	internal const int SeatCount = 40;
	internal const float DefaultRadius = 100f;
	internal string SceneName;
	/// <summary>
	/// Zero means unset; Prepare fills it from ConfigStore.dzg the first time it runs.
	/// </summary>
	internal uint RandomSeed;
	internal int SceneIndex;
	internal float ExtraScale;
	internal float AudioLevel;
	internal float AspectRatio;
	/// <summary>
	/// Becomes true when the crowd has finished switching on, either at the end of ToggleCrowd or
	/// at once when immediate is set. It is cleared by ClearStadium, by switching the crowd off,
	/// and by ChangeMode with a zero mode.
	/// </summary>
	internal bool IsReady;
	/// <summary>
	/// Holds the last on/off state chosen by SetCrowdAmbience; ToggleCrowd stops early if this no
	/// longer matches the state it was started for.
	/// </summary>
	internal bool AudioOn;
	internal bool IsIndoor;
	/// <summary>
	/// When set, ForceSunInBack adjusts the light even in brw mode.
	/// </summary>
	internal bool ForceSunRefresh;
	/// <summary>
	/// Set by OverviewCamera.ApplyStadiumFraming when it has narrowed the camera viewport to fit
	/// the stadium aspect.
	/// </summary>
	internal bool AspectCropped;
	internal CStadiumDesc Desc;
	/// <summary>
	/// Seeds RandomSeed if it is unset, then builds the crowd through the Desc, but only in brw
	/// mode and only when a Desc is present. ChangeModeRoutine calls this with its force flag as
	/// immediate.
	/// </summary>
	internal void Prepare(bool immediate = false) {
		if (RandomSeed == 0) {
			RandomSeed = (uint)ConfigStore.dzg();
		}
		if (Desc != null) {
			if (Mode4 == MatchType.brw) {
				Desc.BuildCrowd(immediate);
			}
		}
	}
	internal MeshRenderer GroundRenderer;
	internal Seat[] Seats;
	internal static int SeatZoneCount = 16;
	internal static bool UseSeatLod = true;
	internal GameObject ExtraObjects;
	internal GameObject Props;
	internal GameObject SceneRoot;
	internal SeatZone[] SeatZones;
	internal Transform Root2d;
	internal Transform Ground2d;
	/// <summary>
	/// Index 0 sits on the camera's side and receives the background texture; index 1 is mirrored
	/// to the opposite z (see PositionBackgrounds).
	/// </summary>
	internal Transform[] BackgroundQuads= new Transform[2];
	internal CStadiumDesc BoardsDesc;
	internal GameObject PropsRoot;
	internal Light ShadowingLight;
	/// <summary>
	/// Used instead of the Desc values outside brw mode. InitializeStadium reads it from the
	/// LineJudgeX and LineJudgeY settings, which default to -845 and 1850.
	/// </summary>
	internal Vector2 LineJudgePosition;
	/// <summary>
	/// The crowd is enabled only for a non-zero level while the main court reports
	/// IsDoubleSetActive, and ToggleCrowd is handed to ConfigStore.dyu only when that state
	/// changes. The method returns IsReady, so a non-immediate switch-on returns false until
	/// ToggleCrowd completes.
	/// </summary>
	internal bool SetCrowdAmbience(float level, bool immediate = false) {
		bool enabled = level != 0.0 && CGameTe.MainCourt.IsDoubleSetActive();
		AudioLevel = level;
		if (enabled != AudioOn) {
			AudioOn = enabled;
			if (enabled) {
				ConfigStore.dyu(ToggleCrowd(immediate, true));
			} else {
				ConfigStore.dyu(ToggleCrowd(immediate, false));
				IsReady = false;
			}
			// With immediate set, ToggleCrowd has no yield points, so IsReady is set to the new
			// state here rather than left to the coroutine.
			if (immediate) {
				IsReady = enabled;
			}
		}
		return IsReady;
	}
	/// <summary>
	/// Walks the seat zones in six slices, where each slice ends at (step+1)*Length/6. With 16
	/// zones the slices end at 2, 5, 8, 10, 13 and 16, so every zone is visited exactly once. Zone
	/// mesh renderers get the opposite of on, and each active seat's skinned renderer gets on.
	/// </summary>
	private IEnumerator ToggleCrowd(bool immediate, bool on = true) {
		int end = 0;
		for (int step = 0; step < 6; step++) {
			int start = end;
			end = (step + 1) * SeatZones.Length / 6;
			for (int i = start; i < end; i++) {
				SeatZones[i].SetActive(!on);
				Seat[] seats = SeatZones[i].Seats;
				foreach (CStadium.Seat seat in seats) {
					if (seat.Active) {
						seat.SetVisible(on);
					}
				}
			}
			// If AudioOn no longer equals on, the run stops here and leaves the animators and
			// IsReady untouched.
			if (AudioOn != on && !immediate) {
				yield break;
			}
		}
		if (!immediate) {
			// Waits for one end of frame before the crowd animators are switched.
			yield return EndOfFrame;
		}
		for (int i = 0; i < CGameTe.MainCourt.CrowdAnimators.Length; i++) {
			CGameTe.MainCourt.CrowdAnimators[i].AnimatorComponent.enabled = on;
		}
		// Only switching on sets IsReady; switching off leaves it to SetCrowdAmbience.
		if (on) {
			IsReady = true;
		}
	}
	/// <summary>
	/// Trial builds always use id 7, and an id of zero or less falls back to the main court's
	/// CourtIndex. It also sets StadiumKey: for example, id 3 gives "Stadium03", the config section
	/// that Load and the getters read.
	/// </summary>
	internal int ResolveStadiumId(int id) {
		if (GameSettings.m_Trial) {
			id = 7;
		} else if (id <= 0) {
			id = CGameTe.MainCourt.CourtIndex;
		}
		StadiumKey = "Stadium" + id.ToString("D2");
		return id;
	}
	internal class Seat {
		internal Transform Root;
		internal Transform Anchor;
		internal SkinnedMeshRenderer SkinRenderer;
		internal bool Active;
		internal bool Female;
		internal byte Model;
		internal byte Variant;
		internal Transform[] Attachments = new Transform[2];
		internal void Clear() {
			Root = (Anchor = null);
			SkinRenderer = null;
			ArrayUtil.ckh(Attachments);
		}
		/// <summary>
		/// Only the skinned renderer is switched; the seat's transforms stay as they are.
		/// </summary>
		internal void SetVisible(bool visible) {
			SkinRenderer.enabled = visible;
		}
	}
	internal class SeatZone {
		internal GameObject Root;
		internal MeshRenderer[] Renderers;
		internal Seat[] Seats;
		/// <summary>
		/// Creates a fresh empty GameObject named after the descriptor's root, and a Seats array
		/// sized to the descriptor whose entries start null.
		/// </summary>
		internal SeatZone(CStadiumDesc.CSeatZone zoneDesc) {
			Root = new GameObject(zoneDesc.m_Root.name);
			Seats = new Seat[zoneDesc.m_Seat.Length];
		}
		/// <summary>
		/// Collects the MeshRenderers under Root on the first call only, so renderers added to Root
		/// later are missed until CollectRenderers runs again.
		/// </summary>
		internal void SetActive(bool active) {
			if (Renderers == null) {
				CollectRenderers();
			}
			for (int i = 0; i < Renderers.Length; i++) {
				Renderers[i].enabled = active;
			}
		}
		internal void CollectRenderers() {
			Renderers = Root.GetComponentsInChildren<MeshRenderer>();
		}
	}

	internal MatchType Mode4 = MatchType.bry;
	internal MatchType PendingMode = MatchType.bry;
	internal string StadiumKey = string.Empty;
	internal int StadiumId = -1;
	internal float LightIntensity = 1f;

	internal void ResetStadium() {
		ClearStadium();
	}
	internal void ClearStadium() {
		StadiumId = -1;
		IsReady = false;
		if (Desc != null) {
			GameObject ground = Desc.m_Ground;
			if (ground != null) {
				MeshRenderer renderer = ground.GetComponent<MeshRenderer>();
				if (renderer != null) {
					renderer.material.SetTexture(MenuArtSet.TextureMain, Texture2D.whiteTexture);
				}
			}
		}
		if (BackgroundQuads[0] != null) {
			BackgroundQuads[0].GetComponent<MeshRenderer>().sharedMaterial.mainTexture = null;
		}
		ConfigStore.dzt(ref SceneRoot);
	}
	/// <summary>
	/// The scene name comes from the "Scene" key, or else the "Mesh" key with a default of
	/// Stadium01. Outside brw mode it is replaced by Stadium2d_Indoor or Stadium2d_Outdoor, chosen
	/// by the Indoor key, and MatchType.ji means "use the current Mode4". PendingMode is stored
	/// even when the id is unchanged and false is returned. A new id clears Desc and rereads
	/// LightIntensity.
	/// </summary>
	internal bool Load(int id, MatchType mode = MatchType.ji) {
		id = ResolveStadiumId(id);
		SceneName = ConfigStore.Config.emz(StadiumKey, "Scene", null);
		if (SceneName == null) {
			SceneName = ConfigStore.Config.emz(StadiumKey, "Mesh", "Stadium01");
		}
		if (mode == MatchType.ji) {
			mode = Mode4;
		}
		if (mode != MatchType.brw) {
			IsIndoor = ConfigStore.Config.ena(StadiumKey, "Indoor", false);
			SceneName = "Stadium2d_" + (IsIndoor ? "Indoor" : "Outdoor");
		}
		PendingMode = mode;
		if (id == StadiumId) {
			return false;
		}
		StadiumId = id;
		LightIntensity = ConfigStore.Config.ene(StadiumKey, "Light", 1f);
		Desc = null;
		return true;
	}
	/// <summary>
	/// In brw mode it needs a Desc and only picks up the ground renderer and post-processing.
	/// Otherwise it builds the 2D root once and replaces the board and prop instances only when
	/// their names change. It then applies the light rotation, line judge position, background
	/// texture and shadow colour from the court settings. Both paths end by setting the clear flags
	/// of every court camera.
	/// </summary>
	internal void InitializeStadium(Texture2D background, float blend) {
		CCourt court = CGameTe.MainCourt;
		CameraClearFlags clearFlags;
		if (Mode4 == MatchType.brw) {
			if (Desc == null) {
				Debug.LogWarning("No CStadiumDesc attached to the Stadium root object ?");
				return;
			}
			IsReady = false;
			if (Desc.m_Ground != null) {
				GroundRenderer = Desc.m_Ground.GetComponent<MeshRenderer>();
			} else {
				Debug.LogWarning("No m_Ground specified in the Stadium Desc !?");
			}
			CGameTe.ApplyPostProcessFromObject(Desc.m_PostProcessingProfile);
		} else {
			Debug.LogFormat("\tInit 2D Stadium {0}", SceneName);
			IsIndoor = ConfigStore.Config.ena(StadiumKey, "Indoor", false);
			// Built only once and kept across scene loads by DontDestroyOnLoad; later calls reuse
			// the same two background quads and ground quad.
			if (Root2d == null) {
				Root2d = new GameObject("Stadium2d").transform;
				UnityEngine.Object.DontDestroyOnLoad(Root2d);
				GameObject backgroundPrefab = GameSettings.coq("Background2d", GameSettings.SpawnFlag.bya, true);
				for (int i = 0; i < 2; i++) {
					BackgroundQuads[i] = UnityEngine.Object.Instantiate(backgroundPrefab).transform;
					BackgroundQuads[i].SetParent(Root2d, false);
				}
				Ground2d = UnityEngine.Object.Instantiate(GameSettings.coq("Ground2d", GameSettings.SpawnFlag.bya, true)).transform;
				Ground2d.SetParent(Root2d, false);
			}
			if (Desc.m_PostProcessingProfile != null) {
				CGameTe.ApplyPostProcessFromObject(Desc.m_PostProcessingProfile);
			} else {
				Debug.LogWarningFormat("Warning: No Post Processing Profile assigned to the Stadium {0} ! (usually, it should be assigned to the same GameObject holding this CStadiumDesc)", SceneName);
			}
			if (Desc.m_ShadowingLight.Length != 0) {
				ShadowingLight = Desc.m_ShadowingLight[0];
			}
			if (ShadowingLight == null) {
				Debug.LogWarningFormat("No Shadowing Light defined in CStadiumDesc of {0}", SceneName);
			}
			string boardsName;
			string propsName;
			// An empty Boards value loads no boards and no props. A value such as "Blue" gives the
			// prefab names "BoardsBlue" and "LOD_Blue".
			propsName = boardsName = court.CourtSettings.emz("Data", "Boards", string.Empty);
			if (boardsName.Length > 0) {
				boardsName = "Boards" + boardsName;
				propsName = "LOD_" + propsName;
			}
			// Instantiated objects may carry "(Clone)" in their names, so it is removed before
			// comparing with the wanted name; a mismatch destroys the old instance.
			if (BoardsDesc != null && BoardsDesc.name.Replace("(Clone)", string.Empty) != boardsName) {
				UnityEngine.Object.Destroy(BoardsDesc.gameObject);
				BoardsDesc = null;
			}
			if (BoardsDesc == null && boardsName.Length > 0) {
				GameObject boardsPrefab = GameSettings.coq(boardsName, GameSettings.SpawnFlag.bya, false);
				if (boardsPrefab != null) {
					// The boards prefab is placed under a BoardsAuto root whose CStadiumDesc is
					// marked BoardsOnly and given the indoor or outdoor text material.
					GameObject boards = UnityEngine.Object.Instantiate(boardsPrefab);
					GameObject boardsRoot = GameSettings.SpawnPrefab("BoardsAuto", GameSettings.SpawnFlag.bya);
					boardsRoot.name = boardsName;
					BoardsDesc = boardsRoot.GetComponent<CStadiumDesc>();
					BoardsDesc.m_Type = CStadiumDesc.AreaKind.BoardsOnly;
					boards.transform.SetParent(boardsRoot.transform, false);
					boardsRoot.transform.SetParent(Root2d, false);
					BoardsDesc.AssignBoardMaterial(CGameTe.GetTextMaterial(IsIndoorStadium()));
				} else {
					Debug.LogWarningFormat("Can't find Boards Prefab '{0}' (from '{1}')", boardsName, court.CourtSettings.hai);
				}
			}
			if (PropsRoot != null && PropsRoot.name.Replace("(Clone)", string.Empty) != propsName) {
				UnityEngine.Object.Destroy(PropsRoot);
				PropsRoot = null;
			}
			if (PropsRoot == null && propsName.Length > 0) {
				GameObject propsPrefab = GameSettings.coq(propsName, GameSettings.SpawnFlag.bya, false);
				if (propsPrefab != null) {
					PropsRoot = UnityEngine.Object.Instantiate(propsPrefab);
					Transform propsTransform = PropsRoot.transform;
					// The top-level children are copied into an array so Desc.SetupProps receives
					// each prop object.
					GameObject[] props = new GameObject[propsTransform.childCount];
					for (int i = 0; i < propsTransform.childCount; i++) {
						props[i] = propsTransform.GetChild(i).gameObject;
					}
					Desc.SetupProps(props);
				} else {
					Debug.LogWarningFormat("Can't find Prop Prefab '{0}' (from '{1}')", propsName, court.CourtSettings.hai);
				}
			}
			if (ShadowingLight != null) {
				ShadowingLight.transform.localRotation = Quaternion.Euler(court.CourtSettings.ene("Data", "LightRotX", 50f), court.CourtSettings.ene("Data", "LightRotY", -30f), 0f);
			}
			LineJudgePosition.x = court.CourtSettings.ene("Data", "LineJudgeX", -845f);
			LineJudgePosition.y = court.CourtSettings.ene("Data", "LineJudgeY", 1850f);
			CGameTe.MainCamera.Update(1f, false);
			BackgroundQuads[0].GetComponent<MeshRenderer>().sharedMaterial.mainTexture = background;
			Color shadowColor = CMenu.dga(court.CourtSettings.emz("Data", "ShadowColor", "0x90000000"));
			Ground2d.GetComponent<MeshRenderer>().sharedMaterial.color = shadowColor;
		}
		// Outside brw mode the cameras clear depth only. In brw mode they clear to a solid colour
		// indoors and to the skybox outdoors.
		clearFlags = ((Mode4 != MatchType.brw) ? CameraClearFlags.Depth : (IsIndoorStadium() ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox));
		for (int i = 0; i < CGameTe.CourtCameras.Length; i++) {
			CGameTe.CourtCameras[i].ViewCamera.clearFlags = clearFlags;
		}
	}
	/// <summary>
	/// Temporarily sets zoom to 1, zeroes the shifts and the sideways offset, and sets yaw to 0, or
	/// to pi when the camera is at positive z. It updates the camera in that straight-on pose, then
	/// restores zoom, offset and yaw, while the shifts stay at zero.
	/// </summary>
	internal void PositionBackgrounds(OverviewCamera camera, bool unused = false) {
		if (BackgroundQuads[0] == null) {
			return;
		}
		camera.PreviousZoom = camera.Zoom;
		camera.Zoom = 1f;
		camera.ShiftX = (camera.ShiftY = 0f);
		float offsetX = camera.CameraOffset.x;
		float yaw = camera.CameraEulerRadians.y;
		camera.CameraOffset.x = 0;
		camera.CameraEulerRadians.y = (camera.CameraOffset.z > 0f) ? 3.1415927f : 0f;
		camera.Update(1f, false);
		camera.Zoom = camera.PreviousZoom;
		camera.CameraOffset.x = offsetX;
		camera.CameraEulerRadians.y = yaw;
		// Quad 0 is placed just inside the far clip plane along the view direction. Quad 1 has its
		// z mirrored and is turned 180 degrees about Y, so it faces the other end.
		for (int i = 0; i < 2; i++) {
			float side = (float)((i == 0) ? 1 : (-1));
			Transform quad = BackgroundQuads[i];
			float distance = camera.ViewCamera.farClipPlane - 0.01f;
			Vector3 position = camera.Transform.localPosition + camera.Transform.forward * distance;
			position.z *= side;
			quad.localPosition = position;
			if (side < 0f) {
				quad.localRotation = Quaternion.Euler(0f, 180f, 0f) * camera.Transform.localRotation;
			} else {
				quad.localRotation = camera.Transform.localRotation;
			}
			// Fills the vertical field of view at that distance using 2*tan(fov/2)*d; for example,
			// fov 60 and d 100 give about 115.5. The width is that height times AspectRatio.
			float height = Mathf.Tan(camera.ViewCamera.fieldOfView * 0.5f * ((float)System.Math.PI / 180f)) * 2f * distance;
			quad.localScale = new Vector3(height * AspectRatio, height, 1f);
		}
	}
	/// <summary>
	/// In the SecondServe camera mode the aspect is widened by WideScreenFactor, so 1.7777 becomes
	/// about 2.69.
	/// </summary>
	internal float GetScaledAspect() {
		if (CGameTe.MainCourt.CameraMode == CCourt.CameraMode2.SecondServe) {
			return AspectRatio * WideScreenFactor;
		}
		return AspectRatio;
	}
	/// <summary>
	/// A Mode4 of bry is replaced by the mode from CGameTe.GetTrialStadium. Non-brw modes use the
	/// Indoor config flag, while brw uses the Desc area kind.
	/// </summary>
	internal bool IsIndoorStadium() {
		MatchType mode = Mode4;
		if (mode == MatchType.bry) {
			mode = CGameTe.GetTrialStadium();
		}
		if (mode != MatchType.brw) {
			return IsIndoor;
		}
		return Desc.m_Type == CStadiumDesc.AreaKind.Indoor;
	}
	internal string GetChairUmpireName() {
		return ConfigStore.Config.emz(StadiumKey, "ChairUmpire", IsIndoorStadium() ? "ChairUmpireIndoor" : "ChairUmpire");
	}
	internal string GetLineJudgeChairName() {
		return ConfigStore.Config.emz(StadiumKey, "LineJudgeChair", "LineJudgeChair");
	}
	/// <summary>
	/// In brw mode a light is returned only when the Desc lists exactly one shadowing light.
	/// </summary>
	internal Light GetShadowingLight() {
		if (Mode4 == MatchType.brw) {
			if (Desc.m_ShadowingLight.Length != 1) {
				return null;
			}
			return Desc.m_ShadowingLight[0];
		}
		return ShadowingLight;
	}
	/// <summary>
	/// Returns the Desc radius in brw mode, 100 when there is no Desc, and a fixed 2000.5 in other
	/// modes.
	/// </summary>
	internal float GetRadius() {
		if (Mode4 == MatchType.brw) {
			if (Desc != null) {
				return Desc.m_Radius;
			}
			return 100f;
		}
		return 2000.5f;
	}
	internal float GetLineJudgeY(bool alternate = false) {
		if (Mode4 == MatchType.brw) {
			return Desc.GetLineJudgeDepth(alternate);
		}
		return LineJudgePosition.y;
	}
	internal float GetLineJudgeX() {
		if (Mode4 == MatchType.brw) {
			return Desc.GetLineJudgeX();
		}
		return LineJudgePosition.x;
	}
	/// <summary>
	/// Starts ChangeModeRoutine only when the mode differs and Mode4 is not bry, or when forced.
	/// This means that leaving bry always needs force.
	/// </summary>
	internal void ChangeMode(MatchType mode, bool force = false) {
		if ((mode != Mode4 && Mode4 != MatchType.bry) || force) {
			if(mode == 0) {
				IsReady = false;
			}
			GameSettings.m_pCurrent.StartCoroutine(ChangeModeRoutine(mode, force));
		}
	}
	internal static void LogLoadedScenes() {
		int count = SceneManager.sceneCount;
		for (int i = 0; i < count; i++) {
			Scene scene = SceneManager.GetSceneAt(i);
			Debug.LogFormat("Scene {0} = {1} ({2})\n", i, scene.path, scene.name);
		}
	}
	internal static bool ShouldLoadFromDisk(string sceneName) {
		return false;
	}
	/// <summary>
	/// Returns false without loading when the active scene already has this name, ignoring case. In
	/// brw mode the Stadium-Common bundle is loaded once and kept. The per-stadium bundle, with its
	/// loaded assets, is unloaded and replaced on each load. ShouldLoadFromDisk returns false, so
	/// the bundle branch is always taken.
	/// </summary>
	internal bool LoadScene() {
		if (SceneManager.GetActiveScene().name.Equals(SceneName, System.StringComparison.OrdinalIgnoreCase)) {
			return false;
		}
		if (PendingMode == MatchType.brw) {
			if (ShouldLoadFromDisk(SceneName)) {
				Debug.LogFormat("===> Going to load scene '{0}' from Disk, not Asset Bundle\n", SceneName);
			} else {
				if (CommonBundle == null) {
					CommonBundle = FileUtil.ehj("Stadium-Common", true);
				}
				if (StadiumBundle != null) {
					StadiumBundle.Unload(true);
				}
				StadiumBundle = FileUtil.ehj("Stadium-" + FileUtil.eiu(SceneName), true);
				LogLoadedScenes();
			}
		}
		SceneManager.LoadScene(SceneName);
		return true;
	}
	private static UnityEngine.AssetBundle CommonBundle;
	private static UnityEngine.AssetBundle StadiumBundle;
	/// <summary>
	/// The light is reset to the stored sun rotation before Mode4 changes, because
	/// GetShadowingLight picks its light from Mode4. A forced call only rereads AspectRatio. A real
	/// mode change shows or hides the 2D root, then reloads the scene and waits one frame for it.
	/// Court assets, cameras, visibility and lines are then rebuilt.
	/// </summary>
	internal IEnumerator ChangeModeRoutine(MatchType mode, bool force) {
		CCourt court = CGameTe.MainCourt;
		bool sameMode = mode == Mode4;
		if (!force && HasSunRotation()) {
			GetShadowingLight().transform.rotation = SunRotation;
		}
		Mode4 = mode;
		if (force) {
			AspectRatio = CStadium.ParseAspectRatio(court.CourtSettings.emz("Camera", "AspectRatio", "1.7777"), court.CourtSettings.hai);
		} else if (!sameMode) {
			if (Root2d != null) {
				Root2d.gameObject.SetActive(Mode4 != MatchType.brw);
			}
			if (StadiumId >= 0) {
				// Localizer.hze is held false across the load and the one-frame wait, then
				// restored.
				bool savedFlag = Localizer.hze;
				Localizer.hze = false;
				Load(StadiumId, MatchType.ji);
				Debug.LogFormat("\tLoading 3D Stadium {0}", SceneName);
				LoadScene();
				yield return null;
				Localizer.hze = savedFlag;
			}
		}
		if (StadiumId >= 0) {
			court.LoadCourtAssets();
		}
		if (force) {
			SunRotation.y = -1000f;
		}
		bool is2d = mode != MatchType.brw;
		for (int i = 0; i < CGameTe.CourtCameras.Length; i++) {
			CGameTe.CourtCameras[i].ViewCamera.renderingPath = (is2d ? RenderingPath.Forward : RenderingPath.UsePlayerSettings);
		}
		if (Mode4 == MatchType.brw) {
			Prepare(force);
			for (int i = 0; i < 8; i++) {
				court.Actors[10 + i].StartAnim(AnimId.boa, false, default(Fixed), AnimId.bjy);
			}
		}
		court.ApplyCameraLayout(false);
		court.ApplyVisibility(-111, false);
		court.BuildCourtLines(false);
		SunTracker.Set(0);
		// A y of -1000 marks SunRotation as unset, because HasSunRotation tests y > -500. The next
		// ForceSunInBack therefore captures the light's rotation again.
		SunRotation.y = -1000f;
		RefreshReflectionProbes();
	}
	/// <summary>
	/// With two parts split on ':' the ratio is the first value divided by the second; otherwise
	/// the single value is used. A result of zero or NaN is logged and replaced by 16/9.
	/// </summary>
	internal static float ParseAspectRatio(string text, string source) {
		string[] parts = ConfigStore.ebg(text, ':');
		float ratio = (parts.Length == 2) ? (FixedMath.daz(parts[0]) / FixedMath.daz(parts[1])) : FixedMath.daz(parts[0]);
		if (ratio == 0f || float.IsNaN(ratio)) {
			Debug.LogWarningFormat("Incorrect [Camera]AspectRatio '{0}' in '{1}'", text, source);
			ratio = 16f / 9f;
		}
		return ratio;
	}
	/// <summary>
	/// Runs only in brw mode. Each probe under Desc.m_Extra is set to realtime with scripted
	/// refresh and one face per slice. The Menu3D and Player layers are removed from its culling
	/// mask, and the probe is rendered once.
	/// </summary>
	private void RefreshReflectionProbes() {
		if (Mode4 != MatchType.brw) {
			return;
		}
		ReflectionProbe[] probes = Desc.m_Extra.GetComponentsInChildren<ReflectionProbe>();
		int mask = ~(1 << LayerMask.NameToLayer("Menu3D") | 1 << LayerMask.NameToLayer("Player"));
		for (int i = 0; i < probes.Length; i++) {
			ReflectionProbe probe = probes[i];
			probe.mode = ReflectionProbeMode.Realtime;
			probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
			probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
			probe.cullingMask &= mask;
			probe.RenderProbe();
		}
	}


	/// <summary>
	/// A single instance shared by every ToggleCrowd run.
	/// </summary>
	private static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
	internal const float WideScreenFactor = 1.5140024f;
	internal Sign2 SunTracker = new Sign2();
	/// <summary>
	/// A y of -1000 means no rotation has been captured; see HasSunRotation.
	/// </summary>
	internal Quaternion SunRotation = new Quaternion(0f, -1000f, 0f, 0f);
	internal Vector3 SunForward;
	internal bool HasSunRotation() {
		return SunRotation.y > -500f;
	}
	/// <summary>
	/// Outside brw mode, or when ForceSunRefresh is set, this acts only when the main camera's
	/// Smoother differs from SunTracker, or when forced. In that case it captures the light
	/// rotation once, turns it to match the camera side, and stores the new Smoother value in
	/// SunTracker. In brw mode without ForceSunRefresh, it only restores the stored rotation, and
	/// only when forced.
	/// </summary>
	internal void ForceSunInBack(bool force = false) {
		if (ForceSunRefresh || Mode4 != MatchType.brw) {
			if (CGameTe.MainCamera.Smoother != SunTracker || force) {
				Light light = GetShadowingLight();
				if (light != null) {
					if (!HasSunRotation()) {
						SunRotation = light.transform.rotation;
						SunForward = SunRotation * Vector3.forward;
					}
					Quaternion rotation = SunRotation;
					// For example, a light forward z of 0.5 with +Smoother of -1 gives a negative
					// product, so the stored rotation is turned 180 degrees about Y.
					if (SunForward.z * +CGameTe.MainCamera.Smoother < 0f) {
						rotation = Quaternion.Euler(0f, 180f, 0f) * rotation;
					}
					light.transform.rotation = rotation;
				}
				SunTracker.Set(+CGameTe.MainCamera.Smoother);
			}
			return;
		}
		if (force && HasSunRotation()) {
			Light sun = GetShadowingLight();
			if (sun != null) {
				sun.transform.rotation = SunRotation;
			}
		}
	}
	/// <summary>
	/// True only when a Desc is set and its PropActors are set.
	/// </summary>
	public bool HasDescriptionData() {
		return Desc != null && Desc.PropActors != null;
	}
}
