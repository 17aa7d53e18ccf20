using System.Collections.Generic;
using UnityEngine;

// Keeps the last textures loaded by name, at most Capacity of them: loading one more lets the oldest
// go (destroyed when it was read from a file).
internal class TextureLoader
{
	private readonly int m_Capacity;

	private readonly List<string> m_Order = new List<string>();

	private readonly Dictionary<string, Texture2D> m_Textures = new Dictionary<string, Texture2D>();

	private readonly HashSet<string> m_Owned = new HashSet<string>();

	internal TextureLoader(int capacity)
	{
		this.m_Capacity = Mathf.Max(1, capacity);
	}

	// The texture path (Menu/Art/Name, without extension), or null when there is none.
	internal Texture2D Load(string path, bool mustExist)
	{
		Texture2D texture;
		if (this.m_Textures.TryGetValue(path, out texture))
		{
			this.m_Order.Remove(path);
			this.m_Order.Add(path);
			return texture;
		}
		bool owned = false;
		texture = FileUtil.LoadTexture(path, ref owned, mustExist, false, false, false);
		if (texture == null)
		{
			return null;
		}
		while (this.m_Order.Count >= this.m_Capacity)
		{
			this.Drop(this.m_Order[0]);
		}
		this.m_Order.Add(path);
		this.m_Textures.Add(path, texture);
		if (owned)
		{
			this.m_Owned.Add(path);
		}
		return texture;
	}

	private void Drop(string path)
	{
		Texture2D texture = this.m_Textures[path];
		if (this.m_Owned.Remove(path))
		{
			Object.Destroy(texture);
		}
		this.m_Textures.Remove(path);
		this.m_Order.Remove(path);
	}

	// Lets every texture go.
	internal void cxr()
	{
		while (this.m_Order.Count > 0)
		{
			this.Drop(this.m_Order[0]);
		}
	}
}
