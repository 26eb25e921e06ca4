using System.Text;

namespace Slipways.General.Strings
{
    /// <summary>
    /// Conversions between the identifier styles of the data (snake_case ids) and of the code
    /// (UpperCamelCase class, field and resource names).
    /// </summary>
    public static class IdentifierStyles
    {
        /// <summary>
        /// "mining_rig" and "mining-rig" become "MiningRig"; a name already in UpperCamelCase stays
        /// as it is.
        /// </summary>
        public static string ToUpperCamel(this string identifier)
        {
            var result = new StringBuilder(identifier.Length);
            bool startOfWord = true;
            foreach (char c in identifier)
            {
                if (IsSeparator(c))
                {
                    startOfWord = true;
                    continue;
                }
                result.Append(startOfWord ? char.ToUpperInvariant(c) : c);
                startOfWord = false;
            }
            return result.ToString();
        }

        /// <summary>
        /// "RoutingDefault" becomes "routing_default"; a run of capitals counts as one word, so
        /// "UIScale" becomes "ui_scale". Separators already present become single underscores.
        /// </summary>
        public static string ToSnake(this string identifier)
        {
            var result = new StringBuilder(identifier.Length + 8);
            for (int i = 0; i < identifier.Length; i++)
            {
                char c = identifier[i];
                if (IsSeparator(c))
                {
                    AppendUnderscore(result);
                    continue;
                }
                if (char.IsUpper(c) && i > 0)
                {
                    char previous = identifier[i - 1];
                    bool nextIsLower = i + 1 < identifier.Length && char.IsLower(identifier[i + 1]);
                    if (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower))
                    {
                        AppendUnderscore(result);
                    }
                }
                result.Append(char.ToLowerInvariant(c));
            }
            return result.ToString();
        }

        private static bool IsSeparator(char c) => c == '_' || c == '-' || c == ' ';

        private static void AppendUnderscore(StringBuilder builder)
        {
            if (builder.Length > 0 && builder[builder.Length - 1] != '_')
            {
                builder.Append('_');
            }
        }
    }
}
