/*
 * Describes one part for analysis: its outer profile, the profiles of the holes in its front face,
 * and the face itself. The constructor builds the outer profile model as side edges, then reads
 * the inner loops of the front face and turns each into a model whose edges are all marked as
 * inner loop edges. AnalyseWith compares only the outer profiles of two parts.
 * GetOutterAndInnerModels returns the outer model first and then the inner ones.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class PartAnalysisInfo
    {
        /// <summary>
        /// Starts as an empty list so AddInnerLoops can add to it; the setter may store null, which
        /// GetOutterAndInnerModels skips.
        /// </summary>
        private List<PartProfileModel> _innerLoops = new List<PartProfileModel>();
        public List<PartProfileModel> InnerLoops {
            get { return this._innerLoops; }
            set { this._innerLoops = value; }
        }

        /// <summary>
        /// The front face must be assigned before AddInnerLoops runs, since the inner loops are
        /// read from that face.
        /// </summary>
        public PartAnalysisInfo(Part part, ProfileCurveModel partProfile, PlanarFace partFrontFace, FrameVectors fv, bool isCounterClockwise)
        {
            this.Part = part;
            this.ProfileModel = new PartProfileModel(partProfile, Profile.PartEdgePosition.SideEdge, fv, isCounterClockwise);
            this.PartFrontFace = partFrontFace;

            AddInnerLoops(partFrontFace, fv);
        }

        /// <summary>
        /// An exception in any loop stops the remaining loops from being added, but the models
        /// already added stay in InnerLoops.
        /// </summary>
        private void AddInnerLoops(PlanarFace partFrontFace, FrameVectors fv)
        {
            try
            {
                ///add inner loops
                var innerLoops = BaseProfileManager.CalculateInnerLoopsFromFace(partFrontFace);
                foreach (var innerLoop in innerLoops)
                {
                    #region analyse is inner loop counterclockwise
                    bool isInnerCounterClockwise = false;
                    try
                    {
                        // If the loop can't be built or tested, the flag stays false, and the flip
                        // below turns it into true.
                        isInnerCounterClockwise = CurveLoop.Create(innerLoop).IsCounterclockwise(fv.Normal);
                    }
                    catch { }
                    // The orientation is reversed: a loop counterclockwise about fv.Normal is
                    // stored as false, and a clockwise one as true.
                    isInnerCounterClockwise = !isInnerCounterClockwise;
                    #endregion

                    var profileModelForLoop = BaseProfileManager.GetProfileCurveModel(innerLoop.ConvertToArray(), fv.LeftToRight, fv.BottomToTop, false);
                    var newLoopModel = new PartProfileModel(profileModelForLoop, PartEdgePosition.InnerLoopEdge, fv, isInnerCounterClockwise);
                    // Every edge is set to InnerLoopEdge after construction, whatever position the
                    // model gave it.
                    newLoopModel.GetAllEdges().ForEach(ie => ie.EdgePositionByProfile = PartEdgePosition.InnerLoopEdge);
                    InnerLoops.Add(newLoopModel);
                }
            }
            catch { }
        }

        /// <summary>
        /// Inner loops take no part in this comparison; a null other or a failure inside the
        /// profile comparison is swallowed.
        /// </summary>
        public void AnalyseWith(PartAnalysisInfo other)
        {
            try
            {
                if (this.ProfileModel != null) this.ProfileModel.AnalyseWith(other.ProfileModel);
            }
            catch { }
        }

        public List<PartProfileModel> GetOutterAndInnerModels()
        {
            List<PartProfileModel> result = new List<PartProfileModel>();
            if (this.ProfileModel != null) result.Add(ProfileModel);
            // Only the list itself is checked for null; its items are added as they are.
            if (this.InnerLoops != null) result.AddRange(this.InnerLoops);

            return result;
        }

        public Part Part { get; set; }

        public PartProfileModel ProfileModel { get; set; }
        /// <summary>
        /// the biggest face of the part
        /// </summary>
        public PlanarFace PartFrontFace { get; set; }

        public Plane GetFacePlane()
        {
            // PartFrontFace must be set, because it is read with no null check.
            return PlaneUtils.NewPlane(this.PartFrontFace.FaceNormal, this.PartFrontFace.Origin);
        }
    }
}
