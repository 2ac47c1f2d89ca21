/*
 * Computes an opening area (doors and windows) and a finished and rough floor elevation for each
 * room of the active Revit document, and writes them into room parameters the user picks. Each
 * command first calls LoadConfigurationData, which gathers rooms with their related doors, windows
 * and floors through GetRoomsData. It also builds the DataSet of material, room-name and parameter
 * tables kept in dataTables. The saved RuleParameterSet is then deserialized against those tables,
 * and CalculateArea or CalculateFloors walks the related-element lists grouped by room UniqueId.
 * Configuration shows a grid form whose rows are coloured by SetGridApearance and whose list cells
 * open a selection dialog. Most failures are caught and turned into Result.Failed, null or no
 * action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Global;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace BelveTra.Revit.Extentions.Calculate.Areas
{
    /// <summary>
    /// One instance is bound to the document that was active when it was constructed; dataTables is
    /// per-instance state that must be rebuilt by LoadConfigurationData before any rule parameter
    /// set is created or deserialized.
    /// </summary>
    public class AreasCalculator : IMulticonfigurationController
    {
      #region Public Members

      /// <summary>
      /// Each string serves as the RuleParameter.Name matched by GetRuleParameter and GetRow. For
      /// list-type parameters it is also the TableName of the matching DataTable in dataTables, so
      /// a name and its table must stay identical.
      /// </summary>
      public static string DoorsMaterial_RuleParameterName = "DoorsMaterial";
      public static string FloorsMaterial_RuleParameterName = "FloorsMaterial";
      public static string IncludedDoors_RuleParameterName = "IncludedDoors";
      public static string IncludedWindows_RuleParameterName = "IncludedWindows";
      public static string RoomsNameExcluded_RuleParameterName = "RoomsNameExcluded";
      public static string RoomParameter_RuleParameterName = "RoomParameter";
      /// <summary>
      /// The stored string, not the field name, is what lookups compare, and it has no "Top"
      /// suffix; changing it would stop previously serialized sets from resolving this row.
      /// </summary>
      public static string RoomParameter4FloorAltitudeTop_RuleParameterName = "RoomParameter4FloorAltitude";
      public static string RoomParameter4FloorAltitudeRough_RuleParameterName = "RoomParameter4FloorAltitudeRough";
      public static string WidthHeightDoors_RuleParameterName = "WidthHeightDoors";
      public static string WidthHeightWindows_RuleParameterName = "WidthHeightWindows";
      public static string WindowsMaterial_RuleParameterName = "WindowsMaterial";

      #endregion

      #region Private Members

      private Autodesk.Revit.UI.UIApplication _uiApp;
      private Document _document;
      private string _transactionName;
      /// <summary>
      /// Base name handed to every Serialize and Deserialize call; the static Deserialize at the
      /// start of each command gets it with ".xml" appended, while the instance-level helpers pass
      /// it bare.
      /// </summary>
      private string _serializationName = "_AreasCalculator5";
      private string _multiconfigurationFolder = "AC5";
      /// <summary>
      /// Source of the RuleParameterSetSet read by ChangeConfigurationName and
      /// GetConfigurationName; while it is null those methods fall into their catch blocks and
      /// return false or an empty string.
      /// </summary>
      private FormRuleParameterSetSet _formRuleParameterSetSet = null;
      /// <summary>
      /// Null until LoadConfigurationData runs; InitDefaultSet indexes its tables directly and the
      /// Deserialize helpers bind selections to them, so both depend on that call having completed
      /// first.
      /// </summary>
      private System.Data.DataSet dataTables = null;
      #endregion

      #region Constructors
      /// <summary>
      /// ActiveUIDocument must be non-null at this point, otherwise reading its Document throws and
      /// no instance is created.
      /// </summary>
      public AreasCalculator(UIApplication uiApp, string transactionName)
        : base()
      {
        _transactionName = transactionName;
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;
      }
      #endregion

      #region Public Methods

      /// <summary>
      /// Runs the area update in a fixed order: confirm a saved configuration exists, scan rooms
      /// and build dataTables, reload the set bound to those tables, check the area parameter, then
      /// compute. Any exception along the way is swallowed and reported only as Result.Failed.
      /// </summary>
      public Autodesk.Revit.UI.Result CommandUpdateArea()
      {
        try
        {
          // Checks for a saved configuration before the costly room scan; the object read here is
          // discarded and replaced after dataTables exists.
          var rps = Common.Serializations.RuleParameters.RuleParameterSet.Deserialize(this._serializationName + ".xml");
          if (rps == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          List<RelatedElementsList> relatedElementsList = null;
          bool canceled = false;
          // trySelected is true, so selected rooms are used when the selection holds any;
          // otherwise every placed room in the document is processed.
          Result res = LoadConfigurationData(ref relatedElementsList, true, ref canceled);
          if (res != Result.Succeeded)
          {
            // canceled is set only when the user stops the progress bar in GetRoomsData; in that
            // case the failure is silent instead of showing the no-data message.
            if (!canceled)
              MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoDataToProcess"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          // Deserialized again now that dataTables holds the current tables, so the data sources
          // can hand back the live ParameterInfo and Material objects for the stored selections.
          rps = DeserializeRuleParameterSet();
          if (rps == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          // Yields null when the stored selection no longer matches any row of the RoomParameter
          // table, for example after the parameter was removed from the Rooms category.
          var pi = rps.GetRuleParameter(RoomParameter_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
          if (pi == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForArea"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          // CalculateArea resolves the parameter again by itself; the check above only decides
          // whether to warn the user and stop before writing anything.
          this.CalculateArea(relatedElementsList, rps);
          return Result.Succeeded;
        }
        catch (Exception) { }
        return Result.Failed;
      }

      /// <summary>
      /// Same sequence as CommandUpdateArea, but both the top and the rough elevation parameters
      /// must resolve before CalculateFloors runs.
      /// </summary>
      public Autodesk.Revit.UI.Result CommandUpdateFloorElevations()
      {
        try
        {
          var rps = Common.Serializations.RuleParameters.RuleParameterSet.Deserialize(this._serializationName + ".xml");
          if (rps == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          // Despite its name, this receives the door, window and floor lists of every processed
          // room; CalculateFloors picks out the floor lists itself.
          List<RelatedElementsList> relDoorsL = null;
          bool canceled = false;
          Result res = LoadConfigurationData(ref relDoorsL, true, ref canceled);
          if (res != Result.Succeeded)
          {
            if (!canceled)
              MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoDataToProcess"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          rps = DeserializeRuleParameterSet();
          if (rps == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          var piTop = rps.GetRuleParameter(RoomParameter4FloorAltitudeTop_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
          if (piTop == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForFloorAltitude"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          var piRough = rps.GetRuleParameter(RoomParameter4FloorAltitudeRough_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
          if (piRough == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForFloorRoughAltitude"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }
          this.CalculateFloors(relDoorsL, rps);
          return Result.Succeeded;
        }
        catch (Exception) { }
        return Result.Failed;
      }

      /// <summary>
      /// Opens the configuration grid in a loop. A Refresh exit rebuilds the set and the form from
      /// disk, OK saves the edited set, and any other exit returns Failed without saving.
      /// </summary>
      public Autodesk.Revit.UI.Result Configuration()
      {
        try
        {
          List<RelatedElementsList> relatedElementsList = null;
          bool canceled = false;
          // config is true, so materials come from every door, window and floor in the document
          // and room names are collected, instead of only those related to rooms; the
          // related-element list stays null.
          Result res = LoadConfigurationData(ref relatedElementsList, false, ref canceled, true);
          if (res != Result.Succeeded) return Result.Failed;

          var start = new Point(0, 0);
          while (true)
          {
            RuleParameterSet ruleParameterSet = DeserializeRuleParameterSet();
            if (ruleParameterSet == null)
            {
              // With no saved set, a default set built from the fresh dataTables is written to
              // disk immediately, so the next pass and the commands find one.
              ruleParameterSet = InitDefaultSet();
              ruleParameterSet.Serialize(this._serializationName);
            }

            FormExtendedRuleParameters frmRPS = new FormExtendedRuleParameters(ruleParameterSet, _transactionName, false, _document, null);
            frmRPS.HideButtons();
            frmRPS.LocateOnMousePoint = true;
            frmRPS.Height = 420;
            // The click handler opens the material or room-name picker, the validator rejects a
            // set lacking any of the three room parameters, and CellFormatting repaints row states
            // on every formatting pass.
            frmRPS.ExternalCellClickEventHandler += new DataGridViewCellEventHandler(dgData_CellClick);
            frmRPS.ExternalFormValidator += ValidateRuleParameterSet;
            frmRPS.dgData.CellFormatting += dgData_CellFormatting;
            // The progress window opened by LoadConfigurationData is hidden before the modal
            // dialog is shown.
            Progress.Hide();
            frmRPS.ShowDialog();
            // On Refresh the loop rereads the saved set, so edits made in the closed dialog that
            // were never saved are dropped.
            if (frmRPS.ExitCode == FormExitCodes.Refresh)
            {
              start = _formRuleParameterSetSet.Location;
              _formRuleParameterSetSet = null;
              continue;
            }
            if (frmRPS.DialogResult == DialogResult.OK)
            {
              // Saves the same set object that was passed to the form, which holds the user's
              // edits after OK.
              ruleParameterSet.Serialize(this._serializationName);
              return Result.Succeeded;
            }
            return Result.Failed;
          }
        }
        catch (Exception) { return Result.Failed; }
      }

      /// <summary>
      /// Because formatting events fire whenever cells are painted, the colours and read-only flags
      /// follow checkbox changes without a separate change handler.
      /// </summary>
      private void dgData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
      {
        DataGridView dataGridView = sender as DataGridView;
        this.SetGridApearance(ref dataGridView);
      }

      private void f_Shown(object sender, EventArgs e)
      {
        FormExtendedRuleParameters frp = sender as FormExtendedRuleParameters;
        if (frp == null) return;
        this.SetGridApearance(ref frp.dgData);
      }

      /// <summary>
      /// Applies one of three states per category from its Included and WidthxHeight checkboxes.
      /// Included plus WidthxHeight leaves the size row editable and tints the material row pink,
      /// since CalculateArea then ignores materials. Included alone leaves both rows white. Not
      /// included tints both pink and locks the size row. Convert.ToBoolean reads null as false and
      /// "True" as true. A missing row makes a lookup null, and the exception ends the method with
      /// partial styling.
      /// </summary>
      private void SetGridApearance(ref DataGridView dataGridView)
      {
        try
        {
          DataGridViewRow incD = this.GetRow(dataGridView, IncludedDoors_RuleParameterName);
          DataGridViewRow whD = this.GetRow(dataGridView, WidthHeightDoors_RuleParameterName);
          DataGridViewRow mD = this.GetRow(dataGridView, DoorsMaterial_RuleParameterName);

          DataGridViewRow incW = this.GetRow(dataGridView, IncludedWindows_RuleParameterName);
          DataGridViewRow whW = this.GetRow(dataGridView, WidthHeightWindows_RuleParameterName);
          DataGridViewRow mW = this.GetRow(dataGridView, WindowsMaterial_RuleParameterName);

          if (Convert.ToBoolean(incD.Cells["Value"].Value)
              && Convert.ToBoolean(whD.Cells["Value"].Value))
          {
            whD.DefaultCellStyle.BackColor = Color.White;
            whD.Cells["Value"].ReadOnly = false;
            mD.DefaultCellStyle.BackColor = Color.LightPink;
          }
          else if (Convert.ToBoolean(incD.Cells["Value"].Value))
          {
            whD.DefaultCellStyle.BackColor = Color.White;
            whD.Cells["Value"].ReadOnly = false;
            mD.DefaultCellStyle.BackColor = Color.White;
          }
          else
          {
            whD.DefaultCellStyle.BackColor = Color.LightPink;
            whD.Cells["Value"].ReadOnly = true;
            mD.DefaultCellStyle.BackColor = Color.LightPink;
          }

          if (Convert.ToBoolean(incW.Cells["Value"].Value)
              && Convert.ToBoolean(whW.Cells["Value"].Value))
          {
            whW.DefaultCellStyle.BackColor = Color.White;
            whW.Cells["Value"].ReadOnly = false;
            mW.DefaultCellStyle.BackColor = Color.LightPink;
          }
          else if (Convert.ToBoolean(incW.Cells["Value"].Value))
          {
            whW.DefaultCellStyle.BackColor = Color.White;
            whW.Cells["Value"].ReadOnly = false;
            mW.DefaultCellStyle.BackColor = Color.White;
          }
          else
          {
            whW.DefaultCellStyle.BackColor = Color.LightPink;
            whW.Cells["Value"].ReadOnly = true;
            mW.DefaultCellStyle.BackColor = Color.LightPink;
          }
        }
        catch (Exception) { }
      }

      /// <summary>
      /// Opens the multi-select dialog for rule parameters backed by a DataSet. Material rows are
      /// blocked under exactly the conditions SetGridApearance tints them pink: category not
      /// included, or WidthxHeight checked. The row is taken from CurrentCell rather than the
      /// event's row index.
      /// </summary>
      private void dgData_CellClick(object sender, DataGridViewCellEventArgs e)
      {
        try
        {
          DataGridView dgv = sender as DataGridView;
          if (dgv == null) return;
          RuleParameter rp = dgv.CurrentCell.OwningRow.Cells["RuleParameter"].Value as RuleParameter;
          if (rp != null)
          {
            if (rp.DataSource != null
              && (rp.DataSource.DataSourceType == DataSourceDataType.DataSet))
            {
              if (rp.Name == DoorsMaterial_RuleParameterName)
              {
                DataGridViewRow incD = this.GetRow(dgv, IncludedDoors_RuleParameterName);
                DataGridViewRow whD = this.GetRow(dgv, WidthHeightDoors_RuleParameterName);
                DataGridViewRow mD = this.GetRow(dgv, DoorsMaterial_RuleParameterName);

                if (!Convert.ToBoolean(incD.Cells["Value"].Value)) return;
                if (Convert.ToBoolean(whD.Cells["Value"].Value)) return;
              }
              if (rp.Name == WindowsMaterial_RuleParameterName)
              {
                DataGridViewRow incW = this.GetRow(dgv, IncludedWindows_RuleParameterName);
                DataGridViewRow whW = this.GetRow(dgv, WidthHeightWindows_RuleParameterName);
                DataGridViewRow mW = this.GetRow(dgv, WindowsMaterial_RuleParameterName);

                if (!Convert.ToBoolean(incW.Cells["Value"].Value)) return;
                if (Convert.ToBoolean(whW.Cells["Value"].Value)) return;
              }

              // After the dialog closes with OK, the rows of the Selected_TableName table in the
              // parameter's DataSet are read as the user's choice.
              SelectForm sfm = new SelectForm(ref rp.DataSource.DataSet, rp.DataSource.DataTableName, RuleParameterSet.Selected_TableName);
              string ch = "Material";
              // Only the room-name list is labelled "Room Name"; the door, window and floor
              // material lists all use "Material".
              if (rp.DataSource.DataTableName == RoomsNameExcluded_RuleParameterName) ch = "Room Name";
              sfm.VisibleColumns = new string[] { "FamilyTypeName" };
              sfm.VisibleColumnsHeaders = new string[] { ch };
              sfm.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
              sfm.HidePanelMove();
              DialogResult res = sfm.ShowDialog();
              if (res == DialogResult.OK)
              {
                // The list is replaced, not appended to, so items the user deselected drop out; an
                // empty selection leaves an empty list and an empty cell string.
                rp.DataSource.ValueStrings = new List<string>();
                foreach (System.Data.DataRow row in rp.DataSource.DataSet.Tables[RuleParameterSet.Selected_TableName].Rows)
                {
                  rp.DataSource.ValueStrings.Add(row[rp.DataSource.DisplayName].ToString());
                }
                rp.ValueString = rp.DataSource.ValueStrings_ToString();
                dgv.CurrentCell.OwningRow.Cells["Value"].Value = rp.ValueString;
              }
            }
          }
        }
        catch (Exception) { }
      }

      /// <summary>
      /// Linear scan comparing RuleParameter.Name; returns null when no row matches. If a row holds
      /// no RuleParameter, rp is null, the resulting exception ends the scan and null is returned
      /// even if a later row would match.
      /// </summary>
      private DataGridViewRow GetRow(DataGridView dataGridView, string rpName)
      {
        try
        {
          foreach (DataGridViewRow row in dataGridView.Rows)
          {
            RuleParameter rp = row.Cells["RuleParameter"].Value as RuleParameter;
            if (rp.Name == rpName)
            {
              return row;
            }
          }
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Builds the default grid in display order: a Doors section, a Windows section, a common
      /// section with the area parameter and excluded room names, and a Floors section with the top
      /// and rough elevation parameters and floor materials. Separator rows are read-only string
      /// rows. Every list row takes its choices from dataTables, so LoadConfigurationData must have
      /// filled it.
      /// </summary>
      private RuleParameterSet InitDefaultSet()
      {
        var rps = new RuleParameterSet()
        {
          CaptionWidth = 200,
          RuleParameters = new List<RuleParameter>()
        };

        var rpS = new RuleParameter()
        {
          Name = "separatorDoors",
          Caption = Localization.GetString("labelDoors"),
          ValueString = "",
          ReadOnly = true,
          Separtator = true
        };
        rpS.SetDataType(typeof(string));
        rps.RuleParameters.Add(rpS);

        // Defaults are the string "True" for both Included and WidthxHeight on doors and windows,
        // so a fresh configuration measures openings by width times height and shows the material
        // rows pink.
        var rp = new RuleParameter()
        {
          Name = IncludedDoors_RuleParameterName,
          Caption = Localization.GetString("labelIncluded"),
          ValueString = true.ToString()
        };
        rp.SetDataType(typeof(bool));
        rps.RuleParameters.Add(rp);

        rp = new RuleParameter()
        {
          Name = WidthHeightDoors_RuleParameterName,
          Caption = Localization.GetString("globalCaptionWidthxHeight"),
          ValueString = true.ToString()
        };
        rp.SetDataType(typeof(bool));
        rps.RuleParameters.Add(rp);

        rp = rps.AddRuleParameter1(
          DoorsMaterial_RuleParameterName,
          Localization.GetString("labelDoorsMaterials"),
          dataTables.Tables[DoorsMaterial_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rpS = new RuleParameter()
        {
          Name = "separatorWindows",
          Caption = Localization.GetString("labelWindows"),
          ValueString = "",
          ReadOnly = true,
          Separtator = true
        };
        rpS.SetDataType(typeof(string));
        rps.RuleParameters.Add(rpS);

        rp = new RuleParameter()
        {
          Name = IncludedWindows_RuleParameterName,
          Caption = Localization.GetString("labelIncluded"),
          ValueString = true.ToString()
        };
        rp.SetDataType(typeof(bool));
        rps.RuleParameters.Add(rp);

        rp = new RuleParameter()
        {
          Name = WidthHeightWindows_RuleParameterName,
          Caption = Localization.GetString("globalCaptionWidthxHeight"),
          ValueString = true.ToString()
        };
        rp.SetDataType(typeof(bool));
        rps.RuleParameters.Add(rp);

        rp = rps.AddRuleParameter1(
          WindowsMaterial_RuleParameterName,
          Localization.GetString("labelWindowsMaterial"),
          dataTables.Tables[WindowsMaterial_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rpS = new RuleParameter()
        {
          Name = "separatorCommon",
          Caption = Localization.GetString("labelCommonDoorsWindows"),
          ValueString = "",
          ReadOnly = true,
          Separtator = true
        };
        rpS.SetDataType(typeof(string));
        rps.RuleParameters.Add(rpS);

        rps.AddRuleParameter(
          RoomParameter_RuleParameterName,
          Localization.GetString("labelRoomParameterArea"),
          dataTables.Tables[RoomParameter_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rps.AddRuleParameter1(
          RoomsNameExcluded_RuleParameterName,
          Localization.GetString("labelExcludeRoomsNames"),
          dataTables.Tables[RoomsNameExcluded_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rpS = new RuleParameter()
        {
          Name = "separatorFloors",
          Caption = Localization.GetString("labelFloors"),
          ValueString = "",
          ReadOnly = true,
          Separtator = true
        };
        rpS.SetDataType(typeof(string));
        rps.RuleParameters.Add(rpS);

        rps.AddRuleParameter(
          RoomParameter4FloorAltitudeTop_RuleParameterName,
          Localization.GetString("labelRoomParameterFloorAltitude"),
          dataTables.Tables[RoomParameter4FloorAltitudeTop_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rps.AddRuleParameter(
          RoomParameter4FloorAltitudeRough_RuleParameterName,
          Localization.GetString("labelRoomParameterFloorAltitudeRough"),
          dataTables.Tables[RoomParameter4FloorAltitudeRough_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");

        rps.AddRuleParameter1(
          FloorsMaterial_RuleParameterName,
          Localization.GetString("labelFloorsMaterial"),
          dataTables.Tables[FloorsMaterial_RuleParameterName], "FamilyTypeName", "Index", "FamilyTypeName", "Element", "");
        return rps;
      }

      /// <summary>
      /// Binds the stored selections to the current dataTables; callers treat a null result as no
      /// usable saved configuration.
      /// </summary>
      private RuleParameterSet DeserializeRuleParameterSet()
      {
        return RuleParameterSet.Deserialize(this._serializationName, null, this.dataTables, _document);
      }

      /// <summary>
      /// Same binding as DeserializeRuleParameterSet but for a set of sets; rpss is passed straight
      /// through to RuleParameterSetSet.Deserialize.
      /// </summary>
      public RuleParameterSetSet DeserializeRuleParameterSetSet(RuleParameterSetSet rpss = null)
      {
        RuleParameterSetSet rpsSet = null;
        rpsSet = RuleParameterSetSet.Deserialize(this._serializationName, null, this.dataTables, _document, rpss);
        if (rpsSet == null)
          return null;
        return rpsSet;
      }

      /// <summary>
      /// Refreshes the form's sets before renaming so the serialized set includes the form's
      /// current state; it is saved under the same base name. Any exception, including having no
      /// form attached, returns false.
      /// </summary>
      public bool ChangeConfigurationName(string newName)
      {
        try
        {
          _formRuleParameterSetSet.RefreshSets();

          RuleParameterSetSet set = _formRuleParameterSetSet.RuleParameterSetSet;
          set.Name = newName;
          set.Serialize(this._serializationName);
          return true;
        }
        catch (Exception) { }
        return false;
      }

      public string GetConfigurationName()
      {
        try
        {
          RuleParameterSetSet set = _formRuleParameterSetSet.RuleParameterSetSet;
          return set.Name;
        }
        catch (Exception) { }
        return string.Empty;
      }

      /// <summary>
      /// Works in two modes. With config true, materials come from all doors, windows and floors in
      /// the document and room names are collected, while rel is left untouched. Otherwise rooms
      /// are scanned, their lists are split by the category tag in AdditionalObject, and only
      /// materials of the related elements are gathered; roomNames stays null, so the
      /// excluded-names table is empty. Both modes then rebuild dataTables from scratch and fail
      /// when the Rooms category has no length or no area instance parameters.
      /// </summary>
      public Result LoadConfigurationData(ref List<RelatedElementsList> rel, bool trySelected, ref bool canceled, bool config = false)
      {
        try
        {
          Utilities.ProgressUtilities.ShowByCode("messgeUpdatingProject");
          List<Material> doorsMaterial = null;
          List<Material> windowsMaterial = null;
          List<Material> floorsMaterial = null;
          List<string> roomNames = null;

          if (config)
          {
            doorsMaterial = this.GetMaterialsFromFaces(BuiltInCategory.OST_Doors);
            windowsMaterial = this.GetMaterialsFromFaces(BuiltInCategory.OST_Windows);
            floorsMaterial = GetMaterialsFromFloors();
            roomNames = this.GetRoomNames();
          }
          else
          {
            rel = GetRoomsData(trySelected, ref canceled);
            if (rel == null || rel.Count == 0)
              return Result.Failed;

            // AdditionalObject holds the BuiltInCategory set in GetRoomsData; the cast throws if a
            // list carries anything else, which the outer catch turns into Failed.
            List<RelatedElementsList> relDoorsL = rel.Select(item => new { item, bic = (BuiltInCategory)item.AdditionalObject })
                .Where(a => (a.bic == BuiltInCategory.OST_Doors)).Select(a => a.item).ToList();

            doorsMaterial = GetMaterialsFromFaces(relDoorsL);

            List<RelatedElementsList> relFloorsL = rel.Select(item => new { item, bic = (BuiltInCategory)item.AdditionalObject })
                .Where(a => (a.bic == BuiltInCategory.OST_Floors)).Select(a => a.item).ToList();

            floorsMaterial = GetMaterialsFromFloors(relFloorsL);

            List<RelatedElementsList> relWindowsL = rel.Select(item => new { item, bic = (BuiltInCategory)item.AdditionalObject })
                .Where(a => (a.bic == BuiltInCategory.OST_Windows)).Select(a => a.item).ToList();

            windowsMaterial = GetMaterialsFromFaces(relWindowsL);
          }

          this.dataTables = new System.Data.DataSet();

          System.Data.DataTable dt = ElementInfoCS.GetElementsDataStructure();
          dt.TableName = RoomsNameExcluded_RuleParameterName;
          if (roomNames != null)
          {
            // Starting at -1 makes the first row index 0; three names give indices 0, 1 and 2,
            // whereas the parameter tables below start at 1.
            int count = -1;
            foreach (string nm in roomNames)
            {
              count++;
              dt.Rows.Add(new object[] { count, null, nm, nm, nm });
            }
          }
          this.dataTables.Tables.Add(dt);

          // If a material scan failed and returned null, Cast throws here and the method returns
          // Result.Failed through the outer catch.
          dt = ElementInfoCS.GetElementsData(doorsMaterial.Cast<Element>().ToList(), true);
          dt.TableName = DoorsMaterial_RuleParameterName;
          this.dataTables.Tables.Add(dt);

          dt = ElementInfoCS.GetElementsData(windowsMaterial.Cast<Element>().ToList(), true);
          dt.TableName = WindowsMaterial_RuleParameterName;
          this.dataTables.Tables.Add(dt);

          dt = ElementInfoCS.GetElementsData(floorsMaterial.Cast<Element>().ToList(), true);
          dt.TableName = FloorsMaterial_RuleParameterName;
          this.dataTables.Tables.Add(dt);


          var cat = _document.GetCategory(BuiltInCategory.OST_Rooms);
          // The length-typed parameters offered for the floor elevations are matched with
          // SpecTypeId.Length, while the area parameter list below uses SpecTypeId.Area.
          var dicRoomsTexts = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.InstaceTextParametersGetter.GetAllVisibleInstanceParameters(_document, cat, SpecTypeId.Length);
          if (dicRoomsTexts == null || dicRoomsTexts.Count == 0)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageMissingParametersRoomsCategory"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }

          dt = ParameterInfo.GetElementsDataStructure4ParameterInfo();
          dt.TableName = RoomParameter4FloorAltitudeTop_RuleParameterName;
          int count2 = 0;
          foreach (KeyValuePair<string, ParameterInfo> kvp in dicRoomsTexts)
          {
            count2++;
            dt.Rows.Add(new object[] { count2, kvp.Value, kvp.Key, kvp.Key, kvp.Key });
          }
          this.dataTables.Tables.Add(dt);

          // A copy is needed because one DataTable object cannot be added twice, and the rough and
          // top choices need separate tables under their own names.
          var dt2 = dt.Copy();
          dt2.TableName = RoomParameter4FloorAltitudeRough_RuleParameterName;
          this.dataTables.Tables.Add(dt2);

          var cat2 = _document.GetCategory(BuiltInCategory.OST_Rooms);
          var dicRooms = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.InstaceTextParametersGetter.GetAllVisibleInstanceParameters(_document, cat2, SpecTypeId.Area);
          if (dicRooms == null || dicRooms.Count == 0)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageMissingParametersRoomsCategory"), MessageBoxIcon.Warning, true);
            return Result.Failed;
          }

          dt = ParameterInfo.GetElementsDataStructure4ParameterInfo();
          dt.TableName = RoomParameter_RuleParameterName;
          int count3 = 0;
          foreach (KeyValuePair<string, ParameterInfo> kvp in dicRooms)
          {
            count3++;
            dt.Rows.Add(new object[] { count3, kvp.Value, kvp.Key, kvp.Key, kvp.Key });
          }
          this.dataTables.Tables.Add(dt);

          return Result.Succeeded;
        }
        catch (Exception) { }
        return Result.Failed;
      }

      /// <summary>
      /// Collects distinct, valid layer material ids from every floor in the document in first-seen
      /// order, then keeps those that resolve to a Material. Returns an empty list when no floor
      /// has layer materials, and null on any exception.
      /// </summary>
      private List<Material> GetMaterialsFromFloors()
      {
        try
        {
          var floors = _document.GetElementsOfCategory(BuiltInCategory.OST_Floors);
          List<Material> materialsRules = new List<Material>();
          List<ElementId> materialsRuleIds = new List<ElementId>();
          foreach (Element e in floors)
          {
            Floor floor = e as Floor;
            if (floor != null)
            {
              List<CompoundStructureLayer> csls = floor.FloorType.GetCompoundStructureLayers();
              foreach (CompoundStructureLayer csl in csls)
              {
                if (csl.MaterialId != ElementId.InvalidElementId)
                {
                  if (!materialsRuleIds.Contains(csl.MaterialId))
                  {
                    materialsRuleIds.Add(csl.MaterialId);
                  }
                }
              }
            }
          }

          if (materialsRuleIds.Count > 0)
          {
            foreach (ElementId eid in materialsRuleIds)
            {
              Material mat = _document.GetElement(eid) as Material;
              if (mat != null)
              {
                materialsRules.Add(mat);
              }
            }
          }
          return materialsRules;
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Same collection as GetMaterialsFromFloors but from the material of every face of every
      /// element in the given category; faces with no material are skipped.
      /// </summary>
      private List<Material> GetMaterialsFromFaces(BuiltInCategory builtInCategory)
      {
        try
        {
          var doors = _document.GetElementsOfCategory(builtInCategory);
          List<Material> materialsRules = new List<Material>();
          List<ElementId> materialsRuleIds = new List<ElementId>();
          foreach (Element e in doors)
          {
            List<Face> faces = e.GetFacesAll();
            foreach (Face f in faces)
            {
              if (f.MaterialElementId != ElementId.InvalidElementId)
              {
                if (!materialsRuleIds.Contains(f.MaterialElementId))
                {
                  materialsRuleIds.Add(f.MaterialElementId);
                }
              }
            }
          }

          if (materialsRuleIds.Count > 0)
          {
            foreach (ElementId eid in materialsRuleIds)
            {
              Material mat = _document.GetElement(eid) as Material;
              if (mat != null)
              {
                materialsRules.Add(mat);
              }
            }
          }
          return materialsRules;
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Per-room variant that flattens the RelatedElements of the given lists. An element shared
      /// by two rooms is scanned twice, but each material id is still kept once.
      /// </summary>
      private List<Material> GetMaterialsFromFloors(List<RelatedElementsList> relDoorsL)
      {
        try
        {
          List<Material> materialsRules = new List<Material>();
          List<ElementId> materialsRuleIds = new List<ElementId>();

          var doors = relDoorsL.SelectMany(rel => rel.RelatedElements, (rel, o) => o);
          foreach (Element e in doors)
          {
            Floor floor = e as Floor;
            if (floor != null)
            {
              List<CompoundStructureLayer> csls = floor.FloorType.GetCompoundStructureLayers();
              foreach (CompoundStructureLayer csl in csls)
              {
                if (csl.MaterialId != ElementId.InvalidElementId)
                {
                  if (!materialsRuleIds.Contains(csl.MaterialId))
                  {
                    materialsRuleIds.Add(csl.MaterialId);
                  }
                }
              }
            }
          }

          if (materialsRuleIds.Count > 0)
          {
            foreach (ElementId eid in materialsRuleIds)
            {
              Material mat = _document.GetElement(eid) as Material;
              if (mat != null)
              {
                materialsRules.Add(mat);
              }
            }
          }
          return materialsRules;
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Per-room variant of the face scan; duplicates across rooms collapse at the material-id
      /// level, as in the other scans.
      /// </summary>
      private List<Material> GetMaterialsFromFaces(List<RelatedElementsList> relDoorsL)
      {
        try
        {
          List<Material> materialsRules = new List<Material>();
          List<ElementId> materialsRuleIds = new List<ElementId>();

          var doors = relDoorsL.SelectMany(rel => rel.RelatedElements, (rel, o) => o);
          foreach (Element e in doors)
          {
            List<Face> faces = e.GetFacesAll();
            foreach (Face f in faces)
            {
              if (f.MaterialElementId != ElementId.InvalidElementId)
              {
                if (!materialsRuleIds.Contains(f.MaterialElementId))
                {
                  materialsRuleIds.Add(f.MaterialElementId);
                }
              }
            }
          }

          if (materialsRuleIds.Count > 0)
          {
            foreach (ElementId eid in materialsRuleIds)
            {
              Material mat = _document.GetElement(eid) as Material;
              if (mat != null)
              {
                materialsRules.Add(mat);
              }
            }
          }
          return materialsRules;
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// For each room that owns at least one related list, it sums the opening area of included
      /// doors and windows and writes the total. Rooms whose lists hold only floors still get 0
      /// written, while rooms absent from the list keep their old value. There is no catch here, so
      /// an exception stops the loop, leaves already-written rooms updated and makes the command
      /// return Failed.
      /// </summary>
      private void CalculateArea(List<RelatedElementsList> relatedElementsList, RuleParameterSet ruleParameterSet)
      {
        ParameterInfo pi = ruleParameterSet.GetRuleParameter(RoomParameter_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
        if (pi == null) return;
        string roomParameter = pi.Name;

        bool incD = ruleParameterSet.GetValueBoolean(IncludedDoors_RuleParameterName);
        bool incW = ruleParameterSet.GetValueBoolean(IncludedWindows_RuleParameterName);
        bool whD = ruleParameterSet.GetValueBoolean(WidthHeightDoors_RuleParameterName);
        bool whW = ruleParameterSet.GetValueBoolean(WidthHeightWindows_RuleParameterName);
        RuleParameter doorsMaterials = ruleParameterSet.GetRuleParameter(DoorsMaterial_RuleParameterName);
        RuleParameter windowsMaterials = ruleParameterSet.GetRuleParameter(WindowsMaterial_RuleParameterName);
        RuleParameter roomsNameExcluded = ruleParameterSet.GetRuleParameter(RoomsNameExcluded_RuleParameterName);

        // Distinct keeps first-seen order, so rooms are written in the order GetRoomsData produced
        // them.
        List<string> uniqueRoomsIds = relatedElementsList.Select(item => new { item, uid = item.MainElement.UniqueId }).Select(a => a.uid).Distinct().ToList();
        foreach (string uidR in uniqueRoomsIds)
        {
          // The query is re-run on each enumeration; FirstOrDefault cannot be null because uidR
          // was taken from the same list.
          IEnumerable<RelatedElementsList> list = relatedElementsList.Select(item => new { item, uid = item.MainElement.UniqueId }).Where(a => (a.uid == uidR)).Select(a => a.item);
          Element room = list.FirstOrDefault().MainElement;
          double area = 0;
          foreach (RelatedElementsList rel in list)
          {
            if (IsIncluedInCalculations(rel, incD, incW))
            {
              foreach (Element e in rel.RelatedElements)
              {
                FamilyInstance fi = e as FamilyInstance;
                if (fi != null)
                {
                  // Filters out instances the bounding-box collector picked up from neighbouring
                  // rooms and any in rooms whose names are excluded.
                  if (IsIncluedInCalculations(fi, roomsNameExcluded, room as Room))
                  {
                    if (CalculateWH(rel, whD, whW))
                    {
                      double width = 0;
                      double height = 0;

                      // Example: a door reported as 0.9 by 2.1 adds 1.89 to the room total, in
                      // whatever units GetWidthAndHeight returns.
                      RoomWalls.GetWidthAndHeight(fi, ref width, ref height);

                      area += width * height;
                    }
                    else
                    {
                      // Null for any list that is not doors or windows, which skips the material
                      // path; an empty selection adds nothing.
                      var matNamesParam = GetMaterialsValueStrings(rel, doorsMaterials, windowsMaterials);
                      if (matNamesParam != null)
                      {
                        List<Solid> solids = new List<Solid>();
                        e.GetSolids(ref solids, true);
                        foreach (string matName in matNamesParam)
                        {
                          foreach (Solid solid in solids)
                          {
                            List<Face> faces = solid.GetFacesAll();
                            // For each selected material name and each solid, only the single
                            // largest face carrying that name counts. Example: a glass panel solid
                            // with two 1.2 faces and a 0.05 edge face adds 1.2, and a solid with
                            // no matching face adds 0.
                            var itemsOrdered = faces
                              .Select(item => new { item, matName = item.GetFaceMaterialName(_document) })
                              .Select(a => new { a, area = a.item.Area })
                              .OrderByDescending(a => a.area)
                              .Where(a => a.a.matName == matName)
                              .Select(a => new { area = a.area, item = a.a.item });
                            double areaFace = 0;
                            if (itemsOrdered.Count() > 0)
                            {
                              areaFace = itemsOrdered.First().area;
                            }
                            area += areaFace;
                          }
                        }
                      }
                    }
                  }
                  else
                    continue;
                }
              }
            }
          }
          // The total is written even when it is 0, so an included door that matches no selected
          // material clears the room's value.
          bool set = room.SetParameterValue(roomParameter, area);
        }
      }

      /// <summary>
      /// Returns false for a null room, a room whose name is excluded, or an instance that cannot
      /// be tied to this room. The to/from rooms come from GetRoomToFrom when it returns exactly
      /// two (to first), otherwise from spatial-point tests against this room. Example: a door
      /// between Kitchen (this room) and an excluded Corridor still counts, because the Kitchen
      /// side passes the name check.
      /// </summary>
      private bool IsIncluedInCalculations(FamilyInstance familyInstance, RuleParameter rpRoomsNameExcluded, Room room)
      {
        try
        {
          if (room == null) return false;
          string uidRoom = room.UniqueId;

          bool resTr = false;
          bool check2Fr = true;
          bool check2To = true;

          List<string> excludedRoomNames = rpRoomsNameExcluded.DataSource.ValueStrings;
          string roonName = room.GetParameterValueString(BuiltInParameter.ROOM_NAME);
          foreach (string nm in excludedRoomNames)
          {
            if (nm == roonName) return false;
          }

          Room roomTo = null;
          Room roomFrom = null;

          var rooms = familyInstance.GetRoomToFrom();
          // A result that is not exactly two rooms is ignored, and the spatial-point tests below
          // are the only source.
          if (rooms != null && rooms.Count == 2)
          {
            roomTo = rooms[0];
            roomFrom = rooms[1];
          }
          if (roomTo == null && familyInstance.IsRoomToBySpatialPoint(room))
            roomTo = room;
          if (roomFrom == null && familyInstance.IsRoomFromBySpatialPoint(room))
            roomFrom = room;


          if (roomFrom == null)
            check2Fr = false;
          else
            if (roomFrom.UniqueId == uidRoom)
            resTr = true;
          if (roomTo == null)
            check2To = false;
          else
            if (roomTo.UniqueId == uidRoom)
            resTr = true;

          // Neither side of the opening is this room, so the instance belongs to a neighbour found
          // by the bounding-box search.
          if (!resTr) return false;

          if (check2Fr)
          {
            string roonNameFrom = roomFrom.GetParameterValueString(BuiltInParameter.ROOM_NAME);
            foreach (string nm in excludedRoomNames)
            {
              if (nm == roonNameFrom)
              {
                check2Fr = false;
                break;
              }
            }
          }
          if (check2To)
          {
            string roonNameTo = roomTo.GetParameterValueString(BuiltInParameter.ROOM_NAME);
            foreach (string nm in excludedRoomNames)
            {
              if (nm == roonNameTo)
              {
                check2To = false;
                break;
              }
            }
          }

          // True when at least one existing side has a room whose name is not excluded.
          return check2Fr || check2To;
        }
        catch (Exception) { }
        return false;
      }

      /// <summary>
      /// For each room's floor list, it takes horizontal planar faces and writes the highest face Z
      /// as the top elevation. Floors are then walked from highest face down; the first floor
      /// containing any selected material gives the rough elevation, its highest face Z minus the
      /// smallest layer depth above a matching layer. Example: top face Z 10.0, layers 0.05 finish,
      /// 0.2 screed, 0.6 slab, with screed selected, gives depth 0.05 and rough 9.95. Without a
      /// match only the top is written.
      /// </summary>
      private void CalculateFloors(List<RelatedElementsList> relatedElementsList, RuleParameterSet ruleParameterSet)
      {
        RuleParameter floorsMaterial = ruleParameterSet.GetRuleParameter(FloorsMaterial_RuleParameterName);
        ParameterInfo pia = ruleParameterSet.GetRuleParameter(RoomParameter4FloorAltitudeTop_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
        // Both parameters are dereferenced without a null check; the command validates them before
        // calling this method.
        string roomParameterTop = pia.Name;
        ParameterInfo pib = ruleParameterSet.GetRuleParameter(RoomParameter4FloorAltitudeRough_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
        string roomParameterRough = pib.Name;

        List<string> uniqueRoomsIds = relatedElementsList.Select(item => new { item, uid = item.MainElement.UniqueId }).Select(a => a.uid).Distinct().ToList();
        foreach (string uidR in uniqueRoomsIds)
        {
          IEnumerable<RelatedElementsList> list = relatedElementsList.Select(item => new { item, uid = item.MainElement.UniqueId }).Where(a => (a.uid == uidR)).Select(a => a.item);
          Element room = list.FirstOrDefault().MainElement;
          List<PointAndElement> pointfaceList = new List<PointAndElement>();

          foreach (RelatedElementsList rel in list)
          {
            if ((BuiltInCategory)rel.AdditionalObject == BuiltInCategory.OST_Floors)
            {
              foreach (Element e in rel.RelatedElements)
              {
                List<Face> faces = e.GetFacesAll();
                foreach (Face f in faces)
                {
                  PlanarFace pf = f as PlanarFace;
                  if (pf != null)
                  {
                    // Faces are kept when VectorUtils.IsCollinearVectors judges their normal in
                    // line with BasisZ within 0.001; the face origin then gives the elevation of
                    // that face.
                    if (VectorUtils.IsCollinearVectors(pf.FaceNormal, XYZ.BasisZ, 0.001))
                    {
                      pointfaceList.Add(new PointAndElement(pf.Origin, e));
                    }
                  }
                }
              }
              var itemsOrdered = pointfaceList
                .Select(item => new { item, z = item.Point.Z }).OrderByDescending(a => a.z)
                .Select(a => a.item);
              var pointsOrdered = new Dictionary<string, double>();

              if (itemsOrdered.Count() > 0)
              {
                var pef = itemsOrdered.FirstOrDefault();
                double z = pef.Point.Z;

                double zMaxValue = pef.Point.Z;

                double topOfCompStruct = 0;
                List<double> depthsOfCompStruct = new List<double>();
                foreach (PointAndElement pee in itemsOrdered)
                {
                  Floor f = pee.Element as Floor;
                  // Each floor is handled once, at its highest face, because the list is sorted by
                  // Z descending; the cast relies on floor lists holding only Floor elements, as
                  // GetRoomsData builds them.
                  if (pointsOrdered.ContainsKey(f.UniqueId)) continue;
                  depthsOfCompStruct = new List<double>();

                  zMaxValue = pee.Point.Z;

                  pointsOrdered.Add(f.UniqueId, pee.Point.Z);
                  foreach (string matName in floorsMaterial.DataSource.ValueStrings)
                  {
                    Material mat = floorsMaterial.DataSource.GetObjectValueByName(matName) as Material;
                    if (mat != null && f != null)
                    {
                      topOfCompStruct = 0;
                      int matId = mat.Id.IntegerValue;
                      List<CompoundStructureLayer> csls = f.FloorType.GetCompoundStructureLayers();
                      if (csls != null && csls.Count > 0)
                      {

                        // Depth is the sum of widths of layers before the first matching one, in
                        // the order GetCompoundStructureLayers returns them; a matching first
                        // layer gives depth 0.
                        foreach (CompoundStructureLayer csl in csls)
                        {
                          if (csl.MaterialId.IntegerValue == matId)
                          {
                            depthsOfCompStruct.Add(topOfCompStruct);
                            break;
                          }

                          topOfCompStruct += csl.Width;
                        }
                      }
                    }
                  }
                  // Stops at the first floor, from the top down, where any selected material was
                  // found; zMaxValue then holds that floor's face Z.
                  if (depthsOfCompStruct.Count > 0) break;

                }

                // With several matching materials, the shallowest depth wins; depths 0.05 and 0.25
                // give 0.05.
                var orderedDepth = depthsOfCompStruct.OrderBy(item => item);
                if (orderedDepth != null && orderedDepth.Count() > 0)
                {
                  bool roughAltitudeSet = room.SetParameterValue(roomParameterRough, zMaxValue - orderedDepth.First());
                }

                bool floorAltitudeSet = room.SetParameterValue(roomParameterTop, z);
              }
            }
          }
        }
      }

      /// <summary>
      /// True only for door lists when whDoors is set or window lists when whWindows is set; floor
      /// lists always fall through to the material path check.
      /// </summary>
      private bool CalculateWH(RelatedElementsList rel, bool whDoors, bool whWindows)
      {
        BuiltInCategory bic = (BuiltInCategory)rel.AdditionalObject;
        switch (bic)
        {
          case BuiltInCategory.OST_Doors:
            {
              if (whDoors) return true;
              break;
            }
          case BuiltInCategory.OST_Windows:
            {
              if (whWindows) return true;
              break;
            }
          default: break;
        }

        return false;
      }

      private double GetFactor(RelatedElementsList rel, double fDoors, double fWindows)
      {
        BuiltInCategory bic = (BuiltInCategory)rel.AdditionalObject;
        switch (bic)
        {
          case BuiltInCategory.OST_Doors:
            {
              return fDoors;
            }
          case BuiltInCategory.OST_Windows:
            {
              return fWindows;
            }
          default: break;
        }

        return 0;
      }

      /// <summary>
      /// Decides whether a related list contributes area at all; floors and any other category
      /// return false.
      /// </summary>
      private bool IsIncluedInCalculations(RelatedElementsList rel, bool includeDoors, bool includeWindows)
      {
        BuiltInCategory bic = (BuiltInCategory)rel.AdditionalObject;
        switch (bic)
        {
          case BuiltInCategory.OST_Doors:
            {
              if (includeDoors) return true;
              break;
            }
          case BuiltInCategory.OST_Windows:
            {
              if (includeWindows) return true;
              break;
            }
          default: break;
        }

        return false;
      }

      private Material GetMaterial(RelatedElementsList rel, RuleParameter rpDoorMaterials, RuleParameter rpWindowMaterials, string materialName)
      {
        try
        {
          BuiltInCategory bic = (BuiltInCategory)rel.AdditionalObject;
          switch (bic)
          {
            case BuiltInCategory.OST_Doors:
              {
                return rpDoorMaterials.DataSource.GetObjectValueByName(materialName) as Material;
              }
            case BuiltInCategory.OST_Windows:
              {
                return rpWindowMaterials.DataSource.GetObjectValueByName(materialName) as Material;
              }
            default: break;
          }
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Chooses the selected rooms when trySelected is set and the selection holds rooms,
      /// otherwise every Room among the document's spatial elements. For each room with area above
      /// 0.001 it builds up to three lists tagged with their category in AdditionalObject, and
      /// empty lists are not added. Cancelling the progress bar sets canceled and returns null; a
      /// failure on one room skips only that room.
      /// </summary>
      private List<RelatedElementsList> GetRoomsData(bool trySelected, ref bool canceled)
      {
        try
        {
          List<Element> roomsL = null;
          if (trySelected)
            roomsL = _uiApp.GetElementsSelected(BuiltInCategory.OST_Rooms, typeof(Room));

          if (roomsL == null || roomsL.Count == 0)
          {
            var ssd = _document.GetElementsOfClass(typeof(SpatialElement));
            // The type test keeps only rooms, leaving out other spatial elements such as areas and
            // spaces.
            roomsL = ssd.Where(item => item is Room).ToList();
          }

          if (roomsL == null || roomsL.Count == 0)
          {
            string msg = Localization.GetString("messageNoRelatedElements", _document.GetLabelFor(BuiltInCategory.OST_Rooms));
            MessageBoxUtilities.ShowMessage1(msg, MessageBoxIcon.Warning, true);
            return null;
          }

          List<RelatedElementsList> rel = new List<RelatedElementsList>();

          int mL = roomsL.Count();
          string mLct = mL.ToString();
          Progress.ShowCancelButton();

          int count = 0;
          Progress.ProgressInit(mL);
          foreach (Element e in roomsL)
          {
            count++;
            Progress.ProgressNext();
            Progress.SetComment($"{count} / {mLct}");
            if (Progress.WasTerminatedByUser)
            {
              canceled = true;
              rel = null;
              return null;
            }

            Room room = e as Room;
            // Rooms with area 0.001 or less are skipped, so unplaced or unenclosed rooms produce
            // no lists.
            if (room != null && room.Area > 0.001)
            {
              try
              {
                XYZ XYZL = room.GetLocationPointPoint();
                double rlpz = XYZL.Z;

                // Doors and windows are gathered by the room's bounding box, which can include
                // openings of adjacent rooms; CalculateArea's per-instance check removes those
                // later.
                var collectorD = room.GetFilteredElementCollectorByBoundingBoxXYZ();
                collectorD.OfCategory(BuiltInCategory.OST_Doors);
                RelatedElementsList elements1 = new RelatedElementsList(room);
                elements1.AdditionalObject = BuiltInCategory.OST_Doors;
                foreach (Element ee in collectorD)
                {
                  FamilyInstance fi = ee as FamilyInstance;
                  if (fi != null)
                  {
                    elements1.AddRelatedElement(ee);
                  }
                }
                if (elements1.RelatedElements.Count > 0) rel.Add(elements1);

                collectorD = room.GetFilteredElementCollectorByBoundingBoxXYZ();
                collectorD.OfCategory(BuiltInCategory.OST_Windows);
                RelatedElementsList elements4 = new RelatedElementsList(room);
                elements4.AdditionalObject = BuiltInCategory.OST_Windows;
                foreach (Element ee in collectorD)
                {
                  FamilyInstance fi = ee as FamilyInstance;
                  if (fi != null)
                  {
                    elements4.AddRelatedElement(ee);
                  }
                }
                if (elements4.RelatedElements.Count > 0) rel.Add(elements4);

                // Both corners share the location point's X and Y; only Z differs, running from
                // 3.5 below to 2 above the room's location point.
                XYZ startPoint = new XYZ(XYZL.X, XYZL.Y, XYZL.Z - 3.5);
                XYZ stopPoint = new XYZ(XYZL.X, XYZL.Y, XYZL.Z + 2);
                collectorD = _document.GetFilteredElementCollectorByBoundingBoxXYZ(startPoint, stopPoint);
                collectorD.OfCategory(BuiltInCategory.OST_Floors).OfClass(typeof(Floor));
                RelatedElementsList elements2 = new RelatedElementsList(room);
                elements2.AdditionalObject = BuiltInCategory.OST_Floors;
                foreach (Element ee in collectorD)
                {
                  Floor f = ee as Floor;
                  if (f != null)
                  {
                    List<Face> faceAll = f.GetFacesAll();
                    // A floor qualifies when any planar face origin lies within 2 of the location
                    // Z; non-planar faces get -99000 so they can never qualify. Example: location
                    // Z 0 with a face at -2.5 is rejected even though it lies inside the search
                    // span.
                    IEnumerable<Face> faces = faceAll
                      .Select(item => new { item = item, pf = item as PlanarFace })
                      .Select(a => new { a, pfo = ((a.pf == null) ? null : a.pf.Origin) })
                      .Select(a => new { a, pfoZ = (a.pfo == null) ? -99000 : a.pfo.Z })
                      .Select(a => new { a, dist = Math.Abs(rlpz - a.pfoZ) })
                      .Where(a => a.dist < 2)
                      .Select(a => a.a.a.a.item);
                    
                    if (faces.Count() > 0)
                    {
                      elements2.AddRelatedElement(ee);
                    }
                  }
                }

                if (elements2.RelatedElements.Count > 0) rel.Add(elements2);
              }
              catch
              {
                continue;
              }
            }
          }
          // The progress bar is switched to marquee both after a successful scan and after a
          // caught exception, and is left open for the caller.
          Utilities.ProgressUtilities.SetProgressMargue();

          return rel;
        }
        catch (Exception) { }
        Progress.ProgressMargue();
        return null;
      }

      /// <summary>
      /// Validator for the configuration form: the set must resolve the area, top elevation and
      /// rough elevation parameters. A missing one shows its own message and sets e.Cancel to
      /// reject the values. A sender that is not a RuleParameterSet causes an exception, which also
      /// rejects them.
      /// </summary>
      private void ValidateRuleParameterSet(object sender, System.ComponentModel.CancelEventArgs e)
      {
        try
        {
          RuleParameterSet rps = sender as RuleParameterSet;

          ParameterInfo pi = rps.GetRuleParameter(RoomParameter_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;
          if (pi == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForArea"), MessageBoxIcon.Warning, true);
            e.Cancel = true;
            return;
          }

          var pia = rps.GetRuleParameter(RoomParameter4FloorAltitudeTop_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;

          if (pia == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForFloorAltitude"), MessageBoxIcon.Warning, true);
            e.Cancel = true;
            return;
          }

          var pib = rps.GetRuleParameter(RoomParameter4FloorAltitudeRough_RuleParameterName).DataSource.GetObjectValueBySelectedDisplayName() as ParameterInfo;

          if (pib == null)
          {
            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoRoomParameterForFloorRoughAltitude"), MessageBoxIcon.Warning, true);
            e.Cancel = true;
            return;
          }

          e.Cancel = false;
          return;
        }
        catch (Exception) { }
        e.Cancel = true;
      }

      /// <summary>
      /// Returns the distinct, non-empty room names in sorted order, since Distinct keeps the order
      /// of first occurrence. Returns null on an exception, which leaves the excluded-names table
      /// empty.
      /// </summary>
      private List<string> GetRoomNames()
      {
        try
        {
          var rooms = _document.GetElementsOfCategory(BuiltInCategory.OST_Rooms);

          var namesL = rooms.Select(item => new { item, name = item.GetParameterValueString(BuiltInParameter.ROOM_NAME) })
            .OrderBy(a => a.name)
            .Where(a => !String.IsNullOrEmpty(a.name))
            .Select(a => a.name).Distinct().ToList();
          return namesL;
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// Returns the selected material names for door or window lists, and null for any other
      /// category or when a parameter is missing. The list returned is the data source's own
      /// ValueStrings.
      /// </summary>
      private List<string> GetMaterialsValueStrings(RelatedElementsList rel, RuleParameter rpDoorMaterials, RuleParameter rpWindowMaterials)
      {
        try
        {
          BuiltInCategory bic = (BuiltInCategory)rel.AdditionalObject;
          switch (bic)
          {
            case BuiltInCategory.OST_Doors:
              {
                return rpDoorMaterials.DataSource.ValueStrings;
              }
            case BuiltInCategory.OST_Windows:
              {
                return rpWindowMaterials.DataSource.ValueStrings;
              }
            default: break;
          }
        }
        catch (Exception) { }
        return null;
      }

      /// <summary>
      /// These IMulticonfigurationController members return null here: no library location, no
      /// serialization name and no default configuration, and the DefaultConfiguration setter
      /// ignores its value.
      /// </summary>
      public string GetLibraryLocation()
      {
        return null;
      }

      public string GetSerializationName()
      {
        return null;
      }

      public IDefaultConfigurationControler DefaultConfiguration
      {
        get
        {
          return null;
        }
        set
        {
        }
      }
      #endregion
    }
}
