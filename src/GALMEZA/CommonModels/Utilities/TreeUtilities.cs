using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels.Utilities;

public static class TreeUtilities
{
    /// <summary>
    /// Lists a node and all its descendants in pre-order: each node comes before its children, and
    /// children keep their order. A null root gives an empty list.
    /// </summary>
    public static IEnumerable<T> PreOrderFlattenRecursive<T>(T? root) where T : class, IBasicTreeNode
    {
        if (root == null)
        {
            yield break;
        }

        yield return root;
        foreach (T child in root.Children.Cast<T>())
        {
            foreach (T descendant in PreOrderFlattenRecursive(child))
            {
                yield return descendant;
            }
        }
    }
}
