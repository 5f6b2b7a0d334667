/*
 * Drives the site over HTTP the way a browser does full postbacks, keeping one HttpClient whose
 * cookie container carries the session from request to request. Get and Post both go through Send,
 * which stores the final path and query in Url and the body in Html. Post rebuilds the form from
 * Html with Fields, applies the caller's changes and the __EVENTTARGET and __EVENTARGUMENT values,
 * then posts to the form's action resolved against Url. Fields, Post and Name all read Html, so a
 * Get must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

/// <summary>Posts a page's own form back as a browser would (full postbacks), against the started site.</summary>
public class Browser
{
    /// <summary>
    /// Every path is appended to this base, so paths must begin with "/".
    /// </summary>
    public const string Site = "http://127.0.0.1:8080";
    /// <summary>
    /// Each Browser has its own cookie container, so a new instance starts with no cookies.
    /// </summary>
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public Browser()
    {
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
    }
    public string Url { get; private set; }
    public string Html { get; private set; }

    public Browser Get(string path, string referrer = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Site + path);
        if (referrer != null) request.Headers.Referrer = new Uri(Site + referrer);
        return Send(request);
    }

    private Browser Send(HttpRequestMessage request)
    {
        var response = client.SendAsync(request).Result;
        Url = response.RequestMessage.RequestUri.PathAndQuery;
        // The body is read before the status check so that the exception message carries the error
        // page.
        Html = response.Content.ReadAsStringAsync().Result;
        if (!response.IsSuccessStatusCode) throw new Exception(Url + ": " + (int)response.StatusCode + "\n" + Html);
        return this;
    }

    /// <summary>The form's fields as the page rendered them.</summary>
    public Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        // Tags are found by regex, and Attr only sees double-quoted attribute values.
        foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
        {
            string type = Attr(input.Value, "type") ?? "text", name = Attr(input.Value, "name");
            // Buttons are left out here; one is posted only when Post is given its name.
            if (name == null || type == "submit" || type == "button" || type == "image") continue;
            // A checkbox or radio counts as checked when the text "checked" appears anywhere in
            // its tag; unchecked ones are not posted.
            if ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked")) continue;
            if (input.Value.Contains("disabled=")) continue;
            // A checkbox with no value posts "on"; a later input with the same name overwrites an
            // earlier one.
            fields[name] = WebUtility.HtmlDecode(Attr(input.Value, "value") ?? (type == "checkbox" ? "on" : ""));
        }
        // Singleline lets option lists span lines; the lazy group stops at the first closing tag.
        foreach (Match select in Regex.Matches(Html, "<select[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[1].Value, "<option[^>]*>").Cast<Match>().Select(o => o.Value).ToList();
            // With no selected option the first one is posted; a select with no options is
            // skipped.
            string chosen = options.FirstOrDefault(o => o.Contains("selected")) ?? options.FirstOrDefault();
            if (chosen != null && Attr(select.Value, "name") != null && !select.Value.StartsWith("<select disabled"))
                fields[Attr(select.Value, "name")] = WebUtility.HtmlDecode(Attr(chosen, "value"));
        }
        return fields;
    }

    /// <summary>Posts the form with some fields changed (null removes one), raising eventTarget or clicking a button.</summary>
    public Browser Post(Dictionary<string, string> changes = null, string eventTarget = "", string eventArgument = "", string button = null)
    {
        var fields = Fields();
        foreach (var change in changes ?? new Dictionary<string, string>())
            if (change.Value == null) fields.Remove(change.Key); else fields[change.Key] = change.Value;
        fields["__EVENTTARGET"] = eventTarget;
        fields["__EVENTARGUMENT"] = eventArgument;
        if (button != null) fields[button] = "OK";
        string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        // Example: Url "/a/b.aspx?x=1" and action "./c.aspx" give "/a/" + "c.aspx".
        string path = Url.Substring(0, Url.LastIndexOf('/') + 1) + action.TrimStart('.', '/');
        // An absolute action replaces the resolved path.
        if (action.StartsWith("/")) path = action;
        var request = new HttpRequestMessage(HttpMethod.Post, Site + path) { Content = new FormUrlEncodedContent(fields) };
        request.Headers.Referrer = new Uri(Site + Url);
        return Send(request);
    }

    /// <summary>The name of the form field whose name ends with the given server ID.</summary>
    public string Name(string id)
    {
        // Matches every name attribute in document order; First throws when none equals id or ends
        // with "$" + id, so "x$y$Price" is found by "Price".
        return Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value)
            .First(n => n == id || n.EndsWith("$" + id));
    }

    public static string Attr(string tag, string name)
    {
        // The leading whitespace keeps "data-name=" from matching "name"; the name is put into the
        // pattern unescaped.
        var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }
}
