/*
 * Code-behind for the numbering setup tab templates resource dictionary; it adds no behavior.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{
	public class NumberingSetupTabTemplates : ResourceDictionary
	{
		public NumberingSetupTabTemplates()
		{
		}
	}
}
