/*
 * Brings an existing SQL Server Compact profile database up to the schema the rest of the code
 * reads, adding Monitors.DDC_Enabled, Profiles.ReadOnly and Monitors.DisableICC when they are
 * missing. Each Check method asks INFORMATION_SCHEMA.COLUMNS whether one column exists. Each Add
 * method checks again, then adds the column as nullable, fills existing rows, makes it NOT NULL
 * and sets a default. CheckDBConsistency runs the three check/add pairs in a fixed order and
 * throws if an Add reports failure. Connections are opened per step and disposed by using blocks,
 * so no connection state is shared between methods.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace ClientPlatform.SQLCE_ProfileDB
{
    public class MonitorDBCheck
    {
        /// <summary>
        /// Can run on every start-up: a column that already exists is skipped, so a current
        /// database costs only three schema lookups. SQL errors propagate unchanged; the thrown
        /// Exception covers only an Add that returns false.
        /// </summary>
        public static void CheckDBConsistency(DB_ConnectInfo connectInfo)
        {
            if (!CheckDDCEnabledField(connectInfo))
            {
                if (!AddDDCEnabledField(connectInfo))
                {
                    throw new Exception("Could not add DDC enabled flag");
                }
            }          
            if (!CheckReadOnlyProfileField(connectInfo))
            {
                if (!AddReadOnlyProfileField(connectInfo))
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

        /// <summary>
        /// Counts the matching rows in the schema view: one row means the column exists, zero means
        /// it must be added. The DataTable outlives the using block, so the count is read after the
        /// connection is disposed.
        /// </summary>
        public static bool CheckDDCEnabledField(DB_ConnectInfo connectInfo)
        {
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
			// Selecting the constant 1 is enough because only the row count is used, as in the
			// other two checks.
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
        public static bool CheckReadOnlyProfileField(DB_ConnectInfo connectInfo)
        {
            // Looks in the Profiles table rather than Monitors, and its result feeds
            // AddReadOnlyProfileField, which runs this same check again.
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

        public static bool AddDDCEnabledField(DB_ConnectInfo connectInfo)
        {
            // Checking again lets the method be called on its own; if the column already exists it
            // returns true without touching the schema.
            if (!CheckDDCEnabledField(connectInfo))
            {
                // The four statements must run in this order: existing rows get NULL when the
                // column is added, the UPDATE replaces those NULLs with 1, and only then can ALTER
                // COLUMN ... NOT NULL succeed; the default then covers rows inserted later.
                string addSql = "ALTER TABLE Monitors ADD column\tDDC_Enabled bit";
                string fillSql = "UPDATE Monitors SET DDC_Enabled=1 WHERE DDC_Enabled is null";
                string notNullSql = "ALTER TABLE Monitors ALTER COLUMN DDC_Enabled bit NOT NULL";
                string defaultSql = "ALTER TABLE Monitors ALTER COLUMN DDC_Enabled SET DEFAULT 1";
                int addResult = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand addCmd = new SqlCeCommand(addSql, conn);
                    conn.Open();
                    // ExecuteNonQuery returns -1 for a DDL statement, so addResult == -1 means
                    // the ADD ran.
                    addResult = addCmd.ExecuteNonQuery();
                    conn.Close();
                }
                // A second connection runs the fill and constraint steps. If one of them throws,
                // the exception propagates and the column stays in place but nullable, so the next
                // CheckDBConsistency finds it present and does not repeat these steps.
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand fillCmd = new SqlCeCommand(fillSql, conn);
                    SqlCeCommand notNullCmd = new SqlCeCommand(notNullSql, conn);
                    SqlCeCommand defaultCmd = new SqlCeCommand(defaultSql, conn);
                    conn.Open();
                    fillCmd.ExecuteNonQuery();
                    notNullCmd.ExecuteNonQuery();
                    defaultCmd.ExecuteNonQuery();
                    conn.Close();
                }
                // Only the ADD result decides the return value; the three later statements affect
                // the outcome only by throwing.
                return (addResult == -1);
            }
            return true;
        }

        /// <summary>
        /// Same sequence as AddDDCEnabledField, for Monitors.DisableICC. Existing rows are filled
        /// with 0 and new rows default to 0.
        /// </summary>
        public static bool AddDisableICCField(DB_ConnectInfo connectInfo)
        {
            if (!CheckDisableICCField(connectInfo))
            {
                string addSql = "ALTER TABLE Monitors ADD column\tDisableICC bit";
                // The fill has to come before the NOT NULL change, exactly as in
                // AddDDCEnabledField.
                string fillSql = "UPDATE Monitors SET DisableICC=0 WHERE DisableICC is null";
                string notNullSql = "ALTER TABLE Monitors ALTER COLUMN DisableICC bit NOT NULL";
                string defaultSql = "ALTER TABLE Monitors ALTER COLUMN DisableICC SET DEFAULT 0";
                int addResult = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand addCmd = new SqlCeCommand(addSql, conn);
                    conn.Open();
                    addResult = addCmd.ExecuteNonQuery();
                    conn.Close();
                }
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand fillCmd = new SqlCeCommand(fillSql, conn);
                    SqlCeCommand notNullCmd = new SqlCeCommand(notNullSql, conn);
                    SqlCeCommand defaultCmd = new SqlCeCommand(defaultSql, conn);
                    conn.Open();
                    fillCmd.ExecuteNonQuery();
                    notNullCmd.ExecuteNonQuery();
                    defaultCmd.ExecuteNonQuery();
                    conn.Close();
                }
                return (addResult == -1);
            }
            return true;
        }

        public static bool AddReadOnlyProfileField(DB_ConnectInfo connectInfo)
        {
            if (!CheckReadOnlyProfileField(connectInfo))
            {
                // Same four-step sequence against Profiles.ReadOnly: existing profiles are set to
                // 0 before the column is made NOT NULL with default 0.
                string addSql = "ALTER TABLE Profiles ADD column\tReadOnly bit";
                string fillSql = "UPDATE Profiles SET ReadOnly=0 WHERE ReadOnly is null";
                string notNullSql = "ALTER TABLE Profiles ALTER COLUMN ReadOnly bit NOT NULL";
                string defaultSql = "ALTER TABLE Profiles ALTER COLUMN ReadOnly SET DEFAULT 0";
                int addResult = 0;
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand addCmd = new SqlCeCommand(addSql, conn);
                    conn.Open();
                    addResult = addCmd.ExecuteNonQuery();
                    conn.Close();
                }
                using (SqlCeConnection conn = new SqlCeConnection(connectInfo.ConnectionString))
                {
                    SqlCeCommand fillCmd = new SqlCeCommand(fillSql, conn);
                    SqlCeCommand notNullCmd = new SqlCeCommand(notNullSql, conn);
                    SqlCeCommand defaultCmd = new SqlCeCommand(defaultSql, conn);
                    conn.Open();
                    fillCmd.ExecuteNonQuery();
                    notNullCmd.ExecuteNonQuery();
                    defaultCmd.ExecuteNonQuery();
                    conn.Close();
                }
                return (addResult == -1);
            }
            return true;
        }

    }
}
