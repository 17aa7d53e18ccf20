/// <summary>
/// Holds one animation's data for a player: clip timing, a speed factor, up to four Info values, IK
/// smoothing values and strike positions. Load first resets these fields. LoadAnimData then looks
/// up the clip through PlayerController, installs it in the player's override controllers and takes
/// speed, Info and author from the lookup. Load next reads a one-keyword-per-line text description
/// from the asset bundle or a file, fills in defaults for Info and BlendTime, and returns the
/// acceleration string. FindPosition and GetIkParam read these results during play.
/// </summary>
internal class CAnim3D
{
	internal const int MaxInfoCount = 4;

	internal static string[] IkSmoothNames;

	internal static string[] IkMethodNames;

	internal static readonly float[] EasingPresets;

	internal static bool[] FlagTable;

	internal Fixed Speed;

	internal Fixed[] Infos = new Fixed[4];

	internal Fixed ClipFrames;

	internal string Author;

	internal string AnimName = string.Empty;

	internal AnimId Kind;

	/// <summary>
	/// Indexed by Kind, so Kind must be below 69, the table length set in the static constructor.
	/// </summary>
	internal bool IsFlagged => FlagTable[(int)Kind];

	internal float ClipLength;

	internal float BaseFrameTime;

	internal float BlendTime;

	internal bool Looping;

	internal bool HasLowStrike;

	internal bool HasHighStrike;

	internal PlayerController.Flag IkMethod;

	internal CAnim3D.IkSmoothing[] SmoothSettings;

	/// <summary>
	/// Holds either one of the two shared static arrays or a fresh array built from an
	/// offhandtarget line. Changing an element of a shared array changes every animation that uses
	/// it.
	/// </summary>
	internal CAnim3D.StrikePosition[] Positions;

	/// <summary>
	/// Row 0 holds values before impact and row 1 values after it; the columns follow the order of
	/// IkSmoothNames.
	/// </summary>
	internal float[][] IkSmoothValues = ArrayUtil.cjx<float>(2, 3, makeThemColrName: true);

	private static CAnim3D.StrikePosition[] RegPositions;

	private static CAnim3D.StrikePosition[] DefaultPositions;

	private static string[] PositionNames;

	private const int FrameRate = 30;

	internal void ResetSpeed()
	{
		Speed = Fixed.dda(0);
	}

	/// <summary>
	/// The frame rate and the frame count must each lie within 0.01 of a whole number. For example,
	/// a 1.5 s clip at 30 fps gives a rate of 30 and 45 frames.
	/// </summary>
	internal void SetClipTiming(UnityEngine.AnimationClip clip, AnimId kind = AnimId.bhx)
	{
		int rate = UnityEngine.Mathf.RoundToInt(clip.frameRate);
		int frames = UnityEngine.Mathf.RoundToInt(clip.length * clip.frameRate);
		CAssert.Check(UnityEngine.Mathf.Abs(clip.frameRate - (float)rate) < 0.01f);
		CAssert.Check(UnityEngine.Mathf.Abs(clip.length * clip.frameRate - (float)frames) < 0.01f);
		ClipFrames = Fixed.dek(FixedFactory.dew(frames), rate);
		ClipLength = clip.length;
	}

	internal bool LoadWithBundle(ref string name, AnimId kind, out string acceleration, PlayerController player, string animSet, bool useBundle, string sourcePath = null)
	{
		UnityEngine.AssetBundle bundle;
		return LoadAnimData(ref name, kind, out acceleration, player, animSet, useBundle, out bundle, sourcePath);
	}

	internal bool LoadAnimData(ref string name, AnimId kind, out string acceleration, PlayerController player, string animSet, bool useBundle, out UnityEngine.AssetBundle bundle, string sourcePath = null)
	{
		bool result = false;
		CAnimList.CAnimInfo animInfo = PlayerController.FindPlayerAnimInfo(kind, name, out acceleration, sourcePath, out bundle, animSet, useBundle);
		UnityEngine.AnimationClip animationClip = animInfo?.m_Strike;
		string key = PlayerController.AnimNames[(int)kind] + "01";
		// This is assigned even when no clip was found, so a failed lookup writes null into both
		// controllers.
		player.OverrideController[key] = animationClip;
		player.SkinLayer.overrideController[key] = animationClip;
		HasLowStrike = (HasHighStrike = false);
		if (animInfo != null)
		{
			if (animationClip != null)
			{
				SetClipTiming(animInfo.m_Strike, kind);
			}
			if (animInfo.m_Speed.Length > 0 || animInfo.m_Info.Length > 0)
			{
				Speed = new Fixed(animInfo.m_Speed);
				if (Fixed.ddq(Speed, FixedFactory.him))
				{
					Speed = FixedFactory.hin;
				}
				int position = 0;
				// The parsed Info values are then combined with Speed one by one.
				ParseInfo(animInfo.m_Info, ref position, name);
				for (int i = 0; i < Infos.Length; i++)
				{
					Infos[i] = Fixed.ddp(Infos[i], Speed);
				}
				if (animInfo.m_Author.Length > 0)
				{
					Author = animInfo.m_Author;
				}
			}
			if (animationClip != null)
			{
				// Replaces the caller's name, passed by ref, with the clip's own name.
				name = animInfo.m_Strike.name;
			}
			if (IsFlagged)
			{
				// j = 0 is the low variant and j = 1 the high one. The variants go only into
				// OverrideController, not into the skin layer.
				for (int j = 0; j < 2; j++)
				{
					UnityEngine.AnimationClip animationClip2 = ((j != 0) ? animInfo.m_StrikeHigh : animInfo.m_StrikeLow);
					if (animationClip2 != null)
					{
						string key2 = key + ((j == 0) ? "-Low" : "-High");
						if (j == 0)
						{
							HasLowStrike = true;
						}
						else
						{
							HasHighStrike = true;
						}
						player.OverrideController[key2] = animationClip2;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reads up to four tokens from info, starting at position, and leaves position after the last
	/// token read.
	/// </summary>
	internal void ParseInfo(string info, ref int position, string animPath)
	{
		for (int index = 0; ; index++)
		{
			string token = ConfigStore.ebd(info, ref position, noLineFeed: true, leaveKeyChar: false);
			if (token.Length == 0)
			{
				// When only one value is given, it fills both Info 0 and Info 1.
				if (index == 1)
				{
					Infos[index] = Infos[index - 1];
				}
				break;
			}
			if (index >= 4)
			{
				// The fifth token has already been consumed by the time this warning is logged.
				UnityEngine.Debug.LogWarningFormat("Warning: too much Info specified for Anim '{0}' (Max = {1:D})\n", animPath, 4);
				break;
			}
			Infos[index] = new Fixed(token);
			// Applies ceiling division by 30 to the raw bbv value when it is not negative: 31 and
			// 60 give 2, and 61 gives 3.
			Infos[index].bbv = (Infos[index].bbv + 30 - 1) / 30;
		}
	}

	internal string Load(string folder, string name, AnimId kind, PlayerController player, string animSet = null, bool useBundle = false)
	{
		bool hasHandThrow = false;
		bool hasSweetSpot = false;
		bool hasHandBounce = false;
		Author = null;
		Speed = Fixed.dda(1);
		Kind = kind;
		AnimName = name;
		BaseFrameTime = 0f;
		BlendTime = 0f;
		ArrayUtil.cki<float>(IkSmoothValues);
		AnimId baseKind = PlayerController.NormalizeMode(kind);
		// These three kinds start with the On method and all others with Off, until an
		// ikhandmethod line overrides it.
		IkMethod = ((kind == AnimId.bkd || kind == AnimId.ble || kind == AnimId.bka) ? PlayerController.Flag.On : PlayerController.Flag.Off);
		string acceleration = null;
		UnityEngine.AssetBundle assetBundle = null;
		ArrayUtil.ckh<Fixed>(Infos);
		if (player != null)
		{
			// Only the d component is reset here; the other components keep their current values
			// until a sweetspot, handthrow or handbounce line rewrites them.
			if (kind == AnimId.bkc)
			{
				player.ServiceStart.d = Fixed.dda(-1);
				player.HandThrowStart.d = Fixed.dda(-1);
			}
			else if (kind == AnimId.bmv)
			{
				player.HandBounceStart.d = Fixed.dda(-1);
			}
			if (LoadAnimData(ref name, kind, out acceleration, player, animSet, useBundle, out assetBundle))
			{
				return acceleration;
			}
		}
		// Chosen before parsing so that an offhandtarget line can replace it.
		Positions = (PlayerController.IsShotAllowed(baseKind) ? RegPositions : DefaultPositions);
		string path = folder + name;
		string content = null;
		UnityEngine.TextAsset textAsset = null;
		if (assetBundle != null)
		{
			// folder must be at least as long as "Animation". Folder "Animation/Player/", bundle
			// "x" and name "Serve" give "Assets/Animation/x/Player/Serve.txt".
			string assetName = "Assets/Animation/" + assetBundle.name + folder.Substring("Animation".Length) + name + ".txt";
			textAsset = assetBundle.LoadAsset<UnityEngine.TextAsset>(assetName);
			if (textAsset != null)
			{
				content = textAsset.text;
			}
		}
		if (content == null)
		{
			// Without bundle text, this tries folder plus name first, then folder plus the kind's
			// anim name plus name.
			content = FileUtil.ehb(path);
			if (content == null)
			{
				path = folder + PlayerController.AnimNames[(int)kind] + name;
				content = FileUtil.ehb(path);
			}
		}
		if (content == null)
		{
			if ((int)kind < 25 && Fixed.ddt(Infos[0], 0))
			{
				UnityEngine.Debug.LogWarningFormat("Info file for animation '{0}' not found\n", path);
			}
		}
		else
		{
			string source = ConfigStore.eav(content, pruneSpaces: true, removeSpaceBefore: true);
			int nextLine = 0;
			while (true)
			{
				int pos = nextLine;
				// The start of the next line is taken before any tokens are read. Each continue
				// therefore moves to the next line however many tokens a case consumed, and
				// leftover tokens are ignored.
				nextLine = ConfigStore.eaz(source, pos);
				pos = ConfigStore.eay(source, pos);
				if (pos < 0)
				{
					break;
				}
				// Lines that start with // are skipped, and so are blank lines.
				if (source[pos] == '/' && ConfigStore.eax(source, pos + 1) == '/')
				{
					continue;
				}
				if (source[pos] == '\n' || source[pos] == '\r')
				{
					continue;
				}
				string token = ConfigStore.ebd(source, ref pos);
				// Keywords are matched in lower case, so "Speed:" and "speed:" both match.
				string keyword = token.ToLowerInvariant();
				switch (keyword)
				{
				default:
					UnityEngine.Debug.LogWarningFormat("Warning: '{0}' in '{1}' isn't a recognized Keyword for an animation description file\n", keyword, path);
					continue;
				case "anim:":
				{
					token = FileUtil.eis(ConfigStore.ebd(source, ref pos), string.Empty);
					// A name that matches the kind's base anim name, ignoring case, loads nothing.
					// Any other name goes through LoadAnimData again with this file as the source.
					// That call can overwrite Speed, Info, Author and the controller clips, so
					// lines later in the file win over it.
					if (!token.Equals(PlayerController.AnimNames[(int)PlayerController.GetBaseAnim(kind)], System.StringComparison.InvariantCultureIgnoreCase))
					{
						UnityEngine.Debug.LogFormat("Going to load custom animation '{0}' (from '{1}')", token, path);
						LoadWithBundle(ref token, kind, out acceleration, player, animSet, useBundle, path);
					}
					continue;
				}
				case "acceleration:":
					acceleration = ConfigStore.ebd(source, ref pos);
					continue;
				case "info:":
					ParseInfo(source, ref pos, path);
					continue;
				case "speed:":
					token = ConfigStore.ebd(source, ref pos);
					Speed = new Fixed(token);
					continue;
				case "author:":
					Author = ConfigStore.ebf(source, ref pos, noLineFeed: true);
					continue;
				case "sweetspot:":
					// For other kinds, or when there is no player, the whole line is skipped.
					// Three start values are read first, then three end values.
					if (player == null || kind != AnimId.bkc)
					{
						continue;
					}
					for (int idx = 0; idx < 3; idx++)
					{
						token = ConfigStore.ebd(source, ref pos);
						player.ServiceStart[idx] = new Fixed(token);
					}
					for (int idx = 0; idx < 3; idx++)
					{
						token = ConfigStore.ebd(source, ref pos);
						player.ServiceEnd[idx] = new Fixed(token);
					}
					hasSweetSpot = true;
					continue;
				case "handthrow:":
					if (player != null && kind == AnimId.bkc)
					{
						for (int idx = 0; idx < 3; idx++)
						{
							token = ConfigStore.ebd(source, ref pos);
							player.HandThrowStart[idx] = new Fixed(token);
						}
						for (int idx = 0; idx < 3; idx++)
						{
							token = ConfigStore.ebd(source, ref pos);
							player.HandThrowEnd[idx] = new Fixed(token);
						}
						hasHandThrow = true;
					}
					continue;
				case "handbounce:":
					if (player != null && kind == AnimId.bmv)
					{
						for (int idx = 0; idx < 3; idx++)
						{
							token = ConfigStore.ebd(source, ref pos);
							player.HandBounceStart[idx] = new Fixed(token);
						}
						for (int idx = 0; idx < 3; idx++)
						{
							token = ConfigStore.ebd(source, ref pos);
							player.HandBounceEnd[idx] = new Fixed(token);
						}
						hasHandBounce = true;
					}
					continue;
				case "offhandtarget:":
				{
					// Entries are separated by ';'. Each entry holds an optional r2oh prefix, a
					// position name, an optional time limit in frames and a hand offset in
					// hundredths.
					string[] targets = ConfigStore.ebg(ConfigStore.ebf(source, ref pos, noLineFeed: true), ';');
					Positions = ArrayUtil.cjw<CAnim3D.StrikePosition>(targets.Length, true);
					for (int idx = 0; idx < targets.Length; idx++)
					{
						string[] parts = ConfigStore.ebg(targets[idx], ' ');
						CAnim3D.StrikePosition position = Positions[idx];
						string positionName = parts[0].ToLowerInvariant();
						int offset = 0;
						if (positionName == "r2oh")
						{
							position.R2ohPrefix = true;
							positionName = parts[1].ToLowerInvariant();
							offset = 1;
						}
						// An unknown name only logs a warning, and the element keeps its existing
						// Kind.
						switch (positionName)
						{
						case "free":
							position.Kind = CAnim3D.StrikePosition.PositionKind.Free;
							break;
						case "reg":
							position.Kind = CAnim3D.StrikePosition.PositionKind.Reg;
							break;
						case "alt":
							position.Kind = CAnim3D.StrikePosition.PositionKind.Alt;
							break;
						case "sweet":
							position.Kind = CAnim3D.StrikePosition.PositionKind.Sweet;
							break;
						case "stable":
							position.Kind = CAnim3D.StrikePosition.PositionKind.Stable;
							break;
						default:
							UnityEngine.Debug.LogWarningFormat("Warning: '{0}' isn't a positioning in {1} (Possible values : Free, Reg, Alt, Sweet & Stable ; prefix = R2OH)\n", parts[offset], path);
							break;
						}
						if (parts.Length <= 1 + offset)
						{
							continue;
						}
						// When the token after the name does not start with a digit, offset drops
						// by one so that token is read as the hand offset. For example, "alt -20"
						// sets only HandOffset.
						char first = parts[1 + offset][0];
						if (first >= '0' && first <= '9')
						{
							// The ebx value is divided by 30, turning frames at 30 per second into
							// seconds.
							position.TimeLimit = (float)ConfigStore.ebx(parts[1 + offset]) / 30f;
						}
						else
						{
							offset--;
						}
						if (parts.Length > 2 + offset)
						{
							position.HandOffset = (float)ConfigStore.ebx(parts[2 + offset]) * 0.01f;
						}
					}
					continue;
				}
				case "baseframe:":
					token = ConfigStore.ebd(source, ref pos);
					// The float of the value is divided by 30, as for time limits.
					BaseFrameTime = new Fixed(token).dde() / 30f;
					continue;
				case "iksmoothtime:":
				{
					pos = ConfigStore.eay(source, pos);
					string[] items = ConfigStore.ebg(ConfigStore.ebf(source, ref pos, noLineFeed: true), ' ');
					// "afterimpact" switches all later pairs to row 1. For example, "handvertical
					// 5 afterimpact handrotation 3" sets row 0 column 0 and row 1 column 2.
					int phase = 0;
					for (int j = 0; j < items.Length; j++)
					{
						string item = items[j].ToLowerInvariant();
						if (item == "afterimpact")
						{
							phase = 1;
							continue;
						}
						int k;
						for (k = 0; k < CAnim3D.IkSmoothNames.Length; k++)
						{
							if (CAnim3D.IkSmoothNames[k] == item)
							{
								if (j < items.Length - 1)
								{
									IkSmoothValues[phase][k] = ConfigStore.ebx(items[++j]);
								}
								else
								{
									UnityEngine.Debug.LogWarningFormat("Warning: no value after '{0}' in {1}\n", items[j], path);
								}
								break;
							}
						}
						// After an unknown name, j is not advanced, so its value token is checked
						// as a name next and usually warns as well.
						if (k == CAnim3D.IkSmoothNames.Length)
						{
							UnityEngine.Debug.LogWarningFormat("Warning: '{0}' isn't an IkSmooth Name in {1}\n", items[j], path);
						}
					}
					continue;
				}
				case "ikhandmethod:":
				{
					string method = ConfigStore.ebd(source, ref pos).ToLowerInvariant();
					int l;
					for (l = 0; l < CAnim3D.IkMethodNames.Length; l++)
					{
						if (CAnim3D.IkMethodNames[l] == method)
						{
							// The match position is cast to the flag, so "rotation" gives 0 and
							// "linear" gives 1.
							IkMethod = (PlayerController.Flag)l;
							break;
						}
					}
					if (l == CAnim3D.IkMethodNames.Length)
					{
						UnityEngine.Debug.LogWarningFormat("Warning: unknown IkMethod '{0}' in {1}\n", method, path);
					}
					continue;
				}
				}
			}
			if (!Fixed.ddc(Speed))
			{
				Speed = Fixed.dda(1);
			}
			if (Fixed.ddr(Speed, FixedFactory.hin))
			{
				for (int i = 0; i < 4; i++)
				{
					Infos[i] = Fixed.ddp(Infos[i], Speed);
				}
			}
		}
		// The service kind must have had both handthrow and sweetspot lines, and the waiting kind
		// a handbounce line. These checks run even when no file was found.
		if (kind == AnimId.bkc)
		{
			CAssert.Check(hasHandThrow && hasSweetSpot, "Service anim needs HandThrow & SweetSpot");
		}
		else if (kind == AnimId.bmv)
		{
			CAssert.Check(hasHandBounce, "ServiceWaiting anim needs HandBounce");
		}
		// For kinds below 25, when the ddt test on Info 0 passes, Info 0 and Info 1 are both
		// derived from ClipFrames with dek and 2.
		if ((int)kind < 25 && Fixed.ddt(Infos[0], 0))
		{
			Infos[1] = (Infos[0] = Fixed.dek(ClipFrames, 2));
		}
		// BlendTime was zeroed at the start and no keyword sets it, so this always runs. A 1 s
		// shot-allowed clip blends over about 0.667 s, and a 0.2 s one over 0.
		if (BlendTime == 0f)
		{
			if (PlayerController.IsShotAllowed(baseKind))
			{
				BlendTime = UnityEngine.Mathf.Max(0f, ClipLength - 1f / 3f);
			}
			else
			{
				BlendTime = ClipLength;
			}
		}
		return acceleration;
	}

	internal bool HasSpeed()
	{
		// Tests the raw bbv value directly rather than using the Fixed comparison helpers.
		return Speed.bbv != 0;
	}

	/// <summary>
	/// Returns the first entry whose TimeLimit is at least time. With limits 0.3, 0.6 and 100000
	/// and a time of 0.5, it picks the second entry, with the first and third as neighbours.
	/// </summary>
	internal CAnim3D.StrikePosition FindPosition(float time, out CAnim3D.StrikePosition previous, out CAnim3D.StrikePosition next)
	{
		if (Positions != null)
		{
			for (int i = 0; i < Positions.Length; i++)
			{
				if (Positions[i].TimeLimit >= time)
				{
					// At either end the neighbours wrap around when Looping is set; otherwise they
					// are null.
					previous = ((i > 0) ? Positions[i - 1] : (Looping ? Positions[Positions.Length - 1] : null));
					next = ((i < Positions.Length - 1) ? Positions[i + 1] : (Looping ? Positions[0] : null));
					return Positions[i];
				}
			}
		}
		// With no Positions, or no limit that matches, the default entry is returned and also
		// serves as both neighbours when looping.
		next = (previous = (Looping ? DefaultPositions[0] : null));
		return DefaultPositions[0];
	}

	internal float GetIkParam(PlayerController.CurveKind curve, bool afterImpact)
	{
		return IkSmoothValues[ConfigStore.dzl(afterImpact)][(int)curve];
	}

	static CAnim3D()
	{
		IkSmoothNames = new string[3] { "handvertical", "handhorizontal", "handrotation" };
		IkMethodNames = new string[2] { "rotation", "linear" };
		EasingPresets = new float[9] { 0f, -1f, 1f, -0.5f, 0.5f, -0.25f, 0.25f, -0.75f, 0.75f };
		FlagTable = new bool[69];
		RegPositions = new CAnim3D.StrikePosition[1]
		{
			new CAnim3D.StrikePosition
			{
				Kind = CAnim3D.StrikePosition.PositionKind.Reg
			}
		};
		DefaultPositions = new CAnim3D.StrikePosition[1] { new CAnim3D.StrikePosition() };
		PositionNames = new string[5] { "Free", "Reg", "Alt", "Sweet", "Stable" };
	}

	internal class IkSmoothing
	{
		internal Pose[] Segments;

		internal float Target;

		internal float Curvature;

		internal IkSmoothing(int count)
		{
			Segments = new Pose[count];
		}

		/// <summary>
		/// Returns 0 when Target is within 0.01 of start. Progress is capped at 1 but not held
		/// above 0, so a time before start passes a negative input to Ease.
		/// </summary>
		internal float Evaluate(float time, float start)
		{
			if (UnityEngine.Mathf.Abs(Target - start) < 0.01f)
			{
				return 0f;
			}
			float progress = UnityEngine.Mathf.Min(1f, (time - start) / (Target - start));
			return Ease(progress);
		}

		internal float Ease(float progress)
		{
			// Each half is rescaled to the range 0 to 1 before dap, with Curvature as one control
			// value. For example, progress 0.75 evaluates the second half at 0.5.
			if (!(progress < 0.5f))
			{
				return FixedMath.dap(0f, Curvature, 1f, 1f, (progress - 0.5f) * 2f);
			}
			return FixedMath.dap(0f, 0f, Curvature, 1f, progress * 2f);
		}

		internal struct Pose
		{
			internal UnityEngine.Vector3 Position;

			internal UnityEngine.Quaternion Rotation;

			/// <summary>
			/// Stores world values when there is no reference, local values when the reference is
			/// the bone's parent, and values relative to the reference otherwise.
			/// </summary>
			internal void Set(UnityEngine.Transform bone, UnityEngine.Transform reference)
			{
				if (reference == null)
				{
					Position = bone.position;
					Rotation = bone.rotation;
					return;
				}
				if (reference == bone.parent)
				{
					Position = bone.localPosition;
					Rotation = bone.localRotation;
					return;
				}
				Position = reference.InverseTransformPoint(bone.position);
				Rotation = UnityEngine.Quaternion.Inverse(reference.rotation) * bone.rotation;
			}
		}
	}

	internal class StrikePosition
	{
		internal PositionKind Kind;

		internal float HandOffset;

		internal bool R2ohPrefix;

		/// <summary>
		/// The large default lets an entry without a time limit match any time in FindPosition.
		/// </summary>
		internal float TimeLimit = 100000f;

		internal enum PositionKind
		{
			Free,
			Reg,
			Alt,
			Sweet,
			Stable,
			Count
		}
	}

	internal enum Stage
	{
		Idle,
		Loading,
		Done,
		Count
	}
}
