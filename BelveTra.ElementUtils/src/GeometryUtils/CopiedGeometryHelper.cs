/*
 * Collects the faces of a Revit element's solids, each paired with the transform of the geometry
 * it came from and a stable reference string, so callers can work with the element's surfaces. The
 * constructor fills the lists right away by one of two paths: every solid with positive volume,
 * whether top-level or inside a geometry instance, or only the single largest-volume solid
 * returned by SolidExtensionUtils. _Faces, _FacesAndTransforms and References are filled in step
 * and stay index-aligned. Reading Faces or FacesAndTransforms regenerates the document and, when
 * the first stored face no longer answers, swaps in fresh faces by matching stable references
 * against newly read geometry. SM_USE_VIEW_Geometry is static, so it switches every instance
 * between view-based and detail-level geometry.
 */
using Autodesk.Revit.DB;

using BelveTra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public class CopiedGeometryHelper : IDisposable
    {
        /// <summary>
        /// Index-aligned with _Faces and References; each entry holds a face and either the
        /// identity transform, the transform of the geometry instance it came from, or the
        /// transform SolidExtensionUtils gave its solid.
        /// </summary>
        private List<FaceAndTransfom> _FacesAndTransforms = new List<FaceAndTransfom>();
        /// <summary>
        /// Public backing field; reading it directly skips the regeneration and re-matching that
        /// the Faces property does.
        /// </summary>
        public List<Face> _Faces = new List<Face>();
        /// <summary>
        /// Set to the largest solid's transform, or to the transform of the last geometry instance
        /// that gave a face; it stays null when every face comes from a top-level solid.
        /// </summary>
        public Transform T = null;
        public View V = null;
        public GeometryElement oGeometry = null;
        public GeometryElement oGeometryElement = null;
        public Element oElement = null;
        /// <summary>
        /// Unlike _Faces, aFaces, aSolids and gObjects are not reset when faces are collected
        /// again, so each further call to GetFacesAll adds to them.
        /// </summary>
        public FaceArray aFaces = new FaceArray();
        public List<Solid> aSolids = new List<Solid>();
        private List<GeometryObject> gObjects = new List<GeometryObject>();
        /// <summary>
        /// Chooses the collection path both in GetFacesAll and in RefreshByReferences, so the
        /// refreshed faces come from the same kind of source as the originals.
        /// </summary>
        public bool USE_SINGLE_SOLID_WITH_MAX_VOLUME = false;
        /// <summary>
        /// Static: it changes the geometry options used by every instance and by the two static
        /// reference builders.
        /// </summary>
        public static bool SM_USE_VIEW_Geometry = false;
        /// <summary>
        /// Only GetFacesAllSolids reads this; the largest-solid path never fills Lines.
        /// </summary>
        private bool _getLines = false;
        public List<Line> Lines = new List<Line>();

        /// <summary>
        /// Each read calls Refresh, which regenerates the document, so reading it inside a loop
        /// pays that cost on every pass.
        /// </summary>
        public List<Face> Faces
        {
            get
            {
                Refresh();
                return _Faces;
            }
            set
            {
                // Replacing the list leaves References and FacesAndTransforms alone, and a later
                // refresh writes into the new list by index.
                _Faces = value;
            }
        }
        public List<FaceAndTransfom> FacesAndTransforms
        {
            get
            {
                Refresh();
                return _FacesAndTransforms;
            }
            set
            {
                _FacesAndTransforms = value;
            }
        }

        /// <summary>
        /// One stable reference string per face index; a face without a reference leaves null at
        /// its index.
        /// </summary>
        public List<string> References { get; set; } = new List<string>();

        /// <summary>
        /// The view must not be null, because collection reads either its detail level or the view
        /// itself while building the geometry options.
        /// </summary>
        public CopiedGeometryHelper(Element oElement, View v, bool getLines = false, bool useSingleSolid = false)
        {
            USE_SINGLE_SOLID_WITH_MAX_VOLUME = useSingleSolid;
            V = v;
            _getLines = getLines;
            this.oElement = oElement;
            GetFacesAll();
        }
        public void GetFacesAll()
        {
            if (!USE_SINGLE_SOLID_WITH_MAX_VOLUME)
            {
                GetFacesAllSolids();
            }
            else
                GetMaxSolid();
        }

        /// <summary>
        /// Clears the lists, gathers solids recursively with their transforms, and keeps only the
        /// one with the largest volume; for example, with volumes 2.0, 5.5 and 0.3, only the 5.5
        /// solid's faces are collected. If no solid is found, FirstOrDefault gives null and the
        /// lists stay empty with T null.
        /// </summary>
        public void GetMaxSolid()
        {
            _Faces = new List<Face>();
            _FacesAndTransforms = new List<FaceAndTransfom>();
            References = new List<string>();
            T = null;

            Options opt = oElement.Document.Application.Create.NewGeometryOptions();
            // References must be computed, or face.Reference is null and no stable string can be
            // stored for the later re-matching.
            opt.ComputeReferences = true;
            // Either the detail level of V or V itself is set, depending on the static switch.
            if (!SM_USE_VIEW_Geometry)
            {
                opt.DetailLevel = V.DetailLevel;
            }
            else
            {
                opt.View = V;
            }

            var solidsAndTransforms = new List<System.Tuple<Transform, Solid>>();
            SolidExtensionUtils.GetSolidsAndTransforms(oElement, ref solidsAndTransforms, recursive: true, opt, null);

            var tuple = solidsAndTransforms.OrderByDescending(x => x.Item2.Volume).FirstOrDefault();

            if (tuple != null)
            {
                // T is set from the chosen solid even if that solid has no faces.
                T = tuple.Item1;
                if (tuple.Item2.Faces != null)
                {
                    gObjects.Add(tuple.Item2);
                    aSolids.Add(tuple.Item2);
                    FaceArrayIterator iterFaces = tuple.Item2.Faces.ForwardIterator();
                    while (iterFaces.MoveNext())
                    {
                        if (AllowFace(iterFaces))
                        {
                            Face face = (Face)iterFaces.Current;
                            _Faces.Add(face);
                            _FacesAndTransforms.Add(new FaceAndTransfom(face, tuple.Item1));
                            aFaces.Append(face);
                            // A face with no reference stores null in References, so that list
                            // still lines up index for index with _Faces.
                            References.Add(face.Reference?.ConvertToStableRepresentation(oElement.Document));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only real Face objects and skips HermiteFace, so those faces never enter the
        /// three aligned lists.
        /// </summary>
        private static bool AllowFace(FaceArrayIterator iterFaces)
        {
            return iterFaces.Current is Face && !(iterFaces.Current is HermiteFace);
        }
        /// <summary>
        /// Walks the element's top-level geometry: solids with volume above zero give their faces
        /// with the identity transform, geometry instances give the faces of their symbol solids
        /// with the instance transform, and lines are kept when _getLines is set. Solids of zero
        /// volume are skipped on both levels.
        /// </summary>
        public void GetFacesAllSolids()
        {
            _Faces = new List<Face>();
            _FacesAndTransforms = new List<FaceAndTransfom>();
            References = new List<string>();
            T = null;

            Options opt = oElement.Document.Application.Create.NewGeometryOptions();
            opt.ComputeReferences = true;
            if (!SM_USE_VIEW_Geometry)
            {
                opt.DetailLevel = V.DetailLevel;
            }
            else
            {
                opt.View = V;
            }

            // Kept in a field, so the geometry stays reachable from this object after the method
            // returns.
            oGeometry = oElement.get_Geometry(opt);
            if (oGeometry != null)
                GC.SuppressFinalize(oGeometry);
            if (oGeometry != null)
            {
                foreach (GeometryObject gO in oGeometry)
                {
                    if (gO is Solid)
                    {
                        Solid solid = (Solid)gO;
                        if (solid.Faces != null && solid.Volume > 0.0)
                        {
                            gObjects.Add(solid);
                            aSolids.Add(solid);
                            FaceArrayIterator iterFaces = solid.Faces.ForwardIterator();
                            while (iterFaces.MoveNext())
                            {
                                if (AllowFace(iterFaces))
                                {
                                    Face face = (Face)iterFaces.Current;
                                    _Faces.Add(face);
                                    _FacesAndTransforms.Add(new FaceAndTransfom(face, Transform.Identity));
                                    aFaces.Append(face);
                                    References.Add(face.Reference?.ConvertToStableRepresentation(oElement.Document));
                                }
                            }
                        }
                    }

                    if (gO is Line && _getLines)
                        Lines.Add(gO as Line);

                    if (gO is GeometryInstance)
                    {
                        GeometryInstance instInst = (GeometryInstance)gO;
                        // GetSymbolGeometry gives geometry in the symbol's own coordinates, which
                        // is why each of these faces is paired with instInst.Transform rather than
                        // the identity.
                        oGeometryElement = instInst.GetSymbolGeometry();
                        if (oGeometryElement != null)
                        {
                            foreach (GeometryObject gO2 in oGeometryElement)
                            {
                                if (gO2 is Solid)
                                {
                                    Solid solid_ = (Solid)gO2;
                                    if (solid_.Faces != null & solid_.Volume > 0.0)
                                    {
                                        gObjects.Add(solid_);
                                        aSolids.Add(solid_);
                                        FaceArrayIterator iterFaces_ = solid_.Faces.ForwardIterator();
                                        while (iterFaces_.MoveNext())
                                        {
                                            if (AllowFace(iterFaces_))
                                            {
                                                Face face = (Face)iterFaces_.Current;
                                                _Faces.Add(face);
                                                _FacesAndTransforms.Add(new FaceAndTransfom(face, instInst.Transform));
                                                aFaces.Append(face);
                                                References.Add(face.Reference?.ConvertToStableRepresentation(oElement.Document));
                                                // Overwritten for every face, so after the loop T
                                                // holds the transform of the last instance that gave
                                                // a face.
                                                T = instInst.Transform;
                                            }
                                        }
                                    }
                                }
                                // These lines are stored as read from the symbol geometry, without
                                // the instance transform applied.
                                if (gO2 is Line && _getLines)
                                    Lines.Add(gO2 as Line);
                            }
                        }
                    }
                }
            }
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Regenerates the document first so the validity check sees current geometry; every
        /// exception is swallowed, so the property getters still return the stored lists.
        /// </summary>
        public void Refresh()
        {
            try
            {
                DocumentRefreshUtils.RegenerateDocument(oElement.Document);
                if (IsRefreshNeeded())
                    RefreshByReferences();
            }
            catch { }
        }
        /// <summary>
        /// Reads the geometry again, builds a list of stable reference and face pairs, and for each
        /// stored reference writes the first match into _Faces and _FacesAndTransforms at the same
        /// index. An index with no match keeps its old face; for example, with three references
        /// where only indexes 0 and 2 match, index 1 is left as it was.
        /// </summary>
        private void RefreshByReferences()
        {
            try
            {
                List<System.Tuple<string, FaceAndTransfom>> list = new List<System.Tuple<string, FaceAndTransfom>>();
                if (!USE_SINGLE_SOLID_WITH_MAX_VOLUME)
                {
                    // The fresh list is built without the HermiteFace and volume filters, but only
                    // entries whose string equals a stored reference are used.
                    list = GetFacesReferenceAllFaces(oElement, V);
                }
                else
                    list = GetFacesReferenceMaxSolid(oElement, V);

                // Bounded by References.Count and writes into the other two lists at the same
                // index, so it relies on all three having been filled in step.
                for (int i = 0; i < References.Count; i++)
                {
                    var reference = References[i];
                    try
                    {
                        var tuple = list.Find(x => x.Item1 == reference);
                        if (tuple != null)
                        {
                            _Faces[i] = tuple.Item2.Face;
                            try
                            {
                                _FacesAndTransforms[i] = tuple.Item2;
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Probes only the first stored face: if reading its edge loops throws, the face is taken
        /// as stale and true is returned; an empty list also returns true.
        /// </summary>
        private bool IsRefreshNeeded()
        {
            try
            {
                if (_Faces.Count > 0)
                {
                    var count = _Faces[0].EdgeLoops.Size;
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Mirrors the all-solids path for the refresh: top-level solid faces with the identity
        /// transform and symbol faces with the instance transform, each keyed by its stable
        /// reference string.
        /// </summary>
        public static List<System.Tuple<string, FaceAndTransfom>> GetFacesReferenceAllFaces(Element oElement, View V)
        {
            List<System.Tuple<string, FaceAndTransfom>> result = new List<System.Tuple<string, FaceAndTransfom>>();

            Options opt = oElement.Document.Application.Create.NewGeometryOptions();
            opt.ComputeReferences = true;
            if (!SM_USE_VIEW_Geometry)
            {
                opt.DetailLevel = V.DetailLevel;
            }
            else
            {
                opt.View = V;
            }

            GeometryElement oGeometry = oElement.get_Geometry(opt);

            if (oGeometry != null)
            {
                foreach (GeometryObject gO in oGeometry)
                {
                    if (gO is Solid)
                    {
                        Solid solid = (Solid)gO;
                        if (solid.Faces != null)
                        {
                            FaceArrayIterator iterFaces = solid.Faces.ForwardIterator();
                            while (iterFaces.MoveNext())
                            {
                                if (iterFaces.Current is Face)
                                {
                                    Face face = (Face)iterFaces.Current;
                                    if (face.Reference != null)
                                    {
                                        result.Add(new System.Tuple<string, FaceAndTransfom>(face.Reference.ConvertToStableRepresentation(oElement.Document), new FaceAndTransfom(face, Transform.Identity)));
                                    }
                                    else
                                    {
                                        result.Add(new System.Tuple<string, FaceAndTransfom>("", new FaceAndTransfom(face, Transform.Identity)));
                                    }
                                }
                            }
                        }
                    }
                    if (gO is GeometryInstance)
                    {
                        GeometryInstance instInst = (GeometryInstance)gO;
                        GeometryElement oGeometryElement = instInst.GetSymbolGeometry();
                        if (oGeometryElement != null)
                        {
                            foreach (GeometryObject gO2 in oGeometryElement)
                            {
                                if (gO2 is Solid)
                                {
                                    Solid solid_ = (Solid)gO2;
                                    if (solid_.Faces != null)
                                    {
                                        FaceArrayIterator iterFaces_ = solid_.Faces.ForwardIterator();
                                        while (iterFaces_.MoveNext())
                                        {
                                            if (iterFaces_.Current is Face)
                                            {
                                                Face face = (Face)iterFaces_.Current;
                                                if (face.Reference != null)
                                                {
                                                    result.Add(new System.Tuple<string, FaceAndTransfom>(face.Reference.ConvertToStableRepresentation(oElement.Document), new FaceAndTransfom(face, instInst.Transform)));
                                                }
                                                else
                                                {
                                                    result.Add(new System.Tuple<string, FaceAndTransfom>("", new FaceAndTransfom(face, instInst.Transform)));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Mirrors the largest-solid path for the refresh, keying the faces of the largest-volume
        /// solid by stable reference and pairing each with that solid's transform.
        /// </summary>
        public static List<System.Tuple<string, FaceAndTransfom>> GetFacesReferenceMaxSolid(Element oElement, View V)
        {
            List<System.Tuple<string, FaceAndTransfom>> result = new List<System.Tuple<string, FaceAndTransfom>>();

            Options opt = oElement.Document.Application.Create.NewGeometryOptions();
            opt.ComputeReferences = true;
            if (!SM_USE_VIEW_Geometry)
            {
                opt.DetailLevel = V.DetailLevel;
            }
            else
            {
                opt.View = V;
            }

            var solidsAndTransforms = new List<System.Tuple<Transform, Solid>>();
            SolidExtensionUtils.GetSolidsAndTransforms(oElement, ref solidsAndTransforms, recursive: true, opt, null);

            var tuple = solidsAndTransforms.OrderByDescending(x => x.Item2.Volume).FirstOrDefault();

            if (tuple != null)
            {
                if (tuple.Item2 != null)
                {
                    if (tuple.Item2.Faces != null)
                    {
                        FaceArrayIterator iterFaces = tuple.Item2.Faces.ForwardIterator();
                        while (iterFaces.MoveNext())
                        {
                            if (iterFaces.Current is Face)
                            {
                                Face face = (Face)iterFaces.Current;
                                if (face.Reference != null)
                                {
                                    result.Add(new System.Tuple<string, FaceAndTransfom>(face.Reference.ConvertToStableRepresentation(oElement.Document), new FaceAndTransfom(face, tuple.Item1)));
                                }
                                else
                                {
                                    result.Add(new System.Tuple<string, FaceAndTransfom>("", new FaceAndTransfom(face, tuple.Item1)));
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
