/*
 * Drives the preview image of a smart-details tree tab and the rule-editing dialogs opened from
 * its rows. Mouse-enter and selection commands pass a rule wrapped with its group name to
 * SetTabInnerImage. That method first tries a per-category, per-connection-type folder image, then
 * picks a file by rule name, group, connection type and direction; mouse leave restores the rule's
 * base image. Browse and filter commands unwrap the row's rule through GetSelectedRule, open a
 * Revit family browser or a three-filter window, and write the user's choice back into the rule's
 * settings. These dialogs read the static UiApplication, and PromptToPickElement shows nothing
 * while it is null.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Forms.Moddles;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// provider that brings options for each tree view row, with mous move image change on select
    /// </summary>
    public class MouseMoveChangeImageTabBase : TreeViewTabProviderBase
    {
        /// <summary>
        /// revit application
        /// </summary>
        public static Autodesk.Revit.UI.UIApplication UiApplication = null;

        /// <summary>
        /// bind on mouse enter
        /// </summary>
        public ICommand mouseEnterCommand;

        /// <summary>
        /// bind on mouse leave
        /// </summary>
        public ICommand mouseLeaveCommand;

        /// <summary>
        /// bind on selection changed
        /// </summary>
        public ICommand selectionChangedCommand;

        /// <summary>
        /// path to main tree image
        /// </summary>
        public string BaseImagePath = "";

        /// <summary>
        /// name of main image for tree image 
        /// </summary>
        public string BaseImageName = "DetailsTree_Tab1";

        /// <summary>
        /// resource folder name for each connection type
        /// </summary>
        private static Dictionary<ConnectionType, string> _connectionDiretionToResourceFolderName = new Dictionary<ConnectionType, string>
        {
            {ConnectionType.HorizontalConnections, "Left & Right Connections"},
            {ConnectionType.StartEndConnections, "Start & End Connections"},
            {ConnectionType.Horizontal, "Left & Right Virtual Intersection"},

            {ConnectionType.VerticalConnections, "Top & Bottom Connections"},
            {ConnectionType.TopAndBottomFaces, "Top & Bottom Element Faces"},
            {ConnectionType.Vertical, "Top & Bottom Virtual Intersection"},

            {ConnectionType.WallJoins, "Wall Joins"},
            {ConnectionType.PartJoins, "Part Joins"},
            {ConnectionType.FloorPerimeter, "Perimeter"},
            {ConnectionType.StrColumnToStrFramingJoins, "Column & Framing Joins"},
            {ConnectionType.StrFramingJoins, "Structural Framing Joins"},
            {ConnectionType.HorizontalOwnNestedConnections, "Left & Right Own Nested Connections"},
            {ConnectionType.VerticalOwnNestedConnections, "Top & Bottom Own Nested Connections"},

            {ConnectionType.VerticalNoIntersection, "Top & Bottom"},
            {ConnectionType.HorizontalNoIntersection, "Left & Right"},
            {ConnectionType.HorizontalRealIntersection, "Left & Right Intersection"},

            };

        /// <summary>
        /// bind on tab selection changed
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand SelectionChangedCommand
        {
            get
            {
                // The command is built lazily on first read, so a binding that reads the property
                // before any setter call gets a RelayCommandWithRS that routes the clicked item
                // into SelectionChanged; later reads return the same instance.
                if (selectionChangedCommand == null)
                {
                    selectionChangedCommand = new RelayCommandWithRS(param => SelectionChanged(param));
                }

                return selectionChangedCommand;
            }
            set
            {
                // Assigning replaces the lazily created command; assigning null makes the next
                // read build a fresh default command again.
                selectionChangedCommand = value;
            }
        }

        /// <summary>
        /// on tab selection changed
        /// </summary>
        /// <param name="param"></param>
        private void SelectionChanged(object param)
        {
            // Selection uses the same image logic as mouse enter, so an argument that is not an
            // SDRuleWithGroupName leaves the image unchanged.
            SetTabInnerImage(param);
        }

        /// <summary>
        /// set images link
        /// </summary>
        /// <param name="baseName"></param>
        public void SetDefaultImages(string baseName)
        {
            // Only forwards to SetPrimaryImage, so a null or blank name gives the standard tree
            // image and a known rule name gives that rule's localized picture.
            SetPrimaryImage(baseName);
        }

        /// <summary>
        /// get the base image path
        /// </summary>
        /// <returns></returns>
        private string GetBaseImagePath()
        {
            // Each call rewrites the public BaseImagePath field with this fixed pack URI into the
            // assembly's Tabs image folder, so any value set on the field from outside is
            // overwritten before it is used.
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tabs\";
            return BaseImagePath;
        }

        /// <summary>
        /// set primaty images for tab
        /// </summary>
        /// <param name="parameter"></param>
        private void SetPrimaryImage(string parameter)
        {
            // Null, empty or whitespace-only input falls to the else branch and shows the standard
            // image built from BaseImageName.
            if (!String.IsNullOrWhiteSpace(parameter))
            {
                // The eight recognised rule names each map to one fixed file passed through
                // LocalizedFileNameProvider; the comparison is exact and case-sensitive, so
                // "pointbased" would not match and would be treated as a file name below.
                if (parameter == "PointBased")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("PointTopBottomFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "PointEndFaces")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("PointEndFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "PointSideFaces")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("PointSideFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "LineSideFaces")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedSideFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "LineEndFaces")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedEndFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "LineTopBottomBased")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBottomFacesTree_Tab1_2D_Y.png");
                }
                else if (parameter == "LineTopBottomBasedCopy")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedTopBotPerpFaces_Tab1_2D_Y.png");
                }
                else if (parameter == "LineVerticalSideFaces")
                {
                    TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("LineBasedVerticalSideFaces_Tab1_2D_Y.png");
                }
                else
                {
                    // Any other non-blank text is taken as a file name relative to the Tabs folder
                    // and appended as is, without localization; for example "Custom.png" yields
                    // the base path followed directly by "Custom.png".
                    TabInnerImage = GetBaseImagePath() + parameter;
                }
            }
            else
            {
                // With the default BaseImageName this gives the base path followed by
                // "DetailsTree_Tab1_2D_STANDART.png".
                TabInnerImage = GetBaseImagePath() + BaseImageName + "_2D_STANDART.png";
            }
        }

        /// <summary>
        /// bind mouse enter command
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand MouseEnterCommand
        {
            get
            {
                // Built lazily like the selection command; the hovered item is passed on to
                // MouseEnter.
                if (mouseEnterCommand == null)
                {
                    mouseEnterCommand = new RelayCommandWithRS(param => MouseEnter(param));
                }

                return mouseEnterCommand;
            }
            set
            {
                mouseEnterCommand = value;
            }
        }

        /// <summary>
        /// bind mouse leave command
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand MouseLeaveCommand
        {
            get
            {
                // Built lazily on first read; the item the pointer left is passed on to
                // MouseLeave.
                if (mouseLeaveCommand == null)
                {
                    mouseLeaveCommand = new RelayCommandWithRS(param => MouseLeave(param));
                }

                return mouseLeaveCommand;
            }
            set
            {
                mouseLeaveCommand = value;
            }
        }

        /// <summary>
        /// on mouse entert tab
        /// </summary>
        /// <param name="param"></param>
        private void MouseEnter(object param)
        {
            try
            {
                // Any exception from the image lookup is discarded, so a rule with missing
                // settings leaves whatever image was last set instead of breaking the hover.
                SetTabInnerImage(param);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses TabInnerImage for a hovered or selected row. Only SDRuleWithGroupName arguments
        /// are handled; null or any other type leaves the image as it was. The folder-based lookup
        /// in SetImagesByRuleClass runs first and ends the method when it reports success.
        /// Otherwise the choice depends on the rule name, the group name "Layout Correction", the
        /// connection type and the connection direction, and the remaining cases fall back to
        /// SetPrimaryImage with the rule's BaseImage or RuleName.
        /// </summary>
        private void SetTabInnerImage(object param)
        {
            if (param != null)
            {
                // Style - default - no image
                SDRuleWithGroupName ruleWithGroupName = param as SDRuleWithGroupName;

                if (ruleWithGroupName != null)
                {
                    // A true result means a folder image was set for a non-faces connection type.
                    // For faces connections the folder default.png is set but false comes back, so
                    // the branches below run and overwrite it.
                    if (SetImagesByRuleClass(ruleWithGroupName))
                        return;

                    // A blank RuleName skips name-based matching and uses the rule's BaseImage
                    // through SetPrimaryImage.
                    if (!string.IsNullOrWhiteSpace(ruleWithGroupName.rule.RuleName))
                    {
                        // Only the three point-based rule names get connection-specific images,
                        // and only in the "Layout Correction" group; other groups use the rule
                        // name itself as the SetPrimaryImage key.
                        if (ruleWithGroupName.rule.RuleName == "PointBased" ||
                           ruleWithGroupName.rule.RuleName == "PointEndFaces" ||
                           ruleWithGroupName.rule.RuleName == "PointSideFaces")
                        {
                            // Style - PointBased, PointEndFaces, PointSideFaces
                            if (ruleWithGroupName.Name == "Layout Correction")
                            {
                                // Style - PointBased, PointEndFaces, PointSideFaces -> Layout correction
                                if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionType.IsVertical() ||
                                   ruleWithGroupName.rule.ConnTypeSettings.ConnectionType == ConnectionType.TopAndBottomFaces)
                                {
                                    // Style - PointBased, PointEndFaces, PointSideFaces -> Layout correction -> Vertical
                                    if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionType != ConnectionType.TopAndBottomFaces)
                                    {

                                        // Style - PointBased, PointEndFaces, PointSideFaces -> Layout correction -> Vertical (simple)
                                        if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection.IsTopSimple())
                                        {
                                            // For vertical connection types other than
                                            // TopAndBottomFaces, a simple top direction selects
                                            // the top structural picture and a simple bottom
                                            // direction the bottom one.
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("VerticalTopStructural.png");
                                        }
                                        // Style - PointBased, PointEndFaces, PointSideFaces -> Layout correction -> Vertical (simple)
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection.IsBottomSimple())
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("VerticalBottomStructural.png");
                                        }
                                        else
                                        {
                                            // A vertical type whose direction is neither simple
                                            // top nor simple bottom uses the rule's BaseImage.
                                            SetPrimaryImage(ruleWithGroupName.rule.BaseImage);
                                        }

                                    }
                                    else
                                    {
                                        // TopAndBottomFaces is matched against the directions in
                                        // this order and the first hit wins; a direction none of
                                        // them covers falls back to the rule's BaseImage.
                                        if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.BottomOtherFaces)
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Bottom_BottomOtherFaces.png");
                                        }
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.BottomOwnFaces)
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Bottom_TopOwnFaces.png");
                                        }
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection.IsTopAndBottomSimple())
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Top&Bottom.png");
                                        }
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.TopOtherFaces)
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Top_TopOtherFaces.png");
                                        }
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.TopOwnFaces)
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Top_BottomOwnFaces.png");
                                        }
                                        else if (ruleWithGroupName.rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.TopAndBottomOwnFaces)
                                        {
                                            TabInnerImage = GetBaseImagePath() + LocalizedFileNameProvider.GetLocalizedFileName("Top&Bottom_OwnFaces.png");
                                        }
                                        else
                                        {
                                            SetPrimaryImage(ruleWithGroupName.rule.BaseImage);
                                        }
                                    }
                                }
                                else
                                {
                                    // Style - PointBased, PointEndFaces, PointSideFaces -> Layout correction -> NO Vertical
                                    SetPrimaryImage(ruleWithGroupName.rule.BaseImage);
                                }
                            }
                            else
                            {
                                // Outside Layout Correction a point rule's own name is the key, so
                                // for example RuleName "PointEndFaces" shows the localized
                                // "PointEndFacesTree_Tab1_2D_Y.png".
                                SetPrimaryImage(ruleWithGroupName.rule.RuleName);
                            }
                        }

                        else
                        {

                            // For line-based and other rule names, Layout Correction rows show
                            // BaseImage while other groups use the rule name; a name that is not
                            // one of SetPrimaryImage's known keys is appended as a file name.
                            if (ruleWithGroupName.Name == "Layout Correction")
                            {
                                SetPrimaryImage(ruleWithGroupName.rule.BaseImage);
                            }
                            else
                            {
                                SetPrimaryImage(ruleWithGroupName.rule.RuleName);
                            }

                        }
                    }
                    else
                    {
                        SetPrimaryImage(ruleWithGroupName.rule.BaseImage);
                    }

                }
            }
        }

        /// <summary>
        /// on mouse leave tab
        /// </summary>
        /// <param name="param"></param>
        private void MouseLeave(object param)
        {
            // Mouse leave reacts only to a plain SDRule, whereas enter and selection handle an
            // SDRuleWithGroupName; for any other argument the current image stays.
            if (param != null)
            {
                SDRule row = param as SDRule;

                if (row != null)
                {
                    // Restores the picture from the rule's BaseImage; a blank BaseImage gives the
                    // standard tree image.
                    SetDefaultImages(row.BaseImage);
                }
            }
        }

        /// <summary>
        /// is mouse over
        /// </summary>
        /// <param name="param"></param>
        private void IsMouseOver(object param)
        {
            if (param is System.Windows.Controls.Button)
            {
                var param2 = param as System.Windows.Controls.Button;              
            }
        }

        /// <summary>
        /// bind on family browse button click
        /// </summary>
        public ICommand familyBrowserCommand { get; set; }

        /// <summary>
        /// bind on intersection family browser click
        /// </summary>
        public ICommand familyBrowserPickIntersectionDetailCommand { get; set; }


        /// <summary>
        /// bind on intersection family filer edit click
        /// </summary>
        private ICommand _editIntersectionFamilyFiletCommand { get; set; }

        /// <summary>
        /// bind on insert detail filter edit click
        /// </summary>
        private ICommand _editInsertDetailFilterCommand { get; set; }

        /// <summary>
        /// bind on mouse enter
        /// </summary>
        public ICommand buttonOnMouseEnter { get; set; }

        /// <summary>
        /// bind family browse button click command
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand FamilyBrowserCommand
        {
            get
            {
                // Lazily created on first read; the row passed as parameter goes to
                // FamilyBrowserPickDetailClick.
                if (familyBrowserCommand == null)
                {
                    familyBrowserCommand = new RelayCommandWithRS(param => FamilyBrowserPickDetailClick(param));
                }

                return familyBrowserCommand;
            }
            set
            {
                familyBrowserCommand = value;
            }
        }

        /// <summary>
        /// bind intersection family browser click command
        /// </summary>
        public ICommand FamilyBrowserPickIntersectionDetailCommand
        {
            get
            {
                // Lazily created on first read; the row passed as parameter goes to
                // FamilyBrowserPickIntersectionDetailClick.
                if (familyBrowserPickIntersectionDetailCommand == null)
                {
                    familyBrowserPickIntersectionDetailCommand = new RelayCommandWithRS(param => FamilyBrowserPickIntersectionDetailClick(param));
                }

                return familyBrowserPickIntersectionDetailCommand;
            }
            set
            {
                familyBrowserPickIntersectionDetailCommand = value;
            }
        }

        /// <summary>
        /// bind intersection family filter edit command
        /// </summary>
        public ICommand EditIntersectionFamilyFiletCommand
        {
            get
            {
                if (_editIntersectionFamilyFiletCommand == null)
                {
                    // The method group is passed directly, so the command parameter reaches
                    // EditIntersectionFamilyFilerClicked unchanged.
                    _editIntersectionFamilyFiletCommand = new RelayCommandWithRS(EditIntersectionFamilyFilerClicked);
                }

                return _editIntersectionFamilyFiletCommand;
            }
            set
            {
                _editIntersectionFamilyFiletCommand = value;
            }
        }

        /// <summary>
        /// bind insert detail filter edit command
        /// </summary>
        public ICommand EditInsertDetailFilterCommand
        {
            get
            {
                if (_editInsertDetailFilterCommand == null)
                {
                    // The bound parameter must be an object array whose first item identifies the
                    // row and whose second is a SmartDetailsConfiguration, as
                    // EditInsertDetailFilterClicked unpacks it.
                    _editInsertDetailFilterCommand = new RelayCommandWithRS(EditInsertDetailFilterClicked);
                }

                return _editInsertDetailFilterCommand;
            }
            set
            {
                _editInsertDetailFilterCommand = value;
            }
        }

        /// <summary>
        /// bind button mouse enter command
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand ButtonOnMouseEnterCommand
        {
            get
            {
                if (buttonOnMouseEnter == null)
                {
                    buttonOnMouseEnter = new RelayCommandWithRS(param => IsMouseOver(param));
                }

                return buttonOnMouseEnter;
            }
            set
            {
                buttonOnMouseEnter = value;
            }
        }

        /// <summary>
        /// return the selected rule
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private SDRule GetSelectedRule(object param)
        {
            // Unwraps the SDRule behind a tree row. Each listed tab provider type exposes the rule
            // through Data, which is cast to SDRule; a bare SDRule is returned as is, and null or
            // any unlisted type yields null. A Data value that is not an SDRule throws
            // InvalidCastException, which every caller in this class discards in its catch block.
            SDRule rule = null;
            if (param != null)
            {
                // Type tests run in the listed order and the first match returns.
                if (param is PointSideFacesTab)
                {
                    PointSideFacesTab row = param as PointSideFacesTab;
                    return (SDRule)row.Data;
                }
                else if (param is PointSideFacesTab2)
                {
                    PointSideFacesTab2 row = param as PointSideFacesTab2;
                    return (SDRule)row.Data;
                }
                else if (param is PointSideFacesTab3)
                {
                    PointSideFacesTab3 row = param as PointSideFacesTab3;
                    return (SDRule)row.Data;
                }

                else if (param is PointSideFacesTab4)
                {
                    PointSideFacesTab4 row = param as PointSideFacesTab4;
                    return (SDRule)row.Data;
                }

                else if (param is PointEndFacesTab)
                {
                    PointEndFacesTab row = param as PointEndFacesTab;
                    return (SDRule)row.Data;
                }
                else if (param is PointEndFacesTab2)
                {
                    PointEndFacesTab2 row = param as PointEndFacesTab2;
                    return (SDRule)row.Data;
                }
                else if (param is PointEndFacesTab3)
                {
                    PointEndFacesTab3 row = param as PointEndFacesTab3;
                    return (SDRule)row.Data;
                }
                else if (param is PointEndFacesTab4)
                {
                    PointEndFacesTab4 row = param as PointEndFacesTab4;
                    return (SDRule)row.Data;
                }
                else if (param is PointBasedTabProvider)
                {
                    PointBasedTabProvider row = param as PointBasedTabProvider;
                    return (SDRule)row.Data;
                }
                else if (param is PointBasedTab2)
                {
                    PointBasedTab2 row = param as PointBasedTab2;
                    return (SDRule)row.Data;
                }

                else if (param is PointBasedTab3)
                {
                    PointBasedTab3 row = param as PointBasedTab3;
                    return (SDRule)row.Data;
                }

                else if (param is PointBasedTab4)
                {
                    PointBasedTab4 row = param as PointBasedTab4;
                    return (SDRule)row.Data;
                }

                else if (param is LineSideFacesTabProvider)
                {
                    LineSideFacesTabProvider row = param as LineSideFacesTabProvider;
                    return (SDRule)row.Data;
                }

                else if (param is LineSideFacesTab2)
                {
                    LineSideFacesTab2 row = param as LineSideFacesTab2;
                    return (SDRule)row.Data;
                }

                else if (param is LineSideFacesTab3)
                {
                    LineSideFacesTab3 row = param as LineSideFacesTab3;
                    return (SDRule)row.Data;
                }

                else if (param is LineSideFacesTab4)
                {
                    LineSideFacesTab4 row = param as LineSideFacesTab4;
                    return (SDRule)row.Data;
                }


                else if (param is LineEndFacesTab)
                {
                    LineEndFacesTab row = param as LineEndFacesTab;
                    return (SDRule)row.Data;
                }

                else if (param is LineEndFacesTab2)
                {
                    LineEndFacesTab2 row = param as LineEndFacesTab2;
                    return (SDRule)row.Data;
                }

                else if (param is LineEndFacesTab3)
                {
                    LineEndFacesTab3 row = param as LineEndFacesTab3;
                    return (SDRule)row.Data;
                }

                else if (param is LineEndFacesTab4)
                {
                    LineEndFacesTab4 row = param as LineEndFacesTab4;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedTab)
                {
                    LineTopBottomBasedTab row = param as LineTopBottomBasedTab;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedTab2)
                {
                    LineTopBottomBasedTab2 row = param as LineTopBottomBasedTab2;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedTab3)
                {
                    LineTopBottomBasedTab3 row = param as LineTopBottomBasedTab3;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedTab4)
                {
                    LineTopBottomBasedTab4 row = param as LineTopBottomBasedTab4;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedCopyTab)
                {
                    LineTopBottomBasedCopyTab row = param as LineTopBottomBasedCopyTab;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedCopyTab2)
                {
                    LineTopBottomBasedCopyTab2 row = param as LineTopBottomBasedCopyTab2;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedCopyTab3)
                {
                    LineTopBottomBasedCopyTab3 row = param as LineTopBottomBasedCopyTab3;
                    return (SDRule)row.Data;
                }

                else if (param is LineTopBottomBasedCopyTab4)
                {
                    LineTopBottomBasedCopyTab4 row = param as LineTopBottomBasedCopyTab4;
                    return (SDRule)row.Data;
                }

                else if (param is LineVerticalSideFacesTab)
                {
                    LineVerticalSideFacesTab row = param as LineVerticalSideFacesTab;
                    return (SDRule)row.Data;
                }

                else if (param is LineVerticalSideFacesTab2)
                {
                    LineVerticalSideFacesTab2 row = param as LineVerticalSideFacesTab2;
                    return (SDRule)row.Data;
                }
                else if (param is LineVerticalSideFacesTab3)
                {
                    LineVerticalSideFacesTab3 row = param as LineVerticalSideFacesTab3;
                    return (SDRule)row.Data;
                }

                else if (param is LineVerticalSideFacesTab4)
                {
                    LineVerticalSideFacesTab4 row = param as LineVerticalSideFacesTab4;
                    return (SDRule)row.Data;
                }
                else if (param is SDRule)
                {
                    // Covers callers that bind the rule directly rather than the tab row.
                    return (SDRule)param;
                }
            }
            return rule;
        }

        /// <summary>
        /// on family browser dialog clicked
        /// </summary>
        /// <param name="param"></param>
        private void FamilyBrowserPickDetailClick(object param)
        {
            // The whole body sits in a catch-all, so a failed cast, a missing setting or an error
            // inside the browser ends the click silently.
            try
            {
                if (param != null)
                {
                    SDRule rule = GetSelectedRule(param);
                    if (rule != null)
                    {
                        // Type
                        List<FamilyPlacementType> familyTypes = new List<FamilyPlacementType>();


                        // Title
                        string title = string.Empty;

                        // The rule's class decides which family placement type the browser offers
                        // and its localized title; a rule that is neither point nor line based
                        // sends an empty placement list and an empty title, and the form then
                        // keeps its own caption.
                        if (rule is PointBasedRule)
                        {
                            familyTypes.Add(FamilyPlacementType.WorkPlaneBased);
                            title = Ac.Mui.Localization.GetString("titlePointBasedElements");
                        }
                        else if (rule is LineBasedRule)
                        {
                            familyTypes.Add(FamilyPlacementType.CurveBased);
                            title = Ac.Mui.Localization.GetString("titleLineBasedElements");
                        }

                        // Element
                        Element element = PromptToPickElement(
                            rule.DetailSettings.GetCategories(),
                            familyTypes,
                            title
                        );

                        // On a pick, the category and both the integer id and the UniqueId of the
                        // chosen element are written; a cancelled dialog returns null and leaves
                        // DetailSettings untouched.
                        if (element != null)
                        {
                            rule.DetailSettings.SelectCategory = CategoryUtils.GetBuiltInCategory(element.Category).ToSelectCategory();

                            // IntegerValue is the numeric Revit element id, and the UniqueId
                            // string is stored alongside it.
                            rule.DetailSettings.FamilySymbolID = element.Id.IntegerValue;
                            rule.DetailSettings.FamilySymboUID = element.UniqueId;
                        }
                    }
                }
            }
            catch { }
        }
       
        /// <summary>
        /// on family browser dialog clicked
        /// </summary>
        /// <param name="param"></param>
        private void FamilyBrowserPickIntersectionDetailClick(object param)
        {
            try
            {
                if (param != null)
                {
                    SDRule rule = GetSelectedRule(param);
                    if (rule != null)
                    {
                        // The browser is limited to the categories reported by the rule's
                        // connection settings and gets the static UiApplication.
                        HashSet<BuiltInCategory> categories = rule.ConnTypeSettings.GetCategories();

                        PredefinedCategoriesProjectFamilyBrowserNonModalWithLinkedDocuments fb =
                            new PredefinedCategoriesProjectFamilyBrowserNonModalWithLinkedDocuments(
                                                UiApplication,
                                                categories,
                                                Ac.Mui.Localization.GetString("labelFamilyAndTypeBrowser"));


                        // The same localized label is used for the constructor and for the pick
                        // call; a null result leaves ConnTypeSettings unchanged.
                        Element element = fb.PickSymbol(Ac.Mui.Localization.GetString("labelFamilyAndTypeBrowser"));

                        if (element != null)
                        {
                            // Unlike the detail browser, the ElementId objects themselves are
                            // stored here rather than an integer id and UniqueId.
                            rule.ConnTypeSettings.CategoryId = element.Category.Id;

                            rule.ConnTypeSettings.FamilySymbolId = element.Id;
                        }
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// actions after intersection family filter edit clicked
        /// </summary>
        /// <param name="param"></param>
        private void EditIntersectionFamilyFilerClicked(object param)
        {
            try
            {

                if (param != null)
                {
                    SDRule rule = GetSelectedRule(param);
                    if (rule != null)
                    {
                        // Called before the Filters list is indexed at 0, 1 and 2; if fewer than
                        // three entries exist afterwards, the index error ends the method through
                        // the catch.
                        rule.ConnTypeSettings.Filter.CreateMissingFiltersIfNeeded();

                        View.ThreeFilterWindow frm = new View.ThreeFilterWindow();

                        // The view model is built from the filters available for the frame
                        // elements, gathered through the static UiApplication.
                        var viewModel = Common.Filtering.Model.FilteringBy3ViewModel<Element, Parameter, object>.ConstructFilteringViewModel(rule.ConnTypeSettings.CollectFrameElementAvailableFilters(UiApplication));

                        // Each persisted filter is loaded into the matching view-model slot. Only
                        // the first slot's result is kept, so a second or third filter that fails
                        // to load does not change the window title.
                        var sucess = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter1, rule.ConnTypeSettings.Filter.Filters[0]);
                        CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter2, rule.ConnTypeSettings.Filter.Filters[1]);
                        CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter3, rule.ConnTypeSettings.Filter.Filters[2]);

                        frm.DataContext = viewModel;

                        if (!sucess)
                        {
                            // When the first filter cannot be restored, the title shows its
                            // FilterByGuid so the user sees which saved filter was not found; the
                            // cast requires Filters[0] to be a PersistedFilter.
                            frm.Title = string.Format("Filter not found - {0}", ((CommonControls.Filtering.Implementations.Persistance.PersistedFilter)rule.ConnTypeSettings.Filter.Filters[0]).FilterByGuid);
                        }


                        // ShowDialog returns a nullable bool and null counts as cancel; on cancel
                        // the view-model edits are dropped and the rule keeps its old filters.
                        if (frm.ShowDialog().GetValueOrDefault(false))
                        {
                            // All three slots are converted back and replaced in order, even if
                            // the user edited only one.
                            rule.ConnTypeSettings.Filter.Filters[0] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter1);
                            rule.ConnTypeSettings.Filter.Filters[1] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter2);
                            rule.ConnTypeSettings.Filter.Filters[2] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter3);

                            // The Criteria of the first filter becomes the active filter name.
                            rule.ConnTypeSettings.Filter.ActiveFilterName = ((CommonControls.Filtering.Implementations.Persistance.PersistedFilter)rule.ConnTypeSettings.Filter.Filters[0]).Criteria;
                        }
                    }
                }
            }
            catch { }
        }
       
        /// <summary>
        /// actions after insert detail filter edit clicked
        /// </summary>
        /// <param name="param"></param>
        private void EditInsertDetailFilterClicked(object param)
        {
            try
            {

                if (param != null)
                {
                    // The command parameter must be an object array of at least two items;
                    // anything else returns without opening the window.
                    var parameters = param as object[];
                    if (parameters == null || parameters.Length < 2)
                        return;

                    SDRule rule = GetSelectedRule(parameters[0]);
                    if (rule != null)
                    {
                        // If the second item is not a SmartDetailsConfiguration this is null,
                        // reading ElementCategory below throws, and the catch turns the click into
                        // a no-op.
                        var selectedDetailsConfig = parameters[1] as SmartDetailsConfiguration;
                        rule.DetailSettings.Filter.CreateMissingFiltersIfNeeded();


                        View.ThreeFilterWindow frm = new View.ThreeFilterWindow();

                        // Unlike the intersection filter, the available filters here are narrowed
                        // to the built-in category named by the configuration's ElementCategory.
                        var viewModel = Common.Filtering.Model.FilteringBy3ViewModel<Element, Parameter, object>.ConstructFilteringViewModel(rule.DetailSettings.CollectFrameElementAvailableFilters(UiApplication, SmartDetailSupportedCategories.GetBuiltInCategoryFromName(selectedDetailsConfig.ElementCategory)));

                        
                        var sucess = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter1, rule.DetailSettings.Filter.Filters[0]);
                        CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter2, rule.DetailSettings.Filter.Filters[1]);
                        CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(viewModel.Filter3, rule.DetailSettings.Filter.Filters[2]);

                        frm.DataContext = viewModel;

                        if (!sucess)
                        {
                            frm.Title = string.Format("Filter not found - {0}", ((CommonControls.Filtering.Implementations.Persistance.PersistedFilter)rule.DetailSettings.Filter.Filters[0]).FilterByGuid);
                        }


                        // Same write-back as the intersection filter, but into
                        // DetailSettings.Filter; a cancel keeps the existing filters.
                        if (frm.ShowDialog().GetValueOrDefault(false))
                        {
                            rule.DetailSettings.Filter.Filters[0] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter1);
                            rule.DetailSettings.Filter.Filters[1] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter2);
                            rule.DetailSettings.Filter.Filters[2] = CommonControls.Filtering.Implementations.Persistance.PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(viewModel.Filter3);

                            rule.DetailSettings.Filter.ActiveFilterName = ((CommonControls.Filtering.Implementations.Persistance.PersistedFilter)rule.DetailSettings.Filter.Filters[0]).Criteria;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// prompt the revit fmailybrowser
        /// </summary>
        /// <param name="predefinedCategories"></param>
        /// <param name="placementTypes"></param>
        /// <param name="formCaption"></param>
        /// <returns></returns>
        private static Element PromptToPickElement(
            HashSet<BuiltInCategory> predefinedCategories,
            List<FamilyPlacementType> placementTypes,
            string formCaption)
        {
            // Without a UiApplication no form is shown and null is returned, so callers treat a
            // missing Revit context like a cancelled pick.
            if (UiApplication != null)
            {
                CategoryBrowserForm frm = new CategoryBrowserForm();
                frm.Tag = null;

                try
                {
                    // Controls.Find searches nested controls by name; an empty result makes chb[0]
                    // throw, which the inner catch absorbs so the browser still opens with the
                    // check box visible.
                    var chb = frm.Controls.Find("checkBoxKeepOldDimensions", true);
                    if (chb != null && chb[0] is System.Windows.Forms.CheckBox)
                    {
                        var chbox = chb[0] as System.Windows.Forms.CheckBox;
                        chbox.Visible = false; // hide the keep old dimensions check box
                    }

                }
                catch { }
                // The controller is initialised with the application before its OK and check box
                // handlers are attached to the form.
                var controller = new CategoryBrowserController();
                controller.Initialize(UiApplication);
                frm.buttonOkCallBack(controller.btOkSmartDetails_Click);
                frm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);

                HashSet<ElementId> defaultCategories = null;
                // defaultCategories starts as null and is filled through the ref argument from the
                // active document and the predefined categories, then handed to Initialize; this
                // reads ActiveUIDocument, so an open document is needed.
                CategoryBrowserForm.FillCategories(UiApplication.ActiveUIDocument.Document, ref defaultCategories, predefinedCategories);


                if (!string.IsNullOrWhiteSpace(formCaption))
                {
                    frm.Text = formCaption;
                }

                frm.Initialize(UiApplication, defaultCategories, placementTypes);

                // Fixed size in pixels, applied after Initialize and before the dialog is shown.
                frm.Width = 830;
                frm.Height = 570;

                System.Windows.Forms.DialogResult dr = frm.ShowDialog();
                // Only an OK result is read; the selected element id is resolved back to an
                // Element through CollectorUtils, and a null lookup falls through to return null.
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    var element = CollectorUtils.GetElement(UiApplication, frm.SelectedElementId.IntegerValue);
                    if (element != null)
                    {
                        return element;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Tries the folder tree Tabs\Structural\&lt;repository folder of the element
        /// category&gt;\&lt;connection folder&gt;\default.png, or Tabs\Mep\Common\&lt;connection
        /// folder&gt;\default.png for MEP categories. For example a non-MEP configuration with
        /// ConnectionType.WallJoins gives ...\Structural\&lt;repository folder&gt;\Wall
        /// Joins\default.png. Returns true only when an image was set and the connection type is
        /// not a faces connection; a null DetailsConfig, an unmapped connection type, a faces
        /// connection or any exception returns false.
        /// </summary>
        private bool SetImagesByRuleClass(SDRuleWithGroupName ruleAndName)
        {
            try
            {
                if (ruleAndName.DetailsConfig != null)
                {
                    // The category name from the configuration decides between the structural and
                    // the MEP image branch.
                    if (!SmartDetailSupportedCategories.GetBuiltInCategoryFromName(ruleAndName.DetailsConfig.ElementCategory).IsMep())
                    {
                        if (_connectionDiretionToResourceFolderName.ContainsKey(ruleAndName.rule.ConnTypeSettings.ConnectionType))
                        {
                            // Convert the label names
                            var repositoryFolderName = Forms.SmartDetails.Model.SmartDetailsGlobalSettings.ConvertFromCategoryDisplayNameToRepositoryFolderName(ruleAndName.DetailsConfig.ElementCategory);
                            // The category display name is first converted to its repository
                            // folder name, so the path uses the folder name and not the label
                            // shown to the user.
                            var folderName = GetBaseImagePath() + @"Structural\" + repositoryFolderName + @"\" + _connectionDiretionToResourceFolderName[ruleAndName.rule.ConnTypeSettings.ConnectionType] + @"\";
                            TabInnerImage = folderName + "default.png";

                            // If its not FacesConnection - return
                            if (!ruleAndName.rule.ConnTypeSettings.ConnectionType.IsFacesConnection())
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // MEP details
                        if (_connectionDiretionToResourceFolderName.ContainsKey(ruleAndName.rule.ConnTypeSettings.ConnectionType))
                        {
                            // All MEP categories share the single Common folder, so only the
                            // connection type varies the path.
                            var folderName = GetBaseImagePath() + @"Mep\" + "Common"  + @"\" + _connectionDiretionToResourceFolderName[ruleAndName.rule.ConnTypeSettings.ConnectionType] + @"\";
                            TabInnerImage = folderName + "default.png";

                            // If its not FacesConnection - return
                            if (!ruleAndName.rule.ConnTypeSettings.ConnectionType.IsFacesConnection())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached on every path that did not return true, including after an exception.
            return false;
        }

        /// <summary>
        /// Indicates whether a Resource with the specified name exists in the
        /// executing Assembly.
        /// </summary>
        /// <param name="resourcePath">A case-insensitive resource name.</param>
        public static bool ResourceExists(string resourcePath)
        {
            // Uses the assembly that contains this class.
            Assembly assembly = Assembly.GetExecutingAssembly();

            return ResourceExists(assembly, resourcePath);
        }

        /// <summary>
        /// Indicates whether a Resource with the specified name exists in the
        /// specified Assembly.
        /// </summary>
        /// <param name="assembly">An assembly that contains embedded resources.</param>
        /// <param name="resourcePath">A case-insensitive resource name.</param>
        public static bool ResourceExists(Assembly assembly, string resourcePath)
        {
            // The query is lowercased with the invariant culture before the lookup, so it matches
            // only keys stored in lower case; object equality on the yielded string keys compares
            // their contents. Contains disposes the iterator, which runs the finally block in
            // GetResourcePaths.
            return GetResourcePaths(assembly).Contains(resourcePath.ToLowerInvariant());
        }

        /// <summary>
        /// Returns a list of all Resources present in the specified assembly.
        /// Resources are compiled in assembly.g.resources which corresponds to the
        /// assembly name.
        /// </summary>
        /// <param name="assembly">An Assembly containing embedded Resources.</param>
        public static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            // The set is read for the current thread culture.
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The resource container is named after the assembly with a ".g" suffix, the compiled
            // resource file the summary describes.
            string resourceName = assembly.GetName().Name + ".g";
            var resourceManager = new System.Resources.ResourceManager(resourceName, assembly);

            try
            {
                // The two true arguments ask the manager to load the set if it is not cached and
                // to fall back to parent cultures when no culture-specific set exists.
                System.Resources.ResourceSet resourceSet = resourceManager.GetResourceSet(culture, true, true);

                foreach (DictionaryEntry resource in resourceSet)
                {
                    // Keys are produced one at a time; the body runs only while a caller
                    // enumerates the result.
                    yield return resource.Key;
                }
            }
            finally
            {
                // Runs when enumeration finishes or the enumerator is disposed, releasing the
                // resource sets this manager loaded.
                resourceManager.ReleaseAllResources();
            }
        }
    }

}
