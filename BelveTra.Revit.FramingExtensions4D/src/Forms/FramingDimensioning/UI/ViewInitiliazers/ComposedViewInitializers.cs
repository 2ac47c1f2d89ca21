/*
 * Combines several IViewInitializer objects into one. InitializeView runs each in the order given,
 * so a later initializer can override what an earlier one set on the same window.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    public class ComposedViewInitializers : IViewInitializer
    {
        /// <summary>
        /// The sequence is enumerated anew on each InitializeView call, so a lazy sequence passed
        /// in is re-evaluated every time.
        /// </summary>
        private IEnumerable<IViewInitializer> _viewInitializers;

        /// <summary>
        /// The cast selects the IEnumerable overload; the params array itself is stored.
        /// </summary>
        public ComposedViewInitializers(params IViewInitializer[] viewInitializers) : this((IEnumerable<IViewInitializer>)viewInitializers)
        {

        }

        public ComposedViewInitializers(IEnumerable<IViewInitializer> viewInitializers)
        {
            _viewInitializers = viewInitializers;
        }

        public void InitializeView(Window view)
        {
            foreach(var initilizer in _viewInitializers)
            {
                initilizer.InitializeView(view);
            }
        }
    }
}
