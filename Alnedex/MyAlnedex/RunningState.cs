namespace Alnedex.MyAlnedex
{
    /// <summary>
    /// State of a part that can be started and stopped. Both spellings of the stopped state are
    /// used by the parts, so both are declared with the same value.
    /// </summary>
    public enum RunningState
    {
        Stopped = 0,
        Stoped = 0,
        Running = 1
    }
}
