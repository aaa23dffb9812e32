namespace FTPs
{
    partial class CertificatePrompt
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonAllowAlways = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelHost = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelCert = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.buttonAllowOnce = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelValError = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonAllowAlways
            // 
            this.buttonAllowAlways.Location = new System.Drawing.Point(237, 321);
            this.buttonAllowAlways.Name = "buttonAllowAlways";
            this.buttonAllowAlways.Size = new System.Drawing.Size(98, 23);
            this.buttonAllowAlways.TabIndex = 0;
            this.buttonAllowAlways.Text = "&Allow Always";
            this.buttonAllowAlways.UseVisualStyleBackColor = true;
            this.buttonAllowAlways.Click += new System.EventHandler(this.allowalways_click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(377, 321);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(98, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(33, 280);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(515, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Press \"Allow Always\" to permanently accept this certificate for this FTP server and continue with the upload.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(123, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(326, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "The FTP server supplied a certificate that does not validate properly";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(66, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "FTP Server:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelHost
            // 
            this.labelHost.AutoSize = true;
            this.labelHost.Location = new System.Drawing.Point(147, 69);
            this.labelHost.Name = "labelHost";
            this.labelHost.Size = new System.Drawing.Size(87, 13);
            this.labelHost.TabIndex = 3;
            this.labelHost.Text = "ftp.microsoft.com";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(29, 91);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Certificate Details:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelCert
            // 
            this.labelCert.Location = new System.Drawing.Point(147, 91);
            this.labelCert.Name = "labelCert";
            this.labelCert.Size = new System.Drawing.Size(414, 165);
            this.labelCert.TabIndex = 3;
            this.labelCert.Text = "some stuff...";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(33, 293);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(174, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Press \"Cancel\" to abort the upload.";
            // 
            // buttonAllowOnce
            // 
            this.buttonAllowOnce.Location = new System.Drawing.Point(97, 321);
            this.buttonAllowOnce.Name = "buttonAllowOnce";
            this.buttonAllowOnce.Size = new System.Drawing.Size(98, 23);
            this.buttonAllowOnce.TabIndex = 0;
            this.buttonAllowOnce.Text = "Allow &Once";
            this.buttonAllowOnce.UseVisualStyleBackColor = true;
            this.buttonAllowOnce.Click += new System.EventHandler(this.allowonce_click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(33, 267);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(446, 13);
            this.label7.TabIndex = 1;
            this.label7.Text = "Press \"Alow Once\" to accept this certificate for this FTP server and continue with the upload.";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(43, 47);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(98, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Validation Error:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelValError
            // 
            this.labelValError.AutoSize = true;
            this.labelValError.Location = new System.Drawing.Point(147, 47);
            this.labelValError.Name = "labelValError";
            this.labelValError.Size = new System.Drawing.Size(76, 13);
            this.labelValError.TabIndex = 3;
            this.labelValError.Text = "some error text";
            // 
            // CertificatePrompt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(573, 362);
            this.ControlBox = false;
            this.Controls.Add(this.labelCert);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelValError);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelHost);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAllowOnce);
            this.Controls.Add(this.buttonAllowAlways);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CertificatePrompt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Certificate Validation Error";
            this.Load += new System.EventHandler(this.certval_load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonAllowAlways;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelHost;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelCert;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button buttonAllowOnce;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelValError;
    }
}
