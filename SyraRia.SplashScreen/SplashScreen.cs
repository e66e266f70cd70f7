using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SyraRia.SplashScreen
{
    /// <summary>
    /// Started by TouchToLaunch from the install folder: shows a small splash window, starts
    /// SyraRiaApplication.exe from its own folder and closes when the application sets the named
    /// event (App.CloseSplashScreen) or exits, or at once when it cannot be started.
    /// </summary>
    internal class SplashScreen : Form
    {
        private const string CloseEventName = @"CloseSplashScreenEvent.SyraRia.SplashScreenStarter";
        private const string ApplicationName = "SyraRiaApplication.exe";

        private EventWaitHandle m_CloseEvent;
        private Process m_Application;

        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 120);
            BackColor = Color.White;
            ShowInTaskbar = false;
            TopMost = true;
            Label label = new Label();
            label.Text = "SyraRia";
            label.Font = new Font(FontFamily.GenericSansSerif, 20F);
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Dock = DockStyle.Fill;
            Controls.Add(label);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                m_CloseEvent = new EventWaitHandle(false, EventResetMode.ManualReset, CloseEventName);
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ApplicationName));
                info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                info.UseShellExecute = false;
                m_Application = Process.Start(info);
                Thread waiter = new Thread(WaitForApplication);
                waiter.IsBackground = true;
                waiter.Start();
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>Waits until the application sets the close event or exits, then closes the splash.</summary>
        private void WaitForApplication()
        {
            while (!m_CloseEvent.WaitOne(200) && !m_Application.HasExited)
            {
            }
            BeginInvoke(new MethodInvoker(Close));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_CloseEvent != null)
                m_CloseEvent.Close();
            base.OnFormClosed(e);
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new SplashScreen());
        }
    }
}
