using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using PA_System;

// An L-system grammar read from text, one production a line: "Name = A B | flag: C -D | E". The alternatives
// are picked at random; one headed "flag:" holds only under that state flag. A symbol with no production is a
// terminal, the name of a prefab, placed reversed when it starts with '-'. '#' starts a comment line.
public class GenerationRules
{
	public class Alternative
	{
		public int flag = -1;
		public string[] symbols;
	}

	// Rules that replays may need, stored under their hash.
	public static FileCache cache = new FileCache("rules", 1);

	public Dictionary<string, List<Alternative>> productions = new Dictionary<string, List<Alternative>>();
	private List<string> flags = new List<string>();

	public static GenerationRules FromResource(string path, string hash) {
		string text, bundledHash;
		GetContentsAndHashOfFile(path, out text, out bundledHash);
		if(hash == null || hash == bundledHash || GetContentsOfCachedRules(out text, hash))
			return Parse(text);
		return null;
	}

	public static void GetContentsAndHashOfFile(string path, out string text, out string hash) {
		text = Resources.Load<TextAsset>(path).text;
		hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
	}

	public static bool GetContentsOfCachedRules(out string text, string hash) {
		string found = null;
		bool loaded = cache.Load(hash, s => {
			found = new StreamReader(s).ReadToEnd();
			return true;
		});
		text = found;
		return loaded;
	}

	private static GenerationRules Parse(string text) {
		var rules = new GenerationRules();
		foreach(string line in text.Split('\n')) {
			string[] parts = line.Split('=');
			if(parts.Length != 2 || line.TrimStart().StartsWith("#"))
				continue;
			var alts = new List<Alternative>();
			foreach(string alt in parts[1].Split('|')) {
				var a = new Alternative();
				var syms = new List<string>(alt.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries));
				if(syms.Count > 0 && syms[0].EndsWith(":")) {
					string flag = syms[0].TrimEnd(':');
					if(!rules.flags.Contains(flag))
						rules.flags.Add(flag);
					a.flag = rules.flags.IndexOf(flag);
					syms.RemoveAt(0);
				}
				a.symbols = syms.ToArray();
				alts.Add(a);
			}
			rules.productions[parts[0].Trim()] = alts;
		}
		return rules;
	}

	public HashSet<string> GetTerminalSymbolsSet() {
		var set = new HashSet<string>();
		foreach(var alts in productions.Values)
			foreach(var a in alts)
				foreach(string s in a.symbols)
					if(!productions.ContainsKey(s))
						set.Add(s.TrimStart('-'));
		return set;
	}

	// One bit for each of the rules' flags that the theme's state flags name.
	public int GetLogicState(string[] stateFlags) {
		int state = 0;
		for(int i = 0; i < flags.Count; i++) {
			if(Array.IndexOf(stateFlags, flags[i]) >= 0)
				state |= 1 << i;
		}
		return state;
	}
}
