namespace GALMEZA.CommonModels;

/// <summary>
/// Parity of a method parameter, stored as an int.
/// </summary>
public enum ParityType
{
    None,
    Odd,
    Even,
    Mark,
    Space
}
