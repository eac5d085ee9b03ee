/*
 * Bridges the agent to the indexing service and to the NIE log. MarkLogEntry2Index asks the remote
 * service to mark a log entry and returns its id. ProcessLogEntry2Index takes such an id, reads
 * the log entry, loads index data unless it is a Delete, and maps the log action to an index
 * operation. It marks the entry Indexed and converts the data into a GlobalIndexItem.
 */
using System;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Contracts.Services.Indexing;
using Fenlalio.CommonLibrary.Entities.Indexing;
using Fenlalio.CommonLibrary.Entities.Logging;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Services.Contracts.Indexing;
using GlobalIndex.Library.Index;
namespace GlobalIndex.Agent.Indexing
{
    public class IndexingServices : IIndexingServices
    {
        /// <summary>
        /// Calls the remote service as the system application, company and user, and returns the
        /// response's nullable NIELogId unchanged.
        /// </summary>
        public long? MarkLogEntry2Index()
        {
            using (IndexingServiceClient svc = new IndexingServiceClient())
            {
                MarkLogEntry2IndexRequestMessage request = new MarkLogEntry2IndexRequestMessage(
                    new Fenlalio.CommonLibrary.SOA.RequestMessageInfo
                    {
                        ApplicationName = CommonSettings.ApplicationName,
                        CompanyCode = CommonSettings.SystemCompanyCode,
                        UserCode = CommonSettings.SystemUserCode
                    }
                    );
                return svc.MarkLogEntry2Index(request).NIELogId;
            }
        }

        /// <summary>
        /// A non-Delete entry gets its record's index data, and throws before its state is changed
        /// when none loads. A Delete yields an item with an empty UniqueId and otherwise default
        /// fields.
        /// </summary>
        public void ProcessLogEntry2Index(long nieLogId, out IndexOperations indexOperation, out GlobalIndexItem item)
        {
            // The loader opens its own inner transaction for the data load, nested inside this
            // one.
            using (BusinessTransaction bceProcessLogEntry = new BusinessTransaction("GlobalIndexAgentProcessLogEntry", new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = System.DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new Fenlalio.CommonLibrary.BusinessTransactions.ProcessInfo(), false))
            {
                bceProcessLogEntry.ShouldCreateLog = false;

                NIEIndexData indexData = null;

                NIELog nieLog = NIELogGenerated.Repository.GetById(nieLogId);
                // An unknown id gives operation None and a null item, because Transform returns
                // null for null data. No log entry is written in that case.
                if (nieLog != null)
                {
                    if (nieLog.Action != NIEActionEnum.Delete)
                    {
                        // Any action other than Delete loads data here, including values that map
                        // to None below.
                        indexData = new ExternalIndexDataLoaderService().LoadEntityIndexData(nieLog.NIEClassName, nieLog.NIEId);
                        if (indexData == null)
                            throw new ArgumentException(string.Format("Invalid NIE ClassName '{0}'.", nieLog.NIEClassName));
                    }
                    else
                    {
                        indexData = new NIEIndexData()
                        {
                            UniqueId = string.Empty
                        };
                    }

                    // Create maps to Create, Edit to ReIndex and Delete to Delete. Any other
                    // action maps to None.
                    switch (nieLog.Action)
                    {
                        case NIEActionEnum.Create:
                            indexOperation = IndexOperations.Create;
                            break;
                        case NIEActionEnum.Edit:
                            indexOperation = IndexOperations.ReIndex;
                            break;
                        case NIEActionEnum.Delete:
                            indexOperation = IndexOperations.Delete;
                            break;
                        default:
                            indexOperation = IndexOperations.None;
                            break;
                    }


                    // The entry is marked Indexed and persisted before the item is built. An
                    // exception thrown later by Transform therefore leaves the entry already
                    // marked.
                    nieLog.IndexState = NIELogIndexStateEnum.Indexed;
                    nieLog.IndexEndTime = DateTime.UtcNow;
                    nieLog.Persist();
                }
                else
                    indexOperation = IndexOperations.None;

                item = IndexingServicesTransforms.Transform(indexData);
            }
        }
    }
}
