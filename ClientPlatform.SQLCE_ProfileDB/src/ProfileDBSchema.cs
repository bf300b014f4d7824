using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text.RegularExpressions;

namespace ClientPlatform.SQLCE_ProfileDB
{
    /// <summary>
    /// Creates the profile database from the schema shipped with this assembly (ProfileDB.sql).
    /// </summary>
    public static class ProfileDBSchema
    {
        /// <summary>
        /// Creates the database file from the schema when it is missing, and returns the
        /// connection string for it.
        /// </summary>
        public static string CreateDatabaseIfMissing(string databasePath)
        {
            string connectionString = "Data Source=" + databasePath;
            if (!File.Exists(databasePath))
            {
                new SqlCeEngine(connectionString).CreateDatabase();
                string schema;
                using (var reader = new StreamReader(typeof(ProfileDBSchema).Assembly.GetManifestResourceStream("ProfileDB.sql")))
                {
                    schema = reader.ReadToEnd();
                }
                using (var conn = new SqlCeConnection(connectionString))
                {
                    conn.Open();
                    foreach (string statement in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        new SqlCeCommand(statement, conn).ExecuteNonQuery();
                    }
                }
            }
            return connectionString;
        }
    }
}
