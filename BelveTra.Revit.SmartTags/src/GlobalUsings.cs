// SmartTagsConfigManager names the utilities' AppDomainUtils namespace as a qualifier (AppDomainUtils.ConfigAppDomain).
global using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
