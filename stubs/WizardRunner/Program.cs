// Does the installer host's part for a wizard:
//   WizardRunner <assembly> <wizard class> [Name=Value]...
// Each Name=Value sets a public property of the wizard as the host sets it from the wizard's
// definition (text, true/false, numbers, versions, and version ranges as "start-end"), or, when
// the class has no parameterless constructor, a constructor argument of that name. It shows the
// wizard and, after Finish, prints the summary's items and values; a cancelled wizard exits 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EPiServer.Install.Common;
using EPiServer.Install.UI;

namespace WizardRunner
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WizardRunner <assembly> <wizard class> [Name=Value]...");
                return 2;
            }
            Dictionary<string, string> values = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty, StringComparer.OrdinalIgnoreCase);
            Assembly wizardAssembly = Assembly.LoadFrom(args[0]);
            // The assemblies it needs (resource readers included) come from its own folder.
            string folder = Path.GetDirectoryName(wizardAssembly.Location);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            WizardBase wizard = Create(wizardAssembly.GetType(args[1], true), values);

            Application.EnableVisualStyles();
            using (WizardFrame frame = new WizardFrame(wizard))
            {
                Application.Run(frame);
                if (!frame.Finished || frame.DialogResult != DialogResult.OK)
                {
                    Console.Error.WriteLine("The wizard was cancelled.");
                    return 1;
                }
                Console.Write(frame.SummaryText());
                return 0;
            }
        }

        public static WizardBase Create(Type type, IDictionary<string, string> values)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            object[] arguments = constructor.GetParameters().Select(p => Convert(values[p.Name], p.ParameterType)).ToArray();
            WizardBase wizard = (WizardBase)constructor.Invoke(arguments);
            foreach (KeyValuePair<string, string> value in values)
            {
                PropertyInfo property = type.GetProperty(value.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(wizard, Convert(value.Value, property.PropertyType));
                else if (!constructor.GetParameters().Any(p => string.Equals(p.Name, value.Key, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("The wizard has no settable property " + value.Key + ".");
            }
            return wizard;
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(VersionRange))
            {
                string[] ends = text.Split('-');
                return new VersionRange(ends[0], ends[1]);
            }
            if (type == typeof(Version))
                return new Version(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
