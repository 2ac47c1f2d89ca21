/*
 * Places the details of the frame's details-on-horizontal settings by running the inherited
 * vertical-hole pass once for the main settings and once for each additional tab. Each pass puts
 * its tab into the shared VertHoleSettings and starts a fresh Holes list. It then runs
 * CreateUpdateHolesInner and CopyParameters, and appends the holes it produced to the manager's
 * InsertedDetails. Finally it replaces both created-beam dictionaries, so the next tab starts from
 * empty ones.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Places the details on horizontal members (plates, top covers, bottom pads, sills, noggings,
    /// headers, additional horizontals) of the frame's details-on-horizontal settings, where the
    /// studs cross them, as the holes are placed; one pass for the main tab and one per additional
    /// tab.
    /// </summary>
    public class DetailsOnHorizontalUpdater : VerticalHolesUpdater
    {
        public DetailsOnHorizontalUpdater(FrameDatumPlane datumPlane, TotalFrame frame, FramingHost frameHost, bool isRunningFromSeparateAddDetailsCommand)
            : base(datumPlane, frame, frameHost, false, isRunningFromSeparateAddDetailsCommand)
        {
        }

        public void CreateUpdateHoles(Document doc, HostObjectProfileInLayer wallsProfile, FramingUpdater framingUpdater)
        {
            try
            {
                // Set once before the loop, so every tab's pass works with the same bottom-to-top
                // direction of the datum plane.
                frameBottomToTopDirection = datumPlane.BottomToTop;
                var settings = frame.DetailsOnHorizontalManager.VertHoleSettings;
                // This is called before AdditionalTabs is read, so the loop sees the tabs as this
                // call leaves them.
                settings.InitAdditionalTabs(true, false);
                // The main settings are always handled first, then the additional tabs in their
                // stored order.
                foreach (var tab in new[] { settings }.Concat(settings.AdditionalTabs))
                {
                    VertHoleSettings = tab;
                    // The stud type is forced before FixOpenClosed, which receives it as its
                    // second argument.
                    VertHoleSettings.StudsType = StudType.DetailsOnHorizontal;
                    InsertLocationUtils.FixOpenClosed(VertHoleSettings, VertHoleSettings.StudsType);
                    Holes = new List<VerticalHoleInstance>();
                    CreateUpdateHolesInner(doc, wallsProfile, framingUpdater);
                    CopyParameters(null);
                    createdBeamsAndHosts = new Dictionary<Element, List<Element>>();
                    createdBeamsAndVertical = new Dictionary<Element, List<Element>>();
                    // Holes was replaced at the start of this tab, so only this tab's holes are
                    // appended. An exception in any tab ends the loop, and the tabs after it are
                    // not placed.
                    frame.DetailsOnHorizontalManager.InsertedDetails.AddRange(Holes);
                }
            }
            catch
            {
            }
        }
    }
}
