/*
 * Groups point effects into an ordered transaction; each effect pairs an index number with a
 * statement and carries a validity flag. Effects start valid and can be switched off and on again,
 * and the transaction keeps them in insertion order.
 */
using System.Collections.Generic;


namespace TraceDebugger
{
    public class PointEffect
    {
        bool valid;
        int indexnum;
        Stmt stmt;

        public PointEffect(int indexnum, Stmt stmt)
        {
            this.indexnum = indexnum;
            this.stmt = stmt;
            this.valid = true;
        }

        public override string ToString()
        {
            return indexnum.ToString() + "--->" + stmt.ToString();
        }

        public int getIndexNum()
        {
            return indexnum;
        }
        public Stmt getStmt()
        {
            return stmt;
        }
        public void setInvalid()
        {
            this.valid = false;
        }
        public bool isValid()
        {
            return this.valid;
        }

        internal void setValid()
        {
            this.valid = true;
        }
    }

    public class InstrumentationTransaction
    {
        List<PointEffect> PointEffects;
        public InstrumentationTransaction()
        {
            this.PointEffects = new List<PointEffect>();
        }

        public void AddEffect(PointEffect eff)
        {
            this.PointEffects.Add(eff);
        }

        /// <summary>
        /// Returns the stored list itself, so adding or removing items through it changes this
        /// transaction.
        /// </summary>
        internal List<PointEffect> getPointEffects()
        {
            return (this.PointEffects);
        }

        /// <summary>
        /// One effect per line as index---&gt;statement, each ending in a newline; an empty
        /// transaction gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            foreach (var pe in PointEffects)
            {
                ret = ret + pe.ToString() + "\n";
            }
            return(ret);
        }
    }
}
