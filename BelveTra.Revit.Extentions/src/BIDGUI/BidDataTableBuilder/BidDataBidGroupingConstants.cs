using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder
{
    /// <summary>The bid grouping columns (GlobalConstantsBid) as table columns of a bid data table.</summary>
    public static class BidDataBidGroupingConstants
    {
        /// <summary>One text column per grouping name; none when grouping is off.</summary>
        public static List<ParameterInfo> GetBidGroupingParameterInfos(bool addBidGroupingParameters)
        {
            if (!addBidGroupingParameters)
            {
                return new List<ParameterInfo>();
            }
            return GlobalConstantsBid.BidGroupingParameters.Select(name => new ParameterInfo(name, StorageType.String)).ToList();
        }

        /// <summary>Counts the grouping columns as present on the current element.</summary>
        /// <summary>The grouping parameters of the grids built on the bid data grid.</summary>
        public static List<ParameterInfo> GetInfiniBimParameters(bool addBidGroupingParameters)
        {
            return GetBidGroupingParameterInfos(addBidGroupingParameters);
        }

        public static void AddCurentElementParameters(List<string> currentElementParameters)
        {
            currentElementParameters.AddRange(GlobalConstantsBid.BidGroupingParameters);
        }
    }
}
