using System;
using System.Threading;
using System.Windows.Forms;

namespace FTPs
{
    /// <summary>
    /// The main window: runs the Worker on its own thread, shows what it uploads and how far it
    /// has got, and closes when the Worker is done.
    /// </summary>
    public partial class Form1 : Form
    {
        private Worker worker = new Worker();

        public Form1()
        {
            InitializeComponent();
        }

        private void form1_load(object sender, EventArgs e)
        {
            Thread workerThread = new Thread(worker.StartWork);
            workerThread.IsBackground = true;
            workerThread.Start();
            timerUpdate.Start();
        }

        /// <summary>
        /// Called by the Worker from its own thread, so the labels are set on the UI thread.
        /// </summary>
        public void Update_Labels(string szSource, string szDestination)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, string>(Update_Labels), szSource, szDestination);
                return;
            }
            labelSource.Text = szSource;
            labelDestination.Text = szDestination;
        }

        private void timerupdate_tick(object sender, EventArgs e)
        {
            labelStatus.Text = Worker.Status;
            progressBar.Value = Worker.PercentDone;
            if (worker.IsFTPDone())
            {
                timerUpdate.Stop();
                Close();
            }
        }

        private void cancel_click(object sender, EventArgs e)
        {
            CancelChecker.Abort();
        }
    }
}
