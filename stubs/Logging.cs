// Stand-in for the maker's change-log entities and their generated repository
// (Fenlalio.CommonLibrary.Entities.Logging), on the XML store. Stored states: 0 not processed,
// 1 taken, 2 indexed, 3 failed, 4 not found in the database, 5 duplicate data in the database.
using System;
using System.Linq;
using System.Xml.Linq;
using Fenlalio.CommonLibrary.Collections;

namespace Fenlalio.CommonLibrary.Entities.Logging
{
    /// <summary>
    /// Modify and Edit are the names other callers give to Update.
    /// </summary>
    public enum NIEActionEnum
    {
        Create,
        Update,
        Delete,
        Read,
        Modify = Update,
        Edit = Update
    }

    public enum NIELogIndexStateEnum
    {
        Indexed = 2,
        Succes = 2,
        Error = 3,
        SkipWithError = 3,
        SkipNotFound = 4
    }

    public enum NIEState
    {
        NotProcessed = 0,
        Indexed = 2,
        Failed = 3,
        NotFoundInDatabase = 4,
        DuplicateDataInDatabase = 5
    }

    public class NIELog
    {
        public long Id { get; set; }
        public long NIEId { get; set; }
        public string NIEClassName { get; set; }
        public NIEActionEnum Action { get; set; }
        public NIELogIndexStateEnum IndexState { get; set; }
        public DateTime IndexEndTime { get; set; }

        /// <summary>
        /// Writes the entry's state and end time back to the store.
        /// </summary>
        public void Persist()
        {
            NIELogGenerated.Repository.UpdateNieLogStateAndTime(new LongIntPairDataRecord { { Id, (int)IndexState } }, IndexEndTime);
        }
    }

    public class NIELogGlobalIndex : NIELog
    {
        public string NIEEntityUniqueCode { get; set; }
    }

    public static class NIELogGenerated
    {
        private const int Taken = 1;

        public static class Repository
        {
            public static NIELog GetById(long p_id)
            {
                return Store.Read(p_root => p_root.Elements("NIELog").Where(p_log => (long)p_log.Attribute("Id") == p_id).Select(ToLog).FirstOrDefault());
            }

            /// <summary>
            /// Takes the lowest-id entries not processed yet, at most p_maximum, and marks them taken.
            /// </summary>
            public static CustomList<NIELogGlobalIndex> NIELogItemsToIndex(long p_maximum)
            {
                CustomList<NIELogGlobalIndex> logs = new CustomList<NIELogGlobalIndex>();
                Store.Write(p_root =>
                {
                    foreach (XElement log in p_root.Elements("NIELog").Where(p_log => State(p_log) == 0).OrderBy(p_log => (long)p_log.Attribute("Id")).Take((int)Math.Min(p_maximum, int.MaxValue)))
                    {
                        log.SetAttributeValue("IndexState", Taken);
                        logs.Add(ToLog(log));
                    }
                });
                return logs;
            }

            public static void UpdateNieLogStateAndTime(LongIntPairDataRecord p_states, DateTime p_time)
            {
                Store.Write(p_root =>
                {
                    foreach (XElement log in p_root.Elements("NIELog").Where(p_log => p_states.ContainsKey((long)p_log.Attribute("Id"))))
                    {
                        log.SetAttributeValue("IndexState", p_states[(long)log.Attribute("Id")]);
                        log.SetAttributeValue("IndexEndTime", p_time);
                    }
                });
            }

            /// <summary>
            /// Gives the entries left taken by an earlier run back to the not processed state.
            /// </summary>
            public static void RecoverNIELogs()
            {
                Store.Write(p_root =>
                {
                    foreach (XElement log in p_root.Elements("NIELog").Where(p_log => State(p_log) == Taken))
                        log.SetAttributeValue("IndexState", 0);
                });
            }

            private static int State(XElement p_log) => (int?)p_log.Attribute("IndexState") ?? 0;

            private static NIELogGlobalIndex ToLog(XElement p_log)
            {
                return new NIELogGlobalIndex
                {
                    Id = (long)p_log.Attribute("Id"),
                    NIEId = (long)p_log.Attribute("NIEId"),
                    NIEClassName = (string)p_log.Attribute("NIEClassName"),
                    NIEEntityUniqueCode = (string)p_log.Attribute("NIEEntityUniqueCode"),
                    Action = (NIEActionEnum)Enum.Parse(typeof(NIEActionEnum), (string)p_log.Attribute("Action")),
                    IndexState = (NIELogIndexStateEnum)State(p_log),
                    IndexEndTime = (DateTime?)p_log.Attribute("IndexEndTime") ?? default(DateTime)
                };
            }
        }
    }
}
