/*
 * Bakes vertex data end to end. BakeMesh merges two cube instances into one mesh, lights each
 * vertex from a fixed light and tints it by the material its sub-mesh index picks. A filter flag
 * may also recolour matching colours. The baked mesh is then written and read back through
 * VertexFilteredMeshInfo, and a VertexBakeConfig is searched for a material's group and place.
 * Each test bakes from fresh TwoCubes meshes and the shared grey and green materials.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BakeTests
{
	Material grey = new Material { color = new Color(0.5f, 0.5f, 0.5f) }, green = new Material { color = new Color(0.4f, 0.6f, 0.1f) };
	/// <summary>
	/// Light comes from straight above with colour 0.5 and ambient 0.2; every expected colour below
	/// is built from these numbers.
	/// </summary>
	LightBakeParams light = new LightBakeParams { lightDir = Vector3.up, lightColor = new Color(0.5f, 0.5f, 0.5f), ambient = new Color(0.2f, 0.2f, 0.2f) };

	/// <summary>
	/// Sub-mesh index 1 makes the second cube take green, as the tests' colour checks at index 8
	/// and above show.
	/// </summary>
	CombineInstance[] TwoCubes() {
		return new[] {
			new CombineInstance { mesh = Host.Cube(new Vector3(2, 2, 2)), transform = Matrix4x4.identity, subMeshIndex = 0 },
			new CombineInstance { mesh = Host.Cube(new Vector3(2, 2, 2)), transform = Matrix4x4.TRS(new Vector3(0, 0, 10), Quaternion.Euler(0, 90, 0)), subMeshIndex = 1 },
		};
	}

	[Fact]
	public void BakeMeshMergesInstancesWithLightAndSourceColour() {
		var m = VertexFilter.BakeMesh(TwoCubes(), new[] { grey, green }, VertexChannels.All, 0, light, null);
		// Eight corners per cube give 16 vertices, and 36 indices per cube give 72. The second
		// cube's first index is 8, shifted past the first cube's vertices.
		Assert.Equal(16, m.vertices.Length);
		Assert.Equal(72, m.triangles.Length);
		Assert.Equal(8, m.triangles[36]);
		// Corner 0 is (-1, -1, -1); turned 90 degrees and moved, the second cube's is (-1, -1, 11).
		Assert.Equal((-1f, -1f, 11f), (m.vertices[8].x, m.vertices[8].y, (float)System.Math.Round(m.vertices[8].z, 4)));
		// Worked: corner 2 has a normal y of 1/√3 toward the light, so its grey red is 0.5 × (0.2
		// + 0.5 × 0.577) ≈ 0.244. Corner 0 gets 0.5 × 0.2 = 0.1.
		float cos = 1 / (float)System.Math.Sqrt(3);
		// Corner 2 faces up toward the light; corner 0 faces away and has ambient only.
		Assert.Equal(0.5f * (0.2f + 0.5f * cos), m.colors[2].r, 4);
		Assert.Equal(0.6f * (0.2f + 0.5f * cos), m.colors[8 + 2].g, 4);
		Assert.Equal(0.5f * 0.2f, m.colors[0].r, 4);

		var reuse = new Mesh();
		// With only Position and Color asked for, the passed mesh is filled and returned, and its
		// normals and uv stay empty.
		var bare = VertexFilter.BakeMesh(TwoCubes(), new[] { grey, green }, VertexChannels.Position | VertexChannels.Color, 0, light, reuse);
		Assert.Same(reuse, bare);
		Assert.Empty(bare.normals);
		Assert.Empty(bare.uv);
		Assert.Equal(16, bare.colors.Length);
	}

	[Fact]
	public void SelectedFilterRecoloursOnlyMatchingColours() {
		Host.MakeAssets();
		int flags = VertexFilter.GetFlags(new[] { "autumn" });
		Assert.NotEqual(0, flags);
		Assert.Equal(0, VertexFilter.GetFlags(new string[0]));
		var plain = VertexFilter.BakeMesh(TwoCubes(), new[] { grey, green }, VertexChannels.All, 0, light, null);
		var filtered = VertexFilter.BakeMesh(TwoCubes(), new[] { grey, green }, VertexChannels.All, flags, light, null);
		// Grey corner 0 keeps its colour. Green (0.4, 0.6, 0.1) has hue 2 + (0.1 − 0.4) / 0.5 =
		// 1.4, which over 6 gives 0.233, and the filter is expected to move that by −0.12.
		Assert.Equal(plain.colors[0], filtered.colors[0]);
		Assert.NotEqual(plain.colors[10], filtered.colors[10]);
		float h, s, v;
		Color.RGBToHSV(filtered.colors[10], out h, out s, out v);
		Assert.Equal(0.233f - 0.12f, h, 2);
	}

	[Fact]
	public void MeshInfoRoundTripsAndRefusesBadData() {
		var mesh = VertexFilter.BakeMesh(TwoCubes(), new[] { grey, green }, VertexChannels.All, 0, light, null);
		mesh.name = "Baked";
		var data = new MemoryStream();
		VertexFilteredMeshInfo.FromMesh(mesh, VertexChannels.All).Write(new BinaryWriter(data));
		var info = new VertexFilteredMeshInfo();
		Assert.True(info.Read(new BinaryReader(new MemoryStream(data.ToArray()))));
		var copy = info.ToMesh();
		Assert.Equal(mesh.name, copy.name);
		Assert.Equal(mesh.vertices, copy.vertices);
		Assert.Equal(mesh.colors, copy.colors);
		Assert.Equal(mesh.triangles, copy.triangles);
		// A stream that starts with byte 255 makes Read return false.
		Assert.False(info.Read(new BinaryReader(new MemoryStream(new byte[] { 255, 0, 0, 0, 0, 0, 0, 0 }))));
	}

	[Fact]
	public void GetBakeSourceFindsGroupAndPlace() {
		var config = ScriptableObject.CreateInstance<VertexBakeConfig>();
		config.bakeGroups = new[] { new VertexBakeConfig.BakeGroup { sources = new[] { grey } }, new VertexBakeConfig.BakeGroup { sources = new[] { new Material(), green } } };
		int index, sub;
		config.GetBakeSource(green, out index, out sub);
		// Green is the second source of the second group. A new Material is none of the listed
		// objects and gives index −1, even though group 1 holds another default Material.
		Assert.Equal((1, 1), (index, sub));
		config.GetBakeSource(new Material(), out index, out sub);
		Assert.Equal(-1, index);
	}
}
