using System;
using System.Text;

namespace CVReportSearch
{
    public static class SearchUtils
    {
        /// <summary>
        /// The instance name, from CV_INSTANCE; Instance001 when it is not set.
        /// </summary>
        public static string getFocus()
        {
            string focus = Environment.GetEnvironmentVariable("CV_INSTANCE");
            return string.IsNullOrEmpty(focus) ? "Instance001" : focus;
        }

        /// <summary>
        /// Keeps ASCII letters, digits, '_' and any character of allowedCharacters, so that a name
        /// can serve as a data source or field name: "Backup Jobs" gives "BackupJobs".
        /// </summary>
        public static string RemoveSpecialCharacters(this string str, string allowedCharacters = null)
        {
            StringBuilder kept = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'
                    || (allowedCharacters != null && allowedCharacters.IndexOf(c) >= 0))
                {
                    kept.Append(c);
                }
            }
            return kept.ToString();
        }
    }
}
