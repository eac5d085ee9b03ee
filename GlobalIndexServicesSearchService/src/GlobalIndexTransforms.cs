/*
 * Converts between the WCF data contracts exchanged with clients and the domain objects of the
 * search library, in both directions: request contracts become query or management search objects,
 * and search results become result contracts. Each single-argument Transform returns null for a
 * null input; otherwise it creates the target and copies fields, directly or through a
 * two-argument overload that fills an existing object. Result lists are converted item by item,
 * and a null or empty list yields null rather than an empty list. Scope and id collections of
 * management requests are copied element by element into fresh CustomList instances, which stay
 * empty when the request collection is null.
 */
using GlobalIndex.Library.Search;
using GlobalIndex.Library.Util;
using GlobalIndex.Services.SearchService.Contracts;
using Fenlalio.CommonLibrary.Collections;
using System.Collections.Generic;

namespace GlobalIndex.Services.SearchService.Host
{
    /// <summary>
    /// Class that contains transformational methods links the Global Search
    /// Domain Object and the corresponding Global Search WCF Data Contracts
    /// </summary>
    public static class GlobalIndexTransforms
    {
        /// <summary>
        /// Transform a search parameter data contract into its corresponding domain object. 
        /// </summary>
        /// <param name="dc">A Global Search Parameter as a WCF data contract</param>
        /// <returns>The domain object</returns>
        public static GlobalIndexQueryParameter Transform(GlobalIndex.Services.SearchService.Contracts.GlobalIndexSearchParameterDataContract dc)
        {
            GlobalIndexQueryParameter model = null;

            if (dc != null)
            {
                model = new GlobalIndexQueryParameter();
                // The fill overload reads dc without its own null check, so the guard above is
                // what keeps a null contract from throwing here.
                Transform(model, dc);
            }
            return model;
        }

        /// <summary>
        /// Transform a search result item into its corresponding data contract. 
        /// </summary>
        /// <param name="model">A Global Search result Domain model</param>
        /// <returns>The data contract</returns>
        public static GlobalIndexSearchResultItemDataContract Transform(GlobalIndexSearchResultItem model)
        {
            GlobalIndexSearchResultItemDataContract dc = null;

            if (model != null)
            {
                dc = new GlobalIndexSearchResultItemDataContract();
                Transform(dc, model);
            }
            return dc;
        }

        /// <summary>
        /// Transform a search result into its corresponding data contract.
        /// </summary>
        /// <param name="model">A Global Search result Domain model</param>
        /// <returns>The data contract</returns>
        public static GlobalIndexSearchResultDataContract Transform(GlobalIndexSearchResult model)
        {
            GlobalIndexSearchResultDataContract dc = null;

            if (model != null)
            {
                dc = new GlobalIndexSearchResultDataContract();
                dc.TotalResults = model.TotalResults;
                // MatchingResults ends up null, not an empty list, when the model has no results,
                // so a caller must be ready for null even when TotalResults is set.
                dc.MatchingResults = Transform(model.Results);
            }
            return dc;
        }

        public static List<GlobalIndexSearchResultItemDataContract> Transform(List<GlobalIndexSearchResultItem> model)
        {
            List<GlobalIndexSearchResultItemDataContract> results = null;

            // Both a null list and a list with zero items return null; a list of three items
            // yields three contracts in the same order.
            if (model != null && model.Count > 0)
            {
                results = new List<GlobalIndexSearchResultItemDataContract>();
                GlobalIndexSearchResultItemDataContract resultItemData;
                foreach (GlobalIndexSearchResultItem resultItem in model)
                {
                    // A new contract is created for each item and filled in place by the
                    // two-argument overload.
                    resultItemData = new GlobalIndexSearchResultItemDataContract();
                    Transform(resultItemData, resultItem);
                    results.Add(resultItemData);
                }
            }
            return results;
        }
        /// <summary>
        /// Transforms data from data contract into the model
        /// </summary>
        /// <param name="model">The domain object to fill</param>
        /// <param name="dc">The source data contract</param>
        public static void Transform(GlobalIndexQueryParameter model, GlobalIndexSearchParameterDataContract dc)
        {
            // The text inputs are wrapped in GlobalIndexStringWrapper, while Markets and Scope are
            // assigned directly without wrapping.
            model.AllWords2Search = new GlobalIndexStringWrapper(dc.AllWords2Search);
            model.ExactPhrase2Search = new GlobalIndexStringWrapper(dc.ExactPhrase2Search);
            model.OneOrMoreWords2Search = new GlobalIndexStringWrapper(dc.OneOrMoreWords2Search);
            model.WordsToExclude2Search = new GlobalIndexStringWrapper(dc.WordsToExclude2Search);
            model.Markets = dc.Markets;
            model.Scope = dc.Scope;
            model.CompanyCode = new GlobalIndexStringWrapper(dc.CompanyCode);
            // The start and end indices are copied as given, with no range check in this method.
            model.StartIdx = dc.StartIdx;
            model.EndIdx = dc.EndIdx;
            model.UserCode = new GlobalIndexStringWrapper(dc.UserCode);
        }
        /// <summary>
        /// Transforma data from model into data contract
        /// </summary>
        /// <param name="dc">The data contract to fill</param>
        /// <param name="model">The source domain object</param>
        public static void Transform(GlobalIndexSearchResultItemDataContract dc, GlobalIndexSearchResultItem model)
        {
            // Plain field-by-field copy in which both arguments must be non-null; a field added to
            // either type is carried over only if it is listed here.
            dc.NieId = model.NieId;
            dc.Reference = model.Reference;
            dc.Description = model.Description;
            dc.CreationDate = model.CreationDate;
            dc.State = model.State;
            dc.Type = model.Type;
            dc.Package = model.Package;
            dc.Score = model.Score;
            dc.NieClassName = model.NieClassName;
            dc.SystemId = model.SystemId;
            dc.UserResponsible = model.UserResponsible;
        }

        public static ManagementIndexSearch Transform(ManagementGlobalSearchRequestMessage p_request)
        {
            // A null request gives null; the service itself throws ArgumentNullException before it
            // would ever pass null here.
            ManagementIndexSearch managementIndexSearch = null;
            if (p_request != null)
                managementIndexSearch = TransformInternal(p_request);
            
            return managementIndexSearch;
        }

        private static ManagementIndexSearch TransformInternal(ManagementGlobalSearchRequestMessage p_request)
        {
            ManagementIndexSearch managementIndexSearch = new ManagementIndexSearch();

            // Scope is always a new list, empty at worst, so consumers of the search object need
            // no null check.
            managementIndexSearch.Scope = new CustomList<string>();
            
            // The text fields are copied as plain strings here, unlike the query parameter path,
            // which wraps each one.
            managementIndexSearch.AllWords2Search = p_request.AllWords2Search;
            managementIndexSearch.ExactPhrase2Search = p_request.ExactPhrase2Search;
            managementIndexSearch.OneOrMoreWords2Search = p_request.OneOrMoreWords2Search;
            managementIndexSearch.WordsToExclude2Search = p_request.WordsToExclude2Search;
            managementIndexSearch.CompanyCode = p_request.CompanyCode;
            managementIndexSearch.UserCode = p_request.UserCode;

            // The request's Scope is copied element by element, so later changes to the request
            // list do not reach the search object; for example, a scope of "A" and "B" gives a
            // Scope holding A then B, and a null scope leaves it empty.
            if (p_request.Scope != null)
            {
                foreach (string scopeValue in p_request.Scope)
                {
                    managementIndexSearch.Scope.Add(scopeValue);
                }
            }

            return managementIndexSearch;
        }

        public static ManagementConsoleSearch Transform(ManagementConsoleSearchRequestMessage p_request)
        {
            ManagementConsoleSearch managementCSearch = null;
            if (p_request != null)
                managementCSearch = TransformInternal(p_request);

            return managementCSearch;
        }

        private static ManagementConsoleSearch TransformInternal(ManagementConsoleSearchRequestMessage p_request)
        {
            // Only Scope and NIEIds are carried over for the console search; no word, company or
            // user filters are set.
            ManagementConsoleSearch managementCSearch = new ManagementConsoleSearch();

            managementCSearch.Scope = new CustomList<string>();
            // NIEIds is likewise always non-null and is filled in request order; a null request
            // list leaves it empty.
            managementCSearch.NIEIds = new CustomList<long>();

            if (p_request.Scope != null)
            {
                foreach (string scopeValue in p_request.Scope)
                {
                    managementCSearch.Scope.Add(scopeValue);
                }
            }

            if (p_request.NIEIds != null)
            {
                foreach (long nieId in p_request.NIEIds)
                {
                    managementCSearch.NIEIds.Add(nieId);
                }
            }

            return managementCSearch;
        }
    }
}
