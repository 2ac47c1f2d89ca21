/*
 * Produces the plate miter strategy for a frame and plate type, always returning a mixed
 * sloped/non-sloped miter.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    public static class PlateMiterFactory
    {
        public static IPlatesMiter Create(TotalFrame frame, StudType plateType)
        {
            // Neither argument is inspected here; both are passed straight to the miter.
            return new SlopedNonSlopedMixedMiter(frame, plateType);
        }
    }
}
