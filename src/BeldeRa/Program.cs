/*
 * Starts the main logger window and appends startup notes and crash details to crashlog.txt in the
 * executable's folder. Both exception handlers are registered, and CatchException is set, before
 * any form is created; SetUnhandledExceptionMode fails once a control exists. In this mode,
 * UI-thread exceptions go to ThreadException, and other threads' exceptions reach the domain
 * handler.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace BeldeRa
{
    internal static class Program
    {
        private static string _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crashlog.txt");

        [STAThread]
        static void Main()
        {
            // Catch unhandled exceptions anywhere in the domain
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // ExceptionObject need not be an Exception; in that case the cast yields null and
                // only the context line is logged.
                LogException("Unhandled Domain Exception", e.ExceptionObject as Exception);
            };

            // Catch UI-thread exceptions
            Application.ThreadException += (sender, e) =>
            {
                LogException("UI Thread Exception", e.Exception);
            };

            // Enable exception catching for the entire message loop
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                File.AppendAllText(_logPath, $"[{DateTime.Now}] App starting...\n");
                // Run blocks until the main form closes.
                Application.Run(new frmLoggerMain());
            }
            catch (Exception ex)
            {
                // This catches anything that escapes startup or the message loop, logs it, and
                // then tells the user before Main returns.
                LogException("Fatal Exception in Main", ex);
                MessageBox.Show("A fatal error occurred and has been logged.\nThe application will now exit.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void LogException(string context, Exception ex)
        {
            try
            {
                // Each entry holds a timestamp, the context, the exception's full text and a
                // separator line. Any failure while writing is swallowed so that logging never
                // throws.
                File.AppendAllText(_logPath, $"[{DateTime.Now}] {context}\n{ex}\n----------------------------\n");
            }
            catch
            {
                // If logging fails, there's nothing more we can do
            }
        }
    }
}
