using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class StudInfo
    {
        /// <summary>
        /// The host this member frames, or null when it is not in the document.
        /// </summary>
        public FramingHost GetFrameHost(Document doc)
        {
            var host = string.IsNullOrEmpty(FrameUID) ? null : doc.GetElement(FrameUID);
            return host == null ? null : new FramingHost(host);
        }

        /// <summary>The element of the host this member frames, or null when it is not in the document.</summary>
        public Element GetFrameHostAsElement(Document doc) => GetFrameHost(doc)?.DirectFrameHost;

        /// <summary>
        /// The opening this member belongs to, or null when it belongs to none in the document.
        /// </summary>
        public Element GetOpening(Document doc)
        {
            return string.IsNullOrEmpty(OpeningUID) ? null : doc.GetElement(OpeningUID);
        }
    }
}
