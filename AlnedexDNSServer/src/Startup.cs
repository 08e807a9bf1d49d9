/*
 * Builds the shared GBC object and, unless told to stay quiet, prints its messages to the console
 * in a colour chosen by flag. Start and Stop pass straight through to GBC.
 */
using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;
using System;

namespace Alnedex.DNS.Server
{
    public class Startup
    {
        public GBC g;
        public GBC Product { get { return g; } }
        public Startup()
        {
            g = new GBC();
            g.OnOutputTextMessage += new OutputTextMessageHandler(g_OnOutputTextMessage);
        }
        /// <summary>
        /// When nooutput is true, the message event is left unsubscribed, so nothing is printed
        /// here.
        /// </summary>
        public Startup(bool nooutput)
        {
            g = new GBC();
            if (!nooutput) g.OnOutputTextMessage += new OutputTextMessageHandler(g_OnOutputTextMessage);
        }

        void g_OnOutputTextMessage(string message, int flag)
        {
            // The lock keeps each colour change together with its line when several threads log at
            // once.
            lock (this)
            {
                // Any other flag, such as 0, prints in the console's current colour. ResetColor
                // afterwards keeps a colour from carrying over to the next message.
                if (flag == -1) Console.ForegroundColor = ConsoleColor.Red;
                if (flag == 1) Console.ForegroundColor = ConsoleColor.Green;
                if (flag == 2) Console.ForegroundColor = ConsoleColor.Yellow;
                if (flag == 3) Console.ForegroundColor = ConsoleColor.Cyan;
                Console.WriteLine(message);
                Console.ResetColor();
            }
        }

        public void Start()
        {
            g.Start();
        }
        public void Stop()
        {
            g.Stop();
        }
    }
}
