/*
 * Stores administrator roles in SQL Server: T_Role holds role names and T_UserRole links
 * administrator IDs to role IDs, through the connection string Initialize loads. AddUsersToRoles
 * and RemoveUsersFromRoles look up each ID with its own query, concatenate one statement per
 * user–role pair and run the batch in one call, logging and rethrowing failures. GetAllRoles and
 * GetRolesForUser read names and return an empty array on error. The other role members do nothing
 * or return fixed values without touching the database.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;

using QuasaLia.WACommon.Log;

public class WARoleProvider : RoleProvider
{
    private string _connectionString = string.Empty;
    private string _applicationName = "QuasaLia";

    public override string Name
    {
        get
        {
            return "WARoleProvider";
        }
    }

    public override void Initialize(string name, NameValueCollection config)
    {
        base.Initialize(name, config);
        _connectionString = ConfigurationManager.ConnectionStrings["WAConnectionString"].ConnectionString;
    }

    public override void AddUsersToRoles(string[] usernames, string[] roleNames)
    {
        try
        {
            // Collects one statement per user–role pair so the whole batch runs in a single call
            // after all lookups succeed.
            string sql = string.Empty;
            foreach (string loginName in usernames)
            {
                string userIdSql = "select ID from [T_Administrators] where LoginName=@LoginName";
                // An unknown login makes ExecuteScalar return null and ToString throw. The catch
                // logs and rethrows, and nothing is inserted because the batch has not run yet.
                int uid = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, userIdSql, new SqlParameter("@LoginName", loginName)).ToString());
                foreach (string roleName in roleNames)
                {
                    string roleIdSql = "select roleid from T_Role where RoleName=@RoleName";
                    int rid = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, roleIdSql, new SqlParameter("@RoleName", roleName)).ToString());
                    // IDs are parsed integers, so only numbers enter the text. For user 3 and role
                    // 5 this adds INSERT INTO [T_UserRole] VALUES(3,5,getdate(),@Operator);.
                    // Values follow the table's column order.
                    sql += "INSERT INTO [T_UserRole] VALUES(" + uid + "," + rid + ",getdate(),@Operator);";
                }
            }
            // The operator is the current request's user name, so this needs an HttpContext. One
            // parameter serves every statement in the batch.
            SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, sql, new SqlParameter("@Operator", HttpContext.Current.User.Identity.Name));
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog("给用户添加角色失败：" + ex);
            // Unlike the read methods, failures are logged and rethrown so callers see them.
            throw;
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

    public override void CreateRole(string roleName)
    {
    }

    public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
    {
        return false;
    }

    public override string[] FindUsersInRole(string roleName, string usernameToMatch)
    {
        return null;
    }

    public override string[] GetAllRoles()
    {
        try
        {
            string cmdText = "select * from T_Role";
            using (SqlDataReader reader = SqlHelper.ExecuteReader(_connectionString, CommandType.Text, cmdText))
            {
                string scalarText = "select count(*) from T_Role";
                // The array size comes from a separate count query run while the reader is open,
                // and names fill it in read order.
                int count = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, scalarText).ToString());
                string[] roleNames = new string[count];
                int i = 0;
                while (reader.Read())
                {
                    roleNames[i] = reader.GetString(reader.GetOrdinal("RoleName"));
                    i++;
                }
                return roleNames;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            // Errors yield an empty array rather than null.
            return new string[0];
        }
    }

    public override string[] GetRolesForUser(string loginName)
    {
        SqlDataReader reader = null;
        try
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@LoginName", loginName);
            // Joins through T_UserRole to get the role names for one login. A login with no roles
            // or no account returns an empty array.
            string strSql = @"select r.RoleName from T_Administrators u
	                join T_UserRole ur
		                on u.ID = ur.UserID
	                join T_Role r
		                on r.RoleID = ur.RoleID where u.LoginName=@LoginName";
            List<string> roles = new List<string>();
            // Reads the connection string from configuration directly rather than from the field
            // set in Initialize.
            reader = SqlHelper.ExecuteReader(ConfigurationManager.ConnectionStrings["WAConnectionString"].ConnectionString, CommandType.Text, strSql, parameters);
            while (reader.Read())
            {
                roles.Add(reader[0].ToString());
            }
            return roles.ToArray();
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog(ex);
            return new string[0];
        }
        finally
        {
            // The reader is closed in finally so it is closed on both success and error paths.
            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
            }
        }
    }

    public override string[] GetUsersInRole(string roleName)
    {
        return new string[0];
    }

    public override bool IsUserInRole(string username, string roleName)
    {
        return false;
    }

    public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
    {
        try
        {
            string sql = string.Empty;
            foreach (string username in usernames)
            {
                string userIdSql = "select ID from [T_Administrators] where LoginName=@LoginName";
                int uid = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, userIdSql, new SqlParameter("@LoginName", username)).ToString());
                foreach (string roleName in roleNames)
                {
                    string roleIdSql = "select roleid from T_Role where RoleName=@RoleName";
                    int rid = int.Parse(SqlHelper.ExecuteScalar(_connectionString, CommandType.Text, roleIdSql, new SqlParameter("@RoleName", roleName)).ToString());
                    // Builds one DELETE per pair, e.g. DELETE FROM [T_UserRole] WHERE UserID=3 AND
                    // ROLEID=5;, removing every matching link row.
                    sql += "DELETE FROM [T_UserRole] WHERE UserID=" + uid + " AND ROLEID=" + rid + ";";
                }
            }
            // Runs only after every lookup succeeded, so an unknown user or role aborts before any
            // row is deleted.
            SqlHelper.ExecuteNonQuery(_connectionString, CommandType.Text, sql);
        }
        catch (Exception ex)
        {
            Logger.WriteErrorLog("删除用户拥有的角色出错：" + ex);
            throw;
        }
    }

    public override bool RoleExists(string roleName)
    {
        return false;
    }
}
