/*
 * Plays a browser's part for the tests. One HttpClient with a cookie container keeps the session,
 * and Send stores each response as Page, Url, Bytes and Response for the calls that follow. Post
 * rebuilds the form from the stored Page with FormFields, adds the postback target, the button and
 * any overrides, and posts to the stored Url. Click, Row, Label and Value search the same Page by
 * regex, so a page must be loaded before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Webcon.Tests
{
	/// <summary>
	/// A browser stand-in: keeps the session cookie, and posts a page back the way its form would,
	/// with the page's own fields (__VIEWSTATE, __EVENTVALIDATION, text boxes, checked boxes, selections).
	/// </summary>
	public class WebSession
	{
		readonly HttpClient http;
		public string Page = "", Url = "";
		public byte[] Bytes;
		public HttpResponseMessage Response;

		public WebSession(string baseUrl)
		{
			// The cookie container carries the session cookie from request to request, and
			// relative URLs resolve against baseUrl.
			http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(baseUrl) };
		}

		public string Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url));

		public void Login(string user = "admin", string password = "admin")
		{
			// The login page is fetched first so its hidden state fields are posted back with the
			// credentials.
			Get("default.aspx");
			Post(new Dictionary<string, string> { { "txtUsername", user }, { "txtPasswd", password } }, "btnLogin");
		}

		/// <summary>Posts the current page back: a button click, or a __doPostBack(target, arg) link.</summary>
		public string Post(Dictionary<string, string> set = null, string button = null, string target = "", string arg = "",
			string fileField = null, string fileName = null, byte[] fileData = null)
		{
			var fields = FormFields();
			// Both postback fields are always sent, and both are empty for a button click.
			fields["__EVENTTARGET"] = target;
			fields["__EVENTARGUMENT"] = arg;
			// FormFields leaves submit inputs out, so only the button named here counts as
			// pressed; its posted value does not matter.
			if (button != null) fields[button] = "x";
			// A null value removes the field, as for an unchecked box. Any other value adds the
			// field or overwrites it.
			if (set != null) foreach (var kv in set) { if (kv.Value == null) fields.Remove(kv.Key); else fields[kv.Key] = kv.Value; }
			HttpContent content;
			if (fileField != null)
			{
				// Multipart is used only when a file is attached. The field name and the file name
				// are quoted by hand for the part's Content-Disposition, and an empty name still
				// sends a file part.
				var multi = new MultipartFormDataContent();
				foreach (var kv in fields) multi.Add(new StringContent(kv.Value), kv.Key);
				var file = new ByteArrayContent(fileData);
				file.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"" + fileField + "\"", FileName = "\"" + fileName + "\"" };
				multi.Add(file);
				content = multi;
			}
			else content = new FormUrlEncodedContent(fields);
			// The post goes to Url, where the last response actually came from after any
			// redirects.
			return Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = content });
		}

		/// <summary>Clicks the postback link whose text starts with linkText (in the grid row holding rowText).</summary>
		public string Click(string linkText, string rowText = null, Dictionary<string, string> set = null)
		{
			// Decoding the HTML turns entity-encoded quotes in href attributes back into plain
			// quotes, so the __doPostBack pattern can match.
			string html = WebUtility.HtmlDecode(rowText == null ? Page : Row(rowText));
			// Group 1 is the event target, group 2 the argument and group 3 the link's inner HTML.
			// Tags are stripped from group 3 before the prefix test, and the first matching link
			// wins.
			foreach (Match m in Regex.Matches(html, @"__doPostBack\('([^']*)','([^']*)'\)""[^>]*>(.*?)</a>", RegexOptions.Singleline))
				if (Regex.Replace(m.Groups[3].Value, "<[^>]+>", "").StartsWith(linkText))
					return Post(set, null, m.Groups[1].Value, m.Groups[2].Value);
			throw new InvalidOperationException("no link " + linkText + " in " + html);
		}

		/// <summary>The table row of the page that holds the text.</summary>
		public string Row(string text)
		{
			foreach (Match m in Regex.Matches(Page, @"<tr\b.*?</tr>", RegexOptions.Singleline))
				if (m.Value.Contains(text) && !m.Value.Substring(3).Contains("<tr")) return m.Value;
			throw new InvalidOperationException("no row with " + text);
		}

		/// <summary>The text of a label (span) of the page.</summary>
		public string Label(string id) => WebUtility.HtmlDecode(Regex.Match(Page, "id=\"" + id + "\"[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);

		/// <summary>
		/// Pages report their results, successes included, in lblError.
		/// </summary>
		public string Error => Label("lblError");

		/// <summary>The posted name of the first form field whose name ends with the id (grid cells).</summary>
		public string FieldName(string id) => FormFields().Keys.First(k => k.EndsWith(id));

		/// <summary>
		/// Returns null when no field has exactly that name.
		/// </summary>
		public string Value(string id) => FormFields().TryGetValue(id, out string v) ? v : null;

		string Send(HttpRequestMessage request)
		{
			// .Result blocks on each request, so requests run one at a time, in call order.
			Response = http.SendAsync(request).Result;
			Bytes = Response.Content.ReadAsByteArrayAsync().Result;
			// RequestMessage is the request after any redirects, so Url follows a redirect to the
			// login page too.
			Url = Response.RequestMessage.RequestUri.ToString();
			// The body is decoded as UTF-8 whatever charset the response declares.
			Page = System.Text.Encoding.UTF8.GetString(Bytes);
			return Page;
		}

		Dictionary<string, string> FormFields()
		{
			// When a name appears more than once, the later field overwrites the earlier one.
			var fields = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Page, @"<input\b([^>]*)>"))
			{
				var a = Attributes(m.Groups[1].Value);
				string type = a.ContainsKey("type") ? a["type"].ToLower() : "text";
				if (!a.ContainsKey("name") || type == "submit" || type == "file" || type == "image" || type == "button") continue;
				// Unchecked boxes and radios are not submitted. A checked one without a value
				// sends "on", as a browser does.
				if ((type == "checkbox" || type == "radio") && !a.ContainsKey("checked")) continue;
				fields[a["name"]] = a.ContainsKey("value") ? a["value"] : "on";
			}
			foreach (Match m in Regex.Matches(Page, @"<textarea\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
				fields[Attributes(m.Groups[1].Value)["name"]] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
			foreach (Match m in Regex.Matches(Page, @"<select\b([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				var options = Regex.Matches(m.Groups[2].Value, @"<option\b([^>]*)>").Cast<Match>().Select(o => Attributes(o.Groups[1].Value)).ToList();
				// The form takes the selected option, else the first; a select without options
				// sends nothing.
				var sel = options.FirstOrDefault(o => o.ContainsKey("selected")) ?? options.FirstOrDefault();
				if (sel != null) fields[Attributes(m.Groups[1].Value)["name"]] = sel["value"];
			}
			return fields;
		}

		static Dictionary<string, string> Attributes(string tag)
		{
			var a = new Dictionary<string, string>();
			// Only double-quoted name="value" attributes are found, so a bare checked or selected
			// counts only when written as checked="checked" or selected="selected".
			foreach (Match m in Regex.Matches(tag, @"([\w:-]+)=""([^""]*)"""))
				a[m.Groups[1].Value.ToLower()] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return a;
		}
	}
}
