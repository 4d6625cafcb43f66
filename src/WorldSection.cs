/*
 * A pooled track piece that WorldBuilder links into its list. Its start and end points swap when
 * it is reversed, and it replaces its static meshes with light-baked combined meshes. Setup runs
 * once, from Awake or OnEnable: it caches transforms, generates rule props and bakes. BakeLighting
 * either reuses meshes cached per theme in WorldBuilder.bakedSectionMeshes or combines and bakes
 * renderer meshes in depth order and stores them there. Props register with OnGenerate and
 * OnTearDown: Generate runs the queued callbacks with a seeded Random, later registrations run at
 * once, and TearDown runs the teardown callbacks and clears the Random so the next cycle queues
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorldSection : MonoBehaviour
{
	[System.NonSerialized]
	public Transform xForm, startPoint, endPoint;
	[System.NonSerialized]
	public float sectionLength;
	[System.NonSerialized]
	public int sectionSteps;
	[System.NonSerialized]
	public bool reversed;
	/// <summary>
	/// Maintained by WorldBuilder as the section list; null at either end.
	/// </summary>
	[System.NonSerialized]
	public WorldSection previous, next;

	/// <summary>
	/// Null between TearDown and Generate; while set, OnGenerate runs callbacks immediately.
	/// </summary>
	System.Random rng;

	Queue<System.Action<System.Random>> generateQueue = new Queue<System.Action<System.Random>>();
	Queue<System.Action> teardownQueue = new Queue<System.Action>();

	private bool rulePropsGenerated;
	private bool lightingBaked;
	
	public static System.Action<WorldSection> AddScoreMarker;
	
	public Transform GetStartPoint() {
		return this.reversed ? this.endPoint : this.startPoint;
	}

	public Transform GetEndPoint() {
		return this.reversed ? this.startPoint : this.endPoint;
	}

	/// <summary>
	/// Rebakes every mesh filter under children named Meshes*, Bumps* or Road* with the theme's
	/// filter flags, and does nothing when the flags are zero.
	/// </summary>
	private void Reskin() {
		int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
		if(flags == 0)
			return;
		for(int i = 0; i < xForm.childCount; i++) {
			Transform t = xForm.GetChild(i);
			string name = t.name;
			if(StringStartsWith(name, "Meshes") || StringStartsWith(name, "Bumps") || StringStartsWith(name, "Road")) {
				MeshFilter[] mfs = t.GetComponentsInChildren<MeshFilter>();
				for(int j = 0; j < mfs.Length; j++) {
					VertexFilter.RebakeMesh(mfs[j], flags);
				}
			}
		}
	}

	protected virtual void Setup() {
		// The early return makes Setup run only once, even though both Awake and each OnEnable
		// call it.
		if(xForm != null)
			return;
		xForm = transform;
		startPoint = xForm.Find("StartPoint");
		endPoint = xForm.Find("EndPoint");
		sectionLength = (endPoint.position - startPoint.position).magnitude;
		// Half of the rounded local z length, using integer division: a length of 21.3 rounds to
		// 21 and gives 10 steps.
		sectionSteps = Mathf.RoundToInt(this.endPoint.localPosition.z - this.startPoint.localPosition.z) / 2;
		GenerateRuleProps();
		BakeLighting();
	}

	void GenerateRuleProps() {
		// The flag keeps props from generating twice, since both Setup and BakeLighting call this
		// method.
		if(rulePropsGenerated)
			return;
		rulePropsGenerated = true;
		RuleProp[] ruleProps = GetComponentsInChildren<RuleProp>(true);
		for(int i = 0; i < ruleProps.Length; i++) {
			ruleProps[i].Generate();
		}
	}

	// Test whether a string starts with another string
	bool StringStartsWith (string str, string sub) {
		int strLen = str.Length;
		int subLen = sub.Length;
		if(subLen > strLen) return false;

		bool match = true;
		// The comparison happens in the loop's increment and stops at the first mismatch; an empty
		// sub matches.
		for(int i = 0; i < subLen && match; match = (str[i]==sub[i]), i++);
		return match;
	}

	// Test whether a string ends with another string
	bool StringEndsWith (string str, string sub) {
		int strLen = str.Length;
		int subLen = sub.Length;
		if(subLen > strLen) return false;

		bool match = true;
		int start = strLen - subLen;
		for(int i = 0; i < subLen && match; i++) {
			match = (str[start + i] == sub[i]);
		}
		return match;
	}
	
	public void BakeLighting(bool forceRebake = false) {
		// Bakes once unless forced, and needs a builder to supply bakeConfig.
		if(WorldBuilder.instance == null || (lightingBaked && !forceRebake))
			return;
		lightingBaked = true;
		GenerateRuleProps();
		
		// Collect the meshes that should have light baked in.
		VertexBakeConfig bakeConfig = WorldBuilder.instance.bakeConfig;
		
		Mesh[][] bakedMeshes = new Mesh[bakeConfig.bakeGroups.Length][];

		Matrix4x4 otherToMyLocal = Matrix4x4.identity;
		List<float>[] meshDepths = null;
		List<CombineInstance>[] combineInstances = null;

		string ourName = this.gameObject.name;
		if(StringEndsWith(ourName, "(Clone)")) {
			// Strips the 7-character "(Clone)" suffix Unity adds to instantiated copies, so every
			// copy shares cache keys with its prefab name.
			ourName = ourName.Substring(0, ourName.Length - 7);
		}

		bool foundAllBakedMeshes = true;
		var bakedMeshCache = WorldBuilder.bakedSectionMeshes[ThemeInfo.currentIndex];
		for(int g = 0; g < bakeConfig.bakeGroups.Length; g++) {
			// A key stored with a null array still counts as found, meaning that group had nothing
			// to bake.
			string bakedMeshKey = ourName + "." + bakeConfig.bakeGroups[g].target.material.name;
			bool hasKey = bakedMeshCache.TryGetValue(bakedMeshKey, out bakedMeshes[g]);
			foundAllBakedMeshes &= hasKey;
		}

		bool usePrecalc = (foundAllBakedMeshes && !forceRebake);
    
		if(!usePrecalc) {
			otherToMyLocal = transform.worldToLocalMatrix;
			meshDepths = new List<float>[bakeConfig.bakeGroups.Length];
			combineInstances = new List<CombineInstance>[bakeConfig.bakeGroups.Length];
			for(int i = 0; i < combineInstances.Length; i++) {
				meshDepths[i] = new List<float>();
				combineInstances[i] = new List<CombineInstance>();
			}
		}
		
		for(int i = 0; i < xForm.childCount; i++) {
			Transform tForm = xForm.GetChild(i);
			string name = tForm.name;
			if(StringStartsWith(name, "Meshes") || StringStartsWith(name, "Bumps") || StringStartsWith(name, "Road") || StringStartsWith(name, "Animated")) {
				RuleProp[] props = tForm.GetComponentsInChildren<RuleProp>(true);
				foreach(RuleProp rp in props) {
					rp.isBaked = true;
				}

				// Inactive renderers are included only on a forced rebake.
				MeshRenderer[] mrs = tForm.GetComponentsInChildren<MeshRenderer>(forceRebake);
				foreach(MeshRenderer mr in mrs) {
					if(mr == null)
						continue;
					// index won't be -1 if the material is on the list of ones we're baking
					int index, subIndex;
					bakeConfig.GetBakeSource(mr.sharedMaterial, out index, out subIndex);
					if(index >= 0) {
						// The source renderer is hidden whether the bake is reused or built, so
						// only the baked mesh draws.
						mr.enabled = false;

						if(!usePrecalc) {
							// Put the mesh into the build list.
							MeshFilter mf = mr.GetComponent<MeshFilter>();
							var ci = new CombineInstance();
							ci.mesh = mf.sharedMesh;
							// Maps into this section's local space, because the baked objects sit
							// under it at local position zero.
							ci.transform = otherToMyLocal * mf.transform.localToWorldMatrix;
							ci.subMeshIndex = subIndex;

							// Store the closest z peak of the bounding box
							float magZ = Mathf.Abs(ci.transform.MultiplyVector(ci.mesh.bounds.extents).z);
							float farZ = ci.transform.MultiplyPoint3x4(ci.mesh.bounds.center).z + magZ;
							meshDepths[index].Add(farZ);

							combineInstances[index].Add(ci);
						}
					}
				}
			}
		}

		if(!usePrecalc) {
			// Get lighting parameters.
			LightBakeParams bakeParams = new LightBakeParams();
			bakeParams.UseCurrentAmbient();
			ThemeInfo ti = ThemeInfo.current;
			if(ti.overrideLighting) {
				bakeParams.lightDir = Quaternion.Euler(ti.lightRotation) * -Vector3.forward;
				bakeParams.lightColor = ti.lightColor * ti.lightIntensity;
			} else {
				bakeParams.lightDir = -WorldBuilder.instance.bakeLight.transform.forward;
				bakeParams.lightColor = Color.white * 1.03f;
			}

			int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);

			// Perform all the baking calls.
			for(int i = 0; i < bakeConfig.bakeGroups.Length; i++) {
				var entry = bakeConfig.bakeGroups[i];

				string bakedMeshKey = ourName + "." + entry.target.material.name;
				// Skip it if there are no mesh renderers to combine.
				if(combineInstances[i].Count <= 0) {
					// Storing null lets later lookups treat the group as found and skip it.
					bakedMeshCache[bakedMeshKey] = null;
					continue;
				}

				VertexChannels outputChannels = entry.GetOutputChannels();

				float[] depths = meshDepths[i].ToArray();
				CombineInstance[] instances = combineInstances[i].ToArray();

				// Sorts the instances in place, using depths as the keys.
				System.Array.Sort(depths, instances);
				float zMin = depths[0];
				float zMax = depths[depths.Length-1];

				// Output region will be 150.0. Try to get it as large as possible to avoid too much z-fighting
				// Since the window range is defined relative to the viewer on the final mesh, it doesn't really
				// change the visuals vs. ad hoc sorting.
				int outputBlock = Mathf.CeilToInt(float.Epsilon + (zMax - zMin) / 150.0f);
				int itemsPerBlock = (combineInstances[i].Count + outputBlock - 1) / outputBlock;
				// Only as many blocks as the items fill, so the last one never starts past them.
				outputBlock = (combineInstances[i].Count + itemsPerBlock - 1) / itemsPerBlock;
				// On a forced rebake the cached array is kept, and each old mesh is passed to
				// BakeMesh.
				if(bakedMeshes[i] == null) {
					// Build meshes for each output block.
					bakedMeshes[i] = new Mesh[outputBlock];
				}

				for(int curBlock = 0; curBlock < outputBlock; curBlock++) {
					int startIndex = curBlock * itemsPerBlock;
					// The last block takes only what remains: 5 items at 2 per block leave 1 for
					// block 2.
					CombineInstance[] cis = new CombineInstance[Mathf.Min((curBlock + 1) * itemsPerBlock, combineInstances[i].Count) - startIndex];
					System.Array.Copy(instances, startIndex, cis, 0, cis.Length);

					bakedMeshes[i][curBlock] = VertexFilter.BakeMesh(cis, entry.sources, outputChannels, flags, bakeParams, bakedMeshes[i][curBlock]);
					string bakedMeshName = bakedMeshKey + "_" + curBlock;
					
					if(bakedMeshes[i][curBlock] != null)
						bakedMeshes[i][curBlock].name = bakedMeshName;
				}

				// Only arrays built by this call are stored; arrays that came from the cache
				// already sit in the dictionary.
				if(!foundAllBakedMeshes) {
					bakedMeshCache[bakedMeshKey] = bakedMeshes[i];
				}
			}
		}
		// Existing Bake_ children are kept, so a rebake does not add duplicates.
		if(transform.Find("Bake_0") != null)
			return;

		// Instantiate the baked objects.
		
		int n = 0;
		for(int i = 0; i < bakeConfig.bakeGroups.Length; i++) {
			Material renderMaterial = bakeConfig.bakeGroups[i].target.material;
			if(bakedMeshes[i] != null) {
				for(int j = 0; j < bakedMeshes[i].Length; j++) {
					// Names are numbered across all groups without gaps, so teardown can find them
					// by counting up from Bake_0.
					SetupBakedMeshRenderer(bakedMeshes[i][j], renderMaterial, "Bake_" + (n++));
				}
			}
		}
	}
	
	// Create the prefab for the mesh renderer we'll use.
	private GameObject SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name) {
		// Apply new mesh and render it.
		GameObject newObj = new GameObject(name);
		newObj.transform.SetParent(transform, false);
		newObj.transform.localPosition = Vector3.zero;
		
		MeshFilter filter = newObj.AddComponent<MeshFilter> ();
		filter.mesh = mesh;
		
		MeshRenderer meshRenderer = newObj.AddComponent<MeshRenderer>();
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		meshRenderer.sharedMaterial = renderMaterial;

		return newObj;
	}

	public void ThemeTearDown() {
		RuleProp[] props = GetComponentsInChildren<RuleProp>(true);
		for(int i = 0; i < props.Length; i++) {
			props[i].TearDown();
		}

		// Destroy the bakes.
		int n = 0;
		Transform bake;
		// Walks Bake_0, Bake_1 and so on, stopping at the first missing index.
		while((bake = transform.Find("Bake_" + (n++))) != null) {
			Destroy(bake.gameObject);
		}
	}

	/// <summary>
	/// Returns false, changing nothing, when any group's key is missing from the current theme's
	/// cache. Otherwise it regenerates rule props, hides renderers that use baked materials and
	/// replaces the Bake_ objects with the cached meshes.
	/// </summary>
	public bool TryRegenerate() {
		// Collect the meshes that should have light baked in.
		VertexBakeConfig bakeConfig = WorldBuilder.instance.bakeConfig;

		Mesh[][] bakedMeshes = new Mesh[bakeConfig.bakeGroups.Length][];
		
		string ourName = this.gameObject.name;
		if(StringEndsWith(ourName, "(Clone)")) {
			ourName = ourName.Substring(0, ourName.Length - 7);
		}
		
		var bakedMeshCache = WorldBuilder.bakedSectionMeshes[ThemeInfo.currentIndex];
		for(int g = 0; g < bakeConfig.bakeGroups.Length; g++) {
			string bakedMeshKey = ourName + "." + bakeConfig.bakeGroups[g].target.material.name;
			if(!bakedMeshCache.TryGetValue(bakedMeshKey, out bakedMeshes[g]))
				return false;
		}
		
		RuleProp[] props = GetComponentsInChildren<RuleProp>(true);
		for(int i = 0; i < props.Length; i++) {
			props[i].TearDown();
			props[i].Generate();
			if(props[i].isBaked) {
				MeshRenderer[] mrs = props[i].GetComponentsInChildren<MeshRenderer>(true);
				for(int j = 0; j < mrs.Length; j++) {
					MeshRenderer mr = mrs[j];
					if (mr == null)
						continue;
					// index won't be -1 if the material is on the list of ones we're baking
					int index, subIndex;
					bakeConfig.GetBakeSource(mr.sharedMaterial, out index, out subIndex);
					if(index >= 0) {
						mr.enabled = false;
					}
				}
			}
		}

		// Destroy the bakes.
		int n = 0;
		Transform bake;
		while((bake = transform.Find("Bake_" + (n++))) != null) {
			Destroy(bake.gameObject);
		}

		// Instantiate the baked objects.
		n = 0;
		for(int i = 0; i < bakeConfig.bakeGroups.Length; i++) {
			Material renderMaterial = bakeConfig.bakeGroups[i].target.material;
			if(bakedMeshes[i] != null) {
				for(int j = 0; j < bakedMeshes[i].Length; j++) {
					SetupBakedMeshRenderer(bakedMeshes[i][j], renderMaterial, "Bake_" + (n++));
				}
			}
		}
		return true;
	}

	void Awake() {
		Setup();
	}

	/// <summary>
	/// When the pool reactivates this section, Setup returns at once after the first run.
	/// </summary>
	void OnEnable() {
		Setup();
	}

	void Start()
	{
		// Does nothing once Setup has already baked.
		BakeLighting();
	}

	public void OnGenerate(System.Action<System.Random> callback) {
		if(rng != null) {
			callback(rng);
		} else {
			generateQueue.Enqueue(callback);
		}
	}

	public void OnTearDown(System.Action callback) {
		teardownQueue.Enqueue(callback);
	}

	// Runs all queued generate callbacks.
	public void Generate(int seed) {
		System.Random r = new System.Random(seed);
		while(generateQueue.Count > 0) {
			var cb = generateQueue.Dequeue();
			cb(r);
		}
		rng = r;

		if(AddScoreMarker != null) {
			AddScoreMarker(this);
		}
	}

	public void TearDown() {
		while(teardownQueue.Count > 0) {
			var cb = teardownQueue.Dequeue();
			cb();
		}
		// Clearing rng makes OnGenerate queue callbacks again until the next Generate.
		rng = null;
	}
}
