/*
 * Serializes the world seed and both rule hashes for a recorded game. It also checks, before
 * playback, that rule text exists for each hash.
 */
using System;
using System.IO;

// Used for recording and playback of games.
public class WorldBuilderRecordingInfo {
	private const int SAVE_FILE_VERSION = 1;
	
	public int seed;
	public string rulesHash;
	public string propRulesHash;

	private void SetInfo(string rulesHash, string propRulesHash) {
		this.rulesHash = rulesHash;
		this.propRulesHash = propRulesHash;
	}

	/// <summary>
	/// An unknown version leaves every field unchanged; the version is read as the UInt16 that
	/// Write emits.
	/// </summary>
	public void Read(BinaryReader bin) {
		int version = bin.ReadUInt16();
		if(version == SAVE_FILE_VERSION) {
			ReadV1(bin);
		}
	}
	private void ReadV1(BinaryReader bin) {
		this.seed = bin.ReadInt32();
		this.rulesHash = bin.ReadString();
		this.propRulesHash = bin.ReadString();
	}

	public void Write(BinaryWriter bin) {
		bin.Write((UInt16)SAVE_FILE_VERSION);
		bin.Write(this.seed);
		bin.Write(this.rulesHash);
		bin.Write(this.propRulesHash);
	}

	/// <summary>
	/// A hash is valid when it equals the current resource file's hash, or otherwise when cached
	/// rule text is stored under it.
	/// </summary>
	private bool GetHashValid(string path, string hash) {
		string defaultText, defaultHash;
		GenerationRules.GetContentsAndHashOfFile(path, out defaultText, out defaultHash);
		if(String.Compare(hash, defaultHash) != 0) {
			string text;
			if(GenerationRules.GetContentsOfCachedRules(out text, hash)) {
				return true;
			}
			return false;
		}
		return true;
	}

	public bool VerifyRulesCanLoad() {
		return GetHashValid(Global.ResourceRoot + "/rules", this.rulesHash) && GetHashValid(Global.ResourceRoot + "/prop_rules", this.propRulesHash);
	}
}
