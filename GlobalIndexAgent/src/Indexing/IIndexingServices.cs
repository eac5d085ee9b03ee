/*
 * Declares the contract for marking and processing log entries to index, and the index operations
 * available.
 */
namespace GlobalIndex.Agent.Indexing
{
    public interface IIndexingServices
    {
        long? MarkLogEntry2Index();
        void ProcessLogEntry2Index(long nieLogId, out IndexOperations indexOperation, out GlobalIndex.Library.Index.GlobalIndexItem item);
    }

    public enum IndexOperations
    {
        /// <summary>
        /// Adds a document to the index.
        /// </summary>
        Create,
        Delete,
        None,
        ReIndex
    }
}
