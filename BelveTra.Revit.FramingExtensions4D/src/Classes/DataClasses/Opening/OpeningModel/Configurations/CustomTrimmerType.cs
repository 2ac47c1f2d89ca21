/*
 * Holds the left and right trimmer block definitions of an opening and answers questions about
 * them. The migrating constructor builds both sides from the same layered trimmer settings, taking
 * the right stud counts for the right side. It marks the pair symmetrical unless those settings
 * enable unsymmetrical trimmers. GetCustomConnection picks the block for a side: while
 * symmetrical, the left block serves both sides, so queries routed through it (HasTrimmers,
 * GetWidth and the extend and insert checks) never see the right block. NulifyBeamCount and
 * ContainsTrimmerPosition read both stored blocks directly.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    /// <summary>
    /// Left and right trimmer joint definitions, built either empty or migrated from the older
    /// layered trimmer settings.
    /// </summary>
    public class CustomTrimmerType
    {
        public bool IsSymetrical { get; set; }
        public CustomTrimmerConnection CustomTypeLeft { get; set; }
        public CustomTrimmerConnection CustomTypeRight { get; set; }

        public CustomTrimmerType()
        {
        }

        /// <summary>
        /// Both sides are built from the same layered types; the right side takes the right stud
        /// counts. The rotated form turns every item by 90 degrees.
        /// </summary>
        public CustomTrimmerType(TrimmerLayeredTypes<SerializedTrimmerItem> trimmerLayeredTypes, bool rotated = false)
        {
            CustomTypeLeft = MigrateFromOldSettings(trimmerLayeredTypes, false, rotated);
            CustomTypeRight = MigrateFromOldSettings(trimmerLayeredTypes, true, rotated);
            // Null settings fall through to false, so the pair counts as symmetrical: null gives
            // false, and !false gives true.
            IsSymetrical = !(trimmerLayeredTypes?.EnableUnsymetricLeftRightTrimmers ?? false);
        }

        private static CustomTrimmerConnection MigrateFromOldSettings(TrimmerLayeredTypes<SerializedTrimmerItem> layeredTypes, bool right, bool rotated)
        {
            var result = new CustomTrimmerConnection();
            // The connection is marked with the empty configuration name before the null check, so
            // even null settings yield a usable, non-null connection.
            result.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;
            if (layeredTypes == null)
            {
                return result;
            }

            result.ExtendSillAndHeaderIfAvailable = layeredTypes.ExtendSillAndHeaderIfAvailable;
            result.InsertSupportStudIfExtended = layeredTypes.InsertSupportStudIfExtended;
            result.InsertAdditionalStudIfExtended = layeredTypes.InsertAdditionalStudIfExtended;

            foreach (var typeInfo in layeredTypes.Types)
            {
                // The count is forced to 0 when the row count is not positive. For example,
                // RowCount 0 with StudCount 3 gives Count 0, so that item places no beam.
                var count = right ? typeInfo.StudCountRight : typeInfo.StudCount;
                result.Definition.Items.Add(new CustomJoinItemWithType()
                {
                    TypeDefinition = new SerializedTypeByDepth(typeInfo),
                    JoinItemDefinition = new ItemInJoinVm()
                    {
                        Count = typeInfo.RowCount > 0 ? count : 0,
                        Position = JoinItemPossition.Standart,
                        DepthByLayer = typeInfo.IsDepthDefinedByExternalSources,
                        Rotate180 = typeInfo.Rotate180,
                        Rotate90 = rotated || typeInfo.Rotate90,
                        TypeDefinition = new SerializedTypeByDepth(typeInfo),
                        TrimmerData = new TrimmerData { TrimmerType = typeInfo.TrimmerPosition },
                    }
                });
            }
            return result;
        }

        public CustomTrimmerConnection GetCustomConnection(bool left)
        {
            // The right block is returned only when the pair is unsymmetrical and the right side
            // is asked for. With IsSymetrical true and left false, the result is CustomTypeLeft.
            if (!IsSymetrical && !left)
            {
                return CustomTypeRight;
            }

            return CustomTypeLeft;
        }

        /// <summary>
        /// True when either side places at least one beam.
        /// </summary>
        public bool HasTrimmers()
        {
            // A missing connection counts as having no beams rather than throwing.
            return (GetCustomConnection(true)?.HasDefinedBeams() ?? false) ||
                   (GetCustomConnection(false)?.HasDefinedBeams() ?? false);
        }

        /// <summary>
        /// Sets the count of every item on both sides to zero.
        /// </summary>
        public void NulifyBeamCount()
        {
            // Both stored blocks are zeroed even while symmetrical, so a later switch to
            // unsymmetrical also finds zero counts on the right. Blocks or definitions without an
            // item list are skipped.
            foreach (var connection in new[] { CustomTypeLeft, CustomTypeRight })
            {
                if (connection?.Definition?.Items == null)
                {
                    continue;
                }

                foreach (var item in connection.Definition.Items)
                {
                    item.JoinItemDefinition.Count = 0;
                }
            }
        }

        /// <summary>
        /// Width of the (left) trimmer block laid out across the opening side.
        /// </summary>
        public double GetWidth(Autodesk.Revit.DB.Document doc, double coreLayerWidth, BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            // The analyzer works on the block GetCustomConnection(true) returns and is given no
            // symbol and dimension provider.
            return new Framing.CustomJoins.CustomTrimmerPassThroughAnalyzer(GetCustomConnection(true), coreLayerWidth, doc, fv.LeftToRight, fv.Normal, null).GetWidth();
        }

        /// <summary>
        /// True when an item of either side is a trimmer of the given kind.
        /// </summary>
        public bool ContainsTrimmerPosition(BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening.TrimmerType trimmerType)
        {
            // A null block, definition, item list, item or trimmer data never matches; comparing
            // with true turns a null result into false.
            return new[] { CustomTypeLeft, CustomTypeRight }.Any(x => x?.Definition?.Items?.Any(i => i?.JoinItemDefinition?.TrimmerData?.TrimmerType == trimmerType) == true);
        }

        public bool IsExtendSillAndHeaderRequired(FrameSide side, StudType studType)
        {
            // Only FrameSide.Left selects the left block; any other side value asks for the right
            // one, which falls back to the left while symmetrical. Without a connection the answer
            // is false.
            return GetCustomConnection(side == FrameSide.Left)?.GetExtend(studType) ?? false;
        }

        public bool IsInsertAdditionalStudIfExtended(FrameSide side)
        {
            return GetCustomConnection(side == FrameSide.Left)?.InsertAdditionalStudIfExtended ?? false;
        }

        public bool IsInsertSupportStudIfExtended(FrameSide side)
        {
            return GetCustomConnection(side == FrameSide.Left)?.InsertSupportStudIfExtended ?? false;
        }
    }
}
