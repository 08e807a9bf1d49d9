/*
 * Acts as a small browser for the site tests. One instance keeps a CookieContainer across
 * requests, so a signed-in session carries over, and stores the last response's body, final URL
 * and status. Get and Send make requests and retry empty replies. Post rebuilds the last page's
 * form from its HTML with regular expressions, overrides the given fields, adds the pressed button
 * or postback target and posts to the form's action; Text reads one control from the last page.
 * GetFrom skips all of this and writes a raw HTTP/1.0 request over a socket bound to a chosen
 * local address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Web.Tests
{
    /// <summary>
    /// A small web client for WebForms pages: keeps the cookies (session), and posts a page's form
    /// back with its inputs as rendered, the fields given by control id and the button pressed.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Shared by every request of this instance, so cookies set by the site, such as the
        /// session, are sent back on later calls. GetFrom does not use it.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// Body and final URL (after redirects) of the last response; Post and Text read them, so a
        /// page must be fetched first.
        /// </summary>
        public string Html, Url;
        public HttpStatusCode Status;
        /// <summary>
        /// In milliseconds, applied to the whole request and to each read or write; 300000 is five
        /// minutes.
        /// </summary>
        public int Timeout = 300000;
        readonly string root;

        public Browser(string root) { this.root = root; }

        /// <summary>
        /// path is resolved against root: a leading slash replaces root's path, a relative path is
        /// appended to its folder.
        /// </summary>
        public string Get(string path) { return Send(new Uri(new Uri(root), path), null); }

        /// <summary>A GET sent from another local address; the reply's body.</summary>
        public string GetFrom(IPAddress from, string path)
        {
            var url = new Uri(new Uri(root), path);
            // Binding to port 0 lets the system pick the local port while fixing the source
            // address the server sees.
            using (var client = new System.Net.Sockets.TcpClient(new IPEndPoint(from, 0)))
            {
                client.Connect(url.Host, url.Port);
                var stream = client.GetStream();
                // HTTP/1.0 without keep-alive lets the server close the connection after replying,
                // which is what ends ReadToEnd below.
                byte[] request = Encoding.ASCII.GetBytes("GET " + url.PathAndQuery + " HTTP/1.0\r\nHost: " + url.Authority + "\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string reply = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                // The headers end at the first blank line; everything after it is returned as the
                // body.
                return reply.Substring(reply.IndexOf("\r\n\r\n") + 4);
            }
        }

        /// <summary>
        /// A null body sends a GET; any other body is sent as a form-encoded POST.
        /// </summary>
        public string Send(Uri url, string body)
        {
            // A request that is running when the site restarts (the setup wizard rewrites
            // web.config) comes back empty: it is sent again, as a user would.
            for (int i = 0; i < 5 && SendOnce(url, body).Length == 0; i++) System.Threading.Thread.Sleep(2000);
            // At most five attempts are made, each empty one followed by a two-second wait; if all
            // are empty, the returned Html is empty.
            return Html;
        }

        string SendOnce(Uri url, string body)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            // Giving the request the shared container makes it send and collect this instance's
            // cookies.
            req.CookieContainer = Cookies;
            // A null proxy sends straight to the site instead of through the system proxy.
            req.Proxy = null;
            req.UserAgent = "Mozilla/5.0";
            req.Timeout = req.ReadWriteTimeout = Timeout;
            if (body != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            // An error status makes GetResponse throw; the response attached to the exception is
            // used, so error pages are read like any other. Failures with no response, such as a
            // refused connection, still throw.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                Status = resp.StatusCode;
                // ResponseUri follows redirects, so Url is the page actually shown; Post resolves
                // the form's action against it.
                Url = resp.ResponseUri.ToString();
                Html = reader.ReadToEnd();
            }
            return Html;
        }

        /// <summary>
        /// Posts the form of the last page. fields: control id, value, control id, value, ...; a
        /// null value drops the field (unchecks a box). button: id of a submit button, or of a
        /// link button (its __doPostBack target).
        /// </summary>
        public string Post(string button, params string[] fields)
        {
            // A list rather than a dictionary keeps the page's field order and allows one name
            // more than once.
            var form = new List<KeyValuePair<string, string>>();
            // Hidden inputs, such as the WebForms view state, are collected here too, so the
            // postback carries them back.
            foreach (Match m in Regex.Matches(Html, @"<input\b[^>]*>"))
            {
                string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
                // No button is sent here; only the pressed one is added below. Inputs without a
                // name are skipped.
                if (name == null || type == "submit" || type == "button" || type == "image") continue;
                // Unchecked radios and checkboxes are left out as a browser does; a checked box
                // without a value sends "on".
                if ((type == "radio" || type == "checkbox") && Attr(m.Value, "checked") == null) continue;
                form.Add(new KeyValuePair<string, string>(name, Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "")));
            }
            foreach (Match m in Regex.Matches(Html, @"<textarea\b[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                form.Add(new KeyValuePair<string, string>(Attr(m.Value, "name"), WebUtility.HtmlDecode(m.Groups[1].Value).TrimStart('\r', '\n')));
            foreach (Match m in Regex.Matches(Html, @"<select\b[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The first option marked selected is sent, else the first option; a select with
                // no options sends nothing.
                Match o = Regex.Match(m.Groups[1].Value, @"<option\b[^>]*selected[^>]*>");
                if (!o.Success) o = Regex.Match(m.Groups[1].Value, @"<option\b[^>]*>");
                if (o.Success) form.Add(new KeyValuePair<string, string>(Attr(m.Value, "name"), Attr(o.Value, "value")));
            }
            // fields is read in pairs, so its length must be even. Example: ("ctlHostTextBox",
            // "www") finds the key ending in "$ctlHostTextBox", removes every entry with that key
            // and adds "www" under it.
            for (int i = 0; i < fields.Length; i += 2)
            {
                // An id matching no rendered field is used as the name itself, which lets a field
                // absent from the page, such as an unchecked box, be posted under its full name.
                string name = FieldName(form, fields[i]) ?? fields[i];
                form.RemoveAll(f => f.Key == name);
                // A null value only removes, which is how a checkbox is unchecked.
                if (fields[i + 1] != null) form.Add(new KeyValuePair<string, string>(name, fields[i + 1]));
            }
            // The button input is matched by its name, either exactly or as the part after a '$'
            // naming-container prefix.
            Match submit = Regex.Match(Html, @"<input\b[^>]*name=""([^""]*\$)?" + Regex.Escape(button) + @"""[^>]*>");
            if (submit.Success) form.Add(new KeyValuePair<string, string>(Attr(submit.Value, "name"), Attr(submit.Value, "value")));
            else
            {
                // Otherwise the decoded HTML is searched for a __doPostBack call whose target ends
                // with the id; its full target replaces the __EVENTTARGET taken from the hidden
                // input. The first match wins, so in a list the first row's link is used.
                Match link = Regex.Match(WebUtility.HtmlDecode(Html), @"__doPostBack\('([^']*" + Regex.Escape(button) + @")'");
                // The message carries the URL and HTML of the page that lacked the button.
                if (!link.Success) throw new InvalidOperationException("no button " + button + " in " + Url + ":\n" + Html);
                form.RemoveAll(f => f.Key == "__EVENTTARGET");
                form.Add(new KeyValuePair<string, string>("__EVENTTARGET", link.Groups[1].Value));
            }
            // The first form's action is resolved against the current URL, so a relative action
            // posts back within the same folder.
            string action = Attr(Regex.Match(Html, @"<form\b[^>]*>").Value, "action");
            var body = new StringBuilder();
            // Keys and values are percent-encoded and a null value is sent empty; the trailing '&'
            // leaves an empty pair at the end.
            foreach (var f in form) body.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? "")).Append('&');
            return Send(new Uri(new Uri(Url), action), body.ToString());
        }

        /// <summary>The text of a control by id (a label's inner text or an input's value).</summary>
        public string Text(string id)
        {
            // The id may have a prefix ending in '_', as WebForms renders nested ids such as
            // ContentPlaceHolder1_ctlDomainTextBox; a list row is addressed with its suffix, as in
            // ctlStateLabel_0.
            Match m = Regex.Match(Html, @"<(\w+)\b[^>]*id=""(\w+_)?" + id + @"""[^>]*>");
            if (!m.Success) return null;
            // For an input the value attribute is the text; any other element gives its decoded
            // inner HTML up to the first closing tag of the same name.
            if (m.Groups[1].Value == "input") return Attr(m.Value, "value");
            Match inner = Regex.Match(Html.Substring(m.Index + m.Length), @"^(.*?)</" + m.Groups[1].Value + ">", RegexOptions.Singleline);
            return WebUtility.HtmlDecode(inner.Groups[1].Value);
        }

        /// <summary>
        /// Gives the posted name for a control id: the exact name, or one ending in "$id" as
        /// WebForms names nested controls. The first match in page order wins; null if none.
        /// </summary>
        static string FieldName(List<KeyValuePair<string, string>> form, string id)
        {
            foreach (var f in form) if (f.Key == id || f.Key.EndsWith("$" + id)) return f.Key;
            return null;
        }

        /// <summary>
        /// Returns the decoded value of name="..." in a tag. A bare attribute such as checked or
        /// selected gives its own name, an absent one null; only double-quoted values are read.
        /// </summary>
        static string Attr(string tag, string name)
        {
            // The leading whitespace in the pattern keeps an attribute name from matching the tail
            // of a longer one.
            Match m = Regex.Match(tag, @"\s" + name + @"=""([^""]*)""");
            if (m.Success) return WebUtility.HtmlDecode(m.Groups[1].Value);
            return Regex.IsMatch(tag, @"\s" + name + @"[\s/>]") ? name : null;
        }
    }
}
