/*
 * Tests prop ejection and the vertex filter settings. Eject must free each kinematic, inactive
 * prop under the ejector, nested ones included, and throw it. VertexFilterSettings must match HSV
 * ranges inclusively and apply its modifiers. The assembly attribute runs every test in the
 * assembly one at a time, as tests share static state such as EventSystem.current and
 * Application.persistentDataPath.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PropEjectorTests
{
	static Rigidbody Body(Transform parent, Vector3 at) {
		var obj = new GameObject("prop");
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = at;
		var rb = obj.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		obj.SetActive(false);
		return rb;
	}

	[Fact]
	public void EjectDetachesAndThrowsEveryProp() {
		var root = new GameObject("ejector");
		root.transform.position = new Vector3(5, 0, 0);
		var a = Body(root.transform, new Vector3(1, 0, 0));
		var holder = new GameObject("holder");
		holder.transform.SetParent(root.transform, false);
		var b = Body(holder.transform, new Vector3(0, 2, 0));
		var ejector = root.AddComponent<PropEjector>();
		ejector.ejectForce = 2;
		ejector.scatterForce = 3;

		ejector.Eject(new Vector3(0, 0, 10));

		// World positions survive detaching: a ends at 5 + 1 = 6 on x, and b at 2 on y, under a
		// holder placed at the ejector's origin.
		Assert.Equal(6, a.transform.position.x, 4);
		Assert.Equal(2, b.transform.position.y, 4);
		foreach(var rb in new[] { a, b }) {
			Assert.Null(rb.transform.parent);
			Assert.True(rb.gameObject.activeSelf);
			Assert.False(rb.isKinematic);
			// Velocity divided by ejectForce 2 must equal the given (0, 0, 10), plus (0, 2, 0),
			// plus a scatter within ±3 sideways, 0 to 3 upward and none along z.
			Vector3 scatter = rb.velocity / 2 - new Vector3(0, 2, 10);
			Assert.InRange(scatter.x, -3, 3);
			Assert.InRange(scatter.y, 0, 3);
			Assert.Equal(0, scatter.z, 4);
		}
	}
}

public class VertexFilterSettingsTests
{
	[Fact]
	public void MatchesIsInclusiveAndEmptyWhenMinAboveMax() {
		var f = ScriptableObject.CreateInstance<VertexFilterSettings>();
		Assert.True(f.Matches(f.hueMin, f.satMax, f.valMin));
		Assert.True(f.Matches(f.hueMax, f.satMin, f.valMax));
		Assert.False(f.Matches(f.hueMax + 0.001f, 0.8f, 0.5f));
		f.satMin = 0.9f;
		f.satMax = 0.8f;
		// With satMin above satMax, no saturation can match.
		Assert.False(f.Matches(0.2f, 0.85f, 0.5f));
	}

	[Fact]
	public void ModifiersWrapHueOnlyAndLeaveArgumentsAlone() {
		var f = ScriptableObject.CreateInstance<VertexFilterSettings>();
		f.hueAdd = 0.2f;
		f.satMul = 2;
		f.valAdd = 0.5f;
		float h = 0.9f, s = 0.8f, v = 0.7f;
		Color c = f.ApplyModifier(h, s, v);
		Assert.Equal((0.9f, 0.8f, 0.7f), (h, s, v));
		f.ApplyHSV(ref h, ref s, ref v);
		// Hue 0.9 + 0.2 wraps to 0.1, while saturation 0.8 × 2 = 1.6 and value 0.7 + 0.5 = 1.2
		// stay unclamped.
		Assert.Equal(0.1f, h, 4);
		Assert.Equal(1.6f, s, 4);
		Assert.Equal(1.2f, v, 4);
		Color expected = Color.HSVToRGB(h, s, v);
		Assert.Equal((expected.r, expected.g, expected.b), (c.r, c.g, c.b));
	}
}
