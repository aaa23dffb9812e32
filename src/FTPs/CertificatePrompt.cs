/*
 * Dialog that reports a server certificate that failed validation. The caller sets the public
 * fields before showing it, and the load handler copies them into the labels.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FTPs
{
    public partial class CertificatePrompt : Form
    {
        public string szFTPHost = "";
        public string szErrorText = "";
        public string szCertDetails = "";
        public string szCertHash = "";

        public CertificatePrompt()
        {
            InitializeComponent();
        }

        private void certval_load(object sender, EventArgs e)
        {
            labelHost.Text = szFTPHost;
            labelCert.Text = szCertDetails;
            labelValError.Text = szErrorText;
        }

        private void allowonce_click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void allowalways_click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // Stores the hash under the current user's registry key as a value named by host, so a
            // repeat for the same host overwrites it.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(Constants.szregistry + "FTPs", RegistryKeyPermissionCheck.ReadWriteSubTree);

            rk.SetValue(szFTPHost, szCertHash);
            rk.Close();
        }
    }
}
