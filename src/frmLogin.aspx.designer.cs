using System.Web.UI.WebControls;

public partial class frmLogin
{
    protected TextBox txtLoginID;
    protected TextBox txtPassword;
    protected Label lblMsg;
}
