using System.Text;
using System.Text.RegularExpressions;

namespace MideNex
{
    /// <summary>
    /// Data helpers working like their SQL counterparts.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Matches a value against a SQL LIKE pattern ('%' any run of characters, '_' one character), ignoring case.
        /// </summary>
        /// <param name="Value">The value to be matched.</param>
        /// <param name="Pattern">The LIKE pattern.</param>
        /// <returns>True when the whole value matches the pattern.</returns>
        public static bool Like(string Value, string Pattern)
        {
            if (Value == null || Pattern == null) return false;

            StringBuilder regex = new StringBuilder("^", Pattern.Length + 8);
            foreach (char c in Pattern)
            {
                if (c == '%') regex.Append(".*");
                else if (c == '_') regex.Append('.');
                else regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(Value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
    }
}
