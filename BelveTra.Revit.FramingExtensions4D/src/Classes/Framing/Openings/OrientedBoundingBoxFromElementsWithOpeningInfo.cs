/*
 * Carries the opening id, stud type and beam list of an opening together with the oriented box
 * merged from those beams' boxes. Both loading methods add each beam through the base Add and then
 * rebuild mergedBox. Refresh clears the members first, while AddBeamsWithType does not. GetHeight
 * reads mergedBox, so one of the loading methods must have run with a non-null list first.
 */
using System.Collections.Generic;

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings
{
    public class OrientedBoundingBoxFromElementsWithOpeningInfo : OrientedBoundingBoxFromElements
    {
        public string OpeningUid = "";
        public Mark.StudType StudType;
        public List<FamilyInstance> Beams = new List<FamilyInstance>();

        public OrientedBoundingBoxFromElementsWithOpeningInfo(XYZ boxFacingDirection, XYZ boxWidthDirection,XYZ boxTopDirection) : base(boxFacingDirection, boxWidthDirection, boxTopDirection)
        {
            
        }

        public void AddBeamsWithType(List<FamilyInstance> beams, Mark.StudType studType,bool useEndAlso=false)
        {
            // The caller's list is stored by reference, so later changes to it show through Beams.
            // StudType is set even when beams is null.
            this.Beams = beams;
            this.StudType = studType;
            if (beams != null)
            {
                foreach (var beam in beams)
                {
                    Add(beam, useEndAlso);
                }

                // The merged box is rebuilt only after all beams are added, so it covers the whole
                // set. A null list leaves the old box in place.
                mergedBox = CalculateMergedBox(useEndAlso);
            }
        }

        public void Refresh(List<FamilyInstance> beams, bool useEndAlso = false)
        {
            Beams = beams;
            members.Clear();
            // After this reset, a null beams argument leaves mergedBox null, and GetHeight would
            // then fail.
            mergedBox = null;
            if (beams != null)
            {
                foreach (var beam in beams)
                {
                    Add(beam, useEndAlso);
                }

                mergedBox = CalculateMergedBox(useEndAlso);
            }
        }

        internal double GetHeight()
        {
            // The six pairs cover every pairing of the box's four corners, each measured along
            // boxTopDirection. If P1 and P2 measure 0 against each other and P3 and P4 measure 3
            // from them, the result is 3.
            return new[]
            {
                this.mergedBox.P1.GetDistance(this.mergedBox.P2, boxTopDirection),
                this.mergedBox.P1.GetDistance(this.mergedBox.P3, boxTopDirection),
                this.mergedBox.P1.GetDistance(this.mergedBox.P4, boxTopDirection),
                this.mergedBox.P2.GetDistance(this.mergedBox.P3, boxTopDirection),
                this.mergedBox.P2.GetDistance(this.mergedBox.P4, boxTopDirection),
                this.mergedBox.P3.GetDistance(this.mergedBox.P4, boxTopDirection)
            }.GetMax();
        }
    }
}
