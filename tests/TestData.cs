using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;
using GlobalIndex.Agent.Library;
using GlobalIndex.Library.Index;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlobalIndex.Tests
{
    /// <summary>
    /// Lays out the store, archive and index that a test starts from (paths of the test App.config),
    /// and reads back the states and documents.
    /// </summary>
    internal static class TestData
    {
        public static void Reset(string p_storeContent)
        {
            foreach (string folder in new[] { "data/index", "data/repository", "data/archive" })
            {
                if (System.IO.Directory.Exists(folder))
                    System.IO.Directory.Delete(folder, true);
            }
            System.IO.Directory.CreateDirectory("data/archive");
            File.WriteAllText("data/store.xml", "<Store>" + p_storeContent.Replace('\'', '"') + "</Store>");
        }

        public static string Log(long p_id, long p_nieId, string p_action, string p_className = "Shop.Order", int p_state = 0)
        {
            return $"<NIELog Id='{p_id}' NIEId='{p_nieId}' NIEClassName='{p_className}' Action='{p_action}' IndexState='{p_state}'/>";
        }

        /// <summary>
        /// A record whose UniqueId is the last class name segment and the id, as deletes expect.
        /// </summary>
        public static string Row(long p_nieId, string p_attributes = "", string p_className = "Shop.Order")
        {
            return $"<NIEIndexData NIEClassName='{p_className}' NIEId='{p_nieId}' UniqueId='{p_className.Split('.').Last()}{p_nieId}' {p_attributes}/>";
        }

        public static void AddToStore(string p_element)
        {
            Store.Write(p_root => p_root.Add(XElement.Parse(p_element.Replace('\'', '"'))));
        }

        public static Dictionary<long, int> States()
        {
            return Store.Read(p_root => p_root.Elements("NIELog").ToDictionary(p_log => (long)p_log.Attribute("Id"), p_log => (int)p_log.Attribute("IndexState")));
        }

        /// <summary>
        /// Runs the job's loop until no entry is pending or taken, then stops it; the stopped job
        /// keeps no index file open.
        /// </summary>
        public static void RunUntilDone(SelfMonitoringAgentJob p_job)
        {
            p_job.StartJob();
            WaitFor(() => States().Values.All(p_state => p_state > 1));
            p_job.EndJob();
            Assert.DoesNotContain(File.ReadAllLines("/proc/self/maps"), p_line => p_line.Contains("data/index"));
        }

        public static void WaitFor(Func<bool> p_condition)
        {
            for (int i = 0; i < 300 && !p_condition(); i++)
                Thread.Sleep(100);
            Assert.True(p_condition());
        }

        /// <summary>
        /// Writes the items as the agent does: IndexData documents through a GlobalIndexWriter.
        /// </summary>
        public static void Index(params GlobalIndexItem[] p_items)
        {
            GlobalIndexWriter writer = new GlobalIndexWriter();
            foreach (GlobalIndexItem item in p_items)
            {
                IndexData indexData = new IndexData();
                indexData.FillFields(item);
                indexData.FillDocument();
                writer.IndexDocument(indexData.Document);
            }
            writer.Commit();
            writer.CloseIndexWriter();
        }

        public static List<Document> Documents(string p_uniqueId)
        {
            using (DirectoryReader reader = DirectoryReader.Open(FSDirectory.Open("data/index")))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                return searcher.Search(new TermQuery(new Term("UniqueId", p_uniqueId)), 10).ScoreDocs.Select(p_hit => searcher.Doc(p_hit.Doc)).ToList();
            }
        }
    }
}
