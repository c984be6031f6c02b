namespace GALMEZA.CommonModels.Utilities;

/// <summary>
/// Makes names unique within a set of names.
/// </summary>
public static class NameDataUtlities
{
    /// <summary>
    /// Returns <paramref name="name"/> when it is free, otherwise the name with the first free count
    /// appended: with "T" and "T 1" taken, "T" gives "T 2". The comparison is ordinal.
    /// </summary>
    /// <param name="useSpace">If false, the count follows the name with no space ("T2").</param>
    public static string GetValidName(IEnumerable<string?> takenNames, string name, bool useSpace = true)
    {
        var taken = takenNames.ToHashSet(StringComparer.Ordinal);
        string separator = useSpace ? " " : string.Empty;
        string validName = name;
        int count = 1;
        while (taken.Contains(validName))
        {
            validName = $"{name}{separator}{count++}";
        }

        return validName;
    }
}
