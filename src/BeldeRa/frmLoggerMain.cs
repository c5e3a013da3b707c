/*
 * Runs the main window. On load it initialises audio, brings the database schema in line with the
 * model types, builds one logger engine per cached Settings row through the shared
 * LoggerEngineManager, adds one LoggerUI panel per engine, starts the engines and then checks the
 * license. The Settings menu repeats the same order after clearing: stop, remove, create engines,
 * create panels, start. Closing asks for confirmation, and once the form has closed, the engines
 * are stopped and removed and their panels disposed.
 */
using BeldeRa.Actions;
using BeldeRa.Data;
using BeldeRa.Levels;
using BeldeRa.Misc_Classes;
using BeldeRa.logger;
using BeaconLib;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;


using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms.VisualStyles;
using NLog;
using static BeldeRa.audio.CommonAudio;

namespace BeldeRa
{
    /// <summary>
    /// Main UI form
    /// </summary>
    [DesignerGenerated()]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "MergeIntoLogicalPattern")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "MergeConditionalExpression")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "NotAccessedField.Local")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertIfStatementToNullCoalescingAssignment")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "LocalVariableHidesMember")]
    public class frmLoggerMain : Form
    {
        /// <summary>
        /// Holds the first form constructed, or one created lazily by Default; the FormClosed
        /// handler that clears it is attached only to the lazily created form.
        /// </summary>
        private static frmLoggerMain defaultInstance;

        /// <summary>
        /// Created once in the constructor; every engine add, start, stop and remove in this form
        /// goes through it, and its Engines list drives panel creation and the empty-state message.
        /// </summary>
        private readonly LoggerEngineManager _logEngineManager;

        private BeaconLib.Beacon _beacon;

        /// <summary>
        /// Logger count from the most recent valid license check, shown in the window title.
        /// </summary>
        private int _maxLoggerCount;

        internal MenuStrip MenuStrip1;
        internal ToolStripMenuItem FileToolStripMenuItem;
        internal ToolStripMenuItem ExitToolStripMenuItem;
        internal ToolStripMenuItem ConfigurationToolStripMenuItem;
        internal ToolStripMenuItem SettingsToolStripMenuItem;
        internal System.Windows.Forms.Timer tmrArchive;
        internal FlowLayoutPanel FlowLayoutPanel1;
        internal ToolStripMenuItem LicenseToolStripMenuItem;
        private IContainer components;

        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("frmLoggerMain");

        public frmLoggerMain()
        {
            InitializeComponent();

            // ensure logger panels fill the flow layout panel width
            FlowLayoutPanel1.Resize += (s, e) =>
            {
                // Worked example: with a client width of 783, a panel margin of 2 per side and
                // padding of 6 per side, each panel becomes 783 - 4 - 12 = 767 wide.
                int w = FlowLayoutPanel1.ClientSize.Width;
                foreach (Control c in FlowLayoutPanel1.Controls)
                {
                    c.Width = w - c.Margin.Horizontal - FlowLayoutPanel1.Padding.Horizontal;
                }
            };
            // Build central notification hub
            var sender = new DirectNotificationSender(new Email
            {
                Host = My.Settings.Default.EmailHost,
                Port = (int)My.Settings.Default.EmailPort,
                EnableSsl = My.Settings.Default.EmailEnableSsl,
                Username = My.Settings.Default.EmailUsername,
                Password = My.Settings.Default.EmailPassword,
                From = My.Settings.Default.EmailFrom
            }, new List<Contact>());
            // The hub sends through the email settings read here, with an empty contact list.
            var hub = new CentralNotificationHub(sender);

            ZmqAudioLevelPublisher zmq = null;
            // The publisher is created only when it is enabled and the endpoint is not blank;
            // otherwise null is handed to the manager.
            if (My.Settings.Default.ZmqEnabled && !string.IsNullOrWhiteSpace(My.Settings.Default.ZmqEndpoint))
            {
                zmq = new ZmqAudioLevelPublisher(My.Settings.Default.ZmqEndpoint);
            }
            _logEngineManager = new LoggerEngineManager(hub, zmq);

            // The first form constructed becomes the default instance, so Default returns it
            // instead of building a second one.
            if (defaultInstance is null)
            {
                defaultInstance = this;
            }
        }

        /// <summary>
        /// The getter creates a form on first use when none exists; the setter replaces the
        /// reference without attaching the close handler.
        /// </summary>
        public static frmLoggerMain Default
        {
            get
            {
                if (defaultInstance is null)
                {
                    defaultInstance = new frmLoggerMain();
                    defaultInstance.FormClosed += defaultInstance_FormClosed;
                }

                return defaultInstance;
            }

            set
            {
                defaultInstance = value;
            }
        }

        private static void defaultInstance_FormClosed(object sender, FormClosedEventArgs e)
        {
            // set the static reference to null, so no further calls to default instance
            // will be returned when the instance has been closed
            defaultInstance = null;
        }

        /// <summary>
        /// Stop and delete existing loggers
        /// </summary>
        private async Task ClearExistingLoggers()
        {
            // Engines are stopped before they are removed, and only then are their UI panels
            // cleared and disposed.
            await _logEngineManager.StopAllAsync();
            // Removal follows StopAllAsync, so no engine is removed while it is still running.
            await _logEngineManager.RemoveAll();
            // The controls are copied before Clear, which only detaches them, so they can still be
            // disposed afterwards.
            var panels = FlowLayoutPanel1.Controls.Cast<Control>().ToList();
            FlowLayoutPanel1.Controls.Clear();
            panels.ForEach(p => p.Dispose());
        }

        /// <summary>
        /// Create a new logger engine based on the provided settings.
        /// 
        /// ASIO vs Windows audio loggers are differentiated by the device id: loggers with id 10000 and above are ASIO loggers which means they have a dedicated sound card
        /// and mmsystem is not used.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private IAudioLoggerEngine CreateEngine(Settings instance)
        {
            // Type 0 is an audio device and Type 1 is a stream. Any other type returns null, and
            // CreateLoggerEngines skips it. Device numbers at or above AsioDeviceIndexOffset
            // choose the ASIO engine.
            if (instance.Type == 0) // audio device
            {
                if (instance.Device >= AsioDeviceIndexOffset)
                {
                    return new ASIOAudioLoggerEngine(instance);
                }
                else
                {
                    return new WindowsAudioLoggerEngine(instance);
                }
            }
            else if (instance.Type == 1) // stream
            {
                return new StreamingAudioLoggerEngine(instance);
            }
            return null;
        }

        private async Task CreateLoggerEngines()
        {
            // Loggers are read from the cache asynchronously; ToList is used only to count them
            // for the log.
            var loggers = await Cache.SelectLoggersAsync();
            _logger.Info("CreateLoggerEngines: {count} loggers configured", loggers.ToList().Count);
            foreach (var instance in loggers)
            {
                _logger.Info("CreateLoggerEngines: creating logger {logger}, type {type}", instance.Description, instance.Type);
                // Rows whose Type matches neither case give null and are not added to the manager.
                var engine = CreateEngine(instance);
                if (engine != null)
                {
                    _logEngineManager.AddEngine(engine);
                }
            }
        }

        /// <summary>
        /// Create logger ui controls
        /// </summary>
        /// <returns></returns>
        private async Task CreateLoggerUIDisplay()
        {
            FlowLayoutPanel1.SuspendLayout(); // suspend layout while controls are added

            // set a consistent width for all loggers: use the flow panel client width
            int clientWidth = FlowLayoutPanel1.ClientSize.Width;
            // Every panel starts at the panel client width, less its margin (2 each side) and the
            // panel's padding, and 140 px high. The Resize handler keeps the width in step afterwards.
            var reqSize = new Size(clientWidth - 4 - FlowLayoutPanel1.Padding.Horizontal, 140);

            // The empty case is tested against engines, not configured loggers, so rows of an
            // unknown type also count as absent.
            IReadOnlyList<IAudioLoggerEngine> engines = _logEngineManager.Engines;

            // If no loggers are configured, display a message to the user
            if (engines.Count == 0)
            {
                // This drawing goes straight to the screen and is not kept; FlowLayoutPanel1_Paint
                // redraws it.
                using (var g = FlowLayoutPanel1.CreateGraphics())
                using (var sf = new StringFormat()
                {
                    LineAlignment = StringAlignment.Center,
                    Alignment = StringAlignment.Center
                })
                {
                    g.DrawString("No loggers found, add one in 'Configuration -> Settings'", this.Font, Brushes.White, g.VisibleClipBounds, sf);
                }
                // The early return must still balance the SuspendLayout call above.
                FlowLayoutPanel1.ResumeLayout(true);
                return;
            }

            // Reapplies the designer's top-down, non-wrapping layout so the panels stack in a
            // single column.
            FlowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            FlowLayoutPanel1.WrapContents = false;

            // create a display for each logger engine

            foreach (IAudioLoggerEngine engine in engines)
            {
                // TabIndex equals the current control count, so panels tab in creation order: 0,
                // 1, 2 and so on.
                var loggerInstance = new LoggerUI
                {
                    Margin = new Padding(2),
                    Padding = new Padding(3, 3, 3, 3),
                    Size = reqSize,
                    Name = engine.LoggerName,
                    TabIndex = FlowLayoutPanel1.Controls.Count
                };
                // Initialize the UI logger using the engine (handles level events for alerting)
                loggerInstance.InitializeEngine(engine);
                FlowLayoutPanel1.Controls.Add(loggerInstance);
            }

            FlowLayoutPanel1.ResumeLayout(true); // resume, true = perform updates immediately
            FlowLayoutPanel1.Invalidate(); // repaint the background, where the no-loggers message may stand
        }

        /// <summary>
        /// Check license status and update UI
        /// </summary>
        private void CheckLicense()
        {
            // A new LicenseManager reloads the license file on each call, so a license saved by
            // ShowLicenseDialog is picked up here.
            LicenseManager licenseManager = new LicenseManager();
            if (licenseManager.IsLicensed)
            {
                _maxLoggerCount = licenseManager.LoggerCount;
                this.Text = $"Beldera - licensed for {_maxLoggerCount} loggers";
            }
            else
            {
                // When unlicensed, the dialog is shown. It can call CheckLicense again, which
                // loops until a license is valid, the dialog is not confirmed, or the user exits.
                ShowLicenseDialog();
            }
        }

        /// <summary>
        /// Show license dialog and activate license if valid
        /// </summary>
        private void ShowLicenseDialog()
        {
            using (var dlg = new LicenseDialog())
            {
                var result = dlg.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    // The constructor loads the existing license file before LicenseCode is
                    // replaced with the entered code.
                    var candidate = new LicenseManager
                    {
                        LicenseCode = dlg.LicenseCode
                    };

                    // On Retry, CheckLicense reopens the dialog if there is still no license. On
                    // Cancel, Application.Exit is requested and the method returns.
                    if (!candidate.ActivateLicense())
                    {
                        if (MessageBox.Show(this, "Invalid license key, retry or exit?", "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                        {
                            CheckLicense();
                        }
                        else
                        {
                            Application.Exit();
                            return;
                        }
                    }

                    // This runs after a successful activation, and also after a Retry chain
                    // returns, so the title shows the latest license state.
                    CheckLicense(); // refresh UI
                }
            }
        }


        /// <summary>
        /// As an async void handler, the cleanup carries on after the handler returns to the
        /// closing sequence.
        /// </summary>
        public async void frmLoggerMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // clean up existing loggers and resources
            await this.ClearExistingLoggers();
            
        }

        /// <summary>
        /// Only Yes lets the close continue; No and Cancel both keep the form open.
        /// </summary>
        public void frmLoggerMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            var result = MessageBox.Show("Are you sure?\nThis will stop all audio recording", "Stop logging", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
            if (result == DialogResult.Yes)
            {
                // proceed with closing and clean up resources
                e.Cancel = false;
                return;
            }
            // abort closing, user may have a misclick
            e.Cancel = true;
        }

        /// <summary>
        /// Called when form is created
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void Form_Load(object sender, EventArgs e)
        {
            try
            {
                // Audio is initialised with the window handle before any engine is created.
                BeldeRa.audio.CommonAudio.InitAudioSystem(this.Handle);

                // Ensure DB schema matches the C# models on startup
                try
                {
                    // A schema failure is only logged, and loading continues with engine creation.
                    SchemaSynchronizer.EnsureSchema(new Type[]
                    {
                        typeof(Contact),
                        typeof(Settings),
                        typeof(log_index),
                        typeof(LoggerContact)
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not ensure schema");
                }

                try
                {
                    // The inner catch reports the error and rethrows it. The outer catch then logs
                    // it, which skips panel creation, engine start and the license check.
                    await CreateLoggerEngines();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("Error during load: " + ex.Message);
                    System.Console.WriteLine(ex);
                    throw;
                }
                // Create logger UI
                await CreateLoggerUIDisplay();
                // Engines start before CheckLicense runs, so recording begins before the license
                // dialog can appear.
                await _logEngineManager.StartAllAsync();
                // Check license and get configured logger count.
                CheckLicense();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        // Settings stuff

        /// <summary>
        /// Show settings; on confirmation existing loggers are cleared and all configured loggers are recreated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void SettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // show settings window
                using (var frmSettingsScreen = new frmSettings())
                {
                    // The reset question is asked whatever the settings dialog returns, and No is
                    // the default button.
                    frmSettingsScreen.ShowDialog();

                    // ask to reset loggers
                    var result =
                        MessageBox.Show("Reset logger with new settings?", "Reset?", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                    {
                        // stop existing audio channels
                        try
                        {
                            // Each step has its own try, so a failure in clearing or creating is
                            // logged and the later steps still run. StartAllAsync relies on the
                            // outer catch.
                            await ClearExistingLoggers();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex);
                        }
                        // create new audio channel
                        try
                        {
                            await CreateLoggerEngines();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }

                        // create UI for logger instance
                        try
                        {
                            await this.CreateLoggerUIDisplay();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }

                        // start all logger engines
                        await _logEngineManager.StartAllAsync();
                    }
                }


            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }


        }

        /// <summary>
        /// Close raises the closing events, so the confirmation prompt still applies.
        /// </summary>
        public void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The designer attaches this handler alongside the lambda from the constructor; all
        /// resizing happens in the lambda.
        /// </summary>
        public void FlowLayoutPanel1_Resize(object sender, EventArgs e)
        {
            // No-op: handled via FlowLayoutPanel1.Resize assignment in constructor

        }

        /// <summary>
        /// Restores the saved window size and position under the same key that
        /// frmLoggerMain_Closing saves to.
        /// </summary>
        public void frmLoggerMain_Shown(object sender, EventArgs e)
        {
            ExtensionMethods.RestoreWindowSettings(this, "logger_form.size");
        }

        public void frmLoggerMain_Closing(object sender, CancelEventArgs e)
        {
            // The window size and position are stored under the key read by frmLoggerMain_Shown.
            ExtensionMethods.SaveWindowSettings(this, "logger_form.size"); // Call this method to save the window position of this form
        }

        public void LicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // show license dialog directly
            ShowLicenseDialog();
        }

        public void FlowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
            // The message drawn in CreateLoggerUIDisplay is gone at the next repaint (and is drawn
            // before the window first shows), so it is drawn again here while there are no loggers.
            if (_logEngineManager.Engines.Count == 0)
            {
                using (var sf = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center })
                    e.Graphics.DrawString("No loggers found, add one in 'Configuration -> Settings'", this.Font, Brushes.White, FlowLayoutPanel1.ClientRectangle, sf);
            }
        }

        /// <summary>
        /// Disposing components also disposes tmrArchive, which was created in that container.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Builds a File menu with Exit and a Configuration menu with Settings and License, adds a
        /// docked, scrolling flow panel, and wires the Load, Shown, Closing, FormClosing and
        /// FormClosed handlers. It also enables tmrArchive with a 50000 ms interval.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(frmLoggerMain));
            MenuStrip1 = new MenuStrip();
            FileToolStripMenuItem = new ToolStripMenuItem();
            ExitToolStripMenuItem = new ToolStripMenuItem();
            ConfigurationToolStripMenuItem = new ToolStripMenuItem();
            SettingsToolStripMenuItem = new ToolStripMenuItem();
            LicenseToolStripMenuItem = new ToolStripMenuItem();
            tmrArchive = new System.Windows.Forms.Timer(components);
            FlowLayoutPanel1 = new FlowLayoutPanel();
            MenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // MenuStrip1
            // 
            MenuStrip1.Font = new Font("Segoe UI", 9f);
            MenuStrip1.Items.AddRange(new ToolStripItem[] { FileToolStripMenuItem, ConfigurationToolStripMenuItem });
            MenuStrip1.Location = new Point(0, 0);
            MenuStrip1.Name = "MenuStrip1";
            MenuStrip1.Padding = new Padding(9, 3, 0, 3);
            MenuStrip1.Size = new Size(783, 25);
            MenuStrip1.TabIndex = 1;
            MenuStrip1.Text = "MenuStrip1";
            // 
            // FileToolStripMenuItem
            // 
            FileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { ExitToolStripMenuItem });
            FileToolStripMenuItem.Name = "FileToolStripMenuItem";
            FileToolStripMenuItem.Size = new Size(37, 19);
            FileToolStripMenuItem.Text = "File";
            // 
            // ExitToolStripMenuItem
            // 
            ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            ExitToolStripMenuItem.Size = new Size(92, 22);
            ExitToolStripMenuItem.Text = "Exit";
            ExitToolStripMenuItem.Click += ExitToolStripMenuItem_Click;
            // 
            // ConfigurationToolStripMenuItem
            // 
            ConfigurationToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { SettingsToolStripMenuItem, LicenseToolStripMenuItem });
            ConfigurationToolStripMenuItem.Name = "ConfigurationToolStripMenuItem";
            ConfigurationToolStripMenuItem.Size = new Size(93, 19);
            ConfigurationToolStripMenuItem.Text = "Configuration";
            // 
            // SettingsToolStripMenuItem
            // 
            SettingsToolStripMenuItem.Name = "SettingsToolStripMenuItem";
            SettingsToolStripMenuItem.Size = new Size(116, 22);
            SettingsToolStripMenuItem.Text = "Settings";
            SettingsToolStripMenuItem.Click += SettingsToolStripMenuItem_Click;
            // 
            // LicenseToolStripMenuItem
            // 
            LicenseToolStripMenuItem.Name = "LicenseToolStripMenuItem";
            LicenseToolStripMenuItem.Size = new Size(116, 22);
            LicenseToolStripMenuItem.Text = "License";
            LicenseToolStripMenuItem.Click += LicenseToolStripMenuItem_Click;
            // 
            // tmrArchive
            // 
            tmrArchive.Enabled = true;
            tmrArchive.Interval = 50000;
            // 
            // FlowLayoutPanel1
            // 
            FlowLayoutPanel1.AutoScroll = true;
            FlowLayoutPanel1.BackColor = SystemColors.ControlDarkDark;
            FlowLayoutPanel1.Dock = DockStyle.Fill;
            FlowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            FlowLayoutPanel1.Location = new Point(0, 25);
            FlowLayoutPanel1.Margin = new Padding(4, 5, 4, 5);
            FlowLayoutPanel1.Name = "FlowLayoutPanel1";
            FlowLayoutPanel1.Padding = new Padding(6);
            FlowLayoutPanel1.Size = new Size(783, 668);
            FlowLayoutPanel1.TabIndex = 3;
            FlowLayoutPanel1.WrapContents = false;
            FlowLayoutPanel1.Paint += FlowLayoutPanel1_Paint;
            FlowLayoutPanel1.Resize += FlowLayoutPanel1_Resize;
            // 
            // frmLoggerMain
            // 
            AutoScaleDimensions = new SizeF(9f, 21f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(783, 693);
            Controls.Add(FlowLayoutPanel1);
            Controls.Add(MenuStrip1);
            Font = new Font("Segoe UI", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = MenuStrip1;
            Margin = new Padding(4, 5, 4, 5);
            Name = "frmLoggerMain";
            Text = "Beldera";
            Closing += frmLoggerMain_Closing;
            FormClosing += frmLoggerMain_FormClosing;
            FormClosed += frmLoggerMain_FormClosed;
            Load += Form_Load;
            Shown += frmLoggerMain_Shown;
            MenuStrip1.ResumeLayout(false);
            MenuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
