// Stand-in for the maker's database (the NIELog and entity tables): one XML file named by appSetting
// StorePath, read and rewritten under one lock. Elements and attributes are named as the stub entities
// and their properties (see the README).
using System;
using System.Configuration;
using System.Xml.Linq;

namespace Fenlalio.CommonLibrary.Entities
{
    public static class Store
    {
        private static readonly object _locker = new object();

        private static string StorePath => ConfigurationManager.AppSettings["StorePath"];

        public static T Read<T>(Func<XElement, T> p_read)
        {
            lock (_locker)
            {
                return p_read(XDocument.Load(StorePath).Root);
            }
        }

        public static void Write(Action<XElement> p_write)
        {
            lock (_locker)
            {
                XDocument document = XDocument.Load(StorePath);
                p_write(document.Root);
                document.Save(StorePath);
            }
        }
    }
}
