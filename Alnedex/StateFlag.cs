namespace Alnedex
{
    /// <summary>
    /// The outcome of a check: success, the messages gathered and a string it found.
    /// </summary>
    public class StateFlag
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string StringFlag { get; set; }
    }
}
