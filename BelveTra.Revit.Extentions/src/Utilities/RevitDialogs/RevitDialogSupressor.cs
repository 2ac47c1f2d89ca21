/*
 * Handlers for Revit's DialogBoxShowing event that answer certain dialogs without asking the user;
 * they act only once attached to that event. One matches a task dialog by its exact message text
 * in English, Russian or German and picks the first command link. The other answers the dialog
 * with id "1211" with result 1.
 */
using Autodesk.Revit.UI.Events;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.Utilities.RevitDialogs
{
    public class RevitDialogSupressor
    {
        /// <summary>
        /// Matched by exact string equality, including the double space after the first sentence. A
        /// difference in wording or another UI language is not matched. The list is public and
        /// mutable, so more texts can be added at run time.
        /// </summary>
        public static List<string> supressDialogTexts = new List<string>() {
            "There is no open view that shows any of the highlighted elements.  Searching through the closed views to find a good view could take a long time.  Continue?",
            "No good view could be found.",
            "Не существует открытого вида, на котором отображаются какие-либо из выделенных элементов. Поиск подходящего вида среди закрытых может занять много времени. Продолжить?",
            "Невозможно подобрать подходящий вид.",
            "Es gibt keine geöffnete Ansicht, die alle hervorgehobenen Elemente anzeigt. Das Durchsuchen der geschlossenen Ansichten für eine gute Ansicht kann einige Zeit in Anspruch nehmen. Fortfahren?",
            "Es wurde keine gute Ansicht gefunden."
        };

        public static void Application_DialogBoxShowing_NoGoodViewFound(object sender, DialogBoxShowingEventArgs e)
        {
            // Only task dialogs carry a Message; any other dialog fails the cast and is left
            // alone.
            TaskDialogShowingEventArgs args = e as TaskDialogShowingEventArgs;
            if (args != null)
            {
                bool isTargetDialogBox = supressDialogTexts.Any(x => x == args.Message);
                if (isTargetDialogBox)
                {
                    args.OverrideResult((int)Autodesk.Revit.UI.TaskDialogResult.CommandLink1);
                }
            }
        }

        internal static void Application_DialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            try
            {
                // Compares the dialog id string; every other dialog is left unanswered. Exceptions
                // are swallowed so that the handler never interrupts the event.
                if (e.DialogId == "1211")
                {
                    e.OverrideResult(1); // = Nikoj Cancel, samo Continue
                }
            }
            catch { }
        }
    }
}
