/*
 * A settings window that lists loggers and alert contacts in two grids, with mail server and ZMQ
 * fields bound straight to My.Settings.Default. Load adds the grid columns, and Shown then fills
 * rows from BeldeRa.Data.Cache, so the cell keys the loaders use already exist. Removing a row
 * only hides it, and an Id of 0 marks a row that has never been saved. Save deletes the hidden
 * loggers, writes the contacts and persists the bound settings. A logger edited by double click is
 * saved at once, without waiting for Save.
 */
using System;
using System.Windows.Forms;
using BeldeRa.logger;
using Microsoft.VisualBasic;
using Logger = NLog.Logger;

namespace BeldeRa
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class frmSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Logs the load steps and the errors caught in btnSave_Click and
        /// iGridSettings_CellDoubleClick.
        /// </summary>
        private readonly Logger _logger = NLog.LogManager.GetLogger("frmSettings");

        /// <summary>
        /// InitializeComponent never creates this, so Dispose's null check skips it unless
        /// something else assigns it.
        /// </summary>
        private System.ComponentModel.Container components = null; // Required by the Windows Form Designer

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even when disposing the components throws.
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

        // Required by the Windows Form Designer
        internal System.Windows.Forms.Button btnSave;

        internal System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
        /// <summary>
        /// Both grids take these two objects as their default column cell and header styles, so a
        /// change to either one affects both grids.
        /// </summary>
        internal TenTec.Windows.iGridLib.iGCellStyle IGrid1DefaultCellStyle;
        internal TenTec.Windows.iGridLib.iGColHdrStyle IGrid1DefaultColHdrStyle;
        internal System.Windows.Forms.Button ButtonAddLogger;
        internal System.Windows.Forms.Button ButtonRemoveLogger;
        private System.Windows.Forms.SplitContainer splitContainer1;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
            btnSave = new System.Windows.Forms.Button();
            FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            IGrid1DefaultCellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            IGrid1DefaultColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            ButtonAddLogger = new System.Windows.Forms.Button();
            ButtonRemoveLogger = new System.Windows.Forms.Button();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            iGridSettings = new TenTec.Windows.iGridLib.iGrid();
            Label1 = new System.Windows.Forms.Label();
            groupBoxEmail = new System.Windows.Forms.GroupBox();
            label6 = new System.Windows.Forms.Label();
            textFromAddress = new System.Windows.Forms.TextBox();
            checkEnableSSL = new System.Windows.Forms.CheckBox();
            label5 = new System.Windows.Forms.Label();
            numericPort = new System.Windows.Forms.NumericUpDown();
            label4 = new System.Windows.Forms.Label();
            textPassword = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            textUsername = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            textServerAddress = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            btnRemoveContact = new System.Windows.Forms.Button();
            btnNewContact = new System.Windows.Forms.Button();
            iGridUsers = new TenTec.Windows.iGridLib.iGrid();
            groupBoxZmq = new System.Windows.Forms.GroupBox();
            checkZmqEnabled = new System.Windows.Forms.CheckBox();
            labelZmqEndpoint = new System.Windows.Forms.Label();
            textZmqEndpoint = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)iGridSettings).BeginInit();
            groupBoxEmail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericPort).BeginInit();
            groupBox1.SuspendLayout();
            groupBoxZmq.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)iGridUsers).BeginInit();
            SuspendLayout();
            // 
            // btnSave
            // 
            btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btnSave.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnSave.Image = My.Resources.Resources.Save;
            btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnSave.Location = new System.Drawing.Point(718, 790);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(106, 39);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save";
            btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;
            // 
            // ButtonAddLogger
            // 
            ButtonAddLogger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            ButtonAddLogger.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            ButtonAddLogger.Image = My.Resources.Resources.NewLogger;
            ButtonAddLogger.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            ButtonAddLogger.Location = new System.Drawing.Point(12, 790);
            ButtonAddLogger.Name = "ButtonAddLogger";
            ButtonAddLogger.Size = new System.Drawing.Size(149, 39);
            ButtonAddLogger.TabIndex = 47;
            ButtonAddLogger.Text = "Add logger";
            ButtonAddLogger.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            ButtonAddLogger.UseVisualStyleBackColor = true;
            ButtonAddLogger.Click += ButtonAddLogger_Click;
            // 
            // ButtonRemoveLogger
            // 
            ButtonRemoveLogger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            ButtonRemoveLogger.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            ButtonRemoveLogger.Image = My.Resources.Resources.DeleteLogger;
            ButtonRemoveLogger.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            ButtonRemoveLogger.Location = new System.Drawing.Point(187, 790);
            ButtonRemoveLogger.Name = "ButtonRemoveLogger";
            ButtonRemoveLogger.Size = new System.Drawing.Size(145, 39);
            ButtonRemoveLogger.TabIndex = 48;
            ButtonRemoveLogger.Text = "Remove logger";
            ButtonRemoveLogger.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            ButtonRemoveLogger.UseVisualStyleBackColor = true;
            ButtonRemoveLogger.Click += ButtonRemoveLogger_Click;
            // 
            // splitContainer1
            // 
            splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            splitContainer1.Location = new System.Drawing.Point(8, 8);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(iGridSettings);
            splitContainer1.Panel1.Controls.Add(Label1);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(groupBoxEmail);
            splitContainer1.Panel2.Controls.Add(groupBoxZmq);
            splitContainer1.Panel2.Controls.Add(groupBox1);
            splitContainer1.Size = new System.Drawing.Size(824, 762);
            splitContainer1.SplitterDistance = 414;
            splitContainer1.TabIndex = 49;
            // 
            // iGridSettings
            // 
            iGridSettings.DefaultAutoGroupRow.Height = 27;
            iGridSettings.DefaultCol.CellStyle = IGrid1DefaultCellStyle;
            iGridSettings.DefaultCol.ColHdrStyle = IGrid1DefaultColHdrStyle;
            iGridSettings.DefaultRow.Height = 27;
            iGridSettings.DefaultRow.NormalCellHeight = 27;
            iGridSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            iGridSettings.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            iGridSettings.Header.Height = 25;
            iGridSettings.Location = new System.Drawing.Point(0, 20);
            iGridSettings.Name = "iGridSettings";
            iGridSettings.Size = new System.Drawing.Size(414, 742);
            iGridSettings.TabIndex = 46;
            iGridSettings.CellDoubleClick += iGridSettings_CellDoubleClick;
            iGridSettings.Click += iGridSettings_Click;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Dock = System.Windows.Forms.DockStyle.Top;
            Label1.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Label1.Location = new System.Drawing.Point(0, 0);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(204, 20);
            Label1.TabIndex = 49;
            Label1.Text = "Loggers (double click to edit)";
            // 
            // groupBoxEmail
            // 
            groupBoxEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBoxEmail.Controls.Add(label6);
            groupBoxEmail.Controls.Add(textFromAddress);
            groupBoxEmail.Controls.Add(checkEnableSSL);
            groupBoxEmail.Controls.Add(label5);
            groupBoxEmail.Controls.Add(numericPort);
            groupBoxEmail.Controls.Add(label4);
            groupBoxEmail.Controls.Add(textPassword);
            groupBoxEmail.Controls.Add(label3);
            groupBoxEmail.Controls.Add(textUsername);
            groupBoxEmail.Controls.Add(label2);
            groupBoxEmail.Controls.Add(textServerAddress);
            groupBoxEmail.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            groupBoxEmail.Location = new System.Drawing.Point(9, 4);
            groupBoxEmail.Name = "groupBoxEmail";
            groupBoxEmail.Size = new System.Drawing.Size(387, 362);
            groupBoxEmail.TabIndex = 50;
            groupBoxEmail.TabStop = false;
            groupBoxEmail.Text = "Outbound SMTP";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(6, 293);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(98, 20);
            label6.TabIndex = 10;
            label6.Text = "From address";
            // 
            // textFromAddress
            // 
            textFromAddress.DataBindings.Add(new System.Windows.Forms.Binding("Text", My.Settings.Default, "EmailFrom", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textFromAddress.Location = new System.Drawing.Point(6, 316);
            textFromAddress.Name = "textFromAddress";
            textFromAddress.Size = new System.Drawing.Size(278, 27);
            textFromAddress.TabIndex = 9;
            textFromAddress.Text = My.Settings.Default.EmailFrom;
            // 
            // checkEnableSSL
            // 
            checkEnableSSL.AutoSize = true;
            checkEnableSSL.Checked = My.Settings.Default.EmailEnableSsl;
            checkEnableSSL.DataBindings.Add(new System.Windows.Forms.Binding("Checked", My.Settings.Default, "EmailEnableSsl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            checkEnableSSL.Location = new System.Drawing.Point(160, 121);
            checkEnableSSL.Name = "checkEnableSSL";
            checkEnableSSL.Size = new System.Drawing.Size(51, 24);
            checkEnableSSL.TabIndex = 8;
            checkEnableSSL.Text = "SSL";
            checkEnableSSL.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(6, 95);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(35, 20);
            label5.TabIndex = 7;
            label5.Text = "Port";
            // 
            // numericPort
            // 
            numericPort.DataBindings.Add(new System.Windows.Forms.Binding("Value", My.Settings.Default, "EmailPort", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            numericPort.Location = new System.Drawing.Point(6, 120);
            numericPort.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            numericPort.Name = "numericPort";
            numericPort.Size = new System.Drawing.Size(120, 27);
            numericPort.TabIndex = 6;
            numericPort.Value = My.Settings.Default.EmailPort;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 223);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(70, 20);
            label4.TabIndex = 5;
            label4.Text = "Password";
            // 
            // textPassword
            // 
            textPassword.DataBindings.Add(new System.Windows.Forms.Binding("Text", My.Settings.Default, "EmailPassword", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textPassword.Location = new System.Drawing.Point(6, 246);
            textPassword.Name = "textPassword";
            textPassword.PasswordChar = '*';
            textPassword.Size = new System.Drawing.Size(278, 27);
            textPassword.TabIndex = 4;
            textPassword.Text = My.Settings.Default.EmailPassword;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 160);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(75, 20);
            label3.TabIndex = 3;
            label3.Text = "Username";
            // 
            // textUsername
            // 
            textUsername.DataBindings.Add(new System.Windows.Forms.Binding("Text", My.Settings.Default, "EmailUsername", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textUsername.Location = new System.Drawing.Point(6, 183);
            textUsername.Name = "textUsername";
            textUsername.Size = new System.Drawing.Size(278, 27);
            textUsername.TabIndex = 2;
            textUsername.Text = My.Settings.Default.EmailUsername;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 32);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(107, 20);
            label2.TabIndex = 1;
            label2.Text = "Server Address";
            // 
            // textServerAddress
            // 
            textServerAddress.DataBindings.Add(new System.Windows.Forms.Binding("Text", My.Settings.Default, "EmailHost", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textServerAddress.Location = new System.Drawing.Point(6, 57);
            textServerAddress.Name = "textServerAddress";
            textServerAddress.Size = new System.Drawing.Size(278, 27);
            textServerAddress.TabIndex = 0;
            textServerAddress.Text = My.Settings.Default.EmailHost;
            // 
            // groupBoxZmq
            // 
            groupBoxZmq.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBoxZmq.Controls.Add(checkZmqEnabled);
            groupBoxZmq.Controls.Add(labelZmqEndpoint);
            groupBoxZmq.Controls.Add(textZmqEndpoint);
            groupBoxZmq.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            groupBoxZmq.Location = new System.Drawing.Point(9, 372);
            groupBoxZmq.Name = "groupBoxZmq";
            groupBoxZmq.Size = new System.Drawing.Size(387, 140);
            groupBoxZmq.TabIndex = 52;
            groupBoxZmq.TabStop = false;
            groupBoxZmq.Text = "ZMQ Audio Levels";
            // 
            // checkZmqEnabled
            // 
            checkZmqEnabled.AutoSize = true;
            checkZmqEnabled.Checked = My.Settings.Default.ZmqEnabled;
            checkZmqEnabled.DataBindings.Add(new System.Windows.Forms.Binding("Checked", My.Settings.Default, "ZmqEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            checkZmqEnabled.Location = new System.Drawing.Point(10, 32);
            checkZmqEnabled.Name = "checkZmqEnabled";
            checkZmqEnabled.Size = new System.Drawing.Size(77, 24);
            checkZmqEnabled.TabIndex = 0;
            checkZmqEnabled.Text = "Enabled";
            checkZmqEnabled.UseVisualStyleBackColor = true;
            // 
            // labelZmqEndpoint
            // 
            labelZmqEndpoint.AutoSize = true;
            labelZmqEndpoint.Location = new System.Drawing.Point(6, 68);
            labelZmqEndpoint.Name = "labelZmqEndpoint";
            labelZmqEndpoint.Size = new System.Drawing.Size(69, 20);
            labelZmqEndpoint.TabIndex = 1;
            labelZmqEndpoint.Text = "Endpoint";
            // 
            // textZmqEndpoint
            // 
            textZmqEndpoint.DataBindings.Add(new System.Windows.Forms.Binding("Text", My.Settings.Default, "ZmqEndpoint", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textZmqEndpoint.Location = new System.Drawing.Point(6, 93);
            textZmqEndpoint.Name = "textZmqEndpoint";
            textZmqEndpoint.Size = new System.Drawing.Size(278, 27);
            textZmqEndpoint.TabIndex = 2;
            textZmqEndpoint.Text = My.Settings.Default.ZmqEndpoint;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            groupBox1.Controls.Add(btnRemoveContact);
            groupBox1.Controls.Add(btnNewContact);
            groupBox1.Controls.Add(iGridUsers);
            groupBox1.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            groupBox1.Location = new System.Drawing.Point(9, 519);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(387, 240);
            groupBox1.TabIndex = 51;
            groupBox1.TabStop = false;
            groupBox1.Text = "Alert Contacts";
            // 
            // btnRemoveContact
            // 
            btnRemoveContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            btnRemoveContact.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnRemoveContact.Image = My.Resources.Resources.DeleteLogger;
            btnRemoveContact.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnRemoveContact.Location = new System.Drawing.Point(143, 195);
            btnRemoveContact.Name = "btnRemoveContact";
            btnRemoveContact.Size = new System.Drawing.Size(141, 39);
            btnRemoveContact.TabIndex = 49;
            btnRemoveContact.Text = "Remove contact";
            btnRemoveContact.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnRemoveContact.UseVisualStyleBackColor = true;
            btnRemoveContact.Click += btnRemoveContact_Click;
            // 
            // btnNewContact
            // 
            btnNewContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            btnNewContact.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnNewContact.Image = My.Resources.Resources.NewLogger;
            btnNewContact.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnNewContact.Location = new System.Drawing.Point(10, 195);
            btnNewContact.Name = "btnNewContact";
            btnNewContact.Size = new System.Drawing.Size(117, 39);
            btnNewContact.TabIndex = 48;
            btnNewContact.Text = "Add contact";
            btnNewContact.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnNewContact.UseVisualStyleBackColor = true;
            btnNewContact.Click += btnNewContact_Click;
            // 
            // iGridUsers
            // 
            iGridUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            iGridUsers.DefaultAutoGroupRow.Height = 27;
            iGridUsers.DefaultCol.CellStyle = IGrid1DefaultCellStyle;
            iGridUsers.DefaultCol.ColHdrStyle = IGrid1DefaultColHdrStyle;
            iGridUsers.DefaultRow.Height = 27;
            iGridUsers.DefaultRow.NormalCellHeight = 27;
            iGridUsers.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            iGridUsers.Header.Height = 25;
            iGridUsers.Location = new System.Drawing.Point(9, 26);
            iGridUsers.Name = "iGridUsers";
            iGridUsers.Size = new System.Drawing.Size(371, 163);
            iGridUsers.TabIndex = 47;
            // 
            // frmSettings
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(836, 841);
            Controls.Add(splitContainer1);
            Controls.Add(ButtonRemoveLogger);
            Controls.Add(ButtonAddLogger);
            Controls.Add(btnSave);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "frmSettings";
            Text = " Settings";
            FormClosed += frmSettings_FormClosed;
            Load += frmSettings_Load;
            Shown += frmSettings_Shown;
            Closing += frmSettings_Closing;
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)iGridSettings).EndInit();
            groupBoxEmail.ResumeLayout(false);
            groupBoxEmail.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericPort).EndInit();
            groupBox1.ResumeLayout(false);
            groupBoxZmq.ResumeLayout(false);
            groupBoxZmq.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)iGridUsers).EndInit();
            ResumeLayout(false);
        }
        internal System.Windows.Forms.Label Label1;
        internal TenTec.Windows.iGridLib.iGrid iGridSettings;
        private System.Windows.Forms.GroupBox groupBoxEmail;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textFromAddress;
        private System.Windows.Forms.CheckBox checkEnableSSL;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericPort;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textUsername;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textServerAddress;
        private System.Windows.Forms.GroupBox groupBox1;
        internal System.Windows.Forms.Button btnRemoveContact;
        internal System.Windows.Forms.Button btnNewContact;
        internal TenTec.Windows.iGridLib.iGrid iGridUsers;
        private System.Windows.Forms.GroupBox groupBoxZmq;
        private System.Windows.Forms.CheckBox checkZmqEnabled;
        private System.Windows.Forms.Label labelZmqEndpoint;
        private System.Windows.Forms.TextBox textZmqEndpoint;
        /// <summary>
        /// Holds the last list read by LoadLoggers. Saving works from the grid rows, not from this
        /// list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Settings> _loggers;

        public frmSettings()
        {
            InitializeComponent();
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Appends one row per stored logger without clearing the grid, so a second call would
        /// duplicate rows. It needs the "Id" and "Description" columns that SetupGrid creates.
        /// </summary>
        private async System.Threading.Tasks.Task LoadLoggers()
        {
            _logger.Info("Settings:: LoadLoggers");
            _loggers = await BeldeRa.Data.Cache.SelectLoggersAsync();
            foreach (Settings logger in _loggers)
            {
                var row = iGridSettings.Rows.Add();
                row.Cells["Id"].Value = logger.Id;
                row.Cells["Description"].Value = logger.Description;
            }
        }


        /// <summary>
        /// Fills the contact grid the same way, appending rows to the four columns that
        /// SetupContactGrid creates.
        /// </summary>
        private async System.Threading.Tasks.Task LoadContacts()
        {
            _logger.Info("Settings:: LoadContacts");
            var contacts = await BeldeRa.Data.Cache.SelectContactsAsync();
            foreach (var c in contacts)
            {
                var row = iGridUsers.Rows.Add();
                row.Cells["Id"].Value = c.Id;
                row.Cells["FullName"].Value = c.FullName;
                row.Cells["EmailAddress"].Value = c.EmailAddress;
                row.Cells["SmsNumber"].Value = c.SmsNumber;
            }
        }


        /// <summary>
        /// Row mode with read-only cells means a click selects a whole row, which
        /// ButtonRemoveLogger_Click reads, and edits go only through the double-click dialog.
        /// </summary>
        private void SetupGrid()
        {
            iGridSettings.RowMode = true;
            iGridSettings.DefaultRow.Height = 50;
            iGridSettings.ReadOnly = true;
            
            // Hidden Id col
            var idCol = iGridSettings.Cols.Add("Id", "id");
            idCol.Visible = false;

            // Description Col
            var descCol = iGridSettings.Cols.Add("Description", "Description");
            // The width is fixed once, from the grid's width at load time. At the designer size of
            // 414, the column gets 404 pixels.
            descCol.Width = iGridSettings.Width - 10;
            descCol.CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleCenter;
        }


        /// <summary>
        /// These cells are editable, and whatever is typed into them is what SaveContacts later
        /// reads and validates.
        /// </summary>
        private void SetupContactGrid()
        {
            this.iGridUsers.RowMode = false;
            this.iGridUsers.DefaultRow.Height = 30;
            this.iGridUsers.ReadOnly = false;

            // Id Col
            var colId = iGridUsers.Cols.Add("Id", "id");
            colId.Visible = false;

            // FullName Col
            var colFullName = iGridUsers.Cols.Add("FullName", "Full Name");
            colFullName.CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleLeft;

            // Email Address Col
            var colEmailAddress = iGridUsers.Cols.Add("EmailAddress", "Email Address");
            colEmailAddress.CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleLeft;

            // SMS number Col
            var colSms = iGridUsers.Cols.Add("SmsNumber", "Sms Number");
            colSms.CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleLeft;
        }


        /// <summary>
        /// Load fires before Shown, so the columns are in place before frmSettings_Shown adds rows.
        /// </summary>
        public void frmSettings_Load(object sender, EventArgs e)
        {
            SetupGrid();
            SetupContactGrid();
            
        }


        /// <summary>
        /// The form is already visible when this runs. Loggers fill first, then contacts, one after
        /// the other.
        /// </summary>
        public async void frmSettings_Shown(object sender, EventArgs e)
        {
            await LoadLoggers();
            await LoadContacts();
        }


        public void frmSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }


        /// <summary>
        /// An Id of 0 makes the double-click handler open the dialog with a new Settings. It must
        /// be the int 0, because the handlers unbox the Id cell with an (int) cast.
        /// </summary>
        public void ButtonAddLogger_Click(object sender, EventArgs e)
        {
            var row = iGridSettings.Rows.Add();
            row.Cells["Id"].Value = 0;
            row.Cells["Description"].Value = "Double click to configure";
        }


        /// <summary>
        /// The selected row is only hidden. ProcessDeletedLoggers deletes it when Save is clicked,
        /// so closing without saving keeps the logger. The default button is No.
        /// </summary>
        public void ButtonRemoveLogger_Click(object sender, EventArgs e)
        {
            if (iGridSettings.SelectedRows.Count == 0) return;
            if (MessageBox.Show("Confirm removal of the logger. Existing audio will not be removed", "Remove logger?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // hide
                iGridSettings.SelectedRows[0].Visible = false;
            }
        }


        private void frmSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
        }


        /// <summary>
        /// Walks every row, hidden ones included. A row is written only if it has a non-blank name
        /// and an email that IsValidEmail accepts; any other row is skipped without a message. For
        /// example, a fresh "New Contact" row has a null email, so it is skipped until an address
        /// is typed.
        /// </summary>
        private async System.Threading.Tasks.Task SaveContacts()
        {
            foreach (TenTec.Windows.iGridLib.iGRow row in iGridUsers.Rows)
            {
                // The cast has the same rule as for loggers: btnNewContact_Click seeds Id with
                // the int 0 so that this unboxing succeeds for unsaved contacts.
                var id = (int)row.Cells["Id"].Value;
                var fullName = row.Cells["FullName"].Value?.ToString();
                var emailAddress = row.Cells["EmailAddress"].Value?.ToString();
                var sms = row.Cells["SmsNumber"].Value?.ToString();
                // A hidden row is one that btnRemoveContact_Click marked for removal, and it is
                // passed to SaveContactAsync with hide set to true.
                var hide = !row.Visible;
                if (!string.IsNullOrWhiteSpace(fullName) && IsValidEmail(emailAddress))
                {
                    await BeldeRa.Data.Cache.SaveContactAsync(new Data.Contact
                    {
                        Id = id,
                        FullName = fullName,
                        EmailAddress = emailAddress,
                        SmsNumber = sms
                    }, hide);
                }
            }
        }


        /// <summary>
        /// Passes the Id of each hidden row to RemoveLoggerAsync and leaves visible rows alone.
        /// </summary>
        private async System.Threading.Tasks.Task ProcessDeletedLoggers()
        {
            foreach (TenTec.Windows.iGridLib.iGRow row in iGridSettings.Rows)
            {
                var id = (int)row.Cells["Id"].Value;
                if (!row.Visible)
                {
                    await BeldeRa.Data.Cache.RemoveLoggerAsync(id);
                }
            }
        }


        private async void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The order is removals, then contacts, then the bound mail and ZMQ settings. If
                // any step throws, the later steps are skipped, the error is logged and shown, and
                // the form stays open.
                await ProcessDeletedLoggers();
                await SaveContacts();
                // The designer bindings use OnPropertyChanged, so the settings object already
                // holds each edit as it is typed. This call writes those values out.
                global::My.Settings.Default.Save();

                // The form closes only after all three steps have finished without an exception.
                Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(this, "Could not save the settings: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Works like logger removal. The row is hidden, and SaveContacts later passes it on with
        /// hide set to true.
        /// </summary>
        private void btnRemoveContact_Click(object sender, EventArgs e)
        {
            if (iGridUsers.SelectedRows.Count == 0) return;
            if (MessageBox.Show("Confirm removal of the contact.", "Remove contact?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // hide
                iGridUsers.SelectedRows[0].Visible = false;
            }
        }


        /// <summary>
        /// The email cell starts empty, so SaveContacts skips this row until a valid address is
        /// entered.
        /// </summary>
        private void btnNewContact_Click(object sender, EventArgs e)
        {
            var row = iGridUsers.Rows.Add();
            row.Cells["Id"].Value = 0;
            row.Cells["FullName"].Value = "New Contact";
        }


        private void iGridSettings_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// An Id above 0 loads the stored settings, and 0 starts from a new Settings. On OK, the
        /// settings and contact links are saved immediately. The returned id is then written back,
        /// so a later double click reloads that logger and a later removal passes that id. Errors
        /// are only logged.
        /// </summary>
        private async void iGridSettings_CellDoubleClick(object sender, TenTec.Windows.iGridLib.iGCellDoubleClickEventArgs e)
        {
            try
            {
                var id = (int)iGridSettings.Cells[e.RowIndex, "Id"].Value;
                var item = id > 0 ? await BeldeRa.Data.Cache.SelectLoggerSettingsAsync(id) : new Settings();
                using (var settingsForm = new DialogLoggerSettings(item))
                {
                    if (settingsForm.ShowDialog() == DialogResult.OK)
                    {
                        var newSettings = settingsForm.Result;
                        var newId = await BeldeRa.Data.Cache.SaveSettings(newSettings, false);
                        // The contact links need the logger's id, so they are written once it is saved.
                        if (newId > 0)
                        {
                            // Each entry is keyed by a contact id. A true value links that contact
                            // to the logger, and false removes the link.
                            foreach (var alert in settingsForm.ContactAlerts)
                            {
                                if (alert.Value) await BeldeRa.Data.Cache.AssignContactToLoggerAsync(newId, alert.Key);
                                else await BeldeRa.Data.Cache.DeleteContactFromLoggerAsync(newId, alert.Key);
                            }
                        }
                        // The row gets newId even when it is not above 0, in which case the
                        // contact links above were not written.
                        iGridSettings.Cells[e.RowIndex, "Id"].Value = newId;
                        iGridSettings.Cells[e.RowIndex, "Description"].Value = newSettings.Description;
                    }
                }
            } 
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
