/*
 * Wraps a text-note parameter repository obtained for a document, so its EvaluateParameter can be
 * handed out as a method-group delegate, as TextNoteFormuleEvaluatorFactory does.
 */
using BelveTra.Revit.FramingDimensioning.DataAccess;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public class SmartDimensionTextNoteParameterEvaluator
    {
        readonly TextNoteParameterRepository _textNoteParametersRepository;

        public SmartDimensionTextNoteParameterEvaluator(Document doc, ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            // The repository comes from the static GetRepository for this document and parameter
            // filter set.
            _textNoteParametersRepository = TextNoteParameterRepository.GetRepository(doc, documentParameterProvider);
        }

        public object Evaluate(string id, Element element)
        {
            return _textNoteParametersRepository.EvaluateParameter(id, element);
        }
    }
}
