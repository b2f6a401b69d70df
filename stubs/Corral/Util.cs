// Stand-in for Corral's cba.Util helpers: reading a Boogie file with every name bound to its
// declaration, and building map types and map reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Boogie;

namespace cba.Util
{
    public static class BoogieUtil
    {
        /// <summary>
        /// Parses the file and binds each IdentifierExpr to the local, else global, of its name;
        /// a parse error or an undeclared name throws.
        /// </summary>
        public static Program ReadAndResolve(string file)
        {
            Program prog;
            if (Parser.Parse(file, new List<string>(), out prog) != 0)
                throw new InvalidOperationException("Cannot parse " + file);
            var globals = prog.TopLevelDeclarations.OfType<Variable>();
            foreach (var impl in prog.TopLevelDeclarations.OfType<Implementation>())
            {
                var scope = impl.LocVars.Concat(globals).ToList();
                foreach (var cmd in impl.Blocks.SelectMany(b => b.Cmds))
                {
                    var pc = cmd as PredicateCmd;
                    var ac = cmd as AssignCmd;
                    if (pc != null)
                        resolve(pc.Expr, scope);
                    else
                        foreach (var e in ac.Rhss.Concat(ac.Lhss.Select(lhsAsExpr)))
                            resolve(e, scope);
                }
            }
            return prog;
        }

        /// <summary>
        /// m[i] := e is resolved as the read m[i].
        /// </summary>
        private static Expr lhsAsExpr(AssignLhs lhs)
        {
            var m = lhs as MapAssignLhs;
            if (m == null)
                return ((SimpleAssignLhs)lhs).AssignedVariable;
            var args = new ExprSeq { lhsAsExpr(m.Map) };
            args.AddRange(m.Indexes);
            return new NAryExpr(Token.NoToken, new MapSelect(), args);
        }

        private static void resolve(Expr e, List<Variable> scope)
        {
            var id = e as IdentifierExpr;
            var nary = e as NAryExpr;
            if (id != null)
            {
                id.Decl = scope.FirstOrDefault(v => v.Name == id.Name);
                if (id.Decl == null)
                    throw new InvalidOperationException("Undeclared name " + id.Name);
            }
            else if (nary != null)
                foreach (var a in nary.Args)
                    resolve(a, scope);
            else if (e is OldExpr)
                resolve(((OldExpr)e).Expr, scope);
        }
    }

    public static class BoogieAstFactory
    {
        public static Microsoft.Boogie.Type MkMapType(Microsoft.Boogie.Type arg, Microsoft.Boogie.Type result)
        {
            return new MapType(arg, result);
        }

        public static NAryExpr MkMapAccessExpr(Variable map, Expr index)
        {
            return new NAryExpr(Token.NoToken, new MapSelect(), new ExprSeq { Expr.Ident(map), index });
        }
    }
}
