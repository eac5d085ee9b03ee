using System;

namespace GlobalIndex.Library.Exceptions
{
    public class GlobalIndexException : Exception
    {
        public GlobalIndexException(string p_message) : base(p_message) { }
    }

    /// <summary>
    /// Derives from GlobalIndexException, so handlers for that type also catch it.
    /// </summary>
    public class ToDoException : GlobalIndexException
    {
        public ToDoException(string p_message) : base(p_message) { }
    }
}
