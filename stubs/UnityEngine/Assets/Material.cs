// Stand-in for Unity's Material and Shader: a material keeps the properties set on it and gives them back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

		// Each property name gets its own id, the first time it is asked for.
		public static int PropertyToID(string name)
		{
			lock (Shader.Ids)
			{
				int id;
				if (!Shader.Ids.TryGetValue(name, out id))
				{
					id = Shader.Ids.Count + 1;
					Shader.Ids.Add(name, id);
				}
				return id;
			}
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

		private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

		private readonly Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();

		// A blank material, as the stand-in's Resources loads one.
		private Material()
		{
		}

		public Material(Material source)
		{
			this.name = source.name;
			this.m_Floats = new Dictionary<int, float>(source.m_Floats);
			this.m_Colors = new Dictionary<int, Color>(source.m_Colors);
			this.m_Textures = new Dictionary<int, Texture>(source.m_Textures);
		}

		/// <summary>
		/// Any property name is stored and read back here, since there is no shader; where Unity
		/// logs an error because the material's shader lacks a property such as _Color, this stub
		/// gives the default, all-zero colour.
		/// </summary>
		public Color color
		{
			get { return this.GetColor("_Color"); }
			set { this.SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return this.GetTexture("_MainTex"); }
			set { this.SetTexture("_MainTex", value); }
		}

		public void SetFloat(string name, float value)
		{
			this.m_Floats[Shader.PropertyToID(name)] = value;
		}

		public float GetFloat(string name)
		{
			float value;
			return this.m_Floats.TryGetValue(Shader.PropertyToID(name), out value) ? value : 0f;
		}

		public void SetColor(string name, Color value)
		{
			this.m_Colors[Shader.PropertyToID(name)] = value;
		}

		public Color GetColor(string name)
		{
			Color value;
			return this.m_Colors.TryGetValue(Shader.PropertyToID(name), out value) ? value : default(Color);
		}

		public void SetTexture(string name, Texture value)
		{
			this.SetTexture(Shader.PropertyToID(name), value);
		}

		public void SetTexture(int nameID, Texture value)
		{
			this.m_Textures[nameID] = value;
		}

		public Texture GetTexture(string name)
		{
			return this.GetTexture(Shader.PropertyToID(name));
		}

		public Texture GetTexture(int nameID)
		{
			Texture value;
			return this.m_Textures.TryGetValue(nameID, out value) ? value : null;
		}
	}
}
