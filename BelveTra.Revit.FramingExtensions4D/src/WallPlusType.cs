/*
 * Material systems of a wall: wood, steel, both, or concrete.
 */
namespace BelveTra.Revit.FramingExtensions4D;

public enum WallPlusType
{
    Wood = 0,
    Steel = 1,
    WoodAndSteel = 2,
    Concrete = 3
}
