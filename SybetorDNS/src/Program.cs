/*
 * Starts the Windows Forms message loop with a MongoDBInstallForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace SybetorDNS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MongoDBInstallForm());
        }
    }
}
