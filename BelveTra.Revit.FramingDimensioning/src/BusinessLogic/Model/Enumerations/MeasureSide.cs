/*
 * Names, as combinable bit flags, which sides, reference planes, lines or faces of an element are
 * measured.
 */
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    [Flags]
    public enum MeasureSide
    {
        /// <summary>
        /// Being zero, None makes HasFlag(None) true for every value.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,
        LocationLine = 4,
        ReferenceLines = 8,
        MostOutsideReferencePlanes = 16,
        CenterReferencePlanes = 32,
        SdimReferencePlane = 64,
        /// <summary>
        /// Shares the bit 64, so both names are the same flag.
        /// </summary>
        SDimReferencePlanes = SdimReferencePlane,
        LeftReferencePlane = 128,
        RightReferencePlane = 256,
        BottomReferencePlane = 512,
        TopReferencePlane = 1024,
        RebarCenter = 2048,
        ModelLines = 4096,
        IntermidiateLines = 8192,
        OpenFaceSide = 16384,
        SolidFaceSide = 32768
    }
}
