/*
 * Runs the composite installer when the splash window is first shown and then closes the window.
 * OnShown attaches handlers that put each child installer's ToString text in the status label
 * before that child runs and show a message box after a successful run, then calls Install on the
 * UI thread. Any exception is written to the label and to Trace, and Rollback is attempted with
 * the same state dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace Setup
{
    public delegate DialogResult ShowMessageDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

    public partial class Splash : Form
	{
        private Installer _installer;

		public Splash(Installer installer, Image backgroundImage)
		{
            _installer = installer;
            InitializeComponent();
            // Set after InitializeComponent, so it replaces the background image loaded from
            // resources there.
            BackgroundImage = backgroundImage;
		}

		protected override void OnShown(EventArgs e)
		{
            // AfterInstall is raised only when every child installer has finished without an
            // exception.
            _installer.AfterInstall += (object sender, InstallEventArgs eArgs) =>
            {
                statusLabel.Text = "Setup complete";
                MessageBox.Show(Constants.setupComplete, Constants.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            foreach (var installer in _installer.Installers)
            {
                // Declared inside the loop, so each handler captures its own installer rather than
                // the last one.
                var currentInstaller = (Installer)installer;
                currentInstaller.BeforeInstall += (object sender, InstallEventArgs eArgs) =>
                {
                    statusLabel.Text = currentInstaller.ToString();
                    // Install runs on the UI thread, so the label would not repaint before the
                    // step starts without this forced Refresh.
                    Refresh();
                };
            }
            // Install records in it which steps ran, so that Rollback can undo them.
            var savedState = new Dictionary<object, object>();
            try
            {
                _installer.Install(savedState);
            }
            catch (CancelInstallationException ex)
            {
                // The step that cancels has told the user why.
                LogException(ex);
                Rollback(savedState);
            }
            catch (Exception ex)
            {
                LogException(ex);
                MessageBox.Show(ex.Message, Constants.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Rollback(savedState);
            }
            finally
            {
                // The window always closes once the steps have run or been rolled back.
                Close();
            }
			base.OnShown(e);
		}

        private void Rollback(IDictionary savedState)
        {
            try
            {
                // A rollback failure is only logged, so Close in the finally block still runs.
                _installer.Rollback(savedState);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        private void LogException(Exception ex)
        {
            statusLabel.Text = ex.Message;
            Trace.TraceError(ex.ToString());
        }
    }
}
