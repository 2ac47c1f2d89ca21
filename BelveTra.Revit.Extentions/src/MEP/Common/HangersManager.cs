using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.Extentions.MEP.Common
{
    /// <summary>
    /// Hangers placed by the insertion rules: the parameter names their families carry, and what
    /// each hanger keeps in extensible storage (the rule and run it was placed for, and the element
    /// it is attached to).
    /// </summary>
    public class HangersManager
    {
        private readonly UIApplication _uiApp;
        private readonly string _transactionName;
        public const string FamilyRotated_ParameterName = "Family Rotated";
        public const string ConnectionRotated_ParameterName = "Connection Rotation";
        public const string FlipWorkPlaneParameterName = "Flip Work Plane";
        public const string DeckSlope_ParameterName = "Deck Slope";
        public const string DistanceTo_ParameterName = "Distance To";
        public const string DistanceToDeck_ParameterName = "Distance To Deck";
        public const string DistanceToWall_ParameterName = "Distance To Wall";
        public const string ConnectionType_V_RuleParameterName = "V";
        public const string ConnectionType_H_RuleParameterName = "H";

        public HangersManager(UIApplication uiApp, string transactionName)
        {
            _uiApp = uiApp;
            _transactionName = transactionName;
        }

        /// <summary>
        /// A hanger attached sideways: its distance to the element it is attached to (to that
        /// element's location line, in plan) goes into its distance-to-wall parameter.
        /// </summary>
        public void ProceedHorizontal(FamilyInstance hanger, Element attachedTo)
        {
            var point = LocationUtils.GetLocationPointPoint(hanger);
            var line = LocationUtils.GetLocationCurveCurve(attachedTo);
            if (point == null || line == null)
                return;
            var flatPoint = new XYZ(point.X, point.Y, 0);
            var flatLine = Line.CreateUnbound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, 0),
                new XYZ(line.GetEndPoint(1).X - line.GetEndPoint(0).X, line.GetEndPoint(1).Y - line.GetEndPoint(0).Y, 0));
            ParameterUtilsAc.SetParameterValue(hanger, DistanceToWall_ParameterName, flatLine.Distance(flatPoint));
        }

        private const string Rule_SchemaName = "HangerRule";
        private const string Rule_SchemaGuid = "5c0d3f1e-7a52-4d57-9a1f-2f7c8e1b9a41";
        private const string Rule_FieldName = "Rule";
        private const string Attachment_SchemaName = "HangerAttachment";
        private const string Attachment_SchemaGuid = "b7e4a2c9-3d61-4f0e-8c55-61a9d0f4e2b3";
        private const string Attachment_FieldName = "Attachment";

        /// <summary>
        /// Keeps on the hanger the run it was placed for, the id shared by the hangers of that run
        /// and the rule used: "runUniqueId;hangersGuid;rule".
        /// </summary>
        public static void AddRule(FamilyInstance hanger, Element relatedElement, RulesConfigurationItem rule, string hangersGuid)
        {
            if (hanger == null || relatedElement == null || rule == null)
                return;
            SchemaUtils.SetStringSchemaEntity(hanger, relatedElement.UniqueId + ";" + hangersGuid + ";" + rule.Rule,
                Rule_SchemaName, Rule_SchemaGuid, Rule_FieldName);
        }

        /// <summary>Keeps on the hanger the element it is attached to and how: "uniqueId;connectionType".</summary>
        public static void AddNewAttachment(Element hanger, Element attachedTo, string connectionType)
        {
            if (hanger == null || attachedTo == null)
                return;
            SchemaUtils.SetStringSchemaEntity(hanger, attachedTo.UniqueId + ";" + connectionType,
                Attachment_SchemaName, Attachment_SchemaGuid, Attachment_FieldName);
        }

        public static void AddNewAttachment(FamilyInstance hanger, PointAndElement attachedTo, string connectionType)
        {
            AddNewAttachment(hanger, attachedTo?.Element, connectionType);
        }
    }
}
