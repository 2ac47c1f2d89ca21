/*
 * Gathers the Revit FamilyInstance beams and the plate profile segments of a timber frame, either
 * all at once or by kind: plates, pads, ridges, noggings, T-joins and additional elements. Each
 * getter asks the matching manager, segment group or profile node for its beams and skips parts
 * that are null. Most getters wrap their work in an empty catch, so a failure part way returns
 * whatever was gathered up to that point instead of throwing. Segment getters return
 * ProfileSegment objects with the left group first; for plates, the right group is reversed. The
 * ridge getters and the vertical cutting getter read the frame passed in, not this instance.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
	public partial class TotalFrame
    {
        #region Public Methods - Used by Joints

        /// <summary>
        /// Collects every timber member of the given frame for joint making. Each manager is added
        /// only when present, so a frame with missing parts yields a shorter list, and a null frame
        /// yields an empty list. Nothing is removed when a member is reached by more than one
        /// route. Bottom plate beams are read from the frame argument, like the other members.
        /// </summary>
        public List<FamilyInstance> GetAllFrameBeams(Document doc, TotalFrame frame, bool includeDetails = true, bool includeAdditionalDetailsOnVerticalFace=false)
        {
            var beams = new List<FamilyInstance>();

            if (frame != null)
            {
                // Top plates are requested with their pad included (true). Bottom plates use their
                // default, which also brings in the bottom pad and the uncut bottom segments.
                beams.AddRange(frame.GetAllTopPlateBeams(doc, true));
                beams.AddRange(frame.GetAllBottomPlateBeams(doc));
                
                beams.AddRange(frame.GetAllSideSegmentsBeams(doc));
                beams.AddRange(frame.GetStudBeams(doc));
                beams.AddRange(frame.GetMiddleStudBeams(doc));

                if (frame.HasFrameOpenings())
                {
                    foreach (var opening in frame.FrameOpenings)
                    {
                        beams.AddRange(opening.GetAllBeams(doc, false, false));
                    }
                }

                if (frame.TJoinsManger != null)
                {
                    beams.AddRange(frame.TJoinsManger.GetAllBeams(doc));
                }

                // GetAllRidgeBeams is called on this instance but reads only the frame argument.
                // With its default ridge type it gathers ridges from both the top and the bottom
                // profile nodes.
                beams.AddRange(GetAllRidgeBeams(doc, frame));
                
                if (frame.BottomProfileNodes != null)
                {
                    foreach (var node in frame.BottomProfileNodes)
                    {
                        if(node!=null && node.Ridge != null && node.Ridge.ProfileCurve != null)
                        beams.AddRange(node.Ridge.GetAllBeams(doc));
                    }
                }

                // The single-purpose getters below call this with one flag each: first alone for
                // horizontal noggings, third alone for cut-opening noggings, fourth alone for
                // vertical noggings. Here the fourth flag is false, so the managers that
                // GetVerticalNoggingBeams selects by that flag alone are not requested.
                var managers = frame.GetNoggingManagers(true, true, true, false);
                foreach (var manager in managers)
                {
                    if (manager != null)
                    {
                        beams.AddRange(manager.GetAllBeams(doc));
                    }
                }

                if (frame.BracingManager != null)
                {
                    beams.AddRange(frame.BracingManager.GetAllBeams(doc));
                }
                
                if (frame.BracingGroupManager != null)
                {
                    beams.AddRange(frame.BracingGroupManager.GetAllBeams(doc));
                }

                if (frame.AdditionalElementsManager != null)
                {
                    // The third argument true matches what GetAllVerticalBeamsForCutting and
                    // GetAllAditionalElementsVerticalAndHorizontal pass for the left and right
                    // vertical beams.
                    beams.AddRange(GetAdditionalVerticalBeams(doc,frame,true));
                    beams.AddRange(GetAdditionalHorizontalBeams(doc, frame));
                    beams.AddRange(GetAdditionalVerticalSupportBeams(doc, frame));
                }

                // When includeDetails is false, only the four detail managers below are skipped;
                // every other part is still gathered.
                if (includeDetails)
                {
                    if (frame.VerticalHoleManager != null)
                    {
                        beams.AddRange(frame.VerticalHoleManager.GetAllBeams(doc));
                    }

                    if (frame.DetailsOnHorizontalManager != null)
                    {
                        beams.AddRange(frame.DetailsOnHorizontalManager.GetAllBeams(doc));
                    }

                    if (frame.DetailsOnStudsJoistsManager != null)
                    {
                        beams.AddRange(frame.DetailsOnStudsJoistsManager.GetAllBeams(doc));
                    }

                    if (frame.AdditionalDetailsManager != null)
                    {
                        beams.AddRange(frame.AdditionalDetailsManager.GetAllBeams(doc));
                    }
                }

                if (frame.ExternalAdditionalFrameElements != null)
                {
                    // The null-conditional chain with the empty fallback means a missing
                    // CopiedFrameElements or AddedExternalFrameElements adds nothing instead of
                    // throwing.
                    beams.AddRange(frame.ExternalAdditionalFrameElements?.CopiedFrameElements?.GetAllBeams(doc) ?? Enumerable.Empty<FamilyInstance>());
                }
                if (frame.ExternalAdditionalFrameElements != null)
                {
                    beams.AddRange(frame.ExternalAdditionalFrameElements?.AddedExternalFrameElements?.GetAllBeams(doc) ?? Enumerable.Empty<FamilyInstance>());
                }

                //additional stuff on the vertical face - on a commonwallentryframe
                if(frame.AdditionalElementsManager != null)
                {
                    // This runs whenever an AdditionalElementsManager exists, regardless of
                    // includeDetails.
                    beams.AddRange(frame.AdditionalElementsManager.GetAdditionalDetailsOnVerticalFace(doc));
                }
            }

            return beams;
        }

        /// <summary>
        /// Returns an empty list when there is no T-join manager. Any exception from the manager is
        /// swallowed, and the list built so far is returned.
        /// </summary>
        public List<FamilyInstance> GetTJoinBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                if (TJoinsManger != null)
                {
                    beams.AddRange(TJoinsManger.GetAllBeams(doc));
                }
            }
            catch
            {
                
            }

            return beams;
        }

        /// <summary>
        /// Uses only the fourth GetNoggingManagers flag, which GetAllFrameBeams passes as false.
        /// </summary>
        public List<FamilyInstance> GetVerticalNoggingBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                var managers = GetNoggingManagers(false, false, false, true);
                foreach (var manager in managers)
                {
                    if (manager != null)
                    {
                        beams.AddRange(manager.GetAllBeams(doc));
                    }
                }
            }
            catch
            {

            }

            return beams;
        }

        /// <summary>
        /// Selects managers by the third flag only, which GetNoggingAndOpeningBeams appends as the
        /// opening noggings.
        /// </summary>
        public List<FamilyInstance> GetCutOpeningNoggingBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                var managers = GetNoggingManagers(false, false, true,false);
                foreach (var manager in managers)
                {
                    if (manager != null)
                    {
                        beams.AddRange(manager.GetAllBeams(doc));
                    }
                }
            }
            catch
            {

            }

            return beams;
        }

        /// <summary>
        /// Reads VerticalFreeNoggingManager directly instead of going through GetNoggingManagers.
        /// </summary>
        public List<FamilyInstance> GetVerticalFreeNoggingBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                if (VerticalFreeNoggingManager != null)
                {
                    beams.AddRange(VerticalFreeNoggingManager.GetAllBeams(doc));
                }
            }
            catch
            {

            }

            return beams;
        }

        /// <summary>
        /// Selects managers by the first GetNoggingManagers flag only.
        /// </summary>
        public List<FamilyInstance> GetHorizontalNoggingBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                var managers = GetNoggingManagers(true, false, false, false);
                foreach (var manager in managers)
                {
                    if (manager != null)
                    {
                        beams.AddRange(manager.GetAllBeams(doc));
                    }
                }
            }
            catch
            {

            }

            return beams;
        }

        /// <summary>
        /// Horizontal nogging beams come first, then cut-opening nogging beams. Each inner getter
        /// catches its own errors, so a failure in one does not drop the other's beams.
        /// </summary>
        public List<FamilyInstance> GetNoggingAndOpeningBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                //automatic horizontal noggings
                beams.AddRange(GetHorizontalNoggingBeams(doc));
                //opening noggings
                beams.AddRange(GetCutOpeningNoggingBeams(doc));
            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Appends the bottom beams onto the list GetAllTopPlateBeams returns. The same flag goes
        /// to both calls, so includeTopBottomPad=false drops the top pad and the bottom pad
        /// together.
        /// </summary>
        public List<FamilyInstance> GetAllTopBottomPlateBeams(Document doc, bool includeTopBottomPad=true)
        {
            var beams = GetAllTopPlateBeams(doc, includeTopBottomPad);
            beams.AddRange(GetAllBottomPlateBeams(doc, includeTopBottomPad));
            return beams;
        }

        public List<FamilyInstance> GetAllBottomPlateBeams(Document doc, bool includeBottomPad = true)
        {
            var allBeams = new List<FamilyInstance>();
            try
            {
                // Here the right group's beams are added before the left, the opposite order from
                // GetBottomPlateSegments. A group whose Segments is null throws on ForEach. The
                // catch swallows that, and the later steps, including the pad and the uncut beams,
                // are then skipped.
                BottomRightProfileSegmentGroup?.Segments.ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
                BottomLeftProfileSegmentGroup?.Segments.ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
                
                if (includeBottomPad)
                {
                    allBeams.AddRange(GetAllBottomPadBeams(doc));
                }
                
                // Uncut bottom plate beams are added whatever includeBottomPad says.
                allBeams.AddRange(GetAllBottomPlateUnCutBeams(doc));
            }
            catch
            {
            }
            return allBeams;
        }

        /// <summary>
        /// Returns an empty list when the frame has no BottomPad. The inner catch keeps a failure
        /// in the pad groups from reaching the outer one; either way, the beams gathered so far are
        /// returned.
        /// </summary>
        public List<FamilyInstance> GetAllBottomPadBeams(Document doc)
        {
            var allBeams = new List<FamilyInstance>();
            try
            {
                if (BottomPad != null)
                {
                    try
                    {
                        // As with the bottom plate beams, the right pad group comes before the
                        // left, and the uncut pad beams come last.
                        BottomPad.RightSegmentGroup?.Segments.ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
                        BottomPad.LeftSegmentGroup?.Segments.ForEach(x => allBeams.AddRange(x.GetAllBeams(doc)));
                        allBeams.AddRange(GetAllBottomPadUnCutBeams(doc));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return allBeams;
        }

        /// <summary>
        /// All four getters run as soon as this method is called, because each returns a filled
        /// list; only the joining by Concat is deferred. The order is top plate, bottom plate with
        /// its uncut segments, top cover, and then bottom pad with its uncut segments.
        /// </summary>
        public IEnumerable<ProfileSegment> GetAllPlateSegments()
        {
            var profileSegments = GetTopPlateSegments()
                .Concat(GetBottomPlateSegments())
                .Concat(GetTopCoverPlateSegments())
                .Concat(GetBottomPadSegments());
            return profileSegments;
        }

        /// <summary>
        /// The left group comes in stored order, then the right group reversed. For example, left
        /// [L1, L2] and right [R1, R2] give L1, L2, R2, R1, followed by the uncut segments when
        /// getUncutAlso is true.
        /// </summary>
        public List<ProfileSegment> GetBottomPlateSegments(bool getUncutAlso=true)
        {
            var profileSegments = new List<ProfileSegment>();
            try
            {
                if (BottomLeftProfileSegmentGroup?.Segments != null)
                {
                    profileSegments.AddRange(BottomLeftProfileSegmentGroup.Segments);
                }
                
                if (BottomRightProfileSegmentGroup?.Segments != null)
                {
                    // A copy is reversed because List.Reverse works in place and would otherwise
                    // reorder the group's own Segments list.
                    var revSegments = new List<Plate.Segments.BottomProfileSegment>(BottomRightProfileSegmentGroup.Segments);
                    revSegments.Reverse();
                    profileSegments.AddRange(revSegments);
                }
                
                if (getUncutAlso)
                {
                    profileSegments.AddRange(GetBottomPlateUnCutSegments());
                }
            }
            catch
            {
            }
            return profileSegments;
        }

        /// <summary>
        /// Unlike the plate getters, the pad's right group is added in stored order, not reversed.
        /// The pad's uncut segments are always appended, and there is no flag to leave them out.
        /// </summary>
        public List<ProfileSegment> GetBottomPadSegments()
        {
            var profileSegments = new List<ProfileSegment>();
            try
            {
                if (BottomPad != null)
                {
                    if (BottomPad.LeftSegmentGroup != null && BottomPad.LeftSegmentGroup.Segments != null)
                    {
                        profileSegments.AddRange(BottomPad.LeftSegmentGroup.Segments);
                    }

                    if (BottomPad.RightSegmentGroup != null && BottomPad.RightSegmentGroup.Segments != null)
                    {
                        profileSegments.AddRange(BottomPad.RightSegmentGroup.Segments);
                    }

                    var unCutSegments = GetBottomPadUnCutSegments();
                    profileSegments.AddRange(unCutSegments);
                }
            }
            catch
            {
            }
            return profileSegments;
        }

        /// <summary>
        /// Same ordering as the bottom plate: left as stored, then right reversed through a copy.
        /// No uncut segments are added for the top plate.
        /// </summary>
        public List<ProfileSegment> GetTopPlateSegments()
        {
            var profileSegments = new List<ProfileSegment>();

            try
            {
                if (TopLeftProfileSegmentGroup != null && TopLeftProfileSegmentGroup.Segments != null)
                {
                    profileSegments.AddRange(TopLeftProfileSegmentGroup.Segments);
                }

                if (TopRightProfileSegmentGroup != null && TopRightProfileSegmentGroup.Segments != null)
                {
                    var revSegments = new List<Plate.Segments.TopProfileSegment>(TopRightProfileSegmentGroup.Segments);
                    revSegments.Reverse();
                    profileSegments.AddRange(revSegments);
                }
            }
            catch
            {
            }

            return profileSegments;
        }

        /// <summary>
        /// Both cover groups are added in stored order, and no uncut segments are gathered for the
        /// cover.
        /// </summary>
        public List<ProfileSegment> GetTopCoverPlateSegments()
        {
            var profileSegments = new List<ProfileSegment>();
            try
            {
                if (TopCover != null)
                {
                    if (TopCover.LeftSegmentGroup != null && TopCover.LeftSegmentGroup.Segments != null)
                    {
                        profileSegments.AddRange(TopCover.LeftSegmentGroup.Segments);
                    }

                    if (TopCover.RightSegmentGroup != null && TopCover.RightSegmentGroup.Segments != null)
                    {
                        profileSegments.AddRange(TopCover.RightSegmentGroup.Segments);
                    }
                }
            }
            catch
            {
            }

            return profileSegments;
        }

        #endregion Public Methods - Used by Joints

        #region Private Methods

        /// <summary>
        /// Turns each uncut bottom plate segment into its beams and skips null entries. The result
        /// is appended last by GetAllBottomPlateBeams.
        /// </summary>
        private List<FamilyInstance> GetAllBottomPlateUnCutBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                var profileSegments = GetBottomPlateUnCutSegments();
                foreach (var profileSegment in profileSegments)
                {
                    if (profileSegment != null)
                    {
                        beams.AddRange(profileSegment.GetAllBeams(doc));
                    }
                }
            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Turns each uncut bottom pad segment into its beams and skips null entries. The result is
        /// appended last by GetAllBottomPadBeams.
        /// </summary>
        private List<FamilyInstance> GetAllBottomPadUnCutBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                var profileSegments = GetBottomPadUnCutSegments();
                foreach (var profileSegment in profileSegments)
                {
                    if(profileSegment!=null)
                    {
                        beams.AddRange(profileSegment.GetAllBeams(doc));
                    }
                }
            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Takes the UnCutSegment of each bottom plate segment that has one and has
        /// PlaceUncutSegment set: left group first, then right in stored order. Each group has its
        /// own try, so an error in the left group, such as null Segments, still lets the right
        /// group be read.
        /// </summary>
        public List<ProfileSegment> GetBottomPlateUnCutSegments()
        {
            var unCutSegments = new List<ProfileSegment>();
            if (BottomLeftProfileSegmentGroup != null)
            {
                try
                {
                    BottomLeftProfileSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                }
                catch
                {
                }
            }

            if (BottomRightProfileSegmentGroup != null)
            {
                try
                {
                    BottomRightProfileSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                }
                catch
                {
                }
            }

            return unCutSegments;
        }

        /// <summary>
        /// Same filter as GetBottomPlateUnCutSegments, applied to the pad's left and then right
        /// group. An outer try also covers the BottomPad access, and a missing pad gives an empty
        /// list.
        /// </summary>
        public List<ProfileSegment> GetBottomPadUnCutSegments()
        {
            var unCutSegments = new List<ProfileSegment>();
            try
            {
                if (BottomPad != null)
                {
                    if (BottomPad.LeftSegmentGroup != null)
                    {
                        try
                        {
                            BottomPad.LeftSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                        }
                        catch
                        {
                        }
                    }

                    if (BottomPad.RightSegmentGroup != null)
                    {
                        try
                        {
                            BottomPad.RightSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment).ForEach(y => unCutSegments.Add(y.UnCutSegment));
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return unCutSegments;
        }

        /// <summary>
        /// Top ridges come first, then bottom ridges. Only the frame argument is read, so calling
        /// this on one frame with another frame gathers the other frame's ridges.
        /// </summary>
        public List<FamilyInstance> GetAllRidgeBeams(Document doc, TotalFrame frame, RidgeType ridgeType = RidgeType.Any) 
        {
            var beams = GetTopRidgeBeams(doc, frame, ridgeType);
            beams.AddRange(GetBottomRidgeBeams(doc, frame, ridgeType));
            return beams;
        }

        /// <summary>
        /// A node counts only when the node, its Ridge and the ridge's ProfileCurve are all
        /// non-null and the ridge's type passes AllowRidge for the requested type. A null frame
        /// throws on first access; the exception is caught and an empty list is returned.
        /// </summary>
        public List<FamilyInstance> GetBottomRidgeBeams(Document doc, TotalFrame frame ,RidgeType ridgeType=RidgeType.Any)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                if (frame.BottomProfileNodes != null)
                {
                    foreach (var node in frame.BottomProfileNodes)
                    {
                        if (node?.Ridge?.ProfileCurve != null && node.Ridge.RidgeType.AllowRidge(ridgeType))
                        {
                            beams.AddRange(node.Ridge.GetAllBeams(doc));
                        }
                    }
                }
            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Same rule as GetBottomRidgeBeams, applied to TopProfileNodes.
        /// </summary>
        public List<FamilyInstance> GetTopRidgeBeams(Document doc, TotalFrame frame, RidgeType ridgeType=RidgeType.Any)
        {
            var beams = new List<FamilyInstance>();
            
            try
            {
                if (frame.TopProfileNodes != null)
                {
                    foreach (var node in frame.TopProfileNodes)
                    {
                        if (node?.Ridge?.ProfileCurve != null && node.Ridge.RidgeType.AllowRidge(ridgeType))
                        {
                            beams.AddRange(node.Ridge.GetAllBeams(doc));
                        }
                    }
                }
            }
            catch
            {

            }
            return beams;
        }

        /// <summary>
        /// Gathers, in order, the studs, the side segments, the T-joins and the left and right
        /// additional vertical beams of the frame argument.
        /// </summary>
        public List<FamilyInstance> GetAllVerticalBeamsForCutting(Document doc, TotalFrame frame)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                //studs
                beams.AddRange(frame.GetStudBeams(doc));
                //side study

                bool allCornnersMitered = frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value && frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value;

                // Side segment beams are left out only when both miter settings are true. For
                // example, MitterSideStudPlates true with MitterTopBottomPlates false gives false
                // here, so side segments are included. If either setting has no value, .Value
                // throws just above, the catch swallows it, and only the stud beams are returned.
                if (!allCornnersMitered)
                {
                    beams.AddRange(frame.GetAllSideSegmentsBeams(doc));
                }

                //tjoins
                if (frame.TJoinsManger != null)
                {
                    beams.AddRange(frame.TJoinsManger.GetAllBeams(doc));
                }

                //additional stuff on left and right
                beams.AddRange(GetAdditionalVerticalBeams(doc, frame, true));
            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Makes the same additional element calls as GetAllFrameBeams, but on this frame. The
        /// order is vertical, then vertical support, then horizontal beams.
        /// </summary>
        public List<FamilyInstance> GetAllAditionalElementsVerticalAndHorizontal(Document doc)
        {
            var beams = new List<FamilyInstance>();
            try
            {
                //additional stuff on left and right
                beams.AddRange(GetAdditionalVerticalBeams(doc, this, true));

                //vertical supports
                beams.AddRange(GetAdditionalVerticalSupportBeams(doc, this));

                beams.AddRange(GetAdditionalHorizontalBeams(doc, this));
            }
            catch
            {
            }

            return beams;
        }

        #endregion Private Methods
    }
}
