/*
 * Updates noggings in passes: vertical then horizontal noggings chosen by the long-bay predicates,
 * the same pair by the short-bay predicates, a vertical pass for noggings other elements split,
 * then cut-opening noggings. A user cancel after a vertical pass, or a true result from a
 * horizontal pass, ends early returning true.
 */
using Ac.ProgressBar;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service
{
	public class UpdateNoggingsProcessMixupManager : UpdateNoggingsProcessManager
	{
		public UpdateNoggingsProcessMixupManager(Update.FramingUpdater framingUpdater) : base(framingUpdater)
		{
		}

		public override bool UpdateAllNoggings(
			List<OrientedXYZBox> realOpeningBoxes, List<OrientedXYZBox> openingBoxesRealHeight,
			List<Bounding.OrientedBoundingBoxFromElements> openingBoxesFromElements)
		{
			UpdateVerticalNoggings(realOpeningBoxes, NoggingMixupProcessBase.IsUseLongNoggingsVertical);
			if (Progress.IsShown && Progress.WasTerminatedByUser) return true;
			if (UpdateHorizontalNoggings(realOpeningBoxes,
				openingBoxesRealHeight, openingBoxesFromElements,
				NoggingMixupProcessBase.IsUseLongNoggings)) return true;
			UpdateVerticalNoggings(realOpeningBoxes, NoggingMixupProcessBase.IsUseShortNoggingsVertical);
			if (Progress.IsShown && Progress.WasTerminatedByUser) return true;
			if (UpdateHorizontalNoggings(realOpeningBoxes,
				openingBoxesRealHeight, openingBoxesFromElements,
				NoggingMixupProcessBase.IsUseShortNoggings)) return true;
			UpdateVerticalNoggings(realOpeningBoxes, NoggingMixupProcessBase.IsOtherElementsSplitMe);
			if (Progress.IsShown && Progress.WasTerminatedByUser) return true;

			// Any exception from the cut-opening pass is caught and ignored, so the method still
			// returns false.
			try
			{
				UpdateCutOpeningNoggings(realOpeningBoxes, openingBoxesRealHeight, openingBoxesFromElements);
			}
			catch
			{
			}

			// False means every pass ran without an early stop.
			return false;
		}
	}
}
