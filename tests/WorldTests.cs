/*
 * Tests the endless-track WorldBuilder: sections joined end to start ahead of a moving target,
 * release into a shared pool, seeded generation, baked section meshes cached per theme and
 * reloaded from disk, theme switches, preloading and cleanup. Each instance points persistent data
 * at a fresh temporary folder and fixes the seed, and NewGame clears in-memory state between
 * builds inside one test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// The GUID folder gives each test an empty disk cache, and the seed hook always returns 4 and
	/// also stores it in rngSeed, so tracks repeat.
	/// </summary>
	public WorldTests() {
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "world-tests-" + System.Guid.NewGuid());
		ThemeInfo.currentIndex = 0;
		WorldBuilder.GetRNGSeed = () => WorldBuilder.rngSeed = 4;
		NewGame();
	}

	// A fresh game: the scene, the kept section pool and the meshes in memory are gone; the disk cache stays.
	static void NewGame() {
		Scene.Unload();
		var pool = GameObject.Find("Section_Pool");
		if(pool != null) Object.Destroy(pool);
		WorldBuilder.bakedSectionMeshes = null;
	}

	/// <summary>
	/// One frame runs between making the scene and StartBuild; the target defaults to a new object
	/// at the origin.
	/// </summary>
	static WorldBuilder Build(Transform target = null) {
		var builder = Host.MakeScene();
		Scene.RunFrame();
		builder.StartBuild(target ?? new GameObject("Target").transform);
		return builder;
	}

	static List<WorldSection> Sections(WorldBuilder builder) {
		var list = new List<WorldSection>();
		builder.ForEachActiveSection(list.Add);
		return list;
	}

	/// <summary>
	/// Reads the mesh of a section's first baked child, Bake_0.
	/// </summary>
	static Mesh BakedMesh(WorldSection s) {
		return s.transform.Find("Bake_0").GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void SectionsJoinEndToStartAheadOfTheTargetAndRelease() {
		var target = new GameObject("Target").transform;
		var builder = Build(target);
		var sections = Sections(builder);
		// With seed 4, at least one section must be reversed, and reversed sections face negative
		// z.
		Assert.Contains(sections, s => s.reversed);
		foreach(var s in sections) {
			Vector3 joint = s.previous.GetEndPoint().position, start = s.GetStartPoint().position;
			Assert.Equal(joint.x, start.x, 4);
			Assert.Equal(joint.z, start.z, 4);
			Assert.Equal(s.reversed ? -1 : 1, s.transform.forward.z, 4);
		}
		// The last section's end reaches minDistanceFromEnd while its predecessor's does not, so
		// building stops at the first section that gets far enough.
		Assert.True(builder.GetLastSection().GetEndPoint().position.z >= builder.minDistanceFromEnd);
		Assert.True(builder.GetLastSection().previous.GetEndPoint().position.z < builder.minDistanceFromEnd);

		var first = builder.GetFirstSection();
		var last = builder.GetLastSection();
		// Moves the target one unit per frame until the first section is released. The old first
		// then sits inactive under the pool, a new last is appended, and the new first has no
		// previous.
		while(builder.GetFirstSection() == first) {
			target.position = target.position + Vector3.forward;
			Scene.RunFrame();
		}
		Assert.NotSame(last, builder.GetLastSection());
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal("Section_Pool", first.transform.parent.name);
		Assert.Null(builder.GetFirstSection().previous);
	}

	[Fact]
	public void SameSeedGivesTheSameTrack() {
		// Name plus reversed flag captures the sequence of the whole track; with the fixed seed,
		// two fresh games must match.
		var names = Sections(Build()).Select(s => s.name + s.reversed).ToList();
		NewGame();
		Assert.Equal(names, Sections(Build()).Select(s => s.name + s.reversed).ToList());
	}

	[Fact]
	public void SectionsDrawBakedMeshesThatTheNextGameLoads() {
		var section = Build().GetFirstSection();
		// The source road renderer is hidden because the section draws its baked copy, which is
		// the very mesh held in the theme 0 cache under the prefab name plus ".Baked".
		Assert.False(section.transform.Find("Meshes/Road").GetComponent<MeshRenderer>().enabled);
		Mesh baked = BakedMesh(section);
		Assert.Same(WorldBuilder.bakedSectionMeshes[0][section.name.Replace("(Clone)", "") + ".Baked"][0], baked);

		NewGame();
		var again = Sections(Build()).First(s => s.name == section.name);
		Mesh loaded = BakedMesh(again);
		// After NewGame the mesh comes from the disk cache: a new instance with the same vertices
		// and colours.
		Assert.NotSame(baked, loaded);
		Assert.Equal(baked.vertices, loaded.vertices);
		Assert.Equal(baked.colors, loaded.colors);

		// Five boxes over 490 units first make four blocks of two, the last of which starts past the fifth box.
		var root = Host.Section("Long", 10, 0);
		// Boxes at local z 125, 250, 375 and 500 use the first bake group's first source, so they
		// become bake input.
		for(int z = 125; z <= 500; z += 125) {
			var box = Host.Box(new GameObject("Box"), new Vector3(1, 1, 1), WorldBuilder.instance.bakeConfig.bakeGroups[0].sources[0]).transform;
			box.SetParent(root.transform.Find("Meshes"), false);
			box.localPosition = new Vector3(0, 0, z);
		}
		root.SetActive(true);
		Assert.Equal(8, root.transform.Find("Bake_2").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		Assert.Null(root.transform.Find("Bake_3"));
	}

	// Theme 1 has no cached meshes, so its pool is rebuilt; theme 0's are cached, so its pool regenerates.
	[Fact]
	public void ThemeChangeRegeneratesOrRebuildsThePool() {
		Build();
		var pool = GameObject.Find("Section_Pool");
		var straight = pool.transform.GetComponentsInChildren<WorldSection>(true).First(s => s.name == "Straight(Clone)");
		string prop = straight.GetComponentInChildren<RuleProp>(true).transform.GetChild(0).name;

		ThemeInfo.currentIndex = 1;
		// ThemeTearDown removes the baked children from pooled sections.
		WorldBuilder.ThemeTearDown();
		Assert.Null(straight.transform.Find("Bake_0"));
		Scene.Unload();
		Build();
		// Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
		// see.
		Assert.True(pool == null);
		var autumnPool = GameObject.Find("Section_Pool");

		ThemeInfo.currentIndex = 0;
		WorldBuilder.ThemeTearDown();
		Scene.Unload();
		Build();
		// Returning to theme 0, which has cached meshes, reuses the same pool object and assigns
		// the cached mesh again.
		Assert.Same(autumnPool, GameObject.Find("Section_Pool"));
		var regenerated = autumnPool.transform.GetComponentsInChildren<WorldSection>(true).First(s => s.name == "Straight(Clone)");
		Assert.Same(WorldBuilder.bakedSectionMeshes[0]["Straight.Baked"][0], BakedMesh(regenerated));
		var propObj = regenerated.GetComponentInChildren<RuleProp>(true).transform.GetChild(0);
		Assert.Equal(prop, propObj.name);
		Assert.False(propObj.GetComponent<MeshRenderer>().enabled);

		Mesh autumnMesh = WorldBuilder.bakedSectionMeshes[1]["Straight.Baked"][0];
		// Unloading for theme 1 drops theme 0's meshes, keeps theme 1's, and leaves theme 0
		// sections with no mesh.
		WorldBuilder.UnloadSectionMeshes(1);
		Assert.Null(WorldBuilder.bakedSectionMeshes[0]);
		Assert.True(WorldBuilder.bakedSectionMeshes[1]["Straight.Baked"][0] == autumnMesh);
		Assert.True(regenerated.transform.Find("Bake_0").GetComponent<MeshFilter>().sharedMesh == null);
	}

	[Fact]
	public void PreloadRequestsEachTerminalSection() {
		Host.MakeAssets();
		var requests = new List<object>();
		// Steps the coroutine by hand and collects each ResourceRequest it yields.
		for(var e = WorldBuilder.PreloadAsync(); e.MoveNext(); ) requests.Add(e.Current);
		Assert.Equal(new[] { "Curve", "Ramp", "Straight" }, requests.Select(r => ((ResourceRequest)r).asset.name).OrderBy(n => n));
	}

	[Fact]
	public void SectionHooksRunWithTheSeededGenerator() {
		var section = Build().GetFirstSection();
		var seen = new List<System.Random>();
		WorldSection marked = null;
		System.Action<WorldSection> mark = s => marked = s;
		WorldSection.AddScoreMarker += mark;
		// TearDown comes first so the section can be generated again. A handler added before
		// Generate(9) receives a Random seeded 9, one added afterwards gets that same instance at
		// once, and AddScoreMarker is raised with the section.
		section.TearDown();
		section.OnGenerate(seen.Add);
		bool tornDown = false;
		section.OnTearDown(() => tornDown = true);
		section.Generate(9);
		section.OnGenerate(seen.Add);
		WorldSection.AddScoreMarker -= mark;
		Assert.Equal(new System.Random(9).Next(), seen[0].Next());
		Assert.Same(seen[0], seen[1]);
		Assert.Same(section, marked);
		section.TearDown();
		Assert.True(tornDown);
	}

	[Fact]
	public void CleanUpReleasesEverySectionAndCountsThePools() {
		var builder = Build();
		var sections = Sections(builder);
		var log = new List<string>();
		Application.LogCallback record = (m, t, ty) => log.Add(m);
		Application.logMessageReceived += record;
		// LogCounts writes section pool counts and then prop pool counts, one line each.
		builder.LogCounts();
		Application.logMessageReceived -= record;
		Assert.StartsWith("sectionsPoolCounts: Straight ", log[0]);
		Assert.StartsWith("propsPoolCounts: Rock ", log[1]);
		Assert.NotNull(builder.GetPrefab("Rock"));

		// Destroying the builder releases every section: the first link is cleared, and each
		// section is deactivated and unlinked from its next.
		Object.Destroy(builder.gameObject);
		Assert.Null(builder.GetFirstSection());
		Assert.All(sections, s => Assert.False(s.gameObject.activeSelf));
		Assert.All(sections, s => Assert.Null(s.next));
	}
}
