/*
 * Cleans file names and paths using the platform's invalid-character sets from Path, which differ
 * between operating systems. Each method splits the input at every invalid character. It then
 * either concatenates the pieces, dropping those characters, or joins them with the replacement
 * character. Null, empty or whitespace-only input returns an empty string.
 */
namespace Application.Common.Helpers;

public static class FileUtils
{
    public static string RemoveInvalidFileNameChars(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return string.Empty;
        }

        return string.Concat(
            fileName.Split(Path.GetInvalidFileNameChars())
        );
    }

    public static string ReplaceInvalidFileNameChars(string fileName, char replaceWith)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return string.Empty;
        }

        // Example: with '_' as the replacement, "a/b" splits into "a" and "b" and becomes "a_b".
        // Consecutive invalid characters each get their own replacement.
        return string.Join(replaceWith,
            fileName.Split(Path.GetInvalidFileNameChars())
        );
    }

    public static string RemoveInvalidPathChars(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        return string.Concat(
            filePath.Split(Path.GetInvalidPathChars())
        );
    }

    public static string ReplaceInvalidPathChars(string filePath, char replaceWith)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        return string.Join(replaceWith,
            filePath.Split(Path.GetInvalidPathChars())
        );
    }
}
