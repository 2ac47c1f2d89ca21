namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// The family type browser under its former name; a naming controller given replaces the
    /// default one of new type names.
    /// </summary>
    public class CategoryBrowserForm : MCategoryBrowserForm
    {
        public CategoryBrowserForm()
        {
        }

        public CategoryBrowserForm(ITypeNamingController typeNamingController) : this()
        {
            if (typeNamingController != null)
                TypeNamingController = typeNamingController;
        }
    }
}
