/*
 * Drives the pooled job that applies NIELogGlobalIndex entries to the global index. GetNextItems
 * fetches up to the requested number of pending entries inside a non-logging business transaction.
 * ExecuteItem then loads the entity's index data, validates it unless the action is Delete, and
 * transforms it into a GlobalIndexItem. It dispatches on the action to create, update or delete
 * through one lazily created GlobalIndexWriter shared by every item. Finally it persists the
 * entry's resulting state and commits the writer. An exception marks the entry SkipWithError
 * rather than stopping the job, and StopJob closes the writer.
 */
using System;
using System.Configuration;
using GlobalIndex.Agent.Indexing;
using GlobalIndex.Agent.Library;
using GlobalIndex.Library;
using GlobalIndex.Library.Exceptions;
using GlobalIndex.Library.Index;
using Lucene.Net.Index;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Indexing;
using Fenlalio.CommonLibrary.Entities.Logging;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;
using Fenlalio.CommonLibrary.WindowsServicesBase.Managers;

namespace GlobalIndex.Agent.Service
{
    public class GlobalIndexService : SelfMonitoringPooledAgentJob<NIELogGlobalIndex>
    {
        public static readonly string AGENT_SOURCE_NAME = ConfigurationManager.AppSettings["JobName"];
        /// <summary>
        /// Used as the event log name by LogMessage when it is not blank.
        /// </summary>
        public static readonly string LOG_NAME = ConfigurationManager.AppSettings["LogName"];

        /// <summary>
        /// Shared by every ExecuteItem call, so each item's changes go through the same writer and
        /// are committed one item at a time.
        /// </summary>
        private GlobalIndexWriter _indexWriter;

        private GlobalIndexWriter IndexWriter
        {
            get
            {
                if (_indexWriter == null)
                {
                    _indexWriter = new GlobalIndexWriter();
                }
                return _indexWriter;
            }
        }

        /// <summary>
        /// Runtime type name, so a derived job reports under its own name; LogMessage falls back to
        /// it when LOG_NAME is blank.
        /// </summary>
        public string SourceName => string.Format("{0}", GetType().Name);

        private readonly ExternalIndexDataLoaderService _externalIndexDataLoaderService = new ExternalIndexDataLoaderService();

        #region Service Methods Overrides

        protected override void ExecuteInternal()
        {
            base.ExecuteInternal();
        }

        protected override void RecoverItems()
        {
        }

        protected override void StopJob()
        {
            // The writer is closed after the base stop; if no item was ever processed, the getter
            // creates a writer just to close it.
            base.StopJob();

            //CLOSE THE INDEX ON STOP
            IndexWriter.CloseIndexWriter();
        }

        /// <summary>
        /// Data is loaded and validated before the action is examined; a Delete entry is not
        /// validated, since it needs only the log's id and its record may be gone.
        /// </summary>
        protected override void ExecuteItem(NIELogGlobalIndex log)
        {
            // A null entry is only reported, so nothing is persisted and nothing is committed.
            if (log == null)
            {
                LogMessage(Fenlalio.CommonLibrary.WindowsServicesBase.Reporting.ReportType.Error,
                    $"NIELogGlobalIndex is null!");
                return;
            }
            
            try
            {
                // Loaded for every action, Delete included, before the action is examined.
                var indexData = _externalIndexDataLoaderService.LoadEntityIndexData(log.NIEClassName, log.NIEId);

                // LogIsValid has already persisted SkipNotFound or SkipWithError, so returning
                // here skips the persist and commit at the end.
                if (log.Action != NIEActionEnum.Delete && !LogIsValid(log, indexData))
                {
                    return;
                }

                var indexItem = Agent.Indexing.IndexingServicesTransforms.Transform(indexData);

                switch (log.Action)
                {
                    case NIEActionEnum.Create:
                        Index(indexItem);
                        break;
                    case NIEActionEnum.Modify:
                        Update(indexItem);
                        break;
                    case NIEActionEnum.Delete:
                        // The id comes from the log itself, for example class "Shop.Order" with
                        // NIEId 42 gives "Order42".
                        Delete(GetUniqueId(log));
                        break;
                    default:
                        // An unknown action is only logged; the entry still reaches the state
                        // update below.
                        LogMessage(Fenlalio.CommonLibrary.WindowsServicesBase.Reporting.ReportType.Error,
                            $"No Action defined for {Enum.GetName(typeof (NIEActionEnum), log.Action)} in log - {GetLogInformation(log)}");
                        break;
                }

                // An Error or SkipWithError state already on the entry is kept; any other state,
                // including after an unknown action, becomes Succes.
                if (log.IndexState != NIELogIndexStateEnum.Error && log.IndexState != NIELogIndexStateEnum.SkipWithError)
                {
                    log.IndexState = NIELogIndexStateEnum.Succes; 
                }
            }
            catch (Exception ex)
            {
                LogMessage(Fenlalio.CommonLibrary.WindowsServicesBase.Reporting.ReportType.Error,
                    $"Error in NIELogGlobalIndex: {GetLogInformation(log)}. Error Message : {ex.GetAllMessagesAndStackTrace()}");

                // The method continues, so this state is persisted and the writer is still
                // committed.
                log.IndexState = NIELogIndexStateEnum.SkipWithError;
            }

            // The state is written to the repository before the index commit, once per item.
            PersistLogToIndexState(log);
            IndexWriter.WaitForMerges();
            IndexWriter.Commit();
        }

        protected override System.Collections.Generic.IList<NIELogGlobalIndex> GetNextItems(int maximumNumberOfItems)
        {
            var logCollection = new Fenlalio.CommonLibrary.Collections.CustomList<NIELogGlobalIndex>();

            var transactionName = "AlneDex.GlobalIndex.PooledGlobalIndexJob.GetNextItems";

            var applicationInfo = new ApplicationInfo
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            using (var tran = new BusinessTransaction(transactionName, applicationInfo,
                new SessionInfo()
                {
                    ResponsibleUser = CommonSettings.SystemUserCode,
                    LoggedCompanyCode = CommonSettings.SystemCompanyCode
                }, new ProcessInfo()))
            {
                tran.ShouldCreateLog = false;

                // Replaces the empty list created above with the repository's result.
                logCollection = NIELogGenerated.Repository.NIELogItemsToIndex(maximumNumberOfItems);
            }

            return logCollection;
        }

        #endregion

        #region IndexMethods

        /// <summary>
        /// Skips the add when a document with the same UniqueId exists, so a repeated Create entry
        /// does not produce a duplicate document.
        /// </summary>
        private void Index(GlobalIndexItem indexItem)
        {
            // Lets do an actual index only if the document has not been created!
            if (!this.DocumentAlreadyIndexed(indexItem))
            {
                var indexData = new IndexData();
                indexData.FillFields(indexItem);
                indexData.FillDocument();

                IndexWriter.IndexDocument(indexData.Document);
            }
        }

        /// <summary>
        /// Performs no existence check and hands the document to the writer's UpdateDocument.
        /// </summary>
        private void Update(GlobalIndexItem indexItem)
        {
            var indexData = new IndexData();

            indexData.FillFields(indexItem);
            indexData.FillDocument();

            IndexWriter.UpdateDocument(indexData.Document);
        }

        private void Delete(string p_uniqueId)
        {
            IndexWriter.DeleteDocument(p_uniqueId);
        }

        #endregion

        #region Logs and Warnings

        private void SkipWithError(NIELogGlobalIndex log)
        {
            PersistLogToIndexState(log, NIELogIndexStateEnum.SkipWithError);
        }

        private void SkipNotFound(NIELogGlobalIndex log)
        {
            PersistLogToIndexState(log, NIELogIndexStateEnum.SkipNotFound);
        }

        /// <summary>
        /// Sends a single (log id, state as int) pair with the current UTC time in its own
        /// non-logging transaction; a null log writes nothing.
        /// </summary>
        private void PersistLogToIndexState(NIELogGlobalIndex log, NIELogIndexStateEnum logState)
        {
            if (log != null)
            {
                var pairData = new Fenlalio.CommonLibrary.Collections.LongIntPairDataRecord();
                pairData.Add(log.Id, (int) logState);

                var transactionName = "GlobalIndexAgentSetLogToIndexState";
                var applicationInfo = new ApplicationInfo
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                using (var tran = new BusinessTransaction(transactionName, applicationInfo,
                    new SessionInfo()
                    {
                        ResponsibleUser = CommonSettings.SystemUserCode,
                        LoggedCompanyCode = CommonSettings.SystemCompanyCode
                    }, new ProcessInfo()))
                {
                    tran.ShouldCreateLog = false;

                    NIELogGenerated.Repository.UpdateNieLogStateAndTime(pairData, DateTime.UtcNow);
                }
            }
        }

        private void PersistLogToIndexState(NIELogGlobalIndex log)
        {
            // Persists whatever state ExecuteItem left on the entry.
            PersistLogToIndexState(log, log.IndexState);
        }

        /// <summary>
        /// Builds the id as the text after the last dot of NIEClassName followed by NIEId. A blank
        /// name, a name without a dot, or a name ending in a dot throws GlobalIndexException, which
        /// ExecuteItem turns into SkipWithError.
        /// </summary>
        private string GetUniqueId(NIELogGlobalIndex log)
        {
            int indexOfClass = -1;

            if (!string.IsNullOrWhiteSpace(log.NIEClassName) &&
                (indexOfClass = log.NIEClassName.LastIndexOf(".")) >= 0 &&
                (log.NIEClassName.Length - 1) > indexOfClass)
            {
                return
                    log.NIEClassName.Substring(indexOfClass + 1, log.NIEClassName.Length - 1 - indexOfClass) +
                    log.NIEId.ToString();
            }
            throw new GlobalIndexException(string.Format("Invalid NIELogGlobalIndex UniqueId '{0}' ClassName '{1}'",
                log.Id, log.NIEClassName));
        }

        private string GetLogInformation(NIELogGlobalIndex log)
        {
            return string.Format("Id:{0} NIEEntityUniqueCode:{1} NIEId:{2} NIEClassName:[{3}]",
                log.Id, log.NIEEntityUniqueCode, log.NIEId, log.NIEClassName);
        }

        /// <summary>
        /// Returns true only when data was found and its NIEId and NIEClassName both match the
        /// entry. A missing record persists SkipNotFound; a mismatch is logged and persists
        /// SkipWithError.
        /// </summary>
        private bool LogIsValid(NIELogGlobalIndex log, NIEIndexData indexData)
        {
            if (indexData == null)
            {
                SkipNotFound(log);
                return false;
            }

            if (log.NIEId != indexData.NIEId || log.NIEClassName != indexData.NIEClassName)
            {
                LogMessage(Fenlalio.CommonLibrary.WindowsServicesBase.Reporting.ReportType.Error,
                    $"Loaded invalid IndexData (NIEId:{indexData.NIEId} NIEClassName:{indexData.NIEClassName}) for NIELogGlobalIndex {GetLogInformation(log)}");
                SkipWithError(log);
                return false;
            }

            return true;
        }

        private bool DocumentAlreadyIndexed(GlobalIndexItem indexItem)
        {
            // Counts documents whose UniqueId field equals the item's id through a reader obtained
            // from the writer, and closes that reader.
            using (var reader = IndexWriter.IndexWriter.GetReader())
                return reader.DocFreq(new Term(GlobalIndexFields.UniqueId.ToString(), indexItem.UniqueId)) > 0;
        }

        private void LogMessage(Fenlalio.CommonLibrary.WindowsServicesBase.Reporting.ReportType p_reportType, string p_message)
        {
            // Writes to LOG_NAME when configured, otherwise to the job's type name.
            WriteEventEntry(p_reportType, p_message, (!string.IsNullOrWhiteSpace(LOG_NAME)) ? LOG_NAME : SourceName);
        }

        #endregion
    }
}
