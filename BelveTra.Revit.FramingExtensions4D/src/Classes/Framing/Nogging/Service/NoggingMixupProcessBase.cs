using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service
{
	public class NoggingMixupProcessBase
	{
		/// <summary>
		/// Use the length of the Short Bays for the horizontal noggings (for Long Noggings Process).
		/// </summary>
		public static bool IsUseShortNoggings(NoggingsManager nm)
		{
			// True when short bays are set or the long-bay count says to use bays, so long
			// noggings are used only when both are false.
			return nm.Settings.Settings.IsShortBays() || LongBayCountManager.UseBaysForLongNoggings(nm.Settings.Settings);
		}

		/// <summary>
		/// Use the length of the Long Bays for the horizontal noggings (for Long Noggings Process).
		/// </summary>
		public static bool IsUseLongNoggings(NoggingsManager nm)
		{
			return !IsUseShortNoggings(nm);
		}

		/// <summary>
		/// Vertical Trimmers that all nogging types has the dense not bigger than settings (for Long Noggings Process).
		/// </summary>
		public static bool IsUseShortNoggingsVertical(NoggingsManager nm)
		{
			// Splitting by other elements also counts as short here, so such noggings never take
			// the long vertical pass.
			return nm.Settings.Settings.IsShortBays() || nm.Settings.Settings.OtherElementsSplitsThisNogging;
		}

		/// <summary>
		/// Vertical Trimmers that the dense of nogging is bigger than settings (for Long Noggings Process).
		/// </summary>
		public static bool IsUseLongNoggingsVertical(NoggingsManager nm)
		{
			return !IsUseShortNoggingsVertical(nm);
		}

		/// <summary>
		/// Noggings spliting other elements (collumns) (for Long Noggings Process).
		/// </summary>
		public static bool IsOtherElementsSplitMe(NoggingsManager nm)
		{
			// Same flag as in IsUseShortNoggingsVertical, so these noggings also match the short
			// vertical predicate.
			return nm.Settings.Settings.OtherElementsSplitsThisNogging;
		}
	}
}
