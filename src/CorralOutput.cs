using System.Collections.Generic;
using System.Linq;

namespace TraceDebugger
{
    /// <summary>
    /// What Corral printed: whether it found a bug, and the lines of the failing trace, each
    /// "step implementation label cmdnum file line | name=value ...".
    /// </summary>
    public class CorralOutput
    {
        public bool bugFound;
        public List<string> trace = new List<string>();

        public CorralOutput(string output)
        {
            var lines = output.Split('\n').Select(l => l.Trim()).ToList();
            bugFound = lines.Any(l => l.StartsWith("Program has a potential bug"));
            if (bugFound)
                trace = lines.Skip(lines.IndexOf("Trace:") + 1).Where(l => l.Length > 0).ToList();
        }

        public override string ToString()
        {
            if (!bugFound)
                return "Corral: no bugs";
            var last = trace.Last().Split(' ');
            return "Corral: bug at " + last[4] + ":" + last[5];
        }
    }
}
