namespace BelveTra.GeometryAnalyzer.Enums
{
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    public enum ReferenceEnumerationType {
        Qmin,
        Qmax,
        Left,
        Right,
        Edge1,
        Edge2
    }
}
