/*
 * Builds the court scene for the current stadium and prepares the court-line mesh and its
 * ground-matched material. BuildCourt places the supporting figures, either the built-in ball
 * boys, stands and camera men or the stadium description's props, and then the chair umpire, line
 * judges and their markers. In brw mode it also creates a persistent crowd prefab grid once. It
 * then binds clip timings, starts the actor animations, swaps the net, fills ColliderEntries and
 * applies a colour scale. BuildCourtLines builds or reuses a line mesh for each corridor option
 * and copies the ground materials' shader properties into the line material so the lines blend
 * with the surface.
 */
using UnityEngine;
using UnityEngine.Rendering;

internal partial class CCourt
{
internal void BuildCourt()
{
// Smoothness is read from the "Data" section of CourtSettings and falls back to 0.5 when the key
// is missing.
Stadium.InitializeStadium(CourtTexture, CourtSettings.ene("Data", "Smoothness", 0.5f));
// Outside brw mode both court cameras are reset to zero offset, yaw and shift, and to a fixed
// default zoom of about 1.514.
if (Stadium.Mode4 != MatchType.brw)
{
for (int i = 0x0; i < 0x2; i++)
{
OverviewCamera camera = CGameTe.CourtCameras[i];
camera.CameraOffset.x = 0f;
camera.CameraEulerRadians.y = 0f;
camera.ShiftX = camera.ShiftY = 0f;
camera.DefaultZoom = camera.Zoom = 1.5140024f;
}
}
// An empty AudioBank skips all placement and only resolves the stadium id (see the else branch). A
// non-empty one is also used below as the config section for NoCorridor, Attrition and similar
// keys.
if (AudioBank.Length > 0x0)
{
Vector3 position;
// Stadiums without description data get the built-in ball boys, stands and camera men. Stadiums
// with it only have their prop actors adjusted.
if (!Stadium.HasDescriptionData())
{
for (int i = 0x0; i < 0x2; i++)
{
if (BallBoys[i] == null)
BallBoys[i] = new CObject3D("BallBoy", CObject3D.MaterialMode.Instance, false);
SetOverlay(BallBoys[i], Surface.oq, "BallBoySkin", null);
Transform boy = BallBoys[i].Transform;
position = boy.localPosition;
// With Flags set, boy 0 sits at x = -1.37 and boy 1 is mirrored to +1.37. Otherwise both stay at x
// = 0. Only boy 1 is turned 180 degrees.
position.x = Flags != 0x0 ? -1.37f : 0f;
if (i != 0x0)
position.x *= -1f;
boy.localPosition = position;
if (i == 0x1)
boy.localRotation = Quaternion.Euler(0f, 180f, 0f);
}
// Worked placements for the four stands: 0 at (-750, -(Y(true)+25)) with yaw 22.5; 1 at (750, same
// y) with yaw -22.5; 2 at (750, Y(false)+25) with yaw 202.5; 3 at (-750, Y(false)+25) with yaw
// 157.5.
for (int i = 0x0; i < 0x4; i++)
{
if (BallBoyStands[i] == null)
BallBoyStands[i] = new CObject3D("BallBoyStand", CObject3D.MaterialMode.Instance, false);
SetOverlay(BallBoyStands[i], Surface.oq, "BallBoySkin", null);
Transform stand = BallBoyStands[i].Transform;
Vector3 euler = Vector3.zero;
position = Vector3.zero;
position.x = -750f;
position.y = -(Stadium.GetLineJudgeY(i < 0x2) + 25f);
euler.y = 22.5f;
if ((i & 0x1) != 0x0)
{
position.x *= -1f;
euler.y *= -1f;
}
if (i >= 0x2)
{
position.x *= -1f;
position.y *= -1f;
euler.y += 180f;
}
// Positions are built in court units here and only converted with ToUnityPosition when assigned.
stand.localPosition = CObject3D.ToUnityPosition(position);
stand.localRotation = Quaternion.Euler(euler);
}
// Camera man 0 ends at (-1140, -1300) with yaw 70 (-20 + 90). Camera man 1 mirrors y to +1300 and
// gets yaw 110.
for (int i = 0x0; i < 0x2; i++)
{
if (CameraMen[i] == null)
CameraMen[i] = new CObject3D("CameraMan", CObject3D.MaterialMode.Instance, false);
SetOverlay(CameraMen[i], Surface.@or, "CameraManSkin", null);
Transform cameraMan = CameraMen[i].Transform;
Vector3 euler = Vector3.zero;
position = Vector3.zero;
euler.y = -20f;
position.x = -1140f;
position.y = -1300f;
position.z = 0f;
if (i != 0x0)
{
euler.y *= -1f;
position.y *= -1f;
}
euler.y += 90f;
cameraMan.localPosition = CObject3D.ToUnityPosition(position);
cameraMan.localRotation = Quaternion.Euler(euler);
// Indoor stadiums move the camera man into the "InDark" layer; other stadiums use layer 0.
ConfigStore.dzv(cameraMan, Stadium.IsIndoorStadium() ? LayerMask.NameToLayer("InDark") : 0x0);
}
}
else
{
// Null entries in PropActors are skipped; every net in a non-null entry gets its doubles offset
// applied.
for (int i = 0x0; i < Stadium.Desc.PropActors.Length; i++)
{
DoublesNet[] nets = Stadium.Desc.PropActors[i];
if (nets != null)
{
for (int j = 0x0; j < nets.Length; j++)
nets[j].ApplyDoublesOffset();
}
}
}
// The shadow object is created once and re-spawned from Author on every build.
if (ShadowObject == null)
ShadowObject = new CObject3D();
// The previous instance is kept so a change of instance can be detected after Spawn. In that case
// CourtParts[2] has its BaseTexture cleared.
GameObject previous = ShadowObject.Instance;
position = Vector3.zero;
// With Flags set, the umpire object is shifted 0.685 along x. It is always turned 90 degrees about
// y.
position.x = Flags != 0x0 ? 0.685f : 0f;
ShadowObject.Spawn(Author, CObject3D.MaterialMode.Instance, false);
ShadowObject.Transform.localPosition = position;
ShadowObject.Transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
if (ShadowObject.Instance != previous)
CourtParts[0x2].BaseTexture = null;
SetOverlay(ShadowObject, Surface.os, "ChairUmpireSkin", null);
// When the rig exists, its head becomes the camera target and the head's and neck's current
// rotations are recorded.
NeckHeadRig rig = ShadowObject.Transform.GetComponent<NeckHeadRig>();
if (rig != null)
{
CameraTarget = rig.m_Head;
if (CameraTarget != null)
{
CameraRotation = CameraTarget.rotation;
CameraPivot = rig.m_Neck;
if (CameraPivot != null)
PivotRotation = CameraPivot.rotation;
}
}
// Without a head from the rig, the fixed child path "Ump_Body/Ump_Head" is tried, and a warning is
// logged if that fails too.
if (CameraTarget == null)
{
CameraTarget = ShadowObject.Transform.Find("Ump_Body/Ump_Head");
if (CameraTarget == null)
Debug.LogWarningFormat("Warning: can't find Chair Umpire Head in '{0}'\n", ShadowObject.Instance.name);
}
// Markers from an earlier build hold their judge's position added in. That position is subtracted
// here, before the judges move, and the new position is added back in the loop further down.
if (LineJudgeMarkers[0x0] != null)
{
for (int i = 0x0; i < 0x4; i++)
{
// This maps markers 0..3 to judges 3, 4, 8 and 9, which are the side posts (post index 3 or 4) at
// each end.
int judgeIndex = i % 0x2 + i / 0x2 * 0x5 + 0x3;
Transform marker = LineJudgeMarkers[i].Transform;
Transform judge = CrowdObjects[judgeIndex].Transform;
marker.localPosition = marker.localPosition - judge.localPosition;
}
}
// Each judge's post is i % 5, and judges 5 and up are mirrored to the other end. Posts 0..2 stand
// along the baseline at -step, 0 and +step. Posts 3 and 4 stand at GetLineJudgeX with y 1189 (boh)
// or 640.
for (int i = 0x0; i < CloseRange; i++)
{
if (CrowdObjects[i] == null)
{
CrowdObjects[i] = new CObject3D("LineJudge", CObject3D.MaterialMode.Instance, false);
Animators[i] = new CAnimator(CrowdObjects[i].Instance);
}
SetOverlay(CrowdObjects[i], Surface.ot, "LineJudgeSkin", null);
Transform judge = CrowdObjects[i].Transform;
// The flag for this judge's end picks the baseline spacing: ActiveLineMark when set, BaseStep
// otherwise.
bool active = FlagsPerPlayer[ConfigStore.dzm(i >= 0x5)];
LineJudgePost line = (LineJudgePost)(i % 0x5);
Vector3 euler = Vector3.zero;
if ((int)line < 0x3)
{
position.x = FixedFactory.dfi(active ? ActiveLineMark : BaseStep) * ((int)line - 1f);
position.y = Stadium.GetLineJudgeY(i >= 0x5);
}
else
{
position.x = Stadium.GetLineJudgeX();
position.y = line == LineJudgePost.boh ? 0x4a5 : 0x280;
// Side judges face inward along x: -90 when x is negative and 90 otherwise, before the common 180
// is added.
euler.y = position.x < 0f ? -90f : 90f;
}
// Example: a baseline judge at the near end ends with yaw 180, one at the far end with 360 (180 +
// 180), and a near side judge with x < 0 ends with 90.
if (i >= 0x5)
{
position.y *= -1f;
if ((int)line < 0x3)
euler.y = 180f;
}
euler.y += 180f;
judge.localPosition = CObject3D.ToUnityPosition(position);
judge.localEulerAngles = euler;
}
for (int i = 0x0; i < 0x4; i++)
{
// A marker is rebuilt when it is missing or its instance name no longer matches Description; the
// old one is disposed first.
if (LineJudgeMarkers[i] == null || LineJudgeMarkers[i].Instance.name != Description)
{
if (LineJudgeMarkers[i] != null)
LineJudgeMarkers[i].Dispose();
LineJudgeMarkers[i] = new CObject3D(Description, CObject3D.MaterialMode.Instance, false);
}
SetOverlay(CrowdObjects[i], Surface.ot, "LineJudgeSkin", null);
int judgeIndex = i % 0x2 + i / 0x2 * 0x5 + 0x3;
Transform marker = LineJudgeMarkers[i].Transform;
Transform judge = CrowdObjects[judgeIndex].Transform;
// The marker's stored offset is moved onto its judge and takes the judge's rotation.
marker.localPosition = marker.localPosition + judge.localPosition;
marker.localRotation = judge.localRotation;
}
// The crowd grid is built only once, guarded by its first cell. The root is kept across scene
// loads and left inactive, so the instances under it stay hidden.
if (Stadium.Mode4 == MatchType.brw && CourtObjectGrid[0x0][0x0][0x0][0x0] == null)
{
Transform prefabRoot = new GameObject("CrowdPrefabRoot").transform;
Object.DontDestroyOnLoad(prefabRoot.gameObject);
prefabRoot.gameObject.SetActive(false);
// There is one LOD level, or two when UseSeatLod is set; level 1 loads from "Crowd.Low/".
for (int lod = 0x0; lod < 0x1 + ConfigStore.dzl(CStadium.UseSeatLod); lod++)
{
for (int kind = 0x0; kind < 0x2; kind++)
{
for (int gender = 0x0; gender < 0x2; gender++)
{
string path = (lod != 0x0 ? "Crowd.Low/" : "Crowd/") + (gender != 0x0 ? "CrowdFemale" : "CrowdMale");
if (kind == 0x1)
path += "Static";
GameObject prefab = null;
// Animated crowd without seat LOD shares one prefab across all zones and gets a per-zone material
// instead. Every other combination loads a prefab per zone with a "_<zone+1>" suffix.
if (!CStadium.UseSeatLod && kind == 0x0)
prefab = GameSettings.coq(path, default(GameSettings.SpawnFlag), true);
for (int zone = 0x0; zone < CStadium.SeatZoneCount; zone++)
{
string name = "Crowd";
if (kind == 0x1)
{
name += "Static";
prefab = GameSettings.coq(path + "_" + (zone + 0x1), default(GameSettings.SpawnFlag), true);
}
else if (CStadium.UseSeatLod)
{
prefab = GameSettings.coq(path + "_" + (zone + 0x1), default(GameSettings.SpawnFlag), true);
}
// Example: lod 0, kind 1, gender 1, zone 2 loads "Crowd/CrowdFemaleStatic_3" and is named
// "CrowdStaticF_3".
name = name + (gender != 0x0 ? "F_" : "M_") + (zone + 0x1);
CObject3D crowd = new CObject3D { Instance = Object.Instantiate<GameObject>(prefab) };
CourtObjectGrid[lod][kind][gender][zone] = crowd;
Object.DontDestroyOnLoad(crowd.Instance);
crowd.Instance.name = name;
crowd.Transform = crowd.Instance.transform;
crowd.Transform.SetParent(prefabRoot, false);
if (kind == 0x0 && !CStadium.UseSeatLod)
{
string materialPath = "Models/Crowd/Materials/" + (gender != 0x0 ? "female_" : "male_") + (zone + 0x1);
crowd.Material = Resources.Load(materialPath, typeof(Material)) as Material;
if (crowd.Material == null)
Debug.LogWarningFormat("Warning: Can't find '{0}'\n", materialPath);
Renderer renderer = crowd.Instance.GetComponentInChildren<Renderer>();
if (renderer != null)
renderer.sharedMaterial = crowd.Material;
}
crowd.SetActive(false);
}
}
}
}
// Eight animated crowd copies are made, indices 0..3 male and 4..7 female. Their root is kept
// across scene loads but is not deactivated.
int animIndex = 0x0;
Stadium.SceneRoot = new GameObject("CrowdAnimatorRoot");
Object.DontDestroyOnLoad(Stadium.SceneRoot);
for (int gender = 0x0; gender < 0x2; gender++)
{
GameObject prefab = GameSettings.coq("Crowd/" + (gender != 0x0 ? "CrowdFemaleAnim" : "CrowdMaleAnim"), default(GameSettings.SpawnFlag), true);
for (int j = 0x0; j < 0x4; j++, animIndex++)
{
string name = (gender != 0x0 ? "CrowdAnimF_" : "CrowdAnimM_") + (j + 0x1);
CObject3D crowd = new CObject3D { Instance = Object.Instantiate<GameObject>(prefab) };
CrowdAnimObjects[animIndex] = crowd;
Object.DontDestroyOnLoad(crowd.Instance);
crowd.Instance.name = name;
crowd.Transform = crowd.Instance.transform;
CrowdAnimators[animIndex] = new CCrowdAnimator(crowd.Instance);
crowd.Transform.SetParent(Stadium.SceneRoot.transform, false);
}
}
}
}
else
{
// Without an AudioBank only the stadium id is resolved, from that section's "Stadium" key with -1
// as the default.
Stadium.ResolveStadiumId(ConfigStore.Config.enb(AudioBank, "Stadium", -1, true));
}
// AnimClips is filled by BindAnimations before any StartAnimation call below.
BindAnimations();
// Five actor slots are set up. When CallIndex is 0, slots 1 and 4 start bnq and every other slot
// starts bkw.
for (int i = 0x0; i < 0x5; i++)
{
ActorSlot slot = (ActorSlot)i;
AnimState actor = Actors[i];
if (Stadium.Mode4 == MatchType.brw)
actor.CurrentKind = AnimId.bhx;
else
actor.CurrentKind = AnimId.bkw;
if (CallIndex == 0x0 && (i == 0x1 || i == 0x4))
{
StartAnimation(slot, AnimId.bnq, true);
continue;
}
StartAnimation(slot, AnimId.bkw, true);
}
// The net name comes from the stadium's "Net" key, then from Game/DefaultNet, then from the
// literal "Net".
string netName = ConfigStore.Config.emz(Stadium.StadiumKey, "Net", ConfigStore.Config.emz("Game", "DefaultNet", "Net"));
// A net whose instance name already matches is kept. Otherwise the old net is disposed and
// CourtParts[4] is released before a new one is created.
if (NetObject == null || netName != NetObject.Instance.name)
{
if (NetObject != null)
{
NetObject.Dispose();
CourtParts[0x4].Release();
}
NetObject = new CObject3D(netName, CObject3D.MaterialMode.Instance, false);
}
SetOverlay(NetObject, Surface.ou, "NetSkin", "Nets");
// The default NetWidthScale with Flags set is (right.dde() + 10) / (left.dde() + 10), otherwise 1.
// Only the x scale is changed.
float netScale = ConfigStore.Config.ene(Stadium.StadiumKey, "NetWidthScale", Flags != 0x0 ? (CourtRightOffset.dde() + 10f) / (CourtLeftOffset.dde() + 10f) : 1f);
NetObject.Transform.localScale = new Vector3(netScale, 1f, 1f);
// With description data the list has 16 entries: net, umpire, ten judges and four markers. Without
// it the list has 24, adding ball boys, camera men and stands. Scale is 1 for judges 0..2, -1 for
// 5..7 and 0 for the side posts.
if (Stadium.HasDescriptionData())
{
ColliderEntries = new ColliderEntry[]
{
new ColliderEntry { Marker = NetObject, Scale = 0f, Index = 0x0, Rank = 0x1 },
new ColliderEntry { Marker = ShadowObject, Scale = 0f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x0], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x1], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x2], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x3], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x4], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x5], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x6], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x7], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x8], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x9], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x0], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x1], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x2], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x3], Scale = 0f, Index = 0x3, Rank = 0x2 }
};
}
else
{
ColliderEntries = new ColliderEntry[]
{
new ColliderEntry { Marker = NetObject, Scale = 0f, Index = 0x0, Rank = 0x1 },
new ColliderEntry { Marker = ShadowObject, Scale = 0f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = BallBoys[0x0], Scale = 0f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = BallBoys[0x1], Scale = 0f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CameraMen[0x0], Scale = 1f, Index = 0x3, Rank = CloseRange, IsActive = true },
new ColliderEntry { Marker = CameraMen[0x1], Scale = -1f, Index = 0x3, Rank = CloseRange, IsActive = true },
new ColliderEntry { Marker = BallBoyStands[0x0], Scale = 1f, Index = 0x3, Rank = 0x2, IsActive = true, IsVisible = true },
new ColliderEntry { Marker = BallBoyStands[0x1], Scale = 1f, Index = 0x3, Rank = 0x2, IsActive = true, IsVisible = true },
new ColliderEntry { Marker = BallBoyStands[0x2], Scale = -1f, Index = 0x3, Rank = 0x2, IsActive = true, IsVisible = true },
new ColliderEntry { Marker = BallBoyStands[0x3], Scale = -1f, Index = 0x3, Rank = 0x2, IsActive = true, IsVisible = true },
new ColliderEntry { Marker = CrowdObjects[0x0], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x1], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x2], Scale = 1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x3], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x4], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x5], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x6], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x7], Scale = -1f, Index = 0x1, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x8], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = CrowdObjects[0x9], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x0], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x1], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x2], Scale = 0f, Index = 0x3, Rank = 0x2 },
new ColliderEntry { Marker = LineJudgeMarkers[0x3], Scale = 0f, Index = 0x3, Rank = 0x2 }
};
}
// The colour scale comes from the stadium description only in brw mode; otherwise it is 1.
float colorScale = Stadium.Mode4 == MatchType.brw && Stadium.Desc != null ? Stadium.Desc.m_ColorScale : 1f;
SetColorScale(CourtMarker, colorScale);
SetColorScale(LeftMarker, colorScale);
SetColorScale(Banner, colorScale);
SetColorScale(AimController.Body, colorScale);
SetColorScale(AimController.Center, colorScale);
SetColorScale(AimController.Arrow, colorScale);
SetColorScale(Players[0x0].Marker, colorScale);
for (int i = 0x0; i < 0x4; i++)
{
PlayerController player = Players[i];
// Foot shadows are only rescaled for players whose Profile.Soul is nonzero.
if ((byte)player.Profile.Soul != 0x0)
{
SetColorScale(player.LeftFootShadow, colorScale);
SetColorScale(player.RightFootShadow, colorScale);
}
}
}
/// <summary>
/// Example: a = 0 gives AngleFactorHigh and a = 3 gives 1.2. Mathf.Lerp clamps its factor, so
/// values above 3 stay at 1.2.
/// </summary>
internal static float GetCrowdScale(int a)
{
return Mathf.Lerp(AngleFactorHigh, 1.2f, a / 3f);
}
/// <summary>
/// Every clip's speed is first reset to FixedFactory.hin. Pass 0 then reads clips from the first
/// line-judge animator and pass 1 from the first crowd animator, and a null animator skips its
/// pass.
/// </summary>
internal void BindAnimations()
{
for (int i = 0x0; i < AnimClips.Length; i++)
AnimClips[i].Speed = FixedFactory.hin;
for (int pass = 0x0; pass < 0x2; pass++)
{
bool judges = pass == 0x0;
CAnimator animator = judges ? Animators[0x0] : CrowdAnimators[0x0];
if (animator == null)
continue;
AnimationClip[] clips = animator.AnimatorComponent.runtimeAnimatorController.animationClips;
for (int c = 0x0; c < clips.Length; c++)
{
// Judges search kinds 0x45 up to 0x45 + CloseRange inclusive, and the crowd searches 0x50 and
// 0x51.
int first = judges ? 0x45 : 0x50;
int end = judges ? first + CloseRange + 0x1 : 0x52;
int kind;
for (kind = first; kind < end; kind++)
{
AnimationClip clip = clips[c];
// The first kind whose AnimNames entry ends with the clip's name wins.
if (PlayerController.AnimNames[kind] != null && PlayerController.AnimNames[kind].EndsWith(clip.name))
{
// Slots are offset from 0x45, so crowd kind 0x50 lands in AnimClips[11].
int index = kind - 0x45;
AnimClips[index].Kind = (AnimId)kind;
AnimClips[index].SetClipTiming(clip, AnimId.bhx);
break;
}
}
// This asserts that every clip on the animator matched some kind in the range.
CAssert.Check(kind < end, clips[c].name);
}
}
}
/// <summary>
/// Passing true forces a fresh line object and mesh even when one exists for the slot.
/// </summary>
internal void BuildCourtLines(bool a = false)
{
MeshRenderer renderer;
bool noCorridor = ConfigStore.Config.ena(AudioBank, "NoCorridor", false);
bool used = false;
float attrition = ConfigStore.Config.ene(AudioBank, "Attrition", 0f);
IniFile settings = CourtSettings;
// In trial mode every court except court 7 uses court 7's Court.Ini.
if (GameSettings.m_Trial && CourtIndex != 0x7)
settings = new IniFile(CourtFolderPath(0x7) + "Court.Ini", true, false);
string materialIn = settings.emz("Data", "MaterialIn", "Green");
// A "Used" ground material is only kept when Attrition is nonzero. With 0 the suffix is stripped,
// so for example "ClayUsed" becomes "Clay".
used = materialIn.EndsWith("Used", System.StringComparison.OrdinalIgnoreCase);
if (used && attrition == 0f)
{
used = false;
materialIn = materialIn.Replace("Used", string.Empty);
}
Material groundIn = Resources.Load("Courts/GroundMaterials/" + materialIn, typeof(Material)) as Material;
// The outer ground defaults to the same material as the inner ground, after any stripping.
string materialOut = settings.emz("Data", "MaterialOut", materialIn);
Material groundOut = Resources.Load("Courts/GroundMaterials/" + materialOut, typeof(Material)) as Material;
// Slot 1 holds the no-corridor variant, so each corridor option keeps its own line object.
int slot = noCorridor ? 0x1 : 0x0;
CourtRoot = CorridorObjects[slot];
if (CourtRoot != null && !a)
{
renderer = CourtRoot.GetComponent<MeshRenderer>();
}
else
{
CourtRoot = CorridorObjects[slot] = new GameObject(CourtLineNames[slot]);
Object.DontDestroyOnLoad(CourtRoot);
MeshFilter filter = CourtRoot.AddComponent<MeshFilter>();
Mesh mesh = new Mesh();
filter.mesh = mesh;
mesh.name = CourtLineNames[slot];
BuildCourtLinesMesh(mesh, noCorridor);
renderer = CourtRoot.AddComponent<MeshRenderer>();
// Line materials are loaded once per used flag and then shared by later builds.
if (CourtLineMaterials[ConfigStore.dzl(used)] == null)
{
string path = "Courts/Models/Materials/CourtLine";
if (used)
path += "-Used";
CourtLineMaterials[ConfigStore.dzl(used)] = Resources.Load(path, typeof(Material)) as Material;
}
renderer.sharedMaterial = CourtLineMaterials[ConfigStore.dzl(used)];
renderer.shadowCastingMode = ShadowCastingMode.Off;
}
// Only RGB is scaled by AngleFactorHigh. An alpha of 0 hides the whole line object.
Color color = CMenu.dga(CourtSettings.emz("Data", "LinesColor", "0xF0F0F0F0"));
for (int i = 0x0; i < 0x3; i++)
color[i] *= AngleFactorHigh;
// The shared material is edited directly, so every renderer using it picks up these changes.
Material lines = renderer.sharedMaterial;
lines.color = color;
CourtRoot.SetActive(color.a > 0f);
Renderer ground = Stadium.Desc.m_Ground != null ? Stadium.Desc.m_Ground.GetComponent<Renderer>() : null;
// Renderer.materials returns an array copy, so edits only take effect when it is assigned back at
// the end.
Material[] groundMaterials = ground?.materials;
// Side 0 fills the "In_" shader properties from the inner ground and side 1 the "Out_" ones from
// the outer ground, and each is also placed in its slot on the stadium ground.
for (int side = 0x0; side < 0x2; side++)
{
string prefix = side == 0x0 ? "In_" : "Out_";
int materialIndex = side == 0x0 ? Stadium.Desc.m_GroundMatIn : Stadium.Desc.m_GroundMatOut;
Material source = side == 0x0 ? groundIn : groundOut;
if (groundMaterials != null)
groundMaterials[materialIndex] = source;
// The normal-map flag is taken only from the inner ground. Occlusion is not copied for used
// surfaces.
if (side == 0x0)
{
lines.SetFloat("_UseNormalMap", source.GetFloat("_UseNormalMap"));
if (!used)
lines.SetFloat("_UseOcclusionMap", source.GetFloat("_UseOcclusionMap"));
}
lines.SetColor(prefix + "Color", source.GetColor("_Color"));
lines.SetTexture(prefix + "MainTex", source.GetTexture("_MainTex"));
lines.SetFloat(prefix + "Glossiness", source.GetFloat("_Glossiness"));
lines.SetFloat(prefix + "BumpScale", source.GetFloat("_BumpScale"));
lines.SetTexture(prefix + "BumpMap", source.GetTexture("_BumpMap"));
lines.SetFloat(prefix + "FlipMirrorU", source.GetFloat("_FlipMirrorU"));
if (!used)
{
lines.SetTexture(prefix + "OcclusionMap", source.GetTexture("_OcclusionMap"));
lines.SetFloat(prefix + "OcclusionStrength", source.GetFloat("_OcclusionStrength"));
}
lines.SetFloat(prefix + "ScaleU", source.GetFloat("_ScaleU"));
lines.SetFloat(prefix + "ScaleV", source.GetFloat("_ScaleV"));
lines.SetFloat(prefix + "ScaleWorld", source.GetFloat("_ScaleWorld"));
lines.SetFloat(prefix + "OffsetU", source.GetFloat("_OffsetU"));
lines.SetFloat(prefix + "OffsetV", source.GetFloat("_OffsetV"));
}
// Used surfaces also copy the decal and mask properties from the inner ground. The Attrition value
// is written to _MaskCoeff on the loaded ground material itself as well as on the lines.
if (used)
{
ConfigStore.eaa(lines, groundIn, "_DecalColor");
ConfigStore.eac(lines, groundIn, "_DecalTex");
ConfigStore.eab(lines, groundIn, "_DecalGlossiness");
ConfigStore.eab(lines, groundIn, "_UseDecalNormalMap");
ConfigStore.eab(lines, groundIn, "_DecalBumpScale");
ConfigStore.eac(lines, groundIn, "_DecalBumpMap");
ConfigStore.eab(lines, groundIn, "_DecalFlipMirrorU");
ConfigStore.eab(lines, groundIn, "_DecalScaleU");
ConfigStore.eab(lines, groundIn, "_DecalScaleV");
ConfigStore.eab(lines, groundIn, "_DecalScaleWorld");
ConfigStore.eab(lines, groundIn, "_DecalOffsetU");
ConfigStore.eab(lines, groundIn, "_DecalOffsetV");
groundIn.SetFloat("_MaskCoeff", attrition);
lines.SetFloat("_MaskCoeff", attrition);
ConfigStore.eac(lines, groundIn, "_MaskTex");
ConfigStore.eab(lines, groundIn, "_MaskFlipMirrorU");
ConfigStore.eab(lines, groundIn, "_MaskScaleU");
ConfigStore.eab(lines, groundIn, "_MaskScaleV");
ConfigStore.eab(lines, groundIn, "_MaskScaleWorld");
ConfigStore.eab(lines, groundIn, "_MaskOffsetU");
ConfigStore.eab(lines, groundIn, "_MaskOffsetV");
}
if (ground != null)
ground.materials = groundMaterials;
}
}
