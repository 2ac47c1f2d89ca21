/*
 * Binds a window's Width and Height two-way to this object's properties, so a size the user drags
 * to is written back. The next window initialized with the same instance picks that size up.
 * Instance is a lazily created shared default of 1000 by 600.
 */
using System.Windows;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    public class ViewSizeInitializer : IViewInitializer
    {
        private static IViewInitializer _instance;

        public ViewSizeInitializer(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public static IViewInitializer Instance
        {
            get
            {
                if(_instance is null)
                {
                    _instance = new ViewSizeInitializer(1000, 600);
                }

                return _instance;
            }
        }

        public float Width { get; set; }
        public float Height { get; set; }

        public void InitializeView(Window view)
        {
            // The binding Source is this instance rather than the window's DataContext, so the
            // size binding does not depend on what the DataContext is.
            BindingOperations.SetBinding(view, Window.WidthProperty, new Binding(nameof(Width)) { Source = this, Mode = BindingMode.TwoWay });
            BindingOperations.SetBinding(view, Window.HeightProperty, new Binding(nameof(Height)) { Source = this, Mode = BindingMode.TwoWay });
        }
    }
}
