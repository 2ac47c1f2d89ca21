
/*
 * Gives wall framing code a stud creator; each call returns the custom implementation behind the
 * interface.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    public static class StudCreatorFactory
    {
        public static IStudsCreator Create(
            WallFramingManager frameManager, FrameBoxes frameBoxes)
        {
            // Both arguments pass through unchanged, and each call builds a new instance.
            return new StudsCreatorCustom(frameManager, frameBoxes);

        }
    }
}
