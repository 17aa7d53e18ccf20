// Targets/Players/Sources/Game/CCtrlHuman.cs
using UnityEngine;

internal partial class PlayerController : SkinMeshRig
{
	/// <summary>
	/// Tries up to three sources for the mask and returns the first that loads, or null. The first
	/// is the name stored under maskName in targetSection, joined to basePath with eit. Next comes
	/// basePath with "_" + maskName passed through eis. Last, a suffix from ResolveConfigValue is
	/// joined to that second path. A texture that loads but does not fit the base size is still
	/// returned.
	/// </summary>
	private Texture2D LoadMaskTexture(Texture2D baseTexture, string basePath, string maskName, ref bool ownsTexture, ref SOutfitCfg outfit, IniFile ini, IniFile.CSection section, IniFile.CSection targetSection)
	{
		Texture2D result = null;
		string path = null;
		if (targetSection != null)
		{
			string targetName = targetSection.elz(maskName, (string)null, true);
			if (targetName != null)
			{
				path = FileUtil.eit(basePath, targetName);
				result = FileUtil.ehd(path, false, false, false, false);
				// ownsTexture is read from FileUtil.ixv right after the ehd call, so it describes
				// this load; a later load in the fallback overwrites it.
				ownsTexture = FileUtil.ixv;
				if (result == null)
				{
					Debug.LogWarningFormat("Warning: cannot find target texture '{0}' for '{1}' + '{2}'\n", new object[3]
					{
						path,
						basePath,
						maskName
					});
				}
			}
		}
		// The fallback runs in three cases: targetSection is null, it has no maskName entry, or
		// the texture it names failed to load.
		if (result == null)
		{
			path = FileUtil.eis(basePath, "_" + maskName);
			result = FileUtil.ehd(path, false, false, false, false);
			ownsTexture = FileUtil.ixv;
			if (result == null)
			{
				// outfitKey is a local copy passed by ref, so whatever ResolveConfigValue writes
				// back never reaches outfit.Key.
				string outfitKey = outfit.Key;
				if (ResolveConfigValue(out var suffix, ref outfitKey, section.elz(maskName, (string)null, true), Layer.None, null, null))
				{
					// The suffix is joined to the "_" + maskName path built just above, not to
					// basePath.
					path = FileUtil.eit(path, suffix);
					result = FileUtil.ehd(path, false, false, false, false);
					if (result != null)
					{
						ownsTexture = FileUtil.ixv;
					}
					else
					{
						Debug.LogWarningFormat("Can't find {0} '{1}' from '{2}->[{3}]", new object[4]
						{
							maskName,
							path,
							ini.hai,
							section.lu
						});
					}
				}
			}
		}
		// Warns only when, in some dimension, neither size divides the other. A base width of 512
		// with a mask of 256 passes because 512 % 256 == 0. A mask of 384 warns: 384 % 512 is 384
		// and 512 % 384 is 128.
		if (result != null && ((result.width % baseTexture.width != 0 && baseTexture.width % result.width != 0) || (result.height % baseTexture.height != 0 && baseTexture.height % result.height != 0)))
		{
			Debug.LogWarningFormat("Warning: sizes of texture and {6} don't match ({0:g}x{1:g} vs {2:g}x{3:g} for '{4} with mask {5}')\n", new object[7]
			{
				baseTexture.width,
				baseTexture.height,
				result.width,
				result.height,
				basePath,
				path,
				maskName
			});
		}
		return result;
	}

	/// <summary>
	/// Loads the normal-map variants, copies the shape weights into BlendJobs, schedules the
	/// parallel job and returns BlendJobs for the caller to finish. Output is a new TempJob array
	/// on each call. Returns null and schedules nothing when playerDesc is missing.
	/// </summary>
	internal CBlendNormalJobManager PrepareBlend(IniFile.CSection section, MaterialEntry material)
	{
		if (playerDesc == null)
		{
			Debug.LogWarning("Can't find PlayerDesc");
			return null;
		}
		BlendJobs.Result = material.Normal;
		int count = NormalSuffixes.Length;
		string folder = section.elz("Path", string.Empty, true);
		// Weights is allocated once with the Persistent allocator and reused on later calls.
		if (!BlendJobs.Job.Weights.IsCreated)
		{
			BlendJobs.Job.Weights = new Unity.Collections.NativeArray<float>(3, Unity.Collections.Allocator.Persistent);
		}
		Unity.Collections.NativeArray<float> weights = BlendJobs.Job.Weights;
		// The loop covers the three weight slots and scales each shape weight by 0.01, so a weight
		// of 50 becomes 0.5.
		for (int i = 0; i < weights.Length; i++)
		{
			weights[i] = playerDesc.GetShapeWeight((CPlayerDesc.ShapeSlot)i) * 0.01f;
		}
		for (int i = 0; i < count; i++)
		{
			// A slot whose weight is zero or less is not loaded. The last suffix index is always
			// loaded, whatever its weight.
			if (i != count - 1 && !(weights[i] > 0f))
			{
				continue;
			}
			string normalPath = section.elz("Normal" + NormalSuffixes[i], (string)null, true);
			// With no config entry for this suffix, the slot's weight is zeroed and nothing is
			// loaded for it.
			if (normalPath == null)
			{
				weights[i] = 0f;
				continue;
			}
			normalPath = "Players/Textures/" + folder + normalPath;
			BlendJobs.Textures[i] = FileUtil.ehd(normalPath, true, false, false, true);
			BlendJobs.OwnsTextures[i] = FileUtil.ixv;
			// GetRawTextureData<Color32> needs 4-byte RGBA pixels, so any other format is first
			// converted to RGBA32 through ConfigStore.eat.
			if (BlendJobs.Textures[i].format != TextureFormat.RGBA32)
			{
				BlendJobs.Textures[i] = ConfigStore.eat(BlendJobs.Textures[i], TextureFormat.RGBA32, false, false, true);
			}
			Unity.Collections.NativeArray<Color32> rawTextureData = BlendJobs.Textures[i].GetRawTextureData<Color32>();
			// Each slot's pixel data goes into its own job field: Muscular to BaseColors, Skinny
			// to ShadowColors, Fat to NormalColors, and the Count value to SourceColors.
			switch ((CPlayerDesc.ShapeSlot)i)
			{
			case CPlayerDesc.ShapeSlot.Muscular:
				BlendJobs.Job.BaseColors = rawTextureData;
				break;
			case CPlayerDesc.ShapeSlot.Skinny:
				BlendJobs.Job.ShadowColors = rawTextureData;
				break;
			case CPlayerDesc.ShapeSlot.Fat:
				BlendJobs.Job.NormalColors = rawTextureData;
				break;
			case CPlayerDesc.ShapeSlot.Count:
				BlendJobs.Job.SourceColors = rawTextureData;
				break;
			}
		}
		BlendJobs.Job.Width = material.Normal.width;
		BlendJobs.Job.Height = material.Normal.height;
		BlendJobs.Job.Output = new Unity.Collections.NativeArray<Color32>(ConfigStore.eao(material.Normal), Unity.Collections.Allocator.TempJob);
		BlendJobs.ScheduleParallel();
		return BlendJobs;
	}

	/// <summary>
	/// GetCeilingLimit and GetFloorLimit use the same two operands, the ddn of HeadingLimit and
	/// deh(30, Scale2). They differ only in joining them with ddi or ddj.
	/// </summary>
	internal Fixed GetCeilingLimit()
	{
		return Fixed.ddi(Fixed.ddn(HeadingLimit), Fixed.deh(30, Scale2));
	}

	internal Fixed GetFloorLimit()
	{
		return Fixed.ddj(Fixed.ddn(HeadingLimit), Fixed.deh(30, Scale2));
	}

	/// <summary>
	/// extra is added to 150 before scaling, so GetWallLimit(20) returns deh(170, Scale2).
	/// </summary>
	internal Fixed GetWallLimit(int extra = 0)
	{
		return Fixed.deh(150 + extra, Scale2);
	}

	/// <summary>
	/// near starts at BasePosition and moves only when Profile.Tiredness is set and ddc(LockOffset)
	/// holds. far is always built from near with the constants 120 and 430, so it moves with near.
	/// </summary>
	internal void GetBounds(out Fixed near, out Fixed far)
	{
		near = BasePosition;
		if (Profile.Tiredness && Fixed.ddc(LockOffset))
		{
			Fixed offset = Fixed.ddo(LockOffset, FixedFactory.dey(15));
			offset = Fixed.ddi(offset, FixedMath.Max(FixedFactory.him, Fixed.ddm(Fixed.ddo(FixedFactory.dey(10), Fixed.ddj(FixedFactory.hiq, Charge)))));
			near = Fixed.ddo(near, Fixed.ddj(FixedFactory.hin, offset));
		}
		far = Fixed.ddi(Fixed.ddo(near, FixedFactory.dey(120)), FixedFactory.dey(430));
	}

	/// <summary>
	/// Runs only while SegIndex is positive, and nothing clamps the result: SegIndex 3 with amount
	/// 5 gives -2.
	/// </summary>
	internal void ReduceStun(int amount)
	{
		if (SegIndex > 0)
		{
			SegIndex -= amount;
		}
	}

	/// <summary>
	/// Phase is Level XOR (0x77 + CourtSlot). For Level 5 in slot 1 that is 5 ^ 120 = 125. Call it
	/// again after Level or CourtSlot changes.
	/// </summary>
	internal void UpdateLevelPhase()
	{
		Phase = Profile.Level ^ (0x77 + CourtSlot);
	}

	internal bool IsStyle(PlayStyle style)
	{
		return style == Bank.Style;
	}

	internal bool HasStatus(StatusFlags flag)
	{
		// Returns true if any bit of flag is set, so a flag with several bits needs only one of
		// them.
		return (Status & flag) != 0;
	}

	/// <summary>
	/// Decides from role, ball path and animation whether to pull back or push forward. It then
	/// snaps CursorPose.y and CursorPose.x to thresholds inside fixed bands, sets MoveFlags, and
	/// updates Cooldown2. A BounceSteps entry of -1 means no such bounce and gives a null step.
	/// </summary>
	internal void AutoPos(ref MoveFlags flags)
	{
		BallPhysics ball = Court.Ball2;
		bool pullBack = false;
		bool pushForward = false;
		Fixed extra = Fixed.dda(0);
		BallPhysics.PathStep firstBounce = ((ball.BounceSteps[0] != -1) ? ball.GetStep(ball.BounceSteps[0]) : null);
		BallPhysics.PathStep secondBounce = ((ball.BounceSteps[1] != -1) ? ball.GetStep(ball.BounceSteps[1]) : null);
		// When ActionState is nonzero, nothing changes: not flags, not the cursor, not Cooldown2.
		if (ActionState != 0)
		{
			return;
		}
		if (Profile.Soul == PlayerRole.fdq)
		{
			if (Fixed.ddv(PosY * Physics, Fixed.ddk(Anchor.y * Physics, 2u)) && Fixed.def(FixedMath.dbi(PosY), 150))
			{
				pullBack = true;
			}
			else if (Fixed.ddy(PosY * Physics, Fixed.ddl(Anchor.y * Physics, 2u)))
			{
				pushForward = true;
			}
		}
		else if (CurrentStep == -125)
		{
			if (secondBounce != null && Fixed.ddw(PosY * Physics, secondBounce.Pos.y * Physics) && FixedMath.dbl(PosY, secondBounce.Pos.y))
			{
				pullBack = true;
				extra = Fixed.dda(1);
			}
			else if (AtFinish)
			{
				pushForward = true;
				extra = Fixed.ddi(FixedFactory.dey(20), Fixed.ddo(Fixed.ddo(FixedFactory.dey(80), Attributes[16]), FixedFactory.hio));
			}
		}
		else if ((ball.BounceCount == 0 && firstBounce != null && Fixed.ddw(PosY * Physics, firstBounce.Pos.y * Physics)) || (ball.BounceCount != 0 && Fixed.ddw(PosY * Physics, ball.CourtMode)))
		{
			BallPhysics.PathStep landing = ball.GetStep(CurrentStep, true, true);
			Fixed landingDepth = landing.Pos.d;
			Fixed limit = GetFloorLimit();
			Fixed window = Fixed.deh(150, CGameTe.FrameTimeMs);
			bool beyondWall = false;
			// previousDepth falls back to landingDepth at step 0 with no offset, so step -1 is
			// never requested.
			Fixed previousDepth = ((ball.StepOffsetCounter > 0 || CurrentStep > 0) ? ball.GetStep(CurrentStep - 1, true, true).Pos.d : landingDepth);
			// In Mode ery the actor's current kind counts as the animation; otherwise AnimState
			// does. The same choice recurs below.
			AnimId anim = ((Mode == AnimState2.ery) ? Actor.CurrentKind : AnimState);
			if (anim == AnimId.bkd)
			{
				limit = Fixed.ddo(BackWallX, FixedFactory.dey(90));
				if (Fixed.ddw(landingDepth, BackWallX))
				{
					beyondWall = true;
				}
			}
			else if (anim == AnimId.ble)
			{
				limit = Fixed.ddo(ForehandOffset, FixedFactory.dey(90));
				if (Fixed.ddw(landingDepth, ForehandOffset))
				{
					beyondWall = true;
				}
			}
			else if (Fixed.deg(FixedMath.dbi(PosY), 1189))
			{
				limit = Fixed.ddo(limit, FixedFactory.dey(75));
			}
			// Any one of three tests makes pullBack true, and pullBack takes precedence over
			// beyondWall and the AutoPos check.
			if ((Fixed.ddv(previousDepth, Fixed.ddi(landingDepth, window)) && Fixed.ddx(previousDepth, limit)) || (ball.BounceCount != 0 && firstBounce != null && Fixed.ddw(landing.Pos.y * Physics, firstBounce.Pos.y * Physics)) || (ball.BounceCount == 0 && secondBounce != null && Fixed.ddw(landing.Pos.y * Physics, secondBounce.Pos.y * Physics)))
			{
				pullBack = true;
			}
			else if (beyondWall)
			{
				pushForward = true;
			}
			else if ((int)Profile.AutoPos >= 2)
			{
				Fixed ceiling = GetCeilingLimit();
				window = Fixed.deh(75, CGameTe.FrameTimeMs);
				if (Fixed.ddx(Fixed.ddi(previousDepth, window), landingDepth) || (Fixed.ddv(landingDepth, ceiling) && (anim != AnimId.bkd && anim != AnimId.ble || Fixed.ddv(landingDepth, Fixed.ddo(limit, FixedFactory.dey(105))))))
				{
					pushForward = true;
				}
			}
		}
		else if (ball.BounceCount == 0 && firstBounce != null && Fixed.ddx(PosY * Physics, firstBounce.Pos.y * Physics))
		{
			Fixed depth = ball.GetStep(CurrentStep, true).Pos.d;
			Fixed wallX = (((Mode == AnimState2.ery) ? Actor.CurrentKind : AnimState) == AnimId.ble) ? ForehandOffset : BackWallX;
			if (Fixed.ddw(depth, Fixed.ddo(wallX, FixedFactory.dey(98))))
			{
				pushForward = true;
				extra = Fixed.ddo(Fixed.ddo(FixedFactory.dey(50), Attributes[16]), FixedFactory.hio);
			}
		}
		// For every role except fdq, this test cancels pullBack whatever was decided above.
		if (Profile.Soul != PlayerRole.fdq && Fixed.dee(PosY * Physics, 150))
		{
			pullBack = false;
		}
		// The threshold comes from AnchorOffsets indexed by Profile.AutoPos, plus extra, which
		// stays 0 unless a branch above set it.
		Fixed threshold = Fixed.ddi(AnchorOffsets[(int)Profile.AutoPos], extra);
		if (pullBack)
		{
			// The cursor is snapped only while it lies in a band 45 wide next to the threshold;
			// outside that band it is left alone.
			if (Fixed.ddw(CursorPose.y * Physics, Fixed.ddf(threshold)) && Fixed.ddx(CursorPose.y * Physics, Fixed.ddo(threshold, FixedFactory.dey(45))))
			{
				CursorPose.y = Fixed.ddf(threshold) * Physics;
				flags |= MoveFlags.esh;
			}
		}
		else if (pushForward)
		{
			if (Fixed.ddw(CursorPose.y * Physics, Fixed.ddo(Fixed.ddf(threshold), FixedFactory.dey(45))) && Fixed.ddx(CursorPose.y * Physics, threshold))
			{
				CursorPose.y = threshold * Physics;
				flags |= MoveFlags.esh;
			}
		}
		else if (Profile.Soul == PlayerRole.fdq && Fixed.ddy(FixedMath.dbi(CursorPose.y), threshold))
		{
			PosY = Anchor.y;
			CursorPose.y = Fixed.dda(0);
		}
		FixedVector target = Anchor;
		// The threshold is reused for the x axis, now taken from BodyHeightsLimit.
		threshold = BodyHeightsLimit[(int)Profile.AutoPos];
		if (Profile.Soul == PlayerRole.fdp && ball.HeightLimitA * Physics > 0)
		{
			if (Fixed.ddx(PosY * Physics, ball.CourtMode * Physics))
			{
				target.x = ball.PositionX;
			}
			else if (secondBounce != null && Fixed.ddw(PosY * Physics, secondBounce.Pos.y * Physics))
			{
				target.x = secondBounce.Pos.x;
			}
		}
		Fixed minX;
		Fixed maxX;
		// The x range is a margin around centerX: 3 by default, 75 for fdq in bkp mode. When the
		// animation is bhx outside Mode ery, for roles other than fdq, the climb bounds are used
		// instead, and the sign of Physics picks which bound goes where.
		if (Mode == AnimState2.ery || AnimState != AnimId.bhx || Profile.Soul == PlayerRole.fdq)
		{
			Fixed centerX = target.x;
			Fixed margin = Fixed.dda(3);
			if (Profile.Soul != PlayerRole.fdq)
			{
				AnimId currentAnim = ((Mode == AnimState2.ery) ? Actor.CurrentKind : AnimState);
				centerX = Fixed.ddj(centerX, GetFrontPose(currentAnim).x * Physics);
			}
			else if (Court.ActionMode == global::ActionKind.bkp)
			{
				margin = FixedFactory.dey(75);
				if (Actor.CurrentKind != AnimId.bmt)
				{
					threshold = FixedFactory.dey(60);
				}
			}
			minX = Fixed.ddj(centerX, margin);
			maxX = Fixed.ddi(centerX, margin);
		}
		else if (Physics > 0)
		{
			minX = Fixed.ddj(target.x, ClimbMaxY);
			maxX = Fixed.ddj(target.x, ClimbMinY);
		}
		else
		{
			minX = Fixed.ddi(target.x, ClimbMinY);
			maxX = Fixed.ddi(target.x, ClimbMaxY);
		}
		// Outside the range, the cursor x is snapped with esg only inside a band 66 wide;
		// otherwise esj is set.
		if (Fixed.ddw(PosX, maxX))
		{
			if (Fixed.ddv(CursorPose.x, Fixed.ddf(threshold)) && Fixed.ddx(CursorPose.x, Fixed.ddo(threshold, FixedFactory.dey(66))))
			{
				CursorPose.x = Fixed.ddf(threshold);
				flags |= MoveFlags.esg;
			}
			else
			{
				flags |= MoveFlags.esj;
			}
		}
		else if (Fixed.ddx(PosX, minX))
		{
			if (Fixed.ddy(CursorPose.x, threshold) && Fixed.ddw(CursorPose.x, Fixed.ddo(Fixed.ddf(threshold), FixedFactory.dey(66))))
			{
				CursorPose.x = threshold;
				flags |= MoveFlags.esg;
			}
			else
			{
				flags |= MoveFlags.esj;
			}
		}
		else if (Court.ActionMode != global::ActionKind.bkp && Fixed.ddy(FixedMath.dbi(CursorPose.x), threshold))
		{
			if (Profile.Soul == PlayerRole.fdq)
			{
				PosX = target.x;
			}
			CursorPose.x = Fixed.dda(0);
		}
		// Cooldown2 gathers frame time while neither cursor component passes ddc, and is reset to
		// zero otherwise.
		if (!Fixed.ddc(CursorPose.x) && !Fixed.ddc(CursorPose.y))
		{
			Cooldown2 = Fixed.ddi(Cooldown2, CGameTe.FrameTimeMs);
		}
		else
		{
			Cooldown2 = Fixed.dda(0);
		}
	}

	/// <summary>
	/// Runs once per frame for this player. It updates BaseAngleA from CarryPower and BaseAngleB or
	/// BaseAngleC from Cooldown, then may move. Next it derives an input code, times how long that
	/// code has held, may call Racket, and advances the combo tracker.
	/// </summary>
	internal void UpdateInput(bool applyMovement = true)
	{
		BallPhysics ball = Court.Ball2;
		Fixed turnRate = Fixed.ddo(Fixed.ddp(new Fixed(720000), Fixed.ddk(FixedMath.dbi(Fixed.ddn(PosY)), 400u)), CGameTe.FrameTimeMs);
		bool isActive = Court.ActionMode < global::ActionKind.bkl && CourtSlot == Court.ActiveIndex;
		// (CourtSlot & 1) ^ 1 picks the other side's flag: slots 0 and 2 read index 1, slots 1 and
		// 3 read index 0.
		if (Court.FlagsPerPlayer[(CourtSlot & 1) ^ 1] && !isActive)
		{
			turnRate = Fixed.ddo(turnRate, Fixed.ddp(CCourt.ActiveLineMark, CCourt.BaseStep));
		}
		// When the angle's own sign test fails, BaseAngleA restarts at 100 or -100, with a
		// Delay-scaled step added if LobCount is nonzero.
		if (Fixed.def(CarryPower, 0))
		{
			if (Fixed.def(BaseAngleA, 0))
			{
				BaseAngleA = Fixed.ddi(BaseAngleA, turnRate);
			}
			else
			{
				BaseAngleA = Fixed.dda(100);
				if (Court.LobCount != 0)
				{
					BaseAngleA = Fixed.ddi(BaseAngleA, Fixed.dei(turnRate, Delay));
				}
			}
		}
		else if (Fixed.ded(CarryPower, 0))
		{
			if (Fixed.ded(BaseAngleA, 0))
			{
				BaseAngleA = Fixed.ddj(BaseAngleA, turnRate);
			}
			else
			{
				BaseAngleA = Fixed.dda(-100);
				if (Court.LobCount != 0)
				{
					BaseAngleA = Fixed.ddj(BaseAngleA, Fixed.dei(turnRate, Delay));
				}
			}
		}
		else
		{
			BaseAngleA = Fixed.ddo(BaseAngleA, FixedMath.dbr(FixedFactory.dey(20), CGameTe.FrameTimeMs));
		}
		if (((int)ComboState == 0 && ActionCost == 1 && Fixed.def(Cooldown * Physics, 0)) || (isActive && Fixed.def(Cooldown * Physics, 0)) || (!isActive && ActionCost == 2 && !Fixed.ddc(Cooldown)))
		{
			if (Fixed.ddc(BaseAngleB))
			{
				BaseAngleB = Fixed.ddi(BaseAngleB, ToFrames(CGameTe.FrameTimeMs));
			}
			else
			{
				BaseAngleB = Fixed.dda(20);
			}
		}
		else if (Fixed.ded(Cooldown * Physics, 0))
		{
			Fixed attribute = Fixed.ddo(Attributes[18], FixedFactory.hio);
			// Max keeps BaseAngleC at or above ComputeRecoil(attribute).
			BaseAngleC = FixedMath.Max(Fixed.ddi(BaseAngleC, ComputeStep(attribute, CGameTe.FrameTimeMs)), ComputeRecoil(attribute));
		}
		if (Physics * ball.HeightLimitA > 0)
		{
			TryMove();
			// NeedsReset is set whenever TryMove is called here.
			NeedsReset = true;
		}
		if (applyMovement)
		{
			UpdateMovement(MoveFlags.esf, applyMovement);
		}
		int inputCode = 0;
		// Example: ActionCost 2 gives 6 when def(Cooldown, 0) holds, 10 when ded holds, and 2
		// otherwise. Costs outside 1 to 3 give 0.
		inputCode = ActionCost switch
		{
			1 => Fixed.def(Cooldown * Physics, 0) ? 5 : 1, 
			2 => Fixed.def(Cooldown, 0) ? 6 : (Fixed.ded(Cooldown, 0) ? 10 : 2), 
			3 => Fixed.def(Cooldown, 0) ? 7 : (Fixed.ded(Cooldown, 0) ? 11 : 3), 
			_ => 0, 
		};
		// BaseSpeed2 measures how long the same input code has held: it is zeroed on a change and
		// gains frame time otherwise.
		if (inputCode != LastInputCode)
		{
			LastInputCode = inputCode;
			BaseSpeed2 = Fixed.dda(0);
		}
		else
		{
			BaseSpeed2 = Fixed.ddi(BaseSpeed2, CGameTe.FrameTimeMs);
		}
		if (applyMovement && Profile.Level >= 5 && AnimTimer != -125 && AnimState != AnimId.bhx)
		{
			Racket();
		}
		// direction is -1, 0 or 1, and multiplying by Physics lets the sign of Physics flip it.
		int direction = (Fixed.def(Cooldown, 0) ? 1 : (Fixed.ded(Cooldown, 0) ? (-1) : 0));
		direction = direction * Physics;
		// ComboTable has three rows of steps, each with a Fire and a Hits value that must match
		// ActionCost and direction. State est means no combo. The start loop does not break, so
		// the last matching row wins.
		if (ComboState == BounceType.est)
		{
			for (int i = 0; i < 3; i++)
			{
				if (ActionCost == ComboTable[i][0].Fire && direction == ComboTable[i][0].Hits)
				{
					ComboState = (BounceType)i;
					ComboStep = 1;
				}
			}
		}
		else if (!ComboDone && ActionCost == ComboTable[(int)ComboState][ComboStep].Fire && direction == ComboTable[(int)ComboState][ComboStep].Hits)
		{
			ComboStep++;
			EffectTime = CGameTe.MatchTimer;
			// The combo is done after three steps or when the next entry's Fire is negative.
			if (ComboStep == 3 || ComboTable[(int)ComboState][ComboStep].Fire < 0)
			{
				ComboDone = true;
			}
		}
		else if (ActionCost != ComboTable[(int)ComboState][ComboStep - 1].Fire || direction != ComboTable[(int)ComboState][ComboStep - 1].Hits)
		{
			// A neutral direction between two steps of opposite Hits sign leaves the combo as it
			// is.
			if (!ComboDone && ComboTable[(int)ComboState][ComboStep - 1].Hits * ComboTable[(int)ComboState][ComboStep].Hits < 0 && direction == 0)
			{
				return;
			}
			bool switched = false;
			if (!ComboDone)
			{
				// Switches to another row that shares the first ComboStep entries and whose next
				// entry matches the current input.
				for (int j = 0; j < 3; j++)
				{
					if (j == (int)ComboState)
					{
						continue;
					}
					int k;
					for (k = 0; k < ComboStep; k++)
					{
						if (ComboTable[j][k].Fire != ComboTable[(int)ComboState][k].Fire || ComboTable[j][k].Hits != ComboTable[(int)ComboState][k].Hits)
						{
							break;
						}
					}
					if (k == ComboStep && ActionCost == ComboTable[j][ComboStep].Fire && direction == ComboTable[j][ComboStep].Hits)
					{
						ComboState = (BounceType)j;
						ComboStep++;
						switched = true;
						break;
					}
				}
			}
			// No row matched, so the combo returns to est.
			if (!switched)
			{
				ComboDone = false;
				ComboState = BounceType.est;
			}
		}
		else
		{
			// The input repeats the last matched step, so only EffectTime is refreshed.
			EffectTime = CGameTe.MatchTimer;
		}
	}
}
