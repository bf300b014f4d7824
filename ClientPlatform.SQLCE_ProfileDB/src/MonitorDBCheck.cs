using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace ClientPlatform.SQLCE_ProfileDB
{
    /// <summary>
    /// Brings an existing database up to the current schema by adding any missing columns. It runs
    /// each time a provider is constructed.
    /// </summary>
    public class MonitorDBCheck
    {
        /// <summary>
        /// Columns are checked and added one at a time. The first column that cannot be added
        /// throws, and any columns after it are left untouched. On an up-to-date database only the
        /// three column lookups run.
        /// </summary>
        public static void CheckDBConsistency(DB_ConnectInfo connectInfo)
        {
            if (!CheckDDCEnabledFeild(connectInfo))
            {
                if (!AddDDCEnabledFeild(connectInfo))
                {
                    throw new Exception("Could not add DDC enabled flag");
                }
            }          
            if (!CheckReadOnlyProfileFeild(connectInfo))
            {
                if (!AddReadOnlyProfileFeild(connectInfo))
                {
                    throw new Exception("Could not add IsReadonly flag");
                }
            }
            if (!CheckDisableICCField(connectInfo))
            {
                if (!AddDisableICCField(connectInfo))
                {
                    throw new Exception("Could not add DisableICC flag");
                }
            }
        }

        public static bool CheckDDCEnabledFeild(DB_ConnectInfo connectInfo)
        {
            // The Information_SCHEMA lookup returns one row when the column exists and none
            // otherwise, so the row count is the answer.
            string sql = "select * from Information_SCHEMA.columns where Table_name='Monitors' and column_name='DDC_Enabled'";
            DataTable dt = new DataTable();
            using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
            {
                SqlCeDataAdapter da = new SqlCeDataAdapter(sql, conn);
                conn.Open();
                da.Fill(dt);
                conn.Close();
            }
            return (dt.Rows.Count > 0);
        }

        public static bool CheckDisableICCField(DB_ConnectInfo connectInfo)
        {
			string sql="select 1 from Information_SCHEMA.columns where Table_name='Monitors' and column_name='DisableICC'";
			DataTable dt=new DataTable();
			using (SqlCeConnection conn=new SqlCeConnection(connectInfo.ConnectionString))
			{
				SqlCeDataAdapter da=new SqlCeDataAdapter(sql, conn);
				conn.Open();
				da.Fill(dt);
				conn.Close();
			}
			return (dt.Rows.Count>0);
        }
        public static bool CheckReadOnlyProfileFeild(DB_ConnectInfo connectInfo)
        {
            string sql = "select * from Information_SCHEMA.columns where Table_name='Profiles' and column_name='Readonly'";
            DataTable dt = new DataTable();
            using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
            {
                SqlCeDataAdapter da = new SqlCeDataAdapter(sql, conn);
                conn.Open();
                da.Fill(dt);
                conn.Close();
            }
            return (dt.Rows.Count > 0);
        }

        /// <summary>
        /// Returns true when the column already exists. Otherwise it adds the column as nullable,
        /// fills existing rows with 1, then makes it NOT NULL and sets a default. The NOT NULL step
        /// needs every row filled first, so this order matters.
        /// </summary>
        public static bool AddDDCEnabledFeild(DB_ConnectInfo connectInfo)
        {
            if (!CheckDDCEnabledFeild(connectInfo))
            {
                string sql = "ALTER TABLE Monitors ADD column\tDDC_Enabled bit";
                string sql2 = "UPDATE Monitors SET DDC_Enabled=1 WHERE DDC_Enabled is null";
                string sql3 = "ALTER TABLE Monitors ALTER COLUMN DDC_Enabled bit NOT NULL";
                string sql4 = "ALTER TABLE Monitors ALTER COLUMN DDC_Enabled SET DEFAULT 1";
                int i = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                    conn.Open();
                    // ExecuteNonQuery returns -1 for a DDL statement, so i == -1 means the ADD
                    // ran.
                    i = cmd.ExecuteNonQuery();
                    conn.Close();
                }
                // The fill and constraint steps run on a second connection with no transaction. If
                // one of them fails, the column stays added but nullable.
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql2, conn);
                    SqlCeCommand cmd2 = new SqlCeCommand(sql3, conn);
                    SqlCeCommand cmd3 = new SqlCeCommand(sql4, conn);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    cmd2.ExecuteNonQuery();
                    cmd3.ExecuteNonQuery();
                    conn.Close();
                }
                // The result reflects only the ADD step. A failure in the later three statements
                // throws instead of returning false.
                return (i == -1);
            }
            return true;
        }

        /// <summary>
        /// Same sequence as AddDDCEnabledFeild, for Monitors.DisableICC. Existing rows are filled
        /// with 0 and new rows default to 0.
        /// </summary>
        public static bool AddDisableICCField(DB_ConnectInfo connectInfo)
        {
            if (!CheckDisableICCField(connectInfo))
            {
                string sql = "ALTER TABLE Monitors ADD column\tDisableICC bit";
                string sql2 = "UPDATE Monitors SET DisableICC=0 WHERE DisableICC is null";
                string sql3 = "ALTER TABLE Monitors ALTER COLUMN DisableICC bit NOT NULL";
                string sql4 = "ALTER TABLE Monitors ALTER COLUMN DisableICC SET DEFAULT 0";
                int i = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                    conn.Open();
                    i = cmd.ExecuteNonQuery();
                    conn.Close();
                }
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql2, conn);
                    SqlCeCommand cmd2 = new SqlCeCommand(sql3, conn);
                    SqlCeCommand cmd3 = new SqlCeCommand(sql4, conn);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    cmd2.ExecuteNonQuery();
                    cmd3.ExecuteNonQuery();
                    conn.Close();
                }
                return (i == -1);
            }
            return true;
        }

        /// <summary>
        /// Same sequence for Profiles.ReadOnly. Existing profiles are filled with 0 and new rows
        /// default to 0.
        /// </summary>
        public static bool AddReadOnlyProfileFeild(DB_ConnectInfo connectInfo)
        {
            if (!CheckReadOnlyProfileFeild(connectInfo))
            {
                string sql = "ALTER TABLE Profiles ADD column\tReadOnly bit";
                string sql2 = "UPDATE Profiles SET ReadOnly=0 WHERE ReadOnly is null";
                string sql3 = "ALTER TABLE Profiles ALTER COLUMN ReadOnly bit NOT NULL";
                string sql4 = "ALTER TABLE Profiles ALTER COLUMN ReadOnly SET DEFAULT 0";
                int i = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                    conn.Open();
                    i = cmd.ExecuteNonQuery();
                    conn.Close();
                }
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(sql2, conn);
                    SqlCeCommand cmd2 = new SqlCeCommand(sql3, conn);
                    SqlCeCommand cmd3 = new SqlCeCommand(sql4, conn);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    cmd2.ExecuteNonQuery();
                    cmd3.ExecuteNonQuery();
                    conn.Close();
                }
                return (i == -1);
            }
            return true;
        }

    }
}
