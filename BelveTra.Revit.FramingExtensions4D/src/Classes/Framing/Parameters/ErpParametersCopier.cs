/*
 * Copies parameter values onto another element from a frame's direct host element and, when it has
 * one, from the host's element type. The constructor fixes the list of sources once, host first
 * and then its type. With no host the list stays empty and Copy writes nothing. Copy walks the
 * General, Structural and Construction parameter groups in turn. It writes each source value under
 * its name prefixed with "FM ", and can also write it under the name prefixed with "#".
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters
{
    public class ErpParametersCopier
    {
        private readonly bool _copyParameters;
        private readonly List<Element> _elementsToCopyFrom = new List<Element>();


        public ErpParametersCopier(FramingHost frameHost, bool copyParameters)
        {
            _copyParameters = copyParameters;

            if(frameHost?.DirectFrameHost != null)
            {
                _elementsToCopyFrom = new List<Element>() { frameHost.DirectFrameHost };

                var frameHostType = frameHost.DirectFrameHost.GetElementType();
                if (frameHostType != null)
                {
                    _elementsToCopyFrom.Add(frameHostType);
                }
            }
        }


        public void Copy(Element copyToElement)
        {
            CopyFromGroup(copyToElement, GroupTypeId.General);
            CopyFromGroup(copyToElement, GroupTypeId.Structural);
            CopyFromGroup(copyToElement, GroupTypeId.Construction);
        }


        private void CopyFromGroup(Element copyToElement, ForgeTypeId parameterGroup)
        {
            if (_elementsToCopyFrom != null)
            {
                var groupIndex = 1;

                foreach (var eFrom in _elementsToCopyFrom)
                {
                    var paramNamesAndValues =
                            FramingParameterUtils.GetParameterNamesAndValuesInGroup(eFrom, parameterGroup);

                    foreach (var paramNameAndValue in paramNamesAndValues)
                    {
                        FramingParameterUtils.SetParameterValue(copyToElement, "FM " + paramNameAndValue.Name, paramNameAndValue.Value);

                        // groupIndex counts source elements, not parameter groups, and 1 is the
                        // host itself. The "#" copies therefore take only the host's values and
                        // never the type's. For a host that has a type, each "FM " name is written
                        // from both sources, with the type's value written second.
                        if (_copyParameters && groupIndex == 1)
                        {
                            FramingParameterUtils.SetParameterValue(
                                copyToElement, "#" + paramNameAndValue.Name, paramNameAndValue.Value);
                        }
                    }

                    groupIndex++;
                }                
            }
        }
    }
}
