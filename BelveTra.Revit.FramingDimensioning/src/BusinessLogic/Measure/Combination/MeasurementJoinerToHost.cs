/*
 * Adds a host element's overall horizontal measurement to every measurement in a group. The host
 * is taken from the first measurable that is a family instance with a host outside the annotation
 * categories. Its outside faces in the view are turned into a face measure through the element
 * measure factory, and that measure's horizontal total is added to each measurement. Groups with a
 * diagonal tag, or with no such host, are left unchanged.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class MeasurementJoinerToHost
    {
        private readonly View _view;

        public MeasurementJoinerToHost(View view)
        {
            _view = view;
        }

        public void JoinToHost(MeasurementInfo measurementInfo)
        {
            // Groups holding any measurement tagged as a diagonal are skipped entirely.
            if(measurementInfo?.Measurements?.Any(m => m.Tag == "DiagonalTotalInTab" || m.Tag == "DiagonalAcross") == true)
            {
                return;
            }

            var m = measurementInfo.Measurements.FirstOrDefault();
            // The right and up directions for the host measure come from the first measurement's
            // order direction and measure direction.
            var rightDirection = m.OrderDirection;
            var upDirection = m.Direction;

            // Select is lazy, so host measures are built only until the first non-null one is
            // found.
            var hostMeasure = measurementInfo.Measurables
                .Select(e => GetHost(e, rightDirection, upDirection))
                .Where(e => e != null)
                .FirstOrDefault();

            if(hostMeasure == null)
            {
                return;
            }

            var totallMeasurement = hostMeasure.GetHorizontalTotal(null);

            foreach(var measurement in measurementInfo.Measurements)
            {
                measurement.Add(totallMeasurement);
            }
        }

        private ElementWithFaceMeasure GetHost(
            ElementWithFaceMeasure elementMeasure,
            XYZ rightDirection,
            XYZ upDirection)
        {
            var instance = elementMeasure.Element.Instance as FamilyInstance;

            if(instance == null)
            {
                return null;
            }

            // Elements with no host, or with a host in an annotation category, give no host
            // measure.
            if(instance.Host == null || instance.Host.Category?.CategoryType == CategoryType.Annotation)
            {
                return null;
            }

            var faces = InnerFacesParser
                .OutsideFaces(instance.Host, _view)
                .Where(f => !(f.Face is RevolvedFace))
                .ToList();

            // The helper gets a face provider that parses the host's outside faces again on each
            // call and drops revolved faces.
            var helperBase = new ElementMeasureFactoryHelper(
                new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers.ElementOrLinkedElement(instance.Host, _view.Document),
                (e) => InnerFacesParser
                    .OutsideFaces(instance.Host, _view)
                    .Where(f => !(f.Face is RevolvedFace))
                    .ToList(),
                rightDirection,
                upDirection,
                _view.Document,
                _view);

            return new ElementMeasureFactory().Create(helperBase);
        }

    }
}
