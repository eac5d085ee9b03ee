// Stand-in for the maker's common library collections (Fenlalio.CommonLibrary.Collections).
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Collections
{
    public class CustomList<T> : List<T>
    {
        public CustomList() { }
        public CustomList(int p_capacity) : base(p_capacity) { }
        public CustomList(IEnumerable<T> p_items) : base(p_items) { }

        public List<T> Items => this;
    }

    public class StringListDataRecord : CustomList<string>
    {
        public StringListDataRecord() { }
        public StringListDataRecord(IEnumerable<string> p_items) : base(p_items) { }
    }

    /// <summary>
    /// Log entry id to state number.
    /// </summary>
    public class LongIntPairDataRecord : Dictionary<long, int> { }
}
