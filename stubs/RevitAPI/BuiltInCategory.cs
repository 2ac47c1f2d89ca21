// Stand-in for the Revit host (RevitAPI): ids of the built-in categories the suite uses.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Doors = -2000023,
        OST_Windows = -2000014,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Rooms = -2000160,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_GenericModel = -2000151,
        OST_Assemblies = -2000267,
        OST_Parts = -2002000,
        OST_Dimensions = -2000260,
        OST_TextNotes = -2000300,
        OST_Lines = -2000051,
        OST_MEPSpaces = -2003600,
        OST_TitleBlocks = -2000280,
        OST_Truss = -2001336,
        OST_Rebar = -2009000,
        OST_CLines = -2000083,
        OST_Grids = -2000220,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_PlaceHolderPipes = -2008161,
        OST_PipingSystem = -2008043,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctAccessory = -2008016,
        OST_DuctSystem = -2008015,
        OST_ConnectorElem = -2000072,
    }
}
