-- Database of GenericPrincipalApp (SQL Server): users, their roles, and the two procedures
-- that WebForm1 calls at sign-on.
CREATE TABLE Users (
	UserID bigint IDENTITY(1,1) PRIMARY KEY,
	UserName nvarchar(50) NOT NULL UNIQUE,
	Password nvarchar(50) NOT NULL
)
GO
CREATE TABLE UserRoles (
	UserID bigint NOT NULL REFERENCES Users (UserID),
	RoleName nvarchar(50) NOT NULL,
	PRIMARY KEY (UserID, RoleName)
)
GO
-- Sets @UserID to the id of the user whose name and password match, else -1.
CREATE PROCEDURE CheckLogin
	@UserName nvarchar(50),
	@Password nvarchar(50),
	@UserID bigint OUTPUT
AS
	SELECT @UserID = ISNULL((SELECT UserID FROM Users
		WHERE UserName = @UserName AND Password = @Password), -1)
GO
-- One row per role of the user whose name and password match, in a column RoleName.
CREATE PROCEDURE GetRoles
	@UserName nvarchar(50),
	@Password nvarchar(50)
AS
	SELECT UserRoles.RoleName FROM UserRoles
		INNER JOIN Users ON Users.UserID = UserRoles.UserID
		WHERE Users.UserName = @UserName AND Users.Password = @Password
GO
