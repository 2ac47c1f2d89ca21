/*
 * Places a user-chosen diffuser or sprinkler family type at the coordinates of a virtual grid,
 * then records the placed elements as a group bound to that grid. Both entry points follow one
 * path: get a virtual grid from the selection or a prompt, find its spatial element, and build a
 * VirtualGridManager over it. They then prompt for a family symbol, compute coordinates and create
 * a temporary floor at the diffuser elevation, before placing, grouping, persisting and binding
 * the instances. Placement errors appear in a message box, and the temporary floor is deleted
 * afterwards.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.ExplodeWall;
using BelveTra.Revit.Extentions.InsertElements.Diffusers;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.HiddenGroup;
using BelveTra.Revit.Extentions.InsertElements.Scanning;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grid;
using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>
    /// Keeps only the UIApplication, which is used for the family-type picker; each insertion call
    /// builds its own manager, grid and insert-manager objects.
    /// </summary>
    public class VGFamilyInstanceInsertionManager
    {
        private UIApplication _uiApp;
        public VGFamilyInstanceInsertionManager(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }
        public void InsertToVirtualGrid(Document doc, bool groupInsertedElements, string formCaption)
        {
            // The combined filter is handed to the grid lookup to restrict which elements can be
            // taken as the virtual grid.
            var lf = new LogicalAndSelectionFilter(new List<ISelectionFilter> { new DiffuserVirtualGridElementSelectionFilter(), new HiddenGroupElementSelectionFilter() });
            var vg = VirtualGridSubcomponent.GetVirtualGridFromSelectionOrPrompt(doc, lf);
            // With no grid there is nothing to place on, so the method ends before any prompt for
            // a family type.
            if (vg == null)
            {
                return;
            }
            // The spatial element is reused as input to the manager, the temporary floor,
            // placement and grouping; when it is null the method does nothing more.
            var sp = ElementInfoCS.GetSpatialElement(vg, false);
            if (sp != null)
            {
                DiffuserInsertManager mz = new DiffuserInsertManager();

                // The same DiffuserInsertManager instance later receives the temporary floor and
                // is assigned back as vgm.InsertManager, so grid and placement share one insert
                // manager.
                var vgm = new VirtualGridManager(vg, mz, sp, overwriteExisting: true);
                // A null GridInfo stops the process before the user is asked for a family type.
                if (vgm.GridInfo != null)
                {
                    // Only duct terminal types are offered; a null result ends the method.
                    var fs = FamilySymbolSelectionUtils.PromptUserToSelectFamilySymbol(_uiApp, Autodesk.Revit.DB.BuiltInCategory.OST_DuctTerminal, formCaption);
                    if (fs != null)
                    {
                        // When grouping is not requested, the method returns here, after the type
                        // prompt and before anything is placed.
                        if (!groupInsertedElements)
                        {
                            return;
                        }
                        else
                        {
                            try
                            {
                                // Recomputes the diffuser elevation from the grid's location point
                                // before coordinates and the floor elevation are read; any
                                // exception is ignored and the existing GridInfo values are used.
                                vgm.RecalculateDiffuserElevation(LocationUtils.GetLocationPointPoint(vg));
                            }
                            catch (Exception ex)
                            {
                            }
                            var xy = vgm.GetCoords();

                            // The temporary floor sits inside the spatial element at
                            // Diffuser_Elevation and is handed to the insert manager; only when it
                            // was created is FaceBasedReplaceWithFloor switched on.
                            Floor tmpFloor = InsertMehods.CreteTmpFloor(sp, vgm.GridInfo.Diffuser_Elevation);
                            mz.TmpFloor = tmpFloor;
                            if (tmpFloor != null) vgm.GridInfo.FaceBasedReplaceWithFloor = true;
                            {

                                // Placement, grouping, persistence and binding share one try
                                // block, so the first failure skips every later step and is shown
                                // as an error message.
                                try
                                {
                                    vgm.InsertManager = mz;
                                    // No level is passed here, unlike the sprinkler path, which
                                    // resolves one from the grid's Z.
                                    List<InsertedElement> ies = SpecialGrid.PlaceOnCoords(mz, doc, xy, fs,
                                sp, null);
                                    // NO_HOST_FOUND_FOR_FACE_BASED is a static flag read right
                                    // after PlaceOnCoords; when set, the user is warned with the
                                    // family name and no group is made.
                                    if (SpecialGrid.NO_HOST_FOUND_FOR_FACE_BASED)
                                    {
                                        MessageBoxUtilities.ShowMessage1(
                                            string.Format(Localization.GetString("messageHostNotFoundForFaceBased"),
                                            fs.Family.Name), MessageBoxIcon.Warning, okBtn: true, cancelBtn: false);
                                    }
                                    else
                                    {
                                        // The binding refers back to the virtual grid through its
                                        // VGridID.
                                        var gb = new GroupToGroupBinding(GroupToGroupBindingType.ObjectToPalceHolder, vgm.VGridID);
                                        // A fresh GUID string identifies the new group both in
                                        // MakeGroupXY and in the persisted ids below.
                                        var newGrID = Guid.NewGuid().ToString();
                                        RvtGroup.MakeGroupXY(ies, sp, "--INVALID--", gb, newGrID, vgm);

                                        // Two persistence objects are created and serialized in
                                        // turn: first the grid's own element ids under VGridID,
                                        // then the placed elements' ids under the new group id.
                                        var pi = new GroupProjectInfoPersistence(doc, true);
                                        pi.SetGroupIds(vgm.VGridID, InsertedElement.ToElementIds(vgm.VgElements));
                                        pi.Serialize();
                                        pi = new GroupProjectInfoPersistence(doc, true);
                                        pi.SetGroupIds(newGrID, InsertedElement.ToElementIds(ies));
                                        pi.Serialize();

                                        // Binding the grid to the new group comes last, after both
                                        // id sets have been serialized.
                                        vgm.BindToGroup(newGrID);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageBoxUtilities.ShowMessage1(ex.Message, MessageBoxIcon.Error, okBtn: true, cancelBtn: false);
                                }
                                // This is reached whether placement succeeded or threw, since the
                                // catch above reports errors without rethrowing, so the temporary
                                // host is removed in both cases.
                                if (tmpFloor != null) DocumentUtils.DeleteElement(tmpFloor);
                            }

                        }
                    }

                }

            }
        }
        /// <summary>
        /// Follows the same flow as InsertToVirtualGrid, but with the sprinkler filter and
        /// category, a level passed to placement, and the grid origin's Z reset instead of the
        /// elevation being recalculated; groupInsertedElements is not read.
        /// </summary>
        public void InsertToVirtualGridSprinkler(Document doc, bool groupInsertedElements, string caption)
        {
            var lf = new BelveTra.Revit.Extentions.InsertElements.Sprinklers.SprinklerMarkAndHiddenGroupSelectionFilter();
            var vg = VirtualGridSubcomponent.GetVirtualGridFromSelectionOrPrompt(doc, lf);
            if (vg == null)
            {
                return;
            }
            
            var sp = ElementInfoCS.GetSpatialElement(vg, false);
            if (sp != null)
            {
                DiffuserInsertManager mz = new DiffuserInsertManager();

                var vgm = new VirtualGridManager(vg, mz, sp, overwriteExisting: true);
                if (vgm.GridInfo != null)
                {
                    var fs = FamilySymbolSelectionUtils.PromptUserToSelectFamilySymbol(_uiApp, Autodesk.Revit.DB.BuiltInCategory.OST_Sprinklers, caption);
                    if (fs != null)
                    {

                        try
                        {
                            // Only Z changes: for example, origin (10, 5, 0) with the grid point
                            // at Z 9 becomes (10, 5, 9); exceptions here are ignored.
                            vgm.GridInfo.Origin = new XYZ(vgm.GridInfo.Origin.X, vgm.GridInfo.Origin.Y, LocationUtils.GetLocationPointPoint(vg).Z);
                        }
                        catch (Exception ex)
                        {
                        }
                        var xy = vgm.GetCoords();

                        // The temporary floor uses Diffuser_Elevation, which the origin change
                        // above does not touch.
                        Floor tmpFloor = InsertMehods.CreteTmpFloor(sp, vgm.GridInfo.Diffuser_Elevation);
                        mz.TmpFloor = tmpFloor;
                        if (tmpFloor != null) vgm.GridInfo.FaceBasedReplaceWithFloor = true;
                        {
                            try
                            {
                                // The level given to PlaceOnCoords is looked up from the grid's
                                // location-point Z.
                                Level lev = LevelUtils.GetLevelByElevationOrNearest(LocationUtils.GetLocationPointPoint(vg).Z, true, doc, null, false, false);

                                List<InsertedElement> ies = SpecialGrid.PlaceOnCoords(mz, doc, xy, fs,
                                sp, lev);

                                if (SpecialGrid.NO_HOST_FOUND_FOR_FACE_BASED)
                                {
                                    MessageBoxUtilities.ShowMessage1(
                                        string.Format(Localization.GetString("messageHostNotFoundForFaceBased"),
                                        fs.Family.Name), MessageBoxIcon.Warning, okBtn: true, cancelBtn: false);
                                }
                                else
                                {
                                    var gb = new GroupToGroupBinding(GroupToGroupBindingType.ObjectToPalceHolder, vgm.VGridID);
                                    var newGrID = Guid.NewGuid().ToString();
                                    RvtGroup.MakeGroupXY(ies, sp, "--INVALID--", gb, newGrID, vgm);
                                    {
                                        var pi = new GroupProjectInfoPersistence(doc, true);
                                        pi.SetGroupIds(vgm.VGridID, InsertedElement.ToElementIds(vgm.VgElements));
                                        pi.Serialize();
                                        pi = new GroupProjectInfoPersistence(doc, true);
                                        pi.SetGroupIds(newGrID, InsertedElement.ToElementIds(ies));
                                        pi.Serialize();
                                    }
                                    vgm.BindToGroup(newGrID);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBoxUtilities.ShowMessage1(ex.Message, MessageBoxIcon.Error, okBtn: true, cancelBtn: false);
                            }
                            // This runs after the catch, which does not rethrow, so the temporary
                            // floor is deleted whether or not placement threw.
                            if (tmpFloor != null) DocumentUtils.DeleteElement(tmpFloor);
                        }
                    }

                }

            }
        }
    }
}
