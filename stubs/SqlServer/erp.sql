-- Stand-in for the U8 ERP database (UFDATA_001, work point 1001's ERP001): only the tables and columns the project reads; rows come from tests or the person trying a job.
-- 采购订单 (PO-17 ImportOrder)
CREATE TABLE UFDATA_001.dbo.PO_Pomain (
    POID INT NOT NULL PRIMARY KEY,
    cPOID NVARCHAR(30) NOT NULL,
    dPODate DATETIME NULL,
    cVenCode NVARCHAR(20) NULL,
    cMaker NVARCHAR(20) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.PO_Podetails (
    ID INT NOT NULL PRIMARY KEY,
    POID INT NOT NULL,
    ivouchrowno INT NULL,
    cInvCode NVARCHAR(60) NULL,
    iQuantity DECIMAL(20,6) NULL,
    iUnitPrice DECIMAL(20,6) NULL,
    dArriveDate DATETIME NULL
)
GO
-- 委外订单 (PO-17 ImportOrder)
CREATE TABLE UFDATA_001.dbo.OM_MOMain (
    MOID INT NOT NULL PRIMARY KEY,
    cCode NVARCHAR(30) NOT NULL,
    dDate DATETIME NULL,
    cVenCode NVARCHAR(20) NULL,
    cMaker NVARCHAR(20) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.OM_MODetails (
    MODetailsID INT NOT NULL PRIMARY KEY,
    MOID INT NOT NULL,
    ivouchrowno INT NULL,
    cInvCode NVARCHAR(60) NULL,
    iQuantity DECIMAL(20,6) NULL,
    iUnitPrice DECIMAL(20,6) NULL,
    dArriveDate DATETIME NULL
)
GO
-- 采购入库单 (PO-12 RCVList; 对账单 CA 读 iPOsID 与税率、金额)
CREATE TABLE UFDATA_001.dbo.rdrecord01 (
    ID INT NOT NULL PRIMARY KEY,
    cCode NVARCHAR(30) NOT NULL,
    dDate DATETIME NULL,
    cVenCode NVARCHAR(20) NULL,
    cPersonCode NVARCHAR(20) NULL,
    cMaker NVARCHAR(20) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.rdrecords01 (
    AutoID INT NOT NULL PRIMARY KEY,
    ID INT NOT NULL,
    cPOID NVARCHAR(30) NULL,
    irowno INT NULL,
    cInvCode NVARCHAR(60) NULL,
    iQuantity DECIMAL(20,6) NULL,
    iPOsID INT NULL,
    iTaxRate DECIMAL(20,6) NULL,
    iOriTaxPrice DECIMAL(20,6) NULL,
    iOriMoney DECIMAL(20,6) NULL,
    iOriSum DECIMAL(20,6) NULL
)
GO


-- ===== 供应商注册与认证: 国家、币种、供应商分类、结算方式、银行 =====
CREATE TABLE UFDATA_001.dbo.Country (
    cCountryCode NVARCHAR(20) NOT NULL,
    cCountryName NVARCHAR(60) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.foreigncurrency (
    cexch_code NVARCHAR(8) NOT NULL,
    cexch_name NVARCHAR(30) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.VendorClass (
    cVCCode NVARCHAR(12) NOT NULL,
    cVCName NVARCHAR(60) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.SettleStyle (
    cSSCode NVARCHAR(3) NOT NULL,
    cSSName NVARCHAR(20) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.Bank (
    cBCode NVARCHAR(5) NOT NULL,
    cBName NVARCHAR(50) NULL
)
GO


-- ===== 产品管理: U8 销售订单 =====
CREATE TABLE UFDATA_001.dbo.SO_SOMain (
    ID NVARCHAR(50) NOT NULL,
    cSOCode NVARCHAR(30) NOT NULL,
    dDate DATETIME NULL,
    cCusCode NVARCHAR(20) NULL,
    cMaker NVARCHAR(20) NULL
)
GO
CREATE TABLE UFDATA_001.dbo.SO_SODetails (
    ID NVARCHAR(50) NOT NULL,
    cSOCode NVARCHAR(30) NOT NULL,
    cInvCode NVARCHAR(60) NULL,
    iQuantity DECIMAL(18, 4) NULL,
    iTaxUnitPrice DECIMAL(18, 4) NULL,
    iSum DECIMAL(18, 2) NULL
)
GO
-- 请购单 (RFQ-01 GetRFByPU)
CREATE TABLE UFDATA_001.dbo.PU_AppVouch (
    ID INT NOT NULL,
    cCode NVARCHAR(30) NOT NULL
)
GO
CREATE TABLE UFDATA_001.dbo.PU_AppVouchs (
    AutoID INT NOT NULL,
    ID INT NOT NULL,
    cInvCode NVARCHAR(60) NULL,
    fQuantity DECIMAL(28,6) NULL
)
GO
