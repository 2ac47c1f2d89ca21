/*
 * Computes an element's elevation relative to its host's level, taken at the point where the
 * element's location point projects onto the host's location curve, and writes it to a named
 * parameter. The list overload forwards each element to the single-element overload, which calls
 * the double-returning overload. Each overload swallows exceptions, and NaN marks a missing input
 * so nothing gets written. CreateSharedParameters temporarily points the application at a given
 * shared parameter file, creates every parameter in it bound to the given categories, then
 * restores the previous file name.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using Document = Autodesk.Revit.DB.Document;
using Level = Autodesk.Revit.DB.Level;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
	public class CalculateElevationFromHostLevelCommand
    {
        public static ToolStripMenuItem GetToolStripItem()
		{
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Name = "menuItemCalcElevationFromHostLevel";
			toolStripMenuItem.Size = new System.Drawing.Size(203, 22);
			// The localization key is the same string as the item's Name.
			toolStripMenuItem.Text = Localization.GetString("menuItemCalcElevationFromHostLevel");
			return toolStripMenuItem;
		}

		/// <summary>
		/// Does nothing for a null list or a blank parameter name. The single-element overload
		/// catches its own exceptions, so a failure on one element does not stop the rest.
		/// </summary>
		public static void CalculateElevation(List<Element> elements, string parameterName, StorageType st = StorageType.String)
		{
			try
			{
				if (elements != null && !string.IsNullOrWhiteSpace(parameterName))
				{
                    foreach (Element element in elements)
                    {
						CalculateElevation(element, parameterName, st);
					}
				}
			}
			catch
			{
			}
		}
		public static void CalculateElevation(Element el, string parameterName, StorageType st = StorageType.String)
		{
			try
			{
				if (el != null && !string.IsNullOrWhiteSpace(parameterName))
				{
					double elevation = CalculateElevation(el);
					if (!double.IsNaN(elevation))
					{
						// A String parameter receives the value converted to document length units
						// with rounding, as text. Any other storage type receives the raw API
						// value unconverted.
						if (st == StorageType.String)
						{
							elevation = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApiWithRounding(elevation, el.Document);
							ParameterUtilsAc.SetParameterValue(el, parameterName, elevation.ToString());
							return;
						}
						ParameterUtilsAc.SetParameterValue(el, parameterName, elevation);
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns NaN unless the element has a location point, a host, a recalculated host
		/// location curve and a host level. Example: a projected point with Z 10.0 and a level
		/// elevation of 3.0 give 7.0, in API units.
		/// </summary>
		public static double CalculateElevation(Element el)
		{
			double elevation = double.NaN;
			try
			{
				if (el != null)
				{
					XYZ locationPointPoint = LocationUtils.GetLocationPointPoint(el);
					if (locationPointPoint != null)
					{
						Element hostElement = ElementInfoCS.GetHostElement(el);
						if (hostElement != null)
						{
							Curve locationCurveCurveRecalculated = BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.GetLocationCurveCurveRecalculated(hostElement);
							if (locationCurveCurveRecalculated != null)
							{
								Level level = LevelUtils.GetLevel(hostElement, false);
								if (level != null)
								{
									// The height is read from the projection onto the host curve
									// rather than from the element's own point.
									XYZ pointProjected = ProjectionUtils.GetPointProjected(locationCurveCurveRecalculated, locationPointPoint);
									elevation = pointProjected.Z - level.Elevation;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return elevation;
		}
       
		/// <summary>
		/// The parameter group defaults to GroupTypeId.Data. Nothing happens when categories is
		/// null or empty, or when the file does not exist, and exceptions are swallowed.
		/// </summary>
		public static void CreateSharedParameters(Document doc, List<Category> categories, string fullFileName, string oriShared, ForgeTypeId pg = null, bool isTypeParameters = false)
		{
			if (pg == null)
			{
				pg = GroupTypeId.Data;
			}
			if (categories != null && categories.Count > 0)
			{
				try
				{
					if (File.Exists(fullFileName))
					{
						Dictionary<string, Dictionary<string, SharedParameters.Definition>> dictionary = new Dictionary<string, Dictionary<string, SharedParameters.Definition>>();
						CategorySet elementsCategories = new CategorySet();
						categories.ForEach((x) => elementsCategories.Insert(x));
                        // This changes the application-wide shared parameter file. The restore to
                        // oriShared below runs only if every step in between completes without an
                        // exception.
                        doc.Application.SharedParametersFilename = fullFileName;
						DefinitionFile definitionFile = doc.Application.OpenSharedParameterFile();
						if (definitionFile != null)
						{
							foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
							{
								// Definitions are grouped by shared parameter group name. Within a
								// group, a repeated parameter name replaces the earlier entry
								// through the indexer.
								dictionary.Add(definitionGroup.Name, new Dictionary<string, SharedParameters.Definition>());
								foreach (ExternalDefinition externalDefinition in definitionGroup.Definitions)
								{
									if (externalDefinition != null)
									{
                                        // Each definition keeps the external definition's name and
                                        // data type, and is bound to the whole category set with
                                        // group pg and the type-or-instance flag.
                                        dictionary[definitionGroup.Name][externalDefinition.Name] = new SharedParameters.Definition(externalDefinition.Name, externalDefinition.GetDataType(), elementsCategories, pg, true, isTypeParameters);
									}
								}
							}
						}
                        
						string createdParameters = string.Empty;
						if (elementsCategories != null && elementsCategories.Size > 0)
						{
							foreach (KeyValuePair<string, Dictionary<string, SharedParameters.Definition>> keyValuePair in dictionary)
							{
								// SharedParameters.CreateSharedParametersNew is called once per
								// group, with that group's definitions.
								SharedParameters.CreateSharedParametersNew(doc, fullFileName, keyValuePair.Key, keyValuePair.Value, false, false, true, false, false, false);
							}
							// The list of created parameters is read into createdParameters but never used
							// afterwards.
							createdParameters = SharedParameters.CreatedParameters;
						}
						doc.Application.SharedParametersFilename = oriShared;
					}
					else
					{
					}
				}
				catch { }
			}
		}

	}
}
