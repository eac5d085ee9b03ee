/*
 * Pulls pending index logs from the database, splits them into batches and applies each batch to a
 * Lucene index writer shared by every instance, then writes each log's outcome state back to the
 * database. GetNextItems loads up to maximumNumberOfItems times NumberOfLogsToLoad logs and splits
 * them into that many lists. ExecuteItem groups one list by class name, loads index data per
 * class, filters out logs whose data is missing or duplicated, and sends Create, Update and Delete
 * actions to the writer. A batch commits once if anything was written, and states are persisted
 * unless the job is stopping. InitialRecoverItems runs once at startup, and StopJob closes the
 * writer.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Indexing;
using Fenlalio.CommonLibrary.Entities.Logging;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;
using GlobalIndex.Agent.Indexing;
using GlobalIndex.Agent.Library;
using GlobalIndex.Library;
using GlobalIndex.Library.Configuration;
using GlobalIndex.Library.Exceptions;
using GlobalIndex.Library.Index;
using Fenlalio.CommonLibrary.WindowsServicesBase.Reporting;

#endregion Imports


namespace GlobalIndex.Agent.Service
{
    /// <summary>
    /// Each pooled work item is one list of logs, produced by GetNextItems and consumed by
    /// ExecuteItem.
    /// </summary>
    public class GlobalIndexListService : SelfMonitoringPooledAgentJob<List<NIELogGlobalIndex>>
    {
        #region Members

        /// <summary>
        /// One loader per job instance; ExecuteItem calls it once per class name in a batch.
        /// </summary>
        private readonly ExternalIndexDataLoaderService _externalIndexDataLoaderService = new ExternalIndexDataLoaderService();

        #endregion Members

        #region Properties

        /// <summary>
        /// Read once per process from the JobName app setting when the type is initialized.
        /// </summary>
        public static readonly string AgentSourceName = ConfigurationManager.AppSettings["JobName"];
        /// <summary>
        /// Static, so it serializes the check-then-add in Index across every pooled execution that
        /// shares the static writer.
        /// </summary>
        private static readonly object _commitLocker = new object();

        /// <summary>
        /// A single writer for all instances and threads; it is committed in ExecuteItem and closed
        /// in StopJob.
        /// </summary>
        private static readonly GlobalIndexWriter _indexWriter = new GlobalIndexWriter();
        /// <summary>
        /// Read once from configuration; GetNextItems multiplies it by the number of requested
        /// items to size the database load.
        /// </summary>
        private static readonly int _numberOfLogsToLoad = GlobalIndexConfigurationSection.Current.NumberOfLogsToLoad;

        private GlobalIndexWriter IndexWriter { get { return _indexWriter; } }
        private int NumberOfLogsToLoad { get { return _numberOfLogsToLoad; } }

        public string SourceName
        {
            // Uses the runtime type name, so a derived job reports under its own name; LogMessage
            // falls back to this when LogName is empty.
            get { return string.Format(CultureInfo.CurrentCulture, "{0}", GetType().Name); }
        }

        #endregion Properties


        #region Methods
        
        /// <summary>
        /// Called upon initial recovering of items. It usually clears and updates some critical states, and it does it within a pooled job exeution thread (is called instead of RecoverItems method)
        /// </summary>
        /// <remarks>InitialRecoverItems is called instead of RecoverItems only first time when service starts</remarks>
        protected override void InitialRecoverItems()
        {
            // Times only the recovery call, for the summary message logged at the end.
            var sw = new Stopwatch();
            sw.Start();

            var businessTransactionName = "AlneDex.GlobalIndex.PooledGlobalIndexJob.ResetItems";
            // Setup application info
            var applicationInfo = new ApplicationInfo
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            // Setup session info
            var sessionInfo = new SessionInfo
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };

            // Setup process info
            var processInfo = new ProcessInfo();

            // Create instance
            using (var businessTransaction = new BusinessTransaction(businessTransactionName, applicationInfo, sessionInfo, processInfo, false))
            {
                // The repository call runs inside this transaction's scope, but the transaction
                // itself is told not to create a log entry.
                businessTransaction.ShouldCreateLog = false;

                NIELogGenerated.Repository.RecoverNIELogs();
            }

            sw.Stop();

            // Reports the elapsed milliseconds as both a summary and an event.
            LogMessage(ReportType.SummaryAndEvent, JobName + " initial recovery of items in : " + sw.ElapsedMilliseconds + " ms");
        }

        /// <summary>
        /// Called upon job stopping
        /// </summary>
        protected override void StopJob()
        {
            // The base job is stopped first, then the shared writer is closed.
            base.StopJob();

            IndexWriter.CloseIndexWriter();
        }


        protected override void ExecuteInternal()
        {
            // Only delegates to the base implementation; any scheduling of GetNextItems and
            // ExecuteItem happens there.
            base.ExecuteInternal();
        }

        /// <summary>
        /// Left empty, so after startup only InitialRecoverItems does any recovery work.
        /// </summary>
        protected override void RecoverItems()
        {
        }


        protected override void ExecuteItem(List<NIELogGlobalIndex> logs)
        {
            // A null list does nothing, and no states are persisted.
            if (logs != null)
            {
                // list of all log ids to update in database
                var dataToUpdate = new LongIntPairDataRecord();
                // dictionary of logs glassified by class name
                var logsByClassName = new Dictionary<string, List<NIELogGlobalIndex>>();

                // classify logs by class name, add logs to update
                foreach (var log in logs)
                {
                    // Returning here skips the finally block below, so nothing is persisted and
                    // the logs keep their current database state.
                    if (Stopping) return;

                    // dictionary of logs classified by class name
                    if (!logsByClassName.ContainsKey(log.NIEClassName))
                        logsByClassName.Add(log.NIEClassName, new List<NIELogGlobalIndex>());

                    logsByClassName[log.NIEClassName].Add(log);

                    // all current logs start in "not processed" state until their processing completes
                    dataToUpdate.Add(log.Id, (int)NIEState.NotProcessed);
                }

                // set to true if write to file happen in at least one of the classes
                var writeToFile = false;

                // An unexpected error anywhere in this block resets every log to NotProcessed
                // instead of leaving some marked Indexed or Failed.
                try
                {
                    foreach (var classLogs in logsByClassName)
                    {
                        if (Stopping) return;

                        var indexDataByClassName = new CustomList<NIEIndexData>();
                        var className = String.Empty;

                        try
                        {
                            className = classLogs.Key;
                            // If loading fails, every log of this class is marked Failed and the
                            // loop moves on to the next class; other classes are still processed.
                            indexDataByClassName = _externalIndexDataLoaderService.LoadEntityIndexData(className, classLogs.Value.Select(log => log.NIEId));
                        }
                        catch (Exception ex)
                        {
                            LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "Error getting Index Datas from Database with ClassName {0}. StackTrace: {1}", className, ex.GetAllMessagesAndStackTrace()));

                            foreach (var log in classLogs.Value)
                            {
                                dataToUpdate[log.Id] = (int)NIEState.Failed;
                            }
                            continue;
                        }

                        if (Stopping) return;
                        Dictionary<NIELogGlobalIndex, NIEIndexData> filteredData;

                        try
                        {
                            // FilterInvalidLogs returns null when Stopping is set; the Stopping
                            // check below returns before that null is used.
                            filteredData = FilterInvalidLogs(classLogs.Value, indexDataByClassName, className, dataToUpdate);
                        }
                        catch (Exception ex)
                        {
                            LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "Error filtering invalid logs with ClassName [{0}]. StackTrace: {1}", className, ex.GetAllMessagesAndStackTrace()));

                            foreach (var log in classLogs.Value)
                            {
                                dataToUpdate[log.Id] = (int)NIEState.Failed;
                            }
                            continue;
                        }

                        // Returning from inside the try still runs the finally, but that skips
                        // persistence because Stopping is true.
                        if (Stopping) return;
                        // dictionary of log and NIEIndexData to update in index
                        GlobalIndexItem indexItem = null;

                        foreach (var log in filteredData.Keys)
                        {
                            try
                            {
                                if (Stopping) return;

                                // Read and unknown actions write nothing to the index, yet fall
                                // through to the Indexed state set after the switch.
                                switch (log.Action)
                                {
                                    case NIEActionEnum.Create:
                                        writeToFile = true;

                                        // For Create and Update the mapped value is non-null,
                                        // because FilterInvalidLogs only keeps non-Delete logs
                                        // that matched exactly one record.
                                        indexItem = IndexingServicesTransforms.Transform(filteredData[log]);
                                        Index(indexItem);

                                        break;

                                    case NIEActionEnum.Update:
                                        writeToFile = true;

                                        indexItem = IndexingServicesTransforms.Transform(filteredData[log]);
                                        Update(indexItem);

                                        break;

                                    case NIEActionEnum.Delete:
                                        writeToFile = true;
                                        // Delete needs no loaded data: the id is rebuilt from the
                                        // class name and NIEId, which is why FilterInvalidLogs
                                        // lets Delete logs through with a null value.
                                        Delete(GetUniqueId(log));
                                        break;

                                    case NIEActionEnum.Read:
                                        LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "Read Action: in log - {0}", GetLogInformation(log)));
                                        break;

                                    default:
                                        LogMessage(ReportType.Error, string.Format(CultureInfo.CurrentCulture, "Unknown Action: ({0}) in log - {1}", Enum.GetName(typeof(NIEActionEnum), log.Action), GetLogInformation(log)));
                                        break;
                                }

                                dataToUpdate[log.Id] = (int)NIEState.Indexed;
                            }
                            catch (Exception ex)
                            {
                                // A failure here, including the GlobalIndexException from
                                // GetUniqueId, affects only this log, which is marked Failed.
                                LogMessage(ReportType.Error, string.Format(CultureInfo.CurrentCulture, "Error in NIELogGlobalIndex: {0}. Error Message : {1}", GetLogInformation(log), ex.GetAllMessagesAndStackTrace()));
                                dataToUpdate[log.Id] = (int)NIEState.Failed;
                            }
                        }
                    }

                    // One commit per batch, made only when at least one Create, Update or Delete
                    // ran and the job is not stopping.
                    if (writeToFile && !Stopping)
                    {
                        IndexWriter.Commit();
                    }
                }
                catch (Exception ex)
                {
                    LogMessage(ReportType.Error, ex.GetAllMessagesAndStackTrace());

                    // The keys are copied to a list first, so that values can be reassigned while
                    // looping over them.
                    foreach (var key in dataToUpdate.Keys.ToList())
                    {
                        dataToUpdate[key] = (int)NIEState.NotProcessed;
                    }
                }
                finally
                {
                    // While stopping, states are not written, so unfinished logs stay as they are
                    // in the database.
                    if (!Stopping)
                    {
                        PersistLogToIndexState(dataToUpdate);
                    }
                }
            }
        }

        protected override IList<List<NIELogGlobalIndex>> GetNextItems(int maximumNumberOfItems)
        {
            var result = new List<List<NIELogGlobalIndex>>();

            // For example, 4 requested items with NumberOfLogsToLoad 250 loads up to 1000 logs.
            long docsToLoad = maximumNumberOfItems * NumberOfLogsToLoad;

            var businessTransactionName = "AlneDex.GlobalIndex.PooledGlobalIndexJob.GetNextItems";
            // Setup application info
            var applicationInfo = new ApplicationInfo
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            // Setup session info
            var sessionInfo = new SessionInfo
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };

            // Setup process info
            var processInfo = new ProcessInfo();

            // Create instance
            using (var businessTransaction = new BusinessTransaction(businessTransactionName, applicationInfo, sessionInfo, processInfo, false))
            {
                businessTransaction.ShouldCreateLog = false;

                var list = NIELogGenerated.Repository.NIELogItemsToIndex(docsToLoad);

                // A stop during the load returns an empty result and discards whatever was loaded.
                if (Stopping)
                {
                    return result;
                }

                if (list != null && list.Count > 0)
                {
                    // Split is only reached with a non-empty list, so every returned part holds at
                    // least one log.
                    result.AddRange(Split(list.ToList(), maximumNumberOfItems));
                }
            }
            return result;
        }

        private void Index(GlobalIndexItem indexItem)
        {
            IndexData indexData = null;

            // A create for a unique id that is already in the index becomes an update, so the
            // index never gets a second document for the same id; the lock keeps pooled executions
            // from both adding one.
            lock (_commitLocker)
            {
                if (!DocumentAlreadyIndexed(indexItem))
                {
                    indexData = new IndexData();
                    indexData.FillFields(indexItem);
                    indexData.FillDocument();
                    // Returning inside the lock block releases the lock; nothing is written for
                    // this item.
                    if (Stopping) return;
                    IndexWriter.IndexDocument(indexData.Document);
                }
                else
                {
                    // A create for an id already in the index becomes an update. Update takes no
                    // lock of its own and runs here while the lock is held.
                    Update(indexItem);
                }
            }
        }

        private void Update(GlobalIndexItem indexItem)
        {
            // The whole document is rebuilt from the item rather than patched field by field.
            IndexData indexData = new IndexData();
            indexData.FillFields(indexItem);
            indexData.FillDocument();

            if (Stopping) return;
            IndexWriter.UpdateDocument(indexData.Document);
        }

        private void Delete(string pUniqueId)
        {
            // Removes by the unique id that GetUniqueId builds, so it must match the id that Index
            // and Update stored.
            IndexWriter.DeleteDocument(pUniqueId);
        }

        private void PersistLogToIndexState(LongIntPairDataRecord logs)
        {
            if (logs != null && logs.Count > 0)
            {
                var businessTransactionName = "GlobalIndexAgentSetLogToIndexState";
                // Setup application info
                var applicationInfo = new ApplicationInfo
                {
                    ClientApplicationName = CommonSettings.ApplicationName,
                    ClientApplicationDateTime = DateTime.UtcNow
                };

                // Setup session info
                var sessionInfo = new SessionInfo
                {
                    ResponsibleUser = CommonSettings.SystemUserCode,
                    LoggedCompanyCode = CommonSettings.SystemCompanyCode
                };

                // Setup process info
                var processInfo = new ProcessInfo();

                // Create instance
                using (var businessTransaction = new BusinessTransaction(businessTransactionName, applicationInfo, sessionInfo, processInfo, false))
                {
                    businessTransaction.ShouldCreateLog = false;
                    // Every state in the batch is stamped with the same current UTC time.
                    NIELogGenerated.Repository.UpdateNieLogStateAndTime(logs, DateTime.UtcNow);
                }
            }
        }

        private string GetUniqueId(NIELogGlobalIndex log)
        {
            // Stays -1 when the class name has no dot, and that leads to the exception below.
            int index = -1;

            if (!string.IsNullOrWhiteSpace(log.NIEClassName))
            {
                index = log.NIEClassName.LastIndexOf(".");

                // The dot must exist and must not be the last character. For example,
                // "A.B.Customer" with NIEId 42 gives "Customer42", while "A.B." or "Customer"
                // throws.
                if (index >= 0 && log.NIEClassName.Length - 1 > index)
                {
                    return log.NIEClassName.Substring(index + 1, log.NIEClassName.Length - 1 - index) + log.NIEId.ToString();
                }
            }
            throw new GlobalIndexException(string.Format(CultureInfo.CurrentCulture, "Invalid NIELogGlobalIndex UniqueId '{0}' ClassName '{1}'", log.Id, log.NIEClassName));
        }

        private string GetLogInformation(NIELogGlobalIndex log)
        {
            return string.Format(CultureInfo.CurrentCulture, "Id:{0} NIEId:{1} NIEEntityUniqueCode:{2}  NIEClassName:[{3}]", log.Id, log.NIEId, log.NIEEntityUniqueCode, log.NIEClassName);
        }

        private Dictionary<NIELogGlobalIndex, NIEIndexData> FilterInvalidLogs(List<NIELogGlobalIndex> logs, CustomList<NIEIndexData> indexData, string nieClassName, LongIntPairDataRecord dataToUpdate)
        {
            var result = new Dictionary<NIELogGlobalIndex, NIEIndexData>();
            IEnumerable<NIEIndexData> indexList = null;

            // No loaded record carries this class name at all: Delete logs pass with a null value,
            // every other log is set to NotFoundInDatabase, and one summary message is logged for
            // the class.
            if (!indexData.Exists(data => data.NIEClassName == nieClassName))
            {
                var anyNotFound = false;

                foreach (var item in logs)
                {
                    if (Stopping) return null;
                    if (item.Action == NIEActionEnum.Delete)
                    {
                        result.Add(item, null);
                    }
                    else
                    {
                        anyNotFound = true;
                        // no index data loaded from database for this log (Class) - log index data is not in database - set not found state
                        dataToUpdate[item.Id] = (int)NIEState.NotFoundInDatabase;
                    }
                }

                if (anyNotFound) LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "No index data loaded from database from ClassName - {0}", nieClassName));
                return result;
            }

            foreach (var item in logs)
            {
                if (Stopping) return null;
                // The Where query is deferred, so each Count call below scans indexData again and
                // reflects any earlier Remove.
                indexList = indexData.Where(data => data.NIEClassName == item.NIEClassName && data.NIEId == item.NIEId);

                // Delete logs pass whatever the match count is; LastOrDefault yields null when
                // nothing matched.
                if (item.Action == NIEActionEnum.Delete || (indexList != null && indexList.Count() == 1))
                {
                    result.Add(item, indexList != null ? indexList.LastOrDefault() : null);
                }
                else if (indexList != null && indexList.Count() > 1)
                {
                    LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "Duplicate NIELogGlobalIndex: {0}", GetLogInformation(item)));
                    dataToUpdate[item.Id] = (int)NIEState.DuplicateDataInDatabase;

                    // remove first
                    indexData.Remove(indexList.FirstOrDefault());
                }
                else
                {
                    // no index data loaded from database for this log - log index data is not in database - set not found state
                    LogMessage(ReportType.EventError, string.Format(CultureInfo.CurrentCulture, "No index data loaded from database from Log - {0}", GetLogInformation(item)));
                    // The class has some loaded data, but none matched this log's NIEId.
                    dataToUpdate[item.Id] = (int)NIEState.NotFoundInDatabase;
                }
            }

            return result;
        }

        private bool DocumentAlreadyIndexed(GlobalIndexItem indexItem)
        {
            // The reader comes from the writer itself, so documents added earlier in the same
            // uncommitted batch count as already indexed; it is closed once counted.
            using (var reader = IndexWriter.IndexWriter.GetReader())
                return reader.DocFreq(new Lucene.Net.Index.Term(GlobalIndexFields.UniqueId.ToString(), indexItem.UniqueId)) > 0;
        }

        private void LogMessage(ReportType pReportType, string pMessage)
        {
            // A configured LogName takes precedence, and SourceName is used only when LogName is
            // null or whitespace.
            WriteEventEntry(pReportType, pMessage, !string.IsNullOrWhiteSpace(LogName) ? LogName : SourceName);
        }

        private IEnumerable<List<NIELogGlobalIndex>> Split(IEnumerable<NIELogGlobalIndex> list, int parts)
        {
            // Part size is rounded up. For example, 10 logs in 3 parts gives a size of 4, which
            // yields parts of 4, 4 and 2. The result can therefore hold fewer lists than
            // requested: 4 logs in 3 parts gives a size of 2 and only 2 lists.
            int partition = (int)Math.Ceiling((double)list.Count() / parts);

            List<List<NIELogGlobalIndex>> result = new List<List<NIELogGlobalIndex>>();
            List<NIELogGlobalIndex> current = new List<NIELogGlobalIndex>();
            result.Add(current);

            foreach (NIELogGlobalIndex item in list)
            {
                // A new part is started only when the next item arrives, so no empty trailing list
                // is added.
                if (current.Count >= partition)
                {
                    current = new List<NIELogGlobalIndex>();
                    result.Add(current);
                }

                current.Add(item);
            }
            return result;
        }

        #endregion Methods
    }
}
