using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Boogie;

namespace TraceDebugger
{
    /// <summary>
    /// Finds what a step of the failing trace depends on, and adds it to the graph: for each
    /// variable its commands read, the latest earlier trace index that assigns it (data), and the
    /// latest earlier trace index that ran an assume (control). One node per trace index.
    /// </summary>
    class Interrogator
    {
        public Debugger debugger;
        private DependencyGraph graph;
        internal Dictionary<int, Dependency> nodes = new Dictionary<int, Dependency>();

        public Interrogator(Debugger debugger, DependencyGraph graph)
        {
            this.debugger = debugger;
            this.graph = graph;
        }

        public void resolveDependencies(DataDependency dd, bool foundDataDepAlongPath)
        {
            addDataDependencies(dd);
        }

        /// <summary>
        /// Once a data dependency lies on the path from the root, no control dependency is added.
        /// </summary>
        public void resolveDependencies(ControlDependency cd, bool foundDataDepAlongPath)
        {
            addDataDependencies(cd);
            if (foundDataDepAlongPath)
                return;
            int at = latestBefore(cd, c => c is AssumeCmd);
            if (at >= 0)
                link(cd, at, true);
        }

        private void addDataDependencies(Dependency d)
        {
            foreach (var name in d.cmds.SelectMany(readVars).Distinct())
            {
                int at = latestBefore(d, c => c is AssignCmd && (c as AssignCmd).Lhss.Any(l => l.DeepAssignedIdentifier.Name == name));
                if (at >= 0)
                    link(d, at, false);
            }
        }

        /// <summary>
        /// The variables a command reads: its right-hand sides and map indexes, or its condition.
        /// </summary>
        private static IEnumerable<string> readVars(Cmd c)
        {
            var ac = c as AssignCmd;
            var read = ac == null ? new List<Microsoft.Boogie.Expr> { (c as AssumeCmd).Expr }
                                  : ac.Rhss.Concat(ac.Lhss.OfType<MapAssignLhs>().SelectMany(m => m.Indexes));
            return read.SelectMany(idents);
        }

        private static IEnumerable<string> idents(Microsoft.Boogie.Expr e)
        {
            if (e is IdentifierExpr)
                return new[] { (e as IdentifierExpr).Name };
            if (e is NAryExpr)
                return (e as NAryExpr).Args.SelectMany(idents);
            return Enumerable.Empty<string>();
        }

        private List<Cmd> cmdsAt(int index)
        {
            return debugger.memdump.index[index].Select(s => debugger.memdump.states[s].cmd)
                                                .Where(c => c is AssignCmd || c is AssumeCmd).ToList();
        }

        /// <summary>
        /// The latest trace index before d's own that ran a matching command, or -1.
        /// </summary>
        private int latestBefore(Dependency d, Func<Cmd, bool> match)
        {
            for (int i = debugger.memdump.indexOfState(d.statenum) - 1; i >= 0; i--)
                if (cmdsAt(i).Any(match))
                    return i;
            return -1;
        }

        private void link(Dependency from, int index, bool control)
        {
            Dependency to;
            if (!nodes.TryGetValue(index, out to))
            {
                int last = debugger.memdump.index[index].Last();
                to = control ? (Dependency)new ControlDependency(last, cmdsAt(index)) : new DataDependency(last, cmdsAt(index));
                nodes[index] = to;
                graph.AddNode(to);
            }
            graph.AddEdge(new DependencyEdge(from, to));
        }
    }
}
