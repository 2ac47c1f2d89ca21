/*
 * Stores a dimension group's persisted settings: its id, the configuration it came from, its
 * dimension ids and the elements it covers. Element membership exists in two forms. Elements is a
 * plain id list that is read but left out of serialized output. ElementsInDocument pairs each id
 * with a document id and is built from Elements while it is empty.
 */
using BelveTra.Repository;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class DimensionGroup
    {
        /// <summary>
        /// A new group gets a fresh random Guid, while the other constructor keeps the given id.
        /// Both run Initialize, so the lists start non-null.
        /// </summary>
        public DimensionGroup()
            : this(Guid.NewGuid())
        {
        }

        public DimensionGroup(Guid id)
        {
            ID = id;
            Initialize();
        }

        public Guid ID { get; set; }
        public Guid ConfigID { get; set; }
        public string ConfigName { get; set; }
        public string ConfigFullPath { get; set; }
        public List<int> Dimensions { get; set; }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern, which tells serializers that honour it to
        /// skip Elements when writing.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ShouldSerializeElements()
        {
            return false;
        }
        public List<int> Elements { get; set; }

        private List<ElementInDocument> _elementsInDocument;
        public List<ElementInDocument> ElementsInDocument
        {
            get
            {
                // Rebuilds only when the stored list is null or empty and Elements has ids, giving
                // each id a null DocumentId. For example, Elements [12, 40] yields (12, null) and
                // (40, null). Once the list is filled, later changes to Elements are not picked
                // up.
                if((_elementsInDocument == null || _elementsInDocument.Count == 0) && Elements?.Count > 0)
                {
                    this._elementsInDocument = Elements
                        .Select(x => new ElementInDocument(x, null))
                        .ToList();
                }
                return this._elementsInDocument;
            }
            set
            {
                this._elementsInDocument = value;
            }
        }

        private void Initialize()
        {
            ConfigName = string.Empty;
            Dimensions = new List<int>();
            Elements = new List<int>();
            // Starts empty; a read rebuilds it from legacy Elements ids as long as it stays empty,
            // since the serializer reads this list before it fills Elements.
            ElementsInDocument = new List<ElementInDocument>();
        }
    }

    public class ElementInDocument
    {
        public int ElementId;
        public string DocumentId;

        public ElementInDocument()
        {
        }

        public ElementInDocument(int elementId, string documentId)
        {
            this.ElementId = elementId;
            this.DocumentId = documentId;
        }
    }
}
