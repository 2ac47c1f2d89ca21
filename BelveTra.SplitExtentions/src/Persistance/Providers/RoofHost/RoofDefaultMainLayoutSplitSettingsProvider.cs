/*
 * Builds fresh roof main layout split settings for the document's unit system on every call. The
 * layout goes on the top face rather than the bottom face, and family layout curves are used.
 * Additional splitting by segments and by bottom or top ridges is turned off, and the
 * split-by-elements configuration comes from RoofDefaultSplitByElementsSettingsProvider.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;


namespace BelveTra.SplitExtentions.Persistance.Providers.RoofHost
{
    public class RoofDefaultMainLayoutSplitSettingsProvider : IProvider<MainLayoutSplitSettings>
    {
        private DocumentContainer _docH;

        public RoofDefaultMainLayoutSplitSettingsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public MainLayoutSplitSettings Provide()
        {
            var result = new MainLayoutSplitSettings(_docH.DisplayUnitSystem);
            result.PlaceLayoutOnBottomFace = false;
            result.UseFamilyForLayoutCurves = true;
            result.SplitBySegmentsAdditionally = false;
            result.SplitByBottomRidges = false;
            result.SplitByTopRidges = false;
            result.SplitByElementsConfig = new RoofDefaultSplitByElementsSettingsProvider(_docH).Provide();

            return result;
        }
    }
}
