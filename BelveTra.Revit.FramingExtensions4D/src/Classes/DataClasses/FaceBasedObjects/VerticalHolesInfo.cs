/*
 * A serialized settings row for holes or face-based details placed on frame members. It holds one
 * cut flag and one insert location per member kind. StudsType is not persisted, so after loading,
 * the row's kind has to be set again by the three-argument constructor or by InitAdditionalTabs.
 * The cut flags and the insert locations are kept consistent in either direction:
 * UpdateNoneByOnOff clears locations from the flags, and UpdateOnOffByNone sets flags from the
 * locations. InitAdditionalTabs keeps exactly one extra tab, made as an XML deep copy of this row
 * with every cut switched off.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects
{
    /// <summary>
    /// Settings of details (face based families) or holes placed along frame members: the type,
    /// where they go on each kind of member, their offset and which members they cut.
    /// </summary>
    public class VerticalHolesInfo : CommonTypeInfoBase
    {
        /// <summary>
        /// Excluded from XML, so a loaded row reads VerHoleElement until SetKind runs.
        /// </summary>
        [XmlIgnore]
        public StudType StudsType { get; set; } = StudType.VerHoleElement;

        public double Offset { get; set; }
        public OffsetFromType OffsetFrom { get; set; } = OffsetFromType.FromCenter;
        public bool OffsetFromLocationLine { get; set; }
        public double MinDistanceBetweenStuds { get; set; }
        public bool FlipWorkPlane { get; set; }
        public bool UpdateHolesPositions { get; set; } = true;
        public bool UseAddDetailsCommand { get; set; }
        public bool UseNestedElements { get; set; }
        public bool IncludeOpenings { get; set; } = true;
        public bool ConnectToWebFaces { get; set; }
        public bool AllowBothSidesOfConnection { get; set; }
        public bool AddDetailsOnAllPlatesIfStudsAreNested { get; set; }
        public bool AddDetailsOnlyIfVerticalElementHasLeftRight { get; set; }
        public bool UseOnlyThenSupportIsCrossedTotalyByHost { get; set; }
        public bool UseOnlyThenJoistIsCrossingHost { get; set; }
        public bool UseOnlyThenLConnection { get; set; }

        public bool CutHoles { get; set; }
        public bool CutSlopedTopBottom { get; set; }
        public bool CutOnlySlopedTopBottom { get; set; }

        public bool CutTop { get; set; }
        public bool CutBottom { get; set; }
        public bool CutTopCover { get; set; }
        public bool CutBottomPad { get; set; }
        public bool CutHeader { get; set; }
        public bool CutSill { get; set; }
        public bool CutNogging { get; set; }
        public bool CutAdditionalHor { get; set; }

        /// <summary>
        /// None means nothing is placed on that member kind; every location starts as None.
        /// </summary>
        public InsertLocation TopInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation BottomInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation TopCoverInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation BottomPadInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation HeaderInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation TopSupportHeaderInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation SillInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation NoggingInsertLocation { get; set; } = InsertLocation.None;
        public InsertLocation AdditionalHorInsertLocation { get; set; } = InsertLocation.None;

        /// <summary>
        /// More rows of the same kind, edited on their own tabs.
        /// </summary>
        public List<VerticalHolesInfo> AdditionalTabs { get; set; }

        /// <summary>
        /// Holes on plates.
        /// </summary>
        public VerticalHolesInfo()
        {
            // The parameterless constructor, which XmlSerializer needs, sets only the holes group
            // name and keeps the default StudsType.
            GroupName = "VerticalHoles";
        }

        /// <summary>
        /// Details on plates and horizontal members, or (isOnStuds) on studs and joists.
        /// </summary>
        public VerticalHolesInfo(bool isDetails, bool isOnStuds, bool allowBothSidesOfConnection)
        {
            // SetKind runs before the flag is stored.
            SetKind(isDetails, isOnStuds);
            AllowBothSidesOfConnection = allowBothSidesOfConnection;
        }

        private void SetKind(bool isDetails, bool isOnStuds)
        {
            // isOnStuds only matters for details: (false, any) gives VerHoleElement, (true, true)
            // gives DetailsOnStud, and (true, false) gives DetailsOnHorizontal.
            StudsType = !isDetails ? StudType.VerHoleElement : isOnStuds ? StudType.DetailsOnStud : StudType.DetailsOnHorizontal;
            // The group name is set only when it is null or still "CommonTypeInfoBase", so a name
            // given earlier, such as a tab's "VerticalHoles1", is kept.
            if (GroupName == null || GroupName == "CommonTypeInfoBase")
                GroupName = !isDetails ? "VerticalHoles" : isOnStuds ? "DetailsOnStud" : "DetailsOnHorizontalElements";
        }

        /// <summary>
        /// Makes sure there is one additional tab: a copy of these settings that places nothing
        /// until it is switched on.
        /// </summary>
        public void InitAdditionalTabs(bool isDetails, bool isOnStuds)
        {
            // SetKind runs even when the tab already exists, so StudsType, which is not stored, is
            // restored on every call.
            SetKind(isDetails, isOnStuds);
            // Only a list with exactly one tab is left alone; a null, empty or longer list is
            // replaced by a single new tab.
            if (AdditionalTabs != null && AdditionalTabs.Count == 1) return;

            // An XML round trip gives a deep copy of every stored property, including this row's
            // AdditionalTabs, which is why the next line clears that list on the copy.
            var tab = Serializer.DeserializeXml(Serializer.SerializeXml(this), typeof(VerticalHolesInfo), false) as VerticalHolesInfo;
            tab.AdditionalTabs = null;
            // For example, "DetailsOnStud" becomes "DetailsOnStud1".
            tab.GroupName = GroupName + "1";
            // StudsType is XmlIgnore and missing from the copy, so it is copied by hand.
            tab.StudsType = StudsType;
            // With all cut flags false, the next call clears every insert location, so
            // IsAnythingToCut returns false for the new tab until the user sets a cut.
            tab.CutTop = tab.CutBottom = tab.CutTopCover = tab.CutBottomPad = tab.CutHeader = tab.CutSill = tab.CutNogging = tab.CutAdditionalHor = false;
            tab.UpdateNoneByOnOff();
            AdditionalTabs = new List<VerticalHolesInfo>(1) { tab };
        }

        /// <summary>
        /// Whether anything is placed; rows for the separate add-details command only run from it.
        /// </summary>
        public bool IsAnythingToCut(bool isRunningFromSeparateAddDetailsCommand)
        {
            // Rows marked for the add-details command place nothing during a normal framing run.
            if (UseAddDetailsCommand && !isRunningFromSeparateAddDetailsCommand) return false;
            return CutTop || CutBottom || CutTopCover || CutBottomPad || CutHeader || CutSill || CutNogging || CutAdditionalHor;
        }

        public bool IsSetToCut(StudType headerStudType)
        {
            // Both the header flag and the location for this header kind are needed. With
            // CutHeader true and only HeaderInsertLocation set, TopSupportHeaderStud gives false.
            return CutHeader && GetHeaderInsertLocation(headerStudType) != InsertLocation.None;
        }

        public InsertLocation GetHeaderInsertLocation(StudType headerStudType)
        {
            // Every stud type other than TopSupportHeaderStud uses the plain header location.
            return headerStudType == StudType.TopSupportHeaderStud ? TopSupportHeaderInsertLocation : HeaderInsertLocation;
        }

        /// <summary>
        /// Members that are not cut show no insert location.
        /// </summary>
        public void UpdateNoneByOnOff()
        {
            if (!CutTop) TopInsertLocation = InsertLocation.None;
            if (!CutBottom) BottomInsertLocation = InsertLocation.None;
            if (!CutTopCover) TopCoverInsertLocation = InsertLocation.None;
            if (!CutBottomPad) BottomPadInsertLocation = InsertLocation.None;
            // One header flag covers both header locations, so switching it off clears both.
            if (!CutHeader)
            {
                HeaderInsertLocation = InsertLocation.None;
                TopSupportHeaderInsertLocation = InsertLocation.None;
            }
            if (!CutSill) SillInsertLocation = InsertLocation.None;
            if (!CutNogging) NoggingInsertLocation = InsertLocation.None;
            if (!CutAdditionalHor) AdditionalHorInsertLocation = InsertLocation.None;
        }

        /// <summary>
        /// A member is cut when it has an insert location.
        /// </summary>
        public void UpdateOnOffByNone()
        {
            CutTop = TopInsertLocation != InsertLocation.None;
            CutBottom = BottomInsertLocation != InsertLocation.None;
            CutTopCover = TopCoverInsertLocation != InsertLocation.None;
            CutBottomPad = BottomPadInsertLocation != InsertLocation.None;
            // The header counts as cut when either header location is set, the reverse of the
            // pairing above; running this method and then UpdateNoneByOnOff leaves every location
            // unchanged.
            CutHeader = HeaderInsertLocation != InsertLocation.None || TopSupportHeaderInsertLocation != InsertLocation.None;
            CutSill = SillInsertLocation != InsertLocation.None;
            CutNogging = NoggingInsertLocation != InsertLocation.None;
            CutAdditionalHor = AdditionalHorInsertLocation != InsertLocation.None;
        }
    }
}
