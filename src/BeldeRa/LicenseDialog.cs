/*
 * Builds a fixed-size licence form centred on its owner and fills a read-only box with the code
 * from a new LicenseManager when it is constructed. Reading and activating the typed code is left
 * to the caller. Enter and Escape act as OK and Cancel through AcceptButton and CancelButton.
 */
using System.Windows.Forms;

namespace BeldeRa
{
    /// <summary>
    /// Shows this computer's code, so the user can copy it and ask for a licence, and takes the
    /// licence code. OK closes with DialogResult.OK and Cancel with DialogResult.Cancel; the
    /// caller reads <see cref="LicenseCode"/> and activates it.
    /// </summary>
    public class LicenseDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components = null; // Required by the Windows Form Designer

        public LicenseDialog()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which is what creates the text box.
            textComputerCode.Text = new LicenseManager().ComputerCode;
        }

        /// <summary>The licence code entered, without surrounding white space.</summary>
        public string LicenseCode
        {
            get { return textLicenseCode.Text.Trim(); }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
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
                // Placed in finally so the base form is disposed even if disposing the container
                // throws.
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelComputerCode;
        private System.Windows.Forms.TextBox textComputerCode;
        private System.Windows.Forms.Label labelLicenseCode;
        /// <summary>
        /// Multiline, so a long code wraps; LicenseCode trims any line breaks that a paste adds at
        /// either end.
        /// </summary>
        private System.Windows.Forms.TextBox textLicenseCode;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            labelInfo = new System.Windows.Forms.Label();
            labelComputerCode = new System.Windows.Forms.Label();
            textComputerCode = new System.Windows.Forms.TextBox();
            labelLicenseCode = new System.Windows.Forms.Label();
            textLicenseCode = new System.Windows.Forms.TextBox();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // labelInfo
            // 
            labelInfo.Location = new System.Drawing.Point(12, 9);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(456, 40);
            labelInfo.TabIndex = 0;
            labelInfo.Text = "This copy is not licensed. Send the computer code below to request a license, then enter the license code you receive.";
            // 
            // labelComputerCode
            // 
            labelComputerCode.AutoSize = true;
            labelComputerCode.Location = new System.Drawing.Point(12, 56);
            labelComputerCode.Name = "labelComputerCode";
            labelComputerCode.Size = new System.Drawing.Size(98, 17);
            labelComputerCode.TabIndex = 1;
            labelComputerCode.Text = "Computer code:";
            // 
            // textComputerCode
            // 
            textComputerCode.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textComputerCode.Location = new System.Drawing.Point(15, 76);
            textComputerCode.Name = "textComputerCode";
            textComputerCode.ReadOnly = true;
            textComputerCode.Size = new System.Drawing.Size(453, 23);
            textComputerCode.TabIndex = 2;
            textComputerCode.TabStop = false;
            // 
            // labelLicenseCode
            // 
            labelLicenseCode.AutoSize = true;
            labelLicenseCode.Location = new System.Drawing.Point(12, 110);
            labelLicenseCode.Name = "labelLicenseCode";
            labelLicenseCode.Size = new System.Drawing.Size(86, 17);
            labelLicenseCode.TabIndex = 3;
            labelLicenseCode.Text = "License code:";
            // 
            // textLicenseCode
            // 
            textLicenseCode.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textLicenseCode.Location = new System.Drawing.Point(15, 130);
            textLicenseCode.Multiline = true;
            textLicenseCode.Name = "textLicenseCode";
            textLicenseCode.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            textLicenseCode.Size = new System.Drawing.Size(453, 80);
            textLicenseCode.TabIndex = 4;
            // 
            // btnOK
            // 
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(282, 222);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(90, 30);
            btnOK.TabIndex = 5;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(378, 222);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(90, 30);
            btnCancel.TabIndex = 6;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // LicenseDialog
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(480, 264);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(textLicenseCode);
            Controls.Add(labelLicenseCode);
            Controls.Add(textComputerCode);
            Controls.Add(labelComputerCode);
            Controls.Add(labelInfo);
            Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseDialog";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "License";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
