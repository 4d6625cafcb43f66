// Stand-in for the Unity engine's meshes and rendering (UnityEngine, UnityEngine.Rendering): data only, nothing is drawn.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public Bounds bounds {
			get {
				System.Numerics.Vector3 lo = vertices[0], hi = lo;
				foreach(var v in vertices) { lo = System.Numerics.Vector3.Min(lo, v); hi = System.Numerics.Vector3.Max(hi, v); }
				return new Bounds { center = (lo + hi) / 2, extents = (hi - lo) / 2 };
			}
		}
	}

	public struct Bounds
	{
		public Vector3 center, extents;
	}

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
		public int subMeshIndex;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself. Unity's mesh getter first makes a copy of the shared
		/// mesh, assigns it and returns that copy.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class MeshRenderer : Component
	{
		public Material sharedMaterial;
		public bool enabled = true;
		public Rendering.ShadowCastingMode shadowCastingMode;
		public Rendering.LightProbeUsage lightProbeUsage;
		public Rendering.ReflectionProbeUsage reflectionProbeUsage;
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { On, Off }
	public enum LightProbeUsage { BlendProbes, Off }
	public enum ReflectionProbeUsage { BlendProbes, Off }
}
