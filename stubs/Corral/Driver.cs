// Stand-in for the Corral verifier: runs the {:entrypoint} implementation concretely, trying each
// goto target depth first, and prints the first path on which an assert fails.
using System;
using System.Collections.Generic;
using System.Linq;
using cba.Util;
using Microsoft.Boogie;

namespace cba
{
    public class Driver
    {
        private const int maxSteps = 10000;

        private class State
        {
            public Dictionary<string, int> vars = new Dictionary<string, int>();
            public Dictionary<string, SortedDictionary<int, int>> maps = new Dictionary<string, SortedDictionary<int, int>>();
            public List<string> trace = new List<string>();
            public string file = "-";
            public int line = 0;

            public State copy()
            {
                var s = (State)MemberwiseClone();
                s.vars = new Dictionary<string, int>(vars);
                s.maps = maps.ToDictionary(m => m.Key, m => new SortedDictionary<int, int>(m.Value));
                s.trace = new List<string>(trace);
                return s;
            }
        }

        private Implementation impl;
        private List<Variable> variables;

        public static int Main(string[] args)
        {
            var prog = BoogieUtil.ReadAndResolve(args[0]);
            var d = new Driver();
            d.impl = prog.TopLevelDeclarations.OfType<Implementation>()
                         .First(i => QKeyValue.FindBoolAttribute(i.Attributes, "entrypoint"));
            d.variables = prog.TopLevelDeclarations.OfType<Variable>().Concat(d.impl.LocVars).ToList();
            var start = new State();
            foreach (var v in d.variables)
            {
                if (v.TypedIdent.Type is MapType)
                    start.maps[v.Name] = new SortedDictionary<int, int>();
                else
                    start.vars[v.Name] = 0;
            }
            var failing = d.run(d.impl.Blocks[0], start);
            if (failing == null)
            {
                Console.WriteLine("Program has no bugs");
                return 0;
            }
            Console.WriteLine("Program has a potential bug: True bug");
            Console.WriteLine("Trace:");
            foreach (var line in failing.trace)
                Console.WriteLine(line);
            return 0;
        }

        /// <summary>
        /// Returns the state at the failing assert, or null when no path from b fails.
        /// </summary>
        private State run(Block b, State s)
        {
            for (int i = 0; i < b.Cmds.Count; i++)
            {
                if (s.trace.Count >= maxSteps)
                    return null;
                bool holds = exec(b.Cmds[i], s);
                var values = variables.Select(v => v.Name + "=" + (s.maps.ContainsKey(v.Name)
                    ? "[" + string.Join(",", s.maps[v.Name].Select(kv => kv.Key + ":" + kv.Value)) + "]"
                    : s.vars[v.Name].ToString()));
                s.trace.Add(string.Format("{0} {1} {2} {3} {4} {5} | {6}", s.trace.Count, impl.Name, b.Label, i,
                                          s.file, s.line, string.Join(" ", values)));
                if (!holds)
                    return b.Cmds[i] is AssertCmd ? s : null;
            }
            if (b.Targets != null)
                foreach (var target in b.Targets)
                {
                    var failing = run(impl.Blocks.First(x => x.Label == target), s.copy());
                    if (failing != null)
                        return failing;
                }
            return null;
        }

        private bool exec(Cmd cmd, State s)
        {
            var ac = cmd as AssignCmd;
            if (ac != null)
            {
                var vals = ac.Rhss.Select(e => eval(e, s)).ToList();
                for (int i = 0; i < vals.Count; i++)
                {
                    var m = ac.Lhss[i] as MapAssignLhs;
                    if (m == null)
                        s.vars[ac.Lhss[i].DeepAssignedIdentifier.Decl.Name] = vals[i];
                    else
                        s.maps[m.DeepAssignedIdentifier.Decl.Name][eval(m.Indexes[0], s)] = vals[i];
                }
                return true;
            }
            var pc = (PredicateCmd)cmd;
            var file = QKeyValue.FindStringAttribute(pc.Attributes, "sourcefile");
            var line = QKeyValue.FindIntAttribute(pc.Attributes, "sourceline", -1);
            if (cmd is AssertCmd && file != null && line != -1)
            {
                s.file = file;
                s.line = line;
            }
            return eval(pc.Expr, s) != 0;
        }

        /// <summary>
        /// Integers as they are, booleans as 1 and 0; a map holds 0 where nothing was written.
        /// </summary>
        private int eval(Expr e, State s)
        {
            var lit = e as LiteralExpr;
            if (lit != null)
                return lit.isBigNum ? lit.asBigNum.ToInt : lit.IsTrue ? 1 : 0;
            var id = e as IdentifierExpr;
            if (id != null)
                return s.vars[id.Decl.Name];
            var nary = (NAryExpr)e;
            if (nary.Fun is MapSelect)
            {
                int v;
                s.maps[((IdentifierExpr)nary.Args[0]).Decl.Name].TryGetValue(eval(nary.Args[1], s), out v);
                return v;
            }
            int l = eval(nary.Args[0], s);
            var unary = nary.Fun as UnaryOperator;
            if (unary != null)
                return unary.Op == UnaryOperator.Opcode.Not ? bit(l == 0) : -l;
            int r = eval(nary.Args[1], s);
            switch (((BinaryOperator)nary.Fun).Op)
            {
                case BinaryOperator.Opcode.Add: return l + r;
                case BinaryOperator.Opcode.Sub: return l - r;
                case BinaryOperator.Opcode.Mul: return l * r;
                case BinaryOperator.Opcode.Div: return l / r;
                case BinaryOperator.Opcode.Eq: return bit(l == r);
                case BinaryOperator.Opcode.Neq: return bit(l != r);
                case BinaryOperator.Opcode.Lt: return bit(l < r);
                case BinaryOperator.Opcode.Le: return bit(l <= r);
                case BinaryOperator.Opcode.Gt: return bit(l > r);
                case BinaryOperator.Opcode.Ge: return bit(l >= r);
                case BinaryOperator.Opcode.And: return bit(l != 0 && r != 0);
                default: return bit(l != 0 || r != 0);
            }
        }

        private static int bit(bool b)
        {
            return b ? 1 : 0;
        }
    }
}
