using System.Threading;

namespace Alnedex.Threading
{
    public static class Threads
    {
        /// <summary>
        /// Runs the delegate on a new background thread, named when a name is given.
        /// </summary>
        public static Thread ExecAsync(ThreadStart start, string name = null)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            if (name != null) thread.Name = name;
            thread.Start();
            return thread;
        }
    }
}
