using System;

namespace VALRABEX.Common.Locale
{
    /// <summary>
    /// The tool's texts by number or key. No translation table ships with the tool, so each
    /// text is its given default.
    /// </summary>
    public class ml
    {
        public static string ml_string(int id, string def)
        {
            return def;
        }

        public static string ml_string(string key, string def)
        {
            return def;
        }
    }
}
