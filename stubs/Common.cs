// Stand-in for the maker's common library settings and helpers (Fenlalio.CommonLibrary.Common).
using System;
using System.Configuration;

namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        public static string ApplicationName => ConfigurationManager.AppSettings["ApplicationName"];
        public static string SystemUserCode => ConfigurationManager.AppSettings["SystemUserCode"];
        public static string SystemCompanyCode => ConfigurationManager.AppSettings["SystemCompanyCode"];
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions, with their stack traces.
        /// </summary>
        public static string GetAllMessagesAndStackTrace(this Exception p_exception) => p_exception.ToString();
    }
}
