/*
 * Picks out, from a list of views, the ones that should get dimensions. The choice depends on each
 * view's assembly view type and frame layer type, and on the global frame host type. For wall
 * frames, the frame, secondary frame and sheathing or paneling layers accept detail section A,
 * front, back and top elevations and plan details, and nailer layers accept the same set without
 * detail section A. For any other host type, a wider set of layers that includes batting accepts
 * all of these view kinds plus bottom, left and right elevations and detail section B.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public static class FrameDimensioningUtils
    {
        public static List<View> GetViewsForDimension<T>(List<T> assViews) where T : View
        {
            // The result starts empty, so a null input list returns an empty list rather than
            // null.
            List<View> res = new List<View>();
            // Any exception while reading view or layer types ends the scan silently, and the
            // views added before the failure are still returned.
            try
            {
                if (assViews != null)
                {
                    foreach (T item in assViews)
                    {
                        if (item is View view)
                        {
                            RevitAssemblyViewType viewType = AssemblyViewConfigItem.GetViewType(view);
                            FrameLayerType layerType = AssemblyViewConfigItem.GetLayerType(view);

                            // The host type is read from shared global state for every view, so it
                            // must be set before this is called. Any value other than WallFrame
                            // takes the broader branch below.
                            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            {
                                // For wall frames, layers not listed here or in the nailer branch,
                                // such as batting, are never added.
                                if ((layerType == FrameLayerType.Frame ||
                                    layerType.IsSecomdaryFrame())
                                    ||
                                    layerType.IsSheathingOrPaneling())
                                {
                                    if (viewType.IsDetailSectionA() ||
                                        viewType == RevitAssemblyViewType.ElevationFront ||
                                        viewType == RevitAssemblyViewType.ElevationBack ||
                                        viewType == RevitAssemblyViewType.ElevationTop ||
                                        viewType.IsPlanDetail())
                                    {
                                        res.Add(view);
                                    }
                                }
                                else if (layerType == FrameLayerType.Nailer)
                                {
                                    // Example: a nailer layer shown in a detail section A view is
                                    // dropped for wall frames, but it would be kept for other host
                                    // types.
                                    if (viewType == RevitAssemblyViewType.ElevationFront ||
                                        viewType == RevitAssemblyViewType.ElevationBack ||
                                        viewType == RevitAssemblyViewType.ElevationTop ||
                                        viewType.IsPlanDetail())
                                    {
                                        res.Add(view);
                                    }
                                }
                            }
                            else
                            {
                                // Layers not named here, and views of kinds not listed below, are
                                // dropped without notice.
                                if (layerType == FrameLayerType.Frame
                                      || layerType.IsSecomdaryFrame()
                                      || layerType.IsSheathingOrPaneling()
                                      || layerType == FrameLayerType.Nailer
                                      || layerType == FrameLayerType.Batting)
                                {
                                    if (viewType == RevitAssemblyViewType.ElevationTop ||
                                        viewType == RevitAssemblyViewType.ElevationBottom ||
                                        viewType.IsPlanDetail() ||
                                        viewType == RevitAssemblyViewType.ElevationFront ||
                                        viewType == RevitAssemblyViewType.ElevationBack ||
                                        viewType == RevitAssemblyViewType.ElevationLeft ||
                                        viewType == RevitAssemblyViewType.ElevationRight ||
                                        viewType.IsDetailSectionA() ||
                                        viewType.IsDetailSectionB()
                                        )
                                    {
                                        res.Add(view);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return res;
        }
    }
}
