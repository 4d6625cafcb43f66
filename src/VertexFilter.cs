/*
 * Turns theme state flags into a bitmask over the filter assets, in the order Resources.LoadAll
 * gives them, and applies the set filters to colours in HSV. BakeMesh merges mesh instances into
 * one mesh whose vertex colours carry material tint, diffuse light and those filters. RebakeMesh
 * reruns only the filters on a mesh's stored colours. A bit keeps its meaning only while every
 * call sees the same filter list.
 */
using System.Collections.Generic;
using UnityEngine;

// Bakes light and the theme's colour filters into vertex colours. The filters are the VertexFilterSettings
// assets in <ResourceRoot>/Filters; an asset's name is the theme state flag that selects it.
public static class VertexFilter
{
	private static VertexFilterSettings[] Filters() {
		return Resources.LoadAll<VertexFilterSettings>(Global.ResourceRoot + "/Filters");
	}

	public static int GetFlags(string[] stateFlags) {
		VertexFilterSettings[] filters = Filters();
		int flags = 0;
		for(int i = 0; i < filters.Length; i++) {
			if(System.Array.IndexOf(stateFlags, filters[i].name) >= 0)
				flags |= 1 << i;
		}
		return flags;
	}

	private static Color Filter(Color c, int flags, VertexFilterSettings[] filters) {
		for(int i = 0; i < filters.Length; i++) {
			if((flags >> i & 1) == 0)
				continue;
			float h, s, v;
			// HSV is recomputed for each filter, so each one tests the colour the one before it
			// produced.
			Color.RGBToHSV(c, out h, out s, out v);
			if(filters[i].Matches(h, s, v))
				c = filters[i].ApplyModifier(h, s, v);
		}
		return c;
	}

	// One mesh of all instances in the section's space. Each instance's subMeshIndex is its place in sources.
	public static Mesh BakeMesh(CombineInstance[] cis, Material[] sources, VertexChannels channels, int flags, LightBakeParams light, Mesh reuse) {
		VertexFilterSettings[] filters = Filters();
		var pos = new List<Vector3>();
		var nrm = new List<Vector3>();
		var col = new List<Color>();
		var uv = new List<Vector2>();
		var tris = new List<int>();
		foreach(CombineInstance ci in cis) {
			Mesh m = ci.mesh;
			Color tint = sources[ci.subMeshIndex].color;
			foreach(int t in m.triangles)
				tris.Add(pos.Count + t);
			for(int v = 0; v < m.vertices.Length; v++) {
				pos.Add(ci.transform.MultiplyPoint3x4(m.vertices[v]));
				Vector3 n = ci.transform.MultiplyVector(m.normals[v]).normalized;
				nrm.Add(n);
				// A normal along lightDir gets ambient plus lightColor; one at 90 degrees or more
				// gets ambient alone.
				Color lit = light.ambient + light.lightColor * Mathf.Max(0, Vector3.Dot(n, light.lightDir));
				col.Add(Filter((m.colors.Length > 0 ? m.colors[v] : Color.white) * tint * lit, flags, filters));
				uv.Add(m.uv.Length > 0 ? m.uv[v] : Vector2.zero);
			}
		}
		Mesh mesh = reuse ?? new Mesh();
		mesh.vertices = pos.ToArray();
		// Positions and triangles always go in; the other channels are left empty when not asked
		// for.
		mesh.normals = (channels & VertexChannels.Normal) != 0 ? nrm.ToArray() : new Vector3[0];
		mesh.colors = (channels & VertexChannels.Color) != 0 ? col.ToArray() : new Color[0];
		mesh.uv = (channels & VertexChannels.UV) != 0 ? uv.ToArray() : new Vector2[0];
		mesh.triangles = tris.ToArray();
		return mesh;
	}

	public static void RebakeMesh(MeshFilter mf, int flags) {
		VertexFilterSettings[] filters = Filters();
		Mesh m = mf.mesh;
		Color[] colors = m.colors;
		for(int i = 0; i < colors.Length; i++)
			colors[i] = Filter(colors[i], flags, filters);
		m.colors = colors;
	}
}
