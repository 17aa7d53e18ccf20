// Stand-in for Unity's Animator and animation assets: keeps the controller, parameters, speeds and the state played; poses are not animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2,
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
	}

	public class Avatar : Object
	{
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }

		public float frameRate { get; set; } = 60f;

		public WrapMode wrapMode { get; set; }
	}

	// The clips come from the controller asset, and no art is shipped: a controller has none.
	public class RuntimeAnimatorController : Object
	{
		public virtual AnimationClip[] animationClips
		{
			get { return new AnimationClip[0]; }
		}
	}

	// Puts other clips in the place of the controller's clips, by the name of the clip replaced.
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		private readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			this.runtimeAnimatorController = controller;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; private set; }

		// The clip that plays in the place of the named one: its override, or the clip itself.
		public AnimationClip this[string name]
		{
			get
			{
				AnimationClip clip;
				if (this.m_Overrides.TryGetValue(name, out clip))
				{
					return clip;
				}
				return this.runtimeAnimatorController == null ? null : Array.Find(this.runtimeAnimatorController.animationClips, c => c != null && c.name == name);
			}
			set
			{
				if (value == null)
				{
					this.m_Overrides.Remove(name);
				}
				else
				{
					this.m_Overrides[name] = value;
				}
			}
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				AnimationClip[] clips = this.runtimeAnimatorController == null ? new AnimationClip[0] : (AnimationClip[])this.runtimeAnimatorController.animationClips.Clone();
				for (int i = 0; i < clips.Length; i++)
				{
					AnimationClip clip;
					if (clips[i] != null && this.m_Overrides.TryGetValue(clips[i].name, out clip))
					{
						clips[i] = clip;
					}
				}
				return clips;
			}
		}
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }

		public float normalizedTime { get; internal set; }

		public float length { get; internal set; }

		public float speed { get; internal set; }

		public float speedMultiplier { get; internal set; }
	}

	// Playing a state makes it current at once (there are no transitions) and Update moves its time on.
	public class Animator : Behaviour
	{
		private class State
		{
			public Animator owner;

			public AnimatorStateInfo[] layers = new AnimatorStateInfo[0];

			public Dictionary<int, float> floats = new Dictionary<int, float>();

			public Dictionary<int, bool> bools = new Dictionary<int, bool>();
		}

		// The names that StringToHash has seen, so that a state played by its hash can be found again.
		private static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();

		private State m_State;

		// The layers of the game's controller, in order (its state hashes name them).
		private static readonly string[] LayerNames = { "Base", "Legs" };

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public Avatar avatar { get; set; }

		public float speed { get; set; } = 1f;

		public AnimatorUpdateMode updateMode { get; set; }

		// Unity hashes names with CRC-32 of their UTF-8 bytes.
		public static int StringToHash(string name)
		{
			int hash = (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? string.Empty));
			lock (Animator.HashNames)
			{
				Animator.HashNames[hash] = name;
			}
			return hash;
		}

		public string GetLayerName(int layerIndex)
		{
			return Animator.LayerNames[layerIndex];
		}

		public void SetFloat(int id, float value)
		{
			this.Current.floats[id] = value;
		}

		public void SetBool(string name, bool value)
		{
			this.Current.bools[Animator.StringToHash(name)] = value;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			this.Play(Animator.StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			this.Enter(stateNameHash, layer, normalizedTime, false);
		}

		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			this.PlayInFixedTime(Animator.StringToHash(stateName), layer, fixedTime);
		}

		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			this.Enter(stateNameHash, layer, fixedTime, true);
		}

		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			this.Enter(stateHashName, layer, normalizedTimeOffset, false);
		}

		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			this.Enter(stateHashName, layer, fixedTimeOffset, true);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo[] layers = this.Current.layers;
			return layerIndex < layers.Length ? layers[layerIndex] : default(AnimatorStateInfo);
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return default(AnimatorStateInfo);
		}

		// Moves the time of every layer's state on by deltaTime at the animator's speed.
		public void Update(float deltaTime)
		{
			AnimatorStateInfo[] layers = this.Current.layers;
			for (int i = 0; i < layers.Length; i++)
			{
				if (layers[i].length > 0f)
				{
					layers[i].normalizedTime += deltaTime * this.speed * layers[i].speed * layers[i].speedMultiplier / layers[i].length;
				}
			}
		}

		// The state lives in an object of this animator's own, made again when a copy (Instantiate)
		// first touches it, so that copies never share their state.
		private State Current
		{
			get
			{
				if (this.m_State == null || this.m_State.owner != this)
				{
					State state = new State { owner = this };
					if (this.m_State != null)
					{
						state.layers = (AnimatorStateInfo[])this.m_State.layers.Clone();
						state.floats = new Dictionary<int, float>(this.m_State.floats);
						state.bools = new Dictionary<int, bool>(this.m_State.bools);
					}
					this.m_State = state;
				}
				return this.m_State;
			}
		}

		// Makes the state current on the layer (-1: the first), at a time given in seconds or
		// normalised; no time given keeps the time of a state already playing, else starts at 0.
		private void Enter(int hash, int layer, float time, bool seconds)
		{
			State current = this.Current;
			layer = Math.Max(layer, 0);
			if (current.layers.Length <= layer)
			{
				Array.Resize(ref current.layers, layer + 1);
			}
			string name;
			lock (Animator.HashNames)
			{
				Animator.HashNames.TryGetValue(hash, out name);
			}
			string prefix = Animator.LayerNames[layer] + ".";
			int fullPathHash = hash;
			if (name != null && !name.StartsWith(prefix, StringComparison.Ordinal))
			{
				fullPathHash = Animator.StringToHash(prefix + name);
			}
			else if (name != null)
			{
				name = name.Substring(prefix.Length);
			}
			AnimatorStateInfo previous = current.layers[layer];
			// Without the controller's motions a state lasts one second.
			AnimatorStateInfo info = new AnimatorStateInfo
			{
				fullPathHash = fullPathHash,
				length = 1f,
				speed = 1f,
				speedMultiplier = 1f,
			};
			if (float.IsNegativeInfinity(time))
			{
				info.normalizedTime = previous.fullPathHash == fullPathHash ? previous.normalizedTime : 0f;
			}
			else
			{
				info.normalizedTime = seconds ? time / info.length : time;
			}
			current.layers[layer] = info;
		}
	}
}
