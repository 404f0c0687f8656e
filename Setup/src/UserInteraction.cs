using System.Windows.Forms;

namespace Setup
{
    /// <summary>
    /// The questions and messages the steps put to the user, as message boxes with the setup's
    /// caption.
    /// </summary>
    public class UserInteraction
    {
        /// <summary>
        /// Shows one message box and gives the user's answer; MessageBox.Show unless set.
        /// </summary>
        public ShowMessageDelegate ShowMessageBox { get; set; }

        public UserInteraction()
        {
            ShowMessageBox = MessageBox.Show;
        }

        /// <summary>
        /// Asks a yes/no question; true when the user answers yes.
        /// </summary>
        public bool UserConfirms(string question)
        {
            return ShowMessageBox(question, Settings.MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void ShowErrorMessage(string message)
        {
            ShowMessageBox(message, Settings.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowMessage(string message)
        {
            ShowMessageBox(message, Settings.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
