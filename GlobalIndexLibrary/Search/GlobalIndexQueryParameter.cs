using System.Collections.Generic;
using Fenlalio.CommonLibrary.Collections;
using GlobalIndex.Library.Util;

namespace GlobalIndex.Library.Search
{
    /// <summary>
    /// The value of a mode is the search type token that a document must carry.
    /// </summary>
    public enum GlobalIndexSearchMode
    {
        Single = 1
    }

    public class GlobalIndexQueryParameter
    {
        public GlobalIndexStringWrapper AllWords2Search { get; set; }
        public GlobalIndexStringWrapper ExactPhrase2Search { get; set; }
        public GlobalIndexStringWrapper OneOrMoreWords2Search { get; set; }
        public GlobalIndexStringWrapper WordsToExclude2Search { get; set; }
        public GlobalIndexStringWrapper CompanyCode { get; set; }
        public GlobalIndexStringWrapper UserCode { get; set; }

        /// <summary>
        /// Whitespace-separated markets; a document must share at least one.
        /// </summary>
        public string Markets { get; set; }

        /// <summary>
        /// Whitespace-separated scopes; a document must share at least one.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// The window of results, zero-based: from StartIdx (inclusive) to EndIdx (exclusive).
        /// </summary>
        public int StartIdx { get; set; }
        public int EndIdx { get; set; }
    }

    public class ManagementIndexSearch
    {
        public string AllWords2Search { get; set; }
        public string ExactPhrase2Search { get; set; }
        public string OneOrMoreWords2Search { get; set; }
        public string WordsToExclude2Search { get; set; }
        public string CompanyCode { get; set; }
        public string UserCode { get; set; }
        public CustomList<string> Scope { get; set; }
    }

    public class ManagementConsoleSearch
    {
        public CustomList<string> Scope { get; set; }
        public CustomList<long> NIEIds { get; set; }
    }

    public class GlobalIndexSearchResult
    {
        /// <summary>
        /// Every hit, not only those in the window.
        /// </summary>
        public int TotalResults { get; set; }
        public List<GlobalIndexSearchResultItem> Results { get; set; }
    }

    public class GlobalIndexSearchResultItem
    {
        public string NieId { get; set; }
        public string NieClassName { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string CreationDate { get; set; }
        public string State { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public string SystemId { get; set; }
        public string UserResponsible { get; set; }
        public float Score { get; set; }
    }
}
