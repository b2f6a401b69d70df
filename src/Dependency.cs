using System;
using System.Collections.Generic;
using Microsoft.Boogie;

namespace TraceDebugger
{
    /// <summary>
    /// A node of the dependency graph: a trace step, by its state number, with the commands it
    /// ran. display marks the nodes on a path where the failing condition turns false.
    /// </summary>
    public class Dependency
    {
        public int statenum;
        public List<Cmd> cmds;
        public bool display;

        public Dependency(int statenum, List<Cmd> cmds)
        {
            this.statenum = statenum;
            this.cmds = cmds;
        }

        public override string ToString()
        {
            return statenum + ": " + string.Join(" ", cmds);
        }
    }

    /// <summary>
    /// A step whose assume decided whether the steps after it ran.
    /// </summary>
    public class ControlDependency : Dependency
    {
        public ControlDependency(int statenum, List<Cmd> cmds) : base(statenum, cmds) { }
    }

    /// <summary>
    /// A step that assigned a variable a later step reads.
    /// </summary>
    public class DataDependency : Dependency
    {
        public DataDependency(int statenum, List<Cmd> cmds) : base(statenum, cmds) { }
    }

    /// <summary>
    /// An edge meaning that from depends on to; two edges are equal when both ends are the same
    /// objects.
    /// </summary>
    public class DependencyEdge
    {
        public Dependency from;
        public Dependency to;

        public DependencyEdge(Dependency from, Dependency to)
        {
            this.from = from;
            this.to = to;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DependencyEdge;
            return other != null && other.from == from && other.to == to;
        }

        public override int GetHashCode()
        {
            return from.GetHashCode() ^ to.GetHashCode();
        }

        public override string ToString()
        {
            return from + " -> " + to;
        }
    }

    /// <summary>
    /// Thrown for an expression that copy propagation cannot carry, such as a map read.
    /// </summary>
    public class NotCopyPropagation : Exception { }
}
