/*
 * Builds delegates that take a join item and its symbol dimensions and return a placement distance
 * for a block. Each factory captures its axis vectors, and the returned function picks the B or H
 * dimension by the item's Rotate90 flag. The first two factories compute the same way. If xAxis
 * matches its normalized GetXYZWithZ(0) form under IsVectorsEqualAnySide, they return the raw
 * dimension. Otherwise they add one half-dimension to the other half converted between that form
 * and xAxis, double the sum, and convert it from the Z basis to yAxis. The third factory converts
 * the chosen dimension from the roof normal to the Z basis.
 */
using System;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{
    public static class CustomBlockRotateBySlope
    {
        public static Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double>
            YPlaceByRoofNormalButElementsRotatedAsZ(XYZ xAxis, XYZ yAxis)
        {
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> value = (itemInJoin, fs) =>
            {
                // The axes are captured by the closure, so the delegate keeps using the vectors
                // given when it was created, and it repeats this test on every call.
                if (xAxis.GetXYZWithZ(0).Normalize().IsVectorsEqualAnySide(xAxis))
                {
                    // Rotate90 chooses which profile dimension is measured: B when rotated, H
                    // otherwise.
                    if (itemInJoin.JoinItemDefinition.Rotate90)
                    {
                        return fs.B;
                    }

                    return fs.H;
                }

                // Example with B = 2, H = 4 and Rotate90 false: d = (4 / 2 + converted(2 / 2)) *
                // 2, that is 4 plus twice the converted value of 1, before the final conversion
                // from BasisZ to yAxis.
                double d = 0;
                if (itemInJoin.JoinItemDefinition.Rotate90)
                {
                    d = (fs.B / 2 + (fs.H / 2).ConvertDistanceInSrcVectorToDistanceInDestVectorWhenBothArePerpendicular(
                             xAxis.GetXYZWithZ(0).Normalize(), xAxis)) *
                        2;
                }
                else
                {
                    d = (fs.H / 2 + (fs.B / 2).ConvertDistanceInSrcVectorToDistanceInDestVectorWhenBothArePerpendicular(
                             xAxis.GetXYZWithZ(0).Normalize(), xAxis)) *
                        2;
                }

                return d.ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(XYZ.BasisZ, yAxis);
            };
            return value;
        }

        /// <summary>
        /// Computes exactly what YPlaceByRoofNormalButElementsRotatedAsZ computes, so for the same
        /// axes both factories give the same numbers.
        /// </summary>
        public static Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> YPlaceByZ(XYZ xAxis, XYZ yAxis)
        {
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> value = (itemInJoin, fs) =>
            {
                if (xAxis.GetXYZWithZ(0).Normalize().IsVectorsEqualAnySide(xAxis))
                {
                    if (itemInJoin.JoinItemDefinition.Rotate90)
                    {
                        return fs.B;
                    }

                    return fs.H;
                }

                double d = 0;
                if (itemInJoin.JoinItemDefinition.Rotate90)
                {
                    d = (fs.B / 2 + (fs.H / 2).ConvertDistanceInSrcVectorToDistanceInDestVectorWhenBothArePerpendicular(
                             xAxis.GetXYZWithZ(0).Normalize(), xAxis)) *
                        2;
                }
                else
                {
                    d = (fs.H / 2 + (fs.B / 2).ConvertDistanceInSrcVectorToDistanceInDestVectorWhenBothArePerpendicular(
                             xAxis.GetXYZWithZ(0).Normalize(), xAxis)) *
                        2;
                }

                return d.ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(XYZ.BasisZ, yAxis);
            };
            return value;
        }

        public static Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double>
            YPlaceVerticallyAsRotatedByRoofNormal(XYZ roofNormal)
        {
            // Unlike the other two factories, this one does no horizontal-axis test and applies a
            // single conversion, from roofNormal to BasisZ.
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> value = (itemInJoin, fs) =>
            {
                if (itemInJoin.JoinItemDefinition.Rotate90)
                {
                    return fs.B.ConvertDistanceInSrcVectorToDistanceInDestVector(roofNormal, XYZ.BasisZ);
                }

                return fs.H.ConvertDistanceInSrcVectorToDistanceInDestVector(roofNormal, XYZ.BasisZ);
            };
            return value;
        }
    }
}
