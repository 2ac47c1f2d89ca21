/*
 * Shared base for the header-frame stud calculators: it stores the framing manager, its host
 * document, the vertical stud symbol and the header profile in protected read-only fields for
 * subclasses.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class HeaderFrameStudsCalculatorBase
    {
        protected readonly WallFramingManager _framingManager;
        protected readonly Document _doc;       
        protected readonly FamilySymbol _fs;

        protected readonly MakeshiftHeaderFrameProfile _profile;
        public HeaderFrameStudsCalculatorBase(WallFramingManager framingManager, FamilySymbol verticalSymbol, MakeshiftHeaderFrameProfile profile)
        {
            _profile = profile;
            _framingManager = framingManager;
            _doc = _framingManager.FrameHost.Document;
            _fs = verticalSymbol;
        }
    }
}
