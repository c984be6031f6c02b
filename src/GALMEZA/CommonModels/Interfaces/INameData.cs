namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// An item with a name that is kept unique among its siblings.
/// </summary>
public interface INameData
{
    string Name { get; set; }
}
