/*
 * A WPF validation rule for offset text boxes. It converts the text to an API length using the
 * Revit document's units and rejects text that does not convert. When a maximum width is set, it
 * also rejects offsets that are not smaller than that width. A null value passes.
 */
using System.Globalization;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.View.ProfileSplitSettings
{
    public class ValidationRulesOffset : ValidationRule
    {
        
        public object projectDocument { get; set; }

        /// <summary>
        /// The initializer stores a boxed int, so the unboxing cast to double in Validate throws.
        /// The catch leaves width at -1, and the width check is skipped.
        /// </summary>
        public object maxWidth { get; set; } = -1;  //this value defined only for certain vertical offsets, mainly panel with in special cases, by default value is -1

        
        public object otherOffses { get; set; }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                var txt = value.ToString();

                // -1 stands for "no limit".
                double width = -1;
                try {
                    width = (double)this.maxWidth;
                } catch
                {
                    //ignore everything
                }




                Document doc  = projectDocument as Document;
                var valid = false;
                var offsetdouble = MyUnit.ConvertLengthToApiFromVisibleStringValue(txt, doc, ref valid);

                if (valid == false)
                {
                    return new ValidationResult(false, "Please enter positive offset value");
                }

                // With maxWidth 2.0 and an offset converting to 2.0, IsLessOrEqual(2.0, 2.0) is
                // true, so equal values are rejected too.
                if (!DoubleUtilities.IsDoublesEqual(width, -1) && DoubleUtilities.IsLessOrEqual(width, offsetdouble))
                {
                    return new ValidationResult(false, "Split copy offset is bigger than panel width");
                }                
                   
                


            }
            return new ValidationResult(true, null);
        }
    }
}
