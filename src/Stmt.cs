namespace TraceDebugger
{
    /// <summary>
    /// Base for trace statements; the is/as helpers let callers branch without casts, and the as
    /// forms return null on a mismatch.
    /// </summary>
    public abstract class Stmt
    {
        public override string ToString()
        {
            return "Stmt:Please overide";
        }

        public bool isAssignStmt()
        {
            return this is AssignStmt;
        }

        public AssignStmt asAssignStmt()
        {
            return this as AssignStmt;
        }

        public bool isAssumeStmt()
        {
            return this is AssumeStmt;
        }

        public AssumeStmt asAssumeStmt()
        {
            return this as AssumeStmt;
        }

        public bool isAssertStmt()
        {
            return this is AssertStmt;
        }

        public AssertStmt asAssertStmt()
        {
            return this as AssertStmt;
        }
    }

    /// <summary>
    /// Records an assignment as its left and right expressions.
    /// </summary>
    public class AssignStmt : Stmt
    {

        private Expr lhs;
        private Expr rhs;

        public AssignStmt(Expr lhs, Expr rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public override string ToString()
        {
            return lhs + ":=" + rhs.ToString();
        }


        internal Expr getRhs()
        {
            return this.rhs;
        }

        internal Expr getLhs()
        {
            return this.lhs;
        }
    }

    /// <summary>
    /// Holds the condition of an assume command.
    /// </summary>
    public class AssumeStmt : Stmt
    {
        private Expr e;

        public AssumeStmt(Expr e)
        {
            this.e = e;
        }

        public override string ToString()
        {
            return "assume (" + e.ToString() + ")";
        }


        internal Expr getExpr()
        {
            return this.e;
        }
    }

    /// <summary>
    /// Holds the condition of an assert command.
    /// </summary>
    public class AssertStmt : Stmt
    {

        private Expr e;

        public AssertStmt(Expr e)
        {
            this.e = e;
        }

        public override string ToString()
        {
            return "assert  (" + e.ToString() + ")";
        }

        internal Expr getExpr()
        {
            return this.e;
        }
    }
}
