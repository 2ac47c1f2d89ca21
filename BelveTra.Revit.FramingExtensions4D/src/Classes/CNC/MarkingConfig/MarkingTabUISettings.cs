/*
 * Groups WPF Visibility values, one for each marking option control, that decide whether the
 * control is shown on a tab. A new instance shows most controls and collapses a few.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
	public class MarkingTabUISettings
	{
		//position elements settings
		public Visibility EnablePrintElementPositionMarkingVisible { get; set; } = Visibility.Visible;
		public Visibility PrintElementPositionMarkingVisible { get; set; } = Visibility.Visible;
		public Visibility MarkingTextSettingsVisible { get; set; } = Visibility.Visible;
		public Visibility MarkingTextSizeVisible { get; set; } = Visibility.Visible;
		public Visibility MarkingTextPositionVisible { get; set; } = Visibility.Visible;
		public Visibility PositionElementMarkingTextSettingsVisible { get; set; } = Visibility.Visible;
		public Visibility PositionElementMarkingTextSizeVisible { get; set; } = Visibility.Visible;
		public Visibility PrintElementPositionSideLayoutMarkingVisible { get; set; } = Visibility.Visible;
		/// <summary>
		/// These four options start Collapsed rather than Hidden. In WPF, a Collapsed control takes
		/// no layout space, so the remaining controls close up around it until a caller sets it to
		/// Visible.
		/// </summary>
		public Visibility PrintDetailPositionLinesVisible { get; set; } = Visibility.Collapsed;
		public Visibility MoveOverlappingPositionMarksVisible { get; set; } = Visibility.Collapsed;
		public Visibility ProjectLeftElementPositionSideLayoutMarkingVisible { get; set; } = Visibility.Collapsed;
		public Visibility ProjectRightElementPositionSideLayoutMarkingVisible { get; set; } = Visibility.Collapsed;
		public Visibility PrintElementPositionGroupVisible { get; set; } = Visibility.Visible;
		public Visibility PrintElementPositionVisible { get; set; } = Visibility.Visible;
		public Visibility IncludeRotatedPrintElementPositionVisible { get; set; } = Visibility.Visible;
		public Visibility IncludeWithCutEndsPrintElementPositionVisible { get; set; } = Visibility.Visible;

		/// <summary>
		/// The whole annotation tab starts collapsed, while the position and text options around it
		/// start visible.
		/// </summary>
		public Visibility ElementAnnotationTabVisible { get; set; } = Visibility.Collapsed;

		/// <summary>
		/// The BTL text options and text height or offset options all start Visible.
		/// </summary>
		public Visibility MarkingTextYesNoBtlVisible { get; set; } = Visibility.Visible;
		public Visibility MarkingTextVerticalBtlVisible { get; set; } = Visibility.Visible;
		public Visibility MarkingTextHorizontalBtlVisible { get; set; } = Visibility.Visible;
		public Visibility ElementMarkingHeightOfTextVisible { get; set; } = Visibility.Visible;
		public Visibility PositionElementMarkingHeightOfTextVisible { get; set; } = Visibility.Visible;
		public Visibility ElementMarkingTextCrossMeasOffsetVisible { get; set; } = Visibility.Visible;
	}
}
