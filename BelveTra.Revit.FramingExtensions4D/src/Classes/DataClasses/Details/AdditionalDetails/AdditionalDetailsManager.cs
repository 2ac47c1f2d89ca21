/*
 * Resolves stored identifiers of additional details to Revit family instances. Six inserter lists
 * are read in but, through the ShouldSerialize methods, not written back. The AdditionalDetails
 * getter folds them into one list the first time it is read while that list is empty, and
 * GetAllBeams looks up each entry of that list in a given document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    public class AdditionalDetailsManager
    {
        public AdditionalDetailsManager()
        {

        }

        public AdditionalDetailsManager(AdditionalDetails settings)
        {
            Settings = settings;
        }

        public AdditionalDetails Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Returning false makes serializers that honor the ShouldSerializeName convention, such as
        /// XmlSerializer and Json.NET, skip InserterDetails; the numbered methods below do the same
        /// for their own lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails1()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails2()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails3()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails4()
        {
            return false;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInserterDetails5()
        {
            return false;
        }

        /// <summary>
        /// The getter returns this list itself, so edits a caller makes to it persist.
        /// </summary>
        private List<string> _additionalDetails = new List<string>();
        public List<string> AdditionalDetails
        {
            get
            {
                // The merge runs only while this list is empty and any inserter list has entries,
                // so later reads add nothing twice. Example: InserterDetails holding a and
                // InserterDetails3 holding b, c yields a, b, c, in list order.
                if (!_additionalDetails.Any() && (InserterDetails.Any() || InserterDetails1.Any() || InserterDetails2.Any() || InserterDetails3.Any() || InserterDetails4.Any() || InserterDetails5.Any()))
                {
                    _additionalDetails.AddRange(InserterDetails);
                    _additionalDetails.AddRange(InserterDetails1);
                    _additionalDetails.AddRange(InserterDetails2);
                    _additionalDetails.AddRange(InserterDetails3);
                    _additionalDetails.AddRange(InserterDetails4);
                    _additionalDetails.AddRange(InserterDetails5);
                }

                return _additionalDetails;
            }
            set
            {
                _additionalDetails = value;
            }
        }

        public List<string> InserterDetails { get; set; } = new List<string>();

        public List<string> InserterDetails1 { get; set; } = new List<string>();

        public List<string> InserterDetails2 { get; set; } = new List<string>();

        public List<string> InserterDetails3 { get; set; } = new List<string>();

        public List<string> InserterDetails4 { get; set; } = new List<string>();

        public List<string> InserterDetails5 { get; set; } = new List<string>();

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();
            // The try covers the whole loop, so an exception on one identifier stops the lookup
            // and returns only what was found before it.
            try
            {
                foreach (string additionalDetail in AdditionalDetails)
                {
                    result.Add(ElementUtils.CollectorUtils.GetElement(doc, additionalDetail) as FamilyInstance);
                }
            }
            catch
            {
            }

            // Drops entries that GetElement returned as null, and entries the as cast turned to
            // null because they were not family instances.
            result.RemoveAll(x => x == null);
            return result;
        }
    }
}
