using Unity.Collections;
using UnityEngine;

// Texture helpers for the outfit builder.
internal static class @is
{
	// Fills the lower mip levels that follow level 0 in pixels (the texture's raw Color32 data)
	// from the level above, so the texture can be applied without Unity rebuilding them. Each
	// texel is the mean of its 2x2 parents; alpha is raised by alphaScale per level so alpha-tested
	// parts keep their coverage at a distance, and normal maps are renormalised.
	internal static void dyn(Texture2D texture, NativeArray<Color32> pixels, bool mipChain, float alphaScale, bool normalMap)
	{
		if (!mipChain || texture == null)
		{
			return;
		}
		int width = texture.width;
		int height = texture.height;
		int start = 0;
		while ((width > 1 || height > 1) && start + width * height < pixels.Length)
		{
			int next = start + width * height;
			int w = Mathf.Max(1, width / 2);
			int h = Mathf.Max(1, height / 2);
			if (next + w * h > pixels.Length)
			{
				break;
			}
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Color sum = new Color(0f, 0f, 0f, 0f);
					for (int k = 0; k < 4; k++)
					{
						int px = Mathf.Min(width - 1, x * 2 + (k & 1));
						int py = Mathf.Min(height - 1, y * 2 + (k >> 1));
						sum += (Color)pixels[start + py * width + px];
					}
					Color mean = sum * 0.25f;
					mean.a = Mathf.Clamp01(mean.a * alphaScale);
					if (normalMap)
					{
						Vector3 n = new Vector3(mean.r * 2f - 1f, mean.g * 2f - 1f, mean.b * 2f - 1f).normalized;
						mean.r = n.x * 0.5f + 0.5f;
						mean.g = n.y * 0.5f + 0.5f;
						mean.b = n.z * 0.5f + 0.5f;
					}
					pixels[next + y * w + x] = mean;
				}
			}
			start = next;
			width = w;
			height = h;
		}
	}
}
