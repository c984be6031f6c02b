using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Configuration;
using MySql.EntityFrameworkCore.Extensions;

namespace GALMEZA.Databases.Models;

/// <summary>
/// Base of the application's database contexts. A context built without options connects with the
/// connection string named by <see cref="ConnSettingName"/>. New entities of the registered types
/// take negative ids from <see cref="GetIndexValue{T}"/>, so unsaved entities can be told apart and
/// found by id; on save the database gives them their real keys.
/// </summary>
public abstract class CustomDbContextBase : DbContext
{
    /// <summary>The settings file, beside the program, that holds the connection strings.</summary>
    public const string SettingsFileName = "appsettings.json";

    private readonly DatabaseServerType? _serverType;
    private readonly Dictionary<Type, int> _lastIndexValues = new();

    protected CustomDbContextBase(DbContextOptions options) : base(options)
    {
    }

    /// <param name="serverType">The server that <see cref="OnConfiguring"/> connects to.</param>
    /// <param name="modelNamespace">The namespace of the context's entities.</param>
    protected CustomDbContextBase(DatabaseServerType serverType, string? modelNamespace)
    {
        _serverType = serverType;
    }

    /// <summary>Name of the connection string that a context built without options uses.</summary>
    protected abstract string ConnSettingName { get; }

    /// <summary>
    /// Reads a connection string from the ConnectionStrings section of <see cref="SettingsFileName"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">The setting is missing.</exception>
    public static string GetConnectionString(string name)
    {
        return Settings.Value.GetConnectionString(name)
            ?? throw new InvalidOperationException($"The connection setting '{name}' is missing from {SettingsFileName}.");
    }

    // Read once: every context built without options asks for its connection string.
    private static readonly Lazy<IConfiguration> Settings = new(() => new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile(SettingsFileName, optional: true)
        .Build());

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (optionsBuilder.IsConfigured)
        {
            return;
        }

        switch (_serverType)
        {
            case DatabaseServerType.MySql:
                optionsBuilder.UseMySQL(GetConnectionString(ConnSettingName));
                break;
            default:
                throw new InvalidOperationException("The context has neither options nor a database server type.");
        }

        // Navigations load on first access only where the context's configuration enables it;
        // once the context is disposed, its entities keep what was loaded.
        optionsBuilder.UseLazyLoadingProxies()
            .ConfigureWarnings(w => w.Ignore(CoreEventId.LazyLoadOnDisposedContextWarning));
    }

    /// <summary>
    /// Registers the entity types whose new entities take ids from <see cref="GetIndexValue{T}"/>.
    /// </summary>
    protected void RegisterIndexTypes(IEnumerable<Type> types)
    {
        foreach (Type type in types)
        {
            _lastIndexValues.TryAdd(type, int.MinValue);
        }
    }

    /// <summary>
    /// Gives a new entity of type <typeparamref name="T"/> a negative id that no other new entity of
    /// that type has in this context. The ids count up from <see cref="int.MinValue"/>, because new
    /// entities are saved in the order of their ids, and so in the order they were made.
    /// </summary>
    /// <exception cref="InvalidOperationException">The type is not registered.</exception>
    protected int GetIndexValue<T>()
    {
        if (!_lastIndexValues.TryGetValue(typeof(T), out int lastIndex))
        {
            throw new InvalidOperationException($"Type '{typeof(T).Name}' is not registered for new entity ids.");
        }

        _lastIndexValues[typeof(T)] = ++lastIndex;
        return lastIndex;
    }

    /// <exception cref="ArgumentException">The name is null, empty or white space.</exception>
    protected static void ValidateNameStringContent<T>(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException($"The name of a {typeof(T).Name} cannot be empty.", nameof(name));
        }
    }

    /// <summary>
    /// Loads a collection navigation of <paramref name="entity"/> from the database.
    /// </summary>
    protected void LoadCollection<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
        where TEntity : class
        where TProperty : class
    {
        Entry(entity).Collection(propertyExpression).Load();
    }

    /// <summary>
    /// Deletes an entity.
    /// </summary>
    /// <returns>True when the item was deleted.</returns>
    public virtual Task<bool> DeleteItem(object item)
    {
        Remove(item);
        return Task.FromResult(true);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        MarkNewIndexValuesTemporary();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        MarkNewIndexValuesTemporary();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>
    /// The negative ids of new entities are temporary: the database generates the keys, and the
    /// change tracker carries them into every reference to those entities.
    /// </summary>
    private void MarkNewIndexValuesTemporary()
    {
        if (ChangeTracker.AutoDetectChangesEnabled)
        {
            ChangeTracker.DetectChanges();
        }

        foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added && _lastIndexValues.ContainsKey(e.Metadata.ClrType)))
        {
            foreach (IProperty key in entry.Metadata.FindPrimaryKey()!.Properties.Where(static p => p.ValueGenerated == ValueGenerated.OnAdd))
            {
                var keyEntry = entry.Property(key);
                if (keyEntry.CurrentValue is int id && id < 0)
                {
                    keyEntry.IsTemporary = true;
                }
            }
        }
    }
}
