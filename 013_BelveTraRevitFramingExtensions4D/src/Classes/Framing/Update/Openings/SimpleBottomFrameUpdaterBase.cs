using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Links.LeftRightOpeningLine;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Notches;
using BelveTra.Revit.FramingExtensions4D.Models.Framing.Openings;
using Autodesk.Revit.DB;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Links.LeftRightOpeningLine;

using BelveTra.Guids;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingModel.Builders;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Holds the document and level shared by bottom-frame updaters; derived classes read them
    /// directly.
    /// </summary>
    public class SimpleBottomFrameUpdaterBase
    {
        protected Document Doc;
        protected Level FrameLevel;


        /// <summary>
        /// Both arguments are stored as given, with no null check.
        /// </summary>
        public SimpleBottomFrameUpdaterBase(Document doc, Level frameLevel)
        {
            Doc = doc;
            FrameLevel = frameLevel;
        }
    }
}
