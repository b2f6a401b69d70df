// Stand-in for the GLEE graph viewer (Microsoft.Glee.Drawing, Microsoft.Glee.GraphViewerGdi):
// a directed graph of named nodes, drawn by a Windows Forms control in rows by distance from the
// first node, each node a box filled with its colour and each edge a line with an arrowhead.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Glee.Drawing;

namespace Microsoft.Glee.Drawing
{
    public class Color
    {
        public static readonly Color White = new Color(System.Drawing.Color.White);
        public static readonly Color Aquamarine = new Color(System.Drawing.Color.Aquamarine);
        public readonly System.Drawing.Color Value;
        private Color(System.Drawing.Color value) { Value = value; }
    }

    public class NodeAttr
    {
        public Color Fillcolor = Color.White;
    }

    public class Node
    {
        public readonly string Id;
        public readonly NodeAttr Attr = new NodeAttr();
        public Node(string id) { Id = id; }
    }

    public class Edge
    {
        public Node Source;
        public Node Target;
    }

    public class Graph
    {
        public readonly string Id;
        public bool Directed;
        public readonly List<Node> Nodes = new List<Node>();
        public readonly List<Edge> Edges = new List<Edge>();

        public Graph(string id) { Id = id; }

        public Node FindNode(string id)
        {
            return Nodes.Find(n => n.Id == id);
        }

        /// <summary>
        /// Adds the nodes that are not there yet.
        /// </summary>
        public Edge AddEdge(string source, string target)
        {
            var e = new Edge { Source = node(source), Target = node(target) };
            Edges.Add(e);
            return e;
        }

        private Node node(string id)
        {
            var n = FindNode(id);
            if (n == null)
                Nodes.Add(n = new Node(id));
            return n;
        }
    }
}

namespace Microsoft.Glee.GraphViewerGdi
{
    public class GViewer : Control
    {
        private Graph graph;

        public GViewer()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = System.Drawing.Color.White;
        }

        public Graph Graph
        {
            get { return graph; }
            set { graph = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (graph == null || graph.Nodes.Count == 0)
                return;
            // Rows by distance from the first node; nodes it does not reach go in a last row.
            var row = new Dictionary<Node, int> { { graph.Nodes[0], 0 } };
            var queue = new Queue<Node>(row.Keys);
            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                foreach (var edge in graph.Edges.Where(x => x.Source == n && !row.ContainsKey(x.Target)))
                {
                    row[edge.Target] = row[n] + 1;
                    queue.Enqueue(edge.Target);
                }
            }
            int unreached = row.Values.Max() + 1;
            var boxes = new Dictionary<Node, Rectangle>();
            foreach (var r in graph.Nodes.GroupBy(n => row.ContainsKey(n) ? row[n] : unreached))
            {
                int x = 10;
                foreach (var n in r)
                {
                    var size = e.Graphics.MeasureString(n.Id, Font).ToSize() + new Size(10, 10);
                    boxes[n] = new Rectangle(new System.Drawing.Point(x, 10 + r.Key * 80), size);
                    x += size.Width + 20;
                }
            }
            // Zoomed out to fit when the graph is larger than the control.
            float scale = Math.Min(1f, Math.Min(ClientSize.Width / (float)(boxes.Values.Max(b => b.Right) + 10),
                                                ClientSize.Height / (float)(boxes.Values.Max(b => b.Bottom) + 10)));
            e.Graphics.ScaleTransform(scale, scale);
            foreach (var edge in graph.Edges)
            {
                Rectangle from = boxes[edge.Source], to = boxes[edge.Target];
                PointF a = new PointF(from.X + from.Width / 2, from.Bottom), b = new PointF(to.X + to.Width / 2, to.Top);
                if (to.Top <= from.Top)
                    b.Y = to.Bottom;
                e.Graphics.DrawLine(Pens.Black, a, b);
                double len = Math.Max(1, Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y)));
                float ux = (float)((b.X - a.X) / len * 8), uy = (float)((b.Y - a.Y) / len * 8);
                e.Graphics.FillPolygon(Brushes.Black, new[] { b, new PointF(b.X - ux - uy / 2, b.Y - uy + ux / 2),
                                                              new PointF(b.X - ux + uy / 2, b.Y - uy - ux / 2) });
            }
            foreach (var box in boxes)
            {
                using (var fill = new SolidBrush(box.Key.Attr.Fillcolor.Value))
                    e.Graphics.FillRectangle(fill, box.Value);
                e.Graphics.DrawRectangle(Pens.Black, box.Value);
                e.Graphics.DrawString(box.Key.Id, Font, Brushes.Black, box.Value.X + 5, box.Value.Y + 5);
            }
        }
    }
}
