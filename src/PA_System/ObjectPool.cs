using System.Collections.Generic;
using UnityEngine;

namespace PA_System
{
	// Inactive instances of prefabs, kept as children of this object and handed out by prefab name.
	public class ObjectPool : MonoBehaviour
	{
		private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
		private Dictionary<string, int> made = new Dictionary<string, int>();

		// makeOne makes an instance of each prefab at once.
		public void Init(GameObject[] prefabs, bool makeOne) {
			Init(new GameObject[][] { prefabs }, makeOne);
		}

		public void Init(GameObject[][] prefabGroups, bool makeOne) {
			foreach(GameObject[] group in prefabGroups) {
				foreach(GameObject p in group) {
					prefabs[p.name] = p;
					made[p.name] = 0;
				}
			}
			if(makeOne) {
				foreach(string name in new List<string>(prefabs.Keys))
					ReleaseObject(GetObject(name));
			}
		}

		public GameObject GetPrefab(string name) {
			GameObject p;
			prefabs.TryGetValue(name, out p);
			return p;
		}

		// A released instance, or else a new one that has woken; inactive either way. Null for an unknown name.
		public GameObject GetObject(string name) {
			GameObject p = GetPrefab(name);
			if(p == null)
				return null;
			Stack<GameObject> stack;
			if(free.TryGetValue(name, out stack) && stack.Count > 0)
				return stack.Pop();
			GameObject obj = Instantiate(p);
			obj.SetActive(false);
			obj.transform.SetParent(transform, false);
			made[name]++;
			return obj;
		}

		public void ReleaseObject(GameObject obj) {
			obj.SetActive(false);
			obj.transform.SetParent(transform, false);
			string name = obj.name.Replace("(Clone)", "");
			if(!free.ContainsKey(name))
				free[name] = new Stack<GameObject>();
			free[name].Push(obj);
		}

		public void LogCounts(string label) {
			var counts = new List<string>();
			foreach(string name in prefabs.Keys)
				counts.Add(name + " " + made[name] + " made, " + (free.ContainsKey(name) ? free[name].Count : 0) + " free");
			Debug.Log(label + ": " + string.Join("; ", counts));
		}
	}
}
