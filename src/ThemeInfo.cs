using UnityEngine;

[System.Serializable]
public class ThemeInfo
{
	// The game's chosen theme, an index into ThemeInfoSet.instance.data.
	public static int currentIndex;
	public static ThemeInfo current { get { return ThemeInfoSet.instance.data[currentIndex]; } }

	public string name;
	// Flag names that select rule alternatives and colour filters.
	public string[] stateFlags = new string[0];
	public bool overrideLighting;
	public Vector3 lightRotation;
	public Color lightColor = Color.white;
	public float lightIntensity = 1f;
}
