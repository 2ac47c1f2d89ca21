/*
 * Builds the summary figures for the insertion report from the logger's shared static state. The
 * constructor takes the configuration name, the project name and the element counts from
 * SmartDetailsErrorLoger. It then removes successful entries from the shared list, so the
 * displayed list no longer holds them and a later instance would count without them.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem.SmartDetailsErrorManager;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
	public class SmartDetailsErrorLogerVM
	{
		public string ProjectName
		{
			get { return projectName; }
			set { projectName = value; }
		}
		string projectName = "";

		public string SDCName
		{
			get { return sdcName; }
			set { sdcName = value; }
		}
		string sdcName = "-Various-";

		public int TotalPredefinedRules
		{
			get { return totalPredefinedRules; }
			set { totalPredefinedRules = value; }
		}
		int totalPredefinedRules = 6;

		/// <summary>
		/// Holds the same list object as SmartDetailsErrorLoger.LogItems at construction time, so
		/// removals made here also change the logger's list.
		/// </summary>
		public List<SmartDetailsErrorLogItem> LogItems = SmartDetailsErrorLoger.LogItems;

		public int WarningCount
		{
			get { return warningCount; }
			set { warningCount = value; }
		}
		int warningCount = 3;

		public int OkCount
		{
			get { return okCount; }
			set { okCount = value; }
		}
		int okCount = 1;

		public SmartDetailsErrorLogerVM()
		{
			if (LogItems != null)
			{
				SDCName = SmartDetailsErrorLoger.SDCName;
				// Repeated calls with the same name still show that name; only two or more
				// distinct names give "-Various-".
				if (SmartDetailsErrorLoger.SDCNames.Count > 1)
				{
					SmartDetailsErrorLoger.SDCNames = SmartDetailsErrorLoger.SDCNames.Distinct().ToList();
					if (SmartDetailsErrorLoger.SDCNames.Count > 1)
					{
						SDCName = "-Various-";
					}
				}
				var prItem = LogItems.FirstOrDefault(x => !(string.IsNullOrWhiteSpace(x.GetProjectName())));
				if (prItem != null)
				{
					ProjectName = prItem.GetProjectName();
				}
				var logItems = SmartDetailsErrorLoger.LogItems;

				var insertedElementsList = new List<int>();
				var successfulyInserted = logItems.FindAll(x => x.TypeOfLogItem == SDReportItemType.SuccessfulyInserted);
				var warningItems = logItems.FindAll(x => x.TypeOfLogItem == SDReportItemType.ErrorOnInstanceLevel
							|| x.TypeOfLogItem == SDReportItemType.MassCalculatingError);
				// Counts distinct element ids across all entries. Find returns 0 when nothing
				// matches, so an id is treated as new whenever the lookup yields 0. For entries on
				// elements 101, 101 and 205, the total is 2.
				foreach (var logItem in logItems)
				{
					var elementFromList = insertedElementsList.Find(x => x == logItem.ElementIdInteger);
					if (elementFromList == default)
					{
						insertedElementsList.Add(logItem.ElementIdInteger);
					}
				}
				TotalPredefinedRules = insertedElementsList.Count;
				insertedElementsList = new List<int>();
				foreach (var logItem in warningItems)
				{
					var elementFromList = insertedElementsList.Find(x => x == logItem.ElementIdInteger);
					if (elementFromList == default)
					{
						insertedElementsList.Add(logItem.ElementIdInteger);
					}
				}
				// Counts distinct elements with at least one error entry. With errors only on 205
				// in the example, WarningCount is 1 and OkCount below is 2 - 1 = 1.
				WarningCount = insertedElementsList.Count;
				var warningElementIds = new List<int>();
				foreach (var logItem in successfulyInserted)
				{
					var elementFromList = insertedElementsList.Find(x => x == logItem.ElementIdInteger);
					if (elementFromList == default)
					{
						warningElementIds.Add(logItem.ElementIdInteger);
					}
					else
					{
						if (elementFromList == default)
						{
							warningElementIds.Add(logItem.ElementIdInteger);
						}
						var warningElementFromList = warningElementIds.Find(x => x == logItem.ElementIdInteger);
					}
				}
				OkCount = TotalPredefinedRules - WarningCount;
				LogItems.RemoveAll(x => x.TypeOfLogItem == SDReportItemType.SuccessfulyInserted);
			}

		}
	}
}
