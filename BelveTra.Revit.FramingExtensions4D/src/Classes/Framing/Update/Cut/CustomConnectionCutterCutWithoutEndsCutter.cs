/*
 * Picks the beams for a custom connection cut that the with-ends cutter would leave out. It takes
 * the base selection, lets a with-ends cutter built from the same arguments choose its share of
 * that selection, and returns the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
	public class CustomConnectionCutterCutWithoutEndsCutter : CustomConnectionCutter
	{
		private readonly CustomConnectionCutWithEndsCutter _endCutter;

		public CustomConnectionCutterCutWithoutEndsCutter(CustomConnectionBase customConnection,
													List<FamilyInstance> customConnectionBeams,
													IEnumerable<FamilyInstance> beamsToCut, bool useUnCut = false)
													: base(customConnection, customConnectionBeams, beamsToCut, useUnCut)
		{
			_endCutter = new CustomConnectionCutWithEndsCutter(customConnection, customConnectionBeams, beamsToCut, useUnCut);
		}

		protected override IEnumerable<FamilyInstance> GetBeamsToCut(IEnumerable<FamilyInstance> beamsToCut, FamilyInstance cuttingElement)
		{
			var beams = base.GetBeamsToCut(beamsToCut, cuttingElement).ToList();

			var beamsWithEnds = _endCutter.GetBeamsToCutPublic(beams, cuttingElement);

			// Except also removes duplicate beams from the result and keeps the base order of the
			// rest.
			return beams.Except(beamsWithEnds);
		}
	}
}
