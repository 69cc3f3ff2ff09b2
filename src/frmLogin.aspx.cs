/*
 * Signs a user in. It fetches the stored hash for the login ID through sp_UserLogin and hashes the
 * typed password again with the stored salt. On a match it puts the user's ID and role name in
 * session and redirects to the user master page.
 */
using System;
using System.Data;
using DataAccessLayer;

public partial class frmLogin : System.Web.UI.Page
{
    AccessDB dbobj = new AccessDB();

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        DataSet ds;
        try
        {
            dbobj.dbManager.Open();
            dbobj.dbManager.CreateParameters(1);
            dbobj.dbManager.AddParameters(0, "@UserLoginID", txtLoginID.Text.Trim(), "Input", 0);
            ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_UserLogin");
        }
        finally
        {
            dbobj.dbManager.Dispose();
        }
        // No result set or no row gives "", which the next check rejects before any hashing.
        string stored = ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0 ? Convert.ToString(ds.Tables[0].Rows[0]["UserLoginPass"]) : "";
        if (stored != "" && stored == clsFunction.HashPassword(txtPassword.Text.Trim(), stored.Split(':')[0]))
        {
            Session["UserId"] = Convert.ToInt32(ds.Tables[0].Rows[0]["UserId"]);
            Session["UserRole"] = Convert.ToString(ds.Tables[0].Rows[0]["RoleNm"]);
            Response.Redirect("~/MasterForms/UserMaster.aspx");
        }
        lblMsg.Text = "Wrong login ID or password";
    }
}
