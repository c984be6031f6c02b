namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// An item ordered among its siblings by <see cref="Position"/>.
/// </summary>
public interface IPositionable
{
    int Position { get; set; }
}
