/*
 * Runs the Cache data layer against a freshly reset SQLite database, with each test starting from
 * ResetDatabase so no rows carry over between them. It covers the logger row's insert, update and
 * delete cycle and its contact links. It covers SchemaSynchronizer finishing a table whose name
 * differs only in case. It covers segment lookups with and without a time window, and the
 * Archiver's age-based removal of files and index rows for one logger.
 */
using BeldeRa.Data;
using BeldeRa.logger;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Logger.Tests
{
    public class DataTests
    {
        [Fact]
        public async Task LoggerSavedWithThresholdAndLinksReadsBackTheSame()
        {
            Support.ResetDatabase();
            var alice = await Cache.SaveContactAsync(new Contact { FullName = "Alice", EmailAddress = "alice@example.com" }, false);
            var bob = await Cache.SaveContactAsync(new Contact { FullName = "Bob", EmailAddress = "bob@example.com" }, false);

            // A new logger is inserted, then saved again as an update, as the settings screen does.
            var settings = new Settings { Description = "Studio", SilenceThreshold = -35.5m, SilenceDetectionSeconds = 5m, Device = 10000, Input = 2 };
            // With the flag false and no Id set, SaveSettings inserts and returns the new row id.
            var id = await Cache.SaveSettings(settings, false);
            Assert.True(id > 0);
            var saved = await Cache.SelectLoggerSettingsAsync(id);
            // The decimal threshold comes back with its fraction intact.
            Assert.Equal(-35.5m, saved.SilenceThreshold);

            saved.SilenceThreshold = -42m;
            saved.Description = "Studio B";
            // Saving the read-back object, which carries its id, updates the same row: the
            // returned id is unchanged.
            Assert.Equal(id, await Cache.SaveSettings(saved, false));
            await Cache.AssignContactToLoggerAsync(id, alice);
            await Cache.AssignContactToLoggerAsync(id, bob);
            await Cache.DeleteContactFromLoggerAsync(id, bob);

            var read = await Cache.SelectLoggerSettingsAsync(id);
            Assert.Equal(-42m, read.SilenceThreshold);
            Assert.Equal("Studio B", read.Description);
            Assert.Equal(10000, read.Device);
            Assert.Equal(new[] { "Alice" }, (await Cache.SelectContactsForLoggerAsync(id)).Select(c => c.FullName));

            // Removing a contact removes its links too.
            await Cache.SaveContactAsync(new Contact { Id = alice, FullName = "Alice", EmailAddress = "alice@example.com" }, true);
            Assert.Empty(await Cache.SelectContactsForLoggerAsync(id));

            // Passing true deletes the logger yet still returns its id. The lookup that follows
            // then gives null for the missing row.
            Assert.Equal(id, await Cache.SaveSettings(read, true));
            Assert.Null(await Cache.SelectLoggerSettingsAsync(id));
        }

        [Fact]
        public async Task SchemaIsCompletedOnATableNamedInOtherCase()
        {
            Support.ResetDatabase();
            using (var db = new SQLiteConnection(Cache.GetConnectionString()))
            {
                db.Open();
                // SQLite table names are case-insensitive, so [CONTACT] takes the place of contact
                // but lacks the EmailAddress column.
                new SQLiteCommand("DROP TABLE contact; CREATE TABLE [CONTACT] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [FullName] TEXT)", db).ExecuteNonQuery();
            }

            // EnsureSchema must find the existing table despite the different case and add the
            // missing column. Otherwise the insert and read-back of the e-mail below fail.
            SchemaSynchronizer.EnsureSchema(typeof(Contact));
            await Cache.SaveContactAsync(new Contact { FullName = "Alice", EmailAddress = "alice@example.com" }, false);
            Assert.Equal("alice@example.com", (await Cache.SelectContactsAsync()).Single().EmailAddress);
        }

        [Fact]
        public async Task WindowedLookUpListsOnlySegmentsWhollyInsideNewestFirst()
        {
            Support.ResetDatabase();
            // Only the time of day matters: the window below runs from 10:00 to 11:00.
            var t = new DateTime(2026, 1, 1, 10, 0, 0);
            await Cache.InsertSegmentCache(1, "before.wav", t.AddMinutes(-5), 600);   // 09:55-10:05, across the start
            await Cache.InsertSegmentCache(1, "first.wav", t.AddMinutes(5), 600);     // 10:05-10:15
            await Cache.InsertSegmentCache(1, "second.wav", t.AddMinutes(15), 600);   // 10:15-10:25
            await Cache.InsertSegmentCache(1, "after.wav", t.AddMinutes(55), 600);    // 10:55-11:05, across the end
            await Cache.InsertSegmentCache(2, "other.wav", t.AddMinutes(20), 60);     // another logger

            // Only segments wholly inside the window are kept. before.wav and after.wav cross its
            // edges and other.wav belongs to logger 2. That leaves second (10:15) ahead of first
            // (10:05), newest start first.
            var inside = await Cache.GetLoggerSegments(1, t, t.AddHours(1));
            Assert.Equal(new[] { "second.wav", "first.wav" }, inside.Select(s => s.filename));

            // With no window, all four of logger 1's rows come back, still ordered newest start
            // first.
            var all = (await Cache.GetLoggerSegments(1)).ToList();
            Assert.Equal(new[] { "after.wav", "second.wav", "first.wav", "before.wav" }, all.Select(s => s.filename));
            Assert.Equal(t.AddMinutes(25), all[1].end_date);
        }

        [Fact]
        public async Task ArchiverDeletesOldFilesAndRowsOfItsLoggerOnly()
        {
            Support.ResetDatabase();
            var folder = Support.NewFolder();
            var oldFile = Path.Combine(folder, "old.wav");
            var newFile = Path.Combine(folder, "new.wav");
            File.WriteAllText(oldFile, "x");
            File.WriteAllText(newFile, "x");
            // Only the old file's write time is moved back two days; the new file keeps the
            // current time.
            File.SetLastWriteTimeUtc(oldFile, DateTime.UtcNow.AddDays(-2));

            await Cache.InsertSegmentCache(7, "old.wav", DateTime.UtcNow.AddDays(-2), 60);
            await Cache.InsertSegmentCache(7, "new.wav", DateTime.UtcNow.AddMinutes(-10), 60);
            await Cache.InsertSegmentCache(8, "other.wav", DateTime.UtcNow.AddDays(-2), 60);

            // Row filenames are bare names, so the Archiver is expected to find the files under
            // Location. With one day of retention, only the two-day-old file and row of logger 7
            // go.
            await new Archiver { Location = folder, LoggerId = 7, ArchiveDays = 1 }.Archive(CancellationToken.None);

            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Assert.Equal(new[] { "new.wav" }, (await Cache.GetLoggerSegments(7)).Select(s => s.filename));
            // Logger 8's row is as old as the deleted one but survives, because the Archiver is
            // bound to LoggerId 7.
            Assert.Single(await Cache.GetLoggerSegments(8));

            // With no retention set nothing is deleted.
            File.SetLastWriteTimeUtc(newFile, DateTime.UtcNow.AddDays(-30));
            // Even a 30-day-old file stays when ArchiveDays is 0.
            await new Archiver { Location = folder, LoggerId = 7, ArchiveDays = 0 }.Archive(CancellationToken.None);
            Assert.True(File.Exists(newFile));
        }
    }
}
