/*
 * Holds the configured field list and the name of the key field, with a lookup by exact field
 * name.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	public class RuleParameterConfigurationFields
	{
		public List<RuleParameterConfigurationField> Fields;
		public string KeyFieldName;

		/// <summary>
		/// Returns the first match; null when none matches or Fields is null.
		/// </summary>
		public RuleParameterConfigurationField GetField(string fieldName)
		{
			try
			{
				foreach (RuleParameterConfigurationField curField in Fields)
				{
					if (curField.Name == fieldName)
					{
						return curField;
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
