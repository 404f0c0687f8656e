// Stand-in for the installer framework's InstallModuleWizard: installs modules of an installed
// product; its page lists the module packages of the script folder.
using System.Collections.Generic;
using EPiServer.Install.MetaData;
using EPiServer.Install.UI.Controls;

namespace EPiServer.Install.UI.Wizards
{
    public class InstallModuleWizard : WizardBase
    {
        private ModuleSelectionControl _modules;

        public InstallModuleWizard(string scriptPath)
        {
            ScriptPath = scriptPath;
            TypeOfWizard = WizardType.Install;
            ShowSummaryPage = true;
        }

        public string ScriptPath { get; private set; }

        [WizardSummaryItem(DescriptionResourceId = "Selected modules", CategoryResourceId = "Modules")]
        public IList<InstallationAction> SelectedActions { get; private set; }

        protected override void PreShow()
        {
            _modules = new ModuleSelectionControl(ScriptPath);
            Pages.Add(_modules);
        }

        protected override void PostShow()
        {
            SelectedActions = _modules.GetSelectedActions();
        }
    }
}
