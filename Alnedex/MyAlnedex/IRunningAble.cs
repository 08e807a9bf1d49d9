namespace Alnedex.MyAlnedex
{
    /// <summary>
    /// A part that can be started and stopped.
    /// </summary>
    public interface IRunningAble
    {
        RunningState RunningState { get; }
        bool Start();
        bool Stop();
    }
}
