/*
 * Maps a host split model to the model of its original host and falls back to the input itself.
 * Host infos are read from the document on first use and cached in the instance. They are read
 * again only while the cached list is null or empty. The input's transform, selected face and host
 * element are packed into selection data and passed, with the layer and cached infos, to
 * HostSplitMUtils.ExtractOriginalHost.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    public class OriginalHostSplitMProvider : IValueProvider<HostSplitM, HostSplitM>
    {
        private DocumentContainer _docH;
        private HostInfoPersistanceSchema _hostInfoPersistance;
        private LayoutCurvePersistanceSchema _curvePersistanceSchema;
        private List<HostInfo> _hostInfos;

        public OriginalHostSplitMProvider(DocumentContainer docH, HostInfoPersistanceSchema hostInfoPersistance, LayoutCurvePersistanceSchema curvePersistanceSchema)
        {
            _docH = docH;
            _hostInfoPersistance = hostInfoPersistance;
            _curvePersistanceSchema = curvePersistanceSchema;
        }

        public HostSplitM Provide(HostSplitM item)
        {
            try
            {
                if (_hostInfos.IsNullOrEmptyIList())
                {
                    _hostInfos = _hostInfoPersistance.GetAll(_docH.Doc);
                }

                var data = new HostSplitMSelectionData()
                {
                    Transform = item.HostModel.TLinked,
                    SelectedFace = item.HostModel.SelectedFace.FaceI.F as PlanarFace,
                    Host = item.HostModel.HostElement
                };

                var chmOriginal = HostSplitMUtils.ExtractOriginalHost(_docH, data, item.HostModel.Layer, _hostInfos, _hostInfoPersistance, _curvePersistanceSchema, true, false);

                // A null result, or any exception, including one from a null input, returns the
                // item unchanged.
                if(chmOriginal != null)
                {
                    return chmOriginal;
                }
            }
            catch (Exception)
            {
                
            }
            return item;
        }
    }
}
