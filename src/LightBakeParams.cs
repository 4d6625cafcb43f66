using UnityEngine;

// The light that VertexFilter.BakeMesh bakes into vertex colours.
public class LightBakeParams
{
	// Points toward the light.
	public Vector3 lightDir;
	public Color lightColor;
	public Color ambient;

	public void UseCurrentAmbient() {
		ambient = RenderSettings.ambientLight;
	}
}
