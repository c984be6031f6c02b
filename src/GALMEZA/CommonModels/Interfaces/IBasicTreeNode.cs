namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A node of a tree; the root has no parent.
/// </summary>
public interface IBasicTreeNode
{
    IBasicTreeNode? Parent { get; }

    IEnumerable<IBasicTreeNode> Children { get; }
}
