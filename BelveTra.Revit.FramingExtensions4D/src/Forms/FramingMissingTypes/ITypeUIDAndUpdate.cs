using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    /// <summary>
    /// A logged reference to a family type that is missing from the project (see
    /// AssemblyErrorLogItemFraming): what was missing, the type chosen to replace it, and the
    /// write-back of a new type UID into the configuration item it came from.
    /// </summary>
    public interface ITypeUIDAndUpdate
    {
        /// <summary>UID of the missing type (read) / of the replacing type (write).</summary>
        string TypeUID { get; set; }

        /// <summary>UID of the type now set on the configuration item.</summary>
        string NewTypeUID { get; }

        string MissingTypeFamilyName { get; }

        string MissingTypeName { get; }

        /// <summary>Re-reads the type data of the configuration item from the document.</summary>
        void Update(Document doc);
    }
}
