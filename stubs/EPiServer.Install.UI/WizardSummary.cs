// Stand-in for the installer framework's summary attributes: a wizard's summary is built from its
// WizardSummaryItem properties and those of its WizardSummaryExtension helpers, with the titles,
// descriptions and categories looked up in ResourcesClass.
using System;

namespace EPiServer.Install.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WizardSummaryAttribute : Attribute
    {
        public Type ResourcesClass { get; set; }

        public string TitleResourceId { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WizardSummaryItemAttribute : Attribute
    {
        public string DescriptionResourceId { get; set; }

        public string CategoryResourceId { get; set; }

        public bool HideIfEmpty { get; set; }

        public bool MaskInput { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WizardSummaryExtensionAttribute : Attribute
    {
    }

    public enum WizardType
    {
        Install,
        Upgrade,
        Uninstall
    }

    public class StepValidationEventArgs : EventArgs
    {
        public StepValidationEventArgs(System.Windows.Forms.Control currentPage)
        {
            CurrentPage = currentPage;
        }

        public System.Windows.Forms.Control CurrentPage { get; private set; }

        /// <summary>Set by a handler that finds the page's input wrong: the wizard stays on it.</summary>
        public bool Error { get; set; }
    }
}
