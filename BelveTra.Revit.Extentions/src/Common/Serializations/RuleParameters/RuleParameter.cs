/*
 * Holds one configurable rule parameter for XML storage and WinForms grid display: caption, value
 * as text and as a number, unit, data type and optional choices. The runtime Type and the tooltip
 * are left out of the XML. After loading, SetDataFromSerialization rebuilds the type from
 * DataTypeString and turns the stored internal-unit number into display text. The SetDataSource
 * variants turn either the key list or the attached DataSourceData into grid cells. GetValueObject
 * maps a chosen cell value back to its stored object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	public class RuleParameter
	{
		public string Name;
		public string Caption;
		public string Group;
		public string ValueString;
		public string ObjectDisplayName;
		/// <summary>
		/// Not written to XML; DataTypeString carries it across, and SetDataType() restores it.
		/// </summary>
		[XmlIgnore] public Type DataType;
		public string DataTypeString;
		public List<KeyValue> KeyValues;
		public DataSourceData DataSource;
		public bool ManualyAdded = false;
		public bool ReadOnly = false;

		public string Format = "{ 0, 0 }";
		public ForgeTypeId UnitType = new ForgeTypeId();
		public bool Separtator = false;

		[XmlIgnore]
		public string ToolTipDescription
		{ get; set; }
		/// <summary>
		/// Raw value in Revit internal units; ValueString holds its converted display form.
		/// </summary>
		public double ValueDouble;
		public bool Hidden;

		public RuleParameter()
		{
		}

		/// <summary>
		/// Creates the list on first use and keeps duplicate keys.
		/// </summary>
		public void AddKeyValue(string Key, string Value)
		{
			if (KeyValues == null)
				KeyValues = new List<KeyValue>();

			KeyValues.Add(new KeyValue(Key, Value));
		}

		/// <summary>
		/// Stores the full name from Type.ToString(), for example System.Double, which Type.GetType
		/// can resolve back for core types.
		/// </summary>
		public void SetDataType(Type type)
		{
			DataType = type;
			DataTypeString = type.ToString();
		}

		public void SetDataType()
		{
			DataType = Type.GetType(DataTypeString);
		}

		/// <summary>
		/// Replaces the caller's cell with a combo box that stores Key and shows Value; KeyValues
		/// must be non-null.
		/// </summary>
		public void SetDataSource(ref DataGridViewCell cell)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("Key");
			dt.Columns.Add("Value");
			foreach (var keyValue in KeyValues)
			{
				dt.Rows.Add(keyValue.Key, keyValue.Value);
			}

			DataGridViewComboBoxCell newCell = new DataGridViewComboBoxCell
			{
				DataSource = dt,
				ValueMember = "Key",
				DisplayMember = "Value"
			};

			cell = newCell;
		}

		/// <summary>
		/// Binds the combo box to the data source table's default view. SortName, when set, sorts
		/// that shared view, so other bindings to it see the same order.
		/// </summary>
		public void SetDataSource1(ref DataGridViewCell cell)
		{
			DataGridViewComboBoxCell newCell = new DataGridViewComboBoxCell();
			if (DataSource.SortName != null)
				DataSource.DataTable.DefaultView.Sort = DataSource.SortName;
			newCell.DataSource = DataSource.DataTable.DefaultView;
			newCell.ValueMember = DataSource.ValueName;
			newCell.DisplayMember = DataSource.DisplayName;
			cell = newCell;
		}

		/// <summary>
		/// Shows the data source's values as read-only text instead of a choice list.
		/// </summary>
		public void SetDataSource2(ref DataGridViewCell cell)
		{
			cell.Value = DataSource.ValueStrings_ToString();
			cell.ReadOnly = true;
		}

		/// <summary>
		/// Converts the internal value into display units, using Revit rounding when asked. When
		/// conversion throws, it falls back to the raw number; the raw value and the unit are both
		/// kept.
		/// </summary>
		public void SetValueDouble(Document _document, ForgeTypeId unitType, double valueDouble, bool useRevitRounding = false)
		{
			SetDataType(typeof(double));

			double dCalcValue = 0;

			if (useRevitRounding)
			{
				try
				{
					dCalcValue = MyUnit.ConvertFromApiWithRounding(valueDouble, unitType, _document);
				}
				catch
				{
					dCalcValue = valueDouble;
				}
			}
			else
			{
				try
				{
					dCalcValue = MyUnit.CovertFromAPI(_document, unitType, valueDouble);
				}
				catch
				{
					dCalcValue = valueDouble;
				}
			}
			ValueString = Convert.ToString(dCalcValue);
			this.ValueDouble = valueDouble;
			this.UnitType = unitType;
		}

		/// <summary>
		/// Looks up fieldValue in the value column and returns the object column of the single
		/// matching row. No match, several matches or a missing source give null.
		/// </summary>
		public object GetValueObject(string fieldValue)
		{
			try
			{
				//Отфильтруем только его и возьмем соответствующее ему значение
				if (this.DataSource != null)
				{
					if (this.DataSource.DataTable != null)
					{
						DataView dv = DataSetUtilities.GetDataView(this.DataSource.DataTable, this.DataSource.ValueName, fieldValue);
						if (dv.Count == 1)
						{
							return dv[0][this.DataSource.ObjectValueName];
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Called after XML loading. Only a valid unit type rebuilds ValueString, rounded to three
		/// decimals; for example, 1.23456 becomes 1.235. A failed conversion rounds the raw
		/// internal number.
		/// </summary>
		public void SetDataFromSerialization(Document document)
		{
			// Not binary serializable property
			this.DataType = Type.GetType(DataTypeString);

			if (MyUnit.IsValidUnitType(UnitType))
			{
				double dCalcValue = ValueDouble;
				try
				{
					dCalcValue = MyUnit.CovertFromAPI(document, UnitType, ValueDouble);
				}
				catch
				{
				}

				ValueString = (Math.Round(dCalcValue, 3).ToString());
			}
		}

		/// <summary>
		/// Needs DataSource to be set; the cell text becomes the value found by its display name.
		/// </summary>
		public void UpdateDataSource(string caption)
		{
			// Вытащит уже готовенькие ключ и знаечния что надо.
			var valueByKeyName = DataSource.GetValueByDisplayName();

			// Обновим название, вдруг оно отличается
			this.Caption = caption;

			// и тип данных (на всякий случай)
			SetDataType(typeof(DataSourceData));

			// И значение, которое положим в ячейку
			ValueString = valueByKeyName;
		}
	}
}
