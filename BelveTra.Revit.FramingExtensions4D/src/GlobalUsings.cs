// The framing files name the configuration enums as Config.ConfigurationType (and other
// members of DataClasses.DefaultConfig.Config) from outside that namespace.
global using Config = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
// ... and the utilities' AppDomainUtils namespace as a qualifier (AppDomainUtils.ApplicationData).
global using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
