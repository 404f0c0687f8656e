// Does PowerShell's part for a snap-in (PowerShell does not run on Mono):
//   CmdletRunner <snap-in assembly>                          lists the snap-in and its cmdlets
//   CmdletRunner <snap-in assembly> <Verb-Noun> [-Name value]…  runs one cmdlet
// It binds the named parameters, refuses a missing mandatory parameter or an empty
// ValidateNotNullOrEmpty one, prints each object the cmdlet writes, and on an error prints it to
// stderr and exits with 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;

namespace CmdletRunner
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CmdletRunner <snap-in assembly> [<Verb-Noun> [-Name value]...]");
                return 2;
            }
            Assembly snapIn = Assembly.LoadFrom(args[0]);
            // The assemblies it needs (resource readers included) come from its own folder.
            string folder = Path.GetDirectoryName(snapIn.Location);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            if (args.Length == 1)
            {
                List(snapIn);
                return 0;
            }
            try
            {
                foreach (object output in Run(snapIn, args[1], args.Skip(2).ToArray()))
                    Console.WriteLine(output);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} : {1}", args[1], e.Message);
                Console.Error.WriteLine("    + {0}", e.GetType().FullName);
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                    Console.Error.WriteLine("  " + inner.GetType().FullName + ": " + inner.Message);
                return 1;
            }
        }

        private static void List(Assembly snapIn)
        {
            foreach (Type type in snapIn.GetTypes().Where(t => typeof(PSSnapIn).IsAssignableFrom(t) && !t.IsAbstract))
            {
                PSSnapIn instance = (PSSnapIn)Activator.CreateInstance(type);
                Console.WriteLine("{0} ({1}): {2}", instance.Name, instance.Vendor, instance.Description);
            }
            foreach (CmdletAttribute cmdlet in Cmdlets(snapIn).Select(t => t.GetCustomAttribute<CmdletAttribute>()))
                Console.WriteLine("  {0}-{1}", cmdlet.VerbName, cmdlet.NounName);
        }

        private static IEnumerable<Type> Cmdlets(Assembly snapIn)
        {
            return snapIn.GetTypes().Where(t => typeof(Cmdlet).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<CmdletAttribute>() != null);
        }

        /// <summary>Finds the cmdlet by its verb and noun, binds the arguments and runs it.</summary>
        public static IEnumerable Run(Assembly snapIn, string name, string[] arguments)
        {
            Type type = Cmdlets(snapIn).FirstOrDefault(t =>
            {
                CmdletAttribute attribute = t.GetCustomAttribute<CmdletAttribute>();
                return string.Equals(attribute.VerbName + "-" + attribute.NounName, name, StringComparison.OrdinalIgnoreCase);
            });
            if (type == null)
                throw new ArgumentException(string.Format("The term '{0}' is not recognized as the name of a cmdlet of this snap-in.", name));

            Cmdlet cmdlet = (Cmdlet)Activator.CreateInstance(type);
            Bind(cmdlet, arguments);
            return cmdlet.Invoke();
        }

        private static void Bind(Cmdlet cmdlet, string[] arguments)
        {
            Dictionary<string, PropertyInfo> parameters = cmdlet.GetType().GetProperties()
                .Where(p => p.GetCustomAttributes<ParameterAttribute>().Any())
                .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            HashSet<string> bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < arguments.Length; i++)
            {
                // An argument without a leading dash is refused, where PowerShell would bind it to
                // a positional parameter.
                if (!arguments[i].StartsWith("-"))
                    throw new ParameterBindingException(string.Format("A positional parameter cannot be found that accepts argument '{0}'.", arguments[i]));
                string parameterName = arguments[i].Substring(1);
                PropertyInfo property;
                // The name must match a parameter in full, case aside; PowerShell also accepts an
                // unambiguous prefix or an alias.
                if (!parameters.TryGetValue(parameterName, out property))
                    throw new ParameterBindingException(string.Format("A parameter cannot be found that matches parameter name '{0}'.", parameterName));
                // Every parameter, a switch included, takes the following argument as its value;
                // PowerShell lets a switch stand alone.
                if (i + 1 >= arguments.Length)
                    throw new ParameterBindingException(string.Format("Missing an argument for parameter '{0}'. Specify a parameter of type '{1}' and try again.", property.Name, property.PropertyType));

                object value = Convert(property, arguments[++i]);
                // Of the validation attributes only ValidateNotNullOrEmpty is applied; PowerShell
                // also enforces others such as ValidateRange or ValidateSet.
                ValidateNotNullOrEmptyAttribute validate = property.GetCustomAttribute<ValidateNotNullOrEmptyAttribute>();
                if (validate != null)
                    validate.Validate(property.Name, value);
                property.SetValue(cmdlet, value);
                bound.Add(property.Name);
            }

            // Parameter sets are ignored: a parameter mandatory in any set is required, while
            // PowerShell requires only those of the set it binds.
            string[] missing = parameters.Values
                .Where(p => p.GetCustomAttributes<ParameterAttribute>().Any(a => a.Mandatory) && !bound.Contains(p.Name))
                .Select(p => p.Name).ToArray();
            if (missing.Length > 0)
                throw new ParameterBindingException("Cannot process command because of one or more missing mandatory parameters: " + string.Join(" ", missing) + ".");
        }

        private static object Convert(PropertyInfo property, string text)
        {
            if (property.PropertyType == typeof(string))
                return text;
            try
            {
                return System.Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                throw new ParameterBindingException(string.Format("Cannot process argument transformation on parameter '{0}'. Cannot convert value \"{1}\" to type \"{2}\".", property.Name, text, property.PropertyType));
            }
        }
    }
}
