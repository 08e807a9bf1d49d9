/*
 * Edits the network blocks belonging to one named netmark, chosen by the "mark" query string. On
 * first load BindData writes that mark's blocks into a text box, one "IP/Mask" per line, and
 * builds a link for every known mark name. Submitting parses each line back into a Netmark and
 * passes the whole set to LogicControl.SetNetmarks for that mark. mark starts empty on every
 * request and is set in InitPage, which Page_Load runs before the click handler reads it.
 */
using System;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.Web;
using Alnedex.Net;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;

public partial class manage_ipaddressmarks : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    string mark = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }

    public void BindData()
    {
        using (var logic = new LogicControl())
        {
            var netmarks = logic.GetNetmarks(mark);
            foreach (var item in netmarks)
            {
                ctlIPListTextBox.Text += item.IP + "/" + item.Mask + "\r\n";
                // Level is a single box for the whole mark, and each item overwrites it, so the
                // box ends up showing the last item's level.
                ctlLevelTextBox.Text = item.Level.ToString();
            }

            var marks = logic.GetNetmarkNames();


            ctlMarkLinkLabel.Text = "";
            foreach (string item in marks)
                ctlMarkLinkLabel.Text += "<a href=\"?mark=" + Server.UrlEncode(item) + "\">" + Server.HtmlEncode(item) + "</a> | ";
        }
    }
    public void DrawPage()
    {
        ctlMarkNameLabel.Text = Server.HtmlEncode(mark);
        if (ctlMarkNameLabel.Text == "")
            ctlMarkNameLabel.Text = "无";

        BindData();
    }
    public void InitPage()
    {
        if (!String.IsNullOrEmpty(Request.QueryString["mark"]))
            mark = Request.QueryString["mark"];


        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        ctlMessageLabel.Text = "";
        if (String.IsNullOrEmpty(mark))
        {
            WebForms.MessageBox("请指定网络线路标记");
            WebForms.RefreshPage();
            return;
        }

        // Splitting on both "\r" and "\n" with RemoveEmptyEntries accepts either line ending and
        // drops blank lines.
        string[] rowlist = ctlIPListTextBox.Text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        bool error = false;
        System.Collections.ArrayList listArray = new System.Collections.ArrayList();
        foreach (string item in rowlist)
        {
            string[] ipblock = item.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                System.Net.IPAddress ipaddress = System.Net.IPAddress.Parse(ipblock[0]);
                int mask = int.Parse(ipblock[1]);
                byte[] addressBytes = ipaddress.GetAddressBytes();
                Array.Reverse(addressBytes);
                Netmark nm = new Netmark();
                nm.IP = ipaddress;
                nm.Mask = mask;
                nm.Offset = NetworkAddressFormat.GetNetmaskSubnetHostTotal(mask);
                nm.Address = BitConverter.ToUInt32(addressBytes, 0);
                nm.Mark = mark;
                // The level is parsed inside the loop, so level text that cannot be parsed makes
                // every line fail.
                nm.Level = int.Parse(ctlLevelTextBox.Text);
                listArray.Add(nm);
            }
            catch
            {
                error = true;
                ctlMessageLabel.Text += "行出错：" + Server.HtmlEncode(item) + "<br />\r\n";
            }
        }

        // Only lines that parsed are saved. Failed lines are listed in ctlMessageLabel, and the
        // page refreshes only when none failed, which keeps those messages visible.
        Netmark[] nms = (Netmark[])listArray.ToArray(typeof(Netmark));
        using (LogicControl logic = new LogicControl())
        {
            logic.SetNetmarks(nms, mark);

            if (!error)
                WebForms.RefreshPage();
        }  
    }
}
