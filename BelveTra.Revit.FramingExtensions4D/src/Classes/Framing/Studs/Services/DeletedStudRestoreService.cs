/*
 * Removes the "DeleteThisElement" setting from framing beams and then updates each frame with
 * those marks cleared. The stud variant covers vertical segment groups, cripples, top and bottom
 * ridges and plates. The plate variant covers nogging and plates. Frames are processed in order
 * for each host from the selection, each one cleared and then updated, and the first update that
 * returns true stops the whole run with Cancelled.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
   public class DeletedStudRestoreService
   {
        public static Result PromtToRestoreDeletedStuds(UIDocument uiDoc)
        {
            var allWalls = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);
            foreach (var wallAndFrame in allWalls)
            {
                foreach (var frame in wallAndFrame.Frames)
               {
                    ClearDeletedSetting(frame);
                    var didUpdate = FramingUpdater.GetUpdaterForFrame(wallAndFrame.FrameHost, frame)
                              .UpdateFrame(frame, true, null,false, null, false);
                    if (didUpdate)
                    {
                        // Frames after this one keep their delete marks, because the loop stops
                        // here.
                        return Result.Cancelled;
                    }
               }
                
            }
           
         return Result.Succeeded;
        }

        public static Result PromtToRestoreDeletedPlatesAndNogging(UIDocument uiDoc)
        {
            var allWalls = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);
            foreach (var wallAndFrame in allWalls)
            {
                foreach (var frame in wallAndFrame.Frames)
                {
                    ClearDeletedSettingPlates(frame);
                    var didUpdate = FramingUpdater.GetUpdaterForFrame(wallAndFrame.FrameHost, frame)
                              .UpdateFrame(frame, true, null, false, null, false);
                    if (didUpdate)
                    {
                        return Result.Cancelled;
                    }
                }

            }

            return Result.Succeeded;
        }
        #region Private
        /// <summary>
        /// Vertical segments and cripples are not guarded, so an exception there reaches the
        /// caller. The ridge and plate parts each sit in their own try, so a failure in one of them
        /// skips only that part and the rest are still cleared.
        /// </summary>
        private static void ClearDeletedSetting(DataClasses.TotalFrame frame)
        {
            frame.VerticalSegmentGroups.SelectMany(x => x.Segments.SelectMany(y => y.ProfileCurve.GetAllFramingBeams()))
            .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));

            frame.GetAllCrippleManagers().SelectMany(x => x.GetAllSegments().SelectMany(y => y.ProfileCurve.GetAllFramingBeams()))
            .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));

            try
            {
                frame.TopProfileNodes.Select(x => x.Ridge).Where(x => x != null).SelectMany(x => x.ProfileCurve.GetAllFramingBeams())
            .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));
            }
            catch { }

            try
            {
                frame.BottomProfileNodes.Select(x => x.Ridge).Where(x => x != null).SelectMany(x => x.ProfileCurve.GetAllFramingBeams())
            .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));
            }
            catch { }

           
        try
        {
           frame.GetAllPlateSegments().Where(x => x != null).SelectMany(x => x.ProfileCurve.GetAllFramingBeams())
           .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));
        }
        catch  {      
            }
         
        }
        /// <summary>
        /// Each part is guarded separately, so an exception in the nogging part still lets the
        /// plates be cleared. Plates are cleared by this method and by the stud variant alike.
        /// </summary>
        private static void ClearDeletedSettingPlates(DataClasses.TotalFrame frame)
        {  
            try
            {
               frame.GetNoggingManagers().SelectMany(x => x.GetAllSegments().SelectMany(y => y.ProfileCurve.GetAllFramingBeams()))
            .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));
            }
            catch { }
           


            try
            {
               frame.GetAllPlateSegments().Where(x => x != null).SelectMany(x => x.ProfileCurve.GetAllFramingBeams())
               .ForEachExt(x => x.RemoveSetting("DeleteThisElement"));
            }
            catch
            {
            }


            }
      #endregion
   }
}
