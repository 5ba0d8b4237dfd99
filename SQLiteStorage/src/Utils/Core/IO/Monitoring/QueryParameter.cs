namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// A column name and the value written into it.
    /// </summary>
    public class QueryParameter
    {
        public QueryParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
