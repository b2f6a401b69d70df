namespace TraceDebugger
{
    /// <summary>
    /// Pointer value; an int or pointer target replaces the Memaddr text with the target's
    /// rendering, so the address shows only for other targets.
    /// </summary>
    public class PtrValue : Value
    {
        public  Value data;
        public PtrValue(Value data, int memaddr)
        {
            this.data = data;
            this.memaddr = memaddr;
            type = Constants.V_PTR;
        }

        public string pprint()
        {
            string s = "Memaddr:" + memaddr.ToString() +"\n";
            if (data is PtrValue)
                s = (data as PtrValue).pprint();

            if (data is IntValue)
                s = (data as IntValue).pprint();

            return print(s);
        }

        public override string ToString()
        {
            return pprint();
        }
    }
}
