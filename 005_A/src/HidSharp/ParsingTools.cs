namespace HidSharp
{
    static class ParsingTools
    {
        /// <summary>
        /// Drops what comes before the first digit, so "v5.4.0-42" gives "5.4.0-42"; text with no
        /// digit gives an empty string.
        /// </summary>
        public static string TrimNonNumeric(string value)
        {
            int i = 0;
            while (i < value.Length && (value[i] < '0' || value[i] > '9')) { i++; }
            return value.Substring(i);
        }
    }
}
