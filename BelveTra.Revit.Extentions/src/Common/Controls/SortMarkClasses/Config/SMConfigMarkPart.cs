using System;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// A part of an <see cref="SMConfigMark"/>: a fixed text or a parameter.
    /// </summary>
    [Serializable]
    public class SMConfigMarkPart
    {
        public enum PartType
        {
            Text,
            Parameter
        }

        public PartType Type = PartType.Text;
        public string Text;
        public SMParameter Parameter;
    }
}
