/*
 * Gathers descriptive data about one Revit element into flat public fields: identity, document,
 * phase, category, family and type, level, room, MEP space and zone, host, assembly, group, MEP
 * system and BID parameters. Lists of these objects can then be shown, filtered, selected and
 * exported as a DataTable. Init fills everything in one pass, InitalizeFieldsByGroups and
 * InitializeGroups fill only the flag groups asked for, and the Set* methods fill single fields on
 * demand. The instance fill methods read the wrapped element, so a constructor or Init must set it
 * first. Host data comes from SetHostData, a chain of stages whose later steps often skip fields
 * that already hold text. Static helpers convert element lists, collect hosted elements, find
 * spaces by probing points on both sides of a family instance, and select elements in the UI.
 */
using Ac.ProgressBar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.IO;
using Ac.Mui;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.MepUtils;

namespace BelveTra.ElementExtentions
{
	/// <summary>
	/// Saugo informacija apie elementus paimtus is Revit'o
	/// </summary>
	public partial class ElementInfoCS : IEquatable<ElementInfoCS>, ICloneable
	{
		#region Private fields & Properties

		/// <summary>
		/// Stays null until AddOrRefreshAdditionalProperty creates it on first use, so code that
		/// reads it directly must expect null.
		/// </summary>
		public AdditionalObjects AdditionalProperties;
		/// <summary>
		/// Only InitializeHostChild assigns this list, replacing it with a new one each time it
		/// runs. SetChildData adds to it without a null check, so it must be created before
		/// SetChildData is called.
		/// </summary>
		public List<Child> childs;
		private Room _room;
		private Floor _floor;
		private Autodesk.Revit.DB.Mechanical.Space _space;
		/// <summary>
		/// The wrapped element that every instance fill method reads. It is set by the Element
		/// constructors, Init and InitalizeFieldsByGroups, and has no public setter.
		/// </summary>
		private Element _Element;
		/// <summary>
		/// Assigned only by the single-argument Element constructor. Init does not set it, so
		/// ElementDocument is null for instances built through the Init-based constructors.
		/// </summary>
		private Document elementDocument;
		private Element _HostElement;
		private bool readOnly;
        /// <summary>
        /// Filled as a by-reference output of LevelUtils.GetLevelName in Init and SetLevel, and by
        /// SetHostData for spatial elements. It can stay null even when a level name was found,
        /// which is why GetLevelByElementInfoCS falls back to a name search.
        /// </summary>
        private Level _levelObject = null;

		#endregion Private fields & Properties

		#region Public Fields

		/// <summary>
		///To a aditional element could be stored
		/// </summary>
		public object AdditionalElement = null;
		public object AdditionalData = null;
		public double RoomPerimeter = 0.0;
		public double RoomArea = 0.0;

		//Common fields
		public int Id;
		/// <summary>
		/// Holds only the file name, taken with Path.GetFileName from the document path. For a
		/// document that has never been saved the path is empty, so the name is empty too.
		/// </summary>
		public string Document; //Dokumento pavadinimas
		/// <summary>
		/// Built by SetFullId as the integer id, a hyphen and the full document path. For example,
		/// element 512 in a document at path P gives "512-P". Equals compares instances on this
		/// value alone.
		/// </summary>
		public string FullId; //Elemento id + dokumento pavadinimas kurijame yra
		/// <summary>
		/// GetFamilyAndTypeInfo writes the combined family and type text here, and the category is
		/// then put in front of it. For example, category Doors with "D1" becomes "Doors : D1";
		/// when the text is empty the field becomes just the category.
		/// </summary>
		public string FamilyTypeName; //Sukurta is sekanciu reiksmiu Family + Type
		public string Department; //Departamentas
		public string RoomNumber; //Kambario Numeris
		public string RoomName; //Kambario pavadinimas
		public string RoomId;
		/// <summary>
		/// Holds the element's own level name. When the element has none, the host's level name is
		/// used; for assembly instances it is the level of a member in the naming category.
		/// </summary>
		public string Level; //lygis kuriame yra sienos viengiai ir kita
		public string SpaceNumber; //erdves numeris
		public string SpaceName; //erdves pavadinimas
		public string ZoneName;
		public string Phase; //Statybos faze
		public string Category; //Elemento kategorija
		public string Family; //Elemento familija
		public string Type; //Elemento tipas
		public string TypeMark;
		/// <summary>
		/// Set from GetExternalValue. It holds a WallFunction member name, a localized exterior or
		/// interior label for separation lines, or null.
		/// </summary>
		public string Functionality; //Or WallFunction wallFunction;
		/// <summary>
		/// Kept as text of the integer id. On the shared-parameter path in SetHostData it is set
		/// even when no element with that id can be loaded, so HostID can be filled while
		/// HostElement is null.
		/// </summary>
		public string HostID; //hostElement elemento id jei yra
		public string HostMark; //hostElement elemento mark parametro reiksme jei yra
		public string HostTypeMark; //hostElement tipo mark parametro reiksme jei yra
		public string HostComments;
		public string HostTypeKeyNote; //hostElement tipo keynote parametro reiksme jei yra
		public string HostType; //hostElement type variable
		public string HostFamily; //hostElement family variable
		public string HostCategory; //hostElement kategorija
		public string HostTypeDescription;
		public string HostTypeFireRating;
		public string HostTypeAssemblyCode;
		public string HostTypeAssemblyDescription;
		public string HostTypeManufacturer;
		public string AssemblyID;
		public string AssemblyMark;
		public string AssemblyType;
		public string AssemblyFamily;
		public string AssemblyCategory;
		public string GroupID;
		public string GroupName;
		/// <summary>
		/// The name of the system type element reached through the duct, piping or cable tray
		/// service parameters. Only ElementId values are resolved; a value of any other kind leaves
		/// this field unset.
		/// </summary>
		public string SystemType; //MEP sistemos tipas
		public string SystemName; //MEP system pavadinimas
		public string Mark;
		public string BID_Phase;
		public string BID_Keynote;

		#endregion Public Fields

		#region Properties for InterfaceFilter

		/// <summary>
		/// Joins the two fields with a bare colon, for example Family "F" and Type "T" give "F:T",
		/// while Family_And_Type gives "F : T". Null parts turn into empty text in the
		/// concatenation.
		/// </summary>
		public string FamilyAndType => (Family + ":" + Type);

		#endregion Properties for InterfaceFilter

		#region Properties

		public string Family_And_Type => (Family + " : " + Type);

		/// <summary>
		/// A compound key of four fields joined by colons. Unset fields become empty, so an
		/// instance with no Category and no Document gives "F:T::".
		/// </summary>
		public string FamilyAndTypeAndCategoryAndDocument => (Family + ":" + Type + ":" + Category + ":" + Document);

		/// <summary>
		/// Parametrai, kad suzinoti ar reikes issaugoti pakeitimus
		/// </summary>

		#region ReadOnly

		public bool ReadOnly
		{
			// ConvertElementsToElementInfoCSList sets this flag when the element comes from a
			// model linked into the current document. Nothing else in this class reads it.
			get => readOnly;
			set => readOnly = value;
		}

		#endregion ReadOnly

		/// <summary>
		/// Filled by Init, InitializeArchitecturalFields and SetRoom. SetSpaceByRoom reads this
		/// room's location point and expects it to be non-null when it is called.
		/// </summary>
		public Room Room
		{
			get => _room;
			set => _room = value;
		}

		public Floor Floor
		{
			get => _floor;
			set => _floor = value;
		}

		/// <summary>
		/// The space can come from several sources: the element itself when it is a Space, a family
		/// instance's Space property, a point probe for areas, the GetSpace search, or a probe at
		/// the room's location point. The last source to succeed wins.
		/// </summary>
		public Autodesk.Revit.DB.Mechanical.Space Space
		{
			get => _space;
			set => _space = value;
		}

		/// <summary>
		/// Pagrindinio elemento nuosaka, kadangi i
		/// </summary>
		public Element Element => _Element;
		/// <summary>
		/// The setter is protected, so outside code only sees the level object captured while the
		/// level name was looked up.
		/// </summary>
		public Level LevelObject { get => _levelObject; protected set => _levelObject = value; }
		public Document ElementDocument => elementDocument;

		public Element HostElement
		{
			get => _HostElement;
			set => _HostElement = value;
		}

		/// <summary>
		/// Returns the element's UniqueId and its document title joined by an underscore. It
		/// returns an empty string when there is no element or when reading either value throws.
		/// </summary>
		public string UniqueIdAndDocumentName
		{
			get
			{
				try
				{
					if (Element != null)
						return Element.UniqueId + "_" + Element.Document?.Title;
				}
				catch { }

				return "";
			}
		}

		/// <summary>
		/// Starts as ConnectorProfileType.Invalid and keeps that value until a caller assigns it.
		/// </summary>
		public ConnectorProfileType connectorProfileType = ConnectorProfileType.Invalid;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Leaves every field at its default, including a null Element. Instance methods that read
		/// _Element cannot be used until Init or InitalizeFieldsByGroups sets it.
		/// </summary>
		public ElementInfoCS()
		{
		}

		/// <summary>
		/// Jeigu liptu vieta reiktu rukti informacija apie inspect
		/// </summary>
		/// <param name="element"></param>
		public ElementInfoCS(Element element)
		{
			// Stores only the element and its document and reads no field from it. Callers fill
			// data later through the Initialize* or Set* methods; a null element leaves both
			// references null.
			if (element != null)
			{
				_Element = element;
				elementDocument = element.Document;
			}
		}

		/// <summary>
		/// Delegates to Init. linkedDocuments is passed to the room lookup, while
		/// linkedDocumentsInformation is passed to the space lookup for linked models.
		/// </summary>
		public ElementInfoCS(Element element, List<Document> linkedDocuments, bool initFull,
			List<DocumentInfo> linkedDocumentsInformation = null, bool skipIfPhaseNull = false)
		{
			Init(element, linkedDocuments, initFull, linkedDocumentsInformation, skipIfPhaseNull);
		}

		/// <summary>
		/// A shortcut with no linked documents. Passing initFull false only stores the element; Id
		/// and every text field stay at their defaults.
		/// </summary>
		public ElementInfoCS(Element element, bool initFull) : this(element, null, initFull, null)
		{
		}

		/// <summary>
		/// Same as the two-argument form, but skipIfPhaseNull is passed on to the family, space,
		/// room and level lookups.
		/// </summary>
		public ElementInfoCS(Element element, bool initFull, bool skipIfPhaseNull) : this(element, null, initFull, null, skipIfPhaseNull)
		{
		}

		#endregion Constructors

		#region Private Subs

		/// <summary>
		/// Uzpildo visus laukus pagal elementa
		/// </summary>
		public void Init(Element element, List<Document> linkedDocuments, bool initFull,
			List<DocumentInfo> linkedDocumentsInformation = null, bool skipIfPhaseNull = false)
		{
			// A null element leaves the instance untouched, including any element it already held.
			if (element == null)
				return;

			// The element is stored before the initFull check, so a light instance still exposes
			// Element and can be filled later through the Set* methods.
			_Element = element;
			if (!initFull)
				return;

			Parameter tempParam = null;
			Id = element.Id.IntegerValue;
			// The unsaved-document case gives an empty Document here, and FullId then ends in a
			// bare hyphen.
			Document = Path.GetFileName(element.Document.PathName);
			SetFullId();
			// The phase is read once and reused below for the point-based space search on areas. A
			// null phase leaves the Phase text unset.
			Phase phase = PhaseUtils.GetPhase(element);
			if (phase != null)
				Phase = phase.Name;
			if (element.Category != null)
				Category = element.Category.Name;
			// A Space element counts as its own space. The GetSpace fallback further down is then
			// skipped, because tempSpace is already set.
			Autodesk.Revit.DB.Mechanical.Space tempSpace = null;
			if (element is Autodesk.Revit.DB.Mechanical.Space)
				tempSpace = element as Autodesk.Revit.DB.Mechanical.Space;

			// tempSpace goes in by reference, so GetFamilyAndTypeInfo can replace or fill the
			// space candidate before the area probe and the fallback search run.
			ElementInfoUtils.GetFamilyAndTypeInfo(element, ref Family, ref Type, ref FamilyTypeName, ref tempSpace, skipIfPhaseNull);
			TypeMark = ElementInfoUtils.GetTypeMarkInfo(element);
			// For an Area with a point location, the space at that point is looked up, within the
			// element's phase when it has one. The result replaces any candidate found so far,
			// even with null.
			if ((element is Area) && element.Location is Autodesk.Revit.DB.LocationPoint)
			{
				if (phase != null)
					tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point, phase);
				else
					tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point);
			}

			// Last-resort space search through GetSpace with the linked document information.
			// Exceptions are swallowed, so a failed search simply leaves the space fields empty.
			if (tempSpace == null)
			{
				try
				{
					tempSpace = GetSpace(element, linkedDocumentsInformation, skipIfPhaseNull);
				}
				catch
				{ }
			}

			// SpaceNumber comes from the Number property, and the name and zone come from the
			// space's ROOM_NAME and ROOM_ZONE_NAME parameters.
			if (tempSpace != null)
			{
				SpaceNumber = tempSpace.Number;
				tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_NAME);
				if (tempParam != null)
					SpaceName = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_ZONE_NAME);
				if (tempParam != null)
					ZoneName = tempParam.AsString();
			}
			else if (element is Autodesk.Revit.DB.Mechanical.Zone)
			{
				// A Zone element with no space found uses its own name as the zone name.
				ZoneName = element.Name;
			}

			// Reading Room below returns this field, so this assignment must come before the
			// space-to-room fallback.
			_room = GetRoom(element, linkedDocuments, skipIfPhaseNull);
			// When no room was found but a space was, the space's own Room is used. If the space
			// has no room, only its associated room number and name parameters are copied, which
			// leaves Room null and RoomId empty.
			if (Room == null && tempSpace != null)
			{
				if (tempSpace.Room != null)
				{
					_room = tempSpace.Room;
				}
				else
				{
					var roomNumberParameter = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.SPACE_ASSOC_ROOM_NUMBER);
					if (roomNumberParameter != null)
						RoomNumber = roomNumberParameter.AsString();
					var roomNameParameter = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.SPACE_ASSOC_ROOM_NAME);
					if (roomNameParameter != null)
						RoomName = roomNameParameter.AsString();
				}
			}
			// The room's parameters overwrite any room number and name that were copied from the
			// space just above.
			if (Room != null)
			{
				RoomId = Room.Id.IntegerValue.ToString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_DEPARTMENT);
				if (tempParam != null)
					Department = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NAME);
				if (tempParam != null)
					RoomName = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NUMBER);
				if (tempParam != null)
					RoomNumber = tempParam.AsString();
			}

			// SetHostData runs before the level lookup because the host's level is the fallback
			// when the element has no level of its own.
			SetHostData();
			// The by-reference argument captures the Level object into _levelObject. The two flags
			// are passed as skipIfPhaseNull and false.
			Level = LevelUtils.GetLevelName(_Element, ref _levelObject, skipIfPhaseNull, false);
			//Getting host constraint level
			if (Level == null)
			{
				// The host's level is used only when the element's own lookup returned null. An
				// empty string counts as found and does not trigger the fallback.
				if (HostElement != null)
				{
					Level = LevelUtils.GetLevelName(HostElement);
				}
			}
			// Each run adds the category again, so this must happen once per fill; SetFamilyType
			// repeats the same step. For example, Category "Walls" with "Basic:200" gives "Walls :
			// Basic:200".
			if (string.IsNullOrEmpty(FamilyTypeName))
				FamilyTypeName = Category;
			else
				FamilyTypeName = Category + " : " + FamilyTypeName;

			// The functionality is worked out after the host and room data, but GetExternalValue
			// reads only the element, its type, its host and the rooms on either side.
			Functionality = GetExternalValue(element);

			// The BID values are looked up by parameter name. A missing parameter leaves the field
			// unchanged, and Convert.ToString turns numbers or other values into text.
			var bidPhaseValue = ParameterUtilsAc.GetParameterValue(_Element, "BID_Phase");
			if (bidPhaseValue != null)
				BID_Phase = Convert.ToString(bidPhaseValue);
			var bidKeynoteValue = ParameterUtilsAc.GetParameterValue(_Element, "BID_Keynote");
			if (bidKeynoteValue != null)
				BID_Keynote = Convert.ToString(bidKeynoteValue);
			// The instance Mark is read from ALL_MODEL_MARK; a null value leaves Mark unchanged.
			var markValue = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.ALL_MODEL_MARK);
			if (markValue != null)
				Mark = Convert.ToString(markValue);

			// Fills SystemName, and fills SystemType from the first system-type parameter that has
			// a value.
			SetMepSystemNameAndType();

			// These lines re-read the host mark, type mark, keynote and comments, overwriting what
			// SetHostData stored whenever the new value is non-null. The type fields are then
			// replaced outright by SetSomeHostFields with false.
			if (HostElement != null)
			{
				var value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_MARK);
				if (value != null)
					HostMark = Convert.ToString(value);
				Element hostType = ElementInfoUtils.GetObjectTypeAsElement(HostElement);
				if (hostType != null)
				{
					// With setOnlyIfEmpty false, all five type fields are replaced with this host
					// type's values, even when SetHostData had already filled them.
					SetSomeHostFields(hostType, false);
					value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
					if (value != null)
						HostTypeMark = Convert.ToString(value);
					value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.KEYNOTE_PARAM);
					if (value != null)
						HostTypeKeyNote = Convert.ToString(value);

					try
					{
						value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
						if (value != null)
							HostComments = Convert.ToString(value);
					}
					catch
					{ }
				}
			}

			// The chosen space is stored only after the space and room steps, so Space stays
			// unchanged when no candidate was found.
			if (tempSpace != null)
			{
				_space = tempSpace;
			}
			// With no space found, one is probed at the room's location point, which also fills
			// SpaceName and SpaceNumber.
			if (tempSpace == null && Room != null)
			{
				SetSpaceByRoom();
			}
			// For windows with a room, the space is derived again from the room, replacing a space
			// found by the other lookups when the probe succeeds.
			if (Room != null)
			{
				if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					SetSpaceByRoom();
				}
			}

			// For an assembly instance, Level is replaced by the level of each member whose
			// category matches the naming category. With several such members the last one read
			// wins.
			if (element is AssemblyInstance)
			{
				AssemblyInstance assemblyInstance = element as AssemblyInstance;
				ICollection<ElementId> memberIds = new List<ElementId>();
				memberIds = assemblyInstance.GetMemberIds();
				ElementId aNamingCategoryId = assemblyInstance.NamingCategoryId;
				// The naming category id is cast to BuiltInCategory to index the document's
				// category table, so it must be a built-in category id.
				Category aNamingCategory = element.Document.Settings.Categories[(BuiltInCategory)aNamingCategoryId.IntegerValue];
				foreach (ElementId item in memberIds)
				{
					Element memberElement = CollectorUtils.GetElement(element.Document, item);
					if (memberElement != null)
					{
						if (memberElement.Category != null)
						{
							if (memberElement.Category.Id.IntegerValue == aNamingCategory.Id.IntegerValue)
							{
								ElementInfoCS namingElementInfo = new ElementInfoCS(memberElement, false);
								Level = LevelUtils.GetLevelName(memberElement);
							}
						}
					}
				}
			}

			// Assembly fields are filled for every element whose assembly name parameter exists,
			// not just for assembly instances.
			InitializeAssemblyFields();

			// Group id and name are set only when the element belongs to a valid group, and lookup
			// failures are ignored.
			try
			{
				if (GroupUtils.GetGroupID(element) != ElementId.InvalidElementId)
				{
					Group group = GroupUtils.GetGroup(element);
					if (group != null && group.Id != ElementId.InvalidElementId)
					{
						GroupID = group.Id.ToString();
						GroupName = group.Name;
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Uzpildo laukus pagal nurodytas grupes
		/// </summary>
		public void InitalizeFieldsByGroups(Element element, List<Document> linkedDocuments, bool initFull,
			BelveTra.Global.ElementFieldGroups agregatedFieldGroup)
		{
			// A null element leaves the instance untouched. Otherwise the element and Id are set
			// first, so Id is filled even when no group flag matches.
			if (element == null)
				return;

			_Element = element;
			Id = element.Id.IntegerValue;
			Parameter tempParam = null;

			// Each test requires every bit of the group flag to be present. Common | Host, for
			// example, runs the common and host initializers and skips the rest. The order is
			// fixed, so the Host step skips its work when Common already found a host while
			// resolving the level.
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Common) == (BelveTra.Global.ElementFieldGroups.Common))
			{
				InitalizeCommonFields();
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Mechanical) == (BelveTra.Global.ElementFieldGroups.Mechanical))
			{
				InitializeMechanicalFields();
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Architectural) == (BelveTra.Global.ElementFieldGroups.Architectural))
			{
				InitializeArchitecturalFields(linkedDocuments);
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.BID) == (BelveTra.Global.ElementFieldGroups.BID))
			{
				InitializeBIDFields();
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Host) == (BelveTra.Global.ElementFieldGroups.Host))
			{
				InitializeHostFields();
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Assembly) == (BelveTra.Global.ElementFieldGroups.Assembly))
			{
				InitializeAssemblyFields();
			}

			// The same assembly-level step as in Init, run whatever groups were requested.
			if (element is AssemblyInstance)
			{
				AssemblyInstance assemblyInstance = element as AssemblyInstance;
				ICollection<ElementId> memberIds = new List<ElementId>();
				//Surenkame visus iterpimus
				memberIds = assemblyInstance.GetMemberIds();
				ElementId aNamingCategoryId = assemblyInstance.NamingCategoryId;
				Category aNamingCategory = element.Document.Settings.Categories[(BuiltInCategory)aNamingCategoryId.IntegerValue];
				foreach (ElementId item in memberIds)
				{
					Element memberElement = CollectorUtils.GetElement(element.Document, item);
					if (memberElement != null)
					{
						if (memberElement.Category != null)
						{
							if (memberElement.Category.Id.IntegerValue == aNamingCategory.Id.IntegerValue)
							{
								ElementInfoCS namingElementInfo = new ElementInfoCS(memberElement, false);
								Level = LevelUtils.GetLevelName(memberElement);
							}
						}
					}
				}
			}
		}

		private void InitializeHostChild()
		{
			// Non-host elements leave childs unchanged. For hosts, FindInserts is called with all
			// four inclusion flags set, and one Child record is added per insert that can be
			// loaded.
			if (_Element is HostObject)
			{
				childs = new List<Child>();
				var hostObject = _Element as HostObject;
				IList<ElementId> insertIds = new List<ElementId>();
				insertIds = hostObject.FindInserts(true, true, true, true);
				foreach (ElementId insertid in insertIds)
				{
					Element insert = CollectorUtils.GetElement(hostObject.Document, insertid);
					if (insert != null)
					{
						SetChildData(insert);
					}
				}
			}
		}

        /// <summary>
        /// Gets host children in element info format. This function exists for future use refactoring
        /// </summary>
        public List<ElementInfoCS> GetInsertsAsElementInfo()
        {
            // Each insert gets a full ElementInfoCS, so this costs one complete Init per insert. A
            // non-host element gives an empty list.
            List<ElementInfoCS> list = new List<ElementInfoCS>();
            if (_Element is HostObject)
            {
                var hostObject = _Element as HostObject;
                IList<ElementId> insertIds = new List<ElementId>();
                insertIds = hostObject.FindInserts(true, true, true, true);
                foreach (ElementId insertid in insertIds)
                {
                    Element insert = CollectorUtils.GetElement(hostObject.Document, insertid);
                    if (insert != null)
                    {
                        ElementInfoCS ei = new ElementInfoCS(insert, true);
                        list.Add(ei);
                    }
                }
            }
            return list;
        }

        public List<Element> GetInserts()
        {
            // Gives the same inserts as GetInsertsAsElementInfo but as raw elements without any
            // Init work. Ids that do not resolve are dropped.
            List<Element> list = new List<Element>();
            if (_Element is HostObject)
            {
                var hostObject = _Element as HostObject;
                IList<ElementId> insertIds = new List<ElementId>();
                insertIds = hostObject.FindInserts(true, true, true, true);
                foreach (ElementId insertid in insertIds)
                {
                    Element insert = CollectorUtils.GetElement(hostObject.Document, insertid);
                    if (insert != null)
                    {
                        list.Add(insert);
                    }
                }
            }
            return list;
        }

		private void SetChildData(Element child)
		{
			// The category name is set only when the child has a category; otherwise ChildCategory
			// keeps its default.
			Child C = new Child();
			if (child.Category != null)
				C.ChildCategory = child.Category.Name;
			C.ChildID = child.Id.IntegerValue;
			string type_name = string.Empty;
			Autodesk.Revit.DB.Mechanical.Space tempspace = null;
            // The family and type text is written straight into the Child's fields by reference.
            // The combined name and the space output are discarded.
            ElementInfoUtils.GetFamilyAndTypeInfo(child, ref C.ChildFamily, ref C.ChildType, ref type_name, ref tempspace, false);
			object o = ParameterUtilsAc.GetParameterValue(child, BuiltInParameter.ALL_MODEL_MARK);
			if (o != null)
				C.ChildMark = Convert.ToString(o);
			childs.Add(C);
		}

		/// <summary>
		/// Sukuria paimtu elementu saraso sarasa IElementInfo
		/// </summary>
		/// <param name="linkedDocuments"></param>
		public void InitializeGroups(List<Document> linkedDocuments, BelveTra.Global.ElementFieldGroups agregatedFieldGroup)
		{
			// Uses the same group dispatch as InitalizeFieldsByGroups, but on the element already
			// held and without the assembly group or the assembly-level step.
			Parameter tempParam = null;

			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Common) == (BelveTra.Global.ElementFieldGroups.Common))
			{
				InitalizeCommonFields();
			}

            if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Mechanical) == (BelveTra.Global.ElementFieldGroups.Mechanical))
            {
                InitializeMechanicalFields();
            }
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Architectural) == (BelveTra.Global.ElementFieldGroups.Architectural))
			{
				InitializeArchitecturalFields(linkedDocuments);
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.BID) == (BelveTra.Global.ElementFieldGroups.BID))
			{
                InitializeBIDFields();
			}
			if ((agregatedFieldGroup & BelveTra.Global.ElementFieldGroups.Host) == (BelveTra.Global.ElementFieldGroups.Host))
			{
				InitializeHostFields();
			}
		}

        /// <summary>
        /// Reads the same two named parameters as Init. Missing parameters leave the fields as they
        /// were.
        /// </summary>
        public void InitializeBIDFields()
        {
            var value = ParameterUtilsAc.GetParameterValue(_Element, "BID_Phase");
            if (value != null)
                BID_Phase = Convert.ToString(value);
            var keynoteValue = ParameterUtilsAc.GetParameterValue(_Element, "BID_Keynote");
            if (keynoteValue != null)
                BID_Keynote = Convert.ToString(keynoteValue);
        }

        /// <summary>
        /// Functionality is the only field set here, taken from GetExternalValue for the held
        /// element.
        /// </summary>
        public void InitializeEnergyFields()
        {
            Element element = _Element;
            Functionality = GetExternalValue(element);
        }

        public void InitializeArchitecturalFields(List<Document> linkedDocuments)
        {
			// The room is looked up first, with no phase skipping. The space candidates follow in
			// a fixed order, and later ones override earlier ones, so an Area's point probe beats
			// a family instance space.
			Element element = _Element;
            Parameter tempParam = null;
			_room = GetRoom(element, linkedDocuments, false);
			Autodesk.Revit.DB.Mechanical.Space tempSpace = null;

            if (element is Autodesk.Revit.DB.Mechanical.Space)
			{
				tempSpace = element as Autodesk.Revit.DB.Mechanical.Space;
			}
			// Reading FamilyInstance.Space is guarded, so a failure keeps the previous candidate.
			if (element is FamilyInstance)
			{
				FamilyInstance fi = (FamilyInstance)element;
				try
				{
					if (fi.Space != null)
					{
						tempSpace = fi.Space;
					}
				}
				catch (Exception)
				{
				}
			}
			// Same phase-aware point probe as Init. The result replaces the candidate even when it
			// is null.
			if ((element is Area) && element.Location is Autodesk.Revit.DB.LocationPoint)
			{
				Phase phase = PhaseUtils.GetPhase(element);
				if (phase != null)
					tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point, phase);
				else
                    tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point);
			}
			// This fallback runs before the GetSpace search below, so a space found only by that
			// search cannot supply room data in this method.
			if (Room == null && tempSpace != null)
			{
				if (tempSpace.Room != null)
				{
					_room = tempSpace.Room;
				}
				else
				{
					var roomNumberParameter = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.SPACE_ASSOC_ROOM_NUMBER);
					if (roomNumberParameter != null)
						RoomNumber = roomNumberParameter.AsString();
					var roomNameParameter = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.SPACE_ASSOC_ROOM_NAME);
					if (roomNameParameter != null)
						RoomName = roomNameParameter.AsString();
				}
			}
			if (Room != null)
			{
				RoomId = Room.Id.IntegerValue.ToString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_DEPARTMENT);
				if (tempParam != null)
					Department = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NAME);
				if (tempParam != null)
					RoomName =
						tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NUMBER);
				if (tempParam != null)
					RoomNumber =
						tempParam.AsString();
			}
			// The GetSpace search gets no linked document information here, so only the element's
			// own document is considered.
			try
			{
				if (tempSpace == null)
				{
					tempSpace = GetSpace(element, null, false);
				}
			}
			catch
			{
			}
			if (tempSpace != null)
			{
				_space = tempSpace;
			}
			// Windows with a room get their space from the room's location point, replacing a
			// space found above when the probe succeeds.
			if (Room != null)
			{
				if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					SetSpaceByRoom();
				}
			}
			if ((tempSpace == null && Room != null))
			{
				SetSpaceByRoom();
			}
		}

        public void InitializeMechanicalFields()
        {
            // Fills the space, zone and system fields. Unlike SetMepSystemNameAndType, it reads
            // only the duct system type parameter, so pipes and cable trays keep SystemType unset
            // here.
            Element element = _Element;

            Autodesk.Revit.DB.Mechanical.Space tempSpace = null;
            Parameter tempParam = null;


            if (element is Autodesk.Revit.DB.Mechanical.Space)
            {
                tempSpace = element as Autodesk.Revit.DB.Mechanical.Space;
            }
            //Jei elementas kuris iterptas i kita elementa, tada tikrinsim ar jis neiterptas i tarpa, o ne tik su pozicija
            if ((element is FamilyInstance))
            {
                // Reading FamilyInstance.Space is wrapped in a try so a failure keeps the
                // candidate found earlier.
                FamilyInstance fi = (FamilyInstance)element;
                try
                {
                    if (fi.Space != null)
                    {
                        tempSpace = fi.Space;
                    }
                }
                catch (Exception)
                {
                }
            }

            // For an Area with a point location, the space at that point is probed within the
            // element's phase when there is one. The result replaces earlier candidates.
            if ((element is Area) && element.Location is Autodesk.Revit.DB.LocationPoint)
            {
                Phase phase = PhaseUtils.GetPhase(element);
                if (phase != null)
                    tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point, phase);
                else
                    tempSpace = element.Document.GetSpaceAtPoint(((LocationPoint)element.Location).Point);
            }

            // The fallback search runs only when no candidate was found, and its errors are
            // swallowed.
            try
            {
				if (tempSpace == null)
				{
					tempSpace = GetSpace(element, null, false);
				}
            }
            catch
            {
            }

            if (tempSpace != null)
            {
                _space = tempSpace;
            }

			if (tempSpace != null)
			{
                SpaceNumber = tempSpace.Number;

				tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_NAME);
				if (tempParam != null)
					SpaceName = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_ZONE_NAME);
				if (tempParam != null)
					ZoneName = tempParam.AsString();
			}
			else if (element is Autodesk.Revit.DB.Mechanical.Zone)
			{
				ZoneName = element.Name;
			}

			object value;
            // SystemName is overwritten only when the parameter returns a value.
            value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
            if (value != null)
                SystemName = Convert.ToString(value);
            // Only an ElementId value is resolved, to the name of the element it points to in the
            // element's own document.
            value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
            if (value != null)
            {
                if (value is ElementId)
                {
                    var valueElementId = (value as ElementId);
                    var systemTypeElement = CollectorUtils.GetElement(_Element.Document, valueElementId);
                    if (systemTypeElement != null)
                    {
                        SystemType = systemTypeElement.Name;
                    }
                }
            }
        }

		public void InitializeHostFields()
		{
			// Does nothing when HostElement is already set. Otherwise it runs SetHostData, then
			// re-reads the mark, type mark, keynote and comments, overwriting them when non-null,
			// and fills the five type fields only where they are empty.
			if (HostElement == null)
			{
				SetHostData();
				if (HostElement != null)
				{
					object value;
					value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_MARK); ;
					if (value != null)
						HostMark = Convert.ToString(value);
					// hostType is fetched twice, here and in the try block below; both calls ask
					// for the type of the same host.
					Element hostType = ElementInfoUtils.GetObjectTypeAsElement(HostElement);
					if (hostType != null)
					{
						value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
						if (value != null)
							HostTypeMark = Convert.ToString(value);
						value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.KEYNOTE_PARAM);
						if (value != null)
							HostTypeKeyNote = Convert.ToString(value);

						try
						{
							value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
							if (value != null)
								HostComments = Convert.ToString(value);
						}
						catch
						{
						}
						// Unlike Init, which replaces the type fields, this step passes true, so
						// values SetHostData stored are kept.
						try
						{
							Element hostTypeElement = ElementInfoUtils.GetObjectTypeAsElement(HostElement);
							if (hostTypeElement != null)
								SetSomeHostFields(hostTypeElement, true);
						}
						catch
						{
						}
					}
				}
            }
		}

		public void InitalizeCommonFields()
		{
			// Needs _Element to be set; with a null element the first property read throws to the
			// caller.
			Element element = _Element;

            Id = element.Id.IntegerValue;
			Document = Path.GetFileName(element.Document.PathName);
			SetFullId();
			Phase phase = PhaseUtils.GetPhase(element);
			if (phase != null)
				Phase = phase.Name;
			if (element.Category != null)
				Category = element.Category.Name;
			Autodesk.Revit.DB.Mechanical.Space tempSpace = null;

            // Called without the skip flag, so the default of GetFamilyAndTypeInfo applies. The
            // space output is discarded here.
            ElementInfoUtils.GetFamilyAndTypeInfo(element, ref Family, ref Type, ref FamilyTypeName, ref tempSpace);
			TypeMark = ElementInfoUtils.GetTypeMarkInfo(element);
			// Uses the single-argument overload, so LevelObject is not captured on this path.
			Level = LevelUtils.GetLevelName(_Element);
			//Getting host constraint level
			if (Level == null)
			{
				// SetHostData runs only when no level was found, so host fields are filled here
				// only as a side effect of the level fallback.
				SetHostData();
				if (HostElement != null)
				{
					Level = LevelUtils.GetLevelName(HostElement);
				}
			}
			if (string.IsNullOrEmpty(FamilyTypeName))
				FamilyTypeName = Category;
			else
				FamilyTypeName = Category + " : " + FamilyTypeName;

            var value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.ALL_MODEL_MARK);
            if (value != null)
                Mark = Convert.ToString(value);
        }

        public static DataTable ElementInfoList2DataTable(IEnumerable<ElementInfoCS> elements)
        {
            // The column order is fixed by the Columns.Add calls. Columns without a type are
            // strings; Id is an int column and Element keeps the live Revit object.
            DataTable table = new DataTable("Elements");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name");
            table.Columns.Add("Department");
            table.Columns.Add("RoomNumber");
            table.Columns.Add("RoomName");
            table.Columns.Add("Level");
            table.Columns.Add("SpaceNumber");
            table.Columns.Add("SpaceName");
            table.Columns.Add("Phase");
            table.Columns.Add("Category");
            table.Columns.Add("Family");
            table.Columns.Add("Type");
            table.Columns.Add("ZoneName");
            table.Columns.Add("Functionality");
            table.Columns.Add("Mark");
            table.Columns.Add("SystemType");
            table.Columns.Add("SystemName");
            table.Columns.Add("HostID");
            table.Columns.Add("HostMark");
            table.Columns.Add("HostType");
            table.Columns.Add("HostFamily");
            table.Columns.Add("Document");
            table.Columns.Add("BID_Keynote");
            table.Columns.Add("BID_Phase");
            // A typed Element column stores the element object itself, so the table keeps a
            // reference to it rather than text.
            table.Columns.Add("Element", typeof(Element));

			// Null or empty strings become DBNull, so the columns show blanks instead of empty
			// text.
			foreach (var element in elements)
			{
				DataRow row = table.NewRow();
				// An int's text is never empty, so the Id column gets the number, which is 0 for
				// an instance that was never filled.
				if (string.IsNullOrEmpty(element.Id.ToString()))
					row["Id"] = DBNull.Value;
				else
					row["Id"] = element.Id;

				if (string.IsNullOrEmpty(element.Category))
					row["Category"] = DBNull.Value;
				else
					row["Category"] = element.Category;

				if (string.IsNullOrEmpty(element.Department))
					row["Department"] = DBNull.Value;
				else
					row["Department"] = element.Department;

				if (string.IsNullOrEmpty(element.Family))
					row["Family"] = DBNull.Value;
				else
					row["Family"] = element.Family;

				if (string.IsNullOrEmpty(element.Level))
					row["Level"] = DBNull.Value;
				else
					row["Level"] = element.Level;

				if (string.IsNullOrEmpty(element.FamilyTypeName))
					row["Name"] = DBNull.Value;
				else
					row["Name"] = element.FamilyTypeName;

				if (string.IsNullOrEmpty(element.Phase))
					row["Phase"] = DBNull.Value;
				else
					row["Phase"] = element.Phase;

				if (string.IsNullOrEmpty(element.RoomName))
					row["RoomName"] = DBNull.Value;
				else
					row["RoomName"] = element.RoomName;

				if (string.IsNullOrEmpty(element.RoomNumber))
					row["RoomNumber"] = DBNull.Value;
				else
					row["RoomNumber"] = element.RoomNumber;

				if (string.IsNullOrEmpty(element.SpaceName))
					row["SpaceName"] = DBNull.Value;
				else
					row["SpaceName"] = element.SpaceName;

				if (string.IsNullOrEmpty(element.SpaceNumber))
					row["SpaceNumber"] = DBNull.Value;
				else
					row["SpaceNumber"] = element.SpaceNumber;

				if (string.IsNullOrEmpty(element.Type))
					row["Type"] = DBNull.Value;
				else
					row["Type"] = element.Type;

				if (string.IsNullOrEmpty(element.ZoneName))
					row["ZoneName"] = DBNull.Value;
				else
					row["ZoneName"] = element.ZoneName;

				if (string.IsNullOrEmpty(element.Functionality))
					row["Functionality"] = DBNull.Value;
				else
					row["Functionality"] = element.Functionality;

				if (string.IsNullOrEmpty(element.Mark))
					row["Mark"] = DBNull.Value;
				else
					row["Mark"] = element.Mark;

				if (string.IsNullOrEmpty(element.SystemType))
					row["SystemType"] = DBNull.Value;
				else
					row["SystemType"] = element.SystemType;

				if (string.IsNullOrEmpty(element.SystemName))
					row["SystemName"] = DBNull.Value;
				else
					row["SystemName"] = element.SystemName;

				if (string.IsNullOrEmpty(element.HostID))
					row["HostID"] = DBNull.Value;
				else
					row["HostID"] = element.HostID;

				if (string.IsNullOrEmpty(element.HostMark))
					row["HostMark"] = DBNull.Value;
				else
					row["HostMark"] = element.HostMark;

				if (string.IsNullOrEmpty(element.HostType))
					row["HostType"] = DBNull.Value;
				else
					row["HostType"] = element.HostType;

				if (string.IsNullOrEmpty(element.HostFamily))
					row["HostFamily"] = DBNull.Value;
				else
					row["HostFamily"] = element.HostFamily;

				if (string.IsNullOrEmpty(element.Document))
					row["Document"] = DBNull.Value;
				else
					row["Document"] = element.Document;

				if (string.IsNullOrEmpty(element.BID_Keynote))
					row["BID_Keynote"] = DBNull.Value;
				else
					row["BID_Keynote"] = element.BID_Keynote;

				if (string.IsNullOrEmpty(element.BID_Phase))
					row["BID_Phase"] = DBNull.Value;
				else
					row["BID_Phase"] = element.BID_Phase;

				// Stores the wrapped element, or null for an instance built with the parameterless
				// constructor.
				row["Element"] = element.Element;
				table.Rows.Add(row);
			}
			return table;
		}

		#endregion Private Subs

		#region Methods

		public static ElementInfoCS GetHostData(Element element)
		{
			// Builds a light instance and runs only SetHostData. It returns null if construction
			// throws; SetHostData swallows its own errors, so a failed host search still returns
			// an instance with empty host fields.
			try
			{
				ElementInfoCS ei = new ElementInfoCS(element, false);
				ei.SetHostData();
				return ei;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Element GetHostElement(Element element)
		{
			// Returns the host found by SetHostData or null. Any exception also gives null.
			try
			{
				ElementInfoCS ei = new ElementInfoCS(element, false);
				ei.SetHostData();
				if (ei != null)
				{
					if (ei.HostElement != null)
						return ei.HostElement;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		public static List<Element> GetHostedElements(Element hostElement, bool excludeModelLines = false)
		{
			// The result list collects every hosted element found, not just rebar, and is passed
			// by reference to the subcomponent helper.
			var rebars = new List<Element>();
			try
			{
				// The model bounding box, taken with a null view, limits the candidates to
				// elements whose boxes intersect the host's.
				Outline outline = BoundingBoxUtils.GetOutline(hostElement.get_BoundingBox(null));
				if (outline == null)
				{
					// This exit returns null while the others return a list, which is why the
					// recursive calls below use ?? to turn null into an empty list.
					return null;
				}
				BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);
				FilteredElementCollector collector =
					new FilteredElementCollector(hostElement.Document);
				collector.WhereElementIsNotElementType();
				collector.WherePasses(filter);
				foreach (Element element in collector)
				{
					// With excludeModelLines set, model curves are skipped before any host test.
					if (excludeModelLines && (element is ModelCurve))
						continue;

					// Rebar is matched through GetHostId. Its lowest-level subcomponents are
					// appended straight into the result list through the by-reference call.
					if (element is Rebar)
					{
						Rebar rebar = element as Rebar;
						if (rebar.GetHostId() == hostElement.Id)
						{
							SubComponentsUtils.GetAllLowestLevelSubcomonents(rebar, ref rebars, true);
						}
					}
					else if (element is FamilyInstance)
					{
						FamilyInstance fi = element as FamilyInstance;
						// A family instance hosted by this element contributes its lowest-level
						// subcomponents, and then, through recursion, whatever is hosted by each
						// of those.
						if (fi.Host != null && fi.Host.Id == hostElement.Id)
						{
							var lowSubcomponents = new List<Element>();
							SubComponentsUtils.GetAllLowestLevelSubcomonents(fi, ref lowSubcomponents, true);
							rebars.AddRange(lowSubcomponents);
							lowSubcomponents.ForEach(x =>
							{
								rebars.AddRange(GetHostedElements(x) ?? new List<Element>());
							});
						}
					}
					else if (element != null)
					{
						// Other elements are matched through GetHostElement, which builds a
						// temporary ElementInfoCS and runs SetHostData for every candidate in the
						// box, making this the costly branch.
						Element host = GetHostElement(element);
						if (host != null)
						{
							if (host.Id == hostElement.Id)
							{
								// Openings hosted by this element are left out of the result.
								if (!(element is Opening))
								{
									var lowSubcomponents = new List<Element>();
									SubComponentsUtils.GetAllLowestLevelSubcomonents(element, ref lowSubcomponents, true);
									rebars.AddRange(lowSubcomponents);
									lowSubcomponents.ForEach(x =>
									{
										rebars.AddRange(GetHostedElements(x) ?? new List<Element>());
									});
								}
							}
						}
					}
				}
			}
			catch
			{ }
			
			return rebars;
		}

		public static List<ElementInfoCS> GetElementsSelectedAsElementInfoCS(UIDocument uiDocument, BuiltInCategory category)
		{
			// Returns null, not an empty list, when nothing of the category is selected or an
			// error occurs. Each selected element gets a full Init.
			try
			{
				var result = new List<ElementInfoCS>();
				IList<Element> selectedElements = SelectionUtils.GetElementsSelected(uiDocument, category);	
				// A null or empty selection falls through to the final null return.
				if(selectedElements!=null && selectedElements.Count>0)
				{
					foreach (Element element in selectedElements)
					{
						ElementInfoCS ei = new ElementInfoCS(element, true);
						result.Add(ei);
					}
					return result;
				}
			}
			catch (Exception)
			{ }
			return null;
		}

		public static void SetSpace(ref Autodesk.Revit.DB.Mechanical.Space space, Element element,
            XYZ point, Autodesk.Revit.DB.Document document = null)
		{
			// The result is written through the ref argument. Exceptions are swallowed, so space
			// can keep whatever value the last successful call left.
			try
			{
				if (document != null)
				{
					// In the document branch the point is raised 0.001 in internal units (feet);
					// for example Z 10.0 becomes 10.001. The raised point is kept for the element
					// branch below.
					point = new XYZ(point.X, point.Y, point.Z + 0.001);
					space = document.GetSpaceAtPoint(point);
					if (space != null) return;
				}
				// When the document search found nothing and no element is given, space stays null
				// from that search.
				if (element == null) return;
				// With a phase, the point is tried in that phase and then without a phase. Without
				// a phase, only a raised point is tried.
				Autodesk.Revit.DB.Phase phase = PhaseUtils.GetPhase(element);
				if (phase != null)
				{
					space = element.Document.GetSpaceAtPoint(point, phase);
					if (space == null)
						space = element.Document.GetSpaceAtPoint(point);
				}
				else
				{
					point = new XYZ(point.X, point.Y, point.Z + 0.001);
					space = element.Document.GetSpaceAtPoint(point);
				}
			}
			catch (Exception)
			{ }
		}

		private static void SetSpaceByVector(ref Autodesk.Revit.DB.Mechanical.Space space, Element element,
			List<DocumentInfo> linkedDocuments = null)
		{
			// The probe distance is in Revit internal units (feet). For a location at (0,0,0)
			// facing (1,0,0), the probes are (2,0,0) and (-2,0,0).
			double distanceFromPoint = 2.0;
			FamilyInstance fi = element as FamilyInstance;
			if (fi != null)
			{
				// An instance without a point location leaves space unchanged.
				XYZ locationPoint = LocationUtils.GetLocationPointPoint(element);
				if (locationPoint == null)
					return;
				Document insertDocument = null;
				// When the instance's document is among the linked documents, its point is moved
				// by the link transform and the search runs in the document that holds the link
				// instance.
				DocumentInfo di = DocumentInfo.GetLinkedDocument(linkedDocuments, fi.Document);
				// For an element from a linked model, its point is moved into host coordinates and
				// the host document is searched. element is cleared so that SetSpace uses only
				// the document branch and never the linked element's own document.
				if (di != null)
				{
					var linkTransform = di.LinkDocInst.GetTransform();
					locationPoint = linkTransform.OfPoint(locationPoint);
					insertDocument = di.LinkDocInst.Document;
					element = null;
				}
				Autodesk.Revit.DB.Mechanical.Space facingSpace=null;
				Autodesk.Revit.DB.Mechanical.Space backSpace=null;
				// FacingOrientation is used in the model's coordinates. For a linked instance,
				// only the location point goes through the link transform, not this direction.
				XYZ facingDirection = fi.FacingOrientation;
				XYZ facingPoint = locationPoint + facingDirection * distanceFromPoint;
				SetSpace(ref facingSpace, element, facingPoint, insertDocument);
				XYZ backPoint = locationPoint + facingDirection * -1.0 * distanceFromPoint;
				SetSpace(ref backSpace, element, backPoint, insertDocument);
				// If only one side has a space, that space is used. If both do, windows take the
				// back space and other instances the front one. If neither does, space is left as
				// it was.
				if (backSpace == null && facingSpace != null)
					space = facingSpace;
				else if (facingSpace == null && backSpace != null)
					space = backSpace;
				else if (facingSpace != null && backSpace != null)
				{
					if (fi != null)
					{
						// fi.Category can be null, in which case the front space is chosen.
						if (fi.Category != null && fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
						{
							space = backSpace;
							return;
						}
					}
					space = facingSpace;
				}
				else
				{
					//mes nesusiraste.............
				}
			}
		}

		/// <summary>
		/// Grazina pagrindini spatial elementa (Room arba Space)
		/// </summary>
		/// <param name="ei"></param>
		/// <param name="roomFirst"></param>
		/// <returns></returns>
		public static SpatialElement GetSpatialElement(ElementInfoCS ei, bool roomFirst = true)
		{
			try
			{
				// With roomFirst, a room wins. Otherwise the space wins and the room is the
				// fallback; the result is null when neither is set.
				if (roomFirst && ei.Room != null)
				{
					return ei.Room;
				}
				else if (ei.Space != null)
				{
					return ei.Space;
				}
				else if (ei.Room != null)
				{
					return ei.Room;
				}
			}
			catch (Exception)
			{ }
			return null;
		}

		/// <summary>
		/// Grazina pagrindini spatial elementa (Room arba Space)
		/// </summary>
		/// <param name="ei"></param>
		/// <param name="roomFirst"></param>
		/// <returns></returns>
		public static SpatialElement GetSpatialElement(ElementInfoCS ei,
			Room room, Autodesk.Revit.DB.Mechanical.Space space, bool roomFirst)
		{
			// Follows the same order as the overload above, but on the room and space passed in.
			// When neither is set the room argument, which is null, is returned.
			try
			{
				if (roomFirst && room != null)
				{
					return room;
				}
				else if (space != null)
				{
					return space;
				}
				else
				{
					// Reached when roomFirst is false with no space, or when both are null, so
					// this can return null.
					return room;
				}
			}
			catch (Exception)
			{ }
			return null;
		}

		/// <summary>
		/// Grazina pagrindini spatial elementa (Room arba Space)
		/// </summary>
		/// <param name="element"></param>
		/// <param name="roomFirst"></param>
		/// <returns></returns>
		public static SpatialElement GetSpatialElement(Element element, bool roomFirst)
		{
			// Builds a light instance and fills Space and Room directly from the two lookups, then
			// applies the same order. Both lookups run even when the first would be enough.
			ElementInfoCS ei = new ElementInfoCS(element, false);
			ei.Space = ElementInfoCS.GetSpace(element, null, false);
			ei.Room = ElementUtils.SpatialElementUtils.GetRoom(element);
			return ElementInfoCS.GetSpatialElement(ei, roomFirst);
		}

		public static List<string> GetCategories(List<ElementInfoCS> list)
        {
            // A null list throws inside the try and gives null.
            try
            {
                var categories = new List<string>();
                foreach (ElementInfoCS ei in list)
                {
                    // List.Contains keeps the names in first-seen order without repeats. A null
                    // category counts as a value and appears once.
                    if (!categories.Contains(ei.Category))
                    {
                        categories.Add(ei.Category);
                    }
                }
                return categories;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the value of a field or a parameter as a string
        /// </summary>
        /// <returns></returns>
        public static string GetValueString(ElementInfoCS elementInfo, string parameterName)
        {
            // Display names are first mapped to field names. When ElementInfoCS has a public field
            // of that name, its text is returned. Otherwise the instance parameter is read, then
            // the type parameter, and "" comes back when neither exists or anything throws.
            try
            {
                var element = elementInfo.Element;
                var propName = GetPropertyName(parameterName);
                // GetField finds public instance fields only, not properties such as Room. A field
                // holding null makes ToString throw, which the catch turns into "".
                var elementInfoProp = typeof(ElementInfoCS).GetField(propName);
                if (elementInfoProp != null)
                {
                    return elementInfoProp.GetValue(elementInfo).ToString();
                }


                // The element's own parameter is tried before the type's, so an instance value
                // hides a type value of the same name.
                Parameter param = ParameterUtilsAc.GetParameter(element, parameterName);
                if (param == null)
                {
                    element = ElementInfoUtils.GetObjectTypeAsElement(elementInfo.Element);
                    if (element == null)
                    {
                        return "";
                    }
                    param = ParameterUtilsAc.GetParameter(element, parameterName);
                    if (param == null)
                    {
                        return "";
                    }
                }
                // Double values go through To_Parameter_Dut with the parameter and are then
                // formatted with the current culture.
                if (param.StorageType == StorageType.Double)
                {
                    return param.AsDouble().To_Parameter_Dut(param).ToString(); //Convert numeric values to project units
                }
                // element may be the type element at this point, so the text is read from
                // whichever element actually held the parameter.
                return ParameterUtilsAc.GetParameterValueString(element, parameterName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// since some of the names differ in between what user sees. For instace Type Mark which is TypeMark (there are no space, at the same time typemark is a display name (shown in list view column)
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        private static string GetPropertyName(string parameterName)
        {
            try
            {
                // Maps the display labels listed here to field names. Any other text passes
                // through unchanged: "Mark" stays "Mark" and matches the Mark field, while "Host
                // Keynote" maps to HostTypeKeyNote.
                switch (parameterName)
                {
                    case "Type Mark":
                        return "TypeMark";

                    case "Room Name":
                        return "RoomName";
                    case "Room Number":
                        return "RoomNumber";

                    case "Host Category":
                        return "HostCategory";
                    case "Host Family":
                        return "HostFamily";
                    case "Host Type":
                        return "HostType";
                    case "Host Mark":
                        return "HostMark";
                    case "Host Type Mark":
                        return "HostTypeMark";
                    case "Host Keynote":
                        return "HostTypeKeyNote";
                    case "Host Comments":
                        return "HostComments";
                    case "Host ID":
                        return "HostID";

                    case "System Name":
                        return "SystemName";
                    case "System Type":
                        return "SystemType";

                    case "Space Name":
                        return "SpaceName";
                    case "Space Number":
                        return "SpaceNumber";
                    case "Zone Name":
                        return "ZoneName";

                    case "Assembly Category":
                        return "AssemblyCategory";
                    case "Assembly ID":
                        return "AssemblyID";
                    case "Assembly Mark":
                        return "AssemblyMark";
                    case "Assembly Family":
                        return "AssemblyFamily";
                    case "Assembly Type":
                        return "AssemblyType";
                    default:
                        return parameterName;
                }
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        public static List<ElementInfoCS> ConvertElementsToElementInfoCSList(List<Element> elements, bool full)
        {
            // Converts without a current document, so no result is marked read only.
            return ConvertElementsToElementInfoCSList(null, elements, full);
        }

        /// <summary>
        /// Converts list of elements to element info cs list
        /// </summary>
        /// <param name="currentDoc">Primary document. Elements which are not in or linked from this document could be marked read only</param>
        /// <param name="elements">Elements to be converted</param>
        /// <param name="full">Whether all fields of the element info are filled</param>
        /// <param name="filterElementFunction">Should we convert this element into element info cs</param>
        /// <param name="collectAdditionalInfoForElement">Additional function to fill the element info cs with extra data</param>
        /// <returns></returns>
        public static List<ElementInfoCS> ConvertElementsToElementInfoCSList(Document currentDoc, List<Element> elements, bool full,
            Func<Element, bool> filterElementFunction = null, Action<ElementInfoCS> collectAdditionalInfoForElement = null,
            bool initCounterForProgressIfVisible = false)
        {
            // A list is returned in every case: empty when the input is null or empty, and partial
            // when an error stops the loop.
            var result = new List<ElementInfoCS>();
            try
            {
                if (elements != null && elements.Count > 0)
                {
                    // Progress is updated only when the flag is set and a progress window is
                    // already shown, and is sized to the full input count.
                    if (initCounterForProgressIfVisible && Progress.IsShown)
                        Progress.ProgressInit(elements.Count);
                    int elementNumber = 1;
                    foreach (var element in elements)
                    {
                        if (initCounterForProgressIfVisible && Progress.IsShown)
                        {
                            Progress.SetComment($"{elementNumber}/{elements.Count}");
                            elementNumber++;
                        }
                        if (element != null)
                        {
                            try
                            {
                                // The filter runs before any ElementInfoCS is built, so rejected
                                // elements cost nothing.
                                if (filterElementFunction != null)
                                {
                                    if (!filterElementFunction(element))
                                    {
                                        continue;
                                    }
                                }

                                // Builds a full or light instance according to the flag, and the
                                // callback runs on it before the linked check. A throw from the
                                // filter, the constructor or the callback drops just that element.
                                var ei = new ElementInfoCS(element, full);
                                if (collectAdditionalInfoForElement != null)
                                {
                                    collectAdditionalInfoForElement(ei);
                                }
                                try
                                {
                                    // Elements linked into currentDoc are marked read only. A
                                    // failed check leaves them editable and still keeps them in
                                    // the result.
                                    if (currentDoc != null && DocumentUtils.IsElementLinked(element, currentDoc))
                                        ei.ReadOnly = true;
                                }
                                catch { }

                                result.Add(ei);
                            }
                            catch { }
                        }
                        if (initCounterForProgressIfVisible && Progress.IsShown)
                            Progress.ProgressNext();
                    }
                    if (initCounterForProgressIfVisible && Progress.IsShown)
                    {
                        Progress.SetComment("");
                        Progress.ProgressMargue();
                    }
                }
            }
            catch
            { }
            // Switches the progress bar to marquee mode again, which also covers the path where
            // the main loop was skipped or aborted.
            if (initCounterForProgressIfVisible && Progress.IsShown)
                Progress.ProgressMargue();
            return result;
        }


        /// <summary>
        /// Gets available category list from the list of element infos
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static List<Category> ExtractAvailableCategoriesFromElements(List<ElementInfoCS> elements)
        {
            // Keeps the first Category object seen for each integer category id.
            var result = new List<Category>();

            try
            {
                HashSet<int> addedCategoriesIds = new HashSet<int>();
                foreach (var element in elements)
                {
                    try
                    {
                        // Entries with no element, no category or an invalid category id are
                        // skipped, as are repeats of an id already added.
                        if (element != null && element.Element != null && element.Element.Category != null
                            && element.Element.Category.Id != ElementId.InvalidElementId && !addedCategoriesIds.Contains(element.Element.Category.Id.IntegerValue))
                        {
                            result.Add(element.Element.Category);
                            addedCategoriesIds.Add(element.Element.Category.Id.IntegerValue);
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }

            return result;
        }


		/// <summary>
		/// Jeigu reiks skaityti per mda
		/// </summary>
		/// <param name="documents"></param>
		/// <param name="category"></param>
		/// <param name="list"></param>
		/// <param name="agregatedGroup"></param>
		public static void GetCategoryPartialElementInfoCS(List<Document> documents, Category category,
			ref List<ElementInfoCS> list, BelveTra.Global.ElementFieldGroups agregatedGroup)
		{
			// Appends to the same list for every document, in document order.
			foreach (var doc in documents)
			{
				GetCategoryElementInfoCSPartial(doc, category, ref list, agregatedGroup);
			}
		}

		public static void GetCategoryElementInfoCSPartial(Document document, Category category,
			ref List<ElementInfoCS> list, BelveTra.Global.ElementFieldGroups agregatedGroup)
		{
			// Collects instances, not types, of the category in one document. Each gets a light
			// instance filled only with the requested groups, and elements that throw are skipped.
			var elementCollector = new FilteredElementCollector(document);
			elementCollector.OfCategoryId(category.Id).WhereElementIsNotElementType();
			foreach (var element in elementCollector)
			{
				try
				{
					var ei = new ElementInfoCS(element, false);
					var documents = new List<Document>();
					documents.Add(document);
					var Fieldgroup = new BelveTra.Global.ElementFieldGroups();
					Fieldgroup |= BelveTra.Global.ElementFieldGroups.Mechanical;
					// The documents list holds just this document, so the architectural group's
					// room lookup sees only it.
					ei.InitalizeFieldsByGroups(element, documents, false, agregatedGroup);
					list.Add(ei);
				}
				catch (Exception)
				{ }
			}
		}

		public static void GetCategoryElementInfoCS(List<Document> documents, Category category, ref List<ElementInfoCS> list)
		{
			foreach (var doc in documents)
			{
				GetCategoryElementInfoCS(doc, category, ref list);
			}
		}

		public static void GetCategoryElementInfoCS(Document document, Category category, ref List<ElementInfoCS> list)
		{
			// Each instance of the category gets a full Init, so every field is filled for every
			// element.
			var elementCollector = new FilteredElementCollector(document);
			elementCollector.OfCategoryId(category.Id).WhereElementIsNotElementType();
			foreach (var element in elementCollector)
			{
				try
				{
					var ei = new ElementInfoCS(element, true);
					list.Add(ei);
				}
				catch (Exception)
				{ }
			}
		}
		public static Autodesk.Revit.DB.Level GetLevelByElementInfoCS(Element element)
		{
			// Runs a full Init just to find the level. It prefers the Level object captured during
			// the lookup.
			Autodesk.Revit.DB.Level level = null;
			ElementInfoCS ei = new ElementInfoCS(element, true);
			level = ei.LevelObject;
			// Without a captured object, the stored name is searched in the element's document.
			// That name may come from a host or an assembly member rather than the element itself.
			if(level == null && !string.IsNullOrEmpty(ei.Level))
            {
				level = LevelUtils.GetLevelByName(ei.Element.Document, ei.Level);
			}			
			return level;
		}

		/// <summary>
		/// Returns a vctor which lies in direction of the host space of given element
		/// </summary>
		/// <param name="fi"></param>
		/// <param name="roomFirst"></param>
		/// <returns></returns>
		public static XYZ GetVector2SpaceElement(FamilyInstance fi, bool roomFirst)
		{
			// Picks the facing direction or its reverse by probing a point 2 feet along each, and
			// checking whether the element's own room or space (chosen by roomFirst) is among the
			// spatial elements there. It returns null when neither side matches, the instance has
			// no location point, or something throws.
			try
			{
				XYZ fiPoint = LocationUtils.GetLocationPointPoint(fi);
				if (fiPoint != null)
				{
					var fiEi = new ElementInfoCS(fi, true);
					SpatialElement spaceEle = ElementInfoCS.GetSpatialElement(fiEi, roomFirst);
					// With a location of (5,5,0) facing (0,1,0), the first probe is at (5,7,0) and
					// the reverse probe at (5,3,0).
					XYZ fiVector = fi.FacingOrientation;
					XYZ sePoint = fiPoint + fiVector * 2.0;
					var spatialElements = CollectorUtils.GetSpatialElementsAtPoint(fi.Document, sePoint, 2);
					foreach (var se in spatialElements)
					{
						if (se.UniqueId == spaceEle.UniqueId)
						{
							return fiVector;
						}
					}
					// Only reached when the front probe did not find the element's spatial
					// element.
					fiVector = fi.FacingOrientation * -1.0;
					sePoint = fiPoint + fiVector * 2.0;
					var spatialElements2 = CollectorUtils.GetSpatialElementsAtPoint(fi.Document, sePoint, 2);
					foreach (var se in spatialElements2)
					{
						if (se.UniqueId == spaceEle.UniqueId)
						{
							return fiVector;
						}
					}
				}
			}
			catch (Exception)
			{ }
			return null;
		}

		/// <summary>
		/// Selektina elementus dokumente
		/// </summary>
		/// <param name="uiDoc"></param>
		/// <param name="elements"></param>
		/// <param name="clearSelection"></param>
		public static void SelectElements(UIDocument uiDoc, HashSet<ElementInfoCS> elements, bool clearSelection = true)
		{
			try
			{
				// Clearing happens here once, and the list overload is then called with false so
				// it does not clear again. A null or empty set only clears.
				if (clearSelection)
					SelectionUtils.ClearSelection(uiDoc);
				if(elements!=null && elements.Count>0)
				{
					SelectElements(uiDoc, elements.ToList(), false);
				}
			}
			catch (Exception)
			{ }
		}

		public static void SelectElements(UIDocument uiDoc, IList<ElementInfoCS> elements, bool clearSelection = true)
		{
			try
			{
				// Only valid ids of elements in the UI document itself are kept; linked elements
				// are left out because their ids refer to the linked document.
				List<ElementId> elementIds = new List<ElementId>();
				if(!CollectionUtils.IsNullOrEmpty(elements))
				{
					foreach (var element in elements)
					{
						try
						{
							// A failing check for one entry drops only that entry.
							if (element != null && element.Element != null && element.Element.Id != ElementId.InvalidElementId
								&& !DocumentUtils.IsElementLinked(element.Element, uiDoc.Document))
							{
								elementIds.Add(element.Element.Id);
							}
						}
						catch
						{ }
					}
				}
				// Runs even with an empty id list, passing clearSelection through unchanged.
				SelectionUtils.SelectElements(uiDoc, elementIds, clearSelection);
			}
			catch (Exception)
			{ }
		}

		public void SetFullId()
		{
			// A failure, such as a null element, leaves FullId as it was.
			try
			{
				FullId = _Element.Id.IntegerValue + "-" + _Element.Document.PathName;
			}
			catch (Exception)
			{ }
		}

        private void SetSpaceByRoom()
        {
            // Probes the element's own document at the room's location point without a phase. A
            // room without a point location, or no space at that point, leaves the space fields as
            // they were.
            try
            {
                var roomLocationPoint = Room.Location as LocationPoint;
                if (roomLocationPoint != null)
                {
                    // A null Room makes this throw, and the catch leaves the fields unchanged.
                    Autodesk.Revit.DB.Mechanical.Space space = Element.Document.GetSpaceAtPoint(roomLocationPoint.Point);
                    if (space != null)
                    {
						_space = space;
                        Parameter parameter = ParameterUtilsAc.GetParameter(space, BuiltInParameter.ROOM_NAME);
                        if (parameter != null)
                        {
                            SpaceName = parameter.AsString();
                        }
                        SpaceNumber = space.Number;
                    }
                }
            }
            catch
            { }
        }

        private void SetHostData()
		{
			// Host filling runs in stages. First the HOST_ID parameter; then, if no host family
			// and type came out, a branch chosen by the element's runtime type; then the free-host
			// text; then a parameter named HostID; and last the own host ids of fabric sheets and
			// rebar containers. Any uncaught exception ends the method silently.
			try
			{
				Parameter hostParameter = null;
				hostParameter = ParameterUtilsAc.GetParameter(Element, BuiltInParameter.HOST_ID_PARAM);
				//Setting host element information by host id parameter
				if (hostParameter != null)
				{
					// A null result from GetElement is ignored by SetHostFieldsFromHostElement, so
					// an invalid id leaves the fields empty and the next stage runs.
					Element hostElement = CollectorUtils.GetElement(Element.Document, hostParameter.AsElementId());
					SetHostFieldsFromHostElement(hostElement);
				}
				//Setting host element information by element type
				if (HostFamily == null && HostType == null)
				{
					// This stage runs only when both HostFamily and HostType are null; an empty
					// string counts as set.
					try
					{
						// Type checks run in the order written here, and the first matching branch
						// is the only one that runs.
						if (Element is FamilyInstance)
						{
							FamilyInstance fi = Element as FamilyInstance;
							//Curtainwall ir dar kazkokie objektai gali virsti vajumi
							if (fi.SuperComponent != null)
							{
								// A nested instance takes its enclosing family instance as host
								// first. A super component that is not a FamilyInstance is
								// ignored.
								Element super = fi.SuperComponent;
								if (super is FamilyInstance)
								{
									HostID = super.Id.IntegerValue.ToString();
									HostElement = super;
									HostCategory = super.Category.Name;
									SetDataFromHost(HostElement);
								}
							}
							// fi.Host is tried only when the super component gave no family or
							// type text.
							if (HostFamily == null && HostType == null)
							{
								if (fi.Host != null)
								{
									HostID = fi.Host.Id.IntegerValue.ToString();
									HostElement = fi.Host;
									HostCategory = fi.Host.Category.Name;
									string typeName_h = string.Empty;
									Autodesk.Revit.DB.Mechanical.Space tempspace = null;
									// Host family and type are overwritten here. The mark, type
									// mark, keynote and comments below are filled only where they
									// are still empty.
									ElementInfoUtils.GetFamilyAndTypeInfo(fi.Host, ref HostFamily, ref HostType,
										ref typeName_h, ref tempspace);
									//Jei tuscias MARK tipo parametras uzpildysime tena isorinio uzpildymo
									try
									{
										// Values a super component or the HOST_ID stage already
										// stored are kept, because each step checks for empty
										// first.
										if (string.IsNullOrEmpty(HostMark))
										{
											var markParameter = ParameterUtilsAc.GetParameter(fi.Host, BuiltInParameter.ALL_MODEL_MARK);
											if (markParameter != null)
											{
												HostMark = markParameter.AsString();
											}
										}
									}
									catch { }
									try
									{
										if (string.IsNullOrEmpty(HostTypeMark))
										{
											Element hostType = ElementInfoUtils.GetObjectTypeAsElement(fi.Host);
											if (hostType != null)
											{
												var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
												if (typeMarkParameter != null)
												{
													HostTypeMark = typeMarkParameter.AsString();
												}
											}
										}
									}
									catch { }
									try
									{
										if (string.IsNullOrEmpty(HostTypeKeyNote))
										{
											Element hostType = ElementInfoUtils.GetObjectTypeAsElement(fi.Host);
											if (hostType != null)
											{
												var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
												if (keyNoteParameter != null)
												{
													HostTypeKeyNote = keyNoteParameter.AsString();
												}
											}
										}
									}
									catch { }
									// Passes true, so the five type fields are filled only where
									// they are empty.
									try
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(fi.Host);
										if (hostType != null)
											SetSomeHostFields(hostType, true);
									}
									catch { }
									try
									{
										if (string.IsNullOrEmpty(HostComments))
										{
											if (fi.Host != null)
											{
												var commentsParameter = ParameterUtilsAc.GetParameter(fi.Host, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
												if (commentsParameter != null)
												{
													HostComments = commentsParameter.AsString();
												}
											}
										}
									}
									catch { }
								}
							}
						}
						else if (Element is Autodesk.Revit.DB.Opening)
						{
							// Openings follow the same pattern as family instances, using the
							// opening's Host.
							Autodesk.Revit.DB.Opening op = Element as Autodesk.Revit.DB.Opening;
							if (op.Host != null)
							{
								HostID = op.Host.Id.IntegerValue.ToString();
								HostElement = op.Host;
								HostCategory = op.Host.Category.Name;
								string typeName_h = string.Empty;
								Autodesk.Revit.DB.Mechanical.Space tempspace = null;
								ElementInfoUtils.GetFamilyAndTypeInfo(op.Host, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
								try
								{
									if (string.IsNullOrEmpty(HostMark))
									{
										var markParameter = ParameterUtilsAc.GetParameter(op.Host, BuiltInParameter.ALL_MODEL_MARK);
										if (markParameter != null)
										{
											HostMark = markParameter.AsString();
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeMark))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(op.Host);
										if (hostType != null)
										{
											var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
											if (typeMarkParameter != null)
											{
												HostTypeMark = typeMarkParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeKeyNote))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(op.Host);
										if (hostType != null)
										{
											var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
											if (keyNoteParameter != null)
											{
												HostTypeKeyNote = keyNoteParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									Element hostType = ElementInfoUtils.GetObjectTypeAsElement(op.Host);
									if (hostType != null)
										SetSomeHostFields(hostType, true);
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostComments))
									{
										if (op.Host != null)
										{
											var commentsParameter = ParameterUtilsAc.GetParameter(op.Host, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
											if (commentsParameter != null)
											{
												HostComments = commentsParameter.AsString();
											}
										}
									}
								}
								catch { }

							}
						}
						else if (Element is DividedSurface)
						{
							// Divided surfaces follow the same pattern, using the surface's Host.
							DividedSurface divSurface = Element as DividedSurface;
							if (divSurface.Host != null)
							{
								HostID = divSurface.Host.Id.IntegerValue.ToString();
								HostElement = divSurface.Host;
								HostCategory = divSurface.Host.Category.Name;
								string typeName_h = string.Empty;
								Autodesk.Revit.DB.Mechanical.Space tempspace = null;
								ElementInfoUtils.GetFamilyAndTypeInfo(divSurface.Host, ref HostFamily, ref HostType,
									ref typeName_h, ref tempspace);
								try
								{
									if (string.IsNullOrEmpty(HostMark))
									{
										var markParameter = ParameterUtilsAc.GetParameter(divSurface.Host, BuiltInParameter.ALL_MODEL_MARK);
										if (markParameter != null)
										{
											HostMark = markParameter.AsString();
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeMark))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(divSurface.Host);
										if (hostType != null)
										{
											var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
											if (typeMarkParameter != null)
											{
												HostTypeMark = typeMarkParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeKeyNote))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(divSurface.Host);
										if (hostType != null)
										{
											var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
											if (keyNoteParameter != null)
											{
												HostTypeKeyNote = keyNoteParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									Element hostType = ElementInfoUtils.GetObjectTypeAsElement(divSurface.Host);
									if (hostType != null)
										SetSomeHostFields(hostType, true);
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostComments))
									{
										if (divSurface.Host != null)
										{
											var commentsParameter = ParameterUtilsAc.GetParameter(divSurface.Host, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
											if (commentsParameter != null)
											{
												HostComments = commentsParameter.AsString();
											}
										}
									}
								}
								catch { }
							}
						}
						else if (Element is Rebar)
						{
							Rebar rebar = Element as Rebar;
							// The rebar host comes from RebarUtils.GetHost. When it is null, no
							// host field is touched.
							Element hostRebar = RebarUtils.GetHost(rebar);
							if (hostRebar != null)
							{
								HostID = hostRebar.Id.IntegerValue.ToString();
								HostElement = hostRebar;
								HostCategory = hostRebar.Category.Name;
								string typeName_h = string.Empty;
								Autodesk.Revit.DB.Mechanical.Space tempspace = null;
								ElementInfoUtils.GetFamilyAndTypeInfo(hostRebar, ref HostFamily, ref HostType,
									ref typeName_h, ref tempspace);
								try
								{
									if (string.IsNullOrEmpty(HostMark))
									{
										var markParameter = ParameterUtilsAc.GetParameter(hostRebar, BuiltInParameter.ALL_MODEL_MARK);
										if (markParameter != null)
										{
											HostMark = markParameter.AsString();
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeMark))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostRebar);
										if (hostType != null)
										{
											var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
											if (typeMarkParameter != null)
											{
												HostTypeMark = typeMarkParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeKeyNote))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostRebar);
										if (hostType != null)
										{
											var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
											if (keyNoteParameter != null)
											{
												HostTypeKeyNote = keyNoteParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostRebar);
									if (hostType != null)
										SetSomeHostFields(hostType, true);
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostComments))
									{
										if (hostRebar != null)
										{
											var commentsParameter = ParameterUtilsAc.GetParameter(hostRebar, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
											if (commentsParameter != null)
											{
												HostComments = commentsParameter.AsString();
											}
										}
									}
								}
								catch { }
							}
						}
						else if (Element is DetailCurve)
						{
							try
							{
								// A detail curve's host is its owner view. The view name fills
								// both HostMark and HostTypeMark whether or not they were set
								// before.
								DetailCurve hostDetailCurve = Element as DetailCurve;
								View hostView = CollectorUtils.GetElement(Element.Document, hostDetailCurve.OwnerViewId) as View;
								if (hostView != null)
								{
									HostID = hostView.Id.IntegerValue.ToString();
									HostElement = hostView;
									HostCategory = hostView.Category.Name;
									string typeName_h = string.Empty;
									Autodesk.Revit.DB.Mechanical.Space tempspace = null;
									ElementInfoUtils.GetFamilyAndTypeInfo(hostView, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
									// A view has no mark parameter here, so its Name stands in for
									// both mark fields.
									HostMark = hostView.Name;
									HostTypeMark = hostView.Name;
									if (string.IsNullOrEmpty(HostComments))
									{
										try
										{
											HostComments = ParameterUtilsAc.GetParameterValueString(hostView, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
										}
										catch
										{ }
									}
									try
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostView);
										if (hostType != null)
											SetSomeHostFields(hostType, true);
									}
									catch { }
								}
							}
							catch
							{ }
						}
						else if (Element is ModelCurve)
						{
							try
							{
								// A model curve is hosted by its level: the known LevelObject, or
								// else LevelUtils.GetLevel. In Init this runs before the level
								// lookup, so GetLevel does the work there.
								var lvl = LevelObject;
								if (lvl == null)
									lvl = LevelUtils.GetLevel(Element);
								if (lvl != null)
								{
									HostID = lvl.Id.IntegerValue.ToString();
									HostElement = lvl;
									HostCategory = lvl.Category.Name;
									string typeName_h = string.Empty;
									Autodesk.Revit.DB.Mechanical.Space tempspace = null;
									ElementInfoUtils.GetFamilyAndTypeInfo(lvl, ref HostFamily, ref HostType, ref typeName_h,
										ref tempspace);
									HostMark = lvl.Name;
									HostTypeMark = lvl.Name;
									if (string.IsNullOrEmpty(HostComments))
									{
										try
										{
											HostComments = ParameterUtilsAc.GetParameterValueString(lvl, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
										}
										catch
										{ }
									}
									try
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(lvl);
										if (hostType != null)
											SetSomeHostFields(hostType, true);
									}
									catch { }
								}
							}
							catch
							{ }
						}
						else if (Element is Autodesk.Revit.DB.InsulationLiningBase)
						{
							try
							{
								// The identity fields are set only when
								// MepCurveUtils.GetMepCurveElement finds the curve that carries
								// the insulation or lining.
								Autodesk.Revit.DB.InsulationLiningBase insTemp = Element as Autodesk.Revit.DB.InsulationLiningBase;
								if (insTemp != null)
								{
									if (insTemp.HostElementId != null)
									{
										Autodesk.Revit.DB.MEPCurve mecpHost = MepCurveUtils.GetMepCurveElement(insTemp);
										if (mecpHost != null)
										{
											// HostID comes from HostElementId, while HostElement
											// is the curve returned by the helper.
											HostID = insTemp.HostElementId.IntegerValue.ToString();
											HostElement = mecpHost;
											HostCategory = mecpHost.Category.Name;
											string typeName_h = string.Empty;
											Autodesk.Revit.DB.Mechanical.Space tempspace = null;
											ElementInfoUtils.GetFamilyAndTypeInfo(mecpHost, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
											try
											{
												if (string.IsNullOrEmpty(HostMark))
												{
													var markParameter = ParameterUtilsAc.GetParameter(mecpHost, BuiltInParameter.ALL_MODEL_MARK);
													if (markParameter != null)
													{
														HostMark = markParameter.AsString();
													}
												}
											}
											catch { }
											try
											{
												if (string.IsNullOrEmpty(HostTypeMark))
												{
													Element hostType = ElementInfoUtils.GetObjectTypeAsElement(mecpHost);
													if (hostType != null)
													{
														var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
														if (typeMarkParameter != null)
														{
															HostTypeMark = typeMarkParameter.AsString();
														}
													}
												}
											}
											catch { }
											try
											{
												if (string.IsNullOrEmpty(HostTypeKeyNote))
												{
													Element hostType = ElementInfoUtils.GetObjectTypeAsElement(mecpHost);
													if (hostType != null)
													{
														var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
														if (keyNoteParameter != null)
														{
															HostTypeKeyNote = keyNoteParameter.AsString();
														}
													}
												}
											}
											catch { }
											try
											{
												Element hostType = ElementInfoUtils.GetObjectTypeAsElement(mecpHost);
												if (hostType != null)
													SetSomeHostFields(hostType, true);
											}
											catch { }
											try
											{
												if (string.IsNullOrEmpty(HostComments))
												{
													if (mecpHost != null)
													{
														var commentsParameter = ParameterUtilsAc.GetParameter(mecpHost, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
														if (commentsParameter != null)
														{
															HostComments = commentsParameter.AsString();
														}
													}
												}
											}
											catch { }
										}
									}
								}
							}
							catch
							{ }
						}
						else if (Element is Autodesk.Revit.DB.SpatialElement)
						{
							// Rooms, spaces and areas take their level as host, and the level
							// object found here is cached in _levelObject for later use.
							if (_levelObject == null)
								_levelObject = LevelUtils.GetLevel(Element);
							if (_levelObject != null)
							{
								try
								{
									// A full ElementInfoCS is built for the level, and its
									// _Element, the level itself, becomes the host.
									ElementInfoCS hostLevel = new ElementInfoCS(_levelObject, true);
									if (hostLevel != null)
									{
										HostID = hostLevel._Element.Id.IntegerValue.ToString();
										HostElement = hostLevel._Element;
										HostCategory = hostLevel._Element.Category.Name;
										string typeName_h = string.Empty;
										Autodesk.Revit.DB.Mechanical.Space tempspace = null;
										ElementInfoUtils.GetFamilyAndTypeInfo(hostLevel._Element, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
										try
										{
											if (string.IsNullOrEmpty(HostMark))
											{
												var markParameter = ParameterUtilsAc.GetParameter(hostLevel._Element, BuiltInParameter.ALL_MODEL_MARK);
												if (markParameter != null)
												{
													HostMark = markParameter.AsString();
												}
											}
										}
										catch { }
										try
										{
											if (string.IsNullOrEmpty(HostTypeMark))
											{
												Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostLevel._Element);
												if (hostType != null)
												{
													var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
													if (typeMarkParameter != null)
													{
														HostTypeMark = typeMarkParameter.AsString();
													}
												}
											}
										}
										catch { }
										try
										{
											if (string.IsNullOrEmpty(HostTypeKeyNote))
											{
												Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostLevel._Element);
												if (hostType != null)
												{
													var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
													if (keyNoteParameter != null)
													{
														HostTypeKeyNote = keyNoteParameter.AsString();
													}
												}
											}
										}
										catch { }
										try
										{
											Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostLevel._Element);
											if (hostType != null)
												SetSomeHostFields(hostType, true);
										}
										catch
										{ }
										try
										{
											if (string.IsNullOrEmpty(HostComments))
											{
												if (hostLevel._Element != null)
												{
													var commentsParameter = ParameterUtilsAc.GetParameter(hostLevel._Element, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
													if (commentsParameter != null)
													{
														HostComments = commentsParameter.AsString();
													}
												}
											}
										}
										catch { }
									}
								}
								catch
								{ }
							}
						}
						//Jei elementas dalijamas insertintas i kitus elementus
						else if (Element is Autodesk.Revit.DB.Part)
						{
							// A part's host comes from PartUtilities.GetPartsHost. When it is
							// null, no host field is touched.
							Element hostObject = PartUtilities.GetPartsHost(Element as Autodesk.Revit.DB.Part);
							if (hostObject != null)
							{
								HostID = hostObject.Id.IntegerValue.ToString();
								HostElement = hostObject;
								HostCategory = hostObject.Category.Name;
								string typeName_h = string.Empty;
								Autodesk.Revit.DB.Mechanical.Space tempspace = null;
								ElementInfoUtils.GetFamilyAndTypeInfo(hostObject, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
								try
								{
									if (string.IsNullOrEmpty(HostMark))
									{
										var markParameter = ParameterUtilsAc.GetParameter(hostObject, BuiltInParameter.ALL_MODEL_MARK);
										if (markParameter != null)
										{
											HostMark = markParameter.AsString();
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeMark))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostObject);
										if (hostType != null)
										{
											var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
											if (typeMarkParameter != null)
											{
												HostTypeMark = typeMarkParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostTypeKeyNote))
									{
										Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostObject);
										if (hostType != null)
										{
											var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
											if (keyNoteParameter != null)
											{
												HostTypeKeyNote = keyNoteParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									if (string.IsNullOrEmpty(HostComments))
									{
										if (hostObject != null)
										{
											var commentsParameter = ParameterUtilsAc.GetParameter(hostObject, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
											if (commentsParameter != null)
											{
												HostComments = commentsParameter.AsString();
											}
										}
									}
								}
								catch { }
								try
								{
									Element hostType = ElementInfoUtils.GetObjectTypeAsElement(hostObject);
									if (hostType != null)
										SetSomeHostFields(hostType, true);
								}
								catch { }
							}
						}
						else if (Element is Autodesk.Revit.DB.FabricationPart)
						{
							
							// Only HostElement is set here; SetDataFromHost fills the family, type
							// and mark fields but leaves HostID and HostCategory unset.
							HostElement = Element.Document.GetElement((Element as FabricationPart)?.GetHostedInfo()?.HostId);
							if (HostElement != null)
							{
								SetDataFromHost(HostElement);
							}
						}
					}
					catch (Exception)
					{ }
				}
				//Host family and type from the host description parameter
				if (HostFamily == null && HostType == null)
				{
					// Still gated on both HostFamily and HostType being null, so this runs only
					// when every earlier stage gave no family or type.
					try
					{
						hostParameter = ParameterUtilsAc.GetParameter(Element, BuiltInParameter.INSTANCE_FREE_HOST_PARAM);
						if (hostParameter != null)
						{
							string hostFamilyAndClass_h = hostParameter.AsString();
							// The text is used only when it splits into exactly two parts, for
							// example "A : B" gives HostFamily "A" and HostType "B". Text with no
							// colon or with two colons is ignored.
							string[] hostFamilyAndClassArr = hostFamilyAndClass_h.Split(':');
							if (hostFamilyAndClassArr.Length == 2)
							{
								HostFamily = hostFamilyAndClassArr[0].Trim();
								HostType = hostFamilyAndClassArr[1].Trim();
							}
						}
					}
					catch (Exception)
					{ }
				}
				// Runs only when no host element was found by any earlier stage.
				if(HostElement == null)
                {
					var hostIdParameter = ParameterUtilsAc.GetParameter(Element, "HostID");
					if(hostIdParameter != null)
                    {
						// A parameter literally named HostID is read as an integer. Only positive
						// values are used, and HostID is set even when no element with that id
						// exists.
						int hostId = hostIdParameter.AsInteger();
						if(hostId>0)
                        {
							HostID = hostId.ToString();
							var host = CollectorUtils.GetElement(Element.Document, hostId);
							if(host != null)
                            {
								HostElement = host;
                            }
                        }
                    }
                }

                // Fabric sheets and rebar containers fill the host from their own host id whatever
                // earlier stages found. The identity fields are overwritten, while mark-type
                // fields keep earlier non-empty values.
                if (Element as FabricSheet != null)
                {
                    SetHostFieldsFromHostElement(CollectorUtils.GetElement((Element as FabricSheet).Document, (Element as FabricSheet).HostId));
                }

                // RebarContainer uses GetHostId(), while FabricSheet uses its HostId property;
                // both resolve through the element's own document.
                if (Element as RebarContainer != null)
                {
                    SetHostFieldsFromHostElement(CollectorUtils.GetElement((Element as RebarContainer).Document, (Element as RebarContainer).GetHostId()));
                }
            }
			catch
			{ }
		}

		private void SetDataFromHost(Element host)
		{
			// Host family and type are overwritten. Mark, type mark, keynote and comments are
			// filled only where empty, and then the five type fields only where empty. HostID,
			// HostElement and HostCategory are not touched.
			string typeName_h = string.Empty;
			Autodesk.Revit.DB.Mechanical.Space tempspace = null;
			ElementInfoUtils.GetFamilyAndTypeInfo(host, ref HostFamily, ref HostType, ref typeName_h, ref tempspace);
			try
			{
				if (string.IsNullOrEmpty(HostMark))
				{
					var markParameter = ParameterUtilsAc.GetParameter(host, BuiltInParameter.ALL_MODEL_MARK);
					if (markParameter != null)
					{
						HostMark = markParameter.AsString();
					}
				}
			}
			catch { }
			try
			{
				if (string.IsNullOrEmpty(HostTypeMark))
				{
					Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
					if (hostType != null)
					{
						var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
						if (typeMarkParameter != null)
						{
							HostTypeMark = typeMarkParameter.AsString();
						}
					}
				}
			}
			catch { }
			try
			{
				if (string.IsNullOrEmpty(HostTypeKeyNote))
				{
					Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
					if (hostType != null)
					{
						var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
						if (keyNoteParameter != null)
						{
							HostTypeKeyNote = keyNoteParameter.AsString();
						}
					}
				}
			}
			catch { }
			try
			{
				if (string.IsNullOrEmpty(HostComments))
				{
					if (host != null)
					{
						var commentsParameter = ParameterUtilsAc.GetParameter(host, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
						if (commentsParameter != null)
						{
							HostComments = commentsParameter.AsString();
						}
					}
				}
			}
			catch { }
			try
			{
				Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
				if (hostType != null)
					SetSomeHostFields(hostType, true);
			}
			catch { }
		}

		private void SetHostFieldsFromHostElement(Element host)
		{
			// A null host leaves every field unchanged. Otherwise HostID, HostElement and
			// HostCategory are overwritten before the fill-if-empty steps.
			if (host != null)
			{
				HostID = host.Id.IntegerValue.ToString();
				HostElement = host;
				// Reads Category.Name with no null check, so a host without a category throws out
				// of this method into the caller's catch before the family and mark steps run.
				HostCategory = host.Category.Name;
				string typeName_h = string.Empty;
				Autodesk.Revit.DB.Mechanical.Space tempspace = null;
				ElementInfoUtils.GetFamilyAndTypeInfo(host, ref HostFamily, ref HostType, ref typeName_h,
					ref tempspace);
				try
				{
					if (string.IsNullOrEmpty(HostMark))
					{
						var markParameter = ParameterUtilsAc.GetParameter(host, BuiltInParameter.ALL_MODEL_MARK);
						if (markParameter != null)
						{
							HostMark = markParameter.AsString();
						}
					}
				}
				catch { }
				try
				{
					if (string.IsNullOrEmpty(HostTypeMark))
					{
						Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
						if (hostType != null)
						{
							var typeMarkParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
							if (typeMarkParameter != null)
							{
								HostTypeMark = typeMarkParameter.AsString();
							}
						}
					}
				}
				catch { }
				try
				{
					if (string.IsNullOrEmpty(HostTypeKeyNote))
					{
						Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
						if (hostType != null)
						{
							var keyNoteParameter = ParameterUtilsAc.GetParameter(hostType, BuiltInParameter.KEYNOTE_PARAM);
							if (keyNoteParameter != null)
							{
								HostTypeKeyNote = keyNoteParameter.AsString();
							}
						}
					}
				}
				catch { }
				try
				{
					if (string.IsNullOrEmpty(HostComments))
					{
						if (host != null)
						{
							var commentsParameter = ParameterUtilsAc.GetParameter(host, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
							if (commentsParameter != null)
							{
								HostComments = commentsParameter.AsString();
							}
						}
					}
				}
				catch { }
				try
				{
					Element hostType = ElementInfoUtils.GetObjectTypeAsElement(host);
					if (hostType != null)
						SetSomeHostFields(hostType, true);
				}
				catch { }
			}
		}

		private void SetSomeHostFields(Element host, bool setOnlyIfEmpty = false)
		{
			// Reads five type-level parameters as text. The call sites here pass the host's type
			// element, obtained with GetObjectTypeAsElement.
			try
			{
				//Try to set all fields, then if setOnlyIfEmpty==true, it'll just set if field is empty (usually just left blank). In other cases all fields anyway will be set
				if (!setOnlyIfEmpty)
				{
					HostTypeDescription = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
					HostTypeFireRating = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.FIRE_RATING);
					HostTypeAssemblyCode = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.UNIFORMAT_CODE);
					HostTypeAssemblyDescription = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.UNIFORMAT_DESCRIPTION);
					HostTypeManufacturer = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.ALL_MODEL_MANUFACTURER);
				}
				else
				{
					if (string.IsNullOrEmpty(HostTypeDescription))
					{
						HostTypeDescription = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
					}
					if (string.IsNullOrEmpty(HostTypeFireRating))
					{
						HostTypeFireRating = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.FIRE_RATING);
					}
					if (string.IsNullOrEmpty(HostTypeAssemblyCode))
					{
						HostTypeAssemblyCode = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.UNIFORMAT_CODE);
					}
					if (string.IsNullOrEmpty(HostTypeAssemblyDescription))
					{
						HostTypeAssemblyDescription = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.UNIFORMAT_DESCRIPTION);
					}
					if (string.IsNullOrEmpty(HostTypeManufacturer))
					{
						HostTypeManufacturer = ParameterUtilsAc.GetParameterValueString(host, BuiltInParameter.ALL_MODEL_MANUFACTURER);
					}
				}
			}
			catch
			{ }
		}

		public void AddOrRefreshAdditionalProperty(string key, object value)
        {
            // Creates the container on first use, then adds or updates the entry for key. Failures
            // are swallowed.
            try
            {
                if(AdditionalProperties==null)
                {
                    AdditionalProperties = new AdditionalObjects();
                }
                AdditionalProperties.AddOrRefreshItem(key, value);
            }
            catch (Exception)
            { }
        }

		private void InitializeAssemblyFields()
		{
			// Starts from the element's assembly name parameter. It scans the document's assembly
			// naming instances for those whose Name equals it and copies category, id, type, mark
			// and view title from each match; with several matches the last one wins.
			Parameter tempParam = ParameterUtilsAc.GetParameter(_Element, BuiltInParameter.ELEM_ASSEMBLY_NAME_PARAM);
			if (tempParam != null)
			{
				try
				{
					string assemblyName_h = tempParam.AsString();
					FilteredElementCollector namingElementsCollector = new FilteredElementCollector(_Element.Document);
					IList<Element> aNamingInstances = namingElementsCollector
						.OfCategory(BuiltInCategory.OST_ElemParamAssemblyViewNamingInstances).WhereElementIsNotElementType().ToElements();
					FilteredElementCollector aTypeCollector = new FilteredElementCollector(_Element.Document);
					IList<Element> aInstances = namingElementsCollector.OfClass(typeof(AssemblyInstance)).ToElements();
					// The comparison is an exact, case-sensitive string match against the
					// element's Name.
					foreach (Element aEl in aNamingInstances)
					{
						if (aEl.Name == assemblyName_h)
						{
							if (aEl is AssemblyInstance)
							{
								AssemblyInstance aInstance = aEl as AssemblyInstance;
								ElementId aNamingCategoryId = aInstance.NamingCategoryId;
								if (aNamingCategoryId != null)
								{
									// The naming category id is cast to BuiltInCategory to look it
									// up in the category table.
									Category aNamingCategory = _Element.Document.Settings.Categories[
										(BuiltInCategory)aNamingCategoryId.IntegerValue];
									AssemblyCategory = aNamingCategory.Name;
									AssemblyID = aInstance.Id.ToString();
									AssemblyType = aInstance.AssemblyTypeName;
									object o = ParameterUtilsAc.GetParameterValue(aInstance, BuiltInParameter.ALL_MODEL_MARK);
									if (o != null)
										AssemblyMark = Convert.ToString(o);
								}
								// AssemblyFamily is taken from the assembly view's
								// VIEW_TITLE_FOR_ASSEMBLY parameter, and only when that view
								// exists.
								Parameter tempParameterAssemblyViewFamily = ParameterUtilsAc.GetParameter(aInstance, BuiltInParameter.ASSEMBLY_VIEW);
								if (tempParameterAssemblyViewFamily != null)
								{
									Parameter asambleFamily = null;
									ElementId assemblyViewId = tempParameterAssemblyViewFamily.AsElementId();
									Element assemblyView = CollectorUtils.GetElement(aInstance.Document, assemblyViewId);
									if (assemblyView != null)
									{
										asambleFamily = ParameterUtilsAc.GetParameter(assemblyView, BuiltInParameter.VIEW_TITLE_FOR_ASSEMBLY);
										if (asambleFamily != null)
											AssemblyFamily = asambleFamily.AsString();
									}
								}
							}
						}
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Nustato ar elementas yra isorinis ar vidinis (pagal WallFunction parametra, duru ir langu host'a bei kambarius abiejose atskyrimo linijos pusese)
		/// </summary>
		/// <returns>WallFunction pavadinimas arba lokalizuotas tekstas</returns>
		public string GetExternalValue(Element element)
		{
			// The checks run in a fixed order. First the type's FUNCTION_PARAM as a WallFunction
			// name. Then doors and windows, judged by their host and the rooms on each side. Then
			// room or space separation lines, judged by probing rooms on both sides. Otherwise the
			// result is null.
			Element elType = ElementInfoUtils.GetObjectTypeAsElement(element);
			// Elements with no type, whose type id is the invalid id -1, are checked on their own
			// parameters.
			if (elType == null && element.GetTypeId().IntegerValue == -1)
				elType = element;
			string retVal = null;
			try
			{
				Parameter param = null;
				if (elType != null)
					param =
						ParameterUtilsAc.GetParameter(elType, BuiltInParameter.FUNCTION_PARAM);

				if (param != null)
				{
					// The text is the enum member name and is not localized, unlike the labels
					// returned for separation lines further down.
					retVal = ((WallFunction)param.AsInteger()).ToString();
				}
				else
				{
					// This branch is used only when no FUNCTION_PARAM was found. Instances other
					// than doors and windows give null here.
					FamilyInstance fi = element as FamilyInstance;
					if (fi != null)
					{
						if (fi.Category != null)
						{
							if (fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows ||
								fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
							{
								//Ir turime atkirsi situacija, kuria patikriname pagal tai ar sieną supantys kambariai rodo yra šaltų erdvių
								if (fi.Host != null && GetExternalValue(fi.Host) == WallFunction.Exterior.ToString())
								{
									// For a door or window in an exterior host, a missing room on
									// either side makes it exterior. With rooms on both sides it
									// is interior only when both rooms have a positive integer in
									// the "Šilta patalpa" parameter.
									if (fi.FromRoom == null || fi.ToRoom == null)
									{
										retVal = WallFunction.Exterior.ToString();
									}
									else
									{
										// Parameters are read by that exact name. A room missing
										// either one makes the opening exterior.
										Parameter fromRoomParam =
											ParameterUtilsAc.GetParameter(fi.FromRoom, "Šilta patalpa");
										Parameter toRoomParam =
											ParameterUtilsAc.GetParameter(fi.ToRoom, "Šilta patalpa");
										if ((fromRoomParam != null && toRoomParam != null) &&
											(fromRoomParam.AsInteger() > 0 && toRoomParam.AsInteger() > 0))
										{
											retVal = WallFunction.Interior.ToString();
										}
										else
										{
											retVal = WallFunction.Exterior.ToString();
										}
									}
								}
								else
								{
									//Elementai iterpti i stogus laikomi isoriniais
									if (fi.Host != null && fi.Host.Category != null &&
										fi.Host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Roofs)
									{
										// A door or window whose host is not exterior counts as
										// exterior only when the host is a roof; otherwise it is
										// interior.
										retVal = WallFunction.Exterior.ToString();
									}
									else
									{
										retVal = WallFunction.Interior.ToString();
									}
								}
							}
						}
					}
				}
				// Only separation lines reach a result here. Other model lines, and curves that
				// are not straight, give null.
				if (retVal == null)
				{
					if (element is ModelLine)
					{
						if (element.Category != null)
						{
							if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MEPSpaceSeparationLines ||
								element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_RoomSeparationLines)
							{
								ModelLine ml = element as ModelLine;
								if (ml.GeometryCurve is Line)
								{
									Line line = ml.GeometryCurve as Line;
									// With a line direction of (1,0,0), the cross product with
									// (0,0,1) is (0,-1,0). Probes at one unit on each side of a
									// midpoint (5,0,0) land at (5,-1,0) and (5,1,0).
									XYZ vector = VectorUtils.GetVectorOfCurve(line);
									XYZ zAxis = new XYZ(0, 0, 1);
									// The normal is scaled without normalizing, so the probe
									// distance equals the length of the direction vector returned
									// by VectorUtils.
									XYZ horizontalNormal = vector.CrossProduct(zAxis);
									XYZ linePoint = CurveUtils.GetMiddlePointOfCurve(line);
									XYZ pointFromLine = linePoint + horizontalNormal * 1;
									Autodesk.Revit.DB.Architecture.Room room1 = null;
									Autodesk.Revit.DB.Architecture.Room room2 = null;
									room1 = ml.Document.GetRoomAtPoint(pointFromLine);
									pointFromLine = linePoint + horizontalNormal * (-1);
									room2 = ml.Document.GetRoomAtPoint(pointFromLine);
									// The non-short-circuit | evaluates both comparisons. A
									// missing room on either side returns the localized exterior
									// label.
									if (room2 == null | room1 == null)
									{
										return Localization.GetString("labelExterior");
									}
									else
									{
										return Localization.GetString("labelInterior");
									}
								}
							}
						}
					}
				}
			}
			catch { }
			return retVal;
		}

        private void SetMepSystemNameAndType()
        {
            // SystemName is overwritten only when the parameter has a value.
            object value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
            if (value != null)
                SystemName = Convert.ToString(value);


            // Duct system type is tried first, then piping system type, then the cable tray
            // service type. The first non-null value is used.
            object typeValue = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
            if (typeValue == null)
            {
                typeValue = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
                if (typeValue == null)
                {
                    typeValue = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_CTC_SERVICE_TYPE);
                }
            }

            // Only an ElementId value is resolved to an element name in the element's document.
            if (typeValue != null)
            {
                if (typeValue is ElementId)
                {
                    var valueElementId = (typeValue as ElementId);
                    var systemTypeElement = CollectorUtils.GetElement(_Element.Document, valueElementId);
                    if (systemTypeElement != null)
                    {
                        SystemType = systemTypeElement.Name;
                    }
                }
            }
        }

		#endregion Methods

		#region Implementation of IEquatable<ElementInfoCS>

		public bool Equals(ElementInfoCS other)
		{
			// Equality uses FullId alone. Two instances that were never filled both have a null
			// FullId and compare equal.
			return (FullId == other.FullId);
		}

		#endregion Implementation of IEquatable<ElementInfoCS>

		#region Nepanaudoti metodai, jeigu ju nebus net po deslimt metu tai gale istrinsime

		public override int GetHashCode()
		{
			// The hash uses Id, which is part of FullId when SetFullId built it, so instances that
			// are equal under Equals get equal hashes.
			return Id.GetHashCode();
		}
		#endregion
		#region Clonning and others
		/// <summary>
		/// MemberwiseClone makes a shallow copy. Revit element references, the childs list and
		/// AdditionalProperties are shared with the original.
		/// </summary>
		public object Clone() => MemberwiseClone();
		#endregion
		public static DataTable GetElementsDataStructure()
		{
			// The Index column is a string column, so GetElementsData writes the index as text.
			var dt = new DataTable();
			dt.Columns.Add("Index");
			dt.Columns.Add("Element", typeof(Element));
			dt.Columns.Add("FamilyName");
			dt.Columns.Add("TypeName");
			dt.Columns.Add("FamilyTypeName");
			return dt;
		}

		public static DataTable GetElementsData(List<Element> elements, bool useElementNameInstead = false)
		{
			var dt = GetElementsDataStructure();
			// Starts at -1 and is incremented before use, so the first row gets index "0".
			int index = -1;
			foreach (Element element in elements)
			{
				index++;
				// With useElementNameInstead, the element's Name fills all three name columns, and
				// GetFamilyAndTypeInfo is not called.
				if (useElementNameInstead)
				{
					string elementName = element.Name;
					dt.Rows.Add((index).ToString(), element, elementName, elementName, elementName);
				}
				else
				{
					string fam = null;
					string typ = null;
					string familyTypeName = null;
					Autodesk.Revit.DB.Mechanical.Space tempspace = null;
					ElementInfoUtils.GetFamilyAndTypeInfo(element, ref fam, ref typ, ref familyTypeName,
						ref tempspace);
					dt.Rows.Add((index).ToString(), element, fam, typ, familyTypeName);
				}
			}
			return dt;
		}
		/// <summary>
		/// To call after setting document
		/// </summary>
		public void SetDocument()
		{
            // Needs _Element. FullId is refreshed because it depends on the document path.
            Document = Path.GetFileName(_Element.Document.PathName);
			SetFullId();
		}

		public void SetPhase()
        {
            // A null phase leaves the Phase text unchanged.
            Phase phase = PhaseUtils.GetPhase(_Element);
            if (phase != null)
                Phase = phase.Name;
        }

		public void SetCategory()
        {
            if (_Element.Category != null)
				Category = _Element.Category.Name;
		}

		public void SetSpace()
		{
			// Follows the same space steps as Init, but passes true to GetSpace and does not read
			// a family instance's Space property.
			Autodesk.Revit.DB.Mechanical.Space tempSpace = null;
			if (_Element is Autodesk.Revit.DB.Mechanical.Space)
				tempSpace = _Element as Autodesk.Revit.DB.Mechanical.Space;

			// Also sets TypeMark as a side effect of filling the space.
			TypeMark = ElementInfoUtils.GetTypeMarkInfo(_Element);
			if ((_Element is Area) && _Element.Location is Autodesk.Revit.DB.LocationPoint)
			{
				Phase phase = PhaseUtils.GetPhase(_Element);
				if (phase != null)
					tempSpace = _Element.Document.GetSpaceAtPoint(((LocationPoint)_Element.Location).Point, phase);
				else
					tempSpace = _Element.Document.GetSpaceAtPoint(((LocationPoint)_Element.Location).Point);
			}

			try
			{
				if (tempSpace == null)
				{
					// No linked document information is passed, so only the element's own document
					// is searched.
					tempSpace = GetSpace(_Element, null, true);
				}
			}
			catch
			{ }
			if (tempSpace != null)
			{
				SpaceNumber = tempSpace.Number;
				Parameter tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_NAME);
				if (tempParam != null)
					SpaceName = tempParam.AsString();
				tempParam = ParameterUtilsAc.GetParameter(tempSpace, BuiltInParameter.ROOM_ZONE_NAME);
				if (tempParam != null)
					ZoneName = tempParam.AsString();
			}
			if (tempSpace != null)
			{
				_space = tempSpace;
			}

			// The call order of SetSpace and SetRoom matters. SetRoom uses _space for its fallback
			// and SetSpace uses Room for its fallback, so whichever runs second picks up the
			// other's result.
			if ((tempSpace == null && Room != null))
			{
				SetSpaceByRoom();
			}
		}

		public void SetRoom()
		{
            // Passes true for skipIfPhaseNull and no linked documents to the room lookup.
            _room = GetRoom(_Element, null, true);
			// Uses the stored _space, so SetSpace must have run first for this fallback to work.
			if ((Room == null && _space != null))
			{
				if (_space.Room != null)
				{
					_room = _space.Room;
				}
				else
				{
					var roomNumberParameter = ParameterUtilsAc.GetParameter(_space, BuiltInParameter.SPACE_ASSOC_ROOM_NUMBER);
					if (roomNumberParameter != null)
						RoomNumber = roomNumberParameter.AsString();
					var roomNameParameter = ParameterUtilsAc.GetParameter(_space, BuiltInParameter.SPACE_ASSOC_ROOM_NAME);
					if (roomNameParameter != null)
						RoomName = roomNameParameter.AsString();
				}
			}
			if (Room != null)
			{
				RoomId = Room.Id.IntegerValue.ToString();
				var roomDepartmentParameter = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_DEPARTMENT);
				if (roomDepartmentParameter != null)
					Department = roomDepartmentParameter.AsString();
				var roomNameParameter = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NAME);
				if (roomNameParameter != null)
					RoomName = roomNameParameter.AsString();
				var roomNumberParameter = ParameterUtilsAc.GetParameter(Room, BuiltInParameter.ROOM_NUMBER);
				if (roomNumberParameter != null)
					RoomNumber = roomNumberParameter.AsString();
			}
		}

		public void SetLevel()
		{
            // Captures the Level object into _levelObject as Init does, passing true for
            // skipIfPhaseNull.
            Level = LevelUtils.GetLevelName(_Element, ref _levelObject, true, false);

            //Getting host constraint level
            if (Level == null)
            {
                // Unlike Init, SetHostData runs here only when no host is known yet, so host
                // fields already filled are not searched again.
                if (HostElement == null)
                {
                    SetHostData();
                }
                if (HostElement != null)
                {
                    Level = LevelUtils.GetLevelName(HostElement);
                }
            }
        }

		public void SetFamilyType()
		{
			// Must run after SetCategory and SetFamily. Each call adds the category again, so
			// repeated calls stack it, as in "Doors : Doors : D1".
			if (string.IsNullOrEmpty(FamilyTypeName))
				FamilyTypeName = Category;
			else
				FamilyTypeName = Category + " : " + FamilyTypeName;
		}

		/// <summary>
		/// Runs the same classification as Init through GetExternalValue.
		/// </summary>
		public void SetFuncionality()
			=> Functionality = GetExternalValue(_Element);

		public void SetBid_KeyNote()
        {
            // The parameter is read by name. A missing parameter leaves BID_Keynote unchanged.
            var value = ParameterUtilsAc.GetParameterValue(_Element, "BID_Keynote");
            if (value != null)
                BID_Keynote = Convert.ToString(value);
        }

        public void SetBid_Phase()
        {
            var value = ParameterUtilsAc.GetParameterValue(_Element, "BID_Phase");
            if (value != null)
                BID_Phase = Convert.ToString(value);
        }

        public void SetMark()
        {
            var value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.ALL_MODEL_MARK);
            if (value != null)
                Mark = Convert.ToString(value);
        }

        public void SetSystemName()
        {
            // Only SystemName is set; SystemType needs SetSystemType or SetMepSystemNameAndType.
            object value = ParameterUtilsAc.GetParameterValue(_Element, BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
            if (value != null)
                SystemName = Convert.ToString(value);
        }

		/// <summary>
		/// Nuskaito host elemento informacija
		/// </summary>
		public void SetHostInfo()
		{
			// The host search runs only when no host is stored. The mark and type values below are
			// then re-read and overwrite earlier text whenever they are non-null.
			if (HostElement == null)
			{
				SetHostData();
			}
			if(HostElement != null)
            {
				var value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_MARK);
				if (value != null)
					HostMark = Convert.ToString(value);
				Element hostType = ElementInfoUtils.GetObjectTypeAsElement(HostElement);
				if (hostType != null)
				{
					// Passes false, so the five type fields are replaced with this host type's
					// values, as in Init.
					SetSomeHostFields(hostType, false);
					value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.ALL_MODEL_TYPE_MARK);
					if (value != null)
						HostTypeMark = Convert.ToString(value);
					value = ParameterUtilsAc.GetParameterValue(hostType, BuiltInParameter.KEYNOTE_PARAM);
					if (value != null)
						HostTypeKeyNote = Convert.ToString(value);

					try
					{
						value = ParameterUtilsAc.GetParameterValue(HostElement, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
						if (value != null)
							HostComments = Convert.ToString(value);
					}
					catch
					{
					}
				}
			}
		}

		public void SetFamily()
		{
			// _space goes in by reference, so GetFamilyAndTypeInfo may replace the stored space.
			// FamilyTypeName still needs SetFamilyType to add the category.
			ElementInfoUtils.GetFamilyAndTypeInfo(_Element, ref Family, ref Type, ref FamilyTypeName, ref _space, true);
		}

		/// <summary>
		/// TypeMark is read through ElementInfoUtils.GetTypeMarkInfo, the same helper SetSpace
		/// uses.
		/// </summary>
		public void SetTypeMark() => TypeMark = ElementInfoUtils.GetTypeMarkInfo(_Element);

		/// <summary>
		/// Runs the whole mechanical group, so space, zone and system name are refilled along with
		/// the duct system type.
		/// </summary>
		public void SetSystemType() => InitializeMechanicalFields();
	}
}
