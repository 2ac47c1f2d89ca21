/*
 * Turns joint items into flat rectangle records for the preview canvas. Each item becomes as many
 * records as its Count, all carrying the item's layout values and a shared group id, and each
 * record gets its own polygon shape. Placement is not computed here; the records only copy the
 * values a layout step needs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// The symbolic members of a custom joint's 2D preview: one rectangle per member of each item,
    /// grouped by item, in the item's rotation, spacing, position and alignment.
    /// </summary>
    public class BeamsGenerator
    {
        /// <summary>
        /// Symbolic section of a member in the preview (canvas units), its width across the joint.
        /// </summary>
        public const double SymbolWidth = 20;
        /// <summary>
        /// Height of each rectangle in canvas units, twice SymbolWidth.
        /// </summary>
        public const double SymbolHeight = 40;

        public List<BeamItemOnGrid> Generate(IEnumerable<ItemInJoinVm> items, bool isSelectedOnly)
        {
            var result = new List<BeamItemOnGrid>();
            // A null sequence yields an empty result. Null items add nothing, and neither do
            // unselected items when isSelectedOnly is set.
            foreach (var item in items ?? new List<ItemInJoinVm>())
            {
                if (item == null || isSelectedOnly && !item.IsSelectedInUI)
                {
                    continue;
                }
                // A fresh id per item and per call ties that item's records together. An item with
                // Count 3 gives three records with IndexInGroup 0, 1 and 2, TotalCountInGroup 3
                // and the same GroupUid, while Count 0 or less gives none.
                var groupUid = Guid.NewGuid().ToString();
                for (int i = 0; i < item.Count; i++)
                {
                    result.Add(new BeamItemOnGrid
                    {
                        Rotate90 = item.Rotate90,
                        Rotate180 = item.Rotate180,
                        Spacing = item.Spacing,
                        Width = SymbolWidth,
                        Height = SymbolHeight,
                        Position = item.Position,
                        RotatedPosition = item.RotatedPosition,
                        AllignType = item.AllignType,
                        GroupAlignType = item.AllignType,
                        IndexInGroup = i,
                        TotalCountInGroup = item.Count,
                        GroupSpacing = item.Spacing,
                        GroupUid = groupUid,
                        IsSelectedInUI = item.IsSelectedInUI,
                        Poly = CreatePolygon(SymbolWidth, SymbolHeight, item.IsSelectedInUI),
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Each record gets its own Polygon because a WPF element can sit in only one parent panel.
        /// Corners run clockwise on screen from the origin (y grows downward), and the fill is
        /// orange when selected.
        /// </summary>
        protected static Polygon CreatePolygon(double width, double height, bool selected)
        {
            var polygon = new Polygon
            {
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Fill = selected ? Brushes.Orange : Brushes.BurlyWood,
            };
            polygon.Points.Add(new Point(0, 0));
            polygon.Points.Add(new Point(width, 0));
            polygon.Points.Add(new Point(width, height));
            polygon.Points.Add(new Point(0, height));
            return polygon;
        }
    }
}
