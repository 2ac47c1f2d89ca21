/*
 * Deletes framing members grouped by the frame they belong to. CollectAllFrameStuds gathers every
 * element in the two structural framing categories and reads stud info from each. It groups the
 * elements that have stud info by FrameUID into StudInfo_Info entries. DeleteInvalidFrameStuds
 * builds that grouping once, then, for each invalid stud, deletes every element in the group whose
 * FrameGUID matches that stud's FrameUID. Exceptions are swallowed at both the outer and the
 * per-stud level.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public static class DeleteInvalidFrame
    {
        public static void DeleteInvalidFrameStuds(Document doc, List<DataClasses.StudInfo> invalidStuds)
        {
            try
            {
                if (invalidStuds != null && invalidStuds.Count > 0)
                {
                    // Built once, before any deletion, so each lookup below searches the same
                    // snapshot of the model.
                    List<StudInfo_Info> studs = CollectAllFrameStuds(doc);
                    foreach (var inv in invalidStuds)
                    {
                        try
                        {
                            // When no group matches, Find returns null and reading Studs throws;
                            // the inner catch then moves on to the next invalid stud instead of
                            // ending the loop.
                            BelveTra.ElementUtils.DocumentUtils.DeleteElements(studs.Find(x => x.FrameGUID == inv.FrameUID).Studs, doc);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        public static List<StudInfo_Info> CollectAllFrameStuds(Document doc)
        {
            List <Autodesk.Revit.DB.FamilyInstance> framingBeams = new List<FamilyInstance>();
            List<StudInfo_Info> allStudInfo_Info = new List<StudInfo_Info>();
            try
            {
                List<Element> studsSteel = BelveTra.ElementUtils.CollectorUtils.GetElementsOfCategory(doc, BuiltInCategory.OST_StructuralFramingOther);
                List<Element> studsWood = BelveTra.ElementUtils.CollectorUtils.GetElementsOfCategory(doc, BuiltInCategory.OST_StructuralFraming);
                // Steel and wood results are merged into one list, so a frame whose members span
                // both categories still ends up in a single group.
                studsSteel.AddRange(studsWood);
                foreach (var s in studsSteel)
                {
                    if (s != null)
                    {
                        DataClasses.StudInfo si = DataClasses.StudInfo.GetStudInfoFromElement(s);
                        if (si != null)
                        {
                            // Grouping is a linear search on exact FrameUID string equality:
                            // elements with FrameUIDs "A", "B", "A" give two groups, with "A"
                            // holding two elements.
                            var sif = allStudInfo_Info.Find(x => x.FrameGUID == si.FrameUID);
                            if(sif != null)
                            {
                                sif.Studs.Add(s);
                            }
                            else
                            {
                                StudInfo_Info newStudInfo = new StudInfo_Info();
                                newStudInfo.FrameGUID = si.FrameUID;
                                newStudInfo.Studs.Add(s);
                                allStudInfo_Info.Add(newStudInfo);
                            }
                        }
                    }
                }
            }
            catch { }
            // If an exception occurs partway, the groups built so far are still returned.
            return allStudInfo_Info;
        }
    }
    /// <summary>
    /// guid studsInfo
    /// </summary>
    public class StudInfo_Info
    {
        public string FrameGUID;
        /// <summary>
        /// Created with the instance so Add can be called right after construction.
        /// </summary>
        public List<Element> Studs = new List<Element>();
        public DataClasses.StudInfo studsInfo;
    }
}
