/*
 * Named collection of rule parameter sets stored as XML in the application data folder. Loading
 * reattaches what the XML does not carry. Each set's resource manager is found by base name in a
 * supplied list. Each parameter restores its type and display value for the document. Parameters
 * with a data source get their table from a supplied data set, looked up by name. Serialize writes
 * the collection back under the same name plus .xml.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;

using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;
using Serializer = BelveTra.Utilities.SerializationUtils.Serializer;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	public class RuleParameterSetSet
	{
		public List<RuleParameterSet> Items;
		public string Name;
		public string ConfigurationPrefix;
		/// <summary>
		/// Отображается в таблице WPF, в элементе вертикального стека и т.д.
		/// </summary>
		public string Caption;

		/// <summary>
		/// Returns the first set with an exact name match; null when none matches or Items is null.
		/// </summary>
		public RuleParameterSet GetRuleParameterSet(string name)
		{
			try
			{
				foreach (RuleParameterSet curSet in Items)
				{
					if (curSet.Name == name)
					{
						return curSet;
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// When rps is given, it is rebound instead of reading the file. A missing table or a
		/// failing SetData only skips that parameter. A set whose resource manager is not found
		/// keeps a null Resource. Any other exception returns null.
		/// </summary>
		public static RuleParameterSetSet Deserialize(string serializationName,
			List<ResourceManager> listResourceManager, DataSet dataTables, Document document,
			RuleParameterSetSet rps = null)
		{
			try
			{
				RuleParameterSetSet ps = rps;
				if (ps == null)
				{
					ps = ApplicationData.DeserializeXml(typeof(RuleParameterSetSet),
						serializationName + ".xml") as RuleParameterSetSet;
				}

				if (ps == null) return null;

				foreach (RuleParameterSet curSet in ps.Items)
				{
					if (curSet.Resource != null)
					{
						if (!string.IsNullOrEmpty(curSet.Resource.Value))
						{
							if (!string.IsNullOrEmpty(curSet.Resource.BaseName))
							{
								ResourceManager resourceManager = ResourcesUtilities.GetResourceManager(
									listResourceManager, curSet.Resource.BaseName);

								if (resourceManager != null)
								{
									curSet.Resource.Resource = resourceManager;
								}
							}
						}
					}

					foreach (RuleParameter curParameter in curSet.RuleParameters)
					{
						curParameter.SetDataFromSerialization(document);

						if (curParameter.DataSource != null)
						{
							DataTable dt = null;
							try
							{
								dt = dataTables.Tables[curParameter.DataSource.DataTableName];
								if (dt != null)
								{
									curParameter.DataSource.SetData(dt,
										RuleParameterSet.Selected_TableName);
								}
							}
							catch
							{
							}
						}
					}
				}

				return ps;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Writes serializationName plus .xml; exceptions propagate unchanged to the caller.
		/// </summary>
		public void Serialize(string serializationName)
		{
			try
			{
				ApplicationData.SerializeXml(this, serializationName + ".xml");
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Deserializes from s through Serializer with its third flag set; any exception gives
		/// null.
		/// </summary>
		public static RuleParameterSetSet Deserialize(string s)
		{
			try
			{
				return Serializer.DeserializeXml(s, typeof(RuleParameterSetSet), true) as RuleParameterSetSet;
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
