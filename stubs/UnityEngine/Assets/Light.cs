// Stand-in for Unity's lights, reflection probes and scene lighting settings: they keep what is set; nothing is lit.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LightShadows
	{
		None = 0,
		Soft = 2,
	}

	// The game stores its own 0-4 shadow levels in this type.
	public enum ShadowQuality
	{
		Disable = 0,
		HardOnly = 1,
		All = 2,
	}

	public class Light : Behaviour
	{
		public LightShadows shadows { get; set; }

		public int cullingMask { get; set; } = -1;
	}

	public class ReflectionProbe : Behaviour
	{
		private static int s_LastRender;

		public ReflectionProbeMode mode { get; set; }

		public ReflectionProbeRefreshMode refreshMode { get; set; }

		public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }

		public int cullingMask { get; set; } = -1;

		// Nothing is rendered; the id of the request is given back, as in Unity.
		public int RenderProbe()
		{
			return ++ReflectionProbe.s_LastRender;
		}
	}

	public static class RenderSettings
	{
		public static float ambientIntensity { get; set; } = 1f;

		public static float reflectionIntensity { get; set; } = 1f;

		public static Material skybox { get; set; }
	}

	public static class DynamicGI
	{
		// There is no lighting to recompute.
		public static void UpdateEnvironment()
		{
		}
	}
}
