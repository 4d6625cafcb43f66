/*
 * Holds a mesh's arrays and writes or reads them as one binary record. The record holds the
 * channel mask, the name, the vertex count, each vertex's present channels interleaved, then the
 * triangle indices. Read checks the mask, the counts and the indices, so a damaged or foreign
 * record gives false rather than a broken mesh. ToMesh rebuilds the Mesh from what was read.
 */
using System.IO;
using UnityEngine;

// A mesh as the light-bake cache stores it: its channels, name, vertex data and triangles.
public class VertexFilteredMeshInfo
{
	// The most vertices a 16-bit indexed mesh can take.
	private const int MaxVertices = 65535;

	public VertexChannels channels;
	public string name;
	public Vector3[] vertices, normals;
	public Color[] colors;
	public Vector2[] uv;
	public int[] triangles;

	// Keeps the channels asked for that the mesh has.
	public static VertexFilteredMeshInfo FromMesh(Mesh mesh, VertexChannels channels) {
		var info = new VertexFilteredMeshInfo();
		// & binds before |, so Position is always kept and another channel only if it is both
		// asked for and present: All on a mesh without UV gives Position|Normal|Color.
		info.channels = VertexChannels.Position | channels & ((mesh.normals.Length > 0 ? VertexChannels.Normal : 0)
			| (mesh.colors.Length > 0 ? VertexChannels.Color : 0) | (mesh.uv.Length > 0 ? VertexChannels.UV : 0));
		info.name = mesh.name;
		info.vertices = mesh.vertices;
		info.normals = mesh.normals;
		info.colors = mesh.colors;
		info.uv = mesh.uv;
		info.triangles = mesh.triangles;
		return info;
	}

	public void Write(BinaryWriter b) {
		b.Write((int)channels);
		b.Write(name ?? "");
		b.Write(vertices.Length);
		for(int i = 0; i < vertices.Length; i++) {
			b.Write(vertices[i].x); b.Write(vertices[i].y); b.Write(vertices[i].z);
			// Read tests the same flags in the same order, so the two must change together.
			if(Has(VertexChannels.Normal)) { b.Write(normals[i].x); b.Write(normals[i].y); b.Write(normals[i].z); }
			if(Has(VertexChannels.Color)) { b.Write(colors[i].r); b.Write(colors[i].g); b.Write(colors[i].b); b.Write(colors[i].a); }
			if(Has(VertexChannels.UV)) { b.Write(uv[i].x); b.Write(uv[i].y); }
		}
		b.Write(triangles.Length);
		foreach(int t in triangles)
			b.Write(t);
	}

	// False on data that isn't a mesh this can take.
	public bool Read(BinaryReader b) {
		channels = (VertexChannels)b.ReadInt32();
		// Rejects a mask without Position or with bits outside All.
		if(!Has(VertexChannels.Position) || (channels & ~VertexChannels.All) != 0)
			return false;
		name = b.ReadString();
		int count = b.ReadInt32();
		// Checked before allocating, so a corrupt count can't ask for a huge array.
		if(count < 0 || count > MaxVertices)
			return false;
		vertices = new Vector3[count];
		normals = new Vector3[Has(VertexChannels.Normal) ? count : 0];
		colors = new Color[Has(VertexChannels.Color) ? count : 0];
		uv = new Vector2[Has(VertexChannels.UV) ? count : 0];
		for(int i = 0; i < count; i++) {
			vertices[i] = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
			if(Has(VertexChannels.Normal)) normals[i] = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
			if(Has(VertexChannels.Color)) colors[i] = new Color(b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
			if(Has(VertexChannels.UV)) uv[i] = new Vector2(b.ReadSingle(), b.ReadSingle());
		}
		int triCount = b.ReadInt32();
		if(triCount < 0 || triCount % 3 != 0)
			return false;
		triangles = new int[triCount];
		for(int i = 0; i < triCount; i++) {
			triangles[i] = b.ReadInt32();
			// Every index must name a vertex already read.
			if(triangles[i] < 0 || triangles[i] >= count)
				return false;
		}
		return true;
	}

	private bool Has(VertexChannels c) {
		return (channels & c) != 0;
	}

	public Mesh ToMesh() {
		Mesh m = new Mesh();
		m.name = name;
		m.vertices = vertices;
		m.normals = normals;
		m.colors = colors;
		m.uv = uv;
		m.triangles = triangles;
		return m;
	}
}
