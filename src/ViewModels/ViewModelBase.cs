/*
 * Gives view models change notification. Set stores a new value and raises PropertyChanged under
 * the calling property's name, and does nothing when the value is equal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>Raises PropertyChanged for the view models' properties.</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Uses the type's default equality, so equal strings count as unchanged. The bool
            // result lets a setter raise dependent properties only after a real change.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
