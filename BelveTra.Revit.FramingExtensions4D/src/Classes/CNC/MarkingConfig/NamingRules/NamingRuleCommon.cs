using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules
{
  /// <summary>
  /// Поля сделаны свойствами. Добавление нового поля не потребует изменения списка свойств вида
  /// </summary>
  [Obsolete("For new items with marking rules use NamingRuleByParameterCommon")]
  public class NamingRuleCommon : NamingRule, INotifyPropertyChanged
  {
    #region Constructors
    /// <summary>
    /// XmlSerializer needs this public parameterless constructor. Every default below comes from
    /// the field and property initializers that run here.
    /// </summary>
    public NamingRuleCommon()
      : base()
    {
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// When an element is missing from the XML, the property keeps its default. Here that means
    /// members are marked and their positions printed, but position marking stays off.
    /// </summary>
    public bool MarkMembers { get; set; } = true;

    /// <summary>
    /// Включена ли возможность выбора параметра для какой-то категории
    /// </summary>
    private bool _enableMarkPositionMembers = true;
    public bool MarkPositionMembers { get; set; }
    public bool EnableMarkPositionMembers
    {
      get => true;
      set => _enableMarkPositionMembers = value;
    }

    public bool PrintMembersPositions { get; set; } = true;

    public bool PrintMembersPositionsProjectedToSide { get; set; }
    public bool PrintDetailPositionLines { get; set; }

    /// <summary>
    /// Сторона, на которую проецируются позиции членов
    /// </summary>
    private LayoutMarkingSideEnum _membersPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;
    /// <summary>
    /// All side settings default to Outer. Projection defaults to both sides.
    /// </summary>
    public LayoutMarkingSideEnum MembersPositionsProjectedToSide
    {
      get => _membersPositionsProjectedToSide;
      set => _membersPositionsProjectedToSide = value;
    }

    public bool ProjectMembersLeftSidePositionsToSide { get; set; }
    public bool ProjectMembersRightSidePositionsToSide { get; set; }

    /// <summary>
    /// Сторона, на которую проецируются позиции членов слева
    /// </summary>
    private LayoutMarkingSideEnum _membersLeftPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;
    public LayoutMarkingSideEnum MembersLeftPositionsProjectedToSide
    {
      get => _membersLeftPositionsProjectedToSide;
      set => _membersLeftPositionsProjectedToSide = value;
    }

    /// <summary>
    /// Сторона, на которую проецируются позиции членов справа
    /// </summary>
    private LayoutMarkingSideEnum _membersRightPositionsProjectedToSide = LayoutMarkingSideEnum.Outer;
    public LayoutMarkingSideEnum MembersRightPositionsProjectedToSide
    {
      get => _membersRightPositionsProjectedToSide;
      set => _membersRightPositionsProjectedToSide = value;
    }


    public bool IncludeRotatedPrintElementPositions { get; set; } = true;
    public bool IncludeWithCutEndsPrintElementPositions { get; set; } = true;

    /// <summary>
    /// На какой стороне наносятся марки
    /// </summary>
    private LayoutMarkingSideEnum _markingSide = LayoutMarkingSideEnum.Outer;
    public LayoutMarkingSideEnum MarkingSide
    {
      get => _markingSide;
      set => _markingSide = value;
    }

    /// <summary>
    /// На какой стороне наносятся обозначения позиций
    /// </summary>
    private LayoutMarkingSideEnum _markPositionSide = LayoutMarkingSideEnum.Outer;
    public LayoutMarkingSideEnum MarkPositionSide
    {
      get => _markPositionSide;
      set => _markPositionSide = value;
    }

    public bool PrintSidePositionArrows { get; set; }

    /// <summary>
    /// Смещать ли обозначения позиций элементов, чтобы они не перекрывались
    /// </summary>
    public bool MoveOverlappingPositionMarks { get; set; }

    /// <summary>
    /// В какие стороны рисовать проекции положений элементов
    /// </summary>
    private List<LayoutMarkingSideEnum> _projectionSides = new List<LayoutMarkingSideEnum>()
    { LayoutMarkingSideEnum.Outer, LayoutMarkingSideEnum.Inner };

    /// <summary>
    /// XmlSerializer skips this property, so a loaded rule always starts with the default list of
    /// Outer and Inner. The getter hands out the live list, so adding or removing sides through it
    /// changes this rule. A null assigned here is stored as is.
    /// </summary>
    [XmlIgnore]
    public List<LayoutMarkingSideEnum> ProjectionSides
    {
      get => _projectionSides;
      set => _projectionSides = value;
    }

    #endregion Properties
  }
}
