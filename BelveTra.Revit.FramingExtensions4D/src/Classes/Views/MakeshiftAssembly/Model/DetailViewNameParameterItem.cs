using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;

/// <summary>
/// The value a part of a detail view name is made of.
/// </summary>
public enum DetailViewNameParameterItemType
{
    HostMark,
    AssemblyName,
    AssemblyMark,
    ViewName
}

/// <summary>
/// One part of a detail view name: its value with the text put before and after it. IsSelected
/// marks it in the available list, IsSelectedSelected in the selected list.
/// </summary>
public class DetailViewNameParameterItem : INotifyPropertyChanged
{
    private string _prefix = "";
    private string _suffix = "";
    private bool _isSelected;
    private bool _isSelectedSelected;

    public DetailViewNameParameterItem()
    {
    }

    public DetailViewNameParameterItem(DetailViewNameParameterItemType parameter)
    {
        Parameter = parameter;
    }

    public DetailViewNameParameterItemType Parameter { get; set; }

    public string Prefix
    {
        get => _prefix;
        set
        {
            _prefix = value;
            OnPropertyChanged("Prefix");
        }
    }

    public string Suffix
    {
        get => _suffix;
        set
        {
            _suffix = value;
            OnPropertyChanged("Suffix");
        }
    }

    [XmlIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }

    [XmlIgnore]
    public bool IsSelectedSelected
    {
        get => _isSelectedSelected;
        set
        {
            _isSelectedSelected = value;
            OnPropertyChanged("IsSelectedSelected");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
