// Stand-ins for the outside servers: the maker's indexing and documents services, the community users
// service and the archive. No WCF channel: the clients answer from the XML store and the archive folder.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Logging;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.CommonLibrary.Contracts.Services.Indexing
{
    public class MarkLogEntry2IndexResponseMessage
    {
        public long? NIELogId { get; set; }
    }
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Indexing
{
    using Fenlalio.CommonLibrary.Contracts.Services.Indexing;

    public class MarkLogEntry2IndexRequestMessage : RequestMessage
    {
        public MarkLogEntry2IndexRequestMessage(RequestMessageInfo p_info) : base(p_info) { }
    }

    public class IndexingServiceClient : ServiceClient
    {
        /// <summary>
        /// Takes the lowest pending log entry and returns its id, or null when none is pending.
        /// </summary>
        public MarkLogEntry2IndexResponseMessage MarkLogEntry2Index(MarkLogEntry2IndexRequestMessage p_request)
        {
            return new MarkLogEntry2IndexResponseMessage { NIELogId = NIELogGenerated.Repository.NIELogItemsToIndex(1).Select(p_log => (long?)p_log.Id).FirstOrDefault() };
        }
    }
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Documents
{
    public class GetDocumentTypeRequestMessage : RequestMessage
    {
        public GetDocumentTypeRequestMessage(RequestMessageInfo p_info) : base(p_info) { }

        public string DocumentFileId { get; set; }
    }

    public class GetDocumentTypeQueryResultSetDataContract
    {
        /// <summary>
        /// A MIME type, such as "application/pdf".
        /// </summary>
        public string Type { get; set; }
    }

    public class GetDocumentTypeResponseMessage
    {
        public CustomList<GetDocumentTypeQueryResultSetDataContract> QueryResult { get; set; }
    }

    public class DocumentsServiceClient : ServiceClient
    {
        public GetDocumentTypeResponseMessage GetDocumentType(GetDocumentTypeRequestMessage p_request)
        {
            return new GetDocumentTypeResponseMessage
            {
                QueryResult = Store.Read(p_root => new CustomList<GetDocumentTypeQueryResultSetDataContract>(p_root.Elements("Document")
                    .Where(p_document => (string)p_document.Attribute("DocumentFileId") == p_request.DocumentFileId)
                    .Select(p_document => new GetDocumentTypeQueryResultSetDataContract { Type = (string)p_document.Attribute("Type") })))
            };
        }
    }
}

namespace AlneDex.Services.Community.Contracts.Users
{
    public class GetUserNamesByCodesQueryParametersDataContract
    {
        public StringListDataRecord Codes { get; set; }
    }

    public class GetUserNamesByCodesQueryResultSetDataContract
    {
        public string UserCode { get; set; }
        public string DisplayName { get; set; }
    }

    public class GetUserNamesByCodesRequestMessage : RequestMessage
    {
        public GetUserNamesByCodesRequestMessage(RequestMessageInfo p_info) : base(p_info) { }

        public GetUserNamesByCodesQueryParametersDataContract QueryParameters { get; set; }
    }

    public class GetUserNamesByCodesResponseMessage
    {
        public CustomList<GetUserNamesByCodesQueryResultSetDataContract> QueryResult { get; set; }
    }

    public class UsersServiceClient : ServiceClient
    {
        public GetUserNamesByCodesResponseMessage GetUserNamesByCodes(GetUserNamesByCodesRequestMessage p_request)
        {
            return new GetUserNamesByCodesResponseMessage
            {
                QueryResult = Store.Read(p_root => new CustomList<GetUserNamesByCodesQueryResultSetDataContract>(p_root.Elements("User")
                    .Where(p_user => p_request.QueryParameters.Codes.Contains((string)p_user.Attribute("UserCode")))
                    .Select(p_user => new GetUserNamesByCodesQueryResultSetDataContract { UserCode = (string)p_user.Attribute("UserCode"), DisplayName = (string)p_user.Attribute("DisplayName") })))
            };
        }
    }
}

namespace AlneDex.Archive.Client
{
    public class ClientArchive
    {
        /// <summary>
        /// Copies the file from the folder of appSetting ArchivePath into appSetting Repository and
        /// says whether it was in the archive. The stand-in has one folder and keeps the file's name,
        /// so p_folders and p_fileCopyNames are not used.
        /// </summary>
        public bool RetrieveFile(string p_fileId, string[] p_folders, string[] p_fileCopyNames, bool p_overwrite)
        {
            string source = Path.Combine(ConfigurationManager.AppSettings["ArchivePath"], p_fileId);
            if (!File.Exists(source))
                return false;

            string repository = ConfigurationManager.AppSettings["Repository"];
            Directory.CreateDirectory(repository);
            File.Copy(source, repository + p_fileId, p_overwrite);
            return true;
        }
    }
}
