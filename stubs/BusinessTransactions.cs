// Stand-in for the maker's business transactions (Fenlalio.CommonLibrary.BusinessTransactions) and SOA
// request info (Fenlalio.CommonLibrary.SOA). There is no database transaction: a transaction only gives
// its thread the context that service requests take.
using System;
using Fenlalio.CommonLibrary.SOA;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo { }

    public class BusinessTransaction : IDisposable
    {
        [ThreadStatic]
        private static BusinessTransaction _current;

        private readonly BusinessTransaction _outer;
        private readonly ApplicationInfo _applicationInfo;
        private readonly SessionInfo _sessionInfo;

        public BusinessTransaction(string p_name, ApplicationInfo p_applicationInfo, SessionInfo p_sessionInfo, ProcessInfo p_processInfo)
            : this(p_name, p_applicationInfo, p_sessionInfo, p_processInfo, true)
        {
        }

        public BusinessTransaction(string p_name, ApplicationInfo p_applicationInfo, SessionInfo p_sessionInfo, ProcessInfo p_processInfo, bool p_transactional)
        {
            _applicationInfo = p_applicationInfo;
            _sessionInfo = p_sessionInfo;
            _outer = _current;
            _current = this;
        }

        public bool ShouldCreateLog { get; set; } = true;

        /// <summary>
        /// The request info of the innermost transaction open on this thread, or null.
        /// </summary>
        public static RequestMessageInfo CurrentContext => _current == null ? null : new RequestMessageInfo
        {
            ApplicationName = _current._applicationInfo.ClientApplicationName,
            CompanyCode = _current._sessionInfo.LoggedCompanyCode,
            UserCode = _current._sessionInfo.ResponsibleUser
        };

        public void Dispose()
        {
            _current = _outer;
        }
    }
}

namespace Fenlalio.CommonLibrary.SOA
{
    public class RequestMessageInfo
    {
        public string ApplicationName { get; set; }
        public string CompanyCode { get; set; }
        public string UserCode { get; set; }
    }

    public abstract class RequestMessage
    {
        protected RequestMessage(RequestMessageInfo p_info)
        {
            Info = p_info;
        }

        public RequestMessageInfo Info { get; }
    }

    /// <summary>
    /// Service clients of the stand-ins read the store in process: there is no channel to close.
    /// </summary>
    public abstract class ServiceClient : IDisposable
    {
        public void Dispose() { }
    }
}
