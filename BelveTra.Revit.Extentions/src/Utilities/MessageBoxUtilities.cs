/*
 * Wraps MessageBox.Show in helpers that all go through one private Show, which captions every box
 * with ConfigAppDomain.GetComponentDisplayName(). The void helpers drop the DialogResult; the
 * others return it so callers can branch on Yes, No or Cancel. Only ShowMessage1 can ask for a
 * topmost box.
 */
using System.Windows.Forms;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Utilities
{
	/// <summary>
	/// Message boxes captioned with the running component's name.
	/// </summary>
	public static class MessageBoxUtilities
	{
		public static void ShowMessage(string message, MessageBoxIcon icon)
		{
			// Same as ShowMessage1 with OK only and no topmost owner.
			ShowMessage1(message, icon);
		}

		/// <summary>
		/// Shows an OK box, or OK and Cancel when cancelBtn is set; bringToFront keeps it above other windows.
		/// </summary>
		public static void ShowMessage1(string message, MessageBoxIcon icon = MessageBoxIcon.Information, bool okBtn = true, bool cancelBtn = false, bool bringToFront = false)
		{
			// The button set depends on cancelBtn alone: OK, or OK and Cancel.
			Show(message, cancelBtn ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK, icon, bringToFront);
		}

		public static DialogResult ShowMessageYesNo(string message, MessageBoxIcon icon = MessageBoxIcon.Question)
		{
			return Show(message, MessageBoxButtons.YesNo, icon, false);
		}

		public static void ShowText(string message, MessageBoxIcon icon)
		{
			Show(message, MessageBoxButtons.OK, icon, false);
		}

		public static void ShowTextError(string message)
		{
			Show(message, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
		}

		public static DialogResult ShowTextYesNoCancel(string message)
		{
			return Show(message, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, false);
		}

		/// <summary>
		/// Gives the same box as ShowMessageYesNo with its default Question icon.
		/// </summary>
		public static DialogResult ShowTextYesNoVB(string message)
		{
			return Show(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question, false);
		}

		private static DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon, bool bringToFront)
		{
			if (!bringToFront)
				return MessageBox.Show(message, ConfigAppDomain.GetComponentDisplayName(), buttons, icon);
			// A TopMost Form is created only to own the box, so the box opens above other windows.
			// The form is never shown and is disposed once the box closes.
			using (var owner = new Form { TopMost = true })
				return MessageBox.Show(owner, message, ConfigAppDomain.GetComponentDisplayName(), buttons, icon);
		}
	}
}
