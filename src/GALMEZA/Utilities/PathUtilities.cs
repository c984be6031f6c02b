namespace GALMEZA.Utilities;

public static class PathUtilities
{
    /// <summary>
    /// True when the text, without surrounding white space, is a path that names a file: it is not
    /// empty, holds no character that paths refuse and does not end with a directory separator.
    /// </summary>
    public static bool IsFilePath(this string? value)
    {
        string path = value?.Trim() ?? string.Empty;
        return path.Length > 0
            && path.IndexOfAny(Path.GetInvalidPathChars()) < 0
            && Path.GetFileName(path).Length > 0;
    }
}
