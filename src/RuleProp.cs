using UnityEngine;

// Shows one prop that the prop rules choose from symbol. The seed makes the choice the same every time, as the
// section's cached bake holds it.
public class RuleProp : MonoBehaviour
{
	public string symbol = "Prop";
	public int seed;

	[System.NonSerialized]
	public bool isBaked;

	private GameObject prop;

	public void Generate() {
		if(prop != null)
			return;
		var rng = new System.Random(seed);
		string name = new SequenceProducer(WorldBuilder.GetPropRules(), symbol, rng, WorldBuilder.GetPropRulesStateForTheme()).GetNextSymbol();
		prop = WorldBuilder.instance.GetProp(name);
		prop.transform.SetParent(transform, false);
		prop.transform.localPosition = Vector3.zero;
		prop.transform.localRotation = Quaternion.identity;
		prop.SetActive(true);
	}

	public void TearDown() {
		if(prop == null)
			return;
		WorldBuilder.instance.DespawnProp(prop);
		prop = null;
	}
}
