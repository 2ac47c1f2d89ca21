using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelveTra.Wpf.UI.Base
{
  /// <summary>
  /// Base of the library's view models: raises PropertyChanged.
  /// </summary>
  public class BindableBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
