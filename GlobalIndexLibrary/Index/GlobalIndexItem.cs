/*
 * A plain carrier of one record's index data. Every property is a settable string with no checks
 * or defaults, so any of them may be null. The user codes and search type tokens sit apart in
 * AdditionalInfo.
 */
namespace GlobalIndex.Library.Index
{
    /// <summary>
    /// One record's index data, as text.
    /// </summary>
    public class GlobalIndexItem
    {
        public string UniqueId { get; set; }
        public string NIEId { get; set; }
        public string NIEClassName { get; set; }
        public string CompanyCode { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string CreationDate { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public string Data { get; set; }
        public string Scope { get; set; }
        public string Markets { get; set; }
        public string Package { get; set; }
        public string ExternalFiles { get; set; }
        public string SystemId { get; set; }
        public string ResponsibleUserName { get; set; }
        /// <summary>
        /// May be null; nothing in this class creates it.
        /// </summary>
        public GlobalIndexItemAdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Both properties hold several tokens in one string rather than a list.
    /// </summary>
    public class GlobalIndexItemAdditionalInfo
    {
        /// <summary>
        /// Whitespace-separated user codes.
        /// </summary>
        public string UserCodes { get; set; }

        /// <summary>
        /// Whitespace-separated search type tokens: "1" for searches, "2" for management searches.
        /// </summary>
        public string GlobalIndexSearchType { get; set; }
    }
}
