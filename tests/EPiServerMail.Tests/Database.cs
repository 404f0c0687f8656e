using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Npgsql;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>
    /// Creates the test database anew (tools/db.sh has made the role) and loads every schema file
    /// in the order tools/schema-files.sh gives.
    /// </summary>
    public class Database
    {
        public static readonly string Root = FindRoot();

        public Database()
        {
            NpgsqlConnectionStringBuilder target = new NpgsqlConnectionStringBuilder(ConnectionString);
            string name = target.Database;
            target.Database = "postgres";
            using (NpgsqlConnection admin = new NpgsqlConnection(target.ConnectionString))
            {
                admin.Open();
                Run(admin, "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
                Run(admin, "CREATE DATABASE " + name);
            }
            LoadSchema();
        }

        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["EPiServerCommon"].ConnectionString; }
        }

        /// <summary>Runs SQL on the test database; parameters are $1, $2, ….</summary>
        public static object Execute(string sql, params object[] args)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    foreach (object arg in args)
                        command.Parameters.Add(new NpgsqlParameter { Value = arg ?? DBNull.Value });
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>Empties every table, then loads the schema again (with the rows it seeds).</summary>
        public static void Clear()
        {
            Execute("DO $$ DECLARE t text; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP EXECUTE 'TRUNCATE ' || t || ' RESTART IDENTITY CASCADE'; END LOOP; END $$");
            LoadSchema();
        }

        private static void LoadSchema()
        {
            foreach (string file in Shell("tools/schema-files.sh").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                LoadSchemaFile(file);
        }

        public static void LoadSchemaFile(string file)
        {
            Execute(File.ReadAllText(Path.Combine(Root, file)));
        }

        private static void Run(NpgsqlConnection connection, string sql)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                command.ExecuteNonQuery();
        }

        private static string Shell(string script)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", script) { WorkingDirectory = Root, RedirectStandardOutput = true, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
