using System.IO;
using System.Linq;
using TraceDebugger;
using Xunit;

namespace TraceDebugger.Tests
{
    /// <summary>
    /// One test a job, each through the debugger started on examples/.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void SymtabCommandWritesTypesGlobalsAndProcedures()
        {
            var file = Path.GetTempFileName();
            Example.Debugger.execute("symtab " + file);
            var text = File.ReadAllText(file);
            Assert.Contains("Field: int key(4)", text);
            Assert.Contains("int g", text);
            Assert.Contains("struct node* n", text);
            Assert.Contains("example.c:16", text);
        }

        [Fact]
        public void TraceListsIndexesWithFileAndLine()
        {
            var d = Example.Debugger;
            var lines = Example.Output(() => d.execute("trace")).Trim().Split('\n');
            Assert.Equal(10, lines.Length);
            Assert.Equal("0: example.c:6", lines[0].Trim());
            Assert.Equal("9: example.c:17", lines[9].Trim());
        }

        [Fact]
        public void PrintShowsValuesAtATraceIndex()
        {
            var d = Example.Debugger;
            int at = Example.StateOf(7);
            Assert.Equal(3, d.evalExprByState(at, new Var("a")).asIntVal().data);
            Assert.Equal(7, d.evalExprByState(at, new Var("b")).asIntVal().data);
            var p = d.evalExprByState(at, new Var("p")).asPtrValue();
            Assert.Equal(100, p.memaddr);
            Assert.Equal(7, (p.data as IntValue).data);
            var n = d.evalExprByState(at, new Var("n")).asPtrValue();
            Assert.Equal(new[] { "val", "key" }, n.getFields().Select(f => f.Item1));
            Assert.Equal(3, n.getField("key").asIntVal().data);
            Assert.True(d.evalExprByState(at, new EqEq(new Var("g"), new IntConst(6))).asBoolValue().data);
            Assert.Contains("Data:7", Example.Output(() => d.execute("print 7 n.val")));
        }

        [Fact]
        public void RunReplaysTheInstrumentedProgram()
        {
            var t = new InstrumentationTransaction();
            t.AddEffect(new PointEffect(7, new AssumeStmt(new Lt(new Var("g"), new IntConst(5)))));
            Assert.False(Instrumentor.Instrument(t, Example.Debugger).bugFound);

            t = new InstrumentationTransaction();
            t.AddEffect(new PointEffect(2, new AssignStmt(new Var("a"), new IntConst(20))));
            Assert.False(Instrumentor.Instrument(t, Example.Debugger).bugFound);
        }
    }
}
