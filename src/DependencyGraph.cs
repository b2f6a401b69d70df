/*
 * Builds a graph of Dependency nodes joined by DependencyEdge objects and searches it for the node
 * where a condition (vc) becomes false. copyPropagation takes the condition from the root's first
 * assume command and walks edges depth first. At each node it rewrites the condition through that
 * node's assignments, translates it to the local Expr tree and has the debugger evaluate it in
 * that node's state. Each new visit first runs doDFS over the whole graph, which hands leaf nodes
 * to the interrogator; nodes and edges added during that walk are queued and flushed when it ends.
 * The edge list is then drawn in a Glee viewer window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Boogie;
using System.Windows.Forms;
using Microsoft.Glee.Drawing;
using Microsoft.Glee.GraphViewerGdi;
using Color = Microsoft.Glee.Drawing.Color;


namespace TraceDebugger
{
   class DependencyGraph
   {
       private List<DependencyEdge> edges;  //edges that mean that to depends on from
       private List<DependencyEdge> proxyEdges;  //so that we don't modify the collection while iterating over it
       /// <summary>
       /// Set by the first AddNode call that finds the node list empty; the search in
       /// copyPropagation and every doDFS start from it.
       /// </summary>
       private Dependency root;
       /// <summary>
       /// Nodes already examined by FindWhereVCIsFalse. It is cleared at the start of each
       /// copyPropagation run, and a revisit returns the stored display flag instead of recursing
       /// again, which also ends cycles.
       /// </summary>
       private HashSet<Dependency> visitedNodes;
       private SymbolTable symtab;
       /// <summary>
       /// True while doDFS is on the stack; AddNode and AddEdge then queue into the proxy lists
       /// instead of changing nodes and edges.
       /// </summary>
       private bool iteratingovernodes;
       private List<Dependency> nodes;
       private List<Dependency> proxyNodes;

       public DependencyGraph(SymbolTable symtab)
       {
           edges = new List<DependencyEdge>();
           proxyEdges = new List<DependencyEdge>();
           nodes = new List<Dependency>();
           proxyNodes = new List<Dependency>();
           visitedNodes = new HashSet<Dependency>();
           this.symtab = symtab;
       }

       /// <summary>
       /// Adds the node unless an Equals-equal one is already present, found by a linear scan;
       /// duplicates are dropped without notice.
       /// </summary>
       public void AddNode(Dependency d)
       {
           if (iteratingovernodes)
           {
               // Queued; doDFS replays it through this method once the outermost traversal
               // returns.
               proxyNodes.Add(d);
               return;
           }
           if (nodes.Count == 0)
           {
               root = d;
           }
           var dup = nodes.Find(x => x.Equals(d));
           if (dup == null)
           {
               nodes.Add(d);
           }
       }

       void sanityCheck()
       {
           foreach (var e in edges)
           {
           }
       }
       /// <summary>
       /// Same queue-or-add rule as AddNode: during a traversal the edge waits in proxyEdges,
       /// otherwise it is added unless an equal edge already exists.
       /// </summary>
       public void AddEdge(DependencyEdge e)
       {
           if (iteratingovernodes)
           {
               proxyEdges.Add(e);
               return;
           }
           var dup = edges.Find(x => x.Equals(e));
           if (dup == null)
           {
               edges.Add(e);
           }
       }

       /// <summary>
       /// Returns a new list built by FindAll, so callers may iterate it while edges changes; from
       /// is compared with ==, which is reference identity unless Dependency overloads the
       /// operator.
       /// </summary>
       List<DependencyEdge> getOutgoingEdges(Dependency d)
       {
           return (edges.FindAll(x => x.from == d));
       }
       /// <summary>
       /// Expects a root whose first command is an AssumeCmd, whose expression becomes the searched
       /// condition. After the search the root is always flagged for display, and the graph window
       /// opens and blocks until closed.
       /// </summary>
       public void copyPropagation(Interrogator interrogator)
       {
           var root_ac = root.cmds[0] as AssumeCmd;
           var root_term = root_ac.Expr;
           visitedNodes.Clear();
           FindWhereVCIsFalse(root_term, root, interrogator.debugger, interrogator);
           root.display = true;
           emitDot();
           return;
       }

       /// <summary>
       /// Returns true when vc, rewritten through this node's assignments, is false in this node's
       /// state, or when some node reachable from here returns true; each such neighbour gets
       /// display set. A revisited node returns its display flag, so its answer depends on what an
       /// earlier branch marked.
       /// </summary>
       bool FindWhereVCIsFalse(Microsoft.Boogie.Expr vc, Dependency startingpoint, Debugger debugger,Interrogator interrogator)
       {
           sanityCheck();
           if (visitedNodes.Contains(startingpoint))
           {
               return startingpoint.display;
           }
           visitedNodes.Add(startingpoint);
           // Runs the full doDFS from root before reading this node's neighbours, so edges queued
           // during that walk are already flushed into edges when getOutgoingEdges runs.
           resolveDependencies(interrogator);
           //traverse to the next node and find vc() there
           var foundfalse = false;
           var nbrs = getOutgoingEdges(startingpoint);
           Microsoft.Boogie.Expr translatedVC = null;
           try
           {
               // Example: vc is x > 0 and this node runs x := y + 1; the change list holds (x, y +
               // 1) and the rewritten condition y + 1 > 0 is what gets evaluated here.
               var copyPropagationChanges = getCopyPropagationChanges(startingpoint.cmds);
               if (copyPropagationChanges.Count > 0)
               {
                   translatedVC = ApplyAssignmentChanges(copyPropagationChanges, vc);
               }
               else
               {
                   translatedVC = vc;
               }
               Util.PrintLine(2, "Statenum: " + startingpoint.statenum + " VC: " + vc.ToString() + " translatedVC:" +
                                 translatedVC.ToString());
               var expr = boogie2expr(translatedVC);
               // The condition is evaluated in the state recorded for this node's statenum; a
               // non-boolean outcome is thrown and then caught below like any other failure.
               var outcome = debugger.evalExprByState(startingpoint.statenum, expr);
                       

               if (outcome is BoolValue)
               {
                   if ((outcome as BoolValue).data == false)
                   {
                       foundfalse = true;
                   }
               }
               else
               {                   
                   throw new NotImplementedException("VC is not boolval" + outcome.ToString());
               }
           }
           catch (NotCopyPropagation e)
           {
               //if this is a map or a weird unary then we'll just go on
               translatedVC = vc;
               // An untranslatable condition, such as a map read or an operator with no case in
               // boogie2expr, ends the search at this node and is reported as found, with
               // translatedVC left as the unrewritten vc.
               foundfalse = true;
           }
           catch (Exception e)
           {
               translatedVC = vc;
               // Every other failure, including the non-boolean case thrown above and any
               // translation or evaluation error, is also reported as found here.
               foundfalse = true;
           }
           if (foundfalse == true)
           {
               return true;
           }

           // Reached only when the condition held here. Each neighbour receives the rewritten
           // condition, and all neighbours are visited even after one returns true, so every
           // branch that reaches a false result gets marked.
           foreach (var s in nbrs)
           {
               if ((FindWhereVCIsFalse(translatedVC, s.to, debugger,interrogator)))
               {
                   foundfalse = true;
                   //set the dependency corresponding to statenum to be true
                   s.to.display = true;
               }
           }
           return foundfalse;          
       }

   

       /// <summary>
       /// Translates a Boogie expression into the local Expr tree. True and false literals become
       /// BoolConst, integer literals IntConst, identifiers Var by declaration name, and the
       /// handled unary and binary operators their node classes. Map selects and unhandled
       /// operators raise NotCopyPropagation; other expression kinds raise NotImplementedException.
       /// </summary>
       Expr boogie2expr(Microsoft.Boogie.Expr input)
       {
           if (input is OldExpr)
           {
               throw new NotImplementedException();
           }
           if (input is LiteralExpr)
           {
                if (((LiteralExpr)input).IsTrue)
                {
                    return new BoolConst(true);
                }
                if (((LiteralExpr)input).IsFalse)
                {
                    return new BoolConst(false);
                }
                // Integer literals go through ToInt into a 32-bit IntConst; a literal that is
                // neither boolean nor integer leaves this block and reaches the final throw.
                if (((LiteralExpr)input).isBigNum)
                {
                    return new IntConst(((LiteralExpr)input).asBigNum.ToInt);
                }
           }
           if (input is QuantifierExpr)
           {
               throw new NotImplementedException();
           }
           if (input is BvConcatExpr)
           {
               throw new NotImplementedException();
           }
           if (input is BvExtractExpr)
           {
               throw new NotImplementedException();
                   
           }
           if (input is CodeExpr)
           {
               throw new NotImplementedException();
           }
           if (input is IdentifierExpr)
           {
               var ie = input as IdentifierExpr;
               return new Var(ie.Decl.Name);
           }
           if (input is LambdaExpr)
           {
               throw new NotImplementedException();
           }
           if (input is NAryExpr)
           {
               var nae = input as NAryExpr;
               if (nae.Fun is MapSelect)
               {
                   throw new NotCopyPropagation();
               }
               // A unary operator other than Not matches neither this case nor the binary cases
               // and ends at the NotCopyPropagation throw.
               var ue = nae.Fun as UnaryOperator;
               if (ue != null)
               {
                   if (ue.Op == UnaryOperator.Opcode.Not)
                   {
                       return new Not(boogie2expr(nae.Args[0]));
                   }
               }

               var be = nae.Fun as BinaryOperator;
               if (be != null)
               {
                   if (be.Op == BinaryOperator.Opcode.Eq)
                   {
                       return new EqEq(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Add)
                   {
                       return new Add(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.And)
                   {
                       return new And(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Div)
                   {
                       return new Div(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Ge)
                   {
                       return new Ge(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Gt)
                   {
                       return new Gt(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Le)
                   {
                       return new Le(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Lt)
                   {
                       return new Lt(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   if (be.Op == BinaryOperator.Opcode.Mul)
                   {
                       return new Mult(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
                   // There is no inequality node, so a != b is built as !(a==b).
                   if (be.Op == BinaryOperator.Opcode.Neq)
                   {
                       return new Not(new EqEq(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1])));
                   }
                   if (be.Op == BinaryOperator.Opcode.Or)
                   {
                       return new Or(boogie2expr(nae.Args[0]), boogie2expr(nae.Args[1]));
                   }
               }
               // Operators with no case above, subtraction among them, make the condition
               // untranslatable.
               throw new NotCopyPropagation();
           }
           throw new NotImplementedException(input.ToString());
       }

       /// <summary>
       /// Substitutes right-hand sides for assigned variables throughout expr, rebuilding OldExpr
       /// and NAryExpr nodes with NoToken. It makes a single pass: expressions it inserts are not
       /// rewritten again.
       /// </summary>
       Microsoft.Boogie.Expr ApplyAssignmentChanges(List<Tuple<Variable, Microsoft.Boogie.Expr>> assignmentChanges, Microsoft.Boogie.Expr expr)
       {
           if (expr is OldExpr)
           {
               var oe = expr as OldExpr;
               return new OldExpr(Token.NoToken, ApplyAssignmentChanges(assignmentChanges, oe.Expr));
           }
           if (expr is LiteralExpr)
           {
               return expr;
           }
           if (expr is QuantifierExpr)
           {
               throw new NotImplementedException();
           }
           if (expr is BvConcatExpr)
           {
               throw new NotImplementedException();
           }
           if (expr is BvExtractExpr)
           {
               throw new NotImplementedException();

           }
           if (expr is CodeExpr)
           {
               throw new NotImplementedException();
           }
           if (expr is IdentifierExpr)
           {
               var ie = expr as IdentifierExpr;
               // The first entry with a matching name wins, matched by name rather than by
               // declaration; with x := a followed by x := b in one node, x becomes a.
               foreach (var t in assignmentChanges)
               {
                   if (string.Equals(t.Item1.Name, ie.Decl.Name))
                   {
                       return t.Item2;
                   }
               }
               return expr;
           }
           if (expr is LambdaExpr)
           {
               throw new NotImplementedException();
           }
           if (expr is NAryExpr)
           {
               var nae = expr as NAryExpr;
               var args = new ExprSeq();
               foreach (var a in nae.Args)
               {
                   args.Add(ApplyAssignmentChanges(assignmentChanges, a));
               }
               return new NAryExpr(Token.NoToken, nae.Fun, args);
           }
           // Expression kinds not tested above come back unchanged.
           return expr;
       }
       /// <summary>
       /// Collects (variable, right-hand side) pairs from the node's assignments in command order,
       /// one for each simple left side; map-element left sides and non-assignment commands add
       /// nothing.
       /// </summary>
       List<Tuple<Variable, Microsoft.Boogie.Expr>> getCopyPropagationChanges(List<Cmd> cmds)
       {
           var assignmentChanges = new List<Tuple<Variable, Microsoft.Boogie.Expr>>();

           foreach (var cmd in cmds)
           {
               var ac = cmd as AssignCmd;
               if (ac != null)
               {
                   for (int i = 0; i < ac.Lhss.Count; i++)
                   {
                       var x = ac.Lhss[i] as SimpleAssignLhs;
                       if (x != null)
                       {
                           // Literal right sides are not recorded, so after x := 5 the condition
                           // keeps x and its value is read from the state during evaluation.
                           if (ac.Rhss[i] is LiteralExpr)
                           {
                               continue;
                           }
                           assignmentChanges.Add(new Tuple<Variable, Microsoft.Boogie.Expr>(x.AssignedVariable.Decl, ac.Rhss[i]));
                       }
                   }
               }
           }

           return assignmentChanges;
       }

       /// <summary>
       /// Walks edges depth first from d and calls the interrogator on each reachable control or
       /// data node with no outgoing edges. The flag says whether a data dependency lies on the
       /// path: control nodes pass it on unchanged, and data nodes force it to true below them.
       /// Nodes of neither kind are not expanded. With no visited set, a node is reached once for
       /// each path to it.
       /// </summary>
       void doDFS(Dependency d, bool foundDataDepAlongPath, Interrogator interrogator)
       {
           // Saving and restoring the flag makes only the outermost call flush: for root → a → b,
           // the calls for a and b see prev true and leave the queues alone.
           var prev = iteratingovernodes;
           iteratingovernodes = true;
           var outgoing = edges.FindAll(x => x.from == d);
           if (d is ControlDependency)
           {
               var cd = d as ControlDependency;
               if (outgoing.Any())
               {
                   foreach (var e in outgoing)
                   {
                       doDFS(e.to, foundDataDepAlongPath, interrogator);
                   }
               }
               else
               {
                   interrogator.resolveDependencies(cd, foundDataDepAlongPath);
               }
           }
           else
               if (d is DataDependency)
               {
                   var dd = d as DataDependency;
                   if (outgoing.Any())
                   {
                       foreach (var e in outgoing)
                       {
                           doDFS(e.to, true, interrogator);
                       }
                   }
                   else
                   {
                       interrogator.resolveDependencies(dd, true);
                   }
               }
           iteratingovernodes = prev;
           // With the flag restored to false, queued nodes and edges are replayed through AddNode
           // and AddEdge, so they now reach the real lists with the usual duplicate check.
           if (!iteratingovernodes)
           {
               //flush the queued up nodes
               foreach (var e in proxyNodes)
               {
                   AddNode(e);
               }
               foreach (var e in proxyEdges)
               {
                   AddEdge(e);
               }
               proxyEdges.Clear();
           }
       }

       /// <summary>
       /// Runs doDFS over the whole graph from root with no data dependency seen yet, so root must
       /// already be set.
       /// </summary>
       internal void resolveDependencies(Interrogator interrogator)
       {
           doDFS(root, false, interrogator);
       }
 

       /// <summary>
       /// Draws every edge in a directed Glee graph and shows it in a modal form; the method
       /// returns only after the window is closed, then disposes the form.
       /// </summary>
       public void emitDot()
       {
           var form = new Form();
           GViewer viewer = new GViewer();
           
           var graph = new Graph("graph");
           
           graph.Directed = true;

           var cg = getConciseGraph();

           var cfCount = 0;
           var dataCount = 0;
           foreach (var e in cg)
           {
               //First create the edges in the graph
               graph.AddEdge(e.from.ToString(), e.to.ToString());
               // Glee nodes are keyed by ToString text, so two dependencies that print alike share
               // one drawn node, and nodes without edges are not drawn.
               var fromNode = graph.FindNode(e.from.ToString());
               var toNode = graph.FindNode(e.to.ToString());
               // The counts tally edge endpoints, not distinct nodes: an edge between two control
               // dependencies adds 2 to cfCount, and a node on three edges is counted three times.
               if (e.from is ControlDependency)
               {
                   fromNode.Attr.Fillcolor = Color.Aquamarine;
                   cfCount++;
               }
               else
               {
                   dataCount++;
               }
               if (e.to is ControlDependency)
               {
                   toNode.Attr.Fillcolor = Color.Aquamarine;
                   cfCount++;
               }
               else
               {
                   dataCount++;
               }
           }
           
           // These totals come from the full nodes and edges lists, not from what was drawn.
           Util.PrintLine(2,"Emited Graph has " + nodes.Count + " nodes and " + edges.Count + " edges");
           Util.PrintLine(2, "Control deps: " + cfCount + " Data deps: " + dataCount);
           viewer.Graph = graph;
           form.SuspendLayout();
           viewer.Dock = DockStyle.Fill;
           form.Controls.Add(viewer);
           form.ResumeLayout();
           form.ShowDialog();
           form.Dispose();

       }


       /// <summary>
       /// Writes every node and then every edge at print level 3.
       /// </summary>
       void printGraph()
       {
           Util.PrintLine(3,"Nodes:");
           foreach (var n in nodes)
           {
               Util.PrintLine(3,n.ToString());
           }
           Util.PrintLine(3,"Edges:");
           foreach (var e in edges)
           {
               Util.PrintLine(3,e.ToString());
           }
       }


       /// <summary>
       /// Returns the live edges list itself, not a copy, so emitDot draws every edge.
       /// </summary>
       List<DependencyEdge> getConciseGraph()
       {
           return edges;
       }
   }
}
