using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Boogie;
namespace TraceDebugger
{
    /// <summary>
    /// Symbol table built from a Boogie program whose implementations carry metadata in assert
    /// attributes: "globaldecls" lists globals, "structdecl" lists struct layouts, and every other
    /// implementation is a procedure.
    /// </summary>
    public class SymbolTable
    {

        private List<VarDecl> globals = new List<VarDecl>();
        private List<StructDS> types = new List<StructDS>();
        private List<ProcDS> procs = new List<ProcDS>();

        public SymbolTable(string filename)
        {

            Util.GrandPrint("Setting up Symbol Table");
            // Boogie's parser and types read the global CommandLineOptions, so they are installed
            // before parsing.
            CommandLineOptions.Install(new CommandLineOptions());
            CommandLineOptions.Clo.DoModSetAnalysis = true;

            Program program;
            // The parse result is not checked; a failed parse leaves program unusable for visit.
            Parser.Parse(filename, new List<string>(), out program);

            visit(program);

        }

        public StructDS lookupType(string typeName)
        {
            foreach (StructDS st in types)
                if (st.name.Equals(typeName))
                    return st;

            return null;
        }

        private VarDecl lookupGlobals(string name)
        {
            foreach (VarDecl varDecl in globals)
            {
                if (varDecl.name.Equals(name))
                    return varDecl;
            }
            return null;
        }

        /// <summary>
        /// Every command is cast to AssertCmd; a command of another kind yields null and its
        /// Attributes access throws.
        /// </summary>
        private void visit(Program program)
        {
            var it = from x in program.TopLevelDeclarations
                     where x is Implementation
                     select x as Implementation;

            foreach (Implementation imp in it)
            {
                bool isGlobals = imp.Name.Equals("globaldecls");
                bool isStructs = imp.Name.Equals("structdecl");
                // nextProc marks the first command of an implementation: for structdecl it creates
                // the struct, for a procedure it creates the ProcDS.
                bool nextProc = true;
                bool isProcIR = false;

                StructDS currStruct = null;
                ProcDS procIR = null;
                foreach (Block blk in imp.Blocks)
                {
                    foreach (Cmd cmd in blk.Cmds)
                    {
                        var acmd = cmd as AssertCmd;

                        if (isGlobals)
                        {
                            globals.Add(new VarDecl(acmd.Attributes, Constants.T_GLOBAL));

                        }
                        else if (isStructs && nextProc)
                        {
                            currStruct = new StructDS(QKeyValue.FindStringAttribute(acmd.Attributes, "structname"));
                            types.Add(currStruct);
                            nextProc = false;
                        }
                        else if (isStructs)
                        {
                            currStruct.addField(QKeyValue.FindStringAttribute(acmd.Attributes, "vartype"),
                                                QKeyValue.FindStringAttribute(acmd.Attributes, "varname"),
                                                QKeyValue.FindIntAttribute(acmd.Attributes, "actualOffset", -1));

                        }
                        else if (nextProc)
                        {
                            procIR = new ProcDS(imp.Name);
                            procs.Add(procIR);
                            nextProc = false;
                            isProcIR = true;
                        }



                        if(isProcIR)
                        {
                            procIR.addStmt(acmd.Attributes);
                            procIR.addVar(acmd.Attributes);
                        }
                      
                    }
                }


            }

        }

        /// <summary>
        /// Writes types, then globals, then procedures, each in insertion order.
        /// </summary>
        public void emit(string filename)
        {
            StreamWriter outfile = new StreamWriter(filename);

            outfile.WriteLine("==========SYMBOL TABLE FROM TRACE DEBUGGER===========");
            outfile.WriteLine("***********Types**********");
           foreach (StructDS t in types)
                outfile.WriteLine(t.ToString());
                

            outfile.WriteLine("***********Globals**********");
            foreach (VarDecl varDecl in globals)
                outfile.WriteLine(varDecl.ToString());

            outfile.WriteLine("***********Procedures**********");
            foreach(ProcDS proc in procs)
                outfile.WriteLine(proc.ToString());

            outfile.Flush();
            outfile.Close();



        }

        /// <summary>
        /// Returns the first procedure covering the point; if several cover it, earlier
        /// implementations win, and the result is null if none does.
        /// </summary>
        internal ProcDS findScope(string filename, int linenum)
        {
            ProcDS rv = null;

            foreach(ProcDS proc in procs)
            {
                if(proc.contains(new Point(filename, linenum)))
                {
                    rv = proc;
                    break;
                    
                }
            }

            return rv;
        }

        /// <summary>
        /// Locals shadow globals; a point no procedure covers returns null without searching
        /// globals.
        /// </summary>
        public VarDecl findVar(string varName, string filename, int linenum)
        {
            VarDecl rv = null;

            var scope = findScope(filename, linenum);

            if(scope == null)
            {
                Console.WriteLine("Invalid scope! varname:{0} filename:{1} linenum:{2}", varName, filename, linenum);
                return null;
            }

            rv = scope.lookupVar(varName);



            if(rv == null)
            {
                //search in global
                rv = lookupGlobals(varName);

            }

            return rv;

        }
    }




}
