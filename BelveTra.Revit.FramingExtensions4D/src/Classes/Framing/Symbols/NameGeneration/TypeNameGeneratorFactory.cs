/*
 * Picks the type name generator. The wood tool and imperial display units both get the imperial
 * generator, and only a non-wood tool with other units gets the metric one.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols.NameGeneration
{
    public static class TypeNameGeneratorFactory
    {
        public static ITypeNameGenerator Create()
        {
            return GLOBAL_STATE.IsWoodTool() ?
                (ITypeNameGenerator)new MetalImperialTypeNameGenerator() :
                GLOBAL_PARAMETERS.DUT == DisplayUnit.IMPERIAL ? 
                    new MetalImperialTypeNameGenerator() :
                    (ITypeNameGenerator)new MetalMetricTypeNameGenerator();
        }
    }
}
