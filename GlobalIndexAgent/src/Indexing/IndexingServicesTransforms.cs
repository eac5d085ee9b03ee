/*
 * Converts loaded NIE index data into a GlobalIndexItem for the index. The public Transform copies
 * the main fields and then, if present, the additional info, turning the visibility enum into its
 * index token string. Null input gives a null item.
 */
using System;

using GlobalIndex.Library.Index;

using Fenlalio.CommonLibrary.Entities.Indexing;

namespace GlobalIndex.Agent.Indexing
{
    public static class IndexingServicesTransforms
    {
        public static GlobalIndexItem Transform(NIEIndexData dc)
        {
            GlobalIndexItem item = null;
            if (dc != null)
            {
                item = new GlobalIndexItem();
                Transform(dc, item);
                Transform(dc.AdditionalIndexInfo, item);
            }

            return item;
        }

        /// <summary>
        /// Sets the values to Index additional fields
        /// </summary>
        /// <param name="item">The value to be set for index purpose</param>
        private static void Transform(NIEIndexDataAdditionalIndexInfo p_indexDataAdditionalIndexInfo, GlobalIndexItem item)
        {
            // With no additional info, AdditionalInfo is left as the new GlobalIndexItem has it.
            if (p_indexDataAdditionalIndexInfo != null)
            {
                item.AdditionalInfo = new GlobalIndexItemAdditionalInfo();
                item.AdditionalInfo.UserCodes = p_indexDataAdditionalIndexInfo.UserCodes;
                item.AdditionalInfo.GlobalIndexSearchType = Transform(p_indexDataAdditionalIndexInfo.GlobalIndexSearchVisibilityType);
            }
        }

        /// <summary>
        /// Maps CloneAndRead to "1", ReadOnly to "1 2" (both tokens) and Restricted to "2". Any
        /// other value throws NotSupportedException, which escapes the public Transform and leaves
        /// no item.
        /// </summary>
        private static string Transform(GlobalIndexSearchVisibilityTypeEnum globalIndexSearchVisibilityTypeEnum)
        {
            switch (globalIndexSearchVisibilityTypeEnum)
            {
                case GlobalIndexSearchVisibilityTypeEnum.CloneAndRead:
                    return "1";
                case GlobalIndexSearchVisibilityTypeEnum.ReadOnly:
                    return "1 2";
                case GlobalIndexSearchVisibilityTypeEnum.Restricted:
                    return "2";
                default:
                    throw new NotSupportedException(string.Format("GlobalIndexSearchVisibilityTypeEnum value {0} not supported", globalIndexSearchVisibilityTypeEnum));
            }

        }

        /// <summary>
        /// A straight field copy. Only NIEId and CreationDate change form: they are turned into
        /// text with their default ToString, so their format depends on those types' defaults.
        /// </summary>
        private static void Transform(NIEIndexData dc, GlobalIndexItem item)
        {
            item.CompanyCode = dc.CompanyCode;
            item.UniqueId = dc.UniqueId;
            item.NIEId = dc.NIEId.ToString();
            item.NIEClassName = dc.NIEClassName;
            item.Reference = dc.Reference;
            item.Description = dc.Description;
            item.CreationDate = dc.CreationDate.ToString();
            item.Type = dc.Type;
            item.State = dc.State;
            item.Data = dc.Data;
            item.Scope = dc.Scope;
            item.Markets = dc.Markets;
            item.Package = dc.Package;
            item.ExternalFiles = dc.ExternalFiles;
            item.SystemId = dc.SystemId;
            item.ResponsibleUserName = dc.ResponsibleUserName;
        }
    }
}
