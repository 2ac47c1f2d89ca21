using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.WPFStyles.Model
{
    /// <summary>
    /// Bindable view model over a model object that it keeps in Model.
    /// </summary>
    public class SimpleModelWrapper<T> : BindableBase
    {
        public SimpleModelWrapper(T model)
        {
            Model = model;
        }

        public T Model { get; }
    }
}
