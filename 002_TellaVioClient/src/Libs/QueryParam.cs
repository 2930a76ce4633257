namespace TellaVio.Client.Libs
{
    /// <summary>
    /// One query-string parameter of a request. A null value leaves the parameter out.
    /// </summary>
    public class QueryParam
    {
        public string Name { get; }
        public object Value { get; }

        public QueryParam(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
