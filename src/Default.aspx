<%@ Page Language="C#" %>

<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        pnlLogin.Visible = !Request.IsAuthenticated;
        pnlAdmin.Visible = Request.IsAuthenticated;
        if (Request.IsAuthenticated && !IsPostBack)
        {
            BindAdministrators();
        }
    }

    private void BindAdministrators()
    {
        MembershipUserCollection users = Membership.GetAllUsers();
        rptAdministrators.DataSource = users;
        rptAdministrators.DataBind();
        ddlUsers.DataSource = users;
        ddlUsers.DataBind();
        ddlRoles.DataSource = Roles.GetAllRoles();
        ddlRoles.DataBind();
    }

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        if (Membership.ValidateUser(txtLoginName.Text, txtPassword.Text))
        {
            FormsAuthentication.RedirectFromLoginPage(txtLoginName.Text, false);
        }
        else
        {
            lblMessage.Text = "用户名或密码错误";
        }
    }

    protected void btnLogout_Click(object sender, EventArgs e)
    {
        FormsAuthentication.SignOut();
        Response.Redirect(Request.Path);
    }

    protected void btnCreate_Click(object sender, EventArgs e)
    {
        MembershipCreateStatus status;
        Membership.CreateUser(txtNewLoginName.Text, txtNewPassword.Text, txtEmail.Text, null, null, true, null, out status);
        lblMessage.Text = "创建管理员：" + status;
        BindAdministrators();
    }

    protected void btnDelete_Click(object sender, EventArgs e)
    {
        Membership.DeleteUser(ddlUsers.SelectedValue);
        BindAdministrators();
    }

    protected void btnGrant_Click(object sender, EventArgs e)
    {
        Roles.AddUsersToRoles(new string[] { ddlUsers.SelectedValue }, new string[] { ddlRoles.SelectedValue });
        BindAdministrators();
    }

    protected void btnRevoke_Click(object sender, EventArgs e)
    {
        Roles.RemoveUsersFromRoles(new string[] { ddlUsers.SelectedValue }, new string[] { ddlRoles.SelectedValue });
        BindAdministrators();
    }

    protected void btnChangePassword_Click(object sender, EventArgs e)
    {
        lblMessage.Text = Membership.GetUser().ChangePassword(txtOldPassword.Text, txtNewOwnPassword.Text) ? "密码已修改" : "原密码错误";
    }
</script>

<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>管理员</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Label ID="lblMessage" runat="server" EnableViewState="false" /></p>
        <asp:Panel ID="pnlLogin" runat="server">
            用户名 <asp:TextBox ID="txtLoginName" runat="server" />
            密码 <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
            <asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlAdmin" runat="server">
            <asp:Repeater ID="rptAdministrators" runat="server">
                <HeaderTemplate><table><tr><th>用户名</th><th>邮箱</th><th>角色</th></tr></HeaderTemplate>
                <ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Eval("UserName")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Email")) %></td><td><%# string.Join(",", Roles.GetRolesForUser((string)Eval("UserName"))) %></td></tr></ItemTemplate>
                <FooterTemplate></table></FooterTemplate>
            </asp:Repeater>
            <p>
                <asp:DropDownList ID="ddlUsers" runat="server" DataTextField="UserName" />
                <asp:DropDownList ID="ddlRoles" runat="server" />
                <asp:Button ID="btnGrant" runat="server" Text="授予角色" OnClick="btnGrant_Click" />
                <asp:Button ID="btnRevoke" runat="server" Text="撤销角色" OnClick="btnRevoke_Click" />
                <asp:Button ID="btnDelete" runat="server" Text="删除管理员" OnClick="btnDelete_Click" />
            </p>
            <p>
                用户名 <asp:TextBox ID="txtNewLoginName" runat="server" />
                密码 <asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" />
                邮箱 <asp:TextBox ID="txtEmail" runat="server" />
                <asp:Button ID="btnCreate" runat="server" Text="创建管理员" OnClick="btnCreate_Click" />
            </p>
            <p>
                原密码 <asp:TextBox ID="txtOldPassword" runat="server" TextMode="Password" />
                新密码 <asp:TextBox ID="txtNewOwnPassword" runat="server" TextMode="Password" />
                <asp:Button ID="btnChangePassword" runat="server" Text="修改密码" OnClick="btnChangePassword_Click" />
                <asp:Button ID="btnLogout" runat="server" Text="退出" OnClick="btnLogout_Click" />
            </p>
        </asp:Panel>
    </form>
</body>
</html>
