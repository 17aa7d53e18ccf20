using UnityEngine;

// The game's extension methods on engine types: the mesh tools of the player descriptions
// (CPlayerDesc) and the scaling of the court snapshot (CGameTe).
internal static class UnityExtensions
{
	// A folder path ending in exactly one '/', ready for a file name to be appended ("" stays "").
	internal static string MakeSureThereIsNoTrailingSepator(this string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return string.Empty;
		}
		return path.Replace('\\', '/').TrimEnd('/') + "/";
	}

	// Meshes are stored as assets only by the editor; a running game just names the mesh after the
	// file it would be saved to.
	internal static void Save(this Mesh mesh, string path)
	{
		mesh.name = FileUtil.GetFileName(path);
	}

	// A copy of the mesh, with the first sub-mesh's indices replaced when indices are given, and
	// with the blend shapes only when asked; null for no mesh.
	internal static Mesh Dup(this Mesh source, int[] indices, bool withBlendShapes)
	{
		if (source == null)
		{
			return null;
		}
		Mesh copy = new Mesh();
		copy.name = source.name;
		copy.vertices = source.vertices;
		copy.normals = source.normals;
		copy.tangents = source.tangents;
		copy.uv = source.uv;
		copy.boneWeights = source.boneWeights;
		copy.bindposes = source.bindposes;
		for (int i = 0; i < source.subMeshCount; i++)
		{
			copy.SetIndices((i == 0 && indices != null) ? indices : source.GetIndices(i), source.GetTopology(i), i);
		}
		if (withBlendShapes)
		{
			int count = source.vertexCount;
			for (int s = 0; s < source.blendShapeCount; s++)
			{
				for (int f = 0; f < source.GetBlendShapeFrameCount(s); f++)
				{
					Vector3[] vertices = new Vector3[count];
					Vector3[] normals = new Vector3[count];
					Vector3[] tangents = new Vector3[count];
					source.GetBlendShapeFrameVertices(s, f, vertices, normals, tangents);
					copy.AddBlendShapeFrame(source.GetBlendShapeName(s), source.GetBlendShapeFrameWeight(s, f), vertices, normals, tangents);
				}
			}
		}
		return copy;
	}

	// A new texture scaled by factor. Each pixel averages the source pixels under a box filter
	// filterWidth pixels of the result wide (1 is a plain area average, more softens); offset shifts
	// the sampling by that many result pixels. The pixel buffers are reused when given.
	internal static Texture2D Scale(this Texture2D source, float factor, bool mipChain, float filterWidth, int offset, Color32[] sourcePixels, Color32[] pixels)
	{
		int width = Mathf.Max(1, Mathf.RoundToInt(source.width * factor));
		int height = Mathf.Max(1, Mathf.RoundToInt(source.height * factor));
		Color32[] from = sourcePixels ?? source.GetPixels32();
		if (pixels == null || pixels.Length != width * height)
		{
			pixels = new Color32[width * height];
		}
		float stepX = (float)source.width / width;
		float stepY = (float)source.height / height;
		float half = Mathf.Max(1f, filterWidth) * 0.5f;
		for (int y = 0; y < height; y++)
		{
			int y0 = Mathf.Clamp(Mathf.FloorToInt((y + offset + 0.5f - half) * stepY), 0, source.height - 1);
			int y1 = Mathf.Clamp(Mathf.CeilToInt((y + offset + 0.5f + half) * stepY), y0 + 1, source.height);
			for (int x = 0; x < width; x++)
			{
				int x0 = Mathf.Clamp(Mathf.FloorToInt((x + offset + 0.5f - half) * stepX), 0, source.width - 1);
				int x1 = Mathf.Clamp(Mathf.CeilToInt((x + offset + 0.5f + half) * stepX), x0 + 1, source.width);
				int r = 0, g = 0, b = 0, a = 0;
				for (int sy = y0; sy < y1; sy++)
				{
					for (int sx = x0; sx < x1; sx++)
					{
						Color32 c = from[sy * source.width + sx];
						r += c.r;
						g += c.g;
						b += c.b;
						a += c.a;
					}
				}
				int n = (x1 - x0) * (y1 - y0);
				pixels[y * width + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
			}
		}
		Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
		result.SetPixels32(pixels);
		result.Apply();
		return result;
	}
}
