// Stand-in for Unity's Resources, AssetBundle and TextAsset: the art is not shipped, so loads give blank placeholders.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// Set by the host (the player): fills a placeholder whose content the game reads, such as the entries of an
		// animation list.
		public static Action<string, Object> FillPlaceholder;

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Resources.Blank(path, systemTypeInstance);
			Resources.FillPlaceholder?.Invoke(path, asset);
			return asset;
		}

		// A new blank object of the asked type named after the path's last part; a GameObject or component is a prefab
		// (an asset outside the scene).
		internal static Object Blank(string path, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = new GameObject(name, true);
				if (type == typeof(GameObject))
				{
					// A placeholder model: a unit quad drawn with a blank material.
					Mesh quad = (Mesh)Resources.Blank(name, typeof(Mesh));
					quad.vertices = new Vector3[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, -0.5f) };
					quad.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
					prefab.AddComponent<MeshFilter>().sharedMesh = quad;
					prefab.AddComponent<MeshRenderer>().sharedMaterial = (Material)Resources.Blank(name, typeof(Material));
					return prefab;
				}
				return type == typeof(Transform) ? prefab.transform : prefab.AddComponent(type);
			}
			Object blank = (Object)Activator.CreateInstance(type, true);
			blank.name = name;
			return blank;
		}
	}

	public class AssetBundle : Object
	{
		// A bundle file that exists loads (its assets are blank placeholders); a missing one gives null, as in Unity.
		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)this.LoadAsset(name, typeof(T));
		}

		public Object LoadAsset(string name, Type type)
		{
			return this.destroyed ? null : Resources.Blank(name, type);
		}

		// Placeholders are made on demand, so a stand-in bundle names no assets.
		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			this.destroyed = true;
		}
	}

	public class TextAsset : Object
	{
		public string text
		{
			get { return ""; }
		}
	}
}
