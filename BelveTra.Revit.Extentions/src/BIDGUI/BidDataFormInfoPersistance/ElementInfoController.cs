/*
 * Supplies the standard element-info catalogue of five groups and twenty-four fields, along with
 * the user's saved choice among them. GetFilter rebuilds the catalogue on every call and then
 * loads the selection from the application-data file named by serializationName. When no saved
 * selection exists, it creates and saves a default that holds only Level. GetFilterSelectedFields
 * in the base class and CheckFilterSelected4Delete here both start from that pair, and a subclass
 * can replace it by overriding GetFilter.
 */
using BelveTra.Global;
using BelveTra.Utilities;
using System.Collections.Generic;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class ElementInfoController : ContentController
    {
        /// <summary>
        /// The file name under application data for the saved selection.
        /// ElementFilter.SerializationName is set from it, so controllers with different names keep
        /// separate selections.
        /// </summary>
        public string serializationName = "_ElementInfoData.xml";
        public ElementInfoController()
        {
        }
        /// <summary>
        /// A null or empty name keeps the default file name.
        /// </summary>
        public ElementInfoController(string serializationName)
        {
            if(!string.IsNullOrEmpty(serializationName))
            {
                this.serializationName = serializationName;
            }
        }
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            // Both outputs start as null, so any exception below, which the outer catch swallows,
            // hands the caller nulls.
            filter = null;
            filterSelected = null;
            try
            {
                // A fresh catalogue is built on each call, so changes made to the returned lists
                // do not carry over to the next call.
                ElementFilter elementFilter = new ElementFilter();

                elementFilter.Fields = new List<Field>();
                elementFilter.Groups = new List<Group>();
                elementFilter.SerializationName = serializationName;
                // A group's Name is what fields list in GroupCollection and what GroupUtils
                // matches on; mlCode is the localization key for its caption.
                Group groupA = new Group();
                groupA.Name = "Architectural";
                groupA.mlCode = "globalCaptionArchitectural";
                elementFilter.Groups.Add(groupA);
                Group groupS = new Group();
                groupS.Name = "Structural";
                groupS.mlCode = "globalCaptionStructural";
                elementFilter.Groups.Add(groupS);
                Group groupM = new Group();
                groupM.Name = "Mechanical";
                groupM.mlCode = "globalCaptionMechanical";
                elementFilter.Groups.Add(groupM);
                // This group shares its name with the Room Number field below; groups and fields
                // sit in separate lists, so the two do not collide.
                Group groupRN = new Group();
                groupRN.Name = "Room Number";
                groupRN.mlCode = "globalCaptionRoomNumber";
                elementFilter.Groups.Add(groupRN);
                Group groupC = new Group();
                groupC.Name = "Costs";
                groupC.mlCode = "globalCaptionCosts";
                elementFilter.Groups.Add(groupC);

                // Fields are appended in the order listed here. GroupUtils uses only the first
                // GroupCollection entry, so Architectural is the deciding group for every field
                // from Document through Host ID.
                Field field1 = new Field();
                field1.Name = "Document";
                field1.mlCode = "globalCaptionDocument";
                // Each field gets its own GroupCollection list, so adding to one leaves the others
                // untouched.
                field1.GroupCollection = new List<string>();
                field1.GroupCollection.Add(groupA.Name);
                field1.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field1);

                Field field2 = new Field();
                field2.Name = "Level";
                field2.mlCode = "globalCaptionLevel";
                field2.GroupCollection = new List<string>();
                field2.GroupCollection.Add(groupA.Name);
                field2.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field2);

                // Department, Room Name and Room Number belong to both Architectural and Room
                // Number.
                Field field3 = new Field();
                field3.Name = "Department";
                field3.mlCode = "globalCaptionDepartment";
                field3.GroupCollection = new List<string>();
                field3.GroupCollection.Add(groupA.Name);
                field3.GroupCollection.Add(groupRN.Name);
                elementFilter.Fields.Add(field3);

                Field field4 = new Field();
                field4.Name = "Room Name";
                field4.mlCode = "globalCaptionRoomName";
                field4.GroupCollection = new List<string>();
                field4.GroupCollection.Add(groupA.Name);
                field4.GroupCollection.Add(groupRN.Name);
                elementFilter.Fields.Add(field4);

                Field field5 = new Field();
                field5.Name = "Room Number";
                field5.mlCode = "globalCaptionRoomNumber";
                field5.GroupCollection = new List<string>();
                field5.GroupCollection.Add(groupA.Name);
                field5.GroupCollection.Add(groupRN.Name);
                elementFilter.Fields.Add(field5);

                Field field6 = new Field();
                field6.Name = "Category";
                field6.mlCode = "globalCaptionCategory";
                field6.GroupCollection = new List<string>();
                field6.GroupCollection.Add(groupA.Name);
                field6.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field6);
                Field field7 = new Field();
                field7.Name = "Family";
                field7.mlCode = "globalCaptionFamily";
                field7.GroupCollection = new List<string>();
                field7.GroupCollection.Add(groupA.Name);
                field7.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field7);
                Field field8 = new Field();
                field8.Name = "Type";
                field8.mlCode = "globalCaptionType";
                field8.GroupCollection = new List<string>();
                field8.GroupCollection.Add(groupA.Name);
                field8.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field8);
                Field field9 = new Field();
                field9.Name = "Phase";
                field9.mlCode = "globalCaptionPhase";
                field9.GroupCollection = new List<string>();
                field9.GroupCollection.Add(groupA.Name);
                field9.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field9);
                Field field10 = new Field();
                field10.Name = "Mark";
                field10.mlCode = "globalCaptionMark";
                field10.GroupCollection = new List<string>();
                field10.GroupCollection.Add(groupA.Name);
                field10.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field10);
                Field field11 = new Field();
                field11.Name = "Id";
                field11.mlCode = "globalCaptionId";
                field11.GroupCollection = new List<string>();
                field11.GroupCollection.Add(groupA.Name);
                field11.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field11);
                // Functionality is the only field listed under Architectural alone.
                Field field12 = new Field();
                field12.Name = "Functionality";
                field12.mlCode = "globalCaptionFunctionality";
                field12.GroupCollection = new List<string>();
                field12.GroupCollection.Add(groupA.Name);
                elementFilter.Fields.Add(field12);


                // The four host fields sit in Architectural and Structural, like the general
                // fields above.
                Field field13 = new Field();
                field13.Name = "Host Family";
                field13.mlCode = "globalCaptionHostFamily";
                field13.GroupCollection = new List<string>();
                field13.GroupCollection.Add(groupA.Name);
                field13.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field13);
                Field field14 = new Field();
                field14.Name = "Host Type";
                field14.mlCode = "globalCaptionHostType";
                field14.GroupCollection = new List<string>();
                field14.GroupCollection.Add(groupA.Name);
                field14.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field14);
                Field field15 = new Field();
                field15.Name = "Host Mark";
                field15.mlCode = "globalCaptionHostMark";
                field15.GroupCollection = new List<string>();
                field15.GroupCollection.Add(groupA.Name);
                field15.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field15);
                Field field16 = new Field();
                field16.Name = "Host ID";
                field16.mlCode = "globalCaptionHostID";
                field16.GroupCollection = new List<string>();
                field16.GroupCollection.Add(groupA.Name);
                field16.GroupCollection.Add(groupS.Name);
                elementFilter.Fields.Add(field16);
                
                // Each field in this mechanical block lists only Mechanical, so its aggregated
                // group comes from that group's caption.
                Field field17 = new Field();
                field17.Name = "Space Name";
                field17.mlCode = "globalCaptionSpaceName";
                field17.GroupCollection = new List<string>();
                field17.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field17);
                Field field18 = new Field();
                field18.Name = "Space Number";
                field18.mlCode = "globalCaptionSpaceNumber";
                field18.GroupCollection = new List<string>();
                field18.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field18);
                Field field19 = new Field();
                field19.Name = "Zone Name";
                field19.mlCode = "globalCaptionZoneName";
                field19.GroupCollection = new List<string>();
                field19.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field19);
                Field field20 = new Field();
                field20.Name = "System Type";
                field20.mlCode = "globalCaptionSystemType";
                field20.GroupCollection = new List<string>();
                field20.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field20);
                Field field21 = new Field();
                field21.Name = "System Name";
                field21.mlCode = "globalCaptionSystemName";
                field21.GroupCollection = new List<string>();
                field21.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field21);
                // Section belongs to Mechanical along with the space, zone and system fields.
                Field field25 = new Field();
                field25.Name = "Section";
                field25.mlCode = "globalCaptionSection";
                field25.GroupCollection = new List<string>();
                field25.GroupCollection.Add(groupM.Name);
                elementFilter.Fields.Add(field25);


                // The two cost fields list only Costs.
                Field field22 = new Field();
                field22.Name = "BID_Phase";
                field22.mlCode = "globalCaptionBID_Phase";
                field22.GroupCollection = new List<string>();
                field22.GroupCollection.Add(groupC.Name);
                elementFilter.Fields.Add(field22);
                Field field23 = new Field();
                field23.Name = "BID_Keynote";
                field23.mlCode = "globalCaptionBID_Keynote";
                field23.GroupCollection = new List<string>();
                field23.GroupCollection.Add(groupC.Name);
                elementFilter.Fields.Add(field23);

                // The catalogue is assigned before the selection is read, so the caller still
                // receives it when loading the selection fails.
                filter = elementFilter;
                try
                {
                    // DeserializeSelected already returns null on failure, and this catch turns
                    // any other exception into the same no-selection case.
                    filterSelected = filter.DeserializeSelected();
                }
                catch
                {
                    filterSelected = null;
                }
                // On first use, a default that selects only Level is created and written under
                // serializationName, so the next call loads it from the file instead.
                if (filterSelected == null)
                {
                    filterSelected = new ElementFilterSelected();
                    filterSelected.Fields = new List<string>();
                    filterSelected.Groups = new List<string>();
                    filterSelected.Fields.Add("Level");
                    // The default sets only Fields and Groups; Indexes, UID and ConfigurationName
                    // stay unset.
                    filter.SerializeSelected(filterSelected);
                }

            }
            catch { }
        }

        /// <summary>
        /// Returns each saved field name that no entry in SelectedParameters carries, in selection
        /// order. For example, Level and Mark selected with parameters [Mark] gives [Level]. Names
        /// compare exactly, and if GetFilter fails the selection is null, so the loop throws to the
        /// caller.
        /// </summary>
        public List<string> CheckFilterSelected4Delete(List<ParameterInfo> SelectedParameters)
        {
            List<string> Result = new List<string>();
            ElementFilter filterElement;
            ElementFilterSelected filterSelectedElement;
            GetFilter(out filterElement, out filterSelectedElement);
            foreach (string itemSelectedFields in filterSelectedElement.Fields)
            {
                bool FindElement = false;
                // The break stops the scan at the first parameter with the same name.
                foreach (ParameterInfo item in SelectedParameters)
                {
                    if (item.Name == itemSelectedFields)
                    {
                        FindElement = true;
                        break;
                    }
                }
                if (!FindElement)
                {
                    Result.Add(itemSelectedFields);
                }
            }
            return Result;
        }

    }
}
