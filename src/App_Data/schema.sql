CREATE TABLE T_Administrators
(
    ID int identity(1,1) PRIMARY KEY,
    LoginName nvarchar(50) NOT NULL UNIQUE,
    Password nvarchar(32) NOT NULL,
    Email nvarchar(100),
    Status nvarchar(20) NOT NULL DEFAULT 'ACTIVE'
);

CREATE TABLE T_Role
(
    RoleID int identity(1,1) PRIMARY KEY,
    RoleName nvarchar(50) NOT NULL
);

CREATE TABLE T_UserRole
(
    UserID int NOT NULL,
    RoleID int NOT NULL,
    CreateTime datetime NOT NULL,
    Operator nvarchar(50)
);

INSERT INTO T_Role(RoleName) VALUES (N'系统管理员');
INSERT INTO T_Role(RoleName) VALUES (N'项目管理员');
INSERT INTO T_Role(RoleName) VALUES (N'编辑');

-- 初始管理员 admin，密码 admin123（MD5）
INSERT INTO T_Administrators(LoginName, Password, Email) VALUES (N'admin', '0192023a7bbd73250516f069df18b500', N'admin@quasalia.com');
