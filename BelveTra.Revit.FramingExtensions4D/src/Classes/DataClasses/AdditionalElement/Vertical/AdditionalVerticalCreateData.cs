using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// One placed additional vertical element (stud or block): its settings, the members it is
    /// locked between and the segment its beams were made on.
    /// </summary>
    public class AdditionalVerticalCreateData : AdditionalVerticalInfo
    {
        public LineBeamAndSegmentUID StartSegment { get; set; }
        public LineBeamAndSegmentUID EndSegment { get; set; }
        public FrameSegment CreatedSegment { get; set; }
        public string AdditionalElementTag { get; set; } = "";

        public AdditionalVerticalCreateData()
        {
        }

        /// <summary>
        /// A new element from the settings (or another element): it shares nothing built, so it
        /// starts without a segment.
        /// </summary>
        public AdditionalVerticalCreateData(AdditionalVerticalInfo settings) : base(settings)
        {
            if (settings != null)
            {
                Settings = ObjectCopier.CloneXML(settings.Settings);
                Number = settings.Number;
                GroupUid = settings.GroupUid;
                NumberInGroup = settings.NumberInGroup;
                BuildInPlace = settings.BuildInPlace;
                CutType = settings.CutType;
                AddToSide = settings.AddToSide;
            }
        }

        /// <summary>
        /// Copies the fields declared on this class (segments and tag) from another element.
        /// </summary>
        public virtual void CopyFieldsFrom(AdditionalVerticalCreateData createData)
        {
            foreach (FieldInfo item in typeof(AdditionalVerticalCreateData).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                item.SetValue(this, item.GetValue(createData));
            }
            Settings = ObjectCopier.CloneXML(createData.Settings);
        }

        /// <summary>
        /// Makes the segment the element's beams go on, along the given curve or, without one,
        /// along the member it is locked to; an existing segment takes the given curve.
        /// </summary>
        public void InitAndSetCurve(Curve curve)
        {
            if (CreatedSegment == null)
            {
                var line = curve ?? StartSegment?.SegmentLine;
                CreatedSegment = line != null ? new FrameSegment(line) : new FrameSegment();
            }
            else if (curve != null)
            {
                CreatedSegment.ProfileCurve.SetCurve(curve);
            }
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            return CreatedSegment?.GetAllBeams(doc) ?? new List<FamilyInstance>();
        }
    }
}
