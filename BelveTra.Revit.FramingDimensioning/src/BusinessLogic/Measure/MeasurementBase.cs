/*
 * Holds state shared by measurements: the reference array and duplicate map that feed a dimension,
 * a direction defaulting to zero, a measure line and sloped-framing vectors. The constructor
 * creates the collections before any derived constructor runs, so derived code can clear or fill
 * them at once.
 */
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public class MeasurementBase
    {
        public MeasurementCategory MeasurementCategoryType { get; set; } = MeasurementCategory.Standard;
        public XYZ RealMeasurementDirectionInSlopedStrFraming { get; set; }
        public XYZ PerpendicularToRealMeasurementDirectionInSlopedStrFraming { get; set; }
     
        public bool FlipDimension { get; set; }
        public virtual Line MeasureLine { get; set; }

        public virtual ReferenceArray References { get; set; }
        public virtual Dictionary<string, Reference> DuplicateReferences { get; set; }
        public virtual XYZ Direction { get; set; }
        public string Tag { get; set; }

        public MeasurementBase()
        {
            Initialize();
        }

        void Initialize()
        {
            References = new ReferenceArray();
            DuplicateReferences = new Dictionary<string, Reference>();
            Direction = XYZ.Zero;
        }

        /// <summary>
        /// Derived classes override this to skip moving when no line exists yet; here MeasureLine
        /// must already be set.
        /// </summary>
        public virtual void MoveTo(XYZ point)
        {

            MeasureLine = MeasureLine.MoveTo(point);
        }

        public bool IsSlopedStrFraming()
        {
            return MeasurementCategoryType == MeasurementCategory.Sloped;
        }

    }
}
