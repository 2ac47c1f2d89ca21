/*
 * Reads and sets a Revit view's name, returning an empty string or leaving the name unchanged when
 * the view is null or the call throws.
 */
using Autodesk.Revit.DB;

using System;

namespace BelveTra.ElementUtils
{
	public static class ViewExtensions
	{
		public static string GetViewName(this Autodesk.Revit.DB.View v)
		{
			try
			{
				if (v != null)
				{
					return v.Name;
				}
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}

		public static void SetViewName(this Autodesk.Revit.DB.View v, string name)
		{
			try
			{
				if (v != null)
				{
					v.Name = name;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
