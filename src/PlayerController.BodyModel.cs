/*
 * Builds and refreshes a player's 3D body and its gameplay stats. ApplyPlayerModel reads body
 * settings (from config in menu mode) and picks a model name from gender and mesh LOD. It swaps
 * the skinned instance and animator only when that name changes, then derives blend-shape weights
 * or bone scales, head and racket scales, layers, probe use and hand mirroring. BindBones caches
 * named bones after a swap and builds the mirror pairs that MirrorHands and ApplyMirrorPose use.
 * Load fills skills and talents from the bank, SaveBaseline snapshots them, and RecalculateSkills
 * rebuilds Attributes from that snapshot in fixed passes; InitInGameState and RefreshRivalState
 * reset per-match state.
 */
using System;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Returns true only when the model instance was destroyed and rebuilt. Several values
	/// (LastImpact, LastImpactTime, StrideLength, LoadJob, BuiltForMenu) persist between calls so
	/// later calls can skip work that has not changed.
	/// </summary>
	internal bool ApplyPlayerModel(bool forMenu = false)
	{
		// The result of edt is kept so Clock.Stop is called at the end only when it was true.
		bool wasRunning = ConfigStore.Clock.edt();
		ConfigStore.Clock.edu();
		InitTextureBundle();
		if (forMenu)
		{
			// Menu mode reloads body settings from the configName section. Height is clamped to
			// 25–1000 (default 185), weight to 10–1000 (default 85), and muscle mass and attribute
			// 23 to 0–100.
			Profile.Female = ConfigStore.Config.ena(configName, "Female", defaultValue: false);
			Modifiers[33] = Fixed.dcu(Mathf.Clamp(ConfigStore.Config.ene(configName, "Height", 185f), 25f, 1000f));
			Modifiers[34] = Fixed.dcu(Mathf.Clamp(ConfigStore.Config.ene(configName, "Weight", 85f), 10f, 1000f));
			Modifiers[29] = Fixed.dcu(Mathf.Clamp(ConfigStore.Config.ene(configName, "MuscleMass", 0f), 0f, 100f));
			Attributes[23] = Fixed.dcu(Mathf.Clamp(ConfigStore.Config.ene(configName, CPlayerBnk.dxm[23], 0f), 0f, 100f));
			Modifiers[FrictionDamp] = Fixed.dda(ConfigStore.Config.enb(configName, "Hand", 1, must_exist: true));
			// A stored hand of -1 is replaced by 1 here, so the menu model never keeps the value
			// that HasNoHand tests for.
			if (Fixed.ddu(Modifiers[FrictionDamp], -1))
			{
				Modifiers[FrictionDamp] = Fixed.dda(1);
			}
			Bank.ReadHeadScales(configName);
			// Modifiers 35–37 take the bank's head scale talents; they are read later as
			// percentages for the head bone axes.
			for (int i = 0; i < 3; i++)
			{
				Modifiers[35 + i] = Fixed.dcu(Bank.Talent[35 + i]);
			}
		}
		if (MatchState2.ieg == MatchState2.EStatus.G)
		{
			Modifiers[33] = FixedMath.dbj(Modifiers[33], Fixed.dda(155), Fixed.dda(TurnLimit));
		}
		// The index is fixed at 1, giving "PlayerMale01" or "PlayerFemale01". A models-ini section
		// of that name may replace it through its Model key.
		int modelIndex = 1;
		string modelName = ((!Profile.Female) ? ("PlayerMale" + modelIndex.ToString("D2")) : ("PlayerFemale" + modelIndex.ToString("D2")));
		ModelSection = CGameTe.ModelsIni.emr(modelName, false, false);
		if (ModelSection != null)
		{
			modelName = ModelSection.elz("Model", modelName, must_exist: true);
		}
		// LOD 0 appends "L" and LOD -1 appends "L3"; any other LOD keeps the name. For example
		// PlayerMale01 at LOD -1 becomes PlayerMale01L3.
		if (GameSettings.m_MeshLod == 0)
		{
			modelName += "L";
		}
		else if (GameSettings.m_MeshLod == -1)
		{
			modelName += "L3";
		}
		// ModelName is the bone-set name found under PlayerBones for this model and defaults to
		// "PlayerBones". modelDesc defaults to the model name itself.
		ModelName = CGameTe.ModelsIni.emz("PlayerBones", modelName, "PlayerBones");
		string modelDesc = CGameTe.ModelsIni.emz("PlayerModelDesc", modelName, modelName);
		string animTag = ConfigStore.Config.emz("3dEngine", "UpperAnimTag", string.Empty);
		// A non-empty tag gets a leading dash, so tag "X" yields a default of
		// "PlayerUpperBipedMale-X".
		if (animTag.Length > 0)
		{
			animTag = "-" + animTag;
		}
		string upperAnim = CGameTe.ModelsIni.emz(modelDesc, "UpperAnim", "PlayerUpperBiped" + ((!Profile.Female) ? "Male" : "Female") + animTag);
		// The skin layer is rebuilt only when the wanted layer name differs, and the old one is
		// disposed first. Otherwise the existing layer is reset and reused.
		if (SkinLayer == null || SkinLayer.layerName != upperAnim)
		{
			if (SkinLayer != null)
			{
				SkinLayer.Dispose();
			}
			SkinLayer = new CSkinMeshLayer(upperAnim, CObject3D.MaterialMode.None);
		}
		else
		{
			SkinLayer.ResetLayer();
		}
		bool modelChanged = false;
		// The rebuild path runs when there is no instance or its name differs ignoring case. All
		// per-instance state (animator, IK helpers, rotation defaults, bone bindings) is recreated
		// here, and modelChanged carries this to the later steps.
		if (Instance == null || !Instance.name.Equals(modelName, StringComparison.OrdinalIgnoreCase))
		{
			ClearCaches();
			if (Instance != null)
			{
				Object.Destroy(Instance);
				Instance = null;
				// In menu mode, replacing an existing instance also resets the last selected item
				// slot to -1.
				if (forMenu)
				{
					ItemCommandHandler.LastSelectedSlot = -1;
				}
			}
			Setup(modelName, CObject3D.MaterialMode.Instance);
			RefreshOutfits();
			ResetAnimNames();
			modelChanged = true;
			if (Animator != null)
			{
				Animator.Set(Instance);
			}
			else
			{
				Animator = new CAnimator(Instance);
			}
			// The override controller wraps the instance's controller, so clips can be swapped per
			// player without editing the shared controller asset.
			OverrideController = new AnimatorOverrideController(Animator.AnimatorComponent.runtimeAnimatorController);
			Animator.AnimatorComponent.runtimeAnimatorController = OverrideController;
			MenuModel = Instance.AddComponent<CMenuObject3d>();
			FullBodyIk = Instance.GetComponent<FullBodyBipedIK>();
			// Both IK components are disabled as soon as they are found. Eight helper transforms
			// are made as a chain: the first is parented to the instance root and each later one
			// to the one before it.
			if (FullBodyIk != null)
			{
				FullBodyIk.enabled = false;
				for (int i = 0; i < 8; i++)
				{
					BoneTransforms[i] = new GameObject(PartNames[i]).transform;
					BoneTransforms[i].transform.SetParent((i == 0) ? Instance.transform : BoneTransforms[i - 1], worldPositionStays: false);
				}
				AimIk = Instance.GetComponent<AimIK>();
				if (AimIk != null)
				{
					AimIk.enabled = false;
					RotationLimits = Instance.GetComponentsInChildren<RotationLimit>();
					// Starts two from the end, so DefaultRotations receives the default rotations
					// of the last two RotationLimits under the instance, in order.
					int limitIndex = RotationLimits.Length - 2;
					int rotationIndex = 0;
					while (limitIndex < RotationLimits.Length)
					{
						DefaultRotations[rotationIndex] = RotationLimits[limitIndex].defaultLocalRotation;
						limitIndex++;
						rotationIndex++;
					}
				}
				SetupPlantHeels();
			}
			BindBones();
		}
		else if (!forMenu)
		{
			// With the same model kept outside the menu, markers are synced here and again after
			// the pose is recorded.
			SyncCourtMarkers();
		}
		// A non-zero MuscleMass modifier is used as is. Otherwise it comes from attribute 23
		// (0–100): male 40 + 15·a/100, female 35 + 15·a/100, so a male with 50 gets 47.5.
		float muscle = Modifiers[29].dde();
		if (muscle == 0f)
		{
			muscle = Attributes[23].dde() * 0.01f;
			muscle = ((!Profile.Female) ? 40f : 35f) + 15f * muscle;
		}
		// Without a model section, proportions default to 185 and 85. referenceLimit and
		// heightLimit are CalcBallSpeedLimit at the model's proportion height and at the player's
		// height; the ratio of the two normalises weight below.
		float proportionHeight = ((ModelSection != null) ? ModelSection.eme("ProportionHeight", 185f) : 185f);
		float proportionWeight = ((ModelSection != null) ? ModelSection.eme("ProportionWeight", 85f) : 85f);
		float referenceLimit = CalcBallSpeedLimit(proportionHeight, Profile.Female);
		float heightLimit = CalcBallSpeedLimit(Modifiers[33].dde(), Profile.Female);
		float weight = Modifiers[34].dde();
		// Height is compared with LastImpact and weight with LastImpactTime, both stored after the
		// rebuild. StrideLength caches the last muscle value, so a muscle change alone also marks
		// the body as changed.
		bool heightChanged = Fixed.ddr(Modifiers[33], LastImpact);
		bool bodyChanged = modelChanged | heightChanged || Fixed.ddr(Modifiers[34], LastImpactTime) || !Mathf.Approximately(muscle, StrideLength);
		StrideLength = muscle;
		// isLocked means a player description with blend shapes exists. It chooses blend-shape
		// body shaping here over the bone scaling used further down.
		isLocked = playerDesc != null && playerDesc.m_BlendShape.Length != 0;
		if (modelChanged && playerDesc != null)
		{
			playerDesc.SetOwner(this);
		}
		if (isLocked && bodyChanged)
		{
			// muscleBlend is (muscle − base) / 15; male 47.5 gives 0.5. A quarter of it times the
			// weight range is taken off the weight, floored at minWeight. Below referenceWeight
			// the remainder becomes a skinny fraction toward minWeight, otherwise a fat fraction
			// toward maxWeight. Example: reference 80, min 60, weight 70 gives skinny
			// (70−80)/(60−80) = 0.5, applied as 50.
			float referenceWeight = proportionWeight * heightLimit / referenceLimit;
			CalcHitRange(Modifiers[33].dde(), Profile.Female, out var minWeight, out var maxWeight);
			float muscleBlend = 0f;
			float skinnyBlend = 0f;
			float fatBlend = 0f;
			muscleBlend = (muscle - (float)((!Profile.Female) ? 40 : 35)) / 15f;
			muscle = muscleBlend * 0.25f;
			weight = Mathf.Max(weight - muscle * (maxWeight - minWeight), minWeight);
			if (weight < referenceWeight)
			{
				skinnyBlend = (weight - referenceWeight) / (minWeight - referenceWeight);
			}
			else
			{
				fatBlend = (weight - referenceWeight) / (maxWeight - referenceWeight);
			}
			playerDesc.ApplyShapeWeight(CPlayerDesc.ShapeSlot.Muscular, Mathf.Clamp01(muscleBlend) * 100f);
			playerDesc.ApplyShapeWeight(CPlayerDesc.ShapeSlot.Skinny, Mathf.Clamp01(skinnyBlend) * 100f);
			playerDesc.ApplyShapeWeight(CPlayerDesc.ShapeSlot.Fat, Mathf.Clamp01(fatBlend) * 100f);
		}
		ConfigStore.Clock.edu();
		LoadTime = 0.0;
		// Outfit textures are rebuilt after the shape weights, and the result is passed on as
		// whether the outfit changed.
		bool outfitChanged = RebuildOutfitTextures(bodyChanged);
		if (modelChanged | heightChanged | outfitChanged | bodyChanged)
		{
			LastImpact = Modifiers[33];
			if (ModelSection != null)
			{
				// A Height of 0 means the model is built at its proportion height. HeadHeight 0 is
				// derived from modelHeight and 9.
				Fixed proportion = new Fixed(ModelSection.elz("ProportionHeight", "185"));
				Fixed modelHeight = new Fixed(ModelSection.elz("Height", "0"));
				if (Fixed.dee(modelHeight, 0))
				{
					modelHeight = proportion;
				}
				// heightRatio, relativeHeight and headPercent feed bodyScale. dzv is the overall
				// scale, headScale goes to the Head bone, and racketScale is 10 / dzv for both
				// racket bones, so dzv 2 gives 5.
				Fixed heightRatio = Fixed.ddp(proportion, modelHeight);
				Fixed relativeHeight = Fixed.ddp(Fixed.ddk(Modifiers[33], 2), proportion);
				Fixed headPercent = FixedFactory.dey(20);
				Fixed headHeight = new Fixed(ModelSection.elz("HeadHeight", "0"));
				if (Fixed.ddw(Modifiers[33], proportion))
				{
					headPercent = FixedMath.dbw(headPercent, FixedFactory.dey(40), Fixed.ddp(Fixed.ddj(Modifiers[33], proportion), Fixed.del(TurnLimit, proportion)));
				}
				// A non-zero JuniorNbDay replaces the head percentage with a junior blend weighted
				// by JuniorNbDay against 1460.
				if (Bank.JuniorNbDay != 0)
				{
					Fixed juniorPercent = FixedMath.dbw(FixedFactory.dey(HalfRange), FixedFactory.dey(100), FixedMath.dbj(Fixed.dek(Fixed.ddl(Modifiers[33], BaseSpeed), 100), FixedFactory.him, FixedFactory.hin));
					headPercent = FixedMath.dbw(FixedFactory.dey(20), FixedFactory.dey(-10), Fixed.ddo(juniorPercent, FixedMath.Min(FixedFactory.hin, Fixed.dek(FixedFactory.dew(Bank.JuniorNbDay), 1460))));
				}
				if (Fixed.dee(headHeight, 0))
				{
					headHeight = Fixed.dek(modelHeight, 9);
				}
				Fixed bodyHeight = Fixed.ddj(modelHeight, headHeight);
				Fixed bodyScale = Fixed.ddp(Fixed.ddi(bodyHeight, Fixed.ddo(headHeight, Fixed.dem(1, Fixed.ddp(Fixed.ddl(headPercent, 1), relativeHeight)))), Fixed.ddi(bodyHeight, Fixed.ddo(headHeight, headPercent)));
				dzv = Fixed.ddo(Fixed.ddo(heightRatio, relativeHeight), bodyScale);
				Fixed headScale = Fixed.ddi(headPercent, Fixed.ddp(Fixed.del(1, headPercent), Fixed.ddo(relativeHeight, bodyScale)));
				SetBoneValue("Head", headScale.dde());
				float racketScale = 10f / dzv.dde();
				SetBoneValue("RacketVisible", racketScale);
				SetBoneValue("Racket", racketScale);
				PlayerOffset = new Fixed(ModelSection.elz("RacketBaseScale", "1"));
			}
			else
			{
				// Without a model section, only the overall scale is set, to ShortRange, and no
				// head or racket bone values are written.
				dzv = Fixed.dda(ShortRange);
			}
			Scale = dzv.dde();
			Scale2 = Fixed.dek(Fixed.ddk(Modifiers[33], 2), 185);
			// Bozo runs only when the main court's Ball flags include bph.
			if ((CGameTe.MainCourt.Ball & CourtFlags.bph) != 0)
			{
				Bozo();
			}
		}
		// The local scale is applied on every call, even when nothing changed.
		Transform.localScale = Vector3.one * Scale;
		if (AnchorTarget != null)
		{
			// Each head scale modifier is placed in the vector component picked by the absolute
			// value of its axis setting (1–3 maps to index 0–2) and scaled from percent. A
			// HeadScale config string replaces this vector entirely.
			string headScaleOverride = ConfigStore.Config.emz("3dEngine", "HeadScale");
			Vector3 headScales = default(Vector3);
			headScales[Mathf.Abs(PitchAxis) - 1] = Modifiers[35].dde();
			headScales[Mathf.Abs(RollAxis) - 1] = Modifiers[36].dde();
			headScales[Mathf.Abs(YawAxis) - 1] = Modifiers[37].dde();
			AnchorTarget.baseScale = Vector3.Scale(AnchorTarget.initialScale, (headScaleOverride != null) ? ConfigStore.ebz(headScaleOverride) : (headScales * 0.01f));
		}
		if (bodyChanged | outfitChanged)
		{
			// Weight is stored so the next call can detect a change.
			LastImpactTime = Modifiers[34];
			if (!isLocked)
			{
				// boneScale is sqrt(weight/heightLimit) · sqrt(referenceLimit/proportionWeight).
				// Its distance from 1 is then stretched by 1.1764705, so 1.17 becomes 1.2.
				float baseRatio = Mathf.Sqrt(referenceLimit / proportionWeight);
				float boneScale = Mathf.Sqrt(weight / heightLimit) * baseRatio;
				boneScale = (boneScale - 1f) * 1.1764705f + 1f;
				// Starts at 1, so bones[0] keeps its scale. Every other bone gets the uniform
				// scale before BoneTable overrides named bones.
				for (int i = 1; i < bones.Length; i++)
				{
					BoneEntry entry = bones[i];
					entry.scaleFactor = boneScale;
					entry.lockedAxis = 0;
					entry.inheritsParentScale = true;
					entry.scalesPosition = false;
				}
				for (int j = 0; j < BoneTable.Length; j++)
				{
					AnimSet boneSet = BoneTable[j];
					BoneEntry target = FindBone2(boneSet.Title);
					CAssert.Check(target != null);
					if (target != null)
					{
						// Each listed bone lerps from 1 to boneScale by Weight3. A Weight3 of 0
						// leaves the bone at 1 and stops it inheriting its parent's scale.
						float scaleFactor = Mathf.Lerp(1f, boneScale, boneSet.Weight3);
						target.lockedAxis = boneSet.Index;
						target.scaleFactor = scaleFactor;
						target.inheritsParentScale = boneSet.Weight3 != 0f;
						target.scalesPosition = boneSet.IsVisible;
					}
				}
			}
			// The racket scale is reset and the skin layer rebound after bone scales change, and
			// ArmLength is measured from the rescaled rig. When nothing changed, the layer just
			// points back at this rig.
			ResetRacketScale();
			SkinLayer.Bind(this);
			ArmLength = ComputeHeight().dde();
		}
		else
		{
			SkinLayer.sourceLayer = this;
		}
		if (isLocked)
		{
			// The configName + "_Face" section lists blend shapes by entry. Entries equal to "-1"
			// are skipped and weights are floored at 0; the last flag is set only for males at
			// mesh LOD 1.
			IniFile.CSection faceSection = ConfigStore.Config.emr(configName + "_Face", false, false);
			for (IniFile.CEntry entry = faceSection?.cpc; entry != null; entry = ((ListNode)entry).ggq as IniFile.CEntry)
			{
				if (entry.lu != "-1")
				{
					playerDesc.SetBlendshapeByName(entry.lu, Mathf.Max(0f, entry.elo()), !Profile.Female && GameSettings.m_MeshLod == 1);
				}
			}
		}
		if (playerDesc != null)
		{
			playerDesc.RebuildBodyMesh(true);
		}
		RecordPose();
		// wasActive is taken before markers and animations are applied, because the mirroring
		// check further down needs the state the instance had on entry.
		bool wasActive = Instance.activeSelf;
		SyncCourtMarkers();
		ApplyAnimations(modelChanged);
		// Layer and probe settings are redone only when the menu mode flips or the model changed.
		// Menu uses layer Menu3D with probes off; in game it uses Player with blended light probes
		// and simple reflection probes.
		if ((forMenu != BuiltForMenu) | modelChanged)
		{
			SetLayerByName(forMenu ? "Menu3D" : "Player");
			SetProbeUsage((!forMenu) ? LightProbeUsage.BlendProbes : LightProbeUsage.Off, forMenu ? ReflectionProbeUsage.Off : ReflectionProbeUsage.Simple);
			BuiltForMenu = forMenu;
		}
		if (!forMenu)
		{
			Instance.SetActive(value: true);
			MenuModel.enabled = false;
		}
		else
		{
			// The Normal update mode is set before playing the menu idle; bnc is replayed unless
			// bnc or bkz is already running on an active instance.
			Animator.AnimatorComponent.updateMode = AnimatorUpdateMode.Normal;
			if ((Animator.CurrentKind != AnimId.bnc && Animator.CurrentKind != AnimId.bkz) || !Instance.activeSelf)
			{
				Animator.PlayNow(AnimId.bnc);
			}
		}
		// This overrides the earlier mode, so menu models end up on unscaled time and in-game
		// models on physics time.
		Animator.AnimatorComponent.updateMode = ((!forMenu) ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.UnscaledTime);
		// Mirroring is skipped only in menu mode when the hand equals the last LoadJob, model and
		// height are unchanged, and the instance was already active. Every other case mirrors the
		// hands and clears IsLoaded.
		if (Modifiers[FrictionDamp].dcm() == (int)LoadJob & !modelChanged & !heightChanged & wasActive && forMenu)
		{
			IsLoaded |= modelChanged;
		}
		else
		{
			MirrorHands(modelChanged | IsLoaded);
			IsLoaded = false;
		}
		// IK chain weights are set when the model changed or the hand differs from the last
		// LoadJob: right pull 1 and reach 0.9, left pull 0 and reach 0.1.
		if (FullBodyIk != null && (modelChanged | (Modifiers[FrictionDamp].dcm() != (int)LoadJob)))
		{
			FBIKChain rightChain = GetRightChain();
			FBIKChain leftChain = GetLeftChain();
			rightChain.pull = 1f;
			rightChain.reach = 0.9f;
			leftChain.pull = 0f;
			leftChain.reach = 0.1f;
		}
		if (wasRunning)
		{
			ConfigStore.Clock.Stop();
		}
		// LoadJob must be updated last, since the hand comparisons above read the value from the
		// previous call.
		LoadJob = (PlayingHand)Modifiers[FrictionDamp].dcm();
		return modelChanged;
	}

	/// <summary>
	/// On later calls an existing planter only restarts its DelayedStart routine, and only when
	/// enabled. On the first call the component is taken from the instance, its delayed start is
	/// turned off, and it is disabled when the PlantHeel setting is false. That setting defaults to
	/// false on systems whose description contains the checked string.
	/// </summary>
	internal void SetupPlantHeels()
	{
		if (HeelPlanter != null)
		{
			if (HeelPlanter.enabled)
			{
				ConfigStore.dyu(HeelPlanter.DelayedStart());
			}
			return;
		}
		HeelPlanter = Instance.GetComponent<PlantHeels>();
		HeelPlanter.m_DelayStart = false;
		if (!ConfigStore.Config.ena("3dEngine", "PlantHeel", !SystemInfo.operatingSystem.Contains("Mac OS X 10.16.")))
		{
			HeelPlanter.enabled = false;
		}
	}

	/// <summary>
	/// Tests the hand modifier against -1 with Fixed.ddt. The mirror methods use the result to
	/// choose which side of each bone pair is the source.
	/// </summary>
	internal bool HasNoHand()
	{
		return Fixed.ddt(Modifiers[FrictionDamp], -1);
	}

	/// <summary>
	/// Must run after Setup, since it looks up bones on the new instance. Lookups passed must_exist
	/// false may yield null, and the IK target bones are required only when FullBodyBipedIK is
	/// present.
	/// </summary>
	internal void BindBones()
	{
		PrimaryAction = FindBone2("HandL");
		SecondaryAction = FindBone2("HandR");
		AnimContext = FindBone2("Racket");
		WristBone = FindBone2("RacketDelta", must_exist: false);
		HandBone = FindBone2("Pelvis");
		PalmBone = FindBone2("RootRotation");
		FingerBone = FindBone2("Base");
		AnchorTarget = FindBone2("Head");
		ForearmBone = FindBone2("Neck");
		ElbowBone = FindBone2("Spine");
		PartnerChest = FindBone2("UpperSpine");
		UpperArmBone = FindBone2("ThighL");
		ClavicleBone = FindBone2("ThighR");
		SpineBone = FindBone2("ClavicleL");
		ChestBone = FindBone2("ClavicleR");
		ShoulderBone = FindBone2("RacketVisible", must_exist: false);
		ThrowAltAction = FindBone2("RacketMirrored");
		if (ThrowAltAction != null)
		{
			TagDescendants(ThrowAltAction.bone);
		}
		TipBone = FindBone2("ArmTwist0L", must_exist: false);
		GripBone = FindBone2("ArmTwist1L", must_exist: false);
		TipRootBone = FindBone2("ArmTwist0R", must_exist: false);
		NeckBone = FindBone2("ArmTwist1R", must_exist: false);
		HeadBone = FindBone2("UpperArmL", must_exist: false);
		HeadRootBone = FindBone2("UpperArmR", must_exist: false);
		bool must_exist = FullBodyIk != null;
		ImpactBone = FindBone2("SweetSpot", must_exist);
		AnchorNode = FindBone2("OffHandRegular", must_exist);
		MidNode = FindBone2("OffHandAlternate", must_exist);
		CrouchAction = FindBone2("HandCenterL", must_exist);
		CrouchAltAction = FindBone2("HandCenterR", must_exist);
		if (AnimContext != null)
		{
			// Rest values are recorded once per model: the racket's local position and rotation,
			// both clavicle local positions, and the pelvis local position with its world
			// rotation.
			HandPosition = AnimContext.bone.localPosition;
			Rotation = AnimContext.bone.localRotation;
			TagDescendants(AnimContext.bone);
		}
		if (SpineBone != null)
		{
			HandDirection = SpineBone.bone.localPosition;
		}
		if (ChestBone != null)
		{
			HandUp = ChestBone.bone.localPosition;
		}
		FootState.Offset = HandBone.bone.localPosition;
		FootState.Rotation = HandBone.bone.rotation;
		DisableUnanimatedBones();
		// Head axes are clamped to −3..3; their sign is kept here, and the absolute value picks
		// the vector component when head scale is applied. HandUpAxis is clamped to 0..2.
		PitchAxis = Mathf.Clamp(CGameTe.ModelsIni.enb(ModelName, "HeadAxisWorldX", -3), -3, 3);
		RollAxis = Mathf.Clamp(CGameTe.ModelsIni.enb(ModelName, "HeadAxisWorldY", 1), -3, 3);
		YawAxis = Mathf.Clamp(CGameTe.ModelsIni.enb(ModelName, "HeadAxisWorldZ", 2), -3, 3);
		HandAxisIndex = Mathf.Clamp(CGameTe.ModelsIni.enb(ModelName, "HandUpAxis", 1), 0, 2);
		HandOffset = ConfigStore.eca(CGameTe.ModelsIni.emz(ModelName, "HandCenter", "-10 4 0"));
		Lag = new Fixed(CGameTe.ModelsIni.emz(ModelName, "HandBounceScale", "1"));
		FixedMath.MotionCurve mirrorAxis = (FixedMath.MotionCurve)CGameTe.ModelsIni.enb(ModelName, "RacketMirrorAxis", 3);
		// Three left/right pairs share the RacketMirrorAxis curve (default 3). Only the racket
		// pair is flagged as mirrored, which decides how MirrorHands and ApplyMirrorPose treat it.
		MirrorAnimations = new CMirrorAnimation[3]
		{
			new CMirrorAnimation
			{
				Source = AnimContext,
				Target = ThrowAltAction,
				IsMirrored = true,
				Curve = mirrorAxis
			},
			new CMirrorAnimation
			{
				Source = TipBone,
				Target = TipRootBone,
				Curve = mirrorAxis
			},
			new CMirrorAnimation
			{
				Source = GripBone,
				Target = NeckBone,
				Curve = mirrorAxis
			}
		};
	}

	/// <summary>
	/// Only pairs with a source that are flagged as mirrored move children, so only the racket pair
	/// is handled. When HasNoHand holds, children go from source to target; otherwise they go back.
	/// </summary>
	internal void MirrorHands(bool resetOnEnd)
	{
		for (int i = 0; i < MirrorAnimations.Length; i++)
		{
			CMirrorAnimation mirror = MirrorAnimations[i];
			if (!(mirror.Source == null) && mirror.IsMirrored)
			{
				Transform from;
				Transform to;
				if (HasNoHand())
				{
					from = mirror.Source.bone;
					to = mirror.Target.bone;
				}
				else
				{
					from = mirror.Target.bone;
					to = mirror.Source.bone;
				}
				// Iterates backward because each SetParent removes the child from the bone it is
				// leaving, which would shift forward indices. Each moved child's local position is
				// mirrored along the pair's curve.
				for (int childIndex = from.childCount - 1; childIndex >= 0; childIndex--)
				{
					Transform child = from.GetChild(childIndex);
					child.SetParent(to, worldPositionStays: false);
					child.localPosition = FixedMath.dcf(child.localPosition, mirror.Curve);
				}
			}
		}
		RunBoneRoutines(resetOnEnd);
	}

	internal void RunBoneRoutines(bool resetOnEnd)
	{
		// Two MirrorRoutine coroutines are queued through ConfigStore.dyu, first with false and
		// then with true, both receiving resetOnEnd.
		ConfigStore.dyu(MirrorRoutine(false, resetOnEnd));
		ConfigStore.dyu(MirrorRoutine(true, resetOnEnd));
	}

	internal void ApplyMirrorPose()
	{
		// For females with blend shapes, the racket's local position is remapped (x, y, z) → (−z,
		// −x, y), so (1, 2, 3) becomes (−3, −1, 2), and BaseRotation is applied before its local
		// rotation.
		if (Profile.Female && isLocked)
		{
			Transform racket = AnimContext.bone;
			Vector3 racketPosition = racket.localPosition;
			racket.localPosition = new Vector3(0f - racketPosition.z, 0f - racketPosition.x, racketPosition.y);
			racket.localRotation = BaseRotation * racket.localRotation;
		}
		if (WristBone != null)
		{
			AnimContext.bone.localPosition += WristBone.bone.localPosition;
		}
		// Pose copying happens only when HasNoHand holds.
		if (!HasNoHand())
		{
			return;
		}
		for (int i = 0; i < MirrorAnimations.Length; i++)
		{
			CMirrorAnimation mirror = MirrorAnimations[i];
			if (!(mirror.Source == null))
			{
				// The source's mirrored pose is captured before anything is written. That lets
				// unflagged pairs swap sides: the source takes the target's mirrored pose, then
				// the target takes the saved one. The flagged racket pair only copies source to
				// target.
				Quaternion mirroredRotation = FixedMath.dce(mirror.Source.bone.localRotation, mirror.Curve);
				Vector3 mirroredPosition = FixedMath.dcf(mirror.Source.bone.localPosition, mirror.Curve);
				if (!mirror.IsMirrored)
				{
					mirror.Source.bone.localRotation = FixedMath.dce(mirror.Target.bone.localRotation, mirror.Curve);
					mirror.Source.bone.localPosition = FixedMath.dcf(mirror.Target.bone.localPosition, mirror.Curve);
				}
				mirror.Target.bone.localRotation = mirroredRotation;
				mirror.Target.bone.localPosition = mirroredPosition;
			}
		}
	}

	/// <summary>
	/// With blend shapes, the racket scale is reset to one before bone scales are applied, and the
	/// mirrored racket then copies the result.
	/// </summary>
	internal void ResetRacketScale()
	{
		if (isLocked)
		{
			AnimContext.bone.localScale = Vector3.one;
		}
		ApplyBoneScales();
		if (isLocked)
		{
			ThrowAltAction.bone.localScale = AnimContext.bone.localScale;
		}
	}

	internal void ResetSoulState(bool force = false)
	{
		// Modifiers[0] is zeroed for every role except fdq, which is zeroed only once the match
		// status reaches B.
		if (Profile.Soul == PlayerRole.fdq)
		{
			if (MatchState2.ieg >= MatchState2.EStatus.B)
			{
				Modifiers[0] = Fixed.dda(0);
			}
		}
		else
		{
			Modifiers[0] = Fixed.dda(0);
		}
	}

	internal void SetGrunt()
	{
		// A grunt of "0" means none and clears CommandName. Otherwise the name is the gender
		// prefix plus the grunt, for example "Grunt-Female_" + grunt.
		CommandName = ((!(Bank.Grunt == "0")) ? (GruntPrefix(Profile.Female) + Bank.Grunt) : null);
	}

	internal static string GruntPrefix(bool female)
	{
		return "Grunt-" + (female ? "Female" : "Male") + "_";
	}

	/// <summary>
	/// The limb base is floored at FixedFactory.him and compared with StaminaMax to choose one of
	/// two formulas. RecalculateSkills caps Charge with this value, so StaminaMax must be set
	/// before calling it.
	/// </summary>
	internal Fixed ComputeMaxEnergy()
	{
		Fixed limbBase = FixedMath.Max(FixedFactory.him, GetLimbBase(SkillKind.fsp));
		if (Fixed.ddv(limbBase, StaminaMax))
		{
			return FixedMath.dbw(FixedFactory.hin, BoneLimit, Fixed.ddp(Fixed.del(1, limbBase), Fixed.del(1, StaminaMax)));
		}
		return Fixed.ddn(Fixed.ddo(BoneLimit, Fixed.ddi(Fixed.del(1, Fixed.ddj(StaminaMax, limbBase)), Fixed.del(1, Fixed.ddp(Fixed.ddj(StaminaMax, limbBase), StaminaMax)))), 1);
	}

	/// <summary>
	/// Rebuilds the 42 attributes from BaseAttributes in a fixed order: form, efficiency weight,
	/// surface (outside Te mode), then walk malus and XP boost (skipped on the initial pass). Each
	/// pass touches only unlocked slots, and skills flagged in ExtraVarianceSkills get half the
	/// form, malus and boost effect.
	/// </summary>
	internal void RecalculateSkills(bool recompute = true, bool initial = false)
	{
		if (Fixed.deg(Form, 0))
		{
			if (Fixed.dee(Form, 1))
			{
				Fixed halfForm = Fixed.dek(Fixed.ddk(Form, 1), 2);
				for (int i = 0; i < 42; i++)
				{
					if (TournamentScheduler.SlotUnlocked[i])
					{
						Attributes[i] = Fixed.ddo(BaseAttributes[i], CPlayerBnk.ExtraVarianceSkills[i] ? halfForm : Form);
					}
				}
			}
			else
			{
				Fixed gain = Fixed.ddl(Form, 1);
				Fixed halfGain = Fixed.dek(gain, 2);
				for (int j = 0; j < 42; j++)
				{
					if (TournamentScheduler.SlotUnlocked[j])
					{
						Fixed factor = (CPlayerBnk.ExtraVarianceSkills[j] ? halfGain : gain);
						Attributes[j] = Fixed.ddi(BaseAttributes[j], Fixed.ddo(FixedMath.Max(FixedFactory.hiq, Fixed.del(100, BaseAttributes[j])), factor));
					}
				}
			}
		}
		else
		{
			// When Form fails the first test (SaveBaseline sets it to −1), attributes are simply
			// reset to their baseline.
			for (int k = 0; k < 42; k++)
			{
				if (TournamentScheduler.SlotUnlocked[k])
				{
					Attributes[k] = BaseAttributes[k];
				}
			}
		}
		// The penalty here is weighted by eaa, which SaveBaseline sets to FixedFactory.hin and
		// Load may replace with a coach efficiency.
		Fixed weight = Fixed.del(1, eaa);
		for (int l = 0; l < 42; l++)
		{
			if (TournamentScheduler.SlotUnlocked[l])
			{
				Fixed penalty = Fixed.ddo(Fixed.ddo(Attributes[l], weight), ServeWeights[l]);
				Attributes[l] = Fixed.ddj(Attributes[l], penalty);
			}
		}
		if (!CGame.TeEnabled)
		{
			// The court's surface skill attribute is used, blended toward its neighbour by the
			// lean when the lean passes Fixed.ddc. The neighbour is one index down for a lean
			// below 0 and one up otherwise.
			Fixed offset = Court.SurfaceSkillLean;
			weight = Attributes[Court.SurfaceSkill];
			if (Fixed.ddc(offset))
			{
				int step = (Fixed.ded(offset, 0) ? (-1) : 1);
				weight = FixedMath.dbw(weight, Attributes[Court.SurfaceSkill + step], FixedMath.dbi(offset));
			}
			weight = FixedMath.dbr(Fixed.del(1, Fixed.dek(FixedMath.Min(Fixed.dda(100), weight), 100)), FixedFactory.dey(BaseSpeed));
			weight = Fixed.ddo(weight, SurfaceLowering);
			for (int m = 0; m < 42; m++)
			{
				if (TournamentScheduler.SlotUnlocked[m])
				{
					Fixed penalty = Fixed.ddo(Fixed.ddo(Attributes[m], weight), BackhandWeights[m]);
					Attributes[m] = Fixed.ddj(Attributes[m], penalty);
				}
			}
		}
		if (!initial)
		{
			Fixed malus = FixedMath.dbj(Fixed.ddo(WalkSpeed, FixedFactory.hio), FixedFactory.him, FixedFactory.dey(BlendMedium));
			Fixed halfMalus = Fixed.dek(malus, 2);
			for (int n = 0; n < 42; n++)
			{
				if (TournamentScheduler.SlotUnlocked[n])
				{
					Fixed penalty = Fixed.ddo(Attributes[n], CPlayerBnk.ExtraVarianceSkills[n] ? halfMalus : malus);
					Attributes[n] = Fixed.ddj(Attributes[n], penalty);
				}
			}
			ApplyXpBoost();
		}
		// StaminaMax is recomputed first because ComputeMaxEnergy reads it when capping Charge.
		// Stamina is capped by the court limit.
		StaminaMax = FixedMath.dbw(FixedFactory.dey(80), FixedFactory.dey(FrictionDamp), GetLimbBase(SkillKind.fsl));
		Charge = FixedMath.Min(Charge, ComputeMaxEnergy());
		Stamina = FixedMath.Min(Stamina, GetMinCourtLimit());
		if (!initial)
		{
			SettingsSection.emh("MaxEnergyLimit", StaminaMax.dde(), ConfigStore.Config);
		}
		if (recompute)
		{
			RecomputeSimulation();
		}
	}

	internal void ApplyXpBoost()
	{
		// Each unlocked attribute gains max(hiq, 100 − attribute) times the boost, halved for
		// extra-variance skills. Nothing changes unless the boost passes the Fixed.def test
		// against 0.
		if (Fixed.def(XpBoostBase, 0))
		{
			Fixed halfBoost = Fixed.dek(XpBoostBase, 2);
			for (int i = 0; i < 42; i++)
			{
				if (TournamentScheduler.SlotUnlocked[i])
				{
					Fixed boost = ((!CPlayerBnk.ExtraVarianceSkills[i]) ? XpBoostBase : halfBoost);
					Attributes[i] = Fixed.ddi(Attributes[i], Fixed.ddo(FixedMath.Max(FixedFactory.hiq, Fixed.del(100, Attributes[i])), boost));
				}
			}
		}
	}

	/// <summary>
	/// Must run after Attributes are loaded: it copies them as the baseline for RecalculateSkills.
	/// It also resets eaa, AbilityUsed, Form and LockTime, which is derived from attributes 19, 21
	/// and 34 and floored at 1.
	/// </summary>
	internal void SaveBaseline()
	{
		for (int i = 0; i < 42; i++)
		{
			BaseAttributes[i] = Attributes[i];
		}
		eaa = FixedFactory.hin;
		AbilityUsed = false;
		SideSpeed = Fixed.deh(-5, Fixed.dem(1, Fixed.ddo(Modifiers[9], FixedFactory.hio)));
		Form = Fixed.dda(-1);
		SetGrunt();
		LockTime = BaseLockTime;
		LockTime = FixedMath.Max(FixedFactory.dey(1), Fixed.ddi(LockTime, Fixed.dek(Fixed.ddo(Fixed.ddj(Fixed.dek(Fixed.ddi(Attributes[19], Attributes[21]), 2), Attributes[34]), FixedFactory.dey(ShortRange)), 20)));
		ImportStrategy(Bank.Strategy, rbSetGlobalArray: true);
		SetCoachingBonus(AbilityKind.fok, 100);
		StateIndex = Attributes[31].dcm();
	}

	/// <summary>
	/// ProHeight and ProWeight are written from Height and Weight first. Attributes come from
	/// Bank.Skill, and in Te mode slots 37–41 are set to 100 for fdp players or outside qualifiers.
	/// Modifiers 0–37 come from Bank.Talent.
	/// </summary>
	internal void Load(string tag, bool want_new_value = false)
	{
		ConfigStore.Config.eni(tag, "ProHeight", ConfigStore.Config.end(tag, "Height", 185.0));
		ConfigStore.Config.eni(tag, "ProWeight", ConfigStore.Config.end(tag, "Weight", 85.0));
		Bank.Load(tag, true);
		Profile.Load(tag);
		if (Profile.Soul == PlayerRole.fdq)
		{
			Profile.AutoPos = AutoPosition.fdl;
		}
		for (int i = 0; i < 42; i++)
		{
			Attributes[i] = Fixed.dcu(Bank.Skill[i]);
		}
		if (CGame.TeEnabled && (Profile.Soul == PlayerRole.fdp || CGame.WorldTour.CurrentState != TournamentScheduler.EntryType.Qualifier))
		{
			for (int j = 37; j <= 41; j++)
			{
				Attributes[j] = Fixed.dda(100);
			}
		}
		for (int k = 0; k < 38; k++)
		{
			Modifiers[k] = Fixed.dcu(Bank.Talent[k]);
		}
		// want_new_value round-trips values through bytes. Bank.Skill keeps half steps, so a byte
		// of 141 is stored as 70.5. A talent byte of 255 becomes −1.
		if (want_new_value)
		{
			for (int l = 0; l < 42; l++)
			{
				byte skillValue = (byte)Fixed.ddb(Fixed.ddi(Fixed.dei(Attributes[l], 2), FixedFactory.hiq));
				Bank.Skill[l] = skillValue * 0.5f;
				Attributes[l] = Fixed.ddn(FixedFactory.dew(skillValue), 1);
			}
			for (int m = 0; m < 38; m++)
			{
				byte talentValue = (byte)Fixed.ddb(Fixed.dem(Modifiers[m].dcm(), FixedFactory.hio));
				if (talentValue == byte.MaxValue)
				{
					Modifiers[m] = Fixed.dda(-1);
				}
				else
				{
					Modifiers[m] = Fixed.dda(talentValue);
				}
			}
		}
		SaveBaseline();
		// With a tour player index, birth and rank data and attribute 34 (both current and
		// baseline) come from the world tour. A human competitor takes its zone efficiency. When
		// not selected for its team, SideSpeed is reduced by (25 − bonus) · 4 / 100, so a bonus of
		// 20 removes 0.2 after the deh step.
		if (Court.IsSoundOn && Bank.TourNum != -1)
		{
			CPlayerBnk bnk = CGame.WorldTour.GetPlayerBank(Bank.TourNum);
			ArrayUtil.ckn(Bank.BirthAndCareerDates, bnk.BirthAndCareerDates, 0);
			Bank.RankPerYear = bnk.RankPerYear;
			Bank.NameSplitIndex = bnk.NameSplitIndex;
			Attributes[34] = (BaseAttributes[34] = Fixed.dcu(CGame.WorldTour.ComputeHomeAdvantage(bnk.TourNum)));
			Competitor competitor = CGame.WorldTour.GetPlayer(Bank.TourNum);
			if (competitor.Human)
			{
				CoachState.PlayerState state = CGame.WorldTour.GetZoneCell(competitor);
				eaa = Fixed.dcu(state.GetEfficiency());
				AbilityUsed = true;
				if (!CGame.WorldTour.Teams[competitor.Reserved].IsSelected(Bank.TourNum))
				{
					float bonus = CGame.WorldTour.GetEquipmentBonus(bnk, CoachGrade.exv, TournamentScheduler.ArrayFactory.Closed);
					SideSpeed = Fixed.ddj(SideSpeed, Fixed.deh(-5, Fixed.dcu((25f - bonus) * 4f * 0.01f)));
				}
			}
		}
		else
		{
			Bank.TourNum = -1;
		}
		UpdateLevelPhase();
		LevelFactor = Fixed.dek(new Fixed((int)Profile.fei), MaxSpeed);
		Boost = Fixed.dcu(Profile.fek);
		DefenseStat = Fixed.dcu(Profile.PrecisionScale);
		ReloadRequested = ConfigStore.Config.ena(tag, "NoAltAcc");
		if (!Court.IsSoundOn)
		{
			ResetSoulState();
		}
		else if (ConfigStore.Config.ena("WT_FormOfDay", "Active"))
		{
			if (Profile.Soul != PlayerRole.fdp || ConfigStore.Config.ena("WT_FormOfDay", "ApplyOnHuman"))
			{
				Form = new Fixed(ConfigStore.Config.emz(tag, "FormOfDay", "1"));
				Fixed blend = new Fixed(ConfigStore.Config.emz("WT_FormOfDay", "BlendRandom", "0"));
				Fixed formMax = new Fixed(ConfigStore.Config.emz("WT_FormOfDay", Fixed.ded(Form, 1) ? "BadMax" : "GoodMax", "0"));
				Fixed formAverage = new Fixed(ConfigStore.Config.emz("WT_FormOfDay", Fixed.ded(Form, 1) ? "BadAverage" : "GoodAverage", "0"));
				Fixed randomForm = CGameTe.RandomStep(Fixed.ddc(formMax) ? formMax : FixedFactory.dey(ShortRange), formAverage);
				Form = FixedMath.dbw(Form, Fixed.dem(1, randomForm), blend);
			}
		}
		// Trial mode sets fixed animation names for slots 0, 1, 2, 3 and 5. For fdq players past
		// slot 0, the choice depends on Modifiers[31], and slot 1 may be "03" or "04".
		if (GameSettings.m_Trial)
		{
			if (Profile.Soul == PlayerRole.fdq && CourtSlot > 0)
			{
				if (Fixed.ddu(Modifiers[31], 0))
				{
					Bank.AnimationNames[0] = "03";
					Bank.AnimationNames[1] = (3 + CGameTe.RandomInt(2)).ToString("D2");
					Bank.AnimationNames[2] = "02";
					Bank.AnimationNames[5] = "08";
					Bank.AnimationNames[3] = "03";
				}
				else
				{
					Bank.AnimationNames[0] = "01";
					Bank.AnimationNames[1] = "09";
					Bank.AnimationNames[2] = "03";
					Bank.AnimationNames[5] = "09";
					Bank.AnimationNames[3] = "01";
				}
			}
			else
			{
				Bank.AnimationNames[0] = "02";
				Bank.AnimationNames[1] = "02";
				Bank.AnimationNames[2] = "02";
				Bank.AnimationNames[5] = "05";
				Bank.AnimationNames[3] = "02";
			}
		}
		CursorPose.x = (CursorPose.y = Fixed.dda(0));
		Heading = Fixed.dda(0);
		BlendStart = (BlendEnd = 0f);
		RunSpeed = (XpBoostBase = Fixed.dda(0));
		// The initial pass skips the malus, the XP boost and the MaxEnergyLimit write, and does
		// not recompute the simulation.
		RecalculateSkills(recompute: false, initial: true);
		int unlockedCount = 0;
		for (int n = 0; n < 42; n++)
		{
			if (TournamentScheduler.SlotUnlocked[n])
			{
				RunSpeed = Fixed.ddi(RunSpeed, Fixed.del(100, Attributes[n]));
				unlockedCount++;
			}
		}
		// RunSpeed becomes the average of Fixed.del(100, attribute) over unlocked slots. It stays
		// zero when none are unlocked, which avoids a division by zero.
		if (unlockedCount > 0)
		{
			RunSpeed = Fixed.dek(RunSpeed, unlockedCount);
		}
	}

	/// <summary>
	/// Opens the per-slot section ("InGame_p1" for slot 0) and seeds it with the injury number,
	/// names, XP bonus and starting coaching malus. Stamina and Charge start at 1, and WalkSpeed
	/// starts from SideSpeed as set by Load.
	/// </summary>
	internal void InitInGameState()
	{
		string sectionName = $"InGame_p{CourtSlot + 1:D}";
		SettingsSection = ConfigStore.Config.emr(Localizer.dlr(sectionName), true, true);
		SettingsSection.iys = true;
		SettingsSection.emh("InjuryNum", -1.0, ConfigStore.Config);
		SettingsSection.emg("NameS", Bank.cls, ConfigStore.Config);
		SettingsSection.emg("NameVS", Bank.clt, ConfigStore.Config);
		XpBoostBase = Fixed.dda(StateCount = 0);
		Stamina = Fixed.dda(1);
		Charge = Fixed.dda(1);
		LockOffset = Fixed.dda(0);
		if (!Court.IsArmed)
		{
			dzy = Fixed.dda(0);
		}
		// Bonus uses AnimOffset only when Feminize holds and the player is female; otherwise it is
		// FixedFactory.him.
		Bonus = ((Feminize() && Profile.Female) ? FixedFactory.dey(AnimOffset) : FixedFactory.him);
		GroundLevel = Fixed.dda(-1000);
		Ability = AbilityKind.bi;
		AbilityActive = false;
		BackSpeed = Fixed.dda(0);
		WalkSpeed = SideSpeed;
		SettingsSection.emh("XpBoostBonus", RunSpeed.dde(), ConfigStore.Config);
		SettingsSection.emh("CoachingMalusStart", SideSpeed.dde(), ConfigStore.Config);
		if (ShadowObject != null)
		{
			ShadowObject.SetActive(active: false);
		}
		Actor.ResetState();
		AuxSettings.ResetState();
	}

	internal void RefreshRivalState()
	{
		// The opponent index is 1 − CourtSlot % 2, so slots 0 and 2 look at player 1. When that
		// side's flag is off and its hand passes the ded test against 0, attribute 31 and its
		// baseline are both adjusted by ShortRange.
		if (!Court.FlagsPerPlayer[1 - CourtSlot % 2] && Fixed.ded(Court.Players[1 - CourtSlot % 2].Modifiers[FrictionDamp], 0))
		{
			Attributes[31] = Fixed.ddl(Attributes[31], ShortRange);
			BaseAttributes[31] = Fixed.ddl(BaseAttributes[31], ShortRange);
		}
		WasAirborne = false;
		// Visits every player on the opposite side (slot 0 checks 1 and 3). WasAirborne is set if
		// any of them is an fdq player with level 3 or higher.
		for (int i = 1 - CourtSlot % 2; i < 4; i += 2)
		{
			PlayerController rival = Court.Players[i];
			if (rival.Profile.Soul == PlayerRole.fdq && rival.Profile.Level >= 3)
			{
				WasAirborne = true;
			}
		}
	}
}
