using System;
using System.Collections.Generic;

namespace TraceDebugger
{
    /// <summary>
    /// Runtime value model for display; type holds a bit mask, and children are named fields,
    /// stored on first addChild.
    /// </summary>
    public class Value
    {

        public int type;
        private List<Tuple<string,Value>> children;
        public int memaddr;
        public int getType()
        {
            return this.type;
        }

        public void addChild(string name, Value v)
        {
            if (children == null)
                children = new List<Tuple<string, Value>>();

            children.Add(new Tuple<string, Value>(name, v));
        }

        /// <summary>
        /// Null until the first addChild, not an empty list.
        /// </summary>
        public List<Tuple<string, Value>> getFields()
        {
            return children;
        }

        /// <summary>
        /// Throws when no child was ever added, because children is still null then.
        /// </summary>
        public Value getField(string name)
        {
            foreach (var tuple in children)
                if (tuple.Item1.Equals(name))
                    return tuple.Item2;

            return null;
        }

        public string print(string data)
        {
            string rv = "";

            // Decodes the T_ flags. Without T_ONSTACK the text reads "NotOnStack", so every value
            // prints one of the two.
            string t = (type & Constants.T_GLOBAL) != 0 ? "Global " : "";
            t += (type & Constants.T_LOCAL) != 0 ? "Local " : "";
            t += (type & Constants.T_ONSTACK) != 0 ? "OnStack " : "NotOnStack ";
            t += (type & Constants.T_PARAM) != 0 ? "Param " : "";
            t += (type & Constants.T_RETURN) != 0 ? "Return " : "";
            t += (type & Constants.T_TEMP) != 0 ? "temp " : "";

            rv = rv + "Type:" + t;
            if (data != null)
                rv = rv + "Data:" + data;

            if (children != null)
            {
                foreach (var item in children)
                {
                    string s = "";
                    // Only IntValue and PtrValue children render; others print as one empty ">>"
                    // line.
                    if (item.Item2 is IntValue)
                        s = (item.Item2 as IntValue).pprint();
                    else if (item.Item2 is PtrValue)
                        s = (item.Item2 as PtrValue).pprint();

                    // Nested output is split per line and prefixed with ">>" so depth shows as
                    // repeated prefixes.
                    var lines = s.Split('\n');

                    foreach (var l in lines)
                    {
                        rv = rv + ">>" + l + "\n";
                    }



                }
            }

            return rv;
        }


        public string pprint()
        {
            return print(null);
        }

        internal bool isIntVal()
        {
            return this is IntValue;
        }

        internal IntValue asIntVal()
        {
            return this as IntValue;
        }

        internal bool isIrrelevantValue()
        {
            return this is IrrelevantValue;
        }

        internal IrrelevantValue asIrrelevantValue()
        {
            return this as IrrelevantValue;
        }

        internal bool isBoolValue()
        {
            return this is BoolValue;
        }

        internal BoolValue asBoolValue()
        {
            return this as BoolValue;
        }

        internal bool isPtrValue()
        {
            return this is PtrValue;
        }

        internal PtrValue asPtrValue()
        {
            return this as PtrValue ;
        }
    }


    /// <summary>
    /// Placeholder carrying a message for a value not modelled.
    /// </summary>
    public class IrrelevantValue : Value
    {
        private string msg = "";
        public IrrelevantValue(string msg)
        {
            this.msg = msg;
        }

        public override string ToString()
        {
            return "IrrelevantValue:" + msg;
        }

        public string getMsg()
        {
            return msg;
        }
    }
}
