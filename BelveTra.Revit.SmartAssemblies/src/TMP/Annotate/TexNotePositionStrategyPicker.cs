/*
 * Builds the text note position strategy for the placement mode set in the dimensioning
 * configuration. The mode is read each time GetStrategy is called, and each call returns a new
 * strategy. Every strategy gets the same view and the same two sets of bounding planes.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

namespace BelveTra.Revit.SmartAssemblies.TMP.Annotate
{
    /// <summary>
    /// The text note position strategy of the placement mode the dimensioning configuration names.
    /// </summary>
    public class TexNotePositionStrategyPicker
    {
        private readonly View _view;
        private readonly SmartAssembliesSettingsVM _settings;
        /// <summary>
        /// These bounds are only passed on to the chosen strategy, together with the element's
        /// planes below.
        /// </summary>
        private readonly FourBoundingPlanes _textNotePlacementBounds;
        private readonly FourBoundingPlanes _elementBoundingPlanes;

        public TexNotePositionStrategyPicker(View view, SmartAssembliesSettingsVM settings, FourBoundingPlanes textNotePlacementBounds, FourBoundingPlanes elementBoundingPlanes)
        {
            _view = view;
            _settings = settings;
            _textNotePlacementBounds = textNotePlacementBounds;
            _elementBoundingPlanes = elementBoundingPlanes;
        }

        public ITextNotePossitionStrategy GetStrategy()
        {
            // If any object along this chain of settings is null, a NullReferenceException is
            // thrown; the chain is not null-checked.
            switch (_settings.DimesnionPrioritys.NotePositioningSettings.TextNotePositionSetings.TextNotePlacementMode)
            {
                case TextNotePlacementMode.Clockwise:
                    return new ClockwiseStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
                case TextNotePlacementMode.DefaultSmartDimensions:
                    return new DefaultSmartDimesnionsTextNotePossitionStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
                case TextNotePlacementMode.HorizontalOnLeft:
                    return new HorizontalTextNotesOnLeftStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
                case TextNotePlacementMode.HorizontalOnRight:
                    return new HorizontalTextNotesOnRightStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
                case TextNotePlacementMode.HorizontalBottomOnLeftTopOnRight:
                    return new HorizontalTextNotesBottomOnLeftTopOnRightStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
                // Any mode value not listed above gets the counterclockwise strategy.
                default:
                    return new CounterclockwiseStrategy(_view, _textNotePlacementBounds, _elementBoundingPlanes);
            }
        }
    }
}
