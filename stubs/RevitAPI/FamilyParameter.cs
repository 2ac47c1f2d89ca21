// Stand-in for the Revit host (RevitAPI): FamilyParameter, a parameter of a family document; its
// unit is the family document's display unit for the parameter's spec.
namespace Autodesk.Revit.DB
{
    public class FamilyParameter
    {
        private readonly Document _document;

        public FamilyParameter(Document document, Definition definition, StorageType storageType)
        {
            _document = document;
            Definition = definition;
            StorageType = storageType;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsInstance { get; set; }
        public bool IsShared { get; set; }
        public string Formula { get; set; }
        public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);
        public ForgeTypeId GetUnitTypeId() => _document.GetUnits().GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();
    }
}
