/*
 * Holds four flags that decide how certain kinds of frame beams are classified when fetched:
 * additional studs, vertical blocks, vertical additional support studs and copied frame studs.
 * Each static preset starts from the defaults and changes one or two flags.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement
{
    public class FrameBeamsOptions
    {
        public static FrameBeamsOptions GetDefaultOptions()
        {
            return new FrameBeamsOptions();
        }

        public static FrameBeamsOptions GetAdditionalDetailsStudOptions()
        {
            FrameBeamsOptions result = GetDefaultOptions();
            result.GetAdditionalStudsAsStuds = true;
            result.GetCopiedFrameStudsAsStuds = true;
            return result;
        }

        public static FrameBeamsOptions GetVerticalStudsSplitLinesOptions()
        {
            FrameBeamsOptions result = GetDefaultOptions();
            result.GetVerticalAdditionalSupportStudsAsAdditionalStuds = false;
            return result;
        }

        public static FrameBeamsOptions GetLimitingFrameBoxesOptions()
        {
            FrameBeamsOptions result = GetDefaultOptions();
            result.GetVerticalBlocksAsAdditionalStuds = false;
            return result;
        }

        /// <summary>
        /// By default only vertical blocks and vertical additional support studs are counted as
        /// additional studs. Additional and copied studs are not treated as studs.
        /// </summary>
        public bool GetAdditionalStudsAsStuds = false;
        public bool GetVerticalBlocksAsAdditionalStuds = true;
        public bool GetVerticalAdditionalSupportStudsAsAdditionalStuds = true;
        public bool GetCopiedFrameStudsAsStuds = false;
    }
}
