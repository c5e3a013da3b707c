/*
 * Starts the main window on a database that does not exist yet. A polling Windows Forms timer
 * cancels the licence dialog that opens after start-up. The test then checks that the window's
 * title is set and that the four main tables were created.
 */
using BeldeRa;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Logger.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowLoadsOnAnEmptyDatabaseAndMakesTheSchema()
        {
            // The -wal and -shm files are SQLite's write-ahead log and shared-memory files,
            // removed with the database so no old state comes back.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
                File.Delete(Path.Combine(Support.DataFolder, "cache.db" + suffix));

            Support.RunSta(() =>
            {
                // The licence dialog opens after start-up; it is cancelled as a user would.
                var closer = new Timer { Interval = 100 };
                var dialogSeen = false;
                closer.Tick += (s, e) =>
                {
                    // ToList copies the open forms first, because closing a dialog changes
                    // Application.OpenForms during enumeration.
                    foreach (var dialog in Application.OpenForms.OfType<LicenseDialog>().ToList())
                    {
                        dialogSeen = true;
                        // Setting DialogResult on a modal form closes it.
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                };
                closer.Start();
                var form = new frmLoggerMain();
                form.Show();
                Assert.True(Support.Pump(() => dialogSeen, 10000));
                Assert.Equal("Beldera", form.Text);
                closer.Stop();
                form.Dispose();
            });

            using (var db = new SQLiteConnection(BeldeRa.Data.Cache.GetConnectionString()))
            {
                db.Open();
                var tables = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table'", db).ExecuteReader();
                var names = new System.Collections.Generic.List<string>();
                while (tables.Read()) names.Add(tables.GetString(0));
                // Assert.Contains compares exactly, so the table names must match in case,
                // including LoggerContact.
                Assert.Contains("loggers", names);
                Assert.Contains("contact", names);
                Assert.Contains("log_index", names);
                Assert.Contains("LoggerContact", names);
            }
        }
    }
}
