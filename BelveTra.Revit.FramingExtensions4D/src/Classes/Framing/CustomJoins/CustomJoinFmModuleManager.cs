/*
 * Writes FM module marks onto the beams of one custom connection and flags each beam as
 * preassembled or not. The module type is the connection definition's marking configuration name,
 * which FmModuleWriter writes together with the mark. Afterwards the beams are bound to the
 * connection's join items, and each bound beam gets "FM Module Preassembled" from its item's
 * PreAssembled flag. Binding errors are swallowed, so the type and mark can already be written
 * while the preassembled flags stay unset.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Works against the single connection given at construction; all overloads use its definition
    /// for both the module type and the binding.
    /// </summary>
    public class CustomJoinFmModuleManager
    {
        private readonly CustomConnectionBase _customConnection;

        public CustomJoinFmModuleManager(CustomConnectionBase customConnection)
        {
            _customConnection = customConnection;
        }

        /// <summary>
        /// The mark and type are written before the preassembled flags, so a failure while binding
        /// leaves the marks in place.
        /// </summary>
        public void SetFmModuleParameters<T>(List<T> beams, string fmModuleMark) where T : Element
        {
            FmModuleWriter.SetFmModuleParameters(beams, GetCustomJoinFmModuleType(_customConnection), fmModuleMark);
            SetFmModulePreassembledParameter(beams);
        }

        public void SetFmModuleParameters(List<FramingBeam> framingBeams, Document doc, string fmModuleMark)
        {
            // Each FramingBeam is expanded into its beam plus its split beams, so every piece of a
            // split beam gets the same module type and mark.
            FmModuleWriter.SetFmModuleParameters(framingBeams.SelectMany(x => x.GetBeamAndSplittedBeams(doc)), 
                GetCustomJoinFmModuleType(_customConnection), fmModuleMark);
            SetFmModulePreassembledParameter(framingBeams, doc);
        }

        public void SetFmModuleParameters<T>(List<T> beams, List<T> attachedElements, string fmModuleMark) where T : Element
        {
            var type = GetCustomJoinFmModuleType(_customConnection);

            FmModuleWriter.SetFmModuleParameters(beams, type, fmModuleMark);
            FmModuleWriter.SetFmModuleParameters(attachedElements, type, fmModuleMark);

            // The returned value counts beams that were bound to a join item, whether or not the
            // item is preassembled.
            var preAssembledBeams = SetFmModulePreassembledParameter(beams);
            // Example: a definition with 4 beams where all 4 bind gives true; if the binder
            // throws, the count is 0 and the result is false, unless the total is also 0.
            var preAssembled = preAssembledBeams == _customConnection.Definition.GetTotalBeamCount();
            // Attached elements all get the same flag; a null list is skipped here.
            attachedElements?.ForEach(x => SetPreassembledParameter(x, preAssembled));
        }

        /// <summary>
        /// Returns the number of binder entries applied; each entry's Key is an index into beams
        /// and its Value is the matched join item.
        /// </summary>
        private int SetFmModulePreassembledParameter<T>(List<T> beams) where T : Element
        {
            int preassembledCount = 0;
            try
            {
                var binded = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(beams, _customConnection);
                foreach (var item in binded)
                {
                    SetPreassembledParameter(beams[item.Key], item.Value.PreAssembled);
                    preassembledCount++;
                }
            }
            catch { }
            return preassembledCount;
        }

        /// <summary>
        /// This binder overload yields tuples whose first element is the element to flag and whose
        /// second element's second part is the join item.
        /// </summary>
        private int SetFmModulePreassembledParameter(List<FramingBeam> framingBeams, Document doc)
        {
            int preassembledCount = 0;
            try
            {
                var binded = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(framingBeams, _customConnection, doc);
                foreach (var item in binded)
                {
                    SetPreassembledParameter(item.Item1, item.Item2.Item2.PreAssembled);
                    preassembledCount++;
                }
            }
            catch { }
            return preassembledCount;
        }

        /// <summary>
        /// The returned name serves as the FM module type passed to FmModuleWriter.
        /// </summary>
        public static string GetCustomJoinFmModuleType(CustomConnectionBase customConnection)
        {
            return customConnection.Definition.GetConfigurationNameForMarking();
        }

        public static void SetPreassembledParameter<T>(T element, bool preassembled) where T : Element
        {
            FramingParameterUtils.SetParameterValue(element, "FM Module Preassembled", preassembled);
        }

        public static void SetPreassembledParameter<T>(List<T> elements, bool preassembled) where T : Element
        {
            elements?.ForEach(element => FramingParameterUtils.SetParameterValue(element, "FM Module Preassembled", preassembled));
        }

        /// <summary>
        /// Returns the beams whose bound join item is preassembled, in binder order; if binding
        /// throws, the beams collected before the failure are still returned.
        /// </summary>
        public List<T> GetPreassembledElements<T>(List<T> beams) where T : Element
        {
            List<T> r = new List<T>();
            try
            {
                var binded = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(beams, _customConnection);
                foreach (var item in binded)
                {
                    if (item.Value.PreAssembled)
                    {
                        r.Add(beams[item.Key]);
                    }
                }
            }
            catch { }
            return r;
        }
    }
}
