// Stand-in for the UnityEngine.Rendering enums the game sets.
namespace UnityEngine.Rendering
{
	/// <summary>
	/// Unity's TwoSided, value 2, is not in this stub.
	/// </summary>
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		ShadowsOnly = 3,
	}

	public enum ReflectionProbeMode
	{
		Realtime = 1,
	}

	public enum ReflectionProbeRefreshMode
	{
		ViaScripting = 2,
	}

	public enum ReflectionProbeTimeSlicingMode
	{
		IndividualFaces = 1,
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		Simple = 3,
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
	}

	public enum GraphicsTier
	{
		Tier1 = 0,
		Tier2 = 1,
		Tier3 = 2,
	}
}
