/*
 * Stores the center point of a split frame and the distances from that center to the nearest
 * points on its left and right, and turns them into those two points along a given direction.
 * Callers set CenterOfSplitFramme and both distances first, then call CalculateClosestToCenter to
 * fill ClosestToCenterOnLeft and ClosestToCenterOnRight. StartPoint and EndPoint are only stored
 * and returned.
 */
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    public class FrameCenterData
    {
        Autodesk.Revit.DB.XYZ centerOfSplitFramme;
        double distanceFromCenterToClosestOnLeft;
        double distanceFromCenterToClosestOnRight;

        public Autodesk.Revit.DB.XYZ ClosestToCenterOnLeft
        {
            get { return closestToCenterOnLeft; }
            set { closestToCenterOnLeft = value; }
        }
        public Autodesk.Revit.DB.XYZ ClosestToCenterOnRight
        {
            get { return closestToCenterOnRight; }
            set { closestToCenterOnRight = value; }
        }        Autodesk.Revit.DB.XYZ endPoint = null;
        Autodesk.Revit.DB.XYZ startPoint = null;
        Autodesk.Revit.DB.XYZ closestToCenterOnLeft = null;
        Autodesk.Revit.DB.XYZ closestToCenterOnRight = null;

        public FrameCenterData()
        {

        }

        public Autodesk.Revit.DB.XYZ CenterOfSplitFramme { get => centerOfSplitFramme; set => centerOfSplitFramme = value; }        public double DistanceFromCenterToClosestOnLeft { get => distanceFromCenterToClosestOnLeft; set => distanceFromCenterToClosestOnLeft = value; }
        public double DistanceFromCenterToClosestOnRight { get => distanceFromCenterToClosestOnRight; set => distanceFromCenterToClosestOnRight = value; }        public XYZ EndPoint { get => endPoint; set => endPoint = value; }
        public XYZ StartPoint { get => startPoint; set => startPoint = value; }

        /// <summary>
        /// Left is center minus direction times the left distance, and right is center plus
        /// direction times the right distance. For example, center (0,0,0), direction (1,0,0), left
        /// 2 and right 3 give (-2,0,0) and (3,0,0). Any exception is discarded, and a point not yet
        /// assigned keeps its earlier value.
        /// </summary>
        internal void CalculateClosestToCenter(XYZ direction)
        {
            try
            {
                ClosestToCenterOnLeft = centerOfSplitFramme + direction.Negate() * distanceFromCenterToClosestOnLeft;
                ClosestToCenterOnRight = centerOfSplitFramme + direction * distanceFromCenterToClosestOnRight;
            }
            catch { }
        }
    }
}
