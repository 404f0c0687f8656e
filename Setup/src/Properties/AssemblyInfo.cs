using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EPiServerMail.Tests")]
