/*
 * Rotates or flips the section viewer behind a section view, turning it about an axis through the
 * view's crop-box centre projected onto the view plane. A rotation type resolves into an angle
 * (±π/2 or ±π) and an axis from GetRotationAxis, then the first viewer element found for the view
 * is rotated in the document. The same angle and axis direction can instead be returned as a
 * Transform for rotating directions without moving elements.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate
{

	public class ViewSectionRotater
	{
		/// <summary>
		/// Only the four rotation values act; NoRotate leaves the view untouched. A non-section
		/// view casts to null and the resulting exception is caught inside the rotate methods.
		/// Element rotation needs an open Revit transaction.
		/// </summary>
		public void RotateViewSection(View view, ViewSectionRotation viewRotationType)
		{


			if (viewRotationType == ViewSectionRotation.Rotate90)
			{

				RotateSectionViewer90(view as ViewSection, false);
			}

			if (viewRotationType == ViewSectionRotation.Rotate90CounterClockwise)
			{
				RotateSectionViewer90(view as ViewSection, true);

			}
			if (viewRotationType == ViewSectionRotation.Rotate180)
			{

				RotateSectionViewer180(view as ViewSection, false);
			}

			if (viewRotationType == ViewSectionRotation.Rotate180CounterClockwise)
			{

				RotateSectionViewer180(view as ViewSection, true);

			}
		}


		public void FlipSectionViewer180(ViewSection view)
		{
			try
			{

				var cropBox = view.CropBox;
				// Centre of the crop box in its own coordinates, e.g. Min (-2,-1,0) and Max
				// (4,3,0) give (1,1,0), which the crop-box transform then maps into model space.
				XYZ originInModel = 0.5 * (cropBox.Max + cropBox.Min);

				Plane planeOriginatedInView = PlaneUtils.NewPlane(view.ViewDirection, view.Origin);
				originInModel = view.CropBox.Transform.OfPoint(originInModel);
				XYZ projectedPtOnPlane = ProjectionUtils.PointProjectionOnPlane(planeOriginatedInView, originInModel);

				// Axis direction defaults to model Z; detail sections A and B use the view's up
				// direction and plan details its right direction, so the half turn is about that
				// direction.
				XYZ upDirection = XYZ.BasisZ;
				var viewType = AssemblyViewConfigItem.GetViewType(view);


				if (AssemblyViewTypeUtiltes.IsDetailSectionB(viewType))
				{
					upDirection = view.UpDirection;
				}
				else if (AssemblyViewTypeUtiltes.IsDetailSectionA(viewType))
				{
					upDirection = view.UpDirection;

				}
				else if (AssemblyViewTypeUtiltes.IsPlanDetail(viewType))
				{

					upDirection = view.RightDirection;

				}


				Line axis = Line.CreateBound(projectedPtOnPlane, projectedPtOnPlane + upDirection);


				// Only the first viewer found is rotated; an empty result throws and is swallowed.
				var section = ViewSectionHidingUtils.GetAllViewersFromView(view)[0];
				ElementTransformUtils.RotateElement(view.Document, section.Id, axis, Math.PI);
			}
			catch { }

		}

		public void RotateSectionViewer90(ViewSection view, bool roateMinus90 = false)
		{
			try
			{
				var axis = GetRotateSectionView90Data(view, roateMinus90, out double angle);
				var section = ViewSectionHidingUtils.GetAllViewersFromView(view)[0];
				ElementTransformUtils.RotateElement(view.Document, section.Id, axis, angle);
			}
			catch
			{
			}


		}


		public void RotateSectionViewer180(ViewSection view, bool roateMinus180 = false)
		{
			try
			{
				var axis = GetRotateSectionView180Data(view, roateMinus180, out double angle);
				var section = ViewSectionHidingUtils.GetAllViewersFromView(view)[0];
				ElementTransformUtils.RotateElement(view.Document, section.Id, axis, angle);
			}
			catch { }


		}


		public Line GetRotateSectionView90Data(View view, bool roateMinus90, out double angle)
		{
			// Example: roateMinus90 true gives -π/2, a quarter turn in the opposite sense about
			// the same axis.
			angle = Math.PI / 2;



			if (roateMinus90)
			{
				angle = -angle;
			}


			return GetRotationAxis(view);
		}

		public Line GetRotateSectionView180Data(View view, bool roateMinus180, out double angle)
		{
			angle = Math.PI;



			if (roateMinus180)
			{
				angle = -angle;
			}


			return GetRotationAxis(view);
		}


		private Line GetRotationAxis(View view)
		{
			var cropBox = view.CropBox;

			XYZ originInModel = 0.5 * (cropBox.Max + cropBox.Min);

			Plane planeOriginatedInView = PlaneUtils.NewPlane(view.ViewDirection, view.Origin);
			originInModel = view.CropBox.Transform.OfPoint(originInModel);
			XYZ projectedPtOnPlane = ProjectionUtils.PointProjectionOnPlane(planeOriginatedInView, originInModel);

			// The axis points along the view direction, so the viewer turns within the view plane;
			// for flippable sections and left or back elevations it is reversed, which reverses
			// the sense of the same angle.
			XYZ axisRotationOrigin = view.ViewDirection;

			var viewType = AssemblyViewConfigItem.GetViewType(view);

			if (AssemblyViewTypeUtiltes.IsFlipableSection(viewType) || viewType == RevitAssemblyViewType.ElevationLeft || viewType == RevitAssemblyViewType.ElevationBack)
			{
				axisRotationOrigin = axisRotationOrigin.Negate();
			}

			return Line.CreateBound(projectedPtOnPlane, projectedPtOnPlane + axisRotationOrigin);



		}


		/// <summary>
		/// Returns a rotation about the axis direction through the model origin, dropping the axis
		/// position, so it suits transforming directions; NoRotate gives Identity.
		/// </summary>
		public Transform GeSectionViewRotateTransform(View view, ViewSectionRotation rotationType)
		{
			if (rotationType.IsSomeTypeOf90DegreeRotation())
			{
				return GetRotateSectionView90Transform(view, rotationType.IsSomeTypeOfCounterClockwiseRotation());
			}
			else if (rotationType.IsSomeTypeOf180DegreeRotation())
			{

				return GetRotateSectionView180Transform(view, rotationType.IsSomeTypeOfCounterClockwiseRotation());
			}

			return Transform.Identity;

		}

		public Transform GetRotateSectionView90Transform(View view, bool roateMinus90 = false)
		{
			var axis = GetRotateSectionView90Data(view, roateMinus90, out double angle);

			return Transform.CreateRotation(axis.Direction, angle);

		}

		public Transform GetRotateSectionView180Transform(View view, bool roateMinus180 = false)
		{
			var axis = GetRotateSectionView180Data(view, roateMinus180, out double angle);

			return Transform.CreateRotation(axis.Direction, angle);

		}
	}
}
