using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Utilities;

namespace GALMEZA.CommonModels.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Gives <paramref name="item"/> a name that no other item of <paramref name="items"/> holds,
    /// based on <paramref name="name"/> or, when that is null, on the item's own name.
    /// </summary>
    public static void SetValidName<T>(this IEnumerable<T> items, T item, string? name = null, bool useSpace = true)
        where T : INameData
    {
        items.SetUniqueValue(item, static i => i.Name, static (i, n) => i.Name = n, name, useSpace);
    }

    /// <summary>
    /// Sets on <paramref name="item"/> a value that no other item of <paramref name="items"/> holds,
    /// based on <paramref name="newValue"/> or, when that is empty, on the item's current value; a
    /// count is appended when the value is taken.
    /// </summary>
    public static void SetUniqueValue<T>(this IEnumerable<T> items, T item, Func<T, string?> getValue, Action<T, string> setValue,
        string? newValue = null, bool useSpace = true)
    {
        string baseValue = string.IsNullOrEmpty(newValue) ? getValue(item) ?? string.Empty : newValue;
        var takenValues = items.Where(i => !ReferenceEquals(i, item)).Select(getValue);
        setValue(item, NameDataUtlities.GetValidName(takenValues, baseValue, useSpace));
    }

    /// <summary>
    /// Moves <paramref name="item"/> one place up or down in <paramref name="list"/>; positionable
    /// items swap their positions with the sibling they pass.
    /// </summary>
    /// <returns>False when the item is not in the list or is already at that edge.</returns>
    public static bool MoveOnce<T>(this IList<T> list, T item, bool moveUp)
    {
        int index = list.IndexOf(item);
        int target = moveUp ? index - 1 : index + 1;
        if (index < 0 || target < 0 || target >= list.Count)
        {
            return false;
        }

        T sibling = list[target];
        list.RemoveAt(index);
        list.Insert(target, item);
        if (item is IPositionable moved && sibling is IPositionable passed)
        {
            (moved.Position, passed.Position) = (passed.Position, moved.Position);
        }

        return true;
    }
}
