/*
 * Serialized configuration of rule-parameter fields with a data set and a version number. It is
 * loaded from the application data store under a file name with an underscore prefix.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	public class RuleParameterConfiguration
	{
		public RuleParameterConfigurationFields Fields;
		public DataSet Data;
		public int Version;
		//чтобы возможно было сохранить конфигурацию
		[XmlIgnore] public DataSet FieldDataSources;

		/// <summary>
		/// For example, fileName cfg.xml reads _cfg.xml. Any deserialization failure returns null.
		/// </summary>
		public static RuleParameterConfiguration InitFromApplicationData(string fileName)
		{
			try
			{
				var config1 = ApplicationData
					.DeserializeXml(typeof(RuleParameterConfiguration), @"_" + fileName) as RuleParameterConfiguration;
				return config1;
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
