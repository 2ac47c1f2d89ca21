/*
 * Describes a framing family type in a form that can be saved to XML and bound to the UI: family
 * name, type name, unique id, width, depth and two rotation flags, each raising change
 * notification through SetProperty. The values can come from explicit arguments, a copy, a
 * FamilySymbol, or a set of rule parameters looked up by group name plus index. Setting TypeUID
 * while _doc is set resolves the symbol in that document and overwrites the names. Each subclass
 * override of UpdateFromRuleParameters calls its base first and then reads its own parameters. A
 * failed lookup is swallowed, so values already assigned stay and later ones keep their old
 * values. SerializedTypeByDepth.GetSymbol finds or creates a symbol sized by the stored width and
 * either the stored depth or a given core width, and stores that symbol's id.
 */
using System;
using System.Linq;
using System.Text;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB;
using System.Xml.Serialization;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes
{
    /// <summary>
    /// Only the name, id, dimensions and rotation flags are persisted; the three XmlIgnore snapshot
    /// properties track how a type that was not in the project got replaced.
    /// </summary>
    public class SerializedType : BindableBase
    {
        /// <summary>
        /// When non-null, the private UpdateTypeInfo snapshots the first resolved type into
        /// FirstAutoSet and any later, different resolution into FixedByUserSelection.
        /// </summary>
        private OriginalTypeInfoNotFoundInCurrentProject _originallyNotFoundInProject = null;
        [XmlIgnore]
        public OriginalTypeInfoNotFoundInCurrentProject OriginallyNotFoundInProject
        {
            get { return _originallyNotFoundInProject; }
            set
            {
                SetProperty(ref _originallyNotFoundInProject, value);
            }
        }

        private OriginalTypeInfoNotFoundInCurrentProject _fixedByUserSelection = null;
        [XmlIgnore]
        public OriginalTypeInfoNotFoundInCurrentProject FixedByUserSelection
        {
            get { return _fixedByUserSelection; }
            set
            {
                SetProperty(ref _fixedByUserSelection, value);
            }
        }

        private OriginalTypeInfoNotFoundInCurrentProject _firstAutoSet = null;
        [XmlIgnore]
        public OriginalTypeInfoNotFoundInCurrentProject FirstAutoSet
        {
            get { return _firstAutoSet; }
            set
            {
                SetProperty(ref _firstAutoSet, value);
            }
        }
        [XmlIgnore]
        public Document _doc; //not serialized!
        [XmlIgnore]
        public bool FoundInCurrentProject; //not serialized!

        private string typeFamilyName = "";
        private string typeName = "";
        private string typeUID = "";
        private double width = 0;
        private double depth = 0;
        private bool rotate180 = false;
        private bool rotate90 = false;

        public SerializedType()
        {

        }

        public SerializedType(
            string typeFamilyName,
            string typeName,
            string typeUID,
            double width = 0,
            double depth = 0,
            bool rotate180 = false)
        {
            this.typeFamilyName = typeFamilyName;
            this.typeName = typeName;
            this.typeUID = typeUID;
            this.width = width;
            this.depth = depth;
            this.rotate180 = rotate180;
        }

        /// <summary>
        /// Copies through the argument constructor, so Rotate90 is left at false rather than
        /// copied.
        /// </summary>
        public SerializedType(SerializedType serializedType) :
        this(serializedType.TypeFamilyName, serializedType.TypeName, serializedType.TypeUID, serializedType.Width, serializedType.Depth, serializedType.Rotate180)
        {

        }

        /// <summary>
        /// A null symbol leaves every field at its default: empty strings, zero sizes, no rotation.
        /// Depth is taken from GetH and width from GetB.
        /// </summary>
        public SerializedType(FamilySymbol symbol)
        {
            if (symbol != null)
            {
                TypeFamilyName = symbol.FamilyName;
                TypeName = symbol.Name;
                TypeUID = symbol.UniqueId;
                Depth = symbol.GetH();
                Width = symbol.GetB();
            }
        }



        public string TypeFamilyName
        {
            get
            {
                return typeFamilyName;
            }
            set
            {
                SetProperty(ref typeFamilyName, value);
            }
        }
        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                SetProperty(ref typeName, value);
            }
        }
        public string TypeUID
        {
            get
            {
                return typeUID;
            }
            set
            {
                SetProperty(ref typeUID, value);

                // The private UpdateTypeInfo writes the typeUID field rather than this property,
                // so this lookup does not call itself again.
                if (_doc != null) //additional check. Just in case.
                {
                    UpdateTypeInfo(_doc);
                }
            }
        }

        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                SetProperty(ref width, value);
            }
        }
        public double Depth
        {
            get
            {
                return depth;
            }
            set
            {
                SetProperty(ref depth, value);
            }
        }
        public bool Rotate180
        {
            get
            {
                return rotate180;
            }
            set
            {
                SetProperty(ref rotate180, value);
            }
        }

        public bool Rotate90
        {
            get
            {
                return rotate90;
            }
            set
            {
                SetProperty(ref rotate90, value);
            }
        }

        /// <summary>
        /// If TypeName equals the localized "none" item, only that text is returned. Otherwise the
        /// result is "Family: Type", for example "Stud: 2x4". The setter writes only the type name
        /// field.
        /// </summary>
        [XmlIgnore]
        public string FamilyAndTypeName
        {
            get
            {
                if (TypeName == Localization.GetString("globalListItemNone", "-- None --"))
                {
                    return Localization.GetString("globalListItemNone", "-- None --");
                }
                return TypeFamilyName + ": " + TypeName;
            }
            set
            {
                SetProperty(ref typeName, value);
            }
        }
        /// <summary>
        /// use this function before retrieving typeUID for serialization
        /// </summary>
        public FamilySymbol UpdateTypeInfo(Document doc, bool nullifyIfIdInvalid = false)
        {
            try
            {
                
                var symbol = CollectorUtils.GetElement(doc, this.TypeUID) as FamilySymbol;
                UpdateTypeInfo(symbol);
                if(nullifyIfIdInvalid)
                {
                    if(!string.IsNullOrWhiteSpace(TypeUID) && TypeUID == "-1")
                    {
                        TypeFamilyName = string.Empty;
                        TypeName = string.Empty;
                    }
                }

                return symbol;
            }
            catch
            {
               
            }
            return null;
        }
        /// <summary>
        /// A null symbol changes nothing. Tracking only runs when OriginallyNotFoundInProject is
        /// set: the first resolution becomes FirstAutoSet. A later one that IsEqaulTo reports as
        /// different becomes FixedByUserSelection.
        /// </summary>
        private void UpdateTypeInfo(FamilySymbol fsReal)
        {
            if (fsReal != null)
            {
                this.TypeFamilyName = fsReal.Family.Name;
                this.TypeName = fsReal.Name;
                this.typeUID = fsReal.UniqueId;

                this.TypeFamilyName = fsReal.Family.Name;
                this.TypeName = fsReal.Name;


                if (OriginallyNotFoundInProject != null)
                {
                    if (FirstAutoSet == null)
                    {
                        FirstAutoSet = new OriginalTypeInfoNotFoundInCurrentProject(this);
                    }
                    else
                    {
                        if (!FirstAutoSet.IsEqaulTo(this))
                        {
                            FixedByUserSelection = new OriginalTypeInfoNotFoundInCurrentProject(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parameter names are built as group, key and index. For example, group "Header" with
        /// index 2 reads "HeaderruleBeamType2", "HeaderruleWidth2" and "HeaderruleDepth2". The
        /// rotation keys carry no group prefix ("ruleRotate180SerializedItem2"). A missing
        /// parameter ends the update at that point through the outer catch.
        /// </summary>
        public virtual void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, int index, Document doc)
        {

            try
            {
                var istr = index.ToString();
                // This lookup also requires Group to equal groupName. If nothing matches, reading
                // ValueString on the next line throws and nothing is changed.
                var ruleBeamType = ruleParameters.ToList().Find(x => x.Name == groupName + "ruleBeamType" + istr && x.Group == groupName);
                FamilySymbol symbol = null;
                TypeUID = ruleBeamType.ValueString;
                // The type is resolved before the sizes are read, so the names follow the chosen
                // id. Width and Depth pass their current values as the fallback for the length
                // conversion.
                symbol = this.UpdateTypeInfo(doc);
                Width = ruleParameters.First(x => x.Name == groupName + "ruleWidth" + istr).GetLenghtValueDoubleFromDoubleOfFractional(doc, Width);
                Depth = ruleParameters.First(x => x.Name == groupName + "ruleDepth" + istr).GetLenghtValueDoubleFromDoubleOfFractional(doc, Depth);
                Rotate180 = ruleParameters.First(x => x.Name == "ruleRotate180SerializedItem" + istr).GetValueBoolean();
                // Has its own catch, so a missing ruleRotate90 parameter keeps the previous
                // Rotate90 without undoing what was read above.
                try
                {
                    Rotate90 = ruleParameters.First(x => x.Name == "ruleRotate90" + istr).GetValueBoolean();
                }
                catch
                {

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rotation flags are not copied. TypeUID is set first, which may resolve names through
        /// _doc; the names are then overwritten with the source's.
        /// </summary>
        public void CopyTypeFields(SerializedType typeDefinition)
        {
            if (typeDefinition != null)
            {
                this.TypeUID = typeDefinition.TypeUID;
                this.TypeName = typeDefinition.TypeName;
                this.TypeFamilyName = typeDefinition.TypeFamilyName;
                this.Width = typeDefinition.Width;
                this.Depth = typeDefinition.Depth;
            }
        }
    }
    /// <summary>
    /// Adds a flag that makes GetSymbol take the depth from a passed core layer width instead of
    /// Depth.
    /// </summary>
    public class SerializedTypeByDepth : SerializedType
    {


        public bool IsDepthDefinedByExternalSources { get; set; }

        public SerializedTypeByDepth()
        {

        }

        public SerializedTypeByDepth(
         string typeFamilyName,
         string typeName,
         string typeUID,
         double width,
         double depth,
         bool rotate180,
         bool depthByCore)
            : base(typeFamilyName, typeName, typeUID, width, depth, rotate180)
        {
            this.IsDepthDefinedByExternalSources = depthByCore;
        }

        public SerializedTypeByDepth(SerializedTypeByDepth serializedType) :
            base(serializedType)
        {
            IsDepthDefinedByExternalSources = serializedType.IsDepthDefinedByExternalSources;
        }

        /// <summary>
        /// UseCoreData maps to IsDepthDefinedByExternalSources. Rotate90 is not carried over,
        /// though ToCommonTypeInfoBase exports it.
        /// </summary>
        public SerializedTypeByDepth(CommonTypeInfoBase st) :
            this(st.TypeFamilyName, st.TypeName, st.TypeUID, st.Width, st.Depth, st.Rotate180, st.UseCoreData)
        {

        }

        /// <summary>
        /// Unlike SerializedType(FamilySymbol), this reads no dimensions: width and depth start at
        /// zero. fs must not be null, since its members are read directly.
        /// </summary>
        public SerializedTypeByDepth(FamilySymbol fs) :
            this(fs.FamilyName, fs.Name, fs.UniqueId, 0, 0, false, false)
        {

        }

        /// <summary>
        /// The base update swallows its own failures, so the depth flag is still read afterwards,
        /// from "ruleDepthByCore" with group prefix and index.
        /// </summary>
        public override void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, int index, Document doc)
        {
            try
            {
                base.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                IsDepthDefinedByExternalSources = ruleParameters
                                .First(x => x.Name == groupName + "ruleDepthByCore" + index).GetValueBoolean();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks up the stored symbol and asks GetOrCreateFamilyType for a type of Width by either
        /// coreLayerWidth or Depth. The fifth argument is true only in the core branch. For
        /// example, Width 0.125, Depth 0.3, core 0.458 and the flag set requests 0.125 by 0.458. A
        /// returned type's id is written to TypeUID. Returns null if the call returns null or
        /// throws.
        /// </summary>
        public FamilySymbol GetSymbol(Document doc, double coreLayerWidth)
        {
            try
            {
                var symbol2 = CollectorUtils.GetElement(doc, TypeUID) as FamilySymbol;
                if (IsDepthDefinedByExternalSources)
                {
                
                    var fs = FramingSymbolUtils.GetOrCreateFamilyType(doc, symbol2, Width, coreLayerWidth, false, true, false);
                    if (fs != null)
                    {
                        TypeUID = fs.UniqueId;
                        return fs;
                    }
                }
                else
                {
             
                    var fs = FramingSymbolUtils.GetOrCreateFamilyType(doc, symbol2, Width, Depth, false, false, false);
                    if (fs != null)
                    {
                        TypeUID = fs.UniqueId;
                        return fs;
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Inverse of the CommonTypeInfoBase constructor, with the depth flag exported as
        /// UseCoreData.
        /// </summary>
        public CommonTypeInfoBase ToCommonTypeInfoBase()
        {
            return new CommonTypeInfoBase
            {
                TypeFamilyName = this.TypeFamilyName,
                TypeName = this.TypeName,
                TypeUID = this.TypeUID,
                Width = this.Width,
                Depth = this.Depth,
                Rotate180 = this.Rotate180,
                Rotate90 = this.Rotate90,
                UseCoreData = this.IsDepthDefinedByExternalSources
            };
        }
    }

    /// <summary>
    /// Adds stud counts, with a right-side count that defaults to the left.
    /// </summary>
    public class SerializedTypeByDepthAndCount: SerializedTypeByDepth
    {
        public int StudCount { get; set; }

        /// <summary>
        /// -1 means "same as StudCount". The first read copies StudCount and keeps it. For example,
        /// with StudCount 2, reading gives 2; setting StudCount to 3 afterwards leaves the right
        /// count at 2.
        /// </summary>
        public int StudCountRight
        {
            get
            {
                if (_studCountRight == -1)
                    _studCountRight = StudCount;
                return _studCountRight;
            }
            set
            {
                _studCountRight = value;
            }
        }
        private int _studCountRight = -1;

        public SerializedTypeByDepthAndCount()
        {

        }
        public SerializedTypeByDepthAndCount(
            string typeFamilyName,
            string typeName,
            string typeUID,
            double width,
            double depth,
            bool rotate180,
            bool depthByCore,
            int studCount)
            : base(typeFamilyName, typeName, typeUID, width, depth, rotate180, depthByCore)
        {

            StudCount = studCount;
            // Both sides start equal here, so the -1 default is replaced at once.
            StudCountRight = studCount;
        }

        /// <summary>
        /// Current counts are the fallbacks. The right count is read only when its parameter
        /// exists, so an older rule set keeps left and right in step.
        /// </summary>
        public override void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, int index, Document doc)
        {
            try
            {
                base.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                StudCount = ruleParameters.FindParameter(groupName + "TrimmerStudCount" + index).GetValueInteger(StudCount);
                var rule = ruleParameters.FindParameter(groupName + "TrimmerStudCountRight" + index);
                if (rule != null)
                {
                    StudCountRight = rule.GetValueInteger(StudCountRight);
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Adds the number of trimmer rows and the trimmer position types for the first and second row.
    /// </summary>
    public class SerializedTrimmerItem : SerializedTypeByDepthAndCount
    {


        public int RowCount { get; set; }



        public TrimmerType TrimmerPosition { get; set; }

        /// <summary>
        /// Not set by the argument constructor, so it keeps BottomFrameToHeader until rule
        /// parameters are read.
        /// </summary>
        public TrimmerType InternalSecondRowTrimmerPossition { get; set; } = TrimmerType.BottomFrameToHeader;


    

        public SerializedTrimmerItem()
        {

        }
        public SerializedTrimmerItem(
           string typeFamilyName,
           string typeName,
           string typeUID,
           double width,
           double depth,
           bool rotate180,
           TrimmerType trimmerType,
           int studCount,
           int rowCount,
           bool depthByCore)
            : base(typeFamilyName, typeName, typeUID, width, depth, rotate180, depthByCore, studCount)
        {

            TrimmerPosition = trimmerType;
            RowCount = rowCount;
        }

        /// <summary>
        /// The two positions are parsed from enum names. An unknown name throws inside Enum.Parse;
        /// the catch then leaves that position and any later assignment unchanged.
        /// </summary>
        public override void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string groupName, int index, Document doc)
        {
            try
            {
                base.UpdateFromRuleParameters(ruleParameters, groupName, index, doc);

                RowCount = ruleParameters.First(x => x.Name == groupName + "TrimmerRowCount" + index).GetValueInteger(RowCount);
                TrimmerPosition = (TrimmerType)Enum.Parse(typeof(TrimmerType), ruleParameters.First(x => x.Name == groupName + "TrimmerType" + index).GetValueString());
                InternalSecondRowTrimmerPossition = (TrimmerType)Enum.Parse(typeof(TrimmerType), ruleParameters.First(x => x.Name == groupName + "SecondRowTrimmerType" + index).GetValueString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Needs at least one row and a positive count on either side. For example, RowCount 1,
        /// StudCount 0 and StudCountRight 1 gives true.
        /// </summary>
        public bool HasTrimmers()
        {
            return RowCount > 0 && (StudCount > 0 || StudCountRight > 0);
        }

        /// <summary>
        /// With no trimmers nothing blocks the sill level, so the result is true; otherwise the
        /// position type decides.
        /// </summary>
        public bool IsAllowingToPassAtBottom()
        {
            if (HasTrimmers())
            {
                return TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(this.TrimmerPosition);
            }
            return true;
        }

        public bool IsAllowingToPassAtTop(StudType headerStudType)
        {
            if (HasTrimmers())
            {
                return TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(this.TrimmerPosition, headerStudType);
            }
            return true;
        }

        /// <summary>
        /// Setting the right count to 0 rather than -1 means it no longer follows StudCount after
        /// this call.
        /// </summary>
        public void Nulify()
        {
            RowCount = 0;
            StudCount = 0;
            StudCountRight = 0;
        }


    }


}
