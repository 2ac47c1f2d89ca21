/*
 * Computes the parameter values to write onto a placed sleeper, each as a ValueAndParamInfo
 * pairing a parameter lookup with a value. Provide calls the angle getters in a fixed order and
 * adds each non-null result. It then derives a Left or Right flag from the end or start angle,
 * corrects the start and end angles for curve-based families, and appends the sleeper index. Each
 * getter returns null when it throws, so a missing host or curve just drops that parameter. An
 * exception inside Provide itself stops it and returns whatever was gathered so far.
 */
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.DTO;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers
{
    public class SleeperParametersProvider : IValueProvider<InsertedSleeperData, List<ValueAndParamInfo>>
	{
		private DocumentContainer _docH;


		public SleeperParametersProvider(DocumentContainer docH) 
		{
			_docH = docH;
		}


		public List<ValueAndParamInfo> Provide(InsertedSleeperData item)
		{
			List<ValueAndParamInfo> values = new List<ValueAndParamInfo>();

			try
			{
				var v = GetFaceSlopeAngle(item, "#Slope_Angle");
                if (v != null) {
                    values.Add(v);
                }

                var vSlope = GetSlopeAngle(item, "Slope_Angle");
                if (vSlope != null) {
                    values.Add(vSlope);
                }

                var slopeStart = GetSlopeAngleStart(item, "Slope_Angle_Start");
                if (slopeStart != null) {
                    values.Add(slopeStart);
                }
                // Same helper as the start angle; the two calls differ only by the parameter name.
                var slopeEnd = GetSlopeAngleStart(item, "Slope_Angle_End");
                if (slopeEnd != null) {
                    values.Add(slopeEnd);
                }

                // The side flag follows the end angle when there is one, else the start angle,
                // using values from before the curve-based correction below.
                var leftOrRight = GetIsLeftOrRightSide(item, slopeEnd != null ? slopeEnd : slopeStart);
                if (leftOrRight != null) {
                    values.Add(leftOrRight);
                }

            if (item.PlacementType == FamilyPlacementType.CurveBased)
			{
				if (slopeStart != null)
				{
					if ((double)slopeStart.Value < 0)
						slopeStart.Value = Math.Abs((double)slopeStart.Value);

					// For curve-based families the start angle is made non-negative and turned
					// into its negative complement. For example, −0.3 becomes 0.3, then −(π/2 −
					// 0.3) ≈ −1.271.
					slopeStart.Value = -(1.5707963267948966 - (double)slopeStart.Value);
				}

				if (slopeEnd != null)
				{
					// For curve-based families the end angle is only made non-negative.
					if ((double)slopeEnd.Value < 0)
						slopeEnd.Value = Math.Abs((double)slopeEnd.Value);
				}
			}



			var index = GetSleeperIndex(item);
                if (index != null) {
                    values.Add(index);
                }
        }
			catch (Exception ex) { }

			return values;
		}

		/// <summary>
		/// Writes item.SleeperIndex to the integer parameter named Sleeper Number.
		/// </summary>
		private ValueAndParamInfo GetSleeperIndex(InsertedSleeperData item)
        {
            ParamInfo pi = new ParamInfo()
            {
                    ParameterProvider = new IntegerByParamValueProvider(
                        new ParameterByParameterNameProviderAndSharedOrNot("Sleeper Number", false))
            };


            ValueAndParamInfo vap = new ValueAndParamInfo()
            {
                    P = pi,
                    Value = item.SleeperIndex,
            };

            return vap;
        }

		/// <summary>
		/// Angle with the horizontal plane of a line from the layout curve midpoint along the
		/// sleeper's facing orientation, written to #Slope_T_Angle.
		/// </summary>
		private ValueAndParamInfo GetSlopeAngleT(InsertedSleeperData insertionData)
        {
            try
            {
                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new DoubleByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot("#Slope_T_Angle", false))
                };
                
                
                var ownVector = insertionData.Sleeper.FacingOrientation;

                // Evaluate with normalized true takes the parameter as a fraction of the curve, so
                // 0.5 is its midpoint. The 10-unit offset only gives the line a length and does
                // not change the angle.
                XYZ start = insertionData.LC.Evaluate(0.5, true);
                XYZ end = start + ownVector * 10;

                var l = LineUtils.NewLineBound(start, end);

                var angle = AngleUtils.GetAngleWithHorizontalPlain(l);


                ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = angle,
                };


                return vap;
            }
            catch { }
            return null;
        }

		
		
		private ValueAndParamInfo GetFaceSlopeAngle(InsertedSleeperData insertionData, string paramName)
        {
            try
            {
                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new DoubleByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot(paramName, false))
                };


                // Same line construction as GetSlopeAngleT, but along the face's bottom-to-top
                // vector, so the value is the face slope at the sleeper's midpoint.
                var ownVector = insertionData.HostModel.HostModel.SelectedFace.FaceVectors.BottomToTop;

                XYZ start = insertionData.LC.Evaluate(0.5, true);
                XYZ end = start + ownVector * 10;

                var l = LineUtils.NewLineBound(start, end);

                var angle = AngleUtils.GetAngleWithHorizontalPlain(l);


                ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = angle,
                };


                return vap;
            }
            catch { }
            return null;
        }


		private ValueAndParamInfo GetIsLeftOrRightSide(InsertedSleeperData item, ValueAndParamInfo endAngleParamInfo)
        {
            // The returned pair names the parameter Left or Right by the sign of the angle and
            // always sets it to 1. A null angle yields no flag.
            if (endAngleParamInfo != null)
            {
                var enumPN = "Left";
                if (((double)endAngleParamInfo.Value) < 0)
                {
                    enumPN = "Right";
                }

                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new IntegerByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot(enumPN, false))
                };

                int val = 1;

                ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = val,
                };

                return vap;
            }

            return null;
        }



		/// <param name="paramName">Slope_Angle_Start, Slope_Angle_End</param>
		private ValueAndParamInfo GetSlopeAngleStart(InsertedSleeperData item, string paramName)
        {
            try
            {
                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new DoubleByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot(paramName, false))
                };

                // Measures the layout curve direction against the face's bottom-to-top vector, on
                // the plane whose normal is the negated face normal.
                var fv = item.HostModel.HostModel.SelectedFace.FaceVectors;

                XYZ negativeNormal = fv.Normal.Negate();
                XYZ curveVector = VectorUtils.GetVectorOfCurveByToPositiveDirection(item.LC);

                var angle = AngleUtils.GetAngleOnPlane(curveVector, fv.BottomToTop, negativeNormal, false, false, false);

                // Angles that AngleUtils flags as 0/180 or perpendicular are snapped to 0.
                if (AngleUtils.Is0Or180(angle) || AngleUtils.IsAnglePerpendicular(angle))
                    angle = 0;

                // Angles above 3π/2 are shifted down by 2π into a negative range, and
                // non-curve-based families then take the complement to ±π/2. Example: 5.0 becomes
                // 5.0 − 2π ≈ −1.283, then −π/2 + 1.283 ≈ −0.288. In the else branch 1.0 becomes
                // π/2 − 1.0 ≈ 0.571, and a snapped 0 becomes π/2.
                if (angle > 4.71238898038469)
                {
                    angle -= 6.283185307179586;

                    if (item.PlacementType != FamilyPlacementType.CurveBased)
                        angle = -1.5707963267948966 - angle;
                }
                else
                {
                    if (item.PlacementType != FamilyPlacementType.CurveBased)
                        angle = 1.5707963267948966 - angle;
                }

                ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = angle,
                };


                return vap;
            }
            catch (Exception ex) { }
            return null;
        }


		

        /// <summary>
        /// Measures the face normal against the sleeper's facing and hand orientations with
        /// AngleUtils.GetAngleOnPlane, then subtracts π. The result targets the built-in work-plane
        /// rotation parameter; for example, 3.5 becomes about 0.358.
        /// </summary>
        public static ValueAndParamInfo GetCrossRotationParameter(InsertedSleeperData insertionData)
		{
			try
			{
                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new DoubleByParamValueProvider(
                            new ParameterByBuiltInProvider(BuiltInParameter.FAMILY_WORK_PLANE_ROTATION))
                };

                var angle = AngleUtils.GetAngleOnPlane(
					insertionData.HostModel.HostModel.SelectedFace.FaceVectors.Normal, 
					insertionData.Sleeper.FacingOrientation, 
					insertionData.Sleeper.HandOrientation, 
					false, false, false);

				angle -= 3.141592653589793;

				ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = angle,
                };

                


				return vap;
			} catch { }
			return null;
		}
		
	    /// <summary>
	    /// Used by Provide for Slope_Angle: the layout curve's own angle with the horizontal plane,
	    /// written under the given parameter name.
	    /// </summary>
	    public static ValueAndParamInfo GetSlopeAngle(InsertedSleeperData insertionData, string paramName)
		{
			try
			{
                ParamInfo pi = new ParamInfo()
                {
                        ParameterProvider = new DoubleByParamValueProvider(
                            new ParameterByParameterNameProviderAndSharedOrNot(paramName, false))
                };

                var angle = 
					AngleUtils.GetAngleWithHorizontalPlain(insertionData.LC);

				ValueAndParamInfo vap = new ValueAndParamInfo()
                {
                        P = pi,
                        Value = angle,
                };


				return vap;
			} catch { }
			return null;
		}
	}
}
