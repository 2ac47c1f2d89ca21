/*
 * Lets the user pick a standard or a custom type-naming scheme (name, separator, suffix) for the
 * types of one Revit family, and stores the choice per category. The caller sets noFamilies if
 * needed, calls Initialize with a FamilySymbol and a category id, then shows the form. Load reads
 * the stored NewTypeNaming for Windows or Doors and preselects the scheme. In custom mode the
 * three TextChanged handlers feed each other: the separator proposes a shared name and a free
 * suffix, the name proposes a separator, and the suffix is checked against the suffixes of
 * existing type names, which enables or disables OK. OK writes the choice to the category's XML
 * file, puts it in ntnReturn and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using Color = System.Drawing.Color;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Common;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using acMui = Ac.Mui;

namespace BelveTra.Revit.Extentions.Forms
{
  public class NamingConfigurationForm : Form
  {
    /// <summary>
    /// Classes characters for GetMarkAlgorithm: digits are Numeric, characters that change under
    /// ToLower are Upper, and everything else, including punctuation and spaces, is Lower.
    /// </summary>
    private enum SymbolType { Undefined, Numeric, Lower, Upper }
    /// <summary>
    /// Set by GetMarkAlgorithm: -1 means the custom name has one character class, a positive value
    /// is the index where the class first changes, and -2 means it changes more than once.
    /// </summary>
    private int prefixIndex = -1;
    private bool firstTime = true;

    #region class members
    /// <summary>
    /// Static, so the bounds of the last closed form carry over to the next instance; FormClosing
    /// writes them and SetPosition reads them. X of zero means no form has closed yet.
    /// </summary>
    private static int locationX;
    private static int locationY;
    private static int formHeight;
    private static int formWidth;
    private Family _family;
    private string _standartSuffix;
    private DataTable _dataTable;
    /// <summary>
    /// Assigned only in btnOK_Click; Cancel and the close box leave it as it was.
    /// </summary>
    public NewTypeNaming ntnReturn;
    public int _namingCategoryId;
    /// <summary>
    /// When true, Load hides the type grid and family labels and shrinks the form, the custom
    /// suffix box stays disabled, and all three TextChanged handlers skip their family lookups. It
    /// must be set before Load runs.
    /// </summary>
    public bool noFamilies = false;
    private System.ComponentModel.IContainer components = null;
    #endregion

    #region form controls
    private GroupBox groupBoxStandartTypeNaming;
    private GroupBox groupBoxCustomTypeNaming;
    private DataGridView dataGridView;
    private Label labelSuffix;
    private Label labelSeparator;
    private Label labelName;
    private TextBox standartSufixTextbox;
    private TextBox standartSeparatorTextbox;
    private TextBox standartNameTextbox;
    private Label labelSuffix1;
    private TextBox customNameTextbox;
    private Label labelSeparator1;
    private TextBox customSeparatorTextbox;
    private Label labelName1;
    private TextBox customSufixTextbox;
    private TableLayoutPanel customTableLayoutPanel;
    private TableLayoutPanel tableLayoutPanel2;
    private RadioButton standartRadioButton;
    private RadioButton customRadioButton;
    private Button buttonOK;
    private Label labelFamily;
    private Label labelFamilyTypes;
    private TableLayoutPanel familyLabelsTableLayoutPanel;
    private TableLayoutPanel tableLayoutPanel1;
    private Button buttonCancel;
    #endregion
    public NamingConfigurationForm()
    {
      InitializeComponent();

      // Localization lookups run only at run time, not while the form is open in the designer.
      if (!DesignMode)
      {
        acMui.Localization.SetControlsText(this);
        labelFamily.Text = $"{acMui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName")}: ";
      }
    }

    /// <summary>
    /// Must run before the form is shown, because Load and the TextChanged handlers read _family.
    /// The family name is appended to the label text the constructor set, so each call appends it
    /// again.
    /// </summary>
    public void Initialize(string standartSuffix, FamilySymbol familyElementSymbol, int namingCategoryId)
    {
      _standartSuffix = string.Empty;
      _family = familyElementSymbol.Family;
      _namingCategoryId = namingCategoryId;
      labelFamily.Text += _family.Name;

      InitDataTable();
      FillGridView();
    }

    /// <summary>
    /// On the first open only the location is set to (100,100) and the size stays as laid out;
    /// later opens restore both location and size.
    /// </summary>
    private void SetPosition()
    {
      if (locationX != 0)
      {
        this.Location = new Point(locationX, locationY);
        this.Size = new Size(formWidth, formHeight);
      }
      else
      {
        this.Location = new Point(100, 100);
      }
    }

    /// <summary>
    /// A suffix is free when neither its lowercase nor its uppercase form equals the text after the
    /// separator in any type name. Example: types "W-a" and "W-B" make "a" and "b" taken and "c"
    /// free.
    /// </summary>
    private bool isValidSymbol(string separator, string symbolToCheck, Family fam)
    {
      List<string> lstSymbols = findFamilyTypesHavingSeparator(separator, fam);
      bool validSymbol = true;
      if (lstSymbols.Contains(symbolToCheck.ToLower()))
        validSymbol = false;
      if (lstSymbols.Contains(symbolToCheck.ToUpper()))
        validSymbol = false;
      return validSymbol;
    }

    /// <summary>
    /// For each type, collects the text after the last occurrence of the separator; types without
    /// the separator, or with nothing after it, add nothing.
    /// </summary>
    private List<string> findFamilyTypesHavingSeparator(string separator, Family _family)
    {
      List<string> lstSymbols = new List<string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsAfterSeparator(fs.Name, separator);
        if (matchFound != string.Empty)
        {
          lstSymbols.Add(matchFound);
        }
        matchFound = string.Empty;
      }
      return lstSymbols;
    }

    private void InitDataTable()
    {
      // Column 0 holds the ElementId and FillGridView hides it; column 1 holds the type name that
      // is shown.
      _dataTable = new DataTable("FamilyTypes");

      _dataTable.Columns.Add("TypeID", typeof(ElementId));
      DataColumn colType = _dataTable.Columns.Add("Type Name", typeof(string));

      foreach (FamilySymbol fs in _family.Symbols())
      {
        DataRow dr = _dataTable.NewRow();
        dr["TypeID"] = fs.Id;
        dr["Type Name"] = fs.Name;
        _dataTable.Rows.Add(dr);
      }

    }

    private void FillGridView()
    {
      dataGridView.DataSource = _dataTable;
      dataGridView.Columns[0].Visible = false;
      // The visible name column is set 80 pixels narrower than the grid.
      dataGridView.Columns[1].Width = dataGridView.Width - 80;
      try
      {
        // If the localized header lookup throws, the header stays "Type Name".
        dataGridView.Columns["Type Name"].HeaderText = acMui.Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName");
      }
      catch { }
    }

    /// <summary>
    /// Shows only the types that are keys of the dictionary; the suffix values are not put in the
    /// table.
    /// </summary>
    private void FillGridView(Dictionary<FamilySymbol, string> dc)
    {
      dataGridView.DataSource = GetDataTableFromDictionary(dc);
      dataGridView.Columns[0].Visible = false;
      dataGridView.Columns[1].Width = dataGridView.Width - 80;
    }

    private DataTable GetDataTableFromDictionary(Dictionary<FamilySymbol, string> dc)
    {
      DataTable dt = new DataTable("ValidFamilies");

      dt.Columns.Add("TypeID", typeof(ElementId));
      dt.Columns.Add("Type Name", typeof(string));

      foreach (var fs in dc)
      {
        DataRow dr = dt.NewRow();
        dr["TypeID"] = fs.Key.Id;
        dr["Type Name"] = fs.Key.Name;
        dt.Rows.Add(dr);
      }

      return dt;
    }

    /// <summary>
    /// The order matters: enable states first, then layout for the noFamilies case, then the stored
    /// settings (whose assignments fire the TextChanged and CheckedChanged handlers), and only then
    /// the restored bounds.
    /// </summary>
    private void NewTypeNamingForm_Load(object sender, EventArgs e)
    {
      if (standartRadioButton.Checked)
      {
        customNameTextbox.Enabled = false;
        customSeparatorTextbox.Enabled = false;
        customSufixTextbox.Enabled = false;
      }
      else
      {
        standartNameTextbox.Enabled = false;
        standartSufixTextbox.Enabled = false;
        standartSeparatorTextbox.Enabled = false;
      }
      // Compact layout: AutoSize is switched off so the height of 260 can be forced, then switched
      // back on so the form can still grow to fit.
      if (noFamilies)
      {
        customSufixTextbox.Enabled = false;
        familyLabelsTableLayoutPanel.Visible = false;
        dataGridView.Visible = false;
        this.AutoSize = false;
        this.Height = 260;
        this.AutoSize = true;
      }
      else
      {
        this.AutoSize = false;
        if (this.Height == 260)
        {
          this.Height = 490;
        }
      }
      // The standard scheme shows fixed values: the localized width-by-height caption as name, a
      // space as separator, and _standartSuffix as suffix.
      standartNameTextbox.Text = acMui.Localization.GetString("globalCaptionWidthxHeight");
      standartSeparatorTextbox.Text = " ";
      standartSufixTextbox.Text = _standartSuffix;

      NewTypeNaming ntn = null;
      // Only the Windows and Doors categories have a stored file; any other id leaves ntn null, so
      // the radio buttons keep their initial state with standard checked.
      switch(_namingCategoryId)
      {
        case (int)BuiltInCategory.OST_Windows:
          ntn = (NewTypeNaming)BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
          break;
        case (int)BuiltInCategory.OST_Doors:
          ntn = (NewTypeNaming)BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
          break;
      }
      if( ntn != null)
      {
        // The name "default" marks the standard scheme, which is how btnOK_Click stores it.
        if (ntn.Name != "default")
        {
          // Each assignment runs that box's TextChanged handler. With families present, the
          // separator handler replaces the name and proposes a new free suffix, and the name
          // handler may replace the separator, so the boxes can differ from the stored values.
          this.customSufixTextbox.Text = ntn.Suffix;
          this.customSeparatorTextbox.Text = ntn.Separator;
          this.customNameTextbox.Text = ntn.Name;
          // This fires customRadioButton_CheckedChanged, which enables the custom boxes that were
          // disabled at the start of Load.
          this.customRadioButton.Checked = true;
        }
        else
        {
          this.standartRadioButton.Checked = true;
        }
      }


      // The restored height may be the compact 260 left by an earlier noFamilies form, because the
      // bounds are static, so the family layout is set again afterwards.
      this.SetPosition();
      if (!noFamilies)
      {
        this.AutoSize = false;
        if (this.Height == 260)
        {
          this.Height = 490;
        }
      }
    }

    /// <summary>
    /// Only disables the custom boxes; they are enabled by customRadioButton_CheckedChanged, since
    /// both handlers fire when the selection switches. The standard boxes are disabled from the
    /// start and never enabled.
    /// </summary>
    private void standartRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      if (standartRadioButton.Checked)
      {
        customNameTextbox.Enabled = false;
        customSeparatorTextbox.Enabled = false;
        customSufixTextbox.Enabled = false;
      }
    }

    /// <summary>
    /// The suffix box stays disabled without families, because no existing suffixes can be checked
    /// or proposed.
    /// </summary>
    private void customRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      if (customRadioButton.Checked)
      {
        customNameTextbox.Enabled = true;
        customSeparatorTextbox.Enabled = true;
        customSufixTextbox.Enabled = true;
        if (noFamilies)
        {
          customSufixTextbox.Enabled = false;
        }
      }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      NewTypeNaming ntn = null;
      if (customRadioButton.Checked)
      {
        // An empty name or separator shows a warning and returns with the form still open;
        // whatever the message box returns, the method returns.
        if (customNameTextbox.Text.Length == 0)
        {
          string message = acMui.Localization.GetString("messageEnterTypeNamingNameValue");
          string caption = acMui.Localization.GetString("globalCaptionMessage");
          DialogResult result;

          result = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, 
            MessageBoxDefaultButton.Button1);

          if (result == System.Windows.Forms.DialogResult.OK)
          {
            return;
          }
          return;
        }
        if (customSeparatorTextbox.Text.Length == 0)
        {
          string message = acMui.Localization.GetString("messageEnterTypeNamingSeparatorValue");
          string caption = acMui.Localization.GetString("globalCaptionMessage");
          DialogResult result;

          result = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button1);

          if (result == System.Windows.Forms.DialogResult.OK)
          {
            return;
          }
          return;
        }
        // Name and separator are known to be non-empty here; the suffix may be empty.
        ntn = new NewTypeNaming(this.customNameTextbox.Text, this.customSeparatorTextbox.Text, this.customSufixTextbox.Text);
      }
      else
      {
        // The standard scheme is stored as "default" in all three fields, and Load recognises it
        // by the Name field.
        ntn = new NewTypeNaming("default", "default", "default");
      }

      // For other category ids nothing is written to a file, but ntnReturn is still set below.
      switch (_namingCategoryId)
      {
        case (int)BuiltInCategory.OST_Windows:
          BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.WindowsTypeNamingFile);
          break;
        case (int)BuiltInCategory.OST_Doors:
          BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.DoorsTypeNamingFile);
          break;
      }

      ntnReturn = ntn;
      this.Close();
    }

    /// <summary>
    /// Writes ntn as XML to a fixed file path, separate from the per-category files that Load and
    /// OK use; any exception is swallowed.
    /// </summary>
    public static void SerializeToXML(NewTypeNaming ntn)
    {
      try
      {
        XmlSerializer srrs = new XmlSerializer(typeof(NewTypeNaming));
        //create a file stream where we wanna write
        TextWriter writer = new StreamWriter(@"C:\ntn.xml");
        //call Serialize method and pass file stream and
        //naming object
        srrs.Serialize(writer, ntn);
        // Close the file stream
        writer.Close();
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Reads a NewTypeNaming from the same fixed path; returns null when reading or parsing throws.
    /// </summary>
    private static NewTypeNaming DeserializeFromXML()
    {
      NewTypeNaming ntnReturned = null;

      try
      {
        XmlSerializer srrs = new XmlSerializer(typeof(NewTypeNaming));
        //create a reader object
        TextReader reader = new StreamReader(@"C:\ntn.xml");
        ntnReturned = (NewTypeNaming)srrs.Deserialize(reader);
        reader.Close();
      }
      catch (Exception ex)
      {
      }

      return ntnReturned;
    }

    /// <summary>
    /// Same scan as the list version, but keyed by FamilySymbol so that callers keep the type
    /// together with its suffix. FamilySymbol keys are added once per type, so Add does not meet
    /// duplicates.
    /// </summary>
    private Dictionary<FamilySymbol, string> findFamilyTypesHavingSeparator(string separator)
    {
      Dictionary<FamilySymbol, string> dcSymbols = new Dictionary<FamilySymbol, string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsAfterSeparator(fs.Name, separator);
        if (matchFound != string.Empty)
        {
          dcSymbols.Add(fs, matchFound);
        }
        matchFound = string.Empty;
      }
      return dcSymbols;
    }

    /// <summary>
    /// Text before the last occurrence of the separator, per type. Example: "Door-90-A" with "-"
    /// gives "Door-90".
    /// </summary>
    private Dictionary<FamilySymbol, string> findFamilyTypesHavingSeparatorBefore(string separator)
    {
      Dictionary<FamilySymbol, string> dcSymbols = new Dictionary<FamilySymbol, string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsBeforeSeparator(fs.Name, separator);
        if (matchFound != string.Empty)
        {
          dcSymbols.Add(fs, matchFound);
        }
        matchFound = string.Empty;
      }
      return dcSymbols;
    }

    /// <summary>
    /// Only a separator equal to one of these eight characters is escaped; any other text,
    /// including longer strings, is used as a regex pattern as it is. A pattern that fails to parse
    /// or match is caught, and the result is "".
    /// </summary>
    private string getSymbolsAfterSeparator(string name, string separator)
    {
      if (separator == "*")
        separator = @"\*";
      if (separator == ".")
        separator = @"\.";
      if (separator == "+")
        separator = @"\+";
      if (separator == "?")
        separator = @"\?";
      if (separator == "(")
        separator = @"\(";
      if (separator == ")")
        separator = @"\)";
      if (separator == "[")
        separator = @"\[";
      if (separator == "]")
        separator = @"\]";

      // The greedy leading .* puts the capture after the last separator. Example: "W-12-3" with
      // "-" gives "3".
      string regExp = ".*" + separator + @"(?<afterSeparator>.*)";
      regExp = regExp.ToString();

      string matchOutput = "";
      try
      {
        Regex rx = new Regex(regExp);
        MatchCollection matches = rx.Matches(name);

        foreach (Match match in matches)
        {
          matchOutput = match.Groups["afterSeparator"].Value;
        }
      }
      catch { }
      return matchOutput;
    }

    private string getSymbolsBeforeSeparator(string name, string separator)
    {
      if (separator == "*")
        separator = @"\*";
      if (separator == ".")
        separator = @"\.";
      if (separator == "+")
        separator = @"\+";
      if (separator == "?")
        separator = @"\?";
      if (separator == "(")
        separator = @"\(";
      if (separator == ")")
        separator = @"\)";
      if (separator == "[")
        separator = @"\[";
      if (separator == "]")
        separator = @"\]";

      // The greedy named group takes everything up to the last separator, and the trailing .*
      // takes the rest.
      string regExp = @"(?<beforeSeparator>.*)" + separator + @".*";
      regExp = regExp.ToString();

      string matchOutput = "";
      try
      {
        Regex rx = new Regex(regExp);
        MatchCollection matches = rx.Matches(name);

        foreach (Match match in matches)
        {
          matchOutput = match.Groups["beforeSeparator"].Value;
        }
      }
      catch { }
      return matchOutput;
    }


    /// <summary>
    /// Advances a suffix by one: integers by arithmetic, letters in bijective base 26, so "z" gives
    /// "aa" and "AZ" gives "BA". Empty input gives "". Letters mixed with other characters map to 0
    /// and give "a" or "A". A digit string outside the Int32 range throws OverflowException, which
    /// is not caught here.
    /// </summary>
    public string getNextSymbolFromSymbol(string symbol)
    {
      string nextSymbol = "";
      if (symbol != "")
      {
        bool isNumber = false;
        int numb = 0;
        try
        {
          numb = Convert.ToInt32(symbol);
          isNumber = true;
        }
        catch (System.FormatException formatException)
        {

        }

        if (isNumber)
        {
          numb++;
          nextSymbol = numb.ToString();
          return nextSymbol;
        }

        // IsLower and IsUpper are both true for strings without letters, so the lowercase branch
        // is tested first and takes those strings.
        if (IsLower(symbol))
        {
          int numbLower = LetterToNumberLower(symbol);
          nextSymbol = NumberToLetterLower(++numbLower);
        }
        else
        {
          if (IsUpper(symbol))
          {
            int numbUpper = LetterToNumber(symbol);
            nextSymbol = NumberToLetter(++numbUpper);
          }
        }
      }
      return nextSymbol;
    }

    /// <summary>
    /// Returns the existing suffix with the highest value. Integers count as their value and
    /// letters through the base-26 mapping, all on one scale, so "3" and "c" tie and the first one
    /// seen wins. Example: "W-2", "W-b", "W-C" give 2, 2 and 3, so "C" is returned. An empty
    /// separator or no matches give "".
    /// </summary>
    private string getLattestSymbol(string separator)
    {
      List<string> lstSymbols = new List<string>();
      int indexMax = 0;
      if (separator != "")
      {
        string matchFound = "";
        foreach (FamilySymbol fs in _family.Symbols())
        {
          matchFound = getSymbolsAfterSeparator(fs.Name, separator);
          if (matchFound != string.Empty)
          {
            lstSymbols.Add(matchFound);
          }
          matchFound = string.Empty;
        }
        int numbUpperMax = 0;
        int numbUpper = 0;
        foreach (string symName in lstSymbols)
        {
          bool isNumber = false;
          int numb = 0;
          try
          {
            numb = Convert.ToInt32(symName);
            isNumber = true;
          }
          catch (System.FormatException formatException)
          {

          }

          // A number that is not a new maximum falls through to the letter checks.
          // LetterToNumberLower maps it to 0, so it cannot win there.
          if (isNumber)
          {
            numbUpper = numb;
            if (numbUpper > numbUpperMax)
            {
              indexMax = lstSymbols.IndexOf(symName);
              numbUpperMax = numbUpper;
              continue;
            }
          }

          if (IsLower(symName))
          {
            numbUpper = LetterToNumberLower(symName);
            if (numbUpper > numbUpperMax)
            {
              indexMax = lstSymbols.IndexOf(symName);
              numbUpperMax = numbUpper;
            }
          }
          else
          {
            if (IsUpper(symName))
            {
              numbUpper = LetterToNumber(symName);
              if (numbUpper > numbUpperMax)
              {
                indexMax = lstSymbols.IndexOf(symName);
                numbUpperMax = numbUpper;
              }
            }
          }
        }
        if (lstSymbols.Count == 0)
          return "";
      }
      else
      {
        return "";
      }

      return lstSymbols[indexMax];
    }

    /// <summary>
    /// Mirror of getLattestSymbol for the lowest value. The running minimum starts at 1000, so when
    /// every value is 1000 or more, index 0 (the first suffix found) is returned.
    /// </summary>
    private string getEarliestSymbol(string separator)
    {
      List<string> lstSymbols = new List<string>();
      int indexMin = 0;
      if (separator != "")
      {
        string matchFound = "";
        foreach (FamilySymbol fs in _family.Symbols())
        {
          matchFound = getSymbolsAfterSeparator(fs.Name, separator);
          if (matchFound != string.Empty)
          {
            lstSymbols.Add(matchFound);
          }
          matchFound = string.Empty;
        }
        int numbUpperMin = 1000;
        int numbUpper = 0;
        foreach (string symName in lstSymbols)
        {
          bool isNumber = false;
          int numb = 0;
          try
          {
            numb = Convert.ToInt32(symName);
            isNumber = true;
          }
          catch (System.FormatException formatException)
          {

          }

          if (isNumber)
          {
            numbUpper = numb;
            if (numbUpper < numbUpperMin)
            {
              indexMin = lstSymbols.IndexOf(symName);
              numbUpperMin = numbUpper;
              continue;
            }
          }

          if (IsLower(symName))
          {
            numbUpper = LetterToNumberLower(symName);
            if (numbUpper < numbUpperMin)
            {
              indexMin = lstSymbols.IndexOf(symName);
              numbUpperMin = numbUpper;
            }
          }
          else
          {
            if (IsUpper(symName))
            {
              numbUpper = LetterToNumber(symName);
              if (numbUpper < numbUpperMin)
              {
                indexMin = lstSymbols.IndexOf(symName);
                numbUpperMin = numbUpper;
              }
            }
          }
        }
        if (lstSymbols.Count == 0)
          return "";
      }
      else
      {
        return "";
      }

      return lstSymbols[indexMin];
    }

    /// <summary>
    /// Returns the text before the separator when every type that contains the separator shares it,
    /// otherwise "". Example: "Win-a" and "Win-b" with "-" give "Win"; adding "Door-a" gives "".
    /// Types without the separator do not count.
    /// </summary>
    private string FormatNameIfPossible(Dictionary<FamilySymbol, string> vf, string separator)
    {
      Dictionary<FamilySymbol, string> dcSymbols = new Dictionary<FamilySymbol, string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsBeforeSeparator(fs.Name, separator);
        if (matchFound != string.Empty)
        {
          dcSymbols.Add(fs, matchFound);
        }
        matchFound = string.Empty;
      }

      string nameToReturn = "";
      bool isFirstCharacter = true;
      bool newName = true;
      foreach (KeyValuePair<FamilySymbol, string> kvp in dcSymbols)
      {
        if (isFirstCharacter)
        {
          nameToReturn = kvp.Value;
          isFirstCharacter = false;
          newName = false;
          continue;
        }
        if (kvp.Value != nameToReturn)
        {
          newName = false;
          nameToReturn = "";
          break;
        }
      }

      return nameToReturn;
    }

    /// <summary>
    /// The name is used as the pattern, so each capture is the text after the last occurrence of
    /// the name. Its first character is returned when all such types agree. Example: "Win-a" and
    /// "Win_b" with name "Win" give "-" and "_", so the result is "".
    /// </summary>
    private string FormatSeparatorIfPossible(Dictionary<FamilySymbol, string> vf, string name)
    {
      Dictionary<FamilySymbol, string> dcSymbols = new Dictionary<FamilySymbol, string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsAfterSeparator(fs.Name, name);
        if (matchFound != string.Empty)
        {
          dcSymbols.Add(fs, matchFound);
        }
        matchFound = string.Empty;
      }

      string separatorToReturn = "";
      bool isFirstCharacter = true;
      bool newSeparator = true;
      foreach (KeyValuePair<FamilySymbol, string> kvp in dcSymbols)
      {
        if (isFirstCharacter)
        {
          if (kvp.Value.Length != 0)
          {
            separatorToReturn = kvp.Value[0].ToString();
            isFirstCharacter = false;
            newSeparator = false;
            continue;
          }
        }
        if (kvp.Value.Length != 0)
        {
          if (kvp.Value[0].ToString() != separatorToReturn)
          {
            newSeparator = false;
            separatorToReturn = "";
            break;
          }
        }
      }

      return separatorToReturn;
    }

    /// <summary>
    /// Gives the same result as the two-argument overload: only the family's type names and the
    /// separator are used.
    /// </summary>
    private string FormatNameIfPossible(Dictionary<FamilySymbol, string> vf, string separator, string name)
    {
      Dictionary<FamilySymbol, string> dcSymbols = new Dictionary<FamilySymbol, string>();
      string matchFound = string.Empty;
      foreach (FamilySymbol fs in _family.Symbols())
      {
        matchFound = getSymbolsBeforeSeparator(fs.Name, separator);
        if (matchFound != string.Empty)
        {
          dcSymbols.Add(fs, matchFound);
        }
        matchFound = string.Empty;
      }

      string nameToReturn = "";
      bool isFirstCharacter = true;
      bool newName = true;
      foreach (KeyValuePair<FamilySymbol, string> kvp in dcSymbols)
      {
        if (isFirstCharacter)
        {
          nameToReturn = kvp.Value;
          isFirstCharacter = false;
          newName = false;
          continue;
        }
        if (kvp.Value != nameToReturn)
        {
          newName = false;
          nameToReturn = "";
          break;
        }
      }

      return nameToReturn;
    }

    /// <summary>
    /// Bijective base 26 with no zero digit: 1 gives "a", 26 gives "z", 27 gives "aa", 28 gives
    /// "ab", and 0 gives "". Expects number of zero or more.
    /// </summary>
    public static string NumberToLetterLower(int number)
    {
      if (number == 0)
      {
        return "";
      }
      else
        return NumberToLetterLower((number - 1) / 26) + (char)(97 + ((number - 1) % 26));
    }

    /// <summary>
    /// Inverse of NumberToLetterLower: the rightmost letter has weight 1 and each letter to its
    /// left 26 times more. Example: "ab" is 26*1 + 2 = 28. An empty string, or any character
    /// outside a-z, gives 0.
    /// </summary>
    public static int LetterToNumberLower(string letters)
    {
      int len = letters.Length - 1;
      int baseChar = 97; //a = 97, so base = 97 and so on.
      int result = 0;
      int pow = 0;
      for (int i = len; i >= 0; i--)
      {
        if (letters[i] < 'a' || letters[i] > 'z') // if out of bounds of the a-z
          return 0;
        if (i == len)
        {
          result += (letters[i] - baseChar) + 1;
        }
        else
        {
          pow++;
          result += Convert.ToInt32(Math.Pow(26, pow)) * ((letters[i] - baseChar) + 1);
        }
      }
      return result;
    }

    /// <summary>
    /// Uppercase twin of NumberToLetterLower: 1 gives "A", 27 gives "AA".
    /// </summary>
    public static string NumberToLetter(int number)
    {
      if (number == 0)
      {
        return "";
      }
      else
        return NumberToLetter((number - 1) / 26) + (char)(65 + ((number - 1) % 26));
    }

    /// <summary>
    /// Uppercase twin of LetterToNumberLower: "AA" gives 27, and any character outside A-Z gives 0.
    /// </summary>
    public static int LetterToNumber(string letters)
    {
      int len = letters.Length - 1;
      int baseChar = 65; // A = 65, so base = 65 and so on.
      int result = 0;
      int pow = 0;
      for (int i = len; i >= 0; i--)
      {
        if (letters[i] < 'A' || letters[i] > 'Z') // if out of bounds of the A-Z
          return 0;
        if (i == len)
        {
          result += (letters[i] - baseChar) + 1;
        }
        else
        {
          pow++;
          result += Convert.ToInt32(Math.Pow(26, pow)) * ((letters[i] - baseChar) + 1);
        }
      }
      return result;
    }

    /// <summary>
    /// Reads the custom name box, not a parameter, and needs it to be non-empty, because value[0]
    /// is read at once. Example: "AB12" gives prefixIndex 2, "abc" gives -1, and "A1b" gives -2.
    /// </summary>
    private void GetMarkAlgorithm()
    {
      string value = this.customNameTextbox.Text;
      this.prefixIndex = -1;
      char c = value[0];
      SymbolType s = GetSymbolType(c);
      for (int i = 1; i <= value.Length - 1; i++)
      {
        char c1 = value[i];
        SymbolType currType = GetSymbolType(c1);
        if (s ==  currType)
        {
          continue;
        }

        if (this.prefixIndex >= 0)
        {
          this.prefixIndex = -2;
          return;
        }

        this.prefixIndex = i;

        s = currType;
      }
    }

    private SymbolType GetSymbolType(char character)
    {
      SymbolType symbolType = SymbolType.Undefined;
      try
      {
        // char.IsNumber also accepts Unicode number characters beyond 0-9.
        if (char.IsNumber(character))
        {
          return SymbolType.Numeric;
        }

        bool isUpper = character != char.ToLower(character);
        if (isUpper)
        {
          return SymbolType.Upper;
        }

        return SymbolType.Lower;
      }
      catch (Exception)
      {
      }

      return symbolType;
    }

    /// <summary>
    /// Splits currentEndName at the prefixIndex found in the custom name box, so currentEndName
    /// must be at least that long or Substring throws. It then converts the rest to a number and
    /// back. Example: with name "AB1" (prefixIndex 2), "XYc" splits into "XY" and "c", and "c" maps
    /// to 3 and back to "c", so the result is "XYc".
    /// </summary>
    private string GetNextSymbol(string currentEndName)
    {
      string nextSymbol = "";

      GetMarkAlgorithm();
      if (this.prefixIndex == -2)
      {
        return "";
      }

      string prefix = "";
      string target = currentEndName;
      if (this.prefixIndex > 0)
      {
        prefix = currentEndName.Substring(0, this.prefixIndex);
        target = currentEndName.Substring(this.prefixIndex);
      }

      // A target with any uppercase character counts as upper and is uppercased as a whole before
      // the conversion.
      bool isUpper = target != target.ToLower();
      if (isUpper)
      {
        target = target.ToUpper();
      }
      else
      {
        target = target.ToLower();
      }

      string mark = target;
      int originalNumb = 0;
      bool isNumber = false;

      try
      {
        originalNumb = Convert.ToInt32(mark);
        isNumber = true;
      }
      catch (System.FormatException formatException)
      {

      }

      if (!isNumber)
      {
        if (isUpper)
        {
          originalNumb = LetterToNumber(mark);
        }
        else
        {
          originalNumb = LetterToNumberLower(mark);
        }
      }

      var number = originalNumb;
      if (isNumber)
      {
        nextSymbol = prefix + number.ToString();
      }
      else
      {
        if (isUpper)
        {
          nextSymbol = prefix + NumberToLetter(number);
        }
        else
        {
          nextSymbol = prefix + NumberToLetterLower(number);
        }
      }

      return nextSymbol;
    }

    /// <summary>
    /// Strings without letters, including "", count as uppercase here and as lowercase in IsLower.
    /// </summary>
    public static bool IsUpper(string value)
    {
      // Consider string to be uppercase if it has no lowercase letters.
      for (int i = 0; i < value.Length; i++)
      {
        if (char.IsLower(value[i]))
        {
          return false;
        }
      }
      return true;
    }

    public static bool IsLower(string value)
    {
      // Consider string to be lowercase if it has no uppercase letters.
      for (int i = 0; i < value.Length; i++)
      {
        if (char.IsUpper(value[i]))
        {
          return false;
        }
      }
      return true;
    }

    private void NameLabel_Click(object sender, EventArgs e)
    {

    }

    private void label4_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Example: types "W-a" and "W-b" and the separator "-" give the name "W". An empty old suffix
    /// starts the search at "a"; "a" and "b" are taken, so "c" is written.
    /// </summary>
    private void customSeparatorTextbox_TextChanged(object sender, EventArgs e)
    {
      if (!noFamilies)
      {
        TextBox textBox = sender as TextBox;

        Dictionary<FamilySymbol, string> vf = findFamilyTypesHavingSeparator(textBox.Text);
        string suffix = "";
        string format = FormatNameIfPossible(vf, textBox.Text);

        // This runs customNameTextbox_TextChanged, which may assign the separator box in turn.
        this.customNameTextbox.Text = format;
        string currentSuffix = customSufixTextbox.Text;
        bool isNumber = false;
        // Only the style of the old suffix is used: an integer restarts at "1", non-empty text
        // without lowercase letters at "A", anything else at "a". All exceptions are caught, so an
        // oversized digit string counts as text and restarts at "A".
        try
        {
          int numb = Convert.ToInt32(currentSuffix);
          isNumber = true;
        }
        catch (System.Exception ex)
        {
        }
        if (isNumber)
        {
          this.customSufixTextbox.Text = "1";
          suffix = "1";
        }
        else
        {
          if (IsUpper(currentSuffix))
          {
            if (currentSuffix != "")
            {
              this.customSufixTextbox.Text = "A";
              suffix = "A";
            }
            else
            {
              this.customSufixTextbox.Text = "a";
              suffix = "a";
            }

          }
          else
          {
            this.customSufixTextbox.Text = "a";
            suffix = "a";
          }
        }

        // Used only below: an uppercase suffix is written back only when this latest existing
        // suffix has no lowercase letters.
        string symbol = getLattestSymbol(textBox.Text);

        // Each step gives a higher value, and the family has a finite number of types, so the loop
        // ends; an empty result from getNextSymbolFromSymbol counts as free.
        while (!isValidSymbol(textBox.Text, suffix, _family))
        {
          suffix = this.getNextSymbolFromSymbol(suffix);
        }

        if (suffix != "")
        {
          bool isNumberMatch = false;
          int numb = 0;
          try
          {
            numb = Convert.ToInt32(suffix);
            isNumberMatch = true;
          }
          catch (System.FormatException formatException)
          {

          }

          if (isNumberMatch)
          {
            // Writing the suffix box runs customSufixTextbox_TextChanged, which colors the box and
            // enables OK for the free suffix found.
            this.customSufixTextbox.Text = numb.ToString();
            return;
          }

          if (IsLower(suffix))
          {
            int numbLower = LetterToNumberLower(suffix);
            this.customSufixTextbox.Text = NumberToLetterLower(numbLower);
          }
          else
          {
            if (IsUpper(symbol))
            {
              int numbUpper = LetterToNumber(suffix);
              this.customSufixTextbox.Text = NumberToLetter(numbUpper);
            }
          }
        }

        textBox.BackColor = Color.White;
        textBox.ForeColor = Color.Black;
      }
    }

    /// <summary>
    /// Marks the suffix red and disables OK when the suffix, in either case, already follows the
    /// current separator in an existing type name. An empty suffix never appears in that list, so
    /// it is always accepted.
    /// </summary>
    private void customSufixTextbox_TextChanged(object sender, EventArgs e)
    {
      if (!noFamilies)
      {
        TextBox textBox = sender as TextBox;
        string currentSuffix = textBox.Text;

        if (!isValidSymbol(customSeparatorTextbox.Text, currentSuffix, _family))
        {
          textBox.BackColor = System.Drawing.Color.Red;
          textBox.ForeColor = System.Drawing.Color.Black;
          this.buttonOK.Enabled = false;
        }
        else
        {
          textBox.BackColor = Color.White;
          textBox.ForeColor = Color.Black;
          this.buttonOK.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Proposes the first character that follows the name in every matching type name as the
    /// separator, and leaves the separator box unchanged when no single character is shared.
    /// </summary>
    private void customNameTextbox_TextChanged(object sender, EventArgs e)
    {
      if (!noFamilies)
      {
        TextBox textBox = sender as TextBox;
        Dictionary<FamilySymbol, string> dcSeparators = findFamilyTypesHavingSeparatorBefore(textBox.Text);
        string separator = FormatSeparatorIfPossible(dcSeparators, textBox.Text);
        if (separator != "")
        {
          this.customSeparatorTextbox.Text = separator;
        }
      }
    }

    /// <summary>
    /// Saves the bounds into the static fields for the next instance's SetPosition; this runs on
    /// OK, on Cancel and on the close box.
    /// </summary>
    private void NamingConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
    {
			locationX = this.Location.X;
			locationY = this.Location.Y;
      formHeight = this.Height;
      formWidth = this.Width;
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls and wires all handlers, including Load and FormClosing. The standard
    /// radio button starts checked, the standard boxes start disabled, and the grid does not let
    /// the user add or delete rows.
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBoxStandartTypeNaming = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.labelSuffix = new System.Windows.Forms.Label();
      this.standartNameTextbox = new System.Windows.Forms.TextBox();
      this.labelName = new System.Windows.Forms.Label();
      this.standartSufixTextbox = new System.Windows.Forms.TextBox();
      this.standartSeparatorTextbox = new System.Windows.Forms.TextBox();
      this.labelSeparator = new System.Windows.Forms.Label();
      this.groupBoxCustomTypeNaming = new System.Windows.Forms.GroupBox();
      this.customTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.labelSuffix1 = new System.Windows.Forms.Label();
      this.customSufixTextbox = new System.Windows.Forms.TextBox();
      this.labelName1 = new System.Windows.Forms.Label();
      this.customNameTextbox = new System.Windows.Forms.TextBox();
      this.labelSeparator1 = new System.Windows.Forms.Label();
      this.customSeparatorTextbox = new System.Windows.Forms.TextBox();
      this.dataGridView = new System.Windows.Forms.DataGridView();
      this.standartRadioButton = new System.Windows.Forms.RadioButton();
      this.customRadioButton = new System.Windows.Forms.RadioButton();
      this.buttonOK = new System.Windows.Forms.Button();
      this.labelFamily = new System.Windows.Forms.Label();
      this.labelFamilyTypes = new System.Windows.Forms.Label();
      this.familyLabelsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.groupBoxStandartTypeNaming.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.groupBoxCustomTypeNaming.SuspendLayout();
      this.customTableLayoutPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
      this.familyLabelsTableLayoutPanel.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxStandartTypeNaming
      // 
      this.groupBoxStandartTypeNaming.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxStandartTypeNaming.AutoSize = true;
      this.groupBoxStandartTypeNaming.Controls.Add(this.tableLayoutPanel2);
      this.groupBoxStandartTypeNaming.Location = new System.Drawing.Point(32, 12);
      this.groupBoxStandartTypeNaming.Name = "groupBoxStandartTypeNaming";
      this.groupBoxStandartTypeNaming.Size = new System.Drawing.Size(233, 82);
      this.groupBoxStandartTypeNaming.TabIndex = 0;
      this.groupBoxStandartTypeNaming.TabStop = false;
      this.groupBoxStandartTypeNaming.Text = "Standart type naming";
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.AutoSize = true;
      this.tableLayoutPanel2.ColumnCount = 3;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel2.Controls.Add(this.labelSuffix, 2, 0);
      this.tableLayoutPanel2.Controls.Add(this.standartNameTextbox, 0, 1);
      this.tableLayoutPanel2.Controls.Add(this.labelName, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.standartSufixTextbox, 2, 1);
      this.tableLayoutPanel2.Controls.Add(this.standartSeparatorTextbox, 1, 1);
      this.tableLayoutPanel2.Controls.Add(this.labelSeparator, 1, 0);
      this.tableLayoutPanel2.Location = new System.Drawing.Point(6, 19);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 2;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel2.Size = new System.Drawing.Size(214, 44);
      this.tableLayoutPanel2.TabIndex = 0;
      // 
      // labelSuffix
      // 
      this.labelSuffix.AutoSize = true;
      this.labelSuffix.Location = new System.Drawing.Point(168, 0);
      this.labelSuffix.Name = "labelSuffix";
      this.labelSuffix.Size = new System.Drawing.Size(30, 13);
      this.labelSuffix.TabIndex = 5;
      this.labelSuffix.Text = "Sufix";
      // 
      // standartNameTextbox
      // 
      this.standartNameTextbox.Enabled = false;
      this.standartNameTextbox.Location = new System.Drawing.Point(3, 16);
      this.standartNameTextbox.Name = "standartNameTextbox";
      this.standartNameTextbox.Size = new System.Drawing.Size(100, 20);
      this.standartNameTextbox.TabIndex = 0;
      // 
      // labelName
      // 
      this.labelName.AutoSize = true;
      this.labelName.Location = new System.Drawing.Point(3, 0);
      this.labelName.Name = "labelName";
      this.labelName.Size = new System.Drawing.Size(35, 13);
      this.labelName.TabIndex = 3;
      this.labelName.Text = "Name";
      this.labelName.Click += new System.EventHandler(this.NameLabel_Click);
      // 
      // standartSufixTextbox
      // 
      this.standartSufixTextbox.Enabled = false;
      this.standartSufixTextbox.Location = new System.Drawing.Point(168, 16);
      this.standartSufixTextbox.Name = "standartSufixTextbox";
      this.standartSufixTextbox.Size = new System.Drawing.Size(39, 20);
      this.standartSufixTextbox.TabIndex = 2;
      // 
      // standartSeparatorTextbox
      // 
      this.standartSeparatorTextbox.Enabled = false;
      this.standartSeparatorTextbox.Location = new System.Drawing.Point(109, 16);
      this.standartSeparatorTextbox.Name = "standartSeparatorTextbox";
      this.standartSeparatorTextbox.Size = new System.Drawing.Size(39, 20);
      this.standartSeparatorTextbox.TabIndex = 1;
      // 
      // labelSeparator
      // 
      this.labelSeparator.AutoSize = true;
      this.labelSeparator.Location = new System.Drawing.Point(109, 0);
      this.labelSeparator.Name = "labelSeparator";
      this.labelSeparator.Size = new System.Drawing.Size(53, 13);
      this.labelSeparator.TabIndex = 4;
      this.labelSeparator.Text = "Separator";
      // 
      // groupBoxCustomTypeNaming
      // 
      this.groupBoxCustomTypeNaming.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxCustomTypeNaming.AutoSize = true;
      this.groupBoxCustomTypeNaming.Controls.Add(this.customTableLayoutPanel);
      this.groupBoxCustomTypeNaming.Location = new System.Drawing.Point(32, 100);
      this.groupBoxCustomTypeNaming.Name = "groupBoxCustomTypeNaming";
      this.groupBoxCustomTypeNaming.Size = new System.Drawing.Size(233, 82);
      this.groupBoxCustomTypeNaming.TabIndex = 1;
      this.groupBoxCustomTypeNaming.TabStop = false;
      this.groupBoxCustomTypeNaming.Text = "Custom type naming";
      // 
      // customTableLayoutPanel
      // 
      this.customTableLayoutPanel.AutoSize = true;
      this.customTableLayoutPanel.ColumnCount = 3;
      this.customTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.customTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.customTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.customTableLayoutPanel.Controls.Add(this.labelSuffix1, 2, 0);
      this.customTableLayoutPanel.Controls.Add(this.customSufixTextbox, 2, 1);
      this.customTableLayoutPanel.Controls.Add(this.labelName1, 0, 0);
      this.customTableLayoutPanel.Controls.Add(this.customNameTextbox, 0, 1);
      this.customTableLayoutPanel.Controls.Add(this.labelSeparator1, 1, 0);
      this.customTableLayoutPanel.Controls.Add(this.customSeparatorTextbox, 1, 1);
      this.customTableLayoutPanel.Location = new System.Drawing.Point(6, 19);
      this.customTableLayoutPanel.Name = "customTableLayoutPanel";
      this.customTableLayoutPanel.RowCount = 2;
      this.customTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.customTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.customTableLayoutPanel.Size = new System.Drawing.Size(214, 43);
      this.customTableLayoutPanel.TabIndex = 0;
      // 
      // labelSuffix1
      // 
      this.labelSuffix1.AutoSize = true;
      this.labelSuffix1.Location = new System.Drawing.Point(168, 0);
      this.labelSuffix1.Name = "labelSuffix1";
      this.labelSuffix1.Size = new System.Drawing.Size(30, 13);
      this.labelSuffix1.TabIndex = 11;
      this.labelSuffix1.Text = "Sufix";
      this.labelSuffix1.Click += new System.EventHandler(this.label4_Click);
      // 
      // customSufixTextbox
      // 
      this.customSufixTextbox.Location = new System.Drawing.Point(168, 16);
      this.customSufixTextbox.Name = "customSufixTextbox";
      this.customSufixTextbox.Size = new System.Drawing.Size(39, 20);
      this.customSufixTextbox.TabIndex = 8;
      this.customSufixTextbox.TextChanged += new System.EventHandler(this.customSufixTextbox_TextChanged);
      // 
      // labelName1
      // 
      this.labelName1.AutoSize = true;
      this.labelName1.Location = new System.Drawing.Point(3, 0);
      this.labelName1.Name = "labelName1";
      this.labelName1.Size = new System.Drawing.Size(35, 13);
      this.labelName1.TabIndex = 9;
      this.labelName1.Text = "Name";
      // 
      // customNameTextbox
      // 
      this.customNameTextbox.Location = new System.Drawing.Point(3, 16);
      this.customNameTextbox.Name = "customNameTextbox";
      this.customNameTextbox.Size = new System.Drawing.Size(100, 20);
      this.customNameTextbox.TabIndex = 6;
      this.customNameTextbox.TextChanged += new System.EventHandler(this.customNameTextbox_TextChanged);
      // 
      // labelSeparator1
      // 
      this.labelSeparator1.AutoSize = true;
      this.labelSeparator1.Location = new System.Drawing.Point(109, 0);
      this.labelSeparator1.Name = "labelSeparator1";
      this.labelSeparator1.Size = new System.Drawing.Size(53, 13);
      this.labelSeparator1.TabIndex = 10;
      this.labelSeparator1.Text = "Separator";
      // 
      // customSeparatorTextbox
      // 
      this.customSeparatorTextbox.Location = new System.Drawing.Point(109, 16);
      this.customSeparatorTextbox.Name = "customSeparatorTextbox";
      this.customSeparatorTextbox.Size = new System.Drawing.Size(39, 20);
      this.customSeparatorTextbox.TabIndex = 7;
      this.customSeparatorTextbox.TextChanged += new System.EventHandler(this.customSeparatorTextbox_TextChanged);
      // 
      // dataGridView
      // 
      this.dataGridView.AllowUserToAddRows = false;
      this.dataGridView.AllowUserToDeleteRows = false;
      this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView.Location = new System.Drawing.Point(12, 224);
      this.dataGridView.Name = "dataGridView";
      this.dataGridView.Size = new System.Drawing.Size(253, 180);
      this.dataGridView.TabIndex = 2;
      // 
      // standartRadioButton
      // 
      this.standartRadioButton.AutoSize = true;
      this.standartRadioButton.Checked = true;
      this.standartRadioButton.Location = new System.Drawing.Point(12, 21);
      this.standartRadioButton.Name = "standartRadioButton";
      this.standartRadioButton.Size = new System.Drawing.Size(14, 13);
      this.standartRadioButton.TabIndex = 3;
      this.standartRadioButton.TabStop = true;
      this.standartRadioButton.UseVisualStyleBackColor = true;
      this.standartRadioButton.CheckedChanged += new System.EventHandler(this.standartRadioButton_CheckedChanged);
      // 
      // customRadioButton
      // 
      this.customRadioButton.AutoSize = true;
      this.customRadioButton.Location = new System.Drawing.Point(12, 109);
      this.customRadioButton.Name = "customRadioButton";
      this.customRadioButton.Size = new System.Drawing.Size(14, 13);
      this.customRadioButton.TabIndex = 4;
      this.customRadioButton.UseVisualStyleBackColor = true;
      this.customRadioButton.CheckedChanged += new System.EventHandler(this.customRadioButton_CheckedChanged);
      // 
      // buttonOK
      // 
      this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOK.Location = new System.Drawing.Point(3, 3);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 5;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // labelFamily
      // 
      this.labelFamily.AutoSize = true;
      this.labelFamily.Location = new System.Drawing.Point(3, 0);
      this.labelFamily.Name = "labelFamily";
      this.labelFamily.Size = new System.Drawing.Size(42, 13);
      this.labelFamily.TabIndex = 6;
      this.labelFamily.Text = "Family: ";
      // 
      // labelFamilyTypes
      // 
      this.labelFamilyTypes.AutoSize = true;
      this.labelFamilyTypes.Location = new System.Drawing.Point(3, 13);
      this.labelFamilyTypes.Name = "labelFamilyTypes";
      this.labelFamilyTypes.Size = new System.Drawing.Size(68, 13);
      this.labelFamilyTypes.TabIndex = 7;
      this.labelFamilyTypes.Text = "FamilyTypes:";
      // 
      // familyLabelsTableLayoutPanel
      // 
      this.familyLabelsTableLayoutPanel.AutoSize = true;
      this.familyLabelsTableLayoutPanel.ColumnCount = 1;
      this.familyLabelsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.familyLabelsTableLayoutPanel.Controls.Add(this.labelFamily, 0, 0);
      this.familyLabelsTableLayoutPanel.Controls.Add(this.labelFamilyTypes, 0, 1);
      this.familyLabelsTableLayoutPanel.Location = new System.Drawing.Point(12, 188);
      this.familyLabelsTableLayoutPanel.Name = "familyLabelsTableLayoutPanel";
      this.familyLabelsTableLayoutPanel.RowCount = 2;
      this.familyLabelsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.familyLabelsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.familyLabelsTableLayoutPanel.Size = new System.Drawing.Size(200, 31);
      this.familyLabelsTableLayoutPanel.TabIndex = 8;
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.tableLayoutPanel1.AutoSize = true;
      this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 1, 0);
      this.tableLayoutPanel1.Controls.Add(this.buttonOK, 0, 0);
      this.tableLayoutPanel1.Location = new System.Drawing.Point(103, 410);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 1;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.Size = new System.Drawing.Size(162, 29);
      this.tableLayoutPanel1.TabIndex = 9;
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.Location = new System.Drawing.Point(84, 3);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 6;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // NamingConfigurationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.ClientSize = new System.Drawing.Size(273, 446);
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.familyLabelsTableLayoutPanel);
      this.Controls.Add(this.customRadioButton);
      this.Controls.Add(this.standartRadioButton);
      this.Controls.Add(this.dataGridView);
      this.Controls.Add(this.groupBoxCustomTypeNaming);
      this.Controls.Add(this.groupBoxStandartTypeNaming);
      this.Name = "NamingConfigurationForm";
      this.ShowIcon = false;
      this.Text = "Configuration";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NamingConfigurationForm_FormClosing);
      this.Load += new System.EventHandler(this.NewTypeNamingForm_Load);
      this.groupBoxStandartTypeNaming.ResumeLayout(false);
      this.groupBoxStandartTypeNaming.PerformLayout();
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel2.PerformLayout();
      this.groupBoxCustomTypeNaming.ResumeLayout(false);
      this.groupBoxCustomTypeNaming.PerformLayout();
      this.customTableLayoutPanel.ResumeLayout(false);
      this.customTableLayoutPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
      this.familyLabelsTableLayoutPanel.ResumeLayout(false);
      this.familyLabelsTableLayoutPanel.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

  }
}
