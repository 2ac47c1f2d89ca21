/*
 * Measures, for each given element, the total area of the energy analysis openings that originate
 * from it. Both Calculate overloads build a temporary energy analysis detail model of the document
 * captured by the constructor, collect its analytical openings and sum the polyloop areas per
 * element by matching UniqueId. Each overload disposes the model in a finally block. One overload
 * writes each total into a named parameter and regenerates the document; the other returns the
 * totals paired with their elements.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB.Analysis;
using System.Collections.Generic;
using System;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.ElementUtils.SelectionFilter;


namespace BelveTra.Revit.Extentions.BID.ModifyElementsMenuItems
{
    public class CalculateAreas
    {
        private Autodesk.Revit.UI.UIApplication _uiApp;
        private Autodesk.Revit.DB.Document _document;

        public CalculateAreas()
        { }

        /// <summary>
        /// The parameterless constructor leaves the document unset; this one captures the active
        /// document that both Calculate overloads query.
        /// </summary>
        public CalculateAreas(Autodesk.Revit.UI.UIApplication uiApp)
        {
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
        }

        public void Calculate(List<Element> elements, string parameterName)
        {
            EnergyAnalysisDetailModel model = null;
            try
            {
                EnergyAnalysisDetailModelOptions options = new EnergyAnalysisDetailModelOptions();
                // Curtain systems are simplified and shading surfaces are left out when the model
                // is built; both overloads use the same options, so their totals agree.
                options.SimplifyCurtainSystems = true;
                options.IncludeShadingSurfaces = false;
                model = EnergyAnalysisDetailModel.Create(_document, options);
                List<EnergyAnalysisOpening> openings = model.GetAnalyticalOpenings().ToList();



                foreach (Element element in elements)
                {
                    // The query is deferred, so for every element it walks all openings again,
                    // finding each opening's originating element and area; for example, two
                    // matching openings of 1.5 and 2.0 give a total of 3.5.
                    var spaceBoundaries = openings.Select(item => new { item = item, elem = CollectorUtils.GetOriginatingElement(_document, item) }).Select(a => new { a, area = a.item.GetPolyloop().ComputeArea() }).Where(a => a.a.elem != null && element.UniqueId == a.a.elem.UniqueId).Select(a => new { a.a.item, a.area });

                    double area = 0;
                    foreach (var spaceBoundary in spaceBoundaries)
                    {
                        area += spaceBoundary.area;
                    }
                    
                    // An element with no matching opening has 0 written to the parameter.
                    bool isParameterSet = BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(element, parameterName, area);
                }
                // Any exception ends the loop and skips this regeneration, while values already
                // written to earlier elements are kept.
                DocumentRefreshUtils.RegenerateDocument(_document);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    if (model != null)
                    {
                        model.Dispose();
                    }
                    GC.Collect();
                }
                catch
                { }
            }
        }
        public List<ElementAndObject> Calculate(List<Element> elements)
        {
            List <ElementAndObject> returnList = new List<ElementAndObject>();
            EnergyAnalysisDetailModel model = null;
            try
            {
                EnergyAnalysisDetailModelOptions options = new EnergyAnalysisDetailModelOptions();
                options.SimplifyCurtainSystems = true;
                options.IncludeShadingSurfaces = false;
                model = EnergyAnalysisDetailModel.Create(_document, options);
                List<EnergyAnalysisOpening> openings = model.GetAnalyticalOpenings().ToList();



                foreach (Element element in elements)
                {
                    var spaceBoundaries = openings.Select(item => new { item = item, elem = CollectorUtils.GetOriginatingElement(_document, item) }).Select(a => new { a, area = a.item.GetPolyloop().ComputeArea() }).Where(a => a.a.elem != null && element.UniqueId == a.a.elem.UniqueId).Select(a => new { a.a.item, a.area });

                    double area = 0;
                    foreach (var spaceBoundary in spaceBoundaries)
                    {
                        area += spaceBoundary.area;
                    }
                    // Every processed element gets an entry, 0 when nothing matches; after an
                    // exception the list holds only the elements handled before it.
                    returnList.Add(new ElementAndObject(element, area));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    if (model != null)
                    {
                        model.Dispose();
                    }
                    GC.Collect();
                }
                catch
                { }
            }
            return returnList;
        }
    }
}
