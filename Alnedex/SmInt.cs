namespace Alnedex
{
    public static class SmInt
    {
        /// <summary>
        /// Whether the text is an integer within [min, max].
        /// </summary>
        public static bool ChkStringToIntValue(string value, int min, int max)
        {
            int result;
            if (!int.TryParse(value, out result)) return false;
            return result >= min && result <= max;
        }
    }
}
