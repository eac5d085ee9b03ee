/*
 * Three service operations, each taking one request object and returning one response object. One
 * is a windowed search with scores and a total. The other two are management searches that return
 * ids only.
 */
using System.ServiceModel;

namespace GlobalIndex.Services.SearchService.Contracts
{
    [ServiceContract]
    public interface IGlobalIndexSearchService
    {
        [OperationContract]
        GlobalIndexSearchResultDataContract Search(GlobalIndexSearchParameterDataContract parameter);

        [OperationContract]
        ManagementGlobalSearchResponseMessage ManagementSearch(ManagementGlobalSearchRequestMessage p_request);

        [OperationContract]
        ManagementConsoleSearchResponseMessage ManagementConsoleSearch(ManagementConsoleSearchRequestMessage p_request);
    }
}
