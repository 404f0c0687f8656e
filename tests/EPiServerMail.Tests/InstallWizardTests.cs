using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using EPiServer.Mail.Install.Controls;
using EPiServer.Mail.Install.Wizards;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>
    /// The installer's wizards, run by the installer host's stand-in (WizardFrame) over
    /// sites made here; needs an X display (DISPLAY) and MONO_IOMAP=all for the bin\ paths.
    /// </summary>
    [Collection("Wizards")]
    public class InstallWizardTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mailsites-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _sites = new List<string>();

        public InstallWizardTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("EPISERVER_WEBSERVER", Path.Combine(_root, "webserver.xml"));
            Environment.SetEnvironmentVariable("EPISERVER_INSTALL_ROOT", Path.Combine(_root, "install"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>Makes a site whose bin holds the given assemblies ("EPiServer.dll=6.0.530.0").</summary>
        private string Site(string name, string connectionString, params string[] assemblies)
        {
            string path = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.Combine(path, "bin"));
            foreach (string assembly in assemblies)
            {
                string[] parts = assembly.Split('=');
                string simpleName = Path.GetFileNameWithoutExtension(parts[0]);
                AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                    new AssemblyName(simpleName) { Version = new Version(parts[1]) }, AssemblyBuilderAccess.Save, Path.Combine(path, "bin"));
                builder.DefineDynamicModule(simpleName, parts[0]);
                builder.Save(parts[0]);
            }
            if (connectionString != null)
                File.WriteAllText(Path.Combine(path, "web.config"),
                    "<configuration><connectionStrings><add name=\"EPiServerCommon\" connectionString=\"" + connectionString + "\" providerName=\"System.Data.SqlClient\" /></connectionStrings>" +
                    "<episerver.mail><documentArchive physicalPath=\"" + Path.Combine(path, "archive") + "\" /></episerver.mail></configuration>");
            _sites.Add("<application name=\"" + name + "\" physicalPath=\"" + path + "\" />");
            File.WriteAllText(Path.Combine(_root, "webserver.xml"), "<applications>" + string.Concat(_sites) + "</applications>");
            return path;
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        private static string[] Listed(WizardFrame frame)
        {
            SelectSiteControl page = (SelectSiteControl)frame.CurrentPage;
            return page.Applications.Cast<EPiServer.Install.WebServer.WebApplication>().Select(a => a.SiteName).ToArray();
        }

        private static void Pick(WizardFrame frame, string site)
        {
            ListBox list = All<ListBox>(frame.CurrentPage).Single();
            list.SelectedItem = list.Items.Cast<EPiServer.Install.WebServer.WebApplication>().Single(a => a.SiteName == site);
        }

        private static string Value(WizardFrame frame, string description)
        {
            return frame.Summary.Single(i => i.Description == description).Value;
        }

        private static void FillMailPage(Control page, string server, string port, string url, string from)
        {
            Find<TextBox>(page, "MailServerAddressTextBox").Text = server;
            Find<TextBox>(page, "MailServerPortTextBox").Text = port;
            Find<TextBox>(page, "WebSiteUrlTextBox").Text = url;
            Find<TextBox>(page, "EditorFromAddressTextBox").Text = from;
            Find<TextBox>(page, "MailingFromEmailTextBox").Text = "news@example.org";
            Find<TextBox>(page, "MailingFromNameTextBox").Text = "News";
        }

        private static string Error(Control page, string control)
        {
            ErrorProvider errors = (ErrorProvider)page.GetType().GetField("ErrorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            return errors.GetError(Find<Control>(page, control));
        }

        /// <summary>Runs the action, closing the message box it shows; gives that box's caption.</summary>
        internal static string ClosingMessageBox(Action action)
        {
            string box = null;
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += delegate
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (shown != null)
                {
                    box = shown.Text;
                    shown.Close();
                    closer.Stop();
                }
            };
            closer.Start();
            action();
            closer.Stop();
            return box;
        }

        [Fact]
        public void SelectSiteWizardListsCms6SitesWithoutMailAndSummarisesTheMailSettings()
        {
            Site("cms6", null, "EPiServer.dll=6.0.530.0");
            Site("mail42", null, "EPiServer.dll=6.1.379.0", "EPiServer.Mail.Core.dll=4.2.0.0");
            Site("mail43", null, "EPiServer.dll=6.0.530.0", "EPiServer.Mail.Core.dll=4.3.0.0");
            Site("starmail", null, "EPiServer.dll=6.0.530.0", "StarMail.Core.dll=1.0.0.0");
            Site("cms5", null, "EPiServer.dll=5.2.375.0");

            using (WizardFrame frame = new WizardFrame(new SelectSiteWizard()))
            {
                Assert.Equal(new[] { "cms6", "mail42" }, Listed(frame));
                Assert.False(frame.Next());
                Pick(frame, "mail42");
                Assert.True(frame.Next());

                Control page = frame.CurrentPage;
                Assert.IsType<EPiServerMailEditorUserControl>(page);
                FillMailPage(page, "smtp.example.com", "70000", "", "editor");
                Assert.False(frame.Next());
                Assert.Same(page, frame.CurrentPage);
                foreach (string wrong in new[] { "MailServerAddressTextBox", "MailServerPortTextBox", "WebSiteUrlTextBox", "EditorFromAddressTextBox" })
                    Assert.NotEqual("", Error(page, wrong));
                Find<TextBox>(page, "MailServerAddressTextBox").Text = "mail server";
                Assert.False(frame.Next());
                FillMailPage(page, "mail.example.org", "abc", "http://www.example.org", "editor@example.org");
                Assert.False(frame.Next());
                Assert.NotEqual("", Error(page, "MailServerPortTextBox"));

                FillMailPage(page, "mail.example.org", "587", "http://www.example.org", "editor@example.org");
                Find<RadioButton>(page, "MailServerAuthLoginRadioButton").Checked = true;
                Find<TextBox>(page, "MailServerAccountTextBox").Text = "mailer";
                Assert.True(frame.Next());
                Assert.True(frame.Finished);

                Assert.Equal("mail42", Value(frame, "Site name"));
                Assert.Equal("6.1.379.0", Value(frame, "CMS version"));
                Assert.Equal("mail.example.org", Value(frame, "SMTP server"));
                Assert.Equal("AuthLogin", Value(frame, "SMTP sign-in mode"));
                Assert.Equal("http://www.example.org/", Value(frame, "Site URL"));
                Assert.Equal("http://www.example.org/EPiServerMail/Public/GoMail.aspx", Value(frame, "Link tracking URL"));
                Assert.DoesNotContain(frame.Summary, i => i.Description == "SMTP password");
            }
        }

        [Fact]
        public void SelectSiteUsingSqlServerWizardLoadsTheSiteDatabaseAndTicksTheCommunitySource()
        {
            Site("community", "Data Source=localhost,1;Initial Catalog=commondb;User ID=common;Password=secret",
                "EPiServer.dll=6.0.530.0", "EPiServer.Common.Framework.dll=2.3.0.0", "EPiServer.Community.dll=4.0.0.0");
            Directory.CreateDirectory(Path.Combine(EPiServer.Mail.Install.Runtime.Path, "Modules", "MailCommunitySource"));

            SelectSiteUsingSqlServerWizard wizard = new SelectSiteUsingSqlServerWizard { AdminUserName = "{0}admin" };
            using (WizardFrame frame = new WizardFrame(wizard))
            {
                wizard.SeedName = "mail";
                Pick(frame, "community");
                Assert.True(frame.Next());
                SqlServerMailControl database = Assert.IsType<SqlServerMailControl>(frame.CurrentPage);
                Assert.Equal("localhost", database.SQLServerName);
                Assert.Equal(1, database.SQLServerPort);
                Assert.Equal("commondb", database.DatabaseName);
                Assert.Equal("common", database.ProductLoginName);
                Assert.All(All<GroupBox>(database).Where(g => g.Text != "Installer login"), g => Assert.False(g.Enabled));

                // The server does not answer: the framework counts as not installed, so the
                // admin page is not skipped.
                Assert.True(frame.Next());
                DatabaseUserControl admin = Assert.IsType<DatabaseUserControl>(frame.CurrentPage);
                Assert.Equal("mailadmin", Find<TextBox>(admin, "txtDatabaseUserName").Text);
                Find<TextBox>(admin, "txtDatabaseUserPassword").Text = "one";
                Find<TextBox>(admin, "txtDatabaseUserPasswordValidate").Text = "two";
                Assert.False(frame.Next());
                Find<TextBox>(admin, "txtDatabaseUserPasswordValidate").Text = "one";

                Assert.Equal("SMTP settings", ClosingMessageBox(() => Assert.True(frame.Next())));

                FillMailPage(frame.CurrentPage, "mail.example.org", "25", "http://www.example.org/", "editor@example.org");
                Assert.True(frame.Next());
                ModuleFeatureSelectionControl community = All<ModuleFeatureSelectionControl>(frame.CurrentPage).Single();
                Assert.True(community.ActionSelected);
                Assert.True(frame.Next());

                Assert.Equal("commondb", Value(frame, "Database"));
                Assert.Equal("mailadmin", Value(frame, "Administrator login name"));
                Assert.Equal("***", Value(frame, "Administrator password"));
                Assert.Equal("MailCommunitySource: Install", Value(frame, "Selected modules"));
            }
        }

        [Fact]
        public void NewSqlServerDatabaseWizardSummarisesTheDatabaseWithTheAdminPasswordMasked()
        {
            using (WizardFrame frame = new WizardFrame(new NewSqlServerDatabaseWizard()))
            {
                SqlServerMailControl database = Assert.IsType<SqlServerMailControl>(frame.CurrentPage);
                database.SQLServerPort = 1;
                database.DatabaseName = "maildb";
                database.ProductLoginName = "mailuser";
                Assert.True(frame.Next());
                DatabaseUserControl admin = Assert.IsType<DatabaseUserControl>(frame.CurrentPage);
                Find<TextBox>(admin, "txtDatabaseUserName").Text = "mailadmin";
                Find<TextBox>(admin, "txtDatabaseUserPassword").Text = "secret";
                Find<TextBox>(admin, "txtDatabaseUserPasswordValidate").Text = "secret";
                Assert.True(frame.Next());

                Assert.Equal("maildb", Value(frame, "Database"));
                Assert.Equal("mailuser", Value(frame, "Product login"));
                Assert.Equal("mailadmin", Value(frame, "Administrator login name"));
                Assert.Equal("******", Value(frame, "Administrator password"));
            }
        }

        [Fact]
        public void InstallAndDeleteWizardsListTheSitesOfTheirMailVersions()
        {
            Site("mail44", null, "EPiServer.Mail.Core.dll=4.4.0.0", "EPiServer.Community.dll=3.2.0.0");
            string mail43 = Site("mail43", "Data Source=db01;Initial Catalog=mail;Integrated Security=SSPI", "EPiServer.Mail.Core.dll=4.3.0.0", "EPiServer.Community.dll=3.9.0.0");
            Site("mail5", null, "EPiServer.Mail.Core.dll=5.0.0.0", "EPiServer.Community.dll=3.2.0.0");
            Site("community4", null, "EPiServer.Mail.Core.dll=4.4.0.0", "EPiServer.Community.dll=4.0.0.0");

            using (WizardFrame frame = new WizardFrame(new InstallMailModuleWizard(_root)))
                Assert.Equal(new[] { "mail44" }, Listed(frame));

            DeleteMailSiteWizard delete = new DeleteMailSiteWizard { MailVersions = new EPiServer.Install.Common.VersionRange("4.3", "4.65535.65535.65535") };
            using (WizardFrame frame = new WizardFrame(delete))
            {
                Assert.Equal(new[] { "mail44", "mail43", "community4" }, Listed(frame));
                Pick(frame, "mail43");
                Assert.True(frame.Next());
                Assert.True(frame.Next());
                Assert.Equal(mail43, Value(frame, "Site folder"));
                Assert.Equal("Data Source=db01;Initial Catalog=mail;Integrated Security=SSPI", Value(frame, "Connection string"));
                Assert.Equal("System.Data.SqlClient", Value(frame, "Provider"));
                Assert.Equal(Path.Combine(mail43, "archive"), Value(frame, "Document archive"));
            }
        }

        [Fact]
        public void CreateMailSiteControlRefusesACmsOutside51To60()
        {
            string cms61 = Site("cms61", null, "EPiServer.dll=6.1.379.0");
            string empty = Site("empty", null);
            WizardBase wizard = new WizardBase();
            CreateMailSiteControl page = new CreateMailSiteControl(wizard);
            wizard.Pages.Add(page);
            using (WizardFrame frame = new WizardFrame(wizard))
            {
                TextBox path = page.Controls.OfType<TextBox>().Single();
                path.Text = cms61;
                Assert.False(frame.Next());
                Assert.Contains("6.1.379.0", ((ErrorProvider)typeof(CreateWebSiteControl).GetProperty("ErrorProviderControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).GetError(path));
                path.Text = empty;
                Assert.True(frame.Next());
            }
        }

        [Fact]
        public void DatabasePageReadsServerPortAndSignInFromAConnectionString()
        {
            SqlServerMailControl page = new SqlServerMailControl(new WizardBase());
            page.LoadConnectionString("Server=db01;Database=mail;Trusted_Connection=true");
            Assert.Equal("db01", page.SQLServerName);
            Assert.Equal(1433, page.SQLServerPort);
            Assert.Equal("mail", page.DatabaseName);
            Assert.True(page.ProductUseWindowsAuthentication);

            page.LoadConnectionString("Data Source=db02,1444;Initial Catalog=x;User ID=u;Password=p=q;Integrated Security=yes");
            Assert.Equal("db02", page.SQLServerName);
            Assert.Equal(1444, page.SQLServerPort);
            Assert.Equal("u", page.ProductLoginName);
            Assert.Equal("", page.ProductLoginPassword);
            Assert.True(page.ProductUseWindowsAuthentication);
        }
    }
}
