using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels.Editor;

/// <summary>
/// A table cell as an editor shows it; its text is the cell's value.
/// </summary>
public abstract class EditorTypeItem(IReadableCellData cell)
{
    public IReadableCellData Cell { get; } = cell;

    public override string ToString() => Cell.Value;
}

public class EditorKeyItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorStringItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorDoubleItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorBoolItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorPathItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorMessageItem(IReadableCellData cell) : EditorTypeItem(cell);

public class EditorHexItem(IReadableCellData cell) : EditorTypeItem(cell);

/// <summary>
/// A whole-number cell with the range its editor accepts.
/// </summary>
public class EditorSignedItem(IReadableCellData cell, long minimum, long maximum) : EditorTypeItem(cell)
{
    public long Minimum { get; } = minimum;

    public long Maximum { get; } = maximum;
}

/// <summary>
/// A non-negative whole-number cell with the range its editor accepts.
/// </summary>
public class EditorUnsignedItem(IReadableCellData cell, ulong minimum, ulong maximum) : EditorTypeItem(cell)
{
    public ulong Minimum { get; } = minimum;

    public ulong Maximum { get; } = maximum;
}
