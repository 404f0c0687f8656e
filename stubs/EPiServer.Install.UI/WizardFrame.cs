// Stand-in for the installer host's wizard window: runs a wizard as the host does. It calls
// PreShow (and MakeValuesUnique when a seed name is set), shows the pages in order with Back and
// Next (ValidatingStep on the page left, then OnStepChanging, honouring skipNextStep), calls
// PostShow after Finish and then holds the summary the host hands on to its install script.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace EPiServer.Install.UI
{
    public class WizardFrame : Form
    {
        private readonly WizardBase _wizard;
        private readonly Panel _pagePanel = new Panel();
        private readonly Button _back = new Button { Text = "< Back" };
        private readonly Button _next = new Button { Text = "Next >" };
        private readonly Button _cancel = new Button { Text = "Cancel" };
        private readonly TextBox _summaryText = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private int _index = -1;

        public WizardFrame(WizardBase wizard)
        {
            _wizard = wizard;
            _wizard.RunPreShow();
            if (_wizard.SeedName != null)
                _wizard.RunMakeValuesUnique();

            Text = _wizard.WindowTitle ?? _wizard.Title;
            int width = 520, bannerHeight = _wizard.BannerImage != null ? 60 : 0;
            ClientSize = new Size(width, Math.Min(Math.Max(_wizard.Height, 300), 560) + bannerHeight + 40);
            if (_wizard.BannerImage != null)
                Controls.Add(new PictureBox { Image = _wizard.BannerImage, Location = new Point(0, 0), Size = new Size(width, bannerHeight), SizeMode = PictureBoxSizeMode.StretchImage });
            _pagePanel.Location = new Point(5, bannerHeight + 5);
            _pagePanel.Size = new Size(width - 10, ClientSize.Height - bannerHeight - 45);
            _pagePanel.AutoScroll = true;
            Controls.Add(_pagePanel);
            int buttonTop = ClientSize.Height - 35;
            _back.Location = new Point(width - 255, buttonTop);
            _next.Location = new Point(width - 170, buttonTop);
            _cancel.Location = new Point(width - 85, buttonTop);
            foreach (Button button in new[] { _back, _next, _cancel })
                Controls.Add(button);
            _back.Click += delegate { Back(); };
            _next.Click += delegate { Next(); };
            _cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };

            if (_wizard.Pages.Count > 0)
                Show(0);
            else
                Finish();
        }

        public WizardBase Wizard
        {
            get { return _wizard; }
        }

        /// <summary>The page shown, or null once the wizard has finished.</summary>
        public UserControl CurrentPage
        {
            get { return Finished || _index < 0 ? null : _wizard.Pages[_index]; }
        }

        public bool Finished { get; private set; }

        public string SummaryTitle { get; private set; }

        public IList<WizardSummaryItem> Summary { get; private set; }

        /// <summary>Leaves the page for the next one when its input is valid; false when it stays.</summary>
        public bool Next()
        {
            if (Finished)
                return false;
            UserControl current = _wizard.Pages[_index];
            if (!_wizard.ValidateStep(current))
                return false;
            int next = _index + 1;
            if (next < _wizard.Pages.Count)
            {
                bool skip = false;
                _wizard.OnStepChanging(current, _index, _wizard.Pages[next], next, ref skip);
                if (skip)
                    next++;
            }
            if (next >= _wizard.Pages.Count)
                Finish();
            else
                Show(next);
            return true;
        }

        public bool Back()
        {
            if (Finished || _index == 0)
                return false;
            int previous = _index - 1;
            bool skip = false;
            _wizard.OnStepChanging(_wizard.Pages[_index], _index, _wizard.Pages[previous], previous, ref skip);
            if (skip && previous > 0)
                previous--;
            Show(previous);
            return true;
        }

        /// <summary>The summary as the host hands it on: "Category / Description: Value" lines.</summary>
        public string SummaryText()
        {
            StringBuilder text = new StringBuilder();
            if (SummaryTitle != null)
                text.AppendLine(SummaryTitle);
            foreach (WizardSummaryItem item in Summary)
                text.AppendLine(string.Format("{0} / {1}: {2}", item.Category, item.Description, item.Value));
            return text.ToString();
        }

        private void Show(int index)
        {
            _index = index;
            _pagePanel.Controls.Clear();
            UserControl page = _wizard.Pages[index];
            page.Dock = DockStyle.Fill;
            _pagePanel.Controls.Add(page);
            _back.Enabled = index > 0;
            _next.Text = index == _wizard.Pages.Count - 1 ? "Finish" : "Next >";
        }

        private void Finish()
        {
            _wizard.RunPostShow();
            Finished = true;
            SummaryTitle = WizardSummaryBuilder.GetTitle(_wizard);
            Summary = WizardSummaryBuilder.GetItems(_wizard);
            _pagePanel.Controls.Clear();
            if (_wizard.ShowSummaryPage)
            {
                _summaryText.Text = SummaryText().Replace("\n", Environment.NewLine);
                _pagePanel.Controls.Add(_summaryText);
                _back.Enabled = false;
                _next.Text = "Install";
                _next.Click += delegate { DialogResult = DialogResult.OK; Close(); };
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
