namespace alroVel
{
    public static class StringHelper
    {
        public static string NullToEmpty(this string s)
        {
            return s ?? string.Empty;
        }

        public static string EmptyToNull(this string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        /// <summary>Trimmed text; null or blank text gives null.</summary>
        public static string TrimOrNull(this string s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        }

        /// <summary>Upper case in the current culture; null stays null.</summary>
        public static string ToUpper(string s)
        {
            return s == null ? null : s.ToUpper();
        }
    }
}
