-- Stand-in tables of the U8 ERP database (UFDATA_001, work point 1001's ERP001), only the columns the SRM reads; rows come from whoever tries a job.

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
