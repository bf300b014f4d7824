/*
 * Builds the SQL Server Compact client provider, which brings the database schema up to date once
 * at construction and then creates a new monitor store on each request.
 */
using System;

namespace ClientPlatform.SQLCE_ProfileDB
{
    public class SQLCE_ClientDBProvider : IClientDBProvider
    {
        public readonly DB_ConnectInfo connectInfo;
        
        public SQLCE_ClientDBProvider(String connectionString)
        {
            connectInfo = new DB_ConnectInfo(connectionString);
            // Runs before any store exists, so a schema failure throws out of the constructor.
            MonitorDBCheck.CheckDBConsistency(connectInfo);
        }

        public IMonitorDBStore GetMonitorDBEntry(IMonitor monitor, out Int32 monitorID)
        {
           return new SQLCE_MonitorDBStore(connectInfo, monitor, out monitorID);
        }
    }

    public class DB_ConnectInfo
    {
        public String ConnectionString { get; private set; }        
        
        public DB_ConnectInfo(String connString)
        {
            ConnectionString = connString;
        }
    }
}
