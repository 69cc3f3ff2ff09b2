/*
 * Runs the user administration page: it lists users in gdvUserList, adds a user from the add form,
 * loads one user into an update popup and saves the changes, and deletes the ticked rows. Every
 * database call goes through the one dbobj.dbManager; each data method opens it, builds a fresh
 * positional parameter list and runs a stored procedure, with a different @flag value per
 * operation. The update dropdowns are filled only when a row's View command fires, just before
 * that user's values are selected in them. The user being edited is carried between postbacks in
 * ViewState["UserId"], and the grid's sort direction in ViewState["sortOrder"]. Successful saves,
 * updates and deletes write an audit record through clsFunction and report back with a JavaScript
 * alert.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DataAccessLayer;
using System.Data.SqlClient;

public partial class MasterForms_UserMaster : System.Web.UI.Page
{
    /// <summary>
    /// Shared by every data method on this page instance, so one call's Open, CreateParameters and
    /// AddParameters sequence must finish before the next call starts.
    /// </summary>
    AccessDB dbobj = new AccessDB();
    int newuserid = 0;
    string stroperation = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // No session values means no signed-in user; the single-argument Response.Redirect ends
        // the response, so nothing below runs for such a request.
        if (Session.Count == 0 || Session["UserId"] == null || Session["UserRole"] == null)
        {
            Response.Redirect("~/frmLogin.aspx");
        }

        // The lists and ViewState keys are set up only on the first GET; later postbacks keep them
        // through view state.
        if (!Page.IsPostBack)
        {
            // Both test-category rows start hidden and appear only when the chosen role's text is
            // "Testing Personnel".
            trCat.Visible = false;
            treditCat.Visible = false;
            // Must be set before the sortOrder getter is read, because that getter calls ToString
            // on this entry.
            ViewState["sortOrder"] = "";
            // An empty sort expression leaves the grid in the order the procedure returned.
            BindUserList("", "");           
            ViewState["UserId"] = "";
            FillDeptList("");
            FillRoleList("");
            FillTestCategory();
            FillEditTestCategory();           
        }
    }
    /// <summary>
    /// An empty IsUpdate fills ddlDept for the add form; any other value fills ddlUpdateDept for
    /// the update popup.
    /// </summary>
    private void FillDeptList(string IsUpdate)
    {
        try
        {          
            // Only the add-form list is cleared here, so when the query returns no rows ddlDept is
            // left empty, without even the "--Select--" item.
            if (IsUpdate == "")
                ddlDept.Items.Clear();
            dbobj.dbManager.Open();
            // The parameter count must match the number of AddParameters calls that follow, and
            // each index must be used once, 0 to 6 here.
            dbobj.dbManager.CreateParameters(7);
            dbobj.dbManager.AddParameters(0, "@flag", 2, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@DeptId", 0, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@DeptNm", "temp", "Input", 0);
            dbobj.dbManager.AddParameters(3, "@DeptDescription", "temp", "Input", 0);
            dbobj.dbManager.AddParameters(4, "@ResultId", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(5, "@OutParaID", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(6, "@OutParaTable", "inoutparam", "Output", 150);
            DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbDeptMaster");
            // Nothing is bound when there is no table or no row, so the target dropdown keeps
            // whatever items it already had.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (IsUpdate == "")
                {
                    // Binding a null source first empties the list before the new table is bound.
                    ddlDept.DataSource = null;
                    ddlDept.DataBind();
                    ddlDept.DataSource = ds.Tables[0];
                    // Caption falls back to the column name when no caption is set, so this binds
                    // the DeptNm column as text and DeptId as value.
                    ddlDept.DataTextField = ds.Tables[0].Columns["DeptNm"].Caption;
                    ddlDept.DataValueField = ds.Tables[0].Columns["DeptId"].Caption;
                    ddlDept.DataBind();
                    // The placeholder has the same text and value, so it is never a numeric
                    // department id.
                    ListItem list = new ListItem("--Select--", "--Select--");
                    ddlDept.Items.Insert(0, list);
                }
                else
                {
                    ddlUpdateDept.DataSource = null;
                    ddlUpdateDept.DataBind();
                    ddlUpdateDept.DataSource = ds.Tables[0];
                    ddlUpdateDept.DataTextField = ds.Tables[0].Columns["DeptNm"].Caption;
                    ddlUpdateDept.DataValueField = ds.Tables[0].Columns["DeptId"].Caption;
                    ddlUpdateDept.DataBind();
                    ListItem list = new ListItem("--Select--", "--Select--");
                    ddlUpdateDept.Items.Insert(0, list);
                }
            }
        }
        finally
        {
            // Runs even when the query throws, so the connection opened above is released on every
            // path.
            dbobj.dbManager.Dispose();
        }
    }
    /// <summary>
    /// Same flow as FillDeptList, over the role procedure: an empty IsUpdate fills ddlRole, any
    /// other value fills ddlUpdateRole.
    /// </summary>
    private void FillRoleList(string IsUpdate)
    {
        try
        {            
            // As with departments, only the add-form list is cleared; an empty result leaves
            // ddlRole with no items at all.
            if (IsUpdate == "")
                ddlRole.Items.Clear();
            dbobj.dbManager.Open();
            dbobj.dbManager.CreateParameters(7);
            dbobj.dbManager.AddParameters(0, "@flag", 2, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@RoleId", 0, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@RoleNm", "temp", "Input", 0);
            dbobj.dbManager.AddParameters(3, "@RoleDescription", 0, "Input", 0);
            dbobj.dbManager.AddParameters(4, "@ResultId", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(5, "@OutParaID", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(6, "@OutParaTable", "inoutparam", "Output", 150);
            DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbRoleMaster");
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (IsUpdate == "")
                {
                    ddlRole.DataSource = null;
                    ddlRole.DataBind();
                    ddlRole.DataSource = ds.Tables[0];
                    ddlRole.DataTextField = ds.Tables[0].Columns["RoleNm"].Caption;
                    ddlRole.DataValueField = ds.Tables[0].Columns["RoleId"].Caption;
                    // ddlRole_SelectedIndexChanged later compares the selected item's text to
                    // "Testing Personnel", so the text column bound here decides whether the
                    // category row is shown.
                    ddlRole.DataBind();
                    ListItem list = new ListItem("--Select--", "--Select--");                   
                    ddlRole.Items.Insert(0, list);
                }
                else
                {
                    ddlUpdateRole.DataSource = null;
                    ddlUpdateRole.DataBind();
                    ddlUpdateRole.DataSource = ds.Tables[0];
                    ddlUpdateRole.DataTextField = ds.Tables[0].Columns["RoleNm"].Caption;
                    ddlUpdateRole.DataValueField = ds.Tables[0].Columns["RoleId"].Caption;
                    ddlUpdateRole.DataBind();
                    ListItem list = new ListItem("--Select--", "--Select--");
                    ddlUpdateRole.Items.Insert(0, list);
                }
            }
        }
        finally
        {
            dbobj.dbManager.Dispose();
        }
    }
    private void FillTestCategory()
    {
        try
        {
            dbobj.dbManager.Open();
            // Eight parameters here, one more than the department and role calls, because of
            // @Quantity.
            dbobj.dbManager.CreateParameters(8);
            dbobj.dbManager.AddParameters(0, "@flag", 2, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@TestCatId", 0, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@TestCatNm", "temp", "Input", 0);
            dbobj.dbManager.AddParameters(3, "@TestCatDescription", 0, "Input", 0);
            dbobj.dbManager.AddParameters(4, "@Quantity", 0, "Input", 0);
            dbobj.dbManager.AddParameters(5, "@ResultId", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(6, "@OutParaID", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(7, "@OutParaTable", "inoutparam", "Output", 150);
            DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbTestCategory");
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                chkTestCat.DataSource = ds.Tables[0];
                chkTestCat.DataTextField = "TestCatNm";
                chkTestCat.DataValueField = "TestCatId";
                chkTestCat.DataBind();

            }
        }
        finally
        {
            dbobj.dbManager.Dispose();
        }
        
    }
    /// <summary>
    /// Same query as FillTestCategory but binds chkEditTestCat, whose ticks GetUserDetails sets
    /// from the user's stored category ids.
    /// </summary>
    private void FillEditTestCategory()
    {
        try
        {
            dbobj.dbManager.Open();
            dbobj.dbManager.CreateParameters(8);
            dbobj.dbManager.AddParameters(0, "@flag", 2, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@TestCatId", 0, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@TestCatNm", "temp", "Input", 0);
            dbobj.dbManager.AddParameters(3, "@TestCatDescription", 0, "Input", 0);
            dbobj.dbManager.AddParameters(4, "@Quantity", 0, "Input", 0);
            dbobj.dbManager.AddParameters(5, "@ResultId", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(6, "@OutParaID", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(7, "@OutParaTable", "inoutparam", "Output", 150);
            DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbTestCategory");
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                chkEditTestCat.DataSource = ds.Tables[0];
                chkEditTestCat.DataTextField = "TestCatNm";
                chkEditTestCat.DataValueField = "TestCatId";
                chkEditTestCat.DataBind();
            }          
        }
        finally
        {
            dbobj.dbManager.Dispose();
        }
    }
    
    /// <summary>
    /// Each read flips the stored direction and returns the new value: starting from "" the first
    /// read gives "desc", the next "asc", then "desc" again. Every BindUserList call that passes
    /// sortOrder therefore toggles it, including those after save, update, delete and paging.
    /// </summary>
    public string sortOrder
    {
        get
        {			

            if (ViewState["sortOrder"].ToString() == "desc")
            {
                ViewState["sortOrder"] = "asc";
            }
            else
            {
                ViewState["sortOrder"] = "desc";
            }

            return ViewState["sortOrder"].ToString();
        }
        set
        {
            // Writes the given value without toggling; a later get then flips from this value.
            ViewState["sortOrder"] = value;
        }
    }
    /// <summary>
    /// Reloads the user grid from sp_tbUserMaster and optionally sorts it; sortDir is used only
    /// when sortExp is non-empty.
    /// </summary>
    private void BindUserList(string sortExp, string sortDir)
    {
        // Emptying the grid first means it stays blank if the query returns nothing.
        gdvUserList.DataSource = null;
        gdvUserList.DataBind();        
        dbobj.dbManager.Open();
        // The user procedure takes thirteen parameters; listing sends only the flag and zero or
        // empty placeholders.
        dbobj.dbManager.CreateParameters(13);
        dbobj.dbManager.AddParameters(0, "@flag", 2, "Input", 0);
        dbobj.dbManager.AddParameters(1, "@UserId", 0, "Input", 0);
        dbobj.dbManager.AddParameters(2, "@UserNm", "", "Input", 0);
        dbobj.dbManager.AddParameters(3, "@UserAddress", "", "Input", 0);
        dbobj.dbManager.AddParameters(4, "@UserPhone", "", "Input", 0);
        dbobj.dbManager.AddParameters(5, "@UserLoginID", "", "Input", 0);
        dbobj.dbManager.AddParameters(6, "@UserLoginPass", "", "Input", 0);
        dbobj.dbManager.AddParameters(7, "@RoleID", "", "Input", 0);
        dbobj.dbManager.AddParameters(8, "@DeptID", "", "Input", 0);
        dbobj.dbManager.AddParameters(9, "@TestCatID", "", "Input", 0);
        dbobj.dbManager.AddParameters(10, "@ResultId", 0, "Output", 0);
        dbobj.dbManager.AddParameters(11, "@OutParaID", "inoutparam", "Output", 150);
        dbobj.dbManager.AddParameters(12, "@OutParaTable", "inoutparam", "Output", 150);
        DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbUserMaster");
        // Both "no table" and "no rows" show lblMsg and leave the grid empty.
        if (ds.Tables.Count != 0)
        {
            if (ds.Tables[0].Rows.Count != 0)
            {
                DataView dv = ds.Tables[0].DefaultView;
                if (sortExp != string.Empty)
                {
                    // Builds a DataView sort string, for example sortExp "UserNm" and sortDir
                    // "desc" give "UserNm desc".
                    dv.Sort = string.Format("{0} {1}", sortExp, sortDir);
                }
                // Binding the view instead of the table is what applies the sort; the grid's
                // PageIndex, set by the paging handler, picks the page shown.
                this.gdvUserList.DataSource = dv;
                gdvUserList.DataBind();
                lblMsg.Visible = false;
            }
            else
            {
                lblMsg.Visible = true;
            }
        }
        else
        {
            lblMsg.Visible = true;
        }
    }

    /// <summary>
    /// Inserts a new user from the add form, then writes an audit record and shows an alert for a
    /// saved record or a duplicate.
    /// </summary>
    private void fnSaveUserdetails()
    {
        string selectedValues = "";
        SqlConnection mycon = new SqlConnection(dbobj.dbManager.ConnectionString);
        mycon.Open();
        SqlTransaction trans;
        trans = mycon.BeginTransaction();        
        // Joins the values of the ticked categories with commas, for example ticked values 3 and 7
        // give "3,7", and none ticked gives "".
        foreach (ListItem item in chkTestCat.Items)
        {
            if (item.Selected)
            {
                if (selectedValues == "")
                    selectedValues = item.Value;
                else
                    selectedValues = selectedValues + "," + item.Value;
            }
        }
        try
        {
            //Opens a connecton to the data access layer
            dbobj.dbManager.Open();
            dbobj.dbManager.CreateParameters(13);
            dbobj.dbManager.AddParameters(0, "@flag", 1, "Input", 0);
            dbobj.dbManager.AddParameters(1, "@UserId", 0, "Input", 0);
            dbobj.dbManager.AddParameters(2, "@UserNm", txtName.Text.Trim(), "Input", 0);
            dbobj.dbManager.AddParameters(3, "@UserAddress", txtAddress.Text.Trim(), "Input", 0);
            dbobj.dbManager.AddParameters(4, "@UserPhone", txtPhoneNo.Text.Trim(), "Input", 0);
            dbobj.dbManager.AddParameters(5, "@UserLoginID", txtUserName.Text.Trim(), "Input", 0);
            // Only the password goes through clsFunction.HashPassword; the other fields are sent
            // trimmed as typed.
            dbobj.dbManager.AddParameters(6, "@UserLoginPass", clsFunction.HashPassword(txtPassword.Text.Trim()), "Input", 0);
            // The dropdown values are parsed as integers, so a real role and department item must
            // be selected.
            dbobj.dbManager.AddParameters(7, "@RoleID", Convert.ToInt32(ddlRole.SelectedValue), "Input", 0);
            dbobj.dbManager.AddParameters(8, "@DeptID", Convert.ToInt32(ddlDept.SelectedValue), "Input", 0);
            dbobj.dbManager.AddParameters(9, "@TestCatID", selectedValues, "Input", 0);
            dbobj.dbManager.AddParameters(10, "@ResultId", 0, "Output", 0);
            dbobj.dbManager.AddParameters(11, "@OutParaID", "inoutparam", "Output", 150);
            dbobj.dbManager.AddParameters(12, "@OutParaTable", "inoutparam", "Output", 150);
            dbobj.dbManager.ExecuteNonQuery(CommandType.StoredProcedure, "sp_tbUserMaster");
            string strMessage = string.Empty;
            // The output comes back as an object, so it is converted before comparing with the
            // eResultState codes; any result other than saved or already-exists shows no message.
            if (Convert.ToUInt32(dbobj.dbManager.Parameters[10].Value) == (uint)clsFunction.eResultState.RECORD_SAVED)
            {
                //To Track AuditData
                if (dbobj.dbManager.Parameters[11].Value.ToString().Trim() != "")
                {
                    // The output is checked for blank first because Convert.ToInt32 cannot parse
                    // an empty string.
                    newuserid = Convert.ToInt32(dbobj.dbManager.Parameters[11].Value.ToString().Trim());
                }
                if (dbobj.dbManager.Parameters[12].Value.ToString().Trim() != "")
                {
                    stroperation = dbobj.dbManager.Parameters[12].Value.ToString().Trim();
                }
                //To Track AuditData
                string dttm = DateTime.Now.ToString("MM/dd/yy HH:mm");
                // The audit entry records the signed-in user from Session, the USER category and
                // comment codes, and the id and operation returned by the procedure.
                clsFunction objAudit = new clsFunction();
                objAudit.Insert_AuditData(Convert.ToInt32(Session["UserId"]), dttm, Convert.ToInt32(clsFunction.eActionCategory.USER), newuserid, stroperation, Convert.ToInt32(clsFunction.eActionComment.USERCOMM), "Received");
                // Rebinding through sortOrder also toggles the stored sort direction.
                BindUserList("", sortOrder);

                strMessage = "New Record Saved Successfully. ";
                // The message is fixed text with no user input, so it is placed inside the
                // single-quoted alert as is.
                string Script = "<script language=\"javascript\">alert('" + strMessage + "'); </script>";

                //the last value in Register Statup Script specify whether to 
                //add a <Script> tag or not

                System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "UserMessage", Script, false);
            }
            else if (Convert.ToUInt32(dbobj.dbManager.Parameters[10].Value) == (uint)clsFunction.eResultState.RECORD_ALREADY_EXISTS)
            {
                // The grid is refreshed for a duplicate as well, but no audit record is written.
                BindUserList("", sortOrder);
                strMessage = "Record Already Exists. ";
                string Script = "<script language=\"javascript\">alert('" + strMessage + "'); </script>";
                System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "UserMessage", Script, false);
            }
        }
        finally
        {
            // Both the SqlConnection opened above and the data layer connection are closed here
            // whatever the outcome.
            mycon.Close();
            dbobj.dbManager.Dispose();
        }
    }
    protected void btnSaveUser_Click(object sender, EventArgs e)
    {
        fnSaveUserdetails();
    }
    protected void gdvUserList_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // The grid's View command carries the user id as its CommandArgument.
        if (e.CommandName.Trim() == "View")
        {
            int userId = Convert.ToInt32(e.CommandArgument);
            // Stored as a string so fnUpdateUserdetails, on a later postback, knows which user to
            // update.
            ViewState["UserId"] = Convert.ToString(userId);
            // The update dropdowns must be filled before GetUserDetails sets their SelectedValue,
            // because setting a value that is not among a list's items throws
            // ArgumentOutOfRangeException.
            FillDeptList("Update");
            FillRoleList("Update");
            GetUserDetails(userId);
            // The popup is shown only after its fields are filled.
            mdlPopupUpdateUser.Show();
        }
    }

    /// <summary>
    /// Loads one user's row and copies it into the update popup's text boxes, dropdowns and
    /// category ticks.
    /// </summary>
    private void GetUserDetails(int userId)
    {
        dbobj.dbManager.Open();
        dbobj.dbManager.CreateParameters(13);
        // Flag 3 with a real @UserId asks for a single user; the other inputs are placeholders.
        dbobj.dbManager.AddParameters(0, "@flag", 3, "Input", 0);
        dbobj.dbManager.AddParameters(1, "@UserId", userId, "Input", 0);
        dbobj.dbManager.AddParameters(2, "@UserNm", "", "Input", 0);
        dbobj.dbManager.AddParameters(3, "@UserAddress", "", "Input", 0);
        dbobj.dbManager.AddParameters(4, "@UserPhone", "", "Input", 0);
        dbobj.dbManager.AddParameters(5, "@UserLoginID", "", "Input", 0);
        dbobj.dbManager.AddParameters(6, "@UserLoginPass", "", "Input", 0);
        dbobj.dbManager.AddParameters(7, "@RoleID", "0", "Input", 0);
        dbobj.dbManager.AddParameters(8, "@DeptID", "0", "Input", 0);
        dbobj.dbManager.AddParameters(9, "@TestCatID", "", "Input", 0);
        dbobj.dbManager.AddParameters(10, "@ResultId", 0, "Output", 0);
        dbobj.dbManager.AddParameters(11, "@OutParaID", "inoutparam", "Output", 150);
        dbobj.dbManager.AddParameters(12, "@OutParaTable", "inoutparam", "Output", 150);
        DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbUserMaster");
        if (ds.Tables.Count != 0)
        {
            if (ds.Tables[0].Rows.Count != 0)
            {
                //into textbox
                txtUpdateName.Text = Convert.ToString(ds.Tables[0].Rows[0]["UserNm"]).Trim();
                txtUpdateAddress.Text = Convert.ToString(ds.Tables[0].Rows[0]["UserAddress"]).Trim();
                txtUpdatePhoneNo.Text = Convert.ToString(ds.Tables[0].Rows[0]["UserPhone"]).Trim();
                txtUpdateUserName.Text = Convert.ToString(ds.Tables[0].Rows[0]["UserLoginId"]).Trim();
                // The stored ids are set as strings, so they must match a bound item's value in
                // ddlUpdateDept and ddlUpdateRole exactly.
                ddlUpdateDept.SelectedValue = Convert.ToString(ds.Tables[0].Rows[0]["DeptId"]).Trim();
                ddlUpdateRole.SelectedValue = Convert.ToString(ds.Tables[0].Rows[0]["RoleId"]).Trim();
                string testcatId = Convert.ToString(ds.Tables[0].Rows[0]["TestCatID"]).Trim();
                // Cleared first so a previously viewed user's ticks do not remain when this user
                // has no categories.
                chkEditTestCat.ClearSelection();
                if (testcatId != "")
                {
                    // Stored ids are comma-separated, for example "3,7" gives {"3","7"}; items are
                    // matched by exact string compare, so a value stored as " 7" with a space
                    // would not tick item "7".
                    string[] numbers = testcatId.Split(',');
                    if (numbers.Length > 0)
                    {
                        for (int i = 0; i < chkEditTestCat.Items.Count; i++)
                        {
                            if (Array.IndexOf(numbers, chkEditTestCat.Items[i].Value) >= 0)
                            {
                                chkEditTestCat.Items[i].Selected = true;
                            }
                            else
                            {
                                chkEditTestCat.Items[i].Selected = false;
                            }
                        }

                    }
                }
                // Shows the edit category row only when the user's role text is exactly "Testing
                // Personnel", the same test ddlUpdateRole_SelectedIndexChanged uses.
                if (ddlUpdateRole.SelectedItem.ToString() == "Testing Personnel")
                {
                    treditCat.Visible = true;
                }
                else
                {
                    treditCat.Visible = false;
                }
                // Asks upUpdateUser to re-render so the filled values appear in the partial
                // postback response.
                upUpdateUser.Update();
            }
        }

    }
    /// <summary>
    /// Runs the same single-user query as GetUserDetails and returns the stored UserLoginPass
    /// trimmed, or an empty string when no row comes back.
    /// </summary>
    private string GetStoredPassword(int userId)
    {
        dbobj.dbManager.Open();
        dbobj.dbManager.CreateParameters(13);
        dbobj.dbManager.AddParameters(0, "@flag", 3, "Input", 0);
        dbobj.dbManager.AddParameters(1, "@UserId", userId, "Input", 0);
        dbobj.dbManager.AddParameters(2, "@UserNm", "", "Input", 0);
        dbobj.dbManager.AddParameters(3, "@UserAddress", "", "Input", 0);
        dbobj.dbManager.AddParameters(4, "@UserPhone", "", "Input", 0);
        dbobj.dbManager.AddParameters(5, "@UserLoginID", "", "Input", 0);
        dbobj.dbManager.AddParameters(6, "@UserLoginPass", "", "Input", 0);
        dbobj.dbManager.AddParameters(7, "@RoleID", "0", "Input", 0);
        dbobj.dbManager.AddParameters(8, "@DeptID", "0", "Input", 0);
        dbobj.dbManager.AddParameters(9, "@TestCatID", "", "Input", 0);
        dbobj.dbManager.AddParameters(10, "@ResultId", 0, "Output", 0);
        dbobj.dbManager.AddParameters(11, "@OutParaID", "inoutparam", "Output", 150);
        dbobj.dbManager.AddParameters(12, "@OutParaTable", "inoutparam", "Output", 150);
        DataSet ds = dbobj.dbManager.ExecuteDataSet(CommandType.StoredProcedure, "sp_tbUserMaster");
        if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
        {
            return Convert.ToString(ds.Tables[0].Rows[0]["UserLoginPass"]).Trim();
        }
        return string.Empty;
    }
    /// <summary>
    /// Saves the update popup back to the user stored in ViewState["UserId"], keeping the stored
    /// password when the password box is left blank.
    /// </summary>
    private void fnUpdateUserdetails()
    {
        string selectedValues = "";
        // Same comma join as the add form, over the edit checkbox list.
        foreach (ListItem item in chkEditTestCat.Items)
        {
            if (item.Selected)
            {
                if (selectedValues == "")
                    selectedValues = item.Value;
                else
                    selectedValues = selectedValues + "," + item.Value;
            }
        }

        dbobj.dbManager.Open();
        dbobj.dbManager.CreateParameters(8);
        // A blank box reuses the stored value unchanged, since it is already in stored form; a
        // typed password is passed through clsFunction.HashPassword like a new user's.
        if (string.IsNullOrEmpty(txtUpdatePassword.Text))
        {
            // GetStoredPassword rebuilds dbManager's parameters, so it has to run before the
            // update's own parameter list is built below.
            txtUpdatePassword.Text = GetStoredPassword(Convert.ToInt32(ViewState["UserId"]));
        }
        else
        {
            txtUpdatePassword.Text = clsFunction.HashPassword(txtUpdatePassword.Text.Trim());
        }
        //Opens a connecton to the data access layer
        dbobj.dbManager.Open();
        // Flag 4 with the stored user id sends every field from the popup.
        dbobj.dbManager.CreateParameters(13);
        dbobj.dbManager.AddParameters(0, "@flag", 4, "Input", 0);
        dbobj.dbManager.AddParameters(1, "@UserId", Convert.ToInt32(ViewState["UserId"]), "Input", 0);
        dbobj.dbManager.AddParameters(2, "@UserNm", txtUpdateName.Text.Trim(), "Input", 0);
        dbobj.dbManager.AddParameters(3, "@UserAddress", txtUpdateAddress.Text.Trim(), "Input", 0);
        dbobj.dbManager.AddParameters(4, "@UserPhone", txtUpdatePhoneNo.Text.Trim(), "Input", 0);
        dbobj.dbManager.AddParameters(5, "@UserLoginID", txtUpdateUserName.Text.Trim(), "Input", 0);
        dbobj.dbManager.AddParameters(6, "@UserLoginPass", txtUpdatePassword.Text.Trim(), "Input", 0);
        dbobj.dbManager.AddParameters(7, "@RoleID", Convert.ToInt32(ddlUpdateRole.SelectedValue), "Input", 0);
        dbobj.dbManager.AddParameters(8, "@DeptID", Convert.ToInt32(ddlUpdateDept.SelectedValue), "Input", 0);
        dbobj.dbManager.AddParameters(9, "@TestCatID", selectedValues, "Input", 0);
        dbobj.dbManager.AddParameters(10, "@ResultId", 0, "Output", 0);
        dbobj.dbManager.AddParameters(11, "@OutParaID", "inoutparam", "Output", 150);
        dbobj.dbManager.AddParameters(12, "@OutParaTable", "inoutparam", "Output", 150);
        dbobj.dbManager.ExecuteNonQuery(CommandType.StoredProcedure, "sp_tbUserMaster");
        string strMessage = string.Empty;
        // Only a RECORD_SAVED result writes the audit record, refreshes the grid and shows a
        // message; any other result leaves the popup values and ViewState["UserId"] as they were.
        if (Convert.ToUInt32(dbobj.dbManager.Parameters[10].Value) == (uint)clsFunction.eResultState.RECORD_SAVED)
        {
            //To Track AuditData
            if (dbobj.dbManager.Parameters[11].Value.ToString().Trim() != "")
            {
                newuserid = Convert.ToInt32(dbobj.dbManager.Parameters[11].Value.ToString().Trim());
            }
            if (dbobj.dbManager.Parameters[12].Value.ToString().Trim() != "")
            {
                stroperation = dbobj.dbManager.Parameters[12].Value.ToString().Trim();
            }
            //To Track AuditData
            string dttm = DateTime.Now.ToString("MM/dd/yy HH:mm");
            clsFunction objAudit = new clsFunction();
            // Uses the MAINUSER category and comment codes, unlike the add form's USER codes.
            objAudit.Insert_AuditData(Convert.ToInt32(Session["UserId"]), dttm, Convert.ToInt32(clsFunction.eActionCategory.MAINUSER), newuserid, stroperation, Convert.ToInt32(clsFunction.eActionComment.MAINUSERCOMM), "Received");
            BindUserList("", sortOrder);
            hdnpwd.Value = string.Empty;
            // Cleared so a later update cannot run against the user just saved without a new View
            // command.
            ViewState["UserId"] = "";
            strMessage = "Record Updated Successfully. ";
            string Script = "<script language=\"javascript\">alert('" + strMessage + "'); </script>";
            //the last value in Register Statup Script specify whether to 
            //add a <Script> tag or not
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "UserMessage", Script, false);
        }
    }
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        fnUpdateUserdetails();
    }
    /// <summary>
    /// Deletes every ticked grid row one at a time and collects the names of rows that could not be
    /// deleted for a single alert at the end.
    /// </summary>
    protected void btnDeleteUser_Click(object sender, EventArgs e)
    {
        int userId=0;
        CheckBox chk;
        string strDeleteOrNotEmpty="";
        foreach (GridViewRow gvr in gdvUserList.Rows)
        {
            // Each data row is expected to hold a CheckBox with ID "Chk"; the cast assumes it is
            // present.
            chk = (CheckBox)gvr.FindControl("Chk");
            if (chk.Checked)
            {
                // The user id comes from the row's data key, not from a visible cell.
                userId = Convert.ToInt32(gdvUserList.DataKeys[gvr.RowIndex].Value.ToString());
                
                try
                {
                    dbobj.dbManager.Open();
                    // Twelve parameters with no @TestCatID, so @ResultId sits at index 9 and the
                    // outputs at 10 and 11, one lower than in the other user calls.
                    dbobj.dbManager.CreateParameters(12);
                    dbobj.dbManager.AddParameters(0, "@flag", 5, "Input", 0);
                    dbobj.dbManager.AddParameters(1, "@UserId", userId, "Input", 0);
                    dbobj.dbManager.AddParameters(2, "@UserNm", "", "Input", 0);
                    dbobj.dbManager.AddParameters(3, "@UserAddress", "", "Input", 0);
                    dbobj.dbManager.AddParameters(4, "@UserPhone", "", "Input", 0);
                    dbobj.dbManager.AddParameters(5, "@UserLoginID", "", "Input", 0);
                    dbobj.dbManager.AddParameters(6, "@UserLoginPass", "", "Input", 0);
                    dbobj.dbManager.AddParameters(7, "@RoleID", "0", "Input", 0);
                    dbobj.dbManager.AddParameters(8, "@DeptID", "0", "Input", 0);
                    dbobj.dbManager.AddParameters(9, "@ResultId", 0, "Output", 0);
                    dbobj.dbManager.AddParameters(10, "@OutParaID", "inoutparam", "Output", 150);
                    dbobj.dbManager.AddParameters(11, "@OutParaTable", "inoutparam", "Output", 150);
                    dbobj.dbManager.ExecuteNonQuery(CommandType.StoredProcedure, "sp_tbUserMaster");
                    // Success is read as the text "0" in @ResultId; only then is the audit entry
                    // written.
                    if (dbobj.dbManager.Parameters[9].Value.ToString().Trim() == "0")
                    {
                        //To Track AuditData
                        if (dbobj.dbManager.Parameters[10].Value.ToString().Trim() != "")
                        {
                            newuserid = Convert.ToInt32(dbobj.dbManager.Parameters[10].Value.ToString().Trim());
                        }
                        if (dbobj.dbManager.Parameters[11].Value.ToString().Trim() != "")
                        {
                            stroperation = dbobj.dbManager.Parameters[11].Value.ToString().Trim();
                        }
                        //To Track AuditData
                        string dttm = DateTime.Now.ToString("MM/dd/yy HH:mm");
                        clsFunction objAudit = new clsFunction();
                        objAudit.Insert_AuditData(Convert.ToInt32(Session["UserId"]), dttm, Convert.ToInt32(clsFunction.eActionCategory.USERDEL), newuserid, stroperation, Convert.ToInt32(clsFunction.eActionComment.USERDELCOMM), "Received");
                    }
                    else
                    {
                       
                        if (strDeleteOrNotEmpty == "")
                        {
                            // The name shown in the row's lnkName link is what the alert lists for
                            // a row the procedure would not delete.
                            strDeleteOrNotEmpty = ((LinkButton)gvr.FindControl("lnkName")).Text;
                        }
                        else
                        {
                           strDeleteOrNotEmpty = strDeleteOrNotEmpty + "," + ((LinkButton)gvr.FindControl("lnkName")).Text;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception during one row's delete is caught so the loop goes on, and
                    // that row's name is added to the failure list in the same comma form.
                    strDeleteOrNotEmpty = (strDeleteOrNotEmpty == "" ? "" : strDeleteOrNotEmpty + ",") + ((LinkButton)gvr.FindControl("lnkName")).Text;
                }
            }
        }
        string strMessage = string.Empty;
        string Script = string.Empty;
        // An empty list means no ticked row failed.
        if (strDeleteOrNotEmpty == "")
            strMessage = "Record Deleted Successfully. ";
        else
            strMessage = "Cannot Delete " + strDeleteOrNotEmpty.Replace("\\", "\\\\").Replace("'", "\\'").Replace("<", "\\x3C") + " Because It is in used";

        Script = "<script language=\"javascript\">alert('" + strMessage + "'); </script>";

        System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "UserMessage", Script, false);
        // The grid is rebound after the alert is registered so deleted users drop out of the list.
        BindUserList("", sortOrder);
    }
    protected void btnAddUser_Click(object sender, EventArgs e)
    {
    }
  
    /// <summary>
    /// Re-sorts by the clicked column; reading sortOrder flips the direction, so clicking the same
    /// column again reverses the order.
    /// </summary>
    protected void gdvUserList_Sorting(object sender, GridViewSortEventArgs e)
    {
        BindUserList(e.SortExpression, sortOrder);
    }
    protected void gdvUserList_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // The new page index must be set before rebinding; the rebind passes no sort expression,
        // so the grid returns to the procedure's order.
        gdvUserList.PageIndex = e.NewPageIndex;
        BindUserList("", sortOrder);
    }
    protected void gdvUserList_RowCreated(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Only plain and alternate data rows get the handler; rows in any other state, such as
            // edit or selected, are skipped.
            if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
            {
                CheckBox chk = (CheckBox)e.Row.Cells[1].FindControl("Chk");
                CheckBox chkHeader = (CheckBox)gdvUserList.HeaderRow.FindControl("ChkAll");
                // Calls the client function ChildClick with the clicked box and the client id of
                // the header's ChkAll box, which the browser needs because server ids differ from
                // client ids.
                chk.Attributes["onclick"] = string.Format("javascript:ChildClick(this,'{0}');", chkHeader.ClientID);
            }
        }
    }
    /// <summary>
    /// Shows the add form's category row only when the chosen item's text is exactly "Testing
    /// Personnel"; the check is on display text, not on the role id, and is case-sensitive.
    /// </summary>
    protected void ddlRole_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (ddlRole.SelectedItem.ToString() == "Testing Personnel")
        {
            trCat.Visible = true;
        }
        else
        {
            trCat.Visible=false;
        }

    }
    /// <summary>
    /// The update popup's counterpart of ddlRole_SelectedIndexChanged, toggling treditCat by the
    /// same exact text match.
    /// </summary>
    protected void ddlUpdateRole_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (ddlUpdateRole.SelectedItem.ToString() == "Testing Personnel")
        {
            treditCat.Visible = true;
        }
        else
        {
            treditCat.Visible = false;
        }
    }
}
