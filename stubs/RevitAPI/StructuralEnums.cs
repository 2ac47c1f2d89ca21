// Stand-in for the Revit host (RevitAPI): enumerations whose names are shown for integer parameters
// (fabric sheet justification, wall usage, rebar style, stick symbol location).
namespace Autodesk.Revit.DB.Structure
{
    public enum YJustification { Left = 0, Center = 1, Origin = 2, Right = 3 }

    public enum YZJustificationOption { Uniform = 0, Independent = 1 }

    public enum ZJustification { Top = 0, Center = 1, Origin = 2, Bottom = 3 }

    public enum StructuralWallUsage { NonBearing = 0, Bearing = 1, Shear = 2, Combined = 3 }

    public enum RebarStyle { Standard = 0, StirrupTie = 1 }

    /// <summary>Which bars of a set a view shows.</summary>
    public enum RebarPresentationMode { All = 0, FirstLast = 1, Middle = 2, Select = 3 }
}

namespace Autodesk.Revit.DB
{
    public enum StickSymbolLocation { StickViewTop = 0, StickViewCenter = 1, StickViewBottom = 2, StickViewLocLine = 3 }
}
