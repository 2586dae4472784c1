/*
 * Maps one SyncInfo row: a sync provider name with the time of its last sync, stored as ticks by
 * the connection settings.
 */
using System;
using SQLite;

namespace LANROLIA.MobileClient.Database
{
    [TableAttribute("SyncInfo")]
    public class DBSyncInformationEntry
    {
        public DBSyncInformationEntry()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string SyncProvider { get; set; }

        public DateTime LastSync { get; set; }

    }
}
