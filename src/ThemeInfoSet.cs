using UnityEngine;

// The themes, an asset made in the editor and served by Resources.
[CreateAssetMenu(fileName = "ThemeInfoSet")]
public class ThemeInfoSet : ScriptableObject
{
	public static ThemeInfoSet instance { get { return Resources.Load<ThemeInfoSet>(Global.ResourceRoot + "/ThemeInfoSet"); } }

	public ThemeInfo[] data;
}
