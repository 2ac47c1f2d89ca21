/*
 * Asks the user for an area calculation method in a dialog and turns the choice into an assembly
 * area calculator. The public entry point shows the dialog, then reads the confirmed settings and
 * filter from its view model. It passes the chosen calculation type to a private switch, which
 * wraps the matching per-frame calculator constructor in an AssemblyAreaCalculator.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Ac.Mui;
using System;
using System.Text;

using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area {
	public static class AssemblyAreaCalculatorFactory {
		public static IAssemblyAreaCalculator CreateWitUiPrompt(string title, Autodesk.Revit.DB.Document doc, out Predicate<Autodesk.Revit.DB.Element> validToDimensionPredicate, out bool userPickedConfig) {
			userPickedConfig = false;
			// Accept-all default, so callers still get a usable predicate when the dialog is
			// cancelled or fails.
			validToDimensionPredicate = new Predicate<Autodesk.Revit.DB.Element>(x => true);
			try {
				var vm = new SelectAreaCalculationMethodVm(doc);
				var view = new SelectAreaCalculationMethod {
					DataContext = vm,
					Title = title,
				};
				view.SelectMethodCombobox.LabelSelectValue.Text = Localization.GetString("globalCaptionSelectAreaCalculationMethod");
				if (view.ShowDialog() == true) {
					userPickedConfig = true;
					var data = vm.UpdateModel();
					validToDimensionPredicate = vm.GetFilterPredicate();
					return Create(data.DefaultCalculationType);
				}
			}
			catch {
			}
			// Reached on cancel or on any exception while building or showing the dialog; both out
			// values keep their defaults.
			return null;
		}

		private static IAssemblyAreaCalculator Create(FrameAreaCalculationType areaCalculationType) {
			switch(areaCalculationType) {
				case FrameAreaCalculationType.AreaIncludingOpenings:
					return new AssemblyAreaCalculator(new Func<FramingHost, TotalFrame, ICalculator>((FramingHost host, TotalFrame frame) => 
						new FrameAreaIncludingOpeningsCalculator(host, frame)));
				case FrameAreaCalculationType.AreaExcludingOpenings:
					return new AssemblyAreaCalculator(new Func<FramingHost, TotalFrame, ICalculator>((host, frame) => 
						new FrameAreaExcludingOpeningsCalculator(host, frame)));
			}
			// Calculation types without a case above return null.
			return null;
		}
	}
}
