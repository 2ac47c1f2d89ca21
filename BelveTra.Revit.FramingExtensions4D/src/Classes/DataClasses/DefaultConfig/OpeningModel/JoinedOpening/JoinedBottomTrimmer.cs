/*
 * Stores the left and right trimmer type lists for a joined bottom trimmer and builds from them a
 * two-item DoubleWindowDoorPositionTrimmerJoin. The first left type goes at ExternalSide1 and the
 * first right type at InternalSide1. Both type lists and the join are filled lazily in their
 * getters, and the join getter reads the type getters, so defaults are in place before it takes
 * Types[0]. Pick and PickDoorOrWindow turn the cached join into a one-side connection by keeping
 * only door-side or window-side items and resetting their positions to Standart. GetFirstSymbol
 * and GetFirstSymbol1 search the same join for the first item with a positive count on a preferred
 * side.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening
{
    public class JoinedBottomTrimmer
    {
        public bool DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow { get; set; } = true;


        /// <summary>
        /// Cached join. It stays null until DoublePositionJoin is first read, then holds the built
        /// value until something else is assigned through the setter.
        /// </summary>
        private DoubleWindowDoorPositionTrimmerJoin _doublePositionJoin = null;
        /// <summary>
        /// Starts as an empty container. The LeftLayeredTypes getter replaces its Types with a
        /// one-entry default list whenever Types is empty.
        /// </summary>
        private TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> _leftLayeredTypes = new TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount>();
        private TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> _rightLayeredTypes = new TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount>();

        public bool IsPreassembled { get; set; }

        public TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> LeftLayeredTypes
        {
            get
            {
                // An empty list is replaced rather than returned, so callers such as the
                // DoublePositionJoin builder can read Types[0].
                if (_leftLayeredTypes.Types.Count == 0)
                {
                    // The default entry copies family, type, UID, width, depth and the
                    // external-depth flag from a freshly constructed SerializedTrimmerItem,
                    // passing false and 0 for the remaining arguments.
                    var serializedTrimmer = new SerializedTrimmerItem();
                    _leftLayeredTypes.Types = new List<SerializedTypeByDepthAndCount>()
                    {
                        new SerializedTypeByDepthAndCount(serializedTrimmer.TypeFamilyName, serializedTrimmer.TypeName, serializedTrimmer.TypeUID, serializedTrimmer.Width, serializedTrimmer.Depth, false, serializedTrimmer.IsDepthDefinedByExternalSources, 0),
                    };
                }
                return _leftLayeredTypes;
            }
            set
            {
                // The value is stored as given. An empty Types list is only defaulted on the next
                // get.
                _leftLayeredTypes = value;
            }
        }

        public TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> RightLayeredTypes
        {
            get
            {
                // Same defaulting as LeftLayeredTypes, applied to the right-hand list.
                if (_rightLayeredTypes.Types.Count == 0)
                {
                    var serializedTrimmer = new SerializedTrimmerItem();
                    _rightLayeredTypes.Types = new List<SerializedTypeByDepthAndCount>()
                    {
                        new SerializedTypeByDepthAndCount(serializedTrimmer.TypeFamilyName, serializedTrimmer.TypeName, serializedTrimmer.TypeUID, serializedTrimmer.Width, serializedTrimmer.Depth, false, serializedTrimmer.IsDepthDefinedByExternalSources, 0),
                    };
                }
                return _rightLayeredTypes;
            }
            set
            {
                _rightLayeredTypes = value;
            }
        }

        public DoubleWindowDoorPositionTrimmerJoin DoublePositionJoin
        {
            get
            {
                // Built once from the current first left and right types and from IsPreassembled.
                // Later changes to those do not reach the cached join until a new value or null is
                // assigned through the setter.
                if (_doublePositionJoin == null)
                {
                    _doublePositionJoin = new DoubleWindowDoorPositionTrimmerJoin
                    {
                        Block = new CustomConnectionBase
                        {
                            Definition = new CustomConnectionBaseBase
                            {
                                ConfigurationName = CustomConnectionBase.EmptyConfigurationName,
                                Items = new ObservableCollectionEx<CustomJoinItemWithType>
                                {
                                    new CustomJoinItemWithType
                                    {
                                        // Each value here is read through the LeftLayeredTypes
                                        // getter, which defaults an empty list. The type,
                                        // depth-by-layer and rotation values each come from their
                                        // own new SerializedTypeByDepth built from Types[0].
                                        TypeDefinition = new SerializedTypeByDepth(LeftLayeredTypes.Types[0]),
                                        JoinItemDefinition = new ItemInJoinVm
                                        {
                                            Count = LeftLayeredTypes.Types[0].StudCount,
                                            Position = JoinItemPossition.ExternalSide1,
                                            DepthByLayer = new SerializedTypeByDepth(LeftLayeredTypes.Types[0]).IsDepthDefinedByExternalSources,
                                            Rotate180 = new SerializedTypeByDepth(LeftLayeredTypes.Types[0]).Rotate180,
                                            TypeDefinition = new SerializedTypeByDepth(LeftLayeredTypes.Types[0]),
                                            PreAssembled = IsPreassembled
                                        }
                                    },

                                    new CustomJoinItemWithType
                                    {
                                        TypeDefinition = new SerializedTypeByDepth(RightLayeredTypes.Types[0]),
                                        JoinItemDefinition = new ItemInJoinVm
                                        {
                                            Count = RightLayeredTypes.Types[0].StudCount,
                                            Position = JoinItemPossition.InternalSide1,
                                            DepthByLayer = new SerializedTypeByDepth(RightLayeredTypes.Types[0]).IsDepthDefinedByExternalSources,
                                            Rotate180 = new SerializedTypeByDepth(RightLayeredTypes.Types[0]).Rotate180,
                                            TypeDefinition = new SerializedTypeByDepth(RightLayeredTypes.Types[0]),
                                            PreAssembled = IsPreassembled
                                        }
                                    },
                                },
                            },
                        }
                    };
                }
                return _doublePositionJoin;
            }
            set
            {
                _doublePositionJoin = value;
            }
        }

        public bool UseFirstTrimerTypeForBottomCripple { get; set; }
        public bool UseSecondTrimerTypeForBottomCripple { get; set; }

        public JoinedBottomTrimmer()
        {

        }

        
        /// <summary>
        /// A pickCount of zero returns the connection for the picked side, and any other count
        /// returns the opposite side. For example, pickedSideIsDoors true with pickCount 1 yields
        /// the window-side connection. The result is null if building it threw.
        /// </summary>
        public CustomConnectionBase Pick(bool pickedSideIsDoors, int pickCount)
        {
            if (pickCount == 0)
            {
                if (pickedSideIsDoors)
                {
                    return GetDoorTrimmerFromDoubleJoin();
                }
                else
                    return GetWindowTrimmerFromDoubleJoin();

            }
            else
            {
                if (pickedSideIsDoors)
                {
                    return GetWindowTrimmerFromDoubleJoin();
                }
                else
                    return GetDoorTrimmerFromDoubleJoin();
            }
        }

        /// <summary>
        /// Returns a door-side connection built from the cached join, or null if any step throws.
        /// </summary>
        CustomConnectionBase GetDoorTrimmerFromDoubleJoin()
        {
            try
            {
                // The filtered Items collection is assigned on the object returned by CloneXML,
                // not on the DoublePositionJoin.Block reference itself.
                var r = ObjectCopier.CloneXML(DoublePositionJoin.Block);

                // Keeps only items whose position passes the door-side test. If none pass, the
                // returned connection has an empty item list.
                r.Definition.Items = new ObservableCollectionEx<CustomJoinItemWithType>(r.Definition.Items
                    .Where(x => x.JoinItemDefinition.Position.IsJoinedBottomTrimmerDoorSide()));
                // Positions are reset to Standart after filtering, because the side-specific
                // positions only have meaning inside the two-sided join.
                r.Definition.Items.ForEachExt(x => x.JoinItemDefinition.Position = JoinItemPossition.Standart);

                return r;
            }
            catch
            {

            }
            // Reached only when an exception was swallowed above, so callers must handle a null
            // connection.
            return null;
        }
        /// <summary>
        /// Mirror of GetDoorTrimmerFromDoubleJoin using the window-side position test.
        /// </summary>
        CustomConnectionBase GetWindowTrimmerFromDoubleJoin()
        {
            try
            {
                var r = ObjectCopier.CloneXML(DoublePositionJoin.Block);

                r.Definition.Items = new ObservableCollectionEx<CustomJoinItemWithType>(r.Definition.Items
                    .Where(x => x.JoinItemDefinition.Position.IsJoinedBottomTrimmerWindowSide()));
                r.Definition.Items.ForEachExt(x => x.JoinItemDefinition.Position = JoinItemPossition.Standart);

                return r;
            }
            catch
            {

            }
            return null;
        }




        /// <summary>
        /// Unlike Pick, the side is chosen directly, with no swap based on a pick count.
        /// </summary>
        public CustomConnectionBase PickDoorOrWindow(bool pickDoor)
        {
            if (pickDoor)
            {
                return GetDoorTrimmerFromDoubleJoin();
                

            }
            else
                return GetWindowTrimmerFromDoubleJoin();

           
        }

        /// <summary>
        /// Finds the first item with Count above zero on the window side and on the door side. When
        /// selectFromWindow is true, the window item is tried first and then the door item.
        /// Otherwise the door item is tried first and then the window item. If no item qualifies,
        /// or any step throws, bottomCrippleSymbol is returned instead.
        /// </summary>
        public FamilySymbol GetFirstSymbol(Document doc, double coreLayerWidth, FamilySymbol bottomCrippleSymbol, bool selectFromWindow)
        {
            try
            {
                var firstWindow = DoublePositionJoin.Block.Definition.Items
                    .FirstOrDefault(x => x.JoinItemDefinition.Count > 0 && x.JoinItemDefinition.Position.IsJoinedBottomTrimmerWindowSide());

                var firstDoor = DoublePositionJoin.Block.Definition.Items
                    .FirstOrDefault(x => x.JoinItemDefinition.Count > 0 && x.JoinItemDefinition.Position.IsJoinedBottomTrimmerDoorSide());

                // For example, with selectFromWindow true and only a door item counted, the window
                // check fails and the door item's symbol is returned. With selectFromWindow false,
                // the checks below run door first.
                if (selectFromWindow)
                {
                    if (firstWindow != null)
                        return firstWindow.TypeDefinition.GetSymbol(doc, coreLayerWidth);
                    if (firstDoor != null)
                        return firstDoor.TypeDefinition.GetSymbol(doc, coreLayerWidth);
                }
                // Also reached when selectFromWindow is true but neither side had a counted item,
                // in which case both checks fail again and the fallback is returned.
                if (firstDoor != null)
                    return firstDoor.TypeDefinition.GetSymbol(doc, coreLayerWidth);
                if (firstWindow != null)
                    return firstWindow.TypeDefinition.GetSymbol(doc, coreLayerWidth);
            }
            catch
            {

            }
            return bottomCrippleSymbol;
        }

        /// <summary>
        /// Uses the same selection order as GetFirstSymbol but returns the chosen item's
        /// TypeDefinition without resolving a symbol in a document.
        /// </summary>
        public SerializedTypeByDepth GetFirstSymbol1(FamilySymbol bottomCrippleSymbol, bool selectFromWindow)
        {
            try
            {
                var firstWindow = DoublePositionJoin.Block.Definition.Items
                    .FirstOrDefault(x => x.JoinItemDefinition.Count > 0 && x.JoinItemDefinition.Position.IsJoinedBottomTrimmerWindowSide());

                var firstDoor = DoublePositionJoin.Block.Definition.Items
                    .FirstOrDefault(x => x.JoinItemDefinition.Count > 0 && x.JoinItemDefinition.Position.IsJoinedBottomTrimmerDoorSide());

                if (selectFromWindow)
                {
                    if (firstWindow != null)
                        return firstWindow.TypeDefinition;
                    if (firstDoor != null)
                        return firstDoor.TypeDefinition;
                }
                if (firstDoor != null)
                    return firstDoor.TypeDefinition;
                if (firstWindow != null)
                    return firstWindow.TypeDefinition;
            }
            catch
            {

            }
            // When nothing qualifies or an exception occurred, a newly constructed
            // SerializedTypeByDepth is returned rather than null.
            return new SerializedTypeByDepth();
        }

    }
}
