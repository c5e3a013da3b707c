/*
 * Deletes old recordings and their cache rows for one logger. Callers set Location, LoggerId and
 * ArchiveDays, then call Archive. It removes files in the top level of Location whose last write
 * is older than ArchiveDays days. It then asks the cache to purge segment rows for LoggerId older
 * than the same cutoff. Errors are logged rather than thrown, except cancellation during the file
 * scan.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace BeldeRa.logger
{
    public class Archiver
    {
        private readonly Logger _logger = LogManager.GetLogger("Archiver");
        public string Location { get; set; }
        public int LoggerId { get; set; }
        public int ArchiveDays { get; set; }

        private async Task ArchiveFolder(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Zero or a negative value turns archiving off entirely, and the cache purge is
            // skipped as well.
            if (ArchiveDays <= 0)
            {
                _logger.Warn("ArchiveDays is set to {0}. Skipping archiving.", ArchiveDays);
                return;
            }

            if (string.IsNullOrWhiteSpace(Location) || !Directory.Exists(Location))
            {
                _logger.Error("The archive location '{0}' is invalid or does not exist.", Location);
                return;
            }

            // Use UTC for file time comparison
            var cutoffDate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(ArchiveDays));
            // Example: with ArchiveDays 30 the cutoff is 30 days before now, so a file last
            // written 31 days ago is deleted and one written 29 days ago stays.
            int deleted = 0;

            _logger.Trace("Running archive on {0}, deleting files older than {1} days", Location, ArchiveDays);
            // The filter on the outer catch lets cancellation escape the method, which skips the
            // purge; any other scan error is logged and the purge still runs.
            try
            {
                // Searches only the top directory, and the *.* pattern matches every file there.
                foreach (var filePath in Directory.EnumerateFiles(Location, "*.*"))
                {
                    ct.ThrowIfCancellationRequested();
                    // A failure on one file is logged, and the scan moves on to the next file.
                    try
                    {
                        var fileInfo = new FileInfo(filePath);
                        if (fileInfo.LastWriteTimeUtc < cutoffDate)
                        {
                            _logger.Info("Deleting file '{0}', last written on {1}.", fileInfo.Name, fileInfo.LastWriteTimeUtc);
                            File.Delete(filePath);
                            deleted++;
                        }
                    }
                    catch (Exception exFile)
                    {
                        _logger.Error(exFile, "Error deleting file '{0}'.", filePath);
                    }
                }

                _logger.Info("File archiving complete. Deleted {0} files.", deleted);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _logger.Error(ex, "Error during file archiving process.");
            }

            try
            {
                // Runs even if the file scan failed (but not when it was cancelled), so index rows
                // can be removed while their files remain on disk.
                int deletedRows = await Data.Cache.PurgeLoggerSegments(LoggerId, cutoffDate);
                _logger.Info("Cache archiving complete. Deleted {0} rows.", deletedRows);

            }
            catch (Exception ex)
            {
                // Any purge error, cancellation included, is only logged.
                _logger.Error(ex, "Error purging logger segments for LoggerId {0}.", LoggerId);
            }
        }

        /// <summary>
        /// Public entry point; RunArchiver in the engine calls it once a minute.
        /// </summary>
        public async Task Archive(CancellationToken ct)
        {
            await ArchiveFolder(ct);
        }
    }
}
