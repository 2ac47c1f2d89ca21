/*
 * Turns the added, modified and deleted element ids reported by Revit's UpdaterData into element
 * lists, looking up each id through CollectorUtils.GetElement. The three methods differ only in
 * which id set they read.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.Extensions
{
    public static class TriggerUpdatedDataExtensions
    {
        public static List<Autodesk.Revit.DB.Element> GetAddedElements(this Autodesk.Revit.DB.UpdaterData data)
        {
            // The document comes from the updater data, so lookups target the document that
            // triggered the updater.
            var doc = data.GetDocument();

            var elements = new List<Autodesk.Revit.DB.Element>();

            var modifiedElementIds = data.GetAddedElementIds();
            // Each id adds exactly one entry, in enumeration order, with no filtering of what
            // GetElement returns, so the list length equals the number of ids.
            foreach (var modifiedId in modifiedElementIds)
            {
                elements.Add(CollectorUtils.GetElement(doc, modifiedId));
            }
            return elements;
        }

        public static List<Autodesk.Revit.DB.Element> GetModifiedElements(this Autodesk.Revit.DB.UpdaterData data)
        {
            var doc = data.GetDocument();

            var elements = new List<Autodesk.Revit.DB.Element>();

            var modifiedElementIds = data.GetModifiedElementIds();
            foreach (var modifiedId in modifiedElementIds)
            {
                elements.Add(CollectorUtils.GetElement(doc, modifiedId));
            }
            return elements;
        }
        public static List<Autodesk.Revit.DB.Element> GetDeletedElements(this Autodesk.Revit.DB.UpdaterData data)
        {
            var doc = data.GetDocument();

            var elements = new List<Autodesk.Revit.DB.Element>();

            var modifiedElementIds = data.GetDeletedElementIds();
            foreach (var modifiedId in modifiedElementIds)
            {
                elements.Add(CollectorUtils.GetElement(doc, modifiedId));
            }
            return elements;
        }
    }
}
