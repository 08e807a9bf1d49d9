<%@ WebHandler Language="C#" Class="ValidateCode" %>
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// Captcha image of user/signup.aspx: a new code in the session value "vcode" on each request.
/// </summary>
public class ValidateCode : IHttpHandler, IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        string code = new Random().Next(1000, 10000).ToString();
        context.Session["vcode"] = code;
        using (Bitmap bmp = new Bitmap(60, 22))
        using (Graphics g = Graphics.FromImage(bmp))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.White);
            g.DrawString(code, new Font(FontFamily.GenericSansSerif, 12), Brushes.Black, 4, 2);
            bmp.Save(ms, ImageFormat.Png);
            context.Response.ContentType = "image/png";
            ms.WriteTo(context.Response.OutputStream);
        }
    }

    public bool IsReusable { get { return false; } }
}
