/*
 * Shows a naming configuration dialog for a family type and returns the result the dialog holds.
 * When lookup is on, a filter name found from the type's name is passed to the form first.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Forms
{
    public class TypeNamingDefaultController : ITypeNamingController
    {
        bool _findUnitNameAddin = true;
        public TypeNamingDefaultController(bool findUnitNameAddin)
        {
            _findUnitNameAddin = findUnitNameAddin;
        }

        public NewTypeNaming ShowForm(FamilySymbol fs)
        {
            NamingConfigurationForm newForm = new NamingConfigurationForm();
            string tTypeNamePattern = "", tFilterName = "", tCommentName = "";
            // With lookup off, the form gets an empty filter name.
            if (_findUnitNameAddin) CategoryBrowserController.FindUnitNameAddin(fs.Name, ref tTypeNamePattern, ref tFilterName, ref tCommentName);
            newForm.Initialize(tFilterName, fs, fs.Category.Id.IntegerValue);
            // This call blocks until the dialog closes, so ntnReturn is read only after the user
            // has finished.
            newForm.ShowDialog();
            return newForm.ntnReturn;
        }
    }
}
