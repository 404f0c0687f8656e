using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml;
using EPiServer.Install.Database;
using EPiServer.Install.SqlServer;

namespace EPiServer.Mail.Install
{
    internal class Utilities
    {
        /// <summary>
        /// Returns null when the folder has no web.config, when no connectionStrings/add entry has
        /// the chosen name, or when that entry lacks a connectionString attribute. A null hostName
        /// accepts every site element.
        /// </summary>
        internal static string GetCommonFrameworkConnectionStringFromApplication(string applicationPath, string hostName)
        {
            string webConfigPath = Path.Combine(applicationPath, "web.config");
            if (File.Exists(webConfigPath))
            {
                XmlDocument webConfigDocument = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities that the
                // file references.
                webConfigDocument.XmlResolver = null;
                webConfigDocument.Load(webConfigPath);

                ConfigSourceReplacer configSourceReplacer = new ConfigSourceReplacer(new FileInfo(webConfigPath), webConfigDocument);
                // Runs before any XPath query below, so those queries see the document after the
                // config source files have been loaded into it.
                configSourceReplacer.LoadConfigSourceFiles();

                //check if there is sites element with an appropriate site
                string sitesStorageName = null;
                XmlNodeList siteNodeList = webConfigDocument.SelectNodes("/configuration/episerver.common/sites/site");
                foreach (XmlNode node in siteNodeList)
                {
                    //check if the host is the same (it can match any host if we don't specify it in the upgrade wizard)
                    if (hostName != null)
                    {
                        // A site element with no siteId attribute is not skipped, so it matches
                        // any host.
                        XmlAttribute hostAttribute = node.Attributes["siteId"];
                        if (hostAttribute != null && hostAttribute.Value != hostName)
                        {
                            continue;
                        }
                    }

                    XmlAttribute sitesStorageNameAttribute = node.Attributes["connectionStringName"];
                    if (sitesStorageNameAttribute != null)
                    {
                        sitesStorageName = sitesStorageNameAttribute.Value;
                        // The first matching site that names a connection string wins, and later
                        // matching site elements are ignored.
                        break;
                    }
                }

                // An empty connectionStringName is treated like a missing one, so the default name
                // is used.
                if (string.IsNullOrEmpty(sitesStorageName))
                {
                    //no episerver.commmon/sites provider config so tblSite should be in the global episerver.commmon db
                    sitesStorageName = "EPiServerCommon";
                }

                // For example, a matching site with connectionStringName "CommonDb" selects the
                // add element named CommonDb; with no such site the lookup is for EPiServerCommon.
                XmlNode connectionStringNode = webConfigDocument.SelectSingleNode(String.Format("/configuration/connectionStrings/add[@name = '{0}']", sitesStorageName));
                if (connectionStringNode != null)
                {
                    XmlAttribute connectionStringAttribute = connectionStringNode.Attributes["connectionString"];
                    if (connectionStringAttribute != null)
                    {
                        return connectionStringAttribute.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reports whether the dbo.tblEPiServerCommonUser table exists. A SqlException, such as a
        /// failed connection, is swallowed and reported as false; other exceptions propagate.
        /// </summary>
        internal static Boolean EPiServerCommonFrameworkInstalled(SqlServerConnectionFactory sqlFactory, Boolean useTransaction)
        {
            try
            {
                IDbCommand command = null;
                if (useTransaction)
                {
                    command = sqlFactory.CreateCommand(useTransaction);
                }
                else
                {
                    command = sqlFactory.CreateConnection().CreateCommand();
                }

                // The command is disposed, and so is the connection made for it without a
                // transaction; the transaction's connection stays open.
                using (command)
                using (useTransaction ? null : command.Connection)
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblEPiServerCommonUser]') AND type in (N'U'))
                                            SELECT CAST(1 AS bit)
                                        ELSE
                                            SELECT CAST(0 AS bit)";

                    return Convert.ToBoolean(command.ExecuteScalar());
                }
            }
            catch (SqlException)
            {
            }
            return false;
        }

        internal static Version GetAssemblyVersion(string assemblyPath)
        {
            Version assemblyVersion;

            if (File.Exists(assemblyPath))
            {
                try
                {
                    assemblyVersion = AssemblyName.GetAssemblyName(assemblyPath).Version;
                }
                catch (Exception e)
                {
                    throw new ApplicationException(string.Format("Could not determine the version of the assembly '{0}'.", assemblyPath), e);
                }
            }
            else
            {
                assemblyVersion = new Version(0, 0, 0, 0);
            }

            return assemblyVersion;
        }

        internal static Version GetDbVersion(SqlServerConnectionFactory sqlFactory, string versionKey, string oldVersionKey)
        {
            using (IDbCommand command = sqlFactory.CreateCommand(true))
            {
                try
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblEPiServerCommonSetting]') AND type in (N'U'))
                                        BEGIN
                                            SELECT IsNull(strValue, '0.0.0.0') AS strValue FROM [dbo].[tblEPiServerCommonSetting] WHERE strKey = @versionKey
                                        END
                                        ELSE
                                        BEGIN
                                            IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblStarSuiteSetting]') AND type in (N'U'))
                                            BEGIN
                                                SELECT IsNull(strValue, '0.0.0.0') AS strValue FROM [dbo].[tblStarSuiteSetting] WHERE strKey = @oldVersionKey
                                            END
                                            ELSE
                                            BEGIN
                                                SELECT '0.0.0.0' AS strValue
                                            END
                                        END";

                    IDbDataParameter versionKeyParameter = command.CreateParameter();
                    versionKeyParameter.ParameterName = "@versionKey";
                    // A null key is sent as an empty string, so the parameter always has a value.
                    versionKeyParameter.Value = versionKey ?? String.Empty;
                    command.Parameters.Add(versionKeyParameter);

                    IDbDataParameter oldVersionKeyParameter = command.CreateParameter();
                    oldVersionKeyParameter.ParameterName = "@oldVersionKey";
                    oldVersionKeyParameter.Value = oldVersionKey ?? String.Empty;
                    command.Parameters.Add(oldVersionKeyParameter);

                    string value = Convert.ToString(command.ExecuteScalar());

                    Version dbVersion;
                    if (!String.IsNullOrEmpty(value))
                    {
                        dbVersion = new Version(value);
                    }
                    else
                    {
                        dbVersion = new Version(0, 0, 0, 0);
                    }
                    return dbVersion;
                }
                catch (Exception e)
                {
                    // Every failure, SQL errors and bad version text alike, surfaces as an
                    // ApplicationException naming versionKey, even when oldVersionKey was the key
                    // looked up.
                    throw new ApplicationException(String.Format("Could not determine the version stored in setting '{0}'.", versionKey), e);
                }
            }
        }
    }
}
