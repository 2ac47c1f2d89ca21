/*
 * Queries and changes Revit parts: it collects a host's parts, tells apart parts that have been
 * divided further (they have their own PartMaker), climbs from a part through its source ids to
 * the top-level part and the host, creates and resets parts, and reads computed part sizes,
 * material and a front face. Most methods wrap their work in try/catch and return an empty list,
 * null, false or the input on failure. Methods that create parts or delete a PartMaker change the
 * document and regenerate it, so they need an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.ElementUtils.PartUtilities
{
    public static class PartUtilities
    {
        #region Parts Work
        /// <summary>
        /// gets all parts associated with frameHost
        /// </summary>
        /// <param name="frameHost"></param>
        /// <returns></returns>
        public static List<Part> GetAllParts(this Element frameHost)
        {
            // Passing true for both flags returns parts at every level of division, including
            // parts that were themselves divided. frameHost is used outside the try block, so a
            // null host throws.
            ICollection<ElementId> ids = PartUtils.GetAssociatedParts(frameHost.Document, frameHost.Id, true, true);

            List<Part> parts = new List<Part>();

            foreach (ElementId id in ids)
            {
                Part part = CollectorUtils.GetElement(frameHost.Document, id) as Part;
                if (part != null)
                {
                    parts.Add(part);
                }
            }

            // the parts list may contain parents
            // the following code removes parent Parts

            try
            {
                // Keeps only leaf parts: a wall divided into A and B, with B divided again into B1
                // and B2, gives ids A, B, B1 and B2, and removing B leaves A, B1 and B2.
                parts.RemoveAll(IsPartSplitted);
            }
            catch
            {
            }

            return parts;
        }

        public static List<Part> GetAllPartsHavingSplits(Element frameHost)
        {
            // Same collection as GetAllParts, but the filter is inverted.
            ICollection<ElementId> ids = PartUtils.GetAssociatedParts(frameHost.Document, frameHost.Id, true, true);

            List<Part> parts = new List<Part>();

            foreach (ElementId id in ids)
            {
                Part part = CollectorUtils.GetElement(frameHost.Document, id) as Part;
                if (part != null)
                {
                    parts.Add(part);
                }
            }

            // the following code removes Parts that are not split

            try
            {
                // Keeps only parts that have their own PartMaker; in the A, B, B1, B2 example only
                // B remains.
                parts.RemoveAll(part => IsPartSplitted(part) == false);
            }
            catch
            {
            }

            return parts;
        }

        public static bool HasParts(Element element)
        {
            bool result = false;

            try
            {
                if (element != null)
                {
                    // A null element or an exception both give false.
                    result = PartUtils.HasAssociatedParts(element.Document, element.Id);
                }
            }
            catch
            {
            }

            return result;
        }


        public static bool HasPartsAndPartsAreValidForMassCalculation(Element element)
        {
            // True only when the element already has parts and belongs to a category that
            // AllowToCreateParts accepts.
            return HasParts(element) && AllowToCreateParts(element);
        }

        public static bool IsElementValidForPartCreationAndPartsAreValidForMassCalculation(Element element)
        {
            // Checks Revit's own validity test and the category filter; both must pass.
            return IsElementValidForPartCreation(element) && AllowToCreateParts(element);
        }


        public static bool AllowToCreateParts(Element mainElement)
        {
            // Accepts walls, floors, ceilings and roofs, plus structural foundations only when the
            // element is a Floor; a foundation family instance is rejected, since it fails every
            // category test and is not a Floor.
            if ((CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_Walls) == false)
                && (CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_Floors) == false)
                && (CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_Ceilings) == false)
                && (CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_Roofs) == false)
                && ((CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_StructuralFoundation) == false)
                    || (!(mainElement is Floor))))
            {
                return false;
            }

            return true;
        }

        #region Resetting

        /// <summary>
        /// removes the associated PartMaker to restore the original geometry.
        /// </summary>
        /// <param name="element"></param>
        public static void ResetPartsToOriginal(this Element element)
        {
            try
            {
                // The PartMaker tied to the element is what divides it, so deleting it removes its
                // parts and the regeneration makes the original geometry current. Failures are
                // swallowed with no signal to the caller.
                var partMaker = PartUtils.GetAssociatedPartMaker(element.Document, element.Id);
                if (partMaker != null)
                {
                    DocumentUtils.DeleteElement(partMaker);
                    DocumentRefreshUtils.RegenerateDocument(element.Document);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// get the part parent
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public static Element GetPartParent(this Part part)
        {
            // Follows the part's source ids, recursing whenever a source is itself a part, so the
            // result is the first non-part element reached through the first resolvable source.
            // Sources that do not resolve in the part's document are skipped, and an exception or
            // no resolved sources give null.
            Element result = null;

            try
            {
                List<Element> resultParents = new List<Element>();
                foreach (LinkElementId linkElementId in part.GetSourceElementIds())
                {
                    Element parent = CollectorUtils.GetElement(part.Document, linkElementId.HostElementId);
                    if (parent != null)
                    {
                        if (parent is Part)
                        {
                            resultParents.Add(GetPartParent(parent as Part));
                        }
                        else
                        {
                            resultParents.Add(parent);
                        }
                    }
                }

                if (CollectionUtils.IsNullOrEmptyIList(resultParents) == false)
                {
                    result = resultParents.FirstOrDefault();
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// get the part most parent
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public static Part GetPartsMostParentPart(this Part part)
        {
            // Climbs through source ids while the source is a part: for B1 divided from B, which
            // was divided from a wall, the result is B. When several sources are parts, the last
            // one visited decides the result, and a part with no part sources returns itself.
            Part result = part;

            try
            {
                if (part != null)
                {
                    foreach (LinkElementId linkElementId in part.GetSourceElementIds())
                    {
                        Element parent = CollectorUtils.GetElement(part.Document, linkElementId.HostElementId);

                        if (parent is Part)
                        {
                            result = GetPartsMostParentPart(parent as Part);
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <param name="part"></param>
        /// <param name="actionOnMostTopPart">action on most top part for example to hide it</param>
        /// <returns></returns>
        public static Part ResetSinglePart(Part part, System.Action<Element> actionOnMostTopPart)
        {
            try
            {
                Part mostTopPart = GetPartsMostParentPart(part); //make sure we get the most top part
                actionOnMostTopPart?.Invoke(mostTopPart);

                PartMaker partMaker =
                    PartUtils.GetAssociatedPartMaker(mostTopPart.Document, mostTopPart.Id);
                if (partMaker != null)
                {
                    DocumentUtils.DeleteElement(partMaker);
                    DocumentRefreshUtils.RegenerateDocument(mostTopPart.Document);
                }

                mostTopPart.ResetPartShape();
                DocumentRefreshUtils.RegenerateDocument(mostTopPart.Document);

                return mostTopPart;
            }
            catch
            {
            }

            return part;
        }

        /// <summary>
        /// get the part host (element !!! not part) of a part
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public static Element GetPartsHost(this Part part)
        {
            Element result = null;

            try
            {
                // Climbing first means GetPartParent starts from the top part, so the result is
                // the non-part element that the whole chain of parts came from.
                var partsParent = GetPartsMostParentPart(part);

                if (partsParent != null)
                {
                    result = GetPartParent(partsParent);
                }
            }
            catch
            {
            }

            return result;
        }

        #endregion

        /// <summary>
        /// A part with its own PartMaker has been divided into child parts. A null part throws
        /// inside the try and yields false.
        /// </summary>
        public static bool IsPartSplitted(this Part part)
        {
            try
            {
                return PartUtils.GetAssociatedPartMaker(part.Document, part.Id) != null;
            }
            catch
            {
            }

            return false;
        }

        public static bool IsElementPartAndIsPartSplitted(Element element)
        {
            try
            {
                // Anything that is not a Part gives false without a PartMaker lookup.
                Part part = element as Part;
                if (part != null)
                {
                    return PartUtils.GetAssociatedPartMaker(part.Document, part.Id) != null;
                }
            }
            catch
            {
            }

            return false;
        }

        public static double GetPartHeight(this Part part)
        {
            // Reads Revit's computed part parameters through ParameterUtilsAc; the length,
            // thickness and area readers below follow the same pattern.
            return
                ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(part, BuiltInParameter.DPART_HEIGHT_COMPUTED);
        }

        public static double GetPartLength(this Part part)
        {
            return ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(part, BuiltInParameter.DPART_LENGTH_COMPUTED);
        }

        public static double GetPartThickness(this Part part)
        {
            return ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(part, BuiltInParameter.DPART_LAYER_WIDTH);
        }

        public static double GetPartArea(Part part)
        {
            return
                ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(part,
                    BuiltInParameter.DPART_AREA_COMPUTED);
        }

        public static bool IsElementValidForPartCreation(Element element)
        {
            // A null element returns false before Revit's check is called.
            return element != null &&
                   PartUtils.AreElementsValidForCreateParts(element.Document, new List<ElementId>() { element.Id });
        }

        /// <summary>
        /// creates and returns parts on element if valid for part creation
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static List<Part> CreateParts(this Element element)
        {
            var parts = new List<Part>();

            try
            {
                // Elements that fail Revit's validity check return an empty list and leave the
                // document unchanged.
                if (IsElementValidForPartCreation(element))
                {
                    PartUtils.CreateParts(element.Document, new List<ElementId>() { element.Id });
                    // The regeneration makes the new parts resolvable before GetAllParts collects
                    // them, so only leaf parts are returned.
                    DocumentRefreshUtils.RegenerateDocument(element.Document);

                    parts = PartUtilities.GetAllParts(element);
                }
            }
            catch
            {
            }

            return parts;
        }

        public static bool HidePart(Part x, bool hide)
        {
            // Writes DPART_EXCLUDED, so true excludes the part and false brings it back; the
            // return value comes from the setter.
            return ParameterUtilsAc.SetParameterValue(x, BuiltInParameter.DPART_EXCLUDED, hide);
        }

        public static bool IsPartExcluded(this Part part)
        {
            return ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(part, BuiltInParameter.DPART_EXCLUDED);
        }

        /// <summary>
        /// search for the planar face indicating that a wall is oriented outwards
        /// </summary>
        /// <param name="normal"></param>
        /// <param name="layerPart"></param>
        /// <returns></returns>
        public static PlanarFace GetPartFrontFace(XYZ normal, Part layerPart)
        {
            Transform tr;
            // The face transform from FaceUtils is passed on, so the front vector can be matched
            // against the faces in their own frame.
            List<Face> partFaces = FaceUtils.GetFacesAll(layerPart, out tr, true, false);

            return GetPartFrontFace(partFaces, tr, normal);
        }

        /// <summary>
        /// search for the planar face indicating that a wall is oriented outwards
        /// </summary>
        /// <param name="partFaces"></param>
        /// <param name="partFacesTransform"></param>
        /// <param name="frontVector"></param>
        /// <returns></returns>
        public static PlanarFace GetPartFrontFace(this List<Face> partFaces, Transform partFacesTransform, XYZ frontVector)
        {
            // Planar faces are chosen by FaceUtils.FindPlannarFacesByDirection before any null
            // transform is replaced.
            List<PlanarFace> planarSelectedFace = FaceUtils.FindPlannarFacesByDirection(frontVector, partFacesTransform, partFaces);

            planarSelectedFace = planarSelectedFace.OrderBy(x => x.Area).ToList();

            if (partFacesTransform == null)
            {
                partFacesTransform = Transform.Identity;
            }

            //order the faces along the front vector, then by area
            XYZ_ByDirectionComparer vectorComparer =
                new XYZ_ByDirectionComparer(partFacesTransform.Inverse.OfVector(frontVector));

            // Faces are ordered by where their origins lie along the front vector and then by
            // area, so LastOrDefault picks the face farthest along that vector, the largest one on
            // a tie, and null when no face matched.
            planarSelectedFace = planarSelectedFace.OrderBy(x => x.Origin, vectorComparer)
                .ThenBy(x => x.Area).ToList();

            return planarSelectedFace.LastOrDefault();
        }

        public static PlanarFace GetPartFrontFace(List<Face> partFaces, XYZ frontVector)
        {
            // A null transform is treated as the identity.
            return GetPartFrontFace(partFaces, null, frontVector);
        }

        #endregion

        #region Material Work

        /// <summary>
        /// gets the material of the element from parameter value
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public static ElementId GetPartMaterialId(this Part part)
        {
            // An element id read from the part's material parameter.
            return ParameterUtilsAc.GetParameterValueAsElementId(part, BuiltInParameter.DPART_MATERIAL_ID_PARAM);
        }

        public static Material GetPartMaterial(this Part part)
        {
            Material result = null;

            var matId = GetPartMaterialId(part);

            // An invalid id gives null instead of a document lookup; an id that is not a material
            // also gives null.
            if (matId != ElementId.InvalidElementId)
            {
                result = part?.Document.GetElement(matId) as Material;
            }

            return result;
        }

        #endregion 

        // This Works Only if the Part Was Created !!!!!!!!!
        // the parts in the partMaker are not the same we 
        // see in document model !!!!!
        public static List<Part> GetParts(PartMaker partMaker)
        {
            List<Part> result = new List<Part>();
            try
            {
                if (partMaker?.Document != null)
                {
                    // The PartMaker's source ids are the elements it divides; only those that
                    // resolve to Part objects in its document are kept, so a maker that divides a
                    // wall yields an empty list.
                    List<ElementId> list = partMaker.GetSourceElementIds()?.Select(x => x.HostElementId).ToList();

                    // A null source id list, a PartMaker without a document, or an exception all
                    // give null or an empty list; only the last case replaces the empty list with
                    // null when the source ids are null.
                    result = list?.Select(id => partMaker.Document.GetElement(id) as Part)
                        .Where(p => p != null).ToList();
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
