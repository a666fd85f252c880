-- Stand-in tables of the U8 ERP database (UFDATA_001, work point 1001's ERP001), only the columns the SRM reads; rows come from whoever tries a job.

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
