/*
 * Tests the search service on three items that the constructor indexes again before each test,
 * since xUnit builds a new instance per test. Order1 has no additional info. Order2 is limited to
 * user u1. Order3 is limited to u2 with search type 2. The Search helper fills in company C1 and a
 * ten-result window, then returns the matching ids sorted, so each filter's effect compares as a
 * plain array. The last test runs the host as a separate process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Fenlalio.CommonLibrary.Collections;
using GlobalIndex.Library.Index;
using GlobalIndex.Services.SearchService.Contracts;
using GlobalIndex.Services.SearchService.Host;
using Xunit;
using static GlobalIndex.Tests.TestData;

namespace GlobalIndex.Tests
{
    public class SearchTests
    {
        private readonly GlobalIndexSearchService _service = new GlobalIndexSearchService();

        public SearchTests()
        {
            Reset(string.Empty);
            Index(
                new GlobalIndexItem { UniqueId = "Order1", NIEId = "1", NIEClassName = "Shop.Order", Reference = "alpha report", Description = "quarterly sales figures", Type = "Order", CompanyCode = "C1", Markets = "EU", Scope = "sales" },
                new GlobalIndexItem { UniqueId = "Order2", NIEId = "2", Description = "sales figures quarterly", CompanyCode = "C1 C2", Markets = "US", Scope = "hr", AdditionalInfo = new GlobalIndexItemAdditionalInfo { UserCodes = "u1", GlobalIndexSearchType = "1" } },
                new GlobalIndexItem { UniqueId = "Order3", NIEId = "3", Data = "alpha beta", CompanyCode = "C2", Scope = "sales", AdditionalInfo = new GlobalIndexItemAdditionalInfo { UserCodes = "u2", GlobalIndexSearchType = "2" } });
        }

        private string[] Search(GlobalIndexSearchParameterDataContract p_parameter)
        {
            p_parameter.CompanyCode = p_parameter.CompanyCode ?? "C1";
            p_parameter.EndIdx = p_parameter.EndIdx == 0 ? 10 : p_parameter.EndIdx;
            List<GlobalIndexSearchResultItemDataContract> results = _service.Search(p_parameter).MatchingResults;
            // Sorting by id keeps the arrays free of score order. A null MatchingResults counts as
            // no match.
            return results == null ? new string[0] : results.Select(p_result => p_result.NieId).OrderBy(p_id => p_id).ToArray();
        }

        [Fact]
        public void Search_ReturnsTheStoredFieldsOfTheMatches()
        {
            // The capital A still matches Order1's lowercase alpha, while Order3, whose Data holds
            // alpha, is not counted.
            GlobalIndexSearchResultDataContract result = _service.Search(new GlobalIndexSearchParameterDataContract { AllWords2Search = "Alpha", EndIdx = 10 });

            Assert.Equal(1, result.TotalResults);
            GlobalIndexSearchResultItemDataContract item = result.MatchingResults.Single();
            Assert.Equal(new[] { "1", "Shop.Order", "alpha report", "Order" }, new[] { item.NieId, item.NieClassName, item.Reference, item.Type });
            Assert.True(item.Score > 0);
        }

        [Fact]
        public void Search_AppliesTheWordCriteriaFiltersAndWindow()
        {
            Assert.Equal(new[] { "1", "2" }, Search(new GlobalIndexSearchParameterDataContract { AllWords2Search = "quarterly sales", UserCode = "u1" }));
            // Only Order1 has the words in this order; Order2 has 'sales figures quarterly'.
            Assert.Equal(new[] { "1" }, Search(new GlobalIndexSearchParameterDataContract { ExactPhrase2Search = "quarterly sales", UserCode = "u1" }));
            // Order3 holds alpha, but its company is C2 and the helper searches C1.
            Assert.Equal(new[] { "1" }, Search(new GlobalIndexSearchParameterDataContract { OneOrMoreWords2Search = "alpha nothing", UserCode = "u2" }));
            Assert.Equal(new[] { "2" }, Search(new GlobalIndexSearchParameterDataContract { WordsToExclude2Search = "alpha", UserCode = "u1" }));
            // With no words and no user, only Order1 remains, since Order2 is limited to u1.
            Assert.Equal(new[] { "1" }, Search(new GlobalIndexSearchParameterDataContract()));
            Assert.Equal(new[] { "2" }, Search(new GlobalIndexSearchParameterDataContract { UserCode = "u1", Markets = "US JP" }));
            Assert.Equal(new[] { "1" }, Search(new GlobalIndexSearchParameterDataContract { UserCode = "u1", Scope = "sales" }));
            // Order3 is in C2 and lists u2, yet Search returns nothing, while ManagementSearch
            // below returns it for the same company and user.
            Assert.Empty(Search(new GlobalIndexSearchParameterDataContract { UserCode = "u2", CompanyCode = "C2" }));

            // Two items match C1 for u1. StartIdx 1 and EndIdx 2 leave one of them, so the window
            // runs up to but not including EndIdx, while TotalResults still counts both.
            GlobalIndexSearchResultDataContract window = _service.Search(new GlobalIndexSearchParameterDataContract { CompanyCode = "C1", UserCode = "u1", StartIdx = 1, EndIdx = 2 });
            Assert.Equal(2, window.TotalResults);
            Assert.Single(window.MatchingResults);
        }

        [Fact]
        public void ManagementSearch_ReturnsTheIdsOfManagementDocuments()
        {
            ManagementGlobalSearchResponseMessage response = _service.ManagementSearch(new ManagementGlobalSearchRequestMessage { OneOrMoreWords2Search = "alpha", CompanyCode = "C2", UserCode = "u2" });

            Assert.Equal(new[] { "3" }, response.Ids);
            Assert.Empty(_service.ManagementSearch(new ManagementGlobalSearchRequestMessage { OneOrMoreWords2Search = "alpha", CompanyCode = "C2", UserCode = "u2", Scope = new CustomList<string> { "hr" } }).Ids);
        }

        [Fact]
        public void ManagementConsoleSearch_ReturnsTheIdsNotIndexedInTheScopes()
        {
            CustomList<long> ids = new CustomList<long> { 1, 2, 3, 4 };

            // Order2's scope is hr and no item has id 4, so both are missing from scope sales.
            // With no scope, only id 4, indexed nowhere, is left.
            Assert.Equal(new[] { "2", "4" }, _service.ManagementConsoleSearch(new ManagementConsoleSearchRequestMessage { NIEIds = ids, Scope = new CustomList<string> { "sales" } }).Ids);
            Assert.Equal(new[] { "4" }, _service.ManagementConsoleSearch(new ManagementConsoleSearchRequestMessage { NIEIds = ids }).Ids);
        }

        [Fact]
        public void Host_AnswersOnItsEndpointAndFaultsOnAMissingParameter()
        {
            string hostPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalIndexServicesSearchService.exe");
            // The address comes from the host's own config, so the client calls the endpoint the
            // host opens.
            string address = (string)XDocument.Load(hostPath + ".config").Descendants("endpoint").Single().Attribute("address");
            using (Process host = Process.Start(new ProcessStartInfo("mono", hostPath) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // Waits until the host has written a line before the channel is created.
                    host.StandardOutput.ReadLine();
                    IGlobalIndexSearchService client = new ChannelFactory<IGlobalIndexSearchService>(new BasicHttpBinding(), address).CreateChannel();

                    // Only Order1 holds this exact phrase. A null parameter reaches the client as
                    // a FaultException.
                    Assert.Equal(1, client.Search(new GlobalIndexSearchParameterDataContract { ExactPhrase2Search = "quarterly sales", EndIdx = 10 }).TotalResults);
                    Assert.Throws<FaultException>(() => client.Search(null));
                }
                finally
                {
                    // Killing the host in finally stops it even when an assertion fails.
                    host.Kill();
                }
            }
        }
    }
}
