using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace EPiServerMail.Tests
{
    /// <summary>
    /// Serves the host site on the test database (tools/site.sh) and plays a browser against it:
    /// cookies, and the form's hidden fields posted back.
    /// </summary>
    public class ServedSite : IDisposable
    {
        private const string Port = "8090";
        private readonly HttpClient m_client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public ServedSite()
        {
            Run("serve episerver_test " + Port);
        }

        public string Html { get; private set; }

        public string Get(string path)
        {
            return Html = m_client.GetStringAsync("http://127.0.0.1:" + Port + path).Result;
        }

        /// <summary>Posts the current page's form back with its hidden fields and the given fields.</summary>
        public string Post(string path, IDictionary<string, string> fields)
        {
            Dictionary<string, string> form = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            foreach (KeyValuePair<string, string> field in fields)
                form[field.Key] = field.Value;
            HttpResponseMessage response = m_client.PostAsync("http://127.0.0.1:" + Port + path, new FormUrlEncodedContent(form)).Result;
            return Html = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            Run("stop " + Port);
        }

        private static void Run(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("bash", "tools/site.sh " + arguments) { WorkingDirectory = Database.Root, UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tools/site.sh " + arguments + " failed");
            }
        }
    }
}
