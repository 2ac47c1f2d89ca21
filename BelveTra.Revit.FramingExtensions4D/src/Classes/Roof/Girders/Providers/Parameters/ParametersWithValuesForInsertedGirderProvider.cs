/*
 * Collects parameter-and-value pairs to write onto a newly inserted girder, drawing on the girder
 * instance, the first beam on each side and the ridge and datum geometry in GirderInsertionData.
 * Provide calls one helper per value. Each helper pairs a ParamInfo, which locates the target
 * parameter by name, with the value it computed. Each helper catches its own exceptions and
 * returns null, so Provide just leaves that entry out. The flange widths are built inline and
 * added last; an exception there, or anywhere else in Provide, is swallowed and the partly filled
 * list is returned.
 */
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Parameters
{
    public class ParametersWithValuesForInsertedGirderProvider : IValueProvider<GirderInsertionData, List<ValueAndParamInfo>>
    {
        /// <summary>
        /// Document access passed on to the common-rafter filter used by the #d and sort-mark
        /// lookups.
        /// </summary>
        DocumentContainer _docH;
        public ParametersWithValuesForInsertedGirderProvider(DocumentContainer docH)
        {
            _docH = docH;
        }


        /// <summary>
        /// Returns an empty list when the data or its girder instance is null, so callers always
        /// get a list back.
        /// </summary>
        public List<ValueAndParamInfo> Provide(GirderInsertionData insertionData)
        {
            List<ValueAndParamInfo> r = new List<ValueAndParamInfo>();

            try
            {
                if(insertionData?.GirderInstance != null)
                {
                    var sortMark = GetFMHostMemberSortMark(insertionData);

                    if (sortMark != null)
                        r.Add(sortMark);

                    var slopeAngle = GetSlopeAngle(insertionData, "#Slope_Angle");
                    if (slopeAngle != null)
                        r.Add(slopeAngle);

                    var slopeTAngle = GetSlopeAngle(insertionData, "#Slope_T_Angle");
                    if (slopeTAngle != null)
                        r.Add(slopeTAngle);

                    var slopeAngleStart = GetSlopeAngleOnEnd(insertionData, "Slope_Angle_Start", insertionData.SideBeams.FromBeam.Beams.FirstOrDefault());
                    if (slopeAngleStart != null)
                        r.Add(slopeAngleStart);

                    var slopeAngleEnd = GetSlopeAngleOnEnd(insertionData, "Slope_Angle_End", insertionData.SideBeams.ToBeam.Beams.FirstOrDefault());
                    if (slopeAngleEnd != null)
                        r.Add(slopeAngleEnd);

                    var symbolD = GetBeamSymbolD(_docH, insertionData);
                    if (symbolD != null)
                        r.Add(symbolD);

                    var volume = GetBeamVolume(insertionData);
                    if (volume != null)
                        r.Add(volume);

                    var cutLength = GetBeamCutLength(insertionData);
                    if (cutLength != null)
                        r.Add(cutLength);

                    // Both flange entries are created before either is added, so a failure while
                    // building the end flange drops the start flange as well, but keeps every
                    // earlier entry.
                    var startFlange = new ValueAndParamInfo()
                    {
                        P = new ParamInfo()
                        {
                            ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProvider(GLOBAL_PARAMETERS.START_FLANGE))
                        },
                        Value = FramingBeamUtils.GetB(insertionData.SideBeams.FromBeam.Beams.FirstOrDefault())
                    };

                    var endFlange = new ValueAndParamInfo()
                    {
                        P = new ParamInfo()
                        {
                            ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProvider(GLOBAL_PARAMETERS.END_FLANGE))
                        },
                        Value = FramingBeamUtils.GetB(insertionData.SideBeams.ToBeam.Beams.FirstOrDefault())
                    };

                    r.Add(startFlange);
                    r.Add(endFlange);
                }
            }
            catch { }

            return r;
        }

        /// <summary>
        /// Copies the girder's built-in cut length into the shared "Framing Member Cut Length"
        /// parameter.
        /// </summary>
        ValueAndParamInfo GetBeamCutLength(GirderInsertionData insertionData)
        {
            try
            {
                var pI = new ParamInfo()
                {
                    ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot("Framing Member Cut Length", true))
                };

                double v = insertionData.GirderInstance.GetParameterValueAsDoubleNotNullable(BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
                return new ValueAndParamInfo() { P = pI, Value = v };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Copies the girder's built-in computed volume into the shared "Framing Member Volume"
        /// parameter.
        /// </summary>
        ValueAndParamInfo GetBeamVolume(GirderInsertionData insertionData)
        {
            try
            {
                var pI = new ParamInfo()
                {
                    ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot("Framing Member Volume", true))
                };

                double v = insertionData.GirderInstance.GetParameterValueAsDoubleNotNullable(BuiltInParameter.HOST_VOLUME_COMPUTED);
                return new ValueAndParamInfo() { P = pI, Value = v };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Picks a depth for "#d" by fallback. It uses "#d" on the first from-side beam, then "#d"
        /// on the first to-side beam. If both are zero, it uses the height of whichever of those
        /// beams passes the common-rafter filter, trying the from-side first, and otherwise the
        /// larger of the two heights. For example, with both "#d" at 0, neither beam a common
        /// rafter and heights 0.20 and 0.25, the result is 0.25.
        /// </summary>
        public static ValueAndParamInfo GetBeamSymbolD(DocumentContainer docH, GirderInsertionData insertionData)
        {
            try
            {
                var pI = new ParamInfo()
                {
                    ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot("#d", false))
                };

                double v = insertionData.SideBeams.FromBeam.Beams.FirstOrDefault().GetParameterValueAsDoubleNotNullable("#d");
                if (v.IsDoublesEqual(0))
                {
                    v = insertionData.SideBeams.ToBeam.Beams.FirstOrDefault().GetParameterValueAsDoubleNotNullable("#d");
                }

                if (v.IsDoublesEqual(0))
                {
                    var f = GirderSideBeamsProvider.ConstructCommonRafterFilter(docH);
                    // A null filter counts as "not a common rafter", so the code falls through to
                    // the maximum height.
                    if(f?.Belongs(insertionData.SideBeams.FromBeam.Beams.FirstOrDefault()) ?? false)
                    {
                        v = insertionData.SideBeams.FromBeam.Beams.FirstOrDefault().GetH();
                    }

                    if (v.IsDoublesEqual(0) && (f?.Belongs(insertionData.SideBeams.ToBeam.Beams.FirstOrDefault()) ?? false))
                    {
                        v = insertionData.SideBeams.ToBeam.Beams.FirstOrDefault().GetH();
                    }

                    if (v.IsDoublesEqual(0))
                    {
                        v = new List<double>() { insertionData.SideBeams.FromBeam.Beams.FirstOrDefault().GetH(), insertionData.SideBeams.ToBeam.Beams.FirstOrDefault().GetH() }.Max();
                    }
                }
                return new ValueAndParamInfo() { P = pI, Value = v };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// The angle does not depend on paramName, so "#Slope_Angle" and "#Slope_T_Angle" receive
        /// the same value. That value is the ridge end plane's normal measured on the plane set by
        /// the datum frame's BottomToTop and LeftToRight vectors.
        /// </summary>
        public static ValueAndParamInfo GetSlopeAngle(GirderInsertionData insertionData, string paramName)
        {
            try
            {
                var pI = new ParamInfo()
                {
                    ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot(paramName, false))
                };

                double v = insertionData.RidgeBoundary.EndPlane.Normal.GetAngleOnPlane(insertionData.Datum.FV.BottomToTop, insertionData.Datum.FV.LeftToRight, false, false, false);
                return new ValueAndParamInfo() { P = pI, Value = v };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Gives the plan angle of one side beam relative to the girder frame. It projects the
        /// beam's positive-direction curve vector onto the ridge bottom plane, then measures it
        /// from LeftToRight about the Z axis.
        /// </summary>
        ValueAndParamInfo GetSlopeAngleOnEnd(GirderInsertionData insertionData, string paramName, Element endBeam)
        {
            try
            {
                var pI = new ParamInfo()
                {
                    ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot(paramName, false))
                };

                var cb = endBeam.GetLocationCurveCurveAsCopy();
                var v1 = cb.GetVectorOfCurveByToPositiveDirection();

                var v2 = v1.GetVectorOnPlane(insertionData.RidgeBoundary.BottomPlane);

                double v = insertionData.Datum.FV.LeftToRight.GetAngleOnPlane(v2, XYZ.BasisZ, false, false, false);

                // Angles of π/2 or more are shifted down by π, so a beam running the opposite way
                // reads as a negative slope. For v = 2π/3, the first step gives -π/6 and the
                // second gives -(π/2 - π/6) = -π/3. Exactly π/2 becomes -π/2.
                if(v > Math.PI / 2 || v.IsDoublesEqual(Math.PI / 2))
                {
                    v = (Math.PI / 2) - v;
                    v = -((Math.PI /2) - (Math.Abs(v)));
                }

                return new ValueAndParamInfo() { P = pI, Value = v };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Finds a source beam for "FM HostMemberSortMark" in four passes, stopping at the first
        /// hit. The passes are: common rafters on the from-side, then common rafters on the
        /// to-side, then any beam on the from-side, then any beam on the to-side. A beam counts
        /// only if its mark is non-blank. If no beam qualifies, null is returned and Provide omits
        /// the entry.
        /// </summary>
        ValueAndParamInfo GetFMHostMemberSortMark(GirderInsertionData insertionData)
        {
            try
            {
                ParamInfo pI = new ParamInfo()
                {
                    ParameterProvider = new StringByParamValueProvider(new ParameterByParameterNameProviderAndSharedOrNot("FM HostMemberSortMark", true))
                };

                var filterCommonRafters = GirderSideBeamsProvider.ConstructCommonRafterFilter(_docH);

                var beam = insertionData.SideBeams.FromBeam.Beams.Find(x => filterCommonRafters.Belongs(x) && !string.IsNullOrWhiteSpace(pI.ParameterProvider.Provide(x)?.ToString()));
                if (beam == null)
                {
                    beam = insertionData.SideBeams.ToBeam.Beams.Find(x => filterCommonRafters.Belongs(x) && !string.IsNullOrWhiteSpace(pI.ParameterProvider.Provide(x)?.ToString()));
                }
                if (beam == null)
                {
                    beam = insertionData.SideBeams.FromBeam.Beams.Find(x => !string.IsNullOrWhiteSpace(pI.ParameterProvider.Provide(x)?.ToString()));
                    if (beam == null)
                    {
                        beam = insertionData.SideBeams.ToBeam.Beams.Find(x => !string.IsNullOrWhiteSpace(pI.ParameterProvider.Provide(x)?.ToString()));
                    }
                }

                if (beam != null)
                {
                    // The raw provided value is stored, not its string form used in the search.
                    var v = pI.ParameterProvider.Provide(beam);
                    return new ValueAndParamInfo() { P = pI, Value = v };
                }
            }
            catch { }

            return null;
        }
    }
}
