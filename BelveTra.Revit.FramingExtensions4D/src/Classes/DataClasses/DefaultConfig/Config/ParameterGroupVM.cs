/*
 * Builds an editable list of the element's length-type parameters and writes them back. The
 * constructor asks InstaceTextParametersGetter for the element's parameters in the Construction
 * group and wraps each Double-storage one as a length RuleParameterExtended sorted by Caption.
 * UpdateFromRuleParameters later pushes each entry's value back onto the same element by Caption,
 * so the element given to the constructor must still be valid then.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    public class ParameterGroupVM
    {
        private Element e;
        private List<RuleParameterExtended> _ruleParameters = new List<RuleParameterExtended>();
        
        public ParameterGroupVM(Element el)
        {
            try
            {
                e = el;
                // A null element leaves RuleParameters empty. Any exception is swallowed, so the
                // list may hold only the entries added before the failure.
                if (el != null)
                {
                    List<ParameterInfo> pn = InstaceTextParametersGetter.GetAllTypeParameters(el.Document, el, GroupTypeId.Construction);


                    foreach (ParameterInfo pi in pn)
                    {
                        // Only Double storage is kept, so string, integer and ElementId parameters
                        // never appear in the list.
                        if (pi.StorageType == StorageType.Double)
                        {
                            var r = RuleParameterExtended.CreateLength(el.Document, pi.Name, pi.Name, pi.P.AsDouble(), "", true, pi.IsReadOnly);
                            // Every entry ends up read-only, whatever value was passed for
                            // pi.IsReadOnly.
                            r.ReadOnly = true;
                            RuleParameters.Add(r);
                        }
                    }

                    RuleParameters = RuleParameters.OrderBy(x => x.Caption).ToList();
                }
            }
            catch { }
        }

        public List<RuleParameterExtended> RuleParameters 
        {
            get { return _ruleParameters; }
            set { _ruleParameters = value; }
        }

        internal void UpdateFromRuleParameters()
        {
            try
            {
                // Each entry is matched to a parameter by its Caption. The first failing write
                // ends the loop silently, and the remaining entries are not written.
                foreach (RuleParameterExtended rp in RuleParameters)
                {
                    FramingParameterUtils.SetParameterValue(e, rp.Caption, rp.GetLenghtValueDoubleFromDoubleOfFractional(e.Document));
                }
            }
            catch { }
        }


       
    }
}
