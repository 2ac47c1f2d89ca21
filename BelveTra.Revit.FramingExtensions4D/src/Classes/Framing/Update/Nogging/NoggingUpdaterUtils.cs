using System;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{
    /// <summary>
    /// Parameter writers shared by the nogging, brace and additional-element updaters.
    /// </summary>
    public static class NoggingUpdaterUtils
    {
        /// <summary>
        /// Copies the "##" parameters of the beam from the stud type. The list of parameters is
        /// found once and handed back, so callers pass it in again for the next beam.
        /// </summary>
        public static List<Tuple<string, string>> CopyParameters(FamilySymbol fromSymbol, List<Tuple<string, string>> parametersToCopy, Element beam)
        {
            if (parametersToCopy == null)
            {
                parametersToCopy = FramingParameterUtils.GetParametersToCopy(beam);
            }
            if (fromSymbol != null)
            {
                ParameterUtilsAc.CopyParameterValuesInstanceOrType(fromSymbol, beam, parametersToCopy);
            }
            return parametersToCopy;
        }

        /// <summary>
        /// Copies the "##" parameters of the beam from the joined member, its instance first and
        /// then its type. A null member copies nothing.
        /// </summary>
        public static void CopyParameterFromJoinedElement(Element beam, Element joinedElement)
        {
            if (beam == null || joinedElement == null)
                return;

            var parametersToCopy = FramingParameterUtils.GetParametersToCopy(beam);
            ParameterUtilsAc.CopyParameterValuesInstanceOrType(joinedElement, beam, parametersToCopy);
        }

        /// <summary>
        /// Start and end data (flange, offsets, extension) come from the members the nogging joins
        /// to, each side only when asked; with copySlope the cut angles against those members are
        /// written too.
        /// </summary>
        public static void CopyParametersFromJoinedElements(TotalFrame frame, FamilyInstance beam, HorizontalFrameSegment segment,
            FrameDatumPlane datumPlane, StudType studType, bool copySlope, bool copyStart, bool copyEnd)
        {
            if (copyStart)
            {
                beam.SetStartData(segment.JoinsToOnStart, true);
                if (copySlope)
                    beam.SetStartSlopeCuttingElementInBPlane(GetCutAngle(beam, segment.JoinsToOnStart));
            }
            if (copyEnd)
            {
                beam.SetEndData(segment.JoinsToOnEnd, true);
                if (copySlope)
                    beam.SetEndSlopeCuttingElementInBPlane(-GetCutAngle(beam, segment.JoinsToOnEnd));
            }
        }

        /// <summary>
        /// Angle by which the end of the beam departs from square to the joined member.
        /// </summary>
        private static double GetCutAngle(FamilyInstance beam, FamilyInstance joinsTo)
        {
            try
            {
                if (joinsTo != null)
                {
                    XYZ beamVector = beam.GetVectorOfElementLocationCurve();
                    XYZ joinedVector = joinsTo.GetVectorOfElementLocationCurve();
                    return Math.PI / 2 - beamVector.AngleTo(joinedVector);
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Writes the T-join angles, rim slopes against the ground and the extensions the segment
        /// calculated. A member turned by 180 degrees gets the T angles with the opposite sign.
        /// </summary>
        public static void SetAdditionalParameters(TotalFrame frame, HorizontalFrameSegment segment, Element beam, bool rotate180)
        {
            double sign = rotate180 ? -1 : 1;
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_START_T, sign * segment.StartTAngle);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_END_T, sign * segment.EndTAngle);
            BeamCreator.SetStartRimSlope(beam, segment.StartRimAngleWithGround);
            BeamCreator.SetEndRimSlope(beam, segment.EndRimAngleWithGround);
            BeamCreator.SetStartExtension(beam, segment.StartExtension);
            BeamCreator.SetEndExtension(beam, segment.EndExtension);
        }

        /// <summary>
        /// The first rows from the bottom and the last rows from the top of the array, as many as
        /// its build-in-place settings name, are built in place.
        /// </summary>
        public static void SetBuildInPlace(CustomJoinItemAnalyzed item, Element beam, HorizontalFrameSegment segment,
            ArrayNoggings currentArray, int currentArrayMaxPlacedRowNumber)
        {
            BuildInPlaceRows rows = currentArray?.BuildInPlaceSettings;
            if (rows == null)
                return;

            bool buildInPlace = segment.RowNumber >= 1 &&
                (segment.RowNumber <= rows.NumberOfRowsFromBottom ||
                 segment.RowNumber > currentArrayMaxPlacedRowNumber - rows.NumberOfRowsFromTop);
            BeamCreator.SetBuildInPlace(beam, buildInPlace);
        }

        /// <summary>
        /// Insert-left/right flags of a nogging at the left or right end of its row, and the side
        /// it is added to.
        /// </summary>
        public static void SetLeftRightParameters(bool setLeftRightParameters, bool isLeft, bool isRight, Element beam, BraceAddPossiton addToSide)
        {
            if (!setLeftRightParameters)
                return;

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, isLeft);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, isRight);
            SetIsExternal(beam, addToSide == BraceAddPossiton.ToExternalSide);
            SetIsInternal(beam, addToSide == BraceAddPossiton.ToInternalSide);
        }

        public static void SetExternalInternal(Element beam, CustomJoinItemAnalyzed item)
        {
            if (item == null)
                return;

            SetIsExternal(beam, item.IsExternalInternal == JoinItemRotatedPositionType.External);
            SetIsInternal(beam, item.IsExternalInternal == JoinItemRotatedPositionType.Internal);
        }

        public static void SetIsExternal(Element beam, bool isExternal)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.External, isExternal);
        }

        public static void SetIsInternal(Element beam, bool isInternal)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.Internal, isInternal);
        }

        public static bool IsHorizontalSiding(ConfigurationType ct, StudType studType)
        {
            return ct.IsSidingConfiguration() && studType.IsHorizontalNogging();
        }
    }
}
