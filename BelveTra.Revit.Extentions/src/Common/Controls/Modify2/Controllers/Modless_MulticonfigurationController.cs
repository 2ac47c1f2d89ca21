namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// The saved-configuration bar of the modeless Modify elements window.
    /// </summary>
    public class Modless_MulticonfigurationController : MultiConfigurationController2
    {
        public Modless_MulticonfigurationController(string configurationFolder) : base(configurationFolder) { }
    }
}
