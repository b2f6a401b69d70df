using System.Collections.Generic;
using System.Linq;
using Microsoft.Boogie;
using System.Windows.Forms;
using TraceDebugger;
using Xunit;

namespace TraceDebugger.Tests
{
    /// <summary>
    /// The explain job, and the dependencies the Interrogator adds.
    /// </summary>
    public class ExplainTests
    {
        /// <summary>
        /// Runs the action, closing the windows it opens after a second.
        /// </summary>
        static void closingWindows(System.Action action)
        {
            var timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Close(); };
            timer.Start();
            action();
            timer.Stop();
        }

        [Fact]
        public void ExplainShowsTheDependencyGraphAndPropagatesTheFailingCondition()
        {
            var d = Example.Debugger;
            Debugger.vLevel = 2;
            var output = Example.Output(() => closingWindows(() => d.execute("explain")));
            Assert.Contains("Statenum: 14 VC: !((a > 0) || (g > 100)) translatedVC:!((a > 0) || ((a * 2) > 100))", output);
            Assert.Contains("Emited Graph has 5 nodes and 6 edges", output);
        }

        [Fact]
        public void CopyPropagationEvaluatesAnOrCondition()
        {
            // At the last state a is -7 and g is 6: the condition holds, so the walk goes on to the
            // assignment to a at index 8, where it cannot carry a - 10 and stops.
            var d = Example.Debugger;
            var graph = new DependencyGraph(d.symtab);
            var interrogator = new Interrogator(d, graph);
            System.Func<string, Microsoft.Boogie.Expr> ident = name => Microsoft.Boogie.Expr.Ident(
                new GlobalVariable(Token.NoToken, new TypedIdent(Token.NoToken, name, Type.Int)));
            var condition = Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Or,
                Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Lt, ident("a"), Microsoft.Boogie.Expr.Literal(0)),
                Microsoft.Boogie.Expr.Binary(BinaryOperator.Opcode.Gt, ident("g"), Microsoft.Boogie.Expr.Literal(5)));
            graph.AddNode(new ControlDependency(20, new List<Cmd> { new AssumeCmd(Token.NoToken, condition, null) }));
            closingWindows(() => graph.copyPropagation(interrogator));
            Assert.True(interrogator.nodes[8].display);
        }

        static Interrogator interrogate(Dependency d, bool foundDataDepAlongPath)
        {
            var interrogator = new Interrogator(Example.Debugger, new DependencyGraph(Example.Debugger.symtab));
            if (d is DataDependency)
                interrogator.resolveDependencies(d as DataDependency, foundDataDepAlongPath);
            else
                interrogator.resolveDependencies(d as ControlDependency, foundDataDepAlongPath);
            return interrogator;
        }

        [Fact]
        public void AnAssignmentDependsOnTheLatestEarlierAssignmentOfWhatItReads()
        {
            // a := a - 10 at index 8 reads a, last assigned by a := 3 at index 1.
            var nodes = interrogate(new DataDependency(18, new List<Cmd> { Example.Debugger.memdump.states[18].cmd }), false).nodes;
            Assert.Equal(new[] { 1 }, nodes.Keys);
            Assert.IsType<DataDependency>(nodes[1]);
            Assert.Equal(4, nodes[1].statenum);
        }

        [Fact]
        public void AnAssumeAlsoDependsOnTheLatestBranchUnlessADataDependencyIsOnThePath()
        {
            // assume g > 5 taken to the last index: g is assigned at index 6, the branch is at 7.
            var failing = new ControlDependency(20, new List<Cmd> { Example.Debugger.memdump.states[16].cmd });
            var nodes = interrogate(failing, false).nodes;
            Assert.Equal(new[] { 6, 7 }, nodes.Keys.OrderBy(k => k));
            Assert.IsType<ControlDependency>(nodes[7]);
            Assert.IsType<DataDependency>(nodes[6]);
            Assert.Equal(new[] { 6 }, interrogate(failing, true).nodes.Keys);
        }
    }
}
