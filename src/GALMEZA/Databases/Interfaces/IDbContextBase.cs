using System.Linq.Expressions;

namespace GALMEZA.Databases.Interfaces;

/// <summary>
/// A database context that loads an entity's collection navigation on request.
/// </summary>
public interface IDbContextBase
{
    void LoadCollection<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
        where TEntity : class
        where TProperty : class;
}
