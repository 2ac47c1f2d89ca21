/*
 * Runs repeating click commands that edit walls at the end the user picks. Each command prompts
 * for a wall and turns the picked reference into a wall and the clicked point.
 * WallUtilities.GetWallEndFromClickedPoint then gives the wall end, which is passed to a
 * WallJoinsManager operation. The loop prompts again after each pick and stops when the prompt
 * returns no reference, or at once when a pick does not resolve to a wall and a point. The
 * shorten, lengthen and change-gap commands read the saved WallJoinsConfiguration once, before the
 * first pick, so its gap applies to every pick of that run.
 */
namespace BelveTra.Revit.Extentions.BID.WallJoins.AutoClick
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using global::BelveTra.ElementUtils;
    using global::BelveTra.ElementUtils.SelectionFilter;
    using global::BelveTra.Revit.Extentions.BID.WallJoins.Configuration;
    using Wall = Autodesk.Revit.DB.Wall;
    using WallUtils = global::BelveTra.ElementUtils.WallUtils;
    using ElementCategoryFilter = global::BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;
    using Ac.Mui;

    /// <summary>
    /// Holds the UI application, which it uses to prompt, to resolve picked references against the
    /// active document and to build the WallJoinsManager for each command.
    /// </summary>
    public class AutoJoinUnjoinManager
    {
        private readonly UIApplication _uiApp;
        private readonly List<Wall> _selectedWalls;

        public AutoJoinUnjoinManager(UIApplication uiApp, List<Wall> selectedWalls)
        {
            this._uiApp = uiApp;
            this._selectedWalls = selectedWalls;
        }

        /// <summary>
        /// Each pick shortens the picked wall at the end derived from the click point, using the
        /// configured gap distance in feet.
        /// </summary>
        public void StartShorten()
        {
            Reference wallReference = null;
            // The first prompt comes before the loop, so a null reference here means no wall is
            // changed and the configuration is never read.
            wallReference = this.GetWallEndFromSelection();

            WallJoinsConfiguration wallJoinsConfiguration = WallJoinsConfiguration.GetConfiguration();

            var wallJoinsManager = new WallJoinsManager(this._uiApp);

            while (wallReference != null)
            {
                Wall wall = null;
                XYZ pointOnWall = null;

                this.GetWallAndPoint(wallReference, out wall, out pointOnWall);

                // This returns from the whole command rather than skipping one pick, so a
                // reference that is not a wall ends all further prompting.
                if (wall == null || pointOnWall == null)
                {
                    return;
                }

                WallUtils.WallEndType endType = WallUtilities.GetWallEndFromClickedPoint(wall, pointOnWall);

                wallJoinsManager.ClickOnWallShorthen(wall, endType, wallJoinsConfiguration.GapDistanceInFeet);

                // Prompting again at the end of each pass is what keeps the command running until
                // the prompt returns null.
                wallReference = this.GetWallEndFromSelection();
            }
        }

        /// <summary>
        /// Same pick loop as StartShorten, but each pick lengthens the wall at the chosen end by
        /// the configured gap.
        /// </summary>
        public void StartLengthen()
        {
            Reference wallReference = null;
            wallReference = this.GetWallEndFromSelection();

            WallJoinsConfiguration wallJoinsConfiguration = WallJoinsConfiguration.GetConfiguration();

            Transaction t = new Transaction(this._uiApp.ActiveUIDocument.Document, "aa");

            var wallJoinsManager = new WallJoinsManager(this._uiApp);

            while (wallReference != null)
            {
                Wall wall = null;
                XYZ pointOnWall = null;

                this.GetWallAndPoint(wallReference, out wall, out pointOnWall);

                if (wall == null || pointOnWall == null)
                {
                    return;
                }

                WallUtils.WallEndType endType = WallUtilities.GetWallEndFromClickedPoint(wall, pointOnWall);

                wallJoinsManager.ClickOnWallLengthen(wall, endType, wallJoinsConfiguration.GapDistanceInFeet);

                wallReference = this.GetWallEndFromSelection();
            }
        }

        /// <summary>
        /// Same pick loop, but the end is passed to ClickOnWallReverse with no gap, so the
        /// configuration is not loaded for this command.
        /// </summary>
        public void StartReverse()
        {
            Reference wallReference = null;
            wallReference = this.GetWallEndFromSelection();

            Transaction t = new Transaction(this._uiApp.ActiveUIDocument.Document, "aa");

            var wallJoinsManager = new WallJoinsManager(this._uiApp);

            while (wallReference != null)
            {
                Wall wall = null;
                XYZ pointOnWall = null;

                this.GetWallAndPoint(wallReference, out wall, out pointOnWall);

                if (wall == null || pointOnWall == null)
                {
                    return;
                }

                WallUtils.WallEndType endType = WallUtilities.GetWallEndFromClickedPoint(wall, pointOnWall);

                wallJoinsManager.ClickOnWallReverse(wall, endType);

                wallReference = this.GetWallEndFromSelection();
            }
        }

        /// <summary>
        /// Same pick loop, but each pick applies the configured gap through
        /// ChangeGapDistanceFromConfigClick inside a transaction this method opens itself.
        /// </summary>
        public void StartChangeGap()
        {
            Reference wallReference = null;
            wallReference = this.GetWallEndFromSelection();

            WallJoinsConfiguration wallJoinsConfiguration = WallJoinsConfiguration.GetConfiguration();

            Transaction t = new Transaction(this._uiApp.ActiveUIDocument.Document, "aa");

            var wallJoinsManager = new WallJoinsManager(this._uiApp);

            while (wallReference != null)
            {
                Wall wall = null;
                XYZ pointOnWall = null;

                this.GetWallAndPoint(wallReference, out wall, out pointOnWall);

                if (wall == null || pointOnWall == null)
                {
                    return;
                }

                WallUtils.WallEndType endType = WallUtilities.GetWallEndFromClickedPoint(wall, pointOnWall);

                // Each pick is started and committed on its own, so changes from earlier picks
                // stay in the document when a later pick ends the loop.
                t.Start();
                wallJoinsManager.ChangeGapDistanceFromConfigClick(wall, wallJoinsConfiguration.GapDistanceInFeet);
                t.Commit();

                wallReference = this.GetWallEndFromSelection();
            }
        }

        /// <summary>
        /// Resolves a picked reference in the active document. The wall stays null unless the
        /// element is a Wall, while the point is always taken from the reference's GlobalPoint.
        /// Callers treat a null in either output as the signal to stop.
        /// </summary>
        public void GetWallAndPoint(Reference r, out Wall wall, out XYZ point)
        {
            wall = null;
            point = null;

            var el = this._uiApp.ActiveUIDocument.Document.GetElement(r);
            if (el != null && el is Wall)
            {
                wall = el as Wall;
            }

            point = r.GlobalPoint;
        }

        /// <summary>
        /// Prompts for an element limited to the walls category, with a localized message. The
        /// escape flag is local and is not passed back, so callers see only the returned reference.
        /// </summary>
        public Reference GetWallEndFromSelection()
        {
            bool escapePressed = false;
            return SelectionUtils.PromptUserToSelectInModelReference(
                this._uiApp.ActiveUIDocument,
                ObjectType.Element,
                new ElementCategoryFilter(new[] { BuiltInCategory.OST_Walls }, false, null),
                Localization.GetString("messageSelectWallEnd"),
                ref escapePressed);
        }
    }
}
