using Microsoft.Boogie;
using System.Numerics;

namespace TraceDebugger
{
    /// <summary>
    /// Declared variable with a name, a type string and a T_ flag mask.
    /// </summary>
    public class VarDecl
    {
        public string name;
        int attributes;
        public string type;

        public VarDecl(string name, string type, int attributes)
        {
            this.name = name;
            this.type = type;
            this.attributes = attributes;
        }

        /// <summary>
        /// Removes the last character, meant for a trailing "*"; it never checks for one and throws
        /// on an empty type.
        /// </summary>
        public void derefType()
        {
            this.type = type.Substring(0, type.Length - 1);
        }

        public void refType()
        {
            this.type = type + "*";
        }
        public bool isMethodParam()
        {
            return (attributes & Constants.T_PARAM) != 0;
        }

        public bool isLocal()
        {
            return (attributes & Constants.T_LOCAL) != 0;
        }

        public bool isGlobal()
        {
            return (attributes & Constants.T_GLOBAL) != 0;
        }

        public bool isTemp()
        {
            return (attributes & Constants.T_TEMP) != 0;
        }

        public bool isReturn()
        {
            return (attributes & Constants.T_RETURN) != 0;
        }

        public bool isOnStack()
        {
            return (attributes & Constants.T_ONSTACK) != 0;
        }

        /// <summary>
        /// Variables are on stack unless "NotOnStack" is set. A parameter returns early, so it
        /// never gets T_TEMP even if "tempVar" is set.
        /// </summary>
        public VarDecl(QKeyValue attr, int initAttributes)
        {
            this.attributes = initAttributes;

            name = QKeyValue.FindStringAttribute(attr, "varname");
            type = QKeyValue.FindStringAttribute(attr, "vartype");
            if (!QKeyValue.FindBoolAttribute(attr, "NotOnStack"))
                attributes |= Constants.T_ONSTACK;

            if (QKeyValue.FindBoolAttribute(attr, "paramVar"))
            {
                attributes |= Constants.T_PARAM;
                return;
            }

            if (QKeyValue.FindBoolAttribute(attr, "tempVar"))
                attributes |= Constants.T_TEMP;

            return;
        }

        public override string ToString()
        {
            return type + " " + name;
        }

        internal string  getStructType()
        {
            return Constants.getStructType(type);
        }

        internal bool isPointerType()
        {
            return Constants.isPointerType(type);
        }



    }
}
