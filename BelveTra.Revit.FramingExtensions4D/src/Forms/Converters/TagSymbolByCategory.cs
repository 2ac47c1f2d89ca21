/*
 * Narrows the List of ElementAndIdAndName in values[0] to tag types whose category matches the tag
 * category for the element category id in values[1]. CatIdToTagId supplies that mapping, and
 * Convert removes every non-null element whose category differs, returning a new array. A missing
 * or invalid category id, one value or fewer, or a failure while filtering returns values[0] as
 * given.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class TagSymbolByCategory : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values.Length > 1)
                {
                    var el = ((List<ElementAndIdAndName>)values[0]).ToList();
                    if (values[1] is Autodesk.Revit.DB.ElementId)
                    {
                        var catId = (Autodesk.Revit.DB.ElementId)values[1];
                        if (catId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                        {

                            Autodesk.Revit.DB.ElementId tagCatId = CatIdToTagId(catId);
                            // For an unmapped category, tagCatId is InvalidElementId, so every
                            // entry with a non-null element is removed and only entries without
                            // one remain. An element with a null Category throws, and the catch
                            // returns the unfiltered list.
                            el.RemoveAll(x => (x.Elem != null) && (x.Elem.Category.Id != tagCatId));
                            return el.ToArray();
                        }
                    }
                }

            }
            catch
            {

            }
            return values?.FirstOrDefault();
        }

        /// <summary>
        /// Maps structural framing, fabric reinforcement and rebar to their tag categories by
        /// comparing IntegerValue with the BuiltInCategory values. For example, a rebar category id
        /// yields OST_RebarTags, and any other id yields InvalidElementId.
        /// </summary>
        public Autodesk.Revit.DB.ElementId CatIdToTagId(Autodesk.Revit.DB.ElementId catId)
        {
            try
            {
                if (catId.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming)
                {
                    return new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFramingTags);
                }
                if (catId.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_FabricReinforcement)
                {
                    return new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_FabricReinforcementTags);
                }
                if (catId.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Rebar)
                {
                    return new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_RebarTags);
                }
            }
            catch
            {
            }
            return Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not implemented");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
