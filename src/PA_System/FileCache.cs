using System;
using System.IO;
using UnityEngine;

namespace PA_System
{
	// Files kept under <persistentDataPath>/<name>, each headed by the version it was stored under.
	public class FileCache
	{
		private string name;
		private int version;

		public FileCache(string name, int version) {
			this.name = name;
			this.version = version;
		}

		private string PathOf(string file) {
			return Path.Combine(Application.persistentDataPath, name, file);
		}

		// Loads nothing for a missing file, one of another version, or one that ends before the reader is done.
		public bool Load(string file, Func<Stream, bool> reader) {
			string path = PathOf(file);
			if(!File.Exists(path))
				return false;
			using(Stream s = File.OpenRead(path)) {
				try {
					return new BinaryReader(s).ReadInt32() == version && reader(s);
				} catch(EndOfStreamException) {
					return false;
				}
			}
		}

		public void Store(string file, Action<Stream> writer) {
			string path = PathOf(file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using(Stream s = File.Create(path)) {
				new BinaryWriter(s).Write(version);
				writer(s);
			}
		}
	}
}
