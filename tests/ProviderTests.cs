using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Microsoft.ApplicationBlocks.Data;
using QuasaLia.WAModel.ViewModels;
using Xunit;

public class ProviderTests
{
    /// <summary>
    /// Runs action inside a fake request at virtual path /QuasaLia whose user is loginName, and
    /// clears HttpContext.Current in finally so later facts run without a request even if action
    /// throws.
    /// </summary>
    private static void InRequest(string loginName, Action action)
    {
        // As in the host, the providers are configured before the request, and the request ends after it.
        Assert.NotNull(Membership.Provider);
        Assert.NotNull(Roles.Provider);
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/QuasaLia", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", "", new StringWriter()));
        HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(loginName), new string[0]);
        try
        {
            action();
        }
        finally
        {
            HttpContext.Current = null;
        }
    }

    private static MembershipCreateStatus Create(string loginName)
    {
        MembershipCreateStatus status;
        // Every user made here gets password pwd1, an email built from its login name, no question
        // or answer, and is approved; later facts rely on pwd1.
        Membership.CreateUser(loginName, "pwd1", loginName + "@quasalia.com", null, null, true, null, out status);
        return status;
    }

    [Fact]
    public void PictureUrlPutsResolutionBeforeExtension()
    {
        // The suffix _200 goes before the file's own extension, so the dot in folder a.b is left
        // alone; a name with no extension throws.
        Assert.Equal("../uploads/a.b/p_200.jpg", Utility.GetPictureUrl("../uploads/a.b/p.jpg", "200"));
        Assert.Throws<ArgumentException>(() => Utility.GetPictureUrl("photo", "200"));
    }

    [Fact]
    public void ProjectPhotoPath()
    {
        ProjectViewModel project = new ProjectViewModel { CreationCode = "C01", CategoryId = 3, ProjectUserId = 7 };
        // The expected name is CreationCode, CategoryId and ProjectUserId run together, then the
        // suffix: C01 + 3 + 7 + _s gives C0137_s.jpg.
        Assert.Equal("../Project/ProjectPics/C0137_s.jpg", Utility.GetProjectPhoto(project, "_s"));
    }

    [Fact]
    public void RootPicturePathStartsAtApplicationPath()
    {
        string path = null;
        // Runs in a request so the application path /QuasaLia is known; only the start and the
        // uploads tail of the result are checked.
        InRequest("admin", () => path = Utility.GetRootPicturePath("../uploads/photos/p.jpg", "200"));
        Assert.StartsWith("/QuasaLia/", path);
        Assert.EndsWith("/uploads/photos/p_200.jpg", path);
    }

    [Fact]
    public void CreateUserRefusesSecondWithSameName()
    {
        Assert.Equal(MembershipCreateStatus.Success, Create("create1"));
        // A second create under the same name must report a status other than Success.
        Assert.NotEqual(MembershipCreateStatus.Success, Create("create1"));
    }

    [Fact]
    public void ValidateUserChecksPassword()
    {
        Assert.True(Membership.ValidateUser("admin", "admin123"));
        Assert.False(Membership.ValidateUser("admin", "admin124"));
    }

    [Fact]
    public void ChangePasswordNeedsOldPassword()
    {
        Create("change1");
        MembershipUser user = Membership.GetUser("change1");
        // A wrong old password must leave pwd1 working; after a correct change only the new
        // password validates.
        Assert.False(user.ChangePassword("wrong", "pwd2"));
        Assert.True(Membership.ValidateUser("change1", "pwd1"));
        Assert.True(user.ChangePassword("pwd1", "pwd2"));
        Assert.True(Membership.ValidateUser("change1", "pwd2"));
        Assert.False(Membership.ValidateUser("change1", "pwd1"));
    }

    [Fact]
    public void GetUserGivesEmailOrNull()
    {
        // The apostrophe checks that such a name is stored and found again; an unknown name gives
        // null, not an exception.
        Create("o'get1");
        Assert.Equal("o'get1@quasalia.com", Membership.GetUser("o'get1").Email);
        Assert.Null(Membership.GetUser("nobody"));
    }

    [Fact]
    public void GetAllUsersListsAdministrators()
    {
        Create("all1");
        MembershipUserCollection users = Membership.GetAllUsers();
        // The collection is indexed by login name.
        Assert.Equal("admin@quasalia.com", users["admin"].Email);
        Assert.NotNull(users["all1"]);
    }

    [Fact]
    public void DeleteUserRemovesAdministrator()
    {
        Create("delete1");
        // The role gives the user role rows before the delete; deleting the same user a second
        // time returns false.
        InRequest("admin", () => Roles.AddUsersToRoles(new[] { "delete1" }, new[] { "编辑" }));
        Assert.True(Membership.DeleteUser("delete1"));
        Assert.Null(Membership.GetUser("delete1"));
        Assert.False(Membership.DeleteUser("delete1"));
        // A user created after the delete must start with no roles.
        Create("delete2");
        Assert.Empty(Roles.GetRolesForUser("delete2"));
    }

    [Fact]
    public void GetAllRolesGivesSeededRoles()
    {
        // The comparison is order-sensitive: exactly these three roles, in this order.
        Assert.Equal(new[] { "系统管理员", "项目管理员", "编辑" }, Roles.GetAllRoles());
    }

    [Fact]
    public void AddUsersToRolesRecordsOperator()
    {
        Create("role1");
        // The T_UserRole row's Operator must then hold admin, the login name of the request's
        // user.
        InRequest("admin", () => Roles.AddUsersToRoles(new[] { "role1" }, new[] { "编辑", "项目管理员" }));
        Assert.Equal(new[] { "编辑", "项目管理员" }, Roles.GetRolesForUser("role1"));
        string sql = "select Operator from T_UserRole ur join T_Administrators u on u.ID=ur.UserID where u.LoginName=@LoginName";
        Assert.Equal("admin", SqlHelper.ExecuteScalar(ConfigurationManager.ConnectionStrings["WAConnectionString"].ConnectionString, CommandType.Text, sql, new SqlParameter("@LoginName", "role1")));
        // Adding a user that does not exist must throw.
        InRequest("admin", () => Assert.ThrowsAny<Exception>(() => Roles.AddUsersToRoles(new[] { "nobody" }, new[] { "编辑" })));
    }

    [Fact]
    public void RemoveUsersFromRolesRevokesRole()
    {
        Create("role2");
        InRequest("admin", () => Roles.AddUsersToRoles(new[] { "role2" }, new[] { "编辑", "项目管理员" }));
        // Removal runs without a request; removing one role leaves the other, and an unknown role
        // name throws.
        Roles.RemoveUsersFromRoles(new[] { "role2" }, new[] { "编辑" });
        Assert.Equal(new[] { "项目管理员" }, Roles.GetRolesForUser("role2"));
        Assert.ThrowsAny<Exception>(() => Roles.RemoveUsersFromRoles(new[] { "role2" }, new[] { "nobody" }));
    }
}
