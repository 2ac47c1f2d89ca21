/*
 * Base class that keeps the Revit document and the frame's level, both set once by the
 * constructor, for derived updaters to read through protected fields.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using Autodesk.Revit.DB;
using BelveTra.Repository;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public class SimpleBottomFrameUpdaterBase
    {
        protected Document Doc;
        protected Level FrameLevel;


        public SimpleBottomFrameUpdaterBase(Document doc, Level frameLevel)
        {
            Doc = doc;
            FrameLevel = frameLevel;
        }
    }
}
