/*
 * Maps framing layer types to configuration types. GetAllowed filters a set of configurations by
 * their Ct for a layer type, and MapTo returns the ConfigurationType for a layer type. Both map
 * Paneling to SecondaryFrame. INVALID, Sheeting and Sheeting2 get no match, which is an empty
 * filter or NONE.
 */
using System.Collections.Generic;
using Ac.Revit.Framing4D.UI.ViewModels;

using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FramingCommonQualifiction
{
	public static class ConfigurationTypeToFrameLayerTypeMapper
	{

		public static List<FrameConfigurationBase> GetAllowed(IEnumerable<FrameConfigurationBase> configs, FrameLayerType ft)
		{
			List<FrameConfigurationBase> allowed = new List<FrameConfigurationBase>();

			// Any exception from the filtering, such as a null configs argument, is ignored and
			// leaves the list empty.
			try
			{
				switch (ft)
				{
					case FrameLayerType.INVALID:
						break;
					case FrameLayerType.Frame:
						allowed = configs.Where(x => x.Ct == ConfigurationType.Wood).ToList();
						break;
					case FrameLayerType.Sheeting:
						break;
					case FrameLayerType.Nailer:
						allowed = configs.Where(x => x.Ct == ConfigurationType.WoodNailer).ToList();
						break;
					case FrameLayerType.Siding:
						allowed=configs.Where(x => x.Ct == ConfigurationType.Siding).ToList();
						break;
					case FrameLayerType.VerticalSiding:
						allowed = configs.Where(x => x.Ct == ConfigurationType.VerticalSiding).ToList();
						break;
					case FrameLayerType.WoodLog:
						allowed = configs.Where(x => x.Ct == ConfigurationType.WoodLog).ToList();
						break;
					case FrameLayerType.Batting:
						allowed = configs.Where(x => x.Ct == ConfigurationType.Batting).ToList();
						break;
					case FrameLayerType.Sheeting2:
						break;
					case FrameLayerType.SecondaryFrame:
						allowed = configs.Where(x => x.Ct == ConfigurationType.SecondaryFrame).ToList();
						break;
					case FrameLayerType.Paneling:
						allowed = configs.Where(x => x.Ct == ConfigurationType.SecondaryFrame).ToList();
						break;
					default:
						break;
				}
			}
			catch
			{
			}


			// The "None" entry always goes at index 0, even when nothing matched or an exception
			// occurred. For example, Sheeting gives a list with only that one entry.
			allowed.Insert(0, FrameConfigurationBase.GetNone());

			return allowed;
		}


		/// <summary>
		/// Layer types without a configuration type give NONE, which RefreshControls treats as
		/// "keep the current filter".
		/// </summary>
		public static ConfigurationType MapTo(this FrameLayerType enu)
		{
			switch (enu)
			{
				case FrameLayerType.INVALID:
					break;
				case FrameLayerType.Frame:
					return ConfigurationType.Wood;
				case FrameLayerType.Sheeting:
					break;
				case FrameLayerType.Nailer:
					return ConfigurationType.WoodNailer;
				case FrameLayerType.Siding:
					return ConfigurationType.Siding;
				case FrameLayerType.VerticalSiding:
					return ConfigurationType.VerticalSiding;
				case FrameLayerType.WoodLog:
					return ConfigurationType.WoodLog;
				case FrameLayerType.Batting:
					return ConfigurationType.Batting;
				case FrameLayerType.Sheeting2:
					break;
				case FrameLayerType.SecondaryFrame:
					return ConfigurationType.SecondaryFrame;
				case FrameLayerType.Paneling:
					return ConfigurationType.SecondaryFrame;
				default:
					break;
			}

			return ConfigurationType.NONE;
		}
	}
}
