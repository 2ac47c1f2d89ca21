/*
 * Collects groups of part ids to merge and then creates one merged Revit part per group.
 * MergeParts adds a pair to a group that already holds either id or starts a new group,
 * IsAlreadyInMerge tests membership, and MergePartsRevit turns each valid group into a merged
 * part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.PartUtilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge
{
    public class PartsToMerge
    {
        #region Properties

        public List<List<ElementId>> Merge
        {
            get { return _merge; }
            set { _merge = value; }
        }

        #endregion

        #region Fields

        private List<List<ElementId>> _merge = new();

        #endregion
    
        #region Methods

        public void MergeParts(ElementId p1, ElementId p2)
        {
            // p1's group is looked up first and p2's only if p1 has none, and groups are never
            // combined.
            List<ElementId>? list = _merge.Find(x => x.Contains(p1));
            if (list == null)
            {
                list = _merge.Find(x => x.Contains(p2));
            }

            if (list == null)
            {
                List<ElementId> ids = new List<ElementId> {p1, p2};
                _merge.Add(ids);
            }
            else
            {
                if (!list.Contains(p1))
                {
                    list.Add(p1);
                }

                if (!list.Contains(p2))
                {
                    list.Add(p2);
                }
            }
        }

        internal bool IsAlreadyInMerge(ElementId p1)
        {
            bool result = _merge.Any(x => x.Contains(p1));
            return result;
        }

        internal bool MergePartsRevit(Document doc)
        {
            bool result = false;
            try
            {
                foreach (List<ElementId> list in Merge)
                {
                    bool canMerge = PartUtils.ArePartsValidForMerge(doc, list);
                    if (canMerge)
                    {                        
                        // CreateMergedPart is evaluated before the ||, so every valid group is
                        // created, and result turns true once any call returns a part. An
                        // exception stops the remaining groups but keeps the result so far.
                        result = PartUtils.CreateMergedPart(doc, list) != null || result;
                    }                    
                }
            }
            catch
            {
            }

            return result;
        }

        #endregion
    }
}
