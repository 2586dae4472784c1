/*
 * Opens the app's SQLite database file and builds the stores that share it. The constructor opens
 * an async and a blocking connection on the same file, both storing DateTime as ticks, and passes
 * both to the event and defibrillator stores, which create their own tables; then it creates the
 * sync-information table. It also reads and writes one sync record per provider name, inserting or
 * updating by ID.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using LANROLIA.MobileClient.Models;
using Serilog;

namespace LANROLIA.MobileClient.Database
{
    public class DBFirstAider
    {
        protected ILogger ClassLog { get; } = Log.ForContext<DBFirstAider>();
        private readonly SQLiteAsyncConnection m_database = null;
        private readonly SQLiteConnection m_syncDatabase = null;
        

        public DBFirstAider()
        {
            try
            {
                // LocalApplicationData is created if it is missing, so the folder exists before
                // SQLite opens the file.
                string dbPath = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create),
                    "FirstAider.db3");
                ClassLog.Information("Creating database at path {DBPath}", dbPath);

                m_database = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
                m_syncDatabase = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
                EventInformation = new DBEventInformation(m_database, m_syncDatabase);
                DefibrillatorInformation = new DBDefibrillatorInfos(m_database, m_syncDatabase);

                m_database.CreateTableAsync<DBSyncInformationEntry>().Wait();
            }
            catch (Exception e)
            {
                ClassLog.Fatal(e, "Database could not being created cause exception");
                // Don't set the database if we have an error at this point. Et least
                // we know that we have segmentation faults otherwhise
                m_database = null;
            }
        }

        /// <summary>
        /// Returns null when no entry has this provider name; if several match, FirstOrDefault
        /// returns just one of them.
        /// </summary>
        public Task<DBSyncInformationEntry> GetSyncProviderInfo(string syncProvider)
        {
             return m_database.
                Table<DBSyncInformationEntry>()
                .Where(e => e.SyncProvider == syncProvider)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Entries without a provider name are never stored, since they could not be looked up
        /// again.
        /// </summary>
        public async Task SetSyncProviderInfo(DBSyncInformationEntry info)
        {
            if(string.IsNullOrEmpty(info.SyncProvider))
                return;
            
            // ID 0 means a new record: insert it and let it receive an auto-increment ID;
            // otherwise update the row with that ID.
            if (info.ID != 0)
            {
                await m_database.UpdateAsync(info);
            }
            else
            {
                await m_database.InsertAsync(info);
            }
        }

        public DBEventInformation EventInformation { get; private set; }

        public DBDefibrillatorInfos DefibrillatorInformation { get; private set; }
    }
}
