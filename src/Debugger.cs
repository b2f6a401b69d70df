using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using cba.Util;
using Microsoft.Boogie;

[assembly: InternalsVisibleTo("TraceDebugger.Tests")]

namespace TraceDebugger
{
    /// <summary>
    /// The start: reads the symbol table, runs Corral on the program, and when it finds a bug
    /// reads typed commands against the failing trace until "quit" or the end of input.
    /// </summary>
    public class Debugger
    {
        public static int vLevel = 1;
        public static string bplFileName;

        public SymbolTable symtab;
        public MemDump memdump;
        InstrumentationTransaction transaction = new InstrumentationTransaction();

        // Typed expressions: || && (== >= <= < >) (+ -) (* /), then ! * & and .field.
        static readonly string[][] levels = {
            new[] { "||" }, new[] { "&&" }, new[] { "==", ">=", "<=", "<", ">" }, new[] { "+", "-" }, new[] { "*", "/" } };
        List<string> toks;
        int tokpos;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: TraceDebugger PROGRAM.bpl DEBUGINFO.bpl [/v:N]");
                return;
            }
            foreach (var arg in args.Skip(2).Where(a => a.StartsWith("/v:")))
                vLevel = int.Parse(arg.Substring(3));

            var debugger = new Debugger(args[0], args[1]);
            if (debugger.memdump == null)
            {
                Console.WriteLine("No bugs");
                return;
            }
            debugger.execute("trace");
            Console.Write("> ");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    debugger.execute(line);
                }
                catch (SemanticsError e)
                {
                    Console.WriteLine(e);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Bad command '{0}': {1}", line, e.Message);
                }
                Console.Write("> ");
            }
        }

        /// <summary>
        /// Leaves memdump null when Corral finds no bug.
        /// </summary>
        public Debugger(string bplFile, string debugInfoFile)
        {
            bplFileName = bplFile;
            symtab = new SymbolTable(debugInfoFile);
            var corout = new CorralOutput(runCorral(Path.GetFileName(bplFile), Path.GetDirectoryName(Path.GetFullPath(bplFile))));
            if (corout.bugFound)
                memdump = new MemDump(corout, BoogieUtil.ReadAndResolve(bplFile));
        }

        /// <summary>
        /// Runs corral.exe from this program's folder on file in folder dir; returns what it printed.
        /// </summary>
        public string runCorral(string file, string dir)
        {
            var corral = Path.Combine(Path.GetDirectoryName(typeof(Debugger).Assembly.Location), "corral.exe");
            var info = new ProcessStartInfo(corral, "\"" + file + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            switch (words[0])
            {
                case "trace":
                    foreach (var i in memdump.index.Keys)
                        Console.WriteLine("{0}: {1}:{2}", i, getFileNameByIndex(i), getLineNumByIndex(i));
                    break;
                case "print":
                    Console.WriteLine(evalExprByState(memdump.index[int.Parse(words[1])][0], parseExpr(words[2])));
                    break;
                case "assert":
                    transaction.AddEffect(new PointEffect(int.Parse(words[1]), new AssertStmt(parseExpr(words[2]))));
                    break;
                case "assume":
                    transaction.AddEffect(new PointEffect(int.Parse(words[1]), new AssumeStmt(parseExpr(words[2]))));
                    break;
                case "assign":
                    var sides = words[2].Split(new[] { ":=" }, StringSplitOptions.None);
                    transaction.AddEffect(new PointEffect(int.Parse(words[1]), new AssignStmt(parseExpr(sides[0]), parseExpr(sides[1]))));
                    break;
                case "run":
                    var t = transaction;
                    transaction = new InstrumentationTransaction();
                    Instrumentor.Instrument(t, this);
                    break;
                case "symtab":
                    symtab.emit(words[1]);
                    break;
                case "explain":
                    explain();
                    break;
                default:
                    Console.WriteLine("Commands: trace, print N EXPR, assert N EXPR, assume N EXPR, assign N LHS := RHS, run, symtab FILE, explain, quit");
                    break;
            }
        }

        /// <summary>
        /// Shows in a window why the failing assert e fails: the graph's first node is an assume
        /// !(e) at the last state, and copy propagation walks back through its dependencies.
        /// </summary>
        void explain()
        {
            var graph = new DependencyGraph(symtab);
            int last = memdump.states.Count - 1;
            var failing = (memdump.states[last].cmd as AssertCmd).Expr;
            var notFailing = Microsoft.Boogie.Expr.Unary(Token.NoToken, UnaryOperator.Opcode.Not, failing);
            graph.AddNode(new ControlDependency(last, new List<Cmd> { new AssumeCmd(Token.NoToken, notFailing, null) }));
            graph.copyPropagation(new Interrogator(this, graph));
        }

        /// <summary>
        /// The file of the trace index's marker, or "" for an index the trace does not have.
        /// </summary>
        public string getFileNameByIndex(int i)
        {
            List<int> states;
            return memdump.index.TryGetValue(i, out states) ? memdump.states[states[0]].file : "";
        }

        public int getLineNumByIndex(int i)
        {
            List<int> states;
            return memdump.index.TryGetValue(i, out states) ? memdump.states[states[0]].line : -1;
        }

        /// <summary>
        /// The value in state statenum of the Boogie expression that the Instrumentor makes of
        /// expr: comparisons and logic as BoolValue, ints as IntValue, pointers as PtrValue with
        /// their target, structs as IrrelevantValue.
        /// </summary>
        public Value evalExprByState(int statenum, Expr expr)
        {
            string type = memdump.getType(statenum, expr, symtab);
            var visitor = new Instrumentor.InstrumentationVisitor(null, this);
            var s = memdump.states[statenum];
            int val = eval(s, visitor.expr2boogie(expr, memdump.indexOfState(statenum)));
            if (expr is EqEq || expr is Ge || expr is Le || expr is Lt || expr is Gt || expr is Not ||
                expr is And || expr is Or || expr is BoolConst)
                return new BoolValue(val != 0);
            return makeValue(s, type, val, true);
        }

        /// <summary>
        /// A pointer's target is read from memory: an int, the next pointer, or for a struct one
        /// child per field; the fields of a struct reached through a field are not expanded.
        /// </summary>
        Value makeValue(MemDump.State s, string type, int val, bool expand)
        {
            if (type.Equals(Constants.IntType))
                return new IntValue(val);
            if (!Constants.isPointerType(type))
                return new IrrelevantValue(type);
            string pointee = type.Substring(0, type.Length - 1);
            Value target = null;
            if (val != 0 && (pointee.Equals(Constants.IntType) || Constants.isPointerType(pointee)))
                target = makeValue(s, pointee, read(s, "Mem_T." + memdump.typeToMemIndex(pointee), val), expand);
            var ptr = new PtrValue(target, val);
            StructDS structDS = symtab.lookupType(Constants.getStructType(pointee));
            if (val != 0 && expand && structDS != null)
                foreach (var field in structDS.fields)
                    ptr.addChild(field.Item2, makeValue(s, field.Item1, read(s, "Mem_T." + field.Item2 + "_" + structDS.name, val + field.Item3), false));
            return ptr;
        }

        static int read(MemDump.State s, string map, int addr)
        {
            Dictionary<int, int> m;
            int val = 0;
            if (s.maps.TryGetValue(map, out m))
                m.TryGetValue(addr, out val);
            return val;
        }

        static int eval(MemDump.State s, Microsoft.Boogie.Expr e)
        {
            var lit = e as LiteralExpr;
            if (lit != null)
                return lit.isBigNum ? lit.asBigNum.ToInt : lit.IsTrue ? 1 : 0;
            if (e is IdentifierExpr)
                return s.vars[(e as IdentifierExpr).Name];
            var nae = e as NAryExpr;
            if (nae.Fun is MapSelect)
                return read(s, (nae.Args[0] as IdentifierExpr).Name, eval(s, nae.Args[1]));
            int l = eval(s, nae.Args[0]);
            if (nae.Fun is UnaryOperator)
                return l == 0 ? 1 : 0;
            int r = eval(s, nae.Args[1]);
            switch ((nae.Fun as BinaryOperator).Op)
            {
                case BinaryOperator.Opcode.Add: return l + r;
                case BinaryOperator.Opcode.Sub: return l - r;
                case BinaryOperator.Opcode.Mul: return l * r;
                case BinaryOperator.Opcode.Div: return l / r;
                case BinaryOperator.Opcode.Eq: return l == r ? 1 : 0;
                case BinaryOperator.Opcode.Ge: return l >= r ? 1 : 0;
                case BinaryOperator.Opcode.Le: return l <= r ? 1 : 0;
                case BinaryOperator.Opcode.Lt: return l < r ? 1 : 0;
                case BinaryOperator.Opcode.Gt: return l > r ? 1 : 0;
                case BinaryOperator.Opcode.And: return l != 0 && r != 0 ? 1 : 0;
                default: return l != 0 || r != 0 ? 1 : 0;
            }
        }

        Expr parseExpr(string text)
        {
            toks = Regex.Matches(text, @"\d+|[A-Za-z_$][\w$]*|==|>=|<=|\|\||&&|\S").Cast<Match>().Select(m => m.Value).ToList();
            tokpos = 0;
            var e = parseBinary(0);
            if (tokpos < toks.Count)
                throw new FormatException("unexpected '" + toks[tokpos] + "'");
            return e;
        }

        Expr parseBinary(int level)
        {
            if (level == levels.Length)
                return parseUnary();
            var e = parseBinary(level + 1);
            while (tokpos < toks.Count && levels[level].Contains(toks[tokpos]))
            {
                string op = toks[tokpos++];
                var r = parseBinary(level + 1);
                switch (op)
                {
                    case "||": e = new Or(e, r); break;
                    case "&&": e = new And(e, r); break;
                    case "==": e = new EqEq(e, r); break;
                    case ">=": e = new Ge(e, r); break;
                    case "<=": e = new Le(e, r); break;
                    case "<": e = new Lt(e, r); break;
                    case ">": e = new Gt(e, r); break;
                    case "+": e = new Add(e, r); break;
                    case "-": e = new Sub(e, r); break;
                    case "*": e = new Mult(e, r); break;
                    default: e = new Div(e, r); break;
                }
            }
            return e;
        }

        Expr parseUnary()
        {
            if (tokpos == toks.Count)
                throw new FormatException("unexpected end of expression");
            string t = toks[tokpos++];
            if (t == "!")
                return new Not(parseUnary());
            if (t == "*")
                return new Star(parseUnary());
            if (t == "&")
                return new Addr(parseUnary());
            Expr e;
            if (t == "(")
            {
                e = parseBinary(0);
                if (tokpos == toks.Count || toks[tokpos++] != ")")
                    throw new FormatException("missing ')'");
            }
            else if (t == "true" || t == "false")
                e = new BoolConst(t == "true");
            else if (char.IsDigit(t[0]))
                e = new IntConst(int.Parse(t));
            else if (char.IsLetter(t[0]) || t[0] == '_' || t[0] == '$')
                e = new Var(t);
            else
                throw new FormatException("unexpected '" + t + "'");
            while (tokpos + 1 < toks.Count && toks[tokpos] == ".")
            {
                e = new Dot(e, toks[tokpos + 1]);
                tokpos += 2;
            }
            return e;
        }
    }
}
