/*
 * Decides whether an element belongs to the framing layer a view shows. For one host,
 * FilterOnlyCurrentLayerElements reads the view's layer type once at construction and matches it
 * against the host type's layer configuration. It keeps the host's frames on those layers, and
 * Passes accepts an element held by any kept frame. FilterOnlyCurrentLayerElementsMultiHost builds
 * one such filter per host and accepts an element that any of them accepts.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Tag
{
    public class FilterOnlyCurrentLayerElements
    {
        private readonly WallAndFrames _hostWithFrames;

        /// <summary>
        /// Filled once by Init. When no layer matches, it stays empty and Passes rejects every
        /// element.
        /// </summary>
        private readonly List<TotalFrame> _allowedFrames = new List<TotalFrame>();

        public FilterOnlyCurrentLayerElements(WallAndFrames hostWithFrames, View v, AssemblyViewConfigItem config)
        {
            _hostWithFrames = hostWithFrames;
            Init(v, config);
        }

        private void Init(View v, AssemblyViewConfigItem config)
        {
            FrameLayerType layerType =
                AssemblyViewConfigItem.GetLayerType(v);

            HostObjAttributes hostType = _hostWithFrames.FrameHost.ParentHost.GetHostObjectType();
            HostObjectAttrbutesAndLayerInfo frameHostConfigVm = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(hostType);
            List<HostObjectLayerConfigVM> layers = frameHostConfigVm.LayerInfo.FindAll(x => x.FramingLayerType == layerType);
            // An INVALID layer type on the view means no specific layer, so every configured layer
            // of the host type is used and all of its frames are allowed.
            if (layerType == FrameLayerType.INVALID)
                layers = frameHostConfigVm.LayerInfo;
            if (layerType == FrameLayerType.INVALID)
                layers = frameHostConfigVm.LayerInfo;
            List<CompoundStructureLayerInfo> layerInfos = layers.Select(x => x.FindInType(hostType)).ToList();
            foreach (var layerInfo in layerInfos)
            {
                // Each frame's layer info is compared with the layer info found in the host type,
                // using the host's document.
                List<TotalFrame> frames = _hostWithFrames.Frames.FindAll(x => LayerComparer.IsEqual(_hostWithFrames.FrameHost.Document, x.LayerInfo, layerInfo));
                _allowedFrames.AddRange(frames);
            }
        }

        /// <summary>
        /// If the frame lookup throws, the element is accepted rather than rejected.
        /// </summary>
        public bool Passes(Element element)
        {
            try
            {
                return _allowedFrames.Any(x => SearchInFrameUtils.IsFrameContainingElement(x, element));
            }
            catch
            {
                //ignore
            }

            return true;
        }
    }





    public class FilterOnlyCurrentLayerElementsMultiHost
    {
        private readonly List<FilterOnlyCurrentLayerElements> _filters;




        public FilterOnlyCurrentLayerElementsMultiHost(List<WallAndFrames> hostsAndFrames, View v, AssemblyViewConfigItem config)
        {
            _filters = new List<FilterOnlyCurrentLayerElements>();

            // A null or empty host list leaves no filters, so Passes returns false for every
            // element.
            if (hostsAndFrames != null)
            {
                foreach (WallAndFrames currHostAndFrames in hostsAndFrames)
                {
                    _filters.Add(new FilterOnlyCurrentLayerElements(currHostAndFrames, v, config));
                }
            }
        }

        public bool Passes(Element element)
        {
            try
            {
                return _filters.Any(x => x.Passes(element));
            }
            catch
            {
                //ignore
            }

            return true;
        }
    }
}
