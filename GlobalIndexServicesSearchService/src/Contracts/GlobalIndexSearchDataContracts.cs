/*
 * Wire messages of the search service; only members marked DataMember are serialized. The plain
 * search takes its criteria as strings and gets back a total plus scored items. The two management
 * requests answer with id lists only. Member names follow the library's query and result types, so
 * a field added on one side is easy to miss on the other.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenlalio.CommonLibrary.Collections;

namespace GlobalIndex.Services.SearchService.Contracts
{
    /// <summary>
    /// Every criterion is a plain string here, while the library query wraps the word criteria,
    /// company and user in GlobalIndexStringWrapper.
    /// </summary>
    [DataContract]
    public class GlobalIndexSearchParameterDataContract
    {
        [DataMember] public string AllWords2Search { get; set; }
        [DataMember] public string ExactPhrase2Search { get; set; }
        [DataMember] public string OneOrMoreWords2Search { get; set; }
        [DataMember] public string WordsToExclude2Search { get; set; }
        [DataMember] public string CompanyCode { get; set; }
        [DataMember] public string UserCode { get; set; }
        /// <summary>Whitespace-separated.</summary>
        [DataMember] public string Markets { get; set; }
        /// <summary>Whitespace-separated.</summary>
        [DataMember] public string Scope { get; set; }
        /// <summary>
        /// Zero-based bounds of the wanted results, the end excluded.
        /// </summary>
        [DataMember] public int StartIdx { get; set; }
        [DataMember] public int EndIdx { get; set; }
    }

    [DataContract]
    public class GlobalIndexSearchResultDataContract
    {
        [DataMember] public int TotalResults { get; set; }
        /// <summary>
        /// Called MatchingResults here, while the library result names this list Results.
        /// </summary>
        [DataMember] public List<GlobalIndexSearchResultItemDataContract> MatchingResults { get; set; }
    }

    [DataContract]
    public class GlobalIndexSearchResultItemDataContract
    {
        [DataMember] public string NieId { get; set; }
        [DataMember] public string NieClassName { get; set; }
        [DataMember] public string Reference { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string CreationDate { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public string Package { get; set; }
        [DataMember] public string SystemId { get; set; }
        [DataMember] public string UserResponsible { get; set; }
        [DataMember] public float Score { get; set; }
    }

    [DataContract]
    public class ManagementGlobalSearchRequestMessage
    {
        [DataMember] public string AllWords2Search { get; set; }
        [DataMember] public string ExactPhrase2Search { get; set; }
        [DataMember] public string OneOrMoreWords2Search { get; set; }
        [DataMember] public string WordsToExclude2Search { get; set; }
        [DataMember] public string CompanyCode { get; set; }
        [DataMember] public string UserCode { get; set; }
        /// <summary>
        /// A list here, unlike the whitespace-separated Scope string of the plain search parameter.
        /// </summary>
        [DataMember] public CustomList<string> Scope { get; set; }
    }

    [DataContract]
    public class ManagementGlobalSearchResponseMessage
    {
        [DataMember] public CustomList<string> Ids { get; set; }
    }

    [DataContract]
    public class ManagementConsoleSearchRequestMessage
    {
        [DataMember] public CustomList<string> Scope { get; set; }
        /// <summary>
        /// Ids go in as numbers but come back as strings in the response.
        /// </summary>
        [DataMember] public CustomList<long> NIEIds { get; set; }
    }

    [DataContract]
    public class ManagementConsoleSearchResponseMessage
    {
        [DataMember] public CustomList<string> Ids { get; set; }
    }
}
