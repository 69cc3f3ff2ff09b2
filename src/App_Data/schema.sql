DROP DATABASE IF EXISTS LabDB;
CREATE DATABASE LabDB;
USE LabDB;
CREATE USER IF NOT EXISTS 'lab'@'%' IDENTIFIED BY 'lab';
GRANT ALL ON LabDB.* TO 'lab'@'%';

CREATE TABLE tbDeptMaster (DeptId INT AUTO_INCREMENT PRIMARY KEY, DeptNm VARCHAR(100), DeptDescription VARCHAR(200));
CREATE TABLE tbRoleMaster (RoleId INT AUTO_INCREMENT PRIMARY KEY, RoleNm VARCHAR(100), RoleDescription VARCHAR(200));
CREATE TABLE tbTestCategory (TestCatId INT AUTO_INCREMENT PRIMARY KEY, TestCatNm VARCHAR(100), TestCatDescription VARCHAR(200), Quantity INT);
CREATE TABLE tbUserMaster (UserId INT AUTO_INCREMENT PRIMARY KEY, UserNm VARCHAR(100), UserAddress VARCHAR(200), UserPhone VARCHAR(50),
    UserLoginID VARCHAR(50), UserLoginPass VARCHAR(100), RoleID INT, DeptID INT, TestCatID VARCHAR(200));
CREATE TABLE tbAuditData (AuditId INT AUTO_INCREMENT PRIMARY KEY, UserId INT, AuditDateTime VARCHAR(20), ActionCategory INT, RecordId INT,
    Operation VARCHAR(150), ActionComment INT, Status VARCHAR(50));

DELIMITER //
CREATE PROCEDURE sp_tbDeptMaster(flag INT, DeptId INT, DeptNm VARCHAR(100), DeptDescription VARCHAR(200),
    OUT ResultId VARCHAR(150), OUT OutParaID VARCHAR(150), OUT OutParaTable VARCHAR(150))
BEGIN
    IF flag = 2 THEN SELECT d.DeptId, d.DeptNm FROM tbDeptMaster d ORDER BY d.DeptNm; END IF;
END//
CREATE PROCEDURE sp_tbRoleMaster(flag INT, RoleId INT, RoleNm VARCHAR(100), RoleDescription VARCHAR(200),
    OUT ResultId VARCHAR(150), OUT OutParaID VARCHAR(150), OUT OutParaTable VARCHAR(150))
BEGIN
    IF flag = 2 THEN SELECT r.RoleId, r.RoleNm FROM tbRoleMaster r ORDER BY r.RoleNm; END IF;
END//
CREATE PROCEDURE sp_tbTestCategory(flag INT, TestCatId INT, TestCatNm VARCHAR(100), TestCatDescription VARCHAR(200), Quantity INT,
    OUT ResultId VARCHAR(150), OUT OutParaID VARCHAR(150), OUT OutParaTable VARCHAR(150))
BEGIN
    IF flag = 2 THEN SELECT t.TestCatId, t.TestCatNm FROM tbTestCategory t ORDER BY t.TestCatId; END IF;
END//
CREATE PROCEDURE sp_tbUserMaster(flag INT, UserId INT, UserNm VARCHAR(100), UserAddress VARCHAR(200), UserPhone VARCHAR(50),
    UserLoginID VARCHAR(50), UserLoginPass VARCHAR(100), RoleID INT, DeptID INT, TestCatID VARCHAR(200),
    OUT ResultId INT, OUT OutParaID VARCHAR(150), OUT OutParaTable VARCHAR(150))
BEGIN
    SET ResultId = 0;
    IF flag = 1 THEN
        IF EXISTS (SELECT 1 FROM tbUserMaster u WHERE u.UserLoginID = UserLoginID) THEN
            SET ResultId = 1;
        ELSE
            INSERT INTO tbUserMaster (UserNm, UserAddress, UserPhone, UserLoginID, UserLoginPass, RoleID, DeptID, TestCatID)
                VALUES (UserNm, UserAddress, UserPhone, UserLoginID, UserLoginPass, RoleID, DeptID, TestCatID);
            SET OutParaID = LAST_INSERT_ID(), OutParaTable = 'tbUserMaster';
        END IF;
    ELSEIF flag = 2 THEN
        SELECT u.UserId, u.UserNm, u.UserLoginID, u.UserPhone, r.RoleNm, d.DeptNm FROM tbUserMaster u
            LEFT JOIN tbRoleMaster r ON r.RoleId = u.RoleID LEFT JOIN tbDeptMaster d ON d.DeptId = u.DeptID ORDER BY u.UserId DESC;
    ELSEIF flag = 3 THEN
        SELECT u.UserNm, u.UserAddress, u.UserPhone, u.UserLoginID, u.UserLoginPass, u.DeptID, u.RoleID, u.TestCatID
            FROM tbUserMaster u WHERE u.UserId = UserId;
    ELSEIF flag = 4 THEN
        UPDATE tbUserMaster u SET u.UserNm = UserNm, u.UserAddress = UserAddress, u.UserPhone = UserPhone, u.UserLoginID = UserLoginID,
            u.UserLoginPass = UserLoginPass, u.RoleID = RoleID, u.DeptID = DeptID, u.TestCatID = TestCatID WHERE u.UserId = UserId;
        SET OutParaID = UserId, OutParaTable = 'tbUserMaster';
    ELSEIF flag = 5 THEN
        IF EXISTS (SELECT 1 FROM tbAuditData a WHERE a.UserId = UserId) THEN
            SET ResultId = 1;
        ELSE
            DELETE FROM tbUserMaster WHERE tbUserMaster.UserId = UserId;
            SET OutParaID = UserId, OutParaTable = 'tbUserMaster';
        END IF;
    END IF;
END//
CREATE PROCEDURE sp_tbAuditData(UserId INT, AuditDateTime VARCHAR(20), ActionCategory INT, RecordId INT, Operation VARCHAR(150),
    ActionComment INT, Status VARCHAR(50))
BEGIN
    INSERT INTO tbAuditData (UserId, AuditDateTime, ActionCategory, RecordId, Operation, ActionComment, Status)
        VALUES (UserId, AuditDateTime, ActionCategory, RecordId, Operation, ActionComment, Status);
END//
CREATE PROCEDURE sp_UserLogin(UserLoginID VARCHAR(50))
BEGIN
    SELECT u.UserId, r.RoleNm, u.UserLoginPass FROM tbUserMaster u JOIN tbRoleMaster r ON r.RoleId = u.RoleID
        WHERE u.UserLoginID = UserLoginID;
END//
DELIMITER ;

INSERT INTO tbDeptMaster (DeptNm, DeptDescription) VALUES ('Chemistry', 'Chemical analysis'), ('Microbiology', 'Microbial testing'), ('Quality', 'Quality assurance');
INSERT INTO tbRoleMaster (RoleNm, RoleDescription) VALUES ('Administrator', 'Manages users'), ('Testing Personnel', 'Runs tests'), ('Reviewer', 'Reviews results');
INSERT INTO tbTestCategory (TestCatNm, TestCatDescription, Quantity) VALUES ('Water', 'Water samples', 10), ('Food', 'Food samples', 10), ('Soil', 'Soil samples', 10);
INSERT INTO tbUserMaster (UserNm, UserAddress, UserPhone, UserLoginID, UserLoginPass, RoleID, DeptID, TestCatID)
    VALUES ('Administrator', 'Main laboratory', '555-0100', 'admin', 'm4pQuY4Kqz8BArIR5bIotQ==:RQFVFeiMR5061FDCypABXfW1nzwcGEGWtQJ0nEhXxjI=', 1, 3, '');
