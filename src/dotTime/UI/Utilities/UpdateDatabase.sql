IF OBJECT_ID(N'tb_Settings') IS NULL CREATE TABLE tb_Settings (SyncComplete int NOT NULL, SyncRunning int NOT NULL, EnterpriseSecurity int NOT NULL);
IF OBJECT_ID(N'tb_License') IS NULL CREATE TABLE tb_License (ComputerName nvarchar(100) NOT NULL, InUseSince datetime NOT NULL);
IF OBJECT_ID(N'tb_Company') IS NULL CREATE TABLE tb_Company (Name nvarchar(100) NOT NULL);
IF OBJECT_ID(N'tb_Employee') IS NULL CREATE TABLE tb_Employee (EmployeeID nvarchar(36) NOT NULL PRIMARY KEY, FirstName nvarchar(50) NOT NULL, LastName nvarchar(50) NOT NULL);
IF OBJECT_ID(N'tb_SecurityUser') IS NULL CREATE TABLE tb_SecurityUser (EmployeeID nvarchar(36) NOT NULL, LoginName nvarchar(50) NOT NULL, Password nvarchar(50) NOT NULL);
IF OBJECT_ID(N'tb_SecurityUserRole') IS NULL CREATE TABLE tb_SecurityUserRole (EmployeeID nvarchar(36) NOT NULL, ApplicationID nvarchar(36) NOT NULL, RoleID nvarchar(36) NOT NULL);
IF OBJECT_ID(N'tb_SecurityRolePermission') IS NULL CREATE TABLE tb_SecurityRolePermission (ApplicationID nvarchar(36) NOT NULL, RoleID nvarchar(36) NOT NULL, Permission nvarchar(50) NOT NULL);
INSERT INTO tb_Settings (SyncComplete, SyncRunning, EnterpriseSecurity) SELECT 0, 0, 0 WHERE NOT EXISTS (SELECT * FROM tb_Settings);
