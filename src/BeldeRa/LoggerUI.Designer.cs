namespace BeldeRa
{
    partial class LoggerUI
    {
        private void InitializeComponent()
        {
            this.tableLayoutPanelMeters = new global::System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new global::System.Windows.Forms.TableLayoutPanel();
            this.lblName = new global::System.Windows.Forms.Label();
            this.lblStatus = new global::System.Windows.Forms.Label();
            this.lblFilename = new global::System.Windows.Forms.Label();
            this.lblError = new global::System.Windows.Forms.Label();
            this.peakMeterLeft = new global::UI.PeakMeter();
            this.peakMeterRight = new global::UI.PeakMeter();
            this.tableLayoutPanelMeters.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMeters
            // 
            this.tableLayoutPanelMeters.BackColor = global::System.Drawing.SystemColors.ControlDarkDark;
            this.tableLayoutPanelMeters.ColumnCount = 2;
            this.tableLayoutPanelMeters.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelMeters.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelMeters.Controls.Add(this.peakMeterLeft, 0, 0);
            this.tableLayoutPanelMeters.Controls.Add(this.peakMeterRight, 1, 0);
            this.tableLayoutPanelMeters.Dock = global::System.Windows.Forms.DockStyle.Right;
            this.tableLayoutPanelMeters.Location = new global::System.Drawing.Point(436, 0);
            this.tableLayoutPanelMeters.MinimumSize = new global::System.Drawing.Size(45, 100);
            this.tableLayoutPanelMeters.Name = "tableLayoutPanelMeters";
            this.tableLayoutPanelMeters.RowCount = 1;
            this.tableLayoutPanelMeters.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMeters.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelMeters.Size = new global::System.Drawing.Size(68, 206);
            this.tableLayoutPanelMeters.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.lblName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblStatus, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblFilename, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblError, 0, 3);
            this.tableLayoutPanel1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new global::System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.Size = new global::System.Drawing.Size(436, 206);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.lblName.Font = new global::System.Drawing.Font("Segoe UI", 15.75F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.Location = new global::System.Drawing.Point(3, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new global::System.Drawing.Size(430, 51);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Logger Name";
            this.lblName.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.lblStatus.Font = new global::System.Drawing.Font("Segoe UI", 12F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new global::System.Drawing.Point(3, 51);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new global::System.Drawing.Size(430, 51);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFilename
            // 
            this.lblFilename.AutoSize = true;
            this.lblFilename.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.lblFilename.Font = new global::System.Drawing.Font("Segoe UI", 12F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilename.Location = new global::System.Drawing.Point(3, 102);
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.Size = new global::System.Drawing.Size(430, 51);
            this.lblFilename.TabIndex = 2;
            this.lblFilename.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
            this.lblFilename.Click += new global::System.EventHandler(this.lblFilename_Click);
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.lblError.Font = new global::System.Drawing.Font("Segoe UI", 12F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError.Location = new global::System.Drawing.Point(3, 153);
            this.lblError.Name = "lblError";
            this.lblError.Size = new global::System.Drawing.Size(430, 53);
            this.lblError.TabIndex = 3;
            this.lblError.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // peakMeterLeft
            // 
            this.peakMeterLeft.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.peakMeterLeft.Font = new global::System.Drawing.Font("Segoe UI", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.peakMeterLeft.LevelTextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
            this.peakMeterLeft.Location = new global::System.Drawing.Point(3, 3);
            this.peakMeterLeft.MarkerSize = new global::System.Drawing.Size(6, 1);
            this.peakMeterLeft.Name = "peakMeterLeft";
            this.peakMeterLeft.Preset = global::UI.PeakMeter.LayoutPresets.Custom;
            this.peakMeterLeft.ShowLevelText = true;
            this.peakMeterLeft.ShowMarkers = global::UI.PeakMeter.ShowMarkerStyle.BothSides;
            this.peakMeterLeft.Size = new global::System.Drawing.Size(28, 200);
            this.peakMeterLeft.TabIndex = 0;
            this.peakMeterLeft.ValueDB = -999D;
            this.peakMeterLeft.ValueFloat = 0F;
            // 
            // peakMeterRight
            // 
            this.peakMeterRight.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.peakMeterRight.Font = new global::System.Drawing.Font("Segoe UI", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.peakMeterRight.LevelTextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
            this.peakMeterRight.Location = new global::System.Drawing.Point(37, 3);
            this.peakMeterRight.MarkerSize = new global::System.Drawing.Size(6, 1);
            this.peakMeterRight.Name = "peakMeterRight";
            this.peakMeterRight.Preset = global::UI.PeakMeter.LayoutPresets.Custom;
            this.peakMeterRight.ShowLevelText = true;
            this.peakMeterRight.ShowMarkers = global::UI.PeakMeter.ShowMarkerStyle.BothSides;
            this.peakMeterRight.Size = new global::System.Drawing.Size(28, 200);
            this.peakMeterRight.TabIndex = 1;
            this.peakMeterRight.ValueDB = -999D;
            this.peakMeterRight.ValueFloat = 0F;
            // 
            // LoggerUI
            // 
            this.BackColor = global::System.Drawing.SystemColors.ControlLight;
            this.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.tableLayoutPanelMeters);
            this.Name = "LoggerUI";
            this.Size = new global::System.Drawing.Size(504, 206);
            this.Load += new global::System.EventHandler(this.LoggerUI_Load);
            this.tableLayoutPanelMeters.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private global::System.Windows.Forms.TableLayoutPanel tableLayoutPanelMeters;
        private global::System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private global::System.Windows.Forms.Label lblName;
        private global::System.Windows.Forms.Label lblStatus;
        private global::System.Windows.Forms.Label lblFilename;
        private global::System.Windows.Forms.Label lblError;
        private global::UI.PeakMeter peakMeterLeft;
        private global::UI.PeakMeter peakMeterRight;
    }
}
