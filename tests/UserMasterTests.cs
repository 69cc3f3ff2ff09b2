/*
 * Drives the login and user master pages end to end over HTTP, signing in through Browser and
 * checking the returned HTML with regular expressions. The helpers scrape ids, option values and
 * postback targets from the current Page, so each must run right after the page holding those
 * controls was loaded. Fresh logins from NewLogin keep tests apart from one another and from
 * earlier runs. StoredPassword reads the LabDB table directly to check what was saved.
 */
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

public class UserMasterTests
{
    const string Page = "/MasterForms/UserMaster.aspx";

    /// <summary>
    /// "u" plus the first ten hex digits of a new Guid gives an 11-character login, for example
    /// u3f2a9c1b7e.
    /// </summary>
    static string NewLogin() => "u" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Loading the protected page first leaves the login form in Page, so the login Post can carry
    /// that form's hidden state fields.
    /// </summary>
    static async Task<Browser> SignIn(string login, string password)
    {
        var browser = new Browser();
        await browser.Get(Page);
        await browser.Post("/frmLogin.aspx", ("txtLoginID", login), ("txtPassword", password), ("btnLogin", "Sign in"));
        return browser;
    }

    /// <summary>
    /// Returns the value of the option whose text equals text in the named select, or "" when none
    /// matches.
    /// </summary>
    static string Option(string page, string select, string text) =>
        Regex.Match(page, $"<select name=\"{select}\".*?value=\"([^\"]*)\">{text}<", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// Matches one whole table row holding a cell that is exactly the login; the (?!&lt;/tr&gt;)
    /// steps keep the match inside a single row.
    /// </summary>
    static string Row(string page, string login) =>
        Regex.Match(page, $"<tr>(?:(?!</tr>).)*<td>{login}</td>(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value;

    /// <summary>
    /// Returns the attributes of the checkbox input just before the label with the category text in
    /// the named CheckBoxList table, so callers can look for checked or build a tick from it.
    /// </summary>
    static string CategoryBox(string page, string list, string category) =>
        Regex.Match(page, $"<table id=\"{list}\">.*?<input ([^>]*)/><label [^>]*>{category}<", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// Turns an input's attributes into a form field; a checkbox with no value attribute posts
    /// "on", as browsers send.
    /// </summary>
    static (string, string) Tick(string input) => (Regex.Match(input, "name=\"([^\"]*)\"").Groups[1].Value,
        Regex.Match(input, "value=\"([^\"]*)\"") is { Success: true } value ? value.Groups[1].Value : "on");

    /// <summary>
    /// The password is always pw plus the login, which later sign-ins rely on. Option and checkbox
    /// values are read from browser.Page, so that must be the user master page.
    /// </summary>
    static Task<string> AddUser(Browser browser, string login, string role = "Administrator", params string[] categories) =>
        browser.Post(Page, [("txtName", "Name " + login), ("txtAddress", "Lab street"), ("txtPhoneNo", "555-0199"), ("txtUserName", login),
            ("txtPassword", "pw" + login), ("ddlDept", Option(browser.Page, "ddlDept", "Chemistry")), ("ddlRole", Option(browser.Page, "ddlRole", role)),
            .. categories.Select(c => Tick(CategoryBox(browser.Page, "chkTestCat", c))), ("btnSaveUser", "Save")]);

    /// <summary>
    /// Clicks the row's name link by posting the __doPostBack target taken from it; the quotes
    /// around the target are HTML-encoded as &amp;#39;.
    /// </summary>
    static Task<string> View(Browser browser, string login) =>
        browser.Post(Page, ("__EVENTTARGET", Regex.Match(Row(browser.Page, login), "__doPostBack\\(&#39;([^&]*)&#39;").Groups[1].Value));

    /// <summary>
    /// Ticks the first input in each named row, its checkbox, and presses Delete User in one
    /// postback.
    /// </summary>
    static Task<string> Delete(Browser browser, params string[] logins) =>
        browser.Post(Page, [.. logins.Select(l => Tick(Regex.Match(Row(browser.Page, l), "<input [^>]*>").Value)), ("btnDeleteUser", "Delete User")]);

    /// <summary>
    /// Reads the saved hash straight from tbUserMaster on the local MariaDB, bypassing the site.
    /// </summary>
    static string StoredPassword(string login)
    {
        using var db = new MySqlConnection("Server=127.0.0.1;User ID=lab;Password=lab;Database=LabDB");
        db.Open();
        using var command = new MySqlCommand("SELECT UserLoginPass FROM tbUserMaster WHERE UserLoginID = @login", db);
        command.Parameters.AddWithValue("@login", login);
        return (string)command.ExecuteScalar()!;
    }

    /// <summary>
    /// Collects the text of every lnkName_n link, which is the grid's Name column in page order.
    /// </summary>
    static List<string> Names(string page) => Regex.Matches(page, "lnkName_\\d+\" href=[^>]*>([^<]*)<").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Without a session the user master page shows the login form; a wrong password keeps it there
    /// with the error, and the right one reaches the grid.
    /// </summary>
    [Fact]
    public async Task SignIn_RedirectsWithoutSession_RefusesWrongPassword_AdmitsAdministrator()
    {
        var browser = new Browser();
        Assert.Contains("txtLoginID", await browser.Get(Page));
        await browser.Post("/frmLogin.aspx", ("txtLoginID", "admin"), ("txtPassword", "wrong"), ("btnLogin", "Sign in"));
        Assert.Contains("Wrong login ID or password", browser.Page);
        Assert.Contains("txtLoginID", await browser.Get(Page));
        await browser.Post("/frmLogin.aspx", ("txtLoginID", "admin"), ("txtPassword", "admin"), ("btnLogin", "Sign in"));
        Assert.NotEmpty(Names(browser.Page));
    }

    [Fact]
    public async Task List_ShowsUsersDepartmentsAndRoles()
    {
        var page = (await SignIn("admin", "admin")).Page;
        Assert.NotEmpty(Names(page));
        Assert.NotEmpty(Option(page, "ddlDept", "Microbiology"));
        Assert.NotEmpty(Option(page, "ddlRole", "Testing Personnel"));
    }

    /// <summary>
    /// Six users are added before paging. Posting the Page$2 and Sort$UserNm arguments does what a
    /// pager or header click would, and the second sort on the same column is expected to reverse
    /// the first.
    /// </summary>
    [Fact]
    public async Task List_PagesAndSortsByHeader()
    {
        var admin = await SignIn("admin", "admin");
        for (int i = 0; i < 6; i++)
            await AddUser(admin, NewLogin());
        var first = Names(await admin.Get(Page));
        await admin.Post(Page, ("__EVENTTARGET", "gdvUserList"), ("__EVENTARGUMENT", "Page$2"));
        Assert.NotEmpty(Names(admin.Page));
        Assert.Empty(Names(admin.Page).Intersect(first));
        await admin.Post(Page, ("__EVENTTARGET", "gdvUserList"), ("__EVENTARGUMENT", "Sort$UserNm"));
        Assert.Equal(Names(admin.Page).Order(StringComparer.OrdinalIgnoreCase), Names(admin.Page));
        await admin.Post(Page, ("__EVENTTARGET", "gdvUserList"), ("__EVENTARGUMENT", "Sort$UserNm"));
        Assert.Equal(Names(admin.Page).OrderDescending(StringComparer.OrdinalIgnoreCase), Names(admin.Page));
    }

    /// <summary>
    /// After the duplicate is refused, the new user signs in and adds someone under its own
    /// session, which is what the final delete refusal is expected to follow from.
    /// </summary>
    [Fact]
    public async Task AddUser_SavesOnce_RefusesSameLogin_WritesAudit()
    {
        var admin = await SignIn("admin", "admin");
        Assert.Contains("document.getElementById('btnAddUser').onclick", admin.Page);
        var login = NewLogin();
        Assert.Contains("alert('New Record Saved Successfully. ')", await AddUser(admin, login));
        Assert.Contains($"<td>{login}</td>", admin.Page);
        Assert.Contains("alert('Record Already Exists. ')", await AddUser(admin, login));
        await AddUser(await SignIn(login, "pw" + login), NewLogin());
        await admin.Get(Page);
        Assert.Contains($"Cannot Delete Name {login} Because", await Delete(admin, login));
    }

    /// <summary>
    /// Posting with __EVENTTARGET set to the role list mimics its auto-postback. The category list
    /// shows only for Testing Personnel, in the add form and in the update form opened by View.
    /// </summary>
    [Fact]
    public async Task TestingPersonnelRole_ShowsTestCategories()
    {
        var admin = await SignIn("admin", "admin");
        await admin.Post(Page, ("__EVENTTARGET", "ddlRole"), ("ddlRole", Option(admin.Page, "ddlRole", "Testing Personnel")));
        Assert.NotEmpty(CategoryBox(admin.Page, "chkTestCat", "Water"));
        await admin.Post(Page, ("__EVENTTARGET", "ddlRole"), ("ddlRole", Option(admin.Page, "ddlRole", "Reviewer")));
        Assert.DoesNotContain("chkTestCat", admin.Page);
        var login = NewLogin();
        await AddUser(admin, login);
        Assert.DoesNotContain("chkEditTestCat", await View(admin, login));
        await admin.Post(Page, ("__EVENTTARGET", "ddlUpdateRole"), ("ddlUpdateRole", Option(admin.Page, "ddlUpdateRole", "Testing Personnel")));
        Assert.NotEmpty(CategoryBox(admin.Page, "chkEditTestCat", "Water"));
    }

    [Fact]
    public async Task ViewUser_OpensUpdateFormFilledIn_CategoriesTicked()
    {
        var admin = await SignIn("admin", "admin");
        await admin.Post(Page, ("__EVENTTARGET", "ddlRole"), ("ddlRole", Option(admin.Page, "ddlRole", "Testing Personnel")));
        string login = NewLogin(), without = NewLogin();
        await AddUser(admin, without, "Testing Personnel");
        await AddUser(admin, login, "Testing Personnel", "Water", "Soil");
        await View(admin, login);
        // The popup script sets the update panel visible, which means the server showed the popup
        // during this postback.
        Assert.Contains("getElementById('pnlUpdateUser');p.style.display=''", admin.Page);
        // Depends on the text box rendering value before name; a change in attribute order breaks
        // the match without any change in behaviour.
        Assert.Contains($"value=\"{login}\" name=\"txtUpdateUserName\"", admin.Page);
        Assert.Matches("<option selected=\"selected\" value=\"\\d+\">Testing Personnel<", Regex.Match(admin.Page, "<select name=\"ddlUpdateRole\".*?</select>", RegexOptions.Singleline).Value);
        Assert.Contains("checked", CategoryBox(admin.Page, "chkEditTestCat", "Water"));
        Assert.DoesNotContain("checked", CategoryBox(admin.Page, "chkEditTestCat", "Food"));
        Assert.Contains("checked", CategoryBox(admin.Page, "chkEditTestCat", "Soil"));
        // Viewing a user with no categories right after one with categories checks that the ticks
        // are cleared, not carried over.
        await View(admin, without);
        Assert.DoesNotContain("checked", CategoryBox(admin.Page, "chkEditTestCat", "Water"));
    }

    /// <summary>
    /// A user edits their own record with an empty password. Signing in again with the old
    /// password, and the stored value not holding it in plain text, show that the stored hash was
    /// kept.
    /// </summary>
    [Fact]
    public async Task UpdateUser_Saves_KeepsStoredPasswordWhenEmpty_WritesAudit()
    {
        var admin = await SignIn("admin", "admin");
        var login = NewLogin();
        await AddUser(admin, login);
        var user = await SignIn(login, "pw" + login);
        await View(user, login);
        // Only the name and password are given; every other update field comes from the filled-in
        // form that Post scrapes.
        await user.Post(Page, ("txtUpdateName", "Renamed " + login), ("txtUpdatePassword", ""), ("btnUpdate", "Update"));
        Assert.Contains("alert('Record Updated Successfully. ')", user.Page);
        Assert.Contains($">Renamed {login}</a>", user.Page);
        Assert.Contains($"<td>{login}</td>", (await SignIn(login, "pw" + login)).Page);
        Assert.DoesNotContain("pw" + login, StoredPassword(login));
        await admin.Get(Page);
        Assert.Contains($"Cannot Delete Renamed {login} Because", await Delete(admin, login));
    }

    /// <summary>
    /// actor acts by deleting gone, and spare never acts. When admin deletes both, spare is removed
    /// and actor is refused with the in-use alert.
    /// </summary>
    [Fact]
    public async Task DeleteUsers_RemovesUnused_RefusesUserInUse_WritesAudit()
    {
        var admin = await SignIn("admin", "admin");
        string actor = NewLogin(), gone = NewLogin(), spare = NewLogin();
        foreach (var login in new[] { actor, gone, spare })
            await AddUser(admin, login);
        var user = await SignIn(actor, "pw" + actor);
        Assert.Contains("alert('Record Deleted Successfully. ')", await Delete(user, gone));
        Assert.DoesNotContain($"<td>{gone}</td>", user.Page);
        await admin.Get(Page);
        Assert.Contains($"alert('Cannot Delete Name {actor} Because It is in used')", await Delete(admin, actor, spare));
        Assert.DoesNotContain($"<td>{spare}</td>", admin.Page);
        Assert.Contains($"<td>{actor}</td>", admin.Page);
    }

    [Fact]
    public async Task Grid_RowBoxesUntickHeaderThroughChildClick()
    {
        var page = (await SignIn("admin", "admin")).Page;
        // Finds the header checkbox id from its CheckAll handler.
        var header = Regex.Match(page, "id=\"([^\"]*)\" type=\"checkbox\" name=\"[^\"]*\\$ChkAll\" onclick=\"CheckAll\\(this\\);\"").Groups[1].Value;
        Assert.NotEmpty(header);
        // Every row checkbox named ...$Chk must call ChildClick with the header's id, the quotes
        // encoded as &#39;.
        Assert.Equal(Regex.Matches(page, "name=\"[^\"]*\\$Chk\"").Count, Regex.Matches(page, $"onclick=\"javascript:ChildClick\\(this,&#39;{header}&#39;\\);\"").Count);
    }
}
