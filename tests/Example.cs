using System;
using System.IO;
using TraceDebugger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TraceDebugger.Tests
{
    /// <summary>
    /// The debugger started on examples/ as the program starts it, shared by the tests that only
    /// read it; Instrumented folders go to a fresh temporary folder.
    /// </summary>
    static class Example
    {
        public static readonly string Dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples"));
        public static readonly string Program = Path.Combine(Dir, "example.bpl");
        public static readonly string DebugInfo = Path.Combine(Dir, "example.dbg.bpl");
        static Debugger debugger;

        public static Debugger Debugger
        {
            get
            {
                if (debugger == null)
                {
                    var work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(work);
                    Directory.SetCurrentDirectory(work);
                    debugger = new Debugger(Program, DebugInfo);
                }
                Debugger.bplFileName = Program;
                Debugger.vLevel = 1;
                return debugger;
            }
        }

        /// <summary>
        /// What the action writes to the console.
        /// </summary>
        public static string Output(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return text.ToString();
        }

        /// <summary>
        /// The first state of a trace index, where print evaluates.
        /// </summary>
        public static int StateOf(int index)
        {
            return Debugger.memdump.index[index][0];
        }
    }
}
