using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Boogie;

namespace TraceDebugger
{
    /// <summary>
    /// The program states along Corral's failing trace, one per trace line. Each executed assert
    /// that carries a source marker starts the next trace index; states before the first marker
    /// belong to no index.
    /// </summary>
    public class MemDump
    {
        public class State
        {
            public string file;
            public int line;
            public Cmd cmd;
            public Dictionary<string, int> vars = new Dictionary<string, int>();
            public Dictionary<string, Dictionary<int, int>> maps = new Dictionary<string, Dictionary<int, int>>();
        }

        public List<State> states = new List<State>();
        public Dictionary<int, List<int>> index = new Dictionary<int, List<int>>();

        public MemDump(CorralOutput corout, Microsoft.Boogie.Program program)
        {
            var noEmpty = StringSplitOptions.RemoveEmptyEntries;
            foreach (var traceLine in corout.trace)
            {
                var parts = traceLine.Split('|');
                var head = parts[0].Split(new[] { ' ' }, noEmpty);
                var impl = program.TopLevelDeclarations.OfType<Implementation>().First(i => i.Name == head[1]);
                var s = new State();
                s.cmd = impl.Blocks.First(b => b.Label == head[2]).Cmds[int.Parse(head[3])];
                s.file = head[4];
                s.line = int.Parse(head[5]);
                foreach (var nameValue in parts[1].Split(new[] { ' ' }, noEmpty).Select(v => v.Split('=')))
                {
                    if (nameValue[1].StartsWith("["))
                        s.maps[nameValue[0]] = nameValue[1].Trim('[', ']').Split(new[] { ',' }, noEmpty)
                                                 .Select(kv => kv.Split(':'))
                                                 .ToDictionary(kv => int.Parse(kv[0]), kv => int.Parse(kv[1]));
                    else
                        s.vars[nameValue[0]] = int.Parse(nameValue[1]);
                }
                var acmd = s.cmd as AssertCmd;
                if (acmd != null && QKeyValue.FindStringAttribute(acmd.Attributes, "sourcefile") != null &&
                    QKeyValue.FindIntAttribute(acmd.Attributes, "sourceline", -1) != -1)
                    index[index.Count] = new List<int>();
                if (index.Count > 0)
                    index[index.Count - 1].Add(states.Count);
                states.Add(s);
            }
        }

        /// <summary>
        /// The trace index whose states include the given one.
        /// </summary>
        public int indexOfState(int state)
        {
            return index.First(x => x.Value.Contains(state)).Key;
        }

        /// <summary>
        /// The state and the declaration that the name has at its file and line; a name the
        /// symbol table has none for there is a semantics error.
        /// </summary>
        public Tuple<State, VarDecl> findStateAndDecl(int state, string name, SymbolTable symtab)
        {
            var s = states[state];
            var decl = symtab.findVar(name, s.file, s.line);
            if (decl == null)
                throw new SemanticsError("Unknown variable " + name);
            return Tuple.Create(s, decl);
        }

        /// <summary>
        /// The C type of an expression at a state: a variable's declared type, the left side's
        /// type for arithmetic, one '*' less for *e and one more for &amp;e, a field's type for
        /// e.f, and "int" for constants, comparisons and logic.
        /// </summary>
        public string getType(int state, Expr e, SymbolTable symtab)
        {
            if (e is Var)
            {
                return findStateAndDecl(state, (e as Var).getName(), symtab).Item2.type;
            }
            if (e is Add)
                return getType(state, (e as Add).getLhs(), symtab);
            if (e is Sub)
                return getType(state, (e as Sub).getLhs(), symtab);
            if (e is Mult)
                return getType(state, (e as Mult).getLhs(), symtab);
            if (e is Div)
                return getType(state, (e as Div).getLhs(), symtab);
            if (e is Star)
            {
                string type = getType(state, (e as Star).getExpr(), symtab);
                if (!Constants.isPointerType(type))
                    throw new SemanticsError("Cannot dereference " + e + " of type " + type);
                return type.Substring(0, type.Length - 1);
            }
            if (e is Addr)
                return getType(state, (e as Addr).getExpr(), symtab) + "*";
            if (e is Dot)
            {
                var dot = e as Dot;
                string structType = Constants.getStructType(getType(state, dot.getParent(), symtab).TrimEnd('*'));
                StructDS structDS = symtab.lookupType(structType);
                if (structDS == null)
                    throw new SemanticsError("Type " + structType + " could not be looked up");
                var field = structDS.fields.Find(f => f.Item2.Equals(dot.getField()));
                if (field == null)
                    throw new SemanticsError(String.Format("Field {0} does not exist in struct of type {1}", dot.getField(), structDS.name));
                return field.Item1;
            }
            return Constants.IntType;
        }

        /// <summary>
        /// The name of the memory map that holds values of a type, after "Mem_T.": "int" gives
        /// "INT4", "T*" gives "P" and T's, "struct S" gives "S".
        /// </summary>
        public string typeToMemIndex(string type)
        {
            if (type.Equals(Constants.IntType))
                return "INT4";
            if (Constants.isPointerType(type))
                return "P" + typeToMemIndex(type.Substring(0, type.Length - 1));
            string structType = Constants.getStructType(type);
            if (structType == null)
                throw new SemanticsError("No memory map for type " + type);
            return structType;
        }
    }
}
