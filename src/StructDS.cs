using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceDebugger
{
    /// <summary>
    /// Struct layout: each field is a (type, name, actualOffset) tuple kept in insertion order.
    /// </summary>
    public class StructDS
    {
        //type*name*actualOffset
        public List<Tuple<string, string, int>> fields;
        public string name;

        public void addField(string type, string name, int actualOffset)
        {
            fields.Add(new Tuple<string, string, int>(type, name, actualOffset));
        }

        /// <summary>
        /// False if a field name repeats or any offset is negative, which includes the -1 stored
        /// when "actualOffset" was absent.
        /// </summary>
        public bool sanityCheck()
        {
            HashSet<string> names = new HashSet<string>();
            foreach (Tuple<string, string, int> t in fields)
            {
                if (names.Contains(t.Item2) || t.Item3 < 0)
                    return false;
                else
                    names.Add(t.Item2);
            }

            return true;
        }

        public StructDS(string name)
        {
            this.name = name;
            fields = new List<Tuple<string, string, int>>();
            
        }

        public override string ToString()
        {
            string x = "";
            x = x + "\tName: " + name + "\n";
            foreach (Tuple<string, string,int> t in fields)
                x = x + "\t\tField: " + t.Item1 + " " + t.Item2 +"(" + t.Item3 + ")\n";

            return x;
        }

        /// <summary>
        /// Returns -1 when the field is unknown, the same value a missing offset gets, so callers
        /// cannot tell the two apart.
        /// </summary>
        public int getFieldOffset(string fieldname)
        {
            foreach (Tuple<string, string, int> field in fields)
                if (field.Item2.Equals(fieldname))
                    return field.Item3;

            return -1;
        }
    }
}
