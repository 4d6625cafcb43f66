/*
 * Streams track sections along +z ahead of a moving target. Section objects come from a static
 * pool, keyed by the symbols an L-system sequence yields, and are joined into a doubly linked
 * list; sections left behind are released. Awake sets up the shared static state: per-theme baked
 * mesh dictionaries read through a file cache, the seeded RNG, both grammars, and the prop and
 * section pools. Start finds the start section, StartBuild fills the track ahead, and Update then
 * calls UpdateSections each frame while a target is set. The section pool, its bakes and the rules
 * are static, so a later builder reuses them when the theme still matches.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using PA_System;

public class WorldBuilder : MonoBehaviour
{
	/// <summary>
	/// Raised in AddSection for each new section, before it is positioned, activated or generated.
	/// </summary>
	public static event System.Action<WorldSection> onWorldSectionAdded;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this builder;
	/// WorldSection reads bakeConfig through it.
	/// </summary>
	public static WorldBuilder instance;

	/// <summary>
	/// Subtracted from the previous section's end z when placing the next one, so a positive value
	/// overlaps neighbouring sections by that amount.
	/// </summary>
	public float sectionZOffset;
	/// <summary>
	/// In world z units: a section is added while the last section's end lies less than this far
	/// ahead of the target.
	/// </summary>
	public int minDistanceFromEnd = 140;
	/// <summary>
	/// The first section is released once its end lies more than this far behind the target.
	/// </summary>
	public int minDistanceFromStart = 120;
	private Transform		target;

	// Lindenmeyer L-System axiom symbol.
	private const string	axiom = "Level";
	public int				stepCount = 0;
	public VertexBakeConfig bakeConfig;
	public Light			bakeLight;

	// Indexed by theme first, then by section and material name, giving the baked meshes.
	public static Dictionary<string, Mesh[]>[] bakedSectionMeshes;
	/// <summary>
	/// LoadSectionMeshes receives only a stream, so this names the theme it fills; it is set around
	/// each cache.Load call and is -1 otherwise.
	/// </summary>
	private static int bakedSectionTheme = -1;

	private static ObjectPool sectionsPool;
	/// <summary>
	/// Theme the pooled sections were built or regenerated for; -1 after ThemeTearDown, which never
	/// equals a real index, so the next Awake regenerates the pool.
	/// </summary>
	private static int sectionsPoolTheme = -1;

	private WorldSection firstSection;
	private WorldSection lastSection;

	// L-system grammar rules and generator.
	private static GenerationRules rules;
	private static GenerationRules propRules;
	private SequenceProducer sequence;

	private System.Random rng;

	/// <summary>
	/// Invoked in Awake right after rngSeed is reset to -1; it may set rngSeed to a non-negative
	/// value to reproduce a recorded world.
	/// </summary>
	public static System.Action GetRNGSeed;
    public static int rngSeed = -1;
    /// <summary>
    /// Passed to GenerationRules.FromResource so a recorded game can load the matching rule text.
    /// </summary>
    public static string rulesHash = null;
    public static string propRulesHash = null;
	private static int propRulesState = 0;

	public ObjectPool propsPool;
	private static FileCache cache;

	public GameObject GetPrefab(string propName) {
		return propsPool.GetPrefab(propName);
	}

	public GameObject GetProp(string propName) {
		return propsPool.GetObject(propName);
	}

	/// <summary>
	/// Falls back to Destroy when no pool exists.
	/// </summary>
	public void DespawnProp(GameObject prop) {
		if(propsPool != null) {
			propsPool.ReleaseObject(prop);
		} else {
			Destroy(prop);
		}
	}

	/// <summary>
	/// Layout: an int entry count, then for each entry its key string, a byte mesh count and that
	/// many mesh records with all channels. A null array is written with a count of 0.
	/// </summary>
	private static void SaveSectionMeshes(Stream output) {
		BinaryWriter b = new BinaryWriter(output);
		b.Write(bakedSectionMeshes[ThemeInfo.currentIndex].Count);
		foreach(KeyValuePair<string, Mesh[]> kv in bakedSectionMeshes[ThemeInfo.currentIndex]) {
			b.Write(kv.Key);
			Mesh[] arr = kv.Value;
			if(arr != null) {
				b.Write((byte)arr.Length);
				foreach(Mesh m in arr) {
					VertexFilteredMeshInfo info = VertexFilteredMeshInfo.FromMesh(m, VertexChannels.All);
					info.Write(b);
				}
			} else {
				b.Write((byte)0);
			}
		}
	}
	/// <summary>
	/// Reads the SaveSectionMeshes layout into the dictionary of bakedSectionTheme. It rejects
	/// counts outside 1..1024 and stops at the first bad mesh record. Entries are added only after
	/// every entry has parsed, so a failed read leaves the dictionary empty of this file's data.
	/// </summary>
	private static bool LoadSectionMeshes(Stream input) {
		BinaryReader b = new BinaryReader(input);
		int count = b.ReadInt32();
		if(count <= 0 || count > 1024)
			return false;

		// One info object is reused to read every record.
		VertexFilteredMeshInfo info = new VertexFilteredMeshInfo();

		string[] keys = new string[count];
		Mesh[][] val = new Mesh[count][];

		bool read = false;
		try {
			for(int i = 0; i < count; i++) {		
				keys[i] = b.ReadString();
				int meshCount = b.ReadByte();
				// A count of 0 leaves val[i] null, which restores a null array saved for an empty
				// group.
				if(meshCount != 0) {
					val[i] = new Mesh[meshCount];
					for(int j = 0; j < meshCount; j++) {
						if(!info.Read(b)) {
							return false;
						}
						val[i][j] = info.ToMesh();
					}
				}
			}
			read = true;
		} finally {
			// A corrupt or truncated entry keeps none of the meshes made from the entries before it.
			if(!read) {
				foreach(Mesh[] arr in val) {
					if(arr != null) {
						foreach(Mesh m in arr) {
							if(m != null)
								Destroy(m);
						}
					}
				}
			}
		}

		for(int i = 0; i < count; i++) {
			bakedSectionMeshes[bakedSectionTheme].Add(keys[i], val[i]);
		}

		return true;
	}

	/// <summary>
	/// Destroys the meshes of every theme except exceptTheme and nulls their slots, so the next
	/// Awake reloads those themes from the cache.
	/// </summary>
	public static void UnloadSectionMeshes(int exceptTheme = -1) {
		for(int i = 0; i < bakedSectionMeshes.Length; i++) {
			if(i != exceptTheme && bakedSectionMeshes[i] != null) {
				foreach(KeyValuePair<string, Mesh[]> kv in bakedSectionMeshes[i]) {
					Mesh[] arr = kv.Value;
					if(arr != null) {
						foreach(Mesh m in arr) {
							Destroy(m);
						}
					}
				}
				bakedSectionMeshes[i] = null;
			}
		}
	}

	public void CleanUpScene() {			
		// Release all sections when this builder shuts down for some reason.
		// This should happen only when the scene unloads at the end of the game.
		if(sectionsPool == null)
			return;
		
		// next is saved before the links are cleared, because clearing s.next would end the walk.
		for(WorldSection s = firstSection; s != null; ) {
			var nextS = s.next;
			s.previous = null; s.next = null;
			s.gameObject.SetActive(false);
			s.TearDown();
			sectionsPool.ReleaseObject(s.gameObject);
			s = nextS;
		}
		firstSection = null;
		lastSection = null;
		target = null;
	}

	/// <summary>
	/// Does nothing when the pool already matches the current theme. Otherwise it strips rule props
	/// and Bake_ objects from every pooled section and marks the pool as belonging to no theme.
	/// </summary>
	public static void ThemeTearDown() {
		if(sectionsPool == null || sectionsPoolTheme == ThemeInfo.currentIndex)
			return;
		
		Transform t = sectionsPool.transform;
		for(int i = 0; i < t.childCount; i++) {
			WorldSection ws = t.GetChild(i).GetComponent<WorldSection>();
			if(ws != null) {
				ws.ThemeTearDown();
			}
		}

		sectionsPoolTheme = -1;
	}

	/// <summary>
	/// Coroutine that loads the section prefab for each terminal symbol asynchronously, one at a
	/// time, yielding until each request completes.
	/// </summary>
	public static IEnumerator PreloadAsync() {
		LoadRules();
		foreach(string sym in rules.GetTerminalSymbolsSet()) {
			ResourceRequest request = Resources.LoadAsync<GameObject>(Global.ResourceRoot + "/Sections/" + sym);
			yield return request;
		}
	}

	void Awake() {
		instance = this;

		if(cache == null) {
			cache = new FileCache("lightbake", Global.LightbakeVersion);
		}

		// The first builder allocates one slot per theme. With more than 512 MB of memory it loads
		// every theme's bake file up front; otherwise the slots stay null and only the current
		// theme is loaded below.
		if(bakedSectionMeshes == null) {
			int themeCount = ThemeInfoSet.instance.data.Length;
			bakedSectionMeshes = new Dictionary<string, Mesh[]>[themeCount];

			// don't preload for really weak system, memory is so tight there.
			if(SystemInfo.systemMemorySize > 512) {
				for(int i = 0; i < themeCount; i++) {
					bakedSectionMeshes[i] = new Dictionary<string, Mesh[]>();
				}

				for(int i = 0; i < themeCount; i++) {
					bakedSectionTheme = i;
					cache.Load(ThemeInfoSet.instance.data[i].name + ".vfm", LoadSectionMeshes);
				}
				bakedSectionTheme = -1;
			}
		}
		if(bakedSectionMeshes[ThemeInfo.currentIndex] == null) {
			// Load the baked meshes.

			bakedSectionTheme = ThemeInfo.currentIndex;
			bakedSectionMeshes[bakedSectionTheme] = new Dictionary<string, Mesh[]>();
			cache.Load(ThemeInfoSet.instance.data[bakedSectionTheme].name + ".vfm", LoadSectionMeshes);
			bakedSectionTheme = -1;
		}
		// Read before the pools are built, because sections created afterwards can add fresh bakes
		// to this dictionary through BakeLighting; the Store at the end of Awake then saves them.
		bool bakedMeshesWereLoaded = bakedSectionMeshes[ThemeInfo.currentIndex].Count != 0;

		// Reset so a seed left from an earlier run is not reused unless GetRNGSeed sets it again.
		rngSeed = -1;
		if(GetRNGSeed != null) {
			GetRNGSeed();
		}

		if(rngSeed < 0) {
            rng = new System.Random();

            // Next returns a non-negative value, so a generated seed is also a valid replay seed.
            // rng is then rebuilt from it, so both paths draw the same sequence for the same seed.
            rngSeed = rng.Next();
		}

        rng = new System.Random(rngSeed);
        
		LoadRules();
		LoadPropRules();
		
		// Load prefabs for the various sections.
		var commonProps = Resources.LoadAll<GameObject>("Common/Props");
		var themeProps = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Props");
		// Make a parent object to serve as the source of pool objects.
		GameObject objpool = new GameObject();
		objpool.name = "Prop_Pool";
		propsPool = objpool.AddComponent<ObjectPool>();
		propsPool.Init(new GameObject[][] { commonProps, themeProps }, true);

		// A pool left from another theme is kept only if every pooled section can rebuild from the
		// cached bakes. A single failure destroys the whole pool, so a fresh one is built below.
		if(sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex) {
			Transform t = sectionsPool.transform;
			for(int i = 0; i < t.childCount; i++) {
				WorldSection ws = t.GetChild(i).GetComponent<WorldSection>();
				if(ws == null || !ws.TryRegenerate()) {
				    Destroy(sectionsPool.gameObject);
					sectionsPool = null;
					break;
				}
			}

			sectionsPoolTheme = ThemeInfo.currentIndex;
		}

		if(sectionsPool == null) {
			var sectionRes = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Sections");
			// Make a parent object to serve as the source of pool objects.
			GameObject sectionsSource = new GameObject();
			// The section pool outlives scene loads, which is why its reference and theme are
			// static.
			DontDestroyOnLoad(sectionsSource);
			sectionsSource.name = "Section_Pool";
			sectionsPool = sectionsSource.AddComponent<ObjectPool>();
			sectionsPool.Init(sectionRes, true);
			
			sectionsPoolTheme = ThemeInfo.currentIndex;
		}

		// Create the sequence generator for section patterns we'll spawn.
		sequence = new SequenceProducer(rules, axiom, rng, rules.GetLogicState(ThemeInfo.current.stateFlags));

		// Written only when the cache supplied nothing for this theme, so existing bake files are
		// not rewritten.
		if(!bakedMeshesWereLoaded) {
			cache.Store(ThemeInfo.current.name + ".vfm", SaveSectionMeshes);
		}

		VertexBakeConfig.SaveAllBakes();
	}
	
	void OnDestroy() {
		CleanUpScene();
		if(this == instance)
			instance = null;
	}

	void Start() {
		// Get the starting point of the world builder system.
		GameObject s = GameObject.Find("StartSection");
		WorldSection ws = (s == null)? null : s.GetComponent<WorldSection>();
		if(ws == null) return;
		
		lastSection = ws;
	}
	
	/// <summary>
	/// Needs Start to have found the start section. It adds sections until the last end is at least
	/// minDistanceFromEnd ahead, with at most 40 additions. Example: with the target at z 0, an end
	/// at 20 and 20-unit sections, it adds 6 sections to reach 140. firstSection becomes the
	/// section after the start one, so UpdateSections never releases the start section.
	/// </summary>
	public void StartBuild(Transform target) {
		this.target = target;
		var ws = lastSection;
		ws.Generate(rng.Next());

		// Create the initial sections up to a minimum distance before the target.
		float targetDist = target.position.z;
		int escapeCount = 0;
		while((int)(lastSection.endPoint.position.z - targetDist) < minDistanceFromEnd && escapeCount++ < 40) {
			AddSection();
		}
		firstSection = ws.next;
	}
	
	void AddSection() {
		// A leading '-' marks a mirrored piece: "-X" draws pool key "X" and places it rotated
		// 180°.
		string symbol = sequence.GetNextSymbol();
		bool reversed = false;
		if(symbol[0] == '-') {
			symbol = symbol.Substring(1);
			reversed = true;
		}
		
		// Instantitate a new section.
		GameObject newObj = sectionsPool.GetObject(symbol);

		// On a pool miss this call adds nothing, and the next call moves on to the next symbol.
		if(newObj == null)
			return;
		
		// Connect last section to the new section.
		WorldSection ws = newObj.GetComponent<WorldSection>();
		stepCount += ws.sectionSteps;

		if(onWorldSectionAdded != null) {
			onWorldSectionAdded(ws);
		}

		Vector3 lastPos = lastSection.GetEndPoint().position - (Vector3.forward * sectionZOffset);

		// With unit scale, a 180° turn about y maps a local offset (x,y,z) to (-x,y,-z).
		// Subtracting the rotated end point therefore lands the section's end point on lastPos,
		// which makes it the attachment point.
		if(reversed) {
			Vector3 endPos = ws.endPoint.localPosition;
			ws.xForm.position = lastPos - new Vector3(-endPos.x, endPos.y, -endPos.z);
			ws.xForm.localRotation = Quaternion.Euler(0, 180, 0);
		} else {
			// With identity rotation, this puts the local start point exactly on lastPos.
			ws.xForm.position = lastPos - ws.startPoint.localPosition;
			ws.xForm.localRotation = Quaternion.identity;
		}

		ws.reversed = reversed;
		ws.previous = lastSection;
		lastSection.next = ws;
		lastSection = ws;

		newObj.SetActive(true);
		// Runs after activation, so OnEnable's Setup has run and the queued prop callbacks get a
		// fresh seed drawn from the builder's rng.
		ws.Generate(rng.Next());
	}

	// Control section generation as the target moves forward.
	public void UpdateSections() {
		float targetDist = target.position.z;
		
		// Add a new section to the ending before we get too close to the end.
		if((int)(lastSection.GetEndPoint().position.z - targetDist) < minDistanceFromEnd) {
			AddSection();
		}
		
		// Tear down section we're done with - kept a certain distance back from us.
		float firstEnd = firstSection.GetEndPoint().position.z;
		if(targetDist - firstEnd > minDistanceFromStart) {
			WorldSection newFirst = firstSection.next;
			// The section is deactivated and TearDown runs its teardown callbacks and clears its
			// rng before the pool can hand it out again.
			firstSection.gameObject.SetActive(false);
			firstSection.TearDown();
			firstSection.next = null;
			newFirst.previous = null;
			sectionsPool.ReleaseObject(firstSection.gameObject);
			firstSection = newFirst;
		}
	}
	
	void Update() {
		// Nothing to do without a target.
		if(target == null)
			return;
		
		UpdateSections();
	}
	
	public WorldSection GetFirstSection() {
		return firstSection;
	}
	
	public WorldSection GetLastSection() {
		return lastSection;
	}
	
	// Apply an action to each active section object.
	public void ForEachActiveSection(System.Action<WorldSection> action) {
		for(WorldSection section = firstSection; section != null; section = section.next) {
			action(section);
		}
	}

	// LOGGING

	public void LogCounts() {
		sectionsPool.LogCounts("sectionsPoolCounts");
		propsPool.LogCounts("propsPoolCounts");
	}

	// Load the grammar rule file from its resource file.
	private static void LoadRules() {
		rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules", rulesHash);
	}
	private static void LoadPropRules() {
		propRules = GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules", propRulesHash);
		// The prop logic state is fixed for the current theme when the rules load.
		propRulesState = propRules.GetLogicState(ThemeInfo.current.stateFlags);
	}

	public static GenerationRules GetRules() {
		return rules;
	}
	public static GenerationRules GetPropRules() {
		return propRules;
	}
	public static int GetPropRulesStateForTheme() {
		return propRulesState;
	}
}
