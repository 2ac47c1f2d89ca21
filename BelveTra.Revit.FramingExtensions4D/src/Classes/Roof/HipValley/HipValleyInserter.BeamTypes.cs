/*
 * Picks, for one roof beam kind, the family types in a given list that may be used for it. Hip,
 * valley and ridge kinds are matched only by the text of the type's "Usage" parameter. Girder and
 * sleeper kinds try their Usage values first and fall back to a family name filter when none
 * match, and every other kind goes straight to the name filter. GetFamilyNameFilter builds those
 * names from the configured short prefix, and ElementFilterUtils does the filtering itself, with
 * wood as the structural material.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
	// Piece of HipValleyInserter split off (unchanged behaviour): which beam types of the model may
	// be used for each roof beam kind. The configurations read it; it builds without the inserter.
	public partial class HipValleyInserter
	{
		public static List<FamilySymbol> GetAvailableFamilySymbolsByRoofBeamType(List<FamilySymbol> beamTypes, RoofBeamType beamRoofbeamType)
		{
			// The comparison is exact, so a type whose Usage differs in case or spacing is not
			// returned. These three kinds have no name fallback, so an empty list comes back
			// instead.
			if (beamRoofbeamType == RoofBeamType.Hip)
			{
				return beamTypes.Where(x => x.GetParameterValueString("Usage") == "Hip Rafter")
					.ToList();
			}
			else if (beamRoofbeamType == RoofBeamType.Valley)
			{
				return beamTypes.Where(x => x.GetParameterValueString("Usage") == "Valley Rafter")
					.ToList();
			}
			else if (beamRoofbeamType == RoofBeamType.Ridge)
			{
				return beamTypes.Where(x => x.GetParameterValueString("Usage") == "Ridge Joist")
					.ToList();
			}
			else if (beamRoofbeamType == RoofBeamType.Girder)
			{
				var result = beamTypes.Where(x => x.GetParameterValueString("Usage") == "Girder Joist"
				|| x.GetParameterValueString("Usage") == "Girder").ToList();
				// Only an empty Usage match switches to the name filter. If even one type carries
				// "Girder Joist" or "Girder", the types matched by name are left out.
				if (result.IsNullOrEmptyIList())
				{
					var filter = GetFamilyNameFilter(beamRoofbeamType);
					result = ElementFilterUtils.FilterOutFamilySymbols(beamTypes, filter, null, StructuralMaterialType.Wood);
				}
				return result;
			}
			else if (beamRoofbeamType == RoofBeamType.Sleeper)
			{
				var result = beamTypes.Where(x => x.GetParameterValueString("Usage") == "Board"
				|| x.GetParameterValueString("Usage") == "Sleeper").ToList();
				if (result.IsNullOrEmptyIList())
				{
					var filter = GetFamilyNameFilter(beamRoofbeamType);
					result = ElementFilterUtils.FilterOutFamilySymbols(beamTypes, filter, null, StructuralMaterialType.Wood);
				}
				return result;
			}
			else
			{
				// Covers every remaining kind, for example Trimmer or EdgeRafter, which never look
				// at Usage.
				var filter = GetFamilyNameFilter(beamRoofbeamType);
				return ElementFilterUtils.FilterOutFamilySymbols(beamTypes, filter, null, StructuralMaterialType.Wood);
			}
		}

		private static List<string> GetFamilyNameFilter(RoofBeamType roofBeamType)
		{
			var prefix = GLOBAL_PARAMETERS.CONF_PREFIX_SHORT;
			var hipRafterFilterName = prefix + "_Roof_Frame_Hip Rafter";
			var valleyRafterFilterName = prefix + "_Roof_Frame Valley Rafter";
			var ridgeBeamFilterName = prefix + "_Rafter_Ridge Beam";
			var roofBoardFilterName = prefix + "_Rafter_Roof Beam";
			var commonRafterFilterName = prefix + "_Rafter_Common Rafter";
			var trimmerFilterName = prefix + "_Rafter_Trimmer";
			var girderFilterName = prefix + "_Rafter_Girder Beam";
			var sleeperFilterName = prefix + "_Rafter_Sleeper";
			// Each kind yields one name, except EdgeRafter, which accepts both the roof board and
			// the common rafter names. Any kind not listed falls back to the common rafter name.
			List<string> filters = new List<string>();
			if (roofBeamType == RoofBeamType.Hip)
			{
				filters.Add(hipRafterFilterName);
			}
			else if (roofBeamType == RoofBeamType.Valley)
			{
				filters.Add(valleyRafterFilterName);
			}
			else if (roofBeamType == RoofBeamType.Ridge)
			{
				filters.Add(ridgeBeamFilterName);
			}
			else if (roofBeamType == RoofBeamType.Trimmer)
			{
				filters.Add(trimmerFilterName);
			}
			else if (roofBeamType == RoofBeamType.EdgeRafter)
			{
				filters.Add(roofBoardFilterName);
				filters.Add(commonRafterFilterName);
			}
			else if (roofBeamType == RoofBeamType.Girder)
			{
				filters.Add(girderFilterName);
			}
			else if (roofBeamType == RoofBeamType.Sleeper)
			{
				filters.Add(sleeperFilterName);
			}
			else
			{
				filters.Add(commonRafterFilterName);
			}
			return filters;
		}
	}
}
