namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// An entity identified by an int key; unsaved entities carry a negative one.
/// </summary>
public interface IKeyData
{
    int Id { get; set; }
}
