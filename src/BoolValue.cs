namespace TraceDebugger
{
    /// <summary>
    /// Also tagged V_INT, so by type alone a bool cannot be told from an int.
    /// </summary>
    public class BoolValue : Value
    {
        public bool data;
        public BoolValue(bool data)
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
