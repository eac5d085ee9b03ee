/*
 * Gets the text content of an index item's external file. The item's ExternalFiles value is
 * treated as a file hash name, which is used to fetch the file through ClientArchive and to look
 * up the document type for its extension. Both results feed GlobalIndexDocumentParser.
 */
namespace GlobalIndex.Agent.Library
{
    using System;
    using Fenlalio.CommonLibrary.Common;
    using GlobalIndex.Library.Exceptions;
    using GlobalIndex.Library.Util;
    using GlobalIndex.Library.Index;
    using AlneDex.Archive.Client;
    using System.Collections.Generic;
    using System.Configuration;
    using Fenlalio.CommonLibrary.Services.Contracts.Documents;

    public static class DocumentContentRetriever
    {
        /// <summary>
        /// Returns an empty string, with no archive or service call, when ExternalFiles is null or
        /// empty.
        /// </summary>
        public static string GetDocumentsContent(GlobalIndexItem item)
        {
            string fileHashName = item.ExternalFiles;

            string text = string.Empty;
            if (!String.IsNullOrEmpty(fileHashName))
            {
                try
                {
                    List<string> folders = new List<string>();
                    List<string> fileCopyNames = new List<string>();
                    bool result = new ClientArchive().RetrieveFile(fileHashName, folders.ToArray(), fileCopyNames.ToArray(), true);

                    string path = "";
                    if (result)
                    {
                        // The Repository setting and the hash name are joined with no separator,
                        // so the setting must end with one.
                        path = ConfigurationManager.AppSettings["Repository"] + fileHashName;
                    }

                    string fileExt = GetDocumentExtension(fileHashName);
                    GlobalIndexDocumentParser parser = new GlobalIndexDocumentParser(path, fileExt);
                    text = parser.ParsedDocumentContent();

                }
                catch (Exception ex)
                {
                    throw new ToDoException(string.Format("IndexAgent.GetDocuments : {0}", ex.Message));
                }
            }

            return text;
        }

        /// <summary>
        /// Returns the lowercased part after the first '/' of the first returned type. For example,
        /// "application/PDF" gives "pdf". It returns an empty string when the service returns no
        /// types.
        /// </summary>
        private static string GetDocumentExtension(string fileHashName)
        {
            string result = string.Empty;
            using (DocumentsServiceClient svc = new DocumentsServiceClient())
            {
                GetDocumentTypeRequestMessage request = new GetDocumentTypeRequestMessage(
                    new Fenlalio.CommonLibrary.SOA.RequestMessageInfo
                    {
                        ApplicationName = CommonSettings.ApplicationName,
                        CompanyCode = CommonSettings.SystemCompanyCode,
                        UserCode = CommonSettings.SystemUserCode
                    }
                    )
                {
                    DocumentFileId = fileHashName
                };

                var response = svc.GetDocumentType(request);
                if (response.QueryResult != null && response.QueryResult.Count > 0)
                {
                    result = response.QueryResult.Items[0].Type;
                    result = result.Split('/')[1].ToLower();
                }
            }
            return result;
        }
    }
}
