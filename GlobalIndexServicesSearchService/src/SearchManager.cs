using GlobalIndex.Library.Search;
using Fenlalio.CommonLibrary.Collections;
namespace GlobalIndex.Services.SearchService.Host
{
    /// <summary>
    /// Manager class to handle all the global search requests.
    /// </summary>
    public class SearchManager
    {
        /// <summary>
        /// Singleton instance for the search manager
        /// </summary>
        private static SearchManager _manager;

        /// <summary>
        /// Instance for the search manager
        /// </summary>
        public static SearchManager Manager
        {
            get
            {
                // Created on first read and reused afterwards; the manager holds no fields, so
                // this instance only serves as the source of searchers.
                if (_manager == null)
                    _manager = new SearchManager();

                return _manager;
            }
        }

        /// <summary>
        /// Default private constructor of the SearchManager
        /// </summary>
        private SearchManager()
        {
           
        }
        
        /// <summary>
        /// Return an index searcher to perform global seach requests.
        /// </summary>
        /// <returns>a GlobalIndexSearcher instance</returns>
        public GlobalIndexSearcher GetIndexSearcher()
        {
            // Every call makes a new searcher, so the caller owns it and must Close it when done.
            return new GlobalIndexSearcher(true);
        }        
    }
}
