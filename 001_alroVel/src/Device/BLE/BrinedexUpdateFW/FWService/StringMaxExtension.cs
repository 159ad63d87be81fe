namespace alroVel
{
    public static class StringMaxExtension
    {
        /// <summary>
        /// At most the first max characters; null stays null.
        /// </summary>
        public static string SubstringMax(this string s, int max)
        {
            return s == null || s.Length <= max ? s : s.Substring(0, max);
        }
    }
}
