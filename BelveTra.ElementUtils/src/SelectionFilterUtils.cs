/*
 * Two Revit selection filters limit picking first by category, floors or roofs together with
 * building pads, and then by picked face. AllowReference resolves the reference across the stored
 * documents through FloorUtils or RoofUtilities. It accepts when a host is found and either the
 * layer is Undifiend or a face was matched. The roof filter also refuses references listed in
 * ExcludingReferenceUIDs and faces equal to those in ExcludingFaces, and it records the latter's
 * references. An exception while checking a reference ends in rejection.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Фильтр выбора поверхностей перекрытия.
    /// </summary>
    public class FloorFaceSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Documents searched when resolving picked references; the parameterless constructor
        /// leaves this null.
        /// </summary>
        private List<Document> _docs;

        /// <summary>
        /// Face layer that AllowReference asks FloorUtils to match; Top by default.
        /// </summary>
        public LayerType SelectionLayer = LayerType.Top;

        public FloorFaceSelectionFilter()
        { }

        public FloorFaceSelectionFilter(List<Document> docs, LayerType selectionLayer)
        {
            _docs = docs;
            SelectionLayer = selectionLayer;
        }

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;

                // Building pads are accepted alongside floors.
                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_BuildingPad)
                    return true;

                else if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public bool AllowReference(Reference r, XYZ point)
        {
            bool isSuccess = false;
            try
            {
                if (r != null)
                {
                    Transform t = null;
                    HostObject host = null;
                    PlanarFace pf = FloorUtils.GetFaceAndFloorByReference(_docs, r, SelectionLayer, out host, out t);
                    var element = CollectorUtils.GetElement(_docs, r);

                    // With Undifiend, any reference whose host resolves is accepted, even when no
                    // face matched.
                    if (host != null && SelectionLayer == LayerType.Undifiend)
                    {
                        return true;
                    }

                    if (host != null && pf != null)
                    {
                        return true;
                    }

                }
            }
            catch (Exception)
            {
                return isSuccess;
            }

            return false;
        }
    }

    /// <summary>
    /// Фильтр выбора поверхностей кровли.
    /// </summary>
    public class RoofFaceSelectionFilter : ISelectionFilter
    {
        private List<Document> _docs;

        public LayerType SelectionLayer = LayerType.Top;

        /// <summary>
        /// Optional callback handed to RoofUtilities.GetFaceAndRoofByReference; stays null when not
        /// supplied.
        /// </summary>
        public Func<Document, string, LayerType, LayerType> ExtractPersistedLayerType;

        /// <summary>
        /// Stable-representation strings of references to refuse; it grows as excluded faces are
        /// hit.
        /// </summary>
        public List<string> ExcludingReferenceUIDs = new List<string>();
        public List<Face> ExcludingFaces = new List<Face>();

        public RoofFaceSelectionFilter()
        { }

        public RoofFaceSelectionFilter(
            List<Document> docs,
            LayerType selectionLayer = LayerType.Top,
            Func<Document, string, LayerType, LayerType> extractPersistedLayerType = null,
            List<string> excludingReferenceUIDs = null,
            List<Face> excludingFaces = null)
        {
            _docs = docs;
            SelectionLayer = selectionLayer;
            ExtractPersistedLayerType = extractPersistedLayerType;

            // Null arguments keep the empty default lists, so the checks in AllowReference start
            // from empty lists.
            if (excludingReferenceUIDs != null)
            {
                ExcludingReferenceUIDs = excludingReferenceUIDs;
            }
            if(excludingFaces != null)
            {
                ExcludingFaces = excludingFaces;
            }
        }

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;

                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_BuildingPad)
                    return true;

                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Roofs)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public bool AllowReference(Reference r, XYZ point)
        {
            bool isSuccess = false;
            try
            {
                if (r != null 
                    && ExcludingReferenceUIDs.All(x => x != r.ConvertToStableRepresentation(_docs[0])))
                {
                    Transform t = null;
                    HostObject host = null;
                    var pf = RoofUtilities.GetFaceAndRoofByReference(_docs, r, SelectionLayer, out host, out t, ExtractPersistedLayerType);

                    if (pf != null 
                        && ExcludingFaces.Any(f => FaceUtils.IsFacesEqual(f, pf)))
                    {
                        // Recording the reference lets the next check of the same reference fail
                        // the first test without resolving its face again.
                        ExcludingReferenceUIDs.Add(r.ConvertToStableRepresentation(_docs[0]));
                        return false;
                    }

                    if (host != null && SelectionLayer == LayerType.Undifiend)
                    {
                        return true;
                    }

                    if (host != null && pf != null)
                    {
                        return true;
                    }

                }
            }
            catch (Exception)
            {
                return isSuccess;
            }

            return false;
        }
    }
}
