/*
 * Turns a dimension and a position into note placement data. The note origin is the dimension
 * line's origin projected onto the plane chosen from the placement bounds. The underline start is
 * that same origin projected onto the matching plane of the element's bounding planes. Alignment
 * and line direction are plain lookups in the tables a subclass passes in, so the concrete
 * strategies differ only in their factory and tables.
 */
using System;
using System.Collections.Generic;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

public class TextNotePossitionStrategyBase : ITextNotePossitionStrategy
{
    private readonly PossitionTypePlanes _possitionTypePlanesOfTextNotePlacementBounds;
    private readonly PossitionTypePlanes _possitionTypePlanesOfElementSides;
    private readonly Dictionary<PositionType, TextAlignFlags> _simplePositionTexNoteTextAlignment;

    private readonly Dictionary<PositionType, XYZ>
        _simplePositionToTextNoteLineDirection;

    public TextNotePossitionStrategyBase(
        FourBoundingPlanes textNotePlacementBounds,
        FourBoundingPlanes elementBoundingPlanes,
        Func<PositionType, FourBoundingPlanes, Plane> possitionToPlaneFactory,
        Dictionary<PositionType, TextAlignFlags> possitionToTextAllign,
        Dictionary<PositionType, XYZ> possitionToTextNoteLineDirection)
    {
        _possitionTypePlanesOfTextNotePlacementBounds =
            new PossitionTypePlanes(textNotePlacementBounds, possitionToPlaneFactory);

        _possitionTypePlanesOfElementSides =
            new PossitionTypePlanes(elementBoundingPlanes, possitionToPlaneFactory);

        _simplePositionTexNoteTextAlignment = possitionToTextAllign;
        _simplePositionToTextNoteLineDirection = possitionToTextNoteLineDirection;
    }

    public XYZ GetTextNotePositionOrigin(Dimension dimension, PositionType simplifiedPosition)
    {
        // Requires a dimension whose Curve is a Line: any other curve type makes the as-cast yield
        // null, and reading Origin then throws.
        return _possitionTypePlanesOfTextNotePlacementBounds
            .GetPointOnPlane((dimension.Curve as Line).Origin, simplifiedPosition);
    }

    public XYZ TextNodeUnderlineStartPossition(Dimension dimension, PositionType simplifiedPosition)
    {
        return _possitionTypePlanesOfElementSides
            .GetPointOnPlane((dimension.Curve as Line).Origin, simplifiedPosition);
    }

    public TextAlignFlags GetTextNoteTextAlignment(PositionType simplifiedPosition)
    {
        // Both lookups use the indexer, so a position without an entry throws
        // KeyNotFoundException.
        return _simplePositionTexNoteTextAlignment[simplifiedPosition];
    }

    public XYZ GetTextNoteLineDirection(PositionType simplifiedPosition)
    {
        return _simplePositionToTextNoteLineDirection[simplifiedPosition];
    }
}
