-- The profile database, in SQL Server Compact's dialect: one statement a block, blocks end with GO.
CREATE TABLE Monitors (
    MonitorID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(256),
    Serial nvarchar(256),
    Manufacturer nvarchar(256),
    OriginalAdapterName nvarchar(256),
    UsesEDID bit,
    PnPID nvarchar(256),
    ActiveProfileID int,
    DDC_Enabled bit NOT NULL DEFAULT 1,
    DisableICC bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE LUTs (
    LUT_DataID int IDENTITY(1,1) PRIMARY KEY,
    LUT_Data varbinary(8000),
    CreationDate datetime
)
GO
CREATE TABLE ICCs (
    ICC_DataID int IDENTITY(1,1) PRIMARY KEY,
    ICC_Data image,
    ICC_Version float,
    CreationDate datetime
)
GO
CREATE TABLE Profiles (
    ProfileID int IDENTITY(1,1) PRIMARY KEY,
    ProfileName nvarchar(256),
    CreatedMonitorID int,
    LUT_DataID int,
    ICC_DataID int,
    LastUpdated datetime,
    ReadOnly bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE VCP_Vals (
    ProfileID int,
    VCP_Code int,
    VCP_Val int
)
GO
CREATE TABLE VCP_DefaultVals (
    MonitorID int,
    VCP_Code int,
    VCP_DefaultVal int,
    VCP_Increment int
)
