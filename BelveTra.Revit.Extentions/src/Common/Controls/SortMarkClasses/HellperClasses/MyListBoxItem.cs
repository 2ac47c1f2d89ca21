namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses
{
    /// <summary>
    /// A list box entry: the object it stands for and the text shown.
    /// </summary>
    public class MyListBoxItem
    {
        public object Key { get; set; }
        public string Text { get; set; }

        public MyListBoxItem(object key, string text)
        {
            Key = key;
            Text = text;
        }

        public override bool Equals(object obj) => obj is MyListBoxItem other && Equals(Key, other.Key);

        public override int GetHashCode() => Key?.GetHashCode() ?? 0;

        public override string ToString() => Text;
    }
}
