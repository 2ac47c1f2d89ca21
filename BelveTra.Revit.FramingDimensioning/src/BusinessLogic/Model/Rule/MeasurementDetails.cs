/*
 * Per-direction dimensioning options for one measurement: whether to measure, which side,
 * dimension and tag types, text note, total-reference mode and a reference-plane name filter.
 * MeasurementDetails adds joining and grouping on top of these. The base constructor fills the
 * type slots and the text note with new objects and sets the default sides.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
	public class MeasurementDetails : MeasurementDetailsBase
	{
		public bool JoinMeasurements { get; set; }
		public GroupingConfiguration Grouping { get; set; }

		public MeasurementDetails()
		{
			Grouping = new GroupingConfiguration();
		}
	}
	public class MeasurementDetailsBase
	{
		public bool Measure { get; set; }
		public MeasureSide MeasurementsSide { get; set; }
		public VerticalDirection HorizontalDimensionSide { get; set; }
		public HorizontalDirection VerticalDimensionSide { get; set; }
		public DisplayModel DimensionType { get; set; }
		public TextNoteText TextNoteText { get; set; }
		public DisplayModel TagType { get; set; }
		public bool OnlyMeasureTwoReferencesClosestToStartEnd { get; set; }
		public bool DontAddReferencesFromTotalMeasurements { get; set; }
		private AddTotalMeasurementMode? _addTotalMeasurementsMode = AddTotalMeasurementMode.Unspecified;
		/// <summary>
		/// On the first read while Unspecified, the mode is derived from
		/// DontAddReferencesFromTotalMeasurements (true gives None, false gives FirstAndLast) and
		/// stored. After that, changes to the bool no longer affect it unless Unspecified is
		/// assigned again.
		/// </summary>
		public AddTotalMeasurementMode AddTotalMeasurementsMode
		{
			get
			{
				if (_addTotalMeasurementsMode == AddTotalMeasurementMode.Unspecified)
				{
					if (DontAddReferencesFromTotalMeasurements)
						_addTotalMeasurementsMode = AddTotalMeasurementMode.None;
					else
						_addTotalMeasurementsMode = AddTotalMeasurementMode.FirstAndLast;
				}
				return _addTotalMeasurementsMode.Value;
			}
			set { _addTotalMeasurementsMode = value; }
		}
		public TotalDiagonalDimensionMode TotalDiagonalDimensionMode { get; set; }

		public string ReferencePlaneNameFilter { get; set; } = "sdim";
		public MeasurementDetailsBase()
		{
			Initialize();
		}

		private void Initialize()
		{
			DimensionType = new DisplayModel();
			TagType = new DisplayModel();


			MeasurementsSide = MeasureSide.Left;
			HorizontalDimensionSide = VerticalDirection.Bottom;
			VerticalDimensionSide = HorizontalDirection.Left;


			TextNoteText = new TextNoteText();

		}
		/// <summary>
		/// Splits the filter on commas and semicolons, trims each part and drops empty ones, so
		/// "sdim; a,,b " gives sdim, a, b. A null or blank filter gives an empty list.
		/// </summary>
		public List<string> GetReferencePlaneAllowedNames()
		{
			var result = new List<string>();
			try
			{
				if (!String.IsNullOrWhiteSpace(ReferencePlaneNameFilter))
				{
					result = ReferencePlaneNameFilter.Split(new char[] { ',', ';' })
						.Select(x => x.Trim()).ToList();
					result.RemoveAll(string.IsNullOrWhiteSpace);
				}
			}
			catch { }
			return result;
		}
	}
}
