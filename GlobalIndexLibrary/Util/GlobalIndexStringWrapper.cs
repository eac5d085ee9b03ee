namespace GlobalIndex.Library.Util
{
    /// <summary>
    /// A search text as the client sent it; Value may be null.
    /// </summary>
    public class GlobalIndexStringWrapper
    {
        public GlobalIndexStringWrapper(string p_value)
        {
            Value = p_value;
        }

        public string Value { get; }
    }
}
