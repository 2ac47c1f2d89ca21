/*
 * Returns one root of a quadratic equation: the one taking the positive square root.
 */
using System;

namespace BelveTra.Utilities.NumericalUtils
{
    public static class QuadraticEquationSolver
    {
        /// <summary>
        /// Solve ax^2 + bx + c = 0;
        /// </summary>
        public static double Solve(double a, double b, double c)
        {
            // For a=1, b=-3, c=2 this gives (3+1)/2 = 2. A negative discriminant yields NaN.
            return (-b + Math.Sqrt(b * b - 4 * a * c)) / (2 * a);
        }
    }
}
