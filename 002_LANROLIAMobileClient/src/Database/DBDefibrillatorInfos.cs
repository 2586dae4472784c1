/*
 * Stores defibrillator rows and their per-language notes and location descriptions in SQLite, and
 * answers nearest-defibrillator queries. Most operations come in two forms: the ByTransaction
 * methods use the blocking connection and are meant to run between StartTransaction and
 * CommitTransaction or RevertTransaction, while the async methods use the async connection with no
 * shared transaction. Child rows point at a defibrillator through its server DefibrillatorId
 * rather than the local Id, so deletes remove children first and then the parent. GetOrCreate
 * followed by Set is the update-or-insert path: a missing row comes back unsaved with Id 0, and
 * Set then inserts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using LANROLIA.Common.Framework.AEDDB;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Models;
using Serilog;
using Xamarin.Forms.Internals;

namespace LANROLIA.MobileClient.Database
{
    public class DBDefibrillatorInfos
    {
        protected ILogger ClassLog { get; private set; } = Serilog.Log.ForContext<DBDefibrillatorInfos>();

        /// <summary>
        /// Both connections are handed in by the owner and are used as given; this class neither
        /// opens nor closes them.
        /// </summary>
        private SQLiteAsyncConnection m_db = null;
        private SQLiteConnection m_syncDb = null;

        /// <summary>
        /// Creates the three tables if they do not exist, blocking on each async call in turn. A
        /// failure is logged and swallowed, so the object is still built with both connections set,
        /// and later calls run against whatever tables exist.
        /// </summary>
        public DBDefibrillatorInfos(SQLiteAsyncConnection db, SQLiteConnection syncDb)
        {
            try
            {
                m_syncDb = syncDb;
                m_db = db;
                
                m_db.CreateTableAsync<DBDefibrillatorEntry>().Wait();
                m_db.CreateTableAsync<DBDefibrillatorNoteEntry>().Wait();
                m_db.CreateTableAsync<DBDefibrillatorPositionDescriptionEntry>().Wait();
            }
            catch (Exception e)
            {
                ClassLog.Fatal(e, "Table could not being created cause exception");
            }
        }

        /// <summary>
        /// Opens a transaction on the blocking connection; every ByTransaction call after it joins
        /// that transaction until CommitTransaction or RevertTransaction ends it, so calls must be
        /// paired.
        /// </summary>
        public void StartTransaction()
        {
            m_syncDb.BeginTransaction();
        }

        /// <summary>
        /// Looks up by server DefibrillatorId. When no row has it, returns a fresh unsaved entry
        /// with Id 0 and only DefibrillatorId set, which SetDefibrillatorByTransaction will then
        /// insert rather than update.
        /// </summary>
        public DBDefibrillatorEntry GetOrCreateDefibrillatorByTransaction(int defiId)
        {
            var returnValue = m_syncDb.Table<DBDefibrillatorEntry>().FirstOrDefault(info => info.DefibrillatorId == defiId);

            if (returnValue == null)
            {
                // Create a new query object wich can be saved later
                return new DBDefibrillatorEntry
                {
                    DefibrillatorId = defiId
                };
            }

            return returnValue;
        }

        /// <summary>
        /// Id 0 marks an entry that was never inserted. sqlite-net writes the auto-increment Id
        /// back into the object on insert, so a second call with the same object updates instead of
        /// inserting again.
        /// </summary>
        public void SetDefibrillatorByTransaction(DBDefibrillatorEntry defi)
        {
            if (defi.Id != 0)
            {
                m_syncDb.Update(defi);
            }
            else
            {
                m_syncDb.Insert(defi);
            }
        }
        /// <summary>
        /// Unlike SetDefibrillatorByTransaction, this never updates: the entry always goes to
        /// Insert, whatever its Id.
        /// </summary>
        public void AddDefibrillatorByTransaction(DBDefibrillatorEntry defi)
        {
            m_syncDb.Insert(defi);
        }

        /// <summary>
        /// Appends one note row per text entry, keyed to defi.DefibrillatorId, without removing
        /// existing notes. A null sequence adds nothing; ForEach is the Xamarin.Forms extension
        /// over IEnumerable.
        /// </summary>
        public void AddDefibrillatorNotesByTransaction(DBDefibrillatorEntry defi, IEnumerable<LANROLIATextEntry> notes)
        {
            notes?.ForEach(e => m_syncDb.Insert(new DBDefibrillatorNoteEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        /// <summary>
        /// Same as the notes variant, but writes to the location description table; the text goes
        /// into that table's Note column.
        /// </summary>
        public void AddDefibrillatorPositionDescriptionsByTransaction(DBDefibrillatorEntry defi,
            IEnumerable<LANROLIATextEntry> descriptions)
        {
            descriptions?.ForEach(e => m_syncDb.Insert(new DBDefibrillatorPositionDescriptionEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        /// <summary>
        /// Replaces the notes: all rows for this DefibrillatorId are deleted first, then one row
        /// per entry is inserted. A null sequence therefore clears them, e.g. three stored notes
        /// and null input end with zero rows.
        /// </summary>
        public void UpdateDefibrillatorNotesByTransaction(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> notes)
        {
            DeleteDefibrillatorNotesByTransaction(defi.DefibrillatorId);
            notes?.ForEach(e => m_syncDb.Insert(new DBDefibrillatorNoteEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        /// <summary>
        /// Removes every note row for the server id, whether or not the defibrillator row itself
        /// exists.
        /// </summary>
        public void DeleteDefibrillatorNotesByTransaction(int defiId)
        {
            m_syncDb.Table<DBDefibrillatorNoteEntry>().Delete(e => e.DefibrillatorId == defiId);
        }

        /// <summary>
        /// Replace semantics as for notes: delete all descriptions for the DefibrillatorId, then
        /// insert the given ones; null input leaves none.
        /// </summary>
        public void UpdateDefibrillatorPositionDescriptionsByTransaction(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> descriptions)
        {
            DeleteDefibrillatorPositionDescriptionsByTransaction(defi.DefibrillatorId);
            descriptions?.ForEach(e => m_syncDb.Insert(new DBDefibrillatorPositionDescriptionEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }
        public void DeleteDefibrillatorPositionDescriptionsByTransaction(int defiId)
        {
            m_syncDb.Table<DBDefibrillatorPositionDescriptionEntry>().Delete(e => e.DefibrillatorId == defiId);
        }
        /// <summary>
        /// Removes a defibrillator (by its server DefibrillatorId) with its notes and location
        /// descriptions, e.g. when the server reports it deleted. Returns the number of removed
        /// defibrillator rows.
        /// </summary>
        public int DeleteDefibrillatorByTransaction(int defiId)
        {
            // Children go before the defibrillator row; all three deletes are part of the open
            // transaction, so RevertTransaction restores them together.
            DeleteDefibrillatorNotesByTransaction(defiId);
            DeleteDefibrillatorPositionDescriptionsByTransaction(defiId);
            return m_syncDb.Table<DBDefibrillatorEntry>().Delete(e => e.DefibrillatorId == defiId);
        }
        public void CommitTransaction()
        {
            m_syncDb.Commit();
        }
        /// <summary>
        /// Discards every ByTransaction write made since StartTransaction.
        /// </summary>
        public void RevertTransaction()
        {
            m_syncDb.Rollback();
        }
        
#region
        /// <summary>
        /// Counts on the blocking connection, so inside an open transaction it also sees rows not
        /// yet committed.
        /// </summary>
        public int GetDefibrillatorCount()
        {
            return m_syncDb.Table<DBDefibrillatorEntry>().Count();
        }
#endregion
        
        /// <summary>
        /// Returns the query without running it; nothing is read until the caller executes it, and
        /// the caller can add Where or OrderBy first.
        /// </summary>
        public AsyncTableQuery<DBDefibrillatorEntry> GetAllDefibrillators()
        {
            return m_db.Table<DBDefibrillatorEntry>();
        }

        /// <summary>
        /// Async twin of GetOrCreateDefibrillatorByTransaction: an unknown DefibrillatorId yields
        /// an unsaved entry with Id 0 for SetDefibrillator to insert.
        /// </summary>
        public async Task<DBDefibrillatorEntry> GetOrCreateDefibrillator(int defiId)
        {
            var returnValue =
                await m_db.Table<DBDefibrillatorEntry>().FirstOrDefaultAsync(info => info.DefibrillatorId == defiId);

            if (returnValue == null)
            {
                // Create a new query object wich can be saved later
                return new DBDefibrillatorEntry
                {
                    DefibrillatorId = defiId
                };
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes notes, then descriptions, then the row, each as its own awaited statement. The
        /// result counts only removed defibrillator rows, 0 for an unknown id.
        /// </summary>
        public async Task<int> DeleteDefibrillator(int defiId)
        {
            await DeleteDefibrillatorNotes(defiId);
            await DeleteDefibrillatorPositionDescriptions(defiId);
            return await m_db.Table<DBDefibrillatorEntry>().DeleteAsync(e => e.DefibrillatorId == defiId);
        }

        /// <summary>
        /// Returns null when no row has this DefibrillatorId; unlike GetOrCreateDefibrillator it
        /// never builds a new entry.
        /// </summary>
        public async Task<DBDefibrillatorEntry> GetDefibrillator(int defiId)
        {
            return await m_db.Table<DBDefibrillatorEntry>().FirstOrDefaultAsync(e => e.DefibrillatorId == defiId);
        }

        /// <summary>
        /// Id 0 means not yet stored: insert, which assigns the auto-increment Id; any other Id
        /// updates the row with that Id.
        /// </summary>
        public async Task SetDefibrillator(DBDefibrillatorEntry defi)
        {
            if (defi.Id != 0)
            {
                await m_db.UpdateAsync(defi);
            }
            else
            {
                await m_db.InsertAsync(defi);
            }
        }

        public async Task AddDefibrillator(DBDefibrillatorEntry defi)
        {
            await m_db.InsertAsync(defi);
        }

        /// <summary>
        /// Empties both child tables before the defibrillator table and returns only the number of
        /// defibrillator rows removed.
        /// </summary>
        public async Task<int> ClearAllDefibrillators()
        {
            await m_db.DeleteAllAsync<DBDefibrillatorNoteEntry>();
            await m_db.DeleteAllAsync<DBDefibrillatorPositionDescriptionEntry>();
            return await m_db.DeleteAllAsync<DBDefibrillatorEntry>();
        }

        /// <summary>
        /// Finds up to maxNoOfEntries defibrillators nearest the calculation point among those
        /// inside a box around the center point. The box extends searchDistance in each direction,
        /// converted by LocationUtils into latitude and longitude offsets; the longitude offset
        /// also depends on the center latitude.
        /// </summary>
        public async Task<List<DefibrillatorVM>> GetClosestDefibrillators(double centerLatitude, double centerLongitude, double calculationLatitude, double calculationLongitude, int maxNoOfEntries = 10, double searchDistance = 30000)
        {
            double minLat = LocationUtils.AddToLatitude(centerLatitude, -searchDistance);
            double maxLat = LocationUtils.AddToLatitude(centerLatitude, searchDistance);
            double minLong = LocationUtils.AddToLongitude(centerLatitude, centerLongitude, -searchDistance);
            double maxLong = LocationUtils.AddToLongitude(centerLatitude, centerLongitude, searchDistance);

            // All four bounds are inclusive.
            var defiList =
                await m_db.Table<DBDefibrillatorEntry>().Where(
                        entry => entry.Latitude >= minLat &&
                                 entry.Longitude >= minLong &&
                                 entry.Latitude <= maxLat &&
                                 entry.Longitude <= maxLong)
                    .ToListAsync();

            // Distances are measured from the calculation point, not the box center, then sorted
            // ascending and cut. E.g. 25 rows in the box with maxNoOfEntries 10 give the 10
            // nearest; rows outside the box are never candidates even if they lie closer to the
            // calculation point.
            return defiList.Select(
                e =>
                {
                    return new DefibrillatorVM()
                    {
                        DefibrillatorInfo = e,
                        Distance = LocationUtils.CalculateDistance(calculationLatitude, calculationLongitude,
                            e.Latitude, e.Longitude)
                    };
                }).OrderBy(d => d.Distance).Take(maxNoOfEntries).ToList();
        }

        /// <summary>
        /// Matches on the server DefibrillatorId, so the entry passed in needs that field set but
        /// need not be saved itself.
        /// </summary>
        public async Task<List<DBDefibrillatorNoteEntry>> GetDefibrillatorNotes(DBDefibrillatorEntry defi)
        {
            return await m_db.Table<DBDefibrillatorNoteEntry>().Where(e => e.DefibrillatorId == defi.DefibrillatorId)
                .ToListAsync();
        }

        /// <summary>
        /// Delete, then batch insert; a null sequence becomes empty, so the notes end up cleared.
        /// The delete and insert are separate statements.
        /// </summary>
        public async Task UpdateDefibrillatorNotes(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> notes)
        {
            await DeleteDefibrillatorNotes(defi.DefibrillatorId);
            await m_db.InsertAllAsync((notes ?? Enumerable.Empty<LanguageTextProxy>()).Select(e => new DBDefibrillatorNoteEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        /// <summary>
        /// Appends without deleting. This overload takes LanguageTextProxy and the next takes
        /// LANROLIATextEntry; both map Language and Text the same way.
        /// </summary>
        public async Task AddDefibrillatorNotes(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> notes)
        {
            await m_db.InsertAllAsync((notes ?? Enumerable.Empty<LanguageTextProxy>()).Select(e => new DBDefibrillatorNoteEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }
        
        public async Task AddDefibrillatorNotes(DBDefibrillatorEntry defi, IEnumerable<LANROLIATextEntry> notes)
        {
            await m_db.InsertAllAsync((notes ?? Enumerable.Empty<LANROLIATextEntry>()).Select(e => new DBDefibrillatorNoteEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        public async Task DeleteDefibrillatorNotes(int defiId)
        {
            await m_db.Table<DBDefibrillatorNoteEntry>().DeleteAsync(e => e.DefibrillatorId == defiId);
        }


        public async Task<List<DBDefibrillatorPositionDescriptionEntry>> GetDefibrillatorLocationDescriptions(DBDefibrillatorEntry defi)
        {
            return await m_db.Table<DBDefibrillatorPositionDescriptionEntry>().Where(e => e.DefibrillatorId == defi.DefibrillatorId)
                .ToListAsync();
        }
        
        public async Task DeleteDefibrillatorPositionDescriptions(int defiId)
        {
            await m_db.Table<DBDefibrillatorPositionDescriptionEntry>().DeleteAsync(e => e.DefibrillatorId == defiId);
        }
        
        /// <summary>
        /// Replace semantics as for notes: every description for the DefibrillatorId is deleted,
        /// then the given ones are batch-inserted; null leaves none.
        /// </summary>
        public async Task UpdateDefibrillatorPositionDescriptions(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> descriptions)
        {
            await DeleteDefibrillatorPositionDescriptions(defi.DefibrillatorId);
            await m_db.InsertAllAsync((descriptions ?? Enumerable.Empty<LanguageTextProxy>()).Select(e => new DBDefibrillatorPositionDescriptionEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }

        public async Task AddDefibrillatorPositionDescriptions(DBDefibrillatorEntry defi, IEnumerable<LanguageTextProxy> descriptions)
        {
            await m_db.InsertAllAsync((descriptions ?? Enumerable.Empty<LanguageTextProxy>()).Select(e => new DBDefibrillatorPositionDescriptionEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }
        /// <summary>
        /// Same append as the LanguageTextProxy overload, for LANROLIATextEntry input.
        /// </summary>
        public async Task AddDefibrillatorPositionDescriptions(DBDefibrillatorEntry defi, IEnumerable<LANROLIATextEntry> descriptions)
        {
            await m_db.InsertAllAsync((descriptions ?? Enumerable.Empty<LANROLIATextEntry>()).Select(e => new DBDefibrillatorPositionDescriptionEntry()
            {
                DefibrillatorId = defi.DefibrillatorId,
                Language = e.Language,
                Note = e.Text
            }));
        }
    }
}
