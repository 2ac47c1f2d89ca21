/*
 * Collects smart detail insertion report entries in static lists and shows them in a report
 * dialog. Callers reset state with Init, then set the current element with InitCurrent and the
 * configuration name with InitCurrentSDCName before logging. The overloads without a parent
 * element attach MainElement to each entry. The overloads taking a parent element skip entries
 * already logged with the same configuration, rule, message and element. Both report methods sort
 * by view name and return the dialog result.
 */
using Ac.Mui;
using BelveTra.Common.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem.SmartDetailsErrorManager;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
	public static class SmartDetailsErrorLoger
	{
		/// <summary>
		/// Init replaces this list rather than clearing it, so anything still holding the old
		/// reference, such as a SmartDetailsErrorLogerVM built earlier, keeps seeing the old
		/// entries.
		/// </summary>
		public static List<SmartDetailsErrorLogItem> LogItems = new List<SmartDetailsErrorLogItem>();
		public static string SDCName = "-Various-";
		/// <summary>
		/// Holds every name passed to InitCurrentSDCName, duplicates included; the view model
		/// dedupes it to decide between one name and "-Various-".
		/// </summary>
		public static List<string> SDCNames = new List<string>();

		static public Element MainElement;
		public static void Init()
		{
			LogItems = new List<SmartDetailsErrorLogItem>();
			SDCName = "-Various-";
			SDCNames = new List<string>();
		}
		public static void InitCurrent(Element mainElement)
		{
			MainElement = mainElement;
		}
		public static void InitCurrentSDCName(string sdcName)
		{
			SDCName = sdcName;
			SDCNames.Add(sdcName);
		}
		/// <summary>
		/// Returns true without showing anything when no ErrorOnInstanceLevel or
		/// MassCalculatingError entry exists; otherwise it returns the result the dialog closes
		/// with.
		/// </summary>
		public static bool ShowReportIfHasAnyItems()
		{
			if (LogItems.Any(logItem => logItem.TypeOfLogItem == SDReportItemType.ErrorOnInstanceLevel || logItem.TypeOfLogItem == SDReportItemType.MassCalculatingError))
			{
				SortForReport();
				var sdr = new SmartDetailsReport("");
				sdr.Title = "Inserted Smart Details Report";
				sdr.groupboxInfo.Visibility = System.Windows.Visibility.Visible;
				sdr.BindWindowSettingsToFile("ReportWindowSettings.xml");
				// An empty list gets a compact 366 by 205 window; any entries switch to minimum
				// bounds of 800 by 400 so the table has room.
				if (LogItems.Count == 0 || LogItems.Select(x => x.ElementIdInteger).Distinct().Count() == 0)
				{
					sdr.Width = 366;
					sdr.Height = 205;
				}
				else
				{
					sdr.MinWidth = 800;
					sdr.MinHeight = 400;
				}

				sdr.ShowDialog();
				return sdr.DialogResult.Value;
			}
			return true;
		}
		private static void SortForReport()
		{
			try
			{
				LogItems = LogItems.OrderBy(x => x.ViewName).ToList();
			}
			catch { }
		}
		public static bool ShowReport()
		{
			SortForReport();
			var sdr = new SmartDetailsReport("");
			sdr.Title = "Inserted Smart Details Report";
			sdr.BindWindowSettingsToFile( "ReportWindowSettings.xml");
			if (LogItems.Count == 0 || LogItems.Select(x => x.ElementIdInteger).Distinct().Count() == 0)
			{
				sdr.Width = 366;
				sdr.Height = 205;
			}
			else
			{
				// Unlike the conditional report, width is bounded to 800–1000 and height is pinned
				// at 400, because its minimum and maximum match.
				sdr.MinWidth = 800;
				sdr.MaxWidth = 1000;
				sdr.MinHeight = 400;
				sdr.MaxHeight = 400;
			}

			sdr.ShowDialog();
			return sdr.DialogResult.Value;
		}



		private static void PrepareForReport()
		{
			try
			{
				LogItems = LogItems.Distinct(new SmartDetailsErrorLogItemComparer()).ToList();
				LogItems = LogItems.OrderBy(x => x.ViewName).ToList();
			}
			catch { }
		}






		public static void Log(SDReportItemType typeOfLogItem, string configurationName, SDRule currentRule)
		{
			try
			{
				var message = GetMessage(typeOfLogItem, "");

				LogItems.Add(new SmartDetailsErrorLogItem(MainElement, message, typeOfLogItem, configurationName, currentRule));
			}
			catch { }
		}



		public static void Log(SDReportItemType typeOfLogItem, Autodesk.Revit.DB.View v, string subMessage, string configurationName, SDRule currentRule)
		{
			try
			{
				var message = GetMessage(typeOfLogItem, subMessage);
				LogItems.Add(new SmartDetailsErrorLogItem(MainElement, message, v, typeOfLogItem, configurationName, currentRule));
			}
			catch { }

		}
		public static void Log(SDReportItemType typeOfLogItem, string subMessage, string configurationName, SDRule currentRule)
		{
			try
			{
				var message = GetMessage(typeOfLogItem, subMessage);
				LogItems.Add(new SmartDetailsErrorLogItem(MainElement, message, typeOfLogItem, configurationName, currentRule));
			}
			catch { }
		}

		private static string GetMessage(SDReportItemType typeOfLogItem, string subMessage)
		{
			var logItemMessage = GetString(typeOfLogItem);
			// The newline is added only when both parts are non-blank: ErrorOnInstanceLevel with
			// sub-message "X" gives the localized warning, a newline, then "X", while other types
			// give just "X".
			if (!string.IsNullOrWhiteSpace(logItemMessage) && !string.IsNullOrWhiteSpace(subMessage))
			{
				logItemMessage += "\n";
			}
			logItemMessage += subMessage;
			return logItemMessage;
		}

		static string GetString(SDReportItemType typeOfLogItem)
		{
			try
			{
				switch (typeOfLogItem)
				{
					case SDReportItemType.ErrorOnInstanceLevel:
						return Localization.GetString( "warnSomeDetailsNotInserted" );
				}
			}
			catch { }
			return "";
		}
		public static void Log(SDReportItemType reportItemType, Tuple<ElementId, Element, SmartDetailsErrorReason> elementsWithMAssError, Element parentElement
			, string configurationName, string message, SDRule currentRule = null)
		{
			try
			{
				var dataTable = CreateDataTableErrorMessages(elementsWithMAssError, "Warning Message", parentElement,  currentRule);

				// Without a rule, the entry is filed under the localized mass-calculating label,
				// which is also the rule name used in the duplicate check below.
				var ruleName = Localization.GetString("labelMassCalculating");
				if (currentRule != null)
				{
					ruleName = currentRule.RuleName;
				}
				// Only the first entry for a given configuration, rule name, message and parent
				// element id is kept; repeats are dropped silently.
				var sdle = LogItems.Find(x => x.ConfigurationName == configurationName
				&& x.RuleName == ruleName
				&& x.Message == message
				&& parentElement.Id.IntegerValue == x.ElementIdInteger);
				if (sdle == null)
				{
					LogItems.Add(new SmartDetailsErrorLogItem(parentElement, message, reportItemType, configurationName, currentRule));
				}
			}
			catch { }
		}
		public static SmartDetailsErrorLogItem Log(SDReportItemType reportItemType, Tuple<ElementId, Element, SmartDetailsErrorReason> elementsWithError, Element parentElement
			, string configurationName, SDRule currentRule)
		{
			try
			{
				var dataTable = CreateDataTableErrorMessages(elementsWithError, "Warning Message", parentElement, currentRule);
				// The message is built from the first row's first and fourth columns; an empty
				// table or a null rule throws, which is caught and yields null.
				var message = Localization.GetString( "warnSelectedDetail" ) + " " + dataTable.Rows[0][0].ToString() + " " + dataTable.Rows[0][3].ToString();
				var sdle = LogItems.Find(x => x.ConfigurationName == configurationName
				&& x.RuleName == currentRule.RuleName
				&& x.Message == message
				&& parentElement.Id.IntegerValue == x.ElementIdInteger);
				// Returns the newly added item, or null when an identical entry was already
				// logged.
				if (sdle == null)
				{
					SmartDetailsErrorLogItem newSDErrorLogItem = new SmartDetailsErrorLogItem(parentElement, message, reportItemType, configurationName, currentRule);
					LogItems.Add(newSDErrorLogItem);
					return newSDErrorLogItem;
				}
			}
			catch { }
			return null;
		}
	}
}
