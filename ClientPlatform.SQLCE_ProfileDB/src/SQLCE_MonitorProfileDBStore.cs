/*
 * Wraps one row of the Profiles table, with its joined LUT and ICC rows, for a single monitor. The
 * constructor loads the row once and caches the ramp, IDs, name and read-only flag. Later methods
 * write back through those cached IDs, each on its own connection. Save, SaveDDC_Val and
 * SetICC/ImportICC push the parent monitor's current state into the database. Select and
 * SelectFromRestore read it back and apply it to the parent in the order DDC, ICC, ramp.
 * IsReadonly gates every database write and also the DDC restore.
 */
using CL3EventAggregator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;

namespace ClientPlatform.SQLCE_ProfileDB
{
    public class SQLCE_MonitorProfileDBStore : IMonitorProfileDBStore, INotifyPropertyChanged
    {
        private DB_ConnectInfo ConnInfo;
        private readonly int _ProfileID;
        public int ProfileID
        {
            get { return _ProfileID; }
        }
        public bool IsReadonly { get; private set; }
        public int RampID { get; private set; }
        public int ICC_ID { get; private set; }
        public IRamp LUT_Ramp { get; private set; }
        public string Name { get; private set; }
        public IMonitor Parent { get; private set; }
        public DateTime LastUpdated { get; private set; }

        /// <summary>
        /// Expects exactly one matching profile row: with none, Rows[0] throws. The LUT join must
        /// match, since a DBNull LUT_Data cannot be cast to byte[], and ICC_DataID, LastUpdated,
        /// ReadOnly and ProfileName must be non-null for the conversions below. The subscription
        /// happens before the query runs.
        /// </summary>
        public SQLCE_MonitorProfileDBStore(DB_ConnectInfo connInfo, int profileID, IMonitor owner)
        {
            _ProfileID = profileID;
            ConnInfo = connInfo;
            Parent = owner;
            EventAggregator.Instance.Subscribe(this);            
            DataTable dt;
            using (SqlCeConnection conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeDataAdapter da = new SqlCeDataAdapter("SELECT * FROM profiles " +
                    "left join LUTs on profiles.LUT_DataID = LUTs.LUT_DataID " +
                    "LEFT JOIN ICCs on profiles.ICC_DataID=ICCs.ICC_DataID WHERE ProfileID=@profileID", conn);
                da.SelectCommand.Parameters.AddWithValue("@profileID", profileID);
                dt = new DataTable();
                conn.Open();
                da.Fill(dt);
                conn.Close();
            }
            LUT_Ramp = new RAMP((byte[])dt.Rows[0]["LUT_Data"]);
            RampID = Convert.ToInt32(dt.Rows[0]["LUT_DataID"]);
            ICC_ID = Convert.ToInt32(dt.Rows[0]["ICC_DataID"]);
            LastUpdated = Convert.ToDateTime(dt.Rows[0]["LastUpdated"]);
            // The ReadOnly column exists only after MonitorDBCheck has added it, so the provider's
            // schema check must have run first.
            IsReadonly = Convert.ToBoolean(dt.Rows[0]["ReadOnly"]);
            Name = (string)dt.Rows[0]["ProfileName"];
        }

          /// <summary>
          /// newName must be non-null because Trim is called on it. Blank or whitespace-only names
          /// are refused, but an accepted name is stored untrimmed, so ' Work ' keeps its spaces.
          /// Name and PropertyChanged change only when exactly one row was updated; an unknown
          /// ProfileID returns false and keeps the cached name.
          /// </summary>
          public bool Rename(string newName)
            {
                if (IsReadonly)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(newName.Trim()))
                {
                    return false;
                }
                else
                {
                    using (SqlCeConnection conn = new SqlCeConnection(ConnInfo.ConnectionString))
                    {
                        SqlCeCommand cmd = new SqlCeCommand("UPDATE profiles SET ProfileName=@newName WHERE ProfileID=@profileID", conn);
                        cmd.Parameters.AddWithValue("@newName", newName);
                        cmd.Parameters.AddWithValue("@profileID", ProfileID);
                        conn.Open();
                        int result = cmd.ExecuteNonQuery();
                        conn.Close();
                        if (result == 1)
                        {
                            Name = newName;
                            OnPropertyChanged("Name");
                            return (true);
                        }
                        else
                        {
                            return (false);
                        }
                    }
                }
            }

        /// <summary>
        /// Returns false only for a read-only profile; database errors surface as exceptions rather
        /// than as false.
        /// </summary>
        public bool SaveRamp()
        {
            if (IsReadonly)
            {
                return false;
            }
            SaveRamp(Parent.UserGammaRamp);
            return (true);
        }

        /// <summary>
        /// Replaces the stored value of one VCP code. The old row is deleted first, and a new row
        /// is inserted only if the code is not excluded and GetLLCapVals succeeds, so an excluded
        /// or unreadable code ends up with no row. LastUpdated in the database is updated either
        /// way.
        /// </summary>
        public bool SaveDDC_Val(byte vcpCode, IMonitorDDCSupport ddcObj)
        {            
            if (IsReadonly)
            {
                return false;
            }
            using (SqlCeConnection conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                SqlCeCommand deleteCmd = new SqlCeCommand("DELETE FROM VCP_Vals WHERE ProfileID=@profileID AND VCP_Code=@VCP_Code", conn);
                SqlCeCommand insertCmd = new SqlCeCommand("INSERT into VCP_Vals (ProfileID, VCP_Code, VCP_Val) values (@ProfileID, @VCP_Code, @VCP_Val)", conn);
                SqlCeCommand lastUpdatedCmd = new SqlCeCommand("UPDATE Profiles SET LastUpdated=GETDATE() WHERE ProfileID=@ProfileID", conn);
                deleteCmd.Parameters.AddWithValue("@ProfileID", ProfileID);
                deleteCmd.Parameters.AddWithValue("@VCP_Code", vcpCode);
                lastUpdatedCmd.Parameters.AddWithValue("@ProfileID", ProfileID);
                conn.Open();
                deleteCmd.ExecuteNonQuery();                
                    UInt16 vcpVal = 0;
                    UInt16 maxVal = 0;
                    UInt16 minVal = 0;
                    UInt16 flags = 1;
                    if (!ddcObj.ExcludedCaps.Contains(vcpCode) && ddcObj.GetLLCapVals(vcpCode, ref vcpVal, ref maxVal, ref flags, ref minVal))
                    {
                        insertCmd.Parameters.Clear();
                        insertCmd.Parameters.AddWithValue("@ProfileID", ProfileID);
                        insertCmd.Parameters.AddWithValue("@VCP_Code", vcpCode);
                        insertCmd.Parameters.AddWithValue("@VCP_Val", vcpVal);
                        insertCmd.ExecuteNonQuery();
                    }                
                lastUpdatedCmd.ExecuteNonQuery();
                conn.Close();
            }
            return (true);
        }

        /// <summary>
        /// Writes the ramp first and then the full VCP set, so if SaveDDC_Vals throws, the ramp is
        /// already committed. A parent with bDisableICC set makes Save return false without writing
        /// anything.
        /// </summary>
        public bool Save()
        {
            if (IsReadonly)
            {
                return false;
            }
            if (Parent.bDisableICC)
            {                
                return false;
            }
            SaveRamp(Parent.UserGammaRamp);
            SaveDDC_Vals(Parent.MonitorDDC, Parent.MonitorID);           
            return (true);
        }
        
        /// <summary>
        /// Restores DDC values only when the monitor's DDC is enabled and applyDDC is true, then
        /// the ICC bytes, then the gamma ramp. Nothing happens when the parent has bDisableICC set.
        /// </summary>
        public void Select(bool applyDDC)
        {
            if (Parent.bDisableICC)
            {
                return;
            }
            if (Parent.MonitorDDC.DDC_Enabled & applyDDC)
            {
                RestoreDDC(Parent.MonitorDDC);
            }
            RestoreICC();
            RestoreRamp();
        }

        /// <summary>
        /// Unlike Select, calls RestoreDDC without checking the monitor's DDC_Enabled flag;
        /// RestoreDDC still skips read-only profiles.
        /// </summary>
        public void SelectFromRestore(bool applyDDC)
        {
            if (Parent.bDisableICC)
            {
                return;
            }
            RestoreDDC(Parent.MonitorDDC);
            RestoreICC();
            RestoreRamp();
        }
        /// <summary>
        /// The LUT row is updated in place through the cached RampID, so the profile's LUT_DataID
        /// never changes. LUT_Ramp and LastUpdated are set only after both updates have run, and
        /// LastUpdated uses local time rather than the GETDATE() value stored in the database.
        /// </summary>
        private void SaveRamp(IRamp rampData)
        {
            if (IsReadonly)
            {
                return;
            }
            using (SqlCeConnection conn = new SqlCeConnection(this.ConnInfo.ConnectionString))
            {
                SqlCeCommand updateLutCmd = new SqlCeCommand("UPDATE LUTs SET LUTs.LUT_Data=@lutData, CreationDate=GETDATE() WHERE LUTs.LUT_DataID=@dataID", conn);
                SqlCeCommand lastUpdatedCmd = new SqlCeCommand("UPDATE Profiles SET LastUpdated=GETDATE() WHERE ProfileID=@ProfileID", conn);
                SqlCeParameter lutDataParam = new SqlCeParameter("@lutData", SqlDbType.VarBinary, 8000);
                lutDataParam.Value = rampData.ToBytes();
                updateLutCmd.Parameters.AddWithValue("@dataID", this.RampID);
                updateLutCmd.Parameters.Add(lutDataParam);                
                lastUpdatedCmd.Parameters.AddWithValue("@ProfileID", this.ProfileID);
                conn.Open();
                updateLutCmd.ExecuteNonQuery();
                lastUpdatedCmd.ExecuteNonQuery();
                conn.Close();
            }
            LUT_Ramp = rampData;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Rewrites the whole VCP set for this profile. It stores the monitor's DDC_Enabled flag on
        /// the Monitors row, deletes every VCP_Vals row of the profile, then inserts one row for
        /// each decoded capability that passes the same exclusion and read test as SaveDDC_Val.
        /// </summary>
        private void SaveDDC_Vals(IMonitorDDCSupport ddcObj, int monitorID)
        {
            if (IsReadonly)
            {
                return;
            }
            if (ddcObj == null)
            {
                throw new ArgumentNullException("ddcObject cannot be null");
            }
            // Checked before any write, so a missing description leaves the stored VCP rows as
            // they were.
            if (ddcObj.VCP_Description == null)
            {
                throw new ArgumentNullException("DDC VCP_Description is null");
            }
            string cString = this.ConnInfo.ConnectionString;
            if (string.IsNullOrEmpty(cString.Trim()))
            {
                throw new ArgumentNullException("Connection string cannot be null");
            }
            using (SqlCeConnection conn = new SqlCeConnection(cString))
            {
                // The flag and monitorID go straight into the SQL text as '1'/'0' and an int; for
                // example, enabled on monitor 7 gives 'UPDATE Monitors SET DDC_Enabled=1 WHERE
                // MonitorID=7'.
                SqlCeCommand cmd_addDDCStatus_Monitor = new SqlCeCommand("UPDATE Monitors SET DDC_Enabled=" + ((ddcObj.DDC_Enabled) ? "1" : "0") + " WHERE MonitorID=" + monitorID, conn);                
                SqlCeCommand deleteCmd = new SqlCeCommand("DELETE FROM VCP_Vals WHERE ProfileID=@profileID", conn);
                SqlCeCommand insertCmd = new SqlCeCommand("INSERT into VCP_Vals (ProfileID, VCP_Code, VCP_Val) values (@ProfileID, @VCP_Code, @VCP_Val)", conn);
                SqlCeCommand lastUpdatedCmd = new SqlCeCommand("UPDATE Profiles SET LastUpdated=GETDATE() WHERE ProfileID=@ProfileID", conn);
                deleteCmd.Parameters.AddWithValue("@ProfileID", this.ProfileID);                
                lastUpdatedCmd.Parameters.AddWithValue("@ProfileID", this.ProfileID);
                conn.Open();
                cmd_addDDCStatus_Monitor.ExecuteNonQuery();
                deleteCmd.ExecuteNonQuery();
                foreach (var item in ddcObj.VCP_Description.HexDecoded)
                {
                    byte capCode;
                    // Names are parsed as decimal byte values, so '16' becomes code 16, while
                    // '256' or a name containing letters is skipped without error.
                    if (Byte.TryParse(item.Name, out capCode))
                    {
                        UInt16 vcpVal = 0;
                        UInt16 maxVal = 0;
                        UInt16 minVal = 0;
                        UInt16 flags = 1;
                        if (!ddcObj.ExcludedCaps.Contains(capCode) && ddcObj.GetLLCapVals(capCode, ref vcpVal, ref maxVal, ref flags, ref minVal))
                        {
                            insertCmd.Parameters.Clear();
                            insertCmd.Parameters.AddWithValue("@ProfileID", ProfileID);
                            insertCmd.Parameters.AddWithValue("@VCP_Code", capCode);
                            insertCmd.Parameters.AddWithValue("@VCP_Val", vcpVal);
                            insertCmd.ExecuteNonQuery();
                        }
                    }
                }
                
                lastUpdatedCmd.ExecuteNonQuery();
                conn.Close();
            }
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Fills in the profile's text fields before serializing. The description is the parent
        /// name, a space and the profile name ('Left' and 'Warm' give 'Left Warm'), the model is
        /// the parent name, and the manufacturer is a fixed string. A read-only profile returns
        /// before the ICC object is modified.
        /// </summary>
        public void SetICC(ICC_Profile newProfile)
        {
            if (IsReadonly)
            {
                return;
            }
            newProfile.Description = Parent.Name + " " + Name;
            newProfile.ManufacturerDescription = "PelmeZa LLC";
            newProfile.ModelDescription = Parent.Name;
            byte[] ICC_Bytes = newProfile.GetBytes();
            Save_and_Set_ICC(ICC_Bytes, newProfile.Version);
        }
        /// <summary>
        /// Stores the supplied bytes unchanged with version 0.0. There is no read-only check here,
        /// so a read-only profile skips the database write inside Save_and_Set_ICC but still gets
        /// the bytes applied.
        /// </summary>
        public void ImportICC(byte[] ICC_Bytes)
        {
            Save_and_Set_ICC(ICC_Bytes, 0.0);
        }

        /// <summary>
        /// Read-only skips only the database update: the bytes are still assigned to
        /// Parent.CurrentICC_Bytes and LastUpdated still changes. The ICC row is updated in place
        /// through the cached ICC_ID, so the profile keeps pointing at the same record.
        /// </summary>
        private void Save_and_Set_ICC(byte[] ICC_Bytes, double iccVer)
        {
            if (!IsReadonly)
            {
                using (SqlCeConnection conn = new SqlCeConnection(this.ConnInfo.ConnectionString))
                {
                    SqlCeCommand updateIccCmd = new SqlCeCommand("UPDATE ICCs SET ICC_Data=@iccData, ICC_Version=@ver, CreationDate=GETDATE() WHERE ICC_DataID=@dataID", conn);
                    SqlCeCommand lastUpdatedCmd = new SqlCeCommand("UPDATE Profiles SET LastUpdated=GETDATE() WHERE ProfileID=@ProfileID", conn);
                    updateIccCmd.Parameters.AddWithValue("@iccData", ICC_Bytes);
                    updateIccCmd.Parameters.AddWithValue("@ver", iccVer);
                    updateIccCmd.Parameters.AddWithValue("@dataID", this.ICC_ID);                    
                    lastUpdatedCmd.Parameters.AddWithValue("@ProfileID", this.ProfileID);
                    conn.Open();
                    updateIccCmd.ExecuteNonQuery();
                    lastUpdatedCmd.ExecuteNonQuery();
                }
            }
            Parent.CurrentICC_Bytes = ICC_Bytes;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Applies the ramp cached at construction or by the last SaveRamp, without reading the
        /// database.
        /// </summary>
        private void RestoreRamp()
        {
            Parent.SetUserGammaRamp(LUT_Ramp);
        }

        /// <summary>
        /// Collects every stored VCP code and value for this profile and hands them to the DDC
        /// object in one call. A duplicate VCP_Code for the profile would make Dictionary.Add
        /// throw. Read-only profiles return before the query, so their DDC values are never
        /// restored.
        /// </summary>
        private void RestoreDDC(IMonitorDDCSupport ddcObj)
        {
            if (IsReadonly)
            {
                return;
            }
            Dictionary<int, int> CapDict = new Dictionary<int, int>();
            using (SqlCeConnection conn = new SqlCeConnection(ConnInfo.ConnectionString))
            {
                String query = "SELECT * FROM VCP_Vals WHERE ProfileID=@profileID";
                SqlCeCommand cmd = new SqlCeCommand(query, conn);
                cmd.Parameters.AddWithValue("@ProfileID", ProfileID);
                conn.Open();
                var sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    int vcpCode = (int)sqlDataReader["VCP_Code"];
                    int vcpVal = (int)sqlDataReader["VCP_Val"];
                    CapDict.Add(vcpCode, vcpVal);
                }
                conn.Close();
            }
            ddcObj.RestoreCapValues(CapDict);
        }
      
        /// <summary>
        /// Reads the ICC row from the database on each call. A missing row or NULL ICC_Data leaves
        /// the parent's current ICC as it was. A failure while assigning the bytes is logged and
        /// swallowed, so Select goes on to restore the ramp.
        /// </summary>
        private void RestoreICC()
        {
            DataTable iccData = new DataTable();
            using (SqlCeConnection conn = new SqlCeConnection(this.ConnInfo.ConnectionString))
            {
                SqlCeDataAdapter adapter = new SqlCeDataAdapter("SELECT * FROM ICCs WHERE ICC_DataID=@dataID", conn);
                adapter.SelectCommand.Parameters.AddWithValue("@dataID", this.ICC_ID);
                conn.Open();
                adapter.Fill(iccData);
                conn.Close();
            }
            if (iccData.Rows.Count > 0 && iccData.Rows[0]["ICC_Data"] != DBNull.Value)
            {
                byte[] ICC_Bytes = (byte[])iccData.Rows[0]["ICC_Data"];
                try
                {
                    Parent.CurrentICC_Bytes = ICC_Bytes;
                }                
                catch(Exception ex)
                {
                    AppLogger.WriteDebugMessage(this, "Unable to set ICC profile");
                    AppLogger.WriteExceptionMessage(ex);
                }         
            }
        }
#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// The handler is copied to a local first, so a subscriber removed between the null check
		/// and the call cannot cause a NullReferenceException.
		/// </summary>
		protected void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion //INotifyPropertyChanged Members
    }
}
