// Stand-in for the Revit host (RevitAPI): filled region types and fill patterns. A fill pattern
// element holds its pattern (name, target, solid or not); lookup by name and target searches the document.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FillPatternTarget { Drafting = 0, Model = 1 }

    public class FillPattern
    {
        public FillPattern(string name, FillPatternTarget target, bool isSolidFill) { Name = name; Target = target; IsSolidFill = isSolidFill; }
        public string Name { get; }
        public FillPatternTarget Target { get; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern _pattern;
        private FillPatternElement(Document document, FillPattern pattern) : base(document) { _pattern = pattern; Name = pattern.Name; }

        public static FillPatternElement Create(Document document, FillPattern fillPattern) => new FillPatternElement(document, fillPattern);
        public FillPattern GetFillPattern() => _pattern;
        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
            document.Elements.OfType<FillPatternElement>().FirstOrDefault(f => f._pattern.Target == target && f.Name == name);
    }

    public class FilledRegionType : ElementType
    {
        public FilledRegionType(Document document) : base(document) { }
        public Color BackgroundPatternColor { get; set; }
        public ElementId BackgroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color ForegroundPatternColor { get; set; }
        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;
    }
}
