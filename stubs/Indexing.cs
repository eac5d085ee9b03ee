// Stand-in for the maker's index-data entities and bulk index-data transaction
// (Fenlalio.CommonLibrary.Entities.Indexing), on the XML store's NIEIndexData rows.
using System;
using System.Linq;
using System.Xml.Linq;
using Fenlalio.CommonLibrary.Collections;

namespace Fenlalio.CommonLibrary.Entities.Indexing
{
    public enum GlobalIndexSearchVisibilityTypeEnum
    {
        CloneAndRead = 1,
        ReadOnly = 2,
        Restricted = 3
    }

    public class NIEIndexDataAdditionalIndexInfo
    {
        public string UserCodes { get; set; }
        public GlobalIndexSearchVisibilityTypeEnum GlobalIndexSearchVisibilityType { get; set; }
    }

    public class NIEIndexData
    {
        public long NIEId { get; set; }
        public string NIEClassName { get; set; }
        public string UniqueId { get; set; }
        public string CompanyCode { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public DateTime CreationDate { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public string Data { get; set; }
        public string Scope { get; set; }
        public string Markets { get; set; }
        public string Package { get; set; }
        public string ExternalFiles { get; set; }
        public string SystemId { get; set; }
        public string ResponsibleUserCode { get; set; }
        public string ResponsibleUserName { get; set; }
        public NIEIndexDataAdditionalIndexInfo AdditionalIndexInfo { get; set; }
    }
}

namespace Fenlalio.CommonLibrary.Entities.Indexing.BusinessTransactions
{
    public class GetBulkIndexDataInput
    {
        public CustomList<long> Ids { get; set; }
    }

    public class GetBulkIndexDataOutput
    {
        public CustomList<NIEIndexData> IndexData { get; set; }
    }

    /// <summary>
    /// Loads the store's index data rows of one class whose NIEId is among Input.Ids.
    /// </summary>
    public class BaseGetBulkIndexDataBusinessTransaction : IDisposable
    {
        private readonly string _nieClassName;

        public BaseGetBulkIndexDataBusinessTransaction(string p_nieClassName)
        {
            _nieClassName = p_nieClassName;
        }

        public GetBulkIndexDataInput Input { get; } = new GetBulkIndexDataInput();
        public GetBulkIndexDataOutput Output { get; } = new GetBulkIndexDataOutput();

        public void Execute()
        {
            Output.IndexData = Store.Read(p_root => new CustomList<NIEIndexData>(p_root.Elements("NIEIndexData")
                .Where(p_row => (string)p_row.Attribute("NIEClassName") == _nieClassName && Input.Ids.Contains((long)p_row.Attribute("NIEId")))
                .Select(ToIndexData)));
        }

        public void Dispose() { }

        private static NIEIndexData ToIndexData(XElement p_row)
        {
            string userCodes = (string)p_row.Attribute("UserCodes");
            string visibility = (string)p_row.Attribute("GlobalIndexSearchVisibilityType");
            NIEIndexData indexData = new NIEIndexData
            {
                NIEId = (long)p_row.Attribute("NIEId"),
                CreationDate = (DateTime?)p_row.Attribute("CreationDate") ?? default(DateTime),
                AdditionalIndexInfo = userCodes == null && visibility == null ? null : new NIEIndexDataAdditionalIndexInfo
                {
                    UserCodes = userCodes,
                    GlobalIndexSearchVisibilityType = visibility == null ? default(GlobalIndexSearchVisibilityTypeEnum) : (GlobalIndexSearchVisibilityTypeEnum)Enum.Parse(typeof(GlobalIndexSearchVisibilityTypeEnum), visibility)
                }
            };
            // Every text property is read from the attribute of its name.
            foreach (var property in typeof(NIEIndexData).GetProperties().Where(p_property => p_property.PropertyType == typeof(string)))
                property.SetValue(indexData, (string)p_row.Attribute(property.Name));
            return indexData;
        }
    }
}
