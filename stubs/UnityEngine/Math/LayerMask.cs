// Stand-in for Unity's LayerMask: the project's layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers 0-5, then the game's own layers from 8 up.
		private static readonly string[] LayerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Player", "Menu3D", "InDark",
		};

		// The layer index of a name, or -1 when no layer has it.
		public static int NameToLayer(string layerName)
		{
			return layerName == null ? -1 : Array.IndexOf(LayerMask.LayerNames, layerName);
		}
	}
}
