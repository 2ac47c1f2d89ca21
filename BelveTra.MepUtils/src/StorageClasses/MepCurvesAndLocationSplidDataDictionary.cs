/*
 * A registry of split tracking keyed by the UniqueId of each original MEP curve. The constructors
 * register originals that have a location curve, AddNewSplitPartByOriginalGuid appends parts
 * produced by splitting, and GetPipeForSplitByOriginalPipeGuidAndPoint finds the current part that
 * covers a point. Lookups and additions for an unregistered id never create entries. Originals
 * must therefore be registered at construction before any of their split parts can be added or
 * found.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;

namespace BelveTra.MepUtils.StorageClasses
{
    public class MepCurvesAndLocationSplidDataDictionary
    {
        private Dictionary<string, MepCurveAndLocationSplidData> _splitedMepCurvesInfo;

        public Dictionary<string, MepCurveAndLocationSplidData> SplitedMepCurvesInfo
        {
            get
            {
                if (_splitedMepCurvesInfo == null)
                    _splitedMepCurvesInfo = new Dictionary<string, MepCurveAndLocationSplidData>();
                return _splitedMepCurvesInfo;
            }

            set { _splitedMepCurvesInfo = value; }
        }

        /// <summary>
        /// Curves without a location curve are skipped. A repeated UniqueId makes Dictionary.Add
        /// throw out of this constructor, unlike the other constructor, which skips repeats.
        /// </summary>
        public MepCurvesAndLocationSplidDataDictionary(List<MEPCurve> mepCurves)
        {
            foreach (MEPCurve item in mepCurves)
            {
                var mepCurveAndLocation = new MepCurveAndLocation(item);
                if (mepCurveAndLocation.MepCurveLocation != null)
                {
                    var mepCurveAndLocationSplidData = new MepCurveAndLocationSplidData(mepCurveAndLocation);
                    SplitedMepCurvesInfo.Add(item.UniqueId, mepCurveAndLocationSplidData);
                }
            }
        }

        /// <summary>
        /// Skips null entries, entries without an element or location, and repeated UniqueIds,
        /// keeping the first occurrence.
        /// </summary>
        public MepCurvesAndLocationSplidDataDictionary(List<MepCurveAndLocation> mepCurves)
        {
            foreach (MepCurveAndLocation item in mepCurves)
            {
                if (item != null && item.MepCurve != null && item.MepCurveLocation != null)
                {
                    if(!SplitedMepCurvesInfo.ContainsKey(item.MepCurve.UniqueId))
                    {
                        var mepCurveAndLocationSplidData = new MepCurveAndLocationSplidData(item);
                        SplitedMepCurvesInfo.Add(item.MepCurve.UniqueId, mepCurveAndLocationSplidData);
                    }
                }
            }
        }
        /// <summary>
        /// The key is the original curve's UniqueId. Returns null when the id is unknown, when
        /// neither a part nor the original lies within 0.001 of the point, or when an exception
        /// occurs. Example: original P split off part Q; a point on Q returns Q, and a point on P's
        /// stored location not covered by a part returns P.
        /// </summary>
        public MepCurveAndLocation GetPipeForSplitByOriginalPipeGuidAndPoint(string originalPipeGuid, XYZ point)
        {
            MepCurveAndLocation returnObj = null;
            try
            {
                if (SplitedMepCurvesInfo.ContainsKey(originalPipeGuid))
                {
                    var splidData = SplitedMepCurvesInfo[originalPipeGuid];
                    if (splidData != null)
                    {
                        returnObj = splidData.GetByPointOnLocationCurve(point);
                    }
                }
            }
            catch
            {
            }
            return returnObj;
        }
        /// <summary>
        /// Does nothing for a blank id, a null curve, or an id never registered. The part's
        /// location is read from the element at this moment, and a part already listed by element
        /// id is not added again.
        /// </summary>
        public void AddNewSplitPartByOriginalGuid(string originalPipeGuid, MEPCurve mepCurve)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(originalPipeGuid) && mepCurve != null)
                {
                    if (SplitedMepCurvesInfo.ContainsKey(originalPipeGuid))
                    {
                        SplitedMepCurvesInfo[originalPipeGuid].AddSplit(new MepCurveAndLocation(mepCurve));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as the MEPCurve overload, but keeps the supplied location curve instead of reading
        /// one from the element.
        /// </summary>
        public void AddNewSplitPartByOriginalGuid(string originalPipeGuid, MepCurveAndLocation mepCurveAndLocation)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(originalPipeGuid) && mepCurveAndLocation != null)
                {
                    if (SplitedMepCurvesInfo.ContainsKey(originalPipeGuid))
                    {
                        SplitedMepCurvesInfo[originalPipeGuid].AddSplit(mepCurveAndLocation);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
