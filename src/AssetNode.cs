using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// A node of the chain of asset bundle sets (FileUtil.ixg) that the animation lists are searched in.
internal class AssetNode : ListNode
{
	// Bundles[0] are the node's bundles.
	internal AssetNode.AssetBundleRef[][] Bundles;

	// A named bundle of AssetBundles/, opened when it is made; Bundle stays null when the file is missing.
	internal class AssetBundleRef
	{
		internal string lu;

		internal AssetBundle Bundle;

		internal AssetBundleRef(string name, bool mustExist)
		{
			this.lu = name;
			this.Bundle = FileUtil.ehj(name, mustExist);
		}

		// The files of a folder that match the pattern, as FileUtil.ehv lists them; from the bundle's
		// assets when it is open and the disk is not asked for.
		internal string[] ListFiles(string folder, string pattern, bool withFolder, bool b, bool c, bool disk)
		{
			if (disk || this.Bundle == null)
			{
				return FileUtil.ehv(folder, pattern, withFolder, b, c, disk);
			}
			string prefix = ("assets/" + folder).ToLowerInvariant().TrimEnd('/') + "/";
			Regex match = new Regex("^" + Regex.Escape(pattern.ToLowerInvariant()).Replace("\\*", ".*").Replace("\\?", ".") + "$");
			List<string> names = new List<string>();
			foreach (string asset in this.Bundle.GetAllAssetNames())
			{
				string name = asset.StartsWith(prefix) ? asset.Substring(prefix.Length) : null;
				if (name != null && name.IndexOf('/') < 0 && match.IsMatch(name))
				{
					names.Add(withFolder ? folder.TrimEnd('/') + "/" + name : name);
				}
			}
			return names.ToArray();
		}
	}
}
