/*
 * Plain data for one netmark entry; Level defaults to 0.
 */
using System.Net;

public class Netmark
{
    public string Mark;
    public IPAddress IP;
    public uint Address;
    public int Mask;
    public uint Offset;
    public int Level = 0;

    public Netmark() { }
}
