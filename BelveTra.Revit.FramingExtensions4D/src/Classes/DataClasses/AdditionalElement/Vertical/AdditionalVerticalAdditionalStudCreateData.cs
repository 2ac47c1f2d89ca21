namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// An additional support stud: an additional vertical element placed as a support stud
    /// (between two members, or from a curtain wall mullion).
    /// </summary>
    public class AdditionalVerticalAdditionalStudCreateData : AdditionalVerticalCreateData
    {
        /// <summary>
        /// The frame side of a support stud made from a curtain wall's frame mullion.
        /// </summary>
        public Frame.FrameSide Side { get; set; }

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
