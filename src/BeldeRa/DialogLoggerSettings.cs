/*
 * Builds a logger settings form in code and keeps it in step with a Settings object. The
 * constructor lays out the controls through SetupGroup and AddRow, then fills them with
 * ShowValues. ShowValues uses Select, which adds a "not available" entry for any stored value the
 * list lacks, and SetNumber, which clamps numbers into each control's range. On Load the form
 * lists devices and then inputs, sets _ready so that later device or channel changes re-list the
 * inputs, and loads the contacts. OK copies the source settings, overwrites them from the
 * controls, and records only the contact ticks that changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BeldeRa.audio;
using BeldeRa.Data;
using BeldeRa.logger;

namespace BeldeRa
{
    /// <summary>
    /// Edits one logger's settings. The Settings passed in is never changed: on OK, Result holds
    /// an edited copy and ContactAlerts the contacts whose silence alerts the user turned on or
    /// off. The caller saves both, the links once the logger has an id.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class DialogLoggerSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Errors from listing devices or loading contacts are only logged here; the dialog stays
        /// open with whatever lists it has.
        /// </summary>
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DialogLoggerSettings");

        private System.ComponentModel.Container components = null;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs in finally, so the form is still disposed if disposing the
            // components throws.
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

        private System.Windows.Forms.GroupBox groupSource;
        private System.Windows.Forms.TextBox textDescription;
        private System.Windows.Forms.ComboBox comboType;
        private System.Windows.Forms.ComboBox comboDevice;
        private System.Windows.Forms.NumericUpDown numericChannels;
        private System.Windows.Forms.ComboBox comboInput;
        private System.Windows.Forms.TextBox textStreamingUrl;
        private System.Windows.Forms.GroupBox groupRecording;
        private System.Windows.Forms.TextBox textFolderPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.ComboBox comboFormat;
        private System.Windows.Forms.NumericUpDown numericBitrate;
        private System.Windows.Forms.ComboBox comboSampleRate;
        private System.Windows.Forms.NumericUpDown numericSegmentSeconds;
        private System.Windows.Forms.NumericUpDown numericArchiveDays;
        private System.Windows.Forms.GroupBox groupSilence;
        private System.Windows.Forms.NumericUpDown numericSilenceThreshold;
        private System.Windows.Forms.NumericUpDown numericSilenceSeconds;
        private System.Windows.Forms.Label labelContacts;
        private System.Windows.Forms.CheckedListBox checkedListContacts;
        private System.Windows.Forms.GroupBox groupStreaming;
        private System.Windows.Forms.CheckBox checkPush;
        private System.Windows.Forms.ComboBox comboServerType;
        private System.Windows.Forms.TextBox textServerAddress;
        private System.Windows.Forms.NumericUpDown numericServerPort;
        private System.Windows.Forms.TextBox textServerPassword;
        private System.Windows.Forms.TextBox textMountPoint;
        private System.Windows.Forms.CheckBox checkPublic;
        private System.Windows.Forms.NumericUpDown numericPushBitrate;
        private System.Windows.Forms.GroupBox groupZmq;
        private System.Windows.Forms.TextBox textZmqCategory;
        private System.Windows.Forms.TextBox textZmqName;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

        /// <summary>
        /// The form has two columns of group boxes, at x 12 and x 440. The values in the Choice
        /// lists are the stored codes, not list positions, so the Format list's values 0, 1, 3, 4,
        /// 5 and 6 are written back exactly as they stand.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            groupSource = new System.Windows.Forms.GroupBox();
            textDescription = new System.Windows.Forms.TextBox();
            comboType = new System.Windows.Forms.ComboBox();
            comboDevice = new System.Windows.Forms.ComboBox();
            numericChannels = new System.Windows.Forms.NumericUpDown();
            comboInput = new System.Windows.Forms.ComboBox();
            textStreamingUrl = new System.Windows.Forms.TextBox();
            groupRecording = new System.Windows.Forms.GroupBox();
            textFolderPath = new System.Windows.Forms.TextBox();
            buttonBrowse = new System.Windows.Forms.Button();
            comboFormat = new System.Windows.Forms.ComboBox();
            numericBitrate = new System.Windows.Forms.NumericUpDown();
            comboSampleRate = new System.Windows.Forms.ComboBox();
            numericSegmentSeconds = new System.Windows.Forms.NumericUpDown();
            numericArchiveDays = new System.Windows.Forms.NumericUpDown();
            groupSilence = new System.Windows.Forms.GroupBox();
            numericSilenceThreshold = new System.Windows.Forms.NumericUpDown();
            numericSilenceSeconds = new System.Windows.Forms.NumericUpDown();
            labelContacts = new System.Windows.Forms.Label();
            checkedListContacts = new System.Windows.Forms.CheckedListBox();
            groupStreaming = new System.Windows.Forms.GroupBox();
            checkPush = new System.Windows.Forms.CheckBox();
            comboServerType = new System.Windows.Forms.ComboBox();
            textServerAddress = new System.Windows.Forms.TextBox();
            numericServerPort = new System.Windows.Forms.NumericUpDown();
            textServerPassword = new System.Windows.Forms.TextBox();
            textMountPoint = new System.Windows.Forms.TextBox();
            checkPublic = new System.Windows.Forms.CheckBox();
            numericPushBitrate = new System.Windows.Forms.NumericUpDown();
            groupZmq = new System.Windows.Forms.GroupBox();
            textZmqCategory = new System.Windows.Forms.TextBox();
            textZmqName = new System.Windows.Forms.TextBox();
            buttonOK = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            groupSource.SuspendLayout();
            groupRecording.SuspendLayout();
            groupSilence.SuspendLayout();
            groupStreaming.SuspendLayout();
            groupZmq.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericChannels).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericBitrate).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericSegmentSeconds).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericArchiveDays).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericSilenceThreshold).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericSilenceSeconds).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericServerPort).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericPushBitrate).BeginInit();
            SuspendLayout();
            // 
            // groupSource
            // 
            SetupGroup(groupSource, "Source", 12, 12, 235);
            AddRow(groupSource, 0, "Description", textDescription, 230);
            AddRow(groupSource, 1, "Source type", comboType, 230);
            comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboType.Items.AddRange(new object[] { new Choice(0, "Audio device"), new Choice(1, "Stream") });
            comboType.SelectedIndexChanged += comboType_SelectedIndexChanged;
            AddRow(groupSource, 2, "Device", comboDevice, 230);
            comboDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboDevice.SelectedIndexChanged += comboDevice_SelectedIndexChanged;
            AddRow(groupSource, 3, "Channels", numericChannels, 70);
            numericChannels.Minimum = 1;
            numericChannels.Maximum = 8;
            numericChannels.ValueChanged += numericChannels_ValueChanged;
            AddRow(groupSource, 4, "Input", comboInput, 230);
            comboInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            AddRow(groupSource, 5, "Stream URL", textStreamingUrl, 230);
            // 
            // groupRecording
            // 
            SetupGroup(groupRecording, "Recording", 12, 253, 235);
            AddRow(groupRecording, 0, "Folder", textFolderPath, 190);
            buttonBrowse.Location = new System.Drawing.Point(370, 25);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new System.Drawing.Size(34, 27);
            buttonBrowse.TabIndex = 1;
            buttonBrowse.Text = "...";
            buttonBrowse.UseVisualStyleBackColor = true;
            buttonBrowse.Click += buttonBrowse_Click;
            groupRecording.Controls.Add(buttonBrowse);
            AddRow(groupRecording, 1, "Format", comboFormat, 120);
            comboFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboFormat.Items.AddRange(new object[] { new Choice(0, "Wave"), new Choice(1, "MP3"), new Choice(3, "AAC"), new Choice(4, "OGG"), new Choice(5, "Opus"), new Choice(6, "FLAC") });
            AddRow(groupRecording, 2, "Bitrate (kbps)", numericBitrate, 90);
            numericBitrate.Minimum = 8;
            numericBitrate.Maximum = 640;
            numericBitrate.Increment = 8;
            AddRow(groupRecording, 3, "Sample rate (Hz)", comboSampleRate, 120);
            comboSampleRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            AddRow(groupRecording, 4, "Segment (seconds)", numericSegmentSeconds, 90);
            numericSegmentSeconds.Minimum = 1;
            numericSegmentSeconds.Maximum = 86400;
            AddRow(groupRecording, 5, "Archive (days, 0 = keep)", numericArchiveDays, 90);
            numericArchiveDays.Minimum = 0;
            numericArchiveDays.Maximum = 36500;
            // 
            // groupZmq
            // 
            SetupGroup(groupZmq, "ZMQ audio levels", 12, 494, 96);
            AddRow(groupZmq, 0, "Category", textZmqCategory, 230);
            AddRow(groupZmq, 1, "Name", textZmqName, 230);
            // 
            // groupSilence
            // 
            SetupGroup(groupSilence, "Silence alerts", 440, 12, 235);
            AddRow(groupSilence, 0, "Threshold (dB)", numericSilenceThreshold, 90);
            numericSilenceThreshold.Minimum = -100;
            numericSilenceThreshold.Maximum = 0;
            numericSilenceThreshold.DecimalPlaces = 1;
            AddRow(groupSilence, 1, "After (seconds, 0 = off)", numericSilenceSeconds, 90);
            numericSilenceSeconds.Minimum = 0;
            numericSilenceSeconds.Maximum = 86400;
            numericSilenceSeconds.DecimalPlaces = 1;
            AddRow(groupSilence, 2, "Alert contacts", labelContacts, 0);
            checkedListContacts.CheckOnClick = true;
            checkedListContacts.IntegralHeight = false;
            checkedListContacts.Location = new System.Drawing.Point(10, 128);
            checkedListContacts.Name = "checkedListContacts";
            checkedListContacts.Size = new System.Drawing.Size(394, 95);
            checkedListContacts.TabIndex = 6;
            groupSilence.Controls.Add(checkedListContacts);
            // 
            // groupStreaming
            // 
            SetupGroup(groupStreaming, "Streaming server", 440, 253, 300);
            AddRow(groupStreaming, 0, "Push to server", checkPush, 30);
            checkPush.CheckedChanged += UpdateEnabled;
            AddRow(groupStreaming, 1, "Server type", comboServerType, 120);
            comboServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboServerType.SelectedIndexChanged += UpdateEnabled;
            AddRow(groupStreaming, 2, "Address", textServerAddress, 230);
            AddRow(groupStreaming, 3, "Port", numericServerPort, 90);
            numericServerPort.Minimum = 0;
            numericServerPort.Maximum = 65535;
            AddRow(groupStreaming, 4, "Password", textServerPassword, 230);
            textServerPassword.PasswordChar = '*';
            AddRow(groupStreaming, 5, "Mount point", textMountPoint, 230);
            AddRow(groupStreaming, 6, "Public", checkPublic, 30);
            AddRow(groupStreaming, 7, "Bitrate (kbps)", numericPushBitrate, 90);
            numericPushBitrate.Minimum = 8;
            numericPushBitrate.Maximum = 640;
            numericPushBitrate.Increment = 8;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonOK.Location = new System.Drawing.Point(636, 600);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(106, 39);
            buttonOK.TabIndex = 10;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(748, 600);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(106, 39);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // DialogLoggerSettings
            // 
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(872, 651);
            Controls.Add(groupSource);
            Controls.Add(groupRecording);
            Controls.Add(groupZmq);
            Controls.Add(groupSilence);
            Controls.Add(groupStreaming);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DialogLoggerSettings";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = " Logger settings";
            Load += DialogLoggerSettings_Load;
            ((System.ComponentModel.ISupportInitialize)numericChannels).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericBitrate).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericSegmentSeconds).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericArchiveDays).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericSilenceThreshold).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericSilenceSeconds).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericServerPort).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericPushBitrate).EndInit();
            groupSource.ResumeLayout(false);
            groupSource.PerformLayout();
            groupRecording.ResumeLayout(false);
            groupRecording.PerformLayout();
            groupSilence.ResumeLayout(false);
            groupSilence.PerformLayout();
            groupStreaming.ResumeLayout(false);
            groupStreaming.PerformLayout();
            groupZmq.ResumeLayout(false);
            groupZmq.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>Places a group box; its rows are added by AddRow.</summary>
        private void SetupGroup(GroupBox group, string text, int x, int y, int height)
        {
            group.Location = new Point(x, y);
            // Spaces are dropped from the name, so "Silence alerts" gives "groupSilencealerts".
            group.Name = "group" + text.Replace(" ", "");
            group.Size = new Size(420, height);
            group.TabIndex = Controls.Count;
            group.TabStop = false;
            group.Text = text;
        }

        /// <summary>
        /// Adds one "label: control" row to a group box. A control width of 0 leaves the label
        /// alone on the row (the control is the label itself).
        /// </summary>
        private static void AddRow(GroupBox group, int row, string text, Control control, int width)
        {
            // Rows are 34 px apart from a top margin of 25. Row 2 starts at y 93, and its label
            // sits at 97 so its text lines up with the 27 px high control.
            int y = 25 + row * 34;
            // A Label passed as the control is reused as the row's label. The return below then
            // stops it being added twice or resized.
            var label = control as Label ?? new Label();
            label.AutoSize = true;
            label.Location = new Point(10, y + 4);
            label.Name = "label" + text.Replace(" ", "");
            label.Text = text;
            group.Controls.Add(label);
            if (control == label) return;
            control.Location = new Point(175, y);
            control.Size = new Size(width, 27);
            // The tab index is the group's control count, so rows tab in the order they were
            // added. Row 0 in an empty group gets index 1 because its label was added first.
            control.TabIndex = group.Controls.Count;
            group.Controls.Add(control);
        }

        /// <summary>A list entry that shows a name and keeps a numeric value (an id or a code).</summary>
        private sealed class Choice
        {
            /// <summary>
            /// Select and ValueOf compare Value. ToString returns Text because the combo boxes and
            /// list show an item's ToString.
            /// </summary>
            public Choice(int value, string text) { Value = value; Text = text; }
            public int Value { get; }
            public string Text { get; }
            public override string ToString() => Text;
        }

        /// <summary>
        /// A stored sample rate that is not in this list still shows, because Select adds it as
        /// "not available".
        /// </summary>
        private static readonly int[] SampleRates = { 8000, 11025, 16000, 22050, 32000, 44100, 48000, 88200, 96000 };

        /// <summary>The settings passed in. They are copied into Result on OK, never changed.</summary>
        private readonly Settings _source;

        /// <summary>The contacts linked to the logger when the list loaded.</summary>
        private List<Contact> _linked = new List<Contact>();

        /// <summary>False until the device lists have loaded; the lists' change events wait for it.</summary>
        private bool _ready;

        /// <summary>The edited copy of the settings, set when the user presses OK.</summary>
        public Settings Result { get; private set; }

        /// <summary>
        /// Set on OK: the id of each contact whose tick the user changed, and whether it now gets
        /// this logger's silence alerts. Unchanged links are left out, because the link table has
        /// no unique key and assigning a linked contact again would link it twice.
        /// </summary>
        public IReadOnlyDictionary<int, bool> ContactAlerts { get; private set; } = new Dictionary<int, bool>();

        public DialogLoggerSettings(Settings settings)
        {
            InitializeComponent();
            _source = settings ?? new Settings();
            ShowValues(_source);
        }

        /// <summary>
        /// Fills the controls. Device and input show their stored ids until the device lists load,
        /// so pressing OK early keeps them.
        /// </summary>
        private void ShowValues(Settings s)
        {
            textDescription.Text = s.Description;
            // For a stored type that has no entry, for example 2, Select inserts "Type 2 (not
            // available)" at the top and selects it, so OK writes 2 back.
            Select(comboType, s.Type, "Type " + s.Type);
            // The device list is still empty at this point, so the stored device always shows as a
            // "not available" entry until LoadDevices replaces the list.
            Select(comboDevice, s.Device, "Device " + s.Device);
            SetNumber(numericChannels, s.Channels);
            Select(comboInput, s.Input, InputName(s.Input));
            textStreamingUrl.Text = s.StreamingUrl;
            textFolderPath.Text = s.FolderPath;
            Select(comboFormat, s.LoggerType, "Format " + s.LoggerType);
            // A bitrate of 0 or less shows as 128 rather than being clamped up to the minimum of
            // 8.
            SetNumber(numericBitrate, s.Bitrate > 0 ? s.Bitrate : 128);
            comboSampleRate.Items.AddRange(SampleRates.Select(r => (object)new Choice(r, r.ToString())).ToArray());
            Select(comboSampleRate, s.SampleRate, s.SampleRate.ToString());
            // SetNumber clamps, so a stored segment length of 0 shows as 1, and 1 is what OK
            // saves.
            SetNumber(numericSegmentSeconds, s.SegmentDurationSeconds);
            SetNumber(numericArchiveDays, s.ArchiveDays);
            SetNumber(numericSilenceThreshold, s.SilenceThreshold);
            SetNumber(numericSilenceSeconds, s.SilenceDetectionSeconds);
            checkPush.Checked = s.PushToStreamingServer;
            // Any type but 1 is SHOUTcast; a stored SHOUTcast value is kept as it was.
            comboServerType.Items.AddRange(new object[] { new Choice(s.PushServerType == 1 ? 0 : s.PushServerType, "SHOUTcast"), new Choice(1, "Icecast") });
            // Index 0 is the SHOUTcast entry built above, so every type except 1 selects it.
            comboServerType.SelectedIndex = s.PushServerType == 1 ? 1 : 0;
            textServerAddress.Text = s.PushServerAddress;
            SetNumber(numericServerPort, s.PushServerPort);
            textServerPassword.Text = s.PushServerPassword;
            textMountPoint.Text = s.PushServerMountPoint;
            checkPublic.Checked = s.PushServerPublic;
            SetNumber(numericPushBitrate, s.PushServerBitRate > 0 ? s.PushServerBitRate : 128);
            textZmqCategory.Text = s.ZmqCategory;
            textZmqName.Text = s.ZmqName;
            // The change handlers already fired while the controls were filled, but some of those
            // calls ran before later controls had values. This final call sets the enabled states
            // from the complete set of values.
            UpdateEnabled(this, EventArgs.Empty);
        }

        private static string InputName(int input) => input == -1 ? "Master input" : "Input " + input;

        /// <summary>Selects the entry with the value, adding one marked "not available" if none has it.</summary>
        private static void Select(ComboBox combo, int value, string missingText)
        {
            // The first entry with a matching Value wins. A missing value is inserted at index 0,
            // so it sits above the real entries.
            var item = combo.Items.OfType<Choice>().FirstOrDefault(c => c.Value == value);
            if (item == null)
            {
                item = new Choice(value, missingText + " (not available)");
                combo.Items.Insert(0, item);
            }
            combo.SelectedItem = item;
        }

        private static void SetNumber(NumericUpDown numeric, decimal value)
        {
            // NumericUpDown.Value throws outside Minimum and Maximum, so the value is clamped
            // first. A port of 70000 becomes 65535, and a threshold of -120 becomes -100.
            numeric.Value = Math.Min(numeric.Maximum, Math.Max(numeric.Minimum, value));
        }

        /// <summary>
        /// This is null when nothing is selected. Callers then fall back to the matching _source
        /// value.
        /// </summary>
        private static int? ValueOf(ComboBox combo) => (combo.SelectedItem as Choice)?.Value;

        /// <summary>
        /// This is an async void event handler, so everything is caught here. An exception would
        /// otherwise escape onto the UI thread with nothing to handle it.
        /// </summary>
        private async void DialogLoggerSettings_Load(object sender, EventArgs e)
        {
            try
            {
                // Devices are read on this (UI) thread: ASIO drivers expect to be opened there.
                LoadDevices();
                // _ready is set only after LoadDevices. Otherwise the device list's own
                // SelectedIndexChanged would call RefreshInputs(false) while LoadDevices is still
                // filling it; LoadDevices calls RefreshInputs(true) itself.
                _ready = true;

                // The awaits resume on the UI thread, so the checked list can be changed after
                // them.
                var contacts = (await Cache.SelectContactsAsync()).ToList();
                // Settings without a positive Id have nothing linked yet, so no contact starts
                // ticked.
                var linked = _source.Id > 0
                    ? (await Cache.SelectContactsForLoggerAsync(_source.Id)).ToList()
                    : new List<Contact>();
                // The dialog may have been closed while the contacts were loading.
                if (IsDisposed) return;
                checkedListContacts.BeginUpdate();
                checkedListContacts.Items.Clear();
                foreach (var contact in contacts)
                {
                    // A contact starts ticked when linked.Contains finds it in the list of linked
                    // contacts.
                    checkedListContacts.Items.Add(contact, linked.Contains(contact));
                }
                checkedListContacts.EndUpdate();
                // _linked is replaced only after the list is filled, so OK compares the ticks with
                // the same set that produced them. If loading fails or OK comes first, the list is
                // empty and ContactAlerts stays empty.
                _linked = linked;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void LoadDevices()
        {
            List<Device> devices;
            try
            {
                // A null result or a failure both give an empty list. The Select below then keeps
                // the stored device as a "not available" entry.
                devices = Devices.GetInputDevices()?.ToList() ?? new List<Device>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not list the input devices");
                devices = new List<Device>();
            }

            // The current selection is normally the stored device that ShowValues placed there.
            int wanted = ValueOf(comboDevice) ?? _source.Device;
            comboDevice.BeginUpdate();
            comboDevice.Items.Clear();
            foreach (var device in devices)
            {
                // Ids at or above CommonAudio.AsioDeviceIndexOffset are marked "(ASIO)".
                comboDevice.Items.Add(new Choice(device.Id, device.Name + (device.Id >= CommonAudio.AsioDeviceIndexOffset ? " (ASIO)" : "")));
            }
            comboDevice.EndUpdate();
            // The stored device stays selected even when it is missing now, so OK keeps it.
            Select(comboDevice, wanted, "Device " + wanted);
            RefreshInputs(true);
        }

        /// <summary>
        /// Lists the inputs of the chosen device for the chosen channel count. On the first load
        /// the stored input is kept even if the device does not list it; after the user changes
        /// device or channels, a missing input falls back to the first one listed.
        /// </summary>
        private void RefreshInputs(bool keepMissing)
        {
            int? device = ValueOf(comboDevice);
            // Without a selected device, the input list is left as it is.
            if (device == null) return;
            List<InputPin> pins;
            try
            {
                // The channel count is 1 to 8, so the cast to byte keeps the value.
                pins = Devices.GetInputPins(device.Value, (byte)numericChannels.Value)?.ToList() ?? new List<InputPin>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not list the inputs of device {0}", device);
                pins = new List<InputPin>();
            }

            int wanted = ValueOf(comboInput) ?? _source.Input;
            comboInput.BeginUpdate();
            comboInput.Items.Clear();
            foreach (var pin in pins)
            {
                comboInput.Items.Add(new Choice(pin.Id, pin.Name));
            }
            comboInput.EndUpdate();
            // The stored input is kept in three cases: on the first load, when the device lists no
            // inputs, and when the device still has that input. Otherwise the first listed input
            // is chosen; wanted input 5 on a device listing inputs 0 and 1 selects input 0.
            if (keepMissing || pins.Count == 0 || pins.Any(p => p.Id == wanted))
            {
                Select(comboInput, wanted, InputName(wanted));
            }
            else
            {
                comboInput.SelectedIndex = 0;
            }
        }

        private void comboDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while the dialog fills the list itself.
            if (_ready) RefreshInputs(false);
        }

        private void numericChannels_ValueChanged(object sender, EventArgs e)
        {
            if (_ready) RefreshInputs(false);
        }

        private void comboType_SelectedIndexChanged(object sender, EventArgs e) => UpdateEnabled(sender, e);

        private void UpdateEnabled(object sender, EventArgs e)
        {
            // Only type 1 counts as a stream; nothing selected counts as an audio device.
            bool stream = ValueOf(comboType) == 1;
            comboDevice.Enabled = !stream;
            comboInput.Enabled = !stream;
            textStreamingUrl.Enabled = stream;
            bool push = checkPush.Checked;
            foreach (Control c in new Control[] { comboServerType, textServerAddress, numericServerPort, textServerPassword, checkPublic, numericPushBitrate })
            {
                // The push controls are greyed out, not cleared, so their values are still saved
                // on OK.
                c.Enabled = push;
            }
            // SHOUTcast has no mount point.
            textMountPoint.Enabled = push && ValueOf(comboServerType) == 1;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The browser opens at the typed folder only if that folder exists.
            if (Directory.Exists(textFolderPath.Text))
            {
                folderBrowserDialog.SelectedPath = textFolderPath.Text;
            }
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textFolderPath.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Start from a copy, so fields not edited here (Id, Pan, PushServerUsername) keep
            // their values.
            var result = new Settings();
            // Only public properties that can be both read and written are copied.
            foreach (var property in typeof(Settings).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(result, property.GetValue(_source));
            }
            result.Description = textDescription.Text.Trim();
            result.Type = (byte)(ValueOf(comboType) ?? _source.Type);
            result.Device = ValueOf(comboDevice) ?? _source.Device;
            result.Channels = (byte)numericChannels.Value;
            result.Input = ValueOf(comboInput) ?? _source.Input;
            result.StreamingUrl = textStreamingUrl.Text.Trim();
            result.FolderPath = textFolderPath.Text.Trim();
            result.LoggerType = (byte)(ValueOf(comboFormat) ?? _source.LoggerType);
            // Casting a NumericUpDown value to int drops any fraction. The two silence values stay
            // decimal and keep their one decimal place.
            result.Bitrate = (int)numericBitrate.Value;
            result.SampleRate = ValueOf(comboSampleRate) ?? _source.SampleRate;
            result.SegmentDurationSeconds = (int)numericSegmentSeconds.Value;
            result.ArchiveDays = (int)numericArchiveDays.Value;
            result.SilenceThreshold = numericSilenceThreshold.Value;
            result.SilenceDetectionSeconds = numericSilenceSeconds.Value;
            result.PushToStreamingServer = checkPush.Checked;
            // The SHOUTcast entry carries the stored type when that type is not 1, so an unchanged
            // SHOUTcast type is saved as it was.
            result.PushServerType = (byte)(ValueOf(comboServerType) ?? _source.PushServerType);
            result.PushServerAddress = textServerAddress.Text.Trim();
            result.PushServerPort = (int)numericServerPort.Value;
            // The password is not trimmed, so leading or trailing spaces are kept.
            result.PushServerPassword = textServerPassword.Text;
            result.PushServerMountPoint = textMountPoint.Text.Trim();
            result.PushServerPublic = checkPublic.Checked;
            result.PushServerBitRate = (int)numericPushBitrate.Value;
            result.ZmqCategory = textZmqCategory.Text.Trim();
            result.ZmqName = textZmqName.Text.Trim();
            Result = result;

            var alerts = new Dictionary<int, bool>();
            for (int i = 0; i < checkedListContacts.Items.Count; i++)
            {
                bool ticked = checkedListContacts.GetItemChecked(i);
                // A linked contact that is unticked gives an entry such as {7: false}, and an
                // unlinked contact that is ticked gives {9: true}. Contacts whose tick did not
                // change are left out.
                if (checkedListContacts.Items[i] is Contact contact && ticked != _linked.Contains(contact))
                {
                    alerts[contact.Id] = ticked;
                }
            }
            ContactAlerts = alerts;

            // Setting DialogResult closes the modal dialog. Cancel closes it without setting
            // Result, so Result stays null.
            DialogResult = DialogResult.OK;
        }
    }
}
