using System.Collections.Generic;

// Expands the axiom from the left into terminals, one at a time, starting again when the expansion ends.
public class SequenceProducer
{
	private GenerationRules rules;
	private string axiom;
	private System.Random rng;
	private int logicState;
	private Stack<string> pending = new Stack<string>();

	public SequenceProducer(GenerationRules rules, string axiom, System.Random rng, int logicState) {
		this.rules = rules;
		this.axiom = axiom;
		this.rng = rng;
		this.logicState = logicState;
	}

	public string GetNextSymbol() {
		while(true) {
			if(pending.Count == 0)
				pending.Push(axiom);
			string sym = pending.Pop();
			List<GenerationRules.Alternative> alts;
			if(!rules.productions.TryGetValue(sym, out alts))
				return sym;
			var open = alts.FindAll(a => a.flag < 0 || (logicState >> a.flag & 1) != 0);
			string[] pick = open[rng.Next(open.Count)].symbols;
			for(int i = pick.Length - 1; i >= 0; i--)
				pending.Push(pick[i]);
		}
	}
}
