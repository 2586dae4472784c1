/*
 * Checks that DBSynchronisationManager fills an empty local database from the server and that a
 * later sync applies only removals and additions. The sync time stored after the first sync is
 * what limits the second one. Other tests cover an area whose polygon cannot be parsed, bounds
 * recalculated when an area is stored again, the admin removal of an area assignment, and the
 * async writes of a defibrillator's texts. Each sync test uses a fresh database, and one test
 * starts its own server with custom seed data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Database;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.ServerCommunication;
using Newtonsoft.Json;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Database
{
    [Collection("Database")]
    public class DBSynchronisationTests
    {
        private readonly ServerFixture m_server;

        public DBSynchronisationTests(ServerFixture server)
        {
            m_server = server;
            // The client manager is pointed at the shared server before Startup, so that syncs
            // reach it.
            Config.Instance.ServerBaseAddress = server.BaseAddress;
            ServerCommunicationManager.Instance.Startup();
        }

        [Fact]
        public async Task SyncFillsTheDatabaseThenFetchesOnlyTheChanges()
        {
            // An empty database for each test, so the first sync must fetch everything.
            var db = FreshDatabase.Create();
            var sync = new DBSynchronisationManager { Database = db };

            await sync.DoSync();

            // The seeded areas that have not ended; the organisation unit is left out.
            Assert.Equal(new[] { "Freibad Tuebingen", "Stadtfest Tuebingen" }, await AreaNames(db));
            Assert.Equal(2, sync.NoOfAvailableAreas);
            var defis = await db.DefibrillatorInformation.GetAllDefibrillators().ToListAsync();
            Assert.Equal(defis.Count, sync.NoOfAvailableDefibrillators);
            DBDefibrillatorEntry withNotes = null;
            // The first defibrillator that has notes is chosen, so that after its removal the test
            // can check that its notes went with it.
            foreach (var defi in defis)
            {
                if (withNotes == null && (await db.DefibrillatorInformation.GetDefibrillatorNotes(defi)).Count > 0)
                {
                    withNotes = defi;
                }
            }
            Assert.NotNull(withNotes);
            // Without a stored sync time the second sync would fetch everything again and not test
            // the incremental path.
            await WaitForStoredSyncTime(db);

            // The server drops an area and a defibrillator and gets a new one.
            using (var admin = await m_server.LoginClientAsync("admin@server.example", "admin-secret"))
            {
                // The server's own id, kept in the local entry, is used to address the area in the
                // admin API.
                var freibad = (await db.EventInformation.GetAllEventInformation().ToListAsync()).Single(a => a.EventName == "Freibad Tuebingen");
                (await admin.DeleteAsync($"api/areas/{freibad.ServerId}")).EnsureSuccessStatusCode();
                (await admin.DeleteAsync($"api/defibrillators/{withNotes.DefibrillatorId}")).EnsureSuccessStatusCode();
                var added = new DefibrillatorProxy { Name = "Neckarbruecke", City = "Tuebingen", Position = new PositionProxy { Latitude = 48.5190, Longitude = 9.0580 } };
                (await admin.PostAsync("api/defibrillators", new StringContent(JsonConvert.SerializeObject(added), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }

            await sync.DoSync();

            Assert.Equal(new[] { "Stadtfest Tuebingen" }, await AreaNames(db));
            var names = (await db.DefibrillatorInformation.GetAllDefibrillators().ToListAsync()).Select(d => d.Name).ToList();
            Assert.Contains("Neckarbruecke", names);
            Assert.DoesNotContain(withNotes.Name, names);
            // One defibrillator removed and one added leaves the count unchanged.
            Assert.Equal(defis.Count, sync.NoOfAvailableDefibrillators);
            // Removing the defibrillator must also delete its notes locally.
            Assert.Empty(await db.DefibrillatorInformation.GetDefibrillatorNotes(withNotes));
        }

        [Fact]
        public async Task AnAdministratorRemovesAUsersAssignmentToAnArea()
        {
            using (var admin = await m_server.LoginClientAsync("admin@server.example", "admin-secret"))
            {
                var area = (await new AreasProxyService(admin).Get()).Single(a => a.AreaName == "Stadtfest Tuebingen");
                var assignments = new AreaAssignmentsProxyService(admin);
                // The admin assigns himself, so the assignment exists only for this test.
                var id = await assignments.Post(new AreaAssignmentCreateProxy { AreaId = area.Id, UserEmail = "admin@server.example" });

                // Delete takes both the assignment id and its area id, and reports success as
                // true.
                Assert.True(await assignments.Delete(id, area.Id));
                Assert.DoesNotContain(await assignments.Get(area.Id), a => a.Id == id);
            }
        }

        [Fact]
        public async Task AnAreaWithAnUnreadablePolygonIsKeptWithoutPointsAndTheOthersAreSynchronised()
        {
            // A unique temporary file name keeps parallel or repeated runs apart.
            var seed = Path.Combine(Path.GetTempPath(), "lanrolia-seed-" + Guid.NewGuid().ToString("N") + ".json");
            // The second polygon has a coordinate that cannot be parsed as a number.
            File.WriteAllText(seed, "{\"Areas\": [" + SeedArea("Stadtfest Tuebingen", "48.5225,9.0545;48.5225,9.0590;48.5195,9.0590;48.5195,9.0545")
                + "," + SeedArea("Freibad Tuebingen", "48.5148,9.0380;48.51x8,9.0430;48.5120,9.0430;48.5120,9.0380") + "]}");
            // The extra server is disposed at the end of the test, but Config keeps its address
            // until another test sets it.
            using var server = new ServerFixture("--SeedFile", seed);
            // The file is deleted right after the fixture is built; the test relies on the server
            // having read it by then.
            File.Delete(seed);
            Config.Instance.ServerBaseAddress = server.BaseAddress;
            var db = FreshDatabase.Create();

            await new DBSynchronisationManager { Database = db }.DoSync();

            // The broken area is still stored, by its name.
            Assert.Equal(new[] { "Freibad Tuebingen", "Stadtfest Tuebingen" }, await AreaNames(db));
            // 48.5212, 9.0575 lies within Stadtfest's corners of 48.5195 to 48.5225 and 9.0545 to
            // 9.0590.
            Assert.Equal("Stadtfest Tuebingen", (await db.EventInformation.GetEventAtPosition(48.5212, 9.0575))?.EventName);
            // This point lies inside Freibad's intended outline, but with no stored points no area
            // is found there.
            Assert.Null(await db.EventInformation.GetEventAtPosition(48.5130, 9.0400));
        }

        [Fact]
        public void AnAreaStoredAgainWithAnotherPolygonTakesItsBounds()
        {
            var entry = new DBEventInformationEntry();
            entry.FromDto(new AreaProxy { Id = 1, AreaName = "Stadtfest Tuebingen", Type = AreaType.Event, Polygon = "48.5225,9.0545;48.5225,9.0590;48.5195,9.0590" });

            entry.FromDto(new AreaProxy { Id = 1, AreaName = "Stadtfest Tuebingen", Type = AreaType.Event, Polygon = "48.5148,9.0380;48.5148,9.0430;48.5120,9.0430" });

            // Only the second polygon counts: its latitudes 48.5148, 48.5148 and 48.5120 give a
            // minimum of 48.5120 and a maximum of 48.5148. Had the bounds been merged with the
            // first polygon, MaxLat would be 48.5225.
            Assert.Equal(new[] { 48.5120, 9.0380, 48.5148, 9.0430 }, new[] { entry.MinLat, entry.MinLong, entry.MaxLat, entry.MaxLong });
        }

        /// <summary>
        /// The async updates of a defibrillator's texts are done, rows and all, when their task is.
        /// </summary>
        [Fact]
        public async Task NotesAndPositionDescriptionsCanBeReadOnceTheirUpdateIsDone()
        {
            var defis = FreshDatabase.Create().DefibrillatorInformation;
            var defi = new DBDefibrillatorEntry { DefibrillatorId = 7, Name = "Rathaus" };
            await defis.SetDefibrillator(defi);
            // Twenty texts make lost or reordered rows visible.
            var texts = Enumerable.Range(1, 20).Select(i => new LanguageTextProxy { Language = "de", Text = "Hinweis " + i }).ToList();

            await defis.UpdateDefibrillatorNotes(defi, texts);
            // The notes are compared in order, so they must come back in the order they were
            // written.
            Assert.Equal(texts.Select(t => t.Text), (await defis.GetDefibrillatorNotes(defi)).Select(n => n.Note));

            await defis.UpdateDefibrillatorPositionDescriptions(defi, texts);
            Assert.Equal(texts.Select(t => t.Text), (await defis.GetDefibrillatorLocationDescriptions(defi)).Select(n => n.Note));
        }

        private static string SeedArea(string name, string polygon)
        {
            // Type is the number 0, and the time span makes the area count as not ended; the
            // polygon is passed through unchanged.
            return JsonConvert.SerializeObject(new { AreaName = name, Type = 0, TimeStart = "2025-01-01T00:00:00Z", TimeEnd = "2035-12-31T23:00:00Z", Polygon = polygon });
        }

        private static async Task<string[]> AreaNames(DBFirstAider db)
        {
            // Sorting by name makes the comparison independent of the database's row order.
            return (await db.EventInformation.GetAllEventInformation().ToListAsync()).Select(a => a.EventName).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// SetSyncProviderInfo writes without being awaited; the next sync starts from that time.
        /// </summary>
        private static async Task WaitForStoredSyncTime(DBFirstAider db)
        {
            // At most 100 tries, 50 ms apart, so about 5 seconds, before the assertion below
            // fails.
            for (var i = 0; i < 100 && await db.GetSyncProviderInfo(DBSynchronisationManager.DefibrillatorsSyncProvider) == null; i++)
            {
                await Task.Delay(50);
            }
            Assert.NotNull(await db.GetSyncProviderInfo(DBSynchronisationManager.DefibrillatorsSyncProvider));
        }
    }
}
