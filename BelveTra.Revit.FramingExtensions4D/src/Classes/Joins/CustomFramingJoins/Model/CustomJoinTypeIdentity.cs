/*
 * Describes one kind of framing join item, either by wall connection type or by stud type, and
 * turns it into yes/no classifications and WPF Visibility values for a settings UI. The
 * constructor used decides which half carries meaning: the connection-type constructor leaves
 * StudType at INVALID, and the stud constructor leaves ConnectionType at F. Almost every predicate
 * and visibility property is built from StudType through the small Is... methods, mixed with
 * GLOBAL_SETTINGS and GLOBAL_STATE read on each call, so a result can change while the object
 * stays the same. Under XmlSerializer only public read/write members without XmlIgnore are
 * written.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    public class CustomJoinTypeIdentity
    {
        /// <summary>
        /// Defaults to F, which makes IsConnectedWallRotatedPositionsHidden return true for any
        /// identity built without a connection type.
        /// </summary>
        private BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType _connectionType = FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType.F;
        /// <summary>
        /// INVALID marks an identity that describes a connection type rather than a stud;
        /// IsCustomHeaderSillOld is false for it, and so is IsCustomHeadersSills.
        /// </summary>
        private StudType _studType = StudType.INVALID;

        /// <summary>
        /// A public writable field, so XmlSerializer writes it; IsEqual does not compare it.
        /// </summary>
        public Classes.DataClasses.DefaultConfig.Config.ConfigurationType FrameType = Classes.DataClasses.DefaultConfig.Config.ConfigurationType.NONE;
        /// <summary>
        /// Readonly, so it can be set only in constructors and XmlSerializer does not write or
        /// restore it; a deserialized instance keeps LeftToRight.
        /// </summary>
        public readonly CustomJoinDrawDirection DrawDirection = CustomJoinDrawDirection.LeftToRight;

        /// <summary>
        /// These UI switches start as true and are not serialized, so they come back true after a
        /// load; each feeds the matching Is...Visible property at the end of the class.
        /// </summary>
        [XmlIgnore]
        public bool IsBarLengthEnabled { get; set; } = true;

        [XmlIgnore]
        public bool IsAnchorageLengthEnabled { get; set; } = true;

        [XmlIgnore]
        public bool IsLShapeLegLengthEnabled { get; set; } = true;
        [XmlIgnore]
        public bool IsBendBarsAtEdgeEnabled { get; set; } = true;
        [XmlIgnore]
        public bool IsEndCoverEnabled { get; set; } = true;


        /// <summary>
        /// XmlSerializer needs a parameterless constructor; it leaves ConnectionType F, StudType
        /// INVALID and DrawDirection LeftToRight.
        /// </summary>
        public CustomJoinTypeIdentity() { }
        /// <summary>
        /// StudType stays INVALID, so the stud predicates are false and the identity behaves as a
        /// wall connection entry.
        /// </summary>
        public CustomJoinTypeIdentity(
            BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType connectionType,
            bool isExtendEndsEnabled,
            Classes.DataClasses.DefaultConfig.Config.ConfigurationType frameType)
        {
            _connectionType = connectionType;
            IsExtendEndsEnabled = isExtendEndsEnabled;
            FrameType = frameType;
        }

        private bool _isExtendEndsEnabled = false;
        /// <summary>
        /// Read only by IsJoinItemTrimmerPositionValid; set only by the stud constructor.
        /// </summary>
        private FrameOpeningType _openingType;
        /// <summary>
        /// Read only by IsJoinedBottomTrimmerWindowWindow, which also requires StudType
        /// BottomTrimmerStud.
        /// </summary>
        private bool _isJoinedBottomTrimmerWindowWindow = false;


        /// <summary>
        /// ConnectionType stays F here, so IsConnectedWallRotatedPositionsHidden is always true for
        /// identities built this way.
        /// </summary>
        public CustomJoinTypeIdentity(StudType studType, CustomJoinDrawDirection drawDirection, bool isExtendEndsEnabled, FrameOpeningType openingType, Classes.DataClasses.DefaultConfig.Config.ConfigurationType frameType, bool isJoinedBottomTrimmerWindowWindow = false)
        {
            FrameType = frameType;
            _isJoinedBottomTrimmerWindowWindow = isJoinedBottomTrimmerWindowWindow;
            _studType = studType;
            DrawDirection = drawDirection;
            IsExtendEndsEnabled = isExtendEndsEnabled;
            _openingType = openingType;
        }

        /// <summary>
        /// Copies connection type, stud type, frame type, draw direction and the extend-ends flag,
        /// which are enough for IsEqual and the StudType-based predicates to give the same answers
        /// as the source.
        /// </summary>
        public CustomJoinTypeIdentity(CustomJoinTypeIdentity customJoinTypeIdentity)
        {
            _connectionType = customJoinTypeIdentity.ConnectionType;
            _studType = customJoinTypeIdentity.StudType;
            FrameType = customJoinTypeIdentity.FrameType;
            DrawDirection = customJoinTypeIdentity.DrawDirection;
            IsExtendEndsEnabled = customJoinTypeIdentity.IsExtendEndsEnabled;
        }

        /// <summary>
        /// Example: VerticalStud with CustomStudsOnlyTwoRowsTwoCount on gives 2, and with it off
        /// gives 3; TopCrippleRidgeStud makes IsStud true but is excluded, so it gives 3.
        /// Rotate90Visibility is collapsed under exactly the same condition that gives 2.
        /// </summary>
        public int MaxCount { get => IsStud() && (GLOBAL_SETTINGS.CustomStudsOnlyTwoRowsTwoCount && !IsCrippleRidgePlacesAsStud()) ? 2 : 3; }

        public BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType ConnectionType { get => _connectionType; set => _connectionType = value; }
        public StudType StudType { get => _studType; set => _studType = value; }

        /// <summary>
        /// Two identities count as equal when stud type and connection type match; frame type, draw
        /// direction and the flags are ignored, and null gives false.
        /// </summary>
        public bool IsEqual(CustomJoinTypeIdentity identity)
        {
            if (identity != null)
                return StudType == identity.StudType && ConnectionType == identity.ConnectionType;
            else
                return false;
        }

        /// <summary>
        /// Ridges and joined bottom trimmers are handled like T connections, in addition to a real
        /// T connection type.
        /// </summary>
        public bool IsLikeT() => ConnectionType == FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType.T || IsRidge() || IsJoinedBottomTrimmer();


        /// <summary>
        /// True when StudType is set and falls into none of the listed groups. Example: SillStud
        /// passes every check and gives true; VerticalStud fails on IsStud and KingStud on IsKing;
        /// INVALID fails at once.
        /// </summary>
        public bool IsCustomHeadersSills() => IsCustomHeaderSillOld()
                                              && !IsKing()
                                              && !IsTrimmer()
                                              && !IsSimpleOrJoinedTopBottomTrimmer()
                                              && !IsVerticalAdditional()
                                              && !IsRidge()
                                              && !IsStud()
                                              && !IsCrippleRidgePlacesAsStud()
                                              && !IsNogging()
                                              && !IsPlate()
                                              && !IsSimpleTopBottomCripple();

        private bool IsCustomHeaderSillOld() => !(StudType == StudType.INVALID);
        internal bool IsSill() => StudType == StudType.SillStud;
        internal bool IsKing() => StudType == StudType.KingStud;
        internal bool IsVerticalBlock() => StudType == StudType.VerticalBlockStud;
        internal bool IsVerticalSupport() => StudType == StudType.VerticalBlockStud;
        internal bool IsVerticalAdditional() => StudType == StudType.VerAdditionalElementStud || StudType == StudType.VerticalBlockStud || StudType == StudType.VerAdditionalElementSupportStud;
        internal bool IsRidge() => StudType == StudType.RidgeStud;

        /// <summary>
        /// Callers use this pair of types with two fixed side positions; compare
        /// GetRidgeTranslation and GetJoinedBottomTrimmerTranslation, which name ExternalSide1 and
        /// InternalSide1.
        /// </summary>
        internal bool IsRidgeLikeWithTwoPredefinedPositions() => IsRidge() || IsJoinedBottomTrimmer();

        internal bool IsOpeningElement() => IsKing() || IsTrimmer() || IsHeader() || IsSill() || IsTopSupport() || IsSimpleTopBottomCripple() || IsSimpleTopBottomTrimmer() || IsCrippleRidgePlacesAsStud();


        /// <summary>
        /// TopCrippleRidgeStud counts as a stud here, so any check that needs plain vertical studs
        /// must exclude it as well, as MaxCount does.
        /// </summary>
        internal bool IsStud() => StudType == StudType.VerticalStud || IsCrippleRidgePlacesAsStud();
        public bool DrawLikeStud() => IsStud() || IsVerticalAdditional() || StudType == StudType.VerticalNoggingStud || IsSimpleTopBottomCripple();
        /// <summary>
        /// CutOpeningStud counts as nogging too, yet CutsSettingsVisibility excludes it again.
        /// </summary>
        internal bool IsNogging() => StudType == StudType.NoggingStud || StudType == StudType.VerticalNoggingStud || IsCutOpeningNogging();
        public bool IsPlate() => IsBottomPlates() || IsTopPlates();

        public bool IsBottomPlates() => StudType == StudType.BottomStud || StudType == StudType.BottomPad;
        public bool IsTopPlates() => StudType == StudType.TopStud || StudType == StudType.TopCover;


        private bool IsCutOpeningNogging() => StudType == StudType.CutOpeningStud;
        internal bool IsCrippleRidgePlacesAsStud() => StudType == StudType.TopCrippleRidgeStud;

        internal bool IsTrimmer() => StudType == StudType.TrimmerStud;
        internal bool IsSimpleOrJoinedTopBottomTrimmer() => IsSimpleTopBottomTrimmer() || IsJoinedBottomTrimmer();
        internal bool IsSimpleTopBottomTrimmer() => StudType == StudType.TopTrimmerStud;
        internal bool IsSimpleTopBottomCripple() => StudType == StudType.TopCrippleStud || StudType == StudType.BottomCripleStud;
        internal bool IsJoinedBottomTrimmer() => StudType == StudType.BottomTrimmerStud;
        internal bool IsJoinedBottomTrimmerWindowWindow() => StudType == StudType.BottomTrimmerStud && _isJoinedBottomTrimmerWindowWindow;

        internal bool IsTrimmerOrKing() => IsTrimmer() || IsKing() || IsSimpleOrJoinedTopBottomTrimmer();

        internal bool IsTopSupport() => StudType == StudType.TopSupportHeaderStud;
        internal bool IsHeader() => StudType == StudType.HeaderStud;

        [XmlIgnore]
        public System.Windows.Visibility WallJoinVisibility
        {
            get
            {
                // Outside a wall context this is always collapsed.
                if (GLOBAL_STATE.IsWall())
                {
                    // Visible for types outside all the listed groups, and for nogging even though
                    // nogging would otherwise be covered. Example: an INVALID identity from the
                    // connection-type constructor matches no group and is visible; VerticalStud
                    // matches IsStud and is collapsed.
                    if (!(IsCustomHeadersSills() || IsVerticalAdditional() || IsRidge() || IsStud() || IsCrippleRidgePlacesAsStud() || IsPlate() || IsSimpleOrJoinedTopBottomTrimmer() || IsSimpleTopBottomCripple()) || IsNogging())
                        return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        [XmlIgnore]
        public System.Windows.Visibility ReplaceWithExternalTypeVisibility
        {
            get
            {
                // Needs the common opening configuration switch and a trimmer, king, top/bottom
                // trimmer or cripple type; either one alone gives Collapsed.
                if (CommonOpeningConfigurationManager.EnableCommonOpeningConfigurations && (IsTrimmerOrKing() || IsSimpleTopBottomCripple() || IsCrippleRidgePlacesAsStud()))
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns false only in a wall context, for a type outside every listed group, with a
        /// connection that is not an F join. Example: an INVALID stud type with a T connection in a
        /// wall gives false; the same with F gives true.
        /// </summary>
        public bool IsConnectedWallRotatedPositionsHidden() => !(GLOBAL_STATE.IsWall()
                                                               && !IsRidge()
                                                               && !IsSimpleOrJoinedTopBottomTrimmer()
                                                               && !IsSimpleTopBottomCripple()
                                                               && !DrawLikeStud()
                                                               && !IsNogging()
                                                               && !IsVerticalAdditional()
                                                               && !IsPlate()
                                                               && !IsCustomHeadersSills()) || WallJoinTypeUtils.IsFJoin(ConnectionType);

        [XmlIgnore]
        public System.Windows.Visibility BuildInPlaceVisibility => System.Windows.Visibility.Visible;

        [XmlIgnore]
        public System.Windows.Visibility IsDiagonalVisibility { get => !GLOBAL_STATE.IsWoodTool() && IsCustomHeadersSills() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        /// <summary>
        /// VerticalBlockStud is the one vertical additional type that keeps the pre-assembled
        /// option visible.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Visibility IsPreAssembledVisibility { get => (IsRidge()
                                                                            || IsCrippleRidgePlacesAsStud()
                                                                            || IsNogging()
                                                                            || IsPlate()
                                                                            || (IsVerticalAdditional() && !IsVerticalBlock()))
                                                                        ? System.Windows.Visibility.Collapsed
                                                                        : System.Windows.Visibility.Visible; }

        [XmlIgnore]
        public System.Windows.Visibility IsTrimmerVisibility { get => IsTrimmer() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        [XmlIgnore]
        public System.Windows.Visibility Rotate90Visibility { get => IsStud() && (GLOBAL_SETTINGS.CustomStudsOnlyTwoRowsTwoCount && !IsCrippleRidgePlacesAsStud()) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }

        /// <summary>
        /// Collapsed only when the wood tool is active, its setting hides 180 degree rotation, and
        /// the item is vertical, meaning not in IsHorizontalElement; INVALID and
        /// VerticalNoggingStud both count as vertical.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Visibility Rotate180Visibility { get => GLOBAL_STATE.IsWoodTool() && !GLOBAL_SETTINGS.Rotate180StudVisibleInWoodTools && IsVerticalElement() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }

        [XmlIgnore]
        public System.Windows.Visibility IsLinkToConfigurationsVisible => GLOBAL_SETTINGS.EnableLinkToConfiguration ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


        private bool IsVerticalElement() => !IsHorizontalElement();
        /// <summary>
        /// Only NoggingStud and CutOpeningStud count as horizontal nogging; VerticalNoggingStud is
        /// left out.
        /// </summary>
        private bool IsHorizontalElement() => IsSill() || IsHeader() || IsPlate() || IsCutOpeningNogging() || IsTopSupport() || StudType == StudType.NoggingStud;

        [XmlIgnore]
        public System.Windows.Visibility ExtendEndsVisibility { get => IsExtendEndsEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        [XmlIgnore]
        public System.Windows.Visibility SimpleCutVisibility
        {
            get
            {
                return ExtendEndsVisibility;
            }
        }



        /// <summary>
        /// Nogging, vertical additional and top/bottom trimmer items never show cuts; every other
        /// item follows the extend-ends switch.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Visibility CutsVisibility { get => IsNogging() || IsVerticalAdditional() || IsSimpleOrJoinedTopBottomTrimmer() ? System.Windows.Visibility.Collapsed : ExtendEndsVisibility; }

        [XmlIgnore]
        public System.Windows.Visibility CutsSettingsVisibility { get => IsNogging() && !IsCutOpeningNogging() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads AllowSeparateCutsOnEnd &amp;&amp; (cut
        /// settings visible || (new steel cutting system &amp;&amp; opening element)); with that
        /// setting off the result is always Collapsed.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Visibility CutsSeparateEndsSettingsVisibility { get => (CutsSettingsVisibility == System.Windows.Visibility.Visible && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd) || (OpeningCutter.NewCuttingSystemForSteel && IsOpeningElement()) && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        /// <summary>
        /// Keeps the common-ends panel and the separate-ends panel from showing together: common
        /// shows only when cut settings are visible and separate ends are not.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Visibility CutEndsCommonSettingsSettingsVisibility { get => CutsSeparateEndsSettingsVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : (CutsSettingsVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed); }

        public bool IsExtendEndsEnabled { get => _isExtendEndsEnabled; set => _isExtendEndsEnabled = value; }

        public bool IsJoinItemPositionValid(JoinItemPossition possition)
        {
            // Types that only allow the standard position accept just Standart; every other type
            // accepts any position.
            return IsOnlyStandardPositionValid() ? possition == JoinItemPossition.Standart : true;
        }

        public bool IsOnlyStandardPositionValid() => IsCustomHeadersSills() || IsKing() || IsTrimmer() || IsPlate() || IsSimpleTopBottomTrimmer();

        public bool IsJoinItemTrimmerPositionValid(TrimmerType trimmerPosition)
        {
            // Only a standard, unjoined opening limits trimmer positions; header-based positions
            // are added when the global setting permits, and every other opening type accepts all.
            if (_openingType == FrameOpeningType.StandardOpening)
                return TrimmerTypeUtils.IsTrimmerPositionAllowedInUnJoinedOpening(trimmerPosition)
                    || (GLOBAL_SETTINGS.AllowHeaderToTopPlateTrimmerTypeInSimpleOpenings && trimmerPosition.IsFromHeader());
            else
                return true;
        }

        public bool IsPlacementFromRightToLeft() => DrawDirection == CustomJoinDrawDirection.RightToLeft;

        /// <summary>
        /// The pairs cross on purpose in the code: a bottom pad is drawn turned like a top stud,
        /// and a top cover like a bottom plate.
        /// </summary>
        public bool IsHorizontalDrawingRotatedAsTopStud() => StudType == StudType.BottomPad || StudType == StudType.TopStud;
        public bool IsHorizontalDrawingRotatedAsBottomPlate() => StudType == StudType.TopCover || StudType == StudType.BottomStud;


        [XmlIgnore]
        public System.Windows.Visibility IsBarLengthVisible { get => IsBarLengthEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }


        [XmlIgnore]
        public System.Windows.Visibility IsAnchorageLengthVisible { get => IsAnchorageLengthEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        [XmlIgnore]
        public System.Windows.Visibility IsLShapeLegLengthVisible { get => IsLShapeLegLengthEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }


        [XmlIgnore]
        public System.Windows.Visibility IsBendBarsAtEdgeVisible { get => IsBendBarsAtEdgeEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }

        [XmlIgnore]
        public System.Windows.Visibility IsEndCoverVisible { get => IsEndCoverEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
    }
}
