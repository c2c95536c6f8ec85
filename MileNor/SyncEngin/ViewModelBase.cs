/*
 * Base for bindable objects: property setters call OnPropertyChanged, which raises PropertyChanged
 * with the given name, or does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace MileNor.SyncEngin
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
