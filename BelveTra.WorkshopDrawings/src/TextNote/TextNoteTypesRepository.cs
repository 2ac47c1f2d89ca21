/*
 * Lists a document's text note types as DisplayModels, keyed by each type's UniqueId. Get()
 * returns all of them, and Get(id) returns a Maybe. The list is read from the document on the
 * first query and then cached for the life of the instance.
 */
using BelveTra.CollectionExtensions;
using Autodesk.Revit.DB;
using BelveTra.Common.Model;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteTypesRepository : IGetRepositoryWithMaybe<DisplayModel>, IGetRepositoryWithId<DisplayModel>
    {
        private readonly Document _doc;
        /// <summary>
        /// This stays null until the first Get call fills it. After that, types added to or removed
        /// from the document are not reflected.
        /// </summary>
        private IDictionary<string, DisplayModel> _textNoteTypeModels;

        public TextNoteTypesRepository(Document doc)
        {
            _doc = doc;
        }

        public List<DisplayModel> Get()
        {
            return GetTextNoteTypes().Values.ToList();
        }

        /// <summary>
        /// The id must be a text note type's UniqueId. An unknown id returns None instead of
        /// throwing.
        /// </summary>
        public Maybe<DisplayModel> Get(string id)
        {
            if (GetTextNoteTypes().ContainsKey(id))
            {
                return Maybe<DisplayModel>.Some(GetTextNoteTypes()[id]);
            }
            return Maybe<DisplayModel>.None();
        }

        private IDictionary<string, DisplayModel> GetTextNoteTypes()
        {
            if (_textNoteTypeModels == null)
            {
                _textNoteTypeModels = TextNoteUtils.GetAllTextNoteTypes(_doc)
                    .Select(d => new DisplayModel(d.UniqueId, d.Name))
                    .ToDictionary(d => d.Id, d => d);
            }
            return _textNoteTypeModels;
        }


    }
}
