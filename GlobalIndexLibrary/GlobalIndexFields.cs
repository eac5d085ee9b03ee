namespace GlobalIndex.Library
{
    /// <summary>
    /// The fields of an index document; each name is the Lucene field name.
    /// </summary>
    public enum GlobalIndexFields
    {
        UniqueId,
        NIEId,
        NIEClassName,
        Reference,
        Description,
        CreationDate,
        Type,
        State,
        CompanyCode,
        Package,
        Data,
        Scope,
        Markets,
        UserCodes,
        GlobalIndex_SearchType,
        SystemId,
        UserResponsible
    }
}
