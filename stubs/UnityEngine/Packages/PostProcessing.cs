// Stand-in for the post-processing stack: profiles and layers keep their settings; nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	public class ParameterOverride<T>
	{
		public T value;
	}

	public class FloatParameter : ParameterOverride<float>
	{
	}

	public class PostProcessEffectSettings : Object
	{
		public bool active = true;
	}

	public class AmbientOcclusion : PostProcessEffectSettings
	{
		public FloatParameter intensity = new FloatParameter();
	}

	public class PostProcessProfile : Object
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		// The profile's first effect of type T.
		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings effect in this.settings)
			{
				// Any subclass of T matches here too, while the package's TryGetSettings matches
				// only effects whose type is exactly T.
				if (effect is T found)
				{
					outSetting = found;
					return true;
				}
			}
			outSetting = null;
			return false;
		}
	}

	public class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile profile;
	}

	public class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing
		{
			None = 0,
			FastApproximateAntialiasing = 1,
			SubpixelMorphologicalAntialiasing = 2,
		}

		public Antialiasing antialiasingMode;
	}
}
