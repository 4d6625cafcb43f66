/*
 * Runs small TorsaLia bytecode programs through Eval and checks constants, locals, branches,
 * loops, calls, array and object building, and the OpHelper op tables. Programs are raw op streams
 * where operand bytes follow their op, so each jump offset below has to match the byte length of
 * the code it skips.
 */
using System.Collections.Generic;
using TorsaLia;
using Xunit;
using ValueType = TorsaLia.ValueType;

public class TorsaLiaTests
{
	/// <summary>
	/// Local slot counts per value type, given to every function built by F; the name describes
	/// them as one int slot and one string slot.
	/// </summary>
	static readonly int[] OneIntOneString = { 0, 1, 0, 1, 0, 0, 0 };

	/// <summary>
	/// Each Op is cast to a byte, so operands such as 0 or (Op)42 sit inline in the op stream, and
	/// the constant set starts empty.
	/// </summary>
	static Function F(ValueType result, params Op[] op) {
		return new Function { resultType = result, op = System.Array.ConvertAll(op, o => (byte)o), consts = new ValueSet(), localCounts = OneIntOneString };
	}

	static Function Native(System.Action<Function, VM> execute) {
		return new Function { execute = execute };
	}

	[Fact]
	public void ConstantsOfEachKind() {
		var consts = new ValueSet { b = new[] { false, true }, i = new[] { 5, 9 }, f = new[] { 1.5f }, s = new[] { "a", "b" } };
		// Op4Type turns the bool constant op into the constant op for type t, and the index that
		// follows selects the entry from the shared ValueSet.
		Function Const(ValueType t, int index) { var f = F(t, OpHelper.Op4Type(Op.B_CONST, t), (Op)index); f.consts = consts; return f; }
		Assert.True(Const(ValueType.BOOL, 1).Eval<bool>());
		Assert.Equal(9, Const(ValueType.INT, 1).Eval<int>());
		Assert.Equal(1.5f, Const(ValueType.FLOAT, 0).Eval<float>());
		Assert.Equal("b", Const(ValueType.STRING, 1).Eval<string>());
	}

	[Fact]
	public void LocalsAndBranches() {
		Assert.Equal(42, F(ValueType.INT, Op.I_U8, (Op)42, Op.I_SET, 0, Op.I_GET, 0).Eval<int>());
		foreach(bool cond in new[] { true, false }) {
			// IF's offset 4 covers the then-branch I_U8 1 ELSE 2, and ELSE's offset 2 covers I_U8
			// 2, so the result is 1 for true and 2 for false.
			var f = F(ValueType.INT, Op.B_CONST, 0, Op.IF, (Op)4, Op.I_U8, (Op)1, Op.ELSE, (Op)2, Op.I_U8, (Op)2);
			f.consts.b = new[] { cond };
			Assert.Equal(cond ? 1 : 2, f.Eval<int>());
		}
		// LONG_JUMP reads two operand bytes, 2 and 0, and skips the two-byte I_U8 1, so only 2 is
		// pushed.
		Assert.Equal(2, F(ValueType.INT, Op.LONG_JUMP, (Op)2, 0, Op.I_U8, (Op)1, Op.I_U8, (Op)2).Eval<int>());
	}

	[Fact]
	public void ContinueLoopCountsThroughNativeFunctions() {
		// local0 = 0; while local0 < 5 (CALL 0) set local0 = local0 + 1 (CALL 1). IF 10 skips the
		// 10-byte body, and CONTINUE 18 goes back over the 18 bytes from the condition's I_GET to
		// its own operand.
		var loop = F(ValueType.INT,
			Op.I_U8, 0, Op.I_SET, 0,
			Op.I_GET, 0, Op.I_U8, (Op)5, Op.CALL, 0, Op.IF, (Op)10,
			Op.I_GET, 0, Op.I_U8, (Op)1, Op.CALL, (Op)1, Op.I_SET, 0, Op.CONTINUE, (Op)18,
			Op.I_GET, 0);
		loop.functions = new[] {
			Native((f, vm) => { int b = vm.StackPopAs<int>(ValueType.INT), a = vm.StackPopAs<int>(ValueType.INT); vm.StackPush(a < b); }),
			Native((f, vm) => vm.StackPush(vm.StackPopAs<int>(ValueType.INT) + vm.StackPopAs<int>(ValueType.INT))),
		};
		Assert.Equal(5, loop.Eval<int>());
	}

	[Fact]
	public void CallsBytecodeAndBuildsArraysAndObjects() {
		// The callee reads its string argument from string local 0 and its int from int local 0,
		// then A_NEW 2 packs both into a list.
		var pair = F(ValueType.ARRAY, Op.S_GET, 0, Op.I_GET, 0, Op.A_NEW, (Op)2);
		pair.arguments = new[] { ValueType.STRING, ValueType.INT };
		var caller = F(ValueType.ARRAY, Op.S_CONST, 0, Op.I_U8, (Op)7, Op.CALL, 0);
		caller.consts.s = new[] { "x" };
		caller.functions = new[] { pair };
		Assert.Equal(new List<object> { "x", 7 }, caller.Eval<List<object>>());

		// O_NEW 2 takes the two pushed values as one key and value, which gives the single entry k
		// = 3.
		var obj = F(ValueType.OBJECT, Op.S_CONST, 0, Op.I_U8, (Op)3, Op.O_NEW, (Op)2);
		obj.consts.s = new[] { "k" };
		Assert.Equal(new Dictionary<string, object> { ["k"] = 3 }, obj.Eval<Dictionary<string, object>>());
	}

	[Fact]
	public void EvalOfAFunctionThatReturnsNothing() {
		int calls = 0;
		// With result type NONE, the untyped Eval runs the function without reading a result.
		var f = F(ValueType.NONE, Op.CALL, 0);
		f.functions = new[] { Native((g, vm) => calls++) };
		f.Eval();
		Assert.Equal(1, calls);
	}

	[Fact]
	public void OpHelperKnowsEveryArgumentOp() {
		var oneByte = new List<Op> { Op.B_CONST, Op.I_CONST, Op.F_CONST, Op.S_CONST, Op.I_U8, Op.IF, Op.ELSE, Op.CONTINUE, Op.CALL, Op.O_NEW, Op.A_NEW };
		// Adds each op whose value lies from B_GET through V_SET, so this depends on those ops
		// being contiguous in the enum.
		for(int o = (int)Op.B_GET; o <= (int)Op.V_SET; o++) oneByte.Add((Op)o);
		Assert.All(oneByte, o => Assert.True(OpHelper.IsArgOp(o) || OpHelper.IsConstOp(o)));
		Assert.True(OpHelper.IsArg2Op(Op.LONG_IF) && OpHelper.IsArg2Op(Op.LONG_JUMP));
		Assert.Equal(Op.S_CONST, OpHelper.Op4Type(Op.B_CONST, ValueType.STRING));
	}
}
