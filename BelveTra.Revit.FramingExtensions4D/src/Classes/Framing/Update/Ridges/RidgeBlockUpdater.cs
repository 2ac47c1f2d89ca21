using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// Places the block of studs at a corner (stepped) ridge clear of openings. Each member runs
    /// up to the plate above its own position, so members on the higher side reach the higher
    /// plate; a member the deleted-ridge manager does not allow is left out, and with the block's
    /// setting the studs face the outside of the frame.
    /// </summary>
    public class RidgeBlockUpdater : RidgeUpdaterBase
    {
        private readonly DeleteRidgeReconnectPlates _deletedRidgeManager;

        public RidgeBlockUpdater(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, DeleteRidgeReconnectPlates deletedRidgeManager)
            : base(frameManager, openingBoxes)
        {
            _deletedRidgeManager = deletedRidgeManager;
        }

        public void CreateUpdate(Ridge ridge, ProfileNode profileNode, RidgeBlock ridgeBlock, CornerRidgeHelper cornerRidgeHelper)
        {
            try
            {
                var updater = new RidgeBlockCustomUpdater(this, profileNode, ridgeBlock, cornerRidgeHelper,
                    new StudsUpdaterCustom(_frameManager, FrameBoxes.GetBoxes(_frameManager), ridgeBlock.Block));
                updater.UpdateVertical(ridge);
            }
            catch
            {
                // ignored
            }
        }

        private class RidgeBlockCustomUpdater : StudCustomUpdater
        {
            private readonly RidgeBlockUpdater _owner;
            private readonly ProfileNode _profileNode;
            private readonly RidgeBlock _ridgeBlock;
            private readonly CornerRidgeHelper _cornerRidgeHelper;
            private List<CustomJoinItemAnalyzed> _items = new List<CustomJoinItemAnalyzed>();

            public RidgeBlockCustomUpdater(RidgeBlockUpdater owner, ProfileNode profileNode, RidgeBlock ridgeBlock,
                CornerRidgeHelper cornerRidgeHelper, StudsUpdaterCustom updater)
                : base(updater, owner._frameManager, ridgeBlock.Block)
            {
                _owner = owner;
                _profileNode = profileNode;
                _ridgeBlock = ridgeBlock;
                _cornerRidgeHelper = cornerRidgeHelper;
            }

            protected override List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
            {
                _items = base.GetItemsToPlace(doc);
                return _items;
            }

            /// <summary>
            /// The item is matched by its family type, the first item of that type being taken.
            /// </summary>
            protected override bool IsAllowedToPlace(ref IInsertLineData insertLine, FamilySymbol fs)
            {
                if (_owner._deletedRidgeManager == null || !(insertLine?.InsertLine is Line line))
                    return true;

                CustomJoinItemAnalyzed item = _items.FirstOrDefault(x => x?.Symbol?.Symbol?.Id == fs?.Id);
                return _owner._deletedRidgeManager.IsAllowedToPlace(line, item, _cornerRidgeHelper);
            }

            protected override void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment,
                ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb)
            {
                base.UpdateParameters(beam, item, segment, joinsToTopSegment, joinsToBottomSegment, fb);
                if (beam != null && _ridgeBlock.BlockSettings.RotateFacingOfStudToOutsideOfFrame)
                {
                    _owner.RotateRidge(_profileNode, beam);
                }
            }
        }
    }
}
