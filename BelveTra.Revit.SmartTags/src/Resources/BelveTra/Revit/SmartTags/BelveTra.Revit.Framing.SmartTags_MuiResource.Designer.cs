namespace BelveTra.Revit.SmartTags.Resources.BelveTra.Revit.SmartTags {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Ac_Revit_SmartTags_MuiResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Ac_Revit_SmartTags_MuiResource() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelveTra.Revit.SmartTags.Resources.BelveTra.Revit.SmartTags.BelveTra.Revit.SmartTags" +
                            ".MuiResource", typeof(Ac_Revit_SmartTags_MuiResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tagging failed.
        /// </summary>
        internal static string captionTaggingFailed {
            get {
                return ResourceManager.GetString("captionTaggingFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete Tags in View.
        /// </summary>
        internal static string deleteTagsInView {
            get {
                return ResourceManager.GetString("deleteTagsInView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To work correctly, the delete command is it often should be run in the workshop.
        /// </summary>
        internal static string deleteTagsInViewTooltip {
            get {
                return ResourceManager.GetString("deleteTagsInViewTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot tag in 3D Views!.
        /// </summary>
        internal static string messageCannotTagIn3dViews {
            get {
                return ResourceManager.GetString("messageCannotTagIn3dViews", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Smart Tags manager.
        /// </summary>
        internal static string openConfigurations {
            get {
                return ResourceManager.GetString("openConfigurations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Smart Tags Manager. Labeling configuration.
        /// </summary>
        internal static string openConfigurationsTooltip {
            get {
                return ResourceManager.GetString("openConfigurationsTooltip", resourceCulture);
            }
        }

        internal static string SelectSmartTagsConfiguration {
            get {
                return ResourceManager.GetString("SelectSmartTagsConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Smart Tags.
        /// </summary>
        internal static string smartTags {
            get {
                return ResourceManager.GetString("smartTags", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to stags.
        /// </summary>
        internal static string stagsConfigListboxTitle {
            get {
                return ResourceManager.GetString("stagsConfigListboxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to stagsConfigTitle.
        /// </summary>
        internal static string stagsConfigTitle {
            get {
                return ResourceManager.GetString("stagsConfigTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tag Elements in View.
        /// </summary>
        internal static string tagElementsInView {
            get {
                return ResourceManager.GetString("tagElementsInView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Labels all elements in the current view as per attached Revit Tags to that category of elements by attached Tag.
        /// </summary>
        internal static string tagElementsInViewTooltip {
            get {
                return ResourceManager.GetString("tagElementsInViewTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change/Update Tags in View.
        /// </summary>
        internal static string updateTagsInView {
            get {
                return ResourceManager.GetString("updateTagsInView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete all elements&apos; Tags in view and adds tags again.
        /// </summary>
        internal static string updateTagsInViewTooltip {
            get {
                return ResourceManager.GetString("updateTagsInViewTooltip", resourceCulture);
            }
        }
    }
}
