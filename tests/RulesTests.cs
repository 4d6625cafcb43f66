/*
 * Tests rule-driven sequence generation and where the rules come from. A seeded SequenceProducer
 * must repeat itself and emit only terminal names, some with a leading minus. Flagged alternatives
 * must appear only under their logic state. Rules must load by content hash from
 * GenerationRules.cache, and recording info must keep and check its hashes. The constructor points
 * Application.persistentDataPath at a new temp folder for each test instance, which xUnit creates
 * once per test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PA_System;
using UnityEngine;
using Xunit;

public class RulesTests
{
	const string RulesPath = Global.ResourceRoot + "/rules", PropRulesPath = Global.ResourceRoot + "/prop_rules";
	GenerationRules rules = GenerationRules.FromResource(RulesPath, null);

	public RulesTests() {
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "rules-tests-" + System.Guid.NewGuid());
	}

	/// <summary>
	/// Takes the first count symbols from a producer seeded with seed and started in the given
	/// logic state.
	/// </summary>
	static List<string> Run(GenerationRules r, string axiom, int seed, int state, int count) {
		var p = new SequenceProducer(r, axiom, new System.Random(seed), state);
		return Enumerable.Range(0, count).Select(i => p.GetNextSymbol()).ToList();
	}

	[Fact]
	public void SeededRunRepeatsNamesOnlyTerminalsAndRestarts() {
		var run = Run(rules, "Level", 3, 0, 70);
		Assert.Equal(run, Run(rules, "Level", 3, 0, 70));
		// A leading minus is trimmed before the lookup, since symbols such as -Ramp carry one
		// while the terminal set does not.
		Assert.All(run, s => Assert.Contains(s.TrimStart('-'), rules.GetTerminalSymbolsSet()));
		Assert.Contains("-Ramp", run);
		// Each expansion of Level is seven sections, the first Straight.
		Assert.All(Enumerable.Range(0, 10), i => Assert.Equal("Straight", run[i * 7]));
		Assert.Equal(new HashSet<string> { "Straight", "Ramp", "Curve" }, rules.GetTerminalSymbolsSet());
	}

	[Fact]
	public void FlaggedAlternativeHoldsOnlyUnderItsFlag() {
		var props = GenerationRules.FromResource(PropRulesPath, null);
		// An unknown flag such as snow gives state 0, the same as no flag at all.
		int autumn = props.GetLogicState(new[] { "autumn" });
		Assert.Equal(0, props.GetLogicState(new[] { "snow" }));
		Assert.DoesNotContain("Leaves", Run(props, "Prop", 1, 0, 100));
		Assert.Contains("Leaves", Run(props, "Prop", 1, autumn, 100));
	}

	[Fact]
	public void RulesLoadByHashAndRecordingInfoChecksThem() {
		string text, hash, propText, propHash;
		GenerationRules.GetContentsAndHashOfFile(RulesPath, out text, out hash);
		GenerationRules.GetContentsAndHashOfFile(PropRulesPath, out propText, out propHash);
		Assert.Equal(rules.GetTerminalSymbolsSet(), GenerationRules.FromResource(RulesPath, hash).GetTerminalSymbolsSet());
		// AutoFlush puts the text into the stream before the callback returns, since the writer is
		// never flushed or closed. Loading hash OLD then yields that text's rules rather than the
		// file's.
		GenerationRules.cache.Store("OLD", s => new StreamWriter(s) { AutoFlush = true }.Write("Level = Old -Older"));
		Assert.Equal(new HashSet<string> { "Old", "Older" }, GenerationRules.FromResource(RulesPath, "OLD").GetTerminalSymbolsSet());

		var info = new WorldBuilderRecordingInfo { seed = 12, rulesHash = hash, propRulesHash = propHash };
		var data = new MemoryStream();
		info.Write(new BinaryWriter(data));
		var read = new WorldBuilderRecordingInfo();
		read.Read(new BinaryReader(new MemoryStream(data.ToArray())));
		Assert.Equal((12, hash, propHash), (read.seed, read.rulesHash, read.propRulesHash));
		Assert.True(read.VerifyRulesCanLoad());
		read.rulesHash = "OLD";
		Assert.True(read.VerifyRulesCanLoad());
		read.propRulesHash = "UNKNOWN";
		Assert.False(read.VerifyRulesCanLoad());

		// GetBuffer exposes the written bytes. With the first byte set to 2, Read leaves the
		// earlier hashes in place.
		data.GetBuffer()[0] = 2;
		read.Read(new BinaryReader(new MemoryStream(data.ToArray())));
		Assert.Equal(("OLD", "UNKNOWN"), (read.rulesHash, read.propRulesHash));
	}

	[Fact]
	public void FileCacheLoadsNothingOfAnotherVersionOrTruncated() {
		System.Func<Stream, bool> readTwoInts = s => { var b = new BinaryReader(s); b.ReadInt32(); b.ReadInt32(); return true; };
		new FileCache("test", 1).Store("f", s => new BinaryWriter(s).Write(5));
		// Version 2 finds nothing under version 1's key. Version 1 fails because one stored int
		// cannot feed two reads, and a missing key fails too.
		Assert.False(new FileCache("test", 2).Load("f", readTwoInts));
		Assert.False(new FileCache("test", 1).Load("f", readTwoInts));
		Assert.False(new FileCache("test", 1).Load("missing", readTwoInts));
	}
}
