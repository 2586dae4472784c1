/*
 * Keeps the locally stored event areas and finds the one that contains a position. As in the
 * defibrillator store, blocking ByTransaction methods run on the sync connection between
 * StartTransaction and CommitTransaction or RevertTransaction, and the rest use the async
 * connection. Rows are found by ServerId; GetOrCreate returns an unsaved entry with ID 0 when none
 * exists, and the Set methods insert or update by ID. GetEventAtPosition narrows candidates with
 * an SQL bounding-box filter on the Min/Max columns that each entry derives from its polygon, then
 * tests each candidate's polygon in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using LANROLIA.Common.Framework.AEDDB;
using LANROLIA.MobileClient.Generated;
using Serilog;
using LANROLIA.Common.PositionUtils;

namespace LANROLIA.MobileClient.Database
{
    public class DBEventInformation
    {
        protected ILogger ClassLog { get; private set; } = Log.ForContext<DBEventInformation>();

        private SQLiteAsyncConnection m_db = null;
        private SQLiteConnection m_syncDb = null;
        
        /// <summary>
        /// Creates the EventInformation table if needed; a failure is logged, not thrown, so the
        /// object exists either way.
        /// </summary>
        public DBEventInformation(SQLiteAsyncConnection db, SQLiteConnection syncDb)
        {
            try
            {
                m_syncDb = syncDb;
                m_db = db;
                m_db.CreateTableAsync<DBEventInformationEntry>().Wait();
            }
            catch (Exception e)
            {
                ClassLog.Fatal(e, "Table could not being created cause exception");
            }
        }

        public void StartTransaction()
        {
            m_syncDb.BeginTransaction();
        }

        /// <summary>
        /// Removes entries whose EndTime is strictly earlier than comparisonTime and returns how
        /// many; an event ending exactly at comparisonTime is kept.
        /// </summary>
        public int DeleteOldEntriesByTransaction(DateTime comparisonTime)
        {
            return m_syncDb.Table<DBEventInformationEntry>().Delete(eventInfo => eventInfo.EndTime < comparisonTime);
        }

        public int DeleteEntryByTransaction(int serverId)
        {
            return m_syncDb.Table<DBEventInformationEntry>().Delete(eventInfo => eventInfo.ServerId == serverId);
        }

        /// <summary>
        /// An unknown ServerId yields a new unsaved entry with ID 0 holding only the ServerId;
        /// SetEventInfoByTransaction then inserts it.
        /// </summary>
        public DBEventInformationEntry GetOrCreateEntryByTransaction(int serverId)
        {
            var returnValue = m_syncDb.Table<DBEventInformationEntry>().FirstOrDefault(info => info.ServerId == serverId);

            if (returnValue == null)
            {
                // Create a new query object wich can be saved later
                return new DBEventInformationEntry
                {
                    ServerId = serverId
                };
            }

            return returnValue;
        }

        /// <summary>
        /// ID 0 means not yet stored, so the entry is inserted and receives its auto-increment ID;
        /// any other ID updates that row.
        /// </summary>
        public void SetEventInfoByTransaction(DBEventInformationEntry info)
        {
            if (info.ID != 0)
            {
                m_syncDb.Update(info);
            }
            else
            {
                m_syncDb.Insert(info);
            }
        }
        
        public void CommitTransaction()
        {
            m_syncDb.Commit();
        }
        public void RevertTransaction()
        {
            m_syncDb.Rollback();
        }





#region
        /// <summary>
        /// Counted on the blocking connection, so inside an open transaction it includes
        /// uncommitted changes.
        /// </summary>
        public int GetNoOfEntries()
        {
            return m_syncDb.Table<DBEventInformationEntry>().Count();
        }
#endregion
        
        
        /// <summary>
        /// Returns the query without running it; the caller filters or executes it.
        /// </summary>
        public AsyncTableQuery<DBEventInformationEntry> GetAllEventInformation()
        {
            return m_db.Table<DBEventInformationEntry>();
        }

        public async Task<int> DeleteOldEntries(DateTime comparisonTime)
        {
            return await m_db.Table<DBEventInformationEntry>().DeleteAsync(eventInfo => eventInfo.EndTime < comparisonTime);
        }

        public async Task<DBEventInformationEntry> GetOrCreateEntry(int serverId)
        {
            var returnValue = await m_db.Table<DBEventInformationEntry>().FirstOrDefaultAsync(info => info.ServerId == serverId);

            if (returnValue == null)
            {
                // Create a new query object wich can be saved later
                return new DBEventInformationEntry
                {
                    ServerId = serverId
                };
            }

            return returnValue;
        }

        public async Task<int> DeleteEntry(int serverId)
        {
            return await m_db.Table<DBEventInformationEntry>().DeleteAsync(eventInfo => eventInfo.ServerId == serverId);
        }

        public async Task<DBEventInformationEntry> GetEntry(int serverId)
        {
            return await m_db.Table<DBEventInformationEntry>().FirstOrDefaultAsync(info => info.ServerId == serverId);
        }

        /// <summary>
        /// Returns void rather than a Task, so the caller cannot await it and carries on before the
        /// update or insert has finished.
        /// </summary>
        public async void SetEventInfo(DBEventInformationEntry info)
        {
            if (info.ID != 0)
            {
                await m_db.UpdateAsync(info);
            }
            else
            {
                await m_db.InsertAsync(info);
            }
        }

        public async Task<int> ClearAllEventInfos()
        {
            return await m_db.DeleteAllAsync<DBEventInformationEntry>();
        }

        /// <summary>
        /// Returns the first event, in the order the query yields them, whose polygon contains the
        /// point, or null. The rough test is inclusive only on MinLat: a point exactly on MaxLat or
        /// on either longitude bound is dropped before the polygon test. Entries stored through
        /// FromDto without polygon points keep MinLat 1000 and MaxLat -1000 and so never pass.
        /// </summary>
        public async Task<DBEventInformationEntry> GetEventAtPosition(double latitude, double longitude)
        {
            List<DBEventInformationEntry> matchingRoughAreaList =
                await m_db.Table<DBEventInformationEntry>().Where(
                    entry => latitude >= entry.MinLat &&
                             longitude > entry.MinLong &&
                             latitude < entry.MaxLat &&
                             longitude < entry.MaxLong).ToListAsync();

            DBEventInformationEntry matchingArea = null;
            // Do the exact search in-memory because SQLite cannot do it =(
            foreach (var area in matchingRoughAreaList)
            {
                // A point inside the bounding box can still lie outside a non-rectangular polygon,
                // e.g. in the missing corner of an L shape; such areas are logged and skipped.
                if (LocationUtils.IsPointInsideArea(latitude, longitude, area.AreaPolygonPoints))
                {
                    matchingArea = area;
                    // When areas overlap, the first containing one wins and later ones are not
                    // checked.
                    break;
                }
                ClassLog.Debug("Rough area does not match exact area coordinates: Checking area '{AreaName}' with coordinates '{Coordinates}' if location ({Lat},{Long}) is inside",
                    area.EventName, area.AreadPolygon, latitude, longitude);
            }

            if (matchingArea != null)
            {
                ClassLog.Debug("Area found: area '{AreaName}' with coordinates '{Coordinates}' matches current location ({Lat},{Long})",
                    matchingArea.EventName, matchingArea.AreadPolygon, latitude, longitude);
            }
            else
            {
                 ClassLog.Debug("No Area found matching current location ({Lat},{Long})",
                     latitude, longitude);
            }

            return matchingArea;
        }
    }

}
