<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UserMaster.aspx.cs" Inherits="MasterForms_UserMaster" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>User Master</title>
    <script type="text/javascript">
        function GridBoxes(e) {
            while (e.tagName != 'TABLE') e = e.parentNode;
            return e.getElementsByTagName('input');
        }
        function Box(e) {
            return e.getElementsByTagName('input')[0] || e;
        }
        function CheckAll(e) {
            var header = Box(e), boxes = GridBoxes(header);
            for (var i = 0; i < boxes.length; i++)
                if (boxes[i].type == 'checkbox') boxes[i].checked = header.checked;
        }
        function ChildClick(e, headerId) {
            var header = document.getElementById(headerId), boxes = GridBoxes(header);
            header.checked = Box(e).checked;
            for (var i = 0; i < boxes.length; i++)
                if (boxes[i].type == 'checkbox' && boxes[i] != header && !boxes[i].checked) header.checked = false;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="lblMsg" runat="server" Text="No users found" Visible="false" />
        <asp:GridView ID="gdvUserList" runat="server" AutoGenerateColumns="false" DataKeyNames="UserId" AllowPaging="true" PageSize="5" AllowSorting="true"
            OnRowCommand="gdvUserList_RowCommand" OnSorting="gdvUserList_Sorting" OnPageIndexChanging="gdvUserList_PageIndexChanging" OnRowCreated="gdvUserList_RowCreated">
            <Columns>
                <asp:TemplateField>
                    <HeaderTemplate><asp:CheckBox ID="ChkAll" runat="server" onclick="CheckAll(this);" /></HeaderTemplate>
                    <ItemTemplate><asp:CheckBox ID="Chk" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Name" SortExpression="UserNm">
                    <ItemTemplate><asp:LinkButton ID="lnkName" runat="server" CommandName="View" CommandArgument='<%# Eval("UserId") %>' Text='<%# Eval("UserNm") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="UserLoginID" HeaderText="Login ID" SortExpression="UserLoginID" />
                <asp:BoundField DataField="RoleNm" HeaderText="Role" SortExpression="RoleNm" />
                <asp:BoundField DataField="DeptNm" HeaderText="Department" SortExpression="DeptNm" />
                <asp:BoundField DataField="UserPhone" HeaderText="Phone No" SortExpression="UserPhone" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="btnAddUser" runat="server" Text="Add User" OnClick="btnAddUser_Click" />
        <asp:Button ID="btnDeleteUser" runat="server" Text="Delete User" OnClick="btnDeleteUser_Click" />

        <asp:Panel ID="pnlAddUser" runat="server">
            <table>
                <tr><td>Name</td><td><asp:TextBox ID="txtName" runat="server" /></td></tr>
                <tr><td>Address</td><td><asp:TextBox ID="txtAddress" runat="server" /></td></tr>
                <tr><td>Phone No</td><td><asp:TextBox ID="txtPhoneNo" runat="server" /></td></tr>
                <tr><td>Login ID</td><td><asp:TextBox ID="txtUserName" runat="server" /></td></tr>
                <tr><td>Password</td><td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td></tr>
                <tr><td>Department</td><td><asp:DropDownList ID="ddlDept" runat="server" /></td></tr>
            </table>
            <asp:UpdatePanel ID="upAddUser" runat="server">
                <ContentTemplate>
                    <table>
                        <tr><td>Role</td><td><asp:DropDownList ID="ddlRole" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlRole_SelectedIndexChanged" /></td></tr>
                        <tr id="trCat" runat="server"><td>Test Categories</td><td><asp:CheckBoxList ID="chkTestCat" runat="server" /></td></tr>
                    </table>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:Button ID="btnSaveUser" runat="server" Text="Save" OnClick="btnSaveUser_Click" />
            <asp:Button ID="btnCancelAdd" runat="server" Text="Cancel" />
        </asp:Panel>
        <ajaxToolkit:ModalPopupExtender ID="mdlPopupAddUser" runat="server" TargetControlID="btnAddUser" PopupControlID="pnlAddUser" CancelControlID="btnCancelAdd" />

        <asp:Panel ID="pnlUpdateUser" runat="server">
            <asp:UpdatePanel ID="upUpdateUser" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <table>
                        <tr><td>Name</td><td><asp:TextBox ID="txtUpdateName" runat="server" /></td></tr>
                        <tr><td>Address</td><td><asp:TextBox ID="txtUpdateAddress" runat="server" /></td></tr>
                        <tr><td>Phone No</td><td><asp:TextBox ID="txtUpdatePhoneNo" runat="server" /></td></tr>
                        <tr><td>Login ID</td><td><asp:TextBox ID="txtUpdateUserName" runat="server" /></td></tr>
                        <tr><td>Password</td><td><asp:TextBox ID="txtUpdatePassword" runat="server" TextMode="Password" /></td></tr>
                        <tr><td>Department</td><td><asp:DropDownList ID="ddlUpdateDept" runat="server" /></td></tr>
                        <tr><td>Role</td><td><asp:DropDownList ID="ddlUpdateRole" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUpdateRole_SelectedIndexChanged" /></td></tr>
                        <tr id="treditCat" runat="server"><td>Test Categories</td><td><asp:CheckBoxList ID="chkEditTestCat" runat="server" /></td></tr>
                    </table>
                    <asp:HiddenField ID="hdnpwd" runat="server" />
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
            <asp:Button ID="btnCancelUpdate" runat="server" Text="Cancel" />
        </asp:Panel>
        <ajaxToolkit:ModalPopupExtender ID="mdlPopupUpdateUser" runat="server" PopupControlID="pnlUpdateUser" CancelControlID="btnCancelUpdate" />
    </form>
</body>
</html>
