/*
 * Reads administrators from T_Administrators through SqlHelper, using the WAConnectionString
 * connection string, and turns each result row into a model holding LoginName and Email.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Microsoft.ApplicationBlocks.Data;

namespace QuasaLia.WADAL.Management
{
    public class Administrators
    {
        public List<QuasaLia.WAModel.Management.Administrators> GetModelList(string strWhere)
        {
            string strSql = "select LoginName,Email from T_Administrators";
            // An empty or whitespace-only strWhere selects every row; otherwise the caller's
            // condition text is appended unchanged after "where".
            if (strWhere.Trim() != string.Empty)
            {
                strSql += " where " + strWhere;
            }
            DataSet ds = SqlHelper.ExecuteDataset(ConfigurationManager.ConnectionStrings["WAConnectionString"].ConnectionString, CommandType.Text, strSql);
            List<QuasaLia.WAModel.Management.Administrators> list = new List<QuasaLia.WAModel.Management.Administrators>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                QuasaLia.WAModel.Management.Administrators model = new QuasaLia.WAModel.Management.Administrators();
                model.LoginName = row["LoginName"].ToString();
                // A NULL Email column becomes an empty string, because DBNull.ToString returns
                // empty.
                model.Email = row["Email"].ToString();
                list.Add(model);
            }
            return list;
        }
    }
}
