namespace alroVel
{
    public static class dravivioStringExtensions
    {
        /// <summary>
        /// Trimmed text; null or blank text gives null.
        /// </summary>
        public static string TrimOrNull(this string s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        }
    }
}
