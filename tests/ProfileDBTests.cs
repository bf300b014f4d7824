/*
 * Checks that the SQL CE profile database is left alone when its schema is current and is upgraded
 * exactly once when it is old. Each test makes its own .sdf under TestPaths.Root and opens
 * SQLCE_ClientDBProvider on it. It then compares the file's bytes before and after, which shows
 * whether the provider wrote anything.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using ClientPlatform.SQLCE_ProfileDB;
using Xunit;

namespace CalClient.Tests
{
    public class ProfileDBTests
    {
        private static string NewPath()
        {
            return Path.Combine(TestPaths.Root, Guid.NewGuid().ToString("N") + ".sdf");
        }

        private static void Execute(string connectionString, string sql, string name = null)
        {
            using (var conn = new SqlCeConnection(connectionString))
            {
                conn.Open();
                var command = new SqlCeCommand(sql, conn);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fill opens and closes the connection itself, so no Open call is needed. Rows[0] throws
        /// if the query matches nothing, which fails the calling test. XmlRpcServerTests also calls
        /// this through a static import.
        /// </summary>
        internal static DataRow Select(string connectionString, string sql, object value)
        {
            var table = new DataTable();
            using (var conn = new SqlCeConnection(connectionString))
            {
                var adapter = new SqlCeDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@value", value);
                adapter.Fill(table);
            }
            return table.Rows[0];
        }

        [Fact]
        public void DatabaseFromSchemaOpensWithNoChange()
        {
            string path = NewPath();
            string connectionString = ProfileDBSchema.CreateDatabaseIfMissing(path);
            byte[] created = File.ReadAllBytes(path);

            // Building the provider is the whole act under test; any schema change it makes would
            // alter the file's bytes.
            new SQLCE_ClientDBProvider(connectionString);

            Assert.Equal(created, File.ReadAllBytes(path));
            // A second call on an existing file must return the same connection string and leave
            // the bytes unchanged.
            Assert.Equal(connectionString, ProfileDBSchema.CreateDatabaseIfMissing(path));
            Assert.Equal(created, File.ReadAllBytes(path));
        }

        [Fact]
        public void OldDatabaseIsBroughtUpToDateOnce()
        {
            string path = NewPath();
            string db = "Data Source=" + path;
            new SqlCeEngine(db).CreateDatabase();
            // These hand-built tables lack DDC_Enabled, DisableICC and ReadOnly, so the provider
            // has columns to add to rows that already exist.
            Execute(db, "CREATE TABLE Monitors (MonitorID int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(256), ActiveProfileID int)");
            Execute(db, "CREATE TABLE Profiles (ProfileID int IDENTITY(1,1) PRIMARY KEY, ProfileName nvarchar(256))");
            Execute(db, "INSERT INTO Monitors (Name) VALUES (@name)", "old monitor");
            Execute(db, "INSERT INTO Profiles (ProfileName) VALUES (@name)", "old profile");

            new SQLCE_ClientDBProvider(db);

            var info = new DB_ConnectInfo(db);
            Assert.True(MonitorDBCheck.CheckDDCEnabledField(info));
            Assert.True(MonitorDBCheck.CheckDisableICCField(info));
            Assert.True(MonitorDBCheck.CheckReadOnlyProfileField(info));
            DataRow monitor = Select(db, "SELECT * FROM Monitors WHERE Name=@value", "old monitor");
            // Rows from before the upgrade must get the new columns' defaults: DDC_Enabled true,
            // and DisableICC and ReadOnly false.
            Assert.Equal(true, monitor["DDC_Enabled"]);
            Assert.Equal(false, monitor["DisableICC"]);
            Assert.Equal(false, Select(db, "SELECT * FROM Profiles WHERE ProfileName=@value", "old profile")["ReadOnly"]);

            // Setting the new columns to NULL must fail, so the upgrade made them NOT NULL. The
            // inserts that follow show that the defaults also fill new rows.
            Assert.ThrowsAny<Exception>(() => Execute(db, "UPDATE Monitors SET DDC_Enabled=NULL"));
            Assert.ThrowsAny<Exception>(() => Execute(db, "UPDATE Profiles SET ReadOnly=NULL"));
            Execute(db, "INSERT INTO Monitors (Name) VALUES (@name)", "new monitor");
            Execute(db, "INSERT INTO Profiles (ProfileName) VALUES (@name)", "new profile");
            DataRow added = Select(db, "SELECT * FROM Monitors WHERE Name=@value", "new monitor");
            Assert.Equal(true, added["DDC_Enabled"]);
            Assert.Equal(false, added["DisableICC"]);
            Assert.Equal(false, Select(db, "SELECT * FROM Profiles WHERE ProfileName=@value", "new profile")["ReadOnly"]);

            byte[] upgraded = File.ReadAllBytes(path);
            // Opening the provider again on the upgraded file must not write to it, so the upgrade
            // runs only once.
            new SQLCE_ClientDBProvider(db);
            Assert.Equal(upgraded, File.ReadAllBytes(path));
        }
    }
}
