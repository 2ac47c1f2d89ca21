/*
 * Supplies Revit selection filters that accept only stud family instances, plus helpers that
 * prompt the user for studs or walls. StudSelectionFilter is the base test: the category must be
 * in the allowed list and the family instance must carry stud data. StudInJoinSelectionFilter
 * wraps it, and StudSelectionManager combines these filters with frame-restricting and logical-AND
 * filters before handing them to the SelectionUtils prompt helpers or to PickObject. The
 * StudSelectionManager methods catch exceptions, either directly or through the overload they
 * delegate to, and report failure with null or an empty list. WallSelectionManager reduces the
 * elements returned for the tool's categories to Wall instances.
 */
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    /// <summary>
    /// Accepts a stud only when the wrapped filter accepts it and the stud's TotalFrame, found
    /// through GetFrameFromStud, has CommonWallFrameInfo and either a T-join or an end frame
    /// segment that references the stud's UniqueId.
    /// </summary>
    public class StudInJoinSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// The wrapped filter is used as given; if it is null, AllowElement throws inside its try
        /// and rejects every element.
        /// </summary>
        private readonly ISelectionFilter _studFilter = null;

        public StudInJoinSelectionFilter(ISelectionFilter studFilter)
        {
            this._studFilter = studFilter;
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                // The cheap inner test runs first, so elements that are not studs never reach
                // frame extraction.
                if(_studFilter.AllowElement(elem)) 
                {
                    // Any exception while resolving the frame, the join or the segment is
                    // swallowed here, so the element is rejected instead of interrupting the pick.
                    try
                    {
                        TotalFrame frame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(elem, null);
                        // Without CommonWallFrameInfo the join and segment lookups are skipped and
                        // the stud is rejected.
                        if(frame != null && frame.CommonWallFrameInfo != null)
                        {
                            TJoinInfo tjoin = frame.FindTJoinByStud(elem.UniqueId);
                            if (tjoin != null) return true;
                            int end;
                            // A matching end frame segment is enough on its own, so a stud at a
                            // frame end is accepted even when no T-join references it.
                            EndFrameSegment segment = frame.FindEndSegmentByStud(elem.UniqueId, out end);
                            if (segment != null) return true;
                        }
                    }
                    catch
                    {

                    }
                }
                
            }
            catch
            {

            }

            return false;

        }

        /// <summary>
        /// Rejecting every reference means only whole elements, not faces or edges, can be picked
        /// with this filter.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    /// <summary>
    /// Base stud test that the other filters and StudSelectionManager build on: non-null element,
    /// allowed category, FamilyInstance with stud data.
    /// </summary>
    public class StudSelectionFilter : ISelectionFilter
    {

        public virtual bool AllowElement(Element element)
        {
            try
            {
                if (element != null)
                {
                    if (element.Category == null)
                        return false;
                    // Compares the category's integer id with
                    // GLOBAL_PARAMETERS.allowedCategoriesInt, so an element in any category
                    // missing from that collection is rejected before family data is read.
                    if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                        return false;
                    // Only a FamilyInstance is checked for stud data; an element of an allowed
                    // category that is not a family instance falls through to the rejection below.
                    if (element is FamilyInstance)
                    {
                        FamilyInstance f = element as FamilyInstance;
                        try
                        {
                            // If HasStudInfo throws, the inner catch swallows the exception and
                            // the instance is rejected by the return that follows.
                            if (StudInfo.HasStudInfo(f))
                            {
                                return true;
                            }
                        }
                        catch
                        {

                        }

                        return false;
                    }

                    return false;
                }
            }
            catch
            {

            }
            // A null element skips the whole block and ends here as rejected.
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs the same category and StudInfo checks as StudSelectionFilter; AllowElement is virtual,
    /// so a subclass can replace the test.
    /// </summary>
    public class CurretToolStudSelectionFilter : ISelectionFilter
    {

        public virtual bool AllowElement(Element element)
        {
            try
            {
                if (element != null)
                {
                    if (element.Category == null)
                        return false;
                    if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                        return false;
                    if (element is FamilyInstance)
                    {
                        FamilyInstance f = element as FamilyInstance;
                        try
                        {
                            if(StudInfo.HasStudInfo(f))
                            {
                                return true;
                            }
                        }
                        catch
                        {

                        }

                        return false;
                    }

                    return false;
                }
            }
            catch
            {

            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
    /// <summary>
    /// Overloads differ in how they prompt: the list-returning SelectionUtils helper treats any
    /// count other than one as failure, while PromptUserToSelectInModel returns one picked element
    /// and its picked point.
    /// </summary>
    public static class StudSelectionManager 
    {
        /// <summary>
        /// Prompts the user to select a single stud
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc)
        {
            // Delegates with the localized "messageSelectStud" text as the prompt.
            return GetSingleStud(uiDoc, Localization.GetString("messageSelectStud"));
        }

        /// <summary>
        /// Example: one accepted stud returns it; three show the "select a single stud" message and
        /// return null; zero return null with no message.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, string message)
        {
            try
            {
                ISelectionFilter studFilter = new StudSelectionFilter();
                List<FamilyInstance> allowedStuds = SelectionUtils.GetSelectedFamilyInsatncesOrPrompt(uiDoc, studFilter, message);

                if (allowedStuds.Count == 1)
                    return allowedStuds[0];

                if (allowedStuds.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleStud"), MessageBoxIcon.Asterisk, true, false);
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Defaults to the plain StudSelectionFilter; the frame is resolved by the overload below.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, out WallAndFrames frame, string message = "")
        {
            ISelectionFilter studFilter = new StudSelectionFilter();
            return GetSingleStud(uiDoc, out frame, studFilter, message);
        }

        public static FamilyInstance GetSingleStud(UIDocument uiDoc, out WallAndFrames frame, ISelectionFilter filter, string message = "")
        {
            // Assigned before the try so the out parameter is set on every path, including the
            // catch; it stays null unless exactly one stud is selected.
            frame = null;

            try
            {
                // An empty or whitespace-only message is replaced by the localized default prompt.
                if (string.IsNullOrWhiteSpace(message))
                {
                    message = FramingLocalizationUtils.GetString("messageSelectStud", "");
                }
                
                List<FamilyInstance> allowedStuds = SelectionUtils.GetSelectedFamilyInsatncesOrPrompt(uiDoc, filter, message);

                if (allowedStuds.Count == 1)
                {
                    // The WallAndFrames is looked up only for the single accepted stud.
                    frame = ExtractFrameRelatedDataFromElement.GetSingleWallAndFrameFromStud(allowedStuds[0]);
                    return allowedStuds[0];
                }
                
                if (allowedStuds.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleStud"), MessageBoxIcon.Asterisk, true, false);
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Prompts through PromptUserToSelectInModel and also reports where the user clicked; the
        /// as-cast turns any picked element that is not a FamilyInstance into null.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, out XYZ pickedPoint)
        {
            pickedPoint = null;
            try
            {
                // Create a selection filters object to populate the complete list of stud components.
                StudSelectionFilter studFilter = new StudSelectionFilter();

                // Gets selected stud at the end
                FamilyInstance res = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, studFilter, FramingLocalizationUtils.GetString("messageSelectStudOrPlate", ""), out pickedPoint, true) as FamilyInstance;

                return res;
            }
            catch
            {
                
            }

            return null;
        }

        /// <summary>
        /// Restricts picking to studs of the first frame in frame.Frames; a null frame or an empty
        /// Frames list throws inside the try, so the method returns null with pickedPoint null.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, WallAndFrames frame, out XYZ pickedPoint)
        {
            pickedPoint = null;
            try
            {
                ISelectionFilter studFilter = new StudInNeededFrameSelectionFilter(frame.Frames[0], 
                    new StudSelectionFilter()
                    );
                FamilyInstance res = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, 
                    studFilter, Localization.GetString("messageSelectStudOrPlate"), out pickedPoint, true) as FamilyInstance;

                return res;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Calls PickObject directly and reports which end of the stud's location curve lies
        /// nearest the click; nearestLcEnd stays 0 whenever null is returned.
        /// </summary>
        public static FamilyInstance GetSingleStudAndEnd(UIDocument uiDoc, out int nearestLcEnd)
        {
            nearestLcEnd = 0;
            try
            {
                ISelectionFilter studFilter = new StudSelectionFilter();

                // Gets selected stud at the end
                Reference selectedStudReference = null;
                try
                {
                    // PickObject throws when the user cancels; this inner catch leaves the
                    // reference null, so the method returns null instead of propagating the
                    // cancel.
                    selectedStudReference = uiDoc.Selection.PickObject(ObjectType.Element, studFilter, Localization.GetString("messageSelectStudForRidge"));
                }
                catch
                {
                    
                }

                if (selectedStudReference != null) 
                {
                    Element studElement = uiDoc.Document.GetElement(selectedStudReference);

                    if (studElement != null)
                    {

                        Curve curve = LocationUtils.GetLocationCurveCurve(studElement);
                        
                        // The reference's GlobalPoint is the clicked point;
                        // GetLocationCurveEndFromPoint compares it with the location curve to
                        // choose the end index.
                        nearestLcEnd = UtilsWallPlus.GetLocationCurveEndFromPoint(curve, selectedStudReference.GlobalPoint);

                        return studElement as FamilyInstance;
                    } 
                }

                
            }
            catch
            {
                
            }

            return null;
        }

        /// <summary>
        /// Opens prompt window to select stud in join.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static FamilyInstance GetSingleStudInWallJoinAndFrame(Document doc, UIDocument uiDoc, out WallAndFrames frame)
        {
            // Stays null unless both the host object and the TotalFrame can be resolved from the
            // single selected stud.
            frame = null;
            try
            {
                // Create a selection filters object to populate the complete list of stud components.
                var studFilter = new StudInJoinSelectionFilter(new StudSelectionFilter());

                // Gets selected stud at the end
                List<FamilyInstance> selectedStuds = SelectionUtils.GetSelectedFamilyInsatncesOrPrompt(uiDoc, studFilter, FramingLocalizationUtils.GetString("messageSelectStudInJoin", ""));

                // The stud is still returned when the host or frame lookup fails, so callers must
                // check the frame separately.
                if (selectedStuds.Count == 1)
                {
                    var host = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(selectedStuds[0]);
                    var totalFrame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(selectedStuds[0], null);
                    if (host != null && totalFrame != null)
                    {
                        // The WallAndFrames holds the host and only the selected stud's frame, not
                        // every frame of that host.
                        frame = new WallAndFrames(host);
                        frame.AddFrame(totalFrame);
                    }
                    return selectedStuds[0];
                }

                if (selectedStuds.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleStud"), MessageBoxIcon.Asterisk, true, false);
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Follows the same flow as GetSingleStudInWallJoinAndFrame, with
        /// StudInAdditionalSelectionFilter wrapping the stud filter using the Horizontal additional
        /// element type.
        /// </summary>
        public static FamilyInstance GetSingleStudInAdditionalAndFrame(UIDocument uiDoc, out WallAndFrames frame)
        {
            frame = null;
            try
            {
                // Create a selection filters object to populate the complete list of stud components.
                var studFilter = new StudInAdditionalSelectionFilter(new StudSelectionFilter(), false, DataClasses.AdditionalElement.AdditionalElementType.Horizontal, true);

                // Gets selected stud at the end
                List<FamilyInstance> selectedStuds = SelectionUtils.GetSelectedFamilyInsatncesOrPrompt(uiDoc, studFilter, Localization.GetString("messageSelectStudInAdditional"));

                if (selectedStuds.Count == 1)
                {
                    var host = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(selectedStuds[0]);
                    var totalFrame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(selectedStuds[0], null);
                    if (host != null && totalFrame != null)
                    {
                        frame = new WallAndFrames(host);
                        frame.AddFrame(totalFrame);
                    }
                    return selectedStuds[0];
                }

                if (selectedStuds.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleStud"), MessageBoxIcon.Asterisk, true, false);
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Returns every accepted stud, possibly several, as the helper gives them; if an exception
        /// occurs, the empty list created at the start is returned.
        /// </summary>
        public static List<FamilyInstance> GetSelectedStudsOrPrompt(UIDocument uiDoc, string message = null)
        {
            List<FamilyInstance> allowedStuds = new List<FamilyInstance>();

            try
            {
                ISelectionFilter studFilter = new StudSelectionFilter();
                // Only null triggers the default prompt; an empty string is passed through, unlike
                // the overloads that test IsNullOrWhiteSpace.
                if(message == null)
                {
                    message = Localization.GetString("messageSelectStud");
                }
                allowedStuds = SelectionUtils.GetSelectedFamilyInsatncesOrPrompt(uiDoc, studFilter, message);
            }
            catch
            {

            }

            return allowedStuds;


        }

        /// <summary>
        /// Restricts picking to studs of the given TotalFrame; the picked point is read but
        /// discarded.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, TotalFrame frame) 
        {
            try
            {
                XYZ pickedPoint;
                string message = FramingLocalizationUtils.GetString("messageSelectStudOrPlate", "");

                ISelectionFilter studFilter = new StudInNeededFrameSelectionFilter(frame, new StudSelectionFilter());
                FamilyInstance res = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, 
                    studFilter, message, out pickedPoint, true) as FamilyInstance;

                return res;
            }
            catch
            {

            }

            return null;
        }

        public static FamilyInstance GetSingleStud(UIDocument uiDoc, TotalFrame frame, ISelectionFilter filter, string message = null)
        {
            try
            {

                if (string.IsNullOrWhiteSpace(message)) 
                {
                    message = FramingLocalizationUtils.GetString("messageSelectStudOrPlate", "");
                }
                // The caller's filter is ANDed with StudSelectionFilter, and that combination is
                // wrapped by the frame restriction, so an element must pass all three tests.
                ISelectionFilter studFilter = new StudInNeededFrameSelectionFilter(frame, new LogicalAndSelectionFilter(new ISelectionFilter[] { new StudSelectionFilter(), filter }));
                FamilyInstance res = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element,
                    studFilter, message, out XYZ pickedPoint, true) as FamilyInstance;

                return res;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// The frame-restricted stud filter is ANDed with aditionalFilter and the prompt is
        /// delegated to the general filter overload.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, TotalFrame frame, out XYZ pickedPoint, 
            string message, ISelectionFilter aditionalFilter)
        {
            pickedPoint = null;
            try
            {
                ISelectionFilter studFilter = new StudInNeededFrameSelectionFilter(frame, new StudSelectionFilter());
                ISelectionFilter selectionFilter = new LogicalAndSelectionFilter(new List<ISelectionFilter>() { studFilter, aditionalFilter });
                return GetSingleStud(uiDoc, selectionFilter, out pickedPoint, message);
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Same as the single-frame variant, but StudInNeededFramesSelectionFilter admits studs of
        /// any frame in the list.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, List<TotalFrame> frames, out XYZ pickedPoint,
            string message, ISelectionFilter aditionalFilter)
        {
            pickedPoint = null;
            try
            {
                ISelectionFilter studFilter = new StudInNeededFramesSelectionFilter(frames, new StudSelectionFilter());
                ISelectionFilter selectionFilter = new LogicalAndSelectionFilter(new List<ISelectionFilter>() { studFilter, aditionalFilter });

                return GetSingleStud(uiDoc, selectionFilter, out pickedPoint, message);
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// General overload that the frame-based overloads delegate to; the message is used as
        /// given, with no default substitution.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, ISelectionFilter selectionFilter, out XYZ pickedPoint,
            string message)
        {
            pickedPoint = null;
            try
            {
                FamilyInstance res = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element,
                    selectionFilter, message, out pickedPoint, true) as FamilyInstance;

                return res;
            }
            catch
            {

            }

            return null;
        }
    }

    /// <summary>
    /// Holds helpers for turning a selection into walls.
    /// </summary>
    public static class WallSelectionManager 
    {
        /// <summary>
        /// Gets list of walls which selected by user.
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static List<Wall> GetWallsFromSelection(UIDocument uiDoc) 
        {
            //select host
            List<Element> selectedWalls = SelectionUtils.GetElementsFromSelection(uiDoc, GLOBAL_STATE.GetBuiltinCategoriesOfToolInt(false));

            // Elements of the tool's categories that are not Wall instances are dropped at this
            // step.
            List<Wall> walls = ElementWallsToWalls(selectedWalls);
            
            return walls;
        }

        /// <summary>
        /// Keeps the non-null Wall elements in their original order; for example, [wall, null,
        /// non-wall element, wall] yields two walls.
        /// </summary>
        private static List<Wall> ElementWallsToWalls(List<Element> selectedWalls) 
        {
            var walls = new List<Wall>();
            foreach (Element el in selectedWalls)
            {
                if (el != null)
                {
                    if (el is Wall)
                    {
                        Wall w = el as Wall;
                        walls.Add(w);
                    }
                }
            }

            return walls;
        }
    }
}
