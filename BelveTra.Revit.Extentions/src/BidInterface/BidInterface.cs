/*
 * Opens a TableDataFormatForm as a modal dialog over a DataGridView and the Revit UIApplication,
 * in three variants that differ in what the form gets: a task executor fetched by a fixed name
 * with a transaction flag, the same executor with a caption, or a caption with a null executor.
 */
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.Extentions.DrawDataTable;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using static BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor;

namespace BelveTra.Revit.Extentions.BidInterface
{
	public class BidInterface
	{		
		public static void DrawTable(DataGridView dgData, UIApplication uiApp, bool initTransaction4Modless)
		{
			// Both DrawTable overloads ask GetModellesTaskExecutor for the same name string.
			var form = new TableDataFormatForm(dgData, uiApp, GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
			// Set before ShowDialog, because ShowDialog blocks until the form closes.
			form.initTransaction4Modless = initTransaction4Modless;
			form.ShowDialog();
		}
		public static void DrawTable(DataGridView dgData, UIApplication uiApp, string caption)
		{
			var form = new TableDataFormatForm(dgData, uiApp, caption, GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
			form.ShowDialog();
		}

		public static void DrawTableModal(DataGridView dgData, UIApplication uiApp, string caption)
		{
			var form = new TableDataFormatForm(dgData, uiApp, caption,null);
			form.ShowDialog();
		}
	}
}
