/*
 * Computes the oriented section box (a BoundingBoxXYZ with its own Transform) that frames a detail
 * view around a framing host or assembly element. GetViewSectionBoxSmartViews and the two
 * GetViewSectionBox overloads each follow the same steps. They build a transform from the
 * element's frame vectors and flip it if the config asks. GetNeededViewDirections then turns it to
 * the requested side, and GetViewSectionTransform converts it into section axes. A
 * GetGabaritsOfElement variant measures length, height, thickness and origin. Finally symmetric
 * bounds with a one-unit margin are set, and the Modify* helpers reshape them per view type. Floor
 * and roof handling is steered by the shared GLOBAL_STATE.FRAME_HOST_TYPE, which the smart-view
 * method sets from the host and resets to WallFrame when it finishes, while the other entry points
 * read it as left by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CompoundStructureExtensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.GenericUtils;
using BelveTra.BimCore;
using BelveTra.Geometry;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// Stateless static helpers. The only shared state they touch is GLOBAL_STATE.FRAME_HOST_TYPE,
    /// which several measuring methods read, so its value at call time changes their results.
    /// </summary>
    public static class DetailViewSectionBoxCalculator
    {
        /// <summary>
        /// Builds the section box for one smart-view item. The first host in lFrameHost supplies
        /// the document and, for ordinary views, the orientation and the element to measure. For
        /// stack views, stackViewFv orients the box and the extents cover every host in the list.
        /// gabarits receives the measured extents. Any exception leaves gabarits null and returns
        /// null.
        /// </summary>
        public static BoundingBoxXYZ GetViewSectionBoxSmartViews(SmartViewConfig viewConfig,
            SmartViewConfigItem itemConfig, List<FramingHost> lFrameHost, out ElementInDetailViewGabarits gabarits,
            bool updateOperation = false, bool useForStackElementViews = false, FramingHost stackViewFv = null)
        {
            try
            {
                // Starts from WallFrame so that a value left by another caller does not leak in.
                // The checks below raise it to FloorFrame or RoofFrame for the current host.
                GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.WallFrame;
                // With an empty list lastFh is null, so the next line throws; the outer catch then
                // makes the method return null.
                FramingHost lastFh = lFrameHost.FirstOrDefault();
                // The document is taken from the first host before lastFh may be replaced by
                // stackViewFv below.
                Document doc = lastFh.Document;

                if (useForStackElementViews)
                {
                    lastFh  = stackViewFv;
                }

                // A new box starts with its own transform. The local copy is given the section
                // bases and the element origin, then assigned back.
                BoundingBoxXYZ viewSectionBoundingBox = new BoundingBoxXYZ();
                var transform = viewSectionBoundingBox.Transform;
                // Floors switch the shared state to FloorFrame. FootPrintRoof and Ceiling hosts
                // switch it to RoofFrame just below, and the later IsFloorRoof checks in this
                // class depend on that.
                if (lastFh.DirectFrameHost is Floor)
                {
                    GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.FloorFrame;
                }

                if (lastFh.DirectFrameHost is FootPrintRoof || lastFh.DirectFrameHost is Ceiling)
                {
                    GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.RoofFrame;
                }

                var assemblyFv = lastFh.Fv;
                var mainViewTransform = assemblyFv.ToTransform();
                // When the config reverses front and back for this host, the flipped front-view
                // transform is used instead. Every later direction is then derived from the
                // flipped one.
                if (viewConfig.GetReverseFrontBackViews(lastFh))
                {
                    mainViewTransform = assemblyFv.ToFlipedFrontViewTransform();
                }

                FrameVectorBase fvfloor = null;
                // Only floor and roof hosts get wall-like frame vectors. These feed
                // GetThicknesOffView, so that a slab is treated as a wall standing up when the
                // view depth is picked.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    fvfloor = DetailViewSectionBoxCalculator.GetFloorRoofVectorsAsWall(mainViewTransform);
                }

                mainViewTransform = GetNeededViewDirections(mainViewTransform, itemConfig);
                var newSectionTransform = GetViewSectionTransform(mainViewTransform, itemConfig.AssemblieViewType);
                // Wall hosts fall back to their own frame vectors for the depth choice below.
                fvfloor = fvfloor ?? assemblyFv;

                // For stack views, all hosts in the list are measured together, oriented by
                // stackViewFv (or by lastFh when it is null). Otherwise only the direct frame host
                // is measured.
                var assemblyGabaritsOfElement =
                    useForStackElementViews
                        ? DetailViewSectionBoxCalculator.GetGabaritsOfElementSmartViews(lFrameHost, doc,
                            (stackViewFv ?? lastFh))
                        : DetailViewSectionBoxCalculator.GetGabaritsOfElementSmartViews(lastFh.DirectFrameHost,
                            lastFh);
                
                // Measuring returns null on failure. The world-aligned model bounding box then
                // stands in: its centre becomes the origin, and its Y, X and Z spans become
                // thickness, length and height. For example, min (0,0,0) and max (10,0.5,8) give
                // origin (5,0.25,4), thickness 0.5, length 10 and height 8.
                if (assemblyGabaritsOfElement == null)
                {
                    var bbox = lastFh.DirectFrameHost.get_BoundingBox(null);
                    assemblyGabaritsOfElement = new ElementInDetailViewGabarits();
                    assemblyGabaritsOfElement.Origin = (bbox.Min + bbox.Max) / 2;
                    assemblyGabaritsOfElement.Thickness = bbox.Max.Y - bbox.Min.Y;
                    assemblyGabaritsOfElement.Length = bbox.Max.X - bbox.Min.X;
                    assemblyGabaritsOfElement.Height = bbox.Max.Z - bbox.Min.Z;
                }

                gabarits = assemblyGabaritsOfElement;
                // For stack views, the measured thickness is kept here before the next statement
                // replaces Thickness with a half-depth along the view.
                var thicknes = 0d;
                if (useForStackElementViews)
                {
                    thicknes = assemblyGabaritsOfElement.Thickness;
                }

                // Thickness becomes half of whichever extent lies along the section's viewing axis
                // (BasisZ); see GetThicknesOffView. Because IsFloorLike returns false, the floor
                // flag here equals GLOBAL_STATE.IsFloorRoof().
                assemblyGabaritsOfElement.Thickness = GetThicknesOffView(newSectionTransform.BasisZ,
                    assemblyGabaritsOfElement.Thickness, assemblyGabaritsOfElement.Length,
                    assemblyGabaritsOfElement.Height, fvfloor,
                    IsFloorLike(assemblyFv.Normal) || GLOBAL_STATE.IsFloorRoof());
                transform.Origin = assemblyGabaritsOfElement.Origin;
                // The transform is assigned before and after its bases are set. If any of these
                // steps throws, the exception is ignored and the box keeps whatever transform it
                // had reached.
                try
                {
                    viewSectionBoundingBox.Transform = transform;
                    transform.set_Basis(0, newSectionTransform.BasisX);
                    transform.set_Basis(1, newSectionTransform.BasisY);
                    transform.set_Basis(2, newSectionTransform.BasisZ);
                    viewSectionBoundingBox.Transform = transform;
                }
                catch (System.Exception)
                {
                }

                viewSectionBoundingBox.Enabled = true;

                // Each offset adds one model unit of clearance around the element on each side.
                var heightOffset = 1;
                var lengthOffset = 1;
                var thicknesOffset = 1;

                // Depth bounds along the box Z axis: half-depth plus one unit on each side. For
                // example, a half-depth of 0.25 gives +1.25 and -1.25, unless the view type then
                // sets the minimum to 0.
                var thicknes1 = assemblyGabaritsOfElement.Thickness + thicknesOffset;
                var thicknesMin = -thicknes1;
                ModifyThicknessIfByViewType(itemConfig.AssemblieViewType, ref thicknesMin, ref thicknes1);
                // Ordinary views take the parent host's own thickness. This value later limits the
                // height or length for top- or left-based views.
                if (!useForStackElementViews)
                {
                    thicknes = lastFh.ParentHost.GetThickness();
                }

                // Second try when no thickness is known and the host is not a Truss: re-measure
                // the direct host, and adopt those extents only if they give a nonzero thickness.
                // The box origin is already fixed above, so the new origin does not move it.
                if (thicknes == 0d && !(lastFh.DirectFrameHost is Truss))
                {
                    var elementGabarits = GetGabaritsOfElementSmartViews(lastFh.DirectFrameHost, lastFh);
                    if (elementGabarits.Thickness != 0d)
                    {
                        assemblyGabaritsOfElement = elementGabarits;
                        thicknes = assemblyGabaritsOfElement.Thickness;
                    }
                }

                // Last resort: use the length as thickness. If the stored thickness is also zero,
                // the depth bounds are rebuilt from half the length, overriding any zero minimum
                // set by the view type. For example, Length 12 gives +7 and -7.
                if (thicknes == 0d && !(lastFh.DirectFrameHost is Truss))
                {
                    thicknes = assemblyGabaritsOfElement.Length;
                    if (assemblyGabaritsOfElement.Thickness == 0d)
                    {
                        assemblyGabaritsOfElement.Thickness = thicknes;
                        thicknes1 = assemblyGabaritsOfElement.Thickness / 2 + thicknesOffset;
                        thicknesMin = -thicknes1;
                    }
                }

                // For floors, roofs and ceilings, 3D views take the depth from half the measured
                // RealThickness. Other views swap values: Height becomes RealThickness, and
                // thicknes takes the former height. For example, Height 20 and RealThickness 1
                // give Height 1 and thicknes 20.
                if (GLOBAL_STATE.IsFloorRoof() || lastFh.DirectFrameHost is Ceiling)
                {
                    if (itemConfig.AssemblieViewType == RevitAssemblyViewType.TreeDOrtho)
                    {
                        thicknes1 = assemblyGabaritsOfElement.RealThickness / 2 + thicknesOffset;
                        thicknesMin = -thicknes1;
                    }
                    else
                    {
                        thicknes = assemblyGabaritsOfElement.RealThickness;
                        var tempHeight = thicknes;
                        thicknes = assemblyGabaritsOfElement.Height;
                        assemblyGabaritsOfElement.Height = tempHeight;
                    }
                }

                // heightMax holds the positive bound and heightMin the negative one. The same
                // applies to lengthMax and lengthMin. Example: Height 6 gives +4 and -4.
                var heightMax = assemblyGabaritsOfElement.Height / 2 + heightOffset;
                var heightMin = -heightMax;
                // For top-based views this replaces the height bound with half of thicknes plus
                // the offset. For left-based views the length bound below is replaced the same
                // way.
                ModifyHeightByViewType(itemConfig.AssemblieViewType, ref heightMin, ref heightMax, thicknes,
                    heightOffset);
                var lengthMax = assemblyGabaritsOfElement.Length / 2 + lengthOffset;
                var lengthMin = -lengthMax;
                ModifyLengthByViewType(itemConfig.AssemblieViewType, ref lengthMin, ref lengthMax, thicknes,
                    lengthOffset);
                // The section transform's X, Y and Z axes carry length, height and depth. Only
                // wall-like hosts in a 3D ortho view put depth on Y and height on Z instead.
                if ((lastFh.DirectFrameHost is Floor || lastFh.DirectFrameHost is FootPrintRoof ||
                     lastFh.DirectFrameHost is Ceiling) ||
                    itemConfig.AssemblieViewType != RevitAssemblyViewType.TreeDOrtho)
                {

                    viewSectionBoundingBox.Max = new XYZ(lengthMax, heightMax, thicknes1);
                    viewSectionBoundingBox.Min = new XYZ(lengthMin, heightMin, thicknesMin);
                }
                else
                {
                    viewSectionBoundingBox.Max = new XYZ(lengthMax, thicknes1, heightMax);
                    viewSectionBoundingBox.Min = new XYZ(lengthMin, thicknesMin, heightMin);
                }

                // Floors in top or bottom elevations rebuild the height from the stored Height,
                // discarding any change made by ModifyHeightByViewType. Height goes on Z and depth
                // on Y.
                if (lastFh.DirectFrameHost is Floor)
                {
                    if (itemConfig.AssemblieViewType == RevitAssemblyViewType.ElevationTop ||
                        itemConfig.AssemblieViewType == RevitAssemblyViewType.ElevationBottom)
                    {
                        heightMax = assemblyGabaritsOfElement.Height / 2 + heightOffset;
                        heightMin = -heightMax;
                        viewSectionBoundingBox.Max = new XYZ(lengthMax, thicknes1, heightMax);
                        viewSectionBoundingBox.Min = new XYZ(lengthMin, thicknesMin, heightMin);
                    }
                }

                // Update runs on non-3D views of non-floor hosts rebuild the box with one corner
                // at the transform origin. For example, lengthMax 6, heightMax 4 and thicknesMin
                // -1.25 give Max (12,8,0) and Min (0,0,-2.5). When thicknesMin is 0, Min falls
                // back to -thicknes1 on Z.
                if (updateOperation && itemConfig.AssemblieViewType != RevitAssemblyViewType.TreeDOrtho &&
                    !(lastFh.DirectFrameHost is Floor))
                {
                    // Roofs and ceilings swap the height and depth bounds first, so the doubled Y
                    // span comes from the depth values.
                    if (lastFh.DirectFrameHost is FootPrintRoof || lastFh.DirectFrameHost is Ceiling)
                    {
                        SwapUtills.Swap(ref heightMax, ref thicknes1);
                        SwapUtills.Swap(ref heightMin, ref thicknesMin);
                    }

                    viewSectionBoundingBox.Max = new XYZ((lengthMax * 2), heightMax * 2, 0);
                    if (!DoubleUtilities.IsDoublesEqual(thicknesMin, 0))
                    {
                        viewSectionBoundingBox.Min = new XYZ(0, 0, thicknesMin * 2);
                    }
                    else
                    {
                        viewSectionBoundingBox.Min = new XYZ(0, 0, -thicknes1);
                    }

                    // Transform is read from the box as a copy, shifted here and then assigned
                    // back to the box.
                    var shiftedTransform = viewSectionBoundingBox.Transform;
                    shiftedTransform.Origin -= assemblyFv.BottomToTop *
                                                               assemblyGabaritsOfElement.Height /
                                                               2; //add or subtract if peak direction is oposite
                    // For example, heightMax 4 moves the origin 2 units along the normal, and
                    // lengthMax 6 moves it 3 units against LeftToRight.
                    shiftedTransform.Origin += assemblyFv.Normal * heightMax / 2;
                    shiftedTransform.Origin += assemblyFv.LeftToRight.Negate() * lengthMax / 2;
                    viewSectionBoundingBox.Transform = shiftedTransform;
                }

                // 3D ortho views keep their box as computed. Other views have crop settings copied
                // by the updater from the host and item config, together with this box.
                if (itemConfig.AssemblieViewType != RevitAssemblyViewType.TreeDOrtho)
                {
                    DetailViewMakeshiftAssemblyUpdater.CopyCropSettingsFrom(
                        lastFh,
                        itemConfig, viewSectionBoundingBox);
                }

                return viewSectionBoundingBox;
            }
            catch
            {
            }
            finally
            {
                // This runs on success too, so callers always see WallFrame afterwards. The
                // helpers called above saw the host-specific value.
                GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.WallFrame;
            }

            // Reached only after an exception has been caught.
            gabarits = null;
            return null;
        }

        /// <summary>
        /// Section box for one framing host and a generic view config. Unlike the smart-view
        /// method, this does not set GLOBAL_STATE, so floor and roof handling follows whatever the
        /// caller left there. Returns null on any exception.
        /// </summary>
        public static BoundingBoxXYZ GetViewSectionBox(IViewConfig assemblyConfig,
            IViewConfigItem itemConfig, FramingHost frameHost, bool updateOperation = false)
        {
            try
            {

                var fv = frameHost.Fv;
                var mainViewTransform = fv.ToTransform();
                if (assemblyConfig.GetReverseFrontBackViews(frameHost))
                {
                    mainViewTransform = fv.ToFlipedFrontViewTransform();
                }

                FrameVectorBase fvfloor = null;
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    fvfloor = GetFloorRoofVectorsAsWall(mainViewTransform);
                }

                mainViewTransform = GetNeededViewDirections(mainViewTransform, itemConfig);
                var newSectionTransform = GetViewSectionTransform(mainViewTransform, itemConfig.AssemblieViewType);

                // The returned Thickness is already half the extent along the section's viewing
                // axis, so adding the offset gives the depth bound directly.
                var assemblyGabaritsOfElement = GetGabaritsOfElement(frameHost, fv, fvfloor, newSectionTransform);

                // The origin goes onto the section transform itself, which is assigned to the box
                // only after Max and Min are set.
                newSectionTransform.Origin = assemblyGabaritsOfElement.Origin;
                var viewSectionBoundingBox = new BoundingBoxXYZ();

                viewSectionBoundingBox.Enabled = true;

                var heightOffset = 1;
                var lengthOffset = 1;
                var thicknesOffset = 1;

                var thicknes = assemblyGabaritsOfElement.Thickness + thicknesOffset;
                var thicknesMin = -thicknes;

                ModifyThicknessIfByViewType(itemConfig.AssemblieViewType, ref thicknesMin, ref thicknes);
                // Parent host thickness feeds the top- and left-based adjustments. For floor and
                // roof state it is replaced by the former height in the swap below.
                var thicknesmain = frameHost.ParentHost.GetThickness();
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    thicknesmain = assemblyGabaritsOfElement.RealThickness;
                    var tempHeight = thicknesmain;
                    thicknesmain = assemblyGabaritsOfElement.Height;
                    assemblyGabaritsOfElement.Height = tempHeight;
                }

                var heightMax = assemblyGabaritsOfElement.Height / 2 + heightOffset;
                var heightMin = -heightMax;
                ModifyHeightByViewType(itemConfig.AssemblieViewType, ref heightMin, ref heightMax, thicknesmain,
                    heightOffset);
                var lengthMax = assemblyGabaritsOfElement.Length / 2 + lengthOffset;
                var lengthMin = -lengthMax;
                ModifyLengthByViewType(itemConfig.AssemblieViewType, ref lengthMin, ref lengthMax, thicknesmain,
                    lengthOffset);
                viewSectionBoundingBox.Max = new XYZ(lengthMax, heightMax, thicknes);
                viewSectionBoundingBox.Min = new XYZ(lengthMin, heightMin, thicknesMin);
                viewSectionBoundingBox.Transform = newSectionTransform;
                // The update rebuilds the box from the origin corner, as in the smart-view method.
                // Both branches set the same Max; they differ only in Min on Z, which doubles
                // thicknesMin or uses -thicknes when the view type zeroed the minimum.
                if (updateOperation)
                {
                    if (!DoubleUtilities.IsDoublesEqual(thicknesMin, 0))
                    {
                        viewSectionBoundingBox.Max = new XYZ((lengthMax * 2), heightMax * 2, 0);
                        viewSectionBoundingBox.Min = new XYZ(0, 0, thicknesMin * 2);
                    }
                    else
                    {
                        viewSectionBoundingBox.Max = new XYZ((lengthMax * 2), heightMax * 2, 0);
                        viewSectionBoundingBox.Min = new XYZ(0, 0, -thicknes);
                    }

                    // The shifted origin is applied to newSectionTransform and assigned again, so
                    // that the box takes the moved origin.
                    newSectionTransform.Origin -=
                        fv.BottomToTop * assemblyGabaritsOfElement.Height / 2; //add or substract if peak direction is oposite
                    newSectionTransform.Origin += fv.Normal * heightMax / 2;
                    newSectionTransform.Origin += fv.LeftToRight.Negate() * lengthMax / 2;
                    viewSectionBoundingBox.Transform = newSectionTransform;
                }

                return viewSectionBoundingBox;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Section box for an assembly whose main element and frame vectors are given directly.
        /// GLOBAL_STATE is not read here, though the measuring helper it calls reads it. Returns
        /// null on any exception.
        /// </summary>
        public static BoundingBoxXYZ GetViewSectionBox(AssemblyViewConfig assemblyConfig,
            AssemblyViewConfigItem itemConfig, Element mainElementOfAssembly, FrameVectorBase fv,
            bool updateOperation = false)
        {
            try
            {

                var mainViewTransform = fv.ToTransform();
                if (assemblyConfig.GetReverseFrontBackViews(mainElementOfAssembly))
                {
                    mainViewTransform = fv.ToFlipedFrontViewTransform();
                }

                FrameVectorBase fvfloor = null;
                // Here the wall-like frame vectors are derived for every element, not only for
                // floor and roof state. That helper also rewrites the bases of the transform
                // passed in.
                fvfloor = DetailViewSectionBoxCalculator.GetFloorRoofVectorsAsWall(mainViewTransform);
                mainViewTransform = GetNeededViewDirections(mainViewTransform, itemConfig);
                var newSectionTransform = GetViewSectionTransform(mainViewTransform, itemConfig.AssemblieViewType);

                var assemblyGabaritsOfElement =
                    GetGabaritsOfElement(mainElementOfAssembly, fv, fvfloor, newSectionTransform);

                newSectionTransform.Origin = assemblyGabaritsOfElement.Origin;
                var viewSectionBoundingBox = new BoundingBoxXYZ();
                viewSectionBoundingBox.Enabled = true;

                var heightOffset = 1;
                var lengthOffset = 1;
                var thicknesOffset = 1;

                var thicknes = assemblyGabaritsOfElement.Thickness + thicknesOffset;
                var thicknesMin = -thicknes;
                ModifyThicknessIfByViewType(itemConfig.AssemblieViewType, ref thicknesMin, ref thicknes);
                // Depth-dependent adjustments start from the measured thickness before it was
                // reduced to the view's half-depth.
                var thicknesmain = assemblyGabaritsOfElement.RealThickness;

                if (IsFloorLike(fv.Normal))
                {
                    thicknesmain = assemblyGabaritsOfElement.RealThickness;
                    var tempHeight = thicknesmain;
                    thicknesmain = assemblyGabaritsOfElement.Height;
                    assemblyGabaritsOfElement.Height = tempHeight;
                }

                var heightMax = assemblyGabaritsOfElement.Height / 2 + heightOffset;
                var heightMin = -heightMax;
                ModifyHeightByViewType(itemConfig.AssemblieViewType, ref heightMin, ref heightMax, thicknesmain,
                    heightOffset);
                var lengthMax = assemblyGabaritsOfElement.Length / 2 + lengthOffset;
                var lengthMin = -lengthMax;
                ModifyLengthByViewType(itemConfig.AssemblieViewType, ref lengthMin, ref lengthMax, thicknesmain,
                    lengthOffset);

                viewSectionBoundingBox.Max = new XYZ(lengthMax, heightMax, thicknes);
                viewSectionBoundingBox.Min = new XYZ(lengthMin, heightMin, thicknesMin);
                viewSectionBoundingBox.Transform = newSectionTransform;

                if (updateOperation)
                {
                    if (!DoubleUtilities.IsDoublesEqual(thicknesMin, 0))
                    {
                        viewSectionBoundingBox.Max = new XYZ(lengthMax * 2, heightMax * 2, 0);
                        viewSectionBoundingBox.Min = new XYZ(0, 0, thicknesMin * 2);
                    }
                    else
                    {
                        viewSectionBoundingBox.Max = new XYZ((lengthMax * 2), heightMax * 2, 0);
                        viewSectionBoundingBox.Min = new XYZ(0, 0, -thicknes);
                    }

                    newSectionTransform.Origin -=
                        fv.BottomToTop * assemblyGabaritsOfElement.Height / 2; //add or subtract if peak direction is oposite
                    newSectionTransform.Origin += fv.Normal * heightMax / 2;
                    newSectionTransform.Origin += fv.LeftToRight.Negate() * lengthMax / 2;
                    viewSectionBoundingBox.Transform = newSectionTransform;
                }

                return viewSectionBoundingBox;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Re-expresses a floor or roof transform as if the element stood as a wall. All three
        /// bases are rotated by the inverse of FloorUtils' wall-position transform, built from
        /// BasisY and BasisX, and then read back as LeftToRight, BottomToTop and Normal. set_Basis
        /// is called on the transform passed in, so the caller's transform is changed as well.
        /// </summary>
        public static FrameVectorBase GetFloorRoofVectorsAsWall(Transform fvTransform)
        {
            var fvfloor = new FrameVectorBase();
            var fromWallTransform = FloorUtils.GetTransformToWallPossiton(fvTransform.BasisY, fvTransform.BasisX).Inverse;
            fvTransform.set_Basis(0, fromWallTransform.OfVector(fvTransform.get_Basis(0)));
            fvTransform.set_Basis(1, fromWallTransform.OfVector(fvTransform.get_Basis(1)));
            fvTransform.set_Basis(2, fromWallTransform.OfVector(fvTransform.get_Basis(2)));
            fvfloor = new FrameVectorBase();
            fvfloor.LeftToRight = fvTransform.BasisX;
            fvfloor.BottomToTop = fvTransform.BasisY;
            fvfloor.Normal = fvTransform.BasisZ;
            return fvfloor;
        }

        /// <summary>
        /// Trims the host location line to the part's extent. The part's two farthest points along
        /// lengthVector are projected onto the unbounded host line, and a bound line is built
        /// between them. For example, a host line from x=0 to x=10 and a part spanning x=2 to x=5
        /// give a line from 2 to 5. If either point is missing, the host line is returned
        /// unchanged.
        /// </summary>
        private static Curve GetPartLocationLineClippedToPartDimensions(Part part, Curve partHostLocLine,
            XYZ lengthVector)
        {
            XYZ a, b;
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part,
                lengthVector, out a, out b);
            if (a != null && b != null)
            {
                a = ProjectionUtils.GetPointProjected(CurveUtils.MakeUnbound(partHostLocLine), a);
                b = ProjectionUtils.GetPointProjected(CurveUtils.MakeUnbound(partHostLocLine), b);
                return LineUtils.NewLineBound(a, b);
            }

            return partHostLocLine;
        }

        /// <summary>
        /// Measures a framing host for GetViewSectionBox. Wall parents are measured from the wall's
        /// location line and vertical span. Other hosts are measured along horizontal projections
        /// of the frame vectors, with thickness taken vertically. In both cases Thickness ends as
        /// the half-depth along t.BasisZ.
        /// </summary>
        public static ElementInDetailViewGabarits GetGabaritsOfElement(FramingHost framingHost, FrameVectorBase fv,
            FrameVectorBase fvfloor, Transform t)
        {
            //fvfloor will be for floor  
            var assemblyGabaritsOfElement = new ElementInDetailViewGabarits();
            if (framingHost.ParentHost is Wall) //use eighter last framing host direct, or parent host
            {
                // The extreme points along world Z give the vertical span. lineStart is used below
                // to set the level of the origin.
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(framingHost.DirectFrameHost,
                    XYZ.BasisZ, out var lineStart, out var lineEnd);
                Curve partHostLocLine = LocationUtils.GetLocationCurveCurve(framingHost.ParentHost);
                // Parts cover only a piece of the wall, so the location line is clipped to the
                // part before its length and midpoint are taken.
                if (framingHost.DirectFrameHost is Part)
                {
                    partHostLocLine = GetPartLocationLineClippedToPartDimensions(
                        framingHost.DirectFrameHost as Part, partHostLocLine, fv.LeftToRight);
                }

                var bbox = BoundingBoxUtils.GetBoundingBox(framingHost.DirectFrameHost);
                assemblyGabaritsOfElement.Length = partHostLocLine.ApproximateLength;
                assemblyGabaritsOfElement.Height = bbox.Max.Z - bbox.Min.Z;
                // The bounding box Z span is computed first and passed as the last argument when
                // the distance between the two vertical extremes is taken.
                assemblyGabaritsOfElement.Height =
                    PointUtils.GetDistance(lineStart, lineEnd, XYZ.BasisZ, assemblyGabaritsOfElement.Height);

                var transforMorigin =
                    CurveUtils.GetMiddlePointOfCurve(
                        partHostLocLine);
                assemblyGabaritsOfElement.Origin = transforMorigin + fv.BottomToTop * assemblyGabaritsOfElement.Height / 2;
                // When lineStart exists, the line midpoint is moved onto a line through lineStart
                // (projected into the wall plane) that runs parallel to the location curve. The
                // origin then sits half the height above lineStart's level. For example, lineStart
                // at z=3 with Height 8 puts the origin at z=7 when BottomToTop is world Z.
                if (lineStart != null)
                {
                    var planeParent = PlaneUtils.NewPlane(fv.Normal, transforMorigin);
                    var point = ProjectionUtils.PointProjectionOnPlane(planeParent, lineStart);
                    var lineProf0 = LineUtils.NewLineUnbound(point, partHostLocLine.GetVectorOfCurve());
                    assemblyGabaritsOfElement.Origin = lineProf0.GetPointProjected(transforMorigin) +
                                                       fv.BottomToTop * assemblyGabaritsOfElement.Height / 2;
                }

                var transformAssemblyBaseVector = t.BasisZ;
                // Wall depth uses the parent wall's own thickness and the wall frame vectors, not
                // fvfloor.
                assemblyGabaritsOfElement.Thickness = GetThicknesOffView(transformAssemblyBaseVector,
                    framingHost.ParentHost.GetThickness(), assemblyGabaritsOfElement.Length,
                    assemblyGabaritsOfElement.Height, fv, GLOBAL_STATE.IsFloorRoof());
            }
            else
            {
                // Height and length are measured along the frame vectors flattened onto the
                // horizontal plane and normalized, so a sloped element's in-plan size is used.
                var vectorRelativeWorld = fv.BottomToTop;
                vectorRelativeWorld = ((vectorRelativeWorld).GetXYZWithZ(0)).Normalize();
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(framingHost.DirectFrameHost,
                    vectorRelativeWorld, out var lineStart, out var lineEnd);
                assemblyGabaritsOfElement.Height =
                    PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld, assemblyGabaritsOfElement.Height);


                vectorRelativeWorld = (fv.LeftToRight);
                vectorRelativeWorld = ((vectorRelativeWorld).GetXYZWithZ(0)).Normalize();
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(framingHost.DirectFrameHost,
                    vectorRelativeWorld, out var lineStart1, out var lineEnd1);
                assemblyGabaritsOfElement.Length =
                    PointUtils.GetDistance(lineStart1, lineEnd1, vectorRelativeWorld, assemblyGabaritsOfElement.Length);

                vectorRelativeWorld = fv.Normal;
                // Thickness is measured along world Z. The sign follows whichever side the normal
                // points to.
                if ((vectorRelativeWorld).IsVectorPointingToSide(XYZ.BasisZ))
                {
                    vectorRelativeWorld = XYZ.BasisZ;
                }
                else
                {
                    vectorRelativeWorld = XYZ.BasisZ.Negate();
                }

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(framingHost.DirectFrameHost,
                    vectorRelativeWorld, out var lineStart2, out var lineEnd2);
                assemblyGabaritsOfElement.Thickness = PointUtils.GetDistance(lineStart2, lineEnd2, vectorRelativeWorld, assemblyGabaritsOfElement.Thickness);

                // RealThickness keeps the measured value, because the next statement replaces
                // Thickness with the view half-depth.
                assemblyGabaritsOfElement.RealThickness = assemblyGabaritsOfElement.Thickness;
                var transformAssemblyBaseVector = t.BasisZ;
                assemblyGabaritsOfElement.Thickness = GetThicknesOffView(transformAssemblyBaseVector,
                    assemblyGabaritsOfElement.Thickness, assemblyGabaritsOfElement.Length,
                    assemblyGabaritsOfElement.Height, fvfloor, GLOBAL_STATE.IsFloorRoof());
                assemblyGabaritsOfElement.Origin =
                    BoundingBoxUtils.GetBoundingBoxMidPoint(framingHost.DirectFrameHost);
            }

            return assemblyGabaritsOfElement;
        }

        /// <summary>
        /// Measures an arbitrary element along the given frame vectors: height along BottomToTop,
        /// length along LeftToRight and thickness along Normal. Thickness is measured along world Z
        /// only when the normal counts as floor-like. RealThickness stores the raw thickness before
        /// Thickness becomes the half-depth along t.BasisZ.
        /// </summary>
        public static ElementInDetailViewGabarits GetGabaritsOfElement(Element mainElement,
            FrameVectorBase fv,
            FrameVectorBase fvfloor, Transform t)
        {
            var assemblyGabaritsOfElement = new ElementInDetailViewGabarits();
            XYZ lineStart, lineEnd;
            {
                XYZ vectorRelativeWorld = fv.BottomToTop;
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                    out lineStart,
                    out lineEnd);
                assemblyGabaritsOfElement.Height =
                    PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld, assemblyGabaritsOfElement.Height);
            }
            {
                XYZ vectorRelativeWorld = fv.LeftToRight;

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                    out lineStart, out lineEnd);
                assemblyGabaritsOfElement.Length =
                    PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld, assemblyGabaritsOfElement.Length);
            }
            {
                XYZ vectorRelativeWorld = fv.Normal;

                bool isFloorLike = IsFloorLike(vectorRelativeWorld);
                if (isFloorLike)
                {
                    if ((vectorRelativeWorld).IsVectorPointingToSide(XYZ.BasisZ))
                    {
                        vectorRelativeWorld = XYZ.BasisZ;
                    }
                    else
                    {
                        vectorRelativeWorld = XYZ.BasisZ.Negate();
                    }
                }

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                    out lineStart, out lineEnd);
                assemblyGabaritsOfElement.Thickness = PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld,
                    assemblyGabaritsOfElement.Thickness);
                assemblyGabaritsOfElement.RealThickness = assemblyGabaritsOfElement.Thickness;
                var transformAssemblyBaseVector = t.BasisZ;
                assemblyGabaritsOfElement.Thickness = GetThicknesOffView(transformAssemblyBaseVector,
                    assemblyGabaritsOfElement.Thickness, assemblyGabaritsOfElement.Length,
                    assemblyGabaritsOfElement.Height, fvfloor, isFloorLike);
            }

            //parent host could be unknown
            assemblyGabaritsOfElement.Origin = BoundingBoxUtils.GetBoundingBoxMidPoint(mainElement);
            return assemblyGabaritsOfElement;
        }

        /// <summary>
        /// Measures a group of hosts as one block, using the edges of all of them, oriented by
        /// fhFV. fhFV must be given: with null its dereference throws, and the catch returns null.
        /// Any other failure also returns null.
        /// </summary>
        public static ElementInDetailViewGabarits GetGabaritsOfElementSmartViews(List<FramingHost> fhMainElements,
            Document doc, FramingHost fhFV = null)
        {
            try
            {
                var assemblyGabaritsOfElement = new ElementInDetailViewGabarits();
                var fv = fhFV.Fv;
                // For roofs, the frame is rebuilt from LeftToRight, its cross product with world
                // Z, and world Z itself, so measuring is tied to the vertical.
                if (fhFV.DirectFrameHost.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Roofs)
                {
                    fv = new FrameVectors(
                        FrameVectorBase.Create(fv.LeftToRight.CrossProduct(XYZ.BasisZ), fv.LeftToRight, XYZ.BasisZ));
                }

                XYZ vectorRelativeWorld = XYZ.Zero;
                XYZ pointMin = XYZ.Zero;
                XYZ pointMax = XYZ.Zero;
                vectorRelativeWorld = fv.BottomToTop;

                var edgesOFelements = new List<Curve>();
                foreach (var tempFrmElem in fhMainElements)
                {
                    var tempEdges = new List<Curve>();
                    // Rebar edges are taken for the document's active view. Other elements use
                    // GetEdgesAsCurves(true).
                    if (tempFrmElem.DirectFrameHost is Rebar)
                    {
                        tempEdges = tempFrmElem.DirectFrameHost.GetEdgesAsCurves(tempFrmElem.DirectFrameHost.Document.ActiveView);
                    }
                    else
                    {
                        tempEdges = tempFrmElem.DirectFrameHost.GetEdgesAsCurves(true);
                    }

                    edgesOFelements.AddRange(tempEdges);
                }

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfCurves(doc, edgesOFelements, vectorRelativeWorld,
                    ref pointMin, ref pointMax);
                assemblyGabaritsOfElement.Height =
                    PointUtils.GetDistance(pointMin, pointMax, vectorRelativeWorld, assemblyGabaritsOfElement.Height);

                var lengthPointMin = XYZ.Zero;
                var lengthPointMax = XYZ.Zero;
                var lengthVector = fv.LeftToRight;
                // Under floor and roof state the length is measured along the flattened,
                // normalized LeftToRight.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    lengthVector = (lengthVector).GetXYZWithZ(0).Normalize();
                }

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfCurves(doc, edgesOFelements, lengthVector,
                    ref lengthPointMin, ref lengthPointMax);
                assemblyGabaritsOfElement.Length =
                    PointUtils.GetDistance(lengthPointMin, lengthPointMax, lengthVector, assemblyGabaritsOfElement.Length);


                var thicknessPointMin = XYZ.Zero;
                var thicknessPointMax = XYZ.Zero;
                var normalVector = fv.Normal;

                ElementGeometryBoundaryUtils.GetMostDistantPointsOfCurves(doc, edgesOFelements, normalVector,
                    ref thicknessPointMin, ref thicknessPointMax);
                assemblyGabaritsOfElement.Thickness = PointUtils.GetDistance(thicknessPointMin, thicknessPointMax,
                    normalVector, assemblyGabaritsOfElement.Thickness);

                // Each point is the middle of one extent along its own axis. The origin takes its
                // length coordinate from pointLR, then is moved along the normal to match pointFB
                // and along the height axis to match pointTB.
                var pointLR = lengthPointMin + lengthVector * assemblyGabaritsOfElement.Length / 2;
                var pointFB = thicknessPointMin + normalVector * assemblyGabaritsOfElement.Thickness / 2;
                var pointTB = pointMin + vectorRelativeWorld * assemblyGabaritsOfElement.Height / 2;

                var newOrigin = MovePointOnVectorToOtherPoint(normalVector, pointLR, pointFB);
                newOrigin = MovePointOnVectorToOtherPoint(vectorRelativeWorld, newOrigin, pointTB);
                assemblyGabaritsOfElement.Origin =
                    newOrigin;
                // For roofs, height and thickness are swapped after the origin is fixed, because
                // the roof frame measures the slab across the height axis.
                if (fhFV.DirectFrameHost.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Roofs)
                {
                    var tempThickness = assemblyGabaritsOfElement.Height;
                    assemblyGabaritsOfElement.Height = assemblyGabaritsOfElement.Thickness;
                    assemblyGabaritsOfElement.Thickness = tempThickness;
                }

                // Under floor and roof state, RealThickness copies the final thickness, after any
                // roof swap.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    assemblyGabaritsOfElement.RealThickness = assemblyGabaritsOfElement.Thickness;
                }

                return assemblyGabaritsOfElement;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Moves goodOnA along mainVector by the separation of the two points along that vector, in
        /// the direction of goodOnB. The side is found by probing 100000 units ahead: if goodOnB is
        /// nearer than that to the probe, it lies ahead, so the point moves forward. Example: A
        /// (0,0,0), B (3,5,0) and vector X give distance 3, probe distance 99997 and result
        /// (3,0,0). The probe works only while B is within 100000 units along the vector.
        /// </summary>
        private static XYZ MovePointOnVectorToOtherPoint(XYZ mainVector, XYZ goodOnA, XYZ goodOnB)
        {
            var distancePointAtoB = PointUtils.GetDistance(goodOnA, goodOnB, mainVector, 0);
            var negate = 1;
            var pointAPlus = goodOnA + mainVector * 100000;
            var distBPPlus = PointUtils.GetDistance(pointAPlus, goodOnB, mainVector, 0);
            if (distBPPlus < 100000)
            {
                negate = -1;
            }

            return goodOnA + -negate * mainVector * distancePointAtoB;
        }

        /// <summary>
        /// Measures a single element along the frame vectors of fh. Height, length and thickness
        /// come from extreme points over one shared set of edges. The six extreme points are also
        /// gathered into an axis-aligned min/max pair. How the origin is chosen depends on the
        /// element's category. Any exception returns null.
        /// </summary>
        public static ElementInDetailViewGabarits GetGabaritsOfElementSmartViews(Element mainElement, FramingHost fh)
        {
            try
            {
                var assemblyGabaritsOfElement = new ElementInDetailViewGabarits();
                XYZ lineStart, lineEnd;
                double x, y, z, xmax, ymax, zmax;

                var edgesOFelements = new List<Curve>();
                if (mainElement is Rebar)
                {
                    edgesOFelements = mainElement.GetEdgesAsCurves(mainElement.Document.ActiveView);
                }
                else
                {
                    edgesOFelements = mainElement.GetEdgesAsCurves(true);
                }

                {
                    var vectorRelativeWorld = fh.Fv.BottomToTop;
                    if (GLOBAL_STATE.IsFloorRoof())
                    {
                        vectorRelativeWorld = (vectorRelativeWorld).GetXYZWithZ(0).Normalize();
                    }

                    ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                        out lineStart,
                        out lineEnd, true, edgesOFelements);
                    assemblyGabaritsOfElement.Height =
                        PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld, assemblyGabaritsOfElement.Height);

                    // The running min and max start at lineStart, and every extreme point found
                    // below widens them.
                    x = lineStart.X;
                    y = lineStart.Y;
                    z = lineStart.Z;
                    xmax = lineStart.X;
                    ymax = lineStart.Y;
                    zmax = lineStart.Z;
                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineEnd);
                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineStart);
                }
                {
                    XYZ vectorRelativeWorld = fh.Fv.LeftToRight;
                    if (GLOBAL_STATE.IsFloorRoof())
                    {
                        vectorRelativeWorld = (vectorRelativeWorld).GetXYZWithZ(0).Normalize();
                    }

                    ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                        out lineStart, out lineEnd, true, edgesOFelements);
                    assemblyGabaritsOfElement.Length =
                        PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld, assemblyGabaritsOfElement.Length);

                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineStart);
                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineEnd);
                }
                {
                    XYZ vectorRelativeWorld = fh.Fv.Normal;
                    bool isFloorLike = IsFloorLike(vectorRelativeWorld);
                    // Floor-like normals, FootPrintRoof and Ceiling measure thickness along world
                    // Z, signed by the side the normal points to.
                    if (isFloorLike || mainElement is FootPrintRoof || mainElement is Ceiling)
                    {
                        if ((vectorRelativeWorld).IsVectorPointingToSide(XYZ.BasisZ))
                        {
                            vectorRelativeWorld = XYZ.BasisZ;
                        }
                        else
                        {
                            vectorRelativeWorld = XYZ.BasisZ.Negate();
                        }
                    }

                    ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(mainElement, vectorRelativeWorld,
                        out lineStart, out lineEnd, true, edgesOFelements);
                    assemblyGabaritsOfElement.Thickness = PointUtils.GetDistance(lineStart, lineEnd, vectorRelativeWorld,
                        assemblyGabaritsOfElement.Thickness);

                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineStart);
                    UpdateMinMaxXYZ(ref x, ref y, ref z, ref xmax, ref ymax, ref zmax, lineEnd);


                    // lineStart and lineEnd are reused to hold the min and max corners gathered
                    // from all six extreme points. Only the door case reads them.
                    lineStart = new XYZ(x, y, z);
                    lineEnd = new XYZ(xmax, ymax, zmax);
                }
                // RealThickness is set only under floor and roof state. Elsewhere it keeps
                // whatever value the new object starts with.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    assemblyGabaritsOfElement.RealThickness = assemblyGabaritsOfElement.Thickness;
                }

                switch (mainElement.Category.Id.IntegerValue)
                {
                    // Stairs and roofs take the origin from the group measurement of this one
                    // host. If that returns null, reading Origin throws and this method returns
                    // null.
                    case (int) BuiltInCategory.OST_Stairs:
                        assemblyGabaritsOfElement.Origin =
                            GetGabaritsOfElementSmartViews(new List<FramingHost>() {fh}, mainElement.Document, fh).Origin;
                        break;
                    case (int) BuiltInCategory.OST_Roofs:
                        assemblyGabaritsOfElement.Origin =
                            GetGabaritsOfElementSmartViews(new List<FramingHost>() {fh}, mainElement.Document, fh).Origin;
                        break;
                    case (int) BuiltInCategory.OST_Doors:
                        // Doors are centred on the middle of the min/max corner box.
                        assemblyGabaritsOfElement.Origin = (lineStart + lineEnd) / 2;
                        break;
                    default:
                        // Family instances other than windows, structural columns and structural
                        // connections use their placement origin. Everything else uses its
                        // bounding box midpoint.
                        var transformInstance = mainElement as Instance;
                        if (transformInstance != null && mainElement.Category.Id.IntegerValue != (int) BuiltInCategory.OST_Windows
                            && mainElement.Category.Id.IntegerValue != (int) BuiltInCategory.OST_StructuralColumns
                            && mainElement.Category.Id.IntegerValue != (int) BuiltInCategory.OST_StructConnections)
                        {
                            assemblyGabaritsOfElement.Origin =
                                transformInstance.GetTransform().Origin;

                        }
                        else
                        {
                            assemblyGabaritsOfElement.Origin =
                                BoundingBoxUtils.GetBoundingBoxMidPoint(mainElement);
                        }
                        break;
                   
                }



                return assemblyGabaritsOfElement;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Widens each axis range on its own with one point. For example, ranges x 0..2 and y 1..1
        /// with point (3,0,5) become x 0..3, y 0..1 and a Z range that reaches 5.
        /// </summary>
        private static void UpdateMinMaxXYZ(ref double minX, ref double minY, ref double minZ, ref double maxX,
            ref double maxY, ref double maxZ, XYZ position)
        {
            if (position.X > maxX)
                maxX = position.X;
            if (position.X < minX)
                minX = position.X;

            if (position.Y > maxY)
                maxY = position.Y;
            if (position.Y < minY)
                minY = position.Y;

            if (position.Z > maxZ)
                maxZ = position.Z;
            if (position.Z < minZ)
                minZ = position.Z;
        }

        /// <summary>
        /// Returns false for every vector. The callers' floor-like handling therefore comes from
        /// GLOBAL_STATE or element type checks.
        /// </summary>
        private static bool IsFloorLike(XYZ mainVector)
        {
            return false;
        }

        /// <summary>
        /// Turns the front-view transform toward the side a view type needs. Pairs share one
        /// rotation: ElevationBack and DetailSectionABack go to back; PlanDetail and ElevationTop
        /// go to top; ElevationBottom and PlanDetailUp go to bottom; ElevationLeft and
        /// DetailSectionBRight go to left; DetailSectionB and ElevationRight go to right. Any other
        /// type, including TreeDOrtho and DetailSectionA, is returned unchanged.
        /// </summary>
        public static Transform GetNeededViewDirections(Transform fvTransform, IViewConfigItem itemConfig)
        {
            switch (itemConfig.AssemblieViewType)
            {
                case RevitAssemblyViewType.ElevationBack:
                case RevitAssemblyViewType.DetailSectionABack:
                    fvTransform = fvTransform.FromFrontToBackView();
                    break;
                case RevitAssemblyViewType.PlanDetail:
                case RevitAssemblyViewType.ElevationTop:
                    fvTransform = fvTransform.FromFrontToTopView();
                    break;
                case RevitAssemblyViewType.ElevationBottom:
                case RevitAssemblyViewType.PlanDetailUp:
                    fvTransform = fvTransform.FromFrontToBottomView();
                    break;
                case RevitAssemblyViewType.ElevationLeft:
                case RevitAssemblyViewType.DetailSectionBRight:
                    fvTransform = fvTransform.FromFrontToLeftView();
                    break;
                case RevitAssemblyViewType.DetailSectionB:
                case RevitAssemblyViewType.ElevationRight:
                    fvTransform = fvTransform.FromFrontToRightView();
                    break;
            }

            return fvTransform;
        }

        /// <summary>
        /// Builds section axes: Z is the reversed t.BasisZ, Y is t.BasisY (reversed for top-based
        /// views), and X is Y cross Z, giving a right-handed frame. For example, an identity input
        /// gives X (-1,0,0), Y (0,1,0) and Z (0,0,-1). The origin stays at zero, and callers set
        /// it.
        /// </summary>
        public static Transform GetViewSectionTransform(Transform t, RevitAssemblyViewType viewType)
        {
            var newSectionTransform = Transform.Identity;
            var transformAssemblyBaseVector = t.BasisZ;
            var bboxbasis = t.BasisY;
            if (viewType.IsTopBasedView())
            {
                bboxbasis = bboxbasis.Negate();
            }

            newSectionTransform.set_Basis(0,
                (transformAssemblyBaseVector.Negate()).CrossProduct(bboxbasis).Negate());
            newSectionTransform.set_Basis(1, bboxbasis);
            newSectionTransform.set_Basis(2, transformAssemblyBaseVector.Negate());

            return newSectionTransform;
        }

        /// <summary>
        /// For left-based views the length extent along X becomes the element depth, because the
        /// view looks along the length. lengthMax ends up positive.
        /// </summary>
        public static void ModifyLengthByViewType(RevitAssemblyViewType viewType, ref double lengthMin,
            ref double lengthMax, double thickness, double lengthOffset)
        {
            if (viewType.IsLeftBasedView())
            {
                // For example, a thickness of 0.5 with an offset of 1 gives bounds of +1.25 and
                // -1.25.
                lengthMax = thickness / 2 + lengthOffset;
                lengthMin = -lengthMax;
            }
        }

        /// <summary>
        /// For top-based views, the height bound comes from the depth value passed in rather than
        /// from the element height. For example, thickness 20 with offset 1 gives +11 and -11.
        /// </summary>
        public static void ModifyHeightByViewType(RevitAssemblyViewType viewType, ref double heightMin,
            ref double heightMax, double thickness, double heightOffset)
        {
            if (viewType.IsTopBasedView())
            {
                heightMax = thickness / 2 + heightOffset;
                heightMin = -heightMax;
            }
        }

        /// <summary>
        /// Six section and plan detail types set the minimum depth to 0, so the box reaches only to
        /// the positive Z side of its origin. The maximum is left unchanged for every type.
        /// </summary>
        public static void ModifyThicknessIfByViewType(RevitAssemblyViewType viewType, ref double thicknesMin,
            ref double thicknesMax)
        {
            if (viewType == RevitAssemblyViewType.DetailSectionB)
            {
                thicknesMin = 0;
            }

            if (viewType == RevitAssemblyViewType.DetailSectionBRight)
            {
                thicknesMin = 0;
            }

            if (viewType == RevitAssemblyViewType.PlanDetail)
            {
                thicknesMin = 0;
            }

            if (viewType == RevitAssemblyViewType.PlanDetailUp)
            {
                thicknesMin = 0;
            }

            if (viewType == RevitAssemblyViewType.DetailSectionA)
            {
                thicknesMin = 0;
            }

            if (viewType == RevitAssemblyViewType.DetailSectionABack)
            {
                thicknesMin = 0;
            }
        }

        /// <summary>
        /// Returns half of the element extent lying along the view direction, in either sense. A
        /// normal along the view gives half the thickness, or half the height for floor-like
        /// elements. LeftToRight along the view gives half the length, and any other direction
        /// gives half the height. For example, viewing a 10-long wall along LeftToRight gives 5,
        /// and callers add their offset to that.
        /// </summary>
        public static double GetThicknesOffView(XYZ revitViewDirection, double thickness, double length, double height,
            FrameVectorBase fv, bool isFloorLikeElement)
        {
            if (fv.Normal.IsVectorsEqualAnySide(revitViewDirection))
            {
                if (isFloorLikeElement)
                {
                    return height / 2;
                }
                else
                    return thickness / 2;
            }
            else if (fv.LeftToRight.IsVectorsEqualAnySide(revitViewDirection))
            {
                return length / 2;
            }
            else
                return height / 2;
        }
    }
}
