// Stand-in for the Unity editor attributes the game puts on its members: they only mark, nothing reads them.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName)
		{
			this.menuItem = itemName;
		}

		public readonly string menuItem;
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}

		public readonly string tooltip;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public readonly float min;
		public readonly float max;
	}

	// Marks a static method that Unity's player runs once at start-up.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
	}
}
