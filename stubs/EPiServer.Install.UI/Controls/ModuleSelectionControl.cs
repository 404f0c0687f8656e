// Stand-in for the installer framework's module page: one check box per module package found in
// the modules folder (a sub-folder per package, named by its ID).
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EPiServer.Install.MetaData;

namespace EPiServer.Install.UI.Controls
{
    public class ModuleSelectionControl : UserControl
    {
        private readonly List<ModuleFeatureSelectionControl> _features = new List<ModuleFeatureSelectionControl>();

        public ModuleSelectionControl(string modulesPath)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Controls.Add(panel);
            if (Directory.Exists(modulesPath))
            {
                foreach (string folder in Directory.GetDirectories(modulesPath))
                {
                    string id = Path.GetFileName(folder);
                    ModuleFeatureSelectionControl feature = new ModuleFeatureSelectionControl(new InstallationAction(new Package(id), "Install"));
                    _features.Add(feature);
                    panel.Controls.Add(feature);
                }
            }
        }

        public bool HasSelectableModules
        {
            get { return _features.Count > 0; }
        }

        public IList<InstallationAction> GetSelectedActions()
        {
            List<InstallationAction> actions = new List<InstallationAction>();
            foreach (ModuleFeatureSelectionControl feature in _features)
            {
                if (feature.ActionSelected)
                    actions.Add(feature.Action);
            }
            return actions;
        }
    }

    public class ModuleFeatureSelectionControl : UserControl
    {
        private readonly CheckBox _checkBox = new CheckBox { AutoSize = true };

        public ModuleFeatureSelectionControl(InstallationAction action)
        {
            Action = action;
            _checkBox.Text = action.Package.ID;
            Controls.Add(_checkBox);
            AutoSize = true;
        }

        public InstallationAction Action { get; private set; }

        public bool ActionSelected
        {
            get { return _checkBox.Checked; }
            set { _checkBox.Checked = value; }
        }
    }
}
