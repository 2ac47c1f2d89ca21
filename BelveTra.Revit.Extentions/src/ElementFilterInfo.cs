/*
 * Holds string criteria for selecting Revit-style elements (phase, level, room, space, host,
 * system and more) plus two integer category ids, and turns them into a DataTable RowFilter
 * expression. Instances can be filled from a DataRow by matching column names to property names,
 * copied with Clone, and compared property by property. GetRowFilter walks the public string
 * properties by reflection and hands each non-null value to FormFieldRowFilterPart, which joins
 * the terms with " AND " in the shared _rowFilterSB builder; GetRowFilter then clears that
 * builder. The value "<Empty>" becomes DBNull.Value before formatting, and GetHashCode is built
 * from the filter text plus CategoryId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions;

public class ElementFilterInfo : IEquatable<ElementFilterInfo>, ICloneable
{
	/// <summary>
	/// Collects filter terms during one GetRowFilter run; null means no term has been written yet,
	/// which decides whether " AND " goes before the next term.
	/// </summary>
	private StringBuilder _rowFilterSB;

	private string _Phase;

	private string _Level;

	private string _Department;

	private string _RoomName;

	private string _Category;

	private string _Family;

	private string _ObjectType;

	private string _RoomNumber;

	private string _SpaceName;

	private string _SpaceNumber;

	private string _ElementId;

	private string _ZoneName;

	private string _Functionality;

	private string _SystemType;

	private string _SystemName;

	private string _LevelSection;

	private string _HostId;

	private string _HostType;

	private string _HostFamily;

	private string _HostMark;

	private string _Mark;

	private string _Document;

	/// <summary>
	/// Both ids start as int.MinValue, which stands for "unset"; IsEmpty tests HostCategoryId
	/// against that value.
	/// </summary>
	private int _HostCategoryId;

	private int _CategoryId;

	private string _BID_Phase;

	private string _BID_Keynote;

	public string Document
	{
		get
		{
			return _Document;
		}
		set
		{
			_Document = value;
		}
	}

	public int HostCategoryId
	{
		get
		{
			return _HostCategoryId;
		}
		set
		{
			_HostCategoryId = value;
		}
	}

	public int CategoryId
	{
		get
		{
			return _CategoryId;
		}
		set
		{
			_CategoryId = value;
		}
	}

	public string Phase
	{
		get
		{
			return _Phase;
		}
		set
		{
			_Phase = value;
		}
	}

	public string Level
	{
		get
		{
			return _Level;
		}
		set
		{
			_Level = value;
		}
	}

	public string Department
	{
		get
		{
			return _Department;
		}
		set
		{
			_Department = value;
		}
	}

	public string RoomName
	{
		get
		{
			return _RoomName;
		}
		set
		{
			_RoomName = value;
		}
	}

	public string Category
	{
		get
		{
			return _Category;
		}
		set
		{
			_Category = value;
		}
	}

	public string Family
	{
		get
		{
			return _Family;
		}
		set
		{
			_Family = value;
		}
	}

	/// <summary>
	/// Backed by _ObjectType, but reflection uses the property name, so DataRow columns and row
	/// filter terms must be called "Type".
	/// </summary>
	public string Type
	{
		get
		{
			return _ObjectType;
		}
		set
		{
			_ObjectType = value;
		}
	}

	public string RoomNumber
	{
		get
		{
			return _RoomNumber;
		}
		set
		{
			_RoomNumber = value;
		}
	}

	public string SpaceName
	{
		get
		{
			return _SpaceName;
		}
		set
		{
			_SpaceName = value;
		}
	}

	public string SpaceNumber
	{
		get
		{
			return _SpaceNumber;
		}
		set
		{
			_SpaceNumber = value;
		}
	}

	public string Functionality
	{
		get
		{
			return _Functionality;
		}
		set
		{
			_Functionality = value;
		}
	}

	public string HostType
	{
		get
		{
			return _HostType;
		}
		set
		{
			_HostType = value;
		}
	}

	public string HostFamily
	{
		get
		{
			return _HostFamily;
		}
		set
		{
			_HostFamily = value;
		}
	}

	public string Mark
	{
		get
		{
			return _Mark;
		}
		set
		{
			_Mark = value;
		}
	}

	public string SystemType
	{
		get
		{
			return _SystemType;
		}
		set
		{
			_SystemType = value;
		}
	}

	public string SystemName
	{
		get
		{
			return _SystemName;
		}
		set
		{
			_SystemName = value;
		}
	}

	public string LevelSection
	{
		get
		{
			return _LevelSection;
		}
		set
		{
			_LevelSection = value;
		}
	}

	public string HostID
	{
		get
		{
			return _HostId;
		}
		set
		{
			_HostId = value;
		}
	}

	public string HostMark
	{
		get
		{
			return _HostMark;
		}
		set
		{
			_HostMark = value;
		}
	}

	/// <summary>
	/// Backed by _ElementId; matching columns and filter terms use the name "Id".
	/// </summary>
	public string Id
	{
		get
		{
			return _ElementId;
		}
		set
		{
			_ElementId = value;
		}
	}

	public string ZoneName
	{
		get
		{
			return _ZoneName;
		}
		set
		{
			_ZoneName = value;
		}
	}

	public string BID_Keynote
	{
		get
		{
			return _BID_Keynote;
		}
		set
		{
			_BID_Keynote = value;
		}
	}

	public string BID_Phase
	{
		get
		{
			return _BID_Phase;
		}
		set
		{
			_BID_Phase = value;
		}
	}

	/// <summary>
	/// The explicit interface member goes through IClonable_Clone to the typed Clone, so every path
	/// returns the same field-by-field copy.
	/// </summary>
	object ICloneable.Clone()
	{
		return IClonable_Clone();
	}

	public object IClonable_Clone()
	{
		return Clone();
	}

	/// <summary>
	/// Copies every public property, including the two integer ids. _rowFilterSB is not copied, so
	/// the copy starts with no pending filter text.
	/// </summary>
	public ElementFilterInfo Clone()
	{
		ElementFilterInfo result = new ElementFilterInfo();
		result.Category = Category;
		result.Department = Department;
		result.Type = Type;
		result.Level = Level;
		result.Phase = Phase;
		result.RoomName = RoomName;
		result.Family = Family;
		result.RoomNumber = RoomNumber;
		result.SpaceName = SpaceName;
		result.Id = Id;
		result.ZoneName = ZoneName;
		result.SpaceNumber = SpaceNumber;
		result.Functionality = Functionality;
		result.HostFamily = HostFamily;
		result.HostType = HostType;
		result.Document = Document;
		result.HostCategoryId = HostCategoryId;
		result.CategoryId = CategoryId;
		result.Mark = Mark;
		result.SystemType = SystemType;
		result.SystemName = SystemName;
		result.LevelSection = LevelSection;
		result.HostID = HostID;
		result.HostMark = HostMark;
		result.BID_Keynote = BID_Keynote;
		result.BID_Phase = BID_Phase;
		return result;
	}

	/// <summary>
	/// True only when every string property is null or empty, HostCategoryId is still int.MinValue
	/// and both BID values are empty. CategoryId is not checked, so a fresh instance with only
	/// CategoryId = 5 still counts as empty.
	/// </summary>
	public bool IsEmpty()
	{
		if (string.IsNullOrEmpty(Phase))
		{
			if (string.IsNullOrEmpty(Level) && string.IsNullOrEmpty(Department) && string.IsNullOrEmpty(RoomName) && string.IsNullOrEmpty(Category) && string.IsNullOrEmpty(Type) && string.IsNullOrEmpty(Family) && string.IsNullOrEmpty(SpaceName) && string.IsNullOrEmpty(RoomNumber) && string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(ZoneName) && string.IsNullOrEmpty(SpaceNumber) && string.IsNullOrEmpty(Functionality) && string.IsNullOrEmpty(HostType) && string.IsNullOrEmpty(HostFamily) && string.IsNullOrEmpty(Document) && string.IsNullOrEmpty(Mark) && string.IsNullOrEmpty(SystemType) && string.IsNullOrEmpty(SystemName) && string.IsNullOrEmpty(LevelSection) && string.IsNullOrEmpty(HostID) && HostCategoryId == int.MinValue && string.IsNullOrEmpty(HostFamily) && string.IsNullOrEmpty(HostType) && string.IsNullOrEmpty(HostMark))
			{
				return string.IsNullOrEmpty(BID_Keynote) && string.IsNullOrEmpty(BID_Phase);
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Built from the table-less row filter, so every non-null string property and CategoryId feed
	/// the hash; for example Level = "L1" and CategoryId = 7 hash the filter text for Level
	/// followed by "7".
	/// </summary>
	public override int GetHashCode()
	{
		return (GetRowFilter() + CategoryId.ToString()).GetHashCode();
	}

	public override bool Equals(object obj)
	{
		if (obj is ElementFilterInfo other)
		{
			return Equals(other);
		}
		return false;
	}

	/// <summary>
	/// Every property is compared with Operators.CompareString in binary mode: case-sensitive and
	/// ordinal, with null treated as an empty string, so null and "" compare equal. The other
	/// instance must not be null, because its properties are read directly.
	/// </summary>
	public bool Equals(ElementFilterInfo other)
	{
		if (Operators.CompareString(Phase, other.Phase, TextCompare: false) == 0 && Operators.CompareString(Level, other.Level, TextCompare: false) == 0 && Operators.CompareString(Department, other.Department, TextCompare: false) == 0 && Operators.CompareString(RoomName, other.RoomName, TextCompare: false) == 0 && Operators.CompareString(Category, other.Category, TextCompare: false) == 0 && Operators.CompareString(Type, other.Type, TextCompare: false) == 0 && Operators.CompareString(Family, other.Family, TextCompare: false) == 0 && Operators.CompareString(SpaceName, other.SpaceName, TextCompare: false) == 0 && Operators.CompareString(RoomNumber, other.RoomNumber, TextCompare: false) == 0 && Operators.CompareString(Id, other.Id, TextCompare: false) == 0 && Operators.CompareString(ZoneName, other.ZoneName, TextCompare: false) == 0 && Operators.CompareString(SpaceNumber, other.SpaceNumber, TextCompare: false) == 0 && Operators.CompareString(Functionality, other.Functionality, TextCompare: false) == 0 && Operators.CompareString(HostType, other.HostType, TextCompare: false) == 0 && Operators.CompareString(HostFamily, other.HostFamily, TextCompare: false) == 0 && Operators.CompareString(Document, other.Document, TextCompare: false) == 0 && Operators.CompareString(BID_Keynote, other.BID_Keynote, TextCompare: false) == 0 && Operators.CompareString(BID_Phase, other.BID_Phase, TextCompare: false) == 0 && Operators.CompareString(Mark, other.Mark, TextCompare: false) == 0 && Operators.CompareString(SystemType, other.SystemType, TextCompare: false) == 0 && Operators.CompareString(SystemName, other.SystemName, TextCompare: false) == 0 && Operators.CompareString(LevelSection, other.LevelSection, TextCompare: false) == 0 && Operators.CompareString(HostID, other.HostID, TextCompare: false) == 0 && HostCategoryId == other.HostCategoryId && Operators.CompareString(HostFamily, other.HostFamily, TextCompare: false) == 0 && Operators.CompareString(HostType, other.HostType, TextCompare: false) == 0)
		{
			return Operators.CompareString(HostMark, other.HostMark, TextCompare: false) == 0 && CategoryId == other.CategoryId;
		}
		return false;
	}

	[Obsolete("User overload with DataTable - to get a valid rowfilter")]
	public string GetRowFilter()
	{
		// With no table, no column check is made, so every string property with a non-null value
		// becomes a term.
		DataTable tableToFilter = null;
		return GetRowFilter(tableToFilter);
	}

	/// <summary>
	/// Only string properties are used, and when a table is given, only those whose name is one of
	/// its columns. Example: Level = "L1", Category = "&lt;Empty&gt;" and all else null gives two
	/// terms joined as "&lt;Level term&gt; AND &lt;Category term&gt;", each formatted by
	/// MyDataSet.GetString4RowFilter. Term order follows the order in which reflection returns the
	/// properties.
	/// </summary>
	public string GetRowFilter(DataTable tableToFilter)
	{
		PropertyInfo[] properties = GetType().GetProperties();
		foreach (PropertyInfo propertyInfo in properties)
		{
			if (propertyInfo.PropertyType == typeof(string) && (tableToFilter == null || tableToFilter.Columns.Contains(propertyInfo.Name)))
			{
				FormFieldRowFilterPart(Conversions.ToString(propertyInfo.GetValue(this, null)), propertyInfo.Name);
			}
		}
		// When no property produced a term, the builder is still null and the result is an empty
		// string.
		string result = ((_rowFilterSB == null) ? string.Empty : _rowFilterSB.ToString());
		// Clearing the builder makes the next call start from nothing instead of appending to the
		// old expression.
		_rowFilterSB = null;
		return result;
	}

	private void FormFieldRowFilterPart(string fieldValue, string fieldName)
	{
		object objectValue = RuntimeHelpers.GetObjectValue(GetFieldValueForDb(fieldValue));
		// A null value means the criterion is unset and adds no term. An empty string is not null,
		// so it still yields a term.
		if (objectValue == null)
		{
			return;
		}
		if (_rowFilterSB == null)
		{
			_rowFilterSB = new StringBuilder();
		}
		else
		{
			_rowFilterSB.Append(" AND ");
		}
		_rowFilterSB.Append(MyDataSet.GetString4RowFilter(fieldName, RuntimeHelpers.GetObjectValue(objectValue)));
	}

	/// <summary>
	/// Maps the "&lt;Empty&gt;" token to DBNull.Value so it reaches GetString4RowFilter as a
	/// database null. Null stays null and means "no term"; any other string passes through
	/// unchanged.
	/// </summary>
	private static object GetFieldValueForDb(string fieldValue)
	{
		object result = null;
		if (fieldValue != null)
		{
			if (fieldValue.Equals("<Empty>"))
			{
				result = DBNull.Value;
			}
			else
			{
				result = fieldValue;
			}
		}
		return result;
	}

	public ElementFilterInfo()
	{
		_HostCategoryId = int.MinValue;
		_CategoryId = int.MinValue;
	}

	/// <summary>
	/// Sets a property for each column whose name matches a public property name exactly; the match
	/// is case-sensitive, so a "HostId" column is ignored while "HostID" is used. DBNull cells are
	/// stored as string.Empty, and columns with no matching property are skipped.
	/// </summary>
	public ElementFilterInfo(DataRow row)
	{
		_HostCategoryId = int.MinValue;
		_CategoryId = int.MinValue;
		IEnumerable<string> propertyNames = from p in GetType().GetProperties()
			select p.Name;
		foreach (DataColumn dataColumn in row.Table.Columns)
		{
			if (propertyNames.Contains(dataColumn.ColumnName))
			{
				// GetProperty is called again for each column, and SetValue needs a value
				// assignable to the property's type, such as an int for CategoryId.
				GetType().GetProperty(dataColumn.ColumnName).SetValue(this, RuntimeHelpers.GetObjectValue(row[dataColumn.ColumnName] is DBNull ? ((object)string.Empty) : row[dataColumn.ColumnName]), null);
			}
		}
	}
}
