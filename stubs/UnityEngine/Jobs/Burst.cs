// Stand-in for Unity.Burst: the marks for the Burst compiler, which does not exist here (jobs run as plain C#).
using System;

namespace Unity.Burst
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
	public sealed class BurstCompileAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Method)]
	public sealed class NoAliasAttribute : Attribute
	{
	}
}
