using GlobalIndex.Services.SearchService.Contracts;
using System;
using System.Collections.Generic;
using GlobalIndex.Library.Search;
using Fenlalio.CommonLibrary.Collections;

namespace GlobalIndex.Services.SearchService.Host
{
    /// <summary>
    /// WCF service that publishes the Global Search contract to all applications. 
    /// </summary>
    public class GlobalIndexSearchService : IGlobalIndexSearchService
    {
        /// <summary>
        /// Performs a global search across several heterogeneous data from several applications
        /// </summary>
        /// <param name="parameter">parameter with the search input</param>
        /// <returns>The set of search results</returns>
        public GlobalIndexSearchResultDataContract Search(GlobalIndex.Services.SearchService.Contracts.GlobalIndexSearchParameterDataContract parameter)
        {
            // Checked here because Transform returns null for a null contract rather than
            // throwing.
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            GlobalIndexQueryParameter queryParam = GlobalIndexTransforms.Transform(parameter);

            SearchManager manager = SearchManager.Manager;
            // A fresh searcher per request; it is closed once the search returns or throws, and
            // before the result is converted.
            GlobalIndexSearcher searcher = manager.GetIndexSearcher();
            GlobalIndexSearchResult result;
            try
            {
                result = searcher.Search(queryParam, GlobalIndexSearchMode.Single); 
            }
            finally
            {
                searcher.Close();
            }

            // A null search result gives a null data contract, and an empty result list gives null
            // MatchingResults.
            GlobalIndexSearchResultDataContract resultDataContract = GlobalIndexTransforms.Transform(result);
            return resultDataContract;
        }

        /// <summary>
        /// Performs a management search based on the configured indexes with the specified indixed fields. 
        /// </summary>
        /// <param name="p_request">The client search request</param>
        /// <returns>The response containing the list of the matching entity Ids</returns>
        public ManagementGlobalSearchResponseMessage ManagementSearch(ManagementGlobalSearchRequestMessage p_request)
        {
            ManagementGlobalSearchResponseMessage response = new ManagementGlobalSearchResponseMessage();
            if (p_request == null)
                throw new ArgumentNullException("p_request");

            // Never null here, since p_request was checked above and Transform only returns null
            // for null input.
            ManagementIndexSearch managementIndexSearch = GlobalIndexTransforms.Transform(p_request);

            SearchManager manager = SearchManager.Manager;
            GlobalIndexSearcher searcher = manager.GetIndexSearcher();
            IEnumerable<string> matchingIds;
            try
            {
                matchingIds = searcher.ManagementSearch(managementIndexSearch);
            }
            finally
            {
                searcher.Close();
            }

            // A null answer from the searcher becomes an empty list, so clients always receive a
            // non-null Ids.
            if (matchingIds == null)
                response.Ids = new CustomList<string>();
            else
                response.Ids = new CustomList<string>(matchingIds);

            return response;
        }

        /// <summary>
        /// Performs a management console search for the items that are not indexed.
        /// </summary>
        /// <param name="p_request">The client search request</param>
        /// <returns>The response containing the list of the matching entity Ids</returns>
        public ManagementConsoleSearchResponseMessage ManagementConsoleSearch(ManagementConsoleSearchRequestMessage p_request)
        {
            ManagementConsoleSearchResponseMessage response = new ManagementConsoleSearchResponseMessage();
            if (p_request == null)
                throw new ArgumentNullException("p_request");

            // Scope and NIEIds in the converted search are never null, even when the request omits
            // them.
            ManagementConsoleSearch managementCSearch = GlobalIndexTransforms.Transform(p_request);

            SearchManager manager = SearchManager.Manager;
            GlobalIndexSearcher searcher = manager.GetIndexSearcher();
            IEnumerable<string> matchingIds;
            try
            {
                matchingIds = searcher.ManagementConsoleGetItemsNotIndexedSearch(managementCSearch);
            }
            finally
            {
                searcher.Close();
            }

            // Same rule as ManagementSearch: null ids map to an empty list.
            if (matchingIds == null)
                response.Ids = new CustomList<string>();
            else
                response.Ids = new CustomList<string>(matchingIds);

            return response;
        }
    }
}
