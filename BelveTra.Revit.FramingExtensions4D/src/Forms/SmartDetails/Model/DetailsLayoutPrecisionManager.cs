using System;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// Rounds layout distances to the rule's layout precision (a step length); a precision of zero
    /// or less leaves them as they are.
    /// </summary>
    public class DetailsLayoutPrecisionManager
    {
        private readonly double _precision;

        public DetailsLayoutPrecisionManager(double precision)
        {
            _precision = precision;
        }

        public double Apply(double distance)
        {
            if (_precision <= 0)
            {
                return distance;
            }

            return Math.Round(distance / _precision) * _precision;
        }
    }
}
