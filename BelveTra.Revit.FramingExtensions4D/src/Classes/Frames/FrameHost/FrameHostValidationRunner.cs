/*
 * Runs the pre-framing checks on the framed hosts the user picked and shows the failed ones in a
 * validation window. PromptToValidate gets the hosts from the selection and builds the settings,
 * and Validate collects the results. Validate asks GetValidators for each host's checks.
 * GetValidators builds them lazily, so each check is validated before the next one is built. The
 * profile checks come first and need no frame. The opening checks use the host's first frame, with
 * its openings sorted left to right. The header and inner-corner checks also need the parts of the
 * innermost layer, so they are built only when one of those limits is set and an intersector can
 * be found.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Frames.FrameHost
{
    /// <summary>
    /// Runs the host validators on the selected framed hosts and shows what they found in the
    /// validation report. A check whose limit the settings do not hold is not run.
    /// </summary>
    public static class FrameHostValidationRunner
    {
        public static Result PromptToValidate(UIDocument uiDoc, string title)
        {
            var hostsAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);
            // An empty selection ends the command as cancelled, and no window is shown.
            if (!hostsAndFrames.Any())
            {
                return Result.Cancelled;
            }

            // A new settings object decides which optional checks run, because GetValidators skips
            // any limit left without a value.
            var settings = new PreFrameValidationSettings();
            new ValidationView().Show(settings, Validate(hostsAndFrames, settings), uiDoc.Document, title);
            return Result.Succeeded;
        }

        /// <summary>
        /// One line per failed check; a host counts as OK when none of its checks failed.
        /// </summary>
        public static ValidationResultsModel Validate(List<WallAndFrames> hostsAndFrames, PreFrameValidationSettings settings)
        {
            var results = new ValidationResultsModel();
            foreach (var hostAndFrames in hostsAndFrames)
            {
                // Select, Where and ToList pull the lazy validator sequence one item at a time.
                // Each check therefore runs before the next is built, and the parts reset in
                // GetValidators happens only after the earlier checks have run.
                var failed = GetValidators(hostAndFrames, settings).Select(x => x.Validate()).Where(x => !x.IsValid).ToList();
                foreach (var result in failed)
                {
                    // A result with no element gets empty id and name strings.
                    result.ElementId = result.Element?.Id.IntegerValue.ToString() ?? string.Empty;
                    result.ElementName = result.Element?.Name ?? string.Empty;
                }

                results.ValidationResults.AddRange(failed);
                // The summary counts hosts, not checks. For example, three hosts where one has two
                // failures give Total 3, Warning 1 and Ok 2, with two result lines.
                results.Summary.TotalCount++;
                if (failed.Any())
                {
                    results.Summary.WarningCount++;
                }
                else
                {
                    results.Summary.OkCount++;
                }
            }

            return results;
        }

        private static IEnumerable<IPreFrameValidator> GetValidators(WallAndFrames hostAndFrames, PreFrameValidationSettings settings)
        {
            var host = hostAndFrames.FrameHost;
            yield return new SimpleRectangleProfileValidator(host);
            if (settings.MaxProfileHeight.HasValue)
            {
                yield return new MaxProfileHeightValidator(host, settings.MaxProfileHeight.Value);
            }

            // Only the first frame of the host is used for the opening checks. A host with no
            // frame gets only the two profile checks.
            var frame = hostAndFrames.Frames.FirstOrDefault();
            if (frame == null)
            {
                yield break;
            }

            var frameManager = WallFramingManager.GetFrameManager(host, frame);
            // The gap check pairs each opening with those after it, so they go left to right.
            var openings = frameManager.FrameHostOpenings.OrderBy(x => x.OpeningInfo.LocationPoint.GetXYZ(), new XYZ_ByDirectionComparer(host.Fv.LeftToRight)).ToList();
            if (settings.MinimalGapBetweenOpenings.HasValue)
            {
                yield return new MinimalGapBetweenOpeningsValidator(openings, settings.MinimalGapBetweenOpenings.Value, host.Document, host.Fv, host.ParentHost);
            }

            // The header and inner corner checks measure to the parts of the innermost layer.
            if (!settings.MinimalHeaderHeight.HasValue && !settings.MinimalOpeningGapAtInnerCorner.HasValue)
            {
                yield break;
            }

            // The parts are reset before the intersector is read, so the checks measure against
            // the parts as they are now.
            MinimalOpeningGapAtInnerCornerValidator.ResetCreateParts(new List<FramingHost> { host });
            var intersector = new GetInnerCompoundStructureParts(frameManager).GetIntersector();
            // With no inner parts to measure against, the header and inner-corner checks are all
            // skipped, even when their limits are set.
            if (intersector == null)
            {
                yield break;
            }

            // Each opening gets its own header and inner-corner checks, in the same left-to-right
            // order.
            foreach (var opening in openings)
            {
                if (settings.MinimalHeaderHeight.HasValue)
                {
                    yield return new MinimalHeaderHeightValidator(opening, settings.MinimalHeaderHeight.Value, host.Document, host.Fv, intersector);
                }

                if (settings.MinimalOpeningGapAtInnerCorner.HasValue)
                {
                    yield return new MinimalOpeningGapAtInnerCornerValidator(opening, settings.MinimalOpeningGapAtInnerCorner.Value, host.Document, host.Fv, intersector);
                }
            }
        }
    }
}
