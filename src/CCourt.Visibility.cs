/*
 * Drives per-frame animation and visibility for the court scene. Pending animation plays are
 * ticked onto player and crowd animators, crowd hand poses are copied onto visible seats, and
 * eight crowd actors are paced by match timing and audio level. The camera target is steered
 * toward the ball through ClampArcAngles. Markers, nets, players, ball and stadium props are
 * switched on or off, and their shadow casting set, by a level value and the sign of
 * CameraRig.Projection. SwapSides negates that sign outside brw mode and then reruns
 * ApplyVisibility, because the marker and net tests both depend on it.
 */
using UnityEngine;
using UnityEngine.Rendering;

internal partial class CCourt
{
	/// <summary>
	/// Ticks the ten player actors into their animators. In brw mode with a ready stadium, it also
	/// ticks actors 10 to 17 into crowd animators 0 to 7, then sets each crowd animator's speed
	/// from the play's Length.
	/// </summary>
	internal void UpdateAnimators(float a)
	{
		for (int i = 0; i < 10; i++)
		{
			this.Actors[i].Pending.Tick(this.Animators[i], a);
		}
		if (this.Stadium.Mode4 == MatchType.brw && this.Stadium.IsReady)
		{
			int j = 0;
			while (j < 8)
			{
				PendingPlay pendingPlay = this.Actors[10 + j].Pending;
				CCrowdAnimator crowdAnimator = this.CrowdAnimators[j];
				if (pendingPlay.Tick(crowdAnimator, a) || this.Stadium.IsReady)
				{
					crowdAnimator.SetSpeed(pendingPlay.Length, AnimId.bhx);
				}
				j++;
			}
		}
	}

	/// <summary>
	/// Each of the two hand chains is walked down its first children in step with the seat's
	/// attachment chain, copying local rotations bone by bone.
	/// </summary>
	internal void SyncCrowdPoses()
	{
		if (this.Stadium.IsReady)
		{
			for (int i = 0; i < this.Stadium.Seats.Length; i++)
			{
				CStadium.Seat seat = this.Stadium.Seats[i];
				if (seat.Active && seat.SkinRenderer.isVisible)
				{
					// The pose index is seat.Variant, plus 4 for female seats, so Variant is expected in 0-3
					// to stay inside the eight crowd animators.
					int index = seat.Variant;
					if (seat.Female)
					{
						index += 4;
					}
					for (int j = 0; j < 2; j++)
					{
						Transform transform2 = this.CrowdAnimators[index].Hands[j];
						Transform transform3 = seat.Attachments[j];
						// Stops at the animator bone with no children. The seat chain must be at
						// least as deep as the animator chain, because GetChild(0) is called on it
						// whenever the animator bone still has a child.
						for (;;)
						{
							transform3.localRotation = transform2.localRotation;
							if (transform2.childCount == 0) break;
							transform2 = transform2.GetChild(0);
							transform3 = transform3.GetChild(0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Nothing runs while paused, outside brw mode, or when SetCrowdAmbience returns false for a /
	/// 160.
	/// </summary>
	internal void UpdateTrackedPlayers(float a)
	{
		if (this.IsPaused)
		{
			return;
		}
		if (this.Stadium.Mode4 != MatchType.brw || !this.Stadium.SetCrowdAmbience(a / 160f, false))
		{
			return;
		}
		for (int @as = 0; @as < 8; @as++)
		{
			AnimState actor = this.Actors[10 + @as];
			// Actors sit 100 units apart from BaseX: actor 3 uses BaseX - 300. Their clip is
			// chosen by how far that value is ahead of the match timer.
			float num = this.BaseX - (float)@as * 100f;
			AnimId animId = (num - (float)CGameTe.MatchTimer.dcm() < 200f) ? AnimId.biv : AnimId.biu;
			// The animation restarts only when the chosen kind differs from the current one, so a
			// running clip is not reset every frame.
			if (actor.CurrentKind != animId)
			{
				actor.StartAnim(animId, true, FixedFactory.dey(@as * 10), AnimId.bjy);
			}
			float num2 = CCourt.GetCrowdScale(@as);
			// Mathf.Lerp clamps its factor to 0-1, so the scale multiplier stays between 0.5 and
			// 1. A ratio of 0.5 gives a multiplier of 0.75.
			if (num - (float)CGameTe.MatchTimer.dde() < 1000f)
			{
				num2 *= Mathf.Lerp(0.5f, 1f, (num - Fixed.ddb(CGameTe.MatchTimer)) / 1000f);
			}
			// The step size is the stadium audio level times the per-actor scale, so louder audio
			// advances the crowd faster.
			if (actor.AdvanceBy(this.AnimClips, Fixed.dcu(this.Stadium.AudioLevel * num2), AnimId.bkw) != 0)
			{
				Fixed frames = this.AnimClips[AnimState.ToIndex(actor.CurrentKind)].ClipFrames;
				if (Fixed.ddv(actor.Clock, frames))
				{
					actor.Clock = Fixed.ddj(actor.Clock, frames);
				}
			}
		}
	}

	/// <summary>
	/// Updates animation for players with a nonzero Soul, then eases the camera target's roll and
	/// yaw. Ball-tracking angles are computed only while the ball is shown, the phase is at most j
	/// and fewer than two bounces have happened. Otherwise both angles stay 0 and the rig drifts
	/// back to neutral.
	/// </summary>
	internal void UpdateCameraRig()
	{
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			if (player.Profile.Soul != 0)
			{
				player.UpdateAnimation();
			}
		}
		if (this.CameraTarget != null)
		{
			float num = 0f;
			float num2 = 0f;
			if (!this.Ball2.Hidden && this.Phase <= MatchPhase.j && this.Ball2.BounceCount < 2)
			{
				// The start point is the target position scaled by 100. The end point is the same
				// point moved 1 unit down x, which gives ClampArcAngles a reference direction. The
				// same pair is passed as both the first and second segment.
				Vector3 vector2 = this.CameraTarget.position * 100f;
				Vector3 vector = vector2;
				vector.x -= 1f;
				ConfigStore.dzi<float>(ref vector.y, ref vector.z);
				ConfigStore.dzi<float>(ref vector2.y, ref vector2.z);
				this.ClampArcAngles(ref vector2, ref vector, ref vector2, ref vector, out num, out num2, 1f);
				num *= Mathf.Rad2Deg;
				num2 *= Mathf.Rad2Deg;
			}
			bool hasPivot = this.CameraPivot != null;
			Vector3 euler = hasPivot ? this.CachedEulerAngles : this.CameraTarget.localEulerAngles;
			// Angles above 180 are folded into the -180 to 180 range so MoveTowards takes the
			// short way: 350 becomes -10.
			if (euler.z > 180f)
			{
				euler.z -= 360f;
			}
			if (euler.y > 180f)
			{
				euler.y -= 360f;
			}
			// The pitch is pulled toward 0 by at most 5 degrees: 12 becomes 7.
			num = Mathf.MoveTowards(num, 0f, 5f);
			euler.x = 0f;
			euler.y = Mathf.MoveTowards(euler.y, -num2, 3f);
			// With a pivot, the angles persist in CachedEulerAngles rather than being read back.
			// Half of the Euler rotation is premultiplied onto the stored CameraRotation and
			// PivotRotation. Without a pivot, the roll uses the opposite sign.
			if (hasPivot)
			{
				euler.z = Mathf.MoveTowards(euler.z, num * 0.75f, 3f);
				this.CachedEulerAngles = euler;
				Quaternion rotation = Quaternion.Euler(euler * 0.5f);
				this.CameraTarget.rotation = rotation * this.CameraRotation;
				this.CameraPivot.rotation = rotation * this.PivotRotation;
				return;
			}
			euler.z = Mathf.MoveTowards(euler.z, -num * 0.75f, 3f);
			this.CameraTarget.localEulerAngles = euler;
		}
	}

	/// <summary>
	/// Computes yaw as the signed angle in the XY plane from the ball direction to the start-to-end
	/// direction, times scale. Pitch is the ball direction's elevation after that yaw is undone,
	/// capped at 1.0471976 radians. The second segment can then pull yaw back, and the method
	/// returns true when that happens.
	/// </summary>
	internal bool ClampArcAngles(ref Vector3 start, ref Vector3 end, ref Vector3 start2, ref Vector3 end2, out float pitch, out float yaw, float scale = 1f)
	{
		Vector3 origin = start;
		Vector3 target = end;
		Vector3 toBall = FixedFactory.dff(ref this.Ball2.State) - origin;
		Vector3 toTarget = target - origin;
		Vector3 flatBall = toBall;
		Vector3 flatTarget = toTarget;
		flatBall.z = flatTarget.z = 0f;
		flatBall.Normalize();
		flatTarget.Normalize();
		Vector3 firstDirection = flatTarget;
		yaw = Mathf.Acos(Mathf.Clamp(Vector3.Dot(flatBall, flatTarget), -1f, 1f)) * scale;
		if (Vector3.Cross(flatBall, flatTarget).z > 0f)
		{
			yaw = yaw * -1f;
		}
		float cos = Mathf.Cos(-yaw * scale);
		float sin = Mathf.Sin(-yaw * scale);
		flatBall.z = toBall.z;
		flatBall.x = toBall.x * cos - toBall.y * sin;
		flatBall.y = toBall.x * sin + toBall.y * cos;
		flatBall.Normalize();
		// A steep ball direction has its z component limited to the range -0.4 to AngleFactorLow
		// before the pitch is taken.
		if (Mathf.Abs(flatBall.z) > AngleFactorLow)
		{
			flatBall.z = Mathf.Clamp(flatBall.z, -0.4f, AngleFactorLow);
			flatBall.Normalize();
		}
		pitch = Mathf.Min(1.0471976f, Mathf.Acos(Mathf.Clamp(Vector3.Dot(flatBall, flatTarget), -1f, 1f)));
		// flatTarget.z is 0 here, so the pitch turns negative whenever the ball lies above the
		// plane.
		if (flatBall.z > flatTarget.z)
		{
			pitch = pitch * -1f;
		}
		origin = start2;
		Vector3 secondDirection = end2 - origin;
		flatBall = toBall;
		flatBall.z = secondDirection.z = 0f;
		secondDirection.Normalize();
		flatBall.Normalize();
		float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(secondDirection, flatBall), -1f, 1f)) * scale;
		float limit = 1.5707964f;
		Vector3 cross = Vector3.Cross(flatBall, secondDirection);
		if (cross.z > 0f)
		{
			angle *= -1f;
		}
		// If the second angle has the opposite sign to yaw, it is either shifted by a full turn or
		// set to 0, depending on whether the two cross products point opposite ways.
		if (angle * yaw < 0f)
		{
			Vector3 cross2 = Vector3.Cross(firstDirection, secondDirection);
			if (cross.z * cross2.z < 0f)
			{
				if (angle < 0f)
				{
					angle += 6.2831855f;
				}
				else
				{
					angle -= 6.2831855f;
				}
			}
			else
			{
				angle = 0f;
			}
		}
		// Any excess beyond a quarter turn is taken off yaw: an angle of 2.0 reduces yaw by about
		// 0.429.
		if (Mathf.Abs(angle) > limit)
		{
			if (angle > 0f)
			{
				yaw = yaw - (angle - limit);
			}
			else
			{
				yaw = yaw - (angle + limit);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// True only when cme() exceeds 1 in brw mode.
	/// </summary>
	internal bool IsDoubleSetActive()
	{
		return CGameTe.LodEntry.cme() > 1 && this.Stadium.Mode4 == MatchType.brw;
	}

	/// <summary>
	/// Without an explicit level, the level comes from cme(). Entry 0 is skipped unless all is set.
	/// </summary>
	internal void ApplyVisibility(int level = NoneCode, bool all = false)
	{
		if (level == NoneCode)
		{
			level = CGameTe.LodEntry.cme();
		}
		if (this.ColliderEntries != null)
		{
			for (int i = all ? 0 : 1; i < this.ColliderEntries.Length; i++)
			{
				ColliderEntry entry = this.ColliderEntries[i];
				CObject3D marker = entry.Marker;
				// An entry needs Index <= level. It must also be not IsActive, or visible with
				// Scale matching the projection sign, or in brw mode.
				bool visible = entry.Index <= level
					&& (!entry.IsActive
						|| (entry.IsVisible && entry.Scale * +this.CameraRig.Projection > 0f)
						|| this.Stadium.Mode4 == MatchType.brw);
				marker.SetActive(visible);
			}
		}
		if (this.Stadium.HasDescriptionData())
		{
			for (int j = 0; j < this.Stadium.Desc.PropActors.Length; j++)
			{
				DoublesNet[] nets = this.Stadium.Desc.PropActors[j];
				if (nets != null)
				{
					for (int k = 0; k < nets.Length; k++)
					{
						DoublesNet net = nets[k];
						// Nets in group j need j < level. They then show in brw mode, at Low
						// rendering, or at Max rendering when their side sign is opposite the
						// projection.
						net.gameObject.SetActive(j < level && (this.Stadium.Mode4 == MatchType.brw || net.m_Rendering == DoublesNet.NetRendering.Low || (net.m_Rendering == DoublesNet.NetRendering.Max && net.GetSideSign() * +this.CameraRig.Projection < 0f)));
					}
				}
			}
		}
		if (all)
		{
			// A negative level hides the court root, players, ball, trajectory marker and 2D root.
			bool active = level >= 0;
			if (this.CourtRoot != null)
			{
				this.CourtRoot.SetActive(active);
			}
			for (int i = 0; i < 4; i++)
			{
				PlayerController player = this.Players[i];
				if (player.Profile.Soul != 0)
				{
					player.SetActive(active);
				}
			}
			if (!active && this.CourtMarker != null)
			{
				this.HideTrajectoryMarker();
			}
			if (this.Ball2.Instance != null)
			{
				this.Ball2.Hidden = !active;
			}
			if (this.Stadium.Root2d != null)
			{
				this.Stadium.Root2d.gameObject.SetActive(active);
			}
		}
		if (this.Stadium.ExtraObjects != null)
		{
			for (int i = 0; i < 2; i++)
			{
				Transform transform = (i == 0 ? this.Stadium.ExtraObjects : this.Stadium.Props).transform;
				// Both sets follow IsDoubleSetActive, which reads cme() and ignores the level
				// argument.
				bool active = this.IsDoubleSetActive();
				transform.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Passing true to GetComponentsInChildren includes inactive children, so hidden objects get
	/// the setting as well.
	/// </summary>
	internal static void SetShadowCasting(GameObject a, bool b)
	{
		ShadowCastingMode mode = b ? ShadowCastingMode.On : ShadowCastingMode.Off;
		foreach (Renderer renderer in a.GetComponentsInChildren<Renderer>(true))
		{
			renderer.shadowCastingMode = mode;
		}
	}

	/// <summary>
	/// A non-negative argument is stored as the global shadow quality. Otherwise the stored quality
	/// is used as the threshold.
	/// </summary>
	internal void ApplyShadowQuality(int a = -1)
	{
		if (a >= 0)
		{
			CGameTe.ShadowQuality = (ShadowQuality)a;
		}
		else
		{
			a = (int)CGameTe.ShadowQuality;
		}
		LightShadows lightShadows;
		if (this.ColliderEntries != null)
		{
			for (int i = 0; i < this.ColliderEntries.Length; i++)
			{
				ColliderEntry entry = this.ColliderEntries[i];
				SetShadowCasting(entry.Marker.Instance, entry.Rank <= a);
			}
		}
		if (this.Stadium.HasDescriptionData())
		{
			for (int j = 0; j < this.Stadium.Desc.PropActors.Length; j++)
			{
				DoublesNet[] nets = this.Stadium.Desc.PropActors[j];
				if (nets != null)
				{
					for (int k = 0; k < nets.Length; k++)
					{
						DoublesNet net = nets[k];
						SetShadowCasting(net.gameObject, net.GetLodLevel(j) <= a);
					}
				}
			}
		}
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			if (player.Profile.Soul != 0)
			{
				player.UpdateShadow(true);
			}
		}
		if (this.Stadium.ExtraObjects != null)
		{
			SetShadowCasting(this.Stadium.ExtraObjects, (int)CGameTe.ShadowQuality >= 4);
			SetShadowCasting(this.Stadium.Props, (int)CGameTe.ShadowQuality >= 4);
		}
		// In a Disabled area, light shadows start at quality 2 and the shadowing light is left
		// untouched. Elsewhere they start at quality 1.
		if (this.Stadium.Desc != null && this.Stadium.Desc.m_Type == CStadiumDesc.AreaKind.Disabled)
		{
			lightShadows = (int)CGameTe.ShadowQuality >= 2 ? LightShadows.Soft : LightShadows.None;
			SetShadowCasting(this.Stadium.Desc.gameObject, (int)CGameTe.ShadowQuality >= 2);
			SetShadowCasting(this.Stadium.Desc.m_Extra, (int)CGameTe.ShadowQuality >= 3);
		}
		else
		{
			lightShadows = (int)CGameTe.ShadowQuality >= 1 ? LightShadows.Soft : LightShadows.None;
			if (this.Stadium.Desc != null && this.Stadium.Mode4 == MatchType.brw)
			{
				SetShadowCasting(this.Stadium.Desc.gameObject, (int)CGameTe.ShadowQuality >= 3);
				if (this.Stadium.Desc.m_Sign != null)
				{
					SetShadowCasting(this.Stadium.Desc.m_Sign, false);
				}
			}
			if (this.Stadium.ShadowingLight != null)
			{
				this.Stadium.ShadowingLight.GetComponent<Light>().shadows = lightShadows;
				this.Stadium.Ground2d.gameObject.SetActive(lightShadows != LightShadows.None);
			}
		}
		if (this.Stadium.Desc != null && this.Stadium.Mode4 == MatchType.brw)
		{
			for (int i = 0; i < this.Stadium.Desc.m_ShadowingLight.Length; i++)
			{
				this.Stadium.Desc.m_ShadowingLight[i].GetComponent<Light>().shadows = lightShadows;
			}
		}
	}

	/// <summary>
	/// Unlike ApplyVisibility, no level check is made. Only entries and nets that pass the
	/// camera-side test are toggled, and the rest keep their state.
	/// </summary>
	internal void SetActiveAll(bool a)
	{
		for (int i = 0; i < this.ColliderEntries.Length; i++)
		{
			ColliderEntry entry = this.ColliderEntries[i];
			if (!entry.IsActive || (entry.IsVisible && entry.Scale * +this.CameraRig.Projection > 0f))
			{
				entry.Marker.SetActive(a);
			}
		}
		if (this.Stadium.HasDescriptionData())
		{
			for (int j = 0; j < this.Stadium.Desc.PropActors.Length; j++)
			{
				DoublesNet[] nets = this.Stadium.Desc.PropActors[j];
				if (nets != null)
				{
					for (int k = 0; k < nets.Length; k++)
					{
						DoublesNet net = nets[k];
						if (net.m_Rendering == DoublesNet.NetRendering.Low || (net.m_Rendering == DoublesNet.NetRendering.Max && net.GetSideSign() * +this.CameraRig.Projection < 0f))
						{
							net.gameObject.SetActive(a);
						}
					}
				}
			}
		}
		this.Ball2.Instance.SetActive(a);
		if (this.Ball2.MotionBlurRoot != null)
		{
			this.Ball2.MotionBlurRoot.gameObject.SetActive(a);
		}
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			if (player.Profile.Soul != 0)
			{
				player.Instance.SetActive(a);
				// Side models are hidden only when turning players off. Nothing here restores them
				// when turning on.
				if (!a)
				{
					player.HideSideModels(false);
				}
			}
		}
		if (this.Stadium.Desc != null)
		{
			for (int i = 0; i < 3; i++)
			{
				GameObject[] objects;
				switch (i)
				{
				case 0:
					objects = this.Stadium.Desc.m_ServeSpeed;
					break;
				case 1:
					objects = this.Stadium.Desc.m_SpeedUnit;
					break;
				default:
					objects = this.Stadium.Desc.m_MatchTime;
					break;
				}
				foreach (GameObject gameObject in objects)
				{
					gameObject.SetActive(a);
				}
			}
		}
		if (!a)
		{
			this.HideTrajectoryMarker();
			this.Banner.SetActive(a);
			this.LeftMarker.SetActive(a);
			this.BallObject.SetActive(a);
		}
		// One of two corridor objects is chosen by the "NoCorridor" setting. The other is left as
		// it is.
		CorridorObjects[ConfigStore.Config.ena(this.AudioBank, "NoCorridor", false) ? 1 : 0].SetActive(a);
	}

	/// <summary>
	/// Flips DirectionSign. Outside brw mode it also negates the projection, reruns visibility and
	/// sun placement, and resets the serve view when cmm() returns 0.
	/// </summary>
	internal void SwapSides()
	{
		this.DirectionSign *= -1f;
		if (this.Stadium.Mode4 != MatchType.brw)
		{
			this.CameraRig.Projection.Negate();
			this.ApplyVisibility(NoneCode, false);
			this.Stadium.ForceSunInBack(false);
		}
		if (GameSettings.cmm() == 0f)
		{
			this.ResetServePosition();
		}
	}

	/// <summary>
	/// In split mode, camera 1 is updated while Projection holds the negated Smoother of camera 0.
	/// Projection then ends on the positive value.
	/// </summary>
	internal void ResetServePosition()
	{
		if (this.CameraMode <= 0)
		{
			this.UpdateCamera(CGameTe.MainCamera, this.CameraMode == CameraMode2.Finished);
			this.CameraRig.Projection.Set(+CGameTe.MainCamera.Smoother);
			return;
		}
		this.UpdateCamera(CGameTe.CourtCameras[0], true);
		this.CameraRig.Projection.Set(-CGameTe.CourtCameras[0].Smoother);
		this.UpdateCamera(CGameTe.CourtCameras[1], false);
		this.CameraRig.Projection.Set(+CGameTe.CourtCameras[0].Smoother);
	}
}
