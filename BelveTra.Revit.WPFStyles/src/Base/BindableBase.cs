using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// Base of the suite's view models: SetProperty stores a value and raises PropertyChanged only
    /// when it differs. OnPropertyChanged is public because models raise it on each other.
    /// </summary>
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
