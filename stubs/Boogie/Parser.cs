// Stand-in for Boogie's parser: reads the subset of Boogie that Absy.cs prints (global and local
// int, bool and map variables, procedures with blocks of assert, assume, assignment, goto, return).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Boogie
{
    public class Parser
    {
        private static readonly Regex tokenRegex = new Regex(
            @"\s+|//[^\n]*|""[^""]*""|\d+|[A-Za-z_$][\w$.]*|:=|==|!=|<=|>=|&&|\|\||\{:|.");
        private static readonly Regex identRegex = new Regex(@"^[A-Za-z_$][\w$.]*$");
        private static readonly string[][] levels = {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=", "<", "<=", ">", ">=" },
            new[] { "+", "-" }, new[] { "*", "div" } };

        private readonly string text;
        private readonly List<Match> toks;
        private int pos;

        private Parser(string text)
        {
            this.text = text;
            toks = tokenRegex.Matches(text).Cast<Match>()
                             .Where(m => !char.IsWhiteSpace(m.Value[0]) && !m.Value.StartsWith("//")).ToList();
        }

        /// <summary>
        /// Returns the number of errors, each written to the console; prog is null after an error.
        /// </summary>
        public static int Parse(string file, List<string> defines, out Program prog)
        {
            try
            {
                prog = new Parser(File.ReadAllText(file)).program();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", file, e.Message);
                prog = null;
                return 1;
            }
        }

        private string peek { get { return pos < toks.Count ? toks[pos].Value : "<eof>"; } }

        private string next()
        {
            var t = peek;
            pos++;
            return t;
        }

        private Exception error(string what)
        {
            int at = pos < toks.Count ? toks[pos].Index : text.Length;
            return new FormatException(string.Format("line {0}: {1}, found '{2}'",
                                                     text.Take(at).Count(c => c == '\n') + 1, what, peek));
        }

        private void expect(string t)
        {
            if (peek != t)
                throw error("expected '" + t + "'");
            pos++;
        }

        private bool accept(string t)
        {
            if (peek != t)
                return false;
            pos++;
            return true;
        }

        private string ident()
        {
            if (!identRegex.IsMatch(peek))
                throw error("expected a name");
            return next();
        }

        private Program program()
        {
            var prog = new Program();
            while (pos < toks.Count)
            {
                if (accept("var"))
                    prog.TopLevelDeclarations.Add(new GlobalVariable(Token.NoToken, typedIdent()));
                else if (accept("procedure") || accept("implementation"))
                    prog.TopLevelDeclarations.Add(implementation());
                else
                    throw error("expected a declaration");
            }
            return prog;
        }

        private TypedIdent typedIdent()
        {
            var name = ident();
            expect(":");
            var type = parseType();
            expect(";");
            return new TypedIdent(Token.NoToken, name, type);
        }

        private Type parseType()
        {
            if (accept("["))
            {
                var arg = parseType();
                expect("]");
                return new MapType(arg, parseType());
            }
            if (accept("int"))
                return Type.Int;
            if (accept("bool"))
                return Type.Bool;
            throw error("expected a type");
        }

        private Implementation implementation()
        {
            var impl = new Implementation { Attributes = attributes(), Name = ident() };
            expect("(");
            expect(")");
            expect("{");
            while (accept("var"))
                impl.LocVars.Add(new LocalVariable(Token.NoToken, typedIdent()));
            Block b = null;
            while (!accept("}"))
            {
                if (pos + 1 < toks.Count && toks[pos + 1].Value == ":")
                {
                    b = new Block(ident());
                    impl.Blocks.Add(b);
                    expect(":");
                    continue;
                }
                if (b == null)
                {
                    b = new Block("anon" + impl.Blocks.Count);
                    impl.Blocks.Add(b);
                }
                if (accept("goto"))
                {
                    b.Targets = new List<string> { ident() };
                    while (accept(","))
                        b.Targets.Add(ident());
                    expect(";");
                    b = null;
                }
                else if (accept("return"))
                {
                    expect(";");
                    b = null;
                }
                else
                    b.Cmds.Add(cmd());
            }
            return impl;
        }

        private Cmd cmd()
        {
            if (accept("assert") || accept("assume"))
            {
                bool isAssert = toks[pos - 1].Value == "assert";
                var kv = attributes();
                var e = expr(0);
                expect(";");
                return isAssert ? (Cmd)new AssertCmd(Token.NoToken, e, kv) : new AssumeCmd(Token.NoToken, e, kv);
            }
            AssignLhs lhs = new SimpleAssignLhs(Token.NoToken, new IdentifierExpr(Token.NoToken, ident()));
            while (accept("["))
            {
                lhs = new MapAssignLhs(Token.NoToken, lhs, new List<Expr> { expr(0) });
                expect("]");
            }
            expect(":=");
            var rhs = expr(0);
            expect(";");
            return new AssignCmd(Token.NoToken, new List<AssignLhs> { lhs }, new List<Expr> { rhs });
        }

        /// <summary>
        /// {:key p, ...} pairs; a parameter is a string, an integer, true or false.
        /// </summary>
        private QKeyValue attributes()
        {
            if (!accept("{:"))
                return null;
            var key = ident();
            var ps = new List<object>();
            while (!accept("}"))
            {
                if (ps.Count > 0)
                    expect(",");
                int n;
                if (peek.StartsWith("\""))
                    ps.Add(next().Trim('"'));
                else if (peek == "true" || peek == "false")
                    ps.Add(next() == "true");
                else if (int.TryParse(peek, out n))
                {
                    pos++;
                    ps.Add(n);
                }
                else
                    throw error("expected an attribute value");
            }
            return new QKeyValue(Token.NoToken, key, ps, attributes());
        }

        private Expr expr(int level)
        {
            if (level == levels.Length)
                return unary();
            var e = expr(level + 1);
            while (levels[level].Contains(peek))
            {
                var op = (BinaryOperator.Opcode)Array.IndexOf(BinaryOperator.Names, next());
                e = Expr.Binary(op, e, expr(level + 1));
            }
            return e;
        }

        private Expr unary()
        {
            if (accept("!"))
                return Expr.Unary(Token.NoToken, UnaryOperator.Opcode.Not, unary());
            if (accept("-"))
                return Expr.Unary(Token.NoToken, UnaryOperator.Opcode.Neg, unary());
            Expr e;
            int n;
            if (accept("("))
            {
                e = expr(0);
                expect(")");
            }
            else if (peek == "true" || peek == "false")
                e = Expr.Literal(next() == "true");
            else if (int.TryParse(peek, out n))
            {
                pos++;
                e = Expr.Literal(n);
            }
            else
                e = new IdentifierExpr(Token.NoToken, ident());
            while (accept("["))
            {
                e = new NAryExpr(Token.NoToken, new MapSelect(), new ExprSeq { e, expr(0) });
                expect("]");
            }
            return e;
        }
    }
}
