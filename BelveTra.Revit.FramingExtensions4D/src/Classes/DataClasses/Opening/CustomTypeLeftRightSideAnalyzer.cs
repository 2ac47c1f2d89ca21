/*
 * Puts one custom trimmer type into a private trimmer manager and forwards the side queries (last
 * item dimension, pass-through distances) to it. The static methods walk a frame's openings
 * instead. They either set up the custom-type analyzer on each opening's own trimmer manager and
 * on the left and right managers of its joined opening, or fill in a missing custom trimmer type
 * from the opening's settings. The instance analyzer is set up with the dimension-data provider,
 * while the static pass calls the overload without it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Pass-through and width analysis of the left and right blocks of a custom trimmer type, and
    /// the set-up of the analyzers of the openings' trimmer managers.
    /// </summary>
    public class CustomTypeLeftRightSideAnalyzer
    {
        /// <summary>
        /// Owned only by this analyzer. It holds nothing but the custom trimmer type, and it
        /// answers every query.
        /// </summary>
        private readonly SingleTrimmerStudManager _trimmers;

        public CustomTypeLeftRightSideAnalyzer(CustomTrimmerType customTrimmerType, double currentLayerWidth, Document doc, FrameVectorBase fv,
            IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider)
        {
            // The type is assigned before InitCustomTypeAnalyzer is called, so it is already on
            // the manager when its analyzer is set up.
            _trimmers = new SingleTrimmerStudManager { CustomTrimmerType = customTrimmerType };
            _trimmers.InitCustomTypeAnalyzer(currentLayerWidth, doc, fv, familySymbolAndDimensionProvider);
        }

        public double GetLastItemDimension(FrameSide side) => _trimmers.GetLastItemDimension(side);

        /// <summary>
        /// The return value and both out values come from the manager as they are, for the given
        /// side.
        /// </summary>
        public bool GetPassThroughDistanceBottom(Document doc, out double distanceToStop, out double lastElementsB, FrameSide side)
        {
            return _trimmers.GetPassThroughDistanceBottom(doc, out distanceToStop, out lastElementsB, side);
        }

        public bool GetPassThroughDistanceTop(Document doc, out double distanceToStop, out double lastElementsB, StudType studType, FrameSide side)
        {
            return _trimmers.GetPassThroughDistanceTop(doc, out distanceToStop, out lastElementsB, studType, side);
        }

        public static void InitTrimmersCustomAnalyzers(TotalFrame frame, Document doc, double currentLayerWidth)
        {
            // A null frame or null frame info passes null on, and the overload below then returns
            // without doing anything.
            InitTrimmersCustomAnalyzers(frame?.FrameOpenings, doc, currentLayerWidth, frame?.CommonWallFrameInfo?.FrameV);
        }

        public static void InitTrimmersCustomAnalyzers(List<FrameOpening> openings, Document doc, double currentLayerWidth, FrameVectorBase fv)
        {
            // Without openings or a frame vector nothing is set up. Null openings and null
            // managers are skipped through the null-conditional calls.
            if (openings == null || fv == null) return;
            foreach (var opening in openings)
            {
                opening?.TrimmerStudsManager?.InitCustomTypeAnalyzer(currentLayerWidth, doc, fv);
                opening?.JoinedOpening?.LeftTrimmerManager?.InitCustomTypeAnalyzer(currentLayerWidth, doc, fv);
                opening?.JoinedOpening?.RightTrimmerManager?.InitCustomTypeAnalyzer(currentLayerWidth, doc, fv);
            }
        }

        /// <summary>
        /// Trimmer managers read without a custom trimmer type take the one of their opening's settings.
        /// </summary>
        public static void InitEmptyCustomTrimmersJoins(List<FrameOpening> openings, TotalFrame frame, FramingHost frameHost)
        {
            // A null list is a no-op. Managers that already have a type keep it.
            if (openings == null) return;
            foreach (var opening in openings)
            {
                if (opening?.TrimmerStudsManager != null && opening.TrimmerStudsManager.CustomTrimmerType == null)
                {
                    // Falls back to a new CustomTrimmerType when the settings are missing or hold
                    // none, so every non-null manager ends up with a type.
                    opening.TrimmerStudsManager.CustomTrimmerType = opening.OpeningSettings?.CustomTrimmerType ?? new CustomTrimmerType();
                }
            }
        }
    }
}
