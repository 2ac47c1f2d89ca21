/*
 * Prism pub-sub event whose payload is the filter model whose flag was just set.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class FilterSmartDetailsTreeViewModelChangedEvent : PubSubEvent<FilterSmartDetailsTreeViewModel> { }
}
