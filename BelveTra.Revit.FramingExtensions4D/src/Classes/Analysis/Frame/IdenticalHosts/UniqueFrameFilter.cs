/*
 * Gate checks run before copy-to-similar commands. A check returns false only after showing a
 * localized exclamation message. It returns true for null input, when no rule applies, or when an
 * exception is thrown. One rule blocks hosts whose unique-frame parameter is set. The other blocks
 * frames whose assembly instance is not the main assembly by its owning views. The WallAndFrames
 * and FramingHost overloads funnel into each other so both rules can be reached from either input
 * type.
 */
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using static System.Windows.Forms.MessageBoxIcon;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts
{
    public static class UniqueFrameFilter
    {
        /// <summary>
        /// Reads the flag from DirectFrameHost, not from the FramingHost wrapper or its parent
        /// host.
        /// </summary>
        public static bool IsUniqueFrame(FramingHost frameHost) => frameHost.DirectFrameHost.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.IsUniqueFrame);
        
        /// <summary>
        /// Reads the group flag straight from whatever element is passed in.
        /// </summary>
        public static bool IsUniqueFrameInGroup(Element element) => element.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.IsUniqueFrameInGroup);

        /// <summary>
        /// Uses the FrameHost of the pair, so the unique-frame rule depends only on the host, not
        /// on the frames listed.
        /// </summary>
        internal static bool IsCommandAllowedToProceed(WallAndFrames sourceHostAndFrame)
        {
            try
            {
                if (sourceHostAndFrame != null)
                {
                    return IsCommandAllowedToProceed(sourceHostAndFrame.FrameHost);
                }
            }
            catch
            {
            }

            return true;
        }

        internal static bool IsCommandAllowedToProceedMainSecondaryAssemblySituation(WallAndFrames sourceHostAndFrame)
        {
            try
            {
                if (sourceHostAndFrame != null)
                {
                    // The assembly instance is found from the pair's frames in the host's
                    // document. Frames with no assembly pass this check.
                    var assemblyInstance = sourceHostAndFrame.Frames.GetAssemblyInstanceFromFrame(sourceHostAndFrame.FrameHost.Document);
                    if (assemblyInstance != null)
                    {
                        if (!assemblyInstance.IsMainAssemblieByOwningViews())
                        {
                            MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageIdenticalFramesDoesNotWorkWithSecondaryAssembly"), Exclamation);
                            return false;
                        }
                    }
                }
            }
            catch
            {
            }
            return true;
        }

        internal static bool IsCommandAllowedToProceedMainSecondaryAssemblySituation(FramingHost element)
        {
            try
            {
                if (element != null)
                {
                    // Builds the frames for the host with WallAndFrames.Get, so the assembly is
                    // looked up from the frames found there rather than from frames passed by the
                    // caller.
                    return IsCommandAllowedToProceedMainSecondaryAssemblySituation(WallAndFrames.Get(element));
                }
            }
            catch
            {
            }

            return true;
        }

        internal static bool IsCommandAllowedToProceed(FramingHost element)
        {
            try
            {
                if (element != null)
                {
                    // The message is shown before false is returned, so each caller that gets
                    // false has already informed the user.
                    if (IsUniqueFrame(element))
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageUniqueFrameCommandDisabled"), Exclamation);
                        return false;
                    }
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
