/*
 * Gives left and right search directions, with Undifiend as zero, each tagged with a label uid.
 */
using BelveTra.GeometryAnalyzer.Utils.Attributes.NamedValue;

namespace BelveTra.GeometryAnalyzer.Enums
{
    public enum SearchDirection
    {
        [LabelUid("UndifiendUid")]
        Undifiend = 0,

        [LabelUid("LeftUid")]
        Left = 1,

        /// <summary>
        /// 1 &lt;&lt; 1 is 2, so Left and Right occupy separate bits, although the enum has no
        /// Flags attribute.
        /// </summary>
        [LabelUid("RightUid")]
        Right = 1 << 1
    }

}
