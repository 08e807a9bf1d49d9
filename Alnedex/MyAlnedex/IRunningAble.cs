namespace Alnedex.MyAlnedex
{
    /// <summary>
    /// A part that can be started and stopped; StartA is the void form, for use as a ThreadStart.
    /// </summary>
    public interface IRunningAble
    {
        RunningState RunningState { get; }
        bool Start();
        void StartA();
        bool Stop();
        bool Suspend();
        bool Resume();
    }
}
