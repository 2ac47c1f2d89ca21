/*
 * CheckForValidName shows an information box titled with the component display name and returns
 * false when the name is null or empty, or when StringUtils.CheckForValidName returns true;
 * otherwise it returns true.
 */
using System.Text;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Utilities
{
	public static class StringUtilities
	{
		public static bool CheckForValidName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				MessageBox.Show(Localization.GetString("messageEmptyName"), BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}

			if (BelveTra.Utilities.StringUtils.CheckForValidName(name))
			{
				MessageBox.Show(Localization.GetString("messageValidSymbols"), BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return true;
		}
	}
}
