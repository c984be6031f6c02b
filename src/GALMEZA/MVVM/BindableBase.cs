using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GALMEZA.MVVM;

/// <summary>
/// Base for objects that tell bindings when a property changes.
/// </summary>
public abstract class BindableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores <paramref name="value"/> in <paramref name="field"/> and raises
    /// <see cref="PropertyChanged"/> when it differs from the stored one.
    /// </summary>
    /// <returns>True when the value changed.</returns>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }
}
