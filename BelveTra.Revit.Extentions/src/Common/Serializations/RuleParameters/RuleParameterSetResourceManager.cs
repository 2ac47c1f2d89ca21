using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	/// <summary>
	/// Points a rule parameter set to an image resource. Only the key and the base name are
	/// serialized; the manager itself is attached again after loading.
	/// </summary>
	public class RuleParameterSetResourceManager
	{
		/// <summary>
		/// Имя параметра в ресурсах с ключем который будет включен в набор
		/// </summary>
		public string Value;
		/// <summary>
		/// Имя ресурсов из которого будет взята картинка
		/// </summary>
		public string BaseName;
		/// <summary>
		/// Ресурс, один и тот же ресурс может содержать в себе несколько групп 
		/// </summary>
		[XmlIgnore] public ResourceManager Resource;

		public RuleParameterSetResourceManager()
		{
		}

		public RuleParameterSetResourceManager(string Value, ResourceManager Resource)
		{
			this.Value = Value;
			// The base name is stored so that the manager can be found again by that name after
			// deserialization.
			BaseName = Resource.BaseName;
			this.Resource = Resource;
		}

		/// <summary>
		/// Returns null when the resource is not attached, the key is absent, or the entry is not
		/// an Image.
		/// </summary>
		public Image GetImageDefault()
		{
			try
			{
				ResourceSet resourceSet =
					Resource.GetResourceSet(CultureInfo.CurrentCulture, true, true);
				foreach (DictionaryEntry entry in resourceSet)
				{
					if (entry.Key.ToString() == Value)
					{
						Image oimage = entry.Value as Image;
						if (oimage != null)
						{
							return oimage;
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		public Image GetImageDefault(string name)
		{
			try
			{
				ResourceSet resourceSet =
					Resource.GetResourceSet(CultureInfo.CurrentCulture, true, true);
				foreach (DictionaryEntry entry in resourceSet)
				{
					if (entry.Key.ToString() == name)
					{
						Image oimage = entry.Value as Image;
						if (oimage != null)
						{
							return oimage;
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
