namespace TraceDebugger
{
    /// <summary>
    /// A source point: a file name and a line number in it.
    /// </summary>
    public class Point
    {
        public string file;
        public int line;

        public Point(string file, int line)
        {
            this.file = file;
            this.line = line;
        }

        public bool isEqual(Point other)
        {
            return file.Equals(other.file) && line == other.line;
        }

        public override string ToString()
        {
            return file + ":" + line;
        }
    }
}
