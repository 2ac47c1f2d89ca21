/*
 * View-first base view model that keeps the view of type T it was built with. ShowView returns
 * false unless a derived class overrides it.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

public abstract class ViewModelFirstBase<T> : ViewModelBaseForDetails
    where T : FrameworkElement
{
    public ViewModelFirstBase(T view)
    {
        View = view;
    }

    public T View { get; private set; }
    protected bool ShowResult { get; set; }

    public virtual bool ShowView()
    {
        return false;
    }
}
