using GlobalIndex.Library.Analysis;
using GlobalIndex.Library.Configuration;
using Lucene.Net.Index;
using Lucene.Net.Store;

namespace GlobalIndex.Library.Index
{
    /// <summary>
    /// Writes documents to the index folder of the globalIndex section. The Lucene writer is opened on
    /// first use and again after CloseIndexWriter.
    /// </summary>
    public class GlobalIndexWriter
    {
        private readonly object _locker = new object();
        private IndexWriter _indexWriter;

        public IndexWriter IndexWriter
        {
            get
            {
                lock (_locker)
                {
                    if (_indexWriter == null)
                        _indexWriter = new IndexWriter(FSDirectory.Open(GlobalIndexConfigurationSection.Current.IndexFolder), new IndexWriterConfig(GlobalIndexAnalyzer.Version, GlobalIndexAnalyzer.Create()));
                    return _indexWriter;
                }
            }
        }

        public void IndexDocument(GlobalIndexDocument p_document)
        {
            IndexWriter.AddDocument(p_document.ToDocument());
        }

        /// <summary>
        /// Replaces the documents with the document's UniqueId, or adds it when there is none.
        /// </summary>
        public void UpdateDocument(GlobalIndexDocument p_document)
        {
            IndexWriter.UpdateDocument(UniqueIdTerm(p_document.UniqueId), p_document.ToDocument());
        }

        public void DeleteDocument(string p_uniqueId)
        {
            IndexWriter.DeleteDocuments(UniqueIdTerm(p_uniqueId));
        }

        public void Commit()
        {
            IndexWriter.Commit();
        }

        public void WaitForMerges()
        {
            IndexWriter.WaitForMerges();
        }

        public void CloseIndexWriter()
        {
            lock (_locker)
            {
                _indexWriter?.Dispose();
                _indexWriter = null;
            }
        }

        private static Term UniqueIdTerm(string p_uniqueId)
        {
            return new Term(GlobalIndexFields.UniqueId.ToString(), p_uniqueId);
        }
    }

    public static class IndexWriterExtensions
    {
        /// <summary>
        /// Lucene 3's IndexWriter.GetReader(): a reader over the writer's documents, committed or not.
        /// </summary>
        public static DirectoryReader GetReader(this IndexWriter p_indexWriter)
        {
            return DirectoryReader.Open(p_indexWriter, true);
        }
    }
}
