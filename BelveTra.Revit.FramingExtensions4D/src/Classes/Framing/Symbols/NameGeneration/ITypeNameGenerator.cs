using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols.NameGeneration
{
    /// <summary>
    /// Names a framing type made from a source type for a layer width (TypeNameGeneratorFactory).
    /// </summary>
    public interface ITypeNameGenerator
    {
        string Generate(FamilySymbol source, double currentLayerWidth, out double finalTypeD);
    }
}
