using System;

namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// Base of a window's view model: the window calls ViewLoaded once it has loaded and closes
    /// itself, with the result, when the view model raises Close through CloseView.
    /// </summary>
    public class ViewModelBase : BindableBase
    {
        public event Action<bool> Close;

        public virtual void ViewLoaded()
        {
        }

        public void CloseView(bool result)
        {
            Close?.Invoke(result);
        }
    }
}
