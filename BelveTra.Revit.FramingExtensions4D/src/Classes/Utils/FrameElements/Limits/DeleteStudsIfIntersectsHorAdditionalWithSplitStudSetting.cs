/*
 * When an additional vertical beam is created or updated, deletes the members of every stud or
 * cripple box that the beam intersects from the framing host's document. Any exception is
 * swallowed.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits
{
    public class DeleteStudsIfIntersectsHorAdditionalWithSplitStudSetting
    {
        private List<OrientedBoundingBoxFromElements> _studsAndCrippleBoxes;
        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;


        public List<OrientedBoundingBoxFromElements> StudsAndCrippleBoxes
        {
            get
            {
                return _studsAndCrippleBoxes;
            }
        }
        public DeleteStudsIfIntersectsHorAdditionalWithSplitStudSetting(TotalFrame frame, FramingHost frameHost)
        {
            _frameHost = frameHost;
            _frame = frame;
        }
        public void AdditionalVerticalBeamCreatedUpdated(FamilyInstance beam)
        {
            try
            {
                // Collects every box whose oriented bounds intersect the new beam. If none do, the
                // list is empty and nothing is deleted.
                var listBoxes =
                    StudsAndCrippleBoxes.FindAll(
                        protectionBox => protectionBox.IsIntersecting(beam));
                if (listBoxes.Any())
                {
                    foreach (var box in listBoxes)
                    {
                        foreach (var obj in box.members)
                        {
                            // Deletes one member at a time by its uid. If a deletion throws, the
                            // catch ends the whole loop, so the remaining members stay in place.
                            DocumentUtils.DeleteElement(_frameHost.Document, obj.ElemenUid);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
