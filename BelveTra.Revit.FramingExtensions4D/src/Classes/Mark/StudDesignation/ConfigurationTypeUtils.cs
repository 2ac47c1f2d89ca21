/*
 * Static predicates that sort a ConfigurationType into groups such as siding, main frame or
 * frame-and-secondary, with no shared state. Most are plain equality tests. IsSidingConfiguration
 * builds on IsHorizontalSidingConfiguration, and IsSidingNoggings adds StudType checks on top of
 * the siding test.
 */
using System.Windows.Controls;

using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using ComboBox = System.Windows.Controls.ComboBox;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
	public static class ConfigurationTypeUtils
	{
		public static bool IsSidingConfiguration(this ConfigurationType ct)
		{
			// Siding means horizontal Siding or VerticalSiding.
			return IsHorizontalSidingConfiguration(ct) || ct == ConfigurationType.VerticalSiding;
		}



		/// <summary>
		/// Only Siding counts here, so VerticalSiding returns false; IsSidingConfiguration adds it
		/// separately.
		/// </summary>
		public static bool IsHorizontalSidingConfiguration(this ConfigurationType ct)
		{
			return ct == ConfigurationType.Siding;

		}

		internal static bool IsFrameOrSecondary(ConfigurationType configurationType)
		{
			return configurationType == ConfigurationType.Wood || configurationType == ConfigurationType.SecondaryFrame;

		}

		public static bool IsOpeningSillHeaderExtensionsAllowed(ConfigurationType ct)
		{
			// Nailers also allow sill and header extensions, unlike IsFrameOrSecondary.
			return ct == ConfigurationType.Wood || ct == ConfigurationType.SecondaryFrame || ct == ConfigurationType.WoodNailer;
		}


		/// <summary>
		/// This is not an extension method, so call it as
		/// ConfigurationTypeUtils.IsVerticalSiding(ct).
		/// </summary>
		public static bool IsVerticalSiding(ConfigurationType ct)
		{
			return ct == ConfigurationType.VerticalSiding;
		}


		/// <summary>
		/// Only Wood counts, so SecondaryFrame returns false here but true in IsFrameOrSecondary.
		/// </summary>
		public static bool IsMainFrame(this ConfigurationType ct)
		{
			return ct == ConfigurationType.Wood;
		}



		public static bool IsSidingNoggings(this ConfigurationType ct, Classes.Mark.StudType studsType)
		{
			// Applies only to siding layers, and only to horizontal noggings or single vertical
			// noggings.
			return IsSidingConfiguration(ct) && (studsType.IsHorizontalNogging() || studsType.IsVerticalNoggingSingle());
		}


	}
}
