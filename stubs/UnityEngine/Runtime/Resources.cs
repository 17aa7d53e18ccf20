// Stand-in for Unity's Resources, AssetBundle and TextAsset: the art is not shipped, so loads give blank placeholders.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// Not Unity's: lets the host give a blank prefab the parts the game reads in it (a model's rig, an
		// animation list's entries), as the real asset has them.
		public static event Action<string, GameObject> placeholderMade;

		public static Object Load(string path, Type systemTypeInstance)
		{
			return Resources.Blank(path, systemTypeInstance);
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
					// A placeholder model: a unit quad drawn with a blank material (a blank texture), with an
					// animator whose controller has no clips.
					Mesh quad = (Mesh)Resources.Blank(name, typeof(Mesh));
					quad.vertices = new Vector3[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, -0.5f) };
					quad.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
					prefab.AddComponent<MeshFilter>().sharedMesh = quad;
					Material material = (Material)Resources.Blank(name, typeof(Material));
					material.mainTexture = (Texture)Resources.Blank(name, typeof(Texture2D));
					prefab.AddComponent<MeshRenderer>().sharedMaterial = material;
					prefab.AddComponent<Animator>().runtimeAnimatorController = (RuntimeAnimatorController)Resources.Blank(name, typeof(RuntimeAnimatorController));
					Resources.placeholderMade?.Invoke(path, prefab);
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
