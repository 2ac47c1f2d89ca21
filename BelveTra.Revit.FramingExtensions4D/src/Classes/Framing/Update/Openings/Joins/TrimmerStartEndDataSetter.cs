using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    /// <summary>
    /// Writes how trimmer studs meet the header and the sill of their opening: the end of a
    /// trimmer that stops at a header or sill takes its join data (flange, offsets) from the
    /// header or sill member it meets, as the trimmer type says.
    /// </summary>
    public static class TrimmerStartEndDataSetter
    {
        public static void SetForTrimmerManager(SingleTrimmerStudManager trimmerManager, SharedSegmentAndHeader openingHeader,
            SharedSegmentAndSill openingSill, Document doc, XYZ normal)
        {
            if (trimmerManager == null)
                return;

            TrimmerType type = trimmerManager.TrimmersType;
            FamilyInstance startJoin = null;
            FamilyInstance endJoin = null;
            switch (type)
            {
                case TrimmerType.BottomFrameToHeader:
                    endJoin = openingHeader?.Header?.GetFirstHeaderBeam(doc);
                    break;
                case TrimmerType.BottomFrameToSill:
                    endJoin = openingSill?.Sill?.GetMostBottomSillBeam(doc);
                    break;
                case TrimmerType.SillToHeader:
                case TrimmerType.SillToSplittedHeader:
                case TrimmerType.SplittedSillToHeader:
                case TrimmerType.SplittedSillToSplittedHeader:
                    startJoin = openingSill?.Sill?.GetMostTopSillBeam(doc);
                    endJoin = openingHeader?.Header?.GetFirstHeaderBeam(doc);
                    break;
                case TrimmerType.SillToTopFrame:
                    startJoin = openingSill?.Sill?.GetMostTopSillBeam(doc);
                    break;
                case TrimmerType.HeaderToTopFrame:
                    startJoin = openingHeader?.Header?.GetLastHeaderBeam(doc);
                    break;
            }

            foreach (FamilyInstance beam in trimmerManager.GetAllBeams(doc))
            {
                if (startJoin != null)
                    beam.SetStartData(startJoin, true);
                if (endJoin != null)
                    beam.SetEndData(endJoin, true);
            }
        }
    }
}
