using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts
{
    /// <summary>
    /// Gives the parts of a framed host back their original shape (their divisions and face offsets
    /// dropped) before sheathing or splitting is applied again, and hides the parts the frame
    /// stands in. A reset stops when the user ends the progress window.
    /// </summary>
    public class PartResetManager
    {
        private bool _skip;

        /// <summary>
        /// Hides the parts of the host's layers linked to framing: the frame members take their
        /// place. A part host is itself the framed layer.
        /// </summary>
        public static void HideParts(FramingHost frameHost)
        {
            if (frameHost.DirectFrameHost is Part part)
            {
                PartUtilities.HidePart(part, true);
                return;
            }

            foreach (LayerWithLayerLinkInfoAndParts layer in AssemblyPartsByConfigUtilities.GetAllPartsWithLinkInfo(frameHost))
            {
                if (IsPredefinedToBeFramed(layer))
                {
                    layer.Parts.ForEach(x => PartUtilities.HidePart(x, true));
                }
            }
        }

        public bool IsCanceled()
        {
            return Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser;
        }

        /// <summary>The last single part reset had no part to reset.</summary>
        public bool IsSkip()
        {
            return _skip;
        }

        /// <summary>
        /// Resets the parts of the sheathing layers (and of the layers that carry a sheathing
        /// configuration) and returns all parts of the host as they stand after the reset.
        /// </summary>
        public List<Part> GetAllPartsWithSheathingPartsResetedToOriginal(FramingHost frameHost)
        {
            foreach (LayerWithLayerLinkInfoAndParts layer in AssemblyPartsByConfigUtilities.GetLayersWithLayerConfigAndParts(frameHost, true))
            {
                ResetParts(layer.Parts);

                if (IsCanceled())
                {
                    break;
                }
            }

            return frameHost.ParentHost.GetAllParts();
        }

        /// <summary>
        /// Resets the parts of the layers that are not linked to framing and returns them as they
        /// stand after the reset.
        /// </summary>
        public List<Part> GetAllResetPartsNotPredefinedToBeFramedToOriginal(FramingHost frameHost)
        {
            List<Part> resetParts = new List<Part>();

            foreach (LayerWithLayerLinkInfoAndParts layer in AssemblyPartsByConfigUtilities.GetAllPartsWithLinkInfo(frameHost))
            {
                if (!IsPredefinedToBeFramed(layer))
                {
                    resetParts.AddRange(ResetParts(layer.Parts));
                }

                if (IsCanceled())
                {
                    break;
                }
            }

            return resetParts;
        }

        public Result ResetAllParts(HostObject frameHost)
        {
            ResetParts(frameHost.GetAllParts());

            return IsCanceled() ? Result.Cancelled : Result.Succeeded;
        }

        public Part ResetSinglePart(Part part)
        {
            _skip = part == null;

            return _skip ? null : PartUtilities.ResetSinglePart(part, null);
        }

        /// <summary>
        /// Each divided part is reset from its most parent part once; the parts that result are
        /// returned.
        /// </summary>
        private List<Part> ResetParts(List<Part> parts)
        {
            List<Part> resetParts = new List<Part>();

            foreach (Part mostParentPart in parts.Select(x => x.GetPartsMostParentPart()).GroupBy(x => x.Id).Select(x => x.First()).ToList())
            {
                if (IsCanceled())
                {
                    break;
                }

                resetParts.Add(ResetSinglePart(mostParentPart));
            }

            return resetParts;
        }

        private static bool IsPredefinedToBeFramed(LayerWithLayerLinkInfoAndParts layer)
        {
            FrameLayerType layerType = layer.LayerWithLinkInfo.LayerWithLinkInfo.FramingLayerType;

            return layerType == FrameLayerType.Frame || layerType.IsSecomdaryFrame();
        }
    }
}
