/*
 * Names and annotates the detail views of a framed host that is not in a real assembly. View names
 * start with the host's mark, and dimensioning and tagging get the same element lists that an
 * assembly of the host and its frames would give.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// The free detail views of a framed host (its "makeshift assembly"): their name prefix, and
    /// their dimensions and tags, made as for an assembly of the host and its frames.
    /// </summary>
    public class DetailViewMakeshiftAssemblyCreator
    {
        /// <summary>The host's mark and an underscore.</summary>
        public static string GetViewNamePrefix(Element host)
        {
            // A host with mark W12 gives W12_.
            return ParameterUtilsAc.GetMark(host) + "_";
        }

        public static void DimensionAndTagViews(WallAndFrames hostAndFrames, FramingHost framingHost, DefaultWorkShopmanager configuration,
            ISmartDimensionsAvailableParameterFilters documentParametersProvider, List<View> views, Dictionary<FrameLayerType, List<TotalFrame>> layerTypeToFrames,
            ISmartTags taggingManager, UIApplication uiApp, Transaction tr, bool calledFromUpdate)
        {
            // frames holds only the frame elements. members puts the direct frame host in front of
            // them, so the updater gets both the framed elements alone and the full set.
            var frames = FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(hostAndFrames, false);
            var members = new List<Element> { framingHost.DirectFrameHost };
            members.AddRange(frames);

            // The document comes from framingHost, and hostAndFrames is passed as a one-item list.
            ViewDimensionsUpdater.CreateViewDimensionsAndTagging(frames, members, configuration, documentParametersProvider, views, framingHost.Document,
                new List<WallAndFrames> { hostAndFrames }, uiApp, taggingManager, tr, calledFromUpdate);
        }
    }
}
