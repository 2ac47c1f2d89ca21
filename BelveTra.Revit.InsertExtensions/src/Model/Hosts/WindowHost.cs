/*
 * Models a window through the wall that hosts it. Initialize stores the window in Window and
 * initialises the base with the window's host, so _element and the base geometry describe the
 * host. Facing and dimension faces are read from the window itself.
 */
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class WindowHost : ElementHost
    {
        public WindowHost(FamilyInstance window) : base(window) { }        

        public FamilyInstance Window { get; set; }

        /// <summary>
        /// Dimensioning uses the window's own faces, not the host's.
        /// </summary>
        protected override List<Face> DimensionFaces => Window.GetFacesAll();

        public override bool IsFacesInsideHost => true;

        public override XYZ GetFacingOrientation()
        {            
            return Window.FacingOrientation;
        }

        public override Line GetLocationLine()
        {
            // Reads the location of _element, which after Initialize is the host, not the window.
            return (_element.Location as LocationCurve).Curve as Line;
        }

        protected override void SetDimensionLines()
        {
            base.SetDimensionLines();
        }

        public override XYZ GetLocationLineDirection()
        {
            return GetLocationLine().Direction;
        }

        protected override void Initialize(Element element)
        {
            // Window must be assigned here, since the base only ever receives Window.Host.
            Window = (FamilyInstance)element;
            base.Initialize(Window.Host);
        }

        private Opening FindOpening(FamilyInstance window)
        {
            var wall = (Wall)window.Host;
            var insertIds = wall.FindInserts(true, false, false, false);
            var insertElements = new List<Element>();
            foreach (var item in insertIds)
            {
                insertElements.Add(_element.Document.GetElement(item));
            }

            return null;
        }
    }
}
