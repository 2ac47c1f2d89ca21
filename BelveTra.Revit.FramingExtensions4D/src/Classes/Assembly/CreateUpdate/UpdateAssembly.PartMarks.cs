/*
 * Writes mark parameters onto a framed host's parts. It first tries to add the wall-frame shared
 * parameters from the component library file to the Parts category, then puts the application's
 * shared parameter file path back, ignoring any failure so marking still runs. Each non-null part
 * then gets its framing mark and any extra values from markParameters.AdditionalData.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate
{
    // Piece of UpdateAssembly (moved unchanged but for the shared parameter call, pointed at the
    // helper that holds it): the mark parameters of a host's parts.
    public static partial class UpdateAssembly
    {
        public static void SetPartsMarkParameters(
            FramingHost frameHost, 
            List<Part> partsInAssembly, 
            string wallmark, 
            StudMarkParameters markParameters)
        {
            // A null or empty list does nothing at all, not even the shared parameter step.
            if (partsInAssembly != null)
            {
                if (partsInAssembly.Count > 0)
                {
                    try
                    {
                        // The user's current shared parameter file is kept here so it can be
                        // written back after the call below.
                        string path = frameHost.Document.Application.SharedParametersFilename;
                        CalculateElevationFromHostLevelCommand.CreateSharedParameters(
                            frameHost.Document,
                            new List<Category>()
                            {
                            frameHost.Document.Settings.Categories[BuiltInCategory.OST_Parts]
                            },
                            Path.Combine(ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(), "WallFrameSharedParameters.txt"),
                            path,
                            GroupTypeId.Construction);

                        // Skipped when the call above throws, since the catch below swallows the
                        // error.
                        frameHost.Document.Application.SharedParametersFilename = path;
                    }
                    catch { }

                    foreach (Part frame in partsInAssembly)
                    {
                        if (frame != null)
                        {
                            // A new marker is made for each part, always with the Wood
                            // configuration type.
                            FrameMarker fm = new FrameMarker(Config.ConfigurationType.Wood, frameHost, wallmark);
                            fm.SetFramingMark(frame, markParameters, wallmark);

                            if (markParameters.AdditionalData != null)
                            {
                                // These values are set after the framing mark, so an entry naming
                                // a parameter the mark also writes ends with this value.
                                foreach (KeyValuePair<string, string> ad in markParameters.AdditionalData)
                                {
                                    ParameterUtilsAc.SetParameterValue(frame, ad.Key, ad.Value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
