/*
 * Opens a modeless window for placing extra face-based details on studs and plates, and removes
 * such details again. The window's Select button queues SelectAndInsert, which repeatedly asks the
 * user for a stud or plate and runs AdditionalDetailsCreatorSimple on each pick.
 * PromptToDeleteDetails takes the current selection, or asks for picks if nothing suitable is
 * selected. It then hands each element to AdditionalDetailsDeleter, which opens one transaction
 * per element. The same file holds a pick filter that accepts line-based elements whose axis can
 * meet a given line. It also holds the stud and plate type lists that the configuration saves.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using BelveTra.Common.UI;
    using BelveTra.ElementExtentions;
    using BelveTra.ElementUtils;
    using BelveTra.ElementUtils.SelectionFilter;
    using BelveTra.Geometry;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using Ac.Mui;
    using Ac.Products;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using BelveTra.Geometry.Extensions;

    public class AdditionalDetailsService
    {
        /// <summary>
        /// Clears the selection and shows the form without blocking, so it returns Succeeded at
        /// once. The placement itself happens later, when the form's queued task runs.
        /// </summary>
        public static Result PromptToAddDetails(UIDocument uiDoc, string formCaption)
        {
            uiDoc.ClearSelection();

            var form = new DetailsOnVerticalFace(uiDoc);
            RevitOwnerWindowHandler.SetOwner(form);
            form.Title = formCaption;
            // The icon is one of two packed resources, chosen by GLOBAL_STATE.IsWoodTool().
            form.Icon = GetIcon();
            form.Show();

            return Result.Succeeded;
        }

        private static BitmapImage GetIcon()
        {
            if (GLOBAL_STATE.IsWoodTool())
            {
                return new BitmapImage(new System.Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Resources/Icons/RoofPlus16.png", System.UriKind.RelativeOrAbsolute));
            }
            else
            {
                return new BitmapImage(new System.Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Resources/Icons/RoofPlusM16.png", System.UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Runs as a task from the form's queue, after buttonSelect_Click has hidden the form. Each
        /// loop pass places details on exactly one picked element, at the point where it was
        /// picked. The loop ends when a pick returns null. Any exception also ends the loop, and it
        /// is swallowed.
        /// </summary>
        public static void SelectAndInsert(DetailsOnVerticalFace form)
        {
            try
            {
                var famsOnVerticalFace = new List<FamilyInstance>();
                XYZ pickedPoint;

                var element = SelectStudOrPlate(out pickedPoint, form.uiDoc);
             
                // Brings the configuration's default stud sides up to date once, before anything
                // is created.
                new DetailOnVerticalConfigVm(form.C).UpdateDefaultStudsSides();

                while (element != null)
                {
                    famsOnVerticalFace = new List<FamilyInstance>();
                    famsOnVerticalFace.Add(element);

                    // A new creator is built for each pick because the picked point is passed in
                    // through its constructor.
                    var detailsCreator = new AdditionalDetailsCreatorSimple(form.uiDoc.Document, form.C, pickedPoint);
                    detailsCreator.Create(famsOnVerticalFace);

                    element = SelectStudOrPlate(out pickedPoint, form.uiDoc);
                }                
            }
            catch { }
            finally
            {
                // Always shows the hidden form again, however the loop ended.
                form.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private static FamilyInstance SelectStudOrPlate(out XYZ pickedPoint, UIDocument uiDoc)
        {
            var element = StudSelectionManager.GetSingleStud(uiDoc, out pickedPoint);
            return element;
        }

        /// <summary>
        /// Elements that are already selected and pass either filter are used directly. Only when
        /// there are none does the user pick elements one by one until a pick returns null. Errors
        /// are swallowed and the method still reports Succeeded.
        /// </summary>
        public static Result PromptToDeleteDetails(UIDocument uiDoc)
        {    
            try
            {
                var selectionFilter = new FaceBasedstructuralFilter();
                var selectionFilter2 = new StudSelectionFilter();
                // An element is accepted if it passes the face-based structural filter or the stud
                // filter.
                var selectionFilter3 = new LogicalOrSelectionFilter(selectionFilter, selectionFilter2);

                var elements = uiDoc.GetElementsFromSelection(selectionFilter3);
                if (elements.Count == 0)
                {
                    XYZ pickedPoint;
                    var elementTemp = WallStudSelectionManager.GetSingleStudOrInstance(uiDoc, out pickedPoint, Localization.GetString("messageSelectStudOrPlate"), selectionFilter3);
                    while (elementTemp != null)
                    {
                        AdditionalDetailsDeleter.DeleteOnVertical(uiDoc, elementTemp);
                        elementTemp = WallStudSelectionManager.GetSingleStudOrInstance(uiDoc, out pickedPoint, Localization.GetString("messageSelectStudOrPlate"), selectionFilter3);
                    }
                }

                // Runs over the pre-selected elements. If the pick loop above ran, this list is
                // empty.
                foreach (FamilyInstance element in elements)
                {
                    AdditionalDetailsDeleter.DeleteOnVertical(uiDoc, element);
                }


            }
            catch { }

            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Removes the face-based detail family instances attached to one stud, plate or detail.
    /// </summary>
    public static class AdditionalDetailsDeleter
    {
        /// <summary>
        /// If the element is itself face-hosted, it goes to its host and deletes every face-hosted
        /// sibling that has the same symbol as the element, the element included. Otherwise it
        /// deletes every face-hosted instance the element hosts. The transaction is committed in
        /// finally even after an exception, and a failing commit is ignored.
        /// </summary>
        public static void DeleteOnVertical(UIDocument uiDoc, FamilyInstance element)
        {
            Transaction tr = new Transaction(uiDoc.Document, "Delete");
            try
            {
                tr.Start();
                if (element.Symbol.GetFamilyHostingBehavior() == Autodesk.Revit.DB.FamilyHostingBehavior.Face)
                {
                    // A face-hosted detail whose host is not a FamilyInstance is left as it is.
                    var host = element.GetHost() as FamilyInstance;
                    if (host != null)
                    {
                        var all = host.GetHostedElements(n => n.GetHostElement()).FindAll(x => x is FamilyInstance).Cast<FamilyInstance>();
                        var fams = all.ToList().FindAll(x => x.Symbol.GetFamilyHostingBehavior() == Autodesk.Revit.DB.FamilyHostingBehavior.Face);
                        // Keeps only the siblings of the same type, so details of other types on
                        // the same host stay.
                        fams = fams.ToList().FindAll(x => x.Symbol.Id == element.Symbol.Id);
                        DocumentUtils.DeleteElements(fams.ToList().Cast<Element>().ToList(), uiDoc.Document);
                    }
                }
                else
                {
                    var all = element.GetHostedElements(n => n.GetHostElement()).FindAll(x => x is FamilyInstance).Cast<FamilyInstance>();
                    var fams = all.ToList().FindAll(x => x.Symbol.GetFamilyHostingBehavior() == Autodesk.Revit.DB.FamilyHostingBehavior.Face);
                    DocumentUtils.DeleteElements(fams.ToList().Cast<Element>().ToList(), uiDoc.Document);
                }

                uiDoc.RefreshActiveView();
            }
            catch { }
            finally
            {
                try
                {
                    tr.Commit();
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Pick filter that admits an element only if its location line, projected as described below,
    /// meets the line given to the constructor.
    /// </summary>
    public class LineBasedElementVirtuallyIntersectingLine : ISelectionFilter
    {
        private readonly Line _line;

        public LineBasedElementVirtuallyIntersectingLine(Line line)
        {
            _line = line;
        }

        /// <summary>
        /// Any failure in the test counts as a rejection.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            try
            {
                var intPoint = GetVirtualIntersectionOnLine(elem, _line);
                return intPoint != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null when the element has no location line, when its line runs parallel to the
        /// given line within 0.0001, or on any error. Otherwise the cross product of the two
        /// directions gives a plane normal. A plane through the given line's start with that normal
        /// contains the given line and runs parallel to the element's line. The element's line is
        /// projected onto that plane, made unbound, and intersected with the given line.
        /// </summary>
        public static XYZ GetVirtualIntersectionOnLine(Element elem, Line line)
        {
            XYZ res = null;
            try
            {
                var lineBase = elem.GetLocationCurveLine();
                if (lineBase != null)
                {
                    if(!lineBase.Direction.IsParallel(line.Direction, 0.0001))
                    {
                        var p = line.Direction.CrossProduct(lineBase.Direction).Normalize();
                        var pl = Plane.CreateByNormalAndOrigin(p, line.GetEndPoint(0));
                        var projectedLine = pl.LineProjectationOnPlane(lineBase);
                        res = line.GetLinesIntersectionPoint(projectedLine.MakeLineUnbound());
                    }
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// Reference picks such as faces or edges are always rejected, so only whole elements can
        /// pass.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    /// <summary>
    /// Holds a list of selectable stud mark types. It is stored in DetailOnVerticalConfig as
    /// StudTypes and PlateTypes.
    /// </summary>
    public class StudTypesSelectItemModel
    {
        public List<Library.SelectItemModel<Mark.StudType>> SelectedStudTypes { get; set; }

        /// <summary>
        /// The empty public constructor lets XmlSerializer build the object when the configuration
        /// is loaded.
        /// </summary>
        public StudTypesSelectItemModel()
        {

        }

        /// <summary>
        /// Default stud list: ten stud kinds, none selected.
        /// </summary>
        public static StudTypesSelectItemModel GetStudTypes()
        {
            return new StudTypesSelectItemModel
            {
                SelectedStudTypes = new List<Library.SelectItemModel<Mark.StudType>>
                {
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.WallStartSegmentStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.WallEndSegmentStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.VerticalStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.KingStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TrimmerStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TopTrimmerStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.BottomTrimmerStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TopCrippleStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.BottomCripleStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.RidgeStud, false),
                }
            };
        }

        /// <summary>
        /// Default plate list: eight plate, header, sill and nogging kinds, none selected.
        /// </summary>
        public static StudTypesSelectItemModel GetPlateTypes()
        {
            return new StudTypesSelectItemModel
            {
                SelectedStudTypes = new List<Library.SelectItemModel<Mark.StudType>>
                {
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TopStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.BottomStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TopCover, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.BottomPad, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.NoggingStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.TopSupportHeaderStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.HeaderStud, false),
                    new Library.SelectItemModel<Mark.StudType>(Mark.StudType.SillStud, false),
                }
            };
        }
    }
}
