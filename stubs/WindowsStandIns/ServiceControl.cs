// Stand-in for Alnedex.Service.ServiceControl, the maker's wrapper of the Windows service manager,
// which Linux lacks. A service is the file <dir>/<name>.service that the MongoDB stand-in writes
// on --install (dir: env ALNEDEX_SERVICE_DIR, else /tmp/alnedex-services): the program's path on
// the first line, its quoted arguments on the second.
using System;
using System.Diagnostics;
using System.IO;

namespace Alnedex.Service
{
    public class ServiceControl
    {
        private static string serviceFile(string serviceName)
        {
            string dir = Environment.GetEnvironmentVariable("ALNEDEX_SERVICE_DIR") ?? "/tmp/alnedex-services";
            return Path.Combine(dir, serviceName + ".service");
        }

        public static bool IsExisted(string serviceName)
        {
            return File.Exists(serviceFile(serviceName));
        }

        /// <summary>Starts the registered program under mono and leaves it running.</summary>
        public void StartService(string serviceName)
        {
            string[] lines = File.ReadAllLines(serviceFile(serviceName));
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + lines[0] + "\" " + (lines.Length > 1 ? lines[1] : ""));
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetDirectoryName(lines[0]);
            Process.Start(start);
        }
    }
}
