/*
 * Places one fabrication hanger on a duct the user picks. The picked element is cast to
 * FabricationPart, and the first hanger button found across the document's loaded fabrication
 * services is chosen. The hanger is created at the duct's primary connector, and then
 * SmartDetailsTransaction commits. Any exception in that sequence is swallowed, so a failed pick
 * or a missing button ends the call with no message. The other static helpers gather hanger types
 * and hanger buttons, and pick connectors by primary, secondary or nearest-point role.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.DetailSettings;
using BelveTra.MepUtils;

namespace BelveTra.Revit.InsertExtensions.Insertion.Fabrication
{
    public static class TestFabrication
    {
        public static void Test(UIDocument uiDoc)
        {
            try
            {
                FabricationPart duct = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(BuiltInCategory.OST_FabricationDuctwork), "Select Duct", true)
                    as FabricationPart;

                List<Element> hangerTypes = CollectorUtils.GetElementTypesOfCategory(uiDoc.Document, BuiltInCategory.OST_FabricationHangers);

                // FirstOrDefault gives null when no loaded service holds a hanger button;
                // CreateHanger then throws and the catch ends the call.
                FabricationServiceButton hangerButton = GetHangerButtons(uiDoc.Document).FirstOrDefault();

                // When the pick is not a FabricationPart, the null-conditional passes a null
                // manager, and reading its Connectors throws into the catch.
                Connector primaryConnector = GetPrimaryConnector(duct?.ConnectorManager);

                double offsetPutOverInstert = 1;

                // The distance is measured from the connector in Revit internal units, and the
                // final true asks Revit to attach the hanger to structure.
                FabricationPart hanger = FabricationPart.CreateHanger(uiDoc.Document, hangerButton, duct.Id, primaryConnector, offsetPutOverInstert, true);

                SmartDetailsTransaction.Commit();
            }
            catch { }
        }

        /// <summary>
        /// The fabrication hanger types of every given document.
        /// </summary>
        public static List<ElementType> GetFabricationHangerTypes(List<Document> docs)
        {
            return docs.SelectMany(doc => CollectorUtils.GetElementTypesOfCategory(doc, BuiltInCategory.OST_FabricationHangers)).OfType<ElementType>().ToList();
        }

        public static List<FabricationServiceButton> GetHangerButtons(Document doc)
        {
            FabricationConfiguration config = FabricationConfiguration.GetFabricationConfiguration(doc);

            // Hanger buttons are flattened in service order, so the caller's FirstOrDefault takes
            // the first hanger of the first service that has one.
            return config.GetAllLoadedServices().SelectMany(GetHangersInService).ToList();
        }

        /// <summary>
        /// Iterate through a hanger service's buttons and return all hangers
        /// </summary>
        /// <param name="service">The service to search</param>
        /// <returns>A list of hanger service buttons in this service</returns>
        public static IEnumerable<FabricationServiceButton> GetHangersInService(FabricationService service)
        {
            // A null service yields an empty sequence; buttons are scanned group by group, and
            // null or non-hanger buttons are skipped lazily as the caller enumerates.
            if (null != service)
            {
                int totalGroupCount = service.GroupCount;
                for (int group = 0; group < totalGroupCount; group++)
                {
                    int totalbuttonCount = service.GetButtonCount(group);
                    for (int btn = 0; btn < totalbuttonCount; btn++)
                    {
                        FabricationServiceButton bt = service.GetButton(group, btn);
                        if (null != bt && bt.IsAHanger)
                        {
                            yield return bt;
                        }
                    }
                }
            }
        }

        public static Connector GetPrimaryConnector(ConnectorManager cm)
        {
            // Returns the first connector flagged primary in the manager's enumeration order, or
            // null when none is.
            foreach (Connector connector in cm.Connectors)
            {
                MEPConnectorInfo connectorInfo = connector.GetMEPConnectorInfo();
                if (connectorInfo.IsPrimary)
                    return connector;
            }

            return null;
        }
        public static Connector GetSecondaryConnector(ConnectorManager cm)
        {
            // Same scan as GetPrimaryConnector, keyed on the secondary flag.
            foreach (Connector connector in cm.Connectors)
            {
                MEPConnectorInfo connectorInfo = connector.GetMEPConnectorInfo();
                if (connectorInfo.IsSecondary)
                    return connector;
            }

            return null;
        }
        public static Connector GetConnectorClosestToPoint(ConnectorManager cm, XYZ point)
        {
            try
            {
                // Any exception from the nearest-connector search, including one from a null
                // manager, becomes a null result.
                return MepUtils.ConnectorUtils.GetConnectorNearest(cm.Connectors.Cast<Connector>(), point);
            }
            catch { }

            return null;
        }
    }
}
