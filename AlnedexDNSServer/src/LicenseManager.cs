/*
 * Implements the IRunningAble lifecycle as a state flag only. Start and Stop change the state and
 * report whether it changed, while Resume and Suspend always return false. No license data is
 * fetched, because downloadLicenseInfo is empty and nothing calls it.
 */
using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;

namespace Alnedex.DNS.Server
{
    public class LicenseManager : IRunningAble
    {
        GBC g;
        public LicenseManager(GBC g)
        {
            this.g = g;
        }
        void downloadLicenseInfo()
        {

        }

        RunningState _runningState = RunningState.Stoped;
        public bool Resume()
        {
            return false;
        }

        public RunningState RunningState
        {
            get { return this._runningState; }
            private set { this._runningState = value; }
        }

        /// <summary>
        /// Returns false when the state is already Running, so a repeated Start changes nothing.
        /// </summary>
        public bool Start()
        {
            if (RunningState == RunningState.Running) return false;
            RunningState = RunningState.Running;

            return true;
        }

        /// <summary>
        /// Discards Start's result so the call fits a void signature.
        /// </summary>
        public void StartA()
        {
            this.Start();
        }

        public bool Stop()
        {
            if (RunningState == RunningState.Stoped) return false;
            RunningState = RunningState.Stoped;

            return true;
        }

        public bool Suspend()
        {
            return false;
        }
    }
}
