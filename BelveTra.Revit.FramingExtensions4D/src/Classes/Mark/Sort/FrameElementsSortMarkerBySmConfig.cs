using System.Collections.Generic;
using System.Linq;
using BelveTra.Wpf.UI;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using Autodesk.Revit.DB.Structure;
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    /// <summary>
    /// Class sort mark frame elements by smart mark configuration
    /// </summary>
    public class FrameElementsSortMarkerBySmConfig : FrameElementsSortMarker
    {
        /// <summary>
        /// Replaces the XML path lists of the base class; this subclass's constructor sets neither
        /// library path nor XML paths.
        /// </summary>
        private readonly SMConfig _sortMarkConfig;

        /// <summary>
        /// Constructor for FrameElementsSortMarkerBySmConfig
        /// </summary>
        /// <param name="sortMarkConfig">Sort mark configuration</param>
        /// <param name="bic">Frame element category</param>
        /// <param name="doc">Document</param>
        /// <param name="progressCaptionAndStatusPeffix">Progress bar caption with status priffix</param>
        public FrameElementsSortMarkerBySmConfig(SMConfig sortMarkConfig, 
            BuiltInCategory bic,
            Document doc, 
            string progressCaptionAndStatusPeffix)
        {
            // The base parameterless constructor runs first, so the status caption stays unset and
            // library path and XML paths keep their defaults.
            this._sortMarkConfig = sortMarkConfig;
            this._validFrameHostTypes = ValidFrameHostTypes.GetValidFrameHostTypes();
            this._bic = bic;
            this._doc = doc;
            this._progressCaptionAndStatusPeffix = progressCaptionAndStatusPeffix;
        }

        /// <summary>
        /// Sort mark frame elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        protected override void SortMarkFramingElements(List<Element> allFrameElementsInProject)
        {
            var errorElements = new List<Element>();

            // Elements the numbering reports as errors are collected but not used further.
            SMNumbering.SortMarkElements(new DocumentContainer(new UIApplication(_doc.Application)), 
                allFrameElementsInProject.ToList(), _sortMarkConfig,
                out errorElements);

            // Regenerate so marks written by the numbering are visible to later steps in the same
            // document.
            DocumentRefreshUtils.RegenerateDocument(_doc);
        }

        /// <summary>
        /// Sort mark frame elements
        /// </summary>
        /// <param name="allFrameElementsInProject">All frame elements in project</param>
        public void SortMark(List<Element> allFrameElementsInProject)
        {
            SortMarkFramingElements(allFrameElementsInProject);
        }
    }
}
