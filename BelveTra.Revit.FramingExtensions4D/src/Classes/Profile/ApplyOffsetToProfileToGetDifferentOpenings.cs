/*
 * Recomputes a framing host's opening profile as if the wall's base and top were shifted, then
 * moves those shifted bottom and top curves back to the unshifted profile's height.
 * GetOffsetProfile changes the wall's offset parameters in a sub-transaction, regenerates, reads
 * the profile through the supplied delegate, and rolls back.
 * CalculateOffsetedReintroduceCurvesToUnoffset then uses that profile to replace the bottom and
 * top curves of the caller's profile. Any failure falls back to the profile passed in.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;

using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

using Autodesk.Revit.DB;

using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public class ApplyOffsetToProfileToGetDifferentOpenings
    {
        /// <summary>
        /// Invoked only after the wall has been changed and the document regenerated, so it must
        /// read the profile from the current document state rather than from a cached result.
        /// </summary>
        readonly Func<CurveArray> _getProfileWithOpenings;
        /// <summary>
        /// Null or a false RecalculateOpeningProfileAfterOffset leaves the profile unchanged.
        /// </summary>
        OffsetInfo _offsetInfo;

        public ApplyOffsetToProfileToGetDifferentOpenings(Func<CurveArray> profileWithOpenings, OffsetInfo offsetInfo)
        {
            _offsetInfo = offsetInfo;
            _getProfileWithOpenings = profileWithOpenings;
        }


        /// <summary>
        /// Returns the caller's profile with its bottom and top curves swapped for those of the
        /// offset profile. Each curve is moved only along BottomToTop, so its shape and horizontal
        /// extent stay as they were in the offset profile.
        /// </summary>
        public CurveArray CalculateOffsetedReintroduceCurvesToUnoffset(CurveArray profileWithOpenings, FramingHost host)
        {
            try
            {
                if (_offsetInfo?.RecalculateOpeningProfileAfterOffset ?? false)
                {
                    var offsetedProfile = GetOffsetProfile(host);
                    // A null result means the wall could not be offset, so the original profile is
                    // returned.
                    if (offsetedProfile != null)
                    {
                        var offsetedProfileCurveModel = offsetedProfile.GetProfileCurveModel(null, host.Fv.LeftToRight, host.Fv.BottomToTop, throwException: true);
                        var profileWithOpeningsCurveModel = profileWithOpenings.GetProfileCurveModel(null, host.Fv.LeftToRight, host.Fv.BottomToTop, throwException: true);

                        try
                        {
                            // The shift is the signed distance along BottomToTop between the start
                            // points of the first curves. A missing first curve throws here, and
                            // the empty catch then keeps the original bottom curves.
                            var distanceBottom = PointUtils.GetDistanceWithSign(offsetedProfileCurveModel.BottomCurves.FirstOrDefault().GetEndPoint(0), profileWithOpeningsCurveModel.BottomCurves.FirstOrDefault().GetEndPoint(0), host.Fv.BottomToTop);
                            var translation = Transform.CreateTranslation(host.Fv.BottomToTop * distanceBottom);
                            var selectedBottomCurves = offsetedProfileCurveModel.BottomCurves.Select(x => x.CreateTransformed(translation)).ToList();
                            profileWithOpeningsCurveModel.BottomCurves = selectedBottomCurves;
                        }
                        catch { }

                        try
                        {
                            // Handled in its own try so that a failure on the top curves keeps the
                            // bottom replacement already made.
                            var topDistanceBottom = PointUtils.GetDistanceWithSign(offsetedProfileCurveModel.TopCurves.FirstOrDefault().GetEndPoint(0), profileWithOpeningsCurveModel.TopCurves.FirstOrDefault().GetEndPoint(0), host.Fv.BottomToTop);
                            var translationTop = Transform.CreateTranslation(host.Fv.BottomToTop * topDistanceBottom);
                            var selectedTopCurves = offsetedProfileCurveModel.TopCurves.Select(x => x.CreateTransformed(translationTop)).ToList();
                            profileWithOpeningsCurveModel.TopCurves = selectedTopCurves;
                        }
                        catch { }

                        return profileWithOpeningsCurveModel.ToCurveArray();
                    }
                }
            }
            catch { }

            return profileWithOpenings;
        }

        CurveArray GetOffsetProfile(FramingHost host)
        {
            try
            {
                if (host.DirectFrameHost is Wall wall)
                {
                    // Both current values are read before any change is made, so the new values
                    // are relative to them.
                    var bottomOffset = wall.GetParameterValueAsDoubleNotNullable(BuiltInParameter.WALL_BOTTOM_OFFSET);
                    var topOffset = wall.GetParameterValueAsDoubleNotNullable(BuiltInParameter.WALL_TOP_OFFSET);

                    var tr = SubTransactionUtilities.Start(host.Document);
                    try
                    {
                        // Without a sub-transaction the wall is not changed and null is returned.
                        if (tr != null)
                        {
                            wall.SetParameterValue(BuiltInParameter.WALL_BOTTOM_OFFSET, bottomOffset + _offsetInfo.BottomOffset);
                            // TopOffset is subtracted. With both offsets at 0, a BottomOffset of
                            // 0.2 and a TopOffset of 0.3 give 0.2 and -0.3, so the wall shrinks at
                            // both ends.
                            wall.SetParameterValue(BuiltInParameter.WALL_TOP_OFFSET, topOffset + -_offsetInfo.TopOffset);

                            host.Document.RegenerateDocument();

                            var offsetedOpenings = _getProfileWithOpenings.Invoke();

                            return offsetedOpenings;
                        }
                    }
                    catch { }
                    finally
                    {
                        // Runs even after the return value has been captured, so the wall's
                        // parameters are restored after every attempt.
                        SubTransactionUtilities.RollBack(tr);
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
