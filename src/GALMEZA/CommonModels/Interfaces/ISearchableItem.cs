namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// An item found by searching the text of <see cref="SearchProperty"/>.
/// </summary>
public interface ISearchableItem
{
    string SearchProperty { get; }
}
