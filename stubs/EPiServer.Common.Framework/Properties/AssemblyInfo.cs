// The common framework stand-in's version, as the installer reads it from a site's bin folder.
using System.Reflection;

[assembly: AssemblyVersion("3.0.0.0")]
