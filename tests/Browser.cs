/*
 * Acts as a small browser for the tests. One HttpClient with a cookie container keeps the session,
 * and Page holds the last HTML received. Post rebuilds a Web Forms postback from the inputs in
 * Page, so it must follow a Get or Post of the page being posted to.
 */
using System.Net;
using System.Text.RegularExpressions;

public class Browser
{
    static readonly string Site = Environment.GetEnvironmentVariable("LAB_URL") ?? "http://127.0.0.1:8080";
    readonly HttpClient client = new(new HttpClientHandler { CookieContainer = new CookieContainer() });
    public string Page = "";

    public async Task<string> Get(string path) => Page = await client.GetStringAsync(Site + path);

    public async Task<string> Post(string path, params (string Name, string Value)[] fields)
    {
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Page, "<input [^>]*>"))
        {
            string Attribute(string name) => WebUtility.HtmlDecode(Regex.Match(input.Value, $" {name}=\"([^\"]*)\"").Groups[1].Value);
            // Hidden, text and password inputs are sent, along with any checked input; unchecked
            // boxes and other input types are left out, as a browser would do.
            if (Attribute("type") is "hidden" or "text" or "password" || input.Value.Contains("checked=\"checked\""))
                form[Attribute("name")] = Attribute("value");
        }
        foreach (Match select in Regex.Matches(Page, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
        {
            // A select with no selected option posts its first option, as browsers do.
            var option = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!option.Success)
                option = Regex.Match(select.Value, "<option value=\"([^\"]*)\"");
            if (option.Success)
                form[select.Groups[1].Value] = option.Groups[1].Value;
        }
        // The given fields are applied last, so they override values scraped from the page.
        foreach (var (name, value) in fields)
            form[name] = value;
        var response = await client.PostAsync(Site + path, new FormUrlEncodedContent(form));
        return Page = await response.Content.ReadAsStringAsync();
    }
}
