/*
 * Fits straight lines to points by ordinary least squares. The list-based LinearRegression returns
 * the intercept in X and the slope in Y of a RegressionPoint, and reports through an out flag
 * whether the fit was possible. The logarithmic and power variants replace the caller's
 * coordinates with natural logarithms, then run the same fit.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Utilities.Regression
{
    public class Regression
    {
        public static void LinearRegression()
        {
            // The array positions 0 to 14 act as x values, so meanX comes out as 105/15 = 7.
            double[] yt = { 4.8, 4.8, 4.5, 3.9, 4.4, 3.6, 3.6, 2.9, 3.5, 3.0, 2.5, 2.2, 2.6, 2.1, 2.2 };

// В выборочных средних
            double meanX = 0;
            double meanY = 0;

            for (int i = 0; i < yt.Length; i++)
            {
                meanX += i;
                meanY += yt[i];
            }

            meanX /= yt.Length;
            meanY /= yt.Length;

// Рассчитываем коэффициенты
            double numerator = 0;
            double denominator = 0;


            for (int i = 0; i < yt.Length; i++)
            {
                numerator += (i - meanX) * (yt[i] - meanY);
                denominator += Math.Pow(i - meanX, 2);
            }

            // The slope is the sum of deviation products over the sum of squared x deviations. The
            // intercept makes the line pass through both means.
            double slope = numerator / denominator;
            double intercept = meanY - slope * meanX;
        }

        public static RegressionPoint LinearRegression(List<RegressionPoint> dataPoints,
            out bool sucsessfullyCalculated)
        {
            sucsessfullyCalculated = true;
            int i;
            double sumx = 0;
            double sumy = 0;
            double sumxx = 0;
            double sumxy = 0;
            double divider = 0;
            RegressionPoint result = new RegressionPoint(0, 0);
            for (i = 0; i < dataPoints.Count; i++)
            {
                sumx += dataPoints[i].X;
                sumy += dataPoints[i].Y;
                sumxx += dataPoints[i].X * dataPoints[i].X;
                sumxy += dataPoints[i].X * dataPoints[i].Y;
            }
            // For (0,1), (1,3), (2,5): n=3, sums 3, 9, 5 and 13, divider 15-9=6. Intercept is
            // (45-39)/6=1 and slope is (39-27)/6=2, giving y = 1 + 2x.
            divider = dataPoints.Count * sumxx - sumx * sumx;
            result.X = (sumy * sumxx - sumxy * sumx) / divider;
            result.Y = (dataPoints.Count * sumxy - sumy * sumx) / divider;

            // A zero divider, as with an empty list or a single point, replaces the infinities or
            // NaN from the division with zeros and a false flag.
            if (divider == 0)
            {
                result.X = 0;
                result.Y = 0;
                sucsessfullyCalculated = false;
            }

            return result;
        }

        public static RegressionPoint LogarithmicRegression(List<RegressionPoint> dataPoints,
            out bool sucsessfullyCalculated)
        {
            foreach (RegressionPoint point in dataPoints)
            {
                // Overwrites each point's X, so the caller's list holds ln x afterwards. The fit
                // is y = a + b ln x.
                point.X = Math.Log(point.X);
            }

            return LinearRegression(dataPoints, out sucsessfullyCalculated);
        }

        public static RegressionPoint PowerRegression(List<RegressionPoint> dataPoints,
            out bool sucsessfullyCalculated)
        {
            foreach (RegressionPoint point in dataPoints)
            {
                // Fits ln y = a + b ln x, so the result's X is the natural log of the coefficient
                // and Y is the exponent.
                point.X = Math.Log(point.X);
                point.Y = Math.Log(point.Y);
            }

            return LinearRegression(dataPoints, out sucsessfullyCalculated);
        }
    }

    public class RegressionPoint
    {
        public double X;
        public double Y;

        public RegressionPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public RegressionPoint()
        {
        }
    }
}
