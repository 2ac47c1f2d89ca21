using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// XmlInclude lets an XmlSerializer built for this base type also write and read
    /// DefaultOpeningFrameInfo and FrameInfoOpeningConfig instances, using an xsi:type attribute to
    /// tell them apart.
    /// </summary>
    [XmlInclude(typeof(DefaultOpeningFrameInfo))]
    [XmlInclude(typeof(FrameInfoOpeningConfig))]
    public class DefaultOpeningFrameInfoBase : BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer can only create instances through a public parameterless constructor, so
        /// this must stay even when other constructors are added; every field then takes its
        /// initializer value before the XML values are applied.
        /// </summary>
        public DefaultOpeningFrameInfoBase() : base() { } // ensure default constructor for acceptors 

        #region Serializable parameters members

        /// <summary>
        /// If the header is preassembled then two JackOpeningStuds become one.
        /// </summary>
        public bool IsPreassembled;

        /// <summary>
        /// If the opening element is constructed of preassembled studs (sill, header)
        /// </summary>
        public bool IsOpeningElementPreassembled;

        /// <summary>
        /// Whether the top and bottom trimmers are preassembled
        /// </summary>
        public bool TopBottomTrimmerIsPreassembled;

        /// <summary>
        /// Определяет панель шипов вверху
        /// </summary>
        public CrippleType TopCriplePanelType { get; set; } = CrippleType.Pratt;

        /// <summary>
        /// Spacing between top cripple studs
        /// </summary>
        public double TopCrippleStudSpacing { get; set; } = 2;

        /// <summary>
        /// Diagonal offset between top cripple studs
        /// </summary>
        public double TopCrippleDiagonalOffset { get; set; } = 0.0;

        /// <summary>
        /// Distribute top cripple studs by spacing or by count
        /// </summary>
        public bool TopCrippleDistributeBySpacing { get; set; } = true;

        /// <summary>
        /// Count of top cripple studs
        /// </summary>
        public int TopCrippleStudCount { get; set; } = 1;

        private OriginalTypeInfoNotFoundInCurrentProject _originallyKingStudInfoNotFoundInProject = null;

        /// <summary>
        /// Marked XmlIgnore, so it is never written or read; it stays null until a caller assigns
        /// it and does not survive a save and reload.
        /// </summary>
        [XmlIgnore]
        public OriginalTypeInfoNotFoundInCurrentProject OriginallyKingStudInfoNotFoundInProject
        {
            get
            {
                return _originallyKingStudInfoNotFoundInProject;
            }
            set
            {
                _originallyKingStudInfoNotFoundInProject = value;
            }
        }

        /// <summary>
        /// Spacing type of the cripple studs inside the opening.
        /// </summary>
        public CrippleSpacingType CripleSpacingType { get; set; } = CrippleSpacingType.Centered;

        /// <summary>
        /// Студ Count in the bottom cripple block
        /// </summary>
        public int BottomCrippleStudCount { get; set; } = 1;

        /// <summary>
        /// Distribute bottom cripple studs by spacing or by count
        /// </summary>
        public bool BottomCrippleDistributeBySpacing { get; set; } = true;

        /// <summary>
        /// Spacing between bottom cripple studs
        /// </summary>
        public double BottomCrippleStudSpacing { get; set; } = 2;

        /// <summary>
        /// Count of the king studs
        /// </summary>
        public int KingStudCount { get; set; } = 1;

        /// <summary>
        /// Spacing between the king studs
        /// </summary>
        public double KingStudSpacing { get; set; } = 0.0;

        /// <summary>
        /// These five flags have no initializer and no ShouldSerialize method, so they default to
        /// false and are written to XML like the other plain properties.
        /// </summary>
        public bool DiagonalPlacingTopCripple { get; set; }

        public bool UseTrimmerFamilyForTopCripples { get; set; }

        public bool UseTrimmerFamilyForBottomCripples { get; set; }

        public bool Rotate180TopCripple { get; set; }

        public bool Rotate180BottomCripple { get; set; }

        /// <summary>
        /// Section size count in the single studs block
        /// </summary>
        public int MaterialClassSill { get; set; }

        /// <summary>
        /// Section size count of the king studs
        /// </summary>
        public int MaterialClassKing { get; set; }

        /// <summary>
        /// Section size count of the trimmer studs
        /// </summary>
        public int MaterialClassTrimmer { get; set; }

        /// <summary>
        /// Whether when choosing the first type it should be replaced with the same from the base layer.
        /// </summary>
        public bool UseCoreDataSill { get; set; }

        /// <summary>
        /// Whether when choosing the first type it should be replaced with the same from the base layer.
        /// </summary>
        public bool UseCoreDataHeader { get; set; }

        /// <summary>
        /// Whether when choosing the first type it should be replaced with the same from the base layer.
        /// </summary>
        public bool UseCoreDataKing { get; set; }

        /// <summary>
        /// Whether when choosing the first type it should be replaced with the same from the base layer.
        /// </summary>
        public bool UseCoreDataTrimmer { get; set; }

        /// <summary>
        /// To rotate first row 180 degrees.
        /// </summary>
        public bool Rotate180FirstHeader { get; set; }

        /// <summary>
        /// To rotate second row 180 degrees.
        /// </summary>
        public bool Rotate180SecondHeader { get; set; }

        /// <summary>
        /// To rotate first row 180 degrees.
        /// </summary>
        public bool Rotate180FirstSill { get; set; }

        /// <summary>
        /// To rotate second row 180 degrees.
        /// </summary>
        public bool Rotate180SecondSill { get; set; }

        /// <summary>
        /// To rotate first row of the king studs.
        /// </summary>
        public bool Rotate180FirstKing { get; set; }

        /// <summary>
        /// To rotate second row of the king studs.
        /// </summary>
        public bool Rotate180SecondKing { get; set; }

        /// <summary>
        /// To rotate first row of the trimmer studs.
        /// </summary>
        public bool Rotate180Trimmer { get; set; }

        /// <summary>
        /// Width of the header family. No offsetting for the navisworks.
        /// </summary>
        public double WidthHeader { get; set; }

        /// <summary>
        /// Width of the sill family. No offsetting for the navisworks.
        /// </summary>
        public double WidthSill { get; set; }

        /// <summary>
        /// Header depth. No offsetting for the navisworks.
        /// </summary>
        public double DepthHeader { get; set; }

        /// <summary>
        /// Sill depth. No offsetting for the navisworks.
        /// </summary>
        public double DepthSill { get; set; }

        /// <summary>
        /// Width the king studs. No offsetting for the navisworks.
        /// </summary>
        public double WidthKing { get; set; }

        /// <summary>
        /// Depth of the king studs. No offsetting for the navisworks.
        /// </summary>
        public double DepthKing { get; set; }

        /// <summary>
        /// Depth of the trimmer studs. No offsetting for the navisworks.
        /// </summary>
        public double DepthTrimmer { get; set; }

        /// <summary>
        /// Width of the trimmer studs. No offsetting for the navisworks.
        /// </summary>
        public double WidthTrimmer { get; set; }

        /// <summary>
        /// Serializable layered structure of the type for the header.
        /// </summary>
        public LayeredTypes HeaderLayeredTypes
        {
            // Migration getter: when the loaded list has no rows (a file that held only the flat
            // header fields), it builds three rows that share the flat family name, type name,
            // UID, width and depth. The rows differ only in rotation: row 0 uses
            // Rotate180FirstHeader, row 1 uses Rotate180SecondHeader, and row 2 repeats
            // Rotate180FirstHeader. The getter changes state, so once the rows exist, later edits
            // to the flat fields no longer reach them. The Count check relies on the container's
            // Types list not being null.
            get
            {
                if (_headerLayeredTypesOldForMigrationPurposes.Types.Count == 0)
                {
                    var header = new SerializedType(HeaderTypeFamilyName, HeaderTypeName, HeaderTypeUID, WidthHeader, DepthHeader, Rotate180FirstHeader);

                    // A new list replaces the old one instead of being appended to, so the three
                    // rows built here are the whole content.
                    _headerLayeredTypesOldForMigrationPurposes.Types = new List<SerializedType>();

                    _headerLayeredTypesOldForMigrationPurposes.Types.Add(header);
                    // With Rotate180FirstHeader = true and Rotate180SecondHeader = false, the
                    // three rows get rotations true, false and true.
                    _headerLayeredTypesOldForMigrationPurposes.Types.Add(new SerializedType(header.TypeFamilyName, header.TypeName, header.TypeUID, header.Width, header.Depth, Rotate180SecondHeader));
                    _headerLayeredTypesOldForMigrationPurposes.Types.Add(new SerializedType(header.TypeFamilyName, header.TypeName, header.TypeUID, header.Width, header.Depth, Rotate180FirstHeader));
                }

                return _headerLayeredTypesOldForMigrationPurposes;
            }
            // XmlSerializer still calls this setter when old XML holds the element;
            // ShouldSerializeHeaderLayeredTypes only stops writing it.
            set => _headerLayeredTypesOldForMigrationPurposes = value;
        }

        public HeaderLayeredTypes<SerializedTypeByDepth> HeaderTypes
        {
            get
            {
                // When empty, the header rows are built by converting the first three
                // HeaderLayeredTypes rows, which may trigger that getter's own migration first.
                // UseCoreDataHeader is added to every row, so all three share the same core-data
                // flag. The code needs at least three rows: a loaded list with only one or two
                // rows makes the index access throw ArgumentOutOfRangeException.
                if (_headerTypes.Types.Count == 0)
                {
                    var headerRows = HeaderLayeredTypes.Types;

                    var firstRow = new SerializedTypeByDepth(headerRows[0].TypeFamilyName, headerRows[0].TypeName, headerRows[0].TypeUID, headerRows[0].Width, headerRows[0].Depth, headerRows[0].Rotate180, UseCoreDataHeader);
                    var secondRow = new SerializedTypeByDepth(headerRows[1].TypeFamilyName, headerRows[1].TypeName, headerRows[1].TypeUID, headerRows[1].Width, headerRows[1].Depth, headerRows[1].Rotate180, UseCoreDataHeader);
                    var thirdRow = new SerializedTypeByDepth(headerRows[2].TypeFamilyName, headerRows[2].TypeName, headerRows[2].TypeUID, headerRows[2].Width, headerRows[2].Depth, headerRows[2].Rotate180, UseCoreDataHeader);

                    _headerTypes.Types = new List<SerializedTypeByDepth>() { firstRow, secondRow, thirdRow };
                }

                // Once filled, the list is returned as it stands; deserialized or assigned rows
                // are never rebuilt from the flat fields.
                return _headerTypes;
            }

            set => _headerTypes = value;
        }

        public HeaderLayeredTypes<SerializedTypeByDepth> TopSupportHeaderTypes
        {
            get
            {
                // When empty, each of the three HeaderTypes rows is wrapped in a new
                // SerializedTypeByDepth, so the top support header starts with the same types and
                // rotations as the main header. Reading this property can fill HeaderTypes and
                // HeaderLayeredTypes as a side effect.
                if (_topSupportHeaderTypes.Types.Count == 0)
                {
                    var headerRows = HeaderTypes.Types;

                    var firstRow = new SerializedTypeByDepth(headerRows[0]);
                    var secondRow = new SerializedTypeByDepth(headerRows[1]);
                    var thirdRow = new SerializedTypeByDepth(headerRows[2]);

                    _topSupportHeaderTypes.Types = new List<SerializedTypeByDepth>() { firstRow, secondRow, thirdRow };
                }

                return _topSupportHeaderTypes;
            }
            // Assigning a list with rows stops the lazy build. Assigning an empty list makes the
            // next read rebuild it from HeaderTypes.
            set => _topSupportHeaderTypes = value;
        }

        /// <summary>
        /// Serializable structure of the sequential types along the Z axis for the trimmer.
        /// </summary>
        public TrimmerLayeredTypes<SerializedTrimmerItem> TrimmerLayeredTypes
        {
            get
            {
                // When empty, the first trimmer item is built from the flat trimmer fields,
                // including TrimmerType, TrimmerStudCount and TrimmerRowCount. Then items are
                // added until the list holds MainTrimmerStudManager.CountOfTrimmerManagers
                // entries. Example: with a count of 3, the list gets the full first item plus two
                // copies of its type, width, depth, rotation and position whose stud and row
                // counts are 0. With a count of 1 or less, only the first item is added.
                if (_trimmerLayeredTypes.Types.Count == 0)
                {
                    var firstTrimmerItem = new SerializedTrimmerItem(TrimmerTypeFamilyName, TrimmerTypeName, TrimmerStudTypeUID, WidthTrimmer, DepthTrimmer, Rotate180Trimmer, TrimmerType, TrimmerStudCount, TrimmerRowCount, UseCoreDataTrimmer);
                    _trimmerLayeredTypes.Types = new List<SerializedTrimmerItem>();

                    _trimmerLayeredTypes.Types.Add(firstTrimmerItem);

                    for (int i = 1; i < MainTrimmerStudManager.CountOfTrimmerManagers; i++) // first is added
                    {
                        // The two zero arguments are the stud count and the row count, so only the
                        // first manager starts with studs.
                        _trimmerLayeredTypes.Types.Add(new SerializedTrimmerItem(firstTrimmerItem.TypeFamilyName, firstTrimmerItem.TypeName, firstTrimmerItem.TypeUID, firstTrimmerItem.Width, firstTrimmerItem.Depth, firstTrimmerItem.Rotate180, firstTrimmerItem.TrimmerPosition, 0, 0, firstTrimmerItem.IsDepthDefinedByExternalSources));
                    }
                }

                return _trimmerLayeredTypes;
            }

            set => _trimmerLayeredTypes = value;
        }

        /// <summary>
        /// Structure of the sequential types along the Z axis for the sill.
        /// </summary>
        public SillLayeredTypes<SerializedTypeByDepth> SillLayeredTypes
        {
            get
            {
                // When empty, three sill rows are built from the flat sill fields and all share
                // family, type, UID, width, depth and the external-depth flag taken from the first
                // row. Row 1 uses Rotate180SecondSill. Row 2 takes its rotation from the first
                // row's object, the same pattern as the header migration.
                if (_sillLayeredTypes.Types.Count == 0)
                {
                    var sill = new SerializedTypeByDepth(SillTypeFamilyName, SillTypeName, SillTypeUID, WidthSill, DepthSill, Rotate180FirstSill, UseCoreDataSill);

                    _sillLayeredTypes.Types = new List<SerializedTypeByDepth>();

                    _sillLayeredTypes.Types.Add(sill);
                    _sillLayeredTypes.Types.Add(new SerializedTypeByDepth(sill.TypeFamilyName, sill.TypeName, sill.TypeUID, sill.Width, sill.Depth, Rotate180SecondSill, sill.IsDepthDefinedByExternalSources));
                    _sillLayeredTypes.Types.Add(new SerializedTypeByDepth(sill.TypeFamilyName, sill.TypeName, sill.TypeUID, sill.Width, sill.Depth, sill.Rotate180, sill.IsDepthDefinedByExternalSources));
                }

                // The container is filled in place, so the first read decides the rows that every
                // later reader sees.
                return _sillLayeredTypes;
            }
            set => _sillLayeredTypes = value;
        }


        /// <summary>
        /// Serialization management
        /// </summary> 
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeMaterialClassSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeMaterialClassKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeMaterialClassTrimmer() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeUseCoreDataSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeUseCoreDataHeader() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeUseCoreDataKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeUseCoreDataTrimmer() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180FirstHeader() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180SecondHeader() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180FirstSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180SecondSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180FirstKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180SecondKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeRotate180Trimmer() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeWidthHeader() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeWidthSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeDepthHeader() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeDepthSill() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeWidthKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeDepthKing() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeDepthTrimmer() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeWidthTrimmer() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeSillTypeName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeSillTypeFamilyName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeHeaderTypeName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeHeaderTypeFamilyName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeKingTypeName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeTrimmerTypeName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeKingTypeFamilyName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeTrimmerTypeFamilyName() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeSillTypeUID() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeHeaderTypeUID() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeKingStudTypeUID() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeTrimmerStudTypeUID() => false;
        /// <summary>
        /// The five layered lists are also not written. After a reload they start empty and are
        /// rebuilt lazily from whatever flat or legacy data was read.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeHeaderLayeredTypes() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeHeaderTypes() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeTopSupportHeaderTypes() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeTrimmerLayeredTypes() => false;
        [EditorBrowsable(EditorBrowsableState.Never)] public bool ShouldSerializeSillLayeredTypes() => false;


        /// <summary>
        /// Each container starts empty, so the first getter read runs its build step. Replacing one
        /// with null would make the Count check in its getter throw.
        /// </summary>
        private LayeredTypes _headerLayeredTypesOldForMigrationPurposes = new LayeredTypes();

        private HeaderLayeredTypes<SerializedTypeByDepth> _headerTypes = new HeaderLayeredTypes<SerializedTypeByDepth>();

        private HeaderLayeredTypes<SerializedTypeByDepth> _topSupportHeaderTypes = new HeaderLayeredTypes<SerializedTypeByDepth>();

        private TrimmerLayeredTypes<SerializedTrimmerItem> _trimmerLayeredTypes = new TrimmerLayeredTypes<SerializedTrimmerItem>();

        private SillLayeredTypes<SerializedTypeByDepth> _sillLayeredTypes = new SillLayeredTypes<SerializedTypeByDepth>();


        /// <summary>
        /// Legacy flat type identifiers default to an empty string and are not written back (see
        /// the ShouldSerialize methods). They feed the layered getters, CustomKingType and
        /// GetDefaultHeaderRow.
        /// </summary>
        public  String SillTypeName = "";
        public  String SillTypeFamilyName = "";
        public  String HeaderTypeName = "";
        public  String HeaderTypeFamilyName = "";
        /// <summary>
        /// Name of the type chosen for the king studs
        /// </summary>
        public  String KingTypeName = "";
        /// <summary>
        /// Name of the type chosen for the trimmer studs
        /// </summary>
        public  String TrimmerTypeName = "";
        public  String KingTypeFamilyName = "";
        public  String TrimmerTypeFamilyName = "";
        public  String SillTypeUID = "";
        public  String HeaderTypeUID = "";
        public  String KingStudTypeUID = "";
        public  String TrimmerStudTypeUID = "";



        /// <summary>
        /// The four offsets are edited through the OpeningTopOffset, OpeningBottomOffset,
        /// OpeningLeftOffset and OpeningRightOffset rule parameters and serve as their fallback
        /// values when they are read back.
        /// </summary>
        public OffsetInfo OffsetInfo { get; set; } = new OffsetInfo();


        /// <summary>
        /// Позволяет разворачивать перемычку вслед за наклонами стен
        /// </summary>
        public bool HeaderRotateBySlope { get; set; } = true;


        /// <summary>
        /// Тип перемычки do opening top support header
        /// </summary>
        public OpeningHeaderType TopSupportHeaderType { get; set; } = OpeningHeaderType.L0Y0X0Y1Z;


        /// <summary>
        /// Тип перемычки по умолчанию
        /// </summary>
        public OpeningHeaderType HeaderType { get; set; } = OpeningHeaderType.L1Y0X0Y1Z;

        /// <summary>
        /// If this configuration is an empty configuration dynamically created on default values. There is exist a concept of the Empty configuration for this frame. Is Frame have not apropriate configuration in the project, then we update the frame rule parameters from the this configuration to compute the Frame in the project with the default configuration from this object. The default configuration from the project is always replaced with the configuration information from the project if the type for frame exists in current prokject.
        /// </summary>
        [XmlIgnore]
        public bool IsEmptyAndInitalizedFromDefaultConstructor = false;

        /// <summary>
        /// Whether the header is treated like a skylight header.
        /// </summary>
        public bool HeaderIsSkylightLike { get; set; }

        /// <summary>
        /// Позволяет разворачивать перемычку вслед за наклонами стен Ceil
        /// </summary>
        public bool SillRotateBySlope { get; set; } = true;

        /// <summary>
        /// Тип перемычки
        /// </summary>
        public OpeningSillType SillType { get; set; } = OpeningSillType.S1Y0X;

        /// <summary>
        /// Whether the sill is treated like a skylight sill.
        /// </summary>
        public bool SillIsSkylightLike { get; set; }

        /// <summary>
        /// Section size count in the single studs block
        /// </summary>
        public int MaterialClassHeader { get; set; }

        /// <summary>
        /// Tipe of the studs in the trimmer studs block.
        /// </summary>
        public TrimmerType TrimmerType { get; set; } = TrimmerType.BottomFrameToHeader;

        /// <summary>
        /// Card count in the mass studs block (left)
        /// </summary>
        public int TrimmerStudCount { get; set; } = 1;

        /// <summary>
        /// Count of the studs in rows in multistuds block (king, trimmer)
        /// </summary>
        public int TrimmerRowCount { get; set; } = 1;

        /// <summary>
        /// Card count in the mass studs block (left)
        /// </summary>
        public int TopTrimmerStudCount { get; set; } = 1;

        /// <summary>
        /// Card count in the mass studs block (left)
        /// </summary>
        public int BottomTrimmerStudCount { get; set; } = 1;

        /// <summary>
        /// Custom Material Types cahche for peformance purposes for the computing in the material class
        /// </summary>
        [XmlIgnore]
        public BeamTypesCahce MaterialClassTypes { get; set; }

        /// <summary>
        /// To rotate first row 180 degrees.
        /// </summary>
        public bool Rotate180TopTrimmer { get; set; }

        /// <summary>
        /// To rotate first row 180 degrees.
        /// </summary>
        public bool Rotate180BottomTrimmer { get; set; }

        /// <summary>
        /// Stays null until CreateRuleParameters assigns a new collection; UpdateFromRuleParameters
        /// depends on that having happened.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParametersB = null;

        #endregion       

        /// <summary>
        /// XmlIgnore keeps the UI parameter list out of the saved configuration; it is rebuilt from
        /// the serialized values each time.
        /// </summary>
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParametersB
        {
            get
            {
                return this._ruleParametersB;
            }
            set
            {
                _ruleParametersB = value;
            }
        }



        /// <summary>
        /// To display the label in the Ui
        /// </summary>
        [XmlIgnore]
        public bool IsVisible { get; set; } = true; // to apply some visual effects for the specific SubFrames

        /// <summary>
        /// The name of the root node from the xml file with the configurations
        /// </summary>
        private String _groupName = "Openings"; // the name of the root node from the xml file with the configurations

        /// <summary>
        /// Current group to display in power shape UI acceptor
        /// </summary>
        public String GroupName { get { return _groupName; } set { _groupName = value; } } // to display items in the power shapes

        private String tag = null;

        /// <summary>
        /// Forwards property-change notifications from the rule-parameter collection to whoever set
        /// PropertyChangedHandler. It does nothing when no handler is set, and it raises nothing
        /// through the PropertyChanged event below. CreateRuleParametersBASE subscribes it, either
        /// strongly or through a weak wrapper.
        /// </summary>
        public virtual void  PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            if(PropertyChangedHandler != null)
            {
                PropertyChangedHandler.Invoke(sender, e);
            }
        }

        /// <summary>
        /// A plain public delegate field, so it is a single replaceable handler: assigning it
        /// overwrites any earlier one instead of adding to it.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged; rule-parameter changes are passed on through
        /// PropertyChangedHandler instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the explicit tag once one is assigned, and otherwise falls back to GroupName (by
        /// default "Openings"). Assigning null restores the fallback.
        /// </summary>
        [XmlIgnore]
        public String TAG { get { if (tag != null) return tag; else return GroupName; } set { tag = value; } }

        public String DisplayName { get; set; }

        /// <summary>
        /// Starts as INVALID, is not serialized, and must be set by the caller that uses this
        /// configuration for a specific stud role.
        /// </summary>
        private StudType _studsType = StudType.INVALID;
        /// <summary>
        /// Show the usage of this configuration. useful for elevations. King, Header ot etc.
        /// </summary>
        [XmlIgnore]
        public StudType StudsType { get { return _studsType; } set { _studsType = value; } }



        /// <summary>
        /// Built once on first read, when it has not been deserialized or assigned. The single join
        /// item comes from the first TopSupportHeaderTypes row, so the first read may also fill the
        /// header lists. The item gets two separate SerializedTypeByDepth objects made from that
        /// row, one on the item and one inside the join definition, with Count 1, Standart position
        /// and DepthByLayer true. If there is no first row, the connection stays without a
        /// configuration name or items.
        /// </summary>
        private CustomConnectionBase _custommHeaderType = null;
        public CustomConnectionBase CustommHeaderType
        {
            get
            {
                if (_custommHeaderType == null)
                {
                    _custommHeaderType = new CustomConnectionBase();

                    var firstType = TopSupportHeaderTypes.Types.FirstOrDefault();

                    if (firstType != null)
                    {
                        _custommHeaderType.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;

                        _custommHeaderType.Definition.Items.Add(new CustomJoinItemWithType() { TypeDefinition = new SerializedTypeByDepth(firstType), JoinItemDefinition = new BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel.ItemInJoinVm() { Count = 1, Position = JoinItemPossition.Standart, DepthByLayer = true, TypeDefinition = new SerializedTypeByDepth(firstType) } });
                    }
                }

                return _custommHeaderType;
            }

            set
            {
                _custommHeaderType = value;
            }
        }


        /// <summary>
        /// Builds a header row from the flat header fields with the first-row rotation and the
        /// core-data flag, the same values the first HeaderTypes row gets during migration.
        /// </summary>
        private SerializedTypeByDepth GetDefaultHeaderRow()
        {
            return new SerializedTypeByDepth(HeaderTypeFamilyName, HeaderTypeName, HeaderTypeUID, WidthHeader, DepthHeader, Rotate180FirstHeader, UseCoreDataHeader);
        }


        /// <summary>
        /// Lazily built the same way as CustommHeaderType, from the first TopSupportHeaderTypes
        /// row. The object is cached, so later changes to that row do not reach an existing
        /// connection.
        /// </summary>
        private CustomConnectionBase _custommTopSupportHeaderType = null;

        public CustomConnectionBase CustommTopSupportHeaderType
        {
            get
            {
                if (_custommTopSupportHeaderType == null)
                {
                    _custommTopSupportHeaderType = new CustomConnectionBase();

                    var firstType = TopSupportHeaderTypes.Types.FirstOrDefault();

               
                    if (firstType != null)
                    {
                        _custommTopSupportHeaderType.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;

                        _custommTopSupportHeaderType.Definition.Items.Add(new CustomJoinItemWithType() { TypeDefinition = new SerializedTypeByDepth(firstType), JoinItemDefinition = new BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel.ItemInJoinVm() { Count = 1, Position = JoinItemPossition.Standart, DepthByLayer = true, TypeDefinition = new SerializedTypeByDepth(firstType) } });
                    }
                }
                            
                return _custommTopSupportHeaderType;
            }

            set
            {
                _custommTopSupportHeaderType = value;
            }
        }



        /// <summary>
        /// Lazily built from the first SillLayeredTypes row, so a first read may also run the sill
        /// migration. It gets one item with Count 1, Standart position and depth by layer.
        /// </summary>
        private CustomConnectionBase _customSillType = null;
        public CustomConnectionBase CustomSillType
        {
            get
            {
                if (_customSillType == null)
                {
                    _customSillType = new CustomConnectionBase();

                    var firstType = SillLayeredTypes.Types.FirstOrDefault();

                    if (firstType != null)
                    {
                        _customSillType.Definition.ConfigurationName = CustomConnectionBase.EmptyConfigurationName;

                        _customSillType.Definition.Items.Add(new CustomJoinItemWithType() { TypeDefinition = new SerializedTypeByDepth(firstType), JoinItemDefinition = new BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel.ItemInJoinVm() { Count = 1, Position = JoinItemPossition.Standart, DepthByLayer = true, TypeDefinition = new SerializedTypeByDepth(firstType) } });
                    }
                }

                return _customSillType;
            }

            set
            {
                _customSillType = value;
            }
        }



        /// <summary>
        /// Unlike the header and sill, this is built directly from the flat king fields plus
        /// KingStudCount and KingStudSpacing, with no layered list in between. It is built once, so
        /// flat values loaded or changed after the first read are ignored.
        /// </summary>
        private Opening.OpeningModel.Configurations.CustomKingType _customKingType = null;
        /// <summary>
        /// Configuration type for the king studs.
        /// </summary>
        public Opening.OpeningModel.Configurations.CustomKingType CustomKingType
        {
            get
            {
                if (_customKingType == null)
                {
                    _customKingType = new Opening.OpeningModel.Configurations.CustomKingType(KingTypeFamilyName, KingTypeName, KingStudTypeUID, WidthKing, DepthKing, Rotate180FirstKing, Rotate180SecondKing, UseCoreDataKing, KingStudCount, KingStudSpacing);
                }
                return _customKingType;
            }

            set
            {
                _customKingType = value;
            }
        }




        /// <summary>
        /// Built once from TrimmerLayeredTypes, which may first run the trimmer migration. The
        /// second constructor argument is passed as false.
        /// </summary>
        private Opening.OpeningModel.Configurations.CustomTrimmerType _customTrimmerType = null;
        /// <summary>
        /// Configuration type for the trimmer studs.
        /// </summary>
        public Opening.OpeningModel.Configurations.CustomTrimmerType CustomTrimmerType
        {
            get
            {
                if (_customTrimmerType == null)
                {
                    _customTrimmerType = new Opening.OpeningModel.Configurations.CustomTrimmerType(TrimmerLayeredTypes, false);
                }

                return _customTrimmerType;
            }

            set
            {
                _customTrimmerType = value;
            }
        }


        /// <summary>
        /// Built once from the single TopTrimmerLayeredTypes row, TopBottomTrimmerIsPreassembled
        /// and TopTrimmerStudCount. Reading it can fill TopTrimmerLayeredTypes and
        /// TrimmerLayeredTypes as a side effect.
        /// </summary>
        private Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType _customTopTrimmerType = null;

        /// <summary>
        /// Configuration type for the top trimmer studs.
        /// </summary>
        public Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType CustomTopTrimmerType
        {
            get
            {
                if (_customTopTrimmerType == null)
                {
                    _customTopTrimmerType = new Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType(TopTrimmerLayeredTypes.Types[0], TopBottomTrimmerIsPreassembled, TopTrimmerStudCount);
                }

                return _customTopTrimmerType;
            }

            set
            {
                _customTopTrimmerType = value;
            }
        }


        /// <summary>
        /// Uses the same TopTrimmerLayeredTypes row as the top trimmer for its type, with
        /// BottomTrimmerStudCount as the count. Values are captured at first read, so later changes
        /// to the count or the preassembled flag need a new object to be assigned.
        /// </summary>
        private Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType _customBottomTrimmerType = null;
        public Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType CustomBottomTrimmerType
        {
            get
            {
                if (_customBottomTrimmerType == null)
                {
                    _customBottomTrimmerType = new Opening.OpeningModel.Configurations.CustomTopBottomTrimmerType(TopTrimmerLayeredTypes.Types[0], TopBottomTrimmerIsPreassembled, BottomTrimmerStudCount);
                }

                return _customBottomTrimmerType;
            }

            set
            {
                _customBottomTrimmerType = value;
            }
        }


        /// <summary>
        /// Not built lazily: the top cripple block stays null until it is deserialized or assigned,
        /// so readers must handle null.
        /// </summary>
        private Opening.OpeningModel.Configurations.TopCrippleBlock _topCrippleBlock;
        /// <summary>
        /// Configuration data of the top cripple block.
        /// </summary>
        public Opening.OpeningModel.Configurations.TopCrippleBlock TopCrippleBlock
        {
            get
            {
                return _topCrippleBlock;
            }
            set
            {
                _topCrippleBlock = value;
            }
        }


        /// <summary>
        /// Like the top block, this stays null until deserialized or assigned.
        /// </summary>
        private Opening.OpeningModel.Configurations.BottomCrippleBlock _bottomCrippleBlock;
        /// <summary>
        /// Configuration data of the bottom cripple block.
        /// </summary>
        public Opening.OpeningModel.Configurations.BottomCrippleBlock BottomCrippleBlock
        {
            get
            {
                return _bottomCrippleBlock;
            }
            set
            {
                _bottomCrippleBlock = value;
            }
        }



        /// <summary>
        /// This container has no ShouldSerialize method, so, unlike the other layered lists, it is
        /// written to XML.
        /// </summary>
        private TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> _topTrimmerLayeredTypes = new TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount>();
        public TopBottomTrimmerLayeredTypes<SerializedTypeByDepthAndCount> TopTrimmerLayeredTypes
        {

            get
            {
                // When empty, one row is made from the first TrimmerLayeredTypes item's type,
                // width, depth and external-depth flag, with Rotate180TopTrimmer and
                // TopTrimmerStudCount replacing that item's rotation and count. Example: with
                // TopTrimmerStudCount = 2 and Rotate180TopTrimmer = true, the one row carries
                // count 2 and is rotated.
                if (_topTrimmerLayeredTypes.Types.Count == 0)
                {
                    var ctt = TrimmerLayeredTypes.Types[0];

                    _topTrimmerLayeredTypes.Types = new List<SerializedTypeByDepthAndCount>();
                    _topTrimmerLayeredTypes.Types.Add(new SerializedTypeByDepthAndCount(ctt.TypeFamilyName, ctt.TypeName, ctt.TypeUID, ctt.Width, ctt.Depth, Rotate180TopTrimmer, ctt.IsDepthDefinedByExternalSources, TopTrimmerStudCount));
                }

                return _topTrimmerLayeredTypes;
            }

            set => _topTrimmerLayeredTypes = value;
        }


        /// <summary>
        /// Returns the first symbol the header connection resolves in the document for the given
        /// core layer width, or null when that lookup throws for any reason. The index argument
        /// does not take part in the lookup.
        /// </summary>
        public FamilySymbol GetFramingSymbolHeader(Document doc, double coreLayerWidth, int index)
        {
            try
            {
                return CustommHeaderType.Definition.GetFirstSymbol(doc, coreLayerWidth);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Resolves the sill symbol from CustomSillType in the same way. Any exception becomes
        /// null, so callers must check the result.
        /// </summary>
        public FamilySymbol GetFramingSymbolSill(Document doc, double coreLayerWidth, int index)
        {
            try
            {
                return CustomSillType.Definition.GetFirstSymbol(doc, coreLayerWidth);
            }
            catch
            {
                try
                {
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the symbol from the left king definition only; any failure, including a missing
        /// left definition, returns null.
        /// </summary>
        public FamilySymbol GetFramingSymbolKing(Document doc, double coreLayerWidth)
        {
            try
            {
                return CustomKingType.CustomKingTypeLeft.Definition.GetFirstSymbol(doc, coreLayerWidth);
            }
            catch
            {
                return null;
            }
        }



        #region Rule parameters

        /// <summary>
        /// Appends the rule parameters for this configuration to the given collection without
        /// clearing it, in a fixed order. The Name strings are the keys that
        /// UpdateFromRuleParametersBASE looks up, so a renamed parameter must be renamed in both
        /// places. The whole body sits in one try with an empty catch: if any step throws, the
        /// parameters added up to that point stay and the rest are silently missing.
        /// </summary>
        public void CreateRuleParametersBASE(ObservableCollectionEx<RuleParameterExtended> _ruleParametersEX, Document doc,  String lengthFormat, String groupIdent, ConfigurationType ct, StructuralMaterialType mt)
        {
            try
            {
                // With weak events on, the collection holds only a weak reference to
                // PropertyChangedMy, so the collection does not keep this object alive; the lambda
                // lets the wrapper remove itself from PropertyChanged once the target is gone.
                if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
                    _ruleParametersEX.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _ruleParametersEX.PropertyChanged -= h));
                else
                    _ruleParametersEX.SetPropertyChangedEventHandler(PropertyChangedMy);

                // The slope and skylight flags are stored as "True"/"False" strings and shown only
                // when GLOBAL_STATE reports a floor or roof context.
                var rHTA = new RuleParameterExtended() { Name = "openingHeaderRotateByRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotateBySlope"), ValueString = Convert.ToString(HeaderRotateBySlope) , IsVisible = GLOBAL_STATE.IsFloorRoof()};
                rHTA.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rHTA);

                var rHIS = new RuleParameterExtended() { Name = "openingHeaderIsSkylightLikeRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningHeaderIsSkylightLike"), ValueString = Convert.ToString(HeaderIsSkylightLike), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rHIS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rHIS);

                // The choices are the header types allowed for the TopSupportHeaderStud role,
                // keyed by enum name, so Enum.Parse in the update methods can turn the stored
                // string back into the enum value.
                var rTSHT = new RuleParameterExtended() { Name = "openingTopSupportHeaderType", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopSupportHeader") };
                foreach (OpeningHeaderType billType in BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningHeaderTypeUtils.GetOpeningHeaderTypes())
                    if (billType.IsConfigurationAllowed(StudType.TopSupportHeaderStud))
                        rTSHT.AddKeyValue(Enum.GetName(typeof(OpeningHeaderType), billType),billType.GetDescription(), "TopSupportHeaderStud");
                // The current value is set after the choices are added, as the enum name; a value
                // outside the allowed list is still stored as its name.
                rTSHT.ValueString = Enum.GetName(typeof(OpeningHeaderType), TopSupportHeaderType);

                rTSHT.SetDataType(typeof(String));
                _ruleParametersEX.Add(rTSHT);

                // Sill choices are filtered by IsConfigurationAllowed. The caption is the fixed
                // text "Sill" after the group prefix, not a localized string.
                var rSTO = new RuleParameterExtended();
                rSTO.Name = "openingSillType";
                rSTO.Caption = groupIdent + "Sill";
                foreach (OpeningSillType billType in BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningSillTypeUtils.GetOpeningSillTypes())
                    if (billType.IsConfigurationAllowed())
                        rSTO.AddKeyValue(Enum.GetName(typeof(OpeningSillType), billType), billType.GetDescription());
                rSTO.ValueString = Enum.GetName(typeof(OpeningSillType), SillType);
                rSTO.SetDataType(typeof(String));
                _ruleParametersEX.Add(rSTO);

                var rCRiS = new RuleParameterExtended() { Name = "openingSillRotateByRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotateBySlope"), ValueString = Convert.ToString(SillRotateBySlope), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rCRiS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rCRiS);

                var rSS = new RuleParameterExtended() { Name = "openingSillIsSkylightLikeRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningSillIsSkylightLike"), ValueString = Convert.ToString(SillIsSkylightLike) , IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rSS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rSS);

                // Integer counts are kept as strings and typed as int; on update, GetValueInteger
                // receives the current count as the value to fall back on.
                var rTTSCount = new RuleParameterExtended();
                rTTSCount.Name = "TopTrimmerStudCount";
                rTTSCount.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopTrimmerStudCount");
                rTTSCount.ValueString = System.Convert.ToString(TopTrimmerStudCount);
                rTTSCount.SetDataType(typeof(int));
                _ruleParametersEX.Add(rTTSCount);


                var rBSCount = new RuleParameterExtended();
                rBSCount.Name = "BottomTrimmerStudCount";
                rBSCount.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionBottomTrimmerStudCount");
                rBSCount.ValueString = System.Convert.ToString(BottomTrimmerStudCount);
                rBSCount.SetDataType(typeof(int));
                _ruleParametersEX.Add(rBSCount);

                // A hidden boolean whose value is always set to false here; it keeps the name so
                // it appears in the list with a known value.
                var rBCO = new RuleParameterExtended();
                rBCO.IsVisible = false;
                rBCO.Name = "ruleTopCripplesPlacingByVirtualHeader";
                rBCO.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCripplesPlacingByVirtualHeader");
                rBCO.ValueString = Convert.ToString(false);
                rBCO.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rBCO);

                // A read-only separator row with an empty value that acts as a heading for the
                // four offset parameters after it.
                var rOOS = new RuleParameterExtended();
                rOOS.Name = "separatorOpeningOffsets";
                rOOS.Caption = "Opening Offsets";
                rOOS.ValueString = "";
                rOOS.SetDataType(typeof(string));
                rOOS.ReadOnly = true;
                rOOS.Separtator = true;
                _ruleParametersEX.Add(rOOS);

                // Each offset becomes a length parameter formatted in the document's units with
                // lengthFormat. The second argument to GetString is the English text used when no
                // localization is found.
                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningTopOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningTopOffset", "Opening Top Offset"), OffsetInfo.TopOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningBottomOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningBottomOffset", "Opening Bottom Offset"), OffsetInfo.BottomOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningLeftOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningLeftOffset", "Opening Left Offset"), OffsetInfo.LeftOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningRightOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningRightOffset", "Opening Right Offset"), OffsetInfo.RightOffset, lengthFormat, true, false, ""));


                // One weak validator instance is shared by all four offset parameters. First finds
                // the earliest entry with the name, so if the caller passes a collection that
                // already holds these names, the validator attaches to the old entries and not the
                // new ones. Failures here are swallowed so the remaining parameters are still
                // added.
                try
                {
                    var vf = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, String>(Validator.ValidateDouble);

                    _ruleParametersEX.First(x => x.Name == "OpeningTopOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningBottomOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningLeftOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningRightOffset").ValidationCallback = vf;

                }
                catch { }

                // A second separator that opens the section with the rotate-180 parameters.
                var rCCBB = new RuleParameterExtended();
                rCCBB.Name = "separatorCopeBeams";
                rCCBB.Caption = "Beam Coping";
                rCCBB.ValueString = "";
                rCCBB.SetDataType(typeof(string));
                rCCBB.ReadOnly = true;
                rCCBB.Separtator = true;
                _ruleParametersEX.Add(rCCBB);

                // Visibility comes from GLOBAL_SETTINGS.IsRotate180Visible() and read-only state
                // from ROTATE180_READONLY_WOOD. Unlike the earlier parameters, each rotate
                // parameter is tagged with GroupName.
                var rTRF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(),  ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRF.Group = GroupName;
                rTRF.Name = "ruleRotate180FirstKing";
                rTRF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTRF.ValueString = Convert.ToString(Rotate180FirstKing);
                rTRF.SetDataType(typeof(bool));

                _ruleParametersEX.Add(rTRF);

                var rTRS = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRS.Group = GroupName;
                // Note the name order differs from its sibling ("ruleRotate180KingSecond" against
                // "ruleRotate180FirstKing"); the update methods look up exactly these strings.
                rTRS.Name = "ruleRotate180KingSecond";
                rTRS.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180Second");
                rTRS.ValueString = Convert.ToString(Rotate180SecondKing);
                rTRS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTRS);



                var rTTRF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTTRF.Group = GroupName;
                rTTRF.Name = "ruleRotate180TopTrimmerFirst";
                rTTRF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTTRF.ValueString = Convert.ToString(Rotate180TopTrimmer);
                rTTRF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTTRF);

                // The preassembled flag is added through the helper, with an empty default caption
                // text, between the top and bottom trimmer rotate parameters.
                _ruleParametersEX.Add(RuleParameterExtended.CreateBooleanParameter("TopBottomTrimmerIsPreassembled", groupIdent + FramingLocalizationUtils.GetString("globalCaptionPreassembled", ""), TopBottomTrimmerIsPreassembled, true, null, false));


                var rTRBF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRBF.Group = GroupName;
                rTRBF.Name = "ruleRotate180BottomTrimmerFirst";
                rTRBF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTRBF.ValueString = Convert.ToString(Rotate180BottomTrimmer);
                rTRBF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTRBF);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills the rule parameters collection with the values of the given opening.
        /// </summary>
        public void CreateRuleParametersBASE(FrameOpening fOpening, ObservableCollectionEx<RuleParameterExtended> _ruleParametersEX, Document doc,  String lengthFormat, String groupIdent, ConfigurationType ct, StructuralMaterialType mt)
        {
            // Builds the same named parameters as the overload above, but reads almost every value
            // from the given opening instead of this configuration. It also adds the top and
            // bottom cripple rotate parameters at the end. As above, an exception stops the
            // sequence silently, and a null opening or a null manager on it stops it at the first
            // access.
            try
            {
                if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
                    _ruleParametersEX.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _ruleParametersEX.PropertyChanged -= h));
                else
                    _ruleParametersEX.SetPropertyChangedEventHandler(PropertyChangedMy);

                // Header flags come from the opening's header element, not from
                // HeaderRotateBySlope and HeaderIsSkylightLike on this object.
                var rHTA = new RuleParameterExtended() { Name = "openingHeaderRotateByRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotateBySlope"), ValueString = Convert.ToString(fOpening.OpeningHeader.RotateBySlope), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rHTA.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rHTA);

                var rHIS = new RuleParameterExtended() { Name = "openingHeaderIsSkylightLikeRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningHeaderIsSkylightLike"), ValueString = Convert.ToString(fOpening.OpeningHeader.IsSkylightLike), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rHIS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rHIS);

                var rTSHT = new RuleParameterExtended() { Name = "openingTopSupportHeaderType", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopSupportHeader") };
                foreach (OpeningHeaderType billType in BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningHeaderTypeUtils.GetOpeningHeaderTypes())
                    if (billType.IsConfigurationAllowed(StudType.TopSupportHeaderStud))
                        rTSHT.AddKeyValue(Enum.GetName(typeof(OpeningHeaderType), billType), billType.GetDescription(), "TopSupportHeaderStud");
                // The selected value is the opening's current top support header type; the choice
                // list is filtered the same way as in the overload above.
                rTSHT.ValueString = Enum.GetName(typeof(OpeningHeaderType), fOpening.TopSupportHeader.HeaderType);


                rTSHT.SetDataType(typeof(String));
                _ruleParametersEX.Add(rTSHT);

                var rSTO = new RuleParameterExtended();
                rSTO.Name = "openingSillType";
                rSTO.Caption = groupIdent + "Sill";

                foreach (OpeningSillType billType in BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningSillTypeUtils.GetOpeningSillTypes())
                    if (billType.IsConfigurationAllowed())
                        rSTO.AddKeyValue(Enum.GetName(typeof(OpeningSillType), billType), billType.GetDescription());
                rSTO.ValueString = Enum.GetName(typeof(OpeningSillType), fOpening.OpeningSill.SillType);
                rSTO.SetDataType(typeof(String));
                _ruleParametersEX.Add(rSTO);

                var rCRiS = new RuleParameterExtended() { Name = "openingSillRotateByRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotateBySlope"), ValueString = Convert.ToString(fOpening.OpeningSill.RotateBySlope), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rCRiS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rCRiS);

                var rSS = new RuleParameterExtended() { Name = "openingSillIsSkylightLikeRule", Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningSillIsSkylightLike"), ValueString = Convert.ToString(fOpening.OpeningSill.IsSkylightLike), IsVisible = GLOBAL_STATE.IsFloorRoof() };
                rSS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rSS);

                var rTTSCount = new RuleParameterExtended();
                rTTSCount.Name = "TopTrimmerStudCount";
                rTTSCount.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopTrimmerStudCount");
                // Only the left count of each trimmer manager is shown. Example: a manager with
                // CountLeft 2 and CountRight 3 shows "2".
                rTTSCount.ValueString = Convert.ToString(fOpening.TopTrimmerStudsManager.CountLeft);
                rTTSCount.SetDataType(typeof(int));
                _ruleParametersEX.Add(rTTSCount);

                // Unlike the surrounding values, the preassembled flag comes from this
                // configuration and not from the opening, and it sits right after the top count
                // here instead of after the top trimmer rotate.
                _ruleParametersEX.Add(RuleParameterExtended.CreateBooleanParameter("TopBottomTrimmerIsPreassembled",   groupIdent + FramingLocalizationUtils.GetString("globalCaptionPreassembled", ""), TopBottomTrimmerIsPreassembled, true, null, false));
                                
                var rBSCount = new RuleParameterExtended();
                rBSCount.Name = "BottomTrimmerStudCount";
                rBSCount.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionBottomTrimmerStudCount");
                rBSCount.ValueString = Convert.ToString(fOpening.BottomTrimmerStudsManager.CountLeft);
                rBSCount.SetDataType(typeof(int));
                _ruleParametersEX.Add(rBSCount);

                var rBCO = new RuleParameterExtended();
                rBCO.IsVisible = false;
                rBCO.Name = "ruleTopCripplesPlacingByVirtualHeader";
                rBCO.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCripplesPlacingByVirtualHeader");
                rBCO.ValueString = Convert.ToString(false);
                rBCO.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rBCO);

                var rOOS = new RuleParameterExtended();
                rOOS.Name = "separatorOpeningOffsets";
                rOOS.Caption = "Opening Offsets";
                rOOS.ValueString = "";
                rOOS.SetDataType(typeof(string));
                rOOS.ReadOnly = true;
                rOOS.Separtator = true;
                _ruleParametersEX.Add(rOOS);

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningTopOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningTopOffset", "Opening Top Offset"), fOpening.OpeningInfo.OffsetInfo.TopOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningBottomOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningBottomOffset", "Opening Bottom Offset"), fOpening.OpeningInfo.OffsetInfo.BottomOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningLeftOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningLeftOffset", "Opening Left Offset"), fOpening.OpeningInfo.OffsetInfo.LeftOffset, lengthFormat, true, false, ""));

                _ruleParametersEX.Add(RuleParameterExtended.CreateLength(doc, "OpeningRightOffset", groupIdent + Ac.Mui.Localization.GetString("globalCaptionOpeningRightOffset", "Opening Right Offset"), fOpening.OpeningInfo.OffsetInfo.RightOffset, lengthFormat, true, false, ""));

                // Same shared validator setup as above; the try keeps a failure here from stopping
                // the rest of the list.
                try
                {
                    var vf = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, String>(Validator.ValidateDouble);

                    _ruleParametersEX.First(x => x.Name == "OpeningTopOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningBottomOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningLeftOffset").ValidationCallback = vf;
                    _ruleParametersEX.First(x => x.Name == "OpeningRightOffset").ValidationCallback = vf;

                }
                catch { }


                var rCCBB = new RuleParameterExtended();
                rCCBB.Name = "separatorCopeBeams";
                rCCBB.Caption = "Beam Coping";
                rCCBB.ValueString = "";
                rCCBB.SetDataType(typeof(string));
                rCCBB.ReadOnly = true;
                rCCBB.Separtator = true;
                _ruleParametersEX.Add(rCCBB);

                var rTRF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRF.Group = GroupName;
                rTRF.Name = "ruleRotate180FirstKing";
                rTRF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                // Rotation flags come from the opening's stud managers, first row for each, plus
                // the second king row.
                rTRF.ValueString = Convert.ToString(fOpening.KingStudsManager.Rotate180First);
                rTRF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTRF);

                var rTRS = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRS.Group = GroupName;
                rTRS.Name = "ruleRotate180KingSecond";
                rTRS.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180Second");
                rTRS.ValueString = Convert.ToString(fOpening.KingStudsManager.Rotate180Second);
                rTRS.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTRS);



                var rTTRF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTTRF.Group = GroupName;
                rTTRF.Name = "ruleRotate180TopTrimmerFirst";
                rTTRF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTTRF.ValueString = Convert.ToString(fOpening.TopTrimmerStudsManager.Rotate180First);
                rTTRF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTTRF);

                var rTRBF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTRBF.Group = GroupName;
                rTRBF.Name = "ruleRotate180BottomTrimmerFirst";
                rTRBF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTRBF.ValueString = Convert.ToString(fOpening.BottomTrimmerStudsManager.Rotate180First);
                rTRBF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTRBF);

                // These two cripple rotate parameters exist only in this overload;
                // UpdateFromRuleParametersBASE with a FrameOpening looks them up with First, which
                // throws if they are absent.
                var rTCRF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTCRF.Group = GroupName;
                rTCRF.Name = "ruleRotate180TopCrippleFirst";
                rTCRF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTCRF.ValueString = Convert.ToString(fOpening.TopCrippleStudsManager.Rotate180First);
                rTCRF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTCRF);

                var rTCRBF = new RuleParameterExtended() { IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(), ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD };

                rTCRBF.Group = GroupName;
                rTCRBF.Name = "ruleRotate180BottomCrippleFirst";
                rTCRBF.Caption = groupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate180");

                rTCRBF.ValueString = Convert.ToString(fOpening.BottomCrippleStudsManager.Rotate180First);
                rTCRBF.SetDataType(typeof(bool));
                _ruleParametersEX.Add(rTCRBF);
                
            }
            catch
            {

            }
        }



        /// <summary>
        /// Each call replaces RuleParametersB with a new collection, so parameters and handler
        /// subscriptions from an earlier call no longer belong to this object.
        /// </summary>
        public void CreateRuleParameters(Document doc, String lengthFormat, String groupIdent, ConfigurationType ct, StructuralMaterialType mt)
        {
            RuleParametersB = new ObservableCollectionEx<RuleParameterExtended>();

            CreateRuleParametersBASE(RuleParametersB, doc,  lengthFormat, groupIdent, ct, mt);
        }

        /// <summary>
        /// Reads back from RuleParametersB, so CreateRuleParameters must have run first; while the
        /// collection is null, the first lookup throws.
        /// </summary>
        public virtual void UpdateFromRuleParameters(Document doc)
        {
            UpdateFromRuleParametersBASE(RuleParametersB, doc);
        }

        /// <summary>
        /// Copies edited values back into this configuration by parameter name. Only the four slope
        /// and skylight flags are guarded: if one of them fails, the later ones in that block keep
        /// their old values and the earlier ones keep their new ones. Every other lookup throws
        /// when its name is missing (Find returns null, First throws), which stops the update
        /// part-way with the earlier fields already changed.
        /// </summary>
        public virtual void UpdateFromRuleParametersBASE(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc)
        {
            // The stored string is the enum name set by the create method; a string that is not an
            // OpeningSillType name makes Enum.Parse throw.
            SillType = (OpeningSillType)Enum.Parse(typeof(OpeningSillType), ruleParametersEX.ToList().Find(x => x.Name == "openingSillType").GetValueString());

            try
            {
                HeaderIsSkylightLike = ruleParametersEX.FindParameter("openingHeaderIsSkylightLikeRule").GetValueBoolean();

                HeaderRotateBySlope = ruleParametersEX.FindParameter("openingHeaderRotateByRule").GetValueBoolean();

                SillIsSkylightLike = ruleParametersEX.FindParameter("openingSillIsSkylightLikeRule").GetValueBoolean();

                SillRotateBySlope = ruleParametersEX.FindParameter("openingSillRotateByRule").GetValueBoolean();
            }
            catch { }

            TopSupportHeaderType = (OpeningHeaderType)Enum.Parse(typeof(OpeningHeaderType), ruleParametersEX.ToList().Find(x => x.Name == "openingTopSupportHeaderType").GetValueString());

            // TopTrimmerStudCount and BottomTrimmerStudCount are both read back in this overload.
            // The current count goes along with the row.
            TopTrimmerStudCount = ruleParametersEX.ToList().Find(x => x.Name == "TopTrimmerStudCount").GetValueInteger(TopTrimmerStudCount);
            BottomTrimmerStudCount = ruleParametersEX.ToList().Find(x => x.Name == "BottomTrimmerStudCount").GetValueInteger(BottomTrimmerStudCount);

            // Each offset is converted from the displayed length in document units, and the
            // current offset is passed as the fallback value.
            OffsetInfo.TopOffset = ruleParametersEX.First(x => x.Name == "OpeningTopOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.TopOffset);
            OffsetInfo.BottomOffset = ruleParametersEX.First(x => x.Name == "OpeningBottomOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.BottomOffset);
            OffsetInfo.LeftOffset = ruleParametersEX.First(x => x.Name == "OpeningLeftOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.LeftOffset);
            OffsetInfo.RightOffset = ruleParametersEX.First(x => x.Name == "OpeningRightOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.RightOffset);

            // The two king rotations and the first top and bottom trimmer rotations are read back;
            // the cripple rotations, which only the opening overload creates, are not part of this
            // overload.
            Rotate180FirstKing =  ruleParametersEX.ToList().Find(x => x.Name == "ruleRotate180FirstKing").GetValueBoolean();
            Rotate180SecondKing =  ruleParametersEX.ToList().Find(x => x.Name == "ruleRotate180KingSecond").GetValueBoolean();
            Rotate180TopTrimmer = ruleParametersEX.ToList().Find(x => x.Name == "ruleRotate180TopTrimmerFirst").GetValueBoolean();
            Rotate180BottomTrimmer = ruleParametersEX.ToList().Find(x => x.Name == "ruleRotate180BottomTrimmerFirst").GetValueBoolean();


            // UpdateBoolean receives the current flag as its fallback.
            TopBottomTrimmerIsPreassembled = ruleParametersEX.UpdateBoolean("TopBottomTrimmerIsPreassembled", TopBottomTrimmerIsPreassembled);
        }



        /// <summary>
        /// Writes the edited values into the given opening instead of into this configuration, in
        /// this order: top support header type, header and sill flags, sill type, trimmer manager,
        /// offsets, bottom cripple count, rotations, preassembled flag. There is no try, so a
        /// missing parameter name or a failed parse throws and leaves the values assigned before it
        /// in place.
        /// </summary>
        public virtual void UpdateFromRuleParametersBASE(FrameOpening fOpening, ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, TotalFrame frame)
        {
            fOpening.TopSupportHeader.HeaderType = (OpeningHeaderType)Enum.Parse(typeof(OpeningHeaderType), ruleParametersEX.ToList().Find(x => x.Name == "openingTopSupportHeaderType").GetValueString());

                fOpening.OpeningHeader.IsSkylightLike = ruleParametersEX.FindParameter("openingHeaderIsSkylightLikeRule").GetValueBoolean();
                fOpening.OpeningHeader.RotateBySlope = ruleParametersEX.FindParameter("openingHeaderRotateByRule").GetValueBoolean();

                fOpening.OpeningSill.IsSkylightLike = ruleParametersEX.FindParameter("openingSillIsSkylightLikeRule").GetValueBoolean();
                fOpening.OpeningSill.RotateBySlope = ruleParametersEX.FindParameter("openingSillRotateByRule").GetValueBoolean();
                fOpening.OpeningSill.SillType = (OpeningSillType)Enum.Parse(typeof(OpeningSillType), ruleParametersEX.ToList().Find(x => x.Name == "openingSillType").GetValueString());

                // The opening's trimmer manager is cast to SingleTrimmerStudManager, which throws
                // InvalidCastException for any other manager type, and is then updated from the
                // opening's own CustomTrimmerType.
                TrimmerVM.UpdateTrimmerManager((SingleTrimmerStudManager)fOpening.TrimmerStudsManager, fOpening.OpeningSettings.CustomTrimmerType, doc, frame, false, false);
                

            // The fallback values passed here are this configuration's offsets, not the opening's
            // current ones.
            fOpening.OpeningInfo.OffsetInfo.TopOffset = ruleParametersEX.First(x => x.Name == "OpeningTopOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.TopOffset);
            fOpening.OpeningInfo.OffsetInfo.BottomOffset = ruleParametersEX.First(x => x.Name == "OpeningBottomOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.BottomOffset);
            fOpening.OpeningInfo.OffsetInfo.LeftOffset = ruleParametersEX.First(x => x.Name == "OpeningLeftOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.LeftOffset);
            fOpening.OpeningInfo.OffsetInfo.RightOffset = ruleParametersEX.First(x => x.Name == "OpeningRightOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.RightOffset);

            // Needs a parameter named "BottomCrippleStudCount_Rule" in the collection, because
            // First throws when none matches; BottomCrippleStudCount is the integer fallback. The
            // right side is then set equal to the left, so an entry of 3 gives 3 studs on each
            // side.
            fOpening.BottomCrippleStudsManager.CountLeft = ruleParametersEX.First(x => x.Name == "BottomCrippleStudCount_Rule").GetValueInteger(BottomCrippleStudCount);
            fOpening.BottomCrippleStudsManager.CountRight = fOpening.BottomCrippleStudsManager.CountLeft;

fOpening.KingStudsManager.Rotate180First = ruleParametersEX.First(x => x.Name == "ruleRotate180FirstKing").GetValueBoolean();

fOpening.KingStudsManager.Rotate180Second = ruleParametersEX.First(x => x.Name == "ruleRotate180KingSecond").GetValueBoolean();


fOpening.TopTrimmerStudsManager.Rotate180First = ruleParametersEX.First(x => x.Name == "ruleRotate180TopTrimmerFirst").GetValueBoolean();

fOpening.BottomTrimmerStudsManager.Rotate180First = ruleParametersEX.First(x => x.Name == "ruleRotate180BottomTrimmerFirst").GetValueBoolean();

fOpening.TopCrippleStudsManager.Rotate180First = ruleParametersEX.First(x => x.Name == "ruleRotate180TopCrippleFirst").GetValueBoolean();

fOpening.BottomCrippleStudsManager.Rotate180First = ruleParametersEX.First(x => x.Name == "ruleRotate180BottomCrippleFirst").GetValueBoolean();


// Stored in the opening's settings, with the settings' current value as the fallback.
fOpening.OpeningSettings.TopBottomTrimmerIsPreassembled = ruleParametersEX.UpdateBoolean("TopBottomTrimmerIsPreassembled", fOpening.OpeningSettings.TopBottomTrimmerIsPreassembled);
        }

        /// <summary>
        /// Uses null-conditional access, so a missing left side or definition returns null. Unlike
        /// the other symbol methods, an exception thrown by GetFirstSymbol is not caught here and
        /// reaches the caller.
        /// </summary>
        public Autodesk.Revit.DB.FamilySymbol GetTopTrimmerSymbol(Document doc, double currentLayerWidth)
        {
            return CustomTopTrimmerType?.Left?.Definition?.GetFirstSymbol(doc, currentLayerWidth);
        }

        #endregion
    }
}
