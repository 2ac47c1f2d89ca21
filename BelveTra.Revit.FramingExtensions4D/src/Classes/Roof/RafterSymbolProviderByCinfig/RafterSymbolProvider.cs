using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.RafterSymbolProviderByCinfig
{
    /// <summary>
    /// The family type a roof configuration sets for one kind of roof beam (hip, valley, ridge, also asked for as the ridge beam by the sleeper inserter, girder or sleeper), found in
    /// the document by its unique id; null when the configuration sets none or the type is not in the document.
    /// </summary>
    public class RafterSymbolProvider : IValueProvider<RafterInsertionConfig, ElementType>
    {
        private readonly DocumentContainer _docH;
        private readonly RoofBeamType _roofBeamType;

        public RafterSymbolProvider(DocumentContainer docH, RoofBeamType roofBeamType)
        {
            _docH = docH;
            _roofBeamType = roofBeamType;
        }

        public ElementType Provide(RafterInsertionConfig item)
        {
            var config = item?.Config;
            SerializedType type = _roofBeamType == RoofBeamType.Hip ? config?.HipType
                : _roofBeamType == RoofBeamType.Valley ? config?.ValleyType
                : _roofBeamType == RoofBeamType.Ridge || _roofBeamType == RoofBeamType.RidgeBeam ? config?.RidgeType
                : _roofBeamType == RoofBeamType.Girder ? config?.GirderType
                : _roofBeamType == RoofBeamType.Sleeper ? config?.SleeperType : null;
            return string.IsNullOrEmpty(type?.TypeUID) ? null : CollectorUtils.GetElement(_docH.Doc, type.TypeUID) as ElementType;
        }
    }
}
