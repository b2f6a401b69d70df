using System;

namespace TraceDebugger
{
    /// <summary>
    /// Console helpers; Print writes only when Debugger.vLevel is at least the required level.
    /// </summary>
    public static class Util
    {
        public static void Print(int ReqdVerboseLevel, string str)
        {
            if (Debugger.vLevel >= ReqdVerboseLevel)
                Console.Write(str);
        }

        public static void PrintLine(int ReqdVerboseLevel, string str)
        {
            Print(ReqdVerboseLevel, str + "\n");
        }

        public static void GrandPrint(string str)
        {
            Console.WriteLine("=================================");
            Console.WriteLine(str);
            Console.WriteLine("=================================");
        }
    }
}
