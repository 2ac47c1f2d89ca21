using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// The symbolic members of a wall reinforcement joint's preview: those of BeamsGenerator, each
    /// also as a bar section (a circle as wide as the member) for the reinforcement view.
    /// </summary>
    public class BeemsGeneratorReinforcement : BeamsGenerator
    {
        public List<BeamItemOnGrid> Generate(CustomJoinVm join)
        {
            var items = Generate(join?.Items, false);
            foreach (var item in items)
            {
                item.Round = new Ellipse
                {
                    Width = item.Width,
                    Height = item.Width,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    Fill = item.IsSelectedInUI ? Brushes.Orange : Brushes.SteelBlue,
                };
            }
            return items;
        }
    }
}
