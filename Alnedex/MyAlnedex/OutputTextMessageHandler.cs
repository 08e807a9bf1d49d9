namespace Alnedex.MyAlnedex
{
    /// <summary>
    /// A text line and its kind (see OutputType; -1 is an error).
    /// </summary>
    public delegate void OutputTextMessageHandler(string message, int flag);

    public enum OutputType
    {
        OK = 1,
        Comment = 2
    }
}
