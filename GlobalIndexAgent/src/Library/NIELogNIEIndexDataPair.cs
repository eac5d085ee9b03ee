/*
 * Pairs a log entry with the index data it refers to, and checks in the constructor that both are
 * present when needed. Both values are read-only once the pair is built.
 */
using System;
using Fenlalio.CommonLibrary.Entities.Indexing;
using Fenlalio.CommonLibrary.Entities.Logging;

namespace GlobalIndex.Agent.Library
{
    public class NIELogNIEIndexDataPair
    {
        #region Members

        private readonly NIEIndexData _indexData;
        private readonly NIELog _log;
        #endregion

        #region Properties

        internal NIELog Log
        {
            get { return _log; }
        }

        internal NIEIndexData IndexData
        {
            get { return _indexData; }
        }

        #endregion

        #region Constructors

        internal NIELogNIEIndexDataPair(NIELog p_log, NIEIndexData p_indexData)
        {
            if (p_log == null) throw new ArgumentNullException("p_log");
            // Only a delete action may come without index data, so a null index data argument
            // throws for any other action.
            if (p_log.Action != NIEActionEnum.Delete && p_indexData == null) throw new ArgumentNullException("p_indexData");

            _log = p_log;
            _indexData = p_indexData;
        }

        #endregion
    }
}
