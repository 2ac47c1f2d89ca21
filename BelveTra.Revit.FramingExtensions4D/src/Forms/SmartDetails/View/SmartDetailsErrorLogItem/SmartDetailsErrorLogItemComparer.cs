/*
 * Equality rule for report log items: two items match when their rule name, message and view name
 * all agree.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
    public class SmartDetailsErrorLogItemComparer : IEqualityComparer<SmartDetailsErrorLogItem>
    {
        public bool Equals(SmartDetailsErrorLogItem x, SmartDetailsErrorLogItem y)
        {
            try
            {
                if (x.RuleName == y.RuleName && x.Message == y.Message&&x.ViewName==y.ViewName)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public int GetHashCode(SmartDetailsErrorLogItem obj)
        {
            // A constant hash puts every item in one bucket, so Distinct decides each pair by
            // Equals alone.
            return 0;

        }
    }
}
