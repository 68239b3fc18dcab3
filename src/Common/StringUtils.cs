using System.Text;

namespace Common
{
    public static class StringUtils
    {
        public static StringBuilder newStringBuilder { get { return new StringBuilder(); } }

        /// <summary>Lowercases the string in place and hands it back.</summary>
        public static string ToLower(ref string str)
        {
            str = str.ToLowerInvariant();
            return str;
        }
    }
}
