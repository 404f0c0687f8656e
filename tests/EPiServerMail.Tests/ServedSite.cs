/*
 * Starts the host site on the test database through tools/site.sh when constructed, and stops it
 * on Dispose; each script run happens in Database.Root, and a non-zero exit throws. In between,
 * Get, Post and Submit make requests through one HttpClient whose cookie container keeps session
 * cookies from one request to the next. Each response body is stored in Html. Form reads the last
 * page's Html with regexes to build the fields to post back, and Send lays the caller's fields
 * over them.
 */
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
        /// <summary>
        /// The same port is given to the serve and stop commands and used in every request URL.
        /// </summary>
        private const string Port = "8090";
        private readonly HttpClient m_client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public ServedSite()
        {
            Run("serve episerver_test " + Port);
        }

        public string Html { get; private set; }

        public string Get(string path)
        {
            // GetStringAsync fails on a non-success status, and Html is replaced only when the
            // page was read.
            return Html = m_client.GetStringAsync("http://127.0.0.1:" + Port + path).Result;
        }

        /// <summary>Posts the current page's form back with its hidden fields and the given fields.</summary>
        public string Post(string path, IDictionary<string, string> fields)
        {
            return Send(path, Form(false), fields);
        }

        /// <summary>Posts the current page's form back as a browser does (every field as it stands), with the given fields changed.</summary>
        public string Submit(string path, IDictionary<string, string> fields)
        {
            return Send(path, Form(true), fields);
        }

        private Dictionary<string, string> Form(bool everyField)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // The pattern lets a '>' appear inside a quoted attribute value without ending the
            // tag; it needs a space right after "<input".
            foreach (Match input in Regex.Matches(Html, "<input (?:[^>\"]|\"[^\"]*\")*>"))
            {
                string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
                // When several inputs share a name, the last one wins, since each overwrites the
                // dictionary entry.
                if (name != null && (type == "hidden" || everyField && type == "text"))
                    form[name] = Attribute(input.Value, "value") ?? "";
                else if (name != null && everyField && (type == "radio" || type == "checkbox") && input.Value.Contains("checked=\"checked\""))
                    form[name] = Attribute(input.Value, "value") ?? "on";
            }
            if (!everyField)
                return form;
            foreach (Match area in Regex.Matches(Html, "<textarea [^>]*>([^<]*)</textarea>"))
                form[Attribute(area.Value, "name")] = WebUtility.HtmlDecode(area.Groups[1].Value).TrimStart('\r', '\n');
            foreach (Match select in Regex.Matches(Html, "<select [^>]*>.*?</select>", RegexOptions.Singleline))
            {
                // The regex takes the earliest option tag that fits either form: group 1 when that
                // tag has selected="selected" before its value, group 2 for a plain option.
                Match option = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"|<option value=\"([^\"]*)\"");
                if (option.Success)
                    form[Attribute(select.Value, "name")] = WebUtility.HtmlDecode(option.Groups[1].Success ? option.Groups[1].Value : option.Groups[2].Value);
            }
            return form;
        }

        private static string Attribute(string tag, string name)
        {
            // Matches only double-quoted values preceded by whitespace; returns the decoded value,
            // or null when the attribute is missing.
            Match value = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : null;
        }

        private string Send(string path, Dictionary<string, string> form, IDictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> field in fields)
                form[field.Key] = field.Value;
            HttpResponseMessage response = m_client.PostAsync("http://127.0.0.1:" + Port + path, new FormUrlEncodedContent(form)).Result;
            // EnsureSuccessStatusCode throws on a non-success status, in which case Html keeps the
            // previous page.
            return Html = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            Run("stop " + Port);
        }

        private static void Run(string arguments)
        {
            // The script path is relative, so it runs from Database.Root.
            using (Process process = Process.Start(new ProcessStartInfo("bash", "tools/site.sh " + arguments) { WorkingDirectory = Database.Root, UseShellExecute = false }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tools/site.sh " + arguments + " failed");
            }
        }
    }
}
