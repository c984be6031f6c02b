namespace GALMEZA.CommonModels.Parameter;

/// <summary>
/// Description of a method parameter, from which a stored MethodParameter is created.
/// </summary>
public class ParameterBase
{
    public string Name { get; set; } = string.Empty;

    public DataType DataType { get; set; }

    public string DefaultValue { get; set; } = string.Empty;

    public string? MinValue { get; set; }

    public string? MaxValue { get; set; }

    public bool IsOptional { get; set; }

    public int Position { get; set; }

    public ParityType Parity { get; set; }

    public string? EnumSource { get; set; }
}
