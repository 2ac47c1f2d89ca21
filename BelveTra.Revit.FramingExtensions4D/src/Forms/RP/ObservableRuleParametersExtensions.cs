/*
 * Attaches one PropertyChanged handler to a whole tree of rule parameters. The extension method
 * sets the handler on the given collection, then walks its items and goes down into each
 * RuleParameterGroup's GroupParameters. For a RuleParametersTwoColumnsGroup it calls into that
 * group, which calls the extension method again for each of its columns' collections. An exception
 * inside a nested group is swallowed, so that branch is skipped and the remaining siblings still
 * get the handler.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Xml.Serialization;

using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Forms.RP;

public static class ObservableRuleParametersExtensions
{
    public static void SetPropertyChangedEventHandler<T>(
        this ObservableCollectionEx<T> collection,
        PropertyChangedEventHandler handler) where T : INotifyPropertyChanged
    {
        // The handler is set at this level before any nested collection is visited, so a failure
        // further down never leaves the outer collection without it.
        collection.SetPropertyChanged(handler);

        foreach (var rule in collection)
        {
            // Plain groups recurse on their own collection; two-column groups are handed back to
            // their own method so both columns are covered.
            if (rule is RuleParameterGroup group)
            {
                // Swallowing here keeps the foreach going over later items when one nested group
                // throws.
                try
                {
                    SetPropertyChangedEventHandler(group.GroupParameters, handler);
                }
                catch
                {
                }
            }
            else if (rule is RuleParametersTwoColumnsGroup groupTwoColumns)
            {
                try
                {
                    groupTwoColumns.SetPropertyChangedEventHandler(handler);
                }
                catch
                {
                }
            }
        }
    }
}

public class RuleParameterExtendedWithCommand : RuleParameterExtended
{
    private ICommand _command;
    private string _commandCaption;

    /// <summary>
    /// Command is left out of XML serialization and its setter raises no change notification;
    /// CommandCaption is serialized and notifies on every set.
    /// </summary>
    [XmlIgnore]
    public ICommand Command
    {
        get => _command;
        set => _command = value;
    }

    public string CommandCaption
    {
        get => _commandCaption;
        set
        {
            _commandCaption = value;
            OnPropertyChanged(nameof(CommandCaption));
        }
    }
}

public class RuleParametersTwoColumnsGroup : RuleParameterExtended,
    ISetPropertyChangedEventHandler
{
    public RuleParametersTwoColumnsGroup(string name, string caption)
    {
        Name = name;
        Caption = caption;

        // Both columns start empty and take the same name and caption as the outer group.
        ColumnOne = new RuleParameterGroup(name, caption);
        ColumnTwo = new RuleParameterGroup(name, caption);

        ToolTipDescription = "TwoColumnsRuleParameters";
    }

    public RuleParameterGroup ColumnOne { get; set; }
    public RuleParameterGroup ColumnTwo { get; set; }

    public void SetPropertyChangedEventHandler(PropertyChangedEventHandler handler)
    {
        // A null column or a null collection is skipped instead of throwing.
        ColumnOne?.GroupParameters?.SetPropertyChangedEventHandler(handler);
        ColumnTwo?.GroupParameters?.SetPropertyChangedEventHandler(handler);
    }
}

public class RuleParameterGroup : RuleParameterExtended, ISetPropertyChangedEventHandler
{
    /// <summary>
    /// GroupParameters has a plain auto-property setter, so assigning a new collection later does
    /// not update ValueObject.
    /// </summary>
    public ObservableCollectionEx<RuleParameterExtended> GroupParameters { get; set; }

    public RuleParameterGroup(string name, string caption)
    {
        Name = name;
        Caption = caption;

        GroupParameters = new ObservableCollectionEx<RuleParameterExtended>();

        ToolTipDescription = "Black";
        ValueObject = GroupParameters;
    }

    public void Add(RuleParameterExtended rule)
    {
        // Null rules are dropped silently so the collection never holds null entries.
        if (rule is null)
        {
            return;
        }

        GroupParameters.Add(rule);
    }

    public void SetPropertyChangedEventHandler(PropertyChangedEventHandler handler)
    {
        try
        {
            GroupParameters.SetPropertyChangedEventHandler(handler);
        }
        catch
        {
        }
    }
}
