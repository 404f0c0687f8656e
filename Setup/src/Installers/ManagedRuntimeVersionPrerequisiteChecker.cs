/*
 * Runs a prerequisite step that looks for an installed .NET runtime within the half-open range
 * from minimum (inclusive) to maximum (exclusive). If none matches, it lists the installed
 * versions in a message and asks the user whether to continue. Install collects the error text,
 * asks through UserConfirms, and throws CancelInstallationException if the user refuses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace Setup.Installers
{
    public class ManagedRuntimeVersionPrerequisiteChecker : InstallerBase
    {
        private SystemInfo _systemInfo;
        private UserInteraction _interaction;
        private Version _minimumRequiredVersion;
        private Version _maximumRequiredVersion;


        public ManagedRuntimeVersionPrerequisiteChecker(UserInteraction interaction, Version minimumRequiredVersion)
            : this(interaction, minimumRequiredVersion , new Version(Int16.MaxValue, 0))
        {
        }

        public ManagedRuntimeVersionPrerequisiteChecker(UserInteraction interaction, Version minimumRequiredVersion, Version maximumRequiredVersion)
        {
            _systemInfo = SystemInfo.Current;
            _interaction = interaction;
            _minimumRequiredVersion = minimumRequiredVersion;
            _maximumRequiredVersion = maximumRequiredVersion;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var errors = new StringBuilder();

            //.NET Framework version
            CheckDotNetFrameworkVersion(errors);

            if (errors.Length > 0)
            {
                var message = string.Format(Settings.MissingComponents, errors);
                // Only a refusal cancels. If the user agrees, installation continues even though
                // the required runtime is missing.
                if (!_interaction.UserConfirms(message))
                {
                    throw new CancelInstallationException(Settings.InstallationCancelled);
                }
            }
        }

        /// <summary>
        /// Check if required .NET found in registry is available. Else add to errors.
        /// </summary>
        private void CheckDotNetFrameworkVersion(StringBuilder errors)
        {
            var installedVersions = new List<string>();
            foreach (var v in _systemInfo.InstalledRuntimeVersions())
            {
                // For example, with a minimum of 4.0 and the default maximum, 4.0.30319 passes
                // because 4.0 <= 4.0.30319 < 32767.0, while 3.5 fails and is recorded. The first
                // match returns and leaves errors empty.
                if (_minimumRequiredVersion <= v && v < _maximumRequiredVersion)
                {
                    return;
                }

                installedVersions.Add(v.ToString());
            }

            // Reached only when no version matched. If no runtimes are reported at all, the list
            // of installed versions is an empty string.
            errors
            .AppendFormat(Settings.DotNetVersionFormat, _minimumRequiredVersion, _maximumRequiredVersion, string.Join(", ", installedVersions.ToArray()))
            .AppendLine();

            Trace.WriteLine(errors);
        }

        public override string ToString()
        {
            return "Checking .NET Framework Version";
        }
    }
}
