/*
 * Computes the insert line for a vertical support stud. When the line's start lies inside the
 * frame polygon, it also finds the matching frame segment. Before the test the start point is
 * moved 0.01 along the frame's bottom-to-top vector, so the check is made just above the line's
 * own start. Hosts whose location curve is an arc skip the polygon test.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport
{
	public class VerticalSupportStudInsertLineCalculator
	{
		/// <summary>
		/// The insert line is always returned; vfs stays null when the point is outside or a step
		/// throws.
		/// </summary>
		public static Autodesk.Revit.DB.Line GetVerticalSupportStudInsertLine(AdditionalVerticalAdditionalStudCreateData currentSegment, WallFramingManager frameManager, out VerticalFrameSegment vfs, FramePolygon framePolygon)
		{
			Autodesk.Revit.DB.Line insertLine = new VerticalSupportUtility(currentSegment, frameManager).GetVerticalSupportStudInsertLine();
			vfs = null;
			try
			{
				Autodesk.Revit.DB.XYZ startPoint2 = CurveUtils.GetEndPoint(insertLine, 0);
				startPoint2 = ModifyStartPointForCheckingWithFramePolygon(frameManager, startPoint2);
				if (!(!IsPointInFramePolygon(startPoint2, frameManager, framePolygon)))
				{
					vfs = frameManager.GetAdditionalVerticalSupportStudFrameSegment(currentSegment, insertLine);
				}
			}
			catch
			{
			}
			return insertLine;
		}

		public static Autodesk.Revit.DB.XYZ ModifyStartPointForCheckingWithFramePolygon(WallFramingManager wallFramingMngr, Autodesk.Revit.DB.XYZ startPoint)
		{
			try
			{
				// If reading the frame vector fails, the unshifted point is returned.
				startPoint += wallFramingMngr.Frame.CommonWallFrameInfo.FrameV.BottomToTop * 0.01;
			}
			catch
			{
			}
			return startPoint;
		}

		public static bool IsPointInFramePolygon(Autodesk.Revit.DB.XYZ startPoint, WallFramingManager wallFramingMngr, FramePolygon framePolygon)
		{
			// A null polygon or an arc-shaped host counts as inside, so the segment lookup still
			// runs.
			bool isPointInFramePolygon = true;
			if (framePolygon != null)
			{
				bool isFrameHostProfileArc = wallFramingMngr.FrameHost.ParentHost.GetLocationCurveCurve() is Autodesk.Revit.DB.Arc;
				if (!isFrameHostProfileArc)
				{
					isPointInFramePolygon = framePolygon.IsPointInFrame(startPoint, true, null, false);
				}
			}
			return isPointInFramePolygon;
		}
	}
}
