/*
 * Builds the list of dimension types that a frame dimension configuration can choose from, and
 * pushes it into the configuration and into each of its items. The constructor keeps linear and
 * fixed linear types that are not spot types and that carry one specific built-in parameter. It
 * then adds a placeholder entry with an invalid id and sorts the list by name.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    public class FrameDimensionConfigItemsVM
    {
        private FrameDimensionConfig _config;

        public FrameDimensionConfig Config
        {
            get
            {
                return _config;
            }

            set
            {
                _config = value;
            }
        }

        public List<ElementIdAndName> AllDimensionTypes
        {
            get
            {
                return _allDimensionTypes;
            }

            set
            {
                _allDimensionTypes = value;
            }
        }

        private List<ElementIdAndName> _allDimensionTypes = new List<ElementIdAndName>();

        public FrameDimensionConfigItemsVM(Document doc , FrameDimensionConfig config)
        {
            _config = config;
            if (doc != null)
            {
                List<Element> allDimsType = BelveTra.ElementUtils.CollectorUtils.GetElementTypesOfClass(doc, typeof(DimensionType));
                List<DimensionType> linearTypes = new List<DimensionType>();
                if (allDimsType != null && allDimsType.Count > 0)
                {
                    try
                    {
                        // Cast throws if any collected element is not a DimensionType. The empty
                        // catch then leaves linearTypes holding the result of the last step that
                        // finished.
                        linearTypes = allDimsType.Cast<DimensionType>().ToList();

                        linearTypes = linearTypes.FindAll(new Predicate<DimensionType>(x => x != null && (x.StyleType == DimensionStyleType.Linear || x.StyleType == DimensionStyleType.LinearFixed) && !(x is SpotDimensionType))).ToList();
                        linearTypes = linearTypes.FindAll(new Predicate<DimensionType>(x => HasLinearParameterVisible(BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(x)))).ToList();
                    }
                    catch
                    {
                    }
                }

                if (linearTypes != null && linearTypes.Count > 0)
                {
                    foreach (DimensionType dt in linearTypes)
                    {
                        AllDimensionTypes.Add(new ElementIdAndName(dt));
                    }
                }

                // Added even when no type passes the filters, so the list always holds at least
                // this entry when a document is given.
                AllDimensionTypes.Add(new ElementIdAndName(ElementId.InvalidElementId, "-- Default Dimension Type --"));
                AllDimensionTypes = AllDimensionTypes.OrderBy(x => x.Name).ToList();
            }
            // With a null document the config receives the empty list, not null.
            _config.AllDimensionTypes = AllDimensionTypes;
            try
            {
                // A failure, for example a null item collection, is swallowed. Items handled
                // before it keep the list.
                _config.FrameDimensionsConfigItems.ForEach(x => x.SetDimensionTypes(AllDimensionTypes));
            }
            catch { }
        }

        /// <summary>
        /// Returns true on the first parameter whose built-in id equals a fixed value. A parameter
        /// with no InternalDefinition makes idef null, and the caught exception ends the loop with
        /// false.
        /// </summary>
        public static bool HasLinearParameterVisible(ParameterSet ps)
        {
            try
            {
                foreach (Parameter p in ps)
                {
                    InternalDefinition idef = p.Definition as InternalDefinition;

                    if ((int)idef.BuiltInParameter == -1006467)
                        return true;
                }
            }
            catch    
            {
            }
            return false;
        }
    }
}
