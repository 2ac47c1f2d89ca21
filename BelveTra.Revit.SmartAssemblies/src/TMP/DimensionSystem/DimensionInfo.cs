using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem
{
    /// <summary>
    /// A dimension of an assembly section view with what it measures and the side it stands on.
    /// An entry with no dimension and position None is a placeholder that the smart dimensions
    /// or rebar stage fills.
    /// </summary>
    public class DimensionInfo
    {
        public DimensionInfo(Dimension dimension, DimensioningType dimensionType, List<Element> elements, PositionType position)
        {
            Dimension = dimension;
            DimensionType = dimensionType;
            Elements = elements ?? new List<Element>();
            Position = position;
        }

        /// <summary>A rebar dimension: the elements are the measured bar sets.</summary>
        public DimensionInfo(Dimension dimension, DimensioningType dimensionType, List<Rebars.RebarPredimensionInfo> rebars, PositionType position)
            : this(dimension, dimensionType, rebars?.Select(x => x.RebarOrRebarInSystem).ToList(), position)
        {
        }

        public Dimension Dimension { get; set; }
        public DimensioningType DimensionType { get; set; }
        /// <summary>The elements measured other than the main element.</summary>
        public List<Element> Elements { get; set; }
        public PositionType Position { get; set; }

        public bool IsSmartDimensionsDimension { get; set; }
        public IndependentTag SmartDimensionsTag { get; set; }
        public int SmartDimensionsRuleCategoryId { get; set; }
        public int SmartDimensionsRuleGroupId { get; set; }
    }
}
