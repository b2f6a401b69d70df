/*
 * Defines the small expression tree that boogie2expr builds and the debugger evaluates: constants,
 * variables, field access, dereference, address-of, negation and binary operators. Each node keeps
 * its operands in private fields set once by the constructor and read through getters. ToString
 * gives infix text with parentheses only around the operand of Not, Star and Addr, so nested
 * binary grouping is lost: And(Or(a,b),c) and Or(a,And(b,c)) both print a||b&&c. Only Var
 * overrides equality; all other nodes compare by reference.
 */
using System;
namespace TraceDebugger
{
    /// <summary>
    /// Declares no operations, so code that uses a node has to test its concrete type to reach the
    /// getters.
    /// </summary>
    public abstract class Expr
    {
        protected Expr()
        {
        }
    }

    /// <summary>
    /// Holds a 32-bit integer; boogie2expr fills it from a Boogie integer literal.
    /// </summary>
    public class IntConst : Expr
    {
        private int val;
        public IntConst(int val)
        {
            this.val = val;
        }
        public override string ToString()
        {
            return val.ToString();
        }

        public int getVal()
        {
            return (this.val);
        }
    }

    /// <summary>
    /// Boolean constant; ToString goes through bool.ToString and so prints True or False.
    /// </summary>
    public class BoolConst : Expr
    {
        private bool val;
        public BoolConst(bool val)
        {
            this.val = val;
        }
        public override string ToString()
        {
            return val.ToString();
        }
        public bool getVal()
        {
            return this.val;
        }
    }

    /// <summary>
    /// Refers to a variable by name only; boogie2expr uses the Boogie declaration name.
    /// </summary>
    public class Var : Expr
    {
        private string varname;
        public Var(string varname)
        {
            this.varname = varname;
        }
        public string getName()
        {
            return varname;
        }

        public override string ToString()
        {
            return getName();
        }

        /// <summary>
        /// Two Vars are equal when their names match under ordinal comparison; anything that is not
        /// a Var, null included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var bvar = obj as Var;
            if (bvar == null)
            {
                return false;
            }
            return (string.Equals(varname, bvar.varname));
        }

        /// <summary>
        /// GetHashCode uses the name, so equal Vars hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // A null name hashes to 0, and string.Equals treats two null names as equal, so the
            // two methods agree.
            return varname == null ? 0 : varname.GetHashCode();
        }

    }
    /// <summary>
    /// Equality test printed with ==; boogie2expr also wraps it in Not to express inequality.
    /// </summary>
    public class EqEq : Expr
    {
        private Expr e1;
        private Expr e2;
        public EqEq(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "==" + e2.ToString();
        }

        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);        
        }
    }

    /// <summary>
    /// Ge, Le, Lt and Gt share one shape with the left operand first, so Ge(a,b) stands for a &gt;=
    /// b.
    /// </summary>
    public class Ge : Expr
    {
        private Expr e1;
        private Expr e2;
        public Ge(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + ">=" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }

    public class Le : Expr
    {
        private Expr e1;
        private Expr e2;
        public Le(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "<=" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }

    public class Lt : Expr
    {
        private Expr e1;
        private Expr e2;
        public Lt(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "<" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    public class Gt : Expr
    {
        private Expr e1;
        private Expr e2;
        public Gt(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + ">" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    /// <summary>
    /// Field access printed as parent.field; the field is a bare string, not an expression.
    /// </summary>
    public class Dot : Expr
    {
        private Expr parent;
        private string field;

        public Dot(Expr parent, string field)
        {
            this.parent = parent;
            this.field = field;
        }
        public Expr getParent()
        {
            return (this.parent);
        }
        public string getField()
        {
            return field;
        }

        public override string ToString()
        {
            return parent.ToString() + "." + field;
        }

    }
    /// <summary>
    /// Dereference printed as *(e); boogie2expr builds none of these.
    /// </summary>
    public class Star : Expr
    {
        private Expr e;
        public Star(Expr e)
        {
            this.e = e;
        }
        public Expr getExpr()
        {
            return (this.e);
        }
        public override string ToString()
        {
            return "*(" + e.ToString() + ")";
        }
        
    }
    public class Not : Expr
    {
        private Expr e;
        public Not(Expr e)
        {
            this.e = e;
        }
        public override string ToString()
        {
            return "!(" + e.ToString() + ")";
        }
        public Expr getExpr()
        {
            return (this.e);
        }
    }
    /// <summary>
    /// Address-of printed as &amp;(e); boogie2expr builds none of these.
    /// </summary>
    public class Addr : Expr
    {
        private Expr e;
        public Addr(Expr e)
        {
            this.e = e;
        }
        public Expr getExpr()
        {
            return e;
        }
        public override string ToString()
        {
            return "&(" + e.ToString() + ")";
        }
    }
    public class Or : Expr
    {
        private Expr e1;
        private Expr e2;
        public Or(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "||" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    public class And : Expr
    {
        private Expr e1;
        private Expr e2;
        public And(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "&&" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    public class Add : Expr
    {
        private Expr e1;
        private Expr e2;
        public Add(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "+" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    /// <summary>
    /// Subtraction node; boogie2expr never builds it, because Boogie subtraction has no case there
    /// and raises NotCopyPropagation.
    /// </summary>
    public class Sub : Expr
    {
        private Expr e1;
        private Expr e2;
        public Sub(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "-" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    /// <summary>
    /// Multiplication node, built by boogie2expr from Boogie's Mul operator.
    /// </summary>
    public class Mult : Expr
    {
        private Expr e1;
        private Expr e2;
        public Mult(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "*" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
    /// <summary>
    /// Division node, built by boogie2expr from Boogie's Div operator and printed with /.
    /// </summary>
    public class Div : Expr
    {
        private Expr e1;
        private Expr e2;
        public Div(Expr e1, Expr e2)
        {
            this.e1 = e1;
            this.e2 = e2;
        }
        public override string ToString()
        {
            return e1.ToString() + "/" + e2.ToString();
        }
        public Expr getLhs()
        {
            return (this.e1);
        }
        public Expr getRhs()
        {
            return (this.e2);
        }
    }
}
