using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LANROLIA.MobileClient.Database;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.ServerCommunication;
using Serilog;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Brings the local database (event areas and defibrillators) up to date with the server.
    /// Areas are fetched whole (those not yet ended); defibrillators page by page, only those
    /// changed since the last successful sync, whose time is kept with SetSyncProviderInfo.
    /// The counts and the time of the last sync are bindable (AboutPage).
    /// </summary>
    public class DBSynchronisationManager : INotifyPropertyChanged
    {
        public const string DefibrillatorsSyncProvider = "Defibrillators";

        /// <summary>
        /// Defibrillators per request; a page must stay below the client's response limit of
        /// 256000 bytes.
        /// </summary>
        private const int c_defibrillatorPageSize = 100;

        private static DBSynchronisationManager s_instance;

        private readonly object m_syncLock = new object();
        private Task m_runningSync;
        private DBFirstAider m_database;

        private bool m_dbSyncInProgress;
        private DateTime m_lastSyncRun;
        private int m_noOfAvailableAreas;
        private int m_noOfAvailableDefibrillators;

        protected ILogger ClassLog { get; } = Log.ForContext<DBSynchronisationManager>();

        public static DBSynchronisationManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DBSynchronisationManager();
                }
                return s_instance;
            }
        }

        public DBSynchronisationManager()
        {
        }

        /// <summary>
        /// The database written to: the app's (App.Database) unless another one is set.
        /// </summary>
        public DBFirstAider Database
        {
            get => m_database ?? Views.App.Database;
            set => m_database = value;
        }

        public bool DBSyncInProgress
        {
            get => m_dbSyncInProgress;
            private set => SetField(ref m_dbSyncInProgress, value);
        }

        /// <summary>
        /// Local time at which the last successful defibrillator sync started; MinValue if there
        /// was none.
        /// </summary>
        public DateTime LastSyncRun
        {
            get => m_lastSyncRun;
            private set => SetField(ref m_lastSyncRun, value);
        }

        public int NoOfAvailableAreas
        {
            get => m_noOfAvailableAreas;
            private set => SetField(ref m_noOfAvailableAreas, value);
        }

        public int NoOfAvailableDefibrillators
        {
            get => m_noOfAvailableDefibrillators;
            private set => SetField(ref m_noOfAvailableDefibrillators, value);
        }

        /// <summary>
        /// Runs one sync. While a sync runs, further calls return the running one. Failures are
        /// logged; what was committed before stays, and the next sync starts again from the last
        /// successful one.
        /// </summary>
        public Task DoSync()
        {
            lock (m_syncLock)
            {
                if (m_runningSync == null || m_runningSync.IsCompleted)
                {
                    m_runningSync = Task.Run(RunSync);
                }
                return m_runningSync;
            }
        }

        private async Task RunSync()
        {
            var db = Database;
            if (db?.EventInformation == null || db.DefibrillatorInformation == null)
            {
                ClassLog.Error("DB sync not possible: no database");
                return;
            }

            DBSyncInProgress = true;
            try
            {
                await UpdateStatistics(db);
                await SyncAreas(db);
                await SyncDefibrillators(db);
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "DB sync failed");
            }
            finally
            {
                await UpdateStatistics(db);
                DBSyncInProgress = false;
            }
        }

        /// <summary>
        /// Replaces the stored areas by the server's current ones: ended areas and areas the
        /// server no longer has are deleted, the others inserted or updated.
        /// </summary>
        private async Task SyncAreas(DBFirstAider db)
        {
            var syncStart = DateTime.UtcNow;
            var areas = await ServerCommunicationManager.Instance.AreasService.Get(ToIsoDate(syncStart));
            if (areas == null)
            {
                ClassLog.Information("Areas could not be retrieved from the server");
                return;
            }

            // Read before the transaction: the async connection must not be used while the
            // synchronous one holds it.
            var storedAreas = await db.EventInformation.GetAllEventInformation().ToListAsync();
            var serverIds = new HashSet<int>(areas.Where(a => a != null).Select(a => a.Id));

            var eventInfo = db.EventInformation;
            eventInfo.StartTransaction();
            try
            {
                eventInfo.DeleteOldEntriesByTransaction(syncStart);
                foreach (var stored in storedAreas.Where(s => !serverIds.Contains(s.ServerId)))
                {
                    eventInfo.DeleteEntryByTransaction(stored.ServerId);
                }

                foreach (var area in areas)
                {
                    if (area == null || area.IsOrganisationUnit || !area.Type.HasValue)
                    {
                        continue;
                    }
                    var entry = eventInfo.GetOrCreateEntryByTransaction(area.Id);
                    entry.FromDto(area);
                    eventInfo.SetEventInfoByTransaction(entry);
                }
                eventInfo.CommitTransaction();
            }
            catch (Exception)
            {
                eventInfo.RevertTransaction();
                throw;
            }

            ClassLog.Information("Areas synchronized: {Count} received", areas.Count);
        }

        /// <summary>
        /// Fetches the defibrillators changed since the last successful sync page by page (an
        /// empty page ends it) and commits each page. The sync time is stored only when every
        /// page arrived.
        /// </summary>
        private async Task SyncDefibrillators(DBFirstAider db)
        {
            var syncStart = DateTime.UtcNow;
            var syncInfo = await db.GetSyncProviderInfo(DefibrillatorsSyncProvider);
            // Stored as ticks, which lose the kind: the sync times are UTC.
            var isoDate = syncInfo == null ? string.Empty : ToIsoDate(DateTime.SpecifyKind(syncInfo.LastSync, DateTimeKind.Utc));

            var defiInfo = db.DefibrillatorInformation;
            int skip = 0;
            while (true)
            {
                var page = await ServerCommunicationManager.Instance.DefibrillatorService.Get(skip, c_defibrillatorPageSize, isoDate);
                if (page == null)
                {
                    ClassLog.Information("Defibrillators could not be retrieved from the server (skip={Skip})", skip);
                    return;
                }
                if (page.Count == 0)
                {
                    break;
                }

                defiInfo.StartTransaction();
                try
                {
                    foreach (var dto in page)
                    {
                        StoreDefibrillator(defiInfo, dto);
                    }
                    defiInfo.CommitTransaction();
                }
                catch (Exception)
                {
                    defiInfo.RevertTransaction();
                    throw;
                }
                skip += page.Count;
            }

            StoreSyncTime(db, syncInfo, DefibrillatorsSyncProvider, syncStart);
            LastSyncRun = syncStart.ToLocalTime();
            ClassLog.Information("Defibrillators synchronized: {Count} changes since '{Since}'", skip, isoDate);
        }

        private void StoreDefibrillator(DBDefibrillatorInfos defiInfo, DefibrillatorProxy dto)
        {
            if (dto == null)
            {
                return;
            }
            if (dto.IsDeleted)
            {
                defiInfo.DeleteDefibrillatorByTransaction(dto.Id);
                return;
            }
            if (dto.Position == null)
            {
                ClassLog.Error("Defibrillator {Id} has no position and is skipped", dto.Id);
                return;
            }

            var entry = defiInfo.GetOrCreateDefibrillatorByTransaction(dto.Id);
            entry.FromDto(dto);
            defiInfo.SetDefibrillatorByTransaction(entry);
            defiInfo.UpdateDefibrillatorNotesByTransaction(entry, dto.Notes);
            defiInfo.UpdateDefibrillatorPositionDescriptionsByTransaction(entry, dto.PositionDescriptions);
        }

        private static void StoreSyncTime(DBFirstAider db, DBSyncInformationEntry info, string provider, DateTime syncTime)
        {
            if (info == null)
            {
                info = new DBSyncInformationEntry { SyncProvider = provider };
            }
            info.LastSync = syncTime;
            db.SetSyncProviderInfo(info);
        }

        private async Task UpdateStatistics(DBFirstAider db)
        {
            try
            {
                NoOfAvailableAreas = db.EventInformation.GetNoOfEntries();
                NoOfAvailableDefibrillators = db.DefibrillatorInformation.GetDefibrillatorCount();
                if (LastSyncRun == DateTime.MinValue)
                {
                    var info = await db.GetSyncProviderInfo(DefibrillatorsSyncProvider);
                    if (info != null)
                    {
                        LastSyncRun = DateTime.SpecifyKind(info.LastSync, DateTimeKind.Utc).ToLocalTime();
                    }
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "DB statistics could not be read");
            }
        }

        /// <summary>
        /// UTC in the form 2024-05-01T12:00:00Z: the proxies put it into the query unescaped,
        /// and a '+' of an offset would arrive as a space.
        /// </summary>
        private static string ToIsoDate(DateTime utcTime)
        {
            return utcTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
