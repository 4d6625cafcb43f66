// The start: plays the host's part, the Unity editor's and player's, and no more. It makes what the editor would
// (two themes, a colour filter, a bake config, blank placeholder prefabs for the props and sections that the
// rules name), then the scene (a light, the StartSection, a WorldBuilder), and runs frames as a target moves on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
	static VertexBakeConfig bakeConfig;
	static Material road, grass;

	// The editor's assets, registered with Resources once.
	public static void MakeAssets() {
		if(bakeConfig != null)
			return;
		var themes = ScriptableObject.CreateInstance<ThemeInfoSet>();
		themes.data = new[] {
			new ThemeInfo { name = "Summer", overrideLighting = true, lightRotation = new Vector3(60, 20, 0), lightColor = new Color(1, 0.95f, 0.8f), lightIntensity = 1.1f },
			new ThemeInfo { name = "Autumn", stateFlags = new[] { "autumn" } },
		};
		Resources.Register(Global.ResourceRoot + "/ThemeInfoSet", themes);
		var autumn = ScriptableObject.CreateInstance<VertexFilterSettings>();
		autumn.hueAdd = -0.12f;
		Resources.Register(Global.ResourceRoot + "/Filters/autumn", autumn);

		road = new Material { name = "Road", color = new Color(0.5f, 0.5f, 0.5f) };
		grass = new Material { name = "Grass", color = new Color(0.4f, 0.6f, 0.1f) };
		bakeConfig = ScriptableObject.CreateInstance<VertexBakeConfig>();
		var group = new VertexBakeConfig.BakeGroup { sources = new[] { road, grass } };
		group.target.material = new Material { name = "Baked" };
		bakeConfig.bakeGroups = new[] { group };

		Prefab("Props/Rock", Box(new GameObject(), new Vector3(1, 1, 1), road));
		Prefab("Props/Bush", Box(new GameObject(), new Vector3(2, 2, 2), grass));
		Prefab("Props/Leaves", Box(new GameObject(), new Vector3(3, 0.2f, 3), grass));
		Prefab("Sections/Straight", Section("Straight", 30, 7));
		Prefab("Sections/Ramp", Section("Ramp", 20, 0));
		Prefab("Sections/Curve", Section("Curve", 40, 0));
	}

	static void Prefab(string path, GameObject root) {
		Resources.Register(Global.ResourceRoot + "/" + path, root);
		root.SetActive(true);
	}

	static Transform Child(Transform parent, string name) {
		var t = new GameObject(name).transform;
		t.SetParent(parent, false);
		return t;
	}

	// A section: StartPoint, EndPoint and a Meshes child with a road box, and a RuleProp when propSeed isn't 0.
	// Made inactive, so that it wakes once complete.
	public static GameObject Section(string name, float length, int propSeed) {
		var root = new GameObject(name);
		root.SetActive(false);
		Child(root.transform, "StartPoint");
		Child(root.transform, "EndPoint").localPosition = new Vector3(0, 0, length);
		var meshes = Child(root.transform, "Meshes");
		Box(Child(meshes, "Road").gameObject, new Vector3(8, 1, length), road).transform.localPosition = new Vector3(0, -0.5f, length / 2);
		if(propSeed != 0)
			Child(meshes, "Prop").gameObject.AddComponent<RuleProp>().seed = propSeed;
		root.AddComponent<WorldSection>();
		return root;
	}

	public static GameObject Box(GameObject obj, Vector3 size, Material material) {
		obj.AddComponent<MeshFilter>().sharedMesh = Cube(size);
		obj.AddComponent<MeshRenderer>().sharedMaterial = material;
		return obj;
	}

	// A box of 8 corners, each normal pointing out through its corner.
	public static Mesh Cube(Vector3 size) {
		var m = new Mesh { name = "Cube" };
		m.vertices = new Vector3[8];
		m.normals = new Vector3[8];
		for(int i = 0; i < 8; i++) {
			var corner = new Vector3((i & 1) * 2 - 1, (i >> 1 & 1) * 2 - 1, (i >> 2 & 1) * 2 - 1);
			m.vertices[i] = new Vector3(corner.x * size.x, corner.y * size.y, corner.z * size.z) / 2;
			m.normals[i] = corner.normalized;
		}
		m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		return m;
	}

	// The scene: ambient light, a light, the StartSection and a WorldBuilder, set up before it wakes.
	public static WorldBuilder MakeScene() {
		MakeAssets();
		RenderSettings.ambientLight = new Color(0.3f, 0.3f, 0.3f);
		var light = new GameObject("Light").AddComponent<Light>();
		light.transform.localRotation = Quaternion.Euler(50, -30, 0);
		Section("StartSection", 10, 0).SetActive(true);
		var obj = new GameObject("WorldBuilder");
		obj.SetActive(false);
		var builder = obj.AddComponent<WorldBuilder>();
		builder.bakeConfig = bakeConfig;
		builder.bakeLight = light;
		obj.SetActive(true);
		return builder;
	}

	static void Main(string[] args) {
		MakeAssets();
		ThemeInfo.currentIndex = args.Length > 0 ? Array.FindIndex(ThemeInfoSet.instance.data, t => t.name == args[0]) : 0;
		string cacheFile = Path.Combine(Application.persistentDataPath, "lightbake", ThemeInfo.current.name + ".vfm");
		bool cached = File.Exists(cacheFile);
		var builder = MakeScene();
		Console.WriteLine("Theme " + ThemeInfo.current.name + ": light-bake cache " + (cached ? "loaded from " : "stored to ") + cacheFile);

		Scene.RunFrame();
		var target = new GameObject("Target").transform;
		builder.StartBuild(target);
		var shown = new List<WorldSection>();
		for(int frame = 0; frame < 300; frame++) {
			var now = new List<WorldSection>();
			builder.ForEachActiveSection(now.Add);
			foreach(var s in shown.Except(now))
				Console.WriteLine("released " + s.name + " at frame " + frame);
			foreach(var s in now.Except(shown))
				Console.WriteLine($"added {s.name}{(s.reversed ? " reversed" : "")}: z {s.GetStartPoint().position.z} to {s.GetEndPoint().position.z}, "
					+ Enumerable.Range(0, s.transform.childCount).Count(i => s.transform.GetChild(i).name.StartsWith("Bake_")) + " Bake_ children");
			shown = now;
			target.position = target.position + Vector3.forward;
			Scene.RunFrame();
		}
		builder.LogCounts();
	}
}
