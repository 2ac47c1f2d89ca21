using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.TMP.Annotate;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.DimensionComments
{
    /// <summary>
    /// Writes beside each dimension of an assembly section view that measures elements other than
    /// the main one a text note naming them, underlined by a detail line, placed between the
    /// outermost dimensions and the element by the configured note placement.
    /// </summary>
    public class DimensionsAnnotater
    {
        private readonly SmartAssembliesSettingsVM _settings;
        private readonly FourBoundingPlanes _elementPlanes;
        private readonly FourBoundingPlanes _lastDimensionsPlanes;
        private readonly ViewSection _view;
        private readonly DetailLineStyleSetter _detailLineStyleSetter;
        private readonly ISmartDimensionsAvailableParameterFilters _documentParameterProvider;

        public DimensionsAnnotater(SmartAssembliesSettingsVM settings, FourBoundingPlanes elementPlanes, FourBoundingPlanes lastDimensionsPlanes, ViewSection view, DetailLineStyleSetter detailLineStyleSetter, ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            _settings = settings;
            _elementPlanes = elementPlanes;
            _lastDimensionsPlanes = lastDimensionsPlanes;
            _view = view;
            _detailLineStyleSetter = detailLineStyleSetter;
            _documentParameterProvider = documentParameterProvider;
        }

        /// <summary>
        /// Returns the notes and lines made. Width and height dimensions are annotated like
        /// the others when they measure other elements; a dimension with no side is not.
        /// </summary>
        public List<Element> CreateTextNotesJoinCornersAndTexNoteLines(Element mainElement, List<DimensionInfo> allDimensions, List<DimensionInfo> widthDimensions, List<DimensionInfo> heightDimensions)
        {
            var created = new List<Element>();
            var doc = _view.Document;
            var tnType = _settings.DimesnionPrioritys.DimensionTextNoteType.GetSavedType<TextNoteType>(doc, false)
                ?? new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().FirstOrDefault();
            var strategy = new TexNotePositionStrategyPicker(_view, _settings, _lastDimensionsPlanes, _elementPlanes).GetStrategy();
            var manager = new TextNoteManager(tnType, _view, new TextNoteGeneralSettings(), strategy);

            foreach (var dim in allDimensions.Where(x => x.Dimension != null && x.Position != PositionType.None && x.Position != PositionType.Any))
            {
                var names = dim.Elements.Where(x => x != null && x.Id != mainElement?.Id).Select(x => x.Name).Distinct().ToList();
                if (names.Count == 0)
                {
                    continue;
                }

                var note = manager.CreateTextNote(dim.Dimension, dim.Position, string.Join(", ", names));
                if (note != null)
                {
                    created.Add(note);
                }
            }

            foreach (var info in manager.CreatedTextNotes)
            {
                var start = info.DimensionOrigin;
                var end = start + info.TextNoteLineDirection * info.TextNoteWidth * _view.Scale;
                AddLine(start, end, created);

                // Joining the corners draws the note's line on from the dimension's end nearest
                // to it.
                if (_settings.DimesnionPrioritys.NotePositioningSettings.JoinDimensionCorners && info.ClosestDimensionEndPoint != null)
                {
                    AddLine(info.ClosestDimensionEndPoint, start, created);
                }
            }

            created.AddRange(manager.CreatedCorners);
            return created;
        }

        private void AddLine(XYZ start, XYZ end, List<Element> created)
        {
            if (start.DistanceTo(end) <= _view.Document.Application.ShortCurveTolerance)
            {
                return;
            }

            var line = _view.Document.Create.NewDetailCurve(_view, Line.CreateBound(start, end));
            _detailLineStyleSetter?.SetLineStyle(line);
            created.Add(line);
        }
    }
}
