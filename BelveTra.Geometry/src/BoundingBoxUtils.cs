using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry {

    /// <summary>
    /// Working with Revit.DB.BoundingBoxXYZ
    /// </summary>
    public static class BoundingBoxUtils {

        /// <summary>
        /// Get projected center point on created
        /// plane between boundingBox extents. Normal vector - basisZ.
        /// </summary>
        /// <param name="box">Input boundingBox</param>
        /// <returns>Center point of boundingBox extents of bbox UV projected</returns>
        public static UV GetCenterPoint( BoundingBoxXYZ box ) {
            // The result is the plan midpoint: (Max - Min) / 2 + Min. For
            // example, X 2 and 8 give 5.
            var max = box.Max;
            var min = box.Min;
            return new UV( ( max.X - min.X ) / 2 + min.X,
                           ( max.Y - min.Y ) / 2 + min.Y );
        }

        /// <summary>
        /// The other elements of the element's document whose bounding boxes meet its bounding
        /// box; with onlyNotElementTypes, element types are left out.
        /// </summary>
        /// <summary>
        /// The elements of the document (no element types) whose bounding boxes meet the box.
        /// </summary>
        public static List<Element> GetElementsByBoundingBoxXYZ( this Document doc, BoundingBoxXYZ boundingBox ) {
            var outline = new Outline( boundingBox.Min, boundingBox.Max );
            return new FilteredElementCollector( doc ).WhereElementIsNotElementType()
                .Where( e => e.get_BoundingBox( null ) is BoundingBoxXYZ box && outline.Intersects( new Outline( box.Min, box.Max ), 0 ) )
                .ToList();
        }

        public static List<Element> GetElementsByBoundingBoxXYZ( this Element element, bool onlyNotElementTypes ) {
            var outline = element.GetOutline();
            if ( outline == null ) {
                return new List<Element>();
            }
            var collector = new FilteredElementCollector( element.Document );
            IEnumerable<Element> candidates = onlyNotElementTypes ? collector.WhereElementIsNotElementType() : collector.WhereElementIsElementType().Concat( new FilteredElementCollector( element.Document ).WhereElementIsNotElementType() );
            return candidates
                .Where( e => e.Id != element.Id )
                .Where( e => e.get_BoundingBox( null ) is BoundingBoxXYZ box && outline.Intersects( new Outline( box.Min, box.Max ), 0 ) )
                .ToList();
        }

        /// <summary>Elevations of the bottom face, the middle and the top face of a box, in model coordinates.</summary>
        public static double Calc_BottomFaceZ( this BoundingBoxXYZ box ) => box.Transform.OfPoint( box.Min ).Z;

        public static double Calc_TopFaceZ( this BoundingBoxXYZ box ) => box.Transform.OfPoint( box.Max ).Z;

        public static double Calc_CenterZ( this BoundingBoxXYZ box ) => ( box.Calc_BottomFaceZ() + box.Calc_TopFaceZ() ) / 2;

        /// <summary>
        /// Return Revit outline from given <paramref name="boundingBox"/>.
        /// </summary>
        public static Outline GetOutline( this BoundingBoxXYZ boundingBox ) {
            try {
                if ( boundingBox != null ) {
                    return new Outline( boundingBox.Min, boundingBox.Max );
                }
            }
            catch {
            }
            return null;

        }

        /// <summary>
        /// Return Revit outline from given <paramref name="element"/>.
        /// <para>Based on <see cref="Element.get_BoundingBox(View)"/></para>
        /// </summary>
        public static Outline GetOutline( this Element element ) {
            return GetOutline( GetBoundingBox( element ) );
        }

        /// <summary>
        /// The outline holding the outlines of all the elements.
        /// </summary>
        public static Outline GetOutline( this IEnumerable<Element> elements ) {
            return GetOutlineFromPoints( elements.Select( GetOutline ).Where( o => o != null ).SelectMany( o => new[] { o.MinimumPoint, o.MaximumPoint } ) );
        }

        /// <summary>
        /// Return Revit outline from given <paramref name="element"/>.
        /// <para>Based on <see cref="Element.get_BoundingBox(View)"/>. Used if bbox need to get from some specific view.</para>
        /// </summary>
        public static Outline GetOutline( this Element element, View view ) {
            return GetOutline( GetBoundingBox( element, view ) );
        }

        /// <summary>
        /// Return Revit outline from given <paramref name="elements"/>.
        /// </summary>
        public static Outline GetOutline<T>( List<T> elements ) where T : Element {
            // An empty list gives null. If the first element has no outline, the result is null
            // even when later elements have boxes.
            if( elements.Any() ) {
                var newOutline = GetOutline( elements.First() );
                if( newOutline != null ) {
                    for( var i = 1; i < elements.Count; i++ ) {
                        var addOutline = GetOutline( elements[i] );
                        if( addOutline != null ) {
                            // Elements without a box are skipped, not treated as an error.
                            newOutline.AddPoint( addOutline.MinimumPoint );
                            newOutline.AddPoint( addOutline.MaximumPoint );
                        }
                    }
                }
                return newOutline;
            }
            return null;
        }

        /// <summary>
        /// Get point in a middle of bounding box.
        /// </summary>
        public static XYZ GetBoundingBoxMidPoint( this BoundingBoxXYZ oBoundingBoxXYZ ) {
            try {
                if( oBoundingBoxXYZ != null ) {
                    // The midpoint is the component average. For example, Min (0,0,0) and Max
                    // (4,2,6) give (2,1,3).
                    return ( oBoundingBoxXYZ.Min + oBoundingBoxXYZ.Max ) / 2;
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        ///  Get bounding box from given <see cref="Element"/> based on givven <see cref="View"/>
        /// </summary>
        /// <param name="view">
        /// If omitted get box in host model
        /// </param>
        public static BoundingBoxXYZ GetBoundingBox( this Element element, View view = null ) {
            try {
                // A null view asks for the box in the model rather than in a view. A failure
                // returns null.
                return ( view != null )
                    ? element.get_BoundingBox( view )
                    : element.get_BoundingBox( null );
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Return point in bb middle
        /// </summary>
        public static XYZ GetBoundingBoxMidPoint(this Element element ) {
            try {
                // The box is always read from the model, never from a view.
                var oBoundingBox = element.get_BoundingBox( null );
                if( oBoundingBox != null ) {
                    return GetBoundingBoxMidPoint( oBoundingBox );
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Get points lying on <paramref name="curve"/> representing
        /// start and end points projected on it.
        /// Based on <see cref="Element.get_BoundingBox(View)"/>
        /// </summary>
        /// <returns>List of two <see cref="XYZ"/> representing start and end</returns>
        public static List<XYZ> GetBoundingBoxPointsOnCurve( Element element, Curve curve, View view = null ) {
            try {
                var ptcLst = new List<XYZ>();
                // The model box is read first and replaced when a view is given. A missing box
                // throws inside the try, and the method returns null.
                var bb = element.get_BoundingBox( null );
                if( view != null ) {
                    bb = element.get_BoundingBox( view );
                }
                // The result order is always Min's projection, then Max's.
                ptcLst.Add( ProjectionUtils.GetPointProjected( curve, bb.Min ) );
                ptcLst.Add( ProjectionUtils.GetPointProjected( curve, bb.Max ) );
                return ptcLst;
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Get <see cref="XYZ"/> UpperLeftPoint
        /// from element based on given <paramref name="view"/>
        /// </summary>
        public static XYZ GetBoundingBoxUpperLeftPoint( Element element, View view ) {
            try {
                var bb = element.get_BoundingBox( view );
                // Min.X with Max.Y gives the upper-left corner in plan, kept at the bottom Z.
                return new XYZ( bb.Min.X, bb.Max.Y, bb.Min.Z );
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Get section box <see cref="BoundingBoxXYZ"/> from 3D <paramref name="view3d"/>
        /// </summary>
        public static BoundingBoxXYZ GetSectionBox( View3D view3d ) {
            try {
                if( view3d != null ) {
                    // A null view, or a failure reading the section box, returns null.
                    return view3d.GetSectionBox();
                }
            }
            catch {
                return null;
            }
            return null;
        }

        public static Outline GetBoxOutline( Viewport viewport ) {
            try {
                // Any failure, including a null viewport, returns null.
                return viewport.GetBoxOutline();
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Set <paramref name="boundingBoxXYZ"/> to a given <paramref name="view3d"/>
        /// </summary>
        public static bool SetSectionBox( ref View3D view3d, BoundingBoxXYZ boundingBoxXYZ ) {
            try {
                // The return value reports whether Revit accepted the box. An exception is turned
                // into false.
                view3d.SetSectionBox( boundingBoxXYZ );
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Return grouped outline from given <paramref name="points"/>.
        /// </summary>
        public static Outline GetOutlineFromPoints( this IEnumerable<XYZ> points ) {
            return GetOutlineFromPoints( points.ToArray() );
        }

        public static Outline GetOutlineFromPoints( params XYZ[] points ) {
            try {
                // Fewer than two points returns null. The first two points are sorted per axis so
                // the constructor gets a valid minimum and maximum.
                if( points != null && points.Length > 1 ) {
                    var newOutline = new Outline( PointUtils.GetXYZMin( points[0], points[1] ),
                                                  PointUtils.GetXYZMax( points[0], points[1] ) );
                    if( points.Length > 2 ) {
                        for( var i = 2; i < points.Length; i++ ) {
                            newOutline.AddPoint( points[i] );
                        }
                    }
                    return newOutline;
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Return grouped outline from a given <see cref="CurveArray"/> profile.
        /// </summary>
        public static Outline GeOutline( CurveArray newProfile ) {
            Outline newOutline = null;
            foreach( Curve c in newProfile ) {
                // An unbound arc gets a new outline from its tessellated points. Bound curves
                // start from their endpoints and then add their tessellation.
                if( c is Arc arc && !arc.IsBound ) {
                    var tess = c.Tessellate();
                    if( tess != null && tess.Count > 1 ) {
                        newOutline = new Outline( tess[0], tess[1] );
                        for( var i = 2; i < tess.Count; i++ ) {
                            newOutline.AddPoint( tess[i] );
                        }
                    }
                }
                else {
                    if( newOutline == null ) {
                        newOutline = new Outline( CurveUtils.GetEndPoint( c, 0 ), CurveUtils.GetEndPoint( c, 1 ) );
                    }

                    // Tessellated points catch curve bulges between the endpoints.
                    foreach( var pnt in c.Tessellate() ) {
                        newOutline.AddPoint( pnt );
                    }
                }
            }
            return newOutline;
        }

        /// <summary>
        /// Return grouped outline from a given <see cref="List{Curve}"/> profile.
        /// </summary>
        public static Outline GeOutline( List<Curve> newProfile ) {
            Outline newOutline = null;
            foreach( Curve c in newProfile ) {
                // The outline starts from the first curve's endpoints and grows with every
                // tessellated point. An empty list returns null.
                if( newOutline == null ) {
                    newOutline = new Outline( CurveUtils.GetEndPoint( c, 0 ), CurveUtils.GetEndPoint( c, 1 ) );
                }

                foreach( var pnt in c.Tessellate() ) {
                    newOutline.AddPoint( pnt );
                }
            }
            return newOutline;
        }

        /// <summary>
        /// Calculate correct outline point orientation from two <see cref="XYZ"/>.
        /// <para>Topmost closest to <paramref name="point0"/> will be <paramref name="p0"/> and vice versa.</para>
        /// </summary>
        /// <param name="p0">Correctly oriented minPoint</param>
        /// <param name="p1">Correctly oriented maxPoint</param>
        public static void ArrangePoints4Outline( Application app, XYZ point0, XYZ point1, ref XYZ p0, ref XYZ p1 ) {
            // Check if same point
            if( Math.Abs( point0.X - point1.X ) < 0.001 &&
                Math.Abs( point0.Y - point1.Y ) < 0.001 ) {
                p0 = new XYZ( point0.X, point0.Y, point0.Z );
                p1 = new XYZ( point0.X, point0.Y, point1.Z );
                if( point0.Z > point1.Z ) {
                    p0 = new XYZ( point0.X, point0.Y, point1.Z );
                    p1 = new XYZ( point0.X, point0.Y, point0.Z );
                }
            }
            else {
                // Build any box based on point0 and point1
                var any_point0 = new XYZ( point0.X, point0.Y, point0.Z );
                var any_point1 = new XYZ( point0.X, point0.Y, point1.Z );
                var any_point2 = new XYZ( point1.X, point1.Y, point1.Z );
                var any_point3 = new XYZ( point1.X, point1.Y, point0.Z );
                var crtr = app.Create;

                // Build lines from any points
                var line_point0 = LineUtils.NewLineUnbound( any_point0, XYZ.BasisX );
                var line_point1 = LineUtils.NewLineUnbound( any_point1, XYZ.BasisX );
                var line_point2 = LineUtils.NewLineUnbound( any_point2, XYZ.BasisX );
                var line_point3 = LineUtils.NewLineUnbound( any_point3, XYZ.BasisX );
                var projts = new List<XYZ>();
                // Build list of all points projected to all lines
                projts.Add( ProjectionUtils.GetPointProjected( line_point0, point0 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point1, point0 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point2, point0 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point3, point0 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point0, point1 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point1, point1 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point2, point1 ) );
                projts.Add( ProjectionUtils.GetPointProjected( line_point3, point1 ) );

                // Order points by x y z
                var ordrd = projts
                    .OrderBy( item => Math.Round( item.X, 5 ) )
                    .ThenBy( item => Math.Round( item.Y, 5 ) )
                    .ThenBy( item => Math.Round( item.Z, 5 ) );
                // Get most left point
                var frst = ordrd.First();
                p0 = frst;
                // Order points by distance from most left point and take furthest ( right top )
                var ordr_byDist = projts.Select( item => new { item, dist = frst.DistanceTo( item ) } )
                                        .OrderByDescending( a => a.dist ).Select( a => a.item );
                p1 = ordr_byDist.First();
            }
        }

        /// <summary>
        /// Construct <see cref="Outline"/> based on given <paramref name="point"/> and
        /// vertical extended distance <paramref name="distanceUp"/>.
        /// </summary>
        public static Outline GetOutline( XYZ point, double distanceUp ) {
            try {
                // A negative distance puts pUp below the point, so the two are swapped to keep the
                // minimum first.
                var pUp = point + XYZ.BasisZ * distanceUp;
                if( point.Z > pUp.Z ) {
                    var copy = point;
                    point = pUp;
                    pUp = copy;
                }
                return new Outline( point, pUp );
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Build correctly oriented <see cref="Outline"/> from
        /// given points and on specific Document <paramref name="document"/>
        /// </summary>
        public static Outline GetOutline( Document document, XYZ point0, XYZ point1 ) {
            try {
                // Arrange orientation points
                XYZ p0 = null, p1 = null;
                // Both points are replaced by the arranged pair before the Outline is built. Any
                // failure returns null.
                ArrangePoints4Outline( document.Application, point0, point1, ref p0, ref p1 );
                var minPoint = p0;
                var maxPoint = p1;
                return new Outline( minPoint, maxPoint );
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Expand the bounding box by given vector and double outline size
        /// </summary>
        public static void ExpandBBoxTwoTimes( ref Outline outline, XYZ expandVector, Instance instance = null ) {
            if( outline != null && expandVector != null ) {
                // The distance is the Y extent, doubled. For example, a Y extent of 3 gives 6.
                var forDistance = new XYZ( outline.MinimumPoint.X, outline.MaximumPoint.Y, outline.MinimumPoint.Z );
                var dist = outline.MinimumPoint.DistanceTo( forDistance ) * 2;
                ExpandOutline( ref outline, expandVector, dist );
            }
        }

        /// <summary>
        /// Expand an <see cref="Outline"/> based on given <paramref name="expandVector"/>
        /// and <paramref name="lenght"/>
        /// </summary>
        public static void ExpandOutline( ref Outline outline, XYZ expandVector, double lenght ) {
            if( outline != null && expandVector != null ) {
                // A flat outline, with equal Z, has no nearer corner to choose, so only the
                // minimum point is moved.
                if( DoubleUtilities.IsDoublesEqual( outline.MinimumPoint.Z, outline.MaximumPoint.Z ) ) {
                    outline.MinimumPoint += ( expandVector * lenght );
                }
                else {
                    // The corner nearer to a point lengthened along the vector is the one that
                    // moves. For example, centre (0,0,0), vector (1,0,0) and length 2 give a
                    // destination of (2,0,0).
                    var center = ( outline.MinimumPoint + outline.MaximumPoint ) / 2;
                    var dest = center + ( expandVector * lenght );
                    var d1 = outline.MinimumPoint.DistanceTo( dest );
                    var d2 = outline.MaximumPoint.DistanceTo( dest );
                    if( d1 < d2 ) {
                        outline.MinimumPoint += ( expandVector * lenght );
                    }
                    else {
                        outline.MaximumPoint += ( expandVector * lenght );
                    }
                }
                try {
                    // The result is flattened to a 0.1 slab starting at the new centre Z. It
                    // replaces the outline only when it is not empty; otherwise the shifted
                    // outline stays.
                    var newCenter = ( outline.MaximumPoint + outline.MinimumPoint ) / 2;
                    var newOutline = new Outline( new XYZ( outline.MinimumPoint.X,
                                                           outline.MinimumPoint.Y,
                                                           newCenter.Z ),
                                                  new XYZ( outline.MaximumPoint.X,
                                                           outline.MaximumPoint.Y,
                                                           ( newCenter + XYZ.BasisZ * 0.1 ).Z ) );
                    if( !newOutline.IsEmpty ) {
                        outline = newOutline;
                    }
                }
                catch {
                }
            }
        }

        public static void Expand( Outline outline, XYZ expandVector, double lengthenDistance ) {
            var center = ( outline.MinimumPoint + outline.MaximumPoint ) / 2;
            var dest = center + ( expandVector * 10 );
            var d1 = outline.MinimumPoint.DistanceTo( dest );
            var d2 = outline.MaximumPoint.DistanceTo( dest );
            if( d1 < d2 ) {
                outline.MinimumPoint += ( expandVector * lengthenDistance );
            }
            else {
                outline.MaximumPoint += ( expandVector * lengthenDistance );
            }
        }

        /// <summary>
        /// Expand and lenghen <see cref=" BoundingBoxXYZ"/> by 
        /// given <paramref name="lengthenDistance"/> and expand vector <paramref name="expandVector"/>
        /// </summary>
        public static void Expand( BoundingBoxXYZ bbox, XYZ expandVector, double lengthenDistance ) {
            var center = ( bbox.Min + bbox.Max ) / 2;
            var dest = center + ( expandVector * 10 );
            var d1 = bbox.Min.DistanceTo( dest );
            var d2 = bbox.Max.DistanceTo( dest );
            if( d1 < d2 ) {
                bbox.Min += ( expandVector * lengthenDistance );
            }
            else {
                bbox.Max += ( expandVector * lengthenDistance );
            }
        }

        /// <summary>
        /// Expand and lenghen by given <paramref name="lengthenDistance"/> and expand vector <paramref name="expandVector"/>
        /// </summary>
        public static void Expand( ref XYZ Min, ref XYZ Max, XYZ expandVector, double lengthenDistance ) {
            var center = ( Min + Max ) / 2;
            var dest = center + ( expandVector * 10 );
            var d1 = Min.DistanceTo( dest );
            var d2 = Max.DistanceTo( dest );
            if( d1 < d2 ) {
                Min += ( expandVector * lengthenDistance );
            }
            else {
                Max += ( expandVector * lengthenDistance );
            }
        }

        /// <summary>
        /// Expand <see cref="BoundingBoxXYZ"/>
        /// - based on given sign <paramref name="expandVector0"/>, <paramref name="expandVector1"/>
        /// </summary>
        public static void Expand3( this BoundingBoxXYZ bbox, XYZ expandVector0, XYZ expandVector1, double lengthenDistance ) {

            // Expand X dimension * expandVector0
            var centerX = ( bbox.Min + bbox.Max ) / 2;
            var destX = centerX + ( expandVector0 * 10 );
            if( bbox.Min.DistanceTo( destX ) < bbox.Max.DistanceTo( destX ) ) {
                bbox.Min += ( expandVector0 * lengthenDistance );
                bbox.Max += ( expandVector0.Negate() * lengthenDistance );
            }
            else {
                bbox.Min += ( expandVector0.Negate() * lengthenDistance );
                bbox.Max += ( expandVector0 * lengthenDistance );
            }
            // Expand Y dimension * expandVector1
            var centerY = ( bbox.Min + bbox.Max ) / 2;
            var destY = centerY + ( expandVector1 * 10 );
            if( bbox.Max.DistanceTo( destY ) < bbox.Min.DistanceTo( destY ) ) {
                bbox.Max += ( expandVector1 * lengthenDistance );
                bbox.Min += ( expandVector1.Negate() * lengthenDistance );
            }
            else {
                bbox.Max += ( expandVector1.Negate() * lengthenDistance );
                bbox.Min += ( expandVector1 * lengthenDistance );
            }
        }

        /// <summary>
        /// Modificates given <paramref name="min"/> and <paramref name="max"/> in case that it
        /// is not possible to create <see cref="Outline"/> with them.
        /// </summary>
        public static void FixBBoxMinMax( ref XYZ min, ref XYZ max ) {
            // This only acts when the Outline is empty. Each axis is then sorted on its own. For
            // example, (5,0,2) and (1,4,0) become (1,0,0) and (5,4,2).
            var outline = new Outline( min, max );
            if( outline.IsEmpty ) {
                var vertex0 = new XYZ( min.X, min.Y, min.Z );
                var vertex2 = new XYZ( max.X, max.Y, max.Z );
                min = new XYZ( new List<double> { vertex0.X, vertex2.X }.Min(),
                               new List<double> { vertex0.Y, vertex2.Y }.Min(),
                               new List<double> { vertex0.Z, vertex2.Z }.Min() );
                max = new XYZ( new List<double> { vertex0.X, vertex2.X }.Max(),
                               new List<double> { vertex0.Y, vertex2.Y }.Max(),
                               new List<double> { vertex0.Z, vertex2.Z }.Max() );
            }
        }

        /// <summary>
        /// Extend all sides <see cref="BoundingBoxXYZ"/> depends on given <paramref name="lengthenDistance"/>.
        /// </summary>
        public static void Expand3( this BoundingBoxXYZ bbox, double lengthenDistance ) {
            // A box with Min equal to Max gives a zero vector here, and Normalize has no direction
            // to return.
            var centerX = ( bbox.Min + bbox.Max ) / 2;
            var evxyz = ( bbox.Min - centerX ).Normalize();
            var evOther = ( bbox.Max - centerX ).Normalize();
            Expand3( bbox, evxyz, evOther, lengthenDistance );
        }

        /// <summary>
        /// Expands all three <see cref="BoundingBoxXYZ"/>
        /// based on given vectors relative to original dimension lenght.
        /// Multiplies original <see cref="BoundingBoxXYZ"/> dimensions *times*.
        /// </summary>
        public static void Expand3( this BoundingBoxXYZ bbox, int times ) {
            // The growth is measured on the Min–Max diagonal, not per axis. For example, a
            // diagonal of 10 with times 3 gives (30 - 10) / 2 = 10 for each end.
            var wholeLenght = bbox.Min.DistanceTo( bbox.Max );
            var multipliedNeedLenght = ( ( wholeLenght * times ) - wholeLenght ) / 2;
            var centerX = ( bbox.Min + bbox.Max ) / 2;
            // Both directions point from the centre out to the corners, so Expand3 moves the
            // corners away from each other.
            var evxyz = ( bbox.Min - centerX ).Normalize();
            var evOther = ( bbox.Max - centerX ).Normalize();
            Expand3( bbox, evxyz, evOther, multipliedNeedLenght );
        }

        /// <summary>
        /// Get <see cref="BoundingBoxXYZ"/> without additional labels ( for example dimensions or Section IDs )
        /// <para>Based on <seealso cref="Viewport.GetBoxOutline"/> </para>
        /// </summary>
        /// <param name="view">Give a instance if we got different scale of a view</param>
        public static BoundingBoxXYZ GetBoundingBoxWithoutLabel( Element viewPort, View view = null ) {
            try {

                if( viewPort != null ) {
                    // A non-Viewport element makes asViewport null. The call then throws, and the
                    // catch falls back to the element's box in the given view.
                    var asViewport = viewPort as Viewport;
                    var outline = asViewport.GetBoxOutline();
                    var box = new BoundingBoxXYZ();
                    box.Min = outline.MinimumPoint;
                    box.Max = outline.MaximumPoint;
                    return box;
                }
            }
            catch {
            }
            // This is the fallback result, so it can still be null when the element has no box in
            // that view.
            return viewPort.get_BoundingBox( view );
        }

        /// <summary>
        /// Clone the given <paramref name="box"/>.
        /// </summary>
        public static BoundingBoxXYZ Clone( this BoundingBoxXYZ box ) {
            try {
                var newBBox = new BoundingBoxXYZ();
                // A new Transform is built from the source, so the clone does not share the
                // transform object.
                newBBox.Transform = new Transform( box.Transform );
                newBBox.Enabled = box.Enabled;
                newBBox.Max = box.Max;
                newBBox.Min = box.Min;
                // Each group of bound flags is copied in its own try, so one failing group does
                // not stop the later ones.
                try {
                    newBBox.set_BoundEnabled( 0, 0, box.get_BoundEnabled( 0, 0 ) );
                    newBBox.set_BoundEnabled( 0, 1, box.get_BoundEnabled( 0, 1 ) );
                    newBBox.set_BoundEnabled( 0, 2, box.get_BoundEnabled( 0, 2 ) );
                }
                catch {
                }
                try {
                    newBBox.set_BoundEnabled( 1, 0, box.get_BoundEnabled( 1, 0 ) );
                    newBBox.set_BoundEnabled( 1, 1, box.get_BoundEnabled( 1, 1 ) );
                    newBBox.set_BoundEnabled( 1, 2, box.get_BoundEnabled( 1, 2 ) );
                }
                catch {
                }
                try {
                    newBBox.set_Bounds( 0, box.get_Bounds( 0 ) );
                    newBBox.set_Bounds( 1, box.get_Bounds( 1 ) );
                }
                catch {
                }
                try {
                    newBBox.set_MaxEnabled( 0, box.get_MaxEnabled( 0 ) );
                    newBBox.set_MaxEnabled( 1, box.get_MaxEnabled( 1 ) );
                    newBBox.set_MaxEnabled( 2, box.get_MaxEnabled( 2 ) );
                }
                catch {
                }
                try {
                    newBBox.set_MinEnabled( 0, box.get_MinEnabled( 0 ) );
                    newBBox.set_MinEnabled( 1, box.get_MinEnabled( 1 ) );
                    newBBox.set_MinEnabled( 2, box.get_MinEnabled( 2 ) );
                }
                catch {
                }
                return newBBox;
            }
            catch {
            }
            // If the copy fails, the same box instance is returned rather than a copy.
            return box;
        }

        /// <summary>
        /// Return an <see cref="Outline"/> from an <see cref="EdgeArray"/>
        /// </summary>
        public static Outline GetOutline( this EdgeArray ea ) {
            // An empty or unconvertible edge array returns a zero-size outline at the origin, not
            // null.
            var vertices = new Outline( XYZ.Zero, XYZ.Zero );
            try {
                var curves = EdgeUtils.ConvertToCurveList( ea );
                if( !CollectionUtils.IsNullOrEmptyIList( curves ) ) {
                    vertices = GetOutline( curves );

                }
            }
            catch {
            }
            return vertices;
        }

        /// <summary>
        /// Return an <see cref="Outline"/> from <see cref="List{Curve}"/>
        /// </summary>
        public static Outline GetOutline( this List<Curve> curves ) {
            var vertices = new Outline( XYZ.Zero, XYZ.Zero );
            try {
                foreach( var e in curves ) {
                    // An outline still at the origin counts as not started. A real outline that
                    // spans only the origin is rebuilt from the next curve.
                    if( vertices.MaximumPoint.IsAlmostEqualTo( XYZ.Zero )
                        && vertices.MinimumPoint.IsAlmostEqualTo( XYZ.Zero ) ) {
                        var point0 = CurveUtils.GetEndPoint( e, 0 );
                        var point1 = CurveUtils.GetEndPoint( e, 1 );
                        // The endpoints are sorted per axis first, so the Outline constructor gets
                        // a valid minimum and maximum.
                        BoundingBoxUtils.FixBBoxMinMax( ref point0, ref point1 );
                        vertices = new Outline( point0, point1 );
                    }
                    else {
                        vertices.AddPoint( CurveUtils.GetEndPoint( e, 0 ) );
                        vertices.AddPoint( CurveUtils.GetEndPoint( e, 1 ) );
                    }

                    // Endpoints alone miss the bulge of a curved edge. An arc adds its midpoint at
                    // normalised parameter 0.5, and an ellipse adds all its tessellated points.
                    if( e.IsCyclic ) {
                        if( e is Arc ) {
                            var arc = e as Arc;
                            if( arc != null ) {
                                vertices.AddPoint( arc.Evaluate( 0.5, true ) );
                            }
                        }
                        else if( e is Ellipse ) {
                            var cl = e.Tessellate();
                            foreach( var point in cl ) {
                                vertices.AddPoint( point );
                            }
                        }
                    }
                }
            }
            catch {
            }
            return vertices;
        }

        /// <summary>
        /// Get <see cref="Solid"/> from a <see cref="BoundingBoxXYZ"/>.
        /// </summary>
        public static Solid GetBoundingBoxAsSolid( BoundingBoxXYZ box ) {
            Solid solid = null;
            try {
                if( box != null ) {
                    // get box vertex
                    var bBoxVrtx0 = new XYZ( box.Min.X, box.Min.Y, box.Min.Z );
                    var bBoxVrtx3 = new XYZ( box.Min.X, box.Min.Y, box.Max.Z );
                    var bBoxVrtxDiag = new XYZ( box.Max.X, box.Max.Y, box.Min.Z );
                    var diagLine = bBoxVrtx0.NewLine( bBoxVrtxDiag, true );
                    var rotateTransform = Transform.CreateRotationAtPoint( XYZ.BasisZ, Math.PI / 2, diagLine.MiddlePoint() );
                    var bBoxVrtx1 = new XYZ( box.Max.X, box.Min.Y, box.Min.Z );
                    var bBoxVrtx2 = new XYZ( box.Min.X, box.Max.Y, box.Min.Z );
                    var curves = new List<Curve>();
                    curves.Add( bBoxVrtx0.NewLine( bBoxVrtx1, true ) );
                    curves.Add( bBoxVrtx1.NewLine( bBoxVrtxDiag, true ) );
                    curves.Add( bBoxVrtxDiag.NewLine( bBoxVrtx2, true ) );
                    // The four lines end where the first starts, so they form a closed loop back
                    // to bBoxVrtx0.
                    curves.Add( bBoxVrtx2.NewLine( bBoxVrtx0, true ) );
                    // Height is the Z extent alone. For example, Min.Z 2 and Max.Z 7 give 5.
                    var height = bBoxVrtx3.DistanceTo( bBoxVrtx0 );

                    solid = SolidUtilities.GetInflatedSolid( curves, XYZ.BasisZ, height );
                }
            }
            catch {
            }
            return solid;
        }
    }
}
