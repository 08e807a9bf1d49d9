/*
 * Starts a Startup, then passes each console line to its product while it runs; "exit" calls Stop
 * instead.
 */
using System;

namespace Alnedex.DNS.Server.ConsoleApp
{
    class Program
    {
        static void Main(string[] args)
        {
            Startup startup = new Startup();
            startup.Start();
            // State is re-checked before each read, so the loop ends only once it leaves Running.
            while (startup.Product.RunningState == Alnedex.MyAlnedex.RunningState.Running)
            {
                var inputText = Console.ReadLine();
                switch (inputText)
                {
                    case "exit":
                        startup.Stop();
                        break;
                    default:
                        startup.Product.onInputText(inputText);
                        break;
                }
            }
        }
    }
}
