/*
 * Supports a form timing check. A 14-digit local-time stamp is issued when a form is shown, and is
 * later accepted only if it parses and is older than the given number of seconds.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Application.Common.Helpers;

public static class FormUtils
{
    public static string GetCurrentFormTimestamp()
    {
        return DateTime.Now.ToString("yyyyMMddHHmmss");
    }

    public static bool IsValidFormTimestamp(string timestamp, long delay)
    {
        var regex = new Regex("^[0-9]{14}$");

        // Example: with delay 5, a stamp from 3 seconds ago fails and one 10 seconds old passes.
        if (regex.IsMatch(timestamp)
            && DateTime.TryParseExact(timestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var created)
            && (DateTime.Now - created).TotalSeconds > delay)
        {
            return true;
        }

        return false;
    }

    public static string FormatInitials(string initials)
    {
        if (!string.IsNullOrWhiteSpace(initials))
        {
            var chars = initials.ToUpper().ToCharArray();

            chars = Array.FindAll(chars, c => char.IsLetter(c));

            // Keeps only letters, uppercased, each followed by a dot: "jd" becomes "J.D.". Null or
            // whitespace input is returned unchanged.
            return string.Join(".", chars) + ".";
        }

        return initials;
    }
}
