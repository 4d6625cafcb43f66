using UnityEngine;

// Which materials WorldSection bakes, and into which groups.
[CreateAssetMenu(fileName = "VertexBakeConfig")]
public class VertexBakeConfig : ScriptableObject
{
	[System.Serializable]
	public class Target
	{
		public Material material;
	}

	[System.Serializable]
	public class BakeGroup
	{
		// The material that draws the baked mesh.
		public Target target = new Target();
		// The materials whose renderers are merged into it.
		public Material[] sources;
		public VertexChannels outputChannels = VertexChannels.All;

		public VertexChannels GetOutputChannels() {
			return outputChannels;
		}
	}

	public BakeGroup[] bakeGroups;

	// index is -1 when no group takes the material.
	public void GetBakeSource(Material material, out int index, out int subIndex) {
		for(index = 0; index < bakeGroups.Length; index++) {
			subIndex = System.Array.IndexOf(bakeGroups[index].sources, material);
			if(subIndex >= 0)
				return;
		}
		index = subIndex = -1;
	}

	// The baked meshes are kept in WorldBuilder's light-bake cache, which its Awake stores first, so nothing is
	// left to save here.
	public static void SaveAllBakes() {
	}
}
