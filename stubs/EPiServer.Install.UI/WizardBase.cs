// Stand-in for the installer framework's WizardBase: a wizard the host shows page by page. The
// host sets its public properties, calls PreShow, moves through Pages (ValidatingStep, then
// OnStepChanging), calls PostShow after Finish and shows the summary.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EPiServer.Install.Common;

namespace EPiServer.Install.UI
{
    public class WizardBase
    {
        private readonly List<UserControl> _pages = new List<UserControl>();
        private string _seedName;

        public event EventHandler<StepValidationEventArgs> ValidatingStep;

        public List<UserControl> Pages
        {
            get { return _pages; }
        }

        public string Title { get; set; }

        /// <summary>The height the wizard's pages need.</summary>
        public int Height { get; set; }

        public WizardType TypeOfWizard { get; set; }

        public bool ShowSummaryPage { get; set; }

        public Image BannerImage { get; private set; }

        public string WindowTitle { get; private set; }

        /// <summary>The name that names of databases and logins are derived from.</summary>
        public string SeedName
        {
            get { return _seedName; }
            set
            {
                _seedName = value;
                SeedNameUpdated(value);
            }
        }

        public void SetBannerImage(Image image)
        {
            BannerImage = image;
        }

        public void SetWindowTitle(string title)
        {
            WindowTitle = title;
        }

        protected virtual void PreShow()
        {
        }

        protected virtual void PostShow()
        {
        }

        protected virtual void SeedNameUpdated(string newSeedName)
        {
        }

        protected virtual void MakeValuesUnique()
        {
        }

        public virtual void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
        {
        }

        /// <summary>Replaces "{0}" in the value by the seed name, cut to maxLength.</summary>
        protected string ReplaceSeedName(string value, int maxLength)
        {
            if (value == null)
                return null;
            string replaced = value.Replace("{0}", _seedName ?? string.Empty);
            return replaced.Length > maxLength ? replaced.Substring(0, maxLength) : replaced;
        }

        protected void AppendUniqueNameEntry(List<UniqueNameEntry> entries, VersionedReferenceTypeValue<string> value, int maxLength, IsUniqueNameDelegate isUniqueName, bool replaceSeedName)
        {
            if (replaceSeedName)
                value.Value = ReplaceSeedName(value.Value, maxLength);
            entries.Add(new UniqueNameEntry(value, maxLength, isUniqueName));
        }

        /// <summary>Raises ValidatingStep for the page; true when no handler found an error.</summary>
        internal bool ValidateStep(Control page)
        {
            StepValidationEventArgs e = new StepValidationEventArgs(page);
            if (ValidatingStep != null)
                ValidatingStep(this, e);
            return !e.Error;
        }

        internal void RunPreShow()
        {
            PreShow();
        }

        internal void RunPostShow()
        {
            PostShow();
        }

        internal void RunMakeValuesUnique()
        {
            MakeValuesUnique();
        }
    }
}
