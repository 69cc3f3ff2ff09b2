using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AjaxControlToolkit;

public partial class MasterForms_UserMaster
{
    protected Label lblMsg;
    protected GridView gdvUserList;
    protected TextBox txtName;
    protected TextBox txtAddress;
    protected TextBox txtPhoneNo;
    protected TextBox txtUserName;
    protected TextBox txtPassword;
    protected DropDownList ddlDept;
    protected DropDownList ddlRole;
    protected HtmlTableRow trCat;
    protected CheckBoxList chkTestCat;
    protected UpdatePanel upUpdateUser;
    protected TextBox txtUpdateName;
    protected TextBox txtUpdateAddress;
    protected TextBox txtUpdatePhoneNo;
    protected TextBox txtUpdateUserName;
    protected TextBox txtUpdatePassword;
    protected DropDownList ddlUpdateDept;
    protected DropDownList ddlUpdateRole;
    protected HtmlTableRow treditCat;
    protected CheckBoxList chkEditTestCat;
    protected HiddenField hdnpwd;
    protected ModalPopupExtender mdlPopupUpdateUser;
}
