using System.ComponentModel.DataAnnotations;
using GALMEZA.Databases.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.Databases.Models;

/// <summary>
/// Applies a context's configuration switches to its change tracker. Lazy loading starts off,
/// proxy creation and change detection on, and validation on save off.
/// </summary>
public class DbConfigurationManager : IDbConfigurationManager
{
    private readonly DbContext _context;
    private bool _lazyLoadingEnabled;
    private bool _proxyCreationEnabled = true;

    public DbConfigurationManager(DbContext context)
    {
        _context = context;
        _context.SavingChanges += (_, _) => ValidateChangedEntities();
        ApplyLazyLoading();
    }

    public bool LazyLoadingEnabled
    {
        get => _lazyLoadingEnabled;
        set { _lazyLoadingEnabled = value; ApplyLazyLoading(); }
    }

    public bool ProxyCreationEnabled
    {
        get => _proxyCreationEnabled;
        set { _proxyCreationEnabled = value; ApplyLazyLoading(); }
    }

    public bool AutoDetectChangesEnabled
    {
        get => _context.ChangeTracker.AutoDetectChangesEnabled;
        set => _context.ChangeTracker.AutoDetectChangesEnabled = value;
    }

    public bool ValidateOnSaveEnabled { get; set; }

    // Proxies only load navigations while the change tracker allows it.
    private void ApplyLazyLoading() => _context.ChangeTracker.LazyLoadingEnabled = _lazyLoadingEnabled && _proxyCreationEnabled;

    private void ValidateChangedEntities()
    {
        if (!ValidateOnSaveEnabled)
        {
            return;
        }

        foreach (var entry in _context.ChangeTracker.Entries().Where(e => e.State is EntityState.Added or EntityState.Modified))
        {
            Validator.ValidateObject(entry.Entity, new ValidationContext(entry.Entity), validateAllProperties: true);
        }
    }
}
