/*
 * String helpers for HTML output and bounded slicing: an ordinal-by-default Contains, replacement
 * of selected non-ASCII characters with named HTML entities, capitalising the first character,
 * turning real and escaped line breaks into a marker, and a Substring that clamps to the end of
 * the string.
 */
namespace Application.Common.Extensions;

public static class StringExtensions
{
    public static bool Contains(this string source, string toCheck, StringComparison comparisonType = StringComparison.Ordinal)
    {
        // IndexOf returns -1 when the text is absent. An empty toCheck is found at index 0, so the
        // result is true.
        return source.IndexOf(toCheck, comparisonType) >= 0;
    }

    public static string HtmlEncodeString(this string data)
    {
        // Only the listed characters are converted; anything else, including <, > and &, passes
        // through unchanged. No replacement text contains a listed character, so the order of
        // these calls does not change the result.
        data = data.Replace("€", "&euro;");
        data = data.Replace("²", "&sup2;");
        data = data.Replace("³", "&sup3;");
        data = data.Replace("À", "&Agrave;");
        data = data.Replace("Á", "&Aacute;");
        data = data.Replace("Â", "&Acirc;");
        data = data.Replace("Ã", "&Atilde;");
        data = data.Replace("Ä", "&Auml;");
        data = data.Replace("Å", "&Aring;");
        data = data.Replace("Æ", "&AElig;");
        data = data.Replace("Ç", "&Ccedil;");
        data = data.Replace("È", "&Egrave;");
        data = data.Replace("É", "&Eacute;");
        data = data.Replace("Ê", "&Ecirc;");
        data = data.Replace("Ë", "&Euml;");
        data = data.Replace("Ì", "&Igrave;");
        data = data.Replace("Í", "&Iacute;");
        data = data.Replace("Î", "&Icirc;");
        data = data.Replace("Ï", "&Iuml;");
        data = data.Replace("Ð", "&ETH;");
        data = data.Replace("Ñ", "&Ntilde;");
        data = data.Replace("Ò", "&Ograve;");
        data = data.Replace("ò", "&ograve;");
        data = data.Replace("Ó", "&Oacute;");
        data = data.Replace("ó", "&oacute;");
        data = data.Replace("Ô", "&Ocirc;");
        data = data.Replace("Õ", "&Otilde;");
        data = data.Replace("Ö", "&Ouml;");
        data = data.Replace("ö", "&ouml;");
        data = data.Replace("×", "&times;");
        data = data.Replace("Ø", "&Oslash;");
        data = data.Replace("Ù", "&Ugrave;");
        data = data.Replace("Ú", "&Uacute;");
        data = data.Replace("Û", "&Ucirc;");
        data = data.Replace("Ü", "&Uuml;");
        data = data.Replace("Ý", "&Yacute;");
        data = data.Replace("Þ", "&THORN;");
        data = data.Replace("ß", "&szlig;");
        data = data.Replace("à", "&agrave;");
        data = data.Replace("á", "&aacute;");
        data = data.Replace("â", "&acirc;");
        data = data.Replace("ã", "&atilde;");
        data = data.Replace("ä", "&auml;");
        data = data.Replace("å", "&aring;");
        data = data.Replace("æ", "&aelig;");
        data = data.Replace("ç", "&ccedil;");
        data = data.Replace("è", "&egrave;");
        data = data.Replace("é", "&eacute;");
        data = data.Replace("ê", "&ecirc;");
        data = data.Replace("ë", "&euml;");
        data = data.Replace("ì", "&igrave;");
        data = data.Replace("í", "&iacute;");
        data = data.Replace("î", "&icirc;");
        data = data.Replace("ï", "&iuml;");
        // Curly double quotes become &quot; and curly single quotes a plain apostrophe.
        data = data.Replace("“", "&quot;");
        data = data.Replace("”", "&quot;");
        data = data.Replace("’", "'");
        data = data.Replace("‘", "'");

        return data;
    }

    public static string UpperCaseFirst(this string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return string.Empty;
        }

        // Only the first character changes: "hello world" becomes "Hello world". Whitespace-only
        // input returns an empty string rather than the original.
        return char.ToUpper(data[0]) + data[1..];
    }

    public static string ReplaceLineBreaks(this string data, string replaceWith)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return data;
        }

        // Order matters here. Each \r\n pair is replaced before any lone \r or \n, so one Windows
        // break yields one replacement, not two. The escaped forms catch literal backslash
        // sequences, such as the four characters \r\n in stored text.
        return data
            .Replace("\r\n", replaceWith)
            .Replace("\\r\\n", replaceWith)
            .Replace("\r", replaceWith)
            .Replace("\\r", replaceWith)
            .Replace("\\n", replaceWith)
            .Replace("\n", replaceWith);
    }

    public static string ReplaceLineBreaks(this string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return data;
        }

        // Example: "a\r\nb" becomes "a<br />b".
        return data.ReplaceLineBreaks("<br />");
    }

    public static string SafeSubstring(this string input, int startIndex, int length)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        // A negative startIndex or length reaches Substring, which throws
        // ArgumentOutOfRangeException.
        if (startIndex >= input.Length)
        {
            return string.Empty;
        }

        // Clamps the length to what remains. For "abcdef" with start 4 and length 10, Min(10, 2) =
        // 2, so the result is "ef".
        var actualLength = Math.Min(length, input.Length - startIndex);

        return input.Substring(startIndex, actualLength);
    }
}
