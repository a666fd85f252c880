-- AlviZo SRM schema (T-SQL for SQL Server), grouped by module, then the rows the program needs to start.

-- ===== 系统: 工作点、用户、数据字典 =====
CREATE TABLE Sys_WorkPoint (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    WorkPointCode NVARCHAR(50) NOT NULL,
    WorkPointName NVARCHAR(100) NULL,
    F_EnabledMark BIT NULL
)
GO
CREATE TABLE sys_SRM_User (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    F_Account NVARCHAR(50) NOT NULL,
    F_RealName NVARCHAR(50) NULL,
    F_Location NVARCHAR(50) NOT NULL,
    F_VenCode NVARCHAR(50) NULL,
    F_UserPassword NVARCHAR(100) NOT NULL,
    F_UserSecretkey NVARCHAR(50) NOT NULL,
    F_RoleId NVARCHAR(50) NULL,
    F_EnabledMark BIT NULL
)
GO
CREATE TABLE Sys_SRM_Role (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    F_FullName NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE Sys_SRM_Items (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    F_EnCode NVARCHAR(50) NOT NULL,
    F_FullName NVARCHAR(100) NULL
)
GO
CREATE TABLE Sys_SRM_ItemsDetail (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    F_ItemId NVARCHAR(50) NOT NULL,
    F_ItemCode NVARCHAR(50) NULL,
    F_ItemName NVARCHAR(100) NULL,
    F_EnabledMark NVARCHAR(10) NULL
)
GO

-- ===== 站内消息 =====
CREATE TABLE ICSSrmMessage (
    MESSAGEID NVARCHAR(50) NOT NULL PRIMARY KEY,
    MESSAGETITLE NVARCHAR(200) NOT NULL,
    MESSAGECONTENT NVARCHAR(2000) NULL,
    MUSER NVARCHAR(50) NULL,
    MTIME DATETIME NULL,
    WorkPoint NVARCHAR(50) NOT NULL
)
GO

-- ===== 通用报表 (SystemManage/CommonReport) =====
CREATE TABLE Sys_ReportMenu (
    MenuID NVARCHAR(50) NOT NULL PRIMARY KEY,
    MenuTag NVARCHAR(50) NOT NULL,
    MenuName NVARCHAR(100) NULL
)
GO
CREATE TABLE Sys_ReportDataBase (
    DbId NVARCHAR(50) NOT NULL PRIMARY KEY,
    DBName NVARCHAR(100) NOT NULL,
    DbDesc NVARCHAR(100) NULL
)
GO
CREATE TABLE Sys_ReportSource (
    SourceID NVARCHAR(50) NOT NULL PRIMARY KEY,
    MenuID NVARCHAR(50) NOT NULL,
    ReportName NVARCHAR(100) NULL,
    SysDataSourceFlag NVARCHAR(10) NULL,
    FormatSql NVARCHAR(MAX) NOT NULL,
    DbId NVARCHAR(50) NULL,
    DbParameters NVARCHAR(500) NULL,
    TempName NVARCHAR(100) NULL,
    XCol NVARCHAR(100) NULL,
    Mergercols NVARCHAR(500) NULL,
    footercols NVARCHAR(500) NULL,
    footerrow BIT NULL
)
GO
CREATE TABLE Sys_ReportCols (
    ColId NVARCHAR(50) NOT NULL PRIMARY KEY,
    SourceID NVARCHAR(50) NOT NULL,
    ColName NVARCHAR(100) NOT NULL,
    ColCaption NVARCHAR(100) NULL,
    ColWidth INT NULL,
    IsHidden BIT NULL,
    Sort INT NULL
)
GO
CREATE TABLE Sys_ReportGridFormat (
    ID NVARCHAR(50) NOT NULL PRIMARY KEY,
    ColId NVARCHAR(50) NOT NULL,
    FormatType NVARCHAR(50) NULL,
    FormatValue NVARCHAR(200) NULL
)
GO
CREATE TABLE Sys_ReportCondition (
    ID NVARCHAR(50) NOT NULL PRIMARY KEY,
    SourceID NVARCHAR(50) NOT NULL,
    ColName NVARCHAR(100) NOT NULL,
    Caption NVARCHAR(100) NULL,
    Operator NVARCHAR(20) NULL,
    DefaultValue NVARCHAR(200) NULL,
    Sort INT NULL
)
GO
CREATE TABLE Sys_ReportColsVisible (
    ID NVARCHAR(50) NOT NULL PRIMARY KEY,
    MenuID NVARCHAR(50) NOT NULL,
    ColName NVARCHAR(100) NOT NULL,
    RoleID NVARCHAR(50) NULL,
    IsCommon BIT NULL
)
GO

-- ===== 产品管理 (ProductManage) =====
CREATE TABLE Sys_Customer (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    F_CusCode NVARCHAR(50) NOT NULL,
    F_CusName NVARCHAR(100) NULL
)
GO
CREATE TABLE ICSDiscountRate (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    CusCode NVARCHAR(50) NULL,
    StartValue DECIMAL(18, 2) NULL,
    EndValue DECIMAL(18, 2) NULL,
    WHType NVARCHAR(20) NULL,
    Discount DECIMAL(18, 4) NULL
)
GO
CREATE TABLE ICSProduct (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    ProductSN NVARCHAR(50) NOT NULL,
    ProductName NVARCHAR(100) NULL,
    Spec NVARCHAR(100) NULL,
    Amount DECIMAL(18, 2) NULL,
    InvQty DECIMAL(18, 4) NULL,
    IsLock BIT NULL,
    F_Location NVARCHAR(50) NULL,
    F_CreatorTime DATETIME NULL
)
GO
CREATE TABLE ICSProductPreSell (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    PreSellNo NVARCHAR(50) NOT NULL,
    CustomerId NVARCHAR(50) NULL,
    CustomerName NVARCHAR(100) NULL,
    IsConfirm BIT NULL,
    ConfirmUserId NVARCHAR(50) NULL,
    ConfirmTime DATETIME NULL,
    F_CreatorUserId NVARCHAR(50) NULL,
    F_CreatorTime DATETIME NULL,
    F_Location NVARCHAR(50) NULL
)
GO
CREATE TABLE ICSProductPreSellDetail (
    F_Id NVARCHAR(50) NOT NULL PRIMARY KEY,
    PreSell_Id NVARCHAR(50) NOT NULL,
    Product_Id NVARCHAR(50) NULL,
    Product_SN NVARCHAR(50) NULL,
    PreSellTime DATETIME NULL,
    Status INT NULL,
    F_CreatorUserId NVARCHAR(50) NULL,
    F_CreatorTime DATETIME NULL
)
GO

-- ===== 初始数据 =====
INSERT INTO Sys_WorkPoint (F_Id, WorkPointCode, WorkPointName, F_EnabledMark) VALUES ('wp-1001', '1001', N'总厂', 1)
GO
-- 登录: admin / admin123 (内部用户), V001 / vendor123 (供应商 V001 的用户); 密码存 SHA-256(密钥 + 密码).
INSERT INTO Sys_SRM_Role (F_Id, F_FullName) VALUES ('role-admin', N'系统管理员')
GO
INSERT INTO Sys_SRM_Role (F_Id, F_FullName) VALUES ('role-buyer', N'采购员')
GO
INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_VenCode, F_UserPassword, F_UserSecretkey, F_RoleId, F_EnabledMark)
VALUES ('user-admin', 'admin', N'管理员', '1001', NULL, '1d5294d2642580235c411d40646158c6a98e6af8de0a220909f405720a829569', 'a1f3c2d4', 'role-admin', 1)
GO
INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_VenCode, F_UserPassword, F_UserSecretkey, F_EnabledMark)
VALUES ('user-v001', 'V001', N'供应商V001', '1001', 'V001', 'f7059eae02ef4f5fe0b45694168be693517a254a0d2c1891180615afb79c3d2c', 'b7e9d1c0', 1)
GO
-- ERP001: 各工作点对应的 U8 数据库名
INSERT INTO Sys_SRM_Items (F_Id, F_EnCode, F_FullName) VALUES ('item-erp001', 'ERP001', N'U8 数据库')
GO
INSERT INTO Sys_SRM_ItemsDetail (F_Id, F_ItemId, F_ItemCode, F_ItemName, F_EnabledMark) VALUES ('item-erp001-1001', 'item-erp001', '1001', 'UFDATA_001', '1')
GO
-- 通用报表: 系统库, 以及一个可配置的报表菜单
INSERT INTO Sys_ReportDataBase (DbId, DBName, DbDesc) VALUES ('db-srm', 'AlviZo', N'SRM 系统库')
GO
INSERT INTO Sys_ReportMenu (MenuID, MenuTag, MenuName) VALUES ('menu-report1', 'Report1', N'自定义报表1')
GO
-- 产品管理: 客户, 以及预售单有效天数(ExpiredDays)
INSERT INTO Sys_Customer (F_Id, F_CusCode, F_CusName) VALUES ('cus-c001', 'C001', N'华东珠宝')
GO
INSERT INTO Sys_Customer (F_Id, F_CusCode, F_CusName) VALUES ('cus-c002', 'C002', N'南方钻石')
GO
INSERT INTO Sys_SRM_Items (F_Id, F_EnCode, F_FullName) VALUES ('item-expireddays', 'ExpiredDays', N'预售单有效天数')
GO
INSERT INTO Sys_SRM_ItemsDetail (F_Id, F_ItemId, F_ItemCode, F_ItemName, F_EnabledMark) VALUES ('item-expireddays-1001', 'item-expireddays', '1001', '7', '1')
GO
