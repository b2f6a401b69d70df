using System;
using System.Collections.Generic;
using Microsoft.Boogie;
using System.Numerics;

namespace TraceDebugger
{
    /// <summary>
    /// Per-procedure scope entry: the locals declared by its annotated asserts and the source
    /// points its commands cover, used to resolve which procedure a file and line belong to.
    /// </summary>
    class ProcDS
    {
        public List<VarDecl> locals { get; private set; }


        public string returnType;
        public string returnVar;
        public string name;
        private List<Point> stmts = new List<Point>();

        public ProcDS(string name)
        {
            this.name = name;
            locals = new List<VarDecl>();
            
        }

        public ProcDS(string name, string returnType, string returnVar)
        {
            this.name = name;
            this.returnType = returnType;
            this.returnVar = returnVar;
            locals = new List<VarDecl>();
            
        }

        /// <summary>
        /// Parameters are the subset of locals whose attribute mask carries T_PARAM; order follows
        /// declaration order in the annotations.
        /// </summary>
        public List<VarDecl> methodParams()
        {

            return locals.FindAll(x => x.isMethodParam());

        }

        /// <summary>
        /// Only asserts carrying a "vartype" attribute declare a variable; every other command is
        /// skipped so coverage-only asserts add no locals.
        /// </summary>
        public  void addVar(QKeyValue attr)
        {
            if (QKeyValue.FindStringAttribute(attr, "vartype") == null)
                return;

            // Locals start with T_LOCAL and the constructor may add T_ONSTACK, T_PARAM or T_TEMP
            // from the attributes.
            VarDecl d = new VarDecl(attr,Constants.T_LOCAL);
            locals.Add(d);
           
        }

        /// <summary>
        /// Commands without a "sourcefile" attribute record no coverage; a missing "sourceline" is
        /// stored as -1.
        /// </summary>
        public void addStmt(QKeyValue attr)
        {
            if (QKeyValue.FindStringAttribute(attr, "sourcefile") == null)
                return;

            Point d = new Point(QKeyValue.FindStringAttribute(attr, "sourcefile"),
                                QKeyValue.FindIntAttribute(attr, "sourceline", -1));
            stmts.Add(d);
           
        }


        /// <summary>
        /// Linear scan; duplicate points may be stored, which only costs time.
        /// </summary>
        public bool contains(Point query)
        {
            foreach (Point stmt in stmts)
                if (stmt.isEqual(query))
                    return true;

            return false;
        }

        /// <summary>
        /// First match wins, so a repeated local name shadows later ones.
        /// </summary>
        public VarDecl lookupVar(string name)
        {
            foreach (VarDecl varDecl in locals)
            {
                if (varDecl.name.Equals(name))
                    return varDecl;
            }
            return null;
        }

        public override string ToString()
        {
            string x = "";
            x = x + "Name: " + name + "\n";

            x = x + "Locals: \n";
            foreach (var a in locals)
                x = x + "\t" + a.ToString() + "\n";

            x = x + "Coverage: \n";
            foreach (var p in stmts)
                x = x + "\t" + p.ToString() + "\n";

            return x;
        }

       
    }
}
