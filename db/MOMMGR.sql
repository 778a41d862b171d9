-- MOMMGR: the tables of the MOM servers registry (T-SQL; statements end with ';' so the stand-in in stubs/ runs it too)
CREATE TABLE MOMSrvReg (
	ID int IDENTITY(1,1) PRIMARY KEY,
	MOMEntityName nvarchar(255) NOT NULL UNIQUE,
	PubKey nvarchar(4000) NULL,
	ExtendInfos nvarchar(4000) NULL,
	Description nvarchar(1000) NULL
);
CREATE TABLE MOMClusterSrvReg (
	ID int IDENTITY(1,1) PRIMARY KEY,
	ServerName nvarchar(255) NOT NULL UNIQUE,
	Address nvarchar(255) NOT NULL,
	MOMEntityID int NOT NULL REFERENCES MOMSrvReg(ID),
	PrimaryServer bit NOT NULL,
	ExtendInfos nvarchar(4000) NULL,
	Description nvarchar(1000) NULL
);
