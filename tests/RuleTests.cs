using System;
using System.IO;
using TraceDebugger;
using Xunit;

namespace TraceDebugger.Tests
{
    /// <summary>
    /// The rules the jobs rest on: types, memory maps, trace indexes, scopes, and the checks the
    /// Instrumentor makes.
    /// </summary>
    public class RuleTests
    {
        static string typeOf(Expr e)
        {
            return Example.Debugger.memdump.getType(Example.StateOf(7), e, Example.Debugger.symtab);
        }

        static string run(params PointEffect[] effects)
        {
            var t = new InstrumentationTransaction();
            foreach (var e in effects)
                t.AddEffect(e);
            return Example.Output(() => Instrumentor.Instrument(t, Example.Debugger));
        }

        [Fact]
        public void GetTypeFollowsPointersFieldsAndOperators()
        {
            Assert.Equal("int", typeOf(new Star(new Var("p"))));
            Assert.Equal("int*", typeOf(new Addr(new Var("b"))));
            Assert.Equal("int", typeOf(new Dot(new Var("n"), "key")));
            Assert.Equal("int*", typeOf(new Add(new Var("p"), new IntConst(1))));
            Assert.Equal("int", typeOf(new Lt(new Var("p"), new Var("n"))));
            Assert.Equal("int", typeOf(new Var("g")));
        }

        [Fact]
        public void GetTypeRejectsUnknownNamesAndBadDereferences()
        {
            Assert.Throws<SemanticsError>(() => typeOf(new Var("zz")));
            Assert.Throws<SemanticsError>(() => typeOf(new Star(new Var("a"))));
            Assert.Throws<SemanticsError>(() => typeOf(new Dot(new Var("n"), "zz")));
            Assert.Throws<SemanticsError>(() => typeOf(new Dot(new Var("a"), "val")));
        }

        [Fact]
        public void TypeToMemIndexNamesTheMap()
        {
            var m = Example.Debugger.memdump;
            Assert.Equal("INT4", m.typeToMemIndex("int"));
            Assert.Equal("PPINT4", m.typeToMemIndex("int**"));
            Assert.Equal("Pnode", m.typeToMemIndex("struct node*"));
            Assert.Throws<SemanticsError>(() => m.typeToMemIndex("char"));
        }

        [Fact]
        public void EachMarkerStartsATraceIndex()
        {
            var m = Example.Debugger.memdump;
            Assert.Equal(10, m.index.Count);
            Assert.Equal(new[] { 1, 2 }, m.index[0]);
            Assert.Equal(new[] { 15, 16 }, m.index[7]);
            Assert.Equal(new[] { 19, 20 }, m.index[9]);
            Assert.Equal(21, m.states.Count);
        }

        [Fact]
        public void FindVarResolvesLocalsBeforeGlobalsWithinScope()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "procedure globaldecls() { assert {:varname \"g\"} {:vartype \"int\"} true; }\n" +
                "procedure f() { assert {:varname \"g\"} {:vartype \"int*\"} true; assert {:sourcefile \"f.c\"} {:sourceline 3} true; }\n" +
                "procedure h() { assert {:sourcefile \"f.c\"} {:sourceline 9} true; }");
            var symtab = new SymbolTable(file);
            Assert.Equal("int*", symtab.findVar("g", "f.c", 3).type);
            Assert.True(symtab.findVar("g", "f.c", 9).isGlobal());
            Assert.Null(symtab.findVar("g", "f.c", 4));
        }

        [Fact]
        public void PrintParsesTypedExpressionsWithPrecedence()
        {
            var d = Example.Debugger;
            Assert.Contains("Data:7", Example.Output(() => d.execute("print 7 1 + a * 2")));
            Assert.Contains("Data:8", Example.Output(() => d.execute("print 7 (1 + a) * 2")));
            Assert.Contains("Data:True", Example.Output(() => d.execute("print 7 !(a == 3) || *p == 7 && g > 5")));
            Assert.Throws<FormatException>(() => d.execute("print 7 a +"));
        }

        [Fact]
        public void InjectedStatementsRunJustBeforeTheIndexMarker()
        {
            Assert.Contains("bug at example.c:17", run(new PointEffect(2, new AssertStmt(new EqEq(new Var("a"), new IntConst(3))))));
            Assert.Contains("bug at example.c:7", run(new PointEffect(2, new AssertStmt(new EqEq(new Var("a"), new IntConst(4))))));
            Assert.Contains("no bugs", run(new PointEffect(4, new AssignStmt(new Star(new Var("p")), new IntConst(1))),
                                           new PointEffect(4, new AssertStmt(new EqEq(new Var("b"), new IntConst(1)))),
                                           new PointEffect(8, new AssumeStmt(new BoolConst(false)))));
        }

        [Fact]
        public void InstrumentorRejectsIllTypedAndUnplaceableStatements()
        {
            var output = run(new PointEffect(3, new AssignStmt(new Var("p"), new IntConst(5))),
                             new PointEffect(40, new AssumeStmt(new BoolConst(false))));
            Assert.Contains("Semantics check on p:=5 failed.", output);
            Assert.Contains("Change Not Applied: 40", output);
            Assert.Contains("bug at example.c:17", output);
            Assert.Throws<SemanticsError>(() => run(new PointEffect(2, new AssertStmt(new EqEq(new Addr(new Var("a")), new IntConst(0))))));
            Assert.Throws<SemanticsError>(() => run(new PointEffect(2, new AssertStmt(new Gt(new Var("zz"), new IntConst(0))))));
            Assert.Throws<SemanticsError>(() => run(new PointEffect(2, new AssertStmt(new EqEq(new Addr(new Var("zz")), new IntConst(0))))));
        }
    }
}
