namespace BelveTra.Revit.Extentions.MEP
{
    /// <summary>Kinds of MEP system and the flow direction of a connector within one.</summary>
    public class SystemTypeEnumeration
    {
        public enum SystemType
        {
            Other,
            Pipes,
            Ducts
        }

        public enum ConnectorFlowDirection
        {
            NONE,
            IN,
            OUT
        }
    }
}
