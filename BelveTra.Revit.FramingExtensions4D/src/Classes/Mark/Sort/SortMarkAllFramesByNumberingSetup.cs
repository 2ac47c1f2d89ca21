/*
 * Loads the document's default numbering setup once, at construction. Each SortMark call then runs
 * that setup over the whole project through SortFrameElementsBySortMarkConfig, with a new
 * NumberingSetupFramesCache built from the document on every call.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class SortMarkAllFramesByNumberingSetup
    {
        private readonly NumberingSetupConfiguration _config;
        private readonly Document _doc;
        private readonly string _libraryPath;

        public SortMarkAllFramesByNumberingSetup(Document doc, string libraryPath)
        {
            _libraryPath = libraryPath;
            _doc = doc;
            _config = NumberingSetupRepository.GetRepository(doc).GetDefaultConfigItem();
        }

        public Result SortMark(string progressCaption)
        {
                return new SortFrameElementsBySortMarkConfig(_config, _doc, _libraryPath, progressCaption, new NumberingSetupFramesCache(_doc)).ProccessAllFrames();
        }
    }
}
