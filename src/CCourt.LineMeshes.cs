/*
 * Builds two flat Unity line meshes for the court from fixed tables and per-line specs, and
 * handles HUD, player and match-status publishing for the same court object. The court-line
 * builder turns each line spec into one or more quads or triangles and passes them to EmitQuad,
 * which merges matching vertices through FindVertex and adds mirrored copies. The second builder
 * writes every quad directly without merging. Both builders size their arrays up front and assert
 * that they were filled exactly, so any change to the tables must keep the capacities in step. The
 * remaining methods read player and match state and write values to ConfigStore "Intern" keys or
 * MatchState2.
 */
using System;
using System.Diagnostics;
using UnityEngine;

internal partial class CCourt
{
	internal void BuildCourtLinesMesh(Mesh mesh, bool singles)
	{
		// The capacities must equal the exact number of unique vertices and indices the selected
		// LineSegments set produces, because the asserts at the end require an exact fill.
		int vertexCapacity;
		int indexCapacity;
		if (singles)
		{
			vertexCapacity = 78;
			indexCapacity = 312;
		}
		else
		{
			vertexCapacity = 110;
			indexCapacity = 468;
		}
		Vector3[] vertices = new Vector3[vertexCapacity];
		Vector2[] uvs = new Vector2[vertexCapacity];
		int[] indices = new int[indexCapacity];
		// Half-width padding added to the 7-unit line width, giving 7.875 before scaling.
		float lineInset = 0.875f;
		float[] uCoords = new float[]
		{
			0.0625f,
			0.9375f,
			0f
		};
		float halfWidth = 7f + lineInset;
		float innerOffset = 0f;
		// The wider strip is 2.5 times halfWidth, so 7.875 gives 19.6875 before any screen-height
		// extra is added.
		float outerWidth = halfWidth * 2.5f;
		float extra = (float)Screen.height;
		if (this.CameraMode == CCourt.CameraMode2.SecondServe)
		{
			extra *= 0.5f;
		}
		// Widens the lines on short screens. For a height of 480: (600 - 480) / 200 = 0.6, and 0.6
		// × 7.875 = 4.725. A height of 600 or more gives 0, and the factor is capped at 1.5.
		// SecondServe halves the height before this step.
		extra = halfWidth * Mathf.Clamp((600f - extra) / 200f, 0f, 1.5f);
		// When the MultiSample setting is above 1, half a halfWidth (3.9375) is taken back, which
		// can leave extra negative.
		if (ConfigStore.Config.enb("Display", "MultiSample", 0, true) > 1)
		{
			extra -= halfWidth * 0.5f;
		}
		outerWidth += extra;
		// Widths are worked out in the same units as the line positions, then scaled by 0.01 like
		// every position below.
		halfWidth *= 0.01f;
		innerOffset *= 0.01f;
		outerWidth *= 0.01f;
		Vector3[] corners = new Vector3[8];
		Vector3[] quad = new Vector3[4];
		Vector2[] cornerUvs = new Vector2[8];
		Vector2[] quadUvs = new Vector2[4];
		// Both orders tell which corner slot takes the start edge, the end edge, the inner side
		// and the outer side. sideOrder swaps the roles of corners 0 and 2 for lines that are not
		// baselines.
		int[] baseOrder = new int[]
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7
		};
		int[] sideOrder = new int[]
		{
			2,
			1,
			0,
			3,
			4,
			5,
			6,
			7
		};
		// Three triangles and two quads that cover a rectangle split through the edge midpoints
		// (corners 4, 6 and 7) and the centre (corner 5). Entries below 4 are rotated by Hits
		// before use.
		int[][] subQuads = new int[][]
		{
			new int[]
			{
				0,
				4,
				5
			},
			new int[]
			{
				0,
				5,
				3
			},
			new int[]
			{
				5,
				6,
				3
			},
			new int[]
			{
				4,
				1,
				7,
				5
			},
			new int[]
			{
				5,
				7,
				2,
				6
			}
		};
		int usedVertices = 0;
		int usedIndices = 0;
		foreach (CCourt.LineSpec line in CCourt.LineSegments[ConfigStore.dzl(singles)])
		{
			// IsSideline is recomputed on every pass from XPosition and a reference value. The
			// reference depends on IsBaseline and singles, and is Fixed.dda(1189) for lines that
			// are not baselines.
			line.IsSideline = Fixed.ddx(line.XPosition, line.IsBaseline ? (singles ? CCourt.BaseStep : CCourt.ActiveLineMark) : Fixed.dda(1189));
			// axis is 0 (x) for baselines and 2 (z) otherwise, and XOR with 2 swaps it to the
			// other horizontal axis.
			int axis = line.IsBaseline ? 0 : 2;
			int crossAxis = axis ^ 2;
			float position = line.XPosition.dde() * 0.01f;
			float start = line.YPosition.dde() * 0.01f;
			// When Hits is 0 or more, the line has zero length here and gets its extent from the
			// extension adjustments below.
			float end = (line.Hits >= 0) ? start : (line.ZPosition.dde() * 0.01f);
			int[] order = line.IsBaseline ? baseOrder : sideOrder;
			ArrayUtil.ckh(cornerUvs);
			// Only the x and z parts of corners 0 to 3 are written. Their y stays at its initial 0
			// for every line.
			for (int i = 0; i < 4; i++)
			{
				corners[i][axis] = position;
			}
			corners[order[0]][crossAxis] = start;
			corners[order[1]][crossAxis] = start;
			corners[order[2]][crossAxis] = end;
			corners[order[3]][crossAxis] = end;
			float inner = innerOffset;
			float width = line.IsBaseline ? halfWidth : outerWidth;
			float length = line.IsBaseline ? outerWidth : halfWidth;
			float extension = length;
			// A line at position 0 is centred: width and inner both become half the width, so the
			// strip straddles 0. Otherwise the strip runs from position - width up to position +
			// innerOffset.
			if (position == 0f)
			{
				inner = (width = width * 0.5f);
			}
			corners[order[1]][axis] += inner;
			corners[order[2]][axis] += inner;
			corners[order[0]][axis] -= width;
			corners[order[3]][axis] -= width;
			// In a net zone with bit 0 of Bounces clear, the start edge is pushed back by the full
			// extension instead of the inner offset.
			if (line.IsNetZone && (line.Bounces & 1) == 0)
			{
				corners[order[0]][crossAxis] -= extension;
				corners[order[1]][crossAxis] -= extension;
			}
			else
			{
				corners[order[0]][crossAxis] += inner;
				corners[order[1]][crossAxis] += inner;
			}
			// For a zero-length line at 0, both edges move inward by half the extension. Otherwise
			// only the end edge moves by the full extension.
			if (line.Hits >= 0)
			{
				if (start == 0f)
				{
					corners[order[0]][crossAxis] += extension * 0.5f;
					corners[order[1]][crossAxis] += extension * 0.5f;
					corners[order[2]][crossAxis] -= extension * 0.5f;
					corners[order[3]][crossAxis] -= extension * 0.5f;
				}
				else
				{
					corners[order[2]][crossAxis] -= extension;
					corners[order[3]][crossAxis] -= extension;
				}
			}
			else if (end < 0f)
			{
				if (line.IsNetZone)
				{
					corners[order[2]][crossAxis] += extension;
					corners[order[3]][crossAxis] += extension;
				}
				else
				{
					corners[order[2]][crossAxis] -= inner;
					corners[order[3]][crossAxis] -= inner;
				}
			}
			else if (end > 0f)
			{
			}
			else if (end == 0f && line.IsNetZone)
			{
				corners[order[2]][crossAxis] += extension * 0.5f;
				corners[order[3]][crossAxis] += extension * 0.5f;
			}
			// Bits 0 and 1 of Bounces each stretch a single corner along the line, which skews the
			// quad's start or end.
			if ((line.Bounces & 1) != 0)
			{
				int corner = line.IsBaseline ? 0 : 2;
				corners[corner][crossAxis] -= length;
			}
			if ((line.Bounces & 2) != 0)
			{
				corners[3][crossAxis] += length;
			}
			if (line.Hits >= 0)
			{
				int rotation = line.Hits;
				// Operator precedence makes 1 + rotation & 3 equal (1 + rotation) & 3. With
				// rotation 1, corner 4 is the midpoint of corners 1 and 2, corner 6 of corners 3
				// and 0, and corner 7 of corners 2 and 3.
				corners[4] = (corners[rotation & 3] + corners[1 + rotation & 3]) * 0.5f;
				corners[6] = (corners[2 + rotation & 3] + corners[3 + rotation & 3]) * 0.5f;
				corners[5] = (corners[4] + corners[6]) * 0.5f;
				corners[7] = (corners[1 + rotation & 3] + corners[2 + rotation & 3]) * 0.5f;
				if (line.IsSideline)
				{
					cornerUvs[order[1]][0] = (cornerUvs[order[2]][0] = uCoords[0]);
				}
				else
				{
					cornerUvs[order[1]][0] = (cornerUvs[order[2]][0] = uCoords[1]);
				}
				// Every midpoint and the centre take u = 0.5, so the texture meets itself in the
				// middle of the split rectangle.
				cornerUvs[4][0] = (cornerUvs[5][0] = (cornerUvs[6][0] = (cornerUvs[7][0] = 0.5f)));
				cornerUvs[order[0]][0] = (cornerUvs[order[3]][0] = uCoords[0]);
				for (int i = 0; i < subQuads.Length; i++)
				{
					for (int j = 0; j < subQuads[i].Length; j++)
					{
						int cornerIndex = subQuads[i][j];
						if (cornerIndex < 4)
						{
							cornerIndex = (cornerIndex + rotation & 3);
						}
						quad[j] = corners[cornerIndex];
						quadUvs[j] = cornerUvs[cornerIndex];
					}
					// Each sub-shape passes its own length, 3 or 4, so the triangles emit 3
					// indices and the quads emit 6.
					CCourt.EmitQuad(quad, quadUvs, vertices, uvs, ref usedVertices, indices, ref usedIndices, line.Kind, subQuads[i].Length);
				}
			}
			else if (line.IsSideline)
			{
				// The line is split lengthwise into two halves. The u value runs from the outer
				// edge to 0.5 and back, mirroring the texture across the centre.
				cornerUvs[order[3]][0] = uCoords[0];
				cornerUvs[order[0]][0] = uCoords[0];
				cornerUvs[order[1]][0] = 0.5f;
				cornerUvs[order[2]][0] = 0.5f;
				quad[order[0]] = corners[order[0]];
				quad[order[3]] = corners[order[3]];
				quad[order[1]] = (corners[order[0]] + corners[order[1]]) * 0.5f;
				quad[order[2]] = (corners[order[3]] + corners[order[2]]) * 0.5f;
				CCourt.EmitQuad(quad, cornerUvs, vertices, uvs, ref usedVertices, indices, ref usedIndices, line.Kind, 4);
				cornerUvs[order[3]][0] = 0.5f;
				cornerUvs[order[0]][0] = 0.5f;
				cornerUvs[order[1]][0] = uCoords[0];
				cornerUvs[order[2]][0] = uCoords[0];
				// The second half starts from the midpoints computed for the first, so both halves
				// share those positions and EmitQuad can merge them.
				quad[order[0]] = quad[order[1]];
				quad[order[3]] = quad[order[2]];
				quad[order[1]] = corners[order[1]];
				quad[order[2]] = corners[order[2]];
				CCourt.EmitQuad(quad, cornerUvs, vertices, uvs, ref usedVertices, indices, ref usedIndices, line.Kind, 4);
			}
			else
			{
				cornerUvs[order[3]][0] = uCoords[0];
				cornerUvs[order[0]][0] = uCoords[0];
				cornerUvs[order[1]][0] = uCoords[1];
				cornerUvs[order[2]][0] = uCoords[1];
				CCourt.EmitQuad(corners, cornerUvs, vertices, uvs, ref usedVertices, indices, ref usedIndices, line.Kind, 4);
			}
		}
		// The saved count compares 4 vertices per quad with what was actually used. For example,
		// 312 indices is 52 quads, so 208 − 78 = 130 saved.
		UnityEngine.Debug.LogFormat("Court Lines : {0} vertices & {1} quads ({2} vertices saved)\n", new object[]
		{
			usedVertices,
			usedIndices / 6,
			usedIndices * 4 / 6 - usedVertices
		});
		// Both asserts fail if the tables change without the capacities at the top changing too.
		CAssert.Check(usedVertices == vertices.Length, "");
		CAssert.Check(usedIndices == indices.Length, "");
		Vector3[] normals = new Vector3[vertexCapacity];
		for (int i = 0; i < normals.Length; i++)
		{
			normals[i] = Vector3.up;
		}
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
	}

	/// <summary>
	/// Emits one quad or triangle (count 3 or 4), reusing any vertex that already matches in both
	/// position and UV, and then emits mirrored copies: Default gives all three mirrors, Full mirrors in
	/// x, Half mirrors in z.
	/// </summary>
	internal static void EmitQuad(Vector3[] sourceVertices, Vector2[] sourceUvs, Vector3[] vertices, Vector2[] uvs, ref int vertexCount, int[] indices, ref int indexCount, CCourt.MirrorMode mirror, int count = 4)
	{
		// Each source corner is mirrored for this call's mode. It reuses an existing vertex when
		// one matches, or is appended at vertexCount otherwise. Writing past the preallocated
		// arrays throws.
		for (int j = 0; j < count; j++)
		{
			Vector3 vector = sourceVertices[j];
			Vector2 item = sourceUvs[j];
			switch (mirror)
			{
			case CCourt.MirrorMode.Variant4:
				vector.x = -vector.x;
				break;
			case CCourt.MirrorMode.Variant5:
				vector.z = -vector.z;
				break;
			case CCourt.MirrorMode.Variant6:
				vector.x = -vector.x;
				vector.z = -vector.z;
				break;
			}
			int index = CCourt.FindVertex(vector, item, vertices, uvs, vertexCount);
			if (index < 0)
			{
				index = vertexCount++;
				vertices[index] = vector;
				uvs[index] = item;
			}
			// CCourt.ShotCounters serves as a scratch buffer for the four vertex indices of the
			// shape being emitted.
			CCourt.ShotCounters[j] = index;
		}
		// A reflection in a single axis reverses triangle orientation, so Variant4 and Variant5
		// emit the indices in reverse order. Variant6 flips two axes, which keeps the orientation,
		// so it uses the normal order.
		if (mirror == CCourt.MirrorMode.Variant4 || mirror == CCourt.MirrorMode.Variant5)
		{
			indices[indexCount++] = CCourt.ShotCounters[0];
			indices[indexCount++] = CCourt.ShotCounters[2];
			indices[indexCount++] = CCourt.ShotCounters[1];
			if (count > 3)
			{
				indices[indexCount++] = CCourt.ShotCounters[0];
				indices[indexCount++] = CCourt.ShotCounters[3];
				indices[indexCount++] = CCourt.ShotCounters[2];
			}
		}
		else
		{
			indices[indexCount++] = CCourt.ShotCounters[0];
			indices[indexCount++] = CCourt.ShotCounters[1];
			indices[indexCount++] = CCourt.ShotCounters[2];
			if (count > 3)
			{
				indices[indexCount++] = CCourt.ShotCounters[0];
				indices[indexCount++] = CCourt.ShotCounters[2];
				indices[indexCount++] = CCourt.ShotCounters[3];
			}
		}
		// Only the three base modes recurse, and the mirrored variants do not, so Default yields 4
		// copies and Full or Half yield 2.
		switch (mirror)
		{
		case CCourt.MirrorMode.Default:
			for (CCourt.MirrorMode next = CCourt.MirrorMode.Variant4; next <= CCourt.MirrorMode.Variant6; next++)
			{
				CCourt.EmitQuad(sourceVertices, sourceUvs, vertices, uvs, ref vertexCount, indices, ref indexCount, next, count);
			}
			break;
		case CCourt.MirrorMode.Full:
			CCourt.EmitQuad(sourceVertices, sourceUvs, vertices, uvs, ref vertexCount, indices, ref indexCount, CCourt.MirrorMode.Variant4, count);
			break;
		case CCourt.MirrorMode.Half:
			CCourt.EmitQuad(sourceVertices, sourceUvs, vertices, uvs, ref vertexCount, indices, ref indexCount, CCourt.MirrorMode.Variant5, count);
			break;
		}
	}

	/// <summary>
	/// Linear search over the first count vertices, so merging costs grows with the mesh. Unity's
	/// vector == allows a tiny tolerance, so near-equal positions also merge.
	/// </summary>
	internal static int FindVertex(Vector3 position, Vector2 uv, Vector3[] vertices, Vector2[] uvs, int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (vertices[i] == position && uvs[i] == uv)
			{
				return i;
			}
		}
		return -1;
	}

	internal void BuildNetMesh(Mesh mesh, bool singles)
	{
		// Singles gives (5 − 2) × 2 + 6 = 12 quads and doubles gives 16. Each quad takes 4
		// vertices and 6 indices, with no vertex sharing.
		int quadCount = (5 - (singles ? 2 : 0)) * 2 + 4 + 2;
		Vector3[] vertices = new Vector3[quadCount * 4];
		Vector3[] normals = new Vector3[quadCount * 4];
		Vector2[] uvs = new Vector2[quadCount * 4];
		int[] indices = new int[quadCount * 2 * 3];
		float[] xs = new float[2];
		float[] zs = new float[2];
		float lineInset = 0.875f;
		// The line tables index this array with abs(code) − 1, and a negative code negates the
		// value. Entry 4 is shortened below by the screen-height extra. In singles, entry 3 takes
		// the same source as entry 2.
		float[] distances = new float[]
		{
			1189f,
			640f,
			FixedFactory.dfi(CCourt.BaseStep),
			FixedFactory.dfi(CCourt.ActiveLineMark),
			1167f,
			-1f
		};
		if (singles)
		{
			distances[3] = FixedFactory.dfi(CCourt.BaseStep);
		}
		// Each row is {x start code, x end code, z code, flag}. The z value takes the side sign,
		// and a flag of 0 pulls both x ends 5.25 inward.
		int[][] crossLines = new int[][]
		{
			new int[]
			{
				-4,
				4,
				1,
				1
			},
			new int[]
			{
				-3,
				3,
				2,
				0
			}
		};
		// Each row is {x code, z start code, z end code, flag}. An x code of 0 gives a centred
		// strip from −3.5 to 3.5. A flag of 0 pulls both z ends toward 0 by outerWidth − 7.
		int[][] lengthLines = new int[][]
		{
			new int[]
			{
				4,
				-1,
				1,
				1
			},
			new int[]
			{
				3,
				-1,
				1,
				0
			},
			new int[]
			{
				0,
				-2,
				2,
				0
			},
			new int[]
			{
				0,
				1,
				5,
				0
			},
			new int[]
			{
				0,
				-1,
				-5,
				0
			}
		};
		int[] quadIndices = new int[]
		{
			0,
			2,
			1,
			1,
			2,
			3
		};
		float[] uCoords = new float[]
		{
			0.0625f,
			0.9375f,
			0f
		};
		int vertexCount = 0;
		int triangleCount = 0;
		float halfWidth = 7f + lineInset;
		float innerOffset = 0f;
		float outerWidth = halfWidth * 2.5f;
		float extra = (float)Screen.height;
		if (this.CameraMode == CCourt.CameraMode2.SecondServe)
		{
			extra *= 0.5f;
		}
		extra = halfWidth * Mathf.Clamp((600f - extra) / 200f, 0f, 1.5f);
		distances[4] -= extra;
		if (ConfigStore.Config.enb("Display", "MultiSample", 0, true) > 1)
		{
			extra -= halfWidth * 0.5f;
		}
		outerWidth += extra;
		// Pass 0 draws all five length rows on the positive side. Pass 1 draws only the first two,
		// mirrored to negative x by sign. Each pass also draws both cross rows.
		for (int i = 0; i < 2; i++)
		{
			bool firstSide = i == 0;
			int lineCount = (i == 0) ? 5 : 2;
			float sign = firstSide ? 1f : -1f;
			for (int j = 0; j < lineCount; j++)
			{
				xs[0] = ((lengthLines[j][0] != 0) ? distances[Mathf.Abs(lengthLines[j][0]) - 1] : 0f) * sign;
				xs[1] = 0f;
				zs[0] = distances[Mathf.Abs(lengthLines[j][1]) - 1];
				zs[1] = distances[Mathf.Abs(lengthLines[j][2]) - 1];
				// In singles, the first length row is skipped entirely, which is the quad pair
				// removed in the quadCount formula.
				if (!(j == 0 && singles))
				{
					for (int k = 0; k < 2; k++)
					{
						if (lengthLines[j][k + 1] < 0)
						{
							zs[k] = -zs[k];
						}
					}
					// A nonzero x code gives a strip halfWidth wide on the side of xs[0] away from
					// zero, with the centre edge moved by innerOffset.
					if (lengthLines[j][0] == 0)
					{
						xs[0] = -3.5f - innerOffset;
						xs[1] = -xs[0];
					}
					else
					{
						xs[1] = xs[0];
						if (xs[0] < 0f)
						{
							xs[0] -= innerOffset;
							xs[1] += halfWidth;
						}
						else
						{
							xs[0] -= halfWidth;
							xs[1] += innerOffset;
						}
					}
					if (lengthLines[j][3] == 0)
					{
						for (int k = 0; k < 2; k++)
						{
							if (zs[k] < 0f)
							{
								zs[k] += outerWidth - 7f;
							}
							else
							{
								zs[k] -= outerWidth - 7f;
							}
						}
						if (lengthLines[j][2] == 5)
						{
							ConfigStore.dzi(ref xs[0], ref xs[1]);
						}
					}
					// A strip whose z ends lie on opposite sides of 0 is split at z = 0 into two
					// quads. netEdge marks the row on 0, which the flag-based trimming leaves
					// alone.
					bool crossesNet = zs[0] * zs[1] < 0f;
					int pieces = crossesNet ? 2 : 1;
					int netEdge = -1;
					float savedEnd = zs[1];
					if (crossesNet)
					{
						zs[1] = 0f;
						netEdge = 1;
					}
					for (int l = 0; l < pieces; l++)
					{
						// Bit 0 of k picks the x column and k / 2 picks the z row, so corners go
						// (x0,z0), (x1,z0), (x0,z1), (x1,z1), matching the winding in quadIndices.
						for (int k = 0; k < 4; k++)
						{
							int row = k / 2;
							vertices[k + vertexCount].x = xs[k % 2];
							vertices[k + vertexCount].z = zs[row];
							vertices[k + vertexCount].y = 0f;
							normals[k + vertexCount] = Vector3.up;
							uvs[k + vertexCount].x = uCoords[k % 2];
							uvs[k + vertexCount].y = uCoords[k / 2];
							// For flagged rows, one column is moved inward along z by outerWidth
							// and the other is moved outward by innerOffset, which skews the ends.
							// Which column moves depends on the sign of x.
							if (lengthLines[j][3] != 0 && row != netEdge)
							{
								if (((k & 1) != 0) ^ (vertices[k + vertexCount].x > 0f))
								{
									if (vertices[k + vertexCount].z < 0f)
									{
										vertices[k + vertexCount].z += outerWidth;
									}
									else
									{
										vertices[k + vertexCount].z -= outerWidth;
									}
								}
								else if (vertices[k + vertexCount].z < 0f)
								{
									vertices[k + vertexCount].z -= innerOffset;
								}
								else
								{
									vertices[k + vertexCount].z += innerOffset;
								}
							}
							// The 0.01 scale is applied per vertex here, after all offsets,
							// because the widths above were left unscaled in this method.
							vertices[k + vertexCount] *= 0.01f;
						}
						for (int k = 0; k < 6; k++)
						{
							indices[triangleCount * 3 + k] = quadIndices[k] + vertexCount;
						}
						vertexCount += 4;
						triangleCount += 2;
						// After the first piece, the second piece runs from 0 to the saved end,
						// and its start row is now the one on the net edge.
						if (crossesNet)
						{
							zs[0] = 0f;
							zs[1] = savedEnd;
							netEdge = 0;
						}
					}
				}
			}
			for (int j = 0; j < 2; j++)
			{
				xs[0] = distances[Mathf.Abs(crossLines[j][0]) - 1];
				xs[1] = distances[Mathf.Abs(crossLines[j][1]) - 1];
				zs[0] = distances[Mathf.Abs(crossLines[j][2]) - 1] * sign;
				zs[1] = 0f;
				for (int k = 0; k < 2; k++)
				{
					if (crossLines[j][k] < 0)
					{
						xs[k] = -xs[k];
					}
				}
				// A cross strip is outerWidth thick, placed on the side of its z position away
				// from zero.
				zs[1] = zs[0];
				if (zs[0] < 0f)
				{
					zs[0] -= innerOffset;
					zs[1] += outerWidth;
				}
				else
				{
					zs[0] -= outerWidth;
					zs[1] += innerOffset;
				}
				if (crossLines[j][3] == 0)
				{
					for (int k = 0; k < 2; k++)
					{
						if (xs[k] < 0f)
						{
							xs[k] += 5.25f;
						}
						else
						{
							xs[k] -= 5.25f;
						}
					}
				}
				for (int k = 0; k < 4; k++)
				{
					vertices[k + vertexCount].x = xs[k % 2];
					vertices[k + vertexCount].z = zs[k / 2];
					vertices[k + vertexCount].y = 0f;
					normals[k + vertexCount] = Vector3.up;
					// The u and v sources are swapped compared with the length strips, because
					// these strips run along x.
					uvs[k + vertexCount].x = uCoords[k / 2];
					uvs[k + vertexCount].y = uCoords[k % 2];
					// In doubles, flagged cross strips have one row's ends moved inward by
					// halfWidth, chosen by row and z sign.
					if (crossLines[j][3] != 0 && !singles)
					{
						if ((k >= 2) ^ (vertices[k + vertexCount].z > 0f))
						{
							if (vertices[k + vertexCount].x < 0f)
							{
								vertices[k + vertexCount].x += halfWidth;
							}
							else
							{
								vertices[k + vertexCount].x -= halfWidth;
							}
						}
						else if (vertices[k + vertexCount].x < 0f)
						{
							vertices[k + vertexCount].x -= innerOffset;
						}
						else
						{
							vertices[k + vertexCount].x += innerOffset;
						}
					}
					vertices[k + vertexCount] *= 0.01f;
				}
				for (int k = 0; k < 6; k++)
				{
					indices[triangleCount * 3 + k] = quadIndices[k] + vertexCount;
				}
				vertexCount += 4;
				triangleCount += 2;
			}
		}
		// These asserts hold only while the two tables and the singles skip match the quadCount
		// formula.
		CAssert.Check(vertexCount == vertices.Length, "");
		CAssert.Check(triangleCount * 3 == indices.Length, "");
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
	}

	/// <summary>
	/// Refreshes the model, shadow and sweet spots for each of the four slots that has a role other
	/// than None.
	/// </summary>
	internal void ResetPlayers()
	{
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			if (player.Profile.Soul != PlayerRole.None)
			{
				player.ApplyPlayerModel(false);
				player.UpdateShadow(false);
				player.ComputeSweetSpots();
			}
		}
	}

	internal AnnouncementType ReportHud(AnnouncementType type, float value = 0f, int extra = 0, bool skipIfRecent = true)
	{
		// BallHeight holds the timer value of the last published report. skipIfRecent stays true
		// only while fewer than 3000 timer units have passed since then.
		skipIfRecent &= (this.BallHeight + 3000f > CGameTe.MatchTimer.dde());
		// For this type, extra is forced to 1, AutoSwing is set once, and slot value 30 is updated
		// through Fixed.ddg. The type is then remapped according to BallTrail.
		if (type == AnnouncementType.bpl)
		{
			extra = 1;
			if (!this.AutoSwing)
			{
				this.AutoSwing = true;
				Fixed[] values = this.PlayerSlots[this.CurrentPlayer][this.ActivePlayer & 1].Values;
				values[30] = Fixed.ddg(values[30]);
			}
			if (this.BallTrail == AnnouncementType.bpp)
			{
				type = AnnouncementType.bpn;
			}
			else if (this.BallTrail == AnnouncementType.bpo)
			{
				type = AnnouncementType.bpm;
			}
		}
		else if (type == AnnouncementType.bpw)
		{
			// Returns early, publishing nothing, unless BallTrail selects a remapped type.
			if (this.BallTrail == AnnouncementType.bpk)
			{
				type = AnnouncementType.bpn;
			}
			else if (this.BallTrail == AnnouncementType.None)
			{
				type = AnnouncementType.bpm;
			}
			else
			{
				return type;
			}
		}
		else if (type == AnnouncementType.bpq || type == AnnouncementType.bpt)
		{
			// value is zeroed after use in all of these branches, so HudNbBall is written as 0 for
			// them.
			if (!skipIfRecent)
			{
				ConfigStore.Config.eni("Intern", "HudInfoNum", (double)value);
				ConfigStore.Config.enf("Intern", "HudInfoOther", Localizer.dlq(CCourt.ScoreLabels[extra], true, false));
			}
			value = 0f;
		}
		else if (type == AnnouncementType.bpr || type == AnnouncementType.bps || type == AnnouncementType.bpu || type == AnnouncementType.bpx || type == AnnouncementType.bpy)
		{
			if (!skipIfRecent)
			{
				ConfigStore.Config.eni("Intern", "HudInfoOther", (double)value);
			}
			value = 0f;
		}
		else if (type == AnnouncementType.bpv)
		{
			bool mph = CGameTe.MphEntry.cmf();
			if (!skipIfRecent)
			{
				ConfigStore.Config.enf("Intern", "HudInfoNum", Localizer.dlq(mph ? "MphKmh02" : "MphKmh01", true, false));
				if (mph)
				{
					value *= 0.621f;
				}
				// Rounds half up. For example, 180 with the mph entry set gives 180 × 0.621 =
				// 111.78, which rounds to 112.
				value = Mathf.Floor(value + 0.5f);
				ConfigStore.Config.eni("Intern", "HudInfoOther", (double)value);
			}
			value = 0f;
		}
		if (skipIfRecent)
		{
			return type;
		}
		// Stamps the report time and publishes the type, value and extra. The returned type may
		// differ from the one passed in.
		this.BallHeight = CGameTe.MatchTimer.dde();
		ConfigStore.Config.eni("Intern", "HudInfo", (double)((int)type));
		ConfigStore.Config.eni("Intern", "HudNbBall", (double)value);
		ConfigStore.Config.eni("Intern", "HudBallRed", (double)extra);
		return type;
	}

	internal void PublishPlayerStats()
	{
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			int slot = i;
			// The HUD slot starts at the player index. It flips bit 0 when the first check on the
			// projected y of player 0 passes. It flips bit 1 when the pair's flag is set and the
			// projected x check between partners passes.
			if (Fixed.def(this.CameraRig.Projection * this.Players[0].PosY, 0))
			{
				slot ^= 1;
			}
			if (this.FlagsPerPlayer[slot & 1] && Fixed.ddx(this.Players[(slot & 1) + 2].PosX * this.CameraRig.Projection, this.Players[slot & 1].PosX * this.CameraRig.Projection))
			{
				slot ^= 2;
			}
			PlayerController target = player;
			// Writes slot + 1. For example, player 0 with both flips gives slot 3, so Hud_p1 is 4.
			ConfigStore.Config.eni("Intern", "Hud_p" + (i + 1), (double)(slot + 1));
			// Players with no role or with fem cleared only get SpeedEntry set to 2.0. Their other
			// entries are left as they were.
			if (player.Profile.Soul == PlayerRole.None || !player.Profile.fem)
			{
				target.SpeedEntry.cmh(2.0);
			}
			else
			{
				target.SpeedEntry.cmh((double)FixedMath.dbj(player.Stamina, FixedFactory.him, FixedFactory.hin).dde());
				// Mathf.Lerp clamps its factor to [0, 1], so a bonus of 50 or less gives the table
				// value and a bonus of 100 or more gives 1.
				target.PowerEntry.cmh((double)(Mathf.Sqrt(player.Charge.dde()) * Mathf.Lerp(TournamentScheduler.MatchWeightTable[0, 1], 1f, 2f * (float)(player.GetCoachingBonus(AbilityKind.fok) - 50) * 0.01f)));
				target.ReachEntry.cmh((double)player.Attributes[24].dde());
				// Scales slopeAngle × 2 by a factor easing from 1.5 at 10 down to 1 at 40. For
				// example, 10 gives 30, 25 gives 62.5 and 40 gives 80.
				float spin = player.slopeAngle * 2f * Mathf.Lerp(1.5f, 1f, Mathf.Clamp01((player.slopeAngle - 10f) / 30f));
				target.StyleEntry.cmh((double)spin);
			}
		}
	}

	internal void PublishMatchStatus()
	{
		// Only publishes while MatchState2.ieg equals EStatus.l.
		if (MatchState2.ieg != MatchState2.EStatus.l)
		{
			return;
		}
		MatchState2.ijz = this.Players[0].Bank.cls + " vs " + this.Players[1].Bank.cls;
		MatchState2.MatchScore = string.Empty;
		// Adds one "a/b" pair from PointHistory for each index up to CurrentPlayer, separated by
		// spaces.
		for (int i = 0; i <= this.CurrentPlayer; i++)
		{
			MatchState2.MatchScore += string.Format("{0}{1:D}/{2:D}", (i != 0) ? " " : string.Empty, this.PointHistory[i][0], this.PointHistory[i][1]);
		}
		if (this.Phase != MatchPhase.bju && this.Phase != MatchPhase.bjv)
		{
			string left;
			string right;
			// With ActiveSideCount nonzero, raw counts are shown. Otherwise the text comes from a
			// two-digit localization key, so a count of 2 looks up "Score03".
			if (this.ActiveSideCount != 0)
			{
				left = this.FaultCounts[0].ToString();
				right = this.FaultCounts[1].ToString();
			}
			else
			{
				left = Localizer.dlq("Score" + (this.FaultCounts[0] + 1).ToString("D2"), true, false);
				right = Localizer.dlq("Score" + (this.FaultCounts[1] + 1).ToString("D2"), true, false);
			}
			// The bullet marks the side chosen by the parity of LastBounceSide.
			if ((this.LastBounceSide & 1) == 0)
			{
				left = "•" + left;
			}
			else
			{
				right += "•";
			}
			MatchState2.MatchScore = MatchState2.MatchScore + " -- " + left + ":" + right;
		}
		// Posts the match timer divided by 1000 and truncated as the "pt" entry.
		MatchState2.PostScore(true, null, new StatsEntry[]
		{
			new StatsEntry
			{
				Key = "pt",
				Value = (int)(CGameTe.MatchTimer.dde() / 1000f),
				Mode = StatMode.d
			}
		});
	}

	internal bool IsFlagSet()
	{
		// Tests bit 2 (value 4) of Flags.
		return (this.Flags & 4) != 0;
	}

	internal void LoadPlayer(int index, bool reload = false, int slot = -1)
	{
		PlayerController player = this.Players[index];
		player.configName = this.AudioBank;
		player.configName += "_p";
		// The log runs before the default is applied, so a slot of −1 is logged as −1.
		UnityEngine.Debug.LogFormat("\tLoading Player #{0} from {1}[{2}]", new object[]
		{
			index,
			player.configName,
			slot
		});
		if (slot < 0)
		{
			slot = index;
		}
		// Adding 49 turns slot 0 into '1', so the name is AudioBank + "_p1" for slot 0.
		player.configName += ((char)(slot + 49)).ToString();
		// In demo mode kg, the player gets SetGrunt and skips loading and name handling.
		if (GameSettings.m_DemoMode == DemoMode.kg)
		{
			player.SetGrunt();
			return;
		}
		player.Load(player.configName, reload);
		player.UpdateLevelPhase();
		// The split index is the position of the last space, or 0 when there is none. For example,
		// "Ann Lee" gives 3.
		if (player.Bank.TourNum == -1)
		{
			int lastSpace = player.Bank.Name.LastIndexOf(' ');
			player.Bank.NameSplitIndex = (byte)Mathf.Max(0, lastSpace);
		}
		player.Bank.RefreshNames(true);
	}

	internal void SyncPlayerPositions(int sourceIndex)
	{
		// A sourceIndex of −1 reads from player 0 and means restore. Any other value means copy
		// from that player.
		PlayerController source = this.Players[Mathf.Max(0, sourceIndex)];
		for (int i = 0; i < 4; i++)
		{
			PlayerController player = this.Players[i];
			// Only players with role fdq are affected. In restore mode, player 0 is included too.
			if (i != sourceIndex && player.Profile.Soul == PlayerRole.fdq)
			{
				// Copies Boost and DefenseStat from the source only when both pass Fixed.ddt
				// against 1. Restore resets them to the defaults only when both pass Fixed.ddq
				// against the source.
				if (sourceIndex != -1)
				{
					if (Fixed.ddt(player.Boost, 1) && Fixed.ddt(player.DefenseStat, 1))
					{
						player.Boost = source.Boost;
						player.DefenseStat = source.DefenseStat;
					}
				}
				else if (Fixed.ddq(player.Boost, source.Boost) && Fixed.ddq(player.DefenseStat, source.DefenseStat))
				{
					player.Boost = PlayerController.DefaultBoost;
					player.DefenseStat = PlayerController.DefaultDefenseStat;
				}
			}
		}
	}

	/// <summary>
	/// Joins three terms with Fixed.ddi, each built with Fixed.dei and 3, 2 or 1. The terms come
	/// from value with 90, from value with 60 bounded by FixedFactory.him and 30, and from the
	/// smaller of 60 and value.
	/// </summary>
	internal static Fixed ComputeCurve(Fixed value)
	{
		return Fixed.ddi(Fixed.ddi(Fixed.dei(FixedMath.Max(FixedFactory.him, Fixed.ddl(value, 90)), 3), Fixed.dei(FixedMath.dbj(Fixed.ddl(value, 60), FixedFactory.him, Fixed.dda(30)), 2)), Fixed.dei(FixedMath.Min(Fixed.dda(60), value), 1));
	}

	/// <summary>
	/// Outside demo mode, CourtIndex changes only when the status is not l or MatchState2.ima is
	/// set. Otherwise it keeps its current value.
	/// </summary>
	internal void SetGroundIndex(string name, int ground, int stadium)
	{
		if (GameSettings.m_DemoMode == DemoMode.kg)
		{
			this.CourtIndex = ground;
			return;
		}
		if (MatchState2.ieg != MatchState2.EStatus.l || MatchState2.ima)
		{
			this.CourtIndex = ground;
			// A ground of 0 reads DefaultGround from the two-digit stadium section, so stadium 3
			// reads "Stadium03" and falls back to 7.
			if (this.CourtIndex == 0)
			{
				this.CourtIndex = ConfigStore.Config.enb("Stadium" + stadium.ToString("D2"), "DefaultGround", 7, true);
			}
		}
	}
}
