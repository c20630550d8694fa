CREATE TABLE dbo.SETTINGS (
    ID nvarchar(100) NOT NULL,
    NAME nvarchar(1000) NULL
)
GO
CREATE TABLE dbo.FileTypeMaster (
    Id int NOT NULL,
    ControlId nvarchar(50) NOT NULL
)
GO
CREATE TABLE dbo.PDistributor (
    DistributorId nvarchar(15) NOT NULL,
    Distributor nvarchar(200) NULL,
    ERPCode nvarchar(50) NULL,
    IsActive bit NULL,
    UnitFromVolume bit NULL,
    UPCFromTextFile bit NULL
)
GO
CREATE TABLE dbo.DistributorFileTypeSettings (
    DistributorId nvarchar(15) NOT NULL,
    FileType int NULL,
    FileExtension int NULL,
    FileSequence nvarchar(500) NULL,
    NamingConvension int NULL,
    NoOfFiles int NULL,
    DateFormat nvarchar(50) NULL,
    DiffCutOffDate date NULL,
    IsDifferentialImport bit NULL
)
GO
CREATE TABLE dbo.ClosingStockDistributors (
    DistributorId nvarchar(15) NOT NULL
)
GO
CREATE TABLE dbo.FileWiseHashCode (
    FileName nvarchar(260) NULL,
    HashCode nvarchar(50) NULL,
    DistributorId nvarchar(15) NULL,
    LastImportDate datetime NULL,
    FileType nvarchar(20) NULL,
    FileSize nvarchar(100) NULL,
    LM_DBSale decimal(18,4) NULL,
    CM_DBSale decimal(18,4) NULL,
    LM_FileSale decimal(18,4) NULL,
    CM_FileSale decimal(18,4) NULL,
    MinDate date NULL,
    MaxDate date NULL,
    Approved bit NULL,
    Rejected bit NULL,
    WinAppImportTime datetime NULL,
    ApprovalDate datetime NULL,
    IsAlreadyImported bit NULL,
    HasPostDatedData bit NULL,
    Remark nvarchar(500) NULL,
    DateRangeFromDate nvarchar(50) NULL,
    DateRangeToDate nvarchar(50) NULL,
    IsDateRange bit NULL
)
GO
CREATE TABLE dbo.SPLITFILEINFO (
    Distributor nvarchar(15) NOT NULL,
    FileType nvarchar(20) NOT NULL,
    Date date NOT NULL,
    HashCode nvarchar(50) NULL,
    DQDeleteData bit NULL,
    DQSpliteFileInfoEntry bit NULL,
    DQBackupTXTPathFile bit NULL,
    DQCopyFileToBackupTxtPath bit NULL
)
GO
CREATE TABLE dbo.Sales (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    CustomerCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    SaleQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    ChalanNumber nvarchar(50) NULL,
    ChalanDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.CompetitionSales (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    CustomerCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    SaleQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    ChalanNumber nvarchar(50) NULL,
    ChalanDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.Purchases (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    SupplierCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    PurchaseQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    BillNumber nvarchar(50) NULL,
    BillDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.CompetitionPurchases (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    SupplierCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    PurchaseQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    BillNumber nvarchar(50) NULL,
    BillDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.OtherTransaction (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    CustomerCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    SaleQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    ChalanNumber nvarchar(50) NULL,
    ChalanDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.CompetitionOtherTransaction (
    DistributorId nvarchar(15) NOT NULL,
    ItemId int NULL,
    VoucherNumber nvarchar(50) NULL,
    VoucherDate date NULL,
    CustomerCode nvarchar(50) NULL,
    ItemCode nvarchar(50) NULL,
    SaleQuantity decimal(18,4) NULL,
    FreeQuantity decimal(18,4) NULL,
    ChalanNumber nvarchar(50) NULL,
    ChalanDate date NULL,
    txtBPC int NULL
)
GO
CREATE TABLE dbo.PItem (
    ItemId int NOT NULL,
    BPC int NULL,
    Volume decimal(18,4) NULL,
    PriceToStockiest decimal(18,4) NULL
)
GO
CREATE TABLE dbo.PItemCompetition (
    ItemId int NOT NULL,
    BPC int NULL,
    Volume decimal(18,4) NULL,
    PriceToStockiest decimal(18,4) NULL
)
GO
CREATE TABLE dbo.ItemLink (
    DistributorId nvarchar(15) NOT NULL,
    Code nvarchar(50) NULL,
    TargetId int NULL,
    Status int NULL,
    UnitFromVolume bit NULL,
    QuantityInCase bit NULL
)
GO
CREATE TABLE dbo.HelpDesk_ProjectInformation (
    Info_Key nvarchar(100) NOT NULL,
    Running_Status bit NULL,
    LastRun_StartDateTime datetime NULL,
    LastRun_EndDateTime datetime NULL
)
GO
CREATE TABLE dbo.IMP_StagingData (
    Id int IDENTITY(1,1) PRIMARY KEY,
    SessionId bigint NULL,
    ClientAlias nvarchar(50) NULL,
    DistributorErpCode nvarchar(50) NULL,
    FileName nvarchar(260) NULL,
    InsertedDateTime datetime NULL,
    Column1 nvarchar(255) NULL,
    Column2 nvarchar(255) NULL,
    Column3 nvarchar(255) NULL,
    Column4 nvarchar(255) NULL,
    Column5 nvarchar(255) NULL,
    Column6 nvarchar(255) NULL,
    Column7 nvarchar(255) NULL,
    Column8 nvarchar(255) NULL,
    Column9 nvarchar(255) NULL,
    Column10 nvarchar(255) NULL,
    Column11 nvarchar(255) NULL,
    Column12 nvarchar(255) NULL,
    Column13 nvarchar(255) NULL,
    Column14 nvarchar(255) NULL,
    Column15 nvarchar(255) NULL,
    Column16 nvarchar(255) NULL,
    Column17 nvarchar(255) NULL,
    Column18 nvarchar(255) NULL,
    Column19 nvarchar(255) NULL,
    Column20 nvarchar(255) NULL
)
GO
CREATE TABLE dbo.IMP_DistributorFilesForImport (
    ClientAlias nvarchar(50) NULL,
    DistributorErpCode nvarchar(50) NULL,
    FileName nvarchar(260) NULL,
    FileSize nvarchar(50) NULL,
    FileExtension nvarchar(20) NULL,
    FileCreatedDate datetime NULL,
    IsApplicableDateRange bit NULL,
    DateRangeMinDate nvarchar(255) NULL,
    DateRangeMaxDate nvarchar(255) NULL,
    TextFileRecordCount int NULL,
    InsertedDateTime datetime NULL,
    SessionId bigint NULL,
    IsAnyException nvarchar(4000) NULL,
    FileColumnCount int NULL
)
GO
CREATE TABLE dbo.IMP_ExceptionFilesDetails (
    ClientAlias nvarchar(50) NULL,
    DistributorERPCode nvarchar(50) NULL,
    FileName nvarchar(260) NULL,
    FileSize nvarchar(50) NULL,
    FileExtension nvarchar(20) NULL,
    FileCreatedDate datetime NULL,
    Remark nvarchar(500) NULL,
    InsertedDatetime datetime NULL
)
GO
CREATE TABLE dbo.IMP_DistributorDataUploadHistory (
    FileName nvarchar(260) NULL,
    ClientAlias nvarchar(50) NULL,
    ErpCode nvarchar(50) NULL,
    FileGeneratedDateTime datetime NULL,
    UploadedDateTime datetime NULL,
    FileSize nvarchar(50) NULL,
    InsertedDateTime datetime NULL
)
GO
CREATE TABLE dbo.IMP_ProjectActivityLog (
    SessionId int NULL,
    ActivityDate date NULL,
    ExecutedFrom nvarchar(50) NULL,
    ProjectId int NULL,
    SrNo int NULL,
    ActivityName nvarchar(100) NULL,
    ActivityTime datetime NULL,
    Status nvarchar(20) NULL,
    Remark nvarchar(500) NULL,
    InsertedDateTime datetime NULL,
    IsAnyException nvarchar(4000) NULL
)
GO
CREATE TABLE dbo.IMP_IFI_BulkImportingLogCompleted (
    SessionId bigint NULL,
    ClientAlias nvarchar(50) NULL,
    ERPCode nvarchar(50) NULL,
    FileName nvarchar(260) NULL,
    RecordCount int NULL,
    IsValid bit NULL,
    Remark nvarchar(500) NULL,
    IsImportCompleted bit NULL,
    IsFilesMovedInWholeFileBackup bit NULL
)
GO
CREATE VIEW dbo.VW_IMP_IFIDistributorList AS
SELECT DISTINCT f.ClientAlias, f.DistributorErpCode
FROM dbo.IMP_DistributorFilesForImport f
WHERE f.IsAnyException IS NULL
AND NOT EXISTS (SELECT 1 FROM dbo.IMP_IFI_BulkImportingLogCompleted l
    WHERE l.SessionId = f.SessionId AND l.ClientAlias = f.ClientAlias AND l.ERPCode = f.DistributorErpCode
    AND l.FileName = f.FileName AND l.IsFilesMovedInWholeFileBackup = 1)
GO
