// Stand-in for Boogie (namespaces Microsoft.Boogie and Microsoft.Basetypes): the AST that
// TraceDebugger and the Corral stand-in call. ToString gives Boogie text that Parser reads back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Basetypes;

namespace Microsoft.Basetypes
{
    public struct BigNum
    {
        private readonly int val;
        public BigNum(int val) { this.val = val; }
        public int ToInt { get { return val; } }
        public override string ToString() { return val.ToString(); }
    }
}

namespace Microsoft.Boogie
{
    public interface IToken { }

    public class Token : IToken
    {
        public static readonly IToken NoToken = new Token();
    }

    public class CommandLineOptions
    {
        public static CommandLineOptions Clo { get; private set; }
        public bool DoModSetAnalysis;
        public static void Install(CommandLineOptions options) { Clo = options; }
    }

    public class TokenTextWriter
    {
        private readonly StreamWriter writer;
        public TokenTextWriter(string file) { writer = new StreamWriter(file); }
        public void WriteLine(string text) { writer.WriteLine(text); }
        public void Close() { writer.Close(); }
    }

    public class Program
    {
        public List<Declaration> TopLevelDeclarations = new List<Declaration>();

        public void Emit(TokenTextWriter writer)
        {
            foreach (var d in TopLevelDeclarations)
                writer.WriteLine(d.ToString());
        }
    }

    public abstract class Declaration { }

    public class Type
    {
        public static readonly Type Int = new Type("int");
        public static readonly Type Bool = new Type("bool");
        private readonly string name;
        protected Type(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public class MapType : Type
    {
        public MapType(Type arg, Type result) : base("[" + arg + "]" + result) { }
    }

    public class TypedIdent
    {
        public string Name;
        public Type Type;
        public TypedIdent(IToken tok, string name, Type type) { Name = name; Type = type; }
    }

    public abstract class Variable : Declaration
    {
        public TypedIdent TypedIdent;
        protected Variable(TypedIdent typedIdent) { TypedIdent = typedIdent; }
        public string Name { get { return TypedIdent.Name; } }
        public override string ToString() { return "var " + Name + ": " + TypedIdent.Type + ";"; }
    }

    public class GlobalVariable : Variable
    {
        public GlobalVariable(IToken tok, TypedIdent typedIdent) : base(typedIdent) { }
    }

    public class LocalVariable : Variable
    {
        public LocalVariable(IToken tok, TypedIdent typedIdent) : base(typedIdent) { }
    }

    public class Implementation : Declaration
    {
        public string Name;
        public QKeyValue Attributes;
        public List<Variable> LocVars = new List<Variable>();
        public List<Block> Blocks = new List<Block>();
        public object StructuredStmts;

        public override string ToString()
        {
            var s = "procedure " + Attributes + Name + "()\n{\n";
            foreach (var v in LocVars)
                s += "  " + v + "\n";
            foreach (var b in Blocks)
                s += b;
            return s + "}\n";
        }
    }

    /// <summary>
    /// A labelled list of commands ending in a goto to Targets, or in a return when Targets is null.
    /// </summary>
    public class Block
    {
        public string Label;
        public CmdSeq Cmds = new CmdSeq();
        public List<string> Targets;
        public Block(string label) { Label = label; }

        public override string ToString()
        {
            var s = Label + ":\n";
            foreach (var c in Cmds)
                s += "  " + c + "\n";
            return s + (Targets == null ? "  return;\n" : "  goto " + string.Join(", ", Targets) + ";\n");
        }
    }

    public class CmdSeq : List<Cmd> { }

    public class ExprSeq : List<Expr> { }

    public class QKeyValue
    {
        public string Key;
        public List<object> Params;
        public QKeyValue Next;

        public QKeyValue(IToken tok, string key, List<object> parms, QKeyValue next)
        {
            Key = key;
            Params = parms;
            Next = next;
        }

        private static QKeyValue find(QKeyValue kv, string name)
        {
            for (; kv != null; kv = kv.Next)
                if (kv.Key == name)
                    return kv;
            return null;
        }

        public static string FindStringAttribute(QKeyValue kv, string name)
        {
            var a = find(kv, name);
            return a != null && a.Params.Count == 1 ? a.Params[0] as string : null;
        }

        public static bool FindBoolAttribute(QKeyValue kv, string name)
        {
            var a = find(kv, name);
            return a != null && (a.Params.Count == 0 || true.Equals(a.Params[0]));
        }

        public static int FindIntAttribute(QKeyValue kv, string name, int defl)
        {
            var a = find(kv, name);
            return a != null && a.Params.Count == 1 && a.Params[0] is int ? (int)a.Params[0] : defl;
        }

        public override string ToString()
        {
            var ps = Params.Select(p => p is string ? "\"" + p + "\"" : p is bool ? p.ToString().ToLower() : p.ToString());
            return "{:" + Key + (Params.Count > 0 ? " " + string.Join(", ", ps) : "") + "} " + Next;
        }
    }

    public abstract class Cmd { }

    public abstract class PredicateCmd : Cmd
    {
        public Expr Expr;
        public QKeyValue Attributes;
        private readonly string keyword;

        protected PredicateCmd(string keyword, Expr expr, QKeyValue kv)
        {
            this.keyword = keyword;
            Expr = expr;
            Attributes = kv;
        }

        public override string ToString() { return keyword + " " + Attributes + Expr + ";"; }
    }

    public class AssertCmd : PredicateCmd
    {
        public AssertCmd(IToken tok, Expr expr, QKeyValue kv) : base("assert", expr, kv) { }
    }

    public class AssumeCmd : PredicateCmd
    {
        public AssumeCmd(IToken tok, Expr expr, QKeyValue kv) : base("assume", expr, kv) { }
    }

    public class AssignCmd : Cmd
    {
        public List<AssignLhs> Lhss;
        public List<Expr> Rhss;

        public AssignCmd(IToken tok, List<AssignLhs> lhss, List<Expr> rhss)
        {
            Lhss = lhss;
            Rhss = rhss;
        }

        public override string ToString() { return string.Join(", ", Lhss) + " := " + string.Join(", ", Rhss) + ";"; }
    }

    public abstract class AssignLhs
    {
        /// <summary>The variable whose value changes: x for x, m for m[i].</summary>
        public abstract IdentifierExpr DeepAssignedIdentifier { get; }
    }

    public class SimpleAssignLhs : AssignLhs
    {
        public IdentifierExpr AssignedVariable;
        public SimpleAssignLhs(IToken tok, IdentifierExpr assignedVariable) { AssignedVariable = assignedVariable; }
        public override IdentifierExpr DeepAssignedIdentifier { get { return AssignedVariable; } }
        public override string ToString() { return AssignedVariable.ToString(); }
    }

    public class MapAssignLhs : AssignLhs
    {
        public AssignLhs Map;
        public List<Expr> Indexes;

        public MapAssignLhs(IToken tok, AssignLhs map, List<Expr> indexes)
        {
            Map = map;
            Indexes = indexes;
        }

        public override IdentifierExpr DeepAssignedIdentifier { get { return Map.DeepAssignedIdentifier; } }
        public override string ToString() { return Map + "[" + string.Join(", ", Indexes) + "]"; }
    }

    public abstract class Expr
    {
        public static NAryExpr Binary(BinaryOperator.Opcode op, Expr e1, Expr e2)
        {
            return new NAryExpr(Token.NoToken, new BinaryOperator(op), new ExprSeq { e1, e2 });
        }

        public static NAryExpr Unary(IToken tok, UnaryOperator.Opcode op, Expr e)
        {
            return new NAryExpr(tok, new UnaryOperator(op), new ExprSeq { e });
        }

        public static LiteralExpr Literal(int val) { return new LiteralExpr(new BigNum(val)); }
        public static LiteralExpr Literal(bool val) { return new LiteralExpr(val); }
        public static IdentifierExpr Ident(Variable decl) { return new IdentifierExpr(Token.NoToken, decl); }
    }

    public class LiteralExpr : Expr
    {
        public readonly object Val;
        public LiteralExpr(BigNum val) { Val = val; }
        public LiteralExpr(bool val) { Val = val; }
        public bool IsTrue { get { return true.Equals(Val); } }
        public bool IsFalse { get { return false.Equals(Val); } }
        public bool isBigNum { get { return Val is BigNum; } }
        public BigNum asBigNum { get { return (BigNum)Val; } }
        public override string ToString() { return isBigNum ? Val.ToString() : IsTrue ? "true" : "false"; }
    }

    public class IdentifierExpr : Expr
    {
        public string Name;
        public Variable Decl;
        public IdentifierExpr(IToken tok, string name) { Name = name; }
        public IdentifierExpr(IToken tok, Variable decl) : this(tok, decl.Name) { Decl = decl; }
        public override string ToString() { return Name; }
    }

    public interface IAppliable
    {
        string Print(ExprSeq args);
    }

    public class MapSelect : IAppliable
    {
        public string Print(ExprSeq args) { return args[0] + "[" + args[1] + "]"; }
    }

    public class UnaryOperator : IAppliable
    {
        public enum Opcode { Not, Neg }
        public Opcode Op;
        public UnaryOperator(Opcode op) { Op = op; }
        public string Print(ExprSeq args) { return (Op == Opcode.Not ? "!" : "-") + args[0]; }
    }

    public class BinaryOperator : IAppliable
    {
        public enum Opcode { Add, Sub, Mul, Div, Eq, Neq, Lt, Le, Gt, Ge, And, Or }
        public static readonly string[] Names = { "+", "-", "*", "div", "==", "!=", "<", "<=", ">", ">=", "&&", "||" };
        public Opcode Op;
        public BinaryOperator(Opcode op) { Op = op; }
        public string Print(ExprSeq args) { return "(" + args[0] + " " + Names[(int)Op] + " " + args[1] + ")"; }
    }

    public class NAryExpr : Expr
    {
        public IAppliable Fun;
        public ExprSeq Args;

        public NAryExpr(IToken tok, IAppliable fun, ExprSeq args)
        {
            Fun = fun;
            Args = args;
        }

        public override string ToString() { return Fun.Print(Args); }
    }

    public class OldExpr : Expr
    {
        public Expr Expr;
        public OldExpr(IToken tok, Expr expr) { Expr = expr; }
        public override string ToString() { return "old(" + Expr + ")"; }
    }

    public abstract class QuantifierExpr : Expr { }
    public abstract class BvConcatExpr : Expr { }
    public abstract class BvExtractExpr : Expr { }
    public abstract class CodeExpr : Expr { }
    public abstract class LambdaExpr : Expr { }

    /// <summary>
    /// Walks a program: VisitProgram visits each implementation, which replaces each block's
    /// commands by VisitCmdSeq.
    /// </summary>
    public class StandardVisitor
    {
        public virtual Program Visit(Program node) { return VisitProgram(node); }

        public virtual Program VisitProgram(Program node)
        {
            foreach (var impl in node.TopLevelDeclarations.OfType<Implementation>())
                VisitImplementation(impl);
            return node;
        }

        public virtual Implementation VisitImplementation(Implementation node)
        {
            foreach (var b in node.Blocks)
                b.Cmds = VisitCmdSeq(b.Cmds);
            return node;
        }

        public virtual CmdSeq VisitCmdSeq(CmdSeq cmdSeq) { return cmdSeq; }
    }
}
