/*
 * Wraps another stud filter and narrows it to beams that belong to one given frame. It can
 * optionally refuse beams that serve as the first framing beam of a brace in that frame.
 * Sub-element references are always refused.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class StudInNeededFrameSelectionFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _studFilter;
        private readonly TotalFrame _neededFrame;

        /// <summary>
        /// Off by default, so brace beams are accepted unless the caller sets this.
        /// </summary>
        public bool DontAcceptBraceBeams = false;

        public StudInNeededFrameSelectionFilter(TotalFrame neededFrame, ISelectionFilter studFilter)
        {
            _studFilter = studFilter;
            _neededFrame = neededFrame;
        }

        public bool AllowElement(Element elem)
        {
            if (_studFilter.AllowElement(elem))
            {
                try
                {
                    // Only beams found as a segment of the needed frame pass; an exception during
                    // this lookup rejects the element.
                    if (_neededFrame.FindAnySegmentByBeamUid(elem.UniqueId, out StudType _) != null)
                    {
                        if (!DontAcceptBraceBeams)
                            return true;

                        // A failure while inspecting braces falls through to acceptance, as does a
                        // frame without a bracing manager or brace list.
                        try
                        {
                            if (_neededFrame.BracingManager?.Braces != null)
                            {
                                // Only index 0 of each brace's framing beams is compared, so the
                                // other beams of a brace still pass.
                                if (_neededFrame.BracingManager.Braces.Any(x =>
                                    x.ProfileCurve.FramingBeamsMngr.FramingBeams[0].UID == elem.UniqueId))
                                {
                                    return false;
                                }
                                else return true;
                            }
                            else
                                return true;
                        }
                        catch
                        {
                            // ignored
                        }

                        return true;
                    }

                    return false;
                }
                catch
                {
                    // ignored
                }
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
