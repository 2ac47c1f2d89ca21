namespace BelveTra.Revit.FramingExtensions4D.Properties {
    // Strongly typed access to ResourcesPngPathFr.resx: French file names of the images whose
    // French version differs (LocalizedFileNameProvider).
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourcesPngPathFr {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal ResourcesPngPathFr() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelveTra.Revit.FramingExtensions4D.Properties.ResourcesPngPathFr", typeof(ResourcesPngPathFr).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
