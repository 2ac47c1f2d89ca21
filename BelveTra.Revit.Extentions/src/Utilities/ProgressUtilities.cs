/*
 * Static wrapper around the Progress window. Most methods forward only when the window is shown,
 * and most catch every exception so progress calls cannot interrupt the caller's work. The shared
 * static flag AllowProgressChange gates status, comment, marquee and counter updates; the methods
 * that open the window with new text or a new caption set it back to true. A force argument lets
 * some calls ignore the flag. The ...ByMlCode variants resolve localized text first and then
 * delegate. InitCounter has no try/catch, so its exceptions reach the caller.
 */
using System;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Utilities
{
	public class ProgressUtilities
	{
		/// <summary>
		/// While false, status, comment, marquee and counter updates are ignored unless forced.
		/// Public, so any caller can change it.
		/// </summary>
		public static bool AllowProgressChange = true;
		public static void Show()
		{
			try
			{
				// An already open window is left as it is, so neither this overload nor the next
				// one changes the title or resets the bar.
				if (!Progress.IsShown)
				{
					Progress.Show(false);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Show(string title, bool reset)
		{
			try
			{
				if (!Progress.IsShown)
				{
					Progress.Show(title, reset);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Show(string statusText)
		{
			AllowProgressChange = true;

			try
			{
				// Always closes any open window first, ignoring errors, so the window reopens with
				// the component display name and a reset bar.
				Progress.Hide();
			}
			catch
			{ }

			try
			{
				string title = ConfigAppDomain.GetComponentDisplayName();
				Progress.Show(title, true);
				Progress.SetStatus(statusText);
			}
			catch (Exception)
			{
			}
		}

		public static void ShowByCode(string statusTextCode)
		{
			AllowProgressChange = true;

			try
			{
				// Resolves the text through TranslationUtilities rather than Localization.
				string statusText = TranslationUtilities.GetMessageText(statusTextCode);
				Show(statusText);
			}
			catch (Exception)
			{
			}
		}

		public static void SetProgressMargue(bool hideCancelButton = true, bool resetComment = true)
		{
			try
			{
				// The cancel button is hidden and the comment cleared only when the window is
				// shown and changes are allowed.
				if (Progress.IsShown && AllowProgressChange)
				{
					Progress.ProgressMargue();
					if (resetComment)
					{
						Progress.SetComment("");
					}
					if (hideCancelButton)
					{
						Progress.HideCancelButton();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public static void ProgressMargue()
		{
			try
			{
				if (Progress.IsShown && AllowProgressChange)
				{
					Progress.ProgressMargue();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shows a progress window with defined parameters. 
		/// </summary>
		/// <param name="caption">Window caption text..</param>
		/// <param name="reset">Reset progress bar value to 0</param>
		/// <param name="showCancel">Show cancel button.</param>
		public static void ShowProgress(string caption, bool reset, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				if (Progress.IsShown)
				{
					// Hides through the wrapper first so the new caption and reset value take
					// effect on a freshly opened window.
					ProgressUtilities.Hide();
				}
				Progress.Show(caption, reset);
				if (showCancel)
				{
					Progress.ShowCancelButton();
				}
			}
			catch
			{ }
		}

		public static void ShowProgress(bool reset)
		{
			try
			{
				if (!Progress.IsShown)
				{
					Progress.Show(reset);
				}
			}
			catch
			{ }
		}

		public static void ShowProgressByMlCode(string mlCode, bool reset = true, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				ProgressUtilities.ShowProgress(Localization.GetString(mlCode), reset, showCancel);
			}
			catch
			{ }
		}

		public static void ShowProgressMargue(string caption, bool reset, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				ProgressUtilities.ShowProgress(caption, reset, showCancel);
				// Marquee mode is set right after opening and is not gated by the flag, which has
				// just been set to true.
				Progress.ProgressMargue();
			}
			catch
			{ }
		}

		public static void ShowProgressByMlCodeMargue(string mlCode, bool reset, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				ProgressUtilities.ShowProgressMargue(Localization.GetString(mlCode), reset, showCancel);
			}
			catch
			{ }
		}

		public static void ShowProgressWithInit(string caption, int maximumValue, bool reset, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				ProgressUtilities.ShowProgress(caption, reset, showCancel);
				// Sets the counter's maximum after the window opens. Example: 50 means 50
				// IncrementProgressCounter calls reach the end.
				Progress.ProgressInit(maximumValue);
			}
			catch
			{ }
		}

		public static void ShowProgressWithInitByMlCode(string mlCode, int maximumValue, bool reset, bool showCancel = false)
		{
			try
			{
				AllowProgressChange = true;
				ProgressUtilities.ShowProgressWithInit(Localization.GetString(mlCode), maximumValue, reset, showCancel);
			}
			catch
			{ }
		}
		/// <summary>
		/// Increments the ProgressBarForm's progress counter.
		/// </summary>
		public static void IncrementProgressCounter(bool forceIncrement = false)
		{
			try
			{
				// forceIncrement advances the counter even while AllowProgressChange is false.
				if (Progress.IsShown && (AllowProgressChange || forceIncrement))
				{
					Progress.ProgressNext();
				}
			}
			catch
			{ }
		}

		public static bool WasTerminatedByUser()
		{
			bool returnResult = false;
			try
			{
				if (Progress.IsShown)
				{
					// Reports false when the window is not shown or the query throws.
					returnResult = Progress.WasTerminatedByUser;
				}
			}
			catch
			{ }
			return returnResult;
		}

		public static void SetStatusByMLCode(string mlCode)
		{
			try
			{
				if (Progress.IsShown && AllowProgressChange)
				{
					Progress.SetStatus(Localization.GetString(mlCode));
				}
			}
			catch
			{ }
		}

		public static void SetStatus(string message)
		{
			try
			{
				if (Progress.IsShown && AllowProgressChange)
				{
					Progress.SetStatus(message);
				}
			}
			catch
			{ }
		}

		public static void SetComment(string message, bool forceSetComment = false)
		{
			try
			{
				if (Progress.IsShown && (AllowProgressChange || forceSetComment))
				{
					Progress.SetComment(message);
				}
			}
			catch
			{ }
		}

		public static void SetCommentByMLCode(string mlCode, bool forceSetComment = false)
		{
			try
			{
				if (Progress.IsShown && (AllowProgressChange || forceSetComment))
				{
					Progress.SetComment(Localization.GetString(mlCode));
				}
			}
			catch
			{ }
		}

		public static void BringToFront()
		{
			try
			{
				// Brings the window forward only when it is not visible.
				if (!Progress.IsVisible)
				{
					Progress.BringToFront();
				}
			}
			catch
			{ }
		}

		public static void Hide(bool destroy)
		{
			try
			{
				if (Progress.IsShown)
				{
					Progress.Hide(destroy);
				}
			}
			catch
			{ }
		}

		public static void Hide()
		{
			try
			{
				if (Progress.IsShown)
				{
					Progress.Hide();
				}
			}
			catch
			{ }
		}

		public static void InitCounter(int maxCount, bool forceInit = false)
		{
			// Unlike the other methods, this has no try/catch.
			if (Progress.IsShown && (AllowProgressChange || forceInit))
			{
				Progress.ProgressInit(maxCount);
			}
		}

		/// <summary>
		/// Проверяет, отображается ли окно прогресса.
		/// </summary>
		/// <returns>false - если окно не отображается или произошла ошибка</returns>
		public static bool IsShown()
		{
			bool res;
			try
			{
				// Any exception is reported as false, matching "not shown".
				res = Progress.IsShown;
			}
			catch
			{
				return false;
			}
			return res;
		}

		public static void HideCancel()
		{
			try
			{
				// Hides the cancel button without checking whether the window is shown.
				Progress.HideCancelButton();
			}
			catch
			{ }
		}
	}
}
