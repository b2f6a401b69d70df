using System;

namespace TraceDebugger
{
    public static class Constants
    {
        public const int T_PARAM = 1;
        public const int T_LOCAL = 2;
        public const int T_GLOBAL = 4;
        public const int T_TEMP = 8;
        public const int T_RETURN = 16;
        public const int T_ONSTACK = 32;

        public const int V_INT = 1;
        public const int V_STRING = 2;
        public const int V_FLOAT = 3;
        public const int V_PTR = 4;

        public const string IntType = "int";
        public const string VoidType = "void";

        /// <summary>
        /// Drops seven characters, the "struct" prefix plus one separator: "struct node" gives
        /// "node". A type starting with "struct" but shorter than seven characters throws.
        /// </summary>
        public static string getStructType(string type)
        {
            if (type.StartsWith("struct"))
                return type.Substring(7);
            else
                return null;
        }

        public static bool isPointerType(string type)
        {
            return type.EndsWith("*");
        }
    }
}
