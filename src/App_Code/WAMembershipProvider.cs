/*
 * Backs ASP.NET membership with an administrators table in SQL Server, using the
 * WAConnectionString connection that Initialize loads, so Initialize must run before any data
 * call. CreateUser, ValidateUser and ChangePassword hash passwords through one shared
 * MD5Encryptor, so stored and compared values come from the same routine. The implemented
 * operations log database errors and turn them into false, null or ProviderError instead of
 * rethrowing. Many optional members throw NotImplementedException, so configuration and callers
 * must not rely on them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.ApplicationBlocks.Data;

using System.Web.Security;

using QuasaLia.WACommon.Security;
using QuasaLia.WACommon.Log;
using QuasaLia.WADAL.Management;

public class WAMembershipProvider : MembershipProvider
{
    /// <summary>
    /// Empty until Initialize reads the configured connection string. The query methods other than
    /// GetUser use this value.
    /// </summary>
    private string _connectionString = string.Empty;
    /// <summary>
    /// Shared by every password path so a password hashed on create matches the hash computed on
    /// validate or change.
    /// </summary>
    private MD5Encryptor md5Encryptor = new MD5Encryptor();
    /// <summary>
    /// Defaults to QuasaLia until a caller sets ApplicationName. Nothing else in this class reads
    /// it.
    /// </summary>
    private string _applicationName = "QuasaLia";

    public override void Initialize(string name, NameValueCollection config)
    {
        // Base setup runs first so the configured name and description are applied. A missing
        // WAConnectionString entry makes the indexer return null and the next property access
        // throw.
        base.Initialize(name, config);
        _connectionString = ConfigurationManager.ConnectionStrings["WAConnectionString"].ConnectionString;
    }

    public override string Name
    {
        get
        {
            // Fixed regardless of the name given to Initialize. Every MembershipUser built here
            // carries this provider name.
            return "WAMembershipProvider";
        }
    }

    public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
    {

        try
        {
            // The returned object is built before the insert: providerUserKey as passed, no
            // password question, approved, not locked out, and all five dates set to now.
            MembershipUser user = new MembershipUser(this.Name, username, providerUserKey, email, null, null, true, false,
                DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now);
            SqlParameter[] parameters = new SqlParameter[3];
            parameters[0] = new SqlParameter("@UserName", username);
            parameters[1] = new SqlParameter("@Password", md5Encryptor.MD5HashFromString(password));
            parameters[2] = new SqlParameter("@Email", email);
            // Only login name, hash and email are written. ValidateUser also requires STATUS to be
            // 'ACTIVE', a column this insert leaves to the table.
            string cmdText = "insert into t_administrators(loginname,password,email) output inserted.loginname values (@UserName,@Password,@Email)";
            int result = SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, cmdText, parameters);
            // Status follows the count the helper reports: one or more gives Success, otherwise
            // ProviderError.
            if (result >= 1)
            {
                status = MembershipCreateStatus.Success;
            }
            else
            {
                status = MembershipCreateStatus.ProviderError;
            }
            return user;
        }
        catch (Exception ex)
        {
            // On any exception the error is logged, status becomes ProviderError and null is
            // returned.
            Logger.WriteErrorLog(ex);
            status = MembershipCreateStatus.ProviderError;
            return null;
        }
    }

    public override bool DeleteUser(string username, bool deleteAllRelatedData)
    {
        try
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@UserName", username);
            // Every row with this login name is removed. Returns true when at least one row went,
            // false when none matched or the command failed.
            string cmdText = "delete from T_Administrators where LoginName=@UserName";
            int result = SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, cmdText, parameters);
            if (result >= 1)
            {
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            return false;
        }
    }

    public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {
        try
        {
            string scalarText = "select count(*) from T_Administrators";
            // The total comes from a separate count query, parsed from the scalar's string form.
            totalRecords = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, scalarText).ToString());
            MembershipUserCollection users = new MembershipUserCollection();
            string cmdText = "select * from T_Administrators";
            using (SqlDataReader reader = SqlHelper.ExecuteReader(_connectionString, CommandType.Text, cmdText))
            {
                while (reader.Read())
                {
                    // LoginName serves as both user name and provider key. A NULL Email makes
                    // GetString throw, which lands in the catch and yields null.
                    MembershipUser user = new MembershipUser(this.Name, reader.GetString(reader.GetOrdinal("LoginName")), reader.GetString(reader.GetOrdinal("LoginName")),
                        reader.GetString(reader.GetOrdinal("Email")), null, null, true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now);
                    users.Add(user);
                }
            }
            return users;
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            // On failure callers get a zero total and a null collection, not an empty one.
            totalRecords = 0;
            return null;
        }
    }

    public override bool ValidateUser(string username, string password)
    {
        try
        {
            SqlParameter[] parm = new SqlParameter[2];
            parm[0] = new SqlParameter("@LoginName", username);
            parm[1] = new SqlParameter("@Password", md5Encryptor.MD5HashFromString(password));
            // A row matches only when login, MD5 hash and ACTIVE status all agree. A wrong
            // password, unknown login or inactive account all give false.
            string strSql = "SELECT 1 FROM T_Administrators WHERE LoginName=@LoginName AND Password=@Password AND STATUS='ACTIVE'";
            DataSet ds = SqlHelper.ExecuteDataset(_connectionString, CommandType.Text, strSql, parm);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            return false;
        }
    }

    public override string ApplicationName
    {
        get
        {
            return _applicationName;
        }
        set
        {
            _applicationName = value;
        }
    }

    public override bool ChangePassword(string username, string oldPassword, string newPassword)
    {
        try
        {
            // The old password is checked through ValidateUser first, so inactive accounts and
            // wrong old passwords return false before any update.
            if (ValidateUser(username, oldPassword))
            {
                SqlParameter[] parm = new SqlParameter[2];
                parm[0] = new SqlParameter("@LoginName", username);
                parm[1] = new SqlParameter("@Password", md5Encryptor.MD5HashFromString(newPassword));
                string cmd = "UPDATE T_Administrators SET [Password]=@Password WHERE LoginName=@LoginName";
                // True is returned after the update without inspecting the affected row count.
                SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, cmd, parm);
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            return false;
        }
    }

    public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
    {
        throw new NotImplementedException();
    }

    public override bool EnablePasswordReset
    {
        get { throw new NotImplementedException(); }
    }

    public override bool EnablePasswordRetrieval
    {
        get { throw new NotImplementedException(); }
    }

    public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
        throw new NotImplementedException();
    }

    public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
        throw new NotImplementedException();
    }

    public override int GetNumberOfUsersOnline()
    {
        throw new NotImplementedException();
    }

    public override string GetPassword(string username, string answer)
    {
        throw new NotImplementedException();
    }

    public override MembershipUser GetUser(string username, bool userIsOnline)
    {
        try
        {
            MembershipUser user = null;
            Administrators dal = new Administrators();
            // Single quotes are doubled before the name goes into the filter text, so ab'c becomes
            // LoginName='ab''c'. A null name becomes an empty string.
            List<QuasaLia.WAModel.Management.Administrators> list = dal.GetModelList("LoginName='" + (username ?? string.Empty).Replace("'", "''") + "'");
            // Only an exact single match yields a user; zero or several matches return null.
            if (list.Count == 1)
            {
                QuasaLia.WAModel.Management.Administrators model = list[0];
                user = new MembershipUser(Name, model.LoginName, model.LoginName, model.Email,
                    "", "", true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now);
            }
            return user;
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            return null;
        }
    }

    public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
    {
        throw new NotImplementedException();
    }

    public override string GetUserNameByEmail(string email)
    {
        throw new NotImplementedException();
    }

    public override int MaxInvalidPasswordAttempts
    {
        get { throw new NotImplementedException(); }
    }

    public override int MinRequiredNonAlphanumericCharacters
    {
        get { throw new NotImplementedException(); }
    }

    public override int MinRequiredPasswordLength
    {
        get { throw new NotImplementedException(); }
    }

    public override int PasswordAttemptWindow
    {
        get { throw new NotImplementedException(); }
    }

    public override MembershipPasswordFormat PasswordFormat
    {
        get { throw new NotImplementedException(); }
    }

    public override string PasswordStrengthRegularExpression
    {
        get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// The only configuration property here that answers instead of throwing. It reports that no
    /// question and answer are required.
    /// </summary>
    public override bool RequiresQuestionAndAnswer
    {
        get { return false; }
    }

    public override bool RequiresUniqueEmail
    {
        get { throw new NotImplementedException(); }
    }

    public override string ResetPassword(string username, string answer)
    {
        throw new NotImplementedException();
    }

    public override bool UnlockUser(string userName)
    {
        throw new NotImplementedException();
    }

    public override void UpdateUser(MembershipUser user)
    {
        throw new NotImplementedException();
    }
}
