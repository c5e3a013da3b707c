/*
 * Static data access over a local SQLite file that holds logger settings, a log_index of recorded
 * segment files, contacts, and the links between loggers and contacts. Every method first calls
 * GetConnectionString. On first use that call seeds a working copy of the database from a template
 * in the application folder, and each method then works on its own short-lived connection. Most
 * methods catch errors, log them and return a fallback such as an empty sequence, a blank
 * Settings, -1 or nothing, so callers seldom see an exception. SaveSettings and SaveContactAsync
 * choose insert, update or delete from a flag and the Id, where Id 0 means a new row.
 */
using BeldeRa.logger;
using Dapper;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BeldeRa.Data
{
    /// <summary>
    /// Has no instance state: every member is static, and each call builds and disposes its own
    /// connection, so calls share only the database file.
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Names both the template shipped beside the executable and the working copy in the data
        /// folder.
        /// </summary>
        const string DbFilename = "cache.db";

        /// <summary>
        /// Resolves to a fixed path under the machine-wide application data folder, so every user
        /// on the machine shares one database.
        /// </summary>
        private static string GetDatabaseFilename()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brasatec", "Logger", DbFilename);
        }
        /// <summary>
        /// Returns null when the data directory can't be created or the template can't be copied;
        /// otherwise it returns a connection string for the working copy.
        /// </summary>
        public static string GetConnectionString()
        {
            string databaseFilename = GetDatabaseFilename();
            string directoryName = Path.GetDirectoryName(databaseFilename);
            // NLog caches loggers by name, so repeated lookups here and in the other methods
            // return the same instance.
            Logger logger = LogManager.GetLogger("Cache Interface");
            // Guards the Directory calls below against a path with no directory part.
            if (directoryName == null)
            {
                return null;
            }

            // Seeding happens only when the working copy is missing, so an existing file and its
            // data are never overwritten by the template.
            if (!File.Exists(databaseFilename))
            {
                if (!Directory.Exists(directoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                        return null;
                    }

                }

                try
                {
                    // If the template is absent from the base directory the copy throws, and that
                    // is logged and turned into a null return.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DbFilename), databaseFilename);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return null;
                }

            }

            // FailIfMissing makes opening fail instead of silently creating an empty database if
            // the file vanished after the check above. WAL journal mode lets readers and a writer
            // work at the same time.
            SQLiteConnectionStringBuilder stringBuilder = new SQLiteConnectionStringBuilder()
            {
                DataSource = GetDatabaseFilename(),
                FailIfMissing = true,
                JournalMode = SQLiteJournalModeEnum.Wal
            };

            return stringBuilder.ConnectionString;
        }
        /// <summary>
        /// Returns the row with the given id, or null when none matches. On a query error it
        /// returns a new Settings with default values instead, so null and a blank object tell the
        /// caller different things.
        /// </summary>
        public static async Task<Settings> SelectLoggerSettingsAsync(int id)
        {

            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    // Dapper opens the closed connection for the query and closes it afterwards,
                    // which is why no OpenAsync appears here. QuerySingleOrDefaultAsync throws if
                    // more than one row matches, and that also lands in the catch.
                    Settings loggerSettings = await database.QuerySingleOrDefaultAsync<Settings>(
                        "SELECT * FROM loggers WHERE id = @ID",
                        new { ID = id });
                    return loggerSettings;
                }
                catch (Exception)
                {
                    logger.Error("Failed to retrieve logger settings for ID {0}", id);
                    return new Settings();
                }

            }
        }

        /// <summary>
        /// Returns every logger row, or an empty sequence after logging any error.
        /// </summary>
        public static async Task<IEnumerable<Settings>> SelectLoggersAsync()
        {

            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    IEnumerable<Settings> loggerSettings = await database.QueryAsync<Settings>(
                        "SELECT * FROM loggers");
                    return loggerSettings;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return Enumerable.Empty<Settings>();
                }

            }
        }

        /// <summary>
        /// Returns the logger's index rows newest first by start_date; the result is empty both
        /// when none exist and after an error.
        /// </summary>
        public static async Task<IEnumerable<log_index>> GetLoggerSegments(int id)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    IEnumerable<log_index> segments = await database.QueryAsync<log_index>(
                        "SELECT * FROM log_index WHERE fk_loggerID = @Id ORDER BY start_date DESC",
                        new { Id = id });
                    return segments;
                }
                catch (Exception)
                {
                    logger.Error("Failed to retrieve logger segments for ID {0}", id);
                    return Enumerable.Empty<log_index>();
                }

            }
        }

        /// <summary>
        /// Keeps only segments lying wholly inside the window: a segment must start at or after
        /// start and end at or before end. Example: with a 10:00–11:00 window, a 10:55–11:05
        /// segment is left out even though it overlaps.
        /// </summary>
        public static async Task<IEnumerable<log_index>> GetLoggerSegments(int id, DateTime start, DateTime end)
        {

            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    IEnumerable<log_index> segments = await database.QueryAsync<log_index>(
                        @"SELECT * FROM log_index
                                WHERE fk_loggerID = @Id
                                AND start_date >= @Start
                                AND end_date <= @End
                                ORDER BY start_date DESC",
                                new { Id = id, Start = start, End = end });
                    return segments;
                }
                catch (Exception)
                {
                    logger.Error(
                        "Failed to retrieve logger segments for ID {0} between {1} and {2}",
                        id, start, end);
                    return Enumerable.Empty<log_index>();
                }

            }
        }

        /// <summary>
        /// Deletes the logger's index rows whose end_date is at or before olderThan and returns how
        /// many went, or -1 after logging an error. Only log_index rows are removed; nothing here
        /// touches files on disk. A segment ending exactly at olderThan is purged, and one ending a
        /// second later stays.
        /// </summary>
        public static async Task<int> PurgeLoggerSegments(int id, DateTime olderThan)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    int count = await database.ExecuteAsync(
                        @"DELETE FROM log_index
                                WHERE fk_loggerID = @Id AND end_date <= @End",
                                new { Id = id, End = olderThan }
                    ).ConfigureAwait(false);

                    logger.Info("Purged {0} segments for logger ID {1} older than {2:yyyy-MM-dd HH:mm:ss}",
                       count, id, olderThan);
                    return count;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
                // Reached only after an error was caught, since the success path returns inside
                // the try.
                return -1;
           }

        }


        /// <summary>
        /// Adds one index row for a recorded file and derives end_date as segmentStart plus
        /// segmentLength seconds. For example, a start of 10:00:00 with a length of 300 gives
        /// 10:05:00. Errors are logged and not rethrown, so the caller gets no sign that the row
        /// was not written.
        /// </summary>
        public static async Task InsertSegmentCache(int id, string segmentFilename, DateTime segmentStart, int segmentLength)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {

                try
                {
                    await database.OpenAsync();
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }


                string sql = $@"INSERT INTO [log_index] ( 
						fk_loggerID,
						filename, 
						start_date,  
						end_date) VALUES (
						@fk_loggerID,
						@filename, 
						@start_date, 
						@end_date)";

                using (SQLiteCommand command = new SQLiteCommand(sql, database))
                {
                    command.Parameters.AddWithValue("@fk_loggerID", id);
                    command.Parameters.AddWithValue("@filename", segmentFilename);
                    command.Parameters.AddWithValue("@start_date", segmentStart);
                    command.Parameters.AddWithValue("@end_date", segmentStart.AddSeconds(segmentLength));

                    try
                    {
                        await command.ExecuteNonQueryAsync();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }

                }

            }
        }
        public static async Task<int> InsertSettingsAsync(Settings settings)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");

            try
            {
                using (var db = new SQLiteConnection(GetConnectionString()))
                {
                    await db.OpenAsync().ConfigureAwait(false);

                    // RETURNING Id makes the INSERT yield the new key as a one-row result, which
                    // ExecuteScalarAsync reads as the return value.
                    int newId = await db.ExecuteScalarAsync<int>(
                        @"
                    INSERT INTO loggers (
                        Description, Device, Input, FolderPath, Type, Bitrate,
                        Channels, Pan, SampleRate, ArchiveDays, SegmentDurationSeconds,
                        SilenceThreshold, LoggerType, StreamingUrl,
                        SilenceDetectionSeconds, PushToStreamingServer,
                        PushServerAddress, PushServerPort, PushServerPublic,
                        PushServerBitRate, PushServerMountPoint, PushServerPassword,
                        PushServerType, ZmqCategory, ZmqName
                    )
                    VALUES (
                        @Description, @Device, @Input, @FolderPath, @Type, @Bitrate,
                        @Channels, @Pan, @SampleRate, @ArchiveDays, @SegmentDurationSeconds,
                        @SilenceThreshold, @LoggerType, @StreamingUrl,
                        @SilenceDetectionSeconds, @PushToStreamingServer,
                        @PushServerAddress, @PushServerPort, @PushServerPublic,
                        @PushServerBitRate, @PushServerMountPoint, @PushServerPassword,
                        @PushServerType, @ZmqCategory, @ZmqName
                    )
                    RETURNING Id;",
                        settings
                    ).ConfigureAwait(false);

                    return newId;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error inserting logger settings for '{0}', {1}", settings.Description, ex.Message);
                return -1;
            }
        }


        /// <summary>
        /// Overwrites every column of the loggers row whose id equals settings.Id. If the
        /// connection can't open or the update fails, the error is logged and the method returns
        /// normally. An id with no matching row changes nothing and raises no error.
        /// </summary>
        private static async Task UpdateSettings(Settings settings)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    await database.OpenAsync();
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return;
                }

                string sql = $@"UPDATE [loggers] SET Description = @Description,
						Device = @Device,
                        Input = @Input, 
						FolderPath = @FolderPath,
						Type = @Type,
						Bitrate = @Bitrate, 
						Channels = @Channels, 
						Pan = @Pan,
						SampleRate = @SampleRate, 
						ArchiveDays = @ArchiveDays,
						SegmentDurationSeconds = @SegmentDurationSeconds,
						SilenceThreshold = @SilenceThreshold,
						LoggerType = @LoggerType, 
						StreamingUrl = @StreamingUrl,
                        SilenceDetectionSeconds = @SilenceDetectionSeconds,
                        PushToStreamingServer = @PushToStreamingServer,
                        PushServerAddress = @PushServerAddress,
                        PushServerPort = @PushServerPort,
                        PushServerPublic = @PushServerPublic,
                        PushServerBitRate = @PushServerBitRate,
                        PushServerMountPoint = @PushServerMountPoint,
                        PushServerPassword = @PushServerPassword,
                        PushServerType =@PushServerType,
                        ZmqCategory = @ZmqCategory,
                        ZmqName = @ZmqName
						WHERE id = @id";

                // Parameters are bound by hand rather than through Dapper. Each name must match a
                // placeholder in the SQL above, so adding a column means editing both the SQL and
                // this list.
                using (SQLiteCommand command = new SQLiteCommand(sql, database))
                {
                    // Add parameters to the command object
                    command.Parameters.AddWithValue("@id", settings.Id);
                    command.Parameters.AddWithValue("@Description", settings.Description);
                    command.Parameters.AddWithValue("@Device", settings.Device);
                    command.Parameters.AddWithValue("@Input", settings.Input);
                    command.Parameters.AddWithValue("@FolderPath", settings.FolderPath);
                    command.Parameters.AddWithValue("@Type", settings.Type);
                    command.Parameters.AddWithValue("@Bitrate", settings.Bitrate);
                    command.Parameters.AddWithValue("@Channels", settings.Channels);
                    command.Parameters.AddWithValue("@Pan", settings.Pan);
                    command.Parameters.AddWithValue("@SampleRate", settings.SampleRate);
                    command.Parameters.AddWithValue("@ArchiveDays", settings.ArchiveDays);
                    command.Parameters.AddWithValue("@SegmentDurationSeconds", settings.SegmentDurationSeconds);
                    // The parameter name follows the column SilenceThreshold, named after the
                    // SilenceThreshold property.
                    command.Parameters.AddWithValue("@SilenceThreshold", settings.SilenceThreshold);
                    command.Parameters.AddWithValue("@LoggerType", settings.LoggerType);
                    command.Parameters.AddWithValue("@StreamingUrl", settings.StreamingUrl);
                    command.Parameters.AddWithValue("@SilenceDetectionSeconds", settings.SilenceDetectionSeconds);
                    command.Parameters.AddWithValue("@PushToStreamingServer", settings.PushToStreamingServer);
                    command.Parameters.AddWithValue("@PushServerAddress", settings.PushServerAddress);
                    command.Parameters.AddWithValue("@PushServerPort", settings.PushServerPort);
                    command.Parameters.AddWithValue("@PushServerPublic", settings.PushServerPublic);
                    command.Parameters.AddWithValue("@PushServerBitRate", settings.PushServerBitRate);
                    command.Parameters.AddWithValue("@PushServerMountPoint", settings.PushServerMountPoint);
                    command.Parameters.AddWithValue("@PushServerPassword", settings.PushServerPassword);
                    command.Parameters.AddWithValue("@PushServerType", settings.PushServerType);
                    command.Parameters.AddWithValue("@ZmqCategory", settings.ZmqCategory);
                    command.Parameters.AddWithValue("@ZmqName", settings.ZmqName);
                       
                    try
                    {
                        await command.ExecuteNonQueryAsync();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the delete flag first and Id second. Delete removes the row and returns its Id.
        /// Id 0 inserts and returns the new id, or -1. Any other Id updates and returns that Id,
        /// whatever the update's outcome, since UpdateSettings logs and swallows its errors.
        /// Example: Settings with Id 0 and delete true takes the delete path, removes no row and
        /// returns 0.
        /// </summary>
        public static async Task<int> SaveSettings(Settings settings, bool delete)
        {
            Logger logger = LogManager.GetLogger("SaveSettings");
            if (delete)
            {
                logger.Info("Delete logger {0}", settings.Description);
                await RemoveLoggerAsync(settings.Id);
                return settings.Id;
            }
            if (settings.Id == 0)
            {
                logger.Info("Add logger {0}", settings.Description);

                return await InsertSettingsAsync(settings);
            }
        
            logger.Info("Update logger {0}", settings.Description);
            await UpdateSettings(settings);
            return settings.Id;
        }

        /// <summary>
        /// Deletes only the loggers row; no statement here touches that logger's log_index rows or
        /// LoggerContact links. Errors are not caught, so they reach the caller, including through
        /// SaveSettings.
        /// </summary>
        public static async Task RemoveLoggerAsync(int id)
        {
            Logger logger = LogManager.GetLogger("Remove Logger");
            using (var database = new SQLiteConnection(GetConnectionString()))
            {
                string sql = @"DELETE FROM [loggers] WHERE id = @id";

                await database.ExecuteAsync(sql, new { id });
            }
        }

        /// <summary>
        /// Uses the same dispatch as SaveSettings. Delete returns 0, Id 0 inserts and returns the
        /// new id, and any other Id returns what the update reports. Both insert and update return
        /// -1 on a database error. A null contact throws: the delete path and the Id check read
        /// contact.Id directly.
        /// </summary>
        public static async Task<int> SaveContactAsync(Contact contact, bool delete)
        {
            if (delete)
            {
                await DeleteContactAsync(contact.Id);
                return 0;
            }
            else
            {
                if (contact.Id == 0)
                {
                    return await InsertContactAsync(contact);
                }
                return await UpdateContactAsync(contact);
            }


        }
        /// <summary>
        /// The null check sits outside the try, so ArgumentNullException reaches the caller while
        /// database errors become -1.
        /// </summary>
        public static async Task<int> InsertContactAsync(Contact contact)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            if (contact == null)
                throw new ArgumentNullException(nameof(contact));

            try
            {
                using (var db = new SQLiteConnection(GetConnectionString()))
                {
                    // Id is not listed, so SQLite assigns it and RETURNING Id hands it back.
                    int newId = await db.ExecuteScalarAsync<int>(
                        @"
                    INSERT INTO Contact (
                        FullName, EmailAddress, SmsNumber
                    )
                    VALUES (
                        @FullName, @EmailAddress, @SmsNumber
                    )
                    RETURNING Id;",
                        contact
                    ).ConfigureAwait(false);

                    return newId;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error inserting contact for '{0}', {1}", contact.FullName, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Returns the contact's Id when a row matched. When none matches, RETURNING yields no row
        /// and ExecuteScalarAsync&lt;int&gt; gives 0, the same value SaveContactAsync returns for a
        /// delete. A result of -1 means an error was logged.
        /// </summary>
        public static async Task<int> UpdateContactAsync(Contact contact)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            if (contact == null)
                throw new ArgumentNullException(nameof(contact));

            try
            {
                using (var db = new SQLiteConnection(GetConnectionString()))
                {
                    int updatedId = await db.ExecuteScalarAsync<int>(
                        @"
                    UPDATE Contact
                    SET
                        FullName = @FullName,
                        EmailAddress = @EmailAddress,
                        SmsNumber = @SmsNumber
                    WHERE Id = @Id
                    RETURNING Id;",
                        contact
                    ).ConfigureAwait(false);

                    return updatedId;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error updating contact for '{0}', {1}", contact.FullName, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Returns all contacts, or an empty sequence after logging an error.
        /// </summary>
        public static async Task<IEnumerable<Contact>> SelectContactsAsync()
        {
            var logger = LogManager.GetLogger("Cache Interface");
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    var contacts = await db.QueryAsync<Contact>(
                        "SELECT Id, FullName, EmailAddress, SmsNumber FROM Contact");
                    return contacts;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error selecting all contacts");
                    return Enumerable.Empty<Contact>();
                }
            }
        }
        /// <summary>
        /// Returns the contacts linked to the logger through LoggerContact. The join has no
        /// DISTINCT, so each matching link row yields one result row.
        /// </summary>
        public static async Task<IEnumerable<Contact>> SelectContactsForLoggerAsync(int loggerId)
        {
            var logger = LogManager.GetLogger("Cache Interface");
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    var contacts = await db.QueryAsync<Contact>(
                        @"
                    SELECT c.Id, c.FullName, c.EmailAddress, c.SmsNumber
                      FROM Contact c
                      JOIN LoggerContact lc ON lc.ContactId = c.Id
                     WHERE lc.LoggerId = @LoggerId",
                        new { LoggerId = loggerId });
                    return contacts;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error selecting contacts for logger {0}", loggerId);
                    return Enumerable.Empty<Contact>();
                }
            }
        }

        /// <summary>
        /// INSERT OR IGNORE skips a row that would break a table constraint, such as a unique key
        /// on the pair, instead of failing. Other errors are logged and swallowed.
        /// </summary>
        public static async Task AssignContactToLoggerAsync(int loggerId, int contactId)
        {
            var logger = LogManager.GetLogger("Cache Interface");
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    await db.ExecuteAsync(
                        @"
                    INSERT OR IGNORE INTO LoggerContact (LoggerId, ContactId)
                    VALUES (@LoggerId, @ContactId)",
                        new { LoggerId = loggerId, ContactId = contactId });
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error assigning contact {0} to logger {1}", contactId, loggerId);
                }
            }
        }

        /// <summary>
        /// Removes only the link; the contact and logger rows stay. A pair with no link deletes
        /// nothing and is not an error.
        /// </summary>
        public static async Task DeleteContactFromLoggerAsync(int loggerId, int contactId)
        {
            var logger = LogManager.GetLogger("Cache Interface");
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    await db.ExecuteAsync(
                        @"
                    DELETE FROM LoggerContact
                     WHERE LoggerId  = @LoggerId
                       AND ContactId = @ContactId",
                        new { LoggerId = loggerId, ContactId = contactId });
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error deleting contact {0} from logger {1}", contactId, loggerId);
                }
            }
        }

        /// <summary>
        /// Deletes a contact and any assignments to it.
        /// </summary>
        public static async Task DeleteContactAsync(int contactId)
        {
            Logger logger = LogManager.GetLogger("Cache Interface");
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                try
                {
                    // Opened explicitly because BeginTransaction needs an open connection; if
                    // opening fails, nothing is deleted.
                    await db.OpenAsync();
                } catch (Exception ex)
                {
                    logger.Error(ex, "Error deleting contact {0}, unable to connect to database", contactId);
                    return;
                }
                    // Both deletes run in one transaction, links first and contact second. A
                    // failure in either rolls both back, leaving the contact and its links as they
                    // were.
                    using (var tx = db.BeginTransaction())
                {
                    try
                    {
                        // remove any logger‐contact links
                        await db.ExecuteAsync(
                            "DELETE FROM LoggerContact WHERE ContactId = @ContactId",
                            new { ContactId = contactId },
                            tx
                        );

                        // delete the contact row
                        await db.ExecuteAsync(
                            "DELETE FROM Contact WHERE Id = @ContactId",
                            new { ContactId = contactId },
                            tx
                        );

                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        tx.Rollback();
                        logger.Error(ex, "Error deleting contact {0}", contactId);
                    }
                }
            }
        }
    }
}
