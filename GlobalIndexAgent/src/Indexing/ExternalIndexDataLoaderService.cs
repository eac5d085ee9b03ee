/*
 * Loads index data for entities of a named class, either many ids at once or a single id, and then
 * fills in each record's responsible user name from the users service. Each load opens an outer
 * BusinessTransaction under the system user and company with logging turned off. The bulk index
 * data transaction runs inside it, and names are filled before the outer one closes. The users
 * request takes its context from BusinessTransaction.CurrentContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Indexing;
using Fenlalio.CommonLibrary.Entities.Indexing.BusinessTransactions;
using AlneDex.Services.Community.Contracts.Users;

namespace GlobalIndex.Agent.Indexing
{
    public partial class ExternalIndexDataLoaderService
    {
        /// <summary>
        /// Returns an empty list, never null, for null or empty ids. Otherwise it returns the
        /// transaction's IndexData list as it is, with names filled in place.
        /// </summary>
        public CustomList<NIEIndexData> LoadEntityIndexData(string p_nieClassName, IEnumerable<long> p_nieIds)
        {
            CustomList<NIEIndexData> nieIndexDatas = null;
            // Count() walks the sequence, and building the CustomList walks it again, so a lazy
            // sequence is enumerated twice.
            if ((p_nieIds != null) && (p_nieIds.Count() > 0))
            {
                bool mustFillUserNames = false;
                using (BusinessTransaction bceLoadEntityIndexData = new BusinessTransaction("GlobalIndexAgentProcessLogEntry", new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo(), false))
                {
                    bceLoadEntityIndexData.ShouldCreateLog = false;
                    using (BaseGetBulkIndexDataBusinessTransaction bceGetBulkIndexData = this.CreateGetBulkIndexDataBusinessTransaction(p_nieClassName, out mustFillUserNames))
                    {
                        bceGetBulkIndexData.Input.Ids = new CustomList<long>(p_nieIds);
                        bceGetBulkIndexData.Execute();
                        nieIndexDatas = bceGetBulkIndexData.Output.IndexData;
                    }
                    // The return value of the fill is ignored because it changes the same list in
                    // place. When IndexData is null or empty, the fill does nothing.
                    if (mustFillUserNames)
                        this.FillResponsibleUserNames(nieIndexDatas);
                }
            }
            else
                return new CustomList<NIEIndexData>(0);

            return nieIndexDatas;
        }

        /// <summary>
        /// Returns null when the class name is null or empty, in which case no transaction or
        /// service call is made. It also returns null when the bulk transaction yields no rows.
        /// </summary>
        public NIEIndexData LoadEntityIndexData(string logClassName, long logId)
        {
            NIEIndexData nieIndexData = null;
            bool mustFillUserNames = false;

            if (!string.IsNullOrEmpty(logClassName))
            {
                // A one-element id list lets the single-record case reuse the bulk transaction.
                CustomList<long> ids = new CustomList<long>();
                ids.Add(logId);

                using (BusinessTransaction bceLoadEntityIndexData = new BusinessTransaction("GlobalIndexAgentProcessLogEntry", new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow }, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo(), false))
                {
                    bceLoadEntityIndexData.ShouldCreateLog = false;
                    using (BaseGetBulkIndexDataBusinessTransaction bceGetBulkIndexData = this.CreateGetBulkIndexDataBusinessTransaction(logClassName, out mustFillUserNames))
                    {
                        bceGetBulkIndexData.Input.Ids = ids;
                        bceGetBulkIndexData.Execute();
                        // If more than one row comes back, only the first is kept.
                        if (bceGetBulkIndexData.Output != null && bceGetBulkIndexData.Output.IndexData != null && bceGetBulkIndexData.Output.IndexData.Count > 0)
                            nieIndexData = bceGetBulkIndexData.Output.IndexData.FirstOrDefault();
                    }

                    if (nieIndexData != null)
                    {
                        if (mustFillUserNames)
                            this.FillResponsibleUserNames(nieIndexData);
                    }
                }
            }
            return nieIndexData;
        }

        /// <summary>
        /// Creates the bulk transaction for the class; names must be filled, and the fill skips
        /// records without a responsible user code.
        /// </summary>
        private BaseGetBulkIndexDataBusinessTransaction CreateGetBulkIndexDataBusinessTransaction(string p_nieClassName, out bool p_mustFillUserNames)
        {
            p_mustFillUserNames = true;
            return new BaseGetBulkIndexDataBusinessTransaction(p_nieClassName);
        }

        /// <summary>
        /// Collects the distinct non-blank user codes and resolves them all in one service call.
        /// For example, codes "A", " ", "A", "B" give the array ["A", "B"]. Records with blank
        /// codes keep their existing name.
        /// </summary>
        private CustomList<NIEIndexData> FillResponsibleUserNames(CustomList<NIEIndexData> p_nieIndexDatas)
        {
            string[] responsibleUserCodes = null;
            if (p_nieIndexDatas != null && p_nieIndexDatas.Count > 0)
            {
                responsibleUserCodes = p_nieIndexDatas
                    .Where(
                        p_nieIndexData => !string.IsNullOrWhiteSpace(p_nieIndexData.ResponsibleUserCode)
                        )
                    .Select(
                        p_nieIndexData => p_nieIndexData.ResponsibleUserCode
                        )
                    .Distinct().ToArray();

                if (responsibleUserCodes != null && responsibleUserCodes.Length > 0)
                {
                    FillResponsibleUserNames(p_nieIndexDatas, responsibleUserCodes);
                }
            }
            return p_nieIndexDatas;
        }

        /// <summary>
        /// Sends every code in one request. It then matches results back by UserCode and writes
        /// DisplayName onto every record that shares that code. A code with no match leaves its
        /// records' names unchanged.
        /// </summary>
        private void FillResponsibleUserNames(CustomList<NIEIndexData> p_nieIndexDatas, string[] p_responsibleUserCodes)
        {
            GetUserNamesByCodesResponseMessage response = null;
            GetUserNamesByCodesRequestMessage request;
            GetUserNamesByCodesQueryResultSetDataContract resultUser = null;

            using (UsersServiceClient svc = new UsersServiceClient())
            {
                request = new GetUserNamesByCodesRequestMessage(BusinessTransaction.CurrentContext)
                {
                    QueryParameters = new GetUserNamesByCodesQueryParametersDataContract
                    {
                        Codes = new Fenlalio.CommonLibrary.Collections.StringListDataRecord(p_responsibleUserCodes)
                    }
                };
                response = svc.GetUserNamesByCodes(request);
            }

            if (response != null && response.QueryResult != null && response.QueryResult.Count > 0)
            {
                foreach (string userCode in p_responsibleUserCodes)
                {
                    // SingleOrDefault throws InvalidOperationException if the service returns two
                    // entries with the same UserCode.
                    resultUser = response.QueryResult.Items.Where(p_resultUser => p_resultUser.UserCode == userCode).SingleOrDefault();
                    if (resultUser != null)
                    {
                        // ToList forces the assignment to run now, while resultUser still holds
                        // this code's match.
                        p_nieIndexDatas
                            .Where(p_nieIndexData => p_nieIndexData.ResponsibleUserCode == userCode)
                            .ToList()
                            .ForEach(p_nieIndexData => p_nieIndexData.ResponsibleUserName = resultUser.DisplayName)
                            ;
                    }
                }
            }
        }

        /// <summary>
        /// Single-record variant. It only skips null or empty codes, so a code of spaces is still
        /// sent, while the list variant filters it out with IsNullOrWhiteSpace.
        /// </summary>
        private void FillResponsibleUserNames(NIEIndexData nieIndexData)
        {
            if (!string.IsNullOrEmpty(nieIndexData.ResponsibleUserCode))
            {
                GetUserNamesByCodesResponseMessage response = null;
                StringListDataRecord codes = new StringListDataRecord();
                codes.Add(nieIndexData.ResponsibleUserCode);

                using (UsersServiceClient svc = new UsersServiceClient())
                {
                    GetUserNamesByCodesRequestMessage request = new GetUserNamesByCodesRequestMessage(BusinessTransaction.CurrentContext);
                    request.QueryParameters = new GetUserNamesByCodesQueryParametersDataContract();
                    request.QueryParameters.Codes = codes;
                    response = svc.GetUserNamesByCodes(request);
                }

                if (response != null && response.QueryResult != null && response.QueryResult.Count > 0)
                {
                    // The first returned entry is used without comparing its UserCode, because
                    // only one code was requested.
                    nieIndexData.ResponsibleUserName = response.QueryResult.FirstOrDefault().DisplayName;
                }
            }
        }
    }
}
