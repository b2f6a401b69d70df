namespace TraceDebugger
{
    /// <summary>
    /// Integer value; type is set to V_INT, which print decodes as T_ flags, V_INT and T_PARAM both
    /// being 1.
    /// </summary>
    public class IntValue : Value
    {
        public int data;
        public IntValue(int data)
        {
            this.data = data;
            type = Constants.V_INT;
        }

        public string pprint()
        {
            return print(data.ToString());
        }

        public override string ToString()
        {
            return pprint();
        }
    }
}
