// Stand-in for the Revit host (RevitAPI): Category; each document keeps one per built-in category.
namespace Autodesk.Revit.DB
{
    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }

    /// <summary>Sub-categories by name.</summary>
    public class CategoryNameMap : System.Collections.IEnumerable
    {
        private readonly System.Collections.Generic.Dictionary<string, Category> _items = new System.Collections.Generic.Dictionary<string, Category>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(string key) => _items.ContainsKey(key);
        public Category get_Item(string key) => _items.TryGetValue(key, out var c) ? c : null;
        public void Insert(string key, Category item) => _items[key] = item;
        public System.Collections.IEnumerator GetEnumerator() => _items.Values.GetEnumerator();
    }

    public class CategorySet : System.Collections.IEnumerable
    {
        private readonly System.Collections.Generic.List<Category> _items = new System.Collections.Generic.List<Category>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Category item) { if (Contains(item)) return false; _items.Add(item); return true; }
        public bool Contains(Category item) => _items.Exists(c => c.Id == item.Id);
        public int Erase(Category item) => _items.RemoveAll(c => c.Id == item.Id);
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class LevelType : ElementType
    {
        public LevelType(Document document) : base(document) { }
    }

    public class Category
    {
        internal Category(Document document, BuiltInCategory builtIn, string name)
        {
            Id = new ElementId((int)builtIn);
            Name = name;
        }

        /// <summary>A subcategory of parent: its id is that of its projection graphics style.</summary>
        internal Category(Document document, Category parent, string name)
        {
            Name = name;
            Parent = parent;
            CategoryType = parent.CategoryType;
            _projectionStyle = new GraphicsStyle(document, this, GraphicsStyleType.Projection);
            Id = _projectionStyle.Id;
            parent.SubCategories.Insert(name, this);
        }

        private readonly GraphicsStyle _projectionStyle;
        /// <summary>
        /// Only subcategories made by the second constructor have a style here, and only for
        /// projection, so built-in categories and cut styles give null; in Revit, built-in
        /// categories have graphics styles too.
        /// </summary>
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType styleType) => styleType == GraphicsStyleType.Projection ? _projectionStyle : null;
        public Color LineColor { get; set; } = new Color(0, 0, 0);
        private readonly System.Collections.Generic.Dictionary<GraphicsStyleType, int> _lineWeights = new System.Collections.Generic.Dictionary<GraphicsStyleType, int>();
        public int? GetLineWeight(GraphicsStyleType styleType) => _lineWeights.TryGetValue(styleType, out var w) ? w : (int?)null;
        public void SetLineWeight(int lineWeight, GraphicsStyleType styleType) => _lineWeights[styleType] = lineWeight;

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory => (BuiltInCategory)Id.IntegerValue;
        public bool get_Visible(View view) => !view.GetCategoryHidden(Id);
        public void set_Visible(View view, bool visible) => view.SetCategoryHidden(Id, !visible);
        public CategoryType CategoryType { get; set; } = CategoryType.Model;
        public bool AllowsBoundParameters { get; set; } = true;
        /// <summary>
        /// The name decides this here, while Revit reports whether a category is a tag category
        /// regardless of its name.
        /// </summary>
        public bool IsTagCategory => Name.EndsWith("Tags");
        public bool IsVisibleInUI { get; set; } = true;
        public bool CanAddSubcategory => CategoryType != CategoryType.Internal;
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public Category Parent { get; internal set; }
        public bool IsModelElementCategory() => CategoryType == CategoryType.Model;

        public static Category GetCategory(Document document, BuiltInCategory builtIn) => document.Settings.Categories.get_Item(builtIn);
        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.get_Item((BuiltInCategory)categoryId.IntegerValue);
    }
}
