<%@ Application Language="C#" %>
<script runat="server">

    void Application_Start(object sender, EventArgs e)
    {
        Alnedex.DNS.Web.Configure.loadConfigureFile();
    }

    void Application_BeginRequest(object sender, EventArgs e)
    {
        // The pages link to each other in mixed case; on a case-sensitive file system a path that
        // misses is mapped to the file whose name differs only in case.
        if (System.IO.File.Exists(Request.PhysicalPath) || System.IO.Directory.Exists(Request.PhysicalPath)) return;
        string dir = Request.PhysicalApplicationPath, vpath = "~";
        foreach (string part in Request.AppRelativeCurrentExecutionFilePath.Substring(2).Split('/'))
        {
            string found = null;
            if (System.IO.Directory.Exists(dir))
                foreach (string entry in System.IO.Directory.GetFileSystemEntries(dir))
                    if (string.Equals(System.IO.Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase)) found = entry;
            if (found == null) return;
            dir = found;
            vpath += "/" + System.IO.Path.GetFileName(found);
        }
        Context.RewritePath(vpath, Request.PathInfo, Request.ServerVariables["QUERY_STRING"]);
    }

</script>
