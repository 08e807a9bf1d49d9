namespace Alnedex
{
    public class StateSet
    {
    }
}
