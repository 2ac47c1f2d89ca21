namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// An additional support stud: an additional vertical element placed as a support stud
    /// (between two members, or from a curtain wall mullion).
    /// </summary>
    public class AdditionalVerticalAdditionalStudCreateData : AdditionalVerticalCreateData
    {
        public AdditionalVerticalAdditionalStudCreateData()
        {
            StudsType = Mark.StudType.VerAdditionalElementSupportStud;
        }

        public AdditionalVerticalAdditionalStudCreateData(AdditionalVerticalInfo settings) : base(settings)
        {
            StudsType = Mark.StudType.VerAdditionalElementSupportStud;
        }
    }
}
