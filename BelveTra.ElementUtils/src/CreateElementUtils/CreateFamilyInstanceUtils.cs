/*
 * Places family instances through the document's creation API. Each overload first activates the
 * family type when it is inactive, then passes its arguments on to the matching
 * doc.Create.NewFamilyInstance call. The shorter overloads fill in values and route to the fuller
 * ones: the face overload uses the face's reference, the hosted overload takes the level from
 * LevelUtils.Level(host), and the point-only overloads pass a null level. Activation and placement
 * both change the document, so callers need an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils.CreateElementUtils
{
    /// <summary>
    /// Places family instances; the family type is activated first when it is not yet, as the
    /// host requires before placing it.
    /// </summary>
    public static class CreateFamilyInstanceUtils
    {
        public static void ActivateSymbolIfNeeded(FamilySymbol symbol)
        {
            // A null symbol is passed through untouched, so the creation call after it decides
            // what happens. The IsActive check means Activate is called only once per inactive
            // type.
            if (symbol != null && !symbol.IsActive) symbol.Activate();
        }

        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            // The level may be null here, as the point-only overloads pass it.
            return doc.Create.NewFamilyInstance(location, symbol, level, structuralType);
        }

        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(location, symbol, host, level, structuralType);
        }

        public static FamilyInstance NewFamilyInstance(this Document doc, Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(curve, symbol, level, structuralType);
        }

        /// <summary>A view-specific instance (annotation or detail item) at the point in the view.</summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ origin, FamilySymbol symbol, View view)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(origin, symbol, view);
        }

        /// <summary>A line-based detail instance along the line in the view.</summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, Line line, FamilySymbol symbol, View view)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(line, symbol, view);
        }

        /// <summary>A face-based instance on the referenced face, at the point or along the line.</summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, Reference faceReference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(faceReference, location, referenceDirection, symbol);
        }

        public static FamilyInstance NewFamilyInstance(this Document doc, Reference faceReference, Line position, FamilySymbol symbol)
        {
            ActivateSymbolIfNeeded(symbol);
            return doc.Create.NewFamilyInstance(faceReference, position, symbol);
        }

        /// <summary>
        /// Works only for a face whose Reference is set; it then behaves exactly like the reference
        /// overload above.
        /// </summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, Face face, XYZ location, XYZ referenceDirection, FamilySymbol symbol) =>
            NewFamilyInstance(doc, face.Reference, location, referenceDirection, symbol);

        /// <summary>An instance hosted by the element, on the host's level.</summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType) =>
            NewFamilyInstance(doc, location, symbol, host, LevelUtils.Level(host), structuralType);

        /// <summary>
        /// The cast picks the overload taking a Level over the one taking a host Element, so the
        /// instance is placed with neither a host nor a level.
        /// </summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            NewFamilyInstance(doc, location, symbol, (Level)null, structuralType);

        /// <summary>
        /// Same as the overload above, with the structural type fixed to NonStructural.
        /// </summary>
        public static FamilyInstance NewFamilyInstance(this Document doc, XYZ location, FamilySymbol symbol) =>
            NewFamilyInstance(doc, location, symbol, (Level)null, StructuralType.NonStructural);
    }
}
