/*
 * Reads a Boogie program, inserts commands translated from a transaction's point effects in front
 * of assert commands whose source-file and source-line attributes match each effect's location,
 * writes the result into a fresh folder and runs Corral on it there. Instrument drives the whole
 * pass; InstrumentationVisitor does the rewriting. VisitProgram first marks every effect valid,
 * which means "not yet applied". The traversal then rebuilds each command sequence through
 * myVisitCmd, which reads the assert's markers, translates matching effects with translate2Boogie
 * and expr2boogie, and marks them invalid. Effects still valid afterwards are reported as not
 * applied.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using cba;
using cba.Util;
using Microsoft.Boogie;
using Microsoft.Basetypes;

namespace TraceDebugger
{
    public class Instrumentor
    {

        /// <summary>
        /// Shared by every call in the process and never reset, so one run never tries the same
        /// folder name twice; starting at 0 makes the first candidate Instrumented1.
        /// </summary>
        static int foldercnt = 0;

        /// <summary>
        /// Tries Instrumented1, Instrumented2 and so on, skipping any name already taken by a file
        /// or directory, then creates the first free one and returns its relative path. For
        /// example, if Instrumented1 and Instrumented2 exist, the counter stops at 3 and
        /// Instrumented3 is created; the next call starts its search at 4.
        /// </summary>
        public static String uniqFolderName()
        {
            String folderName;
            do
            {
                foldercnt++;
                folderName = "Instrumented" + foldercnt;
            } while (Directory.Exists(folderName) || File.Exists(folderName));

            Directory.CreateDirectory(folderName);
            return folderName;
        }



        public static CorralOutput Instrument(InstrumentationTransaction transaction, Debugger orig)
        {
            Util.GrandPrint("Instrumenting a transaction");
            
            // The program is read and resolved again on every call, so each transaction is applied
            // to the unmodified file rather than on top of an earlier instrumentation.
            var program = BoogieUtil.ReadAndResolve(Debugger.bplFileName);
            InstrumentationVisitor visitor = new InstrumentationVisitor(transaction.getPointEffects(), orig);
            // The visitor rewrites the program in place, so the Emit call below writes the
            // instrumented version.
            visitor.Visit(program);
            var folder = Instrumentor.uniqFolderName();
            var outFilePath = Path.Combine(folder,"instrumented.bpl");
            TokenTextWriter tokenWriter = new TokenTextWriter(outFilePath);
            program.Emit(tokenWriter);
            // Closing flushes the writer, so the file is complete before Corral reads it.
            tokenWriter.Close();
            // Corral runs on the file name relative to the new folder, so each run sees only
            // its own instrumented copy.
            CorralOutput corout = new CorralOutput(orig.runCorral("instrumented.bpl", folder));
            Console.WriteLine(corout);
            return corout;
        }

        /// <summary>
        /// Holds the effects being applied and the last source location seen while walking commands
        /// in traversal order.
        /// </summary>
        internal class InstrumentationVisitor : StandardVisitor
        {

            /// <summary>
            /// Each effect's valid flag marks it as still pending; myVisitCmd clears it the first
            /// time the effect's location matches, so each effect is inserted at most once.
            /// </summary>
            List<PointEffect> effects;
            /// <summary>
            /// Null until an assert with a file marker is seen; a null value makes the
            /// case-insensitive string comparison in myVisitCmd false, so nothing can match before
            /// then.
            /// </summary>
            String lastVisitedFile;
            /// <summary>
            /// Neither this nor lastVisitedFile is reset between command sequences or
            /// implementations, so a location persists until a later assert overrides it.
            /// </summary>
            int lastVisitedLine;
            Debugger orig;

            public InstrumentationVisitor(List<PointEffect> effects, Debugger orig)
            {
                this.effects = effects;
                this.orig = orig;
            }

            /// <summary>
            /// Marking every effect valid before the traversal and reading the flags after it is
            /// what makes the "Change Not Applied" report correct. Effects rejected by
            /// translate2Boogie were already marked invalid, so they are not listed here;
            /// translate2Boogie reports them itself.
            /// </summary>
            public override Microsoft.Boogie.Program VisitProgram(Microsoft.Boogie.Program node)
            {
                foreach (var effect in effects)
                {
                    effect.setValid();
                }
                Microsoft.Boogie.Program val = base.VisitProgram(node);
                foreach (var effect in effects)
                {
                    if (effect.isValid())
                    {
                        Util.PrintLine(1, "Change Not Applied: " + effect.ToString());
                    }
                }
                return val;
            }

            /// <summary>
            /// Clearing StructuredStmts leaves the block command lists, where VisitCmdSeq placed
            /// the inserted commands, as the only form of the body.
            /// </summary>
            public override Implementation VisitImplementation(Implementation node)
            {
                Implementation impl = base.VisitImplementation(node);
                impl.StructuredStmts = null;
            
                return impl;
            }
             
            /// <summary>
            /// Builds a new sequence instead of editing the old one, keeping the original order;
            /// each command is replaced by the list myVisitCmd returns. The commands themselves are
            /// not passed on to the base visitor.
            /// </summary>
            public override CmdSeq VisitCmdSeq(CmdSeq cmdSeq)
            {

                CmdSeq local = new CmdSeq();
                foreach (var item in cmdSeq)
                {
                    List<Cmd> outs = myVisitCmd(item);
                    foreach (var c in outs)
                    {
                        local.Add(c);
                    }
                }
                return local;
            }


            /// <summary>
            /// Only assert commands can trigger insertion, and their markers are read first, so the
            /// assert is matched against its own file and line. File names are compared ignoring
            /// case and lines exactly. Inserted commands go before the original command, which is
            /// always kept last.
            /// </summary>
            public List<Cmd> myVisitCmd(Cmd cmd)
            {
                List<Cmd> local = new List<Cmd>();
                if (cmd is AssertCmd)
                {
                    trackSourceMarkers(cmd as AssertCmd);
                    foreach (var effect in this.effects)
                    {
                        if (effect.isValid() && orig.getFileNameByIndex(effect.getIndexNum()).Equals(lastVisitedFile,StringComparison.OrdinalIgnoreCase) && orig.getLineNumByIndex(effect.getIndexNum()) == lastVisitedLine)
                        {
                            // The effect is invalidated before it is translated, so an effect
                            // whose translation fails is dropped rather than retried at a later
                            // assert with the same location.
                            effect.setInvalid();
                            Cmd replacement = translate2Boogie(effect.getStmt(), effect.getIndexNum());
                            if (replacement == null)
                            {
                                // A null result means the semantics check rejected the statement;
                                // translate2Boogie has already printed why.
                                continue;
                            }
                            Console.WriteLine("Handling {0} adding {1}", effect.ToString(), replacement.ToString());
                            local.Add(replacement);
                        }
                    }
                }
                local.Add(cmd);

                return local;
            }

            /// <summary>
            /// Recursively turns a debugger expression into a Boogie expression. Variables become
            /// freshly built Int-typed global identifiers looked up by name, not references to
            /// declarations in the program. Types come from the memory dump at the largest state
            /// number recorded under indexnum.
            /// </summary>
            internal Microsoft.Boogie.Expr expr2boogie(Expr input , int indexnum)
            {
                int lastState = orig.memdump.index[indexnum].Max();
                if (input is Var)
                {
                    var variable = input as Var;
                    var stateAndDecl = orig.memdump.findStateAndDecl(lastState, variable.getName(), orig.symtab);
                    var globalVar = new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, variable.getName(), Microsoft.Boogie.Type.Int));
                    var ident = new IdentifierExpr(Token.NoToken, globalVar);
                    // An int variable on the stack is used directly. Any other int is read through
                    // the Mem_T.INT4 map with its identifier as the key; for a variable g that
                    // gives Mem_T.INT4[g].
                    if (stateAndDecl.Item2.type.Equals(Constants.IntType))
                    {
                        if (stateAndDecl.Item2.isOnStack())
                        {
                            return ident;
                        }
                        var memVar = new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, "Mem_T.INT4", BoogieAstFactory.MkMapType(Microsoft.Boogie.Type.Int, Microsoft.Boogie.Type.Int)));
                        return BoogieAstFactory.MkMapAccessExpr(memVar, ident);
                    }
                    // Pointer variables and variables of any other type both translate to the bare
                    // identifier.
                    if (Constants.isPointerType(stateAndDecl.Item2.type))
                    {
                        return ident;
                    }
                    return ident;
                }
                else if (input is Star)
                {
                    // The pointer expression itself becomes the map key. Dropping the last
                    // character of the pointer's type name gives the pointee type, and
                    // typeToMemIndex turns that into the map name after "Mem_T.".
                    var star = input as Star;
                    var pointer = expr2boogie(star.getExpr(), indexnum);
                    string pointerType = orig.memdump.getType(lastState, star.getExpr(), orig.symtab);
                    var memVar = new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, "Mem_T." + orig.memdump.typeToMemIndex(pointerType.Substring(0, pointerType.Length - 1)), BoogieAstFactory.MkMapType(Microsoft.Boogie.Type.Int, Microsoft.Boogie.Type.Int)));
                    return BoogieAstFactory.MkMapAccessExpr(memVar, pointer);
                }
                else if (input is Dot)
                {
                    // Every trailing pointer level is stripped, so a field access through a
                    // pointer and a direct field access both resolve to the same struct. The map
                    // is named Mem_T.<field>_<struct>. Its key is the field's address, built by
                    // the Addr-of-Dot branch below, so a field next of struct node reads
                    // Mem_T.next_node[parent + offset].
                    var dot = input as Dot;
                    string parentType = orig.memdump.getType(lastState, dot.getParent(), orig.symtab);
                    while (Constants.isPointerType(parentType))
                    {
                        parentType = parentType.Substring(0, parentType.Length - 1);
                    }
                    string structType = Constants.getStructType(parentType);
                    string memName = "Mem_T." + dot.getField() + "_" + structType;
                    var memVar = new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, memName, BoogieAstFactory.MkMapType(Microsoft.Boogie.Type.Int, Microsoft.Boogie.Type.Int)));
                    Expr fieldAddr = new Addr(new Dot(dot.getParent(), dot.getField()));
                    var addrExpr = expr2boogie(fieldAddr, indexnum);
                    return BoogieAstFactory.MkMapAccessExpr(memVar, addrExpr);
                }
                else if (input is Addr)
                {
                    // Taking an address is supported only for three shapes. A variable is allowed
                    // only when it is not on the stack, because its identifier already stands for
                    // the address. The address of a dereference collapses to the pointer itself.
                    var addr = input as Addr;
                    var inner = addr.getExpr();
                    if (inner is Var)
                    {
                        var variable = inner as Var;
                        var stateAndDecl = orig.memdump.findStateAndDecl(lastState, variable.getName(), orig.symtab);
                        if (stateAndDecl.Item2.isOnStack())
                        {
                            throw new SemanticsError("Can only take Addr of variables not on stack!");
                        }
                        var globalVar = new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, variable.getName(), Microsoft.Boogie.Type.Int));
                        var ident = new IdentifierExpr(Token.NoToken, globalVar);
                        return ident;
                    }
                    else if (inner is Star)
                    {
                        var star = inner as Star;
                        return expr2boogie(star.getExpr(), indexnum);
                    }
                    else if (inner is Dot)
                    {
                        // The field address is the translated parent plus the field's offset from
                        // the symbol table; with an offset of 8 the result is parent + 8. An
                        // unknown struct or a missing field (offset -1) raises a SemanticsError.
                        var dot = inner as Dot;
                        string parentType = orig.memdump.getType(lastState, dot.getParent(), orig.symtab);
                        while (Constants.isPointerType(parentType))
                        {
                            parentType = parentType.Substring(0, parentType.Length - 1);
                        }
                        string structType = Constants.getStructType(parentType);
                        StructDS structDS = orig.symtab.lookupType(structType);
                        if (structDS == null)
                        {
                            throw new SemanticsError("Type " + structType + " could not be looked up");
                        }
                        int offset = structDS.getFieldOffset(dot.getField());
                        if (offset == -1)
                        {
                            throw new SemanticsError(String.Format("Field {0} does not exist in struct of type {1}", dot.getField(), structDS.name));
                        }
                        return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Add, expr2boogie(dot.getParent(), indexnum), Microsoft.Boogie.Expr.Literal(offset));
                    }
                    throw new System.NotImplementedException("Not expected use of Addr()");
                }
                else if (input is IntConst)
                {
                    var intConst = input as IntConst;
                    // Constants become Boogie literals directly.
                    return Microsoft.Boogie.Expr.Literal(intConst.getVal());
                }
                else if (input is BoolConst)
                {
                    var boolConst = input as BoolConst;
                    return Microsoft.Boogie.Expr.Literal(boolConst.getVal());
                }
                else if (input is EqEq)
                {
                    // From here on, each relational, logical and arithmetic node maps one to one
                    // onto the matching Boogie operator, with the left operand translated before
                    // the right and no type conversion.
                    var binary = input as EqEq;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Eq, left, right);
                }
                else if (input is Ge)
                {
                    var binary = input as Ge;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Ge, left, right);
                }
                else if (input is Le)
                {
                    var binary = input as Le;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Le, left, right);
                }
                else if (input is Lt)
                {
                    var binary = input as Lt;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Lt, left, right);
                }
                else if (input is Gt)
                {
                    var binary = input as Gt;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Gt, left, right);
                }
                else if (input is Not)
                {
                    var negation = input as Not;
                    return Microsoft.Boogie.Expr.Unary(Token.NoToken, UnaryOperator.Opcode.Not, expr2boogie(negation.getExpr(), indexnum));
                }
                else if (input is Or)
                {
                    var binary = input as Or;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Or, left, right);
                }
                else if (input is And)
                {
                    var binary = input as And;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.And, left, right);
                }
                else if (input is Add)
                {
                    var binary = input as Add;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Add, left, right);
                }
                else if (input is Sub)
                {
                    var binary = input as Sub;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Sub, left, right);
                }
                else if (input is Mult)
                {
                    var binary = input as Mult;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Mul, left, right);
                }
                else if (input is Div)
                {
                    var binary = input as Div;
                    var left = expr2boogie(binary.getLhs(), indexnum);
                    var right = expr2boogie(binary.getRhs(), indexnum);
                    return Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Div, left, right);
                }
                // Any other node type throws; nothing between here and Instrument catches it, so
                // the whole instrumentation run stops.
                throw new System.NotImplementedException("expr2boogie: Received an expr of unhandled type");
            }

            /// <summary>
            /// Checks types at the first state recorded for indexnum, while expr2boogie uses the
            /// largest one. Asserts and assumes pass only when their expression has the int type.
            /// An assignment passes only when both sides have the same type name. Any
            /// KeyNotFoundException raised inside, from the index lookup or from a type query, is
            /// reported as an invalid index.
            /// </summary>
            bool stmtSemanticsCheck(Stmt stmt, int indexnum)
            {
                try
                {
                    var orig_line = orig.memdump.index[indexnum][0];
                    if (stmt.isAssertStmt())
                    {
                        
                        var type = orig.memdump.getType(orig_line, stmt.asAssertStmt().getExpr(), orig.symtab);
                        if (type.Equals(Constants.IntType)) return true;
                    }
                    else if (stmt.isAssignStmt())
                    {
                        var typeL = orig.memdump.getType(orig_line, stmt.asAssignStmt().getLhs(), orig.symtab);
                        var typeR = orig.memdump.getType(orig_line, stmt.asAssignStmt().getRhs(), orig.symtab);
                        return typeL.Equals(typeR);
                        
                    }
                    else if (stmt.isAssumeStmt())
                    {
                        var type = orig.memdump.getType(orig_line, stmt.asAssumeStmt().getExpr(), orig.symtab);
                        if (type.Equals(Constants.IntType)) return true;
                    }
                    else
                    {
                        throw new System.NotImplementedException("translate2boogie: Received a stmt of unhandled type");
                    }
                }
                catch (KeyNotFoundException)
                {
                    throw new SemanticsError("Invalid Index num:" + indexnum.ToString());
                }
                return false;
            }


            /// <summary>
            /// Turns a translated left-hand side back into an assignment target. An identifier
            /// becomes a simple target. A map access becomes a map target, with the map from
            /// Args[0] handled recursively and Args[1] as the key, so Mem_T.INT4[g] assigns into
            /// Mem_T.INT4 at g. Any other expression gives null.
            /// </summary>
            internal AssignLhs getAssignLhs(Microsoft.Boogie.Expr lhs_expr)
            {
                AssignLhs result = null;
                if (lhs_expr is IdentifierExpr)
                {
                    var id_decl = lhs_expr as IdentifierExpr;
                    result = new SimpleAssignLhs(Token.NoToken, Microsoft.Boogie.Expr.Ident(id_decl.Decl));
                }
                else if (lhs_expr is NAryExpr)
                {
                    var map_access_expr = lhs_expr as NAryExpr;
                    var l = getAssignLhs(map_access_expr.Args[0]);
                    List<Microsoft.Boogie.Expr> args = new List<Microsoft.Boogie.Expr>();
                    args.Add(map_access_expr.Args[1]);
                    result = new MapAssignLhs(Token.NoToken, l, args);
                }
                return result;
            }

            /// <summary>
            /// Returns null when the semantics check fails, which myVisitCmd skips over.
            /// </summary>
            Cmd translate2Boogie(Stmt stmt, int indexnum)
            {
                // This parameterless attribute is attached only to the inserted asserts and
                // assumes. The assignment is built without it.
                QKeyValue kv = new QKeyValue(Token.NoToken, "InstrumentedStmt", new List<object>(), null);
                if (!stmtSemanticsCheck(stmt, indexnum))
                {
                    Util.PrintLine(1, "Semantics check on " + stmt.ToString() + " failed.");
                    return null;
                }
                if (stmt.isAssertStmt())
                {
                    return new AssertCmd(Token.NoToken, expr2boogie(stmt.asAssertStmt().getExpr(), indexnum), kv);
                }
                else if (stmt.isAssignStmt())
                {
                    // The left side is translated as a read expression first, then converted into
                    // an assignment target by getAssignLhs.
                    var lhs_expr = expr2boogie(stmt.asAssignStmt().getLhs(), indexnum);
                    List<AssignLhs> assignLhss = new List<AssignLhs>();
                    var r = getAssignLhs(lhs_expr);
                    assignLhss.Add(r);
                    List<Microsoft.Boogie.Expr> exprList = new List<Microsoft.Boogie.Expr>();
                    exprList.Add(expr2boogie(stmt.asAssignStmt().getRhs(), indexnum));
                    return new AssignCmd(Token.NoToken, assignLhss, exprList);
                }
                else if (stmt.isAssumeStmt())
                {
                    return new AssumeCmd(Token.NoToken, expr2boogie(stmt.asAssumeStmt().getExpr(), indexnum), kv);
                }
                else
                {
                    throw new System.NotImplementedException("translate2boogie: Received a stmt of unhandled type");
                }
            }

            
            /// <summary>
            /// Accepts both spellings of each attribute. A missing attribute leaves the earlier
            /// value in place, so an assert carrying only a line keeps the last file seen. Because
            /// -1 is the not-found value, a line attribute of -1 counts as absent.
            /// </summary>
            public void trackSourceMarkers(AssertCmd node)
            {
                int sourceLineValue = QKeyValue.FindIntAttribute(node.Attributes, "sourceline", -1);
                if (sourceLineValue == -1)
                {
                    sourceLineValue = QKeyValue.FindIntAttribute(node.Attributes, "sourceLine", -1);
                }
                if (sourceLineValue != -1)
                {
                    lastVisitedLine = sourceLineValue;
                }
                string sourceFileValue = QKeyValue.FindStringAttribute(node.Attributes, "sourceFile");
                if (sourceFileValue == null)
                {
                    sourceFileValue = QKeyValue.FindStringAttribute(node.Attributes, "sourcefile");
                }
                if (sourceFileValue != null)
                {
                    lastVisitedFile = sourceFileValue;
                }
            }

        }
    }
}
