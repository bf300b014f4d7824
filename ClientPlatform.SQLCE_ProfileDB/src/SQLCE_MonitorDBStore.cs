/*
 * Keeps one monitor's database record and its colour profiles in a SQL Server Compact database,
 * opening a new connection for each operation. The constructor finds the monitor row, by PnPID
 * when there is one and otherwise by adapter name, or creates it with two starter profiles. It
 * then loads every profile stored for the monitor and makes the stored active profile current.
 * Profile creation, activation and deletion update both the Monitors row's ActiveProfileID and the
 * in-memory list that backs Profiles. The store also reads and replaces per-monitor default and
 * increment VCP values, and keeps the monitor's DisableICC flag in step with DisableICCEvent
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using CL3EventAggregator;
using CL3EventAggregator.Events;
using System.Linq;


namespace ClientPlatform.SQLCE_ProfileDB
{
    /// <summary>
    /// Implementation of monitor database store for SQL CE 
    /// Note this is a private or internal class to clearly separate the interface for the monitor profile store from the extraneous 
    /// functions present on this class.
    /// </summary>
    internal class SQLCE_MonitorDBStore : IMonitorDBStore, IHandleEvent<DisableICCEvent>
    {

        /// <summary>
        /// The monitor this store was built for; CreateProfile reads its default gamma ramp and
        /// CreateEmptyICC reads its name.
        /// </summary>
        public IMonitor Parent { get; private set; }

        /// <summary>
        /// Database key of the monitor row, used by every query. CreateMonitorRecord sets it before
        /// the constructor does, because CreateProfile needs it while the new monitor's starter
        /// profiles are inserted.
        /// </summary>
        public int MonitorID { get; private set; }
        /// <summary>
        /// Backing list for Profiles; LoadProfile adds to it without duplicates and
        /// DeleteCurrentProfile removes from it.
        /// </summary>
        private readonly List<IMonitorProfileDBStore> profileList = new List<IMonitorProfileDBStore>();
        /// <summary>
        /// Holds the identity returned by CreateProfile's insert between the insert, the
        /// ActiveProfileID update and the load that follow it.
        /// </summary>
        private int profileID=0;
        private DB_ConnectInfo ConnInfo;


       
 
        /// <summary>
        /// Creator of connection to database.  This will create a monitor and connect to a record for the database
        /// This class should have no default constructor
        /// </summary>
        /// <param name="monitor"></param>
        public SQLCE_MonitorDBStore(DB_ConnectInfo connInfo, IMonitor monitor, out int monitorID)
        {
       
            // The connection info is set first because every lookup and insert below opens its own
            // connection from it.
            ConnInfo = connInfo;
            // ReadOnlyCollection wraps the list rather than copying it, so profiles loaded later
            // show up in Profiles too.
            Profiles = new ReadOnlyCollection<IMonitorProfileDBStore>(profileList);
            Parent = monitor;
      
            // Zero rows means the monitor is new, one row means it is known, and more than one row
            // ends in the exception below.
            var dbMonitorInfo = FindMonitor(monitor);

            // Subscribing happens before the record is read or created, so DisableICCEvent
            // messages can reach this instance from this point on.
            EventAggregator.Instance.Subscribe(this);

            if (dbMonitorInfo.Rows.Count == 0)
            {
                // The row returned here was read before the starter profiles were added, so its
                // ActiveProfileID does not describe them; CreateMonitorRecord has already made the
                // Standard profile current.
                dbMonitorInfo =  CreateMonitorRecord(monitor);
            }

            if (dbMonitorInfo.Rows.Count == 1)
            {
                // The out parameter and the property get the same key.
                monitorID = (int)dbMonitorInfo.Rows[0]["MonitorID"];
                MonitorID = monitorID;

                // The stored DDC_Enabled flag seeds the monitor's DDC object; for a new record
                // this is the Reliable value written at creation.
                monitor.MonitorDDC.InitializeDDC_Enabled((bool)dbMonitorInfo.Rows[0]["DDC_Enabled"]);
                // Profiles must be in the list before SetActiveProfile, which only activates
                // profiles it can find there.
                LoadAllProfiles();
                int profileID;
                // A null ActiveProfileID does not parse, so no profile is activated and
                // CurrentProfile keeps whatever it already held.
                if (int.TryParse(dbMonitorInfo.Rows[0]["ActiveProfileID"].ToString(), out profileID))
                {
                    SetActiveProfile(profileID);
                }
            }
            else
            {
                throw new Exception("Found multiple matching monitors, best monitor selection code not implemented");
            }
        }

        /// <summary>
        /// This will create a monitor and the profiles attached to this monitor.
        /// </summary>
        /// <param name="monitor"></param>
        private DataTable CreateMonitorRecord(IMonitor monitor)
        {
            // Inserts the monitor row, reads it back through FindMonitor to get its generated
            // MonitorID, then adds a read-only "Bypass - Uncalibrated" profile and a writable
            // "Standard" profile.
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                // DDC_Enabled is stored from the DDC object's Reliable value, so a new monitor
                // starts with DDC on only when DDC is reliable.
                SqlCeCommand createMonitorCmd = new SqlCeCommand("INSERT INTO monitors (name, serial, manufacturer, OriginalAdapterName, UsesEDID, pnpid, DDC_Enabled, DisableICC)  VALUES (@name, @serial, @Manufacturer, @OriginalAdapterName, @usesEdid, @pnpid, @enableDDC, @disableICC)", _conn);
                SqlCeParameter manufacturer = new SqlCeParameter("@manufacturer", monitor.Manufacturer);
                SqlCeParameter name = new SqlCeParameter("@name", monitor.Name);
                SqlCeParameter serial = new SqlCeParameter("@serial", monitor.SerialNumber);
                SqlCeParameter adapterName = new SqlCeParameter("@OriginalAdapterName", monitor.OsName);
                SqlCeParameter usesEdid = new SqlCeParameter("@usesEdid", monitor.UsingEDID);
                SqlCeParameter pnpID = new SqlCeParameter("@pnpid", monitor.PnPID);
                SqlCeParameter enableDDC = new SqlCeParameter("@enableDDC", monitor.MonitorDDC.Reliable);
                SqlCeParameter disableICC = new SqlCeParameter("@disableICC", monitor.bDisableICC);
                AppLogger.WriteDebugMessage(this, string.Format("Creating monitor record manufacturer '{0}', name '{1}, serial '{2}', adaptername '{3}', uses EDID '{4}', pnpID '{5}'",
                                                                                                                                   monitor.Manufacturer, monitor.Name, monitor.SerialNumber, monitor.OsName, monitor.UsingEDID, monitor.PnPID));
                createMonitorCmd.Parameters.Add(name);
                createMonitorCmd.Parameters.Add(manufacturer);
                createMonitorCmd.Parameters.Add(serial);
                createMonitorCmd.Parameters.Add(adapterName);
                createMonitorCmd.Parameters.Add(usesEdid);
                createMonitorCmd.Parameters.Add(pnpID);
                createMonitorCmd.Parameters.Add(enableDDC);
                createMonitorCmd.Parameters.Add(disableICC);
                _conn.Open();
                createMonitorCmd.ExecuteNonQuery();
                _conn.Close();
            }


            // The new row is found by the same keys as the constructor's lookup, so the inserted
            // values must match that lookup or Rows[0] fails.
            var dataTable = FindMonitor(monitor);

            // MonitorID must be set before CreateProfile, which writes it as each profile's
            // createdMonitorID.
            MonitorID = (int)dataTable.Rows[0]["MonitorID"];

            IMonitorProfileDBStore monitorProfile;
            // CreateProfile activates each profile it creates, so the bypass profile is briefly
            // current.
            CreateProfile("Bypass - Uncalibrated", true, out monitorProfile);
            CreateProfile("Standard", false, out monitorProfile);
            // The out variable now refers to the second profile, Standard, which ends up as the
            // active one.
            var activeProfileID = monitorProfile.ProfileID;
            SetActiveProfile(activeProfileID);

            return dataTable;
      
         }


        private DataTable FindMonitor(IMonitor monitor)
        {
            AppLogger.WriteDebugMessage(this, String.Format("Looking for monitor manufacturer '{0}', name '{1}, serial '{2}', EDID {3}, Adapter {4}",
                                                             monitor.Manufacturer, monitor.Name, monitor.SerialNumber, monitor.UsingEDID, monitor.OsName));
            // A PnPID that is null, empty or whitespace sends the lookup to the adapter name,
            // because there is no PnPID to match on.
            if (string.IsNullOrWhiteSpace(monitor.PnPID))
            {
                // Matches rows by monitor name, OS adapter name and UsesEDID false.
                return FindNonEDIDMonitorByAdapter(monitor, ConnInfo);
            }
            else
            {
                // Matches rows by PnPID and monitor name; the adapter name is ignored here.
                return FindMonitorByPnPID(monitor, ConnInfo);
            }
        }

        /// <summary>
        /// Static, so it uses only the connection info it is given. It returns every matching row,
        /// and the constructor treats more than one as an error.
        /// </summary>
        private static DataTable FindNonEDIDMonitorByAdapter(IMonitor monitor, DB_ConnectInfo connInfo)
        {
            using (var _conn = new SqlCeConnection(connInfo.ConnectionString))
            {
                // Note data adapaters will close connections they open.  If one was already open, it will not close it, nor will it CommandBuilder map from the select command parameterized class
                // This means this class is identical to a regular select.
                // If you use a select command directly, it will not close the data reader open connection.  You must close / reclose the connection
                SqlCeDataAdapter adapter = new SqlCeDataAdapter("SELECT * FROM monitors WHERE UsesEDID=@usesEdid AND OriginalAdapterName=@AdapterName AND Name=@name ", _conn);
                SqlCeParameter nameParam = new SqlCeParameter("@name", monitor.Name);
                SqlCeParameter adapterNameParam = new SqlCeParameter("@AdapterName", monitor.OsName);
                // Only rows stored as not using EDID are matched, whatever the monitor's own
                // UsingEDID value is.
                SqlCeParameter usesEdidParam = new SqlCeParameter("@usesEdid", false);
                adapter.SelectCommand.Parameters.Add(nameParam);
                adapter.SelectCommand.Parameters.Add(adapterNameParam);
                adapter.SelectCommand.Parameters.Add(usesEdidParam);
                var dataTable = new DataTable();
                _conn.Open();
                adapter.Fill(dataTable);
                _conn.Close();
                AppLogger.WriteDebugMessage(null, string.Format("Found {0} monitors", dataTable.Rows.Count));
                return dataTable;
            }
        }

        /// <summary>
        /// Returns every monitors row that has both this PnPID and this name, as a DataTable for
        /// the caller to count.
        /// </summary>
        private static DataTable  FindMonitorByPnPID(IMonitor monitor, DB_ConnectInfo connInfo)
        {
            using (var _conn = new SqlCeConnection(connInfo.ConnectionString))
            {
                SqlCeDataAdapter adapter = new SqlCeDataAdapter("SELECT * FROM monitors WHERE pnpid=@pnpid AND Name=@name ", _conn);
                SqlCeParameter nameParam = new SqlCeParameter("@name", monitor.Name);
                SqlCeParameter pnpIDParam = new SqlCeParameter("@pnpid", monitor.PnPID);
                adapter.SelectCommand.Parameters.Add(nameParam);
                adapter.SelectCommand.Parameters.Add(pnpIDParam);
                var dataTable = new DataTable();
                _conn.Open();
                adapter.Fill(dataTable);
                _conn.Close();
                AppLogger.WriteDebugMessage(null, string.Format("Found {0} monitors", dataTable.Rows.Count));
                return dataTable;
            }
        }


        /// <summary>
        /// Writes a LUT from the parent's default gamma ramp and an sRGB-based ICC, inserts a
        /// profiles row that points at both, and then makes the new profile active. It returns true
        /// or throws, and leaves the new profile in the list and current.
        /// </summary>
        public bool CreateProfile(string profileName, bool readOnly ,out IMonitorProfileDBStore createdProfile)
        {
            // The LUT and ICC rows are inserted first because the profile row stores their IDs.
            int lutID = CreateLut(Parent.DefaultGammaRamp);
            int iccID = CreateEmptyICC(profileName);

            createdProfile = null;
            

            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeCommand createProfile = new SqlCeCommand(
                    "INSERT INTO profiles (profileName, createdMonitorID, LUT_DataID, ICC_DataID, LastUpdated, ReadOnly) VALUES (@profileName, @MonitorID, @lutID, @ICC_ID, GETDATE(), @ReadOnly)", _conn);
                SqlCeCommand setActiveProfile = new SqlCeCommand("UPDATE Monitors SET ActiveProfileID=@profileID WHERE MonitorID=@MonitorID", _conn);
                // @@identity is run on the same open connection as the insert, so it returns the
                // ID the insert just generated.
                SqlCeCommand getID = new SqlCeCommand("SELECT @@identity", _conn);
               
                createProfile.Parameters.AddWithValue("@profileName", profileName);
                createProfile.Parameters.AddWithValue("@MonitorID", MonitorID);
                createProfile.Parameters.AddWithValue("@lutID", lutID);
                createProfile.Parameters.AddWithValue("@ICC_ID", iccID);
                createProfile.Parameters.AddWithValue("@ReadOnly", readOnly);
                _conn.Open();
                createProfile.ExecuteNonQuery();
                profileID = Convert.ToInt32(getID.ExecuteScalar());
              
                setActiveProfile.Parameters.AddWithValue("@MonitorID", MonitorID);
                setActiveProfile.Parameters.AddWithValue("@profileID", profileID);
                // This sets ActiveProfileID in the database before the profile is loaded, and
                // SetActiveProfile below writes it again and updates CurrentProfile.
                setActiveProfile.ExecuteNonQuery();
                _conn.Close();
            }
            
            // LoadProfile constructs the profile store from the new ID and adds it to the list, so
            // that SetActiveProfile can find it.
            createdProfile = LoadProfile(profileID);
            createdProfile.Save();
      
            SetActiveProfile(profileID);
            return true;
        }

        /// <summary>
        /// Returns the loaded profile with this ID. If there is none, it constructs a
        /// SQLCE_MonitorProfileDBStore for the ID and caches it, so repeated loads share one
        /// instance.
        /// </summary>
        private IMonitorProfileDBStore LoadProfile(int profileID)
        {
            var prof = this.profileList.FirstOrDefault(MonitorProfile => MonitorProfile.ProfileID == profileID);

            if (prof == null)
            {
                prof = new SQLCE_MonitorProfileDBStore(ConnInfo, profileID, this.Parent);
                if (prof != null)
                {
                    this.profileList.Add(prof);
                }
            }
            return prof;
        }

        /// <summary>
        /// Loads each profile whose CreatedMonitorID is this monitor. Profiles already in the list,
        /// such as those just created, are reused and not added again.
        /// </summary>
        private void LoadAllProfiles()
        {
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                
                // Fill Profiles
                var profileCmd = new SqlCeDataAdapter("SELECT ProfileID FROM Profiles WHERE CreatedMonitorID=@MonitorID", _conn);
                profileCmd.SelectCommand.Parameters.AddWithValue("@MonitorID", MonitorID);
                _conn.Open();
                var profileTable = new DataTable();
                profileCmd.Fill(profileTable);
                _conn.Close();
                foreach (DataRow rec in profileTable.Rows)
                {
                    LoadProfile((int)rec["ProfileID"]);
                 }

            }
        }

        /// <summary>
        /// Builds an ICC from the sRGB template, labels it with the monitor and profile names,
        /// stores its bytes and version in ICCs, and returns the new row's identity. For example, a
        /// monitor named "X" with profile "Standard" gets the description "X Standard".
        /// </summary>
        private int CreateEmptyICC(string name)
        {
            int iccID = 0;
            var icc = ICC_Creator.ICC_FromCMD(ICC_Creator.Get_sRGB_ICC_Struct());
            icc.Description = Parent.Name + " " + name;
            icc.ManufacturerDescription = "PelmeZa LLC";
            icc.ModelDescription = Parent.Name;

            var prof = icc.GetBytes();

            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeCommand createICC = new SqlCeCommand("INSERT INTO ICCs (ICC_Data, CreationDate, ICC_Version) VALUES (@data,GETDATE(), @ver)", _conn);
                SqlCeCommand getID = new SqlCeCommand("SELECT @@Identity", _conn);
                createICC.Parameters.AddWithValue("@data", prof);
                createICC.Parameters.AddWithValue("@ver", icc.Version);
                _conn.Open();
                createICC.ExecuteNonQuery();
                // Run on the same connection right after the insert, so it returns this ICC's key.
                iccID = Convert.ToInt32(getID.ExecuteScalar());
                _conn.Close();
            }
            return iccID;
        }

       
        /// <summary>
        /// Stores the ramp's bytes in LUTs and returns the identity generated for the new row.
        /// </summary>
        private int CreateLut(IRamp rampData)
        {
            int lutID = 0;
             
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeCommand createLut = new SqlCeCommand("INSERT INTO LUTs (LUT_Data,CreationDate) VALUES (@data,GETDATE())", _conn);
                SqlCeCommand getID = new SqlCeCommand("SELECT @@Identity", _conn);
     

                // The parameter is declared as VarBinary with size 8000 and not inferred from the
                // value.
                SqlCeParameter lutVal = new SqlCeParameter("@data", SqlDbType.VarBinary, 8000) { Value = rampData.ToBytes() };
                createLut.Parameters.Add(lutVal);
                _conn.Open();
                createLut.ExecuteNonQuery();
                lutID = Convert.ToInt32(getID.ExecuteScalar());

                _conn.Close();
               
            }
            return lutID;
        }

        #region Menu Handlers
        public ReadOnlyCollection<IMonitorProfileDBStore> Profiles
        {
            get;
            private set;
        }

        /// <summary>
        /// Exposes the concrete current profile through the interface. It stays null until
        /// SetActiveProfile succeeds once.
        /// </summary>
        public IMonitorProfileDBStore CurrentProfile 
        { 
            get { return NativeCurrentProfile; } 
        }

        /// <summary>
        /// Concrete type, so that DeleteCurrentProfile can read RampID and ICC_ID.
        /// </summary>
        internal SQLCE_MonitorProfileDBStore NativeCurrentProfile
        {
            get;
            private set;
        }
        /// <summary>
        /// Activating the profile that is already current does nothing. An ID not in Profiles is
        /// ignored. Otherwise the Monitors row is updated, and CurrentProfile changes only when
        /// exactly one row was affected, so the database and memory agree.
        /// </summary>
        public void SetActiveProfile(int profileID)
        {
            if (CurrentProfile != null && CurrentProfile.ProfileID == profileID) {return;}
            
            // The cast succeeds because LoadProfile only creates SQLCE_MonitorProfileDBStore
            // instances.
            var newActive = (SQLCE_MonitorProfileDBStore)Profiles.FirstOrDefault(MonitorProfile => MonitorProfile.ProfileID == profileID);

            if (newActive != null)
            {
               
                int rowAffected = 0;
                using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
                {
                    SqlCeCommand setActiveProfile = new SqlCeCommand("UPDATE Monitors SET ActiveProfileID=@_ProfileID WHERE MonitorID=@MonitorID", _conn);
                    setActiveProfile.Parameters.AddWithValue("@_ProfileID", profileID);
                    setActiveProfile.Parameters.AddWithValue("@MonitorID", MonitorID);
                    _conn.Open();
                    rowAffected= setActiveProfile.ExecuteNonQuery();
                    _conn.Close();
                }
                if (rowAffected == 1)
                 NativeCurrentProfile = newActive;
                   
            }
         
        }

        /// <summary>
        /// Deletes the current profile's VCP values, its profile row, its LUT and its ICC in one
        /// transaction, then makes another loaded profile current. It returns false when the guard
        /// stops it or any delete fails.
        /// </summary>
        public bool DeleteCurrentProfile()
        {
            // The monitor's only profile is kept, so it always has a current one.
            if (profileList.Count < 2)
            {
                return false;
            }
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                _conn.Open();
                // All four deletes share one transaction, so a failure part way through leaves
                // none of them applied.
                SqlCeTransaction sqlTrans = _conn.BeginTransaction(IsolationLevel.RepeatableRead); 

                try
                {

                    // Rows that refer to the profile are deleted first, and the LUT and ICC rows
                    // that the profile refers to are deleted after it.
                    var commandVCP = new SqlCeCommand("DELETE FROM VCP_Vals WHERE ProfileID=@profileID", _conn, sqlTrans);
                    commandVCP.Parameters.AddWithValue("@profileID", CurrentProfile.ProfileID);
                    commandVCP.ExecuteNonQuery();

                    var commandProfile = new SqlCeCommand("DELETE FROM Profiles WHERE ProfileID=@profileID", _conn, sqlTrans);
                    commandProfile.Parameters.AddWithValue("@profileID", CurrentProfile.ProfileID);
                    commandProfile.ExecuteNonQuery();
                    

                    var commandLuts = new SqlCeCommand("DELETE FROM LUTs WHERE LUT_DataID=@lutID", _conn, sqlTrans);
                    // RampID and ICC_ID exist only on the concrete type, which is why
                    // NativeCurrentProfile is used here.
                    commandLuts.Parameters.AddWithValue("@lutID", NativeCurrentProfile.RampID);
                    commandLuts.ExecuteNonQuery();  
                    

                    var commandIccs = new SqlCeCommand("Delete FROM ICCs WHERE ICC_DataID=@icc_ID", _conn, sqlTrans);
                    commandIccs.Parameters.AddWithValue("@icc_ID", NativeCurrentProfile.ICC_ID);
                    commandIccs.ExecuteNonQuery();
                  
                    sqlTrans.Commit();
                }
                catch
                {
                    // After a rollback, the list and CurrentProfile are left untouched, so memory
                    // still matches the database.
                    sqlTrans.Rollback();
                    return false;                   
                }
                finally
                {
                    _conn.Close();
                }
            }
            // After a commit, the first remaining loaded profile becomes current, in the monitor's
            // row too, and is selected.
            profileList.Remove(CurrentProfile);
            // The guard made sure at least two profiles were loaded, so one remains here. Its ID
            // differs from the deleted current one, so SetActiveProfile does not return early.
            SetActiveProfile(profileList.FirstOrDefault().ProfileID);
            NativeCurrentProfile.Select(true);
            return true;
        }


        /// <summary>
        /// Returns a map from VCP code to default value for this monitor. A code stored twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, int> GetDefaultDDC()
        {
            var result = new Dictionary<int, int>();

            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                _conn.Open();               
                var command = new SqlCeCommand("SELECT * FROM VCP_DefaultVals WHERE MonitorID=@monitorID", _conn);
                command.Parameters.AddWithValue("@monitorID", MonitorID);
                var reader = command.ExecuteReader();                
                while (reader.Read())
                {
                    int code = (int)reader["VCP_Code"];
                    int val = (int)reader["VCP_DefaultVal"];
                    result.Add(code, val);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the same rows as GetDefaultDDC but keeps only those whose increment is an int.
        /// Rows stored with a DBNull increment by SetDefaultDDC are skipped.
        /// </summary>
        public Dictionary<int, int> GetIncrementDDC()
        {
            var result = new Dictionary<int, int>();

            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                _conn.Open();
                var command = new SqlCeCommand("SELECT * FROM VCP_DefaultVals WHERE MonitorID=@monitorID", _conn);
                command.Parameters.AddWithValue("@monitorID", this.MonitorID);
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    int code = (int)reader["VCP_Code"];
                    if (reader["VCP_Increment"] is int)
                    {
                        int val = (int)reader["VCP_Increment"];
                        result.Add(code, val);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces all of this monitor's VCP default rows in one transaction. Each default gets
        /// its increment, or NULL when incrementVals has no entry, and increments without a default
        /// are not stored. For example, defaults {16:50, 18:70} with increments {16:5} give rows
        /// (16,50,5) and (18,70,NULL).
        /// </summary>
        public void SetDefaultDDC(Dictionary<int,int> defaultVals, Dictionary<int, int> incrementVals)
        {
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                _conn.Open();
                SqlCeTransaction sqlTrans = _conn.BeginTransaction(IsolationLevel.RepeatableRead); 
                try
                {
                    // Old rows are deleted first so that codes missing from defaultVals are
                    // removed, not kept.
                    var deleteCommand = new SqlCeCommand("DELETE FROM VCP_DefaultVals WHERE MonitorID=@monitorID", _conn, sqlTrans);
                    deleteCommand.Parameters.AddWithValue("@monitorID", MonitorID);
                    deleteCommand.ExecuteNonQuery();

                    var insertCommand = new SqlCeCommand(@"INSERT into VCP_DefaultVals (MonitorID, VCP_Code, VCP_DefaultVal, VCP_Increment) values (@MonitorID, @VCP_Code, @VCP_DefaultVal, @VCP_Increment)", _conn, sqlTrans);
                    foreach (var item in defaultVals)
                    {
                        // The parameters are cleared each time because the same command is reused
                        // for every row.
                        insertCommand.Parameters.Clear();
                        insertCommand.Parameters.AddWithValue("@monitorID", this.MonitorID);
                        insertCommand.Parameters.AddWithValue("@VCP_Code", item.Key);
                        insertCommand.Parameters.AddWithValue("@VCP_DefaultVal", item.Value);
                        if (incrementVals.ContainsKey(item.Key)) 
                        {
                            insertCommand.Parameters.AddWithValue("@VCP_Increment", incrementVals[item.Key]);
                        }
                        else
                        {
                            insertCommand.Parameters.AddWithValue("@VCP_Increment", DBNull.Value);
                        }
      
                        insertCommand.ExecuteNonQuery();
                    }
                    sqlTrans.Commit();
                }
                catch (Exception)
                {
                    // Unlike DeleteCurrentProfile, this rolls back and rethrows instead of
                    // returning a status.
                    sqlTrans.Rollback();
                    throw;
                }
                finally
                {
                    _conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates DisableICC only when the event's MonitorID equals the parent monitor's
        /// MonitorID. Events for other monitors are ignored.
        /// </summary>
        public void Handle(DisableICCEvent message)
        {
            bool disable = message.bDisableICC;
            var monitorID = message.MonitorID;
            if (Parent.MonitorID == monitorID) // event was targeted at this monitor
            {
                using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
                {
                    SqlCeCommand setDisable = new SqlCeCommand("UPDATE Monitors SET DisableICC=@disableICC WHERE MonitorID=@MonitorID", _conn);
                    // The update is keyed by the event's MonitorID, not by this store's MonitorID
                    // property.
                    setDisable.Parameters.AddWithValue("@MonitorID", monitorID);
                    setDisable.Parameters.AddWithValue("@disableICC", disable);
                    _conn.Open();
                    setDisable.ExecuteNonQuery();
                    _conn.Close();
                }
            }
        }


        /// <summary>
        /// Reports the stored DisableICC flag as 1 for true and 0 for false. Only the first row is
        /// read, and a missing row also reports 0.
        /// </summary>
        public void GetDisableICCFlag(out int bDisableICC)
        {
            bDisableICC = -1;
            using (var _conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeCommand getDisable = new SqlCeCommand("SELECT DisableICC FROM Monitors WHERE MonitorID=@MonitorID", _conn);
                getDisable.Parameters.AddWithValue("@MonitorID", MonitorID);
                _conn.Open();
                var disReader = getDisable.ExecuteReader();
                bool disable = false;
                while (disReader.Read())
                {
                    disable = disReader.GetBoolean(0);
                    break;
                }

                if (disable == true) { bDisableICC = 1; } 
                else { bDisableICC = 0; }

                _conn.Close();
            }
        }
        #endregion

    }
}
