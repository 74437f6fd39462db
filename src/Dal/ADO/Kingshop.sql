-- Kingshop 物流相关表 (KS2_Logistics 所用)
CREATE TABLE [Right] (
    UserNo VARCHAR(50) NOT NULL PRIMARY KEY,
    UserName NVARCHAR(50) NULL
);
CREATE TABLE KS2_Logistics (
    LogisticsID VARCHAR(50) NOT NULL PRIMARY KEY,
    LogisticsName NVARCHAR(100) NULL,
    Contact NVARCHAR(50) NULL,
    Phone VARCHAR(50) NULL,
    Fax VARCHAR(50) NULL,
    WebSite VARCHAR(200) NULL,
    Materials NVARCHAR(200) NULL,
    Printer NVARCHAR(100) NULL,
    CpCode VARCHAR(50) NULL,
    ExpressType VARCHAR(50) NULL,
    JDCpCode VARCHAR(50) NULL,
    JDExpressType VARCHAR(50) NULL,
    JDSFType VARCHAR(50) NULL,
    [System] VARCHAR(50) NULL,
    ShutOut BIT NULL,
    Operator VARCHAR(50) NULL,
    InPut_Date DATETIME NULL,
    Modi_Operator VARCHAR(50) NULL,
    Modi_OperatorTime DATETIME NULL,
    ProductCode VARCHAR(50) NULL,
    ProductCodeBelongLogisticsID VARCHAR(50) NULL
);
CREATE TABLE KS2_LogisticsAdd (
    LogisticsID VARCHAR(50) NOT NULL,
    PlatformID INT NOT NULL,
    PlatformCode VARCHAR(50) NULL,
    [System] VARCHAR(50) NULL,
    PRIMARY KEY (LogisticsID, PlatformID)
);
CREATE TABLE KS2_LogisticsProductCode (
    LogisticsID VARCHAR(50) NOT NULL,
    ProductCode VARCHAR(50) NOT NULL,
    Description NVARCHAR(200) NULL,
    ShutOut BIT NULL,
    PRIMARY KEY (LogisticsID, ProductCode)
);
CREATE TABLE KS2_ExpressEBillType (
    [ID] INT NOT NULL PRIMARY KEY,
    EExpressType NVARCHAR(50) NULL
);
CREATE TABLE KS2_LogisticsEExpressAdd (
    LogisticsID VARCHAR(50) NOT NULL,
    EExpressType INT NOT NULL,
    CpCode VARCHAR(50) NULL,
    ExpressType VARCHAR(50) NULL,
    TemplateType INT NULL,
    UseLocalDeliveryAddress BIT NULL,
    PRIMARY KEY (LogisticsID, EExpressType)
);
CREATE TABLE KS2_ExpressEBillTemplate (
    CpCode VARCHAR(50) NOT NULL,
    EExpressType INT NOT NULL,
    TemplateType INT NOT NULL,
    PRIMARY KEY (CpCode, EExpressType, TemplateType)
);
CREATE TABLE KS2_BaseData (
    ModuleName VARCHAR(50) NOT NULL,
    Code INT NOT NULL,
    [Name] NVARCHAR(100) NULL,
    PRIMARY KEY (ModuleName, Code)
);
CREATE TABLE KS2_ExpressType (
    ExpressType VARCHAR(50) NOT NULL PRIMARY KEY,
    ExpressTypeName NVARCHAR(100) NULL
);
CREATE TABLE KS2_RetailOrder (
    EOrderID VARCHAR(50) NOT NULL PRIMARY KEY,
    ExpressNo VARCHAR(50) NULL
);
CREATE TABLE KS2_Logistics_Default (
    LogisticsID VARCHAR(50) NOT NULL PRIMARY KEY,
    LogisticsName NVARCHAR(100) NULL
);
CREATE TABLE KS2_LogisticsEExpressAdd_Default (
    LogisticsID VARCHAR(50) NOT NULL,
    EExpressType INT NOT NULL,
    CpCode VARCHAR(50) NULL,
    PRIMARY KEY (LogisticsID, EExpressType)
);
CREATE TABLE KS2_LogisticsServiceSetting (
    CpCode VARCHAR(50) NULL,
    Service_code VARCHAR(50) NULL,
    Attribute_code VARCHAR(50) NULL,
    Attribute_value NVARCHAR(200) NULL,
    Attribute_name NVARCHAR(100) NULL
);
