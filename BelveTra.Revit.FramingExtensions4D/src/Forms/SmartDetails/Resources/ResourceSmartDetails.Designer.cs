namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources {
    // Strongly typed access to ResourceSmartDetails.resx (texts of the smart details forms).
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourceSmartDetails {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal ResourceSmartDetails() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources.ResourceSmartDetails", typeof(ResourceSmartDetails).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
