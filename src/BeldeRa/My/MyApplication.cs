/*
 * Starts the Windows Forms program through the Visual Basic application model. Main runs
 * MyApplication, and OnCreateMainForm makes frmLoggerMain.Default the main form. The application
 * ends when that form closes, saves My settings on exit, and allows several instances to run at
 * once.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BeldeRa
{
    public class MyApplication : WindowsFormsApplicationBase
    {
        [DebuggerStepThrough]
        public MyApplication() : base(AuthenticationMode.Windows)
        {
            this.IsSingleInstance = false;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = true;
            this.ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        private void MyApplication_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.ToString());
        }

        [DebuggerStepThrough]
        protected override void OnCreateMainForm()
        {
            this.MainForm = frmLoggerMain.Default;
        }

        [STAThread]
        private static void Main()
        {
            new MyApplication().Run(new string[0]);
        }
    }
}
