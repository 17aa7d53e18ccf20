// Stand-in helper for Texture2D.EncodeToJPG: a baseline JPEG encoder (YCbCr 4:4:4, the standard tables of the JPEG specification).
using System;
using System.IO;

namespace UnityEngine
{
	internal static class JpegEncoder
	{
		private static readonly int[] ZigZag =
		{
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63,
		};

		private static readonly int[] LumaQuant =
		{
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99,
		};

		private static readonly int[] ChromaQuant =
		{
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
		};

		private static readonly byte[] DcLumaBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };

		private static readonly byte[] DcChromaBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };

		private static readonly byte[] DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };

		private static readonly byte[] AcLumaBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };

		private static readonly byte[] AcLumaValues =
		{
			0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
			0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
			0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
			0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
			0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
			0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
			0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa,
		};

		private static readonly byte[] AcChromaBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

		private static readonly byte[] AcChromaValues =
		{
			0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
			0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
			0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
			0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
			0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
			0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
			0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa,
		};

		// The DCT basis: c(u) / 2 * cos((2x + 1) u pi / 16), at [u * 8 + x].
		private static readonly double[] Cosines = JpegEncoder.BuildCosines();

		private static double[] BuildCosines()
		{
			double[] table = new double[64];
			for (int u = 0; u < 8; u++)
			{
				for (int x = 0; x < 8; x++)
				{
					table[u * 8 + x] = (u == 0 ? Math.Sqrt(0.5) : 1.0) * 0.5 * Math.Cos((2 * x + 1) * u * Math.PI / 16);
				}
			}
			return table;
		}

		// A Huffman table: code and length of each symbol.
		private class Huffman
		{
			public readonly int[] Code = new int[256];

			public readonly int[] Length = new int[256];

			public Huffman(byte[] bits, byte[] values)
			{
				int code = 0, k = 0;
				for (int len = 1; len <= 16; len++)
				{
					for (int i = 0; i < bits[len - 1]; i++, k++)
					{
						this.Code[values[k]] = code++;
						this.Length[values[k]] = len;
					}
					code <<= 1;
				}
			}
		}

		private class BitWriter
		{
			public readonly MemoryStream Output = new MemoryStream();

			private int m_Buffer;

			private int m_Count;

			public void Write(int bits, int length)
			{
				for (int i = length - 1; i >= 0; i--)
				{
					this.m_Buffer = (this.m_Buffer << 1) | ((bits >> i) & 1);
					if (++this.m_Count == 8)
					{
						this.Output.WriteByte((byte)this.m_Buffer);
						if (this.m_Buffer == 0xFF)
						{
							this.Output.WriteByte(0);
						}
						this.m_Buffer = 0;
						this.m_Count = 0;
					}
				}
			}

			// Pads the last byte with one bits.
			public void Flush()
			{
				while (this.m_Count != 0)
				{
					this.Write(1, 1);
				}
			}
		}

		// pixels: rows from the bottom, as Texture2D keeps them.
		internal static byte[] Encode(int width, int height, Color32[] pixels, int quality)
		{
			quality = Math.Clamp(quality, 1, 100);
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			int[][] quant = { JpegEncoder.Scale(JpegEncoder.LumaQuant, scale), JpegEncoder.Scale(JpegEncoder.ChromaQuant, scale) };
			Huffman[] dc = { new Huffman(JpegEncoder.DcLumaBits, JpegEncoder.DcValues), new Huffman(JpegEncoder.DcChromaBits, JpegEncoder.DcValues) };
			Huffman[] ac = { new Huffman(JpegEncoder.AcLumaBits, JpegEncoder.AcLumaValues), new Huffman(JpegEncoder.AcChromaBits, JpegEncoder.AcChromaValues) };

			MemoryStream file = new MemoryStream();
			JpegEncoder.Marker(file, 0xD8, null);
			JpegEncoder.Marker(file, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
			for (int t = 0; t < 2; t++)
			{
				byte[] table = new byte[65];
				table[0] = (byte)t;
				for (int k = 0; k < 64; k++)
				{
					table[k + 1] = (byte)quant[t][JpegEncoder.ZigZag[k]];
				}
				JpegEncoder.Marker(file, 0xDB, table);
			}
			JpegEncoder.Marker(file, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
			JpegEncoder.HuffmanMarker(file, 0x00, JpegEncoder.DcLumaBits, JpegEncoder.DcValues);
			JpegEncoder.HuffmanMarker(file, 0x10, JpegEncoder.AcLumaBits, JpegEncoder.AcLumaValues);
			JpegEncoder.HuffmanMarker(file, 0x01, JpegEncoder.DcChromaBits, JpegEncoder.DcValues);
			JpegEncoder.HuffmanMarker(file, 0x11, JpegEncoder.AcChromaBits, JpegEncoder.AcChromaValues);
			JpegEncoder.Marker(file, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

			BitWriter bits = new BitWriter();
			int[] previousDc = new int[3];
			float[][] block = { new float[64], new float[64], new float[64] };
			for (int by = 0; by < height; by += 8)
			{
				for (int bx = 0; bx < width; bx += 8)
				{
					for (int y = 0; y < 8; y++)
					{
						for (int x = 0; x < 8; x++)
						{
							// Edge blocks repeat the last row and column; the file's rows go from the top.
							int px = Math.Min(bx + x, width - 1);
							int py = height - 1 - Math.Min(by + y, height - 1);
							Color32 c = pixels[py * width + px];
							block[0][y * 8 + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f;
							block[1][y * 8 + x] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
							block[2][y * 8 + x] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
						}
					}
					for (int comp = 0; comp < 3; comp++)
					{
						int table = comp == 0 ? 0 : 1;
						previousDc[comp] = JpegEncoder.EncodeBlock(bits, block[comp], quant[table], dc[table], ac[table], previousDc[comp]);
					}
				}
			}
			bits.Flush();
			bits.Output.WriteTo(file);
			JpegEncoder.Marker(file, 0xD9, null);
			return file.ToArray();
		}

		// Transforms, quantises and writes one block; gives back its DC value.
		private static int EncodeBlock(BitWriter bits, float[] samples, int[] quant, Huffman dc, Huffman ac, int previousDc)
		{
			// The 2-D DCT as two passes of the 1-D one: rows, then columns.
			int[] coefficients = new int[64];
			double[] rows = new double[64];
			for (int y = 0; y < 8; y++)
			{
				for (int u = 0; u < 8; u++)
				{
					double sum = 0;
					for (int x = 0; x < 8; x++)
					{
						sum += samples[y * 8 + x] * JpegEncoder.Cosines[u * 8 + x];
					}
					rows[y * 8 + u] = sum;
				}
			}
			for (int v = 0; v < 8; v++)
			{
				for (int u = 0; u < 8; u++)
				{
					double sum = 0;
					for (int y = 0; y < 8; y++)
					{
						sum += rows[y * 8 + u] * JpegEncoder.Cosines[v * 8 + y];
					}
					coefficients[v * 8 + u] = (int)Math.Round(sum / quant[v * 8 + u]);
				}
			}
			int diff = coefficients[0] - previousDc;
			JpegEncoder.WriteValue(bits, dc, 0, diff);
			int zeros = 0;
			for (int k = 1; k < 64; k++)
			{
				int value = coefficients[JpegEncoder.ZigZag[k]];
				if (value == 0)
				{
					zeros++;
					continue;
				}
				while (zeros > 15)
				{
					bits.Write(ac.Code[0xF0], ac.Length[0xF0]);
					zeros -= 16;
				}
				JpegEncoder.WriteValue(bits, ac, zeros << 4, value);
				zeros = 0;
			}
			if (zeros > 0)
			{
				bits.Write(ac.Code[0x00], ac.Length[0x00]);
			}
			return coefficients[0];
		}

		// The symbol (run | size) then the value's bits, negative values as one less in size bits.
		private static void WriteValue(BitWriter bits, Huffman table, int run, int value)
		{
			int magnitude = Math.Abs(value);
			int size = 0;
			while (magnitude >> size != 0)
			{
				size++;
			}
			int symbol = run | size;
			bits.Write(table.Code[symbol], table.Length[symbol]);
			if (size > 0)
			{
				bits.Write(value < 0 ? value - 1 : value, size);
			}
		}

		private static int[] Scale(int[] table, int scale)
		{
			return Array.ConvertAll(table, q => Math.Clamp((q * scale + 50) / 100, 1, 255));
		}

		private static void Marker(Stream file, int marker, byte[] body)
		{
			file.WriteByte(0xFF);
			file.WriteByte((byte)marker);
			if (body != null)
			{
				file.WriteByte((byte)((body.Length + 2) >> 8));
				file.WriteByte((byte)(body.Length + 2));
				file.Write(body, 0, body.Length);
			}
		}

		private static void HuffmanMarker(Stream file, int tableClassAndId, byte[] bits, byte[] values)
		{
			byte[] body = new byte[1 + 16 + values.Length];
			body[0] = (byte)tableClassAndId;
			Array.Copy(bits, 0, body, 1, 16);
			Array.Copy(values, 0, body, 17, values.Length);
			JpegEncoder.Marker(file, 0xC4, body);
		}
	}
}
