/*
 * Keeps three sub-blocks (Grouping, Family, Quantity) of element UniqueId lists for a legend view,
 * and stores them as XML text in a parameter on that view. The static init method reads the active
 * view. If that view is a legend, init either deserializes the block from the parameter or, when
 * the parameter is missing, creates it as a shared parameter and returns an empty block. SaveData
 * writes the block back into the same parameter. CheckDuplicateView tests Family's selected ids
 * against a view's elements, and DeleteArrayedElements removes the arrayed elements that are no
 * longer selected from the active document.
 */
using System;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    public class agaBidLegendBlock
    {
        public agaBidLegendSubBlock Grouping;
        public agaBidLegendSubBlock Family;
        public agaBidLegendSubBlock Quantity;

        public agaBidLegendBlock() { }
        /// <summary>
        /// Passing true gives all three sub-blocks with empty, non-null lists; the parameterless
        /// form leaves every field null.
        /// </summary>
        public agaBidLegendBlock(bool init)
        {
            if (init)
            {
                Grouping = new agaBidLegendSubBlock(init);
                Family = new agaBidLegendSubBlock(init);
                Quantity = new agaBidLegendSubBlock(init);
            }
        }

        /// <summary>
        /// Returns true only when Family has at least one selected id and none of those ids is
        /// found in the view's element table; a null Family, a null or empty Selected list, or any
        /// match gives false. Example: Selected {A, B} with B in the view marks B's row, the final
        /// filter counts 1, and the result is false; with neither in the view the count is 0 and
        /// the result is true.
        /// </summary>
        public bool CheckDuplicateView(Autodesk.Revit.DB.View objView)
        {
            if (this.Family != null)
            {
                if (this.Family.Selected != null)
                {
                    if (this.Family.Selected.Count > 0)
                    {
                        System.Data.DataTable objTable = MyBid.GetViewEelments(objView);
                        // The new column starts as DBNull in every row, so only rows marked in the
                        // loop pass the later "Selected = true" filter.
                        objTable.Columns.Add("Selected", typeof(bool));
                        System.Data.DataView dataView = objTable.DefaultView;
                        foreach (euid uid in Family.Selected)
                        {
                            dataView.RowFilter = "UniqueId='" + uid.UID + "'";
                            // A row is marked only when exactly one row carries that UniqueId.
                            if (dataView.Count == 1)
                            {
                                dataView[0]["Selected"] = true;
                            }
                        }
                        dataView.RowFilter = "Selected = true";
                        if (dataView.Count==0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps each arrayed element whose UID is also in Selected and unhides it in the active
        /// view if it is hidden, then deletes every other arrayed element. Selected must be
        /// non-null whenever Arrayed is. Example: Arrayed {A, B, C} and Selected {B} unhides B,
        /// deletes A and C, and leaves Arrayed empty, because the list is cleared whether or not an
        /// element was kept.
        /// </summary>
        public void DeleteArrayedElements(Autodesk.Revit.UI.UIApplication uiApp, agaBidLegendSubBlock oSubBlock)
        {
            if (oSubBlock.Arrayed != null)
            {
                System.Collections.Generic.List<string> DeleteList = new System.Collections.Generic.List<string>();
                foreach (euid oArrayed in oSubBlock.Arrayed)
                {
                    bool oDelete = true;
                    foreach (euid oSelected in oSubBlock.Selected)
                    {
                        if (oSelected.UID == oArrayed.UID)
                        {
                            oDelete = false;
                            try
                            {
                                // podjał select - odkrywam element
                                Autodesk.Revit.DB.Element objElement = ElementUtils.CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, oSelected.UID);
                                if (objElement.IsHidden(uiApp.ActiveUIDocument.Document.ActiveView)) ElementUtils.ViewUtils.UnHideElement(uiApp.ActiveUIDocument.Document.ActiveView, objElement);
                            }
                            catch (Exception ex)
                            {
                            }
                            break;
                        }
                    }
                    if (oDelete) DeleteList.Add(oArrayed.UID);
                }
                // Deletion runs only after every comparison is done. Ids that resolve to null and
                // elements with no Category are skipped, and a failed delete does not stop the
                // loop.
                foreach (string item in DeleteList)
                {
                    Autodesk.Revit.DB.Element objElement = ElementUtils.CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, item);
                    if (objElement!=null)
                    {
                        try
                        {
                            if (objElement.Category != null)
                                ElementUtils.DocumentUtils.DeleteElement(uiApp.ActiveUIDocument.Document, objElement);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    
                }
            }
            // wyczyczczam liste arrayed
            if (oSubBlock.Arrayed != null) oSubBlock.Arrayed.Clear();
        }


        /// <summary>
        /// Always starts from an initialized block, so the result has non-null sub-blocks whenever
        /// the view is not a legend, the parameter is missing, not a string, null or blank, or
        /// deserialization throws. Only a successful deserialization replaces that block.
        /// </summary>
        public static agaBidLegendBlock init(Autodesk.Revit.UI.UIApplication uiApp)
        {
            agaBidLegendBlock obj = new agaBidLegendBlock(true);
            if (uiApp.ActiveUIDocument.Document.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Legend)
            {
                Autodesk.Revit.DB.View objView = uiApp.ActiveUIDocument.Document.ActiveView;
                Autodesk.Revit.DB.Parameter objParameter = ElementUtils.ParameterUtilsAc.GetParameter(objView, AnalyzeQuantities.BidLegendBlock);
                if (objParameter == null)
                {
                    System.Collections.Generic.Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition> dict = new System.Collections.Generic.Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition>();
                    Autodesk.Revit.DB.Category objCategory = uiApp.ActiveUIDocument.Document.Settings.Categories[Autodesk.Revit.DB.BuiltInCategory.OST_Views];
                    Autodesk.Revit.DB.CategorySet myCategorySet = uiApp.Application.Create.NewCategorySet();
                    myCategorySet.Insert(objCategory);
                    dict.Add(AnalyzeQuantities.BidLegendBlock, new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(AnalyzeQuantities.BidLegendBlock, Autodesk.Revit.DB.SpecTypeId.String.Text, myCategorySet, false));
                    // A SubTransaction only starts inside an open Transaction on the document, so
                    // init must be called within one if the parameter still has to be created. The
                    // block returned on that path stays empty.
                    Autodesk.Revit.DB.SubTransaction g = new Autodesk.Revit.DB.SubTransaction(uiApp.ActiveUIDocument.Document);
                    if (g.Start() == Autodesk.Revit.DB.TransactionStatus.Started)
                    {
                        Utilities.SharedParameters.CreateSharedParametersNew(uiApp.ActiveUIDocument.Document, "T4R_SharedParameters.txt", "AnalyzeQuanties", dict, false, true, false, false, false, false);
                        g.Commit();
                    }
                }
                else
                {
                    if (objParameter.StorageType == Autodesk.Revit.DB.StorageType.String)
                    {
                        string s = objParameter.AsString();
                        if (s != null)
                            if (s.Trim() != "")
                            {
                                try
                                {
                                    obj = (agaBidLegendBlock)BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(s, obj.GetType(), true);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                    }
                }
            }

            return obj;
        }
        
        /// <summary>
        /// Writes only when the view already has the parameter with String storage; otherwise
        /// nothing is saved. Parameter.Set needs an open transaction.
        /// </summary>
        public void SaveData(Autodesk.Revit.DB.View oView)
        {
            Autodesk.Revit.DB.Parameter objParameter = ElementUtils.ParameterUtilsAc.GetParameter(oView, AnalyzeQuantities.BidLegendBlock);
            if (objParameter != null)
            {
                if (objParameter.StorageType == Autodesk.Revit.DB.StorageType.String)
                {
                    string xmlData = Utilities.Serializer.SerializeXml(this);
                    objParameter.Set(xmlData);
                }
            }
        }
    }
}
