using System.Drawing;
using System.IO;
using System.Reflection;

namespace EPiServer.Business.Overlook.SetupBootstrapper.Properties
{
    /// <summary>
    /// The files embedded in Setup.exe (see Setup.csproj).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Background of the splash screen.
        /// </summary>
        internal static Bitmap episerver_overlook__splash
        {
            // The stream stays open for the bitmap's lifetime, as GDI+ needs.
            get { return new Bitmap(Open("Setup.splash.png")); }
        }

        /// <summary>
        /// The licence agreement the licence form shows.
        /// </summary>
        internal static string License
        {
            get
            {
                using (var reader = new StreamReader(Open("Setup.License.txt")))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The publisher's certificate (DER), put among the trusted publishers by InsertCertificate.
        /// </summary>
        internal static byte[] PublisherCertificate
        {
            get
            {
                using (var stream = Open("Setup.Publisher.cer"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        private static Stream Open(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }
    }
}
